/*
 * Runs a detector noise, drift and temperature test in three procedure steps: Initialize sets up
 * the detector and starts a pre-run sequence, WaitStableConditions watches for stable noise and
 * drift, and NoiseDriftTempCheck measures over a timed run and judges the result.
 * Procedure_NextStep configures each step, while detector events with known parameter numbers move
 * the procedure on, abort it, or open and close the measuring window. Signal blocks go from the
 * data handler into a stored signal collection and two ASTMCalculator instances. Their noise and
 * drift callbacks record named values and set flags, and the drift callback for the second signal
 * makes the decisions. Shared flags and calculators are touched under lock(this), and the Finished
 * handler restores the detector's monitor and peak width.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Automation;
using Agilent.LabDeviceToolkit.Common;
using G7101A.Resources;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.Analysis;
using System.Linq;

namespace G7101A
{
    /// <summary>
    /// Runs as a test of the base class; Start does nothing, so all work is driven by procedure
    /// step changes, detector events and incoming signal data.
    /// </summary>
    public class DetectorNoiseDriftTemperature : G7101AFinalTestBaseClass
    {
        #region Member
        //Command's to start the COSY/TIMetable
        private const int _PreRunStartParamNo = 28011;
        /// <summary>
        /// The four parameter numbers are placed into the detector sequences with cosy:evnt and
        /// come back as ParamNumber in events of type EV with code 300; the 2801x pair belongs to
        /// sequence 2801 and the 2802x pair to sequence 2802.
        /// </summary>
        private const int _PreRunStopParamNo = 28012;
        private const int _TestRunStartParamNo = 28021;
        private const int _TestRunStopParamNo = 28022;

        /// <summary>
        /// The enum values are compared with Procedure.CurrentStepIndex, so their order must match
        /// the procedure's step order (0, 1, 2).
        /// </summary>
        private enum ProcedureSteps
        {
            Initialize,
            WaitStableConditions,
            NoiseDriftTempCheck
        };

        /// <summary>
        /// Gates all signal processing; Procedure_NextStep clears it on every step change,
        /// WaitStableConditions sets it directly, and in the test step only the test-run start
        /// event sets it.
        /// </summary>
        private bool _EvaluateSignal = false;
        /// <summary>
        /// Both calculators are replaced at the start of each measuring step, so no noise or drift
        /// window carries over from the waiting step into the test step.
        /// </summary>
        ASTMCalculator _ASTMSignalA;
        ASTMCalculator _ASTMSignalB;

        /// <summary>
        /// Both signals are inserted into sequences 2801 and 2802 through GetCommandString, so
        /// changing these arguments changes both runs.
        /// </summary>
        private G7101AFinalTestBaseClass.DADSignal _Signal1 = new G7101AFinalTestBaseClass.DADSignal("SIG1", 254, 4, 0, 0);
        private G7101AFinalTestBaseClass.DADSignal _Signal2 = new G7101AFinalTestBaseClass.DADSignal("SIG2", 254, 4, 450, 80);

        /// <summary>
        /// Set only during WaitStableConditions; each holds whether the latest value from its
        /// calculator lies inside its limit range (CompareTo returns 0).
        /// </summary>
        private bool _NoiseAReadyToStart;
        private bool _DriftAReadyToStart;
        private bool _NoiseBReadyToStart;
        private bool _DriftBReadyToStart;
        /// <summary>
        /// Set only during NoiseDriftTempCheck to the current _TestTimeElapsed, so a flag turns
        /// true only for a value calculated after the test-run stop event.
        /// </summary>
        private bool _NoiseAResultAvailable;
        private bool _DriftAResultAvailable;
        private bool _NoiseBResultAvailable;
        private bool _DriftBResultAvailable;

        /// <summary>
        /// Makes StartTestIfReady ignore the first second-signal drift result of the waiting step.
        /// </summary>
        private bool _IsFirstEvaluation;

        /// <summary>
        /// Set by the test-run stop event; reset to false only at Initialize.
        /// </summary>
        private bool _TestTimeElapsed;
        /// <summary>
        /// Counts consecutive second-signal drift results for which all four ready flags were true;
        /// any result with a flag false sets it back to 0.
        /// </summary>
        private int _StableValuesCounter;

        /// <summary>
        /// Created on the first callback that needs them and set to null at Initialize, so each run
        /// adds fresh named values.
        /// </summary>
        private NAMEDVALUE _valueDrift1;
        private NAMEDVALUE _valueNoise1;
        private NAMEDVALUE _valueDrift2;
        private NAMEDVALUE _valueNoise2;

        /// <summary>
        /// Number of points received per signal since WaitStableConditions began; reset at the
        /// start of that step.
        /// </summary>
        private int sig1Counter = 0;
        private int sig2Counter = 0;

        /// <summary>
        /// Built at the start of WaitStableConditions with signal 0 at index 0 and signal 1 at
        /// index 1, matching the SignalID values routed into it.
        /// </summary>
        private SIGNALCOLLECTION _SigColDetectorNoiseDrift;
        /// <summary>
        /// Created at the start of NoiseDriftTempCheck; EvaluateResults takes its max - min.
        /// </summary>
        private SIGNAL _DetectorTemperature;

        /// <summary>
        /// Peak width read from the detector during Initialize and written back in
        /// TestAutomation_Finished; if the query is not accepted the value 4 is written back.
        /// </summary>
        private int _peakWidthBeforeTestExecution = 4; // this is the default value
        #endregion

        #region Constructor
        /// <summary>
        /// Subscribes once per instance; Procedure_NextStep is subscribed later, when Automation
        /// raises Initializing.
        /// </summary>
        public DetectorNoiseDriftTemperature() : base()
        {
            IsTest = true;	//do not remove when test

            //Required
            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            Automation.Initializing += new EventHandler(Automation_Initializing);
            OnSignalData += new EventHandler<Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs>(DetectorNoiseDriftTemperature_OnSignalData);
            OnEvent += new EventHandler<Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs>(DetectorNoiseDriftTemperature_OnEvent);
        }


        /// <summary>
        /// Called by calculator A with each new noise value; it updates the shown value and its
        /// validity, then sets the flag for the current step; it never starts or judges anything
        /// itself.
        /// </summary>
        void _ASTMSignalA_NewNoiseCalculation(double NoiseValue)
        {
            if (_valueNoise1 == null)
                _valueNoise1 = AddNamedValue( Strings.Signal1Noise, "", Strings.MAU, true, "NoiseSig1", Limits.GetLimitRange("MaxNoiseSig1"));
            _valueNoise1.SET_VALUE = ConvertDoubleToString(NoiseValue);
            _valueNoise1.SET_ISVALID = Limits.GetLimitRange("MaxNoiseSig1").CompareTo(NoiseValue) == 0;

            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.WaitStableConditions:
                    _NoiseAReadyToStart = Limits.GetLimitRange("MaxNoiseSig1").CompareTo(NoiseValue) == 0;
                    break;
                case (int)ProcedureSteps.NoiseDriftTempCheck:
                    _NoiseAResultAvailable = _TestTimeElapsed;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same pattern as the noise handler, for drift of signal 1 against MaxDriftSig1.
        /// </summary>
        void _ASTMSignalA_NewDriftCalculation(double DriftValue)
        {
            if (_valueDrift1 == null)
                _valueDrift1 = AddNamedValue(Strings.Signal1Drift, "", Strings.MAUPerHour, true, "DriftSig1", Limits.GetLimitRange("MaxDriftSig1"));
            _valueDrift1.SET_VALUE = ConvertDoubleToString(DriftValue);
            _valueDrift1.SET_ISVALID = Limits.GetLimitRange("MaxDriftSig1").CompareTo(DriftValue) == 0;

            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.WaitStableConditions:
                    _DriftAReadyToStart = Limits.GetLimitRange("MaxDriftSig1").CompareTo(DriftValue) == 0;
                    break;
                case (int)ProcedureSteps.NoiseDriftTempCheck:
                    _DriftAResultAvailable = _TestTimeElapsed;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same pattern for noise of signal 2 against MaxNoiseSig2.
        /// </summary>
        void _ASTMSignalB_NewNoiseCalculation(double NoiseValue)
        {
            if (_valueNoise2 == null)
                _valueNoise2 = AddNamedValue(Strings.Signal2Noise, "", Strings.MAU, true, "NoiseSig2", Limits.GetLimitRange("MaxNoiseSig2"));
            _valueNoise2.SET_VALUE = ConvertDoubleToString(NoiseValue);
            _valueNoise2.SET_ISVALID = Limits.GetLimitRange("MaxNoiseSig2").CompareTo(NoiseValue) == 0;

            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.WaitStableConditions:
                    _NoiseBReadyToStart = Limits.GetLimitRange("MaxNoiseSig2").CompareTo(NoiseValue) == 0;
                    break;
                case (int)ProcedureSteps.NoiseDriftTempCheck:
                    _NoiseBResultAvailable = _TestTimeElapsed;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The only callback that acts: it reads the other three flags as last set, so decisions
        /// use the latest value of each, whenever those arrived.
        /// </summary>
        void _ASTMSignalB_NewDriftCalculation(double DriftValue)
        {
            if (_valueDrift2 == null)
                _valueDrift2 = AddNamedValue(Strings.Signal2Drift, "", Strings.MAUPerHour, true, "DriftSig2", Limits.GetLimitRange("MaxDriftSig2"));
            _valueDrift2.SET_VALUE = ConvertDoubleToString(DriftValue);
            _valueDrift2.SET_ISVALID = Limits.GetLimitRange("MaxDriftSig2").CompareTo(DriftValue) == 0;

            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.WaitStableConditions:
                    _DriftBReadyToStart = Limits.GetLimitRange("MaxDriftSig2").CompareTo(DriftValue) == 0;
                    // Decides whether the waiting step has been stable long enough to move on.
                    StartTestIfReady();
                    break;
                case (int)ProcedureSteps.NoiseDriftTempCheck:
                    _DriftBResultAvailable = _TestTimeElapsed;
                    // Judges the run only once all four result flags are true; earlier calls
                    // return without effect.
                    EvaluateResults();
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Turns detector sequence events into procedure actions; events arrive while the sequences
        /// started in Procedure_NextStep run.
        /// </summary>
        private void DetectorNoiseDriftTemperature_OnEvent(object sender, Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs e)
        {
            Agilent.LabDeviceToolkit.IO.LCEventData data = e.Data as Agilent.LabDeviceToolkit.IO.LCEventData;

            if (!TestAutomation.IsRunning)
                return;

            // Only events of type EV (case-insensitive) with code 300 carry the sequence parameter
            // numbers.
            if ((data.EventType.ToUpper() != "EV") || (data.CodeNumber != 300))
                return;

            switch (data.ParamNumber)
            {
                // Sequence 2801 sends this event before its warm-up wait, moving the procedure
                // into WaitStableConditions.
                case _PreRunStartParamNo:
                    Procedure.PerformNextStep();
                    break;

                // Sequence 2801 sends this after its full warm-up wait; it arrives only if
                // stability did not stop that sequence first, so it means the wait timed out.
                case _PreRunStopParamNo:
                    AbortTest(Strings.TimeoutWaitForStableNoiseDrift, TESTSTATUS.ERROR);
                    break;

                // Opens the measuring window of the test run, since entering NoiseDriftTempCheck
                // cleared _EvaluateSignal.
                case _TestRunStartParamNo:
                    _EvaluateSignal = true;
                    break;

                // From now on the next noise and drift results count as final and mark their
                // result flags.
                case _TestRunStopParamNo:
                    _TestTimeElapsed = true;
                    break;
            }
        }

        /// <summary>
        /// Feeds each data block into the stored signals and calculators while the test is running
        /// and the gate is open.
        /// </summary>
        void DetectorNoiseDriftTemperature_OnSignalData(object sender, Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs e)
        {
            if (!TestAutomation.IsRunning)
                return;

            if (!_EvaluateSignal)
                return;

            Agilent.LabDeviceToolkit.IO.LCSignalData lcSignal = e.Data as Agilent.LabDeviceToolkit.IO.LCSignalData;

            // All handling happens under _LockFinishTest, and each signal case also takes
            // lock(this), the lock InitializeASTMCalculators holds while replacing the
            // calculators.
            lock (_LockFinishTest)
            {
                // Signals 0 and 1 always get this fixed scale before ScaledDataPoints is read,
                // whatever scale the detector sent.
                if (lcSignal.SignalID == 0 || lcSignal.SignalID == 1)
                    if (lcSignal.Scale != 4.76837158203125E-04)
                    {
                        lcSignal.Scale = 4.76837158203125E-04;
                    }
                // Signal 11, the detector's temperature, does not go to the calculators. If its
                // scale comes in above 1 it is turned into its reciprocal, so a reported 4 becomes
                // 0.25.
                if (lcSignal.SignalID == 11)
                    if (lcSignal.Scale > 1)
                    {
                        lcSignal.Scale = 1 / lcSignal.Scale;
                    }
                // One copy of the scaled points is given to both the stored signal and the
                // calculator.
                double[] arrYValues = new double[lcSignal.ScaledDataPoints.Length];
                for (int i = 0; i < lcSignal.ScaledDataPoints.Length; i++)
                    arrYValues[i] = lcSignal.ScaledDataPoints[i];

                switch (lcSignal.SignalID)
                {
                    // The x step of the stored signal is set from the first block only; the
                    // calculator's TimeInterval is set from the first block that finds it not
                    // positive, which happens again after the calculators are replaced.
                    case 0:
                        lock (this)
                        {
                            if (!_SigColDetectorNoiseDrift.SIGNALS[0].X_STEPSpecified)
                                _SigColDetectorNoiseDrift.SIGNALS[0].SET_XSTEP(0, lcSignal.Interval/1000);
                            if (_ASTMSignalA.TimeInterval <= 0)
                                _ASTMSignalA.TimeInterval = lcSignal.Interval / 1000;
                            _SigColDetectorNoiseDrift.SIGNALS[0].AddDataPointsY(arrYValues);

                            _ASTMSignalA.AddData(arrYValues);

                            sig1Counter += arrYValues.Length;

                        }

                        break;

                    // Same handling as signal 0, for the second stored signal and calculator B.
                    case 1:
                        lock (this)
                        {
                            if (!_SigColDetectorNoiseDrift.SIGNALS[1].X_STEPSpecified)
                                _SigColDetectorNoiseDrift.SIGNALS[1].SET_XSTEP(0, lcSignal.Interval/1000);
                            if (_ASTMSignalB.TimeInterval <= 0)
                                _ASTMSignalB.TimeInterval = lcSignal.Interval / 1000;
                            _SigColDetectorNoiseDrift.SIGNALS[1].AddDataPointsY(arrYValues);

                            _ASTMSignalB.AddData(arrYValues);

                            sig2Counter += arrYValues.Length;
                        }

                        break;

                    case 11:
                        lock (this)
                        {
                            // The temperature is kept for the test run only; its max - min is
                            // checked with the noise and drift.
                            if (Procedure.CurrentStepIndex != (int)ProcedureSteps.NoiseDriftTempCheck)
                                break;
                            // The x step is set once from the first temperature block of the test
                            // run.
                            if (!_DetectorTemperature.X_STEPSpecified)
                                _DetectorTemperature.SET_XSTEP(0, lcSignal.Interval/1000);
                            _DetectorTemperature.AddDataPointsY(arrYValues);
                        }

                        break;

                    default:
                        break;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Procedure_NextStep is hooked here, at the point Automation raises Initializing.
        /// </summary>
        void Automation_Initializing(object sender, EventArgs e)
        {
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        /// <summary>
        /// Left empty: the test proceeds through Procedure_NextStep and the detector events.
        /// </summary>
        protected override void Start()
        {
        }

        /// <summary>
        /// Monitoring is switched off before its channel set is removed and the channel closed; the
        /// saved peak width is then written back.
        /// </summary>
        void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            //Restore pre test procedure signalmonitor 
            Instrument.SendCommand(DetectorModule, "RAWD:SIGMON 0");
            Instrument.SendCommand(DetectorModule, "RAWD:CSIGMON:REM");
            Instrument.CloseChannel(DetectorModule, "RDSIGMON");
            Instrument.SendCommand(DetectorModule, string.Format("PKWD {0}", _peakWidthBeforeTestExecution));
            
            CalculateAndSetTestProgress(true);
        }

        /// <summary>
        /// Runs on each step change; clearing _EvaluateSignal first keeps blocks from reaching
        /// calculators or signals that the step is about to replace.
        /// </summary>
        private void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);
            _EvaluateSignal = false;

            switch (Procedure.CurrentStepIndex)
            {
                // Resets all run state so a repeated run starts from empty values and flags.
                case (int)ProcedureSteps.Initialize:

                    _valueDrift1 = null;
                    _valueNoise1 = null;
                    _valueDrift2 = null;
                    _valueNoise2 = null;
                    _SigColDetectorNoiseDrift = null;
                    _IsFirstEvaluation = true;
                    _TestTimeElapsed = false;
                    _StableValuesCounter = 0;
                    _NoiseAReadyToStart = false;
                    _DriftAReadyToStart = false;
                    _NoiseBReadyToStart = false;
                    _DriftBReadyToStart = false;
                    _NoiseAResultAvailable = false;
                    _DriftAResultAvailable = false;
                    _NoiseBResultAvailable = false;
                    _DriftBResultAvailable = false;


                    // On a data reply the third comma-separated field is recorded as elapsed
                    // warm-up time in seconds.
                    Agilent.LabDeviceToolkit.IO.LCReplyData reply = Instrument.SendCommand(DetectorModule, @"act:cnt? ""D_ON""");

                    if (reply.Type == Agilent.LabDeviceToolkit.IO.LCReplyData.ReplyType.Data)
                    {
                        string[] values = reply.Reply.Split(',');
                        AddNamedValue(Strings.ElapsedD2WarmupTime, values[2], Strings.Seconds, true);
                    }

                    // A missing or unparsable UseCassetteWithGreenInterface value leaves
                    // usegreencassette false, selecting the red-interface cassette.
                    bool foundCassette = false;
                    bool usegreencassette = false;

                    if (Values["UseCassetteWithGreenInterface"] != null)
                        bool.TryParse(Values["UseCassetteWithGreenInterface"].VALUEVAL, out usegreencassette);

                    if (usegreencassette)
                    { foundCassette = CheckRequiredCassette(AvailableCassettes.DetectorTestCassetteGreenInterface); }
                    else
                    { foundCassette = CheckRequiredCassette(AvailableCassettes.DetectorTestCassetteRedInterface); }

                    // With the wrong cassette, lifters are unloaded and the user is asked to
                    // install it; OK records it as inserted, Cancel aborts and leaves the step.
                    if (!foundCassette)
                    {
                        if (!UnloadAllLifters()) return;

                        if (ShowMessageBox(usegreencassette ? Strings.PleaseInstallNoiseDriftCassetteGreen : Strings.PleaseInstallNoiseDriftCassette,
                                           Agilent.LabDeviceToolkit.Windows.Forms.UIMessageDialog.Icons.Information,
                                           Agilent.LabDeviceToolkit.Windows.Forms.UIMessageDialog.Buttons.OKCancel) == DialogResult.OK)
                        {
                            SetInsertedCassette(usegreencassette ? AvailableCassettes.DetectorTestCassetteGreenInterface : AvailableCassettes.DetectorTestCassetteRedInterface);
                            SetTestInformation(Strings.NoiseDriftUserConfirmedInstallationOfCorrectCassette);
                        }
                        else
                        {
                            AbortTest(Strings.AbortedByUserWhileNoiseDriftCassetteInstallation, TESTSTATUS.ABORTED);
                            break;
                        }
                    }

                    // On success, monitoring is switched off, its channel set is defined as
                    // signals 0, 1 and 11 (the IDs handled in the data handler) with time 10, then
                    // switched on again.
                    if (!Instrument.OpenChannel(DetectorModule, "RDSIGMON"))
                    {
                        AbortTest(Strings.UnableOpenRawDataChannel, TESTSTATUS.ERROR);
                    }
                    else
                    {
                        reply = Instrument.SendCommand(DetectorModule, "RAWD:SIGMON 0");
                        reply = Instrument.SendCommand(DetectorModule, "RAWD:CSIGMON:SET 0,1,11");
                        reply = Instrument.SendCommand(DetectorModule, "RAWD:SIGMON:TIME 10");
                        reply = Instrument.SendCommand(DetectorModule, "RAWD:SIGMON 1");
                    }

                    // The limit's upper value is in minutes and is converted to seconds for
                    // COSY:WAIT; an upper limit of 30 gives 1800.
                    double warmupTime = Limits.GetLimitRange("InitializeTestTimeout").UPPERLIMIT * 60;
                    // The current peak width is saved before being replaced by
                    // DetectorPeakwidthNumber.
                    reply = Instrument.SendCommand(DetectorModule, "PKWD?");
                    if (reply.IsAcceptedCommand)
                    {
                        _peakWidthBeforeTestExecution = Convert.ToInt32(reply.Reply);
                    }
                    Instrument.SendCommand(DetectorModule, string.Format("PKWD {0}", Values["DetectorPeakwidthNumber"].VALUEVAL));
                    
                    // Sequence 2801 is rebuilt: both signals, PREP, the start event, the warm-up
                    // wait, then the stop event that aborts the test if stability has not ended
                    // the sequence.
                    reply = Instrument.SendCommand(DetectorModule, "COSY:DEL 2801");
                    reply = Instrument.SendCommand(DetectorModule, "COSY:NEW 2801");
                    reply = Instrument.SendCommand(DetectorModule, "cosy:iseq 2801," + _Signal1.GetCommandString());
                    reply = Instrument.SendCommand(DetectorModule, "cosy:iseq 2801," + _Signal2.GetCommandString());
                    reply = Instrument.SendCommand(DetectorModule, "cosy:iseq 2801,\"PREP\"");
                    reply = Instrument.SendCommand(DetectorModule, "cosy:evnt 2801,"+_PreRunStartParamNo);
                    reply = Instrument.SendCommand(DetectorModule, "COSY:WAIT 2801," + ConvertDoubleToString(warmupTime));
                    reply = Instrument.SendCommand(DetectorModule, "cosy:evnt 2801," + _PreRunStopParamNo);
                    Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");

                    List<Agilent.LabDeviceToolkit.IO.LCEventData> lst = Instrument.GetStateMachineList(DetectorModule);


                    // If the Start state does not show 00129, this waits for that event with a
                    // timeout argument of 10000 before starting.
                    Agilent.LabDeviceToolkit.IO.LCEventData data = Instrument.LookupStateMachine(DetectorModule, "Start");
                    if (data.Code != "00129")		// Wait For Ready State 
                    {
                        Debug.WriteLine("Detector not ready for start...");
                        Instrument.WaitForEvent(DetectorModule, 10000, true, "00129");
                    }

                    Debug.WriteLine("Detector start");

                    // Starts sequence 2801; a rejected command aborts with the detector's
                    // localized description.
                    reply = Instrument.SendCommand(DetectorModule, "strs 2801");

                    if (!reply.IsAcceptedCommand)
                    {
                        AbortTest(reply.CodeDescriptionLocalized, TESTSTATUS.ERROR);
                    }

                    break;

                // Short windows of 4 let stability be judged quickly; the gate opens here
                // directly, without waiting for an event.
                case (int)ProcedureSteps.WaitStableConditions:
                    InitializeASTMCalculators(4);

                    _SigColDetectorNoiseDrift = TestResult.SIGNALCOLLECTIONS.Add(Strings.DetectorSignals);
                    _SigColDetectorNoiseDrift.X_LABEL = Strings.TimeInSeconds;
                    _SigColDetectorNoiseDrift.Y_LABEL = Strings.MAU;
                    _SigColDetectorNoiseDrift.AddSignal(Strings.DADSignal1, System.Drawing.Color.Blue);
                    _SigColDetectorNoiseDrift.AddSignal(Strings.DADSignal2, System.Drawing.Color.Green);

                    sig1Counter = 0;
                    sig2Counter = 0;

                    _EvaluateSignal = true;
                    break;

                // The same TimeForNoiseDriftTest value sets the window size and, in minutes, the
                // run length; "15" gives a window of 15 and a wait of 900 seconds.
                case (int)ProcedureSteps.NoiseDriftTempCheck:
                    InitializeASTMCalculators(ConvertStringToInteger(Values["TimeForNoiseDriftTest"].VALUEVAL));

                    double testTime = ConvertStringToDouble(Values["TimeForNoiseDriftTest"].VALUEVAL) * 60;

                    _DetectorTemperature = TestResult.SIGNALS.Add(Strings.DetectorTemperature, System.Drawing.Color.Red);
                    _DetectorTemperature.X_LABEL = Strings.TimeInSeconds;
                    _DetectorTemperature.Y_LABEL = Strings.TempInDegC;

                    // Sequence 2802 has no PREP step; its events open and close the measuring
                    // window around the test wait.
                    reply = Instrument.SendCommand(DetectorModule, "COSY:DEL 2802");
                    reply = Instrument.SendCommand(DetectorModule, "COSY:NEW 2802");

                    reply = Instrument.SendCommand(DetectorModule, "cosy:iseq 2802," + _Signal1.GetCommandString());
                    reply = Instrument.SendCommand(DetectorModule, "cosy:iseq 2802," + _Signal2.GetCommandString());
                    reply = Instrument.SendCommand(DetectorModule, "cosy:evnt 2802," + _TestRunStartParamNo);
                    reply = Instrument.SendCommand(DetectorModule, "COSY:WAIT 2802," + ConvertDoubleToString(testTime));
                    reply = Instrument.SendCommand(DetectorModule, "cosy:evnt 2802," + _TestRunStopParamNo);
                    Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");
                    reply = Instrument.SendCommand(DetectorModule, "strs 2802");

                    // Aborts also when the description reports an analysis already in progress,
                    // even if the command was accepted.
                    if (reply.CodeDescription.Contains("Analysis already in progress") || !reply.IsAcceptedCommand)
                    {
                        AbortTest(reply.CodeDescriptionLocalized, TESTSTATUS.ERROR);
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a new pair of calculators under lock(this), subscribing the four handlers and
        /// applying InitRun before the window sizes; the old pair gets no more data.
        /// </summary>
        private void InitializeASTMCalculators(int windowSize)
        {
            lock (this)
            {
                _ASTMSignalA = null;
                _ASTMSignalA = new ASTMCalculator();
                _ASTMSignalA.NewDriftCalculation += new ASTMCalculator.NewDriftCalculationEventHandler(_ASTMSignalA_NewDriftCalculation);
                _ASTMSignalA.NewNoiseCalculation += new ASTMCalculator.NewNoiseCalculationEventHandler(_ASTMSignalA_NewNoiseCalculation);
                _ASTMSignalB = null;
                _ASTMSignalB = new ASTMCalculator();
                _ASTMSignalB.NewDriftCalculation += new ASTMCalculator.NewDriftCalculationEventHandler(_ASTMSignalB_NewDriftCalculation);
                _ASTMSignalB.NewNoiseCalculation += new ASTMCalculator.NewNoiseCalculationEventHandler(_ASTMSignalB_NewNoiseCalculation);

                _ASTMSignalA.InitRun();
                _ASTMSignalA.NoiseDataWindowSize = windowSize;
                _ASTMSignalA.DriftDataWindowSize = windowSize;
                _ASTMSignalB.InitRun();
                _ASTMSignalB.NoiseDataWindowSize = windowSize;
                _ASTMSignalB.DriftDataWindowSize = windowSize;
            }
        }


        /// <summary>
        /// Needs the first call skipped, then four counted calls with all flags true, then one
        /// more: with stable values from the start, the sixth second-signal drift result advances
        /// the step.
        /// </summary>
        private void StartTestIfReady()
        {
            if (_IsFirstEvaluation)
            {
                _IsFirstEvaluation = false;
            }
            else if (_NoiseAReadyToStart && _NoiseBReadyToStart && _DriftAReadyToStart && _DriftBReadyToStart && _StableValuesCounter >= 4)
            {
                // The pre-run sequence is stopped and event 00129 awaited for up to 15000 before
                // moving on; a timeout aborts instead.
                if (CheckForTimeout(SendWaitEvent(DetectorModule, "STOP", 15000, "00129")))
                {
                    AbortTest(Strings.TimeoutWhileStoppingPrepareRun, TESTSTATUS.ERROR);
                    return;
                }
                // The gate is closed before PerformNextStep so no block reaches the calculators
                // being replaced.
                _EvaluateSignal = false;
                Procedure.PerformNextStep();
            }
            else if (_NoiseAReadyToStart && _NoiseBReadyToStart && _DriftAReadyToStart && _DriftBReadyToStart)
            {
                _StableValuesCounter++;
            }
            else
            {
                // Any unstable result restarts the count, so only consecutive stable results
                // count.
                _StableValuesCounter  = 0;
            }
        }

        /// <summary>
        /// Runs only when all four results come from after the test time. The checks are done in a
        /// fixed order and abort on the first failure, so only one failing noise or drift value is
        /// marked invalid; the temperature range is marked by its own limit.
        /// </summary>
        private void EvaluateResults()
        {
            // Results arriving after the test finished or aborted are ignored.
            if (!TestAutomation.IsRunning)
                return;

            if (_NoiseAResultAvailable && _DriftAResultAvailable && _NoiseBResultAvailable && _DriftBResultAvailable)
            {
                double[] temperature = _DetectorTemperature.GetSignalDataY();
                // The temperature range is max - min of all points stored during the test run;
                // readings from 39.8 to 40.1 give 0.3.
                double temperatureRange = temperature.Max() - temperature.Min();
                bool temperatureStable = Limits.GetLimitRange("MaxDADTempMinMaxDiff").CompareTo(temperatureRange) == 0;
                AddNamedValue(Strings.TemperatureRange, ConvertDoubleToString(temperatureRange), Strings.DegreeCelsius, temperatureStable, "DADTempMinMaxDiff", Limits.GetLimitRange("MaxDADTempMinMaxDiff"));

                // The calculators' CurrentDrift and CurrentNoise are checked here, not the values
                // shown, and the first failure marks its named value invalid and aborts with
                // FAILED.
                if (Limits.GetLimitRange("MaxDriftSig1").CompareTo(_ASTMSignalA.CurrentDrift) != 0)
                {
                    _valueDrift1.SET_ISVALID = false;
                    AbortTest(Strings.DriftSig1NotOK, TESTSTATUS.FAILED);
                }
                else if (Limits.GetLimitRange("MaxNoiseSig1").CompareTo(_ASTMSignalA.CurrentNoise) != 0)
                {
                    _valueNoise1.SET_ISVALID = false;
                    AbortTest(Strings.NoiseSig1NotOK, TESTSTATUS.FAILED);
                }
                else if (Limits.GetLimitRange("MaxDriftSig2").CompareTo(_ASTMSignalB.CurrentDrift) != 0)
                {
                    _valueDrift2.SET_ISVALID = false;
                    AbortTest(Strings.DriftSig2NotOK, TESTSTATUS.FAILED);
                }
                else if (Limits.GetLimitRange("MaxNoiseSig2").CompareTo(_ASTMSignalB.CurrentNoise) != 0)
                {
                    _valueNoise2.SET_ISVALID = false;
                    AbortTest(Strings.NoiseSig2NotOK, TESTSTATUS.FAILED);
                }
                else if (!temperatureStable)
                {
                    AbortTest(Strings.DADTempMinMaxDiffNotOK, TESTSTATUS.FAILED);
                }
                else
                {
                    // Reached only when all four values and the temperature range are within their
                    // limits.
                    SetTestInformation(Strings.NoiseDriftTempStabOK);
                    TestAutomation.Finish(TESTSTATUS.PASSED);
                }
            }
        }
        #endregion
    }
}
