/*
 * Builds XML request strings and parses XML response elements for a set of server operations:
 * managed-interaction counters, key/value storage within a transaction, tickets, forced refresh,
 * PBX configuration and administrative agent changes. Each operation pairs a request builder,
 * which wraps its arguments in a Request element tagged with the invoke id, with a response
 * parser. The parser checks the root element name, reads Resultado and treats only 1 as success.
 * On any other result it reads CodigoCausa and Causa, logs them through Error and returns false. A
 * root with another name returns false without logging, and data outputs keep the defaults set at
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using WelnoVia.Enumerator;

namespace WelnoVia
{
    public partial class zaltevanCommMisc : zaltevanComm, IicrCommMiscChat, IicrCommMiscBase
    {
        #region GetManagedInteractions
        
        /// <summary>
        /// The campaign id is a long, so it is inserted directly with no escaping.
        /// </summary>
        private string XmlGetManagedInteractionsRequest(long nInvokeId, long idCampanya)
        {
            return String.Format("<Request invokeID=\"{0}\"><GetManagedInteractions><idCampanya>{1}</idCampanya></GetManagedInteractions></Request>",
                nInvokeId, idCampanya
                );
        }

        /// <summary>
        /// xData is assigned field by field, which the compiler accepts only for a struct out
        /// parameter. A field added to GetManagedInteractionsData must be assigned here before the
        /// first return.
        /// </summary>
        private Boolean XmlGetManagedInteractionsResponse(long nInvokeId, XElement xml, out GetManagedInteractionsData xData)
        {
            // Zeroing every counter first means a mismatched root or a failed result leaves the
            // caller with all-zero counters rather than partial values.
            xData.QueueInteractionsToday = xData.QueueInteractionsHour = 0L;
            xData.AbandonedInteractionsToday = xData.AbandonedInteractionsHour = 0L;
            xData.AnsweredInteractionsToday = xData.AnsweredInteractionsHour = 0L;

            if (xml.Name == "GetManagedInteractionsResponse")
            {
                // Descendants searches every depth and FirstOrDefault takes the first match in
                // document order. A missing Resultado falls back to an element holding -1, so it
                // takes the failure branch. Convert.ToInt64 throws FormatException on non-numeric
                // text, and nothing here catches it.
                Int64 nResult = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);

                if (nResult == 1)
                {
                    // On success, a missing counter element reads as -1, not 0. This lets a caller
                    // tell an absent counter from a real zero.
                    xData.QueueInteractionsToday = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "QueueInteractionsToday") ?? new XElement("QueueInteractionsToday", -1)).Value);
                    xData.QueueInteractionsHour = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "QueueInteractionsHour") ?? new XElement("QueueInteractionsHour", -1)).Value);

                    xData.AbandonedInteractionsToday = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "AbandonedInteractionsToday") ?? new XElement("AbandonedInteractionsToday", -1)).Value);
                    xData.AbandonedInteractionsHour = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "AbandonedInteractionsHour") ?? new XElement("AbandonedInteractionsHour", -1)).Value);

                    xData.AnsweredInteractionsToday = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "AnsweredInteractionsToday") ?? new XElement("AnsweredInteractionsToday", -1)).Value);
                    xData.AnsweredInteractionsHour = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "AnsweredInteractionsHour") ?? new XElement("AnsweredInteractionsHour", -1)).Value);

                    return true;
                }
                else
                {
                    // Missing cause elements fall back to the text "-1", so the log line is still
                    // complete when the server sends only Resultado.
                    string sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    string sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("GetManagedInteractions[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]",
                        nInvokeId, sCodigoCausa, sCausa
                        ));
                }
            }

            return false;
        }

        #endregion
        #region AsignarValorClave
        
        private string XmlAsignarValorClaveRequest(long nInvokeId, long IdTransaccion, string sClave, string sValor)
        {
            // The key and value go through XmlEncode before being placed in the markup, while the
            // numeric transaction id is inserted as is.
            return String.Format("<Request invokeID=\"{0}\"><AsignarValorClave><IdTransaccion>{1}</IdTransaccion><Clave>{2}</Clave><Valor>{3}</Valor></AsignarValorClave></Request>",
                nInvokeId, IdTransaccion, sClave.XmlEncode(), sValor.XmlEncode()
                );
        }

        private Boolean XmlAsignarValorClaveResponse(long nInvokeId, XElement xml, out string sCodigoCausa, out string sCausa)
        {
            // Both cause strings start empty, so they are non-empty only when the server reported
            // a non-1 Resultado.
            sCodigoCausa = sCausa = String.Empty;

            if (xml.Name == "AsignarValorClaveResponse")
            {
                Int64 nResult = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);

                if (nResult == 1)
                {
                    return true;
                }
                else
                {
                    sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("AsignarValorClave[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]",
                        nInvokeId, sCodigoCausa, sCausa
                        ));
                }
            }

            return false;
        }

        #endregion
        #region ObtenerValorClave
        
        private string XmlObtenerValorClaveRequest(long nInvokeId, long IdTransaccion, string sClave)
        {
            return String.Format("<Request invokeID=\"{0}\"><ObtenerValorClave><IdTransaccion>{1}</IdTransaccion><Clave>{2}</Clave></ObtenerValorClave></Request>",
                nInvokeId, IdTransaccion, sClave.XmlEncode()
                );
        }

        /// <summary>
        /// On success only sValor is filled and the cause strings stay empty. On failure sValor
        /// stays empty and the causes are filled.
        /// </summary>
        private Boolean XmlObtenerValorClaveResponse(long nInvokeId, XElement xml, out string sValor, out string sCodigoCausa, out string sCausa)
        {
            sValor = sCodigoCausa = sCausa = String.Empty;

            if (xml.Name == "ObtenerValorClaveResponse")
            {
                Int64 nResult = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);

                if (nResult == 1)
                {
                    // A successful response without a Valor element yields the string "-1", which
                    // the return value alone does not distinguish from a stored "-1".
                    sValor = (xml.Descendants().FirstOrDefault(c => c.Name == "Valor") ?? new XElement("Valor", -1)).Value;

                    return true;
                }
                else
                {
                    sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("ObtenerValorClave[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]",
                        nInvokeId, sCodigoCausa, sCausa
                        ));
                }
            }

            return false;
        }

        #endregion
        #region ObtenerGrupoValores
        
        private string XmlObtenerGrupoValoresRequest(long nInvokeId, long IdTransaccion, string sRaizClaves)
        {
            return String.Format("<Request invokeID=\"{0}\"><ObtenerGrupoValores><IdTransaccion>{1}</IdTransaccion><RaizClaves>{2}</RaizClaves></ObtenerGrupoValores></Request>",
                nInvokeId, IdTransaccion, sRaizClaves
                );
        }

        private Boolean XmlObtenerGrupoValoresResponse(long nInvokeId, XElement xml, out ObtenerGrupoValoresData xData, out string sCodigoCausa, out string sCausa)
        {
            // The struct is initialised field by field. The dictionary is created up front, so
            // callers receive an empty, non-null dictionary on every false return.
            xData.NumValores = 0;
            xData.dicValorClave = new Dictionary<string, string>();
            sCodigoCausa = sCausa = String.Empty;

            if (xml.Name == "ObtenerGrupoValoresResponse")
            {
                Int64 nResult = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);

                if (nResult == 1)
                {
                    // NumValores is stored exactly as the server sends it and is not checked
                    // against the entries actually read. It can therefore differ from
                    // dicValorClave.Count.
                    xData.NumValores = Convert.ToInt32((xml.Descendants().FirstOrDefault(c => c.Name == "NumValores") ?? new XElement("NumValores", -1)).Value);

                    // If GrupoValores is absent, the fallback element has only text content, so
                    // Descendants("ValorClave") is empty and the loop adds nothing. Entries are
                    // found at any depth under GrupoValores.
                    IEnumerable<XElement> grupoValores = (xml.Descendants().FirstOrDefault(c => c.Name == "GrupoValores") ?? new XElement("GrupoValores", -1)).Descendants("ValorClave");

                    foreach (XElement xVC in grupoValores)
                    {
                        // Unlike the -1 fallbacks elsewhere, a missing Clave or Valor inside an
                        // entry becomes an empty string.
                        string sClave = (xVC.Descendants().FirstOrDefault(c => c.Name == "Clave") ?? new XElement("Clave", "")).Value;
                        string sValor = (xVC.Descendants().FirstOrDefault(c => c.Name == "Valor") ?? new XElement("Valor", "")).Value;

                        // Dictionary.Add throws ArgumentException on a repeated key. This includes
                        // two entries that both lack Clave, since both map to "".
                        xData.dicValorClave.Add(sClave, sValor);
                    }

                    return true;
                }
                else
                {
                    sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("ObtenerGrupoValores[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]",
                        nInvokeId, sCodigoCausa, sCausa
                        ));
                }
            }

            return false;
        }

        #endregion
        #region OpenTicket
        
        private string XmlOpenTicketRequest(long nInvokeId, string sDialerDevice)
        {
            // The DialerDevice element is emitted only for a non-blank argument. For null or
            // whitespace the request carries an empty OpenTicket element.
            string sDD = !String.IsNullOrWhiteSpace(sDialerDevice) ? String.Format("<DialerDevice>{0}</DialerDevice>", sDialerDevice) : string.Empty;

            return String.Format("<Request invokeID=\"{0}\"><OpenTicket>{1}</OpenTicket></Request>",
                nInvokeId, sDD);
        }

        private Boolean XmlOpenTicketResponse(long nInvokeId, XElement xml, out long IdTicket, out string sCodigoCausa, out string sCausa)
        {
            // IdTicket is -1 on every false return. A successful response without an IdTicket
            // element also yields -1 through the fallback, so callers should rely on the return
            // value.
            IdTicket = -1;
            sCodigoCausa = sCausa = String.Empty;

            if (xml.Name == "OpenTicketResponse")
            {
                Int64 nResult = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);

                if (nResult == 1)
                {
                    IdTicket = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "IdTicket") ?? new XElement("IdTicket", -1)).Value);
                    
                    return true;
                }
                else
                {
                    sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("OpenTicket[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]",
                        nInvokeId, sCodigoCausa, sCausa));
                }
            }

            return false;
        }

        #endregion
        #region CloseTicket
        
        /// <summary>
        /// The ticket id is written as a plain number. No check is made that it came from a
        /// successful OpenTicket.
        /// </summary>
        private string XmlCloseTicketRequest(long nInvokeId, long IdTicket)
        {
            return String.Format("<Request invokeID=\"{0}\"><CloseTicket><IdTicket>{1}</IdTicket></CloseTicket></Request>",
                nInvokeId, IdTicket
                );
        }

        private Boolean XmlCloseTicketResponse(long nInvokeId, XElement xml, out string sCodigoCausa, out string sCausa)
        {
            sCodigoCausa = sCausa = String.Empty;

            if (xml.Name == "CloseTicketResponse")
            {
                Int64 nResult = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);

                if (nResult == 1)
                {
                    return true;
                }
                else
                {
                    sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("CloseTicket[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]",
                        nInvokeId, sCodigoCausa, sCausa
                        ));
                }
            }

            return false;
        }

        #endregion

        #region GetTicketList

        private string XmlGetTicketListRequest(long nInvokeId)
        {
            return String.Format("<Request invokeID=\"{0}\"><GetTicketList></GetTicketList></Request>",
                nInvokeId
                );

        }

        private Boolean XmlGetTicketListResponse(long nInvokeId, XElement xml, out GetTicketListData xData, out string sCodigoCausa, out string sCausa)
        {
            xData.NumTickets = 0;
            // The list is created before any check, so a failed call returns an empty list rather
            // than null.
            xData.listTickets = new List<long>();
            sCodigoCausa = sCausa = String.Empty;

            if (xml.Name == "GetTicketListResponse")
            {
                Int64 nResult = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);

                if (nResult == 1)
                {
                    // NumTickets is copied from the server and not compared with the number of
                    // IdTicket elements read. A missing NumTickets yields -1.
                    xData.NumTickets = Convert.ToInt32((xml.Descendants().FirstOrDefault(c => c.Name == "NumTickets") ?? new XElement("NumTickets", -1)).Value);

                    // A missing ListaTickets falls back to an empty element, giving no IdTicket
                    // descendants and an empty list.
                    IEnumerable<XElement> listaTickets = (xml.Descendants().FirstOrDefault(c => c.Name == "ListaTickets") ?? new XElement("ListaTickets")).Descendants("IdTicket");

                    foreach (XElement el in listaTickets)
                    {
                        if (el.Name == "IdTicket")
                        {
                            // Each id is parsed with Convert.ToInt64. An empty or non-numeric
                            // IdTicket throws FormatException out of this method.
                            xData.listTickets.Add(Convert.ToInt64(el.Value));
                        }
                    }

                    return true;
                }
                else
                {
                    sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("GetTicketList[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]",
                        nInvokeId, sCodigoCausa, sCausa
                        ));
                }
            }

            return false;
        }
        #endregion

        #region ForceRefresh

        private string XmlForceRefreshRequest(long nInvokeId, EvoServerEntity entity, long entityId)
        {
            // The entity is sent as its underlying integer, not its name. For example, a member
            // with value 3 produces <Entity>3</Entity>.
            return String.Format("<Request invokeID=\"{0}\"><ForceRefresh><Entity>{1}</Entity><EntityId>{2}</EntityId></ForceRefresh></Request>",
                nInvokeId, (int)entity, entityId
                );

        }

        private Boolean XmlForceRefreshResponse(long nInvokeId, XElement xml, out string sCodigoCausa, out string sCausa)
        {
            sCodigoCausa = sCausa = String.Empty;

            // Only a root element named exactly ForceRefresh is parsed. Any other root name
            // returns false without logging.
            if (xml.Name == "ForceRefresh")
            {
                Int64 nResult = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);

                if (nResult == 1)
                {
                    return true;
                }
                else
                {
                    sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("ForceRefresh[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]",
                        nInvokeId, sCodigoCausa, sCausa
                        ));
                }
            }

            return false;
        }
        #endregion

        #region GetPbxConfig

        private string XmlGetPbxConfigRequest(long nInvokeId)
        {
            return String.Format("<Request invokeID=\"{0}\"><GetPbxConfig></GetPbxConfig></Request>",
                nInvokeId
                );
        }

        /// <summary>
        /// xData is not set at entry. The success branch and the final assignment before the last
        /// return each set it, which satisfies the out requirement.
        /// </summary>
        private Boolean XmlGetPbxConfigResponse(long nInvokeId, XElement xml, out PbxConfigData xData, out string sCodigoCausa, out string sCausa)
        {
            sCodigoCausa = sCausa = String.Empty;

            if (xml.Name == "GetPbxConfigResponse")
            {
                Int64 nResult = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);

                if (nResult == 1)
                {
                    // The PBX type comes from the ConnType element. If that element is missing,
                    // the value is -1.
                    int nPbxType = Convert.ToInt32((xml.Descendants().FirstOrDefault(c => c.Name == "ConnType") ?? new XElement("ConnType", -1)).Value);
                    // Enum.IsDefined stops undefined numbers from becoming unnamed enum values.
                    // For example, a ConnType of 99 maps to PbxType.Unknown, and so does the -1
                    // fallback unless PbxType defines -1.
                    xData.PbxType = Enum.IsDefined(typeof(PbxType), nPbxType) ? (PbxType)nPbxType : PbxType.Unknown;
                    return true;
                }
                else
                {
                    sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("GetPbxConfig[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]",
                        nInvokeId, sCodigoCausa, sCausa
                        ));
                }
            }

            // Reached on a failed result and on a mismatched root, so both report Unknown.
            xData.PbxType = PbxType.Unknown;
            return false;
        }

        #endregion

        #region SetEstadoAgenteAdm
        
        private string XmlSetEstadoAgenteAdmRequest(long nInvokeId, long idAgente, EEstadoAgente? estado, long? idMotivoPausa)
        {
            // Estado and Motivo are optional and are omitted entirely when null. For example, a
            // null estado with idMotivoPausa 5 yields <IdAgente>…</IdAgente><Motivo>5</Motivo>,
            // and with both null only IdAgente is sent.
            string sEstado = estado.HasValue ? String.Format("<Estado>{0}</Estado>", estado.Value.ValueToInt32()) : string.Empty;
            string sMotivo = idMotivoPausa.HasValue ? String.Format("<Motivo>{0}</Motivo>", idMotivoPausa.Value) : string.Empty;

            // Argument order matters: sEstado fills {2} and sMotivo fills {3}, so Estado always
            // precedes Motivo when both are present.
            return String.Format("<Request invokeID=\"{0}\"><SetEstadoAgenteAdm><IdAgente>{1}</IdAgente>{2}{3}</SetEstadoAgenteAdm></Request>",
                nInvokeId, idAgente, sEstado, sMotivo
                );
        }

        private Boolean XmlSetEstadoAgenteAdmResponse(long nInvokeId, XElement xml, out string sCodigoCausa, out string sCausa)
        {
            sCodigoCausa = sCausa = String.Empty;

            // The same result handling as the other parsers applies. Success carries no payload,
            // so the cause strings are the only extra output.
            if (xml.Name == "SetEstadoAgenteAdmResponse")
            {
                Int64 nResult = Convert.ToInt64((xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") ?? new XElement("Resultado", -1)).Value);

                if (nResult == 1)
                {
                    return true;
                }
                else
                {
                    sCodigoCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") ?? new XElement("CodigoCausa", -1)).Value;
                    sCausa = (xml.Descendants().FirstOrDefault(c => c.Name == "Causa") ?? new XElement("Causa", -1)).Value;

                    Error(String.Format("SetEstadoAgenteAdm[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]",
                        nInvokeId, sCodigoCausa, sCausa
                        ));
                }
            }

            return false;
        }
        #endregion

        #region DesconectarDeServicioAdm
        /// <summary>
        /// Only the agent id is sent, as a plain number inside DesconectarDeServicioAdm.
        /// </summary>
        private string XmlDesconectarDeServicioAdmRequest(long nInvokeId, long idAgente)
        {
            return String.Format("<Request invokeID=\"{0}\"><DesconectarDeServicioAdm><IdAgente>{1}</IdAgente></DesconectarDeServicioAdm></Request>",
                nInvokeId, idAgente
                );
        }
        #endregion
    }
}
