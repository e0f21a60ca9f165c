/*
 * Receives image attachments over IMAP through the ImapX library and writes them to a folder,
 * reporting progress on Form1. A connect call (connectToEmail or connect) must run first. It
 * stores the ImapClient in the client field that later methods check, then logs in.
 * fetchAttachmentUids or FetchAllMessages then runs a Gmail X-GM-RAW search for messages with
 * attachments, and getImagesNames downloads each given message, saves its image attachments and
 * returns their file names. Cancellation works through form1.stopThread, which the loop polls and
 * resets; connect failures are kept in errorMessage for getErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ImapX;
using System.IO;

namespace PopImagesParserNET
{
    class IMapReceiver : IReceiver
    {

        private Form1 form1 = null;
        private ImapClient client = null;
        /// <summary>
        /// Set only by the connect methods when they fail. It keeps the last failure text and is
        /// not cleared on success.
        /// </summary>
        private String errorMessage;

        public IMapReceiver(Form1 form1)
        {
            this.form1 = form1;
        }


       
        /// <summary>
        /// The client is stored in the field before Connect. So even after a failed connect, later
        /// calls see a non-null client and fall back on their IsConnected and IsAuthenticated
        /// checks. Connect and Login failures are caught separately so the message says which step
        /// failed.
        /// </summary>
        bool IReceiver.connectToEmail(String hostname, int port, bool ssl, String username, String pass,bool recent)
        {
          
            ImapClient imClient = null;
            if (ssl == false)
            {
               imClient = new ImapClient(hostname, false);

            }
            else
            {
                Console.WriteLine("using ssl");
                imClient = new ImapClient(hostname, true);
            }

            this.client = imClient;
            try
            {
                imClient.Connect();
            }
            catch (Exception)
            {
                this.errorMessage = "Failed to connect to "+hostname+" useSSL:"+ssl;
                return false;
            }

            try
            {
                imClient.Login(username, pass);
            }
            catch (Exception e)
            {
                this.errorMessage = "Check internet connectivity or Invalid username or password provided." + e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each entry of messages must be an ImapX Message, or the cast below throws
        /// InvalidCastException. Returns null when there is no authenticated client.
        /// </summary>
        List<String> IReceiver.getImagesNames(List<Object> messages, String storePath)
        {
            if (this.client==null)
                return null;

            if (!this.client.IsAuthenticated)
                return null;


            List<String> selectedImages = new List<String>();
            int cnt = 0;
            int fetchCount = messages.Count;
            int imageCount = 0;
            foreach (Object message in messages)
            {
                // The flag is cleared here so the next run starts uncancelled. The names gathered
                // so far are still returned.
                if (form1.stopThread)
                {
                    form1.stopThread = false;
                    break;
                }

                Message emailMessage = (Message)message;
                cnt++;
                     // The progress text is built once per message and reused for each of its
                     // attachments; message 2 of 5 shows "2/5".
                     String progress = "Fetching attachment " + Convert.ToString(cnt) + "/" + Convert.ToString(fetchCount);
                     // Headers and body are fetched explicitly because the fetch methods turn off
                     // automatic body download on access.
                     emailMessage.Download(ImapX.Enums.MessageFetchMode.Headers | ImapX.Enums.MessageFetchMode.Body, false);
                        
                 
                Attachment[] attachments = emailMessage.Attachments;
                for (int i = 0; i < attachments.Count<Attachment>(); i++)
                {
                    // The flag stays set, so the check at the top of the outer loop ends it too.
                    if (form1.stopThread)
                    {
                        break;
                    }
                    Attachment attachment = attachments[i];
                    // This is a substring test on the media type, so any type containing "image",
                    // such as image/png, counts.
                    if (attachment.ContentType.MediaType.Contains("image"))
                    {

                         attachment.Download();
                         form1.SetText("Attachment found:" + attachment.FileName + "  " + progress);
                        Console.WriteLine("Attachment name" + attachment.FileName);
                        String fileName = attachment.FileName;
                        // GetFileName drops any directory part, so "a/b.jpg" is saved as "b.jpg"
                        // inside storePath. A null name becomes "".
                        fileName = System.IO.Path.GetFileName((fileName ?? "").Trim());
                        // imageCount counts every image, named or not. An unnamed image that is
                        // the third image overall is saved as test3.jpg.
                        imageCount++;
                        if (fileName == null || fileName == "")
                            fileName = "test" + imageCount + ".jpg";
                        
                        
                        byte[] fileData = attachment.FileData;
                        // WriteAllBytes replaces an existing file, so images with the same name
                        // overwrite each other.
                        File.WriteAllBytes(storePath + "/" + fileName, fileData);

                        // The list holds the name used on disk.
                        selectedImages.Add(fileName);
                    }
                }

            }

            return selectedImages;
           
        }

        List<Object> IReceiver.FetchAllMessages(List<long> uids)
        {
            return null;
        }

        /// <summary>
        /// Searches only the Inbox with the Gmail X-GM-RAW extension, and wraps each message as
        /// Object for getImagesNames.
        /// </summary>
        List<Object> IReceiver.FetchAllMessages()
        {
            if (this.client==null)
                return null;

            if (!client.IsConnected || !client.IsAuthenticated)
            {
                form1.SetText("Client is not connected");
                return null;
            }

            form1.SetText("Successfully connected...");
            // Turns off body download on property access, so reading a message does not start a
            // fetch by itself.
            client.Behavior.AutoDownloadBodyOnAccess = false;
            client.Behavior.MessageFetchMode = ImapX.Enums.MessageFetchMode.Full;
            ImapX.Collections.CommonFolderCollection folders = client.Folders;
            
            form1.SetText("Download Messages Uids, Please be patient...");
            ImapX.Message[] all = folders.Inbox.Search("X-GM-RAW \"(has:attachment)\"", ImapX.Enums.MessageFetchMode.Full);
            form1.SetText("Messages with attachments found:" + all.Count<ImapX.Message>());

            List<Object> objs = new List<Object>();
            foreach(ImapX.Message ob in all)
            {
                objs.Add(ob);
            }
            return objs;
        }
        String IReceiver.getErrorMessage()
        {
            return errorMessage;
        }

        



        /// <summary>
        /// Follows the same steps as connectToEmail, exposed as a public method on the class.
        /// </summary>
        public bool connect(String hostname, int port, bool ssl, String username, String pass, bool recent)
        {
            ImapClient imClient = null;
            if (ssl == false)
            {
                imClient = new ImapClient(hostname, false);
            }
            else
            {
                Console.WriteLine("using ssl");
                imClient = new ImapClient(hostname, true);
            }

            this.client = imClient;
            try
            {
                imClient.Connect();
            }
            catch (Exception)
            {
                this.errorMessage = "Failed to connect to " + hostname + " useSSL:" + ssl;
                return false;
            }

            try
            {
                imClient.Login(username, pass);
            }
            catch (Exception e)
            {
                this.errorMessage = "Check internet connectivity or Invalid username or password provided." + e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Picks a folder from the form's mailbox text and returns the UIDs of the messages with
        /// attachments found there. Returns null when the client is missing or not logged in.
        /// </summary>
        public List<long> fetchAttachmentUids()
        {
            if (this.client==null)
                return null;

            if (!client.IsConnected || !client.IsAuthenticated)
            {
                form1.SetText("Client is not connected");
                return null;
            }
            form1.SetText("Successfully connected...");
            client.Behavior.AutoDownloadBodyOnAccess = false;
            client.Behavior.MessageFetchMode = ImapX.Enums.MessageFetchMode.Full;
            form1.SetText("Downloading messages Uids, please be patient...");

            String mailBox = form1.getMailBox().ToLower();

            // Inbox is kept when the text matches none of the keywords. The checks run in order,
            // so text containing both "inbox" and "sent" picks Inbox.
            ImapX.Folder toUse = client.Folders.Inbox;
            if (mailBox.Contains("inbox"))
            {
                toUse = client.Folders.Inbox;
            }
            else if(mailBox.Contains("draft"))
            {
                toUse = client.Folders.Drafts;
            }
            else if (mailBox.Contains("trash"))
            {
                toUse = client.Folders.Trash;
            }
            else if (mailBox.Contains("all"))
            {
                toUse = client.Folders.All;
            }
            else if (mailBox.Contains("sent"))
            {
                toUse = client.Folders.Sent;
            }
            else if (mailBox.Contains("spam"))
            {
                toUse = client.Folders["Spam"];
            }

            
            
            // Any subfolder whose lowercase name contains the mailbox text overrides the choice
            // above. The break leaves only the inner loop, so when several top-level folders have
            // a match, the last one scanned wins.
            foreach(ImapX.Folder folder in client.Folders)
            {

                if(folder.HasChildren)
                {
                    
                    foreach(ImapX.Folder subFolder in folder.SubFolders)
                    {
                        
                        if(subFolder.Name.ToLower().Contains(mailBox))
                        {
                            toUse = subFolder;
                            break;
                        }
                    }
                }
            }
            bool seen = form1.getSeenCheckBoxValue();
            
            ImapX.Message[] all = null;
            // Backslashes, double quotes and line breaks are removed so the mailbox text cannot
            // end the quoted X-GM-RAW string or the command line.
            String searchBox = mailBox.Replace("\\", "").Replace("\"", "").Replace("\r", "").Replace("\n", "");
            // A checked seen box limits the search to unread messages in that mailbox. Otherwise
            // every message with an attachment in the chosen folder is taken.
            if (seen)
            {
                all  =  toUse.Search("X-GM-RAW \"(has:attachment in:" + searchBox + " is:unread)\"", ImapX.Enums.MessageFetchMode.Full);
            }
            else
            {

                all = toUse.Search("X-GM-RAW \"(has:attachment)\"", ImapX.Enums.MessageFetchMode.Full);
            }

            form1.SetText("Messages with attachments found:" + all.Count<ImapX.Message>());

            List<long> objs = new List<long>();
            foreach(ImapX.Message ob in all)
            {
                objs.Add(ob.UId);
            }

            return objs;
        }

        /// <summary>
        /// Requires a prior connect call; with no client this throws NullReferenceException.
        /// </summary>
        public void close()
        {
            client.Dispose();
        }
        
    }
}
