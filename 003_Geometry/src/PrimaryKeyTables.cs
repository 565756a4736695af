using System.Windows;
using System.Windows.Controls.Primitives;

namespace Geometry
{
	// BuildFirstBlock and BuildSecondBlock, which TrialManager and the licence codec call for
	// their key and IV, are not written here: the key material is not in the files, and none is
	// made up.
	internal static class PrimaryKeyTables
	{
		/// <summary>
		/// The handler runs when the box is checked and when it is unchecked.
		/// </summary>
		internal static void BindCheckedChanged(ToggleButton toggle, RoutedEventHandler handler, int key1, int key2)
		{
			toggle.Checked += handler;
			toggle.Unchecked += handler;
		}
	}
}
