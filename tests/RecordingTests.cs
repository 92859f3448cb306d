/*
 * Drives recording through the main window against local stations. Each test waits for the
 * channel's row to show Online, clicks its record button and inspects the files written to a
 * subfolder of the recordings folder named after the channel. Other tests cover a failed start
 * reported in a message box, a channel saved as recording, and the weekly schedule dialog with a
 * due slot. The rest call the archive and auto-delete services directly after saving the settings
 * they read.
 */
using System.IO.Compression;

namespace StreamRecorders2.Tests
{
    public class RecordingTests : ProgramTest
    {
        [Fact]
        public void RecordWritesTheStreamIntoAFileUntilStopped()
        {
            Station station = NewStation();
            MainForm form = StartProgram(Channel("Rec", station.Url));
            ChannelInfo channel = Row(form, "Rec");
            WaitForStatus(channel, "Online");

            Ui.Run(() => channel.RecButton!.PerformClick());
            Assert.Equal("⏹", Ui.Run(() => channel.RecButton!.Text));
            string folder = Path.Combine(Recordings, "Rec");
            // The station sends 88200 bytes a second, so 100,000 bytes is a little over a second
            // of stream.
            Ui.WaitUntil(() => Size(folder) > 100_000);
            string file = Directory.GetFiles(folder).Single();
            // The file is named after its start time, and an audio/mpeg stream gets .mp3.
            Assert.Matches(@"^\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.mp3$", Path.GetFileName(file));

            Ui.Run(() => channel.RecButton!.PerformClick());
            Assert.Equal("🔴", Ui.Run(() => channel.RecButton!.Text));
            // A second for the last writes to land; then the size must stay the same for another
            // 1.5 s.
            Thread.Sleep(1000);
            long size = Size(folder);
            Thread.Sleep(1500);
            Assert.Equal(size, Size(folder));
            // The station begins with a WAV header, so RIFF at the start shows the file begins
            // with the stream's first bytes.
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 4));
            Assert.DoesNotContain("MessageBoxForm", Ui.Run(() => Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name).ToList()));
        }

        [Fact]
        public void AFailedRecordingShowsItsMessageAndPutsTheRowBack()
        {
            // A file where the recordings folder should be makes creating the channel's folder
            // fail.
            File.WriteAllText(Recordings, "not a folder");
            Station station = NewStation();
            MainForm form = StartProgram(Channel("Fail", station.Url));
            ChannelInfo channel = Row(form, "Fail");
            WaitForStatus(channel, "Online");

            // ClickLater, since the message box is modal and a blocking Run would not return until
            // it closed.
            Ui.ClickLater(channel.RecButton!);
            Ui.CloseWith(Ui.OpenMessageBox(), "OK");
            Assert.Equal("🔴", Ui.Run(() => channel.RecButton!.Text));
            Assert.False(channel.Recording);
            // Dispose deletes only a directory at this path, so the file is removed here.
            File.Delete(Recordings);
        }

        [Fact]
        public void AChannelSavedWhileRecordingStartsNotRecording()
        {
            Station station = NewStation();
            ChannelInfo saved = Channel("Saved", station.Url);
            saved.Recording = true;
            MainForm form = StartProgram(saved);
            ChannelInfo channel = Row(form, "Saved");
            WaitForStatus(channel, "Online");

            // Had the saved flag been taken as recording, this click would stop instead and no
            // file would appear.
            Ui.Run(() => channel.RecButton!.PerformClick());
            Ui.WaitUntil(() => Size(Path.Combine(Recordings, "Saved")) > 0);
        }

        [Fact]
        public void AnAacStreamIsRecordedAsAac()
        {
            Station station = NewStation();
            station.ContentType = "audio/aac";
            MainForm form = StartProgram(Channel("Aac", station.Url));
            ChannelInfo channel = Row(form, "Aac");
            WaitForStatus(channel, "Online");

            Ui.Run(() => channel.RecButton!.PerformClick());
            string folder = Path.Combine(Recordings, "Aac");
            Ui.WaitUntil(() => Size(folder) > 0);
            Assert.EndsWith(".aac", Directory.GetFiles(folder).Single());
        }

        [Fact]
        public void ScheduleOkSavesTheSlotsCancelKeepsThemAndADueSlotRecords()
        {
            Station station = NewStation();
            MainForm form = StartProgram(Channel("Sched", station.Url));
            ChannelInfo channel = Row(form, "Sched");
            // The slot due two minutes on, so a slot that ends before the first minute tick is not
            // the one ticked; a tick in the next slot then comes within three minutes.
            DateTime soon = DateTime.Now.AddMinutes(2);
            // Monday is day 0 and each day has twelve two-hour slots: on a Wednesday at 15:30, (3
            // + 6) % 7 = 2 and 2 * 12 + 15 / 2 = 31.
            int due = ((int)soon.DayOfWeek + 6) % 7 * 12 + soon.Hour / 2;

            void ClickDueSlotThen(string button)
            {
                Ui.ClickLater(RowButton(form, "Sched", "📅"));
                ScheduleForm schedule = Ui.OpenForm<ScheduleForm>();
                Ui.Run(() =>
                {
                    List<Panel> slots = Ui.All(schedule).OfType<Panel>().Where(p => p.Tag is ScheduleCell).ToList();
                    // Seven days of twelve slots give 84 cells.
                    Assert.Equal(7 * 12, slots.Count);
                    Ui.Click(slots.Single(p => p.Tag is ScheduleCell c && c.Day * 12 + c.Slot == due));
                });
                Ui.CloseWith(schedule, button);
            }

            ClickDueSlotThen("Cancel");
            // Cancel leaves every slot off, though one was clicked.
            Assert.DoesNotContain(true, channel.Schedule.Slots);

            ClickDueSlotThen("Ok");
            // Turns the slot flags into the indexes that are on; only the clicked one may be.
            Assert.Equal(new[] { due }, channel.Schedule.Slots.Select((on, i) => on ? i : -1).Where(i => i >= 0));
            Assert.Contains("true", File.ReadAllText(Beside("channels.json")));

            // The schedule is checked each minute; the due slot starts recording once online.
            Ui.WaitUntil(() => channel.Recording, 200, "recording by schedule");
            // The flag shows the recording came from the schedule, not the button.
            Assert.True(channel.RecordingBySchedule);
            Ui.WaitUntil(() => Size(Path.Combine(Recordings, "Sched")) > 0);
        }

        private static string Yesterday => DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");

        private string[] RecordingsOfYesterday()
        {
            string folder = Path.Combine(Recordings, "Arch");
            Directory.CreateDirectory(folder);
            byte[] wav = Station.Wav(44100, (1, 0.5));
            // The second name has only an hour after the date, and both are expected in the zip,
            // so the date at the start picks the day.
            string[] files = { $"{Yesterday}_10-00-00.mp3", $"{Yesterday}_11.mp3" };
            foreach (string file in files)
                File.WriteAllBytes(Path.Combine(folder, file), wav);
            // Today's file must stay out of the archive.
            File.WriteAllBytes(Path.Combine(folder, DateTime.Today.ToString("yyyy-MM-dd") + "_09-00-00.mp3"), wav);
            return files;
        }

        [Fact]
        public void ArchiveZipsYesterdaysFilesAsTheyAreAndDeletesThem()
        {
            string[] files = RecordingsOfYesterday();
            AppSettings settings = Settings();
            settings.ArchiveEnabled = true;
            SettingsService.Save(settings);

            ArchiveService.Archive();

            string folder = Path.Combine(Recordings, "Arch");
            using ZipArchive zip = ZipFile.OpenRead(Path.Combine(folder, Yesterday + ".zip"));
            Assert.Equal(files.OrderBy(f => f), zip.Entries.Select(e => e.Name).OrderBy(f => f));
            // Each entry is as long as the WAV written, so the files are stored unchanged with the
            // default settings.
            Assert.All(zip.Entries, e => Assert.Equal(Station.Wav(44100, (1, 0.5)).Length, e.Length));
            // Afterwards only the zip and today's file remain, so yesterday's files were deleted.
            Assert.Equal(new[] { Yesterday + ".zip", DateTime.Today.ToString("yyyy-MM-dd") + "_09-00-00.mp3" }.OrderBy(f => f),
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            // Releases the zip before Archive opens it again; the using disposes it once more at
            // the end, which has no further effect.
            zip.Dispose();

            // A later run that day adds the files found then to the day's zip, once each.
            RecordingsOfYesterday();
            File.WriteAllBytes(Path.Combine(folder, $"{Yesterday}_23-00-00.mp3"), new byte[10]);
            ArchiveService.Archive();
            using ZipArchive again = ZipFile.OpenRead(Path.Combine(folder, Yesterday + ".zip"));
            Assert.Equal(files.Append($"{Yesterday}_23-00-00.mp3").OrderBy(f => f), again.Entries.Select(e => e.Name).OrderBy(f => f));
        }

        [Fact]
        public void ArchiveWithMaximumCompressionZipsFilesReencodedTo8KHzMono()
        {
            RecordingsOfYesterday();
            AppSettings settings = Settings();
            settings.ArchiveEnabled = true;
            // Re-encoding instead of storing the files, at the smallest setting.
            settings.ArchiveLossless = false;
            settings.ArchiveMaximumCompression = true;
            SettingsService.Save(settings);

            ArchiveService.Archive();

            string folder = Path.Combine(Recordings, "Arch");
            string unpacked = Path.Combine(Recordings, "unpacked");
            ZipFile.ExtractToDirectory(Path.Combine(folder, Yesterday + ".zip"), unpacked);
            string[] entries = Directory.GetFiles(unpacked);
            Assert.Equal(2, entries.Length);
            foreach (string entry in entries)
            {
                // ffprobe must be on the PATH; it prints codec, sample rate and channel count for
                // each stream as bare CSV.
                var probe = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffprobe",
                    $"-v error -show_entries stream=codec_name,sample_rate,channels -of csv=p=0 \"{entry}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                })!;
                Assert.Equal("mp3,8000,1", probe.StandardOutput.ReadToEnd().Trim());
            }
            // The folder keeps only the zip and today's file.
            Assert.Equal(2, Directory.GetFiles(folder).Length);
        }

        [Fact]
        public void AutoDeleteRemovesFilesOlderThanTheSetDays()
        {
            string folder = Path.Combine(Recordings, "Old");
            Directory.CreateDirectory(folder);
            // The name says 2020 but the file's time is now, so a one-day limit keeps it: age
            // comes from the file's time.
            string file = Path.Combine(folder, "2020-01-01_10-00-00.mp3");
            File.WriteAllText(file, "audio");
            AppSettings settings = Settings();
            settings.AutoDeleteEnabled = true;
            settings.AutoDeleteDays = 1;
            SettingsService.Save(settings);

            RecordingCleanupService.Cleanup();
            Assert.True(File.Exists(file));

            // A file made now is older than zero days a moment later.
            Thread.Sleep(50);
            settings.AutoDeleteDays = 0;
            SettingsService.Save(settings);
            RecordingCleanupService.Cleanup();
            Assert.False(File.Exists(file));

            // A blank path is the Recordings folder in the working directory, where recording
            // then writes.
            string before = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Recordings;
            try
            {
                // Relative, so it resolves under the changed current directory.
                string fallback = Path.Combine("Recordings", "Old", "old.mp3");
                Directory.CreateDirectory(Path.GetDirectoryName(fallback)!);
                File.WriteAllText(fallback, "audio");
                Thread.Sleep(50);
                settings.RecordingsPath = "";
                SettingsService.Save(settings);
                RecordingCleanupService.Cleanup();
                Assert.False(File.Exists(fallback));
            }
            finally
            {
                // Restored so later tests run from the usual working directory.
                Environment.CurrentDirectory = before;
            }
        }
    }
}
