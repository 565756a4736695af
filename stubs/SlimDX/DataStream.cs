// Stand-in for SlimDX's DataStream: a stream over the bytes of a locked buffer. Writes go into
// the buffer's own storage and reads come from it. Only the members the program calls.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SlimDX
{
	public class DataStream : Stream
	{
		private readonly byte[] data;
		private readonly int start;
		private readonly int length;
		private int position;

		/// <summary>A view of length bytes of data from start on.</summary>
		internal DataStream(byte[] data, int start, int length)
		{
			this.data = data;
			this.start = start;
			this.length = length;
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return true; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override long Length
		{
			get { return length; }
		}

		public override long Position
		{
			get { return position; }
			set { position = (int)value; }
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			switch (origin)
			{
				case SeekOrigin.Begin:
					position = (int)offset;
					break;
				case SeekOrigin.Current:
					position += (int)offset;
					break;
				default:
					position = length + (int)offset;
					break;
			}
			return position;
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			count = Math.Max(0, Math.Min(count, length - position));
			Buffer.BlockCopy(data, start + position, buffer, offset, count);
			position += count;
			return count;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			Buffer.BlockCopy(buffer, offset, data, start + position, count);
			position += count;
		}

		public void WriteRange<T>(T[] values) where T : struct
		{
			WriteRange(values, 0, values.Length);
		}

		/// <summary>Writes values[offset] .. values[offset + count - 1] at the current position.</summary>
		public void WriteRange<T>(T[] values, int offset, int count) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));
			byte[] bytes = new byte[count * size];
			GCHandle handle = GCHandle.Alloc(values, GCHandleType.Pinned);
			try
			{
				Marshal.Copy(handle.AddrOfPinnedObject() + offset * size, bytes, 0, bytes.Length);
			}
			finally
			{
				handle.Free();
			}
			Write(bytes, 0, bytes.Length);
		}

		/// <summary>Reads count values from the current position into values[offset] on; returns how many it read.</summary>
		public int ReadRange<T>(T[] values, int offset, int count) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));
			count = Math.Max(0, Math.Min(count, (length - position) / size));
			GCHandle handle = GCHandle.Alloc(values, GCHandleType.Pinned);
			try
			{
				Marshal.Copy(data, start + position, handle.AddrOfPinnedObject() + offset * size, count * size);
			}
			finally
			{
				handle.Free();
			}
			position += count * size;
			return count;
		}
	}
}
