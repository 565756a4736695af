/*
 * Orders arc edges for sorting by comparing values that PolygonShape.RectValue derives from each
 * edge's bounding rectangle; if the first test does not decide, the result depends on the second
 * edge's bounds X.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class BoundsComparer : IComparer<ArcEdge>
    {
        public int Compare(ArcEdge x, ArcEdge y)
        {
            Rect firstBounds = x.Bounds();
            Rect secondBounds = y.Bounds();
            if (PolygonShape.RectValue(ref firstBounds, 362, 330) < PolygonShape.RectValue(ref secondBounds, 581, 613))
            {
                return -1;
            }

            Rect leftBounds = x.Bounds();
            // Returns 1 when this derived value of x exceeds y's bounds X; otherwise the edges
            // compare as equal.
            if (PolygonShape.RectValue(ref leftBounds, 338, 370) > y.Bounds().X)
            {
                return 1;
            }
            return 0;
        }
    }
}
