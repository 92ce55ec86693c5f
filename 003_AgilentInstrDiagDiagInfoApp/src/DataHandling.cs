/*
 * Builds the flat list of entries shown for one LC module type at a chosen product level:
 * procedures, instrument control items and counters, each section opened by a header entry. The
 * constructor loads the module groups and the procedure link table once. After that,
 * CalculateResult fills one shared result list by calling the procedure, control item and counter
 * finders in a fixed order. Flags read from the owning DiagInfo control choose the data source:
 * live controller and embedded data, an archived revision held as an embedded resource, or a file
 * on the desktop. Those flags also decide whether the extra factory details are added.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Agilent.LabDeviceToolkit.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO;
using Agilent.InstrDiag.Common;
using Agilent.InstrDiag.LcAddon;
using System.IO.Compression;
using Agilent.LabDeviceToolkit.LC.InstrumentControlScreen;
using System.Xml;
using System.Linq;

namespace Agilent.InstrDiag.DiagInfoApp
{
    /// <summary>
    /// Holds the lookup driver and the two tables that the constructor loads; after construction
    /// only CalculateResult and GetLCModule are called from outside.
    /// </summary>
    internal class DataHandling
    {
        #region members
        /// <summary>
        /// One lookup driver used for module groups, module descriptions and counters.
        /// </summary>
        private AgilentLCDevDrv mLookupDevDrv;
        private DiagInfo mUserControl = null;
        /// <summary>
        /// One inner list per AddDeviceGroups call, kept in the order LoadDeviceGroups makes those
        /// calls, so eight groups.
        /// </summary>
        private List<List<string>> mDeviceGroups;
        /// <summary>
        /// Maps a procedure item name to the link suffix read from the embedded CSV; filled once in
        /// the constructor.
        /// </summary>
        private Dictionary<string, string> mTWikiProcedureLinks;
        #endregion

        #region construction / destruction
        /// <summary>
        /// Both loaders read mUserControl (factory mode) and mLookupDevDrv, so they must run after
        /// those two fields are set.
        /// </summary>
        public DataHandling( DiagInfo userControl )
        {
            mUserControl = userControl;
            mLookupDevDrv = new AgilentLCDevDrv();

            LoadDeviceGroups();
            LoadProcedureLinks();
        }
        #endregion

        public List<List<string>> DeviceGroups { get { return mDeviceGroups; } }

        #region device access
        /// <summary>
        /// Returns a module built with a fixed placeholder serial whose lookup descriptions are
        /// filled from the shared driver; FindEMFs builds its module the same way.
        /// </summary>
        public LC1100Module GetLCModule(string strDeviceType)
        {
            LC1100Module module = new LC1100Module(strDeviceType, "DE00000000");
            module.QueryLookupDescriptions(mLookupDevDrv);
            return module;
        }

        /// <summary>
        /// Each call adds exactly one group. A group can merge several families (Valve, LocalUI and
        /// Misc form one group) or series (1120 and 1220).
        /// </summary>
        private void LoadDeviceGroups()
        {
            mDeviceGroups = new List<List<string>>();
            AddDeviceGroups(false, new string[]{"Pump"}, null);
            AddDeviceGroups(false, new string[]{"Sampler"}, new string[] { "G7150A" });
            AddDeviceGroups(false, new string[]{"Compartment"}, null);
            AddDeviceGroups(false, new string[] { "Detector" }, new string[] { "G7151A" });
            AddDeviceGroups(false, new string[] { "FractionCollector" }, null);
            AddDeviceGroups(false, new string[]{ "Valve", "LocalUI", "Misc"}, null);
            // The true flag switches the query to series membership instead of module family.
            AddDeviceGroups(true, new string[] { "1120", "1220" }, null);
            AddDeviceGroups(true, new string[] { "7100" }, null);
        }

        /// <summary>
        /// Queries the driver once per name in strParams and merges all answers into one list
        /// without duplicates. It drops names found in strExceptions. For example, {"Sampler"} with
        /// exceptions {"G7150A"} keeps every sampler the driver returns except G7150A. Factory mode
        /// is passed on, so the driver's answers can differ with that flag.
        /// </summary>
        private void AddDeviceGroups(bool bSeriesType, string[] strParams, string[] strExceptions)
        {
            List<string> alreadyExisting = new List<string>();

            foreach (string param in strParams)
            {
                // Rebuilt on each pass although the exceptions never change, so it holds only the
                // exception names.
                List<string> allExcludes = new List<string>();

                if (strExceptions != null)
                    allExcludes.AddRange(strExceptions);

                AgilentLCDevDrv.LookupDetailsTypes queryMode = bSeriesType ? AgilentLCDevDrv.LookupDetailsTypes.PartInSeries : AgilentLCDevDrv.LookupDetailsTypes.PartInModuleFamily;
                List<string> detailsExcl = mLookupDevDrv.LookupDetails(queryMode, param, mUserControl.EnabledFactoryMode);

                foreach (string excl in detailsExcl)
                {
                    if (!alreadyExisting.Contains(excl))
                    {
                        // A first occurrence wins; a name already added by an earlier family in
                        // the same call is not added again.
                        if (strExceptions == null || !allExcludes.Contains(excl))
                            alreadyExisting.Add(excl);
                    }
                }
            }
            mDeviceGroups.Add(alreadyExisting);
        }
        #endregion

        #region load procedure links
        /// <summary>
        /// Reads the embedded CSV line by line. Reading stops at the end of the stream or at the
        /// first empty line, so later rows are ignored. If the resource is missing, the table stays
        /// empty and no links are set.
        /// </summary>
        private void LoadProcedureLinks()
        {
            mTWikiProcedureLinks = new Dictionary<string,string>();
            Stream csvFileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Agilent.InstrDiag.DiagInfoApp.Resources.TWikiLinks.csv");

            if (csvFileStream != null)
            {
                using (StreamReader reader = new StreamReader(csvFileStream))
                {
                    string row = reader.ReadLine();
                    while (!string.IsNullOrEmpty(row))
                    {
                        string[] rowValues = row.Split(',');
                        // A row needs at least two comma-separated fields; the first is the key,
                        // the second the value, and any further fields are ignored. A key starting
                        // with # marks a comment row.
                        if ((rowValues.Length > 1) &&!rowValues[0].Trim().StartsWith("#"))
                        {
                            // Dictionary.Add throws on a key that already exists, and that
                            // exception would escape the constructor.
                            mTWikiProcedureLinks.Add(rowValues[0].Trim(), rowValues[1].Trim());
                        }
                        row = reader.ReadLine();
                    }
                    reader.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// Sections are added in this order: tests, calibrations, tools, instrument control items,
        /// then counters. Each section adds a header only when it has entries. strLARevision is not
        /// read here; the finders take the revision from mUserControl.SelectedLARevision instead.
        /// </summary>
        public List<ModuleListItem> CalculateResult(string strDeviceType, int nProductLevel, string strLARevision)
        {
            List<ModuleListItem> result = new List<ModuleListItem>();

            // An empty device type or a negative selection gives an empty list with no headers.
            if (string.IsNullOrEmpty(strDeviceType) || nProductLevel < 0)
                return result;

            string strProductLevel = "";
            ProductLevelLDT ldtProductLevel = mUserControl.Selection2ProductLevel(nProductLevel);

            FindProcedures(strDeviceType, ProcedureTypes.EMH, Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoResultTests, ldtProductLevel, result);
            FindProcedures(strDeviceType, ProcedureTypes.CalH, Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoResultCalibs, ldtProductLevel, result);
            FindProcedures(strDeviceType, ProcedureTypes.Tool, Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoResultTools, ldtProductLevel, result);

            // Selection 0 gives "Lite", 1 gives "Full", 2 gives "CE"; any other value leaves the
            // empty string, which goes unchanged to the control screen parser.
            switch (nProductLevel)//depends on the order of radio buttons
            {
                case 0: strProductLevel = "Lite"; break;
                case 1: strProductLevel = "Full"; break;
                case 2: strProductLevel = "CE"; break;
            }
            FindInstrControlItems(strDeviceType, strProductLevel, result);

            FindEMFs(strDeviceType, strProductLevel, result);

            // Header and sub-header entries also receive the product level, not only the real
            // items.
            foreach (ModuleListItem item in result)
            {
                item.ProdLevel = mUserControl.Selection2ProductLevel(nProductLevel);
            }

            return result;
        }

        #region finding procedures
        /// <summary>
        /// Appends one header plus one entry per procedure of the given type. In historical mode a
        /// fresh parser reads the archived test set for the selected revision; otherwise the shared
        /// controller is asked. Help, time and description always come from the shared controller,
        /// whichever source listed the procedures.
        /// </summary>
        private void FindProcedures(string strDeviceType, ProcedureTypes ldtProcedureType, string strTitle, ProductLevelLDT ldtProductLevel, List<ModuleListItem> result)
        {
            List<ProcedureInfo> infoList = null;
            TestSetParser testset = null;
            // If the archived test set resource is missing, the parser filters with no test set
            // added.
            if (mUserControl.EnabledHistoricalData)
            {
                testset = new TestSetParser();
                Stream file = ArchiveFileStream("LCDiagnostic." + mUserControl.SelectedLARevision + ".xml");
                if (file != null)
                {
                    testset.AddTestset(file);
                }
                infoList = testset.FilterProcedures(strDeviceType, ldtProductLevel, ldtProcedureType);
            }
            else
            {
                infoList = TestSetController.Instance.FilterProcedures(strDeviceType, ldtProductLevel, ldtProcedureType);
            }

            if (infoList != null)
            {
                if (infoList.Count > 0)
                {
                    // The title parameter becomes the section header, so an empty filter result
                    // leaves no trace in the list.
                    result.Add(new ModuleListItem(ModuleListItem.ItemTypes.Procedure, strTitle, ModuleListItem.DrawTypes.Header));
                }

                foreach (ProcedureInfo info in infoList)
                {
                    ModuleListItem newItem = new ModuleListItem(ModuleListItem.ItemTypes.Procedure, info.NameLocalized);
                    result.Add(newItem);

                    string  helpFile, helpID, approxTime, description, category;
                    TestSetController.Instance.GetPluginInfo(info.Name, strDeviceType, out helpFile, out helpID,
                        out approxTime, out description, out category);
                    newItem.ApproxTime = approxTime;
                    newItem.HelpFile = helpFile;
                    newItem.HelpID = helpID;
                    newItem.Description = description;

                    #region special condition
                    // The exclusion check uses the same source that listed the procedures, because
                    // testset is non-null only in historical mode.
                    string strPluginExclusionReason = "";
                    if (testset != null)
                    {
                        strPluginExclusionReason = testset.CheckPluginExclusionReasons(info.Name, strDeviceType);
                    }
                    else
                    {
                        strPluginExclusionReason = TestSetController.Instance.CheckPluginExclusionReasons(info.Name, strDeviceType);
                    }

                    if (!string.IsNullOrEmpty(strPluginExclusionReason))
                    {
                        // += appends to whatever the item already holds, with no delimiter; the "
                        // *" marker flags that the entry has a special condition.
                        newItem.DescriptionAdditional +=
                            Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoItemSpecialConditionExclusion + ": " + strPluginExclusionReason;
                        newItem.NameAdditional = " *";
                    }
                    #endregion

                    // Links are only added in factory mode and only for item names found in the
                    // CSV table; the table value is appended to a fixed base address.
                    if (mUserControl.EnabledFactoryMode &&
                        !string.IsNullOrEmpty(info.ItemName) &&
                        mTWikiProcedureLinks.ContainsKey(info.ItemName))
                    {
                        newItem.TWikiLink = "http://wiki.example/display/Procedures/" + mTWikiProcedureLinks[info.ItemName];
                    }
                }
            }
        }
        #endregion

        #region finding EMFs
        /// <summary>
        /// Counters are listed only for live data: with desktop or historical data selected, no
        /// counter section is added at all.
        /// </summary>
        private void FindEMFs(string strDeviceType, string strProductLevel, List<ModuleListItem> result)
        {
            if (mUserControl.EnabledDesktopData || mUserControl.EnabledHistoricalData)
                return;

            LC1100Module module = new LC1100Module(strDeviceType, "DE00000000");
            module.QueryLookupDescriptions(mLookupDevDrv);

            // The counters come from the driver for a module built like GetLCModule's, so they
            // depend only on the type string.
            List<LC1100Counter> counters = mLookupDevDrv.GetModuleCounters(module);

            if (counters.Count > 0)
            {
                result.Add(new ModuleListItem(ModuleListItem.ItemTypes.Other, Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoResultEMFs,
                    ModuleListItem.DrawTypes.Header));

                foreach (LC1100Counter count in counters)
                {
                    string counterName = count.NameLocalized;
                    // Factory mode shows the proposed limit when it is non-zero. For example, a
                    // limit of 5000 with unit "h" gives "Name [5000 h]", and with no unit gives
                    // "Name [5000]".
                    if (mUserControl.EnabledFactoryMode && count.ScaledLimitProposal != 0)
                    {
                        counterName += " [" + count.ScaledLimitProposal.ToString();
                        if (!string.IsNullOrEmpty(count.ScaledUnitLocalized))
                            counterName += " " + count.ScaledUnitLocalized;
                        counterName += "]";
                    }

                    ModuleListItem item = new ModuleListItem(ModuleListItem.ItemTypes.Other, counterName);
                    // The counter itself is kept on the entry so the UI can reach its full data.
                    item.BusinessObject = count;
                    result.Add(item);
                }
            }
        }
        #endregion

        #region finding instrument control items
        /// <summary>
        /// Picks one control screen XML source in priority order: a desktop file named by the
        /// selected revision, then an archived resource for that revision, then the embedded
        /// default. It parses that source against the embedded schema and copies the matching
        /// items. A desktop file that does not exist falls through to the next source.
        /// </summary>
        private void FindInstrControlItems(string strDeviceType, string strProductLevel, List<ModuleListItem> result)
        {
            Stream csFileStream = null;

            // The desktop branch is taken only when the file exists. Inside it, only .fsa and .xml
            // extensions give a stream; any other extension leaves the stream null, and then no
            // control items are added.
            if (mUserControl.EnabledDesktopData &&
                File.Exists(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop), mUserControl.SelectedLARevision)))
            {
                string filePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop), mUserControl.SelectedLARevision);

                string strFileExtension = Path.GetExtension(filePath);

                // The .fsa file is read as GZip-compressed UTF-8 XML. It is loaded into an
                // XmlDocument and saved to memory, so the parser gets a plain, seekable stream.
                if (strFileExtension.ToLower().Equals(".fsa"))
                {
                    using (FileStream fsInput = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (GZipStream compressionStream = new GZipStream(fsInput, CompressionMode.Decompress))
                        {
                            using (StreamReader readerDecompress = new StreamReader(compressionStream, Encoding.UTF8))
                            {
                                csFileStream = new MemoryStream();
                                string fileContent = readerDecompress.ReadToEnd();

                                XmlDocument doc = new XmlDocument();
                                // With no resolver, external entities and DTDs referenced by the
                                // file are not fetched while loading.
                                doc.XmlResolver = null;
                                try
                                {
                                    doc.PreserveWhitespace = true;
                                    doc.LoadXml(fileContent);
                                }
                                catch { }
                                // If LoadXml failed, the empty document is saved, and the parser
                                // then gets that output rather than the file content.
                                doc.Save(csFileStream);
                                // Saving leaves the position at the end; rewinding makes the
                                // parser read from the start.
                                csFileStream.Position = 0;
                            }
                        }
                    }
                }
                else if (strFileExtension.ToLower().Equals(".xml"))
                {
                    // FileShare.ReadWrite lets the file be opened while another program still has
                    // it open for writing.
                    csFileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
            }
            else if (mUserControl.EnabledHistoricalData && ArchiveFileExists("ControlScreenConfig." + mUserControl.SelectedLARevision + ".xml"))
            {
                csFileStream = ArchiveFileStream("ControlScreenConfig." + mUserControl.SelectedLARevision + ".xml");
            }
            else
            {
                csFileStream = InstrCtrlScreen.GetEmbeddedControlScreenConfigXML();
            }

            // The schema always comes from the embedded resource, whatever the XML source is.
            Stream csFileStreamXsd = InstrCtrlScreen.GetEmbeddedControlScreenConfigXSD();

            if (csFileStream != null && csFileStreamXsd != null)
            {
                ControlScreenParser XmlParser = new ControlScreenParser(strProductLevel);
                // The parser is built with the product level string, so items are filtered by
                // level while reading. When reading fails, nothing is copied, but both streams are
                // still closed below.
                if (XmlParser.ReadXMLCommandSet(csFileStream, csFileStreamXsd, true))
                {
                    CopyInstrControlItems(strDeviceType, XmlParser, result);
                }
                csFileStream.Close();
                csFileStreamXsd.Close();
            }
        }

        /// <summary>
        /// Copies parser items whose module pattern matches the device type, in four sections:
        /// commands (sorted and grouped), actuals, state machines and signals. The flag threaded
        /// through AddInstrControlItems makes sure each section gets at most one header.
        /// </summary>
        private void CopyInstrControlItems(string strDeviceType, ControlScreenParser XmlParser, List<ModuleListItem> result)
        {
            // Starting as true stops AddInstrControlItems from putting a header into the command
            // list; that header is added after sorting instead.
            bool doneGroupHeader = true;

            #region commands
            // Buttons and all four command kinds are collected here first, so they can be sorted
            // together by group before being added to the result.
            List<ModuleListItem> alphaSorting = new List<ModuleListItem>();

            foreach (CSButton button in XmlParser.Buttons)
            {
                doneGroupHeader = AddInstrControlItems(strDeviceType, XmlParser, alphaSorting, doneGroupHeader,
                    ModuleListItem.ItemTypes.Button, Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoResultBtns, button);
            }

            foreach (CSControlCmd cmd in XmlParser.Commands)
            {
                doneGroupHeader = AddInstrControlItems(strDeviceType, XmlParser, alphaSorting, doneGroupHeader,
                    ModuleListItem.ItemTypes.Button, Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoResultBtns, cmd);
            }

            foreach (CSComplexCmd cmd in XmlParser.CommandsComplex)
            {
                doneGroupHeader = AddInstrControlItems(strDeviceType, XmlParser, alphaSorting, doneGroupHeader,
                    ModuleListItem.ItemTypes.Button, Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoResultBtns, cmd);
            }

            foreach (CSMultiChoiceCmd cmd in XmlParser.CommandsMultiChoice)
            {
                doneGroupHeader = AddInstrControlItems(strDeviceType, XmlParser, alphaSorting, doneGroupHeader,
                    ModuleListItem.ItemTypes.Button, Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoResultBtns, cmd);
            }

            foreach (CSCustomControlCmd cmd in XmlParser.CommandsCustom)
            {
                doneGroupHeader = AddInstrControlItems(strDeviceType, XmlParser, alphaSorting, doneGroupHeader,
                    ModuleListItem.ItemTypes.Button, Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoResultBtns, cmd);
            }

            if (alphaSorting.Count > 0)
            {
                // Items are ordered by group title, then by position inside the group. Items
                // without a group are treated as having an empty title, so they come first.
                alphaSorting.Sort((m1, m2) => {
                    int compareResult = string.Compare(m1.Group ?? string.Empty, m2.Group ?? string.Empty);
                    if (compareResult == 0)
                        compareResult = m1.GroupPos.CompareTo(m2.GroupPos);
                    return compareResult;
                });

                // For example, sorted items (no group, pos 1), ("Pump", 1), ("Pump", 2) become:
                // header, the ungrouped item, a "Pump" sub-header, then the two Pump items.
                result.Add(new ModuleListItem(ModuleListItem.ItemTypes.Button, Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoResultBtns, ModuleListItem.DrawTypes.Header));
                string strGroupName = string.Empty;
                // strGroupName starts empty, so the first item with a group title always opens a
                // sub-header. After that, a new sub-header appears only when the title changes,
                // which relies on the sort above keeping each group together. An item without a
                // group counts as the empty title.
                foreach (ModuleListItem mod in alphaSorting)
                {
                    if (!strGroupName.Equals(mod.Group ?? string.Empty))
                    {
                        strGroupName = mod.Group ?? string.Empty;
                        result.Add(new ModuleListItem(ModuleListItem.ItemTypes.Button, strGroupName, ModuleListItem.DrawTypes.SubHeader));
                    }
                    result.Add(mod);
                }
            }
            #endregion

            // Reset so that the first actual matching the device type adds the actuals header; the
            // same holds for the two sections below.
            doneGroupHeader = false;

            #region actuals
            foreach (CSActual actuals in XmlParser.Actuals)
            {
                doneGroupHeader = AddInstrControlItems(strDeviceType, XmlParser, result, doneGroupHeader,
                    ModuleListItem.ItemTypes.Other, Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoResultActs, actuals);
            }
            #endregion

            doneGroupHeader = false;

            #region statemachines
            foreach (CSStateMachine statemachine in XmlParser.StateMachines)
            {
                doneGroupHeader = AddInstrControlItems(strDeviceType, XmlParser, result, doneGroupHeader,
                    ModuleListItem.ItemTypes.Other, Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoResultSTMs, statemachine);
            }
            #endregion

            doneGroupHeader = false;

            #region signals
            foreach (CSSignal signal in XmlParser.Signals)
            {
                doneGroupHeader = AddInstrControlItems(strDeviceType, XmlParser, result, doneGroupHeader,
                    ModuleListItem.ItemTypes.Other, Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoResultSigs, signal);
            }
            #endregion
        }

        /// <summary>
        /// Adds the item only when its module pattern matches the device type. A header comes
        /// before the first match when none is done yet. It returns the updated flag, which the
        /// caller must pass into the next call.
        /// </summary>
        private bool AddInstrControlItems(string strDeviceType,  ControlScreenParser XmlParser, List<ModuleListItem> result, bool bGroupHeaderDone,
            ModuleListItem.ItemTypes itemType, string strHeaderText, CSStruct item)
        {
            // IsMatch succeeds when the pattern matches anywhere in the type string, unless the
            // pattern itself is anchored. A new Regex is built for every item.
            Regex regex = new Regex(item.ModulePattern);
            if (regex.IsMatch(strDeviceType))
            {
                if (!bGroupHeaderDone)
                {
                    result.Add(new ModuleListItem(itemType, strHeaderText, ModuleListItem.DrawTypes.Header));
                    bGroupHeaderDone = true;
                }
                ModuleListItem newItem = new ModuleListItem(itemType, item.Title);
                AddAdditionalData(newItem, item, XmlParser.ButtonGroups);

                // When the item has a non-null XmlItem property, the entry keeps that object;
                // otherwise it keeps the item itself.
                object val = GetPropertyValue(item, "XmlItem");
                newItem.BusinessObject = val != null ? val : item;

                result.Add(newItem);
                // F99 still contains some commands without title
                if (string.IsNullOrEmpty(newItem.Name) && item is CSCustomControlCmd)
                {
                    CSCustomControlCmd custom = item as CSCustomControlCmd;
                    // An untitled custom command is shown by its object name in angle brackets, so
                    // the entry is not blank.
                    newItem.Name = "<" + custom.XmlItem.ObjectName + ">";
                }
            }
            return bGroupHeaderDone;
        }

        /// <summary>
        /// Follows a dot-separated property path by reflection, one public instance property per
        /// step. It returns null as soon as an object along the way is null or a property is
        /// missing. Steps containing "[" are skipped, so "A.B[0].C" reads C from A's value.
        /// </summary>
        static object GetPropertyValue(object srcobj, string propertyName)
        {
            if (srcobj == null)
                return null;

            object obj = srcobj;
            string[] parts = propertyName.Split(new char[] { '.' });
            foreach (string prop in parts)
            {
                if (obj == null)
                    return null;

                if (prop.Contains("["))
                    continue;

                PropertyInfo pi = obj.GetType().GetProperty(prop);
                if (pi == null)
                    return null;

                obj = pi.GetValue(obj, null);
            }
            return obj;
        }

        /// <summary>
        /// Fills group data and collects firmware, type, option and resident-mode conditions into
        /// DescriptionAdditional, one per line. If any condition is present, " *" is appended to
        /// the name. Only the first group with a matching ID is used; group IDs of zero or below
        /// mean no group.
        /// </summary>
        private void AddAdditionalData(ModuleListItem m, CSStruct instrumentControlItem, List<GroupType> groups)
        {
            bool specialItemConditionInside = false;

            if (instrumentControlItem != null)
            {
                if (groups != null && instrumentControlItem.GroupID > 0)
                {
                    foreach (GroupType group in groups)
                    {
                        if (group.ID == instrumentControlItem.GroupID)
                        {
                            // Group and GroupPos set here are the keys that CopyInstrControlItems
                            // sorts and groups commands by.
                            m.Description = string.Format(Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoResultBtnsGroup, group.Title);
                            m.Group = group.Title;
                            m.GroupPos = instrumentControlItem.GroupPos;
                            break;
                        }
                    }
                }

                // The delimiter goes in before each condition only if text is already there, so
                // two conditions give "MaxFW: x\r\nMinFW: y" with no leading or trailing line
                // break.
                if (!string.IsNullOrEmpty(instrumentControlItem.CheckMaxFW))
                {
                    AddDelimiterIfNecessary(ref m.DescriptionAdditional, true);
                    m.DescriptionAdditional +=
                        Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoItemSpecialConditionMaxFW + ": " + instrumentControlItem.CheckMaxFW;

                    specialItemConditionInside = true;
                }

                if (!string.IsNullOrEmpty(instrumentControlItem.CheckMinFW))
                {
                    AddDelimiterIfNecessary(ref m.DescriptionAdditional, true);
                    m.DescriptionAdditional +=
                        Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoItemSpecialConditionMinFW + ": " + instrumentControlItem.CheckMinFW;

                    specialItemConditionInside = true;
                }

                if (!string.IsNullOrEmpty(instrumentControlItem.CheckOTYPE))
                {
                    AddDelimiterIfNecessary(ref m.DescriptionAdditional, true);
                    m.DescriptionAdditional +=
                        Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoItemSpecialConditionOTYP + ": " + instrumentControlItem.CheckOTYPE;

                    specialItemConditionInside = true;
                }

                if (!string.IsNullOrEmpty(instrumentControlItem.CheckOPT))
                {
                    AddDelimiterIfNecessary(ref m.DescriptionAdditional, true);
                    m.DescriptionAdditional +=
                        Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoItemSpecialConditionOPT + ": " + instrumentControlItem.CheckOPT;

                    specialItemConditionInside = true;
                }

                if (instrumentControlItem.ResidentMode)
                {
                    AddDelimiterIfNecessary(ref m.DescriptionAdditional, true);
                    m.DescriptionAdditional += Agilent.InstrDiag.DiagInfoApp.Resources.Strings.DiagInfoItemSpecialConditionResident;
                    specialItemConditionInside = true;
                }
            }

            if (specialItemConditionInside)
            {
                m.NameAdditional = " *";
            }
        }

        /// <summary>
        /// Appends a line break, or ", " when newLine is false, only to non-empty text. For
        /// example, "" stays "" and "A" becomes "A\r\n".
        /// </summary>
        private static void AddDelimiterIfNecessary(ref string strObj, bool newLine)
        {
            if (!string.IsNullOrEmpty(strObj))
            {
                if (newLine)
                    strObj += "\r\n";
                else
                    strObj += ", ";
            }
        }
        #endregion

        #region helper methods
        /// <summary>
        /// Archived files are embedded resources under the Resources namespace prefix. The
        /// existence check opens a resource stream only to test it for null.
        /// </summary>
        private bool ArchiveFileExists(string fileName)
        {
            return (Assembly.GetExecutingAssembly().GetManifestResourceStream("Agilent.InstrDiag.DiagInfoApp.Resources." + fileName) != null);
        }

        private Stream ArchiveFileStream(string fileName)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("Agilent.InstrDiag.DiagInfoApp.Resources." + fileName);
        }
        #endregion
    }
}
