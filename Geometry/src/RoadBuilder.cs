/*
 * Turns a start and end point into closed outlines for a shape of the set Width, then tidies them
 * by merging. With zero Width it records a single straight segment, and with equal endpoints it
 * records a round pad of radius Width / 2. When Height is also positive, a pad gets a second
 * outline: a rectangle if Depth is positive, otherwise a circle. Otherwise it builds a band: two
 * straight sides Width apart, with a curved cap around each end. Every call adds to paths. Prepare
 * rebuilds that list through MeshExtensions, and MergeEdges returns the first rebuilt outline.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class RoadBuilder : PathBuilder4
    {
        private Point3D lastPoint;

        public double Width;

        public double Height;

        public double Depth;

        [System.Runtime.CompilerServices.SpecialName]
        public override bool HasWidth()
        {
            // A zero or negative Width counts as no width, although BuildPaths only takes the
            // plain-line branch for exactly 0.
            return this.Width > 0.0;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public override bool IsEmpty()
        {
            // True only while no outline has been added or after TakePaths or Prepare leaves the
            // list empty.
            return this.paths.Count == 0;
        }

        public override List<Outline2> BuildPaths(double x1, double y1, double x2, double y2)
        {
            // With no width, a single straight segment is recorded and the method returns before
            // lastPoint is updated.
            if (this.Width == 0.0)
            {
                Outline2 outline = new Outline2();
                this.paths.Add(outline);
                ArcSegment value = new ArcSegment(new Point3D(x1, y1, 0.0), new Point3D(x2, y2, 0.0), null);
                outline.AddLast(value);
                // Returns the live paths list, not a copy, so changes by the caller affect the
                // builder.
                return this.paths;
            }
            if (x1 == x2 && y1 == y2)
            {
                Outline2 outline2 = new Outline2();
                this.paths.Add(outline2);
                // Start and end coincide at Width / 2 to the right of the centre (x1, y1), since
                // x1 == x2 and y1 == y2 here.
                ArcSegment value2 = new ArcSegment(new Point3D(x1 + this.Width / 2.0, y1, 0.0), new Point3D(x1, y1, 0.0), new Point3D(x2 + this.Width / 2.0, y2, 0.0), true, null);
                outline2.AddLast(value2);
                if (this.Height > 0.0)
                {
                    if (this.Depth > 0.0)
                    {
                        outline2 = new Outline2();
                        this.paths.Add(outline2);
                        // Axis-aligned rectangle centred on the point, Height across x and Depth
                        // across y; Height 4 and Depth 2 at (0, 0) give corners (-2, -1), (2, -1),
                        // (2, 1), (-2, 1), joined back to the first.
                        Point3D point3D = new Point3D(x1 - this.Height / 2.0, y1 - this.Depth / 2.0, 0.0);
                        Point3D point3D2 = new Point3D(x1 + this.Height / 2.0, y1 - this.Depth / 2.0, 0.0);
                        Point3D point3D3 = new Point3D(x1 + this.Height / 2.0, y1 + this.Depth / 2.0, 0.0);
                        Point3D point3D4 = new Point3D(x1 - this.Height / 2.0, y1 + this.Depth / 2.0, 0.0);
                        outline2.AddLast(new ArcSegment(point3D, point3D2, null));
                        outline2.AddLast(new ArcSegment(point3D2, point3D3, null));
                        outline2.AddLast(new ArcSegment(point3D3, point3D4, null));
                        outline2.AddLast(new ArcSegment(point3D4, point3D, null));
                    }
                    else
                    {
                        outline2 = new Outline2();
                        this.paths.Add(outline2);
                        outline2.AddLast(new ArcSegment(new Point3D(x1 + this.Height / 2.0, y1, 0.0), new Point3D(x1, y1, 0.0), new Point3D(x1 + this.Height / 2.0, y1, 0.0), true, null));
                    }
                }
            }
            else
            {
                Point3D point3D5 = new Point3D(x1, y1, 0.0);
                Point3D point3D6 = new Point3D(x2, y2, 0.0);
                // The bearing of the segment, plus and minus 90, gives the two directions at right
                // angles to it, each offset by Width / 2; for (0, 0) to (10, 0) with Width 2, each
                // corner lies 1 unit to either side of an end.
                double num = Point3DExtensions.Bearing(point3D5, point3D6);
                Point3D point3D7 = Point3DExtensions.OffsetByPolar(point3D5, num + 90.0, this.Width / 2.0);
                Point3D point3D8 = Point3DExtensions.OffsetByPolar(point3D5, num - 90.0, this.Width / 2.0);
                Point3D point3D9 = Point3DExtensions.OffsetByPolar(point3D6, num + 90.0, this.Width / 2.0);
                Point3D point3D10 = Point3DExtensions.OffsetByPolar(point3D6, num - 90.0, this.Width / 2.0);
                Outline2 outline3 = new Outline2();
                // The four pieces chain end to start: a cap around the start point, one side, a
                // cap around the end point, then the other side back to the first corner, closing
                // the loop.
                outline3.AddLast(new ArcSegment(point3D8, point3D5, point3D7, false, null));
                outline3.AddLast(new ArcSegment(point3D7, point3D9, null));
                outline3.AddLast(new ArcSegment(point3D9, point3D6, point3D10, false, null));
                outline3.AddLast(new ArcSegment(point3D10, point3D8, null));
                this.paths.Add(outline3);
            }
            this.lastPoint = new Point3D(x2, y2, 0.0);
            return this.paths;
        }

        protected override void Prepare()
        {
            List<Polygon2> polygons = new List<Polygon2>();
            foreach (Outline2 outline in this.paths)
            {
                // Empty outlines are dropped here, so Prepare also removes them from paths.
                if (outline.Count > 0)
                {
                    polygons.Add(outline.ToSegmentList());
                }
            }
            polygons = MeshExtensions.SplitByCriteria(polygons, ItemFilter.Closed);
            polygons = MeshExtensions.MergeConnected(polygons);
            // The old outlines are discarded and replaced by the merged results, so paths may
            // shrink after Prepare.
            this.paths.Clear();
            foreach (Polygon2 polygon in polygons)
            {
                this.paths.Add(polygon.ToChain());
            }
        }

        public override Outline2 MergeEdges()
        {
            this.Prepare();
            // Any further merged outlines stay in paths; unlike the base method, this one leaves
            // the edge chains and IsDirty untouched.
            if (this.paths.Count > 0)
            {
                return this.paths[0];
            }
            return new Outline2();
        }

        internal static SlimDX.Result ApplyMatrix(SlimDX.Direct3D9.MatrixStack stack, SlimDX.Matrix matrix, int c, int d)
        {
            // Multiplies the given matrix onto the stack and returns the SlimDX result of that
            // call.
            return stack.MultiplyMatrix(matrix);
        }
    }
}
