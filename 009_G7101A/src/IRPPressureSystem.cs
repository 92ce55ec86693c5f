/*
 * Runs a pressure-system test on a module as seven procedure steps. It releases pressure, builds
 * pressure, holds it for a tightness check and lets it drop through one valve, then repeats the
 * build, hold and drop with a second valve setup. Procedure_NextStep sends the module commands for
 * each new step and, for most steps, opens an evaluation window at the current end of the stored
 * curve. IRPPressureSystem_OnSignalData appends each signal-11 packet to one pressure curve and,
 * while _EvaluateSignal is set, judges the samples from _LowerBoundIndex onward against limits.
 * From that check it advances the procedure, aborts, or finishes with a pass. For the two
 * pressure-build steps, IRPPressureSystem_OnEvent opens the window on event 15051 instead.
 */
using System;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Analysis;
using Agilent.LabDeviceToolkit.Common;
using System.Drawing;
using G7101A.Resources;

namespace G7101A
{
    /// <summary>
    /// A test whose work is all done in event handlers wired up by the constructor. Start has no
    /// body, so the run is driven by the procedure step event and by the module's signal and event
    /// packets.
    /// </summary>
    public class IRPPressureSystem : G7101AFinalTestBaseClass
    {
        #region Member variables
        /// <summary>
        /// Holds the single pressure curve at SIGNALS[0]. Null means the next signal-11 packet
        /// builds it, and the first step sets it to null so each run starts a new curve. Steps that
        /// read SIGNALS[0] at their start need the curve to exist already, which holds once earlier
        /// steps have received packets.
        /// </summary>
        SIGNALCOLLECTION _SigColPressureSystem;
        /// <summary>
        /// Gate for limit evaluation in the signal handler. It is set when a step's window is
        /// opened, so packets arriving while it is false are only stored, not judged. Pass branches
        /// clear it, and some abort branches do too.
        /// </summary>
        bool _EvaluateSignal;
        /// <summary>
        /// Tracks the two tightness steps. False means the handler is still waiting for
        /// CheckStableValue to report the pressure as settled, and true means the leak window has
        /// started. Procedure_NextStep clears it at every step change.
        /// </summary>
        private bool _StableSystem;
        /// <summary>
        /// Each value is compared with Procedure.CurrentStepIndex, so the order of these names must
        /// match the order of steps in the loaded procedure.
        /// </summary>
        private enum ProcedureSteps { VerifyPressurelessSystem, CreatePressure_1, TightnessTestUpToFlushValve, FlushValveDropPressure, CreatePressure_2, TightnessTestSystem, AmbientValveDropPressure };
        /// <summary>
        /// Index into the curve's Y data where the current evaluation window starts. Elapsed time,
        /// peak and lowest pressure are all measured from this index to the last sample, so moving
        /// it restarts the step's clock.
        /// </summary>
        private int _LowerBoundIndex;
        #endregion

        #region Constructor
        /// <summary>
        /// Subscribes the finish, signal and event handlers. The step handler is not attached here
        /// but later, when the automation raises Initializing.
        /// </summary>
        public IRPPressureSystem()
            : base()
        {
            // Marks this instance as a test for the base class.
            IsTest = true;
            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            OnSignalData += new EventHandler<ComponentDataEventArgs>(IRPPressureSystem_OnSignalData);
            OnEvent += new EventHandler<ComponentDataEventArgs>(IRPPressureSystem_OnEvent);
            Automation.Initializing += new EventHandler(Automation_Initializing);
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Attaches Procedure_NextStep to the procedure's step event once the automation starts
        /// initializing, so each step change reaches the setup code below.
        /// </summary>
        private void Automation_Initializing(object sender, EventArgs e)
        {
            Procedure.Procedure_NextStep += new Agilent.LabDeviceToolkit.Xml.TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }
        #endregion

        #region Start the test
        /// <summary>
        /// Start the test.
        /// </summary>
        protected override void Start()
        {
         }
        #endregion

        #region Check result
        /// <summary>
        /// Runs when the automation reports the test finished. It switches signal monitoring off,
        /// removes the monitored signal set, closes the RDSIGMON channel opened in the first step
        /// and deactivates the valves. With EnableInletLiftTightnessTest set to YES (in any letter
        /// case), rinl is sent again, as in the pass path of TightnessTestSystem. Progress is then
        /// updated with true.
        /// </summary>
        private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
            Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");
            Instrument.CloseChannel(CEModule, "RDSIGMON");
            DeactivateValves();
            if (Values["EnableInletLiftTightnessTest"].VALUEVAL.ToUpper() == "YES")
                Instrument.SendCommand(CEModule, "rinl");
            CalculateAndSetTestProgress(true);
        }


        /// <summary>
        /// Event handling for all events (EE,EW,ES).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IRPPressureSystem_OnEvent(object sender, ComponentDataEventArgs e)
        {
            // Events that arrive while no test is running are ignored.
            if (!TestAutomation.IsRunning)
                return;
            LCEventData lCEventData = e.Data as LCEventData;
            // Only the two pressure-build steps react to events; every other case does nothing.
            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.VerifyPressurelessSystem:
                    break;
                case (int)ProcedureSteps.CreatePressure_1:
                    // An event of type ES (compared in upper case) with code 15051 opens the
                    // window for CreatePressure_1. The bound goes to the last sample stored so
                    // far, so elapsed time and peak pressure count from this moment. Until then
                    // _EvaluateSignal stays false, because the previous step's pass cleared it,
                    // and packets are only stored.
                    if (lCEventData.EventType.ToUpper() == "ES" && lCEventData.CodeNumber == 15051)
                    {
                        _LowerBoundIndex = _SigColPressureSystem.SIGNALS[0].GetSignalDataY().Length - 1;
                        _EvaluateSignal = true;
                    }
                    break;
                case (int)ProcedureSteps.TightnessTestUpToFlushValve:
                    break;
                case (int)ProcedureSteps.FlushValveDropPressure:
                    break;
                case (int)ProcedureSteps.CreatePressure_2:
                    // Same window opening for CreatePressure_2, whose step start only sends PRSC
                    // 1.
                    if (lCEventData.EventType.ToUpper() == "ES" && lCEventData.CodeNumber == 15051)
                    {
                        _LowerBoundIndex = _SigColPressureSystem.SIGNALS[0].GetSignalDataY().Length - 1;
                        _EvaluateSignal = true;
                    }
                    break;
                case (int)ProcedureSteps.TightnessTestSystem:
                    break;
                case (int)ProcedureSteps.AmbientValveDropPressure:
                    break;
            }

        }


        /// <summary>
        /// Eventhandling for analog signals from the module
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IRPPressureSystem_OnSignalData(object sender, ComponentDataEventArgs e)
        {
            LCSignalData lCSignalData = e.Data as LCSignalData;
            if (!TestAutomation.IsRunning)
                return;
            // Only signal 11 is kept. That is the signal the first step selects with
            // RAWD:CSIGMON:SET 11.
            if (lCSignalData.SignalID != 11) //SignalID 11 is defined to get the pressure-signals from the module
                return;
            // Storing and judging a packet happens under _LockFinishTest, so it does not
            // interleave with other code holding the same lock.
            lock (_LockFinishTest)
            {
                // The first signal-11 packet after a reset only creates the collection, with a Y
                // axis from -100 to 1000 and one blue signal, and then returns. Its data points
                // are not appended, so the curve starts with the second packet.
                if (_SigColPressureSystem == null)
                {
                    _SigColPressureSystem = TestResult.SIGNALCOLLECTIONS.Add(Strings.SystemPressure);
                    _SigColPressureSystem.X_LABEL = Strings.TimeInSeconds;
                    _SigColPressureSystem.Y_LABEL = Strings.PressureInMbar;
                    _SigColPressureSystem.SET_GRAPH_YAXIS_SCALE(-100, 1000);
                    _SigColPressureSystem.AddSignal(Strings.ActualSystemPressure, Color.Blue);
                    if (_SigColPressureSystem.SIGNALS[0].X_STEPSpecified == false)
                    {
                        // The X step is the packet interval divided by 1000, so an interval of 500
                        // gives 0.5 per sample. It is set only while the signal has no step yet.
                        // Every elapsed time below is a sample count times this step.
                        _SigColPressureSystem.SIGNALS[0].SET_XSTEP(0, ((LCSignalDataBase)lCSignalData).Interval / 1000.0);
                    }
                    return;
                }
                // A scale above 1 is replaced by its reciprocal, so 10 becomes 0.1. Scales of 1 or
                // less are kept.
                if (lCSignalData.Scale > 1)
                {
                    lCSignalData.Scale = 1 / lCSignalData.Scale;
                }
                // New points go onto the end of the curve, and dataY is then the whole curve, not
                // just this packet.
                _SigColPressureSystem.SIGNALS[0].AddDataPointsY(lCSignalData.ScaledDataPoints);
                double[] dataY = _SigColPressureSystem.SIGNALS[0].GetSignalDataY();

                // Evaluation needs the gate set and at least one sample after _LowerBoundIndex.
                // Right after a step moves the bound to the last index, the next packet is what
                // makes this true.
                if(_EvaluateSignal && _LowerBoundIndex < dataY.Length-1)
                {
                    // Elapsed time is the sample count from the bound to the end, times the X
                    // step. Example: X step 0.01, 1500 samples and bound 1000 give 0.01 * 500 = 5
                    // seconds.
                    double curTimeIndex = _SigColPressureSystem.SIGNALS[0].X_STEP * (dataY.Length - _LowerBoundIndex);
                    // Peak and lowest pressure within the window from the bound to the last
                    // sample. Most step cases judge these rather than single samples.
                    double maxVal = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(dataY, _LowerBoundIndex, dataY.Length -1);
                    double minVal = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(dataY, _LowerBoundIndex, dataY.Length -1);
                    LIMITRANGE maxValue = new LIMITRANGE();
                    LIMITRANGE minValue = new LIMITRANGE();
                    double actualPressure, maxIndex, minIndex;
                    //upper and lower bound of maxVal, and minVal maximum and minimum value 
                    switch (Procedure.CurrentStepIndex)
                    {
                        case (int)ProcedureSteps.VerifyPressurelessSystem:
                            // Only this packet's points are checked, one by one, and the first
                            // point inside AllowedPressureToStart passes the step.
                            // _LowerBoundIndex is 0 in this step, so elapsed time counts from the
                            // start of the curve.
                            foreach(double d in lCSignalData.ScaledDataPoints)
                            {
                                actualPressure = d;
                                if (Limits.GetLimitRange("AllowedPressureToStart").CompareTo(actualPressure) == 0)
                                {
                                    _EvaluateSignal = false;
                                    SetTestInformation(Strings.SysPressReachedValueWithinTime);
                                    AddNamedValue(Strings.SysPressValueAfterPressRelease, ConvertDoubleToString(actualPressure), Strings.Mbar, true);
                                    AddNamedValue(Strings.NeededTime, ConvertDoubleToString(curTimeIndex), Strings.Seconds, true);
                                    Procedure.PerformNextStep();
                                    return;
                                }

                                // The timeout is checked inside the loop. curTimeIndex is the same
                                // for every point of the packet, so once the time is reached the
                                // first point that is out of range aborts.
                                if (curTimeIndex >= ConvertStringToDouble(Values["TimeForPressurelessSystem"].VALUEVAL))
                                {
                                    _EvaluateSignal = false;
                                    AddNamedValue(Strings.SysPressValueAfterPressRelease, ConvertDoubleToString(actualPressure), Strings.Mbar, false);
                                    AddNamedValue(Strings.NeededTime, ConvertDoubleToString(curTimeIndex), Strings.Seconds, false);
                                    SetTroubleShootingInfo(new string[] { "tube 1 plugged", "air valve block internally plugged", "flush bypass valve plugged or defective", "ambient valve plugged or defective" });
                                    AbortTest(Strings.TimeoutSysPressRelease, TESTSTATUS.ABORTED);
                                    return;
                                }
                            }
                            break;
                        // A positive CompareTo on the peak is the branch that aborts as over the
                        // limit, and it does so at once, whatever the elapsed time.
                        case (int)ProcedureSteps.CreatePressure_1:
                            if(Limits.GetLimitRange("OperatingSystemPressure").CompareTo(maxVal) > 0)
                            {
                                AddNamedValue(Strings.MaximumMeasuredSystemPressure, ConvertDoubleToString(maxVal), Strings.Mbar, false);
                                SetTroubleShootingInfo(new string[] {"pressure reg valve leaky or defective", "tube 1 plugged", "tube between pressure reg valve and electrolyte bottle plugged" });
                                AbortTest(Strings.ActSysPressHigherThanLimit, TESTSTATUS.ABORTED);
                                return;
                            }
                            else
                            {
                                // The step passes only when all three hold: elapsed time gives
                                // CompareTo <= 0 against MaxTimeReachOperatingSystemPressure, the
                                // peak lies inside OperatingSystemPressure, and the module reports
                                // state 0 for valve 1. Because && stops early, the valve query is
                                // sent only when the first two hold. If no branch matches, the
                                // handler waits for the next packet.
                                if (Limits.GetLimitRange("MaxTimeReachOperatingSystemPressure").CompareTo(curTimeIndex) <= 0 && //OperatingPresure was reached within time
                                        Limits.GetLimitRange("OperatingSystemPressure").CompareTo(maxVal) == 0 &&
                                            Instrument.SendCommand(CEModule, "VALVE:GETACTUALSTATE? 1").GetDoubleParam(1) == 0) //Ambient valve is switched off
                                {
                                    _EvaluateSignal = false;
                                    AddNamedValue(Strings.TimeReachSysOperatingPress, ConvertDoubleToString(curTimeIndex), Strings.Seconds, true,  "TimeToCreateSysPressure", Limits.GetLimitRange("MaxTimeReachOperatingSystemPressure"));
                                    AddNamedValue(Strings.MaximumMeasuredSystemPressure, ConvertDoubleToString(maxVal), Strings.Mbar, true);
                                    SetTestInformation(Strings.CreateSystemPressurePassed);
                                    Procedure.PerformNextStep();
                                    return;
                                }
                                else if (Limits.GetLimitRange("MaxTimeReachOperatingSystemPressure").CompareTo(curTimeIndex) > 0)
                                {
                                    // Reached when elapsed time gives a positive CompareTo against
                                    // MaxTimeReachOperatingSystemPressure without a pass. The time
                                    // is stored under the key TimeToCreateSysPressure with that
                                    // limit range, and the step aborts.
                                    AddNamedValue(Strings.TimeReachSysOperatingPress, ConvertDoubleToString(curTimeIndex), Strings.Seconds, false, "TimeToCreateSysPressure", Limits.GetLimitRange("MaxTimeReachOperatingSystemPressure"));
                                    AddNamedValue(Strings.MaximumMeasuredSystemPressure, ConvertDoubleToString(maxVal), Strings.Mbar, false);
                                    SetTroubleShootingInfo(new string[] { "air pump defective", "tube C plugged", "pressure reg valve defective or not responding",
                                        "tube between pressure reg valve and electrolyte bottle leaky", "elektrolyte bottle open or leaky", "tube 5 leaky",
                                        "fill valve leaky", "tube 1 leaky", "sensor EMS#1 defective",  "air valve block leaky", "flush bypass valve leaky" });
                                    AbortTest(Strings.SysPressNotCreatedWithinTime, TESTSTATUS.ABORTED);
                                    return;
                                }
                            }
                            break;
                        case (int)ProcedureSteps.TightnessTestUpToFlushValve:
                            // The tightness check works in two phases on one window. It first
                            // waits for the pressure to settle, then measures the leak from the
                            // moment it settled.
                            if (_StableSystem == false)
                            {
                                // Any elapsed time outside AllowedTimeWaitForStableSystem aborts
                                // the wait. No return follows, so the stability check below still
                                // runs on this packet.
                                if (Limits.GetLimitRange("AllowedTimeWaitForStableSystem").CompareTo(curTimeIndex) != 0)
                                {
                                    AddNamedValue(Strings.ElapsedTimeWaitForStableSysPress, ConvertDoubleToString(curTimeIndex), Strings.Seconds, false);
                                    _EvaluateSignal = false;
                                    SetTroubleShootingInfo(new string[] { "tube between pressure reg valve and electrolyte bottle leaky", "elektrolyte bottle open or leaky",
                                        "tube 5 leaky", "fill valve leaky", "tube 1 leaky", "sensor EMS#1 defective",  "air valve block leaky", "flush bypass valve leaky" });
                                    AbortTest(Strings.TimeoutWaitingForStableSysPress, TESTSTATUS.ABORTED);

                                }
                                // CheckStableValue receives the whole curve with 1.0 and 100, and
                                // its result decides whether the leak phase starts.
                                _StableSystem = CheckStableValue(dataY, 1.0, 100);
                                if (_StableSystem == true)
                                {
                                    // On settling, the bound moves to the last sample, so the leak
                                    // window and its clock start here. The sample just before the
                                    // bound is recorded as the starting pressure and must lie
                                    // inside OperatingSystemPressure.
                                    _LowerBoundIndex = dataY.Length - 1;
                                    if (Limits.GetLimitRange("OperatingSystemPressure").CompareTo(dataY[_LowerBoundIndex - 1]) != 0)
                                    {
                                        AddNamedValue(Strings.SysPressStartTightnessTest, ConvertDoubleToString(dataY[_LowerBoundIndex - 1]), Strings.Mbar, false);
                                        SetTroubleShootingInfo(new string[] {"pressure reg valve leaky", "tube between pressure reg valve and electrolyte bottle leaky", "elektrolyte bottle open or leaky",
                                        "tube 5 leaky", "fill valve leaky", "tube 1 leaky", "sensor EMS#1 defective",  "air valve block leaky", "flush bypass valve leaky" });
                                        AbortTest(Strings.SysPressNotValidForTightnessTest, TESTSTATUS.ABORTED);
                                    }
                                    else
                                    {
                                        AddNamedValue(Strings.SysPressStartTightnessTest, ConvertDoubleToString(dataY[_LowerBoundIndex - 1]), Strings.Mbar, true);
                                        SetTestInformation(Strings.SysPressValidForTightnessTest);
                                    }
                                }
                            }
                            else
                            {
                                // The leak is the spread between peak and lowest pressure since
                                // settling, so a rise counts the same as a fall.
                                double actualLeak = maxVal - minVal;
                                // Both limits of the allowed leak rate are multiplied by
                                // TimeForTightnessTest to give an allowed pressure change.
                                // Example: limits 0 and 0.5 with a test time of 60 give 0 to 30.
                                maxValue.UPPERLIMIT = Limits.GetLimitRange("AllowedPressureLeakRate").UPPERLIMIT * ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL);
                                maxValue.LOWERLIMIT = Limits.GetLimitRange("AllowedPressureLeakRate").LOWERLIMIT * ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL);
                                // The spread is checked on every packet, so the step can abort
                                // before the test time ends. The reported rate is spread over
                                // elapsed time, for example 6 over 30 seconds gives 0.2.
                                if (maxValue.CompareTo(actualLeak) != 0)
                                {
                                    _EvaluateSignal = false;
                                    AddNamedValue(Strings.PressureLeakRate, ConvertDoubleToString(actualLeak / curTimeIndex), Strings.MbarPerSecond, false, "LeakUpToFlushValve", Limits.GetLimitRange("AllowedPressureLeakRate"));
                                    SetTroubleShootingInfo(new string[] {"pressure reg valve leaky", "tube between pressure reg valve and electrolyte bottle leaky", "elektrolyte bottle open or leaky",
                                        "tube 5 leaky", "fill valve leaky", "tube 1 leaky", "sensor EMS#1 defective",  "air valve block leaky", "flush bypass valve leaky" });
                                    AbortTest(Strings.LeakIsHigherThanTheLimit, TESTSTATUS.ABORTED);
                                }
                                else if(curTimeIndex >= ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL))
                                {
                                    // The step passes only after the full test time has elapsed
                                    // with the spread inside the range on every packet.
                                    AddNamedValue(Strings.PressureLeakRate, ConvertDoubleToString(actualLeak / curTimeIndex), Strings.MbarPerSecond, true, "LeakUpToFlushValve", Limits.GetLimitRange("AllowedPressureLeakRate"));
                                    SetTestInformation(Strings.LeakIsWithinTheLimit);
                                    _EvaluateSignal = false;
                                    Procedure.PerformNextStep();
                                }
                            }
                            break;
                        // The window starts when the step switches valve 8 on, and the step then
                        // waits until the lowest pressure reaches PressureDropSwitchOffValue.
                        case (int)ProcedureSteps.FlushValveDropPressure:
                            double actualAbsoluteMinusplusLeakage = maxVal - minVal;
                            // Timeout for the drop: the distance from the peak to the switch-off
                            // value, divided by the lower limit of AllowedPressureDropRate, plus
                            // 10 seconds. Example: peak 850, switch-off 50 and lower limit 20 give
                            // 800 / 20 + 10 = 50 seconds.
                            double endTimeFlushValveDrop = System.Math.Abs((ConvertStringToDouble(Values["PressureDropSwitchOffValue"].VALUEVAL) - maxVal)/ Limits.GetLimitRange("AllowedPressureDropRate").LOWERLIMIT) + 10.0;
                            if(minVal <= ConvertStringToDouble(Values["PressureDropSwitchOffValue"].VALUEVAL))
                            {
                                // Both indices come from GetThresholdIndex run on the part of the
                                // curve from the bound onward, one for HighValueThreshold and one
                                // for the switch-off value. Adding the bound turns them back into
                                // positions in the whole curve.
                                int curIndex = GetThresholdIndex(ConvertStringToDouble(Values["HighValueThreshold"].VALUEVAL), SubArray(dataY, _LowerBoundIndex, dataY.GetLength(0) - 1), true) + _LowerBoundIndex;
                                int endIndex = GetThresholdIndex(ConvertStringToDouble(Values["PressureDropSwitchOffValue"].VALUEVAL), SubArray(dataY, _LowerBoundIndex, dataY.GetLength(0) - 1), true) + _LowerBoundIndex;
                                // The rate is the pressure difference between the two samples over
                                // the time between them. Example: indices 1200 and 1600 at 0.01 s
                                // give 4 s, and pressures 800 and 50 give 750 / 4 = 187.5.
                                double deltaTime = (endIndex - curIndex) * _SigColPressureSystem.SIGNALS[0].X_STEP;
                                double pressureDropRate = System.Math.Abs((dataY[curIndex] - dataY[endIndex]) / deltaTime);
                                // Evaluation stops once the switch-off value is reached, whether
                                // the rate passes or not.
                                _EvaluateSignal = false;
                                if (Limits.GetLimitRange("AllowedPressureDropRate").CompareTo(pressureDropRate) == 0)
                                {
                                    AddNamedValue(Strings.PressureDropRate, ConvertDoubleToString(pressureDropRate), Strings.MbarPerSecond, true, "PressureDropFlushValve", Limits.GetLimitRange("AllowedPressureDropRate"));
                                    SetTestInformation(Strings.SysPressReachedSwitchOffPressDropFlushOK);
                                    // On a pass, valve 8 is switched off again before the next
                                    // step starts.
                                    Instrument.SendCommand(CEModule, "VALVE:SWITCH 8,0");
                                    Procedure.PerformNextStep();
                                }
                                else
                                {
                                    AddNamedValue(Strings.PressureDropRate, ConvertDoubleToString(pressureDropRate), Strings.MbarPerSecond, false, "PressureDropFlushValve", Limits.GetLimitRange("AllowedPressureDropRate"));
                                    SetTroubleShootingInfo(new string[] { "flush bypass valve defective or plugged", "Air valve block internally plugged", "ambient valve defective or plugged", "sensor EMS#1 defective" });
                                    AbortTest(Strings.SysPressReachedSwitchOffPressDropFlushNotOK, TESTSTATUS.ABORTED);
                                }
                            }
                            else
                            {
                                // Before the switch-off value is reached, the step aborts only
                                // after the computed timeout. The rate reported then is the
                                // peak-to-low spread over elapsed time.
                                if (curTimeIndex > endTimeFlushValveDrop)
                                {
                                    AddNamedValue(Strings.PressureDropRate, ConvertDoubleToString(actualAbsoluteMinusplusLeakage / curTimeIndex), Strings.MbarPerSecond, false, "PressureDropFlushValve", Limits.GetLimitRange("AllowedPressureDropRate"));
                                    SetTroubleShootingInfo(new string[] { "flush bypass valve defective or plugged", "Air valve block internally plugged", "ambient valve defective or plugged", "sensor EMS#1 defective" });
                                    AbortTest(Strings.SysPressNotReachedSwitchOffWithinTime, TESTSTATUS.ABORTED);
                                }
                            }
                            break;
                        // Same logic as CreatePressure_1. The results here are stored without a
                        // limit key, and the troubleshooting list also names parts of the wider
                        // system.
                        case (int)ProcedureSteps.CreatePressure_2:
                            if (Limits.GetLimitRange("OperatingSystemPressure").CompareTo(maxVal) > 0)
                            {
                                AddNamedValue(Strings.MaximumMeasuredSystemPressure, ConvertDoubleToString(maxVal), Strings.Mbar, false);
                                SetTroubleShootingInfo(new string[] { "pressure reg valve leaky or defective", "tube 1 plugged", "tube between pressure reg valve and electrolyte bottle plugged" });
                                AbortTest(Strings.ActSysPressHigherThanLimit, TESTSTATUS.ABORTED);
                                return;
                            }
                            else
                            {
                                if (Limits.GetLimitRange("MaxTimeReachOperatingSystemPressure").CompareTo(curTimeIndex) <= 0 && //OperatingPresure was reached within time
                                        Limits.GetLimitRange("OperatingSystemPressure").CompareTo(maxVal) == 0 &&
                                            Instrument.SendCommand(CEModule, "VALVE:GETACTUALSTATE? 1").GetDoubleParam(1) == 0) //Ambient valve is switched off
                                {
                                    _EvaluateSignal = false;
                                    AddNamedValue(Strings.TimeReachSysOperatingPress, ConvertDoubleToString(curTimeIndex), Strings.Seconds, true);
                                    AddNamedValue(Strings.MaximumMeasuredSystemPressure, ConvertDoubleToString(maxVal), Strings.Mbar, true);
                                    SetTestInformation(Strings.CreateSystemPressurePassed);
                                    Procedure.PerformNextStep();
                                    return;
                                }
                                else if (Limits.GetLimitRange("MaxTimeReachOperatingSystemPressure").CompareTo(curTimeIndex) > 0)
                                {
                                    AddNamedValue(Strings.TimeReachSysOperatingPress, ConvertDoubleToString(curTimeIndex), Strings.Seconds, false);
                                    AddNamedValue(Strings.MaximumMeasuredSystemPressure, ConvertDoubleToString(maxVal), Strings.Mbar, false);
                                    SetTroubleShootingInfo(new string[] { "air pump defective", "tube C plugged", "pressure reg valve defective or not responding",
                                        "tube between pressure reg valve and electrolyte bottle leaky", "electrolyte bottle open or leaky", "tube 5 leaky",
                                        "fill valve leaky", "tube 1 leaky", "sensor EMS#1 defective",  "air valve block leaky", "flush bypass valve leaky",
                                        "ambient valve leaky", "tube 4 leaky", "sensor EMS#4 leaky", "junction valve leaky" });
                                    AbortTest(Strings.SysPressNotCreatedWithinTime, TESTSTATUS.ABORTED);
                                    return;
                                }
                            }
                            break;
                        // Same two-phase check as TightnessTestUpToFlushValve. This time the step
                        // start has switched valves 8 and 9 on, and valve 10 too when the
                        // inlet-lift test is enabled. Results are stored under LeakPressureSystem.
                        case (int)ProcedureSteps.TightnessTestSystem:
                             if (_StableSystem == false)
                            {
                                if (Limits.GetLimitRange("AllowedTimeWaitForStableSystem").CompareTo(curTimeIndex) != 0)
                                {
                                    AddNamedValue(Strings.ElapsedTimeWaitForStableSysPress, ConvertDoubleToString(curTimeIndex), Strings.Seconds, false);
                                    _EvaluateSignal = false;
                                    SetTroubleShootingInfo(new string[] { "pressure reg valve defective or not responding", "tube between pressure reg valve and electrolyte bottle leaky", "electrolyte bottle open or leaky",
                                        "tube 5 leaky", "fill valve leaky", "tube 1 leaky", "sensor EMS#1 defective",  "air valve block leaky", "flush bypass valve leaky",
                                        "ambient valve leaky", "tube 4 leaky", "sensor EMS#4 leaky", "junction valve leaky" });
                                    AbortTest(Strings.TimeoutWaitingForStableSysPress, TESTSTATUS.ABORTED);
                                }
                                _StableSystem = CheckStableValue(dataY, 1.0, 100);
                                if (_StableSystem == true)
                                {
                                    _LowerBoundIndex = dataY.Length - 1;
                                    if (Limits.GetLimitRange("OperatingSystemPressure").CompareTo(dataY[_LowerBoundIndex - 1]) != 0)
                                    {
                                        AddNamedValue(Strings.SysPressStartTightnessTest, ConvertDoubleToString(dataY[_LowerBoundIndex - 1]), Strings.Mbar, false);
                                        SetTroubleShootingInfo(new string[] {"pressure reg valve defective or not responding", "tube between pressure reg valve and electrolyte bottle leaky", "electrolyte bottle open or leaky",
                                        "tube 5 leaky", "fill valve leaky", "tube 1 leaky", "sensor EMS#1 defective",  "air valve block leaky", "flush bypass valve leaky",
                                        "ambient valve leaky", "tube 4 leaky", "sensor EMS#4 leaky", "junction valve leaky" });
                                        AbortTest(Strings.SysPressNotValidForTightnessTest, TESTSTATUS.ABORTED);
                                    }
                                    else
                                    {
                                        AddNamedValue(Strings.SysPressStartTightnessTest, ConvertDoubleToString(dataY[_LowerBoundIndex - 1]), Strings.Mbar, true);
                                        SetTestInformation(Strings.SysPressValidForTightnessTest);
                                    }
                                }
                            }
                            else
                            {
                                double actualLeak = maxVal - minVal;
                                maxValue.UPPERLIMIT = Limits.GetLimitRange("AllowedPressureLeakRate").UPPERLIMIT * ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL);
                                maxValue.LOWERLIMIT = Limits.GetLimitRange("AllowedPressureLeakRate").LOWERLIMIT * ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL);
                                if (maxValue.CompareTo(actualLeak) != 0)
                                {
                                    _EvaluateSignal = false;
                                    AddNamedValue(Strings.PressureLeakRate, ConvertDoubleToString(actualLeak / curTimeIndex), Strings.MbarPerSecond, false, "LeakPressureSystem", Limits.GetLimitRange("AllowedPressureLeakRate"));
                                    SetTroubleShootingInfo(new string[] {"pressure reg valve defective or not responding", "tube between pressure reg valve and electrolyte bottle leaky", "electrolyte bottle open or leaky",
                                        "tube 5 leaky", "fill valve leaky", "tube 1 leaky", "sensor EMS#1 defective",  "air valve block leaky", "flush bypass valve leaky",
                                        "ambient valve leaky", "tube 4 leaky", "sensor EMS#4 leaky", "junction valve leaky" });
                                    AbortTest(Strings.LeakIsHigherThanTheLimit, TESTSTATUS.ABORTED);
                                }
                                else if(curTimeIndex >= ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL))
                                {
                                    AddNamedValue(Strings.PressureLeakRate, ConvertDoubleToString(actualLeak / curTimeIndex), Strings.MbarPerSecond, true, "LeakPressureSystem", Limits.GetLimitRange("AllowedPressureLeakRate"));
                                    SetTestInformation(Strings.LeakIsWithinTheLimit);
                                    _EvaluateSignal = false;
                                    // With the inlet-lift test enabled, valve 10 is switched off
                                    // with a wait of up to 5000 for event 15068. Then rinl is sent
                                    // with a wait of up to 40000 for 15550. A timeout on either
                                    // aborts with ERROR, and PerformNextStep is called after both
                                    // in either case.
                                    if (Values["EnableInletLiftTightnessTest"].VALUEVAL.ToUpper() == "YES")
                                    {
                                     if (CheckForTimeout(SendWaitEvent(CEModule, "valve:switch 10,0", 5000, new string[] { "15068" })))
                                            AbortTest(Strings.TimeoutDeactivateJunctionValve, TESTSTATUS.ERROR);
                                     if (CheckForTimeout(SendWaitEvent(CEModule, "rinl", 40000, new string[] { "15550" })))
                                             AbortTest(Strings.TimeoutRemoveVialFromInletLifter, TESTSTATUS.ERROR);
                                    }
                                    Procedure.PerformNextStep();
                                }
                            }
                           break;
                        // Same drop measurement as FlushValveDropPressure, with valve 8 on and
                        // valve 9 off from the step start.
                        case (int)ProcedureSteps.AmbientValveDropPressure:
                            double calculatedLeakage = maxVal - minVal;
                            double endTimeAmbientValveDrop = System.Math.Abs((ConvertStringToDouble(Values["PressureDropSwitchOffValue"].VALUEVAL) - maxVal)/ Limits.GetLimitRange("AllowedPressureDropRate").LOWERLIMIT) + 10.0;
                             if(minVal <= ConvertStringToDouble(Values["PressureDropSwitchOffValue"].VALUEVAL))
                            {
                                int curIndex = GetThresholdIndex(ConvertStringToDouble(Values["HighValueThreshold"].VALUEVAL), SubArray(dataY, _LowerBoundIndex, dataY.GetLength(0) - 1), true) + _LowerBoundIndex;
                                int endIndex = GetThresholdIndex(ConvertStringToDouble(Values["PressureDropSwitchOffValue"].VALUEVAL), SubArray(dataY, _LowerBoundIndex, dataY.GetLength(0) - 1), true) + _LowerBoundIndex;
                                double deltaTime = (endIndex - curIndex) * _SigColPressureSystem.SIGNALS[0].X_STEP;
                                double pressureDropRate = System.Math.Abs((dataY[curIndex] - dataY[endIndex]) / deltaTime);
                                _EvaluateSignal = false;
                                
                                if (Limits.GetLimitRange("AllowedPressureDropRate").CompareTo(pressureDropRate) == 0)
                                {
                                    AddNamedValue(Strings.PressureDropRate, ConvertDoubleToString(pressureDropRate), Strings.MbarPerSecond, true, "PressureDropAmbientValve", Limits.GetLimitRange("AllowedPressureDropRate"));
                                    SetTestInformation(Strings.SysPressReachedSwitchOffPressDropAmbientOK);
                                    // This is the last step, so a pass finishes the whole test
                                    // with PASSED instead of moving on.
                                    TestAutomation.Finish(TESTSTATUS.PASSED);
                                }
                                else
                                {
                                    AddNamedValue(Strings.PressureDropRate, ConvertDoubleToString(pressureDropRate), Strings.MbarPerSecond, false, "PressureDropAmbientValve", Limits.GetLimitRange("AllowedPressureDropRate"));
                                    SetTroubleShootingInfo(new string[] { "flush bypass valve defective or plugged", "Air valve block internally plugged", "ambient valve defective or plugged", "sensor EMS#1 defective" });
                                    AbortTest(Strings.SysPressReachedSwitchOffPressDropAmbientNotOK, TESTSTATUS.ABORTED);
                                }
                            }
                            else
                            {
                                if (curTimeIndex > endTimeAmbientValveDrop)
                                {
                                    AddNamedValue(Strings.PressureDropRate, ConvertDoubleToString(calculatedLeakage / curTimeIndex), Strings.MbarPerSecond, false, "PressureDropAmbientValve", Limits.GetLimitRange("AllowedPressureDropRate"));
                                    SetTroubleShootingInfo(new string[] { "flush bypass valve defective or plugged", "Air valve block internally plugged", "ambient valve defective or plugged", "sensor EMS#1 defective" });
                                    AbortTest(Strings.SysPressNotReachedSwitchOffWithinTime, TESTSTATUS.ABORTED);
                                }
                            }
                            break;
                    }
                } // if _EvaluateSignal
            }
        }

        /// <summary>
        /// Handles each step change. It updates progress, clears _StableSystem, and then uses
        /// Procedure.CurrentStepIndex to send that step's module commands. Steps judged from their
        /// start also get the window bound moved to the end of the curve and evaluation switched
        /// on.
        /// </summary>
        private void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);
            _StableSystem = false;
            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.VerifyPressurelessSystem:
                    // The first step discards any previous curve, so the next signal packet builds
                    // a new collection, and starts the window at index 0.
                    _SigColPressureSystem = null;
                    _LowerBoundIndex = 0;
                    _StableSystem = false;
                    Instrument.SendCommand(CEModule, "PRSC 1");
                    Instrument.SendCommand(CEModule, "PRSC 0");
                    // Opens RDSIGMON and restarts monitoring: off, select signal 11 (the only ID
                    // the signal handler keeps), set time 10, then on. TestAutomation_Finished
                    // reverses this.
                    Instrument.OpenChannel(CEModule, "RDSIGMON");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                    Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 11");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");
                    // Evaluation starts at once for this step, unlike the pressure-build steps.
                    _EvaluateSignal = true;
                    break;
                // Only PRSC 1 is sent. Evaluation waits for the ES 15051 event handled in
                // IRPPressureSystem_OnEvent.
                case (int)ProcedureSteps.CreatePressure_1:
                    Instrument.SendCommand(CEModule, "PRSC 1");
                    break;
                // A false result from DeactivateValves aborts with ERROR, and the remaining lines
                // of the case still run.
                case (int)ProcedureSteps.TightnessTestUpToFlushValve:
                    Instrument.SendCommand(CEModule, "PRSC 2");
                    if (!DeactivateValves())
                        AbortTest(Strings.TimeoutDeactivateValves, TESTSTATUS.ERROR);
                    // Reading SIGNALS[0] needs the curve built in earlier steps. The bound goes to
                    // the current last sample, so the stability wait is timed from now.
                    _LowerBoundIndex = _SigColPressureSystem.SIGNALS[0].GetSignalDataY().Length - 1;
                    _EvaluateSignal = true;
                    break;
                // Valves are deactivated and valve 8 switched on before the bound is set, so the
                // window's peak and the drop timeout come from samples after this point.
                case (int)ProcedureSteps.FlushValveDropPressure:
                    if (!DeactivateValves())
                        AbortTest(Strings.TimeoutDeactivateValves, TESTSTATUS.ERROR);
                    Instrument.SendCommand(CEModule, "valve:switch 8,1"); //Switch valve #8 on
                    _LowerBoundIndex = _SigColPressureSystem.SIGNALS[0].GetSignalDataY().Length - 1;
                    _EvaluateSignal = true;
                    break;
                // As in CreatePressure_1, evaluation waits for the event.
                case (int)ProcedureSteps.CreatePressure_2:
                    Instrument.SendCommand(CEModule, "PRSC 1");
                    break;
                case (int)ProcedureSteps.TightnessTestSystem:
                    Instrument.SendCommand(CEModule, "PRSC 2");
                    if (!DeactivateValves())
                        AbortTest(Strings.TimeoutDeactivateValves, TESTSTATUS.ERROR);
                    if (Values["EnableInletLiftTightnessTest"].VALUEVAL.ToUpper() == "YES")
                    {
                        // With the inlet-lift test enabled, a vial is loaded using the VialPos of
                        // the VialN entry in _UsedVialsList, waiting up to 40000 for event 15550.
                        // Then valve 10 is switched on, waiting up to 5000 for 15069. Either
                        // timeout aborts with ERROR.
                        if(CheckForTimeout(SendWaitEvent(CEModule, "Vialhandler:Loadvial 1,3," + _UsedVialsList["VialN"].VialPos, 40000, new string[] { "15550" })))
                            AbortTest(Strings.TimeoutSealingInletLifter, TESTSTATUS.ERROR);
                        if (CheckForTimeout(SendWaitEvent(CEModule, "valve:switch 10,1", 5000, new string[] { "15069" })))
                            AbortTest(Strings.TimeoutActivateJunctionValve, TESTSTATUS.ERROR);
                    }
                    // Valves 9 and 8 are switched on after the optional inlet-lift commands and
                    // before the window bound is set.
                    Instrument.SendCommand(CEModule, "valve:switch 9,1"); //Switch valve #9 on  (Flush valve to atmosphere)
                    Instrument.SendCommand(CEModule, "valve:switch 8,1"); //Switch valve #8 on 
                    _LowerBoundIndex = _SigColPressureSystem.SIGNALS[0].GetSignalDataY().Length - 1;
                    _EvaluateSignal = true;
                    break;
                // For the final drop, valve 8 is switched on and valve 9 off, the reverse of the
                // valve 9 setting in TightnessTestSystem.
                case (int)ProcedureSteps.AmbientValveDropPressure:
                    if (!DeactivateValves())
                        AbortTest(Strings.TimeoutDeactivateValves, TESTSTATUS.ERROR);
                    Instrument.SendCommand(CEModule, "valve:switch 8,1"); //Switch valve #8 on 
                    Instrument.SendCommand(CEModule, "valve:switch 9,0"); //Switch valve #9 off
                    _LowerBoundIndex = _SigColPressureSystem.SIGNALS[0].GetSignalDataY().Length - 1;
                    _EvaluateSignal = true;
                    break;
            }
        }
  #endregion
    }
}
