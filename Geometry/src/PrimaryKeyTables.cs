using System.Windows;
using System.Windows.Controls.Primitives;

namespace Geometry
{
	internal static class PrimaryKeyTables
	{
		// The licence store's DES key and IV are not in the source and none is made here, so
		// encrypting or reading a licence store fails and no licence or trial is proven by it.
		internal static byte[] BuildFirstBlock()
		{
			throw new System.Security.Cryptography.CryptographicException("No licence key material in this build.");
		}

		internal static byte[] BuildSecondBlock()
		{
			throw new System.Security.Cryptography.CryptographicException("No licence key material in this build.");
		}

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
