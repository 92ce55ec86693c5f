/*
 * Drives a 34401A meter over a serial port and turns its comma-separated readings into timed
 * batches for the base class event. OpenChannel opens the port, resets the meter, confirms its ID
 * and drains its error queue; ConfigInstrument sends setup commands. StartMeasurement writes the
 * first READ?, starts GetSerialData on a background thread and starts the batch timer. The reader
 * appends values to _DataPoints under lock(this), and the timer passes them on. StopMeasurement
 * only clears _MeasureInProgress; CloseChannel then waits for the reader before closing the port.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Timers;

namespace G7101A
{
    class Multimeter34401A : Multimeter
    {
        private System.IO.Ports.SerialPort _ComPort;
        /// <summary>
        /// A new thread is created by each StartMeasurement call. CloseChannel joins it before the
        /// port is closed.
        /// </summary>
        private System.Threading.Thread SerialDataReceivedThread;
        
        public Multimeter34401A(string ComPort) : base(ComPort)
        {
        }

        protected override void _RaiseEventTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The copy is taken under the lock, and only the copied values are removed later, so
            // samples added in between are kept for the next batch.
            double[] TPoints;
            lock (this)
            {
                TPoints = _DataPoints.ToArray();
            }
            _NoOfValues += TPoints.GetLength(0);
            _TimeCounter += _RaiseEventTimer.Interval;
            // If no values have been counted so far, nothing is removed or raised.
            if (_NoOfValues == 0) return;
            lock (this)
            {
                _DataPoints.RemoveRange(0, TPoints.Length);
            }
            // The interval is the total timer time divided by the total number of values counted
            // here. Example: a 1000 ms timer after three ticks and 150 values gives 3000 / 150 =
            // 20 ms per value.
            double Interval = _TimeCounter / _NoOfValues;
            DataReceived(TPoints, Interval * _IntervalCorrectionFactor, _IDString);
            // The timer is stopped only after a batch is delivered once the measurement has ended.
            if (_MeasureInProgress != true)
            {
                _RaiseEventTimer.Stop();
            }
        }

        /// <summary>
        /// The loop ends only when WatchDog exceeds 20. While measuring, ten empty reads trigger a
        /// new READ? and reset WatchDog, so the loop continues. After StopMeasurement, 21
        /// consecutive empty reads of about 50 ms each end the thread.
        /// </summary>
        private void GetSerialData()
        {
            Debug.WriteLine("ComPort_DataReceived");
            double Tdouble;
            string data = "";
            string LastData = "";
            //Reads the data from the com port
            int WatchDog = 0;
            while (true)
            {
                if (WatchDog > 20) { break; }
              try
              {
                  // LastData holds the unfinished last value of the previous read, so a number
                  // split across two reads is joined.
                  data = LastData + _ComPort.ReadExisting();
                  Debug.WriteLine("Read: " + data);
              } catch (Exception ex) {LogError(ex.ToString()); };


                //If data is complete send the next read command
              if ((data.EndsWith("\r\n") || WatchDog >= 10) && _MeasureInProgress == true)
              {
                  // A complete reply, or ten empty reads, triggers the next READ?. The write is
                  // retried until it succeeds or five attempts have failed.
                  WatchDog = 0;
                  bool SendFailed = false;
                  int SendTries = 0;
                  do
                  {
                      SendFailed = false;
                      try
                      {
                          _ComPort.WriteLine("READ?");
                          Thread.Sleep(150);
                      }
                      catch (Exception ex)
                      {
                          SendFailed = true;
                          SendTries += 1;
                          if (SendTries >= 5)
                          {
                              // After 5 failed writes the failure is logged and the measurement ends.
                              LogError("Tried to send the 'READ?' command to the instrument 5 times without success: " + ex.Message);
                              _MeasureInProgress = false;
                              SendFailed = false;
                          }
                      }
                  }
                  while (SendFailed == true);
              }

              //Callculate the watchdog
              if (data == "")
              {
                  WatchDog += 1;
                  Debug.WriteLine("WatchDog Increase");
                  Thread.Sleep(50);
              }
              else
              {
                  WatchDog = 0;
                  Debug.WriteLine("WatchDog 0");
                  // Example: "1.2,3.4,5." yields 1.2 and 3.4 now, and "5." is kept for the next
                  // read. The blanked entry and any unparsable text fail TryParse and are skipped.
                  // A value ending in \r\n still parses, because NumberStyles.Float allows
                  // trailing white space.
                  string[] dataArray = data.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                  if (data.EndsWith("\r\n") || data.EndsWith(","))
                  {
                      LastData = "";
                  }
                  else
                  {
                      LastData = dataArray[dataArray.GetLength(0) - 1];
                      dataArray[dataArray.GetLength(0) - 1] = "";
                  }

                  foreach (string actData in dataArray)
                  {
                      if (Double.TryParse(actData, NumberStyles.Float, CultureInfo.InvariantCulture, out Tdouble))
                      {
                          lock (this)
                          {
                              _DataPoints.Add(Tdouble);
                              Debug.WriteLine("Added_DP: " + Tdouble.ToString() + ";;" + actData);
                          }
                      }
                  }
              }
            }
        }

        /// <summary>
        /// Interval sets the batch timer until StartMeasurement overrides it. After reset and
        /// remote mode, the ID query is tried up to four times, each after the two-byte write and a
        /// 3 s wait. If no reply contains DeviceID, the method returns false. The error queue is
        /// then read until "No error" or five empty replies in a row. Reported errors are only
        /// logged, and the method returns true either way.
        /// </summary>
        public override bool OpenChannel(int Interval, string DeviceID)
        {
            _ComPort = new SerialPort(_Address, 9600, Parity.None, 8, StopBits.One);
            _RaiseEventTimer.Interval = Interval;
            _ComPort.DtrEnable = true;

            _DataPoints.Clear();
            try
            {
                _ComPort.Open();
            }
            catch (Exception ex)
            {
                ex.ToString();
                LogError("Failed to open serial port");
                return false;
            }
            _ComPort.WriteLine("*RST");
            Thread.Sleep(1000);                   //Wait 1 second to cooldown
            _ComPort.WriteLine("SYSTEM:REMOTE");
            Thread.Sleep(1000);                   //Wait 1 second to cooldown
            int WatchDog = 0;
            do
            {
                _ComPort.Write(new byte[] { 3, 13 }, 0, 2);
                Thread.Sleep(3000); //Wait 3 Seconds to clear all setting after the break
                _ComPort.DiscardInBuffer();
                _ComPort.WriteLine("*IDN?");
                Thread.Sleep(500);
                _IDString = _ComPort.ReadExisting();
                Thread.Sleep(300);
                if (_IDString.Contains(DeviceID))
                {
                    break;
                }
                else {
                    WatchDog += 1;
                    if (WatchDog > 3)
                    {
                        LogError("Failed to get Device ID or instrument has wrong ID");
                        return false;
                    }
                }
            }
            while (!_IDString.Contains(DeviceID));

            WatchDog = 0;
            string Error = "";
            do
            {
                _ComPort.DiscardInBuffer();
                _ComPort.WriteLine("SYSTEM:ERROR?");
                Thread.Sleep(300);
                Error = _ComPort.ReadExisting();
                if (Error.Contains("No error")) { break; }
                else if (Error == "") { WatchDog += 1; }
                else { WatchDog = 0; LogError("INSTRUMENT ERROR: " + Error); }
            }
            while (WatchDog < 5);
            Debug.WriteLine("OpenChannel");
            return true;

        }
        public override void CloseChannel()
        {
            // The reader exits only after its watchdog runs out, so Join can take about a second
            // after StopMeasurement. The port is closed only after that.
            if (_MeasureInProgress) { StopMeasurement(); }
            if (SerialDataReceivedThread != null)
            {
                SerialDataReceivedThread.Join();
            }
            if (_ComPort != null)
            {
                _ComPort.DtrEnable = false;
                _ComPort.Close();
                _ComPort = null;
            }
            _IDString = "";
        }
        public override bool ConfigInstrument (params string [] Commands)
        {
            // Each command is followed by a 500 ms pause; no reply is read or checked.
            if (_ComPort.IsOpen != true) { LogError("Can not config instrument while serial port is closed"); return false; }
            foreach (string actCommand in Commands)
            {
                _ComPort.WriteLine(actCommand);
                Thread.Sleep(500);
            }
            return true;
        }
        /// <summary>
        /// Leftover samples are cleared before _MeasureInProgress is set, so the reader's first
        /// values belong to the new run. The first READ? is written here; later ones come from the
        /// reader thread.
        /// </summary>
        public override bool StartMeasurement(int IntervalGetData)
        {
            _RaiseEventTimer.Interval = IntervalGetData;
            if (_ComPort.IsOpen != true) { LogError("Can not start measurement while serial port is closed"); return false; }
            _ComPort.Write(new byte[] {3,13}, 0, 2);
            Thread.Sleep(2000); //Wait 2 Seconds to clear all setting after the break
            _ComPort.DiscardInBuffer();
        
            _DataPoints.Clear();
            _MeasureInProgress = true;

            _ComPort.WriteLine("READ?");
            SerialDataReceivedThread = new Thread(new ThreadStart(GetSerialData));
            SerialDataReceivedThread.IsBackground = true;
            SerialDataReceivedThread.Start();
            _RaiseEventTimer.Start();
            Thread.Sleep(500);
            Debug.WriteLine("StartMeasurement");
            return true;
        }
        public override void StopMeasurement()
        {
            _MeasureInProgress = false;
        }
        
    }
}
