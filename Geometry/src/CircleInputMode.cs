namespace Geometry
{
	/// <summary>
	/// How a circle is entered.
	/// </summary>
	public enum CircleInputMode
	{
		CenterAndRim,
		ThreePoints,
		CenterOnly,
		Wall = CenterAndRim,
		Door = ThreePoints,
		Adjusting = CenterOnly
	}
}
