namespace Agilent.InstrDiag.DataMigration
{
    partial class ImportForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportForm));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnCancelStatus = new System.Windows.Forms.Button();
            this.lblInfo = new System.Windows.Forms.Label();
            this.panelStatus = new System.Windows.Forms.Panel();
            this.panelProceed = new System.Windows.Forms.Panel();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancelProceed = new System.Windows.Forms.Button();
            this.panelStatus.SuspendLayout();
            this.panelProceed.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.AutoEllipsis = true;
            this.label2.Name = "label2";
            // 
            // btnCancelStatus
            // 
            resources.ApplyResources(this.btnCancelStatus, "btnCancelStatus");
            this.btnCancelStatus.Name = "btnCancelStatus";
            this.btnCancelStatus.UseVisualStyleBackColor = true;
            this.btnCancelStatus.Click += new System.EventHandler(this.button1_Click);
            // 
            // lblInfo
            // 
            resources.ApplyResources(this.lblInfo, "lblInfo");
            this.lblInfo.Name = "lblInfo";
            // 
            // panelStatus
            // 
            this.panelStatus.Controls.Add(this.label1);
            this.panelStatus.Controls.Add(this.progressBar1);
            this.panelStatus.Controls.Add(this.btnCancelStatus);
            this.panelStatus.Controls.Add(this.label2);
            resources.ApplyResources(this.panelStatus, "panelStatus");
            this.panelStatus.Name = "panelStatus";
            // 
            // panelProceed
            // 
            this.panelProceed.Controls.Add(this.btnOk);
            this.panelProceed.Controls.Add(this.btnCancelProceed);
            this.panelProceed.Controls.Add(this.lblInfo);
            resources.ApplyResources(this.panelProceed, "panelProceed");
            this.panelProceed.Name = "panelProceed";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancelProceed
            // 
            resources.ApplyResources(this.btnCancelProceed, "btnCancelProceed");
            this.btnCancelProceed.Name = "btnCancelProceed";
            this.btnCancelProceed.UseVisualStyleBackColor = true;
            this.btnCancelProceed.Click += new System.EventHandler(this.btnCancelProceed_Click);
            // 
            // ImportForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelProceed);
            this.Controls.Add(this.panelStatus);
            this.Name = "ImportForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.panelStatus.ResumeLayout(false);
            this.panelStatus.PerformLayout();
            this.panelProceed.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnCancelStatus;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Panel panelStatus;
        private System.Windows.Forms.Panel panelProceed;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancelProceed;
    }
}
