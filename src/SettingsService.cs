/*
 * Saves the application's settings as indented JSON in settings.json next to the executable, and
 * reads them back. Save writes a copy whose FromPassword is encrypted with Windows DPAPI for the
 * current user and Base64-encoded, so the caller's object keeps the plain password for immediate
 * use. Load deserializes and then reverses that step. A missing file or a JSON null gives default
 * settings.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Security.Cryptography;
using System.Text;

namespace StreamRecorders2
{
    public static class SettingsService
    {
        /// <summary>
        /// The path is built from the application base directory, not the working directory, so the
        /// location does not depend on how the process was started.
        /// </summary>
        private static readonly string FileName =
            Path.Combine(AppContext.BaseDirectory, "settings.json");

        public static void Save(AppSettings settings)
        {
            // kopie, aby jsme nezasahovali do originálu v paměti (FromPassword zůstane v plain textu pro okamžité použití)
            var clone = new AppSettings
            {
                SmtpHost          = settings.SmtpHost,
                SmtpPort          = settings.SmtpPort,
                FromEmail         = settings.FromEmail,
                MailTo            = settings.MailTo,
                EmailEnabled      = settings.EmailEnabled,
                AudioDeviceNumber = settings.AudioDeviceNumber,
                RecordingsPath   = settings.RecordingsPath,
                SilenceDetectorEnabled =
                    settings.SilenceDetectorEnabled,
                SilenceThresholdDb =
                    settings.SilenceThresholdDb,
                SilenceTimeoutSeconds =
                    settings.SilenceTimeoutSeconds,
                AutoDeleteEnabled =
                    settings.AutoDeleteEnabled,
                AutoDeleteDays =
                    settings.AutoDeleteDays,
                ArchiveEnabled =
                    settings.ArchiveEnabled,
                ArchiveLossless =
                    settings.ArchiveLossless,
                ArchiveMaximumCompression =
                    settings.ArchiveMaximumCompression,
                StartWithWindows =
                    settings.StartWithWindows
            };

            // zašifruj hesla mailů (šifruj pouze klon)
            if (!string.IsNullOrWhiteSpace(settings.FromPassword))
            {
                // CurrentUser scope ties the ciphertext to this Windows account, and another user
                // cannot decrypt it. No extra entropy is passed, so Load must also pass null for
                // Unprotect to succeed.
                var encryptedBytes = ProtectedData.Protect(
                    Encoding.UTF8.GetBytes(settings.FromPassword),
                    null,
                    DataProtectionScope.CurrentUser);

                clone.FromPassword =
                    Convert.ToBase64String(encryptedBytes);
            }

            var json = JsonSerializer.Serialize(clone,
                new JsonSerializerOptions { WriteIndented = true });

            File.WriteAllText(FileName, json);
        }

        public static AppSettings Load()
        {
            // When there is no file yet, defaults are returned and nothing is written to disk.
            if (!File.Exists(FileName))
                return new AppSettings();

            var json = File.ReadAllText(FileName);

            var settings =
                JsonSerializer.Deserialize<AppSettings>(json)
                ?? new AppSettings();

            // dešifruj přihlášení k emailu
            try
            {
                // If Base64 decoding or Unprotect throws, for example on a file written under
                // another account, the empty catch swallows the exception. FromPassword then keeps
                // the stored encoded text.
                if (!string.IsNullOrWhiteSpace(settings.FromPassword))
                {
                    var encryptedBytes =
                        Convert.FromBase64String(settings.FromPassword);

                    var decryptedBytes =
                        ProtectedData.Unprotect(
                            encryptedBytes,
                            null,
                            DataProtectionScope.CurrentUser);

                    settings.FromPassword =
                        Encoding.UTF8.GetString(decryptedBytes);
                }
            }
            catch
            {
            }

            return settings;
        }
    }
}
