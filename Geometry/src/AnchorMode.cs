namespace Geometry
{
	/// <summary>
	/// Side of the contour a path is anchored to.
	/// </summary>
	public enum AnchorMode
	{
		None,
		Custom,
		Center,
		Left,
		Right,
		Inside,
		Outside
	}
}
