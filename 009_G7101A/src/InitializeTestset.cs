using System;
using System.Threading;
using System.Xml.Serialization;

using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.Analysis;

namespace G7101A
{
	/// <summary>
	/// First test of the set: finds the two required modules and brings the instrument to an idle
	/// state.
	/// </summary>
	public class InitializeTestset : G7101AFinalTestBaseClass
    {
        public InitializeTestset()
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

        void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);

            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.step_FindDevices:
                if (find_devices())
                {
                	SetTestInformation(Resources.Strings.AllModulesUnderTestFound);
					// Stored globally so the later tests can see which tests were chosen.
					Automation.AddGlobalInformation("SelectedTests", Automation.SelectedTests);
					SetTestInformation(Resources.Strings.SelectedTestsStored);
					
					//Simulate vial handler door => important for CE Modules!
					//Needs to be called before the first command is sent to the module because the command ???
			        //is not being echoed if the system is in vial handler init mode Example: (1) sleeve:retract; (2) ??? 
					if (IsModuleTest){
						// Opens and closes the simulated door one second apart, before the module
						// gets any other command.
						Instrument.SendCommand(CEModule, "VIALHANDLER:SIMULATEDOOR 1");
						Thread.Sleep(1000);
						Instrument.SendCommand(CEModule, "VIALHANDLER:SIMULATEDOOR 0");
					}
					
					Procedure.PerformNextStep();
				}
                else AbortTest(Resources.Strings.ErrorFindingDevices,TESTSTATUS.ERROR);
                break;
                case (int)ProcedureSteps.PrepareInstrument:
				foreach (int iTestID in Automation.SelectedTests) {
					// The D2 lamp is switched on once if test 26 or 45 is selected.
					if ((iTestID == 26) || (iTestID == 45)) {
						SwitchOnD2Lamp();
						break;
					}				
				}
				if(null != Automation.GetGlobalInformation("ActualInsertedCassette")){
						Automation.RemoveGlobalInformation("ActualInsertedCassette");
				}
				LCReplyData reply_CE = Instrument.SendCommand(CEModule, "STAT?");
				// An analysis left running is aborted so the later tests start from an idle
				// module.
				if (!reply_CE.Reply.Contains("NO_ANALYSIS"))
                    Instrument.SendCommand(CEModule, "ABRT");
				LCReplyData reply_Detector = Instrument.SendCommand(DetectorModule, "STAT?");
				if (!reply_Detector.Reply.Contains("NO_ANALYSIS"))
                    Instrument.SendCommand(DetectorModule, "ABRT");
				
				TestAutomation.Finish(TESTSTATUS.PASSED);
                break;
                default:
                break;
            }
        }

        /// <summary>
        /// Takes the first module of each required type and returns true once both are found; false
        /// if either is missing.
        /// </summary>
        private Boolean find_devices()
        {
			// initialize module variables before finding the modules
            CEModule = null;
            DetectorModule = null;            	
			
            foreach (LC1100Module currentModule in Instrument.Modules)
            {
				// if modeltype is defined in the instrument setup and this module type is not yet found
                if (currentModule.ModuleType == Values["RequiredCEModule"].VALUEVAL && 
                    CEModule == null)
				{
                    CEModule = currentModule;
					// Register the module in the automation object so it can easily be accessed from other classes
					Automation.AddGlobalInformation("CEModule", CEModule);
				}
                else if (currentModule.ModuleType == Values["RequiredDetectorModule"].VALUEVAL && 
                        DetectorModule == null)
				{
                    DetectorModule = currentModule;
					// Register the module in the automation object so it can easily be accessed from other classes
					Automation.AddGlobalInformation("DetectorModule", DetectorModule);
				}
                if (	(CEModule != null) &&
                        (DetectorModule != null)
                    )
                {
					return true;
				}
            }
            return false;
        }

		// enum to make the sequence JumpTo and repeat statements readable
        enum ProcedureSteps
        {
			step_FindDevices = 0,
			PrepareInstrument = 1
        }
    }
}
