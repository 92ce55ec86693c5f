using System.Windows.Forms;

namespace Agilent.InstrDiag.UIControls
{
    /// <summary>
    /// This extends User Control to be able to inherently double buffer, and
    /// to be able to have transparent labels overtop of it.
    /// </summary>
    public class HeaderBase : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        public HeaderBase()
        {
            //This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Adds WS_EX_TRANSPARENT to the window's extended style. Windows then paints sibling
        /// windows beneath this one first, so they show through its unpainted areas.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x20;   // Turn on WS_EX_TRANSPARENT 
                return cp;
            } 
        }


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HeaderBase));
            this.SuspendLayout();
            // 
            // HeaderBase
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "HeaderBase";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
