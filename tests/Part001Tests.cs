using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;
using Agilent.InstrDiag.CommonApps;
using Agilent.InstrDiag.UI;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel. These tests set the static
    /// AppSet.AppPath, which a test running at the same time would change under them.
    /// </summary>
    [Collection("Host")]
    public class Part001Tests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a folder of its own under
        /// the temp path.
        /// </summary>
        private readonly string data = Path.Combine(Path.GetTempPath(), "part001-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The folder exists only once a test or a screen has written into it.
            if (Directory.Exists(data))
                Directory.Delete(data, true);
        }

        /// <summary>Creates the screen as the Host does, with the data folder of this test.</summary>
        private IAppScreen Create(string appName)
        {
            // Set before the screen is created, so it reads and writes its files in this test's
            // folder.
            AppSet.AppPath = data;
            return AppLoader.Create(AppLoader.Find(appName));
        }

        private static T Field<T>(object o, string name)
        {
            // GetField gives null for a name that is not a private instance field, so a renamed
            // control fails here with a NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private static bool Key(IAppScreen relax, Keys key)
        {
            // The key code goes in wParam of a WM_KEYDOWN, as the message loop would pass it to
            // the filter. The tests read the result as whether the key was taken (false at a
            // wall).
            Message m = Message.Create(IntPtr.Zero, Winuser.WM_KEYDOWN, (IntPtr)(int)key, IntPtr.Zero);
            return ((IMessageFilter)relax).PreFilterMessage(ref m);
        }

        [Fact]
        public void HostListsScreensByNameAndReleasesTheOpenedOneOnClose()
        {
            AppSet.AppPath = data;
            using (HostWindow host = new HostWindow())
            {
                ListBox list = host.Items;
                string[] names = list.Items.Cast<object>().Select(list.GetItemText).ToArray();
                Assert.Contains("Service Portal", names);
                list.SelectedIndex = Array.IndexOf(names, "Relax");
                host.OpenSelected();
                Form window = host.OwnedForms.Single();
                Assert.IsType<Relax>(window.Controls[0]);
                // Opening alone writes nothing. The file appears when the window closes and holds
                // one user at level 1.
                Assert.False(File.Exists(Path.Combine(data, "RelaxData.txt")));
                window.Close();
                Assert.Equal(new[] { "User1|1" }, File.ReadAllLines(Path.Combine(data, "RelaxData.txt")));
            }
        }

        [Fact]
        public void PortalListsTheUsersLinksFirstThenTheBuiltInOnes()
        {
            Directory.CreateDirectory(data);
            File.WriteAllLines(Path.Combine(data, "NoteViewerLinks.txt"), new[] { "http://localhost/a.html", "http://localhost/b.html" });
            IAppScreen portal = Create("Service Portal");
            ComboBox links = Field<ComboBox>(portal, "cmbLinks");
            // Two user links and five built-in ones: 2 + 5 = 7. With one blank line below it is 1
            // + 5 = 6.
            Assert.Equal(7, links.Items.Count);
            Assert.Equal("http://localhost/a.html", links.Items[0].ToString());
            Assert.Equal("http://localhost/b.html", links.Items[1].ToString());
            Assert.Equal("Lab Advisor", links.Items[2].ToString());
            Assert.Equal(0, links.SelectedIndex);
            links.SelectedIndex = 1;
            // Mono has no web engine: its WebBrowser keeps no Url. Where one is, it follows the pick.
            Uri url = Field<WebBrowser>(portal, "browserCtrl").Url;
            Assert.True(url == null || url.ToString() == "http://localhost/b.html");
            // A blank line is an entry of its own; picked at the start, it loads nothing.
            File.WriteAllLines(Path.Combine(data, "NoteViewerLinks.txt"), new[] { "" });
            links = Field<ComboBox>(Create("Service Portal"), "cmbLinks");
            Assert.Equal(6, links.Items.Count);
            Assert.Equal(0, links.SelectedIndex);
        }

        [Fact]
        public void PortalOpensAnExistingChmAndSavesItsPath()
        {
            Directory.CreateDirectory(data);
            string chm = Path.Combine(data, "notes.chm");
            // An empty file is enough, because the test expects no error for it.
            File.WriteAllText(chm, "");
            File.WriteAllLines(Path.Combine(data, "NoteViewerData.txt"), new[] { chm });
            IAppScreen portal = Create("Service Portal");
            TextBox path = Field<TextBox>(portal, "tbPathSNV");
            Assert.Equal(chm, path.Text);
            // Deleted first, so the file read below can only come from btnOpen.
            File.Delete(Path.Combine(data, "NoteViewerData.txt"));
            Field<Button>(portal, "btnOpen").PerformClick();
            // GetError gives an empty string while no error is set on the control.
            Assert.Equal("", Field<ErrorProvider>(portal, "errorProvider1").GetError(path));
            Assert.Equal(new[] { chm }, File.ReadAllLines(Path.Combine(data, "NoteViewerData.txt")));
        }

        [Fact]
        public void PortalMarksAMissingOrNonChmPathAndSavesNothing()
        {
            IAppScreen portal = Create("Service Portal");
            TextBox path = Field<TextBox>(portal, "tbPathSNV");
            Assert.Equal(@"C:\snviewer\SNViewer.chm", path.Text);
            string txt = Path.Combine(data, "notes.txt");
            File.WriteAllText(txt, "");
            // One path has the .chm name but no file, and the other is a file without the .chm
            // name.
            foreach (string wrong in new[] { Path.Combine(data, "missing.chm"), txt })
            {
                path.Text = wrong;
                Field<Button>(portal, "btnOpen").PerformClick();
                Assert.NotEqual("", Field<ErrorProvider>(portal, "errorProvider1").GetError(path));
                Assert.False(File.Exists(Path.Combine(data, "NoteViewerData.txt")));
            }
        }

        [Fact]
        public void RelaxPlaysTheStoredLevelAndRaisesItWhenSolved()
        {
            Directory.CreateDirectory(data);
            // There is one "name|level" line per user, and the Other line must come back unchanged
            // and in place.
            File.WriteAllLines(Path.Combine(data, "RelaxData.txt"), new[] { "Tester|2", "Other|5" });
            IAppScreen relax = Create("Relax");
            Form window = AppLoader.Open(relax);
            window.Show();
            Assert.Equal("Level 2 of 40", Field<Label>(relax, "labelLevel").Text);
            Label info = Field<Label>(relax, "labelInfo");

            // A refused key is not counted, so the first move taken reads "1 move".
            Assert.False(Key(relax, Keys.Right));   // a wall
            Assert.True(Key(relax, Keys.Up));
            Assert.Equal("1 move", info.Text);
            foreach (Keys key in new[] { Keys.Left, Keys.Left, Keys.Down, Keys.Down, Keys.Left })
                Assert.True(Key(relax, key));
            // That makes 1 + 5 = 6 moves, and the seventh, Up, solves the level.
            Assert.Equal("6 moves", info.Text);
            Assert.True(Key(relax, Keys.Up));       // pushes the box onto the goal
            Assert.Equal("Solved in 7 moves", info.Text);
            window.Close();
            // Closing the window saves the raised level, 2 to 3, in Tester's line.
            Assert.Equal(new[] { "Tester|3", "Other|5" }, File.ReadAllLines(Path.Combine(data, "RelaxData.txt")));

            IAppScreen again = Create("Relax");
            Assert.Equal("Level 3 of 40", Field<Label>(again, "labelLevel").Text);
            again.Release();
        }

        [Fact]
        public void EveryShippedLevelLoadsWithAMarkerAndAGoalPerBox()
        {
            RelaxRules rules = new RelaxRules(s => { });
            // GetManifestResourceStream gives null for a name that does not match the embedded
            // resource exactly.
            rules.LoadLevels(typeof(Relax).Assembly.GetManifestResourceStream("Agilent.InstrDiag.CommonApps.Resources.boxworld.xml"));
            for (int level = 1; level <= 40; level++)
            {
                rules.LoadLevel(level);
                Assert.NotNull(rules.Me);
                // A level with more boxes than goals could never be solved.
                Assert.Equal(rules.Goals.Count, rules.Boxes.Count);
                Assert.False(rules.Solved);
            }
        }

        /// <summary>Rules with the levels given as rows of text, in the form of boxworld.xml.</summary>
        private static RelaxRules Rules(params string[][] levels)
        {
            // Rows use '#' for a wall, '@' for the marker, '$' for a box and '.' for a goal.
            // Levels are numbered from 1 in the order given.
            StringBuilder xml = new StringBuilder("<Levels>");
            foreach (string[] rows in levels)
            {
                // Width is taken from the first row, so all rows of a level should be of equal
                // length.
                xml.AppendFormat("<Level Id=\"t\" Width=\"{0}\" Height=\"{1}\">", rows[0].Length, rows.Length);
                foreach (string row in rows)
                    xml.Append("<L>" + row + "</L>");
                xml.Append("</Level>");
            }
            RelaxRules rules = new RelaxRules(s => { });
            rules.LoadLevels(new MemoryStream(Encoding.UTF8.GetBytes(xml.Append("</Levels>").ToString())));
            return rules;
        }

        [Fact]
        public void MovesStopAtWallsAndPushesAtWallsOrBoxes()
        {
            RelaxRules rules = Rules(new[] { "######", "#@$$.#", "#   .#", "######" },
                                     new[] { "#####", "#@ $#", "#  .#", "#####" });
            rules.LoadLevel(1);
            // TryMove takes x and y steps, and y grows downward, so (0, -1) goes up into the top
            // wall. A refused move gives null and changes nothing.
            Assert.Null(rules.TryMove(0, -1, true));   // wall
            Assert.Null(rules.TryMove(1, 0, true));    // box behind box
            Assert.Equal(1, rules.Me.x);
            Assert.Equal(2, ((Item)rules.Boxes[0]).x);
            // A step onto empty floor pushes no box but still counts as a move.
            Move down = rules.TryMove(0, 1, true);
            Assert.Null(down.boxPushed);
            Assert.Equal(2, rules.Me.y);
            Assert.Equal(1, rules.MoveCount);

            rules.LoadLevel(2);
            Assert.Null(rules.TryMove(1, 0, true).boxPushed);
            // The marker is now at x 2, so this would push the box from x 3 into the wall at x 4.
            Assert.Null(rules.TryMove(1, 0, true));    // box against the wall
            Assert.Equal(2, rules.Me.x);
            Assert.Equal(3, ((Item)rules.Boxes[0]).x);
        }

        [Fact]
        public void SolvedWhenEveryBoxIsOnAGoalAndNoMoveFollowsUntilUndone()
        {
            // Marker at x 1, box at x 2, goal at x 4: two pushes right solve it.
            RelaxRules rules = Rules(new[] { "######", "#@$ .#", "######" });
            rules.LoadLevel(1);
            Assert.NotNull(rules.TryMove(1, 0, true).boxPushed);
            Assert.False(rules.Solved);
            rules.TryMove(1, 0, true);
            Assert.True(rules.Solved);
            Assert.Equal("RR", rules.Solution);
            // Once the level is solved, every move is refused.
            Assert.Null(rules.TryMove(-1, 0, true));
            // Undo returns the box from x 4 to 3 and the marker from 3 to 2 and clears Solved, so
            // moves are taken again.
            rules.UndoMove();
            Assert.False(rules.Solved);
            Assert.Equal(3, ((Item)rules.Boxes[0]).x);
            Assert.Equal(2, rules.Me.x);
            Assert.NotNull(rules.TryMove(-1, 0, true));
        }
    }
}
