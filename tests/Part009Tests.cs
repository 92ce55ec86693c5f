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

        // The tray, lifter and electrode alignment procedures run to their verdicts; the Host shows a procedure's own panel

        /// <summary>A device file of tests/data/part009 with the line that starts with a text replaced (no text: a line added).</summary>
        private static string Changed(string file, string start, string line)
        {
            string path = Path.GetTempFileName();
            string[] lines = File.ReadAllLines(Path.Combine(Data, file));
            File.WriteAllLines(path, start == null ? lines.Concat(new[] { line }) : lines.Select(l => l.StartsWith(start) ? line : l));
            return path;
        }

        /// <summary>Runs the entry after InitializeTestset and checks its status, message and recorded values.</summary>
        private static LCBase RunsTo(string entry, string device, TESTSTATUS status, string message, params string[] values)
        {
            LCBase test = Run(entry, device)[1];
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            if (status != TESTSTATUS.PASSED)
                Assert.Equal(message, test.TestResult.COMMENT);
            Assert.Equal(values, test.TestResult.NAMEDVALUES.Select(v => v.VALUE).ToArray());
            return test;
        }

        [Theory]
        [InlineData(null, null, TESTSTATUS.PASSED, "Ref pin pos dev counter clockw OK", new[] { "2.00", "2.00" })]
        [InlineData("trace G7150A call ClosedLoopMove(\"Tray\",1200,0,1,2,10,1) => turn 2 Tray object detected at: 15004", "trace G7150A call ClosedLoopMove(\"Tray\",1200,0,1,2,10,1) => turn 2 Tray object detected at: 14904 width:60",
            TESTSTATUS.FAILED, "Ref pin pos dev clockw not OK", new[] { "-48.00" })]
        [InlineData(null, "state G7150A VialHandler 15092 not initialized", TESTSTATUS.ABORTED, "Timeout init vialhandler", new[] { "2.00" })]
        public void TrayBeltSlipComparesThePinReadingsBeforeAndAfterTheMove(string start, string line, TESTSTATUS status, string message, string[] values)
        {
            RunsTo("8", line == null ? Path.Combine(Data, "traybeltslip.device") : Changed("traybeltslip.device", start, line), status, message, values);
        }

        [Theory]
        [InlineData(null, null, TESTSTATUS.PASSED, "Lift finger clearance OK", new[] { "0.90" })]
        [InlineData("diag G7150A DIAG:LIST \"OffsetInlt\"", "diag G7150A DIAG:LIST \"OffsetInlt\" => OffsetInlt, 0.1, 3.2", TESTSTATUS.FAILED, "Lift finger clearance not OK", new[] { "1.70" })]
        [InlineData("diag G7150A DIAG:LIST \"OffsetOutl\"", "", TESTSTATUS.ABORTED, "Timeout get lift finger clearance outlet", new string[0])]
        [InlineData("diag G7150A DIAG:LIST \"OffsetRepl\"", "", TESTSTATUS.ABORTED, "Timeout get lift finger clearance replenish", new string[0])]
        public void TrayBeltTensionTakesTheMeanClearanceOfTheLiftFingers(string start, string line, TESTSTATUS status, string message, string[] values)
        {
            RunsTo("9", line == null ? Path.Combine(Data, "traybelttension.device") : Changed("traybelttension.device", start, line), status, message, values);
        }

        [Theory]
        [InlineData(null, TESTSTATUS.PASSED, "High current move OK", new[] { "0.00", "-3.00", "2.00", "-3.00" })]
        [InlineData("trace G7150A call ClosedLoopMove(\"Tray\",10000,0,1,2,0,0) => EndOfMove Enc:20060, Flags: 0", TESTSTATUS.FAILED, "Low current move not OK", new[] { "-60.00" })]
        public void TrayEaseOfMoveFailsWhenTheTrayMovesWithTheCurrentOff(string line, TESTSTATUS status, string message, string[] values)
        {
            RunsTo("11", line == null ? Path.Combine(Data, "trayeaseofmove.device") : Changed("trayeaseofmove.device", "trace G7150A call ClosedLoopMove(\"Tray\",10000,0,1,2,0,0)", line), status, message, values);
        }

        [Theory]
        [InlineData(true, TESTSTATUS.PASSED, "Filling of tray completed")]
        [InlineData(false, TESTSTATUS.ABORTED, "Aborted by user while filling tray")]
        public void FillTrayAsksForTheVialsOfTheRunsTestsUntilTheyAreInTheTray(bool filled, TESTSTATUS status, string message)
        {
            string device = filled ? Path.Combine(Data, "filltray.device") : Changed("filltray.device", "answer OK", "");
            LCBase test = TestRunner.Run(new[] { "InitializeTestset", "FillTray", "5" }, device, null, new StringWriter())[1];
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            string asked = Agilent.LabDeviceToolkit.Windows.Forms.OperatorAnswers.Transcript.Single();
            Assert.Contains("48\t   Standard vial for outlet lifter", asked);
            Assert.EndsWith(filled ? "-> OK" : "-> (no answer)", asked);
        }

        [Theory]
        [InlineData("200 205 195 200 200", TESTSTATUS.PASSED, "All lifter current values OK", "5.00")]
        [InlineData("200 205 95 200 200", TESTSTATUS.ABORTED, "Dev mot current up move not OK", "-85.00")]
        public void LifterMovementChecksRangeAndMotorCurrentsOfEachLifter(string upCurrents, TESTSTATUS status, string message, string deviation)
        {
            string device = Path.GetTempFileName();
            File.WriteAllLines(device, File.ReadAllLines(Path.Combine(Data, "liftermovementandpositioning.device")).Select(l => l.Replace(" 200 205 195 200 200 ", " " + upCurrents + " ")));
            LCBase test = Run("15", device)[1];
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            NAMEDVALUE[] values = test.TestResult.NAMEDVALUES.ToArray();
            Assert.Equal(new[] { "60000.00", status == TESTSTATUS.PASSED ? "200.00" : "180.00", "251.00", deviation }, values.Take(4).Select(v => v.VALUE).ToArray());
            Assert.Equal(status == TESTSTATUS.PASSED ? 63 : 4, values.Length);
            Assert.Equal(status == TESTSTATUS.PASSED ? 15 : 4, values.Select(v => v.EXTENDED_INFO).Distinct().Count());
        }

        [Theory]
        [InlineData("30004", TESTSTATUS.PASSED, "Encoder dev within limit", new[] { "6.00", "0.00", "0.00" })]
        [InlineData("30080", TESTSTATUS.FAILED, "Encoder dev not within limit", new[] { "82.00" })]
        public void LifterEndstopDeviationIsTheScatterOfTheLastEndStops(string eighth, TESTSTATUS status, string message, string[] values)
        {
            RunsTo("17", Changed("lifterendstopdeviation.device", "trace G7150A call ClosedLoopMove(\"Inlet\",30000,0,1,60,70,0) => turn 8 ",
                "trace G7150A call ClosedLoopMove(\"Inlet\",30000,0,1,60,70,0) => turn 8 EndOfMove Enc:" + eighth + ", Flags: 0"), status, message, values);
        }

        [Theory]
        [InlineData("-0.1", TESTSTATUS.PASSED, "Lift finger deviation in limit", new[] { "0.10", "-0.10", "0.20" })]
        [InlineData("-0.5", TESTSTATUS.FAILED, "Lift finger deviation out of limit", new[] { "0.10", "-0.50" })]
        public void LifterInstallationAccuracyChecksEachLiftFingersCentre(string outlet, TESTSTATUS status, string message, string[] values)
        {
            LCBase test = RunsTo("18", Changed("lifterinstallationaccuracy.device", "diag G7150A DIAG:LIST \"OffsetOutl\"", "diag G7150A DIAG:LIST \"OffsetOutl\" => OffsetOutl, " + outlet + ", 0.9"), status, message, values);
            Assert.Equal(new[] { "InletLiftFingerCenterDeviation", "OutletLiftFingerCenterDeviation", "ReplenishLiftFingerCenterDeviation" }.Take(values.Length), test.TestResult.NAMEDVALUES.Select(v => v.EXTENDED_INFO));
        }

        [Theory]
        [InlineData("15110 open", TESTSTATUS.PASSED)]
        [InlineData("15111 closed", TESTSTATUS.ERROR)]
        public void TheAlignmentPanelIsWorkedThroughTheAnswersWhileTheDoorIsOpen(string door, TESTSTATUS status)
        {
            string device = Changed("electrodereplneedlealignment.device", "state G7150A TrayDoor", "state G7150A TrayDoor " + door);
            File.AppendAllLines(device, new[] { "timeout 2" });
            LCBase test = Run("19", device)[1];
            Assert.Equal(status, test.TestResult.STATUS);
            string[] pressed = { "Panel button -> Move to alignment position", "Panel button -> Check lifter alignment", "Panel button -> Alignment finished",
                "Please make sure the front cover is installed and press OK! -> OK" };
            Assert.Equal(status == TESTSTATUS.PASSED ? pressed : new string[0], Agilent.LabDeviceToolkit.Windows.Forms.OperatorAnswers.Transcript);
            if (status != TESTSTATUS.PASSED)
                Assert.Contains("neither ended nor moved", test.TestResult.COMMENT);
        }
    }
}
