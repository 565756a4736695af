namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using PdfSharp.Drawing;

    /// <summary>
    /// Code that can save a set of shapes and pathItems to a DXF file.
    /// </summary>
    public partial class ModelExporter
    {
        private Document2 document;
        private StringBuilder current;
        private StringBuilder headerSection;
        private StringBuilder tablesSection;
        private StringBuilder blocksSection;
        private StringBuilder entitiesSection;
        private string codePrefix;
        private string lineEnd;
        private int handle;

        /// <summary>
        /// Gets the next handle as a string.
        /// </summary>
        /// <returns>The next handle as a string.</returns>
        private string NextHandle()
        {
            this.handle++;
            return this.handle.ToString(StringDecoder.DecryptString4(1188681643));
        }

        /// <summary>
        /// Initializes a new instance of the ModelExporter class.
        /// </summary>
        /// <param name="document">The set of shapes and pathItems to save.</param>
        public ModelExporter(Document2 document)
        {
            this.document = document;
            this.headerSection = new StringBuilder();
            this.headerSection.Capacity = 10000;
            this.tablesSection = new StringBuilder();
            this.tablesSection.Capacity = 10000;
            this.blocksSection = new StringBuilder();
            this.blocksSection.Capacity = 10000;
            this.entitiesSection = new StringBuilder();
            this.entitiesSection.Capacity = 10000;
            this.codePrefix = StringDecoder.DecodeString(1390533458);
            this.lineEnd = StringDecoder.DecodeString4(978986911);
        }

        /// <summary>
        /// Saves the drawing to a DXF file.
        /// </summary>
        /// <param name="path">The destination DXF file.</param>
        public void Export(string path)
        {
            // The early returns in the catch blocks exit before EndWait, and so does any exception
            // thrown further down.
            AppPaths.BeginWait(false);
            // Only the header and tables builders are cleared. The blocks and entities builders
            // keep whatever an earlier Export call wrote on this instance.
            this.headerSection.Clear();
            this.tablesSection.Clear();
            // Handles restart at 256 on every export, so repeated exports of the same drawing
            // number their entities the same way.
            this.handle = 256;

            try
            {
                // An existing file is deleted first so that a locked or read-only target is caught
                // here, before any output is built. Each failure shows a message and returns.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show(DocumentManager.Catalog.GetString(StringDecoder.DecryptString2(920046645)), DocumentManager.Catalog.GetString(StringDecoder.DecryptString4(1188681622)), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            catch (IOException)
            {
                MessageBox.Show(DocumentManager.Catalog.GetString(StringDecoder.DecryptString4(1188681642)), DocumentManager.Catalog.GetString(StringDecoder.DecryptString2(920047067)), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Blocks and entities are built before the header and tables, so handles taken from
            // the shared counter run in that build order.
            this.WriteBlocksStart();
            this.WriteEntities();
            this.WriteHeader();
            this.WriteTables();
            // Sections are built out of order and only joined here, so header, tables, blocks and
            // entities still appear in file order. The blocks and entities sections get their end
            // markers here because their builders only write the start.
            File.WriteAllText(path, this.headerSection.ToString() + this.tablesSection.ToString() + this.blocksSection.ToString() + this.EndSection() + this.entitiesSection.ToString() + this.EndSection() + this.EndOfFile(), AppPaths.FileEncoding());
            AppPaths.EndWait(false);
        }

        /// <summary>
        /// Writes the data for the header section.
        /// </summary>
        private void WriteHeader()
        {
            this.current = this.headerSection;
            this.WriteCode(0);
            this.WriteValue(StringDecoder.DecodeString(1390533453));
            this.WriteCode(2);
            this.WriteValue(StringDecoder.DecodeText(1401823096));
            this.WriteCode(9);
            this.WriteValue(StringDecoder.DecryptString4(1188681645));
            this.WriteCode(1);
            this.WriteValue(StringDecoder.DecodeString3(1596659481));
            this.WriteCode(9);
            this.WriteValue(StringDecoder.DecryptString3(871139974));
            this.WriteCode(10);
            // GetBounds is called again for every coordinate. The minimum corner takes Left and
            // Top from these bounds.
            Rect minX = this.document.GetModel().GetLayers().GetBounds();
            this.WriteDouble(minX.Left);
            this.WriteCode(20);
            Rect minY = this.document.GetModel().GetLayers().GetBounds();
            this.WriteDouble(minY.Top);
            this.WriteCode(30);
            this.WriteDouble(0d);
            this.WriteCode(9);
            this.WriteValue(StringDecoder.DecryptString2(920046644));
            this.WriteCode(10);
            Rect maxX = this.document.GetModel().GetLayers().GetBounds();
            // The maximum X is written as the width of the bounds, not as their right edge. It
            // equals the right edge only when Left is zero.
            this.WriteDouble(maxX.Width);
            this.WriteCode(20);
            Rect maxY = this.document.GetModel().GetLayers().GetBounds();
            this.WriteDouble(maxY.Bottom);
            this.WriteCode(30);
            this.WriteDouble(0d);
            this.WriteCode(9);
            this.WriteValue(StringDecoder.DecodeString(1390533452));
            this.WriteCode(70);
            // The header value depends on IsMetric, so a metric drawing and an imperial drawing
            // write different unit values.
            this.WriteValue(this.document.IsMetric() ? StringDecoder.ResolveCachedString(1265196703) : StringDecoder.DecryptString2(920046647));
            this.WriteCode(9);
            this.WriteValue(StringDecoder.DecodeText(1401823097));
            this.WriteCode(70);
            this.WriteValue(this.document.IsMetric() ? StringDecoder.DecryptString4(1188681644) : StringDecoder.DecodeString(1390533455));
            this.WriteCode(0);
            this.WriteValue(StringDecoder.DecodeString3(1596659482));
        }

        /// <summary>
        /// Writes the data for the line type and layer tables.
        /// </summary>
        private void WriteTables()
        {
            this.current = this.tablesSection;
            // Line types are gathered from the layer frames with duplicates and empty dash
            // patterns left out. Contains uses Section equality, so two layers can share one table
            // entry.
            List<Section> lineTypes = new List<Section>();
            foreach (Layer3 layer in this.document.GetModel().GetLayers())
            {
                if (layer.Frame != null)
                {
                    if (layer.Frame.Values().Length > 0)
                    {
                        if (!lineTypes.Contains(layer.Frame))
                        {
                            lineTypes.Add(layer.Frame);
                        }
                    }
                }
            }

            this.WriteCode(0);
            this.WriteValue(StringDecoder.DecodeString3(1596659483));
            // The line type table is left out when no layer has a frame with dash values. The
            // layer table still writes code 6 for any frame that is not null, including one with
            // no values.
            if (lineTypes.Count > 0)
            {
                this.WriteCode(0);
                this.WriteValue(StringDecoder.DecodeString3(1596659484));
                this.WriteCode(2);
                this.WriteValue(StringDecoder.DecodeString2(417595474));
                this.WriteCode(70);
                // The count in group 70 is the number of distinct line types that follow.
                this.WriteValue(lineTypes.Count.ToString());
                foreach (Section lineType in lineTypes)
                {
                    this.WriteCode(0);
                    this.WriteValue(StringDecoder.DecodeString4(978986650));
                    this.WriteCode(2);
                    this.WriteValue(lineType.Name());
                    this.WriteCode(70);
                    this.WriteValue(StringDecoder.ResolveCachedString(1265196903));
                    this.WriteCode(3);
                    this.WriteValue(lineType.Name());
                    this.WriteCode(72);
                    this.WriteValue(StringDecoder.DecryptString4(1188681647));
                    this.WriteCode(73);
                    int length = lineType.Values().Length;
                    this.WriteValue(length.ToString());
                    this.WriteCode(40);
                    // The total pattern length is the sum of the raw values, before any sign is
                    // applied. For values 5 and 2 it is 7.
                    this.WriteDouble(this.Sum(lineType.Values()));

                    int index = 0;
                    // Signs alternate between dash and gap, and Enabled decides which sign comes
                    // first. For values 5 and 2 it writes 5 and -2 when Enabled is false, and -5
                    // and 2 when it is true.
                    int sign = lineType.Enabled() ? -1 : 1;
                    while (index < lineType.Values().Length)
                    {
                        this.WriteCode(49);
                        this.WriteDouble(lineType.Values()[index] * sign);
                        sign *= -1;
                        index++;
                    }
                }

                this.WriteCode(0);
                this.WriteValue(StringDecoder.DecryptString(428063135));
            }

            // The layer table is written only when the model has layers. Its count is the total
            // number of layers.
            if (this.document.GetModel().GetLayers().Count > 0)
            {
                this.WriteCode(0);
                this.WriteValue(StringDecoder.DecodeString4(978986649));
                this.WriteCode(2);
                this.WriteValue(StringDecoder.ResolveCachedString(1265196700));
                this.WriteCode(70);
                this.WriteValue(this.document.GetModel().GetLayers().Count.ToString());
                foreach (Layer3 layer in this.document.GetModel().GetLayers())
                {
                    this.WriteCode(0);
                    this.WriteValue(StringDecoder.DecodeText(1401823098));
                    this.WriteCode(2);
                    this.WriteValue(layer.Name);
                    this.WriteCode(70);
                    this.WriteValue(layer.IsLocked ? StringDecoder.DecodeString2(417595477) : StringDecoder.DecryptString(428063132));
                    // A layer's fill colour goes through the same fixed mapping as entity colours,
                    // so colours outside the list fall back to the default value.
                    this.WriteColor(layer.FillColor);
                    if (layer.Frame != null)
                    {
                        this.WriteCode(6);
                        this.WriteValue(layer.Frame.Name());
                    }
                }

                this.WriteCode(0);
                this.WriteValue(StringDecoder.DecryptString(428063135));
            }

            this.WriteCode(0);
            this.WriteValue(StringDecoder.DecryptString3(871139973));
        }

        /// <summary>
        /// Writes the data for the entities section.
        /// </summary>
        private void WriteEntities()
        {
            // Only the section start is written here. The end marker is added when Export joins
            // the sections.
            this.UseEntitiesSection();
            this.WriteCode(0);
            this.WriteValue(StringDecoder.DecryptString(428063133));
            this.WriteCode(2);
            this.WriteValue(StringDecoder.DecryptString3(871139972));
            foreach (Layer3 layer in this.document.GetModel().GetLayers())
            {
                foreach (PathNode item in layer)
                {
                    this.WriteItem(item);
                }
            }
        }

        /// <summary>
        /// Configures the StringBuilder that is used for the current section.
        /// </summary>
        private void UseEntitiesSection()
        {
            this.current = this.entitiesSection;
        }

        /// <summary>
        /// Gets the end of file marker.
        /// </summary>
        private string EndOfFile()
        {
            return this.codePrefix + StringDecoder.DecryptString2(920046647) + this.lineEnd + StringDecoder.ResolveCachedString(1265196701) + this.lineEnd;
        }

        /// <summary>
        /// Appends the start of the blocks section.
        /// </summary>
        private void WriteBlocksStart()
        {
            this.UseBlocksSection();
            this.WriteCode(0);
            this.WriteValue(StringDecoder.ResolveCachedString(1265196690));
            this.WriteCode(2);
            this.WriteValue(StringDecoder.DecryptString4(1188681646));
        }

        /// <summary>
        /// Configures the StringBuilder that is used for the current section.
        /// </summary>
        private void UseBlocksSection()
        {
            this.current = this.blocksSection;
        }

        /// <summary>
        /// Gets the ENDSEC section of DXF.
        /// </summary>
        /// <returns>The ENDSEC section of DXF.</returns>
        private string EndSection()
        {
            return this.codePrefix + StringDecoder.DecodeString3(1596659272) + this.lineEnd + StringDecoder.DecryptString2(920046646) + this.lineEnd;
        }

        /// <summary>
        /// Writes an integer value for the DXF part group code.
        /// </summary>
        /// <param name="code">The integer value to write.</param>
        private void WriteCode(int code)
        {
            // Every group is written as two lines: the code on one line, then its value on the
            // next. The prefix and line ending are the same for every code.
            this.current.Append(this.codePrefix + code.ToString() + this.lineEnd);
        }

        /// <summary>
        /// Writes a string value for the DXF part group code.
        /// </summary>
        /// <param name="value">The string value to write.</param>
        private void WriteValue(string value)
        {
            this.current.Append(value + this.lineEnd);
        }

        /// <summary>
        /// Writes a double value for the DXF part group code.
        /// </summary>
        /// <param name="value">The double value to write.</param>
        private void WriteDouble(double value)
        {
            // Every double goes through one format string. This keeps numeric output the same in
            // all sections.
            this.current.Append(value.ToString(StringDecoder.DecodeText(1401823099)) + this.lineEnd);
        }

        /// <summary>
        /// Writes the default coordinate value.
        /// </summary>
        private void WriteDefaultValue()
        {
            this.WriteValue(StringDecoder.DecryptString2(920046641));
        }

        /// <summary>
        /// Writes the next entity handle.
        /// </summary>
        private void WriteHandle()
        {
            this.WriteCode(5);
            this.WriteValue(this.NextHandle());
        }

        /// <summary>
        /// Appends a layer tag with a layer name.
        /// </summary>
        /// <param name="layer">The layer to use for the next tag.</param>
        private void WriteLayer(Layer3 layer)
        {
            this.WriteCode(8);
            this.WriteValue(layer.Name);
        }

        /// <summary>
        /// Writes group code 39 with the layer's opacity.
        /// </summary>
        /// <param name="layer">The layer to use for the next tag.</param>
        private void WriteThickness(Layer3 layer)
        {
            this.WriteCode(39);
            // Group 39 takes the layer's opacity, not a geometric thickness.
            this.WriteDouble(layer.Opacity);
        }

        /// <summary>
        /// Appends a double for the X value of a point.
        /// </summary>
        /// <param name="value">The X value.</param>
        private void WriteX(double value)
        {
            this.WriteCode(10);
            this.WriteDouble(value);
        }

        /// <summary>
        /// Outputs a double for the Y value of a point.
        /// </summary>
        /// <param name="value">The Y value of a point.</param>
        private void WriteY(double value)
        {
            this.WriteCode(20);
            this.WriteDouble(value);
        }

        /// <summary>
        /// Outputs a double for the Z value of a point.
        /// </summary>
        /// <param name="value">The Z value of a point.</param>
        private void WriteZ(double value)
        {
            this.WriteCode(30);
            this.WriteDouble(value);
        }

        /// <summary>
        /// Outputs a double for the X value of the second point.
        /// </summary>
        /// <param name="value">The X value of the second point.</param>
        private void WriteX2(double value)
        {
            this.WriteCode(11);
            this.WriteDouble(value);
        }

        /// <summary>
        /// Outputs a double for the Y value of the second point.
        /// </summary>
        /// <param name="value">The Y value of the second point.</param>
        private void WriteY2(double value)
        {
            this.WriteCode(21);
            this.WriteDouble(value);
        }

        /// <summary>
        /// Outputs a double for the Z value of the second point.
        /// </summary>
        /// <param name="value">The Z value of the second point.</param>
        private void WriteZ2(double value)
        {
            this.WriteCode(31);
            this.WriteDouble(value);
        }

        /// <summary>
        /// Outputs the type name of an entity.
        /// </summary>
        /// <param name="name">The type name of the entity.</param>
        private void WriteEntityType(string name)
        {
            this.WriteCode(0);
            this.WriteValue(name);
        }

        /// <summary>
        /// Writes a polyline vertex.
        /// </summary>
        /// <param name="point">The position of the vertex.</param>
        /// <param name="layer">The layer to use for the vertex.</param>
        private void WriteVertex(Point3D point, Layer3 layer)
        {
            this.WriteEntityType(StringDecoder.DecodeString2(417595476));
            this.WriteHandle();
            this.WriteLayer(layer);
            this.WriteX(point.X);
            this.WriteY(point.Y);
            this.WriteZ(point.Z);
        }

        /// <summary>
        /// Appends the DXF color code for a color.
        /// </summary>
        /// <param name="color">The color to resolve to a DXF color code.</param>
        private void WriteColor(System.Windows.Media.Color color)
        {
            this.WriteCode(62);
            // The match is exact on the predefined WPF colours, alpha included. A colour that
            // differs even slightly falls through to the default at the end.
            if (color == Colors.Red)
            {
                this.WriteValue(StringDecoder.DecodeString3(1596659485));
                return;
            }

            if (color == Colors.Yellow)
            {
                this.WriteValue(StringDecoder.DecodeString(1390533132));
                return;
            }

            if (color == Colors.Green)
            {
                this.WriteValue(StringDecoder.DecodeString3(1596659424));
                return;
            }

            if (color == Colors.Cyan)
            {
                this.WriteValue(StringDecoder.DecodeString(1390533454));
                return;
            }

            if (color == Colors.Blue)
            {
                this.WriteValue(StringDecoder.DecodeString3(1596659486));
                return;
            }

            if (color == Colors.Magenta)
            {
                this.WriteValue(StringDecoder.DecodeString(1390533449));
                return;
            }

            if (color == Colors.Black)
            {
                this.WriteValue(StringDecoder.DecodeString3(1596659487));
                return;
            }

            if (color == Colors.Gray)
            {
                this.WriteValue(StringDecoder.DecodeString(1390533448));
                return;
            }

            if (color == Colors.LightGray)
            {
                this.WriteValue(StringDecoder.DecodeString3(1596659472));
                return;
            }

            this.WriteValue(StringDecoder.DecryptString4(1188681633));
        }

        /// <summary>
        /// Writes the vertices of every segment of an item.
        /// </summary>
        /// <param name="item">The item whose segments are written.</param>
        private void WriteSegments(PathNode item)
        {
            foreach (Polyline3D segment in item.GetSegments())
            {
                this.WriteCode(70);
                // A segment whose first and last points are equal is flagged as closed. The
                // comparison is exact on the Point3D values, and a segment with no points fails on
                // index 0.
                if (segment[0] == segment[segment.Count - 1])
                {
                    this.WriteValue(StringDecoder.DecodeString2(417595628));
                }
                else
                {
                    this.WriteValue(StringDecoder.DecryptString(428063132));
                }

                foreach (Point3D point in segment)
                {
                    this.WriteVertex(point, item.GetHostCanvas());
                }
            }
        }

        /// <summary>
        /// Writes the flag and vertices of a polyline.
        /// </summary>
        /// <param name="points">The array of points in the polyline.</param>
        /// <param name="layer">The layer to use for the polyline.</param>
        private void WriteVertices(Polyline3D points, Layer3 layer)
        {
            this.WriteCode(70);
            // This uses the same closed test as WriteSegments, but the flag values come from a
            // different set of strings.
            if (points[0] == points[points.Count - 1])
            {
                this.WriteValue(StringDecoder.DecryptString2(920046640));
            }
            else
            {
                this.WriteValue(StringDecoder.DecodeString3(1596659272));
            }

            foreach (Point3D point in points)
            {
                this.WriteVertex(point, layer);
            }
        }

        /// <summary>
        /// Writes the line type of the item's layer.
        /// </summary>
        /// <param name="item">The path item whose line type is written.</param>
        private void WriteLineType(PathNode item)
        {
            if (item.GetHostCanvas().Frame != null)
            {
                this.WriteCode(6);
                this.WriteValue(item.GetHostCanvas().Frame.Name());
            }
        }

        /// <summary>
        /// Writes a single path item to the DXF output.
        /// </summary>
        /// <param name="item">The path item to write.</param>
        private void WriteItem(PathNode item)
        {
            // Every case except Mesh switches the output to the entities section first. This is
            // needed because the Dimension case leaves the blocks section selected while it writes
            // its block. Mesh relies on the entities section still being selected. ShapeKind
            // values without a case write nothing.
            switch (item.GetAnchor())
            {
                case ShapeKind.Point:
                    this.UseEntitiesSection();
                    this.WritePoint(item);
                    break;

                case ShapeKind.Line:
                    this.UseEntitiesSection();
                    this.WriteLineItem(item);
                    break;

                case ShapeKind.Circle:
                    this.UseEntitiesSection();
                    this.WriteCircle(item);
                    break;

                case ShapeKind.Arc:
                    this.UseEntitiesSection();
                    this.WriteArc(item);
                    break;

                case ShapeKind.Rectangle:
                case ShapeKind.Polyline:
                case ShapeKind.Polygon:
                    this.UseEntitiesSection();
                    this.WritePolyline(item, null);
                    break;

                case ShapeKind.Path:
                    this.UseEntitiesSection();
                    // Each segment of a path becomes its own polyline entity, with its own handle
                    // and end marker.
                    foreach (Polyline3D segment in item.GetSegments())
                    {
                        this.WritePolyline(item, segment);
                    }

                    break;

                case ShapeKind.Text:
                    this.UseEntitiesSection();
                    this.WriteText(item);
                    break;

                case ShapeKind.Mesh:
                    {
                        // The as-cast gives null for an item that is not a MeshGroup, and that
                        // null would fail on GetAngle.
                        MeshGroup group = item as MeshGroup;
                        List<Polygon2> polygons = group.GetAngle();
                        foreach (Polygon2 polygon in polygons)
                        {
                            Polyline3D points = polygon.ToPoints();
                            // A polygon with more than two points becomes a closed-test polyline.
                            // Anything smaller is written as a line from point 0 to point 1, so a
                            // one-point polygon throws.
                            if (points.Count > 2)
                            {
                                this.WritePolyline(item, points);
                            }
                            else
                            {
                                this.WriteLine(item, points[0], points[1]);
                            }
                        }

                        break;
                    }

                case ShapeKind.Dimension:
                    {
                        MeasureAnnotation annotation = item as MeasureAnnotation;
                        // One handle is taken for the block and is also used in the block name.
                        // The insert entity below refers to the same handle, which pairs the
                        // insert with its block.
                        string blockHandle = this.NextHandle();
                        this.UseBlocksSection();
                        this.WriteEntityType(StringDecoder.DecryptString2(920046643));
                        this.WriteCode(5);
                        this.WriteValue(blockHandle);
                        this.WriteLayer(item.GetHostCanvas());
                        this.WriteCode(2);
                        this.WriteValue(item.GetName() + StringDecoder.DecodeString2(417595479) + blockHandle);
                        this.WriteCode(70);
                        this.WriteValue(StringDecoder.ResolveCachedString(1265196903));
                        this.WriteCode(10);
                        this.WriteDefaultValue();
                        this.WriteCode(20);
                        this.WriteDefaultValue();
                        this.WriteCode(30);
                        this.WriteDefaultValue();
                        // The two extension lines are written only when the linked shape exists
                        // and is not a circle.
                        if (annotation.IsInitialized() != null && annotation.IsInitialized().GetAnchor() != ShapeKind.Circle)
                        {
                            this.WriteLine(item, annotation.Point4(), annotation.GetPointSet());
                            this.WriteLine(item, annotation.GetViewBounds(), annotation.GetAnchor());
                        }

                        this.WriteLine(item, annotation.GetName(), annotation.GetTag());
                        this.WriteLine(item, Point3DExtensions.Midpoint(annotation.GetName(), annotation.GetTag()), annotation.GetLayoutBounds());
                        // Each arrowhead is written as a closed triangle: its first point is
                        // repeated at the end, so the closed test on the polyline is met.
                        this.WritePolyline(item, new Polyline3D(new Point3D[]
                        {
                            this.ToPoint3D(annotation.GetAngle()[0][0]),
                            this.ToPoint3D(annotation.GetAngle()[0][1]),
                            this.ToPoint3D(annotation.GetAngle()[0][2]),
                            this.ToPoint3D(annotation.GetAngle()[0][0])
                        }));
                        this.WritePolyline(item, new Polyline3D(new Point3D[]
                        {
                            this.ToPoint3D(annotation.GetAngle()[1][0]),
                            this.ToPoint3D(annotation.GetAngle()[1][1]),
                            this.ToPoint3D(annotation.GetAngle()[1][2]),
                            this.ToPoint3D(annotation.GetAngle()[1][0])
                        }));
                        // The angle argument is negated before it is passed on.
                        this.WriteTextLines(item, annotation.GetOpacity(), annotation.GetParent(), annotation.GetPendingParent(), annotation.GetParentZOrder(), annotation.GetPendingZOrder(), annotation.GetMaxPoint(), -annotation.IsHitTestable());
                        this.WriteCode(0);
                        this.WriteValue(StringDecoder.DecryptString3(871139995));

                        // The insert goes back into the entities section and uses the same block
                        // name suffix plus handle, so it points at the block written above.
                        this.UseEntitiesSection();
                        this.WriteEntityType(StringDecoder.DecodeString4(978986648));
                        this.WriteHandle();
                        this.WriteLayer(item.GetHostCanvas());
                        this.WriteColor(item.GetFillColor());
                        this.WriteCode(2);
                        this.WriteValue(item.GetName() + StringDecoder.DecodeString3(1596659473) + blockHandle);
                        this.WriteCode(10);
                        this.WriteDefaultValue();
                        this.WriteCode(20);
                        this.WriteDefaultValue();
                        this.WriteCode(30);
                        this.WriteDefaultValue();
                        break;
                    }
            }
        }

        private double Sum(double[] values)
        {
            double total = 0;
            for (int index = 0; index < values.Length; index++)
            {
                total += values[index];
            }

            return total;
        }

        /// <summary>
        /// Writes a point entity.
        /// </summary>
        /// <param name="item">The point to write.</param>
        private void WritePoint(PathNode item)
        {
            this.WriteEntityType(StringDecoder.DecodeString(1390533451));
            this.WriteHandle();
            this.WriteLayer(item.GetHostCanvas());
            this.WriteColor(item.GetFillColor());
            this.WriteLineType(item);
            Point3D pointX = item.GetPointSet()[0];
            this.WriteX(pointX.X);
            Point3D pointY = item.GetPointSet()[0];
            this.WriteY(pointY.Y);
            Point3D pointZ = item.GetPointSet()[0];
            this.WriteZ(pointZ.Z);
        }

        /// <summary>
        /// Writes a line entity from the first two points of an item.
        /// </summary>
        /// <param name="item">The line to write.</param>
        private void WriteLineItem(PathNode item)
        {
            this.WriteEntityType(StringDecoder.DecodeString4(978986655));
            this.WriteHandle();
            this.WriteLayer(item.GetHostCanvas());
            this.WriteThickness(item.GetHostCanvas());
            this.WriteColor(item.GetFillColor());
            this.WriteLineType(item);
            Point3D startX = item.GetPointSet()[0];
            this.WriteX(startX.X);
            Point3D startY = item.GetPointSet()[0];
            this.WriteY(startY.Y);
            Point3D startZ = item.GetPointSet()[0];
            this.WriteZ(startZ.Z);
            Point3D endX = item.GetPointSet()[1];
            this.WriteX2(endX.X);
            Point3D endY = item.GetPointSet()[1];
            this.WriteY2(endY.Y);
            Point3D endZ = item.GetPointSet()[1];
            this.WriteZ2(endZ.Z);
        }

        /// <summary>
        /// Writes a line entity between two points.
        /// </summary>
        /// <param name="item">The item that supplies layer and color.</param>
        /// <param name="start">The start of the line.</param>
        /// <param name="end">The end of the line.</param>
        private void WriteLine(PathNode item, Point3D start, Point3D end)
        {
            this.WriteEntityType(StringDecoder.DecryptString2(920046642));
            this.WriteHandle();
            this.WriteLayer(item.GetHostCanvas());
            this.WriteThickness(item.GetHostCanvas());
            this.WriteColor(item.GetFillColor());
            this.WriteLineType(item);
            this.WriteX(start.X);
            this.WriteY(start.Y);
            this.WriteZ(start.Z);
            this.WriteX2(end.X);
            this.WriteY2(end.Y);
            this.WriteZ2(end.Z);
        }

        /// <summary>
        /// Writes a circle entity.
        /// </summary>
        /// <param name="item">The circle to write.</param>
        private void WriteCircle(PathNode item)
        {
            this.WriteEntityType(StringDecoder.DecodeString2(417595478));
            this.WriteHandle();
            this.WriteLayer(item.GetHostCanvas());
            this.WriteThickness(item.GetHostCanvas());
            this.WriteColor(item.GetFillColor());
            this.WriteLineType(item);
            Point3D centerX = item.GetPointSet()[0];
            this.WriteX(centerX.X);
            Point3D centerY = item.GetPointSet()[0];
            this.WriteY(centerY.Y);
            Point3D centerZ = item.GetPointSet()[0];
            this.WriteZ(centerZ.Z);
            this.WriteCode(40);
            this.WriteDouble(((BallNode)item).GetRadius());
        }

        /// <summary>
        /// Writes an arc entity.
        /// </summary>
        /// <param name="item">The arc to write.</param>
        private void WriteArc(PathNode item)
        {
            ArcShape arc = item as ArcShape;
            Point3D start;
            // When the arc is mirrored, its stored end points are swapped. The arc then still runs
            // from its start angle to its end angle in the written direction.
            if (!arc.Mirrored())
            {
                start = arc.GetPointSet()[0];
            }
            else
            {
                start = arc.GetPointSet()[2];
            }

            Point3D end;
            if (!arc.Mirrored())
            {
                end = arc.GetPointSet()[2];
            }
            else
            {
                end = arc.GetPointSet()[0];
            }

            this.WriteEntityType(StringDecoder.DecodeString4(978986654));
            this.WriteHandle();
            this.WriteLayer(item.GetHostCanvas());
            this.WriteThickness(item.GetHostCanvas());
            this.WriteColor(item.GetFillColor());
            this.WriteLineType(item);
            Point3D centerX = item.GetPointSet()[1];
            this.WriteX(centerX.X);
            Point3D centerY = item.GetPointSet()[1];
            this.WriteY(centerY.Y);
            Point3D centerZ = item.GetPointSet()[1];
            this.WriteZ(centerZ.Z);
            this.WriteCode(40);
            // The value in group 40 comes from Rotation.
            this.WriteDouble(arc.Rotation());
            this.WriteCode(50);
            // Start and end angles are negated bearings from the centre to the arc's end points.
            this.WriteDouble(-Point3DExtensions.Bearing(arc.Center(), start));
            this.WriteCode(51);
            this.WriteDouble(-Point3DExtensions.Bearing(arc.Center(), end));
        }

        /// <summary>
        /// Writes out a polyline entity on the item's layer.
        /// </summary>
        /// <param name="item">The item that supplies layer, color and segments.</param>
        /// <param name="points">The points to write, or null to write the item's segments.</param>
        private void WritePolyline(PathNode item, Polyline3D points = null)
        {
            this.WriteEntityType(StringDecoder.DecodeString3(1596659474));
            this.WriteHandle();
            this.WriteLayer(item.GetHostCanvas());
            this.WriteThickness(item.GetHostCanvas());
            this.WriteColor(item.GetFillColor());
            this.WriteLineType(item);
            this.WriteCode(66);
            this.WriteValue(StringDecoder.DecodeString2(417595628));
            if (points == null)
            {
                this.WriteSegments(item);
            }
            else
            {
                this.WriteVertices(points, item.GetHostCanvas());
            }

            this.WriteCode(0);
            this.WriteValue(StringDecoder.DecryptString(428063122));
        }

        /// <summary>
        /// Writes a <see cref="TextElement"/> item.
        /// </summary>
        /// <param name="item">The path item to write.</param>
        private void WriteText(PathNode item)
        {
            TextElement text = item as TextElement;
            // The text is split into separate lines, and each line becomes its own text entity
            // with its own handle.
            string[] lines = text.IsInitialized().Split(new string[] { StringDecoder.ResolveCachedString(1265196946) }, StringSplitOptions.None);
            double y = item.GetPointSet()[0].Y;

            string[] remaining = lines;
            for (int index = 0; index < remaining.Length; index++)
            {
                string line = remaining[index];
                this.WriteEntityType(StringDecoder.DecryptString3(871139994));
                this.WriteHandle();
                this.WriteLayer(item.GetHostCanvas());
                this.WriteColor(item.GetFillColor());
                this.WriteX(item.GetPointSet()[0].X);
                this.WriteY(y);
                this.WriteZ(item.GetPointSet()[0].Z);
                this.WriteCode(1);
                this.WriteValue(line);
                this.WriteCode(7);
                this.WriteValue(text.IsRedrawPending());
                this.WriteCode(40);
                this.WriteDouble(text.GetName());
                // Group 50 is written only for a rotation that is not zero, so text that is not
                // rotated leaves out the angle.
                if (((PathNode)text).GetAngle() != 0d)
                {
                    this.WriteCode(50);
                    this.WriteDouble(((PathNode)text).GetAngle());
                }

                this.WriteCode(71);
                this.WriteValue(StringDecoder.DecryptString3(871139993));
                this.WriteX2(item.GetPointSet()[0].X);
                this.WriteY2(y);
                this.WriteZ2(item.GetPointSet()[0].Z);
                this.WriteCode(72);
                HorizontalAlignment horizontal = text.GetViewBounds();
                // An alignment outside the listed values writes code 72 or code 73 with no value
                // after it. The group pair is then incomplete.
                if (horizontal == HorizontalAlignment.Left)
                {
                    this.WriteValue(StringDecoder.DecodeString2(417595817));
                }
                else if (horizontal == HorizontalAlignment.Center)
                {
                    this.WriteValue(StringDecoder.DecryptString(428063123));
                }
                else if (horizontal == HorizontalAlignment.Right)
                {
                    this.WriteValue(StringDecoder.ResolveCachedString(1265196691));
                }

                this.WriteCode(73);
                VerticalAlignment vertical = text.GetPointSet();
                if (vertical == VerticalAlignment.Top)
                {
                    this.WriteValue(StringDecoder.DecodeString4(978986640));
                }
                else if (vertical == VerticalAlignment.Center)
                {
                    this.WriteValue(StringDecoder.DecryptString3(871139992));
                }
                else if (vertical == VerticalAlignment.Bottom)
                {
                    this.WriteValue(StringDecoder.DecryptString4(1188681503));
                }
                else if (vertical == VerticalAlignment.Stretch)
                {
                    this.WriteValue(StringDecoder.DecodeString(1390533455));
                }

                // The next line moves down by the font height plus the measured line spacing. For
                // a height of 10 and a spacing of 2, the baselines fall at y, y-12, y-24.
                y -= text.GetName() + text.GetStyle().GetTextMeasurer().GetLineSpacing(text.IsRedrawPending(), text.GetName(), text.GetLayoutBounds(), text.GetTag());
            }
        }

        /// <summary>
        /// Writes a multi-line text object.
        /// </summary>
        /// <param name="item">The path item to write.</param>
        /// <param name="text">The text to write.</param>
        /// <param name="font">The font style.</param>
        /// <param name="height">Height of font.</param>
        /// <param name="bold">If the text is bold.</param>
        /// <param name="italic">If the text is italic.</param>
        /// <param name="position">The 3d point of where the text should be placed.</param>
        /// <param name="angle">The rotation angle of the text.</param>
        private void WriteTextLines(PathNode item, string text, string font, double height, bool bold, bool italic, Point3D position, double angle)
        {
            // The block text is always written left-aligned at one baseline alignment. Each line
            // moves down by the height plus the spacing for the given font, bold and italic
            // settings.
            string[] lines = text.Split(new string[] { StringDecoder.DecryptString(428062859) }, StringSplitOptions.None);
            double y = position.Y;
            foreach (string line in lines)
            {
                this.WriteEntityType(StringDecoder.DecryptString(428063120));
                this.WriteHandle();
                this.WriteLayer(item.GetHostCanvas());
                this.WriteColor(item.GetFillColor());
                this.WriteX(position.X);
                this.WriteY(y);
                this.WriteZ(position.Z);
                this.WriteCode(1);
                this.WriteValue(line);
                this.WriteCode(7);
                this.WriteValue(font);
                this.WriteCode(40);
                this.WriteDouble(height);
                if (angle != 0)
                {
                    this.WriteCode(50);
                    this.WriteDouble(angle);
                }

                this.WriteCode(71);
                this.WriteValue(StringDecoder.DecodeString4(978986954));
                this.WriteX2(position.X);
                this.WriteY2(y);
                this.WriteZ2(position.Z);
                this.WriteCode(72);
                this.WriteValue(StringDecoder.DecodeString2(417595817));
                this.WriteCode(73);
                this.WriteValue(StringDecoder.DecryptString2(920046640));
                y -= height + item.GetStyle().GetTextMeasurer().GetLineSpacing(font, height, bold, italic);
            }
        }

        /// <summary>
        /// Converts a <see cref="PdfSharp.Drawing.XPoint"/> object to a <see cref="Point3D"/> object.
        /// </summary>
        /// <param name="point">The <see cref="PdfSharp.Drawing.XPoint"/> object to convert.</param>
        /// <returns>The converted <see cref="Point3D"/> object.</returns>
        private Point3D ToPoint3D(XPoint point)
        {
            // Points from PDFsharp are 2D, so Z is set to 0 here.
            return new Point3D(point.X, point.Y, 0d);
        }
    }
}
