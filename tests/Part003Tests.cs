/*
 * Drives the diagnostic catalogue screen end to end. Each test writes a module catalogue, a
 * test-set XML, a control-screen config and a help page into a fresh temp folder, points the
 * static AppSet settings at it, and opens the screen through AppLoader as a real window. Private
 * controls are reached by reflection (Get), choices are made through the combo boxes (Pick), and
 * the result grid is read back per column or by selecting a cell. A timer closes modal dialogs
 * that buttons raise (Answering). Dispose resets the static AppSet values, which is why the class
 * sits in the "Host settings" collection, whose tests xUnit does not run in parallel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;
using Agilent.LabDeviceToolkit.LC.InstrumentControlScreen;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>The diagnostic catalogue screen, created as the Host does, over input files made here.</summary>
    [Collection("Host settings")]
    public class Part003Tests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance, so runs never see each other's input files; Dispose
        /// deletes it recursively.
        /// </summary>
        private readonly string data = Path.Combine(Path.GetTempPath(), "part003-" + Guid.NewGuid().ToString("N"));
        private readonly string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        /// <summary>
        /// Files the tests create on the real desktop. Dispose deletes each one, because the screen
        /// reads and writes there and the folder is not private to the test.
        /// </summary>
        private readonly List<string> desktopFiles = new List<string>();
        /// <summary>
        /// Only one screen window is kept open at a time; Open and Dispose close the previous one,
        /// and the restore test relies on closing it to store the choices.
        /// </summary>
        private Form window;

        public Part003Tests()
        {
            Directory.CreateDirectory(data);
            // CreateDirectory does nothing when the folder exists, so this only makes sure the
            // export and revision tests have somewhere to write.
            Directory.CreateDirectory(desktop);
            // Four modules and one maintenance counter with its limit. The tests rely on two
            // samplers of different lines (only G7129A is listed at level None) and on G7101A,
            // which carries the factory word and is reached only in factory mode.
            File.WriteAllLines(Path.Combine(data, "ModuleCatalogue.txt"), new[]
            {
                "part G7111A Pump 1260 1260 Quaternary Pump",
                "part G7129A Sampler 1260 1260 Vialsampler",
                "part G7150A Sampler 7100 CE Sampler",
                "part G7101A Misc 7100 factory 7100 CE Instrument",
                "counter G7111A 500 h Seal wear",
            });
            // PressureTest has a title, help reference, description and two steps whose times add
            // to 2 + 4 = 6 minutes. BlockageTest has no title, so its name is shown, and its
            // firmware and option conditions earn the "*" mark. LeakCal at level OQ appears only
            // in factory mode, and Purge is a tool for two modules, so export lists it under
            // G7101A too.
            File.WriteAllText(Path.Combine(data, "Lc.testset.xml"),
                "<TestSet name='LC'>" +
                "<Test class='PressureTest' name='PressureTest' title='Pressure Test' type='EMH' level='NO' modules='G7111A' helpFile='LCHelp' helpId='pressure' description='Checks for leaks.'><Step name='a' time='2' /><Step name='b' time='4' /></Test>" +
                "<Test class='BlockageTest' name='BlockageTest' type='EMH' level='LDT' modules='G7111A' minFirmware='D.07.20' option='HighPressure' />" +
                "<Test class='LeakCal' name='LeakCal' type='CalH' level='OQ' modules='G7111A' />" +
                "<Test class='Purge' name='Purge' type='Tool' level='NO' modules='G7111A,G7101A' />" +
                "</TestSet>");
            // Group ids tie entries to the Maintenance and Flow headings, and within Flow, pos
            // puts Purge (1) before Prime (2) although Prime is listed first. Standby has no group
            // and must still be listed. minFW, opt and level feed the "*" marks, the condition
            // texts and the level overview, and the Ripple signal at level CE is seen only in
            // factory mode.
            File.WriteAllText(Path.Combine(data, "ControlScreenConfig.xml"), Config(
                "<Group id='1' title='Maintenance' /><Group id='2' title='Flow' />" +
                "<Button module='^G711' title='Standby' />" +
                "<Button module='^G711' title='Prime' group='2' pos='2' />" +
                "<Button module='^G711' title='Purge' group='2' pos='1' minFW='D.07.10' />" +
                "<Command module='^G7111' title='Reset seal counter' group='1' pos='1' level='Full' opt='SEAL' />" +
                "<CustomCommand module='^G7111' object='PumpSetup' />" +
                "<Actual module='^G711' title='Pressure' />" +
                "<Signal module='G7111A' title='Ripple' level='CE' />"));
            // The help page lives at Help/<helpFile>/<helpId>, matching PressureTest's attributes;
            // its text is what the help window must show.
            Directory.CreateDirectory(Path.Combine(data, "Help", "LCHelp"));
            File.WriteAllText(Path.Combine(data, "Help", "LCHelp", "pressure"), "How the pressure test works.");
        }

        public void Dispose()
        {
            // A test may already have closed the window itself, so only a live one is closed.
            if (window != null && !window.IsDisposed)
                window.Close();
            foreach (string file in desktopFiles)
                File.Delete(file);
            // Resets the static settings so the next test in the collection starts with no app
            // path and level None.
            AppSet.AppPath = null;
            AppSet.Settings.ProductLevel = ProductLevel.None;
            Directory.Delete(data, true);
        }

        private static string Config(string items)
        {
            return "<ControlScreenConfig>" + items + "</ControlScreenConfig>";
        }

        /// <summary>Opens the screen as the Host does (--app DiagInfo --data --level).</summary>
        private Control Open(ProductLevel level)
        {
            if (window != null && !window.IsDisposed)
                window.Close();
            // Both values are set before Create and Open, so the new screen sees this test's data
            // folder and level.
            AppSet.AppPath = data;
            AppSet.Settings.ProductLevel = level;
            // Find looks the app up by name, Create builds it and Open wraps it in a form. The
            // screen object is also a Control, which the reflection helpers need.
            IAppScreen screen = AppLoader.Create(AppLoader.Find("DiagInfo"));
            window = AppLoader.Open(screen);
            window.Show();
            return (Control)screen;
        }

        private static T Get<T>(Control screen, string field)
        {
            // Reads a private instance field by its exact name. A renamed field makes GetField
            // return null and the call fail with NullReferenceException, and a wrong T fails the
            // cast.
            return (T)screen.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
        }

        /// <summary>Picks instrument type, level and (optionally) revision, the first module coming with the type.</summary>
        private static void Pick(Control screen, int instrType, int level, string revision = null)
        {
            // The instrument type goes first because it refills the device list; level and
            // revision then apply to that module.
            Get<ComboBox>(screen, "cmbInstrType").SelectedIndex = instrType;
            Get<ComboBox>(screen, "cmbProductLevel").SelectedIndex = level;
            if (revision != null)
                Get<ComboBox>(screen, "cmbLARevision").SelectedItem = revision;
        }

        private static List<string> Column(Control screen, int column)
        {
            DataGridView grid = Get<DataGridView>(screen, "dgvResults");
            // Empty cells are skipped, so the list holds only the filled cells of the column and
            // its indices do not match grid rows. Columns 0, 1 and 2 hold tests and tools, buttons
            // and commands, and actuals and counters.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[column].Value).Where(v => v != null).Select(v => v.ToString()).ToList();
        }

        /// <summary>Selects the grid cell showing this text; returns the details text.</summary>
        private static string Select(Control screen, string text)
        {
            DataGridView grid = Get<DataGridView>(screen, "dgvResults");
            // Selects the first cell anywhere in the grid whose text matches exactly, and First
            // throws if none does. The details box is read right after, so the screen must update
            // it synchronously when the selection changes.
            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()).First(c => c.Value != null && c.Value.ToString() == text);
            return Get<TextBox>(screen, "txtDetails").Text;
        }

        /// <summary>Runs an action that opens modal dialogs; a timer answers each new window. Returns their titles.</summary>
        private static List<string> Answering(Action action, DialogResult answer)
        {
            List<string> seen = new List<string>();
            // Forms open before the action are remembered, so the timer closes only the windows
            // the action creates and never the screen itself.
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            // The Windows Forms timer ticks on the UI thread, and those ticks keep running inside
            // a modal dialog's message loop while action blocks; without it ShowDialog would never
            // return.
            using (Timer timer = new Timer { Interval = 300 })
            {
                timer.Tick += (s, e) =>
                {
                    // Newest forms come first, so a dialog opened on top of another is closed
                    // before its owner; each one is recorded by title and closed with the given
                    // result.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().Where(f => !before.Contains(f)).ToList())
                    {
                        seen.Add(f.Text);
                        f.DialogResult = answer;
                        f.Close();
                    }
                };
                timer.Start();
                // The timer is disposed when action returns, so dialogs opened later are not
                // answered.
                action();
            }
            return seen;
        }

        [Fact]
        public void QueryListsTheModulesEntriesAtTheLevelWithDetails()
        {
            Control screen = Open(ProductLevel.None);
            // At level None the level combo offers two levels and the revision chooser stays
            // hidden; factory mode adds a third level.
            Assert.Equal(2, Get<ComboBox>(screen, "cmbProductLevel").Items.Count);
            Assert.False(Get<ComboBox>(screen, "cmbLARevision").Visible);
            // Instrument type 1 holds the samplers. Only G7129A is listed, although G7150A is also
            // a sampler in the catalogue.
            Pick(screen, 1, 0);
            Assert.Equal(new[] { "G7129A \"1260 Vialsampler\"" }, Get<ComboBox>(screen, "cmbDeviceType").Items.Cast<string>());
            // Pumps at the second level: LeakCal (OQ) is absent, BlockageTest shows its "*", and
            // tests and tools each get a heading row.
            Pick(screen, 0, 1);

            Assert.Equal(new[] { "Tests", "- Pressure Test", "- BlockageTest *", "Tools", "- Purge" }, Column(screen, 0));
            Assert.Contains("- Reset seal counter *", Column(screen, 1));
            // Column 2 lists the Pressure actual and the Seal wear counter without its limit; the
            // CE-level Ripple signal is not there.
            Assert.Equal(new[] { "Actuals", "- Pressure", "Maintenance counters", "- Seal wear" }, Column(screen, 2));
            string details = Select(screen, "- Pressure Test");
            // 6 is the sum of the two step times, 2 and 4.
            Assert.Contains("Approx. time (min): 6", details);
            Assert.Contains("Description: Checks for leaks.", details);
        }

        [Fact]
        public void FactoryModeAddsTheThirdLevelFactoryPartsAndCounterLimits()
        {
            Control screen = Open(ProductLevel.Factory);
            // Type index 5 brings G7101A, the part marked factory in the catalogue. Level index 2
            // is the third level, which is present only in factory mode.
            Pick(screen, 5, 2);
            Assert.Equal("G7101A \"7100 CE Instrument\"", Get<ComboBox>(screen, "cmbDeviceType").Text);
            Pick(screen, 0, 2);
            // At the third level, LeakCal, the CE-level Ripple signal and the catalogue's 500 h
            // counter limit all appear.
            Assert.Contains("- LeakCal", Column(screen, 0));
            Assert.Contains("- Ripple", Column(screen, 2));
            Assert.Contains("- Seal wear [500 h]", Column(screen, 2));
        }

        [Fact]
        public void HelpAndObjectButtonsActOnTheSelectedEntry()
        {
            Control screen = Open(ProductLevel.Factory);
            Pick(screen, 0, 1);
            Select(screen, "- Pressure Test");
            // PressureTest has no wiki reference, so that button stays disabled. Its helpFile and
            // helpId lead to the page written in the constructor, shown in a window titled after
            // both.
            Assert.False(Get<Button>(screen, "btnWiki").Enabled);
            Get<Button>(screen, "btnHelp").PerformClick();
            Form help = Application.OpenForms.Cast<Form>().Single(f => f.Text == "LCHelp: pressure");
            Assert.Equal("How the pressure test works.", help.Controls[0].Text);
            help.Close();

            Select(screen, "- Prime");
            // With a button entry selected, the object button shows the property grid over the
            // CSButton behind that entry.
            Get<Button>(screen, "btnObject").PerformClick();
            PropertyGrid grid = Get<PropertyGrid>(screen, "propertyGrid1");
            Assert.True(grid.Visible);
            Assert.Equal("Prime", ((CSButton)grid.SelectedObject).Title);
        }

        [Fact]
        public void ExportWritesEveryModuleAtTheLevelToTheDesktop()
        {
            Control screen = Open(ProductLevel.Factory);
            // Level index 0 is Lite. Export writes one DiagnosticCatalogComplete*.txt file to the
            // desktop, found as the one file that was not there before.
            Pick(screen, 0, 0);
            List<string> before = Directory.GetFiles(desktop, "DiagnosticCatalogComplete*.txt").ToList();
            Get<Button>(screen, "btnExport").PerformClick();
            string file = Directory.GetFiles(desktop, "DiagnosticCatalogComplete*.txt").Except(before).Single();
            desktopFiles.Add(file);
            string[] lines = File.ReadAllLines(file);
            // The second line names the level, and each entry is written as "module, title" for
            // every module. So Purge appears under G7101A as well, while BlockageTest (LDT) is not
            // at Lite.
            Assert.Equal("Product level: Lite", lines[1]);
            Assert.Contains("G7111A, Pressure Test", lines);
            Assert.Contains("G7111A, Prime", lines);
            Assert.Contains("G7101A, Purge", lines);
            Assert.DoesNotContain("G7111A, BlockageTest", lines);
        }

        [Fact]
        public void PrintAndPreviewRenderThePagesOrTellThatNoPrinterIsThere()
        {
            Control screen = Open(ProductLevel.Factory);
            Pick(screen, 0, 1);
            PrintDocument document = Get<PrintDocument>(screen, "printDocument1");
            // Without a printer, Print shows a "Diagnostics Information" message and is disabled
            // afterwards, and Preview also raises at least one dialog; Answering closes both.
            if (PrinterSettings.InstalledPrinters.Count == 0)
            {
                Button print = Get<Button>(screen, "btnPrint");
                List<string> dialogs = Answering(() => print.PerformClick(), DialogResult.OK);
                Assert.Contains("Diagnostics Information", dialogs);
                Assert.False(print.Enabled);
                Assert.NotEmpty(Answering(() => Get<Button>(screen, "btnPreview").PerformClick(), DialogResult.Cancel));
            }

            // The pages as the print system asks for them, drawn on a bitmap.
            Type type = typeof(PrintDocument);
            // OnBeginPrint and OnPrintPage are protected, so they are invoked by reflection to run
            // the document's handlers without a printer. OnBeginPrint runs first, as the print
            // system would, before any page is requested.
            type.GetMethod("OnBeginPrint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(document, new object[] { new PrintEventArgs() });
            int pages = 0;
            using (Bitmap page = new Bitmap(850, 300))
            using (Graphics graphics = Graphics.FromImage(page))
            {
                PrintPageEventArgs args;
                // Pages are drawn until the handler clears HasMorePages, and the cap of 20 stops a
                // handler that never does. The range 2..19 asserts both that the list spans pages
                // and that printing ended on its own.
                do
                {
                    // Each page gets a fresh args object. The 200-pixel-high margin box is small
                    // enough that the full list needs more than one page.
                    args = new PrintPageEventArgs(graphics, new Rectangle(50, 50, 750, 200), new Rectangle(0, 0, 850, 300), null);
                    type.GetMethod("OnPrintPage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(document, new object[] { args });
                    pages++;
                } while (args.HasMorePages && pages < 20);
            }
            Assert.InRange(pages, 2, 19);
        }

        [Fact]
        public void ChoicesAreSavedOnReleaseAndRestoredOnInit()
        {
            Control screen = Open(ProductLevel.None);
            Pick(screen, 1, 1);
            // Closing the window releases the screen, which must store the type, module and level
            // for the next Open.
            window.Close();
            screen = Open(ProductLevel.None);
            // Reopening over the same data folder restores Samplers, the G7129A module and level
            // index 1.
            Assert.Equal("Samplers", Get<ComboBox>(screen, "cmbInstrType").Text);
            Assert.StartsWith("G7129A", Get<ComboBox>(screen, "cmbDeviceType").Text);
            Assert.Equal(1, Get<ComboBox>(screen, "cmbProductLevel").SelectedIndex);
        }

        [Fact]
        public void DesktopControlScreenFilesAreRevisionsReadFromTheirFile()
        {
            // The unique file name keeps runs on the shared desktop from picking up each other's
            // revisions. Both files are registered for deletion before they are written.
            string name = "ControlScreenConfigTest" + Guid.NewGuid().ToString("N");
            string xml = Path.Combine(desktop, name + ".xml"), fsa = Path.Combine(desktop, name + ".fsa");
            desktopFiles.Add(xml);
            desktopFiles.Add(fsa);
            File.WriteAllText(xml, Config("<Button module='G7111A' title='From the xml file' />"));
            // The .fsa revision is the same kind of XML, gzip-compressed; the screen must
            // decompress it to find the actual.
            using (GZipStream zip = new GZipStream(File.Create(fsa), CompressionMode.Compress))
            using (StreamWriter writer = new StreamWriter(zip))
                writer.Write(Config("<Actual module='G7111A' title='From the fsa file' />"));

            // At FSE level the revision chooser lists the desktop ControlScreenConfig files by
            // file name.
            Control screen = Open(ProductLevel.FSE);
            ComboBox revisions = Get<ComboBox>(screen, "cmbLARevision");
            Assert.Contains(name + ".xml", revisions.Items.Cast<string>());
            Pick(screen, 0, 2, name + ".xml");
            // A chosen revision replaces the data folder's config. Its button is listed, Prime
            // from the default config is gone, and no maintenance counters are shown.
            Assert.Contains("- From the xml file", Column(screen, 1));
            Assert.DoesNotContain("- Prime", Column(screen, 1));
            Assert.DoesNotContain("Maintenance counters", Column(screen, 2));
            Pick(screen, 0, 2, name + ".fsa");
            Assert.Contains("- From the fsa file", Column(screen, 2));
        }

        [Fact]
        public void EntriesShowTheirFirmwareAndOptionConditions()
        {
            Control screen = Open(ProductLevel.Factory);
            Pick(screen, 0, 1);
            // The "*" marks an entry with conditions. The details spell out minFW, opt, and
            // BlockageTest's minFirmware and option as one exclusion line.
            Assert.Contains("Minimum firmware: D.07.10", Select(screen, "- Purge *"));
            Assert.Contains("Option: SEAL", Select(screen, "- Reset seal counter *"));
            Assert.Contains("Exclusion: firmware before D.07.20, without option HighPressure", Select(screen, "- BlockageTest *"));
        }

        [Fact]
        public void ButtonsAreListedByGroupInGroupOrderUngroupedOnesIncluded()
        {
            Control screen = Open(ProductLevel.None);
            Pick(screen, 0, 1);
            List<string> buttons = Column(screen, 1);
            // Column 1 begins with the Buttons heading. Ungrouped Standby and the custom command,
            // shown by its object name in angle brackets, are listed too.
            Assert.Equal("Buttons", buttons[0]);
            Assert.Contains("- Standby", buttons);
            Assert.Contains("- <PumpSetup>", buttons);
            int flow = buttons.IndexOf("- Flow"), maintenance = buttons.IndexOf("- Maintenance");
            Assert.True(flow > 0 && maintenance > 0);
            // Under Flow, Purge (pos 1) comes before Prime (pos 2), the reverse of their order in
            // the config.
            Assert.Equal(new[] { "- Purge *", "- Prime" }, buttons.Skip(flow + 1).Take(2));
            Assert.Equal("- Reset seal counter *", buttons[maintenance + 1]);
        }

        [Fact]
        public void OverviewMarksTheLevelsEachEntryIsOn()
        {
            Control screen = Open(ProductLevel.None);
            Pick(screen, 0, 1);
            // With the overview on, column 1 of an entry's row holds the levels it appears on,
            // separated by spaces. PressureTest (NO) is on Lite and Full, while BlockageTest (LDT)
            // and the Full-level command are only on Full.
            Get<CheckBox>(screen, "chkOverview").Checked = true;
            DataGridView grid = Get<DataGridView>(screen, "dgvResults");
            // Finds the single row whose first cell equals the entry; Single throws if the entry
            // is missing or listed twice.
            Func<string, string> levels = entry => grid.Rows.Cast<DataGridViewRow>().Single(r => r.Cells[0].Value != null && r.Cells[0].Value.ToString() == entry).Cells[1].Value.ToString();
            Assert.Equal(new[] { "Lite", "Full" }, levels("- Pressure Test").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal("Full", levels("- BlockageTest *").Trim());
            Assert.Equal("Full", levels("- Reset seal counter *").Trim());
        }
    }
}
