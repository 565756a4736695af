using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The names the drawing shapes call their geometry manager's members by; each hands on to
	/// the member that does the work.
	/// </summary>
	public partial class GeometryManager
	{
		public D3DViewportBase GetView ()
		{
			return Context;
		}

		public D3DViewportBase GetRenderer ()
		{
			return Context;
		}

		public D3DViewportBase GetViewport ()
		{
			return Context;
		}

		public D3DViewportBase Root ()
		{
			return Context;
		}

		public BufferSlot CreateSlot (List<Point3D> points, Color color)
		{
			return CreateColoredSegment (points, color);
		}

		public BufferSlot CreateSegment (List<Point3D> points, Color color)
		{
			return CreateColoredSegment (points, color);
		}

		public void UpdateSlot (BufferSlot slot, Color color)
		{
			SetColor (slot, color);
		}

		public void ApplyColor (BufferSlot slot, Color color)
		{
			SetColor (slot, color);
		}

		public void SetSlotColor (BufferSlot slot, Color color)
		{
			SetColor (slot, color);
		}

		public void SetSlotTopology (BufferSlot slot, int topology)
		{
			SetTopology (slot, topology);
		}

		public void SetIndexData (BufferSlot slot, int topology)
		{
			SetTopology (slot, topology);
		}
	}
}
