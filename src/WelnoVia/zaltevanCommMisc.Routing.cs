/*
 * Builds and parses the XML messages for routing requests (opening and closing router
 * transactions, queueing, queue updates, forced reconnects, and queueing or forwarding documents)
 * and turns incoming routing events and responses into .NET events. Each request builder writes a
 * Request element whose invokeID attribute is the invoke id it is given. Each response parser
 * checks the root name, reads Resultado, and returns a transaction id or true on success, or -1 or
 * false after logging the cause. ProcessEvent and ProcessResponse parse raw text through
 * GetXElement, raise events to subscribers, and wrap any failure in zaltevanException.
 * ProcessResponse then always hands the response on to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;


namespace WelnoVia
{
	public partial class zaltevanCommMisc : zaltevanComm, IicrCommMiscChat, IicrCommMiscBase
	{
        #region Public Methods

        /// <summary>
        /// Returns the invoke id when the reply is named GetAgentsStateResponse and its Resultado
        /// is non-zero, and -1 otherwise. xResult is set whenever the name matches, even if
        /// Resultado is 0, so a caller can get a response together with -1. For example, Resultado
        /// 0 gives xResult set and -1 returned, while Resultado 3 gives xResult set and the id
        /// returned. Failures in sending, parsing or number conversion are logged and give xResult
        /// null and -1, never an exception.
        /// </summary>
        public long InvokeGetAgentsState(out XElement xResult)
        {
            long nInvokeId = -1;
            xResult = null;

            try
            {
                // The same id goes into the invokeID attribute and is the first argument to
                // SendRequestAndWait, so both calls must use this single value.
                long nNextId = GetNextInvokeId();
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendFormat("<Request invokeID=\"{0}\">", nNextId);
                sb.Append("<GetAgentsState></GetAgentsState>");
                sb.Append("</Request>");
                string sResponse = SendRequestAndWait(nNextId, sb.ToString(), null);
                XElement xmlResponse = GetXElement(sResponse);

                // Any other root name leaves xResult null and the result -1, without logging
                // anything.
                if (xmlResponse.Name == "GetAgentsStateResponse")
                {
                    // La respuesta a sido correcta
                    xResult = xmlResponse;

                    // Descendants searches at any depth and takes the first Resultado found. When
                    // there is none, a new element holding -1 supplies the value, so a missing
                    // Resultado reads as -1. Text that is not numeric makes Convert.ToInt64 throw,
                    // and the catch below handles that.
                    long nResult = Convert.ToInt64(((from c in xmlResponse.Descendants()
                                                    where c.Name == "Resultado"
                                                    select c).FirstOrDefault() ?? new XElement("Resultado", -1)).Value);
                    // The test is "not zero", not "equals 1". A missing Resultado (read as -1)
                    // therefore also returns the invoke id.
                    if (nResult != 0)
                    {
                        nInvokeId = nNextId;
                    }
                }
            }
            catch (Exception ex)
            {
                // This reset is needed because xResult is assigned before Resultado is converted.
                // A conversion failure would otherwise leave a response in xResult while the
                // method reports failure.
                xResult = null;
                zaltevanTracer.Error("zaltevanCommMisc::InvokeGetAgentsState: " + ex.Message);
            }

            return nInvokeId;
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Increments the shared m_nInvokeId under m_xInvokeIdLock so that concurrent callers each
        /// get a distinct id. The new value is captured in nRes inside the lock, so another
        /// thread's later increment cannot change what this call returns. For example, if
        /// m_nInvokeId is 41, it becomes 42 and 42 is returned.
        /// </summary>
        private long GetNextInvokeId()
        {
            long nRes;

            lock (m_xInvokeIdLock)
            {
                m_nInvokeId = nRes = m_nInvokeId + 1;
            }

            return nRes;
        }

		/// <summary>
		/// Parses one event message and raises the matching event. Any root name other than
		/// RouteSelected or RouteEnded is ignored without logging.
		/// </summary>
		protected override void ProcessEvent(string sEvent)
		{
            try
            {
                XElement xml = GetXElement(sEvent);

                if (xml.Name == null)
                {
                    return;
                }

                // Names are compared as their full string form, so a namespaced root would not
                // match either case.
                switch (xml.Name.ToString())
                {
                    case "RouteSelected":
                        // Each field takes the first matching descendant and falls back to a
                        // default. Extension defaults to an empty string and IdTransaccion to -1.
                        // These defaults are what the validity check below rejects.
                        string sExtension = ((from c in xml.Descendants()
                                             where c.Name == "Extension"
                                             select c).FirstOrDefault() ?? new XElement("Extension", String.Empty)).Value;
                        long nIdTransaccion = Convert.ToInt64(((from c in xml.Descendants()
                                               where c.Name == "IdTransaccion"
                                               select c).FirstOrDefault() ?? new XElement("IdTransaccion", -1)).Value);
                        // AutoAnswer is true only when the value is exactly 1. A missing element
                        // (-1), 0 or any other number gives false. Non-numeric text throws and
                        // ends up in the catch.
                        bool bAutoAnswer = Convert.ToInt64(((from c in xml.Descendants()
                                            where c.Name == "AutoAnswer"
                                            select c).FirstOrDefault() ?? new XElement("AutoAnswer", -1)).Value) == 1;

                        // The event is raised only when both the transaction id and the extension
                        // are present. For example, Extension "" with IdTransaccion 12 is logged
                        // as an error and not raised.
                        if (nIdTransaccion >= 0 && sExtension != String.Empty)
                        {
                            // With no subscriber the event is dropped silently. The check stops a
                            // null delegate from being invoked.
                            if (OnRouteSelected != null)
                            {
                                OnRouteSelected(this, new RouteSelectedEventArgs(sExtension, nIdTransaccion, bAutoAnswer));
                            }
                        }
                        else
                        {
                            Error(String.Format("Event RouteSelected Error. [sExtension:{0} , idTransaccion:{1}, bAutoAnswer:{2}]", sExtension, nIdTransaccion, bAutoAnswer));
                        }
                        break;
                    case "RouteEnded":
                        // This reuses the nIdTransaccion variable declared in the RouteSelected
                        // case, because all switch sections share one scope. It is assigned fresh
                        // here before use.
                        nIdTransaccion = Convert.ToInt64(((from c in xml.Descendants()
                                               where c.Name == "IdTransaccion"
                                               select c).FirstOrDefault() ?? new XElement("IdTransaccion", -1)).Value);
                        // CodigoCausa and Causa default to empty strings and are passed on
                        // unchecked. Only the transaction id decides whether the event is raised.
                        string sCodigoCausa = ((from c in xml.Descendants()
                                               where c.Name == "CodigoCausa"
                                               select c).FirstOrDefault() ?? new XElement("CodigoCausa", String.Empty)).Value;
                        string sCausa = ((from c in xml.Descendants()
                                         where c.Name == "Causa"
                                         select c).FirstOrDefault() ?? new XElement("Causa", String.Empty)).Value;
                        
                        // A non-negative id is enough to raise the event. Missing cause fields do
                        // not block it.
                        if (nIdTransaccion >= 0)
                        {
                            if (OnRouteEnded != null)
                            {
                                OnRouteEnded(this, new RouteEndedEventArgs(nIdTransaccion, sCodigoCausa, sCausa));
                            }
                        }
                        else
                        {
                            Error(String.Format("Event RouteEnded Error. [idTransaccion:{0}]", nIdTransaccion));
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown by event handlers also land here, because handlers run inside
                // this try. The raw event text is logged, then rethrown wrapped so that the caller
                // sees the failure.
                Error(String.Format("ProcessEvent Error. [sEvent:{0}]", sEvent));
				throw new zaltevanException("zaltevanCommMisc - ProcessEvent()", e);
            }
		}

        /// <summary>
        /// Raises a pre-response event for QueueResponse and RouterOpenTransactionResponse before
        /// the base class handles the response. All other response names pass straight to the base
        /// class through finally.
        /// </summary>
        protected override void ProcessResponse( long nInvokeId, string sElement)
        {
			try
			{
                // The cause strings are filled by the parsers but not used here. The parsers
                // already log them on failure.
                string sCodigoCausa;
                string sCausa;
                XElement xml = GetXElement(sElement);

                if (xml.Name == null)
                {
                    return;
                }

                switch (xml.Name.ToString())
                {
                    case "QueueResponse":
                        // XmlQueueResponse returns -1 unless Resultado is 1, so a failed queue
                        // request raises no pre-response event.
                        long nIdTransaccion = XmlQueueResponse(nInvokeId, xml, out sCodigoCausa, out sCausa);

                        if (nIdTransaccion >= 0)
                            if (OnPreQueueResponse != null)
                            {
                                // The event carries the m_oPreResponseDataObj stored in
                                // dicRequests under this invoke id. This links the response back
                                // to the data saved when the request was sent.
                                OnPreQueueResponse(this, new QueuePreResponseEventArgs(nIdTransaccion, dicRequests[nInvokeId].m_oPreResponseDataObj));
                            }
                        break;
                    case "RouterOpenTransactionResponse":
                        // Handled the same way as QueueResponse, but raises the
                        // RouterOpenTransaction pre-response event.
                        nIdTransaccion = XmlRouterOpenTransactionResponse(nInvokeId, xml, out sCodigoCausa, out sCausa);

                        if (nIdTransaccion >= 0)
                            if (OnPreRouterOpenTransactionResponse != null)
                            {
                                OnPreRouterOpenTransactionResponse(this, new RouterOpenTransactionPreResponseEventArgs(nIdTransaccion, dicRequests[nInvokeId].m_oPreResponseDataObj));
                            }
                        break;
                }
            }
            catch (Exception e)
            {
                Error(String.Format("ProcessResponse Error. [sEvent:{0}]", sElement));
                throw new zaltevanException("zaltevanCommMisc - ProcessResponse()", e);
            }
            finally
            {
                // This runs after the pre-response handlers, so they see the response before the
                // base class does. It also runs on the early return, for unmatched names, and
                // while an exception from the try is being rethrown.
                base.ProcessResponse(nInvokeId, sElement);
            }
        }

        #region XML methods

        /// <summary>
        /// Parses a whole string into its root element. DTDs are ignored and no resolver is set, so
        /// no external resource is fetched during parsing. Whitespace-only text nodes are dropped.
        /// Malformed text throws an XmlException, and every caller in this class wraps the call in
        /// try/catch.
        /// </summary>
        private XElement GetXElement(string sXML)
        {
            XElement xRes;

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            settings.IgnoreWhitespace = true;

            using (System.IO.TextReader tr = new System.IO.StringReader(sXML))
            using (XmlReader reader = XmlReader.Create(tr, settings))
            {
                xRes = XElement.Load(reader);
            }

            return xRes;
        }

        #region RouterOpenTransaction

        /// <summary>
        /// Builds a RouterOpenTransaction request. When dicDataRecord is null, both NumDataRecords
        /// and ListaDataRecord are left out. An empty dictionary writes a count of 0 and an empty
        /// list. For example, {"k":"v"} gives
        /// &lt;NumDataRecords&gt;1&lt;/NumDataRecords&gt;&lt;ListaDataRecord&gt;&lt;DataRecord&gt;&lt;Data&gt;k&lt;/Data&gt;&lt;Value&gt;v&lt;/Value&gt;&lt;/DataRecord&gt;&lt;/ListaDataRecord&gt;.
        /// </summary>
        private string XmlRouterOpenTransactionRequest(long nInvokeId, long idCampanya, Dictionary<string, string> dicDataRecord, string sFrom, string sTo, string sDialerDevice)
        {
            string sXML = String.Empty;
            string sDR = String.Empty;

            if (dicDataRecord != null)
            {
                // The count comes first and matches the number of DataRecord elements that follow.
                sDR = String.Format("<NumDataRecords>{0}</NumDataRecords><ListaDataRecord>", dicDataRecord.Count);

                foreach (KeyValuePair<string, string> pair in dicDataRecord)
                {
                    // Keys and values are XML-encoded so that characters such as < or & inside
                    // them cannot break the request. For example, "a<b" becomes "a&lt;b".
                    sDR += String.Format("<DataRecord><Data>{0}</Data><Value>{1}</Value></DataRecord>", pair.Key.XmlEncode(), pair.Value.XmlEncode());
                }

                sDR += "</ListaDataRecord>";
            }

            // The element order is fixed: IdCampanya, the optional data records, From, To,
            // DialerDevice. The string fields are encoded, and the campaign id is written as a
            // plain number.
            sXML = String.Format("<Request invokeID=\"{0}\"><RouterOpenTransaction><IdCampanya>{1}</IdCampanya>{2}<From>{3}</From><To>{4}</To><DialerDevice>{5}</DialerDevice></RouterOpenTransaction></Request>", 
                nInvokeId, idCampanya, sDR, sFrom.XmlEncode(), sTo.XmlEncode(), sDialerDevice.XmlEncode());

            return sXML;
        }

        /// <summary>
        /// Succeeds only when Resultado is exactly 1, unlike the non-zero test in
        /// InvokeGetAgentsState. On success it returns IdTransaccion, which is -1 if that element
        /// is missing. A root with a different name returns -1 with empty causes and logs nothing.
        /// </summary>
        private long XmlRouterOpenTransactionResponse(long nInvokeId, XElement xml, out string sCodigoCausa, out string sCausa)
        {
            sCodigoCausa = String.Empty;
            sCausa = String.Empty;

            if (xml.Name == "RouterOpenTransactionResponse")
            {
                long nResult = Convert.ToInt64(((from c in xml.Descendants()
                                                where c.Name == "Resultado"
                                                select c).FirstOrDefault() ?? new XElement("Resultado", -1)).Value);
                long nIdTransaccion = Convert.ToInt64(((from c in xml.Descendants()
                                                       where c.Name == "IdTransaccion"
                                                       select c).FirstOrDefault() ?? new XElement("IdTransaccion", -1)).Value);
                if (nResult == 1)
                {
                    return nIdTransaccion;
                }
                else
                {
                    // On failure, a missing CodigoCausa or Causa reads as the string "-1", not as
                    // an empty string.
                    sCodigoCausa = ((from c in xml.Descendants()
                                    where c.Name == "CodigoCausa"
                                    select c).FirstOrDefault() ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = ((from c in xml.Descendants()
                              where c.Name == "Causa"
                              select c).FirstOrDefault() ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("RouterOpenTransaction[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
                }
            }

            return -1;
        }

        #endregion RouterOpenTransaction

        #region Queue

        /// <summary>
        /// Builds a Queue request. dicSkillSet maps a skill id to its minimum value. For example,
        /// {5:3} gives
        /// &lt;NumSkills&gt;1&lt;/NumSkills&gt;&lt;SkillSet&gt;&lt;Skill&gt;&lt;IdSkill&gt;5&lt;/IdSkill&gt;&lt;MinValue&gt;3&lt;/MinValue&gt;&lt;/Skill&gt;&lt;/SkillSet&gt;.
        /// A null dictionary leaves out the whole skill block, and the same rule applies to the
        /// data records.
        /// </summary>
        private string XmlQueueRequest(long nInvokeId, long idCampanya, long idAgente, Dictionary<long, long> dicSkillSet,
            long nHandicap, int nPrioridad, Dictionary<string, string> dicDataRecord, long idSujeto, string sFrom,
            string sTo, string sDialerDevice, long idTransaccion, long level)
        {
            string sXML = String.Empty;
            string sSkillSet = String.Empty;
            string sDR = String.Empty;

            if (dicSkillSet != null)
            {
                sSkillSet = String.Format("<NumSkills>{0}</NumSkills><SkillSet>", dicSkillSet.Count);

                foreach (KeyValuePair<long, long> pair in dicSkillSet)
                {
                    sSkillSet += String.Format("<Skill><IdSkill>{0}</IdSkill><MinValue>{1}</MinValue></Skill>", pair.Key, pair.Value);
                }

                sSkillSet += "</SkillSet>";
            }

            if (dicDataRecord != null)
            {
                sDR = String.Format("<NumDataRecords>{0}</NumDataRecords><ListaDataRecord>", dicDataRecord.Count);

                foreach (KeyValuePair<string, string> pair in dicDataRecord)
                {
                    sDR += String.Format("<DataRecord><Data>{0}</Data><Value>{1}</Value></DataRecord>", pair.Key.XmlEncode(), pair.Value.XmlEncode());
                }

                sDR += "</ListaDataRecord>";
            }

            // The numeric fields are inserted directly. From, To and DialerDevice are encoded. The
            // closing Queue and Request tags are appended afterwards.
            sXML = String.Format("<Request invokeID=\"{0}\"><Queue><IdCampanya>{1}</IdCampanya><IdAgente>{2}</IdAgente>{3}<Handicap>{4}</Handicap><Prioridad>{5}</Prioridad>{6}<IdSujeto>{7}</IdSujeto><From>{8}</From><To>{9}</To><DialerDevice>{10}</DialerDevice><IdTransaccion>{11}</IdTransaccion><Level>{12}</Level>", 
                nInvokeId, idCampanya, idAgente, sSkillSet, nHandicap, nPrioridad, sDR, idSujeto, sFrom.XmlEncode(), sTo.XmlEncode(), sDialerDevice.XmlEncode(), idTransaccion, level);
            sXML += "</Queue></Request>";

            return sXML;
        }

        /// <summary>
        /// ProcessResponse uses this result to decide whether to raise the queue pre-response
        /// event. Only Resultado 1 gives the transaction id. Any other value gives -1 and logs
        /// CodigoCausa and Causa.
        /// </summary>
        private long XmlQueueResponse(long nInvokeId, XElement xml, out string sCodigoCausa, out string sCausa)
        {
            sCodigoCausa = String.Empty;
            sCausa = String.Empty;

            if (xml.Name == "QueueResponse")
            {
                long nResult = Convert.ToInt64(((from c in xml.Descendants()
                                                where c.Name == "Resultado"
                                                select c).FirstOrDefault() ?? new XElement("Resultado", -1)).Value);
                long nIdTransaccion = Convert.ToInt64(((from c in xml.Descendants()
                                                       where c.Name == "IdTransaccion"
                                                       select c).FirstOrDefault() ?? new XElement("IdTransaccion", -1)).Value);
                if (nResult == 1)
                {
                    return nIdTransaccion;
                }
                else
                {
                    sCodigoCausa = ((from c in xml.Descendants()
                                    where c.Name == "CodigoCausa"
                                    select c).FirstOrDefault() ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = ((from c in xml.Descendants()
                              where c.Name == "Causa"
                              select c).FirstOrDefault() ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("Queue[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
                }
            }

            return -1;
        }

        #endregion Queue

        #region QueueUpdate

        /// <summary>
        /// Builds a QueueUpdate request that changes the agent, skills, handicap and priority of
        /// the transaction given by idTransaccion. It writes no data records or addresses. A null
        /// skill dictionary leaves out the skill block.
        /// </summary>
        private string XmlQueueUpdateRequest(long nInvokeId, long idTransaccion, long idAgente,
                                    Dictionary<long, long> dicSkillSet, long nHandicap, int nPrioridad)
        {
            string sXML = String.Empty;
            string sSkillSet = String.Empty;

            if (dicSkillSet != null)
            {
                sSkillSet = String.Format("<NumSkills>{0}</NumSkills><SkillSet>", dicSkillSet.Count);

                foreach (KeyValuePair<long, long> pair in dicSkillSet)
                {
                    sSkillSet += String.Format("<Skill><IdSkill>{0}</IdSkill><MinValue>{1}</MinValue></Skill>", pair.Key, pair.Value);
                }

                sSkillSet += "</SkillSet>";
            }

            sXML = String.Format("<Request invokeID=\"{0}\"><QueueUpdate><IdTransaccion>{1}</IdTransaccion><IdAgente>{2}</IdAgente>{3}"
                    + "<Handicap>{4}</Handicap><Prioridad>{5}</Prioridad>",
                nInvokeId, idTransaccion, idAgente, sSkillSet, nHandicap, nPrioridad);
            sXML += "</QueueUpdate></Request>";

            return sXML;
        }

        /// <summary>
        /// Returns true only for Resultado 1. Any other value, including a missing element, logs
        /// the cause and returns false. A different root name returns false without logging.
        /// </summary>
        private bool XmlQueueUpdateResponse(long nInvokeId, XElement xml, out string sCodigoCausa, out string sCausa)
        {
            sCodigoCausa = String.Empty;
            sCausa = String.Empty;

            if (xml.Name == "QueueUpdateResponse")
            {
                long nResult = Convert.ToInt64(((from c in xml.Descendants()
                                                where c.Name == "Resultado"
                                                select c).FirstOrDefault() ?? new XElement("Resultado", -1)).Value);
                if (nResult == 1)
                {
                    return true;
                }
                else
                {
                    sCodigoCausa = ((from c in xml.Descendants()
                                    where c.Name == "CodigoCausa"
                                    select c).FirstOrDefault() ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = ((from c in xml.Descendants()
                              where c.Name == "Causa"
                              select c).FirstOrDefault() ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("QueueUpdate[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
                }
            }

            return false;
        }

        #endregion QueueUpdate

        #region ForceReconnect

        /// <summary>
        /// Element names here are lowercase (idServicio, idUsuario), unlike the other requests.
        /// Each agent id becomes its own element: [7, 9] gives
        /// &lt;idUsuario&gt;7&lt;/idUsuario&gt;&lt;idUsuario&gt;9&lt;/idUsuario&gt;. A null or
        /// empty list writes only idServicio.
        /// </summary>
        private string XmlForceReconnectRequest(long nInvokeId, long idServicio, List<long> listaAgentes)
        {
            string sXML = String.Empty;
            string sIdServicio = String.Format("<idServicio>{0}</idServicio>", idServicio);
            string sagentes = "";

            if (listaAgentes != null && listaAgentes.Count > 0)
            {
                sagentes = listaAgentes.Aggregate(string.Empty, (current, listaAgente) => current + String.Format("<idUsuario>{0}</idUsuario>", listaAgente));
            }

            sXML = String.Format("<Request invokeID=\"{0}\"><ForceReconnect>{1}{2}", nInvokeId, sIdServicio, sagentes);
             sXML += "</ForceReconnect></Request>";

            return sXML;
        }

        /// <summary>
        /// Returns true only for Resultado 1. On failure it fills and logs CodigoCausa and Causa,
        /// which default to "-1" when missing.
        /// </summary>
        private bool XmlForceReconnectResponse(long nInvokeId, XElement xml, out string sCodigoCausa, out string sCausa)
        {
            sCodigoCausa = String.Empty;
            sCausa = String.Empty;

            if (xml.Name == "ForceReconnectResponse")
            {
                long nResult = Convert.ToInt64(((from c in xml.Descendants()
                                                where c.Name == "Resultado"
                                                select c).FirstOrDefault() ?? new XElement("Resultado", -1)).Value);
                if (nResult == 1)
                {
                    return true;
                }
                else
                {
                    sCodigoCausa = ((from c in xml.Descendants()
                                    where c.Name == "CodigoCausa"
                                    select c).FirstOrDefault() ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = ((from c in xml.Descendants()
                              where c.Name == "Causa"
                              select c).FirstOrDefault() ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("ForceReconnect[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
                }
            }

            return false;
        }

        #endregion ForceReconnect

        #region QueueDocument

        /// <summary>
        /// Built like the Queue request, but DialerDevice and IdTransaccion are replaced by
        /// IdDocument, Channel and DocumentSubject. Level stays the last element. The subject is
        /// encoded along with From and To.
        /// </summary>
        private string XmlQueueDocumentRequest(long nInvokeId, long idCampanya, long idAgente, Dictionary<long, long> dicSkillSet,
            long nHandicap, int nPrioridad, Dictionary<string, string> dicDataRecord, long idSujeto, string sFrom,
            string sTo, long idDocument, long nChannel, string sSubject, long level)
        {
            string sXML = String.Empty;
            string sSkillSet = String.Empty;
            string sDR = String.Empty;

            if (dicSkillSet != null)
            {
                sSkillSet = String.Format("<NumSkills>{0}</NumSkills><SkillSet>", dicSkillSet.Count);

                foreach (KeyValuePair<long, long> pair in dicSkillSet)
                {
                    sSkillSet += String.Format("<Skill><IdSkill>{0}</IdSkill><MinValue>{1}</MinValue></Skill>", pair.Key, pair.Value);
                }

                sSkillSet += "</SkillSet>";
            }

            if (dicDataRecord != null)
            {
                sDR = String.Format("<NumDataRecords>{0}</NumDataRecords><ListaDataRecord>", dicDataRecord.Count);

                foreach (KeyValuePair<string, string> pair in dicDataRecord)
                {
                    sDR += String.Format("<DataRecord><Data>{0}</Data><Value>{1}</Value></DataRecord>", pair.Key.XmlEncode(), pair.Value.XmlEncode());
                }

                sDR += "</ListaDataRecord>";
            }

            sXML = string.Format("<Request invokeID=\"{0}\"><QueueDocument><IdCampanya>{1}</IdCampanya><IdAgente>{2}</IdAgente>{3}<Handicap>{4}</Handicap>" +
                                 "<Prioridad>{5}</Prioridad>{6}<IdSujeto>{7}</IdSujeto><From>{8}</From><To>{9}</To><IdDocument>{10}</IdDocument>" +
                                 "<Channel>{11}</Channel><DocumentSubject>{12}</DocumentSubject>" + "<Level>{13}</Level>",
                                 nInvokeId, idCampanya, idAgente, sSkillSet, nHandicap, nPrioridad, sDR, idSujeto, sFrom.XmlEncode(), sTo.XmlEncode(), idDocument,
                                 nChannel, sSubject.XmlEncode(), level);
            sXML += "</QueueDocument></Request>";

            return sXML;
        }

        /// <summary>
        /// Returns the new transaction id only when Resultado is 1. Otherwise it returns -1, and a
        /// response with the expected name also logs its cause codes.
        /// </summary>
        private long XmlQueueDocumentResponse(long nInvokeId, XElement xml, out string sCodigoCausa, out string sCausa)
        {
            sCodigoCausa = String.Empty;
            sCausa = String.Empty;

            if (xml.Name == "QueueDocumentResponse")
            {
                long nResult = Convert.ToInt64(((from c in xml.Descendants()
                                                where c.Name == "Resultado"
                                                select c).FirstOrDefault() ?? new XElement("Resultado", -1)).Value);
                long nIdTransaccion = Convert.ToInt64(((from c in xml.Descendants()
                                                       where c.Name == "IdTransaccion"
                                                       select c).FirstOrDefault() ?? new XElement("IdTransaccion", -1)).Value);
                if (nResult == 1)
                {
                    return nIdTransaccion;
                }
                else
                {
                    sCodigoCausa = ((from c in xml.Descendants()
                                    where c.Name == "CodigoCausa"
                                    select c).FirstOrDefault() ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = ((from c in xml.Descendants()
                              where c.Name == "Causa"
                              select c).FirstOrDefault() ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("QueueDocument[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
                }
            }

            return -1;
        }

        #endregion QueueDocument

        #region ForwardDocument

        /// <summary>
        /// Writes the existing transaction as CurrentTransactionId ahead of the new routing data.
        /// Unlike QueueDocument, there is no Level element, and the channel is taken as an int.
        /// Null skill or data-record dictionaries leave out their blocks.
        /// </summary>
        private string XmlForwardDocumentRequest(long nInvokeId, long idTransaccionActual, long idCampanya, long idAgente, Dictionary<long, long> dicSkillSet,
            long nHandicap, int nPrioridad, Dictionary<string, string> dicDataRecords, long idSujeto, string sFrom,
            string sTo, long idDocument, int nChannel, string sSubject)
        {
            string sXML = String.Empty;
            string sSkillSet = String.Empty;
            string sDR = String.Empty;

            if (dicSkillSet != null)
            {
                sSkillSet = String.Format("<NumSkills>{0}</NumSkills><SkillSet>", dicSkillSet.Count);

                foreach (KeyValuePair<long, long> pair in dicSkillSet)
                {
                    sSkillSet += String.Format("<Skill><IdSkill>{0}</IdSkill><MinValue>{1}</MinValue></Skill>", pair.Key, pair.Value);
                }

                sSkillSet += "</SkillSet>";
            }

            if (dicDataRecords != null)
            {
                sDR = String.Format("<NumDataRecords>{0}</NumDataRecords><ListaDataRecord>", dicDataRecords.Count);

                foreach (KeyValuePair<string, string> pair in dicDataRecords)
                {
                    sDR += String.Format("<DataRecord><Data>{0}</Data><Value>{1}</Value></DataRecord>", pair.Key.XmlEncode(), pair.Value.XmlEncode());
                }

                sDR += "</ListaDataRecord>";
            }

            sXML = string.Format("<Request invokeID=\"{0}\"><ForwardDocument><CurrentTransactionId>{1}</CurrentTransactionId><IdCampanya>{2}</IdCampanya><IdAgente>{3}</IdAgente>" +
                                    "{4}<Handicap>{5}</Handicap><Prioridad>{6}</Prioridad>{7}" +
                            "<IdSujeto>{8}</IdSujeto><From>{9}</From><To>{10}</To><IdDocument>{11}</IdDocument>" +
                                            "<Channel>{12}</Channel><DocumentSubject>{13}</DocumentSubject>",
                    nInvokeId, idTransaccionActual, idCampanya, idAgente, sSkillSet, nHandicap, nPrioridad, sDR, idSujeto, sFrom.XmlEncode(), sTo.XmlEncode(), idDocument, nChannel, sSubject.XmlEncode());
            sXML += "</ForwardDocument></Request>";

            return sXML;
        }

        /// <summary>
        /// Succeeds only for Resultado 1 and then returns IdTransaccion, which is -1 if that
        /// element is missing. Any other outcome returns -1.
        /// </summary>
        private long XmlForwardDocumentResponse(long nInvokeId, XElement xml, out string sCodigoCausa, out string sCausa)
        {
            sCodigoCausa = String.Empty;
            sCausa = String.Empty;

            if (xml.Name == "ForwardDocumentResponse")
            {
                long nResult = Convert.ToInt64(((from c in xml.Descendants()
                                                where c.Name == "Resultado"
                                                select c).FirstOrDefault() ?? new XElement("Resultado", -1)).Value);
                long nIdTransaccion = Convert.ToInt64(((from c in xml.Descendants()
                                                       where c.Name == "IdTransaccion"
                                                       select c).FirstOrDefault() ?? new XElement("IdTransaccion", -1)).Value);
                if (nResult == 1)
                {
                    return nIdTransaccion;
                }
                else
                {
                    sCodigoCausa = ((from c in xml.Descendants()
                                    where c.Name == "CodigoCausa"
                                    select c).FirstOrDefault() ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = ((from c in xml.Descendants()
                              where c.Name == "Causa"
                              select c).FirstOrDefault() ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("QueueDocument[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
                }
            }

            return -1;
        }

        #endregion ForwardDocument

        #region RouterCloseTransaction

        /// <summary>
        /// XML para cerrar la transacción.
        /// </summary>
        private string XmlRouterCloseTransactionRequest(long nInvokeId, long idTransaccion, long idFinal, long quota, long interval, string scheduleon, long exitCode)
        {
            // Scheduleon is XML-encoded. Every other value in this request is numeric.
            string sXML = string.Format("<Request invokeID=\"{0}\"><RouterCloseTransaction><IdTransaccion>{1}</IdTransaccion><IdFinal>{2}</IdFinal><Quota>{3}</Quota><Interval>{4}</Interval><Scheduleon>{5}</Scheduleon><ExitCode>{6}</ExitCode>" +
                "</RouterCloseTransaction></Request>", nInvokeId, idTransaccion, idFinal, quota, interval, scheduleon.XmlEncode(), exitCode);
            return sXML;
        }

        #endregion RouterCloseTransaction

        #endregion XML methods

        #endregion Private Methods
	}
}
