/*
 * Holds a 2D drawing model that builds line, circle and arc items on the current layer, follows
 * child items as they are added, changed and removed, and keeps one bounding rectangle over them.
 * Added items of the Line, Arc, Polyline, Polygon, Rectangle and Circle kinds are collected in
 * finishedContours, and RadiusXY items are collected in renderables. The add and remove handlers
 * wire and unwire each item's Changed and Invalidated events, so that updates reach the item's
 * layer. LoadFile picks importers by file extension and times each one, while ReloadFile parses
 * through GCodeParser in two passes that yield to the message loop. After either load, the bounds
 * are recomputed, the view zooms to extents and the first item becomes current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
    public partial class ClusterBuilder : ModelBase
    {
        /// <summary>
        /// Root group handed out by GetRootGroup.
        /// </summary>
        private RimWriter entries;
        /// <summary>
        /// Flag read and written by GetSuppressRefresh and SetSuppressRefresh; both load paths
        /// clear it while importing and then restore it from savedSuppressRefresh.
        /// </summary>
        private bool needsRedraw;
        private bool savedSuppressRefresh;
        private DrawingItem lastOuter;
        /// <summary>
        /// Union of the child bounds, grown in OnChildrenAdded and fully recomputed from items
        /// after loads and in OnChildUpdated.
        /// </summary>
        private Rect bounds;
        private PathOutliner layerCutter;
        private List<PointList> pendingItems;
        private List<List<Edge>> pointGroups;
        private List<List<Edge>> lowerGroups;
        private DrawingItem activeChild;
        /// <summary>
        /// Added items of the six outline kinds; GetSelectedChildren returns this list itself, so
        /// callers see later adds and removes.
        /// </summary>
        private List<DrawingItem> finishedContours;
        /// <summary>
        /// Added items of the RadiusXY kind.
        /// </summary>
        private List<DrawingItem> renderables;

        /// <summary>
        /// Maps the 2D bounds to a flat Rect3D with Z position 0 and depth 0, taking width and
        /// height straight from bounds; an empty rectangle yields the empty bounds from
        /// MeshBuilder2 instead.
        /// </summary>
        public override System.Windows.Media.Media3D.Rect3D GetBounds3D()
        {
            if (ConfigSyncClient.IsRectEmpty(ref bounds, 970, 1009))
            {
                return MeshBuilder2.EmptyBounds(111, 14);
            }
            else
            {
                return new Rect3D(PolygonShape.RectValue(ref bounds, 424, 392), StringSplitter.RectTop(ref bounds, 891, 829), 0, bounds.Width, bounds.Height, 0);
            }
        }

        /// <summary>
        /// Returns needsRedraw; during a load it reads false.
        /// </summary>
        public bool GetSuppressRefresh()
        {
            return needsRedraw;
        }

        /// <summary>
        /// A load that is in progress overwrites this value at its end with savedSuppressRefresh.
        /// </summary>
        public void SetSuppressRefresh(bool value)
        {
            needsRedraw = value;
        }

        public RimWriter GetRootGroup()
        {
            return entries;
        }

        public DrawingItem GetActiveChild()
        {
            return activeChild;
        }

        public List<DrawingItem> GetSelectedChildren()
        {
            return finishedContours;
        }

        /// <summary>
        /// Both flags start false, and the item lists stay empty until OnChildrenAdded fills them.
        /// </summary>
        public ClusterBuilder()
        {
            needsRedraw = savedSuppressRefresh = false;
            lineColor = SubmitEventArgs.GetColor(110, 28);
            entries = new RimWriter();
            finishedContours = new List<DrawingItem>();
            renderables = new List<DrawingItem>();
        }

        protected override void RefreshBounds()
        {
            bounds = GetBounds(items);
        }

        /// <summary>
        /// Stores the two corners as two points at Z 0, then finishes the item and puts it on the
        /// current layer before returning it.
        /// </summary>
        public LineItem CreateRectangle(string name, double x1, double y1, double x2, double y2)
        {
            LineItem shape = new LineItem(name, context, true);
            shape.AddCoordinates(x1, y1, 0);
            shape.AddCoordinates(x2, y2, 0);
            shape.Finish();
            shape.Layer = GetCurrentLayer();
            return shape;
        }

        /// <summary>
        /// Only X and Y of each point are passed on, so any Z value is dropped.
        /// </summary>
        public LineItem CreateRectangleBetween(Point3D start, Point3D end)
        {
            return this.CreateRectangle(StringDecoder.DecodeString3(1540053451), start.X, start.Y, end.X, end.Y);
        }

        /// <summary>
        /// Delegates to BuildCircle under a fixed name; the Z of the center is ignored.
        /// </summary>
        public CircleShape CreateCircle(Point3D center, double radius)
        {
            return this.BuildCircle(StringDecoder.DecodeString(540082149), center.X, center.Y, radius);
        }

        /// <summary>
        /// The center becomes the single point at Z 0, and the radius is set before Finish so that
        /// finishing sees it.
        /// </summary>
        public CircleShape BuildCircle(string name, double x, double y, double radius)
        {
            CircleShape shape = new CircleShape(name, context, true);
            shape.AddCoordinates(x, y, 0);
            shape.SetRadius(radius);
            shape.Finish();
            shape.Layer = GetCurrentLayer();
            return shape;
        }

        /// <summary>
        /// Points are added as first, second, third, which differs from the parameter order, so the
        /// argument named third ends up last; Mirrored is set before Finish.
        /// </summary>
        public ArcItem CreatePolygon(Point3D first, Point3D third, Point3D second, bool mirrored)
        {
            ArcItem shape = new ArcItem(StringDecoder.DecodeString6(224054228), context, true);
            shape.AddPoint(first);
            shape.AddPoint(second);
            shape.AddPoint(third);
            shape.Mirrored = mirrored;
            shape.Finish();
            shape.Layer = GetCurrentLayer();
            return shape;
        }

        public DrawingItem WrapChild(DrawingItem item)
        {
            // A two-point item is swapped for an LineItem that holds the same points. The
            // original item is not finished, so callers must use the returned item.
            if (item.Points.Count == 2)
            {
                LineItem shape = new LineItem(StringDecoder.DecryptString(1890623625), context, true);
                shape.Points.AddRange(item.Points);
                item = shape;
            }
            // Items with any other point count are finished as they are; either way the returned
            // item is placed on the current layer.
            item.Finish();
            item.Layer = GetCurrentLayer();
            return item;
        }

        /// <summary>
        /// Hook called from OnChildrenAdded and from OnChildUpdated; its body is empty, so those
        /// calls change nothing.
        /// </summary>
        private void OnChildChanged(DrawingItem item)
        {
        }

        protected override void OnChildrenAdded(object sender, ArcEventArgs e)
        {
            base.OnChildrenAdded(sender, e);

            // Kinds outside these seven go into neither list, but they still widen the bounds and
            // get their events wired below.
            if (e.GetElement().Transform == ElementKind.Line
                || e.GetElement().Transform == ElementKind.Arc
                || e.GetElement().Transform == ElementKind.Polyline
                || e.GetElement().Transform == ElementKind.Polygon
                || e.GetElement().Transform == ElementKind.Rectangle
                || e.GetElement().Transform == ElementKind.Circle)
            {
                finishedContours.Add(e.GetElement());
            }
            else if (e.GetElement().Transform == ElementKind.RadiusXY)
            {
                renderables.Add(e.GetElement());
            }
            // For the first element the child bounds replace the field, so no earlier rectangle
            // survives; after that they are unioned in. Example: a first child at (0,0,10,5) sets
            // bounds to exactly that, and a second at (20,0,5,5) widens it to (0,0,25,5).
            if (elementCount > 1)
            {
                MotionDevice.UnionRect(ref bounds, e.GetElement().Bounds, 342, 319);
            }
            else
            {
                bounds = e.GetElement().Bounds;
            }
            elements.Add(e.GetElement());
            // Routes the child's updates to OnChildUpdated and its invalidations to
            // OnChildAttached; OnChildrenRemoved detaches these same two handlers.
            e.GetElement().Changed += new EventHandler(OnChildUpdated);
            e.GetElement().Invalidated += new EventHandler(OnChildAttached);
            this.OnChildChanged(e.GetElement());
            this.OnBoundsChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Runs on an item's Invalidated event and adds the item to its own layer, or to the
        /// current layer when it has none.
        /// </summary>
        protected override void OnChildAttached(object sender, EventArgs e)
        {
            base.OnChildAttached(sender, e);
            DrawingItem item = (DrawingItem)sender;
            if (item.Layer != null)
            {
                item.Layer.AddItem(item);
            }
            else
            {
                GetCurrentLayer().AddItem(item);
            }
        }

        /// <summary>
        /// Mirrors OnChildrenAdded by taking the item out of the list for its kind; the Contains
        /// checks skip items that were never listed.
        /// </summary>
        protected override void OnChildrenRemoved(object sender, ArcEventArgs e)
        {
            base.OnChildrenRemoved(sender, e);

            if (e.GetElement().Transform == ElementKind.Line
                || e.GetElement().Transform == ElementKind.Arc
                || e.GetElement().Transform == ElementKind.Polyline
                || e.GetElement().Transform == ElementKind.Polygon
                || e.GetElement().Transform == ElementKind.Rectangle
                || e.GetElement().Transform == ElementKind.Circle)
            {
                if (finishedContours.Contains(e.GetElement()))
                {
                    finishedContours.Remove(e.GetElement());
                }
            }
            else if (e.GetElement().Transform == ElementKind.RadiusXY)
            {
                if (renderables.Contains(e.GetElement()))
                {
                    renderables.Remove(e.GetElement());
                }
            }
            // Removing with new delegate instances works because C# delegates compare equal when
            // target and method match.
            e.GetElement().Changed -= new EventHandler(OnChildUpdated);
            e.GetElement().Invalidated -= new EventHandler(OnChildAttached);
            this.OnBoundsChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing beyond the base call unless isTracking is true. Bounds are fully rebuilt
        /// from items only when the item reports NeedsRedraw; otherwise only OnBoundsChanged is
        /// raised.
        /// </summary>
        protected override void OnChildUpdated(object sender, EventArgs e)
        {
            DrawingItem item = default(DrawingItem);
            base.OnChildUpdated(sender, e);
            if (isTracking == true)
            {
                item = (DrawingItem)sender;
                if (item.NeedsRedraw == true)
                {
                    bounds = GetBounds(items);
                    this.OnChildChanged(item);
                }
                this.OnBoundsChanged(System.EventArgs.Empty);
                // As in OnChildAttached, an item that has no layer is reported to the current layer.
                if (item.Layer != null)
                {
                    item.Layer.UpdateItem(item);
                }
                else
                {
                    GetCurrentLayer().UpdateItem(item);
                }
            }
        }

        /// <summary>
        /// The extension is compared with three strings in turn, and each match runs its own timed
        /// importer; the checks are independent rather than else-if. needsRedraw stays false while
        /// they run.
        /// </summary>
        public override void LoadFile(string path)
        {
            this.SetStatus(PathHelper2.GetFileName(path));
            this.OnLoadStarted(System.EventArgs.Empty);
            needsRedraw = false;
            if (ArcSegment.StringsEqual(VertexBufferManager2.ReadSource(PathHelper2.GetExtension(path), 329, 279), StringDecoder.DecodeString3(1540053101), 911, 1021))
            {
                this.ReportLoadTime(path);
            }
            if (ArcSegment.StringsEqual(VertexBufferManager2.ReadSource(PathHelper2.GetExtension(path), 44, 114), StringDecoder.DecodeString3(1540053102), 323, 305))
            {
                this.ReportParseTime(path);
            }
            if (ArcSegment.StringsEqual(VertexBufferManager2.ReadSource(PathHelper2.GetExtension(path), 166, 248), StringDecoder.DecodeString3(1540053103), 644, 758))
            {
                this.ReportExportTime(path);
            }
            // Restored after importing and before the bounds are rebuilt and the view zooms.
            needsRedraw = savedSuppressRefresh;
            bounds = GetBounds(items);
            this.GetView().ZoomExtents();
            // With no items, currentItem keeps whatever it held before.
            if (items.Count > 0)
            {
                currentItem = items[0];
            }
            this.OnLoadFinished();
        }

        /// <summary>
        /// Same sequence as LoadFile, but one GCodeParser pass replaces the extension dispatch and
        /// the layers are measured before bounds are taken.
        /// </summary>
        public void ReloadFile(string path)
        {
            this.SetStatus(PathHelper2.GetFileName(path));
            this.OnLoadStarted(System.EventArgs.Empty);
            needsRedraw = false;
            this.LoadWithProgress(path, drawingDocument);
            needsRedraw = savedSuppressRefresh;
            // The layers are measured before GetBounds so that bounds and ZoomExtents see the
            // measured items.
            layers.MeasureAll();
            bounds = GetBounds(items);
            this.GetView().ZoomExtents();
            if (items.Count > 0)
            {
                currentItem = items[0];
            }
            this.OnLoadFinished();
        }

        /// <summary>
        /// Times one CadLoader run in quiet mode after turning forward slashes into backslashes,
        /// then logs minutes, a second time component and milliseconds of the elapsed span.
        /// </summary>
        private void ReportLoadTime(string path)
        {
            DateTime start = CrossMarker.GetNow(159, 219);
            CadLoader loader = new CadLoader(this, context);
            path = OffsetPathBuilder.ReplaceChar(path, '/', '\\', 1008, 955);
            loader.SetQuiet(true);
            loader.LoadFile(path);
            TimeSpan elapsed = PathHelper.Subtract(CrossMarker.GetNow(90, 30), start, 597, 515);
            Logger2.Write(new object[1]
            {
                StringDecoder.DecodeString2(1906432799) + ImageAsset.GetMinutes(ref elapsed, 639, 602) + StringDecoder.Decrypt(957506151) + SecondSampleEntries.GetTimeComponent(ref elapsed, 570, 632) + StringDecoder.DecodeString2(1906432656) + elapsed.Milliseconds
            });
        }

        /// <summary>
        /// Same timing pattern as ReportLoadTime, here around PathImporter.Import.
        /// </summary>
        private void ReportParseTime(string path)
        {
            DateTime start = CrossMarker.GetNow(518, 578);
            PathImporter importer = new PathImporter(this, context);
            path = OffsetPathBuilder.ReplaceChar(path, '/', '\\', 39, 108);
            importer.Import(path);
            TimeSpan elapsed = PathHelper.Subtract(CrossMarker.GetNow(105, 45), start, 1016, 942);
            Logger2.Write(new object[1]
            {
                StringDecoder.DecodeString6(224053877) + ImageAsset.GetMinutes(ref elapsed, 84, 113) + StringDecoder.DecryptString(1890623501) + SecondSampleEntries.GetTimeComponent(ref elapsed, 977, 915) + StringDecoder.DecodeString6(224054222) + elapsed.Milliseconds
            });
        }

        /// <summary>
        /// Same timing pattern, here around SvgPathImporter.ParseSvg.
        /// </summary>
        private void ReportExportTime(string path)
        {
            DateTime start = CrossMarker.GetNow(248, 188);
            SvgPathImporter importer = new SvgPathImporter(this, context);
            path = OffsetPathBuilder.ReplaceChar(path, '/', '\\', 489, 418);
            importer.ParseSvg(path);
            TimeSpan elapsed = PathHelper.Subtract(CrossMarker.GetNow(598, 530), start, 617, 575);
            Logger2.Write(new object[1]
            {
                StringDecoder.Decrypt(957506547) + ImageAsset.GetMinutes(ref elapsed, 589, 616) + StringDecoder.DecodeString2(1906432656) + SecondSampleEntries.GetTimeComponent(ref elapsed, 956, 1022) + StringDecoder.Decrypt(957506151) + elapsed.Milliseconds
            });
        }

        /// <summary>
        /// Works in two passes: the first turns each parser view into an ItemGroup filled by
        /// ConvertFigure, and the second finishes each group, builds its geometry and puts it on
        /// the current layer. FinishLoad runs only after both passes, and then the total time is
        /// logged.
        /// </summary>
        private void LoadWithProgress(string path, DrawingDocument drawing)
        {
            int count = 0;
            DateTime start = CrossMarker.GetNow(26, 94);
            GCodeParser parser = new GCodeParser();
            this.SetStatus(StringDecoder.DecryptString(1890623839));
            parser.Load(path);
            // The progress handler is attached after Load returns, and the drawing unit is copied
            // from the parser before any figure is converted.
            parser.Changed += new EventHandler(OnLoadProgress);
            drawing.SetUnit(parser.Unit);
            List<DrawingItem> shapes = new List<DrawingItem>();
            // One tick counter is shared by both loops; whenever more than 250 ms have passed,
            // DoEvents lets the window process pending messages during long loads.
            int lastTick = Win32Api.Gdi.GetTickCount(548, 568);
            foreach (Contour contour in parser.Views)
            {
                ItemGroup composite = new ItemGroup(StringDecoder.DecodeString(540082149), context, true);
                composite.NeedsRedraw.AddRange(this.ConvertFigure(contour));
                shapes.Add(composite);
                if (Win32Api.Gdi.GetTickCount(186, 166) - lastTick > 250)
                {
                    lastTick = Win32Api.Gdi.GetTickCount(29, 1);
                    Diagnostics2.DoEvents();
                }
            }
            this.SetStatus(StringDecoder.DecodeString5(1434660807));
            // Reset so the second pass counts finished shapes from 1.
            count = 0;
            foreach (DrawingItem shape in shapes)
            {
                count++;
                shape.Finish();
                shape.InitializeGeometry();
                shape.Layer = GetCurrentLayer();
                if (Win32Api.Gdi.GetTickCount(86, 74) - lastTick > 250)
                {
                    lastTick = Win32Api.Gdi.GetTickCount(40, 52);
                    // The percentage is computed in double and truncated, e.g. 37 of 120 shapes
                    // gives 30.83 and shows 30. shapes.Count is at least 1 here because the loop
                    // body is running.
                    this.SetStatus(StringDecoder.ResolveString(1017064746) + (int)((double)count * 100 / shapes.Count) + StringDecoder.DecodeString2(1906432798));
                    Diagnostics2.DoEvents();
                }
            }
            this.FinishLoad();
            TimeSpan elapsed = PathHelper.Subtract(CrossMarker.GetNow(300, 360), start, 453, 403);
            Logger2.Write(new object[1]
            {
                StringDecoder.DecodeString4(1467999108) + ImageAsset.GetMinutes(ref elapsed, 733, 760) + StringDecoder.DecodeString5(1434660434) + elapsed.Seconds + StringDecoder.DecodeString4(1467998872) + elapsed.Milliseconds
            });
        }

        private void OnLoadProgress(object sender, EventArgs e)
        {
            GCodeParser parser = (GCodeParser)sender;
            // Reports LinesRead against CharCount as a truncated percent, e.g. 500 and 2000 give
            // 25; the cast assumes that the sender is the GCodeParser.
            this.SetStatus(StringDecoder.Decrypt(957506546) + (int)(parser.LinesRead * 100d / parser.CharCount) + StringDecoder.DecodeString5(1434660800));
        }
    }
}
