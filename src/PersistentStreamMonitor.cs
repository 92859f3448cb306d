/*
 * Keeps one long-lived HTTP connection open per channel and reports each channel's state through
 * the OnStatusUpdated event. StartMonitoring builds a StreamConnection per channel and starts
 * MonitorStreamAsync, which sends the request, reads the ICY headers and hands the body to
 * ReadStreamContinuously. That loop tracks the latest StreamTitle from the inline metadata and
 * raises an online update at most every 500 ms. Any failure other than cancellation ends the
 * channel's task with one offline update, and the task does not retry. Stop cancels the shared
 * parent token and waits for the tasks; Dispose also releases each connection's client and token
 * source.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;

namespace StreamRecorders2
{
    public class PersistentStreamMonitor : IDisposable
    {
        /// <summary>
        /// Connections keyed by channel id; filled by StartMonitoring and emptied only by Dispose,
        /// so Stop leaves them in place.
        /// </summary>
        private Dictionary<int, StreamConnection> _activeConnections = new();
        /// <summary>
        /// Parent source for the current run; each connection's own source is linked to it, so one
        /// Cancel reaches every channel. Null before a start and after Stop.
        /// </summary>
        private CancellationTokenSource? _cts;

        /// <summary>
        /// Raised from inside the per-channel tasks; a handler that throws during an online update
        /// ends that channel's task, and the catch then raises an offline update.
        /// </summary>
        public event Action<ChannelStatusUpdate>? OnStatusUpdated;

        public void StartMonitoring(List<Channel> channels)
        {
            // A restart first stops the last start's tasks and releases their clients.
            Dispose();

            _cts = new CancellationTokenSource();

            foreach (var channel in channels)
            {
                // The infinite timeout means a server that never answers keeps the request waiting
                // until cancellation.
                var connection = new StreamConnection
                {
                    ChannelId = channel.Id,
                    Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan },
                    Cts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token)
                };

                // The task starts running here and is stored so Stop can wait for it.
                connection.MonitoringTask = MonitorStreamAsync(channel, connection, _cts.Token);
                _activeConnections[channel.Id] = connection;
            }
        }

        private async Task MonitorStreamAsync(Channel channel, StreamConnection connection, CancellationToken parentToken)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, channel.StreamUrl);

                // Vraag ICY metadata op
                request.Headers.Add("Icy-MetaData", "1");
                request.Headers.Add("Connection", "Keep-Alive");
                request.Headers.Add("User-Agent", "CastMonitor/1.0");

                // Uses the connection's linked token, so cancelling the parent aborts both the
                // request and the later body reads.
                using var response = await connection.Client.SendAsync(request,
                    HttpCompletionOption.ResponseHeadersRead,
                    connection.Cts.Token);

                if (!response.IsSuccessStatusCode)
                {
                    // A non-success status is reported offline once and the task ends.
                    OnStatusUpdated?.Invoke(new ChannelStatusUpdate
                    {
                        ChannelId = channel.Id,
                        IsOnline = false,
                        Timestamp = DateTime.UtcNow
                    });
                    return;
                }

                // Lees ICY headers
                string icyBitrate = GetHeaderValue(response.Headers, "icy-br");
                string icyGenre = GetHeaderValue(response.Headers, "icy-genre");
                string icyName = GetHeaderValue(response.Headers, "icy-name");

                int bitrate = 0;
                // A missing or non-numeric icy-br leaves bitrate at 0; the icy-genre value is
                // passed on and reported in every update's CurrentArtist.
                int.TryParse(icyBitrate, out bitrate);

                // Lees stream en parse metadata continu
                await ReadStreamContinuously(channel.Id, response, bitrate, icyGenre, connection.Cts.Token);
            }
            catch (OperationCanceledException)
            {
                // Normaal bij stoppen
            }
            catch (HttpRequestException ex)
            {
                // Both catch blocks send the same offline update; only cancellation ends silently.
                OnStatusUpdated?.Invoke(new ChannelStatusUpdate
                {
                    ChannelId = channel.Id,
                    IsOnline = false,
                    Timestamp = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                OnStatusUpdated?.Invoke(new ChannelStatusUpdate
                {
                    ChannelId = channel.Id,
                    IsOnline = false,
                    Timestamp = DateTime.UtcNow
                });
            }
        }

        /// <summary>
        /// Runs until the server closes the stream, which throws, or the token is cancelled, keeping
        /// the last seen title across updates.
        /// </summary>
        private async Task ReadStreamContinuously(
            int channelId,
            HttpResponseMessage response,
            int bitrate,
            string genre,
            CancellationToken token)
        {
            using var stream = await response.Content.ReadAsStreamAsync();
            byte[] buffer = new byte[4096 * 2]; // 8KB buffer
            // Counts audio bytes since the last metadata block and returns to zero each time the
            // interval is reached.
            int bytesSinceLastMetadata = 0;
            // The interval comes from the icy-metaint header; without it no metadata is sent.
            int.TryParse(GetHeaderValue(response.Headers, "icy-metaint"), out int metadataInterval);
            string lastTitle = "";
            DateTime lastUpdate = DateTime.UtcNow;

            while (true)
            {
                // A read stops at the interval, so the metadata length byte is read next.
                int bytesRead = await stream.ReadAsync(buffer, 0,
                    metadataInterval > 0 ? Math.Min(buffer.Length, metadataInterval - bytesSinceLastMetadata) : buffer.Length,
                    token);
                // A zero-byte read means the server ended the stream, which is reported offline.
                if (bytesRead == 0) throw new IOException("The server closed the stream.");

                // With an interval of 16000 the reads ask for 8192, then 7808, after which the
                // count reaches 16000 and the metadata block is read.
                bytesSinceLastMetadata += bytesRead;

                // Lees en parse ICY metadata wanneer het interval bereikt is
                if (metadataInterval > 0 && bytesSinceLastMetadata >= metadataInterval)
                {
                    // Errors while reading metadata are swallowed; a cancellation thrown in here
                    // is swallowed too but surfaces at the next ReadAsync with the same token.
                    try
                    {
                        // No read crosses the interval, so the count restarts at zero.
                        bytesSinceLastMetadata = 0;

                        // ICY metadata header (1 byte lengte)
                        int metadataLength = stream.ReadByte();
                        // ReadByte gives -1 at end of stream; that skips the metadata, and the
                        // next read returns 0 and throws.
                        if (metadataLength >= 0)
                        {
                            // A byte of 2 means 32 bytes follow; 0 means no metadata this
                            // interval, so the previous title stays.
                            metadataLength *= 16;
                            if (metadataLength > 0)
                            {
                                byte[] metadataBuffer = new byte[metadataLength];
                                int totalRead = 0;
                                while (totalRead < metadataLength)
                                {
                                    int read = await stream.ReadAsync(metadataBuffer, totalRead, metadataLength - totalRead, token);
                                    // A closed stream stops this loop early; the unread tail stays
                                    // zero and is trimmed in ParseIcyMetadata.
                                    if (read == 0) break;
                                    totalRead += read;
                                }

                                // Parse de ICY metadata string
                                var metadata = ParseIcyMetadata(metadataBuffer);
                                // A block without StreamTitle keeps lastTitle unchanged.
                                if (metadata.ContainsKey("StreamTitle"))
                                {
                                    lastTitle = metadata["StreamTitle"];
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // Update status maximaal 2x per seconde
                if ((DateTime.UtcNow - lastUpdate).TotalMilliseconds >= 500)
                {
                    // Checked only after a read, so a stalled stream sends no updates; AudioLevel
                    // comes from the latest chunk alone, which after a metadata block is the audio
                    // read just before it.
                    lastUpdate = DateTime.UtcNow;

                    OnStatusUpdated?.Invoke(new ChannelStatusUpdate
                    {
                        ChannelId = channelId,
                        IsOnline = true,
                        CurrentTitle = lastTitle,
                        CurrentArtist = genre,
                        Bitrate = bitrate,
                        AudioLevel = CalculateAudioLevel(buffer, bytesRead),
                        Timestamp = DateTime.UtcNow
                    });
                }
            }
        }

        /// <summary>
        /// Decodes the block as UTF-8, drops trailing zero padding and captures the quoted values,
        /// so StreamTitle='Song';StreamUrl=''; gives StreamTitle "Song" and StreamUrl empty; a key
        /// whose pattern does not match is absent from the result.
        /// </summary>
        private Dictionary<string, string> ParseIcyMetadata(byte[] buffer)
        {
            var metadata = new Dictionary<string, string>();

            try
            {
                string metadataString = Encoding.UTF8.GetString(buffer).TrimEnd('\0');

                // Format: StreamTitle='Title' StreamUrl='URL';
                var match = Regex.Match(metadataString, @"StreamTitle='([^']*)'");
                if (match.Success)
                {
                    metadata["StreamTitle"] = match.Groups[1].Value;
                }

                match = Regex.Match(metadataString, @"StreamUrl='([^']*)'");
                if (match.Success)
                {
                    metadata["StreamUrl"] = match.Groups[1].Value;
                }
            }
            catch
            {
            }

            return metadata;
        }

        /// <summary>
        /// Reads the bytes as consecutive 16-bit values via BitConverter, ignoring an odd trailing
        /// byte, and returns their RMS in dB relative to 32768, clamped to -60..0.
        /// </summary>
        private double CalculateAudioLevel(byte[] buffer, int length)
        {
            try
            {
                // Eenvoudige RMS berekening voor audio niveau
                long sum = 0;
                int count = 0;

                for (int i = 0; i < length - 1; i += 2)
                {
                    short sample = BitConverter.ToInt16(buffer, i);
                    sum += (long)sample * sample;
                    count++;
                }

                // Fewer than 2 bytes give no sample and the floor of -60.
                if (count == 0) return -60;

                double rms = Math.Sqrt(sum / (double)count);
                // The 0.0001 offset keeps the log finite: silence gives 20*log10(0.0001) = -80,
                // clamped to -60, and an RMS of 16384 gives about -6.
                double db = 20 * Math.Log10(rms / 32768.0 + 0.0001);

                return Math.Max(-60, Math.Min(0, db));
            }
            catch
            {
                return -60;
            }
        }

        /// <summary>
        /// Returns the first value of the named header, or an empty string when it is absent or the
        /// lookup throws.
        /// </summary>
        private string GetHeaderValue(HttpHeaders headers, string name)
        {
            try
            {
                if (headers.TryGetValues(name, out var values))
                {
                    return values.FirstOrDefault() ?? "";
                }
            }
            catch { }

            return "";
        }

        public void Stop()
        {
            _cts?.Cancel();

            try
            {
                // Waits at most 5 seconds in total; a task still running after that keeps running
                // and Stop returns anyway.
                Task.WaitAll(_activeConnections.Values
                    .Where(x => x.MonitoringTask != null)
                    .Select(x => x.MonitoringTask)
                    .ToArray(), 5000);
            }
            catch { }

            // The source is disposed and cleared, so a second Stop, or Dispose after Stop, finds
            // nothing to cancel.
            _cts?.Dispose();
            _cts = null;
        }

        public void Dispose()
        {
            Stop();

            // Runs after Stop, so the tasks have been cancelled and given up to 5 seconds before
            // their clients and sources are released.
            foreach (var connection in _activeConnections.Values)
            {
                try
                {
                    connection.Client?.Dispose();
                    connection.Cts?.Dispose();
                }
                catch { }
            }

            // Clearing lets a later StartMonitoring build a fresh set.
            _activeConnections.Clear();
        }

        /// <summary>
        /// Per-channel state: the client for its request, its running task and a token source
        /// linked to the monitor's parent source.
        /// </summary>
        public class StreamConnection
        {
            public int ChannelId { get; set; }
            public HttpClient Client { get; set; }
            public Task MonitoringTask { get; set; }
            public CancellationTokenSource Cts { get; set; }
        }
    }
}
