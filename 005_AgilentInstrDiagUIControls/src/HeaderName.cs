using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Agilent.InstrDiag.Common;

namespace Agilent.InstrDiag.UIControls
{
    /// <summary>
    /// Header that shows the name and the type image of a lab system or instrument.
    /// The label color is chosen from the "BackColor" of the parent.
    /// </summary>
    public class HeaderName : HeaderBase
    {
        #region Members

        /// <summary>
        /// Holds every binding this header creates; they are cleared in Dispose.
        /// </summary>
        private DataBinder dataBinder = new DataBinder();
        private System.ComponentModel.INotifyPropertyChanged dataSource;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="HeaderName"/> class.
        /// </summary>
        public HeaderName()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        /// <value>The data source.</value>
        public System.ComponentModel.INotifyPropertyChanged DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                // The old source's bindings go first, so a second source can bind the label again.
                dataBinder.ClearBindings();
                // The image is set before binding, so it reflects the new source immediately.
                dataSource = value;
                SetTypeImg();
                // If a source implements both interfaces, the system branch wins. A source of
                // neither type binds nothing and leaves the label and image unchanged.
                ILabSystem sys = dataSource as ILabSystem;
                ILabInstrument instr = dataSource as ILabInstrument;
                if (sys != null)
                {
                    dataBinder.AddBinding(this.lblName, "Text", dataSource, "SysName");
                    // Each instrument's changes are watched so the type image can refresh.
                    foreach (ILabInstrument inst in sys.SysInstruments)
                    {
                        dataBinder.AddBinding(Instr_PropertyChanged, inst);
                    }
                }
                else if (instr != null)
                {
                    dataBinder.AddBinding(lblName, "Text", dataSource, "InstrName");
                    dataBinder.AddBinding(Instr_PropertyChanged, dataSource);
                }
            }
        }

        /// <summary>
        /// Gets or sets the background color for the control.
        /// </summary>
        /// <returns>A <see cref="T:System.Drawing.Color"></see> that represents the background color of the control. The default is the value of the <see cref="P:System.Windows.Forms.Control.DefaultBackColor"></see> property.</returns>
        public override System.Drawing.Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            // The label color is chosen from the parent's back color, not this control's own. It
            // gets black text on the three listed backgrounds and white otherwise. This is
            // evaluated only when BackColor is set and a parent exists.
            set
            {
                base.BackColor = value;
                if (this.Parent != null)
                {
                    Color c = Color.White;
                    if (this.Parent.BackColor == Color.WhiteSmoke ||
                        this.Parent.BackColor == Definitions.COLOR_SYSTEM_BACKGROUND ||
                        this.Parent.BackColor == Definitions.COLOR_INSTRUMENT_BACKGROUND)
                    {
                        c = Color.Black;
                    }
                    this.lblName.ForeColor = c;
                }
            }
        } 
        #region Form Generated Code

        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.PictureBox pbType;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Bindings are cleared on both the dispose and finalizer paths.
            dataBinder.ClearBindings();
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #region *** Private Methods ***
        /// <summary>
        /// A system with exactly one instrument shows that instrument's image. A system with zero
        /// or several shows the generic system image. An instrument without a Control keeps the
        /// previous image.
        /// </summary>
        private void SetTypeImg()
        {
            ILabInstrument instr = null;
            if (dataSource is ILabSystem)
            {
                ILabSystem sys = dataSource as ILabSystem;
                if (sys.SysInstruments.Count == 1)
                {
                    instr = sys.SysInstruments[0];
                }
                else
                {
                    pbType.Image = Properties.Resources.Generic_System;
                }
            }
            else if (dataSource is ILabInstrument)
            {
                instr = dataSource as ILabInstrument;
            }
            if (instr != null && instr.Control != null)
            {
                pbType.Image = instr.Control.InstrumentImage;
            }
        }


        #endregion

        #region *** Events ***
        /// <summary>
        /// Only InstrTypeStr refreshes the image. Name changes reach the label through the text
        /// binding.
        /// </summary>
        private void Instr_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "InstrTypeStr")
            {
                SetTypeImg();
            }
        }
        #endregion
        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HeaderName));
            this.lblName = new System.Windows.Forms.Label();
            this.pbType = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbType)).BeginInit();
            this.SuspendLayout();
            // 
            // lblName
            // 
            resources.ApplyResources(this.lblName, "lblName");
            this.lblName.Name = "lblName";
            // 
            // pbType
            // 
            resources.ApplyResources(this.pbType, "pbType");
            this.pbType.Name = "pbType";
            this.pbType.TabStop = false;
            // 
            // HeaderName
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.pbType);
            this.Name = "HeaderName";
            ((System.ComponentModel.ISupportInitialize)(this.pbType)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
        #endregion
    }
}
