// Stand-in for the host program's window of a procedure's own panel (ICustomUI): the procedure
// is created on a thread of its own that runs a message loop, so that its panel's handle lives
// there, and its CustomUI is shown docked in a window while the engine runs the procedure on the
// caller's thread. In an unattended run, the next operator answer that names one of the panel's
// buttons (its text or its name) presses it once all of the panel's buttons are enabled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit.LC;
using Agilent.LabDeviceToolkit.UIControls;
using Agilent.LabDeviceToolkit.Windows.Forms;

namespace Host
{
    public sealed class PanelWindow : IDisposable
    {
        private readonly Thread thread;
        private Form window;

        /// <summary>Creates the procedure on the panel's thread and shows its panel in a window.</summary>
        public PanelWindow(Type type, bool unattended)
        {
            Exception error = null;
            using (ManualResetEventSlim shown = new ManualResetEventSlim())
            {
                thread = new Thread(() =>
                {
                    try
                    {
                        Test = (LCBase)Activator.CreateInstance(type);
                        UserControl panel = ((ICustomUI)Test).CustomUI;
                        window = new Form { Text = type.Name, ClientSize = panel.Size };
                        panel.Dock = DockStyle.Fill;
                        window.Controls.Add(panel);
                        window.Shown += (s, e) => shown.Set();
                        if (unattended)
                        {
                            System.Windows.Forms.Timer presser = new System.Windows.Forms.Timer { Interval = 100 };
                            presser.Tick += (s, e) => Press(panel);
                            presser.Start();
                        }
                    }
                    catch (Exception e)
                    {
                        error = e;
                        shown.Set();
                        return;
                    }
                    Application.Run(window);
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Name = "Panel of " + type.Name;
                thread.Start();
                shown.Wait();
            }
            if (error != null)
                throw new InvalidOperationException(type.Name + ": its panel could not be shown: " + error.GetBaseException().Message, error);
        }

        /// <summary>The procedure, created on the panel's thread.</summary>
        public LCBase Test { get; private set; }

        /// <summary>Presses the button that the next answer names, once all of the panel's buttons are enabled.</summary>
        private static void Press(Control panel)
        {
            List<Button> buttons = Buttons(panel).ToList();
            if (buttons.Any(b => !b.Enabled))
                return;
            string answer = OperatorAnswers.NextTextIf("Panel button", a => buttons.Any(b => Names(b, a)));
            if (answer != null)
                buttons.First(b => Names(b, answer)).PerformClick();
        }

        private static bool Names(Button button, string answer)
        {
            return string.Equals(button.Text, answer, StringComparison.OrdinalIgnoreCase) || string.Equals(button.Name, answer, StringComparison.OrdinalIgnoreCase);
        }

        private static IEnumerable<Button> Buttons(Control control)
        {
            foreach (Control c in control.Controls)
            {
                if (c is Button button)
                    yield return button;
                foreach (Button b in Buttons(c))
                    yield return b;
            }
        }

        /// <summary>Closes the window and ends the panel's thread.</summary>
        public void Dispose()
        {
            if (window != null && window.IsHandleCreated)
                window.BeginInvoke((Action)window.Close);
            thread.Join(TimeSpan.FromSeconds(10));
        }
    }
}
