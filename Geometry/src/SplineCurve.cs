/*
 * Models an editable 2D spline. The user's control points live in the inherited Points list, and
 * RebuildCurve turns them into a sampled polyline in curvePoints using one of five generators
 * chosen by splineKind. RefreshGeometry rebuilds that polyline and uploads it to a vertex segment
 * in Brush. For the Bezier and B-spline kinds it also uploads the control polygon to controlSlot,
 * and it stores the polyline's total length in RotationAngle. Edit paths set IsInitialized to true
 * before calling RefreshIfNeeded, which makes that call do a full rebuild instead of a plain
 * re-upload. The remaining members handle hit testing, snapping, exploding into lines, PDF
 * drawing, and archive or binary persistence of the kind, closed flag and control points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Media.Media3D;
using TORVITRO;
using PririTra;
using PdfSharp.Drawing;

namespace Geometry;

public class SplineCurve : Shape2
{
    /// <summary>
    /// Chooses which generator RebuildCurve runs; a value matching none of its branches leaves
    /// curvePoints empty after the rebuild.
    /// </summary>
    private SplineType splineKind;
    /// <summary>
    /// Sampled polyline derived from Points; bounds, hit tests, drawing, snapping and length all
    /// read it, and every RebuildCurve clears and refills it.
    /// </summary>
    private PointList curvePoints;
    /// <summary>
    /// Vertex segment for the control polygon, only allocated by RefreshGeometry while
    /// showControlPolygon is true.
    /// </summary>
    private BufferSlot controlSlot;
    /// <summary>
    /// Set by the Build* methods: true after a Bezier or B-spline rebuild, false after the other
    /// three, so it reflects the kind used at the last rebuild.
    /// </summary>
    private bool showControlPolygon;
    private bool isClosed;

    public SplineType GetSplineKind()
    {
        return splineKind;
    }

    public void SetSplineKind(SplineType kind)
    {
        splineKind = kind;
    }

    public bool GetIsClosed()
    {
        return isClosed;
    }

    /// <summary>
    /// Acts only on a real change. A closed curve clears HoveredFlag; an open one sets it only when
    /// its first and last control points differ. IsInitialized is raised so the refresh does a full
    /// rebuild.
    /// </summary>
    public void SetIsClosed(bool closed)
    {
        if (isClosed != closed)
        {
            isClosed = closed;
            IsInitialized = true;
            if (isClosed)
            {
                HoveredFlag = false;
            }
            else
            {
                HoveredFlag = !ScriptEditorControl.ArePointsEqual(Points.GetFirst(), Points.GetLast(), 349, 305);
            }

            RefreshIfNeeded();
        }
    }

    /// <summary>
    /// Bounds follow the sampled curve, not the control points. For samples (0,0), (2,5), (4,1) the
    /// loop ends with min (0,0) and max (4,5), giving Rect(0,0,4,5).
    /// </summary>
    public override Rect ComputeBounds2()
    {
        double minX = double.MaxValue;
        double minY = double.MaxValue;
        double maxX = double.MinValue;
        double maxY = double.MinValue;
        foreach (Point3D item in curvePoints)
        {
            Point3D point = item;
            if (CoordinateReader.ReadX(ref point, 132, 227) < minX)
            {
                minX = CoordinateReader.ReadX(ref point, 883, 788);
            }

            if (CoordinateReader.ReadX(ref point, 322, 293) > maxX)
            {
                maxX = CoordinateReader.ReadX(ref point, 942, 969);
            }

            if (MainWindow.ReadPointY(ref point, 263, 297) < minY)
            {
                minY = MainWindow.ReadPointY(ref point, 21, 59);
            }

            if (MainWindow.ReadPointY(ref point, 745, 711) > maxY)
            {
                maxY = point.Y;
            }
        }

        return new Rect(minX, minY, maxX - minX, maxY - minY);
    }

    /// <summary>
    /// New curves take the device's current layer as Index and default to the Bezier kind. A label
    /// equal to a fixed default text is replaced by a localized prefix, a separator and the next
    /// number from LayoutBase.NextNumber.
    /// </summary>
    public SplineCurve(string name, GeometryManager manager, bool register = true)
        : base(name, manager, register)
    {
        Index = manager.Device().CurrentLayer();
        LayoutState = ShapeKind.Spline;
        splineKind = SplineType.Bezier;
        curvePoints = new PointList();
        HoveredFlag = true;
        if (MeshBuilder.StringEquals(Label, StringDecoder.DecryptString(65597238), 946, 921))
        {
            Label = Localizer.ResourceLookup.Lookup(StringDecoder.Decode(1825513970)) + StringDecoder.Decode(1825513527) + LayoutBase.NextNumber().ToString();
        }
    }

    /// <summary>
    /// Only the closed flag and spline kind are set on the new instance here; this method does not
    /// touch the control points.
    /// </summary>
    protected override object CreateInstance(bool register = true)
    {
        SplineCurve copy = new SplineCurve(StringDecoder.DecodeString4(877434034), Context, register);
        copy.isClosed = isClosed;
        copy.splineKind = splineKind;
        return copy;
    }

    /// <summary>
    /// Copying from a shape that is not a SplineCurve leaves the closed flag and kind unchanged.
    /// </summary>
    protected override void OnCopied(Shape2 source)
    {
        if (source is SplineCurve)
        {
            SplineCurve spline = (SplineCurve)source;
            isClosed = spline.isClosed;
            splineKind = spline.splineKind;
        }
    }

    /// <summary>
    /// Returns a fresh curve with default registration; no fields are carried over in this method.
    /// </summary>
    protected override Shape2 CreateSnapshot()
    {
        return new SplineCurve(StringDecoder.DecodeString3(1419167300), Context);
    }

    /// <summary>
    /// Property indices: 0 is the kind (an array whose first element is the choice), 1 is the
    /// closed flag, 2 is IsSelected, 3 is the fill colour, and 4 and up address Points[index - 4].
    /// Every index except 2 goes on to raise IsInitialized, call the base and return true.
    /// </summary>
    public override bool TryUpdate(int index, object value)
    {
        switch (index)
        {
            case 0:
                splineKind = ((SplineType[])value)[0];
                break;
            case 1:
                SetIsClosed((bool)value);
                break;
            case 2:
                // Index 2 always returns false and skips the base call, both when the value is
                // unchanged and after applying it. OnRendered before the change and OnChanged
                // after it bracket the update when enabled.
                if (IsSelected == (bool)value)
                {
                    return false;
                }

                if (Enabled)
                {
                    OnRendered();
                }

                IsSelected = (bool)value;
                if (Renderer() != null)
                {
                    // The colour is taken again from the owning group, so switching selection also
                    // resyncs FillColor2.
                    FillColor2 = Renderer().GetColor();
                }

                if (Enabled)
                {
                    OnChanged(EventArgs.Empty);
                    RefreshIfNeeded();
                }

                return false;
            case 3:
                // The colour path only runs, and only fires the rendered and changed
                // notifications, when the new colour differs from the current one.
                if (Validator.Differs(ColorCast.ToColor(value), FillColor2, 723, 716))
                {
                    if (Enabled)
                    {
                        OnRendered();
                    }

                    FillColor2 = ColorCast.ToColor(value);
                    if (Enabled)
                    {
                        OnChanged(EventArgs.Empty);
                        RefreshIfNeeded();
                    }
                }
                break;
            default:
                // Index 6, for example, moves Points[2] by the offset between the given value and
                // that point's current position; negative indices change nothing here.
                if (index > 3)
                {
                    ApplyPointOffset(index - 4, ValueConverter2.OffsetFrom(value, Points[index - 4]));
                }
                break;
        }

        IsInitialized = true;
        base.TryUpdate(index, value);
        return true;
    }

    public override object GetAttribute(int index)
    {
        switch (index)
        {
            case 0:
                // The current kind comes first, followed by the fixed list of choices; TryUpdate
                // reads element 0 of the same array shape back.
                return new SplineType[4] { splineKind, default(SplineType), SplineType.BSpline, SplineType.NaturalCubic };
            case 1:
                return isClosed;
            case 2:
                return IsSelected;
            case 3:
                return FillColor2;
            default:
                if (index > 3)
                {
                    return Points[index - 4];
                }

                return null;
        }
    }

    public override string GetLabel(int index)
    {
        switch (index)
        {
            case 0:
                return StringDecoder.Decode(1825513969);
            case 1:
                return StringDecoder.ResolveString(1296867152);
            case 2:
                return StringDecoder.DecryptString(65597078);
            case 3:
                return StringDecoder.DecodeString(1266591599);
            default:
                if (index > 3)
                {
                    return StringDecoder.DecodeString(1266591598);
                }

                return null;
        }
    }

    /// <summary>
    /// Four fixed entries plus one per control point, compared with 50 by
    /// RecordListParser.Smallest; three points give 7.
    /// </summary>
    public override int GetCount()
    {
        return RecordListParser.Smallest(50, Points.Count + 4, 83, 53);
    }

    /// <summary>
    /// Property 3 is reported as an outline property while selected and as a face property
    /// otherwise, never both at once.
    /// </summary>
    public override int[] GetOutlineIndices()
    {
        if (IsSelected)
        {
            return new int[1] { 3 };
        }

        return new int[0];
    }

    public override int[] GetFaceIndices()
    {
        if (!IsSelected)
        {
            return new int[1] { 3 };
        }

        return base.GetFaceIndices();
    }

    /// <summary>
    /// Rebuilds lazily when no samples exist yet. The result always holds exactly one list, closed
    /// or not.
    /// </summary>
    public override List<PointList> GetSegments()
    {
        List<PointList> list = new List<PointList>();
        if (curvePoints.Count == 0)
        {
            RebuildCurve();
        }

        list.Add(curvePoints.Clone());
        return list;
    }

    /// <summary>
    /// Pairs consecutive samples, so n samples give n - 1 segments, plus one joining last to first
    /// when closed. Four samples give 3 segments open and 4 closed.
    /// </summary>
    public override List<List<PathSegment>> GetPolylines()
    {
        List<List<PathSegment>> list = new List<List<PathSegment>>();
        List<PathSegment> polyline = new List<PathSegment>();
        list.Add(polyline);
        for (int i = 0; i < curvePoints.Count - 1; i++)
        {
            polyline.Add(new PathSegment(PointMath.ToPathPoint(curvePoints[i]), PointMath.ToPathPoint(curvePoints[i + 1])));
        }

        if (isClosed)
        {
            polyline.Add(new PathSegment(PointMath.ToPathPoint(curvePoints.GetLast()), PointMath.ToPathPoint(curvePoints.GetFirst())));
        }

        return list;
    }

    /// <summary>
    /// Needs at least two control points. Matching first and last points mark the curve closed
    /// before HoveredFlag is derived the same way as in SetIsClosed; base commit then runs before
    /// the geometry is built.
    /// </summary>
    public override bool Commit()
    {
        if (Points.Count <= 1)
        {
            return false;
        }

        if (ScriptEditorControl.ArePointsEqual(Points[0], Points[Points.Count - 1], 285, 369))
        {
            isClosed = true;
        }

        if (isClosed)
        {
            HoveredFlag = false;
        }
        else
        {
            HoveredFlag = !ScriptEditorControl.ArePointsEqual(Points.GetFirst(), Points.GetLast(), 18, 126);
        }

        base.Commit();
        RefreshGeometry();
        return true;
    }

    /// <summary>
    /// RedrawPending is raised first so BuildCurveVertices remeasures the new samples. The old
    /// Brush is released before a new one is allocated, and no new segment is made for fewer than
    /// two vertices.
    /// </summary>
    protected override void RefreshGeometry()
    {
        RedrawPending = true;
        RebuildCurve();
        Context.ReleaseSegment(Brush);
        ColoredVertex[] vertices = BuildCurveVertices();
        if (vertices.Length > 1)
        {
            Brush = Context.CreateVertexSegment(vertices.Length, Context.Device().BufferUsage(), true);
            Context.UploadData(Brush, vertices);
            if (showControlPolygon)
            {
                // Must match the size BuildControlVertices returns: one slot per control point,
                // plus one for the closing vertex.
                int controlVertexCount = Points.Count;
                if (isClosed)
                {
                    controlVertexCount++;
                }

                Context.ReleaseSegment(controlSlot);
                controlSlot = Context.CreateVertexSegment(controlVertexCount, Context.Device().BufferUsage(), true);
                Context.UploadData(controlSlot, BuildControlVertices());
            }
        }

        // The accumulated polyline length ends up in RotationAngle; samples (0,0), (3,4), (3,10)
        // give 5 + 6 = 11.
        RotationAngle = 0.0;
        for (int i = 0; i < curvePoints.Count - 1; i++)
        {
            RotationAngle += PointMath.Distance(curvePoints[i], curvePoints[i + 1]);
        }

        base.RefreshGeometry();
    }

    /// <summary>
    /// A raised IsInitialized means the sample set changed, so a full rebuild is needed. Otherwise
    /// the vertices are re-uploaded into the existing Brush, and any exception from that upload
    /// falls back to a full rebuild.
    /// </summary>
    protected override void RefreshIfNeeded()
    {
        if (Enabled)
        {
            if (IsInitialized)
            {
                RefreshGeometry();
            }
            else
            {
                try
                {
                    Context.UploadNonEmpty(Brush, BuildCurveVertices());
                }
                catch
                {
                    RefreshGeometry();
                }
            }

            // The control polygon is re-uploaded on every enabled refresh while shown, since
            // control points may have moved.
            if (showControlPolygon)
            {
                Context.UploadNonEmpty(controlSlot, BuildControlVertices());
            }
        }

        base.RefreshIfNeeded();
    }

    /// <summary>
    /// For a closed curve the first control point is appended temporarily so the generator sees the
    /// loop ending where it began. It is removed afterwards so Points keeps its original count.
    /// Clearing IsInitialized makes later refreshes take the cheap upload path.
    /// </summary>
    private void RebuildCurve()
    {
        curvePoints.Clear();
        if (isClosed)
        {
            Points.Add(Points[0]);
        }

        if (splineKind == default(SplineType))
        {
            BuildBezier();
        }
        else if (splineKind == SplineType.BSpline)
        {
            BuildBSpline();
        }
        else if (splineKind == SplineType.CatmullRom)
        {
            BuildCatmullRom();
        }
        else if (splineKind == SplineType.Lagrange)
        {
            BuildLagrange();
        }
        else if (splineKind == SplineType.NaturalCubic)
        {
            BuildNaturalCubic();
        }

        if (isClosed)
        {
            Points.RemoveAt(Points.Count - 1);
        }

        IsInitialized = false;
    }

    /// <summary>
    /// Measurement only happens while RedrawPending is set. Every vertex gets the same FillColor.
    /// </summary>
    private ColoredVertex[] BuildCurveVertices()
    {
        if (RedrawPending)
        {
            MeasurePoints(curvePoints);
        }

        ColoredVertex[] vertices = new ColoredVertex[curvePoints.Count];
        for (int i = 0; i < curvePoints.Count; i++)
        {
            vertices[i] = new ColoredVertex(curvePoints[i], FillColor);
        }

        return vertices;
    }

    /// <summary>
    /// Closed curves repeat the first point at the end: three control points P0, P1, P2 give P0,
    /// P1, P2, P0.
    /// </summary>
    private ColoredVertex[] BuildControlVertices()
    {
        int vertexCount = Points.Count;
        if (isClosed)
        {
            vertexCount++;
        }

        ColoredVertex[] vertices = new ColoredVertex[vertexCount];
        for (int i = 0; i < Points.Count; i++)
        {
            vertices[i] = new ColoredVertex(Points[i], Shape2.DefaultBackground);
        }

        if (isClosed)
        {
            vertices[vertexCount - 1] = new ColoredVertex(Points[0], Shape2.DefaultBackground);
        }

        return vertices;
    }

    /// <summary>
    /// The first call creates one ResizeAdorner per control point, tagged with its index. Later
    /// calls only refresh existing adorners, and only when the camera zoom differs from the cached
    /// ScaleFactor.
    /// </summary>
    protected override void OnChanged()
    {
        if (Annotations.Count == 0)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                ResizeAdorner adorner = new ResizeAdorner(Points[i], Context);
                adorner.SetTag(i);
                Annotations.Add(adorner);
            }

            return;
        }

        if (ScaleFactor != Context.Device().Camera().Zoom())
        {
            ScaleFactor = Context.Device().Camera().Zoom();
            foreach (ResizeAdorner item in Annotations)
            {
                item.Refresh();
            }
        }
    }

    /// <summary>
    /// Measures the samples and resets ClipRect to an empty rectangle before UpdateBounds.
    /// </summary>
    protected override void ComputeBounds()
    {
        MeasurePoints(curvePoints);
        ClipRect = PointCloudReader.CreateEmptyRect(649, 724);
        UpdateBounds();
    }

    /// <summary>
    /// The control polygon's topology is set only after a base layout that leaves NeedsLayout set,
    /// while the polygon is shown and the curve belongs to a group.
    /// </summary>
    public override void UpdateLayout()
    {
        base.UpdateLayout();
        if (NeedsLayout)
        {
            if (showControlPolygon)
            {
                if (Renderer() != null)
                {
                    Context.SetTopology(controlSlot, Context.Device().CurrentLayer());
                }
            }
        }
    }

    /// <summary>
    /// A point lies on a sample segment AB when AP + PB is within DefaultMargin of AB. For A(0,0),
    /// B(10,0) and P(5,0.1), AP + PB is about 10.002, a difference of about 0.002.
    /// </summary>
    public override bool HitTest(Point3D point)
    {
        if (curvePoints.Count <= 0)
        {
            return false;
        }

        Point3D point3D = curvePoints.GetFirst();
        for (int i = 1; i < curvePoints.Count; i++)
        {
            Point3D point3D2 = curvePoints[i];
            if (MeshBuilder.AbsoluteValue(PointMath.Distance(point3D, point3D2) - (PointMath.Distance(point, point3D) + PointMath.Distance(point, point3D2)), 604, 582) < Shape2.DefaultMargin)
            {
                return true;
            }

            point3D = point3D2;
        }

        return false;
    }

    /// <summary>
    /// Index names an adorner; its tag gives the control point to move. Only X and Y are offset,
    /// and Z is kept.
    /// </summary>
    public override void SetPoint(int index, Point3D offset)
    {
        base.SetPoint(index, offset);
        int pointIndex = (int)Annotations[index].GetTag();
        Point3D moved = Points[pointIndex];
        ElementGroup.SetPointX(ref moved, CoordinateReader.ReadX(ref moved, 368, 279) + CoordinateReader.ReadX(ref offset, 131, 228), 152, 161);
        StateTracker.SetY(ref moved, MainWindow.ReadPointY(ref moved, 836, 874) + MainWindow.ReadPointY(ref offset, 856, 886), 914, 960);
        Points[pointIndex] = moved;
        Annotations[index].SetOrigin(moved);
        IsInitialized = true;
        RefreshIfNeeded();
    }

    /// <summary>
    /// Sets the point absolutely; the adorner is moved only if one exists for that index.
    /// </summary>
    protected override void OnPointChanged(int index, Point3D point)
    {
        Points[index] = point;
        if (index < Annotations.Count)
        {
            Annotations[index].SetOrigin(point);
        }

        IsInitialized = true;
        RefreshIfNeeded();
        base.OnPointChanged(index, point);
    }

    /// <summary>
    /// Positions come from the adorners, not from Points; an excluded index outside the range
    /// returns every origin.
    /// </summary>
    public override List<Point3D> GetPoints(int excluded)
    {
        List<Point3D> list = new List<Point3D>();
        int handleIndex = 0;
        foreach (ResizeAdorner item in Annotations)
        {
            if (handleIndex != excluded)
            {
                list.Add(item.Origin());
            }

            handleIndex++;
        }

        return list;
    }

    /// <summary>
    /// Reverses the control point order into a new list; the notifications bracket the swap.
    /// </summary>
    public override void SwapNeighbours()
    {
        OnRendered();
        PointList previous = Points;
        Points = new PointList();
        for (int pointIndex = previous.Count - 1; pointIndex >= 0; pointIndex--)
        {
            Points.Add(previous[pointIndex]);
        }

        RaiseChanged();
        base.SwapNeighbours();
        Invalidate();
    }

    /// <summary>
    /// Bezier and B-spline show their control polygon, because their curve does not pass through
    /// every control point.
    /// </summary>
    private void BuildBezier()
    {
        showControlPolygon = true;
        curvePoints.AddRange(CurveMath.Bezier(Points));
    }

    private void BuildBSpline()
    {
        showControlPolygon = true;
        curvePoints.AddRange(CurveMath.BSpline(Points));
    }

    private void BuildCatmullRom()
    {
        showControlPolygon = false;
        curvePoints.AddRange(CurveMath.CatmullRom(Points));
    }

    private void BuildLagrange()
    {
        showControlPolygon = false;
        curvePoints.AddRange(CurveMath.Lagrange(Points));
    }

    private void BuildNaturalCubic()
    {
        showControlPolygon = false;
        curvePoints.AddRange(CurveMath.NaturalCubic(Points));
    }

    /// <summary>
    /// Reads until the archive depth drops below its starting depth. Element nodes are dispatched
    /// by name, and unnamed or unrecognised ones go to LoadIndex. Loaded points are appended to
    /// Points.
    /// </summary>
    protected override void OnBeforeLoad(IArchive archive)
    {
        int depth = archive.Depth();
        do
        {
            archive.Read();
            if (archive.NodeKind() == 0)
            {
                string name = archive.Name();
                if (name == null)
                {
                    LoadIndex(archive);
                }
                else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString5(1122166483), 395, 416))
                {
                    splineKind = (SplineType)archive.ReadInt();
                }
                else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString(1266591366), 783, 804))
                {
                    isClosed = archive.ReadBool();
                }
                else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString3(1419167249), 255, 212))
                {
                    // Reads point entries until the depth falls below the points element's own
                    // depth.
                    int pointsDepth = archive.Depth();
                    do
                    {
                        archive.Read();
                        if (archive.Depth() >= pointsDepth)
                        {
                            Points.Add(archive.ReadPoint());
                        }
                    }
                    while (archive.Depth() >= pointsDepth);
                }
                else
                {
                    LoadIndex(archive);
                }
            }
        }
        while (archive.Depth() >= depth);
    }

    /// <summary>
    /// Writes the kind as an integer, then the closed flag, then one element wrapping every control
    /// point in order.
    /// </summary>
    protected override void OnAfterLoad(IArchive archive)
    {
        archive.WriteValue(StringDecoder.DecodeString3(1419167724), (int)splineKind);
        archive.WriteValue(StringDecoder.DecodeString2(673209495), isClosed);
        archive.WriteStartElement(StringDecoder.DecodeString5(1122166614));
        foreach (Point3D item in Points)
        {
            archive.WritePoint(item);
        }

        archive.WriteEndElement();
    }

    /// <summary>
    /// Handles one named field per call; a null or unrecognised name reads nothing here.
    /// </summary>
    protected override void ReadExtra(BinaryReader reader, string name, DrillDocument document)
    {
        if (name == null)
        {
            return;
        }

        if (MeshBuilder.StringEquals(name, StringDecoder.ResolveString3(1195819913), 435, 408))
        {
            splineKind = (SplineType)SmoothingFilter.ReadInt(reader, 697, 731);
        }
        else if (MeshBuilder.StringEquals(name, StringDecoder.Decode(1825513486), 718, 741))
        {
            isClosed = reader.ReadBoolean();
        }
        else if (MeshBuilder.StringEquals(name, StringDecoder.DecodeString2(673209592), 327, 364))
        {
            ClickBinder2.ReadPoints(Points, reader);
        }
    }

    /// <summary>
    /// Writes the kind, the closed flag, then a name string followed by the point data, as three
    /// name-tagged fields.
    /// </summary>
    protected override void OnSave(BinaryWriter writer)
    {
        PointSerializer.WriteInt(writer, StringDecoder.DecodeString2(673209597), (int)splineKind);
        PointSerializer.WriteBool(writer, StringDecoder.Decode(1825513486), isClosed);
        PageSettings2.WriteString(writer, StringDecoder.ResolveString3(1195819912), 972, 896);
        ClickBinder2.WritePoints(Points, writer);
    }

    /// <summary>
    /// Shifts every sample by the offset in X, Y and Z without touching Points, then clears
    /// ClipRect and remeasures; it always returns true.
    /// </summary>
    protected override bool CanAddPoint(Point3D offset)
    {
        for (int i = 0; i < curvePoints.Count; i++)
        {
            Point3D item = curvePoints[i];
            curvePoints[i] = new Point3D(CoordinateReader.ReadX(ref item, 28, 123) + CoordinateReader.ReadX(ref offset, 705, 678), MainWindow.ReadPointY(ref item, 762, 724) + MainWindow.ReadPointY(ref offset, 211, 253), ArcShape3.ExtractZ(ref item, 883, 786) + ArcShape3.ExtractZ(ref offset, 664, 761));
        }

        ClipRect = Rect.Empty;
        MeasurePoints(curvePoints);
        return true;
    }

    /// <summary>
    /// Control points are always transformed. When enabled, curves with fewer than 10 samples are
    /// regenerated, while larger ones have each sample transformed to skip the rebuild. The method
    /// always returns false.
    /// </summary>
    protected override bool CanTransform(Matrix3D matrix)
    {
        for (int i = 0; i < Points.Count; i++)
        {
            Points[i] = StringExtensions.TransformPoint(Points[i], matrix, 508, 449);
        }

        if (Enabled)
        {
            if (curvePoints.Count < 10)
            {
                RefreshGeometry();
            }
            else
            {
                for (int j = 0; j < curvePoints.Count; j++)
                {
                    curvePoints[j] = StringExtensions.TransformPoint(curvePoints[j], matrix, 899, 958);
                }
            }

            ClipRect = PointCloudReader.CreateEmptyRect(294, 379);
            MeasurePoints(curvePoints);
        }

        return false;
    }

    /// <summary>
    /// A point counts as inside when it lies within DefaultSpacing of a sample, or close to
    /// collinear with a sample pair; a single-sample list can never match.
    /// </summary>
    public override bool Contains(Point3D point)
    {
        foreach (PointList item in GetSegments())
        {
            for (int i = 0; i < item.Count - 1; i++)
            {
                if (PointMath.Distance(item[i], point) < Shape2.DefaultSpacing)
                {
                    return true;
                }

                if (PointMath.Distance(item[i + 1], point) < Shape2.DefaultSpacing)
                {
                    return true;
                }

                if (MeshBuilder.AbsoluteValue(PointMath.Distance(item[i], item[i + 1]) - (PointMath.Distance(point, item[i]) + PointMath.Distance(point, item[i + 1])), 947, 937) < Shape2.DefaultSpacing)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps only the candidates from the chain elements that lie on both this curve and the other
    /// shape.
    /// </summary>
    public override List<Point3D> GetSnapPoints(Shape2 other)
    {
        List<Point3D> list = new List<Point3D>();
        List<Shape2> elements = ChainElements();
        foreach (Shape2 item in elements)
        {
            List<Point3D> candidates = item.GetSnapPoints(other);
            foreach (Point3D item2 in candidates)
            {
                if (Contains(item2) && other.Contains(item2))
                {
                    list.Add(item2);
                }
            }
        }

        return list;
    }

    /// <summary>
    /// The end argument picks the leg that is extended: 0 means the first sample pair, above 0 the
    /// last pair. Lines are cut against the other shape's first two points, circles and arcs by
    /// centre and radius, and anything else against every segment of the other shape.
    /// </summary>
    public override List<Point3D> GetSnapPointsFor(Shape2 other, int end)
    {
        if (other.Layout() == ShapeKind.None || other.Layout() == ShapeKind.Text)
        {
            return base.GetSnapPoints(other);
        }

        List<Point3D> list = new List<Point3D>();
        List<PointList> segments = GetSegments();
        if (segments.Count == 1)
        {
            PointList segment = segments[0];
            if (other.Layout() == ShapeKind.Line)
            {
                if (segment.Count > 1 && end == 0)
                {
                    Line2 firstLine = new Line2(segment[0], segment[1]);
                    Line2 otherLine = new Line2(other.Points2()[0], other.Points2()[1]);
                    Point3D item = firstLine.Intersect(otherLine);
                    list.Add(item);
                }

                // The end leg needs at least three samples, so a two-sample curve gives no end
                // intersections.
                if (segment.Count > 2 && end > 0)
                {
                    Line2 lastLine = new Line2(segment[segment.Count - 2], segment[segment.Count - 1]);
                    Line2 otherLine2 = new Line2(other.Points2()[0], other.Points2()[1]);
                    Point3D item = lastLine.Intersect(otherLine2);
                    list.Add(item);
                }
            }
            else if (other.Layout() == ShapeKind.Circle || other.Layout() == ShapeKind.Arc)
            {
                Point3D center = default(Point3D);
                double radius = 0.0;
                if (other.Layout() == ShapeKind.Circle)
                {
                    RoundHandle circle = (RoundHandle)other;
                    center = circle.Center;
                    radius = circle.Radius;
                }
                else
                {
                    ArcShape3 arc = (ArcShape3)other;
                    center = arc.Pivot;
                    radius = arc.Radius;
                }

                if (segment.Count > 1 && end == 0)
                {
                    Line2 firstLine = new Line2(segment[0], segment[1]);
                    list.AddRange(firstLine.IntersectCircle(center, radius));
                }

                if (segment.Count > 2 && end > 0)
                {
                    Line2 lastLine = new Line2(segment[segment.Count - 2], segment[segment.Count - 1]);
                    list.AddRange(lastLine.IntersectCircle(center, radius));
                }
            }
            else
            {
                if (segment.Count > 1 && end == 0)
                {
                    Line2 firstLine = new Line2(segment[0], segment[1]);
                    foreach (PointList item2 in other.GetSegments())
                    {
                        for (int i = 0; i < item2.Count - 1; i++)
                        {
                            Line2 otherLine = new Line2(item2[i], item2[i + 1]);
                            Point3D item = firstLine.Intersect(otherLine);
                            list.Add(item);
                        }
                    }
                }

                if (segment.Count > 2 && end > 0)
                {
                    Line2 lastLine = new Line2(segment[segment.Count - 2], segment[segment.Count - 1]);
                    foreach (PointList item3 in other.GetSegments())
                    {
                        for (int j = 0; j < item3.Count - 1; j++)
                        {
                            Line2 otherLine2 = new Line2(item3[j], item3[j + 1]);
                            Point3D item = lastLine.Intersect(otherLine2);
                            list.Add(item);
                        }
                    }
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Needs at least two control points. A hit away from both end control points (further than
    /// DefaultSpacing from the projections on the first and last legs) is delegated non-recursively
    /// to the chain elements; other hits use the base search.
    /// </summary>
    public override List<Shape2> FindShapesAt(Point3D point, bool recursive = true)
    {
        if (HitTest(point))
        {
            Points.GetFirst();
            Point3D startProjection = new Line2(Points[0], Points[1]).ProjectPoint(point);
            Point3D endProjection = new Line2(Points[Points.Count - 2], Points[Points.Count - 1]).ProjectPoint(point);
            if (PointMath.Distance(startProjection, Points.GetFirst()) > Shape2.DefaultSpacing)
            {
                if (PointMath.Distance(endProjection, Points.GetLast()) > Shape2.DefaultSpacing)
                {
                    List<Shape2> list = ChainElements();
                    List<Shape2> foundShapes = new List<Shape2>();
                    foreach (Shape2 item in list)
                    {
                        foundShapes.AddRange(item.FindShapesAt(point, false));
                    }

                    return foundShapes;
                }
            }
        }

        return base.FindShapesAt(point, true);
    }

    /// <summary>
    /// Explodes the sampled curve into one AngledLine per sample pair, so five samples give four
    /// lines. When any exist, this curve leaves its group and each line joins it and is committed.
    /// </summary>
    public override List<Shape2> AsList()
    {
        List<Shape2> list = new List<Shape2>();
        List<PointList> segments = GetSegments();
        foreach (PointList segment in segments)
        {
            for (int i = 0; i < segment.Count - 1; i++)
            {
                AngledLine line = new AngledLine(StringDecoder.ResolveString2(2082973737), Context, true);
                line.AddPoint(segment[i]);
                line.AddPoint(segment[i + 1]);
                list.Add(line);
            }
        }

        if (list.Count > 0)
        {
            ElementGroup group = Renderer();
            group.RemoveElement(this);
            foreach (Shape2 item in list)
            {
                item.Renderer(group);
                item.Commit();
            }
        }

        return list;
    }

    /// <summary>
    /// Draws only when the clip contains or intersects Bounds. Each sample list is mapped to page
    /// points from X and Y; matching first and last points draw a closed polygon, otherwise open
    /// lines are drawn.
    /// </summary>
    protected override void DrawFallback(XGraphics graphics, double penWidth, GraphicsUnit unit, double scale, Rect clip)
    {
        if (GraphLayer.RectContains(ref clip, Bounds, 856, 869) || ActionPanel.RectsIntersect(ref clip, Bounds, 23, 27))
        {
            XPen xPen = new XPen(ColorFactory.FromArgb(EditorOptions.GetColorChannel(ref FillColor2, 295, 373), LogViewer.GetRedChannel(ref FillColor2, 837, 843), EditorOptions.GetColorChannel(ref FillColor2, 566, 613), RootFinder.GetBlue(ref FillColor2, 480, 393), 683, 748), penWidth);
            List<PointList> list = GetSegments();
            if (list.Count <= 0)
            {
                return;
            }

            foreach (PointList item in list)
            {
                XPoint[] pagePoints = new XPoint[item.Count];
                int pointIndex = 0;
                foreach (Point3D item2 in item)
                {
                    Point3D point = item2;
                    pagePoints[pointIndex++] = ToPagePoint(CoordinateReader.ReadX(ref point, 687, 712), MainWindow.ReadPointY(ref point, 233, 199), unit, scale);
                }

                if (pagePoints[0] != pagePoints[pagePoints.Length - 1])
                {
                    graphics.DrawLines(xPen, pagePoints);
                }
                else
                {
                    graphics.DrawPolygon(xPen, pagePoints);
                }
            }
        }
    }

    /// <summary>
    /// Runs Bootstrap.Initialize once, before the type is first used.
    /// </summary>
    [SecuritySafeCritical]
    static SplineCurve()
    {
        Bootstrap.Initialize();
    }

    /// <summary>
    /// Passes straight to string.Split; the two integer arguments are not used.
    /// </summary>
    internal static string[] SplitWithOptions(string text, char[] separators, StringSplitOptions options, int key1, int key2)
    {
        return text.Split(separators, options);
    }

    /// <summary>
    /// Returns the decorator's child; the integer arguments are not used.
    /// </summary>
    internal static UIElement GetChild(System.Windows.Controls.Decorator decorator, int first, int second)
    {
      return decorator.Child;
    }
}
