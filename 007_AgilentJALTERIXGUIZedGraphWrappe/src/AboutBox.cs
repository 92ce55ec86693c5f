/*
 * Shows a fixed dialog whose text, layout and sizes come from the form's resources; the read-only
 * text box is skipped by Tab, and the close button ends the dialog with DialogResult.Cancel.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Agilent.JALTERIX.GUI.ZedGraphWrapper
{
    /// <summary>
    /// This is the about box that can/will be used in all JALTERIX programms /GUIs
    /// </summary>
    public class AboutBox : Form
    {
        private System.Windows.Forms.TextBox textBox1;
        /// <summary>
        /// The only way to close the dialog: ControlBox is false, so there is no title-bar close,
        /// and as CancelButton it also answers Escape.
        /// </summary>
        private System.Windows.Forms.Button TheCloser;
        private System.ComponentModel.IContainer components = null;

        public AboutBox()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            // components stays null unless the designer adds container-hosted components, so it is
            // checked first.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(AboutBox));
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.TheCloser = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Control;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.CausesValidation = false;
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.TabStop = false;
            // 
            // TheCloser
            // 
            this.TheCloser.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.TheCloser, "TheCloser");
            this.TheCloser.Name = "TheCloser";
            this.TheCloser.UseVisualStyleBackColor = true;
            // 
            // AboutBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.TheCloser;
            this.ControlBox = false;
            this.Controls.Add(this.TheCloser);
            this.Controls.Add(this.textBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "AboutBox";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
