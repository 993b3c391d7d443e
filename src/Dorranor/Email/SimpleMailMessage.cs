/*
 * Holds one mail message as plain public fields with no behaviour: header strings, HTML and text
 * bodies, sent and received times, each address header both as a string and as a string array, and
 * attachments in two forms.
 */
using System;
using System.Data;

namespace Dorranor.Email
{
    public class SimpleMailMessage
    {
        public string XSender;
        public string XReceiver;
        public string Subject;
        public string HTMLBody;
        public string TextBody;
        public string BCC;
        public string CC;
        public string To;
        public string From;
        public string ReplyTo;
        public string ReturnPath;
        public DateTime ReceivedTime;
        public DateTime SentOn;
        public string[] BCCAddress;
        public string[] CCAddress;
        public string[] ToAddress;
        public string[] FromAddress;
        public string[] ReplyToAddress;
        public string[] ReturnPaths;
        public DataTable AttachmentsTable;
        public string[][] Attachments;
    }
}
