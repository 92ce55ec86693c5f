/*
 * Drives a lifter alignment procedure on one module of an instrument. Setting Instrument hooks the
 * instrument's events, picks the first module whose type is "G7150A" and reads the tray door
 * state. Both the door events and that first read go through SetDoorState, which enables the move
 * and check buttons only while the door is open or overridden. Choosing a lifter unloads any
 * loaded vials and sets the pair of positions to use. Moving sends one load-vial command, checking
 * runs a background worker that shuttles the vial between positions, and finishing unloads vials
 * and reports the door result to the owner.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.LabDeviceToolkit.LC;
using Agilent.LabDeviceToolkit.IO;
using static Agilent.LabDeviceToolkit.LC.LCBase;

namespace G7101A
{
    public partial class ElectrodeReplNeedleAlignmentUI : UserControl
    {

        #region Enums

        /// <summary>
        /// The numeric value is sent as the lifter number in load-vial commands: inlet 1, outlet 2,
        /// replenish 3, the same numbers UnloadAllVials queries.
        /// </summary>
        private enum SelectedLifter
        {
            InletLifter = 1,
            OutletLifter,
            ReplenishmentLifter
        }

        /// <summary>
        /// Values are compared against event code numbers from the module; Unknown is only the
        /// starting state, because SetDoorState never assigns it.
        /// </summary>
        private enum TrayDoorState
        {
            Open = 15110,
            Closed = 15111,
            OpenOverride = 15112,
            Unknown = -1
        }

        #endregion


        #region Members

        private ElectrodeReplNeedleAlignmentUI.SelectedLifter _SelectedLifter = ElectrodeReplNeedleAlignmentUI.SelectedLifter.InletLifter;
        LC1100Module _CE = null;
        /// <summary>
        /// These defaults match the inlet lifter, which starts checked; the radio handlers reset
        /// both positions whenever the lifter changes.
        /// </summary>
        private int _AlignmentPosition = 7;
        private int _CheckPosition = 8;
        private ElectrodeReplNeedleAlignment _Owner = null;
        private InstrumentControl _Instrument = null;
        private TrayDoorState _currentDoorState = TrayDoorState.Unknown;

        #endregion

        #region Constructors

        public ElectrodeReplNeedleAlignmentUI( ElectrodeReplNeedleAlignment owner ) : base()
        {
            InitializeComponent();
            _Owner = owner;
            // A handle must exist for InvokeRequired and Invoke to marshal worker and event calls
            // onto the UI thread before the control is shown.
            CreateHandle(); // BackgroundWorker crashed without this!
        }

        #endregion

        #region Properties

        public InstrumentControl Instrument
        {
            get { return _Instrument; }
            // The old instrument's handler is removed and its vials unloaded before the switch,
            // and _CE is cleared so it stays null if no matching module is found.
            set
            {
                // Unhook event of current instrument
                if (_Instrument != null)
                {
                    _Instrument.OnEvent -= new EventHandler<ComponentDataEventArgs>(_Instrument_OnEvent);
                    UnloadAllVials();
                }

                _Instrument = value;
                _CE = null;

                // Look up CE module
                if (_Instrument != null)
                {
                    // Only the first module with the matching type is kept.
                    foreach (LC1100Module m in _Instrument.Modules)
                    {
                        if (m.ModuleType == "G7150A")
                        {
                            _CE = m;
                            break;
                        }
                    }

                    _Instrument.OnEvent += new EventHandler<ComponentDataEventArgs>(_Instrument_OnEvent);
                    // Reads the door state once, so the buttons match the door before any event
                    // arrives.
                    CheckDoorState();
                }
            }
        }

        #endregion

        #region Methods

        void _Instrument_OnEvent(object sender, ComponentDataEventArgs e)
        {
            LCEventData eventData = e.Data as LCEventData;

            // Only events of type "ES", in any letter case, are treated as door states;
            // SetDoorState ignores codes outside the door enum.
            if (eventData.EventType.ToUpper() == "ES")
            {
                SetDoorState(eventData.CodeNumber);

            }
        }

        /// <summary>
        /// Unchecking the previous button raises CheckedChanged too, so each handler acts only for
        /// the button that becomes checked, and it unloads vials before changing the positions.
        /// </summary>
        private void rdbLifterInlet_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbLifterInlet.Checked == true)
            {
                UnloadAllVials();
                _SelectedLifter = SelectedLifter.InletLifter;
                _AlignmentPosition = 7;
                _CheckPosition = 8;
            }
        }

        private void rdbLifterOutlet_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbLifterOutlet.Checked == true)
            {
                UnloadAllVials();
                _SelectedLifter = SelectedLifter.OutletLifter;
                _AlignmentPosition = 7;
                _CheckPosition = 8;
            }
        }

        private void rdbLifterReplenish_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbLifterReplenish.Checked == true)
            {
                UnloadAllVials();
                _SelectedLifter = SelectedLifter.ReplenishmentLifter;
                // The replenish lifter uses positions 11 and 12 instead of 7 and 8.
                _AlignmentPosition = 11;
                _CheckPosition = 12;
            }
        }

        private void CheckDoorState()
        {
            LCEventData eventData;

            eventData = _Instrument.LookupStateMachine(_CE, "TrayDoor");

            SetDoorState(eventData.CodeNumber);
        }

        private void SetDoorState(int doorState)
        {
            // This function may be called from within event handler,
            // so we must perform cross-thread control access in the appropriate way
            if (this.InvokeRequired)
            {
                SetDoorStateCall call = new SetDoorStateCall(SetDoorState);
                Invoke(call, new object[] { doorState });
            }
            else
            {
                // Codes other than Open, OpenOverride and Closed leave both the stored state and
                // the buttons unchanged.
                switch (doorState)
                {
                    case (int)TrayDoorState.Closed:
                        _currentDoorState = (TrayDoorState)doorState;
                        lblFrontCover.Visible = true;
                        btnAlignPos.Enabled = false;
                        btnCheck.Enabled = false;
                        break;

                    case (int)TrayDoorState.Open:
                    case (int)TrayDoorState.OpenOverride:
                        _currentDoorState = (TrayDoorState)doorState;
                        lblFrontCover.Visible = false;
                        btnAlignPos.Enabled = true;
                        btnCheck.Enabled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true only when the state is Open or OpenOverride; for Open it first sends the
        /// door override and waits up to 10000 ms for the listed event. Closed and Unknown return
        /// false, so callers send no hardware commands.
        /// </summary>
        private bool CheckIfToOverrideDoor()
        {
            if (_currentDoorState == TrayDoorState.Open)
                _Instrument.SendAndWaitForEvent(_CE, "VIALHANDLER:OVERRIDEDOOR", 10000, true, new string[] { "15091" });

            if ((_currentDoorState != TrayDoorState.Closed) && (_currentDoorState != TrayDoorState.Unknown))
                return true;
            else
                return false;

        }

        private void btnAlignPos_Click(object sender, EventArgs e)
        {
            // With the inlet lifter and vial 48 this sends "vialhandler:loadvial 1,7,48" without
            // waiting for completion.
            if (CheckIfToOverrideDoor())
                _Instrument.SendCommand(_CE, "vialhandler:loadvial " + (int)_SelectedLifter + "," + _AlignmentPosition + "," + numVial.Value);
        }

        private void btnCheck_Click(object sender, EventArgs e)
        {
            // The worker disables this button itself when it starts.
            if (CheckIfToOverrideDoor())
                alignmentChecker.RunWorkerAsync();
        }

        private void _alignmentChecker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Runs once the worker ends, re-enabling the button even if DoWork threw before its
            // own re-enable.
            btnCheck.Enabled = true;
        }

        private void SetButtonState(Button button, bool enabledState)
        {
            // This function may be called by background worker thread,
            // so we must perform cross-thread control access in the appropriate way
            if (button.InvokeRequired)
            {
                SetButtonStateCall call = new SetButtonStateCall(SetButtonState);
                button.Invoke(call, new object[] { button, enabledState });
            }
            else
            {
                button.Enabled = enabledState;
            }
        }

        private void btnDone_Click( object sender, EventArgs e )
        {
            UnloadAllVials();

            // Passes true unless the last known door state is Closed, so Unknown also reports
            // true.
            _Owner.AlignmentFinished((_currentDoorState == TrayDoorState.Closed) ? false : true);
        }

        /// <summary>
        /// Each lifter from 1 to 3 that reports a vial number above zero gets its own release
        /// command, waited on for up to 5000 ms; nothing is sent when the door check fails.
        /// </summary>
        private void UnloadAllVials()
        {
            if (CheckIfToOverrideDoor())
            {
                if (GetLoadedVial(1) > 0)
                    Instrument.SendAndWaitForEvent(_CE, "RINL", 5000, true, new string[] { "15550" });
                if (GetLoadedVial(2) > 0)
                    Instrument.SendAndWaitForEvent(_CE, "ROUT", 5000, true, new string[] { "15550" });
                if (GetLoadedVial(3) > 0)
                    Instrument.SendAndWaitForEvent(_CE, "RRPL", 5000, true, new string[] { "15550" });
            }
        }

        /// <summary>
        /// Returns -1 unless the reply is data; then the second comma-separated field is parsed as
        /// the vial, so a reply of "1,48" gives 48.
        /// </summary>
        private int GetLoadedVial(int lifter)
        {
            LCReplyData reply;
            int loadedVial = -1;

            reply = Instrument.SendCommand(_CE, "lifter:occupied? " + lifter);

            if (reply.Type == LCReplyData.ReplyType.Data)
            {
                loadedVial = int.Parse(reply.Reply.Split(',')[ 1 ]);
            }

            return loadedVial;
        }

        /// <summary>
        /// Function that handles background check of alignment
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            SetButtonState(btnCheck, false);

            // Move several times between the check and the alignment position
            for (int i = 0; i < 5; i++)
            {
                Instrument.SendAndWaitForEvent(_CE, "vialhandler:loadvial " + (int)_SelectedLifter + "," + _CheckPosition + "," + numVial.Value,
                    10000, true, new string[] { "15550" });
                Instrument.SendAndWaitForEvent(_CE, "vialhandler:loadvial " + (int)_SelectedLifter + "," + _AlignmentPosition + "," + numVial.Value,
                    10000, true, new string[] { "15550" });
            }

            SetButtonState(btnCheck, true);
        }

        #endregion

        private delegate void SetDoorStateCall(int doorState);
        private delegate void SetButtonStateCall(Button button, bool enabled);

    }
}
