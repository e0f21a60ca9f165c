using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using System.IO;
using System.Net.Mime;
using System.Data.SQLite;

using OpenPop.Pop3;
using OpenPop.Mime;




namespace PopImagesParserNET
{
    class ParamThread
    {



        private void test()
        {

        }

    }

    public class PopReceiver
    {
        private Form1 form1;

        private string errorMessage = "";
        private Pop3Client client = null;

        public PopReceiver(Form1 form1)
        {
            this.form1 = form1;
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        public List<string> getImagesNames(List<Message> messages, string storePath)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < messages.Count; i++)
            {

                Message message = messages[i];
                System.Net.Mime.ContentType contentType1 = messages[i].Headers.ContentType;
                List<MessagePart> attachments = message.FindAllAttachments();
                int c = 0;
                for (int j = 0; j < attachments.Count; j++)
                {
                    MessagePart x = attachments[j];
                    System.Net.Mime.ContentType contentType = x.ContentType;


                    // Attachments whose media type does not contain "image" are skipped and do not
                    // advance the fallback counter c.
                    if (!contentType.MediaType.Contains("image"))
                    {
                        continue;
                    }

                    string name = contentType.Name;
                    if (name != null)
                    {
                        // Only the last path segment of the declared name is kept, so a name
                        // carrying directories still saves directly inside storePath.
                        name = Path.GetFileName(name);
                    }
                    // Empty names and the dot entries cannot serve as file names, so they get a
                    // generated name instead.
                    if (name == null || name == "" || name == "." || name == "..")
                    {
                        // c restarts at zero for every message, so two messages with unnamed
                        // images both produce test1.jpg and the later save overwrites the earlier
                        // file.
                        c++;
                        name = "test" + Convert.ToString(c) + ".jpg";
                    }

                    Console.WriteLine("Image found name:" + contentType.Name + " isAttachment:" + x.IsAttachment);

                    FileInfo file = new FileInfo(storePath + "/" + name);
                    x.Save(file);
                    names.Add(name);
                }


            }
            return names;

        }

        // Retrieves all messages from the connected POP3 account, deleting each from the server.
        // Returns a List with OpenPop.NET.Message as type.

        public List<Message> FetchAllMessages()
        {
            if (client.Connected)
            {

                int count = client.GetMessageCount();
                Console.WriteLine("total messages" + count);
                List<Message> allMessages = new List<Message>(count);

                // A stop request made before the loop starts is consumed here, and an empty list
                // is returned.
                if (form1.stopThread)
                {
                    form1.stopThread = false;
                    return allMessages;
                }

                Console.WriteLine("Messages Found total:" + Convert.ToString(count));


                // POP3 message numbers start at 1, so the loop runs from 1 to count inclusive.
                for (int i = 1; i <= count; i++)
                {

                    // The stop flag is reset when it is read, so one request ends only one fetch;
                    // messages fetched before the stop stay in the returned list.
                    if (form1.stopThread)
                    {
                        form1.stopThread = false;
                        break;
                    }

                    string message_uid = client.GetMessageUid(i);
                    Console.WriteLine("Msg UID" + message_uid);
                    Message message = client.GetMessage(i);
                    // Deletion takes effect only when the POP3 session ends normally; until then
                    // the message is only marked for deletion.
                    client.DeleteMessage(i);


                    form1.SetText("Message fetched " + Convert.ToString(i) + "/" + Convert.ToString(count) +
                        " Subject:" + message.Headers.Subject);
                    allMessages.Add(message);
                }



                return allMessages;


            }
            else
            {
                Console.WriteLine("Client not connected");
                return new List<Message>();
            }

        }

        // Connects to an email account.
        public bool connectToEmail(
                string hostname, int port,
                   bool ssl, string username,
                   string pass, bool recent
            )
        {

            Pop3Client popClient = new Pop3Client();
            // The client is stored before connecting, so a failed connect leaves FetchAllMessages
            // a client that reports not connected.
            client = popClient;
            // Connect to the server
            try
            {

                popClient.Connect(hostname, port, ssl);

                // Authenticate ourselves towards the server
                if (recent) //To fetch only recent messages
                {
                    // Prefixing the user name with "recent:" asks the server for recent messages
                    // only.
                    popClient.Authenticate("recent:" + username, pass);
                }
                else
                {
                    popClient.Authenticate(username, pass);
                }

            }
            catch (Exception ex)
            {
                // The caller reads the failure reason through ErrorMessage.
                errorMessage = ex.Message;
                return false;
            }


            return true;
        }



    }
}
