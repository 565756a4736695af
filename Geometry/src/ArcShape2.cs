/*
 * Models an elliptical arc: it samples a rotated, possibly partial ellipse into a polyline,
 * uploads that polyline as a vertex segment, and reads and writes its settings through indexed
 * attributes and two serialized formats. The base list Points holds the center at Points[0], while
 * the private points list caches the sampled outline built by BuildPoints. Edits set
 * IsInitialized, which makes RefreshIfNeeded rebuild the geometry instead of only re-uploading
 * vertices, and BuildPoints clears the flag again. OnChanged creates drag handles whose tags
 * SetPoint turns back into rotation, size or a moved center. Hit testing, containment, bounds,
 * printing and conversion to lines all work from the sampled outline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;
namespace Geometry
{
 public class ArcShape2 : Shape2
 {
  /// <summary>
  /// Built on the first ReadExtra call and shared by all instances; it maps each serialized key to
  /// the case number that ReadExtra switches on.
  /// </summary>
  private static Dictionary<string, int> readKeys;
  /// <summary>
  /// Full extents, not radii: BuildPoints uses half of sizeY as the radius along X and half of
  /// sizeX as the radius along Y.
  /// </summary>
  private double sizeX;
  private double sizeY;
  /// <summary>
  /// Sampled outline cache; it is cleared and refilled by BuildPoints and is distinct from the base
  /// Points list, whose first entry is the center.
  /// </summary>
  private PointList points;
  /// <summary>
  /// Both angles are stored in radians; sweepAngle is used as the end angle of the arc, not as a
  /// length added to startAngle.
  /// </summary>
  private double startAngle;
  private double sweepAngle;
  // Properties
  [SpecialName]
  public double GetSizeX() {return sizeX;}
  [SpecialName]
  public void SetSizeX(double value)
  {
    if (sizeX != value)
    {
     sizeX = value;
     IsInitialized = true;
    }
  }
  [SpecialName]
  public double GetSizeY() {return this.sizeY;}
  [SpecialName]
  public void SetSizeY(double value)
  {
    if (sizeY != value)
    {
     this.sizeY = value;
     IsInitialized = true;
    }
  }
  [SpecialName]
  public void SetStartAngle(double value)
  {
    if (startAngle != value)
    {
     startAngle = value;
     IsInitialized = true;
    }
  }
  [SpecialName]
  public void SetSweepAngle(double value)
  {
    if (this.sweepAngle != value)
    {
     this.sweepAngle = value;
     IsInitialized = true;
    }
  }
  [SpecialName]
  public bool AnglesEqual()
  {
    double startDegrees;
    double endDegrees;
    startDegrees = CurveMath.ToDegrees(startAngle);
    endDegrees = CurveMath.ToDegrees(this.sweepAngle);
    while (startDegrees >= 360d)
    {
     startDegrees -= 360d;
    }
    while (endDegrees >= 360d)
    {
     endDegrees -= 360d;
    }
    return startDegrees == endDegrees;
  }
  // Methods
  [SpecialName]
  public override Rect ComputeBounds2()
  {
    Point3D current;
    // With no sampled points there is nothing to measure, so the empty rectangle is returned
    // instead of one built from the extreme start values.
    if (points.Count == 0)
    {
     return Rect.Empty;
    }
    // Starting from the opposite extremes lets the first point set every bound.
    double minX = double.MaxValue;
    double minY = double.MaxValue;
    double maxX = double.MinValue;
    double maxY = double.MinValue;
    foreach (Point3D point in points)
    {
     current = point;
     if (CoordinateReader.GetX(ref current, 296, 335) < minX)
     {
      minX = CoordinateReader.GetX(ref current, 578, 549);
     }
     if (CoordinateReader.GetX(ref current, 990, 953) > maxX)
     {
      maxX = CoordinateReader.GetX(ref current, 1010, 917);
     }
     if (MainWindow.ReadPointY(ref current, 275, 317) < minY)
     {
      minY = MainWindow.ReadPointY(ref current, 876, 834);
     }
     if (MainWindow.ReadPointY(ref current, 66, 108) > maxY)
     {
      maxY = current.Y;
     }
    }
    // For sampled points (1,2) and (4,7) this gives a rectangle at (1,2) that is 3 wide and 5
    // high.
    return new Rect(minX, minY, maxX - minX, maxY - minY);
  }
  // Constructors
  [SecuritySafeCritical]
  static ArcShape2()
  {
    // Runs once, before the first instance is created or any static member is used.
    Bootstrap.Initialize();
  }
  /// <summary>
  /// Defaults give a full ellipse: start 0, end 2π, sizeX 10 and sizeY 20; the index comes from the
  /// device so each new arc gets its own.
  /// </summary>
  public ArcShape2(string name, GeometryManager manager, bool attach = true)
    : base(name, manager, attach)
  {
    Index = manager.Device().NextIndex();
    LayoutState = ShapeKind.Ellipse;
    points = new PointList();
    sizeX = 10d;
    sizeY = 20d;
    startAngle = 0d;
    sweepAngle = 2 * Math.PI;
    // A label equal to the fixed default is replaced with a localized one that has a running
    // number appended.
    if (MeshBuilder.StringEquals(Label, StringDecoder.DecodeString3(1419167300), 907, 928))
    {
     Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString4(877434318)), StringDecoder.DecodeString4(877433984), LayoutBase.NextNumber().ToString(), 829, 801);
    }
    HoveredFlag = false;
  }
  /// <summary>
  /// The copy gets its size, rotation and both angles, but not the center or the sampled outline.
  /// </summary>
  protected override object CreateInstance(bool attach = true)
  {
    ArcShape2 copy;
    copy = new ArcShape2(StringDecoder.DecryptString(65597238), Context, attach);
    copy.sizeX = sizeX;
    copy.sizeY = sizeY;
    copy.OpacityValue = OpacityValue;
    copy.startAngle = startAngle;
    copy.sweepAngle = this.sweepAngle;
    return copy;
  }
  protected override void OnCopied(Shape2 source)
  {
    ArcShape2 arc;
    // Any other shape type leaves this arc unchanged.
    if (source is ArcShape2)
    {
     arc = (ArcShape2)source;
     sizeX = arc.sizeX;
     sizeY = arc.sizeY;
     OpacityValue = arc.OpacityValue;
     startAngle = arc.startAngle;
     this.sweepAngle = arc.sweepAngle;
    }
  }
  protected override Shape2 CreateSnapshot()
  {
   // Returns a fresh arc with default settings; nothing is copied from this one.
   return new ArcShape2(StringDecoder.ResolveString2(2082973737), Context, true);
  }
  /// <summary>
  /// Indices: 0 center, 1 sizeX, 2 sizeY, 3 rotation in degrees (held in OpacityValue), 4 start
  /// angle in degrees, 5 end angle in degrees, 6 IsSelected, 7 FillColor2. Every index except 6
  /// ends by marking the geometry for rebuild and passing the value on to the base class, then
  /// returns true.
  /// </summary>
  public override bool TryUpdate(int index, object value)
  {
    double oldSize;
    double angle;
    switch (index)
    {
    case 0:
     Points[0] = ValueConverter2.ToPoint3D(value, Points[0]);
     break;
    case 1:
     oldSize = sizeX;
     // Negative input is made positive, so -4 becomes 4; a result of zero is rejected and the
     // previous size is restored.
     sizeX = MeshBuilder.AbsoluteValue(LayoutBase.ToDouble(value, sizeX), 870, 892);
     if (sizeX == 0d)
     {
      sizeX = oldSize;
     }
     break;
    case 2:
     oldSize = sizeY;
     sizeY = MeshBuilder.AbsoluteValue(LayoutBase.ToDouble(value, sizeY), 538, 512);
     if (sizeY == 0d)
     {
      sizeY = oldSize;
     }
     break;
    case 3:
     // The rotation is wrapped into range: 725 becomes 5 after two subtractions, exactly 360
     // becomes 0, and negative values pass through unchanged.
     angle = LayoutBase.ToDouble(value, OpacityValue);
     while (angle > 360d)
     {
      angle -= 360d;
     }
     if (angle == 360d)
     {
      angle = 0d;
     }
     if (OpacityValue != angle)
     {
      // OnRendered runs before the value changes and RaiseChanged after it; the geometry is then
      // rebuilt immediately.
      OnRendered();
      OpacityValue = angle;
      RaiseChanged();
      IsInitialized = true;
      RefreshIfNeeded();
     }
     break;
    case 4:
     // Input and fallback are in degrees, but the stored value is radians, matching what
     // BuildPoints expects.
     angle = LayoutBase.ToDouble(value, CurveMath.ToDegrees(startAngle));
     angle = CurveMath.ToRadians(angle);
     if (angle != startAngle)
     {
      OnRendered();
      startAngle = angle;
      RaiseChanged();
     }
     break;
    case 5:
     angle = LayoutBase.ToDouble(value, CurveMath.ToDegrees(this.sweepAngle));
     angle = CurveMath.ToRadians(angle);
     if (angle != this.sweepAngle)
     {
      OnRendered();
      this.sweepAngle = angle;
      RaiseChanged();
     }
     break;
    case 6:
     // The value must be a boxed bool, since the unboxing cast throws for any other type.
     if (IsSelected != (bool)value)
     {
      if (Enabled)
      {
       OnRendered();
      }
      IsSelected = (bool)value;
      if (Renderer() != null)
      {
       // After the selection changes, the fill color is taken from the owning group's renderer
       // when there is one.
       FillColor2 = Renderer().GetColor();
      }
      if (Enabled)
      {
       OnChanged(EventArgs.Empty);
      }
     }
     // Returning here skips setting IsInitialized and the base update, so a selection change alone
     // does not rebuild the outline.
     return false;
    case 7:
     if (Validator.NotEqual(DelegateRemover.ToColor(value), FillColor2, 813, 818))
     {
      if (Enabled)
      {
       OnRendered();
      }
      FillColor2 = DelegateRemover.ToColor(value);
      if (Enabled)
      {
       OnChanged(EventArgs.Empty);
       RefreshIfNeeded();
      }
     }
     break;
    }
    IsInitialized = true;
    base.TryUpdate(index, value);
    return true;
  }
  /// <summary>
  /// Mirrors the indices of TryUpdate; the angles are stored in radians but reported in degrees,
  /// and any unknown index gives null.
  /// </summary>
  public override object GetAttribute(int index)
  {
    switch (index)
    {
    case 0:
     return Points.First();
    case 1:
     return sizeX;
    case 2:
     return sizeY;
    case 3:
     return OpacityValue;
    case 4:
     return CurveMath.ToDegrees(startAngle);
    case 5:
     return CurveMath.ToDegrees(this.sweepAngle);
    case 6:
     return IsSelected;
    case 7:
     return FillColor2;
    default:
     return null;
    }
  }
  public override string GetLabel(int index)
  {
    switch (index)
    {
    case 0:
     return StringDecoder.DecodeString4(877434317);
    case 1:
     return StringDecoder.DecodeString5(1122166486);
    case 2:
     return StringDecoder.DecodeString3(1419167700);
    case 3:
     return StringDecoder.ResolveString3(1195820030);
    case 4:
     return StringDecoder.DecodeString2(673209625);
    case 5:
     return StringDecoder.DecodeString4(877434316);
    case 6:
     return StringDecoder.DecodeString5(1122166578);
    case 7:
     return StringDecoder.DecodeString3(1419167330);
    default:
     return StringDecoder.ResolveString3(1195819591);
    }
  }
  /// <summary>
  /// Matches the eight indices handled by TryUpdate, GetAttribute and GetLabel.
  /// </summary>
  public override int GetCount()
  {
    return 8;
  }
  public override int[] GetOutlineIndices()
  {
   // Attribute 7 is listed as the outline index only while the arc is selected, and as the face
   // index in GetFaceIndices only while it is not.
   return (IsSelected == true) ? new int[1] {7} : base.GetOutlineIndices();
  }
  public override int[] GetFaceIndices()
  {
   return (IsSelected == false) ? new int[1] {7} : base.GetFaceIndices();
  }
  public override List<PointList> GetSegments()
  {
    List<PointList> segments;
    segments = new List<PointList>();
    if (points.Count == 0)
    {
     // The outline is built on demand, so callers get sampled points even before the first
     // refresh.
     BuildPoints();
    }
    // A clone is returned so callers cannot change the cached outline.
    segments.Add(points.Clone());
    return segments;
  }
  /// <summary>
  /// Pairs each sampled point with the next, so n points give n-1 segments; unlike GetSegments it
  /// does not build the points first, and an empty cache yields one empty polyline.
  /// </summary>
  public override List<List<PathSegment>> GetPolylines()
  {
    List<List<PathSegment>> polylines;
    List<PathSegment> polyline;
    int index;
    polylines = new List<List<PathSegment>>();
    polyline = new List<PathSegment>();
    polylines.Add(polyline);
    index = 0;
    while (index < points.Count - 1)
    {
     polyline.Add(new PathSegment(PointMath.ToPoint(points[index]), PointMath.ToPoint(points[index + 1])));
     index++;
    }
    return polylines;
  }
  protected override void RefreshGeometry()
  {
    ColoredVertex[] vertices;
    int index;
    // Set first so that CreateVertices measures the rebuilt points.
    RedrawPending = true;
    BuildPoints();
    // The old vertex segment is released before a new one is created; when fewer than two vertices
    // exist none is created.
    Context.ReleaseSegment(Brush);
    vertices = CreateVertices();
    if (vertices.Length > 1)
    {
     Brush = Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), true);
     Context.UploadData<ColoredVertex>(Brush, vertices);
     RotationAngle = 0d;
     index = 0;
     while (index < points.Count - 1)
     {
      // RotationAngle accumulates the polyline length: points (0,0), (3,4) and (3,10) give 5 + 6 =
      // 11.
      RotationAngle += PointMath.Distance(points[index], points[index + 1]);
      index++;
     }
    }
    // HoveredFlag ends up false for a full ellipse and true for a partial arc.
    HoveredFlag = !AnglesEqual();
    base.RefreshGeometry();
  }
  protected override void RefreshIfNeeded()
  {
    if (Enabled)
    {
     // A pending edit or an invalid buffer needs a full rebuild; otherwise only the vertices are
     // re-uploaded into the existing segment.
     if (IsInitialized || Brush.IsInvalid())
     {
      RefreshGeometry();
     }
     else
     {
      try
      {
       Context.UploadNonEmpty<ColoredVertex>(Brush, CreateVertices());
      }
      catch
      {
       // Any failure during the cheaper upload falls back to rebuilding the whole segment.
       RefreshGeometry();
      }
     }
    }
    base.RefreshIfNeeded();
  }
  // Methods
  private void BuildPoints()
  {
    Point3D center;
    double radiusX;
    double radiusY;
    double step;
    double fineStep;
    double coarseStep;
    double angle;
    double endAngle;
    Point3D point;
    points.Clear();
    center = Points[0];
    // A zero or negative size leaves the outline empty and returns before OnChanged runs and
    // before IsInitialized is cleared.
    if (sizeX <= 0d || sizeY <= 0d)
    {
     return;
    }
    radiusX = sizeY / 2d;
    radiusY = sizeX / 2d;
    fineStep = Shape2.DefaultDepth() / 3d;
    coarseStep = Shape2.DefaultDepth();
    endAngle = this.sweepAngle;
    // The end is raised by full turns until it is at least the start, so start 3π/2 and end π/2
    // sample from 3π/2 up to 5π/2.
    while (startAngle > endAngle)
    {
     endAngle += 2 * Math.PI;
    }
    angle = startAngle;
    while (angle <= endAngle)
    {
     point = new Point3D(CoordinateReader.GetX(ref center, 476, 443) + radiusX * ScriptPlotter.CosOrSqrt(angle, 23, 123), MainWindow.ReadPointY(ref center, 508, 466) + radiusY * PririTra.Script.Layer.SineOf(angle, 596, 599), 0d);
     if (OpacityValue != 0d)
     {
      // Sampled points are rotated about the center by the rotation angle only when it is nonzero.
      points.Add(PointMath.Rotate(center, OpacityValue, point));
     }
     else
     {
      points.Add(point);
     }
     if ((angle > 0d && angle < 30d) || angle > 330d || (angle > 150d && angle < 210d))
     {
      step = fineStep;
     }
     else
     {
      step = coarseStep;
     }
     angle += step;
    }
    // The exact end point is always appended because the stepped loop can stop short of it.
    point = new Point3D(CoordinateReader.GetX(ref center, 814, 841) + radiusX * ScriptPlotter.CosOrSqrt(this.sweepAngle, 295, 331), MainWindow.ReadPointY(ref center, 329, 359) + radiusY * PririTra.Script.Layer.SineOf(this.sweepAngle, 239, 236), 0d);
    points.Add(PointMath.Rotate(center, OpacityValue, point));
    // For the default full ellipse the first point is added again so the outline closes.
    if (startAngle == 0d && this.sweepAngle == 2 * (float)Math.PI)
    {
     points.Add(points.First());
    }
    OnChanged();
    // Clearing the flag marks the outline as current, so later RefreshIfNeeded calls can re-upload
    // instead of rebuild.
    IsInitialized = false;
  }
  private ColoredVertex[] CreateVertices()
  {
    ColoredVertex[] vertices;
    int index;
    if (RedrawPending)
    {
     // The points are measured only when RefreshGeometry has flagged a redraw.
     MeasurePoints(points);
    }
    vertices = new ColoredVertex[points.Count];
    index = 0;
    while (index < points.Count)
    {
     // One vertex per sampled point, all in FillColor.
     vertices[index] = new ColoredVertex(points[index], FillColor);
     index++;
    }
    return vertices;
  }
  /// <summary>
  /// When handles already exist they are only refreshed, and only if the zoom changed or an edit is
  /// pending. Otherwise handles are created in a fixed order, and that order is the index used by
  /// GetPoints and SetPoint. For start 0° and end 180°, tags 2 and 3 are added, tags 0 and 1 are
  /// not, then tag 4 at the center and tag 6 at the arc's end.
  /// </summary>
  protected override void OnChanged()
  {
    bool fullEllipse;
    Point3D handle;
    double startDegrees;
    double endDegrees;
    if (Annotations.Count != 0)
    {
     if (ScaleFactor != Context.Device().GetView().GetZoom() || IsInitialized)
     {
      ScaleFactor = Context.Device().GetView().GetZoom();
      foreach (ResizeAdorner adorner in Annotations)
      {
       adorner.Refresh();
      }
     }
     return;
    }
    fullEllipse = startAngle == 0d && this.sweepAngle == 2 * Math.PI;
    startDegrees = CurveMath.ToDegrees(startAngle);
    endDegrees = CurveMath.ToDegrees(this.sweepAngle);
    // Tags 0 and 2 sit half of sizeY from the center and tags 1 and 3 half of sizeX, each offset
    // by the negated rotation plus 0, 90, 180 or 270 degrees.
    handle = PointMath.PolarPoint(Points.First(), -OpacityValue + 0d, sizeY / 2d);
    if (fullEllipse || (startDegrees <= 360d && endDegrees >= 360d))
    {
     Annotations.Add(new ResizeAdorner(handle, Context, 0));
    }
    handle = PointMath.PolarPoint(Points.First(), -OpacityValue + 90d, sizeX / 2d);
    if (fullEllipse || (startDegrees <= 270d && endDegrees >= 270d))
    {
     Annotations.Add(new ResizeAdorner(handle, Context, 1));
    }
    handle = PointMath.PolarPoint(Points.First(), -OpacityValue + 180d, sizeY / 2d);
    if (fullEllipse || (startDegrees <= 180d && endDegrees >= 180d))
    {
     Annotations.Add(new ResizeAdorner(handle, Context, 2));
    }
    handle = PointMath.PolarPoint(Points.First(), -OpacityValue + 270d, sizeX / 2d);
    if (fullEllipse || (startDegrees <= 90d && endDegrees >= 90d))
    {
     Annotations.Add(new ResizeAdorner(handle, Context, 3));
    }
    Annotations.Add(new ResizeAdorner(Points.First(), Context, 4));
    // A start handle is added only when the arc does not begin at zero, and an end handle only
    // when the end is not a full turn.
    if (startAngle != 0d)
    {
     Annotations.Add(new ResizeAdorner(points.First(), Context, 5));
    }
    if (this.sweepAngle == 2 * Math.PI)
    {
     return;
    }
    Annotations.Add(new ResizeAdorner(points.Last(), Context, 6));
  }
  protected override void ComputeBounds()
  {
    MeasurePoints(points);
    ClipRect = PointCloudReader.CreateEmptyRect(942, 1011);
    UpdateBounds();
  }
  // Methods
  public override bool HitTest(Point3D point)
  {
    Point3D previous;
    int index;
    Point3D current;
    if (points.Count <= 0)
    {
     return false;
    }
    previous = points.First();
    index = 1;
    while (index < points.Count)
    {
     current = points[index];
     if (MeshBuilder.AbsoluteValue(PointMath.Distance(previous, current) - (PointMath.Distance(point, previous) + PointMath.Distance(point, current)), 596, 590) < Shape2.DefaultMargin)
     {
      return true;
     }
     previous = current;
     index++;
    }
    return false;
  }
  /// <summary>
  /// Returns the origins of all handles except the one at the given index, in handle order.
  /// </summary>
  public override List<Point3D> GetPoints(int index)
  {
    List<Point3D> result;
    int position;
    result = new List<Point3D>();
    position = 0;
    foreach (ResizeAdorner adorner in Annotations)
    {
     if (position != index)
     {
      result.Add(adorner.Origin());
     }
     position++;
    }
    return result;
  }
  public override void SetPoint(int index, Point3D point)
  {
    ResizeAdorner adorner;
    int tag;
    double distance;
    double angle;
    Point3D target;
    base.SetPoint(index, point);
    // The index refers to the handle list built by OnChanged, and the handle's tag decides what
    // the drag changes.
    adorner = Annotations[index];
    tag = (int)adorner.GetTag();
    if (tag == 4)
    {
     // Tag 4 is the center handle, so the whole shape is moved to the new point.
     this.Reset(point, true);
     return;
    }
    if (tag < 4)
    {
     // For tags 0 to 3, the constrained point sets the size to twice its distance from the center.
     // The rotation becomes the negated angle plus that handle's offset, so a tag 1 handle dragged
     // to angle 30 gives rotation 60. Tags 5 and 6 only trigger the rebuild below.
     target = PointMath.Constrain(Annotations[index].Origin(), point);
     angle = PointMath.Angle(Points.First(), target);
     distance = PointMath.Distance(Points.First(), target);
     switch (tag)
     {
     case 0:
      OpacityValue = -angle;
      sizeY = 2d * distance;
      break;
     case 1:
      OpacityValue = -angle + 90d;
      sizeX = 2d * distance;
      break;
     case 2:
      OpacityValue = -angle + 180d;
      sizeY = 2d * distance;
      break;
     case 3:
      OpacityValue = -angle + 270d;
      sizeX = 2d * distance;
      break;
     }
    }
    // The handles are cleared first because OnChanged only creates new handles when the list is
    // empty.
    Annotations.Clear();
    OnChanged();
    IsInitialized = true;
    RefreshIfNeeded();
  }
  /// <summary>
  /// Reads nodes until the reader returns above the starting depth, taking only nodes of type 0.
  /// Recognized names set the center, the sizes or the rotation; any other name, or none, is passed
  /// to LoadIndex. The arc angles are not read in this format.
  /// </summary>
  protected override void OnBeforeLoad(Archive archive)
  {
    int depth;
    string name;
    depth = archive.Depth();
    do
    {
     archive.Read();
     if (archive.NodeType() == 0)
     {
      name = archive.Name();
      if (name == null)
      {
       this.LoadIndex(archive);
      }
      else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString(1266591366), 467, 504))
      {
       Points.Add(archive.ReadPoint());
      }
      else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString3(1419167703), 340, 383))
      {
       sizeX = archive.ReadDouble();
      }
      else if (MeshBuilder.StringEquals(name, StringDecoder.ResolveString2(2082974101), 542, 565))
      {
       sizeY = archive.ReadDouble();
      }
      else if (MeshBuilder.StringEquals(name, StringDecoder.ResolveString3(1195819536), 138, 161))
      {
       OpacityValue = archive.ReadDouble();
      }
      else
      {
       this.LoadIndex(archive);
      }
     }
    }
    while (archive.Depth() >= depth);
  }
  /// <summary>
  /// Writes the center, both sizes and the rotation.
  /// </summary>
  protected override void OnAfterLoad(Archive archive)
  {
    archive.Write(StringDecoder.ResolveString2(2082974103), Points.First());
    archive.Write(StringDecoder.DecodeString3(1419167703), sizeX);
    archive.Write(StringDecoder.DecodeString2(673209624), sizeY);
    archive.Write(StringDecoder.DecodeString5(1122166693), OpacityValue);
  }
  /// <summary>
  /// A null key or one not in the table is ignored. Each known key reads one value from the reader
  /// into its field.
  /// </summary>
  protected override void ReadExtra(BinaryReader reader, string key, DrillDocument document)
  {
    int index;
    if (key == null)
    {
     return;
    }
    if (readKeys == null)
    {
     Dictionary<string, int> keys;
     keys = new Dictionary<string, int>(7);
     keys.Add(StringDecoder.DecodeString(1266591366), 0);
     keys.Add(StringDecoder.Decode(1825513975), 1);
     keys.Add(StringDecoder.DecryptString(65597069), 2);
     keys.Add(StringDecoder.ResolveString2(2082973716), 3);
     keys.Add(StringDecoder.ResolveString(1296867026), 4);
     keys.Add(StringDecoder.DecodeString(1266591589), 5);
     keys.Add(StringDecoder.Decode(1825513489), 6);
     readKeys = keys;
    }
    if (!readKeys.TryGetValue(key, out index))
    {
     return;
    }
    switch (index)
    {
    case 0:
     Points.Add(PointSerializer.ReadPoint(reader));
     break;
    case 1:
     sizeX = PageSettings2.ReadDoubleValue(reader, 806, 817);
     break;
    case 2:
     sizeY = PageSettings2.ReadDoubleValue(reader, 922, 909);
     break;
    case 3:
     OpacityValue = PageSettings2.ReadDoubleValue(reader, 899, 916);
     break;
    case 4:
     startAngle = PageSettings2.ReadDoubleValue(reader, 552, 575);
     break;
    case 5:
     this.sweepAngle = reader.ReadDouble();
     break;
    case 6:
     // The boolean is read and discarded, which still advances the reader past its bytes.
     reader.ReadBoolean();
     break;
    }
  }
  /// <summary>
  /// Writes the center, both sizes, the rotation and both angles in radians.
  /// </summary>
  protected override void OnSave(BinaryWriter writer)
  {
    PointSerializer.WritePoint(writer, StringDecoder.ResolveString(1296867151), Points[0]);
    PointSerializer.WriteDouble(writer, StringDecoder.DecodeString4(877434307), sizeX);
    PointSerializer.WriteDouble(writer, StringDecoder.ResolveString(1296867150), sizeY);
    PointSerializer.WriteDouble(writer, StringDecoder.DecodeString2(673209627), OpacityValue);
    PointSerializer.WriteDouble(writer, StringDecoder.Decode(1825513493), startAngle);
    PointSerializer.WriteDouble(writer, StringDecoder.ResolveString3(1195819905), this.sweepAngle);
  }
  /// <summary>
  /// Shifts every sampled point by the offset in X, Y and Z, then clears the clip rectangle and
  /// remeasures; the method always returns true.
  /// </summary>
  protected override bool CanAddPoint(Point3D offset)
  {
    int index;
    Point3D current;
    index = 0;
    while (index < points.Count)
    {
     current = points[index];
     points[index] = new Point3D(CoordinateReader.GetX(ref current, 763, 668) + CoordinateReader.GetX(ref offset, 279, 368), MainWindow.ReadPointY(ref current, 588, 610) + MainWindow.ReadPointY(ref offset, 792, 822), ArcShape3.ExtractZ(ref current, 784, 881) + ArcShape3.ExtractZ(ref offset, 716, 685));
     index++;
    }
    ClipRect = Rect.Empty;
    MeasurePoints(points);
    return true;
  }
  protected override bool CanTransform(Matrix3D matrix)
  {
    int index;
    Point3D start;
    Point3D end;
    index = 0;
    while (index < points.Count)
    {
     // Every sampled point is transformed by the matrix.
     points[index] = StringExtensions.TransformPoint(points[index], matrix, 740, 729);
     index++;
    }
    start = Points.First();
    // The new rotation comes from transforming the center and a point half of sizeY out along the
    // current rotation, then measuring the angle between the two results.
    end = PointMath.PolarPoint(Points.First(), OpacityValue, sizeY / 2d);
    start = StringExtensions.TransformPoint(start, matrix, 966, 1019);
    end = StringExtensions.TransformPoint(end, matrix, 164, 153);
    OpacityValue = PointMath.Angle(start, end);
    ClipRect = Rect.Empty;
    MeasurePoints(points);
    return true;
  }
  /// <summary>
  /// Mirroring reflects the rotation about the axis angle and the arc angles, swapping start and end.
  /// </summary>
  public override Shape2 Duplicate(Line2 axis, bool keep)
  {
    ArcShape2 copy;
    double start = startAngle;
    copy = (ArcShape2)base.Duplicate(axis, keep);
    // The rotation is reflected about the axis angle: a slope of 1 gives 45°, so a rotation of 30
    // becomes 90 - 30 = 60; a vertical axis uses 90°.
    copy.OpacityValue = 2d * (axis.IsVertical ? 90d : CurveMath.ToDegrees(Math.Atan(axis.Slope))) - copy.OpacityValue;
    // With start π/2 and end π, the copy runs from 2π - π = π to 2π - π/2 = 3π/2.
    copy.startAngle = 2 * Math.PI - this.sweepAngle;
    copy.sweepAngle = 2 * Math.PI - start;
    // Invalidate is called only after the copy's rotation and angles have been set.
    copy.Invalidate();
    return copy;
  }
  /// <summary>
  /// Accepts points near either end of a segment, on a segment by the detour test, or near their
  /// projection onto the segment's line inside the segment's box.
  /// </summary>
  public override bool Contains(Point3D point)
  {
    int index;
    foreach (PointList segment in GetSegments())
    {
     index = 0;
     while (index < segment.Count - 1)
     {
      if (PointMath.Distance(segment[index], point) < Shape2.DefaultSpacing)
      {
       return true;
      }
      if (PointMath.Distance(segment[index + 1], point) < Shape2.DefaultSpacing)
      {
       return true;
      }
      if (MeshBuilder.AbsoluteValue(PointMath.Distance(segment[index], segment[index + 1]) - (PointMath.Distance(point, segment[index]) + PointMath.Distance(point, segment[index + 1])), 585, 595) < Shape2.DefaultSpacing)
      {
       return true;
      }
      // The projection test is checked together with the box test, so a point near the infinite
      // line but beyond the segment's ends is not accepted.
      if (PointMath.Distance(new Line2(segment[index], segment[index + 1]).ProjectPoint(point), point) < Shape2.DefaultSpacing && CurveGeometry.IsWithinBoundingBox(segment[index], segment[index + 1], point, Shape2.DefaultSpacing))
      {
       return true;
      }
      index++;
     }
    }
    return false;
  }
  /// <summary>
  /// Takes the snap points offered by each chain element and keeps those that lie on both this arc
  /// and the other shape.
  /// </summary>
  public override List<Point3D> GetSnapPoints(Shape2 other)
  {
    List<Shape2> elements;
    List<Point3D> snapPoints;
    elements = ChainElements();
    snapPoints = new List<Point3D>();
    foreach (Shape2 element in elements)
    {
     foreach (Point3D point in element.GetSnapPoints(other))
     {
      if (!Contains(point))
      {
       continue;
      }
      if (!other.Contains(point))
      {
       continue;
      }
      snapPoints.Add(point);
     }
    }
    return snapPoints;
  }
  public override List<Shape2> FindShapesAt(Point3D point, bool deep = true)
  {
    List<Shape2> elements;
    List<Shape2> found;
    // A miss is handed to the base search; a hit asks each chain element, without going deeper.
    if (!HitTest(point))
    {
     return base.FindShapesAt(point, true);
    }
    elements = ChainElements();
    found = new List<Shape2>();
    foreach (Shape2 element in elements)
    {
     found.AddRange(element.FindShapesAt(point, false));
    }
    return found;
  }
  /// <summary>
  /// Replaces the arc with one line shape per sampled segment. When any lines are made, the arc is
  /// removed from its group and each line is attached to that group and committed. With no lines
  /// the arc stays in place and an empty list is returned.
  /// </summary>
  public override List<Shape2> AsList()
  {
    ElementGroup group;
    List<PointList> segments;
    int index;
    AngledLine line;
    List<Shape2> lines;
    lines = new List<Shape2>();
    segments = GetSegments();
    foreach (PointList segment in segments)
    {
     index = 0;
     while (index < segment.Count - 1)
     {
      line = new AngledLine(StringDecoder.ResolveString3(1195819591), Context, true);
      line.AddPoint(segment[index]);
      line.AddPoint(segment[index + 1]);
      lines.Add(line);
      index++;
     }
    }
    if (lines.Count > 0)
    {
     group = Renderer();
     group.RemoveElement(this);
     foreach (Shape2 element in lines)
     {
      element.Renderer(group);
      element.Commit();
     }
    }
    return lines;
  }
  protected override void DrawFallback(XGraphics graphics, double penWidth, TORVITRO.GraphicsUnit unit, double scale, Rect area)
  {
    XPen pen;
    List<PointList> segments;
    Point3D origin;
    Point3D center;
    XSize pageSize;
    XPoint[] pagePoints;
    int count;
    // Nothing is drawn when the area neither contains nor intersects the shape's bounds.
    if (!GraphLayer.RectContains(ref area, Bounds, 184, 133) && !ActionPanel.RectsIntersect(ref area, Bounds, 911, 899))
    {
     return;
    }
    pen = new XPen(ColorFactory.FromArgb(EditorOptions.GetColorChannel(ref FillColor2, 688, 738), LogViewer.GetRedChannel(ref FillColor2, 594, 604), EditorOptions.GetColorChannel(ref FillColor2, 451, 400), RootFinder.GetBlue(ref FillColor2, 918, 1023), 620, 555), penWidth);
    // A full ellipse is drawn as a true ellipse. The Y coordinate is flipped against the page
    // height, and the drawing is rotated by the negated rotation about the center. The ellipse is
    // sizeY wide and sizeX high, and the graphics state is saved before and restored after.
    if (startAngle == 0d && sweepAngle == 2 * Math.PI)
    {
     origin = Points[0];
     pageSize = PrinterPropertyAdapter.ComputePageSize(graphics, 80, 14);
     center = new Point3D(CoordinateReader.GetX(ref origin, 49, 86), FromPoints(PririTra.Script.GGScriptInterface.HeightOf(ref pageSize, 379, 296) / scale, unit) - MainWindow.ReadPointY(ref origin, 180, 154), 0d);
     GraphicsHelper.SaveGraphicsState(graphics, 3, 95);
     ReportPage.RotateElement(graphics, -OpacityValue, ToPagePoint(CoordinateReader.GetX(ref origin, 648, 751), MainWindow.ReadPointY(ref origin, 986, 1012), unit, scale), 650, 647);
     GeometrySerializer.DrawEllipse(graphics, pen, ToPoints(CoordinateReader.GetX(ref center, 467, 436) - sizeY / 2d, unit), ToPoints(MainWindow.ReadPointY(ref center, 136, 166) - sizeX / 2d, unit), ToPoints(sizeY, unit), ToPoints(sizeX, unit), 276, 277);
     Trail3DVisual.RestoreGraphicsState(graphics, 708, 728);
     return;
    }
    segments = GetSegments();
    if (segments.Count <= 0)
    {
     return;
    }
    foreach (PointList segment in segments)
    {
     pagePoints = new XPoint[segment.Count];
     count = 0;
     foreach (Point3D point in segment)
     {
      pagePoints[count++] = ToPagePoint(point.X, point.Y, unit, scale);
     }
     if (pagePoints.Length == 0)
     {
      continue;
     }
     // A segment whose first and last page points coincide is drawn as a closed polygon; any other
     // is drawn as an open line.
     if (pagePoints[0] == pagePoints[pagePoints.Length - 1])
     {
      graphics.DrawPolygon(pen, pagePoints);
     }
     else
     {
      graphics.DrawLines(pen, pagePoints);
     }
    }
  }
  /// <summary>
  /// These static helpers each forward to a single WPF or string member and return its result
  /// unchanged.
  /// </summary>
  internal static double GetDpiX(BitmapSource source, int key1, int key2)
  {
    return source.DpiX;
  }
  internal static WindowStyle GetWindowStyle(Window window, int key1, int key2)
  {
    return window.WindowStyle;
  }
  internal static MessageBoxResult ShowMessage(string text, string caption, MessageBoxButton button, MessageBoxImage icon, int key1, int key2)
  {
    return MessageBox.Show(text, caption, button, icon);
  }
  internal static void SetMaxTextWidth(FormattedText text, double width, int key1, int key2)
  {
    text.MaxTextWidth = width;
  }
  internal static string GetTextValue(System.Windows.Controls.TextBox textBox, int key1, int key2)
  {
    return textBox.Text;
  }

     internal static int IndexOfText(string text, string value, int startIndex, int key1, int key2)
     {
         return text.IndexOf(value, startIndex);
     }
 }
}
