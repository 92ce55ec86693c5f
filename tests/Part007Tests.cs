/*
 * Tests the ZedGraph-based LanviMexControl in the example's two-pane window: a curve chart built
 * from named columns and a tile chart coloured by z. The input is synthetic, and mouse events are
 * raised through protected handlers. Menus are opened as a right click would, and a timer answers
 * modal dialogs while their loop blocks. The tests check per-curve axes and colours, auto-scale
 * modes, zoom events, the axis range dialog, single-axis mode, CSV export and tile colours; the
 * last group builds a bare control to check single behaviours.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Agilent.JALTERIX.GUI.ZedGraphWrapper;
using Xunit;
using ZedGraph;

namespace Tests
{
    public class Part007Tests
    {
        // ---- helpers: a window as the example builds it, mouse input, dialogs answered by a timer ----

        static List<double[]> Rows(int n, Func<int, double[]> f)
        {
            List<double[]> rows = new List<double[]>();
            // Row i comes from f(i), for n rows in all.
            for (int i = 0; i < n; i++) rows.Add(f(i));
            return rows;
        }

        static Form Show(string[] names, List<double[]> rows, List<double[]> xyz, out LanviMexControl curves, out LanviMexControl tiles)
        {
            // The example window holds the curve chart as control 0 and the tile chart as control
            // 1. DoEvents lets the first layout and paint run so the chart rectangles are set.
            Form form = Examples.Graph.CreateWindow(names, rows, xyz);
            form.Show();
            Application.DoEvents();
            curves = (LanviMexControl)form.Controls[0];
            tiles = (LanviMexControl)form.Controls[1];
            return form;
        }

        static Form ShowCurves(out LanviMexControl c, int n = 200)
        {
            LanviMexControl tiles;
            // Column 0 (t = 0.1 i) is x. The curves are a = sin t, b = 50 + 10 cos t in 40..60,
            // and a second a = 2 sin 2t in -2..2, whose repeated name shares the first a's axis.
            return Show(new[] { "t", "a", "b", "a" },
                Rows(n, i => new[] { i * 0.1, Math.Sin(i * 0.1), 50 + 10 * Math.Cos(i * 0.1), 2 * Math.Sin(i * 0.2) }),
                new List<double[]>(), out c, out tiles);
        }

        static void Mouse(Control c, string on, int x, int y, int clicks = 1, int delta = 0)
        {
            // Raises a protected mouse handler with the left button. Clicks 2 on OnMouseDown
            // stands for a double click, and delta is the wheel step.
            typeof(Control).GetMethod(on, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, clicks, x, y, delta) });
        }

        /// <summary>A point left of the chart, at its middle height, over the given y axis.</summary>
        static Point PointOn(LanviMexControl c, YAxis axis)
        {
            // Uses the chart's middle height and scans x from the left edge up to the chart. The
            // first x whose nearest object is the axis is returned, otherwise the method throws.
            int y = (int)(c.GraphPane.Chart.Rect.Top + c.GraphPane.Chart.Rect.Height / 2);
            using (Graphics g = c.CreateGraphics())
                for (int x = 0; x < c.GraphPane.Chart.Rect.Left; x++)
                {
                    object obj; int index;
                    c.GraphPane.FindNearestObject(new PointF(x, y), g, out obj, out index);
                    if (obj == axis) return new Point(x, y);
                }
            throw new InvalidOperationException("axis not found");
        }

        /// <summary>Runs act on the first visible dialog of type T once it shows; closes stray dialogs after 10 s.</summary>
        static void Answer<T>(Action<T> act) where T : Form
        {
            // A Windows Forms timer, so ticks run on the UI thread inside the modal loop. It must
            // be set up before the call that shows the dialog, because that call blocks.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                Form[] open = Application.OpenForms.Cast<Form>().ToArray();
                T dialog = open.OfType<T>().FirstOrDefault(f => f.Visible && f.Modal);
                // 100 ticks of 100 ms give the 10 s limit. The timer stops and disposes itself
                // either way, so it answers at most one dialog.
                if (dialog != null || ++ticks > 100)
                {
                    timer.Stop();
                    timer.Dispose();
                    if (dialog != null) act(dialog);
                    else foreach (Form f in open) if (f.Modal) f.Close();
                }
            };
            timer.Start();
        }

        static IEnumerable<Control> All(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control cc in All(child)) yield return cc;
            }
        }

        /// <summary>Opens the context menu as a right click does and returns its items.</summary>
        static ContextMenuStrip OpenMenu(LanviMexControl c)
        {
            // The menu is shown at the control's centre, then DoEvents lets the opening handlers
            // fill it before its items are read.
            c.ContextMenuStrip.Show(c, new Point(c.Width / 2, c.Height / 2));
            Application.DoEvents();
            return c.ContextMenuStrip;
        }

        static ToolStripMenuItem Item(ToolStripItemCollection items, string text)
        {
            return items.OfType<ToolStripMenuItem>().First(i => i.Text == text);
        }

        /// <summary>Answers the save dialog with a path and clicks its save button.</summary>
        static void ExportCsv(LanviMexControl c, string path)
        {
            ContextMenuStrip menu = OpenMenu(c);
            Answer<Form>(dialog =>
            {
                // The save dialog's file name box is its first drop-down combo; the target path
                // goes there, and the accept button saves.
                ComboBox name = All(dialog).OfType<ComboBox>().First(b => b.DropDownStyle == ComboBoxStyle.DropDown);
                name.Text = path;
                ((IButtonControl)dialog.AcceptButton).PerformClick();
            });
            // The click opens the modal dialog that the timer set up above answers. The menu is
            // closed after the dialog returns.
            Item(menu.Items, "Save as CSV-file").PerformClick();
            menu.Close();
        }

        // ---- one test a job ----

        [Fact]
        public void CurvesGetOwnAxisAndColourAndARepeatedNameSharesItsAxis()
        {
            LanviMexControl c;
            using (ShowCurves(out c))
            {
                CurveList list = c.GraphPane.CurveList;
                // Four columns give three curves, coloured red, blue and green. The second a
                // shares the first's y axis and hides its legend label, and b's axis takes b's
                // colour.
                Assert.Equal(3, list.Count);
                Assert.Equal(new[] { Color.Red, Color.Blue, Color.Green }, list.Select(k => k.Color).ToArray());
                Assert.NotEqual(list[0].YAxisIndex, list[1].YAxisIndex);
                Assert.Equal(list[0].YAxisIndex, list[2].YAxisIndex);
                Assert.False(list[2].Label.IsVisible);
                Assert.Equal(Color.Blue, c.GraphPane.YAxisList[list[1].YAxisIndex].Color);
            }
        }

        [Fact]
        public void AutoScaleModesFromTheContextMenuSetTheYRanges()
        {
            LanviMexControl c;
            using (ShowCurves(out c))
            {
                Axis a = c.GraphPane.YAxisList[c.GraphPane.CurveList[0].YAxisIndex];
                Axis b = c.GraphPane.YAxisList[c.GraphPane.CurveList[1].YAxisIndex];

                ContextMenuStrip menu = OpenMenu(c);
                // Unified scaling gives both axes one range spanning all data, so it must reach
                // b's 60 and the second a's -2.
                Item(Item(menu.Items, "Automatically Scaling").DropDownItems, "Scale Y axes equaly").PerformClick();
                menu.Close();
                Assert.Equal(LanviMexControl.YAxisScaleMode.AutoScaleUnified, c.GetYAutoScaleMode());
                Assert.Equal(a.Scale.Min, b.Scale.Min);
                Assert.Equal(a.Scale.Max, b.Scale.Max);
                Assert.True(b.Scale.Max >= 60 && a.Scale.Min <= -2);

                menu = OpenMenu(c);
                // Worked: b spans 20, and 5 % of that is 1 on each side.
                Item(Item(menu.Items, "Automatically Scaling").DropDownItems, "Scale all").PerformClick();
                menu.Close();
                // data 40..60 with the example's 5 % grace on each side
                Assert.Equal(39.0, b.Scale.Min, 1);
                Assert.Equal(61.0, b.Scale.Max, 1);
            }
        }

        [Fact]
        public void RubberBandWheelAndDoubleClickZoomRaiseZoomEventAgilent()
        {
            LanviMexControl c;
            using (ShowCurves(out c))
            {
                List<ZoomState.StateType> seen = new List<ZoomState.StateType>();
                List<bool> changed = new List<bool>();
                c.ZoomEventAgilent += (s, oldState, newState) => { changed.Add(oldState.IsChanged(c.GraphPane)); seen.Add(newState.Type); };
                RectangleF chart = c.GraphPane.Chart.Rect;
                double width = c.GraphPane.XAxis.Scale.Max - c.GraphPane.XAxis.Scale.Min;

                // Dragging from a quarter to half the chart width leaves an x span of about a
                // quarter of the old one. The bounds width/5..width/3 leave room for rounding.
                int x0 = (int)(chart.Left + chart.Width / 4), x1 = (int)(chart.Left + chart.Width / 2);
                int y0 = (int)(chart.Top + chart.Height / 4), y1 = (int)(chart.Top + chart.Height * 3 / 4);
                Mouse(c, "OnMouseDown", x0, y0);
                Mouse(c, "OnMouseMove", x1, y1);
                Mouse(c, "OnMouseUp", x1, y1);
                double zoomed = c.GraphPane.XAxis.Scale.Max - c.GraphPane.XAxis.Scale.Min;
                Assert.InRange(zoomed, width / 5, width / 3);

                // Clicks 0 and delta 120 make one wheel notch forward, which must narrow the x
                // span further.
                Mouse(c, "OnMouseWheel", x1, y1, 0, 120);
                Assert.True(c.GraphPane.XAxis.Scale.Max - c.GraphPane.XAxis.Scale.Min < zoomed);

                // a double click in the chart takes back the last zoom (ZoomOut reports too)
                Mouse(c, "OnMouseDown", x1, y1, 2);
                Assert.Equal(zoomed, c.GraphPane.XAxis.Scale.Max - c.GraphPane.XAxis.Scale.Min, 6);
                // The first two events come from the drag and the wheel, and the undo's event
                // carries type Zoom. Any zoom switches y auto-scaling off.
                Assert.Equal(new[] { ZoomState.StateType.Zoom, ZoomState.StateType.WheelZoom }, seen.Take(2).ToArray());
                Assert.Equal(ZoomState.StateType.Zoom, seen.Last());
                Assert.DoesNotContain(false, changed);   // each event's old state is the one before it
                Assert.Equal(LanviMexControl.YAxisScaleMode.AutoScaleOff, c.GetYAutoScaleMode());
            }
        }

        [Fact]
        public void DoubleClickOnAYAxisSetsTheRangeEnteredInTheDialog()
        {
            LanviMexControl c;
            using (ShowCurves(out c))
            {
                YAxis axis = c.GraphPane.YAxisList[c.GraphPane.CurveList[1].YAxisIndex];
                // The double click lands over b's axis, left of the chart, and the timer enters a
                // range of 4 and accepts. Worked: the centre of 40..60 is 50, so a range of 4
                // gives 48..52.
                Point at = PointOn(c, axis);
                string title = null;
                Answer<ScaleRangeAdjust>(d =>
                {
                    title = d.Text;
                    d.EDBRange.Text = "4";
                    ((IButtonControl)d.AcceptButton).PerformClick();
                });
                Mouse(c, "OnMouseDown", at.X, at.Y, 2);
                Assert.Equal("Scale range adjust: b", title);
                // centred on the curve's data (40..60)
                Assert.Equal(48.0, axis.Scale.Min, 2);
                Assert.Equal(52.0, axis.Scale.Max, 2);
            }
        }

        [Fact]
        public void ContextMenuIsLocalisedAndSingleAxisModeShowsTheLegendPickedCurve()
        {
            LanviMexControl c;
            using (ShowCurves(out c))
            {
                ContextMenuStrip menu = OpenMenu(c);
                string[] texts = menu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
                // The menu shows the English texts and offers no default-scale item.
                Assert.Contains("Value correlating to Position", texts);
                Assert.Contains("Scale back", texts);
                Assert.DoesNotContain("Set Scale to Default", texts);
                // In single-axis mode only the picked curve's axis shows. Curve 0 is picked first,
                // and curve 2 shares its axis, so both count as visible.
                Item(menu.Items, "Put all y axes onto one same axis").PerformClick();
                menu.Close();
                Assert.True(c.SingleYAxisMode, "single axis mode");
                Func<int, bool> visible = i => c.GraphPane.CurveList[i].GetYAxis(c.GraphPane).IsVisible;
                Assert.True(visible(0) && visible(2) && !visible(1), "curve 0 picked");

                Point entry = LegendEntry(c, 1);
                // Clicking curve 1's legend entry picks that curve instead.
                Mouse(c, "OnMouseDown", entry.X, entry.Y);
                Assert.True(!visible(0) && visible(1), "curve 1 picked");

                bool closed = false;
                // The about box is closed with its cancel button; closed being true proves the box
                // appeared.
                Answer<AboutBox>(d => { closed = true; ((IButtonControl)d.CancelButton).PerformClick(); });
                menu = OpenMenu(c);
                Item(menu.Items, "About...").PerformClick();
                Assert.True(closed, "about box");
            }
        }

        static Point LegendEntry(LanviMexControl c, int wanted)
        {
            RectangleF r = c.GraphPane.Legend.Rect;
            // Scans the legend box at every second pixel. FindPoint reports which entry a point
            // hits, and the first point hitting the wanted index is returned.
            for (int y = (int)r.Top + 1; y < r.Bottom; y += 2)
                for (int x = (int)r.Left + 1; x < r.Right; x += 2)
                {
                    int index;
                    if (c.GraphPane.Legend.FindPoint(new PointF(x, y), c.GraphPane, 1.0f, out index) && index == wanted)
                        return new Point(x, y);
                }
            throw new InvalidOperationException("no legend entry " + wanted);
        }

        [Fact]
        public void ExportCsvWritesOneFilePerCurveWithAllPointsInView()
        {
            LanviMexControl c;
            // 2000 rows, so the test can check that every point is written.
            using (ShowCurves(out c, 2000))
            {
                string dir = Path.Combine(Path.GetTempPath(), "part007_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                ExportCsv(c, Path.Combine(dir, "out.csv"));
                // One file per curve, named from the base name and the curve name. A header plus
                // 2000 rows gives 2001 lines, and the first row is t = 0, b = 50 + 10 cos 0 = 60.
                string[] lines = File.ReadAllLines(Path.Combine(dir, "out_b.csv"));
                Assert.Equal("t,b", lines[0]);
                Assert.Equal(2001, lines.Length);
                Assert.Equal("0,60", lines[1]);
                Assert.Equal(2, Directory.GetFiles(dir).Length);   // both curves named a write out_a.csv
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void D3TilesAreColouredByZOnLinearLogAndSetRanges()
        {
            LanviMexControl curves, tiles;
            // x = 1 + i % 5 (1..5), y = 1 + i / 5 (1..4) and z = 1 + i (1..20). So tile (1,1) has
            // z 1, (5,4) has z 20 and (5,2) has z 10.
            List<double[]> xyz = Rows(20, i => new double[] { 1 + i % 5, 1 + i / 5, 1 + i });
            using (Show(new[] { "t", "a" }, Rows(10, i => new double[] { i, i }), xyz, out curves, out tiles))
            {
                D3DataItem item = (D3DataItem)tiles.GraphPane.CurveList[0];
                // The z range defaults to the data's 1..20, and the lowest and highest z take the
                // two ends of the colour scale.
                Assert.Equal(1.0, item.GetRangeZmin());
                Assert.Equal(20.0, item.GetRangeZmax());
                Assert.Equal(Color.FromArgb(66, 15, 188), Pixel(tiles, 1, 1));
                Assert.Equal(Color.FromArgb(217, 37, 37), Pixel(tiles, 5, 4));
                // z = 10 of 1..20: log 10 / log 20 = 0.77 of the scale, linear 9 / 19 = 0.47
                Assert.Equal(Color.FromArgb(246, 173, 8), Pixel(tiles, 5, 2));
                // Switching to linear moves z 10 to a different colour.
                item.SetLogScaleZ(false);
                Assert.Equal(Color.FromArgb(93, 250, 161), Pixel(tiles, 5, 2));

                // With the range set to 5..10, z 1 lies below it and z 20 above it, and each gets
                // a colour other than the scale ends.
                item.SetRangeZ(5, 10);
                Assert.Equal(Color.FromArgb(100, 100, 100), Pixel(tiles, 1, 1));
                Assert.Equal(Color.FromArgb(230, 230, 230), Pixel(tiles, 5, 4));
            }
        }

        static Color Pixel(LanviMexControl c, double x, double y)
        {
            using (Bitmap bmp = new Bitmap(c.Width, c.Height))
            {
                // Draws the whole master pane, then converts axis coordinates to a pixel of the
                // control's GraphPane. Alpha is dropped so colours compare as RGB.
                using (Graphics g = Graphics.FromImage(bmp))
                    c.MasterPane.Draw(g);
                PointF p = c.GraphPane.GeneralTransform(x, y, CoordType.AxisXYScale);
                Color px = bmp.GetPixel((int)p.X, (int)p.Y);
                return Color.FromArgb(px.R, px.G, px.B);
            }
        }

        // ---- the faults ----

        static Form Bare(out LanviMexControl c)
        {
            Form form = new Form { ClientSize = new Size(600, 400) };
            // A bare control filling a 600 by 400 form, with the CSV menu item switched on because
            // the example window is not used.
            c = new LanviMexControl { Dock = DockStyle.Fill, ShowExportCSVMenuItem = true };
            form.Controls.Add(c);
            form.Show();
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void ExportCsvBeforeAnyZoomWritesTheCurveOnScreen()
        {
            LanviMexControl c;
            using (Bare(out c))
            {
                // Five values and no zoom yet, so a header plus 5 rows gives 6 lines.
                c.AddCurve(new EnhFilteredPointList(new double[] { 3, 1, 4, 1, 5 }), "y");
                c.AxisChange();
                string path = Path.GetTempFileName();
                ExportCsv(c, path);
                Assert.Equal(6, File.ReadAllLines(path).Length);
                File.Delete(path);
            }
        }

        [Fact]
        public void AddCurveInSingleAxisModeAfterTheActiveEntryIsClickedAgain()
        {
            LanviMexControl c;
            using (Bare(out c))
            {
                // Two curves in single-axis mode, with curve 0 active at first. Clicking its entry
                // clears the selection, and a curve added afterwards must still get a hidden axis.
                c.SingleYAxisMode = true;
                c.AddCurve(new EnhFilteredPointList(new double[] { 1, 2 }), "first");
                c.AddCurve(new EnhFilteredPointList(new double[] { 2, 1 }), "second");
                c.Refresh();
                Point entry = LegendEntry(c, 0);
                Mouse(c, "OnMouseDown", entry.X, entry.Y);   // curve 0 is active: this clears the selection
                LineItem third = c.AddCurve(new EnhFilteredPointList(new double[] { 5, 6 }), "third");
                Assert.False(third.GetYAxis(c.GraphPane).IsVisible);
            }
        }

        [Fact]
        public void D3TilesOfEqualZAreColouredNotBlack()
        {
            LanviMexControl curves, tiles;
            // All six tiles have z 7, so the minimum equals the maximum; the tile must still get
            // the colour the earlier test expects for the lowest z.
            List<double[]> xyz = Rows(6, i => new double[] { i % 3, i / 3, 7 });
            using (Show(new[] { "t", "a" }, Rows(10, i => new double[] { i, i }), xyz, out curves, out tiles))
                Assert.Equal(Color.FromArgb(66, 15, 188), Pixel(tiles, 1, 1));
        }

        [Fact]
        public void ZoomEventSubscribersHearOfAZoom()
        {
            LanviMexControl c;
            using (ShowCurves(out c))
            {
                int heard = 0;
                c.ZoomEvent += (s, oldState, newState) => heard++;
                RectangleF chart = c.GraphPane.Chart.Rect;
                // One wheel notch in the chart centre must raise ZoomEvent exactly once.
                Mouse(c, "OnMouseWheel", (int)(chart.Left + chart.Width / 2), (int)(chart.Top + chart.Height / 2), 0, 120);
                Assert.Equal(1, heard);
            }
        }
    }
}
