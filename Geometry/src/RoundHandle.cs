/*
 * Models a circle as a center point and a radius, building a sampled outline from them that drives
 * rendering, hit testing, export and conversion to other shapes. Edits flow through TryUpdate,
 * SetPoint, CanTransform and the Radius setter, which change the center or radius and then call
 * RefreshIfNeeded or RefreshGeometry. Those rebuild the outline, upload one vertex per outline
 * point to the context's segment and store the summed segment lengths in RotationAngle.
 * IsInitialized picks between a full rebuild and a cheaper re-upload. OnChanged creates two
 * adorners (center and rightmost rim point) that SetPoint later moves by index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Media3D;
using TORVITRO;
using PdfSharp.Drawing;
using SlimDX.Direct3D9;

namespace Geometry
{
	public class RoundHandle : Shape2
	{
		/// <summary>
		/// Kept separately from Points, which hold only the center; attribute, serialization and
		/// transform code all read and write this field directly.
		/// </summary>
		private double radius;

		/// <summary>
		/// Cached sample points around the circle; empty until BuildOutline runs, and then reused
		/// by hit testing, vertex building and segment export.
		/// </summary>
		private PointList outline;

		public double Radius
		{
			get
			{
				return this.radius;
			}
			set
			{
				// An unchanged value returns early, so the GPU segment is not released and rebuilt
				// for nothing.
				if (value == this.radius)
				{
					return;
				}
				this.radius = value;
				if (base.Enabled)
				{
					// The old segment is released before RefreshGeometry allocates a new one.
					base.Context.ReleaseSegment(base.Brush);
					this.RefreshGeometry();
				}
			}
		}

		public Point3D Center
		{
			// Requires at least one point; the center is always Points[0].
			get
			{
				return this.Points[0];
			}
		}

		/// <summary>
		/// The bounding square spans 2r on each side; for center (10, 20) and radius 3 this gives
		/// Rect(7, 17, 6, 6).
		/// </summary>
		public override Rect ComputeBounds2()
		{
			Point3D point3D = this.Points.FirstPoint();
			double left = point3D.X - this.radius;
			Point3D point3D2 = this.Points.FirstPoint();
			return new Rect(left, point3D2.Y - this.radius, this.radius * 2.0, this.radius * 2.0);
		}

		/// <summary>
		/// Takes a fresh index from the device, marks the layout as a circle and starts with an
		/// empty outline. A label equal to the stored default string is replaced by localized text
		/// plus the next number from LayoutBase.
		/// </summary>
		public RoundHandle(string name, GeometryManager manager, bool initialize = true) : base(name, manager, initialize)
		{
			base.Index = manager.Device().NextIndex();
			base.LayoutState = ShapeKind.Circle;
			base.HoveredFlag = false;
			this.outline = new PointList();
			if (base.Label == StringDecoder.ResolveString2(2082973737))
			{
				base.Label = Localizer.ResourceLookup.GetString(StringDecoder.DecryptString(65597071)) + StringDecoder.DecryptString(65597236) + LayoutBase.NextNumber().ToString();
			}
		}

		/// <summary>
		/// Copies the radius into the new instance; the caller is expected to supply the points.
		/// </summary>
		protected override object CreateInstance(bool initialize = true)
		{
			return new RoundHandle(StringDecoder.DecodeString(1266591437), base.Context, initialize)
			{
				radius = this.radius
			};
		}

		protected override void OnCopied(Shape2 source)
		{
			if (source is RoundHandle)
			{
				RoundHandle roundHandle = (RoundHandle)source;
				this.radius = roundHandle.radius;
			}
		}

		protected override Shape2 CreateSnapshot()
		{
			return new RoundHandle(StringDecoder.Decode(1825513560), base.Context, true);
		}

		/// <summary>
		/// Index order matches GetAttribute: 0 center X, 1 center Y, 2 diameter, 3 radius, 4
		/// selected flag, 5 color. X and Y edits reset Z to 0.
		/// </summary>
		public override bool TryUpdate(int index, object value)
		{
			switch (index)
			{
			case 0:
				this.Points[0] = new Point3D(ValueConverter2.ToDouble(value, this.Points[0].X), this.Points[0].Y, 0.0);
				break;
			case 1:
				this.Points[0] = new Point3D(this.Points[0].X, ValueConverter2.ToDouble(value, this.Points[0].Y), 0.0);
				break;
			case 2:
			{
				double previous = this.radius;
				// The input is a diameter and falls back to the current diameter, so a value of 10
				// gives radius 5 and -6 gives radius 3.
				this.radius = Math.Abs(ValueConverter2.ToDouble(value, this.radius * 2.0) / 2.0);
				// A zero result restores the previous radius, so the circle never collapses to a
				// point.
				if (this.radius == 0.0)
				{
					this.radius = previous;
				}
				break;
			}
			case 3:
			{
				double previous = this.radius;
				// Same rule as case 2, but the value is taken as the radius itself.
				this.radius = Math.Abs(ValueConverter2.ToDouble(value, this.radius));
				if (this.radius == 0.0)
				{
					this.radius = previous;
				}
				break;
			}
			case 4:
				// Case 4 always returns false and skips the common tail, so IsInitialized is not
				// set and base.TryUpdate is not called for it.
				if (base.IsSelected == (bool)value)
				{
					return false;
				}
				if (base.Enabled)
				{
					this.OnRendered();
				}
				base.IsSelected = (bool)value;
				if (this.Renderer() != null)
				{
					// The color is reset from the owning renderer group whenever one exists.
					base.FillColor2 = this.Renderer().GetColor();
				}
				if (base.Enabled)
				{
					this.OnChanged(EventArgs.Empty);
					this.RefreshIfNeeded();
				}
				return false;
			case 5:
				if (Validator.ColorsDiffer(DelegateRemover.ToColor(value), base.FillColor2, 428, 435))
				{
					if (base.Enabled)
					{
						this.OnRendered();
					}
					base.FillColor2 = DelegateRemover.ToColor(value);
					if (base.Enabled)
					{
						this.OnChanged(EventArgs.Empty);
						this.RefreshIfNeeded();
					}
				}
				break;
			}
			// Setting IsInitialized makes the next RefreshIfNeeded do a full geometry rebuild
			// instead of a plain re-upload.
			base.IsInitialized = true;
			base.TryUpdate(index, value);
			return true;
		}

		public override object GetAttribute(int index)
		{
			switch (index)
			{
			case 0:
				return this.Points.FirstPoint().X;
			case 1:
				return this.Points.FirstPoint().Y;
			case 2:
				return this.radius * 2.0;
			case 3:
				return this.radius;
			case 4:
				return base.IsSelected;
			case 5:
				return base.FillColor2;
			default:
				return null;
			}
		}

		public override string GetLabel(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.ResolveString3(1195820028);
			case 1:
				return StringDecoder.DecodeString2(673209630);
			case 2:
				return StringDecoder.DecodeString4(877434319);
			case 3:
				return StringDecoder.DecodeString5(1122166540);
			case 4:
				return StringDecoder.DecodeString3(1419167346);
			case 5:
				return StringDecoder.ResolveString3(1195819531);
			default:
				return StringDecoder.DecodeString2(673209530);
			}
		}

		/// <summary>
		/// Matches the six indices handled by TryUpdate, GetAttribute and GetLabel.
		/// </summary>
		public override int GetCount()
		{
			return 6;
		}

		/// <summary>
		/// When selected, only attribute 5 (the color) is returned here; GetFaceIndices below does
		/// the reverse.
		/// </summary>
		public override int[] GetOutlineIndices()
		{
			if (base.IsSelected)
			{
				int[] result = new int[1];
				result[0] = 5;
				return result;
			}
			return base.GetOutlineIndices();
		}

		public override int[] GetFaceIndices()
		{
			if (base.IsSelected)
			{
				return base.GetFaceIndices();
			}
			int[] result = new int[1];
			result[0] = 5;
			return result;
		}

		/// <summary>
		/// Builds the outline lazily on first use and returns outline.Copy() rather than the cached
		/// list.
		/// </summary>
		public override List<PointList> GetSegments()
		{
			List<PointList> list = new List<PointList>();
			if (this.outline.Count == 0)
			{
				this.BuildOutline();
			}
			list.Add(this.outline.Copy());
			return list;
		}

		/// <summary>
		/// One full-circle arc that starts and ends at the rightmost rim point; for center (0, 0)
		/// and radius 2 both ends are (2, 0).
		/// </summary>
		public override List<List<PathSegment>> GetPolylines()
		{
			List<List<PathSegment>> list = new List<List<PathSegment>>();
			List<PathSegment> circlePath = new List<PathSegment>();
			list.Add(circlePath);
			System.Windows.Point item = new System.Windows.Point(this.Points[0].X + this.radius, this.Points[0].Y);
			circlePath.Add(new CircularArc(item, item, PointMath.ToPoint(this.Points[0]), false));
			return list;
		}

		/// <summary>
		/// Projects a point radially onto the circle: with center (0, 0), radius 5 and input (10,
		/// 0), the angle is 0 and the result is (5, 0).
		/// </summary>
		public override Point3D Transform(Point3D point)
		{
			double angle = PointMath.Angle(this.Points[0], point);
			return PointMath.Polar(this.Points[0], angle, this.radius);
		}

		/// <summary>
		/// Needs a second point; the radius becomes the distance from the center to Points[1].
		/// </summary>
		public void UpdateRadius()
		{
			this.radius = PointMath.Distance(this.Points[0], this.Points[1]);
		}

		protected override void RefreshGeometry()
		{
			// RedrawPending makes BuildVertices recompute the bounds from the new radius.
			base.RedrawPending = true;
			this.BuildOutline();
			base.Context.ReleaseSegment(base.Brush);
			ColoredVertex[] vertices = this.BuildVertices();
			// The vertex segment is sized to the new outline count, which is why the old segment
			// must be released first.
			base.Brush = base.Context.CreateVertexSegment(vertices.Length, base.Context.Device().VertexFormat(), true);
			base.Context.UploadData<ColoredVertex>(base.Brush, vertices);
			base.RotationAngle = 0.0;
			// RotationAngle receives the summed length of the outline polyline, not an angle.
			for (int i = 0; i < this.outline.Count - 1; i++)
			{
				base.RotationAngle += PointMath.Distance(this.outline[i], this.outline[i + 1]);
			}
			base.RefreshGeometry();
		}

		/// <summary>
		/// With IsInitialized set, the geometry is fully rebuilt. Otherwise the vertices are
		/// re-uploaded into the existing segment, and any failure there falls back to a full
		/// rebuild. BuildOutline clears IsInitialized, so after one rebuild later calls take the
		/// cheaper path until an edit sets the flag again.
		/// </summary>
		protected override void RefreshIfNeeded()
		{
			if (base.Enabled)
			{
				if (base.IsInitialized)
				{
					this.RefreshGeometry();
				}
				else
				{
					try
					{
						base.Context.UploadNonEmpty<ColoredVertex>(base.Brush, this.BuildVertices());
					}
					catch
					{
						this.RefreshGeometry();
					}
				}
				base.RotationAngle = 0.0;
				for (int i = 0; i < this.outline.Count - 1; i++)
				{
					base.RotationAngle += PointMath.Distance(this.outline[i], this.outline[i + 1]);
				}
			}
			base.RefreshIfNeeded();
		}

		/// <summary>
		/// Samples the circle from the point at angle 0 around the center at the default depth, and
		/// drops Z to 0 for every sample.
		/// </summary>
		private void BuildOutline()
		{
			Point3D center = this.Points.FirstPoint();
			Point3D start = PointMath.Polar(center, 0.0, this.radius);
			List<double[]> collection = CurveMath.CirclePoints(start.X, start.Y, start.Z, center.X, center.Y, Shape2.DefaultDepth());
			this.outline.Clear();
			foreach (double[] current in collection)
			{
				this.outline.Add(new Point3D(current[0], current[1], 0.0));
			}
			// Clearing the flag makes the next RefreshIfNeeded re-upload instead of rebuilding.
			base.IsInitialized = false;
		}

		/// <summary>
		/// Produces exactly one vertex per outline point, so the result is empty if the outline is
		/// empty.
		/// </summary>
		private ColoredVertex[] BuildVertices()
		{
			if (base.RedrawPending)
			{
				Point3D point3D = this.Points.FirstPoint();
				Point3D point3D2 = this.Points.FirstPoint();
				base.Bounds = new Rect(point3D.X - this.radius, point3D2.Y - this.radius, this.radius * 2.0, this.radius * 2.0);
				this.UpdateBounds();
			}
			ColoredVertex[] vertices = new ColoredVertex[this.outline.Count];
			for (int i = 0; i < this.outline.Count; i++)
			{
				vertices[i] = new ColoredVertex(this.outline[i], base.FillColor);
			}
			return vertices;
		}

		/// <summary>
		/// On the first call this adds two adorners, the center and the rim point at angle 0, which
		/// become Annotations[0] and [1] for SetPoint. Later calls refresh them only when the view
		/// scale differs from the cached ScaleFactor.
		/// </summary>
		protected override void OnChanged()
		{
			if (base.Annotations.Count == 0)
			{
				base.Annotations.Add(new ResizeAdorner(this.Points.FirstPoint(), base.Context));
				base.Annotations.Add(new ResizeAdorner(PointMath.Polar(this.Points.FirstPoint(), 0.0, this.radius), base.Context));
				return;
			}
			if (base.ScaleFactor == base.Context.Device().View().Scale())
			{
				return;
			}
			base.ScaleFactor = base.Context.Device().View().Scale();
			foreach (ResizeAdorner adorner in base.Annotations)
			{
				adorner.Refresh();
			}
		}

		/// <summary>
		/// Each outline segment counts as a hit when the distances from the point to its two ends
		/// add up to the segment length within DefaultMargin; a point at the middle of a segment of
		/// length 2 adds up to exactly 2. Failing that, the base nearest-point search decides.
		/// </summary>
		public override bool HitTest(Point3D point)
		{
			if (this.outline.Count > 0)
			{
				Point3D previous = this.outline.FirstPoint();
				for (int i = 1; i < this.outline.Count; i++)
				{
					Point3D current = this.outline[i];
					if (Math.Abs(PointMath.Distance(previous, current) - (PointMath.Distance(point, previous) + PointMath.Distance(point, current))) < Shape2.DefaultMargin)
					{
						return true;
					}
					previous = current;
				}
			}
			return this.FindNearestIndex(point) > -1;
		}

		protected override void ComputeBounds()
		{
			Point3D point3D = this.Points.FirstPoint();
			Point3D point3D2 = this.Points.FirstPoint();
			base.Bounds = new Rect(point3D.X - this.radius, point3D2.Y - this.radius, this.radius * 2.0, this.radius * 2.0);
			base.ClipRect = Rect.Empty;
			this.UpdateBounds();
		}

		/// <summary>
		/// Index 1 is treated as a drag of the rim handle: point.X is a delta added to the radius,
		/// and the drag is applied only if the result stays positive. With radius 5, -2 gives 3 and
		/// -6 is ignored. Index 0 adds point.X and point.Y to the center and moves both adorners.
		/// Both paths need the two adorners created by OnChanged.
		/// </summary>
		public override void SetPoint(int index, Point3D point)
		{
			base.SetPoint(index, point);
			if (index == 1)
			{
				if (this.radius + point.X > 0.0)
				{
					this.radius += point.X;
					base.Annotations[index].SetOrigin(PointMath.Polar(this.Points.FirstPoint(), 0.0, this.radius));
					base.IsInitialized = true;
					this.RefreshIfNeeded();
				}
			}
			else if (index == 0)
			{
				this.Points[0] = new Point3D(this.Points[0].X + point.X, this.Points[0].Y + point.Y, 0.0);
				base.Annotations[0].SetOrigin(this.Points[0]);
				base.Annotations[1].SetOrigin(PointMath.Polar(this.Points.FirstPoint(), 0.0, this.radius));
				base.IsInitialized = true;
				this.RefreshIfNeeded();
			}
		}

		protected override void OnPointChanged(int index, Point3D point)
		{
			if (index == 0 && ScriptEditorControl.ArePointsEqual(point, this.Points.FirstPoint(), 308, 345))
			{
				// The center is replaced only when the helper returns true for the new point and
				// the current center; the base handler runs in either case.
				this.Points[0] = point;
				base.IsInitialized = true;
				this.RefreshIfNeeded();
			}
			base.OnPointChanged(index, point);
		}

		/// <summary>
		/// Only index -1 yields points: the center followed by the rim points at 90, -90, 180 and 0
		/// degrees. Any other index gives an empty list.
		/// </summary>
		public override List<Point3D> GetPoints(int index)
		{
			List<Point3D> list = new List<Point3D>();
			if (index == -1)
			{
				list.Add(this.Points.FirstPoint());
				list.Add(PointMath.Polar(this.Points.FirstPoint(), 90.0, this.radius));
				list.Add(PointMath.Polar(this.Points.FirstPoint(), -90.0, this.radius));
				list.Add(PointMath.Polar(this.Points.FirstPoint(), 180.0, this.radius));
				list.Add(PointMath.Polar(this.Points.FirstPoint(), 0.0, this.radius));
			}
			return list;
		}

		/// <summary>
		/// Reads child elements until the archive depth drops below where it started. Center
		/// elements append to Points, radius elements set the radius, and any other element goes to
		/// LoadIndex.
		/// </summary>
		protected override void OnBeforeLoad(Archive archive)
		{
			int depth = archive.Depth();
			do
			{
				archive.Read();
				if (archive.NodeType() == ArchiveNodeType.Element)
				{
					string name = archive.Name();
					if (name == StringDecoder.ResolveString2(2082974103))
					{
						this.Points.Add(archive.ReadPoint());
					}
					else if (name == StringDecoder.ResolveString3(1195819560))
					{
						this.radius = archive.ReadDouble();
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
		/// Writes the center and radius to the archive.
		/// </summary>
		protected override void OnAfterLoad(Archive archive)
		{
			archive.Write(StringDecoder.DecodeString2(673209495), this.Center);
			archive.Write(StringDecoder.DecodeString5(1122166569), this.radius);
		}

		/// <summary>
		/// Binary counterpart of the archive reader: one key appends a center point and another
		/// sets the radius; other keys are ignored.
		/// </summary>
		protected override void ReadExtra(BinaryReader reader, string key, DrillDocument document)
		{
			if (key == StringDecoder.DecodeString4(877434314))
			{
				this.Points.Add(PointSerializer.ReadPoint(reader));
			}
			else if (key == StringDecoder.DecryptString(65597300))
			{
				this.radius = reader.ReadDouble();
			}
		}

		/// <summary>
		/// Writes the center and radius under keys matching those read in ReadExtra.
		/// </summary>
		protected override void OnSave(BinaryWriter writer)
		{
			PointSerializer.WritePoint(writer, StringDecoder.DecodeString5(1122166621), this.Center);
			PointSerializer.WriteDouble(writer, StringDecoder.DecryptString(65597300), this.radius);
		}

		/// <summary>
		/// Shifts only the cached outline by the offset and then rebuilds the bounds. Center
		/// coordinates within 1e-9 of zero are snapped to exactly 0.
		/// </summary>
		protected override bool CanAddPoint(Point3D offset)
		{
			for (int i = 0; i < this.outline.Count; i++)
			{
				Point3D point = this.outline[i];
				this.outline[i] = new Point3D(point.X + offset.X, point.Y + offset.Y, point.Z + offset.Z);
			}
			if (Math.Abs(this.Points[0].X) < 1E-09)
			{
				this.Points[0] = new Point3D(0.0, this.Points[0].Y, 0.0);
			}
			if (Math.Abs(this.Points[0].Y) < 1E-09)
			{
				this.Points[0] = new Point3D(this.Points[0].X, 0.0, 0.0);
			}
			this.ComputeBounds();
			return true;
		}

		/// <summary>
		/// Transforms every point and derives the new radius from the transformed horizontal radius
		/// vector. Under a uniform scale of 2, a radius of 5 becomes 10.
		/// </summary>
		protected override bool CanTransform(Matrix3D matrix)
		{
			for (int i = 0; i < this.Points.Count; i++)
			{
				this.Points[i] = StringExtensions.TransformPoint(this.Points[i], matrix, 98, 95);
			}
			Point3D center = this.Center;
			this.radius = PointMath.Distance(StringExtensions.TransformPoint(center, matrix, 60, 1), StringExtensions.TransformPoint(new Point3D(center.X + this.radius, center.Y, 0.0), matrix, 280, 293));
			// An outline with fewer than 10 samples is regenerated; a longer one is transformed
			// point by point.
			if (this.outline.Count < 10)
			{
				this.RefreshGeometry();
			}
			else
			{
				for (int j = 0; j < this.outline.Count; j++)
				{
					this.outline[j] = StringExtensions.TransformPoint(this.outline[j], matrix, 611, 606);
				}
			}
			if (Math.Abs(this.Points[0].X) < 1E-09)
			{
				this.Points[0] = new Point3D(0.0, this.Points[0].Y, 0.0);
			}
			if (Math.Abs(this.Points[0].Y) < 1E-09)
			{
				this.Points[0] = new Point3D(this.Points[0].X, 0.0, 0.0);
			}
			base.ClipRect = Rect.Empty;
			this.ComputeBounds();
			// Returns false after the bounds have been recomputed.
			return false;
		}

		/// <summary>
		/// Tests closeness to the rim, not whether the point is inside the disc: with center (0, 0)
		/// and radius 5, (3, 4) is at distance 5 and matches.
		/// </summary>
		public override bool Contains(Point3D point)
		{
			return Math.Abs(PointMath.Distance(this.Points[0], point) - this.radius) < Shape2.DefaultSpacing;
		}

		public override List<Point3D> GetSnapPoints(Shape2 other)
		{
			// Assumes any shape whose layout is Circle is a RoundHandle; other shapes are asked to
			// compute the snap points from their side.
			if (other.Layout() == ShapeKind.Circle)
			{
				return new List<Point3D>(CurveMath.IntersectCircles(this.Center, this.radius, (other as RoundHandle).Center, (other as RoundHandle).radius));
			}
			return other.GetSnapPoints(this);
		}

		/// <summary>
		/// On a hit, returns a new committed arc of the same radius that starts and ends at the rim
		/// point in the direction of the hit point, with the center as its middle point.
		/// </summary>
		public override List<Shape2> FindShapesAt(Point3D point, bool recursive = true)
		{
			if (this.HitTest(point))
			{
				Point3D arcPoint = PointMath.Polar(this.Center, PointMath.Angle(this.Center, point), this.radius);
				ArcShape3 arc = new ArcShape3(StringDecoder.DecodeString(1266591437), base.Context, true);
				arc.Radius = this.radius;
				arc.AddPoint(arcPoint);
				arc.AddPoint(this.Points[0]);
				arc.AddPoint(arcPoint);
				arc.Commit();
				List<Shape2> list = new List<Shape2>();
				list.Add(arc);
				return list;
			}
			return base.FindShapesAt(point, true);
		}

		/// <summary>
		/// Splits each segment into straight lines, so n outline points give n-1 lines. If any
		/// lines were made, this shape is removed from its renderer group and each line is attached
		/// to that group and committed, so Renderer() must not be null then.
		/// </summary>
		public override List<Shape2> AsList()
		{
			List<Shape2> list = new List<Shape2>();
			List<PointList> segments = this.GetSegments();
			foreach (PointList segment in segments)
			{
				for (int i = 0; i < segment.Count - 1; i++)
				{
					AngledLine line = new AngledLine(StringDecoder.DecodeString5(1122166639), base.Context, true);
					line.AddPoint(segment[i]);
					line.AddPoint(segment[i + 1]);
					list.Add(line);
				}
			}
			if (list.Count > 0)
			{
				ElementGroup group = this.Renderer();
				group.RemoveElement(this);
				foreach (Shape2 shape in list)
				{
					shape.Renderer(group);
					shape.Commit();
				}
			}
			return list;
		}

		/// <summary>
		/// Skips drawing unless the clip rectangle contains or intersects the bounds. The pen color
		/// is built from the FillColor2 channels.
		/// </summary>
		protected override void DrawFallback(XGraphics graphics, double penWidth, GraphicsUnit unit, double scale, Rect clip)
		{
			if (!GraphLayer.RectContains(ref clip, base.Bounds, 747, 726) && !ActionPanel.RectsIntersect(ref clip, base.Bounds, 119, 123))
			{
				return;
			}
			XPen xpen = new XPen(ColorFactory.FromArgb(EditorOptions.GetColorChannel(ref this.FillColor2, 257, 339), LogViewer.GetRedChannel(ref this.FillColor2, 815, 801), EditorOptions.GetColorChannel(ref this.FillColor2, 898, 977), RootFinder.GetBlue(ref this.FillColor2, 78, 39), 646, 705), penWidth);
			// Y is flipped against the page height, converted into the shape's units by scale,
			// because XGraphics measures Y downward from the top of the page.
			Point3D point3D = new Point3D(this.Points[0].X, this.FromPoints(PrinterPropertyAdapter.ComputePageSize(graphics, 18, 76).Height / scale, unit) - this.Points[0].Y, 0.0);
			// Draws the ellipse from its bounding square, converting each value to points.
			graphics.DrawEllipse(xpen, this.ToPoints(point3D.X - this.radius, unit), this.ToPoints(point3D.Y - this.radius, unit), this.ToPoints(this.radius * 2.0, unit), this.ToPoints(this.radius * 2.0, unit));
		}

		/// <summary>
		/// Applies the offset through Matrix.Translate on the caller's matrix, which is passed by
		/// reference.
		/// </summary>
		internal static void ApplyTranslate(ref System.Windows.Media.Matrix matrix, double offsetX, double offsetY, int key1, int key2)
		{
			matrix.Translate(offsetX, offsetY);
		}

		/// <summary>
		/// Returns whatever the script's Method call returns for the target, method name and
		/// arguments.
		/// </summary>
		internal static object InvokeScript(TORVITRO.Script.Script script, object target, string methodName, object[] arguments, int key1, int key2)
		{
			return script.Method(target, methodName, arguments);
		}

		/// <summary>
		/// Memory from Marshal.AllocHGlobal stays allocated until the caller releases it with
		/// Marshal.FreeHGlobal.
		/// </summary>
		internal static IntPtr AllocateBuffer(int size, int key1, int key2)
		{
			return Marshal.AllocHGlobal(size);
		}

		/// <summary>
		/// Sets the back-buffer format on the supplied present parameters.
		/// </summary>
		internal static void SetBackBufferFormat(PresentParameters parameters, Format format, int key1, int key2)
		{
			parameters.BackBufferFormat = format;
		}
	}
}
