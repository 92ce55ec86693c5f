/*
 * Runs a high-pressure tightness test on a module: each procedure step sets up valves, lifters and
 * the external pressure control through instrument commands, and the data from pressure signal 15
 * then decides whether the step passes, aborts the test or moves the procedure on. PerformNextStep
 * does the step setup and ends by opening an evaluation window (_LowerBoundIndex) and setting
 * _EvaluateSignal. IRPHighPressure_OnSignalData appends each data packet to one signal collection
 * and hands it to the tightness, pressure-release or restriction evaluation for the current step.
 * Those evaluations first wait for a stable pressure and then judge the window. The signal handler
 * and the step thread share all evaluation state under _LockFinishTest. Defining DEBUG keeps the
 * Debug.WriteLine traces in SwitchValve and SetExternalPressureState compiled in, whatever the
 * build configuration.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using G7101A.Resources;
using System.Windows.Forms;
using System.Threading;

using Agilent.LabDeviceToolkit;
using static Agilent.LabDeviceToolkit.LC.LCBase;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Common;
using Agilent.LabDeviceToolkit.Xml;

namespace G7101A
{
    /// <summary>
    /// Step sequence and signal evaluation for the high-pressure test. Step setup runs from
    /// Procedure_NextStep, and judgement runs from the signal-data event.
    /// </summary>
    public class IRPHighPressure: G7101AFinalTestBaseClass
    {
		/// <summary>
		/// Recorded pressure curve for the whole run. It is created on the first signal packet
		/// after the InitializeSystem step, and it also appears in the test result.
		/// </summary>
		private SIGNALCOLLECTION _SigColIRPHighPressure;
		/// <summary>
		/// Becomes true once CheckStableValue accepts the current window. While false, a step is
		/// still waiting for the pressure to settle, and the elapsed time is checked against
		/// AllowedTimeRangeForCreatingPressure.
		/// </summary>
		private bool _StableSystem;
		/// <summary>
		/// Gates all step evaluation in the signal handler. It is set at the end of step setup and
		/// cleared on abort or when a step completes, so that late packets judge nothing.
		/// </summary>
		private bool _EvaluateSignal;
		/// <summary>
		/// Index into the Y data where the current evaluation window starts. The elapsed time is
		/// X_STEP * (point count - _LowerBoundIndex). For example, with a step of 0.1, 250 points
		/// and a bound of 50, the elapsed time is 20 s.
		/// </summary>
		private int _LowerBoundIndex;
		/// <summary>
		/// Last stable pressure accepted in a tightness step. The restriction check uses it as the
		/// base of its expected pressure.
		/// </summary>
		private double _ExtPressVal;
		/// <summary>
		/// Multiplied by _ExtPressVal to give the expected pressure in HighPressRestrictionCheck.
		/// For example, 2000 * 0.6625 gives 1325.
		/// </summary>
		private double _ExpectedPressureFactor = 0.6625;
		private USBValve _usbValve;
		/// <summary>
		/// Startup pressure samples. It stays null until InitializeSystem has sent the
		/// pressure-control commands, so the signal handler ignores earlier packets.
		/// </summary>
		private List<double> _initPressureCheck;
		/// <summary>
		/// Used to queue step setup via Post rather than running it on the thread that raises the
		/// procedure event.
		/// </summary>
		private SynchronizationContext mStepSync;

		/// <summary>
		/// Read by the polling loop on the step thread, which waits for the signal handler to
		/// create the collection.
		/// </summary>
		private SIGNALCOLLECTION LockedSigColIRPHighPressure
		{
			get
			{
				lock (_LockFinishTest)
				{
					return _SigColIRPHighPressure;
				}
			}
		}


		/// <summary>
		/// Hooks the finish and signal events now. The step handler is only hooked when the
		/// automation initializes, because Procedure is used there.
		/// </summary>
		public IRPHighPressure()
			: base()
        {
			mStepSync = new SynchronizationContext();
            base.IsTest = true;
			base.TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
			base.OnSignalData += new EventHandler<Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs>(IRPHighPressure_OnSignalData);
			base.Automation.Initializing += new EventHandler(Automation_Initializing);
        }

		private void Automation_Initializing(object sender, EventArgs e)
		{
			base.Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
		}

		protected override void Start()
		{
			//nothing to do here so far....
		}

		/// <summary>
		/// Puts the module back to an idle state after any outcome: it stops and removes signal
		/// monitoring, closes the raw-data channel, deactivates the valves and sets pressure
		/// control to 0, then reports the final progress.
		/// </summary>
		private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
			base.Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
            base.Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");
			base.Instrument.CloseChannel(CEModule, "RDSIGMON");
			
            DeactivateValves();
            SetExternalPressureState(0);

			
			//reset extern pressure control state
			if (IsModuleTest)
			{
				// Undoes the "prsc 0" sent during InitializeSystem for module tests.
				base.Instrument.SendCommand(CEModule, "prsc 1");

				if (_usbValve != null)
				{
					if (_usbValve.Connected)
					{
						_usbValve.Deactivate();
						_usbValve.Disconnect();
					}
				}
			}
			// Dropped in every case, so the next run connects a new USB valve.
			_usbValve = null;

						
			CalculateAndSetTestProgress(true);
        }

        private void IRPHighPressure_OnSignalData(object sender, ComponentDataEventArgs e)
        {
			// Handles only signal 15 while the automation runs. Packets from other signals or
			// after the run are ignored.
			LCSignalData lData = e.Data as LCSignalData;
            if (!base.TestAutomation.IsRunning || lData.SignalID != 15) //high pressure sensor
                return;

            // Read before taking the lock. Every decision below uses this snapshot of the step.
            int currentStepIndex = base.Procedure.CurrentStepIndex;

			lock(_LockFinishTest)
			{
				// During initialization the startup pressure is only collected. The first
				// judgement comes once more than 100 points exist.
				if (currentStepIndex == (int)ProcedureSteps.InitializeSystem)
				{
					// Points from before the pressure control is set, when the list is created,
					// are not judged.
					if (_initPressureCheck == null)
						return;
					//lets take a look at startup pressure, since the TOF might be heavily poluted
					_initPressureCheck.AddRange(lData.ScaledDataPoints);
					if (_initPressureCheck.Count > 100)
					{
						//disable signal display
						base.Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");

						// Only the newest sample decides. If it is below 1000, the operator must
						// confirm an external pressure source or the test is aborted.
						double val = _initPressureCheck[_initPressureCheck.Count - 1];
						if (val < 1000)
						{
							//ask the user to provide an external source
							if (ShowMessageBox(Resources.Strings.PleaseMakeSureExternalPressure) == DialogResult.OK)
							{
								SetTestInformation(Resources.Strings.UserConfirmedExternalPressureApplied);
							}
							else
							{
								base.AbortTest(Resources.Strings.UserCanceledRequestForExternalPressure, TESTSTATUS.ABORTED);
								return;
							}
						}
						
						//enable signal display
						base.Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");
						// InitializeSystem does not advance by itself. This call is what moves the
						// procedure to the first tightness step.
						base.Procedure.PerformNextStep();

					}
					return;
				}

                // The first packet after initialization only builds the collection and its time
                // axis, and its points are not stored. For example, an Interval of 100 gives an X
                // step of 0.1.
                if (_SigColIRPHighPressure == null)
                {
                    _SigColIRPHighPressure = base.TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.ExternalPressureSensor);
                    _SigColIRPHighPressure.X_LABEL = Resources.Strings.TimeInSeconds;
                    _SigColIRPHighPressure.Y_LABEL = Resources.Strings.PressureInMbar;
                    _SigColIRPHighPressure.AddSignal(Strings.ActExtPressure, Color.Blue);
                    if (!_SigColIRPHighPressure.SIGNALS[0].X_STEPSpecified)
                    {
                        _SigColIRPHighPressure.SIGNALS[0].SET_XSTEP(0.0, (double)(lData.Interval) / 1000.0);
                    }
                    return;
                }

				// A scale above 1 is replaced by its reciprocal before the scaled points are read.
				// For example, 10 becomes 0.1.
				if (lData.Scale > 1)
				{
					lData.Scale = 1 / lData.Scale;
				}

                _SigColIRPHighPressure.SIGNALS[0].AddDataPointsY(lData.ScaledDataPoints);

				if (_EvaluateSignal)
				{
					switch (currentStepIndex)
					{
						case (int)ProcedureSteps.TightnessUpToGroundAndHiPotValve:
						case (int)ProcedureSteps.TightnessUpToGroundAndJunctionValve:
							// The two tightness steps without a lifter in the path share one
							// leak-rate limit. The three steps that include a lifter use
							// AllowedPressureLeakRateWithLifter.
							ProcessTightnessTestSignalData(_SigColIRPHighPressure, base.Limits.GetLimitRange("AllowedPressureLeakRateWithoutLifter"));
							break;
						case (int)ProcedureSteps.TightnessUpToGroundValveAndInletLifter:
						case (int)ProcedureSteps.TightnessUpToOutletLifterAndHiPotValve:
						case (int)ProcedureSteps.TightnessUpToInletAndOutletLifter:
							ProcessTightnessTestSignalData(_SigColIRPHighPressure, base.Limits.GetLimitRange("AllowedPressureLeakRateWithLifter"));
							break;
						// Each release step passes the valve that it opens to vent pressure once
						// the system is stable.
						case (int)ProcedureSteps.ReleasePressureInletLifter:
							ProcessPressureReleaseSignalData(_SigColIRPHighPressure, (int)ValvePositions.HydraulicValleInletLifter);
							break;
						case (int)ProcedureSteps.ReleasePressureOutletLifter:
							ProcessPressureReleaseSignalData(_SigColIRPHighPressure, (int)ValvePositions.HydraulicOutletLifter);
							break;
						case (int)ProcedureSteps.HighPressRestrictionCheck:
							// Like the other evaluations, this step first waits for stability
							// within the allowed time. Unlike them, it calls CheckStableValue with
							// 20 instead of 100 and does not hold a later window.
							double measuredElapsedTestTime = _SigColIRPHighPressure.SIGNALS[0].X_STEP * (_SigColIRPHighPressure.SIGNALS[0].GetSignalDataY().GetLength(0) - _LowerBoundIndex);

							//only enter after steady state of the pressure has been reached
							if (!_StableSystem)
							{ 
								// Throughout this class, a CompareTo result of 0 is treated as
								// inside the limit range, and any other result as outside.
								if (base.Limits.GetLimitRange("AllowedTimeRangeForCreatingPressure").CompareTo(measuredElapsedTestTime) != 0)
								{
									//abort test
									this.AddNamedValue(Strings.ElapsedTimeWaitForStableExtPress, ConvertDoubleToString(measuredElapsedTestTime), Strings.Seconds, false);
									_EvaluateSignal = false;
									AbortTest(Strings.TimeoutCreateExtPress, TESTSTATUS.FAILED);
									return;
								}

								_StableSystem = this.CheckStableValue(_SigColIRPHighPressure.SIGNALS[0].GetSignalDataY(), 15, 20, _LowerBoundIndex);
								if (_StableSystem )
								{
									double expectedPressure = _ExtPressVal * _ExpectedPressureFactor;
									double measuredPressure = _SigColIRPHighPressure.SIGNALS[0].GetSignalDataY()[_SigColIRPHighPressure.SIGNALS[0].GetSignalDataY().GetLength(0) - 1];
									// The deviation is expected minus measured. For example, an
									// expected 1325 and a measured 1300 give 25, which is checked
									// against RestrCheckSensDev.
									if (base.Limits.GetLimitRange("RestrCheckSensDev").CompareTo(expectedPressure - measuredPressure) != 0)
									{
										//pressure deviation to big
										this.AddNamedValue(Strings.DevMeasureCalculatePress, ConvertDoubleToString(expectedPressure - measuredPressure), Strings.Mbar, false, "CheckRestrDeviation", base.Limits.GetLimitRange("RestrCheckSensDev"));
										AbortTest(Strings.DevCalcMeasurePressNotOK, TESTSTATUS.FAILED);
									}
									else
									{
										SetTestInformation(Resources.Strings.DevCalcMeasurePressOK);
										this.AddNamedValue(Strings.DevMeasureCalculatePress, ConvertDoubleToString(expectedPressure - measuredPressure), Strings.Mbar, true, "CheckRestrDeviation", base.Limits.GetLimitRange("RestrCheckSensDev"));

										// On success the procedure moves on. The following
										// AutomaticControlTest setup finishes the test as PASSED.
										base.Procedure.PerformNextStep();
									}
								}
							}
							break;
					}
				}
            }
		}

		//SIGNALPROCESSING
		private void ProcessTightnessTestSignalData(SIGNALCOLLECTION HighPressSignalCollection, LIMITRANGE LeakRate)
		{
			double measuredElapsedTestTime = HighPressSignalCollection.SIGNALS[0].X_STEP * (HighPressSignalCollection.SIGNALS[0].GetSignalDataY().GetLength(0) - _LowerBoundIndex);

			if (!_StableSystem)
			{
				//only enter after steady state of the pressure has been reached
				//if elapsed time is up and system not stable abort test
				if (base.Limits.GetLimitRange("AllowedTimeRangeForCreatingPressure").CompareTo(measuredElapsedTestTime) != 0)
				{
					this.AddNamedValue(Strings.ElapsedTimeWaitForStableExtPress, ConvertDoubleToString(measuredElapsedTestTime), Strings.Seconds, false);
					_EvaluateSignal = false;
					
					AbortTest(Strings.TimeoutCreateExtPress, TESTSTATUS.FAILED);
					return;
				}

				_StableSystem = this.CheckStableValue(HighPressSignalCollection.SIGNALS[0].GetSignalDataY(), 15, 100, _LowerBoundIndex);
				if (_StableSystem)
				{
					double measuredP = HighPressSignalCollection.SIGNALS[0].GetSignalDataY()[HighPressSignalCollection.SIGNALS[0].GetSignalDataY().GetLength(0) - 1];
					// Stored for the later restriction check. The value is kept even when the
					// level is outside AllowedPressureForCheck.
					_ExtPressVal = measuredP;
					if (base.Limits.GetLimitRange("AllowedPressureForCheck").CompareTo(measuredP) == 0)
					{
						//pressure stable within limits
						this.AddNamedValue(Strings.ActualExternalPressure, ConvertDoubleToString(measuredP), "mbar", true);

						SetTestInformation(Resources.Strings.ActualExternalPressureWithinLimit);

						// The firmware revision selects how pressure control is left: below 6.26
						// it is set to 0, otherwise it is set to -2 and valve 13 is closed.
						if (!CEModule.IsFWRevisionAtLeast(6, 26))
						{
							SetExternalPressureState(0);
						}
						else
						{
							SetExternalPressureState( -2 );
							SwitchValve(13, 0);
						}
						// Restarts the window at the stable point, so the leak is judged only on
						// data after pressure control was changed. _StableSystem stays true, so
						// the next packet goes to phase two.
						_LowerBoundIndex = HighPressSignalCollection.SIGNALS[0].GetSignalDataY().Length - 1;
					}
					else
					{
						this.AddNamedValue(Strings.ActualExternalPressure, ConvertDoubleToString(measuredP), "mbar", false);
						_EvaluateSignal = false;
						AbortTest(Strings.ActualExtPressNotWithinLimit, TESTSTATUS.FAILED);
					}
				}
			}
			else
			{
				// The swing is max minus min over the window, so a rise counts as much as a drop.
				double max = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(HighPressSignalCollection.SIGNALS[0].GetSignalDataY(), _LowerBoundIndex, HighPressSignalCollection.SIGNALS[0].GetSignalDataY().GetLength(0) - 1);
				double min = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(HighPressSignalCollection.SIGNALS[0].GetSignalDataY(), _LowerBoundIndex, HighPressSignalCollection.SIGNALS[0].GetSignalDataY().GetLength(0) - 1);
				double diff = max - min;
				LIMITRANGE lmt = new LIMITRANGE();
				// The per-second leak rate limit is turned into an allowed swing for the whole
				// test time. For example, a rate of 0.5 and a TimeForTightnessTest of 60 give a
				// limit of 30.
				lmt.UPPERLIMIT = LeakRate.UPPERLIMIT * ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL);
				lmt.LOWERLIMIT = LeakRate.LOWERLIMIT * ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL);
				string limitsName = "";
				// The limits name for the report is chosen from the live step index. If the step
				// is not a tightness step, nothing is judged.
				if (base.Procedure.CurrentStepIndex == (int)ProcedureSteps.TightnessUpToGroundAndHiPotValve)
					limitsName = "LeakUpToGroundAndHiPotValve";
				else if (base.Procedure.CurrentStepIndex == (int)ProcedureSteps.TightnessUpToGroundAndJunctionValve)
					limitsName = "LeakUpToGroundAndJunctionValve";
				else if(base.Procedure.CurrentStepIndex == (int)ProcedureSteps.TightnessUpToGroundValveAndInletLifter)
					limitsName = "LeakUpToGroundValveAndInletLifter";
				else if (base.Procedure.CurrentStepIndex == (int)ProcedureSteps.TightnessUpToOutletLifterAndHiPotValve)
					limitsName = "LeakUpToOutletLifterAndHiPotValve";
				else if (base.Procedure.CurrentStepIndex == (int)ProcedureSteps.TightnessUpToInletAndOutletLifter)
					limitsName = "LeakUpToInletAndOutletLifter";
				else
					return;
				
				// The limit is checked on every packet, so a swing that exceeds it aborts at once,
				// without waiting for the full test time.
				if (lmt.CompareTo(diff) != 0)
				{
					_EvaluateSignal = false;
					// The reported value is the average rate, swing / elapsed time, checked
					// against the rate limits, while the decision above used the scaled swing.
					this.AddNamedValue(Strings.ExtPressLeakRate, ConvertDoubleToString(diff / measuredElapsedTestTime), Strings.MbarPerSecond, false, limitsName, LeakRate);
					AbortTest(Strings.LeakIsHigherThanTheLimit, TESTSTATUS.FAILED);


				}
				else
				{
					// The step passes only after the full TimeForTightnessTest has elapsed inside
					// the limit. Until then, each packet just checks the limit again.
					if (measuredElapsedTestTime >= ConvertStringToDouble(Values["TimeForTightnessTest"].VALUEVAL))
					{
						this.AddNamedValue(Strings.ExtPressLeakRate, ConvertDoubleToString(diff / measuredElapsedTestTime), Strings.MbarPerSecond, true, limitsName, LeakRate);
						SetTestInformation(Resources.Strings.LeakIsWithinTheLimit);
						// Evaluation is stopped and stability is reset before moving on, so
						// packets that arrive before the next setup judge nothing.
						_EvaluateSignal = false;
						_StableSystem = false;
						base.Procedure.PerformNextStep();
					}

				}
			}

		}

		/// <summary>
		/// Two-phase judgement of a release step. Once the pressure is stable, control is changed
		/// and the given valve is opened. The drop is then timed until the pressure reaches
		/// PressureDropSwitchOffValue.
		/// </summary>
		private void ProcessPressureReleaseSignalData(SIGNALCOLLECTION HighPressSignalCollection, int ValveToActivateForPressureRelease)
		{
			double measuredElapsedTestTime = HighPressSignalCollection.SIGNALS[0].X_STEP * (HighPressSignalCollection.SIGNALS[0].GetSignalDataY().GetLength(0) - _LowerBoundIndex);
			if (!_StableSystem)
			{
				//only enter after steady state of the pressure has been reached
				if (base.Limits.GetLimitRange("AllowedTimeRangeForCreatingPressure").CompareTo(measuredElapsedTestTime) != 0)
				{
					//add to results elapsed time
					this.AddNamedValue(Strings.ElapsedTimeWaitForStableExtPress, ConvertDoubleToString(measuredElapsedTestTime), Strings.Seconds, false);
					_EvaluateSignal = false;
					//abort test
					AbortTest(Strings.TimeoutCreateExtPress, TESTSTATUS.FAILED);
					return;
				}

				_StableSystem = this.CheckStableValue(HighPressSignalCollection.SIGNALS[0].GetSignalDataY(), 15, 100, _LowerBoundIndex);
				if (_StableSystem)
				{
					//enable automatic pressure control
					if (!CEModule.IsFWRevisionAtLeast(6, 26))
					{
						SetExternalPressureState(0);
					}
					else
					{
						SetExternalPressureState(-2);
						SwitchValve(13, 0);
					}

					//activate valve
					SwitchValve(ValveToActivateForPressureRelease, 1);

					//only pressure values of the actual step are evaluated
					_LowerBoundIndex = HighPressSignalCollection.SIGNALS[0].GetSignalDataY().Length - 1;
				}
			}
			else
			{
				double max = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(HighPressSignalCollection.SIGNALS[0].GetSignalDataY(), _LowerBoundIndex, HighPressSignalCollection.SIGNALS[0].GetSignalDataY().GetLength(0) - 1);
				double min = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(HighPressSignalCollection.SIGNALS[0].GetSignalDataY(), _LowerBoundIndex, HighPressSignalCollection.SIGNALS[0].GetSignalDataY().GetLength(0) - 1);

				double diff = max - min;
				// Time budget for the drop: distance from the window maximum to the switch-off
				// value, divided by the lowest allowed drop rate. For example, |200 - 2000| / 50
				// gives 36 s.
				double measuredElapsedTestTimeLimit = Math.Abs((ConvertStringToDouble(Values["PressureDropSwitchOffValue"].VALUEVAL) - max) / base.Limits.GetLimitRange("AllowedPressureDropRate").LOWERLIMIT);
				string limitsName = "";
				if (base.Procedure.CurrentStepIndex == (int)ProcedureSteps.ReleasePressureInletLifter)
					limitsName = "PressureDropInletLifter";
				else if (base.Procedure.CurrentStepIndex == (int)ProcedureSteps.ReleasePressureOutletLifter)
					limitsName = "PressureDropOutletLifter";
				else
					return;
				// The switch-off value is reached when the window minimum falls to or below it.
				// The average drop rate, swing / elapsed time, then decides pass or fail.
				if (min <= ConvertStringToDouble(Values["PressureDropSwitchOffValue"].VALUEVAL))
				{
					_EvaluateSignal = false;

					//pressure drop reached swichoff value
					if (base.Limits.GetLimitRange("AllowedPressureDropRate").CompareTo(diff / measuredElapsedTestTime) == 0)
					{
                        //pressure drop stable within limits
                        this.AddNamedValue(Strings.ExternalPressureDropRate, ConvertDoubleToString(diff / measuredElapsedTestTime), Strings.MbarPerSecond, true, limitsName, base.Limits.GetLimitRange("AllowedPressureDropRate"));

						SetTestInformation(Resources.Strings.ExtPressReachedSwitchOffWithinLimit);

						// The release valve is closed again only on a pass. After an abort the
						// finish handler deactivates the valves.
						SwitchValve(ValveToActivateForPressureRelease, 0);
						base.Procedure.PerformNextStep();
					}
					else
					{
						//pressure drop not stable within limits
                        this.AddNamedValue(base.Procedure.CurrentStep.STEPNAME + Strings.ExternalPressureDropRate, ConvertDoubleToString(diff / measuredElapsedTestTime), Strings.MbarPerSecond, false, limitsName, base.Limits.GetLimitRange("AllowedPressureDropRate"));
						AbortTest(Strings.ExtPressReachedSwitchOffNotWithinLimit, TESTSTATUS.FAILED);
					}
				}
				else
				{
					// While the switch-off value is not yet reached, the step aborts only once the
					// elapsed time exceeds the budget from the window maximum.
					if (measuredElapsedTestTime > measuredElapsedTestTimeLimit)
					{
                        this.AddNamedValue(base.Procedure.CurrentStep.STEPNAME + Strings.ExternalPressureDropRate, ConvertDoubleToString(diff / measuredElapsedTestTime), Strings.MbarPerSecond, false, limitsName, base.Limits.GetLimitRange("AllowedPressureDropRate"));
						_EvaluateSignal = false;
						
						AbortTest(Strings.ExtPressNotReachedSwitchOffWithinTime, TESTSTATUS.FAILED);
					}
				}
			}
		}

		// SYSTEM_COMMUNICATION
		private void SwitchValve(int id, int state)
		{
			System.Diagnostics.Debug.WriteLine("Switch valve: " + id + "," + state);
			// Sends the module command "valve:switch id,state". This file uses state 1 to activate
			// a valve and state 0 to release it.
			base.Instrument.SendCommand(CEModule, "valve:switch " + id + "," + state);
		}
		private void SetExternalPressureState(int maxPressure)
		{
			System.Diagnostics.Debug.WriteLine("Set external pressure to value: " + maxPressure);
			// Sends the module command "hprs_pressure value". This file passes 2000, 0, -1 and -2.
			base.Instrument.SendCommand(CEModule, "hprs_pressure " + maxPressure);
		}


		/// <summary>
		/// These values are compared with Procedure.CurrentStepIndex, so their order has to match
		/// the step order of the procedure that runs this test.
		/// </summary>
		private enum ProcedureSteps
		{
			InitializeSystem = 0,
			TightnessUpToGroundAndHiPotValve,
			TightnessUpToGroundAndJunctionValve,
			TightnessUpToGroundValveAndInletLifter,
			TightnessUpToOutletLifterAndHiPotValve,
			TightnessUpToInletAndOutletLifter,
			ReleasePressureInletLifter,
			ReleasePressureOutletLifter,
			HighPressRestrictionCheck,
			AutomaticControlTest
		}

		/// <summary>
		/// Posting on a plain SynchronizationContext queues PerformNextStep to the thread pool. Its
		/// blocking waits, message boxes and polling therefore run apart from the caller. If
		/// mStepSync were null, the step would run at once on the calling thread.
		/// </summary>
		private void Procedure_NextStep()
		{
            if (mStepSync == null)
            {
                mStepSync = new SynchronizationContext();
                PerformNextStep(null);
            }
            else
            {
                mStepSync.Post(PerformNextStep, null);
            }
		}

		/// <summary>
		/// Sets up the hardware for the current step. Except for InitializeSystem and
		/// AutomaticControlTest, it ends by opening a new evaluation window for the signal handler.
		/// </summary>
		private void PerformNextStep(object param)
		{
            CalculateAndSetTestProgress(false);

			lock (_LockFinishTest)
			{
				// Each step starts unstable, so the signal handler first waits for the pressure to
				// settle again.
				_StableSystem = false;
			}

            //safety for crash from isis app
            if (!DeactivateValves())
            {
                AbortTest(Strings.TimeoutDeactivateValves, TESTSTATUS.ERROR);
                return;
            }

            switch (base.Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.InitializeSystem:
                    if (IsModuleTest)
                    {
                        _usbValve = new USBValve();
                        // Retries until the USB valve connects. Confirming the message box
                        // retries, and any other answer aborts the test.
                        while (!_usbValve.Connect())
                        {
                            if (ShowMessageBox("Error connecting USB valve. Please make sure the USB valve is connected and press OK!") == System.Windows.Forms.DialogResult.OK)
                            {

                            }
                            else
                            {
                                AbortTest("Test aborted by user during USB valve connect.", TESTSTATUS.ABORTED);
                                return;
                            }
                        }
                    }

                    // Clears all run state under the lock, so the signal handler cannot mix data
                    // from an earlier run. With _initPressureCheck null, packets are ignored until
                    // the list is created.
                    lock (_LockFinishTest)
                    {
                        _SigColIRPHighPressure = null;
                        _initPressureCheck = null;
                        _LowerBoundIndex = 0;
                        _StableSystem = false;
                        _EvaluateSignal = false;
                    }
                    SetExternalPressureState(0);
                    base.Instrument.SendCommand(CEModule, "hprs_lifter 0");
                    base.Instrument.OpenChannel(CEModule, "RDSIGMON");
                    base.Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                    // Monitors only signal 15, the signal the handler accepts.
                    base.Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 15");
                    base.Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");
                    base.Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");

                    // On the full instrument, both lifters are cleared first. Each command waits
                    // with the same 40000 timeout argument and event code as the other vial moves,
                    // and a timeout ends the test with ERROR.
                    if (!IsModuleTest)
                    {
                        if (CheckForTimeout(SendWaitEvent(CEModule, "rinl", 40000, "15550")))
                        {
                            AbortTest(Resources.Strings.TimeoutRemoveVialFromInletLifter, TESTSTATUS.ERROR);
                            return;
                        }
                        if (CheckForTimeout(SendWaitEvent(CEModule, "rout", 40000, "15550")))
                        {
                            AbortTest(Resources.Strings.TimeoutRemoveVialFromOutletLifter, TESTSTATUS.ERROR);
                            return;
                        }
                    }

                    if (IsModuleTest)
                        base.Instrument.SendCommand(CEModule, "prsc 0");
                    lock (_LockFinishTest)
                    {
                        // Created after monitoring and pressure control are set up, so only
                        // samples from this point on are judged by the startup check.
                        _initPressureCheck = new List<double>();
                    }
                    SetExternalPressureState(2000); //Set pressure control to 2000 mbar
                    // Returns without enabling evaluation, because the signal handler advances
                    // this step itself after its startup check.
                    return;

                case (int)ProcedureSteps.TightnessUpToGroundAndHiPotValve:
                    SetExternalPressureState(-1);
                    SwitchValve((int)ValvePositions.HydraulicJunction1, 0);
                    SwitchValve((int)ValvePositions.HydraulicRinser1, 0);
                    SwitchValve((int)ValvePositions.HydraulicRinser2, 0);
                    // Blocks until the signal handler has created the collection. The window set
                    // at the end of this method needs its data.
                    while (LockedSigColIRPHighPressure == null || LockedSigColIRPHighPressure.SIGNALS[0].GetSignalDataY() == null)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                    break;
                case (int)ProcedureSteps.TightnessUpToGroundAndJunctionValve:
                    SetExternalPressureState(-1);
                    SwitchValve((int)ValvePositions.HydraulicJunction1, 1);
                    SwitchValve((int)ValvePositions.HydraulicRinser1, 1);
                    SwitchValve((int)ValvePositions.HydraulicRinser2, 0);
                    break;
                case (int)ProcedureSteps.TightnessUpToGroundValveAndInletLifter:
                    if (IsModuleTest)
                    {
                        // In a module test the USB valve stands in for sealing the lifter with a
                        // vial.
                        _usbValve.Activate();
                    }
                    else
                    {
                        // Loads vial "VialN" into lifter 1. The tightness steps that use the
                        // outlet lifter load "VialO" into lifter 2.
                        if (CheckForTimeout(SendWaitEvent(CEModule, "Vialhandler:Loadvial 1,3," + _UsedVialsList["VialN"].VialPos.ToString(), 40000, "15550")))
                        {
                            AbortTest(Resources.Strings.TimeoutSealingInletLifter, TESTSTATUS.ERROR);
                            return;
                        }
                    }
                    SetExternalPressureState(-1);
                    SwitchValve((int)ValvePositions.HydraulicJunction1, 0);
                    SwitchValve((int)ValvePositions.HydraulicRinser1, 1);
                    SwitchValve((int)ValvePositions.HydraulicRinser2, 0);
                    break;
                case (int)ProcedureSteps.TightnessUpToOutletLifterAndHiPotValve:
                    if (IsModuleTest)
                    {
                        _usbValve.Activate();
                    }
                    else
                    {
                        if (CheckForTimeout(SendWaitEvent(CEModule, "Vialhandler:Loadvial 2,3," + _UsedVialsList["VialO"].VialPos.ToString(), 40000, "15550")))
                        {
                            AbortTest(Resources.Strings.TimeoutSealingOutletLifter, TESTSTATUS.ERROR);
                            return;
                        }
                    }
                    SetExternalPressureState(-1);
                    SwitchValve((int)ValvePositions.HydraulicJunction1, 0);
                    SwitchValve((int)ValvePositions.HydraulicRinser1, 0);
                    SwitchValve((int)ValvePositions.HydraulicRinser2, 1);
                    break;
                case (int)ProcedureSteps.TightnessUpToInletAndOutletLifter:
                    // In a module test no vial or USB valve is moved here. Only the hydraulic
                    // valves below differ from the earlier steps.
                    if (!IsModuleTest)
                    {
                        if (CheckForTimeout(SendWaitEvent(CEModule, "Vialhandler:Loadvial 1,3," + _UsedVialsList["VialN"].VialPos.ToString(), 40000, "15550")))
                        {
                            AbortTest(Resources.Strings.TimeoutSealingInletLifter, TESTSTATUS.ERROR);
                            return;
                        }
                        if (CheckForTimeout(SendWaitEvent(CEModule, "Vialhandler:Loadvial 2,3," + _UsedVialsList["VialO"].VialPos.ToString(), 40000, "15550")))
                        {
                            AbortTest(Resources.Strings.TimeoutSealingOutletLifter, TESTSTATUS.ERROR);
                            return;
                        }
                    }
                    SetExternalPressureState(-1);
                    SwitchValve((int)ValvePositions.HydraulicJunction1, 0);
                    SwitchValve((int)ValvePositions.HydraulicRinser1, 1);
                    SwitchValve((int)ValvePositions.HydraulicRinser2, 1);
                    break;
                case (int)ProcedureSteps.ReleasePressureInletLifter:
                    if (IsModuleTest)
                    {
                        // Releases the USB valve together with the rinser valve before the common
                        // valve setup below.
                        _usbValve.Deactivate();
                        SwitchValve((int)ValvePositions.HydraulicRinser2, 0);
                    }
                    else
                    {
                        // On the full instrument, the vial is removed from the lifter before
                        // pressure is vented.
                        if (CheckForTimeout(SendWaitEvent(CEModule, "rinl", 40000, "15550")))
                        {
                            AbortTest(Resources.Strings.TimeoutRemoveVialFromInletLifter, TESTSTATUS.ERROR);
                            return;
                        }
                    }
                    SetExternalPressureState(-1);
                    SwitchValve((int)ValvePositions.HydraulicJunction1, 0);
                    SwitchValve((int)ValvePositions.HydraulicRinser1, 0);
                    SwitchValve((int)ValvePositions.HydraulicRinser2, 0);
                    break;
                case (int)ProcedureSteps.ReleasePressureOutletLifter:
                    if (IsModuleTest)
                    {
                        _usbValve.Deactivate();
                        SwitchValve((int)ValvePositions.HydraulicRinser1, 0);
                        SwitchValve((int)ValvePositions.HydraulicJunction1, 0);
                    }
                    else
                    {
                        if (CheckForTimeout(SendWaitEvent(CEModule, "rout", 40000, "15550")))
                        {
                            AbortTest(Resources.Strings.TimeoutRemoveVialFromOutletLifter, TESTSTATUS.ERROR);
                            return;
                        }
                    }
                    SetExternalPressureState(-1);
                    SwitchValve((int)ValvePositions.HydraulicJunction1, 0);
                    SwitchValve((int)ValvePositions.HydraulicRinser1, 0);
                    SwitchValve((int)ValvePositions.HydraulicRinser2, 0);
                    break;
                case (int)ProcedureSteps.HighPressRestrictionCheck:
                    SetExternalPressureState(-1);
                    // The restriction check opens rinser 2. In a module test it also opens
                    // junction 1 and releases the USB valve.
                    SwitchValve((int)ValvePositions.HydraulicRinser2, 1);
                    if (IsModuleTest)
                    {
                        SwitchValve((int)ValvePositions.HydraulicJunction1, 1);
                        _usbValve.Deactivate();
                    }
                    break;
                case (int)ProcedureSteps.AutomaticControlTest:
                    // The last step performs no measurement. It sets pressure control to 0 and
                    // finishes the test as PASSED, without opening an evaluation window.
                    SetExternalPressureState(0);
                    TestAutomation.Finish(TESTSTATUS.PASSED);
                    return;
            }

			lock (_LockFinishTest)
			{
				// The window starts at the newest existing point, so only data recorded after this
				// step's setup is judged. Setting _EvaluateSignal in the same lock keeps the
				// handler from seeing one without the other.
				_LowerBoundIndex = _SigColIRPHighPressure.SIGNALS[0].GetSignalDataY().Length - 1;
				_EvaluateSignal = true;
			}
        }
    }
}
