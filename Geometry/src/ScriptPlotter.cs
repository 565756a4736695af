/*
 * Reads a plotter-style script of ';'-terminated statements and turns its pen moves and draws into
 * polyline shapes in the current layout group. Interpret drives the parse: ReadStatement yields
 * one statement at a time, the first two characters pick the command, and SplitArguments peels
 * coordinate pairs off the rest while a pen position and an open polyline are carried between
 * statements. A pen-up statement or the end of the script passes the open polyline to
 * SplitPolyline, which breaks long ones into joined pieces, renders them, colours them and chains
 * each to the previous one. After parsing, every group is smoothed and each shape is committed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace Geometry
{
    public class ScriptPlotter
    {
        // Variables

        private ItemCollection2 currentDesign;
        /// <summary>
        /// Passed to every shape created here, including the pieces made by SplitPolyline.
        /// </summary>
        private GeometryManager xtraDesign;
        private LayoutState layout;
        /// <summary>
        /// The last primitive handed to SplitPolyline; each new primitive is linked to it through
        /// GetPrev, so the chain continues across polylines and across runs on the same instance.
        /// </summary>
        private Shape2 currentPrimitive;

        // Script variables

        private string currentScript;

        /// <summary>
        /// Set by the colour command but only applied in SplitPolyline, so a polyline takes the
        /// colour current when it is flushed, not when it was started.
        /// </summary>
        private Color lineColor;
        /// <summary>
        /// Chooses the smoothing length used at the end of Interpret.
        /// </summary>
        private TORVITRO.GraphicsUnit inputGraphicsUnit;

        /// <summary>
        /// Suffix for the names of split pieces; it is never reset, so names stay distinct across
        /// runs on one instance.
        /// </summary>
        private int polylineCounter;


        // Constructor

        public ScriptPlotter(LayoutState layoutState, GeometryManager manager)
        {
            currentDesign = layoutState.GetGroups();
            xtraDesign = manager;
            layout = layoutState;
            lineColor = TerrainRenderer.PickNamedColor(502, 420);
            // The unit comes from a stored setting, with 1 as the fallback value passed to
            // ReadSetting.
            inputGraphicsUnit = (TORVITRO.GraphicsUnit)FontFactory.Api.ReadSetting(StringDecoder.DecryptString(65596939), 1);
            polylineCounter = 0;
        }

        // Methods

        public void RunScript(string path)  // Interpret script
        {
            // BeginRun and EndRun bracket the whole interpretation, and the stopwatch-like object
            // times it so the elapsed value can be logged afterwards.
            AppPaths.BeginRun(false);
            EventRaiser studio2 = new EventRaiser();
            studio2.Start();

            this.Interpret(path);

            studio2.Stop();
            Logger.Write(studio2.Elapsed());
            AppPaths.EndRun(false);
        }

        private void Interpret(string path)
        {
            // A missing file returns at once, so neither parsing nor the smoothing and commit
            // steps run.
            if (!ScriptEditorWindow.FileExists(path, 581, 618))
            {
                return;
            }

            StringReader streamReader = null;

            string str;

            string[] strArray;

            string str1, str2;

            // Pen position in script units; it persists from statement to statement and starts at
            // the origin.
            double penX = 0.0, penY = 0.0;

            // Starts lifted, so the first draw command opens a polyline at the origin unless a
            // move came first.
            bool penUp = true;

            Shape2 polyline = null;
            // Passed to SplitPolyline but never changed from 0 after a polyline is opened.
            int segmentIndex = 0;

            try
            {
                this.currentScript = SplashWindow.ReadFileText(path, 479, 496);
                streamReader = new StringReader(currentScript);

                str = this.ReadStatement(streamReader);

                while (str != null)
                {
                    BoundsMath.Update();

                    // Statements shorter than two characters carry no command code and are
                    // skipped.
                    if (RouteConnector2.GetTextLength(str, 424, 485) >= 2)
                    {
                        // The command code is the first two characters in upper case; the argument
                        // text is the rest with surrounding spaces trimmed.
                        str1 = TORVITRO.Motion.MotionScript.ToUpperCase(PathOutline.SliceText(str, 0, 2, 551, 530), 650, 699);
                        str2 = PririTra.Script.CadScriptInterface.TrimText(VectorGeometry.SkipChars(str, 2, 376, 296), 396, 457);

                        if (str1 != null)
                        {
                            if (MeshBuilder.StringEquals(str1, StringDecoder.DecryptString(65597007), 456, 483))
                            {
                                // Select the line colour
                                if (str2 == null)
                                {
                                    // An absent argument and an unrecognised one both fall back to
                                    // the same colour.
                                    lineColor = TerrainRenderer.PickNamedColor(131, 209);
                                }
                                else if (str2 == StringDecoder.DecodeString2(673209408))
                                {
                                    lineColor = ValueChangedEventArgs.MapColor(523, 616);
                                }
                                else if (str2 == StringDecoder.DecodeString5(1122166675))
                                {
                                    lineColor = PlotSeries.PickColor(423, 433);
                                }
                                else if (str2 == StringDecoder.ResolveString3(1195819837))
                                {
                                    lineColor = ColorConverter.GetColor(247, 158);
                                }
                                else if (str2 == StringDecoder.DecodeString4(877433958))
                                {
                                    lineColor = ConvertHelper.CreateColor(535, 605);
                                }
                                else if (str2 == StringDecoder.DecodeString3(1419167393))
                                {
                                    lineColor = ValueChangedEventArgs.MapColor(644, 745);
                                }
                                else if (str2 == StringDecoder.DecodeString2(673209821))
                                {
                                    lineColor = ConvertHelper.CreateColor(275, 344);
                                }
                                else if (str2 == StringDecoder.DecodeString5(1122166285))
                                {
                                    lineColor = TextRenderer.GetNamedColor(636, 575);
                                }
                                else
                                {
                                    lineColor = TerrainRenderer.PickNamedColor(131, 209);
                                }
                            }
                            else if (MeshBuilder.StringEquals(str1, StringDecoder.ResolveString(1296867216), 184, 147))
                            {
                                // Move without drawing
                                if (polyline != null)
                                {
                                    // The open polyline is flushed before the pen moves, so the
                                    // next draw starts a separate shape.
                                    this.SplitPolyline(polyline, segmentIndex);
                                    polyline = null;
                                }

                                strArray = this.SplitArguments(str2);
                                // With fewer than two values the pen stays where it was but is
                                // still lifted.
                                if (strArray.Length >= 2)
                                {
                                    penX = ValueConverter2.Parse(strArray[0], 0.0);
                                    penY = ValueConverter2.Parse(strArray[1], 0.0);
                                }

                                // penUp true means the pen is lifted. The next qualifying draw
                                // command opens a new polyline at the current pen position.
                                penUp = true;
                            }
                            else if (MeshBuilder.StringEquals(str1, StringDecoder.DecodeString2(673209826), 659, 696)
                                || MeshBuilder.StringEquals(str1, StringDecoder.Decode(1825513787), 850, 889)
                                || MeshBuilder.StringEquals(str1, StringDecoder.ResolveString3(1195819834), 826, 785))
                            {
                                // Draw lines
                                if (penUp && !MeshBuilder.StringEquals(str1, StringDecoder.DecodeString3(1419167509), 100, 79))
                                {
                                    penUp = false;
                                    segmentIndex = 0;
                                    // The new polyline's first point is the current pen position,
                                    // for example the target of the preceding move.
                                    polyline = new PolylineShape(StringDecoder.DecodeString4(877434034), xtraDesign, true);
                                    polyline.AddCoordinate(penX, penY, 0.0);
                                }

                                strArray = this.SplitArguments(str2);
                                if (strArray.Length >= 2)
                                {
                                    // One command code takes absolute coordinates; the other draw
                                    // codes add their values to the pen position.
                                    if (!MeshBuilder.StringEquals(str1, StringDecoder.DecodeString(1266591661), 242, 217))
                                    {
                                        penX += ValueConverter2.Parse(strArray[0], 0.0);
                                        penY += ValueConverter2.Parse(strArray[1], 0.0);
                                    }
                                    else
                                    {
                                        penX = ValueConverter2.Parse(strArray[0], 0.0);
                                        penY = ValueConverter2.Parse(strArray[1], 0.0);
                                    }

                                    // If no polyline was opened (pen still up), the pen moves but
                                    // nothing is drawn.
                                    if (!penUp)
                                    {
                                        // The text after the first pair is kept so further pairs
                                        // in the same statement extend the polyline.
                                        str2 = strArray[2];

                                        do
                                        {
                                            // Each pass adds the point reached by the previous
                                            // pair; the pair read last is added at the bottom of
                                            // the loop when nothing follows it.
                                            polyline.AddCoordinate(penX, penY, 0.0);

                                            if (str2 == null || RouteConnector2.GetTextLength(str2, 174, 227) <= 0)
                                            {
                                                break;
                                            }

                                            strArray = this.SplitArguments(str2);
                                            // An empty first token ends the pair list: str2 is
                                            // replaced and the loop condition decides whether to
                                            // continue.
                                            if (RouteConnector2.GetTextLength(strArray[0], 422, 491) < 1)
                                            {
                                                str2 = StringDecoder.DecodeString4(877434034);
                                            }
                                            else
                                            {
                                                if (!MeshBuilder.StringEquals(str1, StringDecoder.ResolveString3(1195819836), 745, 706))
                                                {
                                                    penX += ValueConverter2.Parse(strArray[0], 0.0);
                                                    penY += ValueConverter2.Parse(strArray[1], 0.0);
                                                }
                                                else
                                                {
                                                    penX = ValueConverter2.Parse(strArray[0], 0.0);
                                                    penY = ValueConverter2.Parse(strArray[1], 0.0);
                                                }

                                                str2 = strArray[2];
                                                if (string.IsNullOrEmpty(str2))
                                                {
                                                    // The final pair of a statement is added here
                                                    // because the loop exits before returning to the
                                                    // top.
                                                    polyline.AddCoordinate(penX, penY, 0.0);
                                                }
                                            }
                                        }
                                        while (str2 != null && RouteConnector2.GetTextLength(str2, 969, 900) > 0);
                                    }
                                }
                            }
                        }
                    }

                    str = this.ReadStatement(streamReader);
                }

                // Flushes a polyline still open when the script ends; if an exception was caught,
                // this is skipped and that polyline is not rendered.
                if (polyline != null)
                {
                    this.SplitPolyline(polyline, segmentIndex);
                    polyline = null;
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading or parsing is logged and ends parsing early, but
                // smoothing and commit below still run.
                Logger.Write(ex.ToString());
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                }
            }

            float lineSmoothingLength;
            if (inputGraphicsUnit == TORVITRO.GraphicsUnit.Millimeter)
            {
                // The same value serves as both smoothing length and resolution for every group.
                lineSmoothingLength = 0.025f;
            }
            else
            {
                lineSmoothingLength = 0.0009842f;
            }

            double resolution = lineSmoothingLength;

            foreach (ElementGroup group in layout.GetGroups())
            {
                layout.Smooth(group.ToList(), lineSmoothingLength, resolution);
            }

            // Commit runs only after every group has been smoothed.
            foreach (ElementGroup group in layout.GetGroups())
            {
                foreach (Shape2 shape in group)
                {
                    shape.Commit();
                }
            }
        }

        // Reads characters up to the next ';', skipping line breaks; returns null at the end of the text
        private string ReadStatement(StringReader sr)
        {
            // Line breaks are dropped wherever they occur, so a statement may span lines; for
            // example "PU10,\n20;" yields "PU10,20". Text after the last ';' is not returned
            // because reaching the end returns null.
            int ch;
            string text;

            text = StringDecoder.DecodeString(1266591437);
            ch = sr.Read();
            if (ch == -1)
            {
                return null;
            }

            if (ch != 10 && ch != 13)
            {
                text = string.Concat(text, (char)ch);
            }

            while (true)
            {
                ch = sr.Read();
                if (ch == -1)
                {
                    return null;
                }

                if (ch == ';')
                {
                    return text;
                }

                if (ch != 10 && ch != 13)
                {
                    text = string.Concat(text, (char)ch);
                }
            }
        }

        // Splits the arguments into the first value, the second value and the remaining text
        private string[] SplitArguments(string str)
        {
            // Null or empty input gives an empty array, which callers reject with their Length >=
            // 2 checks; otherwise the result always has three slots.
            if (str == null || RouteConnector2.GetTextLength(str, 928, 1005) == 0)
            {
                return new string[0];
            }

            // Each slot starts from a decoded value and characters are appended to it.
            string[] strArray = new string[3];
            strArray[0] = StringDecoder.ResolveString3(1195819591);
            strArray[1] = StringDecoder.DecodeString5(1122166639);
            strArray[2] = StringDecoder.DecodeString2(673209530);

            int NumberCount = 0;

            while (NumberCount < str.Length && str[NumberCount] != ',' && str[NumberCount] != ' ')
            {
                strArray[0] += str[NumberCount];
                NumberCount++;
            }

            // Any run of commas and spaces separates the first and second values.
            while (NumberCount < str.Length && (str[NumberCount] == ',' || str[NumberCount] == ' '))
            {
                NumberCount++;
            }

            while (NumberCount < str.Length && str[NumberCount] != ',' && str[NumberCount] != ' ')
            {
                strArray[1] += str[NumberCount];
                NumberCount++;
            }

            // Exactly one separator after the second value is skipped; for "10, 20 30,40" the
            // slots hold "10", "20" and "30,40".
            NumberCount++;
            if (NumberCount < str.Length)
            {
                strArray[2] = str.Substring(NumberCount);
            }

            return strArray;
        }

        private void SplitPolyline(Shape2 primitive, int segment)
        {
            // Worked example: with a limit of 100 and 250 points, the pieces take 99, 99 and 54
            // points, removing 98, 98 and then all remaining points.
            int pointLimit = GeometryManager.MaxIndex / 4;
            ElementGroup group = layout.GetCurrentGroup();

            // An empty primitive returns before colouring and linking, so it does not become
            // currentPrimitive.
            if (primitive.Points2().Count <= 0)
            {
                return;
            }

            if (primitive.Points2().Count > pointLimit)
            {
                // Only polylines are split; other primitives over the limit are not rendered here,
                // though they are still coloured and linked below.
                if (primitive is PolylineShape)
                {
                    // The loop consumes the source from the front until it is empty. Each piece
                    // takes at most pointLimit - 1 points; the last point of a piece stays as the first
                    // point of the next, so the pieces join.
                    while (primitive.Points2().Count > 0)
                    {
                        string name = StringDecoder.DecodeString(1266591660);
                        int index = this.polylineCounter;
                        this.polylineCounter = index + 1;
                        // Each piece gets a unique name from the shared counter.
                        PolylineShape piece = new PolylineShape(CuboidModel.Concat(name, index.ToString(), 808, 835), xtraDesign, true);

                        piece.Points2().AddRange(primitive.Points2().GetRange(0, RecordListParser.Smallest(primitive.Points2().Count, pointLimit - 1, 693, 723)));

                        primitive.Points2().RemoveRange(0, (primitive.Points2().Count <= pointLimit - 1) ? primitive.Points2().Count : (pointLimit - 2));

                        piece.Renderer(group);
                    }
                }
            }
            else if (primitive.Points2().Count == 1)
            {
                // A single point is rendered only for these primitive kinds; for any other kind it
                // is skipped.
                if (primitive is Connector2 || primitive is RoundHandle || primitive is ArcShape2 || primitive is TextShape)
                {
                    primitive.Renderer(group);
                }
            }
            else if (!(primitive is AngledLine))
            {
                primitive.Renderer(group);
            }
            else if ((primitive as AngledLine).Rotation() > 0.0)
            {
                primitive.Renderer(group);
            }
            else
            {
                Connector2 connector = new Connector2(primitive.Name(), xtraDesign, true);
                connector.Color(primitive.Color());
                connector.AddPoint(primitive.Points2().FirstPoint());

                connector.Renderer(group);
            }

            // When the line colour matches the group's colour, the primitive is marked not ready
            // before its colour is set.
            if (Validator.ColorsEqual(lineColor, group.GetColor(), 776, 791))
            {
                primitive.IsReady(false);
            }

            // Linking happens after rendering, so the primitive joins the chain even when it was
            // emptied by splitting.
            primitive.Color(lineColor);
            primitive.GetPrev(currentPrimitive);
            currentPrimitive = primitive;
        }

        internal static string GetColorName(ref System.Drawing.Color color, int key1, int key2)
        {
            return color.Name;
        }

        internal static System.Drawing.RectangleF ToRectangleF(System.Drawing.Rectangle rectangle, int key1, int key2)
        {
            // Relies on System.Drawing's implicit conversion from Rectangle to RectangleF.
            return rectangle;
        }

        internal static double CosOrSqrt(double value, int key1, int key2)
        {
            // The two keys pick the function: for example 100 and 8 XOR to 108 and give the
            // cosine; any other pair gives the square root.
            if ((key2 ^ key1) == 108)
            {
                return Math.Cos(value);
            }

            return Math.Sqrt(value);
        }

        internal static void DrawLabel(DrawingContext context, FormattedText text, System.Windows.Point origin, int key1, int key2)
        {
            // Draws the formatted text with its origin at the given point.
            context.DrawText(text, origin);
        }
    }
}
