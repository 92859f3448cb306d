/*
 * Holds the program's settings as plain properties with defaults. ArchiveService and EmailService
 * get them from SettingsService.Load on every call, so a changed value applies from the next
 * archive run or the next mail.
 */
namespace StreamRecorders2
{
    public class AppSettings
    {
        public string SmtpHost { get; set; } = "";
        public int SmtpPort { get; set; } = 587;

        public string FromEmail { get; set; } = "";
        public string FromPassword { get; set; } = "";
        public string MailTo { get; set; } = "";
        public bool EmailEnabled { get; set; } = true;

        public string TelegramBotToken { get; set; } = "";
        public string TelegramChatId { get; set; } = "";

        public int AudioDeviceNumber { get; set; } = 0;

        /// <summary>
        /// When RecordingsPath is empty or whitespace, ArchiveService uses a relative "Recordings"
        /// folder.
        /// </summary>
        public string RecordingsPath { get; set; } = "";
        public bool SilenceDetectorEnabled { get; set; } = true;
        public int SilenceThresholdDb { get; set; } = -8;
        public int SilenceTimeoutSeconds { get; set; } = 60;
        public bool AutoDeleteEnabled { get; set; } = false;
        public int AutoDeleteDays { get; set; } = 30;

        public bool ArchiveEnabled { get; set; } = false;
        /// <summary>
        /// ArchiveLossless comes first in ArchiveService, so ArchiveMaximumCompression is read only
        /// when ArchiveLossless is false.
        /// </summary>
        public bool ArchiveLossless { get; set; } = true;
        public bool ArchiveMaximumCompression { get; set; } = false;
        public bool StartWithWindows { get; set; } = false;
    }
}
