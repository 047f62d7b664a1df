using System;
using System.Data;
using System.ServiceProcess;
using WelnoVia;

namespace ZALTEVAN
{
    /// <summary>
    /// The mass-sending daemon for mail: each pending message goes out through the daemon's SMTP
    /// server, from the sender that the admin mails use.
    /// </summary>
    public class DaemonMasivos : zaltevanDaemonMasivos
    {
        protected override string m_szDaemonName { get { return "Masivos"; } }

        protected override string m_szDMType { get { return "email"; } }

        public static void Main()
        {
            ServiceBase.Run(new DaemonMasivos());
        }

        protected override bool enviaMensaje(DataRow dr)
        {
            m_zaltevanSmtp.m_sToMail = dr["eTo"].ToString();
            m_zaltevanSmtp.m_sSubject = dr["sAsunto"].ToString();
            m_zaltevanSmtp.m_sContent = dr["sBody"].ToString();
            m_zaltevanSmtp.m_sFromName = m_zaltevanXML["SMTPFromName"];
            m_zaltevanSmtp.m_sFromMail = m_zaltevanXML["SMTPFromMail"];
            try
            {
                return m_zaltevanSmtp.SendMail();
            }
            catch (zaltevanException)
            {
                // Not sent: the base records the attempt and reschedules the message.
                return false;
            }
        }
    }
}
