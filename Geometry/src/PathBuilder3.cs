/*
 * Collects 2D line and arc segments into a list of polygons, opening a new polygon whenever a
 * segment does not start where the previous one ended. BeginContour flattens those polygons
 * through MeshExtensions.ConvertToKeys into point lists stored in Contours, drops empty ones and
 * sets Width and Height from their combined bounds. polygons, currentPolygon and lastPoint are
 * shared by the add methods, and BeginContour must run before GetContour sees any contours.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows;

namespace Geometry
{
    public partial class PathBuilder3 : PathGeometry
    {
        private int number;
        private string kind;
        private List<Polygon2> polygons;
        private Polygon2 currentPolygon;
        /// <summary>
        /// End of the last added segment; it starts at (0,0,0), so a first segment starting at
        /// (0,0) stays in the polygon the constructor opens.
        /// </summary>
        private Point3D lastPoint;
        private string label;
        private Point3D origin;

        public string GetContours()
        {
            return label;
        }

        public string GetKind()
        {
            return kind;
        }

        public int GetWidth()
        {
            return number;
        }

        public List<Polygon2> GetHeight()
        {
            return polygons;
        }

        public Point3D GetOrigin()
        {
            return origin;
        }

        public void SetOrigin(Point3D value)
        {
            origin = value;
            // Width takes the truncated X, so X = 12.7 gives 12; a later BeginContour with
            // contours overwrites it.
            Width = (int)origin.X;
        }

        public PathBuilder3(int number, string kind, string label)
        {
            this.number = number;
            this.kind = kind;
            polygons = new List<Polygon2>();
            lastPoint = new Point3D();
            this.label = label;
            origin = new Point3D();
            Contours = new List<List<Point>>();
            // Opens the first polygon so currentPolygon is set before any segment is added.
            GetAngle();
        }

        public void GetAngle()
        {
            // A trailing polygon with zero length is kept as the open one rather than adding
            // another empty polygon.
            if (polygons.Count > 0 && polygons[polygons.Count - 1].ComputeLength() == 0)
                return;

            currentPolygon = new Polygon2();
            polygons.Add(currentPolygon);
        }

        public void AddLine(double startX, double startY, double endX, double endY)
        {
            // Exact comparison: an end at (1,0) followed by a start at (1,0) continues the
            // polygon, while any difference, even rounding, starts a new one.
            if (lastPoint.X != startX || lastPoint.Y != startY)
                GetAngle();

            currentPolygon.Add(new ArcSegment(new Point3D(startX, startY, 0),
                        new Point3D(endX, endY, 0), null));

            lastPoint = new Point3D(endX, endY, 0);
        }

        public void AddCurve(double startX, double startY, double endX, double endY, double centerX, double centerY, bool clockwise)
        {
            if (lastPoint.X != startX || lastPoint.Y != startY)
                GetAngle();

            currentPolygon.Add(new ArcSegment(startX, startY, 0, centerX, centerY, 0, endX, endY, 0, clockwise, null));

            lastPoint = new Point3D(endX, endY, 0);
        }

        public List<List<Point>> GetLevel()
        {
            List<List<Point>> result = new List<List<Point>>();
            foreach (List<Point3D> polyline in MeshExtensions.ConvertToKeys(polygons))
            {
                List<Point> points = new List<Point>();
                result.Add(points);

                foreach (Point3D point in polyline)
                    points.Add(new Point(point.X,
                                     point.Y));
            }

            return result;
        }

        public void BeginContour()
        {
            Contours = GetLevel();

            // The i-- re-checks the slot that RemoveAt just shifted the next list into.
            for (int i = 0; i < Contours.Count; i++)
            {
                if (Contours[i].Count == 0)
                    Contours.RemoveAt(i--);
            }

            // With no contours left, Width and Height keep their earlier values.
            if (Contours.Count <= 0)
                return;

            Rect bounds = PointExtensions.GetTotalBounds(Contours);
            Width = (int)SortKeyComparer.GetRectEdge(ref bounds, 295, 305);
            Height = (int)TimelineView.GetRectDimension(ref bounds, 482, 469);
        }

        public override List<Point> GetContour(int index)
        {
            // Contours is empty until BeginContour fills it, so any index throws before then.
            return Contours[index];
        }

        public void AddFigures(List<Polygon2> figures)
        {
            polygons.AddRange(figures);

            // A new polygon is opened only when currentPolygon already has segments, so later
            // segments do not land in the polygon now placed before the added figures.
            if (currentPolygon.Count > 0)
                GetAngle();
        }
    }
}
