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
		Symmetric
	}
}
