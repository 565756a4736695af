using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
	/// <summary>
	/// The state, links, events and base hooks of a drawing item that the other pieces of the
	/// class and its subclasses read. It follows the same design as Shape2, the drawing element of
	/// the program's own version.
	/// </summary>
	public partial class DrawingItem
	{
		public VertexBufferManager Context;
		protected BufferManager view;
		public PointList Points;
		public Color CurrentColor;
		public Color StrokeColor;
		public ResourceHandle Layers;
		public int Index;
		public bool HasMatrix;
		public ElementKind Style;
		public Rect Bounds;
		public Rect CachedBounds;
		public Rect FinalBounds;
		public double Zoom;
		public bool IsHighlighted;
		public bool IsLoaded;
		public List<RingMarker> Handles;
		public double Weight;
		public bool IsDirty;
		public int Id;
		public bool IsClosed;
		public bool NeedsRedraw;
		public bool NeedsUpdate;
		public Rect3D Bounds3D;
		public bool IsNotifying;
		public string Label;
		public ShapeGroup2 Formatter;
		public object Owner;
		public int Depth;
		public int EndId;
		public bool HasCache;
		public Profile Hatch;
		public virtual double Scale { get; set; }
		public double ScaleY;
		public List<List<Point3D>> Polylines;
		public List<ResourceHandle> Annotations;
		public XGraphics Canvas;
		protected DrawingItem Previous;
		protected DrawingItem Next;
		protected double rotation;
		protected bool isRendered;
		private bool isHovered;
		private bool isRemoving;
		private bool disposed;

		public static double BaseScale;
		public static double AltScale;
		public static double Tolerance;
		public static Color DefaultColor;
		public static Color HighlightColor;
		public static Color AccentColor;
		public static bool ShowGrid;
		public static double DefaultSpacing;
		public static bool SnapToGrid;
		public static bool AllowOverlap;
		public static Rect DefaultBounds;

		public event EventHandler Changed;
		public event EventHandler Invalidated;

		public DrawingItem(string name, VertexBufferManager context, bool initialize = true)
		{
			// A null name is replaced by a resolved default. The other constructor keeps null as
			// given.
			this.Label = (name == null) ? StringDecoder.ResolveString(1296867048) : name;
			this.Context = context;
			this.HasCache = true;
			this.Points = new PointList();
			this.StrokeColor = TerrainRenderer.PickNamedColor(605, 527);
			this.CurrentColor = this.StrokeColor;
			this.HasMatrix = false;
			this.Hatch = null;
			this.Handles = new List<RingMarker>();
			this.Zoom = 1.0;
			this.CachedBounds = Rect.Empty;
			// Pass false to skip taking an id; Id then stays 0 until it is set or loaded.
			if (initialize)
			{
				this.Id = ModelBase.NextId();
			}
			// -1 means no former neighbour has been recorded yet.
			this.Depth = this.EndId = -1;
			this.Bounds3D = Rect3D.Empty;
			this.Scale = 1.0;
			this.NeedsRedraw = true;
			this.disposed = false;
		}

		public DrawingItem(string name, VertexBufferManager context, BufferManager viewPort, bool initialize = true)
		{
			this.Label = name;
			this.Context = context;
			this.view = viewPort;
			this.HasCache = true;
			this.Points = new PointList();
			this.StrokeColor = TerrainRenderer.PickNamedColor(735, 653);
			this.CurrentColor = this.StrokeColor;
			this.HasMatrix = false;
			this.Hatch = null;
			this.Handles = new List<RingMarker>();
			this.Zoom = 1.0;
			this.CachedBounds = Rect.Empty;
			if (initialize)
			{
				this.Id = ModelBase.NextId();
			}
			this.Depth = this.EndId = -1;
			this.Bounds3D = Rect3D.Empty;
			this.Scale = 1.0;
			this.NeedsRedraw = true;
			this.disposed = false;
		}

		public ElementKind Transform
		{
			get { return this.Style; }
		}

		public ElementKind GetElementKind()
		{
			return this.Style;
		}

		/// <summary>
		/// The colour given to the item. Setting a new one recolours it and tells listeners.
		/// </summary>
		public Color Color
		{
			get { return this.StrokeColor; }
			set
			{
				if (this.StrokeColor != value)
				{
					this.StrokeColor = value;
					this.UpdateColor();
					this.OnChanged(EventArgs.Empty);
				}
			}
		}

		public string Name
		{
			get { return this.Label; }
			set { this.Label = value; }
		}

		public object Tag
		{
			get { return this.Owner; }
			set { this.Owner = value; }
		}

		/// <summary>
		/// The id that links, layers and files use for the item.
		/// </summary>
		public int ZOrder
		{
			get { return this.Id; }
			set { this.Id = value; }
		}

		/// <summary>
		/// The item's angle in degrees.
		/// </summary>
		public double Width
		{
			get { return this.Weight; }
			set
			{
				if (this.Weight != value)
				{
					this.Weight = value;
					this.OnChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The length of the item's drawn outline, summed by the subclasses when they lay it out.
		/// </summary>
		public double Rotation
		{
			get { return this.rotation; }
		}

		/// <summary>
		/// The padded bounds used for the first, coarse hover test.
		/// </summary>
		public Rect Extent
		{
			get { return this.CachedBounds; }
		}

		public VertexBufferManager VertexContext
		{
			get { return this.Context; }
		}

		public Point3D MinCorner
		{
			get { return this.Points.FirstPoint(); }
		}

		public Point3D MaxCorner
		{
			get { return this.Points.LastPoint(); }
		}

		/// <summary>
		/// Only items that have this set take part in chaining.
		/// </summary>
		public bool HasChanged
		{
			get { return this.IsClosed; }
		}

		/// <summary>
		/// Whether the item is selected. Setting it recolours the item.
		/// </summary>
		public virtual bool IsHidden
		{
			get { return this.IsHighlighted; }
			set
			{
				this.IsHighlighted = value;
				this.UpdateColor();
			}
		}

		/// <summary>
		/// Whether the cursor is over the item. Leaving it deselects every handle; entering does
		/// not select them again.
		/// </summary>
		public bool IsFrozen
		{
			get { return this.isHovered; }
			set
			{
				if (this.isHovered != value)
				{
					this.isHovered = value;
					this.UpdateColor();
					if (!this.isHovered)
					{
						foreach (RingMarker handle in this.Handles)
						{
							handle.Selected = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Set while the item is being read from a file, and cleared once the whole file is in.
		/// </summary>
		public bool IsSuspended
		{
			get { return this.IsLoaded; }
			set { this.IsLoaded = value; }
		}

		/// <summary>
		/// The item linked before this one. Clearing it keeps the old neighbour's id in Depth.
		/// </summary>
		public DrawingItem Parent
		{
			get { return this.Previous; }
			set
			{
				if (this.Previous != null && value == null)
				{
					this.Depth = this.Previous.Id;
				}
				this.Previous = value;
			}
		}

		/// <summary>
		/// The item linked after this one. Clearing it keeps the old neighbour's id in EndId.
		/// </summary>
		public DrawingItem Anchor
		{
			get { return this.Next; }
			set
			{
				if (this.Next != null && value == null)
				{
					this.EndId = this.Next.Id;
				}
				this.Next = value;
			}
		}

		/// <summary>
		/// The layer holding the item. Setting it takes the item out of its old layer and adds it
		/// to the new one, where it takes the layer's tint while HasCache is set.
		/// </summary>
		public ShapeGroup2 Layer
		{
			get { return this.Formatter; }
			set
			{
				if (this.Formatter == null)
				{
					this.NeedsRedraw = true;
				}
				if (this.Formatter == value)
				{
					return;
				}
				// isRemoving guards against the layer calling back into this setter while it
				// removes the item.
				if (this.Formatter != null && !this.isRemoving)
				{
					this.isRemoving = true;
					this.Formatter.RemoveItem(this);
					this.isRemoving = false;
				}
				this.Formatter = value;
				if (this.Formatter != null)
				{
					this.Formatter.AddItem(this);
					if (this.HasCache)
					{
						this.StrokeColor = this.Formatter.GetTint();
					}
					// A disposed item has released its meshes, so they are built again.
					if (this.disposed)
					{
						this.Refresh();
					}
					this.UpdateColor();
				}
			}
		}

		/// <summary>
		/// The line style (dash profile) the item is drawn with: Hatch under the name groups
		/// override to pass it on to their children.
		/// </summary>
		public virtual Profile LineStyle
		{
			get { return this.Hatch; }
			set { this.Hatch = value; }
		}

		public virtual VertexBufferManager Document
		{
			get { return this.Context; }
			set
			{
				// A new manager drops every handle and rebuilds the meshes.
				this.Context = value;
				this.Handles.Clear();
				this.Refresh();
			}
		}

		public virtual BufferManager ViewPort
		{
			get { return this.view; }
			set { this.view = value; }
		}

		public virtual void Bind(VertexBufferManager context, BufferManager viewPort)
		{
			this.view = viewPort;
			this.Document = context;
		}

		public static double DefaultScale
		{
			get { return Tolerance; }
		}

		/// <summary>
		/// Segments are released only while Context is set. The item is marked disposed either
		/// way, so joining a layer later rebuilds it.
		/// </summary>
		public virtual void Dispose()
		{
			if (this.Context != null && this.Annotations != null)
			{
				foreach (ResourceHandle handle in this.Annotations)
				{
					this.Context.RemoveMesh(handle);
				}
			}
			this.disposed = true;
		}

		public object Clone()
		{
			return this.CreateCopy(false);
		}

		bool IFontProvider.SetValue(int index, object value)
		{
			return this.TryUpdate(index, value);
		}

		string IFontProvider.GetLabel(int index)
		{
			return this.GetName(index);
		}

		/// <summary>
		/// Sets whether the item takes its layer's tint (HasCache), as Shape2.IsReady does.
		/// </summary>
		public void IsReady(bool value)
		{
			this.HasCache = value;
		}

		bool IFontProvider.IsModified()
		{
			return this.IsReady();
		}

		int[] IFontProvider.GetIndexList()
		{
			return this.GetCounts();
		}

		int[] IFontProvider.FormatHelper()
		{
			return this.GetSegmentIndices();
		}

		/// <summary>
		/// The listeners are told only while the item is in a layer. NeedsRedraw is cleared either
		/// way.
		/// </summary>
		protected virtual void OnChanged(EventArgs e)
		{
			if (this.Changed != null && this.Formatter != null)
			{
				this.Changed(this, e);
			}
			this.NeedsRedraw = false;
		}

		protected virtual void OnInvalidated()
		{
			if (this.Invalidated != null)
			{
				this.Invalidated(this, EventArgs.Empty);
			}
		}

		public void Invalidate()
		{
			this.OnInvalidated();
		}

		/// <summary>
		/// Marks the item for redraw, renews the padded bounds when the bounds moved since the last
		/// call, and tells listeners.
		/// </summary>
		public virtual void OnUpdated()
		{
			this.NeedsRedraw = true;
			if (this.Bounds != this.FinalBounds)
			{
				this.CachedBounds = Rect.Empty;
				this.ComputeBounds3();
			}
			this.OnChanged(EventArgs.Empty);
			// FinalBounds remembers the bounds for the next call.
			this.FinalBounds = this.Bounds;
		}

		public void Refresh3()
		{
			this.OnUpdated();
		}

		public virtual void OnDeselected()
		{
		}

		public void DrawIfVisible()
		{
			this.Refresh2();
		}

		/// <summary>
		/// The drawing colour follows the state: selected first, then hovered, then the item's own
		/// colour. Nothing is refreshed when it did not change.
		/// </summary>
		protected virtual void UpdateColor()
		{
			Color previous = this.CurrentColor;
			if (this.IsHighlighted)
			{
				this.CurrentColor = HighlightColor;
			}
			else if (this.isHovered)
			{
				this.CurrentColor = DefaultColor;
			}
			else
			{
				this.CurrentColor = this.StrokeColor;
			}
			if (previous == this.CurrentColor)
			{
				return;
			}
			this.ResetState();
			// Face and mesh items draw their colour each pass, so only line items lay out again.
			if (!this.isRendered)
			{
				this.UpdateLayout();
			}
		}

		protected virtual void ResetState()
		{
		}

		/// <summary>
		/// One vertex per point, all in the current drawing colour.
		/// </summary>
		protected ColoredVertex[] CreateControlPoints(List<Point3D> points)
		{
			int index = 0;
			ColoredVertex[] vertices = new ColoredVertex[points.Count];
			foreach (Point3D point in points)
			{
				vertices[index++] = new ColoredVertex(point, this.CurrentColor);
			}
			return vertices;
		}

		public virtual bool HitTest(Point3D point)
		{
			return false;
		}

		/// <summary>
		/// Returns the index of the hit handle lying closest to the point, or -1 when no handle is
		/// hit or the item is not selected. Handles are built first if there are none.
		/// </summary>
		public int FindNearestIndex(Point3D point)
		{
			if (!this.IsHighlighted)
			{
				return -1;
			}
			if (this.Handles.Count == 0)
			{
				this.OnChildrenChanged();
			}
			int found = -1;
			double nearest = 0.0;
			for (int i = 0; i < this.Handles.Count; i++)
			{
				this.Handles[i].Selected = false;
				if (!this.Handles[i].HitTest(point))
				{
					continue;
				}
				double distance = VectorMath.Distance(this.Handles[i].GetPosition(), point);
				if (found == -1 || distance < nearest)
				{
					found = i;
					nearest = distance;
					this.Handles[i].Selected = true;
				}
			}
			return found;
		}

		/// <summary>
		/// True when one of the item's points lies closer to the point than the pick distance.
		/// </summary>
		public bool IsNearPoint(Point3D point)
		{
			foreach (Point3D current in this.GetPoints(-1))
			{
				if (VectorMath.Distance(current, point) < BaseScale)
				{
					return true;
				}
			}
			return false;
		}

		public int VertexCount()
		{
			return this.Points.Count;
		}

		/// <summary>
		/// Moves the point at index to the given place, dropping its Z. Listeners are told before
		/// and after while ShowGrid is set.
		/// </summary>
		public void MovePoint(int index, Point3D point)
		{
			if (ShowGrid)
			{
				this.OnInvalidated();
			}
			this.OnPointMoved(index, new Point3D(point.X, point.Y, 0.0));
			if (ShowGrid)
			{
				this.OnUpdated();
			}
		}

		protected virtual void OnPointMoved(int index, Point3D point)
		{
		}

		public virtual void OnPointChanged(int index, Point3D offset)
		{
		}

		public virtual void Offset(Point3D delta, Point3D position)
		{
			this.Translate3(delta, true);
		}

		/// <summary>
		/// Adds offset to every point when CanAddPoint allows it. With update set, the bounds and
		/// handles are dropped and rebuilt from the moved points.
		/// </summary>
		public void Translate3(Point3D offset, bool update = true)
		{
			this.OnInvalidated();
			if (this.CanAddPoint(offset))
			{
				for (int i = 0; i < this.Points.Count; i++)
				{
					Point3D point = this.Points[i];
					this.Points[i] = new Point3D(point.X + offset.X, point.Y + offset.Y, point.Z + offset.Z);
				}
			}
			if (update)
			{
				this.IsDirty = false;
				this.NeedsRedraw = true;
				this.Bounds = Rect.Empty;
				this.Bounds3D = Rect3D.Empty;
				this.UpdateLayout();
				// Handles are cleared before they are rebuilt from the moved points.
				this.Handles.Clear();
				this.OnChildrenChanged();
				this.Bounds = Rect.Empty;
				this.CachedBounds = Rect.Empty;
				this.ComputeBounds();
			}
			this.OnChanged(EventArgs.Empty);
		}

		protected virtual bool CanAddPoint(Point3D offset)
		{
			return true;
		}

		/// <summary>
		/// The points change whenever CanTransform allows it; the caches are rebuilt only once the
		/// item is finished.
		/// </summary>
		public void ApplyTransform(Matrix3D transform)
		{
			if (this.HasMatrix)
			{
				this.OnInvalidated();
			}
			if (this.CanTransform(transform))
			{
				for (int i = 0; i < this.Points.Count; i++)
				{
					this.Points[i] = transform.Transform(this.Points[i]);
				}
			}
			if (!this.HasMatrix)
			{
				return;
			}
			this.IsDirty = false;
			this.NeedsRedraw = true;
			this.Bounds = Rect.Empty;
			this.Bounds3D = Rect3D.Empty;
			this.UpdateLayout();
			this.Handles.Clear();
			this.OnChildrenChanged();
			this.Bounds = Rect.Empty;
			this.CachedBounds = Rect.Empty;
			this.ComputeBounds();
			this.OnChanged(EventArgs.Empty);
		}

		protected virtual bool CanTransform(Matrix3D transform)
		{
			return true;
		}

		/// <summary>
		/// Mirrors the item about the line. In place, this item's points are mirrored and the item
		/// itself is returned; otherwise a clone is emptied, given the mirrored points, unlinked
		/// and finished. The layer is kept in Tag so the caller can put copies back into it.
		/// </summary>
		public virtual DrawingItem Transformed(Line2 mirror, bool inPlace)
		{
			this.Owner = this.Formatter;
			this.OnInvalidated();
			if (inPlace)
			{
				for (int i = 0; i < this.Points.Count; i++)
				{
					this.Points[i] = mirror.Reflect(this.Points[i]);
				}
				this.OnChanged(EventArgs.Empty);
				return this;
			}
			this.OnInvalidated();
			DrawingItem copy = (DrawingItem)this.Clone();
			copy.Reset();
			foreach (Point3D point in this.Points)
			{
				copy.AddPoint(mirror.Reflect(point));
			}
			copy.Anchor = null;
			copy.Parent = null;
			copy.Finish();
			this.OnChanged(EventArgs.Empty);
			return copy;
		}

		/// <summary>
		/// Gives the X/Y extent of the points, ignoring Z, or Rect.Empty when there are none.
		/// </summary>
		public virtual Rect ComputeBounds2()
		{
			if (this.Points.Count == 0)
			{
				return Rect.Empty;
			}
			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;
			foreach (Point3D point in this.Points)
			{
				minX = Math.Min(minX, point.X);
				maxX = Math.Max(maxX, point.X);
				minY = Math.Min(minY, point.Y);
				maxY = Math.Max(maxY, point.Y);
			}
			return new Rect(minX, minY, maxX - minX, maxY - minY);
		}

		public Rect3D GetBounds3D2()
		{
			// The 3D bounds are computed lazily and kept for as long as they are not empty.
			if (this.Bounds3D.IsEmpty)
			{
				this.Bounds3D = this.GetBounds3D();
			}
			return this.Bounds3D;
		}

		/// <summary>
		/// Whether the point lies on the item. The base item has no outline to test.
		/// </summary>
		public virtual bool BinaryIO(Point3D point)
		{
			return false;
		}

		public virtual List<Point3D> GetIntersectionPoints(DrawingItem other)
		{
			return new List<Point3D>();
		}

		public virtual List<Point3D> GetEdgePoints(DrawingItem other, int index)
		{
			return new List<Point3D>();
		}

		public virtual List<DrawingItem> SplitAt(Point3D point, bool keep)
		{
			return new List<DrawingItem>();
		}

		protected virtual void OnRecordApplied(IArchive record)
		{
		}

		protected virtual void OnRecordRead(IArchive record)
		{
		}

		protected virtual void ReadId(IArchive record)
		{
			string key;
			if ((key = record.ReadKey()) == null)
			{
				return;
			}
			if (key == StringDecoder.DecodeString3(1419167353))
			{
				this.Id = record.ReadInt();
				// Registering the loaded id keeps items made later from being given the same one.
				ModelBase.RegisterId(this.Id);
			}
		}

		/// <summary>
		/// Reads key/value records until an end key; the base keys are read here and any other key
		/// goes to OnLoadProperty, so subclasses read their own.
		/// </summary>
		public void Load(BinaryReader reader, DrawingDocument document)
		{
			this.IsLoaded = true;
			string key = reader.ReadString();
			while (key != StringDecoder.ResolveString2(2082973699) && key != StringDecoder.ResolveString3(1195819647))
			{
				if (key == StringDecoder.ResolveString(1296867033))
				{
					this.Label = reader.ReadString();
				}
				else if (key == StringDecoder.DecodeString(1266591360))
				{
					this.Id = reader.ReadInt32();
				}
				else if (key == StringDecoder.Decode(1825513480))
				{
					this.Depth = reader.ReadInt32();
				}
				else if (key == StringDecoder.DecryptString(65597287))
				{
					this.EndId = reader.ReadInt32();
				}
				else if (key == StringDecoder.ResolveString2(2082973708))
				{
					this.HasCache = reader.ReadBoolean();
				}
				else if (key == StringDecoder.ResolveString(1296867032))
				{
					this.StrokeColor = BinaryHelper.ReadColor(reader);
				}
				else
				{
					this.OnLoadProperty(reader, key, document);
				}
				key = reader.ReadString();
			}
			this.ComputeBounds();
		}

		protected virtual void OnLoadProperty(BinaryReader reader, string name, DrawingDocument document)
		{
		}

		/// <summary>
		/// Links are written as ids, -1 for none; AfterLoad turns them back into items once the
		/// whole layer is in.
		/// </summary>
		public void Save(BinaryWriter writer)
		{
			this.Depth = (this.Previous != null) ? this.Previous.Id : -1;
			this.EndId = (this.Next != null) ? this.Next.Id : -1;
			BinaryHelper.WriteString(writer, StringDecoder.DecryptString(65597284), this.Label);
			BinaryHelper.WriteInt(writer, StringDecoder.DecodeString4(877434005), this.Id);
			BinaryHelper.WriteInt(writer, StringDecoder.ResolveString(1296867039), this.Depth);
			BinaryHelper.WriteInt(writer, StringDecoder.DecodeString2(673209486), this.EndId);
			BinaryHelper.WriteBool(writer, StringDecoder.Decode(1825513479), this.HasCache);
			// The colour is written only when the item does not take the layer's tint.
			if (!this.HasCache)
			{
				BinaryHelper.WriteColor(writer, StringDecoder.DecodeString5(1122166565), this.StrokeColor);
			}
			// Subclass fields come after the base fields and before the end key.
			this.OnSave(writer);
			writer.Write(StringDecoder.DecodeString4(877434004));
		}

		protected virtual void OnSave(BinaryWriter writer)
		{
		}

		/// <summary>
		/// Runs after every item is loaded, because a linked item may come later in the file. A
		/// stored id of -1 leaves the link as it is.
		/// </summary>
		public void AfterLoad()
		{
			if (!this.IsClosed)
			{
				return;
			}
			if (this.Depth != -1)
			{
				this.Previous = this.Formatter.FindItemById(this.Depth, true);
			}
			if (this.EndId != -1)
			{
				this.Next = this.Formatter.FindItemById(this.EndId, true);
			}
		}
	}
}
