using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
    public static class BorderThicknessSetter
    {
        internal static void SetBorderThickness(Border border, Thickness thickness, int key1, int key2)
        {
            border.BorderThickness = thickness;
        }
    }
}
