/*
 * Models a straight two-point line for an editor: Points[0] is the start and Points[1] the end,
 * and everything else is derived from these two entries. An indexed property table (GetCount,
 * GetName, GetValue, TryUpdate) exposes coordinates, length, angle, a cache flag and stroke color,
 * and each edit is wrapped in OnInvalidated and OnChanged. Geometry queries (hit testing,
 * projection, intersections, splitting) read the same points, while Refresh and UpdateLayout push
 * them into a two-vertex mesh and RenderFallback draws them with PdfSharp. Persistence writes
 * start then end, both as named records and as a binary block, and the loaders add points in that
 * same order.
 */
using Geometry;
using TORVITRO;
using PririTra.Script;
using PdfSharp.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Shell;

namespace Geometry
{
	/// <summary>
	/// A line shape that keeps its start in Points[0] and its end in Points[1], derives length and
	/// angle from them, and keeps handles and mesh in step with them.
	/// </summary>
	public class LineItem : DrawingItem
	{
		public LineItem(string name, VertexBufferManager manager, bool register = true) : base(name, manager, register)
		{
			// Each line takes the next index from the context; Style marks it as a line and
			// IsClosed is set true.
			this.Index = manager.Context.NextIndex();
			this.Style = ElementKind.Line;
			this.IsClosed = true;
			// If the label still equals the default resolved string, it is replaced by translated
			// text, a separator and the next id from ModelBase.
			if (this.Label == StringDecoder.ResolveString(1017064632))
			{
				this.Label = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467999223)) + StringDecoder.DecodeString4(1467998816) + ModelBase.NextId().ToString();
			}
		}

		/// <summary>
		/// The copy shares this line's Context and passes register through, while CreateEmpty below
		/// always registers.
		/// </summary>
		protected override object CreateInstance(bool register = true)
		{
			LineItem shape = new LineItem(StringDecoder.DecodeString(540082149), this.Context, register);
			return shape;
		}

		protected override DrawingItem CreateEmpty()
		{
			return new LineItem(StringDecoder.DecodeString6(224054228), this.Context, true);
		}

		public Point3D Center
		{
			get
			{
				return VectorMath.Midpoint(this.Points.StartPoint(), this.Points.EndPoint());
			}
		}

		/// <summary>
		/// Reports the angle as 360 minus the VectorMath angle and folds exactly 360 to 0, so a raw
		/// angle of 90 reads as 270 and a raw 0 reads as 0, not 360.
		/// </summary>
		private double GetAngle()
		{
			double angle = 360.0 - VectorMath.Angle(this.Points.StartPoint(), this.Points.EndPoint());
			if (angle.Equals(360.0))
			{
				angle = 0.0;
			}
			return angle;
		}

		private double GetLength()
		{
			return VectorMath.Distance(this.Points[0], this.Points[1]);
		}

		public override bool TryUpdate(int index, object value)
		{
			switch (index)
			{
			case 0:
			{
				double startX = ModelBase.ToDouble(value, this.Points[0].X);
				if (startX != this.Points[0].X)
				{
					Point3D point = new Point3D(startX, this.Points[0].Y, 0.0);
					if (!point.Equals(this.Points[0]))
					{
						this.OnInvalidated();
						this.Points[0] = point;
						this.OnChanged(EventArgs.Empty);
					}
				}
				break;
			}
			case 1:
			{
				double startY = ModelBase.ToDouble(value, this.Points[0].Y);
				if (startY != this.Points[0].Y)
				{
					Point3D point = new Point3D(this.Points[0].X, startY, 0.0);
					if (!point.Equals(this.Points[0]))
					{
						this.OnInvalidated();
						this.Points[0] = point;
						this.OnChanged(EventArgs.Empty);
					}
				}
				break;
			}
			case 2:
			{
				double endX = ModelBase.ToDouble(value, this.Points[1].X);
				if (endX != this.Points[1].X)
				{
					Point3D point = new Point3D(endX, this.Points[1].Y, 0.0);
					if (!point.Equals(this.Points[1]))
					{
						this.OnInvalidated();
						this.Points[1] = point;
						this.OnChanged(EventArgs.Empty);
					}
				}
				break;
			}
			case 3:
			{
				double endY = ModelBase.ToDouble(value, this.Points[1].Y);
				if (endY != this.Points[1].Y)
				{
					Point3D point = new Point3D(this.Points[1].X, endY, 0.0);
					if (!point.Equals(this.Points[1]))
					{
						this.OnInvalidated();
						this.Points[1] = point;
						this.OnChanged(EventArgs.Empty);
					}
				}
				break;
			}
			case 4:
			{
				// The length case keeps the start and the current raw direction and hands the new
				// length to PolarPoint, so only the end point moves.
				double length = ModelBase.ToDouble(value, this.GetLength());
				if (this.GetLength() != length)
				{
					Point3D point2 = VectorMath.PolarPoint(this.Points.StartPoint(), VectorMath.Angle(this.Points.StartPoint(), this.Points.EndPoint()), length);
					if (!point2.Equals(this.Points[1]))
					{
						this.OnInvalidated();
						this.Points[1] = point2;
						this.OnChanged(EventArgs.Empty);
					}
				}
				break;
			}
			case 5:
			{
				double angle = ModelBase.ToDouble(value, this.GetAngle());
				if (angle != this.GetAngle())
				{
					// An entered 360 is stored as 0, matching the folding done by GetAngle.
					angle = ((angle == 360.0) ? 0.0 : angle);
					// The inverse of GetAngle: the entered angle is turned back with 360 minus angle
					// and the current length is kept, so only the end point moves and the start
					// point stays fixed.
					Point3D point2 = VectorMath.PolarPoint(this.Points.StartPoint(), 360.0 - angle, VectorMath.Distance(this.Points.StartPoint(), this.Points.EndPoint()));
					if (!point2.Equals(this.Points[1]))
					{
						this.OnInvalidated();
						this.Points[1] = point2;
						this.OnChanged(EventArgs.Empty);
					}
				}
				break;
			}
			case 6:
				// Point entries go through MovePoint rather than direct assignment.
				this.MovePoint(0, ValueConverter2.ToPoint3D(value, this.Points[0]));
				break;
			case 7:
				// Each point entry falls back to its current point when the value cannot be
				// converted.
				this.MovePoint(1, ValueConverter2.ToPoint3D(value, this.Points[1]));
				break;
			case 8:
				// Case 8 casts value to bool, so it needs a boxed bool, and it returns false
				// before base.TryUpdate is reached.
				if (this.HasCache == (bool)value)
				{
					return false;
				}
				if (this.HasMatrix)
				{
					this.OnInvalidated();
				}
				this.HasCache = (bool)value;
				if (this.Layer != null)
				{
					// When the line sits on a layer, changing this flag also resets the stroke
					// color to the layer's color.
					this.StrokeColor = this.Layer.GetColor();
				}
				if (this.HasMatrix)
				{
					this.OnChanged(EventArgs.Empty);
					this.UpdateLayout();
				}
				return false;
			case 9:
				// Invalidation, change notice and layout refresh only happen when HasMatrix is
				// set; the color itself is stored either way.
				if (ValueConverter.ToColor(value) != this.StrokeColor)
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
			}
			// Every index except 8, including ones with no case, ends here, is passed on to the
			// base and returns true.
			base.TryUpdate(index, value);
			return true;
		}

		/// <summary>
		/// Indexes 6 and 7 have no getter, so they and any index outside the table return null.
		/// </summary>
		public override object GetValue(int index)
		{
			switch (index)
			{
			case 0:
				return this.Points.StartPoint().X;
			case 1:
				return this.Points.StartPoint().Y;
			case 2:
				return this.Points.EndPoint().X;
			case 3:
				return this.Points.EndPoint().Y;
			case 4:
				return VectorMath.Distance(this.Points.StartPoint(), this.Points.EndPoint());
			case 5:
			{
				double angle = 360.0 - VectorMath.Angle(this.Points.StartPoint(), this.Points.EndPoint());
				if (angle.Equals(360.0))
				{
					angle = 0.0;
				}
				return angle;
			}
			case 8:
				return this.HasCache;
			case 9:
				return this.StrokeColor;
			}
			return null;
		}

		/// <summary>
		/// Unlisted indexes, including 6 and 7, get the same default string that the constructor
		/// compares the label against.
		/// </summary>
		public override string GetName(int index)
		{
			string result;
			switch (index)
			{
			case 0:
				result = StringDecoder.DecodeString2(1906432813);
				break;
			case 1:
				result = StringDecoder.DecodeString4(1467999222);
				break;
			case 2:
				result = StringDecoder.DecodeString3(1540053117);
				break;
			case 3:
				result = StringDecoder.ResolveString(1017064725);
				break;
			case 4:
				result = StringDecoder.DecodeString6(224053871);
				break;
			case 5:
				result = StringDecoder.DecodeString2(1906432742);
				break;
			case 8:
				result = StringDecoder.DecodeString4(1467999221);
				break;
			case 9:
				result = StringDecoder.DecodeString3(1540053118);
				break;
			default:
				result = StringDecoder.ResolveString(1017064632);
				break;
			}
			return result;
		}

		/// <summary>
		/// The table has ten slots, indexes 0 to 9, matching the cases in TryUpdate.
		/// </summary>
		public override int GetCount()
		{
			return 10;
		}

		/// <summary>
		/// When HasCache is false, only index 9 (stroke color) is returned instead of the base set.
		/// </summary>
		public override int[] GetSegmentIndices()
		{
			if (this.HasCache)
			{
				return base.GetSegmentIndices();
			}
			return new int[]
			{
				9
			};
		}

		/// <summary>
		/// The derived fields are recomputed only when the second point arrives; the same holds in
		/// AddCoordinates below.
		/// </summary>
		public override void AddPoint(Point3D point)
		{
			base.AddPoint(point);
			if (this.Points.Count == 2)
			{
				this.rotation = VectorMath.Distance(this.Points.StartPoint(), this.Points.EndPoint());
				this.Weight = VectorMath.Angle(this.Points.StartPoint(), this.Points.EndPoint());
			}
		}

		public override void AddCoordinates(double x, double y, double z = 0.0)
		{
			base.AddCoordinates(x, y, z);
			if (this.Points.Count == 2)
			{
				this.rotation = VectorMath.Distance(this.Points.StartPoint(), this.Points.EndPoint());
				this.Weight = VectorMath.Angle(this.Points.StartPoint(), this.Points.EndPoint());
			}
		}

		/// <summary>
		/// Returns one stroke built from a clone of the point list.
		/// </summary>
		public override List<PointList> GetStrokes()
		{
			return new List<PointList>
			{
				this.Points.Clone()
			};
		}

		public override List<List<Edge>> GetStrokeGroups()
		{
			List<List<Edge>> list = new List<List<Edge>>();
			List<Edge> edges = new List<Edge>();
			list.Add(edges);
			edges.Add(new Edge(VectorMath.ToPoint(this.Points[0]), VectorMath.ToPoint(this.Points[1])));
			return list;
		}

		/// <summary>
		/// Projects the given point onto the line through the two points.
		/// </summary>
		public override Point3D TransformPoint(Point3D point)
		{
			return new Line2(this.Points[0], this.Points[1]).ProjectPoint(point);
		}

		/// <summary>
		/// Rebuilds the mesh from scratch: it creates a two-vertex point mesh, uploads the current
		/// vertices and sets NeedsUpdate before the base refresh.
		/// </summary>
		protected override void Refresh()
		{
			this.rotation = VectorMath.Distance(this.Points.StartPoint(), this.Points.EndPoint());
			this.Weight = VectorMath.Angle(this.Points.StartPoint(), this.Points.EndPoint());
			this.Layers = this.Context.CreatePointMesh(2, this.Context.Context.VertexFormat, false);
			this.Context.SetVertexData(this.Layers, this.GetVertices());
			this.NeedsUpdate = true;
			base.Refresh();
		}

		/// <summary>
		/// Tries to update the existing mesh in place; any exception falls back to Refresh, which
		/// creates a new mesh.
		/// </summary>
		protected override void UpdateLayout()
		{
			if (this.HasMatrix)
			{
				this.rotation = VectorMath.Distance(this.Points.StartPoint(), this.Points.EndPoint());
				this.Weight = VectorMath.Angle(this.Points.StartPoint(), this.Points.EndPoint());
				try
				{
					this.Context.SetIndexData(this.Layers, this.GetVertices());
				}
				catch
				{
					this.Refresh();
				}
			}
			base.UpdateLayout();
		}

		/// <summary>
		/// Fills the mesh with the current color when Layers reports remaining space, and always
		/// returns true.
		/// </summary>
		protected override bool CanUpdate()
		{
			if (this.Layers.Remaining > 0)
			{
				this.Context.FillColor(this.Layers, this.CurrentColor);
			}
			return true;
		}

		/// <summary>
		/// ComputeBounds runs first so the bounds match the points being uploaded.
		/// </summary>
		private ColoredVertex[] GetVertices()
		{
			this.ComputeBounds();
			return new ColoredVertex[]
			{
				new ColoredVertex(this.Points.StartPoint(), this.CurrentColor),
				new ColoredVertex(this.Points.EndPoint(), this.CurrentColor)
			};
		}

		/// <summary>
		/// The first call creates one ring handle per endpoint; later calls only update the handles
		/// when the view zoom differs from the cached Zoom.
		/// </summary>
		protected override void OnChildrenChanged()
		{
			if (this.Handles.Count == 0)
			{
				this.Handles.Add(new RingMarker(this.Points.StartPoint(), this.Context));
				this.Handles.Add(new RingMarker(this.Points.EndPoint(), this.Context));
				return;
			}
			if (this.Zoom != this.Context.Context.View().GetZoom())
			{
				this.Zoom = this.Context.Context.View().GetZoom();
				this.Handles[0].Update();
				this.Handles[1].Update();
			}
		}

		/// <summary>
		/// A hit is a point within AltScale of either end, or a point collinear within BaseScale
		/// and within AltScale of the segment.
		/// </summary>
		public override bool HitTest(Point3D point)
		{
			return VectorMath.Distance2D(this.Points.StartPoint(), point) < DrawingItem.AltScale || (VectorMath.Distance2D(this.Points.EndPoint(), point) < DrawingItem.AltScale || (Tolerances.IsCollinear(this.Points.StartPoint(), this.Points.EndPoint(), point, DrawingItem.BaseScale) && Tolerances.DistanceToSegment(point, this.Points.StartPoint(), this.Points.EndPoint()) < DrawingItem.AltScale));
		}

		/// <summary>
		/// Only X and Y of the offset are applied, so Z is kept; the matching handle is moved, so
		/// handles must already exist.
		/// </summary>
		public override void OnPointChanged(int index, Point3D offset)
		{
			base.OnPointChanged(index, offset);
			Point3D point = this.Points[index];
			point.X = point.X + offset.X;
			point.Y = point.Y + offset.Y;
			this.Points[index] = point;
			this.Handles[index].MoveTo(point);
			this.UpdateLayout();
		}

		/// <summary>
		/// Clearing the handles lets OnChildrenChanged take its first branch and recreate them at
		/// the new positions.
		/// </summary>
		protected override void OnPointMoved(int index, Point3D point)
		{
			this.Points[index] = point;
			this.Handles.Clear();
			this.UpdateLayout();
			base.OnPointMoved(index, point);
		}

		/// <summary>
		/// Returns every point except the one at index; with index -1 nothing is skipped and the
		/// midpoint is appended, so a line gives start, end and midpoint.
		/// </summary>
		public override List<Point3D> GetPoints(int index)
		{
			List<Point3D> result = new List<Point3D>();
			if (this.Points.Count > 0)
			{
				for (int i = 0; i < this.Points.Count; i++)
				{
					if (i != index)
					{
						result.Add(this.Points[i]);
					}
				}
				if (index == -1)
				{
					result.Add(VectorMath.Midpoint(this.Points.StartPoint(), this.Points.EndPoint()));
				}
			}
			return result;
		}

		/// <summary>
		/// Swaps start and end between OnInvalidated and OnUpdated, so length stays the same while
		/// the reported angle changes.
		/// </summary>
		public override void Flip()
		{
			this.OnInvalidated();
			Point3D point = this.Points[0];
			this.Points[0] = this.Points[1];
			this.Points[1] = point;
			this.OnUpdated();
			base.Flip();
		}

		/// <summary>
		/// Reads nodes until the depth drops below the depth at entry; both recognized element
		/// names add a point, so start and end must appear in order, and other elements go to
		/// ReadId.
		/// </summary>
		protected override void OnRecordApplied(ElementRecord record)
		{
			int depth = record.Depth();
			do
			{
				record.Read();
				if (record.NodeType() == RecordNodeType.Element)
				{
					string name = record.Name();
					if (name != null && name == StringDecoder.DecodeString3(1540053307))
					{
						this.Points.Add(record.ReadPoint());
					}
					else if (name != null && name == StringDecoder.Decrypt(957506154))
					{
						this.Points.Add(record.ReadPoint());
					}
					else
					{
						this.ReadId(record);
					}
				}
			}
			while (record.Depth() >= depth);
		}

		/// <summary>
		/// Writes start then end, the order OnRecordApplied expects when it reads them back.
		/// </summary>
		protected override void OnRecordRead(ElementRecord record)
		{
			record.Write(StringDecoder.DecodeString5(1434660726), this.Points.StartPoint());
			record.Write(StringDecoder.ResolveString(1017064691), this.Points.EndPoint());
		}

		/// <summary>
		/// On the matching property name, two points are read in start, end order, matching what
		/// OnSave writes after its name string.
		/// </summary>
		protected override void OnLoadProperty(BinaryReader reader, string name, DrawingDocument document)
		{
			if (name != null && name == StringDecoder.DecryptString2(687115633))
			{
				this.Points.Add(BinaryHelper.ReadPoint(reader));
				this.Points.Add(BinaryHelper.ReadPoint(reader));
			}
		}

		protected override void OnSave(BinaryWriter writer)
		{
			writer.Write(StringDecoder.DecodeString(540081717));
			BinaryHelper.WritePoint(writer, this.Points.StartPoint());
			BinaryHelper.WritePoint(writer, this.Points.EndPoint());
		}

		/// <summary>
		/// On-segment test: a point lies on the segment when its distances to both ends add up to
		/// the length. For start (0,0), end (4,0) and point (1,0), the distances are 1 and 3, their
		/// sum is 4 and the difference is 0, so the test is true. Near-exact endpoint matches below
		/// 1.4e-45 also count.
		/// </summary>
		public override bool BinaryIO(Point3D point)
		{
			return VectorMath.Distance(this.Points.StartPoint(), point) < 1.401298464324817E-45 || (VectorMath.Distance(this.Points.EndPoint(), point) < 1.401298464324817E-45 || Math.Abs(VectorMath.Distance(this.Points.StartPoint(), this.Points.EndPoint()) - (VectorMath.Distance(point, this.Points.StartPoint()) + VectorMath.Distance(point, this.Points.EndPoint()))) < DrawingItem.DefaultSpacing);
		}

		/// <summary>
		/// Collects edge points once per entry in Points.
		/// </summary>
		public override List<Point3D> GetIntersectionPoints(DrawingItem other)
		{
			List<Point3D> list = new List<Point3D>();
			for (int i = 0; i < this.Points.Count; i++)
			{
				list.AddRange(this.GetEdgePoints(other, i));
			}
			return list;
		}

		/// <summary>
		/// None and Text kinds go to the base; other lines meet this one as infinite lines with no
		/// segment check, groups recurse into their NeedsRedraw children, and Point kinds yield an
		/// empty list.
		/// </summary>
		public override List<Point3D> GetEdgePoints(DrawingItem other, int index)
		{
			if (other.Transform == ElementKind.None || other.Transform == ElementKind.Text)
			{
				return base.GetIntersectionPoints(other);
			}
			List<Point3D> list = new List<Point3D>();
			Line2 line = new Line2(this.Points.StartPoint(), this.Points.EndPoint());
			if (other.Transform == ElementKind.Line)
			{
				Line2 line2 = new Line2(other.Points.StartPoint(), other.Points.EndPoint());
				Point3D point = line.IntersectWith(line2);
				list.Add(point);
			}
			else if (other.Transform == ElementKind.Circle)
			{
				CircleShape circle = (CircleShape)other;
				list.AddRange(line.IntersectCircle(circle.Center, circle.Radius));
			}
			else if (other.Transform == ElementKind.Arc)
			{
				ArcItem arc = (ArcItem)other;
				list.AddRange(line.IntersectCircle(arc.Center, arc.Angle));
			}
			else if (other.Transform == ElementKind.Group)
			{
				ItemGroup composite = other as ItemGroup;
				foreach (DrawingItem child in composite.NeedsRedraw)
				{
					list.AddRange(this.GetEdgePoints(child, index));
				}
			}
			else if (other.Transform != ElementKind.Point)
			{
				foreach (PointList stroke in other.GetStrokes())
				{
					for (int i = 0; i < stroke.Count - 1; i++)
					{
						Line2 line2 = new Line2(stroke[i], stroke[i + 1]);
						Point3D point = line.IntersectWith(line2);
						// A crossing with a stroke segment is kept only if it passes the same
						// sum-of-distances test as BinaryIO, applied to that segment.
						if (VectorMath.Distance(stroke[i], point) < 1.401298464324817E-45 || VectorMath.Distance(stroke[i + 1], point) < 1.401298464324817E-45 || Math.Abs(VectorMath.Distance(stroke[i], stroke[i + 1]) - (VectorMath.Distance(point, stroke[i]) + VectorMath.Distance(point, stroke[i + 1]))) < DrawingItem.DefaultSpacing)
						{
							list.Add(point);
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Splits only when the projected point lies more than DefaultSpacing from both ends;
		/// otherwise, or when HitTest fails, the base decides.
		/// </summary>
		public override List<DrawingItem> SplitAt(Point3D point, bool recursive = true)
		{
			if (!this.HitTest(point))
			{
				return base.SplitAt(point, true);
			}
			Point3D splitPoint = new Line2(this.MinCorner, this.MaxCorner).ProjectPoint(point);
			if (VectorMath.Distance(splitPoint, this.Points.StartPoint()) > DrawingItem.DefaultSpacing && VectorMath.Distance(splitPoint, this.Points.EndPoint()) > DrawingItem.DefaultSpacing)
			{
				List<DrawingItem> list = new List<DrawingItem>();
				// Two clones are made: the first ends at the split point and the second starts
				// there, and they are linked through Anchor and Parent.
				DrawingItem firstPart = (DrawingItem)this.Clone();
				firstPart.MovePoint(1, splitPoint);
				DrawingItem secondPart = (DrawingItem)this.Clone();
				secondPart.MovePoint(0, splitPoint);
				firstPart.Anchor = secondPart;
				secondPart.Parent = firstPart;
				list.Add(firstPart);
				list.Add(secondPart);
				return list;
			}
			return base.SplitAt(point, true);
		}

		/// <summary>
		/// Skips lines whose bounds neither lie inside nor cross the clip, and flips Y against the
		/// page height divided by scale, because PdfSharp's Y axis grows downward.
		/// </summary>
		protected override void RenderFallback(XGraphics graphics, double penWidth, GraphicsUnit unit, double scale, Rect clip)
		{
			if (!clip.Contains(this.Bounds) && !clip.IntersectsWith(this.Bounds))
			{
				return;
			}
			XPen pen = new XPen(XColor.FromArgb(this.StrokeColor.A, this.StrokeColor.R, this.StrokeColor.G, this.StrokeColor.B), penWidth);
			graphics.DrawLine(pen, this.ToPoints(this.Points.StartPoint().X, unit), graphics.PageSize.Height / scale - this.ToPoints(this.Points.StartPoint().Y, unit), this.ToPoints(this.Points.EndPoint().X, unit), graphics.PageSize.Height / scale - this.ToPoints(this.Points.EndPoint().Y, unit));
		}

		/// <summary>
		/// Runs StringDecoder.Initialize before any member of this class is used, so the string
		/// lookups in constructors and names can resolve.
		/// </summary>
		[SecuritySafeCritical]
		static LineItem()
		{
			StringDecoder.Initialize();
		}

		internal static string FormatValue(ref short value, string format, int key1, int key2)
		{
			return value.ToString(format);
		}

		/// <summary>
		/// Registers a dependency property from name, type, owner and metadata.
		/// </summary>
		internal static DependencyProperty RegisterProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, int key1, int key2)
		{
			return DependencyProperty.Register(name, propertyType, ownerType, metadata);
		}
	}
}
