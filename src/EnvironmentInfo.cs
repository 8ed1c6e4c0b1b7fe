/*
 * Maps the running Windows to an OSVersion value by asking RtlGetVersion for the version numbers.
 */
namespace App
{
    public enum OSVersion
    {
        Older,
        WindowsVista,
        Windows7,
        Windows8,
        Windows81,
        Windows10
    }

    internal static class EnvironmentInfo
    {
        /// <summary>
        /// The running Windows, read with RtlGetVersion: Environment.OSVersion says 6.2 on later
        /// versions unless the program declares itself for them.
        /// </summary>
        public static OSVersion OSVersion
        {
            get
            {
                NativeMethods.OSVERSIONINFOEX info = new NativeMethods.OSVERSIONINFOEX();
                // The size field is set before the call so the function knows which structure
                // layout it fills.
                info.dwOSVersionInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(info);
                NativeMethods.RtlGetVersion(ref info);
                if (info.dwMajorVersion >= 10)
                {
                    return OSVersion.Windows10;
                }
                if (info.dwMajorVersion == 6 && info.dwMinorVersion <= 3)
                {
                    // This relies on the enum's order: minor 0 gives WindowsVista, so version 6.1
                    // gives WindowsVista + 1, which is Windows7.
                    return OSVersion.WindowsVista + info.dwMinorVersion;
                }
                // Major versions below 6 land here.
                return OSVersion.Older;
            }
        }
    }
}
