/*
 * Runs a pump pressure test on an HPLC system: the pump holds a target pressure, flow samples are
 * collected once pressure is steady, and for an autosampler the mean flows in three valve states
 * are combined into leak values. The public methods are steps called in sequence by the test
 * automation. CheckModules and CheckTestConditions set up modules and limits and subscribe to
 * signal data. RunPressureTest and WaitForEndOfTest block on a shared ManualResetEvent. The signal
 * and event handlers set that event as they advance mTestPhase, and the Evaluate methods turn the
 * collected samples into results.
 */
using System;
using System.Collections.Generic;

using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Analysis;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.LC;
using Agilent.LabDeviceToolkit.LC.Data;
using Agilent.LabDeviceToolkit.LC.GenericTestMethods;
using Agilent.LabDeviceToolkit.Windows.Forms;
using Agilent.LabDeviceToolkit.Xml;

using System.Collections.ObjectModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit.LC.LocalizedStrings;

namespace Agilent.LabDeviceToolkit.LC.Systems {
    /// <summary>
    /// PressureTest-Class for the HPLC
    /// 
    /// Use this class as an example for writing new Systems-Classes. 
    /// 
    /// </summary>
    public class PressureTest : SystemCommon {

        /// <summary>
        /// Created on the first ShowTestConditionDialog call and reused afterwards, so later calls
        /// keep the input values of that first call.
        /// </summary>
        private PressureTestDialog mDialog = null;

        /// <summary>
        /// Step methods Reset this before they WaitOne. It is set by the event handler on code 150
        /// and by the signal handler when pressure is steady or flow acquisition ends.
        /// </summary>
        private System.Threading.ManualResetEvent mWaitForCondition;

        private double mMaxPressure;

        /// <summary>
        /// Held as the result value times 1000 and divided by the signal interval to get a sample
        /// count for the steadiness check.
        /// </summary>
        private double mMinTimeForConstPressure;

        private double mMaxPressureDeviation;

        /// <summary>
        /// Held as the result value times 1000 and divided by the signal interval to get the number
        /// of flow samples to collect.
        /// </summary>
        private double mMeasurementTime;

        /// <summary>
        /// Recreated by each RunPressureTest. It receives samples only during FlowAcquisition.
        /// </summary>
        private List<double> mFlowValues;

        /// <summary>
        /// Recreated by each RunPressureTest. Pressure samples are appended in both active phases,
        /// so the steadiness check always sees the whole history of the run.
        /// </summary>
        private List<double> mPressureValues;

        /// <summary>
        /// Signal data is ignored in NotStarted and Ended. PressureCheck moves to FlowAcquisition,
        /// which moves to Ended, both inside the signal handler.
        /// </summary>
        private enum TestPhase {
            NotStarted,
            PressureCheck,
            FlowAcquisition,
            Ended
        }

        private TestPhase mTestPhase;

        /// <summary>
        /// Lets ShowTestConditionDialog re-invoke itself on the UI control's thread.
        /// </summary>
        private delegate PressureTestUIReturn ShowTestConditionDialogCall(PressureTestUIInput inputVal);

        /// <summary>
        /// The names double as the keys passed as extension to EvaluateALSPressureTestStep.
        /// EvaluateDataALSAtTestEnd needs a mean for every one of them.
        /// </summary>
        private enum LeakTypes {
            Mainpass,
            Bypass,
            Blocked
        }

        /// <summary>
        /// Autosampler command list 6, loaded by CheckALS and started by RunALSPurgeCosyList with
        /// "STRS 6".
        /// </summary>
        private string[] mALSCosyListPurge = new string[] {
                "COSY:RSET" ,
                "COSY:NEW 6",
                "COSY:ISEQ 6,'vlve 3,140,4'",
                "COSY:EVNT 6,5000"};

        /// <summary>
        /// Autosampler command list 7, started by RunALSTestCosyList with "STRS 7". Each SYNC
        /// number is released by a step that sends COSY:SND with it: 5000 by ALSSwitchBypass, 5001
        /// by ALSSwitchMainPass, 5002 by PrepareSamplerBlockPosition, 5003 and 5004 by
        /// WaitForEndOfBLON, and 5005 by ShowDialogRemoveBlockedSeat.
        /// </summary>
        private string[] mALSCosyListRunTest = new string[] {
                "COSY:RSET" ,
                "COSY:NEW 7",
                "COSY:SYNC 7,5000",
                "COSY:ISEQ 7,'NDLE 1,0,3'",
                "COSY:ISEQ 7,'VLVE 2,0,3'",
                "COSY:EVNT 7,5001",
                "COSY:SYNC 7,5001",
                "COSY:ISEQ 7,'VLVE 0,0,3'",
                "COSY:EVNT 7,5002",
                "COSY:SYNC 7,5002",    
                "COSY:ISEQ 7,'NDLE 0,0,0'",   
                "COSY:EVNT 7,5003",
                "COSY:SYNC 7,5003",
                "COSY:ISEQ 7,'BLON'",
                "COSY:ISEQ 7,'VLVE 0,0,0'",
                "COSY:EVNT 7,5004",
                "COSY:SYNC 7,5004",
                "COSY:ISEQ 7,'NDLE 0,0,0'",
                "COSY:EVNT 7,5005",
                "COSY:SYNC 7,5005",
                "COSY:ISEQ 7,'BLOF'"};


        /// <summary>
        /// Taken from ModuleUnderTest by CheckPump and CheckTestConditions. ReleasePressure and
        /// RunPressureTest use it, so one of those must run first.
        /// </summary>
        private LC1100Module mPump;

        private LC1100Module mALS;

        private LC1100Module mValve;

        /// <summary>
        /// Mean flow per valve state, keyed by the extension string. It is cleared in
        /// CheckTestConditions, so each state can be added once per run.
        /// </summary>
        private Dictionary<string, double> mMeanFlowValues;

        protected override Collection<ResourceManager> ResourceStringManagers {
            get {
                Collection<ResourceManager> resManagers = base.ResourceStringManagers;
                // Inserting at index 0 places this test's own strings ahead of the managers
                // supplied by the base class.
                resManagers.Insert(0, Strings.ResourceManager);
                return resManagers;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PressureTest() {
            // Starts unsignalled. The signal-data subscription is not made here; it is added in
            // CheckTestConditions and removed when the test finishes.
            mWaitForCondition = new System.Threading.ManualResetEvent(false);
            mTestPhase = TestPhase.NotStarted;
            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            TestAutomation.Started += new EventHandler<TestStartEventArgs>(TestAutomation_Started);
            OnEvent += new EventHandler<ComponentDataEventArgs>(PressureTest_OnEvent);
            mMeanFlowValues = new Dictionary<string, double>();
        }

        private void TestAutomation_Started(object sender, TestStartEventArgs e) {
            ShowResultValuesInDummyTest();
        }

        /// <summary>
        /// Unless the run is a dummy test, pressure is released and the signal handler detached on
        /// every finish, aborted runs included.
        /// </summary>
        private void TestAutomation_Finished(object sender, TestFinishEventArgs e) {

            if (PluginData != null && PluginData.TestValues != null) {
                if (!PluginData.TestValues.ContainsKey("DummyTest")) {
                    ReleasePressure();
                    OnSignalData -= new EventHandler<ComponentDataEventArgs>(PressureTest_OnSignalData);
                }
            }
        }

        private void PressureTest_OnEvent(object sender, ComponentDataEventArgs e) {
            LCEventData eventData = (e.Data as LCEventData);
            // event ready for pressure test
            if (eventData.CodeNumber == 150) {
                mWaitForCondition.Set();
            }
            // handle events of ALS 
            if (eventData.ModuleType == "G4226A") {
                switch (eventData.CodeNumber) {
                    case 300:
                        switch (eventData.ParamNumber) { 
                            case 4000:
                                break;
                            // Cosylist vlve 3,140,4 finished ALS
                            case 5000:
                                break;
                            // Cosylist vlve 2,0,3 finished ALS
                            case 5001:
                                break;
                            // Cosylist vlve 0,0,3 finished ALS
                            case 5002:
                                break;
                            case 5003:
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

        private void PressureTest_OnSignalData(object sender, ComponentDataEventArgs e) {
            if (mTestPhase == TestPhase.NotStarted || mTestPhase == TestPhase.Ended) {
                return;
            }
            LCSignalData signalData = (e.Data as LCSignalData);
            double divider;
            double[] arrTemp;
            switch (signalData.SignalID) {
                // The raw points pass through ScaleData with 0.005 before being stored.
                case (int)PumpSignalsType.PressureA:
                    divider = 0.005;
                    arrTemp = ScaleData(signalData.DataPoints.ToArray(), divider);
                    mPressureValues.AddRange(arrTemp);
                    if (TestPhase.PressureCheck == mTestPhase) {
                        // Turns the required steady time into a sample count. For example, 30
                        // gives 30000, and with an interval of 500 that is 60 samples.
                        // CheckPressure receives the full history, that count, the target and the
                        // allowed deviation.
                        int numIndexes = (int)(mMinTimeForConstPressure / signalData.Interval);
                        if (CheckPressure(mPressureValues.ToArray(), numIndexes, mMaxPressure, mMaxPressureDeviation)) {
                            // The phase changes before Set, so later pressure data no longer
                            // re-runs the check, and RunPressureTest is released into flow
                            // acquisition.
                            mTestPhase = TestPhase.FlowAcquisition;
                            mWaitForCondition.Set();
                            EPTrace.Info("Pressure is now constant enough for test");
                        }
                    }
                    break;
                case (int)PumpSignalsType.Flow:
                    divider = 0.001;
                    arrTemp = ScaleData(signalData.DataPoints.ToArray(), divider);
                    if (TestPhase.FlowAcquisition == mTestPhase) {
                        // The count is checked before adding. With measurement time 60 (60000) and
                        // interval 200, acquisition ends on the first flow packet after the list
                        // holds more than 300 values. That packet is not stored, and
                        // WaitForEndOfTest is released.
                        if (mFlowValues.Count > (int)(mMeasurementTime / signalData.Interval)) {
                            mTestPhase = TestPhase.Ended;
                            mWaitForCondition.Set();
                            EPTrace.Info("Ended data acquisition");
                        }
                        else {
                            mFlowValues.AddRange(arrTemp);
                        }
                    }
                    break;
                default:
                    // do nothing
                    break;
            }
        }

        /// <summary>
        /// Method to show test condition UI to user and potentially abort if user presses cancel button.
        /// </summary>
        /// <param name="inputVal">Input params for UI, include minimum, maximum, and default values for all settings on UI</param>
        /// <returns>UI output params</returns>
        private PressureTestUIReturn ShowTestConditionDialog(PressureTestUIInput inputVal) {
            EPTrace.Method();
            // When called off the UI control's thread, the call is marshalled through Invoke and
            // that call's result is returned.
            if (((Control)MethodInvoker).InvokeRequired) {
                return (PressureTestUIReturn)((Control)MethodInvoker).Invoke(new ShowTestConditionDialogCall(ShowTestConditionDialog), new object[] { inputVal });

            }
            else {
                if (mDialog == null) mDialog = new PressureTestDialog(inputVal);

                try {
                    // Cancel or any exception from the dialog aborts the test. The dialog's
                    // results are still returned, and the caller checks them.
                    mDialog.DialogResult = mDialog.ShowDialog();
                    if (DialogResult.Cancel == mDialog.DialogResult) {
                        TestAutomation.Abort(TESTSTATUS.ABORTED);
                    }
                }
                catch {
                    TestAutomation.Abort(TESTSTATUS.ABORTED);
                }

                return mDialog.GetDialogResults();
            }
        }

        private void ShowResultValuesInDummyTest() {

            bool isDummy = false;

            if (PluginData != null && PluginData.TestValues != null) {
                if (PluginData.TestValues.ContainsKey("DummyTest")) {
                    isDummy = true;
                }
            }

            if (isDummy) {
                // In a dummy test, every result value is marked valid and shown to the user.
                foreach (DataResultValue resultValue in PluginData.ResultValues.Values) {

                    string temp = resultValue.ValueStr;
                    resultValue.ValueStr = temp;
                    resultValue.IsValid = true;
                    resultValue.TestXmlItem.SHOWTOUSER = true;
                    resultValue.TestXmlItem.SET_ISVALID = true;
                }
            }
        }

        /// <summary>
        /// Pump first, so mPump is set before ALS and valve setup.
        /// </summary>
        public void CheckModules() {
            CheckPump();
            CheckALS();
            CheckValve();
        }

        public void CheckPump() {
            mPump = ModuleUnderTest;

            LCEventData checkReady = Instrument.LookupStateMachine(mPump, "Ready");
            if (null == checkReady) {
                SystemCommon.ErrorAction(this, TESTSTATUS.ERROR, "Pump \"ready\" statemachine not available");
            }
            else {
                // A pump that is not READY is switched on with "PUMP 1", waiting up to 10000 for
                // event 2104. Pressure is then released in either case.
                if (checkReady.CodeNumber != (int)LC1100ModuleStates.READY) {
                    EPTrace.InstrumentCommand("PUMP 1");
                    Instrument.SendAndWaitForEvent(mPump, "PUMP 1", 10000, false, new string[] { "2104" });
                }

                ReleasePressure();
            }
        }

        public void CheckALS() {
            mALS = FindModule(Instrument, "G4226A");
            if (mALS == null) SystemCommon.ErrorAction(this, TESTSTATUS.ERROR, "No valid ALS found");

            LCEventData checkReady = Instrument.LookupStateMachine(mALS, "Ready");
            if (null == checkReady) {
                SystemCommon.ErrorAction(this, TESTSTATUS.ERROR, "ALS \"ready\" statemachine not available");
            }
            else {
                // The autosampler must already be READY. Both command lists are then loaded, which
                // must happen before RunALSPurgeCosyList or RunALSTestCosyList.
                if (checkReady.CodeNumber != (int)LC1100ModuleStates.READY) {
                    SystemCommon.ErrorAction(this, TESTSTATUS.ERROR, "ALS not ready for start");
                }
                else {
                    SystemCommon.InstrumentCommand(this, mALS, mALSCosyListPurge, "CosyList invalid (ALS)");
                    SystemCommon.InstrumentCommand(this, mALS, mALSCosyListRunTest, "CosyList invalid (ALS)");
                }
            }
        }

        public void CheckValve() {
            // Looked up by module type "G1157". The valve steps below send POS 1 and POS 2 to it.
            mValve = FindModule(Instrument, "G1157");
            if (mValve == null) SystemCommon.ErrorAction(this, TESTSTATUS.ERROR, "No valid Valve found");
        }

        public void PurgeALS() {
            // an error could occur here if the pump cannot flush to control line
            SystemCommon.InstrumentCommand(this, mPump, "FLOW 1", "Flow error");
        }

        public void RunALSPurgeCosyList() {
            SystemCommon.InstrumentCommand(this, mALS, "COSY:RSET", "Could not reset cosylist on ALS");
            SystemCommon.InstrumentCommand(this, mALS, "STRS 6", "Could not start cosylist on ALS");
        }

        public void RunALSTestCosyList() {
            SystemCommon.InstrumentCommand(this, mALS, "COSY:RSET", "Could not reset cosylist on ALS");
            SystemCommon.InstrumentCommand(this, mALS, "STRS 7", "Could not start cosylist on ALS");
        }

        public void ALSSwitchBypass() {
            SystemCommon.InstrumentCommand(this, mALS, "COSY:SND 5000", "Error switching ALS to bypass");
        }

        public void ALSSwitchMainPass() {
            SystemCommon.InstrumentCommand(this, mALS, "COSY:SND 5001", "Error switching ALS to mainpass");
        }

        public void PrepareSamplerBlockPosition() {
            SystemCommon.InstrumentCommand(this, mALS, "COSY:SND 5002", "Error prepare sampler block position");
        }

        public void WaitForEndOfBLON() {
            // Sending 5003 releases the list to its BLON stage. The step then waits up to 10000
            // for event code 150 before sending 5004 to continue.
            SystemCommon.InstrumentCommand(this, mALS, "COSY:SND 5003");

            mWaitForCondition.Reset();
            if (!mWaitForCondition.WaitOne(10000, false)) {
                SystemCommon.ErrorAction(this, TESTSTATUS.ERROR, "Wait for end of Sampler measurement failed");
            }
            else
                SystemCommon.InstrumentCommand(this, mALS, "COSY:SND 5004");
        }

        public void ValveToOpenPosition() {
            SystemCommon.InstrumentCommand(this, mValve, "POS 2", "Error switching CanSlave to open pos");
        }

        public void ValveToBlockPosition() {
            SystemCommon.InstrumentCommand(this, mValve, "POS 1", "Error switching CanSlave to blocked");
        }

        /// <summary>
        /// Sends 5002 to the autosampler and POS 2 to the valve without error texts.
        /// </summary>
        public void EndALSList() {
            SystemCommon.InstrumentCommand(this, mALS, "COSY:SND 5002");
            SystemCommon.InstrumentCommand(this, mValve, "POS 2");
        }

        public void CheckTestConditions() {
            mPump = ModuleUnderTest;

            // In attended mode the dialog values are written back into the result values. A
            // cancelled dialog has already aborted the test, so the method returns before
            // subscribing to signal data.
            if (!UnattendedFlag) {
                PressureTestUIInput input = new PressureTestUIInput(PluginData.ResultValues["MaxSystemPressure"].Value, PluginData.ResultValues["MeasurementTime"].Value, PluginData.ResultValues["MaxPressureDeviation"].Value);
                PressureTestUIReturn output = ShowTestConditionDialog(input);
                if (output.result != DialogResult.OK)
                    return;
                else {
                    double temp;
                    PluginData.ResultValues["MaxSystemPressure"].Value = temp = output.PressureValue;
                    mMaxPressure = temp;
                    PluginData.ResultValues["MaxPressureDeviation"].Value = temp = output.PressureDeviation;
                    mMaxPressureDeviation = temp;
                    PluginData.ResultValues["MeasurementTime"].Value = output.TestTime;
                    mMinTimeForConstPressure = PluginData.ResultValues["MinTimeForConstPressure"].Value * 1000.0;
                }
            }

            mMeanFlowValues.Clear();
            // Both modes reload the limits from the result values here, so the values written by
            // the dialog are the ones used. Times are stored times 1000.
            mMaxPressure = PluginData.ResultValues["MaxSystemPressure"].Value;
            mMaxPressureDeviation = PluginData.ResultValues["MaxPressureDeviation"].Value;
            mMeasurementTime = PluginData.ResultValues["MeasurementTime"].Value * 1000;
            mMinTimeForConstPressure = PluginData.ResultValues["MinTimeForConstPressure"].Value * 1000.0;

            // Must run before RunPressureTest, or no samples arrive and its wait times out.
            OnSignalData += new EventHandler<ComponentDataEventArgs>(PressureTest_OnSignalData);
        }

        public void ShowDialogPurgeConditional() {
            ShowDialogPurgeConditionalCall(Strings.StepNameFlushSystem);
        }

        public void ShowDialogBlanknutConditional() {
            ShowDialogBlanknutConditionalCall(Strings.StepNameInsertBlankNut);
        }

        public void ShowDialogRemoveBlockedSeat() {
            // Anything but OK aborts the test. Event 5005 is then sent to release the list's final
            // stage.
            if (SystemCommon.ShowStandardLDTDialog(Strings.LeakTestALSRemoveBlockedSeatPrompt, UIMessageDialog.Buttons.OK, UIMessageDialog.Icons.Information) != DialogResult.OK) {
                TestAutomation.Abort(TESTSTATUS.ABORTED);
            }
            SystemCommon.InstrumentCommand(this, mALS, "COSY:SND 5005");
        }

        public void ReleasePressure() {
            SystemCommon.ReleasePressureCall(this, mPump);
        }

        /// <summary>
        /// Each run starts with empty sample lists, so the means in the Evaluate methods cover only
        /// this run.
        /// </summary>
        public void RunPressureTest(string valvePos) {
            mFlowValues = new List<double>();
            mPressureValues = new List<double>();

            SystemCommon.InstrumentCommand(this, mPump, "FRUP 1", "Flow ramp not set");
            // The high-pressure limit is the target plus 50, so a target of 400 sends "HIPR 450".
            // InvariantCulture keeps a decimal point regardless of the system locale.
            SystemCommon.InstrumentCommand(this, mPump, "HIPR " + Convert.ToString(mMaxPressure + 50, System.Globalization.CultureInfo.InvariantCulture), "High pressure limit not set");
            SystemCommon.InstrumentCommand(this, mPump, "BCMP 0", "Column composition not set");
            SystemCommon.InstrumentCommand(this, mPump, "PCMP 0", "Purge composition not set");
            SystemCommon.InstrumentCommand(this, mPump, "PFLW 0", "Purge flow not set");
            SystemCommon.InstrumentCommand(this, mPump, "BKPR:STRT " + mMaxPressure.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",0.05,600", "Could not start keep pressure mode");

            // The event is reset before the phase changes, so a Set from the signal handler cannot
            // be cleared by this Reset.
            mWaitForCondition.Reset();
            mTestPhase = TestPhase.PressureCheck;
            // Allows up to 300000 for pressure to become steady. A timeout aborts with ERROR.
            if (!mWaitForCondition.WaitOne(300000, false)) {
                TestAutomation.Abort(TESTSTATUS.ERROR);
            }

        }

        public void WaitForEndOfTest() {
            mWaitForCondition.Reset();
            // Waits up to 300000 for the signal handler to reach Ended. A timeout aborts with
            // ERROR.
            if (!mWaitForCondition.WaitOne(300000, false)) {
                TestAutomation.Abort(TESTSTATUS.ERROR);
            }
        }

        public void EvaluateData() {
            // Results are written only when acquisition reached Ended.
            if (TestPhase.Ended == mTestPhase) {
                // The mean of all stored flow samples becomes ResultingFlowValue, and the same
                // samples are plotted as a signal.
                PluginData.ResultValues["ResultingFlowValue"].Value = Agilent.LabDeviceToolkit.Analysis.Math.Mean(mFlowValues.ToArray());
                SIGNAL MeasuredFlow = TestResult.SIGNALS.Add("Measured Flow", Color.Blue);
                MeasuredFlow.AddDataPointsY(mFlowValues.ToArray());
            }
        }

        public void EvaluateALSPressureTestStep(string extension) {
            if (TestPhase.Ended == mTestPhase) {

                // The mean is reported with two decimals under "ResultingFlowValue_" plus the
                // extension and kept for the final evaluation. Dictionary.Add throws if the same
                // extension is used twice in one run.
                double mean = Agilent.LabDeviceToolkit.Analysis.Math.Mean(mFlowValues.ToArray());
                TestResult.NAMEDVALUES.Add("ResultingFlowValue_" + extension, mean.ToString("0.00"), "uL/min");
                mMeanFlowValues.Add(extension, mean);

            }
        }

        public void EvaluateDataALSAtTestEnd() {
            if (TestPhase.Ended == mTestPhase) {
                Type leakLevelType = typeof(LeakTypes);

                foreach (string leakLevel in Enum.GetNames(leakLevelType)) {
                    // A missing Mainpass, Bypass or Blocked mean sets a comment and aborts the
                    // test as FAILED.
                    if (!mMeanFlowValues.ContainsKey(leakLevel)) {
                        TestResult.SET_COMMENT = "Missing value \"" + leakLevel + "\"for evaluation";
                        TestAutomation.Abort(TESTSTATUS.FAILED);
                    }
                }

                Dictionary<string, double> resultValues = new Dictionary<string, double>();
                // Each leak is derived from the mean flows. For example, Mainpass 1.20 and
                // Blocked 0.90 give a needle seat leak of 0.30.
                resultValues.Add(Strings.LeakTestALSRVMeteringLeak, mMeanFlowValues[LeakTypes.Blocked.ToString()] - mMeanFlowValues[LeakTypes.Bypass.ToString()]);
                resultValues.Add(Strings.LeakTestALSRVNeedleSeatLeak, mMeanFlowValues[LeakTypes.Mainpass.ToString()] - mMeanFlowValues[LeakTypes.Blocked.ToString()]);
                // The rotor seal leak is the Bypass flow on its own.
                resultValues.Add(Strings.LeakTestALSRVRotorSealLeak, mMeanFlowValues[LeakTypes.Bypass.ToString()]);

                NAMEDVALUE nValue;
                foreach (KeyValuePair<string, double> resultValue in resultValues) {
                    nValue = TestResult.NAMEDVALUES.Add(resultValue.Key, "", LocalizedStrings.Units.Microliter_per_Minute);
                    // Small magnitudes are not reported as numbers. For example, -0.05 shows "<
                    // 0.1" and 0.25 shows "0.25".
                    if (System.Math.Abs(resultValue.Value) < 0.1) {
                        nValue.SET_VALUE = "< 0.1";
                    } else {
                        nValue.SET_VALUE = resultValue.Value.ToString("0.00");
                    }
                }
            }
        }
    }
}
