/*
 * Sends plain-text notification mails through MailKit. Each public method fixes a subject and body
 * and hands them to SendMail, which reloads the settings, opens a new SMTP connection with
 * STARTTLS, logs in, sends one message and disconnects, keeping nothing between calls. Any failure
 * shows up as a fault of the returned Task.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using System.Threading.Tasks;

namespace StreamRecorders2
{
    public static class EmailService
    {
        private static async Task SendMail(
             string subject,
             string body)
        {
            AppSettings settings =
                SettingsService.Load();

            using var client = new SmtpClient();

            // StartTls requires the server to offer STARTTLS, otherwise the connect fails before
            // any credentials are sent.
            await client.ConnectAsync(
                settings.SmtpHost,
                settings.SmtpPort,
                SecureSocketOptions.StartTls);

            await client.AuthenticateAsync(
                settings.FromEmail,
                settings.FromPassword);

            var message = new MimeMessage();

            // MailboxAddress.Parse throws on an empty or malformed address, so a blank FromEmail
            // or MailTo faults the task after the login has already succeeded.
            message.From.Add(
                MailboxAddress.Parse(
                    settings.FromEmail));

            message.To.Add(
                MailboxAddress.Parse(
                    settings.MailTo));

            message.Subject = subject;

            message.Body =
                new TextPart("plain")
                {
                    Text = body
                };

            await client.SendAsync(message);
            // Disconnecting with true closes the session politely. If any earlier step throws,
            // this line is skipped and disposal of the client is left to the using statement.
            await client.DisconnectAsync(true);
        }

        public static Task SendTestEmail()
        {
            return SendMail(
                "Stream Recorder Test",
                "Test email from Stream Recorder."
            );
        }
        /// <summary>
        /// The station name is inserted into the body as given, and the other alert methods follow
        /// the same pattern.
        /// </summary>
        public static Task SendOfflineAlert(string stationName)
        {
            return SendMail(
         "Stream Offline",
         $"Station '{stationName}' is offline.");
        }

        public static Task SendOnlineAlert(string stationName)
        {
            return SendMail(
                "Stream Online",
                $"Station '{stationName}' is back online.");
        }
        public static Task SendSilenceAlert(
    string stationName)
        {
            return SendMail(
                "Stream Silence Detected",
                $"Station '{stationName}' has silence in broadcast.");
        }

        public static Task SendSoundRestoredAlert(
            string stationName)
        {
            return SendMail(
                "Stream Audio Restored",
                $"Station '{stationName}' broadcast audio has been restored.");
        }
    }
}
