// Stand-in for the host's LC/CE instrument add-on: a module of an LC/CE system and the test
// results recorded for it.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Agilent.InstrDiag.Common;

namespace Agilent.InstrDiag.LcAddon
{
    /// <summary>
    /// Holds a module's type, serial and results; AddResult appends one and raises PropertyChanged
    /// for the read-only Results.
    /// </summary>
    public class LcDevice : ILabDevice
    {
        private readonly List<LogResult> results = new List<LogResult>();

        public LcDevice(string type, string serial)
        {
            Type = type;
            Serial = serial;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Type { get; private set; }
        public string Serial { get; private set; }
        public string Name { get { return Type; } }
        public string FwRevision { get { return string.Empty; } }
        public Image DeviceImage { get { return null; } }
        public string UniqueId { get { return Type + ":" + Serial; } }
        public IList<LogResult> Results { get { return results.AsReadOnly(); } }

        public void AddResult(LogResult result)
        {
            results.Add(result);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Results"));
        }
    }
}
