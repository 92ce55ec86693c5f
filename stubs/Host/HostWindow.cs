// Stand-in for the host program's main window: lists the app screens and the test procedures;
// picking one opens it (a test procedure runs with a device file that the user picks).
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;

namespace Host
{
    public class HostWindow : Form
    {
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill };
        private readonly Label status = new Label { Dock = DockStyle.Bottom, Height = 24 };
        private readonly Dictionary<Type, string> names = new Dictionary<Type, string>();

        public HostWindow()
        {
            Text = "Host";
            Width = 640;
            Height = 480;
            foreach (Type t in AppLoader.AppScreenTypes())
            {
                names[t] = AppLoader.AppName(t);
                list.Items.Add(t);
            }
            foreach (Type t in TestRunner.TestTypes())
                list.Items.Add(t);
            if (list.Items.Count == 0)
                status.Text = "No app screen is loaded yet.";
            list.FormattingEnabled = true;
            list.Format += (s, e) => { if (e.ListItem is Type t && names.ContainsKey(t)) e.Value = names[t]; };
            list.DoubleClick += (s, e) => OpenSelected();
            list.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) OpenSelected(); };
            Controls.Add(list);
            Controls.Add(status);
        }

        public ListBox Items { get { return list; } }

        /// <summary>Opens the app screen that is picked in the list.</summary>
        public void OpenSelected()
        {
            Type type = list.SelectedItem as Type;
            if (type == null)
                return;
            if (typeof(Agilent.LabDeviceToolkit.LC.LCBase).IsAssignableFrom(type))
            {
                TestRunner.RunInWindow(type, this);
                return;
            }
            IAppScreen screen = AppLoader.Create(type);
            if (screen == null)
            {
                status.Text = type.Name + ": its prerequisites are not met.";
                return;
            }
            AppLoader.Open(screen).Show(this);
        }
    }
}
