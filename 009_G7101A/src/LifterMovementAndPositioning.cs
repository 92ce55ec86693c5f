/*
 * Runs a lifter final test on an instrument module. Each lifter is driven up and down by
 * closed-loop move commands sent over the trace channel, while encoder and motor-current signals
 * stream in. Procedure_NextStep starts each procedure step. LifterMovementAndPositioning_OnData
 * reacts to end-of-move trace replies, and LifterMovementAndPositioning_OnSignalData records
 * samples and starts the next move once the lifter is idle. A range step stores the seal and
 * end-stop encoder positions in _CurrentLifterEndPos, and the following move step uses them to
 * pick which current samples to average, so each range step must run before its move step.
 */
using System;
using System.Collections.Generic;

using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Automation;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Xml;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit.Analysis;

namespace G7101A
{
	public class LifterMovementAndPositioning : G7101AFinalTestBaseClass
	{

		/// <summary>
		/// Divisor applied to the encoder scale so plotted encoder values are in thousands of
		/// steps; EvaluateLifterMove multiplies samples by 1000 to get back to raw steps before
		/// comparing them with end positions.
		/// </summary>
		private const Int32 _EncoderStepDisplayScale = 1000;
		/// <summary>
		/// Encoder positions measured during a range step: SealPosEncoderValue at the end of the
		/// upward move, EndStopEncoderValue at the end of the following downward move.
		/// </summary>
		public class LifterEndPositions
		{
			public Int32 SealPosEncoderValue;
			public Int32 EndStopEncoderValue;

			public LifterEndPositions()
			{
			}
		}

		// Test improvements
        private bool _SingleLifterOnlyTest = false;
		/// <summary>
		/// Wires the finish, trace-data, signal-data and initializing handlers; the step handler is
		/// attached later in Automation_Initializing, once Procedure is available to it.
		/// </summary>
		public LifterMovementAndPositioning()
		{
			IsTest = true;

			//Step 5.) Add user provided event handlers
			TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
			OnData += new EventHandler<ComponentDataEventArgs>(LifterMovementAndPositioning_OnData);
			OnSignalData += new EventHandler<ComponentDataEventArgs>(LifterMovementAndPositioning_OnSignalData);
			Automation.Initializing += new EventHandler(Automation_Initializing);

			_CurrentLifterEndPos = new LifterEndPositions();
		}

		/// <summary>
		/// Subscribes to step changes and reads the SingleLifterOnlyTest value. Spaces are removed
		/// and the text upper-cased before comparing, so "y es" or "Yes" both turn the flag on. In
		/// single-lifter mode the inlet steps drive lifter 2 and the tray move is skipped.
		/// </summary>
		private void Automation_Initializing(object sender, EventArgs e)
		{
			Procedure.Procedure_NextStep += new Agilent.LabDeviceToolkit.Xml.TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
            if ((Values != null) && (Values["SingleLifterOnlyTest"] != null))
            {
                if (Values["SingleLifterOnlyTest"].VALUEVAL.Replace(" ", "").ToUpper() == "YES")
                    _SingleLifterOnlyTest = true;
            }
		}

		/// <summary>
		/// Only starts the progress timer; the first procedure step, not this method, opens
		/// channels and starts signal monitoring.
		/// </summary>
		protected override void Start()
		{
			//default implementation.
			//you can redefine the Start method of your test if needed
			StartTestProgressTimer();
		}

		#region Constants
		/// <summary>
		/// Member order must match the procedure's step indices, because every switch compares
		/// these values with Procedure.CurrentStepIndex; reordering them would run the wrong step
		/// logic.
		/// </summary>
		enum ProcedureSteps
		{
			InitializeTest,							// 0
			InletLifterMoveRange,					// 1
			InletLifterMove,						// 2
			OutletLifterMoveRange,					// 3
			OutletLifterMove,						// 4
			ReplenishLifterMoveRange,				// 5
			ReplenishLifterMove						// 6
		}
		#endregion

		#region properties
		/// <summary>
		/// One collection per lifter move step, created lazily by AddDataToSignalCollection on the
		/// first sample of that step and cleared again in InitializeTest.
		/// </summary>
		SIGNALCOLLECTION _SigColInletLifterEncoderPos;
		SIGNALCOLLECTION _SigColOutletLifterEncoderPos;
		SIGNALCOLLECTION _SigColReplenishLifterEncoderPos;
		/// <summary>
		/// Points at whichever per-lifter collection the current move step fills; SIGNALS[0] holds
		/// encoder samples and SIGNALS[1] holds current samples.
		/// </summary>
		SIGNALCOLLECTION _SigColCurrentStep;
		/// <summary>
		/// Gate for both data handlers; set when a lifter step starts moving and cleared when a
		/// step passes, fails or ends its range measurement.
		/// </summary>
		Boolean _EvaluateSignal;
		/// <summary>
		/// Direction of the last commanded move, set by MoveLifterUp and MoveLifterDown; the
		/// handlers use it to decide what the next move is and what an end-of-move reply means.
		/// </summary>
		Boolean _CurrentMoveIsUpwards;
		/// <summary>
		/// True from sending a move until its end-of-move trace reply arrives; while set, the
		/// signal handler starts no new move.
		/// </summary>
		Boolean _LifterMoveInProgress;
		/// <summary>
		/// Count of completed downward moves in the current step, reset on every step change and
		/// compared with NoOfLifterMoves in EvaluateLifterMove.
		/// </summary>
		Int32 _CurrentStepNoOfMoves;
		LifterEndPositions _CurrentLifterEndPos;
		#endregion

		#region methods
		/// <summary>
		/// Cleanup after the test ends: stops raw signal monitoring, removes the monitored signals
		/// and closes RDSIGMON. Then it lowers the lifters with the non-range move, calls
		/// DeviceVialHandlerInit when all lifters were used, closes the trace channel and marks
		/// progress as complete.
		/// </summary>
		private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
		{
			Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
			Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");
			Instrument.CloseChannel(CEModule, "RDSIGMON");
			Instrument.SendCommandEx(CEModule, "clear * all", "TR");

			MoveLifterDown(2, false);
            if (!_SingleLifterOnlyTest)
            {
                MoveLifterDown(1, false);
                MoveLifterDown(3, false);
                Instrument.SendCommandEx(CEModule, "call DeviceVialHandlerInit", "TR");
            }
			Instrument.CloseChannel(CEModule, "TR");

			CalculateAndSetTestProgress(true);	//Nothing left to do !
		}

		/// <summary>
		/// Handles trace-channel text. On an end-of-move reply it clears the in-progress flag and
		/// counts downward moves. In a range step, an upward end stores the seal position and
		/// starts the downward range move; a downward end stores the end stop and evaluates the
		/// range. In a move step, the currents are evaluated after each downward move.
		/// </summary>
		private void LifterMovementAndPositioning_OnData(object sender, ComponentDataEventArgs e)
		{
			LCUnparsedStringData trText = e.Data as LCUnparsedStringData;
			if (!TestAutomation.IsRunning) return;
			if (trText.ChannelName.ToUpper() != "TR") return;
			if (!_EvaluateSignal) return;
			// Shares this lock with the signal handler, so a move finishing and a new move
			// starting cannot interleave.
			lock (_LockFinishTest)
			{
				TraceReply traceReply = EvaluateTraceData(trText);
				if (traceReply.IsEndOfMoveReply)
				{
					_LifterMoveInProgress = false;
					if (!_CurrentMoveIsUpwards)
						_CurrentStepNoOfMoves++;	// one move done, will be reset when new test step or new lifter starts

					switch (Procedure.CurrentStepIndex)
					{
						case ((int)ProcedureSteps.InletLifterMoveRange):
							if (_CurrentMoveIsUpwards)
							{
								_CurrentLifterEndPos.SealPosEncoderValue = traceReply.EndOfMoveEncoderPosition;
                                MoveLifterDown(_SingleLifterOnlyTest ? 2: 1, true);	//move down - range mode
							}
							else
							{
								// Evaluation is switched off before the range check, so no further
								// samples start moves while the result is recorded and the next
								// step begins.
								_EvaluateSignal = false;
								_CurrentLifterEndPos.EndStopEncoderValue = traceReply.EndOfMoveEncoderPosition;
								EvaluateLifterMoveRange(_CurrentLifterEndPos);
							}

							break;
						case ((int)ProcedureSteps.OutletLifterMoveRange):
							if (_CurrentMoveIsUpwards)
							{
								_CurrentLifterEndPos.SealPosEncoderValue = traceReply.EndOfMoveEncoderPosition;
								MoveLifterDown(2, true);	//move down - range mode
							}
							else
							{
								_EvaluateSignal = false;
								_CurrentLifterEndPos.EndStopEncoderValue = traceReply.EndOfMoveEncoderPosition;
								EvaluateLifterMoveRange(_CurrentLifterEndPos);
							}
							break;
						case ((int)ProcedureSteps.ReplenishLifterMoveRange):
							if (_CurrentMoveIsUpwards)
							{
								_CurrentLifterEndPos.SealPosEncoderValue = traceReply.EndOfMoveEncoderPosition;
								MoveLifterDown(3, true);	//move down - range mode
							}
							else
							{
								_EvaluateSignal = false;
								_CurrentLifterEndPos.EndStopEncoderValue = traceReply.EndOfMoveEncoderPosition;
								EvaluateLifterMoveRange(_CurrentLifterEndPos);
							}
							break;
						case ((int)ProcedureSteps.InletLifterMove):
						case ((int)ProcedureSteps.OutletLifterMove):
						case ((int)ProcedureSteps.ReplenishLifterMove):
							// Only a finished downward move triggers evaluation, so each
							// evaluation covers complete up/down cycles recorded so far in the
							// step's collection.
							if (!_CurrentMoveIsUpwards)
							{
								EvaluateLifterMove(_SigColCurrentStep);
							}
							break;
						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Accepts only signal 4001 (encoder) and 4005 (lifter current), the two IDs requested in
		/// InitializeTest. Each sample batch is stored, and when no move is running and
		/// CheckStableValue accepts the encoder trace of the current step, the opposite move is
		/// started. This lets move steps shuttle the lifter up and down until EvaluateLifterMove
		/// moves on.
		/// </summary>
		private void LifterMovementAndPositioning_OnSignalData(object sender, ComponentDataEventArgs e)
		{
			LCSignalData signalData = e.Data as LCSignalData;
			if (signalData.SignalID != 4001 && signalData.SignalID != 4005)
				return;
			if (!TestAutomation.IsRunning)
				return;
			if (!_EvaluateSignal)
				return;
			lock (_LockFinishTest)
			{
				AddDataToSignalCollection(signalData);

				if (!_LifterMoveInProgress &&
					 CheckStableValue(_SigColCurrentStep.SIGNALS[0].GetSignalDataY(), 0, 100))
				{
					// no current activity
					Int32 lifter = 0;
					// Maps the step to a lifter number (1 inlet, 2 outlet, 3 replenish); in
					// single-lifter mode the inlet steps use lifter 2.
					switch (Procedure.CurrentStepIndex)
					{
						case ((int)ProcedureSteps.InletLifterMove):
                            lifter = _SingleLifterOnlyTest ? 2 : 1;
							break;
						case ((int)ProcedureSteps.InletLifterMoveRange):
                            lifter = _SingleLifterOnlyTest ? 2 : 1;
							break;
						case ((int)ProcedureSteps.OutletLifterMove):
							lifter = 2;
							break;
						case ((int)ProcedureSteps.OutletLifterMoveRange):
							lifter = 2;
							break;
						case ((int)ProcedureSteps.ReplenishLifterMove):
							lifter = 3;
							break;
						case ((int)ProcedureSteps.ReplenishLifterMoveRange):
							lifter = 3;
							break;
					}
						// Reverses direction: after an upward move the lifter goes down in range
						// mode, otherwise it goes up.
						if (_CurrentMoveIsUpwards)
						{
							MoveLifterDown(lifter, true);
						}
						else
						{
							MoveLifterUp(lifter);
						}
				}
			}
		}

		/// <summary>
		/// Adds the encoder signal as index 0 and the current signal as index 1; the rest of the
		/// class depends on this index order.
		/// </summary>
		private void ConfigCurrentStepSigCol()
		{
			if (_SigColCurrentStep == null)
				return;
			_SigColCurrentStep.X_LABEL = Resources.Strings.TimeInSeconds;
			_SigColCurrentStep.AddSignal(Resources.Strings.EncoderSignal, System.Drawing.Color.Red);
			_SigColCurrentStep.AddSignal(Resources.Strings.LifterCurrent, System.Drawing.Color.Blue);
		}

		/// <summary>
		/// Appends a sample batch to the per-lifter collection of the current move step; samples in
		/// any other step are dropped. The first call in a move step only creates and configures
		/// the collection and returns, so that batch is not stored.
		/// </summary>
		private void AddDataToSignalCollection(LCSignalData data)
		{
			if (!TestAutomation.IsRunning)
				return;
			switch (Procedure.CurrentStepIndex)
			{
				case ((int)ProcedureSteps.InletLifterMove):
					if (_SigColInletLifterEncoderPos == null)
					{
						_SigColInletLifterEncoderPos = TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.InletLifterEncoder);
						_SigColCurrentStep = _SigColInletLifterEncoderPos;
						ConfigCurrentStepSigCol();
						return;
					}
					break;
				case ((int)ProcedureSteps.OutletLifterMove):
					if (_SigColOutletLifterEncoderPos == null)
					{
						_SigColOutletLifterEncoderPos = TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.OutletLifterEncoder);
						_SigColCurrentStep = _SigColOutletLifterEncoderPos;
						ConfigCurrentStepSigCol();
						return;
					}
					break;
				case ((int)ProcedureSteps.ReplenishLifterMove):
					if (_SigColReplenishLifterEncoderPos == null)
					{
						_SigColReplenishLifterEncoderPos = TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.ReplenishLifterEncoder);
						_SigColCurrentStep = _SigColReplenishLifterEncoderPos;
						ConfigCurrentStepSigCol();
						return;
					}
					break;
				default:
					return;
			}

			if (data.SignalID == 4001)
			{
				// On the first encoder batch of a collection, the scale is inverted and the X step
				// is set from the sample interval, converted from milliseconds to seconds by
				// dividing by 1000.
				if (_SigColCurrentStep.SIGNALS[0].X_STEPSpecified == false)
				{
					data.Scale = 1.0 / data.Scale;
					_SigColCurrentStep.SIGNALS[0].SET_XSTEP(0, data.Interval / 1000.0);
				}


				// Every stored encoder value is divided by _EncoderStepDisplayScale, so a raw
				// position of 10500 is stored as 10.5.
				data.Scale = data.Scale / _EncoderStepDisplayScale;

				_SigColCurrentStep.SIGNALS[0].AddDataPointsY(data.ScaledDataPoints);
			}
			else if (data.SignalID == 4005)
			{
				// Same first-batch setup for the current signal, but its values are stored without
				// the display division.
				if (_SigColCurrentStep.SIGNALS[1].X_STEPSpecified == false)
				{
					data.Scale = 1 / data.Scale;
					_SigColCurrentStep.SIGNALS[1].SET_XSTEP(0, data.Interval / 1000.0);
				}
				_SigColCurrentStep.SIGNALS[1].AddDataPointsY(data.ScaledDataPoints);
			}
			else
				return;
		}

		/// <summary>
		/// Starts an upward closed-loop move of the given lifter (1 inlet, 2 outlet, 3 replenish)
		/// with a negative target, and flags it as upward and in progress. Any other number returns
		/// after setting the flags, without sending a command.
		/// </summary>
		private void MoveLifterUp(int Lifter)
		{
			_CurrentMoveIsUpwards = true;
			_LifterMoveInProgress = true;
			String strLifterMovAbsolute = "";
			if (1 == Lifter)
			{
				// Inlet lifter
				strLifterMovAbsolute = "Inlet";
			}
			else if (2 == Lifter)
			{
				// Outlet lifter
				strLifterMovAbsolute = "Outlet";
			}
			else if (3 == Lifter)
			{
				// axis 3
				strLifterMovAbsolute = "Replenish";
			}
			else
				return;

			Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"" + strLifterMovAbsolute + "\",-80000,0,1,10,20,0)", "TR");
		}

		/// <summary>
		/// Starts a downward move with a positive target. Range mode and the non-range move used at
		/// test end differ only in the fifth and sixth ClosedLoopMove arguments.
		/// </summary>
		private void MoveLifterDown(int Lifter, Boolean rangeMode)
		{
			_CurrentMoveIsUpwards = false;
			_LifterMoveInProgress = true;
			String strLifterMovAbsolute = "";
			if (1 == Lifter)
			{
				// Inlet lifter
				strLifterMovAbsolute = "Inlet";
			}
			else if (2 == Lifter)
			{
				// Outlet lifter
				strLifterMovAbsolute = "Outlet";
			}
			else if (3 == Lifter)
			{
				// axis 3
				strLifterMovAbsolute = "Replenish";
			}
			else
				return;
			if (rangeMode)
			{
				Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"" + strLifterMovAbsolute + "\",80000,0,1,10,20,0)", "TR");
			}
			else
			{
				Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"" + strLifterMovAbsolute + "\",80000,0,1,60,70,0)", "TR");
			}
		}

		// this evaluation only works with currents and encoder values not devided by the scaling factor (1000 -> steps dimension)
		private void EvaluateLifterMove(SIGNALCOLLECTION SigColToEvaluate)
		{
			// Averages lifter current separately for upward and downward motion, using only
			// samples whose encoder position lies inside a window cut from the measured
			// seal-to-end-stop range. It then checks the up mean, down mean, up deviation and down
			// deviation in that order; the first failure aborts. When all pass and enough downward
			// moves are done, the procedure advances.
			Int32 numOfDataPoints;
			// Window example: seal 5000, end stop 85000, lower distance 2000 and upper distance
			// 3000 give raw bounds 7000 to 82000.
			Int32 MeanDownwardLowerBoundEncPos = _CurrentLifterEndPos.SealPosEncoderValue + ConvertStringToInteger(Values["MoveDownLowerBoundDistance"].VALUEVAL);
			Int32 MeanDownwardUpperBoundEncPos = _CurrentLifterEndPos.EndStopEncoderValue - ConvertStringToInteger(Values["MoveDownUpperBoundDistance"].VALUEVAL);
			Int32 MeanUpwardLowerBoundEncPos = _CurrentLifterEndPos.SealPosEncoderValue + ConvertStringToInteger(Values["MoveUpLowerBoundDistance"].VALUEVAL);
			Int32 MeanUpwardUpperBoundEncPos = _CurrentLifterEndPos.EndStopEncoderValue - ConvertStringToInteger(Values["MoveUpUpperBoundDistance"].VALUEVAL);

			Double[] differentiatedSignal;
			List<Double> meanUpList = new List<Double>();
			List<Double> meanDownList = new List<Double>();

			// Uses the shorter of the encoder and current series so the same index is valid in
			// both.
			if (SigColToEvaluate.SIGNALS[0].GetSignalDataY().Length < SigColToEvaluate.SIGNALS[1].GetSignalDataY().Length)
			{
				numOfDataPoints = SigColToEvaluate.SIGNALS[0].GetSignalDataY().Length;
			}
			else
			{
				numOfDataPoints = SigColToEvaluate.SIGNALS[1].GetSignalDataY().Length;
			}
			differentiatedSignal =
			Agilent.LabDeviceToolkit.Analysis.Math.Differentiate(SigColToEvaluate.SIGNALS[0].GetSignalDataY(), 1, SigColToEvaluate.SIGNALS[0].GetSignalDataY()[0], SigColToEvaluate.SIGNALS[0].GetSignalDataY()[numOfDataPoints - 1]);

			if (differentiatedSignal.GetLength(0) < numOfDataPoints)
			{
				numOfDataPoints = differentiatedSignal.GetLength(0);
			}
			// Negative encoder slope marks upward motion, matching the negative target of
			// MoveLifterUp. Positive slope marks downward motion. Zero-slope samples are ignored.
			// Stored encoder values are multiplied by 1000 to compare them with raw positions: a
			// stored 10.5 becomes 10500, which falls inside a 7000 to 82000 window.
			for (int i = 0; i < numOfDataPoints; i++)
			{
				//start of if (differentiatedSignal[i] < 0)
				if (differentiatedSignal[i] < 0)
				{
					if (1000 * SigColToEvaluate.SIGNALS[0].GetSignalDataY()[i] < MeanUpwardUpperBoundEncPos && 1000 * SigColToEvaluate.SIGNALS[0].GetSignalDataY()[i] > MeanUpwardLowerBoundEncPos)
					{
						meanUpList.Add(SigColToEvaluate.SIGNALS[1].GetSignalDataY()[i]);
					}
				}
				else if (differentiatedSignal[i] > 0)
				{
					if (1000 * SigColToEvaluate.SIGNALS[0].GetSignalDataY()[i] < MeanDownwardUpperBoundEncPos && 1000 * SigColToEvaluate.SIGNALS[0].GetSignalDataY()[i] > MeanDownwardLowerBoundEncPos)
					{
						meanDownList.Add(SigColToEvaluate.SIGNALS[1].GetSignalDataY()[i]);
					}
				}
			}//end of for(int i=0;i<numOfDataPoints;i++)

			Double meanUp = Agilent.LabDeviceToolkit.Analysis.Math.Mean(meanUpList.ToArray());
			Double meanDown = Agilent.LabDeviceToolkit.Analysis.Math.Mean(meanDownList.ToArray());
			String CurrentCtrlString = "";

			//start of if (Procedure.CurrentStepIndex == (int)ProcedureSteps.InletLifterMove)
			if (Procedure.CurrentStepIndex == (int)ProcedureSteps.InletLifterMove)
				CurrentCtrlString = "InletMoveUpCurrentMean";
			else if (Procedure.CurrentStepIndex == (int)ProcedureSteps.OutletLifterMove)
				CurrentCtrlString = "OutletMoveUpCurrentMean";
			else if (Procedure.CurrentStepIndex == (int)ProcedureSteps.ReplenishLifterMove)
				CurrentCtrlString = "ReplenishMoveUpCurrentMean";
			else
				return;

			//start of if (Limits.GetLimitRange("MoveUpCurrentRange").CompareTo(meanUp) != 0)
			if (Limits.GetLimitRange("MoveUpCurrentRange").CompareTo(meanUp) != 0)
			{
				lock (this)
				{
					_EvaluateSignal = false;
					AddNamedValue(Resources.Strings.LifterCurrentMeanValUpMove, ConvertDoubleToString(meanUp), Resources.Strings.CurrentUnits, false, CurrentCtrlString, Limits.GetLimitRange("MoveUpCurrentRange"));
					AbortTest(Resources.Strings.UpMoveCurrentNotOK, TESTSTATUS.ABORTED);
				}
			}
			else
			{
				SetTestInformation(Resources.Strings.UpMoveCurrentOK);
				AddNamedValue(Resources.Strings.LifterCurrentMeanValUpMove, ConvertDoubleToString(meanUp), Resources.Strings.CurrentUnits, true, CurrentCtrlString, Limits.GetLimitRange("MoveUpCurrentRange"));

				//start of if (Procedure.CurrentStepIndex == (int)ProcedureSteps.InletLifterMove)
				if (Procedure.CurrentStepIndex == (int)ProcedureSteps.InletLifterMove)
					CurrentCtrlString = "InletMoveDownCurrentMean";
				else if (Procedure.CurrentStepIndex == (int)ProcedureSteps.OutletLifterMove)
					CurrentCtrlString = "OutletMoveDownCurrentMean";
				else if (Procedure.CurrentStepIndex == (int)ProcedureSteps.ReplenishLifterMove)
					CurrentCtrlString = "ReplenishMoveDownCurrentMean";
				else
					return;

				//start of if (Limits.GetLimitRange("MoveDownCurrentRange").CompareTo(meanDown) != 0)
				if (Limits.GetLimitRange("MoveDownCurrentRange").CompareTo(meanDown) != 0)
				{
					lock (this)
					{
						_EvaluateSignal = false;
						AddNamedValue(Resources.Strings.LifterCurrentMeanValDownMove, ConvertDoubleToString(meanDown), Resources.Strings.CurrentUnits, false, CurrentCtrlString, Limits.GetLimitRange("MoveDownCurrentRange"));
						AbortTest(Resources.Strings.DownMoveCurrentNotOK, TESTSTATUS.ABORTED);
					}
				}
				else
				{
					SetTestInformation(Resources.Strings.DownMoveCurrentOK);
					AddNamedValue(Resources.Strings.LifterCurrentMeanValDownMove, ConvertDoubleToString(meanDown), Resources.Strings.CurrentUnits, true, CurrentCtrlString, Limits.GetLimitRange("MoveDownCurrentRange"));

					// val1 and val2 are the signed distance of the farthest sample from its mean.
					// For example, mean 1.0, min 0.7 and max 1.2 give 0.3 against 0.2, so val1 is
					// 0.7 - 1.0 = -0.3.
					Double val1, val2;

					//start of if (meanUp - MinArray(meanUpList.ToArray()) > MaxArray(meanUpList.ToArray()) - meanUp)
					if (meanUp - Agilent.LabDeviceToolkit.Analysis.Math.MinArray(meanUpList.ToArray()) > Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(meanUpList.ToArray()) - meanUp)
					{
						val1 = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(meanUpList.ToArray()) - meanUp;
					}
					else
					{
						val1 = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(meanUpList.ToArray()) - meanUp;
					}

					//start of if (meanDown - MinArray(meanDownList.ToArray()) > MaxArray(meanDownList.ToArray()) - meanDown)
					if (meanDown - Agilent.LabDeviceToolkit.Analysis.Math.MinArray(meanDownList.ToArray()) > Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(meanDownList.ToArray()) - meanDown)
					{
						val2 = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(meanDownList.ToArray()) - meanDown;
					}
					else
					{
						val2 = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(meanDownList.ToArray()) - meanDown;
					}
					//start of if (Procedure.CurrentStepIndex == (int)ProcedureSteps.InletLifterMove)
					if (Procedure.CurrentStepIndex == (int)ProcedureSteps.InletLifterMove)
						CurrentCtrlString = "InletMaxDevFromMeanCurrentUpMove";
					else if (Procedure.CurrentStepIndex == (int)ProcedureSteps.OutletLifterMove)
						CurrentCtrlString = "OutletMaxDevFromMeanCurrentUpMove";
					else if (Procedure.CurrentStepIndex == (int)ProcedureSteps.ReplenishLifterMove)
						CurrentCtrlString = "ReplenishMaxDevFromMeanCurrentUpMove";
					else
						return;

					//start of if (Limits.GetLimitRange("CurrentMeanValDeviation").CompareTo(val1) != 0)
					if (Limits.GetLimitRange("CurrentMeanValDeviation").CompareTo(val1) != 0)
					{
						lock (this)
						{
							_EvaluateSignal = false;
							AddNamedValue(Resources.Strings.MotorCurrentDevUpMove, ConvertDoubleToString(val1), Resources.Strings.CurrentUnits, false, CurrentCtrlString, Limits.GetLimitRange("CurrentMeanValDeviation"));
							AbortTest(Resources.Strings.DevMotCurrentUpMoveNotOK, TESTSTATUS.ABORTED);
						}
					}
					else
					{
						AddNamedValue(Resources.Strings.MotorCurrentDevUpMove, ConvertDoubleToString(val1), Resources.Strings.CurrentUnits, true, CurrentCtrlString, Limits.GetLimitRange("CurrentMeanValDeviation"));
						SetTestInformation(Resources.Strings.DevMotCurrentUpMoveOK);
						//start of if (Procedure.CurrentStepIndex == (int)ProcedureSteps.InletLifterMove)
						if (Procedure.CurrentStepIndex == (int)ProcedureSteps.InletLifterMove)
							CurrentCtrlString = "InletMaxDevFromMeanCurrentDownMove";
						else if (Procedure.CurrentStepIndex == (int)ProcedureSteps.OutletLifterMove)
							CurrentCtrlString = "OutletMaxDevFromMeanCurrentDownMove";
						else if (Procedure.CurrentStepIndex == (int)ProcedureSteps.ReplenishLifterMove)
							CurrentCtrlString = "ReplenishMaxDevFromMeanCurrentDownMove";
						else
							return;
						if (Limits.GetLimitRange("CurrentMeanValDeviation").CompareTo(val2) != 0)
						{
							lock (this)
							{
								_EvaluateSignal = false;
								AddNamedValue(Resources.Strings.MotorCurrentDevDownMove, ConvertDoubleToString(val2), Resources.Strings.CurrentUnits, false, CurrentCtrlString, Limits.GetLimitRange("CurrentMeanValDeviation"));
								AbortTest(Resources.Strings.DevMotCurrentDownMoveNotOK, TESTSTATUS.ABORTED);
							}
						}
						else
						{
							AddNamedValue(Resources.Strings.MotorCurrentDevDownMove, ConvertDoubleToString(val2), Resources.Strings.CurrentUnits, true, CurrentCtrlString, Limits.GetLimitRange("CurrentMeanValDeviation"));
							SetTestInformation(Resources.Strings.DevMotCurrentDownMoveOK);
							// Passing evaluations after each downward move only record values; the
							// step advances once the count of downward moves reaches
							// NoOfLifterMoves.
							if (_CurrentStepNoOfMoves >= ConvertStringToDouble(Values["NoOfLifterMoves"].VALUEVAL))
							{
								lock (this)
								{
									_EvaluateSignal = false;
									SetTestInformation(Resources.Strings.AllLifterCurrentValuesOK);
									Procedure.PerformNextStep();
								}
							}

						}
					}
				}
			}
		}

		/// <summary>
		/// Computes the travel range as end stop minus seal position, for example 85000 - 5000 =
		/// 80000 encoder steps. It checks this against LifterMovingRange, or LifterMovingRangeRepl
		/// for the replenish lifter. A pass records the value and advances; a failure aborts.
		/// </summary>
		private void EvaluateLifterMoveRange(LifterEndPositions LiftEndPos)
		{
			Int32 endstopRange;
			String limitKey = "LifterMovingRange";

			endstopRange = LiftEndPos.EndStopEncoderValue - LiftEndPos.SealPosEncoderValue;
			String CurrentCtrlString = "";

			//start of if (Procedure.CurrentStepIndex == (int)ProcedureSteps.InletLifterMoveRange)
			if (Procedure.CurrentStepIndex == (int)ProcedureSteps.InletLifterMoveRange)
				CurrentCtrlString = "InletLifterMoveRange";
			else if (Procedure.CurrentStepIndex == (int)ProcedureSteps.OutletLifterMoveRange)
				CurrentCtrlString = "OutletLifterMoveRange";
			else if (Procedure.CurrentStepIndex == (int)ProcedureSteps.ReplenishLifterMoveRange)
			{
				limitKey = "LifterMovingRangeRepl";
				CurrentCtrlString = "ReplenishLifterMoveRange";
			}
			else
				return;

			lock (this)
			{
				if (Limits.GetLimitRange(limitKey).CompareTo(endstopRange) == 0)
				{
					SetTestInformation(Resources.Strings.LifterMoveRangeOK);
					AddNamedValue(Resources.Strings.LifterMovingRange, ConvertDoubleToString(endstopRange), Resources.Strings.EncoderSteps, true, CurrentCtrlString, Limits.GetLimitRange(limitKey));
					Procedure.PerformNextStep();
				}
				else
				{
					AddNamedValue(Resources.Strings.LifterMovingRange, ConvertDoubleToString(endstopRange), Resources.Strings.EncoderSteps, false, CurrentCtrlString, Limits.GetLimitRange(limitKey));
					AbortTest(Resources.Strings.LifterMoveRangeNotOK, TESTSTATUS.ABORTED);
				}
			}

		}

		/// <summary>
		/// Runs at every step change and resets the downward-move count. InitializeTest clears all
		/// per-run state, opens the trace and raw-data channels, and requests signals 4005 and
		/// 4001, then advances immediately. Each range step positions the tray (except
		/// single-lifter inlet) and selects the lifter's signal output. Each step then enables
		/// evaluation and starts an upward move; the handlers drive the rest.
		/// </summary>
		private void Procedure_NextStep()
		{
			_CurrentStepNoOfMoves = 0;
			switch (Procedure.CurrentStepIndex)
			{
				case (int)ProcedureSteps.InitializeTest:
					_SigColInletLifterEncoderPos = null;
					_SigColOutletLifterEncoderPos = null;
					_SigColReplenishLifterEncoderPos = null;
					_SigColCurrentStep = null;
					_LifterMoveInProgress = false;
					_CurrentMoveIsUpwards = false;
					_CurrentStepNoOfMoves = 0;
					_EvaluateSignal = false;
					// A failure to open either channel aborts with an error status, and evaluation
					// stays off.
					if (!Instrument.OpenChannel(CEModule, "TR"))
					{
						AbortTest(Resources.Strings.UnableOpenTraceChannel, TESTSTATUS.ERROR);
					}
					else if (!Instrument.OpenChannel(CEModule, "RDSIGMON"))
					{
						AbortTest(Resources.Strings.UnableOpenRawDataChannel, TESTSTATUS.ERROR);
					}
					else
					{
						_EvaluateSignal = false;
						Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
						//"RAWD:CSIGMON:SET" is deprecated. Only "RAWD:CSIGMON:ADD" is to be used from Rev J.xx.xx on.
						Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 4005,4001");
						Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");
						Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");
						Instrument.SendCommandEx(CEModule, "clear * all", "TR");
						// Requests streamed end-of-move replies on the trace channel, which OnData
						// needs to see move completion.
						Instrument.SendCommandEx(CEModule, "set ClosedLoopEndOfMove stream", "TR");
						Procedure.PerformNextStep();
					}
					break;
				case (int)ProcedureSteps.InletLifterMoveRange:
					Instrument.SendCommandEx(CEModule, "clear * all", "TR");
					Instrument.SendCommandEx(CEModule, "set ClosedLoopEndOfMove stream", "TR");
                    if (!_SingleLifterOnlyTest)
                    {
                        // Waits up to 15000 for event 15510 after the tray move; a timeout aborts
                        // and leaves evaluation off, so no lifter moves.
                        if (CheckForTimeout(SendWaitEvent(CEModule, "tray:movevial 1,50", 15000, new String[] { "15510" })))
                        {
                            AbortTest(Resources.Strings.TimeoutMovingTray, TESTSTATUS.ERROR);
                            break;
                        }
                        Instrument.SendCommandEx(CEModule, "call ClosedLoopSetSigOut(\"Inlet\")", "TR");
                    }
                    else
                    {
                        Instrument.SendCommandEx(CEModule, "call ClosedLoopSetSigOut(\"Outlet\")", "TR");
                    }
					_EvaluateSignal = true;
                    MoveLifterUp(_SingleLifterOnlyTest ? 2 : 1);
					break;
				// Move steps reuse _CurrentLifterEndPos from the preceding range step and need no
				// tray or signal-output setup.
				case (int)ProcedureSteps.InletLifterMove:
					_EvaluateSignal = true;
                    MoveLifterUp(_SingleLifterOnlyTest ? 2 : 1);
                    break;
				case (int)ProcedureSteps.OutletLifterMoveRange:
					Instrument.SendCommandEx(CEModule, "clear * all", "TR");
					if (CheckForTimeout(SendWaitEvent(CEModule, "tray:movevial 2,50", 15000, new String[] { "15510" })))
					{
						AbortTest(Resources.Strings.TimeoutMovingTray, TESTSTATUS.ERROR);
						break;
					}
					Instrument.SendCommandEx(CEModule, "set ClosedLoopEndOfMove stream", "TR");
					Instrument.SendCommandEx(CEModule, "call ClosedLoopSetSigOut(\"Outlet\")", "TR");
					_EvaluateSignal = true;
					MoveLifterUp(2);
					break;
				case (int)ProcedureSteps.OutletLifterMove:
					_EvaluateSignal = true;
					MoveLifterUp(2);
					break;
				case (int)ProcedureSteps.ReplenishLifterMoveRange:
					Instrument.SendCommandEx(CEModule, "clear * all", "TR");
					if (CheckForTimeout(SendWaitEvent(CEModule, "tray:movevial 3,50", 15000, new String[] { "15510" })))
					{
						AbortTest(Resources.Strings.TimeoutMovingTray, TESTSTATUS.ERROR);
						break;
					}
					Instrument.SendCommandEx(CEModule, "set ClosedLoopEndOfMove stream", "TR");
					Instrument.SendCommandEx(CEModule, "call ClosedLoopSetSigOut(\"Replenish\")", "TR");
					_EvaluateSignal = true;
					MoveLifterUp(3);
					break;
				case (int)ProcedureSteps.ReplenishLifterMove:
					_EvaluateSignal = true;
					MoveLifterUp(3);
					break;
				default:
					break;
			}//end switch
		}

		#endregion
	}


}
