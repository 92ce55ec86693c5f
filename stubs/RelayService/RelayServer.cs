// Stand-in for the relay service: its control port answers the relay screen's line protocol,
// each command a line, each reply ending with the prompt ">":
//   (on connect)      the greeting: service name, revision and host
//   /                 the configuration as text
//   \ (or \\)         the configuration as XML, Base64 encoded
//   R! port>address[:port];...   sets the mappings (listen port to instrument address, port 9100
//                                when none is given); "R! ;" clears them
// Each mapping's listen port passes every connection on to its instrument address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace RelayService
{
    public class RelayServer
    {
        public const string ServiceName = "Agilent Lab Advisor Relay Service";
        public const string Revision = "A.01.01";
        private const int DefaultInstrumentPort = 9100;

        private class Session
        {
            public bool Active;
            public DateTime Started;
            public string ControllerSideSocket;
        }

        private class Mapping
        {
            public int ListenPort;
            public string Address;
            public int Port;
            public TcpListener Listener;
            public readonly List<Session> Sessions = new List<Session>();
        }

        private readonly string hostName;
        private readonly DateTime started = DateTime.Now;
        private readonly List<Mapping> mappings = new List<Mapping>();
        private TcpListener control;

        public RelayServer(string hostName)
        {
            this.hostName = hostName;
        }

        public int ControlPort { get; private set; }

        /// <summary>Listens on the control port (0: a free one).</summary>
        public void Start(int controlPort)
        {
            control = new TcpListener(IPAddress.Any, controlPort);
            control.Start();
            ControlPort = ((IPEndPoint)control.LocalEndpoint).Port;
            Accept(control, ServeControl);
        }

        public void Stop()
        {
            control.Stop();
            lock (mappings)
            {
                foreach (Mapping mapping in mappings)
                    mapping.Listener.Stop();
                mappings.Clear();
            }
        }

        private static void Accept(TcpListener listener, Action<TcpClient> serve)
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        private void ServeControl(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    Write(stream, ServiceName + " " + Revision + " on " + hostName);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        Write(stream, Answer(line.Trim()));
                }
                catch (IOException) { }
            }
        }

        private static void Write(NetworkStream stream, string reply)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r\n>");
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The reply to one command line, without the prompt.</summary>
        public string Answer(string command)
        {
            if (command == "/")
                return PlainConfiguration();
            if (command.StartsWith("\\"))
                return Convert.ToBase64String(Encoding.ASCII.GetBytes(XmlConfiguration()));
            if (command.StartsWith("R!"))
                return SetMappings(command.Substring(2));
            return "Unknown command '" + command + "'. Commands: /, \\, R! port>address[:port];...";
        }

        private string PlainConfiguration()
        {
            StringBuilder text = new StringBuilder();
            text.Append("\r\nHost " + hostName + "\r\nRevision " + Revision + "\r\nStarted " + started.ToString("yyyy-MM-dd HH:mm:ss"));
            lock (mappings)
            {
                foreach (Mapping mapping in mappings)
                    text.Append("\r\nPort " + mapping.ListenPort + " to " + mapping.Address + ":" + mapping.Port + ", " + mapping.Sessions.Count(s => s.Active) + " active");
            }
            return text.ToString();
        }

        private string XmlConfiguration()
        {
            XElement root = new XElement("RelayServiceConfig",
                new XAttribute("SchemaRevision", 2),
                new XAttribute("HostName", hostName),
                new XAttribute("ServiceRevision", Revision),
                new XAttribute("Started", started));
            lock (mappings)
            {
                foreach (Mapping mapping in mappings)
                {
                    root.Add(new XElement("Connection",
                        new XAttribute("ListenAddress", IPAddress.Any.ToString()),
                        new XAttribute("ListenPort", mapping.ListenPort),
                        new XAttribute("RelayAddress", mapping.Address),
                        new XAttribute("RelayPort", mapping.Port),
                        mapping.Sessions.Select(s => new XElement("Relay",
                            new XAttribute("Active", s.Active),
                            new XAttribute("Started", s.Started),
                            new XAttribute("ControllerSideSocket", s.ControllerSideSocket)))));
                }
            }
            return new XDeclaration("1.0", "us-ascii", null) + "\r\n" + root;
        }

        /// <summary>
        /// Sets the mappings from "port>address[:port];...": all of them or, when one is invalid
        /// or its port cannot be opened, none. Mappings that keep their port keep their sessions.
        /// </summary>
        public string SetMappings(string list)
        {
            List<Mapping> wanted = new List<Mapping>();
            foreach (string entry in list.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] portAndAddress = entry.Trim().Split('>');
                int listenPort;
                if (portAndAddress.Length != 2 || !int.TryParse(portAndAddress[0], out listenPort) || listenPort < 1 || listenPort > 65535 || listenPort == ControlPort)
                    return "ERROR invalid port in '" + entry + "'";
                if (wanted.Any(m => m.ListenPort == listenPort))
                    return "ERROR port " + listenPort + " is given twice";
                string[] addressAndPort = portAndAddress[1].Trim().Split(':');
                int port = DefaultInstrumentPort;
                if (addressAndPort[0].Length == 0 || addressAndPort.Length > 2 || (addressAndPort.Length == 2 && !int.TryParse(addressAndPort[1], out port)))
                    return "ERROR invalid address in '" + entry + "'";
                wanted.Add(new Mapping { ListenPort = listenPort, Address = addressAndPort[0], Port = port });
            }
            lock (mappings)
            {
                List<Mapping> opened = new List<Mapping>();
                foreach (Mapping mapping in wanted)
                {
                    Mapping kept = mappings.Find(m => m.ListenPort == mapping.ListenPort);
                    if (kept != null)
                    {
                        mapping.Listener = kept.Listener;
                        mapping.Sessions.AddRange(kept.Sessions);
                        continue;
                    }
                    try
                    {
                        mapping.Listener = new TcpListener(IPAddress.Any, mapping.ListenPort);
                        mapping.Listener.Start();
                        opened.Add(mapping);
                    }
                    catch (SocketException ex)
                    {
                        opened.ForEach(m => m.Listener.Stop());
                        return "ERROR port " + mapping.ListenPort + ": " + ex.Message;
                    }
                }
                foreach (Mapping old in mappings)
                {
                    if (!wanted.Any(m => m.ListenPort == old.ListenPort))
                        old.Listener.Stop();
                }
                mappings.Clear();
                mappings.AddRange(wanted);
                foreach (Mapping mapping in opened)
                {
                    int listenPort = mapping.ListenPort;
                    Accept(mapping.Listener, client => Pass(listenPort, client));
                }
            }
            return "OK " + wanted.Count + " mappings";
        }

        /// <summary>Passes a controller's connection on to the instrument its listen port maps to now.</summary>
        private void Pass(int listenPort, TcpClient controller)
        {
            Mapping mapping;
            Session session = new Session { Active = true, Started = DateTime.Now, ControllerSideSocket = controller.Client.RemoteEndPoint.ToString() };
            lock (mappings)
            {
                mapping = mappings.Find(m => m.ListenPort == listenPort);
                if (mapping != null)
                    mapping.Sessions.Add(session);
            }
            try
            {
                if (mapping == null)
                    return;
                using (TcpClient instrument = new TcpClient(mapping.Address, mapping.Port))
                {
                    Thread back = new Thread(() => Copy(instrument, controller)) { IsBackground = true };
                    back.Start();
                    Copy(controller, instrument);
                    back.Join();
                }
            }
            catch (SocketException) { }
            finally
            {
                session.Active = false;
                controller.Close();
            }
        }

        /// <summary>Copies from one side to the other until either closes, then closes both.</summary>
        private static void Copy(TcpClient from, TcpClient to)
        {
            try
            {
                from.GetStream().CopyTo(to.GetStream());
            }
            catch (Exception) { }
            from.Close();
            to.Close();
        }
    }
}
