/*
 * Static helpers for loose type conversion, slicing strings around markers, reading and writing
 * files, and parsing and formatting System.Drawing points, colors and fonts. The numeric and date
 * converters share one pattern: null gives a fallback, a value already of the target type is
 * returned unchanged, and anything else goes through Convert, with any exception mapped to the
 * fallback. ParseColor, FormatColor, ParseFont and FormatFont take their markers, separators and
 * keywords from StringDecoder and split text with StringExtensions2. The two font methods switch
 * the calling thread's culture and set it back before returning. ReadFileText builds on
 * ReadAllBytesFrom, and SaveText builds on TrySaveText.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace Geometry
{
    /// <summary>
    /// Contains useful conversion and helper methods
    /// </summary>
    public static partial class ConversionHelpers
    {

        /// <summary>
        /// Returns true if value is set
        /// </summary>
        public static bool IsStringValue(object value) {
            // Null is never a value. A string counts as set only when it differs from the string
            // StringDecoder.DecryptString3 yields, and any other non-null object counts as set.
            if (value == null)
                return false;

            if (value is String)
                return (string)value != StringDecoder.DecryptString3(871140242);

            return (value != null);
        }

        /// <summary>
        /// Return true if equals any of the values
        /// </summary>
        public static bool MatchesAny(object value, params object[] values) {
            // A null value never matches, even when values contains null, because the comparison
            // calls value.Equals.
            if (value == null)
                return false;

            // This uses Equals of value's runtime type, so a boxed int 1 does not match a boxed
            // long 1. An empty values list returns false.
            foreach (object item in values) {
                if (value.Equals(item))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Creates points array from int values
        /// </summary>
        public static System.Drawing.Point[] ToPoints(params int[] data) {
            // Pairs are read as (x, y) in order. With an odd count the last number is dropped, so
            // 1, 2, 3 gives one point (1, 2).
            System.Drawing.Point[] points = new System.Drawing.Point[data.Length / 2];
            int index = 0;
            for (int i = 0; i < data.Length / 2; i++) {
                points[i] = new System.Drawing.Point(data[index], data[index + 1]);
                index += 2;
            }
            return points;
        }

        /// <summary>
        /// LastIndexOf returns -1 when there is no separator, so the +1 makes Substring start at 0
        /// and the whole path comes back. Only Path.DirectorySeparatorChar is treated as a
        /// separator.
        /// </summary>
        public static string GetFileName(string path) { return path.Substring(path.LastIndexOf(Path.DirectorySeparatorChar) + 1); }

        /// <summary>
        /// Return chars up to some string
        /// </summary>
        public static string GetBeforeMarker(string text, string marker) {
            // Cuts at the first occurrence, so 'a/b/c' with '/' gives 'a'.
            int index = text.IndexOf(marker);
            if (index == -1)
                return text;

            return text.Substring(0, index);
        }

        /// <summary>
        /// Get part after last occurrence
        /// </summary>
        public static string GetAfterMarker(string text, string marker) {
            // Unlike GetAfterMarkerOrOriginal, this searches for the last occurrence, so 'a/b/c'
            // with '/' gives 'c'.
            int index = text.LastIndexOf(marker);
            if (index == -1)
                return text;

            return text.Substring(index + marker.Length);
        }

        /// <summary>
        /// Get part after 
        /// </summary>
        public static string GetAfterMarkerOrOriginal(string text, string marker) {
            // Searches for the first occurrence, so 'a/b/c' with '/' gives 'b/c'. A missing marker
            // returns text unchanged.
            int index = text.IndexOf(marker);
            if (index == -1)
                return text;

            return text.Substring(index + marker.Length);
        }

        /// <summary>
        /// Gets string substring from index to end
        /// if index is negative returns whole
        /// if index is not less then length returns whole
        /// </summary>
        public static string SkipChars(string text, int count) {
            if (count < 0)
                return text;

            if (count >= text.Length)
                return text;

            // Only counts from 0 to Length-1 reach this point, so Substring never goes out of
            // range.
            return text.Substring(count);
        }

        /// <summary>
        /// Converts each element with its own ToString and keeps the list's order and length.
        /// </summary>
        public static string[] ToStringArray(IList list) {
            string[] result = new string[list.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = list[i].ToString();
            return result;
        }
        /// <summary>
        /// Gets object as string
        /// safe mode
        /// </summary>
        public static string ToStringOrEmpty(object value) {
            // Null maps to an empty string instead of throwing, so callers can concatenate the
            // result directly.
            if (value == null)
                return "";

            return value.ToString();
        }

        /// <summary>
        /// Splits string by separator
        /// </summary>
        public static string[] SplitByMarker(string text, string marker) {
            // Walks the text from left to right and cuts off one marker-delimited piece per
            // iteration until nothing remains; 'a;b' with ';' gives 'a' and 'b'.
            ArrayList parts = new ArrayList();
            int index = -1;
            while (text.Length > 0) {
                index = text.IndexOf(marker);
                if (index > -1) {
                    string part = text.Substring(0, index);
                    // Pieces rejected by IsStringValue are left out, so the result can hold fewer
                    // entries than the number of markers suggests.
                    if (IsStringValue(part))
                        parts.Add(part);
                    // Drops the piece and the marker itself, so the next search starts after the
                    // marker.
                    text = text.Substring(index + marker.Length);
                } else {
                    // No marker is left, so the remainder is the final piece, and clearing text
                    // ends the loop.
                    if (IsStringValue(text))
                        parts.Add(text);
                    text = "";
                }
            }

            // Copies the ArrayList into a typed string array in the same order.
            string[] res = new string[parts.Count];
            for (int i = 0; i < res.Length; i++)
                res[i] = (string)parts[i];
            return res;
        }

        /// <summary>
        /// Return string without first character
        /// </summary>
        public static string TrimOuterChars(string text) {
            // Substring from index 1 for Length-1 characters drops only the first character, so
            // '(ab)' gives 'ab)'. An empty string throws.
            return text.Substring(1, text.Length - 1);
        }

        /// <summary>
        /// Return string without last character
        /// </summary>
        public static string TrimLastChar(string text) {
            // Drops the final character, so 'abc' gives 'ab'. An empty string gives a length of -1
            // and throws.
            return text.Substring(0, text.Length - 1);
        }

        /// <summary>
        /// Convert object to short value
        /// </summary>
        public static short ToInt16Safe(object value) {
            // Null yields 0, and a boxed short is unboxed directly without going through Convert.
            if (value == null)
                return 0;

            if (value is short)
                return (short)value;

            short result = 0;
            try {
                // Convert handles other numeric types, and parses strings in the current culture.
                // Out-of-range or unparseable input, such as 40000 or 'abc', throws and yields 0.
                result = Convert.ToInt16(value);
            } catch {
                result = 0;
            }
            return result;
        }


        /// <summary>
        /// Convert object to integer value
        /// </summary>
        public static int ToInt32Safe(object value) {
            if (value == null)
                return 0;

            if (value is int)
                return (int)value;

            int result = 0;
            try {
                // Through Convert, a double 12.5 rounds to the even value 12 and 13.5 rounds to
                // 14. A string such as '12.5' fails integer parsing and yields 0.
                result = Convert.ToInt32(value);
            } catch {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Convert object to integer value
        /// if fail returns specified value
        /// </summary>
        public static int ToIntOrDefault(object value, int defaultValue) {
            // Works like ToInt32Safe, but every failure path, including null, returns defaultValue
            // instead of 0.
            if (value == null)
                return defaultValue;

            if (value is int)
                return (int)value;

            int result = defaultValue;
            try {
                result = Convert.ToInt32(value);
            } catch {
                result = defaultValue;
            }
            return result;
        }

        /// <summary>
        /// Convert object to float value
        /// </summary>
        public static float ToSingleSafe(object value) {
            if (value == null)
                return 0;

            if (value is float)
                return (float)value;

            float result = 0;
            try {
                // A double beyond float range converts to infinity rather than throwing.
                result = Convert.ToSingle(value);
            } catch {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Convert object to double value
        /// </summary>
        public static double ToDoubleSafe(object value) {
            if (value == null)
                return 0;

            if (value is double)
                return (double)value;

            double result = 0;
            try {
                // Strings are parsed with the current culture, so '1,5' reads as 1.5 or as 15
                // depending on the thread's culture.
                result = Convert.ToDouble(value);
            } catch {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Convert object to double value
        /// if fail returns specified value
        /// </summary>
        public static double ToDoubleOrDefault(object value, double defaultValue) {
            if (value == null)
                return defaultValue;

            if (value is double)
                return (double)value;

            double result = defaultValue;
            try {
                result = Convert.ToDouble(value);
            } catch {
                result = defaultValue;
            }
            return result;
        }

        /// <summary>
        /// Convert object to decimal value
        /// </summary>
        public static decimal ToDecimalSafe(object value) {
            if (value == null)
                return 0;

            if (value is decimal)
                return (decimal)value;

            decimal result = 0;
            try {
                // Convert.ToDecimal throws on values outside decimal range, such as double.NaN,
                // and that case yields 0.
                result = Convert.ToDecimal(value);
            } catch {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Convert object to DateTime value
        /// safe mode
        /// </summary>
        public static DateTime ToDateTimeSafe(object value) {
            // DateTime.MinValue is the result both for null and for text or objects that Convert
            // cannot turn into a date.
            DateTime result = DateTime.MinValue;
            try {
                if (value != null)
                    result = Convert.ToDateTime(value);
            } catch {
                result = DateTime.MinValue;
            }
            return result;
        }

        /// <summary>
        /// Accepts only digits, '-', '.' and ',', and at least one digit is required. So '' and '-'
        /// give false, while '1-2,3.' gives true, because the position and count of signs and
        /// separators are not checked.
        /// </summary>
        public static bool IsNumericText(string text) {
            bool result = false;
            string chars = text;
            for (int i = 0; i < chars.Length; i++) {
                char ch = chars[i];
                if (ch >= '0' && ch <= '9') {
                    result = true;
                    continue;
                }
                if (ch == '-')
                    continue;
                if (ch == '.')
                    continue;
                if (ch == ',')
                    continue;
                return false;
            }
            return result;
        }



        /// <summary>
        /// Returns true if object is of a numeric type
        /// </summary>
        public static bool IsNumericType(this object value) {
            // Checks each built-in numeric type in turn. Null, bool, char and strings such as '5'
            // all fall through to false.
            if (value is sbyte)
                return true;
            if (value is byte)
                return true;
            if (value is short)
                return true;
            if (value is ushort)
                return true;
            if (value is int)
                return true;
            if (value is uint)
                return true;
            if (value is long)
                return true;
            if (value is ulong)
                return true;
            if (value is float)
                return true;
            if (value is double)
                return true;
            if (value is decimal)
                return true;
            return false;
        }

        /// <summary>
        /// Reads whole file as string unicode
        /// autodetect file type
        /// </summary>
        public static string ReadFileText(string path) {
            // A missing file comes back from ReadAllBytesFrom as null and is passed on as null.
            byte[] data = ReadAllBytesFrom(path);
            if (data == null)
                return null;

            //use unicode
            if (data.Length >= 2 && data[0] == 255 && data[1] == 254)
                return Encoding.Unicode.GetString(data);

            // Leading bytes FF FE mark UTF-16 little-endian text, which is decoded above with
            // Encoding.Unicode. Everything else, including an empty file, is decoded as UTF-8.
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Returns byte array of specified file
        /// </summary>
        public static byte[] ReadAllBytesFrom(string path) {
            // Returns null rather than throwing when the path does not exist.
            if (!File.Exists(path))
                return null;

            byte[] data;
            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                // The buffer is sized to the stream's length when it is opened, and is filled by a
                // single Read call.
                data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                stream.Close();
            }
            return data;
        }

        /// <summary>
        /// Writes data to file
        /// </summary>
        public static bool SaveText(string path, string text) {
            // Fixes the encoding to UTF-8 and returns the success flag from TrySaveText.
            return ConversionHelpers.TrySaveText(path, text, Encoding.UTF8);
        }

        /// <summary>
        /// Writes data to file
        /// </summary>
        public static bool TrySaveText(string path, string text, Encoding encoding) {
            try {
                // Deleting first matters because FileMode.OpenOrCreate does not truncate. Writing
                // shorter text over an existing file would otherwise leave the old trailing bytes.
                if (File.Exists(path)) File.Delete(path);
                using (FileStream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write)) {
                    byte[] bytes = encoding.GetBytes(text);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();
                    return true;
                }
            } catch {
            }
            // Any exception from the delete, open or write is swallowed and reported only as
            // false.
            return false;
        }

        /// <summary>
        /// Writes an object to trace output
        /// </summary>
        public static void WriteTrace(object value) {
            // The tick count is placed directly before 'Debug:' with no separator.
            Trace.WriteLine(Environment.TickCount + "Debug: " + value);
        }

        // converts degres to rad
        public static double ToRadians(double degrees) {
            // For example, 180 degrees gives Math.PI and 90 degrees gives Math.PI / 2.
            return (Math.PI * degrees) / 180.0;
        }

        public static System.Drawing.Color ParseColor(string text) {

            // Color.Empty is returned for the sentinel text, for too few components, and for any
            // parse or range failure.
            System.Drawing.Color color = System.Drawing.Color.Empty;

            // Input equal to a string decoded by StringDecoder returns Color.Empty at once.
            if (text == StringDecoder.DecodeString2(417595552)) {
                return color;
            }

            // Trims the text with StringExtensions2.TakeBefore and SkipPast, using two decoded
            // markers, before the format is inspected.
            text = StringExtensions2.SkipPast(StringExtensions2.TakeBefore(text, StringDecoder.DecodeText(1401822843)), StringDecoder.DecodeText(1401822844));
            try {
                // The branch depends on which of two decoded markers the text contains. Both
                // branches parse the same way and differ only in the separator used for splitting.
                if (text.Contains(StringDecoder.DecodeString(1390533203))) {

                    // Before splitting, one decoded substring is replaced with another, and the
                    // text is lowercased so the channel letters compare in lowercase.
                    string[] parts = StringExtensions2.SplitNonEmpty(text.Replace(StringDecoder.DecryptString(428062856), StringDecoder.DecodeString4(978986909)).ToLower(), StringDecoder.DecryptString(428062857));
                    // Fewer than three parts cannot supply R, G and B, so the empty color is
                    // returned.
                    if (parts.Length < 3)
                        return color;

                    // Every channel starts at 255, so lettered parts override only the channels
                    // they name. Text with only a red part leaves G, B and A at 255.
                    int R = 255;
                    int G = 255;
                    int B = 255;
                    int A = 255;


                    for (int i = 0; i < parts.Length; i++) {

                        // The first character selects the channel. Substring(2) skips that letter
                        // and one more character, so a part 'gX40' sets G to 40.
                        switch (parts[i][0]) {
                            case 'a': // (ARGB) format
                                A = int.Parse(parts[i].Substring(2));
                                break;

                            case 'r': // R, G, B format
                                R = int.Parse(parts[i].Substring(2));
                                break;

                            case 'g':
                                G = int.Parse(parts[i].Substring(2));
                                break;

                            case 'b':
                                B = int.Parse(parts[i].Substring(2));
                                break;

                            default: // plain R, G, B values
                                // A part that does not start with a, r, g or b makes the first
                                // three parts plain R, G and B values, whatever the current index
                                // is.
                                R = int.Parse(parts[0]);
                                G = int.Parse(parts[1]);
                                B = int.Parse(parts[2]);
                                // Setting i to 10 ends the loop when there are no more than eleven
                                // parts.
                                i = 10;
                                break;
                        }
                    }
                    // FromArgb throws for any channel outside 0 to 255, and the catch below turns
                    // that into Color.Empty.
                    color = System.Drawing.Color.FromArgb(A, R, G, B);

                } else if (text.Contains(StringDecoder.DecodeString(1390533202))) {

                    // Parses the same way as the branch above, but splits on a different decoded
                    // separator.
                    string[] parts = StringExtensions2.SplitNonEmpty(text.Replace(StringDecoder.DecryptString(428062856), StringDecoder.DecodeString4(978986909)).ToLower(), StringDecoder.DecryptString(428062862));

                    if (parts.Length < 3)
                        return color;

                    int R = 255;
                    int G = 255;
                    int B = 255;
                    int A = 255;

                    for (int i = 0; i < parts.Length; i++) {

                        switch (parts[i][0]) {
                            case 'a': // (ARGB) format
                                A = int.Parse(parts[i].Substring(2));
                                break;

                            case 'r': // R, G, B format
                                R = int.Parse(parts[i].Substring(2));
                                break;

                            case 'g':
                                G = int.Parse(parts[i].Substring(2));
                                break;

                            case 'b':
                                B = int.Parse(parts[i].Substring(2));
                                break;

                            default: // plain R, G, B values
                                R = int.Parse(parts[0]);
                                G = int.Parse(parts[1]);
                                B = int.Parse(parts[2]);
                                i = 10;
                                break;
                        }
                    }
                    color = System.Drawing.Color.FromArgb(A, R, G, B);

                } else {
                    // try convert it as name
                    color = System.Drawing.Color.FromName(text);
                }

            } catch {
                // Any exception, from int.Parse, from a part too short to index, or from FromArgb,
                // leaves the color as Empty.
                return color;
            }

            return color;
        }
        public static string FormatColor(System.Drawing.Color color) {
            // A color without a name is written as R, G and B joined by two decoded separators, so
            // alpha is not kept. A named color is written by its name.
            if (!color.IsNamedColor)
                return color.R + StringDecoder.DecodeText(1401822845) + color.G + StringDecoder.DecodeString4(978986908) + color.B;
            return color.Name;
        }



        public static int PackArgb(int alpha, int red, int green, int blue) {
            // Each argument is masked to its low 8 bits and shifted into place, with alpha
            // highest. For example, 255, 1, 2, 3 gives 0xFF010203, which is negative as an int,
            // and a red of 256 masks to 0.
            int result = (((alpha & 0xff) << 24)) | (((red & 0xff) << 16)) | (((green & 0xff) << 8)) | ((blue & 0xff));
            return result;
        }

        /// <summary>
        /// Convert string to font
        /// </summary>
        public static System.Drawing.Font ParseFont(string text) {

            // The caller's culture is saved so it can be restored after parsing. float.Parse below
            // uses the culture set on the next line.
            CultureInfo previousCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(StringDecoder.DecodeString3(1596659219), false);

            // Commas become dots, so sizes written with either decimal mark parse the same. The
            // text is then split into options on a decoded separator.
            string[] parts = StringExtensions2.SplitNonEmpty(text.Replace(',', '.'), StringDecoder.DecodeString4(978986908));

            // If the text names no size or known face, the defaults are size 10 and a face name
            // from StringDecoder.
            float size = 10;
            string faceName = StringDecoder.DecryptString2(920046889);
            System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;

            for (int i = 0; i < parts.Length; i++) {

                // Options are lowercased, so style keywords and face names match regardless of
                // case.
                string option = parts[i].ToLower();

                // parse all options
                if (option == StringDecoder.DecodeText(1401822846)) {
                    // Style flags are OR-ed together, so several keywords combine, such as bold
                    // plus italic.
                    style |= System.Drawing.FontStyle.Bold;
                } else if (option == StringDecoder.DecodeString4(978986883)) {
                    style |= System.Drawing.FontStyle.Italic;
                } else if (option == StringDecoder.DecodeString4(978986882)) {
                    style |= System.Drawing.FontStyle.Underline;
                } else if (option == StringDecoder.DecodeString4(978986881)) {
                    style |= System.Drawing.FontStyle.Strikeout;
                } else {
                    // size or face name
                    try {
                        // An option that parses as a number becomes the size, and a later number
                        // replaces an earlier one.
                        size = float.Parse(option);
                    } catch {
                        // Otherwise the option is compared with each installed font family's
                        // lowercased name. On a match the lowercased option is kept as faceName,
                        // and unknown names are ignored.
                        foreach (System.Drawing.FontFamily family in System.Drawing.FontFamily.Families) {
                            if (family.Name.ToLower() == option) {
                                faceName = option;
                                break;
                            }
                        }
                    }
                }
            }

            // The culture is restored before the Font is built and returned.
            Thread.CurrentThread.CurrentCulture = previousCulture;
            return new System.Drawing.Font(faceName, size, style);
        }

        /// <summary>
        /// Converts font to string
        /// </summary>
        public static string FormatFont(System.Drawing.Font font) {
            string result = "";

            CultureInfo previousCulture = Thread.CurrentThread.CurrentCulture;
            // The culture is switched so that the size is written in a fixed format.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(StringDecoder.DecryptString(428062863), false);

            // The result is the name, ';' and the size, followed by one decoded suffix per active
            // style in the order bold, italic, underline, strikeout.
            result += font.Name + ";" + font.Size;
            if (font.Bold)
                result += StringDecoder.DecodeString4(978986880);
            if (font.Italic)
                result += StringDecoder.DecodeString4(978986887);
            if (font.Underline)
                result += StringDecoder.DecodeString4(978986886);
            if (font.Strikeout)
                result += StringDecoder.DecodeString4(978986885);

            // Restores the caller's culture before returning.
            Thread.CurrentThread.CurrentCulture = previousCulture;
            return result;
        }

    }

}
