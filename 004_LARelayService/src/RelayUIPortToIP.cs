using System;
using System.Drawing;
using System.Windows.Forms;

namespace LARelayService
{
    /// <summary>
    /// One row of a relay control: a listen port of the relay service and the instrument address
    /// it passes on to. Edits mark the row (Tag) and its relay as changed and are reported through
    /// OnMessage; Remove hides the row and asks to delete its connection.
    /// </summary>
    public class RelayUIPortToIP : UserControl
    {
        private readonly RelayUI mRelayUI;
        private readonly string mRelayAddress;
        private int mLastPort;
        private string mLastDeviceAddress;
        private string mTestConnectionInfo;

        private readonly TextBox txtPort = new TextBox { Name = "txtPort", Location = new Point(60, 6), Size = new Size(80, 20) };
        private readonly TextBox txtDeviceAddress = new TextBox { Name = "txtDeviceAddress", Location = new Point(160, 6), Size = new Size(220, 20) };
        private readonly Label lblActive = new Label { Name = "lblActive", Location = new Point(390, 9), Size = new Size(100, 16) };
        private readonly Label lblTestResult = new Label { Name = "lblTestResult", Location = new Point(500, 9), Size = new Size(150, 16) };
        private readonly Button btnRemove = new Button { Name = "btnRemove", Location = new Point(660, 4), Size = new Size(70, 24) };
        private readonly ToolTip toolTip = new ToolTip { AutoPopDelay = 30000 };

        public event EventHandler<NotificationEventArgs> OnMessage;

        public RelayUIPortToIP(RelayUI relayUI, string relayAddress, string port, string deviceAddress, string userInfo, int activeRelayCounter)
        {
            mRelayUI = relayUI;
            mRelayAddress = relayAddress;
            mTestConnectionInfo = "";
            Size = new Size(740, 34);
            txtPort.Text = port;
            txtDeviceAddress.Text = mLastDeviceAddress = deviceAddress;
            if (!int.TryParse(port, out mLastPort))
                mLastPort = -1;
            // -1: not on the relay service yet; else the number of sessions passed on right now
            lblActive.Text = activeRelayCounter > 0 ? string.Format(Properties.Resources.PortRowActiveConnections, activeRelayCounter) : "";
            btnRemove.Text = Properties.Resources.PortRowRemove;
            btnRemove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            toolTip.SetToolTip(txtDeviceAddress, userInfo);
            toolTip.SetToolTip(lblActive, userInfo);
            Controls.AddRange(new Control[] { txtPort, txtDeviceAddress, lblActive, lblTestResult, btnRemove });
            txtPort.TextChanged += txtPort_TextChanged;
            txtDeviceAddress.TextChanged += txtDeviceAddress_TextChanged;
            btnRemove.Click += btnRemove_Click;
        }

        /// <summary>The listen port as typed.</summary>
        public string Port
        {
            get { return txtPort.Text; }
        }

        /// <summary>The instrument address as typed: "host", or "host:port" for a port other than 9100.</summary>
        public string DeviceAddress
        {
            get { return txtDeviceAddress.Text; }
        }

        /// <summary>The result of the last connection test, empty before one.</summary>
        public string TestConnectionInfo
        {
            get { return mTestConnectionInfo; }
        }

        public void SetConnectionTestResult(TestConnectionInfo testConnectionInfo)
        {
            mTestConnectionInfo = testConnectionInfo.Details;
            lblTestResult.Text = testConnectionInfo.Details;
            lblTestResult.ForeColor = testConnectionInfo.Passed ? Color.DarkGreen : Color.DarkRed;
        }

        private void txtPort_TextChanged(object sender, EventArgs e)
        {
            int newPort;
            if (!int.TryParse(txtPort.Text, out newPort) || newPort == mLastPort)
            {
                Changed(null);
                return;
            }
            int oldPort = mLastPort;
            mLastPort = newPort;
            Changed(new NotificationEventArgs(oldPort, newPort));
        }

        private void txtDeviceAddress_TextChanged(object sender, EventArgs e)
        {
            if (txtDeviceAddress.Text == mLastDeviceAddress)
                return;
            mLastDeviceAddress = txtDeviceAddress.Text;
            Changed(new NotificationEventArgs(NotificationType.ChangedDestination));
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            Visible = false;
            Changed(new NotificationEventArgs(NotificationType.DeleteMe));
        }

        /// <summary>Marks the row and its relay as changed and reports the change, if any.</summary>
        private void Changed(NotificationEventArgs notification)
        {
            Tag = mRelayAddress;
            mRelayUI.ConfigDirty = true;
            if (notification != null && OnMessage != null)
                OnMessage(this, notification);
        }
    }
}
