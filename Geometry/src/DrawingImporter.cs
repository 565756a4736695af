/*
 * Imports the entities of a drawing file into a LayoutState as shapes, one ElementGroup per
 * selected layer. Load lets the base class parse the file and then runs ImportEntities.
 * ImportEntities gathers layer names, asks the user which layers and options to use, and creates
 * groups with colors and dash patterns. It then passes every entity on a selected layer to
 * ImportEntity, which builds the shape for that entity kind; polylines go through ImportPolyline
 * and ImportBulge, and block inserts recurse over transformed copies of the block's entities. All
 * of these finish in AddShape and AddToGroup, which read per-entity state kept in fields (handle,
 * currentColor, text settings from ParseFormatting), so entities must be processed one at a time,
 * in order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Reads a drawing file and turns its entities into shapes of the layout.
    /// </summary>
    public class DrawingImporter : ReportDocument
    {
        /// <summary>
        /// Lazily built on the first ImportEntity call that sees a non-null kind. It maps an entity
        /// kind string to the case number of the switch in ImportEntity. It is static, so every
        /// importer instance shares the table once it exists.
        /// </summary>
        private static Dictionary<string, int> entityKinds;

        /// <summary>
        /// The layout's group collection, taken once in the constructor. Load, the chain joining
        /// and the final commit loop all iterate it.
        /// </summary>
        private ItemCollection2 groups;
        private GeometryManager geometry;
        /// <summary>
        /// Set during the second section pass of ImportEntities to the most recent TableParser
        /// section seen. Case 10 of ImportEntity looks block names up in it, so an insert only sees
        /// a block section that came before it in Sections. If none has been seen, the lookup
        /// throws, and the catch of that case logs it.
        /// </summary>
        private TableParser blockSection;
        /// <summary>
        /// Reset to zero by each Load and incremented for every ImportEntity call and every
        /// generated polyline or arc name, so generated names within one load carry distinct
        /// numbers.
        /// </summary>
        private int shapeCounter;
        /// <summary>
        /// Font name for text shapes. ParseFormatting resets it on every call and may replace it
        /// with an F code; the text cases may overwrite it again from the entity's own values.
        /// </summary>
        private string fontName;
        private bool isItalic;
        /// <summary>
        /// Set only when a formatting string carries a B code, so like isItalic it carries over to
        /// later text entities.
        /// </summary>
        private bool isBold;
        /// <summary>
        /// Text height used with a scale factor to give the font size of text shapes.
        /// </summary>
        private double textHeight;
        /// <summary>
        /// Text of the current text entity after ParseFormatting has removed its formatting codes.
        /// </summary>
        private string textValue;
        /// <summary>
        /// Color for the entity being imported, set by ApplyColor before its shape reaches
        /// AddShape, which compares it with the group color and then gives it to the shape.
        /// </summary>
        private Color currentColor;
        private LayoutState layout;
        private Shape2 lastShape;
        /// <summary>
        /// Handle of the entity being imported, read at the start of ImportEntity. AddShape tags
        /// each shape with it, so the polylines and arcs split from one entity all share that
        /// entity's handle. A block insert's recursive calls overwrite it with the handles of the
        /// copies.
        /// </summary>
        private string handle;
        /// <summary>
        /// When true, AddShape rebuilds every point of a shape with its Z set to 0 before grouping.
        /// </summary>
        private bool isCollecting;
        private bool importHeaders;
        /// <summary>
        /// Whether the two text kinds (cases 7–9) are added. It is copied from the dialog.
        /// </summary>
        private bool importTexts;
        /// <summary>
        /// Whether lines, circles, arcs, ellipses and splines are added. It is copied from the
        /// dialog.
        /// </summary>
        private bool importShapes;
        /// <summary>
        /// Whether point entities are added. AddShape also reads it to decide whether a line that
        /// fails its rotation check turns into a point or is dropped.
        /// </summary>
        private bool importPoints;
        /// <summary>
        /// When true, AddToGroup puts shapes into one composite per group instead of directly into
        /// the group. After chain joining, each group with more than one shape is also wrapped in a
        /// composite.
        /// </summary>
        private bool groupByLayer;
        /// <summary>
        /// When true, ImportEntities joins connected shapes of each group into composites after all
        /// entities are imported.
        /// </summary>
        private bool joinChains;
        /// <summary>
        /// One composite per group, created lazily by AddToGroup while groupByLayer is set. It lets
        /// later shapes of the same layer be appended to the composite that is already attached.
        /// </summary>
        private Dictionary<ElementGroup, CompositeShape> composites;
        /// <summary>
        /// Color number taken from a C formatting code, and -1 while none has been seen. Only
        /// ParseFormatting assigns it, so once a C code appears it is also used for later text
        /// entities.
        /// </summary>
        private int colorIndex = -1;

        /// <summary>
        /// Write-only switch for isCollecting. It must be set before Load to affect the shapes
        /// being added.
        /// </summary>
        public bool IsCollecting
        {
            set { isCollecting = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="layout">Layout receiving the shapes</param>
        /// <param name="geometry">Geometry manager</param>
        public DrawingImporter(LayoutState layout, GeometryManager geometry)
        {
            // The group collection is captured once here. ImportEntities later creates groups
            // through the layout, and the loops over groups rely on this collection.
            groups = layout.Groups();
            this.geometry = geometry;
            this.layout = layout;
            // Starts empty for each importer. AddToGroup fills it when groupByLayer is set.
            composites = new Dictionary<ElementGroup, CompositeShape>();
        }

        /// <summary>
        /// Loads a file and imports its entities.
        /// </summary>
        /// <param name="path">File path</param>
        public override void Load(string path)
        {
            // Times the whole load, including the time the dialog stays open, and writes the
            // elapsed time to the log at the end.
            EventRaiser stopwatch = new EventRaiser();
            stopwatch.Start();
            // The base class parses the file first. Pages and Sections, which ImportEntities
            // reads, are only filled after this call.
            base.Load(path);
            // Resetting here makes generated shape names start again from 1 for every loaded file.
            shapeCounter = 0;
            ImportEntities();
            // After import, drops the first group when it holds no shapes but other groups exist.
            // For example, a leftover first group with no shapes is removed while the imported
            // layer groups stay; a single empty group is kept.
            if (groups.Count > 1 && groups[0].Count == 0)
                layout.RemoveGroup(groups[0].GetName());
            stopwatch.Stop();
            Logger.Write(stopwatch.Elapsed());
        }

        private void ImportEntities()
        {
            // Layer names shown in the dialog come from two places: the title of every record in
            // the Pages tables, then layer values found on entities. Entity layer names are only
            // added if they are not already in the list.
            List<string> layerNames = new List<string>();
            // First source: one name per layer record, added without a duplicate check.
            foreach (RecordParser2 table in Pages.BuildNode())
            {
                foreach (RecordParser record in table.BuildNode())
                    layerNames.Add(record.Title());
            }

            // Second source: entity sections. Only SectionParser sections hold entities, so other
            // section types are skipped.
            foreach (Section section in Sections)
            {
                if (!(section is SectionParser))
                    continue;
                foreach (Document2 entity in ((SectionParser)section).BuildNode())
                {
                    // An entity adds a layer name only when it has a layer key, and only if that
                    // name is not yet listed.
                    if (entity.GetValues().ContainsKey(StringDecoder.DecryptString(65597168)))
                    {
                        string layerName = (string)EventRegistry.GetValue(entity.GetValues(), StringDecoder.DecodeString3(1419167657));
                        if (!layerNames.Contains(layerName))
                            layerNames.Add(layerName);
                    }
                }
            }

            // The dialog is modal. All import options are read from it after ShowDialog returns,
            // and they apply to the whole load.
            PageSelectionWindow dialog = new PageSelectionWindow(layerNames);
            dialog.ShowDialog();
            importHeaders = dialog.GetShowHeaders();
            importTexts = dialog.GetShowFooters();
            // IsChecked is a nullable bool. Comparing with false means an unchecked box sets the
            // owner's option flag, while a checked or indeterminate box leaves the flag as it is.
            if (dialog.KeepAllCheck.IsChecked == false)
                groups.Owner().GetOptions().SetFlag(true);
            // Comparing with true counts an indeterminate (null) check box as off.
            groupByLayer = dialog.KeepSelectionCheck.IsChecked == true;
            joinChains = dialog.KeepOrderCheck.IsChecked == true;
            importShapes = dialog.GetShowBookmarks();
            importPoints = dialog.GetShowComments();

            // Creates a group for each selected layer record, in the order of the table records,
            // and gives it the record's color and, when its line type passes the name check, a
            // dash pattern.
            foreach (RecordParser2 table in Pages.BuildNode())
            {
                foreach (RecordParser record in table.BuildNode())
                {
                    if (!dialog.GetSelectedPages().Contains(record.Title()))
                        continue;
                    ElementGroup group = layout.CreateGroup(record.Title());
                    // A record without a color entry keeps the group's default color.
                    if (record.Entries().ContainsKey(StringDecoder.DecodeString2(673209381)))
                        group.SetColor(ColorFromIndex((int)record.Entries()[StringDecoder.DecodeString5(1122166130)]));
                    // Records without a line type entry get no pattern, and neither do line types
                    // rejected by the check below.
                    if (!record.Entries().ContainsKey(StringDecoder.ResolveString3(1195819081)))
                        continue;
                    string lineTypeName = (string)record.Entries()[StringDecoder.DecodeString4(877434236)];
                    if (!Drill2.MatchesName(lineTypeName, StringDecoder.DecodeString(1266591437), 482, 453))
                        continue;
                    // Looks for the line type record whose title matches the layer's line type
                    // name in every table of Pages.
                    foreach (RecordParser2 lineTypeTable in Pages.BuildNode())
                    {
                        foreach (RecordListParser lineType in lineTypeTable.Values())
                        {
                            if (!MeshBuilder.StringEquals(lineType.Title(), lineTypeName, 868, 847))
                                continue;
                            // Single-value line types are skipped, and so are empty ones. For
                            // example, three floats give a three-entry pattern, each entry passed
                            // through FlagElement.AbsoluteValue. The last argument is true when
                            // the first float is below zero.
                            if (lineType.Floats().Length > 1 && group != null)
                            {
                                double[] pattern = new double[lineType.Floats().Length];
                                for (int i = 0; i < lineType.Floats().Length; i++)
                                    pattern[i] = FlagElement.AbsoluteValue(lineType.Floats()[i], 996, 923);
                                group.SetAnchor(new Section2(lineTypeName, pattern, lineType.Floats()[0] < 0f));
                            }
                            // Stops at the first matching line type in this table. Later tables
                            // are still searched and can set the anchor again.
                            break;
                        }
                    }
                }
            }

            // Second pass over the sections: it remembers the block section and imports entities.
            // Sections are visited in file order, so a block section must come before the entity
            // section that inserts its blocks.
            foreach (Section section in Sections)
            {
                if (section is TableParser)
                    blockSection = (TableParser)section;
                if (!(section is SectionParser))
                    continue;
                foreach (Document2 entity in ((SectionParser)section).BuildNode())
                {
                    // Entities without a layer key fall back to this default layer name. They are
                    // imported only if that name was selected in the dialog.
                    string layerName = StringDecoder.ResolveString3(1195819840);
                    if (entity.GetValues().ContainsKey(StringDecoder.DecodeString3(1419167657)))
                        layerName = (string)EventRegistry.GetValue(entity.GetValues(), StringDecoder.Decode(1825513872));
                    if (!dialog.GetSelectedPages().Contains(layerName))
                        continue;
                    // A layer that exists only on entities has no group yet, because groups were
                    // only created for layer records. The first entity on such a layer creates it.
                    ElementGroup group = layout.Groups().FindByName(layerName);
                    if (group == null)
                        group = layout.CreateGroup(layerName);
                    ImportEntity(entity, group);
                }
            }

            // Chain joining: for each group, all shapes are flattened into one list (composites
            // contribute their children and are detached), split into chains by the layout, and
            // reattached. Chains of two or more become a new composite and single shapes go back
            // on their own.
            if (joinChains)
            {
                foreach (ElementGroup group in groups)
                {
                    List<Shape2> shapes = new List<Shape2>();
                    // The group is copied into a new list because Renderer(null) detaches shapes
                    // from the group, which would change the collection while it is being
                    // enumerated.
                    foreach (Shape2 shape in new List<Shape2>(group))
                    {
                        if (shape.Layout() == ShapeKind.Composite)
                        {
                            foreach (Shape2 child in ((CompositeShape)shape).NeedsRedraw())
                                shapes.Add(child);
                            shape.Renderer(null);
                        }
                        else
                        {
                            shapes.Add(shape);
                        }
                    }

                    // SplitIntoChains decides which shapes connect. A chain of one shape is put
                    // back unchanged in the else branch below.
                    List<List<Shape2>> chains = layout.SplitIntoChains(shapes);
                    foreach (List<Shape2> chain in chains)
                    {
                        if (chain.Count > 1)
                        {
                            // Members are detached from the group before the composite that holds
                            // them is attached, so each shape is reached through the composite
                            // only.
                            foreach (Shape2 member in chain)
                                member.Renderer(null);
                            CompositeShape composite = new CompositeShape(StringDecoder.DecodeString(1266591437), geometry, true);
                            composite.NeedsRedraw().AddRange(chain);
                            composite.Renderer(group);
                        }
                        else
                        {
                            chain[0].Renderer(group);
                        }
                    }
                }

                // Only runs when chain joining also ran. It wraps every group that holds two or
                // more top-level shapes, chain composites included, into one composite. A group
                // with zero or one shape is left alone.
                if (groupByLayer)
                {
                    foreach (ElementGroup group in groups)
                    {
                        if (group.Count <= 1)
                            continue;
                        CompositeShape composite = new CompositeShape(StringDecoder.DecodeString(1266591437), geometry, true);
                        // Children are added to the composite before the shapes are detached from
                        // the group. The snapshot list again keeps the enumeration stable while
                        // shapes are removed.
                        composite.NeedsRedraw().AddRange(group);
                        foreach (Shape2 shape in new List<Shape2>(group))
                            shape.Renderer(null);
                        composite.Renderer(group);
                    }
                }
            }

            // Commit runs last, once per top-level shape of every group, after all joining and
            // wrapping. A shape regrouped later would otherwise be committed in its old place.
            foreach (ElementGroup group in groups)
            {
                foreach (Shape2 shape in group)
                    shape.Commit();
            }
        }

        /// <summary>
        /// Creates the shape for a single entity and adds it to the group.
        /// </summary>
        /// <param name="entity">Entity</param>
        /// <param name="group">Target group</param>
        private void ImportEntity(Document2 entity, ElementGroup group)
        {
            // import says whether the built shape may be added. Each case sets it from the
            // matching option, so shapes of a disabled kind are built but not added.
            bool import = false;
            Shape2 shape = null;
            // Incremented before naming so the suffix appended below is unique for this entity
            // within the load.
            shapeCounter++;
            // A missing name becomes the capitalized kind, a separator and the entity handle. The
            // handle is read first because this fallback needs it.
            string name = (string)EventRegistry.GetValue(entity.GetValues(), StringDecoder.DecodeString3(1419167665));
            handle = (string)entity.GetValues()[StringDecoder.ResolveString2(2082974166)];
            if (name == null)
                name = SyntaxColorizer.JoinThree(PathHelper.Capitalize(entity.GetKind()), StringDecoder.DecodeString(1266591520), handle, 1003, 1015);
            // Names that pass this check get the counter appended. For example, with shapeCounter
            // at 7 the name gets 7 added to its end.
            if (Drill2.MatchesName(name, StringDecoder.ResolveString(1296867103), 736, 712))
                name = CuboidModel.Concat(name, shapeCounter.ToString(), 585, 546);
            // Sets currentColor for this entity before any shape is built, because AddShape,
            // including the calls made from ImportPolyline and ImportBulge, reads it.
            ApplyColor(entity);

            string kind = entity.GetKind();
            int kindIndex;
            if (kind != null)
            {
                // Built once, on first use, from twelve kind strings mapped to 0–11. The capacity
                // 12 matches the number of entries.
                if (entityKinds == null)
                {
                    Dictionary<string, int> kinds = new Dictionary<string, int>(12);
                    kinds.Add(StringDecoder.ResolveString3(1195819711), 0);
                    kinds.Add(StringDecoder.DecodeString4(877434227), 1);
                    kinds.Add(StringDecoder.DecodeString3(1419167664), 2);
                    kinds.Add(StringDecoder.DecodeString2(673209701), 3);
                    kinds.Add(StringDecoder.DecodeString5(1122166131), 4);
                    kinds.Add(StringDecoder.ResolveString3(1195819080), 5);
                    kinds.Add(StringDecoder.DecodeString4(877434126), 6);
                    kinds.Add(StringDecoder.DecodeString3(1419167667), 7);
                    kinds.Add(StringDecoder.DecodeString2(673209702), 8);
                    kinds.Add(StringDecoder.DecodeString5(1122166100), 9);
                    kinds.Add(StringDecoder.DecodeString(1266591535), 10);
                    kinds.Add(StringDecoder.DecodeString3(1419167666), 11);
                    entityKinds = kinds;
                }

                // Kinds missing from the table leave shape null, so nothing is added for them.
                if (entityKinds.TryGetValue(kind, out kindIndex))
                {
                    switch (kindIndex)
                    {
                        // Line: two endpoints at Z 0, with missing values read as 0. import is set
                        // only after both points are added, so a failure while reading leaves
                        // import false and the line is not added.
                        case 0:
                            try
                            {
                                shape = new AngledLine(name, geometry, true);
                                shape.AddCoordinate(Normalizer.ToDouble(entity.GetValues()[StringDecoder.DecryptString(65597120)], 0d), Normalizer.ToDouble(entity.GetValues()[StringDecoder.DecryptString(65597126)], 0d), 0d);
                                shape.AddCoordinate(Normalizer.ToDouble(entity.GetValues()[StringDecoder.ResolveString3(1195819083)], 0d), Normalizer.ToDouble(entity.GetValues()[StringDecoder.ResolveString3(1195819965)], 0d), 0d);
                                import = importShapes;
                            }
                            catch (Exception ex)
                            {
                                Logger.Write(CuboidModel.Concat(StringDecoder.DecodeString(1266591534), TextEditor2.GetMessage(ex, 132, 227), 553, 578));
                            }
                            break;

                        // Point: a single coordinate, added only when point import is enabled. If
                        // reading fails, import stays false.
                        case 1:
                            try
                            {
                                shape = new Connector2(name, geometry, true);
                                shape.AddCoordinate(Normalizer.ToDouble(entity.GetValues()[StringDecoder.DecodeString5(1122166087)], 0d), Normalizer.ToDouble(entity.GetValues()[StringDecoder.DecodeString5(1122166082)], 0d), 0d);
                                import = importPoints;
                            }
                            catch (Exception ex)
                            {
                                Logger.Write(CuboidModel.Concat(StringDecoder.ResolveString3(1195819082), TextEditor2.GetMessage(ex, 44, 75), 493, 390));
                            }
                            break;

                        // Circle: import is set before the values are read, so if reading the
                        // radius throws, the circle with only its center is still passed on. It
                        // carries one point, which AddShape accepts for RoundHandle.
                        case 2:
                            try
                            {
                                import = importShapes;
                                RoundHandle circle = new RoundHandle(name, geometry, true);
                                shape = circle;
                                circle.AddCoordinate(Normalizer.ToDouble(entity.GetValues()[StringDecoder.DecodeString3(1419166797)], 0d), Normalizer.ToDouble(entity.GetValues()[StringDecoder.DecodeString3(1419167650)], 0d), 0d);
                                circle.Radius = Normalizer.ToDouble(entity.GetValues()[StringDecoder.ResolveString3(1195819085)], 0d);
                            }
                            catch (Exception ex)
                            {
                                Logger.Write(CuboidModel.Concat(StringDecoder.DecodeString2(673209676), TextEditor2.GetMessage(ex, 823, 848), 335, 292));
                            }
                            break;

                        // Arc: stored as start point, center and end point, plus the radius. The
                        // angles are negated before PointOnCircle. Missing angles read as 0, and
                        // equal angles give the same start and end point.
                        case 3:
                            try
                            {
                                import = importShapes;
                                ArcShape3 arc = new ArcShape3(name, geometry, true);
                                shape = arc;
                                Point3D center = new Point3D(Normalizer.ToDouble(entity.GetValues()[StringDecoder.ResolveString3(1195819084)], 0d), Normalizer.ToDouble(entity.GetValues()[StringDecoder.ResolveString3(1195819960)], 0d), 0d);
                                // These optional values are read through EventRegistry.GetValue
                                // instead of the indexer, with 0 as the fallback for each.
                                double radius = Normalizer.ToDouble(EventRegistry.GetValue(entity.GetValues(), StringDecoder.DecodeString3(1419166796)), 0d);
                                double startAngle = Normalizer.ToDouble(EventRegistry.GetValue(entity.GetValues(), StringDecoder.DecodeString2(673209679)), 0d);
                                Point3D start = PointMath.PointOnCircle(center, -startAngle, radius);
                                double endAngle = Normalizer.ToDouble(EventRegistry.GetValue(entity.GetValues(), StringDecoder.DecodeString4(877433916)), 0d);
                                arc.AddPoint(start);
                                arc.AddPoint(center);
                                arc.AddPoint(PointMath.PointOnCircle(center, -endAngle, radius));
                                arc.Radius = radius;
                                arc.IsFlipped = false;
                            }
                            catch (Exception ex)
                            {
                                Logger.Write(CuboidModel.Concat(StringDecoder.ResolveString(1296867102), TextEditor2.GetMessage(ex, 732, 699), 439, 476));
                            }
                            break;

                        // Ellipse: the axis end is stored relative to the center, so the center is
                        // added to it. For example, center (10, 5) and axis (3, 4) give axisEnd
                        // (13, 9) at distance 5, so majorAxis is 10. A ratio of 0.5 then gives
                        // minorAxis 5.
                        case 4:
                            try
                            {
                                import = importShapes;
                                ArcShape2 ellipse = new ArcShape2(name, geometry, true);
                                shape = ellipse;
                                Point3D center = new Point3D(Normalizer.ToDouble(entity.GetValues()[StringDecoder.Decode(1825513888)], 0d), Normalizer.ToDouble(entity.GetValues()[StringDecoder.Decode(1825513919)], 0d), 0d);
                                ellipse.AddPoint(center);
                                if (MeshBuilder.StringEquals((string)entity.GetValues()[StringDecoder.DecodeString2(673209704)], StringDecoder.DecodeString(1266591533), 778, 801))
                                    Logger.Mark();
                                Point3D axisEnd = new Point3D(Normalizer.ToDouble(entity.GetValues()[StringDecoder.DecodeString2(673209678)], 0d) + CoordinateReader.ReadPointX(ref center, 352, 263), Normalizer.ToDouble(entity.GetValues()[StringDecoder.DecodeString3(1419166799)], 0d) + MainWindow.ReadPointY(ref center, 445, 403), 0d);
                                double majorAxis = PointMath.Distance(center, axisEnd) * 2d;
                                double minorAxis = Normalizer.ToDouble(entity.GetValues()[StringDecoder.ResolveString2(2082974156)], 0d) * majorAxis;
                                // The minor axis goes to X and the major to Y. The axis direction
                                // becomes the rotation as 360 minus its angle.
                                ellipse.SetSizeX(minorAxis);
                                ellipse.SetSizeY(majorAxis);
                                ellipse.Opacity(360d - PointMath.AngleBetween(center, axisEnd));
                                ellipse.SetStartAngle(Normalizer.ToDouble(entity.GetValues()[StringDecoder.DecodeString5(1122166101)], 0d));
                                // A missing sweep value defaults to 2π, a full turn.
                                ellipse.SetSweepAngle(Normalizer.ToDouble(entity.GetValues()[StringDecoder.DecryptString(65597254)], 2d * Math.PI));
                            }
                            catch (Exception ex)
                            {
                                Logger.Write(CuboidModel.Concat(StringDecoder.DecodeString(1266591532), TextEditor2.GetMessage(ex, 274, 373), 967, 940));
                            }
                            break;

                        // Polylines are added inside ImportPolyline through AddShape. shape stays
                        // null here, so the add at the end of this method is skipped for them.
                        case 5:
                            try
                            {
                                import = importShapes;
                                ImportPolyline(entity, group);
                            }
                            catch (Exception ex)
                            {
                                Logger.Write(CuboidModel.Concat(StringDecoder.ResolveString3(1195819087), TextEditor2.GetMessage(ex, 480, 391), 882, 793));
                            }
                            break;

                        case 6:
                            try
                            {
                                import = importShapes;
                                ImportPolyline(entity, group);
                            }
                            catch (Exception ex)
                            {
                                Logger.Write(CuboidModel.Concat(StringDecoder.ResolveString(1296867101), TextEditor2.GetMessage(ex, 377, 286), 629, 542));
                            }
                            break;

                        // Both single-line text kinds share this case. Values are unboxed with
                        // direct casts, so a missing value or one of another boxed type throws,
                        // and the catch below logs it.
                        case 7:
                        case 8:
                            try
                            {
                                TextShape text = new TextShape(name, geometry, true);
                                shape = text;
                                // ParseFormatting runs first because it resets fontName and may
                                // set the bold, italic, font and color fields that the following
                                // lines use.
                                textValue = ParseFormatting(Normalizer.ToText(EventRegistry.GetValue(entity.GetValues(), StringDecoder.DecodeString5(1122166685))));
                                textHeight = (double)EventRegistry.GetValue(entity.GetValues(), StringDecoder.ResolveString3(1195819086));
                                text.AddCoordinate((double)entity.GetValues()[StringDecoder.DecodeString5(1122166087)], (double)EventRegistry.GetValue(entity.GetValues(), StringDecoder.ResolveString(1296867076)), 0d);
                                // The entity's own font value, when present, replaces the one from
                                // the formatting codes.
                                if (entity.GetValues().ContainsKey(StringDecoder.DecodeString3(1419167675)))
                                    fontName = (string)entity.GetValues()[StringDecoder.Decode(1825513918)];
                                text.Name(fontName);
                                // Font size is the height times a scale factor from the entity.
                                // For example, height 2.5 and factor 1.2 give 3.
                                text.SetFontSize(textHeight * (double)entity.GetValues()[StringDecoder.ResolveString3(1195819961)]);
                                text.Opacity((double)entity.GetValues()[StringDecoder.ResolveString(1296867091)]);
                                text.SetText(textValue);
                                text.SetVisible(false);

                                // Alignment codes default to 0 when absent, which maps to left and
                                // stretched, below.
                                int horizontal = 0;
                                int vertical = 0;
                                if (entity.GetValues().ContainsKey(StringDecoder.DecodeString4(877434226)))
                                    horizontal = (int)entity.GetValues()[StringDecoder.ResolveString3(1195819089)];
                                if (entity.GetValues().ContainsKey(StringDecoder.Decode(1825513917)))
                                    vertical = (int)entity.GetValues()[StringDecoder.DecodeString(1266591531)];

                                // Horizontal code 1 centers, 2 aligns right, and 4 centers both
                                // ways and forces the vertical code to 2. That makes the next
                                // switch set Center again instead of Stretch. Other values keep
                                // the default.
                                switch (horizontal)
                                {
                                    case 1:
                                        text.SetHorizontalAlignment(HorizontalAlignment.Center);
                                        break;
                                    case 2:
                                        text.SetHorizontalAlignment(HorizontalAlignment.Right);
                                        break;
                                    case 4:
                                        text.SetHorizontalAlignment(HorizontalAlignment.Center);
                                        text.SetVerticalAlignment(VerticalAlignment.Center);
                                        vertical = 2;
                                        break;
                                }

                                // Vertical codes 0–3 map to Stretch, Top, Center and Bottom. Any
                                // other value leaves the vertical alignment unchanged.
                                switch (vertical)
                                {
                                    case 0:
                                        text.SetVerticalAlignment(VerticalAlignment.Stretch);
                                        break;
                                    case 1:
                                        text.SetVerticalAlignment(VerticalAlignment.Top);
                                        break;
                                    case 2:
                                        text.SetVerticalAlignment(VerticalAlignment.Center);
                                        break;
                                    case 3:
                                        text.SetVerticalAlignment(VerticalAlignment.Bottom);
                                        break;
                                }

                                // When any alignment is set and the entity has a second anchor
                                // point, that point replaces the insertion point. For example,
                                // horizontal 1 with an alignment point moves the text to that
                                // point.
                                if ((vertical > 0 || horizontal > 0) && entity.GetValues().ContainsKey(StringDecoder.DecodeString(1266591530)))
                                    ((Shape2)text).Points2()[0] = new Point3D((double)entity.GetValues()[StringDecoder.ResolveString2(2082974147)], (double)EventRegistry.GetValue(entity.GetValues(), StringDecoder.DecodeString5(1122166102)), 0d);

                                // A C formatting code is written back into the entity's values,
                                // and ApplyColor runs again so currentColor is recomputed from the
                                // changed values.
                                if (colorIndex != -1)
                                    entity.GetValues()[StringDecoder.ResolveString2(2082973978)] = colorIndex;
                                ApplyColor(entity);
                            }
                            catch (Exception ex)
                            {
                                // import is assigned after the catch, so a text that failed
                                // partway through is still added when text import is on.
                                Logger.Write(CuboidModel.Concat(StringDecoder.ResolveString(1296867100), TextEditor2.GetMessage(ex, 149, 242), 900, 1007));
                            }
                            import = importTexts;
                            break;

                        // Multi-line text: same flow as the single-line text, but the font size is
                        // only set when the height key exists, and bold and italic come from the
                        // fields set by ParseFormatting.
                        case 9:
                            try
                            {
                                TextShape paragraph = new TextShape(name, geometry, true);
                                shape = paragraph;
                                textValue = ParseFormatting(Normalizer.ToText(EventRegistry.GetValue(entity.GetValues(), StringDecoder.ResolveString2(2082974146))));
                                textHeight = (double)EventRegistry.GetValue(entity.GetValues(), StringDecoder.ResolveString(1296866531));
                                paragraph.AddCoordinate((double)entity.GetValues()[StringDecoder.ResolveString2(2082974145)], (double)entity.GetValues()[StringDecoder.DecodeString5(1122166103)], 0d);
                                paragraph.SetText(textValue);
                                paragraph.Name(fontName);
                                if (entity.GetValues().ContainsKey(StringDecoder.ResolveString(1296866531)))
                                    paragraph.SetFontSize(textHeight * (double)entity.GetValues()[StringDecoder.DecryptString(65597138)]);
                                paragraph.SetBold(isBold);
                                paragraph.SetItalic(isItalic);
                                paragraph.Opacity((double)entity.GetValues()[StringDecoder.ResolveString3(1195819632)]);

                                // A rotation of 0 may be replaced by the angle of the direction
                                // vector. The vector is only used when it is nonzero, so direction
                                // (0, 0) keeps rotation 0.
                                if (paragraph.Opacity() == 0d)
                                {
                                    double directionX = 0d;
                                    double directionY = 0d;
                                    if (entity.GetValues().ContainsKey(StringDecoder.ResolveString(1296866530)))
                                        directionX = (double)entity.GetValues()[StringDecoder.ResolveString2(2082974144)];
                                    if (entity.GetValues().ContainsKey(StringDecoder.ResolveString3(1195819088)))
                                        directionY = (double)entity.GetValues()[StringDecoder.DecodeString5(1122166096)];
                                    if (directionX != 0d || directionY != 0d)
                                    {
                                        // ReadPointX and ReadPointY take the point by ref, so
                                        // origin is reloaded from the shape before each read. The
                                        // target is the insertion point moved by the direction
                                        // vector, and the rotation is 360 minus the angle from the
                                        // insertion point to it.
                                        Point3D origin = ((Shape2)paragraph).Points2()[0];
                                        double targetX = CoordinateReader.ReadPointX(ref origin, 784, 887) + directionX;
                                        origin = ((Shape2)paragraph).Points2()[0];
                                        Point3D target = new Point3D(targetX, MainWindow.ReadPointY(ref origin, 436, 410) + directionY, 0d);
                                        paragraph.Opacity(360d - PointMath.AngleBetween(((Shape2)paragraph).Points2()[0], target));
                                    }
                                }

                                // Attachment codes 1–9 run Left, Center, Right within each row,
                                // with rows Bottom (1–3), Center (4–6) and Top (7–9). For example,
                                // 6 gives Right and Center. A missing code or any other value
                                // keeps the default alignment.
                                int attachment = 0;
                                if (entity.GetValues().ContainsKey(StringDecoder.Decode(1825513916)))
                                    attachment = (int)entity.GetValues()[StringDecoder.DecodeString(1266591529)];

                                switch (attachment)
                                {
                                    case 1:
                                        paragraph.SetHorizontalAlignment(HorizontalAlignment.Left);
                                        paragraph.SetVerticalAlignment(VerticalAlignment.Bottom);
                                        break;
                                    case 2:
                                        paragraph.SetHorizontalAlignment(HorizontalAlignment.Center);
                                        paragraph.SetVerticalAlignment(VerticalAlignment.Bottom);
                                        break;
                                    case 3:
                                        paragraph.SetHorizontalAlignment(HorizontalAlignment.Right);
                                        paragraph.SetVerticalAlignment(VerticalAlignment.Bottom);
                                        break;
                                    case 4:
                                        paragraph.SetHorizontalAlignment(HorizontalAlignment.Left);
                                        paragraph.SetVerticalAlignment(VerticalAlignment.Center);
                                        break;
                                    case 5:
                                        paragraph.SetHorizontalAlignment(HorizontalAlignment.Center);
                                        paragraph.SetVerticalAlignment(VerticalAlignment.Center);
                                        break;
                                    case 6:
                                        paragraph.SetHorizontalAlignment(HorizontalAlignment.Right);
                                        paragraph.SetVerticalAlignment(VerticalAlignment.Center);
                                        break;
                                    case 7:
                                        paragraph.SetHorizontalAlignment(HorizontalAlignment.Left);
                                        paragraph.SetVerticalAlignment(VerticalAlignment.Top);
                                        break;
                                    case 8:
                                        paragraph.SetHorizontalAlignment(HorizontalAlignment.Center);
                                        paragraph.SetVerticalAlignment(VerticalAlignment.Top);
                                        break;
                                    case 9:
                                        paragraph.SetHorizontalAlignment(HorizontalAlignment.Right);
                                        paragraph.SetVerticalAlignment(VerticalAlignment.Top);
                                        break;
                                }

                                paragraph.SetVisible(false);
                                // As for single-line text, a pending formatting color is pushed
                                // into the entity values before the color is recomputed.
                                if (colorIndex != -1)
                                    entity.GetValues()[StringDecoder.DecodeString5(1122166130)] = colorIndex;
                                ApplyColor(entity);
                            }
                            catch (Exception ex)
                            {
                                Logger.Write(CuboidModel.Concat(StringDecoder.ResolveString3(1195819091), TextEditor2.GetMessage(ex, 388, 483), 158, 245));
                            }
                            import = importTexts;
                            break;

                        // Block insert: every entity of the named block is cloned, placed by the
                        // insert's scale, rotation and position, and imported recursively. Nothing
                        // is built for the insert itself, so shape stays null.
                        case 10:
                            try
                            {
                                double insertX = (double)entity.GetValues()[StringDecoder.DecodeString4(877434123)];
                                double insertY = (double)entity.GetValues()[StringDecoder.DecryptString(65597126)];
                                double insertZ = (double)entity.GetValues()[StringDecoder.DecodeString5(1122166097)];
                                double scaleX = (double)entity.GetValues()[StringDecoder.DecodeString(1266591543)];
                                double scaleY = (double)entity.GetValues()[StringDecoder.DecodeString3(1419166793)];
                                double scaleZ = (double)entity.GetValues()[StringDecoder.ResolveString2(2082974151)];
                                double rotation = (double)entity.GetValues()[StringDecoder.ResolveString3(1195819632)];
                                string blockName = (string)entity.GetValues()[StringDecoder.Decode(1825513915)];
                                // An unknown block name imports nothing and logs nothing.
                                if (blockSection.BuildNode().ContainsKey(blockName))
                                {
                                    foreach (Document2 blockEntity in blockSection.BuildNode()[blockName].BuildNode())
                                    {
                                        // Each block entity is cloned, so the transformed values
                                        // never change the block definition that other inserts of
                                        // the same block use.
                                        Document2 copy = blockEntity.Clone();
                                        // The insert's layer, when it has one, is copied onto each
                                        // copy, so the block contents follow the insert's layer.
                                        if (entity.GetValues().ContainsKey(StringDecoder.DecodeString4(877434125)))
                                            copy.GetValues()[StringDecoder.DecodeString(1266591519)] = entity.GetValues()[StringDecoder.DecodeString4(877434125)];
                                        if (MeshBuilder.StringEquals(copy.GetKind(), StringDecoder.DecodeString3(1419166795), 609, 586))
                                        {
                                            copy.GetValues()[StringDecoder.Decode(1825513914)] = scaleX;
                                            copy.GetValues()[StringDecoder.ResolveString2(2082974150)] = scaleY;
                                            copy.GetValues()[StringDecoder.DecodeString(1266591540)] = scaleZ;
                                            copy.GetValues()[StringDecoder.DecryptString(65597132)] = rotation;
                                        }

                                        // Gathers coordinate values of the copy into points keyed
                                        // by the key text before its coordinate suffix, so X and Y
                                        // values of the same base name merge into one Point3D. For
                                        // example, an X value and a Y value with the same base
                                        // name fill one point.
                                        Dictionary<string, Point3D> points = new Dictionary<string, Point3D>();
                                        foreach (string key in copy.GetValues().Keys)
                                        {
                                            if (!points.ContainsKey(key) && Drill2.MatchesName(key, StringDecoder.DecodeString5(1122166099), 946, 922))
                                            {
                                                if (points.ContainsKey(Normalizer.TextBefore(key, StringDecoder.ResolveString2(2082974158))))
                                                {
                                                    Point3D point = points[Normalizer.TextBefore(key, StringDecoder.DecodeString(1266591539))];
                                                    ElementGroup.SetPointX(ref point, (double)copy.GetValues()[key], 174, 151);
                                                    points[Normalizer.TextBefore(key, StringDecoder.DecodeString5(1122166099))] = point;
                                                }
                                                else
                                                {
                                                    points[Normalizer.TextBefore(key, StringDecoder.DecodeString5(1122166099))] = new Point3D((double)copy.GetValues()[key], 0d, 0d);
                                                }
                                            }
                                            if (!points.ContainsKey(key) && Drill2.MatchesName(key, StringDecoder.DecodeString(1266591538), 913, 953))
                                            {
                                                if (points.ContainsKey(Normalizer.TextBefore(key, StringDecoder.ResolveString3(1195819092))))
                                                {
                                                    Point3D point = points[Normalizer.TextBefore(key, StringDecoder.DecodeString3(1419167669))];
                                                    StateTracker.SetY(ref point, (double)copy.GetValues()[key], 859, 777);
                                                    points[Normalizer.TextBefore(key, StringDecoder.DecodeString(1266591538))] = point;
                                                }
                                                else
                                                {
                                                    points[Normalizer.TextBefore(key, StringDecoder.DecodeString(1266591538))] = new Point3D((double)copy.GetValues()[key], 0d, 0d);
                                                }
                                            }
                                        }

                                        // The transform starts as the identity and is built by the
                                        // calls for scale, rotation about Z (the Quaternion angle
                                        // is in degrees) and translation to the insertion point,
                                        // in that order.
                                        Matrix3D transform = ArcShape3.GetIdentityMatrix(374, 277);
                                        SplitScrollView.ScaleMatrix3D(ref transform, new Vector3D(scaleX, scaleY, scaleZ), 131, 143);
                                        RenderBatch.RotateMatrix(ref transform, new Quaternion(new Vector3D(0d, 0d, 1d), rotation), 186, 199);
                                        FolderBrowserEditor.TranslateMatrix(ref transform, new Vector3D(insertX, insertY, insertZ), 594, 590);
                                        // Each collected point is transformed and written back
                                        // under its base name plus the coordinate suffixes,
                                        // replacing the copy's original coordinates in place.
                                        foreach (KeyValuePair<string, Point3D> entry in points)
                                        {
                                            Point3D transformed = TrailVisual.TransformPoint(entry.Value, transform, 232, 224);
                                            copy.GetValues()[CuboidModel.Concat(entry.Key, StringDecoder.DecryptString(65597139), 458, 417)] = CoordinateReader.ReadPointX(ref transformed, 325, 290);
                                            copy.GetValues()[CuboidModel.Concat(entry.Key, StringDecoder.ResolveString2(2082974148), 793, 882)] = MainWindow.ReadPointY(ref transformed, 241, 223);
                                        }

                                        // For two kinds, the insert's rotation is added to the
                                        // copy's own rotation and the absolute X scale becomes its
                                        // scale.
                                        if (MeshBuilder.StringEquals(copy.GetKind(), StringDecoder.ResolveString2(2082974267), 767, 724)
                                            || MeshBuilder.StringEquals(copy.GetKind(), StringDecoder.DecodeString2(673209670), 86, 125))
                                        {
                                            copy.GetValues()[StringDecoder.DecryptString(65597132)] = (double)copy.GetValues()[StringDecoder.ResolveString2(2082974179)] + rotation;
                                            copy.GetValues()[StringDecoder.DecodeString4(877434160)] = MeshBuilder.AbsoluteValue(scaleX, 29, 7);
                                        }
                                        // Radii are scaled by the absolute X scale only, so a
                                        // non-uniform insert scales circles and arcs by their X
                                        // factor alone.
                                        if (MeshBuilder.StringEquals(copy.GetKind(), StringDecoder.DecodeString(1266591537), 425, 386))
                                            copy.GetValues()[StringDecoder.ResolveString3(1195819085)] = (double)copy.GetValues()[StringDecoder.DecodeString4(877434228)] * MeshBuilder.AbsoluteValue(scaleX, 788, 782);
                                        if (MeshBuilder.StringEquals(copy.GetKind(), StringDecoder.DecodeString4(877434219), 460, 487))
                                        {
                                            // For this kind the angles are also reduced by the
                                            // insert rotation, together with the radius scaling.
                                            copy.GetValues()[StringDecoder.DecodeString3(1419166796)] = (double)copy.GetValues()[StringDecoder.DecodeString2(673209664)] * MeshBuilder.AbsoluteValue(scaleX, 160, 186);
                                            copy.GetValues()[StringDecoder.DecodeString2(673209679)] = (double)copy.GetValues()[StringDecoder.DecodeString5(1122166101)] - rotation;
                                            copy.GetValues()[StringDecoder.Decode(1825513897)] = (double)copy.GetValues()[StringDecoder.DecryptString(65597254)] - rotation;
                                        }

                                        // A copy that carries its own layer is imported into the
                                        // group of that name; otherwise it goes into the insert's
                                        // group. Nested inserts recurse through this same case.
                                        if (copy.GetValues().ContainsKey(StringDecoder.ResolveString3(1195819076)))
                                            ImportEntity(copy, layout.Groups().FindByName((string)copy.GetValues()[StringDecoder.Decode(1825513872)]));
                                        else
                                            ImportEntity(copy, group);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Write(string.Concat(StringDecoder.DecodeString3(1419166789), ex.Message));
                            }
                            break;

                        // Spline: Bezier is the default kind. Flag bit 8 switches it to a B-spline
                        // and bit 1 closes it. For example, flags 9 (8 | 1) give a closed
                        // B-spline.
                        case 11:
                            try
                            {
                                import = importShapes;
                                SplineCurve spline = new SplineCurve(name, geometry, true);
                                shape = spline;
                                spline.SetSplineKind(PririTra.SplineType.Bezier);
                                int flags = (int)entity.GetValues()[StringDecoder.ResolveString3(1195819075)];
                                if ((flags & 8) == 8)
                                    spline.SetSplineKind(PririTra.SplineType.BSpline);
                                // The control-point count comes from the values. Point i is read
                                // from keys built from a prefix, the index and a suffix.
                                int count = (int)EventRegistry.GetValue(entity.GetValues(), StringDecoder.DecodeString5(1122166576));
                                for (int i = 0; i < count; i++)
                                {
                                    // Y and Z are turned into invariant-culture strings and parsed
                                    // back, so a decimal point parses the same under any UI
                                    // culture.
                                    Point3D point = new Point3D(
                                        Normalizer.ToDouble(entity.GetValues()[string.Concat(StringDecoder.DecodeString(1266591389), i.ToString(), StringDecoder.Decode(1825513889))], 0d),
                                        Normalizer.ParseDouble(System.Convert.ToString(EventRegistry.GetValue(entity.GetValues(), string.Concat(StringDecoder.DecodeString5(1122166614), i.ToString(), StringDecoder.ResolveString3(1195819092))), System.Globalization.CultureInfo.InvariantCulture)),
                                        Normalizer.ParseDouble(System.Convert.ToString(EventRegistry.GetValue(entity.GetValues(), string.Concat(StringDecoder.DecodeString2(673209681), i.ToString(), StringDecoder.DecodeString5(1122166111))), System.Globalization.CultureInfo.InvariantCulture)));
                                    shape.AddPoint(point);
                                }
                                if ((flags & 1) == 1)
                                    spline.SetIsClosed(true);
                            }
                            catch (Exception ex)
                            {
                                Logger.Write(string.Concat(StringDecoder.ResolveString(1296866539), ex.Message));
                            }
                            break;
                    }
                }
            }

            // A shape is added only when it was built and its kind's option is on. Each added
            // shape moves the progress reporter one step.
            if (shape != null && import)
            {
                ProgressReporter.Step();
                AddShape(group, shape);
            }
        }

        /// <summary>
        /// Splits a polyline into straight parts and arcs for its bulged segments.
        /// </summary>
        private void ImportPolyline(Document2 entity, ElementGroup group)
        {
            // An entity with no vertex sections produces nothing.
            if (entity.GetSections().Count <= 0)
                return;

            // The name is built the same way as in ImportEntity, but the fallback uses the counter
            // instead of the handle and advances shapeCounter.
            string name = (string)EventRegistry.GetValue(entity.GetValues(), StringDecoder.DecodeString3(1419167665));
            if (name == null)
                name = SyntaxColorizer.JoinThree(entity.GetKind(), StringDecoder.ResolveString(1296867103), (shapeCounter++).ToString(), 542, 514);
            Shape2 polyline = new PolylineShape(name, geometry, true);
            // pending is true while the current polyline holds straight segments that still need
            // to be added. It is false right after a segment ended in an arc.
            bool pending = true;
            Point3D start = new Point3D((double)entity.GetSections()[0].Values()[StringDecoder.DecryptString(65597151)], (double)entity.GetSections()[0].Values()[StringDecoder.ResolveString2(2082974270)], 0d);
            Point3D end = default(Point3D);
            polyline.AddPoint(start);
            int pointCount = 1;
            double bulge = 0d;

            // A segment's bulge is stored on its first vertex, so the bulge for the segment from
            // vertex i-1 to i is read from section i-1.
            for (int i = 1; i < entity.GetSections().Count; i++)
            {
                end = new Point3D((double)entity.GetSections()[i].Values()[StringDecoder.Decode(1825513894)], (double)entity.GetSections()[i].Values()[StringDecoder.DecodeString2(673209666)], 0d);
                bulge = (double)entity.GetSections()[i - 1].Values()[StringDecoder.DecryptString(65597148)];
                // Zero bulge extends the current straight polyline by the vertex.
                if (bulge == 0d)
                {
                    polyline.AddPoint(end);
                    pointCount++;
                    pending = true;
                }
                else
                {
                    // A bulged segment first flushes a polyline that already has a segment and
                    // starts a new one at the arc's end. A polyline with only its start point has
                    // that point moved to the arc's end. For example, vertices A, B, C with bulges
                    // 0 and 0.5 give polyline A–B, an arc B–C, and a one-point polyline at C that
                    // is not added.
                    if (pointCount > 1)
                    {
                        AddShape(group, polyline);
                        name = (string)EventRegistry.GetValue(entity.GetValues(), StringDecoder.DecryptString(65597325));
                        if (name == null)
                            name = SyntaxColorizer.JoinThree(entity.GetKind(), StringDecoder.ResolveString3(1195819096), (shapeCounter++).ToString(), 31, 3);
                        polyline = new PolylineShape(name, geometry, true);
                        polyline.AddPoint(end);
                        pointCount = 1;
                    }
                    else
                    {
                        polyline.Points2()[0] = end;
                    }
                    // The arc's name comes from a separate counter-based name, while the value
                    // passed here is read from the first vertex.
                    ImportBulge(group, start, end, bulge, entity, (string)entity.GetSections()[0].Values()[StringDecoder.DecryptString(65597178)]);
                    pending = false;
                }

                // The next segment starts at this vertex whether the segment was straight or
                // bulged.
                start = end;
                // Calls Initializer.Pump every 500 vertices, for example at i = 500 and i = 1000.
                // Short polylines never reach it.
                if (i > 0 && i % 500 == 0)
                    Initializer.Pump();
            }

            // Bit 1 of the flags marks a closed polyline. The closing segment runs from the last
            // vertex back to the first, using the last vertex's bulge.
            if (((int)entity.GetValues()[StringDecoder.ResolveString3(1195819075)] & 1) == 1)
            {
                pending = true;
                end = new Point3D((double)entity.GetSections()[0].Values()[StringDecoder.DecodeString3(1419167679)], (double)entity.GetSections()[0].Values()[StringDecoder.DecodeString2(673209666)], 0d);
                bulge = (double)entity.GetSections()[entity.GetSections().Count - 1].Values()[StringDecoder.DecodeString3(1419166791)];
                if (bulge == 0d)
                {
                    polyline.AddPoint(end);
                    pointCount++;
                    pending = true;
                }
                else
                {
                    if (pointCount > 1)
                    {
                        AddShape(group, polyline);
                        name = (string)EventRegistry.GetValue(entity.GetValues(), StringDecoder.DecodeString3(1419167665));
                        if (name == null)
                            name = SyntaxColorizer.JoinThree(entity.GetKind(), StringDecoder.ResolveString(1296867103), (shapeCounter++).ToString(), 105, 117);
                        polyline = new PolylineShape(name, geometry, true);
                        polyline.AddPoint(end);
                        pointCount = 1;
                    }
                    else
                    {
                        polyline.AddPoint(end);
                    }
                    ImportBulge(group, start, end, bulge, entity, (string)entity.GetSections()[0].Values()[StringDecoder.DecodeString5(1122166129)]);
                    pending = false;
                }
            }

            // Adds the last polyline unless the final segment was an arc.
            if (pending)
                AddShape(group, polyline);
        }

        /// <summary>
        /// Creates the arc described by a bulged polyline segment.
        /// </summary>
        private void ImportBulge(ElementGroup group, Point3D start, Point3D end, double bulge, Document2 entity, string vertexHandle)
        {
            // Chord length between start and end, from the squared X and Y differences.
            double chord = ScriptPlotter.CosOrSqrt(
                (CoordinateReader.ReadPointX(ref end, 239, 136) - CoordinateReader.ReadPointX(ref start, 847, 808)) * (CoordinateReader.ReadPointX(ref end, 102, 1) - CoordinateReader.ReadPointX(ref start, 975, 936))
                + (MainWindow.ReadPointY(ref end, 148, 186) - MainWindow.ReadPointY(ref start, 768, 814)) * (MainWindow.ReadPointY(ref end, 395, 421) - MainWindow.ReadPointY(ref start, 459, 485)), 571, 598);
            double angle = AlternateItemSet.ApplyMathFunction(bulge, 648, 725) * 2d;
            // The radius is taken as an absolute value, so bulges of either sign give a positive
            // radius.
            double radius = MeshBuilder.AbsoluteValue(chord / (2d * PririTra.Script.Layer.Sine(angle, 446, 445)), 897, 923);
            // distance is how far the center lies from the chord midpoint, from radius² −
            // (chord/2)².
            double distance = ScriptPlotter.CosOrSqrt(radius * radius - chord / 2d * (chord / 2d), 65, 44);

            double direction;
            // A vertical chord would divide by zero in the slope, so it gets a fixed direction.
            // For example, start (0, 0) and end (0, 2) give +π/2, and end (0, −2) gives −π/2.
            if (CoordinateReader.ReadPointX(ref start, 647, 736).Equals(CoordinateReader.ReadPointX(ref end, 166, 193)))
            {
                if (MainWindow.ReadPointY(ref end, 379, 341) < MainWindow.ReadPointY(ref start, 659, 701))
                    direction = -Math.PI / 2d;
                else
                    direction = Math.PI / 2d;
            }
            else
            {
                // Otherwise the direction comes from the slope dy/dx. π is added when the chord
                // points toward smaller X, so the direction covers the full circle and not only
                // the right half.
                direction = AlternateItemSet.ApplyMathFunction((MainWindow.ReadPointY(ref end, 874, 836) - MainWindow.ReadPointY(ref start, 77, 99)) / (CoordinateReader.ReadPointX(ref end, 155, 252) - CoordinateReader.ReadPointX(ref start, 415, 504)), 650, 727);
                if (CoordinateReader.ReadPointX(ref end, 942, 969) < CoordinateReader.ReadPointX(ref start, 303, 328))
                    direction += Math.PI;
            }

            double offsetX;
            double offsetY;
            // The bulge chooses the side of the chord the center lies on. Bulges above 1 or
            // between −1 and 0 add the perpendicular offset, for example 2 or −0.5. Bulges from 0
            // to 1 or at most −1 subtract it, for example 0.5 or −2.
            if (bulge > 1d || (bulge < 0d && bulge > -1d))
            {
                offsetX = (CoordinateReader.ReadPointX(ref end, 17, 118) - CoordinateReader.ReadPointX(ref start, 350, 313)) / 2d + ScriptPlotter.CosOrSqrt(direction - Math.PI / 2d, 359, 267) * distance;
                offsetY = (MainWindow.ReadPointY(ref end, 757, 731) - MainWindow.ReadPointY(ref start, 845, 867)) / 2d + PririTra.Script.Layer.Sine(direction - Math.PI / 2d, 485, 486) * distance;
            }
            else
            {
                offsetX = (end.X - start.X) / 2d - Math.Cos(direction - Math.PI / 2d) * distance;
                offsetY = (end.Y - start.Y) / 2d - Math.Sin(direction - Math.PI / 2d) * distance;
            }

            // The arc is named from a fixed prefix and the counter, which advances for each bulged
            // segment.
            ArcShape3 arc = new ArcShape3(StringDecoder.DecodeString(1266591536) + (shapeCounter++).ToString(), geometry, true);
            Point3D center = new Point3D(start.X + offsetX, start.Y + offsetY, 0d);
            // Same three-point layout as arcs from ImportEntity: start point, center, end point.
            arc.AddPoint(start);
            arc.AddPoint(center);
            arc.AddPoint(end);
            // Arcs with negative bulge are flipped. A zero bulge never reaches this method because
            // ImportPolyline only calls it for nonzero values.
            arc.IsFlipped = bulge <= 0d;
            AddShape(group, arc);
        }

        /// <summary>
        /// Finishes a shape and places it into the group.
        /// </summary>
        private void AddShape(ElementGroup group, Shape2 shape)
        {
            // The tag is the handle of the entity being imported, not of the shape. When a handle
            // passes the check, it is parsed as hexadecimal into the z-index, so handle 1A gives
            // 26.
            shape.Tag(handle);
            if (Drill2.MatchesName(handle, StringDecoder.ResolveString(1296867048), 14, 41))
                shape.ZIndex(InputDialog2.ParseInt(handle, NumberStyles.HexNumber, 916, 949));
            // A shape without points is dropped after tagging. This leaves an entity that failed
            // early out of the group.
            if (shape.Points2().Count == 0)
                return;

            // Flattening rebuilds each point in place with the same X and Y and Z 0.
            if (isCollecting)
            {
                for (int i = 0; i < shape.Points2().Count; i++)
                {
                    Point3D point = shape.Points2()[i];
                    shape.Points2()[i] = new Point3D(CoordinateReader.ReadPointX(ref point, 363, 268), MainWindow.ReadPointY(ref point, 491, 453), 0d);
                }
            }

            // A shape whose color equals its group's color is marked with IsReady(false).
            if (Validator.ColorsEqual(currentColor, group.GetColor(), 245, 234))
                shape.IsReady(false);

            // One-point shapes are kept only for points, circles, ellipses and text. Any other
            // one-point shape is dropped here.
            if (shape.Points2().Count == 1)
            {
                if (shape is Connector2 || shape is RoundHandle || shape is ArcShape2 || shape is TextShape)
                    AddToGroup(shape, group);
            }
            else if (shape.Points2().Count == 2 && (shape is PolylineShape || shape is SplineCurve))
            {
                AngledLine line = new AngledLine(StringDecoder.DecodeString4(877434034), geometry, true);
                line.Points2().AddRange(shape.Points2());
                shape = line;
                AddToGroup(shape, group);
            }
            else if (shape is AngledLine)
            {
                // Lines pass on a positive Rotation() value. Otherwise they become a point at
                // their first coordinate when point import is on, or are dropped.
                if (((AngledLine)shape).Rotation() > 0d)
                {
                    AddToGroup(shape, group);
                }
                else if (importPoints)
                {
                    Connector2 point = new Connector2(shape.Name(), geometry, true);
                    point.Color(shape.Color());
                    point.AddPoint(shape.Points2().GetFirst());
                    AddToGroup(point, group);
                }
            }
            else
            {
                AddToGroup(shape, group);
            }

            // Runs for every shape that gets this far, including ones not added to any group.
            shape.Color(currentColor);
            lastShape = shape;
        }

        private void AddToGroup(Shape2 shape, ElementGroup group)
        {
            // Without layer grouping, a shape is attached to its group directly.
            if (!groupByLayer)
            {
                shape.Renderer(group);
                return;
            }

            CompositeShape composite = null;
            // The composite is created and attached on the first shape of a group. Later shapes
            // are only appended to its children, so they enter the group through that composite.
            composites.TryGetValue(group, out composite);
            if (composite == null)
            {
                composite = new CompositeShape(StringDecoder.DecodeString4(877434034), geometry, true);
                composites[group] = composite;
                composite.Renderer(group);
            }
            composite.NeedsRedraw().Add(shape);
        }

        /// <summary>
        /// Sets the current color from the entity or, by layer, from its layer record.
        /// </summary>
        private void ApplyColor(Document2 entity)
        {
            // Starts from ColorFromIndex(-1), which falls into its default case, black.
            currentColor = ColorFromIndex(-1);
            if (entity.GetValues().ContainsKey(StringDecoder.DecodeString3(1419166790)))
            {
                // Color numbers 0 and 256 are passed over, so the layer color applies. Any other
                // number is used directly, for example 5 gives blue.
                int colorNumber = (int)entity.GetValues()[StringDecoder.DecodeString4(877433921)];
                if (colorNumber != 0 && colorNumber != 256)
                {
                    currentColor = ColorFromIndex((int)entity.GetValues()[StringDecoder.ResolveString2(2082973978)]);
                    return;
                }
            }

            // Without a layer table or a layer key, the default color stays.
            if (Pages == null || !entity.GetValues().ContainsKey(StringDecoder.ResolveString2(2082974268)))
                return;
            RecordParser layerRecord = Pages.FindEntry((string)entity.GetValues()[StringDecoder.DecodeString(1266591519)]);
            // The layer's color is used when its record has one; otherwise the default stays.
            if (layerRecord != null && layerRecord.Entries().ContainsKey(StringDecoder.DecodeString(1266591447)))
                currentColor = ColorFromIndex((int)layerRecord.Entries()[StringDecoder.DecodeString(1266591447)]);
        }

        /// <summary>
        /// Removes the formatting codes from a text and applies them to the text settings.
        /// </summary>
        private string ParseFormatting(string text)
        {
            // Three replacements clean up the raw text first, and the font name is reset, so every
            // text starts from the default font.
            string result = TextFormatter.Replace(TextFormatter.Replace(TextFormatter.Replace(text, StringDecoder.ResolveString2(2082974259), StringDecoder.DecodeString4(877434034), 662, 766), StringDecoder.DecodeString4(877434221), StringDecoder.ResolveString2(2082973738), 321, 297), StringDecoder.ResolveString2(2082974258), StringDecoder.DecodeString4(877434035), 861, 821);
            fontName = StringDecoder.DecodeString3(1419167359);
            // Text passing both checks is unwrapped and unescaped before the formatting codes are
            // read.
            if (EventRaiser.ContainsText(result, StringDecoder.DecryptString(65597147), 1023, 923)
                && Drill2.MatchesName(result, StringDecoder.DecodeString(1266591550), 777, 801))
                result = Normalizer.Unescape(Normalizer.Unwrap(result));

            // Each leading formatting block is handled in turn. The loop repeats while the
            // remaining text still starts with the marker, so stacked blocks are all consumed.
            while (result.StartsWith(StringDecoder.ResolveString2(2082973748)))
            {
                // The option list is the text before the delimiter, and the text after it
                // continues.
                string formatting = Normalizer.TextBefore(result, StringDecoder.DecodeString3(1419167741));
                result = Normalizer.TextAfter(result, StringDecoder.DecodeString2(673210047));
                // Each escape is replaced by one character: the four characters that start three
                // past the escape are parsed as hex. For example, a code of 0041 becomes A. Every
                // copy of the same escape is replaced at once.
                while (DirectoryHelper.IndexOf(result, StringDecoder.DecodeString4(877434220), 258, 378) > -1)
                {
                    int index = DirectoryHelper.IndexOf(result, StringDecoder.ResolveString3(1195819098), 145, 233);
                    string code = PathOutline.SliceText(result, index + 3, 4, 818, 775);
                    char character = (char)InputDialog2.ParseInt(code, NumberStyles.HexNumber, 893, 860);
                    result = TextFormatter.Replace(result, CuboidModel.Concat(StringDecoder.ResolveString2(2082974256), code, 21, 126), character.ToString(), 406, 510);
                }
                // Two more replacements run on the remaining text after the escapes are decoded.
                result = TextFormatter.Replace(TextFormatter.Replace(result, StringDecoder.DecodeString2(673210046), StringDecoder.DecodeString(1266591437), 937, 961), StringDecoder.DecodeString(1266591549), StringDecoder.DecodeString2(673209530), 382, 278);

                // Each option's first letter, case-insensitive and after an optional leading
                // backslash, picks the setting. For example, b1 turns bold on, b0 turns it off, C3
                // sets colorIndex 3, and P2.5 sets textHeight 2.5. Unknown letters are ignored.
                foreach (string part in Normalizer.Split(formatting, StringDecoder.DecodeString5(1122166052)))
                {
                    string option = part;
                    if (CircularArc.CharAt(option, 0, 4, 53) == '\\')
                        option = Normalizer.Tail(part, 1);
                    switch (CircularArc.CharAt(option, 0, 127, 78))
                    {
                        case 'B':
                        case 'b':
                            isBold = CircularArc.CharAt(option, 1, 405, 420) != '0';
                            break;
                        case 'C':
                        case 'c':
                            colorIndex = Normalizer.ToInt(Normalizer.Tail(option, 1));
                            break;
                        case 'F':
                        case 'f':
                            fontName = Normalizer.Tail(option, 1);
                            break;
                        case 'I':
                        case 'i':
                            isItalic = option[1] != '0';
                            break;
                        case 'P':
                        case 'p':
                            textHeight = Normalizer.ParseDouble(Normalizer.Tail(option, 1));
                            break;
                    }
                }
            }
            // The result has the formatting codes removed. Their effects are left in the fields,
            // not in the returned text.
            return result;
        }

        /// <summary>
        /// Maps a color number to a color.
        /// </summary>
        private Color ColorFromIndex(int index)
        {
            // Numbers 1–4 come from helper methods, 5–9 map to fixed colors, and every other
            // number falls to black, including -1, 0 and 256.
            switch (index)
            {
                case 1:
                    return PlotSeries.PickColor(186, 172);
                case 2:
                    return ColorConverter.GetColor(959, 982);
                case 3:
                    return ConvertHelper.CreateColor(468, 414);
                case 4:
                    return ValueChangedEventArgs.MapColor(467, 446);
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
        /// Returns Control.Visible. The two int parameters do not affect the result.
        /// </summary>
        internal static bool IsControlVisible(System.Windows.Forms.Control control, int key, int check)
        {
            return control.Visible;
        }

        /// <summary>
        /// Returns the opaque RGB color for the three bytes. The two int parameters do not affect
        /// the result.
        /// </summary>
        internal static Color MakeColor(byte red, byte green, byte blue, int key, int check)
        {
            return Color.FromRgb(red, green, blue);
        }
    }
}
