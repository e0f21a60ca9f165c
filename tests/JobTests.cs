using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PopImagesParserNET;
using Xunit;

namespace Tests
{
    public class JobTests
    {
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
            using (Mail mail = new Mail(new object[] { "INBOX" }.Concat(TwoMessages()).ToArray()))
            {
                Form1 form = mail.Run(0);

                Assert.Equal(new[] { "a.png", "test1.jpg", "b.png", "test2.jpg" }, Mail.Listed(form));
                Assert.Equal(Mail.Png, File.ReadAllBytes(mail.Images + "/b.png"));
                Assert.Equal("jpeg-1", File.ReadAllText(mail.Images + "/test1.jpg"));
                Assert.Equal("jpeg-2", File.ReadAllText(mail.Images + "/test2.jpg"));
                Assert.False(File.Exists(mail.Images + "/doc.pdf"));
                Assert.Equal(new[] { "a.png 1", "test1.jpg 1", "b.png 1", "test2.jpg 1" },
                    mail.Sql("select name || ' ' || popuser from popimages"));
                Assert.Contains("Subject:second", Mail.Get<Label>(form, "statusLabel").Text);
                Assert.Equal(Mail.User, Mail.Get<Label>(form, "emailLabel").Text);
            }
        }
    }
}
