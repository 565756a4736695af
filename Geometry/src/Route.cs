/*
 * Holds a named, ordered list of waypoints and moves it to and from two formats. ReadItems and
 * WriteItems form a binary pair: the name, then the count, then each waypoint's own Read or Write,
 * so the order in one must match the other. LoadFile parses a key=value text file instead. It sets
 * the name from one key and hands control to Waypoint.ReadText whenever a line's upper-cased text
 * matches a fixed marker. That method returns the line it stopped on, and the loop here processes
 * that line next. The remaining static methods each forward one call to WPF, Windows Forms or
 * script objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace Geometry
{

    public class Route : List<Waypoint>
    {
        private string name;

        private bool loaded;

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public bool Loaded
        {
            set { this.loaded = value; }
        }

        public Route()
        {
            this.loaded = false;
        }

        /// <summary>
        /// Appends rather than replaces: items already in the list stay, and each waypoint read is
        /// added after them. A count of zero or below adds nothing, since the loop body never runs.
        /// </summary>
        public void ReadItems(BinaryReader reader)
        {
            this.name = OperationList.ReadString(reader, 186, 217);
            int count = MainWindow2.ReadInt(reader, 572, 534);
            for (int i = 0; i < count; i++)
            {
                Waypoint waypoint = new Waypoint();
                waypoint.Read(reader);
                Add(waypoint);
            }
        }

        public void WriteItems(BinaryWriter writer)
        {
            ResourceDisposer.WriteString(writer, this.name, 987, 1006);
            IntWriter.WriteInt(writer, Count, 265, 307);
            // Waypoints are written in list order, so ReadItems restores them in the same order;
            // every waypoint's section must already be set, because Waypoint.Write calls into it.
            using (List<Waypoint>.Enumerator enumerator = GetEnumerator())
            {
                Waypoint waypoint;
                while (enumerator.MoveNext())
                {
                    waypoint = enumerator.Current;
                    waypoint.Write(writer);
                }
            }
        }

        /// <summary>
        /// Parsed waypoints are appended to any already in the list. An exception while opening or
        /// reading is caught and logged with the current name, the exception message and the path.
        /// Waypoints added before the failure stay in the list.
        /// </summary>
        public void LoadFile(string path)
        {
            string line;
            string[] parts;
            try
            {
                using (TextReader textReader = new StreamReader(path))
                {
                    line = TextExtensions.ReadTrimmedLine(textReader);
                    while (line != null)
                    {
                        // Each line is normalised by a text replacement, then cut at a marker and
                        // trimmed, before being split on '='.
                        line = TextRendererBase.ReplaceText(line, StringDecoder.DecodeString3(1596659258), StringDecoder.DecodeString(1390533207), 675, 720);
                        line = BranchGenerator.TrimText(StringExtensions2.TakeBefore(line, StringDecoder.DecryptString2(920046859)), 460, 401);
                        parts = ContourSet.SplitText(line, new char[]
                        {
                            '='
                        }, 552, 558);
                        // Two pieces means a key=value line, and only the key compared below
                        // changes anything. A line that splits into any other number of pieces
                        // goes to the marker test instead.
                        if (parts.Length == 2)
                        {
                            parts[0] = BranchGenerator.TrimText(parts[0], 627, 558);
                            parts[1] = BranchGenerator.TrimText(parts[1], 296, 373);
                            string key = parts[0];
                            if (key != null && PolylineVisual3D.StringEquals(key, StringDecoder.ResolveCachedString(1265196945), 275, 377))
                            {
                                this.name = parts[1];
                            }
                            line = TextExtensions.ReadTrimmedLine(textReader);
                        }
                        else if (PolylineVisual3D.StringEquals(Facet.ToUpperText(line, 559, 586), StringDecoder.DecodeString3(1596659251), 479, 437))
                        {
                            Waypoint waypoint = new Waypoint();
                            // ReadText consumes lines up to its end marker and returns the line it
                            // stopped on, or null at end of file. That line is not replaced by a
                            // fresh read but goes through this loop on the next pass.
                            line = waypoint.ReadText(textReader);
                            Add(waypoint);
                        }
                        else
                        {
                            // Lines that are neither key=value nor the waypoint marker are
                            // skipped.
                            line = TextExtensions.ReadTrimmedLine(textReader);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FileLogger.Write(new object[]
                {
                    StringDecoder.ResolveCachedString(1265196970) + this.name + StringDecoder.DecodeText(1401822809) + AxisBuffer.GetExceptionMessage(e, 286, 354) + StringDecoder.DecodeText(1401822817) + path + StringDecoder.DecryptString2(920046858)
                });
            }
        }

        internal static void HideControl(System.Windows.Forms.Control control, int key1, int key2)
        {
            control.Hide();
        }

        /// <summary>
        /// BeginInvoke queues method with arg on the dispatcher at the given priority and returns
        /// at once; the returned operation can be used to wait for it or abort it.
        /// </summary>
        internal static DispatcherOperation InvokeAsync(Dispatcher dispatcher, DispatcherPriority priority, Delegate method, object arg, int key1, int key2)
        {
            return dispatcher.BeginInvoke(priority, method, arg);
        }

        /// <summary>
        /// True when other lies entirely inside rect; rect is passed by ref but only read.
        /// </summary>
        internal static bool RectContains(ref Rect rect, Rect other, int key1, int key2)
        {
            return rect.Contains(other);
        }

        /// <summary>
        /// Forwards the type name to the script's Instanciate and passes the resulting object back
        /// as it is.
        /// </summary>
        internal static object InstantiateScript(TORVITRO.Script.Script script, string typeName, int key1, int key2)
        {
            return script.Instanciate(typeName);
        }

        internal static void SetImageStretch(System.Windows.Controls.Image image, System.Windows.Media.Stretch stretch, int key1, int key2)
        {
            image.Stretch = stretch;
        }
    }
}
