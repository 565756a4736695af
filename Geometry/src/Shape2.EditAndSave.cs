/*
 * Edits, transforms, mirrors and binary-saves the shape's point list and its state. Each geometry
 * edit (Reset with an offset, ApplyTransform, Duplicate) first calls OnRendered and then changes
 * Points. When a rebuild is wanted, it also empties the cached bounds, clears Annotations,
 * recomputes bounds and raises OnChanged. ReadFrom stores linked-element ids in column and
 * endIndex; ResolveLinks later turns them into the anchor and linkedEnd references, and Write
 * turns the references back into ids. Most virtual members are no-op or permissive defaults for
 * subclasses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PririTra.Script;

namespace Geometry
{
	public partial class Shape2 : IDisposable, ICloneable, ItemNode
	{
		/// <summary>
		/// Gives every vertex the current FillColor, with one vertex per point in order; an empty
		/// list yields an empty array.
		/// </summary>
		protected ColoredVertex[] CreateNodes(List<Point3D> points)
		{
			int a = 0;
			ColoredVertex[] vertices = new ColoredVertex[points.Count];
			foreach (Point3D c in points)
			{
				vertices[a++] = new ColoredVertex(c, FillColor);
			}
			return vertices;
		}
		public virtual bool CanEdit()
		{
			return true;
		}
		public virtual bool HitTest(Point3D point)
		{
			return false;
		}
		protected virtual void UpdateColor()
		{
			// Keeps the previous color so the method can return early, with no notifications, when
			// nothing changed.
			System.Windows.Media.Color a = FillColor;
			// Priority: NeedsLayout beats LoadedFlag, and FillColor2 is used only when neither is
			// set.
			if (NeedsLayout)
			{
				FillColor = DefaultStroke;
			}
			else if (LoadedFlag)
			{
				FillColor = DefaultFill;
			}
			else
			{
				FillColor = FillColor2;
			}
			if (!Validator.ColorChanged(a, FillColor, 583, 600))
			{
				return;
			}
			// OnChanging runs before OnReset or RefreshIfNeeded, so subclasses see the new
			// FillColor already assigned.
			this.OnChanging();
			if (ActiveFlag)
			{
				this.OnReset();
			}
			else
			{
				this.RefreshIfNeeded();
			}
		}
		protected virtual void OnChanging()
		{
		}
		/// <summary>
		/// Returns the index of the hit annotation whose Origin is closest to point, or -1 when
		/// NeedsLayout is false or nothing is hit. For example, with hits at index 1 (distance 5)
		/// and index 3 (distance 2), it returns 3. Ties keep the earlier index because the
		/// comparison is strict.
		/// </summary>
		public int FindNearestIndex(Point3D point)
		{
			if (!NeedsLayout)
			{
				return -1;
			}
			if (Annotations.Count == 0)
			{
				// Count is read again by the loop below, so any annotations produced here take
				// part in the scan.
				this.OnChanged();
			}
			int a = -1;
			double c = 0.0;
			for (int d = 0; d < Annotations.Count; d++)
			{
				Annotations[d].SetIsActive(false);
				if (!Annotations[d].HitTest(point))
				{
					continue;
				}
				if (a == -1)
				{
					a = d;
					c = PointMath.Distance(Annotations[d].Origin(), point);
					Annotations[d].SetIsActive(true);
				}
				else
				{
					double e = PointMath.Distance(Annotations[d].Origin(), point);
					if (e < c)
					{
						a = d;
						c = e;
						Annotations[d].SetIsActive(true);
					}
				}
			}
			return a;
		}
		public bool IsNear(Point3D point)
		{
			// An empty point list gives false; the snap tolerance is fetched again for each point
			// and the distance must be strictly below it.
			List<Point3D> list = this.GetPoints(-1);
			foreach (Point3D point3D in list)
			{
				if (PointMath.Distance(point3D, point) < Context.Device().GetFooter().GetSnapTolerance())
				{
					return true;
				}
			}
			return false;
		}
		public virtual void SetPoint(int index, Point3D point)
		{
			this.Recalculate();
		}
		/// <summary>
		/// Forwards the point to OnPointChanged with Z forced to 0.0. When ShowLabels is set, the
		/// call is bracketed by OnRendered and Recalculate.
		/// </summary>
		public void ApplyPointOffset(int index, Point3D point)
		{
			if (ShowLabels)
			{
				this.OnRendered();
			}
			this.OnPointChanged(index, new Point3D(CoordinateReader.GetX(ref point, 318, 345), MainWindow.ReadPointY(ref point, 346, 372), 0.0));
			if (ShowLabels)
			{
				this.Recalculate();
			}
		}
		protected virtual void OnPointChanged(int index, Point3D point)
		{
		}
		/// <summary>
		/// The rebuild runs only when IsRectChanged reports Bounds and MarginRect differ. Copying
		/// Bounds into MarginRect at the end makes the next call compare against the current
		/// bounds.
		/// </summary>
		public virtual void Recalculate()
		{
			RedrawPending = true;
			if (ScriptItemsWindow.IsRectChanged(Bounds, MarginRect, 504, 509))
			{
				ClipRect = PointCloudReader.CreateEmptyRect(440, 485);
				this.UpdateBounds();
			}
			this.OnChanged(System.EventArgs.Empty);
			MarginRect = Bounds;
		}
		public int SegmentCount()
		{
			return Annotations.Count;
		}
		/// <summary>
		/// origin is not used; this is always a plain offset with a full update.
		/// </summary>
		public virtual void Translate3(Point3D offset, Point3D origin)
		{
			this.Reset(offset, true);
		}
		/// <summary>
		/// Adds offset component by component, for example point (1,2,3) with offset (10,0,-1)
		/// becomes (11,2,2). The final OnChanged(EventArgs.Empty) is raised even when update is
		/// false.
		/// </summary>
		public void Reset(Point3D offset, bool update = true)
		{
			this.OnRendered();
			if (this.CanAddPoint(offset))
			{
				for (int a = 0; a < Points.Count; a++)
				{
					Point3D point3D = Points[a];
					Points[a] = new Point3D(CoordinateReader.GetX(ref point3D, 181, 210) + CoordinateReader.GetX(ref offset, 756, 659), MainWindow.ReadPointY(ref point3D, 221, 243) + MainWindow.ReadPointY(ref offset, 514, 556), ArcShape3.ExtractZ(ref point3D, 575, 606) + ArcShape3.ExtractZ(ref offset, 782, 879));
				}
			}
			// Cached bounds and annotations are cleared before ComputeBounds, so they are rebuilt
			// from the moved points.
			if (update)
			{
				IsInitialized = false;
				RedrawPending = true;
				Bounds = PointCloudReader.CreateEmptyRect(164, 249);
				Bounds3D = System.Windows.Media.Media3D.Rect3D.Empty;
				this.RefreshIfNeeded();
				Annotations.Clear();
				this.OnChanged();
				Bounds = System.Windows.Rect.Empty;
				ClipRect = System.Windows.Rect.Empty;
				this.ComputeBounds();
			}
			this.OnChanged(System.EventArgs.Empty);
		}
		protected virtual bool CanAddPoint(Point3D point)
		{
			return true;
		}
		public virtual void OnActivated()
		{
		}
		public virtual void OnDeactivated()
		{
		}
		public void ApplyTransform(Matrix3D transform)
		{
			// The matrix is stored even when CanTransform rejects it and the points stay
			// unchanged.
			matrix = transform;
			if (Enabled)
			{
				this.OnRendered();
			}
			if (this.CanTransform(transform))
			{
				for (int a = 0; a < Points.Count; a++)
				{
					Points[a] = StringExtensions.TransformPoint(Points[a], transform, 450, 511);
				}
			}
			// When Enabled is false the points may be transformed, but no cache rebuild or change
			// event follows.
			if (!Enabled)
			{
				return;
			}
			IsInitialized = false;
			RedrawPending = true;
			Bounds = PointCloudReader.CreateEmptyRect(295, 378);
			Bounds3D = PageSelectionWindow.GetEmptyBounds(701, 725);
			this.RefreshIfNeeded();
			Annotations.Clear();
			this.OnChanged();
			Bounds = PointCloudReader.CreateEmptyRect(228, 185);
			ClipRect = System.Windows.Rect.Empty;
			this.ComputeBounds();
			this.OnChanged(System.EventArgs.Empty);
		}
		protected virtual bool CanTransform(Matrix3D transform)
		{
			return true;
		}
		protected virtual bool CanTransform(System.Windows.Media.Matrix transform)
		{
			return true;
		}
		/// <summary>
		/// With inPlace set, reflects this shape's own points across mirror and returns this.
		/// Otherwise it returns a clone holding the reflected points, detached from Sibling and
		/// Parent and committed. In both paths arc shapes also toggle IsFlipped.
		/// </summary>
		public virtual Shape2 Duplicate(Line2 mirror, bool inPlace = false)
		{
			tag = metadata;
			this.OnRendered();
			if (inPlace)
			{
				for (int a = 0; a < this.Points2().Count; a++)
				{
					this.Points2()[a] = mirror.Reflect(this.Points2()[a]);
				}
				if (Layout() == ShapeKind.Arc)
				{
					((ArcShape3)this).IsFlipped = !((ArcShape3)this).IsFlipped;
				}
				this.OnChanged(System.EventArgs.Empty);
				return this;
			}
			this.OnRendered();
			Shape2 copy = (Shape2)Clone();
			copy.Reset();
			foreach (Point3D current in this.Points2())
			{
				copy.AddPoint(mirror.Reflect(current));
			}
			if (copy.Layout() == ShapeKind.Arc)
			{
				((ArcShape3)copy).IsFlipped = !((ArcShape3)copy).IsFlipped;
			}
			copy.Sibling(null);
			copy.Parent(null);
			copy.Commit();
			this.OnChanged(System.EventArgs.Empty);
			return copy;
		}
		public override string ToString()
		{
			// Formats as GroupId, separator, first point, separator, last point.
			object[] parts = new object[5];
			parts[0] = GroupId;
			parts[1] = StringDecoder.DecodeString3(1419167358);
			parts[2] = Points.GetFirst();
			parts[3] = StringDecoder.DecodeString(1266591361);
			parts[4] = Points.GetLast();
			return ShapeChain.JoinParts(parts, 287, 374);
		}
		protected virtual void OnBeforeLoad(Archive archive)
		{
		}
		protected virtual void LoadIndex(Archive archive)
		{
			string text;
			// A null key means there is nothing to read; a matching key is followed by an int
			// GroupId, which is also passed to LayoutBase.ReserveId.
			if ((text = archive.ReadKey()) == null)
			{
				return;
			}
			if (MeshBuilder.StringEquals(text, StringDecoder.DecodeString3(1419167353), 835, 872))
			{
				GroupId = archive.ReadInt();
				LayoutBase.ReserveId(GroupId);
			}
		}
		protected virtual void OnAfterLoad(Archive archive)
		{
		}
		/// <summary>
		/// Does nothing unless IsHovered is true. An id of -1 means no link and leaves the matching
		/// reference untouched.
		/// </summary>
		public void ResolveLinks()
		{
			if (!this.IsHovered())
			{
				return;
			}
			if (column != -1)
			{
				anchor = metadata.FindElementById(column, true);
			}
			if (endIndex != -1)
			{
				linkedEnd = metadata.FindElementById(endIndex, true);
			}
		}
		public void ReadFrom(BinaryReader reader, DrillDocument document)
		{
			InitializedFlag = true;
			string text = Position3D.ReadText(reader, 362, 366);
			// Reads key/value pairs until either terminator key appears. The first key comes
			// through Position3D.ReadText, later ones through reader.ReadString.
			while (text != StringDecoder.ResolveString2(2082973699) && text != StringDecoder.ResolveString3(1195819647))
			{
				if (text == StringDecoder.ResolveString(1296867033))
				{
					Label = Position3D.ReadText(reader, 766, 762);
				}
				else if (text == StringDecoder.DecodeString(1266591360))
				{
					GroupId = SmoothingFilter.ReadInt(reader, 466, 432);
				}
				else if (text == StringDecoder.Decode(1825513480))
				{
					column = SmoothingFilter.ReadInt(reader, 157, 255);
				}
				else if (text == StringDecoder.DecryptString(65597287))
				{
					endIndex = SmoothingFilter.ReadInt(reader, 567, 597);
				}
				else if (text == StringDecoder.ResolveString2(2082973708))
				{
					IsSelected = PririTra.Script.Drill.ReadBool(reader, 310, 331);
				}
				else if (text == StringDecoder.ResolveString(1296867032))
				{
					FillColor2 = PointSerializer.ReadColor(reader);
				}
				else
				{
					// Unknown keys go to ReadExtra, which must consume that key's value so the
					// next ReadString lands on a key.
					this.ReadExtra(reader, text, document);
				}
				text = reader.ReadString();
			}
			// Bounds are computed only after every key has been read.
			this.ComputeBounds();
		}
		protected virtual void ReadExtra(BinaryReader reader, string key, DrillDocument document)
		{
		}
		public void Write(BinaryWriter writer)
		{
			// Ids are refreshed from the live references before writing; a null reference is
			// written as -1, which ResolveLinks treats as no link.
			column = ((anchor != null) ? anchor.GroupId : -1);
			endIndex = ((linkedEnd != null) ? linkedEnd.GroupId : -1);
			PointSerializer.WriteString(writer, StringDecoder.DecryptString(65597284), Label);
			PointSerializer.WriteInt(writer, StringDecoder.DecodeString4(877434005), GroupId);
			PointSerializer.WriteInt(writer, StringDecoder.ResolveString(1296867039), column);
			PointSerializer.WriteInt(writer, StringDecoder.DecodeString2(673209486), endIndex);
			PointSerializer.WriteBool(writer, StringDecoder.Decode(1825513479), IsSelected);
			// FillColor2 is written only for unselected shapes, so on load it is set only when its
			// key is present.
			if (!IsSelected)
			{
				PointSerializer.WriteColor(writer, StringDecoder.DecodeString5(1122166565), FillColor2);
			}
			// Subclass data goes between the base fields and the closing marker, which must stay
			// last.
			this.OnSave(writer);
			PageSettings2.WriteString(writer, StringDecoder.DecodeString4(877434004), 647, 715);
		}
		protected virtual void OnSave(BinaryWriter writer)
		{
		}
		public virtual bool Contains(Point3D point)
		{
			return false;
		}
		/// <summary>
		/// Base snap-point and shape queries return a new empty list on each call.
		/// </summary>
		public virtual List<Point3D> GetSnapPoints(Shape2 other)
		{
			return new List<Point3D>();
		}
		public virtual List<Point3D> GetSnapPointsFor(Shape2 other, int index)
		{
			return new List<Point3D>();
		}
		public virtual List<Shape2> FindShapesAt(Point3D point, bool deep = true)
		{
			return new List<Shape2>();
		}
	}
}
