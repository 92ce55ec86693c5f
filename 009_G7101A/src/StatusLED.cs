/*
 * Checks the status LED of the CE and detector modules by operator confirmation. Each of three
 * steps sends the same ~LED command, with value 1, 2 or 3, to both modules and asks a Yes/No
 * question using the green, yellow or red prompt. Yes advances to the next step, and Yes on the
 * last step finishes as passed. Any other answer aborts as failed. After the test finishes, both
 * modules receive IDN and progress is set to complete.
 */
using System;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Xml;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit.Analysis;
using Agilent.LabDeviceToolkit.UIControls;

namespace G7101A
{
    public class StatusLED : G7101AFinalTestBaseClass
    {
        public StatusLED()
        {
            //Set test
            IsTest = true;

            //Connect method called afterwards
			TestAutomation.Finished += TestAutomation_Finished;
            Automation.Initializing += new EventHandler(Automation_Initializing);
        }
		
		void Automation_Initializing(object sender, EventArgs e) {
			Procedure.Procedure_NextStep += Procedure_NextStep;
		}
        protected override void Start()
        {
        }

        /// <summary>
        /// Finish test
        /// </summary>
        void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
			// Sent once the test has finished; the replies are not read.
			Instrument.SendCommand(DetectorModule, "IDN");
			Instrument.SendCommand(CEModule, "IDN");
            CalculateAndSetTestProgress(true);
			
        }

        /// <summary>
        /// Steps run in order 0, 1, 2 through PerformNextStep. Each step waits for the dialog
        /// result before deciding.
        /// </summary>
        void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);
            
            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.StepLEDGreen:
					
					Instrument.SendCommand(CEModule, "~LED 1");
					Instrument.SendCommand(DetectorModule, "~LED 1");
					
					// Only DialogResult.Yes counts as confirmation; any other result aborts the
					// test.
					if (ShowMessageBox(Resources.Strings.ShowsLEDGreen, Agilent.LabDeviceToolkit.Windows.Forms.UIMessageDialog.Icons.Question, Agilent.LabDeviceToolkit.Windows.Forms.UIMessageDialog.Buttons.YES_NO) == System.Windows.Forms.DialogResult.Yes)
            		{
                		SetTestInformation(Resources.Strings.GreenStatePassed);
                		Procedure.PerformNextStep();
            		}
            		else
            		{
						AbortTest(Resources.Strings.GreenStateFailed, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.FAILED);
					}
                break;

                case (int)ProcedureSteps.StepLEDYellow:
                    
					Instrument.SendCommand(CEModule, "~LED 2");
					Instrument.SendCommand(DetectorModule, "~LED 2");
					
					if (ShowMessageBox(Resources.Strings.ShowsLEDYellow, Agilent.LabDeviceToolkit.Windows.Forms.UIMessageDialog.Icons.Question, Agilent.LabDeviceToolkit.Windows.Forms.UIMessageDialog.Buttons.YES_NO) == System.Windows.Forms.DialogResult.Yes)
            		{
                		SetTestInformation(Resources.Strings.YellowStatePassed);
                		Procedure.PerformNextStep();
					}
					else
					{
						AbortTest(Resources.Strings.YellowStateFailed, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.FAILED);
					}
                break;

                case (int)ProcedureSteps.StepLEDRed:
                    
					Instrument.SendCommand(CEModule, "~LED 3");
					Instrument.SendCommand(DetectorModule, "~LED 3");

					// The last step calls Finish instead of PerformNextStep, ending the procedure
					// as passed.
					if (ShowMessageBox(Resources.Strings.ShowsLEDRed, Agilent.LabDeviceToolkit.Windows.Forms.UIMessageDialog.Icons.Question, Agilent.LabDeviceToolkit.Windows.Forms.UIMessageDialog.Buttons.YES_NO) == System.Windows.Forms.DialogResult.Yes)
            		{
                		SetTestInformation(Resources.Strings.RedStatePassed);
                		TestAutomation.Finish(Agilent.LabDeviceToolkit.Xml.TESTSTATUS.PASSED);
					}
					else
					{
						AbortTest(Resources.Strings.RedStateFailed, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.FAILED);
					}
                break;
 
                default:
                break;
            }
        }

        /// <summary>
        /// The values are compared with Procedure.CurrentStepIndex and match the order green,
        /// yellow, red.
        /// </summary>
        enum ProcedureSteps
        {
			
            StepLEDGreen = 0,
			StepLEDYellow = 1,
			StepLEDRed = 2
		
        }            
    }
}
