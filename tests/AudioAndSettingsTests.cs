/*
 * Drives the Settings dialog and the listen buttons through the running program and checks what
 * lands on disk and in the registry: the saved settings file, the Run value for starting with
 * Windows, and the WAV files the output devices write. Each test opens Settings from the main
 * form, edits controls by name on the UI thread, closes the dialog with a button, then reads back
 * the file or key. The listen test checks device choice, stopping and switching by parsing the
 * header of the file that the chosen device completed.
 */
using System.Text.Json;
using Microsoft.Win32;

namespace StreamRecorders2.Tests
{
    public class AudioAndSettingsTests : ProgramTest
    {
        /// <summary>
        /// The per-user key whose values Windows starts at logon; the program's value is named
        /// StreamRecorder2.
        /// </summary>
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        private static SettingsMainForm OpenSettings(MainForm form)
        {
            // The click is queued rather than run in place because it opens a modal dialog, which
            // OpenForm then waits for.
            Ui.ClickLater(Ui.Run(() => Ui.Button(form, "Settings")));
            return Ui.OpenForm<SettingsMainForm>();
        }

        [Fact]
        public void SettingsListTheDevicesAndOkSavesTheValuesWithTheMailPasswordEncrypted()
        {
            MainForm form = StartProgram();
            SettingsMainForm settings = OpenSettings(form);
            Ui.Run(() =>
            {
                ComboBox devices = Ui.Named<ComboBox>(settings, "cmbAudioDevice");
                // A fresh settings file leaves the first of the two devices selected.
                Assert.Equal(2, devices.Items.Count);
                Assert.Equal(0, devices.SelectedIndex);
                devices.SelectedIndex = 1;
                Ui.Named<TextBox>(settings, "txtSmtpHost").Text = "mail.example.com";
                Ui.Named<TextBox>(settings, "txtSmtpPort").Text = "2525";
                Ui.Named<TextBox>(settings, "txtFromPassword").Text = "hunter2";
            });
            Ui.CloseWith(settings, "OK");

            JsonElement saved = JsonDocument.Parse(File.ReadAllText(Beside("settings.json"))).RootElement;
            Assert.Equal(1, saved.GetProperty("AudioDeviceNumber").GetInt32());
            Assert.Equal(2525, saved.GetProperty("SmtpPort").GetInt32());
            // The stored password differs from what was typed, yet loading the settings gives the
            // typed text back.
            Assert.NotEqual("hunter2", saved.GetProperty("FromPassword").GetString());
            Assert.Equal("hunter2", SettingsService.Load().FromPassword);

            // Reopening the dialog must show the saved values, with the password back in readable
            // form in its box.
            settings = OpenSettings(form);
            Ui.Run(() =>
            {
                Assert.Equal(1, Ui.Named<ComboBox>(settings, "cmbAudioDevice").SelectedIndex);
                Assert.Equal("mail.example.com", Ui.Named<TextBox>(settings, "txtSmtpHost").Text);
                Assert.Equal("hunter2", Ui.Named<TextBox>(settings, "txtFromPassword").Text);
            });
            Ui.CloseWith(settings, "Cancel");
        }

        [Fact]
        public void AnUnparsablePortShowsAMessageAndSavesNothing()
        {
            MainForm form = StartProgram();
            // The file's text before the attempt, to prove that the rejected OK wrote nothing.
            string before = File.ReadAllText(Beside("settings.json"));
            SettingsMainForm settings = OpenSettings(form);
            Ui.Run(() =>
            {
                Ui.Named<TextBox>(settings, "txtSmtpPort").Text = "25x";
                Ui.Named<TextBox>(settings, "txtSmtpHost").Text = "changed.example.com";
            });
            // OK is queued because the bad port makes it show a modal message box.
            Ui.ClickLater(Ui.Run(() => Ui.Button(settings, "OK")));

            Ui.CloseWith(Ui.OpenMessageBox(), "OK");
            // After the message is closed the dialog is still open, waiting for a valid port.
            Assert.Contains(settings, Ui.Run(() => Application.OpenForms.Cast<Form>().ToList()));
            Assert.Equal(before, File.ReadAllText(Beside("settings.json")));
        }

        [Fact]
        public void StartWithWindowsSetsAndClearsTheRunValue()
        {
            // Windows has the key; stubs/start makes it in Mono's registry.
            Registry.CurrentUser.CreateSubKey(RunKey)!.Dispose();
            MainForm form = StartProgram();

            SettingsMainForm settings = OpenSettings(form);
            Ui.Run(() => Ui.Named<CheckBox>(settings, "chkStartWithWindows").Checked = true);
            Ui.CloseWith(settings, "OK");
            // Checking the box adds a value under the program's name to the Run key, and
            // unchecking it removes that value.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey)!)
                Assert.NotNull(key.GetValue("StreamRecorder2"));

            settings = OpenSettings(form);
            Ui.Run(() =>
            {
                CheckBox box = Ui.Named<CheckBox>(settings, "chkStartWithWindows");
                Assert.True(box.Checked);
                box.Checked = false;
            });
            Ui.CloseWith(settings, "OK");
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey)!)
                Assert.Null(key.GetValue("StreamRecorder2"));
        }

        /// <summary>
        /// Rate and channels from the WAV header that the device completed, and its sample bytes.
        /// </summary>
        private static (int Rate, int Channels, int DataBytes) DeviceFile(int device)
        {
            byte[] wav = File.ReadAllBytes(Beside($"audio-out/device-{device}.wav"));
            // In the 44-byte header the writer produces, channels sit at offset 22, the sample
            // rate at 24 and the data size at 40, after a 16-byte fmt chunk.
            return (BitConverter.ToInt32(wav, 24), BitConverter.ToInt16(wav, 22), BitConverter.ToInt32(wav, 40));
        }

        [Fact]
        public void ListenPlaysTheStreamOnTheChosenDeviceStopsAndSwitches()
        {
            AppSettings chosen = Settings();
            chosen.AudioDeviceNumber = 1;
            // The device is chosen in the saved settings before the program starts, so listening
            // writes into device 1's file.
            SettingsService.Save(chosen);
            Station first = NewStation(Station.Wav(44100, (2, 0.5)));
            // The two stations differ in sample rate, so the completed file's rate shows which
            // station was played last.
            Station second = NewStation(Station.Wav(22050, (2, 0.5)));
            MainForm form = StartProgram(Channel("First", first.Url), Channel("Second", second.Url));
            ChannelInfo one = Row(form, "First");
            ChannelInfo two = Row(form, "Second");
            WaitForStatus(one, "Online");
            WaitForStatus(two, "Online");
            string file = Beside("audio-out/device-1.wav");

            Ui.Run(() => one.ListenButton!.PerformClick());
            Assert.Equal("🔊", Ui.Run(() => one.ListenButton!.Text));
            // At 44100 Hz with 16-bit mono samples the device writes 88200 bytes a second, so
            // 44100 bytes is about half a second of playback.
            Ui.WaitUntil(() => File.Exists(file) && new FileInfo(file).Length > 44100);
            Ui.Run(() => one.ListenButton!.PerformClick());
            Assert.Equal("🔇", Ui.Run(() => one.ListenButton!.Text));
            // The header's data size stays 0 until playback ends and the header is rewritten, so a
            // non-zero size means the file is complete.
            Ui.WaitUntil(() => DeviceFile(1).DataBytes > 0);
            (int rate, int channels, int data) = DeviceFile(1);
            // The data size must equal the file length less the 44-byte header, for a mono stream
            // at 44100 Hz.
            Assert.Equal((44100, 1, new FileInfo(file).Length - 44), (rate, channels, (long)data));

            Ui.Run(() => one.ListenButton!.PerformClick());
            // Starting the second channel's listening silences the first, so only one channel
            // plays at a time.
            Ui.Run(() => two.ListenButton!.PerformClick());
            Assert.Equal("🔇", Ui.Run(() => one.ListenButton!.Text));
            Assert.Equal("🔊", Ui.Run(() => two.ListenButton!.Text));
            // At 22050 Hz mono, 22050 bytes is again about half a second.
            Ui.WaitUntil(() => new FileInfo(file).Length > 22050);
            Ui.Run(() => two.ListenButton!.PerformClick());
            Ui.WaitUntil(() => DeviceFile(1).DataBytes > 0);
            // The completed file now carries the second station's rate.
            Assert.Equal(22050, DeviceFile(1).Rate);
        }
    }
}
