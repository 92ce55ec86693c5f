/*
 * Runs the vacuum system part of the final test as four procedure steps: releasing vacuum,
 * building operating vacuum, a tightness (leak) test, and a drop test through the empty valve.
 * Procedure_NextStep configures the valves and the pressure sensor mode for each step, then resets
 * _LowerBoundIndex and sets _EvaluateSignal. The system vacuum signal (ID 12) arrives every 10 ms
 * and is appended to a single graph signal. Whenever evaluation is on, each packet re-evaluates
 * the window from _LowerBoundIndex to the newest point against limits and values, then either
 * advances, passes, aborts or waits for more data. In CreateVacuum, evaluation starts only after
 * the instrument's empty-signal event.
 */
using System;
using System.Windows.Forms;
using G7101A.Resources;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.Analysis;
using Agilent.LabDeviceToolkit.Windows.Forms;
using SignalData = Agilent.LabDeviceToolkit.IO.LCSignalData;
using EventData = Agilent.LabDeviceToolkit.IO.LCEventData;

namespace G7101A
{
    /// <summary>
    /// Processes vacuum system part of final test.
    /// </summary>
    public class IRPVacuumSystem : G7101AFinalTestBaseClass
    {
        /// <summary>
        /// Indices compared against Procedure.CurrentStepIndex in both the signal handler and the
        /// step handler, so their order must match the procedure.
        /// </summary>
        private enum ProcedureSteps
        { 
            VerifyVacuumlessSystem=0,
            CreateVacuum=1,
            TightnessTest=2,
            EmptyValveDropVacuum=3
        }

        /// <summary>
        /// Holds one graph signal, the system vacuum, which is created by the first packet after
        /// VerifyVacuumlessSystem resets it to null.
        /// </summary>
        private SIGNALCOLLECTION _SigColVacuumSystem;
        /// <summary>
        /// Gates all limit checks in the signal handler: each step sets it when its measurement
        /// window starts and clears it once that step has reached a verdict.
        /// </summary>
        private bool _EvaluateSignal;
        /// <summary>
        /// False until the tightness step has seen a stable vacuum. Procedure_NextStep resets it on
        /// every step.
        /// </summary>
        private bool _StableSystem;
        /// <summary>
        /// Index of the first sample in the current evaluation window. Elapsed time, min and max,
        /// and threshold indices are all measured from here.
        /// </summary>
        private int _LowerBoundIndex;
        
        public IRPVacuumSystem()
        {
            IsTest = true;
            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            OnSignalData += new EventHandler<ComponentDataEventArgs>(IRPVacuumSystem_OnSignalData);
            OnEvent += new EventHandler<ComponentDataEventArgs>(IRPVacuumSystem_OnEvent);
            Automation.Initializing += new EventHandler(Automation_Initializing);
        }

        void Automation_Initializing(object sender, EventArgs e)
        {
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        protected override void Start()
        {
        }

        /// <summary>
        /// On finish, the monitor is stopped and its channel closed in that order, and the valves
        /// are deactivated whatever the outcome.
        /// </summary>
        private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
            Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");
            Instrument.CloseChannel(CEModule, "RDSIGMON");
            DeactivateValves();
            CalculateAndSetTestProgress(true);            
        }

        private void IRPVacuumSystem_OnEvent(object sender, ComponentDataEventArgs e)
        {
            if (!TestAutomation.IsRunning)
                return;
            
            EventData EventData = e.Data as EventData;
            // Only CreateVacuum reacts to events. The other steps start their windows in
            // Procedure_NextStep.
            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.VerifyVacuumlessSystem:
                    break;
                case (int)ProcedureSteps.CreateVacuum:
                    // Event type "ES" with code 15053 starts the CreateVacuum window at the newest
                    // sample, so time-to-vacuum is counted from this event rather than from the
                    // start of the step.
                    if (EventData.EventType.ToUpper() == "ES" && EventData.CodeNumber == 15053) //empty signal
                    {
                        _LowerBoundIndex = _SigColVacuumSystem.SIGNALS[0].GetSignalDataY().Length - 1;
                        _EvaluateSignal = true;
                    }
                    break;
                case (int)ProcedureSteps.TightnessTest:
                    break;
                case (int)ProcedureSteps.EmptyValveDropVacuum:
                    break;
                default:
                    break;
            }
        }

        private void IRPVacuumSystem_OnSignalData(object sender, ComponentDataEventArgs e)
        {
            if (!TestAutomation.IsRunning)
                return;
            SignalData sigData = e.Data as SignalData;
            // Only the system vacuum signal (ID 12) is used, and every other ID is discarded
            // before the lock is taken.
            if (sigData.SignalID != 12) //system vacuum signal, see Syscom manuel 1-65f
                return;

            lock (_LockFinishTest)
            {
                // The first packet only builds the graph and sets the time step from its interval
                // (10 ms gives 0.01 s). Its own samples are returned without being stored.
                if (_SigColVacuumSystem == null)
                {
                    _SigColVacuumSystem = TestResult.SIGNALCOLLECTIONS.Add(Strings.SystemVacuum);
                    _SigColVacuumSystem.X_LABEL = Strings.TimeInSeconds;
                    _SigColVacuumSystem.Y_LABEL = Strings.VacuumInMbar;
                    _SigColVacuumSystem.SET_GRAPH_YAXIS_SCALE(-500, 100);
                    _SigColVacuumSystem.AddSignal(Strings.ActualSystemVacuum, System.Drawing.Color.Blue);
                    if (!_SigColVacuumSystem.SIGNALS[0].X_STEPSpecified)
                        _SigColVacuumSystem.SIGNALS[0].SET_XSTEP(0, (double)sigData.Interval / 1000.0);
                    return;
                }
                // A scale above 1 is inverted before ScaledDataPoints is read, so 100 becomes
                // 0.01.
                if (sigData.Scale > 1)
                    sigData.Scale = 1 / sigData.Scale;
                _SigColVacuumSystem.SIGNALS[0].AddDataPointsY(sigData.ScaledDataPoints);
                // Each packet appends its data but is evaluated only while a step's window is
                // open.
                if (_EvaluateSignal)
                {
                    // Elapsed time is the step multiplied by the number of samples from the window
                    // start: with X_STEP 0.01 s, 2000 stored samples and _LowerBoundIndex 1500,
                    // time is 0.01 * 500 = 5 s.
                    double time = _SigColVacuumSystem.SIGNALS[0].X_STEP * (_SigColVacuumSystem.SIGNALS[0].GetSignalDataY().GetLength(0) - _LowerBoundIndex);
                    // Extremes are taken over the window only, from _LowerBoundIndex to the last
                    // stored sample. The vacuum is negative mbar, so minPressure is the deepest
                    // vacuum.
                    double maxPressure = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(_SigColVacuumSystem.SIGNALS[0].GetSignalDataY(), _LowerBoundIndex, _SigColVacuumSystem.SIGNALS[0].GetSignalDataY().GetLength(0) - 1);
                    double minPressure = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(_SigColVacuumSystem.SIGNALS[0].GetSignalDataY(), _LowerBoundIndex, _SigColVacuumSystem.SIGNALS[0].GetSignalDataY().GetLength(0) - 1);

                    switch (Procedure.CurrentStepIndex)
                    {
                        // In this step, each sample of the packet is checked against
                        // AllowedVacuumToStart until one is in range or the time value
                        // TimeForVacuumlessSystem has elapsed.
                        case (int)ProcedureSteps.VerifyVacuumlessSystem:
                            //check the vacuumsystem to see if its below the maximum allowed vacuum before we start
                            //values [213201] on [Wastevalve] AllowedVacuumToStart  
                            foreach (double val in sigData.ScaledDataPoints)
                            {
                                double measVac = (double)val;
                                // The code treats a CompareTo result of 0 as in range, and that is
                                // the pass condition used throughout this class.
                                if (Limits.GetLimitRange("AllowedVacuumToStart").CompareTo(measVac) == 0)
                                {
                                    _EvaluateSignal = false;
                                    //switch waste valve off
                                    Instrument.SendCommand(CEModule, "VALVE:SWITCH 3,0");
                                    SetTestInformation(Strings.SysVacReachedValueWithinTime);
                                    AddNamedValue(Strings.SysVacValueAfterVacRelease, ConvertDoubleToString(measVac), Strings.Mbar, true);
                                    AddNamedValue(Strings.NeededTime, ConvertDoubleToString(time), Strings.Seconds, true);
                                    // This break leaves only the foreach, and the switch's break
                                    // follows.
                                    Procedure.PerformNextStep();
                                    break;
                                }
                                else if (time >= ConvertStringToDouble(Values["TimeForVacuumlessSystem"].VALUEVAL))
                                {
                                    // When time reaches the limit before any sample is in range,
                                    // both values are recorded as failed and the test aborts with
                                    // troubleshooting hints.
                                    _EvaluateSignal = false;
                                    AddNamedValue(Strings.SysVacValueAfterVacRelease, ConvertDoubleToString(measVac), Strings.Mbar, false);
                                    AddNamedValue(Strings.NeededTime, ConvertDoubleToString(time), Strings.Seconds, false);
                                    SetTroubleShootingInfo("EMS#2 defective", "tube between vacuum valve and waste bottle plugged", "tube '6' plugged", "empty valve not responding or defective", "tube 'A' plugged", "replenish needle 'A' plugged");
                                    AbortTest(Strings.TimeoutSysVacRelease, TESTSTATUS.ERROR);
                                    break;
                                }
                            }
                            break;
                        // The order of checks matters: a minimum below the OperatingSystemVacuum
                        // range fails at once, and only when this window's time satisfies
                        // MaxTimeReachOperatingSystemVacuum can the step pass. Otherwise the step
                        // aborts for taking too long.
                        case (int)ProcedureSteps.CreateVacuum:
                            //verification of max Vacuum
                            if (Limits.GetLimitRange("OperatingSystemVacuum").CompareTo(minPressure) < 0)
                            {
                                AddNamedValue(Strings.MaximumMeasuredSystemVacuum, ConvertDoubleToString(minPressure), Strings.Mbar, false);
                                SetTroubleShootingInfo("EMS#2 defective", "tube between vacuum valve and waste bottle plugged"
                                    , "vacuum valve not responding or defective");
                                AbortTest(Strings.ActSysVacHigherThanLimit, TESTSTATUS.ERROR);
                            }
                            else if (Limits.GetLimitRange("MaxTimeReachOperatingSystemVacuum").CompareTo(time) <= 0)
                            {
                                // The pass also requires valve 2's reported state to be 0, so an
                                // in-range vacuum with valve 2 still reporting another state keeps
                                // the window open for the next packet.
                                if (Limits.GetLimitRange("OperatingSystemVacuum").CompareTo(minPressure) == 0
                                    && 0 == Instrument.SendCommand(CEModule, "VALVE:GETACTUALSTATE? 2").GetDoubleParam(1))
                                {
                                    _EvaluateSignal = false;
                                    AddNamedValue(Strings.TimeReachSysOperatingVac, ConvertDoubleToString(time), Strings.Seconds, true,
                                        "TimeToCreateSysVacuum", Limits.GetLimitRange("MaxTimeReachOperatingSystemVacuum"));
                                    AddNamedValue(Strings.MaximumMeasuredSystemVacuum, ConvertDoubleToString(minPressure), Strings.Mbar, true);
                                    SetTestInformation(Strings.CreateSystemVacuumPassed);
                                    Procedure.PerformNextStep();
                                }
                            }
                            else
                            {
                                AddNamedValue(Strings.TimeReachSysOperatingVac, ConvertDoubleToString(time), Strings.Seconds, false,
                                        "TimeToCreateSysVacuum", Limits.GetLimitRange("MaxTimeReachOperatingSystemVacuum"));
                                AddNamedValue(Strings.MaximumMeasuredSystemVacuum, ConvertDoubleToString(minPressure), Strings.Mbar, false);
                                SetTroubleShootingInfo("air pump defective", "tube 'D' plugged or leaky", "vacuum valve not responding or defective", "EMS#2 defective", "tube '2' plugged or leaky", "waste bottle open or leaking", "tube between vacuum valve and waste bottle leaky", "tube 6 leaky", "empty valve leaky", "blue capillary leaky", "fall valve leaky");
                                AbortTest(Strings.VacuumNotBeWithinTimeLimit, TESTSTATUS.ERROR);
                            }
                            break;
                        case (int)ProcedureSteps.TightnessTest:
                            // The tightness step has two phases: first wait for a stable vacuum,
                            // then measure the leak from the point where it became stable.
                            if (!_StableSystem)
                            {
                                // Leaving the AllowedTimeWaitForStableSystem range ends the wait
                                // with ERROR.
                                if (Limits.GetLimitRange("AllowedTimeWaitForStableSystem").CompareTo(time) != 0)
                                {
                                    //not stable enough
                                    AddNamedValue(Strings.ElapsedTimeWaitForStableSysVac, ConvertDoubleToString(time), Strings.Seconds, false);
                                    _EvaluateSignal = false;
                                    SetTroubleShootingInfo("vacuum valve not responding or defective", "EMS#2 defective", "tube '2' leaky",
                                        "waste bottle open or leaking", "tube between vacuum valve and waste bottle leaky",
                                        "tube 6 leaky", "empty valve leaky", "blue capillary leaky", "fall valve leaky");
                                    AbortTest(Strings.TimeoutWaitingForStableSysVac, TESTSTATUS.ERROR);
                                }
                                // CheckStableValue is given the whole signal with arguments 1 and
                                // 100. Its result decides whether the leak phase starts.
                                _StableSystem = CheckStableValue(_SigColVacuumSystem.SIGNALS[0].GetSignalDataY(), 1, 100);
                                if (_StableSystem)
                                {
                                    // The window restarts at the stable point, so leak time and
                                    // the rise in vacuum exclude the settling period. The vacuum
                                    // checked is the sample just before the new start.
                                    _LowerBoundIndex = _SigColVacuumSystem.SIGNALS[0].GetSignalDataY().Length - 1;
                                    if (Limits.GetLimitRange("OperatingSystemVacuum").CompareTo(_SigColVacuumSystem.SIGNALS[0].GetSignalDataY()[_LowerBoundIndex - 1]) != 0)
                                    {
                                        AddNamedValue(Strings.SysVacStartTightnessTest, ConvertDoubleToString(_SigColVacuumSystem.SIGNALS[0].GetSignalDataY()[_LowerBoundIndex - 1]), Strings.Mbar, false);
                                        SetTroubleShootingInfo("vacuum valve not responding or defective", "EMS#2 defective", "tube '2' leaky",
                                        "waste bottle open or leaking", "tube between vacuum valve and waste bottle leaky",
                                        "tube 6 leaky", "empty valve leaky", "blue capillary leaky", "fall valve leaky");
                                        AbortTest(Strings.SysVacNotValidForTightnessTest, TESTSTATUS.ERROR);
                                    }
                                    else
                                    {
                                        AddNamedValue(Strings.SysVacStartTightnessTest, ConvertDoubleToString(_SigColVacuumSystem.SIGNALS[0].GetSignalDataY()[_LowerBoundIndex - 1]), Strings.Mbar, true);
                                        SetTestInformation(Strings.SysVacValidForTightnessTest);
                                    }
                                }
                            }
                            else
                            {
                                // The leak is the rise over the window, max minus min. Its limit
                                // scales the allowed rate by the test duration: a rate range 0 to
                                // 0.5 mbar/s with TimeForTightnessTest 60 s gives 0 to 30 mbar.
                                double vacuumIncrease = maxPressure - minPressure;
                                LIMITRANGE leakLimit = new LIMITRANGE();
                                leakLimit.UPPERLIMIT = Limits.GetLimitRange("AllowedVacuumLeakRate").UPPERLIMIT * ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL);
                                leakLimit.LOWERLIMIT = Limits.GetLimitRange("AllowedVacuumLeakRate").LOWERLIMIT * ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL);
                                // An out-of-range rise aborts at once, even before the full test
                                // time has elapsed. The rate reported is the rise divided by the
                                // elapsed time.
                                if (leakLimit.CompareTo(vacuumIncrease) != 0)
                                {
                                    _EvaluateSignal = false;
                                    AddNamedValue(Strings.VacuumLeakRate, ConvertDoubleToString(vacuumIncrease / time), Strings.MbarPerSecond,
                                        false, "LeakVacuumSystem", Limits.GetLimitRange("AllowedVacuumLeakRate"));
                                    SetTroubleShootingInfo("vacuum valve not responding or defective", "EMS#2 defective", "tube '2' leaky",
                                        "waste bottle open or leaking", "tube between vacuum valve and waste bottle leaky",
                                        "tube 6 leaky", "empty valve leaky", "blue capillary leaky", "fall valve leaky");
                                    AbortTest(Strings.LeakIsHigherThanTheLimit, TESTSTATUS.ERROR);
                                }
                                else if (time >= ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL))
                                {
                                    // The test passes only when the full TimeForTightnessTest has
                                    // elapsed without the rise leaving the range.
                                    AddNamedValue(Strings.VacuumLeakRate, ConvertDoubleToString(vacuumIncrease / time), Strings.MbarPerSecond, true,
                                        "LeakVacuumSystem", Limits.GetLimitRange("AllowedVacuumLeakRate"));
                                    SetTestInformation(Strings.LeakIsWithinTheLimit);
                                    _EvaluateSignal = false;
                                    Procedure.PerformNextStep();
                                }
                            }
                            break;
                        case (int)ProcedureSteps.EmptyValveDropVacuum:
                            double vacuumIncrease2 = maxPressure - minPressure;
                            // Timeout is the time the drop would take at the slowest allowed rate,
                            // plus 10 s: with a switch-off value of -50, a min of -400 and a lower
                            // rate of 10, it is |(-50 + 400) / 10| + 10 = 45 s.
                            double timeout = System.Math.Abs((ConvertStringToDouble(Values["VacuumDropSwitchOffValue"].VALUEVAL) - minPressure) / Limits.GetLimitRange("AllowedVacuumDropRate").LOWERLIMIT) + 10;
                            // The step is judged once the window's maximum reaches
                            // VacuumDropSwitchOffValue. Before that, it only checks the timeout.
                            if ((maxPressure >= ConvertStringToDouble(Values["VacuumDropSwitchOffValue"].VALUEVAL)))
                            {
                                // GetThresholdIndex is applied to the window sub-array for
                                // HighValueThreshold and for the switch-off value. Adding
                                // _LowerBoundIndex turns each result back into an index into the
                                // whole signal.
                                int idxOfMax = GetThresholdIndex(ConvertStringToDouble(Values["HighValueThreshold"].VALUEVAL), SubArray(_SigColVacuumSystem.SIGNALS[0].GetSignalDataY(), _LowerBoundIndex, _SigColVacuumSystem.SIGNALS[0].GetSignalDataY().GetLength(0) - 1), false) + _LowerBoundIndex;
                                int idxMinPressure = GetThresholdIndex(ConvertStringToDouble(Values["VacuumDropSwitchOffValue"].VALUEVAL), SubArray(_SigColVacuumSystem.SIGNALS[0].GetSignalDataY(), _LowerBoundIndex, _SigColVacuumSystem.SIGNALS[0].GetSignalDataY().GetLength(0) - 1), false) + _LowerBoundIndex;
                                // The rate is the value change between the two indices divided by
                                // their time gap: indices 1200 and 1700 with a step of 0.01 s give
                                // 5 s, and values -300 and -50 give |(-300 + 50) / 5| = 50 mbar/s.
                                double timeForMaxDrop = (idxMinPressure - idxOfMax) * _SigColVacuumSystem.SIGNALS[0].X_STEP;
                                double vacuumDrop = System.Math.Abs((_SigColVacuumSystem.SIGNALS[0].GetSignalDataY()[idxOfMax] - _SigColVacuumSystem.SIGNALS[0].GetSignalDataY()[idxMinPressure]) / timeForMaxDrop);
                                _EvaluateSignal = false;
                                // Reaching this point is the last step, so an in-range drop rate
                                // finishes the whole test as PASSED.
                                if (Limits.GetLimitRange("AllowedVacuumDropRate").CompareTo(vacuumDrop) == 0)
                                {
                                    AddNamedValue(Strings.VacuumDropRate, ConvertDoubleToString(vacuumDrop), Strings.MbarPerSecond, true,
                                        "VacuumDropRate", Limits.GetLimitRange("AllowedVacuumDropRate"));
                                    SetTestInformation(Strings.VacReachedSwitchOffVacDropOK);
                                    TestAutomation.Finish(TESTSTATUS.PASSED);
                                }
                                else
                                {
                                    AddNamedValue(Strings.VacuumDropRate, ConvertDoubleToString(vacuumDrop), Strings.MbarPerSecond, false,
                                        "VacuumDropRate", Limits.GetLimitRange("AllowedVacuumDropRate"));
                                    SetTroubleShootingInfo("tube '6' plugged", "empty valve not responding or defective", "tube 'A' plugged or leaky", "replenish needle 'A' plugged or fitting leaky", "fill valve leaky or not responding");
                                    AbortTest(Strings.VacReachedSwitchOffVacDropNotOK, TESTSTATUS.ERROR);
                                }
                            }
                            else if (time > timeout)
                            {
                                // On timeout, the reported rate is the window's rise divided by
                                // elapsed time, because the crossing indices are not available.
                                AddNamedValue(Strings.VacuumDropRate, ConvertDoubleToString(vacuumIncrease2 / time), Strings.MbarPerSecond, false,
                                        "VacuumDropRate", Limits.GetLimitRange("AllowedVacuumDropRate"));
                                SetTroubleShootingInfo("tube between vacuum valve and waste bottle plugged", "tube '6' plugged",
                                    "empty valve not responding or defective", "tube 'A' plugged", "replenish needle 'A' plugged");
                                AbortTest(Strings.SysVacNotReachedSwitchOffWithinTime, TESTSTATUS.ERROR);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);
            // Every step starts with the stable flag cleared, so a later tightness step always
            // begins in its waiting phase.
            _StableSystem = false;
            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.VerifyVacuumlessSystem:
                    // Dropping the graph makes the first packet of this run create a new
                    // collection, and the window starts at sample 0.
                    _SigColVacuumSystem = null;
                    _LowerBoundIndex = 0;
                    _StableSystem = false;
                    //send pressure sensor into pneumatic state

                    Instrument.SendCommand(CEModule, "PRSC 1");
                    //then go into normal state again
                    Instrument.SendCommand(CEModule, "PRSC 0");
                    // switch vacuum valve on
                    //goto vacuumlessState
                    Instrument.SendCommand(CEModule, "VALVE:SWITCH 3,1");
                    //start signal monitor for index 12 (sys vac) and start it with polling frequency 10ms
                    Instrument.OpenChannel(CEModule, "RDSIGMON");
                    // The monitor is switched off before its signal set and the 10 ms period are
                    // changed, and then switched on again. It stays on until
                    // TestAutomation_Finished.
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 0"); //first ensure signal monitor is off
                    Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 12"); //send system vacuum data
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10"); //adjust timer to 10ms polling
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 1"); //turn on the signal (is turned off at end of test)
                    if (_SigColVacuumSystem == null)
                        _LowerBoundIndex = 0;
                    else
                        _LowerBoundIndex = _SigColVacuumSystem.SIGNALS[0].GetSignalDataY().Length - 1;
                    // Evaluation is enabled at once here. In the next step, it waits for the
                    // empty-signal event instead.
                    _EvaluateSignal = true;
                    break;
                case (int)ProcedureSteps.CreateVacuum:
                    //send pressuresensor into vacuumlessState
                    Instrument.SendCommand(CEModule, "PRSC 1");
                    break;
                case (int)ProcedureSteps.TightnessTest:
                    // The valves are deactivated before the leak window opens. If deactivation
                    // fails, the test aborts but the window is still set below.
                    Instrument.SendCommand(CEModule, "PRSC 2");
                    if (!DeactivateValves())
                    {
                        AbortTest(Strings.TimeoutDeactivateValves, TESTSTATUS.ERROR);
                    }
                    // Uses the graph built in earlier steps, so this step depends on samples
                    // having arrived since VerifyVacuumlessSystem.
                    _LowerBoundIndex = _SigColVacuumSystem.SIGNALS[0].GetSignalDataY().Length - 1;
                    _EvaluateSignal = true;
                    break;
                case (int)ProcedureSteps.EmptyValveDropVacuum:
                    //remove vial from ReplenishStack 
                    if (!IsModuleTest)
                        if (CheckForTimeout(SendWaitEvent(CEModule, "rrpl", 40000, new string[] { "15550" })))
                            AbortTest(Strings.TimeoutRemoveVialFromReplenishLifter, TESTSTATUS.ERROR);

                    if (!DeactivateValves())
                    {
                        AbortTest(Strings.TimeoutDeactivateValves, TESTSTATUS.ERROR);
                    }
                    // Valve 4 is switched on only after the valves are deactivated, and the window
                    // starts at the newest sample so the drop is measured from this point.
                    Instrument.SendCommand(CEModule, "valve:switch 4,1");
                    _LowerBoundIndex = _SigColVacuumSystem.SIGNALS[0].GetSignalDataY().Length - 1;
                    _EvaluateSignal = true;
                    break;
                default:
                    break;
            }
        }
    }
}
