using System.Windows;

namespace Geometry
{
	internal static class BindingHelper
	{
		internal static double GetWidth(FrameworkElement element, int key1, int key2)
		{
			return element.Width;
		}

		internal static double GetScrollBarWidth(FrameworkElement scrollBar, int key1, int key2)
		{
			return scrollBar.ActualWidth;
		}

		/// <summary>
		/// Hands the script engine a logger under the given variable name.
		/// </summary>
		internal static void InitializeEngine(TORVITRO.Script.Script script, string name, object logger, int key1, int key2)
		{
			script.SetVariable(name, logger);
		}
	}
}
