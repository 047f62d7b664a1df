/*
 * Drives a zaltevanCommMisc client against the server that Host.Stub starts under the name
 * MiscServer. All tests except the last share one server through the class fixture and connect to
 * it with Connect. Each test works one area of the client, checks the return values, out codes and
 * raised events, and then calls Stop. The areas are routing and queueing, documents,
 * per-transaction keys, tickets, campaign statistics, chats, agent administration, server
 * configuration, and licence and master-key requests. Calls report failure by returning -1 and
 * filling the code and cause out parameters, so success is asserted as NotEqual(-1).
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using WelnoVia.Enumerator;
using ZALTEVAN.Evolution.Types.DTO;
using Xunit;

namespace WelnoVia.Tests
{
    /// <summary>Test helper: the Misc stand-in started once for these tests.</summary>
    public sealed class MiscServerFixture : IDisposable
    {
        /// <summary>
        /// xUnit creates this once for the whole MiscTests class through IClassFixture and disposes
        /// it after the last test, so every test that calls Connect talks to this same server.
        /// </summary>
        public readonly Host Server = Host.Stub("MiscServer", "{port}");
        public void Dispose() { Server.Dispose(); }
    }

    /// <summary>
    /// xUnit builds a new MiscTests instance for each test, so only the server reached through
    /// _server is shared between them.
    /// </summary>
    public class MiscTests : IClassFixture<MiscServerFixture>
    {
        private readonly Host _server;

        public MiscTests(MiscServerFixture fixture) { _server = fixture.Server; }

        /// <summary>
        /// Connects to the shared server's port on the loopback address and starts the client
        /// before handing it back. The third constructor argument is the one the timeout test
        /// lowers from 5000 to 300. useCharReader goes straight to Start, and the first test tries
        /// both values.
        /// </summary>
        private zaltevanCommMisc Connect(bool useCharReader = false)
        {
            var misc = new zaltevanCommMisc("127.0.0.1", _server.Port, 5000);
            misc.Start(useCharReader);
            return misc;
        }

        [Fact]
        public void StartsWithEitherReaderAndStopsRaisingCleanConnection()
        {
            // Each reader setting gets its own connection, which is started, used once and
            // stopped.
            foreach (bool useCharReader in new[] { false, true })
            {
                var misc = Connect(useCharReader);
                int cleaned = 0;
                // The handler is attached after Start, so nothing raised while connecting is
                // counted; exactly one event is expected, from Stop.
                misc.OnCleanConnection += (s, e) => cleaned++;
                Assert.True(misc.IsConnectionStarted());
                string cause;
                long ticket;
                // One OpenTicket round trip shows that requests get through. The same variable
                // takes both out strings, so only the return value is checked.
                Assert.NotEqual(-1, misc.OpenTicket("", out ticket, out cause, out cause));
                misc.Stop();
                Assert.False(misc.IsConnectionStarted());
                Assert.Equal(1, cleaned);
            }
        }

        [Fact]
        public void QueuedTransactionIsRoutedAndEnded()
        {
            var misc = Connect();
            // The route events are awaited with SpinUntil, which suggests they can arrive on
            // another thread, so these lists are filled and polled under a lock.
            var selected = new List<zaltevanCommMisc.RouteSelectedEventArgs>();
            var ended = new List<zaltevanCommMisc.RouteEndedEventArgs>();
            var preResponses = new List<long>();
            misc.OnRouteSelected += (s, e) => { lock (selected) selected.Add(e); };
            misc.OnRouteEnded += (s, e) => { lock (ended) ended.Add(e); };
            // Both pre-response events feed one list without a lock. The later order check expects
            // each handler to have run before its call returned.
            misc.OnPreQueueResponse += (s, e) => preResponses.Add(e.idTransaccion);
            misc.OnPreRouterOpenTransactionResponse += (s, e) => preResponses.Add(e.idTransaccion);
            string code, cause;
            long opened, first, second;

            Assert.NotEqual(-1, misc.RouterOpenTransaction(7, new Dictionary<string, string> { { "cliente", "42" } }, "600111222", "900", "", out opened, out code, out cause));
            // Passing opened as the last id argument makes Queue reuse that transaction, which is
            // why first must equal opened.
            Assert.NotEqual(-1, misc.Queue(7, 0, new Dictionary<long, long> { { 3, 50 } }, 0, 5, null, 0, "600111222", "900", "", opened, out first, out code, out cause));
            Assert.Equal(opened, first);
            // This overload takes no transaction id and yields a new one, second.
            Assert.NotEqual(-1, misc.Queue(7, 0, null, 0, 1, null, 0, "600333444", "900", "", out second, out code, out cause));
            // The expected order is the open's pre-response and then one per Queue call; with
            // opened equal to first, this reads [opened, opened, second].
            Assert.Equal(new[] { opened, first, second }, preResponses);

            zaltevanCommMisc.GetQueuePositionData position;
            Assert.NotEqual(-1, misc.GetQueuePosition(first, out position, out code, out cause));
            // first is at position 1 before QueueUpdate and at position 2 after it. The 101 passed
            // to QueueUpdate is what comes back later as sExtension when first is routed.
            Assert.Equal(1, position.QueuePosition);
            Assert.NotEqual(-1, misc.QueueUpdate(first, 101, null, 0, 0, out code, out cause));
            misc.GetQueuePosition(first, out position, out code, out cause);
            Assert.Equal(2, position.QueuePosition);

            // second can be dequeued only once. The repeat returns -1 with code "3", and second
            // then has no queue position.
            Assert.NotEqual(-1, misc.DeQueue(second, 3, out code, out cause));
            Assert.Equal(-1, misc.DeQueue(second, 3, out code, out cause));
            Assert.Equal("3", code);
            Assert.Equal(-1, misc.GetQueuePosition(second, out position, out code, out cause));

            // Unlike most calls this one returns a bool. The route choice comes back later through
            // OnRouteSelected, which is awaited for up to 5000 ms.
            Assert.True(misc.NotifyReadyToRoute(first));
            Assert.True(SpinWait.SpinUntil(() => { lock (selected) return selected.Count == 1; }, 5000));
            Assert.Equal("101", selected[0].sExtension);
            Assert.Equal(first, selected[0].idTransaccion);
            Assert.True(selected[0].bAutoAnswer);
            Assert.NotEqual(-1, misc.NotifyRouteFail(first, "NOANSWER"));
            // Closing with cause 12 raises OnRouteEnded, whose sCodigoCausa is the string "12".
            // The text argument contains an ampersand and the call is still expected to succeed.
            Assert.NotEqual(-1, misc.RouterCloseTransaction(first, 12, 0, 0, "9:00 & 18:00", 0, out code, out cause));
            Assert.True(SpinWait.SpinUntil(() => { lock (ended) return ended.Count == 1; }, 5000));
            Assert.Equal(first, ended[0].idTransaccion);
            Assert.Equal("12", ended[0].sCodigoCausa);
            // A transaction that is already closed cannot be closed again.
            Assert.Equal(-1, misc.RouterCloseTransaction(first, 12, 0, 0, "", 0, out code, out cause));
            misc.Stop();
        }

        /// <summary>
        /// A queued document gets an id, and forwarding it yields a different id. A second forward
        /// of the same queued id is expected to fail, leaving forwarded at -1 with code "2".
        /// </summary>
        [Fact]
        public void DocumentsAreQueuedAndForwarded()
        {
            var misc = Connect();
            string code, cause;
            long queued, forwarded;
            Assert.NotEqual(-1, misc.QueueDocument(8, 0, null, 0, 1, null, 0, "ana@example.com", "info@example.com", 501, 1, "Consulta", 0, out queued, out code, out cause));
            Assert.NotEqual(-1, misc.ForwardDocument(queued, 9, 0, null, 0, 1, null, 0, "ana@example.com", "ventas@example.com", 501, 1, "Consulta", out forwarded, out code, out cause));
            Assert.NotEqual(queued, forwarded);
            misc.ForwardDocument(queued, 9, 0, null, 0, 1, null, 0, "a", "b", 501, 1, "x", out forwarded, out code, out cause);
            Assert.Equal(-1, forwarded);
            Assert.Equal("2", code);
            misc.Stop();
        }

        /// <summary>
        /// Keys set on one transaction are read back one by one and as a prefix group.
        /// </summary>
        [Fact]
        public void KeysAreStoredAndReadPerTransaction()
        {
            var misc = Connect();
            string code, cause, value;
            long id;
            // A null key dictionary is accepted when the transaction is opened.
            misc.RouterOpenTransaction(7, null, "a", "b", "", out id, out code, out cause);
            Assert.NotEqual(-1, misc.AsignarValorClave(id, "cliente.nombre", "Ana & Luis", out code, out cause));
            Assert.NotEqual(-1, misc.AsignarValorClave(id, "cliente.tel", "600111222", out code, out cause));
            Assert.NotEqual(-1, misc.AsignarValorClave(id, "pedido", "77", out code, out cause));
            Assert.NotEqual(-1, misc.ObtenerValorClave(id, "cliente.nombre", out value, out code, out cause));
            // A value containing an ampersand reads back unchanged.
            Assert.Equal("Ana & Luis", value);
            // Reading a key that was never set returns -1 with code "4".
            Assert.Equal(-1, misc.ObtenerValorClave(id, "nada", out value, out code, out cause));
            Assert.Equal("4", code);
            zaltevanCommMisc.ObtenerGrupoValoresData group;
            // The prefix "cliente." matches two of the three keys and leaves out "pedido".
            // dicValorClave is indexed by the full key name.
            Assert.NotEqual(-1, misc.ObtenerGrupoValores(id, "cliente.", out group, out code, out cause));
            Assert.Equal(2, group.NumValores);
            Assert.Equal("600111222", group.dicValorClave["cliente.tel"]);
            misc.Stop();
        }

        /// <summary>
        /// OpenTicket is called once with an empty string and once with SEP01, and both ids must
        /// appear in GetTicketList. After the first close, a second close fails and the list no
        /// longer holds that ticket.
        /// </summary>
        [Fact]
        public void TicketsAreOpenedListedAndClosed()
        {
            var misc = Connect();
            string code, cause;
            long first, second;
            misc.OpenTicket("", out first, out code, out cause);
            Assert.NotEqual(-1, misc.OpenTicket("SEP01", out second, out code, out cause));
            zaltevanCommMisc.GetTicketListData list;
            Assert.NotEqual(-1, misc.GetTicketList(out list, out code, out cause));
            Assert.Contains(first, list.listTickets);
            Assert.Contains(second, list.listTickets);
            Assert.NotEqual(-1, misc.CloseTicket(first, out code, out cause));
            Assert.Equal(-1, misc.CloseTicket(first, out code, out cause));
            misc.GetTicketList(out list, out code, out cause);
            Assert.DoesNotContain(first, list.listTickets);
            misc.Stop();
        }

        [Fact]
        public void CampaignStatisticsCountItsQueue()
        {
            var misc = Connect();
            string code, cause;
            long id;
            // Two queued interactions on campaign 30, each with its own dictionary, are what every
            // statistic below is expected to count as 2.
            misc.Queue(30, 0, new Dictionary<long, long> { { 4, 10 } }, 0, 1, null, 0, "a", "b", "", out id, out code, out cause);
            misc.Queue(30, 0, new Dictionary<long, long> { { 4, 20 } }, 0, 1, null, 0, "c", "d", "", out id, out code, out cause);
            zaltevanCommMisc.GetCampaignStatsData stats;
            Assert.NotEqual(-1, misc.GetCampaignStats(30, out stats, out code, out cause));
            Assert.Equal(2, stats.QueuedInteractions);
            zaltevanCommMisc.GetCampaignDialerStatsData dialer;
            Assert.NotEqual(-1, misc.GetCampaignDialerStats(30, out dialer, out code, out cause));
            Assert.Equal(2, dialer.CurrentQueuedCalls);
            zaltevanCommMisc.GetHistoData histo;
            Assert.NotEqual(-1, misc.GetQueueInteractionsHisto(30, out histo));
            // The interactions histogram is expected to hold a single slot containing both
            // interactions.
            Assert.Equal(new[] { 2 }, histo.listTimeSlot);
            Assert.NotEqual(-1, misc.GetCampaignSLHisto(30, out histo));
            zaltevanCommMisc.GetDialerHistoData dialerHisto;
            // Only GetDialedCalls is set on the flags, and only the series it fills,
            // xSerieLlamadasRealizadas, is checked.
            Assert.NotEqual(-1, misc.GetCampaignDialerHisto(new zaltevanCommMisc.CampaignDialerHistoFlags(30) { GetDialedCalls = true }, out dialerHisto));
            Assert.Equal(60, dialerHisto.xSerieLlamadasRealizadas.MaxTimeSlots);
            zaltevanCommMisc.GetManagedInteractionsData managed;
            Assert.NotEqual(-1, misc.GetManagedInteractions(30, out managed));
            Assert.Equal(2, managed.QueueInteractionsToday);
            XElement skills;
            Assert.NotEqual(-1, misc.InvokeGetCampaignSkillsCounters(30, out skills));
            // Single throws unless the skills XML holds exactly one Count element.
            Assert.Equal("2", skills.Descendants("Count").Single().Value);
            misc.Stop();
        }

        /// <summary>
        /// Here the code out parameter is a long, not a string. A chat closes once; the second
        /// close returns -1 with code 6.
        /// </summary>
        [Fact]
        public void ChatsBeginAndClose()
        {
            var misc = Connect();
            long code;
            string cause;
            Assert.NotEqual(-1, misc.BeginChat("chat-1", 101, "https://example.com/chat", out code, out cause));
            Assert.NotEqual(-1, misc.CloseChat("chat-1", 0, "fin", out code, out cause));
            Assert.Equal(-1, misc.CloseChat("chat-1", 0, "fin", out code, out cause));
            Assert.Equal(6, code);
            misc.Stop();
        }

        [Fact]
        public void AgentsAreAdministered()
        {
            var misc = Connect();
            string code, cause;
            // The third argument is null for one agent and 3 for the other.
            Assert.NotEqual(-1, misc.SetEstadoAgenteAdm(201, EEstadoAgente.Disponible, null, out code, out cause));
            Assert.NotEqual(-1, misc.SetEstadoAgenteAdm(202, EEstadoAgente.NoDisponible, 3, out code, out cause));
            XElement agents;
            Assert.NotEqual(-1, misc.InvokeGetAgentsState(out agents));
            // Agent 201 must be listed with the Estado value the server reports after it was set
            // to Disponible.
            Assert.Contains(agents.Descendants("Agente"), a => a.Element("IdAgente").Value == "201" && a.Element("Estado").Value == "48");
            var values = new NameValueCollection();
            // values is passed by ref, and the call fills it, including IpAgent.
            Assert.NotEqual(-1, misc.InvokeSpyServerStartInAgent(1, 201, 9, ref values));
            Assert.Equal("127.0.0.1", values["IpAgent"]);
            XElement sent;
            // The request names two IdAgente elements, and the answer's NumAgents counts both.
            Assert.NotEqual(-1, misc.InvokeSendMessageToAgents("<SendMessageRequest><IdAgente>201</IdAgente><IdAgente>202</IdAgente><Message>Hola</Message></SendMessageRequest>", out sent));
            Assert.Equal("2", sent.Element("NumAgents").Value);
            Assert.NotEqual(-1, misc.ForceReconnect(5, new List<long> { 201 }, out code, out cause));
            // Agent 202 can be disconnected only once. After that, starting a spy on it also
            // fails.
            Assert.NotEqual(-1, misc.DesconectarDeServicioAdm(202, out code, out cause));
            Assert.Equal(-1, misc.DesconectarDeServicioAdm(202, out code, out cause));
            Assert.Equal(-1, misc.InvokeSpyServerStartInAgent(1, 202, 9, ref values));
            misc.Stop();
        }

        [Fact]
        public void ServerConfigurationIsRefreshedAndRead()
        {
            var misc = Connect();
            string code, cause;
            // The refresh is asked for campaign 7, and the PBX configuration is then expected to
            // read back as CtcCsta.
            Assert.NotEqual(-1, misc.ForceRefresh(zaltevanCommMisc.EvoServerEntity.Campaign, 7, out code, out cause));
            zaltevanCommMisc.PbxConfigData pbx;
            Assert.NotEqual(-1, misc.GetPbxConfig(out pbx, out code, out cause));
            Assert.Equal(zaltevanCommMisc.PbxType.CtcCsta, pbx.PbxType);
            misc.Stop();
        }

        [Fact]
        public void LicenceAndMasterKeyRequestsAreRefused()
        {
            var misc = Connect();
            XElement licences;
            // The call returns -1 but still fills licences with a Resultado of "0" and a Causa
            // text.
            Assert.Equal(-1, misc.InvokeGetEvoLicenses("agents", out licences));
            Assert.Equal("0", licences.Element("Resultado").Value);
            Assert.Equal("Licencias no disponibles", licences.Element("Causa").Value);
            Assert.NotNull(misc.InvokeGetEvoMasterKey());
            // A password containing "<" still yields a non-null answer.
            Assert.NotNull(misc.InvokeResetEvoMasterKey(new ResetMasterKeyRequest { Password = "x<y" }));
            misc.Stop();
        }

        /// <summary>
        /// This test uses its own server, so pausing it leaves the shared one untouched.
        /// </summary>
        [Fact]
        public void RequestWithoutAnswerTimesOut()
        {
            using (var server = Host.Stub("MiscServer", "{port}"))
            {
                // A 300 in place of 5000 lets each unanswered request fail quickly.
                var misc = new zaltevanCommMisc("127.0.0.1", server.Port, 300);
                misc.Start();
                // The calls after this signal are expected to fail with a timeout.
                server.Signal("STOP");
                try
                {
                    string code, cause;
                    long id;
                    Assert.Equal(-1, misc.RouterOpenTransaction(7, null, "a", "b", "", out id, out code, out cause));
                    // On failure the out id is set to -1 as well as the return value.
                    Assert.Equal(-1, id);
                    Assert.Equal(-1, misc.ForwardDocument(1, 9, 0, null, 0, 1, null, 0, "a", "b", 501, 1, "x", out id, out code, out cause));
                    Assert.StartsWith("Se ha producido un timeout", cause);
                }
                finally
                {
                    // The resume signal and Stop run even if an assertion fails, so the client is
                    // stopped before using disposes the server.
                    server.Signal("CONT");
                    misc.Stop();
                }
            }
        }
    }
}
