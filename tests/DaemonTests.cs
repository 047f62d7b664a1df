using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace WelnoVia.Tests
{
    public class DaemonTests
    {
        private static readonly string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src", "DaemonMasivos");

        /// <summary>A stored mail with its body decoded when it came in base64.</summary>
        private static string Text(string file)
        {
            string mail = File.ReadAllText(file);
            int body = mail.IndexOf("\n\n");
            return mail.Contains("Content-Transfer-Encoding: base64") ? mail + Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(body).Trim())) : mail;
        }

        [Fact]
        public void DaemonSendsPendingMailClosesTheBulkRunAndRetriesAFailure()
        {
            Assert.NotNull(MonoRegistry.Path);
            using (var smtp = Host.Smtp(25))
            using (var sql = Host.Stub("SqlServer", "\"" + Path.Combine(Shipped, "SqlServerData.xml") + "\" {port}"))
            {
                string settings = Path.Combine(smtp.Dir, "DaemonMasivos.xml");
                File.WriteAllText(settings, File.ReadAllText(Path.Combine(Shipped, "DaemonMasivos.xml")).Replace("127.0.0.1,1433", "127.0.0.1," + sql.Port));
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"software\zaltevan\Daemons\Masivos"))
                {
                    key.SetValue("XMLFile", settings);
                    key.SetValue("SMTPSendMail", "1");
                    key.SetValue("WriteToFile", "1");
                    key.SetValue("LogsFile", Path.Combine(smtp.Dir, "DaemonMasivos.log"));
                    key.SetValue("FileBytes", "1000000");
                    key.SetValue("MaxFiles", "5");
                }
                var start = new ProcessStartInfo("mono-service", "--debug -l:" + Path.Combine(smtp.Dir, "daemon.lock") + " " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DaemonMasivos.exe"))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };
                start.EnvironmentVariables["LANG"] = "en_US.UTF-8";
                using (Process daemon = Process.Start(start))
                {
                    try
                    {
                        string[] mails = null;
                        for (int i = 0; i < 150 && (mails == null || mails.Length < 3); i++, Thread.Sleep(200))
                            mails = Directory.Exists(Path.Combine(smtp.Dir, "mail", "new")) ? Directory.GetFiles(Path.Combine(smtp.Dir, "mail", "new")).Select(Text).ToArray() : null;
                        Assert.Equal(3, mails.Length);
                        Assert.Contains(mails, m => m.Contains("To: ana@example.com") && m.Contains("Subject: Su cita") && m.Contains("Le esperamos el lunes a las 9."));
                        Assert.Contains(mails, m => m.Contains("To: luis@example.com") && m.Contains("Le esperamos el martes a las 10."));
                        Assert.Contains(mails, m => m.Contains("To: admin@example.com") && m.Contains("Subject: Aviso de Fin de Proceso Envios Masivos [id = 1]")
                            && m.Contains("Total Mails Enviados:2."));
                        Assert.True(sql.Said("sp_ActualizaMessage IdEnvioMensaje=3 estado=0 intentos=1"));
                        Assert.True(sql.Said("sp_FinalizaLogMasivo idLog=1 eliminados=2"));
                        Assert.True(sql.Said("sp_MantinenceMailSMS"));
                    }
                    finally
                    {
                        Process.Start("kill", "-TERM " + daemon.Id).WaitForExit();
                        Assert.True(daemon.WaitForExit(10000));
                    }
                    Assert.Contains("Se ha enviado mensaje con IdEnvioMensaje=1", File.ReadAllText(Path.Combine(smtp.Dir, "DaemonMasivos.log")));
                }
            }
        }
    }
}
