namespace Geometry
{
	/// <summary>
	/// Milling direction: the name some toolpath builders give a MillTool's Corner value
	/// (0 none, 1 climb, 2 conventional; see JoinStyle).
	/// </summary>
	public enum CornerKind
	{
		None = 0,
		Default = 0,
		Climb = 1,
		Conventional = 2
	}
}
