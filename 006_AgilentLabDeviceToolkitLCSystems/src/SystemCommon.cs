using System;
using System.Linq;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.LC.GenericTestMethods;
using Agilent.LabDeviceToolkit.Windows.Forms;
using Agilent.LabDeviceToolkit.Xml;

namespace Agilent.LabDeviceToolkit.LC.Systems {
    /// <summary>
    /// The common base of the LC system tests: finding modules, sending commands with their error
    /// handling, the operator dialogs and the helpers for pressure and flow signals.
    /// </summary>
    public abstract class SystemCommon : GenericTestProcedure {

        /// <summary>The first module whose type starts with the given type, or null.</summary>
        public static LC1100Module FindModule(InstrumentControl instrument, string moduleType) {
            return instrument.Modules.FirstOrDefault(m => m.ModuleType.StartsWith(moduleType, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Logs the error and, while the test runs, ends it with the status and the text as comment.</summary>
        public static void ErrorAction(LCBase test, TESTSTATUS status, string text) {
            test.AddLogLine(text, LOG_CATEGORY.Error);
            if (test.TestAutomation.IsRunning && test.TestAutomation.EndStatus == null) {
                test.TestResult.SET_COMMENT = text;
                test.TestAutomation.Abort(status);
            }
        }

        /// <summary>Sends a command; a rejected command is logged.</summary>
        public static void InstrumentCommand(LCBase test, LC1100Module module, string command) {
            InstrumentCommand(test, module, command, null);
        }

        /// <summary>Sends a command; a rejected command ends the test as an error with the text.</summary>
        public static void InstrumentCommand(LCBase test, LC1100Module module, string command, string errorText) {
            EPTrace.InstrumentCommand(command);
            LCReplyData reply = test.Instrument.SendCommand(module, command);
            if (reply.IsAcceptedCommand)
                return;
            string text = (errorText ?? "Command rejected") + " (" + command + ": " + reply.UnParsed + ")";
            if (errorText == null)
                test.AddLogLine(text, LOG_CATEGORY.Error);
            else
                ErrorAction(test, TESTSTATUS.ERROR, text);
        }

        /// <summary>Sends the commands in order; the first rejected one ends the test as an error.</summary>
        public static void InstrumentCommand(LCBase test, LC1100Module module, string[] commands, string errorText) {
            foreach (string command in commands) {
                if (test.TestAutomation.EndStatus != null)
                    return;
                InstrumentCommand(test, module, command, errorText);
            }
        }

        /// <summary>Asks the operator.</summary>
        public static DialogResult ShowStandardLDTDialog(string text, UIMessageDialog.Buttons buttons, UIMessageDialog.Icons icon) {
            return UIMessageDialog.Show(text, icon, buttons);
        }

        /// <summary>Stops the keep-pressure mode and the flow of the pump.</summary>
        public static void ReleasePressureCall(LCBase test, LC1100Module pump) {
            InstrumentCommand(test, pump, "BKPR:STOP;FLOW 0;BLCK 0");
        }

        /// <summary>Asks an attending operator to flush the system; Cancel aborts the test.</summary>
        public void ShowDialogPurgeConditionalCall(string stepName) {
            AskOperator(stepName, Strings.StepDescFlushSystem);
        }

        /// <summary>Asks an attending operator to insert the blank nut; Cancel aborts the test.</summary>
        public void ShowDialogBlanknutConditionalCall(string stepName) {
            AskOperator(stepName, Strings.PressureTestStepDescInsertBlankNut);
        }

        private void AskOperator(string stepName, string text) {
            if (UnattendedFlag)
                return;
            if (ShowStandardLDTDialog(stepName + "\n\n" + text, UIMessageDialog.Buttons.OKCancel, UIMessageDialog.Icons.Information) != DialogResult.OK)
                TestAutomation.Abort(TESTSTATUS.ABORTED);
        }

        /// <summary>
        /// True when there are at least <paramref name="count"/> values and the last of them all lie
        /// within <paramref name="maxDeviation"/> of <paramref name="pressure"/>.
        /// </summary>
        public static bool CheckPressure(double[] values, int count, double pressure, double maxDeviation) {
            if (count < 0 || values.Length < count)
                return false;
            return values.Skip(values.Length - count).All(v => System.Math.Abs(v - pressure) <= maxDeviation);
        }

        /// <summary>The raw points multiplied by the factor.</summary>
        public static double[] ScaleData(double[] data, double factor) {
            return data.Select(d => d * factor).ToArray();
        }
    }
}
