/*
 * Re-encodes one audio file into a small 8 kHz mono 16 kbit/s copy by running ffmpeg.exe from the
 * program's folder as a hidden child process. The codec is chosen from the output file's
 * extension. The call blocks until ffmpeg exits, and a nonzero exit code becomes an exception
 * carrying ffmpeg's error output.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace StreamRecorders2
{
    public static class AudioCompressionService
    {
        public static bool Compress(
            string inputFile,
            string outputFile)
        {
            string ext =
                Path.GetExtension(outputFile)
                    .ToLower();

            // For example, "clip.M4A" lowercases to ".m4a" and gets aac, while ".mp3", ".wav" or
            // no extension at all fall through to libmp3lame.
            string codec = ext switch
            {
                ".aac" => "aac",
                ".m4a" => "aac",
                _ => "libmp3lame"
            };

            string ffmpeg =
                Path.Combine(
                    AppContext.BaseDirectory,
                    "ffmpeg.exe");

            if (!File.Exists(ffmpeg))
            {
                throw new FileNotFoundException(
                    "ffmpeg.exe not found.");
            }

            // Each path is quoted, so spaces in file names are safe.
            ProcessStartInfo psi =
                new()
                {
                    FileName = ffmpeg,

                    Arguments =
                        "-y " +
                        $"-i \"{inputFile}\" " +

                        $"-c:a {codec} " +

                        // 8 kHz
                        "-ar 8000 " +

                        // Mono
                        "-ac 1 " +

                        "-b:a 16k " +

                        $"\"{outputFile}\"",

                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true
                };

            using Process process =
                new()
                {
                    StartInfo = psi
                };

            process.Start();

            // Standard error is read to the end before WaitForExit, because waiting first could
            // hang once ffmpeg fills the redirected pipe.
            string stderr =
                process.StandardError
                       .ReadToEnd();

            process.WaitForExit();

            if (process.ExitCode != 0)
            {
                throw new Exception(stderr);
            }

            // After a zero exit code, this returns whether the output file now exists.
            return File.Exists(outputFile);
        }
    }
}
