namespace Geometry
{
	/// <summary>
	/// State of the Direct3D viewport.
	/// </summary>
	public enum ViewSettings
	{
		Ready,
		Ok,
		Unavailable,
		RemoteSession,
		DirectXNotFound
	}
}
