/*
 * Lets a user send typed commands to a relay service over TCP and keeps every exchange in a
 * growing read-only transcript. The constructor builds the form, fills the relay list and makes
 * Send the Enter-key button. btnSend_Click trims the inputs, calls SendCommand and appends either
 * the reply or an exception's message, so a failed connection leaves the dialog open. SendCommand
 * opens a new connection for each command, reads one line before writing, then returns the next
 * line it reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.Sockets;
using System.Windows.Forms;

namespace LARelayService
{
    /// <summary>
    /// The Terminal: sends a command that the user types to a chosen relay service and shows its
    /// reply ("\" replies are shown decoded). In factory mode any relay address may be typed, else
    /// one of the saved relays is chosen.
    /// </summary>
    public class ExpertDialog : Form
    {
        private readonly ComboBox cmbRelay = new ComboBox { Name = "cmbRelay", Location = new Point(110, 10), Size = new Size(300, 21) };
        private readonly TextBox txtCommand = new TextBox { Name = "txtCommand", Location = new Point(110, 40), Size = new Size(300, 20) };
        private readonly Button btnSend = new Button { Name = "btnSend", Location = new Point(420, 38), Size = new Size(80, 24) };
        private readonly TextBox txtReply = new TextBox { Name = "txtReply", Location = new Point(10, 72), Size = new Size(490, 250), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9f) };
        private readonly Button btnClose = new Button { Name = "btnClose", Location = new Point(420, 330), Size = new Size(80, 24), DialogResult = DialogResult.Cancel };

        public ExpertDialog(string appName, List<string> relayAddresses, bool factoryMode)
        {
            Text = string.Format(Properties.Resources.ExpertDialogCaption, appName);
            ClientSize = new Size(510, 364);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            // DropDown accepts free text and DropDownList only the listed items; sending reads
            // cmbRelay.Text in both cases.
            cmbRelay.DropDownStyle = factoryMode ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            cmbRelay.Items.AddRange(relayAddresses.ToArray());
            // An index is set only when the list has entries, since index 0 on an empty list would
            // throw.
            if (cmbRelay.Items.Count > 0)
                cmbRelay.SelectedIndex = 0;
            btnSend.Text = Properties.Resources.ExpertDialogSend;
            btnClose.Text = Properties.Resources.ExpertDialogClose;
            txtReply.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.AddRange(new Control[] {
                new Label { Location = new Point(10, 13), Size = new Size(95, 16), Text = Properties.Resources.ExpertDialogRelay },
                new Label { Location = new Point(10, 43), Size = new Size(95, 16), Text = Properties.Resources.ExpertDialogCommand },
                cmbRelay, txtCommand, btnSend, txtReply, btnClose });
            AcceptButton = btnSend;
            CancelButton = btnClose;
            btnSend.Click += btnSend_Click;
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            string command = txtCommand.Text.Trim();
            string reply;
            try
            {
                reply = SendCommand(cmbRelay.Text.Trim(), command);
            }
            catch (Exception ex)
            {
                reply = ex.Message;
            }
            // Line ends are first reduced to bare \n and then expanded, so the multiline TextBox
            // breaks every line, e.g. "a\r\nb\nc" becomes "a\r\nb\r\nc".
            txtReply.AppendText(cmbRelay.Text + " < " + command + "\r\n" + reply.Replace("\r\n", "\n").Replace("\n", "\r\n") + "\r\n");
            // Selecting the command lets the next one be typed over it.
            txtCommand.SelectAll();
        }

        /// <summary>Sends one command line to the relay at "host" or "host:port" (23) and returns its reply.</summary>
        private static string SendCommand(string relayAddress, string command)
        {
            string host = relayAddress;
            int port = 23;
            string[] hostAndPort = relayAddress.Split(':');
            if (hostAndPort.Length == 2 && int.TryParse(hostAndPort[1], out port))
                host = hostAndPort[0];
            else
                port = 23;
            using (TcpClient client = new TcpClient(host, port))
            {
                // Socket reads give up after 10000 ms instead of waiting forever on a silent
                // relay.
                client.ReceiveTimeout = 10000;
                NetworkStream stream = client.GetStream();
                // the greeting, then the command's reply
                Helper.ReadLine(stream, false);
                // The line end CRLF closes the command; ASCII encoding turns any non-ASCII
                // character into '?'.
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(command + "\r\n");
                stream.Write(bytes, 0, bytes.Length);
                return Helper.ReadLine(stream, command.StartsWith("\\"));
            }
        }
    }
}
