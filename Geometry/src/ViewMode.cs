namespace Geometry
{
	/// <summary>
	/// View direction or interaction mode of a 3D viewer.
	/// </summary>
	public enum ViewMode
	{
		None,
		Auto,
		Top,
		Bottom,
		Front,
		Back,
		Left,
		Right,
		Iso,
		Ortho,
		Section,
		Select,
		Move,
		Rotate,
		Measure
	}
}
