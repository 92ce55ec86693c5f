/*
 * Streams signal 22 from the CE module over the "RDSIGMON" raw-data channel, collects its samples
 * into a temperature graph, waits until the readings are stable, and then compares the last tray
 * temperature with the ambient temperature. The Initialize step resets state, opens the channel
 * and starts monitoring, then advances to CheckTrayTempSensor, whose case does nothing. All
 * judging happens in the signal handler, which only acts during that step and while holding
 * _LockFinishTest. When the automation finishes, monitoring is switched off and the channel is
 * closed.
 */
using System;
using System.Drawing;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Xml;
using G7101A.Resources;
    namespace G7101A
    {
        /// <summary>
        /// Final Test: Check the TrayTemp sensor
        /// </summary>
        public class TrayTempSensor : G7101AFinalTestBaseClass
        {
            #region fields & constants
            /// <summary>
            /// A block whose minimum and maximum both equal this value fails the test as a sensor
            /// that is not connected.
            /// </summary>
            private const int SensorDefectValue = 6257;
            private bool _StableSystem;
            /// <summary>
            /// Created by the first qualifying block and reset to null in Initialize, so each run
            /// starts a fresh collection.
            /// </summary>
            private SIGNALCOLLECTION _SigColTrayTempSensor;
            /// <summary>Procedure step IDs</summary>
            private enum ProcedureSteps
            {
                Initialize,
                CheckTrayTempSensor
            };

            #endregion
            /// <summary>
            /// Constructor
            /// </summary>
            /// <exception cref = "Exception">If an unexpected exception occurred.</exception>
            public TrayTempSensor()
            {
                IsTest = true;
                TestAutomation.Finished += this.TestAutomation_Finished;
                this.Automation.Initializing += this.Automation_Initializing;
                // Data arrives for the whole lifetime of the object, so the handler has to filter
                // out blocks that come while the test is not running or is in another step.
                OnSignalData += this.TrayTempSensor_OnSignalData;
            }
            /// <summary>
            ///  Receives the signal data
            /// </summary>
            /// <param name="sender">Event sender</param>
            /// <param name="e">Event data</param>
            private void TrayTempSensor_OnSignalData(object sender, ComponentDataEventArgs e)
            {
                LCSignalData signal = e.Data as LCSignalData;

                if (!TestAutomation.IsRunning) return;

                // Holding the lock keeps blocks from being judged at the same time as each other,
                // or as other code that takes the same lock.
                lock (_LockFinishTest)
                {
                    if (Procedure.CurrentStepIndex != (int)ProcedureSteps.CheckTrayTempSensor) return;

                    // Only signal 22 counts, which is the signal Initialize selects with
                    // RAWD:CSIGMON:SET 22.
                    if (signal.SignalID != 22) return;
                                       
                    if (signal.RecordType != LCSignalData.RecordTypes.TimeTemp) return;

                    if (signal.MinValue == SensorDefectValue && signal.MaxValue == SensorDefectValue)
                    {
                        AbortTest(Strings.TrayTempSensNotConnect, TESTSTATUS.FAILED);
                        return;
                    }

                    // The first qualifying block only creates the collection and is then
                    // discarded; its points are never added.
                    if (_SigColTrayTempSensor == null)
                    {
                        _SigColTrayTempSensor = TestResult.SIGNALCOLLECTIONS.Add(Strings.TemperatureSignals);
                        _SigColTrayTempSensor.X_LABEL = Strings.TimeInSeconds;
                        _SigColTrayTempSensor.Y_LABEL = Strings.TempInDegC;
                        _SigColTrayTempSensor.SET_GRAPH_YAXIS_SCALE(-10.0, 50.0);
                        _SigColTrayTempSensor.AddSignal(Strings.TrayTemperatureSensor, Color.Red);
                        return;
                    }
                                      
                    // A scale above 1 is replaced by its reciprocal before ScaledDataPoints is
                    // read.
                    if (signal.Scale > 1)
                    {
                        signal.Scale = 1/ signal.Scale;
                    }
                    
                    // Until the X step is set, the step is taken from the interval in
                    // milliseconds, for example 500 ms gives 0.5 s per point.
                    if (!_SigColTrayTempSensor.SIGNALS[0].X_STEPSpecified)
                    {
                         _SigColTrayTempSensor.SIGNALS[0].SET_XSTEP( 0.0,signal.Interval/1000.0); 
                    }
                    
                    _SigColTrayTempSensor.SIGNALS[0].AddDataPointsY(signal.ScaledDataPoints);
                    
                    // Stability is checked again on every block, over all Y data collected so far,
                    // with the arguments 0.5 and 10.
                    _StableSystem = CheckStableValue(_SigColTrayTempSensor.SIGNALS[0].GetSignalDataY(), 0.5, 10);

                    // The elapsed time is X_STEP times the number of intervals, for example 21
                    // points at 0.5 s give 10 s.
                    int elements = _SigColTrayTempSensor.SIGNALS[0].GetSignalDataY().GetLength(0) - 1;
                    double elapsedTime = _SigColTrayTempSensor.SIGNALS[0].X_STEP * elements;

                    if (!_StableSystem)
                    {
                        // check time limit to wait for stable system
                        if (Limits.GetLimitRange("AllowedTimeWaitForStableSystem").CompareTo(elapsedTime) != 0)
                        {
                            // The range's CompareTo returning nonzero is treated as outside the
                            // range. The elapsed time is recorded as a failed value before the
                            // abort.
                            AddNamedValue(Strings.ElapsedTimeWaitStableTrayTemp, ConvertDoubleToString(elapsedTime), Strings.Seconds, false);
                            AbortTest(Strings.TimeoutOccuredWaitStableTrayTemp, TESTSTATUS.FAILED);
                            return;
                        }
                    }
                    else
                    {
                        // Fine grinded tray temperature 
                        double trayTemp = _SigColTrayTempSensor.SIGNALS[0].GetSignalDataY()[_SigColTrayTempSensor.SIGNALS[0].GetSignalDataY().GetLength(0) - 1];
                        // The cast requires the global value to be a boxed double; any other type
                        // throws here.
                        double ambientTemp = (double)Automation.GetGlobalInformation("AmbientTemperature");
                        
                        // The signed difference is checked, for example 24.0 − 22.5 = 1.5, but the
                        // recorded deviation is its absolute value.
                        if (Limits.GetLimitRange("TrayAmbientDev").CompareTo(trayTemp - ambientTemp) != 0)                        
                        {
                            AddNamedValue(Strings.ActTrayTemp, ConvertDoubleToString(trayTemp), Strings.DegreeCelsius, false);
                            AddNamedValue(Strings.DevAmbientTrayTemp, ConvertDoubleToString(Math.Abs(trayTemp - ambientTemp)), Strings.DegreeCelsius, false);
                            AbortTest(Strings.DevAmbientTrayTempNotOK, TESTSTATUS.FAILED);
                        }
                        else
                        {
                            // Passing path: both values are recorded as passed before the test
                            // finishes.
                            AddNamedValue(Strings.ActTrayTemp, ConvertDoubleToString(trayTemp), Strings.DegreeCelsius, true);
                            AddNamedValue(Strings.DevAmbientTrayTemp, ConvertDoubleToString(Math.Abs(trayTemp - ambientTemp)), Strings.DegreeCelsius, true);
                            SetTestInformation(Strings.DevAmbientTrayTempOK);
                            TestAutomation.Finish(TESTSTATUS.PASSED);
                        }
                    }
                }
            }            
            /// <summary>
            /// Occurs whenever the automation initializes this test.
            /// </summary>
            /// <param name="sender">Sender of this event</param>
            /// <param name="e">Unused event data</param>
            private void Automation_Initializing(object sender, EventArgs e)
            {
                this.Procedure.Procedure_NextStep += this.Procedure_NextStep;
            }

            /// <summary>Starts test procedure asynchronously.</summary>
            protected override void Start()
            {
            }

            /// <summary>
            /// When Test Engine finished this execution
            /// </summary>
            /// <param name="sender">Source of this Event</param>
            /// <param name="e">TestFinishEventArgs</param>
            /// <exception cref = "Exception">If an unexpected exception occurred.</exception>
            private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
            {
                // Undoes Initialize: monitoring is switched off, the signal selection is removed,
                // and the channel is closed.
                Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");
                Instrument.CloseChannel(CEModule, "RDSIGMON");

                CalculateAndSetTestProgress(true);
            }

            /// <summary>
            /// Performs next procedure step. This is triggered by procedure.
            /// </summary>
            private void Procedure_NextStep()
            {
                // Progress is recalculated as not finished on every step change.
                CalculateAndSetTestProgress(false);

                switch ((ProcedureSteps)this.Procedure.CurrentStepIndex)
                {
                    case ProcedureSteps.Initialize:

                        // Resetting here means a repeated run builds a new collection and waits
                        // for stability again.
                        _SigColTrayTempSensor = null;
                        _StableSystem = false;

                        // open channel for streaming data
                        if (!Instrument.OpenChannel(CEModule, "RDSIGMON"))
                        {
                            AbortTest(Strings.UnableOpenRawDataChannel, TESTSTATUS.ERROR);
                            return;
                        }
                        // Monitoring is switched off before signal 22 and the time setting are
                        // applied, then switched back on.
                        Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                        Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 22");
                        Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");
                        Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");
                        // The step advances only after monitoring is started, and the handler
                        // accepts data only from that next step.
                        Procedure.PerformNextStep();
                        break;

                    case ProcedureSteps.CheckTrayTempSensor:                                
                        // The step stays open; it ends with Finish or AbortTest from the signal
                        // handler.
                        break;
                }
            }
        }
    }
