namespace Geometry
{
	/// <summary>
	/// Placement of an element along a line or edge.
	/// </summary>
	public enum Alignment2
	{
		None,
		Default,
		Custom,
		Left,
		Center,
		Right,
		Middle,
		Start,
		End,
		Top,
		Bottom,
		Inside,
		Outside
	}
}
