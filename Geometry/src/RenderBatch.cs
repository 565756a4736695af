/*
 * Holds a list of mesh faces and mirrors them into a GPU vertex segment, along with a color, a
 * timestamp, cached 3D and 2D bounds, and draw and marked flags. Faces are added through the
 * inherited list. RebuildBuffers then turns every face into three colored vertices and uploads
 * them through the GeometryManager into the slot. SetColor and Transform push later changes into
 * that same slot. Attach must come first, because every upload goes through the manager field.
 * Read and Write exchange the color, timestamp and faces as keyed records that end with a
 * terminator key.
 */
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Count is the face count, and it sizes every vertex array at three vertices per face.
    /// </summary>
    public class RenderBatch : List<MeshFace>
    {
        /// <summary>
        /// Stays null until Attach; Reset and UpdateBuffer check for null, but RebuildBuffers and
        /// UpdateColor do not.
        /// </summary>
        GeometryManager manager;
        BufferPool pool;
        /// <summary>
        /// An Offset greater than zero is what UpdateColor, UpdateBuffer and UploadVertices take to
        /// mean vertices have been uploaded.
        /// </summary>
        BufferSlot slot;

        Color color = PlotSeries.PickColor(994, 1013);

        Rect3D bounds = PageSelectionWindow.GetEmptyBounds(344, 304);

        Rect bounds2D = PointCloudReader.CreateEmptyRect(395, 470);

        /// <summary>
        /// Set from the current ticks when the batch is constructed; Read can overwrite it.
        /// </summary>
        long timestamp = LayoutBase.CurrentTicks();
        bool drawEnabled = true;

        /// <summary>
        /// Runs Bootstrap.Initialize once, before the type is first used.
        /// </summary>
        static RenderBatch()
        {
            Bootstrap.Initialize();
        }

        public Color Color()
        {
            return color;
        }
        public void SetColor(Color value)
        {
            // When the colors do not differ, it returns here, so an unchanged color causes no call
            // to the manager.
            if (!Validator.ColorsDiffer(color, value, 222, 193)) return;
            color = value;
            UpdateColor();
        }
        public long Timestamp()
        {
            return timestamp;
        }
        public void SetDrawEnabled(bool value)
        {
            drawEnabled = value;
        }
        bool marked = false;
        public void SetMarked(bool value)
        {
            marked = value;
        }
        // A filled, visible batch is drawn as triangles (drawEnabled); the texture flag is the marked flag.
        public void SetFilled(bool value)
        {
            SetDrawEnabled(value);
        }
        public void SetVisible(bool value)
        {
            SetDrawEnabled(value);
        }
        public void SetTextured(bool value)
        {
            SetMarked(value);
        }

        /// <summary>
        /// Reset runs while the old manager is still stored, so the old segment is released through
        /// the manager that owns it before the fields are replaced.
        /// </summary>
        public void Attach(GeometryManager manager, BufferPool pool)
        {
            Reset();
            slot.Reset();
            this.manager = manager;
            this.pool = pool;
        }
        public void Initialize(GeometryManager manager, BufferPool pool)
        {
            Attach(manager, pool);
        }

        public void ApplyColor(Color value)
        {
            SetColor(value);
        }

        /// <summary>
        /// Releases the segment when a manager is attached and clears the cached bounds, so the
        /// next ComputeBounds recomputes them.
        /// </summary>
        public void Reset()
        {
            if (manager != null)
            {
                manager.ReleaseSegment(slot);
            }
            bounds = PageSelectionWindow.GetEmptyBounds(338, 314);
            bounds2D = Rect.Empty;
        }

        /// <summary>
        /// Copies color, bounds, flags and deep clones of the faces. Manager, pool and slot are not
        /// copied, so the copy must be attached before it can upload. Its timestamp comes from its
        /// own construction.
        /// </summary>
        public RenderBatch Clone()
        {
            RenderBatch copy = new RenderBatch();

            copy.color = color;
            copy.bounds = bounds;
            copy.bounds2D = bounds2D;
            copy.drawEnabled = drawEnabled;
            copy.marked = this.marked;

            foreach (MeshFace face in this)
            {
                copy.Add(face.Clone());
            }
            return copy;
        }

        /// <summary>
        /// Calls UpdateNormal on each face and touches no buffer state.
        /// </summary>
        public void ReleaseItems()
        {
            foreach (MeshFace face in this)
            {
                face.UpdateNormal();
            }
        }
        void UpdateColor()
        {
            if(slot.Offset>0)manager.SetColor(slot,color);
        }
        /// <summary>
        /// Does nothing for an empty list. When the slot's Offset differs from Count * 3 (for
        /// example 4 faces need 12 vertices), the old segment is released and one of exact size is
        /// created. Otherwise the same-size data is rewritten in place.
        /// </summary>
        public void RebuildBuffers()
        {
            if (Count > 0)
            {
                if (slot.Offset != Count * 3)
                {
                    Reset(); int index = 0; ColoredSegment[] vertices = new ColoredSegment[Count * 3];

                    for (int i = 0; i < Count; i++)
                    {
                        // Each face adds its A, B and C vertices in that order, all carrying the
                        // face Anchor and the batch color, so face i occupies vertices 3i to 3i+2.
                        vertices[index++] = new ColoredSegment(this[i].VertexA, this[i].Anchor, color);
                        vertices[index++] = new ColoredSegment(this[i].VertexB, this[i].Anchor, color);
                        vertices[index++] = new ColoredSegment(this[i].VertexC, this[i].Anchor, color);
                    }
                    if (vertices.Length > 1)
                    {
                        slot = this.manager.CreateTextureSegment(vertices.Length, this.manager.Device().VertexFormat(), true);
                        this.manager.UploadData<ColoredSegment>(slot, vertices);
                    }
                }
                else
                {
                    int index = 0; ColoredSegment[] vertices = new ColoredSegment[Count * 3];

                    for (int i = 0; i < Count; i++)
                    {
                        vertices[index++] = new ColoredSegment(this[i].VertexA, this[i].Anchor, color);
                        vertices[index++] = new ColoredSegment(this[i].VertexB, this[i].Anchor, color);
                        vertices[index++] = new ColoredSegment(this[i].VertexC, this[i].Anchor, color);
                    }
                    this.manager.UploadNonEmpty<ColoredSegment>(slot, vertices);
                }
            }
        }

        /// <summary>
        /// Sets triangle topology only when a manager is attached, drawing is enabled and the slot
        /// holds data.
        /// </summary>
        public void UpdateBuffer()
        {
            if (manager != null)
            {
                if (drawEnabled)
                {
                    if (slot.Offset > 0) manager.SetTopology(slot, manager.Device().TriangleTopology());
                }
            }
        }

        /// <summary>
        /// An empty list returns a zero-size box at the origin without caching it. Otherwise the
        /// bounds are computed once and reused until Reset, ResetBounds or Transform clears them.
        /// </summary>
        public Rect3D ComputeBounds()
        {
            if (Count == 0)
            {
                return new Rect3D();
            }
            else if (LayoutHelper.IsEmpty(ref bounds, 504, 397))
            {
                // Seeds the box with the first face and unions in the rest. Faces spanning x 0..1
                // and x 2..3 give x 0..3.
                bounds = this[0].ComputeBounds3D(); for (int i = 1; i < Count; i++)TrueTypeInterop.UnionInto(ref bounds, this[i].ComputeBounds3D(), 222, 149);
            }
            return bounds;
        }
        public void ResetBounds()
        {
            bounds2D = PointCloudReader.CreateEmptyRect(969, 916);
            bounds = Rect3D.Empty;
        }
        /// <summary>
        /// Rewrites the existing segment without reallocating it, so the face count must still
        /// match the size RebuildBuffers allocated.
        /// </summary>
        void UploadVertices()
        {
            if (slot.Offset > 0)
            {
                int index = 0; ColoredSegment[] vertices = new ColoredSegment[Count * 3];

                for (int i = 0; i < Count; i++)
                {
                    vertices[index++] = new ColoredSegment(this[i].VertexA, this[i].Anchor, color);
                    vertices[index++] = new ColoredSegment(this[i].VertexB, this[i].Anchor, color);
                    vertices[index++] = new ColoredSegment(this[i].VertexC, this[i].Anchor, color);
                }
                this.manager.UploadNonEmpty<ColoredSegment>(slot, vertices);
            }
        }

        /// <summary>
        /// Moves every face, clears both bounds caches, and re-uploads when attached so the GPU
        /// copy matches.
        /// </summary>
        public void Transform(Matrix3D matrix)
        {
            foreach (MeshFace face in this) face.Transform(matrix);
            this.bounds = PageSelectionWindow.GetEmptyBounds(598, 574);
            this.bounds2D = PointCloudReader.CreateEmptyRect(648, 725);
            if (this.manager != null) this.UploadVertices();
        }

        /// <summary>
        /// Reads keyed records until the terminator key. Null keys are skipped. A key matching none
        /// of the three known keys is passed over without reading any payload. Faces are appended
        /// to the existing list rather than replacing it.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            string key = Position3D.ReadText(reader, 833, 837);
            while (key != StringDecoder.DecodeString5(1122166577))
            {
                if (key != null)
                {
                    if (MeshBuilder.StringEquals(key, StringDecoder.ResolveString3(1195819540), 1018, 977))
                    {
                        this.color = PointSerializer.ReadColor(reader);
                    }
                    else if (MeshBuilder.StringEquals(key, StringDecoder.DecodeString3(1419167239), 525, 550))
                    {
                        this.timestamp = reader.ReadInt64();
                    }
                    else if (MeshBuilder.StringEquals(key, StringDecoder.DecodeString5(1122166576), 617, 578))
                    {
                        // A count of zero or less adds no faces.
                        int count = SmoothingFilter.ReadInt(reader, 534, 628);
                        for (int i = 0; i < count; i++)
                        {
                            MeshFace face = new MeshFace();
                            face.Read(reader);
                            Add(face);
                        }
                    }
                }
                // Later keys are read with ReadString, while the first key comes from
                // Position3D.ReadText.
                key = reader.ReadString();
            }
        }

        /// <summary>
        /// Writes color, timestamp and face count in that order, then each face, then the
        /// terminator key that ends the loop in Read.
        /// </summary>
        public void Write(BinaryWriter writer)
        { 
            PointSerializer.WriteColor(writer, StringDecoder.DecryptString(65597209), this.color);
            PointSerializer.WriteLong(writer, StringDecoder.DecodeString4(877434110), this.timestamp);
            PointSerializer.WriteInt(writer, StringDecoder.ResolveString(1296866945), Count);
            foreach (MeshFace face in this)
            {
                face.Write(writer);
            }
            PageSettings2.WriteString(writer, StringDecoder.DecryptString(65597254), 624, 572);
        }

        /// <summary>
        /// Each static helper from here on forwards to a single WPF or SlimDX member and ignores
        /// both tag arguments.
        /// </summary>
        internal static double Dot(Vector3D first, Vector3D second, int tag1, int tag2)
        {
            return Vector3D.DotProduct(first, second);
        }

        internal static void RotateMatrix(ref Matrix3D matrix, Quaternion rotation, int tag1, int tag2)
        {
            matrix.Rotate(rotation);
        }

        internal static double GetRightEdge(ref Rect rect, int tag1, int tag2)
        {
            return rect.Right;
        }

        internal static Brush GetBackground(Control control, int tag1, int tag2)
        {
            return control.Background;
        }

        internal static SlimDX.Result BeginSprite(SlimDX.Direct3D9.Sprite sprite, SlimDX.Direct3D9.SpriteFlags flags, int tag1, int tag2)
        {
            return sprite.Begin(flags);
        }

        internal static void SetBackBufferWidth(SlimDX.Direct3D9.PresentParameters parameters, int width, int tag1, int tag2)
        {
            parameters.BackBufferWidth = width;
        }
    }
}
