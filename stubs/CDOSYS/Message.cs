// Stand-in for the COM class CDO.Message (CDOSYS, Windows only): a message read from an ADODB.Stream,
// parsed by MimeKit. DataSource is the message itself, as in CDO.
using System;
using MimeKit;
using MimeKit.Utils;

namespace CDO
{
    public class Message
    {
        private static DateTime BadDate = new DateTime(1899, 12, 30);

        private MimeMessage mime;
        private ADODB.Stream source;

        public Message DataSource
        {
            get { return this; }
        }

        /// <summary>
        /// InterfaceName is ignored and Source is always cast to ADODB.Stream, whereas CDO reads
        /// InterfaceName to learn what kind of object Source is.
        /// </summary>
        public void OpenObject(object Source, string InterfaceName)
        {
            source = (ADODB.Stream)Source;
            source.Content.Position = 0;
            mime = MimeMessage.Load(source.Content);
        }

        public void Save()
        {
            source.Content.SetLength(0);
            mime.WriteTo(source.Content);
        }

        public string Subject { get { return mime.Subject ?? ""; } }
        public string TextBody { get { return mime.TextBody ?? ""; } }
        public string HTMLBody { get { return mime.HtmlBody ?? ""; } }
        public string To { get { return mime.Headers[HeaderId.To] ?? ""; } }
        public string CC { get { return mime.Headers[HeaderId.Cc] ?? ""; } }
        public string BCC { get { return mime.Headers[HeaderId.Bcc] ?? ""; } }
        public string From { get { return mime.Headers[HeaderId.From] ?? ""; } }
        public string ReplyTo { get { return mime.Headers[HeaderId.ReplyTo] ?? ""; } }

        public DateTime SentOn
        {
            get { return LocalDate(mime.Headers[HeaderId.Date]); }
        }

        public DateTime ReceivedTime
        {
            get
            {
                string received = mime.Headers[HeaderId.Received];
                return LocalDate(received == null ? null : received.Substring(received.LastIndexOf(';') + 1));
            }
        }

        public IBodyPart BodyPart
        {
            get { return new BodyPart(mime.Body, mime.Headers); }
        }

        private static DateTime LocalDate(string text)
        {
            DateTimeOffset date;
            if (text == null || !DateUtils.TryParse(text, out date))
            {
                return BadDate;
            }
            return date.LocalDateTime;
        }
    }
}
