/*
 * Fills the settings dialog from the stored settings when it is built and writes the edited values
 * back when OK is pressed. The constructor lists the WaveOut playback devices, loads settings
 * through SettingsService.Load, and copies each field into its control. btnOk_Click copies the
 * controls back into that same settings object, applies the startup choice through StartupService,
 * saves, and closes with DialogResult.OK. The archive quality radio buttons are enabled only while
 * the archive check box is checked.
 */
using NAudio.Wave;

namespace StreamRecorders2
{
    public partial class SettingsMainForm : Form
    {
        public SettingsMainForm()
        {
            InitializeComponent();
            this.Text = "Settings";

            // Each device's position in the combo box equals its WaveOut device number, so
            // SelectedIndex can be stored directly as AudioDeviceNumber.
            for (int i = 0; i < WaveOut.DeviceCount; i++)
            {
                var capabilities = WaveOut.GetCapabilities(i);
                cmbAudioDevice.Items.Add(capabilities.ProductName);
            }

            settings = SettingsService.Load();
            if (cmbAudioDevice.Items.Count > 0)
            {
                // A stored number outside the current list, such as 3 when only two devices exist,
                // falls back to device 0. With no devices, nothing is selected, SelectedIndex
                // stays -1, and OK saves -1.
                if (settings.AudioDeviceNumber >= 0 && settings.AudioDeviceNumber < cmbAudioDevice.Items.Count)
                {
                    cmbAudioDevice.SelectedIndex = settings.AudioDeviceNumber;
                }
                else
                {
                    cmbAudioDevice.SelectedIndex = 0;
                }
            }

            txtSmtpHost.Text = settings.SmtpHost;
            txtSmtpPort.Text = settings.SmtpPort.ToString();
            txtFromEmail.Text = settings.FromEmail;
            txtFromPassword.Text = settings.FromPassword;
            txtMailTo.Text = settings.MailTo;
            txtRecordingsPath.Text = settings.RecordingsPath;
            chkSilenceDetector.Checked = settings.SilenceDetectorEnabled;
            // Value throws ArgumentOutOfRangeException outside the control's range. The threshold
            // range is -8 to -2 in steps of 0.1, the timeout range is 10 to 3600, and numDay keeps
            // the default range of 0 to 100.
            numSensitivity.Value = settings.SilenceThresholdDb;
            numSilenceTimeout.Value = settings.SilenceTimeoutSeconds;
            chkbxDelete.Checked = settings.AutoDeleteEnabled;
            numDay.Value = settings.AutoDeleteDays;
            chkbxArchive.Checked = settings.ArchiveEnabled;
            // The two radio buttons share a container, so checking one unchecks the other. If both
            // flags are false, neither button ends up checked.
            rbArchiveLossless.Checked = settings.ArchiveLossless;
            rbArchiveMaximum.Checked = settings.ArchiveMaximumCompression;
            rbArchiveLossless.Enabled = chkbxArchive.Checked;
            rbArchiveMaximum.Enabled = chkbxArchive.Checked;
            chkStartWithWindows.Checked = StartupService.IsStartupEnabled();
        }

        private AppSettings settings;

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            settings.SmtpHost = txtSmtpHost.Text.Trim();

            // On a bad port the dialog stays open. SmtpHost is already copied into the in-memory
            // settings, but nothing is saved.
            if (!int.TryParse(txtSmtpPort.Text, out int port))
            {
                MessageBox.Show("Неверный SMTP порт");
                return;
            }

            settings.SmtpPort = port;
            settings.FromEmail = txtFromEmail.Text.Trim();
            settings.FromPassword = txtFromPassword.Text;
            settings.MailTo = txtMailTo.Text.Trim();
            settings.AudioDeviceNumber = cmbAudioDevice.SelectedIndex;

            settings.RecordingsPath = txtRecordingsPath.Text;
            settings.SilenceDetectorEnabled = chkSilenceDetector.Checked;
            // The cast truncates toward zero, so a threshold of -7.5 is stored as -7.
            settings.SilenceThresholdDb = (int)numSensitivity.Value;
            settings.SilenceTimeoutSeconds = (int)numSilenceTimeout.Value;
            settings.AutoDeleteEnabled = chkbxDelete.Checked;
            settings.AutoDeleteDays = (int)numDay.Value;
            settings.ArchiveEnabled = chkbxArchive.Checked;
            settings.ArchiveLossless = rbArchiveLossless.Checked;
            settings.ArchiveMaximumCompression = rbArchiveMaximum.Checked;
            settings.StartWithWindows = chkStartWithWindows.Checked;
            StartupService.SetStartup(settings.StartWithWindows);
            SettingsService.Save(settings);
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Exceptions are caught here because an async void handler has no caller that could
        /// observe them.
        /// </summary>
        private async void btnTestMail_Click(object sender, EventArgs e)
        {
            try
            {
                await EmailService.SendTestEmail();

                MessageBox.Show(
                "Test message sent.",
                "SMTP",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                ex.Message,
                "Error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            }
        }

        private void btnBrowse_Click(object? sender, EventArgs e)
        {
            using FolderBrowserDialog dlg = new();
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                txtRecordingsPath.Text = dlg.SelectedPath;
            }
        }

        private void chkbxArchive_CheckedChanged(object sender, EventArgs e)
        {
            rbArchiveLossless.Enabled = chkbxArchive.Checked;
            rbArchiveMaximum.Enabled = chkbxArchive.Checked;
        }
    }
}
