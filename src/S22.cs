/*
 * Receives mail through the S22.Imap library, saves each message's image attachments into the
 * form's folder and builds a text report of mailbox counts. connectToEmail creates the logged-in
 * client that later calls use. FetchAllMessages with a UID list first picks a mailbox by the
 * form's text and writes totals and percentages through the form's ReportWriter. It then fetches
 * each listed message and hands it to getImage. The overload without a list walks the default
 * mailbox instead and closes the report. getImage keeps per-instance counters of image messages
 * and attachments and shows them under reportLabel on the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ImapX;
using ImapX.Collections;
using System.Windows.Forms;



namespace PopImagesParserNET
{
    class S22 : IReceiver
    {
        Form1 form1;
        /// <summary>
        /// The type is written with global:: because the class itself is named S22, which would
        /// otherwise hide the S22 namespace.
        /// </summary>
        private global::S22.Imap.ImapClient client=null;
        private String errorMessage="";

        /// <summary>
        /// These counters are never reset, so a second run on the same instance carries on from the
        /// first run's totals.
        /// </summary>
        private long imageMessageCount = 0;
        private long imageAttachmentCount = 0;


        /// <summary>
        /// FetchAllMessages fills this with the mailbox counts, and getImage adds the image
        /// counters to it for display.
        /// </summary>
        String reportLabel = "";

        public S22(Form1 form1)
        {
            this.form1 = form1;
        }


        bool IReceiver.connectToEmail(String hostname,int port,bool ssl, String username,String pass,bool recent)
        {
            try
            {
                // The client always uses port 993 with SSL and Login authentication. Connect and
                // login happen in this constructor, so their failures arrive as exceptions and
                // become errorMessage.
                client = new global::S22.Imap.ImapClient(hostname, 993, username, pass, global::S22.Imap.AuthMethod.Login,true);
            }
            catch (Exception ex)
            {
                errorMessage = "Error:"+ex.Message;
                return false;
            }
            if(client!=null)
                return true;
            else
                return false;

        }

        /// <summary>
        /// Each entry must be a System.Net.Mail.MailMessage. Each image attachment is written to
        /// storePath and added to the form's image list in the same pass.
        /// </summary>
        List<String> IReceiver.getImagesNames(List<Object> messages, String storePath)
        {
            List<String> selectedImages = new List<String>();    
            foreach (Object ob in messages)
            {
                System.Net.Mail.MailMessage message = (System.Net.Mail.MailMessage) ob;

                System.Net.Mail.AttachmentCollection attachments = message.Attachments;
               
                foreach(System.Net.Mail.Attachment file in attachments)
                {
                     if(file.ContentType.MediaType.Contains("image"))
                     {
                        
                     
                        String name = file.Name;
                        name = System.IO.Path.GetFileName((name ?? "").Trim());
                        // An image with no name gets a generated one, e.g. the third image
                        // becomes test3.jpg.
                        if (name == "")
                            name = "test" + Convert.ToString(selectedImages.Count + 1) + ".jpg";
                        // The list holds the name as written on disk.
                        selectedImages.Add(name);

                         // The cast requires ContentStream to be a MemoryStream; any other stream
                         // type throws InvalidCastException.
                         System.IO.MemoryStream memoryStream = (System.IO.MemoryStream) file.ContentStream; 
                                      
                        // FileMode.Create overwrites an existing file of the same name.
                        System.IO.FileStream fileStream = new System.IO.FileStream(storePath + "/" + name, System.IO.FileMode.Create,System.IO.FileAccess.Write,System.IO.FileShare.ReadWrite);
                        memoryStream.WriteTo(fileStream);
                        fileStream.Flush();
                        fileStream.Close(); 

                        form1.createNewImageListItem(name);
                     }
                }
            }
            return selectedImages;
        }

        /// <summary>
        /// Saves and counts every image attachment of a message; returns true when there was one.
        /// </summary>
        private bool getImage(Object ob,String storePath)
        {
            String label = reportLabel;
                System.Net.Mail.MailMessage message = (System.Net.Mail.MailMessage) ob;
                System.Net.Mail.AttachmentCollection attachments = message.Attachments;
                // Stays true until the first image. It lets imageMessageCount rise only once per
                // message, and its negation is the return value.
                bool isFirstAttachment = true;
                foreach(System.Net.Mail.Attachment file in attachments)
                {
                     if(file.ContentType.MediaType.Contains("image"))
                     {
                         if (isFirstAttachment)
                         {
                             isFirstAttachment = false;
                             imageMessageCount++;
                         }
                         imageAttachmentCount++; 
                         // The label is rebuilt from reportLabel each time rather than added to
                         // itself. After 2 messages and 5 images, it ends with "Messages with
                         // Image Attachment:2" and "Images Attachment count:5".
                         label = reportLabel+ "\r\n\r\nMessages with Image Attachment:"+Convert.ToString(imageMessageCount);
                         label = label + "\r\nImages Attachment count:" + Convert.ToString(imageAttachmentCount);
                         form1.setReportLabel(label);
                         
                         String name = file.Name;
                         name = System.IO.Path.GetFileName((name ?? "").Trim());
                         // An image with no name gets a generated one, e.g. the third image
                         // becomes test3.jpg.
                         if (name == "")
                             name = "test" + Convert.ToString(imageAttachmentCount) + ".jpg";
                         // Same MemoryStream requirement and overwrite behaviour as in
                         // getImagesNames.
                         System.IO.MemoryStream memoryStream=(System.IO.MemoryStream) file.ContentStream;
                         System.IO.FileStream fileStream = new System.IO.FileStream(storePath+"/"+name,System.IO.FileMode.Create,System.IO.FileAccess.Write,System.IO.FileShare.ReadWrite);
                         memoryStream.WriteTo(fileStream);
                         fileStream.Flush();
                         fileStream.Close(); 

                         form1.createNewImageListItem(name);
                     }
                }
            return !isFirstAttachment;
        }
        



        /// <summary>
        /// Writes the mailbox summary to the report, then fetches each message in attUids. Images
        /// are saved to disk as each message arrives.
        /// </summary>
        List<Object> IReceiver.FetchAllMessages(List<long> attUids)
        {
            ReportWriter writer = form1.getReportWriter();
            IEnumerable<String> mailboxes = client.ListMailboxes();
            form1.SetText("Total number of boxes found:" + mailboxes.Count<String>());
           
            String mailBox = form1.getMailBox();
            String sel = "";
            // The first mailbox whose name contains the form's text, ignoring case, is chosen.
            // Empty text matches the first mailbox listed.
            foreach(String box in mailboxes)
            {
                if(box.ToLower().Contains(mailBox.ToLower()))
                {
                    sel = box;
                    break;
                }
            }

            // With no match, the server's default mailbox is used after a message box that blocks
            // until it is dismissed.
            if(sel==null || sel=="")
            {
                    System.Windows.Forms.MessageBox.Show("Mail box is null, selecting default");
                    sel = client.DefaultMailbox;
            }

            
            this.reportLabel = "Report in progress:";

            form1.SetText("Fetching All Uids");
            IEnumerable<uint> allUids = client.Search(global::S22.Imap.SearchCondition.All(), sel);

            form1.SetText("Fetching unseen uids");
            IEnumerable<uint> unseenUids = client.Search(global::S22.Imap.SearchCondition.Unseen(), sel);

            // Seen is all minus unseen; 30 messages with 8 unseen gives 22 seen.
            long seenCount = (allUids.Count<uint>() - unseenUids.Count<uint>());
            long countAttachments = attUids.Count<long>();

            this.reportLabel = reportLabel+ "\r\nAll:" + Convert.ToString(allUids.Count<uint>());
            this.reportLabel = reportLabel+ "\r\nUnseen:" + Convert.ToString(unseenUids.Count<uint>());
            this.reportLabel = reportLabel+ "\r\nAttachments:" + Convert.ToString(countAttachments);

            form1.setReportLabel(this.reportLabel);

            writer.write("MailBox Used: " + sel.ToUpper());
            writer.write("Total Emails found in :"+ Convert.ToString(allUids.Count<uint>()));
            double percSeen = 0;
            double percUnSeen = 0;
            if(allUids.Count<uint>()!=0)
            {
                // The division is on integers before the result is stored in the double, so
                // 22*100/30 gives 73, not 73.33.
                percSeen = (seenCount * 100) / allUids.Count<uint>();
                percUnSeen = (unseenUids.Count<uint>() * 100) / allUids.Count<uint>();
            }
            writer.write("UnSeen Messages:" + Convert.ToString(unseenUids.Count<uint>()) + ", %Total:" + Convert.ToString(percUnSeen));
            writer.write("Seen Messages Count:" + Convert.ToString(seenCount) + ", %Total:" + Convert.ToString(percSeen));
            double percAttach = 0;
            if(allUids.Count<uint>()!=0)
            {
                // countAttachments is the length of attUids, so this is the share of listed UIDs
                // among all messages in the chosen mailbox.
                percAttach = (countAttachments * 100) / allUids.Count<uint>();
            }

            writer.write("Attachments Count:" + Convert.ToString(countAttachments) + ", %Total:" + Convert.ToString(percAttach));
            writer.write("\r\n**Images List(If any)**");


            form1.SetText("Fetching Messages.Please wait...");

            form1.SetText("Total Messages of interest:"+Convert.ToString(attUids.Count<long>()));


            List<Object> fetchedMessages = new List<Object>();
            int i = 0;
            foreach(long uid in attUids)
            {
                
                i++;
                if(form1.stopThread)
                {
                    form1.stopThread=false;
                    break;
                }
                
                // Read for every message, so changing the checkbox mid-run affects the messages
                // that follow.
                bool markread = form1.getMarkAsSeenCheckBoxValue();
                // The long UID is narrowed to uint, the type S22 uses for UIDs.
                uint u = (uint) uid;

                System.Console.WriteLine("Using box:" + sel);
                try
                {
                    System.Net.Mail.MailMessage message = null;
                    // A mailbox whose name contains "all mail" is passed explicitly; any other
                    // uses the overload without a mailbox argument.
                    if(sel.ToLower().Contains("all mail"))
                    {
                         message = client.GetMessage(u,markread,sel);
                    }
                    else
                    {
                         message = client.GetMessage(u, markread);
                    }
                    // Integer division again: message 1 of 3 gives 33, and the last one gives 100.
                    float percentCompleted = (i * 100) / attUids.Count<long>();
                    form1.setProgressBar(percentCompleted);
                    form1.SetText("Fetched message:" + Convert.ToString(i) + "/" + Convert.ToString(attUids.Count<long>())+" Subject:"+message.Subject);
                    
                    if(message.Attachments.Count<System.Net.Mail.Attachment>()>0)
                    {
                        this.getImage(message, form1.getPath());
                    }

                }
                catch(Exception e)
                {
                    // A failing message is logged to the console and skipped, so it does not end
                    // the run; i has already counted it.
                    System.Console.WriteLine("Ignoring attachment:" + e.Message);
                    System.Console.WriteLine("Error:" + e.StackTrace);
                    continue;

                }


            }

            // These totals include any images counted by earlier runs on this instance.
            writer.write("Messages with Image attachments:" + Convert.ToString(imageMessageCount));
            writer.write("Total Image attachments:"+Convert.ToString(imageAttachmentCount));
            
            form1.SetText("All messages Received");
            return fetchedMessages;

            
        }

        /// <summary>
        /// Walks the server's default mailbox rather than the form's selection. It fetches unseen
        /// or all messages depending on the seen checkbox and closes the report when done.
        /// </summary>
        List<Object> IReceiver.FetchAllMessages()
        {
            ReportWriter writer = form1.getReportWriter();
            

            String defaultMailBox = client.DefaultMailbox;

            form1.SetText("Fetching Messages.Please wait...");

            // The mailbox names are only printed to the console; the default mailbox is still the
            // one used.
            foreach (String box in client.ListMailboxes())
            {
                System.Console.WriteLine("mailbox found:" + box);
            }

            IEnumerable<uint> uids = null;
            if(form1.getSeenCheckBoxValue())
            {
                uids = client.Search(global::S22.Imap.SearchCondition.Unseen(), defaultMailBox);
                writer.write("Total Unseen messages in "+defaultMailBox + ":" + Convert.ToString(uids.Count<uint>()));
            }
            else
            {
                uids = client.Search(global::S22.Imap.SearchCondition.All(), defaultMailBox);
                writer.write("Totat messages in " + defaultMailBox + ":" + Convert.ToString(uids.Count<uint>()));
            }

            form1.SetText("Total Messages Found:" + Convert.ToString(uids.Count<uint>()));


            List<Object> fetchedMessages = new List<Object>();
            int i = 0;
            foreach (uint uid in uids)
            {
                
                i++;
                if(form1.stopThread)
                {
                    form1.stopThread=false;
                    break;
                }
                
                bool markread = form1.getMarkAsSeenCheckBoxValue();
                // There is no try/catch here, so an exception while fetching one message ends the
                // method before closeReport runs.
                System.Net.Mail.MailMessage message = client.GetMessage(uid, markread, defaultMailBox);

                form1.SetText("Fetched message:" + Convert.ToString(i) + "/" + Convert.ToString(uids.Count<uint>())+" Subject:"+message.Subject);
                if(message.Attachments.Count<System.Net.Mail.Attachment>()>0)
                {
                    getImage(message, form1.getPath());
                }
            }


            // This overload closes the report itself; the UID-list overload does not.
            form1.closeReport();

            form1.SetText("All messages Received");
            return fetchedMessages;

        }

        private List<uint> getSeenUids(IEnumerable<uint> all, IEnumerable<uint> seen)
        {
           
            return null;
        }

        /// <summary>
        /// Returns "" until a failed connect sets a message.
        /// </summary>
        String IReceiver.getErrorMessage()
        {
            return errorMessage;
        }
    }
}
