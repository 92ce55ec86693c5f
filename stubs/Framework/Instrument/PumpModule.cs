// Stand-in for the instrument driver's pump signal numbers and module states, and for its helper
// that sends a set of instructions to a module on behalf of a test (IO.AgilentLC).
using Agilent.LabDeviceToolkit.LC;

namespace Agilent.LabDeviceToolkit.IO
{
    /// <summary>The signal numbers of a pump.</summary>
    public enum PumpSignalsType
    {
        PressureA = 1,
        Flow = 4
    }

    /// <summary>The codes of a module's "Ready" state machine.</summary>
    public enum LC1100ModuleStates
    {
        READY = 109
    }
}

namespace Agilent.LabDeviceToolkit.IO.AgilentLC
{
    /// <summary>Sends instructions to a module for a test, through the test's instrument.</summary>
    public class RestoreModule
    {
        private readonly LCBase test;
        private readonly LC1100Module module;

        public RestoreModule(LCBase test, LC1100Module module)
        {
            this.test = test;
            this.module = module;
        }

        /// <summary>Sends each line as a command; false (and a log line) at the first the module rejects.</summary>
        public bool SendMultilineInstructionSet(string[] lines)
        {
            foreach (string line in lines)
            {
                LCReplyData reply = test.Instrument.SendCommand(module, line);
                if (!reply.IsAcceptedCommand)
                {
                    test.AddLogLine(line + ": " + reply.UnParsed, Agilent.LabDeviceToolkit.LOG_CATEGORY.Error);
                    return false;
                }
            }
            return true;
        }
    }
}
