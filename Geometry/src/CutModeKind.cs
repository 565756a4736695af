namespace Geometry
{
	/// <summary>
	/// Strategy of a pocket, hatch or surface path.
	/// </summary>
	public enum CutModeKind
	{
		None,
		Offset,
		Contour,
		Pocket,
		Outline,
		Follow,
		Open,
		Closed,
		Free,
		Surface,
		Panels,
		Guided,
		Slice,
		StartVertical,
		EndHorizontal,
		StartRight
	}
}
