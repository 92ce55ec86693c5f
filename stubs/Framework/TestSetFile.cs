// Stand-in for the host's test-set definitions: reads a test-set file (see README, "The test
// set"). The test engine stand-in runs the procedures it lists; the catalogue stand-ins list them.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Agilent.LabDeviceToolkit
{
    public class TestSetStep
    {
        public string Name;
        /// <summary>Approximate time of the step in minutes.</summary>
        public double Time;
        /// <summary>The methods the step calls, in order: the method's name, then its argument (or null).</summary>
        public List<string[]> Calls = new List<string[]>();
    }

    public class TestSetLimit
    {
        public string Name;
        public double? Low;
        public double? High;
        public string Unit;
    }

    /// <summary>One procedure of a test set.</summary>
    public class TestSetEntry
    {
        public int Number;
        /// <summary>The procedure's class name (with or without its namespace).</summary>
        public string Class;
        /// <summary>The procedure's name: a key of the part's TestsetStrings.</summary>
        public string Name;
        /// <summary>EMH (test), CalH (calibration) or Tool.</summary>
        public string Type;
        /// <summary>NO, LDT or OQ.</summary>
        public string Level;
        /// <summary>The module types the procedure is for.</summary>
        public List<string> Modules = new List<string>();
        public List<TestSetStep> Steps = new List<TestSetStep>();
        public List<TestSetLimit> Limits = new List<TestSetLimit>();
        public Dictionary<string, string> Values = new Dictionary<string, string>();
        /// <summary>Every attribute of the Test element, for readers that need more.</summary>
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();
    }

    /// <summary>A test-set file: its procedures in file order.</summary>
    public class TestSetFile
    {
        public string Path;
        public List<TestSetEntry> Tests = new List<TestSetEntry>();

        public static TestSetFile Load(string path)
        {
            XElement root = XDocument.Load(path).Root;
            TestSetFile file = new TestSetFile { Path = path };
            foreach (XElement t in root.Elements("Test"))
            {
                TestSetEntry entry = new TestSetEntry
                {
                    Number = (int?)t.Attribute("number") ?? 0,
                    Class = (string)t.Attribute("class"),
                    Name = (string)t.Attribute("name"),
                    Type = (string)t.Attribute("type") ?? "EMH",
                    Level = (string)t.Attribute("level") ?? "NO",
                };
                foreach (XAttribute a in t.Attributes())
                    entry.Attributes[a.Name.LocalName] = a.Value;
                string modules = (string)t.Attribute("modules");
                if (!string.IsNullOrEmpty(modules))
                    entry.Modules.AddRange(modules.Split(new[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries));
                foreach (XElement s in t.Elements("Step"))
                    entry.Steps.Add(new TestSetStep { Name = (string)s.Attribute("name"), Time = Number(s.Attribute("time")) ?? 0,
                        Calls = s.Elements("Call").Select(c => new[] { (string)c.Attribute("method"), (string)c.Attribute("arg") }).ToList() });
                foreach (XElement l in t.Elements("Limit"))
                    entry.Limits.Add(new TestSetLimit { Name = (string)l.Attribute("name"), Low = Number(l.Attribute("low")), High = Number(l.Attribute("high")), Unit = (string)l.Attribute("unit") });
                foreach (XElement v in t.Elements("Value"))
                    entry.Values[(string)v.Attribute("name")] = v.Value;
                file.Tests.Add(entry);
            }
            return file;
        }

        private static double? Number(XAttribute a)
        {
            if (a == null || a.Value.Trim().Length == 0)
                return null;
            return double.Parse(a.Value, CultureInfo.InvariantCulture);
        }
    }
}
