using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;

namespace Setup
{
    /// <summary>
    /// The install log: the trace output and the steps' messages go to Setup.log, and each MSI
    /// package gets a log file of its own beside it.
    /// </summary>
    public class InstallationLogger
    {
        /// <summary>
        /// The folder of the log files; the temporary folder unless given.
        /// </summary>
        public string LogDirectory { get; private set; }

        public string LogFile
        {
            get { return Path.Combine(LogDirectory, Settings.LogFile); }
        }

        public InstallationLogger() : this(Path.GetTempPath())
        {
        }

        public InstallationLogger(string logDirectory)
        {
            LogDirectory = logDirectory;
        }

        /// <summary>
        /// Starts the log: sends the trace output to the log file and writes the header.
        /// </summary>
        public void Begin()
        {
            Directory.CreateDirectory(LogDirectory);
            Trace.AutoFlush = true;
            Trace.Listeners.Add(new FileTraceListener(LogFile));
            Trace.WriteLine("==== " + Settings.CurrentProduct + " setup started " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ====");
            Trace.WriteLine("Running on " + Environment.OSVersion + ", " + (Environment.Is64BitOperatingSystem ? "64" : "32") + "-bit, from " + Environment.CurrentDirectory);
        }

        /// <summary>
        /// A context whose LogMessage writes to the same log file.
        /// </summary>
        public InstallContext GetInstallerContext()
        {
            // Mono's InstallContext writes its messages only to the console, and only with LogToConsole.
            return new InstallContext(LogFile, new[] { "LogToConsole=true" });
        }

        /// <summary>
        /// The log file of one package: Setup.{name}.log, as Setup.msi.log is named.
        /// </summary>
        public string GetLogFile(string name)
        {
            return Path.Combine(LogDirectory, Path.GetFileNameWithoutExtension(Settings.LogFile) + "." + name + ".log");
        }
    }
}
