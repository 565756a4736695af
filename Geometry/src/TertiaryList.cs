/*
 * Adds no members of its own to ChangeNotifyingCollection; everything is inherited.
 */
namespace Geometry
{
	[System.Reflection.DefaultMember("Item")]
	public class TertiaryList : ChangeNotifyingCollection
	{
	}
}
