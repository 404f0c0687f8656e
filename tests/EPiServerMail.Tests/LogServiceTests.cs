/*
 * Runs the log service executable as its own process in a fresh temp folder and checks what it
 * prints to the console or writes to its log. The constructor copies the executable, its config
 * and its libraries into that folder, then rewrites the config's UDP port entry to a port found
 * free, so every test talks to its own service instance. Tests drive the process through the
 * nested Console wrapper, which starts a program, gathers its stdout and stderr lines into one
 * buffer, feeds it input lines and waits for it to exit. Send pushes UTF-8 datagrams to that port
 * on loopback. WaitUntil polls a condition every 100 ms for up to 30 seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace EPiServerMail.Tests
{
    /// <summary>The log service run as its users run it: console debug and file modes, under mono-service, without configuration.</summary>
    public class LogServiceTests : IDisposable
    {
        /// <summary>
        /// A bare file name is enough because each Console starts in _dir, where the constructor
        /// copies this file.
        /// </summary>
        private const string Exe = "EPiServer.Log.Service.exe";
        /// <summary>
        /// The one limit used both by WaitUntil's polling and by Console.Exit.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and port.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "logservice-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This port is written into the copied config and also used by Send.
        /// </summary>
        private readonly int _port = FreePort();

        public LogServiceTests()
        {
            Directory.CreateDirectory(_dir);
            // File.Copy throws if any of these files is absent from the test's base directory,
            // which fails the test before it starts.
            foreach (string file in new[] { Exe, Exe + ".config", "EPiServer.Log.Core.dll", "EPiServer.BaseLibrary.dll", "log4net.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_dir, file));

            // The config is edited on disk so the service reads the test's port when it starts.
            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(_dir, Exe + ".config"));
            ((XmlElement)config.SelectSingleNode("//appSettings/add[@key='EPiServer.Log.Core.UdpServer.Port']")).SetAttribute("value", _port.ToString());
            config.Save(Path.Combine(_dir, Exe + ".config"));
        }

        public void Dispose()
        {
            // xUnit disposes the class after each test, so the folder and everything the service
            // wrote into it go away.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void DebugModePrintsReceivedMessagesUntilQ()
        {
            using (Console console = Console.Start(_dir, Exe + " debug"))
            {
                // Waiting for the startup line first keeps the polling below from starting before
                // the service has begun.
                console.WaitFor("Starting LogService");
                // The message is sent again every 100 ms until it shows up, so it may appear more
                // than once in the output; passing a null log makes a timeout report "(none)".
                WaitUntil(() => { Send("WARN Shop - cart emptied\r\n"); Thread.Sleep(100); return console.Output.Contains("WARN Shop - cart emptied"); }, null);
                // A key other than q must leave the service running, which the next message proves
                // by still being printed.
                console.Input("x");
                Send("ERROR Shop - payment declined");
                console.WaitFor("ERROR Shop - payment declined");
                // After q the service stops by itself, and Exit returns its exit code.
                console.Input("q");

                Assert.Equal(0, console.Exit());
                Assert.Contains("EPiServer.LogService DEBUG mode", console.Output);
                Assert.Contains("Stopping Logservice", console.Output);
            }
        }

        [Fact]
        public void FileModePrintsTheMessagesOfTheConfiguredFile()
        {
            // File mode reads this file from the working directory, which here is _dir.
            File.WriteAllLines(Path.Combine(_dir, "EPiServer.Log.Service.txt"), new[] { "INFO Web - page served", "ERROR Mail - send failed" });

            using (Console console = Console.Start(_dir, Exe + " file"))
            {
                // No input is sent because file mode is expected to print the file and end on its
                // own.
                Assert.Equal(0, console.Exit());
                // Collect stores one line per AppendLine, so consecutive lines in Output are
                // joined by Environment.NewLine.
                Assert.Contains("INFO Web - page served" + Environment.NewLine + "ERROR Mail - send failed", console.Output);
            }
        }

        [Fact]
        public void ServiceUnderMonoServiceLogsMessagesAndStops()
        {
            // The lock file's trimmed text is later handed to kill as the argument identifying the
            // running service.
            string lockFile = Path.Combine(_dir, "service.lock"), log = Path.Combine(_dir, "EPiServer.Log.Service.log");
            // The starter is expected to exit with 0 while the service it launched keeps running
            // in the background.
            using (Console starter = Console.Start(_dir, "-l:" + lockFile + " " + Exe, "mono-service"))
                Assert.Equal(0, starter.Exit());

            try
            {
                // "Starting LogService" is logged before the server binds its port, so the first
                // message is sent again until it arrives.
                WaitUntil(() => File.Exists(log) && Read(log).Contains("Starting LogService"), log);
                WaitUntil(() => { Send("WARN Shop - cart emptied"); Thread.Sleep(100); return Read(log).Contains("WARN Shop - cart emptied"); }, log);
                Send("ERROR Shop - payment declined");
                WaitUntil(() => Read(log).Contains("ERROR Shop - payment declined"), log);
            }
            finally
            {
                // This runs even when the body failed, so the background service is killed in
                // every case; without it the service would outlive the test.
                WaitUntil(() => File.Exists(lockFile), log);
                using (Console kill = Console.Start(_dir, File.ReadAllText(lockFile).Trim(), "kill"))
                    Assert.Equal(0, kill.Exit());
            }
            // Both a removed lock file and the stop line are required, which shows kill made the
            // service shut down in order rather than die.
            WaitUntil(() => !File.Exists(lockFile) && Read(log).Contains("Stopping Logservice"), log);
            Assert.Contains("WARN Shop - cart emptied", Read(log));
        }

        [Fact]
        public void WithoutConfigurationItLogsTheErrorAndStopsWithLogServiceException()
        {
            // With the config gone the service cannot read its settings, including the port.
            File.Delete(Path.Combine(_dir, Exe + ".config"));

            using (Console console = Console.Start(_dir, Exe + " debug"))
            {
                Assert.NotEqual(0, console.Exit());
                Assert.Contains("Can not load classes, probably the config file 'EPiServer.Log.Service.exe.config'", console.Output);
                Assert.Contains("EPiServer.Log.Core.LogServiceException", console.Output);
                // The failure has to happen before startup, so the startup line must never be
                // printed.
                Assert.DoesNotContain("Starting LogService", console.Output);
            }
        }

        private void Send(string text)
        {
            // A new client per datagram; the text goes out exactly as given, with no line ending
            // added.
            using (UdpClient client = new UdpClient())
            {
                byte[] datagram = Encoding.UTF8.GetBytes(text);
                client.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, _port));
            }
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system pick a free port; the socket is closed on return,
            // so the service can bind that port.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        private static string Read(string path)
        {
            // Sharing ReadWrite and Delete allows reading while the service still has the log open
            // for writing.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        private static void WaitUntil(Func<bool> condition, string log)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked before any sleep, so a condition that already holds returns
            // at once.
            while (!condition())
            {
                if (watch.Elapsed > Wait)
                    throw new TimeoutException("Waited in vain; log: " + (log != null && File.Exists(log) ? Read(log) : "(none)"));
                Thread.Sleep(100);
            }
        }

        /// <summary>A program run with its standard input and output redirected.</summary>
        private sealed class Console : IDisposable
        {
            /// <summary>
            /// Created in Start and owned here; Dispose kills it if it is still running and
            /// releases it.
            /// </summary>
            private readonly Process _process;
            /// <summary>
            /// Both output event handlers append here from background threads, so every access
            /// takes the lock on this builder.
            /// </summary>
            private readonly StringBuilder _output = new StringBuilder();

            private Console(Process process)
            {
                _process = process;
            }

            /// <summary>
            /// Defaults to mono; other tests pass mono-service or kill as the program, and
            /// arguments are passed through unchanged.
            /// </summary>
            public static Console Start(string dir, string arguments, string program = "mono")
            {
                ProcessStartInfo info = new ProcessStartInfo(program, arguments)
                {
                    WorkingDirectory = dir,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                Console console = new Console(new Process { StartInfo = info });
                // Stdout and stderr share one buffer, so assertions on Output see exception text
                // written to either stream.
                console._process.OutputDataReceived += console.Collect;
                console._process.ErrorDataReceived += console.Collect;
                console._process.Start();
                // The asynchronous reads must begin after Start; the handlers were attached before
                // it so no line is missed.
                console._process.BeginOutputReadLine();
                console._process.BeginErrorReadLine();
                return console;
            }

            public string Output
            {
                // Returns a snapshot taken under the lock, so callers never read the builder while
                // a handler is appending to it.
                get { lock (_output) return _output.ToString(); }
            }

            public void Input(string line)
            {
                _process.StandardInput.WriteLine(line);
                // The flush makes the line reach the child right away instead of waiting in the
                // pipe's buffer.
                _process.StandardInput.Flush();
            }

            public void WaitFor(string text)
            {
                // A null log is passed, so a timeout here reports "(none)" rather than a file's
                // text.
                WaitUntil(() => Output.Contains(text), null);
            }

            public int Exit()
            {
                // The timed wait may return before the asynchronous output events have all been
                // raised.
                if (!_process.WaitForExit((int)Wait.TotalMilliseconds))
                    throw new TimeoutException("Still running; output: " + Output);
                // With redirected asynchronous output, the parameterless wait returns only after
                // the streams are drained, so Output is complete when the exit code is read.
                _process.WaitForExit();
                return _process.ExitCode;
            }

            public void Dispose()
            {
                // Covers tests that fail before calling Exit, so no child process outlives its
                // test.
                if (!_process.HasExited)
                    _process.Kill();
                _process.Dispose();
            }

            private void Collect(object sender, DataReceivedEventArgs e)
            {
                // A null Data marks the end of a stream and is not stored.
                if (e.Data != null)
                    lock (_output) _output.AppendLine(e.Data);
            }
        }
    }
}
