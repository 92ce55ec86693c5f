namespace LARelayService {
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Drawing;

    using Agilent.Licop;
    using Agilent.InstrDiag.Common;

    /// <summary>
    /// The Add Relay Dialog
    /// </summary>
    public partial class AddRelayDialog : Form {
        #region Fields

        /// <summary>
        /// the existing Relay Addresses
        /// </summary>
        private readonly List<string> mRelayAddresses;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the Add Relay Dialog.
        /// </summary>
        /// <param name="RelayAddresses">the addresses of the already added relays</param>
        public AddRelayDialog(List<string> RelayAddresses) {
            // InitializeComponent must run first: every control touched below, and by InitUI, is
            // created there.
            InitializeComponent();

            // The list is kept by reference, not copied, and nothing in this class reads it.
            this.mRelayAddresses = RelayAddresses;

            // Overrides the designer's green arrow and full-colour PC image so the dialog opens in
            // the "not yet tested" state.
            this.InitUI("");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the stuff the user has selected
        /// </summary>
        public string NewRelayAddress {
            get {
                // Returns the raw text, untrimmed, even if Connect was never pressed or failed;
                // the OK button is not gated on a successful test.
                return txtRelayAddress.Text;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initialize UI 
        /// </summary>
        /// <param name="infoText"></param>
        private void InitUI(string infoText) {
            // dependent of if there is any text that we can use as a Relay Address
            btnConnect.Enabled = txtRelayAddress.Text.Trim().Length > 0;
            // pc -> LA not available
            this.picPCRelay.Image = Helper.MakeGrayscale(LARelayService.Properties.Resources.PC_48x48);
            // connection: PC-LA -> unknown -> grey
            this.picLinkToRelay.BackgroundImage = LARelayService.Properties.Resources.Arrow_Grey;
            // display info text if any
            this.txtInfo.Text = infoText;
        }

        /// <summary>
        /// Handle the OK button.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void btnOK_Click(object sender, EventArgs e) {
            // OK is the AcceptButton, so Enter accepts whatever address is typed without a
            // connection check.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Handle the Cancel button.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void btnCancel_Click(object sender, EventArgs e) {
            // btnCancel also has DialogResult.Cancel set in the designer, so the caller sees
            // Cancel here.
            this.Close();
        }

        /// <summary>
        /// Handle text changes by enabling the Connect button accordingly.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void txtRelayAddress_TextChanged(object sender, EventArgs e) {
            // Any edit makes an earlier test result stale, so icons and info text go back to
            // "unknown" and Connect is enabled only for non-blank text.
            this.InitUI("");
        }

        /// <summary>
        /// Handle the Connect button.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void btnConnect_Click(object sender, EventArgs e) {
            // connect, etc
            this.InitUI(Properties.Resources.AddRelayConnecting);
            // make sure UI is updated before the connection tries to kick in
            this.Refresh();

            // connect
            string info;                    // ignore
            // CommunicateConfiguration fills all three out strings; in every non-default branch
            // configInfo, not info, is what the user sees.
            string configInfo;              // ignore
            // Shown only in the Exception branch, appended after configInfo with a blank line
            // between them.
            string exceptionInfo;           // to be used
            // The call blocks the UI thread until it returns, which is why Refresh runs before it.
            switch (Helper.CommunicateConfiguration(txtRelayAddress.Text, "", false, out info, out configInfo, out exceptionInfo)) {
                // successfully commincated config
                case Helper.CommunicationIssue.None:
                    // OK, valid relay service
                    this.picPCRelay.Image = LARelayService.Properties.Resources.PC_48x48;
                    // connection: PC-LA -> valid -> green, now we know about the LC
                    this.picLinkToRelay.BackgroundImage = LARelayService.Properties.Resources.Arrow_Green;
                    // success, info for user
                    txtInfo.Text = configInfo;
                    // Green arrow and a full-colour PC appear only in this branch; every other
                    // branch shows a yellow arrow.
                    break;
                // could not match host ping with IP address
                // pinging RELAY with its name failed
                // i.e. DNS setup does not lead to proper IP
                case Helper.CommunicationIssue.NoConnectionNoHost:
                    // Greyed PC: name resolution failed, so the host itself is treated as
                    // unreachable.
                    this.picPCRelay.Image = Helper.MakeGrayscale(LARelayService.Properties.Resources.PC_48x48);
                    // connection: PC-LA -> potentially broken -> warning
                    this.picLinkToRelay.BackgroundImage = LARelayService.Properties.Resources.Arrow_Yellow;
                    // failure, info for user
                    txtInfo.Text = configInfo;
                    break;
                // could not connect to LA RELAY TCP port
                // pinging RELAY was successful
                // i.e. firewalls blocking
                case Helper.CommunicationIssue.NoConnectionNoPort:
                    // The host answered, so the PC stays in colour; only the port is unreachable.
                    this.picPCRelay.Image = LARelayService.Properties.Resources.PC_48x48;
                    // connection: PC-LA -> potentially broken -> warning
                    this.picLinkToRelay.BackgroundImage = LARelayService.Properties.Resources.Arrow_Yellow;
                    // failure, info for user
                    txtInfo.Text = configInfo;
                    break;
                // no LA RELAY on other side
                // pinging RELAY was successful
                // connecting to LA RELAY port was successful
                // i.e. some other device running on that port
                case Helper.CommunicationIssue.NoRelayService:
                    // Something listens on the port but does not answer as a relay service, so the
                    // PC stays in colour.
                    this.picPCRelay.Image = LARelayService.Properties.Resources.PC_48x48;
                    // connection: PC-LA -> potentially broken -> warning
                    this.picLinkToRelay.BackgroundImage = LARelayService.Properties.Resources.Arrow_Yellow;
                    // failure, info for user
                    txtInfo.Text = configInfo;
                    break;
                // wrong LA RELAY revision - rare and unlikely
                case Helper.CommunicationIssue.WrongRelayServiceRevision:
                    // A relay service answered but with an unexpected revision; the host counts as
                    // reachable.
                    this.picPCRelay.Image = LARelayService.Properties.Resources.PC_48x48;
                    // connection: PC-LA -> potentially broken -> warning
                    this.picLinkToRelay.BackgroundImage = LARelayService.Properties.Resources.Arrow_Yellow;
                    // failure, info for user
                    txtInfo.Text = configInfo;
                    break;
                // ooops, very unlikely
                case Helper.CommunicationIssue.Exception:
                    // The cause is unknown, so the PC is greyed as for an unreachable host.
                    this.picPCRelay.Image = Helper.MakeGrayscale(LARelayService.Properties.Resources.PC_48x48);
                    // connection: PC-LA -> potentially broken -> warning
                    this.picLinkToRelay.BackgroundImage = LARelayService.Properties.Resources.Arrow_Yellow;
                    // failure, info for user
                    txtInfo.Text = configInfo + "\r\n\r\n" + exceptionInfo;
                    // Only this branch shows exceptionInfo to the user.
                    break;
                // ooops, very unlikely
                default:
                    // Reached for any enum value not listed above; configInfo is ignored here and
                    // a fixed resource text is shown.
                    this.picPCRelay.Image = Helper.MakeGrayscale(LARelayService.Properties.Resources.PC_48x48);
                    // connection: PC-LA -> potentially broken -> warning
                    this.picLinkToRelay.BackgroundImage = LARelayService.Properties.Resources.Arrow_Yellow;
                    // failure, info for user
                    txtInfo.Text = LARelayService.Properties.Resources.CommunicationUnknownIssue;
                    // New CommunicationIssue values fall into this branch until they are given a
                    // case of their own.
                    break;
            }
        }
        #endregion
    }
}
