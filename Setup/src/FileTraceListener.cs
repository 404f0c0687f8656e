using System.Diagnostics;
using System.IO;
using System.Text;

namespace Setup
{
    /// <summary>
    /// Writes all lines to the file with StreamWriter using UTF-8 encoding.
    /// </summary>
    public class FileTraceListener : TextWriterTraceListener
    {
        /// <summary>
        /// Get or sets the LogFile being written to.
        /// </summary>
        public string LogFile { get; set; }

        public FileTraceListener(string logFile)
        {
            LogFile = logFile;
        }

        /// <summary>
        /// The file is opened and closed for every write, so each line reaches disk at once and
        /// nothing stays locked between writes.
        /// </summary>
        public override void WriteLine(string message)
        {
            using (var writer = new StreamWriter(LogFile, true, Encoding.UTF8))
            {
                writer.WriteLine(message);
            }
        }

        public override void Write(string message)
        {
            using (var writer = new StreamWriter(LogFile, true, Encoding.UTF8))
            {
                writer.Write(message);
            }
        }

        /// <summary>
        /// A null object throws here because ToString is called on it.
        /// </summary>
        public override void Write(object o)
        {
            Write(o.ToString());
        }

        public override void WriteLine(object o)
        {
            WriteLine(o.ToString());
        }
    }
}
