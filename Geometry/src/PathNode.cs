/*
 * Holds a drawable node built from a 3D polyline, with its colors, outline thickness, z-order,
 * parent links, host layer and child markers, and raises Changed and Redrawn events. Setters that
 * alter appearance call ApplyColorState and often OnChanged, setters that alter the outline call
 * UpdateLayout, and SetStyle clears the markers before RefreshGeometry rebuilds them.
 * ApplyHostCanvas or Attach places the node on a Layer3 and, while the node is enabled, copies the
 * layer's fill color. Changed fires only while the node has a host layer and events are not
 * suppressed. The pending-redraw flag starts true and is cleared by every change notification.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PririTra.Script;
namespace Geometry
{
    public partial class PathNode : IDisposable, ICloneable, BaseRecordSource
	{
		protected BufferManager Style;
		protected BufferFactory Renderer;
		protected Color ActiveColor;
		protected Color FillColor;
		protected Polyline3D Points;
		protected BufferSlice Key;
		protected int Index;
		protected bool Initialized;
		protected ShapeKind Anchor;
		protected Rect Bounds;
		protected Rect ClipBounds;
		protected double Scale;
		protected Rect DirtyRect;
		protected PolylineSeries Selection;
		protected bool IsHighlighted;
		protected bool IsHovered;
		protected List<ShapeMarker> Children;
		protected double Angle;
		protected bool IsDirty;
		protected int Depth;
		protected bool CanHitTest;
		protected double Opacity;
		protected bool IsDirty2;
		protected Rect3D Bounds3D;
		/// <summary>
		/// Set only around the call to the old host's Detach in ApplyHostCanvas, so that a nested
		/// call arriving while that call runs skips a second Detach.
		/// </summary>
		private bool isReentrant;
		private Matrix3D Transform;
		protected string Name;
		private Layer3 Registry;
		private object tag;
		private PathNode parent;
		private PathNode Next;
		/// <summary>
		/// Holds the Depth of the last parent that was cleared through SetParent. It is -1 until
		/// that happens.
		/// </summary>
		private int ParentId;
		/// <summary>
		/// Holds the Depth of the last pending parent that was cleared through SetPendingParent, or
		/// -1.
		/// </summary>
		private int SiblingId;
		private bool suppressEvents;
		private Section2 Outline;
		/// <summary>
		/// Outline thickness. A value above 1 alone makes IsOutlineVisible return true.
		/// </summary>
		private double Scale2;
		private double ScaleY;
		private List<List<Point3D>> Contours;
		private List<BufferSlice> Annotations;
		protected PdfSharp.Drawing.XGraphics Canvas;
		protected bool IsBatching;
		protected bool IsEnabled;
		protected bool IsDisposed;
		protected bool IsFocusable;
		protected bool IsHovered2;
		public static double DefaultScale;
		public static double DefaultHeight;
		private static double sharedScale;
		public static Color DefaultFillColor;
		public static Color EndColor;
		public static Color MidColor;
		public static Rect DefaultBounds;
		public static bool IsEnabled2 = false;
		public static double DefaultRotation;
		public static bool ShowLabels;
		public static bool AllowMerge = false;
		private EventHandler Changed;
		private EventHandler Redrawn;
		[SpecialName]
		public static double GetSharedScale()
		{
			return sharedScale;
		}
		[SpecialName]
		public static void SetSharedScale(double value)
		{
			sharedScale = value;
		}
		[SpecialName]
		public bool IsOutlineVisible()
		{
			// The outline counts as visible when it holds values. Otherwise visibility depends
			// only on thickness: with no values, a thickness of 1 gives false and 1.5 gives true.
			if (Outline != null)
			{
				if(Outline.Values().Length > 0)
				{
					return true;
				}
				else
				{
					return Scale2 > 1;
				}
			}
			return Scale2 > 1;
		}
		[SpecialName]
		public Color GetFillColor()
		{
			return FillColor;
		}
		[SpecialName]
		public void SetFillColor(Color value)
		{
			// Returns early on an equal color, so no color update runs and Changed is not raised.
			if (FillColor == value)
			{
				return;
			}
			FillColor = value;
			ApplyColorState();
			OnChanged(EventArgs.Empty);
		}
		[SpecialName]
		public virtual Section2 GetOutline()
		{
			return Outline;
		}
		[SpecialName]
		public virtual void SetOutline(Section2 value)
		{
			Outline = value;
			UpdateLayout();
		}
		[SpecialName]
		public virtual double GetThickness()
		{
			return Scale2;
		}
		[SpecialName]
		public virtual void SetThickness(double value)
		{
			Scale2 = value;
			UpdateLayout();
		}
		[SpecialName]
		public bool IsInitialized()
		{
			return Initialized;
		}
		[SpecialName]
		public bool IsRedrawPending()
		{
			return IsDirty2;
		}
		[SpecialName]
		public string GetName()
		{
			return Name;
		}
		[SpecialName]
		public void SetName(string value)
		{
			Name = value;
		}
		[SpecialName]
		public object GetTag()
		{
			return tag;
		}
		[SpecialName]
		public void SetTag(object value)
		{
			tag = value;
		}
		[SpecialName]
		public Rect GetLayoutBounds()
		{
			return Bounds;
		}
		[SpecialName]
		public Rect GetViewBounds()
		{
			return ClipBounds;
		}
		[SpecialName]
		public virtual Polyline3D GetPointSet()
		{
			return Points;
		}
		[SpecialName]
		public virtual bool GetIsVisible()
		{
			return IsHighlighted;
		}
		[SpecialName]
		public virtual void SetIsVisible(bool value)
		{
			IsHighlighted = value;
			ApplyColorState();
		}
		[SpecialName]
		public virtual BufferManager GetStyle()
		{
			return Style;
		}
		[SpecialName]
		public virtual void SetStyle(BufferManager value)
		{
			Style = value;
			// Markers belong to the previous style, so they are dropped before RefreshGeometry
			// rebuilds the geometry with the new one.
			Children.Clear();
			RefreshGeometry();
		}
		[SpecialName]
		public virtual BufferFactory GetRenderer()
		{
			return null;
		}
		[SpecialName]
		public virtual void SetRenderer(BufferFactory value)
		{
		}
		[SpecialName]
		public ShapeKind GetAnchor()
		{
			return Anchor;
		}
		[SpecialName]
		public double GetAngle()
		{
			return Angle;
		}
		[SpecialName]
		public void SetAngle(double value)
		{
			if (Angle == value)
			{
				return;
			}
			Angle = value;
			OnChanged(EventArgs.Empty);
		}
		[SpecialName]
		public virtual double GetOpacity()
		{
			return Opacity;
		}
		[SpecialName]
		public virtual void SetOpacity(double value)
		{
			Opacity = value;
		}
		[SpecialName]
		public PathNode GetParent()
		{
			return parent;
		}
		[SpecialName]
		public void SetParent(PathNode value)
		{
			// The old parent's Depth is recorded only when an existing parent is cleared to null.
			// Replacing one parent with another leaves ParentId unchanged.
			if (parent != null)
			{
				if (value == null)
				{
					ParentId = parent.Depth;
				}
			}
			parent = value;
		}
		[SpecialName]
		public PathNode GetPendingParent()
		{
			return Next;
		}
		[SpecialName]
		public void SetPendingParent(PathNode value)
		{
			// Same rule as SetParent: SiblingId captures the old node's Depth only when a non-null
			// value is cleared.
			if (Next != null)
			{
				if (value == null)
				{
					SiblingId = Next.Depth;
				}
			}
			Next = value;
		}
		[SpecialName]
		public int GetParentZOrder()
		{
			return ParentId;
		}
		[SpecialName]
		public int GetPendingZOrder()
		{
			return SiblingId;
		}
		[SpecialName]
		public bool IsHitTestable()
		{
			return CanHitTest;
		}
		[SpecialName]
		public Layer3 GetHostCanvas()
		{
			return Registry;
		}
		[SpecialName]
		public void ApplyHostCanvas(Layer3 value)
		{
			// A node that had no host is marked as needing a redraw, even when the new value is
			// also null.
			if (Registry == null)
			{
				IsDirty2 = true;
			}
			if (Registry == value)
			{
				return;
			}
			// When the old host's Detach calls back into this method, the guard stops a second
			// Detach. Registry is still reassigned below.
			if (Registry != null && !isReentrant)
			{
				isReentrant = true;
				Registry.Detach(this);
				isReentrant = false;
			}
			Registry = value;
			if (Registry == null)
			{
				return;
			}
			Registry.Insert(this);
			if (IsEnabled)
			{
				// An enabled node takes its fill color from the new host. The field is written
				// directly, so SetFillColor's equality check and its Changed event are bypassed.
				FillColor = Registry.FillColor;
			}
			// A node already marked disposed rebuilds its geometry when it is given a host.
			if (IsDisposed)
			{
				RefreshGeometry();
			}
			ApplyColorState();
		}
		public void Attach(Layer3 value)
		{
			// Does nothing when the layer is null or already holds this node. Unlike
			// ApplyHostCanvas, this method does not detach the node from a previous host and does
			// not mark it dirty.
			if (value == null || value.Contains(this))
			{
				return;
			}
			Registry = value;
			if (Style == null)
			{
				// A node created without a style takes the layer's style. A style that is already
				// set is kept.
				Style = value.GetStyle();
			}
			value.Insert(this);
			if (IsEnabled)
			{
				FillColor = value.FillColor;
			}
			ApplyColorState();
		}
		[SpecialName]
		public virtual int GetZOrder()
		{
			return Depth;
		}
		[SpecialName]
		public virtual void SetZOrder(int value)
		{
			Depth = value;
		}
		[SpecialName]
		public bool GetLocked()
		{
			return IsHovered;
		}
		[SpecialName]
		public void SetLocked(bool value)
		{
			if (IsHovered == value)
			{
				return;
			}

			IsHovered = value;
			ApplyColorState();

			// Markers are cleared only on unlocking. Locking leaves their state as it is.
			if (!IsHovered)
			{
				foreach (ShapeMarker marker in Children)
				{
					marker.SetDirty(false);
				}
			}
		}
		[SpecialName]
		public Point3D GetMinPoint()
		{
			// Returns the first point in stored order, which need not have the smallest
			// coordinates.
			return Points.First();
		}
		[SpecialName]
		public Point3D GetMaxPoint()
		{
			return Points.Last();
		}
		[SpecialName]
		public virtual Rect ComputeBounds()
		{
			// The loop starts from inverted extremes so the first point sets both minimum and
			// maximum. Z is ignored. For example, the points (1,5,0) and (4,2,9) give
			// Rect(1,2,3,3).
			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;
			if (Points.Count > 0)
			{
				foreach (Point3D point in Points)
				{
					if (point.X < minX)
					{
						minX = point.X;
					}
					if (point.X > maxX)
					{
						maxX = point.X;
					}
					if (point.Y < minY)
					{
						minY = point.Y;
					}
					if (point.Y > maxY)
					{
						maxY = point.Y;
					}
				}

				return new Rect(minX, minY, (maxX - minX), (maxY - minY));
			}

			// With no points the result is Rect.Empty, not a zero-sized rectangle at the origin.
			return Rect.Empty;
		}
		[SpecialName]
		public Rect3D GetBounds3D()
		{
			// Caches the result. GetBounds3D2 runs again only while the cached box is empty, and
			// the constructors set it to an empty box.
			if (Bounds3D.IsEmpty)
			{
				Bounds3D = GetBounds3D2();
			}
			return Bounds3D;
		}
		[SpecialName]
		public List<ShapeMarker> GetChildren()
		{
			return Children;
		}
		[SpecialName]
		public void SetBatching(bool value)
		{
			IsBatching = value;
		}
		[SpecialName]
		public bool GetEnabled()
		{
			return IsEnabled;
		}
		[SpecialName]
		public void SetEnabled(bool value)
		{
			IsEnabled = value;
		}
		[SpecialName]
		public bool GetFocusable()
		{
			return IsFocusable;
		}
		[SpecialName]
		public void SubscribeChanged(EventHandler value)
		{
			EventHandler current = Changed;
			EventHandler expected;
			// This is a lock-free add. If another thread replaced Changed between the read and
			// CompareExchange, the exchange fails, returns the newer list, and the loop combines
			// again from that list.
			do
			{
				expected = current;
				EventHandler combined = (EventHandler)Delegate.Combine(expected, value);
				current = Interlocked.CompareExchange<EventHandler>(ref Changed, combined, expected);
			}
			while (current != (object)expected);
		}
		[SpecialName]
		public void UnsubscribeChanged(EventHandler value)
		{
			EventHandler current = Changed;
			EventHandler expected;
			do
			{
				expected = current;
				// This works like SubscribeChanged but removes the handler. Removing a handler
				// that was never added leaves the list unchanged.
				EventHandler combined = (EventHandler)Delegate.Remove(expected, value);
				current = Interlocked.CompareExchange<EventHandler>(ref Changed, combined, expected);
			}
			while (current != (object)expected);
		}
		[SpecialName]
		public void SubscribeRedrawn(EventHandler value)
		{
			EventHandler current = Redrawn;
			EventHandler expected;
			do
			{
				expected = current;
				EventHandler combined = (EventHandler)Delegate.Combine(expected, value);
				current = Interlocked.CompareExchange<EventHandler>(ref Redrawn, combined, expected);
			}
			while (current != (object)expected);
		}
		[SpecialName]
		public void UnsubscribeRedrawn(EventHandler value)
		{
			EventHandler current = Redrawn;
			EventHandler expected;
			do
			{
				expected = current;
				EventHandler combined = (EventHandler)Delegate.Remove(expected, value);
				current = Interlocked.CompareExchange<EventHandler>(ref Redrawn, combined, expected);
			}
			while (current != (object)expected);
		}

		public void Refresh() 
        {
            NotifyRedrawn();
        }

		/// <summary>
		/// This method clears the redraw flag whether or not any handler ran. Unattached nodes and
		/// suppressed events still count as notified.
		/// </summary>
		protected virtual void OnChanged(EventArgs value)
		{
			if (!suppressEvents && Changed != null && Registry != null)
			{
				Changed(this, value);
			}
			IsDirty2 = false;
		}
		protected virtual void NotifyChanged()
		{
			if (!suppressEvents && Changed != null && Registry != null)
			{
				Changed(this, EventArgs.Empty);
			}
			IsDirty2 = false;
		}
		protected virtual void NotifyRedrawn()
		{
			// Unlike Changed, Redrawn does not need a host layer; only suppression stops it.
			if (suppressEvents)
			{
				return;
			}
			if (Redrawn != null)
			{
				Redrawn(this, EventArgs.Empty);
			}
		}
		protected void DetachFromCanvas()
		{
			Registry.AddElement(this);
		}
		public PathNode(string name, BufferManager style, bool assignId = true)
		{
			// A null name is replaced by a default name. The second constructor stores null as it
			// is.
			Name = (name == null) ? StringDecoder.DecodeString4(978986909) : name;
			Style = style;
			IsEnabled = true;
			Points = new Polyline3D();
			FillColor = StrokeRenderer.SelectNamedColor(234, 217);
			ActiveColor = FillColor;
			Initialized = false;
			Selection = null;
			Children = new List<ShapeMarker>();
			Scale = 1;
			ClipBounds = Layer3.ComputeBounds(829, 781);
			// Without assignId, Depth stays at its default of 0 instead of taking the next
			// identifier.
			if (assignId)
			{
				Depth = global::Geometry.CadObject.NextIdentifier();
			}
			// -1 marks that neither parent link has yet recorded a cleared node's depth.
			ParentId = (SiblingId = -1);
			Bounds3D = Circle.GetEmptyBounds(219, 227);
			Outline = null;
			Scale2 = 1;
			// The node starts out pending a redraw until the first change notification clears the
			// flag.
			IsDirty2 = true;
			IsDisposed = false;
		}
		public PathNode(string name, BufferManager style, BufferFactory renderer, bool assignId = true)
		{
			Name = name;
			Style = style;
			Renderer = renderer;
			IsEnabled = true;
			Points = new Polyline3D();
			FillColor = StrokeRenderer.SelectNamedColor(717, 766);
			ActiveColor = FillColor;
			Initialized = false;
			Selection = null;
			Children = new List<ShapeMarker>();
			Scale = 1;
			ClipBounds = Layer3.ComputeBounds(723, 739);
			if (assignId)
			{
				Depth = global::Geometry.CadObject.NextIdentifier();
			}
			ParentId = (SiblingId = -1);
			Bounds3D = Circle.GetEmptyBounds(286, 294);
			Outline = null;
			Scale2 = 1;
			IsDirty2 = true;
			IsDisposed = false;
		}
		public virtual void Apply(BufferManager style, BufferFactory renderer)
		{
			Renderer = renderer;
			SetStyle(style);
		}
		public virtual void Dispose()
		{
			// Slices are returned to the style only when both a style and a slice list exist. The
			// node is marked disposed even when nothing was released.
			if (Style != null)
			{
				if (Annotations != null)
				{
					foreach (BufferSlice slice in Annotations)
					{
						Style.ReleaseMesh(slice);
					}
				}
			}
			IsDisposed = true;
		}
		public object Clone()
		{
			// Cloning is delegated to Duplicate with false.
			return Duplicate(false);
		}
	}

}
