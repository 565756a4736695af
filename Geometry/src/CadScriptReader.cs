/*
 * Reads a parsed drawing document into layers of shapes. After base.Load parses the file,
 * ReadEntities gathers layer names and lets the user filter them in a FilterDialog. It then
 * creates the chosen layers with colors and dash patterns and passes each record on a chosen layer
 * to ReadRecord. ReadRecord picks a case by the record's kind through the EntityKinds table, fills
 * a shape from the record's values, and hands it to AddShape, which decides whether and in what
 * form the shape lands on its layer, directly or inside a per-layer group. ReadPolyline and
 * AddBulgeArc split polylines into straight paths and arcs, and block inserts are expanded by
 * transforming the Clone() of each block record and feeding it back into ReadRecord. Per-record
 * state such as the current color, handle and text style lives in fields, so SetCurrentColor and
 * ParseText must run before the shape that uses their results is added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Imports a document as layers of shapes built through a CurvePathBuilder; its methods share
    /// per-record state in fields and run in the order Load drives them.
    /// </summary>
    public class CadScriptReader : LayoutDocument
    {
        /// <summary>
        /// Lazily built table from entity kind names to the case numbers of the switch in
        /// ReadRecord; once created it is shared by every instance.
        /// </summary>
        private static Dictionary<string, int> entityKinds;

        /// <summary>
        /// Same collection as builder.Parts, so layers the builder creates show up here for the
        /// final passes in ReadEntities.
        /// </summary>
        private ElementList elements;
        private BufferManager bufferManager;
        /// <summary>
        /// Last ResourceReader section met in ReadEntities; block inserts look their blocks up
        /// here, so an insert read before this is set fails inside its try block and is only
        /// logged.
        /// </summary>
        private ResourceReader blockSection;
        /// <summary>
        /// Counter appended to generated names; Load resets it, ReadRecord raises it once per
        /// record, and ReadPolyline and AddBulgeArc raise it again each time they need a fresh
        /// name.
        /// </summary>
        private int nameCounter;
        /// <summary>
        /// Text style state: ParseText resets fontName and may set fontName, bold, italic and
        /// textHeight from inline codes, and the text cases of ReadRecord read them afterwards, so
        /// a value can carry on to the next text record when that record's codes don't change it.
        /// </summary>
        private string fontName;
        private bool italic;
        private bool bold;
        private double textHeight;
        /// <summary>
        /// Cleaned text of the last text record, as returned by ParseText.
        /// </summary>
        private string textContent;
        /// <summary>
        /// Color chosen by SetCurrentColor for the record being read; AddShape compares it with the
        /// layer color and stamps it on the shape.
        /// </summary>
        private Color currentColor;
        /// <summary>
        /// Source of layers through CreateItem and Parts.FindElement, and of GroupConnected for the
        /// join pass.
        /// </summary>
        private CurvePathBuilder builder;
        /// <summary>
        /// Set to each shape AddShape finishes with.
        /// </summary>
        private PathNode lastShape;
        /// <summary>
        /// Handle of the record being read; AddShape uses it as the shape tag and, parsed as
        /// hexadecimal, as its z-order. Nested ReadRecord calls for block contents overwrite it.
        /// </summary>
        private string currentHandle;
        /// <summary>
        /// When true, AddShape sets every vertex Z to 0 before placing the shape.
        /// </summary>
        private bool explodeBlocks;
        /// <summary>
        /// Filters chosen in the FilterDialog; each ReadRecord case sets its local finish from one
        /// of them, and a shape is only added when finish is true.
        /// </summary>
        private bool includeMeshes;
        private bool includeCurves;
        private bool includeText;
        private bool includeDimensions;
        /// <summary>
        /// groupShapes routes every added shape into one CompositeShape per layer through
        /// AddToLayer and also drives the grouping step at the end of ReadEntities; joinConnected
        /// turns on the chain-joining pass.
        /// </summary>
        private bool groupShapes;
        private bool joinConnected;
        /// <summary>
        /// One lazily created group per layer, filled only when groupShapes is set.
        /// </summary>
        private Dictionary<Layer3, CompositeShape> layerGroups;
        /// <summary>
        /// Color index from an inline code found by ParseText; -1 means none has been seen, and any
        /// other value is written into the text record before its color is recomputed.
        /// </summary>
        private int textColorIndex = -1;
        /// <summary>
        /// Names of the blocks whose inserts are being expanded right now; an insert of a block
        /// already in this list is skipped, which stops a block that contains itself, directly or
        /// through other blocks, from recursing without end.
        /// </summary>
        private List<string> expandingBlocks = new List<string>();

        /// <summary>
        /// Sets whether AddShape flattens shapes to Z = 0; it has to be called before Load for the
        /// setting to reach the shapes.
        /// </summary>
        public void SetExplodeBlocks(bool value)
        {
            explodeBlocks = value;
        }

        /// <summary>
        /// Keeps the builder and its Parts collection and starts with no layer groups; nothing is
        /// read until Load is called.
        /// </summary>
        public CadScriptReader(CurvePathBuilder builder, BufferManager bufferManager)
        {
            elements = builder.Parts;
            this.bufferManager = bufferManager;
            this.builder = builder;
            layerGroups = new Dictionary<Layer3, CompositeShape>();
        }

        /// <summary>
        /// Built on first use with 12 entries, indices 0 to 11; a kind name not in the table falls
        /// through ReadRecord without making a shape.
        /// </summary>
        private static Dictionary<string, int> EntityKinds
        {
            get
            {
                if (entityKinds == null)
                {
                    Dictionary<string, int> kinds = new Dictionary<string, int>(12);
                    kinds.Add(StringDecoder.DecodeString4(978986655), 0);
                    kinds.Add(StringDecoder.DecodeString2(417596072), 1);
                    kinds.Add(StringDecoder.DecodeString3(1596658708), 2);
                    kinds.Add(StringDecoder.DecryptString4(1188681024), 3);
                    kinds.Add(StringDecoder.ResolveCachedString(1265196651), 4);
                    kinds.Add(StringDecoder.DecodeString4(978986370), 5);
                    kinds.Add(StringDecoder.DecodeString2(417595714), 6);
                    kinds.Add(StringDecoder.DecodeString3(1596658709), 7);
                    kinds.Add(StringDecoder.DecryptString4(1188681029), 8);
                    kinds.Add(StringDecoder.ResolveCachedString(1265196432), 9);
                    kinds.Add(StringDecoder.DecryptString2(920046811), 10);
                    kinds.Add(StringDecoder.DecodeString3(1596658710), 11);
                    entityKinds = kinds;
                }
                return entityKinds;
            }
        }

        /// <summary>
        /// Parses the file through the base class, then turns its records into shapes; the elapsed
        /// time is measured with HighResolutionTimer and handed to FileLogger.Acknowledge.
        /// </summary>
        public override void Load(string path)
        {
            HighResolutionTimer timer = new HighResolutionTimer();
            timer.Start();
            base.Load(path);
            // Generated names restart from 0 for each load.
            nameCounter = 0;
            ReadEntities();
            // With more than one layer and nothing on the first one, the builder is asked to
            // select that first layer by name.
            if (elements.Count > 1 && elements[0].Count == 0)
                builder.SelectNamedItem(elements[0].Name);
            timer.Stop();
            FileLogger.Acknowledge(timer.Elapsed);
        }

        /// <summary>
        /// Runs the import in stages: gather layer names, let the user filter them in a modal
        /// FilterDialog, create the chosen layers with color and dash pattern, then read the
        /// records of those layers; the join, group and Finish passes follow.
        /// </summary>
        private void ReadEntities()
        {
            // Names come both from the table entries and from the layer value of every record, so
            // a layer used by records but absent from the tables still appears in the dialog;
            // record layer names are added only when not yet listed.
            List<string> layerNames = new List<string>();

            // Every entry of every table in Body adds its label.
            foreach (DocumentReader table in Body.Clone())
            {
                foreach (LineRecord entry in table.Clone())
                    layerNames.Add(entry.GetLabel());
            }

            foreach (LayoutSection section in Sections)
            {
                EntryListReader entries = section as EntryListReader;
                if (entries == null)
                    continue;

                foreach (Record record in entries.Clone())
                {
                    // Records without the layer value fall back to a fixed default name, which is
                    // offered in the dialog like any other layer.
                    string layerName = StringDecoder.DecryptString2(920046647);
                    if (record.NumberHelper().ContainsKey(StringDecoder.DecryptString(428063084)))
                        layerName = (string)DictionaryExtensions.GetValueOrNull(record.NumberHelper(), StringDecoder.DecodeString3(1596659691));
                    if (!layerNames.Contains(layerName))
                        layerNames.Add(layerName);
                }
            }

            // ShowDialog blocks until the user closes the dialog; its choices are copied into
            // fields before any record is read, because ReadRecord, AddShape and AddToLayer
            // consult those fields.
            FilterDialog dialog = new FilterDialog(layerNames);
            dialog.ShowDialog();
            includeMeshes = dialog.IncludeMeshes();
            includeCurves = dialog.IncludeCurves();
            // IsChecked is a nullable bool: only an explicit false reaches SetOption(true), while
            // null and true leave the default format untouched.
            if (dialog.optionCheckA.IsChecked == false)
                elements.GetOwner().DefaultFormat.SetOption(true);
            // Comparing with true treats an unset (null) check box as off.
            groupShapes = dialog.optionCheckB.IsChecked == true;
            joinConnected = dialog.optionCheckC.IsChecked == true;
            includeText = dialog.IncludeText();
            includeDimensions = dialog.IncludeDimensions();

            // Second walk over the tables: only entries selected in the dialog become layers here.
            foreach (DocumentReader table in Body.Clone())
            {
                foreach (LineRecord entry in table.Clone())
                {
                    if (!dialog.SelectedNames().Contains(entry.GetLabel()))
                        continue;

                    Layer3 layer = builder.CreateItem(entry.GetLabel());
                    // The layer color comes from an index run through GetColor, so indices outside
                    // 1 to 9 give black.
                    if (entry.GetValues().ContainsKey(StringDecoder.DecryptString4(1188681038)))
                        layer.FillColor = GetColor((int)entry.GetValues()[StringDecoder.ResolveCachedString(1265196720)]);

                    // Entries without a line type value, or with the one name compared below, keep
                    // their default frame.
                    if (!entry.GetValues().ContainsKey(StringDecoder.DecodeString4(978986371)))
                        continue;

                    string lineType = (string)entry.GetValues()[StringDecoder.DecodeString2(417596073)];
                    if (lineType == StringDecoder.DecryptString2(920046895))
                        continue;

                    // The line type is looked up by label among the MeasureRecord items of every
                    // table; the break stops at the first match within each table.
                    foreach (DocumentReader lineTypeTable in Body.Clone())
                    {
                        foreach (MeasureRecord pattern in lineTypeTable.GetContentItems())
                        {
                            if (pattern.GetLabel() != lineType)
                                continue;

                            // A pattern of one sample or fewer sets no frame; otherwise the dash
                            // lengths are the absolute sample values and the sign of the first
                            // sample is passed as a flag. For samples (-0.5, 0.25) the dashes are
                            // (0.5, 0.25) and the flag is true.
                            if (pattern.GetSamples().Length > 1 && layer != null)
                            {
                                double[] dashes = new double[pattern.GetSamples().Length];
                                for (int index = 0; index < pattern.GetSamples().Length; index++)
                                    dashes[index] = Math.Abs(pattern.GetSamples()[index]);
                                layer.Frame = new Section(lineType, dashes, pattern.GetSamples()[0] < 0f);
                            }
                            break;
                        }
                    }
                }
            }

            // Third walk reads the records; sections are visited in order, so blockSection only
            // holds a block section that has already been passed.
            foreach (LayoutSection section in Sections)
            {
                // If several ResourceReader sections exist, the last one seen is kept.
                if (section is ResourceReader)
                    blockSection = (ResourceReader)section;

                if (!(section is EntryListReader))
                    continue;

                EntryListReader entries = (EntryListReader)section;
                foreach (Record record in entries.Clone())
                {
                    // Records without the layer value get a fixed default name and are read only
                    // if that name was selected.
                    string layerName = StringDecoder.DecodeString4(978986954);
                    if (record.NumberHelper().ContainsKey(StringDecoder.DecodeString3(1596659691)))
                        layerName = (string)DictionaryExtensions.GetValueOrNull(record.NumberHelper(), StringDecoder.DecryptString3(871139712));

                    if (!dialog.SelectedNames().Contains(layerName))
                        continue;

                    // A selected name that had no table entry gets its layer created on first use.
                    Layer3 layer = builder.Parts.FindElement(layerName);
                    if (layer == null)
                        layer = builder.CreateItem(layerName);
                    ReadRecord(record, layer);
                }
            }

            // Join pass: in each layer, group members are pulled out, loose shapes are gathered
            // with them, and builder.GroupConnected splits the list into chains; chains of two or
            // more shapes go into a new CompositeShape hosted on the layer, and single shapes are
            // hosted on the layer again.
            if (joinConnected)
            {
                foreach (Layer3 layer in elements)
                {
                    List<PathNode> shapes = new List<PathNode>();
                    // Iterates a snapshot because ApplyHostCanvas calls in the loop change which
                    // shapes the layer holds.
                    foreach (PathNode shape in new List<PathNode>(layer))
                    {
                        if (shape.GetAnchor() == ShapeKind.Group)
                        {
                            foreach (PathNode child in (shape as CompositeShape).IsInitialized())
                                shapes.Add(child);
                            // The group itself gets a null host, and its children are placed again
                            // below as members of their chains.
                            shape.ApplyHostCanvas((Layer3)null);
                        }
                        else
                        {
                            shapes.Add(shape);
                        }
                    }

                    List<List<PathNode>> chains = builder.GroupConnected(shapes);
                    foreach (List<PathNode> chain in chains)
                    {
                        if (chain.Count > 1)
                        {
                            foreach (PathNode node in chain)
                                node.ApplyHostCanvas((Layer3)null);
                            CompositeShape composite = new CompositeShape(StringDecoder.DecryptString2(920046895), bufferManager, true);
                            composite.IsInitialized.AddRange(chain);
                            composite.ApplyHostCanvas(layer);
                        }
                        else
                        {
                            chain[0].ApplyHostCanvas(layer);
                        }
                    }
                }

                // This step is checked inside the join pass, so it runs only when joinConnected is
                // also set; every layer with more than one shape gets all of them wrapped in one
                // CompositeShape.
                if (groupShapes)
                {
                    foreach (Layer3 layer in elements)
                    {
                        if (layer.Count <= 1)
                            continue;

                        CompositeShape composite = new CompositeShape(StringDecoder.DecryptString2(920046895), bufferManager, true);
                        // Children are added from the live layer before the shapes are unhosted
                        // from a snapshot, so the group receives every shape the layer held at
                        // that point.
                        composite.IsInitialized.AddRange(layer);
                        foreach (PathNode shape in new List<PathNode>(layer))
                            shape.ApplyHostCanvas((Layer3)null);
                        composite.ApplyHostCanvas(layer);
                    }
                }
            }

            // Every top-level shape on every layer gets Finish once all reading and regrouping is
            // done.
            foreach (Layer3 layer in elements)
            {
                foreach (PathNode shape in layer)
                    shape.Finish();
            }
        }

        /// <summary>
        /// Builds the shape for one record and adds it to the layer when the matching filter is
        /// set; block inserts call it again for each record of the block, so it is re-entered while
        /// the field state of the outer call is still in use.
        /// </summary>
        private void ReadRecord(Record record, Layer3 layer)
        {
            // Only a non-null shape with finish true is added at the end; each case decides finish
            // from one of the dialog filters.
            bool finish = false;
            PathNode shape = null;
            Dictionary<string, object> values = record.NumberHelper();

            // Raised for every record, including those met while expanding blocks.
            nameCounter++;
            string name = (string)DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString3(1596658707));
            // Read with the indexer, so the handle value must be present for any record to be
            // read.
            currentHandle = (string)values[StringDecoder.DecodeText(1401822312)];
            // Without a name value, the name is the capitalized record name, a separator and the
            // handle; a name ending in the marker then gets nameCounter appended, so counter 7
            // adds 7 to the end.
            if (name == null)
                name = string.Concat(StringExtensions2.Capitalize(record.Name), StringDecoder.DecryptString2(920046808), currentHandle);
            if (name.EndsWith(StringDecoder.DecodeString(1390532683)))
                name = string.Concat(name, nameCounter.ToString());

            // Color is fixed before the switch; the text cases recompute it after ParseText may
            // have found an inline color.
            SetCurrentColor(record);

            string kind = record.Name;
            int kindIndex;
            // A null kind or a kind missing from EntityKinds skips every case and produces no
            // shape.
            if (kind != null && EntityKinds.TryGetValue(kind, out kindIndex))
            {
                switch (kindIndex)
                {
                    // Two-point shape from start and end values; finish is set last, so a failure
                    // after the shape is created leaves finish false and the shape is not added.
                    case 0:
                        try
                        {
                            shape = new SweepShape(name, bufferManager, true);
                            shape.AddCoordinates(ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecryptString(428063391)], 0d), ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecryptString(428063077)], 0d), 0d);
                            shape.AddCoordinates(ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecodeString4(978986369)], 0d), ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecodeString4(978986391)], 0d), 0d);
                            finish = includeText;
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Acknowledge(string.Concat(StringDecoder.DecryptString2(920046810), ex.Message));
                        }
                        break;

                    // Single-point shape; AddShape keeps one-point shapes only for this type and
                    // three others.
                    case 1:
                        try
                        {
                            shape = new ConnectorShape(name, bufferManager, true);
                            shape.AddCoordinates(ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.ResolveCachedString(1265196647)], 0d), ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.ResolveCachedString(1265196442)], 0d), 0d);
                            finish = includeDimensions;
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Acknowledge(string.Concat(StringDecoder.DecodeString4(978986368), ex.Message));
                        }
                        break;

                    // Center plus radius; finish is set before the values are read, so a circle
                    // whose radius fails after its center was set still reaches AddShape with its
                    // one point.
                    case 2:
                        try
                        {
                            finish = includeText;
                            BallNode circle = new BallNode(name, bufferManager, true);
                            shape = circle;
                            circle.AddCoordinates(ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecodeString3(1596658711)], 0d), ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecodeString3(1596659686)], 0d), 0d);
                            circle.SetRadius(ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecodeString4(978986375)], 0d));
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Acknowledge(string.Concat(StringDecoder.DecryptString4(1188681067), ex.Message));
                        }
                        break;

                    // The arc is stored as three points, start, center and end, with each end
                    // found by OffsetByPolar from the center at the negated angle and the radius;
                    // absent radius or angle values count as 0.
                    case 3:
                        try
                        {
                            finish = includeText;
                            ArcShape arc = new ArcShape(name, bufferManager, true);
                            shape = arc;
                            Point3D center = new Point3D(ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecodeString4(978986374)], 0d), ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecodeString4(978986386)], 0d), 0d);
                            double radius = ConversionHelpers.ToDoubleOrDefault(DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString3(1596658696)), 0d);
                            double startAngle = ConversionHelpers.ToDoubleOrDefault(DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecryptString4(1188681066)), 0d);
                            Point3D start = Point3DExtensions.OffsetByPolar(center, -startAngle, radius);
                            double endAngle = ConversionHelpers.ToDoubleOrDefault(DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString2(417595418)), 0d);
                            arc.AddPoint2(start);
                            arc.AddPoint2(center);
                            arc.AddPoint2(Point3DExtensions.OffsetByPolar(center, -endAngle, radius));
                            // SetRotation is given the radius and the arc is marked not mirrored;
                            // AddBulgeArc builds the same three-point form.
                            arc.SetRotation(radius);
                            arc.SetMirrored(false);
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Acknowledge(string.Concat(StringDecoder.DecodeString(1390532682), ex.Message));
                        }
                        break;

                    case 4:
                        try
                        {
                            finish = includeText;
                            ArcShape2 ellipse = new ArcShape2(name, bufferManager, true);
                            shape = ellipse;
                            Point3D center = new Point3D(ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecryptString3(871139729)], 0d), ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecryptString3(871139728)], 0d), 0d);
                            ellipse.AddPoint2(center);
                            if ((string)values[StringDecoder.DecryptString4(1188681036)] == StringDecoder.DecryptString2(920047397))
                                FileLogger.Flush();
                            // The axis-end values are offsets from the center: an offset of (3, 4)
                            // gives a distance of 5, so majorAxis is 10, and a ratio value of 0.5
                            // makes minorAxis 5. RadiusX takes the minor length and RadiusY the
                            // major one.
                            Point3D axisEnd = new Point3D(ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecryptString4(1188681069)], 0d) + center.X, ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecodeString3(1596658697)], 0d) + center.Y, 0d);
                            double majorAxis = Point3DExtensions.Distance3D(center, axisEnd) * 2d;
                            double minorAxis = ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecodeText(1401822307)], 0d) * majorAxis;
                            ellipse.RadiusX = minorAxis;
                            ellipse.RadiusY = majorAxis;
                            // The angle is 360 minus the bearing from the center to the axis end.
                            ellipse.SetAngle(360d - Point3DExtensions.Bearing(center, axisEnd));
                            ellipse.StartAngle = ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.ResolveCachedString(1265196433)], 0d);
                            ellipse.EndAngle = ConversionHelpers.ToDoubleOrDefault(values[StringDecoder.DecryptString(428062913)], 2d * Math.PI);
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Acknowledge(string.Concat(StringDecoder.DecryptString2(920047396), ex.Message));
                        }
                        break;

                    // Both polyline kinds hand the record to ReadPolyline, which adds its own
                    // paths and arcs; shape stays null, so nothing more is added at the end.
                    case 5:
                        try
                        {
                            finish = includeText;
                            ReadPolyline(record, layer);
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Acknowledge(string.Concat(StringDecoder.DecodeString4(978986373), ex.Message));
                        }
                        break;

                    case 6:
                        try
                        {
                            finish = includeText;
                            ReadPolyline(record, layer);
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Acknowledge(string.Concat(StringDecoder.DecodeString(1390532677), ex.Message));
                        }
                        break;

                    case 7:
                    case 8:
                        try
                        {
                            // Single-line text: ParseText cleans the string and updates the style
                            // fields, then height, insertion point, font and angle are read; the
                            // font size is the height times another record value.
                            TextElement text = new TextElement(name, bufferManager, true);
                            shape = text;
                            textContent = ParseText(ConversionHelpers.ToStringOrEmpty(DictionaryExtensions.GetValueOrNull(values, StringDecoder.ResolveCachedString(1265196695))));
                            // textHeight is assigned after ParseText, so this record value
                            // replaces any height an inline code set; the cast needs the value to
                            // be a double.
                            textHeight = (double)DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString4(978986372));
                            text.AddCoordinates((double)values[StringDecoder.ResolveCachedString(1265196647)], (double)DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString(1390532700)), 0d);
                            // fontName keeps the value ParseText left unless the record names a
                            // font.
                            if (values.ContainsKey(StringDecoder.DecodeString3(1596658718)))
                                fontName = (string)values[StringDecoder.DecryptString3(871139735)];
                            text.SetName(fontName);
                            text.FontSize(textHeight * (double)values[StringDecoder.DecodeString4(978986387)]);
                            text.SetAngle((double)values[StringDecoder.DecodeString(1390532695)]);
                            text.Text(textContent);
                            text.Visible(false);

                            int horizontal = 0;
                            int vertical = 0;
                            if (values.ContainsKey(StringDecoder.DecodeString2(417596075)))
                                horizontal = (int)values[StringDecoder.DecodeString4(978986379)];
                            if (values.ContainsKey(StringDecoder.DecryptString3(871139734)))
                                vertical = (int)values[StringDecoder.DecryptString2(920047399)];

                            // Horizontal code 1 centers, 2 right-aligns and 4 centers both ways by
                            // forcing vertical to 2; other codes keep the default horizontal
                            // alignment. Vertical 0 stretches, 1 aligns to the top, 2 centers and
                            // 3 aligns to the bottom.
                            switch (horizontal)
                            {
                                case 1:
                                    text.HorizontalAlignment(System.Windows.HorizontalAlignment.Center);
                                    break;
                                case 2:
                                    text.HorizontalAlignment(System.Windows.HorizontalAlignment.Right);
                                    break;
                                case 4:
                                    text.HorizontalAlignment(System.Windows.HorizontalAlignment.Center);
                                    text.VerticalAlignment(System.Windows.VerticalAlignment.Center);
                                    vertical = 2;
                                    break;
                            }

                            switch (vertical)
                            {
                                case 0:
                                    text.VerticalAlignment(System.Windows.VerticalAlignment.Stretch);
                                    break;
                                case 1:
                                    text.VerticalAlignment(System.Windows.VerticalAlignment.Top);
                                    break;
                                case 2:
                                    text.VerticalAlignment(System.Windows.VerticalAlignment.Center);
                                    break;
                                case 3:
                                    text.VerticalAlignment(System.Windows.VerticalAlignment.Bottom);
                                    break;
                            }

                            // A non-zero alignment code moves the anchor to the alternate point
                            // values when the record has them, replacing the first point set by
                            // AddCoordinates.
                            if ((vertical > 0 || horizontal > 0) && values.ContainsKey(StringDecoder.DecryptString2(920047398)))
                                text.GetPointSet()[0] = new Point3D((double)values[StringDecoder.DecodeText(1401822308)], (double)DictionaryExtensions.GetValueOrNull(values, StringDecoder.ResolveCachedString(1265196438)), 0d);

                            // An inline color from ParseText is written into the record under the
                            // same key SetCurrentColor reads its index from, and SetCurrentColor
                            // runs again so the text takes that color.
                            if (textColorIndex != -1)
                                values[StringDecoder.DecodeText(1401822305)] = textColorIndex;
                            SetCurrentColor(record);
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Acknowledge(string.Concat(StringDecoder.DecodeString(1390532676), ex.Message));
                        }
                        // finish is set after the try block, so the text is considered for adding
                        // even when reading it failed partway; the flag used is includeCurves.
                        finish = includeCurves;
                        break;

                    case 9:
                        try
                        {
                            // Multi-line text: the font size is set only when the height value is
                            // present, and bold and italic come from the fields ParseText may have
                            // just changed.
                            TextElement text = new TextElement(name, bufferManager, true);
                            shape = text;
                            textContent = ParseText(ConversionHelpers.ToStringOrEmpty(DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeText(1401822309))));
                            textHeight = (double)DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString(1390532679));
                            text.AddCoordinates((double)values[StringDecoder.DecodeText(1401822310)], (double)values[StringDecoder.ResolveCachedString(1265196439)], 0d);
                            text.Text(textContent);
                            text.SetName(fontName);
                            if (values.ContainsKey(StringDecoder.DecodeString(1390532679)))
                                text.FontSize(textHeight * (double)values[StringDecoder.DecryptString(428063368)]);
                            text.Bold(bold);
                            text.Italic(italic);
                            text.SetAngle((double)values[StringDecoder.DecodeString4(978986918)]);

                            // With an angle of 0, a direction vector from the record sets it: 360
                            // minus the bearing from the anchor to the anchor plus the vector. A
                            // zero or absent vector keeps the angle at 0.
                            if (text.GetAngle() == 0d)
                            {
                                double directionX = 0d;
                                double directionY = 0d;
                                if (values.ContainsKey(StringDecoder.DecodeString(1390532678)))
                                    directionX = (double)values[StringDecoder.DecodeText(1401822311)];
                                if (values.ContainsKey(StringDecoder.DecodeString4(978986378)))
                                    directionY = (double)values[StringDecoder.ResolveCachedString(1265196436)];

                                if (directionX != 0d || directionY != 0d)
                                {
                                    Point3D origin = text.GetPointSet()[0];
                                    Point3D direction = new Point3D(origin.X + directionX, origin.Y + directionY, 0d);
                                    text.SetAngle(360d - Point3DExtensions.Bearing(text.GetPointSet()[0], direction));
                                }
                            }

                            // Attachment codes 1 to 9 form a grid: 1 to 3 are bottom, 4 to 6
                            // center and 7 to 9 top, each row going left, center, right. Code 5
                            // centers both ways; 0 or any other code keeps the defaults.
                            int attachment = 0;
                            if (values.ContainsKey(StringDecoder.DecryptString3(871139733)))
                                attachment = (int)values[StringDecoder.DecryptString2(920047393)];

                            switch (attachment)
                            {
                                case 1:
                                    text.HorizontalAlignment(System.Windows.HorizontalAlignment.Left);
                                    text.VerticalAlignment(System.Windows.VerticalAlignment.Bottom);
                                    break;
                                case 2:
                                    text.HorizontalAlignment(System.Windows.HorizontalAlignment.Center);
                                    text.VerticalAlignment(System.Windows.VerticalAlignment.Bottom);
                                    break;
                                case 3:
                                    text.HorizontalAlignment(System.Windows.HorizontalAlignment.Right);
                                    text.VerticalAlignment(System.Windows.VerticalAlignment.Bottom);
                                    break;
                                case 4:
                                    text.HorizontalAlignment(System.Windows.HorizontalAlignment.Left);
                                    text.VerticalAlignment(System.Windows.VerticalAlignment.Center);
                                    break;
                                case 5:
                                    text.HorizontalAlignment(System.Windows.HorizontalAlignment.Center);
                                    text.VerticalAlignment(System.Windows.VerticalAlignment.Center);
                                    break;
                                case 6:
                                    text.HorizontalAlignment(System.Windows.HorizontalAlignment.Right);
                                    text.VerticalAlignment(System.Windows.VerticalAlignment.Center);
                                    break;
                                case 7:
                                    text.HorizontalAlignment(System.Windows.HorizontalAlignment.Left);
                                    text.VerticalAlignment(System.Windows.VerticalAlignment.Top);
                                    break;
                                case 8:
                                    text.HorizontalAlignment(System.Windows.HorizontalAlignment.Center);
                                    text.VerticalAlignment(System.Windows.VerticalAlignment.Top);
                                    break;
                                case 9:
                                    text.HorizontalAlignment(System.Windows.HorizontalAlignment.Right);
                                    text.VerticalAlignment(System.Windows.VerticalAlignment.Top);
                                    break;
                            }

                            text.Visible(false);
                            // As in the single-line case, an inline color is stored in the record
                            // values before SetCurrentColor runs again.
                            if (textColorIndex != -1)
                                values[StringDecoder.ResolveCachedString(1265196720)] = textColorIndex;
                            SetCurrentColor(record);
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Acknowledge(string.Concat(StringDecoder.DecodeString4(978986377), ex.Message));
                        }
                        finish = includeCurves;
                        break;

                    case 10:
                        // Expands a block insert: each record of the named block is taken through
                        // Clone(), moved by scale, rotation about Z and the insert point, and read
                        // by a nested ReadRecord call. No shape is made for the insert itself.
                        string insertedBlock = null;
                        try
                        {
                            // All placement values are read with the indexer and cast to double,
                            // so a missing or non-double value ends the insert in the catch block.
                            double insertX = (double)values[StringDecoder.DecodeString2(417595713)];
                            double insertY = (double)values[StringDecoder.DecryptString(428063077)];
                            double insertZ = (double)values[StringDecoder.ResolveCachedString(1265196437)];
                            double scaleX = (double)values[StringDecoder.DecryptString2(920047392)];
                            double scaleY = (double)values[StringDecoder.DecodeString3(1596658698)];
                            double scaleZ = (double)values[StringDecoder.DecodeText(1401822328)];
                            double rotation = (double)values[StringDecoder.DecodeString4(978986918)];
                            string blockName = (string)values[StringDecoder.DecryptString3(871139732)];

                            // Expansion runs only for a known block that isn't already being
                            // expanded; the name is added here and removed in finally, even when
                            // an exception occurs.
                            if (blockSection.Clone().ContainsKey(blockName) && !expandingBlocks.Contains(blockName))
                            {
                                insertedBlock = blockName;
                                expandingBlocks.Add(blockName);
                                foreach (Record source in blockSection.Clone()[blockName].Clone())
                                {
                                    Record entity = source.Clone();
                                    Dictionary<string, object> entityValues = entity.NumberHelper();

                                    // One insert value is copied onto each entity under the key
                                    // SetCurrentColor uses to look up its Body entry.
                                    if (values.ContainsKey(StringDecoder.DecodeString2(417595719)))
                                        entityValues[StringDecoder.DecryptString2(920046795)] = values[StringDecoder.DecodeString2(417595719)];

                                    // For one entity kind the insert's scale and rotation are
                                    // copied onto the entity.
                                    if (entity.Name == StringDecoder.DecodeString3(1596658699))
                                    {
                                        entityValues[StringDecoder.DecryptString3(871139755)] = scaleX;
                                        entityValues[StringDecoder.DecodeText(1401822329)] = scaleY;
                                        entityValues[StringDecoder.DecryptString2(920047395)] = scaleZ;
                                        entityValues[StringDecoder.DecryptString(428063379)] = rotation;
                                    }

                                    // Collects coordinate pairs: keys ending in one suffix supply
                                    // X and keys ending in another supply Y, grouped by the text
                                    // before the suffix, so matching X and Y values become one
                                    // Point3D whichever key comes first.
                                    Dictionary<string, Point3D> points = new Dictionary<string, Point3D>();
                                    foreach (string key in entityValues.Keys)
                                    {
                                        if (!points.ContainsKey(key) && key.EndsWith(StringDecoder.ResolveCachedString(1265196426)))
                                        {
                                            if (!points.ContainsKey(ConversionHelpers.GetBeforeMarker(key, StringDecoder.DecodeText(1401822304))))
                                            {
                                                points[ConversionHelpers.GetBeforeMarker(key, StringDecoder.ResolveCachedString(1265196426))] = new Point3D((double)entityValues[key], 0d, 0d);
                                            }
                                            else
                                            {
                                                Point3D point = points[ConversionHelpers.GetBeforeMarker(key, StringDecoder.DecryptString2(920047394))];
                                                point.X = (double)entityValues[key];
                                                points[ConversionHelpers.GetBeforeMarker(key, StringDecoder.ResolveCachedString(1265196426))] = point;
                                            }
                                        }

                                        if (!points.ContainsKey(key) && key.EndsWith(StringDecoder.DecryptString2(920047405)))
                                        {
                                            if (!points.ContainsKey(ConversionHelpers.GetBeforeMarker(key, StringDecoder.DecodeString4(978986376))))
                                            {
                                                points[ConversionHelpers.GetBeforeMarker(key, StringDecoder.DecryptString2(920047405))] = new Point3D(0d, (double)entityValues[key], 0d);
                                            }
                                            else
                                            {
                                                Point3D point = points[ConversionHelpers.GetBeforeMarker(key, StringDecoder.DecodeString3(1596658704))];
                                                point.Y = (double)entityValues[key];
                                                points[ConversionHelpers.GetBeforeMarker(key, StringDecoder.DecryptString2(920047405))] = point;
                                            }
                                        }
                                    }

                                    // Matrix3D.Scale, Rotate and Translate each append, so a point
                                    // is scaled first, then rotated about Z by rotation degrees,
                                    // then moved. For scale 2, rotation 90 and insert point (10,
                                    // 5), the point (1, 0) becomes (2, 0), then (0, 2), then (10,
                                    // 7).
                                    Matrix3D transform = Matrix3D.Identity;
                                    transform.Scale(new Vector3D(scaleX, scaleY, scaleZ));
                                    transform.Rotate(new Quaternion(new Vector3D(0d, 0d, 1d), rotation));
                                    transform.Translate(new Vector3D(insertX, insertY, insertZ));

                                    // Only X and Y are written back, under each prefix plus a
                                    // suffix; the transformed Z is dropped.
                                    foreach (KeyValuePair<string, Point3D> pair in points)
                                    {
                                        Point3D moved = transform.Transform(pair.Value);
                                        entityValues[string.Concat(pair.Key, StringDecoder.DecryptString(428063369))] = moved.X;
                                        entityValues[string.Concat(pair.Key, StringDecoder.DecodeText(1401822330))] = moved.Y;
                                    }

                                    // For two entity kinds the insert rotation is added to the
                                    // entity's rotation and |scaleX| is stored; other kinds below
                                    // get radius values scaled by |scaleX|, so a non-uniform scale
                                    // affects these sizes only through scaleX.
                                    if (entity.Name == StringDecoder.DecodeText(1401822331) || entity.Name == StringDecoder.DecryptString4(1188681068))
                                    {
                                        entityValues[StringDecoder.DecryptString(428063379)] = (double)entityValues[StringDecoder.DecodeText(1401823111)] + rotation;
                                        entityValues[StringDecoder.DecodeString2(417595757)] = Math.Abs(scaleX);
                                    }

                                    // The value case 2 reads as the circle radius is scaled by
                                    // |scaleX|.
                                    if (entity.Name == StringDecoder.DecryptString2(920047404))
                                        entityValues[StringDecoder.DecodeString4(978986375)] = (double)entityValues[StringDecoder.DecodeString2(417596074)] * Math.Abs(scaleX);

                                    // The value case 3 reads as the arc radius is scaled, and
                                    // angle values get the insert rotation subtracted.
                                    if (entity.Name == StringDecoder.DecodeString2(417596077))
                                    {
                                        entityValues[StringDecoder.DecodeString3(1596658696)] = (double)entityValues[StringDecoder.DecryptString4(1188681071)] * Math.Abs(scaleX);
                                        entityValues[StringDecoder.DecryptString4(1188681066)] = (double)entityValues[StringDecoder.ResolveCachedString(1265196433)] - rotation;
                                        entityValues[StringDecoder.DecryptString3(871140327)] = (double)entityValues[StringDecoder.DecryptString(428062913)] - rotation;
                                    }

                                    // An entity with its own layer value is read into that layer,
                                    // found through Parts.FindElement; otherwise it goes into the
                                    // insert's layer.
                                    if (entityValues.ContainsKey(StringDecoder.DecodeString4(978986398)))
                                        ReadRecord(entity, builder.Parts.FindElement((string)entityValues[StringDecoder.DecryptString3(871139712)]));
                                    else
                                        ReadRecord(entity, layer);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Acknowledge(string.Concat(StringDecoder.DecodeString3(1596658700), ex.Message));
                        }
                        finally
                        {
                            if (insertedBlock != null)
                                expandingBlocks.Remove(insertedBlock);
                        }
                        break;

                    case 11:
                        try
                        {
                            finish = includeText;
                            SplineCurve spline = new SplineCurve(name, bufferManager, true);
                            shape = spline;
                            spline.SplineKind = PririTra.SplineType.Bezier;
                            int flags = (int)values[StringDecoder.DecodeString4(978986393)];
                            if ((flags & 8) == 8)
                                spline.SplineKind = PririTra.SplineType.BSpline;

                            int pointCount = (int)DictionaryExtensions.GetValueOrNull(values, StringDecoder.ResolveCachedString(1265197005));
                            for (int index = 0; index < pointCount; index++)
                            {
                                Point3D point = new Point3D(
                                    ConversionHelpers.ToDoubleOrDefault(values[string.Concat(StringDecoder.DecryptString2(920046963), index.ToString(), StringDecoder.DecryptString3(871139730))], 0d),
                                    ConversionHelpers.ToDoubleSafe(DictionaryExtensions.GetValueOrNull(values, string.Concat(StringDecoder.ResolveCachedString(1265196980), index.ToString(), StringDecoder.DecodeString4(978986376)))),
                                    ConversionHelpers.ToDoubleSafe(DictionaryExtensions.GetValueOrNull(values, string.Concat(StringDecoder.DecryptString4(1188681079), index.ToString(), StringDecoder.ResolveCachedString(1265196427)))));
                                shape.AddPoint2(point);
                            }

                            if ((flags & 1) == 1)
                                spline.IsClosed = true;
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Acknowledge(string.Concat(StringDecoder.DecodeString(1390532673), ex.Message));
                        }
                        break;
                }
            }

            // ControlHelpers.Initialize runs before each add.
            if (shape != null && finish)
            {
                ControlHelpers.Initialize();
                AddShape(layer, shape);
            }
        }

        /// <summary>
        /// Splits a polyline's vertex children into straight PathShape runs and bulge arcs: each
        /// vertex's bulge describes the segment to the next vertex, and zero means straight.
        /// Straight points pile up in the current path, while a bulged segment flushes a path of
        /// two or more points, restarts it at the segment end and adds the arc through AddBulgeArc.
        /// </summary>
        private void ReadPolyline(Record record, Layer3 layer)
        {
            // A record with no vertex children yields nothing.
            if (record.Children.Count <= 0)
                return;

            Dictionary<string, object> values = record.NumberHelper();

            string name = (string)DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString3(1596658707));
            if (name == null)
                name = string.Concat(record.Name, StringDecoder.DecodeString(1390532683), (nameCounter++).ToString());

            PathNode shape = new PathShape(name, bufferManager, true);
            // pending tells whether the current path ended with a straight segment and still has
            // to be added at the end.
            bool pending = true;
            Point3D start = new Point3D((double)record.Children[0].GetValues()[StringDecoder.DecryptString(428063374)], (double)record.Children[0].GetValues()[StringDecoder.DecodeText(1401822332)], 0d);
            Point3D end = default(Point3D);
            shape.AddPoint2(start);
            int pointCount = 1;
            double bulge = 0d;

            for (int index = 1; index < record.Children.Count; index++)
            {
                end = new Point3D((double)record.Children[index].GetValues()[StringDecoder.DecryptString3(871139743)], (double)record.Children[index].GetValues()[StringDecoder.DecryptString4(1188681070)], 0d);
                // The bulge is taken from the previous vertex, where the segment starts.
                bulge = (double)record.Children[index - 1].GetValues()[StringDecoder.DecryptString(428063375)];

                if (bulge == 0d)
                {
                    shape.AddPoint2(end);
                    pointCount++;
                    pending = true;
                }
                else
                {
                    // A path holding only its start point isn't flushed; that single point moves
                    // to the segment end instead.
                    if (pointCount > 1)
                    {
                        AddShape(layer, shape);
                        name = (string)DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecryptString(428062767));
                        if (name == null)
                            name = string.Concat(record.Name, StringDecoder.DecodeString4(978986383), (nameCounter++).ToString());
                        shape = new PathShape(name, bufferManager, true);
                        shape.AddPoint2(end);
                        pointCount = 1;
                    }
                    else
                    {
                        shape.GetPointSet()[0] = end;
                    }

                    AddBulgeArc(layer, start, end, bulge, record, (string)record.Children[0].GetValues()[StringDecoder.DecryptString(428063078)]);
                    pending = false;
                }

                start = end;
                // Every 500 vertices, pending UI events are processed so a long polyline doesn't
                // freeze the window.
                if (index > 0 && index % 500 == 0)
                    DispatcherPump.DoEvents();
            }

            // Bit 1 of the flags adds a closing segment from the last vertex back to the first,
            // using the last vertex's bulge.
            if (((int)values[StringDecoder.DecodeString4(978986393)] & 1) == 1)
            {
                pending = true;
                end = new Point3D((double)record.Children[0].GetValues()[StringDecoder.DecodeString3(1596658713)], (double)record.Children[0].GetValues()[StringDecoder.DecryptString4(1188681070)], 0d);
                bulge = (double)record.Children[record.Children.Count - 1].GetValues()[StringDecoder.DecodeString3(1596658701)];

                if (bulge == 0d)
                {
                    shape.AddPoint2(end);
                    pointCount++;
                    pending = true;
                }
                else
                {
                    if (pointCount > 1)
                    {
                        AddShape(layer, shape);
                        name = (string)DictionaryExtensions.GetValueOrNull(values, StringDecoder.DecodeString3(1596658707));
                        if (name == null)
                            name = string.Concat(record.Name, StringDecoder.DecodeString(1390532683), (nameCounter++).ToString());
                        shape = new PathShape(name, bufferManager, true);
                        shape.AddPoint2(end);
                        pointCount = 1;
                    }
                    else
                    {
                        shape.AddPoint2(end);
                    }

                    AddBulgeArc(layer, start, end, bulge, record, (string)record.Children[0].GetValues()[StringDecoder.ResolveCachedString(1265196650)]);
                    pending = false;
                }
            }

            // The final path is added only if its last segment was straight; AddShape still drops
            // it when it holds a single point, since a one-point PathShape isn't kept.
            if (pending)
                AddShape(layer, shape);
        }

        /// <summary>
        /// Turns one bulged segment into a three-point ArcShape of start, center and end. The
        /// radius is chord / (2 sin(2 atan bulge)), and offset is the distance from the chord's
        /// midpoint to the center. For (0, 0) to (2, 0) with bulge 0.5: chord 2, halfAngle 0.927,
        /// radius 1.25, offset 0.75. Callers pass only non-zero bulges, so the sine is never zero.
        /// </summary>
        private void AddBulgeArc(Layer3 layer, Point3D start, Point3D end, double bulge, Record record, string lineType)
        {
            double chord = Math.Sqrt((end.X - start.X) * (end.X - start.X) + (end.Y - start.Y) * (end.Y - start.Y));
            double halfAngle = Math.Atan(bulge) * 2d;
            double radius = Math.Abs(chord / (2d * Math.Sin(halfAngle)));
            double offset = Math.Sqrt(radius * radius - chord / 2d * (chord / 2d));

            double direction;
            // Atan covers only -π/2 to π/2, so equal X values are handled on their own, and π is
            // added when the segment runs leftward to give the chord's full heading.
            if (start.X.Equals(end.X))
            {
                direction = end.Y < start.Y ? -Math.PI / 2d : Math.PI / 2d;
            }
            else
            {
                direction = Math.Atan((end.Y - start.Y) / (end.X - start.X));
                if (end.X < start.X)
                    direction += Math.PI;
            }

            double middleX;
            double middleY;
            // Bulges above 1 or between -1 and 0 put the center on the right of the travel
            // direction, and the others on the left; in the example above, bulge 0.5 and direction
            // 0 give the center (1, 0.75).
            if (bulge > 1d || (bulge < 0d && bulge > -1d))
            {
                middleX = (end.X - start.X) / 2d + Math.Cos(direction - Math.PI / 2d) * offset;
                middleY = (end.Y - start.Y) / 2d + Math.Sin(direction - Math.PI / 2d) * offset;
            }
            else
            {
                middleX = (end.X - start.X) / 2d - Math.Cos(direction - Math.PI / 2d) * offset;
                middleY = (end.Y - start.Y) / 2d - Math.Sin(direction - Math.PI / 2d) * offset;
            }

            ArcShape arc = new ArcShape(StringDecoder.DecryptString2(920047407) + (nameCounter++).ToString(), bufferManager, true);
            Point3D middle = new Point3D(start.X + middleX, start.Y + middleY, 0d);
            arc.AddPoint2(start);
            arc.AddPoint2(middle);
            arc.AddPoint2(end);
            // Non-positive bulges mark the arc as mirrored.
            arc.SetMirrored(bulge <= 0d);
            AddShape(layer, arc);
        }

        /// <summary>
        /// Last step for every shape: tags it, sets its z-order, applies the flattening and color
        /// rules and chooses the form in which it is placed.
        /// </summary>
        private void AddShape(Layer3 layer, PathNode shape)
        {
            shape.SetTag(currentHandle);
            // Unless the handle equals one fixed value, it is parsed as hexadecimal for the
            // z-order, so handle 1A gives 26.
            if (currentHandle != StringDecoder.DecodeString(1390533207))
                shape.SetZOrder(int.Parse(currentHandle, NumberStyles.HexNumber));

            // A shape without points is dropped before any placement.
            if (shape.GetPointSet().Count == 0)
                return;

            if (explodeBlocks)
            {
                for (int index = 0; index < shape.GetPointSet().Count; index++)
                {
                    Point3D vertex = shape.GetPointSet()[index];
                    shape.GetPointSet()[index] = new Point3D(vertex.X, vertex.Y, 0d);
                }
            }

            // A shape whose color differs from its layer's color is disabled.
            if (currentColor != layer.FillColor)
                shape.SetEnabled(false);

            // A one-point shape is placed only for ConnectorShape, BallNode, ArcShape2 and
            // TextElement; a path or spline with exactly two points is replaced by a SweepShape
            // holding the same points.
            if (shape.GetPointSet().Count == 1)
            {
                if (shape is ConnectorShape || shape is BallNode || shape is ArcShape2 || shape is TextElement)
                    AddToLayer(shape, layer);
            }
            else if (shape.GetPointSet().Count == 2 && (shape is PathShape || shape is SplineCurve))
            {
                SweepShape line = new SweepShape(StringDecoder.DecodeString2(417595552), bufferManager, true);
                line.GetPointSet().AddRange(shape.GetPointSet());
                shape = line;
                AddToLayer(shape, layer);
            }
            else if (shape is SweepShape)
            {
                // A SweepShape with opacity above 0 is placed as is; otherwise it is kept only
                // when dimensions are included, as a ConnectorShape at its first point.
                if (((SweepShape)shape).GetOpacity() > 0d)
                {
                    AddToLayer(shape, layer);
                }
                else if (includeDimensions)
                {
                    ConnectorShape point = new ConnectorShape(shape.GetName(), bufferManager, true);
                    point.SetFillColor(shape.GetFillColor());
                    point.AddPoint2(shape.GetPointSet().First());
                    AddToLayer(point, layer);
                }
            }
            else
            {
                AddToLayer(shape, layer);
            }

            // The current color goes to shape, which in the two-point case is the SweepShape
            // replacement.
            shape.SetFillColor(currentColor);
            lastShape = shape;
        }

        /// <summary>
        /// With groupShapes, every shape goes into its layer's group, which is created and hosted
        /// on the layer on first use; otherwise the shape is hosted on the layer directly.
        /// </summary>
        private void AddToLayer(PathNode shape, Layer3 layer)
        {
            if (groupShapes)
            {
                CompositeShape group = null;
                layerGroups.TryGetValue(layer, out group);
                if (group == null)
                {
                    group = new CompositeShape(StringDecoder.DecodeString2(417595552), bufferManager, true);
                    layerGroups[layer] = group;
                    group.ApplyHostCanvas(layer);
                }
                group.IsInitialized.Add(shape);
                return;
            }

            shape.ApplyHostCanvas(layer);
        }

        /// <summary>
        /// Picks the record's color: GetColor(-1), which is black, by default; an explicit index
        /// other than 0 and 256 wins; otherwise the index on the record's entry in Body is used
        /// when found.
        /// </summary>
        private void SetCurrentColor(Record record)
        {
            Dictionary<string, object> values = record.NumberHelper();

            currentColor = GetColor(-1);
            if (values.ContainsKey(StringDecoder.DecodeString3(1596659339)))
            {
                int colorIndex = (int)values[StringDecoder.DecodeString2(417595743)];
                // 0 and 256 are passed over so that the Body entry decides.
                if (colorIndex != 0 && colorIndex != 256)
                {
                    currentColor = GetColor((int)values[StringDecoder.DecodeText(1401822305)]);
                    return;
                }
            }

            // Each missing piece, whether Body, the lookup value, the entry or a color on the
            // entry, leaves the default black.
            if (Body == null)
                return;
            if (!values.ContainsKey(StringDecoder.DecodeText(1401822333)))
                return;

            LineRecord layerEntry = Body.FindElement((string)values[StringDecoder.DecryptString2(920046795)]);
            if (layerEntry == null)
                return;
            if (!layerEntry.GetValues().ContainsKey(StringDecoder.DecryptString2(920046890)))
                return;

            currentColor = GetColor((int)layerEntry.GetValues()[StringDecoder.DecryptString2(920046890)]);
        }

        /// <summary>
        /// Cleans a text value and reads its leading format codes into the style fields; fontName
        /// is reset first, so a text with no font code gets the fixed default.
        /// </summary>
        private string ParseText(string source)
        {
            string text = source
                .Replace(StringDecoder.DecodeText(1401822334), StringDecoder.DecodeString2(417595552))
                .Replace(StringDecoder.DecodeString2(417596076), StringDecoder.DecodeText(1401822841))
                .Replace(StringDecoder.DecodeText(1401822335), StringDecoder.DecodeString2(417595553));

            fontName = StringDecoder.DecodeString3(1596659245);
            // A string wrapped in the start and end markers loses them through TrimOuterChars and
            // TrimLastChar.
            if (text.StartsWith(StringDecoder.DecryptString(428063372)) && text.EndsWith(StringDecoder.DecryptString2(920047406)))
                text = ConversionHelpers.TrimLastChar(ConversionHelpers.TrimOuterChars(text));

            // Each turn of the loop splits off a run of codes before a marker and continues with
            // the rest of the text.
            while (text.StartsWith(StringDecoder.DecodeText(1401822823)))
            {
                string codes = ConversionHelpers.GetBeforeMarker(text, StringDecoder.DecodeString3(1596659435));
                text = ConversionHelpers.GetAfterMarkerOrOriginal(text, StringDecoder.DecryptString4(1188681057));

                // Escapes made of a marker and four hex digits become that character: the digits
                // start 3 characters after the match, so 0041 gives 'A'.
                while (text.IndexOf(StringDecoder.DecodeString2(417596079)) > -1)
                {
                    int position = text.IndexOf(StringDecoder.DecodeString4(978986382));
                    string hex = text.Substring(position + 3, 4);
                    char character = (char)int.Parse(hex, NumberStyles.HexNumber);
                    text = text.Replace(string.Concat(StringDecoder.DecodeText(1401822320), hex), character.ToString());
                }

                text = text
                    .Replace(StringDecoder.DecryptString4(1188681056), StringDecoder.DecryptString2(920046895))
                    .Replace(StringDecoder.DecryptString2(920047401), StringDecoder.DecryptString4(1188681552));

                string[] parts = ConversionHelpers.SplitByMarker(codes, StringDecoder.ResolveCachedString(1265196424));
                foreach (string part in parts)
                {
                    string code = part;
                    if (code[0] == '\\')
                        code = ConversionHelpers.SkipChars(part, 1);

                    switch (code[0])
                    {
                        case 'B':
                        case 'b':
                            bold = code[1] != '0';
                            break;
                        case 'C':
                        case 'c':
                            textColorIndex = ConversionHelpers.ToInt32Safe(ConversionHelpers.SkipChars(code, 1));
                            break;
                        case 'F':
                        case 'f':
                            fontName = ConversionHelpers.SkipChars(code, 1);
                            break;
                        case 'I':
                        case 'i':
                            italic = code[1] != '0';
                            break;
                        case 'P':
                        case 'p':
                            textHeight = ConversionHelpers.ToDoubleSafe(ConversionHelpers.SkipChars(code, 1));
                            break;
                    }
                }
            }

            return text;
        }

        /// <summary>
        /// Maps indices 1 to 9 to fixed colors; 7 and every other value, including 0, 256 and -1,
        /// give black.
        /// </summary>
        private Color GetColor(int colorIndex)
        {
            switch (colorIndex)
            {
                case 1:
                    return Colors.Red;
                case 2:
                    return Colors.Yellow;
                case 3:
                    return Colors.Green;
                case 4:
                    return Colors.Cyan;
                case 5:
                    return Colors.Blue;
                case 6:
                    return Colors.Magenta;
                case 7:
                    return Colors.Black;
                case 8:
                    return Colors.Gray;
                case 9:
                    return Colors.LightGray;
                default:
                    return Colors.Black;
            }
        }

        /// <summary>
        /// Returns text.IndexOf(value), which is the first position of value or -1 when it is
        /// absent.
        /// </summary>
        internal static int IndexOfChar(string text, char value, int key1, int key2)
        {
            return text.IndexOf(value);
        }

        /// <summary>
        /// Returns the window's Left coordinate.
        /// </summary>
        internal static double GetWindowLeft(System.Windows.Window window, int key1, int key2)
        {
            return window.Left;
        }

        /// <summary>
        /// Converts the point through its ToPoint3D method.
        /// </summary>
        internal static Point3D ToMediaPoint(PririTra.Script.Point3 point, int key1, int key2)
        {
            return point.ToPoint3D();
        }
    }
}
