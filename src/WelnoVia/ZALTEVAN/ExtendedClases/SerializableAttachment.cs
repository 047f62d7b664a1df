/*
 * Copies a System.Net.Mail Attachment into fields that BinaryFormatter can serialize, including an
 * in-memory copy of its content, and later rebuilds an equivalent Attachment from them. The
 * constructor takes the snapshot, GetAttachment builds a new Attachment over the stored
 * MemoryStream, and Dispose releases that stream, so GetAttachment has to be called before
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Mail;
using System.IO;

namespace WelnoVia.ZALTEVAN.ExtendedClases
{
    [Serializable]
    public class SerializableAttachment : IDisposable
    {
        string ContentId;		
        SerializableContentDisposition ContentDisposition;
        SerializableContentType ContentType;
        System.Net.Mime.TransferEncoding TransferEncoding;
        string Name;
        Encoding NameEncoding;
        Stream ContentStream;

        public SerializableAttachment(Attachment attachment)
        {
            this.ContentId = attachment.ContentId;
            this.ContentDisposition = new SerializableContentDisposition(attachment.ContentDisposition);
            this.ContentType = new SerializableContentType(attachment.ContentType);
            this.Name = attachment.Name;
            this.TransferEncoding = attachment.TransferEncoding;
            this.NameEncoding = attachment.NameEncoding;

            if (attachment.ContentStream != null)
            {
                // Rewinds so that all of the content is copied even if the source stream has
                // already been read. This needs a seekable stream, because setting Position on a
                // stream that is not seekable throws NotSupportedException.
                attachment.ContentStream.Position = 0;
                byte[] buffer = new byte[attachment.ContentStream.Length];
                attachment.ContentStream.Read(buffer, 0, buffer.Length);
                ContentStream = new MemoryStream(buffer);
            }
        }

        public void Dispose()
        {            
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (ContentStream != null)
                ContentStream.Dispose();
        }

        public Attachment GetAttachment()
        {
            // Rewinds before each rebuild, because the returned Attachment reads from this
            // object's own stream and not from a copy.
            ContentStream.Position = 0;
            // A null ContentId becomes an empty string.
            Attachment attachment = new Attachment(ContentStream, Name)
                                    {
                                        ContentId = ContentId ?? "",
                                        ContentType = ContentType.GetContentType(),
                                        Name = Name,
                                        TransferEncoding = TransferEncoding,
                                        NameEncoding = NameEncoding
                                    };
            // Attachment.ContentDisposition has no setter, so the saved values are written into
            // the instance that the new Attachment already has.
            this.ContentDisposition.CopyTo(attachment.ContentDisposition);
            return attachment;
        }
    }
}
