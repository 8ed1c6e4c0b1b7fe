using System.Drawing;
using System.Runtime.InteropServices;

namespace App
{
    /// <summary>
    /// Values are the SHGetFileInfo flags that ask for each size.
    /// </summary>
    public enum IconSize : uint
    {
        Large = 0x000000000,
        Small = 0x000000001
    }

    public enum IconState : uint
    {
        Normal = 0
    }

    internal static class IconExtractor
    {
        /// <summary>
        /// The icon of the file at path. With readFile false the file is not opened and only its
        /// type's icon is given. The returned Icon owns a copy of the image.
        /// </summary>
        public static Icon GetIcon(string path, bool readFile, IconSize size, IconState state)
        {
            uint flags = NativeMethods.SHGFI_ICON | (uint)size | (uint)state;
            if (!readFile)
            {
                flags |= NativeMethods.SHGFI_USEFILEATTRIBUTES;
            }
            NativeMethods.SHFILEINFO info = new NativeMethods.SHFILEINFO();
            NativeMethods.SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), flags);
            try
            {
                return (Icon)Icon.FromHandle(info.hIcon).Clone();
            }
            finally
            {
                NativeMethods.DestroyIcon(info.hIcon);
            }
        }
    }
}
