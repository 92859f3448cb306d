/*
 * Exercises the main window of the running program: one row per saved channel, adding, editing and
 * deleting channels through their dialogs, the monitor's online and offline display with pause,
 * stream titles, retries with backoff against a dead or ending server, and the About box. Tests
 * start the program with a list of channels, find rows and their buttons by name or glyph, and
 * wait for status text. They then check channels.json against what the window shows.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace StreamRecorders2.Tests
{
    public class MainWindowTests : ProgramTest
    {
        /// <summary>
        /// Parses channels.json beside the program as a JSON array with one element per channel.
        /// </summary>
        private static JsonElement[] SavedChannels() =>
            JsonDocument.Parse(File.ReadAllText(Beside("channels.json"))).RootElement.EnumerateArray().ToArray();

        [Fact]
        public void StartShowsARowPerSavedChannelAndMonitorsEach()
        {
            Station station = NewStation();
            MainForm form = StartProgram(
                Channel("Up", station.Url),
                Channel("Down", "http://127.0.0.1:1/"));

            Assert.Equal(2, Rows(form).Count);
            WaitForStatus(Row(form, "Up"), "Online");
            WaitForStatus(Row(form, "Down"), "Offline");
            Assert.True(Row(form, "Down").Monitoring);
            // The pause glyph on the row shows that monitoring is running for the offline channel
            // too.
            Assert.Equal("⏸", RowButton(form, "Down", "⏸").Text);
        }

        [Fact]
        public void AddChannelOkAddsAPausedRowAndSavesItCancelAddsNothing()
        {
            MainForm form = StartProgram();
            Button add = Ui.Run(() => Ui.Button(form, "Add channel"));

            Ui.ClickLater(add);
            AddChannelForm dialog = Ui.OpenForm<AddChannelForm>();
            Ui.Run(() =>
            {
                dialog.ChannelName = "Jazz";
                dialog.ChannelUrl = "http://127.0.0.1:1/jazz";
                dialog.ShowMusicTitles = true;
                Ui.Button(dialog, "OK").PerformClick();
            });
            // The row appears only after the dialog returns to the main form, so the count is
            // polled.
            Ui.WaitUntil(() => Rows(form).Count == 1);
            ChannelInfo added = Row(form, "Jazz");
            // A newly added channel starts paused and shows the play glyph, yet it is saved at
            // once with its URL and title flag.
            Assert.False(added.Monitoring);
            Assert.Equal("▶", Ui.Run(() => added.PlayButton!.Text));
            JsonElement saved = SavedChannels().Single();
            Assert.Equal("http://127.0.0.1:1/jazz", saved.GetProperty("Url").GetString());
            Assert.True(saved.GetProperty("ShowMusicTitles").GetBoolean());

            Ui.ClickLater(add);
            dialog = Ui.OpenForm<AddChannelForm>();
            Ui.Run(() => dialog.ChannelName = "Never");
            // Cancel must leave both the rows and the saved file at one channel.
            Ui.CloseWith(dialog, "Cancel");
            Assert.Single(Rows(form));
            Assert.Single(SavedChannels());
        }

        [Fact]
        public void EditChannelFillsTheDialogAndSavesTheChanges()
        {
            MainForm form = StartProgram(Channel("Old", "http://127.0.0.1:1/old"));

            Ui.ClickLater(RowButton(form, "Old", "⚙"));
            AddChannelForm dialog = Ui.OpenForm<AddChannelForm>();
            Ui.Run(() =>
            {
                Assert.Equal("Old", dialog.ChannelName);
                Assert.Equal("http://127.0.0.1:1/old", dialog.ChannelUrl);
                Assert.False(dialog.ShowMusicTitles);
                dialog.ChannelName = "New";
                dialog.ChannelUrl = "http://127.0.0.1:1/new";
                dialog.ShowMusicTitles = true;
                Ui.Button(dialog, "OK").PerformClick();
            });
            // Saving the edit shows a message box, which must be closed before the row is read.
            Ui.CloseWith(Ui.OpenMessageBox(), "OK");

            ChannelInfo channel = Row(form, "New");
            Assert.Equal("New", Ui.Run(() => channel.NameLabel!.Text));
            JsonElement json = SavedChannels().Single();
            Assert.Equal("New", json.GetProperty("Name").GetString());
            Assert.Equal("http://127.0.0.1:1/new", json.GetProperty("Url").GetString());
            Assert.True(json.GetProperty("ShowMusicTitles").GetBoolean());
        }

        [Fact]
        public void DeleteAsksThenStopsMonitoringAndRecordingAndForgetsTheChannel()
        {
            Station station = NewStation();
            MainForm form = StartProgram(Channel("Gone", station.Url), Channel("Kept", "http://127.0.0.1:1/"));
            ChannelInfo channel = Row(form, "Gone");
            WaitForStatus(channel, "Online");
            Ui.Run(() => RowButton(form, "Gone", "🔴").PerformClick());
            // The recording must have written bytes before the delete, so a later stop can be
            // seen.
            Ui.WaitUntil(() => Size(Recordings) > 0);

            Ui.ClickLater(RowButton(form, "Gone", "🗑"));
            // Answering No keeps both rows.
            Ui.CloseWith(Ui.OpenMessageBox(), "No");
            Assert.Equal(2, Rows(form).Count);

            Ui.ClickLater(RowButton(form, "Gone", "🗑"));
            Ui.CloseWith(Ui.OpenMessageBox(), "Yes");
            Ui.WaitUntil(() => Rows(form).Count == 1);
            Assert.Equal("Kept", SavedChannels().Single().GetProperty("Name").GetString());

            // Once every station connection has closed, three seconds with no growth in the
            // recordings and no new connections show that monitoring and recording both stopped.
            Ui.WaitUntil(() => station.Open == 0, 10, "station connections closed");
            long size = Size(Recordings);
            int connections = station.Connections;
            Thread.Sleep(3000);
            Assert.Equal(size, Size(Recordings));
            Assert.Equal(connections, station.Connections);
        }

        [Fact]
        public void MonitorShowsOnlineWithMovingMetersAndPauseShowsOffline()
        {
            Station station = NewStation();
            MainForm form = StartProgram(Channel("Live", station.Url));
            ChannelInfo channel = Row(form, "Live");

            WaitForStatus(channel, "Online");
            Assert.Equal(Color.White, Ui.Run(() => channel.RowPanel!.BackColor));
            var frames = new HashSet<Color>();
            // Ten samples taken 150 ms apart must catch exactly two colours on the second meter,
            // so it keeps changing while the stream plays.
            for (int i = 0; i < 10; i++, Thread.Sleep(150))
                frames.Add(Ui.Run(() => channel.Meter2!.BackColor));
            Assert.Equal(2, frames.Count);

            Ui.Run(() => channel.PlayButton!.PerformClick());
            WaitForStatus(channel, "Offline");
            Assert.Equal("▶", Ui.Run(() => channel.PlayButton!.Text));
            // Pausing turns the row MistyRose. Once the connections have closed and half a second
            // has passed, the first meter must be LightGray.
            Assert.Equal(Color.MistyRose, Ui.Run(() => channel.RowPanel!.BackColor));
            Ui.WaitUntil(() => station.Open == 0, 10, "connections closed on pause");
            Thread.Sleep(500);
            Assert.Equal(Color.LightGray, Ui.Run(() => channel.Meter1!.BackColor));

            Ui.Run(() => channel.PlayButton!.PerformClick());
            WaitForStatus(channel, "Online");
        }

        [Fact]
        public void ShowMusicTitlesShowsTheStreamTitleAndBitrate()
        {
            Station station = NewStation();
            station.Title = "Band - Tune";
            // With titles on, the row shows the station's stream title and the bitrate.
            MainForm form = StartProgram(Channel("Titled", station.Url, showMusicTitles: true));
            ChannelInfo channel = Row(form, "Titled");

            // The first look comes before the stream is up; the next one 30 s later.
            Ui.WaitUntil(() => channel.SongLabel!.Text == "Band - Tune", 45, "title");
            Assert.Equal("705 kbps", Ui.Run(() => channel.BitrateLabel!.Text));
        }

        /// <summary>
        /// An empty reply closes each connection unanswered, which allows at most 3 connections in
        /// eight seconds.
        /// </summary>
        [Theory]
        [InlineData("", 3)]
        // Headers, then the stream ends; each try also has the format probe's connection.
        [InlineData("HTTP/1.0 200 OK\r\n\r\n", 6)]
        public void AnUnreachableOrEndingChannelIsRetriedWithBackoffAndShowsOffline(string reply, int most)
        {
            // A server on a free port that counts connections. With a reply set, it reads the
            // request headers up to the blank line, writes the reply and closes; disposing the
            // client closes the connection.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int attempts = 0;
            Task.Run(async () =>
            {
                while (true)
                {
                    using TcpClient client = await listener.AcceptTcpClientAsync();
                    Interlocked.Increment(ref attempts);
                    var request = new StreamReader(client.GetStream());
                    // With an empty reply no request is read, so the connection closes right after
                    // it is accepted.
                    while (reply != "" && await request.ReadLineAsync() is { Length: > 0 })
                    {
                    }
                    byte[] bytes = System.Text.Encoding.ASCII.GetBytes(reply);
                    client.GetStream().Write(bytes, 0, bytes.Length);
                }
            });
            try
            {
                MainForm form = StartProgram(Channel("Dropped", $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/"));

                // Eight seconds of tries. Because of the backoff the attempts stay within the
                // row's bound, and at least one must have come.
                Thread.Sleep(8000);
                WaitForStatus(Row(form, "Dropped"), "Offline");
                Assert.InRange(attempts, 1, most);
            }
            finally
            {
                // Stopping the listener makes the pending accept fail, which ends the server loop.
                listener.Stop();
            }
        }

        [Fact]
        public void AboutShowsTheProgramsNameAndVersion()
        {
            MainForm form = StartProgram();

            Ui.ClickLater(Ui.Run(() => Ui.Button(form, "About")));
            AboutMainForm about = Ui.OpenForm<AboutMainForm>();
            string[] texts = Ui.Run(() => Ui.All(about).Select(c => c.Text).ToArray());
            // The texts come from the assembly's product name and version, so they change with
            // those values.
            Assert.Contains("StreamRecorder2", texts);
            Assert.Contains("Version 2.0.2", texts);
            Ui.CloseWith(about, "OK");
        }
    }
}
