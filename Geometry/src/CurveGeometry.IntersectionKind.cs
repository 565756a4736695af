namespace Geometry
{
	public static partial class CurveGeometry
	{
		/// <summary>
		/// Result of IntersectLines: where a segment meets a plane.
		/// </summary>
		public enum IntersectionKind
		{
			Intersection,
			OutOfRange,
			Coplanar,
			Parallel
		}
	}
}
