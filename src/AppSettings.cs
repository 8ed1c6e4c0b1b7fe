using System.Configuration;

namespace App
{
    /// <summary>
    /// Reads the appSettings of App.config; a missing or unreadable key is false.
    /// </summary>
    internal static class AppSettings
    {
        public static bool SkipConfirmation
        {
            get { return GetFlag("SkipConfirmation"); }
        }

        public static bool GetFlag(string key)
        {
            bool value;
            return bool.TryParse(ConfigurationManager.AppSettings[key], out value) && value;
        }
    }

    internal static class SettingKey
    {
        public static string Build(int prefix, string name)
        {
            return string.Concat(prefix, name);
        }
    }
}
