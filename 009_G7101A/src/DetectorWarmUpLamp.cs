/*
 * Switches on the D2 lamp and then finishes the test once the detector's heat-up counter satisfies
 * the TimeToHeatD2 limit. Initialize turns the lamp on. WarmUpLamp opens the monitor channel and
 * starts monitoring the D_ON counter. After that, each actuals packet reaching the OnActual
 * handler is compared with the limit, under _LockFinishTest. Until the limit is reached, each
 * packet sets or updates the estimated remaining time and the test progress.
 */
using System;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Analysis;
using Math=System.Math;
using Agilent.LabDeviceToolkit.Windows.Forms;
using Agilent.LabDeviceToolkit.Xml;
using static Agilent.LabDeviceToolkit.Xml.TestProcedure;
using Agilent.LabDeviceToolkit;

namespace G7101A
{
	public class DetectorWarmUpLamp : G7101AFinalTestBaseClass
	{

		private enum ProcedureSteps
		{
			Initialize,
			WarmUpLamp,
		}
// *********************************************************************
// Constructor & spy events
// *********************************************************************
		int waitTime;
		/// <summary>
		/// -1 marks that no estimate has been made yet; the first packet below the limit replaces
		/// it, and Initialize resets it.
		/// </summary>
		Int32 maxTime = -1;
		public DetectorWarmUpLamp()
		{
			this.IsTest = true;
			this.TestAutomation.Finished 		+= new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
			this.Automation.Initializing 		+= new EventHandler(Automation_Initializing);
			this.OnActual += new EventHandler<ComponentDataEventArgs>(DetectorWarmUpLamp_OnActual);
		}
		private void DetectorWarmUpLamp_OnActual(object sender, ComponentDataEventArgs e)
		{
			// The running check is made inside the lock, so a packet cannot start evaluating after
			// another thread has already finished the test under the same lock.
			lock (_LockFinishTest)
			{
				if (!this.TestAutomation.IsRunning)
					return;
				LCActualsData actualsData = e.Data as LCActualsData;

				//D2 lamp heat up time measured by the detector
				Double time = actualsData.GetActualDoubleParam(@"ACT:CNT ""D_ON""", 2);
				// The test passes when the limit's CompareTo(time) is 0 or greater, not only when
				// it is strictly greater.
				if (!(Limits.GetLimitValue("TimeToHeatD2").CompareTo(time) < 0))
				{
					SetTestInformation(Resources.Strings.D2LampHeatedUp);
					this.AddNamedValue(Resources.Strings.ElapsedD2WarmupTime, this.ConvertDoubleToString(time), Resources.Strings.Seconds, true);
					this.TestAutomation.Finish(TESTSTATUS.PASSED);
				}
				else
				{
					// The first packet that has not passed fixes the total in minutes. The cast
					// applies before the integer division: with waitTime 600 and time 120, 480 /
					// 60 + 1 = 9.
					if (maxTime == -1)
					{
						maxTime = (Int32)(waitTime - time) / 60 + 1;
						TestXML.SET_APPROXIMATE_TIME(maxTime + " " + Resources.Strings.Minutes);
					}
					else
					{
						// Progress is the total minus the whole minutes still remaining. With the
						// total 9 and time 300, that is 9 - 300 / 60 = 4 of 9.
						TestResult.SET_PROGRESS(maxTime - (Int32)(waitTime - time) / 60, maxTime, 0);
					}
				}
			}
		}
		// *********************************************************************
		// Automation events
		// *********************************************************************
		void Automation_Initializing(object sender, EventArgs e)
		{
			this.Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
		}

		///////////////////////////////////////////////////////////////////////////
		protected override void Start()
		{	
		}
		/////////////////////////////////////////////////////////////////////////////
		void TestAutomation_Finished(object sender, TestFinishEventArgs e)
		{// release spy events
			// release resources
			CalculateAndSetTestProgress(true);
		}
		/////////////////////////////////////////////////////////////////////////////
		void Procedure_NextStep()
		{
			CalculateAndSetTestProgress(false);//<<<------(FALSE for execution; TRUE for finish)

			switch (this.Procedure.CurrentStepIndex)
			{
				case (int)ProcedureSteps.Initialize:
					{
						// waitTime comes from the same TimeToHeatD2 limit and is truncated to
						// whole units; it is the reference used by the minute estimates above.
						maxTime = -1;
                        waitTime = (int)Limits.GetLimitValue("TimeToHeatD2").LIMITVAL;
						if (SwitchOnD2Lamp())
						{
							SetTestInformation(Resources.Strings.D2LampSwitchedOnOK);
							Procedure.PerformNextStep();
						}
						else
						{
							AbortTest(Resources.Strings.FailedSwitchOnD2, TESTSTATUS.ABORTED);
						}
						break;
					}

				case (int)ProcedureSteps.WarmUpLamp:
					{
						// If the MO channel does not open, the test aborts, and no actuals packets
						// arrive to finish it.
						if (!this.Instrument.OpenChannel(DetectorModule, "MO"))
						{
							AbortTest(Resources.Strings.UnableOpenMonitorChannel, TESTSTATUS.ABORTED);
						}
						else
						{
							SetTestInformation(Resources.Strings.LampIsSwitchedOnWarmingUp);
                            // The monitor repeatedly queries the D_ON counter; the handler reads
                            // that value from the actuals as parameter 2 of the same key.
                            LCReplyData monitorStarted = this.Instrument.SendCommand(DetectorModule, @"moni:strt 5,""ACT:CNT? ""D_ON""""");
							// When monitoring is accepted, the step ends here, and the test
							// completes only through the OnActual handler.
							if (!monitorStarted.IsAcceptedCommand)
							{
								AbortTest(Resources.Strings.UnableStartMonitoring, TESTSTATUS.ABORTED);
							}
						}
                        break;
                    }
            }
		}
	}
}
