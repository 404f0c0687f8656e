/*
 * Mirrors the Windows OSVERSIONINFOEX structure for platform invoke: sequential layout keeps the
 * native field order, szCSDVersion is marshalled as an inline 128-character buffer, and
 * dwOSVersionInfoSize must hold the marshalled size.
 */
using System.Runtime.InteropServices;

namespace Setup
{
    [StructLayout(LayoutKind.Sequential, CharSet= CharSet.Auto )]
    public struct OSVERSIONINFOEX
    {   public uint dwOSVersionInfoSize;
        public uint dwMajorVersion;
        public uint dwMinorVersion;
        public uint dwBuildNumber;
        public uint dwPlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public ushort wServicePackMajor;
        public ushort wServicePackMinor;
        public ushort wSuiteMask;
        public byte wProductType;
        public byte wReserved;
    }
}
