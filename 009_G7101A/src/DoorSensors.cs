/*
 * Checks the top cover and tray door sensors by asking the operator to open and close each one in
 * turn while the CE module's readiness word is polled with act:nrdy?. Bit 20 of that word is
 * treated as the top cover and bit 9 as the tray door. Initialize first waits until both are
 * closed, then TestSafetySensors runs the open-then-close sequence for each. Meanwhile the OnEvent
 * handler closes the visible prompt whenever one of the listed sensor events arrives.
 */
using System;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Analysis;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit.Automation;
using System.Threading;
using static Agilent.LabDeviceToolkit.Xml.TestProcedure;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.Windows.Forms;

namespace G7101A
{							   
	public class DoorSensors : G7101AFinalTestBaseClass
	{
		///////////////////////////////////////////////////////////
		private enum ProcedureSteps
		{
			Initialize,
			step_TestSafetySensors
		}
		///////////////////////////////////////////////////////////
		public DoorSensors()
		{
			this.IsTest = true;
			// it's a good idea to register to this event
			this.TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
			this.Automation.Initializing += new EventHandler(Automation_Initializing);
			// The event handler and the prompt loops share only the currently visible message box,
			// which the handler can close.
			OnEvent	+= new EventHandler<ComponentDataEventArgs>( SafetyCheck_OnEvent );
		}
		/////////////////////////////////////////////////////////////////////////////
		void Automation_Initializing(object sender, EventArgs e)
		{
			this.Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
		}
		/////////////////////////////////////////////////////////////////////////////
		private void SafetyCheck_OnEvent(object sender, ComponentDataEventArgs e)
		{
			if(!this.TestAutomation.IsRunning)
				return;
			LCEventData ev = e.Data as LCEventData;
			// Only events of type ES, compared case-insensitively, with one of the six listed
			// codes close the prompt; other events are ignored.
			if (ev.EventType.ToUpper() == "ES" && (
					ev.Code == "15110" || 
					ev.Code == "15111" || 
					ev.Code == "15100" || 
					ev.Code == "15101" || 
					ev.Code == "15113" ||
					ev.Code == "15114"))
			{ 
				// Closing the prompt lets a loop re-read the readiness word without waiting for a
				// click.
				this.CloseCurrentVisibleMessageBox();
			}
		}
		///////////////////////////////////////////////////////////////////////////
		protected override void Start()
		{	
		}
		/////////////////////////////////////////////////////////////////////////////
		void TestAutomation_Finished(object sender, TestFinishEventArgs e)
		{// release spy events
			CalculateAndSetTestProgress(true);//<<<------(FALSE for execution; TRUE for finish)
			// release resources
		}
		/////////////////////////////////////////////////////////////////////////////
		void Procedure_NextStep()
		{
			CalculateAndSetTestProgress(false);//<<<------(FALSE for execution; TRUE for finish)

			switch (this.Procedure.CurrentStepIndex)
			{
				case (int)ProcedureSteps.Initialize:
					// The reply must be a decimal integer, because Int32.Parse throws on any other
					// text.
					LCReplyData reply = this.Instrument.SendCommand(this.CEModule, "act:nrdy?");
					Int32 readinessStatus = Int32.Parse(reply.Reply);

					// 0x01 << 20 is 1048576. A readiness word of 0x100200 has this bit and the
					// tray bit (512) both set.
					UInt32 doorBit = 0x01 << 20;//check Table 1793. Readiness bits
					// The door prompt appears only when the bit is already set, and it repeats
					// until the bit clears. Cancel aborts the test and leaves the loop.
					if ((readinessStatus & doorBit) > 0)
					{
						do
						{
							if (DialogResult.Cancel == this.ShowMessageBox(Resources.Strings.PleaseCloseTopCover, UIMessageDialog.Icons.Warning, UIMessageDialog.Buttons.RetryCancel))
							{
								this.AbortTest(Resources.Strings.AbortedByUserWhileDoorSensorTest, TESTSTATUS.ABORTED);
								break;
							}
							reply = this.Instrument.SendCommand(this.CEModule, "act:nrdy?");
							 readinessStatus = Int32.Parse(reply.Reply);
						}
						while ((readinessStatus & doorBit) > 0);
					}

					// The tray bit is read from a fresh query, so a change made during the door
					// prompts is seen.
					uint trayBit = 0x01 << 9;//check Table 1793. Readiness bits
					reply = this.Instrument.SendCommand(this.CEModule, "act:nrdy?");
					readinessStatus = Int32.Parse(reply.Reply);
					if ((readinessStatus & trayBit) > 0)
					{
						do
						{
							if (DialogResult.Cancel == this.ShowMessageBox(Resources.Strings.PleaseCloseTrayDoor, UIMessageDialog.Icons.Warning, UIMessageDialog.Buttons.RetryCancel))
							{
								this.AbortTest(Resources.Strings.AbortedByUserWhileDoorSensorTest, TESTSTATUS.ABORTED);
								break;
							}
							reply = this.Instrument.SendCommand(this.CEModule, "act:nrdy?");
							 readinessStatus = Int32.Parse(reply.Reply);
						}
						while ((readinessStatus & trayBit) > 0);
					}

					// The step advances after both loops have ended.
					Procedure.PerformNextStep();
					break;

				case (int)ProcedureSteps.step_TestSafetySensors:
					// The test passes only if the operator completes all four transitions; any
					// Cancel ends it as ABORTED.
					if (TestSafetySensors())
					{
						SetTestInformation(Resources.Strings.TopCoverAndTraySensorOK);
						TestAutomation.Finish(TESTSTATUS.PASSED);
					}
					else
						AbortTest(Resources.Strings.AbortedByUserWhileDoorSensorTest, TESTSTATUS.ABORTED);
					break;
			}
		}

		/// <summary>
		/// Each loop shows its prompt before polling, so the operator is asked at least once even
		/// when the sensor is already in the wanted state. Each loop then repeats until the bit
		/// matches.
		/// </summary>
		private Boolean TestSafetySensors()
		{
			LCReplyData reply;
			Int32 readinessStatus;

			UInt32 doorBit = 0x01 << 20;//check Table 1793. Readiness bits
			// The cover must first read open (bit 20 set), then closed (bit clear); the tray then
			// follows the same pattern on bit 9.
			do
			{
				if (DialogResult.Cancel == this.ShowMessageBox(Resources.Strings.PleaseOpenTopCover, UIMessageDialog.Icons.Warning, UIMessageDialog.Buttons.RetryCancel))
				{
					return false;
				}
				reply = this.Instrument.SendCommand(this.CEModule, "act:nrdy?");
				readinessStatus = Int32.Parse(reply.Reply);
			}
			while ((readinessStatus & doorBit) == 0);

			// The one-second pauses separate each transition from the next prompt and poll.
			Thread.Sleep(1000);
			do
			{
				if (DialogResult.Cancel == this.ShowMessageBox(Resources.Strings.PleaseCloseTopCover, UIMessageDialog.Icons.Warning, UIMessageDialog.Buttons.RetryCancel))
				{
					return false;
				}
				reply = this.Instrument.SendCommand(this.CEModule, "act:nrdy?");
				readinessStatus = Int32.Parse(reply.Reply);
			}
			while ((readinessStatus & doorBit) > 0);//doorbit
			Thread.Sleep(1000);

			// 0x01 << 9 is 512; it is tested against the same readiness word as the door bit.
			uint trayBit = 0x01 << 9;//check Table 1793. Readiness bits
			do
			{
				if (DialogResult.Cancel == this.ShowMessageBox(Resources.Strings.PleaseOpenTrayDoor, UIMessageDialog.Icons.Warning, UIMessageDialog.Buttons.RetryCancel))
				{
					return false;
				}
				reply = this.Instrument.SendCommand(this.CEModule, "act:nrdy?");
				readinessStatus = Int32.Parse(reply.Reply);
			}
			while ((readinessStatus & trayBit) == 0);
			Thread.Sleep(1000);

			do
			{
				if (DialogResult.Cancel == this.ShowMessageBox(Resources.Strings.PleaseCloseTrayDoor, UIMessageDialog.Icons.Warning, UIMessageDialog.Buttons.RetryCancel))
				{
					return false;
				}
				reply = this.Instrument.SendCommand(this.CEModule, "act:nrdy?");
				readinessStatus = Int32.Parse(reply.Reply);
			}
			while ((readinessStatus & trayBit) > 0);
			// Reaching this point means the last poll showed the tray bit clear after it had been
			// seen set.
			return true;
		}
	}
}
