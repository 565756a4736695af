/*
 * Models a straight two-point segment whose start and end live in Points, and exposes it to a
 * property grid through the indexed Invalidate, GetValue and GetLabel members. Edits there move
 * one or both ends. Each change is bracketed by NotifyRedrawn and OnChanged, and UpdateLayout then
 * re-uploads a two-vertex mesh and caches the length and bearing in Opacity and Angle. The same
 * two points drive hit testing, snapping and intersection with other PathNode kinds, splitting at
 * a point, PDF output through XGraphics, and two serialization formats: a tagged record store and
 * a raw BinaryWriter stream. Screen handles are two ShapeMarker children, indexed like the points,
 * that OnReset creates and later refreshes.
 */
using TORVITRO;
using PdfSharp.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml;

namespace Geometry
{
    /// <summary>
    /// Members mix Points[0]/Points.First() for the start and Points[1]/Points.Last() for the end;
    /// the two forms agree only while the list holds exactly two points.
    /// </summary>
    public class SweepShape : PathNode
    {
        #region constructor
        /// <summary>
        /// Takes its color from the document's Device2 and sets Anchor to ShapeKind.Line, which is
        /// the kind GetSnapPoints tests on other shapes. When Name still equals the same text
        /// GetLabel returns for unknown indices, it is replaced by a generated name ending in the
        /// incremented live count.
        /// </summary>
        public SweepShape(string entityID, BufferManager document, bool recordHistory = true)
            : base(entityID, document, recordHistory)
        {
            Index = document.Device2().GetColor();
            Anchor = ShapeKind.Line;
            CanHitTest = true;
            if (Name == StringDecoder.DecodeString2(417595552))
            {
                Name = DocumentManager.Converter.GetString(StringDecoder.DecodeString4(978986582)) + StringDecoder.DecodeString4(978986992) + CadObject.IncrementLiveCount().ToString();
            }
        }

        /// <summary>
        /// Builds a blank shape that shares this.Style as its document; no points are carried over,
        /// and the caller's recordHistory flag is passed on.
        /// </summary>
        protected override object CreateInstance(bool recordHistory = true)
        {
            SweepShape e = new SweepShape(StringDecoder.DecodeText(1401822842), this.Style, recordHistory);
            return e;
        }

        /// <summary>
        /// Same as CreateInstance but always records history.
        /// </summary>
        protected override PathNode CreateEmpty()
        {
            return new SweepShape(StringDecoder.ResolveCachedString(1265196957), this.Style, true);
        }

        #endregion

        #region Arguments' Property
        /// <summary>
        /// Returns the midpoint of the two ends, not either end.
        /// </summary>
        public Point3D EndPoint()
        {
            return Point3DExtensions.Midpoint(Points.First(), Points.Last());
        }

        /// <summary>
        /// Turns the bearing into 360 minus the bearing, so a bearing of 90 gives 270. A bearing of
        /// 0 would give 360, which is folded back to 0.
        /// </summary>
        private double angel1()
        {
            double z = 360 - Point3DExtensions.Bearing(Points.First(), Points.Last());
            return z == 360 ? 0 : z;
        }

        /// <summary>
        /// Uses indexed access, while GetValue case 4 uses First/Last; these match for a two-point
        /// list.
        /// </summary>
        private double length()
        {
            return Point3DExtensions.Distance3D(Points[0], Points[1]);
        }
        #endregion

        /// <summary>
        /// Property setter by index: 0/1 start X/Y, 2/3 end X/Y, 4 length, 5 angle, 6/7 whole
        /// start/end point, 8 enabled, 9 color. Every case except 8 falls through to
        /// base.Invalidate and returns true; case 8 returns false without calling the base.
        /// </summary>
        public override bool Invalidate(int index, object value)
        {
            switch (index)
            {
                case 0:
                    {
                        // The current X is the fallback handed to EvaluateOrDefault, and nothing
                        // changes unless the result differs from the stored X.
                        double x = CadObject.EvaluateOrDefault(value, Points[0].X);
                        if (x != Points[0].X)
                        {
                            // Z is rebuilt as 0 rather than copied, so any coordinate edit
                            // flattens that end onto the XY plane. Cases 1 to 3 do the same.
                            Point3D new_point = new Point3D(x, Points[0].Y, 0);
                            if (new_point != Points[0])
                            {
                                this.NotifyRedrawn();
                                Points[0] = new_point;
                                this.OnChanged(EventArgs.Empty);
                            }
                        }
                        break;
                    }
                case 1:
                    {
                        double y = CadObject.EvaluateOrDefault(value, Points[0].Y);
                        if (y != Points[0].Y)
                        {
                            Point3D new_point = new Point3D(Points[0].X, y, 0);
                            if (new_point != Points[0])
                            {
                                this.NotifyRedrawn();
                                Points[0] = new_point;
                                this.OnChanged(EventArgs.Empty);
                            }
                        }
                        break;
                    }
                case 2:
                    {
                        double x = CadObject.EvaluateOrDefault(value, Points[1].X);
                        if (x != Points[1].X)
                        {
                            Point3D new_point = new Point3D(x, Points[1].Y, 0);
                            if (new_point != Points[1])
                            {
                                this.NotifyRedrawn();
                                Points[1] = new_point;
                                this.OnChanged(EventArgs.Empty);
                            }
                        }
                        break;
                    }
                case 3:
                    {
                        double y = CadObject.EvaluateOrDefault(value, Points[1].Y);
                        if (y != Points[1].Y)
                        {
                            Point3D new_point = new Point3D(Points[1].X, y, 0);
                            if (new_point != Points[1])
                            {
                                this.NotifyRedrawn();
                                Points[1] = new_point;
                                this.OnChanged(EventArgs.Empty);
                            }
                        }
                        break;
                    }
                case 4:
                    {
                        double new_length = CadObject.EvaluateOrDefault(value, this.length());
                        if (this.length() != new_length)
                        {
                            Point3D new_point = Point3DExtensions.OffsetByPolar(Points.First(), Point3DExtensions.Bearing(Points.First(), Points.Last()), new_length);
                            if (new_point != Points[1])
                            {
                                this.NotifyRedrawn();
                                Points[1] = new_point;
                                this.OnChanged(EventArgs.Empty);
                            }
                        }
                        break;
                    }
                case 5:
                    {
                        // The grid shows 360 minus the bearing, so the entered angle is converted
                        // back with 360 - angel before OffsetByPolar. Entering 90 passes a bearing
                        // of 270, and entering 360 is first set to 0, which passes 360. The
                        // current distance is kept.
                        double angel = CadObject.EvaluateOrDefault(value, this.angel1());
                        if (angel != this.angel1())
                        {
                            if (angel == 360)
                            {
                                angel = 0;
                            }
                            Point3D new_point = Point3DExtensions.OffsetByPolar(Points.First(), 360 - angel, Point3DExtensions.Distance3D(Points.First(), Points.Last()));
                            if (new_point != Points[1])
                            {
                                this.NotifyRedrawn();
                                Points[1] = new_point;
                                this.OnChanged(EventArgs.Empty);
                            }
                        }
                        break;
                    }
                case 6:
                    // Whole-point edits go through MovePoint. GetValue has no case for 6 or 7, so
                    // reading them returns null.
                    this.MovePoint(0, ValueConverter.ToPoint3DOrDefault(value, Points[0]));
                    break;
                case 7:
                    this.MovePoint(1, ValueConverter.ToPoint3DOrDefault(value, Points[1]));
                    break;
                case 8:
                    {
                        // The value is cast straight to bool, so a non-bool value throws
                        // InvalidCastException. Redraw and change notifications fire only once
                        // Initialized. FillColor is refreshed from the host canvas when one
                        // exists.
                        if (IsEnabled != (bool)value)
                        {
                            if (Initialized)
                            {
                                this.NotifyRedrawn();
                            }
                            IsEnabled = (bool)value;
                            if (this.GetHostCanvas() != null)
                            {
                                FillColor = this.GetHostCanvas().GetColor();
                            }
                            if (Initialized)
                            {
                                this.OnChanged(EventArgs.Empty);
                                this.UpdateLayout();
                            }
                        }
                        return false;
                    }
                case 9:
                    {
                        // Converts the value twice, once to compare and once to store. As with
                        // case 8, notifications fire only after initialization.
                        if (AlignmentHelper.ToColor(value) != FillColor)
                        {
                            if (Initialized)
                            {
                                this.NotifyRedrawn();
                            }
                            FillColor = AlignmentHelper.ToColor(value);
                            if (Initialized)
                            {
                                this.OnChanged(EventArgs.Empty);
                                this.UpdateLayout();
                            }
                        }
                        break;
                    }
            }
            // The base runs for every index, including ones this switch ignores.
            base.Invalidate(index, value);
            return true;
        }

        /// <summary>
        /// Indices 6, 7 and any outside 0 to 9 return null. Case 4 computes the live distance, not
        /// the cached Opacity.
        /// </summary>
        public override object GetValue(int index)
        {
            switch (index)
            {
                case 0:
                    return Points.First().X;
                case 1:
                    return Points.First().Y;
                case 2:
                    return Points.Last().X;
                case 3:
                    return Points.Last().Y;
                case 4:
                    return Point3DExtensions.Distance3D(Points.First(), Points.Last());
                case 5:
                    return angel1();
                case 8:
                    return IsEnabled;
                case 9:
                    return FillColor;
            }
            return null;
        }

        /// <summary>
        /// Labels exist for the same indices as GetValue. Any other index gets the default text
        /// that the constructor compares Name against.
        /// </summary>
        public override string GetLabel(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString3(1596659629);
                case 1:
                    return StringDecoder.DecodeString4(978986581);
                case 2:
                    return StringDecoder.DecryptString4(1188681441);
                case 3:
                    return StringDecoder.DecodeString2(417595676);
                case 4:
                    return StringDecoder.ResolveCachedString(1265196633);
                case 5:
                    return StringDecoder.DecodeString3(1596659318);
                case 8:
                    return StringDecoder.DecodeString4(978986580);
                case 9:
                    return StringDecoder.DecryptString4(1188681440);
            }
            return StringDecoder.DecodeString2(417595552);
        }

        /// <summary>
        /// Covers indices 0 to 9, including 6 and 7, which have no label or value.
        /// </summary>
        public override int GetCount()
        {
            return 10;
        }

        /// <summary>
        /// While disabled, returns an array holding only 9, the color index, instead of the base
        /// flags.
        /// </summary>
        public override int[] GetFlags()
        {
            if (IsEnabled)
            {
                return base.GetFlags();
            }
            return new int[] { 9 };
        }

        /// <summary>
        /// Once the second point arrives, caches the length in Opacity and the bearing in Angle, as
        /// UpdateLayout and RefreshGeometry also do.
        /// </summary>
        public override void AddPoint2(Point3D up)
        {
            base.AddPoint2(up);
            if (Points.Count == 2)
            {
                Opacity = Point3DExtensions.Distance3D(Points.First(), Points.Last());
                Angle = Point3DExtensions.Bearing(Points.First(), Points.Last());
            }
        }

        /// <summary>
        /// Same caching as AddPoint2 for points given as raw coordinates.
        /// </summary>
        public override void AddCoordinates(double x, double y, double z = 0)
        {
            base.AddCoordinates(x, y, z);
            if (Points.Count == 2)
            {
                Opacity = Point3DExtensions.Distance3D(Points.First(), Points.Last());
                Angle = Point3DExtensions.Bearing(Points.First(), Points.Last());
            }
        }

        /// <summary>
        /// A single polyline made from Points.DeepCopy(); GetSnapPoints walks this shape for
        /// non-line kinds.
        /// </summary>
        public override List<Polyline3D> GetSegments()
        {
            List<Polyline3D> list = new List<Polyline3D>();
            list.Add(Points.DeepCopy());
            return list;
        }

        /// <summary>
        /// One group holding one CurveSegment between the two points, reduced to 2D by ToPoint.
        /// </summary>
        public override List<List<CurveSegment>> GetSegmentGroups()
        {
            List<List<CurveSegment>> returnlist = new List<List<CurveSegment>>();
            List<CurveSegment> list = new List<CurveSegment>();
            returnlist.Add(list);
            list.Add(new CurveSegment(Point3DExtensions.ToPoint(Points[0]), Point3DExtensions.ToPoint(Points[1])));
            return returnlist;
        }

        /// <summary>
        /// Projects the dropped point onto the SlopeLine through the two ends.
        /// </summary>
        public override Point3D Transform2(Point3D droppoint)
        {
            return new SlopeLine(Points[0], Points[1]).ProjectPoint(droppoint);
        }

        /// <summary>
        /// Full rebuild: allocates a new two-vertex mesh into Key and uploads fresh vertices before
        /// marking the shape dirty. UpdateLayout falls back to this when re-uploading fails.
        /// </summary>
        protected override void RefreshGeometry()
        {
            Opacity = Point3DExtensions.Distance3D(Points.First(), Points.Last());
            Angle = Point3DExtensions.Bearing(Points.First(), Points.Last());
            Key = Style.AllocateMesh(2, Style.Device2().GetVertexFormat(), false);
            Style.UploadData<ColoredVertex>(Key, this.BuildVertices());
            IsDirty2 = true;
            base.RefreshGeometry();
        }

        /// <summary>
        /// Reuses the existing Key and only re-uploads vertex data. Any exception from that upload
        /// is caught and replaced by a full RefreshGeometry. Before initialization only the base
        /// runs.
        /// </summary>
        protected override void UpdateLayout()
        {
            if (Initialized)
            {
                Opacity = Point3DExtensions.Distance3D(Points.First(), Points.Last());
                Angle = Point3DExtensions.Bearing(Points.First(), Points.Last());
                try
                {
                    Style.UploadIndexData<ColoredVertex>(Key, this.BuildVertices());
                }
                catch
                {
                    this.RefreshGeometry();
                }
            }
            base.UpdateLayout();
        }

        /// <summary>
        /// Recolors the mesh with ActiveColor when it has vertices, and returns true in every case.
        /// </summary>
        protected override bool HasChildren()
        {
            if (Key.VertexCount > 0)
            {
                Style.SetVertexColor(Key, ActiveColor);
            }
            return true;
        }

        /// <summary>
        /// All mesh uploads pass through here, so ComputeBounds2 runs every time vertex data is
        /// rebuilt. Both vertices take ActiveColor.
        /// </summary>
        private ColoredVertex[] BuildVertices()
        {
            this.ComputeBounds2();
            ColoredVertex[] vertices = new ColoredVertex[2];
            vertices[0] = new ColoredVertex(Points.First(), ActiveColor);
            vertices[1] = new ColoredVertex(Points.Last(), ActiveColor);
            return vertices;
        }

        /// <summary>
        /// On the first call it creates the two markers, at start and end in that order, and
        /// returns. OnPointChanged relies on that order through Children[index]. Later calls
        /// refresh the markers only when the view zoom differs from the cached Scale. OnPointMoved
        /// clears Children, so the next call recreates markers at the new positions.
        /// </summary>
        protected override void OnReset()
        {
            if (Children.Count == 0)
            {
                Children.Add(new ShapeMarker(Points.First(), Style));
                Children.Add(new ShapeMarker(Points.Last(), Style));
                return;
            }
            if (Scale != Style.Device2().GetView().GetZoom())
            {
                Scale = Style.Device2().GetView().GetZoom();
                Children[0].Refresh();
                Children[1].Refresh();
            }
        }

        /// <summary>
        /// Tests endpoints first using squared distance against DefaultHeight. The costlier
        /// distance from the segment is computed only when the point lies inside the box check with
        /// DefaultScale.
        /// </summary>
        public override bool ContainsPoint(Point3D worldPoint)
        {
            if (Point3DExtensions.DistanceSquared(Points.First(), worldPoint) < DefaultHeight)
            {
                return true;
            }
            if (Point3DExtensions.DistanceSquared(Points.Last(), worldPoint) < DefaultHeight)
            {
                return true;
            }
            if (CurveGeometry.IsWithinBoundingBox(Points.First(), Points.Last(), worldPoint, DefaultScale))
            {
                double distance = CurveGeometry.ParabolaCoefficient(worldPoint, Points.First(), Points.Last());
                if (distance < DefaultHeight)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds only X and Y of the offset, leaving Z alone; point (2,3) with offset (1,-1) becomes
        /// (3,2). The matching marker is moved, so the markers must already exist.
        /// </summary>
        public override void OnPointChanged(int index, Point3D offset)
        {
            base.OnPointChanged(index, offset);
            Point3D point = Points[index];
            point.X = point.X + offset.X;
            point.Y = point.Y + offset.Y;
            Points[index] = point;
            Children[index].SetPosition(point);
            this.UpdateLayout();
        }

        /// <summary>
        /// Replaces the point and drops the markers so OnReset rebuilds them. The base is notified
        /// last, after layout is updated.
        /// </summary>
        protected override void OnPointMoved(int index, Point3D point)
        {
            Points[index] = point;
            Children.Clear();
            this.UpdateLayout();
            base.OnPointMoved(index, point);
        }

        /// <summary>
        /// Returns every point except the one at index. For index 0 it gives [end]; for -1 it gives
        /// [start, end, midpoint]. An empty point list yields an empty result.
        /// </summary>
        public override List<Point3D> GetPoints(int index)
        {
            List<Point3D> list = new List<Point3D>();
            if (Points.Count > 0)
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    if (i != index)
                    {
                        list.Add(Points[i]);
                    }
                }
                if (index == -1)
                {
                    list.Add(Point3DExtensions.Midpoint(Points.First(), Points.Last()));
                }
            }
            return list;
        }

        /// <summary>
        /// Reverses direction by swapping the ends inside a redraw/change pair, which changes the
        /// bearing and angle while keeping the length.
        /// </summary>
        public override void SwapNeighbors()
        {
            this.NotifyRedrawn();
            Point3D point = Points[0];
            Points[0] = Points[1];
            Points[1] = point;
            this.NotifyChanged();
            base.SwapNeighbors();
        }

        /// <summary>
        /// The do-while reads before testing, and stops once depth falls below the starting depth.
        /// Entries of kind 0 under either point name are appended in the order met; any other such
        /// entry goes to ReadIdentity.
        /// </summary>
        protected override void LoadFromRecord(TaggedBinaryStore reader)
        {
            int depth = reader.GetDepth();
            do
            {
                reader.ReadNext();
                if (reader.GetValueKind() == 0)
                {
                    string name = reader.GetCurrentName();
                    if (name == StringDecoder.DecryptString4(1188681644) || name == StringDecoder.DecodeString(1390533132))
                    {
                        Points.Add(reader.ReadPoint3D());
                    }
                    else
                    {
                        this.ReadIdentity(reader);
                    }
                }
            }
            while (reader.GetDepth() >= depth);
        }

        /// <summary>
        /// Writes start then end as two named values on the store passed in.
        /// </summary>
        protected override void ReadExtra(TaggedBinaryStore writer)
        {
            writer.WriteNamedValue(StringDecoder.DecryptString(428063123), Points.First());
            writer.WriteNamedValue(StringDecoder.DecodeString2(417595629), Points.Last());
        }

        /// <summary>
        /// A null name is ignored. The matching name reads two consecutive Point3D values, start
        /// then end, the layout WriteExtra produces after its tag string.
        /// </summary>
        protected override void ReadCustomProperty(BinaryReader reader, string name, Document2 document)
        {
            if (name == null)
            {
                return;
            }
            if (name == StringDecoder.DecryptString2(920046963))
            {
                Points.Add(BinaryExtensions.ReadPoint3D(reader));
                Points.Add(BinaryExtensions.ReadPoint3D(reader));
            }
        }

        /// <summary>
        /// Writes a tag string followed by the start and end points.
        /// </summary>
        protected override void WriteExtra(BinaryWriter writer)
        {
            writer.Write(StringDecoder.DecodeText(1401823137));
            BinaryExtensions.WritePoint3D(writer, Points.First());
            BinaryExtensions.WritePoint3D(writer, Points.Last());
        }

        /// <summary>
        /// Endpoints match within float.Epsilon. Otherwise it uses length minus the sum of
        /// distances to both ends: 0 on the segment, negative off it. Ends (0,0) and (4,0) with
        /// point (2,0) give 4-(2+2)=0; point (2,1) gives about 4-4.47=-0.47.
        /// </summary>
        public override bool HitTest(Point3D worldPoint)
        {
            if (Point3DExtensions.Distance3D(Points.First(), worldPoint) < float.Epsilon)
            {
                return true;
            }
            if (Point3DExtensions.Distance3D(Points.Last(), worldPoint) < float.Epsilon)
            {
                return true;
            }
            return ArcSegment.ApplyTrig(Point3DExtensions.Distance3D(Points.First(), Points.Last()) - (Point3DExtensions.Distance3D(worldPoint, Points.First()) + Point3DExtensions.Distance3D(worldPoint, Points.Last())), 844, 792) < DefaultRotation;
        }

        /// <summary>
        /// Calls GetSnapPoints once per point, and index only matters in the composite recursion,
        /// so with two points each intersection appears twice.
        /// </summary>
        public override List<Point3D> GetIntersectionPoints(PathNode other)
        {
            List<Point3D> list = new List<Point3D>();
            for (int i = 0; i < Points.Count; i++)
            {
                list.AddRange(this.GetSnapPoints(other, i));
            }
            return list;
        }

        /// <summary>
        /// Dispatches on the other shape's anchor. None and Hatch defer to the base; Line uses
        /// SlopeLine.IntersectWith; Circle and Arc use IntersectCircle, with the arc's Rotation()
        /// as the radius; Composite recurses into the children; Text yields nothing. Any other kind
        /// is walked segment by segment.
        /// </summary>
        public override List<Point3D> GetSnapPoints(PathNode other, int index)
        {
            if (other.GetAnchor() == ShapeKind.None || other.GetAnchor() == ShapeKind.Hatch)
            {
                return base.GetIntersectionPoints(other);
            }
            List<Point3D> list = new List<Point3D>();
            SlopeLine line = new SlopeLine(Points.First(), Points.Last());
            if (other.GetAnchor() == ShapeKind.Line)
            {
                SlopeLine otherLine = new SlopeLine(other.GetPointSet().First(), other.GetPointSet().Last());
                Point3D point = line.IntersectWith(otherLine);
                list.Add(point);
                return list;
            }
            if (other.GetAnchor() == ShapeKind.Circle)
            {
                BallNode ball = (BallNode)other;
                list.AddRange(line.IntersectCircle(ball.GetCenter(), ball.GetRadius()));
                return list;
            }
            if (other.GetAnchor() == ShapeKind.Arc)
            {
                ArcNode arc = (ArcNode)other;
                list.AddRange(line.IntersectCircle(arc.Center(), arc.Rotation()));
                return list;
            }
            if (other.GetAnchor() == ShapeKind.Composite)
            {
                foreach (PathNode child in (other as GroupNode).IsInitialized())
                {
                    list.AddRange(this.GetSnapPoints(child, index));
                }
                return list;
            }
            if (other.GetAnchor() == ShapeKind.Text)
            {
                return list;
            }
            foreach (Polyline3D segment in other.GetSegments())
            {
                for (int k = 0; k < segment.Count - 1; k++)
                {
                    SlopeLine segmentLine = new SlopeLine(segment[k], segment[k + 1]);
                    Point3D point = line.IntersectWith(segmentLine);
                    // An intersection is kept only when it sits on an endpoint of the other
                    // shape's segment or passes the same distance-sum test as HitTest. The test is
                    // against that segment, not this shape's extent.
                    if (Point3DExtensions.Distance3D(segment[k], point) < float.Epsilon
                        || Point3DExtensions.Distance3D(segment[k + 1], point) < float.Epsilon
                        || ArcSegment.ApplyTrig(Point3DExtensions.Distance3D(segment[k], segment[k + 1]) - (Point3DExtensions.Distance3D(point, segment[k]) + Point3DExtensions.Distance3D(point, segment[k + 1])), 468, 384) < DefaultRotation)
                    {
                        list.Add(point);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Splits the shape when the point hits it and its projection is more than DefaultRotation
        /// from both ends. The first clone keeps start to projection; the second runs from
        /// projection to end, with parent links set between them. Otherwise the base handles it.
        /// </summary>
        public override List<PathNode> FindNeighbors(Point3D point, bool recordHistory = true)
        {
            if (this.ContainsPoint(point))
            {
                Point3D projected = new SlopeLine(this.GetMinPoint(), this.GetMaxPoint()).ProjectPoint(point);
                if (Point3DExtensions.Distance3D(projected, Points.First()) > DefaultRotation
                    && Point3DExtensions.Distance3D(projected, Points.Last()) > DefaultRotation)
                {
                    List<PathNode> list = new List<PathNode>();
                    PathNode first = (PathNode)Clone();
                    first.MovePoint(1, projected);
                    PathNode second = (PathNode)Clone();
                    second.MovePoint(0, projected);
                    first.SetPendingParent(second);
                    second.SetParent(first);
                    list.Add(first);
                    list.Add(second);
                    return list;
                }
            }
            return base.FindNeighbors(point, true);
        }

        /// <summary>
        /// Skips drawing when Bounds is neither inside nor overlapping the clip. Y is flipped
        /// because XGraphics counts down from the page top: with page height 800, scale 1 and a
        /// converted Y of 100, the line is drawn at 700.
        /// </summary>
        protected override void OnDraw(XGraphics gfx, double thickness, GraphicsUnit unit, double scale, Rect clip)
        {
            if (!clip.Contains(Bounds) && !RectHelper.IntersectsWith(ref clip, Bounds, 643, 712))
            {
                return;
            }
            // The pen color is assembled from FillColor's channels, and the pen width is the
            // thickness passed in.
            XPen pen = new XPen(MarkupNode.CreateColor(FillColor.A, ColorBrushList.GetColorChannel(ref FillColor, 324, 260), FillColor.G, ColorBrushList.GetColorChannel(ref FillColor, 991, 926), 300, 267), thickness);
            double pageheight = gfx.PageSize.Height / scale;
            gfx.DrawLine(pen, this.ConvertToPoints(Points.First().X, unit), pageheight - this.ConvertToPoints(Points.First().Y, unit), this.ConvertToPoints(Points.Last().X, unit), pageheight - this.ConvertToPoints(Points.Last().Y, unit));
        }

        /// <summary>
        /// Sets the text; both key arguments are ignored.
        /// </summary>
        internal static void SetTextValue(TextBlock textBlock, string text, int key1, int key2)
        {
            textBlock.Text = text;
        }

        /// <summary>
        /// Picks a color from key1 XOR key2. For example, 5 ^ 20 = 17 gives SandyBrown. Any result
        /// outside 15 to 23 gives BlueViolet.
        /// </summary>
        internal static Color PickColor(int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 15:
                    return Colors.Snow;
                case 16:
                    return Colors.MistyRose;
                case 17:
                    return Colors.SandyBrown;
                case 18:
                    return Colors.NavajoWhite;
                case 19:
                    return Colors.Cornsilk;
                case 20:
                    return Colors.LightGreen;
                case 21:
                    return Colors.LimeGreen;
                case 22:
                    return Colors.Aquamarine;
                case 23:
                    return Colors.DarkBlue;
                case 24:
                default:
                    return Colors.BlueViolet;
            }
        }

        /// <summary>
        /// Closes the reader; both key arguments are ignored.
        /// </summary>
        internal static void CloseReader(XmlReader reader, int key1, int key2)
        {
            reader.Close();
        }
    }
}
