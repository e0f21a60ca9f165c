/*
 * Builds a throwaway environment for driving Form1 in tests: a fresh temp folder holding pop.db,
 * created from pop.sql with one registered user, and mailbox folders of .eml files that a Python
 * script started in the constructor serves. Tests compose messages with Eml and Attachment, then
 * call Run, which fills the form's controls by name, clicks Start and pumps events in Wait until
 * Start is enabled again. Listed and Sql read results back from the list box and the database.
 * Dispose kills the script.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PopImagesParserNET;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A working folder with pop.db made from pop.sql and mail served by stubs/gmail_standin.py,
    /// and a user who drives Form1 against it.
    /// </summary>
    sealed class Mail : IDisposable
    {
        public const String User = "me@example.com";
        public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        /// <summary>
        /// The GUID gives each instance its own folder, so every test starts with an empty pop.db
        /// and mail tree.
        /// </summary>
        public readonly String Dir = Path.Combine(Path.GetTempPath(), "popimages-" + Guid.NewGuid().ToString("N"));
        private readonly Process standin;

        /// <param name="mailboxes">mailbox name, then its messages in order</param>
        public Mail(params object[][] mailboxes)
        {
            String root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one parent per step from the output folder until pop.sql is found; the stubs
            // folder is looked up under that same root.
            while (!File.Exists(Path.Combine(root, "pop.sql")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            Directory.CreateDirectory(Dir);
            // This is process-wide state, so later relative paths in this process resolve inside
            // Dir.
            Environment.CurrentDirectory = Dir;
            // The schema script and the user insert run as one batch; it returns no rows.
            Sql(File.ReadAllText(Path.Combine(root, "pop.sql")) + "insert into popusers(email) values('" + User + "');");
            foreach (object[] mailbox in mailboxes)
            {
                String box = Path.Combine(Dir, "mail", (String)mailbox[0]);
                Directory.CreateDirectory(box);
                // Messages are numbered from 1, so {"inbox", a, b} writes mail/inbox/1.eml and
                // mail/inbox/2.eml.
                for (int i = 1; i < mailbox.Length; i++)
                    File.WriteAllText(Path.Combine(box, i + ".eml"), (String)mailbox[i]);
            }
            // The script is given the mail folder, the user and the password "secret", which is
            // also Run's default password.
            standin = Process.Start(new ProcessStartInfo("python3", "\"" + root + "/stubs/gmail_standin.py\" \"" + Dir + "/mail\" " + User + " secret")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Reading the first output line blocks until the script writes it, and that line must
            // begin with "serving".
            Assert.StartsWith("serving", standin.StandardOutput.ReadLine());
        }

        /// <summary>A message dated daysAgo days back; each attachment is a content type, a name (or null) and the data.</summary>
        public static String Eml(String subject, int daysAgo, params object[][] attachments)
        {
            // The "r" format writes an RFC 1123 date, so daysAgo 3 dates the message three days
            // before now.
            StringBuilder eml = new StringBuilder("From: friend@example.com\r\nTo: " + User + "\r\nSubject: " + subject +
                "\r\nDate: " + DateTime.UtcNow.AddDays(-daysAgo).ToString("r") + "\r\nMIME-Version: 1.0\r\n" +
                "Content-Type: multipart/mixed; boundary=\"part\"\r\n\r\n--part\r\nContent-Type: text/plain\r\n\r\n" + subject + "\r\n");
            foreach (object[] attachment in attachments)
            {
                // A null name yields an empty string, so neither name nor filename is written;
                // otherwise "; name=\"a.png\"" becomes "; filename=\"a.png\"" through Replace
                // below.
                String name = attachment[1] == null ? "" : "; name=\"" + attachment[1] + "\"";
                eml.Append("--part\r\nContent-Type: " + attachment[0] + name + "\r\nContent-Disposition: attachment" +
                    name.Replace("name", "filename") + "\r\nContent-Transfer-Encoding: base64\r\n\r\n" +
                    Convert.ToBase64String((byte[])attachment[2]) + "\r\n");
            }
            // The closing boundary ends the multipart body.
            return eml.Append("--part--\r\n").ToString();
        }

        public static object[] Attachment(String type, String name, String data)
        {
            // A null data argument uses the Png bytes; any other text is stored as its ASCII
            // bytes.
            return new object[] { type, name, data == null ? Png : Encoding.ASCII.GetBytes(data) };
        }

        public String Images
        {
            get { return Path.Combine(Dir, "images"); }
        }

        /// <summary>Fills in the window as a user would, presses Start and waits for the run to end.</summary>
        public Form1 Run(int receiver, String mailBox = "inbox", bool unseenOnly = false, bool markAsSeen = false,
            bool recent = false, String password = "secret", Form1 form = null, bool stop = false)
        {
            // Passing an existing form repeats a run on the same window, keeping its state.
            if (form == null)
            {
                form = new Form1();
                form.Show();
            }
            Get<TextBox>(form, "hostTextBox").Text = "localhost";
            Get<TextBox>(form, "portTextBox").Text = "995";
            Get<TextBox>(form, "userTextBox").Text = User;
            Get<TextBox>(form, "passwordTextBox").Text = password;
            Get<TextBox>(form, "mailBoxTextBox").Text = mailBox;
            Get<TextBox>(form, "folderTextBox").Text = Images;
            Get<CheckBox>(form, "seenCheckBox").Checked = unseenOnly;
            Get<CheckBox>(form, "markAsSeenCheckBox").Checked = markAsSeen;
            Get<CheckBox>(form, "recentCheckBox").Checked = recent;
            Get<ComboBox>(form, "receiverComboBox").SelectedIndex = receiver;
            Get<Button>(form, "startButton").PerformClick();
            // Stop is pressed right after Start and before waiting, so the run is cancelled while
            // it is still going.
            if (stop)
                Get<Button>(form, "stopButton").PerformClick();
            Wait(form);
            return form;
        }

        public static void Wait(Form1 form)
        {
            // Start being enabled again marks the end of the run; the test fails after one minute.
            // DoEvents lets the form handle its queued events meanwhile.
            DateTime end = DateTime.Now.AddMinutes(1);
            while (!Get<Button>(form, "startButton").Enabled)
            {
                Assert.True(DateTime.Now < end, "the run did not end");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static T Get<T>(Form form, String name) where T : Control
        {
            // Find searches nested containers too; an unknown name throws because the result array
            // is empty.
            return (T)form.Controls.Find(name, true)[0];
        }

        public static String[] Listed(Form1 form)
        {
            return Get<ListBox>(form, "imageListBox").Items.Cast<String>().ToArray();
        }

        /// <summary>Runs SQL on pop.db and returns the first column of each row.</summary>
        public List<String> Sql(String sql)
        {
            List<String> rows = new List<String>();
            using (SQLiteConnection connection = new SQLiteConnection("data source=" + Dir + "/pop.db"))
            {
                connection.Open();
                using (SQLiteDataReader reader = new SQLiteCommand(sql, connection).ExecuteReader())
                    while (reader.Read())
                        rows.Add(Convert.ToString(reader[0]));
            }
            return rows;
        }

        public void Dispose()
        {
            // Waiting after Kill ensures the process has exited before the next test starts
            // another.
            standin.Kill();
            standin.WaitForExit();
        }
    }
}
