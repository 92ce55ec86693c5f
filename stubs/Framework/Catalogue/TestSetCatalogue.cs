// Stand-in for the LC/CE add-on's test-set catalogue: which test, calibration and tool procedures
// the test sets offer for a module at a product level. It lists the test-set files (see README,
// "The test set"): every *.testset.xml in the host's data folder and beside the program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Agilent.InstrDiag.Common;
using Agilent.LabDeviceToolkit;

namespace Agilent.InstrDiag.LcAddon
{
    /// <summary>The kinds of procedure: the test set's type attribute.</summary>
    public enum ProcedureTypes { EMH, CalH, Tool }

    /// <summary>The product levels of the test sets, lowest first; a procedure is on its level and above.</summary>
    public enum ProductLevelLDT { NO = 0, LDT = 1, OQ = 2 }

    /// <summary>A procedure that a test set offers.</summary>
    public class ProcedureInfo
    {
        /// <summary>The test set's name key.</summary>
        public string Name { get; set; }
        /// <summary>The shown name: the test's title attribute, else its name.</summary>
        public string NameLocalized { get; set; }
        /// <summary>The procedure's class name.</summary>
        public string ItemName { get; set; }
    }

    /// <summary>The procedures of the test sets that it has been given.</summary>
    public class TestSetParser
    {
        protected readonly List<TestSetFile> files = new List<TestSetFile>();

        /// <summary>Adds a test set read from a stream (e.g. an archived one).</summary>
        public void AddTestset(Stream stream)
        {
            string temp = Path.GetTempFileName();
            try
            {
                using (FileStream copy = File.Create(temp))
                    stream.CopyTo(copy);
                files.Add(TestSetFile.Load(temp));
            }
            finally
            {
                File.Delete(temp);
            }
        }

        /// <summary>The procedures of this type for the module, on the level or a lower one, in file order.</summary>
        public List<ProcedureInfo> FilterProcedures(string deviceType, ProductLevelLDT level, ProcedureTypes type)
        {
            List<ProcedureInfo> found = new List<ProcedureInfo>();
            foreach (TestSetEntry entry in Entries().Where(e => e.Modules.Contains(deviceType)))
            {
                ProductLevelLDT entryLevel;
                if (!Enum.TryParse(entry.Level, true, out entryLevel) || entryLevel > level)
                    continue;
                if (!string.Equals(entry.Type, type.ToString(), StringComparison.OrdinalIgnoreCase) || found.Exists(p => p.Name == entry.Name))
                    continue;
                string title;
                found.Add(new ProcedureInfo { Name = entry.Name, NameLocalized = entry.Attributes.TryGetValue("title", out title) ? title : entry.Name, ItemName = entry.Class });
            }
            return found;
        }

        /// <summary>
        /// The conditions under which the procedure is left out for the module: its minFirmware,
        /// maxFirmware and option attributes. Empty when it has none.
        /// </summary>
        public string CheckPluginExclusionReasons(string name, string deviceType)
        {
            TestSetEntry entry = Find(name, deviceType);
            if (entry == null)
                return "";
            List<string> reasons = new List<string>();
            string value;
            if (entry.Attributes.TryGetValue("minFirmware", out value))
                reasons.Add("firmware before " + value);
            if (entry.Attributes.TryGetValue("maxFirmware", out value))
                reasons.Add("firmware after " + value);
            if (entry.Attributes.TryGetValue("option", out value))
                reasons.Add("without option " + value);
            return string.Join(", ", reasons);
        }

        /// <summary>Help file and topic, approximate time in minutes (sum of its steps), description and type of a procedure.</summary>
        public void GetPluginInfo(string name, string deviceType, out string helpFile, out string helpID,
            out string approxTime, out string description, out string category)
        {
            helpFile = helpID = approxTime = description = category = "";
            TestSetEntry entry = Find(name, deviceType);
            if (entry == null)
                return;
            entry.Attributes.TryGetValue("helpFile", out helpFile);
            entry.Attributes.TryGetValue("helpId", out helpID);
            entry.Attributes.TryGetValue("description", out description);
            double minutes = entry.Steps.Sum(s => s.Time);
            approxTime = minutes > 0 ? Math.Ceiling(minutes).ToString(CultureInfo.CurrentCulture) : "";
            category = entry.Type;
        }

        protected virtual IEnumerable<TestSetEntry> Entries()
        {
            return files.SelectMany(f => f.Tests);
        }

        private TestSetEntry Find(string name, string deviceType)
        {
            List<TestSetEntry> named = Entries().Where(e => e.Name == name).ToList();
            return named.FirstOrDefault(e => e.Modules.Contains(deviceType)) ?? named.FirstOrDefault();
        }
    }

    /// <summary>The add-on's test sets: the *.testset.xml files of the data folder and the program folder.</summary>
    public class TestSetController : TestSetParser
    {
        private static readonly TestSetController instance = new TestSetController();
        public static TestSetController Instance { get { return instance; } }

        private string loadedFrom;

        protected override IEnumerable<TestSetEntry> Entries()
        {
            string folder = AppSet.GetAppPath();
            if (folder != loadedFrom)
            {
                files.Clear();
                foreach (string dir in new[] { folder, AppDomain.CurrentDomain.BaseDirectory }.Where(Directory.Exists).Distinct())
                {
                    foreach (string path in Directory.GetFiles(dir, "*.testset.xml"))
                        files.Add(Localize(TestSetFile.Load(path)));
                }
                loadedFrom = folder;
            }
            return base.Entries();
        }

        /// <summary>
        /// A test's name is a key of the TestsetStrings of the part's assembly beside the file
        /// (&lt;part&gt;.testset.xml, &lt;part&gt;.dll): its text is the title, and the text of the key
        /// with _Desc for _Name the description, where the test gives none.
        /// </summary>
        private static TestSetFile Localize(TestSetFile file)
        {
            string dll = file.Path.Substring(0, file.Path.Length - ".testset.xml".Length) + ".dll";
            Assembly assembly = File.Exists(dll) ? Assembly.LoadFrom(dll) : null;
            string resource = assembly == null ? null : assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".TestsetStrings.resources"));
            if (resource == null)
                return file;
            ResourceManager strings = new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), assembly);
            foreach (TestSetEntry entry in file.Tests.Where(e => e.Name != null))
            {
                string text = strings.GetString(entry.Name);
                if (text != null && !entry.Attributes.ContainsKey("title"))
                    entry.Attributes["title"] = text;
                text = entry.Name.EndsWith("_Name") ? strings.GetString(entry.Name.Substring(0, entry.Name.Length - 5) + "_Desc") : null;
                if (text != null && !entry.Attributes.ContainsKey("description"))
                    entry.Attributes["description"] = text;
            }
            return file;
        }
    }
}
