/*
 * Checks the program's email alerts against a local SMTP server started for each test: a test
 * message sent from Settings, a rejected login, offline and online mails when a station stops and
 * restarts, and offline and restored mails when the silence detector fires. Each test saves SMTP
 * settings that point at that server before the program starts. It then polls the server's stored
 * messages by a fragment of their body and compares their subjects.
 */
namespace StreamRecorders2.Tests
{
    public class AlertTests : ProgramTest
    {
        /// <summary>
        /// Starts the mail server, fills fresh settings with its host, port and account through
        /// Apply, lets the test change more fields, then saves. The tests call it before
        /// StartProgram, so the program loads these values. A password other than the server's
        /// makes the login fail.
        /// </summary>
        private MailStandIn NewMailServer(Action<AppSettings>? change = null, string password = MailStandIn.Password)
        {
            MailStandIn mail = Own(new MailStandIn(Repo));
            AppSettings settings = mail.Apply(Settings(), password);
            change?.Invoke(settings);
            SettingsService.Save(settings);
            return mail;
        }

        [Fact]
        public void TestEmailArrivesThroughTheSavedSmtpSettings()
        {
            MailStandIn mail = NewMailServer();
            // The settings file must not contain the password as plain text.
            Assert.DoesNotContain(MailStandIn.Password, File.ReadAllText(Beside("settings.json")));
            MainForm form = StartProgram();

            Ui.ClickLater(Ui.Run(() => Ui.Button(form, "Settings")));
            SettingsMainForm settings = Ui.OpenForm<SettingsMainForm>();
            Ui.Run(() => Ui.Button(settings, "Test EMail").PerformClick());
            Form sent = Ui.OpenMessageBox();
            Assert.Equal("SMTP", Ui.Run(() => sent.Text));
            Assert.Equal(new[] { "Stream Recorder Test" }, mail.Subjects("Test email from Stream Recorder."));
            Assert.Contains("To: operator@example.com", mail.Messages.Single());
        }

        [Fact]
        public async Task AWrongPasswordGivesAnError()
        {
            MailStandIn mail = NewMailServer(password: "wrong");

            // Only the thrown exception matters here, and no message may reach the server's
            // folder.
            await Assert.ThrowsAnyAsync<Exception>(EmailService.SendTestEmail);
            Assert.Empty(mail.Messages);
        }

        [Fact]
        public void AStoppedStationMailsOfflineOnceAndOnlineWhenBack()
        {
            MailStandIn mail = NewMailServer();
            Station station = NewStation();
            MainForm form = StartProgram(Channel("Fading", station.Url));
            ChannelInfo channel = Row(form, "Fading");
            WaitForStatus(channel, "Online");

            station.Stop();
            WaitForStatus(channel, "Offline");
            // Subjects filters on the quoted channel name in the body; the first wait needs one
            // such mail, the second needs two.
            Ui.WaitUntil(() => mail.Subjects("'Fading'").Count == 1, 20, "offline mail");
            station.Start();
            WaitForStatus(channel, "Online", 30);
            Ui.WaitUntil(() => mail.Subjects("'Fading'").Count == 2, 20, "online mail");
            // Waits three seconds so that a repeated mail would arrive before the exact list is
            // compared.
            Thread.Sleep(3000);
            Assert.Equal(new[] { "Stream Offline", "Stream Online" }, mail.Subjects("'Fading'"));
        }

        [Fact]
        public void SilenceMailsOfflineAndSoundBackMailsRestored()
        {
            MailStandIn mail = NewMailServer(s =>
            {
                s.SilenceDetectorEnabled = true;
                s.SilenceTimeoutSeconds = 1;
            });
            Station station = NewStation(Station.Wav(44100, (4, 0), (4, 0.9)));
            MainForm form = StartProgram(Channel("Quiet", station.Url));
            ChannelInfo channel = Row(form, "Quiet");
            WaitForStatus(channel, "Online");

            // The silence mail names the channel with a suffix, so it is filtered apart from the
            // later restored mail.
            Ui.WaitUntil(() => mail.Subjects("'Quiet (Silence Detected)'").SequenceEqual(new[] { "Stream Offline" }), 20, "silence mail");
            // While the stream is silent, the level label shows its floor of -96.0 dB.
            Assert.Equal("-96.0 dB", Ui.Run(() => channel.LevelLabel!.Text));
            Ui.WaitUntil(() => mail.Subjects("'Quiet'").Contains("Stream Audio Restored"), 20, "restored mail");
            WaitForStatus(channel, "Online");
            // Once sound is back, the label's number before the space is parsed in the current
            // culture and must lie between -8 and 0 dB.
            Assert.InRange(double.Parse(Ui.Run(() => channel.LevelLabel!.Text).Split(' ')[0], System.Globalization.CultureInfo.CurrentCulture), -8, 0);
        }
    }
}
