namespace Geometry
{
	/// <summary>
	/// Shading of the renderer. Flat and Smooth carry the Direct3D 9 shade mode values (Smooth is Gouraud).
	/// </summary>
	public enum SamplerStage
	{
		Flat = 1,
		Smooth = 2,
		Perspective,
		Add
	}
}
