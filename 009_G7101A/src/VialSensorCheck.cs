using System;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Xml;
using G7101A.Resources;
namespace G7101A
{
    /// <summary>
    /// Final Test: Vial Sensor Check s.a. UpdateList.doc
    /// </summary>
    public class VialSensorCheck : G7101AFinalTestBaseClass
    {
        /// <summary>Procedure step IDs</summary>
        private enum ProcedureSteps
        {
            Initialize,
            VialSensorCheck,
        };

        /// <summary>
        /// Constructor
        /// </summary>
        /// <exception cref = "Exception">If an unexpected exception occurred.</exception>
        public VialSensorCheck()
        {
            IsTest = true;
            TestAutomation.Finished += this.TestAutomation_Finished;
            this.Automation.Initializing += this.Automation_Initializing;
        }

        /// <summary>
        /// Occurs if automation initializes test.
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
            CalculateAndSetTestProgress(true);
        }

        /// <summary>
        /// Performs next procedure step. This is triggered by procedure.
        /// </summary>
        private void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);
            // Step indices follow the ProcedureSteps order, so reordering the enum changes which
            // step runs.
            switch ((ProcedureSteps)this.Procedure.CurrentStepIndex)
            {
                case ProcedureSteps.Initialize:
                    this.Procedure.PerformNextStep();
                    break;

                case ProcedureSteps.VialSensorCheck:
                    LCReplyData reply = Instrument.SendCommand(CEModule, "DIAG:LIST \"MarkerWidth\"");

                    // A timed-out reply carries no diagnostic data, so the test stops before
                    // reading it.
                    if (CheckForTimeout(reply))
                    {
                        AbortTest(Strings.VialSensorCheckTimeOut, TESTSTATUS.ERROR);
                        return;
                    }
                    LCDiagData diag = reply.AdditionalLabDeviceData as LCDiagData;
                    string data = diag.Data[0].Values[0];
                    // The reply value is split on ", " or "," with empty entries dropped, and the
                    // second field is taken as the pin width, so a value with fewer than two
                    // fields throws here.
                    double refPinWidth = ConvertStringToDouble(data.Split(new string[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries)[1]);
                    
                    // CompareTo returning 0 means the width lies inside the AllowedRefPinWidth
                    // range; any other result fails the test.
                    if (Limits.GetLimitRange("AllowedRefPinWidth").CompareTo(refPinWidth) == 0)
                    {
                        this.SetTestInformation(Strings.VialSensorCheckOK);
                        AddNamedValue(Strings.MeasuredRefPinWidth, ConvertDoubleToString(refPinWidth), Strings.EncoderSteps, true, "VialSensorRefPinWidth", Limits.GetLimitRange("AllowedRefPinWidth"));
                        TestAutomation.Finish(TESTSTATUS.PASSED);
                    }
                    else
                    {
                        AddNamedValue(Strings.MeasuredRefPinWidth, ConvertDoubleToString(refPinWidth), Strings.EncoderSteps, false, "VialSensorRefPinWidth", Limits.GetLimitRange("AllowedRefPinWidth"));
                        AbortTest(Strings.VialSensorCheckOutOfLimit, TESTSTATUS.FAILED);
                    }                    
                    break;
            }
        }
    }
}
