namespace Geometry
{
	/// <summary>
	/// Input state of a circle or arc tool.
	/// </summary>
	public enum HandleMode
	{
		CenterRadius,
		ThreePoints,
		FixedRadius,
		// A typed diameter holds the circle tool Symmetric while it re-adds the centre with the
		// radius set, which is the fixed-radius mode.
		Symmetric = FixedRadius
	}
}
