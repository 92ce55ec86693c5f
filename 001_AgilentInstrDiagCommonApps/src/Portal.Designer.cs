namespace Agilent.InstrDiag.CommonApps
{
    partial class Portal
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Portal));
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.browserCtrl = new System.Windows.Forms.WebBrowser();
            this.browserPanel = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.btnOpen = new System.Windows.Forms.Button();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.tbPathSNV = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbLinks = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.picForward = new System.Windows.Forms.PictureBox();
            this.picBack = new System.Windows.Forms.PictureBox();
            this.SNViewerPanel = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.browserPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picForward)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBack)).BeginInit();
            this.SNViewerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // browserCtrl
            // 
            resources.ApplyResources(this.browserCtrl, "browserCtrl");
            this.browserCtrl.Name = "browserCtrl";
            this.browserCtrl.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.browserCtrl_Navigated);
            // 
            // browserPanel
            // 
            resources.ApplyResources(this.browserPanel, "browserPanel");
            this.browserPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.browserPanel.Controls.Add(this.browserCtrl);
            this.browserPanel.Name = "browserPanel";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // btnOpen
            // 
            resources.ApplyResources(this.btnOpen, "btnOpen");
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.UseVisualStyleBackColor = true;
            this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
            // 
            // btnBrowse
            // 
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // tbPathSNV
            // 
            resources.ApplyResources(this.tbPathSNV, "tbPathSNV");
            this.tbPathSNV.Name = "tbPathSNV";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cmbLinks
            // 
            resources.ApplyResources(this.cmbLinks, "cmbLinks");
            this.cmbLinks.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLinks.FormattingEnabled = true;
            this.cmbLinks.Name = "cmbLinks";
            this.cmbLinks.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // picForward
            // 
            this.picForward.Image = Properties.Resources.right_grey;
            resources.ApplyResources(this.picForward, "picForward");
            this.picForward.Name = "picForward";
            this.picForward.TabStop = false;
            this.picForward.Click += new System.EventHandler(this.picForward_Click);
            // 
            // picBack
            // 
            this.picBack.Image = Properties.Resources.left_grey;
            resources.ApplyResources(this.picBack, "picBack");
            this.picBack.Name = "picBack";
            this.picBack.TabStop = false;
            this.picBack.Click += new System.EventHandler(this.picBack_Click);
            // 
            // SNViewerPanel
            // 
            resources.ApplyResources(this.SNViewerPanel, "SNViewerPanel");
            this.SNViewerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SNViewerPanel.Controls.Add(this.label1);
            this.SNViewerPanel.Controls.Add(this.label4);
            this.SNViewerPanel.Controls.Add(this.tbPathSNV);
            this.SNViewerPanel.Controls.Add(this.btnBrowse);
            this.SNViewerPanel.Controls.Add(this.btnOpen);
            this.SNViewerPanel.Name = "SNViewerPanel";
            // 
            // Portal
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.SNViewerPanel);
            this.Controls.Add(this.picForward);
            this.Controls.Add(this.picBack);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.cmbLinks);
            this.Controls.Add(this.browserPanel);
            this.Name = "Portal";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.browserPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picForward)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picBack)).EndInit();
            this.SNViewerPanel.ResumeLayout(false);
            this.SNViewerPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.WebBrowser browserCtrl;
        private System.Windows.Forms.Panel browserPanel;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnOpen;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox tbPathSNV;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbLinks;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.PictureBox picBack;
        private System.Windows.Forms.PictureBox picForward;
        private System.Windows.Forms.FlowLayoutPanel SNViewerPanel;
    }
}
