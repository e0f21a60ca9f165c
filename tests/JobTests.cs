/*
 * End-to-end xUnit tests that drive Form1 through the Mail helper. Each object array handed to
 * Mail builds one mailbox. Run then starts a job with the chosen receiver and options, and returns
 * the form. The tests check the images listed on the form, the files written to the images folder,
 * the popimages rows in SQLite, the labels, the progress bar and report.txt. The names pair the
 * receiver numbers 0 to 3 with POP3, IMAP Inbox, S22 and the Gmail attachments job.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PopImagesParserNET;
using Xunit;

namespace Tests
{
    public class JobTests
    {
        /// <summary>
        /// The second argument of Eml is read as the message's age by the recent test: 1 falls
        /// inside the 30-day window and 60 outside it. An image with a null name must be saved as
        /// testN.jpg, N being the message's place in the mailbox. A null content gives Mail.Png,
        /// and the pdf must never be saved.
        /// </summary>
        private static String[] TwoMessages()
        {
            return new[]
            {
                Mail.Eml("first", 1, Mail.Attachment("image/png", "a.png", null), Mail.Attachment("image/jpeg", null, "jpeg-1"),
                    Mail.Attachment("application/pdf", "doc.pdf", "pdf")),
                Mail.Eml("second", 60, Mail.Attachment("image/png", "b.png", null), Mail.Attachment("image/jpeg", null, "jpeg-2")),
            };
        }

        [Fact]
        public void Pop3JobSavesListsAndRecordsTheImages()
        {
            // The first element of each array names the mailbox, and the rest are its messages.
            using (Mail mail = new Mail(new object[] { "INBOX" }.Concat(TwoMessages()).ToArray()))
            {
                List<SQLiteConnection> opened = new List<SQLiteConnection>();
                // Records every SQLite connection opened during the run, so the test can later
                // check that each one was closed. The lock guards the list in case the event fires
                // from more than one thread.
                SQLiteConnectionEventHandler record = (sender, e) =>
                {
                    if (e.EventType == SQLiteConnectionEventType.Opened)
                        lock (opened) opened.Add((SQLiteConnection)sender);
                };
                SQLiteConnection.Changed += record;
                Form1 form = mail.Run(0);
                // Changed is a static event, so the handler is removed before the asserts to stop
                // it collecting connections from other tests.
                SQLiteConnection.Changed -= record;

                Assert.All(opened, connection => Assert.Equal(ConnectionState.Closed, connection.State));
                Assert.Equal(new[] { "a.png", "test1.jpg", "b.png", "test2.jpg" }, Mail.Listed(form));
                Assert.Equal(Mail.Png, File.ReadAllBytes(mail.Images + "/b.png"));
                Assert.Equal("jpeg-1", File.ReadAllText(mail.Images + "/test1.jpg"));
                Assert.Equal("jpeg-2", File.ReadAllText(mail.Images + "/test2.jpg"));
                Assert.False(File.Exists(mail.Images + "/doc.pdf"));
                // Every row must carry popuser 1, in the same message-then-attachment order as the
                // list.
                Assert.Equal(new[] { "a.png 1", "test1.jpg 1", "b.png 1", "test2.jpg 1" },
                    mail.Sql("select name || ' ' || popuser from popimages"));
                // The status label must end on the subject of the last message processed.
                Assert.Contains("Subject:second", Mail.Get<Label>(form, "statusLabel").Text);
                Assert.Equal(Mail.User, Mail.Get<Label>(form, "emailLabel").Text);
            }
        }

        [Fact]
        public void Pop3RecentListsOnlyTheLast30Days()
        {
            using (Mail mail = new Mail(new object[] { "INBOX" }.Concat(TwoMessages()).ToArray()))
                Assert.Equal(new[] { "a.png", "test1.jpg" }, Mail.Listed(mail.Run(0, recent: true)));
        }

        [Fact]
        public void WrongPasswordShowsTheReceiversError()
        {
            using (Mail mail = new Mail(new object[] { "INBOX" }.Concat(TwoMessages()).ToArray()))
            {
                // The expected texts follow the receiver number; receivers 1 and 3 share the same
                // text.
                String imapError = "Check internet connectivity or Invalid username or password provided.Invalid credentials";
                String[] errors = { "Authentication failed.", imapError, "Error:Invalid credentials", imapError };
                for (int receiver = 0; receiver < 4; receiver++)
                {
                    Form1 form = mail.Run(receiver, password: "wrong");
                    Assert.Equal(errors[receiver], Mail.Get<Label>(form, "statusLabel").Text);
                    Assert.Empty(Mail.Listed(form));
                }
            }
        }

        [Fact]
        public void ImapInboxJobSavesTheImagesOfMessagesWithAttachments()
        {
            // The message without attachments comes first, so the jpeg in the second message must
            // become test2.jpg. The png's "dir/" prefix must be dropped, and the csv must not be
            // saved.
            using (Mail mail = new Mail(new object[] { "INBOX", Mail.Eml("no attachment", 1),
                Mail.Eml("pictures", 1, Mail.Attachment("image/png", "dir/x.png", null), Mail.Attachment("image/jpeg", null, "jpeg"),
                    Mail.Attachment("text/csv", "list.csv", "a,b")) }))
            {
                Form1 form = mail.Run(1);

                Assert.Equal(new[] { "x.png", "test2.jpg" }, Mail.Listed(form));
                Assert.Equal(Mail.Png, File.ReadAllBytes(mail.Images + "/x.png"));
                Assert.Equal("jpeg", File.ReadAllText(mail.Images + "/test2.jpg"));
                Assert.Equal(new[] { "x.png", "test2.jpg" }, mail.Sql("select name from popimages"));
            }
        }

        [Fact]
        public void S22MailboxJobSavesEveryImageAndReports()
        {
            // Messages with Image Attachment must be 1, because "plain" has none, and the image
            // count must be 2. The first line of report.txt is skipped and not checked.
            using (Mail mail = new Mail(new object[] { "INBOX", Mail.Eml("two images", 1, Mail.Attachment("image/png", "p.png", null),
                Mail.Attachment("image/gif", "q.gif", "gif")), Mail.Eml("plain", 1) }))
            {
                Form1 form = mail.Run(2);

                Assert.Equal(new[] { "p.png", "q.gif" }, Mail.Listed(form));
                Assert.Equal("gif", File.ReadAllText(mail.Images + "/q.gif"));
                Assert.EndsWith("Messages with Image Attachment:1\r\nImages Attachment count:2", Mail.Get<Label>(form, "reportLabel").Text);
                String[] report = File.ReadAllLines(mail.Images + "/report.txt");
                Assert.Equal(new[] { "Totat messages in INBOX:2", "p.png", "q.gif" }, report.Skip(1));
                Assert.Equal(2, mail.Sql("select name from popimages").Count);
            }
        }

        [Fact]
        public void S22UnseenOnlyFetchesUnseenAndMarkAsSeenMarksThem()
        {
            // Trace: the first unseen-only run does not mark the message, so the second run still
            // finds it. The second run marks it seen, so the third finds nothing, and the fourth,
            // with no filter, lists it again.
            using (Mail mail = new Mail(new object[] { "INBOX", Mail.Eml("image", 1, Mail.Attachment("image/png", "p.png", null)) }))
            {
                Assert.Equal(new[] { "p.png" }, Mail.Listed(mail.Run(2, unseenOnly: true)));
                Assert.Equal(new[] { "p.png" }, Mail.Listed(mail.Run(2, unseenOnly: true, markAsSeen: true)));
                Assert.Empty(Mail.Listed(mail.Run(2, unseenOnly: true)));
                Assert.Equal(new[] { "p.png" }, Mail.Listed(mail.Run(2)));
            }
        }

        [Fact]
        public void GmailAttachmentsJobFetchesTheChosenMailboxAndReports()
        {
            // Only the chosen mailbox is read, so inbox.png must not appear. The lower-case name
            // "all mail" must resolve to [Gmail]/All Mail and be reported in upper case. Of 3
            // messages, 2 have attachments, and "two" counts once despite its zip: 2/3 gives
            // %Total 66, truncated rather than rounded.
            using (Mail mail = new Mail(new object[] { "INBOX", Mail.Eml("inbox", 1, Mail.Attachment("image/png", "inbox.png", null)) },
                new object[] { "[Gmail]/All Mail", Mail.Eml("plain", 1), Mail.Eml("one", 1, Mail.Attachment("image/png", "one.png", null)),
                    Mail.Eml("two", 1, Mail.Attachment("image/png", "two.png", null), Mail.Attachment("application/zip", "z.zip", "zip")) },
                new object[] { "[Gmail]/Sent Mail" }))
            {
                Form1 form = mail.Run(3, mailBox: "all mail");

                Assert.Equal(new[] { "one.png", "two.png" }, Mail.Listed(form));
                Assert.Equal(100, Mail.Get<ProgressBar>(form, "progressBar").Value);
                Assert.StartsWith("Report in progress:\r\nAll:3\r\nUnseen:3\r\nAttachments:2", Mail.Get<Label>(form, "reportLabel").Text);
                Assert.Equal(new[] { "MailBox Used: [GMAIL]/ALL MAIL", "Total Emails found in :3", "UnSeen Messages:3, %Total:100",
                    "Seen Messages Count:0, %Total:0", "Attachments Count:2, %Total:66", "", "**Images List(If any)**", "one.png", "two.png",
                    "Messages with Image attachments:2", "Total Image attachments:2" }, File.ReadAllLines(mail.Images + "/report.txt").Skip(1));
            }
        }

        [Fact]
        public void CommentIsSavedAndShownAgainAfterARestart()
        {
            using (Mail mail = new Mail(new object[] { "INBOX" }.Concat(TwoMessages()).ToArray()))
            {
                // The comment is saved, the form is closed, and a new run starts. Selecting b.png
                // must show the saved comment and the image again. The table must still hold 4
                // rows, so the rerun adds no duplicates.
                Form1 form = mail.Run(0);
                Mail.Get<ListBox>(form, "imageListBox").SelectedItem = "b.png";
                Mail.Get<TextBox>(form, "commentTextBox").Text = "a blue dot";
                Mail.Get<Button>(form, "saveCommentButton").PerformClick();
                Assert.Equal("Comment saved for b.png", Mail.Get<Label>(form, "statusLabel").Text);
                form.Close();

                form = mail.Run(0);
                Mail.Get<ListBox>(form, "imageListBox").SelectedItem = "b.png";
                Assert.Equal("a blue dot", Mail.Get<TextBox>(form, "commentTextBox").Text);
                Assert.EndsWith("b.png", Mail.Get<PictureBox>(form, "pictureBox").ImageLocation);
                Assert.Equal(4, mail.Sql("select name from popimages").Count);
            }
        }

        [Fact]
        public void SavingACommentForAnImageNotInPopDbSaysSo()
        {
            using (Mail mail = new Mail(new object[] { "INBOX" }.Concat(TwoMessages()).ToArray()))
            {
                Form1 form = mail.Run(0);
                // The row is removed straight from the database after the run, so the image is
                // still listed but has no row to hold a comment.
                mail.Sql("delete from popimages where name = 'a.png'");
                Mail.Get<ListBox>(form, "imageListBox").SelectedItem = "a.png";
                Mail.Get<Button>(form, "saveCommentButton").PerformClick();
                Assert.Equal("Image not found in pop.db: a.png", Mail.Get<Label>(form, "statusLabel").Text);
            }
        }

        [Fact]
        public void StopEndsAFetchEarlyAndTheNextStartRunsAgain()
        {
            using (Mail mail = new Mail(new object[] { "INBOX" }.Concat(TwoMessages()).ToArray()))
            {
                // A stopped run lists nothing, yet the same form must run a full fetch afterwards
                // and list all 4 images.
                Form1 form = mail.Run(0, stop: true);
                Assert.Empty(Mail.Listed(form));
                Assert.Equal(4, Mail.Listed(mail.Run(0, form: form)).Length);

                // Stop pressed while the IMAP Inbox job saves the first image of a message.
                Label status = Mail.Get<Label>(form, "statusLabel");
                status.TextChanged += (sender, e) =>
                {
                    if (status.Text.StartsWith("Attachment found:a.png"))
                        Mail.Get<Button>(form, "stopButton").PerformClick();
                };
                // Only a.png is listed, so the image being saved when Stop is pressed is kept, and
                // nothing after it is fetched.
                Assert.Equal(new[] { "a.png" }, Mail.Listed(mail.Run(1, form: form)));
            }
        }
    }
}
