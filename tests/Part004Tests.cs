/*
 * Drives the relay service screen end to end through Windows Forms. The constructor starts an
 * InstrumentServer and a RelayServer on ports the OS picks, and writes a fresh temp folder whose
 * LARelayServiceApp.txt holds the relay's address. Dispose closes the window, stops both servers
 * and deletes the folder. Open points AppSet.AppPath at that folder, creates and shows the screen
 * through Host.AppLoader, and pumps messages until every visible RelayUI has loaded. Tests then
 * find controls by name, click them, and check the controls, UIController.Instance.StatusText, the
 * relay's replies and the saved address file. Modal dialogs block the click that opens them, so
 * Answer acts on them from a UI timer inside their own message loop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;
using Agilent.InstrDiag.Ctrl;
using Agilent.LabDeviceToolkit;
using LARelayService;
using RelayService;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The relay service screen as the Host opens it, against the relay service stand-in and the
    /// simulated instrument started here on loopback ports.
    /// </summary>
    public class Part004Tests : IDisposable
    {
        private readonly InstrumentServer instrument;
        private readonly RelayServer relay;
        private readonly string data;
        private Form window;

        public Part004Tests()
        {
            // The two modules parsed here are what
            // TestAllPassesWithTheInstrumentsModulesAndFailsWithoutAnInstrument expects to find in
            // the test details, as G1311A:DEAB001 and G1315D:DEAC002.
            instrument = new InstrumentServer(DeviceFile.Parse(new[] { "module G1311A DEAB001 B.07.01", "module G1315D DEAC002" }));
            // Port 0 lets the OS choose a free port, which is read back through instrument.Port
            // (and relay.ControlPort for the relay below).
            instrument.Start(0);
            // "relayhost" is the host name that the tests expect from RelayConfiguration.HostName
            // and in the CSV export.
            relay = new RelayServer("relayhost");
            relay.Start(0);
            // A new GUID folder for each test keeps one test's saved relays and CSV files away
            // from every other test.
            data = Path.Combine(Path.GetTempPath(), "part004-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            // One relay address, so each test that opens the screen without rewriting this file
            // sees exactly one relay, which Relays(...).Single() relies on.
            File.WriteAllLines(Path.Combine(data, "LARelayServiceApp.txt"), new[] { RelayAddress });
        }

        public void Dispose()
        {
            // Several tests close the window themselves so the screen writes its relays file; the
            // check skips a second Close on a form that is already disposed.
            if (window != null && !window.IsDisposed)
                window.Close();
            relay.Stop();
            instrument.Stop();
            // The recursive delete also removes CSV files that tests export into this folder.
            Directory.Delete(data, true);
        }

        /// <summary>
        /// Both addresses use the "host:port" form that the screen stores in its file and shows in
        /// its controls.
        /// </summary>
        private string RelayAddress { get { return "localhost:" + relay.ControlPort; } }
        private string InstrumentAddress { get { return "localhost:" + instrument.Port; } }

        /// <summary>
        /// Static, so it is shared by every test instance in the process: a port handed out once is
        /// never handed out again, even after its listener has been released.
        /// </summary>
        private static readonly HashSet<int> handedOut = new HashSet<int>();

        /// <summary>A port that no listener holds now and that no other call has handed out.</summary>
        private static int FreePort()
        {
            while (true)
            {
                // Binding port 0 makes the OS pick a port that is free at this moment. The
                // listener is stopped at once so the code under test can bind the port. If the OS
                // hands back a port already in the set, the loop asks again.
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                if (handedOut.Add(port))
                    return port;
            }
        }

        /// <summary>Creates the screen as the Host does, shows it and waits for its relays to be read.</summary>
        private LARelayServiceApp Open()
        {
            // The screen looks for its relays file under this path, so it finds the one the
            // constructor wrote.
            AppSet.AppPath = data;
            LARelayServiceApp screen = (LARelayServiceApp)Host.AppLoader.Create(Host.AppLoader.Find("LARelayServiceApp"));
            // The returned Form is kept in the window field so tests and Dispose can close it;
            // tests read the relays file only after closing it.
            window = Host.AppLoader.Open(screen);
            window.Show();
            // Relay loading finishes on later UI messages, so Until pumps them. All is true on an
            // empty list, so a screen that lists no relays returns at once.
            Until(() => Relays(screen).All(Loaded));
            return screen;
        }

        /// <summary>True once the relay control shows what it read from its relay.</summary>
        private static bool Loaded(RelayUI relayUI)
        {
            // An enabled Test All button is the sign that the relay's configuration has been read.
            return Find<Button>(relayUI, "btnTestAll").Enabled;
        }

        private static List<RelayUI> Relays(LARelayServiceApp screen)
        {
            return Find<Panel>(screen, "panelRelays").Controls.OfType<RelayUI>().Where(r => r.Visible).ToList();
        }

        private static List<RelayUIPortToIP> Rows(RelayUI relayUI)
        {
            // Rows are sorted by the port text, so "10000" comes before "9100"; tests that compare
            // ports sort their expected values as strings too.
            return Find<Panel>(relayUI, "panelPorts").Controls.OfType<RelayUIPortToIP>().Where(r => r.Visible).OrderBy(r => r.Port).ToList();
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Controls.Find with true searches every nested child. Single fails the test if the
            // name is missing or occurs twice.
            return (T)parent.Controls.Find(name, true).Single();
        }

        private static void Click(Control parent, string name)
        {
            Find<Button>(parent, name).PerformClick();
            // DoEvents runs the messages the click handler queued, such as layout changes, before
            // the test reads the controls.
            Application.DoEvents();
        }

        private static void Until(Func<bool> done)
        {
            // A 20-second deadline. Each poll pumps messages and then sleeps 20 ms, so UI-thread
            // work such as relay loading can go on between checks.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Answers the modal dialogs that the action opens: step runs on each timer tick with the
        /// dialog open on top until it returns true; after 20 s the dialogs are closed anyway.
        /// </summary>
        private static void Answer(Action open, Func<Form, bool> step)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            bool timedOut = false;
            // A Windows Forms timer raises Tick on the UI thread, and it keeps firing inside the
            // modal loop of ShowDialog. That is how step runs while open() is still blocked.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // The last visible modal form in OpenForms is the dialog opened most recently,
                    // for example a message box shown on top of another dialog.
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                    if (dialog == null)
                        return;
                    // The timer is stopped before step runs so that a step that pumps messages
                    // (Click calls DoEvents) or opens another dialog cannot re-enter this handler.
                    timer.Stop();
                    // Past the deadline, the timer closes one modal dialog per tick and keeps
                    // running, so stacked dialogs are all closed and open() can return to the
                    // assertion below.
                    if (DateTime.Now > end)
                    {
                        timedOut = true;
                        dialog.Close();
                        timer.Start();
                    }
                    else if (!step(dialog))
                        timer.Start();
                };
                timer.Start();
                // open() returns only when its dialog is closed; the timer is then disposed by the
                // using block.
                open();
            }
            Assert.False(timedOut, "a dialog was not answered");
        }

        /// <summary>Types the path into an open or save file dialog and presses its Open/Save button.</summary>
        private static void ChooseFile(Form dialog, string path)
        {
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // Reflection reads the file dialog form's private "owner" field to get the FileDialog.
            // It then sets that dialog's private file name box and clicks its Open/Save button. If
            // any of these private names differs in the Windows Forms runtime, GetField returns
            // null and the test fails with a NullReferenceException.
            object fileDialog = dialog.GetType().GetField("owner", flags).GetValue(dialog);
            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", flags).GetValue(fileDialog)).Text = path;
            ((Button)typeof(FileDialog).GetField("openSaveButton", flags).GetValue(fileDialog)).PerformClick();
        }

        /// <summary>
        /// A server that greets every client with this line and the prompt, then answers each line
        /// it is sent with the prompt after it (no answers: it sends nothing more); a client stays
        /// connected until it leaves.
        /// </summary>
        private static TcpListener Greeter(string greeting, string prompt = ">", Func<string, string> answer = null)
        {
            // Port 0 gives each Greeter its own free port, which callers read from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            List<TcpClient> clients = new List<TcpClient>();
            // A background thread, so an unstopped greeter does not keep the test process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        clients.Add(client);
                        NetworkStream stream = client.GetStream();
                        // Nothing follows the prompt. With an empty prompt, the client gets the
                        // greeting line and then nothing more.
                        byte[] bytes = Encoding.ASCII.GetBytes(greeting + "\r\n" + prompt);
                        stream.Write(bytes, 0, bytes.Length);
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        // When answer is null, nothing is read, so the thread goes straight back
                        // to AcceptTcpClient and the client stays connected. When answer is given,
                        // clients are served one at a time: the next one is accepted only after
                        // this one disconnects and ReadLine returns null.
                        for (string line; answer != null && (line = reader.ReadLine()) != null; )
                        {
                            // Each reply ends with CRLF and ">", whatever prompt the greeting
                            // used.
                            bytes = Encoding.ASCII.GetBytes(answer(line) + "\r\n>");
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (SocketException) { }
                catch (IOException) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ScreenShowsEachSavedRelayWithItsMappingsHostnameAndStatus()
        {
            // Sorted as strings so the expected order matches the order that Rows returns.
            string[] ports = new[] { FreePort().ToString(), FreePort().ToString() }.OrderBy(p => p).ToArray();
            // Mappings are written as "port>address" pairs separated by ";". The second pair maps
            // to a host name that has no port.
            relay.SetMappings(ports[0] + ">" + InstrumentAddress + ";" + ports[1] + ">instrument2");
            RelayUI relayUI = Relays(Open()).Single();
            Assert.Equal(RelayAddress, relayUI.RelayAddress);
            Assert.Equal("relayhost", relayUI.RelayConfiguration.HostName);
            Assert.Equal("Relay service connected", relayUI.RelayStatus);
            Assert.Equal(ports, Rows(relayUI).Select(r => r.Port));
            Assert.Equal(new[] { InstrumentAddress, "instrument2" }, Rows(relayUI).Select(r => r.DeviceAddress));
            // A negative Top would place a row above the visible area of its relay's panel.
            Assert.All(Rows(relayUI), r => Assert.True(r.Top >= 0, "a row lies outside its relay's panel"));
            // The window's client area in screen coordinates. Each row's Remove button must lie
            // inside its row and, once converted to screen coordinates, inside this area.
            Rectangle shown = window.RectangleToScreen(window.ClientRectangle);
            Assert.All(Rows(relayUI), r => Assert.True(r.ClientRectangle.Contains(Find<Button>(r, "btnRemove").Bounds)
                && shown.Contains(r.RectangleToScreen(Find<Button>(r, "btnRemove").Bounds)), "a row's Remove button lies outside its row or the window"));
        }

        [Fact]
        public void AddRelayConnectsAndOkAddsTheAddress()
        {
            LARelayServiceApp screen = Open();
            RelayServer second = new RelayServer("second");
            second.Start(0);
            string info = null;
            // The step fills in the new relay's address, connects, captures the reply text, and
            // accepts with OK in a single pass.
            Answer(() => Click(screen, "btnAddRelay"), dialog =>
            {
                Find<TextBox>(dialog, "txtRelayAddress").Text = "localhost:" + second.ControlPort;
                Click(dialog, "btnConnect");
                info = Find<TextBox>(dialog, "txtInfo").Text;
                Click(dialog, "btnOK");
                return true;
            });
            // The new relay's RelayUI loads in the background just like the first one, so the test
            // waits until both are loaded.
            Until(() => Relays(screen).Count == 2 && Relays(screen).All(Loaded));
            Assert.Equal("Relay service connected", info);
            Assert.Contains(Relays(screen), r => r.RelayConfiguration.HostName == "second");
            // Closing the window is what saves the relays file read on the next line.
            window.Close();
            Assert.Contains("localhost:" + second.ControlPort, File.ReadAllLines(Path.Combine(data, "LARelayServiceApp.txt")));
            second.Stop();
        }

        [Theory]
        [InlineData("Welcome to some other service", "No relay service answers at this address")]
        [InlineData("Agilent Lab Advisor Relay Service A.02.00", "The relay service has a wrong revision")]
        public void ConnectReportsAServiceThatIsNoRelayOrOfAWrongRevision(string greeting, string expected)
        {
            TcpListener greeter = Greeter(greeting);
            using (AddRelayDialog dialog = new AddRelayDialog(new List<string>()))
            {
                // Show rather than ShowDialog keeps the dialog modeless, so the test can drive it
                // on the same thread without Answer.
                dialog.Show();
                Find<TextBox>(dialog, "txtRelayAddress").Text = "localhost:" + ((IPEndPoint)greeter.LocalEndpoint).Port;
                Click(dialog, "btnConnect");
                Assert.Equal(expected, Find<TextBox>(dialog, "txtInfo").Text);
            }
            greeter.Stop();
        }

        [Fact]
        public void ConnectReportsAServiceThatNeverEndsItsGreeting()
        {
            // An empty prompt means the greeting line is followed by nothing at all. The test
            // expects a communication failure, checked only by its prefix.
            TcpListener greeter = Greeter("Welcome to some other service", "");
            using (AddRelayDialog dialog = new AddRelayDialog(new List<string>()))
            {
                dialog.Show();
                Find<TextBox>(dialog, "txtRelayAddress").Text = "localhost:" + ((IPEndPoint)greeter.LocalEndpoint).Port;
                Click(dialog, "btnConnect");
                Assert.StartsWith("Communication with the relay service failed", Find<TextBox>(dialog, "txtInfo").Text);
            }
            greeter.Stop();
        }

        [Fact]
        public void ConnectReportsNoHostAndNoPort()
        {
            using (AddRelayDialog dialog = new AddRelayDialog(new List<string>()))
            {
                dialog.Show();
                // The .invalid top-level domain is reserved, so this name never resolves.
                Find<TextBox>(dialog, "txtRelayAddress").Text = "nohost.invalid";
                Click(dialog, "btnConnect");
                Assert.Equal("No host answers at the relay address", Find<TextBox>(dialog, "txtInfo").Text);
                // FreePort released its listener and no one has bound the port since, so the
                // connection is refused.
                Find<TextBox>(dialog, "txtRelayAddress").Text = "localhost:" + FreePort();
                Click(dialog, "btnConnect");
                Assert.Equal("The relay port is not open", Find<TextBox>(dialog, "txtInfo").Text);
            }
        }

        [Fact]
        public void MappingsAreAddedEditedSentUndoneAndTheRelayDeleted()
        {
            LARelayServiceApp screen = Open();
            RelayUI relayUI = Relays(screen).Single();
            Click(relayUI, "btnAddConnection");
            RelayUIPortToIP row = Rows(relayUI).Single();
            // A newly added row starts at port 9100.
            Assert.Equal("9100", row.Port);
            int port = FreePort();
            Find<TextBox>(row, "txtPort").Text = port.ToString();
            Find<TextBox>(row, "txtDeviceAddress").Text = InstrumentAddress;
            Click(relayUI, "btnUpdate");
            Assert.Contains("Relay " + RelayAddress + " updated", UIController.Instance.StatusText);
            // The relay's reply to "/" lists each mapping as "Port N to address".
            Assert.Contains("Port " + port + " to " + InstrumentAddress, relay.Answer("/"));
            row = Rows(relayUI).Single();
            Assert.Equal(InstrumentAddress, row.DeviceAddress);

            Click(relayUI, "btnAddConnection");
            // The second new row takes the next port after the highest one; for example, 50123
            // gives 50124.
            Assert.Equal(new[] { port.ToString(), (port + 1).ToString() }, Rows(relayUI).Select(r => r.Port).OrderBy(p => p));
            Find<TextBox>(Rows(relayUI).First(r => r.Port == port.ToString()), "txtDeviceAddress").Text = "elsewhere";
            // Undo drops the unsent edit and the unsent row, going back to the single mapping the
            // relay holds.
            Click(relayUI, "btnUndo");
            Assert.Equal(new[] { InstrumentAddress }, Rows(relayUI).Select(r => r.DeviceAddress));

            Click(relayUI, "btnDelete");
            window.Close();
            // After Delete, closing the window saves a file with no relay lines.
            Assert.Empty(File.ReadAllLines(Path.Combine(data, "LARelayServiceApp.txt")));
        }

        [Fact]
        public void UpdateReportsARelayWhoseReplyIsNoConfiguration()
        {
            // The real relay's reply to "\\" is its configuration, which the greeter below returns
            // to the screen.
            string configuration = relay.Answer("\\");
            bool updated = false;
            // The greeting reuses the relay's service name and revision so the screen accepts the
            // greeter as a relay, with host name "other".
            TcpListener greeter = Greeter(RelayServer.ServiceName + " " + RelayServer.Revision + " on other", ">", line =>
            {
                // updated latches to true on the first "R!" line. After that, "\\" is answered
                // with a base64 XML document whose root is no configuration; every other line, and
                // "\\" before any "R!", gets the real configuration.
                updated |= line.StartsWith("R!");
                return line == "\\" && updated ? Convert.ToBase64String(Encoding.ASCII.GetBytes("<?xml version=\"1.0\"?><Unknown />")) : configuration;
            });
            // Rewriting the file makes the screen open only the greeter.
            File.WriteAllLines(Path.Combine(data, "LARelayServiceApp.txt"), new[] { "localhost:" + ((IPEndPoint)greeter.LocalEndpoint).Port });
            RelayUI relayUI = Relays(Open()).Single();
            Click(relayUI, "btnAddConnection");
            Find<TextBox>(Rows(relayUI).Single(), "txtDeviceAddress").Text = InstrumentAddress;
            Click(relayUI, "btnUpdate");
            // The status is read before Delete so the assertion checks what Update reported.
            string status = UIController.Instance.StatusText;
            Click(relayUI, "btnDelete");
            greeter.Stop();
            Assert.Contains("The relay cannot be updated: Communication with the relay service failed", status);
        }

        [Theory]
        [InlineData("80", "80", "A port is not a number from 1024 to 65535")]
        [InlineData("9400", "9400", "A port is used more than once")]
        public void UpdateRefusesAnInvalidOrDuplicatePort(string port1, string port2, string expected)
        {
            LARelayServiceApp screen = Open();
            RelayUI relayUI = Relays(screen).Single();
            Click(relayUI, "btnAddConnection");
            Click(relayUI, "btnAddConnection");
            List<RelayUIPortToIP> rows = Rows(relayUI);
            Find<TextBox>(rows[0], "txtPort").Text = port1;
            Find<TextBox>(rows[1], "txtPort").Text = port2;
            rows.ForEach(r => Find<TextBox>(r, "txtDeviceAddress").Text = InstrumentAddress);
            Click(relayUI, "btnUpdate");
            Assert.Contains(expected, UIController.Instance.StatusText);
            // The relay's reply also mentions its own control port as "Port N", which is removed
            // first. Any "Port " left would be a mapping that was sent anyway.
            Assert.DoesNotContain("Port ", relay.Answer("/").Replace("Port " + relay.ControlPort, ""));
            Click(relayUI, "btnDelete");
        }

        [Fact]
        public void TestAllPassesWithTheInstrumentsModulesAndFailsWithoutAnInstrument()
        {
            int passing = FreePort(), failing = FreePort();
            // The failing port maps to a port where nothing listens.
            relay.SetMappings(passing + ">" + InstrumentAddress + ";" + failing + ">localhost:" + FreePort());
            LARelayServiceApp screen = Open();
            RelayUI relayUI = Relays(screen).Single();
            string details = null;
            Answer(() => Click(relayUI, "btnTestAll"), form =>
            {
                TestConnectionDialog dialog = (TestConnectionDialog)form;
                // While any connection is untested, the step presses Test Connect whenever it is
                // enabled and keeps the dialog open by returning false.
                if (dialog.ConnectionInfo.Any(c => !c.Tested))
                {
                    if (Find<Button>(dialog, "btnTestConnect").Enabled)
                        Click(dialog, "btnTestConnect");
                    return false;
                }
                // The details are read only after Close is enabled, which the step takes as the
                // sign that testing has finished.
                if (!Find<Button>(dialog, "btnClose").Enabled)
                    return false;
                details = Find<TextBox>(dialog, "txtInfo").Text;
                Click(dialog, "btnClose");
                return true;
            });
            Assert.True(details.Contains("G1311A:DEAB001"), details);
            Assert.Contains("G1315D:DEAC002", details);
            // Keyed by the port text, matching the keys built from passing and failing below.
            Dictionary<string, string> results = Rows(relayUI).ToDictionary(r => r.Port, r => r.TestConnectionInfo);
            Assert.Equal("passed", results[passing.ToString()]);
            Assert.Equal("failed", results[failing.ToString()]);
        }
    
        [Fact]
        public void CsvExportWritesTheMappingsAndImportAppliesImportedOnes()
        {
            int port = FreePort(), importedPort = FreePort();
            relay.SetMappings(port + ">" + InstrumentAddress);
            RelayServer second = new RelayServer("second");
            second.Start(0);
            LARelayServiceApp screen = Open();
            string csv = Path.Combine(data, "relays.csv");
            Answer(() => Click(screen, "btnExportCSV"), dialog => { ChooseFile(dialog, csv); return true; });
            // One line for each mapping: relay address, host name, port and device address, ending
            // in CRLF.
            Assert.Equal(RelayAddress + ",relayhost," + port + "," + InstrumentAddress + "\r\n", File.ReadAllText(csv));

            // the second relay as exported without mappings, and a mapping for it
            File.AppendAllText(csv, "localhost:" + second.ControlPort + ",second,,\r\nlocalhost:" + second.ControlPort + ",second," + importedPort + "," + InstrumentAddress + "\r\n");
            Answer(() => Click(screen, "btnImportCSV"), dialog => { ChooseFile(dialog, csv); return true; });
            Assert.Contains("Relays imported", UIController.Instance.StatusText);
            RelayUI imported = Relays(screen).Single(r => r.RelayAddress == "localhost:" + second.ControlPort);
            Assert.Equal(new[] { importedPort.ToString() }, Rows(imported).Select(r => r.Port));
            // Importing only fills the rows, so each relay is sent its mappings with Update before
            // the second relay is asked for them.
            Relays(screen).ForEach(r => Click(r, "btnUpdate"));
            Assert.Contains("Port " + importedPort + " to " + InstrumentAddress, second.Answer("/"));
            window.Close();
            // Both lists are sorted, so the order in which the screen saves relays does not
            // matter.
            Assert.Equal(new[] { RelayAddress, "localhost:" + second.ControlPort }.OrderBy(a => a), File.ReadAllLines(Path.Combine(data, "LARelayServiceApp.txt")).OrderBy(a => a));
            second.Stop();
        }

        /// <summary>The message of a message box that Mono's printing shows, closing it.</summary>
        private static string CloseMessageBox(Form dialog)
        {
            // A private field read by reflection; if that field name differs, the cast fails on
            // null and the test fails.
            string text = (string)dialog.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dialog);
            dialog.Close();
            return text;
        }

        [Fact]
        public void PrintPreviewRendersTheRelayDetailsAndPrintWithoutPrinterShowsTheMessage()
        {
            relay.SetMappings(FreePort() + ">" + InstrumentAddress);
            LARelayServiceApp screen = Open();
            System.Drawing.Printing.PrintDocument document = null;
            List<string> messages = new List<string>();
            // A PrintRelaysDialog is set to print connections and opens the preview. A
            // PrintPreviewDialog gives up its document and is closed, which ends the answering.
            // Any other modal form is taken to be a message box, whose text is recorded.
            Answer(() => Click(screen, "btnPrint"), dialog =>
            {
                if (dialog is PrintRelaysDialog)
                {
                    Find<CheckBox>(dialog, "chkPrintConnections").Checked = true;
                    Click(dialog, "btnPreview");
                    return false;
                }
                if (dialog is PrintPreviewDialog)
                {
                    document = ((PrintPreviewDialog)dialog).Document;
                    dialog.Close();
                    return true;
                }
                messages.Add(CloseMessageBox(dialog));
                return false;
            });
            // Mono's preview needs an installed printer: the screen's pages are rendered here instead
            Assert.Equal(new[] { "No printers are installed." }, messages);
            // 850 by 1100 is a letter page in hundredths of an inch, the unit that print pages
            // use. The margin bounds below leave one inch on each side.
            using (System.Drawing.Bitmap page = new System.Drawing.Bitmap(850, 1100))
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(page))
            {
                System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                // OnBeginPrint and OnPrintPage are protected, so they are invoked by reflection.
                // The document first prepares itself as it would for a real print, then renders
                // one page.
                typeof(System.Drawing.Printing.PrintDocument).GetMethod("OnBeginPrint", flags).Invoke(document, new object[] { new System.Drawing.Printing.PrintEventArgs() });
                System.Drawing.Printing.PrintPageEventArgs args = new System.Drawing.Printing.PrintPageEventArgs(graphics, new System.Drawing.Rectangle(100, 100, 650, 900), new System.Drawing.Rectangle(0, 0, 850, 1100), null);
                typeof(System.Drawing.Printing.PrintDocument).GetMethod("OnPrintPage", flags).Invoke(document, new object[] { args });
                Assert.False(args.HasMorePages);
                // The pixel just inside the top-left margin must carry the LightGray fill that the
                // page drawing puts there.
                Assert.Equal(System.Drawing.Color.LightGray.ToArgb(), page.GetPixel(110, 110).ToArgb());
            }

            Answer(() => Click(screen, "btnPrint"), dialog =>
            {
                if (dialog is PrintRelaysDialog)
                {
                    Click(dialog, "btnPrint");
                    return false;
                }
                // The second modal form, the print dialog, gets OK, so printing is attempted
                // without an installed printer.
                dialog.DialogResult = DialogResult.OK;
                return true;
            });
            Assert.Contains("An error occurred: No printers are installed.", UIController.Instance.StatusText);
        }

        [Fact]
        public void TerminalSendsACommandToTheRelayAndShowsTheReply()
        {
            int port = FreePort();
            relay.SetMappings(port + ">" + InstrumentAddress);
            LARelayServiceApp screen = Open();
            string reply = null;
            Answer(() => Click(screen, "btnTerminal"), dialog =>
            {
                // "/" asks the relay for its mappings, so the reply lists the one set up above.
                Find<TextBox>(dialog, "txtCommand").Text = "/";
                Click(dialog, "btnSend");
                reply = Find<TextBox>(dialog, "txtReply").Text;
                Click(dialog, "btnClose");
                return true;
            });
            Assert.Contains("Port " + port + " to " + InstrumentAddress, reply);
        }

        [Fact]
        public void AnEditedRelayAddressIsSaved()
        {
            LARelayServiceApp screen = Open();
            RelayServer second = new RelayServer("second");
            second.Start(0);
            RelayUI relayUI = Relays(screen).Single();
            TextBox address = Find<TextBox>(relayUI, "txtRelayAddress");
            // Focus has to enter the address box and then move to another control, and DoEvents
            // has to run, so that the screen reacts to the edit when focus leaves.
            window.Activate();
            address.Focus();
            address.Text = "localhost:" + second.ControlPort;
            Find<Button>(screen, "btnAddRelay").Focus();
            Application.DoEvents();
            Assert.Equal("second", relayUI.RelayConfiguration.HostName);
            window.Close();
            Assert.Equal(new[] { "localhost:" + second.ControlPort }, File.ReadAllLines(Path.Combine(data, "LARelayServiceApp.txt")));
            second.Stop();
        }
    }
}
