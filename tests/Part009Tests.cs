using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Agilent.LabDeviceToolkit.LC;
using Agilent.LabDeviceToolkit.Xml;
using Host;
using Xunit;

namespace Tests
{
    public class Part009Tests
    {
        private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "part009");

        /// <summary>Runs InitializeTestset and then the class, as the Host's runner does.</summary>
        private static List<LCBase> Run(string test, string device, string testSet = null)
        {
            return TestRunner.Run(new[] { "InitializeTestset", test }, device, testSet, new StringWriter());
        }

        /// <summary>The shipped device file with some lines added.</summary>
        private static string Device(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, File.ReadAllLines(Path.Combine(Data, "instrument.device")).Concat(lines));
            return path;
        }

        /// <summary>The shipped test set with one test's definition changed.</summary>
        private static string TestSet(string test, Action<XElement> change)
        {
            XDocument doc = XDocument.Load(TestRunner.DefaultTestSet(typeof(G7101A.InitializeTestset)));
            change(doc.Root.Elements("Test").First(t => (string)t.Attribute("class") == test));
            string path = Path.GetTempFileName();
            doc.Save(path);
            return path;
        }

        [Theory]
        [InlineData("CheckAmbientTemp")]
        [InlineData("StatusLED")]
        [InlineData("DetectorWarmUpLamp")]
        [InlineData("VialSensorCheck")]
        [InlineData("TrayVialPositioning")]
        [InlineData("SetInstrumentData")]
        [InlineData("CleanUpSystem")]
        public void ProcedurePassesOnAnInstrumentThatPasses(string test)
        {
            List<LCBase> run = Run(test, Path.Combine(Data, "instrument.device"));
            Assert.Equal(TESTSTATUS.PASSED, run[0].TestResult.STATUS);
            Assert.Equal(TESTSTATUS.PASSED, run[1].TestResult.STATUS);
        }

        [Fact]
        public void DoorSensorsPassWhenCoverAndDoorOpenAndClose()
        {
            Assert.Equal(TESTSTATUS.PASSED, Run("DoorSensors", Path.Combine(Data, "doorsensors.device"))[1].TestResult.STATUS);
        }

        [Fact]
        public void InitializeTestsetFailsWhenTheDetectorIsMissing()
        {
            string device = Path.GetTempFileName();
            File.WriteAllLines(device, File.ReadAllLines(Path.Combine(Data, "instrument.device")).Where(l => !l.StartsWith("module G1315C")));
            List<LCBase> run = Run("CleanUpSystem", device);
            Assert.Equal(TESTSTATUS.ERROR, run[0].TestResult.STATUS);
            Assert.Null(run[1].Automation.GetGlobalInformation("DetectorModule"));
            Assert.Equal(TESTSTATUS.ERROR, run[1].TestResult.STATUS);
        }

        [Theory]
        [InlineData("28", TESTSTATUS.PASSED, true)]
        [InlineData("28.5", TESTSTATUS.FAILED, false)]
        [InlineData("17.9", TESTSTATUS.FAILED, false)]
        public void AmbientTemperatureIsComparedWithItsLimit(string temperature, TESTSTATUS status, bool valid)
        {
            string device = Path.GetTempFileName();
            File.WriteAllLines(device, File.ReadAllLines(Path.Combine(Data, "instrument.device")).Select(l => l.StartsWith("reply G7150A act:leak?") ? "reply G7150A act:leak? => " + temperature : l));
            LCBase test = Run("CheckAmbientTemp", device)[1];
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Equal(valid, test.TestResult.NAMEDVALUES.Single().ISVALID);
        }

        [Fact]
        public void AmbientTemperatureComesFromTheExternalSensor()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread sensor = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadByte();
                    Send(stream, "ok");
                    while (stream.ReadByte() != '\n') { }
                    Send(stream, "\n2026-01-01\t12:00\tS1:24.25C".PadRight(36));
                    Thread.Sleep(500);
                }
            });
            sensor.IsBackground = true;
            sensor.Start();
            string testSet = TestSet("CheckAmbientTemp", t =>
            {
                t.Elements("Value").Single(v => (string)v.Attribute("name") == "UseExternalTempSensor").Value = "YES";
                t.Elements("Value").Single(v => (string)v.Attribute("name") == "ExtTempSensorPort").Value = port.ToString();
            });
            LCBase test = Run("CheckAmbientTemp", Path.Combine(Data, "instrument.device"), testSet)[1];
            sensor.Join(TimeSpan.FromSeconds(10));
            listener.Stop();
            Assert.Equal(TESTSTATUS.PASSED, test.TestResult.STATUS);
            Assert.Equal("24.25", test.TestResult.NAMEDVALUES.Last().VALUE);
            Assert.Equal("0.75", test.TestResult.NAMEDVALUES.Single(v => v.NAME == "ExternalInternaltTempSensorDifference").VALUE);
        }

        private static void Send(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        [Fact]
        public void StepsRunInOrderAndAnOperatorNoFailsAtThatStep()
        {
            string device = Path.GetTempFileName();
            File.WriteAllLines(device, File.ReadAllLines(Path.Combine(Data, "instrument.device")).Where(l => !l.StartsWith("answer")).Concat(new[] { "answer Yes", "answer No" }));
            LCBase test = Run("StatusLED", device)[1];
            Assert.Equal(TESTSTATUS.FAILED, test.TestResult.STATUS);
            Assert.Equal(new[] { "Green state passed", "Yellow state failed. Test aborted" }, test.Log.Skip(1).Select(l => l.Text).ToArray());
        }

        [Fact]
        public void RunningPastTheLastStepPasses()
        {
            string testSet = TestSet("StatusLED", t => t.Elements("Step").Last().Remove());
            LCBase test = Run("StatusLED", Path.Combine(Data, "instrument.device"), testSet)[1];
            Assert.Equal(TESTSTATUS.PASSED, test.TestResult.STATUS);
            Assert.DoesNotContain(test.Log, l => l.Text == "Red state passed");
        }

        [Fact]
        public void AnAbortedTestTakesNoFurtherStep()
        {
            string device = Device("reply G7150A act:nrdy? => 1048576", "answer Cancel");
            File.WriteAllLines(device, File.ReadAllLines(device).Where(l => !l.StartsWith("answer Yes")));
            LCBase test = Run("DoorSensors", device)[1];
            Assert.Equal(TESTSTATUS.ABORTED, test.TestResult.STATUS);
            Assert.Equal(0, test.Procedure.CurrentStepIndex);
            Assert.Single(Agilent.LabDeviceToolkit.Windows.Forms.OperatorAnswers.Transcript);
        }

        [Fact]
        public void AMoveThatTimesOutEndsTheTrayTestAtOnce()
        {
            string device = Path.GetTempFileName();
            File.WriteAllLines(device, File.ReadAllLines(Path.Combine(Data, "instrument.device")).Select(l => l.StartsWith("event G7150A tray:movevial") ? "event G7150A tray:movevial 4,50 => EV 15510" : l));
            Stopwatch watch = Stopwatch.StartNew();
            LCBase test = Run("TrayVialPositioning", device)[1];
            Assert.Equal(TESTSTATUS.ABORTED, test.TestResult.STATUS);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void AMissingModuleTestValueMeansTheReadinessChecksRun()
        {
            string device = Device();
            File.WriteAllLines(device, File.ReadAllLines(device).Select(l => l == "reply G7150A act:nrdy? => 0" ? "reply G7150A act:nrdy? => 1048576" : l));
            string without = TestSet("SetInstrumentData", t => t.Elements("Value").Where(v => (string)v.Attribute("name") == "IsModuleTest").Remove());
            Assert.Equal(TESTSTATUS.ERROR, Run("SetInstrumentData", device, without)[1].TestResult.STATUS);
            string moduleTest = TestSet("SetInstrumentData", t => t.Elements("Value").Single(v => (string)v.Attribute("name") == "IsModuleTest").Value = "YES");
            Assert.Equal(TESTSTATUS.PASSED, Run("SetInstrumentData", device, moduleTest)[1].TestResult.STATUS);
        }

        [Fact]
        public void MonitorValuesAfterTheEndAreIgnored()
        {
            LCBase test = Run("DetectorWarmUpLamp", Device("actual G1315C moni:strt * => ACT:CNT \"D_ON\",1,700"))[1];
            Assert.Equal(TESTSTATUS.PASSED, test.TestResult.STATUS);
            Assert.Equal("650.00", test.TestResult.NAMEDVALUES.Single().VALUE);
        }

        [Fact]
        public void ATestThatNeitherEndsNorMovesEndsAsAnError()
        {
            string device = Device("timeout 1");
            File.WriteAllLines(device, File.ReadAllLines(device).Select(l => l.StartsWith("actual G1315C") ? "actual G1315C moni:strt * => ACT:CNT \"D_ON\",1,300" : l));
            LCBase test = Run("DetectorWarmUpLamp", device)[1];
            Assert.Equal(TESTSTATUS.ERROR, test.TestResult.STATUS);
            Assert.Contains("neither ended nor moved", test.TestResult.COMMENT);
        }

        // Detector procedures and high-voltage supply procedures

        /// <summary>Runs the procedures (class names or entry numbers) as one run; the last one's test.</summary>
        private static LCBase RunInOrder(string device, string testSet, params string[] tests)
        {
            return TestRunner.Run(tests, device, testSet, new StringWriter()).Last();
        }

        /// <summary>A device file of tests/data/part009 with its lines changed.</summary>
        private static string DeviceFile(string name, Func<string, string> change = null)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, File.ReadAllLines(Path.Combine(Data, name)).Select(change ?? (l => l)));
            return path;
        }

        [Theory]
        [InlineData("210 -629 420 -105", TESTSTATUS.PASSED, "Baseline deflection mech shock OK", "0.30", true)]
        [InlineData("210 -12000 420 -105", TESTSTATUS.ERROR, "Baseline deflection mech shock not OK", "5.72", false)]
        public void CassetteInsertionMeasuresTheBaselineDeflection(string points, TESTSTATUS status, string message, string deflection, bool valid)
        {
            string device = DeviceFile("DetectorCassetteInsertion.device", l => l.Replace("210 -629 420 -105", points));
            LCBase test = RunInOrder(device, null, "InitializeTestset", "FillTray", "DetectorCassetteInsertion");
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            NAMEDVALUE value = test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Measured baseline deflection");
            Assert.Equal(deflection, value.VALUE);
            Assert.Equal(valid, value.ISVALID);
        }

        [Theory]
        [InlineData("45", "2505", TESTSTATUS.PASSED, "Noise drift temp stab OK", "0.10", true)]
        [InlineData("45", "2560", TESTSTATUS.FAILED, "DAD temp min max diff not OK", "0.60", false)]
        [InlineData("44", "2505", TESTSTATUS.PASSED, "Noise drift temp stab OK", "0.10", true)]
        [InlineData("44", "2560", TESTSTATUS.FAILED, "DAD temp min max diff not OK", "0.60", false)]
        public void NoiseDriftTemperatureChecksTheDetectorTemperature(string entry, string temperature, TESTSTATUS status, string message, string range, bool valid)
        {
            string device = DeviceFile("DetectorNoiseDriftTemperature.device", l => l.StartsWith("signal G1315C strs 2802 => 11") ? "signal G1315C strs 2802 => 11 120000 100 2500 " + temperature + " 2510 2505 2500" : l);
            LCBase test = RunInOrder(device, null, "InitializeTestset", entry);
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            Assert.Equal("650", test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Elapsed d2warmup time").VALUE);
            Assert.Equal(new[] { "0.01", "0.00", "0.01", "0.00" }, new[] { "Signal1Drift", "Signal1Noise", "Signal2Drift", "Signal2Noise" }.Select(n => test.TestResult.NAMEDVALUES.Single(v => v.NAME == n).VALUE).ToArray());
            NAMEDVALUE value = test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Temperature range");
            Assert.Equal(range, value.VALUE);
            Assert.Equal(valid, value.ISVALID);
            Assert.Equal(5, test.TestResult.SIGNALS.Single(s => s.NAME == "Detector temperature").GetSignalDataY().Length);
        }

        [Theory]
        [InlineData("300", TESTSTATUS.PASSED, "All monitored values are within the limits", "300.14", true)]
        [InlineData("320", TESTSTATUS.FAILED, "Current out of limits", "320.14", false)]
        public void HVSupplyCurrentJudgesTheInstrumentsCurrent(string current, TESTSTATUS status, string message, string mean, bool valid)
        {
            string device = DeviceFile("HVSupplyCurrent.device", l => l.StartsWith("signal G7150A STRS 3901 => 1 ") ? l.Replace(" 299", " " + (int.Parse(current) - 1)).Replace(" 300", " " + current).Replace(" 301", " " + (int.Parse(current) + 1)) : l);
            LCBase test = RunInOrder(device, null, "InitializeTestset", "FillTray", "37");
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            Assert.Equal("1.50", test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Calculated rise time").VALUE);
            NAMEDVALUE value = test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Measured mean current");
            Assert.Equal(mean, value.VALUE);
            Assert.Equal(valid, value.ISVALID);
        }

        [Theory]
        [InlineData("1000 0 0 6000", TESTSTATUS.PASSED, "All monitored values are within the limits", "1.50", true)]
        [InlineData("1000 0 0 2000 4000 6000", TESTSTATUS.FAILED, "Rise time out of limit", "4.50", false)]
        public void HVSupplyPowerJudgesTheInstrumentsPower(string rise, TESTSTATUS status, string message, string riseTime, bool valid)
        {
            string device = DeviceFile("HVSupplyPower30kV.device", l => l.Replace("1000 0 0 6000", rise));
            LCBase test = RunInOrder(device, null, "InitializeTestset", "FillTray", "41");
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            NAMEDVALUE value = test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Calculated rise time");
            Assert.Equal(riseTime, value.VALUE);
            Assert.Equal(valid, value.ISVALID);
            if (valid)
                Assert.Equal("6.00", test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Measured mean power").VALUE);
        }

        [Theory]
        [InlineData(true, TESTSTATUS.PASSED, "All monitored values are within the limits")]
        [InlineData(false, TESTSTATUS.FAILED, "Failed to open channel to multimeter")]
        public void HVSupplyPowerTakesTheMultimetersReadings(bool meterOn, TESTSTATUS status, string message)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            List<string> commands = new List<string>();
            Thread meter = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    StreamReader reader = new StreamReader(client.GetStream());
                    StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                    int reads = 0;
                    for (string command; (command = reader.ReadLine()) != null; commands.Add(command))
                        if (command == "*IDN?")
                            writer.WriteLine("Agilent Technologies,34410A,MY00000001,2.35");
                        else if (command == "SYSTEM:ERROR?")
                            writer.WriteLine("+0,\"No error\"");
                        else if (command == "READ?")
                            writer.WriteLine(++reads >= 2 && reads <= 9 ? "0.01662,0.01664,0.01666,0.01664,0.01664" : "0,0,0,0,0");
                }
            });
            meter.IsBackground = true;
            if (meterOn)
                meter.Start();
            else
                listener.Stop();
            string testSet = TestSet("HVSupplyPower", t =>
            {
                t.Elements("Value").Single(v => (string)v.Attribute("name") == "TimeToTest").Value = "1";
                t.Add(new XElement("Value", new XAttribute("name", "MultimeterPort"), "TCPIP::127.0.0.1::" + port + "::SOCKET"));
            });
            LCBase test = RunInOrder(DeviceFile("HVSupplyPower15kV.device"), testSet, "InitializeTestset", "FillTray", "38");
            listener.Stop();
            if (meterOn)
                meter.Join(TimeSpan.FromSeconds(10));
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            if (meterOn)
            {
                Assert.Equal(new[] { "*RST", "*IDN?", "SYSTEM:ERROR?", "CONF:VOLT:DC", "Sample:COUNT 100", "VOLT:NPLCYCLES 1", "READ?" }, commands.Take(7).ToArray());
                Assert.Equal("3.05", test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Measured mean power").VALUE);
                Assert.Equal("0.01", test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Measured power stability").VALUE);
                Assert.True(test.TestResult.SIGNALS.Single(s => s.NAME == "External power").GetSignalDataY().Length >= 30);
            }
        }
    }
}
