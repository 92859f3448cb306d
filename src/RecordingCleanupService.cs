/*
 * Deletes recordings older than the configured number of days when auto-delete is on, walking the
 * recordings folder and all its subfolders.
 */
namespace StreamRecorders2
{
    public static class RecordingCleanupService
    {
        public static void Cleanup()
        {
            var settings =
                SettingsService.Load();

            if (!settings.AutoDeleteEnabled)
                return;

            // An empty path means the "Recordings" folder that recording falls back to.
            string baseFolder =
                string.IsNullOrWhiteSpace(settings.RecordingsPath)
                    ? "Recordings"
                    : settings.RecordingsPath;

            if (!Directory.Exists(
                    baseFolder))
                return;

            // With AutoDeleteDays 7 the cutoff is 7 × 24 hours before now, compared against each
            // file's creation time, not its last write.
            DateTime cutoff =
                DateTime.Now.AddDays(
                    -settings.AutoDeleteDays);

            // Every file of any type under the folder is checked; one that cannot be read or
            // deleted is skipped and the rest continue.
            foreach (string file in
                Directory.GetFiles(
                    baseFolder,
                    "*.*",
                    SearchOption.AllDirectories))
            {
                try
                {
                    DateTime created =
                        File.GetCreationTime(file);

                    if (created < cutoff)
                    {
                        File.Delete(file);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
