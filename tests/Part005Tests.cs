/*
 * Exercises the custom controls hosted on the example ControlsForm, which is created and shown for
 * each test while exceptions raised in UI handlers are collected instead of shown. Helpers walk
 * the control tree (All, Named), raise protected click and paint handlers by reflection (Click,
 * Paint) and compare colours with a tolerance (Near). The tests then drive the item list, filter
 * panel, header, module views and bindings, and most end by asserting that no handler threw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Agilent.InstrDiag.UIControls;
using Examples;
using Xunit;

namespace Tests
{
    /// <summary>The UI controls on the example's window, shown under Xvfb.</summary>
    public class Part005Tests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own
        /// form; Dispose frees it.
        /// </summary>
        private readonly ControlsForm form = new ControlsForm();
        private readonly List<Exception> uiErrors = new List<Exception>();

        public Part005Tests()
        {
            // An exception in a handler would otherwise open a modal dialog that nobody answers.
            Application.ThreadException += Record;
            form.Show();
            // Processes pending messages so layout and initial bindings are done before the test
            // reads any control.
            Application.DoEvents();
        }

        public void Dispose()
        {
            form.Dispose();
            // ThreadException is a static event, so a handler left attached would keep this
            // instance alive and record errors from other tests.
            Application.ThreadException -= Record;
        }

        private void Record(object sender, ThreadExceptionEventArgs e)
        {
            uiErrors.Add(e.Exception);
        }

        private static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            // Depth-first: each child is yielded before its own descendants, so First and index
            // order follow the order of the Controls collections.
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                    yield return (T)child;
                foreach (T inner in All<T>(child))
                    yield return inner;
            }
        }

        private static void Click(Control control)
        {
            // PictureBox and Label have no PerformClick, so the protected OnClick is invoked to
            // raise Click as a mouse click would.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        private static T Named<T>(Control parent, string name) where T : Control
        {
            // Searches all descendants; Single throws if the name is missing or used twice.
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>Paints a control's background and foreground into a bitmap of its size.</summary>
        private static Bitmap Paint(Control control)
        {
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                PaintEventArgs e = new PaintEventArgs(g, new Rectangle(Point.Empty, control.Size));
                BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                // Background is painted before foreground, as WinForms does, so the foreground
                // lands on top. The calls are virtual, so the control's overrides run.
                control.GetType().GetMethod("OnPaintBackground", flags).Invoke(control, new object[] { e });
                control.GetType().GetMethod("OnPaint", flags).Invoke(control, new object[] { e });
            }
            return bitmap;
        }

        private static bool Near(Color a, Color b, int tolerance)
        {
            // Alpha is ignored, and each of R, G and B may differ by at most the tolerance.
            return Math.Abs(a.R - b.R) <= tolerance && Math.Abs(a.G - b.G) <= tolerance && Math.Abs(a.B - b.B) <= tolerance;
        }

        [Fact]
        public void EditableItemListSelectsEditsAddsAndRemovesRows()
        {
            EditableItemList list = form.List;
            EditableItemList.Item pump = list.Items[0];

            // select-all checks every row
            CheckBox selectAll = All<CheckBox>(list).First(c => c.Tag == null);
            // The select-all box is the one with no Tag.
            selectAll.Checked = true;
            Assert.All(list.Items, item => Assert.True(item.Selected));

            // the editable cell writes back to the item; the read-only one can't be edited
            TextBox[] cells = All<TextBox>(list).ToArray();
            // Four text cells. The first is editable and writes back to the first item's Text; the
            // second is read-only.
            Assert.Equal(4, cells.Length);
            Assert.False(cells[0].ReadOnly);
            Assert.True(cells[1].ReadOnly);
            cells[0].Text = "Binary pump";
            Assert.Equal("Binary pump", pump.Text);

            // the remove icon (only on the row that is not mandatory) and the add icon raise their events
            PictureBox[] icons = All<PictureBox>(list).ToArray();
            // There are two icons: the remove icon on the one non-mandatory row, and the add icon.
            // Clicking the first removes the pump, and the single icon left is then the add icon,
            // which brings the count back to 2 and makes the form report AddItemClicked.
            Assert.Equal(2, icons.Length);
            Click(icons[0]);
            Assert.DoesNotContain(pump, list.Items);
            Click(All<PictureBox>(list).Single());
            Assert.Equal(2, list.Items.Length);
            Assert.Equal("AddItemClicked", form.Status.Text);

            // Clearing the list shows the "No modules" placeholder label.
            All<Button>(form).Single(b => b.Text == "Clear list").PerformClick();
            Assert.Contains(All<Label>(list), l => l.Text == "No modules");
            Assert.Empty(uiErrors);
        }

        [Fact]
        public void FilterPanelCollapsesToItsHeaderAndExpandsAgain()
        {
            FilterPanel filter = form.Filter;
            int changes = 0;
            filter.ChangedState += (s, e) => changes++;

            // Collapsing shrinks the panel and its parent to the 20-pixel header. Clicking the
            // collapse label restores 150, and each change raises ChangedState once, hence 2.
            filter.Collapsed = true;
            Assert.True(filter.Collapsed);
            Assert.Equal(20, filter.Height);
            Assert.Equal(20, filter.Parent.Height);

            Click(Named<TransparentLabel>(filter, "collapseLabel"));
            Assert.False(filter.Collapsed);
            Assert.Equal(150, filter.Height);
            Assert.Equal(2, changes);
            // Runs queued messages so that a handler failing after the click is caught as well.
            Application.DoEvents();
            Assert.Empty(uiErrors);
        }

        [Fact]
        public void HeaderAndGradientPanelsPaintTheirColours()
        {
            // Vertical gradient: the top row must be near GradCol1 and the bottom row near
            // GradCol2, within 16 per channel.
            GradPanel grad = new GradPanel { Size = new Size(40, 40), GradCol1 = Color.Red, GradCol2 = Color.Blue };
            using (Bitmap b = Paint(grad))
            {
                Assert.True(Near(b.GetPixel(20, 0), Color.Red, 16));
                Assert.True(Near(b.GetPixel(20, 39), Color.Blue, 16));
            }

            // the two halves of the header: the upper ends near its centre-begin colour, the
            // lower starts at its centre-end colour
            HeaderPanel header = new HeaderPanel { Width = 40 };
            using (Bitmap b = Paint(header))
            {
                Assert.True(Near(b.GetPixel(20, 0), Color.FromArgb(113, 119, 140), 8));
                Assert.True(Near(b.GetPixel(20, 10), Color.FromArgb(47, 59, 75), 8));
            }
        }

        [Fact]
        public void HeaderNameShowsASystemThenAnInstrumentAndFollowsTheirNames()
        {
            HeaderName header = form.Header;
            Label name = All<Label>(header).Single();
            PictureBox image = All<PictureBox>(header).Single();
            Assert.Equal("LC system 1", name.Text);
            // The label is bound to the system's SysName and follows a change to it.
            form.System.SysName = "LC system 2";
            Assert.Equal("LC system 2", name.Text);

            // a second data source replaces the first one's bindings
            header.DataSource = form.Instrument;
            Assert.Equal("1260 Infinity", name.Text);
            Assert.Same(form.Instrument.InstrumentImage, image.Image);
            Bitmap newType = new Bitmap(32, 32);
            // The image follows a change of the bound InstrumentImage and shows the very same
            // object.
            form.Instrument.InstrumentImage = newType;
            Assert.Same(newType, image.Image);
        }

        [Fact]
        public void ModulesShowTheDeviceAndFollowItsChanges()
        {
            LcModuleOld old = form.OldModule;
            Assert.Equal("G1311B", Named<Label>(old, "lblType").Text);
            Assert.Equal("Quat. Pump", Named<Label>(old, "lblDevName").Text);
            Bitmap before = Paint(form.Module);

            // UpdateDevice changes serial and firmware, and the old-style module's labels show the
            // new values; a type change updates both the type and name labels.
            form.UpdateDevice();
            Assert.Equal(form.Device.Serial, Named<Label>(old, "lblSerial").Text);
            Assert.Equal(form.Device.FwRevision, Named<Label>(old, "lblFWV").Text);
            form.Device.Type = "G7111A";
            Assert.Equal("G7111A", Named<Label>(old, "lblType").Text);
            Assert.Equal(form.Device.Name, Named<Label>(old, "lblDevName").Text);

            // the owner-drawn module, alone and in its row, draws the new values
            Assert.Same(form.Device, form.Row.Module.DataSource);
            Bitmap after = Paint(form.Module);
            // Range(100, 139) covers x 100..238 and Range(0, 80) covers y 0..79. The repaint must
            // differ somewhere in that text area right of the image.
            Assert.Contains(Enumerable.Range(100, 139), x => Enumerable.Range(0, 80).Any(y => before.GetPixel(x, y) != after.GetPixel(x, y)));
            Assert.Empty(uiErrors);
        }

        [Fact]
        public void StandardLcModuleDrawsItsTextRightOfTheImage()
        {
            LcModule module = new LcModule { BackColor = Color.White };
            module.DataSource = form.Device;
            using (Bitmap b = Paint(module))
            {
                // The pixel at (50, 40) must equal the device image's top-left pixel, so the image
                // covers that spot unchanged.
                Assert.Equal(((Bitmap)form.Device.DeviceImage).GetPixel(0, 0).ToArgb(), b.GetPixel(50, 40).ToArgb());
                // no black text in the image box (x < 100)
                for (int x = 0; x < 100; x++)
                    for (int y = 0; y < b.Height; y++)
                        Assert.False(Near(b.GetPixel(x, y), Color.Black, 60), "text drawn over the image at " + x + "," + y);
            }
        }

        [Fact]
        public void ReadOnlyCellsHaveNoBottomMargin()
        {
            TextBox readOnly = All<TextBox>(form.List).First(t => t.ReadOnly);
            // Padding is left, top, right, bottom, so read-only cells have a 2, 2, 3 margin and a
            // zero bottom margin.
            Assert.Equal(new Padding(2, 2, 3, 0), readOnly.Margin);
        }

        [Fact]
        public void GreyCopyAndClearedBindings()
        {
            form.GreyCopy();
            Color grey = ((Bitmap)form.GreyImage.Image).GetPixel(0, 0);
            // Equal channels mean grey, and a value below 255 means the pixel is not white.
            Assert.True(grey.R == grey.G && grey.G == grey.B && grey.R < 255, grey.ToString());

            // (Mono's removed bindings still push values into the control, so the label isn't checked)
            form.Binder.ClearBindings();
            form.Status.Text = "";
            form.Device.Name = "unbound";
            // After ClearBindings the bound control has no bindings left, and changing the device
            // name writes nothing into the status text.
            Assert.Empty(form.Bound.DataBindings);
            Assert.Equal("", form.Status.Text);
        }
    }
}
