/*
 * Draws a label's text, and optionally a stretched background image, over whatever lies behind the
 * control instead of filling its background. The window gets a transparent extended style,
 * background painting is suppressed, and after each paint message WndProc calls DrawText, which
 * draws through a Graphics from CreateGraphics. Setters that change the look store the value and
 * recreate the window handle so the next paint uses it. DrawText places the text by TextAlign and
 * RightToLeft, and shortens it through AbbreviateIfRequired when AutoEllipsis is set.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Agilent.InstrDiag.UIControls
{
    /// <summary>
    ///  Control to show Text with transparent back ground.
    /// </summary>
    public class TransparentLabel : UserControl
    {
        /// <summary>
        /// Starts as null, so with no background image DrawText draws nothing until LblText is set.
        /// </summary>
        private string labelText;
        private ContentAlignment textAlign = ContentAlignment.TopLeft;
        private bool autoEllipsis;

        public TransparentLabel()
        {
            // Text is drawn straight onto the window after the base paint, not through the
            // buffered Paint path.
            DoubleBuffered = false;

            autoEllipsis = false;
            // Resizing or swapping the image rebuilds the window so the text and image are redrawn
            // at the new size.
            this.Resize += delegate
            {
                this.RecreateHandle();
            };

            this.BackgroundImageChanged += delegate
            {
                this.RecreateHandle();
            };
           

        }


        /// <summary>
        /// Localizable lets the designer store a separate value per culture.
        /// </summary>
        [System.ComponentModel.Localizable(true)]
        [System.ComponentModel.Browsable(true)]
        public string LblText
        {
            get
            {
                return labelText;
            }
            set
            {
                labelText = value;
                this.RecreateHandle();
            }
        }

        public bool AutoEllipsis
        {
            get
            {
                return autoEllipsis;
            }
            // Unlike the other setters this does not recreate the handle, so the change shows only
            // on the next repaint.
            set
            {
                autoEllipsis = value;

            }
        }

        
        public override System.Drawing.Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                this.RecreateHandle();
            }
        }

        public ContentAlignment TextAlign
        {
            get
            {
                return textAlign;
            }
            set
            {
                textAlign = value;
                this.RecreateHandle();
            }
        }

        public override RightToLeft RightToLeft
        {
            get
            {
                return base.RightToLeft;
            }
            set
            {
                base.RightToLeft = value;
                this.RecreateHandle();
            }
        }


        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x20; // transparent class

                return cp;
            }
        }



        /// <summary>
        /// 0x000F is the Win32 paint message; the text is drawn after the base handling so it lands
        /// on top of anything the base painted.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == 0x000F)
            {
                DrawText();
            }
        }


        /// <summary>
        /// Left empty so no background is erased, which keeps what is behind the transparent window
        /// visible.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            
        }

    

        private void DrawText()
        {
            // Nothing is drawn only when both the text and the image are missing.
            if (string.IsNullOrEmpty(labelText) && (this.BackgroundImage == null))
            {
                return;
            }

            using (Graphics g = this.CreateGraphics())
            {
                using (SolidBrush brush = new SolidBrush(this.ForeColor))
                {
                    if (BackgroundImage != null)
                    {
                        Bitmap bitMap = BackgroundImage as Bitmap;
                        if (bitMap != null)
                        {
                            // Changes the bitmap in place, turning its magenta pixels transparent
                            // on every paint before it is stretched over the whole client area.
                            bitMap.MakeTransparent(Color.Magenta);
                        }
                        g.DrawImage(this.BackgroundImage, 0, 0, this.Width, this.Height);
                    }
                    string displayTxt ;

                    if (autoEllipsis)
                    {
                        displayTxt = AbbreviateIfRequired(labelText);
                    }
                    else
                    {
                        displayTxt = labelText;
                    }

                    SizeF txtSize = g.MeasureString(displayTxt, this.Font);

                    //Get TopStart

                    float TopStart = 0;

                    // Top alignments keep TopStart at 0. With Height 20 and a measured text height
                    // 14, Middle gives 3 and Bottom gives 6.
                    switch (textAlign)
                    {

                        case System.Drawing.ContentAlignment.MiddleLeft:
                        case System.Drawing.ContentAlignment.MiddleCenter:
                        case System.Drawing.ContentAlignment.MiddleRight:

                            TopStart = ((this.Height - txtSize.Height) / 2);
                            break;

                        case System.Drawing.ContentAlignment.BottomLeft:
                        case System.Drawing.ContentAlignment.BottomCenter:
                        case System.Drawing.ContentAlignment.BottomRight:

                            TopStart = (this.Height - txtSize.Height);

                            break;
                    }

                    //Get StringStart
                    float LeftStart = -1;
                    // Right-to-left mirrors the side: left alignment draws at the right edge
                    // (Width minus text width) and right alignment draws at -1.
                    switch (textAlign)
                    {

                        case System.Drawing.ContentAlignment.TopLeft:
                        case System.Drawing.ContentAlignment.MiddleLeft:
                        case System.Drawing.ContentAlignment.BottomLeft:


                            if(RightToLeft == RightToLeft.Yes)
                            {
                            
                                 LeftStart  = this.Width - txtSize.Width;
                            }
                            else
                            {                 
                                 LeftStart =  -1;
                            }

                            break;

                        case System.Drawing.ContentAlignment.TopCenter:
                        case System.Drawing.ContentAlignment.MiddleCenter:
                        case System.Drawing.ContentAlignment.BottomCenter:

                            // With Width 100 and text width 40, centred text starts at 30.
                            LeftStart = ((this.Width - txtSize.Width) / 2);


                            break;

                        case System.Drawing.ContentAlignment.TopRight:
                        case System.Drawing.ContentAlignment.MiddleRight:
                        case System.Drawing.ContentAlignment.BottomRight:


                            if(RightToLeft == RightToLeft.Yes)
                            {
                                  LeftStart = -1;
                              
                            }
                            else
                            {
                                  LeftStart  = this.Width - txtSize.Width;
                              
                            }

                            break;   
           

                    }

                    g.DrawString(displayTxt, this.Font, brush, LeftStart, TopStart);
                }                
            }
        }

        /// <summary>
        /// Abbrevate the string if entire string cannot be displayed.
        /// </summary>
        /// <param name="text"></param>
        /// <returns>string to be displayed in control.</returns>
        private string AbbreviateIfRequired(string text)
        {
            // Adjust for padding.
            Size szProposed = new Size(this.ClientSize.Width - this.Padding.Horizontal, this.ClientSize.Height);
            // Width is measured on one line against the client width minus horizontal padding.
            int width = TextRenderer.MeasureText(text,this.Font,szProposed,TextFormatFlags.SingleLine).Width;

            // Text of two characters or fewer, or text that already fits, comes back unchanged.
            if (text != null && text.Length > 2 && szProposed.Width < width)
            {
                // Two characters are dropped first, and one more goes before the first measurement
                // with the ellipsis. For "ABCDEFG" the first candidate is "ABCD...", then "ABC..."
                // and so on until it fits.
                string shortenedText = text.Remove(text.Length - 2);
                while (szProposed.Width < width)
                {
                    shortenedText = shortenedText.Remove(shortenedText.Length - 1);
                    width = TextRenderer.MeasureText(shortenedText + "...", this.Font, szProposed, TextFormatFlags.SingleLine).Width;
                    // Stops once nothing is left, so text that never fits becomes just "...".
                    if (shortenedText.Length == 0)
                    {
                        break;
                    }
                }
                
                text = shortenedText + "...";
            }

            return text;
        }
    }
}
