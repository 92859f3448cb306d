/*
 * Turns launch at Windows sign-in on or off by writing or removing a value named after the app
 * under the current user's Run registry key, and reports whether that value exists.
 */
using Microsoft.Win32;

namespace StreamRecorders2
{
    public static class StartupService
    {
        private const string RegistryPath =
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        private const string AppName = "StreamRecorder2";

        public static void SetStartup(bool enable)
        {
            using var key = Registry.CurrentUser
                .OpenSubKey(RegistryPath, true);

            if (key == null)
                return;

            if (enable)
            {
                string exe =
                    System.Diagnostics.Process
                        .GetCurrentProcess().MainModule!.FileName;

                // The path is quoted so that a path with spaces is read as one command.
                key.SetValue(AppName, $"\"{exe}\"");
            }
            else
            {
                // Passing false means a missing value is not treated as an error.
                key.DeleteValue(AppName, false);
            }
        }

        public static bool IsStartupEnabled()
        {
            using var key = Registry.CurrentUser
                .OpenSubKey(RegistryPath, false);

            if (key == null)
                return false;

            return key.GetValue(AppName) != null;
        }
    }
}
