using System.Collections.Generic;
using System.Windows;

namespace Geometry
{
    /// <summary>
    /// Point-list helpers, called in the static form of PointListExtensions2.
    /// </summary>
    public static class FigureBuilder
    {
        public static void AddUnique(List<Point> points, Point point)
        {
            points.AddUnique(point);
        }

        public static void AddUniqueRange(List<Point> points, List<Point> others)
        {
            points.AddUniqueRange(others);
        }
    }
}
