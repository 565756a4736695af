using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// The helpers built code calls on SettingsPage, copied from SettingsPage.cs; the rest of the class stays out of the build (not-built.txt).
    /// </summary>
    public partial class SettingsPage
    {
        internal static SolidColorBrush GetStatusBrush(int key1, int key2)
        {
            // The brush is chosen by key1 XOR key2. For example, 3 and 4 give 7, which is Green.
            // Results other than 7, 8 or 9 return null.
            switch (key2 ^ key1)
            {
                case 7: return Brushes.Green;
                case 8: return SystemColors.HighlightTextBrush;
                case 9: return Brushes.WhiteSmoke;
                default: return null;
            }
        }
    }
}
