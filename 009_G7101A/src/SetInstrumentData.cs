/*
 * A single-step test that passes as soon as it is reached, without sending any instrument command.
 * The step handler is attached at automation initialization, updates progress and finishes the
 * test as passed. The finish handler then sets progress to complete.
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
    public class SetInstrumentData : G7101AFinalTestBaseClass
    {
        public SetInstrumentData()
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
            CalculateAndSetTestProgress(true);
			
        }

        /// <summary>
        /// Any step index other than 0 is ignored, so the test ends only through step 0 or outside
        /// this handler.
        /// </summary>
        void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);
            
            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.step_fill1:
                    TestAutomation.Finish(Agilent.LabDeviceToolkit.Xml.TESTSTATUS.PASSED);
                                        
                break;
                default:
                break;
            }
        }

        enum ProcedureSteps
        {
			
            step_fill1 = 0,
 
        }            
    }
}
