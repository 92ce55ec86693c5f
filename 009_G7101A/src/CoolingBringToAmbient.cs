/*
 * Brings the cassette to ambient temperature as the only step of a cooling test, and finishes the
 * test when the Peltier start condition is met. Entering step 0 through Procedure_NextStep builds
 * a new three-signal collection, opens the RDSIGMON channel, subscribes signals 25, 26 and 27, and
 * turns on cassette temperature control at the global ambient temperature. Incoming signal data is
 * appended to the collection but is evaluated only after the instrument's EV 00129 event has set
 * _CassetteTempReachedAmbient. The evaluation either aborts on the time limit or passes on the
 * deviation limit. The Finished handler then stops and closes the monitoring channel.
 */
namespace G7101A
{
    using Agilent.LabDeviceToolkit.IO;
    using Agilent.LabDeviceToolkit.Xml;
    using G7101A.Resources;
    using System;
    using System.Diagnostics;
    using System.Drawing;

    public class CoolingBringToAmbient : G7101AFinalTestBaseClass
    {
        /// <summary>
        /// Procedure 1: HasCool to ambient
        /// </summary>
        private enum ProcedureSteps : int
        {
            BringToAmbient
        } 
        /// <summary>
        /// Holds the three temperature signals in the order Procedure_NextStep adds them: index 0
        /// cassette, 1 Peltier cold side, 2 Peltier hot side. The signal handler maps IDs 25, 26
        /// and 27 onto these indexes.
        /// </summary>
        SIGNALCOLLECTION _SigColBringToAmbient;
        double _AmbientTemp;

        /// <summary>
        /// Set by the EV 00129 event and cleared on each entry into step 0. Until it is set, signal
        /// data is only collected, not evaluated.
        /// </summary>
        bool _CassetteTempReachedAmbient;

        #region Constructor
        public CoolingBringToAmbient()
        {
            IsTest = true;

            // Finished releases the signal monitor. Initializing attaches the step handler so that
            // step setup is in place before the procedure advances.
            TestAutomation.Finished += new EventHandler<Agilent.LabDeviceToolkit.TestFinishEventArgs>(TestAutomation_Finished);
            Automation.Initializing += new EventHandler(Automation_Initializing);
            OnSignalData += new EventHandler<Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs>(CoolingBringToAmbient_OnSignalData);
            OnEvent += new EventHandler<Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs>(CoolingBringToAmbient_OnEvent);
        }

        #endregion

        void CoolingBringToAmbient_OnEvent(object sender, Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs e)
        {
            // Events are ignored outside step 0, while the automation is not running, and after
            // the first 00129 has been handled, so the control-off command goes out once per run.
            if(Procedure.CurrentStepIndex != 0) return;
            if(!TestAutomation.IsRunning) return;
            if(_CassetteTempReachedAmbient) return;
            LCEventData data = e.Data as LCEventData;

            // Only the EV event 00129 counts: cassette temperature control is then switched off
            // and evaluation of the signal data begins.
            if(data.EventType.ToUpper() == "EV" && data.Code == "00129")
            {
                Debug.WriteLine("00129 received");
                 SetTestInformation(Strings.CassetteTempReachedAmbient);
                Instrument.SendCommand(CEModule, "CASSETTETEMPERATURECONTROL 0");
                _CassetteTempReachedAmbient = true;
            }
        }
        /// <summary>
        /// Collects the temperature signals and finishes the test once the start condition of the cooling test is reached.
        /// </summary>
        private void CoolingBringToAmbient_OnSignalData(object sender, Agilent.LabDeviceToolkit.IO.ComponentDataEventArgs e)
        {
            LCSignalData data = e.Data as LCSignalData;
            Debug.WriteLine("OnSignalData ID: " + data.SignalID);
            if (!TestAutomation.IsRunning) return;

            int ChannelID;
            int DevInx, SetInx;
            double DevTime, MaxDeviation;


            // The lock object comes from the base class. Holding it for the whole step makes this
            // handler wait for any other code that locks _LockFinishTest, and the reverse.
            lock (_LockFinishTest)
            {
                int stepIndex = Procedure.CurrentStepIndex;

                switch (stepIndex)
                {
                        #region Bring To Ambient
                    case (int)ProcedureSteps.BringToAmbient:
                        
                        
                        // Only signals 25, 26 and 27 are kept; any other ID returns without
                        // touching the collection.
                        if(data.SignalID == 25) ChannelID = 0;
                        else if(data.SignalID == 26) ChannelID = 1;
                        else if(data.SignalID == 27) ChannelID = 2;
                        else return;

                        // For example, a scale of 4 becomes 0.25 before ScaledDataPoints is read.
                        if(data.Scale > 1.0)
                        {
                            //PCM Collector sends sometimes scale == 2^X
                            data.Scale = 1.0 / data.Scale;
                        }

                        // The X step is set once per signal, from the first packet, as Interval
                        // divided by 1000; an Interval of 500 gives a step of 0.5.
                        if(!_SigColBringToAmbient.SIGNALS[ChannelID].X_STEPSpecified)
                        {
                            _SigColBringToAmbient.SIGNALS[ChannelID].SET_XSTEP(0, (double)data.Interval/1000.0);
                        }
                        _SigColBringToAmbient.SIGNALS[ChannelID].AddDataPointsY(data.ScaledDataPoints);

                        // Evaluation waits until each of the three signals holds data.
                        if(_SigColBringToAmbient.SIGNALS[0].GetSignalDataY() == null ||
                           _SigColBringToAmbient.SIGNALS[1].GetSignalDataY() == null ||
                           _SigColBringToAmbient.SIGNALS[2].GetSignalDataY() == null)
                        {
                            return;
                        }

                        if(!_CassetteTempReachedAmbient) return;
                        // Index of the newest sample in the cold-side and hot-side signals.
                        DevInx = _SigColBringToAmbient.SIGNALS[1].GetSignalDataY().GetLength(0) - 1;
                        SetInx = _SigColBringToAmbient.SIGNALS[2].GetSignalDataY().GetLength(0) - 1;

                        // At least six samples in each of the two signals are needed before
                        // anything is compared.
                        if(DevInx < 5 || SetInx < 5) return;

                        // Latest cold-side value minus latest hot-side value; for example, 21.0 -
                        // 24.5 gives -3.5.
                        MaxDeviation = _SigColBringToAmbient.SIGNALS[1].GetSignalDataY()[DevInx] - _SigColBringToAmbient.SIGNALS[2].GetSignalDataY()[SetInx];
                        // Elapsed time of the cold-side signal. With an X step of 0.5 and DevInx
                        // 119, this is 59.5.
                        DevTime = _SigColBringToAmbient.SIGNALS[1].X_STEP * DevInx;

                        //Check maximum wait time .
                        if(Limits.GetLimitRange("MaxTimeReachStartCond").CompareTo(DevTime) != 0)
                        {
                            // A CompareTo result other than 0 is treated as DevTime lying outside
                            // the MaxTimeReachStartCond range, which aborts the test with ERROR.
                            AbortTest(Strings.TimeoutStartingCoolingTest, TESTSTATUS.ERROR);
                        }

                        //Check if Deviation between actual and set Peltier hot/cold side Temp is exceeded
                        if(Limits.GetLimitRange("PeltHotColdDev").CompareTo(MaxDeviation) == 0)
                        {
                            // A CompareTo result of 0 is treated as the deviation lying inside the
                            // PeltHotColdDev range, which passes the test.
                            SetTestInformation(Strings.StartConditionCoolingTestReached);
                            TestAutomation.Finish(TESTSTATUS.PASSED);
                        }

                        break;
                        #endregion
                }

            } // Release lock
        }

        void Automation_Initializing(object sender, EventArgs e)
        {

            // Procedure_NextStep will be raised when the procedure advances to the next step
            Procedure.Procedure_NextStep += new Agilent.LabDeviceToolkit.Xml.TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);

        }

        #region Start
        /// <summary>
        /// Starts the procedure.
        /// </summary>
        protected override void Start()
        {
        }
        #endregion

        /// <summary>
        /// Handler for the <see cref="TestAutomation.Finished">TestAutomation.Finished</see> event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        void TestAutomation_Finished(object sender, Agilent.LabDeviceToolkit.TestFinishEventArgs e)
        {
            // Undoes the monitoring setup from Procedure_NextStep: monitoring off, signal set
            // removed, channel closed. Progress is then calculated with true, where each step
            // change uses false.
            Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
            Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");
            Instrument.CloseChannel(CEModule, "RDSIGMON");
            CalculateAndSetTestProgress(true);
        }

        #region Procedure_NextStep
        /// <summary>
        /// Handler for the <see cref="Agilent.LabDeviceToolkit.Xml.TestProcedure.Procedure_NextStep">Procedure.Procedure_NextStep</see> event.
        /// </summary>
        void Procedure_NextStep()
        {
            
            CalculateAndSetTestProgress(false);
            
            int stepIndex = Procedure.CurrentStepIndex;

            switch (stepIndex)
            {

                    #region Bring To Ambient
                case (int)ProcedureSteps.BringToAmbient:
                    // Reset so that this run's signal data is not evaluated until a new 00129
                    // event arrives.
                    _CassetteTempReachedAmbient = false;

                    // clear the collection for a new run
                    _SigColBringToAmbient = null;
                    _SigColBringToAmbient = TestResult.SIGNALCOLLECTIONS.Add(Strings.CoolingSystemTemperatureSignals);
                    _SigColBringToAmbient.X_LABEL = Strings.TimeInSeconds;
                    _SigColBringToAmbient.Y_LABEL = Strings.TempInDegC;
                    _SigColBringToAmbient.SET_GRAPH_YAXIS_SCALE(-10, 50);
                    // The order of these three calls fixes the indexes 0, 1 and 2 that the signal
                    // handler uses.
                    _SigColBringToAmbient.AddSignal(Strings.ActualCassetteTemperature, Color.Green);
                    _SigColBringToAmbient.AddSignal(Strings.ActualPeltierColdSideTemp, Color.Blue);
                    _SigColBringToAmbient.AddSignal(Strings.ActualPeltierHotSideTemp, Color.Red);


                    // If the raw-data channel cannot be opened, the test is aborted and no
                    // monitoring or temperature command is sent.
                    if (Instrument.OpenChannel(CEModule, "RDSIGMON") == false)
                    {
                        AbortTest(Strings.UnableOpenRawDataChannel, TESTSTATUS.ABORTED);
                        return;
                    }

                    // Signals:  CassetteTemp (TS of '002TECasTemp'), Peltier ColdSide Temp (Tsensor of '002TECasTempCoolPel'), 
                    //                                               Peltier HotSide Temp (Tsensor of '002TECasTempHotPel')

                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                    // Monitoring is switched off, configured for signals 25, 26 and 27 with time
                    // 10, and switched on again. These IDs match those the signal handler accepts.
                    Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 25,26,27");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");
                    Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");
                    Debug.WriteLine("signalling started");

                    // The unboxing cast requires the global AmbientTemperature to hold a double
                    // and throws otherwise. The invariant culture writes the decimal separator as
                    // a point on any locale.
                    _AmbientTemp = (double)Automation.GetGlobalInformation("AmbientTemperature");
                    Instrument.SendCommand(CEModule, "CASSETTETEMPERATURE " + _AmbientTemp.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    Instrument.SendCommand(CEModule, "CASSETTETEMPERATURECONTROL 1");
                    Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 0");
                    
                    SetTestInformation(Strings.WaitingCassetteAmbient);
                    
                    break;
                    #endregion

            }

        }
        #endregion


    }
}
