/*
 * Wraps one TCP session to the Asterisk Manager Interface. The constructor connects, reads the
 * banner, logs in with events off and runs core show version to fill AsteriskVersion. Each public
 * action builds a message with Action, writes it with Send, then blocks on the shared reader with
 * ReceiveFromRegex (read until a line matches, throw on Response: Error) or ReceiveNextMsg (read
 * one message ending in a blank line). AsteriskVersion picks the dialect at 1.6, 13 and 16. A null
 * version counts as modern on every check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace WelnoVia.ZALTEVAN.Ami
{
    public class AmiClient : IDisposable
    {
        /// <summary>
        /// Selects the option letter ChanSpy appends: Whisper adds w, Barge adds B and Spy adds
        /// none.
        /// </summary>
        public enum ChanSpyMode
        {
            Spy,
            Whisper,
            Barge
        }

        public const char AppSeparator14 = '|';
        public const char AppSeparator16 = ',';

        /// <summary>
        /// A separator passed to the constructor wins. Otherwise ',' is used when the version is
        /// unknown or at least 1.6, and '|' below that; a detected version of 1.4 gives '|'.
        /// </summary>
        private char AppSeparator => appSeparator ??
                                     (AsteriskVersion == null || AsteriskVersion >= new Version(1, 6)
                                         ? AppSeparator16
                                         : AppSeparator14);

        private readonly TcpClient client;
        private readonly StreamWriter writer;
        private readonly StreamReader reader;
        private readonly char? appSeparator;
        /// <summary>
        /// The line that ends a legacy command reply; ReceiveFromRegex waits for it.
        /// </summary>
        private string RxCommand => @"--END COMMAND--";
        public Version AsteriskVersion { get; private set; }
        public Version AsteriskManagerVersion { get; private set; }

        /// <summary>
        /// receiveTimeout is in milliseconds and bounds each socket read. appSeparator, when given,
        /// overrides the separator chosen from the version. Any failure is logged, the socket is
        /// closed if it was created, and the exception is rethrown.
        /// </summary>
        public AmiClient(string hostNameOrAddress, int port, string userName, string secret, int receiveTimeout = 30000, char? appSeparator = null)
        {
            try
            {
                this.appSeparator = appSeparator;
                // Only a host that resolves to exactly one address is accepted; more than one
                // throws before any connection is made.
                var ipaddresses = Dns.GetHostAddresses(hostNameOrAddress);
                if (ipaddresses.Length > 1)
                    throw new Exception("El host especificado (" + hostNameOrAddress + ") tiene más de una dirección IP");

                zaltevanTracer.Debug("Conectando a AMI");
                // The socket is IPv4 only.
                client = new TcpClient(AddressFamily.InterNetwork) { ReceiveTimeout = receiveTimeout };
                client.Connect(new IPEndPoint(ipaddresses[0], port));
                // AutoFlush makes each Send reach the socket at once, which the blocking reads
                // that follow rely on.
                writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true };
                reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                // The first server line is the banner, and stripping its prefix leaves the manager
                // version: "Asterisk Call Manager/2.10.3" gives 2.10.3. A missing or non-numeric
                // banner makes the Version constructor throw.
                var expected = reader.ReadLine() ?? string.Empty;
                AsteriskManagerVersion = new Version(expected.Replace("Asterisk Call Manager/", ""));
                if (!Login(userName, secret))
                    throw new Exception("No se ha podido hacer Login.");

                // Try to detect asterisk version
                Send(Command("core show version"));
                // The reply to core show version is read as one message and searched for the
                // version text.
                expected = ReceiveNextMsg();
                string versionString = "";
                // Keeps major.minor only, so "Asterisk 16.2.1 built by ..." gives 16.2.
                var versionMatch = Regex.Match(expected, @"Asterisk ([0-9]*\.[0-9]*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                if (versionMatch.Success)
                    versionString = versionMatch.Groups[1].Value;
                // if versionString is empty, it may be asterisk-certified
                if (string.IsNullOrWhiteSpace(versionString))
                {
                    // Fallback for text of the form "Asterisk certified/13.21" at the start of a
                    // line.
                    var versionMatch2 = Regex.Match(expected, @"^Asterisk certified\/([0-9]*\.[0-9]*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    if (versionMatch2.Success)
                        versionString = versionMatch2.Groups[1].Value;
                }
                if (!string.IsNullOrWhiteSpace(versionString))
                {
                    try
                    {
                        // A parse failure is only logged; AsteriskVersion then stays null and the
                        // later version checks treat the server as modern.
                        AsteriskVersion = new Version(versionString);
                    }
                    catch (Exception ex)
                    {
                        zaltevanTracer.Error($"No hemos podido detectar la versión del Asterisk: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                zaltevanTracer.Error($"Se ha generado una excepción al iniciar la conexión con AMI: {ex.Message}");
                // client is null when the failure happened before it was created.
                client?.Close();
                throw;
            }
        }

        /// <summary>
        /// Dispose(false) releases nothing; only an explicit Dispose closes the streams and the
        /// socket.
        /// </summary>
        ~AmiClient()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                writer.Dispose();
                reader.Dispose();
                client.Close();
            }
        }

        /// <summary>
        /// Builds an AMI message: an Action header, one "Key: Value" line per pair in order, then
        /// an empty line that ends the message. Null pairs are skipped, which is how optional
        /// headers are left out, and a null value prints as an empty value. Example:
        /// Action("Hangup", [["Channel","SIP/100-1"]]) gives "Action: Hangup\r\nChannel:
        /// SIP/100-1\r\n\r\n".
        /// </summary>
        private string Action(string action, IEnumerable<string[]> data)
        {
            StringBuilder msg = new StringBuilder($"Action: {action}\r\n");
            foreach (var keyValue in data)
            {
                if (keyValue != null)
                    msg.AppendFormat("{0}: {1}\r\n", keyValue[0], keyValue[1]);
            }

            msg.Append("\r\n");
            return msg.ToString();
        }

        /// <summary>
        /// Wraps CLI text in a command action, carried in the Command header.
        /// </summary>
        private string Command(string command)
        {
            return Action("command", new[] { new[] { "Command", command } });
        }

        private void Send(string msg)
        {
            // The logged copy hides the value of any Secret header line as ****, so the login
            // secret does not reach the trace; the socket gets the unmasked text.
            zaltevanTracer.Debug("Send: " + Regex.Replace(msg, @"^(Secret: )[^\r\n]*", "$1****", RegexOptions.Multiline | RegexOptions.IgnoreCase));
            writer.Write(msg);
        }

        /// <summary>
        /// Reads lines until one matches expectedAnswer, ignoring case, and returns all collected
        /// text. Any messages that arrive before the match, events included, are consumed into the
        /// result. A line starting with Response: Error flags failure, and the wait then also ends
        /// at the next empty line. Example: Response: Error, then Message: No such channel, then an
        /// empty line ends the loop and throws with the Message line.
        /// </summary>
        private string ReceiveFromRegex(string expectedAnswer)
        {
            StringBuilder msg = new StringBuilder();

            var isbad = false;
            string line;

            do
            {
                // A closed stream returns null, which ends the wait with an error.
                line = reader.ReadLine() ?? throw new IOException("Conexión AMI cerrada");
                // The error line itself is left out of the collected text.
                if (line.StartsWith(@"Response: Error", StringComparison.OrdinalIgnoreCase))
                    isbad = true;
                else
                    msg.AppendLine(line);
            } while (!Regex.Match(line, expectedAnswer, RegexOptions.IgnoreCase).Success && (!isbad || !line.Equals(string.Empty)));
            // The rest of the reply, up to the blank line that ends it, is read too.
            while (!line.Equals(string.Empty))
            {
                line = reader.ReadLine() ?? throw new IOException("Conexión AMI cerrada");
                msg.AppendLine(line);
            }

            zaltevanTracer.Debug("Receive: " + msg);

            // The throw comes only after the whole error message has been read, so the stream is
            // left at the start of the next message.
            if (isbad)
                throw new Exception($"Error AMI: {msg}");

            return msg.ToString();
        }

        /// <summary>
        /// Returns the next message, whatever kind it is. Whitespace-only lines before any content
        /// are dropped, then lines are collected until a truly empty line. Whitespace-only lines
        /// inside the message are also dropped but do not end it. No reply status is checked here;
        /// callers inspect the text.
        /// </summary>
        private string ReceiveNextMsg()
        {
            StringBuilder msg = new StringBuilder();

            string line;

            do
            {
                line = reader.ReadLine() ?? throw new IOException("Conexión AMI cerrada");
                if (!string.IsNullOrWhiteSpace(line))
                    msg.AppendLine(line);
            } while ((msg.Length <= 0) || !line.Equals(string.Empty));

            string rv = msg.ToString();
            zaltevanTracer.Debug("Receive: " + rv);
            return rv;
        }

        /// <summary>
        /// Events are requested off by default, so unsolicited event messages do not arrive between
        /// a request and its reply. Success needs Message to be exactly Authentication accepted.
        /// Any other reply throws with the server's Message, or with nothing after the colon when
        /// the reply has none.
        /// </summary>
        private bool Login(string userName, string secret, bool eventsOn = false)
        {
            Send(Action("login", new[] { new[] { "Username", userName }, new[] { "Secret", secret }, new[] { "Events", eventsOn ? "on" : "off" } }));
            var response = ReceiveResponse();
            zaltevanTracer.Debug($"Login: {userName}");

            if (response.CheckKeyValue("Message", "Authentication accepted"))
            {
                return true;
            }

            var strMsg = "";
            response.Response.TryGetValue("Message", out strMsg);
            throw new Exception("Failed to authenticate to AMI: " + strMsg);
        }



        /// <summary>
        /// Originates a call from spyExtension into the ChanSpy application. Data is
        /// spiedExtension, the separator, qd (Eqd when exitOnHangUp) and then the mode letter:
        /// Whisper with exitOnHangUp on a 1.6+ server gives "SIP/200,Eqdw". A null callerId still
        /// sends a CallerID header with an empty value. Returns true once the Originate is queued;
        /// an error reply throws instead of returning false.
        /// </summary>
        public bool ChanSpy(ChanSpyMode spyMode, string spyExtension, string spiedExtension, bool exitOnHangUp = false,
            string callerId = null)
        {
            string dialopt;

            switch (spyMode)
            {
                case ChanSpyMode.Whisper: dialopt = "w"; break;
                case ChanSpyMode.Barge: dialopt = "B"; break;
                default: dialopt = string.Empty; break;
            }


            Send(Action("Originate", new[]
            {
                new[] {"Channel", spyExtension },
                new[] {"Application", "ChanSpy"},
                new[] {"Data", spiedExtension + AppSeparator + (exitOnHangUp ? "Eqd" : "qd") + dialopt},
                new[] {"CallerID", callerId}
            }));
            ReceiveFromRegex("Originate successfully queued");

            return true;
        }

        /// <summary>
        /// Originates from fromExtension into Dial with toExtension; like ChanSpy, it returns true
        /// or throws on an error reply.
        /// </summary>
        public bool Call(string fromExtension, string toExtension, string callerId = null)
        {
            Send(Action("Originate", new[]
            {
                new[] {"Channel", fromExtension },
                new[] {"Application", "Dial"},
                new[] {"Data", toExtension},
                new[] {"CallerID", callerId}
            }));
            ReceiveFromRegex("Originate successfully queued");
            return true;
        }

        /// <summary>
        /// Unlike the Originate helpers, an error reply does not throw: the next message is parsed
        /// and Response: Success decides the result.
        /// </summary>
        public bool Hangup(string channel)
        {
            Send(Action("Hangup", new[]
            {
                new[] {"Channel", channel},
            }));
            var rv = ReceiveResponse();
            return rv.isSuccess;

        }
        
        /// <summary>
        /// Sends any action with the parameters as headers in list order and returns the next
        /// message parsed, without checking its status.
        /// </summary>
        public AMIResponse ExecuteAMI(string action, List<KeyValuePair<string, string>> parameters)
        {
            var data = new List<string[]>();

            foreach (var parameter in parameters)
            {
                string[] pair = new string[2];
                pair[0] = parameter.Key;
                pair[1] = parameter.Value;
                data.Add(pair);
            }

            Send(Action(action, data));

            return ReceiveResponse();
        }

        /// <summary>
        /// Used for servers below 16. It waits for the end-of-command line and requires Response:
        /// Follows. The reply is split on \n and each line loses a trailing \r. With fewer than
        /// three lines, nothing is removed.
        /// </summary>
        public List<string> ExecuteCli_Legacy(string cmd)
        {
            var output = new List<string>();
            Send(Command(cmd));
            var response = ReceiveFromRegex(RxCommand);
            var msgFind = Regex.Match(response, @"Response: Follows", RegexOptions.IgnoreCase);

            if (!msgFind.Success)
                throw new Exception($"Error AMI: {response}");

            var lines = response.TrimEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToList();

            //la salida de lines[0] ,lines[1]  son respuesta de ami y la ultima linea es --END COMMAND--
            if (lines.Count>=3)
            {
                lines.RemoveRange(0,2);
                lines.RemoveAt(lines.Count - 1);
            }

            return lines;
        }

        /// <summary>
        /// Servers below 16 go to the legacy parser. Otherwise, including an unknown version, the
        /// reply must contain Response: Success, and each line of the form Output: ... contributes
        /// its text after that prefix, in order.
        /// </summary>
        public List<string> ExecuteCLI(string cliCmd)
        {
            if (AsteriskVersion != null && AsteriskVersion < new Version(16, 0))
            {
                return ExecuteCli_Legacy(cliCmd);
            }

            var output = new List<string>();


            Send(Command("" + cliCmd));
            var response = ReceiveNextMsg();
            var msgFind = Regex.Match(response, @"Response: Success", RegexOptions.IgnoreCase);
            if (!msgFind.Success)
                throw new Exception($"Error AMI: {response}");

            var msgLine = Regex.Matches(response, @"^Output: (.*?)$", RegexOptions.Multiline);

            foreach (Match each in msgLine)
            {
                output.Add(each.Groups[1].Value);
            }

            return output;
        }

        /// <summary>
        /// Hace la búsqueda del canal para el SipCALLID pasado por parámetro con la sintaxis del Asterisk 1.8
        /// </summary>
        /// <param name="SIPCallId"></param>
        /// <returns></returns>
        private string GetChannelFromSIPCallId_OnlySip(string SIPCallId)
        {
            //Get for SIP channels
            var myResult = ExecuteCLI("sip show channel " + SIPCallId);

            // The output lines are joined back together so the regex below can span from a Call-ID
            // line to its owner channel line.
            string fullText = myResult.JoinAsString("\r\n");

            // Pairs each Call-ID value with the next Owner channel ID that starts with SIP/.
            // Singleline lets .*? cross lines, and the character classes stop each value at a line
            // break or a parenthesis.
            var str_regex = @"Call-ID:\s*(?<SipCallId>[^(\r\n)]*).*?Owner channel ID:\s*(?<AstChannel>SIP\/[^(\r\n)]*)";

            var SipChannels = Regex.Matches(fullText,
                str_regex,
                RegexOptions.Singleline | RegexOptions.IgnoreCase);


            foreach (Match itemSipChannel in SipChannels)
            {
                zaltevanTracer.Debug(
                    $"Found matching SIPCALLID {itemSipChannel.Groups["SipCallId"].Value} / ASTCHANNEL {itemSipChannel.Groups["AstChannel"].Value} ");
                // Only an exact, case-sensitive Call-ID match counts; with none, the exception
                // carries the whole output.
                if (itemSipChannel.Groups["SipCallId"].Value == SIPCallId)
                {
                    return itemSipChannel.Groups["AstChannel"].Value;
                }
            }

            throw new Exception($"Error no se encontró el SIPCALLID {SIPCallId} en:\n {fullText}");
        }

        /// <summary>
        /// Upper-casing makes the prefix test case-insensitive. PJSIP/ does not start with SIP/, so
        /// the two checks never both hold.
        /// </summary>
        private bool isSIPChannel(string channel)
        {
            return channel.ToUpper().StartsWith("SIP/");
        }
        private bool isPJSIPChannel(string channel)
        {
            return channel.ToUpper().StartsWith("PJSIP/");
        }

        /// <summary>
        /// Chooses the variable by channel technology: SIPCALLID for SIP and CHANNEL(pjsip,call-id)
        /// for PJSIP. Any other channel returns an empty string without an AMI request. Example:
        /// PJSIP/200-0000001a is queried as pjsip/200-0000001a with CHANNEL(pjsip,call-id).
        /// </summary>
        public string GetSipCallIdFromChannel(string channel)
        {
            string sipCallId = "";


            string tech = null;
            string varname = "";

            // The lower-cased name is the one GetVar sends; the prefix checks upper-case it again.
            channel = channel.ToLower();
            if (isSIPChannel(channel))
            {
                tech = "sip";
                varname = "SIPCALLID";

            }

            if (isPJSIPChannel(channel))
            {
                tech = "pjsip";
                varname = $"CHANNEL({tech},call-id)";
            }

            if (tech != null)
            {
                sipCallId = GetVar(channel, varname);
            }

            return sipCallId;

        }

        /// <summary>
        /// Sends Getvar with a fixed ActionID. Returns the Value line's text with trailing
        /// whitespace removed, or an empty string when no Value line is matched; an error reply
        /// throws from ReceiveFromRegex.
        /// </summary>
        public string GetVar(string channel, string variable)
        {
            var rv = "";
            var data = new[]
                {
                new[] {"ActionID", "kk"},
                new[] {"Channel", channel},
                    new[] {"Variable", variable},


            };
            Send(Action("Getvar", data));
            // Reading goes on past the Value line to the end of the reply.
            var response = ReceiveFromRegex(@"^Value: ?(.*)");

            // Multiline lets ^ anchor at the Value line inside the collected reply, so "Value:
            // 1234-abcd" gives 1234-abcd.
            var msgFind = Regex.Match(response, @"^Value: ?(.*)", RegexOptions.Multiline);
            if (msgFind.Success && msgFind.Groups.Count >= 1)
            {
                rv = msgFind.Groups[1].Value.TrimEnd();
            }
            return rv;
        }

        /// <summary>
        /// Obtiene los nombres de los canales activos del Asterisk
        /// </summary>
        /// <returns>Los nombres de canal devueltos por core show channels concise</returns>
        public List<string> GetChannels()
        {
            // Servers below 16 use the legacy parser. Otherwise each "Output: " line contributes
            // the text before its first '!', so "Output: SIP/100-00000001!from-internal!..." gives
            // SIP/100-00000001; lines with no '!' are skipped.
            if (AsteriskVersion != null && AsteriskVersion < new Version(16, 0))
            {
                return GetChannels_Legacy();
            }

            var foundChannelNames = new List<string>();
            var command = "core show channels concise";

            Send(Command(command));
            var response = ReceiveNextMsg();
            var msgFind = Regex.Match(response, @"Response: Success", RegexOptions.IgnoreCase);
            if (!msgFind.Success)
                throw new Exception($"Error AMI: {response}");

            var msgLine = Regex.Matches(response, @"^Output: (.*?)\!", RegexOptions.Multiline);

            foreach (Match each in msgLine)
            {
                foundChannelNames.Add(each.Groups[1].Value);
            }
            return foundChannelNames;
        }

        /// <summary>
        /// Reads up to the end-of-command line and needs Response: Follows. Every collected line is
        /// cut at its first '!'. Header lines such as Response: Follows have no '!' and so are not
        /// returned.
        /// </summary>
        public List<string> GetChannels_Legacy()
        {
            var foundChannelNames = new List<string>();

            var command = "core show channels concise";
            Send(Command(command));
            var response = ReceiveFromRegex(RxCommand);
            var msgFind = Regex.Match(response, @"Response: Follows", RegexOptions.IgnoreCase);
            if (!msgFind.Success)
                throw new Exception($"Error AMI: {response}");

            var msgLine = Regex.Matches(response, @"^(.*?)\!", RegexOptions.Multiline);

            foreach (Match each in msgLine)
            {
                foundChannelNames.Add(each.Groups[1].Value);
            }

            return foundChannelNames;
        }

        /// <summary>
        /// Busca un SIPCallId entre los canales registrados en el sip y/o pjsip del asterisk, si no en encuentra lanzará una excepción
        /// </summary>
        /// <param name="SIPCallId"></param>
        /// <param name="device">TelefonoAgente usado cuando se lanza el originate</param>
        /// <returns>El canal del Astetrisk correspondiente con el SIPCallId </returns>
        public string GetChannelFromSIPCallId(string SIPCallId, string device)
        {
            // Below 13, only the SIP command lookup is used.
            if (AsteriskVersion != null && AsteriskVersion < new Version(13, 0))
            {
                return GetChannelFromSIPCallId_OnlySip(SIPCallId);
            }
            StringBuilder summary;
            // GetChannels runs once here; the Where filters and both Count calls rescan that list
            // without new requests.
            var channels = GetChannels().Where(c => (isSIPChannel(c) || isPJSIPChannel(c)));

            var SipChannels = channels.Where(c => (isSIPChannel(c)));

            // When every SIP or PJSIP channel is SIP, the sip show channel lookup replaces one
            // Getvar per channel. With no such channels at all, both counts are 0 and this path is
            // taken too.
            if (channels.Count()== SipChannels.Count())
            {
                return GetChannelFromSIPCallId_OnlySip(SIPCallId);
            }


            // Otherwise each channel is asked for its call id in turn; device appears only in the
            // error message.
            var rv = GetChannelFromSIPCallIdForGivenChannels(SIPCallId, channels, out summary);

            if (string.IsNullOrEmpty(rv))
            {
                throw new Exception($"Error no se encontró el SIPCALLID {SIPCallId} se buscó en dispositivo {device}");
            }

            return rv;
        }

        /// <summary>
        /// Hace la búsqueda del canal para el SipCALLID pasado por parámetro con la sintaxis del Asterisk 11.18 / 13.21
        /// </summary>
        /// <param name="SIPCallId"></param>
        /// <returns></returns>
        private string GetChannelFromSIPCallIdForGivenChannels(string SIPCallId, IEnumerable<string> channels,
            out StringBuilder summary)
        {
            summary = new StringBuilder("");

            foreach (var item in channels)
            {
                try
                {
                    var sipcallid = GetSipCallIdFromChannel(item);
                    if (sipcallid == SIPCallId)
                    {
                        return item;
                    }

                    summary.AppendLine(item + "=>" + sipcallid);
                }
                catch (Exception ex)
                {
                    summary.AppendLine(item + $"=> not found. Ex: {ex.Message}");
                }
            }

            return null;
        }

        /// <summary>
        /// The options header is sent only when options is non-null, because Action skips the null
        /// pair. Waits for Response: Success and returns true; an error reply throws instead.
        /// </summary>
        public bool MixMonitor(string channel, string file, string options = null)
        {
            var rv = false;

            var data = new[]
            {
                new[] { "Channel", channel },
                new[] { "File", file },
                options == null ? null : new[] { "options", options },

            };

            Send(Action("MixMonitor", data));
            var response = ReceiveFromRegex(@"Response: Success");
            rv = true;
            return rv;
        }

        /// <summary>
        /// Same request and reply shape as MixMonitor, with only the Channel header.
        /// </summary>
        public bool StopMixMonitor(string channel)
        {
            var rv = false;

            var data = new[]
            {
                new[] { "Channel", channel },

            };

            Send(Action("StopMixMonitor", data));
            var response = ReceiveFromRegex(@"Response: Success");

            rv = true;
            return rv;
        }

        /// <summary>
        /// mix is sent as the text true or false. As with the other recording helpers, the result
        /// is true or an exception.
        /// </summary>
        public bool Monitor(string channel, string file, string format, bool mix)
        {
            var rv = false;

            var data = new[]
            {
                new[] { "Channel", channel },
                new[] { "File", file},
                new[] { "Format", format },
                new[] { "Mix", mix ? "true" :"false"},
            };

            Send(Action("Monitor", data));
            var response = ReceiveFromRegex(@"Response: Success");
            rv = true;
            return rv;
        }

        public bool StopMonitor(string channel)
        {
            var rv = false;

            var data = new[]
            {
                new[] { "Channel", channel },
            };

            Send(Action("StopMonitor", data));
            var response = ReceiveFromRegex(@"Response: Success");
            rv = true;

            return rv;
        }

        public bool PlayDTMF(string channel, char digit)
        {
            var rv = false;
            // digit + "" turns the char into a one-character string for the Digit header.
            var data = new[]
            {
                new[] { "Channel", channel },
                new[] { "Digit", digit + ""},
            };

            Send(Action("PlayDTMF", data));
            var response = ReceiveFromRegex(@"Response: Success");
            rv = true;

            return rv;
        }

        /// <summary>
        /// Probes SIP first, then PJSIP, so a name known to both is reported as SIP. A failed reply
        /// or an exception from either probe is only logged before moving on. null means neither
        /// technology recognized the extension.
        /// </summary>
        public string GetExtensionTech(string extension)
        {
            // Check if extension is SIP
            try
            {
                var response = SipShowPeer(extension);
                if (response.isSuccess)
                {
                    zaltevanTracer.Debug($"GetExtensionTech {extension} is SIP");
                    return "SIP";
                }
                else zaltevanTracer.Debug($"GetExtensionTech {extension} isn't SIP");
            }
            catch (Exception ex)
            {
                zaltevanTracer.Trace($"SipShowPeer exception: {ex.Message}");
            }

            // Check if extension is PJSIP
            try
            {
                var response = PJSipShowEndPoint(extension);
                if (response.isSuccess)
                {
                    zaltevanTracer.Debug($"GetExtensionTech {extension} is PJSIP");
                    return "PJSIP";
                }
                else zaltevanTracer.Debug($"GetExtensionTech {extension} isn't PJSIP");
            }
            catch (Exception ex)
            {
                zaltevanTracer.Trace($"PJSipShowEndPoint exception: {ex.Message}");
            }
            
            zaltevanTracer.Debug($"GetExtensionTech {extension} unknown tech");
            return null;
        }

        /// <summary>
        /// Reads the next message and parses it, with no check that it answers the request just
        /// sent.
        /// </summary>
        private AMIResponse ReceiveResponse()
        {

            string msg = ReceiveNextMsg();
            AMIResponse rv = new AMIResponse(msg);
            return rv;

        }

        /// <summary>
        /// Returns the parsed SIPShowPeer reply; the caller judges its success.
        /// </summary>
        private AMIResponse SipShowPeer(string peer)
        {
            var data = new[]
            {
                new[] { "Peer", peer },
            };

            Send(Action("SIPShowPeer", data));

            return ReceiveResponse();
        }


        /// <summary>
        /// A successful reply is followed by detail event messages. They are read and discarded up
        /// to the EndpointDetailComplete event, so they are not taken as the reply to a later
        /// request. The first reply is returned, not the details. A failed reply returns at once
        /// with no events awaited.
        /// </summary>
        private AMIResponse PJSipShowEndPoint(string endPoint)
        {
            var data = new[]
            {
                new[] { "Endpoint", endPoint},

            };

            Send(Action("PJSIPShowEndpoint", data));


            var response = ReceiveResponse();
            if (!response.isSuccess) return response;

            // wait for EndpointDetailComplete
            bool isSuccess = false;
            AMIResponse detail;
            // isSuccess never changes, so the loop ends only at the break or when a read throws.
            do
            {
                detail = ReceiveResponse();
                if (detail.CheckKeyValue("Event", "EndpointDetailComplete"))
                    break;

            } while (!isSuccess);

            return response;

        }
    }


}
