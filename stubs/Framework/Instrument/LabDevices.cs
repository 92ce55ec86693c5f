// Stand-ins for lab devices outside the instrument that the test procedures use: the USB valve
// (a plain stand-in that keeps its state), the instrument I/O to a multimeter (a line-based text
// connection over TCP, address "TCPIP::<host>::<port>::SOCKET"), and the interface of a test that
// brings its own panel.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Agilent.LabDeviceToolkit.Common
{
    /// <summary>An external valve on a USB port; this stand-in only keeps its state.</summary>
    public class USBValve
    {
        public bool Connected { get; private set; }

        public bool Connect()
        {
            Connected = true;
            return true;
        }

        public void Disconnect()
        {
            Connected = false;
        }

        public void Activate()
        {
        }

        public void Deactivate()
        {
        }
    }
}

namespace Agilent.LabDeviceToolkit.UIControls
{
    /// <summary>A test that shows its own panel while it runs.</summary>
    public interface ICustomUI
    {
        UserControl CustomUI { get; }
    }
}

namespace Agilent.TMFramework.InstrumentIO
{
    /// <summary>Text I/O to an instrument at an address; this stand-in speaks over TCP sockets.</summary>
    public class DirectIO : IDisposable
    {
        private readonly TcpClient client;
        private readonly StreamReader reader;
        private readonly StreamWriter writer;

        public DirectIO(string address, bool lockInstrument)
        {
            Match m = Regex.Match(address, "^TCPIP\\d*::([^:]+)::(\\d+)::SOCKET$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new IOException("No instrument I/O for the address " + address);
            client = new TcpClient(m.Groups[1].Value, int.Parse(m.Groups[2].Value));
            reader = new StreamReader(client.GetStream());
            writer = new StreamWriter(client.GetStream());
        }

        public bool AutoFlush
        {
            set { writer.AutoFlush = value; }
        }

        public void WriteLine(string command)
        {
            writer.WriteLine(command);
        }

        public string Read()
        {
            return reader.ReadLine();
        }

        public void Dispose()
        {
            client.Close();
        }

        /// <summary>Drops what the instrument sent and was not read.</summary>
        public void Clear()
        {
            while (client.Available > 0)
                client.GetStream().Read(new byte[client.Available], 0, client.Available);
            reader.DiscardBufferedData();
            writer.Flush();
        }
    }
}
