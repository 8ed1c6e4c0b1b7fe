using System;
using System.Diagnostics;
using System.Threading;

namespace App
{
    internal static class ProcessHelper
    {
        private const int CloseTimeout = 5000;

        /// <summary>
        /// Asks each window of the process to close, then ends the process if it still runs.
        /// </summary>
        public static void StartWindowCloser(ProcessViewModel model, VoidAction finished)
        {
            Start(model, false, finished);
        }

        /// <summary>
        /// Closes the process as StartWindowCloser does, then starts its executable again.
        /// </summary>
        public static void StartProcessRunner(ProcessViewModel model, VoidAction finished)
        {
            Start(model, true, finished);
        }

        /// <summary>
        /// Works on a background thread. A failure ends the work, and finished is called either way.
        /// </summary>
        private static void Start(ProcessViewModel model, bool restart, VoidAction finished)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    Process process = model.AssociatedProcess;
                    string path = restart ? process.MainModule.FileName : null;
                    foreach (ProcessInfo window in model.ChildWindows)
                    {
                        NativeMethods.PostMessage(window.WindowHandle, NativeMethods.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    }
                    if (!process.WaitForExit(CloseTimeout))
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                    if (restart)
                    {
                        Process.Start(path);
                    }
                }
                catch
                {
                }
                finally
                {
                    if (finished != null)
                    {
                        finished();
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
