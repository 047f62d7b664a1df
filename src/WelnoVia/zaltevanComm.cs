/*
 * Keeps one TCP connection to a server that exchanges XML, writes requests as text lines, and
 * matches the replies that arrive on a listener thread to the callers waiting for them by invoke
 * id. Start opens the socket, wraps it in an ISO-8859-1 reader and writer, launches one of two
 * listener loops, and then sends an XML declaration and a stream header. The listener cuts
 * Response and Event elements out of the incoming stream and passes their inner markup to
 * ProcessResponse or ProcessEvent. SendRequestAndWait registers a RequestSyncObj in dicRequests
 * before writing and waits on it until ProcessResponse hands it the reply. m_bConnectionStarted is
 * changed only under xConnectionLock, by Start, Stop and CleanConnection, and it decides whether
 * sends go out and whether OnCleanConnection is raised.
 */
namespace WelnoVia
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using System.Xml.Linq;

    public class zaltevanComm : zaltevanBase
    {
        /// <summary>
        /// Passing this id to SendRequestAndWait skips both the registration and the write, so the
        /// call sends nothing and returns an empty string.
        /// </summary>
        private const int NULL_INVOKEID = -1;

        /// <summary>
        /// IP que se ha configurado para conectarse.
        /// El cliente realiza la petición al servidor en dicha IP
        /// </summary>
        private readonly string m_sIpAddress;

        /// <summary>
        /// Puerto que se ha configurado para conectarse.
        /// El cliente realiza la petición al servidor en dicho Puerto
        /// </summary>
        private readonly int m_nPort;

        /// <summary>
        /// Timeout en milisegundos que debe esperar el cliente a que se le
        /// de respuesta a una petición que ha realizado.
        /// </summary>
        private readonly int m_ResponseTimeout;

        /// <summary>
        /// String para la conexión con la BD
        /// </summary>
        private readonly string m_connString;

        /// <summary>
        /// MODIFICADO - Cadena de conexión a la BD principal del aplicativo
        /// </summary>
        private string m_StringConnection_Base;

        /// <summary>
        /// The first constructor sets this to misc. Its name goes into the stream header only when
        /// the stream version parses to 11 or more.
        /// </summary>
        private ProtocolType m_protocolType;

        /// <summary>
        /// OnCleanConnection is raised once for each connection that reached the started state, by
        /// whichever of Stop or CleanConnection clears m_bConnectionStarted first.
        /// </summary>
        public delegate void CleanConnectionHandler(object sender, EventArgs e);

        public event CleanConnectionHandler OnCleanConnection;

        /// <summary>
        /// CreateConnectionString parses this as an integer, so it must be set before Start. A
        /// value below 11 selects the older header form, and a non-numeric value makes the header
        /// an empty line.
        /// </summary>
        private string m_streamVersion = "11";

        public string StreamVersion
        {
            get { return m_streamVersion; }
            set { m_streamVersion = value; }
        }

        /// <summary>
        /// Sent as the from attribute of the stream header, so it only has an effect if it is set
        /// before Start.
        /// </summary>
        private string m_streamFrom = "zaltevanComm";

        public string StreamFrom
        {
            get { return m_streamFrom; }
            set { m_streamFrom = value; }
        }

        /// <summary>
        /// Objeto TCPClient que establecerá la conexión con el Servidor.
        /// Configurado a IPv4
        /// </summary>
        private TcpClient socTCP;

        /// <summary>
        /// Stream de lectura/escritura del TCPClient
        /// </summary>
        private NetworkStream networkStream;

        /// <summary>
        /// StreamReader que obtendremos del NetworkStream. Usado para leer la
        /// respuesta del Servidor.
        /// </summary>
        private StreamReader streamReader;

        /// <summary>
        /// StreamWriter que obtendremos del NetworkStream. Usado para hacer
        /// peticiones al Servidor.
        /// </summary>
        private StreamWriter streamWriter;

        /// <summary>
        /// Objeto auxiliar para lockear el StreamWriter al realizar una escritura.
        /// </summary>
        private object xStreamWriterLock;

        /// <summary>
        /// Booleano que indica si la conexión al Servidor se ha efectuado.
        /// </summary>
        private bool m_bConnectionStarted;

        /// <summary>
        /// Thread para la escucha del Servidor. Escuchamos las respuestas que
        /// éste nos envía de forma asíncrona.
        /// </summary>
        private Thread m_thReader;

        /// <summary>
        /// Maps each pending invoke id to the object its caller waits on. Both listener loops
        /// deliver a reply only when its id is a key here, so a reply for an id that was never
        /// registered, or was already removed, is dropped.
        /// </summary>
        public ConcurrentDictionary<long, RequestSyncObj> dicRequests = new ConcurrentDictionary<long, RequestSyncObj>();

        /// <summary>
        /// Objeto auxiliar para lockear al iniciar o cerrar la conexión.
        /// </summary>
        private object xConnectionLock;

        /// <summary>
        /// Connects nothing. It only stores the settings and creates the two lock objects that
        /// Start, Stop and the send methods rely on.
        /// </summary>
        public zaltevanComm(string sIpAddress, int nPort, int nResponseTimeout)
        {
            m_sIpAddress = sIpAddress;
            m_nPort = nPort;
            m_ResponseTimeout = nResponseTimeout;

            xConnectionLock = new object();
            xStreamWriterLock = new object();
            m_bConnectionStarted = false;
            m_protocolType = ProtocolType.misc;
        }

        /// <summary>
        /// Runs the first constructor, then replaces its default misc protocol type.
        /// </summary>
        public zaltevanComm(string sIpAddress, int nPort, int nResponseTimeout, ProtocolType protocolType) : this(sIpAddress, nPort, nResponseTimeout)
        {
            m_protocolType = protocolType;
        }

        /// <summary>
        /// Inicia la conexión con el servidor, configura los hilos de envio y recepción de peticiones.
        /// Puede lanzar una excepción zaltevanException.
        /// </summary>
        public void Start(bool useCharReader = false)
        {
            // Holding xConnectionLock means Stop and a listener's CleanConnection cannot run their
            // teardown while the socket, streams and thread are half built.
            lock (xConnectionLock)
            {
                //Iniciamos la conexión con el servidor
                try
                {
                    socTCP = new TcpClient(AddressFamily.InterNetwork);
                    socTCP.Connect(m_sIpAddress, m_nPort);
                    networkStream = socTCP.GetStream();

                    Debug(String.Format("Conexión iniciada con servidor [m_sIpAddress:{0}, m_nPort:{1}]", m_sIpAddress, m_nPort));

                    // AutoFlush pushes every WriteLine onto the socket right away. Both directions
                    // use the same single-byte encoding, so each char maps to one byte.
                    streamWriter = new StreamWriter(networkStream, Encoding.GetEncoding("iso-8859-1"));
                    streamWriter.AutoFlush = true;
                    streamReader = new StreamReader(networkStream, Encoding.GetEncoding("iso-8859-1"));


                    if (useCharReader)
                    {
                        //PCI_046_-_Envios_en_bloque
                        //Cuando se necesita recibir varias respuestas en bloque se poe usa este reader.
                        m_thReader = new Thread(ListenerChar);
                        m_thReader.Name = "zaltevanCommListener";
                        Debug("Creado Thread para ListenerChar");
                    }
                    else
                    {
                        m_thReader = new Thread(Listener);
                        m_thReader.Name = "zaltevanCommListener";
                        Debug("Creado Thread para Listener");
                    }
                    // The listener starts before the flag is set. If the server closes at once,
                    // the listener's CleanConnection blocks on xConnectionLock until Start has
                    // finished, and then it sees the flag set to true.
                    m_thReader.Start();
                    Debug(string.Format("Iniciado ThreadListener [{0}]", m_thReader.ManagedThreadId));

                    // Must come before the two sends below, because SendRequest returns false
                    // without writing while the flag is false.
                    m_bConnectionStarted = true;

                    SendRequest("<?xml version=\"1.0\"?>");

                    // With the default version "11" and the misc type, this header carries the
                    // protocol type name and evoversion="11". With "10" the older form is used,
                    // with the version inside the namespace.
                    SendRequest(CreateConnectionString(m_sIpAddress, m_streamFrom, m_streamVersion, m_protocolType));
                }
                catch (Exception ex)
                {
                    // If the failure came before the flag was set, CleanConnection only logs, so
                    // the socket is closed here as well. Monitor locks are reentrant, so
                    // CleanConnection can take xConnectionLock while Start holds it, and any
                    // OnCleanConnection handlers run while that lock is still held.
                    Trace("zaltevanComm - Start() ex:" + ex.ToString());
                    CleanConnection(ex.ToString());
                    socTCP?.Close();
                    throw new zaltevanException("zaltevanComm - Start()", ex);
                }
            }
        }

        /// <summary>
        /// Detiene la comunicación entre el cliente y el servidor, cierra los streams y para los hilos de lectura/escritura.
        /// Puede lanzar una excepción zaltevanException.
        /// </summary>
        public void Stop()
        {
            // The flag is read under the lock, so a CleanConnection of the listener that ran first
            // is not followed by a second close and OnCleanConnection here.
            bool sendCleanConnection;

            lock (xConnectionLock)
            {
                sendCleanConnection = m_bConnectionStarted;
                if (sendCleanConnection)
                {
                    try
                    {
                        // The flag is cleared first so that sends from other threads return early
                        // instead of writing to streams that are being disposed.
                        m_bConnectionStarted = false;

                        if (streamWriter != null)
                        {
                            // Disposing the reader and the socket makes the listener's blocked
                            // read fail or end. Its CleanConnection then finds the flag false and
                            // only logs.
                            streamWriter.Dispose();
                        }
                        if (streamReader != null)
                        {
                            streamReader.Dispose();
                        }
                        if (networkStream != null)
                        {
                            networkStream.Dispose();
                        }
                        if (socTCP != null)
                        {
                            socTCP.Close();
                        }

                        Debug(String.Format("Conexión cerrada con servidor."));
                    }
                    catch (Exception ex)
                    {
                        // The flag is already false at this point, so when disposal throws, the
                        // join and OnCleanConnection are skipped.
                        throw new zaltevanException("zaltevanComm - Stop()", ex);
                    }
                }
            }

            // The join happens outside xConnectionLock because the exiting listener needs that
            // lock in CleanConnection. Joining while holding it would always use up the full 5000
            // ms.
            try
            {
                if (m_thReader != null)
                {
                    m_thReader.Join(5000);
                }
            }
            catch (ThreadStateException)
            {
            }
            catch (ThreadInterruptedException) //No debería de entrar nunca
            {
            }

            // Raised only when this call is the one that closed a started connection.
            if (sendCleanConnection && OnCleanConnection != null)
            {
                OnCleanConnection.Invoke(this, EventArgs.Empty);
            }
        }

        public string SendRequestAndWait(long nInvokeId, string data, object oPreResponseDataObj = null)
        {
            // An unstarted connection returns the same empty string as a call with no invoke id,
            // so callers cannot tell the two apart.
            if (!m_bConnectionStarted)
            {
                return String.Empty;
            }

            RequestSyncObj request = null;

            // NUL characters are stripped before the data is sent.
            data = data.Replace("\0", String.Empty);
            try
            {

                //SITUACIÓN IMPOSIBLE
                if (m_thReader.ManagedThreadId == Thread.CurrentThread.ManagedThreadId)
                {
                    throw new Exception("No es posible realizar un SendRequestAndWait desde el thread Listener.");
                }

                if (nInvokeId != NULL_INVOKEID)
                {
                    request = new RequestSyncObj(m_ResponseTimeout);

                    // If the id is already registered, TryAdd returns false and the earlier entry
                    // stays. The indexed lines below then act on that entry, not on request.
                    dicRequests.TryAdd(nInvokeId, request);

                    Debug(String.Format("Request[{0}] añadida al mapa de peticiones.", nInvokeId));
                    Debug(String.Format("[OUT] Request:{0}", data));
                    // The pre-response object is attached before the write, so it is already in
                    // place when the listener thread handles the reply.
                    dicRequests[nInvokeId].m_oPreResponseDataObj = oPreResponseDataObj;
                    // The writer lock keeps lines from concurrent senders from interleaving on the
                    // socket.
                    lock (xStreamWriterLock)
                    {
                        streamWriter.WriteLine(data);
                        streamWriter.Flush();
                    }

                    dicRequests[nInvokeId].WaitResponse();

                    // The entry is removed after the response is read, so a late duplicate reply
                    // for this id is dropped by the listener's key check.
                    if (dicRequests.ContainsKey(nInvokeId))
                    {
                        string responseXml = dicRequests[nInvokeId].m_sResponse;
                        RequestSyncObj oTemp;
                        dicRequests.TryRemove(nInvokeId, out oTemp);
                        return responseXml;
                    }
                }
            }
            catch (Exception ex)
            {
                // Removing the id on failure means a reply that arrives later is ignored rather
                // than delivered to a disposed object.
                try
                {
                    RequestSyncObj oTemp;
                    dicRequests.TryRemove(nInvokeId, out oTemp);
                }
                catch
                {

                }
                throw new zaltevanException("zaltevanComm - SendRequestAndWait()", ex);
            }
            finally
            {
                // The request object is disposed in every path, including a successful return.
                if (request != null)
                {
                    request.Dispose();
                }
            }
            return String.Empty;
        }

        private static string CreateConnectionString(string to, string from, string version, ProtocolType protocolType)
        {
            int intVersion;

            // Examples: "9" gives the older header with the version in the namespace, "12" gives
            // the newer header with evoversion="12", and "x" gives "".
            if (Int32.TryParse(version, out intVersion))
            {
                if (intVersion < 11)
                {
                    return String.Format("<stream to=\"{0}\" from=\"{1}\" xmlns=\"legacy-protocol.example/{2}\">", to, from, version);
                }
                else
                {
                    return String.Format("<stream to=\"{0}\" from=\"{1}\" xmlns=\"protocol.example/{2}\" evoversion=\"{3}\">", to, from, protocolType.ToString(), version);
                }
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// This writes without waiting for a reply and does not register an invokeID. It returns
        /// false only when the connection is not started. A write error comes out as
        /// zaltevanException.
        /// </summary>
        public bool SendRequest(string data)
        {
            if (!m_bConnectionStarted)
            {
                return false;
            }
            try
            {
                //SITUACIÓN IMPOSIBLE
                if (m_thReader.ManagedThreadId == Thread.CurrentThread.ManagedThreadId)
                {
                    throw new Exception("No es posible realizar un SendRequest desde el thread Listener.");
                }

                Debug(String.Format("[OUT] Request:{0}", data));
                lock (xStreamWriterLock)
                {
                    streamWriter.WriteLine(data);
                    streamWriter.Flush();
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new zaltevanException("zaltevanComm - SendRequest()", ex);
            }
        }

        public bool IsConnectionStarted()
        {
            return m_bConnectionStarted;
        }

        #region Listener's methods

        /// <summary>
        /// A pull parser in Fragment mode reads the stream header and the elements after it.
        /// plainData collects the inner markup of the current Response or Event element until its
        /// end tag.
        /// </summary>
        private void Listener()
        {
            try
            {
                string invokeID = string.Empty;
                bool bIsResponseOrEvent = false;
                string plainData = "";
                
                StreamReader reader = streamReader;
                ///<remarks>
                /// Fragment es mejor que UseRoot
                /// Aunque el servidor solo puede devolver un nodo root, en una llamada a DispenseCash, 
                /// el evento COMRF_DISPENSED manda dos Root seguidos.
                ///</remarks>
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ConformanceLevel = ConformanceLevel.Fragment;

                using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                {
                    Trace(String.Format("zaltevanComm - Listener iniciado."));
                    while (xmlReader.Read())
                    {
                        switch (xmlReader.NodeType)
                        {
                            case XmlNodeType.Element:

                                // The check runs before the name switch, so the opening Response
                                // or Event tag itself is not recorded. Only names are copied:
                                // attributes of inner elements are lost. Example: <Response
                                // invokeID="7"><Data a="1">x</Data></Response> gives
                                // ProcessResponse(7, "<Data>x</Data>").
                                if (bIsResponseOrEvent)
                                {
                                    // An empty element is written here in its closed form.
                                    // XmlReader produces no EndElement for it, so nothing is added
                                    // for it later.
                                    plainData += "<" + xmlReader.Name + (xmlReader.IsEmptyElement ? "/>" : ">");
                                }

                                switch (xmlReader.Name)
                                {
                                    case "Response":
                                        // A Response without attributes never sets the flag, so
                                        // all of its content and its end tag are ignored.
                                        if (xmlReader.HasAttributes)
                                        {
                                            invokeID = xmlReader.GetAttribute("invokeID");
                                            bIsResponseOrEvent = true;
                                        }
                                        break;
                                    case "Event":
                                        bIsResponseOrEvent = true;
                                        break;
                                }
                                break;
                            case XmlNodeType.Text:
                                if (bIsResponseOrEvent)
                                {
                                    //OJO Usado en COMRF_SetCount
                                    plainData += xmlReader.Value.XmlEncode();
                                }
                                break;
                            case XmlNodeType.CDATA:
                                if (bIsResponseOrEvent)
                                {
                                    plainData += "<![CDATA[" + xmlReader.Value + "]]>";
                                }
                                break;
                            case XmlNodeType.ProcessingInstruction:
                                if (bIsResponseOrEvent)
                                {
                                    plainData += "<?" + xmlReader.Name + " " + xmlReader.Value + "?>";
                                }
                                break;
                            case XmlNodeType.Comment:
                                if (bIsResponseOrEvent)
                                {
                                    plainData += "<!--" + xmlReader.Value + "-->";
                                }
                                break;
                            case XmlNodeType.XmlDeclaration:
                                if (bIsResponseOrEvent)
                                {
                                    plainData += "<?xml version='1.0'?>";
                                }
                                break;
                            case XmlNodeType.DocumentType:
                                if (bIsResponseOrEvent)
                                {
                                    plainData += "<!DOCTYPE " + xmlReader.Name + " [" + xmlReader.Value + "]";
                                }
                                break;
                            case XmlNodeType.EntityReference:
                                if (bIsResponseOrEvent)
                                {
                                    plainData += xmlReader.Name;
                                }
                                break;
                            case XmlNodeType.EndElement:
                                if (bIsResponseOrEvent)
                                {
                                    switch (xmlReader.Name)
                                    {
                                        case "Response":
                                            Debug(String.Format("[IN] Response[{0}]:{1}", invokeID, plainData));
                                            
                                            // GetAttribute returns null when invokeID is absent,
                                            // and null converts to 0. A non-numeric id throws a
                                            // FormatException here, which ends the loop through
                                            // the catch below.
                                            if (dicRequests.ContainsKey(Convert.ToInt64(invokeID)))
                                            {
                                                ProcessResponse(Convert.ToInt64(invokeID), plainData);
                                            }
                                            // The state is reset so that the next Response or
                                            // Event starts from an empty buffer.
                                            plainData = invokeID = string.Empty;
                                            bIsResponseOrEvent = false;
                                            break;
                                        case "Event":
                                            Debug(String.Format("[IN] Event:{0}", plainData));
                                            
                                            ProcessEvent(plainData);
                                            
                                            plainData = invokeID = string.Empty;
                                            bIsResponseOrEvent = false;
                                            break;
                                        default:
                                            if (!xmlReader.IsEmptyElement)
                                            {
                                                plainData += "</" + xmlReader.Name + ">";
                                            }
                                            break;
                                    }
                                }

                                break;
                            default:
                                break;
                        }
                    }
                }
                // The server closed the stream cleanly; this tears the connection down and raises
                // OnCleanConnection if it was still started.
                CleanConnection();
            }
            catch (Exception ex)
            {
                // If Stop already ran, the exception came from its disposed streams, and the flag
                // is false, so it is only logged.
                lock (xConnectionLock)
                {
                    if (m_bConnectionStarted)
                    {
                        CleanConnection();
                        Error(String.Format("zaltevanComm - Listener() m_bConnectionStarted : true - Exception : {0}", ex.Message));
                    }
                    else
                    {
                        Error(String.Format("zaltevanComm - Listener() m_bConnectionStarted : false - Exception : {0}", ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Reads one char at a time and buffers until the text ends with a closing Response or
        /// Event tag. This lets several replies that arrive in one block be split apart and parsed
        /// one at a time with XElement.
        /// </summary>
        private void ListenerChar()
        {
            string sReason = String.Empty;
            try
            {
                //PCI_046_-_Envios_en_bloque
                //Cuando se necesita recibir varias respuestas en bloque se poe usa este reader.
                StringBuilder sb = new StringBuilder("");
                do
                {
                    char c = (char)streamReader.Read();
                    sb.Append(c);

                    if (c.Equals('>'))
                    {
                        // Only a '>' can complete a closing tag, so the tail is compared only
                        // then. The "> 11" test keeps the substring within the buffer.
                        if (sb.Length > 11 && sb.ToString(sb.Length - 11, 11).Equals("</Response>"))
                        {
                            string sTemp = sb.ToString();
                            // The text is cut from the first "<Response", so the XML declaration
                            // and stream header that come before the first reply are dropped. Only
                            // the first child node is passed on, and any nodes after it are lost; a
                            // Response without one is ignored.
                            XElement elem = XElement.Load(XmlReader.Create(new StringReader(sTemp.Substring(sTemp.IndexOf("<Response"))), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                            // A Response with no invokeID attribute throws here; the catch below
                            // ends the listener and closes the connection.
                            long lInvokeID = Convert.ToInt64(elem.Attribute("invokeID").Value);
                            string sResponse = elem.FirstNode?.ToString();
                            Debug(String.Format("[IN] Response[{0}]:{1}", lInvokeID, sResponse));

                            if (sResponse != null && dicRequests.ContainsKey(lInvokeID))
                            {
                                ProcessResponse(lInvokeID, sResponse);
                            }

                            // The buffer is cleared after each element, so the search for the
                            // opening tag starts over.
                            sb.Clear();
                        }
                        else if (sb.Length > 8 && sb.ToString(sb.Length - 8, 8).Equals("</Event>"))
                        {
                            string sTemp = sb.ToString();
                            // Parsing starts at the first "<Event" in the buffer. Only the first
                            // child node is passed on, and an Event with no child is not reported.
                            XElement elem = XElement.Load(XmlReader.Create(new StringReader(sTemp.Substring(sTemp.IndexOf("<Event"))), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                            string sResponse = elem.FirstNode?.ToString();

                            Debug(String.Format("[IN] Event:{0}", sResponse));

                            if (sResponse != null)
                            {
                                ProcessEvent(sResponse);
                            }
                            
                            sb.Clear();
                        }
                    }

                } while (!streamReader.EndOfStream);

                // A parse failure or a read error lands in the catch instead. Either way the
                // finally block closes the connection with the reason.
                sReason = "streamReader.EndOfStream = true.";
            }
            catch (Exception e)
            {
                sReason = e.Message;
            }
            finally
            {
                //Cerramos los Streams y liberamos los recursos
                CleanConnection(sReason);
            }
        }
        /// <summary>
        /// The teardown path used by the listeners and by a failed Start. The flag test under the
        /// lock makes it run once per started connection. It closes only the network stream and the
        /// socket, each in its own try, so a failure in the first still lets the second close.
        /// </summary>
        private void CleanConnection(string reason =  "")
        {
            lock (xConnectionLock)
            {
                if (!m_bConnectionStarted)
                {
                    Error(String.Format("zaltevanComm - CleanConnection() m_bConnectionStarted : false. Causa : {0}", reason));
                    return;
                }
                Error(String.Format("zaltevanComm - CleanConnection() m_bConnectionStarted : true. Causa : {0}", reason));

                m_bConnectionStarted = false;

                try
                {
                    networkStream.Close();
                }
                catch
                {
                    //No hacemos nada
                }
                try
                {
                    socTCP.Close();

                }
                catch
                {
                    //No hacemos nada
                }
            }
            // The event is raised outside CleanConnection's own lock, but when called from Start's
            // catch or the Listener catch it runs while the caller still holds xConnectionLock.
            if (OnCleanConnection != null)
            {
                OnCleanConnection.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Receives the first child markup of each Event. It runs on the listener thread and blocks
        /// further reads until it returns, and it cannot send requests.
        /// </summary>
        protected virtual void ProcessEvent(string sElement)
        {
        }

        /// <summary>
        /// Also runs on the listener thread. TryGetValue covers a waiter that removed its entry
        /// after the listener checked for the key, and the waiting SendRequestAndWait gets its
        /// reply only through this SetResponse.
        /// </summary>
        protected virtual void ProcessResponse(long nInvokeId, string sElement)
        {
            //Añadimos la respuesta a la dicionario de respuestas
            RequestSyncObj request;
            if (dicRequests.TryGetValue(nInvokeId, out request))
            {
                request.SetResponse(sElement);
            }
        }
        #endregion

        /// <summary>
        /// Disposes the same four objects as Stop, but leaves the flag unchanged, does not join the
        /// listener and does not raise OnCleanConnection.
        /// </summary>
        protected override void LiberarRecursos()
        {
            if (streamWriter != null)
            {
                streamWriter.Dispose();
            }
            if (streamReader != null)
            {
                streamReader.Dispose();
            }
            if (networkStream != null)
            {
                networkStream.Dispose();
            }
            if (socTCP != null)
            {
                socTCP.Close();
            }
        }
    }
}
