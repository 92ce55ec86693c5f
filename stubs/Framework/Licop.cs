// Stand-in for the instrument connection library (Agilent.Licop): connects to an instrument's
// LAN port (address "host" or "host:port", port 9100 when none is given) and asks it for its
// modules. The simulated instrument behind it is InstrumentServer.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Agilent.Licop
{
    /// <summary>A module that the instrument reports.</summary>
    public class Module
    {
        public Module(string type, string serial)
        {
            Type = type;
            Serial = serial;
        }
        public string Type { get; private set; }
        public string Serial { get; private set; }
    }

    public class Instrument
    {
        private const int DefaultPort = 9100;
        private readonly int replyTimeout;
        private TcpClient client;
        private StreamReader reader;

        /// <param name="replyTimeout">milliseconds to wait for a reply</param>
        /// <param name="eventTimeout">milliseconds to wait for an event (no events here)</param>
        public Instrument(int replyTimeout, int eventTimeout)
        {
            this.replyTimeout = replyTimeout;
        }

        public bool IsConnected
        {
            get { return client != null && client.Connected; }
        }

        /// <summary>Connects to "host" or "host:port" within timeout milliseconds.</summary>
        public void Connect(string address, int timeout)
        {
            string host = address;
            int port = DefaultPort;
            int colon = address.LastIndexOf(':');
            if (colon > 0 && int.TryParse(address.Substring(colon + 1), out port))
                host = address.Substring(0, colon);
            else
                port = DefaultPort;
            client = new TcpClient();
            if (!client.ConnectAsync(host, port).Wait(timeout))
            {
                client.Close();
                throw new TimeoutException("No connection to " + address + " within " + timeout + " ms");
            }
            client.ReceiveTimeout = replyTimeout;
            reader = new StreamReader(client.GetStream(), Encoding.ASCII);
        }

        /// <summary>Asks the instrument for its modules; false when it gives no module list.</summary>
        public bool TryCreateModules(out Module[] modules)
        {
            List<Module> found = new List<Module>();
            modules = found.ToArray();
            byte[] request = Encoding.ASCII.GetBytes("MODULES?\r\n");
            client.GetStream().Write(request, 0, request.Length);
            string line;
            while ((line = reader.ReadLine()) != null && line.Trim() != "END")
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 3 || words[0] != "MODULE")
                    return false;
                found.Add(new Module(words[1], words[2]));
            }
            modules = found.ToArray();
            return line != null;
        }

        public void Disconnect()
        {
            if (client != null)
                client.Close();
            client = null;
        }
    }
}
