/*
 * Runs four G7101A cooling-system test steps: an ambient temperature check, a cooling temperature
 * sensor check followed by cassette installation, a timed cassette cool-down, and a timed cassette
 * heat-up. Each class wires its handlers in its constructor. The automation's Initializing event
 * attaches Procedure_NextStep, which sends instrument commands for the current step index. The
 * three cooling classes also evaluate streamed raw signal data in an OnSignalData handler while
 * holding _LockFinishTest. Their Finished handlers turn signal monitoring off and close the
 * RDSIGMON channel. CheckAmbientTemp stores the passing reading as the global value
 * AmbientTemperature, and CoolingCoolDown reads that value back, so the ambient check must pass
 * before the cool-down runs.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Drawing;

using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Common;
using Agilent.LabDeviceToolkit.Windows.Forms;

namespace G7101A
{
    #region CheckAmbientTemp
    //--------------------------------------------------------------
    // CehckAbientTemp
    //--------------------------------------------------------------
    public class CheckAmbientTemp : G7101AFinalTestBaseClass
    {
        #region Types
        /// <summary>
        /// Has a single step, whose value 0 is what Procedure_NextStep matches against the
        /// procedure's current step index.
        /// </summary>
        private enum ProcedureSteps
        {
            CheckAmbientTemp
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Only wires events here; no instrument command is sent until the procedure reaches its
        /// first step.
        /// </summary>
        public CheckAmbientTemp()
        {
            // Default setup 
            this.IsTest = true;

            // Test is ready...finish the test
            this.TestAutomation.Finished += new System.EventHandler<Agilent.LabDeviceToolkit.TestFinishEventArgs>(TestAutomation_Finished);

            // Create the procedure during initialization
            this.Automation.Initializing += new System.EventHandler(Automation_Initializing);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Attaches the step handler once the automation initializes, so each step change of the
        /// procedure reaches Procedure_NextStep below.
        /// </summary>
        private void Automation_Initializing(object sender, EventArgs e)
        {
            this.Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        #region Start
        /// <summary>
        /// Left empty because all work is driven by the procedure's step events.
        /// </summary>
        protected override void Start()
        {
        }
        #endregion

        /// <summary>
        /// Marks progress as complete on every finish, whatever the final status is.
        /// </summary>
        private void TestAutomation_Finished(object sender, Agilent.LabDeviceToolkit.TestFinishEventArgs e)
        {
            CalculateAndSetTestProgress(true);
        }

        // Steps
        private void Procedure_NextStep()
        {
            // Set the test progress value
            CalculateAndSetTestProgress(false);

            // Only index 0 is handled, so any other step index does nothing.
            switch (this.Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.CheckAmbientTemp:
                    {
                        // Stays 0 unless the external-sensor branch runs, because the internal
                        // reading is only stored here for display in that branch.
                        double internalAmbTempCelsius = 0;
                        double externalAmbTempCelsius;
                        LCReplyData reply;
                        double tempDifference;

                        //--------------------------------------------------- 
                        //Determine if we are to get the ambient temp from either the internal or external system!
                        if (this.Values["UseExternalTempSensor"].VALUEVAL.Replace(" ", "").ToUpper() == "YES")
                        {
                            // Reached only when UseExternalTempSensor equals YES after spaces are
                            // removed and the text is upper-cased, so values such as "yes" or "
                            // Yes " also select the external sensor.
                            externalAmbTempCelsius = GetExtActAmbientTemp();    //Now get the ambient temp from the external sensor
                            // GetExtActAmbientTemp uses -1 to signal a failure after it has
                            // already aborted the test, so the limit check below is skipped.
                            if (externalAmbTempCelsius == -1)
                            {
                                //We have an error, and error text message has been displayed when calling the GetExtActAmbientTemp() function!
                                //Do nothing
                                return;
                            }
                            //Also get the internal temp, and display it!
                            reply = this.Instrument.SendCommand(CEModule, "act:leak?");
                            // The internal ambient value is the first parameter of the module's
                            // reply to the act:leak? query, read as a double.
                            internalAmbTempCelsius = reply.GetDoubleParam(0);
                            //display it!
                            this.AddNamedValue(String.Format("{0}(Internal)", Resources.Strings.MeasuredAmbientTemperature), ConvertDoubleToString(internalAmbTempCelsius), Resources.Strings.DegreeCelsius, true);
                            //now calculate the difference, and display that!
                            tempDifference = externalAmbTempCelsius - internalAmbTempCelsius;
                            // Logged only for information: for an external reading of 23.0 and an
                            // internal reading of 21.5, the difference is 1.5. It does not affect
                            // pass or fail.
                            this.AddNamedValue("ExternalInternaltTempSensorDifference", ConvertDoubleToString(tempDifference), Resources.Strings.DegreeCelsius, true);
                        }
                        else
                        {
                            //Get the internal Ambient Temp!
                            reply = this.Instrument.SendCommand(CEModule, "act:leak?");
                            // In internal mode the internal reading is put in the same variable,
                            // so the single limit check below serves both modes.
                            externalAmbTempCelsius = reply.GetDoubleParam(0);
                        }

                        //---------------------------------------------------
                        //so...assume for now, that the actual ambient temp, externalAmbTempCelsius, has been measured from the ~Rack Thermometer or the internal thermometer!

                        if (this.Limits.GetLimitRange("AllowedAmbientTempRange").CompareTo(externalAmbTempCelsius) == 0)
                        {
                            //--- Ambient Temp inside limit
                            SetTestInformation(Resources.Strings.AmbientTempInLimit);
                            // A CompareTo result of 0 against AllowedAmbientTempRange is the
                            // in-range case. The value is logged as passing with the range
                            // attached, and only on this pass is it stored as the global
                            // AmbientTemperature that CoolingCoolDown later uses as its reference.
                            this.AddNamedValue(Resources.Strings.MeasuredAmbientTemperature, ConvertDoubleToString(externalAmbTempCelsius), Resources.Strings.DegreeCelsius, true, "ActAmbientTemp", this.Limits.GetLimitRange("AllowedAmbientTempRange"));

                            //Save the result for the cooling test
                            this.Automation.AddGlobalInformation("AmbientTemperature", externalAmbTempCelsius);

                            //Go to the next step
                            this.TestAutomation.Finish(Agilent.LabDeviceToolkit.Xml.TESTSTATUS.PASSED);
                        }
                        else
                        {
                            //--- Ambient Temp outside limit
                            this.AddNamedValue(Resources.Strings.MeasuredAmbientTemperature, ConvertDoubleToString(externalAmbTempCelsius), Resources.Strings.DegreeCelsius, false, "ActAmbientTemp", this.Limits.GetLimitRange("AllowedAmbientTempRange"));
                            // An out-of-range reading is logged as failing and the test aborts as
                            // FAILED, so no ambient value is stored for the cooling tests.
                            AbortTest(Resources.Strings.AmbientTempOutsideLimit, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.FAILED);
                        }
                        // Leaving the switch after either finishing or aborting ends this step
                        // handler.
                        break;
                    }
            }
        }
        #endregion

        #region Python_External_Temp_Sensor!
        /* This method connects to a temperature sensor server running on another computer and reads the
         * ambient temperature outside of the instrument instead of the internal one.
         * The address and port of the server are taken from the test values ExtTempSensorIP and ExtTempSensorPort.
         */
        private double GetExtActAmbientTemp()
        {
            // The host and port are read from the test values ExtTempSensorIP and
            // ExtTempSensorPort on every call, so changing them takes effect on the next
            // measurement.
            string externalTempSensorIP;
            int port;
            externalTempSensorIP = this.Values["ExtTempSensorIP"].VALUEVAL;
            port = ConvertStringToInteger(this.Values["ExtTempSensorPort"].VALUEVAL);

            // A single 100-char buffer is reused for every read, and the first reply is read with
            // a 2-char limit.
            const int read_buff_size = 100;
            const int read_first_buff_size = 2;

            //Open the read channel - then wait!
            //Create the internet stuff
            TcpClient clientSocket;
            // Only the connection attempt is guarded. Any failure to reach the sensor host aborts
            // the test with ERROR status.
            try
            {

                clientSocket = new TcpClient(externalTempSensorIP, port);
            }
            catch (Exception)
            {
                //In case the remote system is having trouble serving the request!
                AbortTest(Resources.Strings.FailedGetAmbientFromExternalSensor, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.ERROR);
                // This is the sentinel that Procedure_NextStep checks before it goes on to the
                // limit check.
                return -1;
            }
            // The reader and the writer wrap the same NetworkStream, so the requests and replies
            // share one connection.
            NetworkStream serverStream = clientSocket.GetStream();
            StreamReader sr = new StreamReader(serverStream);
            // Without AutoFlush, the short commands below could stay in the writer's buffer, and
            // the following Read would wait for a reply the server never got.
            StreamWriter sw = new StreamWriter(serverStream); sw.AutoFlush = true; //Flush the write stream to be sure that the server got the message!

            // Every Read below writes from index 0. Positions 35 and above are never written, so
            // they keep the '\0' they start with.
            char[] buffer = new char[read_buff_size];
            // Sends "c" first and reads up to 2 chars of reply, which the later reads overwrite.
            sw.Write("c");
            sr.Read(buffer, 0, read_first_buff_size);
            // WriteLine appends a newline to the request. The reply's leading newline is consumed
            // by the 1-char read that follows.
            sw.WriteLine("getData -s=1");
            sr.Read(buffer, 0, 1);          //need to skip the \n
            // Up to 35 chars of the reply are placed at the start of the buffer, and the
            // temperature is parsed from them.
            sr.Read(buffer, 0, 35);
            string result_string = new string(buffer).Substring(0, 10);
            string time_value = new string(buffer).Substring(11, 5);
            //Replace the characters outside the single byte range!
            for (int i = 0; i < buffer.Length; i++)
            {
                // Chars above 255 are replaced with spaces before the buffer is turned into the
                // string that is split below.
                if (buffer[i] > 255) buffer[i] = ' ';
            }
            string xyz = new string(buffer);
            // Splitting on the tab-S1: marker and on "C" with empty pieces removed puts the number
            // second. For example, text like "A\tS1:23.5C" gives the pieces "A" and "23.5", so
            // "23.5" is taken. The reply must yield at least two pieces, otherwise the index [1]
            // throws.
            string one_char_string = xyz.Split(new string[] { "\tS1:", "C" }, StringSplitOptions.RemoveEmptyEntries)[1];
            // The text is converted with the base class helper, and the result is returned as
            // degrees Celsius.
            double ambientTempValueInCelsius = ConvertStringToDouble(one_char_string);

            // The reader, writer, stream and client are closed in that order once the value has
            // been parsed.
            sr.Close();
            sw.Close();
            serverStream.Close();
            clientSocket.Close();

            // A valid reading is returned to Procedure_NextStep, which compares it with -1 before
            // using it.
            return ambientTempValueInCelsius;
        }
        #endregion
    }
    #endregion

    #region CoolingPrepareTest
    //--------------------------------------------------------------
    // CoolingPrepareTest
    //--------------------------------------------------------------
    public class CoolingPrepareTest : G7101AFinalTestBaseClass
    {
        #region Types
        /// <summary>
        /// Initialize opens the channel and starts monitoring. CheckCoolingTempSensors has no case
        /// in Procedure_NextStep and is driven entirely by the signal handler. InstallCassette
        /// makes sure the right cassette is present.
        /// </summary>
        private enum ProcedureSteps
        {
            Initialize,
            CheckCoolingTempSensors,
            InstallCassette
        }
        #endregion

        /// <summary>
        /// A sensor counts as defective only when both the minimum and the maximum of one packet
        /// are below -4000. A packet with min -4100 and max -3900 therefore marks the sensor as
        /// working.
        /// </summary>
        private const int SensorDefectValue = -4000;
        /// <summary>
        /// The three flags are reset in Initialize, and each is set to true by the first packet
        /// showing that sensor working. They stay true until the next Initialize.
        /// </summary>
        private bool _CassetteTempSensorOK;
        private bool _PeltierColdTempSensorOK;
        private bool _PeltierHotTempSensorOK;

        #region Constructors
        /// <summary>
        /// Unlike CheckAmbientTemp, this test also listens to signal data, because the sensor check
        /// in its second step depends on it.
        /// </summary>
        public CoolingPrepareTest()
        {
            // Default setup 
            this.IsTest = true;

            // Test is ready...finish the test
            this.TestAutomation.Finished += new System.EventHandler<Agilent.LabDeviceToolkit.TestFinishEventArgs>(TestAutomation_Finished);

            // Create the procedure during initialization
            this.Automation.Initializing += new System.EventHandler(Automation_Initializing);

            // Register to the Signal Data so we can check the temperature sensors.
            this.OnSignalData += new EventHandler<ComponentDataEventArgs>(CoolingPrepareTest_OnSignalData);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Ignores data when the test is not running. Otherwise it holds _LockFinishTest while
        /// checking, so the sensor evaluation and any step advance or finish happen under that
        /// lock. Data only matters during CheckCoolingTempSensors.
        /// </summary>
        void CoolingPrepareTest_OnSignalData(object sender, ComponentDataEventArgs e)
        {
            // The as-cast gives null for data that is not LCSignalData.
            LCSignalData signalData = e.Data as LCSignalData;

            // Not running?
            if (!this.TestAutomation.IsRunning)
                return;

            // Every packet waits here for the shared lock before the current step index is read.
            lock (_LockFinishTest)
            {
                // Once the step has advanced past CheckCoolingTempSensors, later packets fall to
                // default and are ignored.
                switch (this.Procedure.CurrentStepIndex)
                {
                    case (int)ProcedureSteps.CheckCoolingTempSensors:
                        CheckForDefectiveTempSensors(signalData);
                        break;
                    default:
                        break;
                }
            } // lock
        }
        /// <summary>
        /// Same wiring as in the other tests: the step handler is attached during initialization.
        /// </summary>
        private void Automation_Initializing(object sender, EventArgs e)
        {
            this.Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        #region Start
        /// <summary>
        /// Left empty; the work starts from the Initialize step.
        /// </summary>
        protected override void Start()
        {
        }
        #endregion

        /// <summary>
        /// Turns monitoring off, removes the monitored-signal selection, closes the raw data
        /// channel and marks progress complete.
        /// </summary>
        private void TestAutomation_Finished(object sender, Agilent.LabDeviceToolkit.TestFinishEventArgs e)
        {
            // Stop LC Device
            // The remains on! This is not what we want.
            this.Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
            // Monitoring is switched off first, before the signal selection is removed and the
            // channel is closed.
            this.Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");

            // Close the channel
            this.Instrument.CloseChannel(CEModule, "RDSIGMON");

            CalculateAndSetTestProgress(true);
        }

        /// <summary>
        /// Only Secondary records are evaluated; every other record type returns before any flag
        /// changes.
        /// </summary>
        private void CheckForDefectiveTempSensors(LCSignalData data)
        {
            if (data.RecordType != Agilent.LabDeviceToolkit.IO.LCSignalDataBase.RecordTypes.Secondary)
                return;

            // The IDs 24, 26 and 27 are the signals selected in Initialize. Any other ID skips the
            // switch and goes straight to the all-sensors check.
            switch (data.SignalID)
            {
                case 24:    // Cassette
                    {
                        // A cassette sensor reading below the threshold on both min and max aborts
                        // the test as FAILED, and its flag stays false.
                        if (data.MinValue < SensorDefectValue && data.MaxValue < SensorDefectValue)
                        {
                            AbortTest(Resources.Strings.TempSensorCassetteNotOK, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.FAILED);
                        }
                        else
                        {
                            _CassetteTempSensorOK = true;
                        }

                        break;
                    }
                // The cold side uses the same both-below-threshold rule as the cassette sensor.
                case 26:    // Peltier cold side
                    {
                        if (data.MinValue < SensorDefectValue && data.MaxValue < SensorDefectValue)
                        {
                            AbortTest(Resources.Strings.TempSensorPeltierColdNotOK, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.FAILED);
                        }
                        else
                        {
                            _PeltierColdTempSensorOK = true;
                        }

                        break;
                    }
                // The hot side uses the same both-below-threshold rule as the cassette sensor.
                case 27:    // Peltier hot side
                    {
                        if (data.MinValue < SensorDefectValue && data.MaxValue < SensorDefectValue)
                        {
                            AbortTest(Resources.Strings.TempSensorPeltierHotNotOK, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.FAILED);
                        }
                        else
                        {
                            _PeltierHotTempSensorOK = true;
                        }

                        break;
                    }
            }

            // Checked after every Secondary packet, so the step completes on the first packet that
            // leaves all three flags true, whichever sensor it came from.
            if (_CassetteTempSensorOK && _PeltierColdTempSensorOK && _PeltierHotTempSensorOK)
            {
                SetTestInformation(Resources.Strings.AllCoolingSysTempSensorsOK);

                // A module test passes right here and skips the cassette step. Otherwise the
                // procedure moves on to InstallCassette.
                if (this.IsModuleTest)
                {
                    this.TestAutomation.Finish(Agilent.LabDeviceToolkit.Xml.TESTSTATUS.PASSED);
                }
                else
                {
                    // Advancing changes the step index, so later packets stop reaching
                    // CheckForDefectiveTempSensors.
                    this.Procedure.PerformNextStep();
                }
            }
        }

        // Steps
        private void Procedure_NextStep()
        {
            // Set the test progress value
            CalculateAndSetTestProgress(false);

            switch (this.Procedure.CurrentStepIndex)
            {
                // The flags are cleared before monitoring starts, so only data from this run can
                // set them.
                case (int)ProcedureSteps.Initialize:
                {
                    _CassetteTempSensorOK = false;
                    _PeltierColdTempSensorOK = false;
                    _PeltierHotTempSensorOK = false;

                    // Open the channel
                    if (!this.Instrument.OpenChannel(CEModule, "RDSIGMON"))
                    {
                        // If the channel cannot be opened, the test aborts with ERROR and no
                        // monitoring command is sent.
                        AbortTest(Resources.Strings.UnableOpenRawDataChannel, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.ERROR);
                    }
                    else
                    {
                        // Monitoring is switched off while the signal set and interval are
                        // configured, then switched back on.
                        this.Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                        this.Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 24,26,27");	//24,26,27 is Cassette, Peltier Cold and Peltier Hot!
                        this.Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");
                        // Start SigMon for collecting raw data
                        // After this step, list to the RDSIGMON subtree in the analyzer to retrieve the signal data sent every 10 seconds
                        this.Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");

                        // Moves to CheckCoolingTempSensors. Procedure_NextStep has no case for
                        // that step, so nothing more happens until signal data arrives.
                        this.Procedure.PerformNextStep();
                    }
                    break;
                }
                // Picks the required cassette from UseNoiseCassette. If the right one is already
                // present, or the user confirms installing it, control reaches the PASSED finish
                // below.
                case (int)ProcedureSteps.InstallCassette:
                {
                    // Make sure the correct cassette is installed
                    bool useNoiseCassette = false;
                    // A missing value, or one that bool.TryParse cannot read, leaves
                    // useNoiseCassette false. TryParse accepts "true" in any letter case.
                    if (this.Values != null && this.Values["UseNoiseCassette"] != null)   //UseNoiseCassette
                        bool.TryParse(this.Values["UseNoiseCassette"].VALUEVAL, out useNoiseCassette);

                    // False selects the cassette with capillary, and true selects the
                    // red-interface detector cassette.
                    if (!useNoiseCassette)
                    {
                        // Performance Test uses the cassette with the capillary
                        if (!base.CheckRequiredCassette(AvailableCassettes.TestCassetteWithCapillary))
                        {
                            // Unload all lifters if raised
                            if (!UnloadAllLifters())
                                break;

                            // UnloadAllLifters must succeed before the user is prompted; if it
                            // fails, the step ends without finishing. Any answer other than OK
                            // aborts with ABORTED status.
                            if (this.ShowMessageBox(Resources.Strings.PleaseInstallTheTestCassetteWithCapillary, UIMessageDialog.Icons.Information, UIMessageDialog.Buttons.OKCancel) != System.Windows.Forms.DialogResult.OK)
                            {
                                AbortTest(Resources.Strings.AbortedByUserInstallCassetteWithCapillary, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.ABORTED);
                                break;
                            }
                            else
                            {
                                // The cassette is recorded as inserted only after the user
                                // confirms with OK.
                                base.SetInsertedCassette(AvailableCassettes.TestCassetteWithCapillary);
                                SetTestInformation(Resources.Strings.UserConfirmedTestCassetteWithCapillaryInstallOK);
                            }
                        }
                    }
                    else
                    {
                        // Noise-Drift Test uses the cassette with red interface
                        if (!base.CheckRequiredCassette(AvailableCassettes.DetectorTestCassetteRedInterface))
                        {
                            // Unload all lifters if raised
                            if (!UnloadAllLifters())
                                break;

                            // Same flow as the capillary branch: lifters are unloaded first, and
                            // any answer other than OK aborts with ABORTED status.
                            if (this.ShowMessageBox(Resources.Strings.PleaseInstallNoiseDriftCassette, UIMessageDialog.Icons.Information, UIMessageDialog.Buttons.OKCancel) != System.Windows.Forms.DialogResult.OK)
                            {
                                AbortTest(Resources.Strings.AbortedByUserWhileNoiseDriftCassetteInstallation, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.ABORTED);
                                break;
                            }
                            else
                            {
                                // The red-interface cassette is recorded as inserted only after
                                // the user confirms with OK.
                                base.SetInsertedCassette(AvailableCassettes.DetectorTestCassetteRedInterface);
                                SetTestInformation("User confirmed the installation of the correct cassette");
                            }
                        }
                    }

                    // Test Cassette installed... finish the test
                    this.TestAutomation.Finish(Agilent.LabDeviceToolkit.Xml.TESTSTATUS.PASSED);

                    // Reached after the PASSED finish, or after an already-present cassette needed
                    // no prompt.
                    break;
                }
            }
        }
        #endregion
    }
    #endregion

    #region CoolingCoolDown
    //--------------------------------------------------------------
    // CoolingCoolDown
    //--------------------------------------------------------------
    public class CoolingCoolDown : G7101AFinalTestBaseClass
    {
        #region Types
        /// <summary>
        /// Initialize configures monitoring and CoolCassetteDown starts cooling. Pass or fail is
        /// then decided in the signal handler as data arrives.
        /// </summary>
        private enum ProcedureSteps
        {
            Initialize,
            CoolCassetteDown
        }
        #endregion

        #region Fields
        /// <summary>
        /// Created when the first packet arrives during CoolCassetteDown, and reset to null in
        /// Initialize so each run builds a new collection.
        /// </summary>
        private SIGNALCOLLECTION _SigColCoolDown;
        /// <summary>
        /// Reference temperature taken from the global value stored by CheckAmbientTemp, used to
        /// work out the cassette temperature drop.
        /// </summary>
        private double _AmbientTemp;
        #endregion

        #region Constructors
        public CoolingCoolDown()
        {
            // Default setup 
            this.IsTest = true;

            // Test is ready...finish the test
            this.TestAutomation.Finished += new System.EventHandler<Agilent.LabDeviceToolkit.TestFinishEventArgs>(TestAutomation_Finished);

            // Create the procedure during initialization
            this.Automation.Initializing += new System.EventHandler(Automation_Initializing);

            // Register to the Signal Data so we can record the temperature signals.
            this.OnSignalData += new EventHandler<ComponentDataEventArgs>(CoolingCoolDown_OnSignalData);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Records the temperature signals during CoolCassetteDown and, after each packet, checks
        /// for a timeout or a large enough drop. All of this runs under _LockFinishTest.
        /// </summary>
        void CoolingCoolDown_OnSignalData(object sender, ComponentDataEventArgs e)
        {
            // The as-cast gives null for data that is not LCSignalData.
            LCSignalData rawData = e.Data as LCSignalData;

            // Not running?
            if (!this.TestAutomation.IsRunning)
                return;

            lock (_LockFinishTest)
            {
                switch (this.Procedure.CurrentStepIndex)
                {
                    case (int)ProcedureSteps.CoolCassetteDown:
                    {
                        // The signals are added in the order cassette, cold side, hot side, which
                        // matches the ID-to-index mapping below. The y-axis is fixed at -10 to 50.
                        if (_SigColCoolDown == null)
                        {
                            _SigColCoolDown = this.TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.CoolingSystemTemperatureSignals);

                            _SigColCoolDown.X_LABEL = Resources.Strings.TimeInSeconds;
                            _SigColCoolDown.Y_LABEL = Resources.Strings.TempInDegC;
                            _SigColCoolDown.SET_GRAPH_YAXIS_SCALE(-10, +50);
                            _SigColCoolDown.AddSignal(Resources.Strings.ActualCassetteTemperature, System.Drawing.Color.Green);
                            _SigColCoolDown.AddSignal(Resources.Strings.ActualPeltierColdSideTemp, System.Drawing.Color.Blue);
                            _SigColCoolDown.AddSignal(Resources.Strings.ActualPeltierHotSideTemp, System.Drawing.Color.Red);
                        }
                        else
                        {
                            int signalId;
                            // Maps signal 25 to index 0, 26 to 1 and 27 to 2. Any other ID leaves
                            // the handler without recording.
                            if (rawData.SignalID == 25)
                                signalId = 0;
                            else if (rawData.SignalID == 26)
                                signalId = 1;
                            else if (rawData.SignalID == 27)
                                signalId = 2;
                            else
                                break;

                            // A scale above 1 is replaced by its reciprocal before
                            // ScaledDataPoints is read. For example, 100 becomes 0.01.
                            if (rawData.Scale > 1)
                            {
                                //Convert the scale to the scale divider
                                rawData.Scale = 1 / rawData.Scale;
                            }

                            // The x-step of each signal is set once, from the first packet's
                            // interval converted from ms to seconds: 10000 ms gives 10 s.
                            if (!_SigColCoolDown.SIGNALS[signalId].X_STEPSpecified)
                                _SigColCoolDown.SIGNALS[signalId].SET_XSTEP(0, rawData.Interval / 1000d);

                            // Points are appended, so the signal keeps growing over the whole
                            // cool-down.
                            _SigColCoolDown.SIGNALS[signalId].AddDataPointsY(rawData.ScaledDataPoints);

                            // Wait for all signals to come in
                            if (_SigColCoolDown.SIGNALS[0].GetSignalDataY() == null || _SigColCoolDown.SIGNALS[1].GetSignalDataY() == null || _SigColCoolDown.SIGNALS[2].GetSignalDataY() == null)
                            {
                                break;
                            }

                            // Take the last value
                            int iLast = _SigColCoolDown.SIGNALS[0].GetSignalDataY().GetLength(0) - 1;

                            // Don't start evaluating the limit until we have at least read a few values
                            if (iLast < 5)
                                break;

                            // Get the seconds
                            double coolDownInSeconds = _SigColCoolDown.SIGNALS[0].X_STEP * iLast;

                            // Elapsed time is the cassette signal's x-step times the index of its
                            // last point. With a 10 s step and 6 points, iLast is 5 and the time
                            // is 50 s, and checks only begin at that sixth point. A CompareTo
                            // result of 1 against MaxCoolDownTime is handled as a timeout: both
                            // values are logged as failing and the test aborts as FAILED.
                            if ((this.Limits.GetLimitRange("MaxCoolDownTime").CompareTo(coolDownInSeconds) == 1))
                            {
                                this.AddNamedValue(Resources.Strings.ElapsedTimeCoolDownCassette, ConvertDoubleToString(coolDownInSeconds),
                                                    Resources.Strings.Seconds, false, "CoolingCoolDownTime", this.Limits.GetLimitRange("MaxCoolDownTime"));

                                // The drop is the ambient temperature minus the latest cassette
                                // reading. For example, 23.0 - 8.0 gives 15.0, which is logged
                                // against CoolDownDeltaTemp.
                                this.AddNamedValue(Resources.Strings.CassetteTemperatureDrop, ConvertDoubleToString(_AmbientTemp - _SigColCoolDown.SIGNALS[0].GetSignalDataY()[iLast]),
                                                    Resources.Strings.DegreeCelsius, false, "CoolingCoolDownTemp", this.Limits.GetLimitRange("CoolDownDeltaTemp"));

                                AbortTest(Resources.Strings.TimeoutCoolingDownCassette, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.FAILED);
                                break;
                            }

                            // Passes once the drop falls inside CoolDownDeltaTemp. If neither this
                            // check nor the timeout matches, the handler waits for the next
                            // packet.
                            if ((this.Limits.GetLimitRange("CoolDownDeltaTemp").CompareTo((_AmbientTemp - _SigColCoolDown.SIGNALS[0].GetSignalDataY()[iLast]))) == 0)
                            {
                                this.AddNamedValue(Resources.Strings.ElapsedTimeCoolDownCassette, ConvertDoubleToString(coolDownInSeconds),
                                                    Resources.Strings.Seconds, true, "CoolingCoolDownTime", this.Limits.GetLimitRange("MaxCoolDownTime"));

                                this.AddNamedValue(Resources.Strings.CassetteTemperatureDrop, ConvertDoubleToString(_AmbientTemp - _SigColCoolDown.SIGNALS[0].GetSignalDataY()[iLast]),
                                                    Resources.Strings.DegreeCelsius, true, "CoolingCoolDownTemp", this.Limits.GetLimitRange("CoolDownDeltaTemp"));

                                // Both values are logged as passing before the test is finished
                                // with PASSED.
                                SetTestInformation(Resources.Strings.CassetteTempCoolDownValueOK);
                                this.TestAutomation.Finish(Agilent.LabDeviceToolkit.Xml.TESTSTATUS.PASSED);
                                break;
                            }
                        }

                        break;
                    }
                }
            } // lock
        }

        /// <summary>
        /// Attaches the step handler during initialization, as the other tests do.
        /// </summary>
        private void Automation_Initializing(object sender, EventArgs e)
        {
            this.Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        #region Start
        /// <summary>
        /// Left empty; the work starts from the Initialize step.
        /// </summary>
        protected override void Start()
        {
        }
        #endregion

        /// <summary>
        /// Same cleanup as CoolingPrepareTest: monitoring off, signal selection removed, channel
        /// closed, progress set to complete.
        /// </summary>
        private void TestAutomation_Finished(object sender, Agilent.LabDeviceToolkit.TestFinishEventArgs e)
        {
            // Stop LC Device
            // The remains on! This is not what we want.
            this.Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
            this.Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");

            // Close the channel
            this.Instrument.CloseChannel(CEModule, "RDSIGMON");

            CalculateAndSetTestProgress(true);
        }

        // Steps
        private void Procedure_NextStep()
        {
            // Set the test progress value
            CalculateAndSetTestProgress(false);

            switch (this.Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.Initialize:
                    {
                        // Clearing the collection makes the first packet of this run create a new
                        // one.
                        _SigColCoolDown = null;
                        // Open the channel
                        if (!this.Instrument.OpenChannel(CEModule, "RDSIGMON"))
                        {
                            AbortTest(Resources.Strings.UnableOpenRawDataChannel, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.ERROR);
                        }
                        else
                        {
                            this.Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                            // Cassette signal 25 and the two Peltier signals are selected,
                            // matching the three indices used in the signal handler.
                            this.Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 25,26,27");
                            // Monitoring is left off here. It is switched on in CoolCassetteDown
                            // after the cooling commands, so the recorded time starts with the
                            // cool-down.
                            this.Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");

                            // The cast to double depends on CheckAmbientTemp having stored
                            // AmbientTemperature earlier in the run.
                            _AmbientTemp = (double)this.Automation.GetGlobalInformation("AmbientTemperature");

                            this.Procedure.PerformNextStep();
                        }
                        break;
                    }
                case (int)ProcedureSteps.CoolCassetteDown:
                    {
                        // The reference ambient temperature is logged as a passing informational
                        // value at the start of the cool-down.
                        this.AddNamedValue(Resources.Strings.AmbientTemperature, ConvertDoubleToString(_AmbientTemp), Resources.Strings.DegreeCelsius, true);

                        // Cool down the Cassette
                        this.Instrument.SendCommand(CEModule, "~CASSETTETEMPERATURE 5");
                        // The cassette setpoint is sent first as the value 5. Then temperature
                        // control and analysis are enabled, and only after that is monitoring
                        // started.
                        this.Instrument.SendCommand(CEModule, "CASSETTETEMPERATURECONTROL 1");
                        this.Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");

                        // Start SigMon for collecting raw data
                        // After this step, list to the RDSIGMON subtree in the analyzer to retrieve the signal data sent every 10 seconds
                        this.Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");
                        // This step sends only commands; the timing and the limit checks happen as
                        // signal packets arrive.
                        break;
                    }
            }
        }
        #endregion
    }
    #endregion

    #region CoolingHeatUp
    //--------------------------------------------------------------
    // CoolingHeatUp
    //--------------------------------------------------------------
    public class CoolingHeatUp : G7101AFinalTestBaseClass
    {
        #region Types
        /// <summary>
        /// Initialize configures monitoring and HeatUpCassette starts heating. Pass or fail is
        /// decided in the signal handler.
        /// </summary>
        private enum ProcedureSteps
        {
            Initialize,
            HeatUpCassette
        }
        #endregion

        #region Fields
        /// <summary>
        /// Created when the first packet arrives during HeatUpCassette, and reset to null in
        /// Initialize.
        /// </summary>
        private SIGNALCOLLECTION _SigColHeatUp;
        #endregion

        #region Constructors
        public CoolingHeatUp()
        {
            // Default setup 
            this.IsTest = true;

            // Test is ready...finish the test
            this.TestAutomation.Finished += new System.EventHandler<Agilent.LabDeviceToolkit.TestFinishEventArgs>(TestAutomation_Finished);

            // Create the procedure during initialization
            this.Automation.Initializing += new System.EventHandler(Automation_Initializing);

            // Register to the Signal Data so we can record the temperature signals.
            this.OnSignalData += new EventHandler<ComponentDataEventArgs>(CoolingHeatUp_OnSignalData);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Works like the cool-down handler, except the pass check is on the absolute latest
        /// cassette reading rather than on a drop from ambient.
        /// </summary>
        void CoolingHeatUp_OnSignalData(object sender, ComponentDataEventArgs e)
        {
            // The as-cast gives null for data that is not LCSignalData.
            LCSignalData signalData = e.Data as LCSignalData;

            // Not running?
            if (!this.TestAutomation.IsRunning)
                return;

            lock (_LockFinishTest)
            {
                switch (this.Procedure.CurrentStepIndex)
                {
                    case (int)ProcedureSteps.HeatUpCassette:
                    {
                        if (_SigColHeatUp == null)
                        {
                            // The collection is set up the same way as in the cool-down, but with
                            // a y-axis of -10 to 100.
                            _SigColHeatUp = this.TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.CoolingSystemTemperatureSignals);

                            _SigColHeatUp.X_LABEL = Resources.Strings.TimeInSeconds;
                            _SigColHeatUp.Y_LABEL = Resources.Strings.TempInDegC;
                            // The signals are added as cassette, cold side, hot side: 25, 26 and 27
                            // are mapped to indexes 0, 1 and 2 below.
                            _SigColHeatUp.SET_GRAPH_YAXIS_SCALE(-10, +100);
                            _SigColHeatUp.AddSignal(Resources.Strings.ActualCassetteTemperature, System.Drawing.Color.Green);
                            _SigColHeatUp.AddSignal(Resources.Strings.ActualPeltierColdSideTemp, System.Drawing.Color.Blue);
                            _SigColHeatUp.AddSignal(Resources.Strings.ActualPeltierHotSideTemp, System.Drawing.Color.Red);
                        }
                        else
                        {
                            int signalId;
                            // Maps signal 25 to index 0, 26 to 1 and 27 to 2. Any other ID leaves
                            // the handler without recording.
                            if (signalData.SignalID == 25)
                                signalId = 0;
                            else if (signalData.SignalID == 26)
                                signalId = 1;
                            else if (signalData.SignalID == 27)
                                signalId = 2;
                            else
                                break;

                            // A scale above 1 is replaced by its reciprocal before
                            // ScaledDataPoints is read.
                            if (signalData.Scale > 1)
                            {
                                //Convert the scale to the scale divider
                                signalData.Scale = 1 / signalData.Scale;
                            }

                            // The x-step is set once per signal, from the first packet's interval
                            // in ms divided by 1000.
                            if (!_SigColHeatUp.SIGNALS[signalId].X_STEPSpecified)
                                _SigColHeatUp.SIGNALS[signalId].SET_XSTEP(0, signalData.Interval / 1000d);

                            // Points are appended to the signal of the matching index.
                            _SigColHeatUp.SIGNALS[signalId].AddDataPointsY(signalData.ScaledDataPoints);

                            // Wait for all signals to come in
                            if (_SigColHeatUp.SIGNALS[0].GetSignalDataY() == null || _SigColHeatUp.SIGNALS[1].GetSignalDataY() == null || _SigColHeatUp.SIGNALS[2].GetSignalDataY() == null)
                            {
                                break;
                            }

                            // Take the last value
                            int iLast = _SigColHeatUp.SIGNALS[0].GetSignalDataY().Length - 1;

                            // Don't start evaluating the limit until we have at least read a few values
                            if (iLast < 5)
                                break;

                            // Get the seconds
                            double heatUpInSeconds = _SigColHeatUp.SIGNALS[0].X_STEP * iLast;

                            // Elapsed time is the x-step times the last index, so at least 6
                            // cassette points are needed before any check. A CompareTo result of 1
                            // against MaxHeatUpTime is handled as a timeout: both values are
                            // logged as failing and the test aborts as FAILED.
                            if ((this.Limits.GetLimitRange("MaxHeatUpTime").CompareTo(heatUpInSeconds) == 1))
                            {
                                this.AddNamedValue(Resources.Strings.ElapsedTimeHeatUpCassette, ConvertDoubleToString(heatUpInSeconds),
                                                    Resources.Strings.Seconds, false, "CoolingHeatUpTime", this.Limits.GetLimitRange("MaxHeatUpTime"));

                                // The value logged here is the latest cassette reading itself,
                                // checked against HeatUpTargetTemp, not a difference from any
                                // earlier value.
                                this.AddNamedValue(Resources.Strings.CassetteTemperatureRise, ConvertDoubleToString(_SigColHeatUp.SIGNALS[0].GetSignalDataY()[iLast]),
                                                    Resources.Strings.DegreeCelsius, false, "CoolingHeatUpTemp", this.Limits.GetLimitRange("HeatUpTargetTemp"));

                                AbortTest(Resources.Strings.TimeoutHeatingUpCassette, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.FAILED);
                                break;
                            }

                            // Passes once the latest cassette reading lies inside
                            // HeatUpTargetTemp. If neither this check nor the timeout matches, the
                            // handler waits for more data.
                            if ((this.Limits.GetLimitRange("HeatUpTargetTemp").CompareTo(_SigColHeatUp.SIGNALS[0].GetSignalDataY()[iLast])) == 0)
                            {
                                this.AddNamedValue(Resources.Strings.ElapsedTimeHeatUpCassette, ConvertDoubleToString(heatUpInSeconds), 
                                                    Resources.Strings.Seconds, true, "CoolingHeatUpTime", this.Limits.GetLimitRange("MaxHeatUpTime"));

                                this.AddNamedValue(Resources.Strings.CassetteTemperatureRise, ConvertDoubleToString(_SigColHeatUp.SIGNALS[0].GetSignalDataY()[iLast]), 
                                                    Resources.Strings.DegreeCelsius, true, "CoolingHeatUpTemp", this.Limits.GetLimitRange("HeatUpTargetTemp"));

                                // Both values are logged as passing before the test is finished
                                // with PASSED.
                                SetTestInformation(Resources.Strings.CassetteTempHeatUpValueOK);
                                this.TestAutomation.Finish(Agilent.LabDeviceToolkit.Xml.TESTSTATUS.PASSED);
                                break;
                            }
                        }

                        break;
                    }
                }
            } // lock
        }

        /// <summary>
        /// Attaches the step handler during initialization, as the other tests do.
        /// </summary>
        private void Automation_Initializing(object sender, EventArgs e)
        {
            this.Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        #region Start
        /// <summary>
        /// Left empty; the work starts from the Initialize step.
        /// </summary>
        protected override void Start()
        {
        }
        #endregion

        /// <summary>
        /// Same cleanup as the other cooling tests: monitoring off, signal selection removed,
        /// channel closed, progress set to complete.
        /// </summary>
        private void TestAutomation_Finished(object sender, Agilent.LabDeviceToolkit.TestFinishEventArgs e)
        {
            // Stop LC Device
            // The remains on! This is not what we want.
            this.Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
            this.Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");

            // Close the channel
            this.Instrument.CloseChannel(CEModule, "RDSIGMON");

            CalculateAndSetTestProgress(true);
        }

        // Steps
        private void Procedure_NextStep()
        {
            // Set the test progress value
            CalculateAndSetTestProgress(false);

            switch (this.Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.Initialize:
                {
                    // Clearing the collection makes the first packet of this run create a new one.
                    _SigColHeatUp = null;
                    // Open the channel
                    if (!this.Instrument.OpenChannel(CEModule, "RDSIGMON"))
                    {
                        // If the channel cannot be opened, the test aborts with ERROR and no
                        // monitoring is configured.
                        AbortTest(Resources.Strings.UnableOpenRawDataChannel, Agilent.LabDeviceToolkit.Xml.TESTSTATUS.ERROR);
                    }
                    else
                    {
                        this.Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                        // The same three signals as in the cool-down are selected, matching the
                        // index mapping in the signal handler.
                        this.Instrument.SendCommand(CEModule, "RAWD:CSIGMON:SET 25,26,27");
                        this.Instrument.SendCommand(CEModule, "RAWD:SIGMON:TIME 10");

                        // Monitoring stays off until HeatUpCassette has sent the heating commands.
                        this.Procedure.PerformNextStep();
                    }
                    break;
                }
                case (int)ProcedureSteps.HeatUpCassette:
                {
                    // Heat up the Cassette
                    this.Instrument.SendCommand(CEModule, "~CASSETTETEMPERATURE 75");
                    // The setpoint is sent first as the value 75. Then control and analysis are
                    // enabled, and monitoring starts last, so the recorded time begins with the
                    // heat-up.
                    this.Instrument.SendCommand(CEModule, "CASSETTETEMPERATURECONTROL 1");
                    this.Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");

                    // Start SigMon for collecting raw data
                    // After this step, list to the RDSIGMON subtree in the analyzer to retrieve the signal data sent every 10 seconds
                    this.Instrument.SendCommand(CEModule, "RAWD:SIGMON 1");
                    // This step sends only commands; the limit checks are made in the signal
                    // handler.
                    break;
                }
            }
        }
        #endregion
    }
    #endregion
}
