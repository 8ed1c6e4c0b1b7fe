using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;

namespace App
{
    public sealed class UpdateSettings
    {
        public UpdateSettings()
        {
            DownloadFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "App", "Updates") + Path.DirectorySeparatorChar;
            FileExtension = ".exe";
            UpdateUrl = ConfigurationManager.AppSettings["UpdateUrl"];
        }

        /// <summary>
        /// Where the setup is downloaded; ends in a separator.
        /// </summary>
        public string DownloadFolder { get; set; }

        public string FileExtension { get; set; }

        /// <summary>
        /// The feed: a folder or address that holds version.txt and the setup.
        /// </summary>
        public string UpdateUrl { get; set; }

        public void RunSetup(string path)
        {
            Process.Start(path);
        }
    }
}
