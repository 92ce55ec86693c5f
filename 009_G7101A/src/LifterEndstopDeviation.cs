/*
 * Measures how repeatably each lifter returns to its lower end stop, as a stepwise procedure
 * driven by step events. Procedure_NextStep opens the trace and raw-data channels and enables
 * streaming of encoder signal 4001 and of end-of-move trace replies. For each lifter it then moves
 * the tray and starts an upward move. Two callbacks alternate the lifter: trace replies mark moves
 * finished and store the encoder position after each downward move, and raw samples are charted
 * and trigger the opposite move once the encoder is stable. When enough positions are collected,
 * their spread is checked against a limit, and the test either advances or aborts.
 */
using System;
using System.Collections.Generic;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Xml;
using System.Windows.Forms;
using System.Drawing;
using Agilent.LabDeviceToolkit.Analysis;
using Agilent.LabDeviceToolkit.UIControls;

namespace G7101A
{
    public class LifterEndstopDeviation : G7101AFinalTestBaseClass
    {
        /// <summary>
        /// One result collection per lifter, each created on the first encoder sample of its step.
        /// _SigColCurrentStep points at the collection being filled.
        /// </summary>
        SIGNALCOLLECTION _SigColInletLifterEncoderPos = null;
        SIGNALCOLLECTION _SigColOutletLifterEncoderPos = null;
        SIGNALCOLLECTION _SigColReplenishLifterEncoderPos = null;
        SIGNALCOLLECTION _SigColCurrentStep = null;
        /// <summary>
        /// Set just before a lifter's first upward move and cleared once its end stops are
        /// evaluated. While it is false, both callbacks ignore incoming data.
        /// </summary>
        bool _EvaluateSignal = false;
        /// <summary>
        /// Direction of the move last sent. Only positions reached by downward moves count as
        /// end-stop samples.
        /// </summary>
        bool _CurrentMoveIsUpwards = false;
        /// <summary>
        /// Set by an end-of-move trace reply and cleared by every new move command. This way each
        /// finished move triggers at most one follow-up move.
        /// </summary>
        bool _LifterMoveFinished = false;
        /// <summary>
        /// When set, the first lifter step runs lifter 2 instead of lifter 1. The finish handler
        /// then skips lifters 1 and 3 and the vial handler init call.
        /// </summary>
        bool _SingleLifterOnlyTest = false;
        /// <summary>
        /// End-stop encoder positions from downward moves of the current lifter, shared between
        /// steps.
        /// </summary>
        List<double> _EndStopEncoderPos;

        /// <summary>
        /// The step handler is not attached here but when automation initializes, because Procedure
        /// is used there.
        /// </summary>
        public LifterEndstopDeviation()
        {
            //Set test
            IsTest = true;

            //Connect method called afterwards
            TestAutomation.Finished += TestAutomation_Finished;

            //OnData event callback
            OnData += LifterEndstopDeviation_OnData;
            OnSignalData += LifterEndstopDeviation_OnSignalData;

            Automation.Initializing += new EventHandler(Automation_Initializing);
            _EndStopEncoderPos = new List<double>();
        }
		
		void Automation_Initializing(object sender, EventArgs e) {
			Procedure.Procedure_NextStep += Procedure_NextStep;
			 // The comparison ignores spaces and case, so " yes " also enables single-lifter mode.
			 // A missing value leaves the mode off.
			 if (Values != null) {
				 if (Values["SingleLifterOnlyTest"] != null) {
					 if (Values["SingleLifterOnlyTest"].VALUEVAL.Replace(" ", "").ToUpper() == "YES") _SingleLifterOnlyTest = true;
				 }
			 }
		}
        protected override void Start()
        {
        }

        /// <summary>
        /// Finish test
        /// </summary>
        void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            // Undoes the signal monitoring set up in the InitializeTest step before the raw data
            // channel is closed.
            Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
            Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");
            Instrument.CloseChannel(CEModule, RAWDATAMONITORING_CH);
			
			Instrument.SendCommandEx(CEModule, "clear * all", TRACE_CH);
			// The outlet lifter is always sent down. In full mode the inlet and replenish lifters
			// follow, and the vial handler init routine is called.
			MoveLifterDown(2);
			
			//ReplenishLifter may not be present (Single lifter tests)
			if(!_SingleLifterOnlyTest) {
				MoveLifterDown(1);
				MoveLifterDown(3);
				Instrument.SendCommandEx(CEModule, "call DeviceVialHandlerInit", TRACE_CH);
			}
			
            // Closed only after the down moves and the init call, because those commands go out on
            // this channel.
            Instrument.CloseChannel(CEModule, TRACE_CH);
			

            //set progress value to 100% even when only some test steps are processed
            CalculateAndSetTestProgress(true);
        }

        /// <summary>
        /// Handles trace replies. Each end-of-move reply marks the move finished, and downward
        /// moves also store their position. Evaluation starts once the count reaches 5 plus
        /// NoOfEndStopMoves. For example, with 10 requested moves, the 15th downward position
        /// triggers it: five are dropped, and if the remaining ten range from 1000 to 1006, the
        /// deviation is 6.
        /// </summary>
        void LifterEndstopDeviation_OnData(object sender, ComponentDataEventArgs e)
        {
            LCUnparsedStringData rawData = e.Data as LCUnparsedStringData;

            // Only replies on the trace channel during a running test are considered.
            if (!TestAutomation.IsRunning || rawData.ChannelName.ToUpper() != TRACE_CH) return;
            if (!_EvaluateSignal) return;
            lock (_LockFinishTest)
            {
                TraceReply replyData = EvaluateTraceData(rawData);
                // Replies that are not end-of-move replies are ignored.
                if (replyData.IsEndOfMoveReply)
                {
                    _LifterMoveFinished = true;
                    if (!_CurrentMoveIsUpwards)
                    {
                        _EndStopEncoderPos.Add(replyData.EndOfMoveEncoderPosition);
                        //Evaluate end stops when enough positions have been collected (5 (inital) + wanted no of end switch moves)
                        if (_EndStopEncoderPos.Count >= 5d + ConvertStringToDouble(Values["NoOfEndStopMoves"].VALUEVAL)) {
                            // Turned off first, so replies arriving during the limit check do not
                            // add further positions.
                            _EvaluateSignal = false;
                            // The first five downward positions are discarded. Only the requested
                            // number of later moves enters the spread.
                            _EndStopEncoderPos.RemoveRange(0, 5);
                            double[] EndStopArray = new double[_EndStopEncoderPos.Count];
                            EndStopArray = _EndStopEncoderPos.ToArray();
                            _EndStopEncoderPos.Clear();
                            double minEncDeviation = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(EndStopArray);
                            double maxEncDeviation = Agilent.LabDeviceToolkit.Analysis.Math.MaxArray(EndStopArray);
                            // The spread is truncated to an integer, so 1000.0 to 1006.7 gives 6.
                            int endStopDeviation = (int)(maxEncDeviation - minEncDeviation);
                            string encSigName = "";
                            // The result is named after the active step. Outside the three lifter
                            // steps the method returns with evaluation already off and the
                            // positions discarded.
                            if (Procedure.CurrentStepIndex == (int)ProcedureSteps.InletLifterEndStopDeviation) encSigName = "EndStopDeviationInletLifter";
                            else if (Procedure.CurrentStepIndex == (int)ProcedureSteps.OutletLifterEndStopDeviation) encSigName = "EndStopDeviationOutletLifter";
                            else if (Procedure.CurrentStepIndex == (int)ProcedureSteps.ReplenishLifterEndStopDeviation) encSigName = "EndStopDeviationReplenishLifter";
                            else return;
                            lock (this)
                            {
                                // A CompareTo result of 0 is treated as within the limit range. A
                                // pass logs the value and starts the next step; a fail logs it as
                                // failed and aborts the test.
                                if (Limits.GetLimitRange("EndStopPosDeviation").CompareTo(endStopDeviation) == 0)
                                {
                                    SetTestInformation(Resources.Strings.EncoderDevWithinLimit);
                                    AddNamedValue(Resources.Strings.EncoderEndStopDeviation, ConvertDoubleToString(endStopDeviation), Resources.Strings.EncoderSteps, true, encSigName, Limits.GetLimitRange("EndStopPosDeviation"));
                                    Procedure.PerformNextStep();
                                }
                                else
                                {
                                    AddNamedValue(Resources.Strings.EncoderEndStopDeviation, ConvertDoubleToString(endStopDeviation), Resources.Strings.EncoderSteps, false, encSigName, Limits.GetLimitRange("EndStopPosDeviation"));
                                    AbortTest(Resources.Strings.EncoderDevNotWithinLimit, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.FAILED);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles raw samples, using only signal 4001 while evaluation is on. Every sample is
        /// charted. Once the current move has finished and CheckStableValue (window 5, threshold
        /// 100) reports the trace stable, the opposite move is sent. That clears
        /// _LifterMoveFinished again, so waiting resumes for the next reply.
        /// </summary>
        void LifterEndstopDeviation_OnSignalData(object sender, ComponentDataEventArgs e)
        {
            LCSignalData signalData = e.Data as LCSignalData;
            if (signalData.SignalID != 4001 || !_EvaluateSignal) return;
            if (!TestAutomation.IsRunning) return;
            lock (_LockFinishTest)
            {
                AddDataToSignalCollection(signalData);
                if (_LifterMoveFinished)
                {
                    if (CheckStableValue(_SigColCurrentStep.SIGNALS[0].GetSignalDataY(), 5, 100))
                    {
                        int currentLifter = 0;
                        switch (Procedure.CurrentStepIndex)
                        {
                            case (int)ProcedureSteps.InletLifterEndStopDeviation:
                                // Single-lifter mode uses lifter 2 here, matching the outlet
                                // output and upward move chosen in Procedure_NextStep.
                                currentLifter = _SingleLifterOnlyTest ? 2 : 1;
                                break;
                            case (int)ProcedureSteps.OutletLifterEndStopDeviation:
                                currentLifter = 2;
                                break;
                            case (int)ProcedureSteps.ReplenishLifterEndStopDeviation:
                                currentLifter = 3;
                                break;
                            // Outside the lifter steps currentLifter stays 0. The move methods
                            // then send no command but still reset the direction and finished
                            // flags.
                            default:
                                break;
                        }
                        if (_CurrentMoveIsUpwards)
                        {
                            MoveLifterDown(currentLifter);
                        }
                        else
                        {
                            MoveLifterUp(currentLifter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the axis labels and adds the single encoder signal. The X step is set only once,
        /// from the sample interval divided by 1000, so an interval of 10 gives 0.01.
        /// </summary>
        void ConfigCurrentStepSigCol(LCSignalData data)
        {
            if (_SigColCurrentStep == null) return;
            double dInterval = data.Interval;
            _SigColCurrentStep.X_LABEL = Resources.Strings.TimeInSeconds;
            _SigColCurrentStep.Y_LABEL = Resources.Strings.EncoderSteps;
            _SigColCurrentStep.AddSignal(Resources.Strings.EncoderSignalName, Color.Blue);
            if (!_SigColCurrentStep.SIGNALS[0].X_STEPSpecified)
            {
                data.Scale = 1 / data.Scale;

                _SigColCurrentStep.SIGNALS[0].SET_XSTEP(0, dInterval / 1000);//divide by 1000 because it is set to seconds
            }
        }

        /// <summary>
        /// The first sample of each lifter step only creates and configures that step's collection
        /// and then returns, so its points are not charted. Later samples are appended to
        /// _SigColCurrentStep.
        /// </summary>
        void AddDataToSignalCollection(LCSignalData data) {
            if (!TestAutomation.IsRunning) return;
            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.InletLifterEndStopDeviation:
                    if (_SigColInletLifterEncoderPos == null)
                    {
                        _SigColInletLifterEncoderPos = TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.InletLifterEncoder);
                        _SigColCurrentStep = _SigColInletLifterEncoderPos;
                        ConfigCurrentStepSigCol(data);
                        return;
                    }
                    break;
                case (int)ProcedureSteps.OutletLifterEndStopDeviation:
                    if (_SigColOutletLifterEncoderPos == null)
                    {
                        _SigColOutletLifterEncoderPos = TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.OutletLifterEncoder);
                        _SigColCurrentStep = _SigColOutletLifterEncoderPos;
                        ConfigCurrentStepSigCol(data);
                        return;
                    }
                    break;
                case (int)ProcedureSteps.ReplenishLifterEndStopDeviation:
                    if (_SigColReplenishLifterEncoderPos == null)
                    {
                        _SigColReplenishLifterEncoderPos = TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.ReplenishLifterEncoder);
                        _SigColCurrentStep = _SigColReplenishLifterEncoderPos;
                        ConfigCurrentStepSigCol(data);
                        return;
                    }
                    break;
            }
            _SigColCurrentStep.SIGNALS[0].AddDataPointsY(data.ScaledDataPoints);
        }

        /// <summary>
        /// Direction and finished flag are set before the command, so the reply and samples that
        /// follow are read against this move. Lifters 1 to 3 select Inlet, Outlet and Replenish;
        /// any other number sends nothing.
        /// </summary>
        void MoveLifterUp(int Lifter){
            _CurrentMoveIsUpwards = true;
            _LifterMoveFinished = false;
            string liftStr = "";
            if (Lifter == 1) liftStr = "Inlet";
            else if (Lifter == 2) liftStr = "Outlet";
            else if (Lifter == 3) liftStr = "Replenish";
            else
                return;
            // Sent on the trace channel, where the end-of-move replies are evaluated. The first
            // numeric argument is -20000 here and 30000 in MoveLifterDown.
            Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"" + liftStr + "\",-20000,0,1,60,80,0)", TRACE_CH);
        }

        /// <summary>
        /// Mirror of MoveLifterUp. Positions reached by this move are the ones collected as end
        /// stops.
        /// </summary>
        void MoveLifterDown(int Lifter){
            _CurrentMoveIsUpwards = false;
            _LifterMoveFinished = false;
            string liftStr = "";
            if (Lifter == 1) liftStr = "Inlet";
            else if (Lifter == 2) liftStr = "Outlet";
            else if (Lifter == 3) liftStr = "Replenish";
            else
                return;
            Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"" + liftStr + "\",30000,0,1,60,70,0)", TRACE_CH);
        }

        /// <summary>
        /// Runs each time the procedure advances. Step 0 resets state and sets up the channels.
        /// Each lifter step moves the tray, selects that lifter's signal output, enables evaluation
        /// and starts an upward move. From then on the callbacks drive the moves and call
        /// PerformNextStep on a pass.
        /// </summary>
        void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);

            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.InitializeTest:
                    //Initialize signal collections
                    _SigColInletLifterEncoderPos = null;
                    _SigColOutletLifterEncoderPos = null;
                    _SigColReplenishLifterEncoderPos = null;
                    _SigColCurrentStep = null;
                    _LifterMoveFinished = false;

                    //Open trace channel
                    if (!Instrument.OpenChannel(CEModule, TRACE_CH))
                    {
                        AbortTest(Resources.Strings.UnableOpenTraceChannel, TESTSTATUS.ERROR);
                    }
                    //Open raw data channel
                    else if (!Instrument.OpenChannel(CEModule, RAWDATAMONITORING_CH))
                    {
                        AbortTest(Resources.Strings.UnableOpenRawDataChannel, TESTSTATUS.ERROR);
                    }
					else
					{
                        // Evaluation stays off until a lifter step starts, so samples arriving
                        // during setup are ignored.
                        _EvaluateSignal = false;
                        Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                        Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 4001");//encoder signal
                        Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");//refresh time
                        Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");
                        Instrument.SendCommandEx(CEModule, "clear * all", TRACE_CH);
                        Instrument.SendCommandEx(CEModule, "set ClosedLoopEndOfMove stream", TRACE_CH);

                        //Execute next step
					    Procedure.PerformNextStep();
					}
                    break;

                case (int)ProcedureSteps.InletLifterEndStopDeviation:
                    // In single-lifter mode no tray move is made, and the outlet output is
                    // selected instead of the inlet one.
                    if (!_SingleLifterOnlyTest) {
                        //Move tray to position 1
                        if (CheckForTimeout(SendWaitEvent(CEModule, "tray:movevial 1,50", 15000, "15510")))
                        {
                            AbortTest(Resources.Strings.TimeoutMovingTray, TESTSTATUS.ERROR);
                            break;
                        }
                        Instrument.SendCommandEx(CEModule, "call ClosedLoopSetSigOut(\"Inlet\")", TRACE_CH);
                    }
                    else {
                        Instrument.SendCommandEx(CEModule, "call ClosedLoopSetSigOut(\"Outlet\")", TRACE_CH);
                    }
                    // Enabled before the first move so that move's samples and reply are captured.
                    _EvaluateSignal = true;
                    MoveLifterUp(_SingleLifterOnlyTest ? 2 : 1);

                    break;
                // Same sequence as the inlet step, for tray position 2 and lifter 2.
                case (int)ProcedureSteps.OutletLifterEndStopDeviation:
                    //Move tray to position 2
                    if (CheckForTimeout(SendWaitEvent(CEModule, "tray:movevial 2,50", 15000, "15510")))
                    {
                        AbortTest(Resources.Strings.TimeoutMovingTray, TESTSTATUS.ERROR);
                        break;
                    }

                    Instrument.SendCommandEx(CEModule, "call ClosedLoopSetSigOut(\"Outlet\")", TRACE_CH);
                    _EvaluateSignal = true;
                    MoveLifterUp(2);

                    break;
                // Same sequence for tray position 3 and lifter 3. The next pass after this step
                // reaches no further case.
                case (int)ProcedureSteps.ReplenishLifterEndStopDeviation:
                    //Move tray to position 3
                    if (CheckForTimeout(SendWaitEvent(CEModule, "tray:movevial 3,50", 15000, "15510")))
                    {
                        AbortTest(Resources.Strings.TimeoutMovingTray, TESTSTATUS.ERROR);
                        break;
                    }

                    Instrument.SendCommandEx(CEModule, "call ClosedLoopSetSigOut(\"Replenish\")", TRACE_CH);
                    _EvaluateSignal = true;
                    MoveLifterUp(3);
                    
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The values are compared with Procedure.CurrentStepIndex, so they follow the procedure's
        /// step order.
        /// </summary>
        enum ProcedureSteps
        {
			InitializeTest = 0,
			InletLifterEndStopDeviation = 1,
			OutletLifterEndStopDeviation = 2,
			ReplenishLifterEndStopDeviation = 3,
        }            
    }
}
