using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The segment and face tests under the names the Movable3D callers use.
	/// </summary>
	public partial class Position3D
	{
		public bool IsInRange(Vector3D start, Vector3D end) {
			return this.IsWithin(start, end);
		}

		public bool Intersects(MeshFace face) {
			return this.Overlaps(face);
		}
	}
}
