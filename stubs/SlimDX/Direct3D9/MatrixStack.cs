// Stand-in for SlimDX.Direct3D9.MatrixStack: computes for real. A stack of matrices whose top is
// changed in the outer frame (Top * M: Translate, Scale, RotateAxis, MultiplyMatrix, ...) or in the
// frame of the top matrix (M * Top: the Local variants), with Direct3D's row-vector convention.
using System.Collections.Generic;

namespace SlimDX.Direct3D9
{
	public class MatrixStack : ComObject
	{
		private readonly Stack<Matrix> below = new Stack<Matrix>();

		public MatrixStack()
		{
			Top = Matrix.Identity;
		}

		public Matrix Top { get; private set; }

		/// <summary>Repeats the top matrix, so the next changes can be undone by Pop.</summary>
		public Result Push()
		{
			below.Push(Top);
			return Result.Ok;
		}

		/// <summary>Drops the top matrix; the one below becomes the top.</summary>
		public Result Pop()
		{
			if (below.Count > 0)
			{
				Top = below.Pop();
			}
			return Result.Ok;
		}

		public Result LoadIdentity()
		{
			Top = Matrix.Identity;
			return Result.Ok;
		}

		public Result LoadMatrix(Matrix matrix)
		{
			Top = matrix;
			return Result.Ok;
		}

		public Result MultiplyMatrix(Matrix matrix)
		{
			Top = Top * matrix;
			return Result.Ok;
		}

		public Result MultiplyMatrixLocal(Matrix matrix)
		{
			Top = matrix * Top;
			return Result.Ok;
		}

		public Result Translate(float x, float y, float z)
		{
			return MultiplyMatrix(Matrix.Translation(new Vector3(x, y, z)));
		}

		public Result TranslateLocal(float x, float y, float z)
		{
			return MultiplyMatrixLocal(Matrix.Translation(new Vector3(x, y, z)));
		}

		public Result Scale(float x, float y, float z)
		{
			return MultiplyMatrix(Matrix.Scaling(x, y, z));
		}

		public Result ScaleLocal(float x, float y, float z)
		{
			return MultiplyMatrixLocal(Matrix.Scaling(x, y, z));
		}

		public Result RotateAxis(Vector3 axis, float angle)
		{
			return MultiplyMatrix(Matrix.RotationAxis(axis, angle));
		}

		public Result RotateAxisLocal(Vector3 axis, float angle)
		{
			return MultiplyMatrixLocal(Matrix.RotationAxis(axis, angle));
		}

		public Result RotateYawPitchRoll(float yaw, float pitch, float roll)
		{
			return MultiplyMatrix(Matrix.RotationYawPitchRoll(yaw, pitch, roll));
		}

		public Result RotateYawPitchRollLocal(float yaw, float pitch, float roll)
		{
			return MultiplyMatrixLocal(Matrix.RotationYawPitchRoll(yaw, pitch, roll));
		}
	}
}
