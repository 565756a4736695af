/*
 * Stores outlines as contours of points laid out as chained cubic Bezier segments, and turns a
 * stored contour into a polyline on request. BeginContour must run before AddPoint or
 * NormalizeContourEnds, because both write to the contour it starts. GetContour flattens on each
 * call and leaves the stored points unchanged. A per-key cache of doubles and some shape metrics
 * travel with the contours.
 */
using System;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows;


namespace Geometry
{
    public partial class PathGeometry
    {
 
        protected List<List<Point>> Contours;
        protected List<Point> CurrentContour;
        int kind;
        protected int Width;
        protected int Height;

        /// <summary>
        /// This returns the stored list itself, so a caller's edits change this geometry.
        /// </summary>
        public List<List<Point>> GetContours() { return Contours; }
        Point origin;
        int angle;
        int level;
        public int GetKind() { return kind; }
        public int GetWidth() { return Width; }
        public void SetWidth(int value) { Width = value; }
        public int GetHeight() { return Height; }
        public void SetHeight(int value) { Height = value; }
        public Point GetOrigin() { return origin; }
        public int GetAngle() { return angle; }
        public int GetLevel() { return level; }
        Dictionary<int, double> cachedValues;
		IntPtr handle;
        /// <summary>
        /// This leaves CurrentContour null and the sizes at zero until they are set.
        /// </summary>
        public PathGeometry() { Contours = new List<List<Point>>(); cachedValues = new Dictionary<int, double>(); }
        public PathGeometry(IntPtr handle, char kind, int width, int height, Point origin, int angle, int level) {
            Contours = new List<List<Point>>();
			this.kind = kind;
			Width = width;
            Height = height;
            this.origin = new Point(origin.X, origin.Y);
			this.angle = angle;
			this.level = level;
            cachedValues = new Dictionary<int, double>();
            this.handle = handle;
        }
        public void AddPoint(Point point)
        {
            CurrentContour.Add(new Point(point.X, point.Y));
        }
        public void BeginContour()
        {
            CurrentContour = new List<Point>();
            Contours.Add(CurrentContour);
        }
        public void NormalizeContourEnds()
        {
            // An empty contour, or one whose last point already equals its first, is left as it
            // is.
            if (CurrentContour.Count <= 0 || (CurrentContour[CurrentContour.Count - 1].X == CurrentContour[0].X &&
                CurrentContour[CurrentContour.Count - 1].Y == CurrentContour[0].Y))
                return;
            
            AddLine(CurrentContour[CurrentContour.Count - 1], CurrentContour[0]);
        }
        public virtual List<Point> GetContour(int index)
        {
            return Flatten(Contours[index]);
        }
        public void SetCachedValue(int key, double value)
        {
            cachedValues[key] = value;
        }
        public double GetCachedValue(int key)
        {
            if (!cachedValues.ContainsKey(key)) cachedValues[key] = 0;
            return cachedValues[key];
        }
        /// <summary>
        /// A straight segment is written as a degenerate cubic. After the current last point
        /// 'from', it appends to, from, to, giving the control pattern from,to,from,to that Flatten
        /// detects. For example, a last point (5,5) and a first point (0,0) give
        /// (5,5),(0,0),(5,5),(0,0).
        /// </summary>
        private void AddLine(Point from, Point to)
        {
            CurrentContour.Add(new Point(to.X, to.Y));
            CurrentContour.Add(new Point(from.X, from.Y));
            CurrentContour.Add(new Point(to.X, to.Y));
        }
        private List<Point> Flatten(List<Point> points)
        {
            List<Point> result = new List<Point>();
// Segments share endpoints, so each one reads points i..i+3 with a stride of 3. With fewer than 4
// points the result is empty, and leftover points that do not fill a segment are ignored.
for (int i = 0; i < points.Count - 3; i += 3)
            {
                // This matches the pattern AddLine writes, so only the two endpoints are emitted
                // instead of sampled points.
                if (points[i].Equals(points[i + 2]) && points[i + 1].Equals(points[i + 3]))
                {
                    PointListExtensions2.AddUnique(result, points[i]);
                    PointListExtensions2.AddUnique(result, points[i + 3]);
                }
                else PointListExtensions2.AddUniqueRange(result, FlattenBezier(points[i], points[i + 1], points[i + 2], points[i + 3]));
            }
			return result;
        }
        static List<Point> FlattenBezier(Point p0, Point p1, Point p2, Point p3)
        {

            List<Point> points = new List<Point>();

            // It samples t = 0, 1/8, …, 7/8. t = 1 is not sampled, so p3 is left for the next
            // segment's first sample.
            double steps = 8;
            double t = 0;

            double step = 1 / steps;

            // These are the power-basis coefficients, so that B(t) = a·t³ + b·t² + c·t + p0.
            double cx = 3 * (p1.X - p0.X);
            double bx = 3 * (p2.X - p1.X) - cx;
            double ax = p3.X - p0.X - cx - bx;

            double cy = 3 * (p1.Y - p0.Y);
            double by = 3 * (p2.Y - p1.Y) - cy;
            double ay = p3.Y - p0.Y - cy - by;


            for (int i = 0; i < steps; i++)
            {

                double squared = t * t;
                double cubed = squared * t;

                Point point = new Point(
                    (ax * cubed + bx * squared + cx * t + p0.X),
                    (ay * cubed + by * squared + cy * t + p0.Y)
                    );

				// A sample equal to the previous one is dropped, which removes repeats when
				// control points coincide.
				if (points.Count == 0 || !points[points.Count - 1].Equals(point)) points.Add(point);
                t += step;
            }
            return points;
        }
        public void SmoothContours()
        {
            foreach (List<Point> contour in Contours)
            {
                for (int i = 0; i < contour.Count; i++)
                    contour[i] = new Point(contour[i].X, 0 - contour[i].Y);
            }
        }
    }
}
