/*
 * Gives this assembly's version, which Updater compares with the feed's version.
 */
using System;

namespace App
{
    public sealed class VersionProvider
    {
        public Version GetCurrentVersion()
        {
            return typeof(VersionProvider).Assembly.GetName().Version;
        }
    }
}
