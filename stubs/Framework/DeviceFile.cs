// Stand-in for the instruments: the simulated instrument is driven by a device file that the
// user writes, one rule a line (see README, "The device file"). This reads the file into rules.
using System;
using System.Collections.Generic;
using System.IO;

namespace Agilent.LabDeviceToolkit
{
    /// <summary>One line of a device file: its keyword and the words after it.</summary>
    public class DeviceRule
    {
        public DeviceRule(string keyword, string[] words, string rest)
        {
            Keyword = keyword;
            Words = words;
            Rest = rest;
        }
        public string Keyword { get; private set; }
        /// <summary>The words after the keyword, split on white space.</summary>
        public string[] Words { get; private set; }
        /// <summary>Everything after the keyword, trimmed.</summary>
        public string Rest { get; private set; }
    }

    /// <summary>The rules of a device file. Blank lines and lines starting with # are skipped.</summary>
    public class DeviceFile
    {
        private readonly List<DeviceRule> rules = new List<DeviceRule>();

        public static DeviceFile Load(string path)
        {
            return Parse(File.ReadAllLines(path));
        }

        public static DeviceFile Parse(IEnumerable<string> lines)
        {
            DeviceFile file = new DeviceFile();
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                int space = line.IndexOfAny(new[] { ' ', '\t' });
                string keyword = space < 0 ? line : line.Substring(0, space);
                string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                string[] words = rest.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                file.rules.Add(new DeviceRule(keyword.ToLowerInvariant(), words, rest));
            }
            return file;
        }

        /// <summary>The rules with these keywords, in file order.</summary>
        public List<DeviceRule> Rules(params string[] keywords)
        {
            return rules.FindAll(r => Array.IndexOf(keywords, r.Keyword) >= 0);
        }
    }
}
