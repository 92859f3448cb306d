namespace StreamRecorders2
{
    partial class SettingsMainForm
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            TextSett = new Label();
            Mail = new Label();
            txtMailTo = new TextBox();
            txtFromPassword = new TextBox();
            btnOk = new Button();
            btnCancel = new Button();
            txtFromEmail = new TextBox();
            txtSmtpHost = new TextBox();
            txtSmtpPort = new TextBox();
            lblFromEmail = new Label();
            lblFromPassword = new Label();
            lblMailTo = new Label();
            lblSmtpHost = new Label();
            lblSmtpPort = new Label();
            btnTestMail = new Button();
            lblSettingsOutput = new Label();
            lblOutputDevice = new Label();
            cmbAudioDevice = new ComboBox();
            lblRecFold = new Label();
            txtRecordingsPath = new TextBox();
            btnBrowse = new Button();
            chkSilenceDetector = new CheckBox();
            lblSensitivity = new Label();
            numSensitivity = new NumericUpDown();
            lblSilenceTime = new Label();
            numSilenceTimeout = new NumericUpDown();
            lbldb = new Label();
            chkbxDelete = new CheckBox();
            numDay = new NumericUpDown();
            lblDay = new Label();
            chkbxArchive = new CheckBox();
            chkStartWithWindows = new CheckBox();
            rbArchiveLossless = new RadioButton();
            rbArchiveMaximum = new RadioButton();
            ((System.ComponentModel.ISupportInitialize)numSensitivity).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numSilenceTimeout).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numDay).BeginInit();
            SuspendLayout();
            // 
            // TextSett
            // 
            TextSett.AutoSize = true;
            TextSett.Font = new Font("Segoe UI", 14.25F, FontStyle.Bold, GraphicsUnit.Point, 204);
            TextSett.Location = new Point(36, 9);
            TextSett.Name = "TextSett";
            TextSett.Size = new Size(84, 25);
            TextSett.TabIndex = 0;
            TextSett.Text = "Settings";
            // 
            // Mail
            // 
            Mail.AutoSize = true;
            Mail.Font = new Font("Segoe UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            Mail.Location = new Point(65, 49);
            Mail.Name = "Mail";
            Mail.Size = new Size(109, 20);
            Mail.TabIndex = 1;
            Mail.Text = "E-Mail Settings";
            // 
            // txtMailTo
            // 
            txtMailTo.Location = new Point(148, 138);
            txtMailTo.Name = "txtMailTo";
            txtMailTo.Size = new Size(100, 23);
            txtMailTo.TabIndex = 4;
            // 
            // txtFromPassword
            // 
            txtFromPassword.Location = new Point(148, 109);
            txtFromPassword.Name = "txtFromPassword";
            txtFromPassword.PasswordChar = '*';
            txtFromPassword.Size = new Size(100, 23);
            txtFromPassword.TabIndex = 5;
            // 
            // btnOk
            // 
            btnOk.Location = new Point(439, 383);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(75, 23);
            btnOk.TabIndex = 6;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += btnOk_Click;
            // 
            // btnCancel
            // 
            btnCancel.Location = new Point(520, 383);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 7;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // txtFromEmail
            // 
            txtFromEmail.Location = new Point(148, 83);
            txtFromEmail.Name = "txtFromEmail";
            txtFromEmail.Size = new Size(100, 23);
            txtFromEmail.TabIndex = 9;
            // 
            // txtSmtpHost
            // 
            txtSmtpHost.Location = new Point(148, 167);
            txtSmtpHost.Name = "txtSmtpHost";
            txtSmtpHost.Size = new Size(100, 23);
            txtSmtpHost.TabIndex = 11;
            // 
            // txtSmtpPort
            // 
            txtSmtpPort.Location = new Point(148, 196);
            txtSmtpPort.Name = "txtSmtpPort";
            txtSmtpPort.Size = new Size(100, 23);
            txtSmtpPort.TabIndex = 13;
            // 
            // lblFromEmail
            // 
            lblFromEmail.AutoSize = true;
            lblFromEmail.Location = new Point(72, 86);
            lblFromEmail.Name = "lblFromEmail";
            lblFromEmail.Size = new Size(64, 15);
            lblFromEmail.TabIndex = 14;
            lblFromEmail.Text = "Mail From:";
            // 
            // lblFromPassword
            // 
            lblFromPassword.AutoSize = true;
            lblFromPassword.Location = new Point(72, 112);
            lblFromPassword.Name = "lblFromPassword";
            lblFromPassword.Size = new Size(60, 15);
            lblFromPassword.TabIndex = 15;
            lblFromPassword.Text = "Password:";
            // 
            // lblMailTo
            // 
            lblMailTo.AutoSize = true;
            lblMailTo.Location = new Point(72, 141);
            lblMailTo.Name = "lblMailTo";
            lblMailTo.Size = new Size(48, 15);
            lblMailTo.TabIndex = 16;
            lblMailTo.Text = "Mail To:";
            // 
            // lblSmtpHost
            // 
            lblSmtpHost.AutoSize = true;
            lblSmtpHost.Location = new Point(72, 170);
            lblSmtpHost.Name = "lblSmtpHost";
            lblSmtpHost.Size = new Size(68, 15);
            lblSmtpHost.TabIndex = 17;
            lblSmtpHost.Text = "SMTP Host:";
            // 
            // lblSmtpPort
            // 
            lblSmtpPort.AutoSize = true;
            lblSmtpPort.Location = new Point(72, 199);
            lblSmtpPort.Name = "lblSmtpPort";
            lblSmtpPort.Size = new Size(65, 15);
            lblSmtpPort.TabIndex = 18;
            lblSmtpPort.Text = "SMTP Port:";
            // 
            // btnTestMail
            // 
            btnTestMail.Location = new Point(173, 225);
            btnTestMail.Name = "btnTestMail";
            btnTestMail.Size = new Size(75, 23);
            btnTestMail.TabIndex = 19;
            btnTestMail.Text = "Test EMail";
            btnTestMail.UseVisualStyleBackColor = true;
            btnTestMail.Click += btnTestMail_Click;
            // 
            // lblSettingsOutput
            // 
            lblSettingsOutput.AutoSize = true;
            lblSettingsOutput.Font = new Font("Segoe UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            lblSettingsOutput.Location = new Point(378, 49);
            lblSettingsOutput.Name = "lblSettingsOutput";
            lblSettingsOutput.Size = new Size(110, 20);
            lblSettingsOutput.TabIndex = 20;
            lblSettingsOutput.Text = "Output settings";
            // 
            // lblOutputDevice
            // 
            lblOutputDevice.AutoSize = true;
            lblOutputDevice.Location = new Point(378, 78);
            lblOutputDevice.Name = "lblOutputDevice";
            lblOutputDevice.Size = new Size(46, 15);
            lblOutputDevice.TabIndex = 21;
            lblOutputDevice.Text = "Play on";
            // 
            // cmbAudioDevice
            // 
            cmbAudioDevice.FormattingEnabled = true;
            cmbAudioDevice.Location = new Point(430, 75);
            cmbAudioDevice.Name = "cmbAudioDevice";
            cmbAudioDevice.Size = new Size(121, 23);
            cmbAudioDevice.TabIndex = 22;
            // 
            // lblRecFold
            // 
            lblRecFold.AutoSize = true;
            lblRecFold.Font = new Font("Segoe UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            lblRecFold.Location = new Point(378, 112);
            lblRecFold.Name = "lblRecFold";
            lblRecFold.Size = new Size(130, 20);
            lblRecFold.TabIndex = 23;
            lblRecFold.Text = "Recordings folder:";
            // 
            // txtRecordingsPath
            // 
            txtRecordingsPath.Location = new Point(382, 138);
            txtRecordingsPath.Name = "txtRecordingsPath";
            txtRecordingsPath.Size = new Size(126, 23);
            txtRecordingsPath.TabIndex = 24;
            // 
            // btnBrowse
            // 
            btnBrowse.Location = new Point(514, 138);
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new Size(75, 23);
            btnBrowse.TabIndex = 25;
            btnBrowse.Text = "Browse";
            btnBrowse.UseVisualStyleBackColor = true;
            btnBrowse.Click += btnBrowse_Click;
            // 
            // chkSilenceDetector
            // 
            chkSilenceDetector.AutoSize = true;
            chkSilenceDetector.Font = new Font("Segoe UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            chkSilenceDetector.Location = new Point(66, 254);
            chkSilenceDetector.Name = "chkSilenceDetector";
            chkSilenceDetector.Size = new Size(182, 24);
            chkSilenceDetector.TabIndex = 26;
            chkSilenceDetector.Text = "Enable silence detector";
            chkSilenceDetector.UseVisualStyleBackColor = true;
            // 
            // lblSensitivity
            // 
            lblSensitivity.AutoSize = true;
            lblSensitivity.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 204);
            lblSensitivity.Location = new Point(65, 281);
            lblSensitivity.Name = "lblSensitivity";
            lblSensitivity.Size = new Size(107, 17);
            lblSensitivity.TabIndex = 27;
            lblSensitivity.Text = "Silence threshold";
            // 
            // numSensitivity
            // 
            numSensitivity.DecimalPlaces = 1;
            numSensitivity.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            numSensitivity.Location = new Point(201, 281);
            numSensitivity.Maximum = new decimal(new int[] { 2, 0, 0, int.MinValue });
            numSensitivity.Minimum = new decimal(new int[] { 8, 0, 0, int.MinValue });
            numSensitivity.Name = "numSensitivity";
            numSensitivity.Size = new Size(120, 23);
            numSensitivity.TabIndex = 28;
            numSensitivity.Value = new decimal(new int[] { 8, 0, 0, int.MinValue });
            // 
            // lblSilenceTime
            // 
            lblSilenceTime.AutoSize = true;
            lblSilenceTime.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 204);
            lblSilenceTime.Location = new Point(66, 311);
            lblSilenceTime.Name = "lblSilenceTime";
            lblSilenceTime.Size = new Size(130, 17);
            lblSilenceTime.TabIndex = 29;
            lblSilenceTime.Text = "Silence timeout (sec):";
            // 
            // numSilenceTimeout
            // 
            numSilenceTimeout.Location = new Point(202, 311);
            numSilenceTimeout.Maximum = new decimal(new int[] { 3600, 0, 0, 0 });
            numSilenceTimeout.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            numSilenceTimeout.Name = "numSilenceTimeout";
            numSilenceTimeout.Size = new Size(120, 23);
            numSilenceTimeout.TabIndex = 30;
            numSilenceTimeout.Value = new decimal(new int[] { 60, 0, 0, 0 });
            // 
            // lbldb
            // 
            lbldb.AutoSize = true;
            lbldb.Location = new Point(327, 289);
            lbldb.Name = "lbldb";
            lbldb.Size = new Size(21, 15);
            lbldb.TabIndex = 31;
            lbldb.Text = "db";
            // 
            // chkbxDelete
            // 
            chkbxDelete.AutoSize = true;
            chkbxDelete.Font = new Font("Segoe UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            chkbxDelete.Location = new Point(382, 181);
            chkbxDelete.Name = "chkbxDelete";
            chkbxDelete.Size = new Size(181, 24);
            chkbxDelete.TabIndex = 33;
            chkbxDelete.Text = "Delete recordings after";
            chkbxDelete.UseVisualStyleBackColor = true;
            // 
            // numDay
            // 
            numDay.Location = new Point(382, 211);
            numDay.Name = "numDay";
            numDay.Size = new Size(120, 23);
            numDay.TabIndex = 34;
            // 
            // lblDay
            // 
            lblDay.AutoSize = true;
            lblDay.Location = new Point(508, 213);
            lblDay.Name = "lblDay";
            lblDay.Size = new Size(39, 15);
            lblDay.TabIndex = 35;
            lblDay.Text = "day(s)";
            // 
            // chkbxArchive
            // 
            chkbxArchive.AutoSize = true;
            chkbxArchive.Font = new Font("Segoe UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            chkbxArchive.Location = new Point(382, 240);
            chkbxArchive.Name = "chkbxArchive";
            chkbxArchive.Size = new Size(199, 24);
            chkbxArchive.TabIndex = 36;
            chkbxArchive.Text = "Archive recordings by day";
            chkbxArchive.UseVisualStyleBackColor = true;
            chkbxArchive.CheckedChanged += chkbxArchive_CheckedChanged;
            // 
            // chkStartWithWindows
            // 
            chkStartWithWindows.AutoSize = true;
            chkStartWithWindows.Font = new Font("Segoe UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            chkStartWithWindows.Location = new Point(382, 334);
            chkStartWithWindows.Name = "chkStartWithWindows";
            chkStartWithWindows.Size = new Size(156, 24);
            chkStartWithWindows.TabIndex = 37;
            chkStartWithWindows.Text = "Start with Windows";
            chkStartWithWindows.UseVisualStyleBackColor = true;
            // 
            // rbArchiveLossless
            // 
            rbArchiveLossless.AutoSize = true;
            rbArchiveLossless.Checked = true;
            rbArchiveLossless.Location = new Point(403, 269);
            rbArchiveLossless.Name = "rbArchiveLossless";
            rbArchiveLossless.Size = new Size(130, 19);
            rbArchiveLossless.TabIndex = 38;
            rbArchiveLossless.TabStop = true;
            rbArchiveLossless.Text = "Without quality loss";
            rbArchiveLossless.UseVisualStyleBackColor = true;
            // 
            // rbArchiveMaximum
            // 
            rbArchiveMaximum.AutoSize = true;
            rbArchiveMaximum.Location = new Point(403, 294);
            rbArchiveMaximum.Name = "rbArchiveMaximum";
            rbArchiveMaximum.Size = new Size(192, 34);
            rbArchiveMaximum.TabIndex = 39;
            rbArchiveMaximum.Text = "Maximum compression\nApprox. 75–90% smaller archive";
            rbArchiveMaximum.UseVisualStyleBackColor = true;
            // 
            // SettingsMainForm
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ControlLightLight;
            ClientSize = new Size(686, 429);
            Font = new Font("Segoe UI", 9F);
            Controls.Add(rbArchiveMaximum);
            Controls.Add(rbArchiveLossless);
            Controls.Add(chkStartWithWindows);
            Controls.Add(chkbxArchive);
            Controls.Add(lblDay);
            Controls.Add(numDay);
            Controls.Add(chkbxDelete);
            Controls.Add(lbldb);
            Controls.Add(numSilenceTimeout);
            Controls.Add(lblSilenceTime);
            Controls.Add(numSensitivity);
            Controls.Add(lblSensitivity);
            Controls.Add(chkSilenceDetector);
            Controls.Add(btnBrowse);
            Controls.Add(txtRecordingsPath);
            Controls.Add(lblRecFold);
            Controls.Add(cmbAudioDevice);
            Controls.Add(lblOutputDevice);
            Controls.Add(lblSettingsOutput);
            Controls.Add(btnTestMail);
            Controls.Add(lblSmtpPort);
            Controls.Add(lblSmtpHost);
            Controls.Add(lblMailTo);
            Controls.Add(lblFromPassword);
            Controls.Add(lblFromEmail);
            Controls.Add(txtSmtpPort);
            Controls.Add(txtSmtpHost);
            Controls.Add(txtFromEmail);
            Controls.Add(btnCancel);
            Controls.Add(btnOk);
            Controls.Add(txtFromPassword);
            Controls.Add(txtMailTo);
            Controls.Add(Mail);
            Controls.Add(TextSett);
            Name = "SettingsMainForm";
            Opacity = 0.9D;
            Text = "SettingsMainForm";
            ((System.ComponentModel.ISupportInitialize)numSensitivity).EndInit();
            ((System.ComponentModel.ISupportInitialize)numSilenceTimeout).EndInit();
            ((System.ComponentModel.ISupportInitialize)numDay).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Label TextSett;
        private Label Mail;
        private TextBox txtMailTo;
        private TextBox txtFromPassword;
        private Button btnOk;
        private Button btnCancel;
        private TextBox txtFromEmail;
        private TextBox txtSmtpHost;
        private TextBox txtSmtpPort;
        private Label lblFromEmail;
        private Label lblFromPassword;
        private Label lblMailTo;
        private Label lblSmtpHost;
        private Label lblSmtpPort;
        private Button btnTestMail;
        private Label lblSettingsOutput;
        private Label lblOutputDevice;
        private ComboBox cmbAudioDevice;
        private Label lblRecFold;
        private TextBox txtRecordingsPath;
        private Button btnBrowse;
        private CheckBox chkSilenceDetector;
        private Label lblSensitivity;
        private NumericUpDown numSensitivity;
        private Label lblSilenceTime;
        private NumericUpDown numSilenceTimeout;
        private Label lbldb;
        private CheckBox chkbxDelete;
        private NumericUpDown numDay;
        private Label lblDay;
        private CheckBox chkbxArchive;
        private CheckBox chkStartWithWindows;
        private RadioButton rbArchiveLossless;
        private RadioButton rbArchiveMaximum;
    }
}
