namespace Geometry
{
	/// <summary>
	/// Camera view direction of the view manipulator.
	/// </summary>
	public enum ToolMode
	{
		Free,
		Parallel,
		Isometric,
		Top,
		Bottom,
		Left,
		Right,
		Front,
		Back
	}
}
