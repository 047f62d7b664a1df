using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Text;

namespace WelnoVia.Net
{
 /// <summary>
 /// Define los métodos HTTP
 /// </summary>
 public enum HttpVerb
 {
  GET,
  HEAD,
  POST,
  PUT,
  DELETE,
  TRACE,
  OPTIONS,
  CONNECT,
  PATCH
 }

 /// <summary>
 /// Clase genérica para las respuestas. 
 /// </summary>
 public class GenericResponse
 {
  /// <summary>
  /// True si se ha podido completar satisfactoriamente la petición, false en caso contrario.
  /// </summary>
  public bool result = false;

  /// <summary>
  /// Código de la causa del rechazo a la petición
  /// </summary>
  public int eCodigoCausa=0;

  /// <summary>
  /// Información de la causa del rechazo a la petición.
  /// </summary>
  public string sTextoCausa;
 }


 /// <summary>
 /// Clase que encapsula las funciones necesarias para realizar llamadas a un servicio web REST
 /// </summary>
 public class RestClient
 {
  private UriBuilder _uriBuilder;
  private HttpVerb _method;
  private string _contentType;
  private string _accept;
  private int _timeout;

  /// <summary>
  /// Contruye una URI http://localhost/
  /// </summary>
  public RestClient()
  {
   _uriBuilder =
    new UriBuilder()
    {
     Scheme = "http",
     Host = "localhost"
    };
   _method = HttpVerb.GET;
   _contentType = "text/xml";
   _accept = "*/*";
   _timeout = 30000;
   // By default only certificates with no SSL policy errors are accepted.
   ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };
   Headers = new List<KeyValuePair<string, string>>();
  }

  /// <summary>
  /// Contruye una URI donde baseUrl es la porción esquema://servidor/
  /// </summary>
  /// <param name="baseUri"></param>
  public RestClient(string baseUri)
  {
   _uriBuilder = new UriBuilder(baseUri);
   _method = HttpVerb.GET;
   _contentType = "text/xml";
   _accept = "*/*";
   _timeout = 30000;
   ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };
   Headers = new List<KeyValuePair<string, string>>();
  }

  /// <summary>
  /// Construye una URI del tipo esquema://servidor/ y un verbo http
  /// </summary>
  /// <param name="baseUri"></param>
  /// <param name="httpVerb"></param>
  public RestClient(string baseUri, HttpVerb httpVerb)
  {
   _uriBuilder = new UriBuilder(baseUri);
   _method = httpVerb;
   _contentType = "text/xml";
   _accept = "*/*";
   _timeout = 30000;
   ServerCertificateValidationCallback = (a, b, c, d) => { return d == SslPolicyErrors.None; };
   Headers = new List<KeyValuePair<string, string>>();
  }

  /// <summary>
  /// Define en esquema de la URI, por defecto es http.
  /// </summary>
  /// <param name="scheme"></param>
  /// <returns>Devuelve this para permitir el encadenamiento.</returns>
  public RestClient Scheme(string scheme)
  {
   _uriBuilder.Scheme = scheme;
   return this;
  }

  /// <summary>
  /// Define el servidor de la uri
  /// </summary>
  /// <param name="host"></param>
  /// <returns>Devuelve this para permitir el encadenamiento.</returns>
  public RestClient Host(string host)
  {
   _uriBuilder.Host = host;
   return this;
  }

  /// <summary>
  /// Define el puerto de conexción.
  /// </summary>
  /// <param name="port"></param>
  /// <returns>Devuelve this para permitir el encadenamiento.</returns>
  public RestClient Port(int port)
  {
   _uriBuilder.Port = port;
   return this;
  }

  /// <summary>
  /// Usuario necesario si la conexión requiere autentificación.
  /// </summary>
  /// <param name="userName"></param>
  /// <returns>Devuelve this para permitir el encadenamiento.</returns>
  public RestClient UserName(string userName)
  {
   // The user name and password are percent-encoded so characters like ':' or '@' do not break the
   // userinfo part of the URI.
   _uriBuilder.UserName = Uri.EscapeDataString(userName);
   return this;
  }

  /// <summary>
  /// Password necesario si la conexión requiere autentificación.
  /// </summary>
  /// <param name="password"></param>
  /// <returns>Devuelve this para permitir el encadenamiento.</returns>
  public RestClient Password(string password)
  {
   _uriBuilder.Password = Uri.EscapeDataString(password);
   return this;
  }

  /// <summary>
  /// Tiene que empezar por barra (/) y define la porción BasePath de la URI.
  /// </summary>
  /// <param name="path"></param>
  /// <returns>Devuelve this para permitir el encadenamiento.</returns>
  public RestClient BasePath(string path)
  {
   _uriBuilder.Path = path;
   return this;
  }

  /// <summary>
  /// Razón o fragmento parcial de una URI dentro de un marco por referencia a un sub-recurso 
  /// en lugar de un recurso primario.
  /// </summary>
  /// <param name="fragment"></param>
  /// <returns>Devuelve this para permitir el encadenamiento.</returns>
  public RestClient Fragment(string fragment)
  {
   _uriBuilder.Fragment = fragment;
   return this;
  }

  /// <summary>
  /// Define el método http. Por defecto es GET.
  /// </summary>
  /// <param name="method"></param>
  /// <returns>Devuelve this para permitir el encadenamiento.</returns>
  public RestClient Method(HttpVerb method)
  {
   _method = method;
   return this;
  }

  /// <summary>
  /// Define ContentType de la petición, por defecto es text/xml.
  /// </summary>
  /// <param name="contentType"></param>
  /// <returns>Devuelve this para permitir el encadenamiento.</returns>
  public RestClient ContentType(string contentType)
  {
   _contentType = contentType;
   return this;
  }

  /// <summary>
  /// Define los tipos  MIME que el cliente desea recibir del servidor, por defecto */* (sin restricciones).
  /// </summary>
  /// <param name="accept"></param>
  /// <returns>Devuelve this para permitir el encadenamiento.</returns>
  public RestClient Accept(string accept)
  {
   _accept = accept;
   return this;
  }

  /// <summary>
  /// Ver HttpWebRequest.Timeout. Por defecto es 30s.
  /// </summary>
  /// <param name="timeout"></param>
  /// <returns>Devuelve this para permitir el encadenamiento.</returns>
  public RestClient Timeout(int timeout)
  {
   _timeout = timeout;
   return this;
  }

  /// <summary>
  /// Añade un certificado de validación para las conexiones https. Si no se añade solo se aceptan certificados válidos.
  /// </summary>
  public RemoteCertificateValidationCallback ServerCertificateValidationCallback { get; set; }


  public List<KeyValuePair<string, string>> Headers { get; set; }

  /// <summary>
  /// Construye la URI que permite el uso de la clase RestClient
  /// </summary>
  /// <returns></returns>
  public Uri GetUri()
  {
   // Returns a new Uri each call, so callers cannot change the builder's state through the result.
   return new UriBuilder(_uriBuilder.Uri).Uri;
  }

  public HttpVerb GetMethod()
  {
   return _method;
  }

  public string GetContentType()
  {
   return _contentType;
  }

  public int GetTimeout()
  {
   return _timeout;
  }

  /// <summary>
  /// Función que realiza la petición al servidor
  /// </summary>
  /// <param name="relativePath">Ruta relativa al BasePath del servidor.</param>
  /// <param name="QSbuilder">QueryString objeto que construye la cadena del QueryString.</param>
  /// <param name="PostData">Post data a añadir si el Http Method es POST.</param>
  /// <returns></returns>
  public string MakeRequest(string relativePath, QueryStringBuilder QSbuilder = null, string PostData = "")
  {
   // Each call creates a new HttpWebRequest, so the headers, method and timeout set below are
   // taken from the builder at call time.
   var request = (HttpWebRequest)WebRequest.Create(GetEscapedUrl(relativePath, QSbuilder));
   request.Method = _method.ToString();
   // ContentLength is 0 unless POST data is written below, so GET and other verbs send an empty
   // body.
   request.ContentLength = 0;
   request.ContentType = _contentType;
   request.Accept = _accept;
   request.Timeout = _timeout;

   if (Headers != null)
   {
    foreach (KeyValuePair<string, string> header in Headers)
    {
     // Headers.Add throws for restricted headers such as Content-Type or Accept, which must be set
     // through properties.
     request.Headers.Add(header.Key, header.Value);
    }
   } 

   // Registers this request's certificate callback only while the request and response run;
   // Dispose removes it.
   using (new ServerCertificateValidationScope(request, ServerCertificateValidationCallback))
   {
    if (!string.IsNullOrEmpty(PostData) && _method == HttpVerb.POST)
    {
     // POST data is encoded as ISO-8859-1, so characters outside Latin-1 become '?'.
     var encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
     var bytes = encoding.GetBytes(PostData);

     request.ContentLength = bytes.Length;

     using (var writeStream = request.GetRequestStream())
     {
      writeStream.Write(bytes, 0, bytes.Length);
     }
    }

    using (var response = (HttpWebResponse)request.GetResponse())
    {
     var responseValue = string.Empty;

     // GetResponse already throws WebException for 4xx and 5xx; this check turns other non-OK
     // codes, such as 204 or 3xx, into ApplicationException.
     if (response.StatusCode != HttpStatusCode.OK)
     {
      var message = String.Format("Request failed {1}. Received HTTP {0}", response.StatusCode, request.RequestUri.ToString());
      throw new ApplicationException(message);
     }

     using (var responseStream = response.GetResponseStream())
     {
      if (responseStream != null)
       using (var reader = new StreamReader(responseStream))
       {
        responseValue = reader.ReadToEnd();
       }
     }
     return responseValue;
    }
   }
  }

  private string GetEscapedUrl(string relativePath, QueryStringBuilder QSbuilder = null)
  {
   UriBuilder builder =
     new UriBuilder(_uriBuilder.Uri);

   // relativePath is appended directly to the base path, so a base of "/api" with "x" gives
   // "/apix"; a separating slash must be in one of them.
   builder.Path = builder.Path + relativePath;

   string szUrlBase = builder.Uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.UriEscaped);
   string szQS = "";

   if (QSbuilder!=null)
    szQS = QSbuilder.EscapedQueryString;

   return szUrlBase + "?" + szQS;
  }

  /// <summary>
  /// Chains a callback onto the process-wide ServicePointManager only once, then sends each
  /// certificate check to the callback registered for its request. The sender of the check is the
  /// HttpWebRequest, which is used as the key.
  /// </summary>
  private class ServerCertificateValidationScope : IDisposable
  {
   private object _key;
   public ServerCertificateValidationScope(object request, RemoteCertificateValidationCallback callback)
   {
    lock (_xlock)
    {
     if (bSetServerCertificateValidationCallback == false)
     {
      SetServerCertificateValidationCallback();
      bSetServerCertificateValidationCallback = true;
     }
    _key = request;
    // Dictionary.Add throws if the same request is registered twice while its scope is still open.
    _callbacks.Add(_key, callback);
    }
   }

   private static Dictionary<object, RemoteCertificateValidationCallback> _callbacks =
      new Dictionary<object, RemoteCertificateValidationCallback>();

   private static object _xlock = new object();

   private static bool bSetServerCertificateValidationCallback = false;

   private void SetServerCertificateValidationCallback()
   {
    RemoteCertificateValidationCallback originalCallback = ServicePointManager.ServerCertificateValidationCallback;

    // Requests with no entry, or with a null callback, fall back to the callback that existed
    // before, or to strict validation if there was none.
    RemoteCertificateValidationCallback callback = (sender, certificate, chain, errors) =>
    {
     RemoteCertificateValidationCallback specificCallback;
     bool found;
     // The lookup takes _xlock, as the constructor and Dispose change the dictionary under it.
     lock (_xlock)
     {
      found = _callbacks.TryGetValue(sender, out specificCallback);
     }
     if (!found || specificCallback == null)
     {
      return originalCallback == null ?
              errors == SslPolicyErrors.None :
              originalCallback(sender, certificate, chain, errors);
     }
     return specificCallback(sender, certificate, chain, errors);
    };
    ServicePointManager.ServerCertificateValidationCallback += callback;
   }

   public void Dispose()
   {
    lock (_xlock)
    {
     _callbacks.Remove(_key);
    }
   }
  }

 }
}
