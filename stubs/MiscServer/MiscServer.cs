// Stand-in for the contact-centre "Misc" server (TCP, an XML stream), which cannot be had here.
// Usage: mono MiscServer.exe <port>
// It listens on 127.0.0.1, reads the stream the client writes (ISO-8859-1; an XML declaration, a
// <stream> header, then one <Request invokeID="N"><Op>...</Op></Request> a line) and answers each
// request with <Response invokeID="N"><OpResponse>...</OpResponse></Response>, carrying Resultado
// (1 done, 0 refused) with CodigoCausa and Causa, and the fields that the client reads. Its state
// is kept in memory: transactions and their campaign queues, the key/value store of each
// transaction, tickets, agents' states and chats. A queued transaction is routed to its agent
// (RouteSelected) when the client notifies it ready to route; closing it raises RouteEnded.
// Every licence and master-key request is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace MiscServer
{
    public static class Program
    {
        class Transaction { public long Id, Campaign, Agent, Document; public bool Queued, Routed, Closed; public long Priority; public Dictionary<string, string> Values = new Dictionary<string, string>(); public Dictionary<string, string> Skills = new Dictionary<string, string>(); }

        static readonly object Lock = new object();
        static readonly Dictionary<long, Transaction> Transactions = new Dictionary<long, Transaction>();
        static readonly List<long> Tickets = new List<long>();
        static readonly Dictionary<long, int> Agents = new Dictionary<long, int>();
        static readonly Dictionary<string, long> Chats = new Dictionary<string, long>();
        static long _nextId = 1000;

        public static void Main(string[] args)
        {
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
            Encoding latin1 = Encoding.GetEncoding("iso-8859-1");
            using (client)
            using (var reader = new StreamReader(client.GetStream(), latin1))
            using (var writer = new StreamWriter(client.GetStream(), latin1) { AutoFlush = true })
            {
                try
                {
                    writer.Write("<?xml version=\"1.0\"?><stream from=\"misc\">");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (!line.StartsWith("<Request")) continue;
                        XElement request = XElement.Parse(line);
                        XElement op = request.Elements().First();
                        var events = new List<XElement>();
                        XElement answer;
                        lock (Lock) answer = Answer(op, events);
                        writer.WriteLine(new XElement("Response", new XAttribute("invokeID", (string)request.Attribute("invokeID")), answer).ToString(SaveOptions.DisableFormatting));
                        foreach (XElement e in events)
                            writer.WriteLine(new XElement("Event", e).ToString(SaveOptions.DisableFormatting));
                    }
                }
                catch (IOException) { }
            }
        }

        static string Get(XElement op, string name)
        {
            return (string)op.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase)) ?? "";
        }

        static long Number(XElement op, string name)
        {
            long n;
            return long.TryParse(Get(op, name), out n) ? n : -1;
        }

        static XElement Done(string name, params object[] fields)
        {
            return new XElement(name, new XElement("Resultado", 1), new XElement("CodigoCausa", 0), new XElement("Causa", "OK"), fields);
        }

        static XElement Refused(string name, int code, string cause)
        {
            return new XElement(name, new XElement("Resultado", 0), new XElement("CodigoCausa", code), new XElement("Causa", cause));
        }

        static Transaction NewTransaction(XElement op, bool queued)
        {
            var t = new Transaction { Id = Interlocked.Increment(ref _nextId), Campaign = Number(op, "IdCampanya"), Agent = Number(op, "IdAgente"), Queued = queued, Document = Number(op, "IdDocument") };
            Transactions[t.Id] = t;
            return Take(t, op);
        }

        /// <summary>Takes the request's priority, data records and skills.</summary>
        static Transaction Take(Transaction t, XElement op)
        {
            t.Priority = Number(op, "Prioridad");
            foreach (XElement dr in op.Descendants("DataRecord")) t.Values[(string)dr.Element("Data")] = (string)dr.Element("Value");
            foreach (XElement s in op.Descendants("Skill")) t.Skills[(string)s.Element("IdSkill")] = (string)s.Element("MinValue");
            return t;
        }

        static Transaction Find(XElement op, string name = "IdTransaccion")
        {
            Transaction t;
            return Transactions.TryGetValue(Number(op, name), out t) && !t.Closed ? t : null;
        }

        static IEnumerable<Transaction> Queue(long campaign)
        {
            return Transactions.Values.Where(t => t.Queued && t.Campaign == campaign).OrderByDescending(t => t.Priority).ThenBy(t => t.Id);
        }

        static XElement Slots(int value)
        {
            return new XElement("ListaTimeSlot", new XElement("T", value));
        }

        static object[] Histo(int value)
        {
            return new object[] { new XElement("TimeSlotMinutes", 1), new XElement("NumTimeSlots", 1), new XElement("MaxTimeSlots", 60), Slots(value) };
        }

        static XElement Answer(XElement op, List<XElement> events)
        {
            string name = op.Name.LocalName, response = name + "Response";
            Transaction t;
            switch (name)
            {
                case "RouterOpenTransaction":
                    return Done(response, new XElement("IdTransaccion", NewTransaction(op, false).Id));
                case "Queue":
                case "QueueDocument":
                    t = Find(op);
                    if (t == null) t = NewTransaction(op, true);
                    else { t.Queued = true; t.Campaign = Number(op, "IdCampanya"); t.Agent = Number(op, "IdAgente"); Take(t, op); }
                    return Done(response, new XElement("IdTransaccion", t.Id));
                case "ForwardDocument":
                    t = Find(op, "CurrentTransactionId");
                    if (t == null) return Refused(response, 2, "Transaccion desconocida");
                    t.Closed = true;
                    t.Queued = false;
                    return Done(response, new XElement("IdTransaccion", NewTransaction(op, true).Id));
                case "QueueUpdate":
                    t = Find(op);
                    if (t == null || !t.Queued) return Refused(response, 3, "Transaccion no encolada");
                    t.Agent = Number(op, "IdAgente");
                    Take(t, op);
                    return Done(response);
                case "GetQueuePosition":
                    t = Find(op);
                    if (t == null || !t.Queued) return Refused(response, 3, "Transaccion no encolada");
                    int position = Queue(t.Campaign).ToList().IndexOf(t) + 1;
                    return Done(response, new XElement("QueuePosition", position), new XElement("EWT", position * 30));
                case "DeQueue":
                    t = Find(op);
                    if (t == null || !t.Queued) return Refused(response, 3, "Transaccion no encolada");
                    t.Queued = false;
                    return Done(response);
                case "NotifyRouteFail":
                    t = Find(op);
                    if (t == null) return Refused(response, 2, "Transaccion desconocida");
                    t.Routed = false;
                    t.Queued = true;
                    return Done(response);
                case "NotifyReadyToRoute":
                    t = Find(op);
                    if (t != null && t.Queued && t.Agent > 0)
                    {
                        t.Queued = false;
                        t.Routed = true;
                        events.Add(new XElement("RouteSelected", new XElement("IdTransaccion", t.Id), new XElement("Extension", t.Agent), new XElement("AutoAnswer", 1)));
                    }
                    return Done(response);
                case "RouterCloseTransaction":
                    t = Find(op);
                    if (t == null) return Refused(response, 2, "Transaccion desconocida");
                    t.Closed = true;
                    t.Queued = false;
                    events.Add(new XElement("RouteEnded", new XElement("IdTransaccion", t.Id), new XElement("CodigoCausa", Get(op, "IdFinal")), new XElement("Causa", "Transaccion cerrada")));
                    return Done(response);
                case "AsignarValorClave":
                    t = Find(op);
                    if (t == null) return Refused(response, 2, "Transaccion desconocida");
                    t.Values[Get(op, "Clave")] = Get(op, "Valor");
                    return Done(response);
                case "ObtenerValorClave":
                    t = Find(op);
                    string value;
                    if (t == null || !t.Values.TryGetValue(Get(op, "Clave"), out value)) return Refused(response, 4, "Clave desconocida");
                    return Done(response, new XElement("Valor", value));
                case "ObtenerGrupoValores":
                    t = Find(op);
                    if (t == null) return Refused(response, 2, "Transaccion desconocida");
                    var group = t.Values.Where(v => v.Key.StartsWith(Get(op, "RaizClaves"))).ToList();
                    return Done(response, new XElement("NumValores", group.Count),
                        new XElement("GrupoValores", group.Select(v => new XElement("ValorClave", new XElement("Clave", v.Key), new XElement("Valor", v.Value)))));
                case "OpenTicket":
                    long ticket = Interlocked.Increment(ref _nextId);
                    Tickets.Add(ticket);
                    return Done(response, new XElement("IdTicket", ticket));
                case "CloseTicket":
                    return Tickets.Remove(Number(op, "IdTicket")) ? Done(response) : Refused(response, 5, "Ticket desconocido");
                case "GetTicketList":
                    return Done(response, new XElement("NumTickets", Tickets.Count), new XElement("ListaTickets", Tickets.Select(id => new XElement("IdTicket", id))));
                case "GetCampaignStats":
                {
                    long campaign = Number(op, "idCampanya");
                    var queued = Queue(campaign).ToList();
                    return Done(response, new[] { "QueuedInteractiveInteractions", "NonQueuedInteractions", "DeliveringInteractions", "MaxPriorityInteractions", "MWT", "SLToday", "SLHour", "SLNow",
                        "SLACampaign", "ServiceObjective", "InsertWhenClosed", "QueueTimeout", "RestrictedInteractions", "RestrictedInteractionsAgent", "RestrictedInteractionsSkill" }
                        .Select(f => new XElement(f, 0)),
                        new XElement("QueuedInteractions", queued.Count), new XElement("QueueSize", queued.Count), new XElement("EWT", queued.Count * 30),
                        new XElement("ActiveAgents", Agents.Count(a => a.Value != 16)), new XElement("ConnectedAgents", Agents.Count));
                }
                case "GetCampaignDialerStats":
                    return Done(response, new[] { "AnswerTime", "TransactionTime", "QueueTime", "PositiveProbability", "LearningMode", "CurrentDialingCalls", "CurrentAnsweredCalls",
                        "NuisanceCallsRatio", "NuisanceCallsRatioToday", "NuisanceCallsRatioHour", "NuisanceCallsRatioNow", "DialerMode", "SimultaneousCallsRatio", "MaxSimultaneousCalls",
                        "Throttle", "NoAnswerTimeout", "DialerEngine", "DialerMWT", "MaxDialerNuisanceRate", "MaxNumDevices", "AgentsWaitTime", "AbandonRate", "DialerModeAbandoned" }
                        .Select(f => new XElement(f, 0)),
                        new XElement("CurrentQueuedCalls", Queue(Number(op, "idCampanya")).Count()), new XElement("ActiveAgents", Agents.Count(a => a.Value != 16)),
                        new XElement("AvailableAgents", Agents.Count(a => a.Value == 48)), new XElement("ConnectedAgents", Agents.Count));
                case "GetQueueInteractionsHisto":
                    return Done(response, Histo(Queue(Number(op, "idCampanya")).Count()));
                case "GetCampaignSLHisto":
                    return Done(response, Histo(0));
                case "GetCampaignDialerHisto":
                    return Done(response, new XElement("Series", op.Descendants().Where(e => e.Name.LocalName.EndsWith("Serie")).Select(e => new XElement(e.Name, Histo(0)))));
                case "GetManagedInteractions":
                {
                    var all = Transactions.Values.Where(x => x.Campaign == Number(op, "idCampanya")).ToList();
                    int answered = all.Count(x => x.Routed), abandoned = all.Count(x => x.Closed && !x.Routed);
                    return Done(response, new XElement("QueueInteractionsToday", all.Count), new XElement("QueueInteractionsHour", all.Count),
                        new XElement("AnsweredInteractionsToday", answered), new XElement("AnsweredInteractionsHour", answered),
                        new XElement("AbandonedInteractionsToday", abandoned), new XElement("AbandonedInteractionsHour", abandoned));
                }
                case "GetCampaignSkillsCounter":
                    return Done(response, Queue(Number(op, "IdCampanya")).SelectMany(x => x.Skills.Keys).GroupBy(s => s)
                        .Select(g => new XElement("Skill", new XElement("IdSkill", g.Key), new XElement("Count", g.Count()))));
                case "BeginChat":
                    Chats[Get(op, "IdRequest")] = Number(op, "IdAgente");
                    return Done(response);
                case "CloseChat":
                    return Chats.Remove(Get(op, "IdRequest")) ? Done(response) : Refused(response, 6, "Chat desconocido");
                case "SetEstadoAgenteAdm":
                    Agents[Number(op, "IdAgente")] = Get(op, "Estado") == "" ? 32 : int.Parse(Get(op, "Estado"));
                    return Done(response);
                case "DesconectarDeServicioAdm":
                    return Agents.Remove(Number(op, "IdAgente")) ? Done(response) : Refused(response, 7, "Agente no conectado");
                case "ForceReconnect":
                    return Done(response);
                case "SpyServerStartInAgent":
                    return Agents.ContainsKey(Number(op, "IdAgent")) ? Done(response, new XElement("IpAgent", "127.0.0.1")) : Refused(response, 7, "Agente no conectado");
                case "GetAgentsState":
                    return Done(response, Agents.Select(a => new XElement("Agente", new XElement("IdAgente", a.Key), new XElement("Estado", a.Value))));
                case "SendMessageRequest":
                    return Done(response, new XElement("NumAgents", op.Descendants().Count(e => e.Name.LocalName == "IdAgente" && Agents.ContainsKey((long)e))));
                case "ForceRefresh":
                    return Done("ForceRefresh", new XElement("Entity", Get(op, "Entity")), new XElement("EntityId", Get(op, "EntityId")));
                case "GetPbxConfig":
                    return Done(response, new XElement("ConnType", 1));
                case "WsGetLicenseData":
                case "GetLicenseData":
                case "ResetMasterKey":
                    return Refused(response, 99, "Licencias no disponibles");
                default:
                    return Refused(response, -1, "Operacion desconocida");
            }
        }
    }
}
