// Stand-in for the host program's framework: the lab system and instrument interfaces that the
// host hands to the UI controls (HeaderName), and the host's shared colour definitions.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Agilent.InstrDiag.Common
{
    /// <summary>A lab system: a named group of instruments.</summary>
    public interface ILabSystem : INotifyPropertyChanged
    {
        string SysName { get; }
        IList<ILabInstrument> SysInstruments { get; }
    }

    /// <summary>An instrument of a lab system; raises PropertyChanged ("InstrName", "InstrTypeStr").</summary>
    public interface ILabInstrument : INotifyPropertyChanged
    {
        string InstrName { get; }
        ILabInstrumentControl Control { get; }
    }

    /// <summary>The control part of an instrument: its picture.</summary>
    public interface ILabInstrumentControl
    {
        Image InstrumentImage { get; }
    }

    /// <summary>The host's shared definitions.</summary>
    public static class Definitions
    {
        public static readonly Color COLOR_SYSTEM_BACKGROUND = Color.FromArgb(226, 232, 240);
        public static readonly Color COLOR_INSTRUMENT_BACKGROUND = Color.FromArgb(236, 240, 246);
    }
}
