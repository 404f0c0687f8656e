// Stand-in for the installer framework's VersionRange: a range of versions given as text.
using System;

namespace EPiServer.Install.Common
{
    public class VersionRange
    {
        public VersionRange(string startVersion, string endVersion)
        {
            StartVersion = new Version(startVersion);
            EndVersion = new Version(endVersion);
        }

        public Version StartVersion { get; private set; }

        public Version EndVersion { get; private set; }
    }
}
