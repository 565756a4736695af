/*
 * ItemGroup is a composite drawing item: it keeps an ordered list of child DrawingItems plus a
 * center point, and most operations simply forward to each child in list order. Styling setters,
 * hiding, transforms, reflection, hit tests and output fan out to the children, while the group's
 * own Points, Handles and Bounds are rebuilt from the children in Refresh, UpdateLayout and
 * OnChildrenChanged. The last handle stands for the center: OnChildrenChanged appends it after all
 * child handles, and the point-change handlers move the whole group when that handle is dragged.
 * Saving writes every child with its kind code so loading can recreate each one before it reads
 * its data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;
using TORVITRO;
using PririTra.Script;
using TORVITRO.Motion;

namespace Geometry
{
	public class ItemGroup : DrawingItem
	{
		/// <summary>
		/// Returns the live children list rather than a copy, so adding to it (as CreateInstance
		/// and CopyExtras do) changes this group directly.
		/// </summary>
		public List<DrawingItem> NeedsRedraw
		{
			get
			{
				return this.children;
			}
		}

		public override double Scale
		{
			get
			{
				return base.Scale;
			}
			set
			{
				// Every child gets the new scale first, then the group stores it; the LineStyle
				// and Document setters below follow the same order.
				using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						DrawingItem current = enumerator.Current;
						current.Scale = value;
					}
				}
				base.Scale = value;
			}
		}

		public override Profile LineStyle
		{
			get
			{
				return base.LineStyle;
			}
			set
			{
				using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						DrawingItem current = enumerator.Current;
						current.LineStyle = value;
					}
				}
				base.LineStyle = value;
			}
		}

		public override VertexBufferManager Document
		{
			get
			{
				return base.Document;
			}
			set
			{
				using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						DrawingItem current = enumerator.Current;
						current.Document = value;
					}
				}
				base.Document = value;
			}
		}

		/// <summary>
		/// Returns the group's center point, not a text name.
		/// </summary>
		public Point3D Name
		{
			get
			{
				return this.center;
			}
		}

		public void SetPosition(Point3D position)
		{
			this.center = position;
		}

		/// <summary>
		/// The children list is created only after the base constructor has run. The index comes
		/// from the document context's counter. When the label equals one particular string, it is
		/// replaced by localized text plus the next number from ModelBase.NextNumber.
		/// </summary>
		public ItemGroup(string name, VertexBufferManager document, bool initialize = true) : base(name, document, initialize)
		{
			this.Index = document.Context.NextIndex();
			this.Style = ElementKind.Composite;
			this.IsClosed = false;
			this.children = new List<DrawingItem>();
			if (ArcSegment.StringsEqual(this.Label, StringDecoder.DecryptString(1890623625), 470, 420))
			{
				this.Label = Localizer.Creator.Localize(StringDecoder.DecryptString2(687115643)) + StringDecoder.DecryptString2(687115642) + ModelBase.NextNumber().ToString();
			}
		}

		protected override object CreateInstance(bool deep = true)
		{
			// The deep flag becomes the initialize argument. Each child is cloned, so the copy
			// shares no child objects with this group.
			ItemGroup copy = new ItemGroup(StringDecoder.DecodeString3(1540053451), this.Context, deep);
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem child = enumerator.Current;
					copy.NeedsRedraw.Add((DrawingItem)child.Clone());
				}
			}
			copy.center = this.center;
			return copy;
		}

		protected override void CopyExtras(DrawingItem source)
		{
			// Sources that are not groups are ignored, so their children are never copied.
			if (!(source is ItemGroup))
			{
				return;
			}
			ItemGroup other = (ItemGroup)source;
			// Clearing first replaces the old children instead of adding the clones to them.
			this.NeedsRedraw.Clear();
			using (List<DrawingItem>.Enumerator enumerator = other.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem child = enumerator.Current;
					this.NeedsRedraw.Add((DrawingItem)child.Clone());
				}
			}
			this.center = other.center;
		}

		protected override DrawingItem CreateEmpty()
		{
			return new ItemGroup(StringDecoder.DecodeString6(224054228), this.Context, true);
		}

		/// <summary>
		/// Property slot 0 is the HasCache flag and slot 1 is the stroke color; GetValue, GetName
		/// and GetCount use the same numbering. Slot 0 returns false, while slot 1 and unknown
		/// slots return true.
		/// </summary>
		public override bool TryUpdate(int index, object value)
		{
			switch (index)
			{
			case 0:
				if (this.HasCache != (bool)value)
				{
					// When HasMatrix is set, the change is wrapped in OnInvalidated before and
					// OnChanged plus UpdateLayout after.
					if (this.HasMatrix)
					{
						this.OnInvalidated();
					}
					this.HasCache = (bool)value;
					// With a layer present, toggling the flag also resets the stroke color to the
					// layer's tint.
					if (this.Layer != null)
					{
						this.StrokeColor = this.Layer.GetTint();
					}
					if (this.HasMatrix)
					{
						this.OnChanged(EventArgs.Empty);
						this.UpdateLayout();
					}
				}
				return false;
			case 1:
				if (ColorPickerControl2.ColorsDiffer(ValueConverter.ToColor(value), this.StrokeColor, 395, 494))
				{
					if (this.HasMatrix)
					{
						this.OnInvalidated();
					}
					this.StrokeColor = ValueConverter.ToColor(value);
					// The new color is pushed to every child, so the group renders in one color.
					foreach (DrawingItem child in this.children)
					{
						child.Color = this.StrokeColor;
					}
					if (this.HasMatrix)
					{
						this.OnChanged(EventArgs.Empty);
						this.UpdateLayout();
					}
					this.UpdateLayout();
				}
				return true;
			default:
				return true;
			}
		}

		public override object GetValue(int index)
		{
			switch (index)
			{
			case 0:
				return this.HasCache;
			case 1:
				return this.StrokeColor;
			default:
				return null;
			}
		}

		public override string GetName(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.Decrypt(957506159);
			case 1:
				return StringDecoder.DecodeString5(1434660402);
			default:
				return StringDecoder.DecryptString2(687115555);
			}
		}

		public override int GetCount()
		{
			return 2;
		}

		/// <summary>
		/// While HasCache is set, the count list is the single value 1; otherwise the base rule
		/// applies.
		/// </summary>
		public override int[] GetCounts()
		{
			if (this.HasCache)
			{
				return new int[]
				{
					1
				};
			}
			return base.GetCounts();
		}

		/// <summary>
		/// True as soon as any child reports a hit. If none does, it falls back to
		/// FindNearestIndex, where -1 means no point was found.
		/// </summary>
		public override bool HitTest(Point3D point)
		{
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem current = enumerator.Current;
					if (current.HitTest(point))
					{
						return true;
					}
				}
			}
			if (this.FindNearestIndex(point) != -1)
			{
				return true;
			}
			return false;
		}

		public override List<Point3D> GetPoints(int index)
		{
			List<Point3D> list = new List<Point3D>();
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem current = enumerator.Current;
					list.AddRange(current.GetPoints(index));
				}
			}
			// The last handle is the center marker, so the result ends with the center after all
			// child points.
			list.Add(this.Handles[this.Handles.Count - 1].GetPosition());
			return list;
		}

		public override void OnPointChanged(int index, Point3D point)
		{
			// The whole group is translated when the moved handle is the last one, or when it sits
			// at the same position as the last one.
			if (index == this.Handles.Count - 1 || PathBuilder2.PointsEqual(this.Handles[index].GetPosition(), this.Handles[this.Handles.Count - 1].GetPosition(), 897, 1021))
			{
				this.Translate3(point, true);
			}
			base.OnPointChanged(index, point);
		}

		public override void Refresh2()
		{
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem current = enumerator.Current;
					current.Refresh2();
				}
			}
		}

		public override void Render(XGraphics graphics, GraphicsUnit unit, double scale, Rect area)
		{
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem current = enumerator.Current;
					current.Render(graphics, unit, scale, area);
				}
			}
		}

		public override void SetOffset(double x, double y)
		{
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem current = enumerator.Current;
					current.SetOffset(x, y);
				}
			}
			base.SetOffset(x, y);
		}

		/// <summary>
		/// Rebuilds the child order by chaining through Anchor. Example: with children [A, B, C],
		/// A.Anchor = C and C.Anchor = null, A is taken, then C is pulled in after it, then B
		/// starts a new chain, giving [A, C, B]. The remaining.Contains and next != first checks
		/// stop a chain at items already placed, so a cycle of anchors cannot loop forever.
		/// </summary>
		private void OrderChildren()
		{
			List<DrawingItem> remaining = new List<DrawingItem>(this.children);
			this.children.Clear();
			while (remaining.Count > 0)
			{
				DrawingItem first = remaining[0];
				remaining.RemoveAt(0);
				DrawingItem next = first.Anchor;
				this.children.Add(first);
				while (next != null && next != first && remaining.Contains(next))
				{
					this.children.Add(next);
					remaining.Remove(next);
					next = next.Anchor;
				}
			}
		}

		/// <summary>
		/// Moves every child by the offset and adds it to the center in X and Y. Z is reset to 0.
		/// Example: center (2, 3) with offset (1, -1) becomes (3, 2). After that, the layout is
		/// rebuilt and listeners are notified.
		/// </summary>
		protected override bool CanAddPoint(Point3D offset)
		{
			foreach (DrawingItem child in this.children)
			{
				child.Translate3(offset, true);
			}
			this.center = new Point3D(offset.X + this.center.X, offset.Y + this.center.Y, 0.0);
			this.UpdateLayout();
			this.OnChanged(EventArgs.Empty);
			return true;
		}

		protected override bool CanTransform(Matrix3D matrix)
		{
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem current = enumerator.Current;
					current.ApplyTransform(matrix);
				}
			}
			// The center goes through the same matrix as the children, so it stays in step with
			// them.
			this.center = Line2.TransformPoint(this.center, matrix, 508, 387);
			this.UpdateLayout();
			this.OnChanged(EventArgs.Empty);
			return true;
		}

		public override DrawingItem Transformed(Line2 line, bool inPlace = false)
		{
			// The copy path builds a new group from reflected copies of the children, reflects the
			// center and calls Finish. The in-place path reflects this group and its children and
			// returns this.
			if (!inPlace)
			{
				ItemGroup copy = new ItemGroup(StringDecoder.ResolveString(1017064632), this.Context, true);
				using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						DrawingItem child = enumerator.Current;
						copy.children.Add(child.Transformed(line, false));
					}
				}
				copy.center = line.ReflectPoint(this.center);
				copy.Finish();
				return copy;
			}
			this.center = line.ReflectPoint(this.center);
			using (List<DrawingItem>.Enumerator enumerator2 = this.children.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					DrawingItem current = enumerator2.Current;
					current.Transformed(line, true);
				}
			}
			return this;
		}

		/// <summary>
		/// True when any child returns true for the point; an empty group gives false.
		/// </summary>
		public override bool BinaryIO(Point3D point)
		{
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (enumerator.Current.BinaryIO(point))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gathers each child's results in child order, with no removal of duplicates; the next
		/// four methods do the same for their own queries.
		/// </summary>
		public override List<Point3D> GetIntersectionPoints(DrawingItem other)
		{
			List<Point3D> list = new List<Point3D>();
			foreach (DrawingItem child in this.children)
			{
				list.AddRange(child.GetIntersectionPoints(other));
			}
			return list;
		}

		public override List<Point3D> GetEdgePoints(DrawingItem other, int index)
		{
			List<Point3D> list = new List<Point3D>();
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem current = enumerator.Current;
					list.AddRange(current.GetEdgePoints(other, index));
				}
			}
			return list;
		}

		public override List<DrawingItem> SplitAt(Point3D point, bool keep = true)
		{
			List<DrawingItem> list = new List<DrawingItem>();
			foreach (DrawingItem child in this.children)
			{
				list.AddRange(child.SplitAt(point, keep));
			}
			return list;
		}

		public override List<DrawingItem> LinkSegments()
		{
			List<DrawingItem> list = new List<DrawingItem>();
			foreach (DrawingItem child in this.children)
			{
				list.AddRange(child.LinkSegments());
			}
			return list;
		}

		public override List<DrawingItem> AsList()
		{
			List<DrawingItem> list = new List<DrawingItem>();
			foreach (DrawingItem child in this.children)
			{
				list.AddRange(child.AsList());
			}
			return list;
		}

		public override bool IsHidden
		{
			get
			{
				return base.IsHidden;
			}
			set
			{
				// Unlike the setters above, the group's own value is set before the children's.
				base.IsHidden = value;
				using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						DrawingItem current = enumerator.Current;
						current.IsHidden = value;
					}
				}
			}
		}

		protected override void UpdateColor()
		{
			base.UpdateColor();
			// The first child serves as the sample: colors are pushed to all children only when
			// its color differs from CurrentColor. An empty group is left alone.
			if (this.children.Count > 0 && ColorPickerControl2.ColorsDiffer(this.children[0].Color, this.CurrentColor, 551, 578))
			{
				using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						DrawingItem current = enumerator.Current;
						current.Color = this.CurrentColor;
					}
				}
			}
		}

		/// <summary>
		/// The group is always marked open, then each child is finished before the base Finish
		/// runs.
		/// </summary>
		public override bool Finish()
		{
			this.IsClosed = false;
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem current = enumerator.Current;
					current.Finish();
				}
			}
			return base.Finish();
		}

		protected override void Refresh()
		{
			// Children are reordered before their points and handles are copied, so Points follows
			// the anchor chains.
			this.OrderChildren();
			this.Points.Clear();
			this.Handles.Clear();
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem current = enumerator.Current;
					this.Points.AddRange(current.Points);
					this.Handles.AddRange(current.Handles);
				}
			}
			this.ComputeBounds();
			// A center of exactly (0, 0) counts as unset and is replaced by the middle of the
			// children's bounds. Example: bounds X=10, Width=4, Y=2, Height=6 give (12, 5, 0).
			if (this.center.X == 0.0 && this.center.Y == 0.0)
			{
				double x = this.ComputeBounds2().X + this.ComputeBounds2().Width / 2.0;
				double y = this.ComputeBounds2().Y + this.ComputeBounds2().Height / 2.0;
				this.center = new Point3D(x, y, 0.0);
			}
		}

		/// <summary>
		/// Builds handles from the children. For arc children, handles 0 and 2 are reused; every
		/// other child gets a new RingMarker at each point. The center marker is always added last,
		/// which the point handlers rely on.
		/// </summary>
		protected override void OnChildrenChanged()
		{
			this.Handles.Clear();
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem child = enumerator.Current;
					child.RefreshView();
					if (child.Transform == ElementKind.Arc)
					{
						this.Handles.Add(child.Handles[0]);
						this.Handles.Add(child.Handles[2]);
					}
					else
					{
						using (List<Point3D>.Enumerator enumerator2 = child.Points.GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								Point3D point = enumerator2.Current;
								this.Handles.Add(new RingMarker(point, this.Context));
							}
						}
					}
				}
			}
			this.Handles.Add(new RingMarker(this.center, this.Context));
		}

		public override void Reset2()
		{
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem current = enumerator.Current;
					current.Reset2();
				}
			}
			base.Reset2();
		}

		/// <summary>
		/// Handles are rebuilt through OnChildrenChanged, then each child is reset before its
		/// points are gathered, so Points holds the children's refreshed points.
		/// </summary>
		protected override void UpdateLayout()
		{
			this.Points.Clear();
			this.Handles.Clear();
			this.OnChildrenChanged();
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem current = enumerator.Current;
					current.Reset2();
					this.Points.AddRange(current.Points);
				}
			}
			this.ComputeBounds();
		}

		/// <summary>
		/// An empty group keeps the EmptyRect value. Otherwise the bounds are the union of all
		/// child bounds, and ComputeBounds3 runs only in that case.
		/// </summary>
		protected override void ComputeBounds()
		{
			this.Bounds = Face3D.EmptyRect(49, 20);
			if (this.children.Count > 0)
			{
				this.Bounds = this.children[0].Bounds;
				for (int i = 1; i < this.children.Count; i++)
				{
					this.Bounds = ControlEnabler.UnionRects(this.Bounds, this.children[i].Bounds, 918, 1014);
				}
				this.ComputeBounds3();
			}
		}

		protected override void OnPointMoved(int index, Point3D point)
		{
			// Only the center handle, or a handle lying on it, moves the group; other handles are
			// ignored here.
			if (index != this.Handles.Count - 1 && !PathBuilder2.PointsEqual(this.Handles[index].GetPosition(), this.Handles[this.Handles.Count - 1].GetPosition(), 231, 155))
			{
				return;
			}
			double x = this.ComputeBounds2().X + this.ComputeBounds2().Width / 2.0;
			double y = this.ComputeBounds2().Y + this.ComputeBounds2().Height / 2.0;
			Point3D boundsCenter = new Point3D(x, y, 0.0);
			// The offset is measured from the middle of the current bounds, not from the stored
			// center. Example: a bounds center of (5, 5) and a point of (8, 6) shift every child
			// by (3, 1).
			Point3D offset = new Point3D(point.X - boundsCenter.X, point.Y - boundsCenter.Y, 0.0);
			foreach (DrawingItem child in this.children)
			{
				child.Translate3(offset, true);
			}
			this.center = new Point3D(point.X, point.Y, 0.0);
			this.Handles[this.Handles.Count - 1].SetPosition(this.center);
		}

		/// <summary>
		/// Children are flipped one by one and the list is rebuilt in reverse, so [A, B, C] becomes
		/// [C', B', A']. Then Refresh recomputes points and handles before the notifications and
		/// the base flip.
		/// </summary>
		public override void Flip()
		{
			this.OnInvalidated();
			List<DrawingItem> list = new List<DrawingItem>();
			for (int i = this.children.Count - 1; i >= 0; i--)
			{
				this.children[i].Flip();
				list.Add(this.children[i]);
			}
			this.children = list;
			this.Refresh();
			this.OnUpdated();
			base.Flip();
		}

		public override List<PointList> GetStrokes()
		{
			List<PointList> list = new List<PointList>();
			// Children are grouped by SplitIntoGroups, the groups are turned into contours by
			// BuildFigures, and the contours are turned into point lists.
			List<List<DrawingItem>> groups = DrawingItem.SplitIntoGroups(this.children, false, true);
			List<Contour> contours = this.BuildFigures(groups, false);
			list.AddRange(MeshExtensions.ToPointLists(contours));
			return list;
		}

		/// <summary>
		/// Treats the index as a position in the children's points laid end to end. Example: with
		/// children of 3 and 2 points, index 4 sets the second child's point 1. An index past the
		/// end changes nothing.
		/// </summary>
		public override void SetPoint(int index, Point3D point)
		{
			int counter = 0;
			foreach (DrawingItem child in this.children)
			{
				for (int i = 0; i < child.Points.Count; i++)
				{
					if (counter++ == index)
					{
						child.Points[i] = point;
						return;
					}
				}
			}
		}

		public override Rect ComputeBounds2()
		{
			// An empty group returns default(Rect), a zero-size rect at the origin.
			Rect result = default(Rect);
			if (this.children.Count > 0)
			{
				result = this.children[0].ComputeBounds2();
				for (int i = 1; i < this.children.Count; i++)
				{
					result = ControlEnabler.UnionRects(result, this.children[i].ComputeBounds2(), 708, 676);
				}
			}
			return result;
		}

		/// <summary>
		/// Joins the strokes of all children into continuous groups. A stroke is appended to the
		/// current group when the group is empty or when the stroke starts where the group's last
		/// edge ends; otherwise it starts a new group. Example: a stroke ending at P followed by
		/// one starting at P are merged, while a third starting elsewhere opens a new group. With
		/// no children, the result holds one empty list.
		/// </summary>
		public override List<List<Edge>> GetStrokeGroups()
		{
			List<List<Edge>> list = new List<List<Edge>>();
			List<Edge> currentStroke = new List<Edge>();
			list.Add(currentStroke);
			List<List<DrawingItem>> segments = DrawingItem.SplitIntoSegments(this.children, true, false);
			foreach (List<DrawingItem> segment in segments)
			{
				foreach (DrawingItem item in segment)
				{
					List<List<Edge>> strokes = item.GetStrokeGroups();
					foreach (List<Edge> stroke in strokes)
					{
						if (currentStroke.Count == 0 || (stroke.Count > 0 && MotionScript.PointsMatch(stroke[0].GetStart(), currentStroke[currentStroke.Count - 1].GetEnd(), 432, 504)))
						{
							currentStroke.AddRange(stroke);
						}
						else
						{
							// The child's own list object becomes the current group, so later
							// matches are appended to that list.
							currentStroke = stroke;
							list.Add(currentStroke);
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Keys that match none of the three branches are ignored.
		/// </summary>
		protected override void OnLoadProperty(BinaryReader reader, string key, DrawingDocument document)
		{
			string name;
			if ((name = key) != null)
			{
				if (!(name == StringDecoder.DecryptString2(687115645)))
				{
					if (!(name == StringDecoder.DecodeString2(1906432701)))
					{
						if (!(name == StringDecoder.DecodeString(540082111)))
						{
							return;
						}
						PathMath.ReadPoints(this.Points, reader);
					}
					else
					{
						this.center = BinaryHelper.ReadPoint(reader);
					}
				}
				else
				{
					// A child record starts with an integer kind code. ShapeGroup2.CreateItem
					// builds the matching item, which then reads its own data and is appended,
					// keeping the saved order.
					DrawingItem item = ShapeGroup2.CreateItem((ElementKind)Polyline3D.ReadInteger(reader, 358, 370), this.Context, null);
					item.Load(reader, document);
					this.children.Add(item);
					return;
				}
				return;
			}
		}

		/// <summary>
		/// Each child is written as a label, its Transform value as an integer and then its own
		/// data. These are followed by the center under the key that OnLoadProperty reads it from,
		/// and then the group's points.
		/// </summary>
		protected override void OnSave(BinaryWriter writer)
		{
			using (List<DrawingItem>.Enumerator enumerator = this.children.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DrawingItem current = enumerator.Current;
					RouteGenerator.WriteLabel(writer, StringDecoder.Decrypt(957506057), 456, 452);
					PrioritizedPlacement.WriteInt(writer, (int)current.Transform, 433, 510);
					current.Save(writer);
				}
			}
			BinaryHelper.WritePoint(writer, StringDecoder.DecodeString2(1906432701), this.center);
			writer.Write(StringDecoder.DecryptString2(687115644));
			PathMath.WritePoints(this.Points, writer);
		}

		/// <summary>
		/// Owned children in drawing order, reordered by OrderChildren and reversed by Flip.
		/// </summary>
		private List<DrawingItem> children;

		/// <summary>
		/// Group center: it is the position of the last handle, is moved with translations and
		/// transforms, and is treated as unset while it is exactly (0, 0).
		/// </summary>
		private Point3D center;
	}
}
