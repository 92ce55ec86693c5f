// Stand-in for the instrument driver's data classes: a module, the reply to a command, and the
// events, signal blocks, monitor values, trace text and diagnostic data that a module sends. The
// simulated instrument (InstrumentControl.cs) builds them from the device file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Agilent.LabDeviceToolkit.IO
{
    /// <summary>Data from a module: the type of the module it came from.</summary>
    public abstract class LCLabDeviceData
    {
        public string ModuleType { get; set; } = "";
    }

    /// <summary>The signal numbers of a diode-array detector.</summary>
    public static class LC_DADSignalIDs
    {
        public const int SIGNALA1 = 0;
        public const int SIGNALA2 = 1;
        public const int SIGNALREF = 11;
    }

    /// <summary>A module of the instrument (the device file's module rules).</summary>
    public partial class LC1100Module
    {
        public LC1100Module(string type, string serial, string firmware)
        {
            ModuleType = type;
            SerialNumber = serial;
            FirmwareRevision = firmware;
        }
        public string ModuleType { get; private set; }
        public string SerialNumber { get; private set; }
        public string FirmwareRevision { get; private set; }

        /// <summary>True when the firmware revision (for example A.06.26) is at least major.minor.</summary>
        public bool IsFWRevisionAtLeast(int major, int minor)
        {
            int[] parts = System.Text.RegularExpressions.Regex.Matches(FirmwareRevision, "\\d+").Cast<System.Text.RegularExpressions.Match>()
                .Select(m => int.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
            int haveMajor = parts.Length > 0 ? parts[0] : 0, haveMinor = parts.Length > 1 ? parts[1] : 0;
            return haveMajor > major || (haveMajor == major && haveMinor >= minor);
        }
    }

    /// <summary>Data that a module sends, handed to the On... events.</summary>
    public class ComponentDataEventArgs : EventArgs
    {
        public ComponentDataEventArgs(object data)
        {
            Data = data;
        }
        public object Data { get; private set; }
    }

    /// <summary>The reply of a module to a command.</summary>
    public class LCReplyData
    {
        public enum ReplyType
        {
            AcceptedCommand,
            Data,
            Error
        }

        public ReplyType Type { get; set; } = ReplyType.AcceptedCommand;
        /// <summary>The reply's data, without the command.</summary>
        public string Reply { get; set; } = "";
        public bool IsAcceptedCommand
        {
            get { return Type != ReplyType.Error; }
        }
        public int CodeNumber { get; set; }
        public string CodeDescription { get; set; } = "";
        public string CodeDescriptionLocalized
        {
            get { return CodeDescription; }
        }
        /// <summary>The reply as the module sent it: its data, or its error code and description.</summary>
        public string UnParsed
        {
            get { return Type == ReplyType.Error ? ("ERROR " + CodeNumber + " " + CodeDescription).Trim() : Reply; }
        }
        /// <summary>What came with the reply: the awaited event, or diagnostic data.</summary>
        public object AdditionalLabDeviceData { get; set; }

        /// <summary>The reply's parameter at that index (comma separated, from 0) as a number.</summary>
        public double GetDoubleParam(int index)
        {
            return LCEventData.Number(Reply.Split(',')[index]);
        }
    }

    /// <summary>An event of a module: its type (EE error, EV event, ...), code and parameters.</summary>
    public class LCEventData : LCLabDeviceData
    {
        public string EventType { get; set; } = "";
        public string Code { get; set; } = "";
        /// <summary>The parameters after the code, comma separated.</summary>
        public string Param { get; set; } = "";
        public string CodeDescription { get; set; } = "";

        public int CodeNumber
        {
            get { return int.TryParse(Code, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : 0; }
        }
        public string CodeDescriptionLocalized
        {
            get { return CodeDescription; }
        }
        /// <summary>The first parameter as a number (0 when there is none).</summary>
        public int ParamNumber
        {
            get { return int.TryParse(Param.Split(',')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : 0; }
        }

        /// <summary>True when the wanted text names this event: its code, or code,parameters.</summary>
        public bool Matches(string wanted)
        {
            if (wanted == null)
                return false;
            return wanted == Code || (Code + "," + Param).StartsWith(wanted + ",", StringComparison.Ordinal)
                || (Code + "," + Param) == wanted;
        }

        internal static double Number(string text)
        {
            return double.Parse(text.Trim().Trim('"'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    public abstract class LCSignalDataBase : LCLabDeviceData
    {
        public enum RecordTypes
        {
            Data,
            MoniStart,
            Secondary,
            TimeTemp
        }

        public RecordTypes RecordType { get; set; } = RecordTypes.Data;
        /// <summary>Milliseconds between two points.</summary>
        public double Interval { get; set; }
    }

    /// <summary>A block of a signal: raw points, their scale and the interval between them (ms).</summary>
    public class LCSignalData : LCSignalDataBase
    {
        public int SignalID { get; set; }
        public double Scale { get; set; } = 1.0;
        public List<double> DataPoints { get; set; } = new List<double>();

        public double[] ScaledDataPoints
        {
            get { return DataPoints.Select(p => p * Scale).ToArray(); }
        }
        public double MinValue
        {
            get { return DataPoints.Count == 0 ? 0 : ScaledDataPoints.Min(); }
        }
        public double MaxValue
        {
            get { return DataPoints.Count == 0 ? 0 : ScaledDataPoints.Max(); }
        }
    }

    /// <summary>Monitor values: reply lines of the monitored commands.</summary>
    public class LCActualsData : LCLabDeviceData
    {
        public List<string> Lines { get; } = new List<string>();

        /// <summary>
        /// The parameter at that index (comma separated, from 0, after the command word) of the
        /// line that starts with the header.
        /// </summary>
        public double GetActualDoubleParam(string header, int index)
        {
            foreach (string line in Lines)
            {
                if (!line.StartsWith(header, StringComparison.OrdinalIgnoreCase))
                    continue;
                int space = line.IndexOf(' ');
                return LCEventData.Number(line.Substring(space + 1).Split(',')[index]);
            }
            throw new KeyNotFoundException("No monitor value " + header);
        }
    }

    /// <summary>Text that a module sends on a channel (for example trace lines).</summary>
    public class LCUnparsedStringData : LCLabDeviceData
    {
        public string ChannelName { get; set; } = "";
        public string Data { get; set; } = "";
    }

    /// <summary>Diagnostic data that comes with a reply: records of text values.</summary>
    public class LCDiagData : LCLabDeviceData
    {
        public List<LCDiagRecord> Data { get; } = new List<LCDiagRecord>();
    }

    public class LCDiagRecord
    {
        public List<string> Values { get; } = new List<string>();
    }

    /// <summary>A firmware command list; Download sends its lines to a module.</summary>
    public class CosyList
    {
        private readonly InstrumentControl instrument;

        internal CosyList(InstrumentControl instrument)
        {
            this.instrument = instrument;
        }
        public string[] Lines { get; set; } = new string[0];

        /// <summary>Sends each line as a command; false when the module rejects one.</summary>
        public bool Download(LC1100Module module)
        {
            foreach (string line in Lines)
                if (!instrument.SendCommand(module, line).IsAcceptedCommand)
                    return false;
            return true;
        }
    }
}
