/*
 * Drives a repeated-injection test: the instrument is prepared once, and then two analyses are
 * run, each recording the detector signal into its own trace. The constructor subscribes to
 * automation, event and signal callbacks. Automation_Initializing hooks Procedure_NextStep, which
 * runs for each procedure step. The Initialize step sets up raw-data monitoring, fills in and runs
 * the preparation command lists, then advances itself. Each analysis step only sends STRT, and
 * event code 300 and ES 00111 messages from the CE module drive signal capture and advancing. The
 * flags _EvaluateSignal, _MoniStartRecordReceived and _RecordCounter are shared between the event
 * and signal handlers and are reset at each phase change.
 */
using System;
using System.Threading;

using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.Analysis;
using System.Drawing;

namespace G7101A
{
    /// <summary>
    /// Derived test class
    /// 
    /// </summary>
    public class ReproPreInjection : G7101AFinalTestBaseClass
    {
        #region Const

        // Injector
        private const string _PrepCEStartedEVParam = "3101";
        /// <summary>
        /// Event parameters written into the command lists with ReplaceVarInCosyList; the module
        /// echoes them in EV 300 events, which are then matched in the switch of
        /// ReproPreInjection_OnEvent or waited for in the Initialize step.
        /// </summary>
        private const string _PrepCEFinishedEVParam = "3199";
        private const string _PrepDADStartedEVParam = "3102";
        private const string _PrepDADFinishedEVParam = "3198";

        private const string _PrecondStartedEVParam = "201";
        private const string _PrecondFinishedEVParam = "299";

        private const string _InjectStartedEVParam = "301";
        private const string _InjectFinishedEVParam = "399";

        private const string _PostcondStartedEVParam = "401";
        private const string _PostcondFinishedEVParam = "499";

        #endregion
        #region Declares

        /// <summary>
        /// Values match Procedure.CurrentStepIndex, so Analysis_0 (1) and Analysis_1 (2) map to
        /// signal indexes 0 and 1 through CurrentStepIndex - 1.
        /// </summary>
        private enum ProcedureSteps
        { Initialize, Analysis_0, Analysis_1  }
        /// <summary>
        /// Started when an analysis is started and stopped on ES 00111 or when the test finishes;
        /// if it elapses, the test is aborted.
        /// </summary>
        private System.Timers.Timer _TimeOutTimer;
        private SIGNALCOLLECTION _SigColInjRep;

        /// <summary>
        /// True only between the injection-finished and postconditioning-started events; signal
        /// records outside that window are ignored.
        /// </summary>
        private bool _EvaluateSignal;
        private bool _MoniStartRecordReceived;
        /// <summary>
        /// Reset to -1 at each phase change; the signal handler uses it to skip the first data
        /// records after a MoniStart record.
        /// </summary>
        private int _RecordCounter;

        #endregion

        #region Constructor

        public ReproPreInjection()
        {
            // In derivered classes:
            // Set Is Test Automation flag = true
            IsTest = true;
            // Subscribed here and not in Automation_Initializing, so cleanup runs on every finish,
            // including after aborts.
            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            Automation.Initializing += new EventHandler(Automation_Initializing);

            OnEvent += new EventHandler<ComponentDataEventArgs>(ReproPreInjection_OnEvent);
            OnSignalData += new EventHandler<ComponentDataEventArgs>(ReproPreInjection_OnSignalData);

            _TimeOutTimer = new System.Timers.Timer();
            _TimeOutTimer.Elapsed += new System.Timers.ElapsedEventHandler(_TimeOutTimer_Elapsed);
        }        

        #endregion

        #region Methods

        /// <summary>
        /// Procedure_NextStep is attached here and not in the constructor, so it is bound to the
        /// Procedure that exists at initialization time.
        /// </summary>
        private void Automation_Initializing(object sender, EventArgs e)
        {
            // Attach the Procedure_NextStep event handler to be called automatic in every next step
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        /// <summary>
        /// Turns cassette temperature control on at 20 before any procedure step runs;
        /// StartAnalysis sends the enable-analysis command again before each run.
        /// </summary>
        protected override void Start()
        {
            StartTestProgressTimer();

            Instrument.SendCommand(CEModule, "CassetteTemperatureControl 1");
            Instrument.SendCommand(CEModule, "CassetteTemperature 20");
            Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");

        }  
        
        /// <summary>
        /// Stops the timeout first so it cannot abort a test that has already finished, then aborts
        /// any run, stops both preparation lists and removes the detector's raw-data monitor and
        /// channel.
        /// </summary>
        void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {            
            _TimeOutTimer.Stop();
            // Stop the cosy lists and remove the raw data monitoring
            Instrument.SendCommand(CEModule, "ABRT");
            Instrument.SendCommand(CEModule, "COSY:STOP 3101");
            Instrument.SendCommand(DetectorModule, "Cosy:stop 3102");

            Instrument.SendCommand(DetectorModule, "RAWD:SIGMON 0");
            Instrument.SendCommand(DetectorModule, "RAWD:CSIGMON:REM");
            Instrument.CloseChannel(DetectorModule, "RDSIGMON");

            CalculateAndSetTestProgress(true);
        }

        /// <summary>
        /// Handles events only while automation runs; the EV 300 branch tracks the phases of each
        /// analysis, and the ES branch advances the procedure.
        /// </summary>
        void ReproPreInjection_OnEvent(object sender, ComponentDataEventArgs e)
        {
            LCEventData EventData = e.Data as LCEventData;

            if (!TestAutomation.IsRunning)
            {
                return;
            }
            
            #region EV-Code=300
            if (EventData.EventType.ToUpper() == "EV" && EventData.CodeNumber == 300)  
            {
                switch (EventData.Param)
                {
                    case _PrecondStartedEVParam:
                        SetTestInformation(Procedure.CurrentStep.STEPNAME + ": Preconditioning started");
                        break;
                    case _PrecondFinishedEVParam:
                        SetTestInformation(Procedure.CurrentStep.STEPNAME + ": Preconditioning finished");
                        break;
                    // here the sample is injected.
                    case _InjectStartedEVParam:
                        SetTestInformation(Procedure.CurrentStep.STEPNAME + ": Injection started");
                        break;
                    // Injection is finished, Analysis SW can be started
                    case _InjectFinishedEVParam:
                        SetTestInformation(Procedure.CurrentStep.STEPNAME + ": Injection finished.");
                        SetTestInformation(Procedure.CurrentStep.STEPNAME + ": Analysis started.");
                        // Creates the trace for the current analysis before _EvaluateSignal lets
                        // any data arrive, because AddDataToSignal indexes SIGNALS by the same
                        // number.
                        CreateSignal(Procedure.CurrentStepIndex - 1);
                        // Capture starts only after the next MoniStart record, and the counter
                        // restarts for that run.
                        _MoniStartRecordReceived = false;
                        _RecordCounter = -1;
                        _EvaluateSignal = true;
                        break;
                    case _PostcondStartedEVParam:
                        SetTestInformation(Procedure.CurrentStep.STEPNAME + ": Analysis finished.");
                        SetTestInformation(Procedure.CurrentStep.STEPNAME + ": Postconditioning started");
                        // Stops capture at postconditioning, so postconditioning data never enters
                        // the trace.
                        _EvaluateSignal = false;
                        _MoniStartRecordReceived = false;
                        _RecordCounter = -1;
                        break;
                    case _PostcondFinishedEVParam:
                        SetTestInformation(Procedure.CurrentStep.STEPNAME + ": Postconditioning finished");
                        break;
                }

            }
            #endregion
            #region ES-Code=00111
            // An ES 00111 event from the CE module ends an analysis; the index > 0 check keeps it
            // from advancing during Initialize, which advances itself.
            if (EventData.EventType.ToUpper() == "ES" && EventData.Code == "00111"
                && (EventData as LCLabDeviceData).ModuleType == CEModule.ModuleType && Procedure.CurrentStepIndex > 0)
            {
                // Processing next step
                _TimeOutTimer.Stop();
                // The timeout is stopped first so the next StartAnalysis starts it fresh; after
                // Analysis_1 the step switch has no further case.
                Procedure.PerformNextStep();
            }
            #endregion
            
        }
        /// <summary>
        /// OnSignalData Event - Eventhandler for SIGNALdata
        /// </summary>
        /// <param name="sender">The sender, are used for status information</param>
        /// <param name="e"></param>
        void ReproPreInjection_OnSignalData(object sender, ComponentDataEventArgs e)
        {
            // Signal records pass only while automation runs and _EvaluateSignal is set; a
            // MoniStart record then arms capture of the following Data records.
            LCSignalData SignalData = e.Data as LCSignalData;

            if (!TestAutomation.IsRunning)
            {
                return;
            }
            if (!_EvaluateSignal)
            {
                return;
            }

            // Held while the trace is appended, so this handler does not interleave with other
            // code that takes the same lock.
            lock (_LockFinishTest)
            {
                
                if (SignalData.RecordType == LCSignalDataBase.RecordTypes.MoniStart)
                {
                    _MoniStartRecordReceived = true;
                }
                else if (SignalData.RecordType == LCSignalDataBase.RecordTypes.Data
                    && _MoniStartRecordReceived)
                {
                    // Post-increment compares the old value: starting at -1, the values -1 through
                    // 5 fail, so the first 7 Data records after MoniStart are skipped and the 8th
                    // (old value 6) is the first one used.
                    if (_RecordCounter++ > 5)
                    {
                        // Only use wavelength 0 to create data
                        // Be carefull with convertion factors!! (Scale factors are always zero, use fixed factors)
                        if (SignalData.SignalID == 0 && SignalData.ModuleType == DetectorModule.ModuleType)
                        {
                            // The record's own scale is replaced by the fixed factor whenever it
                            // differs, so ScaledDataPoints are computed with that factor.
                            if (SignalData.Scale != 4.76837158203125E-4)
                            {
                                SignalData.Scale = 4.76837158203125E-4;
                            }
                            // Uses the same index as CreateSignal: step 1 appends to signal 0,
                            // step 2 to signal 1.
                            AddDataToSignal(Procedure.CurrentStepIndex - 1, SignalData);
                        }
                    }                 
                }  
            }
        }  
        
        void _TimeOutTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a timer thread; the interval comes from TestTimeOut set in the Initialize
            // step.
            AbortTest(Resources.Strings.TimeoutOccuredDuringTestRun, TESTSTATUS.ERROR);
        }

        /// <summary>
        /// The timer starts before STRT, so the timeout covers the whole run until ES 00111 stops
        /// it.
        /// </summary>
        private void StartAnalysis()
        {
            _TimeOutTimer.Start();
            Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");

            LCReplyData LCReply = Instrument.SendCommand(CEModule, "STRT");
            // A reply saying an analysis is already running is treated as a failure even if
            // accepted, as is any reply that was not accepted.
            if (LCReply.CodeDescription.Contains("Analysis already in progress") || !LCReply.IsAcceptedCommand)
            {
                // Returns an acknowledge code but nothing is done
                AbortTest(LCReply.CodeDescriptionLocalized, TESTSTATUS.ERROR);
            }            
        }

        /// <summary>
        /// Valid numbers are 0 to 13, one per entry in the color table; for example, 1 creates
        /// "Analysis 2" in orange.
        /// </summary>
        private void CreateSignal(int SigNoToCreate)
        {
            if (SigNoToCreate > 13)
            {
                throw new Exception("A color definition for the Signal-No " + SigNoToCreate + " does not exist.");
            }
            Color[] SignalColors = new Color[14] 
                    {
                        Color.Red, 
                        Color.Orange, 
                        Color.Yellow, 
                        Color.Green, 
                        Color.Blue, 
                        Color.Violet, 
                        Color.Brown, 
                        Color.Black, 
                        Color.Cyan, 
                        Color.Magenta, 
                        Color.LimeGreen, 
                        Color.Navy, 
                        Color.Gray, 
                        Color.WhiteSmoke 
                    };

            // Only the first time create Test-Signal for signature
            if (_SigColInjRep == null)
            {
                // The collection is created once per test, because Initialize sets the field to
                // null, so both analyses become traces in the same collection.
                _SigColInjRep = TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.DetectorSignals);
                _SigColInjRep.X_LABEL = Resources.Strings.TimeInSeconds;
                _SigColInjRep.Y_LABEL = Resources.Strings.MAU;
            }
            _SigColInjRep.AddSignal("Analysis " + (SigNoToCreate + 1), SignalColors[SigNoToCreate]);            
        }

        /// <summary>
        /// Records with a zero interval are dropped; otherwise the X step is set once from the
        /// first usable record's interval divided by 1000, and later records only append Y points.
        /// </summary>
        private void AddDataToSignal(int SigNoToAdd, LCSignalData Data)
        {
            if (Data.Interval == 0)
                return;
            if (!_SigColInjRep.SIGNALS[SigNoToAdd].X_STEPSpecified)
            {
                _SigColInjRep.SIGNALS[SigNoToAdd].SET_XSTEP(0, Data.Interval / 1000);
            }
            _SigColInjRep.SIGNALS[SigNoToAdd].AddDataPointsY(Data.ScaledDataPoints);
        }

        /// <summary>
        /// Called for every step; the Initialize case advances itself when preparation succeeds,
        /// and each analysis case waits for ES 00111 in the event handler to advance.
        /// </summary>
        void Procedure_NextStep()
        {
            LCReplyData LCReply;
            switch (Procedure.CurrentStepIndex)
            {
                #region Initialize
                case (int)ProcedureSteps.Initialize: 
                    // clear result memory for new results
                    _SigColInjRep = null;

                    // Monitoring on the CE module is switched off and its channel closed; the same
                    // flags are reset so that no stale capture state carries into the first
                    // analysis.
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                    Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");
                    Instrument.CloseChannel(CEModule, "RDSIGMON");
                    _EvaluateSignal = false;
                    _MoniStartRecordReceived = false;
                    _RecordCounter = -1;

                    // Settings are multiplied by 60000, so a value of 2 gives 120000 ms.
                    _TimeOutTimer.Interval = 60000 * ConvertStringToDouble(Values["TestTimeOut"].VALUEVAL);
                    
                    double lPrepareTimeout = 60000 * ConvertStringToDouble(Values["PrepareTimeOut"].VALUEVAL);

                    // Sets up monitoring of detector signal 0 in 10-second windows through the
                    // RDSIGMON channel; if the channel cannot be opened, the test is aborted.
                    if (Instrument.OpenChannel(DetectorModule, "RDSIGMON"))
                    {
                        // Configure monitoring for 10 sec
                        LCReply = Instrument.SendCommand(DetectorModule, "RAWD:SIGMON 0");
                        LCReply = Instrument.SendCommand(DetectorModule, "RAWD:CSIGMON:SET 0");
                        LCReply = Instrument.SendCommand(DetectorModule, "RAWD:SIGMON:TIME 10");
                        LCReply = Instrument.SendCommand(DetectorModule, "RAWD:SIGMON 1");
                    }
                    else
                    {
                        AbortTest(Resources.Strings.UnableOpenRawDataChannel, TESTSTATUS.ERROR);
                    }


                    // List 3101 prepares the CE module and list 3102 the detector; their finish
                    // parameters 3199 and 3198 are the events waited for below.
                    ReplaceVarInCosyList(3101, 3, "$ParamNo", _PrepCEStartedEVParam);
                    SetVialInCosyList(3101, 9, "$Inlet", _UsedVialsList["VialB"]);
                    SetVialInCosyList(3101, 10, "$Outlet", _UsedVialsList["VialC"]);
                    ReplaceVarInCosyList(3101, 15, "$ParamNo", _PrepCEFinishedEVParam);

                    ReplaceVarInCosyList(3102, 3, "$ParamNo", _PrepDADStartedEVParam);
                    ReplaceVarInCosyList(3102, 7, "$ParamNo", _PrepDADFinishedEVParam);
                    
                    // List 200 preconditions, 300 injects and 400 postconditions; their parameters
                    // produce the EV 300 events handled in ReproPreInjection_OnEvent.
                    ReplaceVarInCosyList(200, 3, "$ParamNo", _PrecondStartedEVParam);
                    SetVialInCosyList(200, 4, "$Inlet", _UsedVialsList["VialB"]);
                    SetVialInCosyList(200, 4, "$Outlet", _UsedVialsList["VialA"]);
                    ReplaceVarInCosyList(200, 5, "$ParamNo", _PrecondFinishedEVParam);

                    ReplaceVarInCosyList(300, 3, "$ParamNo", _InjectStartedEVParam);
                    SetVialInCosyList(300, 4, "$Inlet", _UsedVialsList["VialE"]);
                    SetVialInCosyList(300, 4, "$Outlet", _UsedVialsList["VialC"]);
                    SetVialInCosyList(300, 5, "$Inlet", _UsedVialsList["VialB"]);
                    SetVialInCosyList(300, 5, "$Outlet", _UsedVialsList["VialC"]);
                    ReplaceVarInCosyList(300, 6, "$ParamNo", _InjectFinishedEVParam);
                    
                    ReplaceVarInCosyList(400, 3, "$ParamNo", _PostcondStartedEVParam);
                    ReplaceVarInCosyList(400, 5, "$ParamNo", _PostcondFinishedEVParam);

                    Instrument.CosyLists[3101L].Download(CEModule);
                    LCReply = SendWaitEvent(CEModule, "COSY:STRT 3101", (int)lPrepareTimeout, new string[] { "00300,3199" });
                    // On timeout the list is stopped before aborting, and break skips the
                    // remaining downloads and the step advance.
                    if (CheckForTimeout(LCReply))
                    {
                        Instrument.SendCommand(CEModule, "Cosy:stop 3101");
                        AbortTest(Resources.Strings.TimeoutOccuredWhilePreparingInstrument, TESTSTATUS.ERROR);
                        break;
                    }
                    // Check that the command has been accepted
                    if (!LCReply.IsAcceptedCommand)
                    {
                        AbortTest(LCReply.CodeDescriptionLocalized, TESTSTATUS.ERROR);
                        break;
                    }

                    Instrument.CosyLists[3102L].Download(DetectorModule);
                    LCReply = SendWaitEvent(DetectorModule, "COSY:STRT 3102", (int)lPrepareTimeout, new string[] { "00300,3198" });
                    if (CheckForTimeout(LCReply))
                    {
                        Instrument.SendCommand(DetectorModule, "Cosy:stop 3102");
                        AbortTest(Resources.Strings.TimeoutOccuredWhilePreparingDetector, TESTSTATUS.ERROR);
                        break;
                    }
                    // Check that the command has been accepted
                    if (!LCReply.IsAcceptedCommand)
                    {
                        AbortTest(LCReply.CodeDescriptionLocalized, TESTSTATUS.ERROR);
                        break;
                    }

                    // Lists 200, 300 and 400 are only downloaded here.
                    Instrument.CosyLists[200].Download(CEModule);

                    Instrument.CosyLists[300].Download(CEModule);
                    
                    Instrument.CosyLists[400].Download(CEModule);
                   
                    SetTestInformation(Resources.Strings.InstrumentPreparationCompleted);
                    // Moves on to Analysis_0, which re-enters this method.
                    Procedure.PerformNextStep();
                    break;
                #endregion

                #region Analysis_0 / Analysis_1
                // ReproPreInjection_0
                case (int)ProcedureSteps.Analysis_0:
                    // Both analysis steps start a run the same way; which trace receives the data
                    // depends only on CurrentStepIndex.
                    StartAnalysis();
                    break;
               // ReproPreInjection_1
                case (int)ProcedureSteps.Analysis_1:
                    StartAnalysis();
                    break;
                #endregion

                // Any other step index does nothing, so after the last analysis no further
                // procedure action is taken here.
                default:
                    break;
            }
        }

        #endregion
    }
}
