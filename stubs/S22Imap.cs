// Stand-in for the S22.Imap library, which no package registry serves: only the members that the
// S22 receiver calls, handing the work on to MailKit's ImapClient and MimeKit.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using MailKit;
using MailKit.Search;
using MimeKit;

namespace S22.Imap
{
    public enum AuthMethod
    {
        Login
    }

    public class SearchCondition
    {
        internal SearchQuery Query { get; private set; }

        public static SearchCondition All()
        {
            return new SearchCondition { Query = SearchQuery.All };
        }

        public static SearchCondition Unseen()
        {
            return new SearchCondition { Query = SearchQuery.NotSeen };
        }
    }

    public class ImapClient
    {
        private readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();

        // Connects and logs in at once; a failure throws.
        public ImapClient(string hostname, int port, string username, string password, AuthMethod method, bool ssl)
        {
            // The Gmail stand-in serves a self-signed certificate.
            client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            client.Connect(hostname, port, ssl);
            client.Authenticate(username, password);
            DefaultMailbox = "INBOX";
        }

        public string DefaultMailbox { get; private set; }

        public IEnumerable<string> ListMailboxes()
        {
            return client.GetFolders(client.PersonalNamespaces[0]).Select(folder => folder.FullName).ToList();
        }

        public IEnumerable<uint> Search(SearchCondition criteria, string mailbox)
        {
            return Open(mailbox, FolderAccess.ReadOnly).Search(criteria.Query).Select(uid => uid.Id).ToList();
        }

        // The message is fetched with BODY.PEEK[] and marked \Seen only when seen is true.
        public MailMessage GetMessage(uint uid, bool seen = true, string mailbox = null)
        {
            IMailFolder folder = Open(mailbox ?? DefaultMailbox, seen ? FolderAccess.ReadWrite : FolderAccess.ReadOnly);
            MimeMessage message = folder.GetMessage(new UniqueId(uid));
            if (seen)
                folder.AddFlags(new UniqueId(uid), MessageFlags.Seen, true);
            MailMessage mail = new MailMessage { Subject = message.Subject };
            foreach (MimePart part in message.Attachments.OfType<MimePart>())
            {
                MemoryStream data = new MemoryStream();
                part.Content.DecodeTo(data);
                data.Position = 0;
                mail.Attachments.Add(new Attachment(data, part.FileName, part.ContentType.MimeType));
            }
            return mail;
        }

        private IMailFolder Open(string mailbox, FolderAccess access)
        {
            IMailFolder folder = client.GetFolder(mailbox);
            if (!folder.IsOpen || folder.Access < access)
                folder.Open(access);
            return folder;
        }
    }
}
