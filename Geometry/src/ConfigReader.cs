using System;
using System.Globalization;

namespace Geometry
{
    public static class ConfigReader
    {
        /// <summary>
        /// The settings value as text, which the callers search for option names.
        /// </summary>
        public static string GetValue(object settings)
        {
            return Convert.ToString(settings, CultureInfo.InvariantCulture);
        }

        internal static string GetValue(object settings, int key1, int key2)
        {
            return GetValue(settings);
        }
    }
}
