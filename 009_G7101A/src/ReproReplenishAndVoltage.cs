/*
 * Runs a test in which the instrument replenishes, preconditions with a pressure flush and then a
 * positive and a negative voltage, runs a post-run list, and finally checks the recorded voltage
 * trace against set points. Procedure_NextStep prepares the instrument and starts the run. From
 * then on, instrument events drive progress: ReproReplenishAndVoltage_OnEvent reacts to cosy list
 * parameter codes, toggles the flags that gate what ReproReplenishAndVoltage_OnSignalData records,
 * and advances the procedure. When replenishment and preconditioning have both reported
 * completion, the run is stopped and list 400 starts on the next ES 00129 event; list 400
 * finishing leads to EvaluateResults. A timer aborts the test if the run outlasts the configured
 * timeout.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Automation;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.UIControls;
using Agilent.LabDeviceToolkit.Windows.Forms;
using Agilent.LabDeviceToolkit.Xml;

using G7101A.Resources;

namespace G7101A
{
    public class ReproReplenishAndVoltage : G7101AFinalTestBaseClass
    {
        /// <summary>
        /// Parameter values that the cosy lists are patched to emit with their code-300 events in
        /// the Initialize step. The event handler switches on these strings, so each must be unique
        /// and must match the list line it is written into. The value 3099 is also spelled out in
        /// the wait pattern "00300,3099" for list 3001.
        /// </summary>
        private const string _CosyListPrepSysEVParam = "3099";
        private const string _ReplenishFinishedEVParam = "199";
        private const string _PrecFlushStartededEVParam = "200";
        private const string _PrecFlushFinishedEVParam = "201";
        private const string _PrecPosVoltFinishedEVParam = "202";
        private const string _PrecNegVoltFinishedEVParam = "203";
        /// <summary>
        /// Emitted by list 400 when the post-run ends; the event handler then moves the procedure
        /// to DataEvaluation.
        /// </summary>
        private const string _PostFinishedEVParam = "499";

        /// <summary>
        /// Run watchdog: Initialize sets its interval from the TimeOutTime value, it starts with
        /// the run, and it stops in EvaluateResults or when the test finishes. If it elapses, the
        /// test is aborted with ERROR.
        /// </summary>
        private System.Timers.Timer _TimeOutTimer;

        /// <summary>
        /// Procedure.CurrentStepIndex is compared with casts of these members, so their order
        /// defines the steps. PostRun has no case in Procedure_NextStep; it only marks the wait
        /// between stopping the main run and the end of list 400.
        /// </summary>
        private enum ProcedureSteps
        {
            Initialize,
            ReplenishmentPrec,
            PostRun,
            DataEvaluation,
        }

        /// <summary>
        /// Set by the replenish and preconditioning completion events. When both are true, the
        /// event handler resets them and arms _ReadyToStartPostRun, so the two events may arrive in
        /// either order.
        /// </summary>
        private bool _ReplenishFinished;
        private bool _PrecondFinished;
        private bool _ReadyToStartPostRun;
        /// <summary>
        /// Result collections are created on the first matching signal packet and set to null in
        /// Initialize, so a repeated run adds new collections.
        /// </summary>
        private SIGNALCOLLECTION _SigColVoltAndCurrent;
        private SIGNALCOLLECTION _SigColInj;
        private SIGNALCOLLECTION _SigColRepl;
        /// <summary>
        /// These flags gate recording. Injection pressure is kept only between the flush-started
        /// and flush-finished events. Voltage and current are kept only between flush-finished and
        /// negative-voltage-finished.
        /// </summary>
        private bool _EvaluateVoltageSignal;
        private bool _EvaluateInjectionPressure;
        /// <summary>
        /// Index of the last voltage sample received when the positive-voltage phase ended;
        /// EvaluateResults uses it to split the trace into a positive and a negative part.
        /// </summary>
        private int _VoltSignChangeIndex;

        /// <summary>
        /// initializes the test block
        /// </summary>
        /// <remarks>the constructor of the test block must not contain instrument control commands</remarks>
        public ReproReplenishAndVoltage()
        {
            // This block is a test so it defaults TestResult values, acts according to global test timeout settings, and resets color to green when throwing a value.
            this.IsTest = true;

            // let automation control release instrument
            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);

            // AgilentTestBlocks initialization takes place in this event handler
            Automation.Initializing += new EventHandler(Automation_Initializing);

            // register event handler for instrument events
            OnEvent += new EventHandler<ComponentDataEventArgs>(ReproReplenishAndVoltage_OnEvent);

            // register event handler for signals transmitted by instrument
            OnSignalData += new EventHandler<ComponentDataEventArgs>(ReproReplenishAndVoltage_OnSignalData);

            // Created here without an interval; the Initialize step sets the interval before the
            // timer is started.
            _TimeOutTimer = new System.Timers.Timer();

            _TimeOutTimer.Elapsed += new ElapsedEventHandler(_TimeOutTimer_Elapsed);
        }

        private void _TimeOutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so this abort does not
            // run on the instrument event thread.
            AbortTest(Resources.Strings.TimeoutOccuredDuringTestRun, TESTSTATUS.ERROR);
        }

        /// <summary>
        /// Signal 0 is voltage and signal 1 is current. The signal handler indexes SIGNALS by these
        /// positions, so the AddSignal order must stay as it is.
        /// </summary>
        private void InitializeVoltageCurrentSignal()
        {
            _SigColVoltAndCurrent = TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.HVModuleData);
            _SigColVoltAndCurrent.X_LABEL = Resources.Strings.TimeInSeconds;

            _SigColVoltAndCurrent.AddSignal(Resources.Strings.VoltageInKV, Color.Red);
            _SigColVoltAndCurrent.AddSignal(Resources.Strings.CurrentInUA, Color.Blue);
        }

        private void ReproReplenishAndVoltage_OnSignalData(object sender, ComponentDataEventArgs e)
        {	
            // Cast the data to the correct type
            LCSignalData sig = e.Data as LCSignalData;

            if (TestAutomation.IsRunning == false)
            {
                return;
            }


            // Turns a scale above 1 into its reciprocal before ScaledDataPoints is read below,
            // e.g. a Scale of 1000 becomes 0.001.
            if (sig.Scale > 1)
            {
                sig.Scale = 1 / sig.Scale;
            }

            // Serialises appending samples with any other code that holds _LockFinishTest.
            lock (_LockFinishTest)
            {
                // These IDs are the four channels selected with RAWD:CSIGMON:SET 0,1,13,14 in the
                // ReplenishmentPrec step.
                switch (sig.SignalID)
                {
                    case 0: //Voltage
                        if (_EvaluateVoltageSignal == true)
                        {
                            if (_SigColVoltAndCurrent == null)
                            {
                                InitializeVoltageCurrentSignal();
                            }

                            // The X step is set once, from the first packet: offset 0 and the
                            // packet Interval divided by 1000, for the seconds axis. Later packets
                            // only append Y values.
                            if (_SigColVoltAndCurrent.SIGNALS[0].X_STEPSpecified == false)
                            {
                                _SigColVoltAndCurrent.SIGNALS[0].SET_XSTEP(0, ((LCSignalDataBase)sig).Interval / 1000);
                            }
                            // Samples are appended in arrival order, so the sample index is the
                            // time position that _VoltSignChangeIndex and EvaluateResults rely on.
                            _SigColVoltAndCurrent.SIGNALS[0].AddDataPointsY(sig.ScaledDataPoints);
                        }
                        break;
                    case 1: //Current
                        if (_EvaluateVoltageSignal == true)
                        {

                            if (_SigColVoltAndCurrent == null)
                            {
                                InitializeVoltageCurrentSignal();
                            }

                            if (_SigColVoltAndCurrent.SIGNALS[1].X_STEPSpecified == false)
                            {
                                _SigColVoltAndCurrent.SIGNALS[1].SET_XSTEP(0, ((LCSignalDataBase)sig).Interval / 1000);
                            }
                            _SigColVoltAndCurrent.SIGNALS[1].AddDataPointsY(sig.ScaledDataPoints);
                        }
                        break;
                    case 13: //Level
                        // Level sensor data is recorded from the start of the run until
                        // replenishment reports completion.
                        if (_ReplenishFinished == false)
                        {

                            if (_SigColRepl == null)
                            {
                                _SigColRepl = TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.Replenishment);
                                _SigColRepl.X_LABEL = Resources.Strings.TimeInSeconds;
                                _SigColRepl.AddSignal(Resources.Strings.ReplenishLevelSensor, Color.LightBlue);
                            }

                            if (_SigColRepl.SIGNALS[0].X_STEPSpecified == false)
                            {
                                _SigColRepl.SIGNALS[0].SET_XSTEP(0, ((LCSignalDataBase)sig).Interval / 1000);
                            }
                            _SigColRepl.SIGNALS[0].AddDataPointsY(sig.ScaledDataPoints);
                        }
                        break;
                    case 14: //Injection Pressure
                        // Injection pressure is recorded only while the preconditioning flush
                        // runs, between events 200 and 201.
                        if (_EvaluateInjectionPressure == true)
                        {

                            if (_SigColInj == null)
                            {
                                _SigColInj = TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.CapillaryFlush);
                                _SigColInj.X_LABEL = Resources.Strings.TimeInSeconds;
                                _SigColInj.AddSignal(Resources.Strings.InjectPressure, Color.Orange);
                            }

                            if (_SigColInj.SIGNALS[0].X_STEPSpecified == false)
                            {
                                _SigColInj.SIGNALS[0].SET_XSTEP(0, ((LCSignalDataBase)sig).Interval / 1000);
                            }
                            _SigColInj.SIGNALS[0].AddDataPointsY(sig.ScaledDataPoints);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// updates UI based on Status and Event fields in LC packets
        /// </summary>
        /// <param name="sender">the instrument</param>
        /// <param name="e">passes event data</param>
        private void ReproReplenishAndVoltage_OnEvent(object sender, ComponentDataEventArgs e)
        {
            // Cast the data to the correct type
            LCEventData evData = e.Data as LCEventData;

            Debug.WriteLine("Event: " + evData.Code);

            if (TestAutomation.IsRunning == false)
            {
                return;
            }

            LCReplyData cmdReply;
            // Second half of the hand-off after the main run is stopped. The first ES event with
            // code 00129 after the flag is armed starts list 400. The flag is cleared first so
            // that later 00129 events do not start it again.
            if (this._ReadyToStartPostRun == true && evData.EventType.ToUpper() == "ES" && evData.Code == "00129")
            {
                this._ReadyToStartPostRun = false;
                Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");
                cmdReply = Instrument.SendCommand(CEModule, "STRS 400");
                // A reply that reports an analysis already in progress counts as a failure even
                // when the command was accepted.
                if (cmdReply.CodeDescription.Contains("Analysis already in progress") == true || cmdReply.IsAcceptedCommand == false)
                {
                    AbortTest(cmdReply.CodeDescriptionLocalized, TESTSTATUS.ERROR);
                }
            }

            // Code-300 events are the markers the cosy lists emit; Param carries the value patched
            // into the list line.
            if (evData.EventType.ToUpper() == "EV" && evData.CodeNumber == 300) //cosy event
            {
                switch (evData.Param)
                {
                    case _ReplenishFinishedEVParam:
                        this._ReplenishFinished = true;
                        SetTestInformation(Resources.Strings.ReplenishmentCheckCompleted);
                        break;
                    case _PrecFlushStartededEVParam:
                        _EvaluateInjectionPressure = true;
                        break;
                    case _PrecFlushFinishedEVParam:
                        SetTestInformation(Resources.Strings.PreconditioningFlushCompleted);
                        _EvaluateInjectionPressure = false;
                        _EvaluateVoltageSignal = true;
                        break;
                    case _PrecPosVoltFinishedEVParam:
                        SetTestInformation(Resources.Strings.ApplyingPositiveVoltageCompleted);
                        // Marks the boundary between the positive and negative phases as the last
                        // voltage index recorded so far. This requires that the voltage collection
                        // exists by now, i.e. that at least one voltage packet arrived after the
                        // flush finished.
                        _VoltSignChangeIndex = _SigColVoltAndCurrent.SIGNALS[0].GetSignalDataY().Length - 1;
                        break;
                    case _PrecNegVoltFinishedEVParam:
                        SetTestInformation(Resources.Strings.ApplyingNegativeVoltageCompleted);
                        _EvaluateVoltageSignal = false;
                        _PrecondFinished = true;
                        break;
                    case _PostFinishedEVParam:
                        SetTestInformation(Resources.Strings.PostrunCompleted);
                        // PerformNextStep moves the procedure to DataEvaluation, which evaluates
                        // the voltage trace.
                        Procedure.PerformNextStep();
                        break;
                    default:
                        break;
                }

                // Checked after every code-300 event, so the hand-off fires on whichever
                // completion event arrives last. STOP ends the main run, and PerformNextStep moves
                // to PostRun; list 400 then starts on the ES 00129 event handled above.
                if (_ReplenishFinished == true && _PrecondFinished == true)
                {
                    _ReplenishFinished = false;
                    _PrecondFinished = false;
                    _ReadyToStartPostRun = true;

                    Instrument.SendCommand(CEModule, "STOP");
                    Procedure.PerformNextStep();
                }
            }
        }

        /// <summary>
        /// subscribe to Procedure_NextStep event to drive procedure
        /// </summary>
        /// <param name="sender">AgilentTestBlocks</param>
        /// <param name="e">passes no event data</param>
        private void Automation_Initializing(object sender, EventArgs e)
        {
            // define event handler 'Procedure_NextStep()' where the main program logic goes
            Procedure.Procedure_NextStep += new Agilent.LabDeviceToolkit.Xml.TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        protected override void Start()
        {
            // Sets the cassette temperature control to 20 and enables it for analysis before any
            // procedure step runs.
            Instrument.SendCommand(CEModule, "CassetteTemperatureControl 1");
            Instrument.SendCommand(CEModule, "CassetteTemperature 20");
            Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");
         
        }

        /// <summary>
        /// stop signal transmission and running analysis when the test finishes
        /// </summary>
        /// <param name="sender">the test automation</param>
        /// <param name="e">passes finish event data</param>
        private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            // Stopped first so the timer cannot elapse and abort a test that is already finishing.
            _TimeOutTimer.Stop();
            // stop signal transmission
            Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
            // Removes the monitored channel set and closes the RDSIGMON channel opened in
            // ReplenishmentPrec.
            Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");
            Instrument.CloseChannel(CEModule, "RDSIGMON");

            _EvaluateVoltageSignal = false;

            // stop running analysis
            Instrument.SendCommand(CEModule, "ABRT");

            // Stops preparation list 3001 in case the test finishes while that list is still
            // running.
            Instrument.SendCommand(CEModule, "COSY:STOP 3001");
            
            CalculateAndSetTestProgress(true);
        }

        /// <summary>
        /// event handler for Procedure.NextStep. Called when automation starts and every
        /// time user hits Next button on operator panel.
        /// </summary>
        private void Procedure_NextStep()
        {
            LCReplyData cmdReply;
            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.Initialize:
                    // Resets all per-run state so that a repeated run starts from the initial
                    // values.
                    _ReplenishFinished = false;
                    _PrecondFinished = false;
                    _ReadyToStartPostRun = false;
                    _SigColVoltAndCurrent = null;
                    _SigColInj = null;
                    _SigColRepl = null;
                    _EvaluateVoltageSignal = false;
                    _VoltSignChangeIndex = 0;

                    // If the operator answers no, system pressure/vacuum is released with
                    // PressVacuumRelease(300) so the bottle can be refilled. A false return aborts
                    // the test with ERROR, and an answer other than OK aborts it as ABORTED.
                    if (ShowMessageBox("Is the electrolyte bottle currently filled with destilled water ?", UIMessageDialog.Icons.Question, UIMessageDialog.Buttons.YES_NO) != DialogResult.Yes)
                    {
                        if (PressVacuumRelease(300) == true)
                        {
                            if (ShowMessageBox("Please fill the electrolyte bottle with destilled water ond press 'OK' to continue", UIMessageDialog.Icons.Question, UIMessageDialog.Buttons.OK) != DialogResult.OK)
                            {
                                AbortTest(Resources.Strings.AbortedByUserDuringOpeningBottles, TESTSTATUS.ABORTED);
                                break;
                            }
                        }
                        else
                        {
                            AbortTest(Resources.Strings.TimeoutReleaseSysPressVac, TESTSTATUS.ERROR);
                            break;
                        }
                    }

                    // System pressure is activated on both paths before any cosy list runs.
                    CommandReply sysPresReply = ActivateSystemPressure(_ActivateSystemPressureTimeLimit);
                    if (sysPresReply.IsSucceeded == false)
                    {
                        AbortTest(sysPresReply.Message, TESTSTATUS.ERROR);
                        break;
                    }

                    // The timer is enabled and then stopped at once, so it stays idle with its new
                    // interval until ReplenishmentPrec starts it.
                    StartTestProgressTimer();
                    _TimeOutTimer.Enabled = true;

                    _TimeOutTimer.Stop();
                    // TimeOutTime is given in minutes, e.g. a value of 30 gives 60 × 1000 × 30 =
                    // 1,800,000 ms.
                    _TimeOutTimer.Interval = 60 * 1000 * ConvertStringToDouble(Values["TimeOutTime"].VALUEVAL);

                    SetVialInCosyList(3001, 3, "$Vial", _UsedVialsList["VialD"]);
                    SetVialInCosyList(3001, 4, "$Vial", _UsedVialsList["VialA"]);
                    ReplaceVarInCosyList(3001, 11, "$ParamNo", _CosyListPrepSysEVParam);

                    SetVialInCosyList(100, 3, "$Vial", _UsedVialsList["VialF"]);
                    SetVialInCosyList(100, 4, "$Vial", _UsedVialsList["VialF"]);
                    SetVialInCosyList(100, 5, "$Vial", _UsedVialsList["VialG"]);
                    SetVialInCosyList(100, 6, "$Vial", _UsedVialsList["VialG"]);
                    SetVialInCosyList(100, 7, "$Vial", _UsedVialsList["VialH"]);
                    SetVialInCosyList(100, 8, "$Vial", _UsedVialsList["VialH"]);
                    SetVialInCosyList(100, 9, "$Vial", _UsedVialsList["VialI"]);
                    SetVialInCosyList(100, 10, "$Vial", _UsedVialsList["VialI"]);
                    SetVialInCosyList(100, 11, "$Vial", _UsedVialsList["VialJ"]);
                    SetVialInCosyList(100, 12, "$Vial", _UsedVialsList["VialJ"]);
                    ReplaceVarInCosyList(100, 13, "$ParamNo", _ReplenishFinishedEVParam);

                    SetVialInCosyList(200, 3, "$Inlet", _UsedVialsList["VialD"]);
                    SetVialInCosyList(200, 3, "$Outlet", _UsedVialsList["VialA"]);
                    SetVialInCosyList(200, 6, "$Inlet", _UsedVialsList["VialB"]);
                    SetVialInCosyList(200, 6, "$Outlet", _UsedVialsList["VialC"]);
                    SetVialInCosyList(200, 8, "$Inlet", _UsedVialsList["VialB"]);
                    SetVialInCosyList(200, 8, "$Outlet", _UsedVialsList["VialC"]);
                    ReplaceVarInCosyList(200, 2, "$ParamNo", _PrecFlushStartededEVParam);
                    ReplaceVarInCosyList(200, 4, "$ParamNo", _PrecFlushFinishedEVParam);
                    ReplaceVarInCosyList(200, 7, "$ParamNo", _PrecPosVoltFinishedEVParam);
                    ReplaceVarInCosyList(200, 9, "$ParamNo", _PrecNegVoltFinishedEVParam);

                    ReplaceVarInCosyList(400, 6, "$ParamNo", _PostFinishedEVParam);

                    Instrument.CosyLists[3001].Download(CEModule);
                    // Only list 3001 is downloaded before this start. The wait ends on event code
                    // 300 with parameter 3099, or after the SendWaitEvent timeout of 10000.
                    cmdReply = SendWaitEvent(CEModule, "cosy:strt 3001", 10000, new string[] { "00300,3099" });
                    if (CheckForTimeout(cmdReply) == true)
                    {
                        Instrument.SendCommand(CEModule, "Cosy:stop 3001");
                        AbortTest(Resources.Strings.TimeoutOccuredWhilePreparingInstrument, TESTSTATUS.ERROR);
                    }
                    else if (cmdReply.IsAcceptedCommand == false)
                    {
                        AbortTest(cmdReply.CodeDescriptionLocalized, TESTSTATUS.ERROR);
                    }
                    else
                    {
                        // Lists 100, 200 and 400 are downloaded only after preparation succeeded,
                        // before the next step starts the run.
                        Instrument.CosyLists[100].Download(CEModule);
                        Instrument.CosyLists[200].Download(CEModule);
                        Instrument.CosyLists[400].Download(CEModule);
                        SetTestInformation(Resources.Strings.InstrumentPreparationCompleted);
                        Procedure.PerformNextStep();

                    }

                    break;
                case (int)ProcedureSteps.ReplenishmentPrec:
                    // The watchdog starts together with the run.
                    _TimeOutTimer.Start();
                    Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");
                    cmdReply = Instrument.SendCommand(CEModule, "STRT");
                    if (cmdReply.CodeDescription.Contains("Analysis already in progress") == true || cmdReply.IsAcceptedCommand == false)
                    {
                        AbortTest(cmdReply.CodeDescriptionLocalized, TESTSTATUS.ERROR);
                    }

                    // Monitoring sequence: open the channel, disable monitoring, select channels
                    // 0, 1, 13 and 14, set the time value to 10, then enable monitoring. The
                    // signal handler records a channel only while its gating flag is set.
                    Instrument.OpenChannel(CEModule, "RDSIGMON");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                    Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 0,1,13,14");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");

                    break;
                case (int)ProcedureSteps.DataEvaluation:
                    // Evaluates the whole voltage trace. The collection exists only if voltage
                    // packets arrived during preconditioning.
                    EvaluateResults(_SigColVoltAndCurrent.SIGNALS[0].GetSignalDataY());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Checks a positive and a negative window of the voltage trace against the MaxVoltDev
        /// limit; a CompareTo result of 0 is treated as within the limit. The deviation is set
        /// point minus sample, e.g. PosVoltage 30 and a sample of 29.6 give 0.4. The first sample
        /// outside the limit records its deviation and aborts the test as FAILED; otherwise the
        /// test passes.
        /// </summary>
        private void EvaluateResults(double[] VoltageValues)
        {
            // Number of samples left out next to each window edge. For example, with a start of
            // 40, _VoltSignChangeIndex 1000 and 2000 samples, the positive window is 290 to 749
            // and the negative window is 1250 to 1749.
            const int _Offset = 250;
            double posVoltage = ConvertStringToDouble(Values["PosVoltage"].VALUEVAL);
            double negVoltage = ConvertStringToDouble(Values["NegVoltage"].VALUEVAL);
            _TimeOutTimer.Stop();

            // The positive window starts at the first sample within the limit; if no sample
            // qualifies, it stays at 0.
            int startValueInx = 0;
            for (int i = 0; i < VoltageValues.GetLength(0); i++)
            {
                if (Limits.GetLimitRange("MaxVoltDev").CompareTo((posVoltage - VoltageValues[i])) == 0)
                {
                    startValueInx = i;
                    break;
                }
            }

            // This loop is empty unless _VoltSignChangeIndex exceeds startValueInx by more than
            // 500.
            for (int i = startValueInx + _Offset; i < (_VoltSignChangeIndex - _Offset) ; i++)
            {
                if (Limits.GetLimitRange("MaxVoltDev").CompareTo((posVoltage - VoltageValues[i])) != 0)
                {
                    AddNamedValue(Resources.Strings.PositiveVoltageDeviation, ConvertDoubleToString(posVoltage - VoltageValues[i]),
                        Resources.Strings.KiloVolt, false);

                    AbortTest(Resources.Strings.DeviationPositiveVoltageNotOK, TESTSTATUS.FAILED);
                    return;
                }
            }

            // The negative window runs from 250 samples after the sign change to 250 samples
            // before the end of the trace.
            for (int i = _VoltSignChangeIndex + _Offset; i < VoltageValues.GetLength(0) - _Offset; i++)
            {
                if (Limits.GetLimitRange("MaxVoltDev").CompareTo((negVoltage - VoltageValues[i])) != 0)
                {
                    AddNamedValue(Resources.Strings.NegativeVoltageDeviation, ConvertDoubleToString(negVoltage - VoltageValues[i]),
                        Resources.Strings.KiloVolt, false);

                    AbortTest(Resources.Strings.DeviationNegativeVoltageNotOK, TESTSTATUS.FAILED);
                    return;
                }
            }

            // Reached only when every sample in both windows was within the limit.
            SetTestInformation(Resources.Strings.AllVoltagesOK);
            TestAutomation.Finish(TESTSTATUS.PASSED);
        }
    }
}
