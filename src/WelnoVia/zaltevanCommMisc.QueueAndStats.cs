/*
 * Builds XML request strings and parses XML responses for queue-routing and campaign-statistics
 * messages. Each builder wraps a message-named element inside a Request element that carries the
 * invoke id. Each parser first checks the root element name, then reads Resultado and treats only
 * the value 1 as success; any other value sends it down a failure path that reads CodigoCausa and
 * Causa and logs them through the inherited Error method. Every lookup of a missing element falls
 * back to a placeholder XElement whose text is "-1", so absent fields come back as -1 rather than
 * null.
 */
namespace WelnoVia
{
  using System;
  using System.Linq;
  using System.Xml.Linq;

  public partial class zaltevanCommMisc : zaltevanComm, IicrCommMiscChat, IicrCommMiscBase
  {
    #region Mensaje específico RouterCloseTransaction
    /// <summary>
    /// If the root name is not RouterCloseTransactionResponse, returns false without logging and
    /// leaves both cause outputs empty. For example, Resultado "0" with CodigoCausa "12" logs an
    /// error and returns false with sCodigoCausa "12".
    /// </summary>
    private bool XmlRouterCloseTransactionResponse(long nInvokeId, XElement xml, out string sCodigoCausa, out string sCausa)
    {
      sCodigoCausa = string.Empty;
      sCausa = string.Empty;

      if (xml.Name == "RouterCloseTransactionResponse")
      {
        // A missing Resultado becomes -1 and so counts as failure. Text that is not an integer,
        // including an empty element, makes Convert.ToInt64 throw a FormatException instead of
        // returning false.
        long nResultado = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);
        if (nResultado == 1)
        {
          return true;
        }
        // Cause values are kept as raw strings, so a missing element yields the string "-1" rather
        // than an empty one.
        sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
        sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;

        Error(string.Format("RouterCloseTransaction[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
      }
      return false;
    }
    #endregion

    #region Mensaje específico DeQueue
    /// <summary>
    /// Both ids are numeric and are formatted straight into the markup, so they need no XML
    /// escaping.
    /// </summary>
    private string XmlDeQueueRequest(long nInvokeId, long idTransaccion, long idFinal)
    {
      return String.Format("<Request invokeID=\"{0}\">" +
                            "<DeQueue>" +
                              "<IdTransaccion>{1}</IdTransaccion>" +
                              "<IdFinal>{2}</IdFinal>" +
                            "</DeQueue>" +
                           "</Request>", nInvokeId, idTransaccion, idFinal);
    }

    /// <summary>
    /// Both outputs are set to empty before the name check, so they are assigned on every return
    /// path, including a root-name mismatch.
    /// </summary>
    private bool XmlDeQueueResponse(long nInvokeId, XElement xml, out string sCodigoCausa, out string sCausa)
    {
      sCodigoCausa = string.Empty;
      sCausa = string.Empty;

      if (xml.Name == "DeQueueResponse")
      {
        long nResultado = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);
        if (nResultado == 1)
        {
          return true;
        }
        sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
        sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;

        Error(string.Format("DeQueue[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
      }
      return false;
    }
    #endregion

    #region Mensaje específico NotifyRouteFail
    /// <summary>
    /// The fail code is free text, so it is passed through XmlEncode before being placed in the
    /// markup; the numeric ids are inserted as they are.
    /// </summary>
    private string XmlNotifyRouteFailRequest(long nInvokeId, long idTransaccion, string sFailCode)
    {
      return String.Format("<Request invokeID=\"{0}\">" +
                              "<NotifyRouteFail>" +
                                "<IdTransaccion>{1}</IdTransaccion>" +
                                "<FailCode>{2}</FailCode>" +
                              "</NotifyRouteFail>" +
                            "</Request>", nInvokeId, idTransaccion, sFailCode.XmlEncode());
    }

    /// <summary>
    /// Has no out parameters, so on failure the cause values reach only the log and the caller sees
    /// just false.
    /// </summary>
    private bool XmlNotifyRouteFailResponse(long nInvokeId, XElement xml)
    {
      if (xml.Name == "NotifyRouteFailResponse")
      {
        long nResultado = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);
        if (nResultado == 1)
        {
          return true;
        }
        string sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
        string sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;

        Error(string.Format("NotifyRouteFail[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
      }
      return false;
    }
    #endregion

    #region Mensaje específico NotifyReadyToRoute
    /// <summary>
    /// Carries only the transaction id inside the NotifyReadyToRoute element.
    /// </summary>
    private string XmlNotifyReadyToRouteRequest(long nInvokeId, long idTransaccion)
    {
      return String.Format("<Request invokeID=\"{0}\">" +
                              "<NotifyReadyToRoute>" +
                                "<IdTransaccion>{1}</IdTransaccion>" +
                              "</NotifyReadyToRoute>" +
                            "</Request>", nInvokeId, idTransaccion);
    }
    #endregion

    #region Mensaje específico GetCampaignStats
    /// <summary>
    /// The child element name is spelled idCampanya with a lowercase first letter, and the
    /// receiving side must match that exactly.
    /// </summary>
    private string XmlGetCampaignStatsRequest(long nInvokeId, long idCampanya)
    {
      return string.Format("<Request invokeID=\"{0}\">" +
                             "<GetCampaignStats>" +
                               "<idCampanya>{1}</idCampanya>" +
                             "</GetCampaignStats>" +
                           "</Request>", nInvokeId, idCampanya);
    }

    /// <summary>
    /// xData is always a new instance, even on failure or a root-name mismatch, so callers never
    /// receive null. On success every statistic is parsed, and any missing one becomes -1.
    /// </summary>
    private bool XmlGetCampaignStatsResponse(long nInvokeId, XElement xml, out GetCampaignStatsData xData, out string sCodigoCausa, out string sCausa)
    {
      sCodigoCausa = string.Empty;
      sCausa = string.Empty;
      xData = new GetCampaignStatsData();

      if (xml.Name == "GetCampaignStatsResponse")
      {
        long nResultado = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);
        if (nResultado == 1)
        {
          #region Respuesta OK
          xData.QueuedInteractions = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "QueuedInteractions") ?? new XElement("QueuedInteractions", -1)).Value);
          xData.QueuedInteractiveInteractions = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "QueuedInteractiveInteractions") ?? new XElement("QueuedInteractiveInteractions", -1)).Value);
          xData.NonQueuedInteractions = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "NonQueuedInteractions") ?? new XElement("NonQueuedInteractions", -1)).Value);
          xData.DeliveringInteractions = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "DeliveringInteractions") ?? new XElement("DeliveringInteractions", -1)).Value);
          xData.MaxPriorityInteractions = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "MaxPriorityInteractions") ?? new XElement("MaxPriorityInteractions", -1)).Value);

          xData.MWT = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "MWT") ?? new XElement("MWT", -1)).Value);
          xData.EWT = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "EWT") ?? new XElement("EWT", -1)).Value);

          xData.SLToday = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "SLToday") ?? new XElement("SLToday", -1)).Value);
          xData.SLHour = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "SLHour") ?? new XElement("SLHour", -1)).Value);
          xData.SLNow = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "SLNow") ?? new XElement("SLNow", -1)).Value);

          xData.SLACampaign = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "SLACampaign") ?? new XElement("SLACampaign", -1)).Value);
          xData.ServiceObjective = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "ServiceObjective") ?? new XElement("ServiceObjective", -1)).Value);
          // True only when the text is exactly "1". A missing element gives "-1", and text such as
          // "true" is also read as false.
          xData.InsertWhenClosed = (xml.Descendants().FirstOrDefault(c => c.Name == "InsertWhenClosed") ?? new XElement("InsertWhenClosed", -1)).Value == "1";

          xData.QueueSize = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "QueueSize") ?? new XElement("QueueSize", -1)).Value);
          xData.QueueTimeout = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "QueueTimeout") ?? new XElement("QueueTimeout", -1)).Value);

          xData.ActiveAgents = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "ActiveAgents") ?? new XElement("ActiveAgents", -1)).Value);
          xData.ConnectedAgents = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "ConnectedAgents") ?? new XElement("ConnectedAgents", -1)).Value);

          xData.RestrictedInteractions = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "RestrictedInteractions") ?? new XElement("RestrictedInteractions", -1)).Value);
          xData.RestrictedInteractionsAgent = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "RestrictedInteractionsAgent") ?? new XElement("RestrictedInteractionsAgent", -1)).Value);
          xData.RestrictedInteractionsSkill = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "RestrictedInteractionsSkill") ?? new XElement("RestrictedInteractionsSkill", -1)).Value);
          #endregion

          return true;
        }

        #region Respuesta KO
        // Even when Resultado is not 1, these five settings are still read into xData, so the
        // caller can use them after a failed call. The other counters keep whatever values the
        // GetCampaignStatsData constructor gives them.
        xData.SLACampaign = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "SLACampaign") ?? new XElement("SLACampaign", -1)).Value);
        xData.ServiceObjective = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "ServiceObjective") ?? new XElement("ServiceObjective", -1)).Value);
        xData.InsertWhenClosed = (xml.Descendants().FirstOrDefault(c => c.Name == "InsertWhenClosed") ?? new XElement("InsertWhenClosed", -1)).Value == "1";

        xData.QueueSize = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "QueueSize") ?? new XElement("QueueSize", -1)).Value);
        xData.QueueTimeout = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "QueueTimeout") ?? new XElement("QueueTimeout", -1)).Value);

        sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
        sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;

        // Code 163 only suppresses the log entry; the method still returns false with both cause
        // outputs filled. A caller must check sCodigoCausa to tell this case apart, e.g.
        // CodigoCausa "163" returns false silently.
        if (sCodigoCausa != "163")  // Excepción si la campaña en el ZALTEVAN no está en el estado correcto
        {
          Error(string.Format("GetCampaignStats[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
        }
        #endregion
      }
      // Reached both after a failed result and on a root-name mismatch. In the mismatch case the
      // cause strings stay empty, which is how the two cases differ.
      return false;
    }
    #endregion

    #region Mensaje específico GetCampaignDialerStats
    /// <summary>
    /// Same message shape as the campaign-stats request, differing only in the
    /// GetCampaignDialerStats element name.
    /// </summary>
    private string XmlGetCampaignDialerStatsRequest(long nInvokeId, long idCampanya)
    {
      return string.Format("<Request invokeID=\"{0}\">" +
                             "<GetCampaignDialerStats>" +
                               "<idCampanya>{1}</idCampanya>" +
                             "</GetCampaignDialerStats>" +
                           "</Request>", nInvokeId, idCampanya);
    }
    #endregion
  }
}
