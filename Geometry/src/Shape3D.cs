/*
 * Shape3D is a base for toolpath elements. It holds a name, a color, a selection state, the scene
 * that new markers are created in, and the canvas whose project is told about rebuilds. It also
 * keeps two theme keys, each with its own list of argument values, which it exposes as indexed
 * editable properties and writes as key-tagged binary records. Protected helpers turn drawing
 * items into chained contours, order them by nearest start, add ramps and spirals in Z, and cut
 * contours at tab polygons or at a Z level. Marker helpers keep lists of traces, lead markers and
 * polygons in step with the contours and with canvas.Points. Layout and rebuild calls wrap the
 * ReloadModel hook with project selection and change notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Shape3D : IPathElement, IDisposable
    {
        /// <summary>
        /// Static and shared by every instance; the static constructor sets it to false.
        /// </summary>
        public static bool IsSuspended;
        protected OperationKind model;
        protected string name;
        protected int id;
        /// <summary>
        /// Owning toolpath. Its Project receives selection and change notifications, and its Points
        /// collection holds every marker created here. Many methods skip the canvas when it is
        /// null, but the marker builders, GetSegmentGroups and EndEdit use it without a check.
        /// </summary>
        protected Toolpath canvas;
        /// <summary>
        /// Colour chosen for the shape. New markers take this value, not displayColor.
        /// </summary>
        protected Color color;
        /// <summary>
        /// Colour actually shown: defaultColor while the shape is selected, otherwise a copy of
        /// color. SetColor and SetSelected keep the two in step.
        /// </summary>
        protected Color displayColor;
        /// <summary>
        /// Scene passed to the constructor of every trace, lead marker and polygon created here.
        /// </summary>
        protected VertexBufferManager scene;
        protected bool isSelected;
        /// <summary>
        /// Becomes true the first time any build path (ReportTiming, Refresh, RenderFrame) runs.
        /// Until then, ApplyUnitSettings skips re-layout.
        /// </summary>
        protected bool isBuilt;
        /// <summary>
        /// Set true by the constructor and false by Dispose. IsLocked and SetLocked read and write
        /// this same flag.
        /// </summary>
        protected bool isVisible;
        /// <summary>
        /// Dispose keeps pumping messages while this is true, for at most about two seconds.
        /// </summary>
        protected bool isBusy;
        /// <summary>
        /// Static value shared by all shapes; the static constructor sets it to 1.0.
        /// </summary>
        public static double Tolerance;
        protected bool canEdit;
        protected bool overLimit;
        protected bool isActive;
        /// <summary>
        /// Theme entry name looked up in ThemeList.Instance. When it matches, primaryValues holds
        /// one value per argument of that entry.
        /// </summary>
        protected string nameKey;
        /// <summary>
        /// Second theme entry name, paired with secondaryValues in the same way that nameKey is
        /// paired with primaryValues.
        /// </summary>
        protected string nameKey2;
        /// <summary>
        /// True while SetScene lays out and while Load reads. SetDirty also writes it.
        /// </summary>
        protected bool isLoading;
        /// <summary>
        /// Static and shared by all instances: Activate sets it, while Deactivate and every build
        /// path clear it.
        /// </summary>
        protected static bool initialized;
        /// <summary>
        /// Values for the arguments of the nameKey entry, kept as strings once edited or loaded.
        /// GetItem creates the array lazily.
        /// </summary>
        protected object[] primaryValues;
        /// <summary>
        /// Values for the arguments of the nameKey2 entry, handled the same way as primaryValues.
        /// </summary>
        protected object[] secondaryValues;
        protected bool isEditing;
        /// <summary>
        /// Marks that an edit changed something. EndEdit re-lays out only when it is true, and then
        /// resets it.
        /// </summary>
        protected bool editChanged;
        /// <summary>
        /// Colour shown while a shape is selected. It is shared, and the static constructor sets
        /// it.
        /// </summary>
        public static Color defaultColor;

        public static bool IsInitialized()
        {
            return initialized;
        }

        public OperationKind GetModel()
        {
            return model;
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string value)
        {
            name = value;
        }

        public Toolpath GetCanvas()
        {
            return canvas;
        }

        /// <summary>
        /// Only a real change of canvas triggers ApplyUnitSettings. That method re-lays out the
        /// shape only after it has been built once.
        /// </summary>
        public void SetCanvas(Toolpath value)
        {
            if (canvas != value)
            {
                canvas = value;
                ApplyUnitSettings();
            }
        }

        /// <summary>
        /// While the shape is selected, displayColor stays at defaultColor; the new colour shows
        /// once the shape is deselected. The canvas is refreshed on every real change.
        /// </summary>
        public void SetColor(Color value)
        {
            if (color != value)
            {
                color = value;
                if (!isSelected)
                {
                    displayColor = color;
                }
                StartAnimation();
            }
        }

        /// <summary>
        /// Selecting shows defaultColor and deselecting restores color. Setting the same value
        /// again does nothing and causes no refresh.
        /// </summary>
        public void SetSelected(bool value)
        {
            if (isSelected != value)
            {
                isSelected = value;
                if (isSelected)
                {
                    displayColor = defaultColor;
                }
                else
                {
                    displayColor = color;
                }
                StartAnimation();
            }
        }

        public virtual VertexBufferManager GetScene()
        {
            return scene;
        }

        /// <summary>
        /// isLoading is held true across the layout so code running inside ReloadModel can tell
        /// that the scene is being swapped. Unlike Load, there is no finally block, so an exception
        /// leaves the flag set.
        /// </summary>
        public virtual void SetScene(VertexBufferManager value)
        {
            scene = value;
            isLoading = true;
            UpdateLayout();
            isLoading = false;
        }

        /// <summary>
        /// Returns the flag the constructor sets true and Dispose clears.
        /// </summary>
        public bool IsLocked()
        {
            return isVisible;
        }

        public void SetLocked(bool value)
        {
            isVisible = value;
        }

        /// <summary>
        /// Writes isLoading directly; the same flag SetScene and Load raise while they work.
        /// </summary>
        public void SetDirty(bool value)
        {
            isLoading = value;
        }

        public virtual bool IsOverLimit()
        {
            return overLimit;
        }

        public virtual bool IsActive()
        {
            return isActive;
        }

        public virtual bool IsFinal()
        {
            return false;
        }

        public string GetNameKey()
        {
            return nameKey;
        }

        public string GetNameKey2()
        {
            return nameKey2;
        }

        public virtual bool CanRender()
        {
            return false;
        }

        public virtual bool SupportsEditing()
        {
            return false;
        }

        public virtual double GetDepth()
        {
            return 0.0;
        }

        public virtual bool IsReversed()
        {
            return false;
        }

        public object[] GetDataArray()
        {
            return primaryValues;
        }

        public object[] GetDataArray2()
        {
            return secondaryValues;
        }

        public virtual List<DrawingItem> GetSegments()
        {
            return new List<DrawingItem>();
        }

        public virtual bool IsEnabled()
        {
            return false;
        }

        public virtual void SetEnabled(bool value)
        {
        }

        /// <summary>
        /// The base imposes no bound and returns double.MaxValue.
        /// </summary>
        public virtual double GetMaxValue()
        {
            return double.MaxValue;
        }

        /// <summary>
        /// id starts as the hash code, so it is not assured to be unique, and Load may replace it.
        /// The initial name and both theme keys come from StringDecoder.
        /// </summary>
        public Shape3D(VertexBufferManager value)
        {
            id = GetHashCode();
            name = StringDecoder.DecryptString(1890623625);
            scene = value;
            isVisible = true;
            canEdit = true;
            nameKey = StringDecoder.DecodeString5(1434660460);
            nameKey2 = StringDecoder.DecodeString3(1540053451);
        }

        /// <summary>
        /// Clears isVisible first, then pumps UI messages with ThreadHelper.DoEvents until isBusy
        /// drops or the 2000 ms deadline on Environment.TickCount passes. The method returns either
        /// way.
        /// </summary>
        public virtual void Dispose()
        {
            isVisible = false;
            int deadline = Environment.TickCount + 2000;
            while (isBusy && deadline > Environment.TickCount)
            {
                ThreadHelper.DoEvents();
            }
        }

        public virtual void ClearSections()
        {
        }

        /// <summary>
        /// Deep copy: Clone builds a new object, then this shape's Save output is read back into it
        /// through a MemoryStream. Load overwrites id and name with this shape's values, so the
        /// clone's own id and name are captured beforehand and restored afterwards. The base Clone
        /// returns null, so only subclasses that override Clone can use this. canvas must be set,
        /// because canvas.Machine is the document Load receives.
        /// </summary>
        public Shape3D GetSegmentGroups()
        {
            Shape3D copy = Clone();
            copy.SetCanvas(canvas);
            int copyId = copy.id;
            string copyName = copy.name;
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            Save(binaryWriter);
            memoryStream.Position = 0L;
            BinaryReader binaryReader = new BinaryReader(memoryStream);
            copy.Load(binaryReader, canvas.Machine);
            binaryReader.Close();
            binaryWriter.Close();
            memoryStream.Close();
            copy.id = copyId;
            copy.name = copyName;
            return copy;
        }

        protected virtual Shape3D Clone()
        {
            return null;
        }

        public virtual void SetChildren(List<DrawingItem> items)
        {
        }

        public virtual void ResetState()
        {
        }

        /// <summary>
        /// Sets the shared initialized flag before the ResetAxes hook runs. The flag stays true
        /// until Deactivate or a build path clears it.
        /// </summary>
        public void Activate()
        {
            initialized = true;
            ResetAxes();
        }

        public static void Deactivate()
        {
            initialized = false;
        }

        protected virtual void ResetAxes()
        {
        }

        public virtual void Update()
        {
        }

        /// <summary>
        /// Shapes that have never been built skip layout. The first build sets isBuilt, and only
        /// then do canvas changes cause re-layout.
        /// </summary>
        protected virtual void ApplyUnitSettings()
        {
            if (isBuilt)
            {
                UpdateLayout();
            }
        }

        /// <summary>
        /// The shape is registered as a selected project item for the duration of the build and
        /// removed afterwards. If ReportTiming throws, the removal is skipped.
        /// </summary>
        public virtual void Rebuild()
        {
            if (canvas != null)
            {
                canvas.Project.AddSelectedItem(this);
            }
            ReportTiming();
            if (canvas != null)
            {
                canvas.Project.RemoveSelectedItem(this);
            }
        }

        /// <summary>
        /// When CanRender is true (false in the base), the work goes to Refresh. Otherwise it runs
        /// the same steps as RenderFrame inline: mark built, clear initialized, silent notify, lay
        /// out, then full notify.
        /// </summary>
        protected virtual void ReportTiming()
        {
            if (CanRender())
            {
                Refresh();
                return;
            }
            isBuilt = true;
            initialized = false;
            if (canvas != null)
            {
                canvas.Project.NotifySilentChange();
            }
            UpdateLayout();
            if (canvas != null)
            {
                canvas.Project.NotifyChange();
            }
        }

        /// <summary>
        /// Notifies around RenderFrame, which notifies again itself. So one Refresh sends
        /// NotifySilentChange twice before layout and NotifyChange twice after it.
        /// </summary>
        public virtual void Refresh()
        {
            isBuilt = true;
            initialized = false;
            if (canvas != null)
            {
                canvas.Project.NotifySilentChange();
            }
            RenderFrame();
            if (canvas != null)
            {
                canvas.Project.NotifyChange();
            }
        }

        /// <summary>
        /// The silent notice goes out before UpdateLayout and the full NotifyChange after it, so
        /// listeners see the final layout.
        /// </summary>
        protected virtual void RenderFrame()
        {
            isBuilt = true;
            initialized = false;
            if (canvas != null)
            {
                canvas.Project.NotifySilentChange();
            }
            UpdateLayout();
            if (canvas != null)
            {
                canvas.Project.NotifyChange();
            }
        }

        public virtual void UpdateToolState()
        {
        }

        /// <summary>
        /// Results are flattened across groups in order. DoEvents runs after each group so the UI
        /// keeps responding during long conversions.
        /// </summary>
        protected List<PointList> AddContours(List<List<DrawingItem>> groups)
        {
            List<PointList> list = new List<PointList>();
            foreach (List<DrawingItem> group in groups)
            {
                list.AddRange(BuildPointLists(group));
                ThreadHelper.DoEvents();
            }
            return list;
        }

        /// <summary>
        /// A single item returns its own GetStrokes list unchanged. For several items, only those
        /// with exactly one stroke take part. Each stroke adds every point but its last, and the
        /// final point of the last stroke closes the run, so a point shared at a joint is kept
        /// once. Example: strokes [A,B] and [B,C] give A, B, then C, which is [A,B,C]. Items with
        /// zero or several strokes are skipped.
        /// </summary>
        protected List<PointList> BuildPointLists(List<DrawingItem> items)
        {
            List<PointList> list;
            if (items.Count == 1)
            {
                list = items[0].GetStrokes();
                return list;
            }
            list = new List<PointList>();
            PointList points = new PointList();
            PointList lastStroke = null;
            foreach (DrawingItem item in items)
            {
                List<PointList> strokes = item.GetStrokes();
                if (strokes.Count == 1)
                {
                    lastStroke = strokes[0];
                    points.AddRange(lastStroke.GetRange(0, lastStroke.Count - 1));
                }
            }
            if (lastStroke != null)
            {
                points.Add(lastStroke[lastStroke.Count - 1]);
            }
            // Removes consecutive equal points. i-- re-tests the same position against its new
            // neighbour, so a run such as A,A,A collapses to A.
            for (int i = 0; i < points.Count - 1; i++)
            {
                if (points[i] == points[i + 1])
                {
                    points.RemoveAt(i--);
                }
            }
            list.Add(points);
            return list;
        }

        /// <summary>
        /// Returns the first candidate whose ZOrder equals the item's, or null if none matches; the
        /// order in the list decides ties.
        /// </summary>
        protected DrawingItem FindByZOrder(DrawingItem item, List<DrawingItem> items)
        {
            foreach (DrawingItem candidate in items)
            {
                if (item.ZOrder == candidate.ZOrder)
                {
                    return candidate;
                }
            }
            return null;
        }

        public virtual void UpdateBoundsFromRect(Rect3D bounds)
        {
        }

        /// <summary>
        /// Grows the trace list to one trace per contour, trims surplus traces from the end, then
        /// points each trace at the contour of the same index. A new trace first tracks the contour
        /// met at the moment it is created, but the last loop overrides that with the contour at
        /// its own index. Example: 1 trace and 3 contours adds two traces during the first two
        /// passes.
        /// </summary>
        protected List<PathTrace> UpdateTraces(List<PathTrace> traces, List<Contour> contours)
        {
            List<Contour> list = new List<Contour>();
            foreach (Contour contour in contours)
            {
                if (traces.Count < contours.Count)
                {
                    PathTrace trace = new PathTrace(scene);
                    traces.Add(trace);
                    trace.Color(color);
                    trace.Tag(this);
                    trace.Tracks(contour);
                    canvas.Points.Add(trace);
                }
                list.Add(contour);
            }
            // Surplus traces are disposed and taken off canvas.Points as well as out of the list,
            // so the canvas never keeps a trace that the list no longer holds.
            while (traces.Count > list.Count)
            {
                PathTrace trace = traces[traces.Count - 1];
                trace.Dispose();
                canvas.Points.Remove(trace);
                traces.Remove(trace);
            }
            // A trace is activated when Color() returns true and FindContainingIndex on IsActive()
            // finds its Tag(). Any other trace is completed at the start point of the first edge
            // of IsActive().
            for (int i = 0; i < list.Count; i++)
            {
                traces[i].Tracks(list[i]);
                if (traces[i].Color() && traces[i].IsActive().FindContainingIndex(traces[i].Tag()) != -1)
                {
                    traces[i].Activate();
                }
                else
                {
                    traces[i].Complete(traces[i].IsActive()[0].StartPoint());
                }
            }
            return traces;
        }

        /// <summary>
        /// Keeps one LeadMarker per contour that is closed or a full circle, reusing the existing
        /// list when it is not empty. Extras are disposed and removed from the canvas so the view
        /// and the list stay in step.
        /// </summary>
        protected virtual List<LeadMarker> BuildArcShapes(List<LeadMarker> shapes, List<Contour> contours, double offset, double depth, bool closed, bool reverse)
        {
            List<Contour> list = new List<Contour>();
            if (shapes.Count == 0)
            {
                foreach (Contour contour in contours)
                {
                    // Only contours whose first edge is a full arc, or whose first start point
                    // equals their last end point, get a marker. The comparison is exact point
                    // equality, with no tolerance.
                    if (contour[0].IsLargeArc || contour[0].StartPoint() == contour[contour.Count - 1].EndPoint())
                    {
                        LeadMarker shape = new LeadMarker(scene);
                        shapes.Add(shape);
                        shape.Color(color);
                        shape.SetTag(this);
                        shape.SetContour(contour);
                        canvas.Points.Add(shape);
                        list.Add(contour);
                    }
                }
            }
            else
            {
                // With an existing list, every contour is kept unfiltered, so the list must
                // already hold at least one marker per contour; shapes[i] is indexed for each one.
                list.AddRange(contours);
            }
            // Surplus markers are disposed and removed from canvas.Points before the list shrinks,
            // so the canvas and the list hold the same markers.
            while (shapes.Count > list.Count)
            {
                LeadMarker shape = shapes[shapes.Count - 1];
                shape.Dispose();
                canvas.Points.Remove(shape);
                shapes.Remove(shape);
            }
            for (int i = 0; i < list.Count; i++)
            {
                shapes[i].SetContour(list[i]);
                // A marker that is already built is only resized, using its own segments' closed
                // and clockwise state. An unbuilt one is initialized at the bounds of the
                // contour's first straight edge.
                if (shapes[i].IsBuilt())
                {
                    shapes[i].SetSize(offset, depth, shapes[i].Segments().IsClosed, shapes[i].Segments().IsClockwise(), reverse);
                }
                else
                {
                    // Looks for the first line edge. For a contour of [arc, line, line] this picks
                    // index 1; an all-arc contour falls back to index 0.
                    int lineIndex = -1;
                    for (int j = 0; j < list[i].Count; j++)
                    {
                        if (list[i][j].IsLine())
                        {
                            lineIndex = j;
                            break;
                        }
                    }
                    if (lineIndex == -1)
                    {
                        lineIndex = 0;
                    }
                    shapes[i].Initialize(list[i][lineIndex].Bounds2(), offset, depth, shapes[i].Segments().IsClosed, shapes[i].Segments().IsClockwise(), reverse);
                }
            }
            return shapes;
        }

        /// <summary>
        /// Same upkeep as the overload above, but a marker is made for every contour with no
        /// closure test. The caller's closed flag and mode replace the marker's own IsClosed and
        /// the reverse argument when sizing or initializing.
        /// </summary>
        protected virtual List<LeadMarker> BuildArcShapes(List<LeadMarker> shapes, List<Contour> contours, double offset, double depth, bool closed, bool reverse, bool mode)
        {
            List<Contour> list = new List<Contour>();
            if (shapes.Count == 0)
            {
                foreach (Contour contour in contours)
                {
                    LeadMarker shape = new LeadMarker(scene);
                    shapes.Add(shape);
                    shape.Color(color);
                    shape.SetTag(this);
                    shape.SetContour(contour);
                    canvas.Points.Add(shape);
                    list.Add(contour);
                }
            }
            else
            {
                list.AddRange(contours);
            }
            while (shapes.Count > list.Count)
            {
                LeadMarker shape = shapes[shapes.Count - 1];
                shape.Dispose();
                canvas.Points.Remove(shape);
                shapes.Remove(shape);
            }
            for (int i = 0; i < list.Count; i++)
            {
                shapes[i].SetContour(list[i]);
                if (shapes[i].IsBuilt())
                {
                    shapes[i].SetSize(offset, depth, closed, shapes[i].Segments().IsClockwise(), mode);
                }
                else
                {
                    int lineIndex = -1;
                    for (int j = 0; j < list[i].Count; j++)
                    {
                        if (list[i][j].IsLine())
                        {
                            lineIndex = j;
                            break;
                        }
                    }
                    if (lineIndex == -1)
                    {
                        lineIndex = 0;
                    }
                    shapes[i].Initialize(list[i][lineIndex].Bounds2(), offset, depth, closed, shapes[i].Segments().IsClockwise(), mode);
                }
            }
            return shapes;
        }

        /// <summary>
        /// Splices each closed-loop marker's lead-in and lead-out into its contour. Contours whose
        /// marker is not a closed loop pass through unchanged. shapes is indexed in parallel with
        /// contours, so it needs at least as many entries.
        /// </summary>
        protected virtual List<Contour> MergeArcShapes(List<LeadMarker> shapes, List<Contour> contours)
        {
            List<Contour> list = new List<Contour>();
            for (int i = 0; i < contours.Count; i++)
            {
                if (!shapes[i].IsClosedLoop())
                {
                    list.Add(contours[i]);
                    continue;
                }
                // Works on a clone so the source contour's edges are not changed by the
                // re-pointing below.
                Contour source = contours[i].Clone();
                Contour merged = new Contour();
                merged.Add(shapes[i].StartSegment());
                ArcEdge first = source[shapes[i].StartIndex()].Clone();
                // The edge at StartIndex is re-started where the lead-in ends. For a full circle
                // its end is moved to the same point, so the whole circle begins and ends at the
                // lead-in.
                first.StartPoint(shapes[i].StartSegment().EndPoint());
                if (first.IsLargeArc)
                {
                    first.EndPoint(first.StartPoint());
                }
                merged.Add(first);
                // Appends the edges after StartIndex to the end. When StartIndex is greater than
                // EndIndex, edges 0 through StartIndex follow. Then come the edges before
                // EndIndex.
                for (int j = shapes[i].StartIndex() + 1; j < source.Count; j++)
                {
                    merged.Add(source[j]);
                }
                if (shapes[i].StartIndex() > shapes[i].EndIndex())
                {
                    for (int j = 0; j <= shapes[i].StartIndex() && j < source.Count; j++)
                    {
                        merged.Add(source[j]);
                    }
                }
                for (int j = 0; j < shapes[i].EndIndex() && j < source.Count; j++)
                {
                    merged.Add(source[j]);
                }
                // The closing piece of the EndIndex edge is left out only in one case: start and
                // end indices match, that edge is a full arc, and the lead-in end coincides with
                // the lead-out start. In that case the first edge already covers the whole circle.
                if (shapes[i].StartIndex() != shapes[i].EndIndex() || !source[shapes[i].StartIndex()].IsLargeArc || shapes[i].StartSegment().EndPoint() != shapes[i].EndSegment().StartPoint())
                {
                    ArcEdge last = source[shapes[i].EndIndex()].Clone();
                    if (last.IsLargeArc)
                    {
                        last.AssignEnd(shapes[i].EndSegment().StartPoint());
                    }
                    else
                    {
                        last.EndPoint(shapes[i].EndSegment().StartPoint());
                    }
                    if (last.IsLargeArc)
                    {
                        // A full arc cut at the lead-out start is rebuilt from the lead-in end
                        // through the original centre, keeping its direction, so the partial arc
                        // spans exactly the part between the two leads.
                        last = new ArcEdge(first.StartPoint(), last.Center(), last.EndPoint(), last.IsClockwise, null);
                    }
                    merged.Add(last);
                }
                merged.Add(shapes[i].EndSegment());
                // A straight edge from the lead-out end back to the lead-in start closes the
                // merged loop. Tag records the source contour.
                merged.Add(new ArcEdge(shapes[i].EndSegment().EndPoint(), shapes[i].StartSegment().StartPoint(), null));
                merged.Tag = contours[i];
                merged.Tag = contours[i];
                list.Add(merged);
            }
            return list;
        }

        /// <summary>
        /// Ensures count tab polygons per contour and spreads each contour's polygons evenly along
        /// its length. Each shape's IsActive() must be one of the given contours, because
        /// contours.IndexOf(...) is used directly as an array index.
        /// </summary>
        protected virtual List<PolygonShape> DistributePolygons(List<PolygonShape> shapes, List<Contour> contours, int count, double width, double height)
        {
            // Each pass re-targets every existing polygon at the current contour and resizes the
            // list to exactly count. After the loop, all polygons in the list handle the last
            // contour.
            for (int i = 0; i < contours.Count; i++)
            {
                Contour contour = contours[i];
                for (int j = 0; j < shapes.Count; j++)
                {
                    PolygonShape shape = shapes[j];
                    shape.Color(color);
                    shape.Tag(this);
                    shape.Handles(contour);
                    shape.Index(j + 1);
                }
                for (int j = shapes.Count; j < count; j++)
                {
                    PolygonShape shape = new PolygonShape(scene);
                    shapes.Add(shape);
                    shape.Color(color);
                    shape.Tag(this);
                    shape.Handles(contour);
                    shape.Index(j + 1);
                    canvas.Points.Add(shape);
                }
                while (shapes.Count > count)
                {
                    PolygonShape shape = shapes[shapes.Count - 1];
                    canvas.Points.Remove(shape);
                    shapes.Remove(shape);
                    shape.Dispose();
                }
            }
            // Buckets the polygons by the contour they handle, then tops up each bucket to count,
            // so every contour ends with at least count polygons.
            List<PolygonShape>[] groups = new List<PolygonShape>[contours.Count];
            for (int i = 0; i < shapes.Count; i++)
            {
                int contourIndex = contours.IndexOf(shapes[i].IsActive());
                if (groups[contourIndex] == null)
                {
                    groups[contourIndex] = new List<PolygonShape>();
                }
                groups[contourIndex].Add(shapes[i]);
            }
            for (int i = 0; i < groups.Length; i++)
            {
                if (groups[i] == null)
                {
                    groups[i] = new List<PolygonShape>();
                }
                while (groups[i].Count < count)
                {
                    PolygonShape shape = new PolygonShape(scene);
                    shapes.Add(shape);
                    shape.Color(color);
                    shape.Tag(this);
                    shape.Handles(contours[i]);
                    shape.Index(groups[i].Count - 1);
                    canvas.Points.Add(shape);
                    groups[i].Add(shape);
                }
            }
            int groupIndex = 0;
            foreach (List<PolygonShape> group in groups)
            {
                if (group.Count > 0)
                {
                    Contour path = group[0].IsActive().Clone();
                    Point3D[] anchors = new Point3D[group.Count];
                    for (int i = 0; i < group.Count; i++)
                    {
                        anchors[i] = path[0].StartPoint();
                    }
                    // Anchors sit at the middles of equal spans. Example: a path 100 long with 4
                    // polygons gives spacing 25 and anchors at 12.5, 37.5, 62.5 and 87.5.
                    double spacing = path.TotalLength() / group.Count;
                    double target = spacing / 2.0;
                    int edgeIndex = 0;
                    double travelled = 0.0;
                    for (int i = 0; i < group.Count; i++)
                    {
                        while (travelled < target)
                        {
                            if (travelled + path[edgeIndex].Length() < target)
                            {
                                travelled += path[edgeIndex].Length();
                                edgeIndex++;
                            }
                            else
                            {
                                // Splits the current edge at the remaining distance, places the
                                // anchor at the split point and keeps the second half as the
                                // current edge, so the next anchor is measured on from this one.
                                Contour parts = path[edgeIndex].DivideByLength(target - travelled);
                                anchors[i] = parts[0].EndPoint();
                                travelled += parts[0].Length();
                                target += spacing;
                                path[edgeIndex] = parts[1];
                                break;
                            }
                        }
                    }
                    // Every polygon in a group gets the group's index. Polygons whose Color()
                    // returns true only get Translate(width, height); the rest are placed at their
                    // anchor with Configure.
                    for (int i = 0; i < group.Count; i++)
                    {
                        group[i].Index(groupIndex);
                        if (group[i].Color())
                        {
                            group[i].Translate(width, height);
                        }
                        else
                        {
                            group[i].Configure(anchors[i], width, height);
                        }
                    }
                }
                groupIndex++;
            }
            return shapes;
        }

        /// <summary>
        /// Cuts a contour at each tab polygon into consecutive pieces, giving one more piece than
        /// there are tabs. When the first polygon is not valid, the contour is returned whole.
        /// shapes must hold at least one entry. Edges taken straight from the contour are changed
        /// in place, so the input contour is modified.
        /// </summary>
        protected virtual List<Contour> SplitAtPolygons(List<PolygonShape> shapes, Contour contour, double upperZ, double lowerZ)
        {
            List<Contour> result = new List<Contour>();
            if (!shapes[0].IsValid())
            {
                result.Add(contour);
                return result;
            }
            // After the ItemComparer sort, polygons that sit on the same edge are put in order
            // along that edge. Whenever a swap happens, the scan restarts from the beginning (i =
            // -1, then i++ makes 0), until no neighbours on a shared edge are out of order.
            shapes.Sort(new ItemComparer());
            for (int i = 0; i < shapes.Count - 1; i++)
            {
                if (shapes[i].CheckBounds() == shapes[i + 1].CheckBounds())
                {
                    ArcEdge edge = contour[shapes[i].CheckBounds()];
                    Contour firstPart = edge.SplitByLine(shapes[i].Anchor());
                    Contour secondPart = edge.SplitByLine(shapes[i + 1].Anchor());
                    if (secondPart[0].Length() < firstPart[0].Length())
                    {
                        PolygonShape swap = shapes[i];
                        shapes[i] = shapes[i + 1];
                        shapes[i + 1] = swap;
                        i = -1;
                    }
                }
            }
            bool done = false;
            int index = 0;
            int edgeIndex = -1;
            Contour current = new Contour();
            current.Tag = contour.Tag;
            result.Add(current);
            while (!done)
            {
                ArcEdge edge;
                // When the previous tab ended on the very edge where this one starts, the last
                // edge already added is shortened to this tab's Visible() point instead of another
                // edge being cloned.
                if (current.Count > 0 && edgeIndex == shapes[index].CheckBounds())
                {
                    current.GetLast().AssignEnd(shapes[index].Visible());
                    current.GetLast().SetEndX(upperZ);
                    edge = current.GetLast();
                }
                else
                {
                    edgeIndex++;
                    while (edgeIndex < shapes[index].CheckBounds())
                    {
                        current.Add(contour[edgeIndex]);
                        edgeIndex++;
                    }
                    edge = contour[shapes[index].CheckBounds()].Clone();
                    edge.AssignEnd(shapes[index].Visible());
                    edge.SetEndX(upperZ);
                    current.Add(edge);
                }
                // Drops vertically from upperZ to lowerZ at the tab's start point; the edges under
                // the tab are then copied at lowerZ.
                Point3D lastPoint = edge.EndPoint();
                lastPoint.Z = lowerZ;
                current.Add(new ArcEdge(new Point3D(edge.EndPoint().X, edge.EndPoint().Y, upperZ), lastPoint, null));
                for (edgeIndex = shapes[index].CheckBounds(); edgeIndex < shapes[index].Activate(); edgeIndex++)
                {
                    ArcEdge part = contour[edgeIndex];
                    part.AssignStart(current.GetLast().EndPoint());
                    part.SetElevation(lowerZ);
                    current.Add(part);
                    lastPoint = part.EndPoint();
                }
                // The tab's final edge runs at lowerZ to Tag() and closes the current piece. The
                // next piece starts at Tag() with its start raised to upperZ.
                edge = contour[shapes[index].Activate()].Clone();
                edge.AssignStart(lastPoint);
                edge.AssignEnd(shapes[index].Tag());
                edge.SetEndX(lowerZ);
                current.Add(edge);
                current = new Contour();
                current.Tag = contour.Tag;
                result.Add(current);
                edge = contour[shapes[index].Activate()].Clone();
                edge.AssignStart(shapes[index].Tag());
                edge.SetStartX(upperZ);
                current.Add(edge);
                index++;
                // After the last tab, the edges beyond its final edge go into the last piece.
                // edgeIndex then reaches contour.Count, which ends the loop.
                if (index == shapes.Count)
                {
                    for (edgeIndex = shapes[index - 1].Activate() + 1; edgeIndex < contour.Count; edgeIndex++)
                    {
                        current.Add(contour[edgeIndex]);
                    }
                }
                if (edgeIndex >= contour.Count)
                {
                    done = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a descent to a contour. An angle of zero or less, or NaN, returns the contour as it
        /// is. Open contours get a down-and-back ramp before the path. A closed single full arc is
        /// repeated, and other closed contours become a spiral. angle is in degrees, converted with
        /// Tolerances.ToRadians.
        /// </summary>
        protected Contour AddRamp(Contour contour, double startZ, double endZ, double angle, double finalZ)
        {
            if (!(angle > 0.0))
            {
                return contour;
            }
            if (contour[0].StartPoint() != contour[contour.Count - 1].EndPoint())
            {
                // The ramp goes down to the midpoint depth over halfDepth·tan(angle) of path
                // length, then retraces to reach endZ. Example: startZ 0, endZ −2, angle 45° gives
                // halfDepth 1, middleZ −1 and remaining 1. A first edge 3 long is cut at 1 and
                // ends at −1, and the reversed copy ends at 0 + (−2) − 0 = −2.
                double halfDepth = Math.Abs(startZ - endZ) / 2.0;
                double middleZ = endZ - (endZ - startZ) / 2.0;
                double remaining = halfDepth * Math.Tan(Tolerances.ToRadians(angle));
                Contour ramp = new Contour();
                int index = 0;
                double z = startZ;
                while (remaining > 0.0 && index < contour.Count)
                {
                    ArcEdge edge = contour[index++];
                    ArcEdge piece;
                    if (edge.Length() < remaining)
                    {
                        z -= edge.Length() / Math.Tan(Tolerances.ToRadians(angle));
                        remaining -= edge.Length();
                        piece = edge.Clone();
                        piece.SetEndX(z);
                    }
                    else
                    {
                        if (edge.IsArc)
                        {
                            piece = edge.DivideByLength(remaining).GetFirst();
                        }
                        else
                        {
                            Point3D end = VectorMath.MoveAlong(edge.StartPoint(), VectorMath.Direction(edge.StartPoint(), edge.EndPoint()), remaining);
                            piece = new ArcEdge(edge.StartPoint(), end, null);
                        }
                        piece.SetEndX(middleZ);
                        remaining = 0.0;
                    }
                    if (ramp.Count > 0)
                    {
                        piece.SetStartX(ramp.GetLast().EndPoint().Z);
                    }
                    else
                    {
                        piece.SetStartX(startZ);
                    }
                    ramp.Add(piece);
                }
                Contour back = new Contour();
                // Reverses the ramp pieces and mirrors their depths about the midpoint with startZ
                // + endZ − z, so the way back ends at endZ at the point where the ramp began.
                for (int i = ramp.Count - 1; i >= 0; i--)
                {
                    ArcEdge piece = ramp[i].Clone();
                    piece.Reverse(true);
                    piece.SetEndX(startZ + endZ - ramp[i].StartPoint().Z);
                    back.Add(piece);
                }
                ramp.AddRange(back);
                ramp.AddRange(contour);
                return ramp;
            }
            Contour result = new Contour();
            // A single full circle has no length to spread a descent over, so it is copied as it
            // is. When endZ equals finalZ the circle is shifted to endZ with OffsetAll, which
            // changes the input contour, and appended again as a finishing pass.
            if (contour.Count == 1 && contour[0].IsLargeArc)
            {
                result.AddRange(contour.Clone());
                if (endZ == finalZ)
                {
                    contour.OffsetAll(endZ);
                    result.AddRange(contour.Clone());
                }
                return result;
            }
            Contour spiral = new Contour();
            double bottom = endZ;
            double length = contour.TotalLength();
            // Chooses the slope so that one full loop drops |endZ|: each edge drops its
            // length·|endZ|/total length. Example: startZ 0, endZ −3 and three edges of 10 give
            // ends at −1, −2 and −3. The drop is scaled by |endZ|, not by startZ − endZ.
            double slope = Math.Atan(length / Math.Abs(bottom));
            int position = 0;
            double currentZ = startZ;
            while (position < contour.Count)
            {
                ArcEdge edge = contour[position++];
                ArcEdge piece;
                if (edge.Length() < length)
                {
                    currentZ -= edge.Length() / Math.Tan(slope);
                    length -= edge.Length();
                    piece = edge.Clone();
                    piece.SetEndX(currentZ);
                }
                else
                {
                    if (edge.IsArc)
                    {
                        piece = edge.DivideByLength(length).GetFirst();
                    }
                    else
                    {
                        Point3D end = VectorMath.MoveAlong(edge.StartPoint(), VectorMath.Direction(edge.StartPoint(), edge.EndPoint()), length);
                        piece = new ArcEdge(edge.StartPoint(), end, null);
                    }
                    piece.SetEndX(bottom);
                    length = 0.0;
                }
                if (spiral.Count > 0)
                {
                    piece.SetStartX(spiral.GetLast().EndPoint().Z);
                }
                else
                {
                    piece.SetStartX(startZ);
                }
                spiral.Add(piece);
            }
            // The last end is forced to endZ exactly, and ClampToDepth lifts any point below endZ,
            // so the spiral never goes deeper than endZ.
            if (spiral.Count > 0)
            {
                spiral[spiral.Count - 1].SetEndX(endZ);
            }
            ClampToDepth(spiral, endZ);
            result.AddRange(spiral.Clone());
            // The spiral is cloned into the result before OffsetAll shifts it. The flat pass at
            // endZ is therefore added after the sloped one, without changing it.
            if (endZ == finalZ)
            {
                spiral.OffsetAll(endZ);
                result.AddRange(spiral);
            }
            return result;
        }

        /// <summary>
        /// Raises every start, end and arc centre that lies below depth up to depth. The edges are
        /// changed in place and the same contour is returned.
        /// </summary>
        protected Contour ClampToDepth(Contour contour, double depth)
        {
            foreach (ArcEdge edge in contour)
            {
                if (edge.StartPoint().Z < depth)
                {
                    edge.SetStartX(depth);
                }
                if (edge.EndPoint().Z < depth)
                {
                    edge.SetEndX(depth);
                }
                if (edge.IsArc && edge.Center().Z < depth)
                {
                    edge.SetCenterX(depth);
                }
            }
            return contour;
        }

        public virtual List<Contour> Tessellate(double first, double second, double third, double fourth)
        {
            return new List<Contour>();
        }

        public virtual List<Contour> CreateLayersByCount(double first, double second, double third, double fourth)
        {
            return new List<Contour>();
        }

        public virtual int GetLayerCount()
        {
            return 0;
        }

        public virtual int GetPassCount()
        {
            return 0;
        }

        public virtual bool UsesTabs()
        {
            return false;
        }

        public virtual List<Contour> CreateLayersByCount(int count, double first, double second, double third, double fourth)
        {
            return new List<Contour>();
        }

        public virtual List<Contour> CreateOffsetLayers(int count, double first, double second, double third, double fourth)
        {
            return new List<Contour>();
        }

        public List<Contour> ToContours(List<List<DrawingItem>> groups)
        {
            List<Contour> list = new List<Contour>();
            foreach (List<DrawingItem> group in groups)
            {
                list.AddRange(BuildContours(group));
            }
            return list;
        }

        /// <summary>
        /// Turns drawing items into contours, joining pieces whose ends lie within
        /// Tolerances.Epsilon and starting a new contour at each gap. Kinds that have no case are
        /// ignored. The first contour is added empty in advance; empty contours are removed at the
        /// end.
        /// </summary>
        protected List<Contour> BuildContours(List<DrawingItem> items)
        {
            List<Contour> list = new List<Contour>();
            Contour current = new Contour();
            list.Add(current);
            foreach (DrawingItem item in items)
            {
                switch (item.Transform)
                {
                    case ElementKind.Line:
                        current = AppendEdge(list, current, new ArcEdge(item.Points[0], item.Points[1], null));
                        break;
                    case ElementKind.Polyline:
                        for (int i = 0; i < item.Points.Count - 1; i++)
                        {
                            current = AppendEdge(list, current, new ArcEdge(item.Points[i], item.Points[i + 1], null));
                        }
                        if (((PolylineItem)item).GetIsClosed())
                        {
                            current = AppendEdge(list, current, new ArcEdge(item.Points[item.Points.Count - 1], item.Points[0], null));
                        }
                        break;
                    case ElementKind.Arc:
                        current = AppendEdge(list, current, new ArcEdge(item.Points[0], item.Points[1], item.Points[2], ((ArcItem)item).Mirrored, null));
                        break;
                    case ElementKind.Circle:
                        {
                            CircleShape circle = (CircleShape)item;
                            Point3D center = circle.Center;
                            // A circle becomes one full arc that starts and ends at (centre.X +
                            // radius, centre.Y), at the centre's Z.
                            current = AppendEdge(list, current, new ArcEdge(center.X + circle.Radius, center.Y, center.Z, center.X, center.Y, center.Z, center.X + circle.Radius, center.Y, center.Z, true, null));
                            break;
                        }
                    case ElementKind.Spline:
                    case ElementKind.Ellipse:
                    case ElementKind.Text:
                        foreach (PointList stroke in item.GetStrokes())
                        {
                            current = AppendPoints(list, current, stroke);
                        }
                        break;
                    // Groups are converted recursively through their NeedsRedraw items. Each
                    // resulting contour is then flattened with ToPoints and rejoined as point
                    // segments.
                    case ElementKind.Group:
                        foreach (Contour contour in BuildContours(((ItemGroup)item).NeedsRedraw))
                        {
                            current = AppendPoints(list, current, contour.ToPoints());
                        }
                        break;
                }
            }
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Count == 0)
                {
                    list.RemoveAt(i--);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the contour the next piece should extend. A gap of Epsilon or more starts a
        /// fresh contour, which is added to the list, and that contour becomes current.
        /// </summary>
        private Contour AppendEdge(List<Contour> contours, Contour current, ArcEdge edge)
        {
            if (current.Count == 0)
            {
                current.Add(edge);
                return current;
            }
            if (VectorMath.Distance(current[current.Count - 1].EndPoint(), edge.StartPoint()) < Tolerances.Epsilon)
            {
                current.Add(edge);
                return current;
            }
            Contour contour = new Contour();
            contour.Add(edge);
            contours.Add(contour);
            return contour;
        }

        /// <summary>
        /// Like AppendEdge, but the points become one contour of segments first. The whole run is
        /// joined or split as a block, according to where its first segment starts.
        /// </summary>
        private Contour AppendPoints(List<Contour> contours, Contour current, PointList points)
        {
            Contour contour = new Contour();
            contour.AddSegments(points, null);
            if (current.Count == 0)
            {
                current.AddRange(contour);
                return current;
            }
            if (VectorMath.Distance(current[current.Count - 1].EndPoint(), contour[0].StartPoint()) < Tolerances.Epsilon)
            {
                current.AddRange(contour);
                return current;
            }
            contours.Add(contour);
            return contour;
        }

        /// <summary>
        /// Greedy nearest-neighbour ordering. Empty contours are removed from the input first. In
        /// each round, starting from where the previous contour ended, the closest edge start is
        /// found and that contour is rotated to begin at it. Only contour 0's first edge is weighed
        /// against the rest; its other edges are not searched.
        /// </summary>
        protected List<Contour> SortByNearestStart(List<Contour> contours)
        {
            List<Contour> list = new List<Contour>();
            for (int i = 0; i < contours.Count; i++)
            {
                if (contours[i].Count == 0)
                {
                    contours.RemoveAt(i--);
                }
            }
            if (contours.Count == 0)
            {
                return contours;
            }
            Point3D position = contours[0][0].StartPoint();
            while (contours.Count > 0)
            {
                ThreadHelper.DoEvents();
                int best = 0;
                int bestEdge = 0;
                double bestDistance = VectorMath.Distance(position, contours[0][0].StartPoint());
                for (int i = 1; i < contours.Count; i++)
                {
                    for (int j = 0; j < contours[i].Count; j++)
                    {
                        double distance = VectorMath.Distance(position, contours[i][j].StartPoint());
                        if (distance < bestDistance)
                        {
                            bestDistance = distance;
                            best = i;
                            bestEdge = j;
                        }
                    }
                }
                if (bestEdge > 0)
                {
                    contours[best].RotateStart(bestEdge);
                }
                position = contours[best][contours[best].Count - 1].EndPoint();
                list.Add(contours[best]);
                contours.RemoveAt(best);
            }
            // The input list has been emptied by the rounds. Refilling it means the caller's list
            // also ends up in the new order, alongside the returned list.
            contours.AddRange(list);
            return list;
        }

        /// <summary>
        /// Keeps the first contour first, then repeatedly appends whichever remaining contour has
        /// an edge start closest to the current end, rotating it to start there. Unlike
        /// SortByNearestStart, the input list is left empty. Progress is reported at most about
        /// every 100 ms.
        /// </summary>
        protected List<Contour> SortByNearestEnd(List<Contour> contours)
        {
            int lastTick = Environment.TickCount;
            int interval = 100;
            List<Contour> list = new List<Contour>();
            for (int i = 0; i < contours.Count; i++)
            {
                if (contours[i].Count == 0)
                {
                    contours.RemoveAt(i--);
                }
            }
            if (contours.Count == 0)
            {
                return contours;
            }
            Point3D position = contours[0].GetLast().EndPoint();
            list.Add(contours[0]);
            contours.RemoveAt(0);
            while (contours.Count > 0)
            {
                int bestEdge = 0;
                int best = 0;
                double bestDistance = double.MaxValue;
                for (int i = 0; i < contours.Count; i++)
                {
                    Contour candidate = contours[i];
                    for (int j = 0; j < candidate.Count; j++)
                    {
                        double distance = VectorMath.Distance(position, candidate[j].StartPoint());
                        if (distance < bestDistance)
                        {
                            bestDistance = distance;
                            bestEdge = j;
                            best = i;
                        }
                    }
                }
                if (bestEdge > 0)
                {
                    contours[best].RotateStart(bestEdge);
                }
                list.Add(contours[best]);
                contours.RemoveAt(best);
                position = list[list.Count - 1].GetLast().EndPoint();
                if (Environment.TickCount - lastTick > interval)
                {
                    Diagnostics2.ReportProgress();
                    lastTick = Environment.TickCount;
                }
            }
            return list;
        }

        protected void SetOrientation(List<Contour> contours, bool clockwise)
        {
            foreach (Contour contour in contours)
            {
                contour.EnsureOrientation(clockwise);
            }
        }

        public virtual List<DrawingItem> GetNodes()
        {
            return new List<DrawingItem>();
        }

        public virtual void FlattenFacets()
        {
        }

        public virtual void Reset()
        {
        }

        /// <summary>
        /// Keeps the parts of a contour that lie at or below level, treated as the plane z = level.
        /// Edges wholly above it break the current piece. Edges that cross it are cut at the
        /// crossing, replaced by straight edges, and end the current piece.
        /// </summary>
        protected List<Contour> SplitAboveLevel(Contour contour, double level, double tolerance)
        {
            List<Contour> pieces = new List<Contour>();
            List<Contour> result = new List<Contour>();
            Vector3D normal = new Vector3D(0.0, 0.0, 1.0);
            Point3D origin = new Point3D(0.0, 0.0, level);
            double limit = tolerance * tolerance;
            Contour current = new Contour();
            for (int i = 0; i < contour.Count; i++)
            {
                if (contour[i].StartPoint().Z > level && contour[i].EndPoint().Z > level)
                {
                    if (current.Count > 0)
                    {
                        pieces.Add(current);
                        current = new Contour();
                    }
                }
                else if (contour[i].StartPoint().Z > level)
                {
                    Point3D hit = default(Point3D);
                    GeometryUtils.IntersectRaySegment(origin, normal, contour[i].StartPoint(), contour[i].EndPoint(), ref hit);
                    current.Add(new ArcEdge(hit, contour[i].EndPoint(), null));
                    if (current.Count > 0)
                    {
                        pieces.Add(current);
                        current = new Contour();
                    }
                }
                else if (contour[i].EndPoint().Z > level)
                {
                    Point3D hit = default(Point3D);
                    GeometryUtils.IntersectRaySegment(origin, normal, contour[i].StartPoint(), contour[i].EndPoint(), ref hit);
                    current.Add(new ArcEdge(contour[i].StartPoint(), hit, null));
                    if (current.Count > 0)
                    {
                        pieces.Add(current);
                        current = new Contour();
                    }
                }
                else
                {
                    current.Add(contour[i]);
                }
            }
            if (current.Count > 0)
            {
                pieces.Add(current);
            }
            // Joins pieces whose gap is under tolerance with a straight bridging edge. Squared
            // distances are compared, so tolerance 0.5 gives limit 0.25. Each pass checks
            // pieces[0] through pieces[Count − 2] against the piece being built.
            while (pieces.Count > 0)
            {
                current = new Contour(pieces[0]);
                pieces.RemoveAt(0);
                for (int k = 0; k < pieces.Count - 1; k++)
                {
                    if (VectorMath.DistanceSquared(current.GetLast().EndPoint(), pieces[k].GetFirst().StartPoint()) < limit)
                    {
                        current.Add(new ArcEdge(current.GetLast().EndPoint(), pieces[k].GetFirst().StartPoint(), null));
                        current.AddRange(pieces[k]);
                        pieces.RemoveAt(k--);
                    }
                }
                if (current.Count > 0)
                {
                    result.Add(current);
                }
            }
            return result;
        }

        public virtual int[] GetIndices()
        {
            return new int[0];
        }

        /// <summary>
        /// Lists the property slots that hold argument values, skipping the two selector slots.
        /// Example: offset 0 with 2 primary values and 1 secondary value gives [1, 2, 4]. Slot 0
        /// and slot 3 are the selectors.
        /// </summary>
        public virtual int[] GetExtendedOrder()
        {
            int slotIndex = this.GetPropertyCount() - this.CountProperties();
            this.GetPropertyCount();
            List<int> list = new List<int>();
            slotIndex++;
            if (this.primaryValues != null && this.primaryValues.Length > 0)
            {
                for (int i = 0; i < this.primaryValues.Length; i++)
                {
                    list.Add(slotIndex++);
                }
            }
            slotIndex++;
            if (this.secondaryValues != null && this.secondaryValues.Length > 0)
            {
                for (int j = 0; j < this.secondaryValues.Length; j++)
                {
                    list.Add(slotIndex++);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Builds the whole property layout on each call and returns one slot. Slots start at
        /// GetPropertyCount() − CountProperties() and run: the first selector, the primary values,
        /// the second selector, then the secondary values. Each selector is an array whose entry 0
        /// is the current key, entry 1 a fixed decoded entry, and the rest the display names of all
        /// themes. Missing value arrays are created here with one default per theme argument.
        /// </summary>
        public virtual object GetItem(int index)
        {
            string[] scriptChoices = new string[ThemeList.Instance.Count + 2];
            for (int i = 0; i < scriptChoices.Length - 2; i++)
            {
                scriptChoices[i + 2] = ThemeList.Instance[i].DisplayName();
            }
            scriptChoices[1] = StringDecoder.DecodeString4(1467998781);
            int slotIndex = this.GetPropertyCount() - this.CountProperties();
            int slotCount = this.GetPropertyCount();
            object[] result = new object[slotCount];
            scriptChoices[0] = this.nameKey;
            // The first selector is cloned because entry 0 of the same array is overwritten with
            // nameKey2 for the second selector.
            result[slotIndex++] = scriptChoices.Clone();
            if (ThemeList.Instance.FindByName(this.nameKey) != null)
            {
                if (this.primaryValues == null)
                {
                    this.primaryValues = new object[ThemeList.Instance.FindByName(this.nameKey).Arguments().Length];
                    for (int j = 0; j < this.primaryValues.Length; j++)
                    {
                        this.primaryValues[j] = StringDecoder.DecryptString2(687115555);
                    }
                }
                for (int k = 0; k < this.primaryValues.Length; k++)
                {
                    result[slotIndex++] = this.primaryValues[k];
                }
            }
            scriptChoices[0] = this.nameKey2;
            result[slotIndex++] = scriptChoices;
            if (ThemeList.Instance.FindByName(this.nameKey2) != null)
            {
                if (this.secondaryValues == null)
                {
                    this.secondaryValues = new object[ThemeList.Instance.FindByName(this.nameKey2).Arguments().Length];
                    for (int valueIndex = 0; valueIndex < this.secondaryValues.Length; valueIndex++)
                    {
                        this.secondaryValues[valueIndex] = StringDecoder.DecodeString3(1540053451);
                    }
                }
                for (int valueIndex = 0; valueIndex < this.secondaryValues.Length; valueIndex++)
                {
                    result[slotIndex++] = this.secondaryValues[valueIndex];
                }
            }
            return result[index];
        }

        /// <summary>
        /// Mirrors the slot layout of GetItem. Each selector slot gets a fixed decoded label, and
        /// each value slot the matching argument name from its theme entry.
        /// </summary>
        public virtual string GetLabel(int index)
        {
            int slotIndex = this.GetPropertyCount() - this.CountProperties();
            int slotCount = this.GetPropertyCount();
            string[] labels = new string[slotCount];
            labels[slotIndex++] = StringDecoder.DecodeString6(224054145);
            if (ThemeList.Instance.FindByName(this.nameKey) != null)
            {
                for (int argumentIndex = 0; argumentIndex < ThemeList.Instance.FindByName(this.nameKey).Arguments().Length; argumentIndex++)
                {
                    labels[slotIndex++] = ThemeList.Instance.FindByName(this.nameKey).Arguments()[argumentIndex];
                }
            }
            labels[slotIndex++] = StringDecoder.ResolveString(1017064684);
            if (ThemeList.Instance.FindByName(this.nameKey2) != null)
            {
                for (int argumentIndex = 0; argumentIndex < ThemeList.Instance.FindByName(this.nameKey2).Arguments().Length; argumentIndex++)
                {
                    labels[slotIndex++] = ThemeList.Instance.FindByName(this.nameKey2).Arguments()[argumentIndex];
                }
            }
            return labels[index];
        }

        /// <summary>
        /// Two selector slots plus the argument count of each theme key that resolves. Example: a
        /// nameKey entry with 3 arguments and an unmatched nameKey2 gives 5.
        /// </summary>
        private int CountProperties()
        {
            int slotCount = 2;
            if (ThemeList.Instance.FindByName(this.nameKey) != null)
            {
                slotCount += ThemeList.Instance.FindByName(this.nameKey).Arguments().Length;
            }
            if (ThemeList.Instance.FindByName(this.nameKey2) != null)
            {
                slotCount += ThemeList.Instance.FindByName(this.nameKey2).Arguments().Length;
            }
            return slotCount;
        }

        public virtual int GetPropertyCount()
        {
            return this.CountProperties();
        }

        /// <summary>
        /// Maps a slot back to its field using the GetItem layout. Example: offset 0 with 2 primary
        /// values puts the first selector at 0, values at 1–2, the second selector at 3 and
        /// secondary values from 4. Every path returns false.
        /// </summary>
        public virtual bool SetPropertyValue(int index, object value)
        {
            int offset = this.GetPropertyCount() - this.CountProperties();
            int firstIndex = offset;
            this.GetPropertyCount();
            int secondIndex = firstIndex + 1;
            if (ThemeList.Instance.FindByName(this.nameKey) != null)
            {
                // The second selector's slot is worked out before any key changes, from the
                // current primary array length, or from the theme's argument count when no array
                // exists yet.
                secondIndex = offset + 1 + (this.primaryValues != null ? this.primaryValues.Length : ThemeList.Instance.FindByName(this.nameKey).Arguments().Length);
            }
            if (index == firstIndex)
            {
                // Selector values arrive as arrays whose element 0 is the chosen key. Choosing a
                // key resets that key's values to a default per theme argument, or to an empty
                // array when the key does not resolve.
                this.nameKey = (string)((Array)value).GetValue(0);
                if (ThemeList.Instance.FindByName(this.nameKey) != null)
                {
                    this.primaryValues = new object[ThemeList.Instance.FindByName(this.nameKey).Arguments().Length];
                    for (int i = 0; i < this.primaryValues.Length; i++)
                    {
                        this.primaryValues[i] = StringDecoder.DecodeString5(1434660460);
                    }
                }
                else
                {
                    this.primaryValues = new object[0];
                }
                return false;
            }
            if (index == secondIndex)
            {
                this.nameKey2 = (string)((Array)value).GetValue(0);
                if (ThemeList.Instance.FindByName(this.nameKey2) != null)
                {
                    this.secondaryValues = new object[ThemeList.Instance.FindByName(this.nameKey2).Arguments().Length];
                    for (int j = 0; j < this.secondaryValues.Length; j++)
                    {
                        this.secondaryValues[j] = StringDecoder.DecodeString(540082149);
                    }
                }
                else
                {
                    this.secondaryValues = new object[0];
                }
                return false;
            }
            firstIndex++;
            if (ThemeList.Instance.FindByName(this.nameKey) != null && this.primaryValues != null && index < firstIndex + this.primaryValues.Length)
            {
                // Values are stored as their ToString text, matching how Save writes them and how
                // Load reads them back.
                this.primaryValues[index - firstIndex] = value.ToString();
                return false;
            }
            secondIndex++;
            if (ThemeList.Instance.FindByName(this.nameKey2) != null && this.secondaryValues != null && index < secondIndex + this.secondaryValues.Length)
            {
                this.secondaryValues[index - secondIndex] = value.ToString();
                return false;
            }
            return false;
        }

        public virtual bool IsCustomizable()
        {
            return false;
        }

        public virtual FontFamily GetFontFamily(int index)
        {
            return null;
        }

        public virtual void PositionLayers()
        {
        }

        public virtual void Recalculate()
        {
        }

        public virtual void Apply()
        {
        }

        /// <summary>
        /// The shape is registered as a selected project item while the ReloadModel hook runs, then
        /// removed, and the canvas is refreshed.
        /// </summary>
        public void UpdateLayout()
        {
            if (canvas != null)
            {
                canvas.Project.AddSelectedItem(this);
            }
            ReloadModel();
            if (canvas != null)
            {
                canvas.Project.RemoveSelectedItem(this);
                canvas.Refresh();
            }
        }

        protected virtual void ReloadModel()
        {
        }

        protected virtual void StopAnimation()
        {
            if (canvas != null)
            {
                canvas.Refresh();
            }
        }

        protected virtual void StartAnimation()
        {
            if (canvas != null)
            {
                canvas.Refresh();
            }
        }

        public void BeginEdit()
        {
            isEditing = true;
            editChanged = false;
        }

        /// <summary>
        /// Re-lays out only when editChanged is set. That path uses canvas.Project without a null
        /// check, and the result of GetSheets is not kept.
        /// </summary>
        public void EndEdit()
        {
            isEditing = false;
            if (editChanged)
            {
                UpdateLayout();
                if (canvas.Project is OperationSet)
                {
                    ((OperationSet)canvas.Project).GetSheets();
                }
            }
            editChanged = false;
        }

        protected virtual void ReadProperties(IPropertyBag bag)
        {
        }

        /// <summary>
        /// Reads an id only when the key matches and is not null, then registers that id through
        /// ModelBase.RegisterId.
        /// </summary>
        protected virtual void ReadIdentity(IPropertyBag bag)
        {
            string key = bag.ReadKey();
            if (key != null && key == StringDecoder.DecryptString2(687115629))
            {
                this.id = bag.ReadInt();
                ModelBase.RegisterId(this.id);
            }
        }

        protected virtual void StoreProperties(IPropertyBag bag)
        {
        }

        /// <summary>
        /// Reads key-tagged records until the terminator key. Each recognised key is followed by
        /// its value, and unknown keys are handed to ReadFrom. Any ReadFrom override must consume
        /// exactly the value after each key it handles, or every following key is misread.
        /// isLoading is cleared in finally even if reading fails.
        /// </summary>
        public void Load(BinaryReader reader, DrawingDocument document)
        {
            this.isLoading = true;
            try
            {
                string key = reader.ReadString();
                while (key != StringDecoder.Decrypt(957506136))
                {
                    if (key == StringDecoder.DecodeString4(1467998814))
                    {
                        this.id = reader.ReadInt32();
                    }
                    else if (key == StringDecoder.ResolveString(1017064687))
                    {
                        this.name = reader.ReadString();
                    }
                    else if (key == StringDecoder.DecodeString2(1906432725) || key == StringDecoder.DecodeString3(1540053397))
                    {
                        this.nameKey = reader.ReadString();
                    }
                    else if (key == StringDecoder.DecodeString6(224054144) || key == StringDecoder.DecodeString4(1467998813))
                    {
                        this.nameKey2 = reader.ReadString();
                    }
                    else if (key == StringDecoder.ResolveString(1017064686) || key == StringDecoder.DecodeString2(1906432724))
                    {
                        // A stored theme function is added to ThemeList.Instance only if no entry
                        // is found by its name, so an entry already in the list wins.
                        ScriptFunction function = new ScriptFunction();
                        function.Read(reader);
                        if (ThemeList.Instance.FindByValue(function.Name()) == null)
                        {
                            ThemeList.Instance.Add(function);
                        }
                    }
                    else if (key == StringDecoder.DecodeString3(1540053398))
                    {
                        int count = reader.ReadInt32();
                        this.primaryValues = new object[count];
                        for (int i = 0; i < count; i++)
                        {
                            this.primaryValues[i] = reader.ReadString();
                        }
                    }
                    else if (key == StringDecoder.DecodeString6(224054207))
                    {
                        int count = reader.ReadInt32();
                        this.secondaryValues = new object[count];
                        for (int i = 0; i < count; i++)
                        {
                            this.secondaryValues[i] = reader.ReadString();
                        }
                    }
                    else
                    {
                        this.ReadFrom(reader, key, document);
                    }
                    key = reader.ReadString();
                }
            }
            finally
            {
                this.isLoading = false;
            }
        }

        /// <summary>
        /// Writes id, name and both theme keys, then the definition of each theme key that
        /// resolves, then each non-empty value array as a count followed by strings, then the
        /// subclass data from WriteTo, and finally the terminator key. GetSegmentGroups reads this
        /// output back with Load.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            BinaryHelper.WriteInt32(writer, StringDecoder.DecodeString2(1906432693), this.id);
            BinaryHelper.WriteString(writer, StringDecoder.DecryptString2(687115585), this.name);
            BinaryHelper.WriteString(writer, StringDecoder.DecodeString6(224054206), this.nameKey);
            BinaryHelper.WriteString(writer, StringDecoder.DecodeString5(1434660381), this.nameKey2);
            if (ThemeList.Instance.FindByName(this.nameKey) != null)
            {
                writer.Write(StringDecoder.DecodeString4(1467998812));
                ThemeList.Instance.FindByName(this.nameKey).Write(writer);
            }
            if (ThemeList.Instance.FindByName(this.nameKey2) != null)
            {
                writer.Write(StringDecoder.DecryptString2(687115584));
                ThemeList.Instance.FindByName(this.nameKey2).Write(writer);
            }
            if (this.primaryValues != null && 0 < this.primaryValues.Length)
            {
                BinaryHelper.WriteInt32(writer, StringDecoder.DecryptString(1890623732), this.primaryValues.Length);
                for (int i = 0; i < this.primaryValues.Length; i++)
                {
                    writer.Write(this.primaryValues[i].ToString());
                }
            }
            if (this.secondaryValues != null && 0 < this.secondaryValues.Length)
            {
                BinaryHelper.WriteInt32(writer, StringDecoder.Decrypt(957506139), this.secondaryValues.Length);
                for (int j = 0; j < this.secondaryValues.Length; j++)
                {
                    writer.Write(this.secondaryValues[j].ToString());
                }
            }
            this.WriteTo(writer);
            writer.Write(StringDecoder.DecryptString(1890623733));
        }

        protected virtual void ReadFrom(BinaryReader reader, string key, DrawingDocument document)
        {
        }

        protected virtual void WriteTo(BinaryWriter writer)
        {
        }

        /// <summary>
        /// StringDecoder.Initialize runs before the decoded strings and the shared colour are used.
        /// The shared statics get their starting values here.
        /// </summary>
        static Shape3D()
        {
            StringDecoder.Initialize();
            Shape3D.Tolerance = 1.0;
            Shape3D.IsSuspended = false;
            Shape3D.defaultColor = BufferBase.ResolveNamedColor(905, 1003);
        }
    }
}
