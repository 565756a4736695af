namespace Geometry
{
	/// <summary>
	/// The helpers built code calls on ItemEditorWindow, copied from ItemEditorWindow.cs; the rest of the class stays out of the build (not-built.txt).
	/// </summary>
	public partial class ItemEditorWindow
	{
		internal static bool PointsDiffer(System.Windows.Media.Media3D.Point3D first, System.Windows.Media.Media3D.Point3D second, int key1, int key2)
		{
			return first != second;
		}

		internal static bool PointsDiffer(System.Windows.Point first, System.Windows.Point second, int key1, int key2)
		{
			return first != second;
		}
	}
}
