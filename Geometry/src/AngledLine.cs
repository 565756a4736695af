/*
 * Models a two-point straight line segment as a drawable, editable and persistable shape.
 * Points[0] and Points[1] are its endpoints, also read as GetFirst and GetLast. An indexed
 * property table lets callers read and set coordinates, length, angle, selection and colour:
 * GetCount, GetLabel, GetAttribute and TryUpdate share the same index numbers. Edits to the points
 * are bracketed by OnRendered and OnChanged, then the vertex buffer in Brush is reuploaded through
 * RefreshIfNeeded, and RefreshGeometry rebuilds it when needed. Hit testing, snapping, splitting,
 * PDF drawing and archive or binary save and load all work from the two endpoints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;
using TORVITRO;
using PdfSharp.Drawing;

namespace Geometry
{
	public class AngledLine : Shape2
	{
		public AngledLine(string name, GeometryManager manager, bool register = true) : base(name, manager, register)
		{
			// Takes a fresh index from the device and marks the shape as a line. A label equal to
			// the string GetLabel returns by default is replaced with a translated prefix, a
			// separator and the next id from LayoutBase.
			this.Index = manager.Device().NextIndex();
			this.LayoutState = ShapeKind.Line;
			this.HoveredFlag = true;
			if (this.Label == StringDecoder.DecodeString4(877434034))
			{
				this.Label = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819909)) + StringDecoder.ResolveString3(1195819547) + LayoutBase.NextId().ToString();
			}
		}

		/// <summary>
		/// Builds a blank line with a fixed name on the same context, so clone-style callers can
		/// fill in points afterwards. Registration is passed through.
		/// </summary>
		protected override object CreateInstance(bool register = true)
		{
			AngledLine line = new AngledLine(StringDecoder.ResolveString2(2082973737), this.Context, register);
			return line;
		}

		/// <summary>
		/// Unlike CreateInstance, always registers the new line.
		/// </summary>
		protected override Shape2 CreateSnapshot()
		{
			return new AngledLine(StringDecoder.DecodeString5(1122166639), this.Context, true);
		}

		public Point3D Midpoint()
		{
			Point3D middle = PointMath.Midpoint(this.Points.GetFirst(), this.Points.GetLast());
			return middle;
		}

		/// <summary>
		/// Reports the angle mirrored as 360 minus PointMath.Angle, and folds 360 back to 0. For
		/// example, a raw angle of 90 reports 270, and a raw angle of 0 would give 360, which
		/// becomes 0.
		/// </summary>
		private double GetAngle()
		{
			double angle = 360.0 - PointMath.Angle(this.Points.GetFirst(), this.Points.GetLast());
			if (angle == 360.0)
			{
				angle = 0.0;
			}
			return angle;
		}

		private double GetLength()
		{
			double length = PointMath.Distance(this.Points[0], this.Points[1]);
			return length;
		}

		/// <summary>
		/// Index 0-3 are the endpoint X/Y values, 4 is length, 5 is angle, 6-7 are whole points, 8
		/// is selection and 9 is colour. Each numeric case passes the current value as the
		/// conversion fallback and only writes when the result differs. New points get Z = 0.
		/// </summary>
		public override bool TryUpdate(int index, object value)
		{
			switch (index)
			{
				case 0:
				{
					double x = LayoutBase.ToDouble(value, this.Points[0].X);
					if (x != this.Points[0].X)
					{
						Point3D point = new Point3D(x, this.Points[0].Y, 0.0);
						if (point != this.Points[0])
						{
							// OnRendered runs before the point is replaced and OnChanged after it,
							// so listeners see the state both before and after the edit.
							this.OnRendered();
							this.Points[0] = point;
							this.OnChanged(EventArgs.Empty);
						}
					}
					break;
				}
				case 1:
				{
					double y = LayoutBase.ToDouble(value, this.Points[0].Y);
					if (y != this.Points[0].Y)
					{
						Point3D point = new Point3D(this.Points[0].X, y, 0.0);
						if (point != this.Points[0])
						{
							this.OnRendered();
							this.Points[0] = point;
							this.OnChanged(EventArgs.Empty);
						}
					}
					break;
				}
				case 2:
				{
					double x = LayoutBase.ToDouble(value, this.Points[1].X);
					if (x != this.Points[1].X)
					{
						Point3D point = new Point3D(x, this.Points[1].Y, 0.0);
						if (point != this.Points[1])
						{
							this.OnRendered();
							this.Points[1] = point;
							this.OnChanged(EventArgs.Empty);
						}
					}
					break;
				}
				case 3:
				{
					double y = LayoutBase.ToDouble(value, this.Points[1].Y);
					if (y != this.Points[1].Y)
					{
						Point3D point = new Point3D(this.Points[1].X, y, 0.0);
						if (point != this.Points[1])
						{
							this.OnRendered();
							this.Points[1] = point;
							this.OnChanged(EventArgs.Empty);
						}
					}
					break;
				}
				case 4:
				{
					// Keeps the first point and the current direction, and moves only the second
					// point to the requested distance.
					double length = LayoutBase.ToDouble(value, this.GetLength());
					if (this.GetLength() != length)
					{
						Point3D point = PointMath.PolarPoint(this.Points.GetFirst(), PointMath.Angle(this.Points.GetFirst(), this.Points.GetLast()), length);
						if (point != this.Points[1])
						{
							this.OnRendered();
							this.Points[1] = point;
							this.OnChanged(EventArgs.Empty);
						}
					}
					break;
				}
				case 5:
				{
					// The user sees the mirrored angle from GetAngle, so it is mirrored back
					// before PolarPoint. Entering 90 places the second point at raw angle 270,
					// keeping the current length.
					double angle = LayoutBase.ToDouble(value, this.GetAngle());
					if (angle != this.GetAngle())
					{
						if (angle == 360.0)
						{
							angle = 0.0;
						}
						Point3D point = PointMath.PolarPoint(this.Points.GetFirst(), 360.0 - angle, PointMath.Distance(this.Points.GetFirst(), this.Points.GetLast()));
						if (point != this.Points[1])
						{
							this.OnRendered();
							this.Points[1] = point;
							this.OnChanged(EventArgs.Empty);
						}
					}
					break;
				}
				case 6:
					// Each point case falls back to its own current point when the value cannot
					// be converted.
					this.ApplyPointOffset(0, ValueConverter2.ToPoint(value, this.Points[0]));
					break;
				case 7:
					this.ApplyPointOffset(1, ValueConverter2.ToPoint(value, this.Points[1]));
					break;
				case 8:
					// The cast throws if the value is not a bool. This case returns false on both
					// paths and never reaches base.TryUpdate.
					if (this.IsSelected == (bool)value)
					{
						return false;
					}
					if (this.Enabled)
					{
						this.OnRendered();
					}
					this.IsSelected = (bool)value;
					if (this.Renderer() != null)
					{
						// Selecting or deselecting picks up the renderer's colour when a renderer
						// exists.
						this.FillColor2 = this.Renderer().GetColor();
					}
					if (this.Enabled)
					{
						this.OnChanged(EventArgs.Empty);
						this.RefreshIfNeeded();
					}
					return false;
				case 9:
					if (DelegateRemover.ToColor(value) != this.FillColor2)
					{
						if (this.Enabled)
						{
							this.OnRendered();
						}
						this.FillColor2 = DelegateRemover.ToColor(value);
						if (this.Enabled)
						{
							this.OnChanged(EventArgs.Empty);
							this.RefreshIfNeeded();
						}
					}
					break;
			}
			// Every case except 8 falls through to the base class and reports true, even when
			// nothing changed.
			base.TryUpdate(index, value);
			return true;
		}

		/// <summary>
		/// Indices 6 and 7 and any unknown index return null.
		/// </summary>
		public override object GetAttribute(int index)
		{
			switch (index)
			{
				case 0:
					return this.Points.GetFirst().X;
				case 1:
					return this.Points.GetFirst().Y;
				case 2:
					return this.Points.GetLast().X;
				case 3:
					return this.Points.GetLast().Y;
				case 4:
					return PointMath.Distance(this.Points.GetFirst(), this.Points.GetLast());
				case 5:
					return this.GetAngle();
				case 8:
					return this.IsSelected;
				case 9:
					return this.FillColor2;
				default:
					return null;
			}
		}

		/// <summary>
		/// Indices 6 and 7 fall into the default label.
		/// </summary>
		public override string GetLabel(int index)
		{
			switch (index)
			{
				case 0:
					return StringDecoder.DecodeString3(1419167698);
				case 1:
					return StringDecoder.ResolveString3(1195819908);
				case 2:
					return StringDecoder.DecodeString2(673209623);
				case 3:
					return StringDecoder.DecodeString4(877434305);
				case 4:
					return StringDecoder.DecodeString5(1122166487);
				case 5:
					return StringDecoder.DecodeString3(1419167272);
				case 8:
					return StringDecoder.ResolveString3(1195819911);
				case 9:
					return StringDecoder.DecodeString2(673209622);
				default:
					return StringDecoder.DecodeString4(877434034);
			}
		}

		public override int GetCount()
		{
			return 10;
		}

		/// <summary>
		/// While selected, only the colour property (index 9) is exposed.
		/// </summary>
		public override int[] GetFaceIndices()
		{
			int[] indices;
			if (this.IsSelected)
			{
				indices = new int[]
				{
					9
				};
			}
			else
			{
				indices = base.GetFaceIndices();
			}
			return indices;
		}

		/// <summary>
		/// The cached length and angle are only computed once the second point exists. With one
		/// point, Points.GetLast would return the same point.
		/// </summary>
		public override void AddPoint(Point3D point)
		{
			base.AddPoint(point);
			if (this.Points.Count == 2)
			{
				this.RotationAngle = PointMath.Distance(this.Points.GetFirst(), this.Points.GetLast());
				this.OpacityValue = PointMath.Angle(this.Points.GetFirst(), this.Points.GetLast());
			}
		}

		public override void AddCoordinate(double x, double y, double z = 0.0)
		{
			base.AddCoordinate(x, y, z);
			if (this.Points.Count == 2)
			{
				this.RotationAngle = PointMath.Distance(this.Points.GetFirst(), this.Points.GetLast());
				this.OpacityValue = PointMath.Angle(this.Points.GetFirst(), this.Points.GetLast());
			}
		}

		public override List<PointList> GetSegments()
		{
			return new List<PointList>
			{
				this.Points.Clone()
			};
		}

		/// <summary>
		/// Returns one polyline holding a single 2D segment from the first endpoint to the second.
		/// </summary>
		public override List<List<PathSegment>> GetPolylines()
		{
			List<List<PathSegment>> polylines = new List<List<PathSegment>>();
			List<PathSegment> polyline = new List<PathSegment>();
			polylines.Add(polyline);
			polyline.Add(new PathSegment(PointMath.ToPoint2D(this.Points[0]), PointMath.ToPoint2D(this.Points[1])));
			return polylines;
		}

		public override Point3D Transform(Point3D point)
		{
			return new Line2(this.Points[0], this.Points[1]).ProjectPoint(point);
		}

		/// <summary>
		/// Allocates a new two-vertex segment, uploads the endpoints and flags a redraw.
		/// RotationAngle receives the length and OpacityValue the raw angle, as in AddPoint.
		/// </summary>
		protected override void RefreshGeometry()
		{
			this.RotationAngle = PointMath.Distance(this.Points.GetFirst(), this.Points.GetLast());
			this.OpacityValue = PointMath.Angle(this.Points.GetFirst(), this.Points.GetLast());
			this.Brush = this.Context.CreateVertexSegment(2, this.Context.Device().GetUsage(), false);
			this.Context.UploadData<ColoredVertex>(this.Brush, this.BuildVertices());
			this.RedrawPending = true;
			base.RefreshGeometry();
		}

		protected override void RefreshIfNeeded()
		{
			bool isEnabled = this.Enabled;
			if (isEnabled)
			{
				this.RotationAngle = PointMath.Distance(this.Points.GetFirst(), this.Points.GetLast());
				this.OpacityValue = PointMath.Angle(this.Points.GetFirst(), this.Points.GetLast());
				// Any failure while uploading into the existing Brush is handled by rebuilding the
				// whole segment through RefreshGeometry.
				try
				{
					this.Context.UploadNonEmpty<ColoredVertex>(this.Brush, this.BuildVertices());
				}
				catch
				{
					this.RefreshGeometry();
				}
			}
			base.RefreshIfNeeded();
		}

		protected override void OnReset()
		{
			// Recolouring is skipped while the buffer holds no vertices.
			bool hasVertices = this.Brush.Count > 0;
			if (hasVertices)
			{
				this.Context.SetColor(this.Brush, this.FillColor);
			}
			base.OnReset();
		}

		private ColoredVertex[] BuildVertices()
		{
			// Bounds are recomputed here, so every vertex upload also refreshes the Bounds that
			// DrawFallback clips against.
			this.ComputeBounds();
			return new ColoredVertex[]
			{
				new ColoredVertex(this.Points.GetFirst(), this.FillColor),
				new ColoredVertex(this.Points.GetLast(), this.FillColor)
			};
		}

		protected override void OnChanged()
		{
			// The first call creates one resize adorner per endpoint, with Annotations[0] for the
			// first point and Annotations[1] for the last. Later calls only refresh them when the
			// camera zoom differs from ScaleFactor.
			bool noAnnotations = this.Annotations.Count == 0;
			if (noAnnotations)
			{
				this.Annotations.Add(new ResizeAdorner(this.Points.GetFirst(), this.Context));
				this.Annotations.Add(new ResizeAdorner(this.Points.GetLast(), this.Context));
			}
			else
			{
				bool zoomChanged = this.ScaleFactor != this.Context.Device().GetCamera().GetZoom();
				if (zoomChanged)
				{
					this.ScaleFactor = this.Context.Device().GetCamera().GetZoom();
					this.Annotations[0].Refresh();
					this.Annotations[1].Refresh();
				}
			}
		}

		/// <summary>
		/// Accepts points within DefaultMargin of an endpoint, or points whose distances to both
		/// ends sum to nearly the segment length. For (0,0)-(10,0), the point (5,1) gives 2 *
		/// sqrt(26), about 10.198, so it is a hit only if 0.198 is below DefaultMargin / 10.
		/// </summary>
		public override bool HitTest(Point3D point)
		{
			if (PointMath.Distance(this.Points.GetFirst(), point) < Shape2.DefaultMargin)
			{
				return true;
			}
			if (PointMath.Distance(this.Points.GetLast(), point) < Shape2.DefaultMargin)
			{
				return true;
			}
			return Math.Abs(PointMath.Distance(this.Points.GetFirst(), this.Points.GetLast()) - (PointMath.Distance(point, this.Points.GetFirst()) + PointMath.Distance(point, this.Points.GetLast()))) < Shape2.DefaultMargin / 10.0;
		}

		/// <summary>
		/// Adds the offset's X and Y to the stored point, leaving Z unchanged, and moves the
		/// matching adorner. Annotations[index] must already exist.
		/// </summary>
		public override void SetPoint(int index, Point3D offset)
		{
			base.SetPoint(index, offset);
			Point3D point = this.Points[index];
			point.X = point.X + offset.X;
			point.Y = point.Y + offset.Y;
			this.Points[index] = point;
			this.Annotations[index].SetOrigin(point);
			this.RefreshIfNeeded();
		}

		protected override void OnPointChanged(int index, Point3D point)
		{
			this.Points[index] = point;
			// Clearing the adorners makes the next OnChanged call rebuild them at the new
			// positions.
			this.Annotations.Clear();
			this.RefreshIfNeeded();
			base.OnPointChanged(index, point);
		}

		/// <summary>
		/// Leaves out the point at excludedIndex. Passing -1 keeps every point and appends the
		/// midpoint, so two points give [first, last, midpoint], while 0 gives [last].
		/// </summary>
		public override List<Point3D> GetPoints(int excludedIndex)
		{
			List<Point3D> points = new List<Point3D>();
			if (this.Points.Count > 0)
			{
				for (int i = 0; i < this.Points.Count; i++)
				{
					if (i != excludedIndex)
					{
						points.Add(this.Points[i]);
					}
				}
				if (excludedIndex == -1)
				{
					points.Add(PointMath.Midpoint(this.Points.GetFirst(), this.Points.GetLast()));
				}
			}
			return points;
		}

		public override void SwapNeighbours()
		{
			// Exchanging the endpoints reverses the direction, so GetAngle changes by 180 while
			// the length stays the same.
			this.OnRendered();
			Point3D first = this.Points[0];
			this.Points[0] = this.Points[1];
			this.Points[1] = first;
			this.RaiseChanged();
			base.SwapNeighbours();
		}

		protected override void OnBeforeLoad(Archive archive)
		{
			// Reads nodes until the archive climbs above the starting depth. Either recognised
			// element name appends a point, so their order in the archive decides which point
			// comes first.
			int depth = archive.GetDepth();
			do
			{
				archive.Read();
				if (archive.GetNodeType() == 0)
				{
					string name = archive.GetName();
					if (name == StringDecoder.DecodeString2(673209415))
					{
						this.Points.Add(archive.ReadPoint());
					}
					else if (name == StringDecoder.ResolveString(1296866999))
					{
						this.Points.Add(archive.ReadPoint());
					}
					else
					{
						this.LoadIndex(archive);
					}
				}
			}
			while (archive.GetDepth() >= depth);
		}

		protected override void OnAfterLoad(Archive archive)
		{
			// Writes the first and then the last point under two separate names.
			archive.WriteValue(StringDecoder.DecryptString(65597400), this.Points.GetFirst());
			archive.WriteValue(StringDecoder.DecodeString4(877434106), this.Points.GetLast());
		}

		protected override void ReadExtra(BinaryReader reader, string name, DrillDocument document)
		{
			// Reads two points in the same order that OnSave writes them after its tag.
			if (name == StringDecoder.DecodeString(1266591389))
			{
				this.Points.Add(PointSerializer.Read(reader));
				this.Points.Add(PointSerializer.Read(reader));
			}
		}

		protected override void OnSave(BinaryWriter writer)
		{
			writer.Write(StringDecoder.ResolveString2(2082974095));
			PointSerializer.Write(writer, this.Points.GetFirst());
			PointSerializer.Write(writer, this.Points.GetLast());
		}

		/// <summary>
		/// Uses the same distance-sum test as HitTest, but with DefaultSpacing as the tolerance,
		/// and near-zero endpoint distances instead of DefaultMargin.
		/// </summary>
		public override bool Contains(Point3D point)
		{
			if (PointMath.Distance(this.Points.GetFirst(), point) < 1.401298464324817E-45)
			{
				return true;
			}
			if (PointMath.Distance(this.Points.GetLast(), point) < 1.401298464324817E-45)
			{
				return true;
			}
			return Math.Abs(PointMath.Distance(this.Points.GetFirst(), this.Points.GetLast()) - (PointMath.Distance(point, this.Points.GetFirst()) + PointMath.Distance(point, this.Points.GetLast()))) < Shape2.DefaultSpacing;
		}

		/// <summary>
		/// Runs GetSnapPointsFor once per point index and concatenates the results. The index only
		/// reaches the composite recursion, so with two points each intersection appears twice.
		/// </summary>
		public override List<Point3D> GetSnapPoints(Shape2 shape)
		{
			List<Point3D> points = new List<Point3D>();
			for (int i = 0; i < this.Points.Count; i++)
			{
				points.AddRange(this.GetSnapPointsFor(shape, i));
			}
			return points;
		}

		public override List<Point3D> GetSnapPointsFor(Shape2 shape, int index)
		{
			// Point and dimension shapes use the base snap points instead of intersections.
			if (shape.Layout() == ShapeKind.Point || shape.Layout() == ShapeKind.Dimension)
			{
				return base.GetSnapPoints(shape);
			}
			List<Point3D> points = new List<Point3D>();
			Line2 line = new Line2(this.Points.GetFirst(), this.Points.GetLast());
			switch (shape.Layout())
			{
				case ShapeKind.Line:
				{
					// For another line, the single result of Line2.Intersect is added with no
					// check that it lies on either segment.
					Line2 other = new Line2(shape.Points2().GetFirst(), shape.Points2().GetLast());
					Point3D crossing = line.Intersect(other);
					points.Add(crossing);
					break;
				}
				case ShapeKind.Circle:
				{
					RoundHandle circle = (RoundHandle)shape;
					points.AddRange(line.IntersectCircle(circle.Center, circle.Radius));
					break;
				}
				case ShapeKind.Arc:
				{
					ArcShape3 arc = (ArcShape3)shape;
					points.AddRange(line.IntersectCircle(arc.Pivot, arc.Radius));
					break;
				}
				case ShapeKind.Composite:
					// Recurses into each shape that the composite returns from NeedsRedraw.
					foreach (Shape2 child in ((CompositeShape)shape).NeedsRedraw())
					{
						points.AddRange(this.GetSnapPointsFor(child, index));
					}
					break;
				case ShapeKind.Text:
					break;
				default:
					foreach (PointList segment in shape.GetSegments())
					{
						for (int j = 0; j < segment.Count - 1; j++)
						{
							Line2 edge = new Line2(segment[j], segment[j + 1]);
							Point3D crossing = line.Intersect(edge);
							// Keeps a crossing only when it is at an endpoint of the edge or lies
							// on the edge within DefaultSpacing, so crossings past the edge's ends
							// are dropped.
							if (PointMath.Distance(segment[j], crossing) < 1.401298464324817E-45
								|| PointMath.Distance(segment[j + 1], crossing) < 1.401298464324817E-45
								|| Math.Abs(PointMath.Distance(segment[j], segment[j + 1]) - (PointMath.Distance(crossing, segment[j]) + PointMath.Distance(crossing, segment[j + 1]))) < Shape2.DefaultSpacing)
							{
								points.Add(crossing);
							}
						}
					}
					break;
			}
			return points;
		}

		public override List<Shape2> FindShapesAt(Point3D point, bool split = true)
		{
			if (this.HitTest(point))
			{
				// Splits only when the hit projects more than DefaultSpacing from both endpoints.
				// Otherwise the base result is returned.
				Point3D projected = new Line2(this.MinPoint(), this.MaxPoint()).ProjectPoint(point);
				if (PointMath.Distance(projected, this.Points.GetFirst()) > Shape2.DefaultSpacing && PointMath.Distance(projected, this.Points.GetLast()) > Shape2.DefaultSpacing)
				{
					List<Shape2> shapes = new List<Shape2>();
					// Two clones share the projected point: the head receives it at index 1 and
					// the tail at index 0, and the pair is linked as sibling and parent.
					Shape2 head = (Shape2)this.Clone();
					head.ApplyPointOffset(1, projected);
					Shape2 tail = (Shape2)this.Clone();
					tail.ApplyPointOffset(0, projected);
					head.Sibling(tail);
					tail.Parent(head);
					shapes.Add(head);
					shapes.Add(tail);
					return shapes;
				}
			}
			return base.FindShapesAt(point, true);
		}

		protected override void DrawFallback(XGraphics graphics, double width, GraphicsUnit unit, double scale, Rect clip)
		{
			// Draws only when Bounds lies inside or overlaps the clip rectangle.
			if (clip.Contains(this.Bounds) || clip.IntersectsWith(this.Bounds))
			{
				XPen pen = new XPen(XColor.FromArgb(this.FillColor2.A, this.FillColor2.R, this.FillColor2.G, this.FillColor2.B), width);
				// PDF page coordinates grow downward, so each Y is subtracted from page height /
				// scale. With a height of 842 and a scale of 1, Y = 100 becomes 742.
				graphics.DrawLine(pen, this.ToPoints(this.Points.GetFirst().X, unit), graphics.PageSize.Height / scale - this.ToPoints(this.Points.GetFirst().Y, unit), this.ToPoints(this.Points.GetLast().X, unit), graphics.PageSize.Height / scale - this.ToPoints(this.Points.GetLast().Y, unit));
			}
		}

		/// <summary>
		/// Sets only the page unit on the given graphics.
		/// </summary>
		internal static void SetPageUnit(System.Drawing.Graphics graphics, System.Drawing.GraphicsUnit unit, int key1, int key2)
		{
			graphics.PageUnit = unit;
		}
	}
}
