using System;

namespace Geometry
{
    /// <summary>
    /// Names the operating system the program runs on; callers test the text for a platform.
    /// </summary>
    public static class SystemInfo
    {
        public static string GetDescription()
        {
            return Environment.OSVersion.ToString();
        }

        public static string GetOsName()
        {
            return Environment.OSVersion.Platform.ToString();
        }

        public static string GetOsVersion()
        {
            return Environment.OSVersion.VersionString;
        }
    }
}
