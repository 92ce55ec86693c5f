// Stand-in for the host program's framework: a test result as a device record lists it.
using System;

namespace Agilent.InstrDiag.Common
{
    public enum ResultType
    {
        SELFTEST
    }

    public class LogResult
    {
        public string DeviceType { get; set; }
        public string DeviceSerial { get; set; }
        public string FilePath { get; set; }
        public bool InstrumentResult { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Result { get; set; }
        public string Title { get; set; }
        public string LogType { get; set; }
    }
}
