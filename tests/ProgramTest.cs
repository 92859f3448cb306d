/*
 * The constructor sets each test up by removing channels.json and saving settings that point at a
 * per-instance temp recordings folder, with silence detection off. Helpers build stations and
 * channel entries, start the main window on the shared UI thread, and look rows up through their
 * buttons' Tag. Own and StartProgram keep what they create. Dispose then stops monitoring and
 * recording on every row, closes every open form, disposes owned stations and removes the folder.
 */
namespace StreamRecorders2.Tests
{
    /// <summary>
    /// Each test starts from no channels.json and fresh settings.json beside the program, with its
    /// own recordings folder; what it started is stopped after it.
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps one test's recordings out of another's.
        /// </summary>
        protected readonly string Recordings =
            Path.Combine(Path.GetTempPath(), "recordings-" + Guid.NewGuid().ToString("N"));
        private readonly List<IDisposable> owned = new();
        private readonly List<MainForm> forms = new();

        protected ProgramTest()
        {
            File.Delete(Beside("channels.json"));
            SettingsService.Save(Settings());
        }

        protected static string Repo
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                // Walks up from the build output to the first folder that holds a stubs directory.
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                    dir = dir.Parent!;
                return dir.FullName;
            }
        }

        protected static string Beside(string name) => Path.Combine(AppContext.BaseDirectory, name);

        protected AppSettings Settings() =>
            new AppSettings { RecordingsPath = Recordings, SilenceDetectorEnabled = false };

        protected T Own<T>(T thing) where T : IDisposable
        {
            owned.Add(thing);
            return thing;
        }

        protected Station NewStation(byte[]? wav = null) =>
            Own(new Station(wav ?? Station.Wav(44100, (2, 0.5))));

        protected static ChannelInfo Channel(string name, string url, bool showMusicTitles = false) =>
            new ChannelInfo { Name = name, Url = url, ShowMusicTitles = showMusicTitles };

        /// <summary>
        /// Saves the channels to channels.json and opens the main window, as the program starts.
        /// </summary>
        protected MainForm StartProgram(params ChannelInfo[] channels)
        {
            ConfigService.Save(channels.ToList());
            // The window is created and shown through Ui.Run, so it belongs to the shared UI
            // thread whose message loop drives it.
            MainForm form = Ui.Run(() =>
            {
                var main = new MainForm();
                main.Show();
                return main;
            });
            forms.Add(form);
            return form;
        }

        protected static List<Panel> Rows(MainForm form) =>
            Ui.Run(() => Ui.Named<FlowLayoutPanel>(form, "pnlChannels").Controls.OfType<Panel>().ToList());

        /// <summary>
        /// The channel whose row shows this name, read from its buttons' Tag.
        /// </summary>
        protected static ChannelInfo Row(MainForm form, string name) =>
            Rows(form).Select(r => (ChannelInfo)Ui.Run(() => r.Controls.OfType<Button>().First().Tag))
                .Single(c => c.Name == name);

        protected static Button RowButton(MainForm form, string name, string text) =>
            Ui.Run(() => Ui.Button(Row(form, name).RowPanel!, text));

        protected static void WaitForStatus(ChannelInfo channel, string status, double seconds = 15) =>
            Ui.WaitUntil(() => channel.StatusLabel!.Text == status, seconds, $"{channel.Name} {status}");

        protected static long Size(string folder) =>
            Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : 0;

        public void Dispose()
        {
            foreach (MainForm form in forms)
            {
                Ui.Run(() =>
                {
                    // Distinct because several buttons of a row can carry the same ChannelInfo, so
                    // each channel is stopped once.
                    foreach (ChannelInfo channel in Ui.All(form).OfType<Button>().Select(b => b.Tag).OfType<ChannelInfo>().Distinct())
                    {
                        channel.Monitoring = false;
                        channel.MonitorToken?.Cancel();
                        channel.RecordToken?.Cancel();
                    }
                    // ToList copies OpenForms first, since closing a form removes it from that
                    // collection during the loop.
                    foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                        open.Close();
                    form.Dispose();
                });
            }
            foreach (IDisposable thing in owned)
                thing.Dispose();
            // Only a directory is removed here; a test that puts a file at this path deletes it
            // itself.
            if (Directory.Exists(Recordings))
                Directory.Delete(Recordings, true);
        }
    }
}
