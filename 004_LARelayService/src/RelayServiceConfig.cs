using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace LARelayService
{
    /// <summary>
    /// The configuration that a relay service reports in XML: its host, revision and start time,
    /// and a Connection per listen port with the Relay sessions passed on through it.
    /// </summary>
    [XmlRoot("RelayServiceConfig")]
    public class RelayServiceConfig
    {
        public RelayServiceConfig()
        {
            Connection = new List<Connection>();
            HostName = "";
            ServiceRevision = "";
        }

        /// <summary>Reads the XML that the relay service sends for the "\" request.</summary>
        public static RelayServiceConfig LoadXml(Stream stream)
        {
            return (RelayServiceConfig)new XmlSerializer(typeof(RelayServiceConfig)).Deserialize(stream);
        }

        [XmlAttribute]
        public int SchemaRevision { get; set; }

        [XmlAttribute]
        public string HostName { get; set; }

        /// <summary>The service's revision as it names it, e.g. "A.01.01".</summary>
        [XmlAttribute]
        public string ServiceRevision { get; set; }

        /// <summary>The revision's numbers, e.g. "01.01" of "A.01.01".</summary>
        public string ServiceRevisionNumbersOnly
        {
            get
            {
                Match numbers = Regex.Match(ServiceRevision ?? "", @"\d+(\.\d+)*");
                return numbers.Success ? numbers.Value : ServiceRevision;
            }
        }

        [XmlAttribute]
        public DateTime Started { get; set; }

        [XmlElement("Connection")]
        public List<Connection> Connection { get; set; }
    }

    /// <summary>A listen port of the relay service and the instrument address it passes on to.</summary>
    public class Connection
    {
        public Connection()
        {
            ListenAddress = "";
            RelayAddress = "";
            RelayPort = 9100;
            Relay = new List<Relay>();
        }

        [XmlAttribute]
        public string ListenAddress { get; set; }

        [XmlAttribute]
        public int ListenPort { get; set; }

        [XmlAttribute]
        public string RelayAddress { get; set; }

        [XmlAttribute]
        public int RelayPort { get; set; }

        /// <summary>True for a connection added on screen and not yet on the relay service.</summary>
        [XmlIgnore]
        public bool Virtual { get; set; }

        [XmlElement("Relay")]
        public List<Relay> Relay { get; set; }
    }

    /// <summary>A controller's session passed on through a listen port.</summary>
    public class Relay
    {
        [XmlAttribute]
        public bool Active { get; set; }

        [XmlAttribute]
        public DateTime Started { get; set; }

        /// <summary>The controller's end of the session, "address:port".</summary>
        [XmlAttribute]
        public string ControllerSideSocket { get; set; }
    }
}
