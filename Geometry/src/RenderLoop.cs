namespace Geometry
{
	/// <summary>
	/// State of the Direct3D device host.
	/// </summary>
	public enum RenderLoop
	{
		Ready,
		Failed,
		DirectXMissing,
		RemoteSession
	}
}
