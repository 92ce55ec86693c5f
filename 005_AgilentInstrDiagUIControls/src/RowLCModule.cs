/*
 * Places an LcModule on the left and a caller-supplied row control on the right, docked in the
 * contentBox panel. DataSource passes straight through to the inner LcModule. OnLayout sizes the
 * module from the screen DPI and its SmallView setting, then gives contentBox the remaining width,
 * while AdjustHeight sets the row height.
 */
#define DEBUG

using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;
using Agilent.InstrDiag.UIControls.Properties;
using System.Resources;

namespace Agilent.InstrDiag.UIControls
{
	/// <summary>
	/// UserControl combining an LCModule and the specific row control's
	/// content.
	/// </summary>
	public class RowLcModule : UserControl
	{
		#region Declarations
		private Control rowControl;
		/// <summary>
		/// Read once in the constructor and used by OnLayout for the module width.
		/// </summary>
		private float dpiX;
		#endregion Declarations

		#region Constructor
		public RowLcModule()
		{
			InitializeComponent();
			dpiX = this.CreateGraphics().DpiX;
		}
		#endregion Constructor

		#region Properties
		/// <summary>
		/// Sample allowed to set.
		/// </summary>
		public ILabDevice DataSource
		{
			get { return lcModule1.DataSource; }
			set { lcModule1.DataSource = value; }
		}    

		public LcModule Module
		{
			get { return lcModule1; }
		}

		public Control RowControl
		{
			get
			{
				return rowControl;
			}

			set
			{
				// The value must not be null, because its Dock and Height are read before it is
				// added to contentBox.
				value.Dock = DockStyle.Fill;
				rowControl = value;
				AdjustHeight();
				contentBox.Controls.Clear();
				contentBox.Controls.Add(rowControl);
				contentBox.Controls[0].Dock = DockStyle.Fill;
			}
		}
		#endregion Properties
		#region Methods
		public void AdjustHeight()
		{
			// The row takes the taller of its two children, e.g. a row control of 120 and a module
			// of 80 give 120.
			this.Height = Math.Max(rowControl.Height, lcModule1.Height);
			contentBox.Height = this.Height;
		}
		#endregion Methods
		#region Windows Designer Code

		private System.Windows.Forms.Panel contentBox;

		private LcModule lcModule1;

		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RowLcModule));
			this.contentBox = new System.Windows.Forms.Panel();
			this.lcModule1 = new LcModule();
			this.SuspendLayout();
			// 
			// contentBox
			// 
			resources.ApplyResources(this.contentBox, "contentBox");
			this.contentBox.Name = "contentBox";
			// 
			// lcModule1
			// 
			this.lcModule1.BackColor = System.Drawing.Color.Transparent;
			this.lcModule1.BorderColor = System.Drawing.Color.LightGray;
			this.lcModule1.DataSource = null;
			resources.ApplyResources(this.lcModule1, "lcModule1");
			this.lcModule1.Name = "lcModule1";
			this.lcModule1.SmallView = false;
			// 
			// RowLCModule
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.lcModule1);
			this.Controls.Add(this.contentBox);
			this.Name = "RowLcModule";
			this.ResumeLayout(false);
		}
		#endregion Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The context menu is closed and disposed here, then cleared, before the components
			// are disposed.
			if (this.ContextMenuStrip != null)
			{
				this.ContextMenuStrip.Close();
				this.ContextMenuStrip.Dispose();
			}

			this.ContextMenuStrip = null;

			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			Debug.WriteLine(this.Location.X);
			contentBox.Height = this.Height;
			int moduleWidth = 0;
			if (lcModule1.SmallView == true)
			{
				// Example at 144 DPI: 240 × 144 / 96 = 360 pixels wide, and 286 becomes 429 in
				// standard view.
				moduleWidth = (int)Math.Round(240f * dpiX / 96f);
				lcModule1.Location = new System.Drawing.Point(0, 0);
				lcModule1.Height = 50;
			}
			else
			{
				moduleWidth = (int)Math.Round(286f * dpiX / 96f);
				// Standard view leaves a 1-pixel gap at the top, so the module is one pixel
				// shorter than the row.
				lcModule1.Location = new System.Drawing.Point(0, 1);
				lcModule1.Height = this.Height - 1;
			}
			lcModule1.Width = moduleWidth;
			contentBox.Location = new System.Drawing.Point(moduleWidth, 0);
			contentBox.Width = this.Width - moduleWidth;
		}
		#endregion Windows Designer Code
	}
}
