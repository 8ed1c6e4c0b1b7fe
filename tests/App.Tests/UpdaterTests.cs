/*
 * Runs Updater against a temporary folder used as a file: feed, which holds version.txt and the
 * setup file, and waits for Completed to check the outcome. Each test gets a new folder, which
 * Dispose deletes.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace App.Tests
{
    public class UpdaterTests : IDisposable
    {
        private readonly string feed = Path.Combine(Path.GetTempPath(), "App.Tests." + Guid.NewGuid().ToString("N"));
        private readonly UpdateSettings settings = new UpdateSettings();
        private int stateChanges;

        public UpdaterTests()
        {
            Directory.CreateDirectory(feed);
            // WebClient reads file: URIs, so the feed comes from disk without any server.
            settings.UpdateUrl = new Uri(feed).AbsoluteUri;
            settings.DownloadFolder = Path.Combine(feed, "downloads") + Path.DirectorySeparatorChar;
            // The name is what Updater builds: ReadResourceString(1225) gives the id as text,
            // followed by the .exe extension.
            File.WriteAllText(Path.Combine(feed, "1225.exe"), "setup");
        }

        public void Dispose()
        {
            Directory.Delete(feed, true);
        }

        private bool Run()
        {
            Updater updater = new Updater(new VersionProvider(), settings, null);
            bool success = false;
            ManualResetEvent done = new ManualResetEvent(false);
            // The handler runs on the updater's thread before WaitOne, and the AutoResetEvent
            // stays set until then, so the download goes on.
            updater.StateChanged += (sender, e) =>
            {
                stateChanges++;
                updater.Continue();
            };
            updater.Completed += (sender, e) =>
            {
                success = e.Success;
                done.Set();
            };
            updater.Start(false, false);
            // If Completed never comes, the test fails after 10 seconds instead of hanging.
            Assert.True(done.WaitOne(10000));
            return success;
        }

        [Fact]
        public void ANewerVersionDownloadsTheSetupAfterContinue()
        {
            // This is meant to be newer than the assembly version; Trim removes the newline before
            // parsing.
            File.WriteAllText(Path.Combine(feed, "version.txt"), "99.0.0.0\n");

            Assert.True(Run());
            Assert.Equal(1, stateChanges);
            Assert.Equal("setup", File.ReadAllText(settings.DownloadFolder + "1225.exe"));
        }

        [Fact]
        public void TheSameVersionDownloadsNothing()
        {
            // An equal version is not newer, so neither StateChanged nor the download runs, and no
            // folder is created.
            File.WriteAllText(Path.Combine(feed, "version.txt"), new VersionProvider().GetCurrentVersion().ToString());

            Assert.True(Run());
            Assert.Equal(0, stateChanges);
            Assert.False(Directory.Exists(settings.DownloadFolder));
        }

        [Fact]
        public void AMissingFeedCompletesWithoutSuccess()
        {
            // No version.txt exists, so the download throws, Run swallows the error, and Completed
            // reports false.
            Assert.False(Run());
            Assert.Equal(0, stateChanges);
        }
    }
}
