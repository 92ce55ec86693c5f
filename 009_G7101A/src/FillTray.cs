/*
 * Works out which tray vials the selected tests need, then keeps the user at the tray until the
 * instrument reports none of those positions in a nonzero vial state. The constructor hooks
 * Automation.Initializing, and that handler attaches Procedure_NextStep, which runs two steps in
 * order. GetNeededVials waits for the VialHandler state machine, unloads all lifters and rebuilds
 * _UsedVialsList from the SelectedTests global, with AddVialToList dropping duplicates.
 * ShowVialTableToUser checks the door and the tray positions, shows the vial table as often as
 * needed, and then finishes the test as passed. _UsedVialsList is held by the base class and is
 * not declared here.
 */
using System;
using Agilent.LabDeviceToolkit.Common;
using Agilent.LabDeviceToolkit.IO;
using static Agilent.LabDeviceToolkit.LC.LCBase;
using Agilent.LabDeviceToolkit.Xml;
using Agilent.LabDeviceToolkit.Windows.Forms;
using G7101A.Resources;

namespace G7101A
{
    public class FillTray : G7101AFinalTestBaseClass
    {
        /// <summary>
        /// The step handler is attached only once Automation raises Initializing, so constructing
        /// the class alone never runs a procedure step.
        /// </summary>
        public FillTray()
        {
            IsTest = true;

            TestAutomation.Finished += TestAutomation_Finished;

            Automation.Initializing += Automation_Initializing;
        }

        #region "Class members"

        /// <summary>
        /// Each field's first argument matches its field name. AddVialToList keys _UsedVialsList by
        /// Designator, so two vials sharing one designator would keep only the one added first.
        /// </summary>
        private Vial _VialA = new Vial("VialA", 3, Strings.EmptyBufferWithBorateBuffer20mMPH93);
        private Vial _VialB = new Vial("VialB", 4, Strings.BorateBuffer20mMPH93);
        private Vial _VialC = new Vial("VialC", 5, Strings.BorateBuffer20mMPH93);
        private Vial _VialD = new Vial("VialD", 6, Strings.BorateBuffer20mMPH93);
        private Vial _VialE = new Vial("VialE", 9, Strings.HydroxyAcetophenoneTestSample1mM);
        private Vial _VialF = new Vial("VialF", 11, Strings.EmptyVial);
        private Vial _VialG = new Vial("VialG", 12, Strings.EmptyVial);
        private Vial _VialH = new Vial("VialH", 13, Strings.EmptyVial);
        private Vial _VialI = new Vial("VialI", 14, Strings.EmptyVial);
        private Vial _VialJ = new Vial("VialJ", 15, Strings.EmptyVial);
        private Vial _VialK = new Vial("VialK", 20, Strings.SodiumHydroxideSolution10N06ml);
        private Vial _VialL = new Vial("VialL", 21, Strings.DistilledWater06ml);
        private Vial _VialM = new Vial("VialM", 46, Strings.StandardVialForReplenishLifter);
        private Vial _VialN = new Vial("VialN", 47, Strings.StandardVialForInletLifter);
        private Vial _VialO = new Vial("VialO", 48, Strings.StandardVialForOutletLifter);
        #endregion

        /// <summary>
        /// These values are cast from Procedure.CurrentStepIndex, so their order must match the
        /// order of the procedure's steps.
        /// </summary>
        private enum ProcedureSteps
        {
            GetNeededVials = 0,
            ShowVialTableToUser

        }


        #region "Events"

        private void Automation_Initializing(object sender, EventArgs e)
        {
            Procedure.Procedure_NextStep += Procedure_NextStep;
        }

        /// <summary>
        /// Left empty because all work happens in Procedure_NextStep, driven by the procedure's
        /// steps.
        /// </summary>
        protected override void Start()
        {
        }

        /// <summary>
        /// Passing true sets the final progress value, whatever status the test finished with.
        /// </summary>
        private void TestAutomation_Finished(object sender, Agilent.LabDeviceToolkit.TestFinishEventArgs e)
        {
            CalculateAndSetTestProgress(true);
        }

        /// <summary>
        /// Progress is updated with false before each step, and then the current step index picks
        /// the branch.
        /// </summary>
        private void Procedure_NextStep()
        {
            CalculateAndSetTestProgress(false);
            switch ((ProcedureSteps)Procedure.CurrentStepIndex)
            {
                case ProcedureSteps.GetNeededVials:

                    // If the VialHandler code is not yet 15091, this waits up to 180000 for that
                    // event, passing true as the third argument.
                    if (Instrument.LookupStateMachine(CEModule, "VialHandler").Code != "15091")
                        Instrument.WaitForEvent(CEModule, 180000,true, "15091");

                    // The code is read again because the wait can end without the event. If it
                    // still differs, the test aborts as an error, and the break skips
                    // PerformNextStep so the procedure goes no further.
                    if(Instrument.LookupStateMachine(CEModule, "VialHandler").Code != "15091")
                    {
                        AbortTest(Strings.TimeoutInitVialhandler, TESTSTATUS.ERROR);
                        break;
                    }
                    
                    // When the lifters cannot be unloaded, the step returns without advancing the
                    // procedure.
                    if (!UnloadAllLifters())
                        return;

                    // Cleared first so vials from an earlier run are not carried into this table.
                    _UsedVialsList.Clear();
                    // The `as` cast yields null when the global is missing or is not an int[], and
                    // the foreach below would then throw a NullReferenceException.
                    var SelectedTest = Automation.GetGlobalInformation("SelectedTests") as int[];
                    foreach (int TestNr in SelectedTest)
                    {
                        // Maps each selected test number to the vials it needs. For example, tests
                        // {15, 36} add M, N and O, and M, N and O once each, because AddVialToList
                        // skips a designator that is already present.
                        switch (TestNr)
                        {
                            case 5:
                                AddVialToList(_VialO);
                                break;
                            // For tests 7, 12 and 10 the vial is needed only when IsModuleTest is
                            // false; a module test adds nothing for them.
                            case 7:
                                if (!IsModuleTest)
                                {
                                    AddVialToList(_VialM);
                                }
                                break;
                            case 12:
                                if (!IsModuleTest)
                                {
                                    AddVialToList(_VialM);
                                }
                                break;
                            case 15:
                                AddVialToList(_VialM);
                                AddVialToList(_VialN);
                                AddVialToList(_VialO);
                                break;
                            case 36:
                                AddVialToList(_VialN);
                                AddVialToList(_VialO);
                                break;
                            case 37:
                                AddVialToList(_VialN);
                                AddVialToList(_VialO);
                                break;
                            case 38:
                                AddVialToList(_VialN);
                                AddVialToList(_VialO);
                                break;
                            case 39:
                                AddVialToList(_VialN);
                                AddVialToList(_VialO);
                                break;
                            case 40:
                                AddVialToList(_VialN);
                                AddVialToList(_VialO);
                                break;
                            case 41:
                                AddVialToList(_VialN);
                                AddVialToList(_VialO);
                                break;
                            case 10:
                                if (!IsModuleTest)
                                {
                                    AddVialToList(_VialN);
                                }
                                break;
                            case 13:
                                AddVialToList(_VialN);
                                AddVialToList(_VialO);
                                break;
                            case 27:
                                AddVialToList(_VialN);
                                break;
                            // Test 29 needs the reagent vials K and L along with the buffer vials
                            // A and D.
                            case 29:
                                AddVialToList(_VialK);
                                AddVialToList(_VialL);
                                AddVialToList(_VialA);
                                AddVialToList(_VialD);
                                break;
                            // Test 30 is the only case that adds the empty vials F to J, along
                            // with the buffers A to D.
                            case 30:
                                AddVialToList(_VialA);
                                AddVialToList(_VialB);
                                AddVialToList(_VialC);
                                AddVialToList(_VialD);
                                AddVialToList(_VialF);
                                AddVialToList(_VialG);
                                AddVialToList(_VialH);
                                AddVialToList(_VialI);
                                AddVialToList(_VialJ);
                                break;
                            case 31:
                                AddVialToList(_VialA);
                                AddVialToList(_VialB);
                                AddVialToList(_VialC);
                                AddVialToList(_VialE);
                                break;
                            case 32:
                                AddVialToList(_VialA);
                                AddVialToList(_VialB);
                                AddVialToList(_VialC);
                                AddVialToList(_VialE);
                                break;
                            // These tests need no tray vials. Any test number not listed here is
                            // also ignored.
                            case 6:
                                break;
                            case 8:
                                break;
                            case 9:
                                break;
                            case 11:
                                break;
                            case 14:
                                break;
                            case 28:
                                break;
                            case 33:
                                break;
                            case 34:
                                break;
                            case 35:
                                break;
                        }
                    }

                    // Moves the procedure on so that ShowVialTableToUser runs next with the
                    // completed list.
                    Procedure.PerformNextStep();
                    break;

                case ProcedureSteps.ShowVialTableToUser:
                    // With no needed vials, the door and tray checks are skipped and the test
                    // passes at once.
                    if (_UsedVialsList.Count > 0)
                    {

                        string Border1 = "\r\n========================================\r\n\r\n";
                        string Border2 = "\r\n---------------------------------------------------------------------\r\n";
                        // The table is built once, before the loop: a header and a separator line,
                        // then one line from each vial in the order of _UsedVialsList.Values.
                        string str = Strings.Vial + "\r\n" + Strings.Position + "\t   " + Strings.Content + Border2;
                        // Width and height handed to the fill-tray dialog so that the whole table
                        // fits.
                        int VialMWidth = 400;
                        int VialMHeight = 500;
                        foreach (Vial v in _UsedVialsList.Values)
                        {
                            str += v.GetVialAsStringForTable();
                        }

                        // Each pass runs the door check, waits for the vial handler and scans the
                        // tray again. The loop leaves only when the scan finds no needed position
                        // with a nonzero state, or returns when the user cancels a dialog.
                        do
                        {
                            bool EmptyVialsFound = false;

                            // int.Parse throws a FormatException if the reply is not an integer.
                            var rep = Instrument.SendCommand(CEModule, "act:nrdy?");
                            int Mask = int.Parse(rep.Reply);
                            
                            // Tests bit 9 (value 512). For example, a reply of 513 keeps the
                            // prompt up, while 1024 does not. The mask is re-read after each OK,
                            // so the loop ends only once the bit clears.
                            while ((Mask & (int)Math.Pow(2, 9)) > 0)
                            {
                                if (System.Windows.Forms.DialogResult.OK !=
                                    ShowMessageBox(Strings.PleaseCloseTrayDoorShort, UIMessageDialog.Icons.Question, UIMessageDialog.Buttons.OK))
                                {
                                    AbortTest(Strings.AbortedByUserWhileFillingTray, TESTSTATUS.ABORTED);
                                    return;
                                }
                                rep = Instrument.SendCommand(CEModule, "act:nrdy?");
                                Mask = int.Parse(rep.Reply);
                            }

                            // Polls once per second for up to 10 seconds for code 15091, then
                            // carries on whether or not the code arrived.
                            int WaitIterationCounter = 0;
                            while (Instrument.LookupStateMachine(CEModule, "VialHandler").CodeNumber != 15091 && WaitIterationCounter < 10)
                            {
                                System.Threading.Thread.Sleep(1000);
                                WaitIterationCounter++;
                            }

                            // Only positions 1 to 50 are scanned, which covers every vial position
                            // defined above (3 to 48).
                            for (int VialPosNr = 1; VialPosNr <= 50; VialPosNr++)
                            {
                                bool VialNeededAtThisPosition = false;
                                Vial LookAtThisVial = new Vial("", -1, "");
                                
                                foreach (Vial v in _UsedVialsList.Values)
                                {
                                    if (v.VialPos == VialPosNr)
                                    {
                                        VialNeededAtThisPosition = true;
                                        LookAtThisVial = v;
                                        break;
                                    }
                                }

                                // The state is queried for each position, including positions no
                                // vial needs, until the first needed position that fails.
                                double VialState = Instrument.SendCommand(CEModule, "TRAY:GETVIALSTATE? " + VialPosNr.ToString()).GetDoubleParam(1);

                                // A nonzero state at a position in the list is treated as "still
                                // to be filled", and the scan stops at the first such position.
                                if (VialNeededAtThisPosition && VialState != 0)
                                {
                                    EmptyVialsFound = true;
                                    break;
                                }
                            }

                            // Pressing OK starts another pass, which checks the door and the tray
                            // again rather than trusting the user.
                            if (EmptyVialsFound)
                            {
                                if (System.Windows.Forms.DialogResult.OK !=
                                    ShowMessageBox(Strings.FillTrayAccToTable + Border1 + str, UIMessageDialog.Icons.Warning, UIMessageDialog.Buttons.OK, VialMWidth, VialMHeight))
                                {
                                    AbortTest(Strings.AbortedByUserWhileFillingTray, TESTSTATUS.ABORTED);
                                    return;
                                }
                            }
                            else
                            {
                                // Leaves the do-while loop only when every needed position
                                // reported state 0.
                                break; //Do Loop
                            }
                        } while (true);
                    }

                    // Recorded only on the path where the tray checks passed or no vials were
                    // needed; the abort paths return before this line.
                    SetTestInformation(Strings.FillingOfTrayCompleted);

                    TestAutomation.Finish(TESTSTATUS.PASSED);
                    break;
            }
        }

        /// <summary>
        /// Adds a vial only when its designator is not already a key, so tests that share vials
        /// list each vial once.
        /// </summary>
        private void AddVialToList(Vial VialToAdd)
        {
            if (!_UsedVialsList.ContainsKey(VialToAdd.Designator))
            {
                _UsedVialsList.Add(VialToAdd.Designator, VialToAdd);
            }
        }

        #endregion
    }
}
