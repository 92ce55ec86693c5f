// Stand-in for the host's online help: shows a help topic in a window of its own (not modal).
// The topic's text is the file Help/<help file>/<topic> of the host's data folder.
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Agilent.InstrDiag.Common
{
    public static class OnlineHelp
    {
        /// <summary>Opens the topic of the help file beside the parent's window.</summary>
        public static Form ShowHelp(Control parent, string helpFile, string helpID)
        {
            string path = Path.Combine(Path.Combine(Path.Combine(AppSet.GetAppPath(), "Help"), helpFile ?? ""), helpID ?? "");
            TextBox text = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
            text.Text = File.Exists(path) ? File.ReadAllText(path) : "No help page " + helpID + " in " + helpFile + ".";
            Form window = new Form { Text = helpFile + ": " + helpID, Size = new Size(600, 400) };
            window.Controls.Add(text);
            window.Show(parent == null ? null : parent.FindForm());
            return window;
        }
    }
}
