#define DEBUG

using System;
using System.Drawing;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;
using System.ComponentModel;
using Agilent.InstrDiag.UIControls.Properties;
using System.Resources;

namespace Agilent.InstrDiag.UIControls
{
	/// <summary>
	/// --Rewrite of the LC module, which doesn't use a picturebox and measures strings itself.
	/// --Scales its layout with the screen DPI, which is important when zoomed into the screen
	/// Will eventually replace LCModule when all testing is complete
	/// </summary>
	public class LcModule : UserControl
	{
        /*********************************************************
         ********************     Members     ********************
         ********************************************************/

		private ILabDevice dataSource = null;
        /// <summary>
        /// The text for the device type
        /// Set by the SetData function or if it has a datasource
        /// </summary>
        private string deviceTypeText = "";
        /// <summary>
        /// The text for the device serial
        /// Set by the SetData function or if it has a datasource
        /// </summary>
        private string deviceSerialText = "";

        /// <summary>
        /// Is this LCModule in small view?
        /// </summary>
        private bool smallView = false;
        /// <summary>
        /// The color of the 1-pixel border around the LCModule
        /// Only applies if SmallView is true
        /// </summary>
        public Color BorderColor;

        /// <summary>
        /// Bounding box around the section of the LC module that has all the wording
        /// </summary>
        private Rectangle infoSectionBox = new Rectangle();
        /// <summary>
        /// Bounding box around the section of the LC module that has the image
        /// </summary>
        private Rectangle modImageBox = new Rectangle();

        /// <summary>
        /// Bolded font for the Device name and type
        /// </summary>
        private Font fatFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point);
        /// <summary>
        /// Non-bolded regular font for the serial number and firmware version
        /// </summary>
        private Font smallFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point);

        /*********************************************************
         *********************     Methods     ********************
         ********************************************************/
 
        /// <summary>
        /// Standard LC constructor
        /// </summary>
        public LcModule()
        {
            //Set the width and height of the control automatically
            Width = (int)Math.Round(239f * CreateGraphics().DpiX / 96f);
			// Scales the 239x80 design size from 96 DPI to the screen DPI, so at 144 DPI the tile
			// is 359x120; the width is taken from DpiX and the height from DpiY.
			Height = (int)Math.Round(80f * CreateGraphics().DpiY / 96f);

            //Handle graphics drawing myself
            SetStyle(ControlStyles.UserPaint
                           | ControlStyles.ResizeRedraw
                           | ControlStyles.AllPaintingInWmPaint
                           | ControlStyles.DoubleBuffer
                           | ControlStyles.OptimizedDoubleBuffer, true);

            //Always fit the boxes to the height of the control
            modImageBox.Height = Height;
            // These box heights are only starting values; OnPaint sets them to Height again on
            // every paint, so later height changes still reach both boxes.
            infoSectionBox.Height = Height;
            // Lays out the image box and the info section for the standard view.
            SmallView = smallView;
		}

        /// <summary>
        /// Unused, for SP to be able to distinguish between LC modules
        /// </summary>
		public string DevUniqueID
		{
			get { return ""; }
		}
 
        /// <summary>
        /// Only thing that needs to be set publically. It is an ILabDevice, can be any kind of module
        /// ILabDevice must be settable in all development environments for this control to work (it is only known by the sample)
        /// </summary>
        public ILabDevice DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                if (value != null)
                {
                    // SetDataSource unsubscribes from the previous source before subscribing to
                    // the new one, so a source is never subscribed twice.
                    SetDataSource(value);
				}
                else
                {
                    if (dataSource != null)
                    {
                        // Unsubscribing before the field is cleared keeps the old source from
                        // holding this control alive through its event and from repainting it
                        // later.
                        dataSource.PropertyChanged -= new PropertyChangedEventHandler(dataSource_PropertyChanged);
                    }
                    dataSource = null;
                }
            }
        }

        /// <summary>
        /// Changes the size of other things (the image size) if the user has chosen to have a small view
        /// </summary>
        public bool SmallView
		{
			get { return smallView; }
			set
			{
				// The field is stored before the layout changes below, so the repaint that follows
				// a Height change already sees the new mode.
				smallView = value;

                //Reposition the elements in the container if the view is switched to small mode
				if (smallView)
				{
					Height = scaleToDPI(50);
                    // The image box width is also where the info section starts, so these two
                    // values have to change together; 58 px small, 100 px standard, at 96 DPI.
                    modImageBox.Width = scaleToDPI(58);

                    infoSectionBox.Location = new Point(scaleToDPI(58), 0);
				}
				else
				{
					Height = scaleToDPI(80);
                    modImageBox.Width = scaleToDPI(100);
                    
                    infoSectionBox.Location = new Point(scaleToDPI(100), 0);
				}
			}
		}
		/// <summary>
        /// Sets the data based on strings
        /// Used by service platform
        /// Doesn't need an LC Object
		/// </summary>
		/// <param name="devType"></param>
		/// <param name="devSerial"></param>
		public void SetData(string devType, string devSerial)
        {
            deviceTypeText = devType;
            deviceSerialText = devSerial;
            Invalidate();
		}
        /// <summary>
        /// Sets the datasource and sends the module to the method that sets its text
        /// This also gets called on refresh and adds a handle to the event
        /// </summary>
        /// <param name="source"></param>
        private void SetDataSource(ILabDevice source)
        {
            if (dataSource != null)
            {
                dataSource.PropertyChanged -= new PropertyChangedEventHandler(dataSource_PropertyChanged);
            }

            dataSource = source;
            dataSource.PropertyChanged += new PropertyChangedEventHandler(dataSource_PropertyChanged);
            // Called directly so the type and serial text are filled in at once instead of waiting
            // for the first PropertyChanged event; the handler ignores the event args, so null is
            // accepted.
            dataSource_PropertyChanged(source, null);
        }
        /// <summary>
        /// When a module refreshes, this sets the device type and serial text strings
        /// and repaints the control, which also redraws the image
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void dataSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The sender must be an ILabDevice, so this handler only works when the source itself
			// raises the event.
			ILabDevice mod = (ILabDevice)sender;

			deviceTypeText = mod.Type;
            deviceSerialText = mod.Serial;
                        
			Invalidate();
        }
        protected override void Dispose(bool disposing)
        {
            if (dataSource != null)
            {
                // Detaching here stops a source that lives longer than this control from calling
                // Invalidate on a disposed control.
                dataSource.PropertyChanged -= new PropertyChangedEventHandler(dataSource_PropertyChanged);
            }
            base.Dispose(disposing);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }

        /*********************************************************
         ********************     Drawing     ********************
         ********************************************************/

        /// <summary>
        /// Draws the picture of the given module
        /// Called from the paint override
        /// </summary>
        /// <param name="e"></param>
        private void DrawImage(PaintEventArgs e)
        {
            //Calculate the size needed
            double imageScale = smallView ? 0.45 : 0.75;
            // The image size follows the device image's own pixel size: at 96 DPI a 200x100 image
            // is drawn at 90x45 in small view and 150x75 in standard view.
            imageScale *= e.Graphics.DpiX / 96.0;
            // DeviceImage is used without a null check, so the caller must only reach this method
            // when dataSource is set; OnPaint does check that.
            Image modImage = dataSource.DeviceImage;
            int width = (int)(modImage.Width * imageScale);
            int height = (int)(modImage.Height * imageScale);

            // The previous interpolation mode is saved because the Graphics object belongs to the
            // paint event, and the last line restores it.
            System.Drawing.Drawing2D.InterpolationMode oldInterp = e.Graphics.InterpolationMode;

            if (smallView)
            {
                // Small view shrinks the image, so bicubic filtering keeps the detail; standard
                // view uses the cheaper Low mode.
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            }
            else
            {
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;
            }

            //Calculate the new location
            Point newPoint = new Point((int)(((float)modImageBox.Width - (float)width) / 2f),
                                       (int)(((float)modImageBox.Height - (float)height) / 2f));

            if (smallView)
            {
                //This offset keeps it in the center a little better because of the border
                newPoint.Offset(1, 0);
            }

            // The image is centred in modImageBox and may spill past it if the scaled image is
            // larger than the box.
            e.Graphics.DrawImage(modImage, new Rectangle(newPoint, new Size(width, height)));

            e.Graphics.InterpolationMode = oldInterp;
        }

        /******************** String Measuring Methods ********************/
        /// <summary>
        /// Measures the string given and gives its width
        /// Used for right aligning strings in the LC module
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <returns></returns>
        public static int MeasureDisplayStringWidth(Graphics graphics, string text, Font font)
        {
            // Returning 0 for empty text keeps the right-aligned x at Right minus the padding, and
            // avoids measuring an empty character range.
            if (text == null || text.Length == 0) return 0;

            StringFormat format = new StringFormat();
            // The 1000x1000 layout box must be larger than any text shown, or the measured bounds
            // are cut off and right alignment drifts.
            RectangleF rect = new RectangleF(0, 0, 1000, 1000);
            CharacterRange[] ranges = {new CharacterRange(0, text.Length)};
            Region[] regions = new Region[1];

            format.SetMeasurableCharacterRanges(ranges);

            regions = graphics.MeasureCharacterRanges(text, font, rect, format);
            rect = regions[0].GetBounds(graphics);

            // Uses the right edge instead of the width so that leading space is included, plus one
            // pixel; a Right of 41.3 becomes 42.
            return (int)(rect.Right + 1.0f);
		}

        /*********************************************************
         *****************     Sizing Helpers     ******************
         ********************************************************/

        /// <summary>
        /// This is used for making the control behave properly at new DPIs
        /// It takes a value and scales it according the the current DPI
        /// This is to allow hard coding and resizing behavior when the "designer" knows they should
        /// Most things use exact dimensions, so they use this method
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private int scaleToDPI(double value)
        {
            // DPI scaling uses DpiX for both axes and truncates toward zero, so at 120 DPI a value
            // of 5 becomes 6.
            using (Graphics graphics = CreateGraphics())
            {
                return (int)(value * graphics.DpiX / 96.0);
            }
        }
		
        /*********************************************************
         **************        Custom Drawing       ***************
         ********************************************************/
        /// <summary>
        /// Draws what is known as the "information section"
        /// This consists of the String section and the custom image drawn by the LC module
        /// The background is filled with the control's BackColor
        /// </summary>
        /// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
        {
			Graphics g = e.Graphics;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            //Fill the background with the control's BackColor
			using (SolidBrush backBrush = new SolidBrush(BackColor))
				g.FillRectangle(backBrush, e.ClipRectangle);

            // The info section fills whatever width is left after its start, so it follows resizes
            // and SmallView changes without other bookkeeping.
            infoSectionBox.Width = Width - infoSectionBox.Location.X;
            infoSectionBox.Height = Height;
            
            modImageBox.Height = Height;

            if (dataSource != null)
            {
                DrawImage(e);
            }
			
            //Top left corner
			Point drawPoint = infoSectionBox.Location;
            // Text starts 3 scaled pixels below the top edge.
            drawPoint.Offset(0, scaleToDPI(3));

			/* Names and types of the device */
			int displayWidth = 0;

			// Name is displayed when the module is connected 
			// For example, there would not be a Name for a module only an LCModule
            // Right alignted to 5 pixels from the right side
            if (dataSource != null)
            {
                // The name is right-aligned 5 scaled pixels from the info section's right edge, on
                // the same row as the type.
                displayWidth = MeasureDisplayStringWidth(g, dataSource.Name, fatFont);
                g.DrawString(dataSource.Name, fatFont, Brushes.Black,
                    new Point((infoSectionBox.Right - displayWidth) - scaleToDPI(5), drawPoint.Y));
			}

			// Display Type
            // offsets slightly to the right
            drawPoint.Offset(scaleToDPI(3), 0);
			g.DrawString(deviceTypeText, fatFont, Brushes.Black, drawPoint);

			// The divider sits at a fixed y of 19 scaled pixels, not relative to drawPoint, so
			// changing the top offset will not move it.
			g.DrawLine(Pens.Black, new Point(infoSectionBox.Location.X + scaleToDPI(5), scaleToDPI(19)),
				new Point(infoSectionBox.Right - scaleToDPI(5), scaleToDPI(19)));

			//Module Serial 
			drawPoint.Offset(0, scaleToDPI(18));
			// The serial row sits 18 scaled pixels below the type row.
			g.DrawString(Resources.RowModuleSerialNumber, smallFont, Brushes.Black, drawPoint);

			// Right align the text
			displayWidth = MeasureDisplayStringWidth(g, deviceSerialText, smallFont);
			g.DrawString(deviceSerialText, smallFont, Brushes.Black,
				new Point((infoSectionBox.Right - displayWidth) - scaleToDPI(5), drawPoint.Y));

			// Skip for SmallView
            // Only applies if the device is valid
			if (smallView == false && dataSource != null)
			{
				// FW Version
				drawPoint.Offset(0, scaleToDPI(20));
				// The firmware row is drawn only in standard view; the 50 px small height leaves
				// no room for it.
				g.DrawString(Resources.RowModuleFirmware, smallFont, Brushes.Black, drawPoint);

				// Right align the text
				displayWidth = MeasureDisplayStringWidth(g, dataSource.FwRevision, smallFont);
				g.DrawString(dataSource.FwRevision, smallFont, Brushes.Black,
					new Point((infoSectionBox.Right - displayWidth) - scaleToDPI(5), drawPoint.Y));
			}
            //End if smallView==false and device != null

            if (smallView)
            {
                // The border is drawn last so it lies on top of the text and the image.
                Pen borderPen = new Pen(BorderColor);
                //Draw the border around the module
                Rectangle borderBound = new Rectangle(0, 0, Width - 1, Height - 1);
                g.DrawRectangle(borderPen, borderBound);
                // The vertical divider between the image and info sections runs at the info
                // section's left edge.
                g.DrawLine(borderPen, infoSectionBox.Location, new Point(infoSectionBox.Location.X + 1, Height));
                borderPen.Dispose();
            }
		}
	}
}
