using System;
using System.Threading;
using System.Windows.Forms;

using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Automation;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.UIControls;
using Agilent.LabDeviceToolkit.Windows.Forms;
using Agilent.LabDeviceToolkit.Xml;

using G7101A.Resources;

namespace G7101A
{
    /// <summary>
    /// Factory test step that conditions the capillary by running cosy list 2901. The list flushes
    /// with sodium hydroxide, waits, then flushes with water and buffer, and reports each stage
    /// through EV 300 events.
    /// </summary>
    public class ReproCapillaryConditioning : G7101AFinalTestBaseClass
    {
        /// <summary>
        /// These must match the "$ParamNo" values written into list 2901. Param 2999 is also the
        /// event that SendWaitEvent waits for.
        /// </summary>
        private const string _FlushNaOHFinishedEVParam = "2001";
        private const string _WaitTimeFinishedEVParam = "2002";
        private const string _FlushH2OFinishedEVParam = "2003";
        private const string _CosyFinishedEVParam = "2999";

        private enum ProcedureSteps
        {
            Initialize,
            CapillaryConditioning
        }

        /// <summary>
        /// initializes the test block
        /// </summary>
        /// <remarks>the constructor of the test block must not contain instrument control commands</remarks>
        public ReproCapillaryConditioning()
        {
            // This block is a test so it defaults TestResult values, acts according to global test timeout settings, and resets color to green when throwing a value.
            this.IsTest = true;

            // let automation control release instrument
            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            
            // AgilentTestBlocks initialization takes place in this event handler
            Automation.Initializing += new EventHandler(Automation_Initializing);

            // register event handler for instrument events
            OnEvent += new EventHandler<ComponentDataEventArgs>(ReproCapillaryConditioning_OnEvent);
        }
        /// <summary>
        /// updates UI based on Status and Event fields in LC packets
        /// </summary>
        /// <param name="sender">the instrument</param>
        /// <param name="e">passes event data</param>
        void ReproCapillaryConditioning_OnEvent(object sender, ComponentDataEventArgs e)
        {

            // Cast the data to the correct type
            LCEventData evData = e.Data as LCEventData;


            if (TestAutomation.IsRunning == false)
            {
                return;
            }

            if (evData.EventType.ToUpper() == "EV" && evData.CodeNumber == 300) //cosy event
            {
                // Progress is first set to complete and then overwritten by the matching case. An
                // unknown param therefore leaves progress at 25 of 25.
                TestResult.SET_PROGRESS(25, 100, 0);
                switch (evData.Param)
			 {
                    case _FlushNaOHFinishedEVParam:
                        SetTestInformation("Flushing capillary with sodium hydroxide completed");
                        SetTestInformation("Waiting till the Application time of the sodium hydroxide has elapsed.");
                        TestResult.SET_PROGRESS(5, 25, 0);
			            break;
                    case _WaitTimeFinishedEVParam:
                        SetTestInformation("Application time of the sodium hydroxide has elapsed");
                        SetTestInformation("Flushing capillary with destilled water started.");
                        TestResult.SET_PROGRESS(10, 25, 0);
            			break;
                    case _FlushH2OFinishedEVParam:
                        SetTestInformation("Flushing capillary with destilled water completed");
                        SetTestInformation("Flushing capillary with Buffer started.");
                        TestResult.SET_PROGRESS(15, 25, 0);
			            break;
                    case _CosyFinishedEVParam:
                        SetTestInformation("Flushing capillary with Buffer completed");
                        TestResult.SET_PROGRESS(25, 25, 0);
                break;
                	default:
			            break;
		        }
            }
        }

        /// <summary>
        /// subscribe to Procedure_NextStep event to drive procedure
        /// </summary>
        /// <param name="sender">AgilentTestBlocks</param>
        /// <param name="e">passes no event data</param>
        private void Automation_Initializing(object sender, EventArgs e)
        {
            // define event handler 'Procedure_NextStep()' where the main program logic goes
            Procedure.Procedure_NextStep += new Agilent.LabDeviceToolkit.Xml.TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        protected override void Start()
        {
            Instrument.SendCommand(CEModule, "CassetteTemperatureControl 1");
            Instrument.SendCommand(CEModule, "CassetteTemperature 20");
            Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");

        }

        /// <summary>
        /// stop running analysis when the test finishes
        /// </summary>
        /// <param name="sender">the test automation</param>
        /// <param name="e">passes finish event data</param>
        private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            Instrument.SendCommand(CEModule, "ABRT");
            
            CalculateAndSetTestProgress(true);
        }
        /// <summary>
        /// event handler for Procedure.NextStep. Called when automation starts and every
        /// time user hits Next button on operator panel.
        /// </summary>
        private void Procedure_NextStep()
        {
            // Progress is recalculated before every step so the display reflects the current step
            // index.
            CalculateAndSetTestProgress(false);

            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.Initialize:

                    SetVialInCosyList(2901, 3, "$Inlet", _UsedVialsList["VialK"]);
                    SetVialInCosyList(2901, 3, "$Outlet", _UsedVialsList["VialA"]);

                    SetVialInCosyList(2901, 7, "$Inlet", _UsedVialsList["VialL"]);
                    SetVialInCosyList(2901, 7, "$Outlet", _UsedVialsList["VialA"]);

                    SetVialInCosyList(2901, 9, "$Inlet", _UsedVialsList["VialD"]);
                    SetVialInCosyList(2901, 9, "$Outlet", _UsedVialsList["VialA"]);

                    ReplaceVarInCosyList(2901, 4, "$ParamNo", _FlushNaOHFinishedEVParam);
                    ReplaceVarInCosyList(2901, 6, "$ParamNo", _WaitTimeFinishedEVParam);
                    ReplaceVarInCosyList(2901, 8, "$ParamNo", _FlushH2OFinishedEVParam);
                    ReplaceVarInCosyList(2901, 10, "$ParamNo", _CosyFinishedEVParam);

                    Instrument.CosyLists[2901].Download(CEModule);
                    TestResult.SET_PROGRESS(1, 25, 0);
                    Procedure.PerformNextStep();
                    break;
                case (int)ProcedureSteps.CapillaryConditioning:
                    SetTestInformation("Flushing capillary with sodium hydroxide started");
                    Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");
                    // This blocks until the final event 00300,2999 arrives or the 2,000,000 ms
                    // limit passes, which is about 33 minutes. The progress shown meanwhile comes
                    // from the event handler.
                    LCReplyData cmdReply = SendWaitEvent(CEModule, "STRS 2901", 2000000, new string[] { "00300,2999" });
                    if (CheckForTimeout(cmdReply) == true)
                    {
                        Instrument.SendCommand(CEModule, "ABRT");
                        AbortTest("Timeout occured while conditioning the capillary", TESTSTATUS.ERROR);
                    }
                    else if (cmdReply.CodeDescription.Contains("Analysis already in progress") == true || cmdReply.IsAcceptedCommand == false)
                    {
                        AbortTest(cmdReply.CodeDescriptionLocalized, TESTSTATUS.ERROR);
                    }
                    else
                    {
                        SetTestInformation("Conditioning of the capillary completed");
                        TestAutomation.Finish(TESTSTATUS.PASSED);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
