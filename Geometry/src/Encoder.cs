using System.Globalization;
using System.IO;

namespace Geometry
{
    /// <summary>
    /// Text helpers for comparing names: lower-casing, trimming, file-name parts.
    /// </summary>
    public static class Encoder
    {
        internal static string Normalize(string text, int key1, int key2)
        {
            return text.ToLower(CultureInfo.InvariantCulture);
        }

        public static string Normalize(string text)
        {
            return text.ToLower(CultureInfo.InvariantCulture);
        }

        internal static string NormalizeText(string text, int key1, int key2)
        {
            return text.ToLower(CultureInfo.InvariantCulture);
        }

        internal static string ToLower(string text, int key1, int key2)
        {
            return text.ToLower(CultureInfo.InvariantCulture);
        }

        internal static string ToLowerInvariant(string text, int key1, int key2)
        {
            return text.ToLower(CultureInfo.InvariantCulture);
        }

        internal static string Convert(string text, int key1, int key2)
        {
            return text.Trim();
        }

        internal static string Transform(object value, int key1, int key2)
        {
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The file name without folder and extension.
        /// </summary>
        internal static string GetFileName(string path, int key1, int key2)
        {
            return Path.GetFileNameWithoutExtension(path);
        }
    }
}
