namespace Geometry
{
	/// <summary>
	/// Input state of a shape tool.
	/// </summary>
	public enum EditorMode
	{
		Rectangular,
		Round,
		Adjusting
	}
}
