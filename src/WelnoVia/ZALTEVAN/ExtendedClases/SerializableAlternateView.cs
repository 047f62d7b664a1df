/*
 * Copies a mail AlternateView into memory so that it can be serialized, then rebuilds a view from
 * that copy. The constructor reads the whole content stream into a MemoryStream. GetAlternateView
 * makes a new view over that copy with the same content type, content id and transfer encoding.
 * Dispose frees the copy.
 */
using System;
using System.IO;
using System.Net.Mail;

namespace WelnoVia.ZALTEVAN.ExtendedClases
{
    [Serializable]
    public class SerializableAlternateView : IDisposable
    {
        string ContentId;
        SerializableContentType ContentType;
        System.Net.Mime.TransferEncoding TransferEncoding;
        Stream ContentStream;

        public SerializableAlternateView(AlternateView alternateView)
        {
            this.ContentId = alternateView.ContentId;
            this.ContentType = new SerializableContentType(alternateView.ContentType);
            this.TransferEncoding = alternateView.TransferEncoding;

            // The stream is rewound first, so the copy starts at the beginning of the content even
            // if the stream was already read.
            alternateView.ContentStream.Position = 0;
            byte[] buffer = new byte[alternateView.ContentStream.Length];
            alternateView.ContentStream.Read(buffer, 0, buffer.Length);
            ContentStream = new MemoryStream(buffer);
        }

        public void Dispose()
        {
            ContentStream.Dispose();
            GC.SuppressFinalize(this);
        }

        public AlternateView GetAlternateView()
        {
            // The copy is rewound so that the new view reads its content from the start.
            ContentStream.Position = 0;
            AlternateView alternateView = new AlternateView(ContentStream, ContentType.GetContentType())
                                          {
                                              ContentId = ContentId ?? "",
                                              TransferEncoding = TransferEncoding
                                          };
            return alternateView;
        }
    }
}
