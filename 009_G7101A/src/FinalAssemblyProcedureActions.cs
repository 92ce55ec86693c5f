/*
 * Runs three final tests on a tray drive, each as a step procedure whose current step is matched
 * against a private step enum. One test checks belt slip by locating a reference pin before and
 * after a long move. One averages three lift-finger clearance diagnostics. One measures how far
 * the tray moves under two different current settings. Each class attaches its Procedure_NextStep
 * handler when automation initialises, and that handler sends the commands for the step just
 * entered. The two motion tests read end-of-move and vial-sensor replies from the trace channel
 * "TR" in their OnData handlers, then advance, finish or abort the test.
 */
using System;

using Agilent.LabDeviceToolkit;

using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.LC;
using static Agilent.LabDeviceToolkit.LC.LCBase;

namespace G7101A
{
    /// <summary>
    /// Locates a reference pin with the vial sensor before and after a long tray move, once in the
    /// positive (clockwise) direction and once in the negative one. The measured pin displacement
    /// minus EncoderStepsToMove is checked against the MaxRefPinCenterDeviation limit. Commands go
    /// out from Procedure_NextStep, and results come back through the trace handler, which calls
    /// PerformNextStep when a step is done.
    /// </summary>
    public class TrayBeltSlip : G7101AFinalTestBaseClass
    {
        #region Enum and Internal Classes

        /// <summary>
        /// Members are compared with Procedure.CurrentStepIndex after a cast to int, so their order
        /// must match the procedure's step sequence; inserting or reordering a member shifts which
        /// branch handles each step.
        /// </summary>
        private enum ProcedureSteps
        {
            Initialize,
            BeltSlipClockwiseStart,
            BeltSlipClockwiseMove,
            BeltSlipClockwiseStop,
            BeltSlipCounterClockwiseStart,
            BeltSlipCounterClockwiseMove,
            BeltSlipCounterClockwiseStop
        }

        /// <summary>
        /// Holds the first vial-sensor encoder position of a detection pair; IsValid tells the
        /// trace handler whether a detection is the first of the pair or a later one that triggers
        /// averaging.
        /// </summary>
        public class ValidValue
        {
            public bool IsValid;
            public int Value;
        }

        #endregion

        #region Instance Variables
        /// <summary>
        /// First pin detection of the scan made before the long move; base for _StartIndex.
        /// </summary>
        private ValidValue _ObjFirstDetectStart;
        /// <summary>
        /// First pin detection of the scan made after the long move; base for _StopIndex.
        /// </summary>
        private ValidValue _ObjFirstDetectStop;

        /// <summary>
        /// Pin centre from a Start step: the average of the first detection and the latest later
        /// one. The sum of two ints is divided as an int before it is stored, so positions 1001 and
        /// 1004 give 1002, not 1002.5.
        /// </summary>
        private double _StartIndex;
        /// <summary>
        /// Pin centre from a Stop step, computed the same way as _StartIndex and compared with it
        /// at the end of each half.
        /// </summary>
        private double _StopIndex;

        /// <summary>
        /// Direction of the move most recently commanded; every ClosedLoopMove in this class is
        /// preceded by setting it, and the end-of-move branches read it to tell the first leg of a
        /// back-and-forth scan from the second.
        /// </summary>
        private bool _CurrentMoveIsClockwise;

        #endregion

        #region C'tor
        /// <summary>
        /// Marks the component as a test and subscribes the finish, initialisation and data
        /// handlers; the step handler itself is attached only when Automation raises Initializing.
        /// </summary>
        public TrayBeltSlip()
        {
            IsTest = true;

            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            Automation.Initializing += new EventHandler(Automation_Initializing);
            OnData += new EventHandler<ComponentDataEventArgs>(TrayBeltSlip_OnData);
        }

        #endregion

        #region Overrides and Event Handler

        /// <summary>
        /// Attaches Procedure_NextStep, so each step change runs the command sequence for that
        /// step.
        /// </summary>
        private void Automation_Initializing(object sender, EventArgs e)
        {
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        /// <summary>
        /// Left empty; the test is driven entirely by Procedure_NextStep and the trace data
        /// handler.
        /// </summary>
        protected override void Start()
        {
        }

        /// <summary>
        /// Runs when test automation reports it has finished: clears the trace settings on TR,
        /// calls the vial handler init routine, closes the channel and sets progress to complete.
        /// </summary>
        private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            Instrument.SendCommandEx(CEModule, "clear * all", "TR");
            Instrument.SendCommandEx(CEModule, "call DeviceVialHandlerInit", "TR");
            Instrument.CloseChannel(CEModule, "TR");

            CalculateAndSetTestProgress(true);
        }

        /// <summary>
        /// Handles each unparsed reply from the instrument, ignoring it unless automation is
        /// running and it came on the TR channel (compared in upper case). Accepted replies are
        /// parsed by EvaluateTraceData and handled for the current step inside a lock on
        /// _LockFinishTest. In Start and Stop steps the pin is scanned by two 1200-step legs in
        /// opposite directions. Vial-sensor replies during the scan give pin positions, and the end
        /// of the second leg either advances or evaluates.
        /// </summary>
        private void TrayBeltSlip_OnData(object sender, ComponentDataEventArgs e)
        {
            LCUnparsedStringData data = e.Data as LCUnparsedStringData;
            if (!TestAutomation.IsRunning || data.ChannelName.ToUpper() != "TR") return;

            lock (_LockFinishTest)
            {
                TraceReply traceReply = EvaluateTraceData(data);

                // There is no Initialize case, so replies that arrive during initialisation are
                // dropped.
                switch (Procedure.CurrentStepIndex)
                {
                    case (int)ProcedureSteps.BeltSlipClockwiseStart:
                        // The first detection fills _ObjFirstDetectStart, and every later
                        // detection recomputes _StartIndex from it, so the last detection of the
                        // scan becomes the second point.
                        if (traceReply.IsVialSensorReply)
                        {
                            // The first and second detection of the vialsensor must be averaged
                            if (!_ObjFirstDetectStart.IsValid)
                            {
                                _ObjFirstDetectStart.Value = traceReply.VialSensorEncoderPosition;
                                _ObjFirstDetectStart.IsValid = true;
                            }
                            else
                            {
                                // Get the two reference pin signals and average. This is the position where the belt slipped and
                                // is the position where we want to move back during the belt slip test
                                _StartIndex = ((_ObjFirstDetectStart.Value + traceReply.VialSensorEncoderPosition) / 2);
                            }
                        }
                        // The first end-of-move ends the -1200 leg sent on entering the step, so
                        // the +1200 leg is sent back over the pin; the end of that second leg
                        // completes the scan.
                        if (traceReply.IsEndOfMoveReply)
                        {
                            if (!_CurrentMoveIsClockwise)
                            {
                                // Perform the clockwise move
                                _CurrentMoveIsClockwise = true;
                                Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",1200,0,1,2,10,1)", "TR");
                            }
                            else
                            {
                                // Perform the first move step; this will move in counterclockwise (negative) direction until the belt slips.
                                // Once this happened, the move procedure will stop and one more step will be done with a reduced current (because
                                // when slipping, the current is reduced automatically). During this step, the vialsensor will detect the
                                // reference pin
                                Procedure.PerformNextStep();
                            }
                        }
                        break;
                    // Only the end of the long EncoderStepsToMove move matters here; vial-sensor
                    // replies during it are not recorded.
                    case (int)ProcedureSteps.BeltSlipClockwiseMove:
                        if (traceReply.IsEndOfMoveReply)
                        {
                            // Jump back to the previous position, where the belt has slipped and we want to release the torque.
                            Procedure.PerformNextStep();
                        }
                        break;
                    // Scans the pin again after the long move, using the same -1200/+1200 legs, to
                    // fill _ObjFirstDetectStop and _StopIndex.
                    case (int)ProcedureSteps.BeltSlipClockwiseStop:
                        if (traceReply.IsVialSensorReply)
                        {
                            // The first and second detection of the vialsensor must be averaged
                            if (!_ObjFirstDetectStop.IsValid)
                            {
                                _ObjFirstDetectStop.Value = traceReply.VialSensorEncoderPosition;
                                _ObjFirstDetectStop.IsValid = true;
                            }
                            else
                            {
                                // Get the two reference pin signals and average
                                _StopIndex = ((_ObjFirstDetectStop.Value + traceReply.VialSensorEncoderPosition) / 2);
                            }
                        }
                        // The end of the second leg evaluates the clockwise half.
                        if (traceReply.IsEndOfMoveReply)
                        {
                            if (!_CurrentMoveIsClockwise)
                            {
                                // Perform the clockwise move
                                _CurrentMoveIsClockwise = true;
                                Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",1200,0,1,2,10,1)", "TR");
                            }
                            else
                            {
                                Instrument.SendCommandEx(CEModule, "clear * all", "TR");

                                // Calculate the difference between belt slip position and the return position
                                double myDiff = _StopIndex - _StartIndex;
                                // Get the 'allowed' steps
                                int myStepDiff = (int)(myDiff - ConvertStringToDouble(Values["EncoderStepsToMove"].VALUEVAL));

                                // myStepDiff is the pin displacement minus the commanded steps,
                                // truncated to int. For example, _StartIndex 1000, _StopIndex 1510
                                // and EncoderStepsToMove 500 give 10. A CompareTo result of 0
                                // counts as a pass: the value is recorded as good and the
                                // counterclockwise half starts. Any other result records it as bad
                                // and aborts with FAILED.
                                if (Limits.GetLimitRange("MaxRefPinCenterDeviation").CompareTo(myStepDiff) == 0)
                                {
                                    SetTestInformation(Resources.Strings.RefPinPosDevClockwOK);
                                    AddNamedValue(Resources.Strings.ReferencePinPositionDeviation, ConvertDoubleToString(myStepDiff), Resources.Strings.EncoderSteps, true, "TrayBeltSlipClockwiseStepDeviation", Limits.GetLimitRange("MaxRefPinCenterDeviation"));
                                    Procedure.PerformNextStep();
                                }
                                else
                                {
                                    AddNamedValue(Resources.Strings.ReferencePinPositionDeviation, ConvertDoubleToString(myStepDiff), Resources.Strings.EncoderSteps, false, "TrayBeltSlipClockwiseStepDeviation", Limits.GetLimitRange("MaxRefPinCenterDeviation"));
                                    AbortTest(Resources.Strings.RefPinPosDevClockwNotOK, TESTSTATUS.FAILED);
                                    return;
                                }

                            }
                        }

                        break;
                    // This half starts with a +1200 leg sent in Procedure_NextStep, so here the
                    // first end-of-move sends the -1200 leg, mirroring the clockwise scan.
                    case (int)ProcedureSteps.BeltSlipCounterClockwiseStart:
                        if (traceReply.IsVialSensorReply)
                        {
                            // The first and second detection of the vialsensor must be averaged
                            if (!_ObjFirstDetectStart.IsValid)
                            {
                                _ObjFirstDetectStart.Value = traceReply.VialSensorEncoderPosition;
                                _ObjFirstDetectStart.IsValid = true;
                            }
                            else
                            {
                                // Get the two reference pin signals and average
                                _StartIndex = ((_ObjFirstDetectStart.Value + traceReply.VialSensorEncoderPosition) / 2);
                            }
                        }
                        if (traceReply.IsEndOfMoveReply)
                        {
                            if (_CurrentMoveIsClockwise)
                            {
                                // Perform the counter clockwise move
                                _CurrentMoveIsClockwise = false;
                                Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",-1200,0,1,2,10,1)", "TR");
                            }
                            else
                            {
                                // Perform the first move step; this will move in counterclockwise (negative) direction until the belt slips.
                                // Once this happened, the move procedure will stop and one more step will be done with a reduced current (because
                                // when slipping, the current is reduced automatically). During this step, the vialsensor will detect the
                                // reference pin
                                Procedure.PerformNextStep();
                            }
                        }
                        break;
                    // As in the clockwise half, only the end of the long move is used.
                    case (int)ProcedureSteps.BeltSlipCounterClockwiseMove:
                        if (traceReply.IsEndOfMoveReply)
                        {
                            // Jump back to the previous position, where the belt has slipped and we want to release the torque.
                            Procedure.PerformNextStep();
                        }
                        break;
                    // Second scan after the long negative move, mirroring the clockwise Stop step
                    // with legs in the opposite order.
                    case (int)ProcedureSteps.BeltSlipCounterClockwiseStop:
                        if (traceReply.IsVialSensorReply)
                        {
                            // The first and second detection of the vialsensor must be averaged
                            if (!_ObjFirstDetectStop.IsValid)
                            {
                                _ObjFirstDetectStop.Value = traceReply.VialSensorEncoderPosition;
                                _ObjFirstDetectStop.IsValid = true;
                            }
                            else
                            {
                                // Get the two reference pin signals and average
                                _StopIndex = ((_ObjFirstDetectStop.Value + traceReply.VialSensorEncoderPosition) / 2);
                            }
                        }
                        if (traceReply.IsEndOfMoveReply)
                        {
                            if (_CurrentMoveIsClockwise)
                            {
                                // Perform the counter clockwise move
                                _CurrentMoveIsClockwise = false;
                                Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",-1200,0,1,2,10,1)", "TR");
                            }
                            else
                            {
                                // Calculate the difference between belt slip position and the return position
                                double myDiff = _StartIndex - _StopIndex;
                                // Get the 'allowed' steps
                                int myStepDiff = (int)(myDiff - ConvertStringToDouble(Values["EncoderStepsToMove"].VALUEVAL));

                                // Start minus stop is used because the long move is negative:
                                // _StartIndex 1510, _StopIndex 1000 and EncoderStepsToMove 500
                                // again give 10. A pass finishes the whole test as PASSED; a
                                // failure aborts it as FAILED.
                                if (Limits.GetLimitRange("MaxRefPinCenterDeviation").CompareTo(myStepDiff) == 0)
                                {
                                    SetTestInformation(Resources.Strings.RefPinPosDevCounterClockwOK);
                                    AddNamedValue(Resources.Strings.ReferencePinPositionDeviation, ConvertDoubleToString(myStepDiff), Resources.Strings.EncoderSteps, true, "TrayBeltSlipCounterClockwiseStepDeviation", Limits.GetLimitRange("MaxRefPinCenterDeviation"));
                                    TestAutomation.Finish(TESTSTATUS.PASSED);
                                }
                                else
                                {
                                    AddNamedValue(Resources.Strings.ReferencePinPositionDeviation, ConvertDoubleToString(myStepDiff), Resources.Strings.EncoderSteps, false, "TrayBeltSlipCounterClockwiseStepDeviation", Limits.GetLimitRange("MaxRefPinCenterDeviation"));
                                    AbortTest(Resources.Strings.RefPinPosDevCounterClockwNotOK, TESTSTATUS.FAILED);
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Runs each time the procedure enters a step: it updates progress and then sends that
        /// step's commands. Results arrive asynchronously in TrayBeltSlip_OnData, which calls
        /// PerformNextStep when a step is done.
        /// </summary>
        private void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);

            switch (Procedure.CurrentStepIndex)
            {
                // Creates fresh detection pairs, resets the direction and opens TR. It then has
                // tray positions 1, 2, 49 and 50 emptied through EmptyTrayPositions. If the
                // channel fails to open or that call returns false, the test aborts with ABORTED.
                case (int)ProcedureSteps.Initialize:
                    // Reset the two valid values
                    _ObjFirstDetectStart = new ValidValue();
                    _ObjFirstDetectStart.IsValid = false;
                    _ObjFirstDetectStop = new ValidValue();
                    _ObjFirstDetectStop.IsValid = false;

                    _CurrentMoveIsClockwise = false;

                    if (!Instrument.OpenChannel(CEModule, "TR"))
                    {
                        AbortTest(Resources.Strings.UnableOpenTraceChannel, TESTSTATUS.ABORTED);
                    }
                    else
                    {
                        if (EmptyTrayPositions(1, 2, 49, 50))
                        {
                            Procedure.PerformNextStep();
                        }
                        else
                        {
                            // Operator did not empty the tray
                            AbortTest(Resources.Strings.EmptyTrayCancelled, TESTSTATUS.ABORTED);
                        }
                    }
                    break;
                case (int)ProcedureSteps.BeltSlipClockwiseStart:
                    // Positions the tray with "tray:movevial 5,2" and waits up to 15000 for event
                    // 15510, aborting on timeout. It then turns on streaming of end-of-move and
                    // stepper data on TR, which the trace handler depends on, and sends the first
                    // -1200 scan leg.
                    if (CheckForTimeout(SendWaitEvent(CEModule, "tray:movevial 5,2", 15000, "15510")))
                    {
                        AbortTest(Resources.Strings.TimeoutMovingTray, TESTSTATUS.ABORTED);
                        return;
                    }

                    Instrument.SendCommandEx(CEModule, "set ClosedLoopEndOfMove stream", "TR");
                    Instrument.SendCommandEx(CEModule, "set TrayClosedLoopStepper stream", "TR");

                    _CurrentMoveIsClockwise = false;
                    Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",-1200,0,1,2,10,1)", "TR");
                    break;
                // The configured EncoderStepsToMove text is inserted unchanged as the step count
                // of the long move.
                case (int)ProcedureSteps.BeltSlipClockwiseMove:
                    _CurrentMoveIsClockwise = true;
                    Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\"," + Values["EncoderStepsToMove"].VALUEVAL + ",0,1,15,15,1)", "TR");
                    break;
                // Starts the second scan, beginning with the -1200 leg.
                case (int)ProcedureSteps.BeltSlipClockwiseStop:
                    _CurrentMoveIsClockwise = false;
                    Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",-1200,0,1,2,10,1)", "TR");
                    break;
                // Clears only the IsValid flags, reusing the ValidValue objects made in
                // Initialize, so the counterclockwise scans start new pairs. Trace settings are
                // then cleared and the vial handler is reinitialised; the method returns early if
                // that aborted the test. Finally the tray moves to "tray:movevial 5,49", streaming
                // is re-enabled and the +1200 first leg is sent.
                case (int)ProcedureSteps.BeltSlipCounterClockwiseStart:
                    // Reset the two valid values
                    _ObjFirstDetectStart.IsValid = false;
                    _ObjFirstDetectStop.IsValid = false;

                    Instrument.SendCommandEx(CEModule, "clear * all", "TR");

                    if (!ReInitializeVialHandler()) return;

                    if (CheckForTimeout(SendWaitEvent(CEModule, "tray:movevial 5,49", 15000, "15510")))
                    {
                        AbortTest(Resources.Strings.TimeoutMovingTray, TESTSTATUS.ABORTED);
                        return;
                    }

                    Instrument.SendCommandEx(CEModule, "set ClosedLoopEndOfMove stream", "TR");
                    Instrument.SendCommandEx(CEModule, "set TrayClosedLoopStepper stream", "TR");

                    _CurrentMoveIsClockwise = true;
                    Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",1200,0,1,2,10,1)", "TR");
                    break;
                // A '-' is put in front of the configured EncoderStepsToMove text, so that value
                // must be written without its own sign.
                case (int)ProcedureSteps.BeltSlipCounterClockwiseMove:
                    _CurrentMoveIsClockwise = false;
                    Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",-" + Values["EncoderStepsToMove"].VALUEVAL + ",0,1,15,15,1)", "TR");
                    break;
                // The last scan begins with the +1200 leg, matching the order used in
                // CounterClockwiseStart.
                case (int)ProcedureSteps.BeltSlipCounterClockwiseStop:
                    _CurrentMoveIsClockwise = true;
                    Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",1200,0,1,2,10,1)", "TR");
                    break;
            }
        }

        /// <summary>
        /// Sends DeviceVialHandlerInit, waits for event 15091 or 15960 and reads the VialHandler
        /// state; state code 15091 returns true. Any other code counts as a failure. iCnt starts at
        /// -1, and the post-increment test is true only once iCnt has reached 1: the first failure
        /// takes it from -1 to 0, the second from 0 to 1, and the third aborts with ABORTED and
        /// returns false. That allows at most three attempts.
        /// </summary>
        private bool ReInitializeVialHandler()
        {
            int iCnt = -1;

            while (true)
            {
                Instrument.SendCommandEx(CEModule, "call DeviceVialHandlerInit", "TR");
                Instrument.WaitForEvent(CEModule, 100000, false, "15091", "15960");

                LCEventData FwriteMessage = Instrument.LookupStateMachine(CEModule, "VialHandler");

                if (FwriteMessage.Code != "15091")
                {
                    if (iCnt++ > 0)
                    {
                        AbortTest(Resources.Strings.TimeoutInitVialhandler, TESTSTATUS.ABORTED);
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Reads three diagnostic offsets from the module, averages them and checks the mean against
    /// the LiftFingerTrayClearance limit. It opens no trace channel and has no data handler, so all
    /// its work happens synchronously inside Procedure_NextStep.
    /// </summary>
    public class TrayBeltTension : G7101AFinalTestBaseClass
    {
        #region Enum and Internal Classes

        /// <summary>
        /// As in the other tests, member order must match Procedure.CurrentStepIndex.
        /// </summary>
        private enum ProcedureSteps
        {
            Initialize,
            EvaluateTrayBeltTension
        }

        #endregion

        #region C'tor
        /// <summary>
        /// Same wiring as the other tests, but with no OnData handler, because results come
        /// straight back from SendCommand.
        /// </summary>
        public TrayBeltTension()
        {
            IsTest = true;

            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            Automation.Initializing += new EventHandler(Automation_Initializing);
        }

        #endregion

        #region Overrides and Event Handler

        private void Automation_Initializing(object sender, EventArgs e)
        {
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        protected override void Start()
        {
        }

        /// <summary>
        /// Only completes progress; no channel was opened, so there is nothing to close.
        /// </summary>
        private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            CalculateAndSetTestProgress(true);
        }

        private void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);

            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.Initialize:
                    // Nothing special to do
                    Procedure.PerformNextStep();
                    break;
                case (int)ProcedureSteps.EvaluateTrayBeltTension:
                    // Diagnose Modules. This must be execute without channel lock otherwise
                    // the LC will lock up
                    LCReplyData replyData = Instrument.SendCommand(CEModule, "DIAG:LIST \"OffsetInlt\"");
                    // Each of the three queries checks for a timeout and aborts with a message
                    // naming the point queried.
                    if (CheckForTimeout(replyData))
                    {
                        AbortTest(Resources.Strings.TimeoutGetLiftFingerClearanceInlet, TESTSTATUS.ABORTED);
                        return;
                    }
                    LCDiagData diagData = replyData.AdditionalLabDeviceData as LCDiagData;
                    // The first value of the first data entry is split on ", " or ",", empty
                    // pieces are dropped, and the third piece is parsed. A value of "a, b, 12"
                    // gives 12.
                    double myOverlapInlet = ConvertStringToDouble(diagData.Data[0].Values[0].Split(new string[]{", ", ","}, StringSplitOptions.RemoveEmptyEntries)[2]);

                    replyData = Instrument.SendCommand(CEModule, "DIAG:LIST \"OffsetOutl\"");
                    if (CheckForTimeout(replyData))
                    {
                        AbortTest(Resources.Strings.TimeoutGetLiftFingerClearanceOutlet, TESTSTATUS.ABORTED);
                        return;
                    }
                    diagData = replyData.AdditionalLabDeviceData as LCDiagData;
                    double myOverlapOut = ConvertStringToDouble(diagData.Data[0].Values[0].Split(new string[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries)[2]);

                    replyData = Instrument.SendCommand(CEModule, "DIAG:LIST \"OffsetRepl\"");
                    if (CheckForTimeout(replyData))
                    {
                        AbortTest(Resources.Strings.TimeoutGetLiftFingerClearanceReplenish, TESTSTATUS.ABORTED);
                        return;
                    }
                    diagData = replyData.AdditionalLabDeviceData as LCDiagData;
                    double myOverlapRepl = ConvertStringToDouble(diagData.Data[0].Values[0].Split(new string[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries)[2]);

                    // Plain mean of the three offsets, so 4, 6 and 8 give 6. A CompareTo result of
                    // 0 finishes the test as PASSED; otherwise it aborts as FAILED.
                    double myTrayClearanceOffset = (myOverlapInlet + myOverlapOut + myOverlapRepl) / 3;

                    if (Limits.GetLimitRange("LiftFingerTrayClearance").CompareTo(myTrayClearanceOffset) == 0)
                    {
                        SetTestInformation(Resources.Strings.LiftFingerClearanceOK);
                        AddNamedValue(Resources.Strings.LiftFingerClearance, ConvertDoubleToString(myTrayClearanceOffset), Resources.Strings.EncoderSteps, true, "LiftFingerMeanClearance", Limits.GetLimitRange("LiftFingerTrayClearance"));
                        TestAutomation.Finish(TESTSTATUS.PASSED);
                    }
                    else
                    {
                        AddNamedValue(Resources.Strings.LiftFingerClearance, ConvertDoubleToString(myTrayClearanceOffset), Resources.Strings.EncoderSteps, false, "LiftFingerMeanClearance", Limits.GetLimitRange("LiftFingerTrayClearance"));
                        AbortTest(Resources.Strings.LiftFingerClearanceNotOK, TESTSTATUS.FAILED);
                    }
                    break;
            }
        }

        #endregion
    }

    /// <summary>
    /// Measures tray movement with the TrayCurrentOff and TrayCurrentOn values in each direction.
    /// Every step first sends a zero-step ClosedLoopMove and reads the start encoder position from
    /// its end-of-move reply. It then commands EncoderStepsToMove steps with one of those values as
    /// the sixth argument and evaluates the next end-of-move reply in EvaluateTrayMove.
    /// </summary>
    public class TrayEaseOfMove : G7101AFinalTestBaseClass
    {
        #region Enum and Internal Classes

        /// <summary>
        /// Member order must match Procedure.CurrentStepIndex; the Off value is used in the LowCur
        /// steps and the On value in the HighCur steps.
        /// </summary>
        private enum ProcedureSteps
        {
            Initialize,
            MoveLowCurClockwise,
            MoveHighCurClockwise,
            MoveLowCurCntClockwise,
            MoveHighCurCntClockwise
        }

        #endregion

        #region Instance Variables
        /// <summary>
        /// True between sending the zero-step move and receiving its end-of-move reply; it tells
        /// the handler that this reply gives the start position rather than the result of the
        /// measured move.
        /// </summary>
        private bool _GetStartEncoderValue;
        /// <summary>
        /// Encoder position read from the zero-step move; the base that EvaluateTrayMove measures
        /// from.
        /// </summary>
        private int _ActStartEncoderValue;

        #endregion

        #region C'tor
        /// <summary>
        /// Marks the component as a test and subscribes the finish, initialisation and data
        /// handlers; the step handler is attached on Initializing.
        /// </summary>
        public TrayEaseOfMove()
        {
            IsTest = true;

            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            Automation.Initializing += new EventHandler(Automation_Initializing);
            OnData += new EventHandler<ComponentDataEventArgs>(TrayEaseOfMove_OnData);
        }

        #endregion

        #region Overrides and Event Handler

        private void Automation_Initializing(object sender, EventArgs e)
        {
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        protected override void Start()
        {
        }

        /// <summary>
        /// Clears the trace settings on TR, calls the vial handler init routine, closes the channel
        /// and completes progress.
        /// </summary>
        private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            Instrument.SendCommandEx(CEModule, "clear * all", "TR");
            Instrument.SendCommandEx(CEModule, "call DeviceVialHandlerInit", "TR");
            Instrument.CloseChannel(CEModule, "TR");

            CalculateAndSetTestProgress(true);
        }

        /// <summary>
        /// Acts only on end-of-move replies on TR while automation runs. In each move step, the
        /// reply that arrives with _GetStartEncoderValue set records the start position and sends
        /// the measured move; the next reply is evaluated. Counterclockwise steps negate both the
        /// command text and the expected step count.
        /// </summary>
        private void TrayEaseOfMove_OnData(object sender, ComponentDataEventArgs e)
        {
            LCUnparsedStringData data = e.Data as LCUnparsedStringData;
            if (!TestAutomation.IsRunning || data.ChannelName.ToUpper() != "TR") return;

            lock (_LockFinishTest)
            {
                TraceReply traceReply = EvaluateTraceData(data);

                if (!traceReply.IsEndOfMoveReply) return;

                // Initialize has no case, so end-of-move replies during it are ignored.
                switch (Procedure.CurrentStepIndex)
                {
                    case (int)ProcedureSteps.MoveLowCurClockwise:
                        if (_GetStartEncoderValue)
                        {
                            _ActStartEncoderValue = traceReply.EndOfMoveEncoderPosition;
                            _GetStartEncoderValue = false;

                            Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\"," + Values["EncoderStepsToMove"].VALUEVAL + ",0,1,2," + Values["TrayCurrentOff"].VALUEVAL + ",0)", "TR");
                        }
                        else
                        {
                            EvaluateTrayMove(false, traceReply.EndOfMoveEncoderPosition, ConvertStringToInteger(Values["EncoderStepsToMove"].VALUEVAL));
                        }
                        break;
                    case (int)ProcedureSteps.MoveHighCurClockwise:
                        if (_GetStartEncoderValue)
                        {
                            _ActStartEncoderValue = traceReply.EndOfMoveEncoderPosition;
                            _GetStartEncoderValue = false;

                            Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\"," + Values["EncoderStepsToMove"].VALUEVAL + ",0,1,2," + Values["TrayCurrentOn"].VALUEVAL + ",0)", "TR");
                        }
                        else
                        {
                            EvaluateTrayMove(true, traceReply.EndOfMoveEncoderPosition, ConvertStringToInteger(Values["EncoderStepsToMove"].VALUEVAL));
                        }
                        break;
                    case (int)ProcedureSteps.MoveLowCurCntClockwise:
                        if (_GetStartEncoderValue)
                        {
                            _ActStartEncoderValue = traceReply.EndOfMoveEncoderPosition;
                            _GetStartEncoderValue = false;

                            Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",-" + Values["EncoderStepsToMove"].VALUEVAL + ",0,1,2," + Values["TrayCurrentOff"].VALUEVAL + ",0)", "TR");
                        }
                        else
                        {
                            EvaluateTrayMove(false, traceReply.EndOfMoveEncoderPosition, ConvertStringToInteger(Values["EncoderStepsToMove"].VALUEVAL) * -1);
                        }
                        break;
                    case (int)ProcedureSteps.MoveHighCurCntClockwise:
                        if (_GetStartEncoderValue)
                        {
                            _ActStartEncoderValue = traceReply.EndOfMoveEncoderPosition;
                            _GetStartEncoderValue = false;

                            Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",-" + Values["EncoderStepsToMove"].VALUEVAL + ",0,1,2," + Values["TrayCurrentOn"].VALUEVAL + ",0)", "TR");
                        }
                        else
                        {
                            EvaluateTrayMove(true, traceReply.EndOfMoveEncoderPosition, ConvertStringToInteger(Values["EncoderStepsToMove"].VALUEVAL) * -1);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// With MustMove false, the result is start minus end: start 100 and end 97 give 3, and a
        /// +5 move to 105 gives -5. That result is checked against AllowedStepsLowCurrent, and
        /// StepToMove is unused. With MustMove true, the deviation is start plus StepToMove minus
        /// end: start 100, step 500 and end 495 give 5. A counterclockwise move with step -500
        /// ending at -395 gives -5. A CompareTo of 0 records the value and advances; otherwise the
        /// test aborts as FAILED.
        /// </summary>
        private void EvaluateTrayMove(bool MustMove, int EndEncoderValue, int StepToMove)
        {
            if (!MustMove)
            {
                int myMovedSteps = _ActStartEncoderValue - EndEncoderValue;

                if (Limits.GetLimitRange("AllowedStepsLowCurrent").CompareTo(myMovedSteps) != 0)
                {
                    AddNamedValue(Resources.Strings.MovedEncoderSteps, ConvertDoubleToString(myMovedSteps), Resources.Strings.EncoderSteps, false, "MovedStepsLowCurrent", Limits.GetLimitRange("AllowedStepsLowCurrent"));
                    AbortTest(Resources.Strings.LowCurrentMoveNotOK, TESTSTATUS.FAILED);
                }
                else
                {
                    SetTestInformation(Resources.Strings.LowCurrentMoveOK);
                    AddNamedValue(Resources.Strings.MovedEncoderSteps, ConvertDoubleToString(myMovedSteps), Resources.Strings.EncoderSteps, true, "MovedStepsLowCurrent", Limits.GetLimitRange("AllowedStepsLowCurrent"));
                    Procedure.PerformNextStep();
                }
            }
            else
            {
                int myStepDeviation = _ActStartEncoderValue + StepToMove - EndEncoderValue;

                if (Limits.GetLimitRange("AllowedStepDeviationHighCurrent").CompareTo(myStepDeviation) == 0)
                {
                    SetTestInformation(Resources.Strings.HighCurrentMoveOK);
                    AddNamedValue(Resources.Strings.EncoderStepDeviation, ConvertDoubleToString(myStepDeviation), Resources.Strings.EncoderSteps, true, "StepDeviationHighCurrent", Limits.GetLimitRange("AllowedStepDeviationHighCurrent"));
                    Procedure.PerformNextStep();
                }
                else
                {
                    AddNamedValue(Resources.Strings.EncoderStepDeviation, ConvertDoubleToString(myStepDeviation), Resources.Strings.EncoderSteps, false, "StepDeviationHighCurrent", Limits.GetLimitRange("AllowedStepDeviationHighCurrent"));
                    AbortTest(Resources.Strings.HighCurrentMoveNotOK, TESTSTATUS.FAILED);
                }
            }
        }

        /// <summary>
        /// Runs on each step change after updating progress. Move steps only arm the start-position
        /// read here; everything after that happens in TrayEaseOfMove_OnData.
        /// </summary>
        private void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);

            switch (Procedure.CurrentStepIndex)
            {
                // Opens TR, clears the trace settings and streams only end-of-move replies, which
                // are all the handler reads. If the VialHandler state is not 15091, it waits up to
                // 60000 for that event and checks again. If the state is still not 15091, the test
                // aborts with ABORTED.
                case (int)ProcedureSteps.Initialize:
                    if (!Instrument.OpenChannel(CEModule, "TR"))
                    {
                        AbortTest(Resources.Strings.UnableOpenTraceChannel, TESTSTATUS.ABORTED);
                    }
                    else
                    {
                        Instrument.SendCommandEx(CEModule, "clear * all", "TR");

                        Instrument.SendCommandEx(CEModule, "set ClosedLoopEndOfMove stream", "TR");

                        LCEventData eventData = Instrument.LookupStateMachine(CEModule, "VialHandler");

                        if (eventData.Code != "15091")
                        {
                            Instrument.WaitForEvent(CEModule, 60000, true, "15091");
                        }

                        eventData = Instrument.LookupStateMachine(CEModule, "VialHandler");

                        if (eventData.Code != "15091")
                        {
                            AbortTest(Resources.Strings.TimeoutInitVialhandler, TESTSTATUS.ABORTED);
                            return;
                        }

                        Procedure.PerformNextStep();
                    }
                    break;
                // A zero-step move, whose end-of-move reply reports the present encoder position
                // as the start value.
                case (int)ProcedureSteps.MoveLowCurClockwise:
                    _GetStartEncoderValue = true;
                    Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",0,0,1,1,1,0)", "TR");
                    break;
                case (int)ProcedureSteps.MoveHighCurClockwise:
                    _GetStartEncoderValue = true;
                    Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",0,0,1,1,1,0)", "TR");
                    break;
                // The counterclockwise steps use the same zero-step read; the negative sign is
                // applied only to the measured move in the data handler.
                case (int)ProcedureSteps.MoveLowCurCntClockwise:
                    _GetStartEncoderValue = true;
                    Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",0,0,1,1,1,0)", "TR");
                    break;
                case (int)ProcedureSteps.MoveHighCurCntClockwise:
                    _GetStartEncoderValue = true;
                    Instrument.SendCommandEx(CEModule, "call ClosedLoopMove(\"Tray\",0,0,1,1,1,0)", "TR");
                    break;
            }
        }

        #endregion

    }
}
