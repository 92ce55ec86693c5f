/*
 * Runs a sequence of pressure checks on a module by switching its valves at each procedure step
 * and judging the streamed pressure signal against limits. When the procedure moves to a new step,
 * Procedure_Procedure_NextStep sends that step's valve commands and resets the shared sample
 * buffer and sample counter. Each incoming signal packet is plotted, appended to the buffer and
 * checked against a timeout in IRPAirValveBlock_OnSignalData. It then either advances the
 * procedure, waits for more data or aborts. Stabilising steps test a sliding window for bounds and
 * spread, while tightness and ramp steps test (max − min) / duration against a limit range.
 * TestAutomation_Finished stops the monitoring and returns the valves to their rest state.
 */
namespace G7101A
{
    using System;
    using System.Threading;
    using Agilent.LabDeviceToolkit;
    using Agilent.LabDeviceToolkit.Analysis;
    using Agilent.LabDeviceToolkit.IO;
    using Agilent.LabDeviceToolkit.LC;
    using Agilent.LabDeviceToolkit.Xml;
    using G7101A.Resources;

    #region Block Tightness Class
    /// <summary>
    /// Semi-final test class for the IRP Air valve blocking test. 
    /// </summary>
    internal class IRPAirValveBlock : G7101AFinalTestBaseClass
    {
        #region ProcedureSetps
        /// <summary>
        /// Procedure steps.
        /// </summary>
        private enum ProcedureSteps
        {
            /// <summary>
            /// Member order must match the procedure's step order, because both handlers compare
            /// Procedure.CurrentStepIndex against these values cast to int.
            /// </summary>
            PrepareSystem,
            ApplyPressure,
            CheckBlockTightness,
            VentSystem,
            ValveChamberTightness,
            CheckFallValve,
            VentSystem2,
            CheckRiseValve
        }
        #endregion

        /// <summary>
        /// Counts raw points received since the current step began and feeds only the timeout
        /// check. Unlike _EvalSignal, it is never trimmed, so it measures the full elapsed time of
        /// the step.
        /// </summary>
        private int _DataCounter = 0;
        /// <summary>
        /// Stays null until the first packet after PrepareSystem, which creates the plotted curve
        /// and fixes its time step.
        /// </summary>
        SIGNAL _SigPressure = null;
        /// <summary>
        /// Holds the samples that the current step evaluates. It is null until the PrepareSystem
        /// step handler creates it, so signal data must not arrive before that step starts.
        /// </summary>
        private System.Collections.Generic.List<double> _EvalSignal;

        /// <summary>
        /// Constructor.
        /// </summary> 
        public IRPAirValveBlock()
        {
            IsTest = true;
            // On finish, signal monitoring is shut down and the valves are reset.
            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(this.TestAutomation_Finished);
            base.OnSignalData += new EventHandler<ComponentDataEventArgs>(this.IRPAirValveBlock_OnSignalData);
            Automation.Initializing += new EventHandler(Automation_Initializing);
        }

        /// <summary>
        /// The next-step handler is attached here rather than in the constructor, so it is
        /// registered once the automation initialises its procedure.
        /// </summary>
        void Automation_Initializing(object sender, EventArgs e)
        {
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_Procedure_NextStep);
        }

        /// <summary>
        /// Performs all start action like open channels and calls the first procedure step.
        /// Encapsulated to allow changing the starting step.
        /// </summary>
        protected override void Start()
        {
        }

        /// <summary>
        /// This event handler checks all incoming signal data.
        /// </summary>
        private void IRPAirValveBlock_OnSignalData(object sender, ComponentDataEventArgs e)
        {
            double range;
            LCSignalData loTempSig = e.Data as LCSignalData;

            // Only packets for signal 11 are used; that is the signal the PrepareSystem step
            // subscribes to with RAWD:CSIGMON:SET 11. Empty packets are dropped so they neither
            // extend the window nor count toward the timeout.
            if (!TestAutomation.IsRunning || loTempSig.SignalID != 11 || loTempSig.DataPoints.Count == 0) return;

            if (_SigPressure == null)
            {
                // Create signals the first time data are incoming
                _SigPressure = TestResult.SIGNALS.Add("Pressure", System.Drawing.Color.Orange);
                _SigPressure.X_LABEL = Strings.TimeInSeconds;
                _SigPressure.Y_LABEL = Strings.PressureInMbar;
                // Each point is Interval / 1000 seconds apart, matching the seconds label. For
                // example, an Interval of 100 gives an X_STEP of 0.1 s, and every duration below
                // is point count × X_STEP.
                _SigPressure.SET_XSTEP(0, (double)loTempSig.Interval / 1000);
            }

            // A scale above 1 is inverted to a factor below 1 before the scaled points are read,
            // for every packet.
            if (loTempSig.Scale > 1)
            {
                loTempSig.Scale = (1 / loTempSig.Scale);
            }
            _SigPressure.AddDataPointsY(loTempSig.ScaledDataPoints);
            _EvalSignal.AddRange(loTempSig.ScaledDataPoints);
            // Elapsed step time is _DataCounter × X_STEP. For example, 250 points at 0.1 s gives
            // 25 s.
            _DataCounter += loTempSig.DataPoints.Count;

            // The evaluation only runs while CompareTo returns 0 for the elapsed time, the same
            // result the leak checks below treat as a pass; any other result aborts the whole
            // test.
            if ((int)Limits.GetLimitRange("AllowedTimeWaitForStableSystem").CompareTo((Double)(_DataCounter * (Double)_SigPressure.X_STEP)) != 0)
            {
                AbortTest("Timeout waiting for stable pressure.", TESTSTATUS.ERROR);
            }
            else
            {
                // Each case waits until enough seconds of samples exist for its criterion. Until
                // then it does nothing, so the step simply continues with the next packet.
                switch (Procedure.CurrentStepIndex)
                {
                    //Prepare System
                    case (int)ProcedureSteps.PrepareSystem:
                        if ((double)(_EvalSignal.Count * (Double)_SigPressure.X_STEP) >= ConvertStringToDouble(Values["TimeForStablePressure"].VALUEVAL))
                        {
                            // Trims the buffer to its newest TimeForStablePressure / X_STEP
                            // points. For example, with 5 s and 0.1 s steps, 63 buffered points
                            // lose the oldest 13 and keep 50. The window therefore slides with
                            // every packet until the check passes or the timeout aborts.
                            _EvalSignal.RemoveRange(0, (int)((double)_EvalSignal.Count - (ConvertStringToDouble(Values["TimeForStablePressure"].VALUEVAL) / (double)_SigPressure.X_STEP)));

                            // Passes when every point in the window lies within
                            // AllowedPressureToStart and max − min is at most 2. A failure is not
                            // fatal here, because the next packet re-evaluates a shifted window.
                            if (CheckPressureValuesAreInRange(Limits.GetLimitRange("AllowedPressureToStart").UPPERLIMIT, Limits.GetLimitRange("AllowedPressureToStart").LOWERLIMIT, 2))
                            {
                                Procedure.PerformNextStep();
                            }
                        }
                        break;

                    //Apply Pressure
                    case (int)ProcedureSteps.ApplyPressure:
                        if ((double)(_EvalSignal.Count * (Double)_SigPressure.X_STEP) >= ConvertStringToDouble(Values["TimeForStablePressure"].VALUEVAL))
                        {
                            _EvalSignal.RemoveRange(0, (int)((double)_EvalSignal.Count - (ConvertStringToDouble(Values["TimeForStablePressure"].VALUEVAL) / (double)_SigPressure.X_STEP)));

                            // The applied pressure must sit within ExpectedPressureValue, and a
                            // wider spread of 5 is tolerated here than the 2 used by the venting
                            // checks.
                            if (CheckPressureValuesAreInRange(Limits.GetLimitRange("ExpectedPressureValue").UPPERLIMIT, Limits.GetLimitRange("ExpectedPressureValue").LOWERLIMIT, 5))
                            {
                                Procedure.PerformNextStep();
                            }
                        }
                        break;

                    //Check block tightness
                    case (int)ProcedureSteps.CheckBlockTightness:
                        // Unlike the stabilising steps, the buffer is not trimmed, so the rate is
                        // judged once over everything collected since the valve change. That
                        // happens on the first packet that brings the duration to
                        // TimeForTightnessTest, and the step then either advances or aborts.
                        if ((double)(_EvalSignal.Count * (Double)_SigPressure.X_STEP) >= ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL))
                        {
                            range = CalculatePressureRange();

                            // The leak rate is pressure range divided by window duration. For
                            // example, a range of 0.6 over 300 points at 0.1 s gives 0.6 / 30 =
                            // 0.02 mbar/s, which must lie inside AllowedLeakRate.
                            if (Limits.GetLimitRange("AllowedLeakRate").CompareTo(range / ((Double)_EvalSignal.Count * (Double)_SigPressure.X_STEP)) == 0)
                            {
                                // The measured rate is recorded as a pass or fail result in both
                                // branches before the step advances or the test aborts.
                                AddNamedValue("Block tightness leak rate", ConvertDoubleToString(range / ((Double)_EvalSignal.Count * (Double)_SigPressure.X_STEP)), "mbar/s", true);
                                Procedure.PerformNextStep();
                            }
                            else
                            {
                                AddNamedValue("Block tightness leak rate", ConvertDoubleToString(range / ((Double)_EvalSignal.Count * (Double)_SigPressure.X_STEP)), "mbar/s", false);
                                AbortTest(Strings.LeakIsHigherThanTheLimit, TESTSTATUS.ERROR);
                            }
                        }
                        break;

                    //Vent system
                    case (int)ProcedureSteps.VentSystem:
                        if ((double)(_EvalSignal.Count * (Double)_SigPressure.X_STEP) >= ConvertStringToDouble(Values["TimeForStablePressure"].VALUEVAL))
                        {
                            // This uses the same sliding-window check as PrepareSystem, so the
                            // vented pressure must settle back into the starting range before the
                            // next pressurisation.
                            _EvalSignal.RemoveRange(0, (int)((double)_EvalSignal.Count - (ConvertStringToDouble(Values["TimeForStablePressure"].VALUEVAL) / (double)_SigPressure.X_STEP)));

                            if (CheckPressureValuesAreInRange(Limits.GetLimitRange("AllowedPressureToStart").UPPERLIMIT, Limits.GetLimitRange("AllowedPressureToStart").LOWERLIMIT, 2))
                            {
                                Procedure.PerformNextStep();
                            }
                        }
                        break;

                    //Valve Chamber Tightness
                    case (int)ProcedureSteps.ValveChamberTightness:
                        if ((double)(_EvalSignal.Count * (Double)_SigPressure.X_STEP) >= ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL))
                        {
                            range = CalculatePressureRange();

                            if (Limits.GetLimitRange("ValveToChamberLeakRate").CompareTo(range / ((Double)_EvalSignal.Count * (Double)_SigPressure.X_STEP)) == 0)
                            {
                                AddNamedValue("Valve to chamber leak rate", ConvertDoubleToString(range / ((Double)_EvalSignal.Count * (Double)_SigPressure.X_STEP)), "mbar/s", true);
                                Procedure.PerformNextStep();
                            }
                            else
                            {
                                AddNamedValue("Valve to chamber leak rate", ConvertDoubleToString(range / ((Double)_EvalSignal.Count * (Double)_SigPressure.X_STEP)), "mbar/s", false);
                                AbortTest(Strings.LeakIsHigherThanTheLimit, TESTSTATUS.ERROR);
                            }
                        }
                        break;

                    //Check Fall Valve
                    case (int)ProcedureSteps.CheckFallValve:
                        // Ramp steps use TimeForPressureRamp as their window length. Because the
                        // rate is built from max − min, it is a magnitude and does not show
                        // whether the pressure fell or rose.
                        if ((double)(_EvalSignal.Count * (Double)_SigPressure.X_STEP) >= ConvertStringToDouble(Values["TimeForPressureRamp"].VALUEVAL))
                        {
                            range = CalculatePressureRange();

                            if(Limits.GetLimitRange("ExpectedFallValvePressureRampRate").CompareTo(range / ((Double)_EvalSignal.Count * (Double)_SigPressure.X_STEP))==0)
                            {
                                AddNamedValue("Fall valve pressure ramp", ConvertDoubleToString(range / ((Double)_EvalSignal.Count * (Double)_SigPressure.X_STEP)), "mbar/s", true);
                                Procedure.PerformNextStep();
                            }
                            else
                            {
                                AddNamedValue("Fall valve pressure ramp", ConvertDoubleToString(range / ((Double)_EvalSignal.Count * (Double)_SigPressure.X_STEP)), "mbar/s", false);
                                AbortTest(Strings.LeakIsHigherThanTheLimit, TESTSTATUS.ERROR);
                            }
                        }
                        break;

                    //Vent System
                    case (int)ProcedureSteps.VentSystem2:
                        if ((double)(_EvalSignal.Count * (Double)_SigPressure.X_STEP) >= ConvertStringToDouble(Values["TimeForStablePressure"].VALUEVAL))
                        {
                            // This is identical to the first vent check; it returns the system to
                            // the start range before the rise valve is tested.
                            _EvalSignal.RemoveRange(0, (int)((double)_EvalSignal.Count - (ConvertStringToDouble(Values["TimeForStablePressure"].VALUEVAL) / (double)_SigPressure.X_STEP)));

                            if (CheckPressureValuesAreInRange(Limits.GetLimitRange("AllowedPressureToStart").UPPERLIMIT, Limits.GetLimitRange("AllowedPressureToStart").LOWERLIMIT, 2))
                            {
                                Procedure.PerformNextStep();
                            }
                        }
                        break;

                    //Check Rise Valve
                    case (int)ProcedureSteps.CheckRiseValve:
                        if ((double)(_EvalSignal.Count * (Double)_SigPressure.X_STEP) >= ConvertStringToDouble(Values["TimeForPressureRamp"].VALUEVAL))
                        {
                            range = CalculatePressureRange();

                            if (Limits.GetLimitRange("ExpectedRiseValvePressureRampRate").CompareTo(range / ((Double)_EvalSignal.Count * (Double)_SigPressure.X_STEP)) == 0)
                            {
                                AddNamedValue("Rise valve pressure ramp", ConvertDoubleToString(range / ((Double)_EvalSignal.Count * (Double)_SigPressure.X_STEP)), "mbar/s", true);
                                Procedure.PerformNextStep();
                            }
                            else
                            {
                                AddNamedValue("Rise valve pressure ramp", ConvertDoubleToString(range / ((Double)_EvalSignal.Count * (Double)_SigPressure.X_STEP)), "mbar/s", false);
                                AbortTest(Strings.LeakIsHigherThanTheLimit, TESTSTATUS.ERROR);
                            }
                        }
                        break;
                }
            }

        }

        /// <summary>
        /// Checks if pressure is in range for given time.
        /// </summary>
        /// <param name="max">Maximum pressure value</param>
        /// <param name="min">Minimum pressure value</param>
        /// <returns>True values are Ok, false otherwise.</returns>
        private bool CheckPressureValuesAreInRange(double max, double min, double maxMinDeviation)
        {
            // Works on a snapshot of the current window. The result requires the highest point ≤
            // max, the lowest point ≥ min, and the spread between them ≤ maxMinDeviation. For
            // example, readings from 3.1 to 4.6 with limits 0–5 and deviation 2 pass, but a 5.2
            // reading fails on the upper bound.
            double[] eval = _EvalSignal.ToArray();

            double maxValue = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(eval);
            double minValue = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(eval);

            if (maxValue <= max && minValue >= min && System.Math.Abs(maxValue - minValue) <= maxMinDeviation)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks if pressure is in range for given time.
        /// </summary>
        /// <param name="max">Maximum pressure value</param>
        /// <param name="min">Minimum pressure value</param>
        /// <param name="values">Values to be verified</param>
        /// <returns>True values are Ok, false otherwise.</returns>
        private bool CheckPressureValuesAreInRange(double max, double min, double[] values)
        {
            // This overload checks only the bounds of the supplied values, with no spread limit
            // and no use of the shared buffer.
            double maxValue = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(values);
            double minValue = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(values);

            if (maxValue <= max && minValue >= min)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Calculates pressure range in given time.
        /// </summary>
        /// <returns>Calculated pressure range.</returns>
        private double CalculatePressureRange()
        {
            double[] eval = _EvalSignal.ToArray();

            double maxValue = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(eval);
            double minValue = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(eval);

            // This is the total pressure excursion in the window, without regard to order or
            // direction. The caller divides it by the window duration to get a rate.
            return (maxValue - minValue);
        }

        /// <summary>
        /// Shut down all instrument communication.
        /// </summary>
        private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            // Monitoring is switched off and the signal subscription removed before the channel is
            // closed. This mirrors the setup done in the PrepareSystem step, in reverse.
            Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
            Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");

            Instrument.CloseChannel(CEModule, "RDSIGMON");

            // Valves are returned to rest, with valve 1 set to 0, whether the test passed, failed
            // or was aborted.
            DeactivateValves();
            SwitchValves(new string[] { "1,0" });

            CalculateAndSetTestProgress(true);
        }

        /// <summary>
        /// Gets called when automation moves to next step.
        /// </summary>
        private void Procedure_Procedure_NextStep()
        {
            // Progress is updated at every step change; the final call in TestAutomation_Finished
            // passes true to complete it.
            CalculateAndSetTestProgress(false);
            switch (Procedure.CurrentStepIndex)
            {
                //Prepare System
                case (int)ProcedureSteps.PrepareSystem:
                    // A fresh buffer and a null signal make the first packet of this run create a
                    // new plotted curve and time step.
                    _EvalSignal = new System.Collections.Generic.List<double>();
                    _SigPressure = null;
                    DeactivateValves();
                    SwitchValves(new string[] { "1,0" });
                    Instrument.SendCommand(CEModule, "PRSC 0");

                    Instrument.OpenChannel(CEModule, "RDSIGMON");
                    // Monitoring is turned off while signal 11 and its timing are configured, then
                    // switched on again. Packets from that point on reach
                    // IRPAirValveBlock_OnSignalData.
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                    Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 11");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");

                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");

                    break;

                //Apply Pressure
                case (int)ProcedureSteps.ApplyPressure:
                    // Sets valves 1, 8 and 9 to state 1 to build pressure.
                    SwitchValves(new string[] { "1,1", "8,1", "9,1" });
                    break;

                //Check block tightness
                case (int)ProcedureSteps.CheckBlockTightness:
                    // Only valve 1 returns to 0, while 8 and 9 keep their state from the previous
                    // step. The tightness check then watches the pressure decay of that
                    // configuration.
                    SwitchValves(new string[] { "1,0" });
                    break;

                //Vent system
                case (int)ProcedureSteps.VentSystem:
                    SwitchValves(new string[] { "8,0", "9,0" });
                    break;

                //Valve Chamber Tightness
                case (int)ProcedureSteps.ValveChamberTightness:
                    // Valves 8 and 9 were set to 0 in the vent step, so only 1 and 9 are set to 1
                    // here.
                    SwitchValves(new string[] { "1,1", "9,1" });
                    break;

                //Check Fall Valve
                case (int)ProcedureSteps.CheckFallValve:
                    // Adds valve 7 to the configuration of the chamber step. The resulting
                    // pressure change is judged against ExpectedFallValvePressureRampRate.
                    SwitchValves(new string[] { "1,1", "9,1", "7,1" });
                    break;

                //Vent System
                case (int)ProcedureSteps.VentSystem2:
                    // Returns valves 1, 7 and 9 to 0 so the system can vent before valve 6 is
                    // tested.
                    SwitchValves(new string[] { "1,0", "7,0", "9,0" });
                    break;

                //Check Rise Valve
                case (int)ProcedureSteps.CheckRiseValve:
                    SwitchValves(new string[] { "1,1", "9,1", "6,1" });
                    break;
            }
            // Resetting after the valve commands makes each step's window and timeout count start
            // from zero once switching is done. Because of this, no sample from the previous valve
            // configuration is evaluated in the new step.
            _EvalSignal.Clear();
            _DataCounter = 0;
        }

        /// <summary>
        /// Performs all switch commands for the module.
        /// </summary>
        /// <param name="valveCommand">Command that gets send to the module. For example 1,1.</param>
        private void SwitchValves(string[] valveCommand)
        {
            // Switch all valves of a command array
            foreach (string s in valveCommand)
            {
                // Each string is sent as "valve:switch " followed by a valve number and state
                // pair, such as "1,1".
                Instrument.SendCommand(CEModule, "valve:switch " + s);
                // Waits one second after each valve, so a three-valve step blocks for about three
                // seconds before the buffer is reset.
                Thread.Sleep(1000);
            }
        }
    }
    #endregion
}
