// The stored procedures of the mass-sending daemon, over tables of messages and bulk-run logs
// loaded from the data file (see the sample in src/DaemonMasivos/SqlServerData.xml) and kept in
// memory. Message types: the daemon asks for "email" and the tables say "mail" (or "sms").
// Each change is printed on standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SqlServer
{
    public class Procedures
    {
        public static long LastTransaction;

        class Message { public int Id, Attempts, State; public int? IdLog; public string Tipo, To, Subject, Body; public DateTime Loaded, Due; }
        class BulkRun { public int IdLog, Type, Campaign, Input, SmsSent, SmsError, MailSent, MailError, Remarks; public bool Finished; public DateTime Loaded; public DateTime? Sent; }

        /// <summary>
        /// Messages and runs live only in memory for the life of the process, so every change is
        /// lost when it exits, unlike rows in SQL Server tables.
        /// </summary>
        readonly List<Message> _messages;
        readonly List<BulkRun> _runs;

        public Procedures(string dataFile)
        {
            XElement data = XElement.Load(dataFile);
            _messages = data.Elements("Message").Select(m => new Message
            {
                Id = (int)m.Attribute("IdEnvioMensaje"), IdLog = (int?)m.Attribute("idLog"), Tipo = (string)m.Attribute("tipo"),
                To = (string)m.Attribute("eTo"), Subject = (string)m.Attribute("sAsunto"), Body = (string)m.Attribute("sBody"),
                Loaded = (DateTime?)m.Attribute("FechaCarga") ?? DateTime.Now, Due = (DateTime?)m.Attribute("FechaProgEnvio") ?? DateTime.Now,
            }).ToList();
            _runs = data.Elements("LogMasivo").Select(l => new BulkRun
            {
                IdLog = (int)l.Attribute("idLog"), Type = (int)l.Attribute("nTipo"), Campaign = (int)l.Attribute("idCampanya"),
                Input = (int)l.Attribute("nRegInput"), Loaded = (DateTime?)l.Attribute("FechaCarga") ?? DateTime.Now,
            }).ToList();
        }

        /// <summary>Runs a procedure; null when there is none of that name.</summary>
        public Result Run(string name, List<Param> parameters)
        {
            Func<string, object> input = n => parameters.First(p => p.Name == n).Value;
            Action<string, object> output = (n, v) => parameters.First(p => p.Name == n).Value = v;
            var result = new Result();
            lock (this)
            {
                switch (name)
                {
                    case "sp_GetMessages":
                    {
                        string tipo = Tipo((string)input("@msgType"));
                        var due = _messages.Where(m => m.State == 0 && m.Tipo == tipo && m.Due <= DateTime.Now && m.Attempts < (int)input("@nInt")).ToList();
                        Table(result, new[] { "IdEnvioMensaje", "idLog", "tipo", "eTo", "sAsunto", "sBody", "FechaCarga", "FechaProgEnvio" },
                            due.Select(m => new object[] { m.Id, m.IdLog, m.Tipo, m.To, m.Subject, m.Body, m.Loaded, m.Due }));
                        output("@nRet", due.Count);
                        break;
                    }
                    case "sp_ActualizaMessage":
                    {
                        Message message = _messages.FirstOrDefault(m => m.Id == (int)input("@nIdEnvioMessage"));
                        if (message == null) { output("@nRet", -1); break; }
                        BulkRun run = _runs.FirstOrDefault(r => r.IdLog == (int)input("@nidLog"));
                        bool sms = message.Tipo == "sms";
                        if ((int)input("@nRespuestaEnvio") == 1)
                        {
                            message.State = 1;
                            if (run != null) { if (sms) run.SmsSent++; else run.MailSent++; }
                        }
                        else
                        {
                            message.Attempts++;
                            message.Due = (DateTime)input("@FechaProgEnvio");
                            if (message.Attempts >= (int)input("@nIntentosMAX"))
                            {
                                message.State = 2;
                                if (run != null) { if (sms) run.SmsError++; else run.MailError++; }
                            }
                        }
                        Console.WriteLine("sp_ActualizaMessage IdEnvioMensaje={0} estado={1} intentos={2} FechaProgEnvio={3:s}", message.Id, message.State, message.Attempts, message.Due);
                        output("@nRet", message.State);
                        break;
                    }
                    case "sp_GetLogMasivosPendientes":
                    {
                        var open = _runs.Where(r => !r.Finished).ToList();
                        Table(result, new[] { "idLog", "nTipo", "idCampanya", "nRegInput", "nSMSEnviados", "nSMSError", "nEmailsEnviados", "nEmailsError", "FechaCarga", "FechaEnvio" },
                            open.Select(r => new object[] { r.IdLog, r.Type, r.Campaign, r.Input, r.SmsSent, r.SmsError, r.MailSent, r.MailError, r.Loaded, r.Sent }));
                        output("@nRet", open.Count);
                        break;
                    }
                    case "sp_FinalizaLogMasivo":
                    {
                        BulkRun run = _runs.FirstOrDefault(r => r.IdLog == (int)input("@idLog"));
                        if (run == null) { output("@nRet", -1); break; }
                        run.Finished = true;
                        run.Sent = DateTime.Now;
                        var removed = _messages.Where(m => m.IdLog == run.IdLog).ToList();
                        Table(result, new[] { "tipo", "eTo" }, removed.Where(m => m.State != 1).Select(m => new object[] { m.Tipo, m.To }));
                        _messages.RemoveAll(removed.Contains);
                        Console.WriteLine("sp_FinalizaLogMasivo idLog={0} eliminados={1}", run.IdLog, removed.Count);
                        output("@FechaEnvio", run.Sent);
                        output("@nRet", removed.Count);
                        break;
                    }
                    case "sp_LogMasivosRemarcaPendientes":
                    {
                        var open = _runs.Where(r => !r.Finished).ToList();
                        open.ForEach(r => r.Remarks++);
                        output("@nRet", open.Count);
                        break;
                    }
                    case "sp_MantinenceMailSMS":
                    {
                        string tipo = Tipo((string)input("@msgType"));
                        DateTime limit = DateTime.Now.AddDays(-(int)input("@nDiasAntiguedad"));
                        Table(result, new[] { "tipo", "eTo", "sAsunto", "sBody", "FechaProgEnvio", "FechaCarga" },
                            _messages.Where(m => m.Tipo == tipo && m.State == 2).Select(m => new object[] { m.Tipo, m.To, m.Subject, m.Body, m.Due, m.Loaded }));
                        int removed = _messages.RemoveAll(m => m.Tipo == tipo && m.Loaded < limit);
                        Console.WriteLine("sp_MantinenceMailSMS eliminados={0}", removed);
                        output("@nRet", removed);
                        break;
                    }
                    default:
                        return null;
                }
            }
            return result;
        }

        static string Tipo(string msgType)
        {
            return msgType == "email" ? "mail" : msgType;
        }

        static void Table(Result result, string[] columns, IEnumerable<object[]> rows)
        {
            result.Tables.Add(new KeyValuePair<string[], List<object[]>>(columns, rows.ToList()));
        }
    }
}
