using System;

namespace Geometry
{
    /// <summary>
    /// What the program runs on, and the names it registered itself under.
    /// </summary>
    public static class Metrics
    {
        private static string applicationTitle;
        private static string caption;
        private static string backupPath;

        public static string GetPlatformName()
        {
            return Environment.OSVersion.Platform.ToString();
        }

        public static string GetSystemName()
        {
            return Environment.OSVersion.VersionString;
        }

        public static string GetEdition()
        {
            return Environment.OSVersion.ServicePack;
        }

        public static string GetVersionString()
        {
            return Environment.OSVersion.VersionString;
        }

        public static void Register(string title, string windowCaption, string backup)
        {
            applicationTitle = title;
            caption = windowCaption;
            backupPath = backup;
        }
    }
}
