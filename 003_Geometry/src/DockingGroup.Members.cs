using System;

namespace Geometry
{
	/// <summary>
	/// The helper other classes call on DockingGroup, copied from DockingGroup.cs: the hatch operation
	/// itself belongs to the other version's workbook and stays out of the build (not-built.txt).
	/// </summary>
	public partial class DockingGroup
	{
		internal static DateTime ParseDate(string text, int key1, int key2)
		{
			return DateTime.Parse(text);
		}
	}
}
