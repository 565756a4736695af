/*
 * Holds the shared view state (2D position, zoom, zoom limits and unit scale) for a view drawn in
 * a D3DFontHost, and defines virtual hooks that derived views override. The base coordinate
 * conversions return their input unchanged, so the unit scale works out to 1 until a subclass
 * changes the mapping. Setters and viewport methods raise ScaleChanged or PositionChanged, and the
 * viewport methods then call host.Refresh. The capture and enable setters pass each new value to
 * the matching OnCapture or OnEnabled/OnDisabled hook.
 */
using SlimDX;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class ViewBase
	{
		/// <summary>
		/// ViewBounds and the viewport methods dereference this, so the constructor must receive a
		/// non-null host.
		/// </summary>
		protected D3DFontHost host;

		protected bool isCapturing;

		protected bool isEnabled;

		protected bool isDragging;

		protected bool isPanning;

		protected bool isPaused;

		protected bool isHitTestVisible;

		protected float minZoom;

		protected float maxZoom;

		protected Vector2 position;

		/// <summary>
		/// This is the world-space length of one screen unit along X, measured by converting x = 1
		/// and x = 0 to world space and subtracting.
		/// </summary>
		protected double unitScale;

		protected double zoom;

		public event EventHandler ScaleChanged;

		public event EventHandler PositionChanged;

		public event EventHandler SizeChanged;

		public event EventHandler LayoutChanged;

		protected virtual void OnScaleChanged(EventArgs e)
		{
			// The check is needed because an event with no subscribers is a null delegate.
			if (ScaleChanged != null)
			{
				ScaleChanged(this, e);
			}
		}

		protected virtual void OnPositionChanged(EventArgs e)
		{
			if (PositionChanged != null)
			{
				PositionChanged(this, e);
			}
		}

		protected virtual void OnSizeChanged(EventArgs e)
		{
			if (SizeChanged != null)
			{
				SizeChanged(this, e);
			}
		}

		protected virtual void OnLayoutChanged(EventArgs e)
		{
			if (LayoutChanged != null)
			{
				LayoutChanged(this, e);
			}
		}

		public float MinZoom
		{
			get { return minZoom; }
		}

		public float MaxZoom
		{
			get { return maxZoom; }
		}

		/// <summary>
		/// The setter discards its value, and MinimumScale, MaximumScale and ScaleFactor all return
		/// this, so the base view has a single fixed scale of 1.0.
		/// </summary>
		public virtual double DefaultScale
		{
			get { return 1.0; }
			set { }
		}

		public virtual double MinimumScale
		{
			get { return DefaultScale; }
		}

		public virtual double MaximumScale
		{
			get { return DefaultScale; }
		}

		public virtual double ScaleFactor
		{
			get { return DefaultScale; }
		}

		public virtual Point3D Origin3D
		{
			get { return default(Point3D); }
			set { }
		}

		public virtual Point3D Target3D
		{
			get { return default(Point3D); }
			set { }
		}

		public virtual Point3D Anchor3D
		{
			get { return default(Point3D); }
			set { }
		}

		public virtual Rect ViewBounds
		{
			// The host's current size is read on each call, with the origin fixed at 0,0.
			get { return new Rect(0, 0, host.GetWidth(), host.GetHeight()); }
		}

		public double UnitScale
		{
			get { return unitScale; }
		}

		public virtual Point3D Position3D
		{
			get { return default(Point3D); }
		}

		public virtual Point3D Direction3D
		{
			get { return default(Point3D); }
		}

		public virtual double Zoom
		{
			get { return zoom; }
			set { zoom = value; }
		}

		public ViewBase(D3DFontHost host)
		{
			this.host = host;
			// These limits are only exposed through MinZoom and MaxZoom; the Zoom setter stores
			// its value as given.
			minZoom = 1f;
			maxZoom = 100f;
			unitScale = 1.0;
			zoom = 1.0;
		}

		public virtual void Initialize()
		{
		}

		public virtual void Synchronize(ViewBase other)
		{
		}

		public bool IsCapturing
		{
			// This property is write-only, and every assignment runs a hook, even when the value
			// has not changed.
			set
			{
				isCapturing = value;
				if (isCapturing)
				{
					OnCaptureStarted();
				}
				else
				{
					OnCaptureEnded();
				}
			}
		}

		public bool IsEnabled
		{
			set
			{
				// This flag also controls whether SetPosition raises PositionChanged. It starts
				// false, so positions set before enabling raise no event.
				isEnabled = value;
				if (isEnabled)
				{
					OnEnabled();
				}
				else
				{
					OnDisabled();
				}
			}
		}

		public bool IsPaused
		{
			get { return isPaused; }
			set { isPaused = value; }
		}

		public bool IsHitTestVisible
		{
			get { return isHitTestVisible; }
			set { isHitTestVisible = value; }
		}

		public void PanTo(double x, double y)
		{
			// The coordinates are narrowed to float to fit Vector2.
			SetPosition(new Vector2((float)x, (float)y));
		}

		public virtual void SetPosition(Vector2 value)
		{
			position = value;
			if (isEnabled)
			{
				OnPositionChanged(EventArgs.Empty);
			}
		}

		public virtual void RecalculateUnitScale(int mode, bool force = false)
		{
			// With the identity conversion, the result is 1 − 0 = 1.
			unitScale = ConvertToWorld(1.0, 0.0).X - ConvertToWorld(0.0, 0.0).X;
			OnScaleChanged(EventArgs.Empty);
		}

		public virtual Vector2 ConvertToWorld(double x, double y)
		{
			return ConvertVectorToWorld(new Vector2((float)x, (float)y));
		}

		public virtual Vector2 ConvertVectorToWorld(Vector2 value)
		{
			return value;
		}

		public virtual Vector2 ConvertToScreen(double x, double y)
		{
			return ConvertVectorToScreen(new Vector2((float)x, (float)y));
		}

		public virtual Vector2 ConvertVectorToScreen(Vector2 value)
		{
			return value;
		}

		protected virtual void OnCaptureStarted()
		{
		}

		protected virtual void OnCaptureEnded()
		{
		}

		protected virtual void OnEnabled()
		{
		}

		protected virtual void OnDisabled()
		{
		}

		public virtual Vector3D UpVector3D
		{
			get { return default(Vector3D); }
		}

		public bool IsDragging
		{
			get { return isDragging; }
			// The assignment sets isDragging and isPanning to the same value.
			set { isPanning = (isDragging = value); }
		}

		public virtual void OnKeyDown(Key key)
		{
		}

		public virtual void OnLostFocus()
		{
		}

		public virtual void OnGotFocus()
		{
		}

		public virtual void OnMouseEnter()
		{
		}

		public virtual void OnMouseLeave()
		{
		}

		public virtual void OnMouseMove()
		{
		}

		public virtual void OnMouseWheel()
		{
		}

		public virtual void OnRendered()
		{
		}

		public virtual void LookAt(Vector3 eye, Vector3 target, Vector3 up)
		{
		}

		public virtual void SetViewSize(double x, double y, double width, double height)
		{
			// The new viewport is anchored at the origin, and only width and height are passed on.
			ApplyViewport(new Rect(0.0, 0.0, width, height));
		}

		public virtual void ApplyViewport(Rect bounds)
		{
			// The scale is recomputed first, then scale and position listeners are notified, and
			// finally the host redraws.
			unitScale = ConvertToWorld(1.0, 0.0).X - ConvertToWorld(0.0, 0.0).X;
			OnScaleChanged(EventArgs.Empty);
			OnPositionChanged(EventArgs.Empty);
			host.Refresh();
		}

		public virtual void ApplyViewport(Rect3D bounds)
		{
			Point3D location = bounds.Location;
			// The box's location and size are turned into min and max corners. For example,
			// location (1,2,3) with size (4,5,6) gives max (5,7,9).
			SetView3D((Vector3D)bounds.Location, new Vector3D(location.X + bounds.SizeX, bounds.Location.Y + bounds.SizeY, bounds.Location.Z + bounds.SizeZ));
		}

		public virtual void SetView3D(Vector3D min, Vector3D max)
		{
			// The base version ignores both corners and only notifies listeners and refreshes the
			// host.
			OnScaleChanged(EventArgs.Empty);
			OnPositionChanged(EventArgs.Empty);
			host.Refresh();
		}

		public virtual void SetUnitScaleFromBounds(Rect bounds)
		{
			// Unlike RecalculateUnitScale, this raises no ScaleChanged event.
			unitScale = ConvertToWorld(1.0, 0.0).X - ConvertToWorld(0.0, 0.0).X;
		}

		public virtual void Reset()
		{
		}

		public virtual void ReadState(BinaryReader br)
		{
		}

		public virtual void WriteState(BinaryWriter bw)
		{
		}

		internal static string GetText(System.Windows.Controls.TextBox textBox, int key1, int key2)
		{
			// The box's current text is returned as is, whatever the key arguments are.
			return textBox.Text;
		}
	}
}
