/*
 * Wraps a ContourSet for scripts, where each contour is a chain of segments between consecutive
 * points. Contours are built from point lists, read back as points, removed by index or
 * transformed in place.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Windows.Shapes;
using System.Windows.Media.Media3D;
using System.Collections.Generic;
using Geometry;
namespace PririTra.Script
{
    public partial class Polygon3D : Shape
    {
        private ContourSet polygon;

        public int count { get { return polygon.GetViewBounds().Count; } }
        public override bool is_selected
        {
            get { return polygon.GetIsVisible(); }
            set { polygon.SetIsVisible(value); }
        }

        public override object reference { get { return polygon; } }

        public override object name { get { return polygon.GetName(); } }

        public override object type { get { return typeof(ContourSet).FullName; } }

        public override int handle { get { return polygon.GetZOrder(); } set { polygon.SetZOrder(value); } }

        public Polygon3D(Layer l, PathNode s)
            : base(l, s)
        {
            polygon = (ContourSet)s;
        }

        public List<Point3> get_polygon(int index)
        {
            Point3D last_point = new Point3D();
            List<Point3> pts = new List<Point3>();
            // Takes the start point of each segment and then the end point of the last segment, so
            // three segments give four points.
            foreach (var point in polygon.GetViewBounds()[index])
                pts.Add(new Point3(point.GetStartPoint().X, point.GetStartPoint().Y, point.GetStartPoint().Z));
            last_point = polygon.GetViewBounds()[index][polygon.GetViewBounds()[index].Count - 1].GetEndPoint();
            pts.Add(new Point3(last_point.X, last_point.Y, last_point.Z));
            return pts;
        }

        public void add_polygon(IEnumerable<Point3> poly)
        {
            var polygons = new Polygon2();

            Point3[] pts = null;
            pts = poly.ToArray();
            // Each consecutive pair of points becomes one segment, so n points give n-1 segments
            // and the last point is not joined back to the first. Fewer than two points adds an
            // empty contour.
            for (int a = 0; a < pts.Length - 1; a++)
                polygons.Add(new ArcSegment(new Point3D(pts[a].x, pts[a].y, pts[a].z), new Point3D(pts[a + 1].x, pts[a + 1].y, pts[a + 1].z), null));

            polygon.AddContour(polygons);
        }

        public void delete_polygon(int index)
        {
            polygon.RemoveContour(index);
        }

        public void multiply(Matrix3 m)
        {
            // The cast throws unless m.reference holds a Matrix3D.
            polygon.ApplyTransform((Matrix3D)m.reference);
        }
    }
}
