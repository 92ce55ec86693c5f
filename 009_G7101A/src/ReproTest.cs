/*
 * Runs a repeated-analysis test on a CE module and a detector module. It prepares both modules
 * through command lists, runs each Analysis step and records the detector trace of that run. It
 * then finds the single peak in each trace and judges the spread of peak areas and migration times
 * against limits. Control moves through Procedure_NextStep: the Initialize step configures and
 * prepares the instrument, each Analysis step starts a run, and the CE end-of-run event evaluates
 * the trace and advances the procedure. Instrument events open and close signal capture, and the
 * peak lists, table rows and signal collection carry over between steps and are reset only in
 * Initialize.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Automation;
using Agilent.LabDeviceToolkit.Analysis;

namespace G7101A
{
    public class ReproTest : G7101AFinalTestBaseClass
    {
        /// <summary>
        /// Values match Procedure.CurrentStepIndex: Initialize is 0, Analysis_0 to Analysis_5 are 1
        /// to 6 and EvaluateResult is 7, so the signal of an analysis step lives at index
        /// CurrentStepIndex - 1.
        /// </summary>
        private enum ProcedureSteps
        {
            Initialize,
            Analysis_0,
            Analysis_1,
            Analysis_2,
            Analysis_3,
            Analysis_4,
            Analysis_5,
            EvaluateResult
        }

        /// <summary>
        /// Written into command lists 3201 and 3202 in place of $ParamNo; the Finished values are
        /// the parameters SendWaitEvent waits for while preparing the modules.
        /// </summary>
        const string _PrepCEStartedEVParam = "3201";
        const string _PrepCEFinishedEVParam = "3299";
        const string _PrepDADStartedEVParam = "3202";
        const string _PrepDADFinishedEVParam = "3298";

        /// <summary>
        /// Written into list 200; when reported back as EV 300 events they only produce progress
        /// text.
        /// </summary>
        const string _PrecondStartedEVParam = "201";
        const string _PrecondFinishedEVParam = "299";

        /// <summary>
        /// Written into list 300; the Finished value creates the next signal and opens signal
        /// capture in the event handler.
        /// </summary>
        const string _InjectStartedEVParam = "301";
        const string _InjectFinishedEVParam = "399";

        /// <summary>
        /// Written into list 400; the Started value closes signal capture.
        /// </summary>
        const string _PostcondStartedEVParam = "401";
        const string _PostcondFinishedEVParam = "499";

        /// <summary>
        /// Guards each analysis: started in StartAnalysis, stopped by the CE end-of-run event, and
        /// its Elapsed handler aborts the test; the interval is set in Initialize.
        /// </summary>
        System.Timers.Timer _TimeOutTimer;
        /// <summary>
        /// Holds one signal per analysis; created lazily in CreateSignal and reset to null in
        /// Initialize.
        /// </summary>
        SIGNALCOLLECTION _SigColReproTest;
        /// <summary>
        /// Gate for OnSignalData: set at injection finish and cleared at postconditioning start, so
        /// only samples between those events are stored.
        /// </summary>
        bool _EvaluateSignal = false;
        /// <summary>
        /// Data records are ignored until a monitor-start record has arrived since the last reset.
        /// </summary>
        bool _MonitorStartRecordReceived = false;
        /// <summary>
        /// Starts at -1 and is post-incremented for each data record after monitor start; records
        /// are dropped while the value before increment is at most 5, i.e. -1 through 5, so seven
        /// data records are skipped and the eighth is the first kept.
        /// </summary>
        int _RecordCounter;

        /// <summary>
        /// One entry per analysis that yielded exactly one peak; EvaluateResult computes the RSD
        /// values from these lists.
        /// </summary>
        List<double> _CorrectedPeakArea;
        List<double> _MigrationTime;
        TABLE _peakTable;
        /// <summary>
        /// Rows collected during the run and written to _peakTable only when automation finishes.
        /// </summary>
        List<List<string>> _TableRows;

        /// <summary>
        /// Created in Initialize with the text "n.a." and overwritten on every call to
        /// EvaluateResult.
        /// </summary>
        private NAMEDVALUE _rsdPeakArea;
        private NAMEDVALUE _rsdMigrationTime;

        /// <summary>
        /// Event handlers are attached once here; Procedure_NextStep is attached when automation
        /// initializes, because it subscribes to Procedure.
        /// </summary>
        public ReproTest() : base()
        {
            
            this.IsTest = true;

            
            // set automation events
            TestAutomation.Finished += new EventHandler<TestFinishEventArgs>(TestAutomation_Finished);
            Automation.Initializing += new EventHandler(Automation_Initializing);


            // set instrument events    
            OnEvent += new EventHandler<ComponentDataEventArgs>(ReproPreInjection_OnEvent);
            OnSignalData += new EventHandler<ComponentDataEventArgs>(ReproPreInjection_OnSignalData);

            // init the timer
            _TimeOutTimer = new System.Timers.Timer();
            _TimeOutTimer.Elapsed += new System.Timers.ElapsedEventHandler(_TimeOutTimer_Elapsed);

            _CorrectedPeakArea = new List<double>();
            _MigrationTime = new List<double>();

        }

        void Automation_Initializing(object sender, EventArgs e)
        {
            // Procedure_NextStep runs for every step and drives the whole test sequence.
            Procedure.Procedure_NextStep += new TestProcedure.Procedure_NextStepEventHandler(Procedure_NextStep);
        }

        protected override void Start()
        {
            
            // Clearing the reference makes CreateTableAndWriteEntries add a new peak table for
            // this run.
            _peakTable = null;

            this.StartTestProgressTimer();


            // Switches cassette temperature control on, sets the temperature to 20 and enables it
            // for analysis; StartAnalysis repeats the enable before each run.
            Instrument.SendCommand(CEModule, "CassetteTemperatureControl 1");
            Instrument.SendCommand(CEModule, "CassetteTemperature 20");
            Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");
            Instrument.SendCommand(CEModule, "voltage_rampup 3");

        }


        // Signal to stop method    
        void TestAutomation_Finished(object sender, TestFinishEventArgs e)
        {
            // Stopping the timer first keeps a late Elapsed from aborting a test that has already
            // finished.
            _TimeOutTimer.Stop();
            // now create the table and write all entries in

            CreateTableAndWriteEntries();

            Debug.WriteLine("TestAutomation_Finished started");

            // Aborts any running analysis and stops both preparation lists, then stops detector
            // monitoring and closes the raw data channel opened in Initialize.
            Instrument.SendCommand(CEModule,"ABRT");
            Instrument.SendCommand(CEModule, "COSY:STOP 3201");
            Instrument.SendCommand(DetectorModule, "Cosy:stop 3202");

            Instrument.SendCommand(DetectorModule, "RAWD:SIGMON 0");
            Instrument.SendCommand(DetectorModule, "RAWD:CSIGMON:REM");
            Instrument.CloseChannel(DetectorModule, "RDSIGMON");

            this.CalculateAndSetTestProgress(true);

            Debug.WriteLine("TestAutomation_Finished done");

        }

        /// <summary>
        /// Acts only while automation runs. EV events with code 300 carry the parameter numbers
        /// written into the command lists and drive progress text and the capture gate. An ES event
        /// with code 00111 from the CE module, from step 1 on, ends the current analysis.
        /// </summary>
        void ReproPreInjection_OnEvent(object sender, ComponentDataEventArgs e)
        {

            LCEventData eventData = e.Data as LCEventData;

            if (!this.TestAutomation.IsRunning)
                return;

            if ((eventData.EventType.ToUpper() == "EV") &&
                (eventData.CodeNumber == 300))
            {
                switch (eventData.Param)
                {
                    case _PrecondStartedEVParam:
                        this.SetTestInformation(this.Procedure.CurrentStep.STEPNAME + ": Preconditioning started");
                        break;
                    case _PrecondFinishedEVParam:
                        this.SetTestInformation(this.Procedure.CurrentStep.STEPNAME + ": Preconditioning finished");
                        break;
                    case _InjectStartedEVParam:
                        this.SetTestInformation(this.Procedure.CurrentStep.STEPNAME + ": Injection started");
                        break;
                    case _InjectFinishedEVParam:
                        this.SetTestInformation(this.Procedure.CurrentStep.STEPNAME + ": Injection finished.");
                        this.SetTestInformation(this.Procedure.CurrentStep.STEPNAME + ": Analysis started.");
                        // Signal index is zero-based: step 1 (Analysis_0) creates "Analysis 1" at
                        // index 0; the monitor flag and counter are reset so the record skip
                        // starts over for this run.
                        this.CreateSignal(this.Procedure.CurrentStepIndex-1);
                        _MonitorStartRecordReceived = false;
                        _RecordCounter = -1;
                        _EvaluateSignal = true;
                        break;
                    case _PostcondStartedEVParam:
                        this.SetTestInformation(this.Procedure.CurrentStep.STEPNAME + ": Analysis finished.");
                        this.SetTestInformation(this.Procedure.CurrentStep.STEPNAME + ": Postconditioning started");
                        // stop signal acquisition here
                        _EvaluateSignal = false;
                        _MonitorStartRecordReceived = false;
                        _RecordCounter = -1;
                        break;
                    case _PostcondFinishedEVParam:
                        this.SetTestInformation(this.Procedure.CurrentStep.STEPNAME + ": Postconditioning finished");
                        break;
                    default:
                        break;
                }
            }
            else if ((this.Procedure.CurrentStepIndex >= 1) &&
                (eventData.EventType.ToUpper() == "ES")
                && (eventData.Code == "00111") && (((LCLabDeviceData)eventData).ModuleType == CEModule.ModuleType))
            {
                // Stops the timeout, evaluates the trace captured for this step, then advances the
                // procedure; after Analysis_5 this enters the EvaluateResult step.
                _TimeOutTimer.Stop();

                CalculateAndStorePeakData(this._SigColReproTest.SIGNALS[this.Procedure.CurrentStepIndex - 1]);

                this.Procedure.PerformNextStep();
            }
        }

        /// <summary>
        /// Is called when an lclabdevice data object is received from the 
        /// InstrumentAgent.
        /// </summary>
        void ReproPreInjection_OnSignalData(object sender, ComponentDataEventArgs e)
        {
            // check for termination.
            if (!this.TestAutomation.IsRunning)
                return;

            // Samples outside the injection-finished to postconditioning-started window are
            // discarded before the lock is taken.
            if (!this._EvaluateSignal)
                return;

            // make the rest thread safe
            lock (_LockFinishTest)
            {

                // only 3 signals are by default downloaded: Channel 1,2, and 3
                // Since only channel 1 is transmitted as an L-Records the other
                // signals won't be transmitted to this InstrumentPlugIn. To
                // transmit, e. g. channel 2, call the SendCommand with 
                // RAWD:SIGNAL:INDEX:SET 2. After Start of Run and Session, nothing 
                // has to be configured since the DAD will generate one T record 
                // followed by L records containing the spectra of all 3 channels.

                // Format of the received records:
                // Session ID#Run ID#Injection ID#Soft Msg#Elapsed time#Scale Factor#18 floating point values

                LCSignalData data = e.Data as LCSignalData;

                // check for 9nnn records (9002)
                if (data.RecordType == LCSignalData.RecordTypes.MoniStart)
                {

                    // now we can expect L records. Now we should release here, since there's
                    // no need for SendCommand to receive the Monitor records after we leave this fuction.
                    this._MonitorStartRecordReceived = true;

                }

                // is it an L-Record -> DAD1 channel 1-3 spectra / signal and monitor records
                else if ((data.RecordType == LCSignalData.RecordTypes.Data)
                    && _MonitorStartRecordReceived)
                {

                    // receive L-records, first non monitor records are needed only
                    // Important: this means that you cannot switch off the Monitor Mode
                    //            during an analysis. Otherwise, you have to restart your
                    //            analysis.

                    // check if for the first 5 records monitor records arrives, but don't
                    // evaluate them
                    if (this._RecordCounter++ <= 5)
                        return;


                    // check if record contains channel 1 data and if Device is Detector
                    if ((data.SignalID == 0) &&
                        (((LCLabDeviceData)data).ModuleType == this.DetectorModule.ModuleType))
                    {
                        // Each kept channel-1 detector record has its scale forced to the fixed
                        // factor 500/1048576 before its points are scaled into the signal.
                        if (!(data.Scale == 500d / 1048576d))
                        {
                            data.Scale = 500d / 1048576d;
                        }

                        // Appended to the signal created at injection finish for the current step.
                        this.AddDataToSignal(this.Procedure.CurrentStepIndex - 1, data);
                    }
                }
            }
        }

        /// <summary>
        /// Is called when the timeout timer elapses and no submission of the 
        /// '3299' NEC was received.
        /// </summary>
        void _TimeOutTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Reached when an analysis has not produced the CE end-of-run event within the
            // interval set in Initialize.
            this.AbortTest(Resources.Strings.TimeoutOccuredDuringTestRun, TESTSTATUS.ABORTED);

        }

        /// <summary>
        /// This function starts a run
        /// </summary>
        private void StartAnalysis()
        {            
            // The timer starts before STRT so the interval covers the whole run.
            _TimeOutTimer.Start();

            Instrument.SendCommand(CEModule, "CassetteTemperatureEnableAnalysis 1");
            LCReplyData reply = Instrument.SendCommand(CEModule, "STRT");

            // A reply that reports an analysis already in progress, or any rejected command,
            // aborts the test.
            if (reply.CodeDescription.Contains("Analysis already in progress") || ! reply.IsAcceptedCommand)
            {                
                AbortTest(reply.CodeDescriptionLocalized, TESTSTATUS.ABORTED);
            }

        }

        /// <summary>
        /// Creates a signal
        /// </summary>
        /// <param name="SigNoToCreate">The number of signal to create.</param>
        void CreateSignal(int SigNoToCreate)
        {
            // get list with 14 different colors
            // colors may be changed
            Color[] colors = new Color[] { Color.Red, Color.Orange, Color.Yellow, 
                Color.Green, Color.Blue, Color.Violet, Color.Brown, 
                Color.Black, Color.Cyan, Color.Magenta, Color.LimeGreen, 
                Color.Navy,Color.Gray, Color.WhiteSmoke};

            // The fourteen colors cover indices 0 to 13; a higher index throws instead of reading
            // past the array.
            if (SigNoToCreate > 13)
            {
                //For the error state
                throw new Exception("A color definition for the Signal-No " + SigNoToCreate + " does not exist.");
                
            }
            
            // The collection is created for the first signal after Initialize reset it, and later
            // analyses add to it.
            if (_SigColReproTest == null)
            {
                // creates a signalcollection with the name of the corresponding chromatogram
                _SigColReproTest = this.TestResult.SIGNALCOLLECTIONS.Add(Resources.Strings.DetectorSignals);
                _SigColReproTest.X_LABEL = Resources.Strings.TimeInSeconds;
                _SigColReproTest.Y_LABEL = Resources.Strings.MAU;
            }

            // The display name is one-based, e.g. index 2 gives "Analysis 3", and each index takes
            // its own color.
            _SigColReproTest.AddSignal("Analysis " + (SigNoToCreate + 1).ToString(), colors[SigNoToCreate]);

        }

        /// <param name="SigNoToAdd"></param>
        /// <param name="Data"></param>
        void AddDataToSignal(int SigNoToAdd, LCSignalData Data)
        {
            // depends on the method settings
            // several data could share the same signal
            if (Data.Interval == 0)
                return;


            // The X step is set from the first record's interval divided by 1000 and kept for all
            // later records of this signal.
            if (!_SigColReproTest.SIGNALS[SigNoToAdd].X_STEPSpecified)
            {
                _SigColReproTest.SIGNALS[SigNoToAdd].SET_XSTEP(0, Data.Interval / 1000);
            }

            _SigColReproTest.SIGNALS[SigNoToAdd].AddDataPointsY(Data.ScaledDataPoints);

        }

        void CreateTableAndWriteEntries()
        {
            if (_peakTable == null)
            {
                // Columns match the order in which CalculateAndStorePeakData fills each row.
                _peakTable = TestResult.TABLES.Add("Detected Peaks", new List<string> {"Injection", "Peak Position", "Peak Start", "Peak End", "Peak Area" });
            }

            // Stays null when no analysis produced a peak, so the table is left with headers only.
            if (_TableRows != null)
            {

                foreach (List<string> ls in _TableRows)
                {
                    _peakTable.AddRow(ls);
                }

            }

        }

        /// <summary>
        /// Finds the single peak in one analysis trace, derives its start, end and area from the
        /// slope, then stores a table row, result values and list entries, and from the second
        /// analysis on runs an interim RSD evaluation.
        /// </summary>
        void CalculateAndStorePeakData(SIGNAL SignalToEvaluate)
        {

            // Sig_no + Peak pos + Peak start + Peak end + area
            List<string> tableContentList = new List<string>();


            // Peak height threshold from the limits; it also bounds the start and end search
            // below.
            double minPeakHeight = Limits.GetLimitValue("MinPeakHeight").LIMITVAL;
            double interval = SignalToEvaluate.X_STEP;

            double[] sigData = SignalToEvaluate.GetSignalDataY();

            // Works on a copy so the offset and smoothing below do not write into the array
            // returned by GetSignalDataY.
            double[] tempSigData = new double[sigData.Length];
            sigData.CopyTo(tempSigData, 0);

            double minVal = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(tempSigData);

            // we've to go to offset 0 to be able to find peaks
            for (int i = 0; i < tempSigData.Length; i++)
            {

                // Moves the minimum to 0, e.g. 2, 5, 3 become 0, 3, 1, so heights are measured
                // from the lowest point.
                tempSigData[i] = tempSigData[i] - minVal;

            }

            //smoothing

            for (int i = 0; i < tempSigData.Length - 5; i++)
            {
                // Forward moving average over the window starting at i; earlier, already smoothed
                // points are outside the window, and the last five points keep their values.
                tempSigData[i] = Agilent.LabDeviceToolkit.Analysis.Math.Mean(tempSigData, i, i + 5);

            }

            //find peak
            double[] sigValsFound, peakIndxFound, peakHeightFound;

            // Exactly one peak above the height threshold must be found.
            Agilent.LabDeviceToolkit.Analysis.Math.PeakDetector(tempSigData,
                minPeakHeight, 3, 0, true, out sigValsFound, out peakIndxFound, out peakHeightFound);

            // More than one peak, or none, aborts the test; no row, list entry or result value is
            // added for this analysis.
            if (peakIndxFound.Length > 1)
            {
                this.AbortTest("Too many peaks found.", TESTSTATUS.ABORTED);
            }
            else if (peakIndxFound.Length == 0)
            {
                this.AbortTest("No valid peak found.", TESTSTATUS.ABORTED);
            }
            else
            {

                if (_TableRows == null)
                {
                    _TableRows = new List<List<string>>();
                }

                //found exact 1 peak -> we are happy!

                // first add number
                tableContentList.Add(this.Procedure.CurrentStepIndex.ToString());
                // add peak pos
                tableContentList.Add((peakIndxFound[0] * interval).ToString("F2"));


                //Differentiate signal to find peak start and end... and here metric time is really important
                double[] diff = Agilent.LabDeviceToolkit.Analysis.Math.Differentiate(tempSigData, interval, 0, (tempSigData.Length - 1));
                // Noise of the derivative is taken over the range 0 to 500; the threshold is mean
                // plus three deviations, e.g. mean 0.1 and deviation 0.2 give 0.7.
                double baselineMean = Agilent.LabDeviceToolkit.Analysis.Math.Mean(diff, 0, 500);
                double baselineStdev = Agilent.LabDeviceToolkit.Analysis.Math.STDV(diff, 0, 500);
                double limit = 3 * baselineStdev + baselineMean;
                // init with default
                int peakStart = (int)peakIndxFound[0];
                // If no boundary is found, start and end stay at the peak index.
                int peakEnd = (int)peakIndxFound[0];

                //Peak start
                for (int i = (int)peakIndxFound[0] - 1; i > 0; i--)
                {
                    // Walks left from the peak until slope and height are both below their limits;
                    // the start is the point after that sample, and index 0 is never tested.
                    if ((diff[i] < limit) && tempSigData[i] < minPeakHeight)
                    {
                        peakStart = i + 1;
                        break;
                    }
                }

                //Peak end
                for (int i = (int)peakIndxFound[0] + 1; i < diff.Length; i++)
                {
                    // Uses the absolute slope: on the falling edge the derivative is negative and
                    // a signed test would pass at once; the end is the point before the first
                    // flat, low sample.
                    if (System.Math.Abs(diff[i]) < limit && tempSigData[i] < minPeakHeight)
                    {
                        peakEnd = i - 1;
                        break;
                    }
                }

                // Add pos and time in table here
                tableContentList.Add((peakStart * interval).ToString("F2"));
                // Start and end are stored as index times X step, e.g. index 120 with step 0.5
                // gives 60.00.
                tableContentList.Add((peakEnd * interval).ToString("F2"));

                //Integrate signal and find peak area, aka corrected peak area
                double[] gatedData = new double[peakEnd - peakStart];

                // Copies start inclusive to end exclusive, e.g. start 100 and end 140 give 40
                // samples.
                for (int i = peakStart; i < peakEnd; i++)
                {
                    gatedData[i - peakStart] = tempSigData[i];
                }

                // The slice is re-baselined to its own minimum so the area is measured above the
                // lowest point between the boundaries.
                minVal = Agilent.LabDeviceToolkit.Analysis.Math.MinArray(gatedData);

                for (int i = 0; i < gatedData.Length; i++)
                {

                    gatedData[i] = gatedData[i] - minVal;

                }

                // Integrate yields a running integral, so its last element is the total area.
                double[] integratedData = Agilent.LabDeviceToolkit.Analysis.Math.Integrate(gatedData, interval, 0, gatedData.Length);

                // The corrected area then divides this by the peak index, not its time, e.g. area
                // 12.5 at index 250 gives 0.05; the migration time is index times X step, e.g. 250
                // times 0.1 gives 25.
                double peakArea = integratedData[integratedData.Length - 1];

                // add peak area
                tableContentList.Add(peakArea.ToString("F2"));

                // add mig time of peak here
                _MigrationTime.Add(peakIndxFound[0] * interval);

                // add corrected peak area here
                _CorrectedPeakArea.Add(peakArea / peakIndxFound[0]);

                // add peak area to results here
                // peak area + one based index of current result steps
                this.AddNamedValue(Resources.Strings.PeakArea + " " + this.Procedure.CurrentStepIndex.ToString(), this.ConvertDoubleToString(peakArea), "", true);

                // add migration time to results here
                this.AddNamedValue(Resources.Strings.PeakMigrationTime + " " + this.Procedure.CurrentStepIndex.ToString(), this.ConvertDoubleToString(peakIndxFound[0] * interval), "s", true);
               

                // A row holds step index, peak time, start time, end time and area, with all
                // values except the index formatted to two decimals; from step 2 on,
                // EvaluateResult runs on the values gathered so far.
                _TableRows.Add(tableContentList);

                // after storing the data -> trigger evaluation here
                if (this.Procedure.CurrentStepIndex > 1)
                    EvaluateResult();
            }

        }

        /// <summary>
        /// Computes the RSD of corrected areas and migration times, writes both as percentages, and
        /// finishes or fails automation only at the EvaluateResult step.
        /// </summary>
        void EvaluateResult()
        {
            // calculate the Std deviation and the RSD
            // if RSD inside limit -> pass

            bool isPassed = true;

            double CPA_Mean = Agilent.LabDeviceToolkit.Analysis.Math.Mean(_CorrectedPeakArea.ToArray());
            // RSD is deviation over mean, e.g. deviation 0.002 over mean 0.05 gives 0.04, stored
            // as 4 %.
            double CPA_RSD = Agilent.LabDeviceToolkit.Analysis.Math.STDV(_CorrectedPeakArea.ToArray()) / CPA_Mean;

            double MT_Mean = Agilent.LabDeviceToolkit.Analysis.Math.Mean(_MigrationTime.ToArray());
            double MT_RSD = Agilent.LabDeviceToolkit.Analysis.Math.STDV(_MigrationTime.ToArray()) / MT_Mean;

          
            _rsdPeakArea.SET_VALUE = ConvertDoubleToString(CPA_RSD * 100);
            _rsdPeakArea.SET_UNIT = "%";


            _rsdMigrationTime.SET_VALUE = ConvertDoubleToString(MT_RSD * 100);
            _rsdMigrationTime.SET_UNIT = "%";

            // A CompareTo result of 0 from the limit range marks the value valid; any other result
            // marks it invalid and fails the test.
            if (this.Limits.GetLimitRange("MaxRSDArea").CompareTo(CPA_RSD * 100) == 0)
            {                
                _rsdPeakArea.SET_ISVALID = true;
            }
            else
            {
                _rsdPeakArea.SET_ISVALID = false;
                isPassed = false;
            }

            if (this.Limits.GetLimitRange("MaxRSDMigrationTime").CompareTo(MT_RSD * 100) == 0)
            {
                _rsdMigrationTime.SET_ISVALID = true;
                              
            }
            else
            {
                _rsdMigrationTime.SET_ISVALID = false;
                isPassed = false;
            }

            // at end of list? -> finish test
            if (this.Procedure.CurrentStepIndex == 7)
            {
                // Only the EvaluateResult step (index 7) ends automation; calls made after earlier
                // analyses leave interim values.
                if (isPassed)
                {
                    Debug.WriteLine("Finished and passed");
                    this.TestAutomation.Finish(TESTSTATUS.PASSED);
                }
                else
                {
                    Debug.WriteLine("Finished and failed");
                    // A failed RSD ends automation through Abort with status FAILED, not through
                    // Finish.
                    this.TestAutomation.Abort(TESTSTATUS.FAILED);
                }
            
            }
            else
            {
                Debug.WriteLine("Signal evaluation done...");

               
            }
        }

        /// <summary>
        /// Raised by the procedure on entering each step; Initialize prepares the instrument,
        /// Analysis steps start runs, and the last step evaluates.
        /// </summary>
        void Procedure_NextStep()
        {

            switch (this.Procedure.CurrentStepIndex)
            {
                case (int)ProcedureSteps.Initialize:
                    {
                        // Clears state from any earlier run so signal indices, rows and RSD lists
                        // start empty.
                        _SigColReproTest = null;
                        _TableRows = null;
                        _CorrectedPeakArea.Clear();
                        _MigrationTime.Clear();

                        // stop timeout timer
                        _TimeOutTimer.Stop();

                        // stop signal transmitting
                        Instrument.SendCommand(CEModule, "RAWD:SIGMON 0");
                        // Turns off signal monitoring on the CE module and closes its raw data
                        // channel.
                        Instrument.SendCommand(CEModule, "RAWD:CSIGMON:REM");
                        Instrument.CloseChannel(CEModule, "RDSIGMON");

                        // Capture stays closed until the first injection-finished event.
                        _EvaluateSignal = false;
                        _MonitorStartRecordReceived = false;
                        _RecordCounter = -1;

                        // New result entries start as "n.a." until EvaluateResult fills them.
                        this._rsdPeakArea = this.TestResult.NAMEDVALUES.Add(Resources.Strings.RSDOfPeakArea, "n.a.", "");
                        this._rsdMigrationTime = this.TestResult.NAMEDVALUES.Add(Resources.Strings.RSDOfMigrationTime, "n.a.", "");

                        // test_time_out is in method steps minutes -> we've ms
                        _TimeOutTimer.Interval = 60000 * ConvertStringToDouble(this.Values["TestTimeOut"].VALUEVAL);

                        // Also minutes times 60000, i.e. milliseconds.
                        int prepareTimeOutInMs = (int)(60000 * ConvertStringToDouble(this.Values["PrepareTimeOut"].VALUEVAL));

                        // The timeouts above are method values in minutes converted to ms, e.g. 30
                        // gives 1,800,000. Failing to open the detector raw data channel aborts
                        // the test.
                        if (!Instrument.OpenChannel(DetectorModule, "RDSIGMON"))
                        {
                            // as long as connection is not closed, you've to proceed with 'non-avo'-Tests
                            AbortTest(Resources.Strings.UnableOpenRawDataChannel, TESTSTATUS.ABORTED);
                        }
                        else
                        {
                            LCReplyData replyData;
                            // Monitoring is switched off, configured, then switched on again as
                            // the last command.
                            replyData = Instrument.SendCommand(DetectorModule, "RAWD:SIGMON 0");
                            replyData = Instrument.SendCommand(DetectorModule, "RAWD:CSIGMON:SET 0");
                            replyData = Instrument.SendCommand(DetectorModule, "RAWD:SIGMON:TIME 10");

                            replyData = Instrument.SendCommand(DetectorModule, "RAWD:SIGMON 1");
                           
                        }

                        #region Cosy Modifications

                        // Fills $ParamNo placeholders with the event parameters above and
                        // $Inlet/$Outlet with the vials chosen for this test, so the events the
                        // handler and SendWaitEvent watch for come from these lists.
                        ReplaceVarInCosyList(3201, 3, "$ParamNo", _PrepCEStartedEVParam);
                        SetVialInCosyList(3201, 9, "$Inlet", _UsedVialsList["VialB"]);
                        SetVialInCosyList(3201, 10, "$Outlet", _UsedVialsList["VialC"]);
                        ReplaceVarInCosyList(3201, 15, "$ParamNo", _PrepCEFinishedEVParam);


                        ReplaceVarInCosyList(3202, 3, "$ParamNo", _PrepDADStartedEVParam);
                        ReplaceVarInCosyList(3202, 7, "$ParamNo", _PrepDADFinishedEVParam);

                        ReplaceVarInCosyList(200, 3, "$ParamNo", _PrecondStartedEVParam);
                        SetVialInCosyList(200, 4, "$Inlet", _UsedVialsList["VialB"]);
                        SetVialInCosyList(200, 4, "$Outlet", _UsedVialsList["VialA"]);
                        ReplaceVarInCosyList(200, 5, "$ParamNo", _PrecondFinishedEVParam);

                        ReplaceVarInCosyList(300, 3, "$ParamNo", _InjectStartedEVParam);
                        // List 300 gets two inlet/outlet pairs, one per entry argument.
                        SetVialInCosyList(300, 4, "$Inlet", _UsedVialsList["VialE"]);
                        SetVialInCosyList(300, 4, "$Outlet", _UsedVialsList["VialC"]);
                        SetVialInCosyList(300, 5, "$Inlet", _UsedVialsList["VialB"]);
                        SetVialInCosyList(300, 5, "$Outlet", _UsedVialsList["VialC"]);
                        ReplaceVarInCosyList(300, 6, "$ParamNo", _InjectFinishedEVParam);

                        ReplaceVarInCosyList(400, 3, "$ParamNo", _PostcondStartedEVParam);
                        ReplaceVarInCosyList(400, 5, "$ParamNo", _PostcondFinishedEVParam);

                        #endregion

                        #region Подготовка модулей к запуску
                        //---------------- CE module ------------------------------

                        // download new signal monitoring configuration to CE
                        // download cosys for preconditioning, postconditioning and prerun.
                        Instrument.CosyLists[3201].Download(CEModule);
                        // Starts list 3201 and waits up to the prepare timeout for event 00300
                        // with the CE-finished parameter 3299.
                        LCReplyData reply = SendWaitEvent(CEModule, "COSY:STRT 3201", prepareTimeOutInMs, "00300,3299");

                        // On timeout the list is stopped before aborting; a rejected command
                        // aborts without stopping it.
                        if (this.CheckForTimeout(reply))
                        {
                            Instrument.SendCommand(CEModule, "Cosy:stop 3201");
                            AbortTest(Resources.Strings.TimeoutOccuredWhilePreparingInstrument, TESTSTATUS.ABORTED);
                        }
                        else if (!reply.IsAcceptedCommand)
                        {
                            AbortTest(reply.CodeDescriptionLocalized, TESTSTATUS.ABORTED);
                        }
                        else
                        {
                            //---------------- Detector module ------------------------------
                            // download new signal monitoring configuration to CE
                            // download cosys for preconditioning, postconditioning and prerun.

                            Instrument.CosyLists[3202].Download(DetectorModule);
                            // The detector list runs only after the CE list succeeded, and waits
                            // for parameter 3298.
                            reply = SendWaitEvent(DetectorModule, "COSY:STRT 3202", prepareTimeOutInMs, "00300,3298");

                            if (this.CheckForTimeout(reply))
                            {
                                Instrument.SendCommand(DetectorModule, "Cosy:stop 3202");
                                AbortTest(Resources.Strings.TimeoutOccuredWhilePreparingDetector, TESTSTATUS.ABORTED);
                            }
                            else if (!reply.IsAcceptedCommand)
                            {
                                AbortTest(reply.CodeDescriptionLocalized, TESTSTATUS.ABORTED);
                            }                            
                            else
                            {
                                // download COSYs used in this test                       
                                Instrument.CosyLists[200].Download(CEModule);                                
                                // The analysis lists are downloaded only after both preparations
                                // succeed; PerformNextStep then enters Analysis_0.
                                Instrument.CosyLists[300].Download(CEModule);                               
                                Instrument.CosyLists[400].Download(CEModule);

                                this.SetTestInformation(Resources.Strings.InstrumentPreparationCompleted);

                                Procedure.PerformNextStep();
                            }
                            #endregion
                        }                        
                        break;
                    }
                // Each Analysis step only starts a run; the next step follows from the CE
                // end-of-run event in the event handler.
                case (int)ProcedureSteps.Analysis_0:
                    {
                        StartAnalysis();
                        break;
                    }
                case (int)ProcedureSteps.Analysis_1:
                    {
                        StartAnalysis();
                        break;
                    }
                case (int)ProcedureSteps.Analysis_2:
                    {
                        StartAnalysis();
                        break;
                    }
                case (int)ProcedureSteps.Analysis_3:
                    {
                        StartAnalysis();
                        break;
                    }
                case (int)ProcedureSteps.Analysis_4:
                    {
                        StartAnalysis();
                        break;
                    }
                case (int)ProcedureSteps.Analysis_5:
                    {
                        StartAnalysis();
                        break;
                    }
                case (int)ProcedureSteps.EvaluateResult:
                    {
                        // Final evaluation over all stored peaks; with index 7 it finishes or
                        // fails automation.
                        EvaluateResult();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
    }
}
