using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Input;

namespace Geometry
{
    /// <summary>
    /// Path, text and time helpers moved here; the two trailing ints, where present, are ignored.
    /// </summary>
    internal static class PathHelper
    {
        internal static string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        internal static string GetNameWithExtension(string path)
        {
            return Path.GetFileName(path);
        }

        internal static string GetExtension(string path)
        {
            return Path.GetExtension(path);
        }

        internal static string GetFileExtension(string path)
        {
            return Path.GetExtension(path);
        }

        /// <summary>
        /// The path without its extension.
        /// </summary>
        internal static string GetBaseName(string path)
        {
            return Path.ChangeExtension(path, null);
        }

        internal static string GetFileTitle(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        internal static string GetDisplayName(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// A name made usable as a folder name: characters a file name cannot hold become '_'.
        /// </summary>
        internal static string ToFolderName(string name)
        {
            foreach (char invalid in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalid, '_');
            }
            return name;
        }

        /// <summary>
        /// The text after the last separator (all of it when there is none).
        /// </summary>
        internal static string TrimBefore(string text, string separator)
        {
            int index = text.LastIndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(index + separator.Length);
        }

        /// <summary>
        /// The text before the last separator (all of it when there is none).
        /// </summary>
        internal static string TrimAfter(string text, string separator)
        {
            int index = text.LastIndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(0, index);
        }

        /// <summary>
        /// The text after the first marker (all of it when there is none).
        /// </summary>
        internal static string ExtractPart(string text, string marker)
        {
            int index = text.IndexOf(marker, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(index + marker.Length);
        }

        /// <summary>
        /// The text before the first marker (all of it when there is none).
        /// </summary>
        internal static string TrimPart(string text, string marker)
        {
            int index = text.IndexOf(marker, StringComparison.Ordinal);
            return index < 0 ? text : text.Substring(0, index);
        }

        internal static string[] SplitOn(string text, string separator)
        {
            return text.Split(new string[] { separator }, StringSplitOptions.None);
        }

        internal static string Capitalize(string text)
        {
            if (text.Length == 0)
            {
                return text;
            }
            return char.ToUpper(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// A colour's "#AARRGGBB" text without the leading '#', which the hex box adds back.
        /// </summary>
        internal static string FormatHex(string text)
        {
            return text.TrimStart('#');
        }

        internal static string Concat(string[] parts, int key1, int key2)
        {
            return string.Concat(parts);
        }

        internal static string ConcatAll(string[] parts, int key1, int key2)
        {
            return string.Concat(parts);
        }

        internal static string JoinParts(string[] parts, int key1, int key2)
        {
            return string.Concat(parts);
        }

        internal static TimeSpan Subtract(DateTime now, DateTime start, int key1, int key2)
        {
            return now - start;
        }

        internal static TimeSpan Elapsed(DateTime now, DateTime start, int key1, int key2)
        {
            return now - start;
        }

        internal static TimeSpan ElapsedSince(DateTime now, DateTime start, int key1, int key2)
        {
            return now - start;
        }

        internal static Cursor GetArrowCursor(int key1, int key2)
        {
            return Cursors.Arrow;
        }

        internal static Graphics GetGraphics(PrintPageEventArgs e, int key1, int key2)
        {
            return e.Graphics;
        }

        /// <summary>
        /// The module name of a script file, by which its folder finds it: its file name with the
        /// extension (New Script waits for the typed name plus the script extension).
        /// </summary>
        internal static string GetModuleName(string path)
        {
            return Path.GetFileName(path);
        }

        internal static string GetClassName(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        internal static string GetFileStem(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        internal static string GetTitle(string path)
        {
            return Path.GetFileName(path);
        }

        internal static string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        internal static string ChangeSuffix(string path, string suffix)
        {
            return Path.ChangeExtension(path, suffix);
        }

        /// <summary>
        /// The text before the last separator: the folder part of a path.
        /// </summary>
        internal static string GetFolder(string path, string separator)
        {
            return TrimAfter(path, separator);
        }

        /// <summary>
        /// The text after the last separator.
        /// </summary>
        internal static string AfterLast(string path, string separator)
        {
            return TrimBefore(path, separator);
        }

        /// <summary>
        /// The text before the first marker, the rest of the line dropped.
        /// </summary>
        internal static string BeforeFirst(string text, string marker)
        {
            return TrimPart(text, marker);
        }

        internal static string Strip(string text, string marker)
        {
            return TrimPart(text, marker);
        }

        internal static string TextBefore(string text, string separator)
        {
            return TrimPart(text, separator);
        }

        internal static string TextAfter(string text, string separator)
        {
            int index = text.IndexOf(separator, StringComparison.Ordinal);
            return index < 0 ? string.Empty : text.Substring(index + separator.Length);
        }

        internal static string TrimChars(string text, string characters)
        {
            return text.Trim(characters.ToCharArray());
        }

        /// <summary>
        /// The text without the opening quote, so the part up to the closing quote can be taken.
        /// </summary>
        internal static string Unquote(string text)
        {
            return text.StartsWith("\"") ? text.Substring(1) : text;
        }

        internal static string Combine(string first, string second)
        {
            return first + second;
        }

        internal static System.Collections.Generic.List<string> SplitLines(string text)
        {
            return new System.Collections.Generic.List<string>(text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));
        }

        internal static string GetAttribute(System.Xml.XmlReader reader, string name, int key1, int key2)
        {
            return reader.GetAttribute(name);
        }
    }
}
