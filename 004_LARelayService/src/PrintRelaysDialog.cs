namespace LARelayService {
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// The Print Relays Dialog
    /// </summary>
    public partial class PrintRelaysDialog : Form {
        #region Fields

        /// <summary>
        /// the filepath of a custom settings file
        /// </summary>
        private readonly string mStorageFilepath;

        /// <summary>
        /// the Relays to print
        /// </summary>
        private readonly List<string> mRelayAddresses;

        /// <summary>
        /// the flag that is set if user wants to preview rather than print pages
        /// </summary>
        private bool mPreview;

        /// <summary>
        /// flag to avoid ping pong recusrion when checking list items automatically 
        /// </summary>
        private bool mHandleListCheck;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the Print Relays Dialog.
        /// </summary>
        /// <param name="relayAddresses">the addresses of the Relays that can be printed</param>
        /// <param name="storageFilepath">the filepath for custom settings</param>
        public PrintRelaysDialog(List<string> relayAddresses, string storageFilepath) {
            // Controls must exist before the list box is filled below.
            InitializeComponent();

            this.mRelayAddresses = relayAddresses;
            this.mStorageFilepath = storageFilepath;
            this.mPreview = false;

            // True lets lbRelays_ItemCheck react; it turns itself off while it sets check states
            // by code, so it does not react to its own changes.
            this.mHandleListCheck = true;

            // populate list box with Relay addresses
            if (relayAddresses.Count > 1) {
                // indirect content checking - not reliable as there might be more than one string
                // with the same content in this language ...
                lbRelays.Items.Add(LARelayService.Properties.Resources.PrintSelectAllRelays, true);
            }
            // Every relay starts checked, so with no user change all relays are selected.
            foreach (string address in this.mRelayAddresses) {
                lbRelays.Items.Add(address, true);
            }
            // With one relay there is nothing to choose, so the list is locked with that relay
            // checked; with none the list is empty and locked.
            lbRelays.Enabled = relayAddresses.Count > 1;
        }

        #endregion

        #region Properties

        /// <summary>
        /// True only after Preview was pressed; Load may set it from the file, but Print clears it
        /// again.
        /// </summary>
        public bool FlagPreview {
            get {
                return this.mPreview;
            }
        }

        public bool FlagPrintConnections {
            get {
                return chkPrintConnections.Checked;
            }
        }

        public bool FlagSignatureLine {
            get {
                return chkSignatureLine.Checked;
            }
        }

        /// <summary>
        /// Built again on each read from the current check states. With more than one relay, the
        /// "select all" text at index 0 is included whenever that item is checked.
        /// </summary>
        public List<string> SelectedRelays {
            get {
                return this.GetSelectedRelaysAddrs();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handle the Preview button click.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void btnPreview_Click(object sender, EventArgs e) {
            // mPreview must be set before PersistSettings so the stored flag matches the button
            // pressed.
            this.mPreview = true;
            this.DialogResult = DialogResult.OK;
            // Settings are saved only on Print or Preview; Cancel leaves the file unchanged.
            this.PersistSettings();
            this.Close();
        }

        /// <summary>
        /// Handle the Print button click.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void btnPrint_Click(object sender, EventArgs e) {
            this.mPreview = false;
            this.DialogResult = DialogResult.OK;
            this.PersistSettings();
            this.Close();
        }

        /// <summary>
        /// Handle the Cancel button.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void btnCancel_Click(object sender, EventArgs e) {
            // DialogResult.Cancel comes from the designer setting on btnCancel.
            this.Close();
        }

        /// <summary>
        /// handle the checking for all items and auto checking/unchecking
        /// status of list items here
        /// </summary>
        /// <param name="sender">check list box sending the event</param>
        /// <param name="e">check list box event arguments</param>
        private void lbRelays_ItemCheck(object sender, ItemCheckEventArgs e) {
            // only do this if there are several items 
            if ((!this.mHandleListCheck) || (lbRelays.Items.Count <= 1))
                return;

            // make sure we can recursively run into this function by not handling 
            // this function smartly so that we don't change 
            this.mHandleListCheck = false;

            // first item - select all - handle as we are told to by the user
            if (e.Index == 0) {
                // check the others only if user checks all items
                if (e.CurrentValue == CheckState.Indeterminate) {
                    // user cannot check something that is indeterminate
                    // set to Checked instead
                    e.NewValue = CheckState.Checked;
                }

                // user made a overall decision, so adjust all items
                for (int i = 1; i < lbRelays.Items.Count; ++i) {
                    // Each call raises ItemCheck again; mHandleListCheck is false at this point,
                    // so those events return at once.
                    lbRelays.SetItemCheckState(i, e.NewValue);
                }
            }
            else {
                // has to be:
                // find out about the content of list for overall status
                bool hasChecked = false;
                // The item being changed still reports its old state, so its new value is
                // substituted below. Example with 3 relays: two checked, and the third being
                // unchecked, gives an indeterminate item 0.
                bool hasUnchecked = false;
                for (int i = 1; i < lbRelays.Items.Count; ++i) {
                    // get current check state
                    CheckState state = lbRelays.GetItemCheckState(i);

                    // the specific item that has changed the state here, does not yet have the new state available
                    // so trick the logic to use it anyway
                    if (i == e.Index) {
                        // Item 0 is skipped by starting the loop at 1, so only real relays decide
                        // the overall state.
                        state = e.NewValue;
                    }

                    // evaluate
                    if (state == CheckState.Checked) {
                        hasChecked = true;
                    }
                    if (state == CheckState.Unchecked) {
                        hasUnchecked = true;
                    }
                }

                // and automatismus: determine overall state
                if (hasChecked && hasUnchecked) {
                    // Set by code only; the Index==0 branch above turns a user click on an
                    // Indeterminate item into Checked.
                    lbRelays.SetItemCheckState(0, CheckState.Indeterminate);
                }
                else if (hasChecked) {
                    lbRelays.SetItemCheckState(0, CheckState.Checked);
                }
                else {
                    lbRelays.SetItemCheckState(0, CheckState.Unchecked);
                }
            }
            // Not in a finally block: an exception above would leave the flag false, and the list
            // would stop syncing item 0 for the rest of this dialog.
            this.mHandleListCheck = true;
        }

        /// <summary>
        /// get selected relays from checklist box
        /// </summary>
        /// <returns>selected Relay addresses as strings</returns>
        private List<string> GetSelectedRelaysAddrs() {
            // fill Result with selected addresses
            List<string> result = new List<string>();
            // CheckedItems also counts Indeterminate items, so a partly selected "select all" item
            // at index 0 is part of the result.
            foreach (object o in lbRelays.CheckedItems) {
                result.Add(o.ToString());
            }
            // Never null; empty when nothing is checked.
            return result;
        }

        /// <summary>
        /// list box loads its settings when it has been created
        /// so we can use it here to get data from persitant storage
        /// </summary>
        /// <param name="sender">anything - ignore</param>
        /// <param name="e">anything ignore</param>
        private void PrintRelaysDialog_Load(object sender, EventArgs e) {
            // Runs on Load, after the constructor has filled the list, and only changes checkboxes
            // and the preview flag.
            try {
                // set locations from persistant storage
                if (System.IO.File.Exists(this.mStorageFilepath)) {
                    // set values from file (if valid)
                    string[] lines = System.IO.File.ReadAllLines(this.mStorageFilepath);
                    // At least three lines are needed; with fewer, every option keeps its designer
                    // default. Each line must exactly match bool.ToString() ("True"), so any other
                    // text reads as false.
                    if (lines.Length > 2) {
                        // 0 - signature line flag
                        chkSignatureLine.Checked = lines[0].Equals(true.ToString());

                        // 1 - print connections flag
                        chkPrintConnections.Checked = lines[1].Equals(true.ToString());

                        // 2 - preview flag
                        this.mPreview = lines[2].Equals(true.ToString());

                        // select preview button directly (if preview flag is set)
                        if (this.mPreview) {
                            // Gives Preview the focus; AcceptButton stays Print, so Enter still
                            // prints.
                            btnPreview.Select();
                        }
                    }
                }
            }
            catch (Exception) {
                // ignore errors on loading settings
            }
        }

        /// <summary>
        /// persist user settings
        /// </summary>
        private void PersistSettings() {
            // Read and write errors are both ignored; a missing folder or read-only file loses the
            // settings without telling the user.
            try {
                // The line order must match PrintRelaysDialog_Load: signature, connections,
                // preview.
                System.IO.File.WriteAllLines(this.mStorageFilepath, new string[] {
                    // 0 - signature lines flag
                    chkSignatureLine.Checked.ToString(),
                    // 1 - print connections flag
                    chkPrintConnections.Checked.ToString(),
                    // 2 - preview flag
                    this.mPreview.ToString()
                });
            }
            catch (Exception) {
                // ignore errors on storing settings
            }
        }
        #endregion
    }
}
