/*
 * Runs the sensor calibration part of the final test while streaming five sensor signals into a
 * result graph. The steps are driven by the procedure's next-step callback: the first step starts
 * the instrument's signal monitor for signal IDs 11 to 15 and moves straight on, and the second
 * prompts the operator, sends POFS and waits for the instrument's completion event. While the test
 * runs, each signal packet is appended under a lock to one of five graph signals, and that graph
 * is created lazily by the first packet. When the test finishes, by passing or by aborting, the
 * monitor is stopped and its channel closed.
 */
using System;
using System.Windows.Forms;
using G7101A.Resources;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.Analysis;
using Agilent.LabDeviceToolkit.Windows.Forms;
using SignalData = Agilent.LabDeviceToolkit.IO.LCSignalData;

namespace G7101A
{
    public class IRPSensorCalibration : G7101AFinalTestBaseClass
    {
        /// <summary>
        /// Step indices compared against Procedure.CurrentStepIndex in Procedure_NextStep, so the
        /// numeric values must match the order of the procedure's steps.
        /// </summary>
        private enum ProcedureSteps
        {
            InitializeCalibration = 0,
            CalibrateSensors = 1
        }

        /// <summary>
        /// In seconds: WaitEvent takes milliseconds, so the calibration wait is 80 * 1000 = 80000
        /// ms.
        /// </summary>
        private const int _SensorCalibrationTimeout = 80;

        /// <summary>
        /// Graph for this run, created by the first signal packet and set back to null in
        /// InitializeCalibration, so that a rerun adds a new collection instead of appending to the
        /// previous one.
        /// </summary>
        private SIGNALCOLLECTION _SigColSensorCalibration;

        public IRPSensorCalibration()
        {
            IsTest = true;
            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            OnSignalData += new EventHandler<ComponentDataEventArgs>(IRPSensorCalibration_OnSignalData);
            // The step handler is attached only when Automation raises Initializing, because it
            // subscribes to Procedure rather than to this object.
            Automation.Initializing += new EventHandler(Automation_Initializing);
        }

        void Automation_Initializing(object sender, EventArgs e)
        {
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        protected override void Start()
        {
        }

        /// <summary>
        /// Teardown runs in a fixed order: the monitor is switched off, then its signal set is
        /// removed, and only then is the RDSIGMON channel closed.
        /// </summary>
        private void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
            Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");
            Instrument.CloseChannel(CEModule, "RDSIGMON");
            CalculateAndSetTestProgress(true);            
        }

        private void IRPSensorCalibration_OnSignalData(object sender, ComponentDataEventArgs e)
        {
            // Packets arriving before the start or after the finish are dropped, so nothing is
            // appended to a finished result.
            if (!TestAutomation.IsRunning)
                return;
            SignalData sigData = e.Data as SignalData;

            // Each packet is appended under _LockFinishTest, so appends happen one at a time and
            // do not interleave with other code that takes this lock.
            lock (_LockFinishTest)
            {
                // The signals are added in a fixed order, so SIGNALS[0..4] correspond to signal
                // IDs 11..15 in the switch below.
                if (_SigColSensorCalibration == null)
                {
                    _SigColSensorCalibration = TestResult.SIGNALCOLLECTIONS.Add(Strings.SensorData);
                    _SigColSensorCalibration.X_LABEL = Strings.TimeInSeconds;
                    _SigColSensorCalibration.Y_LABEL = Strings.VacuumAndPressureInMbar;
                    _SigColSensorCalibration.SET_GRAPH_YAXIS_SCALE(-500, 1000);
                    _SigColSensorCalibration.AddSignal(Strings.InternalPressureSensor, System.Drawing.Color.Red);
                    _SigColSensorCalibration.AddSignal(Strings.InternalVacuumSensor, System.Drawing.Color.Blue);
                    _SigColSensorCalibration.AddSignal(Strings.ReplenishLevelSensor, System.Drawing.Color.Green);
                    _SigColSensorCalibration.AddSignal(Strings.InjectionPressureSensor, System.Drawing.Color.Violet);
                    _SigColSensorCalibration.AddSignal(Strings.ExternalPressureSensor, System.Drawing.Color.Orange);
                }
                // A scale above 1 is inverted before ScaledDataPoints is read, so a reported scale
                // of 100 is applied as 0.01.
                if (sigData.Scale > 1)
                    sigData.Scale = 1 / sigData.Scale;
                //should always be monitoring if we get to this point
                if (!TestAutomation.IsRunning)
                    return;
                switch (sigData.SignalID)
                {
                    case 11: //internal pressure sensor
                        // The time step is set only once, from the first packet of that signal,
                        // converting the interval from ms to s: 10 ms gives 0.01 s per point.
                        if (!_SigColSensorCalibration.SIGNALS[0].X_STEPSpecified)
                            _SigColSensorCalibration.SIGNALS[0].SET_XSTEP(0, (double)sigData.Interval / 1000.0);
                        _SigColSensorCalibration.SIGNALS[0].AddDataPointsY(sigData.ScaledDataPoints);
                        break;
                    case 12: //internal vacuum sensor
                        if (!_SigColSensorCalibration.SIGNALS[1].X_STEPSpecified)
                            _SigColSensorCalibration.SIGNALS[1].SET_XSTEP(0, (double)sigData.Interval / 1000.0);
                        _SigColSensorCalibration.SIGNALS[1].AddDataPointsY(sigData.ScaledDataPoints);
                        break;
                    case 13: //ReplenishLevel sensor
                        if (!_SigColSensorCalibration.SIGNALS[2].X_STEPSpecified)
                            _SigColSensorCalibration.SIGNALS[2].SET_XSTEP(0, (double)sigData.Interval / 1000.0);
                        _SigColSensorCalibration.SIGNALS[2].AddDataPointsY(sigData.ScaledDataPoints);
                        break;
                    case 14: //hipot sensor
                        if (!_SigColSensorCalibration.SIGNALS[3].X_STEPSpecified)
                            _SigColSensorCalibration.SIGNALS[3].SET_XSTEP(0, (double)sigData.Interval / 1000.0);
                        _SigColSensorCalibration.SIGNALS[3].AddDataPointsY(sigData.ScaledDataPoints);
                        break;
                    case 15: //External INVERTED sensor
                        if (!_SigColSensorCalibration.SIGNALS[4].X_STEPSpecified)
                            _SigColSensorCalibration.SIGNALS[4].SET_XSTEP(0, (double)sigData.Interval / 1000.0);
                        _SigColSensorCalibration.SIGNALS[4].AddDataPointsY(sigData.ScaledDataPoints);
                        break;
                    // IDs outside 11 to 15 are ignored, which keeps the fixed five-signal layout
                    // valid.
                    default:
                        break;
                }
            }
        }

        private void Procedure_NextStep()
        {
            // The progress bar is updated with false on each step and with true only in
            // TestAutomation_Finished.
            CalculateAndSetTestProgress(false);
            switch (Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.InitializeCalibration:
                    // Clearing the graph here makes the next packet build a new collection for
                    // this run.
                    _SigColSensorCalibration = null;
                    Instrument.OpenChannel(CEModule, "RDSIGMON");
                    // The monitor is switched off before its signal set is changed, and it is
                    // switched on again only after the set and the 10 ms period are configured.
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                    Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 11,12,13,14,15"); //send sensor data
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10"); //adjust timer to 10ms polling
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");
                    // Nothing in this step waits on the instrument, so the procedure advances
                    // straight to CalibrateSensors while data keeps streaming.
                    Procedure.PerformNextStep();
                    break;
                case (int)ProcedureSteps.CalibrateSensors:
                    // Any answer other than OK, including closing the dialog, aborts the test as
                    // ABORTED rather than ERROR.
                    if (ShowMessageBox(Strings.PleaseOpenTheWasteAndElectrolyteBottle, UIMessageDialog.Icons.Information, UIMessageDialog.Buttons.OKCancel) != DialogResult.OK)
                    {
                        AbortTest(Strings.AbortedByUserDuringOpeningBottles, TESTSTATUS.ABORTED);
                        return;
                    }
                    //will make initial check of sensors
                    LCReplyData reply = Instrument.SendCommand(CEModule, "POFS");
                    // Any reply type other than AcceptedCommand aborts with the raw reply text
                    // attached.
                    if (reply.Type != LCReplyData.ReplyType.AcceptedCommand)
                    {
                        AbortTest("Error starting sensor calibration: " + reply.UnParsed, TESTSTATUS.ERROR);
                        return;
                    }
                    if (IsModuleTest)
                        Instrument.SendCommand(CEModule, "valve:switch 12,0"); //dummy here has no function as the event is sent on start replenish
                    // The step blocks for up to 80 s until the module reports event 15560. On a
                    // timeout, the listed troubleshooting hints are stored before the abort.
                    if (!WaitEvent(CEModule, _SensorCalibrationTimeout * 1000, new string[] { "15560" }))
                    {
                        SetTroubleShootingInfo("sensors defective", "tube between vacuum valve and waste bottle plugged", 
                            "tube between pressure reg. valve and electrolyte bottle plugged", "hi pot valve defective", 
                            "hi reg valve defective");
                        AbortTest(Strings.TimeoutSensorCalibration, TESTSTATUS.ERROR);
                        return;
                    }
                    // Only OK after closing the bottles passes the test. The monitor is stopped
                    // here as well as in TestAutomation_Finished, which repeats the command.
                    if (ShowMessageBox(Strings.PleaseCloseWasteAndElectrolyteBottle, UIMessageDialog.Icons.Information, UIMessageDialog.Buttons.OKCancel) == DialogResult.OK)
                    {
                        SetTestInformation(Strings.SensorCalibrationFinished);
                        Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                        TestAutomation.Finish(TESTSTATUS.PASSED);
                    }
                    else
                    {
                        AbortTest(Strings.AbortedByUserDuringOpeningBottles, TESTSTATUS.ABORTED);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
