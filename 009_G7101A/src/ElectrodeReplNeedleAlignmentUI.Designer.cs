namespace G7101A
{
    partial class ElectrodeReplNeedleAlignmentUI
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
            this.lblInstructions = new System.Windows.Forms.Label();
            this.rdbLifterInlet = new System.Windows.Forms.RadioButton();
            this.rdbLifterOutlet = new System.Windows.Forms.RadioButton();
            this.rdbLifterReplenish = new System.Windows.Forms.RadioButton();
            this.lblAlignmentOperationMode = new System.Windows.Forms.Label();
            this.btnAlignPos = new System.Windows.Forms.Button();
            this.btnCheck = new System.Windows.Forms.Button();
            this.btnDone = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.numVial = new System.Windows.Forms.NumericUpDown();
            this.lblEmptyVial = new System.Windows.Forms.Label();
            this.alignmentChecker = new System.ComponentModel.BackgroundWorker();
            this.lblFrontCover = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numVial)).BeginInit();
            this.SuspendLayout();
            // 
            // lblInstructions
            // 
            this.lblInstructions.AutoSize = true;
            this.lblInstructions.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblInstructions.Location = new System.Drawing.Point(150, 166);
            this.lblInstructions.Name = "lblInstructions";
            this.lblInstructions.Size = new System.Drawing.Size(264, 13);
            this.lblInstructions.TabIndex = 17;
            this.lblInstructions.Text = "Select lifter for electrode or replenish needle alignment:";
            // 
            // rdbLifterInlet
            // 
            this.rdbLifterInlet.AutoSize = true;
            this.rdbLifterInlet.Checked = true;
            this.rdbLifterInlet.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.rdbLifterInlet.Location = new System.Drawing.Point(170, 182);
            this.rdbLifterInlet.Name = "rdbLifterInlet";
            this.rdbLifterInlet.Size = new System.Drawing.Size(45, 17);
            this.rdbLifterInlet.TabIndex = 18;
            this.rdbLifterInlet.TabStop = true;
            this.rdbLifterInlet.Text = "Inlet";
            this.rdbLifterInlet.UseVisualStyleBackColor = true;
            this.rdbLifterInlet.CheckedChanged += new System.EventHandler(this.rdbLifterInlet_CheckedChanged);
            // 
            // rdbLifterOutlet
            // 
            this.rdbLifterOutlet.AutoSize = true;
            this.rdbLifterOutlet.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.rdbLifterOutlet.Location = new System.Drawing.Point(170, 206);
            this.rdbLifterOutlet.Name = "rdbLifterOutlet";
            this.rdbLifterOutlet.Size = new System.Drawing.Size(53, 17);
            this.rdbLifterOutlet.TabIndex = 19;
            this.rdbLifterOutlet.Text = "Outlet";
            this.rdbLifterOutlet.UseVisualStyleBackColor = true;
            this.rdbLifterOutlet.CheckedChanged += new System.EventHandler(this.rdbLifterOutlet_CheckedChanged);
            // 
            // rdbLifterReplenish
            // 
            this.rdbLifterReplenish.AutoSize = true;
            this.rdbLifterReplenish.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.rdbLifterReplenish.Location = new System.Drawing.Point(170, 230);
            this.rdbLifterReplenish.Name = "rdbLifterReplenish";
            this.rdbLifterReplenish.Size = new System.Drawing.Size(72, 17);
            this.rdbLifterReplenish.TabIndex = 20;
            this.rdbLifterReplenish.Text = "Replenish";
            this.rdbLifterReplenish.UseVisualStyleBackColor = true;
            this.rdbLifterReplenish.CheckedChanged += new System.EventHandler(this.rdbLifterReplenish_CheckedChanged);
            // 
            // lblAlignmentOperationMode
            // 
            this.lblAlignmentOperationMode.AutoSize = true;
            this.lblAlignmentOperationMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.lblAlignmentOperationMode.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblAlignmentOperationMode.Location = new System.Drawing.Point(150, 87);
            this.lblAlignmentOperationMode.Name = "lblAlignmentOperationMode";
            this.lblAlignmentOperationMode.Size = new System.Drawing.Size(114, 16);
            this.lblAlignmentOperationMode.TabIndex = 25;
            this.lblAlignmentOperationMode.Text = "Lifter Alignment";
            // 
            // btnAlignPos
            // 
            this.btnAlignPos.Location = new System.Drawing.Point(153, 421);
            this.btnAlignPos.Name = "btnAlignPos";
            this.btnAlignPos.Size = new System.Drawing.Size(146, 33);
            this.btnAlignPos.TabIndex = 26;
            this.btnAlignPos.Text = "Move to alignment position";
            this.btnAlignPos.UseVisualStyleBackColor = true;
            this.btnAlignPos.Click += new System.EventHandler(this.btnAlignPos_Click);
            // 
            // btnCheck
            // 
            this.btnCheck.Location = new System.Drawing.Point(305, 421);
            this.btnCheck.Name = "btnCheck";
            this.btnCheck.Size = new System.Drawing.Size(146, 33);
            this.btnCheck.TabIndex = 27;
            this.btnCheck.Text = "Check lifter alignment";
            this.btnCheck.UseVisualStyleBackColor = true;
            this.btnCheck.Click += new System.EventHandler(this.btnCheck_Click);
            // 
            // btnDone
            // 
            this.btnDone.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.btnDone.Location = new System.Drawing.Point(10, 474);
            this.btnDone.Name = "btnDone";
            this.btnDone.Size = new System.Drawing.Size(115, 33);
            this.btnDone.TabIndex = 28;
            this.btnDone.Text = "Alignment finished";
            this.btnDone.UseVisualStyleBackColor = true;
            this.btnDone.Click += new System.EventHandler(this.btnDone_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnDone);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(604, 0);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(10);
            this.panel1.Size = new System.Drawing.Size(135, 517);
            this.panel1.TabIndex = 29;
            // 
            // numVial
            // 
            this.numVial.Location = new System.Drawing.Point(482, 302);
            this.numVial.Maximum = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.numVial.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numVial.Name = "numVial";
            this.numVial.Size = new System.Drawing.Size(54, 20);
            this.numVial.TabIndex = 23;
            this.numVial.Value = new decimal(new int[] {
            48,
            0,
            0,
            0});
            // 
            // lblEmptyVial
            // 
            this.lblEmptyVial.AutoSize = true;
            this.lblEmptyVial.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblEmptyVial.Location = new System.Drawing.Point(150, 304);
            this.lblEmptyVial.Name = "lblEmptyVial";
            this.lblEmptyVial.Size = new System.Drawing.Size(186, 13);
            this.lblEmptyVial.TabIndex = 22;
            this.lblEmptyVial.Text = "Empty vial to use for alignment in lifter:";
            // 
            // alignmentChecker
            // 
            this.alignmentChecker.WorkerSupportsCancellation = true;
            this.alignmentChecker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.alignmentChecker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this._alignmentChecker_RunWorkerCompleted);
            // 
            // lblFrontCover
            // 
            this.lblFrontCover.AutoSize = true;
            this.lblFrontCover.ForeColor = System.Drawing.Color.Red;
            this.lblFrontCover.Location = new System.Drawing.Point(150, 365);
            this.lblFrontCover.Name = "lblFrontCover";
            this.lblFrontCover.Size = new System.Drawing.Size(220, 13);
            this.lblFrontCover.TabIndex = 31;
            this.lblFrontCover.Text = "Please make sure the front cover is removed!";
            this.lblFrontCover.Visible = false;
            // 
            // ElectrodeReplNeedleAlignmentUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblFrontCover);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnCheck);
            this.Controls.Add(this.btnAlignPos);
            this.Controls.Add(this.lblAlignmentOperationMode);
            this.Controls.Add(this.numVial);
            this.Controls.Add(this.lblEmptyVial);
            this.Controls.Add(this.rdbLifterReplenish);
            this.Controls.Add(this.rdbLifterOutlet);
            this.Controls.Add(this.rdbLifterInlet);
            this.Controls.Add(this.lblInstructions);
            this.Name = "ElectrodeReplNeedleAlignmentUI";
            this.Size = new System.Drawing.Size(739, 517);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numVial)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblInstructions;
        private System.Windows.Forms.RadioButton rdbLifterInlet;
        private System.Windows.Forms.RadioButton rdbLifterOutlet;
        private System.Windows.Forms.RadioButton rdbLifterReplenish;
        private System.Windows.Forms.Label lblAlignmentOperationMode;
        private System.Windows.Forms.Button btnAlignPos;
        private System.Windows.Forms.Button btnCheck;
        private System.Windows.Forms.Button btnDone;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.NumericUpDown numVial;
        private System.Windows.Forms.Label lblEmptyVial;
        private System.ComponentModel.BackgroundWorker alignmentChecker;
        private System.Windows.Forms.Label lblFrontCover;
    }
}
