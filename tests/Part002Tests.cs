using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;
using Agilent.InstrDiag.DataMigration;
using Agilent.InstrDiag.LcAddon;
using Xunit;

namespace Tests
{
    public class Part002Tests : IDisposable
    {
        private const string Pump = "TestType/Pump/G1311A%3ADE12345678/";
        private const string Detector = "TestType/Detector/G1315D%3ADE87654321/";
        private readonly string root = Path.Combine(Path.GetTempPath(), "part002-" + Guid.NewGuid().ToString("N"));

        public Part002Tests()
        {
            Directory.CreateDirectory(root);
            AppSet.AppPath = Path.Combine(root, "app");
        }

        public void Dispose()
        {
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        // A result file as the archive holds it: the XML test result between other bytes.
        private static byte[] Result(string title, string status, string stopTime)
        {
            string xml = "<?xml version=\"1.0\"?>\r\n<TESTSET NAME=\"t\" NAME_LOCALIZED=\"" + title + "\" DESCRIPTION=\"d\">\r\n" +
                "<TESTSTATUS>" + status + "</TESTSTATUS>\r\n<TESTSTOPTIME>" + stopTime + "</TESTSTOPTIME>\r\n</TESTSET>";
            return new byte[] { 1, 2, 3, 0x41 }.Concat(Encoding.UTF8.GetBytes(xml)).Concat(new byte[] { 0, 0x42 }).ToArray();
        }

        // Writes LMDArchive.zip into a new folder and returns the folder.
        private string Archive(string name, params Tuple<string, byte[]>[] entries)
        {
            string folder = Path.Combine(root, name);
            Directory.CreateDirectory(folder);
            using (ZipArchive zip = new ZipArchive(File.Create(Path.Combine(folder, "LMDArchive.zip")), ZipArchiveMode.Create))
                foreach (Tuple<string, byte[]> entry in entries)
                    using (Stream s = zip.CreateEntry(entry.Item1).Open())
                        s.Write(entry.Item2, 0, entry.Item2.Length);
            return folder;
        }

        private static Tuple<string, byte[]> Entry(string path, byte[] data)
        {
            return Tuple.Create(path, data);
        }

        // Creates and shows the form as Program.Main does, then lets it look for the archive as it
        // does when it gains focus (Xvfb has no window manager to activate it).
        private static ImportForm Open(params string[] args)
        {
            Type program = typeof(ImportForm).Assembly.GetType("Agilent.InstrDiag.DataMigration.Program");
            string archivePath = (string)program.GetMethod("ParseCmdArgs", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            ImportForm form = new ImportForm(args);
            form.ArchivePath = archivePath;
            form.Show();
            Application.DoEvents();
            typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
            Application.DoEvents();
            return form;
        }

        private static T Control<T>(ImportForm form, string name)
        {
            return (T)typeof(ImportForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static void Import(string folder, params string[] more)
        {
            ImportForm form = Open(new[] { "/PATH:" + folder }.Concat(more).ToArray());
            Assert.Contains(Path.Combine(folder, "LMDArchive.zip"), Control<Label>(form, "lblInfo").Text);
            Control<Button>(form, "btnOk").PerformClick();
            ProgressBar bar = Control<ProgressBar>(form, "progressBar1");
            Assert.Equal(bar.Maximum, bar.Value);
            Assert.StartsWith("Done", Control<Label>(form, "label2").Text);
            form.Close();
        }

        private LcDevice Record(string name)
        {
            using (FileStream fs = File.OpenRead(Path.Combine(AppSet.GetAppPath(), "Data", name + ".xml")))
                return (LcDevice)new LcAddonInstrument().LoadLabDevice(fs);
        }

        [Fact]
        public void ImportWritesResultsAndAddsThemToTheDeviceRecords()
        {
            Import(Archive("first",
                Entry(Pump + "1.res", Result("Leak Test", "Passed", "2010-05-03 10:15:30")),
                Entry(Pump + "2.res", Result("Pressure Test", "Failed", "2010-05-04 11:20:00")),
                Entry(Detector + "1.res", Result("Lamp Test", "Passed", "2010-06-01 09:00:00")),
                Entry(Detector + "2.res", Result("Noise Test", "Passed", "2010-06-01 09:05:00"))));

            string lrs = Path.Combine(AppSet.GetAppPath(), "Results", "LDT_Diagnosis_04-05-2010_11-20_00.lrs");
            Assert.Equal(4, Directory.GetFiles(Path.GetDirectoryName(lrs), "*.lrs").Length);
            string text = File.ReadAllText(lrs);
            Assert.StartsWith("<?xml", text);
            Assert.EndsWith("</TESTSET>", text);
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "LMDArchive")));

            LcDevice pump = Record("G1311A-DE12345678");
            Assert.Equal("G1311A:DE12345678", pump.UniqueId);
            LogResult failed = pump.Results.Single(r => r.Title == "Pressure Test");
            Assert.Equal("Failed", failed.Result);
            Assert.Equal(new DateTime(2010, 5, 4, 11, 20, 0), failed.TimeStamp);
            Assert.Equal("LDT_Diagnosis_04-05-2010_11-20_00.lrs", failed.FilePath);
            Assert.Equal(new[] { "Lamp Test", "Noise Test" }, Record("G1315D-DE87654321").Results.Select(r => r.Title).OrderBy(t => t));

            Import(Archive("second", Entry(Pump + "3.res", Result("Flow Test", "Passed", "2011-01-02 08:00:00"))));
            Assert.Equal(3, Record("G1311A-DE12345678").Results.Count);
            Assert.Equal(2, Record("G1315D-DE87654321").Results.Count);
        }

        [Fact]
        public void MissingArchiveLeavesOnlyCancelAndSetupClosesTheFormByItself()
        {
            string empty = Path.Combine(root, "empty");
            Directory.CreateDirectory(empty);
            ImportForm form = Open("/PATH:" + empty);
            Assert.StartsWith(Path.Combine(empty, "LMDArchive.zip") + " wasn't found", Control<Label>(form, "lblInfo").Text);
            Assert.False(Control<Button>(form, "btnOk").Visible);
            Assert.True(Control<Button>(form, "btnCancelProceed").Visible);
            form.Close();

            Assert.True(Open("/PATH:" + empty, "/SETUP").IsDisposed);

            string folder = Archive("setup", Entry(Pump + "1.res", Result("Leak Test", "Passed", "2010-05-03 10:15:30")));
            form = Open("/PATH:" + folder, "/SETUP");
            Control<Button>(form, "btnOk").PerformClick();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void CancelClosesTheForm()
        {
            ImportForm form = Open("/PATH:" + Archive("cancel"));
            Control<Button>(form, "btnCancelProceed").PerformClick();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void ArchiveWithoutTestTypeFolderImportsNothing()
        {
            Import(Archive("other", Entry("Other/readme.txt", new byte[] { 1 })));
            Assert.Empty(Directory.GetFiles(Path.Combine(AppSet.GetAppPath(), "Results")));
        }

        [Fact]
        public void FilesWithoutAStopTimeOrAWholeResultAreSkippedAndTheOthersImported()
        {
            string result = Encoding.UTF8.GetString(Result("Flow Test", "Passed", "2010-05-04 08:00:00"));
            Import(Archive("skipped",
                Entry(Pump + "1.res", Encoding.UTF8.GetBytes(result.Replace("<TESTSTOPTIME>2010-05-04 08:00:00</TESTSTOPTIME>", ""))),
                Entry(Pump + "2.res", Encoding.UTF8.GetBytes(result.Replace("</TESTSET>", ""))),
                Entry(Pump + "3.res", new byte[] { 1, 2, 3 }),
                Entry(Pump + "4.res", Result("Leak Test", "Passed", "2010-05-03 10:15:30")),
                Entry(Pump + "5.res", Encoding.UTF8.GetBytes(result.Replace("<?xml version=\"1.0\"?>", "<?xml version=\"1.0\" encoding=\"utf-8\"?>")))));

            Assert.Equal(new[] { "Flow Test", "Leak Test" }, Record("G1311A-DE12345678").Results.Select(r => r.Title).OrderBy(t => t));
        }

        [Fact]
        public void ShorterDeviceRecordReplacesTheOldOneWhole()
        {
            string data = Path.Combine(AppSet.GetAppPath(), "Data");
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "G1311A-DE12345678.xml"),
                "<LabDevice type=\"G1311A\" serial=\"DE12345678\">\r\n<!--" + new string(' ', 2000) + "-->\r\n</LabDevice>");

            Import(Archive("short", Entry(Pump + "1.res", Result("Leak Test", "Passed", "2010-05-03 10:15:30"))));

            Assert.Equal("Leak Test", Record("G1311A-DE12345678").Results.Single().Title);
        }
    }
}
