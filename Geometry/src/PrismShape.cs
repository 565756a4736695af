/*
 * Builds closed outlines for a Width by Height rectangle dragged from one point to another. The
 * result is a rectangle when the points coincide, a single long rectangle when they share an x or
 * a y, and otherwise a six-corner hull of both end rectangles. Each outline is added to the
 * inherited paths list as a chain of ArcSegment edges. Every case except the coincident one runs
 * paths through MergeConnected before returning it, and Prepare splits the list by
 * ItemFilter.Closed.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{

    public class PrismShape : PathBuilder4
    {
        /// <summary>
        /// Full width and height of the rectangle centred on each end point; every corner is offset
        /// by half of each.
        /// </summary>
        public double Width;
        public double Height;
        /// <summary>
        /// Depth and BarHeight size the extra marker outline, which is drawn only when both points
        /// coincide and Depth is positive.
        /// </summary>
        public double Depth;
        public double BarHeight;

        /// <summary>
        /// Builds the outline of the shape moved from the first point to the second one.
        /// </summary>
        public override List<Outline2> BuildPaths(double x1, double y1, double x2, double y2) {
            // These corners survive only in the coincident case, where they reduce to the
            // rectangle centred on (x1, y1); every other branch overwrites them.
            Point3D a = new Point3D(x1 - Width / 2, y1 - Height / 2, 0);
            Point3D b = new Point3D(x2 + Width / 2, y2 - Height / 2, 0);
            Point3D c = new Point3D(x2 + Width / 2, y1 + Height / 2, 0);
            Point3D d = new Point3D(x1 - Width / 2, y2 + Height / 2, 0);
            Point3D e = default(Point3D);
            Point3D f = default(Point3D);
            Outline2 tmp = new Outline2();

            // Diagonal drag: the outline is the convex hull of the two end rectangles, which drops
            // the two corners lying inside it. For Width=Height=2 from (0,0) to (10,10), the
            // corners run (1,-1), (-1,-1), (-1,1), (9,11), (11,11), (11,9).
            if (x1 != x2 && y1 != y2) {
                paths.Add(tmp);
                // Each branch walks the six hull corners in order, three from the start rectangle
                // and then three from the end rectangle.
                if (x1 < x2 && y1 < y2) {
                    a = new Point3D(x1 + Width / 2, y1 - Height / 2, 0);
                    b = new Point3D(x1 - Width / 2, y1 - Height / 2, 0);
                    c = new Point3D(x1 - Width / 2, y1 + Height / 2, 0);
                    d = new Point3D(x2 - Width / 2, y2 + Height / 2, 0);
                    e = new Point3D(x2 + Width / 2, y2 + Height / 2, 0);
                    f = new Point3D(x2 + Width / 2, y2 - Height / 2, 0);
                } else if (x1 < x2 && y1 > y2) {
                    a = new Point3D(x1 - Width / 2, y1 - Height / 2, 0);
                    b = new Point3D(x1 - Width / 2, y1 + Height / 2, 0);
                    c = new Point3D(x1 + Width / 2, y1 + Height / 2, 0);
                    d = new Point3D(x2 + Width / 2, y2 + Height / 2, 0);
                    e = new Point3D(x2 + Width / 2, y2 - Height / 2, 0);
                    f = new Point3D(x2 - Width / 2, y2 - Height / 2, 0);
                } else if (x1 > x2 && y1 > y2) {
                    a = new Point3D(x1 - Width / 2, y1 + Height / 2, 0);
                    b = new Point3D(x1 + Width / 2, y1 + Height / 2, 0);
                    c = new Point3D(x1 + Width / 2, y1 - Height / 2, 0);
                    d = new Point3D(x2 + Width / 2, y2 - Height / 2, 0);
                    e = new Point3D(x2 - Width / 2, y2 - Height / 2, 0);
                    f = new Point3D(x2 - Width / 2, y2 + Height / 2, 0);
                } else if (x1 > x2 && y1 < y2) {
                    a = new Point3D(x1 + Width / 2, y1 + Height / 2, 0);
                    b = new Point3D(x1 + Width / 2, y1 - Height / 2, 0);
                    c = new Point3D(x1 - Width / 2, y1 - Height / 2, 0);
                    d = new Point3D(x2 - Width / 2, y2 - Height / 2, 0);
                    e = new Point3D(x2 - Width / 2, y2 + Height / 2, 0);
                    f = new Point3D(x2 + Width / 2, y2 + Height / 2, 0);
                }

                tmp.AddLast(new ArcSegment(a, b));
                tmp.AddLast(new ArcSegment(b, c));
                tmp.AddLast(new ArcSegment(c, d));
                tmp.AddLast(new ArcSegment(d, e));
                tmp.AddLast(new ArcSegment(e, f));
                tmp.AddLast(new ArcSegment(f, a));

                // Outlines become items, connected items are merged, and the result is turned back
                // into rows and stored in paths.
                paths = MeshExtensions.ToRows(MeshExtensions.MergeConnected(MeshExtensions.ToItems(paths)));
                return paths;
            }

            // No movement gives a plain rectangle plus an optional Depth marker, and this branch
            // returns without the merge step.
            if (x1 == x2 && y1 == y2) {
                paths.Add(tmp);
                tmp.AddLast(new ArcSegment(a, b));
                tmp.AddLast(new ArcSegment(b, c));
                tmp.AddLast(new ArcSegment(c, d));
                tmp.AddLast(new ArcSegment(d, a));

                if (Depth > 0) {
                    tmp = new Outline2();
                    paths.Add(tmp);
                    if (BarHeight > 0) {
                        a = new Point3D(x1 - Depth / 2, y1 - BarHeight / 2, 0);
                        b = new Point3D(x2 + Depth / 2, y2 - BarHeight / 2, 0);
                        c = new Point3D(x2 + Depth / 2, y1 + BarHeight / 2, 0);
                        d = new Point3D(x1 - Depth / 2, y2 + BarHeight / 2, 0);

                        tmp.AddLast(new ArcSegment(a, b));
                        tmp.AddLast(new ArcSegment(b, c));
                        tmp.AddLast(new ArcSegment(c, d));
                        tmp.AddLast(new ArcSegment(d, a));
                    } else {
                        // Without BarHeight the marker is one ArcSegment that starts and ends
                        // Depth/2 to the right of the point, with the point itself as the middle
                        // argument.
                        tmp.AddLast(new ArcSegment(
                            new Point3D(x1 + Depth / 2, y1, 0), new Point3D(x1, y1, 0), new Point3D(x1 + Depth / 2, y1, 0), true));
                    }
                }
                return paths;
            }

            // The points share one axis here, so one rectangle spans both end rectangles. For
            // Width=2 and Height=4 from (0,0) to (0,10), the corners are (1,-2), (-1,-2), (-1,12),
            // (1,12).
            if (x1 == x2) {
                if (y1 < y2) {
                    a = new Point3D(x1 + Width / 2, y1 - Height / 2, 0);
                    b = new Point3D(x1 - Width / 2, y1 - Height / 2, 0);
                    c = new Point3D(x2 - Width / 2, y2 + Height / 2, 0);
                    d = new Point3D(x2 + Width / 2, y2 + Height / 2, 0);
                } else {
                    // Swapping the roles of the points keeps a at the lower-y end, so the corner
                    // order matches the y1 < y2 branch.
                    a = new Point3D(x2 + Width / 2, y2 - Height / 2, 0);
                    b = new Point3D(x2 - Width / 2, y2 - Height / 2, 0);
                    c = new Point3D(x1 - Width / 2, y1 + Height / 2, 0);
                    d = new Point3D(x1 + Width / 2, y1 + Height / 2, 0);
                }
            } else {
                // y1 equals y2 here because the diagonal and coincident cases have already
                // returned, and each branch starts from the lower-x point.
                if (x1 < x2) {
                    a = new Point3D(x1 - Width / 2, y1 - Height / 2, 0);
                    b = new Point3D(x1 - Width / 2, y1 + Height / 2, 0);
                    c = new Point3D(x2 + Width / 2, y2 + Height / 2, 0);
                    d = new Point3D(x2 + Width / 2, y2 - Height / 2, 0);
                } else {
                    a = new Point3D(x2 - Width / 2, y2 - Height / 2, 0);
                    b = new Point3D(x2 - Width / 2, y2 + Height / 2, 0);
                    c = new Point3D(x1 + Width / 2, y1 + Height / 2, 0);
                    d = new Point3D(x1 + Width / 2, y1 - Height / 2, 0);
                }
            }

            paths.Add(tmp);
            tmp.AddLast(new ArcSegment(a, b));
            tmp.AddLast(new ArcSegment(b, c));
            tmp.AddLast(new ArcSegment(c, d));
            tmp.AddLast(new ArcSegment(d, a));

            paths = MeshExtensions.ToRows(MeshExtensions.MergeConnected(MeshExtensions.ToItems(paths)));
            return paths;
        }

        /// <summary>
        /// Converts the outlines to items, splits them with ItemFilter.Closed, and stores the rows
        /// back into paths.
        /// </summary>
        protected override void Prepare() {
            List<Polygon2> items = MeshExtensions.ToItems(paths);
            items = MeshExtensions.SplitByCriteria(items, ItemFilter.Closed);
            paths = MeshExtensions.ToRows(items);
        }

        public PrismShape() {
        }
    }
}
