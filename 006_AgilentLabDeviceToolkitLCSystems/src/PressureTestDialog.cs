/*
 * Collects the pressure test conditions from the operator in a modal form and hands them back to
 * the caller. The constructor copies a PressureTestUIInput into three NumericUpDown fields,
 * clamping each value into its field's range, and lays out one label and one field per row. The
 * caller then calls ShowDialog, which in an unattended run answers from OperatorAnswers without
 * showing the form. Afterwards GetDialogResults packs the form's DialogResult property and the
 * three field values into a PressureTestUIReturn. In an unattended run the fields are never
 * edited, so the returned conditions are the clamped inputs.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit.Windows.Forms;

namespace Agilent.LabDeviceToolkit.LC.Systems {
    /// <summary>The test conditions the dialog starts with.</summary>
    public class PressureTestUIInput {
        public PressureTestUIInput(double pressureValue, double testTime, double pressureDeviation) {
            PressureValue = pressureValue;
            TestTime = testTime;
            PressureDeviation = pressureDeviation;
        }
        public double PressureValue { get; private set; }
        public double TestTime { get; private set; }
        public double PressureDeviation { get; private set; }
    }

    /// <summary>The operator's answer and the test conditions as the dialog holds them.</summary>
    public class PressureTestUIReturn {
        public DialogResult result;
        public double PressureValue;
        public double PressureDeviation;
        public double TestTime;
    }

    /// <summary>
    /// Asks the operator for the test conditions: pressure (bar), allowed deviation (bar) and
    /// measurement time (s). In an unattended run it shows nothing and takes the operator's next
    /// answer (OK keeps the conditions, anything else cancels).
    /// </summary>
    public class PressureTestDialog : Form {
        /// <summary>
        /// Pressure is whole bars from 1 to 2000; Field builds each control with its range and
        /// number of decimal places.
        /// </summary>
        private readonly NumericUpDown mPressure = Field(1, 2000, 0);
        /// <summary>
        /// Deviation keeps two decimal places, from 0 to 100 bar.
        /// </summary>
        private readonly NumericUpDown mDeviation = Field(0, 100, 2);
        /// <summary>
        /// Time is whole seconds, from 1 to 3600.
        /// </summary>
        private readonly NumericUpDown mTestTime = Field(1, 3600, 0);

        public PressureTestDialog(PressureTestUIInput input) {
            Text = Strings.StepNameEnterTestPressure;
            ClientSize = new Size(320, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // Clamping must come before the assignment, because NumericUpDown.Value throws
            // ArgumentOutOfRangeException outside Minimum..Maximum; an input pressure of 2500
            // becomes 2000, and one of 0 becomes 1.
            mPressure.Value = Clamp(mPressure, input.PressureValue);
            mDeviation.Value = Clamp(mDeviation, input.PressureDeviation);
            mTestTime.Value = Clamp(mTestTime, input.TestTime);
            AddRow(0, Strings.RVMaxSystemPressure, mPressure);
            AddRow(1, Strings.RVMaxPressureDeviation, mDeviation);
            AddRow(2, Strings.RVMeasurementTime, mTestTime);
            // Giving each button a DialogResult makes a click close the modal form with that
            // result.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(150, 120) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 120) };
            Controls.Add(ok);
            Controls.Add(cancel);
            // With these set, Enter acts as OK and Escape acts as Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>Shows the dialog; unattended, takes the operator's next answer instead.</summary>
        public new DialogResult ShowDialog() {
            // Because of 'new', this method hides Form.ShowDialog only when it is called through a
            // PressureTestDialog reference; a call through a Form reference still shows the
            // window.
            if (!OperatorAnswers.Unattended)
                return base.ShowDialog();
            // The dialog's title is passed to OperatorAnswers.NextText.
            string answer = OperatorAnswers.NextText(Text);
            // Only "OK" in any letter case gives OK; null, empty or any other answer gives Cancel.
            return string.Equals(answer, "OK", StringComparison.OrdinalIgnoreCase) ? DialogResult.OK : DialogResult.Cancel;
        }

        /// <summary>
        /// Reads the fields as they stand when this is called; each decimal is cast to double, so a
        /// deviation of 0.25 comes back as 0.25.
        /// </summary>
        public PressureTestUIReturn GetDialogResults() {
            return new PressureTestUIReturn {
                result = DialogResult,
                PressureValue = (double)mPressure.Value,
                PressureDeviation = (double)mDeviation.Value,
                TestTime = (double)mTestTime.Value
            };
        }

        /// <summary>
        /// Rows are 32 pixels apart, with each field 2 pixels above its label: row 2 puts the label
        /// at y 78 and the field at y 76.
        /// </summary>
        private void AddRow(int row, string label, NumericUpDown field) {
            Controls.Add(new Label { Text = label, Location = new Point(10, 14 + row * 32), Size = new Size(170, 20) });
            field.Location = new Point(190, 12 + row * 32);
            field.Width = 120;
            Controls.Add(field);
        }

        private static NumericUpDown Field(decimal min, decimal max, int decimals) {
            return new NumericUpDown { Minimum = min, Maximum = max, DecimalPlaces = decimals };
        }

        private static decimal Clamp(NumericUpDown field, double value) {
            // The value is cast to decimal before clamping; a NaN or a double outside decimal's
            // range makes this cast throw OverflowException.
            return Math.Min(field.Maximum, Math.Max(field.Minimum, (decimal)value));
        }
    }
}
