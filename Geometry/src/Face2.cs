/*
 * Holds one line segment as a start and end point in single-precision vectors, plus a color packed
 * into one ARGB integer. Every constructor negates the Z of both points, so stored coordinates
 * have their Z mirrored relative to the input. Equality and hashing use all three values, and Size
 * reports the struct's unmanaged size.
 */
using System;
using System.Runtime.InteropServices;
using SlimDX;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace Geometry
{
	public struct Face2 : IEquatable<Face2>
	{
		private Vector3 start;

		private Vector3 end;

		private int argbColor;

		public Vector3 Start()
		{
			return this.start;
		}

		public void SetStart(Vector3 value)
		{
			this.start = value;
		}

		public Vector3 End()
		{
			return this.end;
		}

		public void SetEnd(Vector3 value)
		{
			this.end = value;
		}

		public int ArgbColor()
		{
			return this.argbColor;
		}

		public void SetArgbColor(int value)
		{
			this.argbColor = value;
		}

		public Face2(Vector3 start, Vector3 end, int color)
		{
			// Assigning default first gives every field a value, which a struct constructor needs
			// before it can call instance methods such as SetStart.
			this = default(Face2);
			this.SetStart(new Vector3(start.X, start.Y, -start.Z));
			this.SetEnd(new Vector3(end.X, end.Y, -end.Z));
			this.SetArgbColor(color);
		}

		public Face2(Point3D start, Point3D end, Color color)
		{
			this = default(Face2);
			this.SetStart(new Vector3(
				(float)start.X,
				(float)start.Y,
				-(float)start.Z));
			this.SetEnd(new Vector3(
				(float)end.X,
				(float)end.Y,
				-(float)end.Z));
			// Packs alpha, red, green and blue into bytes from high to low; for example A=255,
			// R=16, G=32, B=64 gives 0xFF102040.
			this.SetArgbColor(((color.A & 255) << 24) | ((color.R & 255) << 16) | ((color.G & 255) << 8) | (color.B & 255));
		}

		public Face2(Point3D start, Point3D end, int color)
		{
			this = default(Face2);
			this.SetStart(new Vector3(
				(float)start.X,
				(float)start.Y,
				-(float)start.Z));
			this.SetEnd(new Vector3(
				(float)end.X,
				(float)end.Y,
				-(float)end.Z));
			this.SetArgbColor(color);
		}

		public override int GetHashCode()
		{
			Vector3 value = this.Start();
			// The sum gives equal faces equal hashes, and a face with start and end swapped hashes
			// the same as the original.
			return value.GetHashCode() +
				this.End().GetHashCode() +
				this.ArgbColor().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if ((obj == null))
			{
				return false;
			}
			// Only a boxed Face2 gets past this check to the typed comparison.
			if (this.GetType() != obj.GetType())
			{
				return false;
			}
			return this.Equals((Face2)obj);
		}

		public bool Equals(Face2 other)
		{
			if (this.Start().Equals(other.Start()))
			{
				if (this.End().Equals(other.End()))
				{
					return this.ArgbColor() == other.ArgbColor();
				}
			}
			return false;
		}

		public static int Size()
		{
			return Marshal.SizeOf(typeof(Face2));
		}
	}
}
