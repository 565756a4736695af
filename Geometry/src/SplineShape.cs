/*
 * Models a spline drawn from user-placed control points (Points), sampled into curvePoints by one
 * of five builders chosen by splineType. Refresh rebuilds those samples and loads them into a mesh
 * through Context. For Bezier and B-spline it also loads a control-polygon mesh. Edits to control
 * points set IsDirty and call UpdateLayout, which rebuilds when dirty and otherwise only re-sends
 * the vertices. An indexed property interface (GetValue, GetName, TryUpdate, GetCount) exposes
 * type, closed flag, cache flag and color in slots 0 to 3, then one slot per control point. Hit
 * tests, intersections, splitting, exploding and PDF drawing all work on the sampled curve, not on
 * the control points.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Media.Media3D;
using PririTra;
using PdfSharp.Drawing;
namespace Geometry
{


public class SplineShape : DrawingItem
{

	/// <summary>
	/// Selects which builder BuildCurve runs; the constructor starts it at Bezier.
	/// </summary>
	private SplineType splineType;

	/// <summary>
	/// Sampled curve produced from Points by BuildCurve; bounds, drawn vertices and geometric
	/// queries all read this list.
	/// </summary>
	private PointList curvePoints;

	/// <summary>
	/// Mesh for the control polygon, replaced in Refresh only while showControlPolygon is set.
	/// </summary>
	private ResourceHandle controlPolygonHandle;

	/// <summary>
	/// Set by the builders: true after a Bezier or B-spline build, false after the other three, so
	/// it reflects the last BuildCurve.
	/// </summary>
	private bool showControlPolygon;

	/// <summary>
	/// Spline-level closed flag, separate from base.IsClosed; when set, BuildCurve feeds the
	/// builders the first point again at the end so the curve returns to its start.
	/// </summary>
	private bool isClosed;

	public SplineType Kind
	{
		get
		{
			return this.splineType;
		}
		set
		{
			this.splineType = value;
		}
	}

	/// <summary>
	/// Hides the base property. A change marks the item dirty and sets base.IsClosed true only when
	/// the spline is open and its first and last control points differ; otherwise base.IsClosed
	/// becomes false. UpdateLayout then applies the change.
	/// </summary>
	public new bool IsClosed
	{
		get
		{
			return this.isClosed;
		}
		set
		{
			if (this.isClosed != value)
			{
				this.isClosed = value;
				base.IsDirty = true;
				if (this.isClosed)
				{
					base.IsClosed = false;
				}
				else if (PathBuilder2.PointsEqual(this.Points.FirstPoint(), this.Points.LastPoint(), 706, 702))
				{
					base.IsClosed = false;
				}
				else
				{
					base.IsClosed = true;
				}
				this.UpdateLayout();
			}
		}
	}

	[SpecialName]
	public override Rect ComputeBounds2()
	{
		Point3D point3D = default(Point3D);
		double minX = double.MaxValue;
		double minY = double.MaxValue;
		double maxX = double.MinValue;
		double maxY = double.MinValue;
		List<Point3D>.Enumerator enumerator = this.curvePoints.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				point3D = enumerator.Current;
				if (point3D.X < minX)
				{
					minX = point3D.X;
				}
				if (point3D.X > maxX)
				{
					maxX = point3D.X;
				}
				if (point3D.Y < minY)
				{
					minY = point3D.Y;
				}
				if (point3D.Y > maxY)
				{
					maxY = point3D.Y;
				}
			}
		}
		finally
		{
			enumerator.Dispose();
		}
		return new Rect(minX, minY, maxX - minX, maxY - minY);
	}

	/// <summary>
	/// Starts as a Bezier with an empty curve and base.IsClosed true. When the label equals a
	/// decoded string, it is replaced by a localized string, a separator and
	/// ModelBase.NextNumber().
	/// </summary>
	public SplineShape(string name, VertexBufferManager context, bool attach = true)
		: base(name, context, attach)
	{
		this.Index = context.Context.GetIndex();
		this.Style = ElementKind.Spline;
		this.splineType = SplineType.Bezier;
		this.curvePoints = new PointList();
		base.IsClosed = true;
		if (ArcSegment.StringsEqual(base.Label, StringDecoder.DecodeString5(1434660460), 590, 572))
		{
			base.Label = Localizer.Creator.GetString(StringDecoder.DecryptString(1890623827)) + StringDecoder.DecryptString(1890623723) + ModelBase.NextNumber().ToString();
		}
	}

	/// <summary>
	/// Copies only isClosed and splineType onto the new instance; no control points are copied
	/// here.
	/// </summary>
	protected override object CreateInstance(bool attach = true)
	{
		SplineShape copy = new SplineShape(StringDecoder.ResolveString(1017064632), this.Context, attach);
		copy.isClosed = this.isClosed;
		copy.splineType = this.splineType;
		return copy;
	}

	/// <summary>
	/// Ignores sources that are not splines. Assigns the raw fields rather than the IsClosed
	/// setter, so base.IsClosed, IsDirty and the layout are left untouched.
	/// </summary>
	protected override void CopyExtras(DrawingItem source)
	{
		if (!(source is SplineShape))
		{
			return;
		}
		SplineShape sourceSpline = (SplineShape)source;
		this.isClosed = sourceSpline.isClosed;
		this.splineType = sourceSpline.splineType;
	}

	protected override DrawingItem CreateEmpty()
	{
		return new SplineShape(StringDecoder.DecodeString2(1906432652), this.Context, true);
	}

	/// <summary>
	/// Index 0 takes the first element of a SplineType array, the same shape GetValue(0) returns.
	/// Index 1 goes through the IsClosed setter. Indices 2 and 3 are the cache flag and stroke
	/// color. Indices from 4 move a control point.
	/// </summary>
	public override bool TryUpdate(int index, object value)
	{
		switch (index)
		{
		case 0:
			this.splineType = (value as SplineType[])[0];
			break;
		case 1:
			this.IsClosed = (bool)value;
			break;
		case 2:
			// An unchanged cache flag returns false at once. A change invalidates, stores the
			// flag, retints from the layer and notifies, yet still returns false and skips the
			// IsDirty and base.TryUpdate steps below.
			if (base.HasCache == (bool)value)
			{
				return false;
			}
			if (this.HasMatrix)
			{
				this.OnInvalidated();
			}
			base.HasCache = (bool)value;
			if (this.Layer != null)
			{
				base.StrokeColor = this.Layer.GetTint();
			}
			if (this.HasMatrix)
			{
				this.OnChanged(EventArgs.Empty);
				this.UpdateLayout();
			}
			return false;
		case 3:
			// Acts only when the new color differs from the current stroke color.
			if (ColorPickerControl2.ColorsDiffer(ValueConverter.ToColor(value), this.StrokeColor, 202, 175))
			{
				if (this.HasMatrix)
				{
					this.OnInvalidated();
				}
				this.StrokeColor = ValueConverter.ToColor(value);
				if (this.HasMatrix)
				{
					this.OnChanged(EventArgs.Empty);
					this.UpdateLayout();
				}
			}
			break;
		default:
			// Index 6, for example, moves Points[2]; the current point is passed along to
			// ValueConverter2.ToPoint.
			if (index > 3)
			{
				this.MovePoint(index - 4, ValueConverter2.ToPoint(value, this.Points[index - 4]));
			}
			break;
		}
		// Reached by every case except 2; an index 0 change relies on this dirty flag, since that
		// case does not rebuild the curve itself.
		this.IsDirty = true;
		base.TryUpdate(index, value);
		return true;
	}

	public override object GetValue(int index)
	{
		switch (index)
		{
		case 0:
			// The first entry is the current type, followed by the choices offered: Bezier,
			// BSpline and NaturalCubic.
			return new SplineType[4]
			{
				this.splineType,
				SplineType.Bezier,
				SplineType.BSpline,
				SplineType.NaturalCubic
			};
		case 1:
			return this.isClosed;
		case 2:
			return base.HasCache;
		case 3:
			return base.StrokeColor;
		default:
			// Only negative indices reach this branch, and they return null.
			if (index <= 3)
			{
				return null;
			}
			return this.Points[index - 4];
		}
	}

	/// <summary>
	/// Names parallel GetValue slots; every index from 4 shares one name, so all control points
	/// appear under the same label.
	/// </summary>
	public override string GetName(int index)
	{
		switch (index)
		{
		case 0:
			return StringDecoder.DecryptString(1890623824);
		case 1:
			return StringDecoder.Decrypt(957506531);
		case 2:
			return StringDecoder.DecodeString5(1434660794);
		case 3:
			return StringDecoder.DecryptString2(687115496);
		default:
			if (index <= 3)
			{
				return null;
			}
			return StringDecoder.DecryptString2(687115488);
		}
	}

	public override int GetCount()
	{
		// Four fixed slots plus one per control point (3 points give 7), combined with 50 through
		// SegmentList.SmallerOf.
		return SegmentList.SmallerOf(50, this.Points.Count + 4, 518, 621);
	}

	public override int[] GetCounts()
	{
		// Reports slot 3 when the cache flag is set; GetSegmentIndices uses the opposite
		// condition.
		if (this.HasCache)
		{
			return new int[1] { 3 };
		}
		return new int[0];
	}

	public override int[] GetSegmentIndices()
	{
		if (!this.HasCache)
		{
			return new int[1] { 3 };
		}
		return base.GetSegmentIndices();
	}

	public override List<PointList> GetStrokes()
	{
		List<PointList> list = new List<PointList>();
		// Builds the curve on demand if it was never generated; the result is a single stroke
		// cloned from curvePoints.
		if (this.curvePoints.Count == 0)
		{
			this.BuildCurve();
		}
		list.Add(this.curvePoints.Clone());
		return list;
	}

	public override List<List<Edge>> GetStrokeGroups()
	{
		List<List<Edge>> list = new List<List<Edge>>();
		List<Edge> edges = new List<Edge>();
		list.Add(edges);
		// Adds one edge per consecutive pair of samples, plus a closing edge from last to first
		// when isClosed.
		for (int i = 0; i < this.curvePoints.Count - 1; i++)
		{
			edges.Add(new Edge(VectorMath.ToPoint(this.curvePoints[i]), VectorMath.ToPoint(this.curvePoints[i + 1])));
		}
		if (this.isClosed)
		{
			edges.Add(new Edge(VectorMath.ToPoint(this.curvePoints.LastPoint()), VectorMath.ToPoint(this.curvePoints.FirstPoint())));
		}
		return list;
	}

	public override bool Finish()
	{
		// Needs at least two control points. Coinciding first and last points switch isClosed on.
		// base.IsClosed then follows the same rule as the IsClosed setter, before Refresh builds
		// the curve.
		if (this.Points.Count <= 1)
		{
			return false;
		}
		if (PathBuilder2.PointsEqual(this.Points[0], this.Points[this.Points.Count - 1], 974, 946))
		{
			this.isClosed = true;
		}
		if (this.isClosed)
		{
			base.IsClosed = false;
		}
		else if (PathBuilder2.PointsEqual(this.Points.FirstPoint(), this.Points.LastPoint(), 649, 757))
		{
			base.IsClosed = false;
		}
		else
		{
			base.IsClosed = true;
		}
		base.Finish();
		this.Refresh();
		return true;
	}

	protected override void Refresh()
	{
		base.NeedsUpdate = true;
		// Full rebuild: regenerate the samples, drop the old mesh, and create a new one only when
		// there are at least two vertices.
		this.BuildCurve();
		this.Context.RemoveMesh(this.Layers);
		ColoredVertex[] curveVertices = this.BuildCurveVertices();
		if (curveVertices.Length > 1)
		{
			this.Layers = this.Context.CreatePointMesh(curveVertices.Length, this.Context.Context.GetVertexFormat(), true);
			this.Context.SetVertexData(this.Layers, curveVertices);
			if (this.showControlPolygon)
			{
				// The polygon mesh gets one extra vertex when closed, matching
				// BuildControlVertices, which repeats Points[0].
				int controlVertexCount = this.Points.Count;
				if (this.isClosed)
				{
					controlVertexCount++;
				}
				this.Context.RemoveMesh(this.controlPolygonHandle);
				this.controlPolygonHandle = this.Context.CreatePointMesh(controlVertexCount, this.Context.Context.GetVertexFormat(), true);
				this.Context.SetVertexData(this.controlPolygonHandle, this.BuildControlVertices());
			}
		}
		// base.rotation is set to the summed polyline length of the samples; e.g. (0,0), (3,4),
		// (3,10) gives 5 + 6 = 11.
		base.rotation = 0.0;
		for (int i = 0; i < this.curvePoints.Count - 1; i++)
		{
			base.rotation += VectorMath.Distance(this.curvePoints[i], this.curvePoints[i + 1]);
		}
		base.Refresh();
	}

	protected override void UpdateLayout()
	{
		// Meshes are touched only when HasMatrix is set. A dirty item is rebuilt; otherwise the
		// existing vertices are re-sent, and a full Refresh runs if that call throws.
		if (this.HasMatrix)
		{
			if (this.IsDirty)
			{
				this.Refresh();
			}
			else
			{
				try
				{
					this.Context.SetIndexData(this.Layers, this.BuildCurveVertices());
				}
				catch (Exception)
				{
					this.Refresh();
				}
			}
			if (this.showControlPolygon)
			{
				this.Context.SetIndexData(this.controlPolygonHandle, this.BuildControlVertices());
			}
		}
		base.UpdateLayout();
	}

	private void BuildCurve()
	{
		// For a closed spline, Points[0] is appended before building and removed afterwards.
		// Points A, B, C are seen by the builder as A, B, C, A, and are A, B, C again on return.
		this.curvePoints.Clear();
		if (this.isClosed)
		{
			this.Points.Add(this.Points[0]);
		}
		// A SplineType outside these five cases leaves curvePoints empty.
		switch (this.splineType)
		{
		case SplineType.Bezier:
			this.BuildBezier();
			break;
		case SplineType.BSpline:
			this.BuildBSpline();
			break;
		case SplineType.CatmullRom:
			this.BuildCatmullRom();
			break;
		case SplineType.Lagrange:
			this.BuildLagrange();
			break;
		case SplineType.NaturalCubic:
			this.BuildNaturalCubic();
			break;
		}
		if (this.isClosed)
		{
			this.Points.RemoveAt(this.Points.Count - 1);
		}
		// Clearing IsDirty here lets UpdateLayout take its cheap path until the next edit.
		base.IsDirty = false;
	}

	private ColoredVertex[] BuildCurveVertices()
	{
		// Bounds are recomputed first when NeedsUpdate is set; every vertex takes CurrentColor.
		if (base.NeedsUpdate)
		{
			this.ComputeBoundsFor(this.curvePoints);
		}
		ColoredVertex[] vertices = new ColoredVertex[this.curvePoints.Count];
		for (int i = 0; i < this.curvePoints.Count; i++)
		{
			vertices[i] = new ColoredVertex(this.curvePoints[i], this.CurrentColor);
		}
		return vertices;
	}

	private ColoredVertex[] BuildControlVertices()
	{
		// Control vertices use AccentColor, with one extra vertex repeating Points[0] when closed.
		int vertexCount = this.Points.Count;
		if (this.isClosed)
		{
			vertexCount++;
		}
		ColoredVertex[] vertices = new ColoredVertex[vertexCount];
		for (int i = 0; i < this.Points.Count; i++)
		{
			vertices[i] = new ColoredVertex(this.Points[i], DrawingItem.AccentColor);
		}
		if (this.isClosed)
		{
			vertices[vertexCount - 1] = new ColoredVertex(this.Points[0], DrawingItem.AccentColor);
		}
		return vertices;
	}

	protected override void OnChildrenChanged()
	{
		// The first call creates one RingMarker per control point, tagged with its index for
		// OnPointChanged to read back. Later calls only update the markers when the camera zoom
		// differs from the stored Zoom.
		if (base.Handles.Count == 0)
		{
			RingMarker marker = null;
			for (int i = 0; i < this.Points.Count; i++)
			{
				marker = new RingMarker(this.Points[i], this.Context);
				marker.Tag(i);
				base.Handles.Add(marker);
			}
			return;
		}
		if (this.Zoom == this.Context.Context.GetCamera().GetZoom())
		{
			return;
		}
		this.Zoom = this.Context.Context.GetCamera().GetZoom();
		foreach (RingMarker item in base.Handles)
		{
			item.Update();
		}
	}

	protected override void ComputeBounds()
	{
		// CachedBounds is cleared before ComputeBounds3 so no stale bounds are reused.
		this.ComputeBoundsFor(this.curvePoints);
		base.CachedBounds = Rect.Empty;
		this.ComputeBounds3();
	}

	public override void Refresh2()
	{
		base.Refresh2();
		// Only a highlighted spline with a visible control polygon and a layer updates the
		// polygon's index range.
		if (!base.IsHighlighted)
		{
			return;
		}
		if (this.showControlPolygon)
		{
			if (this.Layer != null)
			{
				this.Context.SetIndexRange(this.controlPolygonHandle, this.Context.Context.GetIndex());
			}
		}
	}

	public override bool HitTest(Point3D point)
	{
		// Walks consecutive sample segments. A segment counts only if the point passes the coarse
		// IsNearSegment check with BaseScale and its exact distance is below AltScale; every
		// candidate distance is logged.
		if (this.curvePoints.Count <= 0)
		{
			return false;
		}
		Point3D pt = this.curvePoints.FirstPoint();
		for (int i = 1; i < this.curvePoints.Count; i++)
		{
			Point3D point3D = this.curvePoints[i];
			if (Tolerances.IsNearSegment(pt, point3D, point, DrawingItem.BaseScale))
			{
				double distance = Tolerances.DistanceToSegment(point, pt, point3D);
				Logger2.Write(new object[2] { distance, DrawingItem.AltScale });
				if (distance < DrawingItem.AltScale)
				{
					return true;
				}
			}
			pt = point3D;
		}
		return false;
	}

	public override void OnPointChanged(int index, Point3D delta)
	{
		// Here index is a handle index, and the handle's tag gives the control point. Only X and Y
		// of delta are applied; Z is kept.
		base.OnPointChanged(index, delta);
		int pointIndex = (int)base.Handles[index].Tag();
		Point3D point = this.Points[pointIndex];
		point.X = point.X + delta.X;
		point.Y = point.Y + delta.Y;
		this.Points[pointIndex] = point;
		base.Handles[index].SetPosition(point);
		base.IsDirty = true;
		this.UpdateLayout();
	}

	protected override void OnPointMoved(int index, Point3D point)
	{
		// Here index is a control point index; a handle is moved only if one exists at that
		// position.
		this.Points[index] = point;
		if (index < base.Handles.Count)
		{
			base.Handles[index].SetPosition(point);
		}
		base.IsDirty = true;
		this.UpdateLayout();
		base.OnPointMoved(index, point);
	}

	public override List<Point3D> GetPoints(int index)
	{
		// Returns every handle position except the one at index.
		List<Point3D> list = new List<Point3D>();
		int handleIndex = 0;
		foreach (RingMarker item in base.Handles)
		{
			if (handleIndex != index)
			{
				list.Add(item.GetPosition());
			}
			handleIndex++;
		}
		return list;
	}

	public override void Flip()
	{
		// Reverses the control point order into a new list (A, B, C becomes C, B, A) between the
		// invalidate and update notifications.
		this.OnInvalidated();
		PointList original = this.Points;
		this.Points = new PointList();
		for (int pointIndex = original.Count - 1; pointIndex >= 0; pointIndex--)
		{
			this.Points.Add(original[pointIndex]);
		}
		this.OnUpdated();
		base.Flip();
		this.Reset2();
	}

	private void BuildBezier()
	{
		// Each builder sets showControlPolygon before appending to curvePoints, which BuildCurve
		// has already cleared.
		this.showControlPolygon = true;
		this.curvePoints.AddRange(Tolerances.BezierPoints(this.Points));
	}

	private void BuildBSpline()
	{
		this.showControlPolygon = true;
		this.curvePoints.AddRange(Tolerances.BSplinePoints(this.Points));
	}

	private void BuildCatmullRom()
	{
		this.showControlPolygon = false;
		this.curvePoints.AddRange(Tolerances.CatmullRomPoints(this.Points));
	}

	private void BuildLagrange()
	{
		this.showControlPolygon = false;
		this.curvePoints.AddRange(Tolerances.LagrangePoints(this.Points));
	}

	private void BuildNaturalCubic()
	{
		this.showControlPolygon = false;
		this.curvePoints.AddRange(Tolerances.NaturalCubicPoints(this.Points));
	}

	protected override void OnRecordApplied(IPropertyBag bag)
	{
		// Reads elements until the depth falls below the starting depth. The points block is read
		// as nested elements until the depth falls below its own start, and each point is appended
		// to Points. Unnamed and unrecognized elements go to ReadId.
		int depth = bag.Depth();
		do
		{
			bag.Read();
			if (bag.NodeType() == RecordNodeType.Element)
			{
				string name = bag.Name();
				if (name == null)
				{
					this.ReadId(bag);
				}
				else if (ArcSegment.StringsEqual(name, StringDecoder.DecodeString6(224053867), 921, 1003))
				{
					this.splineType = (SplineType)bag.ReadInt();
				}
				else if (ArcSegment.StringsEqual(name, StringDecoder.DecryptString2(687115647), 802, 848))
				{
					this.isClosed = bag.ReadBool();
				}
				else if (ArcSegment.StringsEqual(name, StringDecoder.DecodeString2(1906432674), 151, 229))
				{
					int pointsDepth = bag.Depth();
					do
					{
						bag.Read();
						if (bag.Depth() >= pointsDepth)
						{
							Point3D point3D = bag.ReadPoint();
							this.Points.Add(point3D);
						}
					}
					while (bag.Depth() >= pointsDepth);
				}
				else
				{
					this.ReadId(bag);
				}
			}
		}
		while (bag.Depth() >= depth);
	}

	protected override void OnRecordRead(IPropertyBag bag)
	{
		// Writes the record: type as an int, the closed flag, then every control point inside one
		// element.
		bag.WriteValue(StringDecoder.DecodeString2(1906432732), (int)this.splineType);
		bag.WriteValue(StringDecoder.DecodeString3(1540053479), this.isClosed);
		bag.BeginElement(StringDecoder.DecodeString6(224054257));
		foreach (Point3D point3D in this.Points)
		{
			bag.WritePoint(point3D);
		}
		bag.EndElement();
	}

	protected override void OnLoadProperty(BinaryReader reader, string name, DrawingDocument document)
	{
		string a;
		// Handles one named property per call; null and unknown names are ignored, and points are
		// appended to the existing list.
		if ((a = name) != null)
		{
			if (ArcSegment.StringsEqual(a, StringDecoder.DecodeString4(1467998825), 286, 364))
			{
				this.splineType = (SplineType)Polyline3D.ReadInteger(reader, 652, 664);
			}
			else if (ArcSegment.StringsEqual(a, StringDecoder.DecryptString(1890623835), 924, 1006))
			{
				this.isClosed = reader.ReadBoolean();
			}
			else if (ArcSegment.StringsEqual(a, StringDecoder.DecodeString3(1540053391), 519, 629))
			{
				PathMath.ReadPoints(this.Points, reader);
			}
		}
	}

	protected override void OnSave(BinaryWriter writer)
	{
		// Writes the type and closed flag, then a label followed by the points.
		BinaryHelper.WriteInt(writer, StringDecoder.DecodeString3(1540053490), (int)this.splineType);
		BinaryHelper.WriteBool(writer, StringDecoder.DecryptString(1890623835), this.isClosed);
		RouteGenerator.WriteLabel(writer, StringDecoder.DecodeString4(1467999219), 941, 929);
		PathMath.WritePoints(this.Points, writer);
	}

	protected override bool CanAddPoint(Point3D offset)
	{
		// Shifts the sampled points in place by offset, leaving control points unmoved, then
		// recomputes bounds; always returns true.
		for (int i = 0; i < this.curvePoints.Count; i++)
		{
			Point3D point3D = this.curvePoints[i];
			this.curvePoints[i] = new Point3D(point3D.X + offset.X, point3D.Y + offset.Y, point3D.Z + offset.Z);
		}
		base.CachedBounds = Rect.Empty;
		this.ComputeBoundsFor(this.curvePoints);
		return true;
	}

	protected override bool CanTransform(Matrix3D matrix)
	{
		// Transforms the control points. With HasMatrix set, a curve under 10 samples is rebuilt;
		// longer ones have their samples transformed directly. Always returns false.
		for (int i = 0; i < this.Points.Count; i++)
		{
			this.Points[i] = Line2.TransformPoint(this.Points[i], matrix, 152, 231);
		}
		if (this.HasMatrix)
		{
			if (this.curvePoints.Count < 10)
			{
				this.Refresh();
			}
			else
			{
				for (int j = 0; j < this.curvePoints.Count; j++)
				{
					this.curvePoints[j] = Line2.TransformPoint(this.curvePoints[j], matrix, 981, 938);
				}
			}
			base.CachedBounds = Rect.Empty;
			this.ComputeBoundsFor(this.curvePoints);
		}
		return false;
	}

	public override bool BinaryIO(Point3D point)
	{
		// True if the point lies within DefaultSpacing of a sample, or if its distances to a
		// segment's two ends sum to within DefaultSpacing of the segment length. For example,
		// segment (0,0)-(4,0) and point (2,0) give 2 + 2 - 4 = 0.
		foreach (PointList current in this.GetStrokes())
		{
			for (int i = 0; i < current.Count - 1; i++)
			{
				if (VectorMath.Distance(current[i], point) < DrawingItem.DefaultSpacing)
				{
					return true;
				}
				if (VectorMath.Distance(current[i + 1], point) < DrawingItem.DefaultSpacing)
				{
					return true;
				}
				if (Math.Abs(VectorMath.Distance(current[i], current[i + 1]) - (VectorMath.Distance(point, current[i]) + VectorMath.Distance(point, current[i + 1]))) < DrawingItem.DefaultSpacing)
				{
					return true;
				}
			}
		}
		return false;
	}

	public override List<Point3D> GetIntersectionPoints(DrawingItem other)
	{
		// Intersects each linked segment with other, keeping only points that both shapes accept
		// through BinaryIO.
		List<DrawingItem> list = this.LinkSegments();
		List<Point3D> intersections = new List<Point3D>();
		foreach (DrawingItem item2 in list)
		{
			List<Point3D> segmentIntersections = item2.GetIntersectionPoints(other);
			foreach (Point3D item in segmentIntersections)
			{
				if (this.BinaryIO(item) && other.BinaryIO(item))
				{
					intersections.Add(item);
				}
			}
		}
		return intersections;
	}

	public override List<Point3D> GetEdgePoints(DrawingItem other, int end)
	{
		// Intersects the curve's end segment with other: end 0 uses the first segment (needs two
		// samples), end > 0 the last (needs three). Groups and text are left to the base
		// implementation.
		if (other.Transform == ElementKind.Group)
		{
			return base.GetIntersectionPoints(other);
		}
		if (other.Transform == ElementKind.Text)
		{
			return base.GetIntersectionPoints(other);
		}
		List<Point3D> list = new List<Point3D>();
		List<PointList> strokes = this.GetStrokes();
		if (strokes.Count != 1)
		{
			return list;
		}
		PointList stroke = strokes[0];
		if (other.Transform == ElementKind.Line)
		{
			if (stroke.Count > 1 && end == 0)
			{
				Line2 first = new Line2(stroke[0], stroke[1]);
				Line2 otherLine = new Line2(other.Points[0], other.Points[1]);
				list.Add(first.IntersectWith(otherLine));
			}
			if (stroke.Count > 2 && end > 0)
			{
				Line2 last = new Line2(stroke[stroke.Count - 2], stroke[stroke.Count - 1]);
				Line2 otherLine = new Line2(other.Points[0], other.Points[1]);
				list.Add(last.IntersectWith(otherLine));
			}
		}
		else if (other.Transform == ElementKind.Circle || other.Transform == ElementKind.Arc)
		{
			Point3D center = default(Point3D);
			double radius = 0.0;
			if (other.Transform == ElementKind.Circle)
			{
				center = ((CircleShape)other).GetCenter();
				radius = ((CircleShape)other).GetRadius();
			}
			else
			{
				center = ((ArcItem)other).Center;
				radius = ((ArcItem)other).Angle;
			}
			if (stroke.Count > 1 && end == 0)
			{
				Line2 first = new Line2(stroke[0], stroke[1]);
				list.AddRange(first.IntersectCircle(center, radius));
			}
			if (stroke.Count > 2 && end > 0)
			{
				Line2 last = new Line2(stroke[stroke.Count - 2], stroke[stroke.Count - 1]);
				list.AddRange(last.IntersectCircle(center, radius));
			}
		}
		else
		{
			// For any other shape, the end segment is tested against every segment of each of its
			// strokes, adding one result per pair.
			if (stroke.Count > 1 && end == 0)
			{
				Line2 first = new Line2(stroke[0], stroke[1]);
				foreach (PointList otherStroke in other.GetStrokes())
				{
					for (int i = 0; i < otherStroke.Count - 1; i++)
					{
						list.Add(first.IntersectWith(new Line2(otherStroke[i], otherStroke[i + 1])));
					}
				}
			}
			if (stroke.Count > 2 && end > 0)
			{
				Line2 last = new Line2(stroke[stroke.Count - 2], stroke[stroke.Count - 1]);
				foreach (PointList otherStroke in other.GetStrokes())
				{
					for (int i = 0; i < otherStroke.Count - 1; i++)
					{
						list.Add(last.IntersectWith(new Line2(otherStroke[i], otherStroke[i + 1])));
					}
				}
			}
		}
		return list;
	}

	public override List<DrawingItem> SplitAt(Point3D point, bool split = true)
	{
		// Splits the linked segments only when the point hits the curve and its projections onto
		// the first and last control-polygon legs lie farther than DefaultSpacing from the end
		// points; otherwise the base split runs.
		if (this.HitTest(point))
		{
			this.Points.FirstPoint();
			Point3D start = new Line2(this.Points[0], this.Points[1]).ProjectPoint(point);
			Point3D end = new Line2(this.Points[this.Points.Count - 2], this.Points[this.Points.Count - 1]).ProjectPoint(point);
			if (VectorMath.Distance(start, this.Points.FirstPoint()) > DrawingItem.DefaultSpacing && VectorMath.Distance(end, this.Points.LastPoint()) > DrawingItem.DefaultSpacing)
			{
				List<DrawingItem> list = this.LinkSegments();
				List<DrawingItem> pieces = new List<DrawingItem>();
				foreach (DrawingItem item in list)
				{
					pieces.AddRange(item.SplitAt(point, false));
				}
				return pieces;
			}
		}
		return base.SplitAt(point, true);
	}

	public override List<DrawingItem> AsList()
	{
		// Explodes the sampled curve into one LineItem per segment. When any exist, this item is
		// removed from its layer and that layer is assigned to each line before it is finished.
		List<DrawingItem> list = new List<DrawingItem>();
		List<PointList> strokes = this.GetStrokes();
		foreach (PointList item in strokes)
		{
			for (int i = 0; i < item.Count - 1; i++)
			{
				LineItem segment = new LineItem(StringDecoder.DecodeString(540082149), this.Context, true);
				segment.AddPoint(item[i]);
				segment.AddPoint(item[i + 1]);
				list.Add(segment);
			}
		}
		if (list.Count > 0)
		{
			ShapeGroup2 layer = this.Layer;
			layer.RemoveItem(this);
			foreach (DrawingItem item2 in list)
			{
				item2.Layer = layer;
				item2.Finish();
			}
		}
		return list;
	}

	protected override void RenderFallback(XGraphics gfx, double penWidth, TORVITRO.GraphicsUnit unit, double scale, Rect clip)
	{
		// Draws only when the bounds lie in or overlap the clip. A stroke whose first and last
		// page points coincide is drawn as a polygon, others as open lines.
		if (clip.Contains(base.Bounds) || clip.IntersectsWith(base.Bounds))
		{
			XPen pen = new XPen(XColor.FromArgb(base.StrokeColor.A, base.StrokeColor.R, base.StrokeColor.G, base.StrokeColor.B), penWidth);
			List<PointList> list = this.GetStrokes();
			if (list.Count > 0)
			{
				foreach (PointList item2 in list)
				{
					XPoint[] points = new XPoint[item2.Count];
					int pointIndex = 0;
					foreach (Point3D item in item2)
					{
						points[pointIndex++] = this.ToPageCoords(item.X, item.Y, unit, scale);
					}
					if (points[0] == points[points.Length - 1])
					{
						gfx.DrawPolygon(pen, points);
					}
					else
					{
						gfx.DrawLines(pen, points);
					}
				}
			}
		}
	}

	[SecuritySafeCritical]
	static SplineShape()
	{
		// Runs StringDecoder.Initialize once, before any member of the type is used.
		StringDecoder.Initialize();
	}

	internal static string SelectString(string text, string oldValue, string newValue, int key, int salt)
	{
		// Concatenates when salt XOR key is 123, replaces when it is 124, and returns null
		// otherwise.
		switch (salt ^ key)
		{
		case 123:
			return text + oldValue + newValue;
		case 124:
			return text.Replace(oldValue, newValue);
		default:
			return default(string);
		}
	}

	internal static Thread CurrentThread(int key, int salt)
	{
		// Returns the current thread only when salt XOR key is 87, otherwise null.
		if ((salt ^ key) == 87)
		{
			return Thread.CurrentThread;
		}
		return default(Thread);
	}

	internal static string[] GetFileNames(string path, int key, int salt)
	{
		// Lists the directory's files only when salt XOR key is 18, otherwise null.
		if ((salt ^ key) == 18)
		{
			return Directory.GetFiles(path);
		}
		return default(string[]);
	}

	internal static int GetVersionPart(Version version, int key, int salt)
	{
		// Returns Minor for 124, Major for 123 and 0 for any other salt XOR key.
		switch (salt ^ key)
		{
		case 124:
			return version.Minor;
		case 123:
			return version.Major;
		default:
			return default(int);
		}
	}
}

}
