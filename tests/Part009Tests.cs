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

        // Part 009: the injection/replenishment pressure (IRP) procedures run to their verdicts

        /// <summary>Runs InitializeTestset, CheckAmbientTemp, FillTray and the test-set entry, as the Host does; the entry's test.</summary>
        private static LCBase RunIrp(string entry, string device, string testSet = null)
        {
            return TestRunner.Run(new[] { "InitializeTestset", "CheckAmbientTemp", "FillTray", entry }, device, testSet, new StringWriter())[3];
        }

        /// <summary>The procedure's device file with its lines changed (or lines added).</summary>
        private static string IrpDevice(string file, Func<string, string> change, params string[] added)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, File.ReadAllLines(Path.Combine(Data, file)).Select(change).Concat(added));
            return path;
        }

        private static string[] IrpValues(LCBase test)
        {
            return test.TestResult.NAMEDVALUES.Select(v => v.VALUE).ToArray();
        }

        [Fact]
        public void IrpLevelSensingPassesOnItsVacuumsAndFillDropAndFailsOnALevelVacuumOutOfLimits()
        {
            LCBase good = RunIrp("7", Path.Combine(Data, "irplevelsensing.device"));
            Assert.Equal(TESTSTATUS.PASSED, good.TestResult.STATUS);
            Assert.Equal("Sys press reached switch off press drop fill OK", good.Log.Last().Text);
            Assert.Equal(new[] { "-350.00", "-5.00", "160.00" }, IrpValues(good));
            LCBase bad = RunIrp("7", IrpDevice("irplevelsensing.device", l => l.Replace("-350", "-200")));
            Assert.Equal(TESTSTATUS.FAILED, bad.TestResult.STATUS);
            Assert.Equal("Replenish level sensor vacuum out of limits", bad.TestResult.COMMENT);
            Assert.False(bad.TestResult.NAMEDVALUES.Single(v => v.VALUE == "-200.00").ISVALID);
        }

        [Fact]
        public void IrpPrepareSystemCleansTheTubesAndErrsWhenThePressureDoesNotStart()
        {
            LCBase good = RunIrp("12", Path.Combine(Data, "irppreparesystem.device"));
            Assert.Equal(TESTSTATUS.PASSED, good.TestResult.STATUS);
            Assert.Equal("All bottles empty and without press vac", good.Log.Last().Text);
            Assert.Equal(new[] { 0.0, 500, 1000 }, good.TestResult.SIGNALCOLLECTIONS.Single().SIGNALS[0].GetSignalDataY());
            LCBase bad = RunIrp("12", IrpDevice("irppreparesystem.device", l => l, "reply G7150A prsc 1 => ERROR 17 Pressure control not available"));
            Assert.Equal(TESTSTATUS.ERROR, bad.TestResult.STATUS);
            Assert.Equal("Cleaning tubes error", bad.TestResult.COMMENT);
        }

        [Fact]
        public void IrpPressureSystemMeasuresBuildUpLeakAndDropsAndALeakFails()
        {
            LCBase good = RunIrp("10", Path.Combine(Data, "irppressuresystem.device"));
            Assert.Equal(TESTSTATUS.PASSED, good.TestResult.STATUS);
            Assert.Equal("Sys press reached switch off press drop ambient OK", good.Log.Last().Text);
            Assert.Equal(new[] { "5.00", "3.00", "4.00", "1000.00", "1000.00", "0.10", "159.00", "4.00", "1000.00", "1000.00", "0.10", "159.00" }, IrpValues(good));
            Assert.Equal(new[] { "TimeToCreateSysPressure", "LeakUpToFlushValve", "PressureDropFlushValve", "LeakPressureSystem", "PressureDropAmbientValve" },
                good.TestResult.NAMEDVALUES.Where(v => v.EXTENDED_INFO != null).Select(v => v.EXTENDED_INFO).ToArray());
            LCBase bad = RunIrp("10", IrpDevice("irppressuresystem.device", l => l.StartsWith("after 200 signal G7150A PRSC 2") ? l.Replace(" 994", " 850") : l));
            Assert.Equal(TESTSTATUS.ABORTED, bad.TestResult.STATUS);
            Assert.Equal("Leak is higher than the limit", bad.TestResult.COMMENT);
            NAMEDVALUE leak = bad.TestResult.NAMEDVALUES.Last();
            Assert.Equal(new object[] { "2.50", false, "LeakUpToFlushValve" }, new object[] { leak.VALUE, leak.ISVALID, leak.EXTENDED_INFO });
        }

        [Fact]
        public void IrpRiseAndFallRecordsTheCheckedStartPressureAndFailsOnOneOutOfRange()
        {
            LCBase good = RunIrp("21", Path.Combine(Data, "irpriseandfall.device"));
            Assert.Equal(TESTSTATUS.PASSED, good.TestResult.STATUS);
            Assert.Equal("Inj press reached switch off press drop ambient OK", good.Log.Last().Text);
            Assert.Equal(new[] { "0", "50.00", "-50", "95.00", "49.98", "0.02", "148.00" }, IrpValues(good));
            LCBase bad = RunIrp("21", IrpDevice("irpriseandfall.device", l => l.StartsWith("after 200 signal G7150A Valve:Switch 6,1 => 14 250 1 48") ? l.Replace("49.98", "56") : l));
            Assert.Equal(TESTSTATUS.FAILED, bad.TestResult.STATUS);
            Assert.Equal("Inj press not valid for tightness test", bad.TestResult.COMMENT);
            Assert.Equal("56.00", bad.TestResult.NAMEDVALUES.Last().VALUE);
            Assert.False(bad.TestResult.NAMEDVALUES.Last().ISVALID);
        }

        [Fact]
        public void IrpSensorCalibrationEndsOnItsEventAndErrsWhenTheStartIsRefused()
        {
            LCBase good = RunIrp("14", Path.Combine(Data, "irpsensorcalibration.device"));
            Assert.Equal(TESTSTATUS.PASSED, good.TestResult.STATUS);
            Assert.Equal("Sensor calibration finished", good.Log.Last().Text);
            Assert.Equal(5, good.TestResult.SIGNALCOLLECTIONS.Single().SIGNALS.Count(s => s.GetSignalDataY().Length == 3));
            LCBase bad = RunIrp("14", IrpDevice("irpsensorcalibration.device", l => l, "reply G7150A POFS => ERROR 17 Sensor offset out of range"));
            Assert.Equal(TESTSTATUS.ERROR, bad.TestResult.STATUS);
            Assert.Equal("Error starting sensor calibration: ERROR 17 Sensor offset out of range", bad.TestResult.COMMENT);
        }

        [Fact]
        public void IrpVacuumSystemMeasuresBuildUpLeakAndDropAndASlowDropFails()
        {
            LCBase good = RunIrp("20", Path.Combine(Data, "irpvacuumsystem.device"));
            Assert.Equal(TESTSTATUS.PASSED, good.TestResult.STATUS);
            Assert.Equal("Vac reached switch off vac drop OK", good.Log.Last().Text);
            Assert.Equal(new[] { "-10.00", "3.00", "4.00", "-950.00", "-1000.00", "0.10", "159.00" }, IrpValues(good));
            LCBase bad = RunIrp("20", IrpDevice("irpvacuumsystem.device", l => l.StartsWith("after 200 signal G7150A valve:switch 4,1")
                ? "after 200 signal G7150A valve:switch 4,1 => 12 1000 1 -900 -800 -700 -600 -500 -400 -300 -200 -100 -40" : l));
            Assert.Equal(TESTSTATUS.ERROR, bad.TestResult.STATUS);
            Assert.Equal("Vac reached switch off vac drop not OK", bad.TestResult.COMMENT);
            Assert.Equal("86.73", bad.TestResult.NAMEDVALUES.Last().VALUE);
        }

        [Theory]
        [InlineData("NO", false, TESTSTATUS.PASSED)]
        [InlineData("YES", false, TESTSTATUS.PASSED)]
        [InlineData("NO", true, TESTSTATUS.FAILED)]
        public void IrpHighPressureRunsThroughItsValvePositionsAndALeakFails(string moduleTest, bool leak, TESTSTATUS status)
        {
            string device = IrpDevice("irphighpressure.device", l => leak && l.Contains("hprs_pressure -2 => turn 1 ") ? l.Replace(" 11994", " 11800") : l);
            string testSet = TestSet("IRPHighPressure", t => t.Elements("Value").Single(v => (string)v.Attribute("name") == "IsModuleTest").Value = moduleTest);
            LCBase test = RunIrp("13", device, testSet);
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Equal(moduleTest == "NO", test.Log.Any(l => l.Text == "Instrument is ready"));
            if (leak)
            {
                Assert.Equal("Leak is higher than the limit", test.TestResult.COMMENT);
                Assert.Equal(new[] { "12000.00", "3.33" }, IrpValues(test));
                return;
            }
            Assert.Equal("Dev calc measure press OK", test.Log.Last().Text);
            Assert.Equal(new[] { "12000.00", "0.10", "12000.00", "0.10", "12000.00", "0.10", "12000.00", "0.10", "12000.00", "0.10", "1710.00", "1710.00", "10.00" }, IrpValues(test));
            Assert.Equal(8, test.TestResult.NAMEDVALUES.Count(v => v.EXTENDED_INFO != null));
        }
    }
}
