using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Geometry
{
    /// <summary>
    /// Text and path helpers under the names callers use. Members with two trailing ints are
    /// helpers the obfuscator moved here; those ints are ignored.
    /// </summary>
    public static class PathHelper2
    {
        public static string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        public static string GetShortName(string path)
        {
            return Path.GetFileName(path);
        }

        public static string GetDisplayName(string path)
        {
            return Path.GetFileName(path);
        }

        public static string ExtractName(string path)
        {
            return Path.GetFileName(path);
        }

        public static string GetExtension(string path)
        {
            return Path.GetExtension(path);
        }

        public static string GetFolder(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public static string GetDirectory(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public static string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public static string GetBaseName(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>The name of a script's type: its file name without extension.</summary>
        public static string GetTypeName(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        public static string GetFullPath(string path)
        {
            return Path.GetFullPath(path);
        }

        public static string ReplaceExtension(string path, string extension)
        {
            return Path.ChangeExtension(path, extension);
        }

        /// <summary>The part of the path before the last separator.</summary>
        public static string GetDirectoryPart(string path, string separator)
        {
            return SubstringBeforeLast(path, separator);
        }

        /// <summary>The text after the first separator, or an empty text when there is none.</summary>
        public static string TextAfter(string text, string separator)
        {
            int index = text.IndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? string.Empty : text.Substring(index + separator.Length);
        }

        /// <summary>The text before the first separator, or the whole text when there is none.</summary>
        public static string TextBefore(string text, string separator)
        {
            int index = text.IndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(0, index);
        }

        public static string SubstringBefore(string text, string separator)
        {
            return TextBefore(text, separator);
        }

        public static string SubstringBeforeLast(string text, string separator)
        {
            int index = text.LastIndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(0, index);
        }

        public static string SubstringAfterLast(string text, string separator)
        {
            int index = text.LastIndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(index + separator.Length);
        }

        public static string[] Split(string text, string separator)
        {
            return text.Split(new string[] { separator }, StringSplitOptions.None);
        }

        public static List<string> SplitLines(string text)
        {
            return new List<string>(text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));
        }

        public static string StripPrefix(string text, string prefix)
        {
            return text.StartsWith(prefix, StringComparison.Ordinal) ? text.Substring(prefix.Length) : text;
        }

        public static string RemoveSuffix(string text, string suffix)
        {
            return text.EndsWith(suffix, StringComparison.Ordinal) ? text.Substring(0, text.Length - suffix.Length) : text;
        }

        /// <summary>The text with every occurrence of the given part removed.</summary>
        public static string Strip(string text, string part)
        {
            return text.Replace(part, string.Empty);
        }

        public static string Clean(string text, string part)
        {
            return text.Replace(part, string.Empty);
        }

        public static string RemoveText(string text, string part)
        {
            return text.Replace(part, string.Empty);
        }

        /// <summary>The text with the given characters trimmed from both ends.</summary>
        public static string TrimText(string text, string characters)
        {
            return text.Trim(characters.ToCharArray());
        }

        public static string RemoveFirstChar(string text)
        {
            return text.Substring(1);
        }

        public static string Combine(string first, string second)
        {
            return first + second;
        }

        public static string Capitalize(string text)
        {
            if (text.Length == 0)
                return text;
            return char.ToUpper(text[0]) + text.Substring(1);
        }

        public static string Normalize(string text)
        {
            return text.Trim();
        }

        public static string NormalizeKey(string text)
        {
            return text.Trim().ToLower();
        }

        public static string ToDisplayName(string text)
        {
            return text.Trim();
        }

        /// <summary>The text with every character a file name cannot hold replaced by '_'.</summary>
        public static string ToSafeName(string text)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                text = text.Replace(c, '_');
            return text;
        }

        internal static byte[] FromBase64(string text, int key1, int key2)
        {
            return Convert.FromBase64String(text);
        }

        internal static void AttachKeyHandler(UIElement element, KeyEventHandler handler, int key1, int key2)
        {
            element.KeyDown += handler;
        }
    }
}
