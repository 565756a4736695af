/*
 * Turns a start and end position into closed outlines on a grid of CellWidth by CellHeight cells.
 * A single point yields one cell rectangle plus an optional marker, a straight run yields one long
 * rectangle, and a diagonal run yields a six-corner outline around the cells at both ends. Each
 * new outline is appended to the inherited Figures list. For runs, the list is then merged by
 * converting it to the standard contour type, calling MergePolygons and converting it back. Reset
 * uses the same conversion round trip to clip the figures with EdgeMode.Outer.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class BeveledShape : PathBuilder2
    {
        /// <summary>
        /// Full size of one cell, and every corner sits half of it away from an endpoint: a point
        /// at (5, 5) with CellWidth 2 and CellHeight 4 spans x 4 to 6 and y 3 to 7.
        /// </summary>
        public double CellWidth;
        public double CellHeight;
        /// <summary>
        /// These two are read only in the single-point case. With both above zero, they are the
        /// width and height of a second rectangle centred on the point. With only CornerSize above
        /// zero, a single arc edge is added instead, and with CornerSize zero or below nothing
        /// extra is added.
        /// </summary>
        public double CornerSize;
        public double NotchDepth;

        /// <summary>
        /// Cases are tested in order (same point, same column, same row, then diagonal), so later
        /// branches can assume both coordinates differ. Figures is appended to and never cleared
        /// here, so outlines already in it are returned too and take part in every merge.
        /// </summary>
        public override List<Outline> BuildFigures(double startX, double startY, double endX, double endY)
        {
            Point3D a, b, c, d, e, g;
            Outline p = new Outline();

            // Exact floating-point equality picks this case, and it returns without merging, so
            // the marker outline stays a separate figure.
            if (startX == endX && startY == endY)
            {
                a = new Point3D(startX - CellWidth / 2, startY - CellHeight / 2, 0);
                b = new Point3D(endX + CellWidth / 2, endY - CellHeight / 2, 0);
                c = new Point3D(endX + CellWidth / 2, startY + CellHeight / 2, 0);
                d = new Point3D(startX - CellWidth / 2, endY + CellHeight / 2, 0);

                Figures.Add(p);
                p.AddLast(new ArcEdge(a, b, null));
                p.AddLast(new ArcEdge(b, c, null));
                p.AddLast(new ArcEdge(c, d, null));
                p.AddLast(new ArcEdge(d, a, null));

                if (CornerSize > 0)
                {
                    if (NotchDepth > 0)
                    {
                        p = new Outline();
                        Figures.Add(p);
                        a = new Point3D(startX - CornerSize / 2, startY - NotchDepth / 2, 0);
                        b = new Point3D(endX + CornerSize / 2, endY - NotchDepth / 2, 0);
                        c = new Point3D(endX + CornerSize / 2, startY + NotchDepth / 2, 0);
                        d = new Point3D(startX - CornerSize / 2, endY + NotchDepth / 2, 0);
                        p.AddLast(new ArcEdge(a, b, null));
                        p.AddLast(new ArcEdge(b, c, null));
                        p.AddLast(new ArcEdge(c, d, null));
                        p.AddLast(new ArcEdge(d, a, null));
                    }
                    else
                    {
                        p = new Outline();
                        Figures.Add(p);
                        // Start and end coincide at CornerSize / 2 right of the point, with the
                        // point itself as the second argument; CornerSize 4 at (0, 0) gives (2,
                        // 0), (0, 0), (2, 0).
                        p.AddLast(new ArcEdge(new Point3D(startX + CornerSize / 2, startY, 0), new Point3D(startX, startY, 0), new Point3D(startX + CornerSize / 2, startY, 0), true, null));
                    }
                }
                return Figures;
            }

            if (startX == endX)
            {
                // Both branches put a and b at the lower-y end, so the corner order is the same
                // whichever way the run was drawn; from y 8 down to y 2 with CellHeight 2, the
                // rectangle spans y 1 to 9.
                if (startY < endY)
                {
                    a = new Point3D(startX + CellWidth / 2, startY - CellHeight / 2, 0);
                    b = new Point3D(startX - CellWidth / 2, startY - CellHeight / 2, 0);
                    c = new Point3D(endX - CellWidth / 2, endY + CellHeight / 2, 0);
                    d = new Point3D(endX + CellWidth / 2, endY + CellHeight / 2, 0);
                }
                else
                {
                    a = new Point3D(endX + CellWidth / 2, endY - CellHeight / 2, 0);
                    b = new Point3D(endX - CellWidth / 2, endY - CellHeight / 2, 0);
                    c = new Point3D(startX - CellWidth / 2, startY + CellHeight / 2, 0);
                    d = new Point3D(startX + CellWidth / 2, startY + CellHeight / 2, 0);
                }

                Figures.Add(p);
                p.AddLast(new ArcEdge(a, b, null));
                p.AddLast(new ArcEdge(b, c, null));
                p.AddLast(new ArcEdge(c, d, null));
                p.AddLast(new ArcEdge(d, a, null));
                // Figures is replaced by the merged result, not added to.
                Figures = MeshExtensions.ToVariantList(MeshExtensions.MergePolygons(MeshExtensions.ToStandardList(Figures)));
                return Figures;
            }

            if (startY == endY)
            {
                // As in the vertical case, the lower-x end always supplies a and b.
                if (startX < endX)
                {
                    a = new Point3D(startX - CellWidth / 2, startY - CellHeight / 2, 0);
                    b = new Point3D(startX - CellWidth / 2, startY + CellHeight / 2, 0);
                    c = new Point3D(endX + CellWidth / 2, endY + CellHeight / 2, 0);
                    d = new Point3D(endX + CellWidth / 2, endY - CellHeight / 2, 0);
                }
                else
                {
                    a = new Point3D(endX - CellWidth / 2, endY - CellHeight / 2, 0);
                    b = new Point3D(endX - CellWidth / 2, endY + CellHeight / 2, 0);
                    c = new Point3D(startX + CellWidth / 2, startY + CellHeight / 2, 0);
                    d = new Point3D(startX + CellWidth / 2, startY - CellHeight / 2, 0);
                }

                Figures.Add(p);
                p.AddLast(new ArcEdge(a, b, null));
                p.AddLast(new ArcEdge(b, c, null));
                p.AddLast(new ArcEdge(c, d, null));
                p.AddLast(new ArcEdge(d, a, null));
                Figures = MeshExtensions.ToVariantList(MeshExtensions.MergePolygons(MeshExtensions.ToStandardList(Figures)));
                return Figures;
            }

            // Each end cell gives three corners, dropping the one that faces the other cell, so
            // the outline covers both cells and the band between them. For start (0, 0), end (10,
            // 10) and 2 by 2 cells, this gives (1, -1), (-1, -1), (-1, 1), (9, 11), (11, 11), (11,
            // 9).
            Figures.Add(p);
            if (startX < endX && startY < endY)
            {
                a = new Point3D(startX + CellWidth / 2, startY - CellHeight / 2, 0);
                b = new Point3D(startX - CellWidth / 2, startY - CellHeight / 2, 0);
                c = new Point3D(startX - CellWidth / 2, startY + CellHeight / 2, 0);
                d = new Point3D(endX - CellWidth / 2, endY + CellHeight / 2, 0);
                e = new Point3D(endX + CellWidth / 2, endY + CellHeight / 2, 0);
                g = new Point3D(endX + CellWidth / 2, endY - CellHeight / 2, 0);
            }
            else if (startX < endX && startY > endY)
            {
                a = new Point3D(startX - CellWidth / 2, startY - CellHeight / 2, 0);
                b = new Point3D(startX - CellWidth / 2, startY + CellHeight / 2, 0);
                c = new Point3D(startX + CellWidth / 2, startY + CellHeight / 2, 0);
                d = new Point3D(endX + CellWidth / 2, endY + CellHeight / 2, 0);
                e = new Point3D(endX + CellWidth / 2, endY - CellHeight / 2, 0);
                g = new Point3D(endX - CellWidth / 2, endY - CellHeight / 2, 0);
            }
            else if (startX > endX && startY > endY)
            {
                a = new Point3D(startX - CellWidth / 2, startY + CellHeight / 2, 0);
                b = new Point3D(startX + CellWidth / 2, startY + CellHeight / 2, 0);
                c = new Point3D(startX + CellWidth / 2, startY - CellHeight / 2, 0);
                d = new Point3D(endX + CellWidth / 2, endY - CellHeight / 2, 0);
                e = new Point3D(endX - CellWidth / 2, endY - CellHeight / 2, 0);
                g = new Point3D(endX - CellWidth / 2, endY + CellHeight / 2, 0);
            }
            else
            {
                // Only startX > endX with startY < endY reaches here, since every equal-coordinate
                // case has already returned.
                a = new Point3D(startX + CellWidth / 2, startY + CellHeight / 2, 0);
                b = new Point3D(startX + CellWidth / 2, startY - CellHeight / 2, 0);
                c = new Point3D(startX - CellWidth / 2, startY - CellHeight / 2, 0);
                d = new Point3D(endX - CellWidth / 2, endY - CellHeight / 2, 0);
                e = new Point3D(endX - CellWidth / 2, endY + CellHeight / 2, 0);
                g = new Point3D(endX + CellWidth / 2, endY + CellHeight / 2, 0);
            }

            p.AddLast(new ArcEdge(a, b, null));
            p.AddLast(new ArcEdge(b, c, null));
            p.AddLast(new ArcEdge(c, d, null));
            p.AddLast(new ArcEdge(d, e, null));
            p.AddLast(new ArcEdge(e, g, null));
            p.AddLast(new ArcEdge(g, a, null));
            Figures = MeshExtensions.ToVariantList(MeshExtensions.MergePolygons(MeshExtensions.ToStandardList(Figures)));
            return Figures;
        }

        /// <summary>
        /// The clipped list replaces Figures rather than being added to it.
        /// </summary>
        protected override void Reset()
        {
            List<Contour> pp = MeshExtensions.ToStandardList(Figures);
            pp = MeshExtensions.ClipToPlane(pp, EdgeMode.Outer);
            Figures = MeshExtensions.ToVariantList(pp);
        }
    }
}
