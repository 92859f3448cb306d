/*
 * Records one channel's stream to disk until the stream ends or the token is cancelled, and starts
 * a new file whenever the local clock hour changes. It loads the recordings folder from settings
 * on each call and creates a subfolder named after the channel. It picks the file extension from
 * the response Content-Type, then copies the body in 8 KB chunks. After each read it stores the
 * chunk's byte count in the channel's ActivityLevel.
 */
using System;
using System.Windows.Forms;
using NAudio.Wave;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Net.Http;
using NAudio.Codecs;
using NAudio.Mixer;
using NAudio.MediaFoundation;
using NAudio.SoundFont;

namespace StreamRecorders2
{
    public static class RecorderService
    {
        public static async Task RecordStream(
            ChannelInfo channel,
            CancellationToken token)
        {
            var settings =
                SettingsService.Load();

            // An empty setting falls back to a relative Recordings folder, the same one
            // RecordingCleanupService uses.
            string baseFolder =
                string.IsNullOrWhiteSpace(settings.RecordingsPath)
                    ? "Recordings"
                    : settings.RecordingsPath;

            string folder =
                Path.Combine(
                    baseFolder,
                    channel.Name);

            Directory.CreateDirectory(folder);

            using var client = new HttpClient();
            using var response =
                await client.GetAsync(
                    channel.Url,
                    HttpCompletionOption.ResponseHeadersRead,
                    token);
            // Stays .mp3 by default; a media type containing aac, such as audio/aac, gives .aac,
            // while audio/mpeg and any other type give .mp3.
            string extension = ".mp3";

            if (response.Content.Headers.ContentType != null)
            {
                string mediaType =
                    response.Content.Headers.ContentType.MediaType.ToLower();

                if (mediaType.Contains("aac"))
                    extension = ".aac";

                else if (mediaType.Contains("mpeg"))
                    extension = ".mp3";
            }

            string fileName =
                Path.Combine(
                    folder,
                    DateTime.Now.ToString(
                        "yyyy-MM-dd_HH-mm-ss")
                    + extension);
            // Runs after the name is built but before the file is created, so an error status
            // throws without leaving an empty file.
            response.EnsureSuccessStatusCode();
            using var stream =
                await response.Content.ReadAsStreamAsync();
            var file =
                File.Create(fileName);
            try
            {
                int currentHour =
                     DateTime.Now.Hour;

                byte[] buffer =
                    new byte[8192];

                while (!token.IsCancellationRequested)
                {
                    // Checked before each read; the first file's name carries minutes and seconds,
                    // later ones only the hour, so a start at 14:37:05 writes ..._14-37-05, then
                    // ..._15 once a read happens after 15:00.
                    if (DateTime.Now.Hour != currentHour)
                    {
                        await file.FlushAsync(token);

                        file.Close();

                        currentHour = DateTime.Now.Hour;

                        fileName =
                            Path.Combine(
                                folder,
                                DateTime.Now.ToString(
                                    "yyyy-MM-dd_HH")
                                + extension);

                        file =
                            File.Create(fileName);
                    }

                    int bytesRead =
                        await stream.ReadAsync(
                                buffer,
                                0,
                                buffer.Length,
                                token
                        );

                    // Raw byte count of the last read, 0 to 8192, not a sound level.
                    channel.ActivityLevel =
                        bytesRead;

                    // Zero bytes means the server ended the stream.
                    if (bytesRead == 0)
                        break;

                    await file.WriteAsync(
                            buffer,
                            0,
                            bytesRead,
                            token
                    );
                }

                // Reached at end of stream or when cancellation is seen between reads; a
                // cancellation during a read throws instead, skipping this flush and leaving the
                // finally to dispose the file.
                await file.FlushAsync();

                file.Close();
            }
            finally
            {
                // Disposes whichever file is current, since file is reassigned at each hour
                // change.
                file.Dispose();
            }
        }
    }
}
