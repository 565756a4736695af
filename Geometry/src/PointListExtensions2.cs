/*
 * Extension methods that append 2D points to a list, skipping any point whose X and Y exactly
 * equal an existing entry, so each insert scans the whole list.
 */
namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media.Media3D;

    public static class PointListExtensions2 {
        public static void AddUnique(this List<Point> points, Point point) {
            int index = 0;
            while (index < points.Count) {
                // Equality is exact floating-point comparison, so (1, 2) and (1.0000001, 2) are
                // both kept.
                if (((point.X == points[index].X) && (point.Y == points[index].Y))) {
                    return;
                }
                index++;
            }
            points.Add(point);
        }

        public static void AddUniqueRange(this List<Point> points, List<Point> others) {
            foreach (Point point in others) {
                points.AddUnique(point);
            }
        }
    }
}
