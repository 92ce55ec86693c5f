/*
 * Runs a detector check in which a test cassette is installed and the inlet lifter is cycled many
 * times while the detector's raw signal is recorded. The test then passes or fails on the largest
 * baseline excursion seen during that run. The Initializing handler subscribes Procedure_NextStep,
 * which runs the ProcedureSteps in order, and each step that succeeds calls PerformNextStep to
 * reach the next one. Signal packets arrive separately through OnSignalData and are stored only
 * while _EvaluateSignal is true, under _LockFinishTest. On finish, the Finished handler stops raw
 * monitoring, closes the channel and aborts the CE module.
 */
using System;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Common;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.Automation;
using Agilent.LabDeviceToolkit.Analysis;
using System.Windows.Forms;
using System.Drawing;
using static Agilent.LabDeviceToolkit.Xml.TestProcedure;
using Agilent.LabDeviceToolkit.Windows.Forms;
using Math=System.Math;
using Analysis=Agilent.LabDeviceToolkit.Analysis.Math;


namespace G7101A
{
	public class DetectorCassetteInsertion : G7101AFinalTestBaseClass
	{
		#region ConstData

		private const Int32 _VialPosInlet 		= 47;
		#endregion

		/// <summary>
		/// The order of these members matters: each is cast to int and compared with
		/// Procedure.CurrentStepIndex, so Initialize is step 0, InsertCassette step 1 and
		/// MechanicalShock step 2.
		/// </summary>
		private enum ProcedureSteps
		{
			Initialize,
			InsertCassette,
			MechanicalShock,
		}

// *********************************************************************
// Constructor & spy events
// *********************************************************************
		private Boolean _EvaluateSignal;
		/// <summary>
		/// The handler creates this collection lazily, Initialize resets it to null, and the
		/// MechanicalShock evaluation reads it, so the evaluation depends on the handler having
		/// created it during the run.
		/// </summary>
		private SIGNALCOLLECTION _SigColDetectorSigCasIns;
		/// <summary>
		/// Initialize sends this definition to the detector through GetCommandString, with all
		/// double quotes removed.
		/// </summary>
		private DADSignal _Signal1 = new DADSignal("SIG1", 254, 4, 0, 0);

		public DetectorCassetteInsertion()
		{
			this.IsTest = true;
			this.TestAutomation.Finished 		+= new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
			this.Automation.Initializing 		+= new EventHandler(Automation_Initializing);
			// The signal handler may run on another thread than the procedure steps, which is why
			// it takes _LockFinishTest before touching the collection.
			this.OnSignalData					+= new EventHandler<ComponentDataEventArgs>(DetectorCassetteInsertion_OnSignalData);
		}

		/// <summary>
		/// Packets are dropped unless the test is running and _EvaluateSignal is set, so data that
		/// arrives during Initialize and InsertCassette is never stored.
		/// </summary>
		private void DetectorCassetteInsertion_OnSignalData(object sender, ComponentDataEventArgs e)
		{
			if(!this.TestAutomation.IsRunning)
				return;
			if (!_EvaluateSignal)
				return;
			LCSignalData sigData = e.Data as LCSignalData;
			// The lock keeps the collection's creation and its appends from interleaving with
			// other code that locks _LockFinishTest.
			lock(_LockFinishTest)
			{
				// The packet that creates the collection only sets up labels and the single blue
				// signal; its own points are not added, and recording starts with the next packet.
				if (_SigColDetectorSigCasIns == null)
				{
					_SigColDetectorSigCasIns = TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.DetectorSignals);
					_SigColDetectorSigCasIns.X_LABEL = Resources.Strings.TimeInSeconds;
					_SigColDetectorSigCasIns.Y_LABEL = Resources.Strings.MAU;
					_SigColDetectorSigCasIns.AddSignal("Signal 1", Color.Blue);
				}
				else
				{
					// The X step is set once, from the first stored packet: an Interval of 500
					// gives a step of 0.5.
					if (!_SigColDetectorSigCasIns.SIGNALS[0].X_STEPSpecified)
						_SigColDetectorSigCasIns.SIGNALS[0].SET_XSTEP(0, sigData.Interval / 1000.0);

					// Whatever scale the detector reports, the fixed value is forced before
					// ScaledDataPoints is read, so every stored point uses the same factor.
					if (sigData.Scale != 4.768_371_582_031_25E-04)
						sigData.Scale = 4.768_371_582_031_25E-04;

					// Points are always appended to SIGNALS[0], the only signal added to this
					// collection.
					_SigColDetectorSigCasIns.SIGNALS[0].AddDataPointsY(sigData.ScaledDataPoints);
				}
			}

		}
// *********************************************************************
// Automation events
// *********************************************************************
		void Automation_Initializing(object sender, EventArgs e)
		{
			// This runs during automation initialization, so the step handler is attached before
			// the procedure starts raising steps.
			this.Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
		}
		////////////////////////////////////////////////////////////////////////////
		protected override void Start()
		{   
        }
		/////////////////////////////////////////////////////////////////////////////
		void TestAutomation_Finished(object sender, TestFinishEventArgs e)
		{// release spy events
		 // release resources
			this.Instrument.SendCommand(this.DetectorModule, "RAWD:SIGMON 0");
			// Monitoring is switched off first and the continuous monitor setting removed; only
			// then is the RDSIGMON channel closed.
			this.Instrument.SendCommand(this.DetectorModule, "RAWD:CSIGMON:REM");
			
			this.Instrument.CloseChannel(this.DetectorModule, "RDSIGMON"); 
			
			// The abort command goes to the CE module, which stops any cosy list that is still
			// running, for example after a timeout or a failed limit.
			this.Instrument.SendCommand(this.CEModule, "abrt");
			CalculateAndSetTestProgress(true);
		}
		/////////////////////////////////////////////////////////////////////////////
		private Boolean WaitUntilReadyForStart(Int32 timeout, Boolean abortTest)
		{
			// If the Start state already carries code 00129, the method returns true at once and
			// does not wait.
			LCEventData startEvent = this.Instrument.LookupStateMachine(this.DetectorModule, "Start");
			if (startEvent.Code != "00129")
			{
				System.Diagnostics.Debug.WriteLine("Waiting until detector is ready for start...");
				// Otherwise it waits up to timeout milliseconds for event 00129; on a timeout it
				// aborts the test only when abortTest is true.
				if (!WaitEvent(this.DetectorModule, timeout, "00129"))
				{
					if (abortTest)
					{
						System.Diagnostics.Debug.WriteLine("Aborting test because detector did not become ready in time!");
						AbortTest(Resources.Strings.FailedToStartAnalysis, TESTSTATUS.ABORTED);
					}
					// A false result means the wait timed out. Initialize calls this with
					// abortTest false and ignores the result, so a detector that stays not ready
					// does not stop the test there.
					return false;
				}
			}
			return true;
		}
		/////////////////////////////////////////////////////////////////////////////
		void Procedure_NextStep()
		{
			// The argument is false while steps execute; the Finished handler passes true.
			CalculateAndSetTestProgress(false);//<<<------(FALSE for execution; TRUE for finish)

			switch (this.Procedure.CurrentStepIndex)
			{
				case (int)ProcedureSteps.Initialize:
					// Clearing the collection and the flag lets a repeated run start with an empty
					// recording.
					_SigColDetectorSigCasIns = null;
					_EvaluateSignal = false;
					WaitUntilReadyForStart(10000, false);
					// The signal definition is sent first, then the peak width, with a second
					// readiness wait after both.
					this.Instrument.SendCommand(this.DetectorModule, _Signal1.GetCommandString().Replace("\"", ""));
					// The value of DetectorPeakwidthNumber is appended as text, exactly as stored.
					this.Instrument.SendCommand(this.DetectorModule, "PKWD " + Values["DetectorPeakwidthNumber"].VALUEVAL);
					WaitUntilReadyForStart(10000, false);
					// Recording stays off here; only MechanicalShock sets the flag, just before
					// the lifter sequence starts.
					_EvaluateSignal = false;

					// If the raw-data channel cannot be opened, the test is aborted and no monitor
					// commands are sent.
					if (!this.Instrument.OpenChannel(this.DetectorModule, "RDSIGMON"))
					{
						AbortTest(Resources.Strings.UnableOpenRawDataChannel, TESTSTATUS.ABORTED);
					}
					else
					{
						LCReplyData sfDef;
						// The replies are not checked. Monitoring is stopped, configured with
						// CSIGMON:SET 0 and SIGMON:TIME 1, then started again, so data begins to
						// flow from the final command onward.
						sfDef = this.Instrument.SendCommand(this.DetectorModule, "RAWD:SIGMON 0");
						sfDef = this.Instrument.SendCommand(this.DetectorModule, "RAWD:CSIGMON:SET 0");
						sfDef = this.Instrument.SendCommand(this.DetectorModule, "RAWD:SIGMON:TIME 1");
						sfDef = this.Instrument.SendCommand(this.DetectorModule, "RAWD:SIGMON 1");
					}
					this.Procedure.PerformNextStep();
					break;

				case (int)ProcedureSteps.InsertCassette:

					// When the setting is missing or does not parse as a Boolean, the
					// red-interface cassette is expected; TryParse leaves false on failure.
					Boolean useCassetteWithGreenInterface = false;
					if(this.Values["UseCassetteWithGreenInterface"] != null)
						Boolean.TryParse(this.Values["UseCassetteWithGreenInterface"].VALUEVAL, out useCassetteWithGreenInterface);
					Boolean present = false;
					if (useCassetteWithGreenInterface)
					{
						present = CheckRequiredCassette(G7101AFinalTestBaseClass.AvailableCassettes.DetectorTestCassetteGreenInterface);
					}
					else
					{
						present = CheckRequiredCassette(G7101AFinalTestBaseClass.AvailableCassettes.DetectorTestCassetteRedInterface);
					}

					// The install dialog appears only when CheckRequiredCassette does not find the
					// expected cassette; otherwise the step goes straight to the final-test
					// question.
					if (!present)
					{
						// If the lifters cannot be unloaded, the step returns without advancing
						// and without aborting.
						if (!this.UnloadAllLifters())
						{
							return;
						}

						// The prompt text follows the same green or red choice as the cassette
						// check.
						if (ShowMessageBox(useCassetteWithGreenInterface ? Resources.Strings.PleaseInstallNoiseDriftCassetteGreen : Resources.Strings.PleaseInstallNoiseDriftCassette, UIMessageDialog.Icons.Information, UIMessageDialog.Buttons.OKCancel) == DialogResult.OK)
						{
							// On OK, the expected cassette is recorded as inserted; the user's
							// confirmation is trusted, and the cassette is not checked again here.
							SetInsertedCassette((G7101AFinalTestBaseClass.AvailableCassettes)(useCassetteWithGreenInterface ? G7101AFinalTestBaseClass.AvailableCassettes.DetectorTestCassetteGreenInterface : G7101AFinalTestBaseClass.AvailableCassettes.DetectorTestCassetteRedInterface));
							SetTestInformation("User confirmed the installation of the correct cassette");
						}
						else
						{
							AbortTest(Resources.Strings.AbortedByUserWhileNoiseDriftCassetteInstallation, TESTSTATUS.ABORTED);
							break;
						}
					}

					// Spaces are removed and the text is upper-cased before comparing, so "yes"
					// and "Y ES" both select the final-test path.
					if (this.Values["IsFinalTest"].VALUEVAL.Replace(" ", "").ToUpper() == "YES")
					{
					  // The question asks whether there were problems, so only No counts as
					  // success; any other answer ends the test with ERROR.
					  if (DialogResult.No == ShowMessageBox(Resources.Strings.AnyProblemsDuringCassetteInstallation,
																UIMessageDialog.Icons.Information,
																UIMessageDialog.Buttons.YES_NO))
					  {
						  SetTestInformation(Resources.Strings.NoiseDriftCassetteInstallationOK);
						  this.Procedure.PerformNextStep();
					  }
					  else
					  {
						  AbortTest(Resources.Strings.NoiseDriftCassetteInstallationNotOK, TESTSTATUS.ERROR);
					  }
					}
					  else
					  {
						this.Procedure.PerformNextStep();
					  }
					break;

				case (int)ProcedureSteps.MechanicalShock:
					
					// The detector must report event 00109 within 30 s of the prep command; a
					// timeout aborts the test and ends the step.
					Boolean res = CheckForTimeout(this.SendWaitEvent(this.DetectorModule, "prep", 30000, "00109"));
					if(res)
					{
						AbortTest(Resources.Strings.TimeoutOccuredWhilePreparingDetector, TESTSTATUS.ABORTED);
						return;
					}

					//DEL cosylist
					Int32 eventNoCosyList = 2701;
					// The list number 2701 is used both as the list id and as the event number
					// raised when the list ends. It is deleted before it is recreated, so a list
					// left over from an earlier run does not keep its old entries.
					this.Instrument.SendCommand(this.CEModule, "COSY:DEL " + eventNoCosyList.ToString());

					//NEW cosylist
					this.Instrument.SendCommand(this.CEModule, "COSY:NEW " + eventNoCosyList.ToString());

					// The list runs rinl, then a repeated block. It starts at rept with
					// NoOfInletLifterMoves passes and ends at erpt. Each pass loads the vial from
					// the VialN position, waits 3.00, unloads it and waits 3.00 again.
					this.Instrument.SendCommand(this.CEModule, "cosy:iseq " + eventNoCosyList.ToString() + ",\"rinl\"");
					this.Instrument.SendCommand(this.CEModule, "cosy:rept " + eventNoCosyList.ToString() + "," + this.Values["NoOfInletLifterMoves"].VALUEVAL);
					this.Instrument.SendCommand(this.CEModule, "cosy:iseq " + eventNoCosyList.ToString() + ",\"Vialhandler:Loadvial 1,3," + _UsedVialsList["VialN"].VialPos.ToString() + "\"");
					this.Instrument.SendCommand(this.CEModule, "COSY:WAIT " + eventNoCosyList.ToString() + ",3.00");
					this.Instrument.SendCommand(this.CEModule, "cosy:iseq " + eventNoCosyList.ToString() + ",\"Vialhandler:unloadvial " + _UsedVialsList["VialN"].VialPos.ToString() + "\"");
					this.Instrument.SendCommand(this.CEModule, "COSY:WAIT " + eventNoCosyList.ToString() + ",3.00");

					this.Instrument.SendCommand(this.CEModule, "cosy:erpt " + eventNoCosyList.ToString());
					// The evnt entry makes the list raise event 00300 with its own number, which
					// the wait after strs looks for.
					this.Instrument.SendCommand(this.CEModule, "cosy:evnt " + eventNoCosyList.ToString() + "," + eventNoCosyList.ToString());

					// Recording is switched on just before the list starts, so the stored signal
					// covers the lifter movements.
					_EvaluateSignal = true;

					//LOAD and STRT cosylist
					Int32 averageTime = ConvertStringToInteger(this.Values["NoOfInletLifterMoves"].VALUEVAL) * 2 * 40;
					this.Instrument.SendCommand(this.CEModule, "CassetteTemperatureEnableAnalysis 1");
					// The timeout in milliseconds is NoOfInletLifterMoves × 2 × 40 × 1000; with 10
					// moves it is 800 × 1000 = 800000 ms. The wait ends on event "00300,2701".
					LCReplyData result = this.SendWaitEvent(this.CEModule, "strs " + eventNoCosyList.ToString(), 1000 * averageTime, "00300," + eventNoCosyList);
					if(CheckForTimeout(result))
					{
						AbortTest(Resources.Strings.TimeoutWhileRunningCosylist, TESTSTATUS.ABORTED);
						this.Instrument.SendCommand(this.CEModule, "abrt");
						return;
					}
					else
					{
						// A reply that is not an accepted command, or one whose description says
						// an analysis is already running, aborts the test and shows the
						// instrument's localized description.
						if((result.CodeDescription.Contains("Analysis already in progress")) || !result.IsAcceptedCommand)
						{
							AbortTest(result.CodeDescriptionLocalized, TESTSTATUS.ABORTED);
						}
						else
						{
							// The deflection is the larger absolute value of the signal's maximum
							// and minimum. For data from -3.2 to 1.5 it is max(1.5, 3.2) = 3.2
							// mAU. For data from -3 to -1 it is max(1, 3) = 3.
							Double maxValuePos = Math.Abs(Analysis.MaxArray(this._SigColDetectorSigCasIns.SIGNALS[0].GetSignalDataY()));
							Double maxValueNeg = Math.Abs(Analysis.MinArray(this._SigColDetectorSigCasIns.SIGNALS[0].GetSignalDataY()));
							Double maxValue = Analysis.MaxArray(new Double[]{maxValuePos, maxValueNeg});

							// The test passes only when the MaxBaselineDeflection range's
							// CompareTo returns 0 for the measured value; any other result records
							// a failing value and ends with ERROR.
							if (Limits.GetLimitRange("MaxBaselineDeflection").CompareTo(maxValue) == 0)
							{
								// The value is recorded with its pass flag, the key
								// BaseLineDeflectionMechShock and the limit range in both
								// branches, so the report shows it whether the test passes or
								// fails.
								this.AddNamedValue(Resources.Strings.MeasuredBaselineDeflection, ConvertDoubleToString(maxValue), Resources.Strings.MAU, true, "BaseLineDeflectionMechShock", Limits.GetLimitRange("MaxBaselineDeflection"));
								SetTestInformation(Resources.Strings.BaselineDeflectionMechShockOK);
								TestAutomation.Finish(TESTSTATUS.PASSED);
							}
							else
							{
								this.AddNamedValue(Resources.Strings.MeasuredBaselineDeflection, ConvertDoubleToString(maxValue), Resources.Strings.MAU, false, "BaseLineDeflectionMechShock", Limits.GetLimitRange("MaxBaselineDeflection"));
								AbortTest(Resources.Strings.BaselineDeflectionMechShockNotOK, TESTSTATUS.ERROR);
							}
						}
					}
					break;
			}
		}
	}
}
