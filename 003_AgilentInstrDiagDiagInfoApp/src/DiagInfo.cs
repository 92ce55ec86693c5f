using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;
using Agilent.InstrDiag.DiagInfoApp.Resources;
using Agilent.InstrDiag.LcAddon;
using Agilent.LabDeviceToolkit.IO;
using Timer = System.Threading.Timer;

namespace Agilent.InstrDiag.DiagInfoApp
{
	/// <summary>
	/// View of the Diagnostics Info Application.
	/// </summary>
	public partial class DiagInfo : UserControl, IAppScreen
	{
		private const string mStorageFileName = "DiagInfoData.txt";
		private string mDataPath {get; set; }

		private bool mbQueryData {get; set;}
		private bool mbFSEMode {get; set;}
		private bool mbFactoryMode {get; set;}
		private string mstrLastDeviceType {get; set;}
		private string mstrLastProductLevel {get; set;}
		private string mstrLastLARevision {get; set;}
		private int mPrintLineNo {get;set;}
		private int mPrintPageNo {get; set;}
		private DataHandling mDataHandling {get; set;}

		public DiagInfo()
		{
			this.mDataPath = "";
			this.mbQueryData = false;
			this.mbFSEMode = false;
			this.mbFactoryMode = false;
			this.mstrLastDeviceType = "";
			this.mstrLastProductLevel = "";
			this.mstrLastLARevision = "";
			this.mPrintLineNo = 0;
			this.mPrintPageNo = 0;
			this.mDataHandling = null;

			InitializeComponent();
		}

		#region UI event methods

		/// <summary>
		/// Initial UI setup when view screen is activated.
		/// </summary>
		private void InitializeApp()
		{
			try
			{
				// === check application mode
				this.mbFSEMode = (AppSet.Settings.ProductLevel == ProductLevel.FSE);
				this.mbFactoryMode = (AppSet.Settings.ProductLevel == ProductLevel.Factory);

				this.mDataHandling = new DataHandling(this);

				// === set controls
				if (!this.mbFSEMode && !this.mbFactoryMode && this.cmbProductLevel.Items.Count > 2)
				{
					this.cmbProductLevel.Items.RemoveAt(2);
				}
				this.btnPreview.Visible = this.mbFactoryMode;
				this.lblLARevision.Visible = (this.mbFSEMode || this.mbFactoryMode);
				this.cmbLARevision.Visible = (this.mbFSEMode || this.mbFactoryMode);
				this.picDisclaimer.Visible = false;

				this.dgvResults.Rows.Clear();
				this.txtDetails.Text = "";

				this.mbQueryData = false;

				// === LA revisions
				if (this.mbFactoryMode || this.mbFSEMode)
				{
					// Index 0 is the designer entry for the current revision; the history list and
					// desktop files are appended after it, so an index above 0 means older data.
					this.cmbLARevision.SelectedIndex = 0;
					this.cmbLARevision.Items.Add("B.02.06.122");
					this.cmbLARevision.Items.Add("B.02.05.114");
					this.cmbLARevision.Items.Add("B.02.04.093");
					this.cmbLARevision.Items.Add("B.02.03.064");
					this.cmbLARevision.Items.Add("B.02.02.047");
					this.cmbLARevision.Items.Add("B.02.02.043");
					this.cmbLARevision.Items.Add("B.02.01.028");

					// === check for XMLs on Desktop
					DirectoryInfo di = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
					FileInfo[] fileList;

					// === get XMLs in binary or plain text
					fileList = di.GetFiles("ControlScreenConfig*.fsa");
					if (fileList.Length > 0)
					{
						foreach (FileInfo fi in fileList)
						{
							this.cmbLARevision.Items.Add(fi.Name);
						}
					}
					fileList = di.GetFiles("ControlScreenConfig*.xml");
					if (fileList.Length > 0)
					{
						foreach (FileInfo fi in fileList)
						{
							this.cmbLARevision.Items.Add(fi.Name);
						}
					}

				}

				// === load results
				this.ReadData();

				// Queries are enabled only after all lists are filled, then one explicit query
				// shows the restored selection.
				this.mbQueryData = true;
				this.QueryAndShowResults();

			}
			catch (Exception ex)
			{
				this.txtDetails.Text = ex.Message;
			}
		}
		#endregion

		#region EnabledFeatures
		/// <summary>
		/// True for LabAdvisor revisions from history (XML resource),
		/// false for LabAdvisor revision which have been exported to filename "ControlScreenConfig*.xml" on desktop.
		/// </summary>
		internal bool EnabledHistoricalData
		{
			get
			{
				// Index 0 and entries named with the desktop file prefix are excluded, so
				// historical data and desktop data never apply together.
				return (this.cmbLARevision.Visible && (this.cmbLARevision.SelectedIndex > 0) && !this.cmbLARevision.Text.StartsWith("ControlScreenConfig"));
			}
		}
		/// <summary>
		/// True for LabAdvisor revision which have been exported to filename "ControlScreenConfig*.xml" on desktop.
		/// </summary>
		internal bool EnabledDesktopData
		{
			get
			{
				return (this.cmbLARevision.Visible && (this.cmbLARevision.SelectedIndex > 0) && this.cmbLARevision.Text.StartsWith("ControlScreenConfig"));
			}
		}

		/// <summary>
		/// True if view screen works in "FSE mode".
		/// In FSE mode additional items are shown in the product level drop down list
		/// and some additional command buttons are visible. 
		/// </summary>
		internal bool EnabledFSEMode
		{
			get { return this.mbFSEMode; }
		}

		/// <summary>
		/// True if view screen works in "Factory mode".
		/// In Factory mode additional items are shown in the product level drop down list
		/// and some additional command buttons are visible. 
		/// </summary>
		internal bool EnabledFactoryMode
		{
			get { return this.mbFactoryMode; }
		}

		/// <summary>
		/// Currently selected LabAdvisor revision.
		/// </summary>
		internal string SelectedLARevision
		{
			get { return this.cmbLARevision.Text; }
		}

		#endregion

		#region Queries and Output

		/// <summary>
		/// Query diagnostics data and show results in the result table.
		/// The method is called after selecting device type and product level,
		/// but also after calibrations or other actions which might change the result.
		/// </summary>
		private void QueryAndShowResults()
		{
			// data query not enabled?
			if (!this.mbQueryData)
			{
				return;
			}

			try
			{
				Cursor.Current = Cursors.WaitCursor;

				this.dgvResults.Rows.Clear();
				this.txtDetails.Text = "";
				// The disclaimer icon is shown only for historical revisions, not for exported
				// desktop files or the current revision.
				this.picDisclaimer.Visible = this.EnabledHistoricalData;
				this.Refresh();

				List<ModuleListItem> result = new List<ModuleListItem>();
				// The third test compares the revision text with the last product level, not the
				// last revision, so this block runs in practice on every call; if it is skipped,
				// result stays empty and the "no result" row is shown.
				if ((this.cmbDeviceType.Text != this.mstrLastDeviceType)
					|| (this.cmbProductLevel.Text != this.mstrLastProductLevel)
					|| (this.cmbLARevision.Text != this.mstrLastProductLevel))
				{
					if (this.chkOverview.Checked)
					{
						// Overview mode collects the selected level and every lower one (index 0
						// always, 1 and 2 only when selected), so ShowResults can mark which lower
						// levels also contain an entry.
						result.AddRange(this.mDataHandling.CalculateResult(this.GetSelectedDeviceType(), 0, this.cmbLARevision.Text));
						if (this.cmbProductLevel.SelectedIndex >= 1)
						{
							result.AddRange(this.mDataHandling.CalculateResult(this.GetSelectedDeviceType(), 1, this.cmbLARevision.Text));
						}
						if (this.cmbProductLevel.SelectedIndex >= 2)
						{
							result.AddRange(this.mDataHandling.CalculateResult(this.GetSelectedDeviceType(), 2, this.cmbLARevision.Text));
						}
					}
					else
					{
						result = this.mDataHandling.CalculateResult(this.GetSelectedDeviceType(), this.cmbProductLevel.SelectedIndex, this.cmbLARevision.Text);
					}
				}

				// A null or empty result disables printing and shows a single header row; the
				// "last" selections are only stored after a non-empty result.
				if (result != null && result.Count > 0)
				{
					this.ShowResults(result);

					this.mstrLastDeviceType = this.cmbDeviceType.Text;
					this.mstrLastProductLevel = this.cmbProductLevel.Text;
					this.mstrLastLARevision = this.cmbLARevision.Text;
					this.btnPreview.Enabled = true;
					this.btnPrint.Enabled = true;
				}
				else
				{
					this.btnPreview.Enabled = false;
					this.btnPrint.Enabled = false;
					this.dgvResults.Rows.Add(new ModuleListItem(ModuleListItem.ItemTypes.Procedure,
														Resources.Strings.DiagInfoNoResult, ModuleListItem.DrawTypes.Header));
				}
			}
			catch (Exception Ex)
			{
				this.txtDetails.Text = Ex.Message;
			}
			Cursor.Current = Cursors.Default;
		}
		/// <summary>
		/// Show results in the result table.
		/// In the overview mode, products of all product levels are shown in one sorted table.
		/// In the "normal" mode, three tables are shown for each product level individually.
		/// Presentation mode depends on the check box state.
		/// </summary>
		private void ShowResults(List<ModuleListItem> result)
		{
			// calculate table layout
			this.Column3.Visible = !this.chkOverview.Checked;
			this.panelDetails.Visible = !this.chkOverview.Checked;
			this.dgvResults.SelectionMode = this.chkOverview.Checked ? DataGridViewSelectionMode.FullRowSelect : DataGridViewSelectionMode.CellSelect;

			// The grid height is recalculated on each display because the details panel is hidden
			// in overview mode and its height is given back to the grid.
			this.dgvResults.Height = (this.dgvResults.Parent.Height - this.dgvResults.Top - 10);
			if (!this.chkOverview.Checked)
			{
				this.dgvResults.Height -= this.panelDetails.Height;
			}

			// show results
			if (this.chkOverview.Checked)
			{
				string strText;
				string Prefix, Prefix_NO, Prefix_LDT;
				string strLevelNO, strLevelLDT, strLevelOQ;

				// add header
				this.dgvResults.Rows.Add(null, new ModuleListItem(ModuleListItem.ItemTypes.Other, this.label4.Text + "  ", ModuleListItem.DrawTypes.Header));
				this.dgvResults.Rows[this.dgvResults.RowCount - 1].Cells[0].Style.BackColor = Color.LightGray;
				this.dgvResults.Rows[this.dgvResults.RowCount - 1].Cells[1].Style.BackColor = Color.LightGray;
				this.dgvResults.Rows[this.dgvResults.RowCount - 1].Cells[1].Style.Alignment = DataGridViewContentAlignment.MiddleRight;

				foreach (ModuleListItem listItem in result)
				{
					// Only items of the selected level become rows; items of lower levels are used
					// just to build the level text in the second column.
					if (listItem.ProdLevel == this.Selection2ProductLevel(this.cmbProductLevel.SelectedIndex))
					{
						strText = "";
						Prefix = "  ";
						// The wider prefixes keep the level names lined up in the right-aligned
						// column when two or three names are joined.
						Prefix_NO = "                    ";
						Prefix_LDT = "                    ";
						strLevelNO = this.cmbProductLevel.Items[0].ToString();
						strLevelLDT = this.cmbProductLevel.Items[1].ToString();
						strLevelOQ = (this.cmbProductLevel.Items.Count > 2) ? this.cmbProductLevel.Items[2].ToString() : "";

						// find row in other product level tables for each product level (except header row)
						if (!listItem.IsHeader)
						{
							if (listItem.ProdLevel == ProductLevelLDT.OQ)
							{
								strText = strLevelOQ + Prefix;
								// Items are matched across levels by their ToString text, so two
								// entries with the same text on different levels are treated as
								// the same entry.
								if (result.Exists(delegate (ModuleListItem iter) { return (iter.ProdLevel == ProductLevelLDT.LDT) && (iter.ToString().Equals(listItem.ToString())); }))
								{
									strText = strLevelLDT + Prefix_LDT + strText;
								}
								if (result.Exists(delegate (ModuleListItem iter) { return (iter.ProdLevel == ProductLevelLDT.NO) && (iter.ToString().Equals(listItem.ToString())); }))
								{
									strText = strLevelNO + Prefix_NO + strText;
								}
							}
							else if (listItem.ProdLevel == ProductLevelLDT.LDT)
							{
								strText = strLevelLDT + Prefix;
								if (result.Exists(delegate (ModuleListItem iter) { return (iter.ProdLevel == ProductLevelLDT.NO) && (iter.ToString().Equals(listItem.ToString())); }))
								{
									strText = strLevelNO + Prefix_NO + strText;
								}
							}
							else
							{
								strText = strLevelNO + Prefix;
							}
						}

						// data row
						this.dgvResults.Rows.Add(listItem, new ModuleListItem(listItem.ItemType, strText, ModuleListItem.DrawTypes.Overview));
						if (listItem.IsHeader)
						{
							this.dgvResults.Rows[this.dgvResults.RowCount - 1].Cells[0].Style.BackColor = Color.LightGray;
							this.dgvResults.Rows[this.dgvResults.RowCount - 1].Cells[1].Style.BackColor = Color.LightGray;
						}
						this.dgvResults.Rows[this.dgvResults.RowCount - 1].Cells[1].Style.Alignment = DataGridViewContentAlignment.MiddleRight;
					}
				}
			}
			else
			{
				// split result in three tables
				List<int> listIndexProcs = new List<int>();
				List<int> listIndexCmds = new List<int>();
				List<int> listIndexObjs = new List<int>();
				int i = 0;
				foreach (ModuleListItem listItem in result)
				{
					switch (listItem.ItemType)
					{
						case ModuleListItem.ItemTypes.Procedure:
							listIndexProcs.Add(i);
							break;
						case ModuleListItem.ItemTypes.Command:
						case ModuleListItem.ItemTypes.Button:
							listIndexCmds.Add(i);
							break;
						case ModuleListItem.ItemTypes.Other:
							listIndexObjs.Add(i);
							break;
					}
					i++;
				}

				// The three columns are filled independently, so the row count is the longest
				// list; shorter columns get null cells, e.g. 5 procedures, 3 commands and 0 others
				// give 5 rows.
				int rowCount = Math.Max(listIndexProcs.Count, Math.Max(listIndexCmds.Count, listIndexObjs.Count));
				bool isFirstRow = false;
				for (int row = 0; row < rowCount; row++)
				{
					// The ">= 0" tests never fail because the index lists only hold positions from
					// the loop above; the row bound is what keeps shorter columns from being read
					// past their end.
					ModuleListItem listItemProc = (row < listIndexProcs.Count && listIndexProcs[row] >= 0) ? result[listIndexProcs[row]] : null;
					ModuleListItem listItemCmd = (row < listIndexCmds.Count && listIndexCmds[row] >= 0) ? result[listIndexCmds[row]] : null;
					ModuleListItem listItemObj = (row < listIndexObjs.Count && listIndexObjs[row] >= 0) ? result[listIndexObjs[row]] : null;

					this.dgvResults.Rows.Add(listItemProc, listItemCmd, listItemObj);
					if (listItemProc != null)
					{
						// Only the first non-header procedure cell is selected, so the details
						// panel starts with a real entry instead of a header.
						if (!listItemProc.IsHeader && !isFirstRow)
						{
							this.dgvResults.Rows[this.dgvResults.RowCount - 1].Cells[0].Selected = true;
							isFirstRow = true;
						}
						if (listItemProc.IsHeader)
						{
							this.dgvResults.Rows[this.dgvResults.RowCount - 1].Cells[0].Style.BackColor = Color.LightGray;
						}
					}
					if (listItemCmd != null && listItemCmd.IsHeader)
					{
						this.dgvResults.Rows[this.dgvResults.RowCount - 1].Cells[1].Style.BackColor = Color.LightGray;
					}
					if (listItemObj != null && listItemObj.IsHeader)
					{
						this.dgvResults.Rows[this.dgvResults.RowCount - 1].Cells[2].Style.BackColor = Color.LightGray;
					}
				}
			}
		}

		/// <summary>
		/// Show details of the selected test result (method is called after selection change).
		/// </summary>
		private void ShowDetails()
		{
			try
			{
				// clear details
				this.panelButtons.Visible = this.mbFactoryMode;
				this.btnHelp.Enabled = false;
				this.btnWiki.Enabled = false;
				this.btnObject.Enabled = false;
				this.propertyGrid1.Visible = false;
				this.propertyGrid1.SelectedObject= null;
				this.txtDetails.Visible = true;
				this.txtDetails.Text = "";

				// get selected ModuleListItem containing all test information
				ModuleListItem listItem = this.GetSelectedListItem();
				if (listItem != null)
				{
					// show help/wiki buttons enabled/disabled
					this.btnHelp.Enabled = !String.IsNullOrEmpty(listItem.HelpID);
					this.btnWiki.Enabled = !String.IsNullOrEmpty(listItem.TWikiLink);
					this.btnObject.Enabled = (listItem.BusinessObject != null);

					// show details
					string[] lines = listItem.Details;
					foreach (string line in lines)
					{
						if (!String.IsNullOrEmpty(this.txtDetails.Text))
						{
							this.txtDetails.Text += "\r\n";
						}
						this.txtDetails.Text += line;
					}
				}
			}
			catch (Exception Ex)
			{
				this.txtDetails.Text = Ex.Message;
			}
		}

		#endregion

		#region special commands View Details / Help / Wiki

		/// <summary>
		/// Show online help or TWiki when double clicked or by shift key
		/// </summary>
		private void ShowHelp(Button button)
		{
			try
			{
				// get selected ModuleListItem containing all test information
				ModuleListItem listItem = this.GetSelectedListItem();
				if (listItem != null)
				{
					// The wiki link wins when Shift is held or the wiki button is used; otherwise
					// online help comes first and the property grid last.
					if (!String.IsNullOrEmpty(listItem.TWikiLink) && (ModifierKeys == Keys.Shift || button == this.btnWiki))
					{
						System.Diagnostics.Process proc = new System.Diagnostics.Process();

						proc.StartInfo.FileName = listItem.TWikiLink;
						// Don't wait for process to exit.
						try
						{
							proc.Start();
							// Wait for process to be ready for input
							proc.WaitForInputIdle();
						}
						catch (Exception)
						{
						}
					}
					else if (!String.IsNullOrEmpty(listItem.HelpID))
					{
						// show online help
						OnlineHelp.ShowHelp(this, listItem.HelpFile, listItem.HelpID);
					}
					else if (listItem.BusinessObject != null && (this.mbFactoryMode || button == this.btnWiki))
					{
						// show test details on property grid
						this.txtDetails.Visible = false;
						this.propertyGrid1.SelectedObject = listItem.BusinessObject;
						this.propertyGrid1.Visible = true;
					}
				}
			}
			catch (Exception ex)
			{
				this.txtDetails.Text = ex.Message;
			}
		}
		/// <summary>
		/// Return currently selected test item.
		/// </summary>
		private ModuleListItem GetSelectedListItem()
		{
			DataGridViewSelectedCellCollection cellCollection = this.dgvResults.SelectedCells;
			if (cellCollection == null || cellCollection.Count == 0)
			{
				return null;
			}

			// Only the first selected cell is read; MultiSelect is off in the designer, so there
			// is at most one, and in overview mode a full-row selection yields column 0 first.
			ModuleListItem listItem = (ModuleListItem)cellCollection[0].Value;
			// Header rows and empty cells count as no selection, so the detail buttons stay
			// disabled for them.
			if (listItem == null || listItem.IsHeader)
			{
				return null;
			}

			return listItem;
		}
		#endregion

		#region common methods

		/// <summary>
		/// Return instrument type without the appendix added in the listbox.
		/// </summary>
		private string GetSelectedDeviceType()
		{
			if (!String.IsNullOrEmpty(this.cmbDeviceType.Text))
			{
				// Device entries carry a quoted label name after a space (see SetDeviceTypes), so
				// the first word is the module id; text with no space is returned unchanged.
				string[] words = this.cmbDeviceType.Text.Split(' ');
				if (words.Length > 1)
				{
					return words[0];
				}
				else
				{
					return this.cmbDeviceType.Text;
				}
			}

			return "";
		}

		/// <summary>
		/// Update list of device types in the user interface.
		/// </summary>
		private void SetDeviceTypes(List<string> mDevices)
		{
			this.cmbDeviceType.Items.Clear();

			foreach (string strDevice in mDevices)
			{
				// The lookup uses the trimmed name so an expired entry with its trailing space
				// still finds its module.
				LC1100Module mMod = this.mDataHandling.GetLCModule(strDevice.Trim());
				// A trailing space in the device string marks an expired test option; the entry is
				// flagged with "!!!" and a question mark.
				if (strDevice.EndsWith(" "))
				{
					// tricky: if the test option is expired, module is no longer available and
					// a " " is added to the module device string in DataHandling.
					this.cmbDeviceType.Items.Add(strDevice + "!!! \"" + mMod.ModuleLabelName + "\" ?");
				}
				else
				{
					this.cmbDeviceType.Items.Add(strDevice + " \"" + mMod.ModuleLabelName + "\"");
				}
			}
		}

		/// <summary>
		/// Store and restore current settings (like last device types and product level).
		/// </summary>
		private void ReadData()
		{
			// read data from file if exists
			try
			{
				string strFileName = Path.Combine(this.mDataPath, mStorageFileName);
				if (File.Exists(strFileName))
				{
					string[] strLines = File.ReadAllLines(strFileName);
					// Exactly four lines are expected, matching WriteData; any other count is
					// ignored and the designer defaults remain.
					if (strLines.Length == 4)
					{
						// The stored revision (fourth line) is not restored; only instrument,
						// device and product level are.
						this.cmbInstrType.Text = strLines[0];
						this.cmbDeviceType.Text = strLines[1];
						this.cmbProductLevel.Text = strLines[2];
					}
				}
			}
			// catch if file access exception ocurrs
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Resources.Strings.AppFileAccessException, MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Write settings to file on exit.
		/// </summary>
		private void WriteData()
		{
			// write data to file
			try
			{
				string strFileName = Path.Combine(this.mDataPath, mStorageFileName);
				// The revision is written as the fourth line only so the line count matches what
				// ReadData checks.
				File.WriteAllLines(strFileName, new string[] { this.cmbInstrType.Text, this.cmbDeviceType.Text, this.cmbProductLevel.Text, this.cmbLARevision.Text });
			}
			// catch if file access exception ocurrs
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Resources.Strings.AppFileAccessException, MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// Convert selected index of product level drop down control to internal enumeration type.
		/// </summary>
		internal ProductLevelLDT Selection2ProductLevel(int nSelection)
		{
			// This relies on the enum values of LDT and OQ being equal to their positions in the
			// product level list; any other index, including -1, maps to NO.
			if (nSelection == (int)ProductLevelLDT.LDT)
			{
				return ProductLevelLDT.LDT;
			}
			else if (nSelection == (int)ProductLevelLDT.OQ)
			{
				return ProductLevelLDT.OQ;
			}

			return ProductLevelLDT.NO;
		}

		#endregion

		#region UI event handlers

		/// <summary>
		/// Clear list of available devices when instrument change and populate with new list.
		/// </summary>
		private void cmbInstrType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Guards against an instrument index with no device group; a SelectedIndex of -1 also
			// passes this test and would fail the list lookup.
			if (this.mDataHandling.DeviceGroups.Count > this.cmbInstrType.SelectedIndex)
			{
				SetDeviceTypes(this.mDataHandling.DeviceGroups[this.cmbInstrType.SelectedIndex]);

				if (this.cmbDeviceType.Items.Count > 0)
				{
					this.cmbDeviceType.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// Update tabulator names when device type changes.
		/// Also update picture of device and run data query.
		/// </summary>
		private void cmbDeviceType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// show device picture, which is store in the toolkit library
			if (!String.IsNullOrEmpty(this.GetSelectedDeviceType()))
			{
				LC1100Module mMod = this.mDataHandling.GetLCModule(this.GetSelectedDeviceType());
				Image mImage = mMod.ModuleImage;
				if (mImage != null)
				{
					this.pictureBox1.Image = mImage;
					this.pictureBox1.Visible = true;
				}
				else
				{
					this.pictureBox1.Visible = false;
				}
			}
			else
			{
				this.pictureBox1.Visible = false;
			}

			this.QueryAndShowResults();
		}

		/// <summary>
		/// Update diagnostic catalog when product level is changed.
		/// </summary>
		private void cmbProductLevel_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.QueryAndShowResults();
		}

		/// <summary>
		/// Update diagnostic catalog when LabAdvisor rev is changed.
		/// </summary>
		private void cmbLARevision_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.QueryAndShowResults();
		}

		/// <summary>
		/// Enable/disable overview mode
		/// </summary>
		private void chkOverview_CheckedChanged(object sender, EventArgs e)
		{
			this.QueryAndShowResults();
		}


		/// <summary>
		/// Call ShowDetails when selection changed.
		/// </summary>
		private void dgvResults_SelectionChanged(object sender, EventArgs e)
		{
			this.ShowDetails();
		}

		/// <summary>
		/// Call ShowHelp preferably to start online help.
		/// </summary>
		private void dgvResults_DoubleClick(object sender, EventArgs e)
		{
			this.ShowHelp(null);
		}

		/// <summary>
		/// Call ShowHelp to start online help.
		/// </summary>
		private void btnHelp_Click(object sender, EventArgs e)
		{
			this.ShowHelp((Button)sender);
		}

		/// <summary>
		/// Start twiki web page of he selected test in default web browser.
		/// If noc TWiki link is available, start online help.
		/// </summary>
		private void btnWiki_Click(object sender, EventArgs e)
		{
			this.ShowHelp((Button)sender);
		}

		/// <summary>
		/// Call ShowHelp to show details of the selected test item.
		/// </summary>
		private void btnObject_Click(object sender, EventArgs e)
		{
			this.ShowHelp((Button)sender);
		}

		/// <summary>
		/// Save diagnostics data in text file (FSE mode only).
		/// </summary>
		private void btnExport_Click(object sender, EventArgs e)
		{
			try
			{
				this.txtDetails.Text = "";
				Cursor.Current = Cursors.WaitCursor;
				this.Refresh();

				// A time stamp in the file name gives each export a new desktop file instead of
				// overwriting the last one.
				using (StreamWriter file = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "DiagnosticCatalogComplete" + DateTime.Now.ToString("-yyyy-MM-dd-HH-mm-ss") + ".txt"), false))
				{
					file.WriteLine(AppSet.Settings.AppNameShort + " " + AppSet.Settings.AppVersion + " " + this.AppName);
					file.WriteLine(this.label4.Text + ": " + this.cmbProductLevel.Text);
					file.WriteLine(this.lblLARevision.Text + ": " + this.cmbLARevision.Text);
					file.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));

					foreach (List<string> mDevices in this.mDataHandling.DeviceGroups)
					{
						foreach (string strDevice in mDevices)
						{
							// The export walks every device of every group at the selected level,
							// regardless of the device shown on screen.
							List<ModuleListItem> result = this.mDataHandling.CalculateResult(strDevice, this.cmbProductLevel.SelectedIndex, this.cmbLARevision.Text);
							foreach (ModuleListItem listItem in result)
							{
								if (!listItem.IsHeader)
								{
									// Each line holds "device, name"; header items are left out.
									file.WriteLine(strDevice + ", " + listItem.Name);
								}
							}
						}
					}

					file.Close();
				}
			}
			catch (Exception Ex)
			{
				this.txtDetails.Text = Ex.Message;
			}
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Print preview for results
		/// </summary>
		private void btnPreview_Click(object sender, EventArgs e)
		{
			// print preview for printing results (only for factory support)
			try
			{
				this.printPreviewDialog1.ShowDialog();
			}
			catch (Exception Ex)
			{
				MessageBox.Show(Ex.Message, this.AppName);
				this.btnPreview.Enabled = false;
			}
		}

		/// <summary>
		/// Print results (only for factory support)
		/// </summary>
		private void btnPrint_Click(object sender, EventArgs e)
		{
			try
			{
				DialogResult result = this.printDialog1.ShowDialog();
				if (result == DialogResult.OK)
				{
					this.printDocument1.Print();
				}
			}
			catch (Exception Ex)
			{
				MessageBox.Show(Ex.Message, this.AppName);
				this.btnPrint.Enabled = false;
			}
		}

		/// <summary>
		/// Initialize printing, called once for the document:
		/// Start with first page and line.
		/// </summary>
		private void printDocument1_BeginPrint(object sender, PrintEventArgs e)
		{
			// Reset for each print job, so preview followed by printing starts again at line 0 on
			// page 1.
			this.mPrintLineNo = 0;
			this.mPrintPageNo = 1;
		}

		/// <summary>
		/// Print one page of the document, called repeatedly for all needed pages.
		/// Set HasMorePages if function was not able to print all lines.
		/// </summary>
		private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
		{
			// parameters for printing text and drawing tables
			StringFormat str = new StringFormat()
			{
				Alignment = StringAlignment.Near,
				LineAlignment = StringAlignment.Center,
				Trimming  = StringTrimming.EllipsisCharacter
			};
			Pen pen1 = new Pen(Color.Black, 1f);
			// The row height of the first grid row sets the print line height, so printing needs
			// at least one row; it is 10 % taller when not in overview mode.
			int tH1 = this.chkOverview.Checked ? this.dgvResults.Rows[0].Height : (int)(this.dgvResults.Rows[0].Height * 1.1);
			int tW1 = e.MarginBounds.Width / 3;
			int x = e.MarginBounds.X;
			int y = e.MarginBounds.Y;
			int yEnd = e.MarginBounds.Y + e.MarginBounds.Height;
			Rectangle rect;
			int tW2;
			Rectangle rectCell;

			// restart with first line, do header on first page
			if (this.mPrintPageNo == 1)
			{
				// header with 3 lines
				int nHeaderLines = 3;
				string strText = AppSet.Settings.AppNameShort + " " + AppSet.Settings.AppVersion + " " + this.AppName;
				if (this.EnabledHistoricalData || this.EnabledDesktopData)
				{
					strText += " (" + Resources.Strings.DiagInfoPrintDesktopXML + ")";
				}
				rect = new Rectangle(x, y, tW1 * 2, tH1 * nHeaderLines);
				e.Graphics.FillRectangle(Brushes.LightGray, rect);
				e.Graphics.DrawRectangle(Pens.Black, rect);
				rect = new Rectangle(x + tW1 * 2, y, tW1, tH1 * nHeaderLines);
				e.Graphics.DrawRectangle(Pens.Black, rect);
				if (this.pictureBox1.Image != null)
				{
					e.Graphics.DrawImage(this.pictureBox1.Image, GetImageRect(rect, this.pictureBox1.Image.Size));
				}

				// header line 1
				rect = new Rectangle(x, y, tW1 * 2, tH1);
				e.Graphics.DrawString(strText, this.dgvResults.Font, Brushes.Black, rect, str);

				// header line 2
				rect = new Rectangle(x, y + tH1, tW1 * 2, tH1);
				e.Graphics.DrawString(this.label3.Text + ": " + this.cmbDeviceType.Text, this.dgvResults.Font, Brushes.Black, rect, str);

				// header line 3
				rect = new Rectangle(x, y + tH1 * 2, tW1, tH1);
				e.Graphics.DrawString(this.label4.Text + ": " + this.cmbProductLevel.Text, this.dgvResults.Font, Brushes.Black, rect, str);
				rect = new Rectangle(x + tW1, y + tH1 * 2, tW1, tH1);
				str.Alignment = StringAlignment.Far;
				e.Graphics.DrawString(DateTime.Now.ToString("D", CultureInfo.CurrentCulture), this.dgvResults.Font, Brushes.Black, rect, str);
				str.Alignment = StringAlignment.Near;

				// Header lines plus one spacer line, e.g. with a 20 pt row the table starts 80 pt
				// below the top margin.
				y += tH1 * (nHeaderLines + 1);
			}
			// print page header for all but not for first page
			else
			{
				// header with 1 line
				int nHeaderLines = 1;
				string strText = this.AppName + ", " + this.label3.Text + ": " + this.cmbDeviceType.Text + ", " + this.label4.Text + ": " + this.cmbProductLevel.Text + ", " + Resources.Strings.DiagInfoPrintPage + this.mPrintPageNo.ToString();
				rect = new Rectangle(x, y, tW1 * 3, tH1 * nHeaderLines);
				e.Graphics.FillRectangle(Brushes.LightGray, rect);
				e.Graphics.DrawRectangle(Pens.Black, rect);
				e.Graphics.DrawString(strText, this.dgvResults.Font, Brushes.Black, rect, str);

				y += tH1 * 2;
			}

			// print table rows
			while (this.mPrintLineNo < this.dgvResults.Rows.Count)
			{
				// page bottom reached?
				if (y > yEnd)
				{
					// start new page
					this.mPrintPageNo++;
					e.HasMorePages = true;
					return;
				}

				// Overview prints two columns of one and a half thirds each; otherwise three
				// columns of one third each.
				tW2 = this.chkOverview.Checked ? tW1 * 3/2 : tW1;

				// print row and add new space for multi-line texts
				rectCell = new Rectangle(x, y, tW2, tH1);
				PrintCell(e, str, rectCell, 0);
				rectCell.X += tW2;
				PrintCell(e, str, rectCell, 1);
				if (!this.chkOverview.Checked)
				{
					rectCell.X += tW2;
					PrintCell(e, str, rectCell, 2);
				}
				y += tH1;

				this.mPrintLineNo++;
			}
		}

		/// <summary>
		/// Return rectangle for drawing a picture within a given rectangle "rectSpace" with size "sizeImage" keeping the image proportions.
		/// </summary>
		private Rectangle GetImageRect(Rectangle rectSpace, Size sizeImage)
		{
			Rectangle rectImage = new Rectangle(rectSpace.X, rectSpace.Y, rectSpace.Width, rectSpace.Height);
			rectImage.Inflate(-2, -2);

			// Height is fitted first, then width, so the image keeps its aspect ratio; e.g.
			// 200x100 in a 96x46 space becomes 92x46 after the 2-pixel inset and is then centred.
			if (sizeImage.Height > rectImage.Height)
			{
				sizeImage.Width = (int)(sizeImage.Width * ((double)rectImage.Height / (double)sizeImage.Height));
				sizeImage.Height = rectImage.Height;
			}
			if (sizeImage.Width > rectImage.Width)
			{
				sizeImage.Height = (int)(sizeImage.Height * ((double)rectImage.Width / (double)sizeImage.Width));
				sizeImage.Width = rectImage.Width;
			}

			// The remaining space is split equally on both sides to centre the image.
			rectImage.Inflate(-((rectImage.Width - sizeImage.Width)/2), -((rectImage.Height - sizeImage.Height)/2));

			return rectImage;
		}

		/// <summary>
		/// Print one table column of one row
		/// </summary>
		private void PrintCell(PrintPageEventArgs e, StringFormat str, Rectangle rectCell, int nColumn)
		{
			// draw cell background which was defined before
			if (this.dgvResults.Rows[this.mPrintLineNo].Cells[nColumn].Style.BackColor == Color.LightGray)
			{
				e.Graphics.FillRectangle(Brushes.LightGray, rectCell);
			}

			// print text, if available
			object objValue = this.dgvResults.Rows[this.mPrintLineNo].Cells[nColumn].Value;
			if (objValue != null)
			{
				// Right alignment set on the overview level column is carried over with a copied
				// format, so the shared format stays left-aligned.
				if (this.dgvResults.Rows[this.mPrintLineNo].Cells[nColumn].Style.Alignment == DataGridViewContentAlignment.MiddleRight)
				{
					StringFormat strFar = new StringFormat(str);
					strFar.Alignment = StringAlignment.Far;
					e.Graphics.DrawString(objValue.ToString(), this.dgvResults.Font, Brushes.Black, rectCell, strFar);
				}
				else
				{
					e.Graphics.DrawString(objValue.ToString(), this.dgvResults.Font, Brushes.Black, rectCell, str);
				}
			}

			// draw cell border
			e.Graphics.DrawRectangle(Pens.Black, rectCell);
		}

		#endregion

		#region IAppScreen implementation
		/// <summary>
		/// Title text of view screen
		/// </summary>
		public string AppName
		{
			get { return Resources.Strings.DiagInfoAppName; }
		}

		/// <summary>
		/// Detailled description of view screen
		/// </summary>
		public string Description
		{
			get { return Resources.Strings.DiagInfoAppDescription; }
		}

		/// <summary>
		/// Icon in the Application Suite tree menu
		/// </summary>
		public System.Drawing.Image Icon
		{
			get 
			{
				Stream resStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Agilent.InstrDiag.DiagInfoApp.Resources.ServiceAndDiagnostics_32.png");
				return System.Drawing.Image.FromStream(resStream);
			}
		}

		/// <summary>
		/// Priority for ordering/sorting of view screens in the tree menu.
		/// </summary>
		public int Priority
		{
			get { return 6000;  }
		}
		public string HelpName
		{
			get { return "LabAdvisorApps";  }
		}
		public string HelpID
		{
			get { return "Apps_DiagCat_Descr.html";  }
		}

		/// <summary>
		/// Optional product level, which should be add-on to the product levels supported by the Application Suite command line options.
		/// The application suite software will only show this view screen for these product levels.
		/// Set to Production if this view screen is not restricted to a certain product level.
		/// </summary>
		public ProductLevel ValidForLevel
		{
			get { return ProductLevel.None; }
		}

		/// <summary>
		/// Optional list of product numbers for which this view screen is not valid.
		/// (e.g. the supported product families or products lines)
		/// The application suite software will only show this view screen for these product numbers.
		/// Return "null" if this view screen is not restricted to certain product number ranges.
		/// </summary>
		public List<int> ValidForProductNumbers
		{
			get { return null; }
		}

		/// <summary>
		/// true = add-on to push sales by this add-on instrument:
		/// show buy button if required add-on instrument is not connected.
		/// </summary>
		public bool ShowBuyHint
		{
			get { return false; }
		}

		/// <summary>
		/// Check if the application is allowed to be installed on the current system depending on the availability of required add-on instruments
		/// and return true if installation of the application should go on.
		/// </summary>
		/// <param name="availableAddons">
		/// A list of all available diagnostic add-on instruments:
		/// Each add-on instruments provides a list of all available online diagnostics in a standardized form
		/// and an interface for executing diagnostics.
		/// The generic application suite software shows the addon instrument name (e.g. "Agilent 8890 GC") to the user,
		/// and the generic application suite software is able to call commands using this interface.
		/// </param>
		public bool CheckPrerequisites(List<IAddonInstrument> availableAddons)
		{
			// allow install only if one of the addons is available
			foreach (IAddonInstrument addon in availableAddons)
			{
				// The screen is offered only if a connected add-on name starts with "Agilent LC";
				// an empty list returns false.
				if (addon.AddonName.StartsWith("Agilent LC"))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Path for storing persistent data (regional & user specific paths, eventually except access to external hardware info).
		/// - Regional settings (like list delimiter) should be saved in "%APPDATA%\Roaming\Agilent\AppName",
		/// - persistent user settings in "%APPDATA%\Local\Agilent\AppName".
		/// </summary>
		public string DataStoragePath
		{
			get { return this.mDataPath; }
			set { this.mDataPath = value; }
		}

		/// <summary>
		/// Call back from the application suite software:
		/// Do some initialization before the view screen is activated.
		/// </summary>
		public void Init()
		{
			this.InitializeApp();
		}

		/// <summary>
		/// Call back from the application suite software:
		/// Do some finalization before the view screen is deactivated.
		/// </summary>
		public void Release()
		{
			// Settings are saved when the screen is released, so ReadData sees them on the next
			// activation.
			this.WriteData();
		}

		/// <summary>
		/// Callback methods implementing IAppScreen.CallbackEvent.
		/// </summary>
		public event EventHandler<AppCallEventArgs> CallbackEvent;
		private void OnCallbackEvent(AppActions action, object parameter)
		{
			EventHandler<AppCallEventArgs> handler = this.CallbackEvent;
			if (handler != null)
			{
				handler(this, new AppCallEventArgs(action, parameter));
			}
		}

		// Clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

	}
}
