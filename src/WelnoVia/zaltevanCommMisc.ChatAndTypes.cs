/*
 * Builds XML request strings for chat start, chat close and agent spy start, and reads the
 * matching response elements. Each response reader first checks the root element name, then treats
 * the request as successful only when the first Resultado descendant equals 1; otherwise it
 * collects the cause code and text and passes a formatted message to Error. Missing elements fall
 * back to placeholder values rather than null, so callers always receive text. The file also
 * declares the event-argument types and delegates for route and pre-response notifications, value
 * structs for campaign, dialer, queue, histogram, value-group and ticket data that copy themselves
 * field by field through ICopiable, and the server-entity and PBX-type enums.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace WelnoVia
{
    public partial class zaltevanCommMisc : zaltevanComm, IicrCommMiscChat, IicrCommMiscBase
    {

        #region  Métodos CONSULTAS XML

        #region DESCONECTARDESERVICIOADM

        /// <summary>
        /// Returns true only when the root is named DesconectarDeServicioAdmResponse and its first
        /// Resultado descendant parses to 1. A root with any other name returns false without
        /// calling Error, and both outs stay empty. Unlike the BeginChat and CloseChat readers, the
        /// cause code is returned as text, not as a long.
        /// </summary>
        private bool XmlDesconectarDeServicioAdmResponse(long nInvokeId, XElement xml, out string sCodigoCausa, out string sCausa)
        {
            // Both outs are set before any check because C# requires an out parameter to be
            // assigned on every path, including the early true return.
            sCodigoCausa = string.Empty;
            sCausa = string.Empty;
            if (xml.Name == "DesconectarDeServicioAdmResponse")
            {
                // Descendants searches the whole subtree in document order, so a nested Resultado
                // is found too, and only the first match counts. If Resultado is absent, the
                // fallback element's text "-1" parses to -1, which is not 1, so the result is
                // failure. Non-numeric or empty text makes Convert.ToInt64 throw FormatException,
                // and that exception leaves this method.
                Boolean result = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value) == 1;
                if (result)
                    return true;
                else
                {
                    // An absent CodigoCausa or Causa yields the text "-1", not an empty string.
                    // For example, a response holding only Resultado 0 gives sCodigoCausa "-1" and
                    // sCausa "-1".
                    sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;
                    // The invoke id in the message lets a logged failure be matched to the request
                    // that produced it.
                    Error(string.Format("DesconectarDeServicioAdm[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
                }
            }
            // This line is reached both when the root name does not match and when Resultado is
            // not 1.
            return false;
        }

        #endregion
        #region BEGINCHAT

        /// <summary>
        /// Example: (5, "abc", 42, url) produces a Request element with invokeID="5" wrapping
        /// BeginChat with IdRequest abc, IdAgente 42 and the URL. The numeric values appear as
        /// plain integers.
        /// </summary>
        private String XmlBeginChatRequest(long nInvokeId, string idRequest, long idAgente, string sURL)
        {
            // The URL passes through StringExtensionMethods.XmlEncode before it is placed inside
            // the URL element. The other arguments are inserted with their default string form.
            return string.Format("<Request invokeID=\"{0}\"><BeginChat><IdRequest>{1}</IdRequest><IdAgente>{2}</IdAgente><URL>{3}</URL></BeginChat></Request>", nInvokeId, idRequest, idAgente, StringExtensionMethods.XmlEncode(sURL));
        }

        /// <summary>
        /// Follows the same pattern as the DesconectarDeServicioAdm reader, but the root must be
        /// BeginChatResponse and the cause code is parsed to a long.
        /// </summary>
        private bool XmlBeginChatResponse(long nInvokeId, XElement xml, out long nCodigoCausa, out string sCausa )
        {
            // On success, or when the root name does not match, the caller sees cause code 0 and
            // an empty cause text.
            nCodigoCausa = 0;
            sCausa = string.Empty;
            if (xml.Name=="BeginChatResponse")
            {
                Boolean bResult = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value) == 1;
                if (bResult)
                    return true;
                else
                {
                    // An absent CodigoCausa becomes -1. Present but non-numeric text throws
                    // FormatException from Convert.ToInt64, and Error is then never called.
                    nCodigoCausa = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value);
                    sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;
                    Error(string.Format("BeginChat[{0}] Error. [nCodigoCausa:{1} , sCausa:{2}]", nInvokeId, nCodigoCausa, sCausa));
                }
            }
            return false;
        }
        #endregion
        #region CLOSECHAT
        /// <summary>
        /// Example: (8, "abc", 3, "timeout") produces a Request element with invokeID="8" wrapping
        /// CloseChat with IdRequest abc, CodigoCausa 3 and Causa timeout.
        /// </summary>
        private String XmlCloseChatRequest(long nInvokeId, string idRequest, long nCodigoCausa, string sCausa)
        {
            return string.Format("<Request invokeID=\"{0}\"><CloseChat><IdRequest>{1}</IdRequest><CodigoCausa>{2}</CodigoCausa><Causa>{3}</Causa></CloseChat></Request>", nInvokeId, idRequest, nCodigoCausa, sCausa);
        }

        /// <summary>
        /// Same logic as XmlBeginChatResponse, keyed on the root name CloseChatResponse, with the
        /// same -1 fallbacks and the same FormatException on non-numeric codes.
        /// </summary>
        private bool XmlCloseChatResponse(long nInvokeId, XElement xml, out long nCodigoCausa, out string sCausa)
        {
            nCodigoCausa = 0;
            sCausa = string.Empty;
            // Comparing with a string converts it to an XName with no namespace. A root element
            // that lives in an XML namespace therefore does not match, and the method returns
            // false.
            if (xml.Name == "CloseChatResponse")
            {
                Boolean bResult = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value) == 1;
                if (bResult)
                    return true;
                else
                {
                    nCodigoCausa = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value);
                    sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;
                    Error(string.Format("CloseChat[{0}] Error. [nCodigoCausa:{1} , sCausa:{2}]", nInvokeId, nCodigoCausa, sCausa));
                }
            }
            return false;
        }
        #endregion
        #region SpyServerStartInAgent
        /// <summary>
        /// Example: (2, 10, 20, 30) produces a Request element with invokeID="2" wrapping IdAgent
        /// 10, IdLoggedUser 20 and IdSession 30.
        /// </summary>
        private String XmlSpyServerStartInAgentRequest(long nInvokeId, long idAgent, long idLoggedUser, long idSession)
        {
            return string.Format("<Request invokeID=\"{0}\"><SpyServerStartInAgent><IdAgent>{1}</IdAgent><IdLoggedUser>{2}</IdLoggedUser><IdSession>{3}</IdSession></SpyServerStartInAgent></Request>", nInvokeId, idAgent, idLoggedUser, idSession);
        }

        /// <summary>
        /// Writes its results into the caller's collection instead of using outs, so values from
        /// earlier calls under other keys stay in place. A null mValues throws
        /// NullReferenceException at the first write, which only happens when the root name
        /// matches.
        /// </summary>
        private bool XmlSpyServerStartInAgentResponse(long nInvokeId, XElement xml, ref NameValueCollection mValues)
        {
            // Starts as false, so a mismatched root returns false and leaves mValues unchanged.
            bool bResult = false;
            if (xml.Name == "SpyServerStartInAgentResponse")
            {
                // The parsed integer is kept before the comparison, but only the equality with 1
                // decides the outcome.
                Int64 iResult = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);
                bResult = (iResult == 1);
                if (bResult)
                {
                    // On success an absent IpAgent is stored as an empty string, unlike the "-1"
                    // fallback the cause fields use.
                    mValues["IpAgent"] = (xml.Descendants().FirstOrDefault(c => c.Name == "IpAgent") ?? new XElement("IpAgent", "")).Value;
                }
                else
                {
                    // The NameValueCollection indexer setter replaces any value already stored
                    // under the key. A ReasonCode from an earlier failure is overwritten rather
                    // than appended to.
                    mValues["ReasonCode"] = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    mValues["Reason"] = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;
                    // The message reads the values back from the collection, so it shows exactly
                    // what the caller will see.
                    Error(string.Format("SpyServerStartInAgent[{0}] Error. [nCodigoCausa:{1} , sCausa:{2}]", nInvokeId, mValues["ReasonCode"], mValues["Reason"]));
                }
            }
            return bResult;
        }

        #endregion
        #endregion

        /// <summary>
        /// Event data for a selected route: an extension, a transaction id and an auto-answer flag.
        /// The fields are public and mutable, so any handler can change them for later handlers. If
        /// the caller omits bAutoAnswer, it is false.
        /// </summary>
        public class RouteSelectedEventArgs : EventArgs
        {
            public String sExtension;
            public Int64 idTransaccion;
            public Boolean bAutoAnswer;
            public RouteSelectedEventArgs(String sExtension, Int64 idTransaccion, Boolean bAutoAnswer = false)
            {
                this.idTransaccion = idTransaccion;
                this.sExtension = sExtension;
                this.bAutoAnswer = bAutoAnswer;
            }
        }
        /// <summary>
        /// Handler signature for events that carry RouteSelectedEventArgs.
        /// </summary>
        public delegate void RouteSelectedHandler(object sender, RouteSelectedEventArgs e);


        /// <summary>
        /// Event data for a finished route: the transaction id plus the cause code and cause text,
        /// both as strings.
        /// </summary>
        public class RouteEndedEventArgs : EventArgs
        {
            public Int64 idTransaccion;
            public String sCodigoCausa;
            public String sCausa;
            public RouteEndedEventArgs(Int64 idTransaccion, String sCodigoCausa, String sCausa)
            {
                this.idTransaccion = idTransaccion;
                this.sCodigoCausa = sCodigoCausa;
                this.sCausa = sCausa;
            }
        }
        /// <summary>
        /// Handler signature for events that carry RouteEndedEventArgs.
        /// </summary>
        public delegate void RouteEndedHandler(object sender, RouteEndedEventArgs e);

        /// <summary>
        /// Carries a transaction id and a payload typed as object. Handlers must cast the payload
        /// themselves, because nothing here restricts its type.
        /// </summary>
        public class QueuePreResponseEventArgs : EventArgs
        {
            public Int64 idTransaccion;
            public object oPreResponseDataObj;
            public QueuePreResponseEventArgs(Int64 idTransaccion, object oPreResponseDataObj)
            {
                this.idTransaccion = idTransaccion;
                this.oPreResponseDataObj = oPreResponseDataObj;
            }
        }
        /// <summary>
        /// Handler signature for events that carry QueuePreResponseEventArgs.
        /// </summary>
        public delegate void QueuePreResponseHandler(object sender, QueuePreResponseEventArgs e);

        /// <summary>
        /// Same shape as QueuePreResponseEventArgs. A separate type lets a handler tell router
        /// open-transaction pre-responses apart from queue ones by signature.
        /// </summary>
        public class RouterOpenTransactionPreResponseEventArgs : EventArgs
        {
            public Int64 idTransaccion;
            public object oPreResponseDataObj;
            public RouterOpenTransactionPreResponseEventArgs(Int64 idTransaccion, object oPreResponseDataObj)
            {
                this.idTransaccion = idTransaccion;
                this.oPreResponseDataObj = oPreResponseDataObj;
            }
        }
        /// <summary>
        /// Handler signature for events that carry RouterOpenTransactionPreResponseEventArgs.
        /// </summary>
        public delegate void RouterOpenTransactionPreResponseHandler(object sender, RouterOpenTransactionPreResponseEventArgs e);

        #region GetCampaignStats

        /// <summary>
        /// Every field is a value type, so plain assignment already gives an independent copy.
        /// CopyTo offers the same result through the ICopiable interface.
        /// </summary>
        public struct GetCampaignStatsData : ICopiable<GetCampaignStatsData>
        {
            public Int64 QueuedInteractions;
            public Int64 QueuedInteractiveInteractions;
            public Int64 NonQueuedInteractions;
            public Int64 DeliveringInteractions;
            public Int64 MaxPriorityInteractions;
            public Int64 MWT;
            public Int64 EWT;
            public Int64 SLToday;
            public Int64 SLHour;
            public Int64 SLNow;
            public Int64 SLACampaign;
            public Int64 ServiceObjective;
            public Boolean InsertWhenClosed;
            public Int64 QueueSize;
            public Int64 QueueTimeout;
            public Int64 ActiveAgents;
            public Int64 ConnectedAgents;
            public Int64 RestrictedInteractions;
            public Int64 RestrictedInteractionsAgent;
            public Int64 RestrictedInteractionsSkill;
            #region ICopiable
            /// <summary>
            /// C# requires every field of an out struct to be assigned before the method returns. A
            /// field added to the struct without a matching line here therefore stops compilation
            /// instead of being silently left out of the copy.
            /// </summary>
            public void CopyTo(out GetCampaignStatsData copy)
            {
                copy.QueuedInteractions = this.QueuedInteractions;
                copy.QueuedInteractiveInteractions = this.QueuedInteractiveInteractions;
                copy.NonQueuedInteractions = this.NonQueuedInteractions;
                copy.DeliveringInteractions = this.DeliveringInteractions;
                copy.MaxPriorityInteractions = this.MaxPriorityInteractions;
                copy.MWT = this.MWT;
                copy.EWT = this.EWT;
                copy.SLToday = this.SLToday;
                copy.SLHour = this.SLHour;
                copy.SLNow = this.SLNow;
                copy.SLACampaign = this.SLACampaign;
                copy.ServiceObjective = this.ServiceObjective;
                copy.InsertWhenClosed = this.InsertWhenClosed;
                copy.QueueSize = this.QueueSize;
                copy.QueueTimeout = this.QueueTimeout;
                copy.ActiveAgents = this.ActiveAgents;
                copy.ConnectedAgents = this.ConnectedAgents;
                copy.RestrictedInteractions = this.RestrictedInteractions;
                copy.RestrictedInteractionsAgent = this.RestrictedInteractionsAgent;
                copy.RestrictedInteractionsSkill = this.RestrictedInteractionsSkill;
            }
            #endregion

        }
        #endregion
        #region GetCampaignDialerStats

        /// <summary>
        /// The long and Int64 fields are the same type. The mix of integer, double and Boolean
        /// fields is still all value types, so the copy below is complete and has no shared
        /// references.
        /// </summary>
        public struct GetCampaignDialerStatsData : ICopiable<GetCampaignDialerStatsData>
        {
            public Int64 AnswerTime;
            public Int64 TransactionTime;
            public Int64 QueueTime;
            public Int64 PositiveProbability;
            public Boolean LearningMode;
            public Int64 CurrentDialingCalls;
            public Int64 CurrentQueuedCalls;
            public Int64 CurrentAnsweredCalls;
            public Int64 ActiveAgents;
            public Int64 AvailableAgents;
            public Int64 ConnectedAgents;
            public Double NuisanceCallsRatio;
            public Double NuisanceCallsRatioToday;
            public Double NuisanceCallsRatioHour;
            public Double NuisanceCallsRatioNow;
            public long DialerMode;
            public long SimultaneousCallsRatio;
            public long MaxSimultaneousCalls;
            public long Throttle;
            public long NoAnswerTimeout;
            public long DialerEngine;
            public long DialerMWT;
            public long MaxDialerNuisanceRate;
            public long MaxNumDevices;
            public long AgentsWaitTime;
            public double AbandonRate;
            public long DialerModeAbandoned;

            #region ICopiable
            /// <summary>
            /// The out struct must be fully assigned here too, so this method and the field list
            /// must change together.
            /// </summary>
            public void CopyTo(out GetCampaignDialerStatsData copy)
            {
                copy.AnswerTime = this.AnswerTime;
                copy.TransactionTime = this.TransactionTime;
                copy.QueueTime = this.QueueTime;
                copy.PositiveProbability = this.PositiveProbability;
                copy.LearningMode = this.LearningMode;
                copy.CurrentDialingCalls = this.CurrentDialingCalls;
                copy.CurrentQueuedCalls = this.CurrentQueuedCalls;
                copy.CurrentAnsweredCalls = this.CurrentAnsweredCalls;
                copy.ActiveAgents = this.ActiveAgents;
                copy.AvailableAgents = this.AvailableAgents;
                copy.ConnectedAgents = this.ConnectedAgents;
                copy.NuisanceCallsRatio = this.NuisanceCallsRatio;
                copy.NuisanceCallsRatioToday = this.NuisanceCallsRatioToday;
                copy.NuisanceCallsRatioHour = this.NuisanceCallsRatioHour;
                copy.NuisanceCallsRatioNow = this.NuisanceCallsRatioNow;
                copy.DialerMode = this.DialerMode;
                copy.SimultaneousCallsRatio = this.SimultaneousCallsRatio;
                copy.MaxSimultaneousCalls = this.MaxSimultaneousCalls;
                copy.Throttle = this.Throttle;
                copy.NoAnswerTimeout = this.NoAnswerTimeout;
                copy.DialerEngine = this.DialerEngine;
                copy.DialerMWT = this.DialerMWT;
                copy.MaxDialerNuisanceRate = this.MaxDialerNuisanceRate;
                copy.MaxNumDevices = this.MaxNumDevices;
                copy.AgentsWaitTime = this.AgentsWaitTime;
                copy.AbandonRate = this.AbandonRate;
                copy.DialerModeAbandoned = this.DialerModeAbandoned;
            }
            #endregion
        }
        #endregion
        #region GetQueuePosition

        /// <summary>
        /// Holds a queue position together with an EWT value, both copied as plain integers.
        /// </summary>
        public struct GetQueuePositionData : ICopiable<GetQueuePositionData>
        {
            public Int64 QueuePosition;
            public Int64 EWT;

            #region ICopiable
            public void CopyTo(out GetQueuePositionData copy)
            {
                copy.QueuePosition = this.QueuePosition;
                copy.EWT = this.EWT;
            }
            #endregion
        }
        #endregion
        #region GetDialerHisto

        /// <summary>
        /// A class rather than a struct. The campaign id can only be set in the constructor, while
        /// the five flags stay writable afterwards.
        /// </summary>
        public class CampaignDialerHistoFlags 
        {
            public Int64 CampaignId { get; private set; }
            public bool GetDialedCalls { get; set; }
            public bool GetNuisanceCalls { get; set; }
            public bool GetAgentWaitTime { get; set; }
            public bool GetQueueTime { get; set; }
            public bool GetRetentionTime { get; set; }
            /// <summary>
            /// defValue seeds all five flags. For example, new CampaignDialerHistoFlags(9, true)
            /// starts with every Get flag true, and omitting the second argument leaves them all
            /// false.
            /// </summary>
            public CampaignDialerHistoFlags(Int64 campaignId, bool defValue = false) 
            {
                CampaignId = campaignId;
                GetDialedCalls = defValue;
                GetNuisanceCalls = defValue;
                GetAgentWaitTime = defValue;
                GetQueueTime = defValue;
                GetRetentionTime = defValue;
            }
        }

        /// <summary>
        /// Unlike the other structs here, this one holds a list reference. Plain struct assignment
        /// would share that list between the copies, which is why CopyTo builds a new one.
        /// </summary>
        public struct GetHistoData : ICopiable<GetHistoData>
        {
            public Int32 TimeSlotMinutes;
            public Int32 NumTimeSlots;
            public Int32 MaxTimeSlots;
            /// <summary>
            /// NumTimeSlots and MaxTimeSlots are separate integers. Nothing here checks them
            /// against the list's Count.
            /// </summary>
            public List<Int32> listTimeSlot;
            #region ICopiable
            public void CopyTo(out GetHistoData copy)
            {
                copy.TimeSlotMinutes = this.TimeSlotMinutes;
                copy.NumTimeSlots = this.NumTimeSlots;
                copy.MaxTimeSlots = this.MaxTimeSlots;
                // The new list copies the integers, so later changes to either list do not affect
                // the other. A null list stays null instead of becoming empty.
                copy.listTimeSlot = this.listTimeSlot == null ? null : new List<int>(this.listTimeSlot);
            }
            #endregion
        }

        /// <summary>
        /// Holds twelve independent histogram series, each a GetHistoData with its own slot size,
        /// counts and list.
        /// </summary>
        public struct GetDialerHistoData : ICopiable<GetDialerHistoData>
        {
            public GetHistoData xSerieLlamadasRealizadas;
            public GetHistoData xSerieLlamadasContestadas;
            public GetHistoData xSerieAbandonedCalls;
            public GetHistoData xSerieAbandonedCallsMedArit;
            public GetHistoData xSerieLlamadasMolestas;
            public GetHistoData xSerieLlamadasMolestasMArit;
            public GetHistoData xSerieLlamadasMolestasMExp;
            public GetHistoData xSerieNuisanceCallsByRetention;
            public GetHistoData xSerieNuisanceCallsByRetentionMedArit;
            public GetHistoData xSerieEsperaAgente;
            public GetHistoData xSerieTiempoEnCola;
            public GetHistoData xSerieTiempoRetencion;

            #region ICopiable
            /// <summary>
            /// Each series copies itself through its own CopyTo, so every list is duplicated.
            /// Passing out copy.field counts as assigning that field, which satisfies the
            /// full-assignment rule for the outer struct.
            /// </summary>
            public void CopyTo(out GetDialerHistoData copy)
            {
                this.xSerieLlamadasRealizadas.CopyTo(out copy.xSerieLlamadasRealizadas);
                this.xSerieLlamadasContestadas.CopyTo(out copy.xSerieLlamadasContestadas);
                this.xSerieAbandonedCalls.CopyTo(out copy.xSerieAbandonedCalls);
                this.xSerieAbandonedCallsMedArit.CopyTo(out copy.xSerieAbandonedCallsMedArit);
                this.xSerieLlamadasMolestas.CopyTo(out copy.xSerieLlamadasMolestas);
                this.xSerieLlamadasMolestasMArit.CopyTo(out copy.xSerieLlamadasMolestasMArit);
                this.xSerieLlamadasMolestasMExp.CopyTo(out copy.xSerieLlamadasMolestasMExp);
                this.xSerieNuisanceCallsByRetention.CopyTo(out copy.xSerieNuisanceCallsByRetention);
                this.xSerieNuisanceCallsByRetentionMedArit.CopyTo(out copy.xSerieNuisanceCallsByRetentionMedArit);
                this.xSerieEsperaAgente.CopyTo(out copy.xSerieEsperaAgente);
                this.xSerieTiempoEnCola.CopyTo(out copy.xSerieTiempoEnCola);
                this.xSerieTiempoRetencion.CopyTo(out copy.xSerieTiempoRetencion);
            }
            #endregion
        }
        #endregion
        #region GetManagedInteractions

        /// <summary>
        /// Six counters: queued, abandoned and answered interactions, each as a Today and an Hour
        /// value. All are integers, so the copy below has no shared state.
        /// </summary>
        public struct GetManagedInteractionsData : ICopiable<GetManagedInteractionsData>
        {
            public Int64 QueueInteractionsToday;
            public Int64 QueueInteractionsHour;
            public Int64 AbandonedInteractionsToday;
            public Int64 AbandonedInteractionsHour;
            public Int64 AnsweredInteractionsToday;
            public Int64 AnsweredInteractionsHour;
            #region ICopiable
            public void CopyTo(out GetManagedInteractionsData copy)
            {

                copy.QueueInteractionsToday = this.QueueInteractionsToday;
                copy.QueueInteractionsHour = this.QueueInteractionsHour;
                copy.AbandonedInteractionsToday = this.AbandonedInteractionsToday;
                copy.AbandonedInteractionsHour = this.AbandonedInteractionsHour;
                copy.AnsweredInteractionsToday = this.AnsweredInteractionsToday;
                copy.AnsweredInteractionsHour = this.AnsweredInteractionsHour;
            }
            #endregion
        }
        #endregion
        #region ObtenerGrupoValores

        /// <summary>
        /// NumValores is stored separately from the dictionary and is copied as-is, not recomputed
        /// from the entry count.
        /// </summary>
        public struct ObtenerGrupoValoresData : ICopiable<ObtenerGrupoValoresData>
        {
            public Int32 NumValores;
            public Dictionary<String, String> dicValorClave;
            #region ICopiable
            public void CopyTo(out ObtenerGrupoValoresData copy)
            {

                copy.NumValores = this.NumValores;
                // The Dictionary copy constructor without a comparer uses the default string
                // equality comparer, whatever comparer the source dictionary had. A null
                // dictionary stays null.
                copy.dicValorClave = this.dicValorClave == null ? null : new Dictionary<string, string>(this.dicValorClave);
            }
            #endregion

        }
        #endregion
        #region ObtenerTicketList

        /// <summary>
        /// NumTickets is copied as given, independent of the list length.
        /// </summary>
        public struct GetTicketListData : ICopiable<GetTicketListData>
        {
            public Int32 NumTickets;
            public List<Int64> listTickets;
            #region ICopiable
            public void CopyTo(out GetTicketListData copy)
            {
                copy.NumTickets = this.NumTickets;
                // A new list of the same longs, so the copy's list can change without touching the
                // original. A null list stays null.
                copy.listTickets = this.listTickets == null ? null : new List<long>(this.listTickets);
            }
            #endregion
        }

        #endregion
        #region PbxConfigurationStructureAndEnum

        /// <summary>
        /// default(PbxConfigData) has PbxType 0, which is Ctc, not Unknown (-1). Code that needs
        /// Unknown must set it explicitly.
        /// </summary>
        public struct PbxConfigData : ICopiable<PbxConfigData>
        {
            public PbxType PbxType;
            #region ICopiable
            public void CopyTo(out PbxConfigData copy)
            {
                copy.PbxType = this.PbxType;
            }
            #endregion
        }

        /// <summary>
        /// No member has the value 0, so default(EvoServerEntity) is a value that matches no named
        /// entity.
        /// </summary>
        public enum EvoServerEntity
        {
            Campaign = 1,
            Service = 2,
            Schedule = 3,
            User = 4
        }
        /// <summary>
        /// Every member has an explicit integer value, with Unknown at -1. Converting an integer to
        /// PbxType depends on these exact numbers, so changing or reordering one changes what that
        /// integer maps to.
        /// </summary>
        public enum PbxType
        {
            Unknown = -1,
            Ctc = 0,
            CtcCsta = 1,
            CtcCstaNora = 2,
            CtcMeridian1 = 3,
            CtcDefinity = 4,
            CtcEricMd110 = 5,
            CtcEricBp250 = 6,
            CtcCoralLink = 7,
            CtcAlca4400 = 8,
            CtcHicom300E = 9,
            CtcDharma = 10,
            Tsapi = 11,
            TsapiNora = 12,
            TsapiMeridian1 = 13,
            TsapiDefinity = 14,
            TsapiEricMd110 = 15,
            TsapiEricBp250 = 16,
            TsapiCoralLink = 17,
            TsapiAlca4400 = 18,
            TsapiHicom300E = 19,
            TsapiDharma = 20,
            CallPath = 21,
            CallPathNora = 22,
            CallPathMeridian1 = 23,
            CallPathDefinity = 24,
            CallPathEricMd110 = 25,
            CallPathEricBp250 = 26,
            CallPathCoralLink = 27,
            CallPathAlca4400 = 28,
            CallPathHicom300E = 29,
            CallPathDharma = 30,
            Tapi = 31,
            TapiNora = 32,
            TapiMeridian1 = 33,
            TapiDefinity = 34,
            TapiEricMd110 = 35,
            TapiEricBp250 = 36,
            TapiCoralLink = 37,
            TapiAlca4400 = 38,
            TapiHicom300E = 39,
            TapiDharma = 40,
            CtcKxTda = 41,
            TsapiKxTda = 42,
            CallPathKxTda = 43,
            TapiKxTda = 44,
            CtcAlcaOmniEnt = 45,
            CtcAlcaOmniOff = 46,
            TsapiAlcaOmniEnt = 47,
            TsapiAlcaOmniOff = 48,
            CallPathAlcaOmniEnt = 49,
            CallPathAlcaOmniOff = 50,
            TapiAlcaOmniEnt = 51,
            TapiAlcaOmniOff = 52,
            Ctc3ComNbx = 53,
            CtcIpOffice = 54,
            Tsapi3ComNbx = 55,
            TsapiIpOffice = 56,
            CallPath3ComNbx = 57,
            CallPathIpOffice = 58,
            Tapi3ComNbx = 59,
            TapiIpOffice = 60,
            CtcAsterisk = 61,
            TsapiAsterisk =62,
            CallPathAsterisk = 63,
            TapiAsterisk = 64,
            Tsapi52Aes = 65,
            DirectConn = 66, // modulo que debe acceder directamente a la Pbx
            DirectConnAsterisk = 67,
            TapiCiscoCm =68,
        }
        #endregion


    }
}
