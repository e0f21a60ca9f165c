// Stand-in for the OpenPop.NET library (POP3 client and MIME parser), which no package registry
// serves: only the members that PopReceiver calls, handing the work on to MailKit and MimeKit.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace OpenPop.Pop3
{
    public class Pop3Client
    {
        private readonly MailKit.Net.Pop3.Pop3Client client = new MailKit.Net.Pop3.Pop3Client();

        public Pop3Client()
        {
            // The Gmail stand-in serves a self-signed certificate.
            client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
        }

        public bool Connected
        {
            get { return client.IsConnected; }
        }

        public void Connect(string hostname, int port, bool useSsl)
        {
            client.Connect(hostname, port, useSsl);
        }

        public void Authenticate(string username, string password)
        {
            client.Authenticate(username, password);
        }

        public int GetMessageCount()
        {
            return client.Count;
        }

        // POP3 numbers messages from 1, MailKit from 0.
        public string GetMessageUid(int messageNumber)
        {
            return client.GetMessageUid(messageNumber - 1);
        }

        public OpenPop.Mime.Message GetMessage(int messageNumber)
        {
            return new OpenPop.Mime.Message(client.GetMessage(messageNumber - 1));
        }

        public void DeleteMessage(int messageNumber)
        {
            client.DeleteMessage(messageNumber - 1);
        }
    }
}

namespace OpenPop.Mime
{
    public class Message
    {
        private readonly MimeMessage message;

        public Message(MimeMessage message)
        {
            this.message = message;
            Headers = new MessageHeader(message);
        }

        public MessageHeader Headers { get; private set; }

        public List<MessagePart> FindAllAttachments()
        {
            return message.Attachments.OfType<MimePart>().Select(part => new MessagePart(part)).ToList();
        }
    }

    public class MessageHeader
    {
        public MessageHeader(MimeMessage message)
        {
            Subject = message.Subject;
            ContentType = new System.Net.Mime.ContentType(message.Body.ContentType.MimeType);
        }

        public string Subject { get; private set; }

        public System.Net.Mime.ContentType ContentType { get; private set; }
    }

    public class MessagePart
    {
        private readonly MimePart part;

        public MessagePart(MimePart part)
        {
            this.part = part;
            // Only the MIME type and the name parameter are copied, so charset and all other
            // parameters are dropped, unlike OpenPop, whose ContentType keeps every parameter of
            // the part's header.
            ContentType = new System.Net.Mime.ContentType(part.ContentType.MimeType) { Name = part.ContentType.Name };
        }

        public System.Net.Mime.ContentType ContentType { get; private set; }

        public bool IsAttachment
        {
            get { return part.IsAttachment; }
        }

        public void Save(FileInfo file)
        {
            using (FileStream stream = file.Create())
                part.Content.DecodeTo(stream);
        }
    }
}
