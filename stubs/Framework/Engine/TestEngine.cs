// Stand-in for the host's test engine: runs test procedures one after the other as one run, each
// with its definition from the test set (steps, limits, values), against one instrument.
//   per test: Initializing, Activating, Activated; IsRunning and Started; Procedure_NextStep for
//   step 0; each PerformNextStep moves one step at once and the engine then raises
//   Procedure_NextStep for it, past the last step the test passes; an exception in a step or in
//   a data handler ends the test as an error; Finish or
//   Abort ends it; no end and no move within the time limit ends it as an error; then Finishing,
//   Finished, Releasing, Released. Globals live for the whole run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.LC;
using Agilent.LabDeviceToolkit.Xml;

namespace Agilent.LabDeviceToolkit.Automation
{
    public class TestEngine
    {
        private readonly AutomationControl run = new AutomationControl();

        public TestEngine(InstrumentControl instrument, TimeSpan timeLimit)
        {
            Instrument = instrument;
            TimeLimit = timeLimit;
        }

        public InstrumentControl Instrument { get; private set; }

        /// <summary>How long a test may neither end nor move before it ends as an error.</summary>
        public TimeSpan TimeLimit { get; set; }

        /// <summary>The numbers of the tests selected in the run.</summary>
        public int[] SelectedTests
        {
            set { run.SelectedTests = value; }
        }

        /// <summary>Loads a test's definition from its test-set entry.</summary>
        public static void Define(LCBase test, TestSetEntry definition)
        {
            test.Procedure.Steps.Clear();
            foreach (TestSetStep s in definition.Steps)
                test.Procedure.Steps.Add(new STEP { STEPNAME = s.Name, STEPAPPROXTIME = s.Time });
            test.Limits.Clear();
            foreach (TestSetLimit l in definition.Limits)
                test.Limits.Add(new LIMITRANGE { NAME = l.Name, LOWERLIMIT = l.Low ?? double.NegativeInfinity, UPPERLIMIT = l.High ?? double.PositiveInfinity, UNIT = l.Unit });
            test.Values.VALUE.Clear();
            foreach (KeyValuePair<string, string> v in definition.Values)
                test.Values.VALUE.Add(new VALUE { NAME = v.Key, VALUEVAL = v.Value });
            (test as LC.GenericTestMethods.GenericTestProcedure)?.Define(definition);
        }

        /// <summary>Runs one defined test to its end and gives the status it ended with.</summary>
        public TESTSTATUS Run(LCBase test)
        {
            test.Automation.Join(run);
            test.Instrument = Instrument;
            try
            {
                TESTSTATUS status = Drive(test);
                test.TestResult.STATUS = status;
                try
                {
                    test.TestAutomation.Close();
                    Instrument.Drain();
                    test.Automation.Raise("Releasing");
                    test.Automation.Raise("Released");
                }
                catch (Exception e)
                {
                    test.AddLogLine(e.ToString(), LOG_CATEGORY.Error);
                }
                return status;
            }
            finally
            {
                test.Instrument = null;
            }
        }

        private TESTSTATUS Drive(LCBase test)
        {
            TestProcedure procedure = test.Procedure;
            TestAutomationControl automation = test.TestAutomation;
            try
            {
                test.Automation.Raise("Initializing");
                test.Automation.Raise("Activating");
                test.Automation.Raise("Activated");
                procedure.Reset();
                automation.Start();
                if (automation.EndStatus == null)
                    procedure.Enter(0);
                WaitHandle[] handles = { automation.Ended, procedure.Moved };
                while (automation.EndStatus == null)
                {
                    int? next = procedure.TakeRequest();
                    if (next.HasValue)
                    {
                        if (next.Value >= procedure.Steps.Count)
                            automation.Finish(TESTSTATUS.PASSED);
                        else
                            procedure.Enter(procedure.CurrentStepIndex);
                        continue;
                    }
                    if (WaitHandle.WaitAny(handles, TimeLimit) == WaitHandle.WaitTimeout)
                    {
                        test.TestResult.SET_COMMENT = "The test neither ended nor moved on within " + TimeLimit.TotalSeconds + " s";
                        automation.Abort(TESTSTATUS.ERROR);
                    }
                }
            }
            catch (Exception e)
            {
                test.TestResult.SET_COMMENT = e.GetBaseException().Message;
                test.AddLogLine(e.ToString(), LOG_CATEGORY.Error);
                automation.Abort(TESTSTATUS.ERROR);
            }
            return automation.EndStatus ?? TESTSTATUS.ERROR;
        }
    }
}
