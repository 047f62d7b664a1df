/*
 * Builds XML request strings and parses XML replies for campaign dialer statistics, queue position
 * and time-slot history series. Each request builder puts an invoke id and one campaign or
 * transaction value inside a Request envelope. Each response parser checks the root element name
 * and reads Resultado. When Resultado is 1, it fills an out value from descendant elements and
 * returns true; any other value reads CodigoCausa and Causa, usually logs them through Error, and
 * returns false. Missing elements fall back to a throwaway XElement holding -1. The invoke id only
 * tags outgoing requests and log text and is never compared with the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Xml.Linq;
using Evolution;

namespace WelnoVia
{
    public partial class zaltevanCommMisc : zaltevanComm, IicrCommMiscChat, IicrCommMiscBase
    {

        #region Respuestas
        #region Respuestas DIALERS

        /// <summary>
        /// Every out parameter is assigned up front, so each return path leaves them set: empty
        /// cause strings and a default (zero/false) stats value unless the success branch
        /// overwrites them.
        /// </summary>
        private bool XmlGetCampaignDialerStatsResponse(long nInvokeId, XElement xml, out GetCampaignDialerStatsData xData, out string sCodigoCausa, out string sCausa)
        {
            sCodigoCausa = string.Empty;
            sCausa = string.Empty;
            xData = default(GetCampaignDialerStatsData);

            // A reply with any other root name skips all parsing and falls through to return false
            // without logging, leaving the defaults in place.
            if (xml.Name == "GetCampaignDialerStatsResponse")
            {
                // A missing Resultado yields -1, which lands in the failure branch. Text that is
                // not an integer makes Convert.ToInt64 throw FormatException, which is not caught
                // here.
                long nResultado = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);
                if (nResultado == 1)
                {
                    // Each lookup scans all descendants and takes the first element in document
                    // order whose name matches with no namespace, so a nested or namespaced
                    // element of the same local name can change the result. Absent fields read as
                    // -1.
                    xData.AnswerTime = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "AnswerTime") ?? new XElement("AnswerTime", -1)).Value);
                    xData.TransactionTime = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "TransactionTime") ?? new XElement("TransactionTime", -1)).Value);
                    xData.QueueTime = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "QueueTime") ?? new XElement("QueueTime", -1)).Value);
                    xData.PositiveProbability = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "PositiveProbability") ?? new XElement("PositiveProbability", -1)).Value);
                    // True only when the text is exactly "1". A missing element gives "-1" and so
                    // false, and text such as "true" is also false.
                    xData.LearningMode = (xml.Descendants().FirstOrDefault(c => c.Name == "LearningMode") ?? new XElement("LearningMode", -1)).Value == "1";
                    xData.CurrentDialingCalls = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "CurrentDialingCalls") ?? new XElement("CurrentDialingCalls", -1)).Value);
                    xData.CurrentQueuedCalls = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "CurrentQueuedCalls") ?? new XElement("CurrentQueuedCalls", -1)).Value);
                    xData.CurrentAnsweredCalls = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "CurrentAnsweredCalls") ?? new XElement("CurrentAnsweredCalls", -1)).Value);
                    xData.ActiveAgents = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "ActiveAgents") ?? new XElement("ActiveAgents", -1)).Value);
                    xData.AvailableAgents = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "AvailableAgents") ?? new XElement("AvailableAgents", -1)).Value);
                    xData.ConnectedAgents = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "ConnectedAgents") ?? new XElement("ConnectedAgents", -1)).Value);
                    // The four nuisance ratios are divided by 100, so "250" becomes 2.5 and a
                    // missing element becomes -0.01. The float divisor is widened to double before
                    // the division.
                    xData.NuisanceCallsRatio = Convert.ToDouble((xml.Descendants().FirstOrDefault(c => c.Name == "NuisanceCallsRatio") ?? new XElement("NuisanceCallsRatio", -1)).Value) / 100f;
                    xData.NuisanceCallsRatioToday = Convert.ToDouble((xml.Descendants().FirstOrDefault(c => c.Name == "NuisanceCallsRatioToday") ?? new XElement("NuisanceCallsRatioToday", -1)).Value) / 100f;
                    xData.NuisanceCallsRatioHour = Convert.ToDouble((xml.Descendants().FirstOrDefault(c => c.Name == "NuisanceCallsRatioHour") ?? new XElement("NuisanceCallsRatioHour", -1)).Value) / 100f;
                    xData.NuisanceCallsRatioNow = Convert.ToDouble((xml.Descendants().FirstOrDefault(c => c.Name == "NuisanceCallsRatioNow") ?? new XElement("NuisanceCallsRatioNow", -1)).Value) / 100f;
                    xData.DialerMode = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "DialerMode") ?? new XElement("DialerMode", -1)).Value);
                    xData.SimultaneousCallsRatio = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "SimultaneousCallsRatio") ?? new XElement("SimultaneousCallsRatio", -1)).Value);
                    xData.MaxSimultaneousCalls = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "MaxSimultaneousCalls") ?? new XElement("MaxSimultaneousCalls", -1)).Value);
                    xData.Throttle = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Throttle") ?? new XElement("Throttle", -1)).Value);
                    xData.NoAnswerTimeout = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "NoAnswerTimeout") ?? new XElement("NoAnswerTimeout", -1)).Value);
                    xData.DialerEngine = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "DialerEngine") ?? new XElement("DialerEngine", -1)).Value);
                    xData.DialerMWT = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "DialerMWT") ?? new XElement("DialerMWT", -1)).Value);
                    xData.MaxDialerNuisanceRate = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "MaxDialerNuisanceRate") ?? new XElement("MaxDialerNuisanceRate", -1)).Value);
                    xData.MaxNumDevices = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "MaxNumDevices") ?? new XElement("MaxNumDevices", -1)).Value);
                    xData.AgentsWaitTime = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "AgentsWaitTime") ?? new XElement("AgentsWaitTime", -1)).Value);
                    // AbandonRate uses the same scaling by 100 as the nuisance ratios above.
                    xData.AbandonRate = Convert.ToDouble((xml.Descendants().FirstOrDefault(c => c.Name == "AbandonRate") ?? new XElement("AbandonRate", -1)).Value) / 100f;
                    xData.DialerModeAbandoned = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "DialerModeAbandoned") ?? new XElement("DialerModeAbandoned", -1)).Value);
                    return true;
                }
                else
                {
                    // On failure, a missing CodigoCausa or Causa comes back as the text "-1", not
                    // as an empty string.
                    sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;
                    // Cause code "163" is only kept from the log. The method still returns false
                    // with both cause strings filled in for the caller.
                    if (sCodigoCausa != "163")
                    {
                        Error(string.Format("GetCampaignDialerStats[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
                    }
                }
            }
            // Reached either for a wrong root name or for a Resultado other than 1.
            return false;
        }

        #region GetQueuePosition
        /// <summary>
        /// Both values are longs, so the formatted text holds only digits and a minus sign and
        /// needs no XML escaping.
        /// </summary>
        private string XmlGetQueuePositionRequest(long nInvokeId, long idTransaccion)
        {
            string xmlSend = string.Format("<Request invokeID=\"{0}\"><GetQueuePosition><idTransaccion>{1}</idTransaccion></GetQueuePosition></Request>",
                nInvokeId, idTransaccion);
            return xmlSend;
        }

        /// <summary>
        /// Both fields are preset to -1, so a caller that gets false still sees -1 for position and
        /// EWT.
        /// </summary>
        private bool XmlGetQueuePositionResponse(long nInvokeId, XElement xml, out GetQueuePositionData xData, out string sCodigoCausa, out string sCausa)
        {
            sCodigoCausa = string.Empty;
            sCausa = string.Empty;
            xData.QueuePosition = -1;
            xData.EWT = -1;

            if (xml.Name == "GetQueuePositionResponse")
            {
                long nResultado = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);
                if (nResultado == 1)
                {
                    // On success a missing QueuePosition or EWT still reads as -1, the same as the
                    // failure preset, so -1 does not by itself mean the call failed.
                    xData.QueuePosition = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "QueuePosition") ?? new XElement("QueuePosition", -1)).Value);
                    xData.EWT = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "EWT") ?? new XElement("EWT", -1)).Value);
                    return true;
                }
                else
                {
                    sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;
                    // Unlike the dialer stats parser, every failure code is logged here, with no
                    // exception.
                    Error(string.Format("GetQueuePosition[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
                }
            }
            return false;
        }
        #endregion

        #region GetQueueInteractionsHisto
        private string XmlGetQueueInteractionsHistoRequest(long nInvokeId, long idCampanya)
        {
            string xmlSend = string.Format("<Request invokeID=\"{0}\"><GetQueueInteractionsHisto><idCampanya>{1}</idCampanya></GetQueueInteractionsHisto></Request>",
                nInvokeId, idCampanya);
            return xmlSend;
        }

        /// <summary>
        /// The defaults (1-minute slots, 0 slots, at most 60, empty list) are what the caller
        /// receives whenever the method returns false.
        /// </summary>
        private bool XmlGetQueueInteractionsHistoResponse(long nInvokeId, XElement xml, out GetHistoData xData)
        {
            xData.TimeSlotMinutes = 1;
            xData.NumTimeSlots = 0;
            xData.MaxTimeSlots = 60;
            xData.listTimeSlot = new List<int>();

            if (xml.Name == "GetQueueInteractionsHistoResponse")
            {
                long nResultado = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);
                if (nResultado == 1)
                {
                    // On success a missing header field becomes -1 and replaces the default, so a
                    // reply without TimeSlotMinutes gives -1, not 1.
                    xData.TimeSlotMinutes = Convert.ToInt32((xml.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes") ?? new XElement("TimeSlotMinutes", -1)).Value);
                    xData.NumTimeSlots = Convert.ToInt32((xml.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots") ?? new XElement("NumTimeSlots", -1)).Value);
                    xData.MaxTimeSlots = Convert.ToInt32((xml.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots") ?? new XElement("MaxTimeSlots", -1)).Value);

                    // An absent ListaTimeSlot reads as an empty list.
                    IEnumerable<XElement> xtim = (xml.Descendants().FirstOrDefault(c => c.Name == "ListaTimeSlot") ?? new XElement("ListaTimeSlot")).Descendants("T");
                    // Descendants("T") already selects only T elements at any depth, in document
                    // order. The list length comes from how many are found, and NumTimeSlots is
                    // never compared with it.
                    foreach (XElement xsrc in xtim)
                    {
                        if (xsrc.Name == "T")
                        {
                            // For example, <T>7</T><T>3</T> gives [7, 3]. An empty or non-numeric
                            // T makes Convert.ToInt32 throw, and any values already added stay in
                            // the list.
                            xData.listTimeSlot.Add(Convert.ToInt32(xsrc.Value));
                        }

                    }

                    return true;
                }
                else
                {
                    string sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    string sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;
                    // The cause values are local here and are only written to the log, because
                    // this method's signature has no out strings for them.
                    Error(string.Format("GetQueueInteractionsHisto[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
                }
            }
            return false;
        }
        #endregion

        #region GetCampaignSLHisto

        /// <summary>
        /// Same envelope as the queue history request. Only the inner element name differs, and
        /// that name decides which parser's root check will match the reply.
        /// </summary>
        private string XmlGetCampaignSLHistoRequest(long nInvokeId, long idCampanya)
        {
            string xmlSend = string.Format("<Request invokeID=\"{0}\"><GetCampaignSLHisto><idCampanya>{1}</idCampanya></GetCampaignSLHisto></Request>",
                nInvokeId, idCampanya);
            return xmlSend;
        }

        /// <summary>
        /// Mirrors the queue history parser step for step, with the same defaults and the same -1
        /// fallbacks, but accepts only a GetCampaignSLHistoResponse root.
        /// </summary>
        private bool XmlGetCampaignSLHistoResponse(long nInvokeId, XElement xml, out GetHistoData xData)
        {
            xData.TimeSlotMinutes = 1;
            xData.NumTimeSlots = 0;
            xData.MaxTimeSlots = 60;
            xData.listTimeSlot = new List<int>();

            if (xml.Name == "GetCampaignSLHistoResponse")
            {
                long nResultado = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);
                if (nResultado == 1)
                {
                    xData.TimeSlotMinutes = Convert.ToInt32((xml.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes") ?? new XElement("TimeSlotMinutes", -1)).Value);
                    xData.NumTimeSlots = Convert.ToInt32((xml.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots") ?? new XElement("NumTimeSlots", -1)).Value);
                    xData.MaxTimeSlots = Convert.ToInt32((xml.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots") ?? new XElement("MaxTimeSlots", -1)).Value);

                    // An absent ListaTimeSlot reads as an empty list, as in the queue history parser.
                    IEnumerable<XElement> xtim = (xml.Descendants().FirstOrDefault(c => c.Name == "ListaTimeSlot") ?? new XElement("ListaTimeSlot")).Descendants("T");
                    foreach (XElement xsrc in xtim)
                    {
                        if (xsrc.Name == "T")
                        {
                            // Values are appended in document order, so list index i is the i-th T
                            // found.
                            xData.listTimeSlot.Add(Convert.ToInt32(xsrc.Value));
                        }

                    }
                    
                    return true;
                }
                else
                {
                    string sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    string sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;
                    // Every failure is logged with the invoke id so the entry can be matched to
                    // its request.
                    Error(string.Format("GetCampaignSLHisto[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
                }
            }
            return false;
        }
        #endregion

        #region GetCampaignDialerHisto
        /// <summary>
        /// Builds the request from the flags alone; no reply parser for this request appears here.
        /// </summary>
        private string XmlGetCampaignDialerHistoRequest(long nInvokeId, CampaignDialerHistoFlags inParams)
        {
            string xmlSend = string.Empty;

            string sWho = string.Empty;
            // When no flag is set, sWho stays empty and the RequestedSeries element is left out
            // entirely, not sent empty.
            if (inParams.GetDialedCalls || inParams.GetNuisanceCalls || inParams.GetAgentWaitTime || inParams.GetQueueTime || inParams.GetRetentionTime)
            {
                // The series always follow this fixed order, whatever order the flags were set in.
                // For example, GetDialedCalls plus GetQueueTime gives
                // <RequestedSeries><DialedCallsSerie></DialedCallsSerie><QueueTimeSerie></QueueTimeSerie></RequestedSeries>.
                sWho = string.Format("<RequestedSeries>{0}{1}{2}{3}{4}</RequestedSeries>",
                    inParams.GetDialedCalls ? "<DialedCallsSerie></DialedCallsSerie>" : string.Empty,
                    inParams.GetNuisanceCalls ? "<NuisanceCallsSerie></NuisanceCallsSerie>" : string.Empty,
                    inParams.GetAgentWaitTime ? "<AgentWaitTimeSerie></AgentWaitTimeSerie>" : string.Empty,
                    inParams.GetQueueTime ? "<QueueTimeSerie></QueueTimeSerie>" : string.Empty,
                    inParams.GetRetentionTime ? "<RetentionTimeSerie></RetentionTimeSerie>" : string.Empty);
            }

            // CampaignId is written with its default string formatting, and the optional series
            // block goes after idCampanya inside the GetCampaignDialerHisto element.
            xmlSend = string.Format("<Request invokeID=\"{0}\"><GetCampaignDialerHisto><idCampanya>{1}</idCampanya>{2}</GetCampaignDialerHisto></Request>",
                nInvokeId, inParams.CampaignId, sWho);
            return xmlSend;


        }


        #endregion

        #endregion



        #endregion


    }
}
