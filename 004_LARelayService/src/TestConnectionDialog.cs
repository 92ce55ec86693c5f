namespace LARelayService {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// One connection
    /// </summary>
    public class TestConnectionInfo {
        /// <summary>
        /// Only Tested and Details are shown by the dialog; Passed is set but only callers can read
        /// it.
        /// </summary>
        public string Address;
        public bool Tested;
        public bool Passed;
        public string Details;

        /// <summary>
        /// Starts untested with empty Details; TestConnection fills the other fields.
        /// </summary>
        public TestConnectionInfo(string address) {
            this.Address = address;
            this.Tested = false;
            this.Passed = false;
            this.Details = string.Empty;
        }
    }

    /// <summary>
    /// The Test Connection Dialog
    /// </summary>
    public partial class TestConnectionDialog : Form {
        #region Fields

        /// <summary>
        /// addresses the user wants to test
        /// </summary>
        private readonly List<TestConnectionInfo> mConnectionInfo;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the Test Connection Dialog.
        /// </summary>
        /// <param name="ConnectionAddresses">the addresses that shall be tested</param>
        /// <param name="InstrumentAddress">the instrument address that shall be included in the caption</param>
        public TestConnectionDialog(List<string> ConnectionAddresses, string InstrumentAddress) {
            // create UI
            InitializeComponent();

            // construct private member
            this.mConnectionInfo = new List<TestConnectionInfo>();
            // Duplicate addresses are kept, and each one is tested on its own.
            foreach (string address in ConnectionAddresses) {
                TestConnectionInfo tci = new TestConnectionInfo(address);
                this.mConnectionInfo.Add(tci);
            }

            // adjust caption
            if (!string.IsNullOrEmpty(InstrumentAddress)) {
                // Stays the designer caption when the address is null or empty.
                this.Text = LARelayService.Properties.Resources.TestDialogCaptionWithAddress + " '" + InstrumentAddress + "'";
            }

            // disable test if nothing to test
            btnTestConnect.Enabled = (this.mConnectionInfo.Count > 0);
            // show copy button for single entry
            btnCopy.Visible = (this.mConnectionInfo.Count == 1);
            // update UI
            this.UpdateUI(true, "");
        }
        #endregion

        #region Properties

        /// <summary>
        /// The live list, not a copy; the worker thread changes its entries while a test runs.
        /// </summary>
        public List<TestConnectionInfo> ConnectionInfo {
            get {
                return this.mConnectionInfo;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Delegate to update UI with mutli threading capability.
        /// </summary>
        /// <param name="enabled">Determines whether the buttons shall be enabled.</param>
        /// <param name="strInfo">Information text to append, or empty to clear.</param>
        private delegate void UpdateUIDelegate(
            bool enabled,
            string strInfo
        );

        /// <summary>
        /// Show Information on Test Results.
        /// </summary>
        private void UpdateUI(bool enabled, string strInfo) {

            // TestConnection calls this from the worker thread, and control access must go to the
            // UI thread.
            if (InvokeRequired) {
                // Let the source thread start the delegate - which might throw an exception,
                // but that shouldn't matter since we won't mess with the state of objects here.
                Invoke(new UpdateUIDelegate(UpdateUI), new object[] { enabled, strInfo });
            }
            else {
                // The buttons are enabled again even when the list is empty, so Test becomes
                // clickable after the first test-free UpdateUI with true.
                this.btnClose.Enabled = enabled;
                this.btnCopy.Enabled = enabled;
                this.btnTestConnect.Enabled = enabled;
                // Non-empty text is appended and empty text clears the box; the worker passes " "
                // at the end so that restoring the buttons does not wipe the results.
                if (!string.IsNullOrEmpty(strInfo)) {
                    txtInfo.Text += strInfo;
                }
                else {
                    txtInfo.Clear();
                }
                txtConnectionAddress.Clear();
                // The whole address list is rebuilt on every call, so the text always matches the
                // current entries.
                foreach (TestConnectionInfo tci in this.mConnectionInfo) {
                    if (!string.IsNullOrEmpty(txtConnectionAddress.Text)) {
                        txtConnectionAddress.Text += "\r\n";
                    }
                    // add test result
                    txtConnectionAddress.Text +=
                        tci.Address + " - " +
                        (tci.Tested ? LARelayService.Properties.Resources.TestDialogConnectionTested + " -> " : LARelayService.Properties.Resources.TestDialogConnectionNotTested) +
                        tci.Details;
                }
                // update immediately
                this.Refresh();
            }
        }

        /// <summary>
        /// Handle the Close button.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void btnClose_Click(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Handle the Copy button.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void btnCopy_Click(object sender, EventArgs e) {
            // Index 0 is safe only because the button is visible just for a single entry.
            Clipboard.SetText(mConnectionInfo[0].Address);
        }

        /// <summary>
        /// Handle the Test button.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void btnTest_Click(object sender, EventArgs e) {
            // shut down UI during test
            this.UpdateUI(false, "");
            // show user that we started
            txtInfo.Text = LARelayService.Properties.Resources.TestDialogConnectionTestStartedTime + " " + DateTime.Now.ToShortTimeString();

            // do the test asynchronously to do not block UI
            Thread thr = new Thread(new ThreadStart(TestConnectionWorker));
            // A background thread does not keep the process alive if the dialog or app closes
            // while a test runs.
            thr.Name = "TestConnectionWorker";
            thr.IsBackground = true;
            thr.Start();
        }

        /// <summary>
        /// Thread function that tests all connections.
        /// </summary>
        private void TestConnectionWorker() {
            // execute all tests
            try {
                // The connections are tested in order; a slow or dead address delays all that
                // follow it.
                for (int i = 0; i < this.mConnectionInfo.Count; i++) {
                    this.TestConnection(i);
                }
                // restore UI
                this.UpdateUI(true, " ");
            }
            catch (Exception) {
                // ignore
            }
        }

        /// <summary>
        /// Do the connection test.
        /// </summary>
        /// <param name="nConnectionID">the ID of the connection given from the caller</param>
        public void TestConnection(int nConnectionID) {
            // The index must be within mConnectionInfo; an out-of-range value throws before any
            // state changes.
            TestConnectionInfo tci = this.mConnectionInfo[nConnectionID];

            // adjust TCP info accordingly
            tci.Tested = true;
            // Reset so results from an earlier test run do not carry over.
            tci.Passed = false;
            tci.Details = string.Empty;

            // String Builder to assemble result string
            string result = LARelayService.Properties.Resources.TestDialogResultHeaderAddress + " '" + tci.Address + "'\r\n";

            // do my own connect as the visible one (within InstrumentDiagWindow)
            // would be overkill - I only need some modules for success ...
            try {
                // Timeouts are given in milliseconds: 30 s for the instrument, 10 s for the
                // connect.
                Agilent.Licop.Instrument instr = new Agilent.Licop.Instrument(30000, 30000);
                instr.Connect(tci.Address, 10000);

                // if the instrument is connected, we have a result
                // if any exception occurs this result is not set
                if (instr.IsConnected) {
                    result += LARelayService.Properties.Resources.TestDialogResultDetails + "\r\n";

                    Agilent.Licop.Module[] modules;
                    // Passed is set only when at least one module is listed; a connection with no
                    // modules still counts as failed.
                    if (instr.TryCreateModules(out modules)) {
                        foreach (Agilent.Licop.Module mod in modules) {
                            result += mod.Type + ":" + mod.Serial + "\r\n";
                            tci.Passed = true;
                            tci.Details = LARelayService.Properties.Resources.TestDialogResultPassed;
                        }
                    }
                    // Disconnect is skipped if module creation throws, because the exception jumps
                    // straight to the catch.
                    instr.Disconnect();
                }
                else {
                    result += LARelayService.Properties.Resources.TestDialogResultCannotConnect + "\r\n";
                }
            }
            catch (Exception ex) {
                // The exception text goes into the result, and Details falls back to "failed"
                // below.
                result += ex.Message + "\r\n";
            }

            // if nothing else was available
            if (string.IsNullOrEmpty(tci.Details)) {
                // Any path without at least one module ends here.
                tci.Details = LARelayService.Properties.Resources.TestDialogResultFailed;
            }

            // show result
            this.UpdateUI(false, "\r\n\r\n" + result);
        }

        #endregion
    }
}
