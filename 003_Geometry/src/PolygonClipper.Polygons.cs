using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// The Polygon2 forms of the working-scale helpers, which the other version's router
    /// (OrthogonalRouter) calls; copied from the left-out PolygonClipper.12.cs. That version names
    /// the scale weight MinimumTolerance and the small-spacing limit MaximumTolerance.
    /// </summary>
    public partial class PolygonClipper
    {
        public static double MinimumTolerance
        {
            get { return DefaultWeight; }
            set { DefaultWeight = value; }
        }

        public static double MaximumTolerance
        {
            get { return DefaultSpacing; }
            set { DefaultSpacing = value; }
        }

        public static void OffsetPaths(List<Polygon2> paths)
        {
            PolygonClipper cleaner = new PolygonClipper();
            cleaner.OffsetEach(paths);
        }

        public void OffsetEach(List<Polygon2> paths)
        {
            foreach (var path in paths)
            {
                OffsetPath(path);
            }
        }

        public void OffsetPath(Polygon2 path)
        {
            foreach (var segment in path)
            {
                // Each segment is multiplied by MinimumTolerance, which is the inverse of
                // ScalePath. Running ScalePath and then this method restores the original size,
                // apart from rounding.
                segment.Scale(MinimumTolerance);
            }
        }

        public static void ScalePaths(List<Polygon2> paths)
        {
            PolygonClipper clipper = new PolygonClipper();
            clipper.ScaleEach(paths);
        }

        public void ScaleEach(List<Polygon2> paths)
        {
            foreach (Polygon2 path in paths)
            {
                ScalePath(path);
            }
        }

        public static void ScalePathStatic(Polygon2 path)
        {
            PolygonClipper clipper = new PolygonClipper();
            clipper.ScalePath(path);
        }

        public void ScalePath(Polygon2 path)
        {
            for (int index = 0; index < path.Count; index++)
            {
                // Each segment is multiplied by 1 / MinimumTolerance. If MinimumTolerance were
                // 0.001, every coordinate would grow by 1000. A zero MinimumTolerance gives an
                // infinite factor.
                path[index].Scale(1d / MinimumTolerance);
            }
        }

        protected static void RemoveZeroVertices(Outline2 contour)
        {
            LinkedListNode<ArcSegment> node = contour.First;

            while (node != null)
            {
                // The test is an exact zero, so very short segments that are not exactly zero are
                // kept.
                if (node.Value.GetLength() == 0d)
                {
                    // The next node is taken before Remove, because a removed LinkedListNode no
                    // longer links to its neighbours.
                    LinkedListNode<ArcSegment> next = node.Next;
                    contour.Remove(node);
                    node = next;
                }
                else
                    node = node.Next;
            }
        }
    }
}
