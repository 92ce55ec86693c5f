// Stand-in for the host program's framework: the registry of instrument add-ons and the
// controller that loads them.
using System.Collections.Generic;
using Agilent.InstrDiag.Common;

namespace Agilent.InstrDiag.Common
{
    /// <summary>The instrument add-ons that the host has loaded.</summary>
    public static class LabAddons
    {
        static LabAddons()
        {
            InstrumentAddons = new List<IAddonInstrument>();
        }
        public static List<IAddonInstrument> InstrumentAddons { get; private set; }
    }
}

namespace Agilent.InstrDiag.Ctrl
{
    public class FileController
    {
        private static readonly FileController instance = new FileController();
        public static FileController Instance { get { return instance; } }

        /// <summary>Registers the instrument add-ons (here the LC/CE one), once.</summary>
        public void LoadTypeAddons()
        {
            if (LabAddons.InstrumentAddons.Count == 0)
                LabAddons.InstrumentAddons.Add(new Agilent.InstrDiag.LcAddon.LcAddonInstrument());
        }
    }
}
