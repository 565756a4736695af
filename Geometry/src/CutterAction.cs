global using HoleFlag = Geometry.CutterAction;

namespace Geometry
{
	/// <summary>
	/// Shape of a hole marker. The drill cycle names stand for the marker shape drawn for that cycle.
	/// </summary>
	public enum CutterAction
	{
		Rect = 0,
		Circle = 1,
		Cylinder = 2,
		Plane = 3,
		Square = 4,
		Triangle = 5,
		Drill = Rect,
		Tap = Circle,
		Bore = Cylinder,
		Manual = Plane,
		Peck = Square,
		Target = Triangle
	}
}
