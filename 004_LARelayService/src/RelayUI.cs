/*
 * Shows one relay service host with its rows that map a listen port to a device address, reads and
 * writes that service's configuration, and reports edits to an owner through OnMessage. The rows
 * come either from CSV lines passed to the constructor or from a query that runs on a background
 * thread once the control loads. TalkToServer exchanges text with the relay through
 * Helper.CommunicateConfiguration and parses the XML part of the reply into a working
 * configuration and an original kept for undo. UpdateConnections rebuilds the rows from the
 * working configuration on the UI thread, and each row's messages flow back through
 * portToIP_OnMessage into UpdateConfiguration and on to the owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Agilent.InstrDiag.Ctrl;
using Agilent.InstrDiag.Common.Interfaces;

namespace LARelayService
{
	public class RelayUI : UserControl
	{
		/// <summary>
		/// Height of one port row; UpdateControlHeight multiplies it by the number of visible rows,
		/// counting at least one.
		/// </summary>
		const int mcnPortControlHeight = 34;
		/// <summary>
		/// Height of everything around the rows. With three visible rows the control is 3 * 34 + 76
		/// = 178 high.
		/// </summary>
		const int mcnSurroundingsAreaHeight = 76;

		string mstrRelayAddress;
		string mstrRelayMachineName;
		/// <summary>
		/// Working configuration that UI edits change; null until a reply with XML has been parsed,
		/// so readers check it first.
		/// </summary>
		RelayServiceConfig mRelayServiceConfig;
		/// <summary>
		/// Configuration as last read from the relay; btnUndo_Click copies it back, and the Undo
		/// button stays disabled while it is null.
		/// </summary>
		RelayServiceConfig mRelayServiceConfigOrig;

		/// <summary>
		/// Set when the relay needs to be written: after a CSV import or any row edit, and cleared
		/// only by a successful exchange in TalkToServer.
		/// </summary>
		bool mDirty;

		/// <summary>
		/// Raw reply text from the relay; it is copied to the clipboard on double-click and also
		/// counts as an active configuration in UpdateRelayStatusUI.
		/// </summary>
		string mstrRelayConfiguration;
		string mstrUserInfo;
		string mstrError;
		/// <summary>
		/// Result of the last exchange; every value other than None greys out the buttons and turns
		/// the link arrow yellow.
		/// </summary>
		Helper.CommunicationIssue mCommunicationIssue;

		public event EventHandler<NotificationEventArgs> OnMessage;

		#region Constructor

		public RelayUI(string relayAddress, List<string> RelaysCSV, bool bExpertMode)
		{
			InitializeComponent();

      this.txtRelayAddress.Text = this.mstrRelayAddress = relayAddress;
			this.mstrRelayMachineName = "";
			this.mRelayServiceConfig = null;
			this.mRelayServiceConfigOrig = null;
			this.mDirty = false;
			this.mstrRelayConfiguration = "";
			this.mstrUserInfo = "";
			this.mstrError = "";
			this.mCommunicationIssue = Helper.CommunicationIssue.None;
			UpdateRelayStatusUI();
			// rows count as visible only once the control is shown: the height is taken again then
			this.VisibleChanged += delegate { UpdateControlHeight(); };

			try
			{
				// some relays, port to ip conversions found
				if (RelaysCSV != null && RelaysCSV.Count > 0)
				{
					// port redirection
					int length = 0;
					// Sorting orders the rows by their leading address field; the last row
					// processed sets the address and machine name shown.
					RelaysCSV.Sort();
					foreach (string strRelay in RelaysCSV)
					{
						string[] parameters = strRelay.Split(new char[] { ',' });
						// Rows need at least four fields (address, machine name, port, device
						// address), the layout GetRelayListCSV writes; shorter rows are skipped.
						if (parameters.Length > 3)
						{
							this.txtRelayAddress.Text = this.mstrRelayAddress = parameters[0];
							this.mstrRelayMachineName = parameters[1];
							// a relay without mappings is exported as one row with an empty port
							if (parameters[2].Trim().Length > 0)
								this.AddPortToIPPanel(parameters[2], parameters[3], null);
							length++;
						}
					}
					// Imported rows have not been sent to the relay yet, so IsRelayDirty reports
					// true until a successful exchange.
					mDirty = true;
				}
				else
				{
					// no relays or port to ip conversions found
					Thread thread = new Thread(new ThreadStart(UpdateUIFromRelay));
					// read once the control is created (Load), so that Invoke adds the rows on the UI thread: under Mono,
					// HandleCreated comes before the control knows its thread, and a quick read then added them on its own
					EventHandler start = null;
					// The handler unhooks itself so the background read starts only once, even if
					// Load is raised again.
					start = delegate { this.Load -= start; thread.Start(); };
					this.Load += start;
				}
			}
			catch (Exception)
			{
			}
		}

		#endregion

		#region Public

		/// <summary>
		/// Writes each visible, enabled row as "address,machine name,port,device address", the
		/// layout the constructor reads back; test results are appended as a fifth field on
		/// request. Rows of a hidden relay drop out, because a child reports itself invisible while
		/// its parent is hidden.
		/// </summary>
		public List<string> GetRelayListCSV(bool withTestConnectionInfo)
		{
			List<string> relayList = new List<string>();
			foreach (Control controlPort in panelPorts.Controls)
			{
				RelayUIPortToIP portToIP = controlPort as RelayUIPortToIP;
				if (portToIP != null)
				{
					if (portToIP.Visible && portToIP.Enabled)
					{
						string strRelay = this.RelayAddress + "," + this.RelayMachineName + "," + portToIP.Port + "," + portToIP.DeviceAddress;
						if (withTestConnectionInfo)
						{
							relayList.Add(strRelay + "," + portToIP.TestConnectionInfo);
						}
						else
						{
							relayList.Add(strRelay);
						}
					}
				}
			}
			return relayList;
		}

		public string RelayAddress
		{
			get { return mstrRelayAddress; }
		}

		public string RelayMachineName
		{
			get { return mstrRelayMachineName; }
		}

		public RelayServiceConfig RelayConfiguration
		{
			get { return mRelayServiceConfig; }
		}

		public string RelayStatus
		{
			get
			{
				// Falls back to the not-connected text whenever no status text came back from the
				// relay.
				return String.IsNullOrEmpty(mstrUserInfo) ? Properties.Resources.RelayNotConnected : mstrUserInfo;
			}
		}

		#endregion

		#region Instance Members

		/// <summary>
		/// Marks edits not yet applied; it enables btnUpdate, and btnTestAll_Click refuses to test
		/// while it is set.
		/// </summary>
		internal bool ConfigDirty
		{
			set 
			{
				if (value)
				{
          this.btnUpdate.Enabled = true;
				}
				else
				{
          this.btnUpdate.Enabled = false;
				}
				configDirty = value;
			}
			get { return configDirty;  }
		}
		private bool configDirty = false;

		/// <summary>
		/// True when the relay must be written: after a CSV import or row edit, or when any
		/// visible, enabled row carries a non-null Tag.
		/// </summary>
		public bool IsRelayDirty()
		{
			if (this.mDirty)
			{
				return true;
			}
			else
			{
				foreach (Control controlPort in this.panelPorts.Controls)
				{
					RelayUIPortToIP portToIP = controlPort as RelayUIPortToIP;
					if (portToIP != null && portToIP.Visible && portToIP.Enabled && portToIP.Tag != null)
					{
						return true;
					}
				}
			}
			return false;
		}

		private delegate void UpdateConnectionsDelegate();

		#endregion

		#region Event Handlers


		private void btnDelete_Click(object sender, EventArgs e)
		{
			try
			{
				// Hiding first makes this relay's rows report themselves invisible, so they fall
				// out of GetRelayListCSV and IsRelayDirty before the owner handles DeleteMe.
				this.Visible = false;
				SendMessage(this, new NotificationEventArgs(NotificationType.DeleteMe));
			}
			catch (Exception)
			{
			}
		}

		private void btnUpdate_Click(object sender, EventArgs e)
		{
			UpdateRelayService();

			// The owner is notified even when validation or the exchange failed; the outcome is
			// reported only through the status message.
			SendMessage(this, new NotificationEventArgs(NotificationType.UpdateMe));
		}

		private void btnAddConnection_Click(object sender, EventArgs e)
		{
			try
			{
				// default to the next port after the highest port number in the list.
				int nMaxPortNum = 0;
				// The new row's listen port is one above the highest used port, but never below
				// 9100. With ports 9100 and 9105 it gets 9106; with only 5000, or none, it gets
				// 9100.
				if (mRelayServiceConfig != null && mRelayServiceConfig.Connection != null)
				{
					foreach (Connection conn in mRelayServiceConfig.Connection)
					{
						nMaxPortNum = Math.Max(conn.ListenPort, nMaxPortNum);
					}
				}

				// use 9100 if there is no relay agent currently in the list, or 
				// the largest port so far is less than 9100
				int nFreePort = 9100;
				if (nMaxPortNum >= nFreePort)
				{
					nFreePort = nMaxPortNum + 1;
				}

				Connection connection = new Connection();
				connection.ListenPort = nFreePort;
				// Marked as virtual so AddPortToIPPanel builds no service tooltip for it until the
				// relay reports it back.
				connection.Virtual = true;
				mRelayServiceConfig.Connection.Add(connection);

				UpdateConnections();
			}
			catch (Exception)
			{
			}
			ConfigDirty = true;
		}

		/// <summary>
		/// Returns true when nFreePort is not yet in the list of ports
		/// in the current configuration
		/// Returns false when nFreePort is already used in a relay agt
		/// </summary>
		/// <param name="nFreePort"></param>
		/// <returns></returns>
		private bool CheckForFreePort(int nFreePort)
		{
			if (mRelayServiceConfig != null && mRelayServiceConfig.Connection != null)
			{
				foreach (Connection conn in mRelayServiceConfig.Connection)
				{
					if (conn.ListenPort == nFreePort)
					{
						return false;
					}
				}
			}
			return true;
		}

		private void btnUndo_Click(object sender, EventArgs e)
		{
			// Make sure that there is an original configuration to undo to.
			if (mRelayServiceConfigOrig != null)
			{
				// Fresh Connection objects are built so later edits to the working copy leave the
				// original unchanged. Only the listen and relay address and port are copied.
				mRelayServiceConfig = new RelayServiceConfig();
				if (mRelayServiceConfigOrig.Connection != null)
				{
					foreach (Connection connOrig in mRelayServiceConfigOrig.Connection)
					{
						Connection conn = new Connection();
						conn.ListenAddress = connOrig.ListenAddress;
						conn.ListenPort = connOrig.ListenPort;
						conn.RelayAddress = connOrig.RelayAddress;
						conn.RelayPort = connOrig.RelayPort;
						mRelayServiceConfig.Connection.Add(conn);
					}
				}
			}
			// Without an original configuration this only redraws the rows from the current
			// working copy.
			UpdateConnections();
		}

		private void btnTestAll_Click(object sender, EventArgs e)
		{
			// Tests target the ports the relay is currently running, so unapplied edits must be
			// sent first.
			if (ConfigDirty)
			{
				UIController.Instance.RemoveStatusMsg("relayConfigUpdated");
				UIController.Instance.ShowStatusMsg(Properties.Resources.PleaseApplyConfigFirst, NotificationSeverity.Informational, 3000, "relayConfigUpdated");
			}
			else
			{
				List<string> _discoveredDevices = new List<string>();
				foreach (Control controlPort in this.panelPorts.Controls)
				{
					RelayUIPortToIP portToIP = controlPort as RelayUIPortToIP;
					if (portToIP != null)
					{
						if (portToIP.Visible && portToIP.Enabled)
						{
							// the relay's host without its control port, and the listen port
							_discoveredDevices.Add(Helper.ExtractHostname(RelayAddress, ":") + ":" + portToIP.Port);
						}
					}
				}
				if (_discoveredDevices.Count > 0)
				{
					// The dialog is modal; its ConnectionInfo is read by position, so it must hold
					// one result per endpoint in the order they were added here.
					TestConnectionDialog dlgConnect = new TestConnectionDialog(_discoveredDevices, null);
					dlgConnect.ShowDialog(this);
					int i = 0;
					// Walks the rows with the same filter as the loop above, so the i-th visible,
					// enabled row gets the i-th result.
					foreach (Control controlPort in this.panelPorts.Controls)
					{
						RelayUIPortToIP portToIP = controlPort as RelayUIPortToIP;
						if (portToIP != null)
						{
							if (portToIP.Visible && portToIP.Enabled)
							{
								portToIP.SetConnectionTestResult(dlgConnect.ConnectionInfo[i++]);
							}
						}
					}
				}

			}
		}

		private void txtRelayAddress_Validated(object sender, EventArgs e)
		{
			try
			{
				// Only a real change triggers work: the relay at the new address is queried
				// synchronously on the UI thread, then the owner gets the old and new address.
				if (!this.mstrRelayAddress.Equals(this.txtRelayAddress.Text))
				{
					string strRelayOld = this.mstrRelayAddress;
					this.mstrRelayAddress = this.txtRelayAddress.Text;
					this.UpdateUIFromRelay();
					this.SendMessage(this, new NotificationEventArgs(strRelayOld, this.mstrRelayAddress));
				}
			}
			catch (Exception)
			{
			}
		}

		private void picPCRelay_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				if (!String.IsNullOrEmpty(mstrRelayConfiguration))
				{
					// Copies the relay's raw reply, or a not-available text when nothing was
					// received.
					Clipboard.SetText(mstrRelayConfiguration);
				}
				else
				{
					Clipboard.SetText(Properties.Resources.RelayConfigNotAvailable);
				}
			}
			catch (Exception)
			{
			}
		}

		private void RelayUI_Resize(object sender, EventArgs e)
		{
			AlignArrowPicture();
		}

		#endregion

		#region Private
		/// <summary>
		/// Validates every visible, enabled row and stops at the first error: device address and
		/// port must be non-empty, and the port must parse to 1024..65535 and be unique among the
		/// rows. A port of "80" fails as invalid; two rows with "9100" fail as not unique. Only
		/// when all rows pass is the configuration sent.
		/// </summary>
		public void UpdateRelayService()
		{
			string strError = string.Empty;
			List<int> usedPortNumbers = new List<int>();
			foreach (Control controlPort in this.panelPorts.Controls)
			{
				RelayUIPortToIP portToIP = controlPort as RelayUIPortToIP;
				if (portToIP != null)
				{
					if (portToIP.Visible && portToIP.Enabled)
					{
						if (String.IsNullOrEmpty(portToIP.DeviceAddress.Trim()))
						{
							strError = Properties.Resources.RelayDefinitionAddressEmpty;
							break;
						}
						if (String.IsNullOrEmpty(portToIP.Port.Trim()))
						{
							strError = Properties.Resources.RelayDefinitionPortEmpty;
							break;
						}
						int newPortNumber = 0;
						bool parseSucceeded = int.TryParse(portToIP.Port, out newPortNumber);
						if (!parseSucceeded || newPortNumber < 1024 || newPortNumber > 65535)
						{
							strError = Properties.Resources.RelayDefinitionPortInvalid;
							break;
						}
						if (usedPortNumbers.Contains(newPortNumber))
						{
							strError = Properties.Resources.RelayDefinitionPortNotUnique;
							break;
						}
						usedPortNumbers.Add(newPortNumber);
					}
				}
			}
			// Removing the previous message with the same key keeps a single update message on
			// display.
			UIController.Instance.RemoveStatusMsg("relayConfigUpdated");
			if (!String.IsNullOrEmpty(strError))
			{
				UIController.Instance.ShowStatusMsg(Properties.Resources.RelayCannotUpdate + ": " + strError, NotificationSeverity.Critical, 3000, "relayConfigUpdated");
			}
			else
			{
				TalkToServer(true);
				// A failed send leaves ConfigDirty set, so the Update button stays enabled for
				// another try.
				if (mCommunicationIssue != Helper.CommunicationIssue.None)
				{
					UIController.Instance.ShowStatusMsg(Properties.Resources.RelayCannotUpdate + ": " + mstrUserInfo, NotificationSeverity.Critical, 3000, "relayConfigUpdated");
					return;
				}
				UIController.Instance.ShowStatusMsg(String.Format(Properties.Resources.RelayConfigurationUpdated, this.txtRelayAddress.Text), NotificationSeverity.Good, 3000, "relayConfigUpdated");
				ConfigDirty = false;
				// Redraws the rows from the configuration the relay sent back after the write.
				UpdateConnections();
			}
 		}

		/// <summary>
		/// Runs on the background thread started from the constructor and also on the UI thread
		/// after an address change; UpdateConnections marshals itself to the UI thread.
		/// </summary>
		private void UpdateUIFromRelay()
		{
			TalkToServer(false);
			UpdateConnections();
		}

		private void UpdateConnections()
		{
			// Rows are child controls, so they must be created on the UI thread; a call from the
			// background read is re-run there through Invoke and waits for it.
			if (this.InvokeRequired)
			{
				this.Invoke(new UpdateConnectionsDelegate(UpdateConnections));
				return;
			}
			panelPorts.Controls.Clear();
			int cntr = 0;
			try
			{
				if (mRelayServiceConfig != null && mRelayServiceConfig.Connection != null)
				{
					foreach (Connection connection in mRelayServiceConfig.Connection)
					{
						string ip_port = connection.RelayAddress;
						// Port 9100 is left implicit; others are appended, so a device on port
						// 5025 shows as "address:5025". UpdateConfiguration reads the same form
						// back.
						if (connection.RelayPort != 9100)
						{
							ip_port += ":" + connection.RelayPort.ToString();
						}
						AddPortToIPPanel(connection.ListenPort.ToString(), ip_port, connection);

						cntr++;
					}
					string strToolTipText = "";
					// Service host name, revision and start time are only shown for schema
					// revisions above 1.
					if (mRelayServiceConfig.SchemaRevision > 1)
					{
						strToolTipText += Properties.Resources.PrintServicePrefix + " " + Properties.Resources.PrintColumnServiceHostname + ": " + mRelayServiceConfig.HostName + "\r\n";
						strToolTipText += Properties.Resources.PrintServicePrefix + " " + Properties.Resources.PrintColumnServiceRevision + ": " + mRelayServiceConfig.ServiceRevisionNumbersOnly + "\r\n";
						strToolTipText += Properties.Resources.PrintServicePrefix + " " + Properties.Resources.PrintColumnServiceStarted + ": " + mRelayServiceConfig.Started.ToString("yyyy-MM-dd HH:mm:ss");
					}
					this.toolTip1.SetToolTip(this.picPCRelay, strToolTipText);
				}
			}
			catch (Exception)
			{
			}
			UpdateRelayStatusUI();
		}

		/// <summary>
		/// Creates one row; connection is null for CSV rows and new rows, which get no service
		/// details and an active relay count of -1.
		/// </summary>
		private void AddPortToIPPanel(string port, string device_address, Connection connection)
		{
			string userInfo = string.Empty;
			int activeRelayCounter = -1;

			// Only connections the relay reported get the tooltip with service data and one block
			// per active relay; a virtual one added locally has none.
			if (connection != null && !connection.Virtual)
			{
				userInfo += Properties.Resources.PrintServicePrefix + " " + Properties.Resources.PrintColumnServiceHostname + ": " + mRelayServiceConfig.HostName + "\r\n";
				userInfo += Properties.Resources.PrintServicePrefix + " " + Properties.Resources.PrintColumnServiceRevision + ": " + mRelayServiceConfig.ServiceRevisionNumbersOnly + "\r\n";
				userInfo += Properties.Resources.PrintServicePrefix + " " + Properties.Resources.PrintColumnServiceStarted + ": " + mRelayServiceConfig.Started.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";
				userInfo += Properties.Resources.PrintServicePrefix + " " + Properties.Resources.PrintColumnServicePort + ": " + port + "\r\n";
				userInfo += Properties.Resources.PrintServicePrefix + " " + Properties.Resources.PrintColumnInstrumentAddress + ": " + device_address + "\r\n";

				activeRelayCounter = 0;
				int relayCounter = 0;
				string socket = string.Empty;

				foreach (Relay relay in connection.Relay)
				{
					relayCounter++;
					if (relay.Active)
					{
						activeRelayCounter++;
						userInfo += "\r\n";
						userInfo += "    " + Properties.Resources.RelayStatusActiveConnection + " #" + activeRelayCounter.ToString() + "\r\n";
						userInfo += "    " + Properties.Resources.RelayStatusConnectionStarted + ": " + relay.Started.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";
						// Keeps only the part of the controller socket before the first colon,
						// dropping its port.
						userInfo += "    " + Properties.Resources.RelayStatusControllerAddress + ": " + relay.ControllerSideSocket.Split(new char[] { ':' })[0] + "\r\n";
					}
				}

				if (!String.IsNullOrEmpty(socket))
				{
					userInfo += "\r\n" + Properties.Resources.RelayStatusDataRetrieved + ": " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";
				}
			}

			var portToIP = new RelayUIPortToIP(this, this.txtRelayAddress.Text, port, device_address, userInfo, activeRelayCounter);
			panelPorts.Controls.Add(portToIP);
			// The height is taken again after each added row so the control grows with the panel.
			UpdateControlHeight();
			// Each row's messages go to portToIP_OnMessage, which updates the configuration and
			// forwards them to this control's owner.
			portToIP.OnMessage += new EventHandler<NotificationEventArgs>(portToIP_OnMessage);
			portToIP.Parent = panelPorts;
			portToIP.Dock = DockStyle.Bottom;
		}

		private void UpdateRelayStatusUI()
		{
			// Buttons are enabled only when the last exchange succeeded and there is either at
			// least one row or some reply text.
			bool activeConfig = (mCommunicationIssue == Helper.CommunicationIssue.None && (panelPorts.Controls.Count > 0 || !String.IsNullOrEmpty(mstrRelayConfiguration)));
			this.btnAddConnection.Enabled = activeConfig;
			this.btnUndo.Enabled = activeConfig && mRelayServiceConfigOrig!=null;
			this.btnTestAll.Enabled = activeConfig;
			// None shows the normal PC image with a green arrow, or grey when there is no active
			// configuration; every issue shows a yellow arrow, and a missing host, an exception or
			// an unknown value also grey the PC image.
			switch (mCommunicationIssue)
			{
				case Helper.CommunicationIssue.None:
					this.picPCRelay.Image = Properties.Resources.PC_48x48;
					this.picLinkToRelay.BackgroundImage = activeConfig ? Properties.Resources.Arrow_Green : Properties.Resources.Arrow_Grey;
					break;
				case Helper.CommunicationIssue.NoConnectionNoHost:
					this.picPCRelay.Image = Helper.MakeGrayscale(Properties.Resources.PC_48x48);
					this.picLinkToRelay.BackgroundImage = Properties.Resources.Arrow_Yellow;
					break;
				case Helper.CommunicationIssue.NoConnectionNoPort:
					this.picPCRelay.Image = Properties.Resources.PC_48x48;
					this.picLinkToRelay.BackgroundImage = Properties.Resources.Arrow_Yellow;
					break;
				case Helper.CommunicationIssue.NoRelayService:
					this.picPCRelay.Image = Properties.Resources.PC_48x48;
					this.picLinkToRelay.BackgroundImage = Properties.Resources.Arrow_Yellow;
					break;
				case Helper.CommunicationIssue.WrongRelayServiceRevision:
					this.picPCRelay.Image = Properties.Resources.PC_48x48;
					this.picLinkToRelay.BackgroundImage = Properties.Resources.Arrow_Yellow;
					break;
				case Helper.CommunicationIssue.Exception:
					this.picPCRelay.Image = Helper.MakeGrayscale(Properties.Resources.PC_48x48);
					this.picLinkToRelay.BackgroundImage = Properties.Resources.Arrow_Yellow;
					break;
				default:
					this.picPCRelay.Image = Helper.MakeGrayscale(Properties.Resources.PC_48x48);
					this.picLinkToRelay.BackgroundImage = Properties.Resources.Arrow_Yellow;
					this.mstrError = Properties.Resources.CommunicationUnknownIssue;
					break;
			}
			this.toolTip1.SetToolTip(this.picLinkToRelay, this.RelayStatus);
			AlignArrowPicture();
		}

		private void AlignArrowPicture()
		{
			// The arrow fills the gap up to the address box less 4 pixels, cut down to a multiple
			// of 17: a gap of 200 gives 200 - 13 = 187.
			int xExtend = this.txtRelayAddress.Left - this.picLinkToRelay.Left - 4;
			this.picLinkToRelay.Width = xExtend - (xExtend % 17);  // Because otherwise the last block is disaligned - do not know why it happens.
		}

		/// <summary>
		/// Keeps the working configuration in step with a row's message; nothing happens unless the
		/// row's port parses as a number. ChangedListeningPort renames every connection listening
		/// on PortOld to PortNew, while any other notification acts on the first connection with
		/// the row's port: DeleteMe removes it, others store the row's device address.
		/// </summary>
		private void UpdateConfiguration(RelayUIPortToIP relayUIPortToIP, NotificationEventArgs nea)
		{
			bool delete = nea.Notification == NotificationType.DeleteMe;
			if (mRelayServiceConfig != null && mRelayServiceConfig.Connection != null)
			{
				int iNewPortNumber = -1;
				if (Int32.TryParse(relayUIPortToIP.Port, out iNewPortNumber))
				{
					int i = 0;
					for (i = 0; i < mRelayServiceConfig.Connection.Count; i++)
					{
						if (nea.Notification != NotificationType.ChangedListeningPort && mRelayServiceConfig.Connection[i].ListenPort == iNewPortNumber)
						{
							if (delete)
							{
								mRelayServiceConfig.Connection.RemoveAt(i);
							}
							else
							{
								// the device address carries ":port" for a port other than 9100
								string[] addressAndPort = relayUIPortToIP.DeviceAddress.Split(':');
								int relayPort;
								mRelayServiceConfig.Connection[i].RelayAddress = addressAndPort[0];
								// "host:5025" stores host and 5025; "host" alone, or a port that
								// does not parse, stores port 9100.
								mRelayServiceConfig.Connection[i].RelayPort = addressAndPort.Length == 2 && Int32.TryParse(addressAndPort[1], out relayPort) ? relayPort : 9100;
							}
							break;
						}
						else if (nea.Notification == NotificationType.ChangedListeningPort)
						{
							//Compare and find the old entry
							if (mRelayServiceConfig.Connection[i].ListenPort == nea.PortOld)
							{
								mRelayServiceConfig.Connection[i].ListenPort = nea.PortNew;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts visible children only; before the control is shown none count, so the height
		/// covers one row.
		/// </summary>
		private void UpdateControlHeight()
		{
			int visibleControls = 0;
			foreach (Control control in panelPorts.Controls)
			{
				if (control.Visible)
					visibleControls++;
			}
			this.Height = Math.Max(1, visibleControls) * mcnPortControlHeight + mcnSurroundingsAreaHeight;
		}

		/// <summary>
		/// With setNewConfiguration the rows are sent as "R! port&gt;address;..." (for example "R!
		/// 9100&gt;host;9101&gt;host:5025"), or "R! ;" when there are none; otherwise a fixed
		/// request without a port list is sent. The reply updates the status fields and, when it
		/// holds XML, both configurations.
		/// </summary>
		private void TalkToServer(bool setNewConfiguration)
		{
			try
			{
				// With an empty address nothing is sent, and the previous communication result is
				// kept.
				if (!String.IsNullOrEmpty(txtRelayAddress.Text))
				{
					string strReceivedData = "";
					string strTransmittedData = "";
					if (setNewConfiguration)
					{
						List<string> newPortList = new List<string>();
						foreach (Control controlPort in panelPorts.Controls)
						{
							RelayUIPortToIP relayUIPortToIP = controlPort as RelayUIPortToIP;
							if (relayUIPortToIP != null)
							{
								if (relayUIPortToIP.Visible && relayUIPortToIP.Enabled && !String.IsNullOrEmpty(relayUIPortToIP.Port.Trim()))
								{
									newPortList.Add(relayUIPortToIP.Port.Trim() + ">" + relayUIPortToIP.DeviceAddress.Trim());
								}
							}
						}
						if (newPortList.Count > 0)
							strTransmittedData = "R! " + String.Join(";", newPortList.ToArray()) + "\r\n";
						else
							strTransmittedData = "R! ;" + "\r\n";
					}
					else
					{
						strTransmittedData = "\\\\" + "\r\n";
					}
					mCommunicationIssue = Helper.CommunicateConfiguration(txtRelayAddress.Text, strTransmittedData, true, out mstrRelayConfiguration, out mstrUserInfo, out mstrError);
					// The string we are looking for "<?xml" is always lowercase (hopefully)
					int iPos = mstrRelayConfiguration.IndexOf("<?xml");
					if (iPos >= 0)
					{
						// Everything from the XML declaration on is parsed; text before it is
						// skipped. A reply without it leaves both configurations as they were.
						string strXml = mstrRelayConfiguration.Substring(iPos);
						mRelayServiceConfig = RelayServiceConfig.LoadXml(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(strXml)));
						// Parsed a second time so the original kept for undo is separate from the
						// working copy that edits change.
						mRelayServiceConfigOrig = RelayServiceConfig.LoadXml(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(strXml)));
						if (mRelayServiceConfig.SchemaRevision > 1)
						{
							mstrRelayMachineName = mRelayServiceConfig.HostName;
						}
					}
				}
				// Only a successful exchange clears mDirty; after a failure the relay still counts
				// as needing an update.
				if (mCommunicationIssue == Helper.CommunicationIssue.None)
					this.mDirty = false;
			}
			catch (Exception)
			{
				// a reply that is no configuration is reported as a failed communication
				mCommunicationIssue = Helper.CommunicationIssue.Exception;
				mstrUserInfo = Properties.Resources.CommunicationException;
			}
		}

		private void portToIP_OnMessage(object sender, NotificationEventArgs e)
		{
			if (sender != null && e != null && sender is RelayUIPortToIP)
			{
				UpdateConfiguration((RelayUIPortToIP)sender, e);
				// Any row edit also marks the relay dirty, so IsRelayDirty reports it to the
				// owner.
				this.mDirty = true;  // to make sure that the relay is updated when pressing the update button
			}
			// Forwarded with the row itself as sender, so the owner can tell which row sent it.
			SendMessage(sender, e);
		}

		/// <summary>
		/// Raises OnMessage and discards any exception thrown by a subscriber, so a failing handler
		/// cannot break the button handlers that call this.
		/// </summary>
		private void SendMessage(object sender, NotificationEventArgs e)
		{
			try
			{
				if (OnMessage != null)
				{
					OnMessage(sender, e);
				}
			}
			catch (Exception)
			{
			}
		}

		# region windows form designer

		/// <summary>
		/// Builds the child controls and wires their events; sizes and positions come from the
		/// resource file.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RelayUI));
			this.picPCRelay = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.picPC1 = new System.Windows.Forms.PictureBox();
			this.txtRelayAddress = new System.Windows.Forms.TextBox();
			this.picLinkToRelay = new System.Windows.Forms.PictureBox();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnAddConnection = new System.Windows.Forms.Button();
			this.panelLine = new System.Windows.Forms.Panel();
			this.panelPorts = new System.Windows.Forms.Panel();
			this.btnUpdate = new System.Windows.Forms.Button();
			this.btnUndo = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.btnTestAll = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			((System.ComponentModel.ISupportInitialize)(this.picPCRelay)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picPC1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picLinkToRelay)).BeginInit();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// picPCRelay
			// 
			resources.ApplyResources(this.picPCRelay, "picPCRelay");
			this.picPCRelay.Image = global::LARelayService.Properties.Resources.PC_48x48;
			this.picPCRelay.Name = "picPCRelay";
			this.picPCRelay.TabStop = false;
			this.picPCRelay.DoubleClick += new System.EventHandler(this.picPCRelay_DoubleClick);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// picPC1
			// 
			this.picPC1.Image = global::LARelayService.Properties.Resources.PC_48x48;
			resources.ApplyResources(this.picPC1, "picPC1");
			this.picPC1.Name = "picPC1";
			this.picPC1.TabStop = false;
			this.toolTip1.SetToolTip(this.picPC1, resources.GetString("picPC1.ToolTip"));
			// 
			// txtRelayAddress
			// 
			resources.ApplyResources(this.txtRelayAddress, "txtRelayAddress");
			this.txtRelayAddress.Name = "txtRelayAddress";
			this.txtRelayAddress.Validated += new System.EventHandler(this.txtRelayAddress_Validated);
			// 
			// picLinkToRelay
			// 
			resources.ApplyResources(this.picLinkToRelay, "picLinkToRelay");
			this.picLinkToRelay.BackgroundImage = global::LARelayService.Properties.Resources.Arrow_Green;
			this.picLinkToRelay.Name = "picLinkToRelay";
			this.picLinkToRelay.TabStop = false;
			// 
			// btnDelete
			// 
			resources.ApplyResources(this.btnDelete, "btnDelete");
			this.btnDelete.FlatAppearance.BorderSize = 0;
			this.btnDelete.Image = global::LARelayService.Properties.Resources.Delete;
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.UseVisualStyleBackColor = true;
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnAddConnection
			// 
			resources.ApplyResources(this.btnAddConnection, "btnAddConnection");
			this.btnAddConnection.FlatAppearance.BorderSize = 0;
			this.btnAddConnection.Image = global::LARelayService.Properties.Resources.Add;
			this.btnAddConnection.Name = "btnAddConnection";
			this.btnAddConnection.UseVisualStyleBackColor = true;
			this.btnAddConnection.Click += new System.EventHandler(this.btnAddConnection_Click);
			// 
			// panelLine
			// 
			resources.ApplyResources(this.panelLine, "panelLine");
			this.panelLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelLine.Name = "panelLine";
			// 
			// panelPorts
			// 
			resources.ApplyResources(this.panelPorts, "panelPorts");
			this.panelPorts.Name = "panelPorts";
			// 
			// btnUpdate
			// 
			resources.ApplyResources(this.btnUpdate, "btnUpdate");
			this.btnUpdate.FlatAppearance.BorderSize = 0;
			this.btnUpdate.Image = global::LARelayService.Properties.Resources.Update;
			this.btnUpdate.Name = "btnUpdate";
			this.btnUpdate.UseVisualStyleBackColor = true;
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			// 
			// btnUndo
			// 
			resources.ApplyResources(this.btnUndo, "btnUndo");
			this.btnUndo.FlatAppearance.BorderSize = 0;
			this.btnUndo.Image = global::LARelayService.Properties.Resources.Refresh;
			this.btnUndo.Name = "btnUndo";
			this.btnUndo.UseVisualStyleBackColor = true;
			this.btnUndo.Click += new System.EventHandler(this.btnUndo_Click);
			// 
			// toolTip1
			// 
			this.toolTip1.AutoPopDelay = 30000;
			this.toolTip1.InitialDelay = 500;
			this.toolTip1.ReshowDelay = 100;
			// 
			// btnTestAll
			// 
			resources.ApplyResources(this.btnTestAll, "btnTestAll");
			this.btnTestAll.FlatAppearance.BorderSize = 0;
			this.btnTestAll.Image = global::LARelayService.Properties.Resources.AgilentLC;
			this.btnTestAll.Name = "btnTestAll";
			this.btnTestAll.UseVisualStyleBackColor = true;
			this.btnTestAll.Click += new System.EventHandler(this.btnTestAll_Click);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.btnUpdate);
			this.flowLayoutPanel1.Controls.Add(this.btnAddConnection);
			this.flowLayoutPanel1.Controls.Add(this.btnTestAll);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// RelayUI
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.btnUndo);
			this.Controls.Add(this.panelPorts);
			this.Controls.Add(this.panelLine);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.picLinkToRelay);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtRelayAddress);
			this.Controls.Add(this.picPCRelay);
			this.Controls.Add(this.picPC1);
			this.Name = "RelayUI";
			this.Resize += new System.EventHandler(this.RelayUI_Resize);
			((System.ComponentModel.ISupportInitialize)(this.picPCRelay)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picPC1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picLinkToRelay)).EndInit();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer components, which include the tooltip.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.PictureBox picPCRelay;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox picPC1;
		private System.Windows.Forms.TextBox txtRelayAddress;
		private System.Windows.Forms.PictureBox picLinkToRelay;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Button btnAddConnection;
		private System.Windows.Forms.Panel panelLine;
		/// <summary>
		/// Holds the port rows; they are cleared and rebuilt by UpdateConnections and scanned by
		/// every method that reads the rows.
		/// </summary>
		private System.Windows.Forms.Panel panelPorts;
		private System.Windows.Forms.Button btnUpdate;
		private System.Windows.Forms.Button btnUndo;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button btnTestAll;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;

		#endregion

		#endregion
	}
}
