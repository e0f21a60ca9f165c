namespace PopImagesParserNET
{
    partial class Form1
    {
        private void InitializeComponent()
        {
            this.hostLabel = new System.Windows.Forms.Label();
            this.hostTextBox = new System.Windows.Forms.TextBox();
            this.portLabel = new System.Windows.Forms.Label();
            this.portTextBox = new System.Windows.Forms.TextBox();
            this.userLabel = new System.Windows.Forms.Label();
            this.userTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.mailBoxLabel = new System.Windows.Forms.Label();
            this.mailBoxTextBox = new System.Windows.Forms.TextBox();
            this.folderLabel = new System.Windows.Forms.Label();
            this.folderTextBox = new System.Windows.Forms.TextBox();
            this.sslCheckBox = new System.Windows.Forms.CheckBox();
            this.recentCheckBox = new System.Windows.Forms.CheckBox();
            this.seenCheckBox = new System.Windows.Forms.CheckBox();
            this.markAsSeenCheckBox = new System.Windows.Forms.CheckBox();
            this.receiverComboBox = new System.Windows.Forms.ComboBox();
            this.startButton = new System.Windows.Forms.Button();
            this.stopButton = new System.Windows.Forms.Button();
            this.emailLabel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.reportLabel = new System.Windows.Forms.Label();
            this.statusLabel = new System.Windows.Forms.Label();
            this.imageListBox = new System.Windows.Forms.ListBox();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.commentTextBox = new System.Windows.Forms.TextBox();
            this.saveCommentButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // hostLabel
            // 
            this.hostLabel.AutoSize = true;
            this.hostLabel.Location = new System.Drawing.Point(12, 15);
            this.hostLabel.Name = "hostLabel";
            this.hostLabel.Size = new System.Drawing.Size(75, 13);
            this.hostLabel.Text = "Host:";
            // 
            // hostTextBox
            // 
            this.hostTextBox.Location = new System.Drawing.Point(90, 12);
            this.hostTextBox.Name = "hostTextBox";
            this.hostTextBox.Size = new System.Drawing.Size(200, 20);
            this.hostTextBox.Text = "pop.gmail.com";
            // 
            // portLabel
            // 
            this.portLabel.AutoSize = true;
            this.portLabel.Location = new System.Drawing.Point(12, 41);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(75, 13);
            this.portLabel.Text = "Port:";
            // 
            // portTextBox
            // 
            this.portTextBox.Location = new System.Drawing.Point(90, 38);
            this.portTextBox.Name = "portTextBox";
            this.portTextBox.Size = new System.Drawing.Size(200, 20);
            this.portTextBox.Text = "995";
            // 
            // userLabel
            // 
            this.userLabel.AutoSize = true;
            this.userLabel.Location = new System.Drawing.Point(12, 67);
            this.userLabel.Name = "userLabel";
            this.userLabel.Size = new System.Drawing.Size(75, 13);
            this.userLabel.Text = "User:";
            // 
            // userTextBox
            // 
            this.userTextBox.Location = new System.Drawing.Point(90, 64);
            this.userTextBox.Name = "userTextBox";
            this.userTextBox.Size = new System.Drawing.Size(200, 20);
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(12, 93);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(75, 13);
            this.passwordLabel.Text = "Password:";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(90, 90);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(200, 20);
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // mailBoxLabel
            // 
            this.mailBoxLabel.AutoSize = true;
            this.mailBoxLabel.Location = new System.Drawing.Point(12, 119);
            this.mailBoxLabel.Name = "mailBoxLabel";
            this.mailBoxLabel.Size = new System.Drawing.Size(75, 13);
            this.mailBoxLabel.Text = "Mailbox:";
            // 
            // mailBoxTextBox
            // 
            this.mailBoxTextBox.Location = new System.Drawing.Point(90, 116);
            this.mailBoxTextBox.Name = "mailBoxTextBox";
            this.mailBoxTextBox.Size = new System.Drawing.Size(200, 20);
            this.mailBoxTextBox.Text = "inbox";
            // 
            // folderLabel
            // 
            this.folderLabel.AutoSize = true;
            this.folderLabel.Location = new System.Drawing.Point(12, 145);
            this.folderLabel.Name = "folderLabel";
            this.folderLabel.Size = new System.Drawing.Size(75, 13);
            this.folderLabel.Text = "Folder:";
            // 
            // folderTextBox
            // 
            this.folderTextBox.Location = new System.Drawing.Point(90, 142);
            this.folderTextBox.Name = "folderTextBox";
            this.folderTextBox.Size = new System.Drawing.Size(200, 20);
            this.folderTextBox.Text = "images";
            // 
            // sslCheckBox
            // 
            this.sslCheckBox.Location = new System.Drawing.Point(12, 168);
            this.sslCheckBox.Name = "sslCheckBox";
            this.sslCheckBox.Size = new System.Drawing.Size(105, 17);
            this.sslCheckBox.Text = "SSL";
            this.sslCheckBox.Checked = true;
            // 
            // recentCheckBox
            // 
            this.recentCheckBox.Location = new System.Drawing.Point(120, 168);
            this.recentCheckBox.Name = "recentCheckBox";
            this.recentCheckBox.Size = new System.Drawing.Size(105, 17);
            this.recentCheckBox.Text = "Recent (POP3)";
            // 
            // seenCheckBox
            // 
            this.seenCheckBox.Location = new System.Drawing.Point(12, 192);
            this.seenCheckBox.Name = "seenCheckBox";
            this.seenCheckBox.Size = new System.Drawing.Size(105, 17);
            this.seenCheckBox.Text = "Unseen only";
            // 
            // markAsSeenCheckBox
            // 
            this.markAsSeenCheckBox.Location = new System.Drawing.Point(120, 192);
            this.markAsSeenCheckBox.Name = "markAsSeenCheckBox";
            this.markAsSeenCheckBox.Size = new System.Drawing.Size(105, 17);
            this.markAsSeenCheckBox.Text = "Mark as seen";
            // 
            // receiverComboBox
            // 
            this.receiverComboBox.Location = new System.Drawing.Point(12, 218);
            this.receiverComboBox.Name = "receiverComboBox";
            this.receiverComboBox.Size = new System.Drawing.Size(278, 21);
            this.receiverComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.receiverComboBox.Items.AddRange(new object[] {
            "POP3",
            "IMAP Inbox (ImapX)",
            "IMAP mailbox (S22)",
            "Gmail attachments (ImapX + S22)"});
            // 
            // startButton
            // 
            this.startButton.Location = new System.Drawing.Point(12, 248);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(80, 23);
            this.startButton.Text = "Start";
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // stopButton
            // 
            this.stopButton.Location = new System.Drawing.Point(100, 248);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(80, 23);
            this.stopButton.Text = "Stop";
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // emailLabel
            // 
            this.emailLabel.Location = new System.Drawing.Point(12, 280);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(278, 18);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 300);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(278, 20);
            // 
            // reportLabel
            // 
            this.reportLabel.Location = new System.Drawing.Point(12, 328);
            this.reportLabel.Name = "reportLabel";
            this.reportLabel.Size = new System.Drawing.Size(278, 110);
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(12, 485);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(738, 18);
            // 
            // imageListBox
            // 
            this.imageListBox.Location = new System.Drawing.Point(300, 12);
            this.imageListBox.Name = "imageListBox";
            this.imageListBox.Size = new System.Drawing.Size(190, 459);
            this.imageListBox.SelectedIndexChanged += new System.EventHandler(this.imageListBox_SelectedIndexChanged);
            // 
            // pictureBox
            // 
            this.pictureBox.Location = new System.Drawing.Point(500, 12);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(250, 330);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // 
            // commentTextBox
            // 
            this.commentTextBox.Location = new System.Drawing.Point(500, 350);
            this.commentTextBox.Name = "commentTextBox";
            this.commentTextBox.Size = new System.Drawing.Size(250, 85);
            this.commentTextBox.Multiline = true;
            // 
            // saveCommentButton
            // 
            this.saveCommentButton.Location = new System.Drawing.Point(500, 441);
            this.saveCommentButton.Name = "saveCommentButton";
            this.saveCommentButton.Size = new System.Drawing.Size(80, 23);
            this.saveCommentButton.Text = "Save";
            this.saveCommentButton.Click += new System.EventHandler(this.saveCommentButton_Click);
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(762, 507);
            this.Controls.Add(this.hostLabel);
            this.Controls.Add(this.hostTextBox);
            this.Controls.Add(this.portLabel);
            this.Controls.Add(this.portTextBox);
            this.Controls.Add(this.userLabel);
            this.Controls.Add(this.userTextBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.mailBoxLabel);
            this.Controls.Add(this.mailBoxTextBox);
            this.Controls.Add(this.folderLabel);
            this.Controls.Add(this.folderTextBox);
            this.Controls.Add(this.sslCheckBox);
            this.Controls.Add(this.recentCheckBox);
            this.Controls.Add(this.seenCheckBox);
            this.Controls.Add(this.markAsSeenCheckBox);
            this.Controls.Add(this.receiverComboBox);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.stopButton);
            this.Controls.Add(this.emailLabel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.reportLabel);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.imageListBox);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.commentTextBox);
            this.Controls.Add(this.saveCommentButton);
            this.Name = "Form1";
            this.Text = "PopImagesParserNET";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label hostLabel;
        private System.Windows.Forms.TextBox hostTextBox;
        private System.Windows.Forms.Label portLabel;
        private System.Windows.Forms.TextBox portTextBox;
        private System.Windows.Forms.Label userLabel;
        private System.Windows.Forms.TextBox userTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label mailBoxLabel;
        private System.Windows.Forms.TextBox mailBoxTextBox;
        private System.Windows.Forms.Label folderLabel;
        private System.Windows.Forms.TextBox folderTextBox;
        private System.Windows.Forms.CheckBox sslCheckBox;
        private System.Windows.Forms.CheckBox recentCheckBox;
        private System.Windows.Forms.CheckBox seenCheckBox;
        private System.Windows.Forms.CheckBox markAsSeenCheckBox;
        private System.Windows.Forms.ComboBox receiverComboBox;
        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.Label emailLabel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label reportLabel;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.ListBox imageListBox;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.TextBox commentTextBox;
        private System.Windows.Forms.Button saveCommentButton;
    }
}
