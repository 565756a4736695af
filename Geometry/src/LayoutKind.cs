namespace Geometry
{
	/// <summary>
	/// Cut direction and ordering of a toolpath.
	/// </summary>
	public enum LayoutKind
	{
		None,
		Default,
		Standard,
		Custom,
		Conventional,
		Climb,
		Alternate,
		Clockwise,
		CounterClockwise,
		Primary,
		Secondary,
		Linear,
		Radial,
		Sequential,
		Forward,
		Reverse,
		Reversed
	}
}
