/*
 * Holds a text label paired with a visibility flag, as a plain value.
 */
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
	public struct OptionEntry
	{
		public string Label;
		public bool IsVisible;
	}
}
