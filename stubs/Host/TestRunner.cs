// Stand-in for the host program's test runner: finds the test procedures in the parts'
// assemblies, runs the named ones in order as one run against the simulated instrument of a
// device file, and prints each one's status, comment, named values, tables and signals.
//   Host.exe --test <class or number> [...] --device <file> [--testset <file>]
// A class name runs its first test-set entry, a number the entry of that number. The test set
// defaults to the <assembly>.testset.xml beside the first named class's assembly.
// The run is unattended: operator questions take the device file's answers. A procedure with its
// own panel (ICustomUI) shows it in a window while it runs (PanelWindow.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Automation;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.LC;
using Agilent.LabDeviceToolkit.UIControls;
using Agilent.LabDeviceToolkit.Windows.Forms;
using Agilent.LabDeviceToolkit.Xml;

namespace Host
{
    public static class TestRunner
    {
        /// <summary>Seconds a test may neither end nor move on, unless the device file says otherwise.</summary>
        public const double DefaultTimeLimit = 60;

        /// <summary>Every test procedure class in the assemblies beside the Host.</summary>
        public static List<Type> TestTypes()
        {
            return AppLoader.TypesBesideHost(typeof(LCBase));
        }

        /// <summary>The test procedure class with this class name (short or full), or null.</summary>
        public static Type Find(string name)
        {
            return TestTypes().FirstOrDefault(t => t.Name == name || t.FullName == name);
        }

        /// <summary>The test set that ships beside the class's assembly.</summary>
        public static string DefaultTestSet(Type type)
        {
            return Path.ChangeExtension(new Uri(type.Assembly.CodeBase).LocalPath, ".testset.xml");
        }

        /// <summary>Runs the procedures (class names or entry numbers) as one run and prints their results; the tests, in order.</summary>
        public static List<LCBase> Run(IList<string> classes, string deviceFile, string testSetFile, TextWriter output, bool unattended = true)
        {
            Type first = classes.Where(c => !int.TryParse(c, out _)).Select(Find).FirstOrDefault();
            if (testSetFile == null && first == null)
                throw new ArgumentException("Name a test procedure class first, or a test set with --testset");
            TestSetFile testSet = TestSetFile.Load(testSetFile ?? DefaultTestSet(first));
            List<Type> types = new List<Type>();
            List<TestSetEntry> entries = new List<TestSetEntry>();
            foreach (string name in classes)
            {
                TestSetEntry entry = int.TryParse(name, out int number) ? testSet.Tests.FirstOrDefault(e => e.Number == number) : null;
                Type type = Find(entry == null ? name : entry.Class);
                if (type == null)
                    throw new ArgumentException("No test procedure named " + name);
                entry = entry ?? testSet.Tests.FirstOrDefault(e => e.Class == type.Name || e.Class == type.FullName);
                if (entry == null)
                    throw new ArgumentException("The test set " + testSet.Path + " does not define " + type.Name);
                types.Add(type);
                entries.Add(entry);
            }

            DeviceFile device = DeviceFile.Load(deviceFile);
            OperatorAnswers.Set(unattended ? device.Rules("answer").Select(r => r.Rest) : null);
            DeviceRule limit = device.Rules("timeout").LastOrDefault();
            double seconds = limit == null ? DefaultTimeLimit : double.Parse(limit.Words[0], CultureInfo.InvariantCulture);
            TestEngine engine = new TestEngine(new InstrumentControl(device), TimeSpan.FromSeconds(seconds));
            engine.SelectedTests = entries.Select(e => e.Number).ToArray();

            List<LCBase> tests = new List<LCBase>();
            for (int i = 0; i < types.Count; i++)
            {
                PanelWindow panel = typeof(ICustomUI).IsAssignableFrom(types[i]) ? new PanelWindow(types[i], unattended) : null;
                LCBase test = panel != null ? panel.Test : (LCBase)Activator.CreateInstance(types[i]);
                TestEngine.Define(test, entries[i]);
                engine.Run(test);
                panel?.Dispose();
                tests.Add(test);
                Print(output, entries[i], test);
            }
            return tests;
        }

        /// <summary>Runs from the command line; 0 when every test passed.</summary>
        public static int RunFromArguments(string[] args)
        {
            int at = Array.IndexOf(args, "--test");
            List<string> classes = args.Skip(at + 1).TakeWhile(a => !a.StartsWith("--")).ToList();
            string device = Program.Argument(args, "--device");
            if (classes.Count == 0 || device == null)
            {
                Console.Error.WriteLine("Usage: Host.exe --test <class or number> [...] --device <file> [--testset <file>]");
                return 2;
            }
            try
            {
                List<LCBase> tests = Run(classes, device, Program.Argument(args, "--testset"), Console.Out);
                return tests.All(t => t.TestResult.STATUS == TESTSTATUS.PASSED) ? 0 : 1;
            }
            catch (Exception e) when (e is ArgumentException || e is IOException || e is FormatException || e is System.Xml.XmlException)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
        }

        /// <summary>
        /// From the Host's window: asks for a device file and runs InitializeTestset and the
        /// procedure in a window that shows the results; the operator answers real dialogs (and
        /// works a procedure's own panel in its window).
        /// </summary>
        public static void RunInWindow(Type type, IWin32Window owner)
        {
            string device;
            using (OpenFileDialog pick = new OpenFileDialog { Title = "Device file for " + type.Name })
            {
                if (pick.ShowDialog(owner) != DialogResult.OK)
                    return;
                device = pick.FileName;
            }
            TextBox text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9) };
            Form window = new Form { Text = type.Name, Width = 800, Height = 600 };
            window.Controls.Add(text);
            window.Show(owner);
            StringWriter output = new StringWriter();
            List<string> classes = type.Name == "InitializeTestset" || type.Assembly.GetType(type.Namespace + ".InitializeTestset") == null ? new List<string> { type.Name } : new List<string> { "InitializeTestset", type.Name };
            Thread run = new Thread(() =>
            {
                try { Run(classes, device, null, output, false); }
                catch (Exception e) { output.WriteLine(e.Message); }
                window.BeginInvoke((Action)(() => text.Text = output.ToString()));
            });
            run.SetApartmentState(ApartmentState.STA);
            run.IsBackground = true;
            run.Start();
        }

        /// <summary>The text of the test's name key in its part's TestsetStrings, else the key.</summary>
        private static string DisplayName(Type type, string key)
        {
            Type strings = type.Assembly.GetTypes().FirstOrDefault(t => t.Name == "TestsetStrings");
            PropertyInfo property = strings == null || key == null ? null : strings.GetProperty(key, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return property == null ? key : (string)property.GetValue(null, null);
        }

        private static void Print(TextWriter output, TestSetEntry entry, LCBase test)
        {
            TESTRESULT result = test.TestResult;
            output.WriteLine("== {0} {1} ({2})", entry.Number, entry.Class, DisplayName(test.GetType(), entry.Name));
            output.WriteLine("status: {0}", result.STATUS);
            if (!string.IsNullOrEmpty(result.COMMENT))
                output.WriteLine("comment: {0}", result.COMMENT);
            foreach (LogLine line in test.Log)
                output.WriteLine("log {0}: {1}", line.Category, line.Text);
            foreach (NAMEDVALUE v in result.NAMEDVALUES)
                output.WriteLine("value: {0} = {1} {2} ({3}){4}", v.NAME, v.VALUE, v.UNIT, v.ISVALID ? "valid" : "invalid",
                    v.LIMITS == null ? "" : " limits " + string.Join(", ", v.LIMITS) + (v.EXTENDED_INFO == null ? "" : " [" + v.EXTENDED_INFO + "]"));
            foreach (TABLE table in result.TABLES)
            {
                output.WriteLine("table: {0}: {1}", table.NAME, string.Join(" | ", table.COLUMNS));
                foreach (List<string> row in table.ROWS)
                    output.WriteLine("  {0}", string.Join(" | ", row));
            }
            foreach (SIGNAL signal in result.SIGNALS)
                PrintSignal(output, "", signal);
            foreach (SIGNALCOLLECTION collection in result.SIGNALCOLLECTIONS)
                foreach (SIGNAL signal in collection.SIGNALS)
                    PrintSignal(output, collection.NAME + " / ", signal);
        }

        private static void PrintSignal(TextWriter output, string prefix, SIGNAL signal)
        {
            double[] y = signal.GetSignalDataY() ?? new double[0];
            output.WriteLine(string.Format(CultureInfo.InvariantCulture, "signal: {0}{1}: {2} points{3}", prefix, signal.NAME, y.Length,
                y.Length == 0 ? "" : string.Format(CultureInfo.InvariantCulture, ", x step {0}, min {1}, max {2}, last {3}", signal.X_STEP, y.Min(), y.Max(), y[y.Length - 1])));
        }
    }
}
