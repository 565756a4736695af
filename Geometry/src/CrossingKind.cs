namespace Geometry
{
	/// <summary>
	/// Role of a crossing node while two polygons are clipped.
	/// </summary>
	public enum CrossingKind
	{
		Inside,
		start,
		finish
	}
}
