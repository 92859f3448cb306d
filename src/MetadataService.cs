/*
 * Fetches a stream's current title and its advertised bitrate. Each call opens its own HTTP
 * connection with the ICY metadata request header and returns an empty string on any failure.
 * GetCurrentSong reads past the first block of audio to the first embedded metadata block and
 * pulls out the StreamTitle value. GetBitrate looks only at the icy-br response header. The two
 * methods share no state and can be called in any order.
 */
using System.Text;
using System.Windows.Forms;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using System.IO.Compression;

namespace StreamRecorders2
{
    public static class MetadataService
    {
        /// <summary>
        /// Haalt de huidige track op via ICY metadata.
        /// </summary>
        public static async Task<string> GetCurrentSong(string url)
        {
            try
            {
                // A new client per call means no connection or header is shared between calls.
                using var client = new HttpClient();

                client.DefaultRequestHeaders.Add(
                    "Icy-MetaData",
                    "1");

                // ResponseHeadersRead returns once headers arrive, so the endless audio body is
                // read only as far as the code below asks.
                using var response =
                    await client.GetAsync(
                        url,
                        HttpCompletionOption.ResponseHeadersRead);

                // Without icy-metaint the server interleaves no metadata, so there is nothing to
                // find.
                if (!response.Headers.Contains("icy-metaint"))
                {
                    return "";
                }

                // A non-numeric header makes int.Parse throw, which the outer catch turns into an
                // empty string.
                int metaInt = int.Parse(
                    response.Headers.GetValues("icy-metaint").First());

                if (metaInt < 0)
                {
                    return "";
                }

                using var stream =
                    await response.Content.ReadAsStreamAsync();

                // Audio data overslaan
                byte[] audioBuffer = new byte[8192];

                int totalRead = 0;

                // Skips exactly metaInt audio bytes, capping each read at the remaining count so
                // the next byte is the length byte; with metaInt 20000 the reads ask for up to
                // 8192, 8192, then 3616.
                while (totalRead < metaInt)
                {
                    int read = await stream.ReadAsync(
                        audioBuffer,
                        0,
                        Math.Min(audioBuffer.Length, metaInt - totalRead));

                    if (read <= 0)
                    {
                        return "";
                    }

                    totalRead += read;
                }

                // Lengte metadata
                int metadataLength = stream.ReadByte() * 16;

                // The length byte counts 16-byte units, so a byte of 3 means 48 bytes follow; 0
                // means no metadata this time, and end of stream gives -1 * 16 = -16, both
                // returning empty.
                if (metadataLength <= 0)
                {
                    return "";
                }

                byte[] metadataBuffer =
                    new byte[metadataLength];

                int totalMetaRead = 0;

                // ReadAsync may return fewer bytes than asked, so this loops until the whole block
                // is in.
                while (totalMetaRead < metadataLength)
                {
                    int read = await stream.ReadAsync(
                        metadataBuffer,
                        totalMetaRead,
                        metadataLength - totalMetaRead);

                    if (read <= 0)
                    {
                        return "";
                    }

                    totalMetaRead += read;
                }

                string metadata =
                    Encoding.UTF8.GetString(metadataBuffer);

                // Takes the text between StreamTitle=' and the next ';, so StreamTitle='A -
                // B';StreamUrl=''; yields A - B.
                int start =
                    metadata.IndexOf("StreamTitle='");

                if (start < 0)
                {
                    return "";
                }

                start += "StreamTitle='".Length;

                int end =
                    metadata.IndexOf("';", start);

                if (end < 0)
                {
                    return "";
                }

                return metadata.Substring(
                    start,
                    end - start);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Haalt bitrate uit ICY header.
        /// </summary>
        public static async Task<string> GetBitrate(string url)
        {
            try
            {
                using var client = new HttpClient();

                client.DefaultRequestHeaders.Add(
                    "Icy-MetaData",
                    "1");

                using var response =
                    await client.GetAsync(
                        url,
                        HttpCompletionOption.ResponseHeadersRead);

                // A header of 128 becomes "128 kbps"; a missing or blank header gives an empty
                // string.
                if (response.Headers.TryGetValues(
                    "icy-br",
                    out var bitrateValues))
                {
                    string bitrate =
                        bitrateValues.FirstOrDefault();

                    if (!string.IsNullOrWhiteSpace(bitrate))
                    {
                        return bitrate + " kbps";
                    }
                }

                return "";
            }
            catch
            {
                return "";
            }
        }
    }
}
