using System.Windows.Forms;

namespace StreamRecorders2
{
    /// <summary>
    /// Does on .NET Framework what the generated class of the .NET 6 template does: visual styles
    /// on, compatible text rendering off.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
