/*
 * Runs the lab procedures through the Host's TestRunner against scripted device files from
 * data/part009, and checks the verdicts they reach. Helpers copy a device file to a temporary
 * path, replacing some lines and appending others, or save the shipped test set with one Test
 * element changed. A run always starts with InitializeTestset. Depending on the helper,
 * CheckAmbientTemp and FillTray run before the procedure under test, which is named either by
 * class or by test-set entry number. The returned LCBase objects are then checked for status,
 * comment, log lines, named values and signals. Two tests stand up loopback TCP servers that play
 * an external temperature sensor and a multimeter.
 */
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
        /// <summary>
        /// Resolved against the test assembly's base directory, so device files are found whatever
        /// the working directory is.
        /// </summary>
        private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "part009");

        /// <summary>Runs InitializeTestset and then the class, as the Host's runner does.</summary>
        private static List<LCBase> Run(string test, string device, string testSet = null)
        {
            // The list holds one test per procedure in run order: index 0 is InitializeTestset and
            // index 1 is the named test. The StringWriter collects the runner's text output, which
            // no test reads. A null testSet is passed straight through to TestRunner.
            return TestRunner.Run(new[] { "InitializeTestset", test }, device, testSet, new StringWriter());
        }

        /// <summary>The shipped device file with some lines added.</summary>
        private static string Device(params string[] lines)
        {
            // The identity change keeps every shipped line as it is, and the given lines are
            // written after the last of them.
            return ChangedDevice("instrument.device", l => l, lines);
        }

        /// <summary>The shipped test set with one test's definition changed.</summary>
        private static string TestSet(string test, Action<XElement> change)
        {
            // The shipped test set is located through the assembly of G7101A.InitializeTestset.
            // First throws if no Test element carries the class. The change edits the loaded XML
            // in place, and the result goes to a new temporary file, so the shipped file is never
            // altered.
            XDocument doc = XDocument.Load(TestRunner.DefaultTestSet(typeof(G7101A.InitializeTestset)));
            change(doc.Root.Elements("Test").First(t => (string)t.Attribute("class") == test));
            string path = Path.GetTempFileName();
            doc.Save(path);
            return path;
        }

        /// <summary>Runs the procedures (class names or entry numbers) as one run, as the Host's runner does; the last one's test.</summary>
        private static LCBase RunInOrder(string device, string testSet, params string[] tests)
        {
            // Every earlier procedure runs in the same run before the last one, so any state one
            // of them leaves behind is in place for the last. Only the last test is returned.
            return TestRunner.Run(tests, device, testSet, new StringWriter()).Last();
        }

        /// <summary>A device file of tests/data/part009 with its lines changed and lines added.</summary>
        private static string ChangedDevice(string file, Func<string, string> change, params string[] added)
        {
            string path = Path.GetTempFileName();
            // The change is applied to every line, and the added lines follow after all of them.
            // With no added lines and an identity change, the temporary file is a plain copy.
            File.WriteAllLines(path, File.ReadAllLines(Path.Combine(Data, file)).Select(change).Concat(added));
            return path;
        }

        /// <summary>
        /// For each procedure, both the InitializeTestset result and the procedure's own result
        /// must be PASSED on the unchanged instrument file.
        /// </summary>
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
            // Uses a dedicated device file rather than instrument.device. Only the DoorSensors
            // result at index 1 is checked.
            Assert.Equal(TESTSTATUS.PASSED, Run("DoorSensors", Path.Combine(Data, "doorsensors.device"))[1].TestResult.STATUS);
        }

        [Fact]
        public void InitializeTestsetFailsWhenTheDetectorIsMissing()
        {
            string device = Path.GetTempFileName();
            // Drops every line that begins with "module G1315C", so the scripted instrument has no
            // such module at all.
            File.WriteAllLines(device, File.ReadAllLines(Path.Combine(Data, "instrument.device")).Where(l => !l.StartsWith("module G1315C")));
            List<LCBase> run = Run("CleanUpSystem", device);
            // InitializeTestset errs, leaves no DetectorModule global information, and the
            // procedure after it errs as well. A failed setup therefore carries into the next
            // procedure of the same run.
            Assert.Equal(TESTSTATUS.ERROR, run[0].TestResult.STATUS);
            Assert.Null(run[1].Automation.GetGlobalInformation("DetectorModule"));
            Assert.Equal(TESTSTATUS.ERROR, run[1].TestResult.STATUS);
        }

        /// <summary>
        /// The three cases bound the accepted range: 28 passes, while 28.5 and 17.9 both fail. The
        /// single named value's ISVALID follows the status in each case.
        /// </summary>
        [Theory]
        [InlineData("28", TESTSTATUS.PASSED, true)]
        [InlineData("28.5", TESTSTATUS.FAILED, false)]
        [InlineData("17.9", TESTSTATUS.FAILED, false)]
        public void AmbientTemperatureIsComparedWithItsLimit(string temperature, TESTSTATUS status, bool valid)
        {
            string device = Path.GetTempFileName();
            // Only the act:leak? reply line is rewritten, and its answer becomes the given
            // temperature text.
            File.WriteAllLines(device, File.ReadAllLines(Path.Combine(Data, "instrument.device")).Select(l => l.StartsWith("reply G7150A act:leak?") ? "reply G7150A act:leak? => " + temperature : l));
            LCBase test = Run("CheckAmbientTemp", device)[1];
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Equal(valid, test.TestResult.NAMEDVALUES.Single().ISVALID);
        }

        [Fact]
        public void AmbientTemperatureComesFromTheExternalSensor()
        {
            // Port 0 lets the operating system choose a free loopback port, which is read back
            // from LocalEndpoint and then written into the test set.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The fake sensor serves a single client. It reads one byte and answers "ok", then
            // reads up to a newline and answers with a newline-led, tab-separated record ending in
            // the reading 24.25C, padded to 36 characters. It keeps the connection open for half a
            // second before disposing it.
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
            // A background thread cannot keep the test process alive if the procedure never
            // connects and AcceptTcpClient blocks.
            sensor.IsBackground = true;
            sensor.Start();
            // Turns the external sensor on in CheckAmbientTemp's definition and points it at the
            // listener's port.
            string testSet = TestSet("CheckAmbientTemp", t =>
            {
                t.Elements("Value").Single(v => (string)v.Attribute("name") == "UseExternalTempSensor").Value = "YES";
                t.Elements("Value").Single(v => (string)v.Attribute("name") == "ExtTempSensorPort").Value = port.ToString();
            });
            LCBase test = Run("CheckAmbientTemp", Path.Combine(Data, "instrument.device"), testSet)[1];
            // The join is capped at ten seconds, and the listener is stopped whether or not the
            // thread finished.
            sensor.Join(TimeSpan.FromSeconds(10));
            listener.Stop();
            Assert.Equal(TESTSTATUS.PASSED, test.TestResult.STATUS);
            // The last named value is the reading parsed from the sensor record. The difference
            // value is checked separately under its own name, spelled as the procedure records it.
            Assert.Equal("24.25", test.TestResult.NAMEDVALUES.Last().VALUE);
            Assert.Equal("0.75", test.TestResult.NAMEDVALUES.Single(v => v.NAME == "ExternalInternaltTempSensorDifference").VALUE);
        }

        private static void Send(NetworkStream stream, string text)
        {
            // Plain ASCII bytes are written with no terminator. Callers put any newline into the
            // text themselves.
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        [Fact]
        public void StepsRunInOrderAndAnOperatorNoFailsAtThatStep()
        {
            string device = Path.GetTempFileName();
            // Removes all scripted operator answers and appends Yes then No. The first two prompts
            // therefore get those answers in that order.
            File.WriteAllLines(device, File.ReadAllLines(Path.Combine(Data, "instrument.device")).Where(l => !l.StartsWith("answer")).Concat(new[] { "answer Yes", "answer No" }));
            LCBase test = Run("StatusLED", device)[1];
            Assert.Equal(TESTSTATUS.FAILED, test.TestResult.STATUS);
            // The first log line is skipped. The next two show the green step passing on Yes and
            // the yellow step failing on No, with nothing logged after the abort.
            Assert.Equal(new[] { "Green state passed", "Yellow state failed. Test aborted" }, test.Log.Skip(1).Select(l => l.Text).ToArray());
        }

        [Fact]
        public void RunningPastTheLastStepPasses()
        {
            // Deleting the final Step element must still end in PASSED. The check on the red log
            // line assumes that step was the last one.
            string testSet = TestSet("StatusLED", t => t.Elements("Step").Last().Remove());
            LCBase test = Run("StatusLED", Path.Combine(Data, "instrument.device"), testSet)[1];
            Assert.Equal(TESTSTATUS.PASSED, test.TestResult.STATUS);
            Assert.DoesNotContain(test.Log, l => l.Text == "Red state passed");
        }

        [Fact]
        public void AnAbortedTestTakesNoFurtherStep()
        {
            // Appends a different nrdy reply and a Cancel answer to the shipped file, then strips
            // every "answer Yes" line. The only operator answer left is Cancel.
            string device = Device("reply G7150A act:nrdy? => 1048576", "answer Cancel");
            File.WriteAllLines(device, File.ReadAllLines(device).Where(l => !l.StartsWith("answer Yes")));
            LCBase test = Run("DoorSensors", device)[1];
            Assert.Equal(TESTSTATUS.ABORTED, test.TestResult.STATUS);
            // The procedure must stop at step index 0, and the transcript must hold exactly one
            // prompt. The check relies on the transcript holding only this run's prompts.
            Assert.Equal(0, test.Procedure.CurrentStepIndex);
            Assert.Single(Agilent.LabDeviceToolkit.Windows.Forms.OperatorAnswers.Transcript);
        }

        [Fact]
        public void AMoveThatTimesOutEndsTheTrayTestAtOnce()
        {
            string device = Path.GetTempFileName();
            // Replaces the tray movevial event with a different event code.
            File.WriteAllLines(device, File.ReadAllLines(Path.Combine(Data, "instrument.device")).Select(l => l.StartsWith("event G7150A tray:movevial") ? "event G7150A tray:movevial 4,50 => EV 15510" : l));
            Stopwatch watch = Stopwatch.StartNew();
            LCBase test = Run("TrayVialPositioning", device)[1];
            Assert.Equal(TESTSTATUS.ABORTED, test.TestResult.STATUS);
            // The ten-second bound shows the procedure ends on that event rather than waiting out
            // a longer timeout.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void AMissingModuleTestValueMeansTheReadinessChecksRun()
        {
            string device = Device();
            // Only the exact line "reply G7150A act:nrdy? => 0" is swapped, so the readiness reply
            // changes and nothing else does.
            File.WriteAllLines(device, File.ReadAllLines(device).Select(l => l == "reply G7150A act:nrdy? => 0" ? "reply G7150A act:nrdy? => 1048576" : l));
            // Remove on the filtered sequence deletes every Value named IsModuleTest. With none
            // left, the run errs like a non-module test whose readiness check fails. Setting the
            // value to YES skips that check and passes.
            string without = TestSet("SetInstrumentData", t => t.Elements("Value").Where(v => (string)v.Attribute("name") == "IsModuleTest").Remove());
            Assert.Equal(TESTSTATUS.ERROR, Run("SetInstrumentData", device, without)[1].TestResult.STATUS);
            string moduleTest = TestSet("SetInstrumentData", t => t.Elements("Value").Single(v => (string)v.Attribute("name") == "IsModuleTest").Value = "YES");
            Assert.Equal(TESTSTATUS.PASSED, Run("SetInstrumentData", device, moduleTest)[1].TestResult.STATUS);
        }

        [Fact]
        public void MonitorValuesAfterTheEndAreIgnored()
        {
            // The appended monitor line carries 700. The recorded value stays 650.00, so readings
            // the device sends after the end are not used.
            LCBase test = Run("DetectorWarmUpLamp", Device("actual G1315C moni:strt * => ACT:CNT \"D_ON\",1,700"))[1];
            Assert.Equal(TESTSTATUS.PASSED, test.TestResult.STATUS);
            Assert.Equal("650.00", test.TestResult.NAMEDVALUES.Single().VALUE);
        }

        [Fact]
        public void ATestThatNeitherEndsNorMovesEndsAsAnError()
        {
            // Appends a one-unit timeout and rewrites every actual G1315C line to a reply of 300.
            // The procedure then neither finishes nor advances, and the runner ends it as an
            // error.
            string device = Device("timeout 1");
            File.WriteAllLines(device, File.ReadAllLines(device).Select(l => l.StartsWith("actual G1315C") ? "actual G1315C moni:strt * => ACT:CNT \"D_ON\",1,300" : l));
            LCBase test = Run("DetectorWarmUpLamp", device)[1];
            Assert.Equal(TESTSTATUS.ERROR, test.TestResult.STATUS);
            Assert.Contains("neither ended nor moved", test.TestResult.COMMENT);
        }

        // Cooling procedures and the tray temperature sensor (rest on entries by number, `after` and `stream`)

        /// <summary>Runs InitializeTestset, CheckAmbientTemp (it stores the ambient temperature) and the entry, as the Host's runner does; the entry's test.</summary>
        private static LCBase RunWithAmbient(string test, string device)
        {
            // CheckAmbientTemp runs in between so that the ambient temperature it stores is
            // available to the cooling and tray procedures.
            return RunInOrder(device, null, "InitializeTestset", "CheckAmbientTemp", test);
        }

        [Fact]
        public void CoolingPrepareTestFailsOnADeadPeltierColdSide()
        {
            LCBase good = RunWithAmbient("CoolingPrepareTest", Path.Combine(Data, "coolingpreparetest.device"));
            Assert.Equal(TESTSTATUS.PASSED, good.TestResult.STATUS);
            // Skip(1) drops the first log line. A passing run logs the sensor check and then the
            // operator's confirmation of the cassette.
            Assert.Equal(new[] { "All cooling sys temp sensors OK", "User confirmed test cassette with capillary install OK" }, good.Log.Skip(1).Select(l => l.Text).ToArray());
            LCBase dead = RunWithAmbient("CoolingPrepareTest", ChangedDevice("coolingpreparetest.device",
                l => l.StartsWith("stream G7150A RAWD:SIGMON 1 => 26 ") ? "stream G7150A RAWD:SIGMON 1 => 26 100 1 Secondary -5000 -5000" : l));
            Assert.Equal(TESTSTATUS.FAILED, dead.TestResult.STATUS);
            Assert.Equal("Temp sensor peltier cold not OK", dead.TestResult.COMMENT);
        }

        [Fact]
        public void CoolingBringToAmbientWaitsForEvent00129AndEndsInItsTimeoutWhenTooSlow()
        {
            // The class name and entry "25" must give identical results, so the entry number
            // resolves to this same procedure in the test set.
            foreach (string entry in new[] { "CoolingBringToAmbient", "25" })
            {
                LCBase good = RunWithAmbient(entry, Path.Combine(Data, "coolingbringtoambient.device"));
                Assert.Equal(TESTSTATUS.PASSED, good.TestResult.STATUS);
                Assert.Equal(new[] { "Waiting cassette ambient", "Cassette temp reached ambient", "Start condition cooling test reached" }, good.Log.Skip(1).Select(l => l.Text).ToArray());
                SIGNALS signals = good.TestResult.SIGNALCOLLECTIONS.Single().SIGNALS;
                // Readings are rounded to six places before comparing, so floating-point noise
                // from unit scaling cannot fail the equality. X_STEP is checked only for the
                // second signal.
                Assert.Equal(new[] { 23.5, 22.8, 24.2 }, signals.Select(s => Math.Round(s.GetSignalDataY().Last(), 6)).ToArray());
                Assert.Equal(10.0, signals[1].X_STEP);
            }
            // Changing one number in that reply from 10000 to 400000 makes the run miss its wait
            // and end in the procedure's own timeout error.
            LCBase slow = RunWithAmbient("25", ChangedDevice("coolingbringtoambient.device", l => l.Replace("=> 26 10000 100 1800", "=> 26 400000 100 1800")));
            Assert.Equal(TESTSTATUS.ERROR, slow.TestResult.STATUS);
            Assert.Equal("Timeout starting cooling test", slow.TestResult.COMMENT);
            // Swapping the awaited event for EV 00100 and cutting the timeout to 1 shows that only
            // the exact event counts. The "reached ambient" line is never logged.
            LCBase stray = RunWithAmbient("25", ChangedDevice("coolingbringtoambient.device", l => l.Replace("EV 00129", "EV 00100").Replace("timeout 10", "timeout 1")));
            Assert.Equal(TESTSTATUS.ERROR, stray.TestResult.STATUS);
            Assert.DoesNotContain(stray.Log, l => l.Text == "Cassette temp reached ambient");
        }

        [Fact]
        public void CoolingCoolDownRecordsTheDropAndItsTimeAndFailsOnTooLittleDrop()
        {
            LCBase good = RunWithAmbient("CoolingCoolDown", Path.Combine(Data, "coolingcooldown.device"));
            Assert.Equal(TESTSTATUS.PASSED, good.TestResult.STATUS);
            Assert.Contains(good.Log, l => l.Text == "Cassette temp cool down value OK");
            // Values come out in order as VALUE plus ISVALID. The first, 23.50, is the ambient
            // stored by CheckAmbientTemp, and it stays valid in both runs.
            Assert.Equal(new[] { "23.50 True", "500.00 True", "11.00 True" }, good.TestResult.NAMEDVALUES.Select(v => v.VALUE + " " + v.ISVALID).ToArray());
            LCBase weak = RunWithAmbient("CoolingCoolDown", ChangedDevice("coolingcooldown.device",
                l => l.StartsWith("signal G7150A RAWD:SIGMON 1 => 25 ") ? "signal G7150A RAWD:SIGMON 1 => 25 100000 100 2300 2250 2200 2150 2100 2050" : l));
            Assert.Equal(TESTSTATUS.FAILED, weak.TestResult.STATUS);
            Assert.Equal("Timeout cooling down cassette", weak.TestResult.COMMENT);
            Assert.Equal(new[] { "23.50 True", "1100.00 False", "3.00 False" }, weak.TestResult.NAMEDVALUES.Select(v => v.VALUE + " " + v.ISVALID).ToArray());
        }

        [Fact]
        public void CoolingHeatUpRecordsTheTemperatureAndTimeUnderTheSidesLabels()
        {
            LCBase good = RunWithAmbient("CoolingHeatUp", Path.Combine(Data, "coolingheatup.device"));
            Assert.Equal(TESTSTATUS.PASSED, good.TestResult.STATUS);
            Assert.Contains(good.Log, l => l.Text == "Cassette temp heat up value OK");
            Assert.Equal(new[] { "500.00 True", "56.00 True" }, good.TestResult.NAMEDVALUES.Select(v => v.VALUE + " " + v.ISVALID).ToArray());
            SIGNALS signals = good.TestResult.SIGNALCOLLECTIONS.Single().SIGNALS;
            // Each signal's name carries its side's label followed by the rounded last reading, so
            // the three labels and final temperatures are checked in one go.
            Assert.Equal(new[] { "Actual cassette temperature 56", "Actual peltier cold side temp 18", "Actual peltier hot side temp 68" },
                signals.Select(s => s.NAME + " " + Math.Round(s.GetSignalDataY().Last(), 6)).ToArray());
            LCBase slow = RunWithAmbient("CoolingHeatUp", ChangedDevice("coolingheatup.device",
                l => l.StartsWith("signal G7150A RAWD:SIGMON 1 => 25 ") ? "signal G7150A RAWD:SIGMON 1 => 25 100000 100 2500 2800 3100 3400 3700 4000" : l));
            Assert.Equal(TESTSTATUS.FAILED, slow.TestResult.STATUS);
            Assert.Equal("Timeout heating up cassette", slow.TestResult.COMMENT);
            Assert.Equal(new[] { "1100.00 False", "40.00 False" }, slow.TestResult.NAMEDVALUES.Select(v => v.VALUE + " " + v.ISVALID).ToArray());
        }

        [Fact]
        public void TrayTempSensorRecordsTheTrayTemperatureAndItsDeviationFromAmbient()
        {
            LCBase good = RunWithAmbient("TrayTempSensor", Path.Combine(Data, "traytempsensor.device"));
            Assert.Equal(TESTSTATUS.PASSED, good.TestResult.STATUS);
            Assert.Contains(good.Log, l => l.Text == "Dev ambient tray temp OK");
            // Together with the warm case, these values imply an ambient of 23.50, since 25.00 -
            // 1.50 = 23.50 and 27.00 - 3.50 = 23.50. The deviation is the tray reading minus the
            // stored ambient.
            Assert.Equal(new[] { "25.00 True", "1.50 True" }, good.TestResult.NAMEDVALUES.Select(v => v.VALUE + " " + v.ISVALID).ToArray());
            double[] tray = good.TestResult.SIGNALCOLLECTIONS.Single().SIGNALS.Single().GetSignalDataY();
            // The tray signal must have 10 points, start at 25 and peak at 25.1, each rounded to
            // six places.
            Assert.Equal(new[] { 10, 25, 25.1 }, new[] { tray.Length, Math.Round(tray[0], 6), Math.Round(tray.Max(), 6) });
            // Text replaces every " 25" and " 249" in the file. This raises the tray readings by
            // two degrees, which pushes the deviation past its limit.
            LCBase warm = RunWithAmbient("TrayTempSensor", ChangedDevice("traytempsensor.device", l => l.Replace(" 25", " 27").Replace(" 249", " 269")));
            Assert.Equal(TESTSTATUS.FAILED, warm.TestResult.STATUS);
            Assert.Equal("Dev ambient tray temp not OK", warm.TestResult.COMMENT);
            Assert.Equal(new[] { "27.00 False", "3.50 False" }, warm.TestResult.NAMEDVALUES.Select(v => v.VALUE + " " + v.ISVALID).ToArray());
        }

        // Part 009: the reproducibility procedures and the shipment preparation run to their verdicts
        // (rest on the file's order, `turn`, `from`, the unattended OK and entries by number)

        private static readonly System.Globalization.CultureInfo Invariant = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>Runs InitializeTestset, FillTray (the vials) and the class, as the Host's runner does; the class's test.</summary>
        private static LCBase RunAfterFillTray(string test, string device, string testSet = null)
        {
            // FillTray runs first so that the vials the later procedure needs are counted as
            // placed in the tray.
            return RunInOrder(device, testSet, "InitializeTestset", "FillTray", test);
        }

        /// <summary>A device file of tests/data/part009 with each line that starts with the text changed.</summary>
        private static string Changed(string file, string start, Func<string, string> change)
        {
            // Only lines that begin with the given text are passed to change. All other lines are
            // copied as they are.
            return ChangedDevice(file, l => l.StartsWith(start) ? change(l) : l);
        }

        [Fact]
        public void ReproPrepareSwitchesPressureControlOnOrEndsInTheRefusal()
        {
            LCBase test = Run("ReproPrepare", Path.Combine(Data, "reproprepare.device"))[1];
            Assert.Equal(TESTSTATUS.PASSED, test.TestResult.STATUS);
            Assert.Equal("System pressure and vacuum ready", test.Log.Last().Text);
            // The refused pressure-control reply must end the run as ERROR. The comment holds the
            // reply's text followed by the code in the form "(EE15512)".
            test = Run("ReproPrepare", Changed("reproprepare.device", "reply G7150A prsc 1", l => "reply G7150A prsc 1 => ERROR 15512 Pressure control not available"))[1];
            Assert.Equal(TESTSTATUS.ERROR, test.TestResult.STATUS);
            Assert.Equal("Pressure control not available (EE15512)", test.TestResult.COMMENT);
        }

        [Fact]
        public void CapillaryConditioningRunsItsListToTheEndOrEndsInARefusedStart()
        {
            LCBase test = RunAfterFillTray("ReproCapillaryConditioning", Path.Combine(Data, "reprocapillaryconditioning.device"));
            Assert.Equal(TESTSTATUS.PASSED, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text == "Flushing capillary with destilled water completed");
            Assert.Contains(test.Log, l => l.Text == "Conditioning of the capillary completed");
            // Appending error text to the STRS 2901 reply makes the start fail. Only the message
            // part after the code ends up in the comment.
            test = RunAfterFillTray("ReproCapillaryConditioning", Changed("reprocapillaryconditioning.device", "reply G7150A STRS 2901", l => l + " ERROR 15500 Analysis already in progress"));
            Assert.Equal(TESTSTATUS.ERROR, test.TestResult.STATUS);
            Assert.Equal("Analysis already in progress", test.TestResult.COMMENT);
        }

        [Theory]
        [InlineData("OK", "FLSH 60,3,4 => EV 00300,299", TESTSTATUS.PASSED, "FlushSystem: Finished flushing capillary")]
        [InlineData("45", "FLSH 45,3,4 => EV 00300,299", TESTSTATUS.PASSED, "FlushSystem: Finished flushing capillary")]
        [InlineData("Cancel", "FLSH 60,3,4 => EV 00300,299", TESTSTATUS.PASSED, "Operator skipped 'FlushCapillary'")]
        [InlineData("OK", "FLSH 60,3,4 => EE 15969", TESTSTATUS.ABORTED, "Vial missing. Check if inlet [3] and outlet [4] vial are available!")]
        [InlineData("Cancel", "FLSH 60,3,4 => EV 00300,299", TESTSTATUS.ABORTED, "XML values misconfigured", "sixty")]
        public void FlushCapillaryFlushesForTheKeptOrEnteredTimeUnlessSkippedOrAVialIsMissing(string answer, string flush, TESTSTATUS status, string log, string flushTime = "60")
        {
            // The scripted FLSH event line is replaced with the case's command and reply. With
            // answer 45, the device only answers a flush of 45, so the entered time must reach the
            // command.
            string device = Changed("reproflushcapillary.device", "after 300 event G7150A FLSH", l => "after 300 event G7150A " + flush);
            // Swaps the scripted OK answer for the case's answer. The only prompts involved are
            // about the flush time.
            File.WriteAllLines(device, File.ReadAllLines(device).Select(l => l == "answer OK" ? "answer " + answer : l));
            // A non-numeric FlushTime such as "sixty" aborts with the misconfiguration message
            // even when the operator cancels. The kept value is therefore parsed whatever the
            // answer.
            string testSet = TestSet("ReproFlushCapillary", t => t.Elements("Value").Single(v => (string)v.Attribute("name") == "FlushTime").Value = flushTime);
            LCBase test = Run("ReproFlushCapillary", device, testSet)[1];
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Equal(log, test.Log.Last().Text);
        }

        [Fact]
        public void PreInjectionRecordsTheDetectorDataOfEachRunOrTimesOut()
        {
            LCBase test = RunAfterFillTray("ReproPreInjection", Path.Combine(Data, "repropreinjection.device"));
            Assert.Equal(TESTSTATUS.PASSED, test.TestResult.STATUS);
            Assert.Equal("Analysis_1: Postconditioning finished", test.Log.Last().Text);
            string data = File.ReadAllLines(Path.Combine(Data, "repropreinjection.device")).Last(l => l.StartsWith("signal"));
            // The first nine space-separated words of the last signal line are header. Each
            // remaining word is parsed with the invariant culture and scaled by 500 / 1048576, and
            // both recorded runs must equal that series.
            double[] expected = data.Split(' ').Skip(9).Select(v => double.Parse(v, Invariant) * 500 / 1048576).ToArray();
            Assert.Equal(new[] { expected, expected }, test.TestResult.SIGNALCOLLECTIONS.Single().SIGNALS.Select(s => s.GetSignalDataY()));
            string testSet = TestSet("ReproPreInjection", t => t.Elements("Value").Single(v => (string)v.Attribute("name") == "TestTimeOut").Value = "0.02");
            // A TestTimeOut of 0.02 combined with removing the end-of-run event makes the run time
            // out. The replacement line starts with "#", so it adds no new entry.
            test = RunAfterFillTray("ReproPreInjection", Changed("repropreinjection.device", "event G7150A STRT => ES 00111", l => "# the run does not end"), testSet);
            Assert.Equal(TESTSTATUS.ERROR, test.TestResult.STATUS);
            Assert.Equal("Timeout occured during test run", test.TestResult.COMMENT);
        }

        [Fact]
        public void ReplenishAndVoltageHoldsTheVoltageWithinItsDeviationOrFails()
        {
            LCBase test = RunAfterFillTray("ReproReplenishAndVoltage", Path.Combine(Data, "reproreplenishandvoltage.device"));
            Assert.Equal(TESTSTATUS.PASSED, test.TestResult.STATUS);
            // Skip(3) drops the lines logged before the replenishment check. The rest must appear
            // exactly in this order.
            Assert.Equal(new[] { "Replenishment check completed", "Preconditioning flush completed", "Applying positive voltage completed",
                "Applying negative voltage completed", "Postrun completed", "All voltages OK" }, test.Log.Skip(3).Select(l => l.Text));
            // The HV module collection's first signal must hold 1200 points, which are counted
            // rather than compared.
            Assert.Equal(1200, test.TestResult.SIGNALCOLLECTIONS.Single(c => c.NAME == "HV module data").SIGNALS[0].GetSignalDataY().Length);
            // Lowering the first positive-voltage reading from 30.2 to 29.2 raises the recorded
            // deviation to 0.80, which fails that deviation check.
            test = RunAfterFillTray("ReproReplenishAndVoltage", Changed("reproreplenishandvoltage.device", "signal G7150A STRT => 0 100 1 30.2", l => l.Replace("30.2", "29.2")));
            Assert.Equal(TESTSTATUS.FAILED, test.TestResult.STATUS);
            Assert.Equal("Deviation positive voltage not OK", test.TestResult.COMMENT);
            Assert.Equal("0.80", test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Positive voltage deviation").VALUE);
        }

        [Theory]
        [InlineData(1.0, TESTSTATUS.PASSED)]
        [InlineData(0.5, TESTSTATUS.FAILED)]
        public void ReproTestComparesTheRSDsOfSixPeaksWithTheirLimits(double thirdPeak, TESTSTATUS status)
        {
            // Words from index 11 onward in the third run's signal line are multiplied by
            // thirdPeak, while the first 11 header words are kept. A factor of 0.5 shrinks only
            // that run's peak area.
            string device = Changed("reprotest.device", "signal G7150A STRT => turn 3 ", l => string.Join(" ", l.Split(' ').Select((w, i) => i < 11 ? w : (double.Parse(w, Invariant) * thirdPeak).ToString(Invariant))));
            LCBase test = RunAfterFillTray("ReproTest", device);
            Assert.Equal(status, test.TestResult.STATUS);
            List<double> areas = new List<double>(), apexes = new List<double>();
            foreach (string line in File.ReadAllLines(device).Where(l => l.StartsWith("signal G7150A STRT => turn ")))
            {
                // Each of the six runs' data is scaled by 500 / 1048576 and integrated with a 0.1
                // time step. The area and apex index are collected in run order.
                areas.Add(PeakArea(line.Split(' ').Skip(11).Select(v => double.Parse(v, Invariant) * 500 / 1048576).ToArray(), 0.1, out int apex));
                apexes.Add(apex);
                Assert.Equal(areas.Last().ToString("0.00", Invariant), test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Peak area " + areas.Count).VALUE);
                // The migration time is the apex index times 0.1. For example, apex 123 is
                // recorded as "12.30".
                Assert.Equal((apex * 0.1).ToString("0.00", Invariant), test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Peak migration time " + areas.Count).VALUE);
            }
            Assert.Equal(6, areas.Count);
            // Each area is divided by its run's apex index before the spread is taken. The RSD is
            // therefore computed on corrected areas, not raw ones.
            double[] corrected = areas.Select((a, i) => a / apexes[i]).ToArray();
            NAMEDVALUE rsdArea = test.TestResult.NAMEDVALUES.Single(v => v.NAME == "RSD of peak area");
            // RSD is the sample standard deviation divided by the mean, times 100, formatted with
            // two decimals. ISVALID must be true exactly when the run passed.
            Assert.Equal((Stdev(corrected) / corrected.Average() * 100).ToString("0.00", Invariant), rsdArea.VALUE);
            Assert.Equal(status == TESTSTATUS.PASSED, rsdArea.ISVALID);
            // Scaling one run by a positive factor does not move its apex, because shifting by the
            // minimum, averaging and taking the maximum all keep the same ordering. The migration
            // times stay equal, and their RSD is "0.00".
            Assert.Equal("0.00", test.TestResult.NAMEDVALUES.Single(v => v.NAME == "RSD of migration time").VALUE);
        }

        /// <summary>
        /// A run's peak area as ReproTest finds it: the signal from its lowest point, a mean over six
        /// points, the one peak above 1 mAU, its start and end where the slope is back within three
        /// standard deviations and the signal below 1 mAU, and the area there above its lowest point
        /// (Simpson's rule; the procedure passes the point count as the value after the end).
        /// </summary>
        private static double PeakArea(double[] y, double dt, out int apex)
        {
            // The signal is shifted so its lowest point becomes 0. The later comparisons against 1
            // are made on this shifted scale.
            double min = y.Min();
            y = y.Select(v => v - min).ToArray();
            // Each point up to Length - 6 becomes the mean of itself and the next five points.
            // y[i] is written only after its window is read, so every mean uses unsmoothed values,
            // and the last five points keep their shifted values.
            for (int i = 0; i < y.Length - 5; i++)
                y[i] = y.Skip(i).Take(6).Average();
            // IndexOf returns the first occurrence of the maximum, so on a flat top the earliest
            // point is the apex.
            apex = Array.IndexOf(y, y.Max());
            // Central difference over 2·dt. At index 0 the missing left neighbour is taken as 0,
            // and at the last index the right neighbour is taken as Length - 1.
            double[] slope = y.Select((v, i) => ((i == y.Length - 1 ? y.Length - 1 : y[i + 1]) - (i == 0 ? 0 : y[i - 1])) / (2 * dt)).ToArray();
            // The limit is the mean slope plus three sample standard deviations of all slopes, so
            // a noisier signal widens the gate.
            double limit = 3 * Stdev(slope) + slope.Average();
            int start = apex, end = apex;
            // Walks left from just before the apex and stops at index 1, so index 0 is never
            // tested. The first point with slope under the limit and height under 1 puts the start
            // one point to its right.
            for (int i = apex - 1; i > 0; i--)
                if (slope[i] < limit && y[i] < 1)
                {
                    start = i + 1;
                    break;
                }
            // On the falling side the slope's absolute value must be under the limit. The first
            // such point below height 1 puts the end one point to its left. If no point qualifies,
            // start or end stays at the apex.
            for (int i = apex + 1; i < y.Length; i++)
                if (Math.Abs(slope[i]) < limit && y[i] < 1)
                {
                    end = i - 1;
                    break;
                }
            // Take(end - start) covers start up to end - 1, so the end point itself is left out.
            // When start equals end the gate is empty, and Min throws InvalidOperationException.
            double[] gate = y.Skip(start).Take(end - start).ToArray();
            double floor = gate.Min();
            gate = gate.Select(v => v - floor).ToArray();
            // Each point contributes (previous + 4·value + next)·dt/6, with previous taken as 0 at
            // the first point and next taken as the gate length at the last. For gate {0,1,0} and
            // dt 0.1: 0.1/6·(1 + 4 + 4) = 0.15.
            return gate.Select((v, i) => ((i == 0 ? 0 : gate[i - 1]) + 4 * v + (i == gate.Length - 1 ? gate.Length : gate[i + 1])) * dt / 6).Sum();
        }

        private static double Stdev(double[] values)
        {
            // Sample standard deviation with an n - 1 denominator. For {1,2,3} it is
            // sqrt((1+0+1)/2) = 1. A single value gives 0/0, which is NaN.
            return Math.Sqrt(values.Sum(v => (v - values.Average()) * (v - values.Average())) / (values.Length - 1));
        }

        [Fact]
        public void ShipmentPrepareLogsTheTestSetsTextsOrFailsOnARefusedStart()
        {
            LCBase test = Run("ShipmentPrepare", Path.Combine(Data, "shipmentprepare.device"))[1];
            Assert.Equal(TESTSTATUS.PASSED, test.TestResult.STATUS);
            // Reads the shipped ShipmentPrepare definition to get the texts it should log, so the
            // test follows whatever the test set holds.
            XElement entry = XDocument.Load(TestRunner.DefaultTestSet(typeof(G7101A.ShipmentPrepare))).Root.Elements("Test").Single(t => (string)t.Attribute("class") == "ShipmentPrepare");
            // Collects, in document order, the values whose name starts with LogString plus the
            // one named ResultString. There must be four of them.
            string[] texts = entry.Elements("Value").Where(v => ((string)v.Attribute("name")).StartsWith("LogString") || (string)v.Attribute("name") == "ResultString").Select(v => v.Value).ToArray();
            Assert.Equal(4, texts.Length);
            // Exactly those texts, in that order, must appear in the change-log category. The last
            // one becomes the comment.
            Assert.Equal(texts, test.Log.Where(l => l.Category == Agilent.LabDeviceToolkit.LOG_CATEGORY.EBWChangeLog).Select(l => l.Text));
            Assert.Equal(texts.Last(), test.TestResult.COMMENT);
            // Appending error text to the strs 4201 reply refuses the start. This procedure
            // reports that as FAILED with its own message, not the reply's text.
            test = Run("ShipmentPrepare", Changed("shipmentprepare.device", "reply G7150A strs 4201", l => l + " ERROR 15500 Analysis already in progress"))[1];
            Assert.Equal(TESTSTATUS.FAILED, test.TestResult.STATUS);
            Assert.Equal("Failed to start Analysis.", test.TestResult.COMMENT);
        }

        // Detector procedures and high-voltage supply procedures (rest on `after`, waits inside handlers,
        // the detector's signal numbers, the multimeter's Clear and entries by number)

        /// <summary>Checks the value that the test recorded under the name, and whether it is within its limit.</summary>
        private static void AssertValue(LCBase test, string name, string value, bool valid)
        {
            // Single throws if the name is missing or recorded twice, so the check also proves the
            // value was recorded exactly once.
            NAMEDVALUE recorded = test.TestResult.NAMEDVALUES.Single(v => v.NAME == name);
            Assert.Equal(value, recorded.VALUE);
            Assert.Equal(valid, recorded.ISVALID);
        }

        [Theory]
        [InlineData("210 -629 420 -105", TESTSTATUS.PASSED, "Baseline deflection mech shock OK", "0.30", true)]
        [InlineData("210 -12000 420 -105", TESTSTATUS.ERROR, "Baseline deflection mech shock not OK", "5.72", false)]
        public void CassetteInsertionMeasuresTheBaselineDeflection(string points, TESTSTATUS status, string message, string deflection, bool valid)
        {
            // Swaps the four scripted baseline points. A deep dip to -12000 raises the measured
            // deflection from 0.30 to 5.72 and ends the run as ERROR.
            string device = ChangedDevice("detectorcassetteinsertion.device", l => l.Replace("210 -629 420 -105", points));
            LCBase test = RunAfterFillTray("DetectorCassetteInsertion", device);
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            AssertValue(test, "Measured baseline deflection", deflection, valid);
        }

        [Theory]
        [InlineData("45", "2505", TESTSTATUS.PASSED, "Noise drift temp stab OK", "0.10", true)]
        [InlineData("45", "2560", TESTSTATUS.FAILED, "DAD temp min max diff not OK", "0.60", false)]
        [InlineData("44", "2505", TESTSTATUS.PASSED, "Noise drift temp stab OK", "0.10", true)]
        [InlineData("44", "2560", TESTSTATUS.FAILED, "DAD temp min max diff not OK", "0.60", false)]
        public void NoiseDriftTemperatureChecksTheDetectorTemperature(string entry, string temperature, TESTSTATUS status, string message, string range, bool valid)
        {
            // Rewrites the detector temperature signal so the second of its five readings is the
            // case's value. Entries 44 and 45 must behave alike.
            string device = ChangedDevice("detectornoisedrifttemperature.device", l => l.StartsWith("signal G1315C strs 2802 => 11") ? "signal G1315C strs 2802 => 11 120000 100 2500 " + temperature + " 2510 2505 2500" : l);
            LCBase test = RunInOrder(device, null, "InitializeTestset", entry);
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            Assert.Equal("650", test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Elapsed d2warmup time").VALUE);
            // The drift and noise results are fixed by the rest of the file and stay the same
            // whatever the temperature case.
            Assert.Equal(new[] { "0.01", "0.00", "0.01", "0.00" }, new[] { "Signal1Drift", "Signal1Noise", "Signal2Drift", "Signal2Noise" }.Select(n => test.TestResult.NAMEDVALUES.Single(v => v.NAME == n).VALUE).ToArray());
            // The expected ranges equal (max - min) / 100 of the five readings. 2510 - 2500 gives
            // 0.10, and 2560 - 2500 gives 0.60, which fails.
            AssertValue(test, "Temperature range", range, valid);
            Assert.Equal(5, test.TestResult.SIGNALS.Single(s => s.NAME == "Detector temperature").GetSignalDataY().Length);
        }

        [Theory]
        [InlineData("300", TESTSTATUS.PASSED, "All monitored values are within the limits", "300.14", true)]
        [InlineData("320", TESTSTATUS.FAILED, "Current out of limits", "320.14", false)]
        public void HVSupplyCurrentJudgesTheInstrumentsCurrent(string current, TESTSTATUS status, string message, string mean, bool valid)
        {
            // In the STRS 3901 signal line, the readings 299, 300 and 301 are replaced by current
            // - 1, current and current + 1. The whole series is shifted, and the mean moves by
            // exactly the shift, from 300.14 to 320.14.
            string device = ChangedDevice("hvsupplycurrent.device", l => l.StartsWith("signal G7150A STRS 3901 => 1 ") ? l.Replace(" 299", " " + (int.Parse(current) - 1)).Replace(" 300", " " + current).Replace(" 301", " " + (int.Parse(current) + 1)) : l);
            LCBase test = RunAfterFillTray("37", device);
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            Assert.Equal("1.50", test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Calculated rise time").VALUE);
            AssertValue(test, "Measured mean current", mean, valid);
        }

        [Theory]
        [InlineData("1000 0 0 6000", TESTSTATUS.PASSED, "All monitored values are within the limits", "1.50", true)]
        [InlineData("1000 0 0 2000 4000 6000", TESTSTATUS.FAILED, "Rise time out of limit", "4.50", false)]
        public void HVSupplyPowerJudgesTheInstrumentsPower(string rise, TESTSTATUS status, string message, string riseTime, bool valid)
        {
            // A longer rising series before the final 6000 stretches the calculated rise time from
            // 1.50 to 4.50. The mean power is checked only when the rise time is valid.
            string device = ChangedDevice("hvsupplypower30kv.device", l => l.Replace("1000 0 0 6000", rise));
            LCBase test = RunAfterFillTray("41", device);
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            AssertValue(test, "Calculated rise time", riseTime, valid);
            if (valid)
                Assert.Equal("6.00", test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Measured mean power").VALUE);
        }

        [Theory]
        [InlineData(true, TESTSTATUS.PASSED, "All monitored values are within the limits")]
        [InlineData(false, TESTSTATUS.FAILED, "Failed to open channel to multimeter")]
        public void HVSupplyPowerTakesTheMultimetersReadings(bool meterOn, TESTSTATUS status, string message)
        {
            // The fake multimeter listens on a free loopback port and records each received line
            // after answering it. Reply lines end in "\n".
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
                    // Only *IDN?, SYSTEM:ERROR? and READ? get a reply. The first READ? returns
                    // zeros, reads 2 to 9 return five readings near 0.01664, and any later read
                    // returns zeros.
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
            // With the meter off, the listener is stopped before the run. Connecting to the
            // recorded port then fails, and the procedure reports that it could not open the
            // channel.
            if (meterOn)
                meter.Start();
            else
                listener.Stop();
            string testSet = TestSet("HVSupplyPower", t =>
            {
                // A TimeToTest of 1 keeps the run short. The added MultimeterPort uses the
                // VISA-style "TCPIP::host::port::SOCKET" resource form on the loopback address.
                t.Elements("Value").Single(v => (string)v.Attribute("name") == "TimeToTest").Value = "1";
                t.Add(new XElement("Value", new XAttribute("name", "MultimeterPort"), "TCPIP::127.0.0.1::" + port + "::SOCKET"));
            });
            LCBase test = RunAfterFillTray("38", Path.Combine(Data, "hvsupplypower15kv.device"), testSet);
            listener.Stop();
            if (meterOn)
                meter.Join(TimeSpan.FromSeconds(10));
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            if (meterOn)
            {
                // The procedure must reset, identify, check errors, configure DC voltage, set 100
                // samples and 1 power-line cycle, and only then read.
                Assert.Equal(new[] { "*RST", "*IDN?", "SYSTEM:ERROR?", "CONF:VOLT:DC", "Sample:COUNT 100", "VOLT:NPLCYCLES 1", "READ?" }, commands.Take(7).ToArray());
                Assert.Equal("3.05", test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Measured mean power").VALUE);
                Assert.Equal("0.01", test.TestResult.NAMEDVALUES.Single(v => v.NAME == "Measured power stability").VALUE);
                // At least 30 external power points must be recorded, which is a lower bound
                // rather than an exact count.
                Assert.True(test.TestResult.SIGNALS.Single(s => s.NAME == "External power").GetSignalDataY().Length >= 30);
            }
        }

        // Part 009: the injection/replenishment pressure (IRP) procedures run to their verdicts (rest on
        // `after`, `turn`, waits inside handlers, step changes seen at once and entries by number)

        /// <summary>Runs InitializeTestset, CheckAmbientTemp, FillTray and the test-set entry, as the Host does; the entry's test.</summary>
        private static LCBase RunIrp(string entry, string device, string testSet = null)
        {
            // CheckAmbientTemp stores the ambient and FillTray places the vials before the IRP
            // entry runs.
            return RunInOrder(device, testSet, "InitializeTestset", "CheckAmbientTemp", "FillTray", entry);
        }

        private static string[] IrpValues(LCBase test)
        {
            // Values are returned in recording order, so the IRP tests compare whole sequences,
            // including their order.
            return test.TestResult.NAMEDVALUES.Select(v => v.VALUE).ToArray();
        }

        [Fact]
        public void IrpLevelSensingPassesOnItsVacuumsAndFillDropAndFailsOnALevelVacuumOutOfLimits()
        {
            LCBase good = RunIrp("7", Path.Combine(Data, "irplevelsensing.device"));
            Assert.Equal(TESTSTATUS.PASSED, good.TestResult.STATUS);
            Assert.Equal("Sys press reached switch off press drop fill OK", good.Log.Last().Text);
            Assert.Equal(new[] { "-350.00", "-5.00", "160.00" }, IrpValues(good));
            // Every "-350" in the file becomes "-200". The level-sensing vacuum then falls outside
            // its limits, and the value recorded as -200.00 is invalid.
            LCBase bad = RunIrp("7", ChangedDevice("irplevelsensing.device", l => l.Replace("-350", "-200")));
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
            // The appended prsc 1 reply refuses pressure control, and the procedure reports that
            // as its own cleaning-tubes error.
            LCBase bad = RunIrp("12", ChangedDevice("irppreparesystem.device", l => l, "reply G7150A prsc 1 => ERROR 17 Pressure control not available"));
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
            // Only the values that carry EXTENDED_INFO are checked here, giving five labels in
            // recording order.
            Assert.Equal(new[] { "TimeToCreateSysPressure", "LeakUpToFlushValve", "PressureDropFlushValve", "LeakPressureSystem", "PressureDropAmbientValve" },
                good.TestResult.NAMEDVALUES.Where(v => v.EXTENDED_INFO != null).Select(v => v.EXTENDED_INFO).ToArray());
            // Lowering one reading in the PRSC 2 signal from 994 to 850 raises the leak to 2.50.
            // The procedure aborts, and its last value is labelled LeakUpToFlushValve.
            LCBase bad = RunIrp("10", ChangedDevice("irppressuresystem.device", l => l.StartsWith("after 200 signal G7150A PRSC 2") ? l.Replace(" 994", " 850") : l));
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
            // Moves the start pressure from 49.98 to 56, outside the range accepted for the
            // tightness test. 56.00 is recorded last and is invalid.
            LCBase bad = RunIrp("21", ChangedDevice("irpriseandfall.device", l => l.StartsWith("after 200 signal G7150A Valve:Switch 6,1 => 14 250 1 48") ? l.Replace("49.98", "56") : l));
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
            // Exactly five signals in the collection must hold three points each.
            Assert.Equal(5, good.TestResult.SIGNALCOLLECTIONS.Single().SIGNALS.Count(s => s.GetSignalDataY().Length == 3));
            // The appended POFS reply refuses the calibration start. The comment quotes that reply
            // after a fixed prefix.
            LCBase bad = RunIrp("14", ChangedDevice("irpsensorcalibration.device", l => l, "reply G7150A POFS => ERROR 17 Sensor offset out of range"));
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
            LCBase bad = RunIrp("20", ChangedDevice("irpvacuumsystem.device", l => l.StartsWith("after 200 signal G7150A valve:switch 4,1")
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
            // Only with leak set is 11994 replaced by 11800 in the hprs_pressure line, and the run
            // then stops at the first leak check.
            string device = ChangedDevice("irphighpressure.device", l => leak && l.Contains("hprs_pressure -2 => turn 1 ") ? l.Replace(" 11994", " 11800") : l);
            string testSet = TestSet("IRPHighPressure", t => t.Elements("Value").Single(v => (string)v.Attribute("name") == "IsModuleTest").Value = moduleTest);
            LCBase test = RunIrp("13", device, testSet);
            Assert.Equal(status, test.TestResult.STATUS);
            // The "Instrument is ready" line is logged exactly when IsModuleTest is NO, so YES
            // skips the readiness step.
            Assert.Equal(moduleTest == "NO", test.Log.Any(l => l.Text == "Instrument is ready"));
            if (leak)
            {
                Assert.Equal("Leak is higher than the limit", test.TestResult.COMMENT);
                Assert.Equal(new[] { "12000.00", "3.33" }, IrpValues(test));
                return;
            }
            Assert.Equal("Dev calc measure press OK", test.Log.Last().Text);
            // A passing run records a pressure and deviation for five positions, then three final
            // values. Eight of these values carry EXTENDED_INFO labels.
            Assert.Equal(new[] { "12000.00", "0.10", "12000.00", "0.10", "12000.00", "0.10", "12000.00", "0.10", "12000.00", "0.10", "1710.00", "1710.00", "10.00" }, IrpValues(test));
            Assert.Equal(8, test.TestResult.NAMEDVALUES.Count(v => v.EXTENDED_INFO != null));
        }

        // The tray, lifter and electrode alignment procedures run to their verdicts; the Host shows a procedure's own panel
        // (rest on `turn` and entries by number)

        /// <summary>A device file of tests/data/part009 with the line that starts with a text replaced (no text: a line added).</summary>
        private static string Changed(string file, string start, string line)
        {
            // A null start appends the line. Otherwise every line that begins with start is
            // replaced by the given line, and an empty line stands in where the entry was.
            return start == null ? ChangedDevice(file, l => l, line) : Changed(file, start, l => line);
        }

        /// <summary>Runs the entry after InitializeTestset and checks its status, message and recorded values.</summary>
        private static LCBase RunsTo(string entry, string device, TESTSTATUS status, string message, params string[] values)
        {
            // Runs only InitializeTestset before the entry.
            LCBase test = Run(entry, device)[1];
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            // The message must open some log line, and for a run that did not pass it must also be
            // the whole comment.
            if (status != TESTSTATUS.PASSED)
                Assert.Equal(message, test.TestResult.COMMENT);
            // The recorded values must match in count and order exactly, so an early stop shows up
            // as a shorter array.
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
            // Entry 8 is run. The second case replaces the second pin reading with one 100 lower,
            // and the third case appends an uninitialised vial-handler state, which aborts after
            // the first value.
            RunsTo("8", line == null ? Path.Combine(Data, "traybeltslip.device") : Changed("traybeltslip.device", start, line), status, message, values);
        }

        [Theory]
        [InlineData(null, null, TESTSTATUS.PASSED, "Lift finger clearance OK", new[] { "0.90" })]
        [InlineData("diag G7150A DIAG:LIST \"OffsetInlt\"", "diag G7150A DIAG:LIST \"OffsetInlt\" => OffsetInlt, 0.1, 3.2", TESTSTATUS.FAILED, "Lift finger clearance not OK", new[] { "1.70" })]
        [InlineData("diag G7150A DIAG:LIST \"OffsetOutl\"", "", TESTSTATUS.ABORTED, "Timeout get lift finger clearance outlet", new string[0])]
        [InlineData("diag G7150A DIAG:LIST \"OffsetRepl\"", "", TESTSTATUS.ABORTED, "Timeout get lift finger clearance replenish", new string[0])]
        public void TrayBeltTensionTakesTheMeanClearanceOfTheLiftFingers(string start, string line, TESTSTATUS status, string message, string[] values)
        {
            // Entry 9 is run. Replacing the inlet offset raises the mean clearance to 1.70, while
            // removing the outlet or replenish offset aborts the run before any value is recorded.
            RunsTo("9", line == null ? Path.Combine(Data, "traybelttension.device") : Changed("traybelttension.device", start, line), status, message, values);
        }

        [Theory]
        [InlineData(null, TESTSTATUS.PASSED, "High current move OK", new[] { "0.00", "-3.00", "2.00", "-3.00" })]
        [InlineData("trace G7150A call ClosedLoopMove(\"Tray\",10000,0,1,2,0,0) => EndOfMove Enc:20060, Flags: 0", TESTSTATUS.FAILED, "Low current move not OK", new[] { "-60.00" })]
        public void TrayEaseOfMoveFailsWhenTheTrayMovesWithTheCurrentOff(string line, TESTSTATUS status, string message, string[] values)
        {
            // Entry 11 is run. A move with the current off that ends at encoder 20060 records
            // -60.00 and fails the low-current check.
            RunsTo("11", line == null ? Path.Combine(Data, "trayeaseofmove.device") : Changed("trayeaseofmove.device", "trace G7150A call ClosedLoopMove(\"Tray\",10000,0,1,2,0,0)", line), status, message, values);
        }

        [Theory]
        [InlineData(true, TESTSTATUS.PASSED, "Filling of tray completed")]
        [InlineData(false, TESTSTATUS.ABORTED, "Aborted by user while filling tray")]
        public void FillTrayAsksForTheVialsOfTheRunsTestsUntilTheyAreInTheTray(bool filled, TESTSTATUS status, string message)
        {
            // Blanking the OK answer leaves the tray prompt unanswered, and FillTray aborts. The
            // FillTray result is at index 1.
            string device = filled ? Path.Combine(Data, "filltray.device") : Changed("filltray.device", "answer OK", "");
            // Entry 5 follows FillTray so the prompt lists the vials that this run's tests need.
            LCBase test = TestRunner.Run(new[] { "InitializeTestset", "FillTray", "5" }, device, null, new StringWriter())[1];
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            // The single transcript entry holds the prompt text and ends with either the answer or
            // "(no answer)".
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
            // Replaces the up-move motor currents. A reading of 95 aborts the run after four
            // values, with the deviation -85.00 recorded last.
            File.WriteAllLines(device, File.ReadAllLines(Path.Combine(Data, "liftermovementandpositioning.device")).Select(l => l.Replace(" 200 205 195 200 200 ", " " + upCurrents + " ")));
            LCBase test = Run("15", device)[1];
            Assert.Equal(status, test.TestResult.STATUS);
            Assert.Contains(test.Log, l => l.Text.StartsWith(message));
            NAMEDVALUE[] values = test.TestResult.NAMEDVALUES.ToArray();
            Assert.Equal(new[] { "60000.00", status == TESTSTATUS.PASSED ? "200.00" : "180.00", "251.00", deviation }, values.Take(4).Select(v => v.VALUE).ToArray());
            // A full pass records 63 values under 15 distinct labels. An abort keeps only the
            // first four values, each with its own label.
            Assert.Equal(status == TESTSTATUS.PASSED ? 63 : 4, values.Length);
            Assert.Equal(status == TESTSTATUS.PASSED ? 15 : 4, values.Select(v => v.EXTENDED_INFO).Distinct().Count());
        }

        [Theory]
        [InlineData("30004", TESTSTATUS.PASSED, "Encoder dev within limit", new[] { "6.00", "0.00", "0.00" })]
        [InlineData("30080", TESTSTATUS.FAILED, "Encoder dev not within limit", new[] { "82.00" })]
        public void LifterEndstopDeviationIsTheScatterOfTheLastEndStops(string eighth, TESTSTATUS status, string message, string[] values)
        {
            // Entry 17 is run. Only the eighth inlet move's end-stop encoder is replaced, and
            // 30080 widens the scatter enough to fail after the first value.
            RunsTo("17", Changed("lifterendstopdeviation.device", "trace G7150A call ClosedLoopMove(\"Inlet\",30000,0,1,60,70,0) => turn 8 ",
                "trace G7150A call ClosedLoopMove(\"Inlet\",30000,0,1,60,70,0) => turn 8 EndOfMove Enc:" + eighth + ", Flags: 0"), status, message, values);
        }

        [Theory]
        [InlineData("-0.1", TESTSTATUS.PASSED, "Lift finger deviation in limit", new[] { "0.10", "-0.10", "0.20" })]
        [InlineData("-0.5", TESTSTATUS.FAILED, "Lift finger deviation out of limit", new[] { "0.10", "-0.50" })]
        public void LifterInstallationAccuracyChecksEachLiftFingersCentre(string outlet, TESTSTATUS status, string message, string[] values)
        {
            LCBase test = RunsTo("18", Changed("lifterinstallationaccuracy.device", "diag G7150A DIAG:LIST \"OffsetOutl\"", "diag G7150A DIAG:LIST \"OffsetOutl\" => OffsetOutl, " + outlet + ", 0.9"), status, message, values);
            // The labels follow the inlet, outlet and replenish order, cut to the number of values
            // that were recorded before any failure.
            Assert.Equal(new[] { "InletLiftFingerCenterDeviation", "OutletLiftFingerCenterDeviation", "ReplenishLiftFingerCenterDeviation" }.Take(values.Length), test.TestResult.NAMEDVALUES.Select(v => v.EXTENDED_INFO));
        }

        [Theory]
        [InlineData("15110 open", TESTSTATUS.PASSED)]
        [InlineData("15111 closed", TESTSTATUS.ERROR)]
        public void TheAlignmentPanelIsWorkedThroughTheAnswersWhileTheDoorIsOpen(string door, TESTSTATUS status)
        {
            // Sets the tray door state. With it open, the scripted answers work the panel. With it
            // closed, the panel never runs and the appended two-unit timeout ends the run as an
            // error.
            string device = Changed("electrodereplneedlealignment.device", "state G7150A TrayDoor", "state G7150A TrayDoor " + door);
            File.AppendAllLines(device, new[] { "timeout 2" });
            LCBase test = Run("19", device)[1];
            Assert.Equal(status, test.TestResult.STATUS);
            string[] pressed = { "Panel button -> Move to alignment position", "Panel button -> Check lifter alignment", "Panel button -> Alignment finished",
                "Please make sure the front cover is installed and press OK! -> OK" };
            // On a pass, the transcript lists the three panel buttons followed by the cover
            // prompt. On a failure it stays empty.
            Assert.Equal(status == TESTSTATUS.PASSED ? pressed : new string[0], Agilent.LabDeviceToolkit.Windows.Forms.OperatorAnswers.Transcript);
            if (status != TESTSTATUS.PASSED)
                Assert.Contains("neither ended nor moved", test.TestResult.COMMENT);
        }
    }
}
