namespace Geometry
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Various extensions for .NET base types.
    /// </summary>
    public static class StringExtensions2
    {
        /// <summary>
        /// Checks whether a string contains no lower-case characters.
        /// </summary>
        /// <param name="value">The string to check.</param>
        /// <returns>true, if no character is lower-case.</returns>
        public static bool IsAlphabetic(this string value)
        {
            // The names do not match the behaviour: this returns true when no character is
            // lower-case, so digits, punctuation and an empty string all pass.
            for (int index = 0; index < value.Length; index++)
            {
                var character = value[index];
                if (!char.IsLower(character)) continue;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks whether a string contains no numeric characters.
        /// </summary>
        /// <param name="value">The string to check.</param>
        /// <returns>true, if no character is numeric.</returns>
        public static bool IsNumeric(this string value)
        {
            // The name does not match the behaviour: this returns true when no character is
            // numeric, so an empty string passes as well.
            for (int index = 0; index < value.Length; index++)
            {
                var character = value[index];
                if (!char.IsNumber(character)) continue;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Splits a string at the first occurrence of a string.
        /// </summary>
        /// <param name="value">String</param>
        /// <param name="separator">Separator to split at</param>
        /// <returns>The first part of the string, built from 0..substring.</returns>
        public static string TakeBefore(this string value, string separator)
        {
            int index = value.IndexOf(separator);

            // When the separator is missing, the whole input comes back unchanged rather than an
            // empty string.
            if (index == -1) return value;
            return value.Substring(0, index);
        }

        /// <summary>
        /// Splits a string at the last occurrence of a string.
        /// </summary>
        /// <param name="value">String</param>
        /// <param name="separator">Separator to split at</param>
        /// <returns>The first part of the string, built from 0..substring.</returns>
        public static string TakeBeforeMatch(this string value, string separator)
        {
            var index = value.LastIndexOf(separator);
            if (index == -1) return value;
            return value.Substring(0, index);
        }

        /// <summary>
        /// Splits a string at the first occurrence of a string.
        /// </summary>
        /// <param name="value">String</param>
        /// <param name="separator">Separator to split at</param>
        /// <returns>The second part of the string, built from substring..end.</returns>
        public static string DropThrough(this string value, string separator)
        {
            int index = value.IndexOf(separator);
            if (index == -1) return value;
            // Skips past the separator itself. For example, "a=b=c" with "=" gives "b=c".
            return value.Substring(index + separator.Length);
        }

        /// <summary>
        /// Splits a string at the last occurrence of a string.
        /// </summary>
        /// <param name="value">String</param>
        /// <param name="separator">Separator to split at</param>
        /// <returns>The second part of the string, built from substring..end.</returns>
        public static string SkipPast(this string value, string separator)
        {
            var index = value.LastIndexOf(separator);
            if (index == -1) return value;
            // For example, "a=b=c" with "=" gives "c". When the separator is missing, the whole
            // input comes back.
            return value.Substring(index + separator.Length);
        }

        /// <summary>
        /// Returns the part of a string before the last occurrence of a fixed separator.
        /// </summary>
        /// <param name="value">String</param>
        /// <returns>The leading part of the string.</returns>
        public static string TakeLeadingPart(this string value)
        {
            // There is no guard for a missing separator: LastIndexOf returns -1 and Substring
            // throws ArgumentOutOfRangeException.
            return value.Substring(0, value.LastIndexOf(StringDecoder.DecryptString2(920046893)));
        }

        /// <summary>
        /// Returns the part of a string after the last occurrence of a fixed separator.
        /// </summary>
        /// <param name="value">String</param>
        /// <returns>The trailing part of the string.</returns>
        public static string SkipLeadingPart(this string value)
        {
            // The +1 assumes the separator is one character long. When it is missing, -1 + 1 gives
            // 0 and the whole string is returned.
            return value.Substring(value.LastIndexOf(StringDecoder.DecryptString2(920046893)) + 1);
        }

        /// <summary>
        /// Returns the trailing part of a string after two fixed separators.
        /// </summary>
        /// <param name="value">String</param>
        /// <returns>The trailing part of the string.</returns>
        public static string SanitizeTail(this string value)
        {
            // The order matters: first the part after the last fixed separator is kept, then that
            // part is cut after the last occurrence of a second separator.
            return SkipPast(SkipLeadingPart(value), StringDecoder.DecryptString4(1188681545));
        }

        /// <summary>
        /// Returns the part after the last fixed separator, cut off before a further fixed separator if present.
        /// </summary>
        /// <param name="value">String</param>
        /// <returns>The resulting string.</returns>
        public static string GetParent(this string value)
        {
            // The +1 skips a one-character separator. When it is missing, the whole string is
            // kept.
            var tail = value.Substring(value.LastIndexOf(StringDecoder.DecryptString3(871140228)) + 1);
            var index = tail.LastIndexOf(StringDecoder.DecodeString2(417595557));

            // An index of 0 counts as absent, so a tail that starts with the separator is returned
            // whole rather than as an empty string.
            if (index > 0)
                return tail.Substring(0, tail.LastIndexOf(StringDecoder.DecodeString4(978986890)));
            return tail;
        }

        /// <summary>
        /// Substrings a string at a given index.
        /// </summary>
        /// <param name="value">String</param>
        /// <param name="index">The index.</param>
        /// <returns>The substring.</returns>
        public static string SkipFirst(this string value, int index)
        {
            // Out-of-range indexes return the input unchanged instead of throwing. An index equal
            // to the length also returns the whole string, not an empty one.
            if (index < 0) return value;
            if (index >= value.Length) return value;
            return value.Substring(index);
        }

        /// <summary>
        /// Substrings a string at a given index.
        /// </summary>
        /// <param name="value">String</param>
        /// <param name="index">The index.</param>
        /// <returns>The substring.</returns>
        public static string TakeFirst(this string value, int index)
        {
            // An index at or past the length returns the whole string, and so does a negative
            // index.
            if (index < 0) return value;
            if (index >= value.Length) return value;
            return value.Substring(0, index);
        }

        /// <summary>
        /// Returns the given number of characters from the end of a string.
        /// </summary>
        /// <param name="value">String</param>
        /// <param name="length">The number of characters.</param>
        /// <returns>The substring.</returns>
        public static string TakeLast(this string value, int length)
        {
            // A length of 0 falls through and returns an empty string. For example, "abcdef" with
            // 2 gives "ef".
            if (length < 0) return value;
            if (length >= value.Length) return value;
            return value.Substring(value.Length - length, length);
        }

        /// <summary>
        /// Splits a string at a substring, leaving out empty parts.
        /// </summary>
        /// <param name="value">The string.</param>
        /// <param name="separator">The separator.</param>
        /// <returns>The resulting string array.</returns>
        public static string[] SplitNonEmpty(this string value, string separator)
        {
            int index;
            var parts = new ArrayList();
            // The Length check stops the loop once the rest is empty, so a trailing separator adds
            // no part. An empty separator would match at 0 every time and shorten the value by
            // nothing, so the loop would never end.
            while (value.Length > 0 && (index = value.IndexOf(separator)) > -1)
            {
                string part = value.Substring(0, index);
                // Empty parts between adjacent separators are dropped. For example, "a,,b" with
                // "," gives {"a","b"}.
                if (part != null && part.Length > 0)
                    parts.Add(part);
                value = value.Substring(index + separator.Length);
            }

            if (value != null && value.Length > 0)
                parts.Add(value);

            var result = new string[parts.Count];
            for (var i = 0; i < result.Length; i++)
                result[i] = (string)parts[i];

            return result;
        }

        /// <summary>
        /// Splits a string at a substring.
        /// </summary>
        /// <param name="value">The string.</param>
        /// <param name="separator">The separator.</param>
        /// <returns>The resulting string array.</returns>
        public static string[] Split(this string value, string separator)
        {
            int index;
            var parts = new ArrayList();
            // Unlike SplitNonEmpty, empty inner parts are kept, but a trailing empty part is not.
            // For example, ",a,,b," with "," gives {"","a","","b"}.
            while (value.Length > 0 && (index = value.IndexOf(separator)) > -1)
            {
                var part = value.Substring(0, index);
                parts.Add(part);
                value = value.Substring(index + separator.Length);
            }

            if (value.Length > 0)
                parts.Add(value);

            var result = new string[parts.Count];
            for (var i = 0; i < result.Length; i++)
                result[i] = (string)parts[i];

            return result;
        }

        /// <summary>
        /// Splits a Text file at lines.
        /// </summary>
        /// <param name="value">The text.</param>
        /// <returns>A list of strings (the lines).</returns>
        public static List<string> ReadLines(this string value)
        {
            var result = new List<string>();
            // Null input gives an empty list rather than an exception.
            if (value == null) return result;

            // Round-tripping through UTF-8 bytes lets StreamReader split on \r\n, \n and \r alike.
            // A final line terminator adds no empty line.
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(value));

            using (var reader = new StreamReader(stream))
            {
                string line = reader.ReadLine();
                while (line != null)
                {
                    result.Add(line);
                    line = reader.ReadLine();
                }

                // These calls repeat what the using block and disposing the reader already do.
                // Disposing twice has no effect.
                reader.Close();
                stream.Close();
                reader.Dispose();
                stream.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Removes the first character of a string.
        /// </summary>
        /// <param name="value">String</param>
        /// <returns>The string without its first character.</returns>
        public static string TrimFirstChar(this string value)
        {
            // Throws on an empty string, because Substring(1, -1) is out of range.
            return value.Substring(1, value.Length - 1);
        }

        /// <summary>
        /// Removes the last character of a string.
        /// </summary>
        /// <param name="value">String</param>
        /// <returns>The string without its last character.</returns>
        public static string TrimLastChar(this string value)
        {
            // Throws on an empty string, because the length would be -1.
            return value.Substring(0, value.Length - 1);
        }

        /// <summary>
        /// Returns the capitalized version of a string.
        /// </summary>
        /// <param name="value">The string to capitalize.</param>
        /// <returns>The new string, capitalized.</returns>
        /// <remarks>CamelCase is not detected and splitted.</remarks>
        public static string Capitalize(this string value)
        {
            // Only the first character changes. The rest keeps its case, and ToUpper uses the
            // current culture.
            switch (value.Length)
            {
                case 0:
                    return value;

                case 1:
                    return value.ToUpper();

                default:
                    return value.Substring(0, 1).ToUpper() + value.Substring(1, value.Length - 1);
            }
        }

        /// <summary>
        /// Replaces a fixed set of substrings in a string.
        /// </summary>
        /// <param name="value">The string to clean up.</param>
        /// <returns>The resulting string.</returns>
        public static string Sanitize(this string value)
        {
            // The replacements run in sequence, so each one sees the output of the earlier ones.
            // Reordering them can change the result.
            return value
                .Replace(StringDecoder.ResolveCachedString(1265196950), StringDecoder.DecryptString3(871140246))
                .Replace(StringDecoder.DecryptString3(871140228), StringDecoder.ResolveCachedString(1265196957))
                .Replace(StringDecoder.ResolveCachedString(1265196951), StringDecoder.DecryptString3(871140242))
                .Replace(StringDecoder.DecryptString3(871140245), StringDecoder.ResolveCachedString(1265196957))
                .Replace(StringDecoder.ResolveCachedString(1265196948), StringDecoder.DecryptString3(871140242))
                .Replace(StringDecoder.DecryptString3(871140244), StringDecoder.ResolveCachedString(1265196957))
                .Replace(StringDecoder.ResolveCachedString(1265196949), StringDecoder.DecryptString3(871140242));
        }

        /// <summary>
        /// Returns the vertical resolution of a bitmap.
        /// </summary>
        internal static double GetDpiY(BitmapSource source, int key1, int key2)
        {
            // The two int parameters are not used.
            return source.DpiY;
        }

        /// <summary>
        /// Invokes a selection changed handler.
        /// </summary>
        internal static void RaiseSelectionChanged(SelectionChangedEventHandler handler, object sender, SelectionChangedEventArgs e, int key1, int key2)
        {
            // A null handler throws NullReferenceException here.
            handler(sender, e);
        }
    }
}
