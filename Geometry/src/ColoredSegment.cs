/*
 * Holds one line segment as two Vector3 endpoints and a color packed into a single ARGB int. Every
 * constructor negates Z on both endpoints, while the setters store values unchanged. Equality and
 * hashing use all three fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using SlimDX;

namespace Geometry
{
	public struct ColoredSegment : IEquatable<ColoredSegment>
	{
		private Vector3 start;

		private Vector3 end;

		private int argb;

		public Vector3 Start()
		{
			return start;
		}

		public void Start(Vector3 value)
		{
			this.start = value;
		}

		public Vector3 End()
		{
			return end;
		}

		public void End(Vector3 value)
		{
			end = value;
		}

		public int Argb()
		{
			return argb;
		}

		public void Argb(int value)
		{
			argb = value;
		}

		/// <summary>
		/// Size comes from the marshaled layout of the struct: two three-float vectors and an int.
		/// </summary>
		public static int SizeInBytes()
		{
			return Marshal.SizeOf(typeof(ColoredSegment));
		}

		public ColoredSegment(Point3D start, Point3D end, Color color)
		{
			argb = 0;
			this.start = new Vector3((float)start.X, (float)start.Y, -(float)start.Z);
			Vector3 vector = default(Vector3);
			vector.X = (float)end.X;
			vector.Y = (float)end.Y;
			vector.Z = 0f - (float)end.Z;
			this.end = vector;
			// Packs each channel into one byte with alpha highest. For example, A=255, R=16, G=32,
			// B=48 gives 0xFF102030, and any alpha of 128 or more sets the sign bit, so the int is
			// negative.
			int packedColor = color.A & 0xFF;
			packedColor <<= 24;
			packedColor += (color.R & 0xFF) << 16;
			packedColor += (color.G & 0xFF) << 8;
			argb = packedColor + (color.B & 0xFF);
		}

		public ColoredSegment(Vector3 start, Vector3 end, int argb)
		{
			this.argb = 0;
			// Z is negated as in the other constructors, and the pass through double leaves the
			// value otherwise unchanged.
			double z = -start.Z;
			Vector3 vector = default(Vector3);
			vector.X = start.X;
			vector.Y = start.Y;
			vector.Z = (float)z;
			this.start = vector;
			double endZ = -end.Z;
			Vector3 vector2 = default(Vector3);
			vector2.X = end.X;
			vector2.Y = end.Y;
			vector2.Z = (float)endZ;
			this.end = vector2;
			this.argb = argb;
		}

		public ColoredSegment(Point3D start, Point3D end, int argb)
		{
			this.argb = 0;
			this.start = new Vector3((float)start.X, (float)start.Y, -(float)start.Z);
			this.end = new Vector3((float)end.X, (float)end.Y, -(float)end.Z);
			this.argb = argb;
		}

		public override int GetHashCode()
		{
			return Start().GetHashCode() + End().GetHashCode() + Argb().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			// The runtime type check lets only a boxed ColoredSegment reach the cast below.
			if (GetType() != obj.GetType())
			{
				return false;
			}
			return Equals((ColoredSegment)obj);
		}

		public bool Equals(ColoredSegment other)
		{
			if (!(this.Start() == other.Start()))
			{
				return false;
			}
			if (!(this.End() == other.End()))
			{
				return false;
			}
			return this.Argb() == other.Argb();
		}
	}
}
