using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Geometry
{
    /// <summary>
    /// Holds strokes as flat point lists read four at a time, each group sharing its end point with
    /// the next group's start.
    /// </summary>
    public partial class StrokeBuilder
    {

        /// <summary>
        /// Stores points organized into poly lines
        /// </summary>
        protected List<List<Point>> strokes;

        /// <summary>
        /// Currently edited poly line
        /// </summary>
        protected List<Point> currentStroke;

        private int code;

        private int width;

        private int height;

        private Point origin;

        private int level;

        private int index;

        /// <summary>
        /// Values stored per key
        /// </summary>
        private Dictionary<int, double> values;

        private IntPtr handle;

        public List<List<Point>> Strokes
        {
            get { return this.strokes; }
        }

        public int Code
        {
            get { return this.code; }
        }

        public int Width
        {
            get { return this.width; }
        }

        public int Height
        {
            get { return this.height; }
        }

        public Point Origin
        {
            get { return this.origin; }
        }

        public int Level
        {
            get { return this.level; }
        }

        public int Index
        {
            get { return this.index; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public StrokeBuilder()
        {
            this.strokes = new List<List<Point>>();
            this.values = new Dictionary<int, double>();
        }

        /// <summary>
        /// Initializes a new stroke builder
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="code"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="origin"></param>
        /// <param name="level"></param>
        /// <param name="index"></param>
        public StrokeBuilder(IntPtr handle, char code, int width, int height, Point origin, int level, int index)
        {
            this.strokes = new List<List<Point>>();
            this.code = code;
            this.width = width;
            this.height = height;
            this.origin = new Point(origin.X, origin.Y);
            this.level = level;
            this.index = index;
            this.values = new Dictionary<int, double>();
            this.handle = handle;
        }

        /// <summary>
        /// Stores a point for selected poly line
        /// </summary>
        /// <param name="p"></param>
        public void AddPoint(Point p)
        {
            // StartStroke must be called first, since currentStroke is null until then.
            this.currentStroke.Add(new Point(p.X, p.Y));
        }

        /// <summary>
        /// Stores a new poly line
        /// </summary>
        public void StartStroke()
        {
            this.currentStroke = new List<Point>();
            this.strokes.Add(this.currentStroke);
        }

        /// <summary>
        /// Connects the end of the current poly line back to its start
        /// when the two points differ.
        /// </summary>
        public void RenderCurves()
        {
            // An empty stroke is left as is; the count is never negative, so this returns only on
            // zero points.
            if (this.currentStroke.Count <= 0)
                return;
            var last = this.currentStroke[this.currentStroke.Count - 1];
            var first = this.currentStroke[0];
            if (last.X != first.X || last.Y != first.Y)
                this.MakePLinesContinuous(this.currentStroke[this.currentStroke.Count - 1], this.currentStroke[0]);
        }

        /// <summary>
        /// Gets points for given poly line
        /// (Curve fitting creates a new poly line!)
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public List<Point> GetCurvePoints(int index)
        {
            return this.FitPLine(this.strokes[index]);
        }

        /// <summary>
        /// Sets the value for a given key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetValue(int key, double value)
        {
            this.values[key] = value;
        }

        /// <summary>
        /// Gets the value for a given key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public double GetValue(int key)
        {
            // A missing key is stored as 0 on first read, so reading also adds the key.
            if (!this.values.ContainsKey(key))
                this.values[key] = 0.0f;
            return this.values[key];
        }

        /// <summary>
        /// Appends a straight connection section from p1 back to p2.
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        private void MakePLinesContinuous(Point p1, Point p2)
        {
            // Appends start, end, start after the last point, giving the four points last, start,
            // last, start. FitPLine reads such a group as a straight connection because its first
            // and third points match, as do its second and fourth.
            this.currentStroke.Add(new Point(p2.X, p2.Y));
            this.currentStroke.Add(new Point(p1.X, p1.Y));
            this.currentStroke.Add(new Point(p2.X, p2.Y));
        }

        /// <summary>
        /// Fits a poly line using cubic Bezier segments.
        /// Connection sections are not fitted.
        /// </summary>
        /// <param name="pline"></param>
        /// <returns></returns>
        private List<Point> FitPLine(List<Point> pline)
        {
            var points = new List<Point>();

            // Steps by three so each group's last point starts the next group. Points left after
            // the last full group of four are dropped, so fewer than four points yield an empty
            // list.
            for (var i = 0; i < pline.Count - 3; i += 3)
            {
                // A connection section gives only its two ends, with no interpolated points.
                if (pline[i].Equals(pline[i + 2]) && pline[i + 1].Equals(pline[i + 3]))
                {
                    // AddIfAbsent scans the whole output, so a point revisited later in the stroke
                    // is skipped as well, not only an adjacent repeat.
                    points.AddIfAbsent(pline[i]);
                    points.AddIfAbsent(pline[i + 3]);
                }
                else
                {
                    points.AddAllPoints(FitSegment(pline[i], pline[i + 1], pline[i + 2], pline[i + 3]));
                }
            }

            return points;
        }

        /// <summary>
        /// Interpolates a single cubic Bezier segment.
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <returns></returns>
        private static List<Point> FitSegment(Point p0, Point p1, Point p2, Point p3)
        {
            var points = new List<Point>();

            // Number of divisions for each segment
            double division = 8.0f, time = 0.0f, step = 1.0f / division;
            // Power-basis coefficients of the cubic Bézier: B(t) = xd·t³ + xb·t² + xa·t + p0. With
            // p0 = 0, p1 = 1, p2 = 2, p3 = 3 this gives xa = 3, xb = 0, xd = 0, so B(t) = 3t.
            var xa = 3 * (p1.X - p0.X);
            var xb = 3 * (p2.X - p1.X) - xa;
            var xd = p3.X - p0.X - xa - xb;
            var ya = 3 * (p1.Y - p0.Y);
            var yb = 3 * (p2.Y - p1.Y) - ya;
            var yd = p3.Y - p0.Y - ya - yb;

            for (var d = 0; d < division; d++)
            {
                var t2 = time * time;
                var t3 = t2 * time;
                var currentPoint = new Point(
                    xd * t3 + xb * t2 + xa * time + p0.X,
                    yd * t3 + yb * t2 + ya * time + p0.Y);
                if (!(points.Count > 0 && points[points.Count - 1].Equals(currentPoint)))
                    points.Add(currentPoint);
                time += step;
            }

            return points;
        }

        /// <summary>
        /// Negates Y in place on the stored strokes; a second call restores them.
        /// </summary>
        public void FlipYAxis()
        {
            foreach (var pline in this.strokes)
            {
                for (int i = 0; i < pline.Count; i++)
                    pline[i] = new Point(pline[i].X, 0 - pline[i].Y);
            }
        }
    }

    public static partial class PointListExtensions
    {
        public static void AddIfAbsent(this List<Point> list, Point p)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (p.X == list[i].X && p.Y == list[i].Y)
                    return;
            }
            list.Add(p);
        }

        public static void AddAllPoints(this List<Point> list, List<Point> points)
        {
            foreach (Point point in points)
                list.AddIfAbsent(point);
        }
    }
}
