/*
 * Builds Direct3D 9 vertex layouts and hands out slices of vertex buffers for five vertex formats.
 * The constructor creates one VertexDeclaration per layout on the viewport's device, and Dispose
 * releases them before the base manager cleans up. Each Create*Segment method follows one path. It
 * reuses the last buffer in one inherited buffer list when that buffer reports enough remaining
 * room, or else allocates a new DeviceVertexBuffer and appends it. It then describes the slice in
 * a BufferSlot that is also recorded in Segments. The declarations exist from construction on, so
 * every new buffer can be given one.
 */
using System;
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{
    public partial class SpriteRenderer : GeometryManager
    {
        /// <summary>
        /// Position (12 bytes), then a packed colour at offset 12, so each vertex spans 16 bytes of
        /// stream 0; buffers made by CreateVertexSegment get this layout.
        /// </summary>
        private VertexDeclaration colorDeclaration;

        /// <summary>
        /// Position, then two texture floats at offset 12, giving 20 bytes per vertex; buffers made
        /// by CreateIndexSegment get this layout.
        /// </summary>
        private VertexDeclaration textureDeclaration;

        /// <summary>
        /// Position, a normal at 12 and a texture coordinate at 24, giving 32 bytes; buffers made
        /// by CreateColorSegment get this layout.
        /// </summary>
        private VertexDeclaration normalTextureDeclaration;

        /// <summary>
        /// Position, a normal at 12 and a colour at 24, giving 28 bytes; buffers made by
        /// CreateTextureSegment get this layout.
        /// </summary>
        private VertexDeclaration normalColorDeclaration;

        /// <summary>
        /// Position, normal, a texture coordinate at 24 and a colour at 32, giving 36 bytes;
        /// buffers made by CreateNormalSegment get this layout.
        /// </summary>
        private VertexDeclaration normalTextureColorDeclaration;

        private Device device;

        public SpriteRenderer(D3DViewportBase viewport) : base(viewport)
        {
            // The viewport is cast to Direct3DRenderer, so any other D3DViewportBase throws
            // InvalidCastException here, before any declaration exists.
            device = ((Direct3DRenderer)viewport).Width();
            // Every element sits in stream 0, and each offset is the sum of the element sizes
            // before it, so changing one element's type means shifting every later offset.
            this.colorDeclaration = new VertexDeclaration(device, new[]
            {
                new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
                new VertexElement(0, 12, DeclarationType.Color, DeclarationMethod.Default, DeclarationUsage.Color, 0),
                VertexElement.VertexDeclarationEnd
            });
            this.textureDeclaration = new VertexDeclaration(device, new[]
            {
                new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
                new VertexElement(0, 12, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
                VertexElement.VertexDeclarationEnd
            });
            this.normalTextureDeclaration = new VertexDeclaration(device, new[]
            {
                new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
                new VertexElement(0, 12, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Normal, 0),
                new VertexElement(0, 24, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
                VertexElement.VertexDeclarationEnd
            });
            this.normalColorDeclaration = new VertexDeclaration(device, new[]
            {
                new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
                new VertexElement(0, 12, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Normal, 0),
                new VertexElement(0, 24, DeclarationType.Color, DeclarationMethod.Default, DeclarationUsage.Color, 0),
                VertexElement.VertexDeclarationEnd
            });
            this.normalTextureColorDeclaration = new VertexDeclaration(device, new[]
            {
                new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
                new VertexElement(0, 12, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Normal, 0),
                new VertexElement(0, 24, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
                new VertexElement(0, 32, DeclarationType.Color, DeclarationMethod.Default, DeclarationUsage.Color, 0),
                VertexElement.VertexDeclarationEnd
            });
        }

        public override void Dispose()
        {
            if (this.colorDeclaration != null)
            {
                this.colorDeclaration.Dispose();
            }
            if (this.textureDeclaration != null)
            {
                this.textureDeclaration.Dispose();
            }
            if (this.normalTextureDeclaration != null)
            {
                this.normalTextureDeclaration.Dispose();
            }
            if (this.normalColorDeclaration != null)
            {
                this.normalColorDeclaration.Dispose();
            }
            if (this.normalTextureColorDeclaration != null)
            {
                this.normalTextureColorDeclaration.Dispose();
            }
            // The renderer's own declarations are released first, and the base manager's cleanup
            // runs last.
            base.Dispose();
        }

        /// <summary>
        /// If MaxVertices were 1000, a request for 200 vertices reuses the last position buffer
        /// when it has 200 or more vertices left. A request for 500 that does not fit gets a new
        /// buffer of 1000. A request for 1500 gets a buffer of 1500, and a dedicated request gets a
        /// buffer of exactly count.
        /// </summary>
        public override BufferSlot CreateVertexSegment(int count, int usage, bool dedicated = false)
        {
            GeometryBuffer buffer;
            int size = MaxVertices;
            if (dedicated || PositionBuffers.Count == 0 || PositionBuffers.GetLast().GetRemaining() < count)
            {
                if (size < count || dedicated)
                {
                    size = count;
                }
                // Buffers in PositionBuffers use ColoredVertex.Stride with the position-and-colour
                // declaration.
                buffer = new DeviceVertexBuffer(Context, size, ColoredVertex.Stride, (Usage)usage, VertexFormat.Position | VertexFormat.Diffuse, this.colorDeclaration);
                PositionBuffers.Add(buffer);
            }
            else
            {
                buffer = PositionBuffers.GetLast();
            }
            // Offset holds the requested count, which is what BufferSlot.Count and IsEmpty read,
            // so a zero count yields a slot that reports itself empty. Slot holds size, which is
            // MaxVertices whenever an existing buffer is reused. Index is the buffer's cursor at
            // the time of this call.
            BufferSlot slot = default(BufferSlot);
            slot.Buffer = buffer;
            slot.Offset = count;
            slot.Slot = size;
            slot.Index = buffer.GetCursor();
            slot.Kind = BufferKind.Vertex;
            slot.Token = ColoredVertex.Stride;
            // Every slice is appended to Segments, whether its buffer is new or reused. BufferSlot
            // is a struct, so the caller gets a copy, and later changes to it do not reach the
            // recorded entry.
            Segments.Add(slot);
            return slot;
        }

        public override BufferSlot CreateIndexSegment(int count, int usage, bool dedicated = false)
        {
            GeometryBuffer buffer;
            int size = MaxVertices;
            // This method draws from NormalBuffers, and the slices it makes are tagged
            // BufferKind.Index.
            if (dedicated || NormalBuffers.Count == 0 || NormalBuffers.GetLast().GetRemaining() < count)
            {
                if (size < count || dedicated)
                {
                    size = count;
                }
                // The buffer uses TexturedVertex's size with the position-and-texture declaration.
                buffer = new DeviceVertexBuffer(Context, size, TexturedVertex.SizeInBytes(), (Usage)usage, VertexFormat.Position | VertexFormat.Diffuse, this.textureDeclaration);
                NormalBuffers.Add(buffer);
            }
            else
            {
                buffer = NormalBuffers.GetLast();
            }
            BufferSlot slot = default(BufferSlot);
            slot.Buffer = buffer;
            slot.Offset = count;
            slot.Slot = size;
            slot.Index = buffer.GetCursor();
            slot.Kind = BufferKind.Index;
            slot.Token = TexturedVertex.SizeInBytes();
            Segments.Add(slot);
            return slot;
        }

        public override BufferSlot CreateTextureSegment(int count, int usage, bool dedicated = false)
        {
            GeometryBuffer buffer;
            int size = MaxVertices;
            // This method draws from ColorBuffers with the position, normal and colour layout.
            if (dedicated || ColorBuffers.Count == 0 || ColorBuffers.GetLast().GetRemaining() < count)
            {
                // Here dedicated only forces a new buffer and does not shrink it to count. If
                // MaxVertices were 1000, a dedicated request for 100 still gets capacity 1000.
                if (size < count)
                {
                    size = count;
                }
                buffer = new DeviceVertexBuffer(Context, size, ColoredSegment.SizeInBytes(), (Usage)usage, VertexFormat.Position | VertexFormat.Normal | VertexFormat.Diffuse, this.normalColorDeclaration);
                ColorBuffers.Add(buffer);
            }
            else
            {
                buffer = ColorBuffers.GetLast();
            }
            BufferSlot slot = default(BufferSlot);
            slot.Buffer = buffer;
            slot.Offset = count;
            slot.Slot = size;
            slot.Index = buffer.GetCursor();
            slot.Kind = BufferKind.Texture;
            slot.Token = ColoredSegment.SizeInBytes();
            Segments.Add(slot);
            return slot;
        }

        public override BufferSlot CreateColorSegment(int count, int usage, bool dedicated = false)
        {
            GeometryBuffer buffer;
            int size = MaxVertices;
            // This method draws from IndexBuffers, using MeshVertex's size and the position,
            // normal and texture layout, and it tags slices BufferKind.Color.
            if (dedicated || IndexBuffers.Count == 0 || IndexBuffers.GetLast().GetRemaining() < count)
            {
                if (size < count || dedicated)
                {
                    size = count;
                }
                buffer = new DeviceVertexBuffer(Context, size, MeshVertex.SizeInBytes(), (Usage)usage, VertexFormat.Position | VertexFormat.Normal, this.normalTextureDeclaration);
                IndexBuffers.Add(buffer);
            }
            else
            {
                buffer = IndexBuffers.GetLast();
            }
            BufferSlot slot = default(BufferSlot);
            slot.Buffer = buffer;
            slot.Offset = count;
            slot.Slot = size;
            slot.Index = buffer.GetCursor();
            slot.Kind = BufferKind.Color;
            slot.Token = MeshVertex.SizeInBytes();
            Segments.Add(slot);
            return slot;
        }

        public override BufferSlot CreateNormalSegment(int count, int usage, bool dedicated = false)
        {
            GeometryBuffer buffer;
            int size = MaxVertices;
            // This method draws from TextureBuffers, using Vertex.SizeInBytes and the full 36-byte
            // layout, and it tags slices BufferKind.Normal.
            if (dedicated || TextureBuffers.Count == 0 || TextureBuffers.GetLast().GetRemaining() < count)
            {
                if (size < count || dedicated)
                {
                    size = count;
                }
                buffer = new DeviceVertexBuffer(Context, size, Vertex.SizeInBytes, (Usage)usage, VertexFormat.Position | VertexFormat.Normal | VertexFormat.Diffuse, this.normalTextureColorDeclaration);
                TextureBuffers.Add(buffer);
            }
            else
            {
                buffer = TextureBuffers.GetLast();
            }
            BufferSlot slot = default(BufferSlot);
            slot.Buffer = buffer;
            slot.Offset = count;
            slot.Slot = size;
            slot.Index = buffer.GetCursor();
            slot.Kind = BufferKind.Normal;
            slot.Token = Vertex.SizeInBytes;
            Segments.Add(slot);
            return slot;
        }
    }
}
