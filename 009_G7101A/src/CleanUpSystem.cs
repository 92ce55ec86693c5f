using System;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Resources;
using Agilent.LabDeviceToolkit.UIControls;

using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Automation;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Analysis;
using Agilent.LabDeviceToolkit.LC;

namespace G7101A
{
    public class CleanUpSystem : LCBase
    {
        /// <summary>
        /// Procedure step enum binding between procedre and test program.
        /// </summary>
        private enum ProcedureSteps : int
        {
            step1 = 0
        }

        private const string _AbortTestEV = "99999";
        private LC1100Module CEModule;
        private LC1100Module DetectorModule;
    
        public CleanUpSystem()
        {
            //
            //Set IsTest to true for test program. Set it false for diagnositic programs.
            //
            IsTest = true;
            
            //
            //Handle TestAutomation events.
            //
            this.TestAutomation.Started += new EventHandler<TestStartEventArgs>(TestAutomation_Started);
            this.TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            this.Automation.Initializing += new EventHandler(Automation_Initializing);
        }

        private void Automation_Initializing(object sender, EventArgs e)
        {
            // The next-step handler is hooked up during automation initializing, because Procedure
            // is used there rather than in the constructor.
            this.Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        /// <summary>
        /// Test automation started event handler. Test preparation code goes here.
        /// </summary>
        private void TestAutomation_Started(object sender, TestStartEventArgs e)
        {
            // Both fields are cleared at every start, so a rerun never keeps modules from an
            // earlier run.
            CEModule = null;
            DetectorModule = null;        
            // A missing global entry aborts the test as a system error. If the entry exists but is
            // not an LC1100Module, the "as" cast leaves the field null and the test does not
            // abort.
            if (Automation.GetGlobalInformation("CEModule") != null)
            {
                CEModule = Automation.GetGlobalInformation("CEModule") as LC1100Module;
            }
            else
            {
                TestAutomation.Abort(TESTSTATUS.ERROR);
            }
            
            if (Automation.GetGlobalInformation("DetectorModule") != null)
            {
                DetectorModule = Automation.GetGlobalInformation("DetectorModule") as LC1100Module;
            }
            else
            {
                TestAutomation.Abort(TESTSTATUS.ERROR);
            }
        }

        /// <summary>
        /// Test automation finished event handler. Test post-action code goes here.
        /// </summary>
        private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
        }

        /// <summary>
        /// The handler for the IO procedure's next step event. 
        /// Use procedure index value to judge different procedure steps' actions.
        /// Be carefully to do the code change and keep the code logic matching with the procedure steps configuration.
        /// </summary>
        private void Procedure_NextStep()
        {
            int step = Procedure.CurrentStepIndex;
            //
            //In procedure, there is a "Next Step" for User Interaction to do the action depends on the steps label displayed in GUI.
            //Procedure defined as steps user want to do. PostProcedure defined as the system steps
            //
            switch (step)
            {
                // Only the first step is handled, and any other index falls to default and does
                // nothing. The enum values must match the step order in the procedure
                // configuration.
                case (int)ProcedureSteps.step1:
                    // The command order is kept as written. Both modules get "rset" first, and
                    // "PRSC 1" goes to CEModule after that, so it runs against the freshly reset
                    // module.
                    Instrument.SendCommand(CEModule,"rset");
                    Instrument.SendCommand(DetectorModule,"rset");
                    Instrument.SendCommand(CEModule, "PRSC 1");
                    // The test passes as soon as the three commands are sent. Nothing checks the
                    // replies here.
                    TestAutomation.Finish(TESTSTATUS.PASSED);
                    break;
                default:
                    break;
            }
        }

        // Adds the test set's own resource strings ahead of the base ones
        protected override Collection<ResourceManager> ResourceStringManagers
        {
            get
            {
                Collection<ResourceManager> list = base.ResourceStringManagers;
                // Inserting at index 0 makes this test set's resources come before the base
                // managers in the list.
                list.Insert(0, G7101A.Resources.TestsetStrings.ResourceManager);
                return list;
            }
        }
    }
}
