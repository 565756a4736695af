/*
 * Base for buffers that track a fixed capacity in elements, an element stride in bytes and an
 * append cursor. Every data and draw method here is an empty virtual that subclasses override, so
 * calling them on this class itself does nothing.
 */
using System;
using System.Runtime.CompilerServices;

namespace Geometry
{
	public class DataBuffer : IDisposable
	{

		[SpecialName]
		public int GetSize()
		{
			return this.Size;
		}

		[SpecialName]
		public int GetPosition()
		{
			return this.Position;
		}

		[SpecialName]
		public int GetRemaining()
		{
			// Elements still free after the append cursor; for example, Size 100 and Position 40
			// give 60.
			return this.Size - this.Position;
		}

		public DataBuffer(D3DFontHost primitives, int size, int elementSize)
		{
			this.Size = size;
			this.ElementSize = elementSize;
			this.Primitives = primitives;
			// The append cursor starts at the first element.
			this.Position = 0;
		}

		public virtual void Dispose()
		{
		}

		public virtual void SetData<T>(int start, T[] data) where T : struct
		{
		}

		public virtual void SetRange<T>(int start, int count, T[] data) where T : struct
		{
		}

		public virtual void Append<T>(T[] data) where T : struct
		{
		}

		public virtual void Insert<T>(int start, int count, T[] data) where T : struct
		{
		}

		public virtual void Render(ResourceHandle handle, int value)
		{
		}

		public virtual void DrawPrimitives(int type)
		{
		}

		public virtual void DrawSegments(int type, params int[] ranges)
		{
		}

		public virtual void DrawRange(int type, int start, int count)
		{
		}

		public virtual void DrawIndexed(ResourceHandle handle, BufferBase indices)
		{
		}

		public virtual void Reset(int start, int count)
		{
		}

		/// <summary>
		/// Capacity counted in elements, not bytes.
		/// </summary>
		protected int Size;

		protected int Position;

		/// <summary>
		/// Stride of one element in bytes, used to turn element indices into byte offsets.
		/// </summary>
		protected int ElementSize;

		protected D3DFontHost Primitives;

		internal static SlimDX.Matrix CreateOrthoMatrix(float width, float height, float nearPlane, float farPlane, int key1, int key2)
		{
			return SlimDX.Matrix.OrthoLH(width, height, nearPlane, farPlane);
		}
	}
}
