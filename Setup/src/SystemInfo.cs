using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Setup
{
    /// <summary>
    /// What the steps need to know of this machine: the Windows version and edition, service
    /// pack, bitness, and the installed parts the registry records.
    /// </summary>
    public class SystemInfo
    {
        public enum OSVersion
        {
            Unknown,
            WindowsXP,
            Windows2003,
            WindowsVista,
            Windows2008,
            Windows7,
            Windows2008R2,
            Windows8,
            Windows2012
        }

        private static SystemInfo _current;

        /// <summary>
        /// The system this runs on, read once; a test sets the system it wants.
        /// </summary>
        public static SystemInfo Current
        {
            get { return _current ?? (_current = new SystemInfo(ReadVersionInfo(), Environment.Is64BitOperatingSystem)); }
            set { _current = value; }
        }

        private readonly OSVERSIONINFOEX _versionInfo;

        public SystemInfo(OSVERSIONINFOEX versionInfo, bool is64Bit)
        {
            _versionInfo = versionInfo;
            Is64Bit = is64Bit;
            OS = GetOSVersion(versionInfo);
        }

        public OSVersion OS { get; private set; }

        public bool Is64Bit { get; private set; }

        public int ServicePack
        {
            get { return _versionInfo.wServicePackMajor; }
        }

        /// <summary>
        /// Workstation editions (XP, Vista, 7, 8) against the servers of the same version number.
        /// </summary>
        public bool IsWorkstation
        {
            get { return _versionInfo.wProductType == Constants.VER_NT_WORKSTATION; }
        }

        /// <summary>
        /// The registry's software key of 32-bit programs, with its hive name.
        /// </summary>
        public string SoftwareKey32
        {
            get { return Is64Bit ? @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node" : @"HKEY_LOCAL_MACHINE\SOFTWARE"; }
        }

        /// <summary>
        /// Service pack of the .NET Framework 3.5: -1 when 3.5 is not installed, 0 without a
        /// service pack.
        /// </summary>
        public int DotNet35ServicePackLevel()
        {
            return TryGetRegistryValue<int>(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5", "SP", -1);
        }

        /// <summary>
        /// Major version of the installed IIS, 0 when none is.
        /// </summary>
        public int IISVersion
        {
            get { return TryGetRegistryValue<int>(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp", "MajorVersion", 0); }
        }

        /// <summary>
        /// Whether the ASP.NET feature of IIS (ASP.NET 4.5 on IIS 8) is installed.
        /// </summary>
        public bool AspNetEnabled
        {
            get
            {
                const string components = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp\Components";
                return TryGetRegistryValue<int>(components, "ASPNET", 0) == 1 || TryGetRegistryValue<int>(components, "ASPNET45", 0) == 1;
            }
        }

        /// <summary>
        /// Reads a value by the key's full path (hive name first); the default when the key or
        /// value is missing, of another type, or cannot be read.
        /// </summary>
        public static T TryGetRegistryValue<T>(string keyName, string valueName, T defaultValue)
        {
            try
            {
                object value = Registry.GetValue(keyName, valueName, null);
                return value is T ? (T)value : defaultValue;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Reading " + keyName + "\\" + valueName + " failed: " + ex.Message);
                return defaultValue;
            }
        }

        private static OSVersion GetOSVersion(OSVERSIONINFOEX info)
        {
            bool workstation = info.wProductType == Constants.VER_NT_WORKSTATION;
            if (info.dwMajorVersion == 5 && info.dwMinorVersion == 1)
                return OSVersion.WindowsXP;
            // 5.2 is Server 2003, and also XP Professional x64, a workstation.
            if (info.dwMajorVersion == 5 && info.dwMinorVersion == 2)
                return workstation ? OSVersion.WindowsXP : OSVersion.Windows2003;
            if (info.dwMajorVersion == 6 && info.dwMinorVersion == 0)
                return workstation ? OSVersion.WindowsVista : OSVersion.Windows2008;
            if (info.dwMajorVersion == 6 && info.dwMinorVersion == 1)
                return workstation ? OSVersion.Windows7 : OSVersion.Windows2008R2;
            if (info.dwMajorVersion == 6 && info.dwMinorVersion == 2)
                return workstation ? OSVersion.Windows8 : OSVersion.Windows2012;
            return OSVersion.Unknown;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        private static OSVERSIONINFOEX ReadVersionInfo()
        {
            var info = new OSVERSIONINFOEX();
            info.dwOSVersionInfoSize = (uint)Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            try
            {
                if (!GetVersionEx(ref info))
                    Trace.WriteLine(Constants.cannotDetermineVersionNumber + " GetVersionEx error " + Marshal.GetLastWin32Error());
            }
            catch (Exception ex)
            {
                // Not on Windows: the version stays 0.0, an unknown system.
                Trace.WriteLine(Constants.cannotDetermineVersionNumber + " " + ex.Message);
            }
            Trace.WriteLine(string.Format("Windows {0}.{1} build {2} {3}, product type {4}", info.dwMajorVersion, info.dwMinorVersion, info.dwBuildNumber, info.szCSDVersion, info.wProductType));
            return info;
        }
    }
}
