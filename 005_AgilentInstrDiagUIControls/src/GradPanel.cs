/*
 * A panel whose background is painted as a linear gradient from GradCol1 to GradCol2, in the
 * direction set by GradientMode. By default it runs from red to blue, top to bottom. The three
 * properties only store values, and the setters do not invalidate, so a change shows up the next
 * time the background is painted.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

namespace Agilent.InstrDiag.UIControls
{
    public class GradPanel : Panel
    {

        #region Private Members
        private IContainer components = null;
        private Color colorLeft = Color.Red;
        private Color colorRight = Color.Blue;
        /// <summary>
        /// With Vertical, the gradient runs from the top edge to the bottom edge; with Horizontal,
        /// it runs from left to right.
        /// </summary>
        private LinearGradientMode gradientMode = LinearGradientMode.Vertical;

        #endregion
        #region Public Members
        public GradPanel()
        {
            InitializeComponent();
        }

        public GradPanel(IContainer container)
        {
            // Adding the panel to the container first lets the container dispose it along with its
            // other components.
            container.Add(this);
            InitializeComponent();
        }
        #endregion

        #region Properties
        public Color GradCol1
        {
            get
            {
                return colorLeft;
            }
            set
            {
                colorLeft = value;
            }
        }

        public Color GradCol2
        {
            get
            {
                return colorRight;
            }
            set
            {
                colorRight = value;
            }
        }

        public LinearGradientMode GradientMode
        {
            get
            {
                return gradientMode;
            }
            set
            {
                gradientMode = value;
            }
        }
        #endregion

        #region Overrides
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
            // The brush spans the same rectangle that is filled, so the first color sits at its
            // start edge and the second at its end edge. The using block frees the GDI+ brush
            // after each paint.
            using (Brush br = new LinearGradientBrush(e.ClipRectangle, colorLeft, colorRight, gradientMode))
            {
                e.Graphics.FillRectangle(br, e.ClipRectangle);
            }
        }
        #endregion

        #region Form Generated Code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent always creates components, so disposing the panel also disposes
            // that container.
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
            components = new System.ComponentModel.Container();
        }
        #endregion
        #endregion
    }
}
