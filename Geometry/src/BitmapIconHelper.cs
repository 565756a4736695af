using System.Windows;
using System.Windows.Input;
using Assimp.ManagedAssimp;

namespace Geometry
{
	internal static class BitmapIconHelper
	{
		internal static void AttachKeyHandler(UIElement element, KeyEventHandler handler, int key1, int key2)
		{
			element.KeyDown += handler;
		}

		internal static aiMatrix4x4 GetTransformation(Node node, int key1, int key2)
		{
			return node.getTransformation();
		}
	}
}
