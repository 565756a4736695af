namespace Geometry
{
	/// <summary>
	/// Milling direction.
	/// </summary>
	public enum CornerKind
	{
		None,
		Default,
		Climb,
		Conventional
	}
}
