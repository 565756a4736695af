/*
 * Wraps a WPF Matrix3D so script code can read and set its entries, combine matrices, apply
 * rotations, scales and translations, and transform one point or a list of points. The mutating
 * methods change the wrapped struct in place, so the order of append and prepend calls decides the
 * final transform. Multiply and identity return new wrappers instead. Rotations unbox the WPF
 * quaternion from Quaternion.reference, and each Point3 is copied into a Point3D or Vector3D
 * before the call.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Reflection;

namespace PririTra.Script
{
	[Obfuscation]
	public class Matrix3
	{
		private Matrix3D matrix;

		/// <summary>
		/// Returns the struct boxed, so the caller gets a copy taken now, and later in-place
		/// changes to this matrix do not reach it.
		/// </summary>
		public object reference { get { return this.matrix; } }
		/// <summary>
		/// Builds a new identity wrapper on every read and leaves this instance unchanged.
		/// </summary>
		public Matrix3 identity { get { return new Matrix3 (Matrix3D.Identity); } }
		public double determinant { get { return this.matrix.Determinant; } }
		public bool is_identity { get { return this.matrix.IsIdentity; } }
		public bool is_affine { get { return this.matrix.IsAffine; } }
		public bool has_inverse { get { return this.matrix.HasInverse; } }

		public double m11 { get { return this.matrix.M11; } set { this.matrix.M11 = value; } }
		public double m12 { get { return this.matrix.M12; } set { this.matrix.M12 = value; } }
		public double m13 { get { return this.matrix.M13; } set { this.matrix.M13 = value; } }
		public double m14 { get { return this.matrix.M14; } set { this.matrix.M14 = value; } }
		public double m21 { get { return this.matrix.M21; } set { this.matrix.M21 = value; } }
		public double m22 { get { return this.matrix.M22; } set { this.matrix.M22 = value; } }
		public double m23 { get { return this.matrix.M23; } set { this.matrix.M23 = value; } }
		public double m24 { get { return this.matrix.M24; } set { this.matrix.M24 = value; } }
		public double m31 { get { return this.matrix.M31; } set { this.matrix.M31 = value; } }
		public double m32 { get { return this.matrix.M32; } set { this.matrix.M32 = value; } }
		public double m33 { get { return this.matrix.M33; } set { this.matrix.M33 = value; } }
		public double m34 { get { return this.matrix.M34; } set { this.matrix.M34 = value; } }
		public double offset_x { get { return this.matrix.OffsetX; } set { this.matrix.OffsetX = value; } }
		public double offset_y { get { return this.matrix.OffsetY; } set { this.matrix.OffsetY = value; } }
		public double offset_z { get { return this.matrix.OffsetZ; } set { this.matrix.OffsetZ = value; } }
		public double m44 { get { return this.matrix.M44; } set { this.matrix.M44 = value; } }

		public Matrix3 () { }
		public Matrix3 (Matrix3D matrix) { this.matrix = matrix; }

		/// <summary>
		/// Matrix3D uses row vectors, so the product maps a point through m1 first and then through
		/// m2. Neither argument is changed.
		/// </summary>
		public static Matrix3 Multiply (Matrix3 m1, Matrix3 m2)
		{
			return new Matrix3 (Matrix3D.Multiply (m1.matrix, m2.matrix));
		}

		/// <summary>
		/// Inverts in place; Matrix3D throws InvalidOperationException when has_inverse is false.
		/// </summary>
		public void invert ()
		{
			this.matrix.Invert ();
		}
		public void prepend (Matrix3 m)
		{
			this.matrix.Prepend (m.matrix);
		}
		public void append (Matrix3 m)
		{
			this.matrix.Append (m.matrix);
		}

		/// <summary>
		/// The plain forms apply the rotation after the existing transform and the _prepend forms
		/// apply it before. n must wrap a WPF quaternion, because its reference is cast back to
		/// that type.
		/// </summary>
		public void rotate (Quaternion n)
		{
			this.matrix.Rotate ((System.Windows.Media.Media3D.Quaternion)n.reference);
		}
		public void rotate_at (Quaternion n, Point3 center)
		{
			this.matrix.RotateAt ((System.Windows.Media.Media3D.Quaternion)n.reference, new Point3D (center.x, center.y, center.z));
		}
		public void rotate_prepend (Quaternion n)
		{
			this.matrix.RotatePrepend ((System.Windows.Media.Media3D.Quaternion)n.reference);
		}
		public void rotate_at_prepend (Quaternion n, Point3 center)
		{
			this.matrix.RotateAtPrepend ((System.Windows.Media.Media3D.Quaternion)n.reference, new Point3D (center.x, center.y, center.z));
		}

		/// <summary>
		/// The Point3 is read as per-axis factors, so (2,2,2) applied to identity sets M11, M22 and
		/// M33 to 2.
		/// </summary>
		public void scale (Point3 _scale)
		{
			this.matrix.Scale (new Vector3D (_scale.x, _scale.y, _scale.z));
		}
		public void scale_at (Point3 _scale, Point3 center)
		{
			this.matrix.ScaleAt (new Vector3D (_scale.x, _scale.y, _scale.z), new Point3D (center.x, center.y, center.z));
		}
		public void scale_prepend (Point3 _scale)
		{
			this.matrix.ScalePrepend (new Vector3D (_scale.x, _scale.y, _scale.z));
		}
		public void scale_at_prepend (Point3 _scale, Point3 center)
		{
			this.matrix.ScaleAtPrepend (new Vector3D (_scale.x, _scale.y, _scale.z), new Point3D (center.x, center.y, center.z));
		}

		public void translate (Point3 offset)
		{
			this.matrix.Translate (new Vector3D (offset.x, offset.y, offset.z));
		}
		public void translate_prepend (Point3 offset)
		{
			this.matrix.TranslatePrepend (new Vector3D (offset.x, offset.y, offset.z));
		}

		/// <summary>
		/// A Point3 gives back a new Point3, an IList gives a new List&lt;Point3&gt;, and any other
		/// argument gives null. For a pure translation by (1,0,0), the point (1,2,3) becomes
		/// (2,2,3).
		/// </summary>
		public object multiply (object point)
		{
			if (point is Point3)
			{
				var p = (Point3)point;
				var p1 = new Point3D (p.x, p.y, p.z);
				var p2 = Point3D.Multiply (p1, this.matrix);
				return new Point3 (p2);
			}
			else if (point is System.Collections.IList)
			{
				var list = new List<Point3> ();
				// The foreach casts each element, so any element that is not a Point3 throws
				// InvalidCastException; an empty list returns an empty list.
				foreach (Point3 p in (System.Collections.IList)point)
				{
					var p1 = new Point3D (p.x, p.y, p.z);
					p1 = Point3D.Multiply (p1, this.matrix);
					list.Add (new Point3 (p1.X, p1.Y, p1.Z));
				}
				return list;
			}
			return null;
		}

		public void set_identity ()
		{
			this.matrix.SetIdentity ();
		}
	}
}
