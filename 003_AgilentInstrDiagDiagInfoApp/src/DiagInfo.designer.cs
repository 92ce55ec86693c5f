namespace Agilent.InstrDiag.DiagInfoApp
{
    partial class DiagInfo
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiagInfo));
            this.label1 = new System.Windows.Forms.Label();
            this.cmbInstrType = new System.Windows.Forms.ComboBox();
            this.cmbDeviceType = new System.Windows.Forms.ComboBox();
            this.cmbProductLevel = new System.Windows.Forms.ComboBox();
            this.cmbLARevision = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lblLARevision = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.dgvResults = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.txtDetails = new System.Windows.Forms.TextBox();
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
            this.printPreviewDialog1 = new System.Windows.Forms.PrintPreviewDialog();
            this.btnPrint = new System.Windows.Forms.Button();
            this.printDialog1 = new System.Windows.Forms.PrintDialog();
            this.btnPreview = new System.Windows.Forms.Button();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.panelDetails = new System.Windows.Forms.Panel();
            this.panelInfo = new System.Windows.Forms.Panel();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.btnObject = new System.Windows.Forms.Button();
            this.btnWiki = new System.Windows.Forms.Button();
            this.chkOverview = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.picDisclaimer = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.dgvResults)).BeginInit();
            this.panelDetails.SuspendLayout();
            this.panelInfo.SuspendLayout();
            this.panelButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picDisclaimer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cmbInstrType
            // 
            this.cmbInstrType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbInstrType.FormattingEnabled = true;
            this.cmbInstrType.Items.AddRange(new object[] {
            resources.GetString("cmbInstrType.Items"),
            resources.GetString("cmbInstrType.Items1"),
            resources.GetString("cmbInstrType.Items2"),
            resources.GetString("cmbInstrType.Items3"),
            resources.GetString("cmbInstrType.Items4"),
            resources.GetString("cmbInstrType.Items5"),
            resources.GetString("cmbInstrType.Items6"),
            resources.GetString("cmbInstrType.Items7")});
            resources.ApplyResources(this.cmbInstrType, "cmbInstrType");
            this.cmbInstrType.Name = "cmbInstrType";
            this.cmbInstrType.SelectedIndexChanged += new System.EventHandler(this.cmbInstrType_SelectedIndexChanged);
            // 
            // cmbDeviceType
            // 
            this.cmbDeviceType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cmbDeviceType, "cmbDeviceType");
            this.cmbDeviceType.FormattingEnabled = true;
            this.cmbDeviceType.Name = "cmbDeviceType";
            this.cmbDeviceType.SelectedIndexChanged += new System.EventHandler(this.cmbDeviceType_SelectedIndexChanged);
            // 
            // cmbProductLevel
            // 
            this.cmbProductLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cmbProductLevel, "cmbProductLevel");
            this.cmbProductLevel.FormattingEnabled = true;
            this.cmbProductLevel.Items.AddRange(new object[] {
            resources.GetString("cmbProductLevel.Items"),
            resources.GetString("cmbProductLevel.Items1"),
            resources.GetString("cmbProductLevel.Items2")});
            this.cmbProductLevel.Name = "cmbProductLevel";
            this.cmbProductLevel.SelectedIndexChanged += new System.EventHandler(this.cmbProductLevel_SelectedIndexChanged);
            // 
            // cmbLARevision
            // 
            this.cmbLARevision.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLARevision.FormattingEnabled = true;
            this.cmbLARevision.Items.AddRange(new object[] {
            resources.GetString("cmbLARevision.Items")});
            resources.ApplyResources(this.cmbLARevision, "cmbLARevision");
            this.cmbLARevision.Name = "cmbLARevision";
            this.cmbLARevision.TabStop = false;
            this.cmbLARevision.SelectedIndexChanged += new System.EventHandler(this.cmbLARevision_SelectedIndexChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // lblLARevision
            // 
            resources.ApplyResources(this.lblLARevision, "lblLARevision");
            this.lblLARevision.Name = "lblLARevision";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // dgvResults
            // 
            this.dgvResults.AllowUserToAddRows = false;
            this.dgvResults.AllowUserToDeleteRows = false;
            this.dgvResults.AllowUserToResizeColumns = false;
            this.dgvResults.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dgvResults, "dgvResults");
            this.dgvResults.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvResults.ColumnHeadersVisible = false;
            this.dgvResults.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3});
            this.dgvResults.MultiSelect = false;
            this.dgvResults.Name = "dgvResults";
            this.dgvResults.ReadOnly = true;
            this.dgvResults.RowHeadersVisible = false;
            this.dgvResults.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvResults.SelectionChanged += new System.EventHandler(this.dgvResults_SelectionChanged);
            this.dgvResults.DoubleClick += new System.EventHandler(this.dgvResults_DoubleClick);
            // 
            // Column1
            // 
            resources.ApplyResources(this.Column1, "Column1");
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            // 
            // Column2
            // 
            resources.ApplyResources(this.Column2, "Column2");
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            // 
            // Column3
            // 
            resources.ApplyResources(this.Column3, "Column3");
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            // 
            // txtDetails
            // 
            resources.ApplyResources(this.txtDetails, "txtDetails");
            this.txtDetails.BackColor = System.Drawing.SystemColors.Window;
            this.txtDetails.Name = "txtDetails";
            this.txtDetails.ReadOnly = true;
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
            // btnPrint
            // 
            resources.ApplyResources(this.btnPrint, "btnPrint");
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.UseVisualStyleBackColor = true;
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // printDialog1
            // 
            this.printDialog1.Document = this.printDocument1;
            this.printDialog1.UseEXDialog = true;
            // 
            // btnPreview
            // 
            resources.ApplyResources(this.btnPreview, "btnPreview");
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.UseVisualStyleBackColor = true;
            this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
            // 
            // propertyGrid1
            // 
            resources.ApplyResources(this.propertyGrid1, "propertyGrid1");
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.propertyGrid1.ToolbarVisible = false;
            // 
            // panelDetails
            // 
            this.panelDetails.Controls.Add(this.panelInfo);
            this.panelDetails.Controls.Add(this.panelButtons);
            resources.ApplyResources(this.panelDetails, "panelDetails");
            this.panelDetails.Name = "panelDetails";
            // 
            // panelInfo
            // 
            this.panelInfo.Controls.Add(this.propertyGrid1);
            this.panelInfo.Controls.Add(this.txtDetails);
            this.panelInfo.Controls.Add(this.label7);
            resources.ApplyResources(this.panelInfo, "panelInfo");
            this.panelInfo.Name = "panelInfo";
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.btnExport);
            this.panelButtons.Controls.Add(this.btnHelp);
            this.panelButtons.Controls.Add(this.btnObject);
            this.panelButtons.Controls.Add(this.btnPreview);
            this.panelButtons.Controls.Add(this.btnWiki);
            resources.ApplyResources(this.panelButtons, "panelButtons");
            this.panelButtons.Name = "panelButtons";
            // 
            // btnExport
            // 
            resources.ApplyResources(this.btnExport, "btnExport");
            this.btnExport.Name = "btnExport";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // btnObject
            // 
            resources.ApplyResources(this.btnObject, "btnObject");
            this.btnObject.Name = "btnObject";
            this.btnObject.UseVisualStyleBackColor = true;
            this.btnObject.Click += new System.EventHandler(this.btnObject_Click);
            // 
            // btnWiki
            // 
            resources.ApplyResources(this.btnWiki, "btnWiki");
            this.btnWiki.Name = "btnWiki";
            this.btnWiki.UseVisualStyleBackColor = true;
            this.btnWiki.Click += new System.EventHandler(this.btnWiki_Click);
            // 
            // chkOverview
            // 
            resources.ApplyResources(this.chkOverview, "chkOverview");
            this.chkOverview.Name = "chkOverview";
            this.chkOverview.UseVisualStyleBackColor = true;
            this.chkOverview.CheckedChanged += new System.EventHandler(this.chkOverview_CheckedChanged);
            // 
            // picDisclaimer
            // 
            this.picDisclaimer.Image = global::Agilent.InstrDiag.DiagInfoApp.Properties.Resources.Disclaimer_24;
            resources.ApplyResources(this.picDisclaimer, "picDisclaimer");
            this.picDisclaimer.Name = "picDisclaimer";
            this.picDisclaimer.TabStop = false;
            this.toolTip1.SetToolTip(this.picDisclaimer, resources.GetString("picDisclaimer.ToolTip"));
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Window;
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // DiagInfo
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.picDisclaimer);
            this.Controls.Add(this.chkOverview);
            this.Controls.Add(this.panelDetails);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.dgvResults);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblLARevision);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbLARevision);
            this.Controls.Add(this.cmbProductLevel);
            this.Controls.Add(this.cmbDeviceType);
            this.Controls.Add(this.cmbInstrType);
            this.Controls.Add(this.label1);
            this.Name = "DiagInfo";
            ((System.ComponentModel.ISupportInitialize)(this.dgvResults)).EndInit();
            this.panelDetails.ResumeLayout(false);
            this.panelInfo.ResumeLayout(false);
            this.panelInfo.PerformLayout();
            this.panelButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picDisclaimer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbInstrType;
		private System.Windows.Forms.ComboBox cmbDeviceType;
		private System.Windows.Forms.ComboBox cmbProductLevel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label lblLARevision;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.DataGridView dgvResults;
		private System.Windows.Forms.TextBox txtDetails;
		private System.Drawing.Printing.PrintDocument printDocument1;
		private System.Windows.Forms.PrintPreviewDialog printPreviewDialog1;
		private System.Windows.Forms.Button btnPrint;
		private System.Windows.Forms.PrintDialog printDialog1;
		private System.Windows.Forms.Button btnPreview;
		private System.Windows.Forms.PropertyGrid propertyGrid1;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column3;
		private System.Windows.Forms.Panel panelDetails;
		private System.Windows.Forms.CheckBox chkOverview;
		private System.Windows.Forms.ComboBox cmbLARevision;
		private System.Windows.Forms.Panel panelButtons;
		private System.Windows.Forms.Panel panelInfo;
		private System.Windows.Forms.Button btnWiki;
		private System.Windows.Forms.Button btnHelp;
		private System.Windows.Forms.Button btnObject;
		private System.Windows.Forms.Button btnExport;
		private System.Windows.Forms.PictureBox picDisclaimer;
		private System.Windows.Forms.ToolTip toolTip1;
	}
}
