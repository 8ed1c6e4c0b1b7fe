using System;

namespace App
{
    /// <summary>
    /// One visible, titled window of a listed process.
    /// </summary>
    public sealed class ProcessInfo
    {
        public IntPtr WindowHandle { get; set; }
        public string Title { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }
}
