/*
 * Manages Direct3D 9 index buffers through a pool that creates them and later disposes them as a
 * group. BufferPool.Create builds each buffer through the overridable CreateBuffer, adds it to a
 * list, and DisposeAll disposes the listed buffers and empties the list. IndexBufferPool supplies
 * D3DIndexBuffer objects, which allocate their SlimDX buffer on the first write and then lock,
 * copy and unlock per call. TextRenderer is a separate base that holds a font, world matrix,
 * enabled flag and layer, and leaves measuring and drawing to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Geometry
{
    public partial class BufferBase : IDisposable
    {
        protected D3DViewportBase Device;
        protected int Length;
        protected int ElementCount;
        protected bool Disposed;
        protected bool Is16Bit;
        protected int ElementSize;

        public int GetLength() 
        {
            return Length;
        }

        public int GetElementCount()
        {
            return ElementCount;
        }

        public BufferBase(D3DViewportBase device, int elementCount, int length, bool is16Bit = false)
        {
            this.Device = device;
            this.Length = length;
            this.ElementCount = elementCount;
            this.Is16Bit = is16Bit;

            // Bytes per index, used for every byte offset and size. For example, a 16-bit buffer
            // of 300 elements needs 600 bytes.
            if (is16Bit)
                this.ElementSize = 2;
            else
                this.ElementSize = 4;
        }

        public virtual void Dispose()
        {
            // Only sets the flag. Derived Dispose methods check it so that a repeated call returns
            // early.
            Disposed = true;
        }

        public virtual void Write<T>(T[] data) where T : struct
        {
        }

        public virtual void WriteRange<T>(int start, int count, T[] data) where T : struct
        {
        }
    }

    public partial class D3DIndexBuffer : BufferBase
    {
        private SlimDX.Direct3D9.IndexBuffer indexBuffer;
        private Direct3DRenderer renderer;

        /// <summary>
        /// Returns the wrapped SlimDX buffer rather than a count. It is null until the first Write
        /// or WriteRange and again after Dispose.
        /// </summary>
        public SlimDX.Direct3D9.IndexBuffer GetLength()
        {
            return indexBuffer;
        }

        public D3DIndexBuffer(D3DViewportBase device, int elementCount, int length, bool is16Bit)
            :base(device, elementCount, length, is16Bit)
        {
            // The device must be a Direct3DRenderer, because this cast throws InvalidCastException
            // for any other D3DViewportBase.
            renderer = (Direct3DRenderer)device;
            this.indexBuffer = null;
        }

        public override void Dispose()
        {
            // Makes a second call harmless, for example DisposeAll running after Release on the
            // same buffer.
            if (Disposed)
                return;

            base.Dispose();

            if (indexBuffer != null)
            {
                indexBuffer.Dispose();

                indexBuffer = null;
            }
        }

        public override void Write<T>(T[] data)
        {
            SlimDX.DataStream stream;

            if (this.indexBuffer == null)
            {
                // Allocation waits for the first write. Capacity comes from ElementCount times
                // ElementSize, not from the length of the data.
                this.indexBuffer = new SlimDX.Direct3D9.IndexBuffer(renderer.Width(),
                    this.ElementCount * this.ElementSize, SlimDX.Direct3D9.Usage.WriteOnly, ((Direct3DRenderer)Device).RenderState(), Is16Bit);
            }

            // Locks from offset 0 only the bytes this array covers. For example, 100 indices of 4
            // bytes lock 400 bytes.
            stream = this.indexBuffer.Lock(0, data.Length * this.ElementSize, SlimDX.Direct3D9.LockFlags.None);

            stream.WriteRange(data);

            this.indexBuffer.Unlock();
        }

        public override void WriteRange<T>(int start, int count, T[] data)
        {
            SlimDX.DataStream stream;

            if (this.indexBuffer == null)
            {
                this.indexBuffer = new SlimDX.Direct3D9.IndexBuffer(renderer.Width(), 
                    this.ElementCount * this.ElementSize, SlimDX.Direct3D9.Usage.WriteOnly, ((Direct3DRenderer)Device).RenderState(), Is16Bit);
            }

            // Offset and size scale with the element size. For example, start 10 and count 5 on a
            // 16-bit buffer lock bytes 20 through 29.
            stream = this.indexBuffer.Lock(
                start * this.ElementSize, count * this.ElementSize, SlimDX.Direct3D9.LockFlags.None);

            // start serves as both the array offset and the buffer position, so data[start] lands
            // at index start of the buffer.
            stream.WriteRange(data, start, count);

            this.indexBuffer.Unlock();
        }
    }

    public class BufferPool
    {
        private D3DViewportBase device;
        List<BufferBase> buffers;
        
        public BufferPool(D3DViewportBase device)
        {
            this.device = device;
            buffers = new List<BufferBase>();
        }

        public void DisposeAll()
        {
            // Buffers already passed to Release are still in the list and get Dispose again here,
            // which their Disposed guard turns into a no-op.
            foreach (BufferBase buffer in buffers)
                buffer.Dispose();

            // Emptying the list lets the pool track a fresh set of buffers afterwards.
            buffers.Clear();
        }

        public BufferBase Create(int elementCount, int length, bool is16Bit = false)
        {
            BufferBase buffer;
            
            // Subclasses decide the concrete buffer type. The base version returns null.
            buffer = CreateBuffer(elementCount, length, is16Bit);

            buffers.Add(buffer);

            return buffer;
        }

        protected virtual BufferBase CreateBuffer(int elementCount, int length, bool is16Bit = false)
        {
            return null;
        }

        public void Release(BufferBase buffer)
        {
            // Disposes the buffer but leaves it in the list, so DisposeAll still visits it.
            buffer.Dispose();
        }
    }

    public class IndexBufferPool : BufferPool
    {
        private Direct3DRenderer renderer;

        public IndexBufferPool(D3DViewportBase device)
            : base(device)
        {
            // Like D3DIndexBuffer, this requires the device to be a Direct3DRenderer.
            this.renderer = (Direct3DRenderer)device;
        }

        protected override BufferBase CreateBuffer(int elementCount, int length, bool is16Bit = false)
        {
            return new D3DIndexBuffer(this.renderer, elementCount, length, is16Bit);
        }

        internal static int FindLastIndex(string text, char value, int key1, int key2)
        {
            return text.LastIndexOf(value);
        }

        internal static void ResetMatrix(SlimDX.Direct3D9.MatrixStack stack, int key1, int key2)
        {
            stack.LoadIdentity();
        }
    }

    public partial class TextRenderer : IDisposable
    {
        private bool isEnabled;
        protected Font Font;
        protected D3DViewportBase Device;
        protected System.Windows.Media.Media3D.Matrix3D WorldMatrix;
        protected int Layer;
        public void SetWorldMatrix(System.Windows.Media.Media3D.Matrix3D matrix) { WorldMatrix = matrix; }
        public bool GetIsEnabled() { return isEnabled; }
        public void SetIsEnabled(bool value) { isEnabled = value; }
        public int GetLayer() { return Layer; }
        public void SetLayer(int value) { Layer = value; }
        public TextRenderer(D3DViewportBase device, System.Drawing.Font font)
        {
            Font = font;
            Device = device;
            // New renderers start enabled, on layer 0, with no world transform.
            WorldMatrix = System.Windows.Media.Media3D.Matrix3D.Identity;
            SetIsEnabled(true);
            Layer = 0;
        }
        public virtual void Dispose()
        {
        }
        public void DrawText(string text, System.Windows.Media.Color color, System.Windows.Media.Media3D.Point3D position)
        {
            // Only X and Y are passed on, so the Z coordinate of the point has no effect here.
            DrawTextAt(text, color, position.X, position.Y);
        }
        public virtual System.Windows.Rect MeasureText(string text)
        {
            // The base returns an empty, zero-size Rect. Subclasses supply real measurement.
            return new System.Windows.Rect();
        }
        public virtual void DrawTextAt(string text, System.Windows.Media.Color color, double x, double y)
        {
        }
    }
}
