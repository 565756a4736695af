using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The toolpath simulation shown on a device host: it takes the tool positions reported while
	/// a program runs, keeps their bounds, and is refreshed with the host. Subclasses build the
	/// swept geometry from the positions.
	/// </summary>
	public class MillToolpath
	{
		protected D3DFontHost host;

		private Rect3D bounds = Rect3D.Empty;

		private Vector3D offset;

		private double stepSize;

		private bool metric;

		private bool advanced;

		private ItemCollection2 tools;

		public MillToolpath(D3DFontHost host)
		{
			this.host = host;
		}

		internal static void AttachMouseLeave(UIElement element, MouseEventHandler handler, int key1, int key2)
		{
			element.MouseLeave += handler;
		}

		internal static void AddDragOverHandler(UIElement element, DragEventHandler handler, int key1, int key2)
		{
			element.DragOver += handler;
		}

		internal static string Concat(string[] parts, int key1, int key2)
		{
			return string.Concat(parts);
		}

		internal static string ConcatStrings(string[] parts, int key1, int key2)
		{
			return string.Concat(parts);
		}

		/// <summary>
		/// The space the reported positions cover.
		/// </summary>
		public Rect3D GetBounds()
		{
			return this.bounds;
		}

		/// <summary>
		/// The spacing the swept geometry is sampled at.
		/// </summary>
		public void SetStepSize(double value)
		{
			this.stepSize = value;
		}

		public void SetMetric(bool value)
		{
			this.metric = value;
		}

		public void SetTools(ItemCollection2 value)
		{
			this.tools = value;
		}

		public void EnableAdvancedMode()
		{
			this.advanced = true;
		}

		public void EnableStandardMode()
		{
			this.advanced = false;
		}

		/// <summary>
		/// Moves the simulation by the work offset; w is the offset of the fourth axis.
		/// </summary>
		public virtual void ApplyOffset(double x, double y, double z, double w)
		{
			this.offset = new Vector3D(x, y, z);
		}

		/// <summary>
		/// Takes a reported tool position; skip marks a rapid move that cuts nothing.
		/// </summary>
		protected virtual void ProcessPointerHit(Point3D point, bool skip)
		{
			this.bounds.Union(point + this.offset);
		}

		protected virtual void ProcessUpdates()
		{
		}

		public virtual void Dispose()
		{
			this.bounds = Rect3D.Empty;
		}
	}
}
