/*
 * Runs a rise-and-fall test on an injection system: it switches valves through a fixed sequence of
 * procedure steps and judges each step from a streamed pressure signal. Procedure_NextStep,
 * attached to the procedure's step event during automation initialisation, resets per-step state,
 * sets valves and marks where the new step's evaluation window starts. IRPRiseAndFall_OnSignalData
 * appends each packet of signal 14 to one stored trace. For the current step it first waits for
 * the reading to settle, then checks level, slope or leak against named limits. Each check either
 * aborts with troubleshooting hints, advances the procedure, or finishes as passed. The two
 * handlers share _SigColRiseAndFall, _StableSystem and _LowerBoundIndex, and
 * TestAutomation_Finished stops the signal monitor and releases the valves.
 */
using System;
using System.Linq;
using System.Drawing;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.Analysis;

namespace G7101A
{
    /// <summary>
    /// The constructor wires the finish and signal handlers, but the step handler is attached only
    /// when Automation raises Initializing.
    /// </summary>
    public class IRPRiseAndFall : G7101AFinalTestBaseClass
    {
        
        #region Private member
        /// <summary>
        /// Pressure trace for the whole run. It is null from the CheckReadySystem step until the
        /// next signal packet creates it, and every later step reads and extends this same signal.
        /// </summary>
        private SIGNALCOLLECTION _SigColRiseAndFall = null;
        /// <summary>
        /// False while a step waits for the reading to settle, true once it is evaluating.
        /// Procedure_NextStep clears it at each step change, and the per-step code sets it from
        /// CheckStableValue.
        /// </summary>
        private bool _StableSystem = false;
        /// <summary>
        /// Index of the first sample of the current evaluation window. elapsedTime, maxP and minP
        /// are all measured from this index to the newest sample, so moving it restarts both the
        /// step's clock and its min/max.
        /// </summary>
        private int _LowerBoundIndex = 0;
        #endregion

        #region Constructor
        public IRPRiseAndFall()
        {
            IsTest = true;
            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            OnSignalData += new EventHandler<Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs>(IRPRiseAndFall_OnSignalData);
            // Step handling is hooked from Initializing, so a step event raised before that is not
            // seen by this class.
            Automation.Initializing += new EventHandler(Automation_Initializing);

        }
        void Automation_Initializing(object sender, EventArgs e)
        {
            // Each Initializing event adds another subscription, and a delegate added twice runs
            // twice per step.
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }
        #endregion

        #region Public method
        /// <summary>
        /// Start method.
        /// </summary>
        protected override void Start()
        {

        }
        #endregion

        #region Test's Event Handler
        /// <summary>
        /// Undoes the signal monitoring set up in the CheckReadySystem step and releases the valves
        /// before reporting final progress.
        /// </summary>
        private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            // Stops monitoring before the monitored signal is removed and the channel closed,
            // reversing the set-up order used in Procedure_NextStep.
            Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
            Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");
            Instrument.CloseChannel(CEModule, "RDSIGMON");
            DeactivateValves();
            // Passes true here, where Procedure_NextStep passes false at each step change.
            CalculateAndSetTestProgress(true);
            
        }
        /// <summary>
        /// The cast of Procedure.CurrentStepIndex to this enum relies on position, CheckReadySystem
        /// being 0 and ReleasePressure 4. The members must therefore stay in the procedure's step
        /// order.
        /// </summary>
        private enum ProcedureSteps { CheckReadySystem, CreateInjectionVacuum, CreateInjectionPressure, TightnessTest, ReleasePressure };
    
        /// <summary>
        /// Each call sees the whole trace so far, so the current step's checks are re-run on every
        /// packet until one of them aborts, advances or finishes.
        /// </summary>
        private void IRPRiseAndFall_OnSignalData(object sender, Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs e)
        {

            // Because the cast uses as, a payload of another type gives null here.
            LCSignalData msg = e.Data as LCSignalData;
            // Only signal 14 is used, which is the signal selected with RAWD:CSIGMON:SET 14 in
            // CheckReadySystem. No packet is used while the automation is not running.
            if (!TestAutomation.IsRunning || (msg.SignalID) != 14)
                return;

            // Per-packet results; only the branch of the current step fills the ones it needs.
            double elapsedTime = 0;
            double injVacOrPressure = 0;
            double maxP = 0;
            double minP = 0;
            double crossingTime = 0;
            string[] trouble = null;
            LIMITRANGE lRangeP = null;
            double PressureSlopeRate;
            int IndexInjPressUpperLimit, IndexInjPressLowerLimit;
            double UpperLimitInjVac;

           
            


            // All trace updates and limit checks run under this lock, so two packets are not
            // processed at once here.
            lock (_LockFinishTest)
            {
                // The first packet after the collection is reset only creates the collection and
                // sets the time step. Its samples are not added, so evaluation starts with the
                // next packet.
                if (_SigColRiseAndFall == null)
                {
                    _SigColRiseAndFall = TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.InjectionPressureSensor);
                    _SigColRiseAndFall.X_LABEL = Resources.Strings.TimeInSeconds;
                    _SigColRiseAndFall.Y_LABEL =  Resources.Strings.PressureInMbar;
                    // One fixed ±55 scale, labelled in mbar, covers both the vacuum and the
                    // pressure phases of the plot.
                    _SigColRiseAndFall.SET_GRAPH_YAXIS_SCALE(-55, 55);
                    _SigColRiseAndFall.AddSignal(Resources.Strings.ActualInjectionVacuum, Color.Blue);
                    // The X step is set once from the packet interval divided by 1000, giving
                    // seconds per sample; an Interval of 100 gives 0.1 s. Later packets do not
                    // change it.
                    if (((SIGNAL)_SigColRiseAndFall.SIGNALS[0]).X_STEPSpecified == false)
                    {
                        _SigColRiseAndFall.SIGNALS[0].SET_XSTEP(0, msg.Interval / 1000.0);
                    }
                }
                else
                {

                    // A Scale above 1 is replaced by its reciprocal before ScaledDataPoints is
                    // read, so a Scale of 10 becomes 0.1; values of 1 or below pass unchanged.
                    if (msg.Scale > 1)
                    {
                        msg.Scale = 1 / msg.Scale;
                    }

                    // Samples accumulate across all steps and none are removed, so an index stored
                    // in _LowerBoundIndex stays valid for the rest of the run.
                    _SigColRiseAndFall.SIGNALS[0].AddDataPointsY(msg.ScaledDataPoints);

                    // Time since the window start is X_STEP times the number of samples from
                    // _LowerBoundIndex on. With X_STEP 0.1 s, 250 samples and _LowerBoundIndex 50,
                    // elapsedTime is 20 s.
                    elapsedTime = _SigColRiseAndFall.SIGNALS[0].X_STEP * (_SigColRiseAndFall.SIGNALS[0].GetSignalDataY().GetLength(0) - _LowerBoundIndex);
                    // Extremes cover the window only, from _LowerBoundIndex to the newest sample,
                    // so earlier steps' values don't affect them.
                    maxP = _SigColRiseAndFall.SIGNALS[0].GetSignalDataY().MaxArray(_LowerBoundIndex, _SigColRiseAndFall.SIGNALS[0].GetSignalDataY().GetLength(0) - 1);
                    minP = _SigColRiseAndFall.SIGNALS[0].GetSignalDataY().MinArray(_LowerBoundIndex, _SigColRiseAndFall.SIGNALS[0].GetSignalDataY().GetLength(0) - 1);
                    // The step index is read on every packet, so a packet arriving after
                    // PerformNextStep is judged by the new step's rules.
                    switch ((ProcedureSteps)Procedure.CurrentStepIndex)
                    {
                        // Nothing is judged while system pressure is being prepared; packets only
                        // build the trace.
                        case ProcedureSteps.CheckReadySystem:

                            break;
                        // Vacuum phase: wait for a stable reading inside
                        // AllowedInjectionVacuumToStart, then switch valve 7 on and track minP
                        // until it reaches the InjectionVacuum range.
                        case ProcedureSteps.CreateInjectionVacuum:
                            if (!_StableSystem)
                            {
                                // The code treats a non-zero CompareTo as outside the range. Once
                                // elapsedTime, counted from the window start set when the step
                                // began, leaves AllowedTimeWaitForStableSystem, the step fails as
                                // a timeout.
                                if (Limits.GetLimitRange("AllowedTimeWaitForStableSystem").CompareTo(elapsedTime) != 0)
                                {
                                    AddNamedValue(Resources.Strings.ElapsedTimeWaitForStableInjVac, ConvertDoubleToString(elapsedTime), Resources.Strings.Seconds, false);
                                    // Each failure branch passes its own troubleshooting list
                                    // before calling AbortTest with FAILED.
                                    trouble = new string[] { "rise valve defective or leaky", "fall valve defective or leaky", "flush bypass valve defective or leaky", "tube 4 plugged", "Sensor EMS#4 defective" };
                                    SetTroubleShootingInfo(trouble);
                                    AbortTest(Resources.Strings.TimeoutWaitingForStableInjVac, TESTSTATUS.FAILED);
                                }
                                else
                                {
                                    // CheckStableValue is given the whole trace with 0.1 and 100.
                                    // Its result becomes the step's phase flag, so once it is true
                                    // the next packet goes to the evaluation branch.
                                    _StableSystem = CheckStableValue(_SigColRiseAndFall.SIGNALS[0].GetSignalDataY(), 0.1, 100);
                                    if (_StableSystem)
                                    {
                                        SetTestInformation(Resources.Strings.InjectionVacuumIsStableNow);
                                        // Only the newest sample is compared with
                                        // AllowedInjectionVacuumToStart.
                                        if (Limits.GetLimitRange("AllowedInjectionVacuumToStart").CompareTo(_SigColRiseAndFall.SIGNALS[0].GetSignalDataY()[_SigColRiseAndFall.SIGNALS[0].GetSignalDataY().GetLength(0) - 1]) == 0)
                                        {
                                            // Moving the window start to the newest sample
                                            // restarts elapsedTime and limits maxP and minP to
                                            // samples after the stable point. The slope below
                                            // therefore measures only the change after valve 7 is
                                            // switched.
                                            _LowerBoundIndex = _SigColRiseAndFall.SIGNALS[0].GetSignalDataY().Length - 1;
                                            SetTestInformation(Resources.Strings.InjVacReadyToEvaluate);
                                            AddNamedValue(Resources.Strings.ActualInjectionVacuum, Convert.ToString(_SigColRiseAndFall.SIGNALS[0].GetSignalDataY()[_SigColRiseAndFall.SIGNALS[0].GetSignalDataY().GetLength(0) - 1]), Resources.Strings.Mbar, true);
                                            // Switched on after the window start is moved, so the
                                            // measured change begins at this command.
                                            Instrument.SendCommand(CEModule, "Valve:Switch 7,1");

                                        }
                                        else
                                        {
                                            AddNamedValue(Resources.Strings.ActualInjectionVacuum, Convert.ToString(_SigColRiseAndFall.SIGNALS[0].GetSignalDataY()[_SigColRiseAndFall.SIGNALS[0].GetSignalDataY().GetLength(0) - 1]), Resources.Strings.Mbar, false);
                                            trouble = new string[] { "flush bypass valve defective or leaky", "ambient valve defective or plugged", "tube 4 plugged", "Sensor EMS#4 defective" };
                                            SetTroubleShootingInfo(trouble);
                                            AbortTest(Resources.Strings.InjVacNotReadyToEvaluate, TESTSTATUS.FAILED);
                                        }
                                    }
                                }


                            }

                            else
                            {
                                // Total change in the window, used as the vacuum built so far; the
                                // slope is this value divided by elapsedTime.
                                injVacOrPressure = maxP - minP;
                                // Time allowance in seconds is the distance from maxP to the
                                // InjectionVacuum upper limit, divided by the lowest allowed
                                // slope, plus 10. With an upper limit of -40, maxP 0 and a slope
                                // lower limit of 2, that is 20 + 10 = 30 s.
                                UpperLimitInjVac = (System.Math.Abs((Limits.GetLimitRange("InjectionVacuum").UPPERLIMIT - maxP) / Limits.GetLimitRange("AllowedVacuumSlopeRate").LOWERLIMIT)) + 10;
                                // A negative CompareTo on minP takes the beyond-limit failure, and
                                // zero means the range is reached. A positive result keeps waiting
                                // until the time allowance runs out.
                                if (Limits.GetLimitRange("InjectionVacuum").CompareTo(minP) < 0)
                                {
                                    AddNamedValue(Resources.Strings.MaximumMeasuredInjectionVacuum, ConvertDoubleToString(minP), Resources.Strings.Mbar, false);
                                    trouble = new string[] { "fall valve leaky or defective", "fall restriction defective", "tube 4 plugged", "Sensor EMS#4 defective" };
                                    SetTroubleShootingInfo(trouble);
                                    AbortTest(Resources.Strings.InjVacHigherThanLimit, TESTSTATUS.FAILED);
                                }
                                else if ((Limits.GetLimitRange("InjectionVacuum").CompareTo(minP) == 0))
                                {
                                    // Valve 7 is switched off as soon as the range is reached,
                                    // before the slope verdict, so it is closed on both pass and
                                    // fail.
                                    Instrument.SendCommand(CEModule, "Valve:Switch 7,0");
                                    // Average slope over the window: a 40 mbar change in 10 s
                                    // gives 4 mbar/s. elapsedTime is at least one X_STEP here,
                                    // because the window start is the last sample of an earlier
                                    // packet.
                                    if (Limits.GetLimitRange("AllowedVacuumSlopeRate").CompareTo(injVacOrPressure / elapsedTime) == 0)
                                    {
                                        AddNamedValue(Resources.Strings.VacuumSlopeRate, ConvertDoubleToString(injVacOrPressure / elapsedTime), Resources.Strings.MbarPerSecond, true, "FallValveSlopeRate", Limits.GetLimitRange("AllowedVacuumSlopeRate"));
                                        SetTestInformation(Resources.Strings.InjVacReachedSwitchOffSlopeOK);
                                        // Moves the procedure on to the next step in
                                        // ProcedureSteps order.
                                        Procedure.PerformNextStep();
                                    }
                                    else
                                    {
                                        AddNamedValue(Resources.Strings.VacuumSlopeRate, ConvertDoubleToString(injVacOrPressure / elapsedTime), Resources.Strings.MbarPerSecond, false, "FallValveSlopeRate", Limits.GetLimitRange("AllowedVacuumSlopeRate"));
                                        trouble = new string[] { "rise valve leaky or defective", "fall valve plugged or defective", "Fall restriction defective", "Chamber of air valve block leaky", "flush bypass valve leaky or defective", "ambient valve leaky", "tube 4 plugged or leaky", "Sensor EMS#4 defective", "junction valve leaky or defective" };
                                        SetTroubleShootingInfo(trouble);
                                        AbortTest(Resources.Strings.InjVacReachedSwitchOffSlopeNotOK, TESTSTATUS.FAILED);
                                    }
                                }
                                else if ((elapsedTime > UpperLimitInjVac))
                                {
                                    AddNamedValue(Resources.Strings.VacuumSlopeRate, ConvertDoubleToString(injVacOrPressure / elapsedTime), Resources.Strings.MbarPerSecond, false, "FallValveSlopeRate", Limits.GetLimitRange("AllowedVacuumSlopeRate"));
                                    trouble = new string[] { "rise valve leaky or defective", "fall valve plugged or defective", "Fall restriction plugged", "Chamber of air valve block leaky", "flush bypass valve leaky or defective", "tube 4 plugged or leaky", "Sensor EMS#4 defective", "junction valve leaky or defective" };
                                    SetTroubleShootingInfo(trouble);
                                    AbortTest(Resources.Strings.InjVacNotCreatedWithinTime, TESTSTATUS.FAILED);
                                }

                            }
                            break;

                        // Pressure phase works like the vacuum phase but uses valve 6 and the
                        // InjectionPressure limits, tracking the rise through maxP.
                        case ProcedureSteps.CreateInjectionPressure:
                            if (!_StableSystem)
                            {
                                if (Limits.GetLimitRange("AllowedTimeWaitForStableSystem").CompareTo(elapsedTime) != 0)
                                {
                                    AddNamedValue(Resources.Strings.ElapsedTimeWaitForStableInjPress, ConvertDoubleToString(elapsedTime), Resources.Strings.Seconds, false);
                                    trouble = new string[] { "rise valve leaky or defective", "fall valve leaky or defective" ,"Chamber of air valve block leaky", "flush bypass valve leaky or defective", "ambient valve defective or leaky", "tube 4 leaky", "Sensor EMS#4 defective", "junction valve leaky or defective"  };
                                    SetTroubleShootingInfo(trouble);
                                    AbortTest(Resources.Strings.TimeoutWaitingForStableInjPress, TESTSTATUS.FAILED);
                                }
                                else
                                {
                                    _StableSystem = CheckStableValue(_SigColRiseAndFall.SIGNALS[0].GetSignalDataY(), 0.1, 100);
                                    if (_StableSystem)
                                    {
                                        SetTestInformation(Resources.Strings.InjectionPressureIsStableNow);
                                        // The stable reading is checked against the
                                        // InjectionVacuum range before valve 6 is switched on.
                                        if (Limits.GetLimitRange("InjectionVacuum").CompareTo(_SigColRiseAndFall.SIGNALS[0].GetSignalDataY()[_SigColRiseAndFall.SIGNALS[0].GetSignalDataY().GetLength(0) - 1]) == 0)
                                        {
                                            // Restarts the window at the stable point so the slope
                                            // covers only the rise after valve 6 opens.
                                            _LowerBoundIndex = _SigColRiseAndFall.SIGNALS[0].GetSignalDataY().Length - 1;
                                            SetTestInformation(Resources.Strings.InjPressReadyToEvaluate);
                                            AddNamedValue(Resources.Strings.ActualInjectionPressure,Convert.ToString( _SigColRiseAndFall.SIGNALS[0].GetSignalDataY()[_SigColRiseAndFall.SIGNALS[0].GetSignalDataY().GetLength(0) - 1]), Resources.Strings.Mbar, true);
                                            Instrument.SendCommand(CEModule, "Valve:Switch 6,1");
                                        }
                                        else
                                        {
                                            AddNamedValue(Resources.Strings.ActualInjectionPressure, Convert.ToString(_SigColRiseAndFall.SIGNALS[0].GetSignalDataY()[_SigColRiseAndFall.SIGNALS[0].GetSignalDataY().GetLength(0) - 1]), Resources.Strings.Mbar, false);
                                            trouble = new string[] { "rise valve leaky or defective", "fall valve leaky or defective", "Chamber of air valve block leaky", "flush bypass valve leaky or defective", "ambient valve leaky", "tube 4 plugged or leaky", "Sensor EMS#4 defective", "junction valve leaky or defective" };
                                            SetTroubleShootingInfo(trouble);
                                            AbortTest(Resources.Strings.InjPressNotReadyToEvaluate, TESTSTATUS.FAILED);
                                        }
                                    }
                                }


                            }

                            else
                            {
                                injVacOrPressure = maxP - minP;
                                // Time allowance is the distance from minP up to the
                                // InjectionPressure lower limit, divided by the lowest allowed
                                // pressure slope, plus 10 s. For example, |40 - 0| / 4 + 10 = 20
                                // s.
                                UpperLimitInjVac = (System.Math.Abs((Limits.GetLimitRange("InjectionPressure").LOWERLIMIT - minP) / Limits.GetLimitRange("AllowedPressureSlopeRate").LOWERLIMIT)) + 10;
                                // A positive CompareTo on maxP takes the over-limit failure, and
                                // zero means the range is reached.
                                if (Limits.GetLimitRange("InjectionPressure").CompareTo(maxP) > 0)
                                {
                                    AddNamedValue(Resources.Strings.MaximumMeasuredInjectionPressure, ConvertDoubleToString(maxP), Resources.Strings.Mbar, false);
                                    trouble = new string[] { "rise valve defective or leaky", "rise restriction defective","flush bypass valve leaky or defective", "tube 4 plugged", "Sensor EMS#4 defective" };
                                    SetTroubleShootingInfo(trouble);
                                    AbortTest(Resources.Strings.InjPressHigherThanLimit, TESTSTATUS.FAILED);
                                }
                                else if ((Limits.GetLimitRange("InjectionPressure").CompareTo(maxP) == 0))
                                {
                                    // Valve 6 is switched off before the slope verdict, so it is
                                    // closed on both pass and fail.
                                    Instrument.SendCommand(CEModule, "Valve:Switch 6,0");
                                    if (Limits.GetLimitRange("AllowedPressureSlopeRate").CompareTo(injVacOrPressure / elapsedTime) == 0)
                                    {
                                        AddNamedValue(Resources.Strings.InjPressureSlopeRate, ConvertDoubleToString(injVacOrPressure / elapsedTime), Resources.Strings.MbarPerSecond, true, "RiseValveSlopeRate", Limits.GetLimitRange("AllowedPressureSlopeRate"));
                                        SetTestInformation(Resources.Strings.InjPressReachedSwitchOffSlopeOK);
                                        Procedure.PerformNextStep();
                                    }
                                    else
                                    {
                                        AddNamedValue(Resources.Strings.InjPressureSlopeRate, ConvertDoubleToString(injVacOrPressure / elapsedTime), Resources.Strings.MbarPerSecond, false, "RiseValveSlopeRate", Limits.GetLimitRange("AllowedPressureSlopeRate"));
                                        trouble = new string[] { "rise valve leaky or defective", "fall valve leaky or defective", "rise restriction defective", "Chamber of air valve block leaky", "flush bypass valve leaky or defective", "ambient valve leaky", "tube 4 plugged or leaky", "Sensor EMS#4 defective", "junction valve leaky or defective" };
                                        SetTroubleShootingInfo(trouble);
                                        AbortTest(Resources.Strings.InjPressReachedSwitchOffSlopeNotOK, TESTSTATUS.FAILED);
                                    }

                                }
                                else if ((elapsedTime > UpperLimitInjVac))
                                {
                                    AddNamedValue(Resources.Strings.InjPressureSlopeRate, ConvertDoubleToString(injVacOrPressure / elapsedTime), Resources.Strings.MbarPerSecond, false, "RiseValveSlopeRate", Limits.GetLimitRange("AllowedPressureSlopeRate"));
                                    trouble = new string[] { "rise valve defective", "fall valve leaky or defective", "rise restriction plugged", "Chamber of air valve block leaky", "ambient valve defective or leaky", "tube 4 plugged or leaky", "Sensor EMS#4 defective", "junction valve leaky or defective" };
                                    SetTroubleShootingInfo(trouble);
                                    AbortTest(Resources.Strings.InjPressNotCreatedWithinTime, TESTSTATUS.FAILED);
                                }
                            }
                            break;

                        // Tightness test: once the pressure settles, the window starts there. The
                        // drop over TimeForTightnessTest seconds is compared with the leak-rate
                        // limits scaled to that time.
                        case ProcedureSteps.TightnessTest:
                            if (!_StableSystem)
                            {
                                if (Limits.GetLimitRange("AllowedTimeWaitForStableSystem").CompareTo(elapsedTime) != 0)
                                {
                                    AddNamedValue(Resources.Strings.ElapsedTimeWaitForStableInjPress, ConvertDoubleToString(elapsedTime), Resources.Strings.Seconds, false);
                                    trouble = new string[] { "rise valve leaky or defective", "fall valve leaky or defective", "Chamber of air valve block leaky", "flush bypass valve leaky or defective", "ambient valve leaky", "tube 4 plugged or leaky", "Sensor EMS#4 defective", "junction valve leaky or defective"  };
                                    SetTroubleShootingInfo(trouble);
                                    AbortTest(Resources.Strings.TimeoutWaitingForStableInjPress, TESTSTATUS.FAILED);
                                }
                                // Stability here is checked with 50 where the other steps pass
                                // 100.
                                _StableSystem = CheckStableValue(_SigColRiseAndFall.SIGNALS[0].GetSignalDataY(), 0.1, 50);
                                if (_StableSystem)
                                {
                                    // The window starts at the newest sample, and the start
                                    // pressure is read from the sample just before it.
                                    _LowerBoundIndex = _SigColRiseAndFall.SIGNALS[0].GetSignalDataY().Length - 1;

                                    // The start pressure must lie in the InjectionPressure range.
                                    // This check runs once, because _StableSystem is now true and
                                    // later packets take the evaluation branch.
                                    if (Limits.GetLimitRange("InjectionPressure").CompareTo(_SigColRiseAndFall.SIGNALS[0].GetSignalDataY()[_LowerBoundIndex - 1]) != 0)
                                    {
                                        // The starting pressure reported is the sample that was checked.
                                        AddNamedValue(Resources.Strings.InjPressStartTightnessTest, ConvertDoubleToString(_SigColRiseAndFall.SIGNALS[0].GetSignalDataY()[_LowerBoundIndex - 1]), "mbar", false);
                                        trouble = new string[] { "rise valve leaky or defective", "fall valve leaky or defective", "Chamber of air valve block leaky", "flush bypass valve leaky or defective", "ambient valve leaky", "tube 4 plugged or leaky", "Sensor EMS#4 defective", "junction valve leaky or defective" };
                                        SetTroubleShootingInfo(trouble);
                                        AbortTest(Resources.Strings.InjPressNotValidForTightnessTest, TESTSTATUS.FAILED);
                                    }
                                    else
                                    {
                                    
                                        AddNamedValue(Resources.Strings.InjPressStartTightnessTest, ConvertDoubleToString(_SigColRiseAndFall.SIGNALS[0].GetSignalDataY()[_LowerBoundIndex - 1]), "mbar", true);
                                        SetTestInformation(Resources.Strings.InjPressValidForTightnessTest);

                                    }
                                }
                                

                            }

                            else
                            {
                                // Pressure lost so far in the window.
                                injVacOrPressure = maxP - minP;

                                // AllowedLeakRate is per second, so both limits are multiplied by
                                // TimeForTightnessTest to give limits on the total drop. An upper
                                // rate of 0.05 mbar/s over 60 s allows 3 mbar.
                                lRangeP = new LIMITRANGE();
                                lRangeP.UPPERLIMIT = (Limits.GetLimitRange("AllowedLeakRate").UPPERLIMIT) * (ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL));
                                lRangeP.LOWERLIMIT = (Limits.GetLimitRange("AllowedLeakRate").LOWERLIMIT) * (ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL));

                                // This is checked on every packet, so a drop outside the scaled
                                // range fails at once rather than at the end of the test time.
                                if (lRangeP.CompareTo(injVacOrPressure) != 0)
                                {
                                    AddNamedValue(Resources.Strings.InjectionPressureLeakRate, ConvertDoubleToString(injVacOrPressure / elapsedTime), "mbar/sec", false, "LeakInjectionSystem", Limits.GetLimitRange("AllowedLeakRate"));
                                    trouble = new string[] { "fall valve leaky or defective", "rise valve leaky", "Chamber of air valve block leaky", "flush bypass valve leaky", "ambient valve leaky", "tube 4 leaky", "Sensor EMS#4 defective", "junction valve leaky or defective" };
                                    SetTroubleShootingInfo(trouble);
                                    AbortTest(Resources.Strings.LeakIsHigherThanTheLimit, TESTSTATUS.FAILED);
                                }
                                else if (elapsedTime >= (ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL)))
                                {   
                                    AddNamedValue(Resources.Strings.InjectionPressureLeakRate, ConvertDoubleToString(injVacOrPressure / elapsedTime), "mbar/sec", true, "LeakInjectionSystem", Limits.GetLimitRange("AllowedLeakRate"));
                                    SetTestInformation(Resources.Strings.LeakIsWithinTheLimit);
                                    Procedure.PerformNextStep();
                                }
                            }
                            break;

                        // Release phase: once the reading is stable, valve 9 is switched off and
                        // the fall toward PressureDropSwitchOffValue is timed between two
                        // threshold crossings.
                        case ProcedureSteps.ReleasePressure:
                           
                            // This step has no start-level check; stability alone switches valve 9
                            // off and opens the window.
                            if (!_StableSystem)
                            {
                                if (Limits.GetLimitRange("AllowedTimeWaitForStableSystem").CompareTo(elapsedTime) != 0)
                                {
                                    AddNamedValue(Resources.Strings.ElapsedTimeWaitForStableInjPress, ConvertDoubleToString(elapsedTime), Resources.Strings.Seconds, false);
                                    trouble = new string[] { "rise valve leaky or defective", "fall valve leaky or defective", "Chamber of air valve block leaky", "flush bypass valve leaky or defective", "ambient valve leaky", "tube 4 plugged or leaky", "Sensor EMS#4 defective", "junction valve leaky or defective" };
                                    SetTroubleShootingInfo(trouble);
                                    AbortTest(Resources.Strings.TimeoutWaitingForStableInjPress, TESTSTATUS.FAILED);
                                }


                                _StableSystem = CheckStableValue(_SigColRiseAndFall.SIGNALS[0].GetSignalDataY(), 0.1, 100);
                                if (_StableSystem)
                                {
                                    // Valve 9, switched on when CreateInjectionVacuum began, is
                                    // turned off here, and the window starts at this moment.
                                    Instrument.SendCommand(CEModule, "valve:switch 9,0");
                                    _LowerBoundIndex = _SigColRiseAndFall.SIGNALS[0].GetSignalDataY().Length - 1;
                                }

                            }

                            else
                            {
                                injVacOrPressure = maxP - minP;
                                // Time allowance is the distance from maxP down to
                                // PressureDropSwitchOffValue, divided by the lowest allowed drop
                                // rate, plus 10 s.
                                UpperLimitInjVac = (System.Math.Abs(((ConvertStringToDouble(Values["PressureDropSwitchOffValue"].VALUEVAL) - maxP) / Limits.GetLimitRange("AllowedPressureDropRate").LOWERLIMIT)) + 10);
                                // Evaluation waits until the window minimum reaches the switch-off
                                // value.
                                if ((minP) <= (ConvertStringToDouble(Values["PressureDropSwitchOffValue"].VALUEVAL)))
                                {
                                    // GetThresholdIndex searches only the window slice, so
                                    // _LowerBoundIndex is added back to get an index in the full
                                    // trace. This is the crossing of the InjectionPressure lower
                                    // limit.
                                    IndexInjPressUpperLimit = GetThresholdIndex(Limits.GetLimitRange("InjectionPressure").LOWERLIMIT, SubArray(_SigColRiseAndFall.SIGNALS[0].GetSignalDataY(), _LowerBoundIndex, _SigColRiseAndFall.SIGNALS[0].GetSignalDataY().GetLength(0) - 1), true) + _LowerBoundIndex;
                                    // Same search, this time for the crossing of
                                    // PressureDropSwitchOffValue.
                                    IndexInjPressLowerLimit = GetThresholdIndex(ConvertStringToDouble(Values["PressureDropSwitchOffValue"].VALUEVAL), SubArray(_SigColRiseAndFall.SIGNALS[0].GetSignalDataY(), _LowerBoundIndex, _SigColRiseAndFall.SIGNALS[0].GetSignalDataY().GetLength(0) - 1), true) + _LowerBoundIndex;
                                    // crossingTime holds the time between the two crossings in
                                    // seconds. For example, 30 samples at 0.1 s gives
                                    // 3 s.
                                    crossingTime = ((IndexInjPressLowerLimit - IndexInjPressUpperLimit) * _SigColRiseAndFall.SIGNALS[0].X_STEP);
                                    // Slope between the two crossing samples, made positive: a 45
                                    // mbar difference over 3 s gives 15 mbar/s.
                                    PressureSlopeRate = System.Math.Abs((_SigColRiseAndFall.SIGNALS[0].GetSignalDataY()[IndexInjPressUpperLimit] - _SigColRiseAndFall.SIGNALS[0].GetSignalDataY()[IndexInjPressLowerLimit]) / crossingTime);
                                    if (Limits.GetLimitRange("AllowedPressureDropRate").CompareTo(PressureSlopeRate) == 0)
                                    {
                                        AddNamedValue(Resources.Strings.InjectionPressureDropRate, ConvertDoubleToString(PressureSlopeRate), Resources.Strings.MbarPerSecond, true, "PressureDropInjectionSystem", Limits.GetLimitRange("AllowedPressureDropRate"));
                                        SetTestInformation(Resources.Strings.InjPressReachedSwitchOffPressDropAmbientOK);
                                        // The only place in this class that finishes the test as
                                        // PASSED; earlier steps only advance the procedure.
                                        TestAutomation.Finish(TESTSTATUS.PASSED);
                                    }
                                    else
                                    {
                                        AddNamedValue(Resources.Strings.InjectionPressureDropRate, ConvertDoubleToString(PressureSlopeRate), Resources.Strings.MbarPerSecond, false, "PressureDropInjectionSystem", Limits.GetLimitRange("AllowedPressureDropRate"));

                                        trouble = new string[] { "rise valve leaky or defective", "fall valve leaky or defective", "Chamber of air valve block leaky", "flush bypass valve leaky or defective", "ambient valve leaky", "tube 4 plugged or leaky", "Sensor EMS#4 defective", "junction valve plugged or defective", "tube 7 plugged or not connected", "inlet prepuncher plugged or net connected" };
                                        SetTroubleShootingInfo(trouble);
                                        AbortTest(Resources.Strings.InjPressReachedSwitchOffPressDropAmbientNotOK, TESTSTATUS.FAILED);
                                    }
                                }
                               
                                else if ((elapsedTime > UpperLimitInjVac))
                                {
                                    // The reported rate here is the window's total change over
                                    // elapsedTime, since no crossing indexes were found.
                                    AddNamedValue(Resources.Strings.InjectionPressureDropRate, ConvertDoubleToString(injVacOrPressure / elapsedTime), Resources.Strings.MbarPerSecond, false, "PressureDropInjectionSystem", Limits.GetLimitRange("AllowedPressureDropRate"));
                                    trouble = new string[] { "flush bypass valve leaky or defective", "tube 4 plugged", "Sensor EMS#4 defective", "junction valve plugged or defective", "tube 7 plugged", "inlet prepuncher plugged" };
                                    SetTroubleShootingInfo(trouble);
                                    AbortTest(Resources.Strings.InjPressNotReachedSwitchOffWithinTime, TESTSTATUS.FAILED);
                                }
                            }
                            break;

                    }
                }
            }
           
        }
        #endregion
        
        #region Private methods
        /// <summary>
        /// Runs on each step change and clears the stable flag, so the new step starts in its
        /// settling phase. The window start set here is what the wait-for-stable timeout counts
        /// from.
        /// </summary>
        private void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);
            _StableSystem = false;
            switch ((ProcedureSteps)Procedure.CurrentStepIndex)
            {
                case ProcedureSteps.CheckReadySystem:
                    {
                        // Dropping the collection makes the next signal packet create a new one in
                        // TestResult, and the window restarts at index 0 for it.
                        _SigColRiseAndFall = null;
                        _LowerBoundIndex = 0;
                        _StableSystem = false;

                        // A false result from DeactivateValves calls AbortTest with ABORTED
                        // status.
                        if (DeactivateValves()==false)
                        {
                            AbortTest(Resources.Strings.TimeoutDeactivateValves, TESTSTATUS.ABORTED);
                        }

                        // The signal monitor is configured only if system pressure activation
                        // succeeds within _ActivateSystemPressureTimeLimit.
                        G7101AFinalTestBaseClass.CommandReply ret = ActivateSystemPressure(_ActivateSystemPressureTimeLimit);
                        if (ret.IsSucceeded)
                        {
                            SetTestInformation(Resources.Strings.SystemPressAndVacReady);
                            // Opens the monitor channel and stops monitoring. It then selects
                            // signal 14, the ID the signal handler filters on, sets the monitor
                            // time and starts monitoring again.
                            Instrument.OpenChannel(CEModule, "RDSIGMON");
                            Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                            Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 14");
                            Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 1");
                            Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");
                        }
                        else
                        {
                            AbortTest(ret.Message, TESTSTATUS.ABORTED);
                        }
                    }
                    // CheckReadySystem advances by itself straight to CreateInjectionVacuum,
                    // without any signal check.
                    Procedure.PerformNextStep();

                    break;
					
                case ProcedureSteps.CreateInjectionVacuum:

                    // Valves are released before valve 9 is switched on for the vacuum phase.
                    if (DeactivateValves() == false)
                    {
                        AbortTest(Resources.Strings.TimeoutDeactivateValves, TESTSTATUS.ABORTED);
                    }
                    
                    Instrument.SendCommand(CEModule, "Valve:Switch 9,1");
                    // The collection is null until the first packet after CheckReadySystem
                    // arrives, so the window then starts at 0. Otherwise it starts at the newest
                    // sample.
                    if (_SigColRiseAndFall == null)
                        _LowerBoundIndex = 0;
                    else
                    {
                        _LowerBoundIndex = _SigColRiseAndFall.SIGNALS[0].GetSignalDataY().Length - 1;
                    }
                    break;
                    
                case ProcedureSteps.CreateInjectionPressure:
                    // These steps dereference the existing trace, so at least one packet must have
                    // created _SigColRiseAndFall before they begin.
                    _LowerBoundIndex = _SigColRiseAndFall.SIGNALS[0].GetSignalDataY().Length - 1;
                    break;

                case ProcedureSteps.TightnessTest:
                    _LowerBoundIndex = _SigColRiseAndFall.SIGNALS[0].GetSignalDataY().Length - 1;
                    break;

                case ProcedureSteps.ReleasePressure: //Remove Vial from inlet lifter
					// Unless this is a module test, waits for the rinl event with the listed ID,
					// using a timeout of 40000, and aborts if the timeout is hit.
					if (!IsModuleTest)
                        if (CheckForTimeout(SendWaitEvent(CEModule, "rinl", 40000, new string[] { "15550" })))
                        {
                            AbortTest(Resources.Strings.TimeoutRemoveVialFromInletLifter, TESTSTATUS.ABORTED);
                        }
                    // The window start is taken after the wait, so the settling timer leaves out
                    // the time spent waiting for the vial removal.
                    _LowerBoundIndex = _SigColRiseAndFall.SIGNALS[0].GetSignalDataY().Length - 1;
                    break;
            }
     
        }


        #endregion

    }
}
