/*
 * Hands out slices of Direct3D 9 vertex buffers for five vertex layouts, and each layout draws
 * from its own buffer list inherited from BufferManager. The constructor builds one vertex
 * declaration per layout on the renderer's device, and Dispose releases them. Every Allocate
 * method follows the same path: it reuses the newest buffer in its list when the call is not
 * dedicated and that buffer's Remaining() covers the count, and otherwise creates a
 * DirectVertexBuffer sized from MaxBatchSize or the count and appends it. The method then fills a
 * BufferSlice, adds it to the shared Meshes list and returns it.
 */
namespace Geometry {
    using System.Drawing;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Markup;
    using System.Windows.Media.Media3D;
    using System.Windows.Controls;
    using System.Runtime.CompilerServices;

    public class GeometryBufferCache : BufferManager
    {
        #region Class Variables
        /// <summary>
        /// Each layout gets one declaration, built once on the device and handed to every buffer
        /// created for that layout.
        /// </summary>
        private SlimDX.Direct3D9.VertexDeclaration positionColorDeclaration;
        private SlimDX.Direct3D9.VertexDeclaration positionTextureDeclaration;
        private SlimDX.Direct3D9.VertexDeclaration positionNormalTextureDeclaration;
        private SlimDX.Direct3D9.VertexDeclaration positionNormalColorDeclaration;
        private SlimDX.Direct3D9.VertexDeclaration positionNormalTextureColorDeclaration;
        private SlimDX.Direct3D9.Device device;
        #endregion

        #region Constructors
        /// <summary>
        /// The renderer must be a Direct3D9Renderer, otherwise the cast throws InvalidCastException
        /// before any declaration is made.
        /// </summary>
        public GeometryBufferCache(SceneRenderer renderer) : base(renderer)
        {
            device = ((Direct3D9Renderer)renderer).Width;
            // Offsets are running byte sums on stream 0: a Float3 position fills bytes 0 to 11, so
            // the 4-byte color starts at 12, giving a 16-byte vertex.
            positionColorDeclaration = new SlimDX.Direct3D9.VertexDeclaration(device, new SlimDX.Direct3D9.VertexElement[] {
            new SlimDX.Direct3D9.VertexElement(0, 0, SlimDX.Direct3D9.DeclarationType.Float3, SlimDX.Direct3D9.DeclarationMethod.Default, SlimDX.Direct3D9.DeclarationUsage.Position, 0),
            new SlimDX.Direct3D9.VertexElement(0, 12, SlimDX.Direct3D9.DeclarationType.Color, SlimDX.Direct3D9.DeclarationMethod.Default, SlimDX.Direct3D9.DeclarationUsage.Color, 0),
            SlimDX.Direct3D9.VertexElement.VertexDeclarationEnd});
            positionTextureDeclaration = new SlimDX.Direct3D9.VertexDeclaration(device, new SlimDX.Direct3D9.VertexElement[] {
            new SlimDX.Direct3D9.VertexElement(0, 0, SlimDX.Direct3D9.DeclarationType.Float3, SlimDX.Direct3D9.DeclarationMethod.Default, SlimDX.Direct3D9.DeclarationUsage.Position, 0),
            new SlimDX.Direct3D9.VertexElement(0, 12, SlimDX.Direct3D9.DeclarationType.Float2, SlimDX.Direct3D9.DeclarationMethod.Default, SlimDX.Direct3D9.DeclarationUsage.TextureCoordinate, 0),
            SlimDX.Direct3D9.VertexElement.VertexDeclarationEnd});
            // A 12-byte position plus a 12-byte normal puts the texture coordinates at 24, and the
            // closing VertexDeclarationEnd entry marks the end of the element array as Direct3D 9
            // requires.
            positionNormalTextureDeclaration = new SlimDX.Direct3D9.VertexDeclaration(device, new SlimDX.Direct3D9.VertexElement[] {
            new SlimDX.Direct3D9.VertexElement(0, 0, SlimDX.Direct3D9.DeclarationType.Float3, SlimDX.Direct3D9.DeclarationMethod.Default, SlimDX.Direct3D9.DeclarationUsage.Position, 0),
            new SlimDX.Direct3D9.VertexElement(0, 12, SlimDX.Direct3D9.DeclarationType.Float3, SlimDX.Direct3D9.DeclarationMethod.Default, SlimDX.Direct3D9.DeclarationUsage.Normal, 0),
            new SlimDX.Direct3D9.VertexElement(0, 24, SlimDX.Direct3D9.DeclarationType.Float2, SlimDX.Direct3D9.DeclarationMethod.Default, SlimDX.Direct3D9.DeclarationUsage.TextureCoordinate, 0),
            SlimDX.Direct3D9.VertexElement.VertexDeclarationEnd});
            positionNormalColorDeclaration = new SlimDX.Direct3D9.VertexDeclaration(device, new SlimDX.Direct3D9.VertexElement[] {
            new SlimDX.Direct3D9.VertexElement(0, 0, SlimDX.Direct3D9.DeclarationType.Float3, SlimDX.Direct3D9.DeclarationMethod.Default, SlimDX.Direct3D9.DeclarationUsage.Position, 0),
            new SlimDX.Direct3D9.VertexElement(0, 12, SlimDX.Direct3D9.DeclarationType.Float3, SlimDX.Direct3D9.DeclarationMethod.Default, SlimDX.Direct3D9.DeclarationUsage.Normal, 0),
            new SlimDX.Direct3D9.VertexElement(0, 24, SlimDX.Direct3D9.DeclarationType.Color, SlimDX.Direct3D9.DeclarationMethod.Default, SlimDX.Direct3D9.DeclarationUsage.Color, 0),
            SlimDX.Direct3D9.VertexElement.VertexDeclarationEnd});
            // This is the widest layout: position at 0, normal at 12, Float2 texture coordinates
            // at 24 to 31 and color at 32, for a 36-byte vertex.
            positionNormalTextureColorDeclaration = new SlimDX.Direct3D9.VertexDeclaration(device, new SlimDX.Direct3D9.VertexElement[] {
            new SlimDX.Direct3D9.VertexElement(0, 0, SlimDX.Direct3D9.DeclarationType.Float3, SlimDX.Direct3D9.DeclarationMethod.Default, SlimDX.Direct3D9.DeclarationUsage.Position, 0),
            new SlimDX.Direct3D9.VertexElement(0, 12, SlimDX.Direct3D9.DeclarationType.Float3, SlimDX.Direct3D9.DeclarationMethod.Default, SlimDX.Direct3D9.DeclarationUsage.Normal, 0),
            new SlimDX.Direct3D9.VertexElement(0, 24, SlimDX.Direct3D9.DeclarationType.Float2, SlimDX.Direct3D9.DeclarationMethod.Default, SlimDX.Direct3D9.DeclarationUsage.TextureCoordinate, 0),
            new SlimDX.Direct3D9.VertexElement(0, 32, SlimDX.Direct3D9.DeclarationType.Color, SlimDX.Direct3D9.DeclarationMethod.Default, SlimDX.Direct3D9.DeclarationUsage.Color, 0),
            SlimDX.Direct3D9.VertexElement.VertexDeclarationEnd});
        }
        #endregion

        #region Class Methods
        /// <summary>
        /// Releases the five declarations made in the constructor, then lets the base class finish
        /// its own cleanup.
        /// </summary>
        public override void Dispose()
        {
            positionColorDeclaration.Dispose();
            positionTextureDeclaration.Dispose();
            positionNormalTextureDeclaration.Dispose();
            positionNormalColorDeclaration.Dispose();
            positionNormalTextureColorDeclaration.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Allocates a slice for position-and-color vertices from VertexBuffers; the slice returned
        /// to the caller and the one appended to Meshes are separate copies.
        /// </summary>
        public override BufferSlice AllocateMesh(int count, int usage, bool dedicated = false)
        {
            SceneBuffer buffer = null;
            int capacity;

            // This is the default size for a new buffer, and it stays MaxBatchSize and is stored
            // in Base even when an existing buffer is reused.
            capacity = MaxBatchSize;

            // Count == 0 is tested before LastBuffer so an empty list never reaches the throwing
            // indexer; only the newest buffer is considered for reuse, so room left in earlier
            // buffers is not revisited.
            if (dedicated || VertexBuffers.Count == 0 || VertexBuffers.LastBuffer.Remaining() < count)
            {
                // Oversized or dedicated requests get a buffer of exactly count vertices: if
                // MaxBatchSize were 1000, a count of 1500 gets 1500 and a dedicated count of 10
                // gets 10.
                if (capacity < count || dedicated)
                    capacity = count;
                // The int usage is cast straight to Direct3D 9 Usage flags, and the stride passed
                // here is the same value later stored in Handle.
                buffer = new DirectVertexBuffer(Device, capacity, ColoredVertex.SizeInBytes(), (SlimDX.Direct3D9.Usage)usage, SlimDX.Direct3D9.VertexFormat.Diffuse | SlimDX.Direct3D9.VertexFormat.Position, positionColorDeclaration);
                VertexBuffers.Add(buffer);
            }
            else
                buffer = VertexBuffers.LastBuffer;

            BufferSlice res = default(BufferSlice);

            res.Source = buffer;
            // Start carries the requested count rather than an offset, while Size records what
            // buffer.Position() returns at the time of allocation.
            res.Start = count;
            res.Base = capacity;
            res.Size = buffer.Position();
            res.Kind = BufferUsage.fill;
            // Handle holds the per-vertex stride in bytes for the chosen layout.
            res.Handle = ColoredVertex.SizeInBytes();
            Meshes.Add(res);
            return res;
        }

        /// <summary>
        /// Uses the same scheme as AllocateMesh but draws from IndexBuffers, with the Vertex2
        /// stride, the position-texture declaration and the points kind.
        /// </summary>
        public override BufferSlice AllocateDynamicMesh(int count, int usage, bool dedicated = false)
        {
            SceneBuffer buffer = null;
            int capacity;

            capacity = MaxBatchSize;

            if (dedicated || IndexBuffers.Count == 0 || IndexBuffers.LastBuffer.Remaining() < count)
            {
                if (capacity < count || dedicated)
                    capacity = count;
                buffer = new DirectVertexBuffer(Device, capacity, Vertex2.MarshalSize(), (SlimDX.Direct3D9.Usage)usage, SlimDX.Direct3D9.VertexFormat.Diffuse | SlimDX.Direct3D9.VertexFormat.Position, positionTextureDeclaration);
                IndexBuffers.Add(buffer);
            }
            else
                buffer = IndexBuffers.LastBuffer;

            BufferSlice res = default(BufferSlice);

            res.Source = buffer;
            res.Start = count;
            res.Base = capacity;
            res.Size = buffer.Position();
            res.Kind = BufferUsage.points;
            res.Handle = Vertex2.MarshalSize();
            Meshes.Add(res);
            return res;
        }

        /// <summary>
        /// Uses the same scheme with StagingBuffers, the Face2 stride and the position-normal-color
        /// declaration, and tags the slice as lines.
        /// </summary>
        public override BufferSlice AllocateSharedMesh(int count, int usage, bool dedicated = false)
        {
            SceneBuffer buffer = null;
            int capacity;

            capacity = MaxBatchSize;

            if (dedicated || StagingBuffers.Count == 0 || StagingBuffers.LastBuffer.Remaining() < count)
            {
                // Unlike the other allocators, dedicated alone does not change capacity here, so a
                // dedicated request for 10 vertices still gets a buffer of MaxBatchSize when that
                // is larger; only a count above MaxBatchSize enlarges it.
                if (capacity < count)
                    capacity = count;
                buffer = new DirectVertexBuffer(Device, capacity, Face2.Size(), (SlimDX.Direct3D9.Usage)usage, SlimDX.Direct3D9.VertexFormat.Diffuse | SlimDX.Direct3D9.VertexFormat.Normal | SlimDX.Direct3D9.VertexFormat.Position, positionNormalColorDeclaration);
                StagingBuffers.Add(buffer);
            }
            else
                buffer = StagingBuffers.LastBuffer;

            BufferSlice res = default(BufferSlice);

            res.Source = buffer;
            res.Start = count;
            res.Base = capacity;
            res.Size = buffer.Position();
            res.Kind = BufferUsage.lines;
            res.Handle = Face2.Size();
            Meshes.Add(res);
            return res;
        }

        /// <summary>
        /// Uses the same scheme with TextureBuffers, the Triangle2 stride and the
        /// position-normal-texture declaration, and tags the slice as solid.
        /// </summary>
        public override BufferSlice AllocateStaticMesh(int count, int usage, bool dedicated = false)
        {
            SceneBuffer buffer = null;
            int capacity;

            capacity = MaxBatchSize;

            if (dedicated || TextureBuffers.Count == 0 || TextureBuffers.LastBuffer.Remaining() < count)
            {
                if (capacity < count || dedicated)
                    capacity = count;
                buffer = new DirectVertexBuffer(Device, capacity, Triangle2.MarshalSize(), (SlimDX.Direct3D9.Usage)usage, SlimDX.Direct3D9.VertexFormat.Normal | SlimDX.Direct3D9.VertexFormat.Position, positionNormalTextureDeclaration);
                TextureBuffers.Add(buffer);
            }
            else
                buffer = TextureBuffers.LastBuffer;

            BufferSlice res = default(BufferSlice);

            res.Source = buffer;
            res.Start = count;
            res.Base = capacity;
            res.Size = buffer.Position();
            res.Kind = BufferUsage.solid;
            res.Handle = Triangle2.MarshalSize();
            Meshes.Add(res);
            return res;
        }

        /// <summary>
        /// Uses the same scheme with ConstantBuffers, the Vertex stride and the widest
        /// position-normal-texture-color declaration, and tags the slice as textured.
        /// </summary>
        public override BufferSlice AllocateIndexedMesh(int count, int usage, bool dedicated = false)
        {
            SceneBuffer buffer = null;
            int capacity;

            capacity = MaxBatchSize;

            if (dedicated || ConstantBuffers.Count == 0 || ConstantBuffers.LastBuffer.Remaining() < count)
            {
                if (capacity < count || dedicated)
                    capacity = count;
                buffer = new DirectVertexBuffer(Device, capacity, Vertex.GetSizeInBytes(), (SlimDX.Direct3D9.Usage)usage, SlimDX.Direct3D9.VertexFormat.Diffuse | SlimDX.Direct3D9.VertexFormat.Normal | SlimDX.Direct3D9.VertexFormat.Position, positionNormalTextureColorDeclaration);
                ConstantBuffers.Add(buffer);
            }
            else
                buffer = ConstantBuffers.LastBuffer;

            BufferSlice res = default(BufferSlice);

            res.Source = buffer;
            res.Start = count;
            res.Base = capacity;
            res.Size = buffer.Position();
            res.Kind = BufferUsage.textured;
            res.Handle = Vertex.GetSizeInBytes();
            // Like every allocator, this one adds its slice to the single Meshes list shared by
            // all five layouts, where Kind records which layout each entry came from.
            Meshes.Add(res);

            return res;
        }
        #endregion
    }
}
