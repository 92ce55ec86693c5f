/*
 * Runs a three-step test that checks a replenish level-sensing vacuum and a fill valve by watching
 * streamed sensor signals. Each time the procedure advances, Procedure_NextStep sets up the
 * instrument, sets _LowerBoundIndex to the start of a fresh evaluation window and turns on
 * _EvaluateSignal. Incoming signal packets are routed by signal id to one of two processors. Each
 * processor appends the points to a result trace and, while evaluation is on, measures the elapsed
 * window time against limits. The processors then either advance the procedure, abort the test or
 * finish it as passed. TestAutomation_Finished then stops signal monitoring and deactivates the
 * valves.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Analysis;
using G7101A.Resources;

namespace G7101A
{
    public class IRPLevelSensing : G7101AFinalTestBaseClass
    {

        /// <summary>
        /// The numeric values are compared with Procedure.CurrentStepIndex, so the member order
        /// must match the order of the procedure's steps.
        /// </summary>
        private enum ProcedureSteps {
            CheckVacuumOpenValve = 0,
            CheckVacuumClosedValve,
            CheckFillValve
        }

        /// <summary>
        /// These ids match the numbers sent with RAWD:CSIGMON:SET when each step picks the signal
        /// to monitor.
        /// </summary>
        private const int ReplenishLevelSenseSignalId = 13;
        private const int SysPressSignalId = 11;

        /// <summary>
        /// The trace of the level-sensing signal, created lazily from the first level packet and
        /// dropped again when the first step starts.
        /// </summary>
        SIGNALCOLLECTION _SigColLevelSensing;
        SIGNALCOLLECTION _SigColSystemPressure;
        /// <summary>
        /// Set by CheckStableValue once a step's signal has settled; reset at every step change so
        /// each step waits for its own stable reading.
        /// </summary>
        bool _StableSystem;
        /// <summary>
        /// Gates limit evaluation; cleared as soon as a step reaches a verdict so later packets are
        /// only stored, not judged again.
        /// </summary>
        bool _EvaluateSignal;
        /// <summary>
        /// Index into the current trace where the current step's evaluation window begins; elapsed
        /// time and min/max are measured from here.
        /// </summary>
        int _LowerBoundIndex;

        public IRPLevelSensing()
            : base()
        {
            IsTest = true;
            // The procedure step handler is attached later in Automation_Initializing, while these
            // handlers are attached at construction.
            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            OnSignalData += new EventHandler<ComponentDataEventArgs>(IRPLevelSensing_OnSignalData);
            Automation.Initializing += new EventHandler(Automation_Initializing);
        }

        private void Automation_Initializing(object sender, EventArgs e)
        {
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);


        }

        /// <summary>
        /// Intentionally empty; the test is driven by procedure step events and incoming signal
        /// packets rather than by Start.
        /// </summary>
        protected override void Start()
        {
        }

        void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            // Turns signal monitoring off, removes the monitored signal selection and closes the
            // channel opened in the first step, so the stream stops on any finish, passed or
            // aborted.
            Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
            Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");
            Instrument.CloseChannel(CEModule, "RDSIGMON");

            DeactivateValves();

            // In a full instrument test a vial was loaded in the first step; here the test sends
            // rrpl and waits up to 40 s for event 15550. On a timeout the test aborts with an
            // error about removing the vial from the replenish lifter.
            if (!IsModuleTest)
            {
                if (CheckForTimeout( SendWaitEvent(CEModule, "rrpl", 40000, "15550")))
                {
                    AbortTest(Strings.TimeoutRemoveVialFromReplenishLifter, TESTSTATUS.ERROR);
                }
            }

            CalculateAndSetTestProgress(TestFinished: true);
        }

        void IRPLevelSensing_OnSignalData(object sender, ComponentDataEventArgs e)
        {
            // Packets arriving after the test stops are ignored, so they neither extend traces nor
            // trigger verdicts.
            if (!TestAutomation.IsRunning)
                return;

            LCSignalData singleSignal = e.Data as Agilent.LabDeviceToolkit.IO.LCSignalData;

            // A scale above 1 is inverted into a multiplier, e.g. 1000 becomes 0.001, so
            // ScaledDataPoints are read with a scale of at most 1.
            if (singleSignal.Scale > 1)
            {
                singleSignal.Scale = 1 / singleSignal.Scale;
            }

            // Dispatch runs under _LockFinishTest, so packet handling cannot interleave with any
            // other code that locks the same object.
            lock (_LockFinishTest)
            {
                switch (singleSignal.SignalID)
                {
                    case ReplenishLevelSenseSignalId:
                        ProcessReplenishLevelSensorValues(singleSignal);
                        break;
                    case SysPressSignalId:
                        ProcessSystemPressureSensorValues(singleSignal);
                        break;
                }
            }
        }

        private void ProcessReplenishLevelSensorValues(LCSignalData data)
        {
            // The packet that creates the collection only sets it up; its points are not stored,
            // so the trace begins with the next packet.
            if (_SigColLevelSensing == null)
            {
                _SigColLevelSensing = TestResult.SIGNALCOLLECTIONS.Add(Strings.ReplenishLevelVacuum);

                _SigColLevelSensing.X_LABEL = Strings.TimeInSeconds;
                _SigColLevelSensing.Y_LABEL = Strings.PressureInMbar;
                _SigColLevelSensing.SET_GRAPH_YAXIS_SCALE(-400, 0);

                _SigColLevelSensing.AddSignal(Strings.ReplenishLevelVacuumActual, Color.Blue);

                if (!_SigColLevelSensing.SIGNALS[0].X_STEPSpecified)
                {
                    // The x step is the packet interval divided by 1000, to match the seconds axis
                    // label; it is set once, on creation.
                    _SigColLevelSensing.SIGNALS[0].SET_XSTEP(0, data.Interval / 1000);
                }
            }
            else
            {
                _SigColLevelSensing.SIGNALS[0].AddDataPointsY(data.ScaledDataPoints);

                if (!_EvaluateSignal)
                    return;

                // Elapsed window time is x step times the samples since _LowerBoundIndex, e.g. 0.1
                // s × (350 − 50) = 30 s.
                double neededTime = _SigColLevelSensing.SIGNALS[0].X_STEP * (_SigColLevelSensing.SIGNALS[0].GetSignalDataY().GetLength(0) - _LowerBoundIndex);

                switch (Procedure.CurrentStepIndex)
                {
                    case (int)ProcedureSteps.CheckVacuumOpenValve:

                        #region Get Vacuum - Check Open Valve

                        // A positive CompareTo result against the allowed sensing time is treated
                        // as a timeout and fails the step.
                        if (Limits.GetLimitRange("AllowedTimeRangeForSensing").CompareTo(neededTime) > 0)
                        {
                            AddNamedValue(Strings.NeededTime, ConvertDoubleToString(neededTime), Strings.Seconds, false);
                            AbortTest(Strings.ReplenishLevelSensorStabilityTimedOut, TESTSTATUS.FAILED);
                            _EvaluateSignal = false;
                        }
                        else
                        {
                            if (!_StableSystem)
                            {

                                // Stability is checked with CheckStableValue over the whole trace
                                // (0.5 and 100 as arguments); once true, the later stability block
                                // is skipped for the rest of this step.
                                _StableSystem = CheckStableValue(_SigColLevelSensing.SIGNALS[0].GetSignalDataY(), 0.5, 100);

                                if (_StableSystem)
                                {
                                    // The most recent sample is taken as the settled vacuum
                                    // reading.
                                    double vacuum = _SigColLevelSensing.SIGNALS[0].GetSignalDataY()[_SigColLevelSensing.SIGNALS[0].GetSignalDataY().GetLength(0) - 1];

                                    // A CompareTo result of zero is treated as within the limit;
                                    // only then does the procedure move on to the closed-valve
                                    // step.
                                    if (Limits.GetLimitRange("AllowedOpenValveVacuum").CompareTo(vacuum) == 0)
                                    {
                                        AddNamedValue(Strings.MeasuredIntensityLevelVacuum, ConvertDoubleToString(vacuum), "mbar", true, "LevelSenseOpenValveVal", Limits.GetLimitRange("AllowedOpenValveVacuum"));
                                        SetTestInformation(Strings.ReplenishLevelSensorVacuumInLimits);
                                        _EvaluateSignal = false;
                                        // PerformNextStep raises the step event, so
                                        // Procedure_NextStep runs and sets up the closed-valve
                                        // window before the next packet is judged.
                                        Procedure.PerformNextStep();
                                    }
                                    else
                                    {
                                        AddNamedValue(Strings.MeasuredIntensityLevelVacuum, ConvertDoubleToString(vacuum), "mbar", false, "LevelSenseOpenValveVal", Limits.GetLimitRange("AllowedOpenValveVacuum"));
                                        _EvaluateSignal = false;
                                        SetTroubleShootingInfo(new string[] { "50 µm restriction defective or plugged", "blue capillary defective or plugged", "level sensor valve defective or leaky", "tube 1 defective or plugged", "tube 6 defective or plugged", "sensor EMS#3 defecitve" });
                                        AbortTest(Strings.ReplenishLevelSensorVacuumOutOfLimits, TESTSTATUS.FAILED);
                                    }
                                }
                            }
                        }

                        #endregion

                        break;
                    case (int)ProcedureSteps.CheckVacuumClosedValve:

                        #region Get Vacuum - Check Closed Valve

                        // Same timeout test as the open-valve step, measured from the index set
                        // when valve 5 was switched on.
                        if (Limits.GetLimitRange("AllowedTimeRangeForSensing").CompareTo(neededTime) > 0)
                        {
                            AddNamedValue(Strings.IRPLevelSensingNeededTime, ConvertDoubleToString(neededTime), Strings.Seconds, false);
                            _EvaluateSignal = false;
                            AbortTest(Strings.ReplenishLevelSensorStabilityTimedOut, TESTSTATUS.FAILED);
                        }
                        else
                        {
                            if (!_StableSystem)
                            {
                                _StableSystem = CheckStableValue(_SigColLevelSensing.SIGNALS[0].GetSignalDataY(), 0.5, 100);
                                if (_StableSystem)
                                {
                                    double vacuum = _SigColLevelSensing.SIGNALS[0].GetSignalDataY()[_SigColLevelSensing.SIGNALS[0].GetSignalDataY().GetLength(0) - 1];

                                    // Uses the closed-valve limit; a reading within it advances
                                    // the procedure to the fill-valve step, which switches
                                    // monitoring to the system-pressure signal.
                                    if (Limits.GetLimitRange("AllowedClosedValveVacuum").CompareTo(vacuum) == 0)
                                    {
                                        AddNamedValue(Strings.MeasuredIntensityLevelVacuum, ConvertDoubleToString(vacuum), "mbar", true, "LevelSenseClosedValveVal", Limits.GetLimitRange("AllowedClosedValveVacuum"));
                                        SetTestInformation(Strings.ReplenishLevelVacuumActiveInLimits);
                                        _EvaluateSignal = false;
                                        Procedure.PerformNextStep();
                                    }
                                    else
                                    {
                                        AddNamedValue(Strings.MeasuredIntensityLevelVacuum, ConvertDoubleToString(vacuum), "mbar", false, "LevelSenseClosedValveVal", Limits.GetLimitRange("AllowedClosedValveVacuum"));
                                        _EvaluateSignal = false;
                                        SetTroubleShootingInfo(new string[] { "50 µm restriction defective or plugged", "blue capillary defective or plugged", "level sensor valve defective or plugged", "tube 1 defective or plugged", "tube 6 defective or plugged", "sensor EMS#3 defecitve", "replenish needle B defective or plugged" });
                                        AbortTest(Strings.ReplenishLevelVacuumActiveOutOfLimits, TESTSTATUS.FAILED);

                                    }
                                }
                            }
                        }

                        #endregion

                        break;
                    // Level packets in the fill-valve step are only stored; the verdict for this
                    // step comes from the system-pressure processor.
                    case (int)ProcedureSteps.CheckFillValve:

                        break;

                }
            }
        }

        /// <summary>
        /// Follows the same lazy set-up and storing pattern as the level-sensing processor, with a
        /// 0 to 1000 y-axis.
        /// </summary>
        private void ProcessSystemPressureSensorValues(LCSignalData data)
        {
            if (_SigColSystemPressure == null)
            {
                _SigColSystemPressure = TestResult.SIGNALCOLLECTIONS.Add(Strings.SystemPressure);
                _SigColSystemPressure.X_LABEL = Strings.TimeInSeconds;
                _SigColSystemPressure.Y_LABEL = Strings.PressureInMbar;
                _SigColSystemPressure.SET_GRAPH_YAXIS_SCALE(0, 1000);

                _SigColSystemPressure.AddSignal(Strings.ActualSystemPressure, Color.Blue);

                if (!_SigColSystemPressure.SIGNALS[0].X_STEPSpecified)
                {
                    _SigColSystemPressure.SIGNALS[0].SET_XSTEP(0, data.Interval / 1000);
                }
            }
            else
            {
                _SigColSystemPressure.SIGNALS[0].AddDataPointsY(data.ScaledDataPoints);

                if (!_EvaluateSignal)
                    return;

                double neededTime = _SigColSystemPressure.SIGNALS[0].X_STEP * (_SigColSystemPressure.SIGNALS[0].GetSignalDataY().GetLength(0) - _LowerBoundIndex);
                // Maximum and minimum are taken over the current window only, from
                // _LowerBoundIndex to the last sample.
                double maxVal = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(_SigColSystemPressure.SIGNALS[0].GetSignalDataY(), _LowerBoundIndex, _SigColSystemPressure.SIGNALS[0].GetSignalDataY().GetLength(0) - 1);
                double minVal = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(_SigColSystemPressure.SIGNALS[0].GetSignalDataY(), _LowerBoundIndex, _SigColSystemPressure.SIGNALS[0].GetSignalDataY().GetLength(0) - 1);

                switch (Procedure.CurrentStepIndex)
                {
                    // System-pressure packets are not judged in the two vacuum steps.
                    case (int)ProcedureSteps.CheckVacuumOpenValve:

                        break;
                    case (int)ProcedureSteps.CheckVacuumClosedValve:

                        break;
                    case (int)ProcedureSteps.CheckFillValve:


                        if (!_StableSystem)
                        {
                            // Unlike the vacuum steps, any non-zero CompareTo result for the
                            // stabilising wait ends the test with an error.
                            if (Limits.GetLimitRange("AllowedTimeWaitForStableSystem").CompareTo(neededTime) != 0)
                            {
                                AddNamedValue(Strings.ElapsedTimeWaitForStableSysPress, ConvertDoubleToString(neededTime), Strings.Seconds, false);
                                _EvaluateSignal = false;
                                AbortTest(Strings.TimeoutWaitingForStableSysPress, TESTSTATUS.ERROR);
                                return;
                            }

                            // A tolerance argument of 1 is passed here, against 0.5 for the vacuum
                            // signal.
                            _StableSystem = CheckStableValue(_SigColSystemPressure.SIGNALS[0].GetSignalDataY(), 1, 100);


                            if (_StableSystem)
                            {
                                // After the pressure settles, valve 3 is switched on and the test
                                // waits up to 5 s for event 15055.
                                if (CheckForTimeout( SendWaitEvent(CEModule, "valve:switch 3,1", 5000, "15055")))
                                {
                                    AbortTest(Strings.TimeoutActivateFillValve, TESTSTATUS.ERROR);
                                    _EvaluateSignal = false;
                                }
                                else
                                {
                                    // start from now on when system is stable

                                    _LowerBoundIndex = _SigColSystemPressure.SIGNALS[0].GetSignalDataY().Length - 1;
                                }
                            }
                        }
                        else
                        {
                            // The drop is the spread within the window; slopeTime is the time to
                            // go from the window maximum to the switch-off pressure at the lowest
                            // allowed rate. For example, a maximum of 800 mbar, a switch-off of
                            // 500 mbar and a lower limit of 10 mbar/s give a slopeTime of 30 s.
                            double pressureDrop = maxVal - minVal;
                            double slopeTime = System.Math.Abs((ConvertStringToDouble(Values["PressureDropSwitchOffValue"].VALUEVAL) - maxVal) / Limits.GetLimitRange("AllowedPressureDropRate").LOWERLIMIT);

                            // Reaching the switch-off pressure ends the wait. The average rate,
                            // e.g. 300 mbar over 25 s = 12 mbar/s, is then checked against the
                            // allowed rate.
                            if (minVal <= ConvertStringToDouble(Values["PressureDropSwitchOffValue"].VALUEVAL))
                            {

                                _EvaluateSignal = false;

                                if (Limits.GetLimitRange("AllowedPressureDropRate").CompareTo(pressureDrop / neededTime) == 0)
                                {
                                    AddNamedValue(Strings.PressureDropRate, ConvertDoubleToString((pressureDrop / neededTime)), Strings.MbarPerSecond, true);
                                    SetTestInformation(Strings.SysPressReachedSwitchOffPressDropFillOK);
                                    // On a pass, valve 3 is switched back off before the test is
                                    // finished as passed.
                                    Instrument.SendCommand(CEModule, "VALVE:SWITCH 3,0");
                                    _EvaluateSignal = false;
                                    TestAutomation.Finish(TESTSTATUS.PASSED);
                                }
                                else
                                {
                                    AddNamedValue(Strings.PressureDropRate, ConvertDoubleToString((pressureDrop / neededTime)), Strings.MbarPerSecond, false);
                                    _EvaluateSignal = false;
                                    SetTroubleShootingInfo(new string[] { "fill valve defective or plugged", "double needle A defective or plugged", "Tube 5 defective or plugged", "tube between pressure reg. valve and electrolyte bottle defective or plugged", "sensor EMS#1 defective" });
                                    AbortTest(Strings.SysPressReachedSwitchOffPressDropFillNotOK, TESTSTATUS.FAILED);
                                }

                            }
                            else if (neededTime > slopeTime)
                            {
                                AddNamedValue(Strings.PressureDropRate, ConvertDoubleToString((pressureDrop / neededTime)), Strings.MbarPerSecond, false);
                                _EvaluateSignal = false;
                                SetTroubleShootingInfo(new string[] { "fill valve defective or plugged", "double needle A plugged", "Tube 5 plugged", "tube between pressure reg. valve and electrolyte bottle plugged", "sensor EMS#1 defective" });
                                AbortTest(Strings.SysPressNotReachedSwitchOffWithinTime, TESTSTATUS.ERROR);
                            }
                        }

                        break;
                }
            }
        }

        private void Procedure_NextStep()
        {
            // Runs on every procedure step change, after CurrentStepIndex already points to the
            // new step.
            CalculateAndSetTestProgress(TestFinished: false);

            _StableSystem = false;

            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.CheckVacuumOpenValve:
                    // Dropping both traces makes the next packets build new collections. The first
                    // packet of each will therefore only create its collection, and evaluation
                    // starts with later packets.
                    _SigColLevelSensing = null;
                    _SigColSystemPressure = null;
                    _LowerBoundIndex = 0;
                    _StableSystem = false;
                    _EvaluateSignal = false;
                    // System pressure must come up before any vial is loaded or monitoring is
                    // started; a failed reply aborts with the reply's message.
                    CommandReply rep = ActivateSystemPressure(_ActivateSystemPressureTimeLimit);

                    if (rep.IsSucceeded)
                    {
                        if (!IsModuleTest)
                        {
                            // The vial position from _UsedVialsList["VialM"] is added to the load
                            // command, and the test waits up to 40 s for event 15550.
                            if (CheckForTimeout( SendWaitEvent(CEModule, "vialhandler:loadvial 3,6,"
                                + _UsedVialsList["VialM"].VialPos.ToString(), 40000, "15550")))
                            {
                                AbortTest(Strings.TimeoutLoadingReplenishVial, TESTSTATUS.ERROR);
                                return;
                            }
                        }

                        if (!DeactivateValves())
                        {
                            AbortTest(Strings.TimeoutDeactivateValves, TESTSTATUS.ERROR);                                
                        }

                        SetTestInformation(Strings.SystemPressAndVacReady);
                        Instrument.OpenChannel(CEModule, "RDSIGMON");
                        // Monitoring is switched off, pointed at the level-sensing signal id 13,
                        // given a time setting of 10 and switched on again.
                        Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                        Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 13");
                        Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");
                        Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");

                        if (_SigColLevelSensing == null)
                        {
                            _LowerBoundIndex = 0;
                        }
                        else
                        {
                            _LowerBoundIndex = _SigColLevelSensing.SIGNALS[0].GetSignalDataY().Length - 1;
                        }

                        _EvaluateSignal = true;
                    }
                    else
                    {
                        AbortTest(rep.Message, TESTSTATUS.ERROR);
                    }

                    break;
                // Switching valve 5 on starts the closed-valve measurement. This step relies on
                // _SigColLevelSensing existing, which holds because the first step only advances
                // from level-sensing data.
                case (int)ProcedureSteps.CheckVacuumClosedValve:
                    Instrument.SendCommand(CEModule, "VALVE:SWITCH 5,1");

                    // The window starts at the current last sample, so elapsed time and stability
                    // for this step ignore the open-valve data.
                    _LowerBoundIndex = _SigColLevelSensing.SIGNALS[0].GetSignalDataY().Length - 1;
                    _EvaluateSignal = true;

                    break;
                case (int)ProcedureSteps.CheckFillValve:
                    // Monitoring is switched to the system-pressure signal id 11 and PRSC 2 is
                    // sent before the valves are deactivated.
                    Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 11");
                    Instrument.SendCommand(CEModule, "PRSC 2");
                    if (!DeactivateValves())
                    {
                        AbortTest(Strings.TimeoutDeactivateValves, TESTSTATUS.ERROR);                        
                    }
                    else if (_SigColSystemPressure == null)
                    {
                        _LowerBoundIndex = 0;
                    }
                    else
                    {
                        // If pressure data already exists, the window starts at its current end,
                        // so the stabilising wait is timed from this step onward.
                        _LowerBoundIndex = _SigColSystemPressure.SIGNALS[0].GetSignalDataY().Length - 1;
                    }

                    _EvaluateSignal = true;

                    break;
            }
        }
    }
}
