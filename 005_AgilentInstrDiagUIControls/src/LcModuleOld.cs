using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;

namespace Agilent.InstrDiag.UIControls
{
	/// <summary>
	/// LCModule control for InstrDiag. Contains the visual information LC module.
	/// </summary>
	/// <remarks>
	/// Local (Small) View: 239x80 class (target minimum)
	/// STD View: 286x80 (target minimum).
	/// </remarks>
	public class LcModuleOld : UserControl
	{
		#region Declarations
		/// <summary>
		/// Unlike the newer control, this one accepts a data source only once.
		/// </summary>
		private ILabDevice dataSource;
		private DataBinder dataBinder = new DataBinder();

		private bool smallView = false;
		private Color borderColor = Color.LightGray;
		#endregion Declarations

		#region Constructors
		public LcModuleOld()
		{
			InitializeComponent();
		}

		public LcModuleOld(ILabDevice dev)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			SetDataSource(dev);
		}
		#endregion Constructors

		#region Properties
		public string DevUniqueID
		{
			// Builds an ID from the type and serial labels, so it stays empty-sided until they are
			// set.
			get { return lblType.Text + ":" + lblSerial.Text; }
		}

		/// <summary>
		/// The only item set publically. DataSource must implement ILabDevice.
		/// </summary>
		public ILabDevice DataSource
		{
			get { return dataSource; }
			set
			{
				if (dataSource == null)
				{
					// Set only if entered
					if (value != null)
					{
						SetDataSource(value);
					}
				}
				else	// DataSource can be set only once
				{
					// A second non-null assignment throws; null is ignored at any time.
					throw new Exception("LcModule.cs --- DataSource cannot be set twice");
				}
			}
		}

		public bool SmallView
		{
			get { return smallView; }
			set
			{
				smallView = value;

				if (smallView)
				{
					// Each size is scaled separately from its 96 DPI design value, with the height
					// using DpiY and the widths using DpiX.
					Height = (int)Math.Round(50f * this.CreateGraphics().DpiY/96f);
					pbModule.Width = (int)Math.Round(56f * this.CreateGraphics().DpiX / 96f);

					// The panel starts 2 px after the picture box (58 vs 56) and 1 px down,
					// leaving room for the border lines.
					panel1.Location = new Point((int)Math.Round(58f * this.CreateGraphics().DpiX / 96f), 1);
					panel1.Width = (int)Math.Round(183f * this.CreateGraphics().DpiX / 96f);

					// Turn off what is not need for small view
					lblFWV.Visible = false;
					label2.Visible = false;	// Binding label to display the 'FW' text on the form
				}
				else
				{
					Height = (int)Math.Round(80f * this.CreateGraphics().DpiY / 96f);
					pbModule.Width = (int)Math.Round(100f * this.CreateGraphics().DpiX / 96f);

					panel1.Location = new Point((int)Math.Round(102f * this.CreateGraphics().DpiX / 96f), 1);
					panel1.Width = (int)Math.Round(139f * this.CreateGraphics().DpiX / 96f);

					// Turn on for Standard View
					lblFWV.Visible = true;
					label2.Visible = true;	// Binding label turned back on.
				}
				// The picture box must match the new height before the image reload below centres
				// the image in it.
				pbModule.Height = this.Height;

				// Reload the image if already open while SmallView is changed.
				Type_TextChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Sets and gets the color of the border surrounding the SmallView window.
		/// </summary>
		public Color BorderColor
		{
			get { return borderColor; }
			set
			{
				borderColor = value;
				this.Invalidate();
			}
		}
		#endregion Properties

		#region Methods
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);

			if (smallView)
			{
				// Show a border for further distingtion from the parent forms background
				Pen borderPen = new Pen(BorderColor);
				e.Graphics.DrawLine(borderPen, new Point(0, 0), new Point(this.Width, 0));			// Top
				e.Graphics.DrawLine(borderPen, new Point(0, this.Height - 1), new Point(this.Width, this.Height - 1));	// Bottom
				e.Graphics.DrawLine(borderPen, new Point(0, 0), new Point(0, this.Height));			// Left
				e.Graphics.DrawLine(borderPen, new Point(this.Width - 1, 0), new Point(this.Width - 1, this.Height));	// Right

				if (smallView)
				{
					// This divider sits at 57 scaled px, in the gap between the 56 px image and
					// the panel at 58 px.
					e.Graphics.DrawLine(borderPen, 
						new Point((int)Math.Round(e.Graphics.DpiX/96f*57f), 0), new Point((int)Math.Round(e.Graphics.DpiX / 96f * 57f), this.Height));
				}
				else
				{
					e.Graphics.DrawLine(borderPen, 
						new Point((int)Math.Round(e.Graphics.DpiX/96f*101f), 0),
						new Point((int)Math.Round(e.Graphics.DpiX/96f*101f), this.Height));
				}
				borderPen.Dispose();
			}
		}
		
		/// <summary>
		/// Repaints the LCModule BackColor, and changes the color of the labels contained
		/// within the LCModule
		/// </summary>
		public override Color BackColor
		{
			[System.Diagnostics.DebuggerStepThroughAttribute()]
			get { return base.BackColor; }
			set
			{
				base.BackColor = value;

				if (this.Parent != null)	// During init, parent may not be available.
				{
					Color labelColor = Color.White;
					// Labels turn black only on a white or transparent parent and white otherwise;
					// other light parent colours still get white text.
					if (this.Parent.BackColor == Color.White ||
						this.Parent.BackColor == Color.Transparent)
					{
						labelColor = Color.Black;
					}
					label1.ForeColor = labelColor;
					label2.ForeColor = labelColor;
					lblDevName.ForeColor = labelColor;
					lblFWV.ForeColor = labelColor;
					lblSerial.ForeColor = labelColor;
					lblType.ForeColor = labelColor;
					panel2.BackColor = labelColor;
				// The indentation line is not managed because it is
				// unclear where the line should appear when the LCModule in placed on 
				// a dialog warning box pop up for instance.
				}
			}
		}	// End: BackColor

		public void SetData(string devType, string devSerial)
		{
			lblType.Text = devType;
			lblSerial.Text = devSerial;
		}

		protected override void Dispose(bool disposing)
		{
			// Bindings are cleared first so the source stops writing into labels that are being
			// disposed.
			dataBinder.ClearBindings();

			if (dataSource != null)
			{
				dataSource.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(source_PropertyChanged);
			}

			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates a white and a blue brush once the control has loaded and keeps them in the Tag.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			Brush b1 = new System.Drawing.SolidBrush(System.Drawing.Color.White);
			Brush b2 = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(0, 153, 255));

			// Need to save off so that the list can remove at a later time
			this.Tag = new Brush[] { b1, b2 };
		}

		private void SetDataSource(ILabDevice source)
		{
			dataSource = source;
			// Binding Type to lblType fires Type_TextChanged, and that handler loads the image and
			// the device name.
			dataBinder.AddBinding(lblType, "Text", source, "Type");
			dataBinder.AddBinding(lblSerial, "Text", source, "Serial");
			dataBinder.AddBinding(lblFWV, "Text", source, "FwRevision");
			// Subscribing keeps the image up to date when the source reports a new DeviceImage.
			source.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(source_PropertyChanged);
		}

		private System.Drawing.Size ResizeFit(System.Drawing.Size originalSize, System.Drawing.Size maxSize)
		{
			double scaleX = (double)maxSize.Width / (double)originalSize.Width;
			double scaleY = (double)maxSize.Height / (double)originalSize.Height;

			double factor = Math.Min(scaleX, scaleY);

			// Images are only shrunk, never enlarged: a 100x50 image with a 200x200 limit keeps
			// its size.
			if (factor > 1)
				return originalSize;

			return new System.Drawing.Size((int)(originalSize.Width * factor), (int)(originalSize.Height * factor));
		}

		private System.Drawing.Image ResizeImageToFit(System.Drawing.Image image, System.Drawing.Size maxSize)
		{
			System.Drawing.Size newSize = ResizeFit(image.Size, maxSize);

			return new System.Drawing.Bitmap(image, newSize);
		}

		/// <summary>
		/// Scales the device image to 45% of the original size for Local View
		/// or 75% for Standard View, adjusted for the screen DPI.
		/// </summary>
		private void LoadImage()
		{
			pbModule.Height = this.Height;
            double scale = smallView ? 0.45 : 0.75;
            scale *= this.CreateGraphics().DpiX / 96.0;
            Image newImage = dataSource.DeviceImage;
            int width = (int)(newImage.Width * scale);
            int height = (int)(newImage.Height * scale);
            // A new bitmap is made for each call.
            Bitmap newBitmap = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(newBitmap);
            if (smallView)
            {
                //Render as shrunk high quality
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            }
            else
            {
                //Render as bigger, low quality
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;
            }
            g.DrawImage(newImage, new Rectangle(0, 0, width, height));
            pbModule.Image = newBitmap;
        }

		private void source_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only a DeviceImage change reloads the picture; the text labels are updated through
			// the bindings.
			if (e.PropertyName == "DeviceImage")
				LoadImage();
		}

		private void Type_TextChanged(object sender, EventArgs e)
		{
			if (dataSource == null)
			{
				System.Diagnostics.Debug.WriteLine("RowModule dataSource is null !!!!!");
				return;
			}
			LoadImage();
			lblDevName.Text = dataSource.Name;
		}
		#endregion Methods

		#region Component Designer generated code
		private System.Windows.Forms.PictureBox pbModule;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label lblFWV;
		private System.Windows.Forms.Label lblType;
		private System.Windows.Forms.Label lblSerial;
		private System.Windows.Forms.Label lblDevName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LcModuleOld));
			this.pbModule = new System.Windows.Forms.PictureBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.lblFWV = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.lblType = new System.Windows.Forms.Label();
			this.lblSerial = new System.Windows.Forms.Label();
			this.lblDevName = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pbModule)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// pbModule
			// 
			resources.ApplyResources(this.pbModule, "pbModule");
			this.pbModule.BackColor = System.Drawing.Color.Transparent;
			this.pbModule.Image = global::Agilent.InstrDiag.UIControls.Properties.Resources.Generic_System;
			this.pbModule.Name = "pbModule";
			this.pbModule.TabStop = false;
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.BackColor = System.Drawing.Color.Transparent;
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.lblFWV);
			this.panel1.Controls.Add(this.panel2);
			this.panel1.Controls.Add(this.lblType);
			this.panel1.Controls.Add(this.lblSerial);
			this.panel1.Controls.Add(this.lblDevName);
			this.panel1.Name = "panel1";
			// 
			// lblFWV
			// 
			resources.ApplyResources(this.lblFWV, "lblFWV");
			this.lblFWV.Name = "lblFWV";
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.BackColor = System.Drawing.Color.Black;
			this.panel2.Name = "panel2";
			// 
			// lblType
			// 
			resources.ApplyResources(this.lblType, "lblType");
			this.lblType.Name = "lblType";
			this.lblType.TextChanged += new System.EventHandler(this.Type_TextChanged);
			// 
			// lblSerial
			// 
			resources.ApplyResources(this.lblSerial, "lblSerial");
			this.lblSerial.Name = "lblSerial";
			// 
			// lblDevName
			// 
			resources.ApplyResources(this.lblDevName, "lblDevName");
			this.lblDevName.Name = "lblDevName";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// LCModule
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.pbModule);
			this.Name = "LcModule";
			((System.ComponentModel.ISupportInitialize)(this.pbModule)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion Component Designer generated code
	}
}
