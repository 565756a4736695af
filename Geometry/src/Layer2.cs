/*
 * Holds a list of facets and keeps them in step with a GPU buffer slice owned by an attached
 * BufferManager. The caller attaches a manager and factory with Attach, and RebuildVertices then
 * allocates and uploads three vertices per facet. ShapeColor, Transform and UpdateVertices later
 * rewrite the data in place, and Render only issues the draw while the slice is live. Bounds are
 * cached and cleared whenever geometry changes. Read and Write store the layer as tagged fields
 * followed by its facets.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
    /// <summary>
    /// Draws a scene 
    /// </summary>
    public partial class Layer2 : List<Facet>
    {
        /// <summary>
        /// Null until Attach is called; ClearBounds, Transform and Render check it before touching
        /// the buffer.
        /// </summary>
        private BufferManager  mCad;
        private BufferFactory  mGraphicsData;
        /// <summary>
        /// The slice's Start acts as the live flag: the colour update, UpdateVertices and Render do
        /// nothing while it is not positive.
        /// </summary>
        private BufferSlice    mGraphicsObject;
        private Color          mShapeColor;
        /// <summary>
        /// Cached bounds; GetBounds rebuilds the 3D box only when it is empty, so anything that
        /// moves facets must reset it.
        /// </summary>
        private Rect3D         mShape3D;
        private Rect           mShape2D;
        private long           mIdentifier;
        private bool           mVisible;
        private bool           mSelected;

        #region Properties

        /// <summary>
        /// Color of scene
        /// </summary>
        public Color ShapeColor
        {
            get { return mShapeColor; }
            set
            {
                // Comparing first avoids rewriting vertex colours when the same colour is assigned
                // again.
                if (mShapeColor != value)
                {
                    mShapeColor = value;
                    UpdateBuffersShapeColor();
                }
            }
        }
        public long Timestamp
        {
            get { return mIdentifier; }
        }
        public bool Visible
        {
            set { mVisible = value; }
        }
        public bool Selected
        {
            set { mSelected = value; }
        }

        #endregion

        public Layer2()
            : base()
        {
            mShapeColor = Marker.ResolveColor(189, 192);
            mShape3D = PririTra.Script.Circle.GetEmptyBounds(928, 920);
            mShape2D = Layer3.ComputeBounds(753, 705);
            // Each new instance takes a fresh identifier, including the copy made by Clone.
            mIdentifier = CadObject.NextIdentifier();
            mVisible = true;
            mSelected = false;
        }
        /// <summary>
        /// Attach the scene to a buffer manager and a buffer factory.
        /// </summary>
        /// <param name="C"></param>
        /// <param name="GD"></param>
        public void Attach(BufferManager C, BufferFactory GD)
        {
            // ClearBounds uses the old manager to release the old slice before the reference is
            // replaced.
            this.ClearBounds();
            mGraphicsObject.Reset();
            mCad = C;
            mGraphicsData = GD;
        }
        /// <summary>
        /// Release the buffer and clear the bounds
        /// </summary>
        public void ClearBounds()
        {
            if (mCad != null)
            {
                mCad.ReleaseMesh(mGraphicsObject);
            }
            mShape3D = PririTra.Script.Circle.GetEmptyBounds(749, 725);
            mShape2D = Rect.Empty;
        }
        public Layer2 Clone()
        {
            // The copy gets a new identifier and no manager or slice, so it must be attached and
            // rebuilt before it can render; Facet.Clone copies the facets themselves rather than
            // sharing them.
            Layer2 copy = new Layer2();
            copy.mShapeColor = mShapeColor;
            copy.mShape3D = mShape3D;
            copy.mShape2D = mShape2D;
            copy.mVisible = mVisible;
            copy.mSelected = mSelected;
            foreach (Facet f in this)
            {
                copy.Add(f.Clone());
            }
            return copy;
        }
        public void Invalidate()
        {
            foreach (Facet f in this)
                f.ComputeReference();
        }
        private void UpdateBuffersShapeColor()
        {
            // Without a positive Start nothing has been uploaded yet, and the colour set here is
            // used at the next rebuild.
            if (mGraphicsObject.Start > 0)
            {
                mCad.SetVertexColor(mGraphicsObject, mShapeColor);
            }
        }
        /// <summary>
        /// Build the vertices of all facets and store them in the buffer
        /// </summary>
        public void RebuildVertices()
        {
            if (this.Count <= 0)
                return;
            // When the slice already holds Count * 3 vertices, its contents are overwritten in
            // place instead of reallocating it.
            if (mGraphicsObject.Start == this.Count * 3)
            {
                int index = 0;
                // Facet i fills entries 3i to 3i+2; with 4 facets the array has 12 entries and
                // facet 2 fills 6, 7 and 8.
                Face2[] indices = new Face2[this.Count * 3];
                for (int i = 0; i < this.Count; i++)
                {
                    indices[index++] = new Face2(this[i].GetVertexA(), this[i].GetReference(), mShapeColor);
                    indices[index++] = new Face2(this[i].GetVertexB(), this[i].GetReference(), mShapeColor);
                    indices[index++] = new Face2(this[i].GetVertexC(), this[i].GetReference(), mShapeColor);
                }
                mCad.UploadIndexData<Face2>(mGraphicsObject, indices);
                return;
            }
            // Releases any old slice so that its size can change, as when facets were added or
            // removed since the last build.
            this.ClearBounds();
            int vertexIndex = 0;
            Face2[] vertices = new Face2[this.Count * 3];
            for (int i = 0; i < this.Count; i++)
            {
                vertices[vertexIndex++] = new Face2(this[i].GetVertexA(), this[i].GetReference(), mShapeColor);
                vertices[vertexIndex++] = new Face2(this[i].GetVertexB(), this[i].GetReference(), mShapeColor);
                vertices[vertexIndex++] = new Face2(this[i].GetVertexC(), this[i].GetReference(), mShapeColor);
            }
            if (vertices.Length <= 1)
                return;
            // Vertex count, vertex format and a flag go to the manager, which returns the slice
            // kept in mGraphicsObject.
            mGraphicsObject = mCad.AllocateSharedMesh(vertices.Length, mCad.Device2().GetVertexFormat(), true);
            mCad.UploadData<Face2>(mGraphicsObject, vertices);
        }
        /// <summary>
        /// Draw this scene from its buffer
        /// </summary>
        public void Render()
        {
            if (mCad != null && mVisible && mGraphicsObject.Start > 0)
            {
                mCad.SetIndexData(mGraphicsObject, mCad.Device2().GetIndexFormat());
            }
        }
        /// <summary>
        /// Compute the 3D bounds of all facets when they are not known yet.
        /// </summary>
        public Rect3D GetBounds()
        {
            // An empty layer returns a default box and leaves the cache empty.
            if (this.Count == 0)
                return new Rect3D();
            if (mShape3D.IsEmpty)
            {
                // Starts from the first facet's box and unions the others into it; boxes
                // (0,0,0)-(1,1,1) and (2,0,0)-(3,1,1) give (0,0,0)-(3,1,1).
                this.mShape3D = this[0].ComputeBounds3D();
                for (int i = 1; i < this.Count; i++)
                {
                    this.mShape3D.Union(this[i].ComputeBounds3D());
                }
            }
            return mShape3D;
        }
        public void ResetAll()
        {
            mShape2D = Layer3.ComputeBounds(382, 334);
            mShape3D = PririTra.Script.Circle.GetEmptyBounds(214, 238);
            foreach (Facet f in this)
                f.Reset();
        }
        private void UpdateVertices()
        {
            // Only rewrites an existing slice and never allocates; the facet count must still
            // match the slice size.
            if (mGraphicsObject.Start <= 0)
                return;
            int index = 0;
            Face2[] vertices = new Face2[this.Count * 3];
            for (int i = 0; i < this.Count; i++)
            {
                vertices[index++] = new Face2(this[i].GetVertexA(), this[i].GetReference(), mShapeColor);
                vertices[index++] = new Face2(this[i].GetVertexB(), this[i].GetReference(), mShapeColor);
                vertices[index++] = new Face2(this[i].GetVertexC(), this[i].GetReference(), mShapeColor);
            }
            mCad.UploadIndexData<Face2>(mGraphicsObject, vertices);
        }

        #region InputOutputOperation with Binary Format

        public void Read(BinaryReader Reader)
        {
            string s;
            int numberOfFigures;
            Facet newFigure;
            s = Reader.ReadString();
            // Reads tag strings until the closing tag. A tag matching none of the three known tags
            // is passed over without reading any value after it.
            while (s != StringDecoder.ResolveCachedString(1265196994))
            {
                if (s == StringDecoder.DecodeString4(978986957))
                {
                    mShapeColor = BinaryExtensions.ReadColor(Reader);
                }
                else if (s == StringDecoder.DecodeString3(1596659286))
                {
                    // The identifier is read as a 64-bit value, matching how Write stores it through
                    // WriteNamedLong.
                    mIdentifier = Reader.ReadInt64();
                }
                else if (s == StringDecoder.ResolveCachedString(1265197005))
                {
                    // The facet count is followed directly by that many facets, in the order Write
                    // emits them; facets are appended to any already in the list.
                    numberOfFigures = Reader.ReadInt32();
                    for (int i = 0; i < numberOfFigures; i++)
                    {
                        newFigure = new Facet();
                        newFigure.Read(Reader);
                        this.Add(newFigure);
                    }
                }
                s = Reader.ReadString();
            }
        }

        public void Write(BinaryWriter Writer)
        {
            // Field order is colour, identifier, facet count, facets, then a closing tag, and Read
            // depends on the count coming right before the facets.
            BinaryExtensions.WriteNamedColor(Writer, StringDecoder.DecryptString(428062886), mShapeColor);
            BinaryExtensions.WriteNamedLong(Writer, StringDecoder.DecodeString2(417595632), mIdentifier);
            BinaryExtensions.WriteNamedInt(Writer, StringDecoder.DecodeString(1390533131), this.Count);
            foreach (Facet f in this)
            {
                f.Write(Writer);
            }
            Writer.Write(StringDecoder.DecryptString(428062913));
        }

        #endregion

        public void Transform(Matrix3D Matrix)
        {
            foreach (Facet f in this)
            {
                f.Transform(Matrix);
            }
            // Moved facets make the cached bounds stale, so they are cleared and GetBounds
            // recomputes them.
            mShape3D = PririTra.Script.Circle.GetEmptyBounds(967, 1023);
            mShape2D = Layer3.ComputeBounds(561, 513);
            // Vertices are re-uploaded only while attached; unattached layers pick up the new
            // positions at their next rebuild.
            if (mCad != null)
            {
                this.UpdateVertices();
            }
        }
    }
}
