// Example of part 007 (graph control): Examples.exe graph [curves.csv [xyz.csv]]
// The first column of curves.csv is x, every further column is a curve (a header row names
// them). The lower pane shows the rows of xyz.csv (x, y, z) as coloured tiles. Without files,
// generated data is shown.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Agilent.JALTERIX.GUI.ZedGraphWrapper;

namespace Examples
{
    public static class Graph
    {
        public static int Run(string[] args)
        {
            string[] names, xyzNames;
            List<double[]> rows, xyz;
            // Every argument is checked before anything is read, so a missing second file ends the
            // run with exit code 2 before the first is parsed; arguments after the second are
            // checked but never read.
            foreach (string file in args)
                if (!File.Exists(file))
                {
                    Console.Error.WriteLine("No such file: " + file);
                    return 2;
                }
            if (args.Length > 0)
                ReadCsv(args[0], out names, out rows);
            else
                MakeSample(out names, out rows);
            if (args.Length > 1)
                ReadCsv(args[1], out xyzNames, out xyz);
            else
                xyz = MakeGrid();
            Application.EnableVisualStyles();
            Application.Run(CreateWindow(names, rows, xyz));
            return 0;
        }

        /// <summary>Reads a CSV file: an optional header row, then rows of numbers.</summary>
        public static void ReadCsv(string path, out string[] names, out List<double[]> rows)
        {
            // names stays null unless a non-numeric line comes before any numeric row.
            names = null;
            rows = new List<double[]>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0) continue;
                // The separator is chosen per line: any comma means comma, otherwise semicolon.
                // "1;2,5" splits into "1;2" and "5", and the first cell then fails to parse.
                string[] cells = line.Split(line.IndexOf(',') >= 0 ? ',' : ';');
                double[] values = new double[cells.Length];
                bool numeric = true;
                for (int i = 0; i < cells.Length; i++)
                    numeric &= double.TryParse(cells[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]);
                // A non-numeric line becomes the header only while no header and no data row exist
                // yet; any later non-numeric line throws FormatException.
                if (numeric) rows.Add(values);
                else if (names == null && rows.Count == 0) names = Array.ConvertAll(cells, c => c.Trim().Trim('"'));
                else throw new FormatException("not a number in line: " + line);
            }
            // The column count comes from the first data row, else from the header, else 0. With
            // no header and 3-value rows, the names become "x", "column 1" and "column 2".
            int columns = rows.Count > 0 ? rows[0].Length : (names != null ? names.Length : 0);
            if (names == null)
            {
                names = new string[columns];
                for (int i = 0; i < columns; i++) names[i] = i == 0 ? "x" : "column " + i;
            }
        }

        private static void MakeSample(out string[] names, out List<double[]> rows)
        {
            names = new[] { "time", "sine", "cosine", "sine" };
            rows = new List<double[]>();
            for (int i = 0; i < 400; i++)
            {
                // 400 points at a step of 0.05 cover t from 0 to 19.95; the cosine curve is 100
                // times larger than the others.
                double t = i * 0.05;
                rows.Add(new[] { t, Math.Sin(t), 100 * Math.Cos(t), 0.5 * Math.Sin(2 * t) });
            }
        }

        private static List<double[]> MakeGrid()
        {
            List<double[]> xyz = new List<double[]>();
            // 30 × 20 = 600 points with y from 0 to 9.5 in steps of 0.5. z = 1 + sin·cos stays
            // strictly between 0 and 2, so the generated tiles get a log z scale.
            for (int x = 0; x < 30; x++)
                for (int y = 0; y < 20; y++)
                    xyz.Add(new double[] { x, y * 0.5, 1 + Math.Sin(x / 5.0) * Math.Cos(y / 4.0) });
            return xyz;
        }

        /// <summary>The example window: the curves above, the x, y, z tiles below.</summary>
        public static Form CreateWindow(string[] names, List<double[]> rows, List<double[]> xyz)
        {
            Form form = new Form { Text = "Graph example", ClientSize = new Size(900, 700) };

            LanviMexControl curves = new LanviMexControl { Dock = DockStyle.Fill };
            curves.ShowAutoScaleMenuItem = true;
            curves.ShowAutoScrollMenuItem = true;
            curves.ShowZoomFullMenuItem = true;
            curves.ShowExportCSVMenuItem = true;
            curves.ShowYAxisReductionMenuItem = true;
            curves.MouseClickSelectsActiveCurve = true;
            curves.LineWidthActiveCurve = 2;
            curves.SetGracePercentage(5);
            curves.GraphPane.Title.Text = "Curves";
            curves.GraphPane.XAxis.Title.Text = names.Length > 0 ? names[0] : "x";
            // Column 0 is x; each further column c becomes a curve, and a row too short to have
            // column c is skipped for that curve only.
            for (int c = 1; c < names.Length; c++)
            {
                EnhFilteredPointList points = new EnhFilteredPointList();
                foreach (double[] row in rows)
                    if (row.Length > c) points.Add(row[0], row[c]);
                // Duplicate names, such as the two "sine" columns of the sample, still give
                // separate curves.
                curves.AddCurve(points, names[c]);
            }
            curves.ZoomEventAgilent += (sender, oldState, newState) =>
                Console.WriteLine("zoom: {0}, x {1:G4} .. {2:G4}", newState.Type,
                    curves.GraphPane.XAxis.Scale.Min, curves.GraphPane.XAxis.Scale.Max);

            LanviMexControl tiles = new LanviMexControl { Dock = DockStyle.Bottom, Height = 300 };
            tiles.GraphPane.Title.Text = "x, y, z";
            D3DataItem item = new D3DataItem("z", 1e-9);
            bool positive = true;
            // Rows with fewer than three values are skipped; a single z of 0 or less turns the log
            // z scale off for every tile.
            foreach (double[] row in xyz)
                if (row.Length >= 3)
                {
                    item.Add3DPoint(row[0], row[1], row[2]);
                    positive &= row[2] > 0;
                }
            item.SetLogScaleZ(positive);
            tiles.GraphPane.CurveList.Add(item);

            form.Controls.Add(curves);
            // tiles is added last, so docking handles it first: it takes the bottom 300 pixels and
            // curves fills the rest.
            form.Controls.Add(tiles);
            // ZoomFull and ScaleAxes wait for Load, when the form and its controls exist; an item
            // with no points skips ScaleAxes.
            form.Load += (s, e) =>
            {
                curves.ZoomFull();
                if (!item.IsEmpty()) item.ScaleAxes(tiles);
            };
            return form;
        }
    }
}
