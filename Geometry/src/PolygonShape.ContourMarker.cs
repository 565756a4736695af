/*
 * Marks a band across a closed contour around an anchor point and draws it. OnClick snaps the
 * anchor (points[0]) onto the nearest spot of the contour. Invalidate then walks the contour by
 * half of offset plus width forward and back from the anchor to get startPoint and endPoint. It
 * builds a rectangle across the chord between them and uploads four meshes: outline, cross marker,
 * filled corners and selection frame. OnRefresh derives bounds and frame from the outline, so it
 * has to run after the outline is built and before the frame vertices are made. The contour must
 * be assigned through Handles before any drawing call, because IsValid reads it first.
 */
using System;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
    #region PolyLine
    public partial class PolygonShape : ViewElement
    {
        /// <summary>
        /// Read and written with the shape's data and exposed through Index; nothing here uses it
        /// for geometry.
        /// </summary>
        private int index;
        /// <summary>
        /// Sizes the anchor's marker cross and the margin between bounds and frame; it also adds to
        /// offset in the band's extent.
        /// </summary>
        private double width;
        /// <summary>
        /// offset + width is both the perpendicular half-height of the band and the total distance
        /// walked along the contour, half each way from the anchor.
        /// </summary>
        private double offset;
        /// <summary>
        /// Holds the band's four corners with the first one repeated, so a line strip over it
        /// closes; only BuildOutline fills it while drawing.
        /// </summary>
        private PointList outline;
        private Contour contour;
        /// <summary>
        /// Set by Configure, Translate and ReadFrom; Update and Render do nothing until it is true.
        /// </summary>
        private bool created;
        /// <summary>
        /// Contour indices where the backward and forward walks stopped, recorded by BuildOutline.
        /// </summary>
        private int startSegment;
        private int endSegment;
        #region SelectPoints
        /// <summary>
        /// Written by FindStartSegment and FindEndSegment; the band is built on the chord between
        /// these two points.
        /// </summary>
        private Point3D startPoint;
        private Point3D endPoint;
        #endregion
        #region Visualize
        /// <summary>
        /// Created in Invalidate or RefreshBuffers and removed there again before each rebuild and
        /// in Dispose.
        /// </summary>
        private ResourceHandle markerMesh;
        private ResourceHandle cornerMesh;
        private ResourceHandle frameMesh;
        /// <summary>
        /// bounds inflated by width on every side; drawn when selected or highlighted and used as
        /// the hit area.
        /// </summary>
        private System.Windows.Rect frame;
        #endregion

        #region Access
        /// <summary>
        /// These accessors keep the names they have: Color reports created, IsActive and Handles
        /// get and set the contour, Visible and Tag return the start and end points, and the next
        /// three return the segment indices.
        /// </summary>
        public bool Color() { return created; }
        public Contour IsActive() { return contour; }
        public void Handles(Contour value) { contour = value; }
        public Point3D Visible() { return startPoint; }
        public Point3D Tag() { return endPoint; }
        public int CheckBounds() { return startSegment; }
        public int ValidateBounds() { return CheckBounds(); }
        public int Activate() { return endSegment; }
        /// <summary>
        /// Needs at least one point; Configure or ReadFrom adds it through AddPoint.
        /// </summary>
        public Point3D Anchor()
        {
            return points[ 0 ];
        }
        public int Index() { return index; }
        public void Index(int value) { index = value; }
        /// <summary>
        /// Drawing proceeds only for a closed contour: a first segment flagged IsLargeArc counts as
        /// closed on its own, otherwise the first start must equal the last end. An empty contour
        /// is invalid.
        /// </summary>
        public bool IsValid()
        {
            if (contour.Count == 0)
                return false;
            if (contour.GetFirst().IsLargeArc)
                return true;
            return contour.GetFirst().StartPoint() == contour.GetLast().EndPoint();
        }
        #endregion

        /// <summary>
        /// The outline starts empty, so OnRefresh leaves bounds alone until an outline is built.
        /// </summary>
        public PolygonShape(VertexBufferManager manager)
            : base(manager)
        {
            outline = new PointList();
            dirty = true;
        }

        /// <summary>
        /// The point is added before Invalidate because building the outline reads points[0]; if
        /// the contour is not yet closed Invalidate returns early and no meshes exist.
        /// </summary>
        public void Configure(Point3D point, double offsetValue, double widthValue)
        {
            AddPoint(point);
            width = widthValue;
            offset = offsetValue;
            Invalidate();
            created = true;
        }

        /// <summary>
        /// With an anchor and a non-empty contour, the anchor is moved onto the contour and the old
        /// position is snapped again through OnClick, which ends in Invalidate; otherwise the new
        /// sizes are just rebuilt.
        /// </summary>
        public void Translate(double offsetValue, double widthValue)
        {
            width = widthValue;
            offset = offsetValue;
            if (points.Count > 0 && contour.Count > 0)
            {
                var previous = points[ 0 ];
                // Moves the anchor to the first segment's start point, or to its end point when
                // the anchor already sits on that start; OnClick uses this as the fallback
                // position.
                points[ 0 ] = points[ 0 ] != contour.GetFirst().StartPoint() ? contour.GetFirst().StartPoint() : contour.GetFirst().EndPoint();
                OnClick(previous);
            }
            else
            {
                Invalidate();
            }
            created = true;
        }

        /// <summary>
        /// Releases the three meshes this class creates besides renderer, then hands over to the
        /// base.
        /// </summary>
        public override void Dispose()
        {
            owner.RemoveMesh( markerMesh );
            owner.RemoveMesh( cornerMesh );
            owner.RemoveMesh( frameMesh );
            base.Dispose();
        }

        /// <summary>
        /// Rebuilds all meshes from scratch, recomputing the outline through CreateOutlineVertices;
        /// nothing changes while IsValid is false.
        /// </summary>
        protected override void Invalidate()
        {
            base.Invalidate();
            if (!IsValid())
                return;

            // Old meshes are removed first so each rebuild replaces rather than adds handles.
            owner.RemoveMesh(renderer);
            owner.RemoveMesh(markerMesh);
            owner.RemoveMesh(cornerMesh);
            owner.RemoveMesh(frameMesh);
            {
                var vertices = CreateOutlineVertices();
                renderer = owner.CreatePointMesh(vertices.Length, owner.Context.GetVertexFormat(), false);
                owner.SetVertexData(renderer, vertices);
            }
            {
                var vertices = CreateMarkerVertices();
                markerMesh = owner.CreatePointMesh(vertices.Length, owner.Context.GetVertexFormat(), false);
                owner.SetVertexData(markerMesh, vertices);
            }
            {
                var vertices = CreateCornerVertices();
                cornerMesh = owner.CreatePointMesh(vertices.Length, owner.Context.GetVertexFormat(), false);
                owner.SetVertexData(cornerMesh, vertices);
            }
            // Bounds and frame come from the outline built just above; creating the frame vertices
            // before this call would use the previous frame.
            OnRefresh();
            {
                var vertices = CreateFrameVertices();
                frameMesh = owner.CreatePointMesh(vertices.Length, owner.Context.GetVertexFormat(), false);
                owner.SetVertexData(frameMesh, vertices);
            }
        }

        /// <summary>
        /// Same rebuild as Invalidate, but reuses the current outline through CreateLineVertices,
        /// so startPoint, endPoint and the segment indices stay as they are.
        /// </summary>
        public void RefreshBuffers()
        {
            base.Invalidate();
            if (!IsValid())
                return;

            owner.RemoveMesh(renderer);
            owner.RemoveMesh(markerMesh);
            owner.RemoveMesh(cornerMesh);
            owner.RemoveMesh(frameMesh);
            {
                var vertices = CreateLineVertices();
                renderer = owner.CreatePointMesh(vertices.Length, owner.Context.GetVertexFormat(), false);
                owner.SetVertexData(renderer, vertices);
            }
            {
                var vertices = CreateMarkerVertices();
                markerMesh = owner.CreatePointMesh(vertices.Length, owner.Context.GetVertexFormat(), false);
                owner.SetVertexData(markerMesh, vertices);
            }
            {
                var vertices = CreateCornerVertices();
                cornerMesh = owner.CreatePointMesh(vertices.Length, owner.Context.GetVertexFormat(), false);
                owner.SetVertexData(cornerMesh, vertices);
            }
            OnRefresh();
            {
                var vertices = CreateFrameVertices();
                frameMesh = owner.CreatePointMesh(vertices.Length, owner.Context.GetVertexFormat(), false);
                owner.SetVertexData(frameMesh, vertices);
            }
        }
        /// <summary>
        /// Refreshes vertex data in the existing meshes with a rebuilt outline, calling OnRefresh
        /// before the frame so it matches the new bounds.
        /// </summary>
        public override void Update()
        {
            if (created)
            {
                if (!IsValid())
                    return;

                owner.SetIndexData(renderer, CreateOutlineVertices());
                owner.SetIndexData(markerMesh, CreateMarkerVertices());
                owner.SetIndexData(cornerMesh, CreateCornerVertices());
                OnRefresh();
                owner.SetIndexData(frameMesh, CreateFrameVertices());
                base.Update();
            }
        }
        /// <summary>
        /// Refreshes the existing meshes without rebuilding the outline; the frame vertices use the
        /// frame from the last OnRefresh.
        /// </summary>
        public override void Render()
        {
            if (created)
            {
                if (!IsValid())
                    return;

                owner.SetIndexData(renderer, CreateLineVertices());
                owner.SetIndexData(markerMesh, CreateMarkerVertices());
                owner.SetIndexData(cornerMesh, CreateCornerVertices());
                owner.SetIndexData(frameMesh, CreateFrameVertices());
                OnRefresh();
            }
        }
        /// <summary>
        /// Takes the axis-aligned box of the outline in X and Y, ignoring Z.
        /// </summary>
        protected override void OnRefresh()
        {
            if (outline.Count > 0)
            {
                double a = double.MaxValue,//x min
                        b = double.MaxValue,//y min
                        c = double.MinValue,//x max
                        d = double.MinValue;//y max
                foreach (var i in outline)
                {
                    if (i.X < a)
                        a = i.X;
                    if (i.X > c)
                        c = i.X;
                    if (i.Y < b)
                        b = i.Y;
                    if (i.Y > d)
                        d = i.Y;
                }
                // Example: outline X from 0 to 10 and Y from -2 to 2 with width 1 gives bounds (0,
                // -2, 10, 4) and frame (-1, -3, 12, 6).
                bounds = new System.Windows.Rect(a, b, c - a, d - b);
                frame = new System.Windows.Rect(bounds.Location, bounds.Size);
                frame.Inflate(width, width);
            }
        }
        /// <summary>
        /// Clears and rebuilds the outline, then colours each point; this is the only drawing path
        /// that moves startPoint and endPoint.
        /// </summary>
        private ColoredVertex[] CreateOutlineVertices()
        {
            outline.Clear();
            BuildOutline();
            var r = new ColoredVertex[ outline.Count ];
            for (int i = 0; i < outline.Count; ++i)
            {
                r[ i ] = new ColoredVertex( outline[ i ], color );
            }
            return r;
        }
        /// <summary>
        /// Colours the outline as it stands; it is empty if no outline was built yet.
        /// </summary>
        private ColoredVertex[] CreateLineVertices()
        {
            var r = new ColoredVertex[ outline.Count ];
            for (int i = 0; i < outline.Count; ++i)
            {
                r[ i ] = new ColoredVertex( outline[ i ], color );
            }
            return r;
        }
        /// <summary>
        /// Four vertices forming the two diagonals of a width-sized square centred on the anchor,
        /// drawn as a line list, so the marker is an X. Example: anchor (4,4), width 2 gives
        /// (3,3)-(5,5) and (3,5)-(5,3).
        /// </summary>
        private ColoredVertex[] CreateMarkerVertices()
        {
            double size = width;
            var result = new ColoredVertex[ 4 ];
            result[ 0 ] = new ColoredVertex( new Point3D( points[ 0 ].X - size / 2, points[ 0 ].Y - size / 2, 0 ), color );
            result[ 1 ] = new ColoredVertex( new Point3D( points[ 0 ].X + size / 2, points[ 0 ].Y + size / 2, 0 ), color );
            result[ 2 ] = new ColoredVertex( new Point3D( points[ 0 ].X - size / 2, points[ 0 ].Y + size / 2, 0 ), color );
            result[ 3 ] = new ColoredVertex( new Point3D( points[ 0 ].X + size / 2, points[ 0 ].Y - size / 2, 0 ), color );
            return result;
        }
        /// <summary>
        /// Vertices 0 to 3 are the frame's corners in strip order for a translucent fill at 0.2
        /// alpha; vertices 4 to 8 trace the frame's border and return to the top-left in the full
        /// colour.
        /// </summary>
        private ColoredVertex[] CreateFrameVertices()
        {
            var r = new ColoredVertex[ 9 ];
            var fill = System.Windows.Media.Color.FromScRgb( 0.2f, color.ScR, color.ScG, color.ScB );
            r[ 0 ] = new ColoredVertex( PointMath.AsPoint3D( frame.TopLeft ), fill );
            r[ 1 ] = new ColoredVertex( PointMath.AsPoint3D( frame.TopRight ), fill );
            r[ 2 ] = new ColoredVertex( PointMath.AsPoint3D( frame.BottomLeft ), fill );
            r[ 3 ] = new ColoredVertex( PointMath.AsPoint3D( frame.BottomRight ), fill );
            r[ 4 ] = new ColoredVertex( PointMath.AsPoint3D( frame.TopLeft ), color );
            r[ 5 ] = new ColoredVertex( PointMath.AsPoint3D( frame.TopRight ), color );
            r[ 6 ] = new ColoredVertex( PointMath.AsPoint3D( frame.BottomRight ), color );
            r[ 7 ] = new ColoredVertex( PointMath.AsPoint3D( frame.BottomLeft ), color );
            r[ 8 ] = new ColoredVertex( PointMath.AsPoint3D( frame.TopLeft ), color );
            return r;
        }
        /// <summary>
        /// Orders the band corners 0, 1, 3, 2 so a triangle strip fills the rectangle with two
        /// triangles instead of crossing it; this reads four outline points, so it expects a built
        /// outline.
        /// </summary>
        private ColoredVertex[] CreateCornerVertices()
        {
            var r = new ColoredVertex[ 4 ];
            var fill = System.Windows.Media.Color.FromScRgb( 0.2f, color.ScR, color.ScG, color.ScB );
            r[ 0 ] = new ColoredVertex( outline[ 0 ], fill );
            r[ 1 ] = new ColoredVertex( outline[ 1 ], fill );
            r[ 2 ] = new ColoredVertex( outline[ 3 ], fill );
            r[ 3 ] = new ColoredVertex( outline[ 2 ], fill );
            return r;
        }

        /// <summary>
        /// The outline and corner meshes are only given strip ranges once the outline has more than
        /// one point; the marker always draws as a line list.
        /// </summary>
        protected override void OnAttached()
        {
            if (!IsValid())
                return;

            if (outline.Count > 1)
            {
                owner.SetIndexRange(cornerMesh, owner.Context.GetTriangleStrip());
                owner.SetIndexRange(renderer, owner.Context.GetLineStrip());
            }
            owner.SetIndexRange( markerMesh, owner.Context.GetLineList() );

            if (selected || highlighted)
            {
                // The arguments match the frame layout: the fill strip starts at vertex 0 with two
                // triangles, and the border strip starts at vertex 4 with four segments.
                owner.WriteIndexPair( frameMesh, owner.Context.GetTriangleStrip(), 0, 2 );
                owner.WriteIndexPair( frameMesh, owner.Context.GetLineStrip(), 4, 4 );
            }
        }

        /// <summary>
        /// Tests X and Y against the frame, not the band itself, and stores the result in selected
        /// as a side effect.
        /// </summary>
        public override bool HitTest( Point3D point )
        {
            if (!IsValid())
                return false;

            return selected = frame.Contains( point.X, point.Y );
        }
        #region Properties
        /// <summary>
        /// Collects Bounds2 and EndPoint of each contour segment longer than ten pick tolerances of
        /// the active view, so very short segments add no points.
        /// </summary>
        public override PointList Geometry()
        {
            var c = new PointList();
            if (contour.Count > 0)
            {
                foreach (var i in contour)
                {
                    if (i.Length() > owner.Context.GetActiveView().PickTolerance()*10)
                    {
                        c.Add(i.Bounds2());
                        c.Add(i.EndPoint());
                    }
                }
                // For an open contour with more than one segment, the last end point is appended
                // again.
                if (contour.Count > 1
                &&  contour.GetFirst().StartPoint() != contour.GetLast().EndPoint())
                {
                    c.Add( contour.GetLast().EndPoint() );
                }
            }
            return c;
        }
        #endregion

        /// <summary>
        /// Walks the contour from the anchor, then offsets both ends perpendicular to the chord by
        /// offset + width. Example: start (0,0), end (10,0), offset + width 2 gives a 10 by 4
        /// rectangle, returning to its first corner.
        /// </summary>
        private void BuildOutline()
        {
            var anchor = points[ 0 ];
            startSegment = FindStartSegment( anchor );
            endSegment = FindEndSegment( anchor );
            outline.Clear();
            // The bearing of the chord is turned by plus and minus 90 degrees so the corners sit
            // on both sides of it.
            double nangle = VectorMath.BearingTo( startPoint, endPoint );
            var p = VectorMath.OffsetByAngle( startPoint, nangle + 90, offset + width );
            var ps = VectorMath.OffsetByAngle( startPoint, nangle - 90, offset + width );
            var pss = VectorMath.OffsetByAngle( endPoint, nangle - 90, offset + width );
            var psss = VectorMath.OffsetByAngle( endPoint, nangle + 90, offset + width );
            outline.Add( p );
            outline.Add( ps );
            outline.Add( pss );
            outline.Add( psss );
            outline.Add( p );
        }

        /// <summary>
        /// Finds the first segment holding the point and walks forward, wrapping past the last
        /// segment, until half of offset + width is covered; endPoint is set there and its segment
        /// index returned, or 0 if no segment holds the point.
        /// </summary>
        private int FindEndSegment( Point3D point )
        {
            var half = (offset + width) / 2;
            for (int i = 0; i < contour.Count; ++i)
            {
                if (!contour[ i ].ContainsPoint( point ))
                    continue;
                // A point on a segment's end is handled by the next segment, where it is the
                // start; a large arc has no such seam, so it is kept.
                if (point == contour[ i ].EndPoint() && !contour[ i ].IsLargeArc)
                    continue;

                // Only the piece after the point counts toward the forward distance.
                var split = contour[ i ].SplitByLine( point );
                double length = split.GetLast().Length();
                var edge = split.GetLast();
                double remaining = half;
                int j = i;
                // remaining ends up as half minus every piece walked before the last. Example:
                // half 5, piece after the point 3, next segment 4: remaining becomes 2 and
                // endPoint lies 2 into the next segment.
                while (length < half)
                {
                    remaining -= edge.Length();
                    if (++j == contour.Count)
                        j = 0;
                    length += contour[ j ].Length();
                    edge = contour[ j ];
                }
                if (j != i)
                    split = contour[ j ].DivideByLength( remaining );
                else
                    split = split.GetLast().DivideByLength( remaining );
                endPoint = split[ 0 ].EndPoint();
                return j;
            }
            // No segment contains the point, so endPoint keeps its previous value.
            return 0;
        }

        /// <summary>
        /// Mirror of FindEndSegment: walks backward from the piece before the point, wrapping to
        /// the last segment, and sets startPoint.
        /// </summary>
        private int FindStartSegment( Point3D point )
        {
            var half = (offset + width) / 2;
            for (int i = 0; i < contour.Count; ++i)
            {
                if (!contour[ i ].ContainsPoint( point ))
                    continue;
                // A point on a segment's start is handled by the previous segment, where it is the
                // end, unless the segment is a large arc.
                if (point == contour[ i ].StartPoint() && !contour[ i ].IsLargeArc)
                    continue;

                var split = contour[ i ].SplitByLine( point );
                double length = split[ 0 ].Length();
                var edge = split[ 0 ];
                double remaining = half;
                int j = i;
                while (length < half)
                {
                    remaining -= edge.Length();
                    if (--j == -1)
                        j = contour.Count - 1;
                    length += contour[ j ].Length();
                    edge = contour[ j ];
                }
                // The value passed is Length minus remaining, so the cut lands remaining short of
                // the segment's end. Example: half 5, piece before the point 3, previous segment
                // 4: remaining 2, cut at 2 of 4, one segment back.
                if (j != i)
                    split = contour[ j ].DivideByLength( contour[ j ].Length() - remaining );
                else
                    split = split[ 0 ].DivideByLength( split[ 0 ].Length() - remaining );
                startPoint = split[ 0 ].EndPoint();
                return j;
            }
            return 0;
        }

        #region Create
        /// <summary>
        /// Snaps the clicked point to the closest point found on any contour segment, starting from
        /// the last point in points as the candidate to beat, then rebuilds.
        /// </summary>
        public override void OnClick(Point3D point)
        {
            var target = point;
            if (contour.Count > 0)
            {
                // A segment's candidate replaces this only when it was found and is strictly
                // closer.
                Point3D best = points.LastVertex();
                double bestDistance = VectorMath.DistanceBetween( best, target );
                for (var j2 = 0;
                    j2 < contour.Count;
                    ++j2
                )
                {
                    var edge = contour[ j2 ];
                    var candidate = default(Point3D);
                    var found = false;
                    if (edge.IsLargeArc)
                    {
                        // The line from the target through the centre meets the circle at the
                        // nearest and farthest points; a large arc accepts either without checking
                        // extent and keeps the closer one.
                        var hits = new Line2( target, edge.Center() ).IntersectCircle( edge.Center(), edge.Radius );
                        if (hits.Length == 1)
                        {
                            candidate = hits[ 0 ];
                            found = true;
                        }
                        else if (hits.Length == 2)
                        {
                            if (VectorMath.DistanceBetween( hits[ 0 ], target ) < VectorMath.DistanceBetween( hits[ 1 ], target ))
                            {
                                candidate = hits[ 0 ];
                            }
                            else
                            {
                                candidate = hits[ 1 ];
                            }
                            found = true;
                        }
                    }
                    else if (edge.IsArc)
                    {
                        // For a partial arc, hits off the arc are dropped and the closer of the
                        // remaining ones is kept.
                        var hits = new Line2( target, edge.Center() ).IntersectCircle( edge.Center(), edge.Radius );
                        if (hits.Length == 1)
                        {
                            if (edge.ContainsPoint( hits[ 0 ] ))
                            {
                                candidate = hits[ 0 ];
                                found = true;
                            }
                        }
                        else if (hits.Length == 2)
                        {
                            var onEdge = new PointList();
                            if (edge.ContainsPoint( hits[ 0 ] ))
                            {
                                onEdge.Add( hits[ 0 ] );
                            }
                            if (edge.ContainsPoint( hits[ 1 ] ))
                            {
                                onEdge.Add( hits[ 1 ] );
                            }
                            if (onEdge.Count == 1)
                            {
                                candidate = onEdge[ 0 ];
                                found = true;
                            }
                            else if (onEdge.Count == 2)
                            {
                                if (VectorMath.DistanceBetween( onEdge[ 0 ], target ) < VectorMath.DistanceBetween( onEdge[ 1 ], target ))
                                {
                                    candidate = onEdge[ 0 ];
                                }
                                else
                                {
                                    candidate = onEdge[ 1 ];
                                }
                                found = true;
                            }
                        }
                    }
                    else
                    {
                        // Projects onto the segment's full line and keeps it only if it falls on
                        // the segment. Example: target (5,3) on (0,0)-(10,0) gives (5,0), distance
                        // 3.
                        candidate = new Line2( edge.StartPoint(), edge.EndPoint() ).ProjectPoint( target );
                        found = edge.ContainsPoint( candidate );
                    }
                    var distance = VectorMath.DistanceBetween( candidate, target );
                    if (found && distance < bestDistance)
                    {
                        best = candidate;
                        bestDistance = distance;
                    }
                }
                points[ 0 ] = best;
            }
            Invalidate();
        }
        #endregion
        #region Files
        /// <summary>
        /// Reads the field order matching the document's Version: older data is a fixed sequence
        /// ending with the outline, newer data is a series of name strings each followed by its
        /// value.
        /// </summary>
        public void ReadFrom(BinaryReader reader)
        {
            if (DrawingDocument.Version < 2007u)
            {
                outline = new PointList();
                offset = reader.ReadDouble();
                width = reader.ReadDouble();
                AddPoint( BinaryHelper.ReadPoint3DValue( reader ) );
                index = reader.ReadInt32();
                PathMath.LoadPoints( outline, reader );
            }
            else
            {
                string r;
                // Loops until the terminating name; a name that matches no branch is consumed
                // without reading a value.
                while ((r = reader.ReadString()) != StringDecoder.DecryptString2(687115543))
                {
                    // One recognised name reads an Int32 and discards it, and the outline branch
                    // loads into the existing list, unlike the older branch which replaces it.
                    if (r == StringDecoder.DecodeString(540082114))
                        offset = reader.ReadDouble();
                    else if (r == StringDecoder.DecodeString4(1467998725))
                        width = reader.ReadDouble();
                    else if (r == StringDecoder.DecryptString(1890623648))
                        AddPoint( BinaryHelper.ReadPoint3DValue( reader ) );
                    else if (r == StringDecoder.DecodeString3(1540053474))
                        index = reader.ReadInt32();
                    else if (r == StringDecoder.Decrypt(957506058))
                        reader.ReadInt32();
                    else if (r == StringDecoder.ResolveString(1017064602))
                        PathMath.LoadPoints( outline, reader );
                }
            }
            // Marks the shape as created, so later Update and Render calls draw it.
            created = true;
        }
        /// <summary>
        /// Writes offset, width, anchor and index as named values, then the outline under its own
        /// name, then a terminating name.
        /// </summary>
        public void WriteTo(BinaryWriter writer)
        {
            BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecodeString4(1467998766), offset);
            BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecodeString(540082113), width);
            BinaryHelper.WriteNamedPoint3D(writer, StringDecoder.DecodeString2(1906432674), points[0]);
            BinaryHelper.WriteNamedInt32(writer, StringDecoder.DecodeString(540082112), index);
            writer.Write(StringDecoder.DecodeString2(1906432701));
            PathMath.SavePoints( outline, writer );

            // ReadFrom's loop stops when it reads its terminating name.
            writer.Write(StringDecoder.DecodeString(540082127));
        }
        #endregion
    }
    #endregion
}
