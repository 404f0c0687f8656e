// Stand-in for the Windows programs the setup starts (msiexec.exe, pkgmgr.exe, wusa.exe, net.exe
// and the PowerShell redistributables): records the name it was started under and its command
// line, then exits 0. The record goes to the file named by SETUP_STANDIN_LOG, else to
// windows-programs.log in the current directory.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WindowsPrograms
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string name = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            string line = name + " " + string.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
            string log = Environment.GetEnvironmentVariable("SETUP_STANDIN_LOG");
            File.AppendAllText(string.IsNullOrEmpty(log) ? "windows-programs.log" : log, line.TrimEnd() + Environment.NewLine);
            Console.WriteLine(line);
            return 0;
        }
    }
}
