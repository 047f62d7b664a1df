/*
 * Builds an MM7 SubmitReq SOAP message for one text message, posts it with HTTP Basic
 * authentication to the gateway URL and returns the StatusCode from the reply as an int. The
 * constructor stores the gateway settings, rejects null or empty ones and prepares the fixed
 * opening (inicabecera) and closing tags (cola). SendSMS puts a per-call header, the sender block,
 * the recipient and the message text between those two pieces. Callers set m_sNDestino and
 * m_sMensaje before each SendSMS call, and an HTTP status other than 200 raises zaltevanException.
 */
using System;
using System.IO;
using System.Data;
using System.Timers;
using System.Text;
using System.Web;
using System.Net;
using System.Xml;

namespace WelnoVia.Net
{
 public class zaltevanSMS : zaltevanBase
 {
  // Variables de entorno
  private string _sURL;
  private string _sUsuario;
  private string _sPassword;
  private string _sVASPID;
  private string _sVASID;
  private string _sPASSCLIENTE;
  private string _sShortCode;
  private string _sNDestino;
  private string _sMensaje;

  protected string m_sURL
  {
   get { return _sURL; }
   set { _sURL = value; }
  }

  protected string m_sUsuario
  {
   get { return _sUsuario; }
   set { _sUsuario = value; }
  }

  protected string m_sPassword
  {
   get { return _sPassword; }
   set { _sPassword = value; }
  }

  protected string m_sVASPID
  {
   get { return _sVASPID; }
   set { _sVASPID = value; }
  }

  protected string m_sVASID
  {
   get { return _sVASID; }
   set { _sVASID = value; }
  }
  	
  protected string m_sPASSCLIENTE
  {
   get { return _sPASSCLIENTE; }
   set { _sPASSCLIENTE = value; }
  }	

  protected string m_sShortCode
  {
   get { return _sShortCode; }
   set { _sShortCode = value; }
  }

  /// <summary>
  /// Only the destination number and the message text are public; the other settings are protected
  /// and come from the constructor.
  /// </summary>
  public string m_sNDestino
  {
   get { return _sNDestino; }
   set { _sNDestino = value; }
  }

  public string m_sMensaje
  {
   get { return _sMensaje; }
   set { _sMensaje = value; }
  }

  public zaltevanSMS(string sURL, string sUsuario, string sPassword, string sVASPID, string sVASID, string sPASSCLIENTE, string sShortCode)
  {
   m_sURL=sURL;
   m_sUsuario=sUsuario;
   m_sPassword=sPassword;
   m_sVASPID=sVASPID;
   m_sVASID=sVASID;
   m_sPASSCLIENTE=sPASSCLIENTE;
   m_sShortCode=sShortCode;

   // Nulls are checked before empty strings, so a null argument gives ArgumentNullException rather
   // than ArgumentException.
   if (sURL==null || sUsuario==null || sPassword==null || sVASPID==null || sVASID==null || sPASSCLIENTE==null || sShortCode==null)
    throw new ArgumentNullException();

   // The message repeats the arguments with both passwords shown as ****, so it can be logged
   // without exposing them.
   if (sURL=="" || sUsuario=="" || sPassword=="" || sVASPID=="" || sVASID=="" || sPASSCLIENTE=="" || sShortCode=="")
    throw new ArgumentException(String.Format("zaltevanSMS - zaltevanSMS({0},{1},****,{2},{3},****,{4})",sURL,sUsuario,sVASPID,sVASID,sShortCode));

   inicabecera = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n";
   inicabecera += "<soapenv:Envelope xsi:schemaLocation=\"http://schemas.xmlsoap.org/soap/envelope/ soapenvelope.xsd\"\n xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"\n xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"\n xmlns:xsi=\"schemaLocation\">\n";
   // cola starts as null, and += on a null string behaves like concatenating onto "", so cola ends
   // up holding only these three closing tags. They close SubmitReq and Body, which SendSMS opens,
   // and the Envelope opened in inicabecera.
   cola += "</SubmitReq>\n";
   cola += "</soapenv:Body>\n";
   cola += "</soapenv:Envelope> \n ";
  }

  public override string ToString()
  {
   return String.Format("SMS sURL = {0} : sUsuario = {1} : sPassword = ****", m_sURL, m_sUsuario);
  }

  public int SendSMS()
  {
   string sCabecera;
   string sBody;
   string sRecipients;
   string sExtraData;
   string sPeticion;
   Stream oStream;
   StreamReader oStreamReader;
   string sResponse="-1";
   XmlNode xmlNodeStatusCode;
   XmlNamespaceManager objNameSpace;
   XmlDocument doc;

   // ToBinary packs the current local time into a long, which is written as decimal text inside
   // the TransactionID header element.
   _TransactionID = DateTime.Now.ToBinary();

   sCabecera = "<soapenv:Header><mm7:TransactionID soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"\n soapenv:actor=\"1\" soapenv:mustUnderstand=\"1\" xmlns:mm7=\"http://www.3gpp.org/ftp/Specs/archive/23_series/23.140/schema/REL-5-MM7-1-2\"\n";
   sCabecera = sCabecera + " xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\">" + _TransactionID.ToString() + "</mm7:TransactionID></soapenv:Header>\n";

   sBody = "<soapenv:Body>\n";
   sBody += "<SubmitReq xmlns=\"http://www.3gpp.org/ftp/Specs/archive/23_series/23.140/schema/REL-5-MM7-1-2\"\n xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\n xsi:schemaLocation=\"http://www.3gpp.org/ftp/Specs/archive/23_series/23.140/schema/REL-5-MM7-1-2 mm7-extended.xsd\">\n";
   sBody+="<MM7Version>5.3.0</MM7Version>\n";
   sBody+="<SenderIdentification>\n";
   // Sender fields and the password are inserted without escaping; the destination number and the
   // message text below are encoded.
   sBody+="<VASPID>" + m_sVASPID + "</VASPID>\n" ;
   sBody+="<VASID>" + m_sVASID + "</VASID>\n";
   sBody+="<Password>" + m_sPASSCLIENTE + "</Password>\n" ;
   sBody+="<SenderAddress>\n";
   sBody+="<ShortCode>" + m_sShortCode + "</ShortCode>\n";
   sBody+="</SenderAddress>\n";
   sBody+="</SenderIdentification>\n";

   sRecipients = "<Recipients>\n";
   sRecipients+="<To>\n";
   sRecipients+="<Number>" + HttpUtility.HtmlEncode(m_sNDestino) + "</Number>\n";
   sRecipients+="</To>\n";
   sRecipients+="</Recipients>\n";

   sExtraData = "<MessageExtraData>\n";
   sExtraData+="<element>\n";
   sExtraData+="<key>SMSText</key>\n";
   // HtmlEncode escapes <, >, & and quotes so the message text cannot break the XML, for example
   // "a<b" becomes "a&lt;b".
   sExtraData+="<value>" + HttpUtility.HtmlEncode(m_sMensaje) +"</value>\n";
   sExtraData+="</element>\n";
   sExtraData+="</MessageExtraData>\n";

   // The order gives well-formed XML: prologue and Envelope start, Header, Body with the SubmitReq
   // start and sender, Recipients, MessageExtraData, and finally cola to close SubmitReq, Body and
   // Envelope.
   sPeticion = inicabecera + sCabecera + sBody + sRecipients + sExtraData + cola;

   Debug("=======================Petición al servidor SMS===================\n");
   // Only the logged copy is masked; sPeticion itself still carries the real password when it is
   // sent.
   Debug(sPeticion.Replace("<Password>" + m_sPASSCLIENTE + "</Password>", "<Password>****</Password>"));

   HttpWebRequest objHttpWebRequest = (HttpWebRequest)WebRequest.Create(m_sURL);
   objHttpWebRequest.Method = "POST";
   // m_sUsuario and m_sPassword are the HTTP login, separate from m_sPASSCLIENTE inside the body.
   // For user "u" and password "p", "u:p" encodes to "dTpw", giving "Basic dTpw".
   byte[] bytes = new UTF8Encoding().GetBytes(String.Format("{0}:{1}", m_sUsuario, m_sPassword));
   objHttpWebRequest.Headers["Authorization"] = "Basic " + Convert.ToBase64String(bytes);
   objHttpWebRequest.Headers["SOAPAction"] = "\"\"";
   objHttpWebRequest.Headers["Pragma"] = "no-cache";
   objHttpWebRequest.Headers["Cache-Control"] = "no-cache";
   objHttpWebRequest.Accept = "application/soap+xml, application/dime, multipart/related, text/*";
   objHttpWebRequest.UserAgent = "Evolution";
   objHttpWebRequest.ContentType = "text/xml; charset=utf-8";

   byte[] bin = System.Text.Encoding.UTF8.GetBytes(sPeticion);
   // ContentLength must be the UTF-8 byte count, not the character count; "ñ" is one character but
   // two bytes.
   objHttpWebRequest.ContentLength = bin.Length;

   using (oStream = objHttpWebRequest.GetRequestStream())
    oStream.Write(bin,0,bin.Length);

   Debug("Enviada petición a la pasarela SMS.");

   // GetResponse throws WebException for error statuses itself, so the else branch below only sees
   // non-error statuses other than 200.
   HttpWebResponse objHttpWebResponse=(HttpWebResponse)objHttpWebRequest.GetResponse();

   if (objHttpWebResponse.StatusCode == HttpStatusCode.OK)
   {
    oStream=objHttpWebResponse.GetResponseStream();
    oStreamReader = new StreamReader (oStream);

    string szRespuestaWS = oStreamReader.ReadToEnd();

    Debug("=======================Respuesta del servidor SMS===================\n");
    Debug(szRespuestaWS);

    doc = new XmlDocument();
    doc.LoadXml(szRespuestaWS);

    objNameSpace = new XmlNamespaceManager(doc.NameTable);
    objNameSpace.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");            
    objNameSpace.AddNamespace("pp", "http://www.3gpp.org/ftp/Specs/archive/23_series/23.140/schema/REL-5-MM7-1-2" );            
    // The reply elements live in the MM7 namespace, so the XPath needs the pp prefix mapped to it;
    // unprefixed names would not match.
    xmlNodeStatusCode = doc.SelectSingleNode("/soapenv:Envelope/soapenv:Body/pp:SubmitRsp/pp:Status/pp:StatusCode", objNameSpace);
    sResponse = xmlNodeStatusCode.InnerXml;

    Debug(String.Format("La pasarela devuelve un statuscode={0}.",sResponse));
    oStreamReader.Close();
   } else {
    throw new zaltevanException(String.Format("zaltevanSMS - La pasarela SMS ha devuelto un código de respuesta HTTP={0}",objHttpWebResponse.StatusCode),new WebException());
   }
   objHttpWebResponse.Close();
   // The StatusCode text is parsed as is; for example <StatusCode>42</StatusCode> returns 42.
   return int.Parse(sResponse);

  }

  /// <summary>
  /// inicabecera and cola are built once in the constructor and reused by every SendSMS call;
  /// _TransactionID is overwritten on each call.
  /// </summary>
  private string inicabecera;
  private string cola;
  private long _TransactionID;
 }
}
