/*
 * Runs a lifter installation check that asks the instrument for the inlet, outlet and replenish
 * lifter offsets in turn, and tests each value against one limit range. The constructor hooks the
 * test-finished and initializing events, and the initializing handler attaches the per-step
 * handler to the procedure. Each step sends a DIAG:LIST command, aborts as ABORTED on a timeout,
 * and otherwise parses and evaluates the reply. A value inside the range is recorded and the
 * procedure is advanced; a value outside it is recorded and the test is aborted as FAILED.
 */
using System;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.TMFramework;
using G7101A.Resources;

namespace G7101A
{
    /// <summary>
    /// This class is for LifterInstallationAccuracy test.
    /// </summary>
    public class LifterInstallationAccuracy : G7101AFinalTestBaseClass
    {
        /// <summary>
        /// Member for stores procedure steps.
        /// </summary>
        private enum ProcedureSteps
        {
            /// <summary>
            /// The integer values 0 to 3 are compared directly with Procedure.CurrentStepIndex, so
            /// this order must match the order of the procedure's steps.
            /// </summary>
            Initialize,
            CheckInletLifter,
            CheckOutletLifter,
            CheckReplenishLifter
        }

        #region Class Constructor
        public LifterInstallationAccuracy()
        {
            // Mark it as test
            IsTest = true;

            // Handle instrument finished test
            TestAutomation.Finished += new EventHandler<Agilent.LabDeviceToolkit.TestFinishEventArgs>(TestAutomation_Finished);
            // The step handler is attached during initialization rather than here, so steps are
            // only handled once automation has started initializing.
            Automation.Initializing += new EventHandler(Automation_Initializing);
        }
        #endregion
        /// <summary>
        /// This method is used to handler automation Intializing()
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Automation_Initializing(object sender, EventArgs e)
        {
            // From here on every procedure step raises Procedure_NextStep, which dispatches on the
            // current step index.
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        /// <summary>
        /// Implements the Start() abstract method.
        /// </summary>
        protected override void Start()
        {
        }

        #region Event Handler
        /// <summary>
        /// Run when instrument finished the blocked method call- Automation.RunTest()
        /// </summary>
        /// <param name="sender">The object that sends this event</param>
        /// <param name="e">The event data</param>
        private void TestAutomation_Finished(object sender, Agilent.LabDeviceToolkit.TestFinishEventArgs e)
        {
            // The instrument is finished to perform the blocking Automation.RunTest()
            CalculateAndSetTestProgress(true);
        }

        /// <summary>
        /// Handle the Procedure_NextStep()
        /// </summary>
        private void Procedure_NextStep()
        {
            // Progress is recalculated as not finished on every step; only TestAutomation_Finished
            // reports it as finished.
            CalculateAndSetTestProgress(false);
            LCReplyData replyData;

            //Loop through the Lifter check lift finger deviation.
            switch (Procedure.CurrentStepIndex)
            {
                #region ProcedureSteps.Initalize
                case (int)ProcedureSteps.Initialize:
                    {
                        // The first step sends no command and only moves the procedure on to the
                        // inlet check.
                        Procedure.PerformNextStep();
                        break;
                    }
                #endregion

                #region ProcedureSteps.CheckInletLifter
                case (int)ProcedureSteps.CheckInletLifter:
                    {
                        replyData = Instrument.SendCommand(CEModule, "DIAG:LIST \"OffsetInlt\"");
                        // A timeout ends the test as ABORTED, which keeps a communication failure
                        // apart from a FAILED result for an out-of-range value.
                        if (CheckForTimeout(replyData))
                            AbortTest(Strings.TimeoutGetLiftFingerDevInlet, TESTSTATUS.ABORTED);
                        else
                            EvaluateLiftFingerDeviation(replyData.AdditionalLabDeviceData as LCDiagData);
                        break;
                    }
                #endregion

                #region ProcedureSteps.CheckOutletLifter
                case (int)ProcedureSteps.CheckOutletLifter:
                    {
                        replyData = Instrument.SendCommand(CEModule, "DIAG:LIST \"OffsetOutl\"");
                        if (CheckForTimeout(replyData))
                            AbortTest(Strings.TimeoutGetLiftFingerDevOutlet, TESTSTATUS.ABORTED);
                        else
                            EvaluateLiftFingerDeviation(replyData.AdditionalLabDeviceData as LCDiagData);
                        break;
                    }
                #endregion

                #region ProcedureSteps.CheckReplenishLifter
                case (int)ProcedureSteps.CheckReplenishLifter:
                    {
                        replyData = Instrument.SendCommand(CEModule, "DIAG:LIST \"OffsetRepl\"");
                        if (CheckForTimeout(replyData))
                            AbortTest(Strings.TimeoutGetLiftFingerDevReplenish, TESTSTATUS.ABORTED);
                        else
                            EvaluateLiftFingerDeviation(replyData.AdditionalLabDeviceData as LCDiagData);
                        break;
                    }
                #endregion
            }
        }

        /// <summary>
        /// Checks the Lift Finger Center Deviation value is within limit.
        /// </summary>
        /// <param name="Data">LC diagnostics data to evaluate.</param>
        private void EvaluateLiftFingerDeviation(LCDiagData Data)
        {
            // Convert the lift finger deviations to double
            string res = Data.Data[0].Values[0];
            // The reply is split on a comma with or without a following space, empty entries are
            // dropped, and the second token is converted; for example "x, 12.5" gives the tokens
            // "x" and "12.5", so value becomes 12.5. A reply with fewer than two tokens throws
            // IndexOutOfRangeException.
            double value = ConvertStringToDouble(res.Split(new string[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries)[1]);

            // The limit name is only a label for the recorded value; the comparison below always
            // uses the "LiftFingerCenterDeviation" range for all three lifters.
            string limitName = "";
            // For a step index outside the three lifter checks, the method returns without
            // recording a value, advancing or aborting.
            if (Procedure.CurrentStepIndex == (int)ProcedureSteps.CheckInletLifter)
                limitName = "InletLiftFingerCenterDeviation";
            else if (Procedure.CurrentStepIndex == (int)ProcedureSteps.CheckOutletLifter)
                limitName = "OutletLiftFingerCenterDeviation";
            else if (Procedure.CurrentStepIndex == (int)ProcedureSteps.CheckReplenishLifter)
                limitName = "ReplenishLiftFingerCenterDeviation";
            else
                return;

            // A CompareTo result of zero is treated as a pass; any other result fails the step.
            if (Limits.GetLimitRange("LiftFingerCenterDeviation").CompareTo(value) == 0)
            {
                SetTestInformation(Strings.LiftFingerDeviationInLimit);
                // The true flag marks the recorded value as passing, and the same limit range is
                // stored with it.
                AddNamedValue(Strings.LiftFingerDeviation, ConvertDoubleToString(value), Strings.EncoderSteps, true, limitName, Limits.GetLimitRange("LiftFingerCenterDeviation"));
                // Advancing here is what moves the procedure on to the next lifter check.
                Procedure.PerformNextStep();
            }
            else
            {
                // The failing value is recorded with a false flag before the abort, so the
                // reported result still contains it.
                AddNamedValue(Strings.LiftFingerDeviation, ConvertDoubleToString(value), Strings.EncoderSteps, false, limitName, Limits.GetLimitRange("LiftFingerCenterDeviation"));
                AbortTest(Strings.LiftFingerDeviationOutOfLimit, TESTSTATUS.FAILED);
            }
        }
        #endregion
    }
}
