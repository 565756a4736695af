namespace Geometry
{
	/// <summary>
	/// Input state of a curve tool.
	/// </summary>
	public enum SplineKind
	{
		CenterPoint,
		FixedRadius,
		ThreePoints,
		Linear,
		Aligned,
		Fixed
	}
}
