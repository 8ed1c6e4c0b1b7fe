/*
 * Declares the Win32 constants, structures, callback and platform-invoke entry points used for
 * enumerating and closing windows, getting shell icons, reading process tokens and getting the OS
 * version. Handles that come back from these calls belong to the caller: icon handles are released
 * through DestroyIcon and token handles through CloseHandle, as IconExtractor and SystemHelper do.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace App
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Asks a window to close as its close box would; ProcessHelper posts it to each listed
        /// window.
        /// </summary>
        public const uint WM_CLOSE = 0x0010;
        /// <summary>
        /// This access right is enough to read the token and build a WindowsIdentity from it.
        /// </summary>
        public const uint TOKEN_QUERY = 0x0008;
        /// <summary>
        /// SHGFI_ICON makes SHGetFileInfo fill hIcon, and USEFILEATTRIBUTES makes it go by the
        /// path's name alone without opening the file.
        /// </summary>
        public const uint SHGFI_ICON = 0x000000100;
        public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;

        /// <summary>
        /// Callback for EnumThreadWindows; returning false stops the enumeration early.
        /// </summary>
        public delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

        /// <summary>
        /// A Unicode layout with fixed 260- and 80-character buffers, matching the wide structure
        /// that SHGetFileInfo fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        /// <summary>
        /// The caller must set dwOSVersionInfoSize to the marshalled size of this structure before
        /// passing it to RtlGetVersion.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            public ushort wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumThreadWindows(uint dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// The length excludes the terminating null, so a buffer for GetWindowText needs one more
        /// character.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        /// <summary>
        /// nMaxCount counts the terminating null, and the text is cut to fit.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// Queues the message and returns at once, without waiting for the window to handle it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// SetLastError lets a parameterless Win32Exception report the failure code, as
        /// GetProcessUser relies on.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Returns an NTSTATUS, which is 0 on success.
        /// </summary>
        [DllImport("ntdll.dll")]
        public static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);
    }
}
