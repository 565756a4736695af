namespace Geometry
{
	/// <summary>
	/// Interaction mode of the scene viewport.
	/// </summary>
	public enum ViewerMode
	{
		None,
		Select,
		Edit,
		Path,
		Section,
		Locked
	}
}
