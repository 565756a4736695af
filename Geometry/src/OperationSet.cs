/*
 * Gathers drawing items from a ClusterBuilder into one pending operation, commits that operation
 * to the active page, and keeps a line preview of all pages up to date. The Apply and Rebuild
 * methods choose or reuse the pending operation in selectedItem and hand it the builder's items.
 * They then empty the builder. GetSelection or GetIsDirty later commits that item in a disabled or
 * enabled state, unless CollectPoints finds gaps between its open items. In that case the gap
 * points are returned and nothing is added. ReadFrom and WriteTo persist the pages and
 * instanceCounter, and page events redraw the preview through RefreshPreview.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;
using TORVITRO.Cam;

namespace Geometry
{
    public class OperationSet : Document2, IDisposable
    {
        private ClusterBuilder builder;
        /// <summary>
        /// True only while ReadFrom runs, so that page events raised during deserialization do not
        /// redraw the preview over half-loaded pages.
        /// </summary>
        private bool loading;
        /// <summary>
        /// Gate for RefreshPreview; the constructor sets it to true, and SetIsDirty is the only
        /// other place that changes it.
        /// </summary>
        private bool showPreview;

        /// <summary>
        /// Despite its name, this only turns preview drawing on or off; it does not redraw, so the
        /// change shows at the next page or state event.
        /// </summary>
        public void SetIsDirty(bool show)
        {
            this.showPreview = show;
        }

        /// <summary>
        /// The source is stored as model as well, because RefreshPreview reaches the preview line
        /// batch through model's canvas view.
        /// </summary>
        public OperationSet(ClusterBuilder source)
        {
            model = source;
            this.builder = source;
            this.showPreview = true;
        }

        /// <summary>
        /// Reuses the pending operation when it is already a Contour, otherwise replaces it, so
        /// repeated calls add to one contour layer. The builder is cleared after the handoff so the
        /// same items are not passed twice, and OnActivated announces the change. The other
        /// single-kind Apply methods follow this same pattern.
        /// </summary>
        public void RebuildFrom(ClusterBuilder source)
        {
            if (selectedItem == null || selectedItem.GetModel() != OperationKind.Contour)
                selectedItem = new ContourLayer(dataSource);
            ((ContourLayer)selectedItem).SetChildren(source.GetItemList());
            source.ClearItems();
            OnActivated(EventArgs.Empty);
        }

        /// <summary>
        /// Unlike the other Apply methods, this leaves selectedItem alone: each builder item
        /// becomes its own DrillToolpath2, added straight to the active page, which must therefore
        /// exist.
        /// </summary>
        public void ApplyOperations(ClusterBuilder source, bool spiral = false)
        {
            foreach (DrawingItem group in source.GetItemList())
            {
                DrillToolpath2 DrillParas = new DrillToolpath2(dataSource);

                // With spiral set, circles get a generated name and the SpiralOutside operation;
                // other kinds keep the default operation.
                if (spiral && group.Transform == ElementKind.Circle)
                {
                    DrillParas.SetName(SplineShape.SelectString(Localizer.Creator.ToText(StringDecoder.DecodeString2(1906432731)), StringDecoder.DecodeString2(1906432659), PathHelper2.Combine(((Shape3D)DrillParas).GetName(), StringDecoder.DecodeString5(1434660462)), 720, 683));
                    DrillParas.SetOperation(DrillOperation.SpiralOutside);
                }
                DrillParas.Geometry(group);

                // The cutter is looked up by the active page's catalog name for every item; a
                // plasma cutter overrides any spiral choice with an uncentered Inside operation.
                MillCutter miller = ItemCollection2.Instance.FindByName(this.GetActivePage().CatalogName) as MillCutter;
                if (miller != null && miller.GetShapeType() == MillType.Plasma)
                {
                    DrillParas.SetCentered(false);
                    DrillParas.SetOperation(DrillOperation.Inside);
                }
                else
                    DrillParas.SetCentered(spiral);

                // The item is added before Rebuild, so it rebuilds in the context of the page it
                // now belongs to.
                this.GetActivePage().AddItem(DrillParas, true);
                DrillParas.Rebuild();
            }
            source.ClearItems();

            OnActivated(EventArgs.Empty);
        }

        /// <summary>
        /// Engraving kind maps to an ExtrudedSolid; any other pending kind is discarded and
        /// replaced.
        /// </summary>
        public void ApplyPart(ClusterBuilder source)
        {
            if (selectedItem == null || selectedItem.GetModel() != OperationKind.Engraving)
                selectedItem = new ExtrudedSolid(dataSource);
            ((ExtrudedSolid)selectedItem).SetChildren(source.GetItemList());
            source.ClearItems();
            OnActivated(EventArgs.Empty);
        }

        /// <summary>
        /// Either profile kind is reused; the enabled flag is set only on a newly created outline,
        /// so a reused pending outline keeps whatever flag it already had.
        /// </summary>
        public void ApplyAndEnable(ClusterBuilder source)
        {
            if (selectedItem == null || (selectedItem.GetModel() != OperationKind.OutsideProfile && selectedItem.GetModel() != OperationKind.InsideProfile))
            {
                OutlinePath outline = new OutlinePath(dataSource);
                selectedItem = outline;
                outline.Enabled(true);
            }

            ((OutlinePath)selectedItem).SetChildren(source.GetItemList());
            source.ClearItems();
            OnActivated(EventArgs.Empty);
        }

        /// <summary>
        /// Mirror of ApplyAndEnable, except that a newly created outline starts disabled.
        /// </summary>
        public void ApplyAndDisable(ClusterBuilder source)
        {
            if (selectedItem == null || (selectedItem.GetModel() != OperationKind.OutsideProfile && selectedItem.GetModel() != OperationKind.InsideProfile))
            {
                OutlinePath outline = new OutlinePath(dataSource);
                selectedItem = outline;
                outline.Enabled(false);
            }

            ((OutlinePath)selectedItem).SetChildren(source.GetItemList());
            source.ClearItems();
            OnActivated(EventArgs.Empty);
        }

        /// <summary>
        /// Milling kind maps to a DockingGroup.
        /// </summary>
        public void ApplyMilling(ClusterBuilder source)
        {
            if (selectedItem == null || selectedItem.GetModel() != OperationKind.Milling)
                selectedItem = new DockingGroup(dataSource);

            ((DockingGroup)selectedItem).SetChildren(source.GetItemList());
            source.ClearItems();
            OnActivated(EventArgs.Empty);
        }

        /// <summary>
        /// DrillPattern kind maps to a DrillToolpath.
        /// </summary>
        public void ApplyDrilling(ClusterBuilder source)
        {
            if (selectedItem == null || selectedItem.GetModel() != OperationKind.DrillPattern)
                selectedItem = new DrillToolpath(dataSource);

            ((DrillToolpath)selectedItem).SetChildren(source.GetItemList());
            source.ClearItems();
            OnActivated(EventArgs.Empty);
        }

        /// <summary>
        /// Pocket kind maps to a TimelineTrackGroup.
        /// </summary>
        public void ApplyPeck(ClusterBuilder source)
        {
            if (selectedItem == null || selectedItem.GetModel() != OperationKind.Pocket)
                selectedItem = new TimelineTrackGroup(dataSource);

            ((TimelineTrackGroup)selectedItem).SetChildren(source.GetItemList());
            source.ClearItems();
            OnActivated(EventArgs.Empty);
        }

        /// <summary>
        /// Bypasses the pending operation: the group is wrapped in a NodeCollection and added to
        /// the active page at once.
        /// </summary>
        public void AddOperation(ShapeGroup2 group)
        {
            NodeCollection I = new NodeCollection(dataSource);
            I.SetItems(group);
            this.GetActivePage().AddItem(I, true);
        }

        /// <summary>
        /// Drops the pending operation without adding it anywhere.
        /// </summary>
        public void NextInstanceId()
        {
            selectedItem = null;
        }

        /// <summary>
        /// Commits the pending operation in a disabled state and returns any gap points for the
        /// caller. If nothing is pending, it only calls Activate and returns null. More starts
        /// true, and each of Milling, Pocket, Engraving and the profiles may clear it through its
        /// own check. Those same kinds also collect gap points from their segment groups. The item
        /// is added to the page only when More is still true and no gaps were found. For example,
        /// an engraving whose open lines end at (1,0) and restart at (2,0) returns those points,
        /// and nothing is added.
        /// </summary>
        public List<Point3D> GetSelection()
        {
            bool More = false;
            List<List<DrawingItem>> DrillPathsGroups = null;
            List<DrawingItem> Pfad = null;
            Shape3D grestart = null;

            List<Point3D> PointsToProbe = null;

            if (selectedItem != null)
            {
                More = true;
                this.NotifyNamedChange(StringDecoder.DecodeString2(1906432652));
                if (selectedItem.GetModel() == OperationKind.Milling)
                {
                    ((DockingGroup)selectedItem).SetEnabled(false);
                    More = !((DockingGroup)selectedItem).GetCanvas();
                    PointsToProbe = CollectPoints(((DockingGroup)selectedItem).Deactivate());
                }
                if (selectedItem.GetModel() == OperationKind.DrillPattern)
                    ((DrillToolpath)selectedItem).SetEnabled(false);
                if (selectedItem.GetModel() == OperationKind.Pocket)
                {
                    ((TimelineTrackGroup)selectedItem).SetEnabled(false);
                    More = !((TimelineTrackGroup)selectedItem).IsInitialized();
                    PointsToProbe = CollectPoints(((TimelineTrackGroup)selectedItem).GetSegmentGroups());
                }
                if (selectedItem.GetModel() == OperationKind.Engraving)
                {
                    ((ExtrudedSolid)selectedItem).SetEnabled(false);
                    More = !((ExtrudedSolid)selectedItem).IsInitialized();
                    PointsToProbe = CollectPoints(((ExtrudedSolid)selectedItem).GetSegmentGroups());
                }
                if (selectedItem.GetModel() == OperationKind.Contour)
                    ((ContourLayer)selectedItem).SetEnabled(false);
                if (selectedItem.GetModel() == OperationKind.OutsideProfile ||
                    selectedItem.GetModel() == OperationKind.InsideProfile)
                {
                    ((OutlinePath)selectedItem).ApplyHidden(true);
                    More = !((OutlinePath)selectedItem).GetModel();
                    PointsToProbe = CollectPoints(((OutlinePath)selectedItem).Reset());
                }

                // Falls back to the first sheet when EnsureActivePage leaves no page; sheets must
                // then contain at least one page, or indexing throws.
                if (this.GetActivePage() == null)
                {
                    this.EnsureActivePage();
                    if (this.GetActivePage() == null)
                        this.SetActivePage(sheets[0]);
                }

                if (More && (PointsToProbe == null || PointsToProbe.Count == 0))
                {
                    // With more than one segment, and for kinds other than Pocket and Milling, the
                    // segments are split into groups, and each group becomes a separate item on
                    // the page.
                    if (selectedItem.GetSegments().Count > 1 &&
                        selectedItem.GetModel() != OperationKind.Pocket &&
                        selectedItem.GetModel() != OperationKind.Milling)
                    {
                        selectedItem.SetCanvas(this.GetActivePage());

                        // SplitIntoGroups receives the item's enabled flag, which was just set by
                        // the kind-specific branch above.
                        DrillPathsGroups = DrawingItem.SplitIntoGroups(selectedItem.GetSegments(), selectedItem.IsEnabled(), false);
                        grestart = selectedItem;
                        grestart.ResetState();
                        foreach (List<DrawingItem> path in DrillPathsGroups)
                        {
                            Pfad = path;

                            // Each group gets a fresh Shape3D from grestart.GetSegmentGroups(),
                            // and its children are replaced by that group's items.
                            Shape3D Nachfolger = grestart.GetSegmentGroups();
                            Nachfolger.SetChildren(Pfad);

                            // Each item is added to the page first, then rebuilt, then announced
                            // with NotifyItemAdded, and the same order is kept in the single-item
                            // branch.
                            this.GetActivePage().AddItem(Nachfolger, false);

                            Nachfolger.Rebuild();

                            this.GetActivePage().NotifyItemAdded(Nachfolger);
                        }
                    }
                    else
                    {
                        this.GetActivePage().AddItem(selectedItem, false);
                        selectedItem.Rebuild();
                        this.GetActivePage().NotifyItemAdded(selectedItem);
                    }
                }
                this.NotifyChange();
            }
            // Runs whether or not anything was pending, and selectedItem is always cleared, so a
            // second call commits nothing.
            this.Activate();
            selectedItem = null;
            return PointsToProbe;
        }

        /// <summary>
        /// Same commit path as GetSelection, but it enables the item, or unhides profiles, instead
        /// of disabling it. The kind checks run in a different order, which does not change the
        /// result because each kind matches only one branch.
        /// </summary>
        public List<Point3D> GetIsDirty()
        {
            bool More = false;
            List<List<DrawingItem>> DrillPathsGroups = null;
            List<DrawingItem> Pfad = null;
            Shape3D grestart = null;

            List<Point3D> PointsToProbe = null;

            if (selectedItem != null)
            {
                More = true;
                this.NotifyNamedChange(StringDecoder.DecodeString5(1434660460));
                if (selectedItem.GetModel() == OperationKind.Engraving)
                {
                    ((ExtrudedSolid)selectedItem).SetEnabled(true);
                    More = !((ExtrudedSolid)selectedItem).IsInitialized();
                    PointsToProbe = CollectPoints(((ExtrudedSolid)selectedItem).GetSegmentGroups());
                }
                if (selectedItem.GetModel() == OperationKind.Milling)
                {
                    ((DockingGroup)selectedItem).SetEnabled(true);
                    More = !((DockingGroup)selectedItem).GetCanvas();
                    PointsToProbe = CollectPoints(((DockingGroup)selectedItem).Deactivate());
                }
                if (selectedItem.GetModel() == OperationKind.DrillPattern)
                    ((DrillToolpath)selectedItem).SetEnabled(true);
                if (selectedItem.GetModel() == OperationKind.Pocket)
                {
                    ((TimelineTrackGroup)selectedItem).SetEnabled(true);
                    More = !((TimelineTrackGroup)selectedItem).IsInitialized();
                    PointsToProbe = CollectPoints(((TimelineTrackGroup)selectedItem).GetSegmentGroups());
                }
                if (selectedItem.GetModel() == OperationKind.Contour)
                    ((ContourLayer)selectedItem).SetEnabled(true);
                if (selectedItem.GetModel() == OperationKind.OutsideProfile ||
                    selectedItem.GetModel() == OperationKind.InsideProfile)
                {
                    ((OutlinePath)selectedItem).ApplyHidden(false);
                    More = !((OutlinePath)selectedItem).GetModel();
                    PointsToProbe = CollectPoints(((OutlinePath)selectedItem).Reset());
                }

                if (this.GetActivePage() == null)
                {
                    this.EnsureActivePage();
                    if (this.GetActivePage() == null)
                        this.SetActivePage(sheets[0]);
                }

                if (More && (PointsToProbe == null || PointsToProbe.Count == 0))
                {
                    if (selectedItem.GetSegments().Count > 1 &&
                        selectedItem.GetModel() != OperationKind.Pocket &&
                        selectedItem.GetModel() != OperationKind.Milling)
                    {
                        selectedItem.SetCanvas(this.GetActivePage());

                        DrillPathsGroups = DrawingItem.SplitIntoGroups(selectedItem.GetSegments(), selectedItem.IsEnabled(), false);
                        grestart = selectedItem;
                        grestart.ResetState();
                        foreach (List<DrawingItem> path in DrillPathsGroups)
                        {
                            Pfad = path;

                            Shape3D Nachfolger = grestart.GetSegmentGroups();
                            Nachfolger.SetChildren(Pfad);

                            this.GetActivePage().AddItem(Nachfolger, false);

                            Nachfolger.Rebuild();

                            this.GetActivePage().NotifyItemAdded(Nachfolger);
                        }
                    }
                    else
                    {
                        this.GetActivePage().AddItem(selectedItem, false);
                        Shape3D addedItem = selectedItem;
                        addedItem.Rebuild();
                        this.GetActivePage().NotifyItemAdded(addedItem);
                    }
                }
                this.NotifyChange();
            }
            this.Activate();
            selectedItem = null;
            return PointsToProbe;
        }

        #region Points2Probe

        /// <summary>
        /// Returns pairs of points where open items fail to chain, using each item's MinCorner as
        /// its start and MaxCorner as its end. Circles, ellipses, text, images, points and closed
        /// polylines or splines are skipped. Example: lines (0,0)-(1,0) and (2,0)-(3,0) in one path
        /// yield the gap pair (1,0),(2,0), then the open-path pair (0,0),(3,0). An empty input
        /// yields an empty list, never null.
        /// </summary>
        public List<Point3D> CollectPoints(List<List<DrawingItem>> paths)
        {
            List<DrawingItem> onepath;
            Point3D temphole = new Point3D();
            List<Point3D> PointsList = new List<Point3D>();
            foreach (List<DrawingItem> path in paths)
            {
                onepath = path;
                bool startpointAdded = false;
                foreach (DrawingItem onehole in onepath)
                {
                    bool skip = onehole.Transform == ElementKind.Circle ||
                        onehole.Transform == ElementKind.Ellipse ||
                        onehole.Transform == ElementKind.Text ||
                        onehole.Transform == ElementKind.Image ||
                        onehole.Transform == ElementKind.Point ||
                        (onehole.Transform == ElementKind.Polyline && (onehole as PolylineItem).GetIsClosed()) ||
                        (onehole.Transform == ElementKind.Spline && (onehole as SplineShape).IsClosed);

                    if (!skip)
                    {
                        // Gaps are measured against Tolerances.Epsilon, so ends closer than that
                        // count as joined.
                        if (startpointAdded && VectorMath.Distance(onehole.MinCorner, temphole) > Tolerances.Epsilon)
                        {
                            PointsList.Add(temphole);
                            PointsList.Add(onehole.MinCorner);
                        }

                        temphole = onehole.MaxCorner;
                        // Set only after an open item, so the first open item of a path is never
                        // compared with the previous path's end.
                        startpointAdded = true;
                    }
                }
                // Paths with zero or one item skip the end-to-end check; this also avoids indexing
                // an empty path.
                if (path.Count <= 1)
                    continue;

                // This check uses the path's first and last items, even if those are closed kinds
                // that the loop above skipped.
                if (VectorMath.Distance(path[0].MinCorner, path[path.Count - 1].MaxCorner) > Tolerances.Epsilon)
                {
                    PointsList.Add(path[0].MinCorner);
                    PointsList.Add(path[path.Count - 1].MaxCorner);
                }
            }
            return PointsList;
        }

        #endregion

        /// <summary>
        /// Clears the pending operation and reads the pages with preview drawing suppressed. From
        /// version 2004 on, it reads named sections in a loop until a terminating name, taking only
        /// the counter and the sheets. For other names, only the name is consumed. Older data holds
        /// the sheets alone, so instanceCounter keeps its prior value.
        /// </summary>
        public void ReadFrom(BinaryReader reader, DrawingDocument document)
        {
            string structname;
            this.loading = true;
            selectedItem = null;

            pageOffset = 0;
            if (DrawingDocument.Version >= 2004u)
            {
                structname = LineRenderer.ReadText(reader, 607, 587);
                while (Gauge.NotEquals(structname, StringDecoder.DecodeString5(1434660380), 51, 91))
                {
                    if (structname != null)
                    {
                        if (ArcSegment.StringsEqual(structname, StringDecoder.DecodeString2(1906432730), 536, 618))
                            instanceCounter = Polyline3D.ReadInteger(reader, 131, 151);
                        else if (ArcSegment.StringsEqual(structname, StringDecoder.DecodeString(540082093), 506, 392))
                            sheets.Deserialize(reader, document);
                    }
                    structname = LineRenderer.ReadText(reader, 26, 14);
                }
            }
            else
                sheets.Deserialize(reader, document);

            // The first loaded page becomes active; with no pages, the active page is left
            // unchanged.
            if (sheets.Count > 0)
                this.SetActivePage(sheets[0]);
            this.loading = false;
            // A single redraw once loading is done replaces the refreshes that were suppressed
            // during the load.
            RefreshPreview();
        }

        /// <summary>
        /// Writes a label, the sheets, the counter as a named value, and a closing string. Any
        /// change to names or layout here must be matched by ReadFrom's section loop.
        /// </summary>
        public void WriteTo(BinaryWriter writer)
        {
            RouteGenerator.WriteLabel(writer, StringDecoder.DecryptString(1890623734), 452, 456);
            sheets.Serialize(writer);
            BinaryHelper.WriteValue(writer, StringDecoder.DecodeString3(1540053396), instanceCounter);
            writer.Write(StringDecoder.ResolveString(1017064685));
        }

        protected override void IncrementPageCount(object sender, CacheEntryEventArgs e)
        {
            base.IncrementPageCount(sender, e);
            RefreshPreview();
        }

        /// <summary>
        /// Only Milling and Pocket removals reach the base handler, but every removal redraws the
        /// preview.
        /// </summary>
        protected override void DecrementPageCount(object sender, CacheEntryEventArgs e)
        {
            if (e.Shape.GetModel() == OperationKind.Milling ||
                e.Shape.GetModel() == OperationKind.Pocket)
                base.DecrementPageCount(sender, e);
            RefreshPreview();
        }

        public override void OnStateUpdated()
        {
            RefreshPreview();
        }

        /// <summary>
        /// Redraws only when a stored boolean setting is true; the setting reads as false when it
        /// is missing.
        /// </summary>
        public void GetSheets()
        {
            if (SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecryptString2(687115598), false) == false)
            {
                return;
            }
            RefreshPreview();
        }

        /// <summary>
        /// Rebuilds the whole preview. The line batch is cleared, then every item on every page is
        /// drawn in order, and the vertices are uploaded once at the end. holestart carries across
        /// items and pages, so each item's first segment links from the previous item's end. The
        /// first one starts at the default point (0,0,0). It expects model to be a ClusterBuilder
        /// whose canvas view is a SelectionCanvas.
        /// </summary>
        private void RefreshPreview()
        {
            LineBatch drillpreview;
            Point3D holestart;
            if (this.loading)
            {
                return;
            }
            if (!this.showPreview)
            {
                return;
            }
            drillpreview = ((this.model as ClusterBuilder).GetCanvasView() as SelectionCanvas).GetHint();
            drillpreview.ClearAll();
            drillpreview.SetAutoRefresh(SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecryptString(1890623735), true));
            holestart = default(Point3D);
            foreach (Toolpath AlleEigenlochgruppen in sheets)
            {
                foreach (Shape3D item in AlleEigenlochgruppen)
                {
                    // FlattenFacets runs before drawing and Reset after it, so each item is
                    // prepared only for the time it takes to draw it.
                    item.FlattenFacets();
                    holestart = this.DrawPreview(item, drillpreview, holestart);
                    item.Reset();
                }
            }
            drillpreview.UploadVertices();
        }

        /// <summary>
        /// Draws one item and returns its last point, so the next item can be linked from there.
        /// DrillPattern items, and Drilling items with a point-style operation (Target, Manual,
        /// zero, PeckDrilling, Tapping, Boring), are drawn as a chain through their points.
        /// Example: from (0,0,0), points (10,0,0) and (20,0,0) add two pairs and return (20,0,0).
        /// Other items are tessellated, and only links into each non-empty contour are added.
        /// </summary>
        private Point3D DrawPreview(Shape3D item, LineBatch drillpreview, Point3D holestart)
        {
            bool pointPath = item.GetModel() == OperationKind.DrillPattern;
            if (item.GetModel() == OperationKind.Drilling)
            {
                DrillToolpath2 drill = item as DrillToolpath2;
                if (drill.IsInitialized() == DrillOperation.Target ||
                    drill.IsInitialized() == DrillOperation.Manual ||
                    drill.IsInitialized() == 0 ||
                    drill.IsInitialized() == DrillOperation.PeckDrilling ||
                    drill.IsInitialized() == DrillOperation.Tapping ||
                    drill.IsInitialized() == DrillOperation.Boring)
                    pointPath = true;
            }

            if (pointPath)
            {
                List<Point3D> linepath = null;
                if (item is DrillToolpath)
                    linepath = (item as DrillToolpath).GetDataArray2();
                if (item is DrillToolpath2)
                    linepath = (item as DrillToolpath2).Reset();

                foreach (Point3D p in linepath)
                {
                    drillpreview.AddPointPair(holestart, p);
                    holestart = p;
                }
            }
            else
            {
                // Each non-empty contour adds one pair from the previous end to its first start,
                // and that contour's last end becomes the new start point; empty contours are
                // passed over.
                List<Contour> groupalllines = item.Tessellate(0d, -1d, 0d, 0d);
                foreach (Contour line in groupalllines)
                {
                    if (line.Count > 0)
                    {
                        drillpreview.AddPointPair(holestart, line.GetFirst().GetStart());
                        holestart = line.GetLast().GetEnd();
                    }
                }
            }
            return holestart;
        }
    }
}
