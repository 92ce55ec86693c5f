// Stand-in for the host's LC/CE instrument add-on: it keeps each device record as a plain XML file.
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Agilent.InstrDiag.Common;

namespace Agilent.InstrDiag.LcAddon
{
    /// <summary>
    /// Stores a device record as XML and reads it back. SaveLabDevice writes a LabDevice element
    /// with type and serial, plus one Result child for each result if the device is an LcDevice.
    /// Times are written in round-trip ("o") format so that LoadLabDevice restores them exactly.
    /// </summary>
    public class LcAddonInstrument : IAddonInstrument
    {
        public string AddonName { get { return "Agilent LC/CE"; } }

        /// <summary>Reads a device record (plain XML, as SaveLabDevice writes it).</summary>
        public ILabDevice LoadLabDevice(Stream stream)
        {
            XElement root = XDocument.Load(stream).Root;
            LcDevice device = new LcDevice((string)root.Attribute("type"), (string)root.Attribute("serial"));
            foreach (XElement e in root.Elements("Result"))
            {
                LogResult result = new LogResult();
                result.DeviceType = device.Type;
                result.DeviceSerial = device.Serial;
                result.LogType = (string)e.Attribute("type");
                result.Title = (string)e.Attribute("title");
                result.Result = (string)e.Attribute("status");
                result.TimeStamp = DateTime.Parse((string)e.Attribute("time"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                result.FilePath = (string)e.Attribute("file");
                result.InstrumentResult = (bool)e.Attribute("instrument");
                device.AddResult(result);
            }
            return device;
        }

        public ILabDevice CreateLabDevice(string type, string serial)
        {
            return new LcDevice(type, serial);
        }

        /// <summary>Writes the device record, with every result it holds, to a new stream.</summary>
        public Stream SaveLabDevice(ILabDevice device)
        {
            XElement root = new XElement("LabDevice", new XAttribute("type", device.Type), new XAttribute("serial", device.Serial));
            LcDevice lcDevice = device as LcDevice;
            if (lcDevice != null)
            {
                foreach (LogResult result in lcDevice.Results)
                    root.Add(new XElement("Result",
                        new XAttribute("type", result.LogType ?? string.Empty),
                        new XAttribute("title", result.Title ?? string.Empty),
                        new XAttribute("status", result.Result ?? string.Empty),
                        new XAttribute("time", result.TimeStamp.ToString("o", CultureInfo.InvariantCulture)),
                        new XAttribute("file", result.FilePath ?? string.Empty),
                        new XAttribute("instrument", result.InstrumentResult)));
            }
            MemoryStream stream = new MemoryStream();
            new XDocument(root).Save(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
