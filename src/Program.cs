using System;
using System.Windows.Forms;

namespace StreamRecorders2
{
    /// <summary>
    /// Starts the application with the main form on an STA thread, which Windows Forms requires.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();
            // Blocks until the main form closes.
            Application.Run(new MainForm());
        }
    }
}
