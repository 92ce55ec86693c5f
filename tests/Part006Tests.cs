/*
 * Runs the LC diagnostic tests through TestRunner against scripted device files from the output
 * folder's data/part006, and checks the status, comment and ResultingFlowValue each one reports.
 * Device builds variants of the passing device by dropping the lines with a given prefix and
 * appending others. The last theory calls SystemCommon.CheckPressure directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Agilent.LabDeviceToolkit.LC;
using Agilent.LabDeviceToolkit.LC.Systems;
using Agilent.LabDeviceToolkit.Xml;
using Host;
using Xunit;

namespace Tests
{
    public class Part006Tests
    {
        private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "part006");

        private static LCBase Run(string test, string device)
        {
            // Runs one test on one device, sends the output to a throwaway StringWriter, and takes
            // the single result.
            return TestRunner.Run(new[] { test }, device, null, new StringWriter())[0];
        }

        /// <summary>The passing device file without the lines that start with drop, and with the lines added.</summary>
        private static string Device(string drop, params string[] add)
        {
            string path = Path.GetTempFileName();
            // A null drop keeps every line. Lines are matched by prefix, so "module G4226A" drops
            // each line starting that way, and added lines follow the original ones.
            File.WriteAllLines(path, File.ReadAllLines(Path.Combine(Data, "passing.device")).Where(l => drop == null || !l.StartsWith(drop)).Concat(add));
            return path;
        }

        [Theory]
        [InlineData("PressureTest", "passing.device", TESTSTATUS.PASSED, 1.2)]
        [InlineData("PressureTest", "failing.device", TESTSTATUS.FAILED, 5.2)]
        [InlineData("BlockageTest", "passing.device", TESTSTATUS.PASSED, 0.85)]
        [InlineData("BlockageTest", "failing.device", TESTSTATUS.FAILED, 0.3)]
        public void MeasuredFlowIsComparedWithItsLimit(string test, string device, TESTSTATUS status, double flow)
        {
            LCBase run = Run(test, Path.Combine(Data, device));
            Assert.Equal(status, run.TestResult.STATUS);
            NAMEDVALUE value = run.TestResult.NAMEDVALUES.Single(v => v.NAME == "ResultingFlowValue");
            // Precision 1 compares after rounding to one decimal place. ISVALID must be true
            // exactly when the test passed.
            Assert.Equal(flow, double.Parse(value.VALUE, System.Globalization.CultureInfo.InvariantCulture), 1);
            Assert.Equal(status == TESTSTATUS.PASSED, value.ISVALID);
        }

        [Fact]
        public void TheFlowIsSentWithADotUnderACommaCulture()
        {
            CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
            // Under de-DE the decimal separator is a comma. The added reply answers any FLOW
            // command containing a comma with an error, so a pass shows the flow was sent with a
            // dot. The default culture is process-wide, hence the restore in finally.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                LCBase run = Run("BlockageTest", Device(null, "reply G4220A FLOW *,* => ERROR 5 no comma"));
                Assert.Equal(TESTSTATUS.PASSED, run.TestResult.STATUS);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("PressureTest", null, "reply G4220A HIPR * => ERROR 12 out of range", TESTSTATUS.ERROR, "High pressure limit not set (HIPR 450: ERROR 12 out of range)")]
        [InlineData("BlockageTest", "module G4226A", null, TESTSTATUS.FAILED, "No valid ALS found")]
        [InlineData("BlockageTest", "state G4226A", "state G4226A Ready 2 busy", TESTSTATUS.FAILED, "ALS not ready for start")]
        [InlineData("BlockageTest", "answer OK", null, TESTSTATUS.ABORTED, null)]
        public void AMissingModuleARejectedCommandOrACancelEndsTheTest(string test, string drop, string add, TESTSTATUS status, string comment)
        {
            // Each case removes or replaces one device line. A rejected HIPR command ends in ERROR
            // with the command in the comment, a missing or busy ALS fails the test, and without
            // the OK answer the test is aborted with no comment; none leaves a filled flow value.
            LCBase run = Run(test, Device(drop, add == null ? new string[0] : new[] { add }));
            Assert.Equal(status, run.TestResult.STATUS);
            Assert.Equal(comment, run.TestResult.COMMENT);
            Assert.DoesNotContain(run.TestResult.NAMEDVALUES, v => v.NAME == "ResultingFlowValue" && v.VALUE != "");
        }

        [Theory]
        [InlineData(new double[] { 380, 399, 401, 400 }, 3, true)]
        [InlineData(new double[] { 399, 401, 400 }, 4, false)]
        [InlineData(new double[] { 400, 403, 400 }, 3, false)]
        public void PressureIsConstantWhenItsLastValuesStayWithinTheDeviation(double[] values, int count, bool constant)
        {
            // Target 400, deviation 2: the last three of 380, 399, 401, 400 stay within 398..402,
            // so the pressure counts as constant. Asking for four of only three values does not,
            // and 403 lies outside the band.
            Assert.Equal(constant, SystemCommon.CheckPressure(values, count, 400, 2));
        }
    }
}
