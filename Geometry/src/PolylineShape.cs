/*
 * Models an editable polyline on top of Shape2: an ordered list of 3D points plus a closed flag,
 * turned into a vertex buffer, editing handles, hit and snap tests, split results and serialized
 * forms. The closed flag changes several paths: BuildVertices repeats the first point at the end,
 * GetPolylines adds a last-to-first segment and HitTest also tests that edge. Edits made through
 * SetClosed, TryUpdate, SetPoint and OnPointChanged end in RefreshIfNeeded. That call rebuilds the
 * buffer through RefreshGeometry when IsInitialized is set, and otherwise refills the existing
 * buffer. BuildVertices clears IsInitialized again, so one flag raised by SetClosed causes one
 * full rebuild. Attribute slots 0, 1 and 2 hold closed, selected and colour, and slot 3 and above
 * address points.
 */
using TORVITRO;
using PdfSharp.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Xml;

namespace Geometry
{
  public class PolylineShape : Shape2
  {
    /// <summary>
    /// When true, an extra edge from the last point back to the first is drawn, tested and
    /// exported. CreateInstance and OnCopied carry it over, and both serialization pairs read and
    /// write it.
    /// </summary>
    private bool closed;

    [SpecialName]
    public bool IsClosed() => this.closed;

    [SpecialName]
    public void SetClosed(bool value)
    {
      // Returning early on an unchanged value avoids a needless buffer rebuild.
      if (this.closed == value)
        return;
      this.closed = value;
      // The vertex count differs by one between open and closed, so RefreshIfNeeded must replace
      // the buffer sized for the old count instead of refilling it.
      this.IsInitialized = true;
      // Commit applies the same HoveredFlag rule: false when closed, otherwise derived from
      // comparing the first and last points.
      if (this.closed)
        this.HoveredFlag = false;
      else
        this.HoveredFlag = !ScriptEditorControl.ArePointsEqual(this.Points.GetFirst(), this.Points.GetLast(), 806, 842);
      this.RefreshIfNeeded();
    }

    public PolylineShape(string name, GeometryManager context, bool register = true)
      : base(name, context, register)
    {
      // Each polyline takes the next index from the device's counter, so indices follow creation
      // order.
      this.Index = context.Device().NextShapeIndex();
      this.LayoutState = ShapeKind.Polyline;
      this.HoveredFlag = true;
      // When the inherited label matches a fixed default string, it is replaced by a localized
      // prefix, a separator and the next number from LayoutBase.NextNumber, so new polylines get
      // distinct labels.
      if (MeshBuilder.StringEquals(this.Label, StringDecoder.DecodeString3(1419167300), 346, 369))
        this.Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetText(StringDecoder.DecodeString4(877434308)), StringDecoder.DecodeString4(877433984), LayoutBase.NextNumber().ToString(), 10, 22);
      this.HoveredFlag = true;
    }

    /// <summary>
    /// Builds a fresh polyline in the same context and copies only the closed flag here.
    /// </summary>
    protected override object CreateInstance(bool register = true) => new PolylineShape(StringDecoder.ResolveString(1296867048), this.Context, register)
    {
      closed = this.closed
    };

    protected override void OnCopied(Shape2 source)
    {
      // Sources of any other shape type are ignored, leaving this shape's flag as it was.
      if (!(source is PolylineShape other))
        return;
      this.closed = other.closed;
    }

    /// <summary>
    /// The snapshot shape is created empty in the same context, and the closed flag is not set
    /// here.
    /// </summary>
    protected override Shape2 CreateSnapshot() => new PolylineShape(StringDecoder.DecodeString(1266591437), this.Context);

    public override bool Commit()
    {
      // With zero or one point there is no edge, so nothing is committed and the caller gets
      // false.
      if (this.Points.Count <= 1)
        return false;
      // A first point that matches the last under ArePointsEqual marks the shape as closed. The
      // flag is never cleared here.
      if (ScriptEditorControl.ArePointsEqual(this.Points[0], this.Points[this.Points.Count - 1], 290, 334))
        this.closed = true;
      if (this.closed)
        this.HoveredFlag = false;
      else
        this.HoveredFlag = !ScriptEditorControl.ArePointsEqual(this.Points.GetFirst(), this.Points.GetLast(), 717, 673);
      // Base commit runs before RefreshGeometry, so the buffer is built from the committed state.
      base.Commit();
      this.RefreshGeometry();
      return true;
    }

    public override bool TryUpdate(int index, object value)
    {
      // The slot layout matches GetAttribute and GetLabel: 0 is closed, 1 is selected, 2 is
      // colour, and index 3 and above map to Points[index - 3].
      switch (index)
      {
        case 0:
          this.SetClosed((bool) value);
          break;
        case 1:
          // Case 1 returns false on both of its branches and never reaches base.TryUpdate, unlike
          // the other cases.
          if (this.IsSelected == (bool) value)
            return false;
          // OnRendered runs before the change and OnChanged after it, and both run only while the
          // shape is enabled.
          if (this.Enabled)
            this.OnRendered();
          this.IsSelected = (bool) value;
          // When the shape belongs to a group, the selection change also takes that group's colour
          // into FillColor2.
          if (this.Renderer() != null)
            this.FillColor2 = this.Renderer().GetColor();
          if (this.Enabled)
          {
            this.OnChanged(EventArgs.Empty);
            this.RefreshIfNeeded();
          }
          return false;
        case 2:
          // An equal colour breaks out without any redraw, but base.TryUpdate still runs and true
          // is returned.
          if (!Validator.ColorsDiffer(DelegateRemover.ToColor(value), this.FillColor2, 188, 163))
            break;
          if (this.Enabled)
            this.OnRendered();
          this.FillColor2 = DelegateRemover.ToColor(value);
          if (!this.Enabled)
            break;
          this.OnChanged(EventArgs.Empty);
          this.RefreshIfNeeded();
          break;
        default:
          // For example, index 5 moves Points[2]. The current point is passed to the converter
          // along with the raw value. Negative indices change nothing here.
          if (index > 2)
          {
            this.ApplyPointOffset(index - 3, ValueConverter2.ToPoint3D(value, this.Points[index - 3]));
            break;
          }
          break;
      }
      base.TryUpdate(index, value);
      return true;
    }

    /// <summary>
    /// Reads back the slots that TryUpdate writes. Index 4 returns Points[1], and negative indices
    /// return null.
    /// </summary>
    public override object GetAttribute(int index)
    {
      switch (index)
      {
        case 0:
          return this.closed;
        case 1:
          return this.IsSelected;
        case 2:
          return this.FillColor2;
        default:
          if (index > 2)
            return this.Points[index - 3];
          break;
      }
      return null;
    }

    /// <summary>
    /// Every point slot shares one label, so points are told apart only by their slot index.
    /// </summary>
    public override string GetLabel(int index)
    {
      switch (index)
      {
        case 0:
          return StringDecoder.ResolveString2(2082974081);
        case 1:
          return StringDecoder.Decode(1825513495);
        case 2:
          return StringDecoder.ResolveString(1296866995);
        default:
          if (index > 2)
            return StringDecoder.ResolveString(1296867153);
          break;
      }
      return null;
    }

    /// <summary>
    /// Combines the three fixed slots plus one per point with 50 through RecordListParser.Smallest.
    /// For example, 4 points give 7 as the first operand.
    /// </summary>
    public override int GetCount() => RecordListParser.Smallest(50, this.Points.Count + 3, 985, 959);

    /// <summary>
    /// Slot 2 (colour) counts as an outline slot only while selected. Otherwise it is reported as a
    /// face slot, and the selected case defers to the base face list.
    /// </summary>
    public override int[] GetOutlineIndices() => this.IsSelected ? new int[1]{ 2 } : new int[0];

    public override int[] GetFaceIndices() => this.IsSelected ? base.GetFaceIndices() : new int[1]
    {
      2
    };

    /// <summary>
    /// Returns exactly one point list. When open, it is Points.Clone(). When closed, the clone may
    /// get a copy of the first point appended, depending on the comparison below.
    /// </summary>
    public override List<PointList> GetSegments()
    {
      List<PointList> segments = new List<PointList>();
      if (!this.closed)
      {
        segments.Add(this.Points.Clone());
        return segments;
      }
      PointList closedSegment = new PointList();
      closedSegment.AddRange(this.Points.Clone());
      if (ScriptEditorControl.ArePointsEqual(this.Points.GetFirst(), this.Points.GetLast(), 152, 245))
        closedSegment.Add(PointMath.Copy(this.Points[0]));
      segments.Add(closedSegment);
      return segments;
    }

    /// <summary>
    /// Always returns one inner list. For n points it holds n - 1 flat segments, plus one
    /// last-to-first segment when closed, so 4 closed points give 4 segments. With fewer than two
    /// points an open shape yields an empty inner list.
    /// </summary>
    public override List<List<PathSegment>> GetPolylines()
    {
      List<List<PathSegment>> polylines = new List<List<PathSegment>>();
      List<PathSegment> segments = new List<PathSegment>();
      polylines.Add(segments);
      int index = 0;
      while (index < this.Points.Count - 1)
      {
        segments.Add(new PathSegment(PointMath.ToPoint(this.Points[index]), PointMath.ToPoint(this.Points[index + 1])));
        ++index;
      }
      if (this.closed)
        segments.Add(new PathSegment(PointMath.ToPoint(this.Points.GetLast()), PointMath.ToPoint(this.Points.GetFirst())));
      return polylines;
    }

    /// <summary>
    /// A new vertex segment is allocated with exactly the built vertex count, so the buffer size
    /// always matches the current open or closed layout. With fewer than two vertices no buffer is
    /// made.
    /// </summary>
    protected override void RefreshGeometry()
    {
      ColoredVertex[] vertices = this.BuildVertices();
      if (vertices.Length > 1)
      {
        this.Brush = this.Context.CreateVertexSegment(vertices.Length, this.Context.Device().VertexFormat(), false);
        this.Context.UploadData<ColoredVertex>(this.Brush, vertices);
        // RotationAngle is reset and then summed as the path length of the open chain. For three
        // points it is Distance(p0,p1) + Distance(p1,p2), and the closing edge is never added.
        this.RotationAngle = 0.0;
        int index = 0;
        while (index < this.Points.Count - 1)
        {
          this.RotationAngle += PointMath.Distance(this.Points[index], this.Points[index + 1]);
          ++index;
        }
      }
      base.RefreshGeometry();
    }

    /// <summary>
    /// Does nothing of its own while disabled, apart from the base call.
    /// </summary>
    protected override void RefreshIfNeeded()
    {
      if (this.Enabled)
      {
        // IsInitialized set by SetClosed forces the old buffer to be released and a correctly
        // sized one to be built.
        if (this.IsInitialized)
        {
          this.Context.ReleaseSegment(this.Brush);
          this.RefreshGeometry();
        }
        else
        {
          // Otherwise the existing buffer is refilled in place. This assumes the vertex count is
          // unchanged since it was allocated.
          ColoredVertex[] vertices = this.BuildVertices();
          if (vertices.Length > 1)
          {
            try
            {
              this.Context.UploadNonEmpty<ColoredVertex>(this.Brush, vertices);
            }
            catch
            {
              // Any failure during the refill falls back to release-and-rebuild, so the shape
              // still ends up with a buffer.
              this.Context.ReleaseSegment(this.Brush);
              this.RefreshGeometry();
            }
          }
        }
        // Same open-chain length sum as RefreshGeometry. It runs even when no vertices were
        // uploaded.
        this.RotationAngle = 0.0;
        int index = 0;
        while (index < this.Points.Count - 1)
        {
          this.RotationAngle += PointMath.Distance(this.Points[index], this.Points[index + 1]);
          ++index;
        }
      }
      base.RefreshIfNeeded();
    }

    /// <summary>
    /// Besides building vertices, this updates bounds and clears IsInitialized, so every caller
    /// also resets the rebuild request. Three closed points give four vertices, the last one
    /// repeating Points[0]. Vertices use FillColor, not FillColor2.
    /// </summary>
    private ColoredVertex[] BuildVertices()
    {
      this.ComputeBounds();
      this.IsInitialized = false;
      int length = this.Points.Count;
      if (this.closed)
        ++length;
      ColoredVertex[] vertices = new ColoredVertex[length];
      int index = 0;
      while (index < this.Points.Count)
      {
        vertices[index] = new ColoredVertex(this.Points[index], this.FillColor);
        ++index;
      }
      if (this.closed)
        vertices[length - 1] = new ColoredVertex(this.Points[0], this.FillColor);
      return vertices;
    }

    protected override void OnChanged()
    {
      // Handles are created only when none exist. The first and last points always get one, and
      // middle points are thinned.
      if (this.Annotations.Count == 0 && this.Points.Count > 0)
      {
        // The spacing shrinks as ScaleFactor grows. For example, ScaleFactor 2 and BaseSize 4 give
        // 1/2 × 4 × 2.5 = 5 units.
        double minDistance = 1.0 / this.ScaleFactor * ResizeAdorner.BaseSize() * 2.5;
        Point3D lastPoint = this.Points.GetFirst();
        ResizeAdorner handle = new ResizeAdorner(lastPoint, this.Context);
        handle.SetTag(0);
        this.Annotations.Add(handle);
        int index = 0;
        while (index < this.Points.Count - 1)
        {
          // A point gets a handle only when it lies at least minDistance from the previous handle.
          // Its tag keeps the real point index, so tags can skip numbers.
          if (PointMath.Distance(this.Points[index], lastPoint) >= minDistance)
          {
            handle = new ResizeAdorner(this.Points[index], this.Context);
            handle.SetTag(index);
            this.Annotations.Add(handle);
            lastPoint = this.Points[index];
          }
          index++;
        }
        handle = new ResizeAdorner(this.Points.GetLast(), this.Context);
        handle.SetTag(this.Points.Count - 1);
        this.Annotations.Add(handle);
        return;
      }
      // With handles present, they are regenerated only after a zoom change. Storing the new zoom
      // first ends the recursive call after one pass.
      if (this.ScaleFactor == this.Context.Device().GetView().GetZoom())
        return;
      this.ScaleFactor = this.Context.Device().GetView().GetZoom();
      this.Annotations.Clear();
      this.OnChanged();
    }

    /// <summary>
    /// Unlike OnChanged, this gives every point a handle without thinning and disposes the old
    /// handles first. Tags equal point indices, which FindShapesAt relies on. It needs at least one
    /// point.
    /// </summary>
    private void RebuildHandles()
    {
      Point3D first = this.Points.GetFirst();
      foreach (ResizeAdorner adorner in this.Annotations)
        adorner.Dispose();
      this.Annotations.Clear();
      ResizeAdorner handle1 = new ResizeAdorner(first, this.Context);
      handle1.SetTag(0);
      this.Annotations.Add(handle1);
      int index = 1;
      while (index < this.Points.Count - 1)
      {
        ResizeAdorner handle2 = new ResizeAdorner(this.Points[index], this.Context);
        handle2.SetTag(index);
        this.Annotations.Add(handle2);
        index++;
      }
      ResizeAdorner handle3 = new ResizeAdorner(this.Points.GetLast(), this.Context);
      handle3.SetTag(this.Points.Count - 1);
      this.Annotations.Add(handle3);
    }

    /// <summary>
    /// A point hits when it is within DefaultMargin of any vertex, or nearly on an edge. On an
    /// edge, the two distances from the point to the edge's ends add up to the edge length, so
    /// their difference from that length falls below DefaultMargin / 10.
    /// </summary>
    public override bool HitTest(Point3D point)
    {
      if (this.Points.Count <= 0)
        return false;
      Point3D previous = this.Points.GetFirst();
      if (PointMath.Distance(previous, point) < Shape2.DefaultMargin)
        return true;
      for (int index = 1; index < this.Points.Count; ++index)
      {
        Point3D current = this.Points[index];
        if (PointMath.Distance(current, point) < Shape2.DefaultMargin)
          return true;
        if (MeshBuilder.AbsoluteValue(PointMath.Distance(previous, current) - (PointMath.Distance(point, previous) + PointMath.Distance(point, current)), 112, 106) < Shape2.DefaultMargin / 10.0)
          return true;
        previous = current;
      }
      // The closing edge is tested only for closed shapes, with the same collinearity rule.
      return this.closed && MeshBuilder.AbsoluteValue(PointMath.Distance(this.Points.GetFirst(), this.Points.GetLast()) - (PointMath.Distance(point, this.Points.GetFirst()) + PointMath.Distance(point, this.Points.GetLast())), 383, 357) < Shape2.DefaultMargin / 10.0;
    }

    /// <summary>
    /// handle is a position in Annotations, and its tag gives the point index.
    /// </summary>
    public override void SetPoint(int handle, Point3D offset)
    {
      base.SetPoint(handle, offset);
      int index = (int) this.Annotations[handle].GetTag();
      Point3D point = this.Points[index];
      // Only X and Y are offset; the point's Z is kept as it was.
      ElementGroup.SetPointX(ref point, CoordinateReader.GetX(ref point, 466, 437) + CoordinateReader.GetX(ref offset, 599, 560), 724, 749);
      point.Y = MainWindow.ReadPointY(ref point, 187, 149) + MainWindow.ReadPointY(ref offset, 708, 746);
      this.Points[index] = point;
      this.Annotations[handle].SetOrigin(point);
      this.RefreshIfNeeded();
    }

    /// <summary>
    /// Handles may be thinned, so the search for the matching tag can fail. In that case only the
    /// point changes.
    /// </summary>
    protected override void OnPointChanged(int pointIndex, Point3D point)
    {
      this.Points[pointIndex] = point;
      int index = 0;
      while (index < this.Annotations.Count && (int) this.Annotations[index].GetTag() != pointIndex)
        ++index;
      if (index < this.Annotations.Count)
        this.Annotations[index].SetOrigin(point);
      this.RefreshIfNeeded();
      base.OnPointChanged(pointIndex, point);
    }

    /// <summary>
    /// Calls OnChanged to create handles on demand. The result holds the origin of the handle at
    /// position handle (nothing if out of range), followed by the midpoints of open-chain edges
    /// longer than ten times DefaultDepth().
    /// </summary>
    public override List<Point3D> GetPoints(int handle)
    {
      if (this.Annotations.Count == 0)
        this.OnChanged();
      List<Point3D> point3DList = new List<Point3D>();
      int index = 0;
      foreach (ResizeAdorner adorner in this.Annotations)
      {
        if (index == handle)
          point3DList.Add(adorner.Origin());
        ++index;
      }
      for (index = 0; index < this.Points.Count - 1; ++index)
      {
        if (PointMath.Distance(this.Points[index], this.Points[index + 1]) > Shape2.DefaultDepth() * 10.0)
          point3DList.Add(PointMath.Midpoint(this.Points[index], this.Points[index + 1]));
      }
      return point3DList;
    }

    /// <summary>
    /// Reverses the point order into a newly created list and assigns it to Points. The old list
    /// object is not modified. Rendering and change notifications wrap the swap.
    /// </summary>
    public override void SwapNeighbours()
    {
      this.OnRendered();
      PointList oldPoints = this.Points;
      this.Points = new PointList();
      for (int index = oldPoints.Count - 1; index >= 0; --index)
        this.Points.Add(oldPoints[index]);
      this.RaiseChanged();
      base.SwapNeighbours();
    }

    /// <summary>
    /// Consumes child elements until the reader climbs above the starting depth. One element name
    /// sets closed, another holds the nested point list, and anything else, including a null name,
    /// goes to LoadIndex.
    /// </summary>
    protected override void OnBeforeLoad(IArchive reader)
    {
      int depth = reader.Depth();
      do
      {
        reader.Read();
        if (reader.NodeType() == ArchiveNodeType.Element)
        {
          string name = reader.Name();
          if (name == null)
            this.LoadIndex(reader);
          else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString3(1419167244), 7, 44))
            this.closed = reader.ReadBoolean();
          else if (MeshBuilder.StringEquals(name, StringDecoder.ResolveString2(2082974095), 380, 343))
          {
            int pointsDepth = reader.Depth();
            do
            {
              reader.Read();
              // The depth check skips the node that ends the point list, so only nested entries
              // become points. Points are appended to the existing list.
              if (reader.Depth() >= pointsDepth)
                this.Points.Add(reader.ReadPoint());
            }
            while (reader.Depth() >= pointsDepth);
          }
          else
            this.LoadIndex(reader);
        }
      }
      while (reader.Depth() >= depth);
    }

    /// <summary>
    /// Writes the closed value, then one element containing each point in list order.
    /// </summary>
    protected override void OnAfterLoad(IArchive writer)
    {
      writer.WriteValue(StringDecoder.Decode(1825513486), this.closed);
      writer.BeginElement(StringDecoder.DecryptString(65597298));
      using (List<Point3D>.Enumerator enumerator = this.Points.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          Point3D current = enumerator.Current;
          writer.WritePoint(current);
        }
      }
      writer.EndElement();
    }

    /// <summary>
    /// A null key is ignored. One key reads the closed flag, the key that OnSave writes before the
    /// point block reads the points, and other keys are ignored.
    /// </summary>
    protected override void ReadExtra(BinaryReader reader, string key, DrillDocument document)
    {
      if (key == null)
        return;
      if (MeshBuilder.StringEquals(key, StringDecoder.ResolveString(1296867151), 9, 34))
      {
        this.closed = PririTra.Script.Drill.ReadBoolean(reader, 653, 752);
      }
      else
      {
        if (!MeshBuilder.StringEquals(key, StringDecoder.DecodeString4(877434171), 557, 518))
          return;
        ClickBinder2.ReadPoints(this.Points, reader);
      }
    }

    /// <summary>
    /// The key string is written before the point block, and ReadExtra matches on that key.
    /// </summary>
    protected override void OnSave(BinaryWriter writer)
    {
      PointSerializer.WriteBoolean(writer, StringDecoder.DecryptString(65597209), this.closed);
      PageSettings2.WriteString(writer, StringDecoder.DecodeString4(877434171), 663, 731);
      ClickBinder2.WritePoints(this.Points, writer);
    }

    /// <summary>
    /// Builds on GetSegments, so a closed shape may include its closing edge. The endpoint and edge
    /// tests share one DefaultSpacing tolerance. With fewer than two points the result is false.
    /// </summary>
    public override bool Contains(Point3D point)
    {
      foreach (PointList segment in this.GetSegments())
      {
        for (int index = 0; index < segment.Count - 1; ++index)
        {
          if (PointMath.Distance(segment[index], point) < Shape2.DefaultSpacing || PointMath.Distance(segment[index + 1], point) < Shape2.DefaultSpacing)
            return true;
          if (MeshBuilder.AbsoluteValue(PointMath.Distance(segment[index], segment[index + 1]) - (PointMath.Distance(point, segment[index]) + PointMath.Distance(point, segment[index + 1])), 875, 881) < Shape2.DefaultSpacing)
            return true;
        }
      }
      return false;
    }

    public override List<Point3D> GetSnapPoints(Shape2 other)
    {
      List<Point3D> point3DList = new List<Point3D>();
      // Each line intersection is kept only when both shapes report containing it. This discards
      // crossings that fall outside either shape.
      if (other.Layout() == ShapeKind.Line)
      {
        Line2 otherLine = new Line2(other.Points2()[0], other.Points2()[1]);
        for (int index = 0; index < this.Points.Count - 1; ++index)
        {
          Line2 line = new Line2(this.Points[index], this.Points[index + 1]);
          Point3D intersection = otherLine.Intersect(line);
          if (this.Contains(intersection) && other.Contains(intersection))
            point3DList.Add(intersection);
        }
        // The closing edge is tested only when the shape is closed and its ends differ.
        if (this.closed && this.Points[0] != this.Points[this.Points.Count - 1])
        {
          Point3D intersection = otherLine.Intersect(new Line2(this.Points[this.Points.Count - 1], this.Points[0]));
          if (this.Contains(intersection) && other.Contains(intersection))
            point3DList.Add(intersection);
        }
      }
      else if (other.Layout() == ShapeKind.Circle || other.Layout() == ShapeKind.Arc)
      {
        Point3D center;
        double radius;
        if (other.Layout() == ShapeKind.Circle)
        {
          center = ((RoundHandle) other).Center;
          radius = ((RoundHandle) other).Radius;
        }
        else
        {
          center = ((ArcShape3) other).Pivot;
          radius = ((ArcShape3) other).Radius;
        }
        for (int index = 0; index < this.Points.Count - 1; ++index)
        {
          Line2 line = new Line2(this.Points[index], this.Points[index + 1]);
          foreach (Point3D intersection in line.IntersectCircle(center, radius))
          {
            if (this.Contains(intersection) && other.Contains(intersection))
              point3DList.Add(intersection);
          }
        }
      }
      else
      {
        foreach (PointList segment in other.GetSegments())
        {
          for (int segmentIndex = 0; segmentIndex < segment.Count - 1; ++segmentIndex)
          {
            // Two-corner rectangles give each edge's axis-aligned box. Pairs whose boxes neither
            // contain one another nor intersect are skipped before the line intersection.
            Rect otherBounds = new Rect(PointMath.ToPoint(segment[segmentIndex]), PointMath.ToPoint(segment[segmentIndex + 1]));
            Line2 otherLine = new Line2(segment[segmentIndex], segment[segmentIndex + 1]);
            for (int index = 0; index < this.Points.Count - 1; ++index)
            {
              Rect bounds = new Rect(PointMath.ToPoint(this.Points[index]), PointMath.ToPoint(this.Points[index + 1]));
              if (!GraphLayer.RectContains(ref otherBounds, bounds, 841, 884) && !GraphLayer.RectContains(ref bounds, otherBounds, 850, 879) && !ActionPanel.RectsIntersect(ref otherBounds, bounds, 838, 842))
                continue;
              Line2 line = new Line2(this.Points[index], this.Points[index + 1]);
              Point3D intersection = otherLine.Intersect(line);
              if (this.Contains(intersection) && other.Contains(intersection))
                point3DList.Add(intersection);
            }
          }
        }
      }
      return point3DList;
    }

    /// <summary>
    /// Returns candidates for extending one end. End 0 uses the first edge and any positive end
    /// uses the last edge. Unlike GetSnapPoints, results are not filtered through Contains.
    /// </summary>
    public override List<Point3D> GetSnapPointsFor(Shape2 other, int end)
    {
      if (other.Layout() == ShapeKind.Point || other.Layout() == ShapeKind.Text)
        return base.GetSnapPointsFor(other, end);
      List<Point3D> point3DList = new List<Point3D>();
      if (other.Layout() == ShapeKind.Line)
      {
        if (this.Points.Count > 1 && end == 0)
        {
          Line2 firstLine = new Line2(this.Points[0], this.Points[1]);
          Line2 otherLine = new Line2(other.Points2()[0], other.Points2()[1]);
          point3DList.Add(firstLine.Intersect(otherLine));
        }
        // The last-edge branch needs more than two points, so a two-point polyline yields
        // candidates only for end 0.
        if (this.Points.Count > 2 && end > 0)
        {
          Line2 lastLine = new Line2(this.Points[this.Points.Count - 2], this.Points[this.Points.Count - 1]);
          Line2 otherLine = new Line2(other.Points2()[0], other.Points2()[1]);
          point3DList.Add(lastLine.Intersect(otherLine));
        }
      }
      else if (other.Layout() == ShapeKind.Circle || other.Layout() == ShapeKind.Arc)
      {
        Point3D center;
        double radius;
        if (other.Layout() == ShapeKind.Circle)
        {
          center = ((RoundHandle) other).Center;
          radius = ((RoundHandle) other).Radius;
        }
        else
        {
          center = ((ArcShape3) other).Pivot;
          radius = ((ArcShape3) other).Radius;
        }
        if (this.Points.Count > 1 && end == 0)
        {
          Line2 firstLine = new Line2(this.Points[0], this.Points[1]);
          point3DList.AddRange(firstLine.IntersectCircle(center, radius));
        }
        if (this.Points.Count > 2 && end > 0)
        {
          Line2 lastLine = new Line2(this.Points[this.Points.Count - 2], this.Points[this.Points.Count - 1]);
          point3DList.AddRange(lastLine.IntersectCircle(center, radius));
        }
      }
      else
      {
        if (this.Points.Count > 1 && end == 0)
        {
          Line2 firstLine = new Line2(this.Points[0], this.Points[1]);
          foreach (PointList segment in other.GetSegments())
          {
            for (int index = 0; index < segment.Count - 1; ++index)
              point3DList.Add(firstLine.Intersect(new Line2(segment[index], segment[index + 1])));
          }
        }
        if (this.Points.Count > 2 && end > 0)
        {
          Line2 lastLine = new Line2(this.Points[this.Points.Count - 2], this.Points[this.Points.Count - 1]);
          foreach (PointList segment in other.GetSegments())
          {
            for (int index = 0; index < segment.Count - 1; ++index)
              point3DList.Add(lastLine.Intersect(new Line2(segment[index], segment[index + 1])));
          }
        }
      }
      return point3DList;
    }

    /// <summary>
    /// Splits the polyline at the clicked location into two committed shapes linked as siblings. A
    /// miss, or a click judged to be at an end, defers to the base. The method reads Points[1], so
    /// it needs at least two points.
    /// </summary>
    public override List<Shape2> FindShapesAt(Point3D point, bool useHandles = true)
    {
      if (!this.HitTest(point))
        return base.FindShapesAt(point, true);
      double bestDistance = double.MaxValue;
      Point3D splitPoint = this.Points.GetFirst();
      Point3D firstProjection = new Line2(this.Points[0], this.Points[1]).ProjectPoint(point);
      Point3D lastProjection = new Line2(this.Points[this.Points.Count - 2], this.Points[this.Points.Count - 1]).ProjectPoint(point);
      // Handles are rebuilt one per point so that handle tags equal point indices in the split
      // logic below.
      this.RebuildHandles();
      int handleIndex = this.FindNearestIndex(point);
      if ((handleIndex <= 0 || handleIndex >= this.Annotations.Count - 2) && (!(PointMath.Distance(firstProjection, this.Points.GetFirst()) > Shape2.DefaultSpacing) || !(PointMath.Distance(lastProjection, this.Points.GetLast()) > Shape2.DefaultSpacing)))
        return base.FindShapesAt(point, true);
      int splitIndex = 0;
      // A click on an inner handle splits at that vertex. For tag 2, splitIndex is 1, the first
      // part takes P0 and P1, and the second part starts at P2.
      if (useHandles && handleIndex > -1 && (int) this.Annotations[handleIndex].GetTag() > 0 && (int) this.Annotations[handleIndex].GetTag() < this.Points.Count - 1)
      {
        splitPoint = this.Annotations[handleIndex].Origin();
        splitIndex = (int) this.Annotations[handleIndex].GetTag() - 1;
      }
      else
      {
        // Otherwise every edge is scored from the projection distance (used only when the
        // projection falls between the edge's ends) and the distances to both ends. The lowest
        // score picks the edge and its projection as the split.
        for (int index = 0; index < this.Points.Count - 1; ++index)
        {
          Point3D projection = new Line2(this.Points[index], this.Points[index + 1]).ProjectPoint(point);
          double distance = PointMath.Distance(point, projection);
          double candidate = double.MaxValue;
          if (CurveMath.IsBetween(this.Points[index], this.Points[index + 1], projection))
            candidate = PanelExtensions.Atan2OrMin(candidate, distance, 483, 495);
          candidate = PanelExtensions.Atan2OrMin(PointMath.Distance(point, this.Points[index]), candidate, 932, 936);
          candidate = PanelExtensions.Atan2OrMin(PointMath.Distance(point, this.Points[index + 1]), candidate, 573, 561);
          if (candidate < bestDistance)
          {
            bestDistance = candidate;
            splitPoint = projection;
            splitIndex = index;
          }
        }
      }
      Shape2 firstPart = new PolylineShape(StringDecoder.DecodeString3(1419167300), this.Context, true);
      Shape2 secondPart = new PolylineShape(StringDecoder.Decode(1825513560), this.Context, true);
      for (int index = 0; index < splitIndex + 1; ++index)
        firstPart.AddPoint(this.Points[index]);
      if (ScriptEditorControl.ArePointsEqual(this.Points[splitIndex], splitPoint, 990, 947))
        firstPart.AddPoint(splitPoint);
      if (ScriptEditorControl.ArePointsEqual(this.Points[splitIndex + 1], splitPoint, 180, 217))
        secondPart.AddPoint(splitPoint);
      for (int index = splitIndex + 1; index < this.Points.Count; ++index)
        secondPart.AddPoint(this.Points[index]);
      // A part with exactly two points is replaced by an AngledLine with the same points.
      if (firstPart.Points2().Count == 2)
      {
        AngledLine firstLine = new AngledLine(StringDecoder.DecryptString(65597238), this.Context, true);
        firstLine.Points2().AddRange(firstPart.Points2());
        firstPart = firstLine;
      }
      if (secondPart.Points2().Count == 2)
      {
        AngledLine secondLine = new AngledLine(StringDecoder.DecodeString4(877434034), this.Context, true);
        secondLine.Points2().AddRange(secondPart.Points2());
        secondPart = secondLine;
      }
      firstPart.Commit();
      secondPart.Commit();
      firstPart.Sibling(secondPart);
      secondPart.Parent(firstPart);
      List<Shape2> shapes = new List<Shape2>();
      // Parts with fewer than two points are committed and linked but left out of the result.
      if (firstPart.Points2().Count > 1)
        shapes.Add(firstPart);
      if (secondPart.Points2().Count > 1)
        shapes.Add(secondPart);
      return shapes;
    }

    /// <summary>
    /// Replaces this shape with one AngledLine per edge of GetSegments. Each line joins this
    /// shape's group and is committed, and this shape leaves the group. If no edges exist, nothing
    /// is changed.
    /// </summary>
    public override List<Shape2> AsList()
    {
      List<Shape2> shapes = new List<Shape2>();
      foreach (PointList segment in this.GetSegments())
      {
        for (int index = 0; index < segment.Count - 1; ++index)
        {
          AngledLine line = new AngledLine(StringDecoder.DecodeString3(1419167300), this.Context, true);
          line.AddPoint(segment[index]);
          line.AddPoint(segment[index + 1]);
          shapes.Add(line);
        }
      }
      if (shapes.Count > 0)
      {
        ElementGroup group = this.Renderer();
        if (group != null)
          group.RemoveElement(this);
        foreach (Shape2 shape in shapes)
        {
          shape.Renderer(group);
          shape.Commit();
        }
      }
      return shapes;
    }

    protected override void DrawFallback(XGraphics graphics, double width, GraphicsUnit unit, double scale, Rect area)
    {
      // Drawing is skipped when the shape's bounds are neither inside nor overlapping the target
      // area.
      if (!GraphLayer.RectContains(ref area, this.Bounds, 345, 356) && !ActionPanel.RectsIntersect(ref area, this.Bounds, 373, 377))
        return;
      XPen xpen = new XPen(ColorFactory.FromArgb(EditorOptions.GetColorChannel(ref this.FillColor2, 313, 363), LogViewer.GetRedChannel(ref this.FillColor2, 701, 691), EditorOptions.GetColorChannel(ref this.FillColor2, 243, 160), RootFinder.GetBlue(ref this.FillColor2, 471, 446), 968, 911), width);
      List<PointList> segments = this.GetSegments();
      if (segments.Count <= 0)
        return;
      foreach (PointList segment in segments)
      {
        XPoint[] points = new XPoint[segment.Count];
        int index = 0;
        foreach (Point3D item in segment)
        {
          Point3D point = item;
          points[index++] = this.ToPagePoint(CoordinateReader.GetX(ref point, 263, 352), MainWindow.ReadPointY(ref point, 897, 943), unit, scale);
        }
        // A segment whose first and last page points match is drawn as a polygon, and any other as
        // an open line chain.
        if (points[0] == points[points.Length - 1])
          graphics.DrawPolygon(xpen, points);
        else
          graphics.DrawLines(xpen, points);
      }
    }

    /// <summary>
    /// C# runs this static constructor once, before the type is first used.
    /// </summary>
    [SecuritySafeCritical]
    static PolylineShape() => Bootstrap.Initialize();

    /// <summary>
    /// Ignores both arguments.
    /// </summary>
    internal static System.Drawing.Brush GetBrushFor(int a, int b)
    {
      return System.Drawing.SystemBrushes.Control;
    }

    /// <summary>
    /// Acts only on two values of c XOR b: 99 shows the control and 100 invalidates it. For
    /// example, b = 1 and c = 98 give 99.
    /// </summary>
    internal static void RefreshControl(System.Windows.Forms.Control a, int b, int c)
    {
      switch (c ^ b)
      {
        case 99:
          a.Show();
          return;
        case 100:
          a.Invalidate();
          return;
        default:
          return;
      }
    }

    /// <summary>
    /// Removes the item only when d XOR c equals 57. For example, c = 0 and d = 57 qualify.
    /// </summary>
    internal static void RemoveItem(ItemCollection a, object b, int c, int d)
    {
      switch (d ^ c)
      {
        case 57:
          a.Remove(b);
          break;
      }
    }

    /// <summary>
    /// Starts the element only when d XOR c equals 95.
    /// </summary>
    internal static void WriteElementStart(XmlWriter a, string b, int c, int d)
    {
      switch (d ^ c)
      {
        case 95:
          a.WriteStartElement(b);
          break;
      }
    }

    /// <summary>
    /// Assigns the brush only when d XOR c equals 37.
    /// </summary>
    internal static void SetBorderBrush(Border a, System.Windows.Media.Brush b, int c, int d)
    {
      switch (d ^ c)
      {
        case 37:
          a.BorderBrush = b;
          break;
      }
    }

    /// <summary>
    /// Ignores b and c.
    /// </summary>
    internal static IntPtr ToIntPtr(int a, int b, int c) => (IntPtr) a;

    /// <summary>
    /// Ignores c and d and compares the two points by value through Point.Equals.
    /// </summary>
    internal static bool PointEquals(ref Point a, Point b, int c, int d)
    {
      return a.Equals(b);
    }
  }
}
