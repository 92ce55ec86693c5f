namespace G7101A
{
    using System.Text.RegularExpressions;
    using Agilent.LabDeviceToolkit;
    using Agilent.LabDeviceToolkit.IO;
    using Agilent.LabDeviceToolkit.Xml;
    using Agilent.LabDeviceToolkit.Windows.Forms;

    /// <summary>
    /// Final test with nano to do the reproducibility test.
    /// </summary>
    public class ReproFlushCapillary : G7101AFinalTestBaseClass
    {
        #region Enums
        private enum ProcedureSteps
        {
            FlushSystem
        }
        #endregion

        /// <summary>
        /// These are the Param values that the cosy list puts into the EV 300 events. The event
        /// handler matches them to detect flush start and flush end.
        /// </summary>
        private const string _StartedFlushEVParam = "201";
        private const string _FinishedFlushEVParam = "299";

        /// <summary>
        /// Constructor.
        /// </summary>
        public ReproFlushCapillary()
        {
            IsTest = true;
            this.TestAutomation.Finished += new System.EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            this.Automation.Initializing += new System.EventHandler(this.Automation_Initializing);
            this.OnEvent += new System.EventHandler<Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs>(this.ReproFlushCapillary_OnEvent);
        }

        /// <summary>
        /// Register procudere event handler
        /// </summary>
        private void Automation_Initializing(object sender, System.EventArgs e)
        {
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(this.Procedure_NextStep);
        }

        /// <summary>
        /// No extra start action is needed.
        /// </summary>
        protected override void Start()
        {
            // Nothing to do.
        }

        /// <summary>
        /// Stop test automation.
        /// </summary>
        private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            Instrument.SendCommand(CEModule, "stop");
            Instrument.SendCommand(CEModule, "Cosy:stop 200");
        }

        /// <summary>
        /// Start and set method for the selected step.
        /// </summary>
        private void Procedure_NextStep()
        {
            switch (Procedure.CurrentStepIndex)
            {
                //Flush System
                case (int)ProcedureSteps.FlushSystem:

                    // When the XML values fail, the test is aborted before the dialog is shown.
                    if (!ReadXMLValues())
                    {
                        AddLogLine("XML values misconfigured", LOG_CATEGORY.Error);
                        TestAutomation.Abort(TESTSTATUS.ABORTED);
                        return;
                    }

                    // Show input box to enter flush time or use standard value.
                    InputValueDescription input = new InputValueDescription("Flush time", new Regex("^0*[1-9][0-9]*$"), mTime.ToString());
                    // The regex accepts only positive whole numbers, with leading zeros allowed.
                    // Zero, a sign or decimals are rejected.
                    string message = "Press OK to use standard flush time or enter new flush time (in seconds).\r\nTest flushes from vial [" + mInletvial.ToString() + "] to [" + mOutletVial.ToString() + "]. Press Cancel to skip test.";
                    input = ShowMessageBoxValueInput(message, UIMessageDialog.Icons.Question, UIMessageDialog.Buttons.OKCancel, input);

                    //User skipped the step
                    if (input == null)
                    {
                        // Cancel counts as a passed test, not a failure.
                        AddLogLine("Operator skipped 'FlushCapillary'", LOG_CATEGORY.Info);
                        TestAutomation.Finish(TESTSTATUS.PASSED);
                        return;
                    }

                    // A digit string that is too long for int fails TryParse, and the test ends as
                    // aborted.
                    if (!int.TryParse(input.Value, out mTime))
                    {
                        TestAutomation.Finish(TESTSTATUS.ABORTED);
                        return;
                    }
                    
                    //Additionaly set times to cosy list 
                    //System started EV
                    ReplaceVarInCosyList(200, 3, "$ParamNo", _StartedFlushEVParam);
                    // Lines 3 to 5 of cosy list 200 are filled with the event codes, time and
                    // vials before the download; they must be filled first or the module would
                    // receive the placeholders.
                    ReplaceVarInCosyList(200, 4, "$Time", mTime.ToString());
                    ReplaceVarInCosyList(200, 4, "$Inlet", mInletvial.ToString());
                    ReplaceVarInCosyList(200, 4, "$Outlet", mOutletVial.ToString());
                    //System finished EV
                    ReplaceVarInCosyList(200, 5, "$ParamNo", _FinishedFlushEVParam);

                    // Transfer the cosy list to the module.
                    Instrument.CosyLists[200L].Download(CEModule);

                    // Only the start command's acceptance is checked. Completion is detected later
                    // through the EV event with Param 299.
                    LCReplyData replayObject = Instrument.SendCommand(CEModule, "COSY:STRT 200");
                    if (!replayObject.IsAcceptedCommand)
                    {
                        AbortTest("Command not accepted", TESTSTATUS.ABORTED);
                        return;
                    }
                    break;
            }
        }

        /// <summary>
        /// Read XML values for flush module.
        /// </summary>
        /// <returns>True if values could be read, otherwise false.</returns>
        private bool ReadXMLValues()
        {
            bool ready = true;

            if (Values["FlushTime"] == null || Values["InletVial"] == null || Values["OutletVial"] == null)
                return false;

            ready &= int.TryParse(Values["FlushTime"].VALUEVAL, out mTime);
            ready &= int.TryParse(Values["InletVial"].VALUEVAL, out mInletvial);
            ready &= int.TryParse(Values["OutletVial"].VALUEVAL, out mOutletVial);

            return ready;
        }

        // Flush time of system. To be set by XML.
        private int mTime;
        private int mInletvial;
        private int mOutletVial;

        /// <summary>
        /// Handles the events sent by the instrument during the flush.
        /// </summary>
        private void ReproFlushCapillary_OnEvent(object sender, Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs e)
        {
            // This assumes every event carries LCEventData. Any other payload would make eventData
            // null.
            LCEventData eventData = e.Data as LCEventData;

            // silently ignore events if we're not running (eg manual test)
            if (!this.TestAutomation.IsRunning) return;

            //Check if nano has finished flushing the system.
            if (eventData.EventType.ToUpper() == "EV" && eventData.CodeNumber == 300)
            {
                switch (eventData.Param)
                {
                    case _StartedFlushEVParam:
                        base.SetTestInformation(base.Procedure.CurrentStep.STEPNAME + ": Started flushing capillary");
                        break;
                    case _FinishedFlushEVParam:
                        base.SetTestInformation(base.Procedure.CurrentStep.STEPNAME + ": Finished flushing capillary");
                        // The test passes only on the finish event, so the flush time set by the
                        // operator determines the test duration.
                        this.TestAutomation.Finish(TESTSTATUS.PASSED);
                        break;
                }
            }
            // Check for errors
            else if (eventData.EventType.ToUpper() == "EE" && (eventData.CodeNumber == 15969 || eventData.CodeNumber == 15970))
            {
                // The run and the cosy list are stopped before finishing, as in the finished
                // handler.
                Instrument.SendCommand(CEModule, "stop");
                Instrument.SendCommand(CEModule, "Cosy:stop 200");

                AddLogLine("Vial missing. Check if inlet [" + mInletvial.ToString() + "] and outlet [" + mOutletVial.ToString() + "] vial are available!", LOG_CATEGORY.Error);
                this.TestAutomation.Finish(TESTSTATUS.ABORTED);
            }

            else if (eventData.EventType.ToUpper() == "EE")
            {
                // Any other EE error ends the test as aborted, without a stop command or a log
                // line.
                this.TestAutomation.Finish(TESTSTATUS.ABORTED);
            }
        }
    }
}
