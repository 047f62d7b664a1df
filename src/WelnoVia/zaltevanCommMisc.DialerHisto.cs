/*
 * Turns one XML reply to a campaign dialer history request into a GetDialerHistoData value that
 * holds several time-slot series. A caller passes the request's invoke id, the reply element and
 * an out variable. On success each recognised series element fills its own field of that value. On
 * failure the reply's cause code and cause text go to Error. The bool result tells the caller
 * whether the out value was filled from a successful reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace WelnoVia
{
    public partial class zaltevanCommMisc : zaltevanComm, IicrCommMiscChat, IicrCommMiscBase
    {
        /// <summary>
        /// Returns true only when the element is named GetCampaignDialerHistoResponse and its first
        /// Resultado descendant parses to 1. Every other case returns false and leaves xData at its
        /// default value. nInvokeId is used only in the error message.
        /// </summary>
        private bool XmlGetCampaignDialerHistoResponse(Int64 nInvokeId, XElement xml, out GetDialerHistoData xData)
        {
            // An out parameter must be assigned on every path, so the default is set first. This
            // is the value callers get on both false paths.
            xData = default(GetDialerHistoData);

            // Comparing an XName with a string matches only a name with no XML namespace. A
            // namespaced reply element therefore falls through to return false without logging
            // anything.
            if (xml.Name == "GetCampaignDialerHistoResponse")
            {
                // Searches the whole subtree, not only direct children, and takes the first
                // Resultado in document order. A missing element gives -1, which leads to the
                // error branch. Text that is not a whole number makes Convert.ToInt64 throw
                // instead of returning false.
                Int64 nResultado = xml.Descendants().FirstOrDefault(c => c.Name == "Resultado") != null
                   ? Convert.ToInt64(xml.Descendants().FirstOrDefault(c => c.Name == "Resultado").Value)
                   : -1;

                // Only the exact value 1 counts as success. For example, 0, 2 or the
                // missing-element -1 all go to the else branch.
                if (nResultado == 1)
                {
                    // Descendants() yields every nested element under Series, not just the series
                    // elements. So the loop also visits TimeSlotMinutes, ListaTimeSlot and T
                    // elements. Those names match none of the checks below and are skipped.
                    var xSeriesData = xml.Descendants().FirstOrDefault(c => c.Name == "Series").Descendants();

                    // The checks below are separate ifs rather than else-ifs, but their names all
                    // differ, so each element matches at most one branch. Elements with any other
                    // name are ignored. A series that never appears leaves its field at the
                    // default.
                    foreach (var OSerieData in xSeriesData)
                    {
                        // All twelve branches follow the same steps and differ only in the element
                        // name and the target field. Read this one as the model for the rest. A
                        // DialedCallsSerie element fills xSerieLlamadasRealizadas.
                        if (OSerieData.Name == "DialedCallsSerie")
                        {
                            // A new list is created on each match, so a repeated series element
                            // replaces the earlier slots instead of adding to them. The last
                            // occurrence wins.
                            xData.xSerieLlamadasRealizadas.listTimeSlot = new List<int>();
                            // Each of the three header values falls back to the string "-1", which
                            // converts to -1, when its element is absent under this series.
                            // Present but non-numeric text throws from Convert.ToInt32.
                            xData.xSerieLlamadasRealizadas.TimeSlotMinutes = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes").Value : "-1");
                            // Like the line above, this takes the first NumTimeSlots anywhere
                            // under the series element, in document order.
                            xData.xSerieLlamadasRealizadas.NumTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots").Value : "-1");
                            xData.xSerieLlamadasRealizadas.MaxTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots").Value : "-1");

                            // Descendants("T") already keeps only elements named T, at any depth
                            // under the first ListaTimeSlot.
                            var xListaTimeSlots = OSerieData.Descendants().FirstOrDefault(c => c.Name == "ListaTimeSlot").Descendants("T");

                            foreach (var T in xListaTimeSlots)
                            {
                                // The query above already filters by name, so this test always
                                // passes.
                                if (T.Name == "T")
                                {
                                    // Slots are added in document order. For example,
                                    // ListaTimeSlot holding T values 3, 0 and 7 gives listTimeSlot
                                    // [3, 0, 7].
                                    xData.xSerieLlamadasRealizadas.listTimeSlot.Add(Convert.ToInt32(T.Value));
                                }
                            }
                        }

                        // Same steps as the DialedCallsSerie branch, writing into
                        // xSerieLlamadasContestadas.
                        if (OSerieData.Name == "AnsweredCallsSerie")
                        {
                            xData.xSerieLlamadasContestadas.listTimeSlot = new List<int>();
                            xData.xSerieLlamadasContestadas.TimeSlotMinutes = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes").Value : "-1");
                            xData.xSerieLlamadasContestadas.NumTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots").Value : "-1");
                            xData.xSerieLlamadasContestadas.MaxTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots").Value : "-1");

                            var xListaTimeSlots = OSerieData.Descendants().FirstOrDefault(c => c.Name == "ListaTimeSlot").Descendants("T");

                            foreach (var T in xListaTimeSlots)
                            {
                                if (T.Name == "T")
                                {
                                    xData.xSerieLlamadasContestadas.listTimeSlot.Add(Convert.ToInt32(T.Value));
                                }
                            }
                        }

                        // Same steps, writing into xSerieLlamadasMolestas.
                        if (OSerieData.Name == "NuisanceCallsSerie")
                        {
                            xData.xSerieLlamadasMolestas.listTimeSlot = new List<int>();
                            xData.xSerieLlamadasMolestas.TimeSlotMinutes = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes").Value : "-1");
                            xData.xSerieLlamadasMolestas.NumTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots").Value : "-1");
                            xData.xSerieLlamadasMolestas.MaxTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots").Value : "-1");

                            var xListaTimeSlots = OSerieData.Descendants().FirstOrDefault(c => c.Name == "ListaTimeSlot").Descendants("T");

                            foreach (var T in xListaTimeSlots)
                            {
                                if (T.Name == "T")
                                {
                                    xData.xSerieLlamadasMolestas.listTimeSlot.Add(Convert.ToInt32(T.Value));
                                }
                            }
                        }

                        // Same steps, writing into xSerieLlamadasMolestasMArit. The element name
                        // is matched exactly, so NuisanceCallsSerie above never lands here.
                        if (OSerieData.Name == "NuisanceCallsAritRatioSerie")
                        {
                            xData.xSerieLlamadasMolestasMArit.listTimeSlot = new List<int>();
                            xData.xSerieLlamadasMolestasMArit.TimeSlotMinutes = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes").Value : "-1");
                            xData.xSerieLlamadasMolestasMArit.NumTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots").Value : "-1");
                            xData.xSerieLlamadasMolestasMArit.MaxTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots").Value : "-1");

                            var xListaTimeSlots = OSerieData.Descendants().FirstOrDefault(c => c.Name == "ListaTimeSlot").Descendants("T");

                            foreach (var T in xListaTimeSlots)
                            {
                                if (T.Name == "T")
                                {
                                    xData.xSerieLlamadasMolestasMArit.listTimeSlot.Add(Convert.ToInt32(T.Value));
                                }
                            }
                        }

                        // Same steps, writing into xSerieLlamadasMolestasMExp.
                        if (OSerieData.Name == "NuisanceCallsExpRatioSerie")
                        {
                            xData.xSerieLlamadasMolestasMExp.listTimeSlot = new List<int>();
                            xData.xSerieLlamadasMolestasMExp.TimeSlotMinutes = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes").Value : "-1");
                            xData.xSerieLlamadasMolestasMExp.NumTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots").Value : "-1");
                            xData.xSerieLlamadasMolestasMExp.MaxTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots").Value : "-1");

                            var xListaTimeSlots = OSerieData.Descendants().FirstOrDefault(c => c.Name == "ListaTimeSlot").Descendants("T");

                            foreach (var T in xListaTimeSlots)
                            {
                                if (T.Name == "T")
                                {
                                    xData.xSerieLlamadasMolestasMExp.listTimeSlot.Add(Convert.ToInt32(T.Value));
                                }
                            }
                        }

                        // Same steps, writing into xSerieNuisanceCallsByRetention.
                        if (OSerieData.Name == "NuisanceCallsByRetentionSerie")
                        {
                            xData.xSerieNuisanceCallsByRetention.listTimeSlot = new List<int>();
                            xData.xSerieNuisanceCallsByRetention.TimeSlotMinutes = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes").Value : "-1");
                            xData.xSerieNuisanceCallsByRetention.NumTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots").Value : "-1");
                            xData.xSerieNuisanceCallsByRetention.MaxTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots").Value : "-1");

                            var xListaTimeSlots = OSerieData.Descendants().FirstOrDefault(c => c.Name == "ListaTimeSlot").Descendants("T");

                            foreach (var T in xListaTimeSlots)
                            {
                                if (T.Name == "T")
                                {
                                    xData.xSerieNuisanceCallsByRetention.listTimeSlot.Add(Convert.ToInt32(T.Value));
                                }
                            }
                        }

                        // Same steps, writing into xSerieNuisanceCallsByRetentionMedArit. Because
                        // names are compared in full, the shorter NuisanceCallsByRetentionSerie
                        // name does not match here.
                        if (OSerieData.Name == "NuisanceCallsByRetentionMedAritSerie")
                        {
                            xData.xSerieNuisanceCallsByRetentionMedArit.listTimeSlot = new List<int>();
                            xData.xSerieNuisanceCallsByRetentionMedArit.TimeSlotMinutes = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes").Value : "-1");
                            xData.xSerieNuisanceCallsByRetentionMedArit.NumTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots").Value : "-1");
                            xData.xSerieNuisanceCallsByRetentionMedArit.MaxTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots").Value : "-1");

                            var xListaTimeSlots = OSerieData.Descendants().FirstOrDefault(c => c.Name == "ListaTimeSlot").Descendants("T");

                            foreach (var T in xListaTimeSlots)
                            {
                                if (T.Name == "T")
                                {
                                    xData.xSerieNuisanceCallsByRetentionMedArit.listTimeSlot.Add(Convert.ToInt32(T.Value));
                                }
                            }
                        }

                        // Same steps, writing into xSerieAbandonedCalls.
                        if (OSerieData.Name == "AbandonedCallsSerie")
                        {
                            xData.xSerieAbandonedCalls.listTimeSlot = new List<int>();
                            xData.xSerieAbandonedCalls.TimeSlotMinutes = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes").Value : "-1");
                            xData.xSerieAbandonedCalls.NumTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots").Value : "-1");
                            xData.xSerieAbandonedCalls.MaxTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots").Value : "-1");

                            var xListaTimeSlots = OSerieData.Descendants().FirstOrDefault(c => c.Name == "ListaTimeSlot").Descendants("T");

                            foreach (var T in xListaTimeSlots)
                            {
                                if (T.Name == "T")
                                {
                                    xData.xSerieAbandonedCalls.listTimeSlot.Add(Convert.ToInt32(T.Value));
                                }
                            }
                        }

                        // Same steps, writing into xSerieAbandonedCallsMedArit.
                        if (OSerieData.Name == "AbandonedCallsMedAritSerie")
                        {
                            xData.xSerieAbandonedCallsMedArit.listTimeSlot = new List<int>();
                            xData.xSerieAbandonedCallsMedArit.TimeSlotMinutes = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes").Value : "-1");
                            xData.xSerieAbandonedCallsMedArit.NumTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots").Value : "-1");
                            xData.xSerieAbandonedCallsMedArit.MaxTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots").Value : "-1");

                            var xListaTimeSlots = OSerieData.Descendants().FirstOrDefault(c => c.Name == "ListaTimeSlot").Descendants("T");

                            foreach (var T in xListaTimeSlots)
                            {
                                if (T.Name == "T")
                                {
                                    xData.xSerieAbandonedCallsMedArit.listTimeSlot.Add(Convert.ToInt32(T.Value));
                                }
                            }
                        }

                        // Same steps, writing into xSerieEsperaAgente.
                        if (OSerieData.Name == "AgentWaitTimeSerie")
                        {
                            xData.xSerieEsperaAgente.listTimeSlot = new List<int>();
                            xData.xSerieEsperaAgente.TimeSlotMinutes = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes").Value : "-1");
                            xData.xSerieEsperaAgente.NumTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots").Value : "-1");
                            xData.xSerieEsperaAgente.MaxTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots").Value : "-1");

                            var xListaTimeSlots = OSerieData.Descendants().FirstOrDefault(c => c.Name == "ListaTimeSlot").Descendants("T");

                            foreach (var T in xListaTimeSlots)
                            {
                                if (T.Name == "T")
                                {
                                    xData.xSerieEsperaAgente.listTimeSlot.Add(Convert.ToInt32(T.Value));
                                }
                            }
                        }

                        // Same steps, writing into xSerieTiempoEnCola.
                        if (OSerieData.Name == "QueueTimeSerie")
                        {
                            xData.xSerieTiempoEnCola.listTimeSlot = new List<int>();
                            xData.xSerieTiempoEnCola.TimeSlotMinutes = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes").Value : "-1");
                            xData.xSerieTiempoEnCola.NumTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots").Value : "-1");
                            xData.xSerieTiempoEnCola.MaxTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots").Value : "-1");

                            var xListaTimeSlots = OSerieData.Descendants().FirstOrDefault(c => c.Name == "ListaTimeSlot").Descendants("T");

                            foreach (var T in xListaTimeSlots)
                            {
                                if (T.Name == "T")
                                {
                                    xData.xSerieTiempoEnCola.listTimeSlot.Add(Convert.ToInt32(T.Value));
                                }
                            }
                        }

                        // Same steps, writing into xSerieTiempoRetencion. This is the last
                        // recognised series name.
                        if (OSerieData.Name == "RetentionTimeSerie")
                        {
                            xData.xSerieTiempoRetencion.listTimeSlot = new List<int>();
                            xData.xSerieTiempoRetencion.TimeSlotMinutes = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "TimeSlotMinutes").Value : "-1");
                            xData.xSerieTiempoRetencion.NumTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "NumTimeSlots").Value : "-1");
                            xData.xSerieTiempoRetencion.MaxTimeSlots = Convert.ToInt32(OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots") != null ? OSerieData.Descendants().FirstOrDefault(c => c.Name == "MaxTimeSlots").Value : "-1");

                            var xListaTimeSlots = OSerieData.Descendants().FirstOrDefault(c => c.Name == "ListaTimeSlot").Descendants("T");

                            foreach (var T in xListaTimeSlots)
                            {
                                if (T.Name == "T")
                                {
                                    xData.xSerieTiempoRetencion.listTimeSlot.Add(Convert.ToInt32(T.Value));
                                }
                            }
                        }
                    }

                    // Success is reported even if Series held none of the recognised names. In
                    // that case xData is still all defaults.
                    return true;
                }
                else
                {
                    // Like Resultado, these are the first matching descendants anywhere in the
                    // reply, with "-1" as the text when absent. Unlike Resultado, they are kept as
                    // strings, so any text is accepted.
                    string sCodigoCausa = xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa") != null
                    ? xml.Descendants().FirstOrDefault(c => c.Name == "CodigoCausa").Value
                    : "-1";

                    // A reply with neither element still logs a message, showing -1 for both
                    // values.
                    string sCausa = xml.Descendants().FirstOrDefault(c => c.Name == "Causa") != null
                        ? xml.Descendants().FirstOrDefault(c => c.Name == "Causa").Value
                        : "-1";

                    // The message carries the invoke id so a failure can be tied to the request
                    // that caused it. After logging, control falls to return false.
                    Error(string.Format("GetCampaignDialerHisto[{0}] Error. [sCodigoCausa:{1} , sCausa:{2}]", nInvokeId, sCodigoCausa, sCausa));
                }
            }

            // Reached both after the error branch and when the element name does not match. Only
            // the first case is logged.
            return false;
        }
    }
}
