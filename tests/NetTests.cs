/*
 * Exercises the mail, SMS and REST clients and several helper types. The SMTP tests send through a
 * local server from Host.Smtp and read back what it stored with Mails. The SMS test checks what a
 * gateway started by Host.Stub reports through Said. The REST test runs its own HttpListener that
 * echoes each request. Other tests round-trip a MailMessage through SerializableMailMessage bytes,
 * drive SyncMessageQueue from two threads and check the MD5 extension helpers. Several checks
 * require that exception messages and ToString leave out the secrets passed in.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using WelnoVia.ZALTEVAN.ExtendedClases;
using WelnoVia.ZALTEVAN.ExtensionMethods;
using WelnoVia.Net;
using Xunit;

namespace WelnoVia.Tests
{
    public class NetTests
    {
        /// <summary>
        /// Reads every stored file under the server's mail/new directory. Callers take Single, so
        /// each test expects exactly one message to have arrived.
        /// </summary>
        private static string[] Mails(Host smtp)
        {
            return Directory.GetFiles(Path.Combine(smtp.Dir, "mail", "new")).Select(File.ReadAllText).ToArray();
        }

        [Fact]
        public void SmtpSendsPlainTextToEveryRecipient()
        {
            using (var smtp = Host.Smtp())
            {
                // m_sToMail holds two addresses separated by a comma, and m_sCC and m_sCCO add one
                // address each.
                var mail = new zaltevanSmtp("127.0.0.1", smtp.Port, "", "")
                {
                    m_sFromMail = "daemon@example.com", m_sFromName = "Daemon", m_sToMail = "ana@example.com,luis@example.com",
                    m_sCC = "cc@example.com", m_sCCO = "bcc@example.com", m_sSubject = "Plain", m_sContent = "Hello there", m_bIsBodyHtml = false,
                };
                Assert.True(mail.SendMail());
                // An empty first argument makes the constructor throw ArgumentException, and its
                // message must not repeat the third argument.
                Assert.DoesNotContain("s3cret", Assert.Throws<ArgumentException>(() => new zaltevanSmtp("", "user", "s3cret")).Message);
                string text = Mails(smtp).Single();
                Assert.Contains("Subject: Plain", text);
                Assert.Contains("Hello there", text);
                // All four recipients must be on the X-RcptTo line, in To, CC and CCO order, while
                // no Bcc header appears in the stored text.
                Assert.Contains("X-RcptTo: ana@example.com, luis@example.com, cc@example.com, bcc@example.com", text);
                Assert.DoesNotContain("Bcc:", text);
            }
        }

        [Fact]
        public void SmtpSendsHtmlWithItsInlineImageAndAttachment()
        {
            using (var smtp = Host.Smtp())
            {
                string image = Path.Combine(smtp.Dir, "logo.png"), attachment = Path.Combine(smtp.Dir, "report.txt");
                // A small binary image and a text attachment are written into the server's
                // directory for the message to pick up.
                File.WriteAllBytes(image, new byte[] { 137, 80, 78, 71, 1, 2, 3 });
                File.WriteAllText(attachment, "report body");
                var mail = new zaltevanSmtp("127.0.0.1", smtp.Port, "", "")
                {
                    m_sFromMail = "daemon@example.com", m_sFromName = "Daemon", m_sToMail = "ana@example.com", m_sSubject = "Html",
                    m_sContent = "<p>Hi <img src=\"cid:logo.png\"></p>", m_ArrImages = new[] { image }, m_ArrAdjuntos = new[] { attachment },
                };
                Assert.True(mail.SendMail());
                string text = Mails(smtp).Single();
                // Captures the boundary of the outer multipart/mixed part.
                string mixed = Regex.Match(text, "multipart/mixed; boundary=(\\S+)").Groups[1].Value;
                // Every line end is rewritten to CRLF first, so the check holds whatever line ends
                // the stored file uses. The alternative part must come right after the mixed
                // boundary, and the lowercase header name matters because Contains is
                // case-sensitive.
                Assert.Contains("--" + mixed + "\r\ncontent-type: multipart/alternative", text.Replace("\r", "").Replace("\n", "\r\n"));
                Assert.Contains("multipart/related", text);
                // "=3D" is the quoted-printable form of "=", so the HTML body is expected to be
                // sent quoted-printable.
                Assert.Contains("<p>Hi <img src=3D\"cid:logo.png\"></p>", text);
                Assert.Contains("content-ID: <logo.png>", text);
                // Both files are short enough that their base64 text appears unbroken on one line.
                Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(image)), text);
                Assert.Contains("filename=report.txt", text);
                Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(attachment)), text);
            }
        }

        [Fact]
        public void SmsIsSubmittedOrRefusedForItsCredentials()
        {
            // The gateway is started with the credentials vasp and secret. The second client uses
            // the password wrong and is refused.
            using (var gateway = Host.Stub("MM7Gateway", "{port} vasp secret"))
            {
                string url = "http://127.0.0.1:" + gateway.Port + "/mm7";
                var sms = new zaltevanSMS(url, "vasp", "secret", "VASP1", "VAS1", "clientpass", "22333") { m_sNDestino = "600111222 & 600333444", m_sMensaje = "Cita a las 9 & 10" };
                // SendSMS returns 1000 for the accepted submission and, further down, 4001 for the
                // refused one.
                Assert.Equal(1000, sms.SendSMS());
                // The ampersands in the numbers and in the text must reach the gateway unchanged.
                Assert.True(gateway.Said("SubmitReq VASPID=VASP1 VASID=VAS1 ShortCode=22333 To=600111222 & 600333444 Text=Cita a las 9 & 10"));
                Assert.DoesNotContain("secret", sms.ToString());
                // An empty URL throws ArgumentException, and its message must contain neither the
                // password nor the client password.
                string error = Assert.Throws<ArgumentException>(() => new zaltevanSMS("", "vasp", "secret", "VASP1", "VAS1", "clientpass", "22333")).Message;
                Assert.DoesNotContain("secret", error);
                Assert.DoesNotContain("clientpass", error);

                var refused = new zaltevanSMS(url, "vasp", "wrong", "VASP1", "VAS1", "clientpass", "22333") { m_sNDestino = "600111222", m_sMensaje = "x" };
                Assert.Equal(4001, refused.SendSMS());
            }
        }

        [Fact]
        public void RestClientSendsQueryBodyAndHeadersAndFailsOnAnError()
        {
            int port = Host.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The background server answers exactly three requests, matching the three MakeRequest
            // calls. Each answer echoes the method, path with query, X-Token header and body, with
            // status 404 for any path ending in /missing.
            var server = Task.Run(() =>
            {
                for (int i = 0; i < 3; i++)
                {
                    var context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.StatusCode = context.Request.Url.AbsolutePath.EndsWith("/missing") ? 404 : 200;
                    byte[] answer = Encoding.UTF8.GetBytes(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + context.Request.Headers["X-Token"] + " " + body);
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });
            try
            {
                var client = new RestClient("http://127.0.0.1:" + port + "/api/");
                // The space is encoded as "+" and "á" as its UTF-8 percent escapes. The two
                // trailing spaces come from the missing X-Token header and the empty body.
                Assert.Equal("GET /api/items?name=a+b&city=M%C3%A1laga  ",
                    client.MakeRequest("items", new QueryStringBuilder().addOrUpdate("name", "a b").addOrUpdate("city", "Málaga")));
                // These settings stay on the client, so the next call goes out as a POST carrying
                // X-Token t1.
                client.Method(HttpVerb.POST).ContentType("application/json").Headers.Add(new KeyValuePair<string, string>("X-Token", "t1"));
                // With a null query the path still ends in "?".
                Assert.Equal("POST /api/items? t1 {\"id\":1}", client.MakeRequest("items", null, "{\"id\":1}"));
                // The 404 surfaces as a WebException whose Response holds the status.
                var error = Assert.Throws<WebException>(() => client.MakeRequest("missing"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
                server.Wait(5000);
            }
            finally
            {
                // Closing in finally releases the port even when an assertion has failed.
                listener.Close();
            }
        }

        [Fact]
        public void SerializableMailMessageComesBackWhole()
        {
            // The message has a From display name, a CC address, a custom header, an HTML
            // alternate view and an attachment backed by a stream, and every one of them must
            // survive the round trip.
            var original = new MailMessage(new MailAddress("from@example.com", "From"), new MailAddress("to@example.com")) { Subject = "Subject", Body = "Body" };
            original.CC.Add("cc@example.com");
            original.Headers.Add("X-Campaign", "7");
            original.AlternateViews.Add(AlternateView.CreateAlternateViewFromString("<b>html</b>", Encoding.UTF8, "text/html"));
            original.Attachments.Add(new Attachment(new MemoryStream(Encoding.ASCII.GetBytes("data")), "data.txt", "text/plain"));

            byte[] bytes = new SerializableMailMessage(original).GetByteArray();
            MailMessage copy = SerializableMailMessage.GetSerializableMailMessage(bytes).GetMailMessage();

            // The display name comes back quoted in front of the address.
            Assert.Equal("\"From\" <from@example.com>", copy.From.ToString());
            Assert.Equal("to@example.com", copy.To.Single().Address);
            Assert.Equal("cc@example.com", copy.CC.Single().Address);
            Assert.Equal("Subject", copy.Subject);
            Assert.Equal("7", copy.Headers["X-Campaign"]);
            Assert.Equal("<b>html</b>", new StreamReader(copy.AlternateViews.Single().ContentStream).ReadToEnd());
            Assert.Equal("data.txt", copy.Attachments.Single().Name);
            Assert.Equal("data", new StreamReader(copy.Attachments.Single().ContentStream).ReadToEnd());

            // An empty MailMessage comes back with From still null.
            Assert.Null(SerializableMailMessage.GetSerializableMailMessage(new SerializableMailMessage(new MailMessage()).GetByteArray()).GetMailMessage().From);
            // ThrowsAny accepts an exception from either the constructor or GetMailMessage when
            // the input is null.
            Assert.ThrowsAny<Exception>(() => new SerializableMailMessage(null).GetMailMessage());
            using (var other = new MemoryStream())
            {
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(other, new System.Collections.ArrayList { "x" });
                // Bytes holding a serialized ArrayList instead of a SerializableMailMessage are
                // rejected with SerializationException.
                Assert.Throws<System.Runtime.Serialization.SerializationException>(() => SerializableMailMessage.GetSerializableMailMessage(other.ToArray()));
            }
        }

        [Fact]
        public void MessageQueueHandsMessagesInOrderAndAFirstMessageAtOnce()
        {
            using (var queue = new SyncMessageQueue<string>())
            {
                // The writer runs on another task, and each WaitMessage blocks until a message
                // arrives, handing them out in the order queued.
                var writer = Task.Run(() => { queue.QueueMessage("one"); queue.QueueMessage("two"); });
                Assert.Equal("one", queue.WaitMessage());
                Assert.Equal("two", queue.WaitMessage());
                writer.Wait();

                string first = null;
                var reader = Task.Run(() => queue.WaitMessage(3000, out first));
                // The pause lets the reader start waiting before SetFirstMessage is called.
                Thread.Sleep(200);
                queue.SetFirstMessage("urgent");
                Assert.True(reader.Wait(2000) && reader.Result);
                Assert.Equal("urgent", first);
                // Once the urgent message has been taken the queue is empty, so a 50 ms wait
                // returns false.
                Assert.False(queue.WaitMessage(50, out first));

                // An infinite wait woken by a stale signal goes on waiting.
                queue.QueueMessage("a"); queue.QueueMessage("b");
                queue.WaitMessage(); queue.WaitMessage();
                // The infinite wait must return "c", the message queued after it started, rather
                // than coming back without a message.
                var infinite = Task.Run(() => queue.WaitMessage(Timeout.Infinite, out first) ? first : null);
                Thread.Sleep(200);
                queue.QueueMessage("c");
                Assert.Equal("c", infinite.Result);
            }
        }

        [Fact]
        public void Md5HashesAndVerifiesText()
        {
            using (MD5 md5 = MD5.Create())
            {
                string hash = md5.GetMd5Hash("secret");
                Assert.Equal("5ebe2294ecd0e0f08eab7690d2a6ee69", hash);
                // The expected hash is compared in uppercase and still verifies, so the hex
                // comparison ignores case. Changing the case of the input text does not verify.
                Assert.True(md5.VerifyMd5Hash("secret", hash.ToUpperInvariant()));
                Assert.False(md5.VerifyMd5Hash("Secret", hash));
            }
        }
    }
}
