namespace LARelayService
{
    partial class AddRelayDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddRelayDialog));
            this.btnConnect = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtRelayAddress = new System.Windows.Forms.TextBox();
            this.picPCRelay = new System.Windows.Forms.PictureBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.picLinkToRelay = new System.Windows.Forms.PictureBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.txtInfo = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.picPCRelay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLinkToRelay)).BeginInit();
            this.SuspendLayout();
            // 
            // btnConnect
            // 
            resources.ApplyResources(this.btnConnect, "btnConnect");
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // txtRelayAddress
            // 
            resources.ApplyResources(this.txtRelayAddress, "txtRelayAddress");
            this.txtRelayAddress.Name = "txtRelayAddress";
            this.txtRelayAddress.TextChanged += new System.EventHandler(this.txtRelayAddress_TextChanged);
            // 
            // picPCRelay
            // 
            resources.ApplyResources(this.picPCRelay, "picPCRelay");
            this.picPCRelay.Image = global::LARelayService.Properties.Resources.PC_48x48;
            this.picPCRelay.Name = "picPCRelay";
            this.picPCRelay.TabStop = false;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // picLinkToRelay
            // 
            resources.ApplyResources(this.picLinkToRelay, "picLinkToRelay");
            this.picLinkToRelay.BackgroundImage = global::LARelayService.Properties.Resources.Arrow_Green;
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
            // txtInfo
            // 
            resources.ApplyResources(this.txtInfo, "txtInfo");
            this.txtInfo.Name = "txtInfo";
            this.txtInfo.ReadOnly = true;
            // 
            // AddRelayDialog
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.txtInfo);
            this.Controls.Add(this.picLinkToRelay);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtRelayAddress);
            this.Controls.Add(this.picPCRelay);
            this.Controls.Add(this.btnConnect);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "AddRelayDialog";
            ((System.ComponentModel.ISupportInitialize)(this.picPCRelay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLinkToRelay)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtRelayAddress;
        private System.Windows.Forms.PictureBox picPCRelay;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.PictureBox picLinkToRelay;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox txtInfo;
    }
}
