/*
 * Parses records from a line-based text stream in which each entry is two lines: an integer code,
 * then its value. ConfigRecord and ImageRecord each read code/value pairs until a code of 0. They
 * store recognised values in a dictionary whose keys come from StringDecoder, and ImageRecord also
 * collects code-49 values into a float list. Both constructors seed default entries that parsing
 * can overwrite. ReadRecord returns the value line paired with the terminating 0 so the caller can
 * continue from there. Small static helpers wrap stream reads, rounding, vertex-buffer locking,
 * image height and a vector dot product.
 */
using System;
using System.Collections.Generic;
using SlimDX;
namespace Geometry
{
    public class ConfigRecord
    {
        /// <summary>
        /// Code of the most recently read pair; a value of 0 ends the ReadRecord loop.
        /// </summary>
        protected int Version;
        /// <summary>
        /// Value line of the most recent pair; after ReadRecord finishes it holds the line paired
        /// with code 0.
        /// </summary>
        protected string CurrentLine;
        /// <summary>
        /// Parsed fields; starts with two defaults from the constructor, and any key read later
        /// replaces them.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, object> values;
        /// <summary>
        /// Set only by a code-2 pair, so it stays null if the record has none.
        /// </summary>
        private string name;

        /// <summary>
        /// Returns the live dictionary, so changes by callers affect this record.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> GetValues()
        {
            return values;
        }

        public string GetName()
        {
            return this.name;
        }

        /// <summary>
        /// Initializes StringDecoder once, before any constructor decodes dictionary keys.
        /// </summary>
        static ConfigRecord()
        {
            StringDecoder.Initialize();
        }

        public ConfigRecord()
        {
            values = new System.Collections.Generic.Dictionary<string, object>();
            // Uses the same decode call as the code-5 case, so a code-5 pair replaces this
            // default.
            this.GetValues()[StringDecoder.DecryptString2(687115503)] = StringDecoder.DecodeString3(1540053451);
            this.GetValues()[StringDecoder.ResolveString(1017064888)] = global::Geometry.SpatialItem.GetDefaultColor(943, 959);
        }

        /// <summary>
        /// Reads pairs until code 0; known codes store their value and unknown codes are skipped. A
        /// repeated code overwrites its earlier value. For the pairs 2/"A" then 0/"B", name becomes
        /// "A" and "B" is returned.
        /// </summary>
        public string ReadRecord(System.IO.StreamReader reader)
        {
            this.ReadPair(reader);
            while (this.Version != 0)
            {
                switch (this.Version)
                {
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
            return CurrentLine;
        }

        /// <summary>
        /// Fills Version and CurrentLine together, so both always describe the same pair.
        /// </summary>
        private void ReadPair(System.IO.StreamReader reader)
        {
            this.Version = Converter.ToInt32(Gauge.ReadNextLine(reader, 665, 753), 0);
            CurrentLine = reader.ReadLine();
        }

        internal static int ReadBytes(System.IO.Stream stream, byte[] buffer, int offset, int count, int key1, int key2)
        {
            return stream.Read(buffer, offset, count);
        }

        /// <summary>
        /// Math.Round defaults to rounding half to even, so 2.5 with 0 digits gives 2 and 3.5 gives
        /// 4.
        /// </summary>
        internal static double RoundValue(double value, int digits, int key1, int key2)
        {
            return System.Math.Round(value, digits);
        }

        /// <summary>
        /// Locks the given range of the vertex buffer with the flags and returns a stream over the
        /// locked data.
        /// </summary>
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
        /// <summary>
        /// Code-49 values in reading order, with duplicates kept.
        /// </summary>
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
        /// ToArray returns a copy, so changing the result does not alter the stored list.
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
        /// Same loop as ConfigRecord.ReadRecord, with more codes handled. Code 49 appends to the
        /// float list rather than overwriting, so three 49 pairs produce three floats.
        /// </summary>
        public string ReadRecord(System.IO.StreamReader reader)
        {
            this.ReadPair(reader);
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
            // Reads the code first and then its value line, the same order ConfigRecord uses.
            this.Version = Converter.ToInt32(Gauge.ReadNextLine(reader, 321, 297), 0);
            CurrentLine = reader.ReadLine();
        }

        internal static int GetHeight(System.Drawing.Image image, int key1, int key2)
        {
            return image.Height;
        }

        /// <summary>
        /// Returns x1*x2 + y1*y2; for (1,2) and (3,4) that is 11.
        /// </summary>
        internal static float DotProduct(SlimDX.Vector2 left, SlimDX.Vector2 right, int key1, int key2)
        {
            return SlimDX.Vector2.Dot(left, right);
        }
    }
}
