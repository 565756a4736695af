namespace Geometry
{
	/// <summary>
	/// The helpers built code calls on SerialController, copied from SerialController.cs; the rest of the class stays out of the build (not-built.txt).
	/// </summary>
	public partial class SerialController
	{
		internal static double SelectRectEdge(ref System.Windows.Rect rect, int first, int second)
		{
			while (true)
			{
				switch (second ^ first)
				{
				case 102:
					return rect.Left;
				case 103:
					return rect.Right;
				}
			}
		}
	}
}
