/*
 * Holds the values of a MIME ContentDisposition in serializable fields and writes them back onto
 * another ContentDisposition; SerializableAttachment uses it when it rebuilds an attachment.
 */
using System;
using System.Collections.Generic;

namespace WelnoVia.ZALTEVAN.ExtendedClases
{
    [Serializable]
    public class SerializableContentDisposition
    {
        DateTime CreationDate;
        string DispositionType;
        string FileName;
        bool Inline;
        DateTime ModificationDate;
        SerializableCollection Parameters;
        DateTime ReadDate;
        long Size;

        public SerializableContentDisposition(System.Net.Mime.ContentDisposition contentDisposition)
        {
            this.CreationDate = contentDisposition.CreationDate;
            this.DispositionType = contentDisposition.DispositionType;
            this.FileName = contentDisposition.FileName;
            this.Inline = contentDisposition.Inline;
            this.ModificationDate = contentDisposition.ModificationDate;
            // The parameter collection is wrapped on its own, and CopyTo writes it back through
            // the wrapper's CopyTo after the scalar properties.
            this.Parameters = new SerializableCollection(contentDisposition.Parameters);
            this.ReadDate = contentDisposition.ReadDate;
            this.Size = contentDisposition.Size;
        }

        /// <summary>
        /// Overwrites the target's properties instead of creating a new object, because
        /// SerializableAttachment passes in the disposition owned by an existing Attachment.
        /// </summary>
        public void CopyTo(System.Net.Mime.ContentDisposition contentDisposition)
        {
            contentDisposition.CreationDate = this.CreationDate;
            contentDisposition.DispositionType = this.DispositionType;
            contentDisposition.FileName = this.FileName;
            contentDisposition.Inline = this.Inline;
            contentDisposition.ModificationDate = this.ModificationDate;
            contentDisposition.ReadDate = this.ReadDate;
            contentDisposition.Size = this.Size;
            this.Parameters.CopyTo(contentDisposition.Parameters);
        }
    }
}
