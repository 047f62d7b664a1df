/*
 * Client-side wrapper for a request/response protocol carried over the connection that the base
 * zaltevanComm class manages. Nearly every public method follows one pattern: it takes a fresh
 * invoke id from GetNextInvokeId, builds an XML request around it, and blocks in
 * SendRequestAndWait until a reply string arrives. It then turns the reply into an XElement with
 * GetXElement and hands it to a matching parser that fills the out parameters. On success these
 * methods return the invoke id and on failure -1; any exception is logged through zaltevanTracer
 * and reported as cause code "-1" with a message, instead of propagating. The exceptions are Start
 * and Stop, which wrap and rethrow; the two master-key methods, which log and rethrow; and
 * NotifyReadyToRoute, which sends without waiting and returns a bool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using WelnoVia.Enumerator;
using System.Collections.Specialized;
using ZALTEVAN.Evolution.Types.DTO;
using System.Xml.Serialization;
using System.IO;
using System.ServiceProcess;

namespace WelnoVia
{
    public partial class zaltevanCommMisc : zaltevanComm, IicrCommMiscChat, IicrCommMiscBase
    {
        /// <summary>
        /// Public events that callers can subscribe to; the delegate types named here define what
        /// each handler receives.
        /// </summary>
        public event RouteSelectedHandler OnRouteSelected;
        public event RouteEndedHandler OnRouteEnded;
        public event QueuePreResponseHandler OnPreQueueResponse;
        public event RouterOpenTransactionPreResponseHandler OnPreRouterOpenTransactionResponse;

        /// <summary>
        /// Per-instance invoke id counter, set to zero in the constructor; invoke ids are what pair
        /// each request with its reply in the calls below.
        /// </summary>
        private long m_nInvokeId;
        /// <summary>
        /// Lock object created once per instance, so every thread using this client shares the same
        /// instance for synchronising on the counter.
        /// </summary>
        private object m_xInvokeIdLock;

        /// <summary>
        /// Passes the address, port and response timeout unchanged to the base connection, then
        /// resets the invoke id state for this instance.
        /// </summary>
        public zaltevanCommMisc(string sIpAddress, int nPort, int nResponseTimeout)
            : base(sIpAddress, nPort, nResponseTimeout)
        {
            m_nInvokeId = 0;
            m_xInvokeIdLock = new object();
        }

        /// <summary>
        /// Delegates to the base connection start. Any failure is wrapped in a zaltevanException
        /// that keeps the original as the inner exception.
        /// </summary>
        public void Start(bool useCharReader = false)
        {
            try
            {
                base.Start(useCharReader);
            }
            catch (Exception x)
            {
                throw new zaltevanException("Error - zaltevanCommMisc - Start()", x);
            }
        }

        /// <summary>
        /// Mirror of Start: delegates to the base stop and rewraps any failure in a
        /// zaltevanException with the original as the inner exception, so callers see one exception
        /// type for both lifecycle calls.
        /// </summary>
        public void Stop()
        {
            try
            {
                base.Stop();
            }
            catch (Exception x)
            {
                throw new zaltevanException("Error - zaltevanCommMisc - Stop()", x);
            }
        }

        /// <summary>
        /// Opens a router transaction. It returns the invoke id when a non-empty reply arrives,
        /// with idTransaccion taken from the parsed reply, and returns -1 otherwise. For example,
        /// an empty reply yields -1 with idTransaccion -1 and both cause strings empty, while an
        /// exception yields -1 with cause code "-1" and a message. oPreResponseDataObj is passed
        /// through to SendRequestAndWait unchanged.
        /// </summary>
        public long RouterOpenTransaction(long idCampanya,
                Dictionary<string, string> dicDataRecord,
                string sFrom,
                string sTo,
                string sDialerDevice,
                out long idTransaccion,
                out string sCodigoCausa,
                out string sCausa,
                object oPreResponseDataObj = null)
        {
            try
            {
                // One invoke id serves the whole exchange: the same value goes into the request
                // XML, is the key passed to SendRequestAndWait and is given to the response
                // parser.
                long invokeId = GetNextInvokeId();
                // The out values are set before sending so that the empty-reply branch, which
                // returns without parsing, still leaves them definitely assigned.
                idTransaccion = -1;
                sCodigoCausa = string.Empty;
                sCausa = string.Empty;
                string sRetX = SendRequestAndWait(invokeId,
                    XmlRouterOpenTransactionRequest(invokeId, idCampanya, dicDataRecord, sFrom, sTo, sDialerDevice),
                    oPreResponseDataObj);
                // Only a non-empty reply is parsed; an empty string short-circuits to -1 and keeps
                // the defaults set above.
                if (sRetX != string.Empty)
                {
                    idTransaccion = XmlRouterOpenTransactionResponse(invokeId, GetXElement(sRetX), out sCodigoCausa, out sCausa);
                    return invokeId;
                }
                return -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - RouterOpenTransaction() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                idTransaccion = -1;
                return -1;
            }
        }

        /// <summary>
        /// Convenience overload that supplies -1 as the existing transaction id. For example, a
        /// caller queueing a fresh contact reaches the full overload with idTransaccion -1 and,
        /// through the next overload, level 0.
        /// </summary>
        public long Queue(long idCampanya,
            long idAgente,
            Dictionary<long, long> dicSkillSet,
            long nHandicap,
            int nPrioridad,
            Dictionary<string, string> dicDataRecord,
            long idSujeto,
            string sFrom,
            string sTo,
            string sDialerDevice,
            out long idTransaccionOut,
            out string sCodigoCausa,
            out string sCausa,
            object oPreResponseDataObj = null)
        {
            return Queue(idCampanya, idAgente, dicSkillSet, nHandicap, nPrioridad, dicDataRecord, idSujeto, sFrom, sTo, sDialerDevice, -1, out idTransaccionOut, out sCodigoCausa, out sCausa, oPreResponseDataObj);
        }

        /// <summary>
        /// Overload that fixes level at 0 and forwards everything else to the full Queue overload.
        /// </summary>
        public long Queue(long idCampanya,
            long idAgente,
            Dictionary<long, long> dicSkillSet,
            long nHandicap,
            int nPrioridad,
            Dictionary<string, string> dicDataRecord,
            long idSujeto,
            string sFrom,
            string sTo,
            string sDialerDevice,
            long idTransaccion,
            out long idTransaccionOut,
            out string sCodigoCausa,
            out string sCausa,
            object oPreResponseDataObj = null)
        {
            return Queue(idCampanya, idAgente, dicSkillSet, nHandicap, nPrioridad, dicDataRecord, idSujeto, sFrom, sTo, sDialerDevice, idTransaccion, 0, out idTransaccionOut, out sCodigoCausa, out sCausa, oPreResponseDataObj);
        }

        /// <summary>
        /// Full queueing call. It follows the same flow as RouterOpenTransaction: idTransaccionOut
        /// comes from the parsed reply, the invoke id is returned only for a non-empty reply, and
        /// -1 is returned for an empty reply or an exception.
        /// </summary>
        public long Queue(long idCampanya,
            long idAgente,
            Dictionary<long, long> dicSkillSet,
            long nHandicap,
            int nPrioridad,
            Dictionary<string, string> dicDataRecord,
            long idSujeto,
            string sFrom,
            string sTo,
            string sDialerDevice,
            long idTransaccion,
            long level,
            out long idTransaccionOut,
            out string sCodigoCausa,
            out string sCausa,
            object oPreResponseDataObj = null)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                // Pre-assigned so the empty-reply path returns with defined out values:
                // transaction -1 and empty cause strings.
                idTransaccionOut = -1;
                sCodigoCausa = string.Empty;
                sCausa = string.Empty;
                string sRetX = SendRequestAndWait(invokeId, XmlQueueRequest(invokeId, idCampanya, idAgente, dicSkillSet, nHandicap, nPrioridad, dicDataRecord, idSujeto, sFrom, sTo, sDialerDevice, idTransaccion, level), oPreResponseDataObj);
                if (sRetX != string.Empty)
                {
                    idTransaccionOut = XmlQueueResponse(invokeId, GetXElement(sRetX), out sCodigoCausa, out sCausa);
                    return invokeId;
                }
                return -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - Queue() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                idTransaccionOut = -1;
                return -1;
            }
        }

        /// <summary>
        /// Updates routing data of an existing transaction. Success here means only that a
        /// non-empty reply arrived; the outcome reported by the server reaches the caller through
        /// sCodigoCausa and sCausa, because the parser's return value is not used in deciding the
        /// result.
        /// </summary>
        public long QueueUpdate(long idTransaccion, long idAgente, Dictionary<long, long> dicSkillSet, long nHandicap, int nPrioridad, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                sCodigoCausa = string.Empty;
                sCausa = string.Empty;
                // No pre-response object is involved, so null is passed to SendRequestAndWait.
                string sRetX = SendRequestAndWait(invokeId, XmlQueueUpdateRequest(invokeId, idTransaccion, idAgente, dicSkillSet, nHandicap, nPrioridad), null);
                if (sRetX != string.Empty)
                {
                    XmlQueueUpdateResponse(invokeId, GetXElement(sRetX), out sCodigoCausa, out sCausa);
                    return invokeId;
                }
                return -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - QueueUpdate() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }

        /// <summary>
        /// Asks the server to reconnect the listed agents for a service. The result rule is the
        /// same as in QueueUpdate: a non-empty reply gives the invoke id, and the parsed cause code
        /// and text carry the server's verdict.
        /// </summary>
        public long ForceReconnect(long idServicio, List<long> listaAgentes, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                sCodigoCausa = string.Empty;
                sCausa = string.Empty;
                string sRetX = SendRequestAndWait(invokeId, XmlForceReconnectRequest(invokeId, idServicio, listaAgentes), null);
                if (sRetX != string.Empty)
                {
                    XmlForceReconnectResponse(invokeId, GetXElement(sRetX), out sCodigoCausa, out sCausa);
                    return invokeId;
                }
                return -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - QueueUpdate() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }

        /// <summary>
        /// Queues a document-type interaction on a channel with a subject. The transaction id comes
        /// from the parsed reply when one arrives; the return value follows the
        /// invoke-id-or-minus-one rule used above.
        /// </summary>
        public long QueueDocument(long idCampanya,
            long idAgente,
            Dictionary<long, long> dicSkillSet,
            long nHandicap,
            int nPrioridad,
            Dictionary<string, string> dicDataRecord,
            long idSujeto,
            string sFrom,
            string sTo,
            long idDocument,
            long nChannel,
            string sSubject,
            long level,
            out long idTransaccion,
            out string sCodigoCausa,
            out string sCausa,
            object oPreResponseDataObj = null)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                idTransaccion = -1;
                sCodigoCausa = string.Empty;
                // The cause text starts out as a communications-timeout message, so an empty reply
                // returns -1 with a readable reason. A non-empty reply always replaces it, because
                // the parser's out parameter must assign sCausa.
                sCausa = "Se ha producido un timeout de comunicaciones esperando la respuesta EvoServer.";
                string sRetX = SendRequestAndWait(invokeId, XmlQueueDocumentRequest(invokeId, idCampanya, idAgente, dicSkillSet, nHandicap, nPrioridad, dicDataRecord, idSujeto, sFrom, sTo, idDocument, nChannel, sSubject, level), oPreResponseDataObj);
                if (sRetX != string.Empty)
                {
                    idTransaccion = XmlQueueDocumentResponse(invokeId, GetXElement(sRetX), out sCodigoCausa, out sCausa);
                    return invokeId;
                }
                return -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - QueueDocument()" + x.Message;
                zaltevanTracer.Error(sCausa);
                idTransaccion = -1;
                return -1;
            }
        }

        /// <summary>
        /// Forwards a document from the current transaction into a new one; idTransaccion receives
        /// the new transaction id from the reply. Unlike QueueDocument, it has no pre-response
        /// object, and nChannel is an int here.
        /// </summary>
        public long ForwardDocument(long idTransaccionActual,
            long idCampanya,
            long idAgente,
            Dictionary<long, long> dicSkillSet,
            long nHandicap,
            int nPrioridad,
            Dictionary<string, string> dicDataRecords,
            long idSujeto,
            string sFrom,
            string sTo,
            long idDocument,
            int nChannel,
            string sSubject,
            out long idTransaccion,
            out string sCodigoCausa,
            out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                idTransaccion = -1;
                sCodigoCausa = string.Empty;
                // Same preset timeout message as QueueDocument, kept only when the reply is empty.
                sCausa = "Se ha producido un timeout de comunicaciones esperando la respuesta EvoServer.";
                string sRetX = SendRequestAndWait(invokeId, XmlForwardDocumentRequest(invokeId, idTransaccionActual, idCampanya, idAgente, dicSkillSet, nHandicap, nPrioridad, dicDataRecords, idSujeto, sFrom, sTo, idDocument, nChannel, sSubject), null);
                if (sRetX != string.Empty)
                {
                    idTransaccion = XmlForwardDocumentResponse(invokeId, GetXElement(sRetX), out sCodigoCausa, out sCausa);
                    return invokeId;
                }
                return -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - ForwardDocument()" + x.Message;
                zaltevanTracer.Error(sCausa);
                idTransaccion = -1;
                return -1;
            }
        }

        /// <summary>
        /// Closes a router transaction with a final code, quota, interval, schedule string and exit
        /// code. There is no empty-reply check here: the boolean from the response parser alone
        /// decides between the invoke id and -1. Any exception raised while reading the reply lands
        /// in the catch block.
        /// </summary>
        public long RouterCloseTransaction(long idTransaccion, long idFinal, long quota, long interval, string scheduleon, long exitCode, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlRouterCloseTransactionRequest(invokeId, idTransaccion, idFinal, quota, interval, scheduleon, exitCode), null);
                // The parser must assign both cause outputs itself, which is why they are not
                // preset before the send.
                return XmlRouterCloseTransactionResponse(invokeId, GetXElement(sRetX), out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - DeQueue() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }

        //Chats
        #region IicrCommMiscChat
        public long BeginChat(string idRequest, long idAgente, string sURL, out long nCodigoCausa, out string sCausa)
        {
            // In the chat methods the cause code is a long rather than a string, and the catch
            // path sets it to the number -1.
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlBeginChatRequest(invokeId, idRequest, idAgente, sURL), null);
                return XmlBeginChatResponse(invokeId, GetXElement(sRetX), out nCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                nCodigoCausa = -1;
                sCausa = "Error - zaltevanCommMisc - BeginChat() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }

        /// <summary>
        /// The caller's own code and cause (the In values) are sent to the server with the close
        /// request; the Out values are what the server returns in its reply.
        /// </summary>
        public long CloseChat(string idRequest, long nCodigoCausaIn, string sCausaIn, out long nCodigoCausaOut, out string sCausaOut)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlCloseChatRequest(invokeId, idRequest, nCodigoCausaIn, sCausaIn), null);
                return XmlCloseChatResponse(invokeId, GetXElement(sRetX), out nCodigoCausaOut, out sCausaOut) ? invokeId : -1;
            }
            catch (Exception x)
            {
                nCodigoCausaOut = -1;
                sCausaOut = "Error - zaltevanCommMisc - CloseChat() :" + x.Message;
                zaltevanTracer.Error(sCausaOut);
                return -1;
            }
        }
        #endregion

        /// <summary>
        /// Removes a transaction from the queue with a final code; the parser's boolean alone
        /// decides between the invoke id and -1.
        /// </summary>
        public long DeQueue(long idTransaccion, long idFinal, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlDeQueueRequest(invokeId, idTransaccion, idFinal), null);
                return XmlDeQueueResponse(invokeId, GetXElement(sRetX), out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - DeQueue() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }

        /// <summary>
        /// Reports a routing failure code for a transaction. There are no cause outputs, so a -1
        /// result gives no reason; any exception detail is only in the trace log.
        /// </summary>
        public long NotifyRouteFail(long idTransaccion, string sFailCode)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlNotifyRouteFailRequest(invokeId, idTransaccion, sFailCode), null);
                return XmlNotifyRouteFailResponse(invokeId, GetXElement(sRetX)) ? invokeId : -1;
            }
            catch (Exception x)
            {
                zaltevanTracer.Error("Error - zaltevanCommMisc - NotifyRouteFail() :" + x.Message);
                return -1;
            }
        }

        /// <summary>
        /// Fire-and-forget: the request is built with a fresh invoke id but sent through
        /// SendRequest, which does not wait for a reply. The bool returned by SendRequest is passed
        /// straight back, and false is returned on any exception.
        /// </summary>
        public bool NotifyReadyToRoute(long idTransaccion)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                return SendRequest(XmlNotifyReadyToRouteRequest(invokeId, idTransaccion));
            }
            catch (Exception x)
            {
                zaltevanTracer.Error("Error - zaltevanCommMisc - NotifyReadyToRoute() :" + x.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads statistics for one campaign into xData; the parser's boolean selects between the
        /// invoke id and -1.
        /// </summary>
        public long GetCampaignStats(long idCampanya, out GetCampaignStatsData xData, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlGetCampaignStatsRequest(invokeId, idCampanya), null);
                return XmlGetCampaignStatsResponse(invokeId, GetXElement(sRetX), out xData, out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - GetCampaignStats() :" + x.Message;
                // The traced text here is built separately from sCausa, so the log line and the
                // returned cause differ slightly in punctuation.
                zaltevanTracer.Error("Error - zaltevanCommMisc - GetCampaignStats()" + x.Message);
                // On the error path xData is the type's default value: null for a class, or all
                // fields zeroed for a struct. Callers should check for -1 before reading it.
                xData = default(GetCampaignStatsData);
                return -1;
            }
        }

        /// <summary>
        /// Same flow as GetCampaignStats but for dialer statistics, with its own request builder
        /// and data type.
        /// </summary>
        public long GetCampaignDialerStats(long idCampanya, out GetCampaignDialerStatsData xData, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlGetCampaignDialerStatsRequest(invokeId, idCampanya), null);
                return XmlGetCampaignDialerStatsResponse(invokeId, GetXElement(sRetX), out xData, out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - GetCampaignDialerStats() :" + x.Message;
                zaltevanTracer.Error("Error - zaltevanCommMisc - GetCampaignDialerStats()" + x.Message);
                xData = default(GetCampaignDialerStatsData);
                return -1;
            }
        }

        /// <summary>
        /// Asks where a transaction currently sits in the queue; a default value of the data type
        /// is returned on the error path.
        /// </summary>
        public long GetQueuePosition(long idTransaccion, out GetQueuePositionData xData, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlGetQueuePositionRequest(invokeId, idTransaccion), null);
                return XmlGetQueuePositionResponse(invokeId, GetXElement(sRetX), out xData, out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - GetQueuePosition() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                xData = default(GetQueuePositionData);
                return -1;
            }
        }

        /// <summary>
        /// Histogram request with no cause outputs: the caller learns only the invoke id or -1, and
        /// xData is the type's default on exceptions.
        /// </summary>
        public long GetQueueInteractionsHisto(long idCampanya, out GetHistoData xData)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlGetQueueInteractionsHistoRequest(invokeId, idCampanya), null);
                return XmlGetQueueInteractionsHistoResponse(invokeId, GetXElement(sRetX), out xData) ? invokeId : -1;
            }
            catch (Exception x)
            {
                zaltevanTracer.Error("Error - zaltevanCommMisc - GetQueueInteractionsHisto()" + x.Message);
                xData = default(GetHistoData);
                return -1;
            }
        }

        /// <summary>
        /// Same shape as GetQueueInteractionsHisto, using the service-level histogram request and
        /// parser.
        /// </summary>
        public long GetCampaignSLHisto(long idCampanya, out GetHistoData xData)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlGetCampaignSLHistoRequest(invokeId, idCampanya), null);
                return XmlGetCampaignSLHistoResponse(invokeId, GetXElement(sRetX), out xData) ? invokeId : -1;
            }
            catch (Exception x)
            {
                zaltevanTracer.Error("Error - zaltevanCommMisc - GetCampaignSLHisto()" + x.Message);
                xData = default(GetHistoData);
                return -1;
            }
        }

        /// <summary>
        /// The request content comes from the CampaignDialerHistoFlags object rather than a single
        /// campaign id; the result is delivered as GetDialerHistoData.
        /// </summary>
        public long GetCampaignDialerHisto(CampaignDialerHistoFlags inParams, out GetDialerHistoData xData)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlGetCampaignDialerHistoRequest(invokeId, inParams), null);
                return XmlGetCampaignDialerHistoResponse(invokeId, GetXElement(sRetX), out xData) ? invokeId : -1;
            }
            catch (Exception x)
            {
                zaltevanTracer.Error("Error - zaltevanCommMisc - GetCampaignDialerHisto()" + x.Message);
                xData = default(GetDialerHistoData);
                return -1;
            }
        }

        /// <summary>
        /// Same shape as the histogram queries, returning managed-interaction data for one
        /// campaign.
        /// </summary>
        public long GetManagedInteractions(long idCampanya, out GetManagedInteractionsData xData)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlGetManagedInteractionsRequest(invokeId, idCampanya), null);
                return XmlGetManagedInteractionsResponse(invokeId, GetXElement(sRetX), out xData) ? invokeId : -1;
            }
            catch (Exception x)
            {
                zaltevanTracer.Error("Error - zaltevanCommMisc - GetManagedInteractions()" + x.Message);
                xData = default(GetManagedInteractionsData);
                return -1;
            }
        }

        /// <summary>
        /// Stores a value under a key on a transaction; key and value are passed to the request
        /// builder as given.
        /// </summary>
        public long AsignarValorClave(long idTransaccion, string sClave, string sValor, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlAsignarValorClaveRequest(invokeId, idTransaccion, sClave, sValor), null);
                return XmlAsignarValorClaveResponse(invokeId, GetXElement(sRetX), out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - AsignarValorClave() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }

        /// <summary>
        /// Reads one keyed value from a transaction. On an exception sValor is set to an empty
        /// string, so it is never left unassigned.
        /// </summary>
        public long ObtenerValorClave(long idTransaccion, string sClave, out string sValor, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlObtenerValorClaveRequest(invokeId, idTransaccion, sClave), null);
                return XmlObtenerValorClaveResponse(invokeId, GetXElement(sRetX), out sValor, out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                sValor = "";
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - ObtenerValorClave() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }

        /// <summary>
        /// Reads a group of values selected by the sRaizClaves string, which is passed to the
        /// request builder unchanged; xData falls back to the type's default on exceptions.
        /// </summary>
        public long ObtenerGrupoValores(long idTransaccion, string sRaizClaves, out ObtenerGrupoValoresData xData, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlObtenerGrupoValoresRequest(invokeId, idTransaccion, sRaizClaves), null);
                return XmlObtenerGrupoValoresResponse(invokeId, GetXElement(sRetX), out xData, out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                xData = default(ObtenerGrupoValoresData);
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - ObtenerGrupoValores() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }

        /// <summary>
        /// Opens a ticket for a dialer device. idTicket comes from the reply, or is -1 when an
        /// exception occurs.
        /// </summary>
        public long OpenTicket(string sDialerDevice, out long idTicket, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlOpenTicketRequest(invokeId, sDialerDevice), null);
                return XmlOpenTicketResponse(invokeId, GetXElement(sRetX), out idTicket, out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                idTicket = -1;
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - OpenTicket() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }

        /// <summary>
        /// Closes the ticket identified by idTicket; success is decided by the parser's boolean.
        /// </summary>
        public long CloseTicket(long idTicket, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlCloseTicketRequest(invokeId, idTicket), null);
                return XmlCloseTicketResponse(invokeId, GetXElement(sRetX), out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - CloseTicket() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }

        /// <summary>
        /// Requests the ticket list with no input beyond the invoke id.
        /// </summary>
        public long GetTicketList(out GetTicketListData xData, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlGetTicketListRequest(invokeId), null);
                return XmlGetTicketListResponse(invokeId, GetXElement(sRetX), out xData, out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                xData = default(GetTicketListData);
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - GetTicketList() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }

        /// <summary>
        /// Asks the server to reload one entity, identified by its kind and id.
        /// </summary>
        public long ForceRefresh(EvoServerEntity entity, long entityId, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlForceRefreshRequest(invokeId, entity, entityId), null);
                return XmlForceRefreshResponse(invokeId, GetXElement(sRetX), out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - ForceRefresh() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }

        #region GetPbxConfig
        /// <summary>
        /// Fetches the PBX configuration. On the error path only the PbxType member of xData is
        /// set, to PbxType.Unknown, so callers can tell that no configuration was obtained.
        /// </summary>
        public long GetPbxConfig(out PbxConfigData xData, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlGetPbxConfigRequest(invokeId), null);
                return XmlGetPbxConfigResponse(invokeId, GetXElement(sRetX), out xData, out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                xData.PbxType = PbxType.Unknown;
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - OpenTicket() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }
        #endregion

        #region SetEstadoAgenteAdm
        /// <summary>
        /// Changes an agent's state administratively. Both nullable arguments, estado and
        /// idMotivoPausa, are handed to the request builder as they are, null included.
        /// </summary>
        public long SetEstadoAgenteAdm(long idAgente, EEstadoAgente? estado, long? idMotivoPausa, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlSetEstadoAgenteAdmRequest(invokeId, idAgente, estado, idMotivoPausa), null);
                return XmlSetEstadoAgenteAdmResponse(invokeId, GetXElement(sRetX), out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - SetEstadoAgenteAdm() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }
        #endregion

        #region DesconectarDeServicio
        /// <summary>
        /// Disconnects an agent from its service administratively; same reply handling as
        /// SetEstadoAgenteAdm.
        /// </summary>
        public long DesconectarDeServicioAdm(long idAgente, out string sCodigoCausa, out string sCausa)
        {
            try
            {
                long invokeId = GetNextInvokeId();
                string sRetX = SendRequestAndWait(invokeId, XmlDesconectarDeServicioAdmRequest(invokeId, idAgente), null);
                return XmlDesconectarDeServicioAdmResponse(invokeId, GetXElement(sRetX), out sCodigoCausa, out sCausa) ? invokeId : -1;
            }
            catch (Exception x)
            {
                sCodigoCausa = "-1";
                sCausa = "Error - zaltevanCommMisc - DesconectarDeServicioAdm() :" + x.Message;
                zaltevanTracer.Error(sCausa);
                return -1;
            }
        }
        #endregion

        /// <summary>
        /// Results travel through mValues in both directions. The reply parser writes into it, and
        /// on an exception the ReasonCode and Reason keys are set. mValues must therefore be
        /// non-null, because the error path writes into it.
        /// </summary>
        public long InvokeSpyServerStartInAgent(long idLoggedUser, long idAgent, long idSession, ref NameValueCollection mValues)
        {
            // Starts at -1, so any failure before the assignment below leaves the method returning
            // -1.
            long resultado = -1;
            try
            {
                long invokeId = GetNextInvokeId();
                // The request builder receives the agent id before the logged user id, the reverse
                // of this method's parameter order.
                string xResult = SendRequestAndWait(invokeId, XmlSpyServerStartInAgentRequest(invokeId, idAgent, idLoggedUser, idSession), null);
                resultado = XmlSpyServerStartInAgentResponse(invokeId, GetXElement(xResult), ref mValues) ? invokeId : -1;
            }
            catch (Exception x)
            {
                mValues["ReasonCode"] = "-1";
                mValues["Reason"] = "Error - zaltevanCommMisc - InvokeSpyServerStartInAgent() :" + x.Message;
                zaltevanTracer.Error(mValues["Reason"]);
            }

            return resultado;
        }

        public long InvokeGetCampaignSkillsCounters(long idCampaign, out XElement xResult)
        {
            long resultado = -1;
            xResult = null;
            try
            {
                long invokeId = GetNextInvokeId();
                // The request is built inline rather than through an Xml*Request helper. Only a
                // long id is interpolated, so no escaping is needed.
                string xReq = $"<Request invokeID=\"{invokeId}\"><GetCampaignSkillsCounter><IdCampanya>{idCampaign}</IdCampanya></GetCampaignSkillsCounter></Request>";
                string strResult = SendRequestAndWait(invokeId, xReq, null);
                XElement resultadoXml = GetXElement(strResult);
                // The reply counts only when its root is GetCampaignSkillsCounterResponse; any
                // other root leaves xResult null and the result -1.
                if (resultadoXml.Name == "GetCampaignSkillsCounterResponse")
                {
                    var returnCode = Convert.ToInt64((resultadoXml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);
                    // Strict success rule: only exactly 1 succeeds. For example, Resultado 0 or a
                    // missing Resultado returns -1 with xResult still null.
                    if (returnCode == 1)
                    {
                        xResult = resultadoXml;
                        resultado = invokeId;
                    }
                }
            }
            catch (Exception x)
            {
                xResult = null;
                zaltevanTracer.Error("zaltevanCommMisc::InvokeGetCampaignSkillsCounters: " + x.Message);
            }
            return resultado;
        }

        public long InvokeSendMessageToAgents(string request, out XElement xResult)
        {
            long resultado = -1;
            xResult = null;
            try
            {
                long invokeId = GetNextInvokeId();
                // The caller's string is inserted inside the Request element without escaping, so
                // it must already be a well-formed XML fragment holding the actual message
                // request.
                string strReq = $"<Request invokeID=\"{invokeId}\">{request}</Request>";
                string strResult = SendRequestAndWait(invokeId, strReq, null);
                XElement resultadoXml = GetXElement(strResult);
                if (resultadoXml.Name == "SendMessageRequestResponse")
                {
                    // xResult is set before the code is checked, so the caller receives the reply
                    // element even when the method returns -1.
                    xResult = resultadoXml;
                    var returnCode = Convert.ToInt64((resultadoXml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);
                    // Looser rule than InvokeGetCampaignSkillsCounters: any value other than 0
                    // succeeds. For example, a missing Resultado becomes -1, which is not 0, so
                    // the method returns the invoke id.
                    if (returnCode != 0)
                    {
                        resultado = invokeId;
                    }
                }
            }
            catch (Exception x)
            {
                xResult = null;
                zaltevanTracer.Error("zaltevanCommMisc::InvokeSendMessageToAgents: " + x.Message);
            }
            return resultado;
        }

        public long InvokeGetEvoLicenses(string licensesType, out XElement xResult)
        {
            long resultado = -1;
            xResult = null;
            try
            {
                long invokeId = GetNextInvokeId();
                // licensesType is wrapped in an XElement, so its text is XML-escaped; null becomes
                // an empty element. DisableFormatting keeps the fragment on one line inside the
                // interpolated request.
                string xReq = $"<Request invokeID=\"{invokeId}\"><WsGetLicenseData>{new XElement("LicensesType", licensesType ?? "").ToString(SaveOptions.DisableFormatting)}</WsGetLicenseData></Request>";
                string strResult = SendRequestAndWait(invokeId, xReq, null);
                XElement resultadoXml = GetXElement(strResult);
                if (resultadoXml.Name == "WsGetLicenseDataResponse")
                {
                    // As in InvokeSendMessageToAgents, the reply element is exposed before the
                    // result code is checked, and any non-zero Resultado, including a missing one,
                    // counts as success.
                    xResult = resultadoXml;
                    var returnCode = Convert.ToInt64((resultadoXml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);
                    if (returnCode != 0)
                    {
                        resultado = invokeId;
                    }
                }
            }
            catch (Exception x)
            {
                xResult = null;
                zaltevanTracer.Error("zaltevanCommMisc::InvokeGetEvoLicenses: " + x.Message);
            }

            return resultado;
        }

        /// <summary>
        /// Unlike most methods here, this one returns a typed object and rethrows after logging. A
        /// caller must handle exceptions itself, and it receives a freshly constructed
        /// GetLicenseDataResponse when GetXElement returns null.
        /// </summary>
        public GetLicenseDataResponse InvokeGetEvoMasterKey()
        {
            var resultado = new GetLicenseDataResponse();
            var xmlParser = new XmlSerializer(typeof(GetLicenseDataResponse));
            try
            {
                var invokeId = GetNextInvokeId();
                var xReq = $"<Request invokeID=\"{invokeId}\"><GetLicenseData></GetLicenseData></Request>";
                var strResult = SendRequestAndWait(invokeId, xReq, null);
                var resultadoXml = GetXElement(strResult);
                // The parsed element is used only to test that a reply was obtained. XmlSerializer
                // then deserialises the raw reply string, so its root element must match what
                // GetLicenseDataResponse is mapped to, or Deserialize throws.
                if (resultadoXml != null)
                {
                    xmlParser = new XmlSerializer(typeof(GetLicenseDataResponse));
                    TextReader tr = new StringReader(strResult);
                    resultado = (GetLicenseDataResponse)xmlParser.Deserialize(tr);
                    tr.Close();
                }
            }
            catch (Exception x)
            {
                zaltevanTracer.Error("zaltevanCommMisc::InvokeGetEvoLicenses: " + x.Message);
                throw;
            }

            return resultado;
        }

        /// <summary>
        /// Same shape as InvokeGetEvoMasterKey: it sends the request's Password inside a
        /// Credentials element, deserialises the whole reply into ResetMasterKeyResponse, and
        /// rethrows any exception after tracing it.
        /// </summary>
        public ResetMasterKeyResponse InvokeResetEvoMasterKey(ResetMasterKeyRequest resetMasterKeyRequest)
        {
            var resultado = new ResetMasterKeyResponse();
            var xmlParser = new XmlSerializer(typeof(ResetMasterKeyResponse));
            try
            {
                var invokeId = GetNextInvokeId();
                // Wrapping the password in an XElement escapes characters such as < and & before
                // the text is embedded in the interpolated request string.
                var xReq = $"<Request invokeID=\"{invokeId}\"><ResetMasterKey>{new XElement("Credentials", resetMasterKeyRequest.Password).ToString(SaveOptions.DisableFormatting)}</ResetMasterKey></Request>";
                var strResult = SendRequestAndWait(invokeId, xReq, null);
                var resultadoXml = GetXElement(strResult);
                // If GetXElement returns null, the default ResetMasterKeyResponse created at the
                // top is returned unchanged.
                if (resultadoXml != null)
                {
                    xmlParser = new XmlSerializer(typeof(ResetMasterKeyResponse));
                    TextReader tr = new StringReader(strResult);
                    resultado = (ResetMasterKeyResponse)xmlParser.Deserialize(tr);
                    tr.Close();
                }
            }
            catch (Exception x)
            {
                zaltevanTracer.Error("zaltevanCommMisc::InvokeResetEvoMasterKey: " + x.Message);
                throw;
            }

            return resultado;
        }
    }
}
