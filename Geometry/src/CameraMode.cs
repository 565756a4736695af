namespace Geometry
{
	/// <summary>
	/// Camera projection or view direction.
	/// </summary>
	public enum CameraMode
	{
		Perspective,
		Orthographic,
		Isometric,
		Top,
		Bottom,
		Left,
		Right,
		Front,
		Back
	}
}
