/*
 * Serves a WAV as an endless HTTP 1.0 radio stream from a free loopback port. The constructor
 * splits the header from the samples and starts a thread that accepts clients. Each client gets a
 * background thread that reads its request and answers with icy headers. It then writes
 * MetaInt-byte pieces, each followed by a title block when requested, paced to the WAV's byte
 * rate. The clients list, always used under its lock, lets Open count live connections and Stop
 * close them; Start listens again on the same port.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace StreamRecorders2.Tests
{
    /// <summary>
    /// A radio station on 127.0.0.1 for the tests: sends a WAV file's header once, then its samples
    /// in a loop, in real time, with icy-br, icy-name and icy-genre headers and, when asked,
    /// icy-metaint and StreamTitle blocks. Counts the connections it has had and has open.
    /// </summary>
    public sealed class Station : IDisposable
    {
        private readonly byte[] header;
        private readonly byte[] body;
        /// <summary>
        /// Bytes per second of audio, read from the WAV header; it paces sending and gives icy-br.
        /// </summary>
        private readonly int byteRate;
        private readonly List<TcpClient> clients = new();
        private TcpListener listener;
        private int connections;

        public Station(byte[] wav)
        {
            // A live stream has no end, so the header's sizes are left open.
            header = wav.Take(44).ToArray();
            // Offsets 4 and 40 hold the RIFF and data sizes; -1 writes all bits set, the largest
            // size.
            BitConverter.GetBytes(-1).CopyTo(header, 4);
            BitConverter.GetBytes(-1).CopyTo(header, 40);
            body = wav.Skip(44).ToArray();
            // Offset 28 holds the byte rate: 44100 Hz mono 16-bit gives 88200.
            byteRate = BitConverter.ToInt32(wav, 28);
            // Port 0 lets the system pick a free port; Port keeps it so Start can listen there
            // again.
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Accept();
        }

        public int Port { get; }
        public string Url => $"http://127.0.0.1:{Port}/";
        public string Title { get; set; } = "Artist - Song";
        public string ContentType { get; set; } = "audio/mpeg";
        public int MetaInt { get; set; } = 8192;
        public int Connections => connections;

        public int Open
        {
            get
            {
                lock (clients)
                    return clients.Count;
            }
        }

        /// <summary>
        /// A mono 16-bit WAV of 440 Hz parts, each lasting its seconds at its amplitude (0 to 1).
        /// </summary>
        public static byte[] Wav(int rate, params (double Seconds, double Amplitude)[] parts)
        {
            // Each part gives Seconds * rate samples: (1, 0.5) at 44100 Hz is 44100 samples
            // peaking near 16383.
            var samples = parts.SelectMany(p => Enumerable.Range(0, (int)(p.Seconds * rate))
                .Select(i => (short)(p.Amplitude * 32767 * Math.Sin(2 * Math.PI * 440 * i / rate)))).ToArray();
            var wav = new MemoryStream();
            var w = new BinaryWriter(wav);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write(36 + samples.Length * 2);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(rate);
            w.Write(rate * 2);
            w.Write((short)2);
            w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(samples.Length * 2);
            foreach (short sample in samples)
                w.Write(sample);
            return wav.ToArray();
        }

        private void Accept()
        {
            // Each accept loop keeps its own listener, so a loop started before Stop ends when
            // that listener stops and never takes clients from the one Start makes.
            TcpListener current = listener;
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = current.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        // AcceptTcpClient throws once its listener is stopped, which ends this
                        // thread.
                        return;
                    }
                    Interlocked.Increment(ref connections);
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                var request = new StreamReader(stream, Encoding.ASCII);
                bool withMeta = false;
                string? line;
                // Reads request headers up to the blank line that ends them, or to the end of the
                // stream.
                while (!string.IsNullOrEmpty(line = request.ReadLine()))
                    withMeta |= line!.Replace(" ", "").Equals("Icy-MetaData:1", StringComparison.OrdinalIgnoreCase);
                byte[] head = Encoding.ASCII.GetBytes(
                    $"HTTP/1.0 200 OK\r\nContent-Type: {ContentType}\r\nicy-br: {byteRate * 8 / 1000}\r\n" +
                    "icy-name: Test station\r\nicy-genre: Testing\r\n" +
                    (withMeta ? $"icy-metaint: {MetaInt}\r\n" : "") + "\r\n");
                stream.Write(head, 0, head.Length);

                var clock = System.Diagnostics.Stopwatch.StartNew();
                long sent = 0;
                while (true)
                {
                    var piece = new MemoryStream();
                    // Fills exactly MetaInt audio bytes: sent counts audio bytes only, so the
                    // header goes out once and the samples then wrap.
                    while (piece.Length < MetaInt)
                    {
                        long at = sent + piece.Length;
                        int take = MetaInt - (int)piece.Length;
                        if (at < header.Length)
                            piece.Write(header, (int)at, Math.Min(take, header.Length - (int)at));
                        else
                        {
                            // With a body of 88200 bytes, at = 44 + 88200 gives from = 0, back to
                            // the first sample.
                            int from = (int)((at - header.Length) % body.Length);
                            piece.Write(body, from, Math.Min(take, body.Length - from));
                        }
                    }
                    if (withMeta)
                    {
                        byte[] title = Encoding.UTF8.GetBytes($"StreamTitle='{Title}';");
                        // Zero-padded to a multiple of 16, with the length byte counting 16-byte
                        // blocks: StreamTitle='Artist - Song'; is 28 bytes, padded to 32, length
                        // byte 2.
                        Array.Resize(ref title, (title.Length + 15) / 16 * 16);
                        piece.WriteByte((byte)(title.Length / 16));
                        piece.Write(title, 0, title.Length);
                    }
                    stream.Write(piece.ToArray(), 0, (int)piece.Length);
                    sent += MetaInt;
                    // Milliseconds of audio sent less the time elapsed: one 8192-byte piece at
                    // 88200 bytes/s is (8192 - 44) * 1000 / 88200 = 92 ms of audio, so right after
                    // the start it sleeps about that long.
                    long ahead = (sent - header.Length) * 1000 / byteRate - clock.ElapsedMilliseconds;
                    if (ahead > 0)
                        Thread.Sleep((int)ahead);
                }
            }
            catch (Exception)
            {
                // The listener closed the connection, or the client left.
            }
            finally
            {
                client.Close();
                lock (clients)
                    clients.Remove(client);
            }
        }

        /// <summary>
        /// Closes every connection and refuses new ones until Start.
        /// </summary>
        public void Stop()
        {
            // The listener stops first so no client joins while the others are closed; the lock
            // keeps Serve threads from removing entries mid-loop.
            listener.Stop();
            lock (clients)
                foreach (TcpClient client in clients)
                    client.Close();
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Accept();
        }

        public void Dispose() => Stop();
    }
}
