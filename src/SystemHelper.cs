using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Principal;

namespace App
{
    internal static class SystemHelper
    {
        /// <summary>
        /// The user of the process's token; throws when the token can't be opened.
        /// </summary>
        public static WindowsIdentity GetProcessUser(Process process)
        {
            IntPtr token;
            if (!NativeMethods.OpenProcessToken(process.Handle, NativeMethods.TOKEN_QUERY, out token))
            {
                throw new Win32Exception();
            }
            try
            {
                return new WindowsIdentity(token);
            }
            finally
            {
                NativeMethods.CloseHandle(token);
            }
        }

        /// <summary>
        /// Opens the address in the default browser; false when that fails.
        /// </summary>
        public static bool OpenUrl(string url)
        {
            try
            {
                Process.Start(url);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
