/*
 * Shape2 holds one shape's points, colours, opacity, group membership and links to a parent and a
 * sibling shape, exposing each as paired get/set methods of the same name. Setters feed into
 * UpdateColor, RefreshIfNeeded or RefreshGeometry, and change notifications go through OnChanged,
 * which raises the changed event only while the shape belongs to an ElementGroup and is not
 * refreshing, and then clears RedrawPending. Renderer and Attach move the shape into an
 * ElementGroup and may adopt that group's colour. Event subscriptions are updated with
 * compare-exchange loops. Dispose returns buffer slots to the GeometryManager and sets a flag that
 * makes a later group assignment rebuild geometry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
	public partial class Shape2 : IDisposable, ICloneable, ItemNode
	{
		protected GeometryManager Context;
		protected BufferPool StyleContext;
		protected Color FillColor;
		protected Color FillColor2;
		protected PointList Points;
		protected BufferSlot Brush;
		protected int Index;
		protected bool Enabled;
		protected ShapeKind LayoutState;
		protected Rect Bounds;
		protected Rect ClipRect;
		protected double ScaleFactor;
		protected Rect MarginRect;
		protected PolygonChart TransformState;
		protected bool NeedsLayout;
		protected bool LoadedFlag;
		protected List<ResizeAdorner> Annotations;
		protected double OpacityValue;
		public bool IsInitialized;
		protected int GroupId;
		protected bool HoveredFlag;
		protected double RotationAngle;
		protected bool RedrawPending;
		protected Rect3D Bounds3D;
		/// <summary>
		/// While true, a nested Renderer(value) call skips RemoveElement, so the old group is asked
		/// to remove this shape only once per switch.
		/// </summary>
		bool isNotifying;
		private Matrix3D matrix;
		protected string Label;
		ElementGroup metadata;
		object tag;
		Shape2 anchor;
		Shape2 linkedEnd;
		/// <summary>
		/// Holds the GroupId of the last parent removed through Parent(null); both constructors
		/// start it at -1.
		/// </summary>
		int column;
		/// <summary>
		/// Holds the GroupId of the last sibling removed through Sibling(null); both constructors
		/// start it at -1.
		/// </summary>
		int endIndex;
		bool isRefreshing;
		Section2 Style;
		double ScaleX;
		double ScaleY;
		List<List<Point3D>> Polylines;
		List<BufferSlot> Segments;
		protected XGraphics Graphics;
		protected bool InitializedFlag;
		public static double DefaultMargin;
		static double defaultDepth;
		public static Color DefaultFill;
		public static Color DefaultStroke;
		public static Color DefaultBackground;
		public static Rect DefaultBounds;
		protected bool IsSelected;
		protected bool DisposedFlag;
		protected bool ActiveFlag;
		protected bool IsUpdating;
		public static bool ShowLabels;
		public static double DefaultSpacing;
		public static bool AutoSort;
		public static bool AllowLoops;
		private EventHandler changedHandler;
		private EventHandler renderedHandler;

		public static double DefaultDepth()
		{
			return defaultDepth;
		}

		public static void DefaultDepth(double value)
		{
			defaultDepth = value;
		}

		public Color Color()
		{
			return this.FillColor2;
		}

		public void Color(Color value)
		{
			// Assigning the same colour does nothing, so it causes no UpdateColor call and no
			// changed event.
			if (this.FillColor2 != value)
			{
				this.FillColor2 = value;
				this.UpdateColor();
				this.OnChanged(EventArgs.Empty);
			}
		}

		public virtual Section2 Interpolation()
		{
			return this.Style;
		}

		public virtual void Interpolation(Section2 value)
		{
			this.Style = value;
			this.RefreshIfNeeded();
		}

		public virtual double Zoom()
		{
			return this.ScaleX;
		}

		public virtual void Zoom(double value)
		{
			this.ScaleX = value;
			this.RefreshIfNeeded();
		}

		public bool IsEnabled()
		{
			return this.Enabled;
		}

		public bool NeedsRedraw()
		{
			return this.RedrawPending;
		}

		public string Name()
		{
			return this.Label;
		}

		public void Name(string value)
		{
			this.Label = value;
		}

		public object Tag()
		{
			return this.tag;
		}

		public void Tag(object value)
		{
			this.tag = value;
		}

		public Rect Bounds2()
		{
			return this.Bounds;
		}

		public Rect ClipBounds()
		{
			return this.ClipRect;
		}

		public virtual PointList Points2()
		{
			return this.Points;
		}

		public virtual bool IsVisible()
		{
			// Visibility is stored in NeedsLayout, and the setter below also reapplies colours.
			return this.NeedsLayout;
		}

		public virtual void IsVisible(bool value)
		{
			this.NeedsLayout = value;
			this.UpdateColor();
		}

		public virtual GeometryManager Settings()
		{
			return this.Context;
		}

		public virtual void Settings(GeometryManager value)
		{
			// Switching managers drops all adorners before the geometry is rebuilt against the new
			// manager.
			this.Context = value;
			this.Annotations.Clear();
			this.RefreshGeometry();
		}

		/// <summary>
		/// At this level the getter always returns null and the setter ignores its value, so
		/// StyleContext is not reachable through this pair.
		/// </summary>
		public virtual BufferPool Context2()
		{
			return null;
		}

		public virtual void Context2(BufferPool value)
		{
		}

		public ShapeKind Layout()
		{
			return this.LayoutState;
		}

		public double Opacity()
		{
			return this.OpacityValue;
		}

		public void Opacity(double value)
		{
			if (this.OpacityValue != value)
			{
				this.OpacityValue = value;
				this.OnChanged(EventArgs.Empty);
			}
		}

		public virtual double Rotation()
		{
			return this.RotationAngle;
		}

		public virtual void Rotation(double value)
		{
			this.RotationAngle = value;
		}

		public Shape2 Parent()
		{
			return this.anchor;
		}

		public void Parent(Shape2 value)
		{
			// The old parent's GroupId is recorded only when an existing link is cleared. For
			// example, with a parent whose GroupId is 7, Parent(null) makes ParentZIndex return 7,
			// while replacing one parent with another leaves column unchanged.
			if (this.anchor != null && value == null)
			{
				this.column = this.anchor.GroupId;
			}

			this.anchor = value;
		}

		public Shape2 Sibling()
		{
			return this.linkedEnd;
		}

		public void Sibling(Shape2 value)
		{
			// Same rule as Parent: clearing an existing sibling stores its GroupId for
			// SiblingZIndex.
			if (this.linkedEnd != null && value == null)
			{
				this.endIndex = this.linkedEnd.GroupId;
			}

			this.linkedEnd = value;
		}

		public int ParentZIndex()
		{
			return this.column;
		}

		public int SiblingZIndex()
		{
			return this.endIndex;
		}

		public bool IsHovered()
		{
			return this.HoveredFlag;
		}

		public ElementGroup Renderer()
		{
			return this.metadata;
		}

		public void Renderer(ElementGroup value)
		{
			// Runs before the equality check, so RedrawPending is set whenever no group was
			// attached, even if value is also null.
			if (this.metadata == null)
			{
				this.RedrawPending = true;
			}

			if (this.metadata == value)
			{
				return;
			}

			// The old group is told to drop this shape before the field changes, so the shape
			// never stays listed in two groups.
			if (this.metadata != null && !this.isNotifying)
			{
				this.isNotifying = true;
				this.metadata.RemoveElement(this);
				this.isNotifying = false;
			}

			this.metadata = value;
			if (this.metadata != null)
			{
				this.metadata.AddElement(this);
				// IsSelected is true after either constructor, so by default the new group's
				// colour replaces FillColor2; the field is written directly and raises no changed
				// event.
				if (this.IsSelected)
				{
					this.FillColor2 = this.metadata.GetColor();
				}

				// A shape that has been disposed rebuilds its geometry when it is given a group
				// again.
				if (this.DisposedFlag)
				{
					this.RefreshGeometry();
				}

				this.UpdateColor();
			}
		}

		/// <summary>
		/// Unlike Renderer, this does not remove the shape from a previous group. It fills Context
		/// only when none is set, and it does nothing for a null group or for one that already
		/// contains the shape.
		/// </summary>
		public void Attach(ElementGroup group)
		{
			if (group != null)
			{
				if (!group.Contains(this))
				{
					this.metadata = group;
					if (this.Context == null)
					{
						this.Context = group.GetOwnerTransform();
					}

					group.AddElement(this);
					if (this.IsSelected)
					{
						this.FillColor2 = group.GetColor();
					}

					this.UpdateColor();
				}
			}
		}

		public int ZIndex()
		{
			return this.GroupId;
		}

		public void ZIndex(int value)
		{
			this.GroupId = value;
		}

		public bool IsLoaded()
		{
			return this.LoadedFlag;
		}

		public void IsLoaded(bool value)
		{
			if (this.LoadedFlag != value)
			{
				this.LoadedFlag = value;
				this.UpdateColor();

				// Unloading deactivates every adorner; loading again does not reactivate them.
				if (!this.LoadedFlag)
				{
					foreach (ResizeAdorner adorner in this.Annotations)
					{
						adorner.SetIsActive(false);
					}
				}
			}
		}

		public Point3D MinPoint()
		{
			return this.Points.GetMin();
		}

		public Point3D MaxPoint()
		{
			return this.Points.GetMax();
		}

		public virtual Rect ComputeBounds2()
		{
			// Only X and Y are considered, and Z is ignored. For points (1,5,0) and (4,2,9), the
			// result is Rect(1,2,3,3); with no points, the result is Rect.Empty.
			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;
			if (this.Points.Count > 0)
			{
				foreach (Point3D point3D in this.Points)
				{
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

				return new Rect(minX, minY, maxX - minX, maxY - minY);
			}

			return Rect.Empty;
		}

		public Rect3D Bounds3D2()
		{
			// The 3D bounds are computed by GetBounds3D only while the cached value is empty, and
			// later calls return the cached value.
			if (this.Bounds3D.IsEmpty)
			{
				this.Bounds3D = this.GetBounds3D();
			}

			return this.Bounds3D;
		}

		public List<ResizeAdorner> Items()
		{
			return this.Annotations;
		}

		public void IsInitialized2(bool value)
		{
			this.InitializedFlag = value;
		}

		/// <summary>
		/// Backed by IsSelected, which also decides whether an attached group's colour is adopted.
		/// </summary>
		public bool IsReady()
		{
			return this.IsSelected;
		}

		public void IsReady(bool value)
		{
			this.IsSelected = value;
		}

		public bool IsActive()
		{
			return this.ActiveFlag;
		}

		public void AddChanged(EventHandler value)
		{
			// Reads the current delegate, builds the combined one, and publishes it only if the
			// field still holds what was read; otherwise it retries, so concurrent subscribers are
			// not lost.
			EventHandler eventHandler = this.changedHandler;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public void RemoveChanged(EventHandler value)
		{
			// Same retry loop as AddChanged, with Delegate.Remove.
			EventHandler eventHandler = this.changedHandler;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public void AddRendered(EventHandler value)
		{
			// Same compare-exchange loop as AddChanged, applied to the rendered handler.
			EventHandler eventHandler = this.renderedHandler;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.renderedHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public void RemoveRendered(EventHandler value)
		{
			EventHandler eventHandler = this.renderedHandler;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.renderedHandler, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public void Refresh()
		{
			this.OnRendered();
		}

		/// <summary>
		/// The handler fires only while not refreshing and only when the shape is in a group, but
		/// RedrawPending is cleared in every case.
		/// </summary>
		protected virtual void OnChanged(EventArgs e)
		{
			if (!this.isRefreshing)
			{
				if (this.changedHandler != null && this.metadata != null)
				{
					this.changedHandler(this, e);
				}
			}

			this.RedrawPending = false;
		}

		/// <summary>
		/// Same as OnChanged with empty arguments.
		/// </summary>
		protected virtual void RaiseChanged()
		{
			if (!this.isRefreshing)
			{
				if (this.changedHandler != null && this.metadata != null)
				{
					this.changedHandler(this, EventArgs.Empty);
				}
			}

			this.RedrawPending = false;
		}

		/// <summary>
		/// Unlike the changed event, rendered does not require group membership, and it leaves
		/// RedrawPending untouched.
		/// </summary>
		protected virtual void OnRendered()
		{
			if (!this.isRefreshing)
			{
				if (this.renderedHandler != null)
				{
					this.renderedHandler(this, EventArgs.Empty);
				}
			}
		}

		protected void DetachRenderer()
		{
			// Requires an attached group, because metadata is dereferenced without a check.
			this.metadata.OnElementMoved(this);
		}

		/// <summary>
		/// A null name is replaced by a resolved default string. With assignId false, GroupId keeps
		/// its default of 0.
		/// </summary>
		public Shape2(string name, GeometryManager manager, bool assignId = true)
		{
			this.Label = ((name == null) ? StringDecoder.ResolveString(1296867048) : name);
			this.Context = manager;
			this.IsSelected = true;
			this.Points = new PointList();
			this.FillColor2 = TerrainRenderer.PickNamedColor(605, 527);
			this.FillColor = this.FillColor2;
			this.Enabled = false;
			this.TransformState = null;
			this.Annotations = new List<ResizeAdorner>();
			this.ScaleFactor = 1.0;
			this.ClipRect = PointCloudReader.CreateEmptyRect(156, 193);
			if (assignId)
			{
				this.GroupId = LayoutBase.NextId();
			}

			// -1 in column and endIndex means no parent or sibling link has been recorded yet.
			this.column = (this.endIndex = -1);
			this.Bounds3D = PageSelectionWindow.GetEmptyBounds(965, 941);
			this.Style = null;
			this.ScaleX = 1.0;
			// A fresh shape starts with RedrawPending set until a changed notification clears it.
			this.RedrawPending = true;
			this.DisposedFlag = false;
		}

		/// <summary>
		/// Same initial state as the other constructor, except that the name is kept even when null
		/// and the pool is stored in StyleContext.
		/// </summary>
		public Shape2(string name, GeometryManager manager, BufferPool pool, bool assignId = true)
		{
			this.Label = name;
			this.Context = manager;
			this.StyleContext = pool;
			this.IsSelected = true;
			this.Points = new PointList();
			this.FillColor2 = TerrainRenderer.PickNamedColor(735, 653);
			this.FillColor = this.FillColor2;
			this.Enabled = false;
			this.TransformState = null;
			this.Annotations = new List<ResizeAdorner>();
			this.ScaleFactor = 1.0;
			this.ClipRect = PointCloudReader.CreateEmptyRect(460, 401);
			if (assignId)
			{
				this.GroupId = LayoutBase.NextId();
			}

			this.column = (this.endIndex = -1);
			this.Bounds3D = PageSelectionWindow.GetEmptyBounds(893, 789);
			this.Style = null;
			this.ScaleX = 1.0;
			this.RedrawPending = true;
			this.DisposedFlag = false;
		}

		public virtual void Initialize(GeometryManager manager, BufferPool pool)
		{
			// The pool is stored before Settings runs, because Settings clears the adorners and
			// rebuilds geometry immediately.
			this.StyleContext = pool;
			this.Settings(manager);
		}

		public virtual void Dispose()
		{
			// Slots are released only when both the manager and the segment list exist, and
			// DisposedFlag is set in every case.
			if (this.Context != null && this.Segments != null)
			{
				foreach (BufferSlot slot in this.Segments)
				{
					this.Context.ReleaseSegment(slot);
				}
			}

			this.DisposedFlag = true;
		}

		public object Clone()
		{
			// Delegates to CloneWithOptions with false.
			return this.CloneWithOptions(false);
		}
	}
}
