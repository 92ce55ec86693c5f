/*
 * Runs a three-step test of a high-voltage supply: it prepares and starts cosy list 4101 on the CE
 * module, records power and leak current while the run lasts, and then checks the recorded curves
 * against limits. Procedure_NextStep drives the steps, and HVSupplyPower_OnEvent ends monitoring
 * on event 00111 and advances to evaluation. While _MonitorSignal is set, instrument signal 2
 * fills the internal power trace and signal 6 fills the leak current trace. An optional multimeter
 * fills an external power trace. EvaluateSignal judges the power trace. Only if it passes does
 * EvaluateLeakCurrent run, using the internal power trace to pick the window in which leak current
 * is read.
 */
using System;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Windows.Forms;
using Agilent.LabDeviceToolkit.Analysis;
using System.Diagnostics;
using System.Drawing;
using G7101A.Resources;
using Math = Agilent.LabDeviceToolkit.Analysis.Math;

namespace G7101A
{
    /// <summary>
    /// Procedure class which checks the power and the leak current of the high voltage supply.
    /// </summary>
    public class HVSupplyPower : G7101AFinalTestBaseClass
    {
        #region Class fields

        /// <summary>
        /// Substituted for $ParamNo in cosy list 4101 during the Initialize step.
        /// </summary>
        const string _CosyFinishEVParam = "4199";

        /// <summary>
        /// Traces created fresh in each Initialize step: internal power from instrument signal 2,
        /// multimeter-derived power, and leak current from signal 6.
        /// </summary>
        SIGNAL _privateData;
        SIGNAL _ExternalData;
        SIGNAL _LeakCurrent;
        /// <summary>
        /// Gate for both data handlers. It is set just before the analysis is started and cleared
        /// when event 00111 arrives, so samples outside that span are dropped.
        /// </summary>
        bool _MonitorSignal;
        /// <summary>
        /// Turns a multimeter reading into the voltage term of the power value. It is computed in
        /// Initialize and applied in Multimeter_DataReceivedEvent.
        /// </summary>
        double _MeasureFactor;
        /// <summary>
        /// Stays null when no MultimeterPort value is configured, and that null makes EvaluateData
        /// judge the internal power trace instead.
        /// </summary>
        Multimeter _Multimeter = null;

        #endregion


        #region Procedure Steps

        /// <summary>
        /// Member order must match Procedure.CurrentStepIndex, because HVSupplyPower_OnEvent
        /// compares the index with the literal 1, which is MonitorData.
        /// </summary>
        enum ProcedureSteps
        {
            Initialize,
            MonitorData,
            EvaluateData
        }

        #endregion


        #region Constructor

        public HVSupplyPower()
        {
            this.IsTest = true;
            this.TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(this.TestAutomation_Finished);
            this.Automation.Initializing += new EventHandler(this.Automation_Initializing);
            // Signal and event handlers run alongside the step handler, so each checks
            // TestAutomation.IsRunning, and the data handlers also check _MonitorSignal, before
            // touching the traces.
            this.OnSignalData += new EventHandler<ComponentDataEventArgs>(this.HVSupplyPower_OnSignalData);
            this.OnEvent +=new EventHandler<ComponentDataEventArgs>(HVSupplyPower_OnEvent);
        }

        /// <summary>
        /// Event handler for OnEvent event which is raised on a new event from the HPLC instrument
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void HVSupplyPower_OnEvent(object sender, ComponentDataEventArgs e)
        {
            LCEventData LCEvent = e.Data as LCEventData;

            if (!this.TestAutomation.IsRunning)
                return;
            // Only events from a module type starting with G7150 during MonitorData count; any
            // other step or event code is ignored.
            if ((this.Procedure.CurrentStepIndex == 1)
                    && (LCEvent.ModuleType.StartsWith("G7150")))
            {
                switch (LCEvent.Code)
                {
                    case "00111": // STMAX reached
                        {
                            // Monitoring is cleared first so that no further samples reach the
                            // traces while they are evaluated.
                            _MonitorSignal = false;
                            if(_Multimeter != null)
                            {
                                _Multimeter.StopMeasurement();
                                _Multimeter.CloseChannel();
                            }
                            // Moves to EvaluateData, which judges the traces recorded up to this
                            // point.
                            this.Procedure.PerformNextStep();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// This method is executed when the automation is being initialized.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Automation_Initializing(object sender, EventArgs e)
        {
            // The step handler is attached here, when automation initializes, rather than in the
            // constructor.
            this.Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(this.Procedure_NextStep);
        }

        /// <summary>
        /// Called if automation is started
        /// </summary>
        protected override void Start()
        {
        }

        /// <summary>
        /// This method is called when the automation has finished, regardless of whether it has been aborted by 
        /// the user or abortet internally.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            // Releases the multimeter and sets it to null, so the next Initialize creates and
            // subscribes a new one.
            if(_Multimeter != null) 
            {
                _Multimeter.CloseChannel();
                _Multimeter = null;
            }
            this.Instrument.CloseChannel(CEModule, "RDSIGMON");
            // Update Progressbar
            CalculateAndSetTestProgress(true);
        }

        /// <summary>
        /// called for each procedure step. Performs actions for current procedure step "PerformStep".
        /// Do not call NextStep() or wait for user inputs in this method.
        /// </summary>
        void Procedure_NextStep()
        {
            // Update Progressbar
            CalculateAndSetTestProgress(false);

            switch (Procedure.CurrentStepIndex)
            {
                case ((int)ProcedureSteps.Initialize):
                    {
                        // Runs only when the HV test cassette is not already recorded as inserted:
                        // the lifters are unloaded, the user is asked to insert the cassette, and
                        // Cancel aborts the test.
                        if (!CheckRequiredCassette(AvailableCassettes.HVTestCassette))
                        {
                            // If unloading fails, the step returns here without aborting or
                            // advancing.
                            if (!UnloadAllLifters())
                                return;
                            if (ShowMessageBox(Strings.PleaseInsertHighVoltageCassette, UIMessageDialog.Icons.Warning, UIMessageDialog.Buttons.OKCancel) != DialogResult.OK)
                            {
                                AbortTest(Strings.AbortedByUserInstallationHighVoltageCassette,TESTSTATUS.ABORTED);
                                break;
                            }
                            SetInsertedCassette(AvailableCassettes.HVTestCassette);
                            SetTestInformation(Strings.UserConfirmedInstallationOfCorrectCassette);
                        }
                        _LeakCurrent = null;
                        // Each run adds new traces to the result instead of reusing earlier ones.
                        _LeakCurrent = this.TestResult.SIGNALS.Add(Strings.LeakCurrent, Color.Red);
                        _LeakCurrent.Y_LABEL = Strings.CurrentInUA;
                        _LeakCurrent.X_LABEL = Strings.TimeInSeconds;

                        _privateData = null;
                        _privateData = this.TestResult.SIGNALS.Add(Strings.InternalPower, Color.Red);
                        _privateData.Y_LABEL = Strings.PowerInWatt;
                        _privateData.X_LABEL = Strings.TimeInSeconds;

                        // Vials VialN and VialO from _UsedVialsList fill the $Inlet and $Outlet
                        // slots before the list is downloaded.
                        SetVialInCosyList(4101, "$Inlet", _UsedVialsList["VialN"]);
                        SetVialInCosyList(4101, "$Outlet", _UsedVialsList["VialO"]);

                        //Replace variables in cosy list.
                        ReplaceVarInCosyList(4101, "$Power", Values["TestPower"].VALUEVAL);
                        ReplaceVarInCosyList(4101, "$Time", Values["TimeToTest"].VALUEVAL);
                        ReplaceVarInCosyList(4101, "$ParamNo", _CosyFinishEVParam);
                        // All placeholders are replaced before Download sends list 4101 to the CE
                        // module.
                        this.Instrument.CosyLists[4101].Download(CEModule);

                        // The multimeter path runs only when a MultimeterPort value exists. The
                        // type must be 34410A or 34401A; any other type fails the test.
                        if (Values["MultimeterPort"] != null)
                        {
                            if(_Multimeter == null)
                            {
                                if (Values["MultimeterType"].VALUEVAL == "34410A")
                                    _Multimeter = new Multimeter34410A(this.Values["MultimeterPort"].VALUEVAL);
                                else if (Values["MultimeterType"].VALUEVAL == "34401A")
                                    _Multimeter = new Multimeter34401A(this.Values["MultimeterPort"].VALUEVAL);
                                else
                                {
                                    AbortTest("Invalid multimeter type specification in testset XML.", TESTSTATUS.FAILED);
                                    break;
                                }
                                // The handler is subscribed only when the object is created, so a
                                // multimeter kept from an earlier run is not subscribed twice.
                                _Multimeter.DataReceivedEvent += new Multimeter.DateReceivedEventHandler(Multimeter_DataReceivedEvent);
                            }

                            _ExternalData = null;
                            _ExternalData = this.TestResult.SIGNALS.Add(Strings.ExternalPower, Color.Red);
                            _ExternalData.Y_LABEL = Strings.PowerInWatt;
                            _ExternalData.X_LABEL = Strings.TimeInSeconds;
                            double CassRes = this.ConvertStringToDouble(this.Values["CassetteResistance"].VALUEVAL);
                            double ProbeHigh = this.ConvertStringToDouble(this.Values["ProbeHighRes"].VALUEVAL);
                            double ProbeLow = this.ConvertStringToDouble(this.Values["ProbeLowRes"].VALUEVAL);

                            // Cassette resistance in parallel with the probe chain. For example,
                            // CassRes 100, ProbeHigh 90 and ProbeLow 10 give 1 / (0.01 + 0.01) =
                            // 50.
                            double ParallelRes = 1/(1 / CassRes + 1 / (ProbeHigh + ProbeLow));
                            // With those numbers the factor is 100 / (10 * sqrt(50)) ≈ 1.414.
                            // Squaring Val times this factor gives (Val * (ProbeHigh + ProbeLow) /
                            // ProbeLow)^2 / ParallelRes: the reading is scaled by the divider
                            // ratio, squared, and divided by the parallel resistance.
                            _MeasureFactor = (ProbeHigh + ProbeLow) / (ProbeLow * System.Math.Sqrt(ParallelRes));

                            // Retries opening the channel until it succeeds or the user presses
                            // Cancel, which fails the test and leaves the step.
                            while(true)
                            {
                                if(!_Multimeter.OpenChannel(2000, Values["MultimeterType"].VALUEVAL))
                                {
                                    if (ShowMessageBox("Please make sure the multimeter is switched on and press OK!", UIMessageDialog.Icons.Warning, UIMessageDialog.Buttons.OKCancel) == DialogResult.Cancel)
                                    {
                                        SetTroubleShootingInfo("Check if Multimeter is connected and switched on");
                                        AbortTest(Strings.FailedToOpenChannelToMultimeter, TESTSTATUS.FAILED);
                                        return;
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }

                            // Configures DC voltage readings with 100 samples per trigger at 1
                            // power-line cycle integration. A failure here, or in starting the
                            // measurement, fails the test with troubleshooting information.
                            if (!_Multimeter.ConfigInstrument("CONF:VOLT:DC", "Sample:COUNT 100", "VOLT:NPLCYCLES 1"))
                            {
                                SetTroubleShootingInfo("Check if Multimeter is connected and switched on");
                                AbortTest(Strings.FailedToConfigureTheInstrument, TESTSTATUS.FAILED);
                                break;
                            }
                            if (!_Multimeter.StartMeasurement(1000))
                            {
                                SetTroubleShootingInfo("Check if Multimeter is connected and switched on");
                                AbortTest(Strings.FailedToStartMeasurement, TESTSTATUS.FAILED);
                                break;
                            }
                        }

                        // Monitoring is switched off, channels 2 and 6 are selected, the interval
                        // is set, and monitoring is switched back on. The IDs chosen here are the
                        // ones HVSupplyPower_OnSignalData routes.
                        this.Instrument.OpenChannel(CEModule, "RDSIGMON");
                
                        this.Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                        this.Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 2,6");
                        this.Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");
                        this.Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");

                        // Set before the analysis starts so the rise from zero power is recorded,
                        // because EvaluateSignal needs that rising edge.
                        _MonitorSignal = true;
                        
                        this.Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");

                        // If the Ready state machine does not already report 00109, the step waits
                        // for that event and fails the test if it does not come within the
                        // timeout.
                        LCEventData res = this.Instrument.LookupStateMachine(CEModule, "Ready");
                        if (res.Code != "00109")
                        {
                            if(!WaitEvent(CEModule, 100000, "00109"))
                            {
                                AbortTest(Strings.FailedToStartAnalysis, TESTSTATUS.FAILED);
                                break;
                            }
                        }

                        // A reply saying an analysis is already in progress, or a rejected
                        // command, fails the test.
                        LCReplyData Reply = this.Instrument.SendCommand(CEModule, "STRS 4101");
                        if (Reply.CodeDescription.Contains("Analysis already in progress") || !Reply.IsAcceptedCommand)
                        {
                            // communication failed
                            AbortTest(Strings.FailedToStartAnalysis, TESTSTATUS.FAILED);
                        }
                        // Moves to MonitorData, which does nothing itself; the run then continues
                        // until event 00111 arrives.
                        this.Procedure.PerformNextStep();
                        break;
                    }
                case ((int)ProcedureSteps.MonitorData):
                    break;
                case ((int)ProcedureSteps.EvaluateData):
                    // When the multimeter exists, its trace is judged for power; otherwise the
                    // internal trace is judged. Leak current is always windowed by the internal
                    // trace. The && means leak current is checked only after the power check
                    // passes, and each failing check has already aborted the test itself.
                    if(_Multimeter != null)
                    {
                        if (EvaluateSignal(_ExternalData) && EvaluateLeakCurrent(_LeakCurrent, _privateData))
                        {
                            SetTestInformation(Strings.AllMonitoredValuesAreWithinTheLimits);
                            this.TestAutomation.Finish(TESTSTATUS.PASSED);
                        }

                    }
                    else
                    {
                        if (EvaluateSignal(_privateData) && EvaluateLeakCurrent(_LeakCurrent, _privateData))
                        {
                            SetTestInformation(Strings.AllMonitoredValuesAreWithinTheLimits);
                            this.TestAutomation.Finish(TESTSTATUS.PASSED);
                        }

                    }
                    break;
            }
        }

        #endregion


        #region Helper

        /// <summary>
        /// Squares each scaled reading into a power value and appends it. The sample step is set
        /// from the first batch's interval, divided by 1000 to match the seconds axis.
        /// </summary>
        void Multimeter_DataReceivedEvent(object sender, Multimeter.DataReceivedEventArgs e)
        {
            if (!this.TestAutomation.IsRunning)
                return;
            if(!_MonitorSignal)
                    return;
            // Locks on this, the same object the instrument signal handler locks, so appends to
            // the traces never interleave.
            lock (this)
            {
                if (!_ExternalData.X_STEPSpecified)
                {
                    _ExternalData.SET_XSTEP(0, e.Interval / 1000.0);
                }
                foreach (double Val in e.Data)
                {
                    double YVal = Val * _MeasureFactor * (Val * _MeasureFactor);
                    _ExternalData.AddDataPointY(YVal);
                }
            }
        }

        /// <summary>
        /// Routes instrument signal 2 to the internal power trace and signal 6 to the leak current
        /// trace; other signal IDs are dropped.
        /// </summary>
        void HVSupplyPower_OnSignalData(object sender, ComponentDataEventArgs e)
        {
            if (!_MonitorSignal)
                return;
            if (!this.TestAutomation.IsRunning)
                return;
            LCSignalData SignalData = e.Data as LCSignalData;

            // A scale above 1 is replaced by its reciprocal before ScaledDataPoints is read. For
            // example, 4 becomes 0.25.
            if (SignalData.Scale > 1.0)
            {
                SignalData.Scale = (1.0 / SignalData.Scale);
            }
            // Holds _LockFinishTest and then this while appending.
            lock (_LockFinishTest)
            {
                if (SignalData.SignalID == 2)
                {
                    lock (this)
                    {
                        // The x step is fixed from the first packet only; intervals in later
                        // packets are not compared with it.
                        if (!_privateData.X_STEPSpecified)
                        {
                            _privateData.SET_XSTEP(0, SignalData.Interval / 1000.0);
                        }
                        _privateData.AddDataPointsY(SignalData.ScaledDataPoints);
                    }
                }
                else if (SignalData.SignalID == 6)
                {
                    lock (this)
                    {
                        if (!_LeakCurrent.X_STEPSpecified)
                        {
                            _LeakCurrent.SET_XSTEP(0, SignalData.Interval / 1000.0);
                        }
                        _LeakCurrent.AddDataPointsY(SignalData.ScaledDataPoints);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the rise and fall of a power trace at two thresholds, 10% of TestPower and the
        /// lower limit of AllowedPowerRange. It then checks run length, rise time and fall time,
        /// and finally the mean and the max-min spread of the flat part. It records named values
        /// and aborts the test on the first failure.
        /// </summary>
        bool EvaluateSignal(SIGNAL SigToEvaluate)
        {
            double MaxPower = ConvertStringToDouble(Values["TestPower"].VALUEVAL);
            LIMITRANGE PowerLimitRange = Limits.GetLimitRange("AllowedPowerRange");
            LIMITRANGE StabilityLimitRange = Limits.GetLimitRange("AllowedPowerStability");
            double LowerLim = MaxPower * 0.1;
            double FullPowerLowerLim = PowerLimitRange.LOWERLIMIT;

            double[] SignalData = SigToEvaluate.GetSignalDataY();

            int x;
            int StartIndexLow = -1;
            int StartIndexHigh = -1;
            int StopIndexLow = -1;
            int StopIndexHigh = -1;

            // Number of samples trimmed from each end of the full-power span before it is
            // measured, 10% of the whole trace. For example, 500 samples give 50.
            int CalculatedDataCount = (int)(SignalData.Length*0.1);

            //Find StartIndex
            for (x = 1; x < SignalData.GetLength(0); x++)
            {
                // The -1 check keeps only the first upward crossing of each threshold. A crossing
                // needs the previous sample below the threshold and the current one at or above
                // it.
                if (StartIndexLow == -1 && SignalData[x] >= LowerLim && SignalData[x - 1] < LowerLim)
                {
                    StartIndexLow = x;
                }
                if (StartIndexHigh == -1 && SignalData[x] >= FullPowerLowerLim && SignalData[x - 1] < FullPowerLowerLim)
                {
                    StartIndexHigh = x;
                }
            }

            //Find StopIndex
            for (x = SignalData.GetLength(0) - 1; x >= 1; x--)
            {
                // Scanning backwards keeps the last downward crossing of each threshold.
                if (StopIndexLow == -1 && SignalData[x] < LowerLim && SignalData[x - 1] >= LowerLim)
                {
                    StopIndexLow = x;
                }
                if (StopIndexHigh == -1 && SignalData[x] < FullPowerLowerLim && SignalData[x - 1] >= FullPowerLowerLim)
                {
                    StopIndexHigh = x;
                }
            }

            Debug.WriteLine("StartIndexLow:" + StartIndexLow.ToString());
            Debug.WriteLine("StartIndexHigh:" + StartIndexHigh.ToString());
            Debug.WriteLine("StopIndexLow:" + StopIndexLow.ToString());
            Debug.WriteLine("StopIndexHigh:" + StopIndexHigh.ToString());
            // A trace that does not cross both thresholds in both directions fails here.
            if (StartIndexLow == -1 || StartIndexHigh == -1 || StopIndexHigh == -1 || StopIndexLow == -1)
            {
                AbortTest(Strings.AtLeastOneIndexCouldNotBeFound, TESTSTATUS.FAILED);
                return false;
            }
            // The span from the low-threshold start to the full-power stop must cover at least 80%
            // of TimeToTest in samples. For example, TimeToTest 60 s at X_STEP 0.5 s needs 60 /
            // 0.5 * 0.8 = 96 samples.
            if (StopIndexHigh - StartIndexLow < ConvertStringToDouble(Values["TimeToTest"].VALUEVAL) / SigToEvaluate.X_STEP * 0.8)
            {
                AbortTest(Strings.SignalRangeTooShort, TESTSTATUS.FAILED);
                return false;
            }

            // Adding one X_STEP counts both end samples. For example, StartIndexLow 10,
            // StartIndexHigh 14 and X_STEP 0.5 give 4 * 0.5 + 0.5 = 2.5 s. Fall time is computed
            // the same way from StopIndexHigh to StopIndexLow.
            double RiseTime = (StartIndexHigh - StartIndexLow) * SigToEvaluate.X_STEP + SigToEvaluate.X_STEP;
            double FallTime = (StopIndexLow - StopIndexHigh) * SigToEvaluate.X_STEP + SigToEvaluate.X_STEP;

            // A CompareTo result other than 0 is treated as outside the range. The value is still
            // recorded, marked as failed, before the abort.
            if (Limits.GetLimitRange("MaxSwitchOnTime").CompareTo(RiseTime) != 0)
            {
                AddNamedValue(Strings.CalculatedRiseTime, ConvertDoubleToString(RiseTime), Strings.Seconds, false);
                AbortTest(Strings.RiseTimeOutOfLimit, TESTSTATUS.FAILED);
                return false;
            }
            AddNamedValue(Strings.CalculatedRiseTime, ConvertDoubleToString(RiseTime), Strings.Seconds, true);

            if (Limits.GetLimitRange("MaxSwitchOffTime").CompareTo(FallTime) != 0)
            {
                AddNamedValue(Strings.CalculatedFallTime, ConvertDoubleToString(FallTime), Strings.Seconds, false);
                AbortTest(Strings.FallTimeOutOfLimit, TESTSTATUS.FAILED);
                return false;
            }
            AddNamedValue(Strings.CalculatedFallTime, ConvertDoubleToString(FallTime), Strings.Seconds, true);

            //Range to check...
            double[] ArrToCheck = SubArray(SignalData, StartIndexHigh + CalculatedDataCount, StopIndexHigh - CalculatedDataCount);

            //now get the maximum and the minimum for the integer array ArrToCheck
            double Max = Math.MaxArray(ArrToCheck);
            // Max, Min and Mean come from the full-power span with CalculatedDataCount samples
            // trimmed at each end, which leaves out the ramps.
            double Min = Math.MinArray(ArrToCheck);
            double Mean = Math.Mean(ArrToCheck);

            bool MeanCompRes = false;
            bool MaxMinCompRes = false;

            // The mean must fall in AllowedPowerRange and the spread Max - Min in
            // AllowedPowerStability. Both values are recorded with their limit ranges before the
            // outcome decides between pass and abort.
            if (PowerLimitRange.CompareTo(Mean) == 0)
            {
                MeanCompRes = true;
            }
            if (StabilityLimitRange.CompareTo(System.Math.Abs(Max - Min)) == 0)
            {
                MaxMinCompRes = true;
            }
            AddNamedValue(Strings.MeasuredMeanPower, ConvertDoubleToString(Mean), Strings.PowerInWatt, MeanCompRes, "HVPowerMeanVal", Limits.GetLimitRange("AllowedPowerRange"));
            AddNamedValue(Strings.MeasuredPowerStability, ConvertDoubleToString(System.Math.Abs(Max - Min)), Strings.PowerInWatt, MaxMinCompRes, "HVPowerStabilityVal", Limits.GetLimitRange("AllowedPowerStability"));
            if (MeanCompRes && MaxMinCompRes)
            {
                SetTestInformation(Strings.PowerInLimits);
                return true;
            }
            AbortTest(Strings.PowerOutOfLimits, TESTSTATUS.FAILED);
            return false;
        }

        /// <summary>
        /// Picks the full-power window from SigToGetInterval at 30% of AllowedPowerRange's lower
        /// limit, and checks the leak current's minimum and maximum in that window against
        /// MaxLeakCurrent. The indices from the power trace are used directly on the leak current
        /// trace, so both are read at the same sample positions.
        /// </summary>
        bool EvaluateLeakCurrent(SIGNAL LeakCurrToEval, SIGNAL SigToGetInterval)
        {
            int x;
            int StartIndexHigh = -1;
            int StopIndexHigh = -1;
            double FullPowerLowerLim = 0.3 * Limits.GetLimitRange("AllowedPowerRange").LOWERLIMIT;

            double[] SignalData = SigToGetInterval.GetSignalDataY();
            // Amount the window is shrunk at each end, 2.5% of the power trace. For example, 400
            // samples give 10, so a rise at 50 and a fall at 350 yield a window from 60 to 340.
            int IndexReduction = (int)(SignalData.GetLength(0) * 0.025);
            //Find StartIndex
            for (x = 1; x < SignalData.GetLength(0); x++)
            {
                // Both comparisons are strict, so a sample exactly on the threshold counts as
                // neither below nor above.
                if (StartIndexHigh == -1 && SignalData[x] > FullPowerLowerLim && SignalData[x - 1] < FullPowerLowerLim)
                {
                    StartIndexHigh = x + IndexReduction;
                }
            }

            //Find StopIndex
            for (x = SignalData.GetLength(0) - 1; x >= 1; x--)
            {
                if (StopIndexHigh == -1 && SignalData[x] < FullPowerLowerLim && SignalData[x - 1] > FullPowerLowerLim)
                {
                    StopIndexHigh = x - IndexReduction;
                }
            }

            Debug.WriteLine("StartIndexHigh:" + StartIndexHigh.ToString());
            Debug.WriteLine("StopIndexHigh:" + StopIndexHigh.ToString());
            if (StartIndexHigh == -1 || StopIndexHigh == -1)
            {
                AbortTest(Strings.AtLeastOneIndexCouldNotBeFound, TESTSTATUS.FAILED);
                return false;
            }
            // On a short span the shrink can push start past stop, and that case fails here.
            if(!(StartIndexHigh < StopIndexHigh))
            {
                AbortTest(Strings.LimitStartGreaterStopIndex, TESTSTATUS.FAILED);
                return false;
            }

            double Max = Math.MaxArray(SubArray(LeakCurrToEval.GetSignalDataY(), StartIndexHigh, StopIndexHigh));
            double Min = Math.MinArray(SubArray(LeakCurrToEval.GetSignalDataY(), StartIndexHigh, StopIndexHigh));
            LIMITRANGE LimitRange = Limits.GetLimitRange("MaxLeakCurrent");
            double ArcingThreshold = ConvertStringToDouble(Values["ArcingThreshold"].VALUEVAL);

            bool MinCompRes = false;
            bool MaxCompRes = false;
            // Both extremes must lie in MaxLeakCurrent for a pass.
            if (LimitRange.CompareTo(Min) == 0)
            {
                MinCompRes = true;
            }

            if (LimitRange.CompareTo(Max) == 0)
            {
                MaxCompRes = true;
            }

            AddNamedValue(Strings.MeasuredMaximumLeakCurrent, ConvertDoubleToString(Max), "uA", MaxCompRes, "HVSupPowrMaxLeak", Limits.GetLimitRange("MaxLeakCurrent"));
            AddNamedValue(Strings.MeasuredMinimumLeakCurrent, ConvertDoubleToString(Min), "uA", MinCompRes, "HVSupPowrMinLeak", Limits.GetLimitRange("MaxLeakCurrent"));

            if (MinCompRes && MaxCompRes)
            {
                SetTestInformation(Strings.LeakCurrentIsWithinTheLimit);
                return true;
            }

            // When the leak current is out of limit and either extreme's magnitude exceeds
            // ArcingThreshold, arcing is reported; otherwise a plain leak current failure is
            // reported.
            if (System.Math.Abs(Min) > ArcingThreshold || System.Math.Abs(Max) > ArcingThreshold)
            {
                AbortTest(Strings.ArcingDetected, TESTSTATUS.FAILED);
                return false;
            }
            AbortTest(Strings.LeakCurrentIsOutOfLimit, TESTSTATUS.FAILED);
            return false;
        }

        #endregion
    }
}
