/*
 * Runs a high-voltage supply current test as a three-step procedure carried out by
 * Procedure_NextStep. Initialize checks that the HV cassette is installed, creates the result
 * signals, fills and downloads cosy list 3901, can open an external multimeter, starts raw signal
 * monitoring and starts the analysis. During MonitorData, samples arrive asynchronously through
 * the signal and multimeter handlers while _MonitorSignal is set, and the analysis-finished event
 * from a G7150 module advances to EvaluateData. EvaluateData checks timing, mean current and
 * ripple, then leak current, and passes the test only if both checks succeed.
 */
using System;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Automation;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.Common;
using Agilent.LabDeviceToolkit.Windows.Forms;
using System.Diagnostics;
using System.Drawing;

namespace G7101A
{
    public class HVSupplyCurrent : G7101AFinalTestBaseClass
    {
        /// <summary>
        /// Constant for last ParamEvent Code of Cosyfile (of main part here 3999)
        /// </summary>
        const string _CosyFinishEVParam = "3999";

        /// <summary>
        /// Internal supply current from SignalID 1 of the module's raw signal monitor. It also
        /// supplies the indices used to window the leak current.
        /// </summary>
        private SIGNAL _privateData;
        /// <summary>
        /// Current derived from multimeter voltage readings. It is created only when MultimeterPort
        /// is configured, and in that case it is evaluated instead of _privateData.
        /// </summary>
        private SIGNAL _ExternalData;
        /// <summary>
        /// Leak current from SignalID 6. It is evaluated over the window of indices found on
        /// _privateData.
        /// </summary>
        private SIGNAL _LeakCurrent;
        /// <summary>
        /// Gate for both data handlers. It is set after signal monitoring is enabled in Initialize
        /// and cleared on the analysis-finished event, so samples outside that span are dropped.
        /// </summary>
        private bool _MonitorSignal;
        /// <summary>
        /// Turns a multimeter voltage into supply current. The reading is taken as the voltage
        /// across ProbeLowRes: multiplying by (High + Low) / Low gives the divider voltage, and
        /// dividing by the cassette-and-divider parallel resistance gives current. Example:
        /// CassetteResistance 100, ProbeHighRes 99 and ProbeLowRes 1 give 1 / (1/100 + 1/100) = 50
        /// and a factor of 100 / (1 * 50) = 2, so 0.5 V becomes 1, then 1,000,000 after the µA
        /// scaling in the handler.
        /// </summary>
        private double _MeasureFactor;

        /// <summary>
        /// These values are compared with Procedure.CurrentStepIndex, so their order must match the
        /// order of the procedure's steps.
        /// </summary>
        private enum ProcedureSteps
        {
            Initialize,
            MonitorData,
            EvaluateData,
        }

        /// <summary>
        /// Created by the first Initialize that finds MultimeterPort configured, and released in
        /// TestAutomation_Finished. While it is non-null, EvaluateData judges the external signal.
        /// </summary>
        private Multimeter _Multimeter = null;

        /// <summary>
        /// Subscribes to the finish, initializing, signal and event notifications once per
        /// instance. The step handler is attached later, from Automation_Initializing.
        /// </summary>
        public HVSupplyCurrent()
        {
            this.IsTest = true;
            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            Automation.Initializing += new EventHandler(Automation_Initializing);
            OnSignalData += new EventHandler<Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs>(HVSupplyCurrent_OnSignalData);
            OnEvent += new EventHandler<Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs>(HVSupplyCurrent_OnEvent);
        }

        void HVSupplyCurrent_OnEvent(object sender, Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs e)
        {
            Agilent.LabDeviceToolkit.IO.LCEventData ED = e.Data as Agilent.LabDeviceToolkit.IO.LCEventData;

            // Events are ignored unless a test is running, the procedure is in MonitorData and the
            // sender's module type starts with G7150. This means the finish code cannot advance
            // any other step.
            if (!TestAutomation.IsRunning) return;

            if (!(Procedure.CurrentStepIndex == (int)ProcedureSteps.MonitorData &&
                  ED.ModuleType.StartsWith("G7150")))
                    return;

            switch (ED.Code)
            {
                case "00111":       // ANALYSIS FINISHED
                    _MonitorSignal = false;

                    // Stops and closes the multimeter before evaluation. Clearing _MonitorSignal
                    // above already blocks any further appends.
                    if (_Multimeter != null)
                    {
                        _Multimeter.StopMeasurement();
                        _Multimeter.CloseChannel();
                    }

                    // Moves the procedure on to EvaluateData.
                    Procedure.PerformNextStep();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Attaches the step handler each time Automation raises Initializing.
        /// </summary>
        private void Automation_Initializing(object sender, EventArgs e)
        {
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        /// <summary>
        /// Intentionally empty: the work begins in the Initialize case of Procedure_NextStep.
        /// </summary>
        protected override void Start()
        { }

        private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            // Setting the field to null makes the next Initialize create and subscribe a new
            // instance. The RDSIGMON channel opened in Initialize is closed here whatever the
            // outcome.
            if (_Multimeter != null) {
                _Multimeter.CloseChannel();
                _Multimeter = null;
            }
            Instrument.CloseChannel(CEModule, "RDSIGMON");

            CalculateAndSetTestProgress(true);
        }

        private void Procedure_NextStep()
        {
            // Progress is updated on every step change; the final update, with true, comes from
            // TestAutomation_Finished.
            CalculateAndSetTestProgress(false);

            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.Initialize:
                    //Check if the correct actuation cassette is installed
                    if (!CheckRequiredCassette(AvailableCassettes.HVTestCassette))
                    {
                        // If the lifters cannot be unloaded, the step returns without aborting or
                        // advancing.
                        if (!UnloadAllLifters()) return;
                        if (ShowMessageBox(Resources.Strings.PleaseInsertHighVoltageCassette,
                                           UIMessageDialog.Icons.Information,
                                           UIMessageDialog.Buttons.OKCancel) != DialogResult.OK)
                        {
                            AbortTest(Resources.Strings.AbortedByUserInstallationHighVoltageCassette, TESTSTATUS.ABORTED);
                            break;
                        }

                        SetInsertedCassette(AvailableCassettes.HVTestCassette);
                        SetTestInformation(Resources.Strings.UserConfirmedInstallationOfCorrectCassette);
                    }

                    // Each run adds new signals to the test result, and the fields point to the
                    // new ones.
                    _LeakCurrent = null;
                    _LeakCurrent = TestResult.SIGNALS.Add(Resources.Strings.LeakCurrent, System.Drawing.Color.Red);
                    _LeakCurrent.Y_LABEL = Resources.Strings.CurrentInUA;
                    _LeakCurrent.X_LABEL = Resources.Strings.TimeInSeconds;

                    _privateData = null;
                    _privateData = TestResult.SIGNALS.Add(Resources.Strings.InternalCurrent, System.Drawing.Color.Red);
                    _privateData.Y_LABEL = Resources.Strings.CurrentInUA;
                    _privateData.X_LABEL = Resources.Strings.TimeInSeconds;

                    // The variables in cosy list 3901 are replaced before Download sends the list
                    // to the module. STRS 3901 later starts this same list.
                    SetVialInCosyList(3901, "$Inlet", _UsedVialsList["VialN"]);
                    SetVialInCosyList(3901, "$Outlet", _UsedVialsList["VialO"]);

                    //Get time for measurement and test current from XML and replace variables in .cos file
                    ReplaceVarInCosyList(3901, "$Current", Values["TestCurrent"].VALUEVAL);
                    ReplaceVarInCosyList(3901, "$Time", Values["TimeToTest"].VALUEVAL);

                    //Replace $Param No. in cosyfile with correct number
                    ReplaceVarInCosyList(3901, "$ParamNo", _CosyFinishEVParam);
                    Instrument.CosyLists[3901].Download(CEModule);

                    // This branch runs only when MultimeterPort exists in the test values.
                    // MultimeterType then selects the driver, and any other type aborts the test.
                    if (Values["MultimeterPort"] != null) {
                        if (_Multimeter == null) {
                            if (Values["MultimeterType"].VALUEVAL == "34410A") _Multimeter = new Multimeter34410A(Values["MultimeterPort"].VALUEVAL);
                            else if (Values["MultimeterType"].VALUEVAL == "34401A") _Multimeter = new Multimeter34401A(Values["MultimeterPort"].VALUEVAL);
                            else {
                                AbortTest("Invalid multimeter type specification in testset XML.", TESTSTATUS.ABORTED);
                                break;
                            }
                            // The handler is subscribed only when an instance is created, so
                            // repeated Initialize steps do not add it twice.
                            _Multimeter.DataReceivedEvent += new Multimeter.DateReceivedEventHandler(Multimeter_DataReceivedEvent);
                        }
                        _ExternalData = null;
                        _ExternalData = TestResult.SIGNALS.Add(Resources.Strings.ExternalCurrent, System.Drawing.Color.Red);
                        _ExternalData.Y_LABEL = Resources.Strings.CurrentInUA;
                        _ExternalData.X_LABEL = Resources.Strings.TimeInSeconds;
                        
                        double CassRes = ConvertStringToDouble(Values["CassetteResistance"].VALUEVAL);
                        double ProbeHRes = ConvertStringToDouble(Values["ProbeHighRes"].VALUEVAL);
                        double ProbeLRes = ConvertStringToDouble(Values["ProbeLowRes"].VALUEVAL);
                        // This is the parallel combination of the cassette and the probe divider,
                        // used in _MeasureFactor.
                        double InternResistance = 1 / ((1 / CassRes) + (1 / (ProbeHRes + ProbeLRes)));
                        _MeasureFactor = 1 * (ProbeHRes + ProbeLRes) / (ProbeLRes * InternResistance);
                        //Open serial port to multimeter (try until OK)
                        while (true)
                        {
                            // Retries until OpenChannel succeeds. Each failure asks the user, and
                            // Cancel aborts the test. For Multimeter34401A, the first argument
                            // sets the batch timer interval.
                            if (!_Multimeter.OpenChannel(2000, Values["MultimeterType"].VALUEVAL))
                            {
                              if (ShowMessageBox("Please make sure the multimeter is switched on and press OK!",
                                                    UIMessageDialog.Icons.Information,
                                                    UIMessageDialog.Buttons.OKCancel) == DialogResult.Cancel)
                               {
                                    SetTroubleShootingInfo(new string[] { "Check if Multimeter is connected and switched on" });
                                    AbortTest(Resources.Strings.FailedToOpenChannelToMultimeter, TESTSTATUS.ABORTED);
                                    return;
                               }
                            }
                            else
                            {
                                break;
                            }
                        }

                        // Standard SCPI commands: DC voltage, 100 samples per trigger, and one
                        // power-line cycle of integration per sample.
                        if (!_Multimeter.ConfigInstrument(new string[] { "CONF:VOLT:DC",
                            "Sample:COUNT 100",
                            "VOLT:NPLCYCLES 1"}))
                            {
                                SetTroubleShootingInfo(new string[] { "Check if Multimeter is connected and switched on" });
                                AbortTest(Resources.Strings.FailedToConfigureTheInstrument, TESTSTATUS.ABORTED);
                                break;
                            }

                        // For Multimeter34401A, 1000 is the batch timer interval in milliseconds,
                        // so DataReceivedEvent fires about once a second with the samples
                        // collected so far.
                        if (!_Multimeter.StartMeasurement(1000))
                            {
                                SetTroubleShootingInfo(new string[] { "Check if Multimeter is connected and switched on" });
                                AbortTest(Resources.Strings.FailedToStartMeasurement, TESTSTATUS.ABORTED);
                                break;
                            }
                    }
                    // Turns monitoring off, configures it, then turns it on again. The values 1
                    // and 6 in the SET command match the SignalIDs handled in
                    // HVSupplyCurrent_OnSignalData.
                    Instrument.OpenChannel(CEModule, "RDSIGMON");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                    Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 1,6");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");
                    // Set before the analysis starts, so the rising edge that EvaluateSignal
                    // searches for is captured.
                    _MonitorSignal = true;

                    Agilent.LabDeviceToolkit.IO.LCReplyData RD;
                    Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");
                    // If the module is not already in the state reporting code 00109, waits up to
                    // 100000 for that event. A timeout aborts the test.
                    Agilent.LabDeviceToolkit.IO.LCEventData EvD = Instrument.LookupStateMachine(CEModule, "Ready");
                    if (EvD.Code != "00109")
                    {
                        if (!WaitEvent(CEModule, 100000, new string[] { "00109" }))
                        {
                            AbortTest(Resources.Strings.FailedToStartAnalysis, TESTSTATUS.ABORTED);
                            break;
                        }
                    }
                    // A reply saying an analysis is already running, or a rejected command, aborts
                    // the test. Only on success does the procedure move to MonitorData to wait for
                    // the finish event.
                    RD = Instrument.SendCommand(CEModule, "STRS 3901");
                    if ((RD.CodeDescription.Contains("Analysis already in progress"))
                            || (RD.IsAcceptedCommand != true))
                    {
                        AbortTest(Resources.Strings.FailedToStartAnalysis, TESTSTATUS.ABORTED);
                    }
                    else { Procedure.PerformNextStep(); }
                    break;
                // Nothing to do here: data arrives through the handlers, and the G7150 finish
                // event advances the step.
                case (int)ProcedureSteps.MonitorData:
                    break;

                case (int)ProcedureSteps.EvaluateData:

                    // With a multimeter the external signal is judged; otherwise the internal one.
                    // Leak current always takes its window from _privateData. Because of &&, the
                    // leak check runs only if the current check passed. Each check calls AbortTest
                    // itself on failure, so no else branch is needed.
                    if (_Multimeter != null)
                    {
                        if (EvaluateSignal(_ExternalData) && EvaluateLeakCurrent(_LeakCurrent, _privateData))
                        {
                            //Test is PASSED
                            SetTestInformation(Resources.Strings.AllMonitoredValuesAreWithinTheLimits);
                            TestAutomation.Finish(TESTSTATUS.PASSED);
                        }
                    }
                    else
                    {
                        if (EvaluateSignal(_privateData) && EvaluateLeakCurrent(_LeakCurrent, _privateData))
                        {
                            //Test is PASSED
                            SetTestInformation(Resources.Strings.AllMonitoredValuesAreWithinTheLimits);
                            TestAutomation.Finish(TESTSTATUS.PASSED);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Runs on the multimeter's timer thread. The first batch sets the X step, converting the
        /// driver's interval from milliseconds to seconds. Each voltage is then converted to µA
        /// with _MeasureFactor and appended.
        /// </summary>
        private void Multimeter_DataReceivedEvent(object sender, Multimeter.DataReceivedEventArgs e) {

            if (!TestAutomation.IsRunning) return;
            if (!_MonitorSignal) return;
            
            // lock(this) is also taken by the signal handler, so appends from both sources are
            // serialised.
            lock (this)
            {
                //Set X_Step if necessary
                if (!_ExternalData.X_STEPSpecified)
                {
                    _ExternalData.SET_XSTEP(0, (e.Interval / 1000));
                }

                double[] DP = e.Data;
                for (int i = 0; i < DP.Length; i++)
                {
                    double NextDP = (double)DP[i];
                    _ExternalData.AddDataPointY(NextDP * _MeasureFactor * 1000000);
                }
            }
        }
        //Signal Event Handler
        private void HVSupplyCurrent_OnSignalData(object sender, Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs e)
        {
            if (!_MonitorSignal) return;

            if (!TestAutomation.IsRunning) return;

            Agilent.LabDeviceToolkit.IO.LCSignalData LCSig = e.Data as Agilent.LabDeviceToolkit.IO.LCSignalData;

            //invert the negative signal data, because SIGMON is to slow
            if (LCSig.Scale > 1) { LCSig.Scale = 1 / LCSig.Scale; }

            // Any Scale above 1 has already been replaced by its reciprocal before
            // ScaledDataPoints is read; for example, 1000 becomes 0.001. The inherited
            // _LockFinishTest is taken before lock(this).
            lock (_LockFinishTest)
            {
                // Only SignalIDs 1 and 6 are stored; all other IDs are dropped.
                switch (LCSig.SignalID)
                {
                    case 1:
                        lock (this)
                        {
                            //Set X_Step if necessary
                            if (!_privateData.X_STEPSpecified)
                            {
                                _privateData.SET_XSTEP(0, (LCSig.Interval / 1000));
                            }
                            _privateData.AddDataPointsY(LCSig.ScaledDataPoints);
                        }
                        break;
                    case 6:
                        lock (this)
                        {
                            //Set X_Step if necessary
                            if (!_LeakCurrent.X_STEPSpecified)
                            {
                                _LeakCurrent.SET_XSTEP(0, (LCSig.Interval / 1000));
                            }
                            _LeakCurrent.AddDataPointsY(LCSig.ScaledDataPoints);
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Finds the on-period of the current pulse using two thresholds: 10% of TestCurrent (low)
        /// and the lower limit of AllowedCurrentRange (high). The forward scan takes the first
        /// upward crossing of each threshold; the backward scan takes the last downward crossing.
        /// Rise and fall times are the gaps between the low and high crossings. Mean and ripple
        /// come from the high window, shrunk at each end by 10% of the signal length. Any failure
        /// calls AbortTest and returns false.
        /// </summary>
        private bool EvaluateSignal(SIGNAL SigToEvaluate)
        {
            //This method evaluates the data of the measured signal
            //and adds named values to the test result
            double TestCurrent = ConvertStringToDouble(Values["TestCurrent"].VALUEVAL);
            LIMITRANGE Range = Limits.GetLimitRange("AllowedCurrentRange");
            LIMITRANGE Stability = Limits.GetLimitRange("AllowedCurrentStability");
            double StartLimitLow = TestCurrent* 0.1;
            double StartLimitHigh = Range.LOWERLIMIT;

            double[] Data = SigToEvaluate.GetSignalDataY();

            int i;
            int StartIndexLow = -1;
            int StartIndexHigh = -1;
            int StopIndexLow = -1;
            int StopIndexHigh = -1;
            //consider 10% data end
            int SubtractMeanOff = (int)(Data.Length * 0.1);

            //find start position of rising edge
            for (i = 1; i < Data.GetLength(0); i++)
            {
                if (StartIndexLow == -1)
                {
                    if ((Data[i] >= StartLimitLow) && (Data[i - 1] < StartLimitLow))
                    {
                        StartIndexLow = i;
                    }
                }
                if (StartIndexHigh == -1)
                {
                    if ((Data[i] >= StartLimitHigh) && (Data[i - 1] < StartLimitHigh))
                    {
                        StartIndexHigh = i;
                    }
                }
            }

            //find stop position of falling edge
            for (i = Data.GetLength(0) - 1; i >= 1; i--)
            {
                // Because the scan runs backward, the first hit is the last falling crossing in
                // the signal.
                if (StopIndexLow == -1)
                {
                    if ((Data[i] < StartLimitLow) && (Data[i - 1] >= StartLimitLow))
                    {
                        StopIndexLow = i;
                    }
                }
                if (StopIndexHigh == -1)
                {
                    if ((Data[i] < StartLimitHigh) && (Data[i - 1] >= StartLimitHigh))
                    {
                        StopIndexHigh = i;
                    }
                }
            }
            Debug.WriteLine("StartIndexLow:" + StartIndexLow);
            Debug.WriteLine("StartIndexHigh:" + StartIndexHigh);
            Debug.WriteLine("StopIndexLow:" + StopIndexLow);
            Debug.WriteLine("StopIndexHigh:" + StopIndexHigh);

            //check if indexes are found, else abort process
            if ((StartIndexLow == -1) || (StartIndexHigh == -1) || (StopIndexLow == -1) || (StopIndexHigh == -1))
            {
                AbortTest(Resources.Strings.AtLeastOneIndexCouldNotBeFound, TESTSTATUS.ABORTED);
                return false;
            }

            // The span from the low start to the high stop must cover at least 80% of TimeToTest,
            // counted in samples. Example: TimeToTest 60 and X_STEP 0.5 need 60 / 0.5 * 0.8 = 96
            // samples.
            if ((StopIndexHigh - StartIndexLow) < (ConvertStringToDouble(Values["TimeToTest"].VALUEVAL) / SigToEvaluate.X_STEP * 0.8))
            {
                AbortTest(Resources.Strings.SignalRangeTooShort, TESTSTATUS.ABORTED);
                return false;
            }

            // Adding one X_STEP counts both end samples. Example: StartIndexLow 10, StartIndexHigh
            // 14 and X_STEP 0.5 give (14 - 10) * 0.5 + 0.5 = 2.5 seconds. The fall time uses the
            // stop indices in the same way.
            double CalculatedRiseTime = (StartIndexHigh - StartIndexLow) * SigToEvaluate.X_STEP + SigToEvaluate.X_STEP;
            double CalculatedFallTime = (StopIndexLow - StopIndexHigh) * SigToEvaluate.X_STEP + SigToEvaluate.X_STEP;
            // Throughout this method, CompareTo returning 0 is treated as inside the range. The
            // failing value is still recorded before the test fails.
            if(Limits.GetLimitRange("MaxSwitchOnTime").CompareTo(CalculatedRiseTime) != 0)
            {
                AddNamedValue(Resources.Strings.CalculatedRiseTime, ConvertDoubleToString(CalculatedRiseTime), Resources.Strings.Seconds, false);
                AbortTest(Resources.Strings.RiseTimeOutOfLimit, TESTSTATUS.FAILED);
                return false;
            }

            AddNamedValue(Resources.Strings.CalculatedRiseTime, ConvertDoubleToString(CalculatedRiseTime), Resources.Strings.Seconds, true);
            if (Limits.GetLimitRange("MaxSwitchOffTime").CompareTo(CalculatedFallTime) != 0)
            {
                AddNamedValue(Resources.Strings.CalculatedFallTime, ConvertDoubleToString(CalculatedFallTime), Resources.Strings.Seconds, false);
                AbortTest(Resources.Strings.FallTimeOutOfLimit, TESTSTATUS.FAILED);
                return false;
            }
            AddNamedValue(Resources.Strings.CalculatedFallTime, ConvertDoubleToString(CalculatedFallTime), Resources.Strings.Seconds, true);

            // The window runs from StartIndexHigh + offset to StopIndexHigh - offset, so only the
            // settled part of the pulse feeds max, min and mean.
            double[] CurToEvalSub = SubArray(Data, StartIndexHigh + SubtractMeanOff, StopIndexHigh - SubtractMeanOff);
            double CurToEvalSubMax = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(CurToEvalSub);
            double CurToEvalSubMin = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(CurToEvalSub);
            double CurToEvalSubMean = Agilent.LabDeviceToolkit.Analysis.Math.Mean(CurToEvalSub);

            // Mean is checked against AllowedCurrentRange, and ripple (the peak-to-peak spread,
            // max - min) against AllowedCurrentStability. Both results are recorded before the
            // combined decision.
            bool MeanValueSuccess = false;
            bool RippleStabilitySuccess = false;

            //mean current comparision
            if (Range.CompareTo(CurToEvalSubMean) == 0)
            {
                MeanValueSuccess = true;
            }

            //current stability comparison
            if (Stability.CompareTo(Math.Abs(CurToEvalSubMax - CurToEvalSubMin)) == 0)
            {
                RippleStabilitySuccess = true;
            }

            //add named values to result
            AddNamedValue(Resources.Strings.MeasuredMeanCurrent, ConvertDoubleToString(CurToEvalSubMean), Resources.Strings.CurrentInUA, MeanValueSuccess
                , "HVCurrentMeanVal", Limits.GetLimitRange("AllowedCurrentRange"));

            AddNamedValue(Resources.Strings.MeasuredCurrentStability, ConvertDoubleToString(Math.Abs(CurToEvalSubMax - CurToEvalSubMin)),
                 Resources.Strings.CurrentInUA, RippleStabilitySuccess, "HVCurrentStabilityVal", Limits.GetLimitRange("AllowedCurrentStability"));

            if (MeanValueSuccess && RippleStabilitySuccess)
            {
                SetTestInformation(Resources.Strings.CurrentInLimits);
                return true;
            }
            else
            {
                AbortTest(Resources.Strings.CurrentOutOfLimits, TESTSTATUS.FAILED);
                return false;
            }

        }

        /// <summary>
        /// Finds the on-period on SigToGetInterval using a threshold of 30% of the
        /// AllowedCurrentRange lower limit, and narrows it by 2.5% of the signal length at each
        /// end. Those indices are applied to LeakCurrToEval, so the two signals must share start
        /// and sample spacing. The minimum and maximum leak current must both be inside
        /// MaxLeakCurrent.
        /// </summary>
        private bool EvaluateLeakCurrent(SIGNAL LeakCurrToEval, SIGNAL SigToGetInterval)
        {
            int i;
            int StartIndexHigh = -1;
            int StopIndexHigh = -1;

            double StartLimitHigh = 0.3 * Limits.GetLimitRange("AllowedCurrentRange").LOWERLIMIT;

            double[] Data = SigToGetInterval.GetSignalDataY();

            int SubtractMeanOff = (int)(Data.GetLength(0) * 0.025);

            //find start position of rising edge
            for (i = 1; i < Data.GetLength(0); i++)
            {
                if (StartIndexHigh == -1)
                {
                    // Both comparisons are strict, so a sample exactly at the threshold is not a
                    // crossing, unlike the >= test in EvaluateSignal.
                    if ((Data[i] > StartLimitHigh) && (Data[i - 1] < StartLimitHigh))
                    {
                        // The offset is applied when the crossing is found. Example: 400 samples
                        // give an offset of 10, so a crossing at index 50 gives a start of 60; the
                        // stop is pulled inward in the same way.
                        StartIndexHigh = i + SubtractMeanOff;
                    }
                }
            }

            //find stop position of falling edge
            for (i = Data.GetLength(0) - 1; i >= 1; i--)
            {
                if (StopIndexHigh == -1)
                {
                    if ((Data[i] < StartLimitHigh) && (Data[i - 1] > StartLimitHigh))
                    {
                        StopIndexHigh = i - SubtractMeanOff;
                    }
                }
            }

            Debug.WriteLine("StartIndexHigh:" + StartIndexHigh);
            Debug.WriteLine("StopIndexHigh:" + StopIndexHigh);

            //check if indexes are found, else abort process
            if ((StartIndexHigh == -1) || (StopIndexHigh == -1))
            {
                AbortTest(Resources.Strings.AtLeastOneIndexCouldNotBeFound, TESTSTATUS.ABORTED);
                return false;
            }

            // A pulse shorter than twice the offset leaves the start at or after the stop, and the
            // test aborts.
            if (StartIndexHigh >= StopIndexHigh)
            {
                AbortTest(Resources.Strings.LimitStartGreaterStopIndex, TESTSTATUS.ABORTED);
                return false;
            }

            double CurrToEvalMax = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(SubArray(LeakCurrToEval.GetSignalDataY(),
                                                                         StartIndexHigh, StopIndexHigh));
            double CurrToEvalMin = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(SubArray(LeakCurrToEval.GetSignalDataY(),
                                                         StartIndexHigh, StopIndexHigh));
            LIMITRANGE MaxLeakCurrRange = Limits.GetLimitRange("MaxLeakCurrent");

            double MaxArcCurr = ConvertStringToDouble(Values["ArcingThreshold"].VALUEVAL);

            bool CalculatedLeakCurrentMinSuccess = false;
            bool CalculatedLeakCurrentMaxSuccess = false;
            if (MaxLeakCurrRange.CompareTo(CurrToEvalMin) == 0)
            {
                CalculatedLeakCurrentMinSuccess = true;
            }
            if (MaxLeakCurrRange.CompareTo(CurrToEvalMax) == 0)
            {
                CalculatedLeakCurrentMaxSuccess = true;
            }

            AddNamedValue(Resources.Strings.MeasuredMaximumLeakCurrent, ConvertDoubleToString(CurrToEvalMax),
                "uA", CalculatedLeakCurrentMaxSuccess, "HVSupCurrMaxLeak", Limits.GetLimitRange("MaxLeakCurrent"));

            AddNamedValue(Resources.Strings.MeasuredMinimumLeakCurrent, ConvertDoubleToString(CurrToEvalMin),
                "uA", CalculatedLeakCurrentMinSuccess, "HVSupCurrMinLeak", Limits.GetLimitRange("MaxLeakCurrent"));

            if (CalculatedLeakCurrentMaxSuccess && CalculatedLeakCurrentMinSuccess)
            {
                SetTestInformation(Resources.Strings.LeakCurrentIsWithinTheLimit);
                return true;
            }
            else
            {
                // Arcing is judged by magnitude, so large negative excursions also count as
                // arcing.
                if ((Math.Abs(CurrToEvalMin) > MaxArcCurr) || (Math.Abs(CurrToEvalMax) > MaxArcCurr))
                {
                    AbortTest(Resources.Strings.ArcingDetected, TESTSTATUS.FAILED);
                    return false;
                }
                else
                {
                    AbortTest(Resources.Strings.LeakCurrentIsOutOfLimit, TESTSTATUS.FAILED);
                    return false;
                }
            }
        }
    }
}
