/*
 * Helper routines for a client of a TCP relay service, plus small text and image utilities.
 * CommunicateConfiguration connects to a host and port and checks the service's greeting banner
 * and revision. It then optionally sends new configuration text and requests the current
 * configuration, either as plain text or as base64 that ReadLine decodes. ReadLine does every read
 * on that stream and treats a reply as complete when it ends with '>'. Failures map to a
 * CommunicationIssue value with a resource message for the user, and a ping separates an
 * unreachable host from a closed port.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
namespace LARelayService
{
    internal class Helper
    {
        /// <summary>
        /// Outcome codes returned by CommunicateConfiguration; None means the exchange finished
        /// without a detected problem, and Exception means an unexpected error whose text is placed
        /// in exceptionText.
        /// </summary>
        public enum CommunicationIssue
        {
            None,
            NoConnectionNoHost,
            NoConnectionNoPort,
            NoRelayService,
            WrongRelayServiceRevision,
            Exception
        }
        /// <summary>
        /// Returns false when receivedPacket equals any string in existingPackets, or when
        /// receivedBytes is an exact byte-for-byte copy of sendBytes; otherwise it returns true,
        /// including whenever the two arrays differ in length. Example: sent {1,2,3} and received
        /// {1,2,3} runs the loop to 3, so 3 &lt; 3 is false and the packet is rejected; received
        /// {1,9,3} stops at index 1 and is accepted.
        /// </summary>
        public static bool IsAppropriatePacket(byte[] receivedBytes, byte[] sendBytes, string receivedPacket, List<string> existingPackets)
        {
            bool retVal = true;
            foreach (string packet in existingPackets)
            {
                if (packet.ToString().Equals(receivedPacket))
                {
                    retVal = false;
                    break;
                }
            }
            if (retVal == true && receivedBytes.Length == sendBytes.Length)
            {
                int bytecount = 0;
                for (; bytecount < receivedBytes.Length; bytecount++)
                {
                    if (receivedBytes[bytecount] != sendBytes[bytecount])
                    {
                        break;
                    }
                }
                retVal = (bytecount < receivedBytes.Length);
            }
            return retVal;
        }
        /// <summary>
        /// Maps each byte to one character and replaces anything outside printable ASCII 32..126
        /// with '.', so the result length equals the input length; e.g. {72, 10, 105} gives "H.i".
        /// </summary>
        public static string BufferToString(byte[] byteArray)
        {
            string retVal = "";
            foreach (byte b in byteArray)
            {
                if (b < 32 || b >= 127)
                {
                    retVal += ".";
                }
                else
                {
                    retVal += (char)b;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Unlike the byte overload, this drops characters outside 32..126 instead of substituting
        /// '.', so H, a line feed and i give "Hi" and the result can be shorter than the input.
        /// </summary>
        public static string BufferToString(char[] charArray)
        {
            string retVal = "";
            foreach (char c in charArray)
            {
                if (c >= 32 && c < 127)
                {
                    retVal += c;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Performs one full exchange with the relay and reports the outcome; all three out strings
        /// start empty so callers get defined values on every path.
        /// </summary>
        public static CommunicationIssue CommunicateConfiguration(string serverAddress, string newConfiguration, bool askForXML,
                                                                   out string receivedConfiguration, out string userInfoText,
                                                                   out string exceptionText)
        {
            CommunicationIssue retVal = CommunicationIssue.None;
            receivedConfiguration = "";
            userInfoText = "";
            exceptionText = "";
            // IP holds the host actually passed to Connect, so the ping after a socket failure
            // targets the host without its port.
            string IP = serverAddress;
            try
            {
                TcpClient client = new TcpClient();
                // A reply that never ends with '>' ends the read after 10 s, as in the expert
                // dialog, instead of blocking.
                client.ReceiveTimeout = 10000;
                int port = 23;
                // Only an address with exactly one colon and a numeric part after it overrides the
                // default port 23; "host:8023" connects to host on port 8023, while "host:abc" or
                // an address with several colons is passed whole as the host with port 23.
                string[] IPandport = serverAddress.Split(new char[] { ':' });
                int parsedPort;
                if (IPandport.Length == 2)
                {
                    if (Int32.TryParse(IPandport[1], out parsedPort))
                    {
                        IP = IPandport[0];
                        port = parsedPort;
                    }
                }
                client.Connect(IP, port);
                if (client.Connected)
                {
                    NetworkStream stream = client.GetStream();
                    // The first reply is the service's banner; it must name the service and carry
                    // the revision string before anything is sent, otherwise the exchange ends
                    // with NoRelayService or WrongRelayServiceRevision.
                    string response = ReadLine(stream, false);
                    if (response.Contains("Agilent Lab Advisor Relay Service"))
                    {
                        // The banner is kept in printable form so the non-XML path can append the
                        // configuration reply to it.
                        receivedConfiguration = Helper.BufferToString(response.ToCharArray());
                        if (response.Contains("A.01.01"))
                        {
                            if (!String.IsNullOrEmpty(newConfiguration))
                            {
                                // The reply to the new configuration is read and discarded, so the
                                // reply to the following request starts fresh on the stream.
                                byte[] nc = System.Text.Encoding.ASCII.GetBytes(newConfiguration);
                                stream.Write(nc, 0, nc.Length);
                                ReadLine(stream, false);
                            }
                            if (askForXML)
                            {
                                // In this branch the decoded reply replaces the banner instead of
                                // being appended to it.
                                stream.Write(new byte[] { 92, 13, 10 }, 0, 3);
                                receivedConfiguration = ReadLine(stream, true);
                            }
                            else
                            {
                                stream.Write(new byte[] { 47, 13, 10 }, 0, 3);
                                receivedConfiguration += ReadLine(stream, false);
                            }
                            userInfoText = Properties.Resources.CommunicationOK;
                        }
                        else
                        {
                            retVal = Helper.CommunicationIssue.WrongRelayServiceRevision;
                            userInfoText = Properties.Resources.CommunicationWrongRelayRevision;
                        }
                    }
                    else
                    {
                        retVal = Helper.CommunicationIssue.NoRelayService;
                        userInfoText = Properties.Resources.CommunicationRelayNotAvailable;
                    }
                }
                else
                {
                    retVal = Helper.CommunicationIssue.NoConnectionNoPort;
                    userInfoText = Properties.Resources.CommunicationRelayPortNotAvailable;
                }
                client.Close();
            }
            catch (SocketException)
            {
                // A socket error first assumes the host is unreachable; a successful ping then
                // changes this to NoConnectionNoPort, meaning the host answers but nothing accepts
                // the connection. If the ping fails or throws, the host result stands.
                retVal = Helper.CommunicationIssue.NoConnectionNoHost;
                userInfoText = Properties.Resources.CommunicationRelayAddressNotAvailable;
                try
                {
                    Ping pingSender = new Ping();
                    PingReply reply = pingSender.Send(IP);
                    if (reply.Status == IPStatus.Success)
                    {
                        retVal = Helper.CommunicationIssue.NoConnectionNoPort;
                        userInfoText = Properties.Resources.CommunicationRelayPortNotAvailable;
                    }
                }
                catch (Exception)
                {
                    // just for abundance of caution in case Ping constructor throws exception ...
                }
            }
            catch (Exception e)
            {
                // Any non-socket error, for example an IOException from a stream operation, is
                // reported with its full text.
                retVal = Helper.CommunicationIssue.Exception;
                exceptionText = e.ToString();
                userInfoText = Properties.Resources.CommunicationException;
            }
            return retVal;
        }
        /// <summary>
        /// Reads up to 1024 bytes per call and appends them as ASCII until the reply ends with
        /// '&gt;' or the peer closes; with decodeBase64 set, it then decodes the accumulated text.
        /// </summary>
        public static string ReadLine(NetworkStream stream, bool decodeBase64)
        {
            string retVal = "";
            Byte[] bytes = new Byte[1024];
            int i = stream.Read(bytes, 0, bytes.Length);
            while (i > 0)
            {
                retVal += System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                // A read ends once the accumulated text, ignoring trailing whitespace, ends with
                // '>'; a zero-byte read means the peer closed and also ends the loop. Any reply
                // that never ends with '>' and stays open blocks here until the client's receive
                // timeout.
                if (retVal.Trim().EndsWith(">"))
                {
                    break;
                }
                i = stream.Read(bytes, 0, bytes.Length);
            }
            if (decodeBase64)
            {
                try
                {
                    // The last two characters are dropped before decoding; if the text is shorter
                    // than two characters or is not valid base64, the exception is swallowed and
                    // the raw accumulated text is returned instead.
                    bytes = Convert.FromBase64String(retVal.Substring(0, retVal.Length - 2));
                    retVal = System.Text.Encoding.ASCII.GetString(bytes, 0, bytes.Length);
                }
                catch (Exception)
                {
                }
            }
            return retVal;
        }

        internal static string ExtractHostname(string selectedDevice, string strDelimiter)
        {
            // Returns the trimmed text before the first occurrence of the delimiter, or the whole
            // trimmed string if the delimiter is absent; e.g. "lab-pc1 | Online" with "|" gives
            // "lab-pc1".
            string[] tokens = selectedDevice.Split(new string[] { strDelimiter }, StringSplitOptions.None);
            return tokens[0].Trim();
        }

        /// <summary>
        /// Returns a new bitmap of the same size and leaves the original unchanged. Each output
        /// red, green and blue value is 0.5 times the sum of the input red, green and blue, so all
        /// three channels become equal; e.g. (100, 50, 20) becomes (85, 85, 85). Alpha passes
        /// through unchanged.
        /// </summary>
        public static Bitmap MakeGrayscale(Bitmap original)
        {
            //create a blank bitmap the same size as original
            Bitmap newBitmap = new Bitmap(original.Width, original.Height);

            //get a graphics object from the new image
            using (Graphics g = Graphics.FromImage(newBitmap))
            {
                // create the grayscale ColorMatrix
                ColorMatrix colorMatrix = new ColorMatrix(
                   new float[][]
                   {
                    new float[] {.5f, .5f, .5f, 0, 0},
                    new float[] {.5f, .5f, .5f, 0, 0},
                    new float[] {.5f, .5f, .5f, 0, 0},
                    new float[] {0, 0, 0, 1, 0, 0},
                    new float[] {0, 0, 0, 0, 1, 0},
                    new float[] {0, 0, 0, 0, 0, 1}
                   });

                //create some image attributes
                ImageAttributes attributes = new ImageAttributes();

                //set the color matrix attribute
                attributes.SetColorMatrix(colorMatrix);

                //draw the original image on the new image
                //using the grayscale color matrix
                g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height),
                   0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);
            }
            return newBitmap;
        }
    }
}
