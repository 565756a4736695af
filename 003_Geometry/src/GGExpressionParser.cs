using System;
using System.Collections.Generic;
using SlimDX;
namespace Geometry
{
    public class ConfigRecord
    {
        protected int Version;
        protected string CurrentLine;
        private System.Collections.Generic.Dictionary<string, object> values;
        private string name;

        public System.Collections.Generic.Dictionary<string, object> GetValues()
        {
            return values;
        }

        public string GetName()
        {
            return this.name;
        }

        static ConfigRecord()
        {
            StringDecoder.Initialize();
        }

        public ConfigRecord()
        {
            // The defaults set here remain when the record has no matching code, and are replaced
            // when one is read.
            values = new System.Collections.Generic.Dictionary<string, object>();
            this.GetValues()[StringDecoder.DecryptString2(687115503)] = StringDecoder.DecodeString3(1540053451);
            this.GetValues()[StringDecoder.ResolveString(1017064888)] = global::Geometry.SpatialItem.GetDefaultColor(943, 959);
        }

        /// <summary>
        /// Reads one layer record and stores each known code's value under its key. Codes not
        /// listed are read and dropped.
        /// </summary>
        public string ReadRecord(System.IO.StreamReader reader)
        {
            this.ReadPair(reader);
            // Group code 0 ends the record, so every code/value pair up to the next 0 belongs to
            // this layer.
            while (this.Version != 0)
            {
                switch (this.Version)
                {
                    // Code 2 is both stored in the table and kept as the name returned by GetName.
                    case 2:
                        values[StringDecoder.DecodeString6(224054226)] = CurrentLine;
                        this.name = CurrentLine;
                        break;
                    case 5:
                        values[StringDecoder.DecryptString2(687115503)] = CurrentLine;
                        break;
                    case 6:
                        values[StringDecoder.DecodeString2(1906432866)] = CurrentLine;
                        break;
                    case 62:
                        values[StringDecoder.DecodeString6(224053817)] = StatusIndicator.ParseInt(CurrentLine, 459, 476);
                        break;
                    case 70:
                        values[StringDecoder.ResolveString(1017064794)] = Converter.ToInteger(CurrentLine);
                        break;
                    case 370:
                        values[StringDecoder.DecodeString3(1540053045)] = CurrentLine;
                        break;
                }
                this.ReadPair(reader);
            }
            // After the loop this holds the value paired with code 0, which names the next entry;
            // the caller needs it to decide what to read next.
            return CurrentLine;
        }

        private void ReadPair(System.IO.StreamReader reader)
        {
            // The code line must be read before its value line; swapping these two reads would
            // misalign every later pair.
            this.Version = Converter.ToInt32(Gauge.ReadNextLine(reader, 665, 753), 0);
            CurrentLine = reader.ReadLine();
        }

        internal static int ReadBytes(System.IO.Stream stream, byte[] buffer, int offset, int count, int key1, int key2)
        {
            return stream.Read(buffer, offset, count);
        }

        internal static double RoundValue(double value, int digits, int key1, int key2)
        {
            return System.Math.Round(value, digits);
        }

        internal static SlimDX.DataStream LockBuffer(SlimDX.Direct3D9.VertexBuffer buffer, int offset, int size, SlimDX.Direct3D9.LockFlags flags, int key1, int key2)
        {
            return buffer.Lock(offset, size, flags);
        }
    }
    public class ImageRecord
    {
        protected int Version;
        protected string CurrentLine;
        private System.Collections.Generic.Dictionary<string, object> values;
        private string name;
        private List<float> floats;

        public System.Collections.Generic.Dictionary<string, object> GetValues()
        {
            return values;
        }

        public string GetName()
        {
            return this.name;
        }

        /// <summary>
        /// Returns a new array each time, so changing it leaves the stored dash lengths unchanged.
        /// </summary>
        public float[] GetFloats()
        {
            return floats.ToArray();
        }

        static ImageRecord()
        {
            StringDecoder.Initialize();
        }

        public ImageRecord()
        {
            values = new System.Collections.Generic.Dictionary<string, object>();
            this.GetValues()[StringDecoder.ResolveString(1017064797)] = StringDecoder.DecodeString(540082149);
            this.GetValues()[StringDecoder.DecryptString(1890623541)] = global::Geometry.SpatialItem.GetDefaultColor(796, 780);
            floats = new List<float>();
        }

        /// <summary>
        /// Reads one line-type record into the table. Unknown codes are skipped, but their lines
        /// are still consumed.
        /// </summary>
        public string ReadRecord(System.IO.StreamReader reader)
        {
            this.ReadPair(reader);
            // Reads pairs until code 0. The value paired with that 0 is returned so the caller can
            // dispatch on it.
            while (this.Version != 0)
            {
                switch (this.Version)
                {
                    case 2:
                        values[StringDecoder.DecodeString5(1434660556)] = CurrentLine;
                        this.name = CurrentLine;
                        break;
                    case 3:
                        values[StringDecoder.DecodeString2(1906432893)] = CurrentLine;
                        break;
                    case 5:
                        values[StringDecoder.DecodeString6(224053818)] = CurrentLine;
                        break;
                    case 6:
                        values[StringDecoder.DecryptString2(687116074)] = CurrentLine;
                        break;
                    case 40:
                        values[StringDecoder.DecodeString6(224053792)] = Converter.ToSingle(CurrentLine);
                        break;
                    // Code 49 may repeat. Each value is appended in file order, so the list keeps
                    // every dash length in sequence rather than only the last one.
                    case 49:
                        floats.Add(Converter.ToSingle(CurrentLine));
                        break;
                    case 62:
                        values[StringDecoder.DecodeString3(1540053313)] = StatusIndicator.ParseInt(CurrentLine, 972, 987);
                        break;
                    case 70:
                        values[StringDecoder.DecodeString4(1467998261)] = Converter.ToInteger(CurrentLine);
                        break;
                    case 73:
                        values[StringDecoder.DecodeString2(1906432892)] = Converter.ToInteger(CurrentLine);
                        break;
                }
                this.ReadPair(reader);
            }
            return CurrentLine;
        }

        private void ReadPair(System.IO.StreamReader reader)
        {
            // The code line is read first and the value line second, so pairs stay aligned.
            this.Version = Converter.ToInt32(Gauge.ReadNextLine(reader, 321, 297), 0);
            CurrentLine = reader.ReadLine();
        }

        internal static int GetHeight(System.Drawing.Image image, int key1, int key2)
        {
            return image.Height;
        }

        internal static float DotProduct(SlimDX.Vector2 left, SlimDX.Vector2 right, int key1, int key2)
        {
            return SlimDX.Vector2.Dot(left, right);
        }
    }
    public static class StringExtensions
    {
        static StringExtensions()
        {
            StringDecoder.Initialize();
        }

        public static string Capitalize(this string text)
        {
            // Only the first character is uppercased. For example, "abc" becomes "Abc". Empty text
            // is returned unchanged.
            if (SuggestionBox.GetLength(text, 629, 592) > 1)
            {
                return TextFormatter.ToUpper(SubmitEventArgs.Slice(text, 0, 1, 359, 353), 818, 868) + text.Substring(1, SuggestionBox.GetLength(text, 551, 514) - 1);
            }
            if (text.Length == 1)
            {
                return text.ToUpper();
            }
            return text;
        }

        /// <summary>
        /// Returns the text before the first occurrence of separator. If separator is absent, the
        /// whole text is returned.
        /// </summary>
        public static string TakeBefore(this string text, string separator)
        {
            int num = OffsetPathBuilder.IndexOfText(text, separator, 455, 471);
            if (num != -1)
            {
                return SubmitEventArgs.Slice(text, 0, num, 758, 752);
            }
            return text;
        }

        /// <summary>
        /// A count that is negative, or not less than the length, returns the whole text.
        /// </summary>
        public static string Left(this string text, int count)
        {
            if (count >= 0 && count < SuggestionBox.GetLength(text, 490, 463))
            {
                return text.Substring(0, count);
            }
            return text;
        }

        /// <summary>
        /// Returns everything after the first separator. For example, "a=b=c" with "=" gives "b=c".
        /// </summary>
        public static string TakeAfter(this string text, string separator)
        {
            int num = PririTra.Script.GGScriptInterface.IndexOfText(text, separator, 646, 709);
            if (num != -1)
            {
                return text.Substring(num + SuggestionBox.GetLength(separator, 675, 646));
            }
            return text;
        }

        public static string SkipPast(this string text, string separator)
        {
            int num = OffsetPathBuilder.IndexOfText(text, separator, 710, 726);
            if (num != -1)
            {
                return text.Substring(num + SuggestionBox.GetLength(separator, 993, 964));
            }
            return text;
        }

        /// <summary>
        /// A count equal to the length also returns the text unchanged instead of an empty string.
        /// </summary>
        public static string SkipChars(this string text, int count)
        {
            if (count < 0 || count >= SuggestionBox.GetLength(text, 560, 533))
            {
                return text;
            }
            return text.Substring(count);
        }

        /// <summary>
        /// Takes the last count characters. For example, "abcdef" with 2 has length 6, so
        /// Substring(4, 2) gives "ef".
        /// </summary>
        public static string TakeLast(this string text, int count)
        {
            if (count < 0 || count >= SuggestionBox.GetLength(text, 485, 448))
            {
                return text;
            }
            return text.Substring(SuggestionBox.GetLength(text, 165, 128) - count, count);
        }

        /// <summary>
        /// Splits on every separator but leaves out parts that equal a fixed value, so the result
        /// can be shorter than the number of pieces.
        /// </summary>
        public static string[] SplitOn(this string text, string separator)
        {
            System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
            string rest = text;
            // The loop stops once the remaining text is empty. A trailing separator therefore adds
            // no final part.
            while (SuggestionBox.GetLength(rest, 969, 1004) > 0)
            {
                int num = OffsetPathBuilder.IndexOfText(rest, separator, 191, 175);
                if (num <= -1)
                {
                    if (rest != null && Gauge.NotEquals(rest, StringDecoder.Decrypt(957506102), 119, 31))
                    {
                        LineNumberMargin.AppendItem(arrayList, rest, 814, 839);
                    }
                    break;
                }
                string part = SubmitEventArgs.Slice(rest, 0, num, 224, 230);
                if (part != null && Gauge.NotEquals(part, StringDecoder.DecodeString6(224054228), 1003, 899))
                {
                    LineNumberMargin.AppendItem(arrayList, part, 453, 428);
                }
                // Moves past the whole separator, not just one character, so separators longer
                // than one character work.
                rest = ArcEventArgs.SubstringFrom(rest, num + SuggestionBox.GetLength(separator, 735, 762), 465, 397);
            }
            string[] array = new string[arrayList.Count];
            int num2 = 0;
            while (num2 < array.Length)
            {
                array[num2] = (string)arrayList[num2];
                num2++;
            }
            return array;
        }

        /// <summary>
        /// Unlike SplitOn, every part is kept, including empty ones. For example, "a,,b" on ","
        /// gives "a", "", "b".
        /// </summary>
        public static string[] SplitBy(this string text, string separator)
        {
            System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
            string rest = text;
            // A trailing separator leaves rest empty and ends the loop, so no empty last part is
            // added.
            while (SuggestionBox.GetLength(rest, 264, 301) > 0)
            {
                int num = OffsetPathBuilder.IndexOfText(rest, separator, 342, 326);
                if (num <= -1)
                {
                    LineNumberMargin.AppendItem(arrayList, rest, 330, 291);
                    break;
                }
                string part = SubmitEventArgs.Slice(rest, 0, num, 53, 51);
                LineNumberMargin.AppendItem(arrayList, part, 668, 757);
                rest = ArcEventArgs.SubstringFrom(rest, num + SuggestionBox.GetLength(separator, 851, 886), 371, 303);
            }
            string[] array = new string[Vector3Extensions.CountItems(arrayList, 90, 32)];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = (string)arrayList[i];
            }
            return array;
        }

        public static string TrimEnds(this string text)
        {
            return text.Substring(1, SuggestionBox.GetLength(text, 330, 367) - 1);
        }

        /// <summary>
        /// Removes the last character. Empty text makes the length argument -1, and Substring then
        /// throws.
        /// </summary>
        public static string DropLast(this string text)
        {
            return text.Substring(0, SuggestionBox.GetLength(text, 485, 448) - 1);
        }
    }
}
