// Stand-in for the installer framework's Product: a product's installation folder, which is
// <installation root>/<name>/<version>. The host sets the root (the environment variable
// EPISERVER_INSTALL_ROOT, else the folder of the running program).
using System;
using System.IO;

namespace EPiServer.Install.Common
{
    public class Product
    {
        private static string s_installationRoot;

        public Product(string name, Version version)
        {
            Name = name;
            Version = version;
        }

        public static string InstallationRoot
        {
            get { return s_installationRoot ?? Environment.GetEnvironmentVariable("EPISERVER_INSTALL_ROOT") ?? AppDomain.CurrentDomain.BaseDirectory; }
            set { s_installationRoot = value; }
        }

        public string Name { get; private set; }

        public Version Version { get; private set; }

        public string InstallationPath
        {
            get { return Path.Combine(Path.Combine(InstallationRoot, Name), Version.ToString()); }
        }
    }
}
