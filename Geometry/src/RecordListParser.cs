/*
 * Reads one record from a text stream as pairs of lines, each a numeric code followed by a value.
 * It collects the values into a keyed dictionary, a title and a growing list of floats.
 * ReadFloatRecord drives the loop, calling ReadNext to refresh the shared Level and CurrentLine
 * fields before each dispatch, and stops at the first pair whose code is 0. The constructor seeds
 * two default entries, so a new instance already holds them before any reading. The static members
 * below the parser each wrap a single framework call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class RecordListParser
    {
        protected int Level;
        protected string CurrentLine;

        private Dictionary<string, object> entries;
        private string title;
        private List<float> floats;

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers that change it change this parser's
        /// state.
        /// </summary>
        public Dictionary<string, object> Entries()
        {
            return entries;
        }

        public string Title()
        {
            return title;
        }

        /// <summary>
        /// ToArray copies the list, so the caller gets a snapshot that later reads do not alter.
        /// </summary>
        public float[] Floats()
        {
            return floats.ToArray();
        }

        public RecordListParser()
        {
            entries = new Dictionary<string, object>();
            Entries()[StringDecoder.DecodeString4(877434237)] = StringDecoder.ResolveString2(2082973737);
            Entries()[StringDecoder.Decode(1825513711)] = TextFormatter.ByLayerColorIndex(939, 932);
            floats = new List<float>();
        }

        /// <summary>
        /// Returns the value line of the pair that ended the record, so the caller can continue
        /// from it. Codes missing from the switch are read and dropped. A repeated code overwrites
        /// its earlier entry, except code 49.
        /// </summary>
        public string ReadFloatRecord(StreamReader reader)
        {
            ReadNext(reader);
            while (Level != 0)
            {
                switch (Level)
                {
                    case 2:
                        entries[StringDecoder.DecryptString(65597325)] = CurrentLine;
                        title = CurrentLine;
                        break;
                    case 3:
                        entries[StringDecoder.DecodeString3(1419167671)] = CurrentLine;
                        break;
                    case 5:
                        entries[StringDecoder.DecodeString5(1122166129)] = CurrentLine;
                        break;
                    case 6:
                        entries[StringDecoder.DecodeString(1266591522)] = CurrentLine;
                        break;
                    case 40:
                        entries[StringDecoder.DecodeString5(1122166091)] = Normalizer.ParseFloat(CurrentLine);
                        break;
                    case 49:
                        // Each code-49 line is appended, so every occurrence is kept in stream
                        // order; three such lines give Floats() three values.
                        floats.Add(Normalizer.ParseFloat(CurrentLine));
                        break;
                    case 62:
                        entries[StringDecoder.DecodeString2(673209381)] = AssimpModel.ParseIntValue(CurrentLine, 58, 5);
                        break;
                    case 70:
                        entries[StringDecoder.ResolveString3(1195819075)] = Normalizer.ParseInt(CurrentLine);
                        break;
                    case 73:
                        entries[StringDecoder.DecodeString3(1419167670)] = Normalizer.ParseInt(CurrentLine);
                        break;
                }

                ReadNext(reader);
            }

            return CurrentLine;
        }

        private void ReadNext(StreamReader reader)
        {
            // A code line that ParseIntOrDefault turns into 0 ends the loop in ReadFloatRecord,
            // just as a real code 0 does.
            Level = Normalizer.ParseIntOrDefault(EditorOptions.ReadTextLine(reader, 123, 41), 0);
            CurrentLine = reader.ReadLine();
        }

        /// <summary>
        /// GetDirectories without a search pattern lists only the immediate subdirectories, not
        /// nested ones.
        /// </summary>
        internal static DirectoryInfo[] GetSubdirectories(DirectoryInfo directory, int key1, int key2)
        {
            return directory.GetDirectories();
        }

        internal static double ReadVectorY(ref Vector3D vector, int key1, int key2)
        {
            return vector.Y;
        }

        internal static long GetStreamLength(Stream stream, int key1, int key2)
        {
            return stream.Length;
        }

        internal static int Smallest(int first, int second, int key1, int key2)
        {
            return Math.Min(first, second);
        }

        internal static Delegate BindDelegate(Type type, object target, string method, int key1, int key2)
        {
            // CreateDelegate binds the named instance method on target and throws
            // ArgumentException if no matching method can be bound.
            return Delegate.CreateDelegate(type, target, method);
        }
    }
}
