/*
 * Imports a text file of semicolon-terminated drawing statements into the graph's layers as
 * polyline items. Import times a single ParseFile call. ParseFile reads statements one at a time
 * with ReadStatement, splits coordinate text with SplitCoordinates, and tracks the pen position,
 * pen state, current color and the open polyline across statements. Each finished polyline goes
 * through AddItem, which splits oversized ones, assigns the target layer and color, and chains
 * items through the previous field. After parsing, every item in every layer of the graph is
 * scaled by a unit-dependent factor and then finished.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;
using TORVITRO;

namespace Geometry
{
    public class PathImporter
    {
        ElementCollection elements;
        VertexBufferManager setting;
        ClusterBuilder graph;
        /// <summary>
        /// The last item handed to AddItem; each new item is relinked to it, so imported items form
        /// a chain in the order they were completed.
        /// </summary>
        DrawingItem previous;
        /// <summary>
        /// Holds the whole source file text read by ParseFile, which a StringReader then walks
        /// character by character.
        /// </summary>
        string text;
        /// <summary>
        /// Current pen color, changed by the color command and stamped onto every item in AddItem.
        /// </summary>
        Color color;
        GraphicsUnit unit;
        /// <summary>
        /// Running counter for naming the pieces of split polylines; it starts at zero in the
        /// constructor and is not reset between imports on the same instance.
        /// </summary>
        int cutCount;

        /// <summary>
        /// A static constructor runs before the type is first used, so the resolver is installed
        /// before any StringDecoder lookup in this class.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static PathImporter()
        {
            StringDecoder.InstallResourceResolver();
        }

        public PathImporter(ClusterBuilder graph, VertexBufferManager setting)
        {
            this.elements = graph.GetItemLayers();
            this.setting = setting;
            this.graph = graph;
            this.color = SubmitEventArgs.GetColor(260, 374);
            // The unit setting read here decides the scale factor applied at the end of ParseFile.
            this.unit = (GraphicsUnit)SettingsStore2.FieldAccessor.GetIntValue(StringDecoder.DecodeString5(1434660861), 1);
            this.cutCount = 0;
        }

        /// <summary>
        /// Brackets the parse between AppInfo.BeginState and FinishState and logs the elapsed time
        /// measured by the TextFormatter timer.
        /// </summary>
        public void Import(string val)
        {
            AppInfo.BeginState(false);
            var exe = new TextFormatter();
            exe.StartTimer();

            this.ParseFile(val);

            exe.StopTimer();
            Logger2.WriteMessage(exe.GetElapsedTime());

            AppInfo.FinishState(false);
        }

        void ParseFile(string source)
        {
            // A missing file returns before the scaling and Finish passes, so the layers are left
            // untouched.
            if (!FileChecker.IsExistingFile(source, 245, 215))
            {
                return;
            }

            StringReader reader = null;
            var x = 0D;
            var y = 0D;
            var penUp = true;
            DrawingItem current = null;
            // Passed to AddItem with each completed item; it is set only to zero when a polyline
            // is started.
            var mode = 0;

            try
            {
                this.text = VertexBufferManager2.ReadSource(source, 720, 655);
                reader = new StringReader(this.text);
                var statement = this.ReadStatement(reader);
                while (statement != null)
                {
                    Diagnostics2.PumpMessages();
                    // Statements shorter than two characters are skipped; the first two characters
                    // are the command and everything after them is the argument text.
                    if (SuggestionBox.GetLength(statement, 980, 1009) >= 2)
                    {
                        var command = TextFormatter.ToUpperText(SubmitEventArgs.Slice(statement, 0, 2, 696, 702), 670, 712);
                        var arguments = ViewportControl.ParseText(ArcEventArgs.SubstringFrom(statement, 2, 570, 614), 815, 881);
                        if (command != null)
                        {
                            // Color command: the argument is looked up in a table of eight names,
                            // and its index picks the new pen color.
                            if (ArcSegment.StringsEqual(command, StringDecoder.DecodeString5(1434660862), 606, 556))
                            {
                                string[] colorNames =
                                {
                                    StringDecoder.DecodeString3(1540053302),
                                    StringDecoder.DecodeString6(224053979),
                                    StringDecoder.DecodeString4(1467999042),
                                    StringDecoder.ResolveString(1017064536),
                                    StringDecoder.DecodeString2(1906432639),
                                    StringDecoder.DecodeString3(1540053160),
                                    StringDecoder.DecodeString6(224053945),
                                    StringDecoder.DecodeString4(1467998919)
                                };
                                switch (Array.IndexOf(colorNames, arguments))
                                {
                                    case 0:
                                        this.color = DocumentExporter.GetNamedColor(29, 48);
                                        break;
                                    case 1:
                                        this.color = BufferBase.ResolveNamedColor(274, 368);
                                        break;
                                    case 2:
                                        this.color = PickColor(864, 781);
                                        break;
                                    case 3:
                                        this.color = BufferBase.ResolveNamedColor(562, 600);
                                        break;
                                    case 4:
                                        this.color = SubmitEventArgs.GetColor(45, 86);
                                        break;
                                    case 5:
                                        this.color = GradientSeries.GetPaletteColor(27, 119);
                                        break;
                                    case 6:
                                        this.color = PickColor(180, 218);
                                        break;
                                    // Both an unknown name (IndexOf returns -1) and the eighth
                                    // name land here and get the same color.
                                    default:
                                        this.color = SubmitEventArgs.GetColor(796, 878);
                                        break;
                                }
                            }
                            else if (ArcSegment.StringsEqual(command, StringDecoder.Decrypt(957506472), 386, 496))
                            {
                                // A move command closes any open polyline first, so the next draw
                                // starts a new item instead of joining the old one.
                                if (current != null)
                                {
                                    this.AddItem(current, mode);
                                    current = null;
                                }
                                var point_result = this.SplitCoordinates(arguments);
                                if (point_result.Length >= 2)
                                {
                                    x = ValueConverter2.ConvertToDouble(point_result[0], 0d);
                                    y = ValueConverter2.ConvertToDouble(point_result[1], 0d);
                                }
                                // After a move the pen is up, so the next matching draw command
                                // starts a fresh polyline at this position.
                                penUp = true;
                            }
                            else if (ArcSegment.StringsEqual(command, StringDecoder.DecodeString3(1540053167), 566, 580)
                                || ArcSegment.StringsEqual(command, StringDecoder.DecryptString(1890623768), 918, 996)
                                || ArcSegment.StringsEqual(command, StringDecoder.DecodeString4(1467999043), 501, 391))
                            {
                                // Only this one command, with the pen up, opens a polyline, and
                                // the polyline is seeded with the current position so its first
                                // segment starts at the last move point.
                                if (penUp && ArcSegment.StringsEqual(command, StringDecoder.DecodeString2(1906432985), 695, 709))
                                {
                                    penUp = false;
                                    mode = 0;
                                    current = new PolylineItem(StringDecoder.ResolveString(1017064632), this.setting, true);
                                    current.AddCoordinates(x, y, 0d);
                                }
                                var point_result = this.SplitCoordinates(arguments);
                                if (point_result.Length >= 2)
                                {
                                    // For this command the pair is added to the current position,
                                    // which makes it relative; the other draw commands replace the
                                    // position.
                                    if (ArcSegment.StringsEqual(command, StringDecoder.DecryptString2(687115435), 924, 1006))
                                    {
                                        x += ValueConverter2.ConvertToDouble(point_result[0], 0d);
                                        y += ValueConverter2.ConvertToDouble(point_result[1], 0d);
                                    }
                                    else
                                    {
                                        x = ValueConverter2.ConvertToDouble(point_result[0], 0d);
                                        y = ValueConverter2.ConvertToDouble(point_result[1], 0d);
                                    }

                                    // With the pen still up, the coordinates only update the
                                    // position and no point is recorded.
                                    if (!penUp)
                                    {
                                        // SplitCoordinates returns three parts for non-empty text,
                                        // so index 2 holds the text after the first pair, which
                                        // the loop below consumes pair by pair.
                                        var rest = point_result[2];
                                        current.AddCoordinates(x, y, 0d);
                                        while (rest != null && SuggestionBox.GetLength(rest, 728, 765) > 0)
                                        {
                                            point_result = this.SplitCoordinates(rest);
                                            // A pair with an empty first token ends the walk: rest
                                            // is overwritten, and the check below breaks out when
                                            // that leaves it empty.
                                            if (SuggestionBox.GetLength(point_result[0], 794, 831) < 1)
                                            {
                                                rest = StringDecoder.ResolveString(1017064632);
                                            }
                                            else
                                            {
                                                if (ArcSegment.StringsEqual(command, StringDecoder.DecodeString4(1467999041), 734, 684))
                                                {
                                                    x += ValueConverter2.ConvertToDouble(point_result[0], 0d);
                                                    y += ValueConverter2.ConvertToDouble(point_result[1], 0d);
                                                }
                                                else
                                                {
                                                    x = ValueConverter2.ConvertToDouble(point_result[0], 0d);
                                                    y = ValueConverter2.ConvertToDouble(point_result[1], 0d);
                                                }
                                                rest = point_result[2];
                                                if (string.IsNullOrEmpty(rest))
                                                {
                                                    current.AddCoordinates(x, y, 0d);
                                                }
                                            }

                                            if (rest == null || SuggestionBox.GetLength(rest, 313, 284) <= 0)
                                            {
                                                break;
                                            }
                                            current.AddCoordinates(x, y, 0d);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    statement = this.ReadStatement(reader);
                }

                // Flushes a polyline still open at the end of the text.
                if (current != null)
                {
                    this.AddItem(current, mode);
                    current = null;
                }
            }
            catch (Exception e)
            {
                Logger2.WriteMessage(e.ToString());
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // The factor is one constant by default and another when the unit setting is
            // Millimeter; the same value is used for both axes.
            var factor = 0.0009842f;
            if (this.unit == GraphicsUnit.Millimeter)
            {
                factor = 0.025f;
            }

            double scale = factor;

            // Scales every layer of the graph, not only the items created by this import.
            foreach (var group in this.graph.GetItemLayers())
            {
                this.graph.MoveBy(group.ToList(), scale, scale);
            }

            // Finish runs after scaling on every item in every layer.
            foreach (var group in this.graph.GetItemLayers())
            {
                foreach (var item in group)
                {
                    item.Finish();
                }
            }
        }

        /// <summary>
        /// Builds one statement from the characters before the next ';', leaving out line feeds and
        /// carriage returns; the ';' itself is not included. End of input returns null even when
        /// characters have been collected, so text after the last ';' is never returned.
        /// </summary>
        string ReadStatement(StringReader reader)
        {
            var statement = StringDecoder.DecryptString2(687115555);
            var ch = ListExtensions.ReadChar(reader, 90, 42);
            if (ch == -1)
            {
                return null;
            }
            if (ch != 10 && ch != 13)
            {
                statement = PointXComparer.ConcatToString(statement, (char)ch, 605, 559);
            }

            while (true)
            {
                ch = ListExtensions.ReadChar(reader, 897, 1009);
                if (ch == -1)
                {
                    return null;
                }
                if ((ushort)ch == ';')
                {
                    return statement;
                }
                if (ch != 10 && ch != 13)
                {
                    statement = string.Concat(statement, (char)ch);
                }
            }
        }

        /// <summary>
        /// Splits coordinate text into the first token, the second token and the remainder.
        /// Example: for "10,20 30,40" the first token collects 10, the run of commas and spaces is
        /// skipped, the second collects 20, exactly one separator after it is skipped, and parts[2]
        /// becomes "30,40". Null or empty input returns an empty array.
        /// </summary>
        string[] SplitCoordinates(string value)
        {
            if (value == null || SuggestionBox.GetLength(value, 561, 532) == 0)
            {
                return new string[0];
            }

            var parts = new string[3];
            parts[0] = StringDecoder.DecodeString4(1467998781);
            parts[1] = StringDecoder.DecodeString6(224054228);
            parts[2] = StringDecoder.DecodeString3(1540053451);

            var index = 0;
            while (index < SuggestionBox.GetLength(value, 441, 412)
                && PropertyEditorWindow.GetCharAt(value, index, 353, 259) != ','
                && PropertyEditorWindow.GetCharAt(value, index, 387, 481) != ' ')
            {
                parts[0] = PointXComparer.ConcatToString(parts[0], PropertyEditorWindow.GetCharAt(value, index, 251, 153), 746, 664);
                index++;
            }

            while (index < SuggestionBox.GetLength(value, 287, 314)
                && (PropertyEditorWindow.GetCharAt(value, index, 602, 568) == ','
                || PropertyEditorWindow.GetCharAt(value, index, 61, 95) == ' '))
            {
                index++;
            }

            while (index < value.Length
                && PropertyEditorWindow.GetCharAt(value, index, 881, 787) != ','
                && PropertyEditorWindow.GetCharAt(value, index, 950, 980) != ' ')
            {
                parts[1] = string.Concat(parts[1], value[index]);
                index++;
            }

            // Skips only the single separator after the second token; any further separators stay
            // at the front of the remainder.
            index++;
            if (index < value.Length)
            {
                parts[2] = value.Substring(index);
            }
            return parts;
        }

        /// <summary>
        /// Places a completed item according to its type and size, then applies the pen color and
        /// links it after the previous item.
        /// </summary>
        void AddItem(DrawingItem item, int mode)
        {
            var maxPoints = VertexBufferManager.MaxVertexCount / 4;
            var layer = this.graph.GetTargetLayer();

            // Empty items return here, so they get no layer or color and are not linked into the
            // chain.
            if (item.Points.Count <= 0)
            {
                return;
            }

            // Polylines over the limit are cut into new PolylineItems named with a prefix plus the
            // running counter, which drains the original item's points. Other item types over the
            // limit get no layer.
            if (item.Points.Count > maxPoints)
            {
                if (item is PolylineItem)
                {
                    while (item.Points.Count > 0)
                    {
                        var number = this.cutCount++;
                        var part = new PolylineItem(SyntaxColorizer.ConcatStrings(StringDecoder.DecryptString2(687115434), number.ToString(), 348, 324), this.setting, true);
                        // Each piece takes up to maxPoints - 1 points but only maxPoints - 2 are
                        // removed while more remain, so neighbouring pieces share one point.
                        // Example with maxPoints 100 and 250 points: the pieces get 99, 99 and 54
                        // points.
                        part.Points.AddRange(item.Points.GetRange(0, SegmentList.SmallerOf(item.Points.Count, maxPoints - 1, 461, 422)));
                        item.Points.RemoveRange(0, (item.Points.Count <= maxPoints - 1) ? item.Points.Count : (maxPoints - 2));
                        part.Layer = layer;
                    }
                }
            }
            else if (item.Points.Count == 1)
            {
                // A single point gets a layer only for these four types; a one-point polyline does
                // not.
                if (item is LineEntity || item is CircleShape || item is ArcShape4 || item is LabelShape)
                {
                    item.Layer = layer;
                }
            }
            else if (item is LineItem && !((item as LineItem).Rotation > 0d))
            {
                var line = new LineEntity(item.Name, this.setting, true);
                line.Color = item.Color;
                line.AddPoint(item.Points.LastVertex());
                line.Layer = layer;
            }
            else
            {
                item.Layer = layer;
            }

            // When the pen color differs from the layer's tint, the item is flagged with
            // IsReady(false) before the color is applied.
            if (ColorPickerControl2.ColorsDiffer(this.color, layer.GetTint(), 861, 824))
            {
                item.IsReady(false);
            }
            item.Color = this.color;
            item.Relink(this.previous);
            this.previous = item;
        }

        /// <summary>
        /// Returns ASCII; it returns only once (b ^ a) equals 23.
        /// </summary>
        internal static Encoding PickEncoding(int a, int b)
        {
            while ((b ^ a) != 23)
            {
            }
            return Encoding.ASCII;
        }

        /// <summary>
        /// Returns one of ten fixed colors chosen by the XOR of the two arguments; the color
        /// command uses it for two of its names.
        /// </summary>
        internal static Color PickColor(int a, int b)
        {
            while (true)
            {
                switch (b ^ a)
                {
                    case 101:
                        return Colors.Transparent;
                    case 102:
                        return Colors.DarkGray;
                    case 103:
                        return Colors.Gainsboro;
                    case 104:
                        return Colors.DarkSalmon;
                    case 105:
                        return Colors.PeachPuff;
                    case 106:
                        return Colors.BlanchedAlmond;
                    case 107:
                        return Colors.Moccasin;
                    case 108:
                        return Colors.DarkGoldenrod;
                    case 109:
                        return Colors.Yellow;
                    case 110:
                        return Colors.Magenta;
                }
            }
        }

        /// <summary>
        /// Sets the caret of the text box to position; it does so only once (b ^ a) equals 51.
        /// </summary>
        internal static void SetCaret(TextBox box, int position, int a, int b)
        {
            while ((b ^ a) != 51)
            {
            }
            box.SelectionStart = position;
        }
    }
}
