// Stand-in for the Asterisk manager interface (AMI over TCP), as Debian 12 has no Asterisk.
// Usage: mono AmiServer.exe <port> <user> <secret> <sip peers,...> <pjsip endpoints,...>
// It greets with the banner, checks the login against the user and secret it was started with,
// and answers the actions and CLI commands of an Asterisk 16 over channels kept in memory:
// Originate makes a channel "<Channel>-0000000N" with its own SIP call id, Hangup removes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AmiServer
{
    public static class Program
    {
        class Channel { public string Name, Application, Data, CallId; public bool Monitor, MixMonitor; }

        static readonly List<Channel> Channels = new List<Channel>();
        static string User, Secret;
        static string[] SipPeers, PjsipEndpoints;
        static int Sequence;

        public static void Main(string[] args)
        {
            User = args[1];
            Secret = args[2];
            SipPeers = args.Length > 3 ? args[3].Split(',') : new string[0];
            PjsipEndpoints = args.Length > 4 ? args[4].Split(',') : new string[0];
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            {
                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                writer.Write("Asterisk Call Manager/5.0.1\r\n");
                bool loggedIn = false;
                try
                {
                    Dictionary<string, string> action;
                    while ((action = ReadMessage(reader)) != null)
                    {
                        string name = Get(action, "Action").ToLowerInvariant();
                        if (name == "login")
                        {
                            loggedIn = Get(action, "Username") == User && Get(action, "Secret") == Secret;
                            writer.Write(loggedIn ? Reply("Success", "Authentication accepted") : Reply("Error", "Authentication failed"));
                        }
                        else if (!loggedIn)
                            writer.Write(Reply("Error", "Permission denied"));
                        else
                            lock (Channels)
                                writer.Write(Answer(name, action));
                    }
                }
                catch (IOException) { }
            }
        }

        static Dictionary<string, string> ReadMessage(StreamReader reader)
        {
            var message = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line == "")
                {
                    if (message.Count > 0) return message;
                    continue;
                }
                int colon = line.IndexOf(':');
                if (colon > 0) message[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            return null;
        }

        static string Get(Dictionary<string, string> message, string key)
        {
            string value;
            return message.TryGetValue(key, out value) ? value : "";
        }

        /// <summary>
        /// Responses here carry no ActionID unless a caller passes one as a field, and only GetVar
        /// does. Asterisk instead echoes the action's ActionID in its response.
        /// </summary>
        static string Reply(string response, string message, params string[] fields)
        {
            var sb = new StringBuilder("Response: " + response + "\r\n");
            if (message != null) sb.Append("Message: " + message + "\r\n");
            foreach (string field in fields) sb.Append(field + "\r\n");
            return sb.Append("\r\n").ToString();
        }

        static Channel Find(string name)
        {
            return Channels.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        static string Answer(string name, Dictionary<string, string> action)
        {
            Channel channel = Find(Get(action, "Channel"));
            switch (name)
            {
                case "command":
                    return Reply("Success", "Command output follows", Cli(Get(action, "Command")).Select(l => "Output: " + l).ToArray());
                // Originate here only records a channel and reports it queued. It dials nothing
                // and sends no OriginateResponse or other event. Asterisk places the call and
                // reports its progress through events.
                case "originate":
                    var made = new Channel
                    {
                        Name = Get(action, "Channel") + "-" + (++Sequence).ToString("x8"),
                        Application = Get(action, "Application"),
                        Data = Get(action, "Data"),
                        CallId = Guid.NewGuid().ToString("N") + "@127.0.0.1",
                    };
                    Channels.Add(made);
                    return Reply("Success", "Originate successfully queued");
                case "hangup":
                    if (channel == null) return Reply("Error", "No such channel");
                    Channels.Remove(channel);
                    return Reply("Success", "Channel Hungup");
                // Only SIPCALLID and CHANNEL(pjsip,call-id) have a value here, and every other
                // variable reads as empty. Asterisk returns the channel's real variable values.
                case "getvar":
                    if (channel == null) return Reply("Error", "No such channel");
                    string variable = Get(action, "Variable");
                    bool callId = variable == "SIPCALLID" || variable.Equals("CHANNEL(pjsip,call-id)", StringComparison.OrdinalIgnoreCase);
                    return Reply("Success", null, "ActionID: " + Get(action, "ActionID"), "Variable: " + variable, "Value: " + (callId ? channel.CallId : ""));
                case "monitor":
                case "stopmonitor":
                case "mixmonitor":
                case "stopmixmonitor":
                    if (channel == null) return Reply("Error", "No such channel");
                    bool start = !name.StartsWith("stop"), mix = name.EndsWith("mixmonitor");
                    if ((mix ? channel.MixMonitor : channel.Monitor) == start)
                        return Reply("Error", start ? "Already monitoring channel" : "Could not stop monitoring channel");
                    if (mix) channel.MixMonitor = start; else channel.Monitor = start;
                    return Reply("Success", start ? "Started monitoring channel" : "Stopped monitoring channel");
                case "playdtmf":
                    if (channel == null) return Reply("Error", "No such channel");
                    return Get(action, "Digit").Length == 1 ? Reply("Success", "DTMF successfully queued") : Reply("Error", "No digit specified");
                // Only Channeltype and ObjectName come back for a known peer. Asterisk lists the
                // peer's full settings.
                case "sipshowpeer":
                    string peer = Get(action, "Peer");
                    return SipPeers.Contains(peer) ? Reply("Success", null, "Channeltype: SIP", "ObjectName: " + peer) : Reply("Error", "Peer " + peer + " not found.");
                case "pjsipshowendpoint":
                    string endpoint = Get(action, "Endpoint");
                    if (!PjsipEndpoints.Contains(endpoint)) return Reply("Error", "Unable to retrieve endpoint " + endpoint);
                    return Reply("Success", "Following are Events for each object associated with the Endpoint", "EventList: start") +
                        "Event: EndpointDetail\r\nObjectType: endpoint\r\nObjectName: " + endpoint + "\r\n\r\n" +
                        "Event: EndpointDetailComplete\r\nEventList: Complete\r\nListItems: 1\r\n\r\n";
                default:
                    return Reply("Error", "Invalid/unknown command");
            }
        }

        /// <summary>
        /// The version line is fixed, and the concise channel list shows only the channels kept in
        /// memory, with fixed fields such as context default and state Up. Asterisk reports its
        /// real build and its live channels.
        /// </summary>
        static IEnumerable<string> Cli(string command)
        {
            if (command == "core show version")
                return new[] { "Asterisk 16.2.1 built by stand-in" };
            if (command == "core show channels concise")
                return Channels.Select(c => c.Name + "!default!!1!Up!" + c.Application + "!" + c.Data + "!!!!3!0!(None)!" + c.CallId);
            if (command.StartsWith("sip show channel "))
            {
                Channel channel = Channels.FirstOrDefault(c => c.CallId == command.Substring("sip show channel ".Length) && c.Name.StartsWith("SIP/", StringComparison.OrdinalIgnoreCase));
                if (channel == null) return new[] { "No such SIP Call ID '" + command.Substring("sip show channel ".Length) + "'" };
                return new[] { "  * SIP Call", "  Call-ID:                " + channel.CallId, "  Owner channel ID:       " + channel.Name };
            }
            return new[] { "No such command '" + command + "' (type 'core show help " + command + "' for other possible commands)" };
        }
    }
}
