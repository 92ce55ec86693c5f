// Stand-in for the test engine's plug-in base class (LCBase) and the automation objects it hands a
// test: the host creates a test with its empty constructor; LCBase's constructor creates
// Automation, TestAutomation, Procedure, TestResult and the rest, so that constructors can
// subscribe. TestEngine (TestEngine.cs) runs the life cycle.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Resources;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Windows.Forms;
using Agilent.LabDeviceToolkit.Xml;

namespace Agilent.LabDeviceToolkit
{
    public class TestStartEventArgs : EventArgs
    {
    }

    public class TestFinishEventArgs : EventArgs
    {
    }

    /// <summary>The category of a log line.</summary>
    public enum LOG_CATEGORY
    {
        Info,
        Error,
        Failed,
        EBWChangeLog
    }

    /// <summary>
    /// The run-wide side of the engine: life-cycle events, the globals that live for the whole run
    /// and the numbers of the tests selected in the run.
    /// </summary>
    public class AutomationControl
    {
        private Dictionary<string, object> globals = new Dictionary<string, object>();

        public event EventHandler Initializing;
        public event EventHandler Activating;
        public event EventHandler Activated;
        public event EventHandler Releasing;
        public event EventHandler Released;

        public int[] SelectedTests { get; internal set; } = new int[0];

        public void AddGlobalInformation(string name, object value)
        {
            lock (globals)
                globals[name] = value;
        }

        /// <summary>The global of that name, or null.</summary>
        public object GetGlobalInformation(string name)
        {
            lock (globals)
                return globals.TryGetValue(name, out object value) ? value : null;
        }

        public void RemoveGlobalInformation(string name)
        {
            lock (globals)
                globals.Remove(name);
        }

        /// <summary>Shares one run's globals and selection with this test.</summary>
        internal void Join(AutomationControl run)
        {
            globals = run.globals;
            SelectedTests = run.SelectedTests;
        }

        internal void Raise(string name)
        {
            EventHandler handler = name == "Initializing" ? Initializing : name == "Activating" ? Activating
                : name == "Activated" ? Activated : name == "Releasing" ? Releasing : Released;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The test's own run: it starts it, and Finish or Abort ends it once (it is no longer running);
    /// later calls are ignored.
    /// </summary>
    public class TestAutomationControl
    {
        private readonly object gate = new object();
        private TESTSTATUS? ended;

        public event EventHandler<TestStartEventArgs> Started;
        public event EventHandler<TestFinishEventArgs> Finishing;
        public event EventHandler<TestFinishEventArgs> Finished;

        public bool IsRunning { get; private set; }

        /// <summary>The status the test ended with; null while it runs.</summary>
        public TESTSTATUS? EndStatus
        {
            get { lock (gate) return ended; }
        }

        internal System.Threading.ManualResetEvent Ended = new System.Threading.ManualResetEvent(false);

        public void Finish(TESTSTATUS status)
        {
            End(status);
        }

        public void Abort(TESTSTATUS status)
        {
            End(status);
        }

        private void End(TESTSTATUS status)
        {
            lock (gate)
            {
                if (!IsRunning || ended.HasValue)
                    return;
                ended = status;
                IsRunning = false;
            }
            Ended.Set();
        }

        internal void Start()
        {
            lock (gate)
            {
                ended = null;
                IsRunning = true;
            }
            Ended.Reset();
            Started?.Invoke(this, new TestStartEventArgs());
        }

        internal void Close()
        {
            TestFinishEventArgs args = new TestFinishEventArgs();
            Finishing?.Invoke(this, args);
            IsRunning = false;
            Finished?.Invoke(this, args);
        }
    }

    /// <summary>One line of a test's log.</summary>
    public class LogLine
    {
        public string Text;
        public LOG_CATEGORY Category;
    }
}

namespace Agilent.LabDeviceToolkit.LC
{
    /// <summary>The base of every test procedure that the engine creates and runs.</summary>
    public abstract class LCBase
    {
        protected LCBase()
        {
            Automation = new AutomationControl();
            TestAutomation = new TestAutomationControl();
            Procedure = new TestProcedure { Automation = TestAutomation };
            TestResult = new TESTRESULT();
            TestXML = new TESTXML();
            Values = new VALUES();
            Limits = new LIMITS();
        }

        public AutomationControl Automation { get; private set; }
        public TestAutomationControl TestAutomation { get; private set; }
        public TestProcedure Procedure { get; private set; }
        public TESTRESULT TestResult { get; private set; }
        public TESTXML TestXML { get; private set; }
        public VALUES Values { get; private set; }
        public LIMITS Limits { get; private set; }
        public List<LogLine> Log { get; } = new List<LogLine>();

        /// <summary>The channel of the module's trace text.</summary>
        public const string TRACE_CH = "TR";
        /// <summary>The channel of the module's raw-data monitor signals.</summary>
        public const string RAWDATAMONITORING_CH = "RDSIGMON";

        /// <summary>The numbers of the instrument's hydraulic valves (valve:switch).</summary>
        public enum ValvePositions
        {
            HydraulicJunction1 = 13,
            HydraulicRinser1 = 14,
            HydraulicRinser2 = 15,
            HydraulicValleInletLifter = 16,
            HydraulicOutletLifter = 17
        }

        /// <summary>True for a test, false for a calibration or tool.</summary>
        public bool IsTest { get; set; }

        private InstrumentControl instrument;

        /// <summary>The instrument the test drives; its data reaches the test's On... events.</summary>
        public InstrumentControl Instrument
        {
            get { return instrument; }
            set
            {
                if (instrument != null)
                {
                    instrument.OnEvent -= Relay_OnEvent;
                    instrument.OnSignalData -= Relay_OnSignalData;
                    instrument.OnActual -= Relay_OnActual;
                    instrument.OnTrace -= Relay_OnTrace;
                }
                instrument = value;
                if (instrument != null)
                {
                    instrument.OnEvent += Relay_OnEvent;
                    instrument.OnSignalData += Relay_OnSignalData;
                    instrument.OnActual += Relay_OnActual;
                    instrument.OnTrace += Relay_OnTrace;
                }
            }
        }

        public event EventHandler<ComponentDataEventArgs> OnEvent;
        public event EventHandler<ComponentDataEventArgs> OnSignalData;
        public event EventHandler<ComponentDataEventArgs> OnActual;
        public event EventHandler<ComponentDataEventArgs> OnData;

        private void Relay_OnEvent(object sender, ComponentDataEventArgs e) { Deliver(OnEvent, e); }
        private void Relay_OnSignalData(object sender, ComponentDataEventArgs e) { Deliver(OnSignalData, e); }
        private void Relay_OnActual(object sender, ComponentDataEventArgs e) { Deliver(OnActual, e); }
        private void Relay_OnTrace(object sender, ComponentDataEventArgs e) { Deliver(OnData, e); }

        /// <summary>Hands data to the test's handlers; an exception there ends the running test as an error.</summary>
        private void Deliver(EventHandler<ComponentDataEventArgs> handler, ComponentDataEventArgs e)
        {
            try
            {
                handler?.Invoke(this, e);
            }
            catch (Exception error)
            {
                if (!TestAutomation.IsRunning)
                    return;
                TestResult.SET_COMMENT = error.GetBaseException().Message;
                AddLogLine(error.ToString(), LOG_CATEGORY.Error);
                TestAutomation.Abort(TESTSTATUS.ERROR);
            }
        }

        public void AddLogLine(string text, LOG_CATEGORY category)
        {
            lock (Log)
                Log.Add(new LogLine { Text = text, Category = category });
        }

        /// <summary>Asks the operator (see UIMessageDialog).</summary>
        public DialogResult ShowMessageBox(string text, UIMessageDialog.Icons icon = UIMessageDialog.Icons.Information,
            UIMessageDialog.Buttons buttons = UIMessageDialog.Buttons.OK, int width = 420, int height = 200)
        {
            return UIMessageDialog.Show(text, icon, buttons, width, height);
        }

        /// <summary>Closes the operator dialog that is showing (as if its first button was pressed).</summary>
        public void CloseCurrentVisibleMessageBox()
        {
            UIMessageDialog.CloseCurrent();
        }

        /// <summary>Asks the operator for a value; null when the operator cancels.</summary>
        public InputValueDescription ShowMessageBoxValueInput(string text, UIMessageDialog.Icons icon, UIMessageDialog.Buttons buttons, InputValueDescription input)
        {
            return UIMessageDialog.ShowValueInput(text, icon, buttons, input);
        }

        /// <summary>The resource managers that the test's texts are looked up in, first first.</summary>
        protected virtual Collection<ResourceManager> ResourceStringManagers
        {
            get { return new Collection<ResourceManager>(); }
        }
    }
}
