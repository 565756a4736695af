/*
 * Holds a mutable 2D point in public x and y fields, with helpers for distance, midpoint, polar
 * offset and rotation. Each helper returns a new Point and leaves this one unchanged. angle and
 * position(angle, length) use opposite signs for the same direction, so position(Point, length)
 * negates the angle to step toward another point.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Reflection;
using System.Windows.Media.Media3D;

namespace PririTra.Script
{
	[Obfuscation]
	public class Point
	{
		public double x,y;
		public static Point empty = new Point ();
		public bool is_empty { get { return this == empty; } }

		public Point () { x = 0; y = 0; }
		public Point (double x,double y) { this.x = x; this.y = y; }
		public Point (System.Windows.Point p) { this.x = p.X; this.y = p.Y; }
		public Point (Point3D p) { this.x = p.X; this.y = p.Y; }
		public Point Clone () { return new Point (this.x, this.y); }

		public Point3D ToPoint3D () { return new Point3D (this.x, this.y, 0); }

        public static Point add(Point p1,Point p2) { return new Point (p1.x + p2.x,p1.y + p2.y); }
        public static Point sub(Point p1,Point p2) { return new Point (p1.x - p2.x,p1.y - p2.y); }

        public double length(Point p)
        {
			var dx = this.x-p.x;
			var dy = this.y-p.y;
            return Math.Sqrt(dx*dx+dy*dy);
        }
        public double length2(Point p)
        {
			var dx = this.x-p.x;
			var dy = this.y-p.y;
            // Squared distance without Math.Sqrt, suitable for comparing distances.
            return dx*dx+dy*dy;
        }
        /// <summary>
        /// Returns degrees in [0, 360). From (0,0), the target (1,-1) gives 45 and the target (1,1)
        /// gives 270 + (90 - 45) = 315. Equal points return 0.
        /// </summary>
        public double angle (Point p)
        {
            if (this.x == p.x && this.y == p.y) return 0;
            if (this.x == p.x)  return (this.y < p.y) ? 270 : 90;
            if (this.y == p.y)  return (this.x < p.x) ? 0 : 180;
            double length = this.length(p);
            double deltaY = Math.Abs(p.y - this.y);
            double angle = 180.0 / Math.PI * Math.Asin(deltaY / length);

            if (this.x > p.x && this.y > p.y) angle = 180 - angle;
            if (this.x > p.x && this.y < p.y) angle = 180 + angle;
            if (this.x < p.x && this.y < p.y) angle = 270 + (90 - angle);

            return angle;

        }
        public Point middle(Point p)
        {
            return new Point((this.x + p.x) / 2,(this.y + p.y) / 2);
        }

        public Point position(double angle, double length)
        {
            var x = length * Math.Cos(Math.PI / 180 * angle);
            var y = length * Math.Sin(Math.PI / 180 * angle);
            return new Point(this.x + x, this.y + y);
        }
        /// <summary>
        /// From (0,0) toward (1,1), angle is 315, and -315 gives cos and sin of about 0.707, so the
        /// result lies length along the line to p.
        /// </summary>
        public Point position(Point p, double length)
        {
            return this.position(-this.angle(p),length);
        }

		/// <summary>
		/// angle is in degrees, as WPF Matrix.RotateAt takes it; the overload below turns about the
		/// origin.
		/// </summary>
		public Point rotate (double angle,Point center)
		{
			var matrix = Matrix.Identity;
			matrix.RotateAt (angle, center.x, center.y);
			var point = System.Windows.Point.Multiply (new System.Windows.Point (this.x, this.y), matrix);
			return new Point (point.X, point.Y);
		}
		public Point rotate (double angle)
		{
			var matrix = Matrix.Identity;
			matrix.Rotate (angle);
			var point = System.Windows.Point.Multiply (new System.Windows.Point (this.x, this.y), matrix);
			return new Point (point.X, point.Y);
		}

	}
}
