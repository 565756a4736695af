using System.Windows.Media;

namespace Geometry
{
	/// <summary>
	/// Packs a colour into one 32-bit ARGB value, alpha in the high byte, as the renderer's
	/// colour parameters take it.
	/// </summary>
	internal static class LayerRegistry
	{
		internal static int ToArgb(Color color)
		{
			return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
		}

		internal static int PackArgb(Color color)
		{
			return ToArgb(color);
		}

		internal static int ToColor(Color color)
		{
			return ToArgb(color);
		}
	}
}
