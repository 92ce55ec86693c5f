using System;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Automation;
using static Agilent.LabDeviceToolkit.Xml.TestProcedure;
using Agilent.LabDeviceToolkit.IO;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.Windows.Forms;
using Agilent.LabDeviceToolkit.Analysis;


namespace G7101A
{
	/// <summary>
	/// Final-test class that steps the tray to every vial position from 1 to 50, waiting for
	/// move-finished event 15510 each time.
	/// </summary>
	public class TrayVialPositioning : G7101AFinalTestBaseClass
	{
		#region Enums
		private enum ProcedureSteps
		{
			Initialize,
			EvaluateVialPositioning
		}
		#endregion

		#region Constructor & Spy Events
		public TrayVialPositioning()
		{
			this.IsTest = true;
			// it's a good idea to register to this event
			this.TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
			this.Automation.Initializing += new EventHandler(Automation_Initializing);

		}
		void Automation_Initializing(object sender, EventArgs e)
		{
			this.Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
		}
		#endregion

		protected override void Start()
		{
		}

		#region Automation Events
		void TestAutomation_Finished(object sender, TestFinishEventArgs e)
		{
			// release spy events
			CalculateAndSetTestProgress(true);
			// release resources
		}

		void Procedure_NextStep()
		{
			CalculateAndSetTestProgress(false);//<<<------(FALSE for execution; TRUE for finish)

			switch (this.Procedure.CurrentStepIndex)
			{
				case (int)ProcedureSteps.Initialize:
					// Moving to position 50 first means the first move in the sweep, to position
					// 1, covers the full travel. This move is allowed up to 30 s.
					if (CheckForTimeout(this.SendWaitEvent(this.CEModule, "tray:movevial 4,50", 30000, "15510")))
					{//after move is finished an event 15510 should be thrown, if it hurries there was a communication problem
						AbortTest(Resources.Strings.TimeoutMovingTray, TESTSTATUS.ABORTED);
					}
					else
						Procedure.PerformNextStep();
					break;

				case (int)ProcedureSteps.EvaluateVialPositioning:
					// Each move must finish within 3 s. A timeout aborts the test and ends the
					// step.
					for (Int32 i = 1; i <= 50; i++)
					{
						if (CheckForTimeout(this.SendWaitEvent(this.CEModule, "tray:movevial 4," + i.ToString(), 3000, "15510")))
						{//after move is finished an event 15510 should be thrown, if it hurries there was a communication problem
							AbortTest(Resources.Strings.TimeoutMovingTray, TESTSTATUS.ABORTED);
							return;
						}
					}
					SetTestInformation(Procedure.CurrentStep.STEPNAME + ": " + Resources.Strings.PositioningTrayPosFinished);
					this.TestAutomation.Finish(TESTSTATUS.PASSED);
					break;
			}
		}
		#endregion
	}
}
