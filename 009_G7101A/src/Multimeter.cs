/*
 * Reads values from a GPIB multimeter on a background thread and passes them to subscribers in
 * batches on a timer. The abstract Multimeter holds the shared buffer, the error list and the
 * batch timer, while Multimeter34410A implements the instrument protocol. Callers use OpenChannel
 * first, which connects, resets and checks the identity, then StartMeasurement, which starts the
 * reader thread GetData and the timer. GetData appends parsed values to _DataPoints under
 * lock(this), and each timer tick removes the values present at that moment and raises
 * DataReceivedEvent with them. StopMeasurement only clears _MeasureInProgress; CloseChannel waits
 * for the reader and releases the connection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Globalization;


namespace G7101A
{
    /// <summary>
    /// Class provides an basic instance interface to access a multimeter instrument over GPIB.
    /// It supportes multiple instances to communicate with multiple instruments.
    /// </summary>
    internal abstract class Multimeter
    {
        #region eventhandling
        /// <summary>
        /// Raised from the timer thread through DataReceived. A subscriber must be attached before
        /// measuring starts, because invoking a null delegate throws.
        /// </summary>
        public event DateReceivedEventHandler DataReceivedEvent;

        public delegate void DateReceivedEventHandler(object sender, DataReceivedEventArgs e);

        public class DataReceivedEventArgs : EventArgs
        {
            private double[] _Points;
            private double _Interval;
            private string _InstrumentID;
            public DataReceivedEventArgs(double[] DataPoints, double ActInterval, string ActIDString)
            {
                _Points = DataPoints;
                _Interval = ActInterval;
                _InstrumentID = ActIDString;
            }

            public double[] Data
            {
                get { return _Points; }
            }
            public double Interval
            {
                get { return _Interval; }
            }
            public string InstrumentID
            {
                get { return _InstrumentID; }
            }
        }
        #endregion

        #region variables

        /// <summary>
        /// Multiplied onto each computed sample interval before it is passed to subscribers.
        /// </summary>
        protected const double _IntervalCorrectionFactor = 1.002470;

        /// <summary>
        /// Sum of timer intervals in milliseconds and count of values delivered. Both grow across
        /// ticks and are reset only in the constructor.
        /// </summary>
        protected double _TimeCounter;
        protected int _NoOfValues;

        protected List<string> _ErrorMessage;
        protected string _IDString;
        /// <summary>
        /// Shared between the reader thread and the timer thread; the derived class guards it with
        /// lock(this).
        /// </summary>
        protected List<double> _DataPoints;
        protected bool _MeasureInProgress;

        protected System.Timers.Timer _RaiseEventTimer;

        protected string _Address;
        #endregion

        #region constructor

        public Multimeter(string address)
        {

            _Address = address;
            // Ticks every 1000 ms until OpenChannel or StartMeasurement sets another interval.
            _RaiseEventTimer = new System.Timers.Timer(1000);
            _RaiseEventTimer.Elapsed += new System.Timers.ElapsedEventHandler(_RaiseEventTimer_Elapsed);
            _DataPoints = new List<double>();
            _ErrorMessage = new List<string>();
            _MeasureInProgress = false;
            _IDString = "";
            _TimeCounter = 0.0;
            _NoOfValues = 0;
        }

        #endregion

        #region public methods
        /// <summary>
        /// Start the reading of the instrument.
        /// <paramref name="IntervalGetData">In milliseconds</paramref>
        /// </summary>
        public abstract bool StartMeasurement(int IntervalGetData);
        public abstract void StopMeasurement();

        public abstract bool OpenChannel(int Interval, string DeviceID);

        protected abstract void _RaiseEventTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e);

        public abstract bool ConfigInstrument(params string[] Commands);

        public abstract void CloseChannel();


        public string IDString
        {
            get
            {
                return this._IDString;
            }
        }
        #endregion

        #region private methods
        protected void DataReceived(double[] DataPoints, double ActInterval, string ActIDString)
        {
            this.DataReceivedEvent(this, new DataReceivedEventArgs(DataPoints, ActInterval, ActIDString));
        }

        protected void LogError(string NewError)
        {
            // A message already in the list is not added again, so a repeating failure is recorded
            // once.
            if (this._ErrorMessage.Contains(NewError)) return;
            this._ErrorMessage.Add(NewError);
            
        }

        public List<string> QueryErrors()
        {
            // Returns the list itself, so later LogError calls show up in what the caller holds.
            return this._ErrorMessage;
        }

        #endregion
    }

    internal class Multimeter34410A : Multimeter
    {
        Thread DataReceiveThread;

        private Agilent.TMFramework.InstrumentIO.DirectIO _MultiMeter;

        #region constructor
        public Multimeter34410A(string address) : base(address)
        {

        }
        #endregion

        /// <summary>
        /// Runs on a thread-pool thread for each timer tick. It builds the batch, derives the
        /// interval and raises the event.
        /// </summary>
        protected override void _RaiseEventTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            double[] arrPts;

            // The copy is taken under the lock, and only the copied values are removed later, so
            // values appended by GetData in between are kept for the next batch.
            lock (this)
            {
                arrPts = _DataPoints.ToArray();
            }
            // Interval derivation: with a 1000 ms timer and 30 values on each of three ticks,
            // _TimeCounter is 3000 and _NoOfValues is 90, giving 33.33 ms before the correction
            // factor.
            _NoOfValues += arrPts.Length;
            _TimeCounter += _RaiseEventTimer.Interval;

            // While nothing has ever been received, no event is raised and the stop check below is
            // not reached.
            if (_NoOfValues == 0) return;

            lock (this)
            {
                _DataPoints.RemoveRange(0, arrPts.Length);
            }

            double Interval = _TimeCounter / (double)_NoOfValues;

            DataReceived(arrPts, Interval * _IntervalCorrectionFactor, _IDString);

            // The timer stops on the first tick that delivers data after measuring has ended, so
            // values read last are still sent.
            if (!_MeasureInProgress)
            {
                _RaiseEventTimer.Stop();
            }
        }

        private void GetData()
        {
            double tempval;
            string result = "";
            int WatchDog = 0;
            // Each run of ten empty reads resends READ? and resets WatchDog, so in practice the
            // loop ends when _MeasureInProgress turns false.
            while (WatchDog <= 20 && _MeasureInProgress)
            {
                try
                {
                    result = _MultiMeter.Read();
                    Debug.WriteLine("Read: " + result);
                    
                }
                catch(Exception e)
                {
                    // A failed read counts as an empty reply and advances the watchdog.
                    LogError(e.ToString());
                    result = "";
                }
           

                // After ten empty reads the query is sent again, in case the earlier one produced
                // no answer.
                if (WatchDog >= 10 && _MeasureInProgress)
                {
                    WatchDog = 0;
                    bool OK = false;
                    int errcnt = 0;
                    // Up to 5 write attempts. The fifth failure is logged and ends the measurement.
                    do
                    {
                        // OK set to true means retry. A successful write leaves it false and ends
                        // the loop.
                        OK = false;
                        try
                        {
                            _MultiMeter.WriteLine("READ?");
                            Thread.Sleep(150);
                        }
                        catch(Exception e)
                        {
                            OK = true;
                            errcnt++;
                            if (errcnt >= 5)
                            {
                                LogError("Tried to send the 'READ?' command to the instrument 5 times without success: " + e.Message);
                                _MeasureInProgress = false;
                                OK = false;
                            }
                        }

                    } while (OK);
                }

                if (result == "")
                {
                    WatchDog++;
                    Debug.WriteLine("WatchDog Increase");
                    Thread.Sleep(50);
                }
                else 
                {
                    WatchDog = 0;
                    Debug.WriteLine("WatchDog 0");
                    // A reply such as "1.2E+00,4.5E-01" yields two values. Parts that do not parse
                    // with the invariant culture are skipped.
                    string[] arrVal =
                        result.Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string strval in arrVal)
                    {
                        if (double.TryParse(strval, NumberStyles.Float, CultureInfo.InvariantCulture, out tempval))
                        {
                            lock (this)
                            {
                                _DataPoints.Add(tempval);
                                Debug.WriteLine("Added_DP: " + tempval.ToString() + ";;" + strval);
                            }
                        }
                    }
                    WatchDog = 0; 

                    bool OK = false;
                    int errcnt = 0;
                    // Each parsed reply is followed by a new READ?, so the next Read has a pending
                    // query. The write is tried up to five times, as above.
                    do
                    {
                        OK = false;
                        try
                        {
                            _MultiMeter.WriteLine("READ?");
                            Thread.Sleep(150);
                        }
                        catch(Exception e)
                        {
                            OK = true;
                            errcnt++;
                            if (errcnt >= 5)
                            {
                                LogError("Tried to send the 'READ?' command to the instrument 5 times without success: " + e.Message);
                                _MeasureInProgress = false;
                                OK = false;
                            }
                        }
                    } while (OK);
                    
                }
            }
            
        }

        #region method overrides

        public override bool OpenChannel(int Interval, string DeviceID)
        {
            // The connection is tried twice: after a first failure it waits five seconds, and a
            // second failure returns false.
            bool tries = false;
            int cycle;
            do {

                try
                {
                    _MultiMeter = new Agilent.TMFramework.InstrumentIO.DirectIO(_Address, true);
                    _MultiMeter.AutoFlush = true;
                }
                catch
                {
                    if (tries)
                        return false;

                    tries = true;
                    Thread.Sleep(5000);
                    continue;
                }

                break;

            } while (true);

            _RaiseEventTimer.Interval = Interval;
            _DataPoints.Clear();

            // Resets the instrument before checking its identity.
            _MultiMeter.WriteLine("*RST");
            Thread.Sleep(1000);
            // The identity is queried up to four times. After the fourth reply without DeviceID,
            // the failure is logged and false is returned.
            cycle = 0;
            do
            {
                _MultiMeter.Clear();
                Thread.Sleep(3000);
                _MultiMeter.WriteLine("*IDN?");
                Thread.Sleep(500);
                _IDString = _MultiMeter.Read();
                Thread.Sleep(300);

                if (_IDString.Contains(DeviceID))
                    break;

                cycle++;
                if (cycle > 3)
                {
                    LogError("Failed to get Device ID or instrument has wrong ID");
                    return false;
                }
            } while (!_IDString.Contains(DeviceID));

            // Reads the instrument error queue until "No error" or five consecutive empty replies.
            // Each non-empty error is logged and restarts the count, and the method returns true
            // in every case.
            cycle = 0;
            string error = "";
            do
            {
                _MultiMeter.Clear();
                _MultiMeter.WriteLine("SYSTEM:ERROR?");
                Thread.Sleep(300);
                error = _MultiMeter.Read();

                if (error.Contains("No error"))
                    break;

                if (error == "") cycle++;
                else
                {
                    cycle = 0;
                    LogError("INSTRUMENT ERROR: " + error);
                }

            } while (cycle < 5);
            
            Debug.WriteLine("OpenChannel");
            return true;
        }

        public override void CloseChannel()
        {
            // Clearing the flag lets GetData leave its loop, and Join then waits for the thread
            // before the connection is disposed under it.
            if (_MeasureInProgress)
            {
                StopMeasurement();
            }

            if (DataReceiveThread != null)
            {
                // we stopped reading, need to wait until thread finished ...
                DataReceiveThread.Join();
            }

            if (_MultiMeter != null)
            {
                _MultiMeter.Clear();
                _MultiMeter.Dispose();
                _MultiMeter = null;
            }

            _IDString = "";
        }

        /// <summary>
        /// Starts the instrument to read new datapoints.
        /// </summary>
        /// <param name="IntervalGetData">In milliseconds</param>
        public override bool StartMeasurement(int IntervalGetData)
        {
            // Requires a successful OpenChannel, since _MultiMeter is used directly. The first
            // READ? is sent before the reader thread starts, so its first Read has a query to
            // answer.
            _RaiseEventTimer.Interval = IntervalGetData;
            _MultiMeter.Clear();
            Thread.Sleep(2000);
            _DataPoints.Clear();
            
            _MeasureInProgress = true;
            _MultiMeter.WriteLine("READ?");

            DataReceiveThread = new Thread(new ThreadStart(GetData));
            DataReceiveThread.IsBackground = true;
            DataReceiveThread.Start();
            _RaiseEventTimer.Start();
            Thread.Sleep(500);
            Debug.WriteLine("StartMeasurement");

           
            return true;
        }

        /// <summary>
        /// Stops the instrument returing new datapoints.
        /// </summary>
        public override void StopMeasurement()
        {
            // Only clears the flag. The reader thread exits at its next loop check, and the timer
            // stops after delivering the remaining values.
            if (_MeasureInProgress)
            {
                _MeasureInProgress = false;
            }
        }

        public override bool ConfigInstrument(params string[] Commands)
        {
            // Sends each command with a 500 ms pause and always returns true.
            foreach (string strCommand in Commands)
            {
                _MultiMeter.WriteLine(strCommand);
                Thread.Sleep(500);                
            }
            return true;
        }
        #endregion
    }
   
}
