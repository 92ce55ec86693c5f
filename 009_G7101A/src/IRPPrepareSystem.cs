/*
 * Prepares the system by making sure the test cassette is installed and the waste and electrolyte
 * bottles are empty, then cleans the tubes while recording five sensor signals.
 * Procedure_NextStep, attached when Automation initializes, runs RemoveCassette and then
 * EmptyBottles. In between, OnSignalData delivers raw data that IRPPrepareSystem_OnSignalData
 * appends to a signal collection created on first use. The signal IDs 11 to 15 subscribed in
 * EmptyBottles must match the IDs the handler switches on. When the test finishes, whether passed
 * or aborted, monitoring is stopped, the channel is closed and the valves are deactivated. When
 * IsModuleTest is true, the cassette, bottle and vial-loading steps are skipped.
 */
using System;
using Agilent.LabDeviceToolkit.IO;
using static Agilent.LabDeviceToolkit.LC.LCBase;
using Agilent.LabDeviceToolkit.UIControls;
using Agilent.LabDeviceToolkit.Windows.Forms;
using Agilent.LabDeviceToolkit.Xml;
using G7101A.Resources;

namespace G7101A
{
    public class IRPPrepareSystem : G7101AFinalTestBaseClass
    {
        /// <summary>
        /// Signal data is subscribed here, but the handler ignores data while TestAutomation is not
        /// running.
        /// </summary>
        public IRPPrepareSystem()
        {
            IsTest = true;

            TestAutomation.Finished += TestAutomation_Finished;
            OnSignalData += IRPPrepareSystem_OnSignalData;

            Automation.Initializing += Automation_Initializing;
        }

        /// <summary>
        /// Created on the first signal data after RemoveCassette resets it to null. Its SIGNALS
        /// indices follow the order of the AddSignal calls.
        /// </summary>
        private SIGNALCOLLECTION _SigColIRPPrepareSystem;

        /// <summary>
        /// Cast from Procedure.CurrentStepIndex, so the order must follow the procedure's steps.
        /// </summary>
        private enum ProcedureSteps
        {
            RemoveCassette = 0,
            EmptyBottles,
        }

        #region "Events"
        void Automation_Initializing(object sender, EventArgs e)
        {
            Procedure.Procedure_NextStep += Procedure_NextStep;
        }

        protected override void Start()
        {
        }

        /// <summary>
        /// Stops monitoring, removes the signal set and closes the RDSIGMON channel, undoing the
        /// setup in EmptyBottles. It then deactivates the valves and sets the final progress.
        /// </summary>
        private void TestAutomation_Finished(object sender, Agilent.LabDeviceToolkit.TestFinishEventArgs e)
        {
            Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
            Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");
            Instrument.CloseChannel(CEModule, "RDSIGMON");
            DeactivateValves();
            CalculateAndSetTestProgress(true);
        }

        /// <summary>
        /// Appends each incoming block to the series that matches its signal ID. Data with an ID
        /// outside 11 to 15 is dropped.
        /// </summary>
        private void IRPPrepareSystem_OnSignalData(object sender, ComponentDataEventArgs e)
        {
            if (!TestAutomation.IsRunning)
                return;

            LCSignalData signalData = e.Data as LCSignalData;

            // Creating the collection and appending to it both happen under _LockFinishTest, so
            // this work does not interleave with other code that takes the same lock.
            lock (_LockFinishTest)
            {
                if (_SigColIRPPrepareSystem == null)
                {
                    _SigColIRPPrepareSystem = TestResult.SIGNALCOLLECTIONS.Add(Strings.SensorData);
                    _SigColIRPPrepareSystem.X_LABEL = Strings.TimeInSeconds;
                    _SigColIRPPrepareSystem.Y_LABEL = Strings.VacuumAndPressureInMbar;
                    // The Y axis is fixed to -500 to 1000, matching the mbar label set just above.
                    _SigColIRPPrepareSystem.SET_GRAPH_YAXIS_SCALE(-500, 1000);

                    // The order here sets the indices: pressure is 0 and so maps to ID 11, and so
                    // on up to external pressure at 4, which maps to ID 15.
                    _SigColIRPPrepareSystem.AddSignal(Strings.InternalPressureSensor, System.Drawing.Color.Red);
                    _SigColIRPPrepareSystem.AddSignal(Strings.InternalVacuumSensor, System.Drawing.Color.Blue);
                    _SigColIRPPrepareSystem.AddSignal(Strings.ReplenishLevelSensor, System.Drawing.Color.Green);
                    _SigColIRPPrepareSystem.AddSignal(Strings.InjectionPressureSensor, System.Drawing.Color.Violet);
                    _SigColIRPPrepareSystem.AddSignal(Strings.ExternalPressureSensor, System.Drawing.Color.Orange);
                }

                // A scale above 1 is replaced by its reciprocal before the scaled points are read.
                // For example, 100 becomes 0.01, while 1 or less is kept as it is.
                if (signalData.Scale > 1.0)
                {
                    signalData.Scale = 1.0 / signalData.Scale;
                }

                switch (signalData.SignalID)
                {
                    case 11:
                        // The X step is set only once per series, from the first block. For
                        // example, an Interval of 500 gives 0.5 s per point on the seconds axis.
                        if (!_SigColIRPPrepareSystem.SIGNALS[0].X_STEPSpecified)
                        {
                            _SigColIRPPrepareSystem.SIGNALS[0].SET_XSTEP(0, signalData.Interval/1000.0);
                        }
                        _SigColIRPPrepareSystem.SIGNALS[0].AddDataPointsY(signalData.ScaledDataPoints);
                        break;
                    case 12:
                        if (!_SigColIRPPrepareSystem.SIGNALS[1].X_STEPSpecified)
                        {
                            _SigColIRPPrepareSystem.SIGNALS[1].SET_XSTEP(0, signalData.Interval / 1000.0);
                        }
                        _SigColIRPPrepareSystem.SIGNALS[1].AddDataPointsY(signalData.ScaledDataPoints);
                        break;
                    case 13:
                        if (!_SigColIRPPrepareSystem.SIGNALS[2].X_STEPSpecified)
                        {
                            _SigColIRPPrepareSystem.SIGNALS[2].SET_XSTEP(0, signalData.Interval / 1000.0);
                        }
                        _SigColIRPPrepareSystem.SIGNALS[2].AddDataPointsY(signalData.ScaledDataPoints);
                        break;
                    case 14:
                        if (!_SigColIRPPrepareSystem.SIGNALS[3].X_STEPSpecified)
                        {
                            _SigColIRPPrepareSystem.SIGNALS[3].SET_XSTEP(0, signalData.Interval / 1000.0);
                        }
                        _SigColIRPPrepareSystem.SIGNALS[3].AddDataPointsY(signalData.ScaledDataPoints);
                        break;
                    case 15:
                        if (!_SigColIRPPrepareSystem.SIGNALS[4].X_STEPSpecified)
                        {
                            _SigColIRPPrepareSystem.SIGNALS[4].SET_XSTEP(0, signalData.Interval / 1000.0);
                        }
                        _SigColIRPPrepareSystem.SIGNALS[4].AddDataPointsY(signalData.ScaledDataPoints);
                        break;
                }
            }

        }

        private void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);
            switch ((ProcedureSteps)Procedure.CurrentStepIndex)
            {
                case ProcedureSteps.RemoveCassette:
                    // Reset so that signal data from this run goes into a new collection rather
                    // than one left from an earlier run.
                    _SigColIRPPrepareSystem = null;
                    if (!IsModuleTest)
                    {
                        // The user is asked to install the cassette only when
                        // CheckRequiredCassette fails, and the lifters are unloaded first. After
                        // an OK, the cassette is recorded as inserted without checking it again.
                        if (!CheckRequiredCassette(AvailableCassettes.TestCassetteWithCapillary))
                        {
                            if (!UnloadAllLifters())
                                return;

                            if (System.Windows.Forms.DialogResult.OK !=
                                ShowMessageBox(Strings.PleaseInstallTheTestCassetteWithCapillary))
                            {
                                AbortTest(Strings.AbortedByUserInstallCassetteWithCapillary, TESTSTATUS.ABORTED);
                                break;
                            }
                            SetInsertedCassette(AvailableCassettes.TestCassetteWithCapillary);
                            SetTestInformation(Strings.UserConfirmedTestCassetteWithCapillaryInstallOK);
                        }
                    }
                    Procedure.PerformNextStep();
                    break;

                case ProcedureSteps.EmptyBottles:
                    if (!IsModuleTest)
                    {
                        // Answering Yes skips to the cleaning step. Any other answer first
                        // releases system pressure and vacuum, then asks the user to empty the
                        // bottles.
                        if (System.Windows.Forms.DialogResult.Yes != ShowMessageBox(Strings.AreWasteAndElectrolyteBottlesEmpty, UIMessageDialog.Icons.Question,
                                                         UIMessageDialog.Buttons.YES_NO))
                        {
                            // A false result from PressVacuumRelease aborts the test as an error.
                            if (!PressVacuumRelease(300))
                            {
                                AbortTest(Strings.TimeoutReleaseSysPressVac, TESTSTATUS.ERROR);
                                break;
                            }

                            if (System.Windows.Forms.DialogResult.OK !=
                                    ShowMessageBox(Strings.PleaseEmptyWasteAndElectrolyteBottle))
                            {
                                AbortTest(Strings.AbortedByUserDuringOpeningBottles, TESTSTATUS.ABORTED);
                                break;
                            }
                        }
                    }

                    // Monitoring is switched off before the signal set and timing are changed and
                    // is switched back on last. The IDs 11 to 15 set here are the ones the data
                    // handler maps.
                    Instrument.OpenChannel(CEModule, "RDSIGMON");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                    Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 11,12,13,14,15");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");

                    SetTestInformation(Strings.CleaningTubesStarted);
                    if (!IsModuleTest)
                    {
                        // Loads the vial found under the designator VialM in _UsedVialsList and
                        // waits up to 40000 for event 15550. In FillTray that entry is added by
                        // tests 7 and 12 when IsModuleTest is false, and by test 15.
                        if (CheckForTimeout(SendWaitEvent(CEModule, "vialhandler:loadvial 3,2," + _UsedVialsList["VialM"].VialPos,
                                                          40000, "15550")))
                        {
                            AbortTest(Strings.TimeoutLoadingReplenishVial, TESTSTATUS.ERROR);
                            break;
                        }
                    }

                    // Cleaning runs with 30 as its argument. In a module test it runs without the
                    // vial load above.
                    if (!CleanTubes(30).IsSucceeded)
                    {
                        AbortTest(Strings.CleaningTubesError, TESTSTATUS.ERROR);
                        break;
                    }

                    if (!IsModuleTest)
                    {
                        // Sends rrpl and waits for the same event, 15550, that the load step
                        // waited for.
                        if (CheckForTimeout(SendWaitEvent(CEModule, "rrpl", 40000, "15550")))
                        {
                            AbortTest(Strings.TimeoutRemoveVialFromReplenishLifter, TESTSTATUS.ERROR);
                            break;
                        }
                    }

                    // Pressure and vacuum are released after cleaning, and a false result aborts
                    // the test as an error, as in the bottle step.
                    if (!PressVacuumRelease(300))
                    {
                        AbortTest(Strings.TimeoutReleaseSysPressVac, TESTSTATUS.ERROR);
                        break;
                    }
                    
                    SetTestInformation(Strings.AllBottlesEmptyAndWithoutPressVac);

                    // Finish raises TestAutomation_Finished, which stops the monitoring that was
                    // started in this step.
                    TestAutomation.Finish(TESTSTATUS.PASSED);
                    break;

            }
        }

        #endregion

    }
}
