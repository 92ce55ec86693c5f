/*
 * Runs cosy list 4201 on the CE module to prepare the unit for shipment and tracks progress
 * through instrument events. Initialization rewrites placeholders in the list to event parameters
 * 4201 and 4299 and counts them. It then reads optional log texts and a result string from the
 * test values, downloads the list and advances, and the next step starts the list.
 * ShipmentPrepare_OnEvent then advances progress and writes log lines on each 4201 event, and
 * passes the test on 4299.
 */
using System;
using System.Collections.Generic;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Windows.Forms;
using G7101A.Resources;

namespace G7101A
{
    public class ShipmentPrepare : G7101AFinalTestBaseClass
    {
        #region Class fields

        /// <summary>
        /// Parameter sent with progress events; it replaces $ProgressEV in list 4201.
        /// </summary>
        const string _CMDFinishEV = "4201";
        /// <summary>
        /// Parameter of the final event; it replaces $FinishEV, and its arrival ends the test as
        /// passed.
        /// </summary>
        const string _CosyFinishEV = "4299";

        /// <summary>
        /// Total of both placeholders found, used as the progress maximum. For example, three
        /// $ProgressEV lines and one $FinishEV line give 4.
        /// </summary>
        int _NoOfProgressEV;
        /// <summary>
        /// Counts the 4201 events already handled and serves as the key into _LogLineEntries.
        /// </summary>
        int _ActProgressEVCount;
        String _TestResultString;
        /// <summary>
        /// Maps a number taken from a LogString&lt;N&gt; value name to the log text written when
        /// the event with count N arrives.
        /// </summary>
        Dictionary<int, string> _LogLineEntries;

        #endregion


        #region Procedure Steps

        enum ProcedureSteps
        {
            Initalize,
            PrepareShipment
        }

        #endregion


        #region Constructor

        public ShipmentPrepare()
        {
            this.IsTest = true;
            this.TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            this.Automation.Initializing += new EventHandler(Automation_Initializing);
            this.OnEvent +=new EventHandler<ComponentDataEventArgs>(ShipmentPrepare_OnEvent);
            _LogLineEntries = new Dictionary<int, string>();
        }

        /// <summary>
        /// OnEvent handler, used to detect the finish of Cosy List 4201
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ShipmentPrepare_OnEvent(object sender, ComponentDataEventArgs e)
        {
            if (!this.TestAutomation.IsRunning)
                return;
            LCEventData LCEvent = e.Data as LCEventData;

            // Only EV events with code 300 are handled. Their parameter then selects progress or
            // finish, and anything else is ignored.
            if ((LCEvent.EventType.ToUpper() != "EV") || (LCEvent.CodeNumber != 300))
                return;

            switch (LCEvent.Param)
            {
                case (_CMDFinishEV):
                    {
                        // The count is read before it is incremented, so the first progress event
                        // reports 0 of the total and logs LogString0 if present.
                        if (_LogLineEntries.ContainsKey(_ActProgressEVCount))
                        {
                            this.AddLogLine(_LogLineEntries[_ActProgressEVCount], LOG_CATEGORY.EBWChangeLog);
                        }
                        this.TestResult.SET_PROGRESS(_ActProgressEVCount, _NoOfProgressEV);
                        _ActProgressEVCount++;
                        break;
                    }
                case (_CosyFinishEV):
                    {
                        this.TestResult.SET_COMMENT = _TestResultString;
                        this.AddLogLine(_TestResultString, LOG_CATEGORY.EBWChangeLog);
                        // Progress is forced to full, and the result string is stored as the
                        // comment and logged, before the test passes.
                        this.TestResult.SET_PROGRESS(_NoOfProgressEV, _NoOfProgressEV);
                        this.TestAutomation.Finish(TESTSTATUS.PASSED);
                        break;
                    }
                default:
                    return;
            }
        }

        /// <summary>
        /// This method is executed when the automation is being initialized.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Automation_Initializing(object sender, EventArgs e)
        {
            this.Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(this.Procedure_NextStep);
        }

        /// <summary>
        /// Called if automation is started
        /// </summary>
        protected override void Start()
        {
        }

        /// <summary>
        /// This method is called when the automation has finished, regardless of whether it has been aborted by 
        /// the user or abortet internally.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
        }

        /// <summary>
        /// called for each procedure step. Performs actions for current procedure step "PerformStep".
        /// Do not call NextStep() or wait for user inputs in this method.
        /// </summary>
        void Procedure_NextStep()
        {
            switch (Procedure.CurrentStepIndex)
            {
                case ((int)ProcedureSteps.Initalize):
                    {
                        // State is reset so that a repeated run starts counting from zero.
                        _LogLineEntries.Clear();
                        _ActProgressEVCount = 0;
                        _NoOfProgressEV = 0;
                        _TestResultString = "";
                        int NoOfLines = this.Instrument.CosyLists[4201].Lines.GetLength(0);
                        for (int csiLoop = 0; csiLoop < NoOfLines; csiLoop++)
                        {
                            // Replacement is done in place on the list's lines, and a line holding
                            // both placeholders is counted twice.
                            if (this.Instrument.CosyLists[4201].Lines[csiLoop].Contains("$ProgressEV"))
                            {
                                this.Instrument.CosyLists[4201].Lines[csiLoop] = this.Instrument.CosyLists[4201].Lines[csiLoop].Replace("$ProgressEV", ShipmentPrepare._CMDFinishEV);
                                _NoOfProgressEV++;
                            }
                            if (this.Instrument.CosyLists[4201].Lines[csiLoop].Contains("$FinishEV"))
                            {
                                this.Instrument.CosyLists[4201].Lines[csiLoop] = this.Instrument.CosyLists[4201].Lines[csiLoop].Replace("$FinishEV", ShipmentPrepare._CosyFinishEV);
                                _NoOfProgressEV++;
                            }
                        }
                       // Read additional parameters
                        foreach (VALUE xmlValue in this.Values.VALUE)
                        {
                            //look for values which define log line entries
                            if (xmlValue.NAME.Contains("LogString"))
                            {
                                // The index is the value name with LogString removed, so
                                // LogString3 maps to 3. Dictionary.Add throws if two names give
                                // the same index.
                                int LogLineEntryIndex = ConvertStringToInteger(xmlValue.NAME.Replace("LogString", ""));
                                _LogLineEntries.Add(LogLineEntryIndex, xmlValue.VALUEVAL);
                            }
                            if (xmlValue.NAME == "ResultString")
                            {
                                _TestResultString = xmlValue.VALUEVAL;
                            }
                        }

                        //Set approximate test time...
                        this.TestXML.SET_APPROXIMATE_TIME(this.Values["TestRunTime"].VALUEVAL.Replace(" ","") + " " + Strings.Minutes);

                        this.TestResult.SET_PROGRESS(0, _NoOfProgressEV);

                        //now download the cosy list - after downloading the list, the EV progress
                        //event command are no longer necassary - therefore download afterwards!
                        this.Instrument.CosyLists[4201].Download(CEModule);

                        this.Procedure.PerformNextStep();
                        break;
                    }
                case ((int)ProcedureSteps.PrepareShipment):
                    {
                        this.Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");
                        // A reply saying an analysis is already in progress, or a rejected
                        // command, fails the test. Otherwise the test stays open until event 4299
                        // arrives.
                        LCReplyData Reply = this.Instrument.SendCommand(CEModule, "strs 4201");
                        if (Reply.CodeDescription.Contains("Analysis already in progress") || !Reply.IsAcceptedCommand)
                        {
                            // communication failed
                            this.AbortTest("Failed to start Analysis.", TESTSTATUS.FAILED);
                        }
                        break;
                    }
            }
        }

        #endregion
    }
}
