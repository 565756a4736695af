/*
 * Places a direction arrow on a contour: a single anchor point (points[0]) is snapped onto the
 * contour's edges and drawn as an arrowhead aligned with the edge at that spot. Alongside it go a
 * faded copy of the arrow and a bounds rectangle shown when the trace is selected or highlighted.
 * OnClick snaps the anchor, and Invalidate rebuilds the three point meshes. BuildMarkerVertices
 * must run first because it refills markerPoints and markerSize, which the faded mesh, OnRefresh
 * and the hit rectangle then read. Almost all drawing and hit testing is skipped unless
 * CheckBounds reports a closed contour.
 */
using System;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows;
using System.IO;

namespace Geometry
{
  public partial class PathTrace : ViewElement
  {
    /// <summary>
    /// Arrow outline in the order tip, one back corner, other back corner, tip again; refilled by
    /// BuildMarker and shared by the faded mesh and OnRefresh.
    /// </summary>
    private PointList markerPoints;
    
    private Contour tracks;
    
    /// <summary>
    /// Set by Complete and Activate; Update does nothing until it is true.
    /// </summary>
    private bool completed;
    
    /// <summary>
    /// Index of the edge holding the anchor, found in BuildMarker; falls back to 0 when the anchor
    /// lies on no edge.
    /// </summary>
    private int segmentIndex;
    
    private ResourceHandle outlineHandle;
    
    private ResourceHandle boundsHandle;
    
    /// <summary>
    /// The marker's bounding box grown by markerSize on every side; used both for HitTest and for
    /// the bounds outline mesh.
    /// </summary>
    private Rect hitBounds;
    
    /// <summary>
    /// DefaultScale of the view when the meshes were last built; OnAttached rebuilds when the view
    /// scale differs.
    /// </summary>
    private double lastScale;
    
    /// <summary>
    /// Arrow half-length, ten view units, so the arrow keeps the same size on screen at any zoom.
    /// </summary>
    private double markerSize;

    [System.Runtime.CompilerServices.SpecialName()]
    public bool Color()
    {
      return this.completed;
    }
    
    [System.Runtime.CompilerServices.SpecialName()]
    public Contour IsActive()
    {
      return this.tracks;
    }
    
    [System.Runtime.CompilerServices.SpecialName()]
    public void Tracks(Contour tracks)
    {
      this.tracks = tracks;
    }
    
    [System.Runtime.CompilerServices.SpecialName()]
    public int Visible()
    {
      return this.segmentIndex;
    }
    
    [System.Runtime.CompilerServices.SpecialName()]
    public Point3D Tag()
    {
      return this.points[0];
    }
    
    /// <summary>
    /// True when the contour has edges and is closed: either its first edge is a large arc, or the
    /// first edge's start equals the last edge's end.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    public bool CheckBounds()
    {
      if (this.tracks.Count <= 0)
      {
        return false;
      }
      if (this.tracks.GetFirst().IsLargeArc)
      {
        return true;
      }
      return this.tracks.GetFirst().StartPoint() == this.tracks.GetLast().EndPoint();
    }

    /// <summary>
    /// Marks the element dirty and records the current view scale so OnAttached does not rebuild
    /// straight away.
    /// </summary>
    public PathTrace(VertexBufferManager manager): 
        base(manager)
    {
      this.markerPoints = new PointList();
      this.dirty = true;
      this.lastScale = manager.Context.View().DefaultScale;
    }
    
    /// <summary>
    /// Also used by Read to restore a saved trace, so a loaded trace is drawn and counts as
    /// completed.
    /// </summary>
    public void Complete(Point3D point)
    {
      this.AddPoint(point);
      this.Invalidate();
      this.completed = true;
    }
    
    /// <summary>
    /// Moves the anchor to the opposite end of the first edge: from its start to its end, otherwise
    /// to its start. The old position then goes to OnClick, which keeps any edge point closer to
    /// that old position than the new anchor and rebuilds the meshes. With no point or no edges it
    /// only rebuilds. Either way the trace becomes completed.
    /// </summary>
    public void Activate()
    {
      if (this.points.Count > 0 && this.tracks.Count > 0)
      {
        Point3D previous = this.points[0];
        if (this.points[0] == this.tracks.GetFirst().StartPoint())
        {
          this.points[0] = this.tracks.GetFirst().EndPoint();
        }
        else
        {
          this.points[0] = this.tracks.GetFirst().StartPoint();
        }
        this.OnClick(previous);
      }
      else
      {
        this.Invalidate();
      }
      this.completed = true;
    }
    
    public override void Dispose()
    {
      // The translucent and bounds meshes are removed here; the base Dispose is expected to release the
      // rest.
      this.owner.RemoveMesh(this.outlineHandle);
      this.owner.RemoveMesh(this.boundsHandle);
      base.Dispose();
    }
    
    protected override void Invalidate()
    {
      base.Invalidate();
      // An open or empty contour keeps whatever meshes it had and gets no arrow.
      if (!this.CheckBounds())
      {
        return;
      }
      this.lastScale = this.owner.Context.View().DefaultScale;
      this.owner.RemoveMesh(this.renderer);
      this.owner.RemoveMesh(this.outlineHandle);
      this.owner.RemoveMesh(this.boundsHandle);
      // Builds the marker first; this fills markerPoints and markerSize, which the faded mesh
      // below reuses.
      ColoredVertex[] vertices = this.BuildMarkerVertices();
      // A marker has four points, or none if BuildMarker returned early, so in that case no mesh
      // is created.
      if (vertices.Length > 1)
      {
        this.renderer = this.owner.CreatePointMesh(vertices.Length, this.owner.Context.MeshFormat(), false);
        this.owner.SetVertexData<ColoredVertex>(this.renderer, vertices);
      }
      vertices = this.BuildFadedVertices();
      if (vertices.Length > 1)
      {
        this.outlineHandle = this.owner.CreatePointMesh(vertices.Length, this.owner.Context.MeshFormat(), false);
        this.owner.SetVertexData<ColoredVertex>(this.outlineHandle, vertices);
      }
      // Must run before the bounds vertices are built, since those read hitBounds.
      this.OnRefresh();
      vertices = this.BuildBoundsVertices();
      if (vertices.Length > 1)
      {
        this.boundsHandle = this.owner.CreatePointMesh(vertices.Length, this.owner.Context.MeshFormat(), false);
        this.owner.SetVertexData<ColoredVertex>(this.boundsHandle, vertices);
      }
    }
    
    /// <summary>
    /// Rewrites the data of the meshes Invalidate created instead of making new ones, in the same
    /// marker-first order.
    /// </summary>
    public override void Update()
    {
      if (!this.completed || !this.CheckBounds())
      {
        return;
      }
      this.owner.SetIndexData<ColoredVertex>(this.renderer, this.BuildMarkerVertices());
      this.owner.SetIndexData<ColoredVertex>(this.outlineHandle, this.BuildFadedVertices());
      this.owner.SetIndexData<ColoredVertex>(this.boundsHandle, this.BuildBoundsVertices());
      base.Update();
      this.OnRefresh();
    }

    /// <summary>
    /// Takes the X/Y extent of the arrow points. For example, points spanning (0,0) to (20,10) with
    /// markerSize 10 give bounds 20 by 10 and a hitBounds of (-10,-10) sized 40 by 30.
    /// </summary>
    protected override void OnRefresh()
    {
      if (this.markerPoints.Count <= 0)
      {
        return;
      }
      double minX = double.MaxValue;
      double minY = double.MaxValue;
      double maxX = double.MinValue;
      double maxY = double.MinValue;
      foreach (Point3D point in this.markerPoints)
      {
        if (point.X < minX)
        {
          minX = point.X;
        }
        if (point.X > maxX)
        {
          maxX = point.X;
        }
        if (point.Y < minY)
        {
          minY = point.Y;
        }
        if (point.Y > maxY)
        {
          maxY = point.Y;
        }
      }
      this.bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
      this.hitBounds = new Rect(this.bounds.Location, this.bounds.Size);
      this.hitBounds.Inflate(this.markerSize, this.markerSize);
    }

    private ColoredVertex[] BuildMarkerVertices()
    {
      this.markerPoints.Clear();
      this.BuildMarker();
      ColoredVertex[] vertices = new ColoredVertex[this.markerPoints.Count];
      for (int index = 0; index < this.markerPoints.Count; index++)
      {
        vertices[index] = new ColoredVertex(this.markerPoints[index], this.color);
      }
      return vertices;
    }

    /// <summary>
    /// Same points as the marker, at 0.2 alpha; markerPoints must already be filled.
    /// </summary>
    private ColoredVertex[] BuildFadedVertices()
    {
      System.Windows.Media.Color fadedColor = System.Windows.Media.Color.FromScRgb(0.2f, this.color.ScR, this.color.ScG, this.color.ScB);
      ColoredVertex[] vertices = new ColoredVertex[this.markerPoints.Count];
      for (int index = 0; index < this.markerPoints.Count; index++)
      {
        vertices[index] = new ColoredVertex(this.markerPoints[index], fadedColor);
      }
      return vertices;
    }

    /// <summary>
    /// Vertices 0 to 3 are the faded corners, and 4 to 8 a full-colour loop around the rectangle
    /// that starts and ends at TopLeft. OnAttached addresses these two groups by the offsets 0 and
    /// 4.
    /// </summary>
    private ColoredVertex[] BuildBoundsVertices()
    {
      ColoredVertex[] vertices = new ColoredVertex[9];
      System.Windows.Media.Color fadedColor = System.Windows.Media.Color.FromScRgb(0.2f, this.color.ScR, this.color.ScG, this.color.ScB);
      vertices[0] = new ColoredVertex(PointMath.ToPoint3D(this.hitBounds.TopLeft), fadedColor);
      vertices[1] = new ColoredVertex(PointMath.ToPoint3D(this.hitBounds.TopRight), fadedColor);
      vertices[2] = new ColoredVertex(PointMath.ToPoint3D(this.hitBounds.BottomLeft), fadedColor);
      vertices[3] = new ColoredVertex(PointMath.ToPoint3D(this.hitBounds.BottomRight), fadedColor);
      vertices[4] = new ColoredVertex(PointMath.ToPoint3D(this.hitBounds.TopLeft), this.color);
      vertices[5] = new ColoredVertex(PointMath.ToPoint3D(this.hitBounds.TopRight), this.color);
      vertices[6] = new ColoredVertex(PointMath.ToPoint3D(this.hitBounds.BottomRight), this.color);
      vertices[7] = new ColoredVertex(PointMath.ToPoint3D(this.hitBounds.BottomLeft), this.color);
      vertices[8] = new ColoredVertex(PointMath.ToPoint3D(this.hitBounds.TopLeft), this.color);
      return vertices;
    }

    protected override void OnAttached()
    {
      if (!this.CheckBounds())
      {
        return;
      }
      // markerSize depends on the view scale, so a zoom since the last build needs fresh meshes.
      if (this.lastScale != this.owner.Context.View().DefaultScale)
      {
        this.Invalidate();
      }
      if (this.markerPoints.Count > 1)
      {
        this.owner.SetIndexRange(this.outlineHandle, this.owner.Context.PrimaryIndex());
        this.owner.SetIndexRange(this.renderer, this.owner.Context.SecondaryIndex());
      }
      // The bounds rectangle is drawn only while the trace is selected or highlighted.
      if (this.selected || this.highlighted)
      {
        this.owner.WriteIndexPair(this.boundsHandle, this.owner.Context.PrimaryIndex(), 0, 2);
        this.owner.WriteIndexPair(this.boundsHandle, this.owner.Context.SecondaryIndex(), 4, 4);
      }
      ViewBase view = this.owner.Context.View();
      System.Windows.Point corner = this.bounds.TopRight;
      view.ConvertToScreen(corner.X, corner.Y);
    }
    
    /// <summary>
    /// Besides answering, this sets selected, so a test changes whether the bounds rectangle is
    /// drawn.
    /// </summary>
    public override bool HitTest(Point3D point)
    {
      if (!this.CheckBounds())
      {
        return false;
      }
      this.selected = this.hitBounds.Contains(point.X, point.Y);
      return this.selected;
    }
    
    /// <summary>
    /// Lists snap points: for each edge longer than ten view units it adds Bounds2 and the edge's
    /// end. An open contour with more than one edge also gets its last end point added a second
    /// time.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName()]
    public override PointList Geometry()
    {
      PointList result = new PointList();
      if (this.tracks.Count <= 0)
      {
        return result;
      }
      foreach (ArcEdge edge in this.tracks)
      {
        if (edge.Length() > this.owner.Context.View().UnitScale * 10.0)
        {
          result.Add(edge.Bounds2());
          result.Add(edge.EndPoint());
        }
      }
      if (this.tracks.Count > 1 && this.tracks.GetFirst().StartPoint() != this.tracks.GetLast().EndPoint())
      {
        result.Add(this.tracks.GetLast().EndPoint());
      }
      return result;
    }
    
    /// <summary>
    /// Works out the direction of travel at the anchor and builds a four-point arrow around it.
    /// </summary>
    private void BuildMarker()
    {
      Point3D origin = this.points[0];
      this.segmentIndex = this.tracks.FindContainingIndex(origin);
      // Minus one means the anchor lies on no edge, so the first edge is used.
      if (this.segmentIndex == -1)
      {
        this.segmentIndex = 0;
      }
      if (this.segmentIndex < 0)
      {
        return;
      }
      this.markerPoints.Clear();
      double angle = 0.0;
      ArcEdge segment = this.tracks[this.segmentIndex];
      // On an arc the tangent is the radial angle plus 90 degrees, turned 180 for
      // counter-clockwise arcs and wrapped past 360. For example, radial 300 on a
      // counter-clockwise arc gives 570, which wraps to 210.
      if (segment.IsArc)
      {
        angle = VectorMath.Angle(segment.Center(), origin) + 90.0;
        if (!segment.IsClockwise)
        {
          angle += 180.0;
        }
        if (angle > 360.0)
        {
          angle -= 360.0;
        }
      }
      else if (segment.StartPoint() == origin)
      {
        angle = VectorMath.Angle(origin, segment.EndPoint());
      }
      else
      {
        angle = VectorMath.Angle(segment.StartPoint(), origin);
      }
      // The tip lies markerSize ahead of the anchor. The two back corners lie markerSize/2 to
      // either side of a tail point markerSize behind it, so with size 10 the arrow is 20 long and
      // 10 wide.
      this.markerSize = this.owner.Context.View().UnitScale * 10.0;
      Point3D tail = VectorMath.PolarOffset(origin, angle, -this.markerSize);
      this.markerPoints.Add(VectorMath.PolarOffset(origin, angle, this.markerSize));
      this.markerPoints.Add(VectorMath.PolarOffset(tail, angle + 90.0, this.markerSize / 2.0));
      this.markerPoints.Add(VectorMath.PolarOffset(tail, angle - 90.0, this.markerSize / 2.0));
      this.markerPoints.Add(VectorMath.PolarOffset(origin, angle, this.markerSize));
    }
    
    /// <summary>
    /// Snaps the click onto the contour. The starting best is the last stored point, and an edge
    /// point replaces it only if it is strictly closer to the click.
    /// </summary>
    public override void OnClick(Point3D clickPoint)
    {
      Point3D target = clickPoint;
      if (this.tracks.Count > 0)
      {
        Point3D best = this.points.LastPoint();
        double bestDistance = VectorMath.Distance(best, target);
        for (int index = 0; index < this.tracks.Count; index++)
        {
          ArcEdge edge = this.tracks[index];
          Point3D candidate = default(Point3D);
          bool found = false;
          // A large arc counts as a full circle, so the nearer of the line-circle hits is taken
          // without checking arc extent.
          if (edge.IsLargeArc)
          {
            Point3D[] hits = new Line2(target, edge.Center()).IntersectCircle(edge.Center(), edge.Radius);
            if (hits.Length == 1)
            {
              candidate = hits[0];
              found = true;
            }
            else if (hits.Length == 2)
            {
              candidate = VectorMath.Distance(hits[0], target) < VectorMath.Distance(hits[1], target) ? hits[0] : hits[1];
              found = true;
            }
          }
          else if (edge.IsArc)
          {
            Point3D[] hits = new Line2(target, edge.Center()).IntersectCircle(edge.Center(), edge.Radius);
            if (hits.Length == 1)
            {
              if (edge.ContainsPoint(hits[0]))
              {
                candidate = hits[0];
                found = true;
              }
            }
            else if (hits.Length == 2)
            {
              PointList inside = new PointList();
              if (edge.ContainsPoint(hits[0]))
              {
                inside.Add(hits[0]);
              }
              if (edge.ContainsPoint(hits[1]))
              {
                inside.Add(hits[1]);
              }
              if (inside.Count == 1)
              {
                candidate = inside[0];
                found = true;
              }
              else if (inside.Count == 2)
              {
                candidate = VectorMath.Distance(inside[0], target) < VectorMath.Distance(inside[1], target) ? inside[0] : inside[1];
                found = true;
              }
            }
          }
          else
          {
            // On a straight edge the click is projected onto the edge's line and accepted only if
            // the projection falls on the edge.
            candidate = new Line2(edge.StartPoint(), edge.EndPoint()).ProjectPoint(target);
            found = edge.ContainsPoint(candidate);
          }
          double distance = VectorMath.Distance(candidate, target);
          if (found && distance < bestDistance)
          {
            best = candidate;
            bestDistance = distance;
          }
        }
        // If no edge beat the starting distance, the anchor becomes the last stored point.
        this.points[0] = best;
      }
      this.Invalidate();
    }
    
    public void Read(BinaryReader reader)
    {
        this.Complete(BinaryHelper.ReadPoint(reader));
    }
    
    public void Write(BinaryWriter writer)
    {
        // Only the anchor is saved, matching Read, which restores it through Complete.
        BinaryHelper.WritePoint(writer, this.points[0]);
    }
  }
}
