using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using WelnoVia.ZALTEVAN.Ami;
using Xunit;

namespace WelnoVia.Tests
{
    public class AmiTests
    {
        private static Host Ami()
        {
            return Host.Stub("AmiServer", "{port} manager s3cret 100,200 300");
        }

        [Fact]
        public void LogsInWithItsSecretOnlyAndRunsCliCommands()
        {
            using (var ami = Ami())
            {
                Assert.Throws<Exception>(() => new AmiClient("127.0.0.1", ami.Port, "manager", "wrong", 5000));
                using (var client = new AmiClient("127.0.0.1", ami.Port, "manager", "s3cret", 5000))
                {
                    Assert.Equal(new Version(5, 0, 1), client.AsteriskManagerVersion);
                    Assert.Equal(new Version(16, 2), client.AsteriskVersion);
                    Assert.Equal(new[] { "Asterisk 16.2.1 built by stand-in" }, client.ExecuteCLI("core show version"));
                    Assert.StartsWith("No such command", client.ExecuteCLI("core show nothing").Single());
                }
            }

            // A server that closes the connection after the login request: the client fails instead of spinning.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    var reader = new StreamReader(peer.GetStream());
                    byte[] banner = Encoding.ASCII.GetBytes("Asterisk Call Manager/5.0.1\r\n");
                    peer.GetStream().Write(banner, 0, banner.Length);
                    while (reader.ReadLine() != "") { }
                }
            });
            Task login = Task.Run(() => new AmiClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "manager", "s3cret", 5000));
            Assert.IsType<IOException>(Assert.Throws<AggregateException>(() => login.Wait(10000)).InnerException);
            listener.Stop();
        }

        [Fact]
        public void OriginatedCallsAreFoundByChannelAndSipCallIdAndHungUp()
        {
            using (var ami = Ami())
            using (var client = new AmiClient("127.0.0.1", ami.Port, "manager", "s3cret", 5000))
            {
                Assert.True(client.Call("SIP/100", "SIP/200", "Agent <100>"));
                Assert.True(client.ChanSpy(AmiClient.ChanSpyMode.Whisper, "SIP/200", "SIP/100"));
                Assert.Equal(new[] { "SIP/100-00000001", "SIP/200-00000002" }, client.GetChannels());

                string callId = client.GetSipCallIdFromChannel("SIP/100-00000001");
                Assert.EndsWith("@127.0.0.1", callId);
                Assert.Equal("SIP/100-00000001", client.GetChannelFromSIPCallId(callId, "100"));

                Assert.True(client.Call("PJSIP/300", "SIP/100"));
                string pjsipCallId = client.GetSipCallIdFromChannel("PJSIP/300-00000003");
                Assert.Equal("PJSIP/300-00000003", client.GetChannelFromSIPCallId(pjsipCallId, "300"));
                Assert.Equal("", client.GetVar("SIP/200-00000002", "CALLERID(num)"));

                Assert.True(client.Hangup("SIP/200-00000002"));
                Assert.False(client.Hangup("SIP/200-00000002"));
                Assert.Equal(new[] { "SIP/100-00000001", "PJSIP/300-00000003" }, client.GetChannels());
            }
        }

        [Fact]
        public void RecordsPlaysDigitsAndTellsTheTechnology()
        {
            using (var ami = Ami())
            using (var client = new AmiClient("127.0.0.1", ami.Port, "manager", "s3cret", 5000))
            {
                client.Call("SIP/100", "SIP/200");
                const string channel = "SIP/100-00000001";
                Assert.True(client.Monitor(channel, "call1", "wav", true));
                Assert.True(client.StopMonitor(channel));
                Assert.Throws<Exception>(() => client.StopMonitor(channel));
                Assert.True(client.MixMonitor(channel, "call1.wav", "b"));
                Assert.True(client.StopMixMonitor(channel));
                Assert.True(client.PlayDTMF(channel, '5'));
                Assert.True(client.Hangup(channel));

                Assert.Equal("SIP", client.GetExtensionTech("100"));
                Assert.Equal("PJSIP", client.GetExtensionTech("300"));
                Assert.Null(client.GetExtensionTech("400"));
                Assert.Equal(new[] { "Asterisk 16.2.1 built by stand-in" }, client.ExecuteCLI("core show version"));
            }
        }
    }
}
