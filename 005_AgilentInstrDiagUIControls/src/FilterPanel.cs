/*
 * A collapsible user control made of a gradient header, a caption label, two clickable labels and
 * a public content panel. Clicking either label, or setting Collapsed, runs Collapse_Click. That
 * method swaps the arrow image and resizes the control between ExpandedHeight and the header's
 * height. It then copies that height to the parent, flips the collapsed flag and raises
 * ChangedState. ExpandedHeight must be set to something other than -1 before the Collapsed setter
 * has any effect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;

namespace Agilent.InstrDiag.UIControls
{   
    public class FilterPanel : System.Windows.Forms.UserControl
    {
        #region Private Members
        //this value shows the state of the filter collapse button
        //true - collapsed, false - expanded
        private bool collapsed = false;

        //the height the filter panel will have when expanded
        private int expandedHeight = -1;

        //this event is raised when the collapse state changes, the delegate is invoked
        private System.EventHandler changedStateHandler;
        private System.ComponentModel.IContainer components = null;
        private Agilent.InstrDiag.UIControls.TransparentLabel label2;
        private Agilent.InstrDiag.UIControls.TransparentLabel btnCollapse;
        /// <summary>
        /// Public so that callers can add their own controls to the body of the panel.
        /// </summary>
        public System.Windows.Forms.Panel pContent;
        private Agilent.InstrDiag.UIControls.TransparentLabel collapseLabel;
        /// <summary>
        /// The height of this header is the height the control shrinks to when it is collapsed.
        /// </summary>
        private HeaderPanel headerPanel1;
        #endregion

        #region Public Members
        public FilterPanel()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties
        public event EventHandler ChangedState
        {
            add
            {
                // Lock-free add: read the current list, build a combined delegate, and store it
                // only if the field still holds the list that was read. If another thread changed
                // the field in between, CompareExchange returns the newer list and the loop
                // retries with it.
                System.EventHandler subscribers = this.changedStateHandler;
                System.EventHandler prevSubscribers;
                do
                {
                    prevSubscribers = subscribers;
                    EventHandler combinedHandlers = (EventHandler)Delegate.Combine(prevSubscribers, value);
                    subscribers = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.changedStateHandler, combinedHandlers, prevSubscribers);
                }
                while (subscribers != prevSubscribers);
            }
            remove
            {
                // Same retry loop as add, but using Delegate.Remove, so removing a handler that
                // was never added leaves the list unchanged.
                System.EventHandler subscribers = this.changedStateHandler;
                System.EventHandler prevSubscribers;
                do
                {
                    prevSubscribers = subscribers;
                    EventHandler combinedHandlers = (EventHandler)Delegate.Remove(prevSubscribers, value);
                    subscribers = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.changedStateHandler, combinedHandlers, prevSubscribers);
                }
                while (subscribers != prevSubscribers);
            }
        }
        public bool Collapsed
        {
            get
            {
                return collapsed;
            }
            set
            {
                // Does nothing in the designer or while ExpandedHeight is still -1. Otherwise it
                // stores the opposite of the wanted state and lets Collapse_Click flip it back.
                // For example, setting true stores false, the click takes the collapse branch, and
                // the flag ends as true. ChangedState fires even when the value equals the current
                // state.
                if (!DesignMode && (expandedHeight != -1))
                {
                    collapsed = !value;
                    this.Collapse_Click(this, new EventArgs());
                }
            }
        }

        public int ExpandedHeight
        {
            get
            {
                return expandedHeight;
            }
            set
            {
                expandedHeight = value;
            }
        }
        [System.ComponentModel.Browsable(true)]
        public string Caption
        {
            get { return label2.LblText; }
            set { label2.LblText = value; }
        }

        #endregion
        #region Events
        private void Collapse_Click(object sender, System.EventArgs e)
        {
            // The flag still holds the state from before the click, so true here means the panel
            // is being expanded to expandedHeight.
            if (collapsed == true)
            {
                this.collapseLabel.BackgroundImage = InstrDiag.UIControls.Properties.Resources.Navigation_Expanded;
                this.btnCollapse.BackgroundImage = InstrDiag.UIControls.Properties.Resources.Filter1;

                this.Height = expandedHeight;

            }
            else
            {

                this.collapseLabel.BackgroundImage = InstrDiag.UIControls.Properties.Resources.Navigation_Collapsed;
                this.btnCollapse.BackgroundImage = InstrDiag.UIControls.Properties.Resources.Filter1;
                this.Height = headerPanel1.Height;
            }

            // The parent is resized to the same height, so a container that holds only this panel
            // follows it.
            if (this.Parent != null)
            {
                this.Parent.Height = this.Height;
            }

            // The flag is flipped before ChangedState is raised, so handlers that read Collapsed
            // see the new state.
            collapsed = !collapsed;
            if (changedStateHandler != null)
            {
                changedStateHandler(this, new System.EventArgs());
            }


        }
        #endregion

        #region Form Generated Code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the components container is freed here; the child controls are disposed by the
            // base Control.Dispose.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterPanel));
            this.pContent = new System.Windows.Forms.Panel();
            this.collapseLabel = new Agilent.InstrDiag.UIControls.TransparentLabel();
            this.btnCollapse = new Agilent.InstrDiag.UIControls.TransparentLabel();
            this.label2 = new Agilent.InstrDiag.UIControls.TransparentLabel();
            this.headerPanel1 = new Agilent.InstrDiag.UIControls.HeaderPanel();
            this.SuspendLayout();
            // 
            // pContent
            // 
            this.pContent.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pContent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.pContent, "pContent");
            this.pContent.Name = "pContent";
            // 
            // collapseLabel
            // 
            resources.ApplyResources(this.collapseLabel, "collapseLabel");
            this.collapseLabel.AutoEllipsis = false;
            this.collapseLabel.BackgroundImage = global::Agilent.InstrDiag.UIControls.Properties.Resources.Navigation_Expanded;
            this.collapseLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.collapseLabel.ForeColor = System.Drawing.Color.White;
            this.collapseLabel.Name = "collapseLabel";
            this.collapseLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.collapseLabel.Click += new System.EventHandler(this.Collapse_Click);
            // 
            // btnCollapse
            // 
            this.btnCollapse.AutoEllipsis = false;
            this.btnCollapse.BackgroundImage = global::Agilent.InstrDiag.UIControls.Properties.Resources.Filter1;
            this.btnCollapse.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.btnCollapse, "btnCollapse");
            this.btnCollapse.ForeColor = System.Drawing.Color.White;
            this.btnCollapse.Name = "btnCollapse";
            this.btnCollapse.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCollapse.Click += new System.EventHandler(this.Collapse_Click);
            // 
            // label2
            // 
            this.label2.AutoEllipsis = false;
            resources.ApplyResources(this.label2, "label2");
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Name = "label2";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            // 
            // headerPanel1
            // 
            resources.ApplyResources(this.headerPanel1, "headerPanel1");
            this.headerPanel1.ForeColor = System.Drawing.Color.White;
            this.headerPanel1.GradientBeginColor = System.Drawing.Color.FromArgb(((int)(((byte)(113)))), ((int)(((byte)(119)))), ((int)(((byte)(140)))));
            this.headerPanel1.GradientCenterBeginColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(86)))), ((int)(((byte)(109)))));
            this.headerPanel1.GradientCenterEndColor = System.Drawing.Color.FromArgb(((int)(((byte)(47)))), ((int)(((byte)(59)))), ((int)(((byte)(75)))));
            this.headerPanel1.GradientEndColor = System.Drawing.Color.FromArgb(((int)(((byte)(11)))), ((int)(((byte)(31)))), ((int)(((byte)(48)))));
            this.headerPanel1.Name = "headerPanel1";
            // 
            // FilterPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.DimGray;
            this.Controls.Add(this.collapseLabel);
            this.Controls.Add(this.btnCollapse);
            this.Controls.Add(this.pContent);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.headerPanel1);
            this.Name = "FilterPanel";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion
    }

}
