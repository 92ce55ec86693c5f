/*
 * Manages a list of relay addresses, shows one RelayUI control per relay in a docked panel, and
 * imports, exports and prints their port mappings. The host calls Init, which loads the addresses
 * from a text file under DataStoragePath and builds the panel. Later it calls Release, which
 * offers to push pending relay changes and writes the address list back. mRelayAddresses is the
 * shared state: the add button and the delete and edit notifications from relay controls change
 * it, and InitializeUI rebuilds the panel either from it or from grouped CSV rows. Printing runs
 * through one PrintDocument whose page handler reads the selection made in btnPrint_Click and
 * resumes across pages from mPrintRelayNo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Agilent.InstrDiag;
using Agilent.InstrDiag.Common;
using Agilent.InstrDiag.Common.Interfaces;
using Agilent.InstrDiag.Ctrl;

namespace LARelayService
{

    /// <summary>
    /// LARelayServiceApp
    /// </summary>
    public class LARelayServiceApp : UserControl, IAppScreen
    {

        #region CONSTANTS and definitions
        /// <summary>
        /// constants 
        /// </summary>
        private const string mcDataStorageFileName = "LARelayServiceApp.txt";
        /// <summary>
        /// File in DataStoragePath whose full path is handed to PrintRelaysDialog in
        /// btnPrint_Click; the address list uses the other file.
        /// </summary>
        private const string mcDataStorageFileName2 = "LARelayServiceAppPrint.txt";

        /// <summary>
        /// Height of one printed row in page units; the header, relay blocks, the page-break test
        /// and every DrawString rectangle are measured in multiples of it.
        /// </summary>
        private const int mcPrintLineHeight = 20;

        #endregion

        #region Data Types

        /// <summary>
        /// Enumerator for DrawString completion
        /// </summary>
        private enum DrawStringFormat
        {
            /// <summary>
            /// Normal and Bold are left-aligned, while the two RightAligned members are
            /// right-aligned; the two Bold members draw with a bold copy of the panel font.
            /// </summary>
            Normal, Bold, RightAligned, RightAlignedBold
        }
        #endregion


        #region Private members
        /// <summary>
        /// mDataStoragePath
        /// </summary>
        private string mDataStoragePath;
        /// <summary>
        /// Read-only after construction, so a change of product level only takes effect on a new
        /// instance of the screen.
        /// </summary>
        private readonly bool mFactoryMode;
        /// <summary>
        /// Relay addresses written to and read from mcDataStorageFileName, one per line. ReadData
        /// and btnAddRelay_Click sort it; in-place edits and the CSV rebuild in InitializeUI do not
        /// re-sort it.
        /// </summary>
        private readonly List<string> mRelayAddresses;

        /// <summary>
        /// Index into mPrintRelayAddresses of the next relay to print. BeginPrint resets it and
        /// each handled relay advances it, so a relay that did not fit is retried on the next page.
        /// </summary>
        private int mPrintRelayNo;
        /// <summary>
        /// Page number shown in the footer; starts at 1 in BeginPrint and grows each time a page
        /// break is taken.
        /// </summary>
        private int mPrintPageNo;
        /// <summary>
        /// Copied from PrintRelaysDialog before printing; adds a signature blank and the current
        /// contact's name to the footer date line.
        /// </summary>
        private bool mPrintSignatureLine;
        /// <summary>
        /// When true each relay prints as a boxed detail block with its port rows; when false it
        /// prints as one row of a four-column table.
        /// </summary>
        private bool mPrintConnections;
        /// <summary>
        /// Addresses chosen in the print dialog, in the order pages are filled; an address with no
        /// matching control is skipped.
        /// </summary>
        private List<string> mPrintRelayAddresses;
        #endregion

        /// <summary>
        /// constructor for LARelayServiceApp
        /// </summary>
        public LARelayServiceApp()
        {
            // Designer setup must come first, because everything below that touches panelRelays or
            // the print components needs them created.
            InitializeComponent();

            mRelayAddresses = new List<string>();
            // Factory mode applies only at the Factory product level. It is passed on to
            // every relay control and to the terminal dialog.
            mFactoryMode = AppSet.Settings.ProductLevel == ProductLevel.Factory;
            // Replaced by the dialog's SelectedRelays in btnPrint_Click before any printing
            // starts.
            mPrintRelayAddresses = new List<string>();
        }


        #region Private Methods
        /// <summary>
        /// Initialize application here.
        /// Called from the Framework thru <see cref="IAppScreen.Init"/>
        /// </summary>
        private void InitializeApp()
        {
            // Load the stored addresses first, so that InitializeUI(null) builds one RelayUI per
            // loaded address.
            ReadData();
            InitializeUI(null);
        }

        /// <summary>
        /// Finalize application before it gets closed.
        /// </summary>
        private void FinalizeApp()
        {
            try
            {
                // AskApplyChangesAndUpdateRelays catches its own exceptions, so WriteData still
                // runs when a relay update fails.
                AskApplyChangesAndUpdateRelays();
                WriteData();
            }
            catch (Exception ex)
            {
                ShowMessage(ex, false);
            }
        }

        /// <summary>
        /// add relay
        /// </summary>
        private void btnAddRelay_Click(object sender, EventArgs e)
        {
            try
            {
                AddRelayDialog dialog = new AddRelayDialog(mRelayAddresses);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The typed address is trimmed; a blank or whitespace-only entry is ignored
                    // and the panel stays as it is.
                    string newRelayAddress = dialog.NewRelayAddress.Trim();
                    if (!string.IsNullOrEmpty(newRelayAddress))
                    {
                        mRelayAddresses.Add(newRelayAddress);
                        // Keep the list sorted, then rebuild every RelayUI from addresses alone;
                        // the panel is cleared first, so the new control is created along with the
                        // others.
                        mRelayAddresses.Sort();
                        InitializeUI(null);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex, false);
            }
        }

        /// <summary>
        /// import csv
        /// </summary>
        private void btnImportCSV_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();

                dialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                dialog.Filter = Properties.Resources.RelayCSVFile + " (*.csv)|*.csv";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Each line of the chosen file is one CSV row; an empty file changes nothing.
                    List<string> relaysConfig = new List<string>(File.ReadAllLines(dialog.FileName));
                    if (relaysConfig.Count > 0)
                    {
                        // Merge with the rows of the visible relays so existing mappings are kept.
                        // Sorting orders the rows by their text, and the relay address comes first
                        // in each row; InitializeUI starts a new control whenever that first field
                        // changes from one row to the next.
                        relaysConfig.AddRange(GetCurrentCSV());
                        relaysConfig.Sort();
                        // A row that appears in both the file and the panel is kept once, after
                        // its fields are trimmed.
                        relaysConfig = RemoveDuplicates(relaysConfig);
                        mRelayAddresses.Clear();
                        // The panel below is rebuilt from the merged rows, so the imported
                        // mappings are applied with Update.
                        mRelayAddresses.AddRange(ExtractAddresses(relaysConfig));
                        // When rows remain, InitializeUI clears mRelayAddresses again and refills
                        // it from the grouped rows, replacing the list set just above.
                        InitializeUI(relaysConfig);
                    }
                }
                // Every status message in this class uses the relayImportExport key and removes
                // the previous one first.
                UIController.Instance.RemoveStatusMsg("relayImportExport");
                UIController.Instance.ShowStatusMsg(Properties.Resources.CsvImported, Agilent.InstrDiag.Common.Interfaces.NotificationSeverity.Informational, 5000, "relayImportExport");
            }
            catch (Exception ex)
            {
                // Passing true selects the file-access wording in ShowMessage.
                ShowMessage(ex, true);
            }
        }

        /// <summary>
        /// export csv
        /// </summary>
        private void btnExportCSV_Click(object sender, EventArgs e)
        {
            try
            {

                SaveFileDialog dialog = new SaveFileDialog();

                dialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                dialog.Filter = Properties.Resources.RelayCSVFile + " (*.csv)|*.csv";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Only the visible relay controls are exported: one row per port, or one
                    // placeholder row for a relay without ports. Each row ends with CR LF.
                    List<string> relaysConfig = GetCurrentCSV();
                    using (StreamWriter sw = new StreamWriter(dialog.FileName))
                    {
                        foreach (string relayConfig in relaysConfig)
                        {
                            sw.Write(relayConfig + "\r\n");
                        }
                        sw.Close();
                    }
                }
                UIController.Instance.RemoveStatusMsg("relayImportExport");
                UIController.Instance.ShowStatusMsg(string.Format(Properties.Resources.CsvExported, dialog.FileName), Agilent.InstrDiag.Common.Interfaces.NotificationSeverity.Informational, 5000, "relayImportExport");
            }
            catch (Exception ex)
            {
                ShowMessage(ex, true);
            }
        }

        /// <summary>
        /// print
        /// </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog gets all current addresses and the path of its settings file; its
                // SelectedRelays becomes the print order.
                PrintRelaysDialog printDialog = new PrintRelaysDialog(mRelayAddresses, System.IO.Path.Combine(this.DataStoragePath, mcDataStorageFileName2));
                printDialog.ShowDialog(this);
                if (printDialog.DialogResult == DialogResult.OK)
                {
                    // Stored in fields because PrintPage reads them later, from inside the
                    // PrintDocument events.
                    mPrintSignatureLine = printDialog.FlagSignatureLine;
                    mPrintConnections = printDialog.FlagPrintConnections;
                    mPrintRelayAddresses = printDialog.SelectedRelays;
                    if (printDialog.FlagPreview)
                    {
                        // Preview and the print dialog share printDocument1, so both run
                        // BeginPrint and PrintPage with the options stored above.
                        this.printPreviewDialog1.ShowDialog();
                    }
                    else
                    {
                        DialogResult result = this.printDialog1.ShowDialog();
                        if (result == DialogResult.OK)
                        {
                            this.printDocument1.Print();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex, false);
            }
        }

        /// <summary>
        /// terminal
        /// </summary>
        private void btnTerminal_Click(object sender, EventArgs e)
        {
            try
            {
                // The terminal dialog works on the current address list and the factory flag;
                // nothing it returns is read back here.
                ExpertDialog expertDialog = new ExpertDialog(AppName, mRelayAddresses, mFactoryMode);
                expertDialog.ShowDialog(this);
            }
            catch (Exception ex)
            {
                ShowMessage(ex, false);
            }
        }

        /// <summary>
        /// relayUI_OnMessage
        /// </summary>
        private void relayUI_OnMessage(object sender, NotificationEventArgs e)
        {
            if (sender == null || e == null) return;

            try
            {
                // check sender for the delete-me notification
                if (e.Notification == NotificationType.DeleteMe)
                {
                    // Only the control that raised DeleteMe is matched. This handler changes the
                    // address list alone; the panel's controls are left as they are.
                    foreach (Control c in panelRelays.Controls)
                    {
                        RelayUI relayUI = c as RelayUI;
                        if (relayUI == sender)
                        {
                            // find this relay
                            for (int i = 0; i < mRelayAddresses.Count; i++)
                            {
                                if (mRelayAddresses[i].Equals(relayUI.RelayAddress))
                                {
                                    mRelayAddresses.RemoveAt(i);
                                }
                            }
                            break;
                        }
                    }

                }
                // an edited relay address replaces the old one in the list
                else if (sender is RelayUI && e.AddressOld != null && mRelayAddresses.Contains(e.AddressOld))
                {
                    // The old address is replaced in place at its first position, and the list is
                    // not re-sorted.
                    mRelayAddresses[mRelayAddresses.IndexOf(e.AddressOld)] = e.AddressNew;
                }

            }
            catch (Exception ex)
            {
                ShowMessage(ex, false);
            }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// InitializeUI
        /// </summary>
        private void InitializeUI(List<string> RelaysCSV)
        {
            try
            {
                // Each rebuild starts from an empty panel, so GetCurrentCSV and the print code see
                // only the controls created below.
                this.panelRelays.Controls.Clear();
                if (RelaysCSV == null || RelaysCSV.Count == 0)
                {
                    // Plain path: one control per stored address with no CSV rows, created from
                    // the last address to the first.
                    for (int i = mRelayAddresses.Count - 1; i >= 0; i--)
                    {
                        this.AddRelayUI(mRelayAddresses[i], null);
                    }
                }
                else
                {
                    // CSV path: rows are read from last to first and collected while their first
                    // field stays the same. When it changes, the collected group becomes one
                    // RelayUI and its address is appended to mRelayAddresses. Example: rows A..1,
                    // A..2, B..1 give a B control first, then an A control holding rows 2 and 1,
                    // and the list [B, A].
                    mRelayAddresses.Clear();
                    List<string> relayCSV = new List<string>();
                    string currentAddress = "";

                    for (int i = RelaysCSV.Count - 1; i >= 0; i--)
                    {
                        string[] rowParts = RelaysCSV[i].Split(',');
                        // The first row visited, which is the last one in the list, sets the
                        // starting address.
                        if (string.IsNullOrEmpty(currentAddress))
                        {
                            currentAddress = rowParts[0];
                        }
                        if (!rowParts[0].Equals(currentAddress) && relayCSV.Count > 0)
                        {
                            AddRelayUI("", relayCSV);
                            mRelayAddresses.Add(currentAddress);
                            currentAddress = rowParts[0];
                            relayCSV.Clear();
                        }
                        relayCSV.Add(RelaysCSV[i]);
                    }
                    // Flush the final group, which the loop leaves pending because it only flushes
                    // when the address changes.
                    if (relayCSV.Count > 0)
                    {
                        AddRelayUI("", relayCSV);
                        mRelayAddresses.Add(currentAddress);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex, false);
            }
        }

        /// <summary>
        /// GetCurrentCSV
        /// </summary>

        private List<string> GetCurrentCSV()
        {
            // Collects CSV rows from the visible RelayUI controls in panel order; hidden controls
            // and other controls are skipped.
            List<string> result = new List<string>();
            foreach (Control c in panelRelays.Controls)
            {
                if (!c.Visible) continue;

                RelayUI relayUI = c as RelayUI;
                if (relayUI != null)
                {
                    // false is passed here and true when printing; what the flag changes is
                    // decided inside RelayUI.
                    List<string> phyPortsCSV = relayUI.GetRelayListCSV(false);
                    if (phyPortsCSV.Count == 0)
                    {
                        // A relay with no port rows is still exported as its address, its machine
                        // name and two empty fields. Four fields is the minimum RemoveDuplicates
                        // keeps, so such a relay survives an import.
                        phyPortsCSV.Add(relayUI.RelayAddress + "," + relayUI.RelayMachineName + ",,");

                    }
                    result.AddRange(phyPortsCSV);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the rows that have at least four comma-separated fields, with each field
        /// trimmed, keeping the first of any rows that match after trimming. Example: " A , m,1,2"
        /// and "A,m,1,2" both become "A,m,1,2" and are kept once, while "A,m" is dropped.
        /// </summary>
        private List<string> RemoveDuplicates(List<string> CSVLines)
        {
            List<string> result = new List<string>();
            foreach (string line in CSVLines)
            {
                string[] words = line.Split(',');
                if (words.Length > 3)
                {
                    // we got a valid line, so we want to chop off white space

                    for (int i = 0; i < words.Length; i++)
                    {
                        words[i] = words[i].Trim();
                    }
                    string csv = string.Join(",", words);
                    if (!result.Contains(csv))
                    {
                        result.Add(csv);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the distinct first fields in order of first appearance; a line without commas
        /// counts as a whole, and an empty line yields an empty address.
        /// </summary>
        private List<string> ExtractAddresses(List<string> CSVLines)
        {
            List<string> result = new List<string>();
            for (int i = 0; i < CSVLines.Count; i++)
            {
                string[] words = CSVLines[i].Split(',');
                if (!result.Contains(words[0]))
                {
                    result.Add(words[0]);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a RelayUI from either a name or a group of CSV rows and adds it to the panel,
        /// docked to the top. It subscribes relayUI_OnMessage so that delete and edit notifications
        /// reach mRelayAddresses.
        /// </summary>
        private void AddRelayUI(string relayName, List<string> relayCSV)
        {
            RelayUI ru = new RelayUI(relayName, relayCSV, this.mFactoryMode);
            this.panelRelays.Controls.Add(ru);
            ru.OnMessage += new EventHandler<NotificationEventArgs>(this.relayUI_OnMessage);
            ru.Parent = this.panelRelays;
            ru.Dock = DockStyle.Top;
        }
        /// <summary>
        /// AskApplyChangesAndUpdateRelays
        /// </summary>
        private void AskApplyChangesAndUpdateRelays()
        {
            try
            {

                // The first pass only detects whether any visible relay is dirty, so the question
                // is asked once rather than per relay; the second pass updates each visible dirty
                // relay after a Yes.
                bool askApply = false;
                foreach (Control c in this.panelRelays.Controls)
                {
                    RelayUI relayUI = c as RelayUI;
                    if (relayUI != null && relayUI.Visible && relayUI.IsRelayDirty())
                    {
                        askApply = true;
                        break;
                    }
                }
                if (askApply)
                {
                    // Answering No updates no relay; FinalizeApp still saves the address list
                    // afterwards.
                    if (MessageBox.Show(this, Properties.Resources.RelaysUpdateQuestion, Properties.Resources.RelayConfigChanges, MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        foreach (Control c in this.panelRelays.Controls)
                        {
                            RelayUI relayUI = c as RelayUI;
                            if (relayUI != null && relayUI.Visible && relayUI.IsRelayDirty())
                            {
                                relayUI.UpdateRelayService();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex, false);
            }
        }

        /// <summary>
        /// ReadData
        /// </summary>
        private void ReadData()
        {
            try
            {
                // Cleared before reading, so a missing file leaves an empty list rather than the
                // previous contents.
                mRelayAddresses.Clear();
                // The host must set DataStoragePath before Init. Path.Combine throws on null, and
                // that shows up as a file-access status message.
                string fileName = System.IO.Path.Combine(this.DataStoragePath, mcDataStorageFileName);
                if (File.Exists(fileName))
                {
                    // Each line is one address; blank lines are kept as entries.
                    mRelayAddresses.AddRange(File.ReadAllLines(fileName));
                    mRelayAddresses.Sort();
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex, true);
            }
        }

        /// <summary>
        /// WriteData
        /// </summary>
        private void WriteData()
        {
            try
            {
                string fileName = System.IO.Path.Combine(this.DataStoragePath, mcDataStorageFileName);
                // Overwrites the file with the current list, one address per line, in the list's
                // current order.
                File.WriteAllLines(fileName, mRelayAddresses.ToArray());
            }
            catch (Exception ex)
            {
                ShowMessage(ex, true);
            }
        }

        /// <summary>
        /// ShowMessage
        /// </summary>
        private void ShowMessage(Exception ex, bool fileAccess)
        {
            // Shows the exception text as an error status message, prefixed by the file-access
            // text or the general error text depending on fileAccess.
            UIController.Instance.RemoveStatusMsg("relayImportExport");
            UIController.Instance.ShowStatusMsg((fileAccess ? Properties.Resources.AppFileAccessException : Properties.Resources.AppExceptionOccurred) + ": " + ex.Message, Agilent.InstrDiag.Common.Interfaces.NotificationSeverity.Error, 5000, "relayImportExport");
        }
        #endregion

        #region Printing

        private void printDocument1_BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            // Runs before each print or preview pass, so a preview followed by a print starts
            // again from the first selected relay and page 1.
            this.mPrintRelayNo = 0;
            this.mPrintPageNo = 1;
        }

        /// <summary>
        /// Draws text in a grid of nine equal columns across the margin width. The rectangle starts
        /// at the given column, stretches to the right margin and is one line high, with nLineFeed
        /// as its top. Example: margin X 100 and width 900 at column 4 give X 500 and width 500.
        /// Text is centred vertically and cut with an ellipsis when too long; nLineFeed is returned
        /// unchanged.
        /// </summary>
        int DrawString(string strText, int nZeroBasedColumnIDOutOf9Columns, int nLineFeed, System.Drawing.Printing.PrintPageEventArgs e, DrawStringFormat drawFormat)
        {
            System.Drawing.Rectangle rcPos = new System.Drawing.Rectangle(e.MarginBounds.X + nZeroBasedColumnIDOutOf9Columns * e.MarginBounds.Width / 9,
                                                                          nLineFeed,
                                                                          (9 - nZeroBasedColumnIDOutOf9Columns) * e.MarginBounds.Width / 9,
                                                                          mcPrintLineHeight);
            System.Drawing.StringFormat strForm = new System.Drawing.StringFormat();
            if (drawFormat == DrawStringFormat.Bold || drawFormat == DrawStringFormat.Normal)
                strForm.Alignment = System.Drawing.StringAlignment.Near;
            else
                strForm.Alignment = System.Drawing.StringAlignment.Far;

            strForm.LineAlignment = System.Drawing.StringAlignment.Center;
            strForm.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
            if (drawFormat == DrawStringFormat.RightAligned || drawFormat == DrawStringFormat.Normal)
            {
                e.Graphics.DrawString(strText, this.panelRelays.Font, System.Drawing.Brushes.Black, rcPos, strForm);
            }
            else
            {
                e.Graphics.DrawString(strText, new System.Drawing.Font(this.panelRelays.Font, System.Drawing.FontStyle.Bold), System.Drawing.Brushes.Black, rcPos, strForm);

            }
            return nLineFeed;
        }

        /// <summary>
        /// Draws one page: a shaded two-line header, a footer at the bottom margin with the date
        /// and page number, then relays from mPrintRelayNo on until one does not fit. Each relay
        /// needs its block height plus two spare lines above the bottom margin. When a relay does
        /// not fit, the page ends, HasMorePages is set and that relay starts the next page. When
        /// the first relay on a page does not fit, an error line is drawn and printing stops
        /// instead of repeating the same page.
        /// </summary>
        private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            int nLineHeight = mcPrintLineHeight;
            int nPrintingAreaWidth = e.MarginBounds.Width;
            int nMarginsXStart = e.MarginBounds.X;
            int nMarginsYStart = e.MarginBounds.Y;
            int nMarginsYEnd = e.MarginBounds.Y + e.MarginBounds.Height;
            // The header band is two lines tall: the title and version on the first line, the
            // report title on the second.
            System.Drawing.Rectangle rcHeader = new System.Drawing.Rectangle(nMarginsXStart, nMarginsYStart, nPrintingAreaWidth, nLineHeight * 2);
            e.Graphics.FillRectangle(System.Drawing.Brushes.LightGray, rcHeader);
            e.Graphics.DrawRectangle(System.Drawing.Pens.Black, rcHeader);
            string strText = AppSet.Settings.AppNameShort + " " + AppSet.Settings.AppVersion + " - " + this.AppName;
            DrawString(strText, 0, nMarginsYStart, e, DrawStringFormat.Normal);
            DrawString(Properties.Resources.PrintAgilentTech, 6, nMarginsYStart, e, DrawStringFormat.RightAligned);
            if (this.mPrintConnections)
            {
                DrawString(Properties.Resources.PrintReportTitelDetails, 0, nMarginsYStart + nLineHeight, e, DrawStringFormat.Bold);
            }
            else
            {
                DrawString(Properties.Resources.PrintReportTitelList, 0, nMarginsYStart + nLineHeight, e, DrawStringFormat.Bold);
            }

            strText = System.DateTime.Now.ToString("D", System.Globalization.CultureInfo.CurrentCulture);
            if (this.mPrintSignatureLine)
            {
                strText += ", " + Properties.Resources.PrintSignature + ": _________________________ ";
                Agilent.InstrDiag.Ctrl.Contact currentContact = UIController.Instance.CurrentContact;
                if (currentContact != null)
                {
                    strText += "( " + currentContact.Name + " )";
                }

            }
            // Footer lines have their top at the bottom margin, so they sit below the area the
            // relays may fill.
            DrawString(strText, 0, nMarginsYEnd, e, DrawStringFormat.Normal);

            DrawString(Properties.Resources.PrintPage + " " + this.mPrintPageNo.ToString(), 7, nMarginsYEnd, e, DrawStringFormat.RightAligned);

            //reset line feed
            nMarginsYStart += nLineHeight * 3;

            // List mode prints one heading row, with address, status, host name and revision in
            // columns 0, 2, 5 and 7.
            if (!this.mPrintConnections)
            {
                DrawString(Properties.Resources.PrintColumnRelayAddress, 0, nMarginsYStart, e, DrawStringFormat.Bold);
                DrawString(Properties.Resources.PrintColumnServiceStatus, 2, nMarginsYStart, e, DrawStringFormat.Bold);
                DrawString(Properties.Resources.PrintColumnServiceHostname, 5, nMarginsYStart, e, DrawStringFormat.Bold);
                DrawString(Properties.Resources.PrintColumnServiceRevision, 7, nMarginsYStart, e, DrawStringFormat.Bold);
                nMarginsYStart += nLineHeight;
            }

            bool isFirstRelay = true;
            int relayIndex = 0;

            foreach (string relayAddress in mPrintRelayAddresses)
            {
                // skip relays already printed on previous pages
                if (relayIndex++ < this.mPrintRelayNo) continue;

                //Find the control
                RelayUI relayui = null;
                // Look up the live control for the address; if none matches, nothing is drawn but
                // the index still advances.
                foreach (Control c in this.panelRelays.Controls)
                {
                    if (c is RelayUI && ((RelayUI)c).RelayAddress == relayAddress)
                    {
                        relayui = (RelayUI)c;
                        break;
                    }
                }
                if (relayui != null)
                {
                    // Each port row is split by commas: the field at index 2 prints under the
                    // service port heading, index 3 under the instrument address, and index 4, if
                    // present, as the test result.
                    List<string> phisPorts = relayui.GetRelayListCSV(true);
                    // Detail block: indented by one column, and tall enough for six heading lines,
                    // one line per port and half a line of padding. Example: 3 ports with 20-unit
                    // lines give 20*9+10 = 190.
                    System.Drawing.Rectangle relayRectangle = new System.Drawing.Rectangle(
                        nMarginsXStart + e.MarginBounds.Width / 9,
                        nMarginsYStart,
                        nPrintingAreaWidth - e.MarginBounds.Width / 9,
                        nLineHeight * (6 + phisPorts.Count) + nLineHeight / 2);
                    // List-mode row: full width and one and a half lines tall, used only for the
                    // fit test.
                    if (!this.mPrintConnections) relayRectangle = new System.Drawing.Rectangle(
                                                   nMarginsXStart,
                                                   nMarginsYStart,
                                                   nPrintingAreaWidth,
                                                   nLineHeight + nLineHeight / 2);
                    // Example: a 190-tall block starting at 700, with the margin ending at 900,
                    // needs 700+190+40 = 930, which is more than 900, so the page breaks here.
                    if ((nMarginsYStart + relayRectangle.Height + nLineHeight * 2) > nMarginsYEnd)
                    {
                        this.mPrintPageNo++;
                        // Ending without more pages when nothing fit stops the same oversized
                        // relay from being retried on every following page.
                        e.HasMorePages = !isFirstRelay;
                        if (isFirstRelay) DrawString(Properties.Resources.PrintErrorTooManyPorts, 1, nMarginsYStart, e, DrawStringFormat.Bold);
                        break;
                    }
                    if (!this.mPrintConnections)
                    {
                        DrawString(relayui.RelayAddress, 0, nMarginsYStart, e, DrawStringFormat.Normal);
                        DrawString(relayui.RelayStatus, 2, nMarginsYStart, e, DrawStringFormat.Normal);
                        if (relayui.RelayConfiguration != null)
                        {
                            DrawString(relayui.RelayConfiguration.HostName, 5, nMarginsYStart, e, DrawStringFormat.Normal);
                            DrawString(relayui.RelayConfiguration.ServiceRevisionNumbersOnly, 7, nMarginsYStart, e, DrawStringFormat.Normal);
                        }
                        nMarginsYStart += nLineHeight;
                    }
                    else
                    {
                        e.Graphics.DrawRectangle(System.Drawing.Pens.Black, relayRectangle);
                        DrawString(Properties.Resources.PrintColumnRelayAddress + ":", 1, nMarginsYStart, e, DrawStringFormat.Normal);
                        DrawString(Properties.Resources.PrintColumnServiceStatus + ":", 1, nMarginsYStart + nLineHeight, e, DrawStringFormat.Normal);
                        DrawString(Properties.Resources.PrintColumnServiceHostname + ":", 1, nMarginsYStart + nLineHeight * 2, e, DrawStringFormat.Normal);
                        DrawString(Properties.Resources.PrintColumnServiceRevision + ":", 1, nMarginsYStart + nLineHeight * 3, e, DrawStringFormat.Normal);

                        DrawString(relayui.RelayAddress, 4, nMarginsYStart, e, DrawStringFormat.Normal);
                        DrawString(relayui.RelayStatus, 4, nMarginsYStart + nLineHeight, e, DrawStringFormat.Normal);
                        if (relayui.RelayConfiguration != null)
                        {
                            DrawString(relayui.RelayConfiguration.HostName, 4, nMarginsYStart + nLineHeight * 2, e, DrawStringFormat.Bold);
                            DrawString(relayui.RelayConfiguration.ServiceRevisionNumbersOnly, 4, nMarginsYStart + nLineHeight * 3, e, DrawStringFormat.Normal);
                        }
                        DrawString(Properties.Resources.PrintServicePrefix + " " + Properties.Resources.PrintColumnServicePort, 2, nMarginsYStart + nLineHeight * 5, e, DrawStringFormat.Normal);
                        DrawString(Properties.Resources.PrintColumnInstrumentAddress, 4, nMarginsYStart + nLineHeight * 5, e, DrawStringFormat.Normal);
                        DrawString(Properties.Resources.PrintColumnTestResult, 6, nMarginsYStart + nLineHeight * 5, e, DrawStringFormat.Normal);
                        // Six lines: four label rows, one blank line and the column headings; the
                        // port rows start under the rule drawn next.
                        nMarginsYStart += nLineHeight * 6;
                        e.Graphics.DrawLine(System.Drawing.Pens.Black, relayRectangle.X + e.MarginBounds.Width / 9, nMarginsYStart, relayRectangle.Right - e.MarginBounds.Width / 9, nMarginsYStart);
                        for (int j = 0; j < phisPorts.Count; j++)
                        {
                            string[] words = phisPorts[j].Split(',');
                            // A row with fewer than four fields is skipped but still takes up its
                            // line position j.
                            if (words.Length > 3)
                            {
                                // A missing or empty fifth field prints the not-applicable text.
                                string strTestResult = (words.Length > 4 && !string.IsNullOrEmpty(words[4])) ? words[4] : Properties.Resources.PrintTestResultNotApplicable;
                                DrawString(words[2], 2, nMarginsYStart + nLineHeight * j, e, DrawStringFormat.Normal);
                                DrawString(words[3], 4, nMarginsYStart + nLineHeight * j, e, DrawStringFormat.Normal);
                                DrawString(strTestResult, 6, nMarginsYStart + nLineHeight * j, e, DrawStringFormat.Normal);
                            }
                        }
                        // Move past all port rows plus two lines of gap before the next block.
                        nMarginsYStart += nLineHeight * (phisPorts.Count + 2);
                    }
                    isFirstRelay = false;
                }
                // Counts every relay handled, drawn or skipped, so the next page resumes after it.
                this.mPrintRelayNo++;
            }

        }
        #endregion Printing

        #region Public Properties



        public string AppName
        {
            get { return Properties.Resources.RelayServiceAppName; }
        }

        public event EventHandler<AppCallEventArgs> CallbackEvent;

        /// <summary>
        /// Raises CallbackEvent with the action and parameter when a handler is attached.
        /// </summary>
        private void AppCallback(AppActions action, object parameter)
        {
            if (CallbackEvent != null)
                CallbackEvent(this, new AppCallEventArgs(action, parameter));
        }

        public bool CheckPrerequisites(List<IAddonInstrument> availableAddons)
        {
            // Returns true whatever add-ons are available, so the screen has no prerequisites.
            return true;
        }

        /// <summary>
        /// DataStoragePath
        /// </summary>
        public string DataStoragePath
        {
            // Set by the host; read by ReadData, WriteData and btnPrint_Click to build file paths.
            get { return mDataStoragePath; }
            set { mDataStoragePath = value; }
        }

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get { return Properties.Resources.RelayServiceAppDescription; }
        }
        /// <summary>
        /// Specifies a specific topic within the help file that should be displayed.
        /// </summary>
        public string HelpID
        {
            get { return "Apps_RelayService_Descr.html"; }
        }

        public string HelpName
        {
            get { return "LabAdvisorApps"; }
        }

        /// <summary>
        /// Icon should return a suitable icon for the application.
        /// </summary>
        public System.Drawing.Image Icon
        {
            get { return LARelayService.Properties.Resources.network_Relay; }
        }

        /// <summary>
        /// Init will be called right before the screen is shown
        /// </summary>
        public void Init()
        {
            // Runs on each showing, so the address list is reloaded from disk and the panel
            // rebuilt every time.
            this.InitializeApp();
        }

        /// <summary>
        /// Higher priority applications are listed first. Valid range is 0..10000
        /// </summary>
        /// <remarks>
        /// Diagnostics applications typically adopt a decending priority, starting at 10000. Repair applications
        /// should use the range from 6000 to 9999 to make sure they appear after diagnostic applications.
        /// Priorities smaller 6000 are reserved for future extensions.
        /// </remarks>
        public int Priority
        {
            get { return 9000; }
        }

        /// <summary>
        /// Release will be called when a new screen is shown
        /// </summary>
        public void Release()
        {
            // Leaving the screen offers to apply pending relay changes and then saves the address
            // list.
            this.FinalizeApp();
        }

        public bool ShowBuyHint
        {
            get { return false; }
        }

        /// <summary>
        /// ProductLevel for which this app is valid.
        /// </summary>
        public ProductLevel ValidForLevel
        {
            get { return ProductLevel.Interchangeable; }
        }

        /// <summary>
        /// ProductNumbers for which this app is valid. 
        /// </summary>
        /// <remarks>Return Nothing, if any numbers are valid</remarks>
        public List<int> ValidForProductNumbers
        {
            // Builds a new list on each read, so a caller that changes it does not affect this
            // screen.
            get { return new List<int>(new int[] { 8557 }); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // Frees the designer-created components; the base class disposes the child
                // controls.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        private System.Windows.Forms.TextBox txtMessages;
        private System.Windows.Forms.Panel panelActions;
        private System.Windows.Forms.Button btnAddRelay;
        private System.Windows.Forms.Panel panelRelays;
        private System.Windows.Forms.Button btnTerminal;
        private System.Windows.Forms.Button btnExportCSV;
        private System.Windows.Forms.Button btnImportCSV;
        private System.Windows.Forms.Button btnPrint;
        /// <summary>
        /// printDialog1 and printPreviewDialog1 both point at printDocument1, which
        /// InitializeComponent sets up.
        /// </summary>
        private System.Windows.Forms.PrintDialog printDialog1;
        private System.Drawing.Printing.PrintDocument printDocument1;
        private System.Windows.Forms.PrintPreviewDialog printPreviewDialog1;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Designer setup: places the action buttons in panelActions and wires their Click
        /// handlers. It also attaches BeginPrint and PrintPage to printDocument1, which both print
        /// dialogs share; layout and texts come from the resource file.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LARelayServiceApp));
            this.txtMessages = new System.Windows.Forms.TextBox();
            this.panelActions = new System.Windows.Forms.Panel();
            this.btnPrint = new System.Windows.Forms.Button();
            this.btnExportCSV = new System.Windows.Forms.Button();
            this.btnImportCSV = new System.Windows.Forms.Button();
            this.btnTerminal = new System.Windows.Forms.Button();
            this.btnAddRelay = new System.Windows.Forms.Button();
            this.panelRelays = new System.Windows.Forms.Panel();
            this.printDialog1 = new System.Windows.Forms.PrintDialog();
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
            this.printPreviewDialog1 = new System.Windows.Forms.PrintPreviewDialog();
            this.panelActions.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtMessages
            // 
            resources.ApplyResources(this.txtMessages, "txtMessages");
            this.txtMessages.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtMessages.Name = "txtMessages";
            this.txtMessages.ReadOnly = true;
            // 
            // panelActions
            // 
            this.panelActions.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelActions.Controls.Add(this.btnPrint);
            this.panelActions.Controls.Add(this.btnExportCSV);
            this.panelActions.Controls.Add(this.btnImportCSV);
            this.panelActions.Controls.Add(this.btnTerminal);
            this.panelActions.Controls.Add(this.btnAddRelay);
            this.panelActions.Controls.Add(this.txtMessages);
            resources.ApplyResources(this.panelActions, "panelActions");
            this.panelActions.Name = "panelActions";
            // 
            // btnPrint
            // 
            this.btnPrint.FlatAppearance.BorderSize = 0;
            this.btnPrint.Image = LARelayService.Properties.Resources.Printer_24x24;
            resources.ApplyResources(this.btnPrint, "btnPrint");
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.UseVisualStyleBackColor = true;
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // btnExportCSV
            // 
            this.btnExportCSV.FlatAppearance.BorderSize = 0;
            this.btnExportCSV.Image = LARelayService.Properties.Resources.CSV_Export;
            resources.ApplyResources(this.btnExportCSV, "btnExportCSV");
            this.btnExportCSV.Name = "btnExportCSV";
            this.btnExportCSV.UseVisualStyleBackColor = true;
            this.btnExportCSV.Click += new System.EventHandler(this.btnExportCSV_Click);
            // 
            // btnImportCSV
            // 
            this.btnImportCSV.FlatAppearance.BorderSize = 0;
            this.btnImportCSV.Image = LARelayService.Properties.Resources.CSV_Import;
            resources.ApplyResources(this.btnImportCSV, "btnImportCSV");
            this.btnImportCSV.Name = "btnImportCSV";
            this.btnImportCSV.UseVisualStyleBackColor = true;
            this.btnImportCSV.Click += new System.EventHandler(this.btnImportCSV_Click);
            // 
            // btnTerminal
            // 
            this.btnTerminal.FlatAppearance.BorderSize = 0;
            this.btnTerminal.Image = LARelayService.Properties.Resources.Terminal;
            resources.ApplyResources(this.btnTerminal, "btnTerminal");
            this.btnTerminal.Name = "btnTerminal";
            this.btnTerminal.UseVisualStyleBackColor = true;
            this.btnTerminal.Click += new System.EventHandler(this.btnTerminal_Click);
            // 
            // btnAddRelay
            // 
            this.btnAddRelay.FlatAppearance.BorderSize = 0;
            this.btnAddRelay.Image = LARelayService.Properties.Resources.Add;
            resources.ApplyResources(this.btnAddRelay, "btnAddRelay");
            this.btnAddRelay.Name = "btnAddRelay";
            this.btnAddRelay.UseVisualStyleBackColor = true;
            this.btnAddRelay.Click += new System.EventHandler(this.btnAddRelay_Click);
            // 
            // panelRelays
            // 
            resources.ApplyResources(this.panelRelays, "panelRelays");
            this.panelRelays.Name = "panelRelays";
            // 
            // printDialog1
            // 
            this.printDialog1.Document = this.printDocument1;
            this.printDialog1.UseEXDialog = true;
            // 
            // printDocument1
            // 
            this.printDocument1.BeginPrint += new System.Drawing.Printing.PrintEventHandler(this.printDocument1_BeginPrint);
            this.printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_PrintPage);
            // 
            // printPreviewDialog1
            // 
            resources.ApplyResources(this.printPreviewDialog1, "printPreviewDialog1");
            this.printPreviewDialog1.Document = this.printDocument1;
            this.printPreviewDialog1.Name = "printPreviewDialog1";
            // 
            // LARelayServiceApp
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelRelays);
            this.Controls.Add(this.panelActions);
            this.Name = "LARelayServiceApp";
            this.panelActions.ResumeLayout(false);
            this.panelActions.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }


}
