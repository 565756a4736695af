using System;
using System.Globalization;

namespace Geometry
{
    /// <summary>
    /// Text and number helpers for the importers.
    /// </summary>
    public static class Normalizer
    {
        public static double ToDouble(object value, double defaultValue)
        {
            return ValueConverter.ToDouble(value, defaultValue);
        }

        public static double ParseDouble(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        public static int ToInt(string text)
        {
            return int.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The text as an int; fallback when it is missing or no number.
        /// </summary>
        public static int ParseIntOrDefault(string text, int fallback)
        {
            int value;
            if (text != null && int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return value;
            return fallback;
        }

        public static int ParseInt(string text)
        {
            return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
        }

        public static float ParseFloat(string text)
        {
            return float.Parse(text.Trim(), CultureInfo.InvariantCulture);
        }

        public static bool IsNumber(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// True for a double, int or float.
        /// </summary>
        public static bool IsNumeric(object value)
        {
            return value is double || value is int || value is float;
        }

        public static bool HasValue(string text)
        {
            return !string.IsNullOrEmpty(text);
        }

        public static string ToText(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static double ToRadians(double degrees)
        {
            return ConversionHelpers.ToRadians(degrees);
        }

        /// <summary>
        /// True when value equals one of the entries of set.
        /// </summary>
        public static bool IsAnyOf(object value, object[] set)
        {
            foreach (object entry in set)
            {
                if (entry.Equals(value))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The text before the first separator; all of it when there is none.
        /// </summary>
        public static string TextBefore(string text, string separator)
        {
            int index = text.IndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(0, index);
        }

        /// <summary>
        /// The text after the first separator; all of it when there is none.
        /// </summary>
        public static string TextAfter(string text, string separator)
        {
            int index = text.IndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(index + separator.Length);
        }

        /// <summary>
        /// The text without its first count characters.
        /// </summary>
        public static string Tail(string text, int count)
        {
            return text.Substring(count);
        }

        public static string[] Split(string text, string separator)
        {
            return text.Split(new string[] { separator }, StringSplitOptions.None);
        }

        public static string Normalize(string text)
        {
            return text.Trim();
        }

        /// <summary>
        /// Drops one pair of braces around the whole text.
        /// </summary>
        public static string Unwrap(string text)
        {
            if (text.Length >= 2 && text[0] == '{' && text[text.Length - 1] == '}')
                return text.Substring(1, text.Length - 2);
            return text;
        }

        /// <summary>
        /// Turns escaped braces and backslashes back into the characters.
        /// </summary>
        public static string Unescape(string text)
        {
            return text.Replace("\\{", "{").Replace("\\}", "}").Replace("\\\\", "\\");
        }

        public static void WriteLine(string text)
        {
            Console.WriteLine(text);
        }
    }
}
