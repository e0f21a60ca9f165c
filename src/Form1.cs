/*
 * Downloads mail from a POP3 or IMAP account, saves each image attachment into a chosen folder,
 * and lists, reports and records the saved files per user. Start reads the form's settings and
 * runs receive on a background thread, which picks a receiver by the combo box index, fetches
 * messages, saves images and hands each saved name to createNewImageListItem. Worker code changes
 * the controls through onUi, which moves the change onto the UI thread. The public stopThread flag
 * is shared between the Stop button and PopReceiver.FetchAllMessages, which polls it between
 * messages and clears it when it stops. When receive ends or throws, the report is closed and
 * Start is enabled again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using System.IO;
using System.Net.Mime;
using System.Data.SQLite;
using System.Threading;

using OpenPop.Pop3;
using OpenPop.Mime;
using Message = OpenPop.Mime.Message;




namespace PopImagesParserNET
{
    class ParamThread
    {



        private void test()
        {

        }

    }

    /// <summary>
    /// Wraps one Pop3Client. connectToEmail must run first, because FetchAllMessages uses client
    /// without a null check, and its messages then go to getImagesNames to be written to disk. It
    /// reports progress through the form and reads the form's stop flag.
    /// </summary>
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

        /// <summary>
        /// Saves every attachment whose media type contains "image" into storePath, so "image/png"
        /// and "image/jpeg" pass and "application/pdf" does not. It returns the saved file names in
        /// order. Two attachments with the same name map to the same path, and that name is
        /// returned twice.
        /// </summary>
        public List<string> getImagesNames(List<Message> messages, string storePath)
        {
            List<string> names = new List<string>();
            int c = 0;
            for (int i = 0; i < messages.Count; i++)
            {

                Message message = messages[i];
                List<MessagePart> attachments = message.FindAllAttachments();
                for (int j = 0; j < attachments.Count; j++)
                {
                    MessagePart attachment = attachments[j];
                    System.Net.Mime.ContentType contentType = attachment.ContentType;


                    if (!contentType.MediaType.Contains("image"))
                    {
                        continue;
                    }

                    string name = contentType.Name;
                    if (name != null)
                    {
                        // GetFileName keeps only the last path segment, so a name like "a/b.png"
                        // is saved as "b.png" directly in storePath.
                        name = Path.GetFileName(name);
                    }
                    // An empty, "." or ".." name cannot name a file inside storePath, so a
                    // generated name replaces it.
                    if (name == null || name == "" || name == "." || name == "..")
                    {
                        // c counts across all messages, so unnamed images of two messages get
                        // test1.jpg and test2.jpg.
                        c++;
                        name = "test" + Convert.ToString(c) + ".jpg";
                    }

                    Console.WriteLine("Image found name:" + contentType.Name + " isAttachment:" + attachment.IsAttachment);

                    FileInfo file = new FileInfo(storePath + "/" + name);
                    attachment.Save(file);
                    names.Add(name);
                }


            }
            return names;

        }

        // Retrieves all messages from the connected POP3 account, deleting each from the server.
        // Returns a List with OpenPop.NET.Message as type.

        public List<Message> FetchAllMessages()
        {
            // client stays null until connectToEmail has run, so calling this first throws.
            if (client.Connected)
            {

                int count = client.GetMessageCount();
                Console.WriteLine("total messages" + count);
                List<Message> allMessages = new List<Message>(count);

                // A stop requested before any download is consumed here, and an empty list is
                // returned.
                if (form1.stopThread)
                {
                    form1.stopThread = false;
                    return allMessages;
                }

                Console.WriteLine("Messages Found total:" + Convert.ToString(count));


                // POP3 message numbers run from 1 to count, so with count 3 the loop fetches 1, 2
                // and 3.
                for (int i = 1; i <= count; i++)
                {

                    if (form1.stopThread)
                    {
                        form1.stopThread = false;
                        // Breaking keeps the messages already fetched, so a stop after two of five
                        // returns those two.
                        break;
                    }

                    string message_uid = client.GetMessageUid(i);
                    Console.WriteLine("Msg UID" + message_uid);
                    Message message = client.GetMessage(i);
                    // Each message is marked for deletion right after it is downloaded, before it
                    // is added to the result.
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
            // client is assigned before connecting, so it refers to this client even when Connect
            // or Authenticate fails.
            client = popClient;
            // Connect to the server
            try
            {

                popClient.Connect(hostname, port, ssl);

                // Authenticate ourselves towards the server
                if (recent) //To fetch only recent messages
                {
                    // With recent set, the username is sent as "recent:" followed by the username.
                    popClient.Authenticate("recent:" + username, pass);
                }
                else
                {
                    popClient.Authenticate(username, pass);
                }

            }
            catch (Exception ex)
            {
                // Any connection or login failure becomes false, and its text is kept for the
                // caller to read through ErrorMessage.
                errorMessage = ex.Message;
                return false;
            }


            return true;
        }



    }

    public partial class Form1 : Form
    {
        /// <summary>
        /// Set by the Stop button and read on the worker thread. PopReceiver clears it when it
        /// stops.
        /// </summary>
        public bool stopThread = false;

        private DatabaseHelper db = new DatabaseHelper();
        private ReportWriter reportWriter = null;
        /// <summary>
        /// Stays -1 until Start looks up the user, so lookups and saves made before that use -1.
        /// </summary>
        private long userId = -1;

        public Form1()
        {
            InitializeComponent();
            receiverComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Invoke blocks the worker until the action has run on the UI thread. On the UI thread the
        /// action runs directly.
        /// </summary>
        private void onUi(Action action)
        {
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }

        public void SetText(String text)
        {
            onUi(() => statusLabel.Text = text);
        }

        /// <summary>
        /// Lists a saved image, writes its name to the report and records it in pop.db.
        /// </summary>
        public void createNewImageListItem(String name)
        {
            onUi(() => imageListBox.Items.Add(name));
            if (reportWriter != null)
                reportWriter.write(name);
            // The size is read from the saved file in the current folder, so the file must already
            // exist there.
            long size = new FileInfo(getPath() + "/" + name).Length;
            // A name and size pair that is already recorded is not saved again, so rerunning on
            // the same folder adds no second record. New records start with an empty comment.
            if (!db.findImage(name, size))
                db.saveImage(name, size, "", userId);
        }

        public ReportWriter getReportWriter()
        {
            return reportWriter;
        }

        public void setReportLabel(String text)
        {
            onUi(() => reportLabel.Text = text);
        }

        public String getMailBox()
        {
            return mailBoxTextBox.Text;
        }

        public bool getSeenCheckBoxValue()
        {
            return seenCheckBox.Checked;
        }

        public bool getMarkAsSeenCheckBoxValue()
        {
            return markAsSeenCheckBox.Checked;
        }

        public void setProgressBar(float percent)
        {
            onUi(() => progressBar.Value = (int)percent);
        }

        public String getPath()
        {
            return folderTextBox.Text;
        }

        public void closeReport()
        {
            if (reportWriter != null)
                reportWriter.close();
            // Clearing the field makes later createNewImageListItem calls skip the report.
            reportWriter = null;
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            // The folder is created first so the report file and the saved images have somewhere
            // to go.
            Directory.CreateDirectory(getPath());
            reportWriter = new ReportWriter(getPath() + "/report.txt");
            userId = db.getUserId(userTextBox.Text);
            emailLabel.Text = db.findEmail(userId);
            imageListBox.Items.Clear();
            pictureBox.ImageLocation = null;
            pictureBox.Image = null;
            commentTextBox.Text = "";
            reportLabel.Text = "";
            progressBar.Value = 0;
            stopThread = false;
            startButton.Enabled = false;

            // Settings are read here on the UI thread and passed into the thread as values.
            int choice = receiverComboBox.SelectedIndex;
            String host = hostTextBox.Text;
            int port = Convert.ToInt32(portTextBox.Text);
            bool ssl = sslCheckBox.Checked;
            String user = userTextBox.Text;
            String pass = passwordTextBox.Text;
            bool recent = recentCheckBox.Checked;
            Thread thread = new Thread(() =>
            {
                try
                {
                    receive(choice, host, port, ssl, user, pass, recent);
                }
                catch (Exception ex)
                {
                    SetText(ex.Message);
                }
                // These run whether receive returned or threw, because the catch shows the error
                // instead of letting it end the thread.
                closeReport();
                onUi(() => startButton.Enabled = true);
            });
            // A background thread does not keep the process running after the form closes.
            thread.IsBackground = true;
            thread.Start();
        }

        private void receive(int choice, String host, int port, bool ssl, String user, String pass, bool recent)
        {
            String folder = getPath();
            // Index 0 uses POP3, 1 uses IMapReceiver, 3 runs two steps, and any other index uses
            // S22.
            if (choice == 0)
            {
                PopReceiver pop = new PopReceiver(this);
                if (!pop.connectToEmail(host, port, ssl, user, pass, recent))
                {
                    SetText(pop.ErrorMessage);
                    return;
                }
                foreach (String name in pop.getImagesNames(pop.FetchAllMessages(), folder))
                    createNewImageListItem(name);
            }
            else if (choice == 3)
            {
                IMapReceiver imap = new IMapReceiver(this);
                if (!imap.connect(host, port, ssl, user, pass, recent))
                {
                    SetText(((IReceiver)imap).getErrorMessage());
                    return;
                }
                // The IMAP connection only collects attachment UIDs and is closed before a second
                // connection through S22 fetches those UIDs.
                List<long> uids = imap.fetchAttachmentUids();
                imap.close();
                IReceiver s22 = new S22(this);
                if (!s22.connectToEmail(host, port, ssl, user, pass, recent))
                {
                    SetText(s22.getErrorMessage());
                    return;
                }
                s22.FetchAllMessages(uids);
            }
            else
            {
                IReceiver receiver = choice == 1 ? (IReceiver)new IMapReceiver(this) : new S22(this);
                if (!receiver.connectToEmail(host, port, ssl, user, pass, recent))
                {
                    SetText(receiver.getErrorMessage());
                    return;
                }
                List<String> names = receiver.getImagesNames(receiver.FetchAllMessages(), folder);
                // S22 lists its images itself as it saves them.
                if (receiver is IMapReceiver)
                    foreach (String name in names)
                        createNewImageListItem(name);
            }
        }

        private void stopButton_Click(object sender, EventArgs e)
        {
            // Takes effect only where a receiver polls stopThread; the POP3 fetch checks it
            // between messages.
            stopThread = true;
        }

        private void imageListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null when Start clears the list or nothing is selected.
            if (imageListBox.SelectedItem == null)
                return;
            String name = (String)imageListBox.SelectedItem;
            pictureBox.ImageLocation = getPath() + "/" + name;
            // Comments are looked up by file name and the current userId.
            commentTextBox.Text = db.findComment(name, userId);
        }

        private void saveCommentButton_Click(object sender, EventArgs e)
        {
            if (imageListBox.SelectedItem == null)
                return;
            String name = (String)imageListBox.SelectedItem;
            // false means no record matched the name and user, so the comment was not stored.
            if (db.updateComment(commentTextBox.Text, name, userId))
                SetText("Comment saved for " + name);
            else
                SetText("Image not found in pop.db: " + name);
        }
    }
}
