/*
 * Runs a detector noise, drift and temperature-stability test on two detector signals in three
 * procedure steps driven by detector events. The Initialize step prepares the cassette, the
 * raw-data channel and the peak width, then starts detector sequence 2801. The detector's event
 * for that sequence advances to WaitStableConditions, where incoming signal blocks feed two ASTM
 * calculators until all four noise and drift values pass their limits on enough consecutive
 * evaluations. The detector is then stopped and NoiseDriftTempCheck runs sequence 2802 for the
 * configured test time, collecting the reference signal as temperature. When that time's events
 * arrive, the final values and the temperature range are judged, and the finish handler restores
 * the detector's settings.
 */
using System;
using System.Collections.Generic;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Xml;
using System.Diagnostics;
using System.Drawing;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Analysis;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit.Windows.Forms;

namespace G7101A
{
    /// <summary>
    /// Step logic runs from the procedure's next-step callback; the data path runs from the signal
    /// and event handlers, and the calculators' callbacks decide when to move on or finish.
    /// </summary>
    public class DetectorNoiseDriftTemperatureLabAdvisor : G7101AFinalTestBaseClass
    {
        /// <summary>
        /// These four parameter numbers are written into the detector sequences with "cosy:evnt"
        /// and come back as EV 300 events whose ParamNumber the event handler switches on;
        /// 28011/28012 belong to sequence 2801 and 28021/28022 to 2802.
        /// </summary>
        const int _PreRunStartParamNo = 28011;
        const int _PreRunStopParamNo = 28012;
        const int _TestRunStartParamNo = 28021;
        const int _TestRunStopParamNo = 28022;
        /// <summary>
        /// Gates the signal handler: cleared on every step change, set when WaitStableConditions
        /// begins, and set again only by the test-run start event, so test-step data is ignored
        /// until the detector reports that its evaluated run has begun.
        /// </summary>
        bool _EvaluateSignal = false;
        /// <summary>
        /// The values are cast to int and compared with Procedure.CurrentStepIndex, so their order
        /// must match the order of the procedure's steps.
        /// </summary>
        private enum ProcedureSteps
        {
            Initialize,
            WaitStableConditions,
            NoiseDriftTempCheck
        }

        /// <summary>
        /// Both signals are used only through GetCommandString, appended to "cosy:iseq" for
        /// sequences 2801 and 2802.
        /// </summary>
        private DADSignal _Signal1 = new DADSignal("SIG1", 254, 4, 0, 0);
        private DADSignal _Signal2 =
            new DADSignal("SIG2", 254, 4, 450, 80);
        /// <summary>
        /// Replaced by the "PKWD?" reply during Initialize and sent back in the finish handler; it
        /// stays 4 if that query is not accepted.
        /// </summary>
        private int _peakWidthBeforeTestExecution = 4;

        /// <summary>
        /// Rebuilt by InitializeASTMCalculators at the start of each of the last two steps, so
        /// pre-run data never reaches the test-run calculators.
        /// </summary>
        ASTMCalculator _ASTMSignalA;
        ASTMCalculator _ASTMSignalB;

        /// <summary>
        /// Set only while in WaitStableConditions, each to whether its latest value lies inside its
        /// limit range.
        /// </summary>
        bool _NoiseAReadyToStart = false;
        bool _DriftAReadyToStart = false;
        bool _NoiseBReadyToStart = false;
        bool _DriftBReadyToStart = false;

        /// <summary>
        /// Set only in NoiseDriftTempCheck, each to whether the test-run end event had already
        /// arrived when its calculator last reported.
        /// </summary>
        bool _NoiseAResultAvailable = false;
        bool _DriftAResultAvailable = false;
        bool _NoiseBResultAvailable = false;
        bool _DriftBResultAvailable = false;

        /// <summary>
        /// Makes StartTestIfReady discard its first evaluation after Initialize without counting
        /// it.
        /// </summary>
        bool _IsFirstEvaluation = false;
        bool _TestTimeElapsed = false;
        /// <summary>
        /// Number of consecutive all-ready evaluations; any not-ready evaluation resets it to 0.
        /// </summary>
        int _StableValuesCounter = 0;

        /// <summary>
        /// Created on the first calculator callback and reused afterwards; Initialize sets them
        /// back to null, so each run adds its own named values.
        /// </summary>
        NAMEDVALUE _valueDrift1;
        NAMEDVALUE _valueNoise1;
        NAMEDVALUE _valueDrift2;
        NAMEDVALUE _valueNoise2;

        /// <summary>
        /// Points received per signal, reset when WaitStableConditions begins.
        /// </summary>
        int sig1Counter = 0;
        int sig2Counter = 0;

        /// <summary>
        /// Created in WaitStableConditions and appended to through both later steps; the signal
        /// handler indexes SIGNALS[0] and [1], so it must exist before data is evaluated.
        /// </summary>
        SIGNALCOLLECTION _SigColDetectorNoiseDrift;
        SIGNAL _DetectorTemperature;

        /// <summary>
        /// Procedure_NextStep is not hooked here but in Automation_Initializing, when the procedure
        /// is available.
        /// </summary>
        public DetectorNoiseDriftTemperatureLabAdvisor()
        {
            IsTest = true;
            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            Automation.Initializing += new EventHandler(Automation_Initializing);
            OnSignalData += new EventHandler<ComponentDataEventArgs>(DetectorNoiseDriftTemperature_OnSignalData);
            OnEvent += new EventHandler<ComponentDataEventArgs>(DetectorNoiseDriftTemperature_OnEvent);
        }

        /// <summary>
        /// The named value is created on first use; every result is shown, and its validity is a
        /// CompareTo of 0 against the limit range.
        /// </summary>
        void _ASTMSignalA_NewNoiseCalculation(double NoiseValue)
        {
            if (_valueNoise1 == null)
                _valueNoise1 = AddNamedValue(Resources.Strings.Signal1Noise, "", Resources.Strings.MAU, true,
                                            "NoiseSig1", Limits.GetLimitRange("MaxNoiseSig1"));

            _valueNoise1.SET_VALUE = ConvertDoubleToString(NoiseValue);
            _valueNoise1.SET_ISVALID = (Limits.GetLimitRange("MaxNoiseSig1").CompareTo(NoiseValue) == 0);

            // The same value serves two purposes: as a readiness flag in the pre-run and, in the
            // test run, as a marker that a value arrived after the test time ended.
            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.WaitStableConditions:
                    _NoiseAReadyToStart = (Limits.GetLimitRange("MaxNoiseSig1").CompareTo(NoiseValue) == 0);
                    break;
                case (int)ProcedureSteps.NoiseDriftTempCheck:
                    // Before the test-run end event this stays false, so results calculated during
                    // the test window are not final.
                    _NoiseAResultAvailable = _TestTimeElapsed;
                    break;
            }
        }

        /// <summary>
        /// Same pattern as the noise handler for signal 1, with drift in mAU per hour against
        /// "MaxDriftSig1".
        /// </summary>
        void _ASTMSignalA_NewDriftCalculation(double DriftValue)
        {
            if (_valueDrift1 == null) 
                _valueDrift1 = AddNamedValue(Resources.Strings.Signal1Drift, "", Resources.Strings.MAUPerHour, true, 
                                            "DriftSig1", Limits.GetLimitRange("MaxDriftSig1"));

            _valueDrift1.SET_VALUE = ConvertDoubleToString(DriftValue);
            _valueDrift1.SET_ISVALID = (Limits.GetLimitRange("MaxDriftSig1").CompareTo(DriftValue) == 0);

            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.WaitStableConditions:
                    _DriftAReadyToStart = (Limits.GetLimitRange("MaxDriftSig1").CompareTo(DriftValue) == 0);
                    break;
                case (int)ProcedureSteps.NoiseDriftTempCheck:
                    _DriftAResultAvailable = _TestTimeElapsed;
                    break;
            }
        }

        /// <summary>
        /// Signal 2 counterpart of the noise handler, checked against "MaxNoiseSig2".
        /// </summary>
        void _ASTMSignalB_NewNoiseCalculation(double NoiseValue)
        {
            if (_valueNoise2 == null)
                _valueNoise2 = AddNamedValue(Resources.Strings.Signal2Noise, "", Resources.Strings.MAU, true,
                                            "NoiseSig2", Limits.GetLimitRange("MaxNoiseSig2"));

            _valueNoise2.SET_VALUE = ConvertDoubleToString(NoiseValue);
            _valueNoise2.SET_ISVALID = (Limits.GetLimitRange("MaxNoiseSig2").CompareTo(NoiseValue) == 0);

            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.WaitStableConditions:
                    _NoiseBReadyToStart = (Limits.GetLimitRange("MaxNoiseSig2").CompareTo(NoiseValue) == 0);
                    break;
                case (int)ProcedureSteps.NoiseDriftTempCheck:
                    _NoiseBResultAvailable = _TestTimeElapsed;
                    break;
            }
        }

        /// <summary>
        /// Signal 2 drift is the only callback that triggers decisions; the other three only update
        /// flags, so each decision sees their latest state.
        /// </summary>
        void _ASTMSignalB_NewDriftCalculation(double DriftValue)
        {
            if (_valueDrift2 == null) 
                _valueDrift2 = AddNamedValue(Resources.Strings.Signal2Drift, "", Resources.Strings.MAUPerHour, true, 
                                            "DriftSig2", Limits.GetLimitRange("MaxDriftSig2"));

            _valueDrift2.SET_VALUE = ConvertDoubleToString(DriftValue);
            _valueDrift2.SET_ISVALID = (Limits.GetLimitRange("MaxDriftSig2").CompareTo(DriftValue) == 0);

            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.WaitStableConditions:
                    _DriftBReadyToStart = (Limits.GetLimitRange("MaxDriftSig2").CompareTo(DriftValue) == 0);
                    // Evaluated once per signal 2 drift result, which makes each call one
                    // evaluation for the stability count.
                    StartTestIfReady();
                    break;
                case (int)ProcedureSteps.NoiseDriftTempCheck:
                    _DriftBResultAvailable = _TestTimeElapsed;
                    // EvaluateResults does nothing until all four result flags are true.
                    EvaluateResults();
                    break;
            }
        }

        /// <summary>
        /// Only EV events with code 300 are handled; other events are ignored, as are all events
        /// while no test is running.
        /// </summary>
        private void DetectorNoiseDriftTemperature_OnEvent(object sender, ComponentDataEventArgs e)
        {
            LCEventData eventData = e.Data as LCEventData;

            if (!TestAutomation.IsRunning)
                return;

            if (eventData.EventType.ToUpper() == "EV" && eventData.CodeNumber == 300)
            {
                //Events from COSY STRS 1 (prerun)
                switch (eventData.ParamNumber)
                {
                    // Sequence 2801 has reached its start parameter, so the procedure moves from
                    // Initialize to WaitStableConditions.
                    case _PreRunStartParamNo:
                        //Start RAW data collection
                        Procedure.PerformNextStep();
                        break;

                    // This parameter follows the "COSY:WAIT" with the initialize timeout, so
                    // reaching it means the pre-run ran out before StartTestIfReady stopped the
                    // detector.
                    case _PreRunStopParamNo:
                        //Stop RAW data collection, not planned
                        AbortTest(Resources.Strings.TimeoutWaitForStableNoiseDrift, TESTSTATUS.FAILED);
                        break;

                    //Events from COSY STRS 2 (evaluated prerun)
                    case _TestRunStartParamNo:
                        // Data of the test step is evaluated only from here on, since the step
                        // change itself cleared the flag.
                        _EvaluateSignal = true;
                        break;

                    case _TestRunStopParamNo:
                        // Marks the end of the test wait; the next calculator results turn into
                        // final results.
                        _TestTimeElapsed = true;
                        break;
                }
                return;
            }
        }

        /// <summary>
        /// Each block is normalized, converted to double and appended to the result signals and
        /// calculators; everything runs under _LockFinishTest and then under the lock used when the
        /// calculators are swapped.
        /// </summary>
        private void DetectorNoiseDriftTemperature_OnSignalData(object sender, ComponentDataEventArgs e)
        {
            if (!TestAutomation.IsRunning)
                return;

            // Dropping blocks while the flag is false keeps step transitions and the stopped
            // pre-run out of the calculators.
            if (!_EvaluateSignal)
                return;

            LCSignalData signalData = e.Data as LCSignalData;

            lock (_LockFinishTest)
            {
                if (signalData.SignalID == LC_DADSignalIDs.SIGNALA1 || signalData.SignalID == LC_DADSignalIDs.SIGNALA2)
                {
                    // The two analysis signals are always forced to this fixed scale before
                    // ScaledDataPoints is read.
                    if (signalData.Scale != 0.000476837158203125)
                    {
                        signalData.Scale = 0.000476837158203125;
                    }
                }
                else if (signalData.SignalID == LC_DADSignalIDs.SIGNALREF)
                {
                    // A reference scale above 1 is inverted, e.g. 4 becomes 0.25; scales of 1 or
                    // less are kept.
                    if (signalData.Scale > 1d)
                    {
                        signalData.Scale = 1d / signalData.Scale;
                    }
                }

                //Scaled values need to be used!!!
                double[] pointsAsDouble = new double[signalData.ScaledDataPoints.Length];
                // ScaledDataPoints is copied into a new double array, which is passed to both the
                // result signal and the calculator.
                int index = 0;
                while (index < signalData.ScaledDataPoints.Length)
                {
                    pointsAsDouble[index] = (double)signalData.ScaledDataPoints[index];
                    index++;
                }

                // Shares the lock with InitializeASTMCalculators so a block is never added while
                // the calculators are being replaced.
                lock (this)
                {
                    switch (signalData.SignalID)
                    {
                        case LC_DADSignalIDs.SIGNALA1:
                            {
                                // The x step is taken once from the first block's interval in
                                // milliseconds, e.g. 500 ms gives 0.5 s per point.
                                if (!_SigColDetectorNoiseDrift.SIGNALS[0].X_STEPSpecified)
                                    _SigColDetectorNoiseDrift.SIGNALS[0].SET_XSTEP(0, signalData.Interval / 1000.0);

                                // The calculator's interval is set only while it is not yet
                                // positive; a new calculator is created each step.
                                if (_ASTMSignalA.TimeInterval <= 0)
                                    _ASTMSignalA.TimeInterval = signalData.Interval / 1000.0;

                                // The same points go into the stored result curve and the noise
                                // and drift calculation.
                                _SigColDetectorNoiseDrift.SIGNALS[0].AddDataPointsY(pointsAsDouble);
                                _ASTMSignalA.AddData(pointsAsDouble);
                                
                                sig1Counter += pointsAsDouble.Length;
                            }
                            break;

                        case LC_DADSignalIDs.SIGNALA2:
                            {
                                if (!_SigColDetectorNoiseDrift.SIGNALS[1].X_STEPSpecified)
                                    _SigColDetectorNoiseDrift.SIGNALS[1].SET_XSTEP(0, signalData.Interval / 1000.0);

                                if (_ASTMSignalB.TimeInterval <= 0)
                                    _ASTMSignalB.TimeInterval = signalData.Interval / 1000.0;

                                _SigColDetectorNoiseDrift.SIGNALS[1].AddDataPointsY(pointsAsDouble);
                                _ASTMSignalB.AddData(pointsAsDouble);
                                
                                sig2Counter += pointsAsDouble.Length;
                            }
                            break;

                        // Reference-signal blocks outside the test step are skipped before any of
                        // their data is stored.
                        case LC_DADSignalIDs.SIGNALREF:
                            {
                                // The detector's temperature is kept for the test run only; its
                                // max - min is checked with the noise and drift.
                                if (Procedure.CurrentStepIndex != (int)ProcedureSteps.NoiseDriftTempCheck)
                                    break;
                                // Same one-time x step as the analysis signals, for the
                                // temperature curve.
                                if (!_DetectorTemperature.X_STEPSpecified)
                                    _DetectorTemperature.SET_XSTEP(0, signalData.Interval / 1000.0);
                                _DetectorTemperature.AddDataPointsY(pointsAsDouble);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Hooks the step callback once automation starts initializing, so every PerformNextStep
        /// runs Procedure_NextStep.
        /// </summary>
        void Automation_Initializing(object sender, EventArgs e)
        {
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        /// <summary>
        /// Left empty: the test is driven from the step callback and the detector's events, not
        /// from Start.
        /// </summary>
        protected override void Start()
        {
        }

        /// <summary>
        /// Runs on finish for any outcome: stops raw-data monitoring, removes its signals, closes
        /// the channel and restores the peak width read in Initialize.
        /// </summary>
        void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            // Output signal data to monitor COU
            Instrument.SendCommand(DetectorModule, "RAWD:SIGMON 0");//stop raw data monitoring
            Instrument.SendCommand(DetectorModule, "RAWD:CSIGMON:REM");//remove signals
            Instrument.CloseChannel(DetectorModule, "RDSIGMON");
            
            // restore peak width
            Instrument.SendCommand(DetectorModule, string.Format("PKWD {0}", _peakWidthBeforeTestExecution));

            // Waits up to 60 s for ready-for-start without aborting; the result is not used.
            WaitUntilReadyForStart(60000, false);

            // Reports final progress once the detector has been restored.
            CalculateAndSetTestProgress(true);
        }

        /// <summary>
        /// Returns true at once when the "Start" state machine already has code number 129,
        /// otherwise waits up to timeout ms for event "00129".
        /// </summary>
        private bool WaitUntilReadyForStart(int timeout, bool abortTest)
        {
            Debug.WriteLine("Ensure that the detector is ready for start...");
            LCEventData readyState = Instrument.LookupStateMachine(DetectorModule, "Start");
            Debug.WriteLine("ReadyState: " + readyState.Code);
            if (readyState.CodeNumber != 129)
            {
                Debug.WriteLine("Waiting until detector is ready for start...");
                // On timeout it aborts only when asked, and returns false either way; every call
                // in this class passes false.
                if (!WaitEvent(DetectorModule, timeout, "00129"))
                {
                    if (abortTest)
                    {
                        Debug.WriteLine("Aborting test because detector did not become ready in time!");
                        AbortTest(Resources.Strings.FailedToStartAnalysis, TESTSTATUS.FAILED);
                    }
                    Debug.WriteLine("Timeout, detector did not become ready in time.");
                    return false;
                }
            }
            Debug.WriteLine("Detector is ready for start.");
            return true;
        }

        /// <summary>
        /// Entered on each PerformNextStep; signal evaluation is switched off first and each step
        /// turns it on again in its own way.
        /// </summary>
        void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);
            _EvaluateSignal = false;

            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.Initialize:
                    #region Initialize

                    // Clears all state of a previous run so lazy creation and the stability count
                    // start from scratch.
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

                    // show D_ON time
                    LCReplyData reply = Instrument.SendCommand(DetectorModule, "act:cnt? \"D_ON\"");
                    // The D_ON counter reply is split on commas and its third field is shown as
                    // the elapsed warm-up time in seconds; a reply with fewer fields would throw
                    // here.
                    if (reply.Type == LCReplyData.ReplyType.Data)
                    {
                        string[] replyParts = reply.Reply.Split(new char[] { ',' });
                        AddNamedValue(Resources.Strings.ElapsedD2WarmupTime, replyParts[2], Resources.Strings.Seconds, true);
                    }

                    //DIAGREF, DIAGAMP + DetectorTestCassette available?
                    bool cassetteOK = false;
                    bool useCassetteWithGreenInterface = false;
               
                    // A missing or unparsable value leaves the flag false, which selects the red
                    // interface cassette.
                    if(Values["UseCassetteWithGreenInterface"] != null)
                        bool.TryParse(Values["UseCassetteWithGreenInterface"].VALUEVAL, out useCassetteWithGreenInterface);

                    if (useCassetteWithGreenInterface)
                    {
                        cassetteOK = CheckRequiredCassette(AvailableCassettes.DetectorTestCassetteGreenInterface);
                    }
                    else //Red interface
                    {
                        cassetteOK = CheckRequiredCassette(AvailableCassettes.DetectorTestCassetteRedInterface);
                    }
                    
                    // Without the right cassette the lifters are unloaded and the user is asked to
                    // insert it; only OK continues.
                    if (!cassetteOK)
                    {
                        // If unloading fails, the rest of Initialize is skipped and no sequence is
                        // started.
                        if (!UnloadAllLifters())
                        {
                            break;
                        }

                        if (ShowMessageBox(useCassetteWithGreenInterface ? Resources.Strings.PleaseInstallNoiseDriftCassetteGreen : Resources.Strings.PleaseInstallNoiseDriftCassette, UIMessageDialog.Icons.Information, UIMessageDialog.Buttons.OK) != DialogResult.OK)
                        {
                            AbortTest(Resources.Strings.AbortedByUserWhileNoiseDriftCassetteInstallation, TESTSTATUS.ABORTED);
                            break;
                        }

                        // After the user's confirmation the cassette is recorded as inserted
                        // without a second check.
                        SetInsertedCassette(useCassetteWithGreenInterface ? AvailableCassettes.DetectorTestCassetteGreenInterface : AvailableCassettes.DetectorTestCassetteRedInterface);
                        SetTestInformation(Resources.Strings.NoiseDriftUserConfirmedInstallationOfCorrectCassette);
                    }

                    // open the channel
                    if (!Instrument.OpenChannel(DetectorModule, "RDSIGMON"))
                        AbortTest(Resources.Strings.UnableOpenRawDataChannel, TESTSTATUS.FAILED);
                    else
                    {
                        // start monitor signal analog output A/B values
                        // Set to signal A and B  signal data goes through the Channel
                        // later we cannot have the raw data mode on and monitor the value (Diagonisitc Menu)
                        reply = Instrument.SendCommand(DetectorModule, "RAWD:SIGMON 0");
                        // Monitoring is switched off, its signal set replaced and its time set
                        // before it is switched on again.
                        reply = Instrument.SendCommand(DetectorModule, "RAWD:CSIGMON:SET 0,1,11");
                        reply = Instrument.SendCommand(DetectorModule, "RAWD:SIGMON:TIME 10");
                        reply = Instrument.SendCommand(DetectorModule, "RAWD:SIGMON 1");
                    }

                    // The limit is in minutes and the sequence wait in seconds, e.g. an upper
                    // limit of 20 gives 1200.
                    double initializeTimeoutInSeconds = Limits.GetLimitRange("InitializeTestTimeout").UPPERLIMIT * 60;

                    //READ PEAKWIDTH
                    reply = Instrument.SendCommand(DetectorModule, "PKWD?");
                    // The previous peak width is kept so the finish handler can restore it.
                    if (reply.IsAcceptedCommand)
                    {
                        _peakWidthBeforeTestExecution = Convert.ToInt32(reply.Reply);
                    }

                    // The detector is brought to ready before the new peak width and PREP are
                    // sent, and again after them.
                    WaitUntilReadyForStart(60000, false);

                    //Wait until detector is READY
                    //Then start with analysis here... do not have the detector wait indefinitely!

                    Instrument.SendCommand(DetectorModule, string.Format("PKWD {0};PREP", Values["DetectorPeakwidthNumber"].VALUEVAL));

                    WaitUntilReadyForStart(60000, false);

                    //Calculate Drift and Noise
                    reply = Instrument.SendCommand(DetectorModule, "COSY:DEL 2801");
                    // Deleting and recreating sequence 2801 avoids adding to an existing sequence.
                    reply = Instrument.SendCommand(DetectorModule, "COSY:NEW 2801");

                    // Both signals are added in order, followed by the start event, the timed wait
                    // and the stop event that signals a timeout.
                    reply = Instrument.SendCommand(DetectorModule, "cosy:iseq 2801," + _Signal1.GetCommandString());
                    reply = Instrument.SendCommand(DetectorModule, "cosy:iseq 2801," + _Signal2.GetCommandString());

                    reply = Instrument.SendCommand(DetectorModule, "cosy:evnt 2801," + _PreRunStartParamNo);

                    reply = Instrument.SendCommand(DetectorModule, "COSY:WAIT 2801," + ConvertDoubleToString(initializeTimeoutInSeconds));

                    reply = Instrument.SendCommand(DetectorModule, "cosy:evnt 2801," + _PreRunStopParamNo);

                    // Sent to the cassette module so temperature is shown during the raw-data
                    // analysis.
                    Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");  //Display temperature during RAWD analysis

                    List<LCEventData> eventOfTest = Instrument.GetStateMachineList(DetectorModule);
                    LCEventData readyState = Instrument.LookupStateMachine(DetectorModule, "Start");
                    // One more readiness wait right before the start command, this time by string
                    // code and up to 60 s.
                    if (readyState.Code != "00129")
                    {
                        Debug.WriteLine("Detector not ready for start...");
                        //Ensure that the detector is ready for start
                        Instrument.WaitForEvent(DetectorModule, 60000, true, "00129");

                    }

                    Debug.WriteLine("Detector start");
                    // Starting sequence 2801 leads to event 28011 and so to the next step; a
                    // rejected start aborts.
                    reply = Instrument.SendCommand(DetectorModule, "strs 2801");
                    if (!reply.IsAcceptedCommand)
                    {
                        AbortTest(reply.CodeDescriptionLocalized, TESTSTATUS.FAILED);
                    }
                    break;
                #endregion
                case (int)ProcedureSteps.WaitStableConditions:
                    #region Pre-Run

                    // The pre-run uses windows of 4 for both calculations.
                    InitializeASTMCalculators(4);

                    // The collection's two signals map to SIGNALS[0] and [1] in the signal
                    // handler, in this order.
                    _SigColDetectorNoiseDrift = TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.DetectorSignals);
                    _SigColDetectorNoiseDrift.X_LABEL = Resources.Strings.TimeInSeconds;
                    _SigColDetectorNoiseDrift.Y_LABEL = Resources.Strings.MAU;
                    _SigColDetectorNoiseDrift.AddSignal(Resources.Strings.DADSignal1, Color.Blue);
                    _SigColDetectorNoiseDrift.AddSignal(Resources.Strings.DADSignal2, Color.Green);

                    sig1Counter = 0;
                    sig2Counter = 0;
                    // Only in this step is evaluation enabled immediately, without waiting for a
                    // detector event.
                    _EvaluateSignal = true;
                    break;
                #endregion
                case (int)ProcedureSteps.NoiseDriftTempCheck:
                    #region Noise, Drift & Temperature

                    // The test time in minutes sets the calculator windows and, times 60, the
                    // sequence wait, e.g. 10 gives a 600 s wait.
                    InitializeASTMCalculators(ConvertStringToInteger(Values["TimeForNoiseDriftTest"].VALUEVAL));

                    double testTimeout = ConvertStringToDouble(Values["TimeForNoiseDriftTest"].VALUEVAL) * 60;

                    // The temperature curve is created only here, so EvaluateResults depends on
                    // this step having run.
                    _DetectorTemperature = TestResult.SIGNALS.Add(Resources.Strings.DetectorTemperature, Color.Red);
                    _DetectorTemperature.X_LABEL = Resources.Strings.TimeInSeconds;
                    _DetectorTemperature.Y_LABEL = Resources.Strings.TempInDegC;

                    reply = Instrument.SendCommand(DetectorModule, "COSY:DEL 2802");
                    reply = Instrument.SendCommand(DetectorModule, "COSY:NEW 2802");

                    reply = Instrument.SendCommand(DetectorModule, "cosy:iseq 2802," + _Signal1.GetCommandString());
                    reply = Instrument.SendCommand(DetectorModule, "cosy:iseq 2802," + _Signal2.GetCommandString());

                    // Sequence 2802 has the same shape as 2801; its parameters set and clear the
                    // evaluation and end-of-time flags.
                    reply = Instrument.SendCommand(DetectorModule, "cosy:evnt 2802," + _TestRunStartParamNo);

                    reply = Instrument.SendCommand(DetectorModule, "COSY:WAIT 2802," + ConvertDoubleToString(testTimeout));

                    reply = Instrument.SendCommand(DetectorModule, "cosy:evnt 2802," + _TestRunStopParamNo);

                    Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");  //Display temperature during RAWD analysis

                    reply = Instrument.SendCommand(DetectorModule, "strs 2802");
                    // Aborts on a rejected start or when the reply says an analysis is already
                    // running.
                    if (reply.CodeDescription.Contains("Analysis already in progress") || !reply.IsAcceptedCommand)
                    {
                        AbortTest(reply.CodeDescriptionLocalized, TESTSTATUS.FAILED);
                    }
                    break;
            }
            #endregion
        }

        /// <summary>
        /// Builds fresh calculators for both signals with equal noise and drift windows and
        /// subscribes this class to their results.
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

                // Window sizes are set after InitRun on each calculator.
                _ASTMSignalA.InitRun();
                _ASTMSignalA.NoiseDataWindowSize = windowSize;
                _ASTMSignalA.DriftDataWindowSize = windowSize;

                _ASTMSignalB.InitRun();
                _ASTMSignalB.NoiseDataWindowSize = windowSize;
                _ASTMSignalB.DriftDataWindowSize = windowSize;
            }
        }

        /// <summary>
        /// Called once per signal 2 drift result in the pre-run; after the discarded first call it
        /// needs all four flags true on five calls in a row, as the counter goes 0 to 4 and the
        /// fifth call triggers.
        /// </summary>
        private void StartTestIfReady()
        {
            if (_IsFirstEvaluation)
            {
                _IsFirstEvaluation = false;
            }
            else if (_NoiseAReadyToStart && _NoiseBReadyToStart && _DriftAReadyToStart && _DriftBReadyToStart && _StableValuesCounter >= 4)
            {
                // The detector must confirm the stop with "00129" within 15 s, otherwise the test
                // aborts and the step does not advance.
                if (CheckForTimeout(SendWaitEvent(DetectorModule, "STOP", 15000, "00129")))
                {
                    AbortTest(Resources.Strings.TimeoutWhileStoppingPrepareRun, TESTSTATUS.FAILED);
                    return;
                }

                // Evaluation is switched off before advancing so no pre-run data reaches the new
                // calculators.
                _EvaluateSignal = false;
                Procedure.PerformNextStep();
            }
            else if (_NoiseAReadyToStart && _NoiseBReadyToStart && _DriftAReadyToStart && _DriftBReadyToStart)
            {
                // All four passed but not yet often enough: the count grows toward 4.
                _StableValuesCounter++;
            }
            else
            {
                // A single failing value restarts the stability count.
                _StableValuesCounter = 0;
            }
        }

        /// <summary>
        /// Judges the test once all four result flags are true; until then each call returns
        /// without effect.
        /// </summary>
        private void EvaluateResults()
        {
            if (!TestAutomation.IsRunning)
                return;

            if (_NoiseAResultAvailable && _DriftAResultAvailable && _NoiseBResultAvailable && _DriftBResultAvailable)
            {
                // The temperature range is max minus min of every reference value from the test
                // step, e.g. 35.2 and 35.6 give 0.4 °C.
                double[] temperature = _DetectorTemperature.GetSignalDataY();
                double temperatureRange = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(temperature) - Agilent.LabDeviceToolkit.Analysis.Math.MinArray(temperature);
                // The range is stored as a named value with its pass state before the noise and
                // drift checks.
                bool temperatureStable = (Limits.GetLimitRange("MaxDADTempMinMaxDiff").CompareTo(temperatureRange) == 0);
                AddNamedValue(Resources.Strings.TemperatureRange, ConvertDoubleToString(temperatureRange), Resources.Strings.DegreeCelsius, temperatureStable,
                              "DADTempMinMaxDiff", Limits.GetLimitRange("MaxDADTempMinMaxDiff"));

                // The limits are checked in a fixed order: drift 1, noise 1, drift 2, noise 2 and
                // the temperature. The first failure aborts with its own message, and the later
                // noise and drift values are not marked.
                if (Limits.GetLimitRange("MaxDriftSig1").CompareTo(_ASTMSignalA.CurrentDrift) != 0)
                {
                    // Only the first failing value is marked invalid, and the test fails with that
                    // value's message.
                    _valueDrift1.SET_ISVALID = false;
                    AbortTest(Resources.Strings.DriftSig1NotOK, TESTSTATUS.FAILED);
                    return;
                }
                else if (Limits.GetLimitRange("MaxNoiseSig1").CompareTo(_ASTMSignalA.CurrentNoise) != 0)
                {
                    _valueNoise1.SET_ISVALID = false;
                    AbortTest(Resources.Strings.NoiseSig1NotOK, TESTSTATUS.FAILED);
                    return;
                }
                else if (Limits.GetLimitRange("MaxDriftSig2").CompareTo(_ASTMSignalB.CurrentDrift) != 0)
                {
                    _valueDrift2.SET_ISVALID = false;
                    AbortTest(Resources.Strings.DriftSig2NotOK, TESTSTATUS.FAILED);
                    return;
                }
                else if (Limits.GetLimitRange("MaxNoiseSig2").CompareTo(_ASTMSignalB.CurrentNoise) != 0)
                {
                    _valueNoise2.SET_ISVALID = false;
                    AbortTest(Resources.Strings.NoiseSig2NotOK, TESTSTATUS.FAILED);
                    return;
                }
                else if (!temperatureStable)
                {
                    AbortTest(Resources.Strings.DADTempMinMaxDiffNotOK, TESTSTATUS.FAILED);
                    return;
                }
                else
                {
                    // Every limit passed, so the test ends as passed.
                    SetTestInformation(Resources.Strings.NoiseDriftTempStabOK);

                    TestAutomation.Finish(TESTSTATUS.PASSED);
                }
            }
        }
    }
}
