/*
 * Paints a header strip with a two-part vertical gradient: the upper half blends from the begin
 * color to the center-begin color and the lower half from the center-end color to the end color,
 * so the two halves meet in a visible step. The four colors are public properties with defaults
 * set in the constructor, and the gradient mode is fixed at vertical. The height is pinned to 20
 * pixels, both at construction and on every resize.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Agilent.InstrDiag.UIControls
{
    /// <summary>
    /// Summary description for HeaderPanel.
    /// </summary>
    public class HeaderPanel : System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Color gradientBeginColor;
        private Color gradientCenterBeginColor;
        private Color gradientCenterEndColor;
        private Color gradientEndColor;
        /// <summary>
        /// No property exposes the mode, so it stays at the vertical value the constructor assigns.
        /// </summary>
        private LinearGradientMode gradientMode;

        //--- Public Properties ---
        public Color GradientBeginColor
        {
            get { return gradientBeginColor; }
            // The setters only store the color and do not invalidate, so a change appears on the
            // next paint.
            set { gradientBeginColor = value; }
        }
        public Color GradientCenterBeginColor
        {
            get { return gradientCenterBeginColor; }
            set { gradientCenterBeginColor = value; }
        }
        public Color GradientCenterEndColor
        {
            get { return gradientCenterEndColor; }
            set { gradientCenterEndColor = value; }

        }
        public Color GradientEndColor
        {
            get { return gradientEndColor; }
            set { gradientEndColor = value; }
        }

       
        //--- construction / disposial ---
        public HeaderPanel()
        {
            InitializeComponent();

            // Runs after InitializeComponent, so it overrides the designer size of 483x29; the
            // Resize handler keeps enforcing this height.
            this.Height = 20;

            this.ForeColor = Color.White;

            gradientBeginColor = Color.FromArgb(113, 119, 140);
            gradientCenterBeginColor = Color.FromArgb(79, 86, 109);
            gradientCenterEndColor = Color.FromArgb(47, 59, 75);
            gradientEndColor = Color.FromArgb(11, 31, 48);
            gradientMode = LinearGradientMode.Vertical;
        }

        //--- Event Handlers ---
        private void label_LocationChanged(object sender, System.EventArgs e)
        {
            // Invalidate(true) also marks child controls for repaint, not just this panel.
            this.Invalidate(true);
        }

        private void label_SizeChanged(object sender, System.EventArgs e)
        {
            this.Invalidate(true);
        }

        private void CustomUcTreeHeaderPanel_Resize(object sender, System.EventArgs e)
        {
            // Wired to Resize in InitializeComponent. Setting Height here can raise Resize again,
            // but the second pass finds 20 already set and changes nothing.
            this.Height = 20;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Rectangle clientRect = this.ClientRectangle;
            // A zero-width or zero-height rectangle makes LinearGradientBrush throw. A height of 1
            // would give an upper half of 0 pixels, so heights below 2 skip painting.
            if (clientRect.Width <= 0 || clientRect.Height < 2)
                return;

            // Integer division: a height of 20 gives an upper band of 10, and a height of 21 gives
            // 10.
            Rectangle gradRect = new Rectangle(clientRect.Location,
                new Size(clientRect.Width, clientRect.Height / 2));

            //--- first draw the gradient in the upper portion ---
            Brush brush = new LinearGradientBrush(gradRect, gradientBeginColor,
                gradientCenterBeginColor, gradientMode);

            // draw the upper portion of group box header
            try
            {
                e.Graphics.FillRectangle(brush, gradRect);
            }
            finally
            {
                // Disposed in finally so the GDI+ brush is released even if FillRectangle throws.
                if (brush != null)
                    brush.Dispose();
            }            

            //--- now draw the gradient in the lower portion ---
            gradRect = new Rectangle(gradRect.X,
                gradRect.Y + gradRect.Height, gradRect.Width,
                clientRect.Height - gradRect.Height);

            // The lower band starts right below the upper one and takes the rest of the height, so
            // for a height of 21 it gets 11 pixels.
            brush = new LinearGradientBrush(gradRect, gradientCenterEndColor,
                gradientEndColor, gradientMode);

            // draw the lower portion of group box header
            try
            {
                e.Graphics.FillRectangle(brush, gradRect);
            }
            finally
            {
                if (brush != null)
                    brush.Dispose();
            }            
        }

        


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only a true flag (an explicit Dispose) releases the designer components.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "HeaderPanel";
            this.Size = new System.Drawing.Size(483, 29);
            this.Resize += new System.EventHandler(this.CustomUcTreeHeaderPanel_Resize);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
