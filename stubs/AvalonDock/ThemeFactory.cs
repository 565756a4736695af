// Stands in for AvalonDock's ThemeFactory (not served by any registry): changes the look of the
// application by swapping one theme dictionary in the application's resources. A theme is a resource
// dictionary at a Uri, or, by name, one of the framework's own themes ("aero.normalcolor",
// "luna.metallic", "classic", ...). A name that is none of these leaves the look as it is.
using System;
using System.Windows;

namespace AvalonDock
{
	public static class ThemeFactory
	{
		static readonly string[] frameworkThemes = { "aero", "aero2", "aerolite", "classic", "luna", "royale" };
		static ResourceDictionary current;

		public static void ChangeTheme(Uri themeUri)
		{
			var theme = new ResourceDictionary { Source = themeUri };
			var merged = Application.Current.Resources.MergedDictionaries;
			if (current != null)
				merged.Remove(current);
			merged.Add(theme);
			current = theme;
		}

		public static void ChangeTheme(string themeName)
		{
			// The framework keeps, for example, "luna.metallic" as themes/luna.metallic.xaml in its
			// assembly PresentationFramework.Luna.
			string family = themeName.Split('.')[0].ToLowerInvariant();
			if (Array.IndexOf(frameworkThemes, family) < 0)
				return;
			string assembly = "PresentationFramework." + char.ToUpperInvariant(family[0]) + family.Substring(1);
			ChangeTheme(new Uri("/" + assembly + ";v4.0.0.0;31bf3856ad364e35;component/themes/" + themeName.ToLowerInvariant() + ".xaml", UriKind.Relative));
		}
	}
}
