namespace LARelayService
{
    partial class PrintRelaysDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintRelaysDialog));
            this.picPCRelay = new System.Windows.Forms.PictureBox();
            this.btnPrint = new System.Windows.Forms.Button();
            this.picLinkToRelay = new System.Windows.Forms.PictureBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnPreview = new System.Windows.Forms.Button();
            this.chkSignatureLine = new System.Windows.Forms.CheckBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lbRelays = new System.Windows.Forms.CheckedListBox();
            this.chkPrintConnections = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.picPCRelay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLinkToRelay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // picPCRelay
            // 
            this.picPCRelay.Image = global::LARelayService.Properties.Resources.PC_48x48;
            resources.ApplyResources(this.picPCRelay, "picPCRelay");
            this.picPCRelay.Name = "picPCRelay";
            this.picPCRelay.TabStop = false;
            // 
            // btnPrint
            // 
            resources.ApplyResources(this.btnPrint, "btnPrint");
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.UseVisualStyleBackColor = true;
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // picLinkToRelay
            // 
            this.picLinkToRelay.BackgroundImage = global::LARelayService.Properties.Resources.Arrow_Green;
            resources.ApplyResources(this.picLinkToRelay, "picLinkToRelay");
            this.picLinkToRelay.Name = "picLinkToRelay";
            this.picLinkToRelay.TabStop = false;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnPreview
            // 
            resources.ApplyResources(this.btnPreview, "btnPreview");
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.UseVisualStyleBackColor = true;
            this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
            // 
            // chkSignatureLine
            // 
            resources.ApplyResources(this.chkSignatureLine, "chkSignatureLine");
            this.chkSignatureLine.Name = "chkSignatureLine";
            this.chkSignatureLine.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = global::LARelayService.Properties.Resources.Printer_48x48;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // lbRelays
            // 
            resources.ApplyResources(this.lbRelays, "lbRelays");
            this.lbRelays.CheckOnClick = true;
            this.lbRelays.FormattingEnabled = true;
            this.lbRelays.Name = "lbRelays";
            this.lbRelays.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lbRelays_ItemCheck);
            // 
            // chkPrintConnections
            // 
            resources.ApplyResources(this.chkPrintConnections, "chkPrintConnections");
            this.chkPrintConnections.Name = "chkPrintConnections";
            this.chkPrintConnections.UseVisualStyleBackColor = true;
            // 
            // PrintRelaysDialog
            // 
            this.AcceptButton = this.btnPrint;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.chkPrintConnections);
            this.Controls.Add(this.lbRelays);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.chkSignatureLine);
            this.Controls.Add(this.btnPreview);
            this.Controls.Add(this.picLinkToRelay);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.picPCRelay);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "PrintRelaysDialog";
            this.Load += new System.EventHandler(this.PrintRelaysDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picPCRelay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLinkToRelay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox picPCRelay;
        private System.Windows.Forms.Button btnPrint;
        private System.Windows.Forms.PictureBox picLinkToRelay;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnPreview;
        private System.Windows.Forms.CheckBox chkSignatureLine;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.CheckedListBox lbRelays;
        private System.Windows.Forms.CheckBox chkPrintConnections;
    }
}
