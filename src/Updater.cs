using System;
using System.IO;
using System.Net;
using System.Threading;

namespace App
{
    public sealed class UpdateCompletedEventArgs : EventArgs
    {
        public bool Success { get; set; }
    }

    /// <summary>
    /// Checks the feed for a newer version and downloads its setup into the download folder.
    /// </summary>
    public sealed class Updater
    {
        private readonly VersionProvider versionProvider;
        private readonly UpdateSettings settings;
        private readonly IWebProxy proxy;
        private readonly AutoResetEvent continueEvent = new AutoResetEvent(false);

        /// <summary>
        /// A proxy that isn't null is used for the feed.
        /// </summary>
        public Updater(VersionProvider versionProvider, UpdateSettings settings, IWebProxy proxy)
        {
            this.versionProvider = versionProvider;
            this.settings = settings;
            this.proxy = proxy;
        }

        public event EventHandler<UpdateCompletedEventArgs> Completed;

        /// <summary>
        /// Raised when a newer version is found; the download waits for Continue.
        /// </summary>
        public event EventHandler StateChanged;

        public void Continue()
        {
            continueEvent.Set();
        }

        /// <summary>
        /// Works on a background thread. The flags are taken as given; no caller sets them and
        /// they change nothing here.
        /// </summary>
        public void Start(bool silent, bool force)
        {
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Run()
        {
            bool success = false;
            try
            {
                using (WebClient client = new WebClient())
                {
                    if (proxy != null)
                    {
                        client.Proxy = proxy;
                    }
                    string feed = settings.UpdateUrl.TrimEnd('/') + "/";
                    Version latest = new Version(client.DownloadString(feed + "version.txt").Trim());
                    if (latest > versionProvider.GetCurrentVersion())
                    {
                        StateChanged?.Invoke(this, EventArgs.Empty);
                        continueEvent.WaitOne();
                        string fileName = ResourceStrings.ReadResourceString(1225) + settings.FileExtension;
                        Directory.CreateDirectory(settings.DownloadFolder);
                        client.DownloadFile(feed + fileName, settings.DownloadFolder + fileName);
                    }
                    success = true;
                }
            }
            catch
            {
            }
            Completed?.Invoke(this, new UpdateCompletedEventArgs { Success = success });
        }
    }
}
