// Stand-in for the instrument control screen library: its configuration of buttons, commands,
// actuals, state machines and signals per module, read from a plain XML file with a schema
// (see README, "Stand-ins"). The current configuration is the file
// ControlScreenConfig.xml in the host's data folder; the schema is embedded in this assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Agilent.InstrDiag.Common;

namespace Agilent.LabDeviceToolkit.LC.InstrumentControlScreen
{
    public static class InstrCtrlScreen
    {
        public const string ConfigFileName = "ControlScreenConfig.xml";

        /// <summary>The current configuration: ControlScreenConfig.xml of the data folder, else null.</summary>
        public static Stream GetEmbeddedControlScreenConfigXML()
        {
            string path = Path.Combine(AppSet.GetAppPath(), ConfigFileName);
            return File.Exists(path) ? new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) : null;
        }

        /// <summary>The schema of the configuration.</summary>
        public static Stream GetEmbeddedControlScreenConfigXSD()
        {
            return typeof(InstrCtrlScreen).Assembly.GetManifestResourceStream("ControlScreenConfig.xsd");
        }
    }

    /// <summary>A button group of the control screen.</summary>
    public class GroupType
    {
        public int ID { get; set; }
        public string Title { get; set; }
    }

    /// <summary>An item of the control screen: for the modules whose type matches ModulePattern (a regular expression).</summary>
    public abstract class CSStruct
    {
        public string Title { get; set; }
        public string ModulePattern { get; set; }
        public string Level { get; set; }
        public int GroupID { get; set; }
        public int GroupPos { get; set; }
        public string CheckMinFW { get; set; }
        public string CheckMaxFW { get; set; }
        public string CheckOTYPE { get; set; }
        public string CheckOPT { get; set; }
        public bool ResidentMode { get; set; }
    }

    public class CSButton : CSStruct { }
    public class CSControlCmd : CSStruct { }
    public class CSComplexCmd : CSStruct { }
    public class CSMultiChoiceCmd : CSStruct { }
    public class CSActual : CSStruct { }
    public class CSStateMachine : CSStruct { }
    public class CSSignal : CSStruct { }

    /// <summary>The object that a custom command opens.</summary>
    public class CustomControlType
    {
        public string ObjectName { get; set; }
    }

    public class CSCustomControlCmd : CSStruct
    {
        public CustomControlType XmlItem { get; set; }
    }

    /// <summary>Reads a configuration: the items of the parser's product level and the lower ones.</summary>
    public class ControlScreenParser
    {
        private static readonly List<string> levels = new List<string> { "Lite", "Full", "CE" };
        private readonly int level;

        public ControlScreenParser(string productLevel)
        {
            level = levels.IndexOf(productLevel);
            Buttons = new List<CSButton>();
            Commands = new List<CSControlCmd>();
            CommandsComplex = new List<CSComplexCmd>();
            CommandsMultiChoice = new List<CSMultiChoiceCmd>();
            CommandsCustom = new List<CSCustomControlCmd>();
            Actuals = new List<CSActual>();
            StateMachines = new List<CSStateMachine>();
            Signals = new List<CSSignal>();
            ButtonGroups = new List<GroupType>();
        }

        public List<CSButton> Buttons { get; private set; }
        public List<CSControlCmd> Commands { get; private set; }
        public List<CSComplexCmd> CommandsComplex { get; private set; }
        public List<CSMultiChoiceCmd> CommandsMultiChoice { get; private set; }
        public List<CSCustomControlCmd> CommandsCustom { get; private set; }
        public List<CSActual> Actuals { get; private set; }
        public List<CSStateMachine> StateMachines { get; private set; }
        public List<CSSignal> Signals { get; private set; }
        public List<GroupType> ButtonGroups { get; private set; }

        /// <summary>Reads the configuration, checked against the schema when bValidate is set; false when it is not valid.</summary>
        public bool ReadXMLCommandSet(Stream xml, Stream xsd, bool bValidate)
        {
            XmlReaderSettings settings = new XmlReaderSettings { XmlResolver = null, DtdProcessing = DtdProcessing.Prohibit };
            if (bValidate)
            {
                settings.Schemas.Add(XmlSchema.Read(xsd, null));
                settings.ValidationType = ValidationType.Schema;
            }
            XElement root;
            try
            {
                using (XmlReader reader = XmlReader.Create(xml, settings))
                    root = XDocument.Load(reader).Root;
            }
            catch (XmlException) { return false; }
            catch (XmlSchemaException) { return false; }

            foreach (XElement e in root.Elements("Group"))
                ButtonGroups.Add(new GroupType { ID = (int)e.Attribute("id"), Title = (string)e.Attribute("title") });
            foreach (XElement e in root.Elements())
            {
                switch (e.Name.LocalName)
                {
                    case "Button": Add(Buttons, e); break;
                    case "Command": Add(Commands, e); break;
                    case "ComplexCommand": Add(CommandsComplex, e); break;
                    case "MultiChoiceCommand": Add(CommandsMultiChoice, e); break;
                    case "CustomCommand":
                        CSCustomControlCmd custom = Add(CommandsCustom, e);
                        if (custom != null)
                            custom.XmlItem = new CustomControlType { ObjectName = (string)e.Attribute("object") };
                        break;
                    case "Actual": Add(Actuals, e); break;
                    case "StateMachine": Add(StateMachines, e); break;
                    case "Signal": Add(Signals, e); break;
                }
            }
            return true;
        }

        /// <summary>Adds the item when its level (default Lite) is not above the parser's.</summary>
        private T Add<T>(List<T> list, XElement e) where T : CSStruct, new()
        {
            string itemLevel = (string)e.Attribute("level") ?? levels[0];
            if (levels.IndexOf(itemLevel) > level)
                return null;
            T item = new T
            {
                Title = (string)e.Attribute("title"),
                ModulePattern = (string)e.Attribute("module"),
                Level = itemLevel,
                GroupID = (int?)e.Attribute("group") ?? 0,
                GroupPos = (int?)e.Attribute("pos") ?? 0,
                CheckMinFW = (string)e.Attribute("minFW"),
                CheckMaxFW = (string)e.Attribute("maxFW"),
                CheckOTYPE = (string)e.Attribute("otype"),
                CheckOPT = (string)e.Attribute("opt"),
                ResidentMode = (bool?)e.Attribute("resident") ?? false,
            };
            list.Add(item);
            return item;
        }
    }
}
