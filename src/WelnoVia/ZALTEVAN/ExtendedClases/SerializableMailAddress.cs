/*
 * Keeps a MailAddress as plain strings so that it can be serialized, and rebuilds a MailAddress on
 * request.
 */
using System;

namespace WelnoVia.ZALTEVAN.ExtendedClases
{
    [Serializable]
    public class SerializableMailAddress
    {
        string User;
        string Host;
        string Address;
        string DisplayName;

        public SerializableMailAddress(System.Net.Mail.MailAddress address)
        {
            this.User = address.User;
            this.Host = address.Host;
            this.Address = address.Address;
            this.DisplayName = address.DisplayName;
        }

        public System.Net.Mail.MailAddress GetMailAddress()
        {
            // Only Address and DisplayName are used; User and Host follow from Address.
            return new System.Net.Mail.MailAddress(this.Address, this.DisplayName);
        }
    }
}
