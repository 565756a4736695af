using System.Globalization;
using System.IO;
using System.Windows;

namespace Geometry
{
    public static class WindowPlacement
    {
        /// <summary>
        /// Writes the window's position, size and state to a file named after the window type in
        /// the settings folder, one value a line.
        /// </summary>
        public static void Save(Window window)
        {
            Rect bounds = window.RestoreBounds;
            string[] lines = new string[]
            {
                bounds.Left.ToString(CultureInfo.InvariantCulture),
                bounds.Top.ToString(CultureInfo.InvariantCulture),
                bounds.Width.ToString(CultureInfo.InvariantCulture),
                bounds.Height.ToString(CultureInfo.InvariantCulture),
                window.WindowState.ToString()
            };
            Directory.CreateDirectory(AppPaths.GetSettingsFolder());
            File.WriteAllLines(Path.Combine(AppPaths.GetSettingsFolder(), window.GetType().Name + ".placement"), lines);
        }
    }
}
