/*
 * Wraps a WPF Quaternion for script code, exposing its components, axis and angle, and builds it
 * from an axis and angle or from four components. add, multiply, sub and substract are instance
 * methods that ignore this and use only their arguments, each returning a new wrapper. invert,
 * normalize and conjugate change the wrapped struct in place.
 */
using System;
using System.Windows.Media.Media3D;
using System.Reflection;

namespace PririTra.Script
{
	[Obfuscation]
	public class Quaternion
	{
		private System.Windows.Media.Media3D.Quaternion quaternion;
		/// <summary>
		/// Returns the struct boxed, and Matrix3 unboxes it for its rotate calls. The box does not
		/// follow later in-place changes.
		/// </summary>
		public object reference { get { return this.quaternion; } }

		public double angle { get { return this.quaternion.Angle; } }
		public Point3 axis { get { var axis = this.quaternion.Axis; return new Point3 (axis.X, this.quaternion.Axis.Y, quaternion.Axis.Z); } }
		public bool is_identity { get { return this.quaternion.IsIdentity; } }
		public bool is_normalized { get { return this.quaternion.IsNormalized; } }
		
		public double w { get { return this.quaternion.W; } }
		public double x { get { return this.quaternion.X; } }
		public double y { get { return this.quaternion.Y; } }
		public double z { get { return this.quaternion.Z; } }

		public Quaternion () { }

		public Quaternion (System.Windows.Media.Media3D.Quaternion quaternion)
		{
			this.quaternion = quaternion;
		}
		/// <summary>
		/// angle is in degrees, as the WPF constructor takes it.
		/// </summary>
		public Quaternion (Point3 axis,double angle)
		{
			this.quaternion = new System.Windows.Media.Media3D.Quaternion (new Vector3D (axis.x, axis.y, axis.z), angle);
		}
		public Quaternion (double x,double y,double z,double w)
		{
			this.quaternion = new System.Windows.Media.Media3D.Quaternion (x, y, z, w);
		}

		public Quaternion add (Quaternion left, Quaternion right)
		{
			return new Quaternion (System.Windows.Media.Media3D.Quaternion.Add (left.quaternion, right.quaternion));
		}
		public Quaternion multiply (Quaternion left, Quaternion right)
		{
			return new Quaternion (System.Windows.Media.Media3D.Quaternion.Multiply (left.quaternion, right.quaternion));
		}
		public Quaternion sub (Quaternion left, Quaternion right)
		{
			return new Quaternion (System.Windows.Media.Media3D.Quaternion.Subtract (left.quaternion, right.quaternion));
		}
		/// <summary>
		/// Returns the spherical interpolation from source to destination: coeff 0 gives source, 1
		/// gives destination, and 0.5 gives the rotation halfway between them.
		/// </summary>
		public Quaternion sub (Quaternion source, Quaternion destination, double coeff)
		{
			return new Quaternion (System.Windows.Media.Media3D.Quaternion.Slerp (source.quaternion, destination.quaternion, coeff));
		}
		public Quaternion substract (Quaternion left, Quaternion right)
		{
			return new Quaternion (System.Windows.Media.Media3D.Quaternion.Subtract (left.quaternion, right.quaternion));
		}
		/// <summary>
		/// Performs the same interpolation as the three-argument sub.
		/// </summary>
		public Quaternion substract (Quaternion source, Quaternion destination, double coeff)
		{
			return new Quaternion (System.Windows.Media.Media3D.Quaternion.Slerp (source.quaternion, destination.quaternion, coeff));
		}

		/// <summary>
		/// These three methods overwrite the wrapped value, so any copy taken earlier through
		/// reference keeps the old quaternion.
		/// </summary>
		public void invert ()
		{
			this.quaternion.Invert ();
		}

		public void normalize ()
		{
			this.quaternion.Normalize ();
		}
		public void conjugate ()
		{
			this.quaternion.Conjugate ();
		}
	}
}
