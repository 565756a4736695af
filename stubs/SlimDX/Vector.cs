// Stand-in for SlimDX's vector types (Vector2, Vector3, Vector4): computes for real.
// Only the members the program calls; Direct3D conventions (row vectors, v * M).
using System;

namespace SlimDX
{
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y);
		}

		public void Normalize()
		{
			float length = Length();
			if (length != 0f)
			{
				X /= length;
				Y /= length;
			}
		}

		public static float Dot(Vector2 left, Vector2 right)
		{
			return left.X * right.X + left.Y * right.Y;
		}

		public static Vector2 operator -(Vector2 left, Vector2 right)
		{
			return new Vector2(left.X - right.X, left.Y - right.Y);
		}

		public static bool operator ==(Vector2 left, Vector2 right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(Vector2 left, Vector2 right)
		{
			return !left.Equals(right);
		}

		public bool Equals(Vector2 other)
		{
			return X == other.X && Y == other.Y;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector2 && Equals((Vector2)obj);
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() * 397);
		}
	}

	public struct Vector3 : IEquatable<Vector3>
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		internal float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
		}

		public void Normalize()
		{
			float length = Length();
			if (length != 0f)
			{
				X /= length;
				Y /= length;
				Z /= length;
			}
		}

		public static Vector3 Normalize(Vector3 vector)
		{
			vector.Normalize();
			return vector;
		}

		public static Vector3 Subtract(Vector3 left, Vector3 right)
		{
			return new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
		}

		internal static float Dot(Vector3 left, Vector3 right)
		{
			return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
		}

		public static Vector3 Cross(Vector3 left, Vector3 right)
		{
			return new Vector3(
				left.Y * right.Z - left.Z * right.Y,
				left.Z * right.X - left.X * right.Z,
				left.X * right.Y - left.Y * right.X);
		}

		/// <summary>(x, y, z, 1) times the matrix, without dividing by w.</summary>
		public static Vector4 Transform(Vector3 vector, Matrix transform)
		{
			return new Vector4(
				vector.X * transform.M11 + vector.Y * transform.M21 + vector.Z * transform.M31 + transform.M41,
				vector.X * transform.M12 + vector.Y * transform.M22 + vector.Z * transform.M32 + transform.M42,
				vector.X * transform.M13 + vector.Y * transform.M23 + vector.Z * transform.M33 + transform.M43,
				vector.X * transform.M14 + vector.Y * transform.M24 + vector.Z * transform.M34 + transform.M44);
		}

		/// <summary>(x, y, z, 0) times the matrix: the direction turned and scaled, not moved.</summary>
		public static Vector3 TransformNormal(Vector3 normal, Matrix transform)
		{
			return new Vector3(
				normal.X * transform.M11 + normal.Y * transform.M21 + normal.Z * transform.M31,
				normal.X * transform.M12 + normal.Y * transform.M22 + normal.Z * transform.M32,
				normal.X * transform.M13 + normal.Y * transform.M23 + normal.Z * transform.M33);
		}

		/// <summary>
		/// Maps a point in the viewport (x, y, width, height, minZ, maxZ) back through the inverse
		/// of worldViewProjection, dividing by w.
		/// </summary>
		public static Vector3 Unproject(Vector3 vector, float x, float y, float width, float height, float minZ, float maxZ, Matrix worldViewProjection)
		{
			Vector3 ndc = new Vector3(
				(vector.X - x) / width * 2f - 1f,
				1f - (vector.Y - y) / height * 2f,
				(vector.Z - minZ) / (maxZ - minZ));
			Vector4 result = Transform(ndc, Matrix.Invert(worldViewProjection));
			return new Vector3(result.X / result.W, result.Y / result.W, result.Z / result.W);
		}

		public static Vector3 operator +(Vector3 left, Vector3 right)
		{
			return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
		}

		public static Vector3 operator -(Vector3 left, Vector3 right)
		{
			return Subtract(left, right);
		}

		public static Vector3 operator /(Vector3 value, float scale)
		{
			return new Vector3(value.X / scale, value.Y / scale, value.Z / scale);
		}

		public static bool operator ==(Vector3 left, Vector3 right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(Vector3 left, Vector3 right)
		{
			return !left.Equals(right);
		}

		public bool Equals(Vector3 other)
		{
			return X == other.X && Y == other.Y && Z == other.Z;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3 && Equals((Vector3)obj);
		}

		public override int GetHashCode()
		{
			return (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();
		}
	}

	public struct Vector4
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}
	}
}
