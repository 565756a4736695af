using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The helpers other classes call on GradientSeries, copied from GradientSeries.cs: the point mesh
    /// itself belongs to the other version and stays out of the build (not-built.txt).
    /// </summary>
    public partial class GradientSeries
    {
        /// <summary>
        /// Picks the color from the XOR of both arguments. Results 96 to 108 map to fixed colors
        /// and any other value gives black.
        /// </summary>
        internal static Color GetPaletteColor(int first, int second)
        {
            switch (second ^ first)
            {
                case 96:
                    return Colors.DimGray;
                case 97:
                    return Colors.SeaShell;
                case 98:
                    return Colors.Gold;
                case 99:
                    return Colors.Khaki;
                case 100:
                    return Colors.Chartreuse;
                case 101:
                    return Colors.LimeGreen;
                case 102:
                    return Colors.DarkGreen;
                case 103:
                    return Colors.Lime;
                case 104:
                    return Colors.SeaGreen;
                case 105:
                    return Colors.MediumSpringGreen;
                case 106:
                    return Colors.Turquoise;
                case 107:
                    return Colors.DarkSlateGray;
                case 108:
                    return Colors.Blue;
                default:
                    return Colors.Black;
            }
        }

        internal static void SetRowHeight(System.Windows.Controls.RowDefinition row, System.Windows.GridLength height, int first, int second)
        {
            row.Height = height;
        }

        internal static void SetPointZ(ref Point3D point, double z, int first, int second)
        {
            point.Z = z;
        }

        internal static void AttachMouseEnter(System.Windows.UIElement element, System.Windows.Input.MouseEventHandler handler, int first, int second)
        {
            element.MouseEnter += handler;
        }
    }
}
