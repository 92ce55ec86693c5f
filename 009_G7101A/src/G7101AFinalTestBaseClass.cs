/*
 * Provides the abstract base for automated final tests that drive two instrument modules, CEModule
 * and DetectorModule, through text commands, status queries and events. The constructor hooks
 * automation events: activation fetches both modules from shared global information and publishes
 * an approximate runtime, and the start event checks the act:nrdy? status bits unless it is a
 * module test, prompting the operator about cover, door and unknown vials before calling the
 * derived Start. Finishing raises the abort event code on both modules and stops the progress
 * timer. Derived tests use the protected helpers to send commands and wait for events, handle
 * pressure, vials, lifters, the lamp and cosy lists, parse en-US numbers, check signal stability
 * and record named results. Most helpers report failure by calling AbortTest, and the parse
 * helpers also throw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Analysis;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.LC;
using Agilent.LabDeviceToolkit.Common;
using Agilent.LabDeviceToolkit.Windows.Forms;
using Agilent.LabDeviceToolkit.Xml;

namespace G7101A
{
	/// <summary>
	/// Final Test Base Class
	/// </summary>
	public abstract class G7101AFinalTestBaseClass : LCBase
	{
        #region generic structures & enums

		/// <summary>
		/// A single sorted map from a string key to a Vial, held in a static field, so every test
		/// object in the process sees the same map. The private constructor makes getInstance the
		/// only way to obtain it.
		/// </summary>
		public sealed class UsedVialsList : SortedDictionary<string, Vial>
		{
		    private static volatile UsedVialsList instance = null;
		    private static object m_lock = new Object();

		    private UsedVialsList() { }

		    /// <summary>
		    /// Double-checked locking: the outer null test skips the lock once the map exists, and
		    /// the inner test stops two threads that both saw null from each creating one. The
		    /// field is volatile so a thread reading it outside the lock sees the published
		    /// reference.
		    /// </summary>
		    public static UsedVialsList getInstance()
		    {
		        if (instance == null)
		        {
		            lock (m_lock)
		            {
		                if (instance == null)
		                    instance = new UsedVialsList();
		            }
		        }
		        return instance;
		    }
		}

        /// <summary>
        /// Holds one detector signal definition, fixed at construction and only read by
        /// GetCommandString.
        /// </summary>
        public class DADSignal
        {
            #region private propertys
            private int SignalWavelength;
            private int SignalBandwidth;
            private int ReferenceWavelength;
            private int ReferenceBandwidth;
            private string Designator;
            #endregion

            public DADSignal(string Designator, int SignalWavelength, int SignalBandwidth, int ReferenceWavelength, int ReferenceBandwidth)
            {
                this.Designator = Designator;
                this.SignalWavelength = SignalWavelength;
                this.SignalBandwidth = SignalBandwidth;
                this.ReferenceWavelength = ReferenceWavelength;
                this.ReferenceBandwidth = ReferenceBandwidth;
            }

            public string GetCommandString()
            {
                // Example: designator A with 254, 4, 360 and 100 gives A 254,4,360,100 wrapped in
                // double quotes, ready to be used as one quoted command argument.
                return "\"" + this.Designator + " " + this.SignalWavelength.ToString() + "," + this.SignalBandwidth.ToString()
                    + "," + this.ReferenceWavelength.ToString() + "," + this.ReferenceBandwidth.ToString() + "\"";
            }
        }

		/// <summary>
		/// An immutable vial entry of designator, tray position and content text. Vials sort by
		/// VialPos alone, so two vials at the same position compare as equal whatever their
		/// content.
		/// </summary>
		public class Vial : IComparable<Vial>
		{
            public Vial(
                string Designator,
                int VialPos,
                string Content)
            {
                this._Designator = Designator;
                this._VialPos = VialPos;
                this._Content = Content;
            }

			#region Properties

            private int _VialPos;
			public int VialPos
			{
                get { return this._VialPos; }
			}

            private string _Content;
			public string Content
			{
                get { return this._Content; }
			}

            private string _Designator;
			public string Designator
			{
                get { return this._Designator; }
			}
			#endregion

            public string GetVialAsStringForTable()
            {
                // Table row form, e.g. position 12 with content Buffer gives 12, a tab and three
                // spaces, Buffer, then CR LF.
                return "" + this.VialPos.ToString()
                    + "\t   "
                    + this.Content
                    + "\r\n";
            }
            
            public string GetVialAsString()
            {
                // Quoted, localized form: the Vial resource word, the position, a semicolon, then
                // the Content resource word, a colon and the content text.
                return "\"" + Resources.Strings.Vial + " " + this.VialPos.ToString()
                    + "; " 
                    + Resources.Strings.Content + ": " + this.Content
                    + "\"";
            }

            #region IComparable<Vial> Members

            public int CompareTo(Vial other)
            {
                // other must not be null, since its VialPos is read directly; the result follows
                // int.CompareTo, so lower positions sort first.
                return this.VialPos.CompareTo(other.VialPos);
            }

            #endregion
		}

        /// <summary>
        /// Result object returned by the pressure and cleaning helpers instead of throwing: a
        /// state, an instrument error number (0 when none) and a description.
        /// </summary>
        public class CommandReply
        {
            public enum ReplyState
            {
                Succeeded,
                Error,
                Failed,
                Timeout
            }
            private ReplyState _State;
            public ReplyState State
            {
                get { return _State; }
            }

            private int _CodeNumber;
            public int CodeNumber
            {
                get { return _CodeNumber; }
            }

            private string _CodeDescription;
            public string CodeDescription
            {
                get { return _CodeDescription; }
            }

            public CommandReply(ReplyState state, int codeNumber, string codeDescription)
            {
                _State = state;
                _CodeNumber = codeNumber;
                _CodeDescription = codeDescription;
            }

            public bool IsSucceeded
            {
                get { return _State == ReplyState.Succeeded; }
            }

            public string Message
            {
                get 
                {
                    // Only a positive code number is appended, e.g. description Leak with code
                    // 4123 gives Leak (EE4123); the replies built in this class with code 0 show
                    // only the description.
                    if (_CodeNumber > 0)
                        return string.Format(CultureInfo.CurrentCulture, 
                            "{0} (EE{1})", _CodeDescription, _CodeNumber); 
                    else
                        return _CodeDescription; 
                }
            }
        }

        /// <summary>
        /// SetInsertedCassette stores these enum values in global information and
        /// CheckRequiredCassette casts them back, so both sides must agree on the numbering.
        /// </summary>
        public enum AvailableCassettes
        {
            HVTestCassette = 0,
            DetectorTestCassetteRedInterface = 1,
            DetectorTestCassetteGreenInterface = 2,
            TestCassetteWithCapillary = 3,
            NoCassette = 4
        }

        /// <summary>
        /// Filled by EvaluateTraceData; each flag tells whether its pair of integer fields was
        /// parsed from the trace text, and the integers stay 0 when their flag is false.
        /// </summary>
        public class TraceReply
        {
            public bool IsEndOfMoveReply;
            public bool IsVialSensorReply;
            public int EndOfMoveEncoderPosition;
            public int VialSensorEncoderPosition;
            public int EndOfMoveFlag;
            public int VialSensorObjWidth;
        }
		#endregion

        #region protected members
        /// <summary>
        /// Implemented by each concrete test and called at the end of TestAutomation_Started, after
        /// the readiness checks or directly in module test mode.
        /// </summary>
        protected abstract void Start();
        /// <summary>
        /// Set only in Automation_Initializing from the IsModuleTest value; when true, the start
        /// sequence skips all instrument readiness checks.
        /// </summary>
        protected bool IsModuleTest { get { return _isModuleTest; } }
        protected UsedVialsList _UsedVialsList { get { return _TheUsedVialsList; } }
        /// <summary>
        /// Every instance gets the same shared UsedVialsList, so vials recorded by one test remain
        /// visible to later tests in the same process.
        /// </summary>
        private UsedVialsList _TheUsedVialsList = UsedVialsList.getInstance();
        #endregion

        /// <summary>
        /// Both module references are assigned in Automation_Activating from global information;
        /// every command helper here sends to one of them, so they must be set before a test runs.
        /// </summary>
        public LC1100Module CEModule;
        public LC1100Module DetectorModule;

        /// <summary>
        /// These timeouts are in seconds; callers multiply by 1000 when passing them to
        /// SendWaitEvent or WaitEvent, which take milliseconds.
        /// </summary>
        public const int _ActivateSystemPressureTimeLimit = 700; // sec
        public const int _VialHandlerCommandTimeOut = 40; // sec
        public const int _TrayCommandTimeOut = 15; // sec
        public const int _ValveSwitchTimeOut = 5; // sec
        public const int _VialHandlerInitTimeOut = 100; // sec
        public const int _AbortTimeOut = 40; // sec
        public const int _DetectorPrepareTimeOut  = 30; // sec       
        /// <summary>
        /// Event code raised on both modules when a test finishes and appended to every wait list
        /// in SendWaitEvent and WaitEvent, so pending waits can end; ErrorEventHandler_OnEvent
        /// skips it and CheckForTimeout logs it.
        /// </summary>
        public const string _AbortTestEV = "99999";
        public const int _LampOnTimeOut = 50; // sec
        public const int _StopAnalysisTimeOut = 15; // sec
        /// <summary>
        /// Used as the lock object in TestAutomation_Finishing.
        /// </summary>
        public const string _LockFinishTest = "LockFinishTest";
        // Scaling of AU signal factor 32768.
        // Please don't set _NucleusScalingBug to false, because this flag is evaluated
        // in the properties page and determines whether or not the warning is shown.
        public const bool _NucleusScalingBug = true;

        public const double _DetectorAUScale = 2.097152E+06;
      	
        /// <summary>
        /// Passed negated, that is as false, to the toolkit wait calls in SendWaitEvent and
        /// WaitEvent.
        /// </summary>
        private const bool _IsWaitingForEvent = true;

        /// <summary>
        /// Start time and timer feeding SetProgress; both are set in StartTestProgressTimer, and
        /// StopTestProgressTimer disposes and clears the timer.
        /// </summary>
        private DateTime     _TestStartTime;
        private System.Threading.Timer  _ProgressTimer;

		/// <summary>
		/// Subscribes the lifecycle handlers once per instance; the order in which the framework
		/// calls them is listed above TestAutomation_Started.
		/// </summary>
		public G7101AFinalTestBaseClass()
		{
            Automation.Initializing += new EventHandler(Automation_Initializing);
            Automation.Activating += new EventHandler(Automation_Activating);
            Automation.Releasing += new EventHandler(Automation_Releasing);
            TestAutomation.Started += new EventHandler<TestStartEventArgs>(TestAutomation_Started);
            TestAutomation.Finishing += new EventHandler<TestFinishEventArgs>(TestAutomation_Finishing);
            this.OnEvent += new EventHandler<ComponentDataEventArgs>(ErrorEventHandler_OnEvent);
		}

        bool _isModuleTest = false;

        void Automation_Initializing(object sender, EventArgs e)
        {
            if (Values != null && Values["IsModuleTest"] != null)
            {
                // Spaces are removed and case is ignored, so Yes, yes and Y E S all enable module
                // test mode; any other text leaves the flag as it was, and nothing in this class
                // sets it back to false.
                if(Values["IsModuleTest"].VALUEVAL.Replace(" ", "").ToUpper() == "YES")
                    _isModuleTest = true;
            }
        }

        void ErrorEventHandler_OnEvent(object sender, ComponentDataEventArgs e)
        {
            // Logging happens only while a test runs and only for events of type EE whose code
            // differs from the abort code, e.g. EE 12345 is logged as Instrument Error: EE12345;
            // followed by the localized description.
            LCEventData ev = e.Data as LCEventData;
            if (!TestAutomation.IsRunning)
                return;
            if (ev.EventType.ToUpper() == "EE" && ev.Code != _AbortTestEV)
            {
                AddLogLine("Instrument Error: " + ev.EventType + ev.Code + "; " + ev.CodeDescriptionLocalized, LOG_CATEGORY.Error);
            }
        }

        /// <summary>
        /// Sends the abort event to both modules, resets the cassette temperature
        /// and stops the progress timer when the test is finishing.
        /// </summary>
        void TestAutomation_Finishing(object sender, TestFinishEventArgs e)
        {
            // The lock keeps finishing calls from interleaving their commands. The abort event
            // lets any SendWaitEvent or WaitEvent call return early, and the cassette temperature
            // control and target of 20 match what TestAutomation_Started sets.
            lock (_LockFinishTest)
            {
                this.Instrument.SendCommand(CEModule, "~ev \"V\"," + _AbortTestEV + ",42");
                this.Instrument.SendCommand(DetectorModule, "~ev \"V\"," + _AbortTestEV + ",42");
                this.Instrument.SendCommand(CEModule, "CassetteTemperatureControl 1");
                this.Instrument.SendCommand(CEModule, "CassetteTemperature 20");

                // StopTestProgressTimer does nothing when no timer exists, so finishing is fine
                // even if the progress timer never started.
                StopTestProgressTimer();
            }
        }

        // workflow when the "Start button" of a testset is pressed (not in case of tester mode!)
        // order of method call:
        // Automation_Initializing                 -- first method
        // Automation_Activating                   -- second method
        // TestAutomation_Started                  -- third method
        // TestAutomation_Finishing                -- forth method
        void TestAutomation_Started(object sender, TestStartEventArgs e)
        {
            // Without both modules in global information, the handler returns before Start, so the
            // derived test body does not run.
            if (Automation.GetGlobalInformation("CEModule") == null || Automation.GetGlobalInformation("DetectorModule") == null)
            {
                return;
            }

            // Module tests skip this whole block and go straight to Start at the end of the
            // method.
            if (!IsModuleTest)
            {
                this.Instrument.SendCommand(CEModule, "CassetteTemperatureControl 1");
                this.Instrument.SendCommand(CEModule, "CassetteTemperature 20");

	            // act:nrdy? returns an integer mask of not-ready reasons; 0 means ready, and the
	            // bits tested below are named by the inline comments. int.Parse throws if the
	            // reply is not an integer.
	            LCReplyData Reply = this.Instrument.SendCommand(CEModule, "act:nrdy?");
	            int val = int.Parse(Reply.Reply);

	            Debug.WriteLine(val);

	            if (val == 0)
	            {
		            AddLogLine("Instrument is ready", LOG_CATEGORY.Info);
		            Start();
		            return;
	            }

	            AddLogLine("Waiting till the instrument is ready", LOG_CATEGORY.Error);
				// evaluate values for readiness
				if ((val & (int)System.Math.Pow(2, 17)) > 0)// cassette temp not enabled, which is required to run a test
				{
					// Bit 17 set means cassette temperature is not enabled for analysis, so it is
					// enabled before the remaining checks.
					this.Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");
				}

                // Both helpers loop until the operator closes the cover or door; on any other
                // answer they have already aborted the test and return false.
                if(!MakeSureTopCoverIsClosed())
                    return;
                if(!MakeSureTrayDoorIsClosed())
                    return;

                // Wait till vialhandler is ready
                LCEventData ev = this.Instrument.LookupStateMachine(CEModule, "VialHandler");
                // For vial handler state 15090 or 15092, bit 8 of the first mask decides: if
                // clear, the init routine is run over a temporarily opened TR channel; if set, the
                // code waits up to 100 s for one of the listed state events.
                if (ev.Code == "15090" || ev.Code == "15092")
                {
                    // trayhome and intihand has not been sent
                    if ((val&(int)System.Math.Pow(2,8)) == 0)
                    {
                        // the vialhandler is not initialized, so initialize it now
                        this.Instrument.OpenChannel(CEModule, "TR");
                        // SendCommandEx routes the call through the TR channel opened just before,
                        // and the channel is closed right after.
                        this.Instrument.SendCommandEx(CEModule, "call DeviceVialHandlerInit", "TR");
                        this.Instrument.CloseChannel(CEModule, "TR");
                    }
				    else
				    {
					    // wait till initialisation is complete
					    if (!WaitEvent(CEModule, 100000, new string[]{ "15091", "15092","15093", "15094", "15096" }))
					    {
						    // AbortTest records the message and aborts the run; returning keeps
						    // Start from being called.
						    AbortTest(Resources.Strings.TimeoutInitVialhandler, TESTSTATUS.ERROR);
						    return;
					    }
                    }
                }

                //Hack when module is initialized bevor tray door has been closed! Firmware problem
                ev = this.Instrument.LookupStateMachine(CEModule, "VialHandler");
                // A second lookup after the branch above: if the state is now 15096, the code
                // waits up to 100 s for one of four codes, a list that leaves out 15096 itself.
                if (ev.Code == "15096")
                {
                    // wait till initialisation is complete
                    if (!WaitEvent(CEModule, 100000, new string[] { "15091", "15092", "15093", "15094"}))
                    {
                        AbortTest(Resources.Strings.TimeoutInitVialhandler, TESTSTATUS.ERROR);
                        return;
                    }
                }

                Debug.WriteLine("VialHandler is ready");
                // Repeats as long as bit 12 or 13 reports an unknown vial: each pass asks the
                // operator to remove it, rechecks cover and door, and waits for the vial handler
                // to reach 15091 if it is not there yet. There is no retry limit; the loop ends on
                // a clean mask, an operator cancel or a failed wait.
                while (true)
                {
	                Reply = this.Instrument.SendCommand(CEModule, "act:nrdy?");
	                val = int.Parse(Reply.Reply);

					if (((val & (int)System.Math.Pow(2, 13)) > 0) || ((val & (int)System.Math.Pow(2, 12)) > 0))
					{
	                    //an unknown vial is in the instrument
						AddLogLine(Resources.Strings.UnknownVialInTray, LOG_CATEGORY.Error);
						if (ShowMessageBox(Resources.Strings.RemoveUnknownVial, UIMessageDialog.Icons.Warning, UIMessageDialog.Buttons.OKCancel) == DialogResult.Cancel)
						{
	                        AbortTest(Resources.Strings.TestAbortedByUser, TESTSTATUS.ABORTED);
		                    return;
	                    }

                        if (!MakeSureTopCoverIsClosed())
                            return;
                        if(!MakeSureTrayDoorIsClosed())
                            return;                     

                        ev = this.Instrument.LookupStateMachine(CEModule, "VialHandler");
                        if (ev.Code != "15091" )
                        {
	                        // wait till initialisation is complete
	                         if (!WaitEvent(CEModule, 100000, new string[] { "15091", "15092", "15093", "15094"}))
	                        {
		                        AbortTest(Resources.Strings.TimeoutInitVialhandler, TESTSTATUS.ERROR);
		                        return;
	                        }
                        }
					}
	                else
	                {
		                // readiness ok; check for correct vial
		                break;               
	                }
                }

                // Fresh mask read after the vial loop; bit 7 set means abort state, and the code
                // waits up to _AbortTimeOut seconds, 40000 ms, for event 00129.
                Reply = this.Instrument.SendCommand(CEModule, "act:nrdy?");
                val = int.Parse(Reply.Reply);
                Debug.WriteLine(val);

                // check if unit is in abort state
                if ((val & (int)System.Math.Pow(2, 7)) > 0)
                {
                    AddLogLine("Instrument in Abort state, waiting...", LOG_CATEGORY.Error);
                    if (!WaitEvent(CEModule, _AbortTimeOut * 1000, new string[] { "00129" }))
                    {
                        AbortTest(Resources.Strings.TimeoutOccuredWhileAbortingAnalysis, TESTSTATUS.ERROR);
                        return;
                    }
                }

                Reply = this.Instrument.SendCommand(CEModule, "act:nrdy?");
                val = int.Parse(Reply.Reply);
                Debug.WriteLine(val);

                // check if module is ready for test
                if (val > 0)
                {
                    // Shift binds tighter than !=, so this tests val >> 17 and val << 18. The
                    // first is nonzero when any bit from 17 up is set; the second keeps only bits
                    // 0 to 13, since higher bits shift out of the 32-bit int. A mask with only
                    // bits 14 to 16 set, e.g. 32768, passes, while 4096 or 131072 logs the ~rdy?
                    // text and aborts.
                    if (val >> 17 != 0 ||val << 18 != 0)
                    {
                        Reply = this.Instrument.SendCommand(CEModule, "~rdy?");
                        AddLogLine("Instrument could not reach ready state: \"" + Reply.Reply + "\"", LOG_CATEGORY.Failed);
                        AbortTest(String.Format(
                            CultureInfo.CurrentCulture, 
                            Resources.Strings.CouldNotReachReadyState, 
                            Reply.Reply),
                            TESTSTATUS.ERROR);
                        return;
                    }
                }

                AddLogLine("Instrument is ready...", LOG_CATEGORY.Info);
            }

			// Reached directly in module test mode, and in normal mode only after every readiness
			// check above has passed.
			Start();
        }

		/// <summary>
		/// Modules are copied here so they are set before the start event; a missing entry leaves
		/// the field unchanged, and the as cast gives null if the stored object is not an
		/// LC1100Module.
		/// </summary>
		private void Automation_Activating(object sender, EventArgs e)
		{
			// Get as many values as possible in the Activating-Event...
			if (Automation.GetGlobalInformation("CEModule") != null)
			{
				this.CEModule = Automation.GetGlobalInformation("CEModule") as LC1100Module;
            }
            if (Automation.GetGlobalInformation("DetectorModule") != null)
            {
                this.DetectorModule = Automation.GetGlobalInformation("DetectorModule") as LC1100Module;
            }

            //Record and setup test information
            CalculateAndSetTestRuntime();
        }

        private void Automation_Releasing(object sender, EventArgs e)
		{
		}

        /// <summary>
        /// Checks for timeout both in command accepted and acknowledge
        /// </summary>
        /// <param name="Reply"></param>
        /// <returns></returns>
        protected bool CheckForTimeout(LCReplyData Reply)
        {
            // Returns true in two cases: the command was accepted but no event data came back with
            // it, which callers treat as a timeout, or the attached event carries the abort code,
            // which is logged. Any other attached event, or a rejected command without data,
            // returns false.
            if (Reply.IsAcceptedCommand && Reply.AdditionalLabDeviceData == null)
            {
                return true;
            }
            else
            {
                if (Reply.AdditionalLabDeviceData != null && Reply.AdditionalLabDeviceData is LCEventData)
                {
                    LCEventData Event = Reply.AdditionalLabDeviceData as LCEventData;
                    if (Event.Code == _AbortTestEV)
                    {
                        AddLogLine("AbortTestEV received", LOG_CATEGORY.Error);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Calls made after the test has stopped running are ignored, so helpers can call this
        /// without checking state first.
        /// </summary>
        protected void AbortTest(string Message, TESTSTATUS Status)
        {
            if (!TestAutomation.IsRunning)
                return;
            TestResult.SET_COMMENT = Message;
            AddLogLine(Message+". "+Resources.Strings.TestAborted, LOG_CATEGORY.Failed);
            TestAutomation.Abort(Status);
        }

        protected void SetTestInformation(string ActualStatus)
        {
            if (!TestAutomation.IsRunning)
                return;
            AddLogLine(ActualStatus, LOG_CATEGORY.Info);
        }

        /// <summary>
        /// Joins each source with a comma and space and keeps the trailing separator, e.g. pump and
        /// seal log Error could be caused by: pump, seal, .
        /// </summary>
        protected void SetTroubleShootingInfo(params string[] SourceOfError)
        {
            if (!TestAutomation.IsRunning)
                return;
            string TroubleShootingInfo = "Error could be caused by: ";
            foreach (string Source in SourceOfError)
            {
                TroubleShootingInfo += Source + ", ";
            }
            AddLogLine(TroubleShootingInfo, LOG_CATEGORY.Error);
        }

        protected bool DeactivateValves()
        {
            if (!TestAutomation.IsRunning)
                return false;
            LCReplyData Reply;
            // Switches valves 3 through 12 to state 0 in order and stops at the first rejected
            // command, so valves after it keep their state when false is returned.
            for (int i = 3; i <= 12; i++)
            {
	            Reply = this.Instrument.SendCommand(CEModule, "valve:switch " + i.ToString() + ",0");
                if(!Reply.IsAcceptedCommand)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reads bit 9 fresh on every pass; answering OK repeats the check, so the dialog comes
        /// back until the door reports locked. Any other answer aborts with TrayDoorIsOpen and
        /// returns false.
        /// </summary>
        protected bool MakeSureTrayDoorIsClosed()
        {
            // check and wait till tray door is closed. Actual state read for each loop
            while (true)
            {
                LCReplyData Reply = this.Instrument.SendCommand(CEModule, "act:nrdy?");
                int val = int.Parse(Reply.Reply);
                if ((val & (int)System.Math.Pow(2, 9)) > 0)// tray door is not electrically locked
                {
                    if (ShowMessageBox(Resources.Strings.MakeSureTheTrayDoorIsClosed, UIMessageDialog.Icons.Warning, UIMessageDialog.Buttons.OKCancel) != System.Windows.Forms.DialogResult.OK)
                    {
                        AbortTest(Resources.Strings.TrayDoorIsOpen, TESTSTATUS.ERROR);
                        return false;
                    }
                }
                else
                {
                    // tray door is closed
                    return true;
                }
            }
        }

        /// <summary>
        /// Same pattern as MakeSureTrayDoorIsClosed but for bit 20; any answer other than OK also
        /// logs a failed line before aborting.
        /// </summary>
        protected bool MakeSureTopCoverIsClosed()
        {
            // check and wait till top coverr is closed. Actual state read for each loop
            while (true)
            {
                LCReplyData Reply = this.Instrument.SendCommand(CEModule, "act:nrdy?");
                int val = int.Parse(Reply.Reply);
                if ((val & (int)System.Math.Pow(2, 20)) > 0)// top cover is open
                {
                    if (ShowMessageBox(Resources.Strings.MakeSureTheTopCoverIsClosed, UIMessageDialog.Icons.Warning, UIMessageDialog.Buttons.OKCancel) != System.Windows.Forms.DialogResult.OK)
                    {
                        AddLogLine("Top cover is open", LOG_CATEGORY.Failed);
                        AbortTest(Resources.Strings.TopCoverIsOpen, TESTSTATUS.ERROR);
                        return false;
                    }
                }
                else
                    return true;
            }
        }

        protected bool EmptyTrayPositions(params int[] pos)
        {
            // Each pass first polls up to 15 times, one second apart, for vial handler CodeNumber
            // 15091, then scans pos and sends the removal command for the first occupied position;
            // vial state 4 counts as empty. A pass with every listed position empty returns true;
            // otherwise the operator is asked to empty them and close the door, and the check
            // repeats. Cancel on either dialog returns false.
            int iUnkVialRetrys = 15;
            while (true)
            {
                // now pos will be checked for vial and vial will be dropped
                // Wait till vialhandler is ready up to 15 sec
                int i = 0;
                for (; Instrument.LookupStateMachine(CEModule, "VialHandler").CodeNumber != 15091 && i < iUnkVialRetrys; i++)
                {
                    Thread.Sleep(1000);
                }

                bool bVialsEmpty = true;
                int p;
                for (i = 0; i < pos.Length; i++)
                {
                    p = pos[i];
                    LCReplyData replyData = Instrument.SendCommand(CEModule, "TRAY:GETVIALSTATE? " + p);
                    // Parameter 1 of the reply is truncated to an int vial state.
                    int vialState = (int)replyData.GetDoubleParam(1);
                    // The break below means only the first non-empty position is handled per pass;
                    // states other than 1, 2 and 3 send nothing but still count as not empty.
                    if (vialState != 4)
                    {
                        bVialsEmpty = false;

                        switch (vialState)
                        {
                            case 1: // inlet
                                    SendWaitEvent(CEModule, "rinl", _VialHandlerCommandTimeOut * 1000, "15550");
                                break;
                            case 2: // outlet
                                    SendWaitEvent(CEModule, "rout", _VialHandlerCommandTimeOut * 1000, "15550");
                                break;
                            case 3: // replenish
                                    SendWaitEvent(CEModule, "rrpl",_VialHandlerCommandTimeOut * 1000, "15550");
                                break;
                        }

                        break;
                    }
                }


                if (bVialsEmpty)
                {
                    return true;
                }

                string strPos = "";
                foreach (int id in pos)
                    strPos += id + ", ";

                // Lists every requested position, not just the occupied ones, e.g. pos 3 and 7
                // show as 3, 7.
                strPos = strPos.TrimEnd(' ', ',');
                if (ShowMessageBox(Resources.Strings.EmptyTrayAtFollowingPositions + "\r\n\r\n" + strPos + "\r\n\r\n" + Resources.Strings.MakeSureTheTrayDoorIsClosed, UIMessageDialog.Icons.Warning, UIMessageDialog.Buttons.OKCancel) != System.Windows.Forms.DialogResult.OK)
                    return false;

                if (!MakeSureTrayDoorIsClosed())
                    return false;
            }
        }

        /// <summary>
        /// Timeout is in seconds. PRSC 0 is sent and the call waits for event 15561; when
        /// CheckForTimeout reports true the method returns false without aborting, leaving that to
        /// the caller.
        /// </summary>
        protected bool PressVacuumRelease(int Timeout)
        {
            if (!TestAutomation.IsRunning)
                return false;
            //Relase system pressure
            if (CheckForTimeout(SendWaitEvent(CEModule,
                                      "PRSC 0",
                                      Timeout * 1000,
                                      "15561")))//timeout
            {
                return false;
            }

            SetTestInformation("Releasing system pressure and vacuum finished");
            return true;
        }

        protected void CalculateAndSetTestRuntime()
        {
            // Adds STEPAPPROXTIME of all procedure steps, casting each to int before adding, e.g.
            // 2.7 and 3.6 give 5 rather than 6. The text is the number, a space and the localized
            // minutes word, which SetProgress later reads back through ExtractNumber.
            int st = 0;
            foreach (STEP s in Procedure.Steps)
            {
                st += (int)s.STEPAPPROXTIME;
            }

            TestXML.SET_APPROXIMATE_TIME(String.Format(
                CultureInfo.GetCultureInfo("en-US").NumberFormat,
                "{0:0.}",
                st) + " " + Resources.Strings.Minutes);
        }

        protected void CalculateAndSetTestProgress(bool TestFinished)
        {
			if (TestFinished)
			{
				// Passes _VialHandlerInitTimeOut as both current and total, giving equal values
				// that mark the run as done, then stops the timer.
				TestResult.SET_PROGRESS(_VialHandlerInitTimeOut, _VialHandlerInitTimeOut, 0);
                if (_ProgressTimer != null)
                    StopTestProgressTimer();
			}
			else
			{
				SetProgress();
			}
        }

        protected void StartTestProgressTimer()
        {
            _TestStartTime = DateTime.Now;
            // A due time of 0 runs SetProgress at once, then every 10 s on a thread-pool thread,
            // until StopTestProgressTimer disposes it.
            _ProgressTimer = new System.Threading.Timer(ProgressTimerElapsed, null, 0, 10000);
        }
        protected void StopTestProgressTimer()
        {
            if (_ProgressTimer != null)
            {
                _ProgressTimer.Dispose();
                _ProgressTimer = null;
            }
        }

        private void ProgressTimerElapsed(object state)
        {
            SetProgress();
        }

        // if the text contains more than one number, each group of numbers is separated by
        // at least one non-digit character. This allows to extract one number from a string.
        private string ExtractNumber(string textWithNumber) 
        {
            // Returns the first run of consecutive digits, e.g. 45 min 30 gives 45 and abc gives
            // an empty string; signs and decimal points end a run, so 1.5 gives 1.
            string number = "";
            foreach (char ch in textWithNumber) 
            {
                if (Char.IsDigit(ch)) 
                {
                    number += ch;
                } 
                // "stop if there's already a number and the char is no digit."
                else if (!string.IsNullOrEmpty(number))
                {
                    break;
                }
            }
            return number;
        }

        private void SetProgress()
        {
            // An approximate time with no digits gives an empty string, which
            // ConvertStringToInteger rejects by aborting the test and throwing; a value of 0
            // reports nothing.
            int timeCalc = ConvertStringToInteger(ExtractNumber(TestXML.APPROXIMATE_TIME));
            if (timeCalc > 0)
            {
                TimeSpan span = DateTime.Now.Subtract(_TestStartTime);
                // Both sides add 10 s: with 45 minutes, secondsTest is 2710, and after 600 s
                // elapsed secondsCalc is 610, so progress is 610 of 2710. Once elapsed time
                // exceeds the estimate, equal values are reported instead.
                int secondsCalc = (int)span.TotalSeconds+10;
                int secondsTest = timeCalc * 60 + 10;
                if (secondsTest >= secondsCalc)
                    TestResult.SET_PROGRESS(secondsCalc, secondsTest, 0);
                else
                    TestResult.SET_PROGRESS(_VialHandlerInitTimeOut, _VialHandlerInitTimeOut, 0);
            }
        }

        protected double ConvertStringToDouble(string StringToParse)
        {
            double valDouble;
            // NumberStyles.Number with en-US format accepts group separators and a decimal point,
            // e.g. 1,234.5 gives 1234.5 while 1234,5 fails. Failure aborts the test and throws, so
            // callers never receive a default value.
            if (Double.TryParse(StringToParse, NumberStyles.Number, CultureInfo.GetCultureInfo("en-US").NumberFormat, out valDouble))
            {
                // conversion from string to double was successful
                return valDouble;
            }
            else
            {
                // conversion from string to double failed. No command sent to module and test is aborted
                this.AbortTest("The string: \"" + StringToParse + "\" could not be converted to a double value.", TESTSTATUS.ERROR);
                throw new Exception("The string: \"" + StringToParse + "\" could not be converted to an double value.");
            }
        }

        protected int ConvertStringToInteger(string StringToParse)
        {
            int valInteger;
            // NumberStyles.Integer allows surrounding whitespace and a leading sign but no
            // separators or decimals, e.g. a padded 42 gives 42 while 4.0 fails, aborting the test
            // and throwing.
            if (Int32.TryParse(StringToParse, NumberStyles.Integer, CultureInfo.GetCultureInfo("en-US").NumberFormat, out valInteger))
            {
                // conversion from string to integer was successful
                return valInteger;
            }
            else
            {
                // conversion from string to integer failed. No command sent to module
                this.AbortTest("The string: \"" + StringToParse + "\" could not be converted to an integer value.", TESTSTATUS.ERROR);
                throw new Exception("The string: \"" + StringToParse + "\" could not be converted to an integer value.");
            }
        }

        protected string ConvertDoubleToString(double DoubleToConvert)
        {
            // Always two decimals with a period, whatever the current culture, e.g. 3.14159 gives
            // 3.14 and 2 gives 2.00.
            return string.Format(
                CultureInfo.GetCultureInfo("en-US").NumberFormat,
                "{0:0.00}",
                DoubleToConvert);
        }

        public static bool CheckBitSet(int Number, int BitPosStartAtZero)
        {
            // True only when that one bit is set, e.g. Number 49152 (bits 14 and 15) gives true
            // for position 14 and false for position 13.
            int Base = (int)System.Math.Pow(2, BitPosStartAtZero);
            int isBitSet = Base & Number;
            if (isBitSet == Base)
                return true;
            else
                return false;
        }

        protected CommandReply ActivateSystemPressure(int Timeout)
        {
            // When act:prsc? is not 1, PRSC 1 is sent; a rejection returns an Error reply carrying
            // the instrument code and description, otherwise a 500 ms pause follows before
            // polling.
            LCReplyData Reply = Instrument.SendCommand(CEModule, "act:prsc?");
            if (1 != int.Parse(Reply.Reply))
            {
                Reply = Instrument.SendCommand(CEModule, "prsc 1");
                if (!Reply.IsAcceptedCommand)
                {
                    CommandReply cmdReply = new CommandReply(CommandReply.ReplyState.Error, Reply.CodeNumber, Reply.CodeDescription);
                    return cmdReply;
                }
                //trays home first
                Thread.Sleep(500);
            }

            Reply = Instrument.SendCommand(CEModule, "act:nrdy?");
            int Val = int.Parse(Reply.Reply);
            // Polling is every 500 ms, so Timeout is doubled to count polls; with Timeout 200 the
            // loop allows 401 sleeps, about 200 s, before returning a Timeout reply while bit 14
            // or 15 is still set.
            int iTimeout = Timeout * 2;

            // wait till sensor tray is switched off and the system pressure is ready which means that min/max levels are correct
            while (CheckBitSet(Val,14) || CheckBitSet(Val,15))
            {
                if (iTimeout < 0)
                {
                    Reply = new LCReplyData();
                    return new CommandReply(CommandReply.ReplyState.Timeout, 0, Resources.Strings.TimeoutCreateSysPressVac);
                }

                Thread.Sleep(500);
                Reply = Instrument.SendCommand(CEModule, "act:nrdy?");
                Val = int.Parse(Reply.Reply);
                iTimeout--;
            }

            SetTestInformation("System pressure and vacuum ready");
            return new CommandReply(CommandReply.ReplyState.Succeeded, 0, "");
        }

        protected bool CheckStableValue(double[] Values, double MaxMinDeviation, int NoOfVals)
        {
            // no values in the array
            if (Values == null)
                return false;

            // not enough values in the array
            if (Values.Length < NoOfVals)
            {
                return false;
            }

            // Only the last NoOfVals entries count: the spread between their max and min must not
            // exceed MaxMinDeviation. E.g. 1, 2, 5, 5.2, 5.1 with NoOfVals 3 and deviation 0.5
            // uses 5, 5.2, 5.1, spread 0.2, so the result is true.
            double MaxVal = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(Values, Values.Length - NoOfVals, Values.Length - 1);
            double MinVal = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(Values, Values.Length - NoOfVals, Values.Length - 1);

            if (MaxVal - MinVal <= MaxMinDeviation)
            {
                return true;
            }

            return false;
        }

        protected bool CheckStableValue(double[] Values, double MaxMinDeviation, int NoOfVals, int StartIndex)
        {
            // no values in the array
            if (Values == null)
                return false;

            // not enough values in the array
            if (Values.Length < NoOfVals || Values.Length < StartIndex || Values.Length - NoOfVals < StartIndex)
            {
                return false;
            }

            return CheckStableValue(Values, MaxMinDeviation, NoOfVals);
        }

        protected double[] SubArray(double[] SourceArray, int StartIndex, int StopIndex)
        {
            // StopIndex is inclusive, so StartIndex 2 and StopIndex 4 copy three values;
            // Array.Copy throws if the range runs past the source.
            double[] SubArray = new double[StopIndex - StartIndex + 1];
            Array.Copy(SourceArray, StartIndex, SubArray, 0, StopIndex - StartIndex + 1);
            return SubArray;
        }

        protected TraceReply EvaluateTraceData(LCUnparsedStringData data)
        {
			TraceReply tr = new TraceReply();
			tr.IsEndOfMoveReply = false;
			tr.IsVialSensorReply = false;

            if (data.Data.Contains("EndOfMove Enc:"))
            {
                // Text before the marker is dropped, then the marker, the Flags text and newlines
                // act as separators, so EndOfMove Enc: 1500, Flags: 3 yields 1500 with a leading
                // space and 3. ConvertStringToInteger accepts the space but aborts and throws on
                // anything non-numeric.
                string ReplyData = data.Data.Remove(0, data.Data.IndexOf("EndOfMove Enc:"));
                string[] ReplyParams = ReplyData.Split(new string[] {"EndOfMove Enc:", ", Flags: ", "\n"}, StringSplitOptions.RemoveEmptyEntries);
				tr.EndOfMoveEncoderPosition = this.ConvertStringToInteger(ReplyParams[0]);
				tr.EndOfMoveFlag = this.ConvertStringToInteger(ReplyParams[1]);
				tr.IsEndOfMoveReply = true;
			}

            if (data.Data.Contains("Tray object detected at: "))
            {
                string ReplyData = data.Data.Remove(0, data.Data.IndexOf("Tray object detected at: "));
                // Same approach for the vial sensor line: the first two pieces after the marker
                // become position and object width, and later pieces are not stored. A text
                // containing both markers fills both halves of the reply.
                string[] ReplyParams = ReplyData.Split(new string[] { "Tray object detected at:", " width:", "mod:", "offset:", "\n"}, StringSplitOptions.RemoveEmptyEntries);
				tr.VialSensorEncoderPosition = this.ConvertStringToInteger(ReplyParams[0]);
				tr.VialSensorObjWidth = this.ConvertStringToInteger(ReplyParams[1]);
				tr.IsVialSensorReply = true;
            }

			return tr;
        }

        protected void SetVialInCosyList(int CosyNumber, int LineNumber, string VarToReplace, Vial VialToUse)
        {
            Instrument.CosyLists[CosyNumber].Lines[LineNumber - 1] =
                Instrument.CosyLists[CosyNumber].Lines[LineNumber - 1].Replace(VarToReplace, VialToUse.VialPos.ToString());
        }

        protected void ReplaceVarInCosyList(int CosyNumber, int LineNumber, string VarToReplace, string ValToSet)
        {
            Instrument.CosyLists[CosyNumber].Lines[LineNumber - 1] =
                Instrument.CosyLists[CosyNumber].Lines[LineNumber - 1].Replace(VarToReplace, ValToSet);
        }

        protected void SetVialInCosyList(int CosyNumber, string key, Vial VialToUse)
        {
            CosyList theList = this.Instrument.CosyLists[CosyNumber];
            // Key-based form: every line of the list containing the key is rewritten, so a
            // placeholder used on several lines is filled everywhere in one call.
            for (int index = 0; index < theList.Lines.Length; index++)
            {
                if (theList.Lines[index].Contains(key))
                {
                    theList.Lines[index] = theList.Lines[index].Replace(key,
                     VialToUse.VialPos.ToString());
                }
            }
        }

        protected void ReplaceVarInCosyList(int CosyNumber, string key, string value)
        {
            // Same whole-list replacement as the key-based SetVialInCosyList, but with any text
            // value instead of a vial position.
            CosyList theList = this.Instrument.CosyLists[CosyNumber];
            for (int index = 0; index < theList.Lines.Length; index++)
            {
                if (theList.Lines[index].Contains(key))
                {
                    theList.Lines[index] = theList.Lines[index].Replace(key, value);
                }
            }
        }

        protected double[] ConvertIntArrToDoubleArr(int[] ArraytoConvert)
        {
            // Widens each integer to double, keeping order and length.
            List<double> DataList = new List<double>();
            foreach (int IntData in ArraytoConvert)
            {
                DataList.Add((double)IntData);
            }

            return DataList.ToArray();
        }

        /// <summary>
        /// Lifters 1, 2 and 3 are checked in turn, and RINL, ROUT or RRPL is sent for each
        /// reporting a position above 0, waiting up to 40 s for event 15550. The first timeout or
        /// abort event aborts the test and returns, leaving later lifters loaded.
        /// </summary>
        protected bool UnloadAllLifters()
        {
            // unload the lifters.
            if (GetLoadedVial(1) > 0)
            {
                if (CheckForTimeout(SendWaitEvent(CEModule,
                                              "RINL",
                                              _VialHandlerCommandTimeOut * 1000,
                                              "15550")))//timeout
                {
                    AbortTest(Resources.Strings.TimeoutRemoveVialFromInletLifter, TESTSTATUS.ERROR);
                    return false;
                }
            }
            if (GetLoadedVial(2) > 0)
            {
                if (CheckForTimeout(SendWaitEvent(CEModule,
                                              "ROUT",
                                              _VialHandlerCommandTimeOut * 1000,
                                              "15550")))//timeout
                {
                    AbortTest(Resources.Strings.TimeoutRemoveVialFromOutletLifter, TESTSTATUS.ERROR);
                    return false;
                }
            }
            if (GetLoadedVial(3) > 0)
            {
                if (CheckForTimeout(SendWaitEvent(CEModule,
                                              "RRPL",
                                              _VialHandlerCommandTimeOut * 1000,
                                              "15550")))//timeout
                {
                    AbortTest(Resources.Strings.TimeoutOccuredWhileRemovingTheVialFromTheReplenishLifter, TESTSTATUS.ERROR);
                    return false;
                }
            }
            return true;
        }
        
        protected int GetLoadedVial(int lifter)
        {
            LCReplyData replyLifter1 = Instrument.SendCommand(CEModule, "lifter:occupied? " + lifter);
            int pos = -1;
            if (replyLifter1.Type == LCReplyData.ReplyType.Data)
            {
                // A data reply is split on commas and its second field taken as the position, e.g.
                // 1,7 gives 7; any other reply type gives -1, which UnloadAllLifters treats as
                // empty.
                pos = int.Parse(replyLifter1.Reply.Split(',')[1]);
            }
            return pos;
        }

        protected bool SwitchOnD2Lamp()
        {
            LCReplyData lampState = Instrument.SendCommand(DetectorModule, "ACT:Lamp?");
            // Lamp state 0 sends lamp 1 and waits for event 07404, state 2 (ignition under way)
            // only waits for it, state 1 counts as on at once, and any other value returns false;
            // every wait uses _LampOnTimeOut, 50 s.
            if (lampState.GetDoubleParam(0) == 0)
            {
                if (CheckForTimeout(SendWaitEvent(DetectorModule,
                                              "lamp 1",
                                              _LampOnTimeOut * 1000,
                                              "07404")))//timeout
                {
                    return false;
                }
                return true;
            }
            else if (lampState.GetDoubleParam(0) == 2)
            {
                SetTestInformation("Lamp ignition in progress");
                if (!WaitEvent(DetectorModule, _LampOnTimeOut * 1000, "07404"))
                {
                    if (lampState.GetDoubleParam(0) == 1)
                    {
                        // Timeout occoured, but lamp is in rdy state. Possible task starvation at fw
                        return true;
                    }
                    return false;
                }
                return true;
            }
            else if (lampState.GetDoubleParam(0) == 1)
            {
                return true;
            }
            return false;
        }
        
        protected int GetThresholdIndex(double Threshold, double[] Data, bool Falling)
        {
            // Returns the first index where the series strictly crosses the threshold: falling
            // needs the previous value above and the current below, e.g. 5, 3, 1 with 4 gives 1. A
            // value exactly at the threshold breaks the crossing, so 5, 4, 3 with 4 gives -1, as
            // does an array with fewer than two values.
            if (Falling)
            {
                for (int i = 1; i < Data.GetLength(0); i++)
                {
                    if (Data[i] < Threshold && Data[i - 1] > Threshold)
                    {
                        return i;
                    }
                }
            }
            else
            {
                for (int i = 1; i < Data.GetLength(0); i++)
                {
                    if (Data[i] > Threshold && Data[i - 1] < Threshold)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }    

        protected CommandReply CleanTubes(int TimeToClean)
        {
            // Parameter 1 of each reply is read as the pressure of channel 1 and 2; a channel 2
            // value above -300 counts as system pressure off, and then the method only activates
            // it with a 200 s limit and returns that result without cleaning.
            LCReplyData LowPressureData = this.Instrument.SendCommand(CEModule, "PRESSURE:GETACTUALPRESSURE? 1");
            double dPressureAir1 = LowPressureData.GetDoubleParam(1);
            LCReplyData HighPressureData = this.Instrument.SendCommand(CEModule, "PRESSURE:GETACTUALPRESSURE? 2");
            double dPressureAir2 = HighPressureData.GetDoubleParam(1);

            if (dPressureAir2 > -300)
            {
                // system pressure is off
                return ActivateSystemPressure(200);
            }
            else
            {
                // system pressure activated

                this.Instrument.SendCommand(CEModule, "PRSC 2");
                // PRSC 2 is sent first, and 150 ms pauses separate it and the valve commands that
                // follow.
                Thread.Sleep(150);
                // With channel 1 above 300, valve 9 is closed and 8 opened, then pressure is read
                // every 2 s for up to 31 reads; staying at or above 300 returns a Failed reply
                // before the cleaning valves open.
                if (dPressureAir1 > 300)
                {
                    // high pressure in system, because system pressure was afterwards switched on from LBT
                    this.Instrument.SendCommand(CEModule, "Valve:Switch 9,0");
                    Thread.Sleep(150);
                    this.Instrument.SendCommand(CEModule, "Valve:Switch 8,1");
                    Thread.Sleep(150);

                    int Timeout = 0;
                    while (Timeout <= _DetectorPrepareTimeOut)
                    {
                        LowPressureData = this.Instrument.SendCommand(CEModule, "PRESSURE:GETACTUALPRESSURE? 1");
                        dPressureAir1 = LowPressureData.GetDoubleParam(1);
                        if (dPressureAir1 < 300)
                        {
                            break;
                        }
                        else
                        {
                            Thread.Sleep(2000);
                        }
                        Timeout++;
                    }
                    if (Timeout > _DetectorPrepareTimeOut)
                    {
                        return new CommandReply(CommandReply.ReplyState.Failed, 0, Resources.Strings.CleaningTubesFailedReleasePressure);
                    }
                }
                // Cleaning step: valves 4 and 3 stay open for TimeToClean seconds while the thread
                // sleeps, then 4, 3 and 8 are switched back to 0; valve 9 is left at 0.
                this.Instrument.SendCommand(CEModule, "Valve:Switch 9,0");
                Thread.Sleep(150);
                this.Instrument.SendCommand(CEModule, "Valve:Switch 8,1");
                Thread.Sleep(150);
                this.Instrument.SendCommand(CEModule, "Valve:Switch 4,1");
                this.Instrument.SendCommand(CEModule, "Valve:Switch 3,1");
                Thread.Sleep(TimeToClean*1000);
                this.Instrument.SendCommand(CEModule, "Valve:Switch 4,0");
                this.Instrument.SendCommand(CEModule, "Valve:Switch 3,0");
                this.Instrument.SendCommand(CEModule, "Valve:Switch 8,0");
                SetTestInformation("Cleaning tubes finished");
                return new CommandReply(CommandReply.ReplyState.Succeeded, 0, "");
            }
        }
        #region Helper

        /// <summary>
        /// Sends a command and waits for one of the given events or the abort event.
        /// </summary>
        /// <param name="Module">Module to send command</param>
        /// <param name="Command">command string</param>
        /// <param name="TimeOut">Time to wait for event in msec</param>
        /// <param name="EventCode">event string</param>
        /// <returns>LCReplyData</returns>
        protected LCReplyData SendWaitEvent(LC1100Module Module, string Command, int TimeOut, params string[] EventCode)
        {
            // The caller's codes are copied and the abort code is appended last, so the wait also
            // ends when a test finishes; the reply is returned unchanged, and callers usually pass
            // it to CheckForTimeout.
            LCReplyData data;
            string[] localEventCode;
            if (EventCode == null)
                localEventCode = new string[1];
            else
                localEventCode = new string[EventCode.Length + 1];
            for (int i = 0; i < EventCode.Length; i++)
                localEventCode[i] = EventCode[i];
            localEventCode[localEventCode.Length - 1] = _AbortTestEV;
            data = Instrument.SendAndWaitForEvent(Module,
                                                  Command,
                                                  TimeOut,
                                                  !_IsWaitingForEvent,
                                                  localEventCode);
            return data;
        }

        /// <summary>
        /// Wait for specific event
        /// </summary>
        /// <param name="Module">Module to wait for</param>
        /// <param name="TimeOut">Time to wait for event in msec</param>
        /// <param name="EventCode">event string</param>
        /// <returns>true if one of the given events was received</returns>
        protected bool WaitEvent(LC1100Module Module, int TimeOut, params string[] EventCode)
        {
            // Builds the same code list as SendWaitEvent; a null result or the abort event gives
            // false, so callers cannot tell a timeout from a finishing test.
            LCEventData evenData;
            string[] localEventCode;
            if (EventCode == null)
                localEventCode = new string[1];
            else
                localEventCode = new string[EventCode.Length + 1];
            for (int i = 0; i < EventCode.Length; i++)
                localEventCode[i] = EventCode[i];
            localEventCode[localEventCode.Length - 1] = _AbortTestEV;
            evenData = Instrument.WaitForEvent(Module,
                                                  TimeOut,
                                                  !_IsWaitingForEvent,
                                                  localEventCode);
            if (evenData == null || evenData.Code == _AbortTestEV)
                return false;
            return true;
        }
        #endregion

        protected void SetInsertedCassette(AvailableCassettes InsertedCassette)
        {
            // The entry is removed before being added again, so global information always holds
            // only the latest cassette.
            if (null == Automation.GetGlobalInformation("ActualInsertedCassette"))
            {
                // initialize field and property
                Automation.AddGlobalInformation("ActualInsertedCassette", InsertedCassette);
            }
            else
            {
                // remove last actual inserted cassette info and set new one.
                Automation.RemoveGlobalInformation("ActualInsertedCassette");
                Automation.AddGlobalInformation("ActualInsertedCassette", InsertedCassette);
            }
        }

        protected bool CheckRequiredCassette(AvailableCassettes RequiredCassette)
        {
            // False when no cassette has been recorded; otherwise the stored object is unboxed as
            // AvailableCassettes, the type SetInsertedCassette stores, and compared.
            if (null == Automation.GetGlobalInformation("ActualInsertedCassette"))
            {
                return false;
            }
            else
            {
                AvailableCassettes Cassette = (AvailableCassettes)Automation.GetGlobalInformation("ActualInsertedCassette");

                if (RequiredCassette == Cassette)
                {
                    return true;
                }
                return false;
            }
        }

        protected void AddNamedValue(string Name, string Value, string Unit, bool IsValid)
        {
            // Records a result without limits or extended info.
            TestResult.NAMEDVALUES.Add(Name, Value, Unit, IsValid);
        }

        protected NAMEDVALUE AddNamedValue(string Name, string Value, string Unit, bool IsValid, string ValueVal, LIMITRANGE LimitRange)
        {
			bool ExtendedInfoFound = false;
			// Takes the first value whose name contains mfgDataHeader and whose text contains
			// ValueVal, and uses that whole text as extended info. With no match the test is
			// aborted and null is returned, so callers must handle null.
			foreach (VALUE val in Values.VALUE)
			{
				if (val.NAME.Contains("mfgDataHeader") && val.VALUEVAL.Contains(ValueVal))
				{
					ExtendedInfoFound = true;
					ValueVal = val.VALUEVAL;
					break;
				}
			}
            if (!ExtendedInfoFound)
            {
                this.AbortTest("The Value that contains the following CSV-header designator could not be found.: '" + ValueVal + "'", TESTSTATUS.ERROR);
                return null;
            }

            NAMEDVALUE namedValue = TestResult.NAMEDVALUES.Add(Name, Value, Unit, IsValid);
            namedValue.EXTENDED_INFO = ValueVal;
            // A new LIMITS collection holding only the given range is attached to the added
            // result.
            namedValue.LIMITS = new LIMITS();
            namedValue.LIMITS.Add(LimitRange);

            return namedValue;
        }

        #region language specific string loading support
        protected override Collection<System.Resources.ResourceManager> ResourceStringManagers
        {
            get
            {
                // The testset resource manager is inserted at index 0, ahead of every manager the
                // base property returns.
                Collection<global::System.Resources.ResourceManager> resourceStringManagers = base.ResourceStringManagers;
                resourceStringManagers.Insert(0, Resources.TestsetStrings.ResourceManager);
                return resourceStringManagers;
            }
        }
        #endregion
    }
}
