/*
 * Holds the camera and view state that a D3DViewportBase host drives: scale limits, unit width,
 * depth, the last pointer position, and the drag, tracking and enabled flags. Most camera members
 * are virtual with neutral defaults (identity projection, points at the origin, zoom of 1), so a
 * subclass supplies the real camera. Calls that change the view recompute the unit width from the
 * projection, raise Scrolled and/or Zoomed, and some then redraw the host.
 */
using System;
using SlimDX;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class ViewportBase
	{
		/// <summary>
		/// Scrolled is raised by Rescale, ApplyViewRect and MoveCamera.
		/// </summary>
		public event EventHandler Scrolled;
		/// <summary>
		/// Zoomed is raised by UpdatePosition while tracking, and by ApplyViewRect and MoveCamera.
		/// </summary>
		public event EventHandler Zoomed;
		public event EventHandler Rotated;
		public event EventHandler Resetting;

		/// <summary>
		/// Supplies Width and Height for ViewRect; the constructor stores it unchecked, so ViewRect
		/// needs a non-null host.
		/// </summary>
		protected D3DViewportBase Host;
		protected bool isDragging;
		protected bool isTracking;
		protected bool isEnabled;
		/// <summary>
		/// Written together with isEnabled by the IsEnabled setter.
		/// </summary>
		protected bool IsEnabledState;
		/// <summary>
		/// minScale and maxScale start at 1 and 100 and are stored with no range check, so nothing
		/// keeps min below max.
		/// </summary>
		protected float minScale;
		protected float maxScale;
		/// <summary>
		/// Last value passed to UpdatePosition, held as floats, so doubles from MoveTo lose
		/// precision.
		/// </summary>
		protected Vector2 Position;
		/// <summary>
		/// Screen distance of one world unit along x. With the base identity projection,
		/// ToScreen(1,0).X - ToScreen(0,0).X = 1 - 0 = 1.
		/// </summary>
		protected double unitWidth;
		protected double depth;

		/// <summary>
		/// The null check skips the call when no handler is attached; overrides can add work around
		/// raising the event.
		/// </summary>
		protected virtual void OnScrolled(EventArgs e)
		{
			if (this.Scrolled != null)
			{
				this.Scrolled(this, e);
			}
		}

		protected virtual void OnZoomed(EventArgs e)
		{
			if (this.Zoomed != null)
			{
				this.Zoomed(this, e);
			}
		}

		protected virtual void OnRotated(EventArgs e)
		{
			if (this.Rotated != null)
			{
				this.Rotated(this, e);
			}
		}

		protected virtual void OnResetting(EventArgs e)
		{
			if (this.Resetting != null)
			{
				this.Resetting(this, e);
			}
		}

		public float MinScale
		{
			get
			{
				return this.minScale;
			}
			set
			{
				this.minScale = value;
			}
		}

		public float MaxScale
		{
			get
			{
				return this.maxScale;
			}
			set
			{
				this.maxScale = value;
			}
		}

		/// <summary>
		/// ZoomX, ZoomY and ZoomZ all return this value, so overriding it changes all three unless
		/// they are overridden too.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public virtual double Zoom()
		{
			return 1.0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public virtual void Zoom(double value)
		{
		}

		public virtual double ZoomX
		{
			get
			{
				return this.Zoom();
			}
		}

		public virtual double ZoomY
		{
			get
			{
				return this.Zoom();
			}
		}

		public virtual double ZoomZ
		{
			get
			{
				return this.Zoom();
			}
		}

		/// <summary>
		/// In the base, Origin, Target and Eye always read as (0,0,0) and drop assignments.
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

		public virtual Point3D Eye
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
		/// Always placed at (0,0) with the host's current size.
		/// </summary>
		public virtual Rect ViewRect
		{
			get
			{
				return new Rect(0.0, 0.0, this.Host.Width(), this.Host.Height());
			}
		}

		public double UnitWidth
		{
			get
			{
				return this.unitWidth;
			}
			set
			{
				this.unitWidth = value;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public virtual Point3D Center()
		{
			return default(Point3D);
		}

		public virtual Point3D Pivot
		{
			get
			{
				return default(Point3D);
			}
		}

		public virtual double Depth
		{
			get
			{
				return this.depth;
			}
			set
			{
				this.depth = value;
			}
		}

		public ViewportBase(D3DViewportBase host)
		{
			this.Host = host;
			this.minScale = 1f;
			this.maxScale = 100f;
			this.unitWidth = 1.0;
			this.depth = 1.0;
		}

		public virtual void Initialize()
		{
		}

		public virtual void Attach(ViewportBase other)
		{
		}

		/// <summary>
		/// The matching hook runs on every assignment, even when the value is unchanged, so setting
		/// false twice calls OnDragEnded twice.
		/// </summary>
		public bool IsDragging
		{
			get
			{
				return this.isDragging;
			}
			set
			{
				this.isDragging = value;
				if (this.isDragging)
				{
					this.OnDragStarted();
				}
				else
				{
					this.OnDragEnded();
				}
			}
		}

		/// <summary>
		/// As with IsDragging, OnTrackStarted or OnTrackEnded runs on every assignment.
		/// </summary>
		public bool IsTracking
		{
			get
			{
				return this.isTracking;
			}
			set
			{
				this.isTracking = value;
				if (this.isTracking)
				{
					this.OnTrackStarted();
				}
				else
				{
					this.OnTrackEnded();
				}
			}
		}

		public void MoveTo(double x, double y)
		{
			this.UpdatePosition(new Vector2((float)x, (float)y));
		}

		/// <summary>
		/// Only Zoomed is raised, and only while tracking; Scrolled is not.
		/// </summary>
		public virtual void UpdatePosition(Vector2 position)
		{
			this.Position = position;
			if (this.isTracking)
			{
				this.OnZoomed(EventArgs.Empty);
			}
		}

		/// <summary>
		/// The base recomputes the unit width and raises Scrolled, without Zoomed or a redraw.
		/// </summary>
		public virtual void Rescale(int delta, bool immediate = false)
		{
			this.unitWidth = (this.ToScreen(1.0, 0.0).X - this.ToScreen(0.0, 0.0).X);
			this.OnScrolled(EventArgs.Empty);
		}

		/// <summary>
		/// ToScreen and ToWorld go through ProjectPoint and UnprojectPoint, so overriding that pair
		/// changes both conversions and every unit-width computation.
		/// </summary>
		public virtual Vector2 ToScreen(double x, double y)
		{
			return this.ProjectPoint(new Vector2((float)x, (float)y));
		}

		public virtual Vector2 ProjectPoint(Vector2 point)
		{
			return point;
		}

		public virtual Vector2 ToWorld(double x, double y)
		{
			return this.UnprojectPoint(new Vector2((float)x, (float)y));
		}

		public virtual Vector2 UnprojectPoint(Vector2 point)
		{
			return point;
		}

		protected virtual void OnDragStarted()
		{
		}

		protected virtual void OnDragEnded()
		{
		}

		protected virtual void OnTrackStarted()
		{
		}

		protected virtual void OnTrackEnded()
		{
		}

		public virtual Vector3D UpVector
		{
			get
			{
				return default(Vector3D);
			}
		}

		public bool IsEnabled
		{
			get
			{
				return this.isEnabled;
			}
			set
			{
				this.isEnabled = this.IsEnabledState = value;
			}
		}

		public virtual void OnKeyDown(Key key)
		{
		}

		public virtual void OnLoaded()
		{
		}

		public virtual void OnUnloaded()
		{
		}

		public virtual void OnMouseMove()
		{
		}

		public virtual void OnMouseUp()
		{
		}

		public virtual void OnMouseDown()
		{
		}

		public virtual void OnMouseWheel()
		{
		}

		public virtual void OnRender()
		{
		}

		public virtual void SetCamera(Vector3 eye, Vector3 target, Vector3 up)
		{
		}

		/// <summary>
		/// Only width and height reach ApplyViewRect; the rectangle always starts at (0,0).
		/// </summary>
		public virtual void SetViewport(double x, double y, double width, double height)
		{
			this.ApplyViewRect(new Rect(0.0, 0.0, width, height));
		}

		public virtual void ApplyViewRect(Rect rect)
		{
			// Scrolled is raised before Zoomed.
			this.unitWidth = (this.ToScreen(1.0, 0.0).X - this.ToScreen(0.0, 0.0).X);
			this.OnScrolled(EventArgs.Empty);
			this.OnZoomed(EventArgs.Empty);
			// The redraw runs only after both events have been raised, so handlers see the new unit
			// width first.
			this.RedrawHost();
		}

		/// <summary>
		/// Passes the box's min corner and its max corner (location plus size): location (1,2,3)
		/// with size (4,5,6) gives max (5,7,9).
		/// </summary>
		public virtual void ApplyBounds(Rect3D bounds)
		{
			Point3D location = bounds.Location;
			this.MoveCamera((Vector3D)location, new Vector3D(location.X + bounds.SizeX, location.Y + bounds.SizeY, location.Z + bounds.SizeZ));
		}

		/// <summary>
		/// The base only raises Scrolled and Zoomed and redraws.
		/// </summary>
		public virtual void MoveCamera(Vector3D min, Vector3D max)
		{
			this.OnScrolled(EventArgs.Empty);
			this.OnZoomed(EventArgs.Empty);
			this.RedrawHost();
		}

		/// <summary>
		/// Same computation as Rescale, but no event is raised and the host is not redrawn.
		/// </summary>
		public virtual void UpdateUnitWidth(Rect rect)
		{
			this.unitWidth = (this.ToScreen(1.0, 0.0).X - this.ToScreen(0.0, 0.0).X);
		}

		public virtual void Validate()
		{
		}

		/// <summary>
		/// The base reads and writes nothing.
		/// </summary>
		public virtual void LoadState(BinaryReader reader)
		{
		}

		public virtual void SaveState(BinaryWriter writer)
		{
		}
	}
}
