/*
 * Builds CAM operations from the shapes selected in a LayoutState and draws preview lines that
 * link them in order. The Apply and Commit methods gather shapes into one pending SelectedElement.
 * That element is reused while its kind matches and replaced otherwise. GetDirty or GetPages then
 * finishes the element, checks its shape groups for gaps through ConvertToPoints, and inserts it
 * into the selected page unless gaps are found or the element's own flag holds it back. Drill
 * operations and hole caches skip the pending element and go straight into the selected page.
 * Handle-count changes, layout changes and the end of ReadState call RebuildPreview; ReadState and
 * WriteState persist the pages and PageManager.LastId as a tagged binary stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

using TORVITRO.Cam;

namespace Geometry
{
    public class CamPathBuilder : PageManager, IDisposable
    {
        /// <summary>
        /// Set by the constructor. The public methods take their own LayoutState argument, which
        /// hides this field, and RebuildPreview reaches the document through Catalog instead.
        /// </summary>
        private LayoutState doc;
        /// <summary>
        /// True only while ReadState runs. While it is set, RebuildPreview returns at once, so the
        /// load does not rebuild the preview partway through.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Starts true in the constructor and changes only through SetDirty; while false,
        /// RebuildPreview does nothing.
        /// </summary>
        private bool active;

        /// <summary>
        /// Turns preview rebuilding on or off. Passing true does not rebuild at once; the next
        /// event that calls RebuildPreview does.
        /// </summary>
        public void SetDirty(bool active)
        {
            this.active = active;
        }

        /// <summary>
        /// The same document is kept both as the base Catalog and in the field, and RebuildPreview
        /// later casts Catalog back to LayoutState.
        /// </summary>
        public CamPathBuilder(LayoutState doc)
        {
            Catalog = doc;
            this.doc = doc;
            this.active = true;
        }

        public void Commit(LayoutState doc)
        {
            // Reuses the pending element only if it is already a Section. Any other pending
            // element is dropped without being inserted, so the cast below always succeeds.
            if (SelectedElement == null || SelectedElement.Page() != OperationKind.Section)
            {
                SelectedElement = new SectionModel(Template);
            }

            SectionModel dd = (SectionModel)SelectedElement;
            dd.ApplyHandles(doc.GetSelectedShapes());

            // Clearing the selection after handing the shapes over means a second call adds only
            // newly selected shapes.
            doc.ClearSelection();
            OnInvalidated(EventArgs.Empty);
        }

        /// <summary>
        /// Creates one DrillPath per selected shape and inserts each straight into the selected
        /// page. The pending SelectedElement is not touched.
        /// </summary>
        public void AddDrillOperations(LayoutState doc, bool manual = false)
        {
            foreach (Shape2 shape in doc.GetSelectedShapes())
            {
                DrillPath drill = new DrillPath(Template);

                // Only manual calls on circles get the custom title and the SpiralOutside
                // operation; other shapes keep the defaults from the constructor.
                if (manual && shape.Layout() == ShapeKind.Circle)
                {
                    drill.Title(SyntaxColorizer.JoinThree(
                        Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167235)),
                        StringDecoder.DecodeString3(1419167315),
                        PathHelper.Combine(((SketchElement)drill).Title(), StringDecoder.DecryptString(65597236)),
                        900,
                        920));
                    drill.SetOperation(DrillOperation.SpiralOutside);
                }

                drill.SetShape(shape);

                // The tool is looked up by the selected page's tool name. If the lookup yields
                // null, the `is MillTool` test is false and the else branch runs.
                CamOperation tool = ToolLibrary.Instance.FindByName(GetSelectedPage().ToolName());

                // For plasma mill tools the operation is forced to Inside after
                // UpdateOperation(false). This replaces the SpiralOutside chosen above, even for
                // manual circles.
                if (tool is MillTool && (tool as MillTool).get_Style() == MillType.Plasma)
                {
                    drill.UpdateOperation(false);
                    drill.SetOperation(DrillOperation.Inside);
                }
                else
                {
                    drill.UpdateOperation(manual);
                }

                // The path is recalculated only after it has been inserted into the page.
                GetSelectedPage().InsertOperation(drill, true);
                drill.Recalculate();
            }

            doc.ClearSelection();
            OnInvalidated(EventArgs.Empty);
        }

        public void ApplyProfile(LayoutState doc)
        {
            // Same reuse-or-replace pattern as Commit, for the Hatch kind.
            if (SelectedElement == null || SelectedElement.Page() != OperationKind.Hatch)
            {
                SelectedElement = new HatchEntity(Template);
            }

            HatchEntity dd = (HatchEntity)SelectedElement;
            dd.ApplyHandles(doc.GetSelectedShapes());

            doc.ClearSelection();
            OnInvalidated(EventArgs.Empty);
        }

        public void ApplyFacing(LayoutState doc)
        {
            // Facing and roughing both test for the Layer kind, so either call reuses a
            // SketchLayer made by the other.
            if (SelectedElement == null || SelectedElement.Page() != OperationKind.Layer)
            {
                // Facing and roughing share the SketchLayer element type and differ only in the locked
                // flag. That flag is set only when the element is created, so a reused element
                // keeps its first setting.
                SelectedElement = new SketchLayer(Template);
                ((SketchLayer)SelectedElement).SetLocked(true);
            }

            SketchLayer dd = (SketchLayer)SelectedElement;
            dd.ApplyHandles(doc.GetSelectedShapes());

            doc.ClearSelection();
            OnInvalidated(EventArgs.Empty);
        }

        public void ApplyRoughing(LayoutState doc)
        {
            if (SelectedElement == null || SelectedElement.Page() != OperationKind.Layer)
            {
                SelectedElement = new SketchLayer(Template);
                ((SketchLayer)SelectedElement).SetLocked(false);
            }

            SketchLayer dd = (SketchLayer)SelectedElement;
            dd.ApplyHandles(doc.GetSelectedShapes());

            doc.ClearSelection();
            OnInvalidated(EventArgs.Empty);
        }

        public void ApplyThreading(LayoutState doc)
        {
            // Reuse-or-replace for the ToolPathSet kind; the cast on the next lines relies on this
            // check.
            if (SelectedElement == null || SelectedElement.Page() != OperationKind.ToolPathSet)
            {
                SelectedElement = new ToolPathSet(Template);
            }

            ToolPathSet dd = (ToolPathSet)SelectedElement;
            dd.ApplyHandles(doc.GetSelectedShapes());

            doc.ClearSelection();
            OnInvalidated(EventArgs.Empty);
        }

        public void ApplyEngraving(LayoutState doc)
        {
            // A pending element of the Script kind is reused as a DrillScript.
            if (SelectedElement == null || SelectedElement.Page() != OperationKind.Script)
            {
                SelectedElement = new DrillScript(Template);
            }

            DrillScript dd = (DrillScript)SelectedElement;
            dd.ApplyHandles(doc.GetSelectedShapes());

            doc.ClearSelection();
            OnInvalidated(EventArgs.Empty);
        }

        public void ApplyBoring(LayoutState doc)
        {
            // A pending element of the Series kind is reused as a PlotSeries.
            if (SelectedElement == null || SelectedElement.Page() != OperationKind.Series)
            {
                SelectedElement = new PlotSeries(Template);
            }

            PlotSeries dd = (PlotSeries)SelectedElement;
            dd.ApplyHandles(doc.GetSelectedShapes());

            doc.ClearSelection();
            OnInvalidated(EventArgs.Empty);
        }

        /// <summary>
        /// Wraps a whole element group in a PageCache and inserts it into the selected page
        /// directly, bypassing the pending element.
        /// </summary>
        public void AddDrillHole(ElementGroup group)
        {
            PageCache cache = new PageCache(Template);
            cache.SetItems(group);
            GetSelectedPage().InsertOperation(cache, true);
        }

        /// <summary>
        /// Drops the pending element without inserting it, so the next Apply or Commit call starts
        /// a new one.
        /// </summary>
        public void NextId()
        {
            SelectedElement = null;
        }

        /// <summary>
        /// Finishes the pending element in one of two modes; GetPages is the other. This mode
        /// passes false to NotifySelection and true to SetHiddenState. Returns the gap points from
        /// ConvertToPoints, or null for kinds that produce none.
        /// </summary>
        public List<Point3D> GetDirty()
        {
            List<Point3D> retList = null;

            if (SelectedElement != null)
            {
                // split stays true for the Script and Section kinds, and retList stays null for
                // them, so those elements are always inserted.
                bool split = true;

                RequestNamedRefresh(StringDecoder.DecodeString3(1419167300));

                if (SelectedElement.Page() == OperationKind.ToolPathSet)
                {
                    ((ToolPathSet)SelectedElement).NotifySelection(false);
                    split = !((ToolPathSet)SelectedElement).IsVisible2();
                    retList = ConvertToPoints(((ToolPathSet)SelectedElement).GetLevel());
                }

                if (SelectedElement.Page() == OperationKind.Script)
                {
                    ((DrillScript)SelectedElement).NotifySelection(false);
                }

                if (SelectedElement.Page() == OperationKind.Series)
                {
                    ((PlotSeries)SelectedElement).NotifySelection(false);
                    split = !((PlotSeries)SelectedElement).Page();
                    retList = ConvertToPoints(((PlotSeries)SelectedElement).Initialize());
                }

                if (SelectedElement.Page() == OperationKind.Hatch)
                {
                    ((HatchEntity)SelectedElement).NotifySelection(false);
                    split = !((HatchEntity)SelectedElement).Page();
                    retList = ConvertToPoints(((HatchEntity)SelectedElement).Initialize());
                }

                if (SelectedElement.Page() == OperationKind.Section)
                {
                    ((SectionModel)SelectedElement).NotifySelection(false);
                }

                // OpenLayer is handled like Layer here. The Apply methods never create an
                // OpenLayer element, though.
                if (SelectedElement.Page() == OperationKind.Layer ||
                    SelectedElement.Page() == OperationKind.OpenLayer)
                {
                    ((SketchLayer)SelectedElement).SetHiddenState(true);
                    split = !((SketchLayer)SelectedElement).Title();
                    retList = ConvertToPoints(((SketchLayer)SelectedElement).GetGroups());
                }

                // Insertion needs a selected page, so one is chosen first if none is set.
                EnsurePage();

                // A non-empty gap list blocks insertion. Example: a group whose open shapes do not
                // meet gives four points, and the element is then not inserted.
                if (split && (retList == null || retList.Count == 0))
                {
                    InsertSelectedElement();
                }

                RequestSilentRefresh();
            }

            // SelectedElement is cleared in every path, so an element that was not inserted is no
            // longer held by this builder.
            Invalidate();
            SelectedElement = null;
            return retList;
        }

        /// <summary>
        /// Mirrors GetDirty with the flags reversed: NotifySelection(true) and
        /// SetHiddenState(false). The gap check and the insertion rule are the same.
        /// </summary>
        public List<Point3D> GetPages()
        {
            List<Point3D> retList = null;

            if (SelectedElement != null)
            {
                bool split = true;

                RequestNamedRefresh(StringDecoder.DecryptString(65597238));

                if (SelectedElement.Page() == OperationKind.Hatch)
                {
                    ((HatchEntity)SelectedElement).NotifySelection(true);
                    split = !((HatchEntity)SelectedElement).Page();
                    retList = ConvertToPoints(((HatchEntity)SelectedElement).Initialize());
                }

                if (SelectedElement.Page() == OperationKind.ToolPathSet)
                {
                    ((ToolPathSet)SelectedElement).NotifySelection(true);
                    split = !((ToolPathSet)SelectedElement).IsVisible2();
                    retList = ConvertToPoints(((ToolPathSet)SelectedElement).GetLevel());
                }

                if (SelectedElement.Page() == OperationKind.Script)
                {
                    ((DrillScript)SelectedElement).NotifySelection(true);
                }

                if (SelectedElement.Page() == OperationKind.Series)
                {
                    ((PlotSeries)SelectedElement).NotifySelection(true);
                    split = !((PlotSeries)SelectedElement).Page();
                    retList = ConvertToPoints(((PlotSeries)SelectedElement).Initialize());
                }

                if (SelectedElement.Page() == OperationKind.Section)
                {
                    ((SectionModel)SelectedElement).NotifySelection(true);
                }

                if (SelectedElement.Page() == OperationKind.Layer ||
                    SelectedElement.Page() == OperationKind.OpenLayer)
                {
                    ((SketchLayer)SelectedElement).SetHiddenState(false);
                    split = !((SketchLayer)SelectedElement).Title();
                    retList = ConvertToPoints(((SketchLayer)SelectedElement).GetGroups());
                }

                EnsurePage();

                if (split && (retList == null || retList.Count == 0))
                {
                    InsertSelectedElement();
                }

                RequestSilentRefresh();
            }

            Invalidate();
            SelectedElement = null;
            return retList;
        }

        /// <summary>
        /// Tries EnsureSelectedPage first and falls back to the first page. The fallback relies on
        /// Pages holding at least one page.
        /// </summary>
        private void EnsurePage()
        {
            if (GetSelectedPage() == null)
            {
                EnsureSelectedPage();

                if (GetSelectedPage() == null)
                {
                    SetSelectedPage(Pages[0]);
                }
            }
        }

        /// <summary>
        /// Inserts the pending element as it is when it has at most one handle, or when it is a
        /// Series or ToolPathSet. Otherwise it splits the handles into connected paths and inserts
        /// one clone per path; the source element itself is not inserted in that case.
        /// </summary>
        private void InsertSelectedElement()
        {
            if (SelectedElement.Handles().Count <= 1 ||
                SelectedElement.Page() == OperationKind.Series ||
                SelectedElement.Page() == OperationKind.ToolPathSet)
            {
                // The order is insert, recalculate, then notify the page of the added operation;
                // the per-path loop below keeps the same order.
                GetSelectedPage().InsertOperation(SelectedElement, false);
                SelectedElement.Recalculate();
                GetSelectedPage().AddOperationNotify(SelectedElement);
                return;
            }

            // Stroke2 is applied to the source before cloning, so every clone is made from the
            // stroked source.
            SelectedElement.Stroke2(GetSelectedPage());
            // FindAllPaths groups the handles into chains, using the element's filled flag. Each
            // chain becomes the handle list of one clone.
            List<List<Shape2>> paths = Shape2.FindAllPaths(SelectedElement.Handles(), SelectedElement.IsFilled(), false);
            SketchElement source = SelectedElement;

            source.OnAttached();

            foreach (List<Shape2> path in paths)
            {
                SketchElement copy = source.Clone();
                copy.ApplyHandles(path);
                GetSelectedPage().InsertOperation(copy, false);
                copy.Recalculate();
                GetSelectedPage().AddOperationNotify(copy);
            }
        }

        /// <summary>
        /// Returns point pairs that mark gaps: one pair per break between consecutive open shapes,
        /// plus a pair from the group's first start to its last end when these differ. Example:
        /// lines (0,0)-(1,0) and (2,0)-(3,0) give (1,0),(2,0) and then (0,0),(3,0), four points in
        /// all.
        /// </summary>
        public List<Point3D> ConvertToPoints(List<List<Shape2>> groups)
        {
            // p keeps its value across groups, but started resets for each group, so no pair is
            // ever formed between two groups.
            Point3D p = default(Point3D);

            List<Point3D> outList = new List<Point3D>();

            foreach (List<Shape2> group in groups)
            {
                bool started = false;

                foreach (Shape2 s in group)
                {
                    // Closed shapes are skipped entirely; they neither add points nor move the end
                    // tracked in p.
                    bool closed =
                        s.Layout() == ShapeKind.Circle ||
                        s.Layout() == ShapeKind.Ellipse ||
                        s.Layout() == ShapeKind.Rectangle ||
                        s.Layout() == ShapeKind.Polygon ||
                        s.Layout() == ShapeKind.Point ||
                        (s.Layout() == ShapeKind.Polyline && (s as PolylineShape).IsClosed()) ||
                        (s.Layout() == ShapeKind.Spline && (s as SplineCurve).GetIsClosed());

                    if (!closed)
                    {
                        // The first open shape of a group has no previous end. Gaps no larger
                        // than Epsilon count as connected.
                        if (started && PointMath.Distance(s.MinPoint(), p) > CurveMath.Epsilon)
                        {
                            outList.Add(p);
                            outList.Add(s.MinPoint());
                        }

                        p = s.MaxPoint();
                        started = true;
                    }
                }

                // This closure check uses the first and last shapes even if they are closed, and
                // groups of a single shape are never checked.
                if (group.Count > 1 &&
                    PointMath.Distance(group[0].MinPoint(), group[group.Count - 1].MaxPoint()) > CurveMath.Epsilon)
                {
                    outList.Add(group[0].MinPoint());
                    outList.Add(group[group.Count - 1].MaxPoint());
                }
            }

            return outList;
        }

        /// <summary>
        /// Replaces the builder's state from a stream. The pending element and ChildCount are
        /// cleared first. disposed is held true while the data is read and reset before the single
        /// RebuildPreview at the end.
        /// </summary>
        public void ReadState(BinaryReader reader, DrillDocument document)
        {
            this.disposed = true;
            SelectedElement = null;
            ChildCount = 0;

            // Streams at or above this version hold tagged sections read in a loop; older streams
            // hold only the page list.
            if (DrillDocument.VersionNumber >= 2004u)
            {
                string s = Position3D.ReadText(reader, 351, 347);

                // Each pass reads the next tag name. A recognised tag loads either LastId or the
                // pages; for any other tag, only the next name is read.
                while (Drill2.MatchesName(s, StringDecoder.DecryptString(65597251), 402, 437))
                {
                    if (s != null)
                    {
                        if (MeshBuilder.StringEquals(s, StringDecoder.DecodeString3(1419167234), 914, 953))
                        {
                            PageManager.LastId = SmoothingFilter.ReadInt(reader, 1013, 919);
                        }
                        else if (MeshBuilder.StringEquals(s, StringDecoder.ResolveString2(2082973793), 493, 454))
                        {
                            Pages.Load(reader, document);
                        }
                    }

                    s = Position3D.ReadText(reader, 729, 733);
                }
            }
            else
            {
                Pages.Load(reader, document);
            }

            // If any pages were loaded, the first one is selected.
            if (Pages.Count > 0)
            {
                SetSelectedPage(Pages[0]);
            }

            this.disposed = false;
            RebuildPreview();
        }

        /// <summary>
        /// Writes a header tag, then the pages, then LastId as a tagged value, then a closing
        /// string; ReadState reads these in its tag loop.
        /// </summary>
        public void WriteState(BinaryWriter writer)
        {
            PageSettings2.WriteString(writer, StringDecoder.Decode(1825513508), 701, 753);
            Pages.Save(writer);
            PointSerializer.WriteTagged(writer, StringDecoder.DecodeString2(673209572), PageManager.LastId);
            writer.Write(StringDecoder.DecodeString4(877434102));
        }

        protected override void HandleCountIncreased(object sender, ElementEventArgs2 e)
        {
            base.HandleCountIncreased(sender, e);
            RebuildPreview();
        }

        /// <summary>
        /// The base handler runs only when the owner is a ToolPathSet or Series; for every other
        /// kind only the preview is rebuilt.
        /// </summary>
        protected override void HandleCountDecreased(object sender, ElementEventArgs2 e)
        {
            if (e.GetOwner().Page() == OperationKind.ToolPathSet ||
                e.GetOwner().Page() == OperationKind.Series)
            {
                base.HandleCountDecreased(sender, e);
            }

            RebuildPreview();
        }

        public override void OnLayoutChanged()
        {
            RebuildPreview();
        }

        /// <summary>
        /// Rebuilds the preview only when the named setting is true; the setting defaults to false
        /// when absent.
        /// </summary>
        public void GetCatalog()
        {
            if (FontFactory.Api.GetBool(StringDecoder.DecodeString(1266591404), false))
            {
                RebuildPreview();
            }
        }

        /// <summary>
        /// Redraws the link lines for all elements of all pages, in page order. The end point
        /// carries over from one element to the next, starting at the origin.
        /// </summary>
        private void RebuildPreview()
        {
            if (this.disposed)
            {
                return;
            }

            if (!this.active)
            {
                return;
            }

            LineRenderer2 renderer = (Catalog as LayoutState).GetController().GetLabelLayer();
            renderer.ClearAll();
            // The layer is enabled from a setting that defaults to true, but the lines are rebuilt
            // either way.
            renderer.IsEnabled = FontFactory.Api.GetBool(StringDecoder.Decode(1825513507), true);

            Point3D p = default(Point3D);

            foreach (DrillOperationList page in Pages)
            {
                foreach (SketchElement element in page)
                {
                    // OnBeforeSave and OnAfterLoad bracket each element while its path is drawn.
                    element.OnBeforeSave();
                    p = DrawElementPath(element, renderer, p);
                    element.OnAfterLoad();
                }
            }

            renderer.Upload();
        }

        /// <summary>
        /// Draws only the connecting lines and returns the new end point. Drill-like elements chain
        /// through their centers. Other elements draw a line from p to each sliced path's start and
        /// move p to that path's end. Example: p=(0,0) with paths (1,1)-(2,2) and (3,3)-(4,4) draws
        /// (0,0)-(1,1) and (2,2)-(3,3), then returns (4,4).
        /// </summary>
        private Point3D DrawElementPath(SketchElement element, LineRenderer2 renderer, Point3D p)
        {
            bool isDrill = element.Page() == OperationKind.Script;

            if (element.Page() == OperationKind.Drill)
            {
                DrillPath drill = element as DrillPath;

                // Only these six drill operations count as point-based; any other DrillPath is
                // drawn through its sliced paths.
                if (drill.Page() == DrillOperation.Target ||
                    drill.Page() == DrillOperation.Manual ||
                    drill.Page() == DrillOperation.Drilling ||
                    drill.Page() == DrillOperation.PeckDrilling ||
                    drill.Page() == DrillOperation.Tapping ||
                    drill.Page() == DrillOperation.Boring)
                {
                    isDrill = true;
                }
            }

            if (isDrill)
            {
                List<Point3D> centers = null;

                if (element is DrillScript)
                {
                    centers = (element as DrillScript).Clone();
                }

                if (element is DrillPath)
                {
                    centers = (element as DrillPath).GetCenterPoints();
                }

                foreach (Point3D center in centers)
                {
                    renderer.AddLine(p, center);
                    p = center;
                }
            }
            else
            {
                List<SegmentPath> paths = element.Slice(0d, -1d, 0d, 0d);

                foreach (SegmentPath path in paths)
                {
                    // Empty paths are skipped and leave p unchanged.
                    if (path.Count > 0)
                    {
                        renderer.AddLine(p, path.GetFirst().GetStart());
                        p = path.GetLast().GetEnd();
                    }
                }
            }

            return p;
        }

        /// <summary>
        /// Returns the native COM interface pointer held by the SlimDX object.
        /// </summary>
        internal static System.IntPtr GetComPointer(SlimDX.ComObject resource, int key1, int key2)
        {
            return resource.ComPointer;
        }

        /// <summary>
        /// Returns a Process component for the running process.
        /// </summary>
        internal static System.Diagnostics.Process GetCurrentProcess(int key1, int key2)
        {
            return System.Diagnostics.Process.GetCurrentProcess();
        }

        /// <summary>
        /// Forwards the handler to the base AddModified.
        /// </summary>
        public void AddActiveNodeChangedHandler(EventHandler value)
        {
            AddModified(value);
        }

        /// <summary>
        /// Rebuilds the preview through OnLayoutChanged, subject to the same disposed and active
        /// guards.
        /// </summary>
        public void UpdatePaths()
        {
            OnLayoutChanged();
        }

        /// <summary>
        /// Hides the base Refresh and asks for a full refresh.
        /// </summary>
        public new void Refresh()
        {
            RequestFullRefresh();
        }
    }
}
