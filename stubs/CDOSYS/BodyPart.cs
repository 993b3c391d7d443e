// Stand-in for CDO's body parts (CDOSYS, Windows only): CDO.IBodyPart and CDO.IBodyParts over a MimeKit entity.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MimeKit;

namespace CDO
{
    public class BodyPart : IBodyPart
    {
        private MimeEntity entity;
        private HeaderList messageHeaders;

        public BodyPart(MimeEntity entity, HeaderList messageHeaders)
        {
            this.entity = entity;
            this.messageHeaders = messageHeaders;
        }

        public IBodyParts BodyParts
        {
            get { return new BodyParts(entity as Multipart); }
        }

        public ADODB.Fields Fields
        {
            get
            {
                List<Header> headers = new List<Header>();
                if (messageHeaders != null)
                {
                    headers.AddRange(messageHeaders);
                }
                headers.AddRange(entity.Headers);
                return new ADODB.HeaderFields(headers);
            }
        }

        public string ContentTransferEncoding
        {
            get { return entity.Headers[HeaderId.ContentTransferEncoding]; }
            set { entity.Headers[HeaderId.ContentTransferEncoding] = value; }
        }

        public string ContentMediaType
        {
            get { return entity.ContentType.MimeType.ToLowerInvariant(); }
            set { entity.Headers[HeaderId.ContentType] = value; }
        }

        public string Charset
        {
            get { return entity.ContentType.Charset; }
            set { entity.ContentType.Charset = value; }
        }

        public string FileName
        {
            get { return entity.ContentDisposition != null && entity.ContentDisposition.FileName != null ? entity.ContentDisposition.FileName : entity.ContentType.Name; }
        }

        public string ContentClass
        {
            get { return entity.Headers["Content-Class"]; }
            set { entity.Headers["Content-Class"] = value; }
        }

        public void SaveToFile(string FileName)
        {
            using (FileStream file = File.Create(FileName))
            {
                MimePart part = entity as MimePart;
                if (part != null)
                {
                    part.Content.DecodeTo(file);
                }
                else
                {
                    entity.WriteTo(file, true);
                }
            }
        }
    }

    /// <summary>
    /// This collection only counts and enumerates, with no Add, Delete or DeleteAll as CDO's
    /// IBodyParts has.
    /// </summary>
    public class BodyParts : IBodyParts
    {
        private List<BodyPart> parts = new List<BodyPart>();

        public BodyParts(Multipart multipart)
        {
            if (multipart != null)
            {
                foreach (MimeEntity child in multipart)
                {
                    parts.Add(new BodyPart(child, null));
                }
            }
        }

        public int Count
        {
            get { return parts.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return parts.GetEnumerator();
        }
    }
}
