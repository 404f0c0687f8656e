using System.Diagnostics;
using System.Windows.Forms;

namespace Setup
{
    public static class ProcessStartInfoExtensions
    {
        /// <summary>
        /// Starts the program and waits for it to exit while the UI thread keeps handling its
        /// messages, so the splash screen stays painted; returns the exited process.
        /// </summary>
        public static Process RunProcessWithResponsiveUI(this ProcessStartInfo startInfo)
        {
            startInfo.UseShellExecute = false;
            Trace.WriteLine("Starting: " + startInfo.FileName + " " + startInfo.Arguments);
            Process process = Process.Start(startInfo);
            while (!process.WaitForExit(100))
            {
                Application.DoEvents();
            }
            Trace.WriteLine(startInfo.FileName + " exited with " + process.ExitCode);
            return process;
        }
    }
}
