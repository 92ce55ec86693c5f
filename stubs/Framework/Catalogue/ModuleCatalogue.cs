// Stand-in for the instrument toolkit's LC device driver lookups: module families, series, part
// numbers, labels, images and maintenance counters, read from the module catalogue file
// ModuleCatalogue.txt in the host's data folder (see README, "Stand-ins").
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using Agilent.InstrDiag.Common;

namespace Agilent.LabDeviceToolkit.IO
{
    /// <summary>The device driver's lookup tables, read from the module catalogue file.</summary>
    public class AgilentLCDevDrv
    {
        public const string CatalogueFileName = "ModuleCatalogue.txt";

        public enum LookupDetailsTypes { PartInModuleFamily, PartInSeries }

        private class Part
        {
            public string Number, Family, Series, Label;
            public bool FactoryOnly;
            public List<LC1100Counter> Counters = new List<LC1100Counter>();
        }

        private readonly List<Part> parts = new List<Part>();
        private readonly string folder;

        /// <summary>Reads the catalogue of the host's data folder (no file: an empty catalogue).</summary>
        public AgilentLCDevDrv()
        {
            folder = AppSet.GetAppPath();
            string path = Path.Combine(folder, CatalogueFileName);
            if (!File.Exists(path))
                return;
            DeviceFile file = DeviceFile.Load(path);
            foreach (DeviceRule rule in file.Rules("part"))
            {
                // part <number> <family> <series> [factory] <label ...>
                if (rule.Words.Length < 3)
                    continue;
                Part part = new Part { Number = rule.Words[0], Family = rule.Words[1], Series = rule.Words[2] };
                int labelStart = 3;
                if (rule.Words.Length > 3 && rule.Words[3].Equals("factory", StringComparison.OrdinalIgnoreCase))
                {
                    part.FactoryOnly = true;
                    labelStart = 4;
                }
                part.Label = string.Join(" ", rule.Words, labelStart, rule.Words.Length - labelStart);
                parts.Add(part);
            }
            foreach (DeviceRule rule in file.Rules("counter"))
            {
                // counter <part number> <limit> <unit or -> <name ...>
                Part part = rule.Words.Length < 4 ? null : parts.Find(p => p.Number == rule.Words[0]);
                if (part == null)
                    continue;
                part.Counters.Add(new LC1100Counter(
                    string.Join(" ", rule.Words, 3, rule.Words.Length - 3),
                    double.Parse(rule.Words[1], CultureInfo.InvariantCulture),
                    rule.Words[2] == "-" ? "" : rule.Words[2]));
            }
        }

        /// <summary>
        /// The part numbers of a module family or a series, in catalogue order; parts marked
        /// "factory" only when bFactory is set.
        /// </summary>
        public List<string> LookupDetails(LookupDetailsTypes type, string param, bool bFactory)
        {
            List<string> found = new List<string>();
            foreach (Part part in parts)
            {
                string key = type == LookupDetailsTypes.PartInSeries ? part.Series : part.Family;
                if (string.Equals(key, param, StringComparison.OrdinalIgnoreCase) && (bFactory || !part.FactoryOnly) && !found.Contains(part.Number))
                    found.Add(part.Number);
            }
            return found;
        }

        /// <summary>The maintenance counters of the module's part number.</summary>
        public List<LC1100Counter> GetModuleCounters(LC1100Module module)
        {
            Part part = parts.Find(p => p.Number == module.ModuleType);
            return part == null ? new List<LC1100Counter>() : new List<LC1100Counter>(part.Counters);
        }

        internal string LabelOf(string number)
        {
            Part part = parts.Find(p => p.Number == number);
            return part == null ? "" : part.Label;
        }

        /// <summary>The module's picture: &lt;part number&gt;.png in the data folder, if there.</summary>
        internal Image ImageOf(string number)
        {
            string path = Path.Combine(folder, number + ".png");
            if (!File.Exists(path))
                return null;
            using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(path)))
            using (Image image = Image.FromStream(stream))
                return new Bitmap(image);
        }
    }

    /// <summary>A module of an LC or CE instrument: its label and picture from the catalogue.</summary>
    public partial class LC1100Module
    {
        public LC1100Module(string type, string serial) : this(type, serial, "")
        {
        }

        public string ModuleLabelName { get; private set; } = "";
        public Image ModuleImage { get; private set; }

        /// <summary>Takes the module's label and picture from the driver's lookup tables.</summary>
        public void QueryLookupDescriptions(AgilentLCDevDrv devDrv)
        {
            ModuleLabelName = devDrv.LabelOf(ModuleType);
            ModuleImage = devDrv.ImageOf(ModuleType);
        }
    }

    /// <summary>A maintenance counter of a module, with its proposed limit.</summary>
    public class LC1100Counter
    {
        public LC1100Counter(string name, double limit, string unit)
        {
            NameLocalized = name;
            ScaledLimitProposal = limit;
            ScaledUnitLocalized = unit;
        }

        public string NameLocalized { get; private set; }
        public double ScaledLimitProposal { get; private set; }
        public string ScaledUnitLocalized { get; private set; }
    }
}
