// Stand-in for the test engine's operator dialogs: a message box with an icon and buttons, and a
// value input. In a window they are real dialogs; in an unattended run (the Host's --test runner)
// the operator's answer is the next "answer" rule of the device file, and no dialog is shown.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Agilent.LabDeviceToolkit.Windows.Forms
{
    public static class UIMessageDialog
    {
        public enum Icons
        {
            Information,
            Question,
            Warning
        }

        public enum Buttons
        {
            OK,
            OKCancel,
            YES_NO,
            RetryCancel
        }

        private static Form current;

        /// <summary>Asks the operator; unattended, takes the next answer instead.</summary>
        public static DialogResult Show(string text, Icons icon, Buttons buttons, int width = 420, int height = 200)
        {
            if (OperatorAnswers.Unattended)
                return OperatorAnswers.Next(text, buttons);
            DialogResult[] results = buttons == Buttons.OK ? new[] { DialogResult.OK }
                : buttons == Buttons.OKCancel ? new[] { DialogResult.OK, DialogResult.Cancel }
                : buttons == Buttons.YES_NO ? new[] { DialogResult.Yes, DialogResult.No }
                : new[] { DialogResult.Retry, DialogResult.Cancel };
            using (Form form = Dialog(icon.ToString(), text, null, results, width, height))
            {
                current = form;
                DialogResult result = form.ShowDialog();
                current = null;
                return result;
            }
        }

        /// <summary>Closes the dialog that is showing, as if its first button was pressed.</summary>
        public static void CloseCurrent()
        {
            Form form = current;
            if (form != null && form.IsHandleCreated)
                form.BeginInvoke((Action)(() => form.DialogResult = form.AcceptButton.DialogResult));
        }

        /// <summary>
        /// Asks the operator for a value that the input's pattern accepts; null on Cancel.
        /// Unattended, the next answer is the value ("OK" keeps the default, "Cancel" cancels).
        /// </summary>
        public static InputValueDescription ShowValueInput(string text, Icons icon, Buttons buttons, InputValueDescription input)
        {
            if (OperatorAnswers.Unattended)
            {
                string answer = OperatorAnswers.NextText(text);
                if (answer == null || answer.Equals("Cancel", StringComparison.OrdinalIgnoreCase))
                    return null;
                if (answer.Equals("OK", StringComparison.OrdinalIgnoreCase))
                    return input;
                if (!input.Accepts(answer))
                    return null;
                input.Value = answer;
                return input;
            }
            TextBox box = new TextBox { Text = input.Value };
            using (Form form = Dialog(input.Name, text, box, new[] { DialogResult.OK, DialogResult.Cancel }, 420, 200))
                while (form.ShowDialog() == DialogResult.OK)
                    if (input.Accepts(box.Text))
                    {
                        input.Value = box.Text;
                        return input;
                    }
            return null;
        }

        private static Form Dialog(string title, string text, Control field, DialogResult[] results, int width, int height)
        {
            Form form = new Form { Text = title, ClientSize = new Size(width, height), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen };
            form.Controls.Add(new Label { Text = text, Location = new Point(10, 10), Size = new Size(width - 20, height - 80) });
            if (field != null)
            {
                field.SetBounds(10, height - 65, width - 20, 20);
                form.Controls.Add(field);
            }
            for (int i = 0; i < results.Length; i++)
            {
                Button button = new Button { Text = results[i].ToString(), DialogResult = results[i], Location = new Point(width - 90 * (results.Length - i), height - 35) };
                form.Controls.Add(button);
                if (i == 0)
                    form.AcceptButton = button;
                else
                    form.CancelButton = button;
            }
            return form;
        }
    }

    /// <summary>A value the operator is asked for: its name, the pattern it must match, its value.</summary>
    public class InputValueDescription
    {
        public InputValueDescription(string name, Regex pattern, string value)
        {
            Name = name;
            Pattern = pattern;
            Value = value;
        }
        public string Name { get; private set; }
        public Regex Pattern { get; private set; }
        public string Value { get; set; }

        public bool Accepts(string text)
        {
            return Pattern == null || Pattern.IsMatch(text);
        }
    }

    /// <summary>
    /// The operator's answers of an unattended run, in order (the device file's "answer" rules).
    /// When none is left, a dialog is answered Cancel (No for a yes/no question) and a value input
    /// gets no value.
    /// </summary>
    public static class OperatorAnswers
    {
        private static readonly Queue<string> answers = new Queue<string>();

        public static bool Unattended { get; private set; }

        /// <summary>What was asked and answered, in order.</summary>
        public static List<string> Transcript { get; } = new List<string>();

        /// <summary>Sets the answers of an unattended run; null for a run with real dialogs.</summary>
        public static void Set(IEnumerable<string> list)
        {
            lock (answers)
            {
                answers.Clear();
                foreach (string a in list ?? new string[0])
                    answers.Enqueue(a);
                Transcript.Clear();
                Unattended = list != null;
            }
        }

        /// <summary>The next answer as text, or null when none is left.</summary>
        public static string NextText(string question)
        {
            lock (answers)
            {
                string answer = answers.Count > 0 ? answers.Dequeue() : null;
                Transcript.Add(question + " -> " + (answer ?? "(no answer)"));
                return answer;
            }
        }

        /// <summary>The next answer when it is a wanted one (it is then taken), else null and it stays.</summary>
        public static string NextTextIf(string question, Predicate<string> wanted)
        {
            lock (answers)
                return answers.Count > 0 && wanted(answers.Peek()) ? NextText(question) : null;
        }

        internal static DialogResult Next(string question, UIMessageDialog.Buttons buttons)
        {
            string answer = NextText(question);
            if (answer != null && Enum.TryParse(answer, true, out DialogResult result))
                return result;
            return buttons == UIMessageDialog.Buttons.YES_NO ? DialogResult.No : DialogResult.Cancel;
        }
    }
}
