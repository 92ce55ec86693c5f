// Stand-in for the host's LC/CE instrument add-on.
using System;
using System.IO;
using Agilent.InstrDiag.Common;

namespace Agilent.InstrDiag.LcAddon
{
    public class LcAddonInstrument : IAddonInstrument
    {
        public string AddonName { get { return "Agilent LC/CE"; } }
        public ILabDevice LoadLabDevice(Stream stream) { throw new NotImplementedException(); }
        public ILabDevice CreateLabDevice(string type, string serial) { throw new NotImplementedException(); }
        public Stream SaveLabDevice(ILabDevice device) { throw new NotImplementedException(); }
    }
}
