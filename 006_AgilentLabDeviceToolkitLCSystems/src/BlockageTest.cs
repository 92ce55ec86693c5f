/*
 * Runs a pressure-based blockage test on an LC system made of the pump under test and a G4226A
 * module. The pump is first held at a set pressure until readings settle, its flow is averaged,
 * and the pump is switched to that flow. A command list loaded on the G4226A module then marks
 * four windows in which pump pressure is plotted. PressureTest_OnEvent turns module events into
 * mTestPhase changes, and PressureTest_OnSignalData scales incoming samples and acts on them
 * according to mTestPhase; the public step methods block on mWaitForCondition until a handler sets
 * it. CheckTestConditions has to precede RunConstPressure, which has to precede RunConstFlow, and
 * CheckALS has to precede any method that commands mALS.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Resources;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.IO.AgilentLC;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.LC.Data;
using Agilent.LabDeviceToolkit.Analysis;

namespace Agilent.LabDeviceToolkit.LC.Systems
{
	/// <summary>
	/// Executes a blockage test procedure
	/// </summary>
	public class BlockageTest : SystemCommon
	{
		private enum LeakTypes
		{
			Mainpass,
			Bypass,
			Blocked
		};

		/// <summary>
		/// Current step of the test, read by the signal handler to decide what to do with each
		/// sample block and changed by the step methods and by G4226A events.
		/// </summary>
		enum TestPhase
		{
			NotStarted,
			WaitForPressureCalmConstPressure,
			GatherFlowValue,
			WaitForPressureCalmConstFlow,
			WaitForTriggerEvent,
			LeakageTestSlice15SecNormal,
			LeakageTestSlice15SecBlockedWaste,
			LeakageTestSlice30SecBlockedWaste,
			LeakageTestSlice60SecBlockedWaste,
			Ended
		};

		/// <summary>
		/// Keys of mPressureSlices; each value is one plotted curve filled while the matching
		/// LeakageTestSlice phase is active.
		/// </summary>
		enum PressureSlice
		{
			Slice15SecNormal,
			Slice15SecBlockedWaste,
			Slice30SecBlockedWaste,
			Slice60SecBlockedWaste
		};

		/// <summary>
		/// Puts this assembly's Strings manager at index 0, ahead of the managers returned by the
		/// base class.
		/// </summary>
		protected override Collection<ResourceManager> ResourceStringManagers
		{
			get
			{
				Collection<ResourceManager> managers = base.ResourceStringManagers;
				managers.Insert(0, Strings.ResourceManager);
				return managers;
			}
		}

		/// <summary>
		/// Shared between the handlers and the blocking step methods: set on event code 150 or when
		/// flow acquisition ends, and reset by each step method before it waits.
		/// </summary>
		private ManualResetEvent mWaitForCondition;
	
		//ui relevant variables
		private PressureTestDialog mDialog = null;

		/// <summary>
		/// Set from the dialog in CheckTestConditions; used as the keep-pressure target and, plus
		/// 50, as the high pressure limit.
		/// </summary>
		private double mMaxPressure;
		/// <summary>
		/// Milliseconds the pressure must stay within mMaxPressureDeviation before it counts as
		/// settled.
		/// </summary>
		private double mMinTimeForConstPressure;
		private double mMaxPressureDeviation;
		/// <summary>
		/// Flow acquisition length in milliseconds, converted from the dialog's test time.
		/// </summary>
		private double mMeasurementTime;
		private double mNeededFlow;
		/// <summary>
		/// Scaled flow samples collected during GatherFlowValue; their mean becomes the constant
		/// flow in RunConstFlow.
		/// </summary>
		private List<double> mFlowValues;
		/// <summary>
		/// All scaled pressure samples since RunConstPressure began, checked as a whole on each new
		/// block.
		/// </summary>
		private List<double> mPressureValues;
		private Dictionary<PressureSlice, SIGNAL> mPressureSlices;
		private SIGNALCOLLECTION mPressureSlicePlots;

		//Internals
		private TestPhase mTestPhase;
		private LC1100Module mPump;
		private LC1100Module mALS;
		private RestoreModule mRestoreModulePump;
		private RestoreModule mRestoreModuleALS;

		//global cosylist statements ALS
		private string mALSCosyListPurge = "COSY:RSET;COSY:NEW 6;COSY:ISEQ 6,'vlve 3,140,4'; COSY:EVNT 6,5000;";
		/// <summary>
		/// Command list 7 for the G4226A module; each COSY:EVNT number from 5000 to 5015 comes back
		/// as a code 300 event whose parameter PressureTest_OnEvent maps onto mTestPhase, and each
		/// COSY:SYNC number matches a COSY:SND sent by one of the RunALSCosyList methods.
		/// </summary>
		private string[] mALSCosyListRunTest = {
												   "COSY:NEW 7",
												   "COSY:EVNT 7,5000",
												   "COSY:SYNC 7,5000",
												   "COSY:WAIT 7,0.08",
												   "COSY:iseq 7,'VLVE 2,0,3'",
												   "COSY:ISEQ 7,'NDLE 0,0,4'",
												   "COSY:ISEQ 7,'NDLE 1,0,3'",
												   "COSY:WAIT 7,0.08",
												   "COSY:EVNT 7,5001",
												   "COSY:WAIT 7,0.09",
												   "COSY:EVNT 7,5002",
												   "COSY:WAIT 7,0.08",
												   "COSY:ISEQ 7,'VLVE 0,0,3'",
												   "COSY:WAIT 7,0.08",
												   "COSY:EVNT 7,5003",
												   "COSY:SYNC 7,5003",
												   "COSY:EVNT 7,5004",
												   "COSY:WAIT 7,0.08",
												   "COSY:iseq 7,'VLVE 2,0,3'",
												   "COSY:WAIT 7,0.08",
												   "COSY:EVNT 7,5005",
												   "COSY:WAIT 7,0.09",
												   "COSY:EVNT 7,5006",
												   "COSY:WAIT 7,0.08",
												   "COSY:ISEQ 7,'VLVE 0,0,3'",
												   "COSY:WAIT 7,0.08",
												   "COSY:EVNT 7,5007",
												   "COSY:SYNC 7,5007",
												   "COSY:EVNT 7,5008",
												   "COSY:WAIT 7,0.08",
												   "COSY:iseq 7,'VLVE 2,0,3'",
												   "COSY:WAIT 7,0.08",
												   "COSY:EVNT 7,5009",
												   "COSY:WAIT 7,0.34",
												   "COSY:EVNT 7,5010",
												   "COSY:WAIT 7,0.08",
												   "COSY:ISEQ 7,'VLVE 0,0,3'",
												   "COSY:WAIT 7,0.08",
												   "COSY:EVNT 7,5011",
												   "COSY:SYNC 7,5011",
												   "COSY:EVNT 7,5012",
												   "COSY:WAIT 7,0.08",
												   "COSY:iseq 7,'VLVE 2,0,3'",
												   "COSY:WAIT 7,0.08",
												   "COSY:EVNT 7,5013",
												   "COSY:WAIT 7,0.84",
												   "COSY:EVNT 7,5014",
												   "COSY:WAIT 7,0.08",
												   "COSY:ISEQ 7,'VLVE 0,0,3'",
												   "COSY:WAIT 7,0.08",
												   "COSY:EVNT 7,5015"
											   };

		/// <summary>
		/// Calls the constructor of TestProcedure and sets all member variables.
		/// </summary>
		public BlockageTest()
		{
			mWaitForCondition = new ManualResetEvent(false);
			mTestPhase = TestPhase.NotStarted;

			// These subscriptions live as long as the object; OnSignalData is only attached later,
			// in CheckTestConditions.
			TestAutomation.Finished += new EventHandler<TestFinishEventArgs>( TestAutomation_Finished );
			TestAutomation.Finishing += new EventHandler<TestFinishEventArgs>( TestAutomation_FinishingLeaktest );
			TestAutomation.Started += new EventHandler<TestStartEventArgs>(TestAutomation_Started);

			OnEvent += new System.EventHandler<Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs>(PressureTest_OnEvent);
		}

		/// <summary>
		/// At the start of the test prepare the result values and the pressure slice plots
		/// </summary>
		private void TestAutomation_Started(object sender, TestStartEventArgs e)
		{
			mNeededFlow = 0;
			// mPressureSlices and the plot collection are rebuilt on every start, so samples from
			// an earlier run are not carried over.
			ShowResultValuesInDummyTest();

			//prepare plotting
			mPressureSlices = new Dictionary<PressureSlice, SIGNAL>();
			// One collection holds all four slice curves so they can be compared on a single plot.
			mPressureSlicePlots = TestResult.SIGNALCOLLECTIONS.Add("Pressure slices", DISPLAYLEVEL.sUser, "Counts", "Pressure");
			mPressureSlices.Add(PressureSlice.Slice15SecNormal, mPressureSlicePlots.AddSignal("15 sec w/o block", System.Drawing.Color.Blue));
			mPressureSlices.Add(PressureSlice.Slice15SecBlockedWaste, mPressureSlicePlots.AddSignal("15 sec with block", System.Drawing.Color.Red));
			mPressureSlices.Add(PressureSlice.Slice30SecBlockedWaste, mPressureSlicePlots.AddSignal("30 sec with block", System.Drawing.Color.Green));
			mPressureSlices.Add(PressureSlice.Slice60SecBlockedWaste, mPressureSlicePlots.AddSignal("60 sec with block", System.Drawing.Color.HotPink));
		}

		private void TestAutomation_FinishingLeaktest(object sender, TestFinishEventArgs e)
		{
		}

		/// <summary>
		/// At the end of the test turn off longterm events
		/// </summary>
		private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
		{
			//goto idle flow
			SystemCommon.InstrumentCommand(this, mPump, "BKPR:STOP;BLCK 0;PUMP 2;FLOW 0");

			// Detaching here stops sample processing after the test; CheckTestConditions attaches
			// the handler again for the next run.
			OnSignalData -= new EventHandler<ComponentDataEventArgs>(PressureTest_OnSignalData);
		}

		#region Eventhandler

		void PressureTest_OnEvent(object sender, ComponentDataEventArgs e)
		{
			LCEventData eventData = e.Data as LCEventData;

			// Event code 150 from any module releases whichever step method is currently waiting.
			if (150 == eventData.CodeNumber)
			{
				mWaitForCondition.Set();
			}

			// Only events from the G4226A module drive the slice phases.
			if (eventData.ModuleType == "G4226A")
			{
				switch (eventData.CodeNumber)
				{
					case 300:
						// The parameter is the number given in a COSY:EVNT entry of
						// mALSCosyListRunTest. The second EVNT after each trigger opens a slice
						// (5002, 5006, 5010, 5014), and the one that follows closes it by
						// returning to WaitForTriggerEvent (5003, 5007, 5011, 5015). The other
						// numbers cause no change.
						switch (eventData.ParamNumber)
						{
							case 5000:
								break;
							case 5001:
								break;
							case 5002:
								mTestPhase = TestPhase.LeakageTestSlice15SecNormal;
								break;
							case 5003:
								mTestPhase = TestPhase.WaitForTriggerEvent;
								break;
							case 5004:
								break;
							case 5005:
								break;
							case 5006:
								mTestPhase = TestPhase.LeakageTestSlice15SecBlockedWaste;
								break;
							case 5007:
								mTestPhase = TestPhase.WaitForTriggerEvent;
								break;
							case 5008:
								break;
							case 5009:
								break;
							case 5010:
								mTestPhase = TestPhase.LeakageTestSlice30SecBlockedWaste;
								break;
							case 5011:
								mTestPhase = TestPhase.WaitForTriggerEvent;
								break;
							case 5012:
								break;
							case 5013:
								break;
							case 5014:
								mTestPhase = TestPhase.LeakageTestSlice60SecBlockedWaste;
								break;
							case 5015:
								mTestPhase = TestPhase.WaitForTriggerEvent;
								break;
							default:
								break;
						}
						break;
					default:
						break;
				}
			}
		}

		private void PressureTest_OnSignalData(object sender, ComponentDataEventArgs e)
		{
			// Samples are dropped before the test starts and after flow acquisition ends, until
			// RunALSTestList moves the phase on.
			if (TestPhase.NotStarted == mTestPhase || TestPhase.Ended == mTestPhase)
				return;

			LCSignalData signalData = e.Data as LCSignalData;
			double factor;
			double[] sigData;

			//Get Pressure
			switch (signalData.SignalID)
			{
				// Raw pressure counts are multiplied by 0.005, so a raw 20000 becomes 100.
				case 2: //pump ch B pressure
					factor = 0.005;
					sigData = ScaleData(signalData.DataPoints.ToArray(),factor);

					switch (mTestPhase)
					{
						case TestPhase.WaitForPressureCalmConstPressure:
							mPressureValues.AddRange(sigData);
							// Number of samples that must cover the minimum constant time: for
							// example, 30000 ms divided by a 500 ms sample interval gives a window
							// of 60 samples.
							int interval = (int)(mMinTimeForConstPressure / signalData.Interval);

							// When the check passes, the next flow block starts acquisition;
							// mWaitForCondition is not set here, so RunConstPressure keeps waiting
							// through the flow phase.
							if (CheckPressure(mPressureValues.ToArray(), interval, mMaxPressure, mMaxPressureDeviation))
							{
								mTestPhase = TestPhase.GatherFlowValue;
								EPTrace.Info("Pressure is now constant enough for test");
							}
							break;
						case TestPhase.LeakageTestSlice15SecNormal:
							// Each slice phase appends the block to its own curve, so samples
							// arriving while the phase is WaitForTriggerEvent appear on no curve.
							mPressureSlices[PressureSlice.Slice15SecNormal].AddDataPointsY(sigData);
							break;
						case TestPhase.LeakageTestSlice15SecBlockedWaste:
							mPressureSlices[PressureSlice.Slice15SecBlockedWaste].AddDataPointsY(sigData);
							break;
						case TestPhase.LeakageTestSlice30SecBlockedWaste:
							mPressureSlices[PressureSlice.Slice30SecBlockedWaste].AddDataPointsY(sigData);
							break;
						case TestPhase.LeakageTestSlice60SecBlockedWaste:
							mPressureSlices[PressureSlice.Slice60SecBlockedWaste].AddDataPointsY(sigData);
							break;
						default:
							break;
					}
					break;
				case 4: //flow
					// Raw flow values are multiplied by 0.000001.
					factor = 0.000001;
					sigData = ScaleData(signalData.DataPoints.ToArray(), factor);

					if (TestPhase.GatherFlowValue == mTestPhase)
					{
						// The count is checked before adding. With 60000 ms and a 500 ms interval,
						// blocks are added until more than 120 values are held, and the block that
						// arrives after that ends acquisition without being stored.
						if (mFlowValues.Count > (int)(mMeasurementTime / signalData.Interval))
						{
							mTestPhase = TestPhase.Ended;
							// This releases RunConstPressure, whose wait spans both the settling
							// and the flow-gathering phases.
							mWaitForCondition.Set();
							EPTrace.Info("Ended const flow value acquisition");
						}
						else
						{
							mFlowValues.AddRange(sigData);
						}
					}
					break;
			}
		}

		#endregion

		private delegate PressureTestUIReturn ShowTestConditionDialogCall(PressureTestUIInput inputVal);
		private PressureTestUIReturn ShowTestConditionDialog(PressureTestUIInput inputVal)
		{
			EPTrace.Method();

			// When called off the UI thread, the call is re-run on the thread that owns
			// MethodInvoker and its result is passed back.
			if (MethodInvoker.InvokeRequired)
			{
				ShowTestConditionDialogCall del = new ShowTestConditionDialogCall(ShowTestConditionDialog);
				return (PressureTestUIReturn) MethodInvoker.Invoke(del, new object[] { inputVal });
			}
			else
			{
				// The dialog is created once and then reused, so later calls show it with the
				// first call's input values.
				if (null == mDialog)
					mDialog = new PressureTestDialog(inputVal);

				try
				{
					mDialog.DialogResult = mDialog.ShowDialog();
					
					//Acceptance Test; to avoid test abort
					if (DialogResult.Cancel == mDialog.DialogResult)
					{
						TestAutomation.Abort(TESTSTATUS.ABORTED);
					}
				}
				catch
				{
					// Any failure while showing the dialog aborts the test. GetDialogResults is
					// still called afterwards, so callers receive whatever the dialog holds.
					TestAutomation.Abort(TESTSTATUS.ABORTED);
				}

				return mDialog.GetDialogResults();
			}
		} 

		private void ShowResultValuesInDummyTest()
		{
			//results which should be shown in the result table in dummy test mode
			if (PluginData.TestValues.ContainsKey("DummyTest"))
			{
				foreach (DataResultValue item in PluginData.ResultValues.Values)
				{
					string tempStr = item.ValueStr;
					item.ValueStr = tempStr;
					item.IsValid = true;
					item.TestXmlItem.SHOWTOUSER = true;
					item.TestXmlItem.SET_ISVALID = true;
				}
			}
		}

		public void CheckModules()
		{
			CheckPump();
			CheckALS();
		}

		public void CheckPump()
		{
			mPump = ModuleUnderTest;

			// The pump's "Ready" state machine must exist; if it reports code 109 nothing is sent,
			// and otherwise "PUMP 1" is sent, waiting up to 10000 ms for event 2104.
			LCEventData eventData = Instrument.LookupStateMachine(mPump, "Ready");
			if (null == eventData)
			{
				ErrorAction(this, TESTSTATUS.FAILED, "Pump \"ready\" statemachine not available");
			}
			else
			{
				if (109 != eventData.CodeNumber) //Pump is not in idle mode
				{
					EPTrace.InstrumentCommand("PUMP 1");
					Instrument.SendAndWaitForEvent(mPump,	"PUMP 1", 10000, false,new string[] { "2104" });
				}

				// Created after the pump has been brought to the expected state.
				mRestoreModulePump = new RestoreModule(this, mPump);
			}
		}

		public void CheckALS()
		{
			// The same module type that PressureTest_OnEvent filters on, so events from this
			// module drive the slice phases.
			mALS = SystemCommon.FindModule(Instrument, "G4226A");
			if (null == mALS) ErrorAction(this, TESTSTATUS.FAILED, "No valid ALS found");

			LCEventData eventData = Instrument.LookupStateMachine(mALS, "Ready");
			if (null == eventData)
			{
				ErrorAction(this, TESTSTATUS.FAILED, "ALS \"ready\" statemachine not available");
			}
			else if (109 != eventData.CodeNumber) //ALS is not ready
			{
				ErrorAction(this, TESTSTATUS.FAILED, "ALS not ready for start");
			}
			else
			{
				// Loads the purge list 6 before list 7 is sent; a failure reports "CosyList
				// invalid (ALS)".
				SystemCommon.InstrumentCommand(this, mALS, mALSCosyListPurge, "CosyList invalid (ALS)");

				mRestoreModuleALS = new RestoreModule(this, mALS);
				// Command list 7 is sent through the restore helper for the ALS rather than
				// directly.
				mRestoreModuleALS.SendMultilineInstructionSet(mALSCosyListRunTest);
			}
		}

		public void PurgeALS()
		{
			// Despite its name, this sends "FLOW 1" to the pump, not to the ALS.
			SystemCommon.InstrumentCommand(this, mPump, "FLOW 1", "Flow error");
		}

		public void RunALSPurgeCosyList()
		{
			SystemCommon.InstrumentCommand(this, mALS, "COSY:RSET", "Could not reset cosylist on ALS");
			// Starts list 6, defined by mALSCosyListPurge in CheckALS.
			SystemCommon.InstrumentCommand(this, mALS, "STRS 6", "Could not start cosylist on ALS");
		}

		public void RunALSCosyList60SecBlocked()
		{
			// 5011 matches the COSY:SYNC 7,5011 entry that precedes the 60 sec slice events (5012
			// to 5015).
			SystemCommon.InstrumentCommand(this, mALS, "COSY:SND 5011", "Could not trigger cosylist on ALS");
		}

		public void RunALSCosyList30SecBlocked()
		{
			// 5007 matches the COSY:SYNC 7,5007 entry that precedes the 30 sec slice events (5008
			// to 5011).
			SystemCommon.InstrumentCommand(this, mALS, "COSY:SND 5007", "Could not trigger cosylist on ALS");
		}

		public void RunALSCosyList15SecBlocked()
		{
			// 5003 matches the COSY:SYNC 7,5003 entry that precedes the second 15 sec slice events
			// (5004 to 5007).
			SystemCommon.InstrumentCommand(this, mALS, "COSY:SND 5003", "Could not trigger cosylist on ALS");
		}

		public void RunALSCosyList15SecStandard()
		{
			// 5000 matches the first COSY:SYNC 7,5000 entry, ahead of the normal 15 sec slice
			// events (5001 to 5003).
			SystemCommon.InstrumentCommand(this, mALS, "COSY:SND 5000", "Could not trigger cosylist on ALS");
		}

		public void RunALSTestList()
		{
			//reset CosyList
			SystemCommon.InstrumentCommand(this, mALS, "COSY:RSET", "Could not reset cosylist on ALS");
			//start CosyList
			SystemCommon.InstrumentCommand(this, mALS, "STRS 7", "Could not start cosylist on ALS");
			// This takes the phase out of Ended, so the signal handler processes pressure samples
			// again and fills the slices when the G4226A events arrive.
			mTestPhase = TestPhase.WaitForTriggerEvent;
		}

		public void CheckTestConditions()
		{
			mPump = ModuleUnderTest;

			// The dialog's defaults are the currently stored result values.
			PressureTestUIInput inputdata = new PressureTestUIInput(
				PluginData.ResultValues["MaxSystemPressure"].Value, 
				PluginData.ResultValues["MeasurementTime"].Value,
				PluginData.ResultValues["MaxPressureDeviation"].Value);

			PressureTestUIReturn retVal = ShowTestConditionDialog(inputdata);
			
			if (retVal.result == DialogResult.OK)
			{
				// Accepted values are written to the result values as well as to the fields, so
				// they show up in the results and become the next run's defaults.
				mMaxPressure = PluginData.ResultValues["MaxSystemPressure"].Value = retVal.PressureValue;
				mMaxPressureDeviation = PluginData.ResultValues["MaxPressureDeviation"].Value = retVal.PressureDeviation;
				PluginData.ResultValues["MeasurementTime"].Value = retVal.TestTime;
				// Seconds to milliseconds, so a 30 s test time becomes 30000, the same unit as
				// signalData.Interval in the sample-count checks.
				mMeasurementTime = retVal.TestTime * 1000; //ms
				mMinTimeForConstPressure = PluginData.ResultValues["MinTimeForConstPressure"].Value * 1000; //ms
			}
			else return; 

			// Reached only on OK; after Cancel the signal handler is not attached, and any waiting
			// step sees no sample-driven progress.
			OnSignalData += new EventHandler<ComponentDataEventArgs>(PressureTest_OnSignalData);
		}

		public void ReleasePressure()
		{
			//release pressure
			SystemCommon.InstrumentCommand(this, mPump, "BKPR:STOP;FLOW 0;BLCK 0");
		}

		public void RunConstPressure()
		{
			//reset local result containers
			mFlowValues = new List<double>();
			// Fresh lists for every run; RunConstFlow relies on them existing.
			mPressureValues = new List<double>();

			//flow ramp after release (default 10)
			SystemCommon.InstrumentCommand(this, mPump, "FRUP 10", "Flow ramp not set");
			//watchdog for highpressurelimit using maxpressure + 50bar
			SystemCommon.InstrumentCommand(this, mPump, "HIPR " + Convert.ToString(mMaxPressure + 50, System.Globalization.CultureInfo.InvariantCulture), "High pressure limit not set");
			//set bcmp
			SystemCommon.InstrumentCommand(this, mPump, "BCMP 0", "Column composition not set");
			//set purge composition
			SystemCommon.InstrumentCommand(this, mPump, "PCMP 0", "Purge composition not set");
			//set purgeflow
			SystemCommon.InstrumentCommand(this, mPump, "PFLW 0", "Purge flow not set");
			//start keep pressure mode
			SystemCommon.InstrumentCommand(this, mPump, "BKPR:STRT " + mMaxPressure.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",5,600", "Could not start keep pressure mode");

			// Resetting before the phase change ensures that a set left over from earlier does not
			// satisfy the wait, and that a set caused by the new phase is not lost.
			mWaitForCondition.Reset();
			mTestPhase = TestPhase.WaitForPressureCalmConstPressure;
			// Waits at most 300000 ms (5 min) for settling plus flow acquisition, or for event
			// 150; on timeout the test fails.
			if (!mWaitForCondition.WaitOne(300000, false))
			{
				TestAutomation.Abort(TESTSTATUS.FAILED);
			}
		}

		public void RunConstFlow()
		{
			mPressureValues.Clear();

			// The mean of the gathered flow values, for example 0.4567, is sent below as "FLOW
			// 0.457". An empty list here would mean RunConstPressure never reached acquisition.
			mNeededFlow = PluginData.ResultValues["ResultingFlowValue"].Value = Analysis.Math.Mean(mFlowValues.ToArray());

			//release keepPressureMode
			SystemCommon.InstrumentCommand(this, mPump, "FLOW " + mNeededFlow.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture), "Could not set flow");
			// The fixed flow is set before keep-pressure mode is stopped.
			SystemCommon.InstrumentCommand(this, mPump, "BKPR:STOP", "Could not stop keep pressure mode");

			//Turn keepPressureMode off and Flow Value with pressure value constant for a given time in ms;
			mWaitForCondition.Reset();
			mTestPhase = TestPhase.WaitForPressureCalmConstFlow;
			// The wait result is ignored, so this returns after 10000 ms or on event 150,
			// whichever comes first.
			mWaitForCondition.WaitOne(10000, false);
		}

		public void WaitForEndOfTest()
		{
			//wait for a given time for pressure = const; if not reset test
			mWaitForCondition.Reset();
			// Fails the test if nothing sets mWaitForCondition within 300000 ms.
			if (!mWaitForCondition.WaitOne(300000, false))
			{
				TestAutomation.Abort(TESTSTATUS.FAILED);
			}
		}

		public void EvaluateData()
		{
			// Only the flow branch of PressureTest_OnSignalData sets mTestPhase to Ended.
			if (TestPhase.Ended == mTestPhase)
			{
				foreach (PressureSlice item in mPressureSlices.Keys)
				{
				}
			}
		}
	}
}
