/*
 * Holds one row of a module list: its kind, how it is drawn, display text, help references and an
 * attached object. Both constructors set the kind and name, and the two-argument one makes the row
 * a data row. ToString gives the row's display text from its draw style, while IsHeader and
 * IsOverview classify it. Details builds the text lines for the item's information view from
 * whichever optional fields are filled.
 */
using System.Collections.Generic;
using Agilent.InstrDiag.LcAddon;
using Agilent.InstrDiag.DiagInfoApp.Resources;

namespace Agilent.InstrDiag.DiagInfoApp
{
    internal class ModuleListItem
    {
        public enum ItemTypes { Procedure, Command, Button, Other };
        public enum DrawTypes { Data, Header, SubHeader, Overview };
        public ItemTypes ItemType;
        public DrawTypes DrawType;
        public string Name;
        public string NameAdditional;
        public string ApproxTime;
        public string Description;
        public string DescriptionAdditional;
        public string HelpFile;
        public string HelpID;
        public string TWikiLink;
        public object BusinessObject;
        public ProductLevelLDT ProdLevel;
        public string Group;
        public int GroupPos;
        public ModuleListItem(ItemTypes itemType, string strName) { ItemType = itemType; DrawType = DrawTypes.Data; Name = strName; }
        public ModuleListItem(ItemTypes itemType, string strName, DrawTypes drawType) { ItemType = itemType; DrawType = drawType; Name = strName; }
        public override string ToString()
        {
            // Sub-headers get the same "- " prefix as data rows, while headers and overview rows
            // show only the bare name without NameAdditional; for example Name "A" and
            // NameAdditional "B" give "- AB".
            if (DrawType == DrawTypes.Data || DrawType == DrawTypes.SubHeader)
                return ("- " + Name + NameAdditional);
            else
                return (Name);
        }
        public bool IsHeader
        {
            get {
                // SubHeader counts as a header here even though ToString formats it like a data
                // row.
                return (DrawType == DrawTypes.Header || DrawType == DrawTypes.SubHeader);
            }
        }
        public bool IsOverview
        {
            get
            {
                return (DrawType == DrawTypes.Overview);
            }
        }
        public string[] Details
        {
            get
            {
                List<string> lstDetails = new List<string>();
                // The name line always comes first; each filled optional field then adds an empty
                // separator line before its own line, so an item with only Name and Description
                // yields three entries.
                lstDetails.Add(Strings.DiagInfoItemName + ": " + Name);
                if (!string.IsNullOrEmpty(ApproxTime))
                {
                    lstDetails.Add("");
                    lstDetails.Add(Strings.DiagInfoItemApproxTime + ": " + ApproxTime);
                }
                if (!string.IsNullOrEmpty(Description))
                {
                    lstDetails.Add("");
                    lstDetails.Add(Strings.DiagInfoItemDescription + ": " + Description);
                }
                if (!string.IsNullOrEmpty(DescriptionAdditional))
                {
                    lstDetails.Add("");
                    lstDetails.Add("(*) " + Strings.DiagInfoItemDescriptionInternal + ": " + DescriptionAdditional);
                }
                if (!string.IsNullOrEmpty(HelpID))
                {
                    lstDetails.Add("");
                    // A fixed help-action hint is added, not the HelpID value itself.
                    lstDetails.Add(Strings.DiagInfoItemHelpAction);
                }
                return (lstDetails.ToArray());
            }
        }
    }
}
