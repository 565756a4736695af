/*
 * Base class for a sketch element that sits on a drill operation list (Stroke). It keeps colour,
 * selection and visibility state, a pair of named script commands with their argument values, and
 * keyed binary serialization. Setters and recalculation all funnel into UpdateLinks, UpdateBounds
 * or UpdateTransform, which by default reset the operations of Stroke; Recalculate wraps that
 * reset between a full and a silent refresh request on the workspace. The protected geometry
 * helpers turn shapes into SegmentPath chains, order them by nearest start, ramp them in depth,
 * cut them at a Z level and keep lists of outline, pattern and connector objects matched
 * one-to-one with paths and registered in Stroke.Segments(). Parameters are exposed by flat index
 * through GetParam, GetParamName and TrySetParam, with the script block placed after any slots
 * that subclasses add, and Clone copies an element by writing it with WriteTo and reading it back
 * with ReadFrom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using static System.Math;
using System.IO;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows;

namespace Geometry
{
    /// <summary>
    /// Subclasses supply the real geometry: CreateInstance for Clone, the Slice, Split,
    /// SplitIndexed and Expand family, and the OnReadExtra and OnWriteExtra hooks, which must stay
    /// paired so that a stream written by one can be read back by the other.
    /// </summary>
    public class SketchElement : ItemNode, IDisposable
    {

        /// <summary>
        /// Returned as it is by Page(); nothing in this class assigns it.
        /// </summary>
        protected OperationKind Kind;
        protected string Label;
        protected int Id;
        protected DrillOperationList Stroke;
        protected Color FillColor;
        /// <summary>
        /// The colour that is shown: DefaultColor while the element is selected, otherwise a copy
        /// of FillColor. Selected and FillColor2 keep it in step before they call UpdateTransform.
        /// </summary>
        protected Color LastColor;
        protected GeometryManager Material;
        protected bool IsSelected;
        /// <summary>
        /// Set by Recalculate, ProcessNodes and ProcessEdges; RefreshState uses it to decide
        /// whether a new Stroke also calls UpdateLinks.
        /// </summary>
        protected bool IsDirty;
        protected bool IsVisible;
        /// <summary>
        /// While true, Dispose keeps pumping events for up to two seconds before it returns.
        /// </summary>
        protected bool IsLocked = false;
        public static double Scale = 1;
        protected bool IsNew;
        protected bool CanEdit;
        protected bool CanDelete;
        protected string ScriptName;
        protected string ScriptKind;
        /// <summary>
        /// True while ReadFrom runs and while Material2 rebuilds links, so code called from those
        /// paths can tell a load or rebind from a user edit.
        /// </summary>
        protected bool IsLoading;
        /// <summary>
        /// Static, so one flag is shared by every element: Initialize sets it, and any Recalculate,
        /// ProcessNodes or ProcessEdges on any instance clears it for all.
        /// </summary>
        protected static bool IsInitialized = false;
        /// <summary>
        /// Argument values for the command named by ScriptName, one per entry of that command's
        /// Arguments. TrySetParam and ReadFrom store them as strings.
        /// </summary>
        protected object[] ScriptValues;
        /// <summary>
        /// Argument values for the command named by ScriptKind, handled in the same way as
        /// ScriptValues but placed after them in the flat parameter layout.
        /// </summary>
        protected object[] ParamDefaults;
        /// <summary>
        /// IsBusy and NeedsRefresh bracket a batch: BeginBatch clears NeedsRefresh, and EndBatch
        /// rebuilds links only if the flag was raised during the batch.
        /// </summary>
        protected bool IsBusy;
        protected bool NeedsRefresh;
        public static bool DebugMode = false;
        /// <summary>
        /// Static colour shared by all elements and shown in place of FillColor while an element is
        /// selected.
        /// </summary>
        public static Color DefaultColor = PlotSeries.PickColor(746, 764);

        public OperationKind Page()
        {
            return Kind;
        }

        public string Title()
        {
            return Label;
        }

        public void Title(string value)
        {
            Label = value;
        }

        public DrillOperationList Stroke2()
        {
            return Stroke;
        }

        /// <summary>
        /// Assigning the same list again does nothing. A new list runs RefreshState, which rebuilds
        /// links only if the element is already marked dirty.
        /// </summary>
        public void Stroke2(DrillOperationList value)
        {
            if (Stroke != value)
            {
                Stroke = value;
                RefreshState();
            }
        }

        /// <summary>
        /// While selected, LastColor keeps the selection colour and the new fill shows only after
        /// Selected(false) copies FillColor back. UpdateTransform runs in both cases so the stored
        /// colour is pushed to the operations.
        /// </summary>
        public void FillColor2(Color value)
        {
            if (FillColor != value)
            {
                FillColor = value;
                if (!IsSelected)
                {
                    LastColor = FillColor;
                }
                UpdateTransform();
            }
        }

        /// <summary>
        /// Only a real change of state swaps LastColor between DefaultColor and FillColor and calls
        /// UpdateTransform; setting the same value twice causes no refresh.
        /// </summary>
        public void Selected(bool value)
        {
            if (IsSelected != value)
            {
                IsSelected = value;

                if (IsSelected)
                {
                    LastColor = DefaultColor;
                }
                else
                {
                    LastColor = FillColor;
                }

                UpdateTransform();
            }
        }

        public virtual GeometryManager Material2()
        {
            return Material;
        }

        /// <summary>
        /// IsLoading is true for the whole UpdateLinks call, so overrides of UpdateLinks see the
        /// flag set while the new manager is bound. It is cleared afterwards without a try/finally,
        /// so an exception in UpdateLinks leaves it true.
        /// </summary>
        public virtual void Material2(GeometryManager value)
        {
            Material = value;
            IsLoading = true;
            UpdateLinks();
            IsLoading = false;
        }

        public bool IsVisible2()
        {
            return IsVisible;
        }

        public void IsVisible2(bool value)
        {
            IsVisible = value;
        }

        public void IsLoading2(bool value)
        {
            IsLoading = value;
        }

        public virtual bool CanEdit2()
        {
            return CanEdit;
        }

        public virtual bool CanDelete2()
        {
            return CanDelete;
        }

        public virtual bool IsReadOnly()
        {
            return false;
        }

        public string ScriptName2()
        {
            return ScriptName;
        }

        public string ScriptKind2()
        {
            return ScriptKind;
        }

        public virtual bool IsPrintable()
        {
            return false;
        }

        public virtual bool IsHidden()
        {
            return false;
        }

        public virtual double Weight()
        {
            return 0;
        }

        public virtual bool IsClosed()
        {
            return false;
        }

        public object[] ParamValues()
        {
            return ScriptValues;
        }

        public object[] ParamDefaults2()
        {
            return ParamDefaults;
        }

        /// <summary>
        /// Returns a new empty list on each call; subclasses return their own editable handle
        /// shapes.
        /// </summary>
        public virtual List<Shape2> Handles()
        {
            return new List<Shape2>();
        }

        public virtual bool IsFilled()
        {
            return false;
        }

        public virtual void NotifySelection(bool value)
        {
            
        }

        /// <summary>
        /// Id starts as the object's hash code and is replaced when ReadFrom or ApplyFilter reads a
        /// stored id. Label, ScriptName and ScriptKind get their defaults from StringDecoder.
        /// </summary>
        public SketchElement(GeometryManager manager) : base()
        {
            Id = GetHashCode();
            Label = StringDecoder.DecodeString(1266591437);
            Material = manager;
            IsVisible = true;
            IsNew = true;
            ScriptName = StringDecoder.Decode(1825513560);
            ScriptKind = StringDecoder.DecodeString3(1419167300);
        }

        /// <summary>
        /// Hides the element first, then waits for IsLocked to clear. Initializer.DoEvents runs on
        /// each pass so that other queued work can release the lock, and after 2000 ms on
        /// Environment.TickCount the method returns even if the lock is still held.
        /// </summary>
        public virtual void Dispose()
        {
            IsVisible = false;

            int deadline = Environment.TickCount + 2000;
            while (IsLocked && deadline > Environment.TickCount)
            {
                Initializer.DoEvents();
            }
        }

        public virtual void OnCreated()
        {
        }

        /// <summary>
        /// Copies by serialization: the new instance shares this element's Stroke and receives
        /// every field that WriteTo writes, including subclass data written through OnWriteExtra.
        /// Stroke must not be null, because its Settings() supplies the document passed to
        /// ReadFrom.
        /// </summary>
        public SketchElement Clone()
        {
            // CreateInstance returns null in this base class, so only subclasses that override it
            // can be cloned.
            SketchElement copy = CreateInstance();
            copy.Stroke2(Stroke);
            // The copy's own constructor-assigned Id and default Label are saved here, because
            // ReadFrom below overwrites both with this element's values.
            int id = copy.Id;
            string label = copy.Label;
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            WriteTo(writer);
            // The stream is rewound so that the reader starts at the first record that WriteTo
            // wrote.
            stream.Position = 0;
            BinaryReader reader = new BinaryReader(stream);
            copy.ReadFrom(reader, Stroke.Settings());
            reader.Close();
            writer.Close();
            stream.Close();
            // Restoring the saved Id and Label means the copy does not share identity with the
            // source; all other fields come from the stream.
            copy.Id = id;
            copy.Label = label;
            return copy;
        }

        protected virtual SketchElement CreateInstance()
        {
            return null;
        }

        public virtual void ApplyHandles(List<Shape2> handles)
        {
            
        }

        public virtual void OnAttached()
        {
        }

        /// <summary>
        /// IsInitialized is static, so this marks every element as initialized before the virtual
        /// OnInitialize hook runs for this one.
        /// </summary>
        public void Initialize()
        {
            IsInitialized = true;
            OnInitialize();
        }

        protected virtual void OnInitialize()
        {
        }

        public virtual void Refresh()
        {
        }

        /// <summary>
        /// UpdateLinks runs only if the element is dirty. An element that has never been
        /// recalculated does not rebuild when its Stroke changes.
        /// </summary>
        protected virtual void RefreshState()
        {
            if (IsDirty)
            {
                UpdateLinks();
            }
        }

        /// <summary>
        /// Printable elements go through ProcessNodes instead. For the rest, a full refresh is
        /// requested before the links are rebuilt and a silent one after; with no Stroke only the
        /// flags change and UpdateLinks runs.
        /// </summary>
        public virtual void Recalculate()
        {
            if (IsPrintable())
            {
                ProcessNodes();
                return;
            }

            IsDirty = true;

            IsInitialized = false;
            if (Stroke != null)
            {
                Stroke.Workspace().RequestFullRefresh();
            }
            UpdateLinks();
            if (Stroke != null)
            {
                Stroke.Workspace().RequestSilentRefresh();
            }
        }

        /// <summary>
        /// Uses the same full/silent bracket as Recalculate around ProcessEdges, which brackets
        /// UpdateLinks again. One call therefore issues two full and two silent refresh requests
        /// when Stroke is set.
        /// </summary>
        public virtual void ProcessNodes()
        {
            IsDirty = true;
            IsInitialized = false;
            if (Stroke != null)
            {
                Stroke.Workspace().RequestFullRefresh();
            }
            ProcessEdges();
            if (Stroke != null)
            {
                Stroke.Workspace().RequestSilentRefresh();
            }
        }

        protected virtual void ProcessEdges()
        {
            IsDirty = true;
            IsInitialized = false;
            if (Stroke != null)
            {
                Stroke.Workspace().RequestFullRefresh();
            }
            UpdateLinks();
            if (Stroke != null)
            {
                Stroke.Workspace().RequestSilentRefresh();
            }
        }

        public virtual void OnRemoved()
        {
        }

        /// <summary>
        /// Concatenates the segment lists of all groups in order. Initializer.DoEvents after each
        /// group keeps the UI responsive during long builds.
        /// </summary>
        protected List<PointList> BuildSegments(List<List<Shape2>> groups)
        {
            List<PointList> result = new List<PointList>();
            foreach (List<Shape2> group in groups)
            {
                result.AddRange(BuildSegment(group));
                Initializer.DoEvents();
            }
            return result;
        }

        /// <summary>
        /// A single shape returns its own segments unchanged. Several shapes are stitched into one
        /// point list that drops each piece's last point and adds the final piece's last point
        /// once. Example: [A,B] and [B,C] give A,B then C, so the result is A,B,C. Shapes with zero
        /// or several segments are skipped, and an empty list of shapes yields one empty PointList.
        /// </summary>
        protected List<PointList> BuildSegment(List<Shape2> shapes)
        {
            List<PointList> result = null;
            if (shapes.Count == 1)
            {
                result = shapes[0].GetSegments();
            }
            else
            {
                result = new List<PointList>();

                PointList points = new PointList();
                PointList last = null;

                foreach (Shape2 shape in shapes)
                {
                    List<PointList> segments = shape.GetSegments();

                    if (segments.Count == 1)
                    {
                        last = segments[0];

                        points.AddRange(last.GetRange(0, last.Count - 1));
                    }
                }
                if (last != null)
                {
                    points.Add(last[last.Count - 1]);
                }
                // Removes consecutive duplicate points. The i-- makes the same index be compared
                // again after a removal, so runs of three or more equal points collapse to one.
                for (int i = 0; i < points.Count - 1; i++)
                {
                    if (points[i] == points[i + 1])
                    {
                        points.RemoveAt(i--);
                    }
                }

                result.Add(points);
            }
            return result;
        }

        /// <summary>
        /// Matches by ZIndex alone and returns the first candidate with an equal value, or null if
        /// there is none.
        /// </summary>
        protected Shape2 FindMatch(Shape2 shape, List<Shape2> candidates)
        {
            foreach (Shape2 candidate in candidates)
            {
                if (shape.ZIndex() == candidate.ZIndex())
                {
                    return candidate;
                }
            }
            return null;
        }

        public virtual void OnBoundsChanged(Rect3D bounds)
        {
        }

        /// <summary>
        /// Keeps one PathOutline for each usable path. A path is usable when its first segment
        /// IsClosed or its start point equals its end point. New outlines are created and
        /// registered in Stroke.Segments() only while the list holds fewer entries than paths, so
        /// on return the outline count equals the number of usable paths.
        /// </summary>
        protected List<PathOutline> ResolveNodes(List<PathOutline> outlines, List<SegmentPath> paths)
        {
            List<SegmentPath> used = new List<SegmentPath>();
            foreach (SegmentPath path in paths)
            {
                if (!path[0].IsClosed)
                {
                    if (!(path[0].StartPoint == path[path.Count - 1].EndPoint))
                    {
                        continue;
                    }
                }
                if (outlines.Count < paths.Count)
                {
                    PathOutline outline = new PathOutline(Material);
                    outlines.Add(outline);
                    outline.SetTint(FillColor);
                    outline.SetTag(this);
                    outline.SetSegments(path);
                    Stroke.Segments().Add(outline);
                }
                used.Add(path);
            }

            // Surplus outlines are removed from the end. Each is disposed and taken out of
            // Stroke.Segments() as well as the local list, so no orphan stays registered.
            while (outlines.Count > used.Count)
            {
                PathOutline outline = outlines[outlines.Count - 1];
                outline.Dispose();
                Stroke.Segments().Remove(outline);

                outlines.Remove(outline);
            }
            for (int i = 0; i < used.Count; i++)
            {
                outlines[i].SetSegments(used[i]);
                // An outline whose GetTint() is true and whose GetIsClosed() path still contains
                // its GetTag() entry (FindSegmentIndex is not -1) is measured again. Every other
                // outline restarts with Begin at the first start point of its path.
                if (outlines[i].GetTint() && outlines[i].GetIsClosed().FindSegmentIndex(outlines[i].GetTag()) != -1)
                {
                    outlines[i].Measure();
                }
                else
                {
                    outlines[i].Begin(outlines[i].GetIsClosed()[0].StartPoint);
                }
            }
            return outlines;
        }

        /// <summary>
        /// With an empty list, one ArcPattern is created and registered for each usable path, using
        /// the same closed-path test as ResolveNodes. With a non-empty list all paths are taken
        /// unfiltered, so the existing list must already hold at least one pattern per path.
        /// </summary>
        protected virtual List<ArcPattern> LayoutHandles(List<ArcPattern> patterns, List<SegmentPath> paths, double width, double depth, bool isClosed, bool reverse)
        {
            List<SegmentPath> used = new List<SegmentPath>();
            if (patterns.Count == 0)
            {
                foreach (SegmentPath path in paths)
                {
                    if (!path[0].IsClosed)
                    {
                        if (!(path[0].StartPoint == path[path.Count - 1].EndPoint))
                        {
                            continue;
                        }
                    }

                    ArcPattern pattern = new ArcPattern(Material);
                    patterns.Add(pattern);
                    pattern.SetTint(FillColor);
                    pattern.SetTag(this);
                    pattern.SetPath(path);

                    Stroke.Segments().Add(pattern);
                    used.Add(path);
                }
            }
            else
            {
                used.AddRange(paths);
            }

            while (patterns.Count > used.Count)
            {
                ArcPattern pattern = patterns[patterns.Count - 1];
                pattern.Dispose();
                Stroke.Segments().Remove(pattern);

                patterns.Remove(pattern);
            }

            for (int i = 0; i < used.Count; i++)
            {
                patterns[i].SetPath(used[i]);
                // Patterns with GetTint() true are rebuilt as arcs from width and depth. The
                // others are placed at the midpoint of the first IsStraight segment of their path,
                // or of segment 0 when none is straight. In both cases the closed and clockwise
                // flags come from the pattern's own GetIsClosed() path.
                if (patterns[i].GetTint())
                {
                    patterns[i].ConfigureArc(width, depth, patterns[i].GetIsClosed().GetIsClosed(), patterns[i].GetIsClosed().GetClockwise(), reverse);
                }
                else
                {
                    int straightIndex = -1;
                    for (int j = 0; j < used[i].Count; j++)
                    {
                        if (used[i][j].IsStraight)
                        {
                            straightIndex = j;
                            break;
                        }
                    }

                    if (straightIndex == -1)
                    {
                        straightIndex = 0;
                    }
                    patterns[i].Configure(used[i][straightIndex].ArcMidpoint, width, depth, patterns[i].GetIsClosed().GetIsClosed(), patterns[i].GetIsClosed().GetClockwise(), reverse);
                }
            }
            return patterns;
        }

        /// <summary>
        /// Same matching and trimming as LayoutHandles. The difference is that the caller's
        /// isClosed is passed on instead of the pattern's own flag, and flag takes the last
        /// argument slot of ConfigureArc and Configure.
        /// </summary>
        protected virtual List<ArcPattern> LayoutHandlesWithFlag(List<ArcPattern> patterns, List<SegmentPath> paths, double width, double depth, bool isClosed, bool reverse, bool flag)
        {
            List<SegmentPath> used = new List<SegmentPath>();
            if (patterns.Count == 0)
            {
                foreach (SegmentPath path in paths)
                {
                    if (!path[0].IsClosed)
                    {
                        if (!(path[0].StartPoint == path[path.Count - 1].EndPoint))
                        {
                            continue;
                        }
                    }

                    ArcPattern pattern = new ArcPattern(Material);
                    patterns.Add(pattern);
                    pattern.SetTint(FillColor);
                    pattern.SetTag(this);
                    pattern.SetPath(path);

                    Stroke.Segments().Add(pattern);
                    used.Add(path);
                }
            }
            else
            {
                used.AddRange(paths);
            }

            while (patterns.Count > used.Count)
            {
                ArcPattern pattern = patterns[patterns.Count - 1];
                pattern.Dispose();
                Stroke.Segments().Remove(pattern);

                patterns.Remove(pattern);
            }

            for (int i = 0; i < used.Count; i++)
            {
                patterns[i].SetPath(used[i]);
                if (patterns[i].GetTint())
                {
                    patterns[i].ConfigureArc(width, depth, isClosed, patterns[i].GetIsClosed().GetClockwise(), flag);
                }
                else
                {
                    int straightIndex = -1;
                    for (int j = 0; j < used[i].Count; j++)
                    {
                        if (used[i][j].IsStraight)
                        {
                            straightIndex = j;
                            break;
                        }
                    }

                    if (straightIndex == -1)
                    {
                        straightIndex = 0;
                    }
                    patterns[i].Configure(used[i][straightIndex].ArcMidpoint, width, depth, isClosed, patterns[i].GetIsClosed().GetClockwise(), flag);
                }
            }
            return patterns;
        }

        /// <summary>
        /// Builds one loop per path from the pattern at the same index, so patterns needs at least
        /// paths.Count entries. Measure() gives the index m of the segment that follows the
        /// pattern's GetIsVisible() segment, and Close() gives the index c of the segment that ends
        /// at the start of its GetTag() segment. The loop closes with a straight segment back to
        /// the start of GetIsVisible().
        /// </summary>
        protected virtual List<SegmentPath> ExtractPaths(List<ArcPattern> patterns, List<SegmentPath> paths)
        {
            List<SegmentPath> result = new List<SegmentPath>();
            for (int i = 0; i < paths.Count; i++)
            {
                // Works on a clone so that editing the first and last segments does not change the
                // caller's path.
                SegmentPath source = paths[i].Clone();
                SegmentPath path = new SegmentPath();
                path.Add(patterns[i].GetIsVisible());
                Arc2 first = source[patterns[i].Measure()].Clone();
                first.StartPoint = patterns[i].GetIsVisible().EndPoint;
                // For a closed segment, start and end are the same point, so the end moves along
                // with the new start.
                if (first.IsClosed)
                {
                    first.EndPoint = first.StartPoint;
                }
                path.Add(first);
                for (int j = patterns[i].Measure() + 1; j < source.Count; j++)
                {
                    path.Add(source[j]);
                }
                // Segments are taken from m+1 to the end, then source[0..m] when m is greater than
                // c, then source[0..c-1]. Example with four segments, m=2 and c=1: the altered
                // segment 2, then 3, then 0, 1 and 2, then 0, then the cut segment 1.
                if (patterns[i].Measure() > patterns[i].Close())
                {
                    for (int j = 0; j <= patterns[i].Measure() && j < source.Count; j++)
                    {
                        path.Add(source[j]);
                    }
                }
                for (int j = 0; j < patterns[i].Close() && j < source.Count; j++)
                {
                    path.Add(source[j]);
                }

                // When entry and exit fall on the same closed segment and the visible end already
                // meets the tag start, no cut copy of that segment is added.
                bool joined = patterns[i].Measure() == patterns[i].Close()
                    && source[patterns[i].Measure()].IsClosed
                    && patterns[i].GetIsVisible().EndPoint == patterns[i].GetTag().StartPoint;
                if (!joined)
                {
                    Arc2 last = source[patterns[i].Close()].Clone();
                    if (last.IsClosed)
                    {
                        last.SetEndPoint(patterns[i].GetTag().StartPoint);
                    }
                    else
                    {
                        last.EndPoint = patterns[i].GetTag().StartPoint;
                    }
                    if (last.IsClosed)
                    {
                        // A cut closed segment is rebuilt as an arc from the loop's first start
                        // point, keeping its centre, new end and direction.
                        last = new Arc2(first.StartPoint, last.CenterPoint, last.EndPoint, last.IsClockwise, null);
                    }
                    path.Add(last);
                }

                path.Add(patterns[i].GetTag());
                path.Add(new Arc2(patterns[i].GetTag().EndPoint, patterns[i].GetIsVisible().StartPoint, null));
                // Tags the new loop with its source path so that later steps can trace it back.
                path.SetTag(paths[i]);
                result.Add(path);
            }
            return result;
        }

        /// <summary>
        /// The first loop resizes the list to count and points every connector at each path in
        /// turn, so afterwards all of them refer to the last path. Connectors are then grouped by
        /// the path they refer to, and every group is topped up to count, which leaves count
        /// connectors per path in the list and in Stroke.Segments().
        /// </summary>
        protected virtual List<RouteConnector2> Arrange(List<RouteConnector2> connectors, List<SegmentPath> paths, int count, double width, double depth)
        {
            for (int i = 0; i < paths.Count; i++)
            {
                SegmentPath path = paths[i];
                for (int j = 0; j < connectors.Count; j++)
                {
                    RouteConnector2 connector = connectors[j];
                    connector.SetTint(FillColor);
                    connector.SetTag(this);
                    connector.SetSegments(path);
                    connector.SetAnchorIndex(j + 1);
                }
                for (int j = connectors.Count; j < count; j++)
                {
                    RouteConnector2 connector = new RouteConnector2(Material);
                    connectors.Add(connector);
                    connector.SetTint(FillColor);
                    connector.SetTag(this);
                    connector.SetSegments(path);
                    connector.SetAnchorIndex(j + 1);
                    Stroke.Segments().Add(connector);
                }
                while (connectors.Count > count)
                {
                    RouteConnector2 connector = connectors[connectors.Count - 1];
                    Stroke.Segments().Remove(connector);
                    connectors.Remove(connector);
                    connector.Dispose();
                }
            }

            // groups is indexed by each connector's position in paths. A path that no connector
            // refers to gets an empty group here and is filled by the next loop.
            List<RouteConnector2>[] groups = new List<RouteConnector2>[paths.Count];
            for (int i = 0; i < connectors.Count; i++)
            {
                int pathIndex = paths.IndexOf(connectors[i].GetIsClosed());
                if (groups[pathIndex] == null)
                {
                    groups[pathIndex] = new List<RouteConnector2>();
                }
                groups[pathIndex].Add(connectors[i]);
            }
            for (int i = 0; i < groups.Length; i++)
            {
                if (groups[i] == null)
                {
                    groups[i] = new List<RouteConnector2>();
                }
                while (groups[i].Count < count)
                {
                    RouteConnector2 connector = new RouteConnector2(Material);
                    connectors.Add(connector);
                    connector.SetTint(FillColor);
                    connector.SetTag(this);
                    connector.SetSegments(paths[i]);
                    // This anchor index is provisional; the placement loop below sets every
                    // connector in a group to the group's index.
                    connector.SetAnchorIndex(groups[i].Count - 1);
                    Stroke.Segments().Add(connector);
                    groups[i].Add(connector);
                }
            }

            int anchor = 0;
            foreach (List<RouteConnector2> group in groups)
            {
                if (group.Count > 0)
                {
                    // Works on a clone because the walk below replaces segments with their split
                    // remainders.
                    SegmentPath outline = group[0].GetIsClosed().Clone();
                    Point3D[] positions = new Point3D[group.Count];
                    for (int i = 0; i < group.Count; i++)
                    {
                        positions[i] = outline[0].StartPoint;
                    }

                    // Spaces n connectors evenly along the path, with the first one half a step
                    // in. Example: length 100 and four connectors give step 25 and targets 12.5,
                    // 37.5, 62.5 and 87.5.
                    double step = outline.Length() / group.Count;
                    double target = step / 2;
                    int segment = 0;
                    double covered = 0;
                    for (int i = 0; i < group.Count; i++)
                    {
                        while (covered < target)
                        {
                            // Whole segments that end before the target are added to covered and
                            // skipped. Otherwise the segment is split at the remaining distance,
                            // the cut point becomes the position, and the remainder replaces the
                            // segment so the next target is measured from the cut.
                            if (covered + outline[segment].Length < target)
                            {
                                covered += outline[segment].Length;
                                segment++;
                                continue;
                            }
                            SegmentPath parts = outline[segment].SplitByLength(target - covered);
                            positions[i] = parts[0].EndPoint;
                            covered += parts[0].Length;
                            target += step;
                            outline[segment] = parts[1];
                            break;
                        }
                    }

                    for (int i = 0; i < group.Count; i++)
                    {
                        group[i].SetAnchorIndex(anchor);
                        // Connectors with GetTint() true only take the new width and depth. The
                        // others are placed at their computed position.
                        if (group[i].GetTint())
                        {
                            group[i].Resize(width, depth);
                        }
                        else
                        {
                            group[i].Configure(positions[i], width, depth);
                        }
                    }
                }
                anchor++;
            }
            return connectors;
        }

        /// <summary>
        /// Splits path into pieces at the connectors and sends the cut between each connector's
        /// entry point GetIsVisible() and exit point GetTag() down to bottom. Measure() and Close()
        /// give the segment indexes of entry and exit. At least one connector is needed.
        /// </summary>
        protected virtual List<SegmentPath> SampleSegments(List<RouteConnector2> connectors, SegmentPath path, double top, double bottom)
        {
            List<SegmentPath> result = new List<SegmentPath>();
            // After the comparer sort, connectors that lie on the same segment are ordered by
            // distance from that segment's start.
            connectors.Sort(new MatrixStackHelper());
            for (int i = 0; i < connectors.Count - 1; i++)
            {
                if (connectors[i].Measure() != connectors[i + 1].Measure())
                {
                    continue;
                }
                Arc2 segment = path[connectors[i].Measure()];
                SegmentPath first = segment.SplitAt(connectors[i].GetAnchorPoint());
                SegmentPath second = segment.SplitAt(connectors[i + 1].GetAnchorPoint());
                // When the later connector is nearer the start of the shared segment, the two are
                // swapped. Setting i to -1 restarts the scan at 0, so the pass repeats until no
                // pair is out of order.
                if (second[0].Length < first[0].Length)
                {
                    RouteConnector2 swap = connectors[i];
                    connectors[i] = connectors[i + 1];
                    connectors[i + 1] = swap;
                    i = -1;
                }
            }

            bool done = false;
            int index = 0;
            int segmentIndex = -1;
            SegmentPath current = new SegmentPath();
            current.SetTag(path.GetTag());
            result.Add(current);
            while (!done)
            {
                Arc2 arc;
                // A second connector on the segment that the previous one ended on reuses the last
                // arc already in the piece and shortens it, instead of copying the path segment
                // again.
                if (current.Count > 0 && segmentIndex == connectors[index].Measure())
                {
                    current.GetLast().SetEndPoint(connectors[index].GetIsVisible());
                    current.GetLast().SetEndCoordinate(top);
                    arc = current.GetLast();
                }
                else
                {
                    for (segmentIndex++; segmentIndex < connectors[index].Measure(); segmentIndex++)
                    {
                        current.Add(path[segmentIndex]);
                    }
                    arc = path[connectors[index].Measure()].Clone();
                    arc.SetEndPoint(connectors[index].GetIsVisible());
                    arc.SetEndCoordinate(top);
                    current.Add(arc);
                }

                Point3D end = arc.EndPoint;
                end.Z = bottom;
                // A vertical plunge from top to bottom at the entry point.
                current.Add(new Arc2(new Point3D(arc.EndPoint.X, arc.EndPoint.Y, top), end, null));

                for (segmentIndex = connectors[index].Measure(); segmentIndex < connectors[index].Close(); segmentIndex++)
                {
                    // Segments between entry and exit are taken from path itself, not cloned, so
                    // their start points and depth are changed in the caller's path.
                    Arc2 segment = path[segmentIndex];
                    segment.SetStartPoint(current.GetLast().EndPoint);
                    segment.SetDepth(bottom);
                    current.Add(segment);
                    end = segment.EndPoint;
                }

                arc = path[connectors[index].Close()].Clone();
                arc.SetStartPoint(end);
                arc.SetEndPoint(connectors[index].GetTag());
                arc.SetEndCoordinate(bottom);
                current.Add(arc);

                // The piece is closed at the exit point. The next piece starts there at top height
                // with no rising segment, so the cut is left at bottom depth.
                current = new SegmentPath();
                current.SetTag(path.GetTag());
                result.Add(current);

                arc = path[connectors[index].Close()].Clone();
                arc.SetStartPoint(connectors[index].GetTag());
                arc.SetStartCoordinate(top);
                current.Add(arc);
                index++;

                // After the last connector, the rest of the path goes into the final piece and
                // segmentIndex reaches path.Count, which ends the loop.
                if (index == connectors.Count)
                {
                    for (segmentIndex = connectors[index - 1].Close() + 1; segmentIndex < path.Count; segmentIndex++)
                    {
                        current.Add(path[segmentIndex]);
                    }
                }
                if (segmentIndex >= path.Count)
                {
                    done = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a lead-in that descends at angle degrees. Any angle that is not positive, including
        /// NaN, returns the path unchanged.
        /// </summary>
        protected SegmentPath Trim(SegmentPath path, double top, double bottom, double angle, double finalDepth)
        {
            if (!(angle > 0))
            {
                return path;
            }

            // Closed loop: the ramp descends over the first part of the loop to the midpoint
            // depth, a reversed copy continues from there down to bottom, and then the full path
            // follows. Example: top 0 and bottom -10 give middle -5.
            if (path[0].StartPoint == path[path.Count - 1].EndPoint)
            {
                double halfDepth = Math.Abs(top - bottom) / 2;
                double middle = bottom - (bottom - top) / 2;
                // The horizontal length over which the ramp runs, scaled from half the depth
                // difference by a function of the angle.
                double remaining = halfDepth * AlternateItemSet.ApplyMathFunction(CurveMath.ToRadians(angle), 362, 310);
                SegmentPath ramp = new SegmentPath();
                int index = 0;
                double level = top;
                while (remaining > 0 && index < path.Count)
                {
                    Arc2 segment = path[index++];
                    Arc2 piece;
                    if (!segment.IsCurved)
                    {
                        if (segment.Length < remaining)
                        {
                            level -= segment.Length / AlternateItemSet.ApplyMathFunction(CurveMath.ToRadians(angle), 149, 201);
                            remaining -= segment.Length;
                            piece = segment.Clone();
                            piece.SetEndCoordinate(level);
                        }
                        else
                        {
                            // The segment where the remaining length runs out is cut at that
                            // distance and ends exactly at the middle depth, which also ends the
                            // ramp.
                            Point3D end = PointMath.Offset(segment.StartPoint, PointMath.Direction(segment.StartPoint, segment.EndPoint), remaining);
                            piece = new Arc2(segment.StartPoint, end, null);
                            piece.SetEndCoordinate(middle);
                            remaining = 0;
                        }
                    }
                    else
                    {
                        if (segment.Length < remaining)
                        {
                            level -= segment.Length / AlternateItemSet.ApplyMathFunction(CurveMath.ToRadians(angle), 817, 877);
                            remaining -= segment.Length;
                            piece = segment.Clone();
                            piece.SetEndCoordinate(level);
                        }
                        else
                        {
                            SegmentPath parts = segment.SplitByLength(remaining);
                            piece = parts.GetFirst();
                            piece.SetEndCoordinate(middle);
                            remaining = 0;
                        }
                    }

                    // Each piece starts at the end height of the previous piece, so the ramp has
                    // no steps where pieces meet.
                    if (ramp.Count > 0)
                    {
                        piece.SetStartCoordinate(ramp.GetLast().EndPoint.Z);
                    }
                    else
                    {
                        piece.SetStartCoordinate(top);
                    }
                    ramp.Add(piece);
                }

                SegmentPath back = new SegmentPath();
                for (int i = ramp.Count - 1; i >= 0; i--)
                {
                    Arc2 piece = ramp[i].Clone();
                    piece.Reverse(true);
                    // The reversed copy ends at top + bottom minus the original start height,
                    // mirroring the ramp about the middle depth. Example: a piece that started at
                    // 0 with top 0 and bottom -10 now ends at -10.
                    piece.SetEndCoordinate(top + bottom - ramp[i].StartPoint.Z);
                    back.Add(piece);
                }
                ramp.AddRange(back);
                ramp.AddRange(path);
                return ramp;
            }

            SegmentPath result = new SegmentPath();
            // A path of a single closed segment gets no ramp. It is returned as a copy, and on the
            // final depth a second copy follows after ScaleSegments moves the caller's own path to
            // bottom.
            if (path.Count == 1 && path[0].IsClosed)
            {
                result.AddRange(path.Clone());
                if (bottom == finalDepth)
                {
                    path.ScaleSegments(bottom);
                    result.AddRange(path.Clone());
                }
                return result;
            }

            // Open path: the descent is spread over the whole path length. Because length shrinks
            // by each segment's length, the splitting branch is reached only when the rest of the
            // path is no longer than the current segment.
            SegmentPath descent = new SegmentPath();
            double length = path.Length();
            // With bottom at zero this ratio is infinite, or NaN for a zero-length path, since
            // double division does not throw.
            double slope = AlternateItemSet.ApplyMathFunction(length / Math.Abs(bottom), 623, 562);
            int position = 0;
            double depth = top;
            while (position < path.Count)
            {
                Arc2 segment = path[position++];
                Arc2 piece;
                if (!segment.IsCurved)
                {
                    if (segment.Length < length)
                    {
                        depth -= segment.Length / AlternateItemSet.ApplyMathFunction(slope, 388, 472);
                        length -= segment.Length;
                        piece = segment.Clone();
                        piece.SetEndCoordinate(depth);
                    }
                    else
                    {
                        Point3D end = PointMath.Offset(segment.StartPoint, PointMath.Direction(segment.StartPoint, segment.EndPoint), length);
                        piece = new Arc2(segment.StartPoint, end, null);
                        piece.SetEndCoordinate(bottom);
                        length = 0;
                    }
                }
                else
                {
                    if (segment.Length < length)
                    {
                        depth -= segment.Length / AlternateItemSet.ApplyMathFunction(slope, 841, 789);
                        length -= segment.Length;
                        piece = segment.Clone();
                        piece.SetEndCoordinate(depth);
                    }
                    else
                    {
                        SegmentPath parts = segment.SplitByLength(length);
                        piece = parts.GetFirst();
                        piece.SetEndCoordinate(bottom);
                        length = 0;
                    }
                }

                if (descent.Count > 0)
                {
                    piece.SetStartCoordinate(descent.GetLast().EndPoint.Z);
                }
                else
                {
                    piece.SetStartCoordinate(top);
                }
                descent.Add(piece);
            }

            if (descent.Count > 0)
            {
                // The last piece is forced to end exactly at bottom, and SnapNodes then raises any
                // point that overshot below it.
                descent[descent.Count - 1].SetEndCoordinate(bottom);
            }
            SnapNodes(descent, bottom);
            result.AddRange(descent.Clone());
            // On the final depth, a copy of the descent is followed by the same segments moved to
            // bottom, which adds a pass at full depth.
            if (bottom == finalDepth)
            {
                descent.ScaleSegments(bottom);
                result.AddRange(descent);
            }
            return result;
        }

        /// <summary>
        /// Clamps start, end and, for curved segments, centre heights to no lower than minimum. The
        /// segments are changed in place and the same path is returned. Example: with minimum -5,
        /// an end at -5.2 becomes -5.
        /// </summary>
        protected SegmentPath SnapNodes(SegmentPath path, double minimum)
        {
            foreach (Arc2 segment in path)
            {
                if (segment.StartPoint.Z < minimum)
                {
                    segment.SetStartCoordinate(minimum);
                }
                if (segment.EndPoint.Z < minimum)
                {
                    segment.SetEndCoordinate(minimum);
                }
                if (segment.IsCurved)
                {
                    if (segment.CenterPoint.Z < minimum)
                    {
                        segment.SetCenterCoordinate(minimum);
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// The base element produces no toolpaths; this method and the ones below return empty
        /// results or zero until a subclass overrides them.
        /// </summary>
        public virtual List<SegmentPath> Slice(double top, double bottom, double step, double finish)
        {
            return new List<SegmentPath>();
        }

        public virtual List<SegmentPath> Split(double top, double bottom, double step, double finish)
        {
            return new List<SegmentPath>();
        }

        public virtual int GetCount()
        {
            return 0;
        }

        public virtual int GetLevel()
        {
            return 0;
        }

        public virtual bool IsCurved()
        {
            return false;
        }

        public virtual List<SegmentPath> SplitIndexed(int index, double top, double bottom, double step, double finish)
        {
            return new List<SegmentPath>();
        }

        public virtual List<SegmentPath> Expand(int index, double top, double bottom, double step, double finish)
        {
            return new List<SegmentPath>();
        }

        /// <summary>
        /// Each group is built on its own, so paths never join across groups even when their end
        /// points touch.
        /// </summary>
        public List<SegmentPath> BuildPaths(List<List<Shape2>> groups)
        {
            List<SegmentPath> result = new List<SegmentPath>();
            foreach (List<Shape2> group in groups)
            {
                result.AddRange(BuildPath(group));
            }
            return result;
        }

        /// <summary>
        /// Converts each shape into Arc2 segments and chains them while each new start lies within
        /// CurveMath.Tolerance of the previous end; a gap starts a new path. Shape kinds not listed
        /// below are ignored.
        /// </summary>
        protected List<SegmentPath> BuildPath(List<Shape2> shapes)
        {
            List<SegmentPath> result = new List<SegmentPath>();
            SegmentPath current = new SegmentPath();
            result.Add(current);
            foreach (Shape2 shape in shapes)
            {
                switch (shape.Layout())
                {
                    case ShapeKind.Line:
                        current = AppendSegment(result, current, new Arc2(shape.Points2()[0], shape.Points2()[1], null));
                        break;
                    case ShapeKind.Polyline:
                        for (int i = 0; i < shape.Points2().Count - 1; i++)
                        {
                            current = AppendSegment(result, current, new Arc2(shape.Points2()[i], shape.Points2()[i + 1], null));
                        }
                        // A closed polyline also gets a segment from its last point back to its
                        // first.
                        if (((PolylineShape)shape).IsClosed())
                        {
                            current = AppendSegment(result, current, new Arc2(shape.Points2()[shape.Points2().Count - 1], shape.Points2()[0], null));
                        }
                        break;
                    case ShapeKind.Arc:
                        current = AppendSegment(result, current, new Arc2(shape.Points2()[0], shape.Points2()[1], shape.Points2()[2], ((ArcShape3)shape).IsFlipped, null));
                        break;
                    case ShapeKind.Circle:
                        {
                            // A circle becomes one arc that starts and ends at the point one
                            // radius along +X from the centre, with the centre point and a true
                            // direction flag.
                            RoundHandle circle = (RoundHandle)shape;
                            Point3D center = circle.Center;
                            current = AppendSegment(result, current, new Arc2(
                                center.X + circle.Radius, center.Y, center.Z,
                                center.X, center.Y, center.Z,
                                center.X + circle.Radius, center.Y, center.Z,
                                true, null));
                            break;
                        }
                    case ShapeKind.Ellipse:
                    case ShapeKind.Spline:
                    case ShapeKind.Bezier:
                        // Ellipses, splines and Bezier curves are added as the flattened point
                        // lists returned by GetSegments.
                        foreach (PointList points in shape.GetSegments())
                        {
                            current = AppendPoints(result, current, points);
                        }
                        break;
                    case ShapeKind.Composite:
                        // Composite shapes are built recursively and each sub-path is flattened to
                        // points before it is chained, so their arcs are added again through
                        // AddPoints.
                        foreach (SegmentPath path in BuildPath(((CompositeShape)shape).NeedsRedraw()))
                        {
                            current = AppendPoints(result, current, path.ToPointList());
                        }
                        break;
                }
            }

            // Removes empty paths. The first path stays empty when the first shape cannot be
            // joined or no shape produced segments.
            for (int i = 0; i < result.Count; i++)
            {
                if (result[i].Count == 0)
                {
                    result.RemoveAt(i--);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the path that received the segment, which the caller must use as its new current
        /// path. Example: with a tolerance of 0.001, a gap of 0.0005 continues the path and a gap
        /// of 0.01 starts a new one.
        /// </summary>
        private SegmentPath AppendSegment(List<SegmentPath> paths, SegmentPath current, Arc2 segment)
        {
            if (current.Count == 0)
            {
                current.Add(segment);
                return current;
            }
            if (PointMath.Distance(current[current.Count - 1].EndPoint, segment.StartPoint) < CurveMath.Tolerance)
            {
                current.Add(segment);
                return current;
            }
            SegmentPath path = new SegmentPath();
            path.Add(segment);
            paths.Add(path);
            return path;
        }

        /// <summary>
        /// The points are converted first. An empty current path takes them in place, and otherwise
        /// they join on a gap under tolerance or start a new path that is added to the list.
        /// </summary>
        private SegmentPath AppendPoints(List<SegmentPath> paths, SegmentPath current, PointList points)
        {
            SegmentPath path = new SegmentPath();
            path.AddPoints(points, null);
            if (current.Count == 0)
            {
                current.AddRange(path);
                return current;
            }
            if (PointMath.Distance(current[current.Count - 1].EndPoint, path[0].StartPoint) < CurveMath.Tolerance)
            {
                current.AddRange(path);
                return current;
            }
            paths.Add(path);
            return path;
        }

        /// <summary>
        /// Orders paths greedily by nearest start and rotates each chosen path to begin at its
        /// nearest segment. Empty paths are removed from the input list first. On return the input
        /// list holds the same ordered paths as the result.
        /// </summary>
        protected List<SegmentPath> MergePaths(List<SegmentPath> paths)
        {
            List<SegmentPath> result = new List<SegmentPath>();
            for (int i = 0; i < paths.Count; i++)
            {
                if (paths[i].Count == 0)
                {
                    paths.RemoveAt(i--);
                }
            }
            if (paths.Count == 0)
            {
                return paths;
            }

            Point3D position = paths[0][0].StartPoint;
            while (paths.Count > 0)
            {
                Initializer.DoEvents();
                int bestPath = 0;
                int bestSegment = 0;
                // The first path is compared by its first segment only, while every segment of the
                // other paths is checked; ties keep the earlier choice.
                double bestDistance = PointMath.Distance(position, paths[0][0].StartPoint);
                for (int i = 1; i < paths.Count; i++)
                {
                    for (int j = 0; j < paths[i].Count; j++)
                    {
                        double distance = PointMath.Distance(position, paths[i][j].StartPoint);
                        if (distance < bestDistance)
                        {
                            bestDistance = distance;
                            bestPath = i;
                            bestSegment = j;
                        }
                    }
                }
                // RotateStart makes the chosen segment the first of its path, so the tool enters
                // at the nearest point.
                if (bestSegment > 0)
                {
                    paths[bestPath].RotateStart(bestSegment);
                }
                position = paths[bestPath][paths[bestPath].Count - 1].EndPoint;
                result.Add(paths[bestPath]);
                paths.RemoveAt(bestPath);
            }
            // The input list is empty at this point and is refilled with the ordered paths.
            paths.AddRange(result);
            return result;
        }

        /// <summary>
        /// Like MergePaths, but the first path keeps its place and its original start. Ordering
        /// continues from the end of each chosen path, every segment of every remaining path is a
        /// candidate, and the input list is left empty.
        /// </summary>
        protected List<SegmentPath> SortPaths(List<SegmentPath> paths)
        {
            int lastTick = Environment.TickCount;
            int interval = 100;
            List<SegmentPath> result = new List<SegmentPath>();
            for (int i = 0; i < paths.Count; i++)
            {
                if (paths[i].Count == 0)
                {
                    paths.RemoveAt(i--);
                }
            }
            if (paths.Count == 0)
            {
                return paths;
            }

            Point3D position = paths[0].GetLast().EndPoint;
            result.Add(paths[0]);
            paths.RemoveAt(0);
            while (paths.Count > 0)
            {
                int bestSegment = 0;
                int bestPath = 0;
                double bestDistance = double.MaxValue;
                for (int i = 0; i < paths.Count; i++)
                {
                    SegmentPath path = paths[i];
                    for (int j = 0; j < path.Count; j++)
                    {
                        double distance = PointMath.Distance(position, path[j].StartPoint);
                        if (distance < bestDistance)
                        {
                            bestDistance = distance;
                            bestSegment = j;
                            bestPath = i;
                        }
                    }
                }
                if (bestPath >= 0 && paths.Count > 0)
                {
                    if (bestSegment > 0)
                    {
                        paths[bestPath].RotateStart(bestSegment);
                    }
                    result.Add(paths[bestPath]);
                    paths.RemoveAt(bestPath);
                    position = result[result.Count - 1].GetLast().EndPoint;
                }
                // Events are pumped at most about every 100 ms, so long sorts stay responsive
                // without a yield on every pass.
                if (Environment.TickCount - lastTick > interval)
                {
                    BoundsMath.DoEvents();
                    lastTick = Environment.TickCount;
                }
            }
            return result;
        }

        protected void SetFlags(List<SegmentPath> paths, bool clockwise)
        {
            foreach (SegmentPath path in paths)
            {
                path.SetClockwise(clockwise);
            }
        }

        public virtual List<Shape2> GetHandles()
        {
            return new List<Shape2>();
        }

        public virtual void OnBeforeSave()
        {
        }

        public virtual void OnAfterLoad()
        {
        }

        /// <summary>
        /// Keeps the parts of path at or below the plane Z = level. Segments entirely above the
        /// plane end the current piece. Pieces whose ends lie within tolerance of each other are
        /// then joined by short straight links.
        /// </summary>
        protected List<SegmentPath> Outline(SegmentPath path, double level, double tolerance)
        {
            List<SegmentPath> pieces = new List<SegmentPath>();
            List<SegmentPath> result = new List<SegmentPath>();
            Vector3D normal = new Vector3D(0, 0, 1);
            Point3D origin = new Point3D(0, 0, level);
            // Compared squared, so no square root is needed per test. Example: tolerance 0.1 is
            // compared as 0.01.
            double toleranceSquared = tolerance * tolerance;
            SegmentPath current = new SegmentPath();
            for (int i = 0; i < path.Count; i++)
            {
                if (path[i].StartPoint.Z > level && path[i].EndPoint.Z > level)
                {
                    if (current.Count > 0)
                    {
                        pieces.Add(current);
                        current = new SegmentPath();
                    }
                }
                else if (path[i].StartPoint.Z > level)
                {
                    Point3D crossing = default(Point3D);
                    // The crossing point is computed from the segment's start and end points only,
                    // and the kept part is a straight segment between the crossing and the end
                    // below the plane.
                    CurveGeometry.IntersectLines(origin, normal, path[i].StartPoint, path[i].EndPoint, ref crossing);
                    current.Add(new Arc2(crossing, path[i].EndPoint, null));
                    pieces.Add(current);
                    current = new SegmentPath();
                }
                else if (path[i].EndPoint.Z > level)
                {
                    Point3D crossing = default(Point3D);
                    CurveGeometry.IntersectLines(origin, normal, path[i].StartPoint, path[i].EndPoint, ref crossing);
                    current.Add(new Arc2(path[i].StartPoint, crossing, null));
                    pieces.Add(current);
                    current = new SegmentPath();
                }
                else
                {
                    current.Add(path[i]);
                }
            }
            if (current.Count > 0)
            {
                pieces.Add(current);
            }

            while (pieces.Count > 0)
            {
                // Each remaining piece seeds a new output path, and later pieces that start near
                // its current end are linked on and removed from the queue.
                current = new SegmentPath(pieces[0]);
                pieces.RemoveAt(0);
                for (int i = 0; i < pieces.Count - 1; i++)
                {
                    if (PointMath.DistanceSquared(current.GetLast().EndPoint, pieces[i].GetFirst().StartPoint) < toleranceSquared)
                    {
                        current.Add(new Arc2(current.GetLast().EndPoint, pieces[i].GetFirst().StartPoint, null));
                        current.AddRange(pieces[i]);
                        pieces.RemoveAt(i--);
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
        /// Lists the flat indexes of the editable argument slots and skips the two command-selector
        /// slots. Example: no extra subclass slots, two script values and one default give indexes
        /// 1, 2 and 4.
        /// </summary>
        public virtual int[] GetFlatIndices()
        {
            // The offset is the number of slots a subclass adds through ParamCount, so the base
            // block sits after those slots.
            int position = ParamCount() - BaseParamCount();
            ParamCount();
            List<int> indices = new List<int>();
            position++;
            if (ScriptValues != null)
            {
                if (ScriptValues.Length > 0)
                {
                    for (int i = 0; i < ScriptValues.Length; i++)
                    {
                        indices.Add(position++);
                    }
                }
            }
            position++;
            if (ParamDefaults != null)
            {
                if (ParamDefaults.Length > 0)
                {
                    for (int i = 0; i < ParamDefaults.Length; i++)
                    {
                        indices.Add(position++);
                    }
                }
            }
            return indices.ToArray();
        }

        /// <summary>
        /// Each call rebuilds the whole flat value array and returns one entry. Selector slots hold
        /// a string array whose element 0 is the current command name, element 1 a fixed decoded
        /// entry and the rest the Output of each ItemList item. An index outside ParamCount()
        /// throws IndexOutOfRangeException.
        /// </summary>
        public virtual object GetParam(int index)
        {
            string[] names = new string[ItemList.Instance.Count + 2];
            for (int i = 0; i < names.Length - 2; i++)
            {
                names[i + 2] = ItemList.Instance[i].Output;
            }
            names[1] = StringDecoder.DecodeString2(673209530);

            int position = ParamCount() - BaseParamCount();
            int count = ParamCount();
            object[] values = new object[count];
            names[0] = ScriptName;
            // A clone is stored because names[0] is overwritten with ScriptKind below, and the
            // second selector slot holds names itself.
            values[position++] = names.Clone();
            if (ItemList.Instance.FindByName(ScriptName) != null)
            {
                // Argument values are created on first read, sized to the command's Arguments and
                // filled with a default string, so reading a parameter can change the element's
                // state.
                if (ScriptValues == null)
                {
                    ScriptValues = new object[ItemList.Instance.FindByName(ScriptName).Arguments.Length];
                    for (int i = 0; i < ScriptValues.Length; i++)
                    {
                        ScriptValues[i] = StringDecoder.ResolveString2(2082973737);
                    }
                }
                for (int i = 0; i < ScriptValues.Length; i++)
                {
                    values[position++] = ScriptValues[i];
                }
            }
            names[0] = ScriptKind;
            values[position++] = names;
            if (ItemList.Instance.FindByName(ScriptKind) != null)
            {
                if (ParamDefaults == null)
                {
                    ParamDefaults = new object[ItemList.Instance.FindByName(ScriptKind).Arguments.Length];
                    for (int i = 0; i < ParamDefaults.Length; i++)
                    {
                        ParamDefaults[i] = StringDecoder.DecodeString4(877434034);
                    }
                }
                for (int i = 0; i < ParamDefaults.Length; i++)
                {
                    values[position++] = ParamDefaults[i];
                }
            }
            return values[index];
        }

        /// <summary>
        /// Uses the same layout as GetParam: a fixed label at each selector slot, followed by the
        /// argument names of the command currently named in that slot.
        /// </summary>
        public virtual string GetParamName(int index)
        {
            int position = ParamCount() - BaseParamCount();
            int count = ParamCount();
            string[] names = new string[count];
            names[position++] = StringDecoder.DecodeString3(1419167261);
            if (ItemList.Instance.FindByName(ScriptName) != null)
            {
                for (int i = 0; i < ItemList.Instance.FindByName(ScriptName).Arguments.Length; i++)
                {
                    names[position++] = ItemList.Instance.FindByName(ScriptName).Arguments[i];
                }
            }
            names[position++] = StringDecoder.DecodeString5(1122166588);
            if (ItemList.Instance.FindByName(ScriptKind) != null)
            {
                for (int i = 0; i < ItemList.Instance.FindByName(ScriptKind).Arguments.Length; i++)
                {
                    names[position++] = ItemList.Instance.FindByName(ScriptKind).Arguments[i];
                }
            }
            return names[index];
        }

        /// <summary>
        /// Two selector slots plus the argument counts of both commands that are found. Example:
        /// commands with three and two arguments give 7; with neither found the count is 2.
        /// </summary>
        private int BaseParamCount()
        {
            int count = 2;
            if (ItemList.Instance.FindByName(ScriptName) != null)
            {
                count += ItemList.Instance.FindByName(ScriptName).Arguments.Length;
            }
            if (ItemList.Instance.FindByName(ScriptKind) != null)
            {
                count += ItemList.Instance.FindByName(ScriptKind).Arguments.Length;
            }
            return count;
        }

        /// <summary>
        /// Subclasses that add their own parameters return a larger count, and the base block moves
        /// to the end of the range.
        /// </summary>
        public virtual int ParamCount()
        {
            return BaseParamCount();
        }

        /// <summary>
        /// Selector slots take an array whose first element is the new command name and reset that
        /// command's values to defaults. Value slots store the new value as a string. The method
        /// returns false on every path.
        /// </summary>
        public virtual bool TrySetParam(int index, object value)
        {
            int offset = ParamCount() - BaseParamCount();
            int position = offset;
            ParamCount();
            int kindPosition = position + 1;
            if (ItemList.Instance.FindByName(ScriptName) != null)
            {
                // The kind selector follows the current ScriptValues, or the command's argument
                // count when no values exist yet. Example: offset 0 and two values put the kind
                // selector at 3 and the first default at 4.
                kindPosition = offset + 1 + (ScriptValues != null ? ScriptValues.Length : ItemList.Instance.FindByName(ScriptName).Arguments.Length);
            }
            if (index == position)
            {
                ScriptName = (string)((Array)value).GetValue(0);
                if (ItemList.Instance.FindByName(ScriptName) != null)
                {
                    // Changing the command discards all earlier values and sizes the new array to
                    // the new command's argument list; an unknown name gives an empty array.
                    ScriptValues = new object[ItemList.Instance.FindByName(ScriptName).Arguments.Length];
                    for (int i = 0; i < ScriptValues.Length; i++)
                    {
                        ScriptValues[i] = StringDecoder.DecodeString(1266591437);
                    }
                }
                else
                {
                    ScriptValues = new object[0];
                }

                return false;
            }
            if (index == kindPosition)
            {
                ScriptKind = (string)((Array)value).GetValue(0);
                if (ItemList.Instance.FindByName(ScriptKind) != null)
                {
                    ParamDefaults = new object[ItemList.Instance.FindByName(ScriptKind).Arguments.Length];
                    for (int i = 0; i < ParamDefaults.Length; i++)
                    {
                        ParamDefaults[i] = StringDecoder.Decode(1825513560);
                    }
                }
                else
                {
                    ParamDefaults = new object[0];
                }

                return false;
            }
            position++;
            if (ItemList.Instance.FindByName(ScriptName) != null && ScriptValues != null && index < position + ScriptValues.Length)
            {
                // Index position+k writes ScriptValues[k]. Example: index 2 with the name selector
                // at 0 writes ScriptValues[1]. Convert.ToString turns a null value into an empty
                // string.
                ScriptValues[index - position] = Convert.ToString(value);
                return false;
            }
            kindPosition++;
            if (ItemList.Instance.FindByName(ScriptKind) != null && ParamDefaults != null && index < kindPosition + ParamDefaults.Length)
            {
                // kindPosition now points at the first default slot. Example: index 4 with the
                // kind selector at 3 writes ParamDefaults[0].
                ParamDefaults[index - kindPosition] = value.ToString();
            }
            return false;
        }

        public virtual bool IsInteractive()
        {
            return false;
        }

        public virtual FontFamily GetFontFamily(int index)
        {
            return null;
        }

        public virtual void OnEditBegin()
        {
        }

        public virtual void OnEditFinish()
        {
        }

        public virtual void OnPrepare()
        {
        }

        /// <summary>
        /// The base rebuild only clears the operations of Stroke and does nothing without a Stroke;
        /// subclasses regenerate their geometry here.
        /// </summary>
        public virtual void UpdateLinks()
        {
            if (Stroke != null)
            {
                Stroke.ResetOperations();
            }
        }

        protected virtual void UpdateBounds()
        {
            if (Stroke != null)
            {
                Stroke.ResetOperations();
            }
        }

        protected virtual void UpdateTransform()
        {
            if (Stroke != null)
            {
                Stroke.ResetOperations();
            }
        }

        public void BeginBatch()
        {
            IsBusy = true;
            NeedsRefresh = false;
        }

        /// <summary>
        /// When NeedsRefresh was raised during the batch, Stroke must be set for the rebuild. For a
        /// CamPathBuilder workspace, GetCatalog is called and its result is not used.
        /// </summary>
        public void EndBatch()
        {
            IsBusy = false;
            if (NeedsRefresh)
            {
                UpdateLinks();
                if (Stroke.Workspace() is CamPathBuilder)
                {
                    (Stroke.Workspace() as CamPathBuilder).GetCatalog();
                }
            }
            NeedsRefresh = false;
        }

        protected virtual void OnAdded(Archive archive)
        {
        }

        /// <summary>
        /// Reads a single keyed record. A null key ends the call, and an id record replaces Id and
        /// reserves that value with LayoutBase.
        /// </summary>
        protected virtual void ApplyFilter(Archive archive)
        {
            string key;
            if ((key = archive.ReadKey()) == null)
            {
                return;
            }
            if (key == StringDecoder.DecodeString2(673209575))
            {
                Id = archive.ReadInt();
                LayoutBase.ReserveId(Id);
            }
        }

        protected virtual void OnExport(Archive archive)
        {
        }

        /// <summary>
        /// Reads key/value records in any order until the terminator key. Keys are matched against
        /// a table built once and shared in EnumCache; several pairs of keys map to the same field.
        /// IsLoading is reset in finally even when the stream ends early or a read throws.
        /// </summary>
        public void ReadFrom(BinaryReader reader, DrillDocument document)
        {
            IsLoading = true;
            try
            {
                string key = reader.ReadString();
                while (key != StringDecoder.DecodeString3(1419167260))
                {
                    int index = -1;
                    bool known = false;
                    if (key != null)
                    {
                        if (EnumCache.ElementKeys == null)
                        {
                            EnumCache.ElementKeys = new Dictionary<string, int>(10) {
                                { StringDecoder.DecryptString(65597248), 0 },
                                { StringDecoder.ResolveString2(2082973792), 1 },
                                { StringDecoder.ResolveString(1296866952), 2 },
                                { StringDecoder.DecodeString(1266591403), 3 },
                                { StringDecoder.Decode(1825513506), 4 },
                                { StringDecoder.DecryptString(65597249), 5 },
                                { StringDecoder.ResolveString2(2082973799), 6 },
                                { StringDecoder.ResolveString(1296866959), 7 },
                                { StringDecoder.DecodeString(1266591402), 8 },
                                { StringDecoder.Decode(1825513505), 9 }
                            };
                        }
                        known = EnumCache.ElementKeys.TryGetValue(key, out index);
                    }
                    if (!known)
                    {
                        // Unknown keys go to OnReadExtra, which must read exactly that record's
                        // value; the base hook reads nothing, so an unhandled key leaves the
                        // stream misaligned.
                        OnReadExtra(reader, key, document);
                    }
                    else
                    {
                        switch (index)
                        {
                            case 0:
                                {
                                    Id = reader.ReadInt32();
                                    break;
                                }
                            case 1:
                                {
                                    Label = reader.ReadString();
                                    break;
                                }
                            case 2:
                            case 3:
                                {
                                    ScriptName = reader.ReadString();
                                    break;
                                }
                            case 4:
                            case 5:
                                {
                                    ScriptKind = reader.ReadString();
                                    break;
                                }
                            case 6:
                            case 7:
                                {
                                    ScriptCommand command = new ScriptCommand();
                                    command.Read(reader);
                                    // An embedded command definition is read and added to the
                                    // shared ItemList only when no command with that Name is
                                    // already found by path, so loading can register commands it
                                    // brings along.
                                    if (ItemList.Instance.FindByPath(command.Name) == null)
                                    {
                                        ItemList.Instance.Add(command);
                                    }
                                    break;
                                }
                            case 8:
                                {
                                    // A count followed by that many strings replaces the whole
                                    // array, so values are strings after loading whatever type
                                    // they had before saving.
                                    int count = reader.ReadInt32();
                                    ScriptValues = new object[count];
                                    for (int i = 0; i < count; i++)
                                    {
                                        ScriptValues[i] = reader.ReadString();
                                    }
                                    break;
                                }
                            case 9:
                                {
                                    int count = reader.ReadInt32();
                                    ParamDefaults = new object[count];
                                    for (int i = 0; i < count; i++)
                                    {
                                        ParamDefaults[i] = reader.ReadString();
                                    }
                                    break;
                                }
                            default:
                                {
                                    OnReadExtra(reader, key, document);
                                    break;
                                }
                        }
                    }
                    key = reader.ReadString();
                }
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Records are written in a fixed order: id, label, the two command names, the definitions
        /// of any commands that are found, and then the value arrays. Subclass data comes last,
        /// followed by the terminator key that ReadFrom stops on.
        /// </summary>
        public void WriteTo(BinaryWriter writer)
        {
            PointSerializer.WriteInt(writer, StringDecoder.ResolveString(1296866958), Id);
            PointSerializer.WriteString(writer, StringDecoder.DecodeString2(673209574), Label);
            PointSerializer.WriteString(writer, StringDecoder.Decode(1825513504), ScriptName);
            PointSerializer.WriteString(writer, StringDecoder.ResolveString3(1195819546), ScriptKind);
            // Writing the command definitions lets ReadFrom register them in ItemList when the
            // stream is read where they are not yet known.
            if (ItemList.Instance.FindByName(ScriptName) != null)
            {
                writer.Write(StringDecoder.DecryptString(65597262));
                ItemList.Instance.FindByName(ScriptName).Write(writer);
            }
            if (ItemList.Instance.FindByName(ScriptKind) != null)
            {
                writer.Write(StringDecoder.DecodeString2(673209569));
                ItemList.Instance.FindByName(ScriptKind).Write(writer);
            }
            // Null and empty arrays are both left out, so reading the stream back keeps whatever
            // arrays the target element already had.
            if (ScriptValues != null)
            {
                if (ScriptValues.Length > 0)
                {
                    PointSerializer.WriteInt(writer, StringDecoder.DecodeString5(1122166589), ScriptValues.Length);
                    for (int i = 0; i < ScriptValues.Length; i++)
                    {
                        // Convert.ToString writes a null element as an empty string.
                        writer.Write(Convert.ToString(ScriptValues[i]));
                    }
                }
            }
            if (ParamDefaults != null)
            {
                if (ParamDefaults.Length > 0)
                {
                    PointSerializer.WriteInt(writer, StringDecoder.DecodeString3(1419167263), ParamDefaults.Length);
                    for (int i = 0; i < ParamDefaults.Length; i++)
                    {
                        writer.Write(Convert.ToString(ParamDefaults[i]));
                    }
                }
            }
            OnWriteExtra(writer);
            writer.Write(StringDecoder.DecodeString5(1122166577));
        }

        /// <summary>
        /// Receives every key that the base table does not know; overrides must read that record's
        /// value from reader.
        /// </summary>
        protected virtual void OnReadExtra(BinaryReader reader, string key, DrillDocument document)
        {
        }

        /// <summary>
        /// Runs just before the terminator key is written, so anything written here is passed back
        /// through OnReadExtra on load.
        /// </summary>
        protected virtual void OnWriteExtra(BinaryWriter writer)
        {
        }

        // The property-source slots, filled by the element's own parameter members.

        bool IFontProvider.SetValue(int index, object value) { return this.TrySetParam(index, value); }

        /// <summary>
        /// Each interface member forwards to the matching virtual member, so subclass overrides
        /// also apply through the interface; SetValue returns whatever TrySetParam returns.
        /// </summary>
        object IFontProvider.GetValue(int index) { return this.GetParam(index); }

        string IFontProvider.GetLabel(int index) { return this.GetParamName(index); }

        bool IFontProvider.IsModified() { return this.IsInteractive(); }

        int[] IFontProvider.GetIndexList() { return this.GetIndices(); }

        int[] IFontProvider.FormatHelper() { return this.GetFlatIndices(); }
    }
}
