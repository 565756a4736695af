// The renderers' ambient colour source takes the same values under the name AmbientMode.
global using AmbientMode = Geometry.MaterialColorSource;

namespace Geometry
{
	/// <summary>
	/// Source of a material colour, with the Direct3D 9 values: Color1 is the diffuse vertex colour, Color2 the specular one.
	/// </summary>
	public enum MaterialColorSource
	{
		Material = 0,
		Color1 = 1,
		Diffuse = Color1,
		Color2 = 2,
		Specular = Color2,
		Current = 3
	}
}
