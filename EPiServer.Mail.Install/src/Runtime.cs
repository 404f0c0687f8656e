/*
 * Reports the running installer assembly's version and, from it, the installation path that
 * Product computes for Mail at that version.
 */
using System;
using System.IO;
using System.Reflection;
using EPiServer.Install.Common;

namespace EPiServer.Mail.Install
{
    public static class Runtime
    {
        public static Version Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        public static string Path
        {
            get { return new Product("Mail", Version).InstallationPath; }
        }
    }
}
