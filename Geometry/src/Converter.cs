using System;
using System.Globalization;
using System.Net;
using System.Windows;
using System.Windows.Input;

namespace Geometry
{
    /// <summary>
    /// Text and number conversions of the drawing file readers. Numbers are parsed with the
    /// thread's culture, which the readers set while loading. Members with two trailing ints are
    /// helpers the obfuscator moved here; those ints are ignored.
    /// </summary>
    public static class Converter
    {
        /// <summary>A coordinate or other real value of a file record.</summary>
        internal static double ParseDouble(string text, int key1, int key2)
        {
            return double.Parse(text);
        }

        internal static double Parse(string text, int key1, int key2)
        {
            return double.Parse(text);
        }

        public static double ToDouble(object value, double defaultValue)
        {
            return ValueConverter.ToDouble(value, defaultValue);
        }

        public static double ParseDouble(object value)
        {
            return ValueConverter.ToDouble(value, 0);
        }

        public static int ToInt32(string text, int defaultValue)
        {
            return ValueConverter.ToInt32(text, defaultValue);
        }

        public static int ParseInt(string text)
        {
            return ValueConverter.ToInt32(text, 0);
        }

        public static int ToInteger(string text)
        {
            return int.Parse(text);
        }

        public static float ToSingle(string text)
        {
            return float.Parse(text);
        }

        public static bool IsNumber(string text)
        {
            double value;
            return double.TryParse(text, out value);
        }

        public static bool IsNumeric(object value)
        {
            double number;
            return value != null && double.TryParse(value.ToString(), out number);
        }

        public static string ToText(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>The text before the first separator, or the whole text when there is none.</summary>
        public static string Before(string text, string separator)
        {
            int index = text.IndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(0, index);
        }

        /// <summary>The text after the first separator, or an empty text when there is none.</summary>
        public static string After(string text, string separator)
        {
            int index = text.IndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? string.Empty : text.Substring(index + separator.Length);
        }

        /// <summary>The text from the given position on.</summary>
        public static string From(string text, int start)
        {
            return text.Substring(start);
        }

        public static string[] Split(string text, string separator)
        {
            return text.Split(new string[] { separator }, StringSplitOptions.None);
        }

        /// <summary>The text without its first and last character (the braces around a block).</summary>
        public static string Unwrap(string text)
        {
            return text.Substring(1, text.Length - 2);
        }

        public static string Normalize(string text)
        {
            return text.Trim();
        }

        public static string Strip(string text, string characters)
        {
            return text.Trim(characters.ToCharArray());
        }

        /// <summary>The name of a document: its file name without folder and extension.</summary>
        public static string GetDocumentName(string path)
        {
            return System.IO.Path.GetFileNameWithoutExtension(path);
        }

        public static int ToArgb(byte alpha, byte red, byte green, byte blue)
        {
            return (alpha << 24) | (red << 16) | (green << 8) | blue;
        }

        public static void AddLog(Exception error)
        {
            Logger.Log(error.Message);
        }

        internal static void SetProxy(HttpWebRequest request, WebProxy proxy, int key1, int key2)
        {
            request.Proxy = proxy;
        }

        internal static Cursor GetCursor(FrameworkElement element, int key1, int key2)
        {
            return element.Cursor;
        }
    }
}
