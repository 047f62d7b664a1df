// Stand-in for an MM7 SMS gateway (3GPP TS 23.140 MM7 over HTTP/SOAP), which cannot be had here.
// Usage: mono MM7Gateway.exe <port> <user> <password>
// It listens on http://127.0.0.1:<port>/, checks each request's Basic credentials against the
// ones it was started with, reads the SubmitReq and answers a SubmitRsp: StatusCode 1000
// (Success) with a new MessageID, or 4001 (Improper identification) for wrong credentials. Each
// accepted message is printed on standard output.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace MM7Gateway
{
    public static class Program
    {
        const string Mm7 = "http://www.3gpp.org/ftp/Specs/archive/23_series/23.140/schema/REL-5-MM7-1-2";

        public static void Main(string[] args)
        {
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[1] + ":" + args[2]));
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            int messageId = 0;
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                XDocument request = XDocument.Parse(body);
                string transaction = request.Descendants(XName.Get("TransactionID", Mm7)).Select(e => e.Value).FirstOrDefault();
                string status = "4001", text = "Improper identification", id = "";
                if (context.Request.Headers["Authorization"] == expected)
                {
                    Func<string, string> field = name => request.Descendants(XName.Get(name, Mm7)).Select(e => e.Value).FirstOrDefault();
                    Console.WriteLine("SubmitReq VASPID={0} VASID={1} ShortCode={2} To={3} Text={4}", field("VASPID"), field("VASID"),
                        field("ShortCode"), field("Number"), field("value"));
                    status = "1000";
                    text = "Success";
                    id = (++messageId).ToString();
                }
                XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/", mm7 = Mm7;
                var answer = new XDocument(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soapenv", soap),
                    new XElement(soap + "Header", new XElement(mm7 + "TransactionID", new XAttribute(XNamespace.Xmlns + "mm7", mm7), transaction)),
                    new XElement(soap + "Body", new XElement(mm7 + "SubmitRsp", new XAttribute("xmlns", Mm7),
                        new XElement(mm7 + "MM7Version", "5.3.0"),
                        new XElement(mm7 + "Status", new XElement(mm7 + "StatusCode", status), new XElement(mm7 + "StatusText", text)),
                        new XElement(mm7 + "MessageID", id)))));
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
