using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The shape's handle point under the name the selection canvas uses for an item's handle.
	/// </summary>
	public partial class Shape2
	{
		public Point3D GetHandlePoint(int index)
		{
			return this.GetPoint(index);
		}
	}
}
