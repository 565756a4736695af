// Stand-in for SlimDX's Matrix: computes for real, with the conventions of Direct3D
// (row vectors, v * M; translation in the fourth row; left- and right-handed builders as named).
// Only the members the program calls.
using System;

namespace SlimDX
{
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Identity
		{
			get
			{
				Matrix result = new Matrix();
				result.M11 = 1f;
				result.M22 = 1f;
				result.M33 = 1f;
				result.M44 = 1f;
				return result;
			}
		}

		public static Matrix Multiply(Matrix left, Matrix right)
		{
			Matrix r;
			r.M11 = left.M11 * right.M11 + left.M12 * right.M21 + left.M13 * right.M31 + left.M14 * right.M41;
			r.M12 = left.M11 * right.M12 + left.M12 * right.M22 + left.M13 * right.M32 + left.M14 * right.M42;
			r.M13 = left.M11 * right.M13 + left.M12 * right.M23 + left.M13 * right.M33 + left.M14 * right.M43;
			r.M14 = left.M11 * right.M14 + left.M12 * right.M24 + left.M13 * right.M34 + left.M14 * right.M44;
			r.M21 = left.M21 * right.M11 + left.M22 * right.M21 + left.M23 * right.M31 + left.M24 * right.M41;
			r.M22 = left.M21 * right.M12 + left.M22 * right.M22 + left.M23 * right.M32 + left.M24 * right.M42;
			r.M23 = left.M21 * right.M13 + left.M22 * right.M23 + left.M23 * right.M33 + left.M24 * right.M43;
			r.M24 = left.M21 * right.M14 + left.M22 * right.M24 + left.M23 * right.M34 + left.M24 * right.M44;
			r.M31 = left.M31 * right.M11 + left.M32 * right.M21 + left.M33 * right.M31 + left.M34 * right.M41;
			r.M32 = left.M31 * right.M12 + left.M32 * right.M22 + left.M33 * right.M32 + left.M34 * right.M42;
			r.M33 = left.M31 * right.M13 + left.M32 * right.M23 + left.M33 * right.M33 + left.M34 * right.M43;
			r.M34 = left.M31 * right.M14 + left.M32 * right.M24 + left.M33 * right.M34 + left.M34 * right.M44;
			r.M41 = left.M41 * right.M11 + left.M42 * right.M21 + left.M43 * right.M31 + left.M44 * right.M41;
			r.M42 = left.M41 * right.M12 + left.M42 * right.M22 + left.M43 * right.M32 + left.M44 * right.M42;
			r.M43 = left.M41 * right.M13 + left.M42 * right.M23 + left.M43 * right.M33 + left.M44 * right.M43;
			r.M44 = left.M41 * right.M14 + left.M42 * right.M24 + left.M43 * right.M34 + left.M44 * right.M44;
			return r;
		}

		public static Matrix operator *(Matrix left, Matrix right)
		{
			return Multiply(left, right);
		}

		/// <summary>The inverse by cofactors; a singular matrix comes back unchanged.</summary>
		internal static Matrix Invert(Matrix m)
		{
			float[] a = {
				m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
				m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44 };
			float[] inv = new float[16];
			inv[0] = a[5] * a[10] * a[15] - a[5] * a[11] * a[14] - a[9] * a[6] * a[15] + a[9] * a[7] * a[14] + a[13] * a[6] * a[11] - a[13] * a[7] * a[10];
			inv[4] = -a[4] * a[10] * a[15] + a[4] * a[11] * a[14] + a[8] * a[6] * a[15] - a[8] * a[7] * a[14] - a[12] * a[6] * a[11] + a[12] * a[7] * a[10];
			inv[8] = a[4] * a[9] * a[15] - a[4] * a[11] * a[13] - a[8] * a[5] * a[15] + a[8] * a[7] * a[13] + a[12] * a[5] * a[11] - a[12] * a[7] * a[9];
			inv[12] = -a[4] * a[9] * a[14] + a[4] * a[10] * a[13] + a[8] * a[5] * a[14] - a[8] * a[6] * a[13] - a[12] * a[5] * a[10] + a[12] * a[6] * a[9];
			inv[1] = -a[1] * a[10] * a[15] + a[1] * a[11] * a[14] + a[9] * a[2] * a[15] - a[9] * a[3] * a[14] - a[13] * a[2] * a[11] + a[13] * a[3] * a[10];
			inv[5] = a[0] * a[10] * a[15] - a[0] * a[11] * a[14] - a[8] * a[2] * a[15] + a[8] * a[3] * a[14] + a[12] * a[2] * a[11] - a[12] * a[3] * a[10];
			inv[9] = -a[0] * a[9] * a[15] + a[0] * a[11] * a[13] + a[8] * a[1] * a[15] - a[8] * a[3] * a[13] - a[12] * a[1] * a[11] + a[12] * a[3] * a[9];
			inv[13] = a[0] * a[9] * a[14] - a[0] * a[10] * a[13] - a[8] * a[1] * a[14] + a[8] * a[2] * a[13] + a[12] * a[1] * a[10] - a[12] * a[2] * a[9];
			inv[2] = a[1] * a[6] * a[15] - a[1] * a[7] * a[14] - a[5] * a[2] * a[15] + a[5] * a[3] * a[14] + a[13] * a[2] * a[7] - a[13] * a[3] * a[6];
			inv[6] = -a[0] * a[6] * a[15] + a[0] * a[7] * a[14] + a[4] * a[2] * a[15] - a[4] * a[3] * a[14] - a[12] * a[2] * a[7] + a[12] * a[3] * a[6];
			inv[10] = a[0] * a[5] * a[15] - a[0] * a[7] * a[13] - a[4] * a[1] * a[15] + a[4] * a[3] * a[13] + a[12] * a[1] * a[7] - a[12] * a[3] * a[5];
			inv[14] = -a[0] * a[5] * a[14] + a[0] * a[6] * a[13] + a[4] * a[1] * a[14] - a[4] * a[2] * a[13] - a[12] * a[1] * a[6] + a[12] * a[2] * a[5];
			inv[3] = -a[1] * a[6] * a[11] + a[1] * a[7] * a[10] + a[5] * a[2] * a[11] - a[5] * a[3] * a[10] - a[9] * a[2] * a[7] + a[9] * a[3] * a[6];
			inv[7] = a[0] * a[6] * a[11] - a[0] * a[7] * a[10] - a[4] * a[2] * a[11] + a[4] * a[3] * a[10] + a[8] * a[2] * a[7] - a[8] * a[3] * a[6];
			inv[11] = -a[0] * a[5] * a[11] + a[0] * a[7] * a[9] + a[4] * a[1] * a[11] - a[4] * a[3] * a[9] - a[8] * a[1] * a[7] + a[8] * a[3] * a[5];
			inv[15] = a[0] * a[5] * a[10] - a[0] * a[6] * a[9] - a[4] * a[1] * a[10] + a[4] * a[2] * a[9] + a[8] * a[1] * a[6] - a[8] * a[2] * a[5];
			float det = a[0] * inv[0] + a[1] * inv[4] + a[2] * inv[8] + a[3] * inv[12];
			if (det == 0f)
			{
				return m;
			}
			float f = 1f / det;
			Matrix r;
			r.M11 = inv[0] * f; r.M12 = inv[1] * f; r.M13 = inv[2] * f; r.M14 = inv[3] * f;
			r.M21 = inv[4] * f; r.M22 = inv[5] * f; r.M23 = inv[6] * f; r.M24 = inv[7] * f;
			r.M31 = inv[8] * f; r.M32 = inv[9] * f; r.M33 = inv[10] * f; r.M34 = inv[11] * f;
			r.M41 = inv[12] * f; r.M42 = inv[13] * f; r.M43 = inv[14] * f; r.M44 = inv[15] * f;
			return r;
		}

		public static Matrix Translation(Vector3 amount)
		{
			Matrix result = Identity;
			result.M41 = amount.X;
			result.M42 = amount.Y;
			result.M43 = amount.Z;
			return result;
		}

		internal static Matrix Scaling(float x, float y, float z)
		{
			Matrix result = Identity;
			result.M11 = x;
			result.M22 = y;
			result.M33 = z;
			return result;
		}

		public static Matrix RotationX(float angle)
		{
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			Matrix result = Identity;
			result.M22 = c;
			result.M23 = s;
			result.M32 = -s;
			result.M33 = c;
			return result;
		}

		internal static Matrix RotationY(float angle)
		{
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			Matrix result = Identity;
			result.M11 = c;
			result.M13 = -s;
			result.M31 = s;
			result.M33 = c;
			return result;
		}

		public static Matrix RotationZ(float angle)
		{
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			Matrix result = Identity;
			result.M11 = c;
			result.M12 = s;
			result.M21 = -s;
			result.M22 = c;
			return result;
		}

		/// <summary>Rotation by angle about axis (any length), the same sense as RotationX/Y/Z.</summary>
		internal static Matrix RotationAxis(Vector3 axis, float angle)
		{
			axis.Normalize();
			float x = axis.X, y = axis.Y, z = axis.Z;
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			float t = 1f - c;
			Matrix result = Identity;
			result.M11 = t * x * x + c;
			result.M12 = t * x * y + s * z;
			result.M13 = t * x * z - s * y;
			result.M21 = t * x * y - s * z;
			result.M22 = t * y * y + c;
			result.M23 = t * y * z + s * x;
			result.M31 = t * x * z + s * y;
			result.M32 = t * y * z - s * x;
			result.M33 = t * z * z + c;
			return result;
		}

		/// <summary>Roll about Z first, then pitch about X, then yaw about Y.</summary>
		public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
		{
			return RotationZ(roll) * RotationX(pitch) * RotationY(yaw);
		}

		public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
		{
			return LookAt(eye, Vector3.Normalize(Vector3.Subtract(target, eye)), up);
		}

		public static Matrix LookAtRH(Vector3 eye, Vector3 target, Vector3 up)
		{
			return LookAt(eye, Vector3.Normalize(Vector3.Subtract(eye, target)), up);
		}

		private static Matrix LookAt(Vector3 eye, Vector3 zaxis, Vector3 up)
		{
			Vector3 xaxis = Vector3.Normalize(Vector3.Cross(up, zaxis));
			Vector3 yaxis = Vector3.Cross(zaxis, xaxis);
			Matrix result = Identity;
			result.M11 = xaxis.X; result.M12 = yaxis.X; result.M13 = zaxis.X;
			result.M21 = xaxis.Y; result.M22 = yaxis.Y; result.M23 = zaxis.Y;
			result.M31 = xaxis.Z; result.M32 = yaxis.Z; result.M33 = zaxis.Z;
			result.M41 = -Vector3.Dot(xaxis, eye);
			result.M42 = -Vector3.Dot(yaxis, eye);
			result.M43 = -Vector3.Dot(zaxis, eye);
			return result;
		}

		public static Matrix OrthoLH(float width, float height, float znear, float zfar)
		{
			Matrix result = Identity;
			result.M11 = 2f / width;
			result.M22 = 2f / height;
			result.M33 = 1f / (zfar - znear);
			result.M43 = znear / (znear - zfar);
			return result;
		}

		public static Matrix OrthoRH(float width, float height, float znear, float zfar)
		{
			Matrix result = Identity;
			result.M11 = 2f / width;
			result.M22 = 2f / height;
			result.M33 = 1f / (znear - zfar);
			result.M43 = znear / (znear - zfar);
			return result;
		}

		public static Matrix PerspectiveLH(float width, float height, float znear, float zfar)
		{
			return PerspectiveOffCenterLH(-width / 2f, width / 2f, -height / 2f, height / 2f, znear, zfar);
		}

		public static Matrix PerspectiveRH(float width, float height, float znear, float zfar)
		{
			return PerspectiveOffCenterRH(-width / 2f, width / 2f, -height / 2f, height / 2f, znear, zfar);
		}

		public static Matrix PerspectiveFovLH(float fov, float aspect, float znear, float zfar)
		{
			float yScale = (float)(1.0 / Math.Tan(fov / 2.0));
			float xScale = yScale / aspect;
			Matrix result = new Matrix();
			result.M11 = xScale;
			result.M22 = yScale;
			result.M33 = zfar / (zfar - znear);
			result.M34 = 1f;
			result.M43 = -znear * zfar / (zfar - znear);
			return result;
		}

		public static Matrix PerspectiveFovRH(float fov, float aspect, float znear, float zfar)
		{
			float yScale = (float)(1.0 / Math.Tan(fov / 2.0));
			float xScale = yScale / aspect;
			Matrix result = new Matrix();
			result.M11 = xScale;
			result.M22 = yScale;
			result.M33 = zfar / (znear - zfar);
			result.M34 = -1f;
			result.M43 = znear * zfar / (znear - zfar);
			return result;
		}

		public static Matrix PerspectiveOffCenterLH(float left, float right, float bottom, float top, float znear, float zfar)
		{
			Matrix result = new Matrix();
			result.M11 = 2f * znear / (right - left);
			result.M22 = 2f * znear / (top - bottom);
			result.M31 = (left + right) / (left - right);
			result.M32 = (top + bottom) / (bottom - top);
			result.M33 = zfar / (zfar - znear);
			result.M34 = 1f;
			result.M43 = znear * zfar / (znear - zfar);
			return result;
		}

		public static Matrix PerspectiveOffCenterRH(float left, float right, float bottom, float top, float znear, float zfar)
		{
			Matrix result = new Matrix();
			result.M11 = 2f * znear / (right - left);
			result.M22 = 2f * znear / (top - bottom);
			result.M31 = (left + right) / (right - left);
			result.M32 = (top + bottom) / (top - bottom);
			result.M33 = zfar / (znear - zfar);
			result.M34 = -1f;
			result.M43 = znear * zfar / (znear - zfar);
			return result;
		}
	}
}
