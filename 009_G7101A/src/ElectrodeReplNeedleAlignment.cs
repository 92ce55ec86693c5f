/*
 * Wraps a custom alignment panel as an automation test. The constructor marks the object as a
 * test, subscribes to automation activation and release, and creates the panel with a reference
 * back to this object. Activation hands the current instrument to the panel, and release clears
 * it. AlignmentFinished can ask the operator to confirm the front cover and then finishes a
 * running test as passed.
 */
using System;
using Agilent.LabDeviceToolkit;
using Agilent.LabDeviceToolkit.IO;
using Agilent.LabDeviceToolkit.Xml;

using System.Windows.Forms;
using Agilent.LabDeviceToolkit.UIControls;
using Agilent.LabDeviceToolkit.Windows.Forms;

namespace G7101A
{
	/// <summary>
	/// Electrode Replenish Alignment
	/// </summary>
	public class ElectrodeReplNeedleAlignment : Agilent.LabDeviceToolkit.LC.LCBase, ICustomUI
{
		private ElectrodeReplNeedleAlignmentUI _UI;
		
		public ElectrodeReplNeedleAlignment()
		{
			IsTest = true;
			Automation.Activated += new EventHandler(Automation_Activated);
			Automation.Released += new EventHandler(Automation_Released);
                            
            _UI = new ElectrodeReplNeedleAlignmentUI(this);
		}

        void Automation_Activated(object sender, EventArgs e)
        {
            _UI.Instrument = Instrument;
        }

        void Automation_Released(object sender, EventArgs e)
        {
            _UI.Instrument = null;
        }

        /// <summary>
        /// The cover prompt is shown before the finish call. When no test run is active, only the
        /// optional prompt appears and no result is recorded.
        /// </summary>
        internal void AlignmentFinished(bool promptToReinstallFrontCover)
        {
			if (promptToReinstallFrontCover)
			    ShowMessageBox("Please make sure the front cover is installed and press OK!", Agilent.LabDeviceToolkit.Windows.Forms.UIMessageDialog.Icons.Information, Agilent.LabDeviceToolkit.Windows.Forms.UIMessageDialog.Buttons.OK);
            if (TestAutomation.IsRunning)
                TestAutomation.Finish(TESTSTATUS.PASSED);
        }
        public UserControl CustomUI {
		    get { return _UI; }
		}		

        enum ProcedureSteps
        {
            Initialize = 0,
            AlignInletElectrode = 1,
            AlignOutletElectrode = 2,
            AlignReplenishNeedle = 3,
        }
}
}
