/*
 * A base viewport bound to a SceneRenderer host that keeps zoom limits, a 2D offset, a unit width
 * and a speed, and exposes virtual hooks that subclasses override for camera, input, coordinates
 * and persistence. Subscriptions to the four events go through compare-exchange retry loops, so
 * concurrent add and remove calls do not lose each other's handlers. Screen mapping runs ToScreen
 * through Transform and ToDevice through Project, both identity here. Recalculate, ApplyViewport
 * and RefreshUnitWidth derive UnitWidth from that mapping; the first two then raise Changed, and
 * ApplyViewport also raises ScaleChanged and asks the host to render.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Media3D;
namespace Geometry
{
	public class ViewportBase
	{
		/// <summary>
		/// Host supplies the size for Bounds and the RenderFrame call, so it must be non-null
		/// before either is used.
		/// </summary>
		protected SceneRenderer Host;

		protected bool IsRunning;

		/// <summary>
		/// Gates MoveTo: while false the offset is still stored but no event is raised.
		/// </summary>
		protected bool IsEnabled;

		protected bool HighlightFlag;

		/// <summary>
		/// Written together with HighlightFlag by the Highlighted setter, so both always hold the
		/// same value after a set.
		/// </summary>
		protected bool HighlightPending;

		protected float ZoomMin;

		protected float ZoomMax;

		protected SlimDX.Vector2 Offset;

		/// <summary>
		/// Screen-space width of one world unit along x; stays 1.0 while Transform is the identity,
		/// since ToScreen(1,0).X - ToScreen(0,0).X = 1 - 0.
		/// </summary>
		protected double UnitWidth;

		protected double SpeedValue;

		private EventHandler changed;

		private EventHandler scaleChanged;

		private EventHandler positionChanged;

		private EventHandler sizeChanged;

		public void AddChanged(EventHandler handler)
		{
			// Snapshot the current list, build the combined list, and publish it only if the field
			// still holds the snapshot; otherwise CompareExchange returns the newer value and the
			// loop retries with it.
			EventHandler eventHandler = this.changed;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				// Delegate.Combine with a null list returns the handler itself, so the first
				// subscription needs no special case.
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changed, value, eventHandler2);
				if (!(eventHandler != eventHandler2))
				{
					break;
				}
			}
		}

		public void RemoveChanged(EventHandler handler)
		{
			EventHandler eventHandler = this.changed;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				// Delegate.Remove takes out the last matching occurrence and yields null when the
				// list becomes empty.
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changed, value, eventHandler2);
				if (!(eventHandler != eventHandler2))
				{
					break;
				}
			}
		}

		public void RemoveScaleChanged(EventHandler handler)
		{
			EventHandler eventHandler = this.scaleChanged;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.scaleChanged, value, eventHandler2);
				if (!(eventHandler != eventHandler2))
				{
					break;
				}
			}
		}

		public void AddScaleChanged(EventHandler handler)
		{
			EventHandler eventHandler = this.scaleChanged;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.scaleChanged, value, eventHandler2);
				if (!(eventHandler != eventHandler2))
				{
					break;
				}
			}
		}

		public void AddPositionChanged(EventHandler handler)
		{
			EventHandler eventHandler = this.positionChanged;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.positionChanged, value, eventHandler2);
				if (!(eventHandler != eventHandler2))
				{
					break;
				}
			}
		}

		public void RemovePositionChanged(EventHandler handler)
		{
			EventHandler eventHandler = this.positionChanged;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.positionChanged, value, eventHandler2);
				if (!(eventHandler != eventHandler2))
				{
					break;
				}
			}
		}

		public void AddSizeChanged(EventHandler handler)
		{
			EventHandler eventHandler = this.sizeChanged;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.sizeChanged, value, eventHandler2);
				if (!(eventHandler != eventHandler2))
				{
					break;
				}
			}
		}

		/// <summary>
		/// The null check makes raising with no subscribers a no-op; being virtual, subclasses can
		/// intercept before or instead of notifying.
		/// </summary>
		protected virtual void OnChanged(System.EventArgs e)
		{
			if (this.changed != null)
			{
				this.changed(this, e);
			}
		}

		protected virtual void OnScaleChanged(System.EventArgs e)
		{
			if (this.scaleChanged != null)
			{
				this.scaleChanged(this, e);
			}
		}

		protected virtual void OnPositionChanged(System.EventArgs e)
		{
			if (this.positionChanged != null)
			{
				this.positionChanged(this, e);
			}
		}

		protected virtual void OnSizeChanged(System.EventArgs e)
		{
			if (this.sizeChanged != null)
			{
				this.sizeChanged(this, e);
			}
		}

		public float MinZoom
		{
			get
			{
				return this.ZoomMin;
			}
		}

		public float MaxZoom
		{
			get
			{
				return this.ZoomMax;
			}
		}

		/// <summary>
		/// The base has a fixed scale of 1.0 and discards writes; ScaleX, ScaleY and ScaleZ all
		/// read Scale, so overriding Scale alone changes all three.
		/// </summary>
		public virtual double Scale
		{
			get
			{
				return 1.0;
			}
			set
			{
			}
		}

		public virtual double ScaleX
		{
			get
			{
				return this.Scale;
			}
		}

		public virtual double ScaleY
		{
			get
			{
				return this.Scale;
			}
		}

		public virtual double ScaleZ
		{
			get
			{
				return this.Scale;
			}
		}

		/// <summary>
		/// Like Center, Target, Anchor and Pivot, this returns the zero point in the base and
		/// ignores any assignment.
		/// </summary>
		public virtual Point3D Origin
		{
			get
			{
				return default(Point3D);
			}
			set
			{
			}
		}

		public virtual Point3D Center
		{
			get
			{
				return default(Point3D);
			}
			set
			{
			}
		}

		public virtual Point3D Target
		{
			get
			{
				return default(Point3D);
			}
			set
			{
			}
		}

		/// <summary>
		/// Always anchored at (0,0) with the host's current width and height, read on each access.
		/// </summary>
		public virtual System.Windows.Rect Bounds
		{
			get
			{
				return new System.Windows.Rect(0.0, 0.0, (double)this.Host.Width, (double)this.Host.Height);
			}
		}

		public double UnitSize
		{
			get
			{
				return this.UnitWidth;
			}
		}

		public virtual Point3D Anchor
		{
			get
			{
				return default(Point3D);
			}
		}

		public virtual Point3D Pivot
		{
			get
			{
				return default(Point3D);
			}
		}

		public virtual double Speed
		{
			get
			{
				return this.SpeedValue;
			}
			set
			{
				this.SpeedValue = value;
			}
		}

		/// <summary>
		/// Defaults: zoom range 1 to 100, unit width and speed 1.0.
		/// </summary>
		public ViewportBase(SceneRenderer host)
		{
			this.Host = host;
			this.ZoomMin = 1f;
			this.ZoomMax = 100f;
			this.UnitWidth = 1.0;
			this.SpeedValue = 1.0;
		}

		public virtual void Initialize()
		{
		}

		public virtual void Attach(ViewportBase other)
		{
		}

		/// <summary>
		/// Write-only; every assignment calls OnStarted or OnStopped, even when the value is
		/// unchanged.
		/// </summary>
		public bool Running
		{
			set
			{
				this.IsRunning = value;
				if (this.IsRunning)
				{
					this.OnStarted();
				}
				else
				{
					this.OnStopped();
				}
			}
		}

		/// <summary>
		/// Write-only; each set calls OnEnabled or OnDisabled regardless of the previous state.
		/// </summary>
		public bool Enabled
		{
			set
			{
				this.IsEnabled = value;
				if (this.IsEnabled)
				{
					this.OnEnabled();
				}
				else
				{
					this.OnDisabled();
				}
			}
		}

		/// <summary>
		/// The doubles are narrowed to float for SlimDX.Vector2, so large or very precise values
		/// lose precision.
		/// </summary>
		public void MoveToXY(double x, double y)
		{
			this.MoveTo(new SlimDX.Vector2((float)x, (float)y));
		}

		public virtual void MoveTo(SlimDX.Vector2 offset)
		{
			this.Offset = offset;
			if (!this.IsEnabled)
			{
				return;
			}
			this.OnScaleChanged(EventArgs.Empty);
		}

		/// <summary>
		/// With a Transform that doubles x, ToScreen(1,0).X is 2 and ToScreen(0,0).X is 0, giving
		/// UnitWidth 2 before Changed is raised.
		/// </summary>
		public virtual void Recalculate(int mode, bool force = false)
		{
			this.UnitWidth = this.ToScreen(1.0, 0.0).X - this.ToScreen(0.0, 0.0).X;
			this.OnChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Routes through the overridable Transform, so subclasses change the mapping in one place.
		/// </summary>
		public virtual SlimDX.Vector2 ToScreen(double x, double y)
		{
			return this.Transform(new SlimDX.Vector2((float)x, (float)y));
		}

		public virtual SlimDX.Vector2 Transform(SlimDX.Vector2 point)
		{
			return point;
		}

		/// <summary>
		/// Same pattern as ToScreen but through Project, letting device mapping differ from screen
		/// mapping.
		/// </summary>
		public virtual SlimDX.Vector2 ToDevice(double x, double y)
		{
			return this.Project(new SlimDX.Vector2((float)x, (float)y));
		}

		public virtual SlimDX.Vector2 Project(SlimDX.Vector2 point)
		{
			return point;
		}

		protected virtual void OnStarted()
		{
		}

		protected virtual void OnStopped()
		{
		}

		protected virtual void OnEnabled()
		{
		}

		protected virtual void OnDisabled()
		{
		}

		public virtual Vector3D GetNormal()
		{
			return default(Vector3D);
		}

		public bool Highlighted
		{
			get
			{
				return this.HighlightFlag;
			}
			set
			{
				this.HighlightFlag = (this.HighlightPending = value);
			}
		}

		public virtual void OnKeyDown(Key key)
		{
		}

		public virtual void OnMouseDown()
		{
		}

		public virtual void OnMouseUp()
		{
		}

		public virtual void OnMouseMove()
		{
		}

		public virtual void OnMouseWheel()
		{
		}

		public virtual void OnMouseEnter()
		{
		}

		public virtual void OnMouseLeave()
		{
		}

		public virtual void OnGotFocus()
		{
		}

		public virtual void SetCamera(SlimDX.Vector3 eye, SlimDX.Vector3 target, SlimDX.Vector3 up)
		{
		}

		/// <summary>
		/// Builds a rectangle at the origin with the given width and height and defers all work to
		/// ApplyViewport.
		/// </summary>
		public virtual void SetViewport(double x, double y, double width, double height)
		{
			this.ApplyViewport(new System.Windows.Rect(0.0, 0.0, width, height));
		}

		/// <summary>
		/// UnitWidth is refreshed first so Changed and ScaleChanged handlers read the new value,
		/// and rendering comes last so the frame reflects it.
		/// </summary>
		public virtual void ApplyViewport(System.Windows.Rect viewport)
		{
			this.UnitWidth = this.ToScreen(1.0, 0.0).X - this.ToScreen(0.0, 0.0).X;
			this.OnChanged(EventArgs.Empty);
			this.OnScaleChanged(EventArgs.Empty);
			this.Host.RenderFrame();
		}

		/// <summary>
		/// Passes the minimum corner and the far corner; for location (1,2,3) and size (4,5,6) the
		/// second argument is (5,7,9).
		/// </summary>
		public virtual void FrameBounds(System.Windows.Media.Media3D.Rect3D bounds)
		{
			Point3D location = bounds.Location;
			this.SetCameraPosition(Point3DExtensions.ToVector(bounds.Location), new Vector3D(location.X + bounds.SizeX, bounds.Location.Y + bounds.SizeY, bounds.Location.Z + bounds.SizeZ));
		}

		/// <summary>
		/// The base ignores both corners and only notifies and re-renders; subclasses place the
		/// camera.
		/// </summary>
		public virtual void SetCameraPosition(Vector3D min, Vector3D max)
		{
			this.OnChanged(EventArgs.Empty);
			this.OnScaleChanged(EventArgs.Empty);
			this.Host.RenderFrame();
		}

		/// <summary>
		/// Same derivation as ApplyViewport but raises no events and triggers no render, for
		/// callers that notify on their own.
		/// </summary>
		public virtual void RefreshUnitWidth(System.Windows.Rect viewport)
		{
			this.UnitWidth = this.ToScreen(1.0, 0.0).X - this.ToScreen(0.0, 0.0).X;
		}

		public virtual void Reset()
		{
		}

		/// <summary>
		/// No-op in the base; an override of Load should read what the matching Save override
		/// writes, in the same order.
		/// </summary>
		public virtual void Load(BinaryReader reader)
		{
		}

		public virtual void Save(BinaryWriter writer)
		{
		}
	}
}
