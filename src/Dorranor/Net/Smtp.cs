/*
 * Pulls the bare addresses out of an address-header text with MimeKit, dropping display names;
 * blank text or the empty path "<>" gives an empty array without parsing.
 */
using System.Collections.Generic;
using MimeKit;

namespace Dorranor.Net
{
    public class Smtp
    {
        public static string[] ParseMimeEmailAddresses(string text)
        {
            List<string> addresses = new List<string>();
            if (text.Trim().Length > 0 && text.Trim() != "<>")
            {
                foreach (MailboxAddress mailbox in InternetAddressList.Parse(text).Mailboxes)
                {
                    addresses.Add(mailbox.Address);
                }
            }
            return addresses.ToArray();
        }
    }
}
