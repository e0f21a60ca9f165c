// Stand-in for the ImapX library, which no package registry serves: only the members that
// IMapReceiver calls, handing the work on to MailKit's ImapClient and MimeKit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailKit;
using MailKit.Net.Imap;
using MimeKit;

namespace ImapX
{
    public class ImapClient
    {
        private readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();
        private readonly string host;
        private readonly bool useSsl;

        public ImapClient(string host, bool useSsl)
        {
            this.host = host;
            this.useSsl = useSsl;
            Behavior = new ClientBehavior();
            // The Gmail stand-in serves a self-signed certificate.
            client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
        }

        public ClientBehavior Behavior { get; private set; }

        public bool IsConnected
        {
            get { return client.IsConnected; }
        }

        public bool IsAuthenticated
        {
            get { return client.IsAuthenticated; }
        }

        public Collections.CommonFolderCollection Folders
        {
            get
            {
                IList<IMailFolder> all = client.GetFolders(client.PersonalNamespaces[0]);
                return new Collections.CommonFolderCollection(all.Select(folder => new Folder(folder, all)).ToList());
            }
        }

        public void Connect()
        {
            client.Connect(host, useSsl ? 993 : 143, useSsl);
        }

        public void Login(string login, string password)
        {
            client.Authenticate(login, password);
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }

    /// <summary>
    /// In this stub AutoDownloadBodyOnAccess and MessageFetchMode are only stored and never read,
    /// while ImapX acts on them when it loads messages.
    /// </summary>
    public class ClientBehavior
    {
        public bool AutoDownloadBodyOnAccess { get; set; }

        public Enums.MessageFetchMode MessageFetchMode { get; set; }
    }

    public class Folder
    {
        private readonly IMailFolder folder;
        private readonly IList<IMailFolder> all;

        public Folder(IMailFolder folder, IList<IMailFolder> all)
        {
            this.folder = folder;
            this.all = all;
        }

        internal IMailFolder Mailbox
        {
            get { return folder; }
        }

        public string Name
        {
            get { return folder.Name; }
        }

        public bool HasChildren
        {
            get { return SubFolders.Any(); }
        }

        public IEnumerable<Folder> SubFolders
        {
            get { return all.Where(child => child.FullName == folder.FullName + folder.DirectorySeparator + child.Name).Select(child => new Folder(child, all)); }
        }

        // The query goes to the server as it is, after UID SEARCH.
        public Message[] Search(string query, Enums.MessageFetchMode mode)
        {
            folder.Open(FolderAccess.ReadOnly);
            return ((ImapFolder)folder).Search(query).UniqueIds.Select(uid => new Message(folder, uid)).ToArray();
        }
    }

    public class Message
    {
        private readonly IMailFolder folder;
        private readonly UniqueId uid;

        public Message(IMailFolder folder, UniqueId uid)
        {
            this.folder = folder;
            this.uid = uid;
        }

        public long UId
        {
            get { return uid.Id; }
        }

        public Attachment[] Attachments { get; private set; }

        /// <summary>
        /// In this stub mode and reloadHeaders are ignored: every call fetches the whole message
        /// again and always returns true, whereas ImapX downloads only what the mode asks for and
        /// reports failure through its result.
        /// </summary>
        public bool Download(Enums.MessageFetchMode mode, bool reloadHeaders)
        {
            if (!folder.IsOpen)
                folder.Open(FolderAccess.ReadOnly);
            MimeMessage message = folder.GetMessage(uid);
            Attachments = message.Attachments.OfType<MimePart>().Select(part => new Attachment(part)).ToArray();
            return true;
        }
    }

    public class Attachment
    {
        private readonly MimePart part;

        public Attachment(MimePart part)
        {
            this.part = part;
            ContentType = new System.Net.Mime.ContentType(part.ContentType.MimeType);
        }

        public System.Net.Mime.ContentType ContentType { get; private set; }

        public string FileName
        {
            get { return part.FileName; }
        }

        public byte[] FileData { get; private set; }

        public void Download()
        {
            MemoryStream data = new MemoryStream();
            part.Content.DecodeTo(data);
            FileData = data.ToArray();
        }
    }
}

namespace ImapX.Collections
{
    public class CommonFolderCollection : IEnumerable<Folder>
    {
        private readonly List<Folder> all;

        public CommonFolderCollection(List<Folder> all)
        {
            this.all = all;
        }

        public Folder Inbox { get { return Special(FolderAttributes.Inbox); } }
        public Folder Drafts { get { return Special(FolderAttributes.Drafts); } }
        public Folder Trash { get { return Special(FolderAttributes.Trash); } }
        public Folder All { get { return Special(FolderAttributes.All); } }
        public Folder Sent { get { return Special(FolderAttributes.Sent); } }

        public Folder this[string name]
        {
            get { return all.FirstOrDefault(folder => folder.Name == name); }
        }

        private Folder Special(FolderAttributes attribute)
        {
            return all.FirstOrDefault(folder => folder.Mailbox.Attributes.HasFlag(attribute));
        }

        // Only the top-level folders; the others are reached through SubFolders.
        public IEnumerator<Folder> GetEnumerator()
        {
            return all.Where(folder => folder.Mailbox.FullName.IndexOf(folder.Mailbox.DirectorySeparator) < 0).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace ImapX.Enums
{
    [Flags]
    public enum MessageFetchMode
    {
        Headers = 1,
        Body = 2,
        Full = Headers | Body
    }
}
