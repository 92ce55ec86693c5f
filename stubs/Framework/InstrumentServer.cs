// Stand-in for an instrument's LAN face: the simulated instrument answers on a TCP port with the
// modules that its device file declares (see README, "The device file"). The Agilent.Licop
// stand-in (Licop.cs) talks to it; one request a line:
//   MODULES?   ->   one line "MODULE <type> <serial> <firmware>" a module, then "END"
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Agilent.LabDeviceToolkit
{
    public class InstrumentServer
    {
        private readonly DeviceFile device;
        private TcpListener listener;

        public InstrumentServer(DeviceFile device)
        {
            this.device = device;
        }

        /// <summary>The port it listens on once started.</summary>
        public int Port { get; private set; }

        /// <summary>Listens on the port (0: a free one) and answers each client on its own thread.</summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "InstrumentServer" }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        byte[] reply = Encoding.ASCII.GetBytes(Answer(line.Trim()));
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>The reply to one request line.</summary>
        public string Answer(string request)
        {
            if (!request.Equals("MODULES?", StringComparison.OrdinalIgnoreCase))
                return "ERROR unknown request " + request + "\r\n";
            StringBuilder reply = new StringBuilder();
            foreach (DeviceRule rule in device.Rules("module"))
            {
                if (rule.Words.Length >= 2)
                    reply.Append("MODULE " + rule.Words[0] + " " + rule.Words[1] + " " + (rule.Words.Length > 2 ? rule.Words[2] : "") + "\r\n");
            }
            return reply.Append("END\r\n").ToString();
        }
    }
}
