/*
 * Draws one cell rectangle centred on the start position, with its two shorter sides built as
 * three-point arc edges. It optionally adds a corner marker or a notch rectangle, then passes the
 * same coordinates to the base PathBuilder2.BuildFigures and returns that list. The end position
 * is read only when building the notch rectangle.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class NotchedShape : PathBuilder2
    {
        public double CellWidth;
        public double CellHeight;
        public double CornerSize;
        public double NotchDepth;

        public override List<Outline> BuildFigures(double startX, double startY, double endX, double endY)
        {
            Point3D a = new Point3D(startX - CellWidth / 2, startY - CellHeight / 2, 0);
            Point3D b = new Point3D(startX + CellWidth / 2, startY - CellHeight / 2, 0);
            Point3D c = new Point3D(startX + CellWidth / 2, startY + CellHeight / 2, 0);
            Point3D d = new Point3D(startX - CellWidth / 2, startY + CellHeight / 2, 0);

            Outline p = new Outline();
            Figures.Add(p);

            // The shorter sides get the arc edges, each given the midpoint of its side as the
            // middle point. With CellWidth 2 and CellHeight 4, the top and bottom edges (2 long)
            // become arcs; when width equals height, the left and right sides are used.
            if (CellWidth < CellHeight)
            {
                p.AddLast(new ArcEdge(a, new Point3D(startX, startY - CellHeight / 2, 0), b, false, null));
                p.AddLast(new ArcEdge(b, c, null));
                p.AddLast(new ArcEdge(c, new Point3D(startX, startY + CellHeight / 2, 0), d, false, null));
                p.AddLast(new ArcEdge(d, a, null));
            }
            else
            {
                p.AddLast(new ArcEdge(a, b, null));
                p.AddLast(new ArcEdge(b, new Point3D(startX + CellWidth / 2, startY, 0), c, false, null));
                p.AddLast(new ArcEdge(c, d, null));
                p.AddLast(new ArcEdge(d, new Point3D(startX - CellWidth / 2, startY, 0), a, false, null));
            }

            // Unlike the cell, the notch rectangle spans from the start to the end position,
            // widened by CornerSize / 2 in x and NotchDepth / 2 in y. Start (0, 0), end (4, 2),
            // CornerSize 2 and NotchDepth 2 give x -1 to 5 and y -1 to 3.
            if (CornerSize > 0)
            {
                if (NotchDepth > 0)
                {
                    p = new Outline();
                    Figures.Add(p);
                    a = new Point3D(startX - CornerSize / 2, startY - NotchDepth / 2, 0);
                    b = new Point3D(endX + CornerSize / 2, startY - NotchDepth / 2, 0);
                    c = new Point3D(endX + CornerSize / 2, endY + NotchDepth / 2, 0);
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
                    // Same single arc as the point marker: start and end both CornerSize / 2 right
                    // of the start position.
                    p.AddLast(new ArcEdge(new Point3D(startX + CornerSize / 2, startY, 0), new Point3D(startX, startY, 0), new Point3D(startX + CornerSize / 2, startY, 0), true, null));
                }
            }

            // The outlines are already in Figures before the base implementation runs, and
            // whatever it returns is this method's result.
            return base.BuildFigures(startX, startY, endX, endY);
        }
    }
}
