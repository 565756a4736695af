/*
 * Reads one record of code and value line pairs into a dictionary and a title, stopping at code 0,
 * in the same way as RecordListParser but with its own set of handled codes and no float list.
 * ReadRecord loops over ReadNext, which sets the shared Level and CurrentLine fields, and the
 * constructor seeds two default entries first. The static members each wrap a single framework
 * call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Geometry
{
    public class RecordParser
    {
        protected int Level;
        protected string CurrentLine;

        private Dictionary<string, object> entries;
        private string title;

        public Dictionary<string, object> Entries()
        {
            return entries;
        }

        public string Title()
        {
            return title;
        }

        public RecordParser()
        {
            entries = new Dictionary<string, object>();
            Entries()[StringDecoder.DecodeString(1266591586)] = StringDecoder.DecodeString2(673209530);
            Entries()[StringDecoder.DecodeString4(877433921)] = TextFormatter.ByLayerColorIndex(970, 965);
        }

        /// <summary>
        /// Unhandled codes are skipped, and the returned line is the value paired with the
        /// terminating code 0.
        /// </summary>
        public string ReadRecord(StreamReader reader)
        {
            ReadNext(reader);
            while (Level != 0)
            {
                switch (Level)
                {
                    case 2:
                        entries[StringDecoder.DecodeString5(1122166633)] = CurrentLine;
                        title = CurrentLine;
                        break;
                    case 5:
                        // The key comes from the same call and argument as the constructor's first
                        // default, so a code-5 line replaces that default whenever both calls
                        // yield the same key.
                        entries[StringDecoder.DecodeString(1266591586)] = CurrentLine;
                        break;
                    case 6:
                        entries[StringDecoder.DecodeString3(1419167668)] = CurrentLine;
                        break;
                    case 62:
                        entries[StringDecoder.DecodeString5(1122166130)] = AssimpModel.ParseIntValue(CurrentLine, 511, 448);
                        break;
                    case 70:
                        entries[StringDecoder.DecodeString4(877434238)] = Normalizer.ParseInt(CurrentLine);
                        break;
                    case 370:
                        // Code 370 is stored as the raw line, without the numeric parsing used for
                        // codes 62 and 70.
                        entries[StringDecoder.DecodeString2(673209677)] = CurrentLine;
                        break;
                }

                ReadNext(reader);
            }

            return CurrentLine;
        }

        private void ReadNext(StreamReader reader)
        {
            Level = Normalizer.ParseIntOrDefault(EditorOptions.ReadTextLine(reader, 510, 428), 0);
            CurrentLine = reader.ReadLine();
        }

        internal static int IndexOfItem(ArrayList list, object item, int key1, int key2)
        {
            // ArrayList.IndexOf compares with Equals and returns -1 when the item is absent.
            return list.IndexOf(item);
        }

        internal static bool IsBlank(string value, int key1, int key2)
        {
            return string.IsNullOrEmpty(value);
        }

        internal static void RaiseToFront(Control control, int key1, int key2)
        {
            control.BringToFront();
        }
    }
}
