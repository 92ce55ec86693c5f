namespace LARelayService
{
    partial class TestConnectionDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TestConnectionDialog));
            this.label1 = new System.Windows.Forms.Label();
            this.txtConnectionAddress = new System.Windows.Forms.TextBox();
            this.picPCRelay = new System.Windows.Forms.PictureBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.picLinkToRelay = new System.Windows.Forms.PictureBox();
            this.txtInfo = new System.Windows.Forms.TextBox();
            this.btnCopy = new System.Windows.Forms.Button();
            this.btnTestConnect = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picPCRelay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLinkToRelay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // txtConnectionAddress
            // 
            resources.ApplyResources(this.txtConnectionAddress, "txtConnectionAddress");
            this.txtConnectionAddress.Name = "txtConnectionAddress";
            this.txtConnectionAddress.ReadOnly = true;
            // 
            // picPCRelay
            // 
            resources.ApplyResources(this.picPCRelay, "picPCRelay");
            this.picPCRelay.BackColor = System.Drawing.Color.Transparent;
            this.picPCRelay.Image = global::LARelayService.Properties.Resources.LC_48x48;
            this.picPCRelay.Name = "picPCRelay";
            this.picPCRelay.TabStop = false;
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // picLinkToRelay
            // 
            this.picLinkToRelay.BackgroundImage = global::LARelayService.Properties.Resources.Arrow_Blue;
            resources.ApplyResources(this.picLinkToRelay, "picLinkToRelay");
            this.picLinkToRelay.Name = "picLinkToRelay";
            this.picLinkToRelay.TabStop = false;
            // 
            // txtInfo
            // 
            resources.ApplyResources(this.txtInfo, "txtInfo");
            this.txtInfo.Name = "txtInfo";
            this.txtInfo.ReadOnly = true;
            // 
            // btnCopy
            // 
            resources.ApplyResources(this.btnCopy, "btnCopy");
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // btnTestConnect
            // 
            resources.ApplyResources(this.btnTestConnect, "btnTestConnect");
            this.btnTestConnect.Name = "btnTestConnect";
            this.btnTestConnect.UseVisualStyleBackColor = true;
            this.btnTestConnect.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = global::LARelayService.Properties.Resources.PC_48x48;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // TestConnectionDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnTestConnect);
            this.Controls.Add(this.btnCopy);
            this.Controls.Add(this.txtInfo);
            this.Controls.Add(this.picLinkToRelay);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtConnectionAddress);
            this.Controls.Add(this.picPCRelay);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "TestConnectionDialog";
            ((System.ComponentModel.ISupportInitialize)(this.picPCRelay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLinkToRelay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtConnectionAddress;
        private System.Windows.Forms.PictureBox picPCRelay;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.PictureBox picLinkToRelay;
        private System.Windows.Forms.TextBox txtInfo;
        private System.Windows.Forms.Button btnCopy;
        private System.Windows.Forms.Button btnTestConnect;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox pictureBox1;
    }
}
