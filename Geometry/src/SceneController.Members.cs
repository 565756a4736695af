using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;

namespace Geometry
{
	/// <summary>
	/// The helpers built code calls on SceneController, copied from SceneController.cs; the rest of the class stays out of the build (not-built.txt).
	/// </summary>
	public partial class SceneController
	{
		internal static int GetWheelDelta(System.Windows.Input.MouseWheelEventArgs e, int key1, int key2)
		{
			return e.Delta;
		}
	}
}
