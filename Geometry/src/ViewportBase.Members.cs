using System;
using SlimDX;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The names the shapes, tools and windows call the view by, each handed on to the member of
	/// ViewportBase that does the work. ToScreen maps a screen point into the drawing and ToWorld
	/// maps a drawing point onto the screen; UnitWidth is the drawing length of one pixel.
	/// </summary>
	public partial class ViewportBase
	{
		// Clipping planes: the near and far distances are kept as MinScale and MaxScale (OrbitCamera
		// hands them so to SetOrthographic); PlotView raises Rotated when it sets them.
		public float NearPlane
		{
			get { return this.MinScale; }
		}

		public float FarPlane
		{
			get { return this.MaxScale; }
		}

		public event EventHandler ViewChanged
		{
			add { this.Rotated += value; }
			remove { this.Rotated -= value; }
		}

		// The page the view shows (ColorPickerBase.GetPage): its origin and its rectangle
		public void SetOrigin(Point3D origin)
		{
			this.Origin = origin;
		}

		public void SetBounds(double x, double y, double width, double height)
		{
			this.SetViewport(x, y, width, height);
		}

		// Scale
		public double GetZoom()
		{
			return this.Zoom();
		}

		public double get_Zoom()
		{
			return this.Zoom();
		}

		public void set_Zoom(double value)
		{
			this.Zoom(value);
		}

		public double Scale()
		{
			return this.Zoom();
		}

		public double GetScale()
		{
			return this.Zoom();
		}

		public double GetScaleFactor()
		{
			return this.Zoom();
		}

		public double GetUnitScale()
		{
			return this.Zoom();
		}

		public double GetZoomLevel()
		{
			return this.Zoom();
		}

		public double GetZoomFactor()
		{
			return this.Zoom();
		}

		public double get_ScaleX()
		{
			return this.ZoomX;
		}

		public double get_ScaleY()
		{
			return this.ZoomY;
		}

		public double get_ScaleZ()
		{
			return this.ZoomZ;
		}

		// Drawing length of one pixel
		public double PixelSize()
		{
			return this.UnitWidth;
		}

		public double PickTolerance()
		{
			return this.UnitWidth;
		}

		public double Tolerance()
		{
			return this.UnitWidth;
		}

		public double GetSnapTolerance()
		{
			return this.UnitWidth;
		}

		public double GetOffsetTolerance()
		{
			return this.UnitWidth;
		}

		public double GetPixelSize()
		{
			return this.UnitWidth;
		}

		public double SnapDistance()
		{
			return this.UnitWidth;
		}

		public double UnitSize
		{
			get
			{
				return this.UnitWidth;
			}
		}

		// View points
		public Point3D Pan()
		{
			return this.Center();
		}

		public Point3D GetOffset()
		{
			return this.Center();
		}

		public Point3D Offset()
		{
			return this.Center();
		}

		public Point3D GetViewOrigin()
		{
			return this.Center();
		}

		public Point3D GetViewTopLeft()
		{
			return this.Center();
		}

		public Point3D GetViewBottomRight()
		{
			return this.Pivot;
		}

		public Rect get_Bounds()
		{
			return this.ViewRect;
		}

		// Mapping between screen and drawing
		public Vector2 ScreenToWorld(double x, double y)
		{
			return this.ToScreen(x, y);
		}

		public Vector2 WorldToScreen(double x, double y)
		{
			return this.ToWorld(x, y);
		}

		public Vector2 ToDevice(double x, double y)
		{
			return this.ToWorld(x, y);
		}

		public Vector2 Project(double x, double y)
		{
			return this.ToWorld(x, y);
		}

		public Vector2 DrawingToScreen(double x, double y)
		{
			return this.ToWorld(x, y);
		}

		// Mouse tracking: Running is the drag, Enabled the pan, Highlighted the enabled flag.
		public bool Running
		{
			set
			{
				this.IsDragging = value;
			}
		}

		public bool Enabled
		{
			set
			{
				this.IsTracking = value;
			}
		}

		public bool Highlighted
		{
			get
			{
				return this.IsEnabled;
			}
			set
			{
				this.IsEnabled = value;
			}
		}

		public void MoveToXY(double x, double y)
		{
			this.MoveTo(x, y);
		}

		public void SetPointerPosition(double x, double y)
		{
			this.MoveTo(x, y);
		}

		public void Recalculate(int delta, bool immediate = false)
		{
			this.Rescale(delta, immediate);
		}

		// View set-up
		public void Apply()
		{
			this.Validate();
		}

		public virtual void Reset()
		{
			this.Validate();
		}

		public void ApplyView(ViewportBase other)
		{
			this.Attach(other);
		}

		public void ApplyViewport(Rect rect)
		{
			this.ApplyViewRect(rect);
		}

		public void FrameBounds(Rect3D bounds)
		{
			this.ApplyBounds(bounds);
		}

		public void SetCameraPosition(Vector3D min, Vector3D max)
		{
			this.MoveCamera(min, max);
		}

		public void AddSizeChanged(EventHandler handler)
		{
			this.Resetting += handler;
		}

		protected void OnSizeChanged(EventArgs e)
		{
			this.OnResetting(e);
		}

		/// <summary>
		/// Raised when the view scrolls, as the background gradient follows it.
		/// </summary>
		public event EventHandler Changed
		{
			add { this.Scrolled += value; }
			remove { this.Scrolled -= value; }
		}

		/// <summary>
		/// The view position on screen.
		/// </summary>
		public float OffsetX
		{
			get { return this.Position.X; }
		}

		public float OffsetY
		{
			get { return this.Position.Y; }
		}

		/// <summary>
		/// The near and far limits of the camera.
		/// </summary>
		protected float ZoomMin
		{
			get { return this.minScale; }
			set { this.minScale = value; }
		}

		protected float ZoomMax
		{
			get { return this.maxScale; }
			set { this.maxScale = value; }
		}

		protected void OnStopped()
		{
			this.OnDragEnded();
		}

		protected void OnDisabled()
		{
			this.OnTrackEnded();
		}

		// A view of the string-table scene (StringDecoder's CameraController2) is hosted on a
		// SceneRenderer instead of a D3DViewportBase; Host then stays null.
		protected SceneRenderer Renderer;

		public ViewportBase(SceneRenderer renderer)
			: this((D3DViewportBase)null)
		{
			this.Renderer = renderer;
		}

		// The redraw request to the host after the view is moved or resized.
		protected virtual void RedrawHost()
		{
			this.Host.Lock();
		}

		// Saved views
		public void Load(BinaryReader reader)
		{
			this.LoadState(reader);
		}

		public void ReadFrom(BinaryReader reader)
		{
			this.LoadState(reader);
		}

		public void Read(BinaryReader reader)
		{
			this.LoadState(reader);
		}

		public void Write(BinaryWriter writer)
		{
			this.SaveState(writer);
		}

		internal static void SetLineNumbers(ICSharpCode.AvalonEdit.TextEditor editor, bool value, int key1, int key2)
		{
			editor.ShowLineNumbers = value;
		}
	}
}
