/*
 * A fixed-size modal dialog that collects a start value and a range, with OK and Cancel set as the
 * accept and cancel buttons, and lets the user tick further curves to scale as well. The caller
 * fills the checked list with AddFurtherCurvesToSelectBox and reads the choice back with
 * GetSelectedFurtherCurves. Ticking the checkbox reveals the list and grows the form, using
 * heights recorded in the constructor.
 */
using System;
using System.Windows.Forms;
using ZedGraph;
using System.Collections.Generic;

namespace Agilent.JALTERIX.GUI.ZedGraphWrapper
{
   public class ScaleRangeAdjust : Form
   {
      #region dialogs manager

      private System.ComponentModel.IContainer components = null;

      #endregion

      #region dialog controls
      private System.Windows.Forms.Button button1;
      private System.Windows.Forms.Button button2;
      private System.Windows.Forms.GroupBox groupBox1;
      public ComboBox CbxStartVal;
      private System.Windows.Forms.Label label2;
      private System.Windows.Forms.Label label1;
      public TextBox EDBRange;

      private readonly int mHightListBox = 0;
      private readonly int mHightForm = 0;
      private List<CurveItem> mFurtherCurveList = new List<CurveItem>();
      private CheckBox checkBoxScaleFurtherSignals;
      private CheckedListBox checkedListBoxFurtherSignals;
      #endregion

      public ScaleRangeAdjust()
      {
         InitializeComponent();
         // Captured after InitializeComponent so they hold the designer heights, the baseline the
         // resize handler grows from and restores to.
         mHightListBox = checkedListBoxFurtherSignals.Height;
         mHightForm = Height;
      }

      private void checkBoxScaleMultiSignals_CheckedChanged(object sender, EventArgs e)
      {
         checkedListBoxFurtherSignals.Enabled = checkBoxScaleFurtherSignals.Checked;
         int num = checkedListBoxFurtherSignals.Items.Count;
         // Caps growth at ten rows; e.g. 25 curves with a 15-pixel base height give a 150-pixel
         // list and a form 150 pixels taller.
         if (10 < num)
            num = 10;

         if (checkBoxScaleFurtherSignals.Checked)
         {
            checkedListBoxFurtherSignals.Show();
            checkedListBoxFurtherSignals.Height = mHightListBox * num;
            Height = mHightForm + checkedListBoxFurtherSignals.Height;
         }
         else
         {
            checkedListBoxFurtherSignals.Hide();
            checkedListBoxFurtherSignals.Height = mHightListBox;
            Height = mHightForm;
         }
      }

      public void AddFurtherCurvesToSelectBox(List<CurveItem> curveList)
      {
         checkedListBoxFurtherSignals.Items.Clear();
         // Kept by reference; row i of the list box maps to curveList[i], which
         // GetSelectedFurtherCurves relies on.
         mFurtherCurveList = curveList;
         foreach(CurveItem curItem in mFurtherCurveList)
         {
            checkedListBoxFurtherSignals.Items.Add(curItem.Label.Text);
         }   
         // The checkbox is shown only when at least one curve exists; nothing here hides it again.
         if(0<mFurtherCurveList.Count)
            checkBoxScaleFurtherSignals.Show();
      }

      public List<CurveItem> GetSelectedFurtherCurves()
      {
         List<CurveItem> selectedList = new List<CurveItem>();
         // Ticked rows are ignored while the checkbox is unchecked, so the result is then empty.
         if( checkBoxScaleFurtherSignals.Checked )
         {
            for( int i=0; checkedListBoxFurtherSignals.Items.Count>i; i++)
            {
               if( checkedListBoxFurtherSignals.GetItemChecked(i) )
               {
                  selectedList.Add(mFurtherCurveList[i]);
               }   
            }
         }
         return selectedList;
      }

      #region dialog entries
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScaleRangeAdjust));
         this.button1 = new System.Windows.Forms.Button();
         this.button2 = new System.Windows.Forms.Button();
         this.groupBox1 = new System.Windows.Forms.GroupBox();
         this.CbxStartVal = new System.Windows.Forms.ComboBox();
         this.label2 = new System.Windows.Forms.Label();
         this.label1 = new System.Windows.Forms.Label();
         this.EDBRange = new System.Windows.Forms.TextBox();
         this.checkBoxScaleFurtherSignals = new System.Windows.Forms.CheckBox();
         this.checkedListBoxFurtherSignals = new System.Windows.Forms.CheckedListBox();
         this.groupBox1.SuspendLayout();
         this.SuspendLayout();
         // 
         // button1
         // 
         resources.ApplyResources(this.button1, "button1");
         this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.button1.Name = "button1";
         this.button1.UseVisualStyleBackColor = true;
         // 
         // button2
         // 
         resources.ApplyResources(this.button2, "button2");
         this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.button2.Name = "button2";
         this.button2.UseVisualStyleBackColor = true;
         // 
         // groupBox1
         // 
         resources.ApplyResources(this.groupBox1, "groupBox1");
         this.groupBox1.Controls.Add(this.CbxStartVal);
         this.groupBox1.Controls.Add(this.label2);
         this.groupBox1.Controls.Add(this.label1);
         this.groupBox1.Controls.Add(this.EDBRange);
         this.groupBox1.Name = "groupBox1";
         this.groupBox1.TabStop = false;
         // 
         // CbxStartVal
         // 
         resources.ApplyResources(this.CbxStartVal, "CbxStartVal");
         this.CbxStartVal.FormattingEnabled = true;
         this.CbxStartVal.Items.AddRange(new object[] {
            resources.GetString("CbxStartVal.Items")});
         this.CbxStartVal.Name = "CbxStartVal";
         // 
         // label2
         // 
         resources.ApplyResources(this.label2, "label2");
         this.label2.Name = "label2";
         // 
         // label1
         // 
         resources.ApplyResources(this.label1, "label1");
         this.label1.Name = "label1";
         // 
         // EDBRange
         // 
         resources.ApplyResources(this.EDBRange, "EDBRange");
         this.EDBRange.Name = "EDBRange";
         // 
         // checkBoxScaleFurtherSignals
         // 
         resources.ApplyResources(this.checkBoxScaleFurtherSignals, "checkBoxScaleFurtherSignals");
         this.checkBoxScaleFurtherSignals.Name = "checkBoxScaleFurtherSignals";
         this.checkBoxScaleFurtherSignals.UseVisualStyleBackColor = true;
         this.checkBoxScaleFurtherSignals.CheckedChanged += new System.EventHandler(this.checkBoxScaleMultiSignals_CheckedChanged);
         // 
         // checkedListBoxFurtherSignals
         // 
         resources.ApplyResources(this.checkedListBoxFurtherSignals, "checkedListBoxFurtherSignals");
         this.checkedListBoxFurtherSignals.FormattingEnabled = true;
         this.checkedListBoxFurtherSignals.Name = "checkedListBoxFurtherSignals";
         // 
         // ScaleRangeAdjust
         // 
         resources.ApplyResources(this, "$this");
         this.AcceptButton = this.button1;
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this.button2;
         this.Controls.Add(this.checkedListBoxFurtherSignals);
         this.Controls.Add(this.checkBoxScaleFurtherSignals);
         this.Controls.Add(this.groupBox1);
         this.Controls.Add(this.button2);
         this.Controls.Add(this.button1);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "ScaleRangeAdjust";
         this.ShowIcon = false;
         this.ShowInTaskbar = false;
         this.groupBox1.ResumeLayout(false);
         this.groupBox1.PerformLayout();
         this.ResumeLayout(false);
         this.PerformLayout();

      }
      #endregion
   }
}
