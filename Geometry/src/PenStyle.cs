namespace Geometry
{
	/// <summary>
	/// Pen of a vector font stroke.
	/// </summary>
	public enum PenStyle
	{
		Solid,
		Dotted
	}
}
