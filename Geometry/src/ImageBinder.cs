using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using ICSharpCode.AvalonEdit;

namespace Geometry
{
	internal static class ImageBinder
	{
		/// <summary>
		/// The colour a new drawing's root group and the default layer start with when no setting
		/// is stored. Both callers ask for the same constant.
		/// </summary>
		internal static Color GetDefaultColor(int key1, int key2)
		{
			return Colors.Black;
		}

		internal static Color GetDefault(int key1, int key2)
		{
			return GetDefaultColor(key1, key2);
		}

		internal static void SetEditorText(TextEditor editor, string text, int key1, int key2)
		{
			editor.Text = text;
		}

		internal static int GetReaderDepth(XmlReader reader, int key1, int key2)
		{
			return reader.Depth;
		}

		internal static void SetSource(Image image, ImageSource source, int key1, int key2)
		{
			image.Source = source;
		}
	}
}
