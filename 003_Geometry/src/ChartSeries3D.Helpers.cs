using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The helpers other classes call on ChartSeries3D, copied from ChartSeries3D.4.cs and
    /// ChartSeries3D.cs: the surface operation itself belongs to the other version's workbook and
    /// stays out of the build (not-built.txt).
    /// </summary>
    public partial class ChartSeries3D
    {
        internal static void SetAxis(ref Point3D point, double d, int nDim, int min)
        {
            switch (min ^ nDim) {
                case 57:
                    point.Y = d;
                    break;
                case 56:
                    point.X = d;
                    break;
            }
        }

        internal static void WriteValue(System.IO.TextWriter a, object b, int c, int d)
        {
            a.Write(b);
        }
    }
}
