using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{
	public class BufferBase : IDisposable
	{
		protected D3DFontHost device;
		protected int BaseIndex;
		protected int Count;
		protected bool isDisposed;
		protected bool is16Bit;
		protected int indexSize;

		public int GetBaseIndex()
		{
			return BaseIndex;
		}
		public int GetCount()
		{
			return Count;
		}
		public BufferBase(D3DFontHost device, int count, int baseIndex, bool is16Bit = false){ this.device = device; BaseIndex = baseIndex; Count = count; this.is16Bit = is16Bit;
			if (is16Bit)indexSize = 2;else indexSize = 4;}
		public virtual void Dispose(){ isDisposed = true; }
		public virtual void SetData<T>(T[] data) where T : struct
		{
		}
		public virtual void SetRange<T>(int offset, int count, T[] data
			) where T : struct
		{
		}
	}
	public class D3DIndexBuffer : BufferBase
	{
		private IndexBuffer indexBuffer;
		private D3DDevice d3dDevice;
		public new IndexBuffer GetBaseIndex()
		{
			return indexBuffer;
		}
		public D3DIndexBuffer(D3DFontHost device, int count, int baseIndex, bool is16Bit) :  base(device, count, baseIndex, is16Bit){
			d3dDevice = (D3DDevice)device;indexBuffer = null;}
		public override void Dispose()
		{
			// A second Dispose returns early, so the manager and a caller may both release the
			// same buffer.
			if (isDisposed)return;
			base.Dispose();
			if (indexBuffer != null)indexBuffer.Dispose();
			indexBuffer = null;
		}
		public override void SetData<T>(T[] data)
		{
			// The buffer is created on first write and sized for the full Count, so later partial
			// writes fit without reallocation. Byte size is Count * indexSize, e.g. 300 indices of
			// 16 bits take 600 bytes.
			if (indexBuffer == null){indexBuffer = new IndexBuffer(d3dDevice.GetWidth(), Count * indexSize, Usage.WriteOnly, ((D3DDevice)device).GetRenderLoop(), is16Bit);}
			// Locks only the bytes the array covers, starting at zero; an array longer than Count
			// would exceed the buffer allocated above.
			DataStream dataStream = indexBuffer.Lock(0, data.Length * indexSize, LockFlags.None);dataStream.WriteRange<T>(data);
			indexBuffer.Unlock();
		}
		public override void SetRange<T>(int offset, int count, T[] data)
		{
			if (indexBuffer == null){indexBuffer = new IndexBuffer(d3dDevice.GetWidth(), Count * indexSize, Usage.WriteOnly, ((D3DDevice)device).GetRenderLoop(), is16Bit);}
			// Offset and count are in indices and are scaled to bytes, e.g. offset 10 with 32-bit
			// indices locks from byte 40.
			DataStream dataStream = indexBuffer.Lock(offset * indexSize, count * indexSize, LockFlags.None);
			// The same offset also selects where reading starts in the source array, so data must
			// be indexed like the whole buffer, not just the range.
			dataStream.WriteRange<T>(data, offset, count);
			indexBuffer.Unlock();
		}
	}
	public class BufferManager
	{
		private D3DFontHost device;
		private List<BufferBase> buffers;
		public BufferManager(D3DFontHost device){
			this.device = device;buffers = new List<BufferBase>();
		}
		public void DisposeAll()
		{
			// Every buffer this manager created is disposed, then the list is emptied so none is
			// released twice by this call.
			using (List<BufferBase>.Enumerator enumerator = buffers.GetEnumerator()){while (enumerator.MoveNext()){BufferBase current = enumerator.Current;current.Dispose();
				}
			}
			buffers.Clear();}
		public BufferBase CreateBuffer(int count1, int count2, bool inv = false)
		{
			BufferBase result = CreateBufferCore(count1, count2, inv);
			buffers.Add(result);
			return result;
		}
		protected virtual BufferBase CreateBufferCore(int count1, int count2, bool inv = false)
		{
			return null;
		}
		/// <summary>
		/// The buffer stays in the list, so DisposeAll will dispose it again; Dispose returns early
		/// the second time.
		/// </summary>
		public void ReleaseBuffer(BufferBase buffer){buffer.Dispose();}
	}
	public class IndexBufferManager : BufferManager
	{
		private D3DDevice d3dDevice;
		public IndexBufferManager(D3DFontHost device)
			: base(device)
		{
			this.d3dDevice = (D3DDevice)device;
		}
		protected override BufferBase CreateBufferCore(int count1, int count2, bool inv)
		{
			// count2 becomes the base index and inv selects 16-bit indices.
			return new D3DIndexBuffer(d3dDevice, count1, count2, inv);
		}
	}
	public class TextLayer : IDisposable
	{
		protected System.Drawing.Font font;
		protected D3DFontHost device;
		protected Matrix3D transform;
		protected int opacity;
		private bool isVisible;
		public void SetTransform(Matrix3D value)
		{
			transform = value;
		}
		public bool GetIsVisible()
		{
			return isVisible;
		}
		public void SetIsVisible(bool value)
		{
			isVisible = value;
		}
		public int GetOpacity()
		{
			return opacity;
		}
		public void SetOpacity(int value)
		{
			opacity = value;
		}
		public TextLayer(D3DFontHost device, System.Drawing.Font font)
		{
			// Opacity starts at 0 and layers start visible.
			this.font = font;this.device = device;transform = Matrix3D.Identity;SetIsVisible(true);opacity = 0;}
		public virtual void Dispose()
		{
		}
		public virtual Rect MeasureText(string str)
		{
			return default(Rect);
		}
		public void DrawText(string str, Color color, Point3D point)
		{
			// Only X and Y reach the core drawing; Z is dropped.
			DrawTextCore(str, color, point.X, point.Y);
		}
		public virtual void DrawTextCore(string str, Color color, double x, double y
			)
		{
		}
	}
}
