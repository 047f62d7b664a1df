/*
 * Turns a MailMessage into a serializable snapshot, converts that snapshot to bytes and back with
 * BinaryFormatter, and rebuilds a MailMessage from it. The constructor wraps addresses, headers,
 * alternate views and attachments in the serializable wrapper types of this namespace.
 * GetByteArray serializes the whole object graph, and GetSerializableMailMessage reads it back
 * through a binder that resolves only permitted types. Dispose releases the wrapped attachments
 * and views, so it belongs after the last GetMailMessage call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Mail;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Globalization;

namespace WelnoVia.ZALTEVAN.ExtendedClases
{
    [Serializable]
    public class SerializableMailMessage : IDisposable
    {
        bool IsBodyHtml { get; set; }
        string Body { get; set; }
        SerializableMailAddress From { get; set; }
        SerializableMailAddress Sender { get; set; }
        string Subject { get; set; }
        Encoding BodyEncoding { get; set; }
        Encoding SubjectEncoding { get; set; }
        DeliveryNotificationOptions DeliveryNotificationOptions { get; set; }
        SerializableCollection Headers { get; set; }
        MailPriority Priority { get; set; }
        IList<SerializableMailAddress> To { get; set; }
        IList<SerializableMailAddress> CC { get; set; }
        IList<SerializableMailAddress> Bcc { get; set; }
        IList<SerializableMailAddress> ReplyToList { get; set; }
        IList<SerializableAlternateView> AlternateViews { get; set; }
        IList<SerializableAttachment> Attachments { get; set; }

        public SerializableMailMessage(MailMessage mailMessage)
        {
            // A null message gives an empty snapshot whose lists and headers are null rather than
            // empty.
            if (mailMessage != null)
            {
                this.From = mailMessage.From != null ? new SerializableMailAddress(mailMessage.From) : null;

                this.IsBodyHtml = mailMessage.IsBodyHtml;
                this.Body = mailMessage.Body;
                this.SubjectEncoding = mailMessage.SubjectEncoding;
                Subject = mailMessage.Subject;
                this.BodyEncoding = mailMessage.BodyEncoding;
                this.DeliveryNotificationOptions = mailMessage.DeliveryNotificationOptions;
                this.Headers = new SerializableCollection(mailMessage.Headers);
                this.Priority = mailMessage.Priority;
                this.Sender = mailMessage.Sender != null ? new SerializableMailAddress(mailMessage.Sender) : null;

                this.To = new List<SerializableMailAddress>();
                // Each recipient list is copied in its original order, with one wrapper per
                // address; ToList is there only to reach List.ForEach.
                mailMessage.To.ToList().ForEach(a => this.To.Add(new SerializableMailAddress(a)));

                this.CC = new List<SerializableMailAddress>();
                mailMessage.CC.ToList().ForEach(a => this.CC.Add(new SerializableMailAddress(a)));

                this.Bcc = new List<SerializableMailAddress>();
                mailMessage.Bcc.ToList().ForEach(a => this.Bcc.Add(new SerializableMailAddress(a)));

                this.ReplyToList = new List<SerializableMailAddress>();
                mailMessage.ReplyToList.ToList().ForEach(a => this.ReplyToList.Add(new SerializableMailAddress(a)));

                this.AlternateViews = new List<SerializableAlternateView>();
                mailMessage.AlternateViews.ToList().ForEach(v => this.AlternateViews.Add(new SerializableAlternateView(v)));

                this.Attachments = new List<SerializableAttachment>();
                // At this point each attachment wrapper copies its content stream into memory.
                mailMessage.Attachments.ToList().ForEach(a => this.Attachments.Add(new SerializableAttachment(a)));
            }
            else
            {
                this.From = null;
                this.IsBodyHtml = false;
                this.Body = null;
                this.SubjectEncoding = null;
                this.BodyEncoding = null;
                this.DeliveryNotificationOptions = DeliveryNotificationOptions.None;
                this.Headers = null;
                this.Priority = MailPriority.Normal;
                this.Sender = null;
                this.To = null;
                this.CC = null;
                this.Bcc = null;
                this.ReplyToList = null;
                this.AlternateViews = null;
                this.Attachments = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (this.Attachments != null)
            {
                // Disposing each attachment wrapper releases the MemoryStream it copied, and after
                // that GetMailMessage can no longer rebuild the attachments.
                this.Attachments.ToList().ForEach(a => a.Dispose());
            }
            if (this.AlternateViews != null)
            {
                this.AlternateViews.ToList().ForEach(v => v.Dispose());
            }
        }

        public MailMessage GetMailMessage()
        {
            MailMessage mailMessage = new MailMessage();
            try
            {
                // This method expects a snapshot taken from a non-null message, because the list
                // and header fields used below are null otherwise.
                mailMessage.IsBodyHtml = this.IsBodyHtml;
                mailMessage.Body = this.Body;
                mailMessage.Subject = this.Subject;
                mailMessage.BodyEncoding = this.BodyEncoding;
                mailMessage.DeliveryNotificationOptions = this.DeliveryNotificationOptions;
                mailMessage.Priority = Priority;
                mailMessage.SubjectEncoding = this.SubjectEncoding;

                if (this.From != null)
                    mailMessage.From = this.From.GetMailAddress();

                this.To.ToList().ForEach(a => mailMessage.To.Add(a.GetMailAddress()));
                this.CC.ToList().ForEach(a => mailMessage.CC.Add(a.GetMailAddress()));
                this.Bcc.ToList().ForEach(a => mailMessage.Bcc.Add(a.GetMailAddress()));
                this.ReplyToList.ToList().ForEach(a => mailMessage.ReplyToList.Add(a.GetMailAddress()));
                // Each call builds a new Attachment over the stream stored in its wrapper.
                this.Attachments.ToList().ForEach(a => mailMessage.Attachments.Add(a.GetAttachment()));
                this.Headers.CopyTo(mailMessage.Headers);

                if (this.Sender != null)
                    mailMessage.Sender = this.Sender.GetMailAddress();

                this.AlternateViews.ToList().ForEach(v => mailMessage.AlternateViews.Add(v.GetAlternateView()));
            }
            catch (Exception)
            {
                // Disposing the partly built message releases what it already holds before the
                // exception is rethrown unchanged, so callers never get a half-filled MailMessage.
                mailMessage.Dispose();
                throw;
            }
            return mailMessage;
        }

        /// <summary>
        /// Serializes the whole object graph, so every field type reached from here must be marked
        /// serializable; the result is the input that GetSerializableMailMessage expects.
        /// </summary>
        public byte[] GetByteArray()
        {
            byte[] buffer = null;

            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, this);
                buffer = ms.ToArray();
            }

            return buffer;
        }

        public static SerializableMailMessage GetSerializableMailMessage(byte[] serializedMailMessage)
        {
            SerializableMailMessage mailMessage = null;

            using (MemoryStream ms = new MemoryStream(serializedMailMessage))
            {
                // The binder resolves each type named in the stream and throws
                // SerializationException for any type it does not allow, which stops the whole
                // read.
                BinaryFormatter bf = new BinaryFormatter { Binder = new MailMessageBinder() };
                // The as cast gives null when the root object is some other allowed type.
                mailMessage = bf.Deserialize(ms) as SerializableMailMessage;
            }

            return mailMessage;
        }

        /// <summary>
        /// Reads back only the types that GetByteArray writes: the classes of this namespace,
        /// encodings, enums, strings, primitives, memory streams, and arrays and generic collections of these.
        /// </summary>
        private sealed class MailMessageBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Joins the two names into an assembly-qualified name; a type that cannot be
                // loaded is rejected in the same way as a disallowed one.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !Allowed(type))
                    throw new System.Runtime.Serialization.SerializationException("Tipo no permitido en un SerializableMailMessage: " + typeName);
                return type;
            }

            private static bool Allowed(Type type)
            {
                // An array is judged by its element type, so byte[] passes because byte is
                // primitive.
                if (type.IsArray)
                    return Allowed(type.GetElementType());
                // A generic type passes only if it comes from System.Collections.Generic and every
                // type argument is allowed. For example, List<SerializableMailAddress> passes, but
                // a generic type from another namespace fails even when its arguments are allowed.
                if (type.IsGenericType)
                    return type.Namespace == "System.Collections.Generic" && type.GetGenericArguments().All(Allowed);
                // Concrete Encoding subclasses pass through the System.Text namespace check.
                return type.Namespace == typeof(SerializableMailMessage).Namespace || type.Namespace == "System.Text"
                    || type.IsEnum || type.IsPrimitive || type == typeof(string) || type == typeof(MemoryStream);
            }
        }

        public static string GetDateString(DateTime date)
        {
            // Uses a 24-hour clock and leaves out fractions of a second.
            return date.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static DateTime? GetDate(string date)
        {
            DateTime actual;
            // Accepts only the exact pattern that GetDateString writes, using culture-independent
            // format info. A null or malformed string gives null instead of throwing, and a parsed
            // value has Kind Unspecified.
            if (!DateTime.TryParseExact(date, "yyyy-MM-dd HH:mm:ss", new DateTimeFormatInfo(), DateTimeStyles.None, out actual))
                return null;
            else
                return actual;
        }
    }
}
