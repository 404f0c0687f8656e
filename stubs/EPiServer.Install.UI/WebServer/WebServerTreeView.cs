// Stand-in for the installer framework's WebServerTreeView: the web server's applications in a
// tree, and its check of an assembly's version.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace EPiServer.Install.WebServer
{
    public class WebServerTreeView : TreeView
    {
        /// <summary>
        /// True when the assembly exists and its version lies in the range, both ends included.
        /// </summary>
        public static bool MatchAssembly(string assemblyPath, Version startVersion, Version endVersion)
        {
            if (!File.Exists(assemblyPath))
                return false;
            Version version = AssemblyName.GetAssemblyName(assemblyPath).Version;
            return version >= startVersion && version <= endVersion;
        }
    }
}
