using SlimDX;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The names the shapes, tools and canvas call the view by, each handed on to the member that
	/// does the work. The zoom is the scale of the view (pixels per drawing unit, the scale
	/// ZoomView keeps as DefaultScale and loads into the view matrix); the pick tolerance is
	/// the drawing length of one pixel (UnitScale).
	/// </summary>
	public partial class ViewBase
	{
		public double GetZoom()
		{
			return this.DefaultScale;
		}

		public double GetDefaultScale()
		{
			return this.DefaultScale;
		}

		public double GetScale()
		{
			return this.DefaultScale;
		}

		public double GetEmSize()
		{
			return this.DefaultScale;
		}

		public double PickTolerance()
		{
			return this.UnitScale;
		}

		public double GetPickRadius()
		{
			return this.UnitScale;
		}

		public double GetUnitScale()
		{
			return this.UnitScale;
		}

		// The drawing offset added before the zoom is applied.
		public Point3D Offset()
		{
			return this.Origin3D;
		}

		// The drawing points at the top-left and bottom-right corners of the view.
		public Point3D GetFirstCorner()
		{
			return this.Position3D;
		}

		public Point3D GetSecondCorner()
		{
			return this.Direction3D;
		}

		public Vector2 ScreenToWorld(double x, double y)
		{
			return this.ConvertToWorld(x, y);
		}

		public Vector2 ToScreen(double x, double y)
		{
			return this.ConvertToScreen(x, y);
		}

		public Vector2 Project(double x, double y)
		{
			return this.ConvertToScreen(x, y);
		}

		// A wheel step: zooms by the step, keeping the drawing point under the cursor in place when
		// asked to.
		public void ZoomBy(int delta, bool keepCursor)
		{
			this.RecalculateUnitScale(delta, keepCursor);
		}

		// The cursor's screen position, which pans the view while panning is on.
		public void UpdateCursor(double x, double y)
		{
			this.PanTo(x, y);
		}

		// A redraw of the view is asked of its host.
		public void Invalidate()
		{
			this.host.Refresh();
		}
	}
}
