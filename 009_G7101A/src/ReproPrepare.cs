using System;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Windows.Forms;
using Agilent.LabDeviceToolkit.Xml;
using G7101A.Resources;
    namespace G7101A
    {
        /// <summary>
        /// FFI Reproducibility Test: Prepare System
        /// </summary>
        public class ReproPrepare : G7101AFinalTestBaseClass
        {
            /// <summary>Procedure step IDs</summary>
            private enum ProcedureSteps
            {
                CheckCassette,
                PrepareSystem,
            };

            /// <summary>
            /// Constructor
            /// </summary>
            /// <exception cref = "Exception">If an unexpected exception occurred.</exception>
            public ReproPrepare()
            {
                IsTest = true;
                TestAutomation.Finished += this.TestAutomation_Finished;
                this.Automation.Initializing += this.Automation_Initializing;
            }

            /// <summary>
            /// Occurs whenever the automation initializes this test.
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
                // Set Cassette temperature control on
                Instrument.SendCommand(CEModule, "CassetteTemperatureControl 1");  // Capillary Control On
                Instrument.SendCommand(CEModule, "CassetteTemperature 20");  // Set temperature control to 20 deg C
                Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1"); // Turn on Cassette Temp module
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
                switch ((ProcedureSteps)this.Procedure.CurrentStepIndex)
                {
                    case ProcedureSteps.CheckCassette:
                        // The cassette is only swapped when the required one is not already
                        // recorded as inserted; otherwise this block is skipped.
                        if (!CheckRequiredCassette(AvailableCassettes.TestCassetteWithCapillary))
                        {
                            // The lamp is switched on and the lifters unloaded before the operator
                            // is asked to change the cassette.
                            SwitchOnD2Lamp();
                            // If unloading fails the step ends without going on; no further step
                            // runs.
                            if (!this.UnloadAllLifters()) return;    // stop immediately!

                            // "Please remove the operated cassette and insert a clean Cassette with capillary"
                            if (this.ShowMessageBox(Strings.PleaseInstallTheTestCassetteWithCapillary,
                                                  UIMessageDialog.Icons.Information,
                                                  UIMessageDialog.Buttons.OK) != System.Windows.Forms.DialogResult.OK)
                            {
                                this.AbortTest(Strings.AbortedByUserInstallCassetteWithCapillary, TESTSTATUS.ERROR);
                                return;
                            }

                            // The new cassette is recorded only after the operator confirms with
                            // OK.
                            SetInsertedCassette(AvailableCassettes.TestCassetteWithCapillary);
                            this.SetTestInformation(Strings.UserConfirmedTestCassetteWithCapillaryInstallOK);
                        }

                        // The progress timer starts after the cassette is confirmed, so any time
                        // spent waiting for the operator is not counted.
                        StartTestProgressTimer();
                        this.Procedure.PerformNextStep();
                        break;
                        
                    case ProcedureSteps.PrepareSystem:
                        // System pressure decides the result: success passes the test, and any
                        // failure aborts it critically with the reply message.
                        CommandReply commandReply = this.ActivateSystemPressure(_ActivateSystemPressureTimeLimit);
                        if (commandReply.IsSucceeded)
                        {
                            this.TestAutomation.Finish(TESTSTATUS.PASSED);
                        }
                        else
                        {                               
                            this.AbortTest(commandReply.Message, TESTSTATUS.ERROR);
                        }
                        break;
                }
            }
        }
    }
