/*
 * Starts a child SMTP server for one test and reads back what it stores. The constructor picks a
 * free loopback port, launches the server with a fixed account and a new temporary folder, and
 * waits for its ready line. Apply copies that address and account into program settings, Messages
 * and Subjects read the stored .eml files, and Dispose kills the server and deletes the folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace StreamRecorders2.Tests
{
    /// <summary>
    /// Runs stubs/smtp-server on a free port of 127.0.0.1 and reads the messages it stored.
    /// </summary>
    sealed class MailStandIn : IDisposable
    {
        public const string User = "recorder@example.com";
        public const string Password = "secret";
        private readonly Process server;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N"));

        public MailStandIn(string repo)
        {
            // Port 0 lets the system choose a free port, and the listener is stopped again so that
            // the server can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = Process.Start(new ProcessStartInfo(
                Path.Combine(repo, "stubs", "smtp-server"),
                $"--port {Port} --user {User} --password {Password} --folder \"{folder}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            })!;
            // The server must print ready as its first line; otherwise its error output becomes
            // the exception message.
            if (server.StandardOutput.ReadLine() != "ready")
                throw new InvalidOperationException(server.StandardError.ReadToEnd());
        }

        public int Port { get; }

        /// <summary>
        /// The settings a user enters in Settings for this server.
        /// </summary>
        public AppSettings Apply(AppSettings settings, string password = Password)
        {
            settings.SmtpHost = "localhost";
            settings.SmtpPort = Port;
            settings.FromEmail = User;
            settings.FromPassword = password;
            settings.MailTo = "operator@example.com";
            return settings;
        }

        /// <summary>
        /// Files are read in name order, and a folder that does not exist yet gives an empty list.
        /// </summary>
        public List<string> Messages =>
            Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.eml").OrderBy(f => f).Select(File.ReadAllText).ToList()
                : new List<string>();

        /// <summary>
        /// Keeps the messages whose text contains bodyPart and takes the first Subject header of
        /// each. A message with no such header gives an empty string, and Trim drops the carriage
        /// return that .* keeps before a CRLF line end.
        /// </summary>
        public List<string> Subjects(string bodyPart) =>
            Messages.Where(m => m.Contains(bodyPart))
                .Select(m => Regex.Match(m, "^Subject: (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim())
                .ToList();

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }
}
