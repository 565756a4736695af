using System;
using System.Reflection;
using System.Windows.Media.Media3D;

namespace PririTra.Script
{
	/// <summary>
	/// A 3-D point for scripts, the 3-D sibling of Point.
	/// </summary>
	[Obfuscation]
	public class Point3
	{
		public double x,y,z;

		public Point3 () { x = 0; y = 0; z = 0; }
		public Point3 (double x,double y,double z) { this.x = x; this.y = y; this.z = z; }
		public Point3 (Point3D p) { this.x = p.X; this.y = p.Y; this.z = p.Z; }

		public Point3D ToPoint3D () { return new Point3D (this.x, this.y, this.z); }
	}
}
