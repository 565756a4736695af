global using CutMode = Geometry.Alignment;

namespace Geometry
{
	/// <summary>
	/// Placement or offset side of a cut, text or view; ToolInside, ToolOutside and ToolOnLine offset the cutter inward, outward or not at all by half its diameter.
	/// </summary>
	public enum Alignment
	{
		None,
		Default,
		Left,
		Center,
		Right,
		Top,
		Middle,
		Bottom,
		Front,
		Side,
		Horizontal,
		Vertical,
		Free,
		Inside,
		Outside,
		OnLine,
		Raised,
		Climb,
		Conventional,
		Mixed,
		ToolInside,
		ToolOutside,
		ToolOnLine
	}
}
