namespace Geometry
{
	/// <summary>
	/// Point of an arc a glyph marks.
	/// </summary>
	public enum TrimMode
	{
		Center,
		Diameter,
		End,
		Mid
	}
}
