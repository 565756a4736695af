namespace Geometry
{
	/// <summary>
	/// Raised by a scene object with the hit that changed it.
	/// </summary>
	public delegate void HitHandler(object sender, Hit hit);
}
