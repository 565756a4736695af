/*
 * Backs DataBuffer with a Direct3D 9 vertex buffer of Size times ElementSize bytes, created on the
 * device the host exposes. Writes lock a byte range computed from element indices, copy through
 * the returned DataStream and then unlock; Append and Insert also advance the inherited Position
 * cursor. Draw calls bind the buffer as stream 0 with the stored declaration, then take primitive
 * counts from Size or from the index count, depending on which host-provided type value matches.
 */
using SlimDX;
using SlimDX.Direct3D9;
using System;
using System.IO;

namespace Geometry
{
	public class DeviceVertexBuffer : DataBuffer
	{

		public DeviceVertexBuffer(D3DFontHost host, int size, int elementSize, Usage usage, VertexFormat format, VertexDeclaration declaration) : base(host, size, elementSize)
		{
			this.device = ((D3DDevice)(object)host).GetWidth();
			// The byte length is elementSize * size, so each later lock offset is an element index
			// times ElementSize.
			this.vertexBuffer = new VertexBuffer(this.device, elementSize * size, usage, format, ((D3DDevice)(object)host).GetRenderLoop());
			this.declaration = declaration;
		}

		public override void Dispose()
		{
			this.vertexBuffer.Dispose();
			base.Dispose();
		}

		public override void SetData<T>(int start, T[] data)
		{
			// Writes data into consecutive elements starting at element start; start 3 with
			// ElementSize 16 locks from byte 48.
			DataStream stream = this.vertexBuffer.Lock(start * this.ElementSize, data.Length * this.ElementSize, LockFlags.None);
			stream.WriteRange<T>(data);
			this.vertexBuffer.Unlock();
			stream.Dispose();
		}

		public override void SetRange<T>(int start, int count, T[] data)
		{
			DataStream stream = this.vertexBuffer.Lock(start * this.ElementSize, count * this.ElementSize, LockFlags.None);
			// Copies count elements taken from data at index start, and the lock also begins at
			// element start in the buffer.
			stream.WriteRange<T>(data, start, count);
			this.vertexBuffer.Unlock();
			stream.Dispose();
		}

		public override void Append<T>(T[] data)
		{
			DataStream stream = this.vertexBuffer.Lock(this.Position * this.ElementSize, data.Length * this.ElementSize, LockFlags.None);
			stream.WriteRange<T>(data);
			this.vertexBuffer.Unlock();
			this.Position += data.Length;
			stream.Dispose();
		}

		public override void Insert<T>(int start, int count, T[] data)
		{
			// The lock begins at Position, not at start; start only chooses where copying begins
			// inside data, and Position then advances by count.
			DataStream stream = this.vertexBuffer.Lock(this.Position * this.ElementSize, count * this.ElementSize, LockFlags.None);
			stream.WriteRange<T>(data, start, count);
			this.vertexBuffer.Unlock();
			this.Position += count;
			stream.Dispose();
		}

		public override void Render(ResourceHandle handle, int value)
		{
			DataStream stream = this.vertexBuffer.Lock(handle.PoolIndex * this.ElementSize, handle.Remaining * this.ElementSize, LockFlags.None);
			byte[] bytes = BitConverter.GetBytes(value);
			// Bytes skipped before each 4-byte write: 12 by default, 24 for PositionNormal, 32 for
			// PositionNormalTextured.
			int skip = 12;
			if (handle.Kind == ResourceKind.PositionNormal)
			{
				skip = 24;
			}
			if (handle.Kind == ResourceKind.PositionNormalTextured)
			{
				skip = 32;
			}
			for (int i = 0; i < handle.Remaining; i++)
			{
				// Each pass seeks forward skip bytes and then writes 4, so with skip 12 the writes
				// land at offsets 12, 28 and 44 from the start of the locked range.
				stream.Seek(skip, SeekOrigin.Current);
				stream.Write(bytes, 0, 4);
			}
			this.vertexBuffer.Unlock();
			stream.Dispose();
		}

		public override void DrawPrimitives(int type)
		{
			this.device.SetStreamSource(0, this.vertexBuffer, 0, this.ElementSize);
			this.device.VertexDeclaration = this.declaration;
			// A type that matches none of these values issues no draw.
			if (type == this.Primitives.ႨႨႳ())
			{
				this.device.DrawPrimitives((PrimitiveType)type, 0, this.Size);
			}
			else if (type == this.Primitives.ႨႨႭ())
			{
				this.device.DrawPrimitives((PrimitiveType)type, 0, this.Size / 2);
			}
			else if (type == this.Primitives.ႨႨႰ())
			{
				this.device.DrawPrimitives((PrimitiveType)type, 0, this.Size - 1);
			}
			else if (type == this.Primitives.ႨႨႠ())
			{
				this.device.DrawPrimitives((PrimitiveType)type, 0, this.Size / 3);
			}
			else if (type == this.Primitives.ႨႨႼ())
			{
				this.device.DrawPrimitives((PrimitiveType)type, 0, this.Size - 2);
			}
			else if (type == this.Primitives.ႨႥႷ())
			{
				this.device.DrawPrimitives((PrimitiveType)type, 0, this.Size - 2);
			}
		}

		public override void DrawSegments(int type, params int[] ranges)
		{
			this.device.SetStreamSource(0, this.vertexBuffer, 0, this.ElementSize);
			this.device.VertexDeclaration = this.declaration;
			for (int i = 0; i < ranges.Length; i += 2)
			{
				// ranges holds pairs of start vertex and primitive count, so its length must be
				// even for ranges[i + 1] to exist.
				this.device.DrawPrimitives((PrimitiveType)type, ranges[i], ranges[i + 1]);
			}
		}

		public override void DrawRange(int type, int start, int count)
		{
			// The stream offset is given in bytes, so the draw starts at vertex 0 of the shifted
			// stream; start 10 with ElementSize 16 shifts it by 160 bytes.
			this.device.SetStreamSource(0, this.vertexBuffer, start * this.ElementSize, this.ElementSize);
			this.device.VertexDeclaration = this.declaration;
			this.device.DrawPrimitives((PrimitiveType)type, 0, count);
		}

		public override void DrawIndexed(ResourceHandle handle, BufferBase indices)
		{
			this.device.SetStreamSource(0, this.vertexBuffer, 0, this.ElementSize);
			this.device.VertexDeclaration = this.declaration;
			// indices must be a D3DIndexBuffer; otherwise the as cast gives null and the call on
			// it throws.
			this.device.Indices = (indices as D3DIndexBuffer).GetBaseIndex();
			int type = indices.GetBaseIndex();
			if (type == this.Primitives.ႨႨႳ())
			{
				this.device.DrawIndexedPrimitives((PrimitiveType)type, 0, 0, this.Size, 0, indices.GetCount());
			}
			else if (type == this.Primitives.ႨႨႭ())
			{
				this.device.DrawIndexedPrimitives((PrimitiveType)type, 0, 0, this.Size, 0, indices.GetCount() / 2);
			}
			else if (type == this.Primitives.ႨႨႰ())
			{
				this.device.DrawIndexedPrimitives((PrimitiveType)type, 0, 0, this.Size, 0, indices.GetCount() - 1);
			}
			else if (type == this.Primitives.ႨႨႠ())
			{
				// Counts come from the index count rather than Size; here 12 indices give 4.
				this.device.DrawIndexedPrimitives((PrimitiveType)type, 0, 0, this.Size, 0, indices.GetCount() / 3);
			}
			else if (type == this.Primitives.ႨႨႼ())
			{
				this.device.DrawIndexedPrimitives((PrimitiveType)type, 0, 0, this.Size, 0, indices.GetCount() - 2);
			}
			else if (type == this.Primitives.ႨႥႷ())
			{
				this.device.DrawIndexedPrimitives((PrimitiveType)type, 0, 0, this.Size, 0, indices.GetCount() - 2);
			}
		}

		public override void Reset(int start, int count)
		{
		}

		private VertexBuffer vertexBuffer;

		private VertexDeclaration declaration;

		private Device device;

	}
}
