/*
 * Keeps a list of triangles, each holding three positions, three normals and three texture
 * coordinates, and turns them into a vertex buffer on the GeometryManager for drawing. Callers
 * fill the list returned by GetFaces, call Initialize, then RebuildBuffers, after which Render
 * draws the buffer. RebuildBuffers writes coloured vertices when no effect is set and textured
 * vertices otherwise, so colour and faces are fixed at build time. TransformGeometry moves the
 * triangles in place and releases the buffer, so Render draws nothing until RebuildBuffers runs
 * again.
 */
using SlimDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows;

namespace Geometry
{
    /// <summary>
    /// Builds and draws a triangle mesh.
    /// </summary>
    public partial class MeshBuilder : IDisposable
    {
        #region Protected member variables
        
        /// <summary>
        /// Owner of the vertex buffers: every create, upload, release and topology call in this
        /// class goes through it.
        /// </summary>
        protected GeometryManager device;
        /// <summary>
        /// Taken from device.Device() in the constructor; supplies the vertex format for new
        /// buffers and the topology for drawing.
        /// </summary>
        protected D3DViewportBase layout;
        protected List<GeometryBuffer2> faces;
        /// <summary>
        /// Handle of the current buffer, replaced on each rebuild after the previous one is
        /// released.
        /// </summary>
        protected BufferSlot bufferHandle;
        /// <summary>
        /// Set by RebuildBuffers and cleared by ReleaseBuffers; Render draws only while it is true.
        /// </summary>
        protected bool IsBuilt;
        /// <summary>
        /// Set by Initialize; RebuildBuffers throws while it is false.
        /// </summary>
        protected bool IsInitialized;
        protected System.Windows.Media.Color color;
        /// <summary>
        /// When null, RebuildBuffers writes flat-coloured vertices and DrawBuffers only sets the
        /// topology.
        /// </summary>
        protected ImageResource effect;
        protected List<Point3D> positions;
        protected List<Point3D> normals;
        protected List<Point> texCoords;
        
        #endregion

        #region Properties

        /// <summary>
        /// The triangles of the mesh.
        /// </summary>
        public List<GeometryBuffer2> GetFaces()
        {
            // Returns the list itself, so edits by the caller reach the buffer only at the next
            // RebuildBuffers.
            return faces;
        }

        /// <summary>
        /// Set the colour used when the mesh has no texture.
        /// </summary>
        public void SetColor(System.Windows.Media.Color value)
        {
            // The colour is packed into each vertex, so a change shows only after the next
            // RebuildBuffers.
            color = value;
        }

        #endregion

        #region Constructors, deconstructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public MeshBuilder(GeometryManager DX)
        {
            device = DX;
            layout = DX.Device();

            // Allocating the lists here means GetFaces returns an empty list, not null, before any
            // faces are added.
            initialise();
        }

        private void initialise()
        {
            faces = new List<GeometryBuffer2>();
            positions = new List<Point3D>();
            normals = new List<Point3D>();
            texCoords = new List<Point>();
        }

        /// <summary>
        /// Clean up.
        /// </summary>
        public void Dispose()
        {
            // Releasing the buffer is the whole cleanup; the triangle list is left as it is.
            ReleaseBuffers();
        }

        #endregion

        #region Prepare and complete geometry changes

        /// <summary>
        /// Mark the mesh as ready to have its buffers built.
        /// </summary>
        public virtual void Initialize()
        {
            // Only sets the flag; it must run before the first RebuildBuffers.
            IsInitialized = true;
        }

        /// <summary>
        /// Release the current buffer and fill a new one from the triangles.
        /// </summary>
        public virtual void RebuildBuffers()
        {
            if (IsInitialized)
            {
                // Releases the previous buffer before its handle is overwritten by the new one.
                device.ReleaseSegment(bufferHandle);

                // Vertices are not shared between triangles: each yields three, so 4 faces make a
                // 12-vertex buffer.
                int triangleCount = faces.Count;
                int index = 0;

                if (effect == null)
                {
                    // Packed once, since every vertex gets the same colour.
                    int argb = ColorConverter.ToArgb(color);
                    bufferHandle = device.CreateTextureSegment(triangleCount * 3, layout.VertexFormat(), false);

                    ColoredSegment[] currentVertices = new ColoredSegment[triangleCount * 3];

                    foreach (GeometryBuffer2 triangle in faces)
                    {
                        // Corner1 to Corner3 are positions and Corner4 to Corner6 their normals,
                        // paired by number.
                        currentVertices[index++] = new ColoredSegment(triangle.Corner1, triangle.Corner4, argb);
                        currentVertices[index++] = new ColoredSegment(triangle.Corner2, triangle.Corner5, argb);
                        currentVertices[index++] = new ColoredSegment(triangle.Corner3, triangle.Corner6, argb);
                    }

                    device.UploadData<ColoredSegment>(bufferHandle, currentVertices);
                }
                else
                {
                    // Textured path: each vertex also takes the texture coordinate of its corner.
                    bufferHandle = device.CreateColorSegment(triangleCount * 3, layout.VertexFormat(), false);

                    MeshVertex[] texturedVertices = new MeshVertex[triangleCount * 3];

                    foreach (GeometryBuffer2 triangle in faces)
                    {
                        texturedVertices[index++] = new MeshVertex(triangle.Corner1, triangle.Corner4, triangle.TexCoordA);
                        texturedVertices[index++] = new MeshVertex(triangle.Corner2, triangle.Corner5, triangle.TexCoordB);
                        texturedVertices[index++] = new MeshVertex(triangle.Corner3, triangle.Corner6, triangle.TexCoordC);
                    }

                    device.UploadData<MeshVertex>(bufferHandle, texturedVertices);
                }

                IsBuilt = true;
            }
            else
            {
                // Calling RebuildBuffers before Initialize throws instead of silently doing
                // nothing.
                throw new Exception(StringDecoder.DecodeString(1266591288));
            }
        }

        /// <summary>
        /// Release the vertex buffer.
        /// </summary>
        protected virtual void ReleaseBuffers()
        {
            device.ReleaseSegment(bufferHandle);
            // Clearing the flag stops Render from drawing a released handle.
            IsBuilt = false;
        }

        /// <summary>
        /// Hook for derived types.
        /// </summary>
        protected virtual void OnReleasing()
        {
        }

        #endregion

        #region Calculate

        /// <summary>
        /// Do a right hand vector cross product.
        /// </summary>
        protected Vector3 ComputeNormal(Vector3 C, Vector3 A, Vector3 B)
        {
            // Takes the cross product of the two edges leaving C, giving an unnormalised normal
            // whose length is twice the triangle's area. Example: C=(0,0,0), A=(1,0,0), B=(0,1,0)
            // gives edges (1,0,0) and (0,1,0), so x=0, y=0, z=1*1-0*0=1, the normal (0,0,1);
            // swapping A and B gives (0,0,-1).
            Vector3 A2 = A - C;
            Vector3 B2 = B - C;

            float x = (A2.Y * B2.Z) - (A2.Z * B2.Y);
            float y = (A2.Z * B2.X) - (A2.X * B2.Z);
            float z = (A2.X * B2.Y) - (A2.Y * B2.X);

            return new Vector3(x, y, z);
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Draw the object in 3D.
        /// </summary>
        public void Render()
        {
            // Nothing is drawn between a release or transform and the next RebuildBuffers.
            if (IsBuilt == true)
            {
                DrawBuffers();
            }
        }

        /// <summary>
        /// Draw the object in 3D.
        /// </summary>
        protected virtual void DrawBuffers()
        {
            if (effect != null)
            {
                // The effect is applied with index 0 around the topology call; without an effect
                // only the topology call runs.
                effect.Draw(0);
            }

            device.SetTopology(bufferHandle, layout.Topology());

            if (effect != null)
            {
                effect.DrawWithoutTexture(0);
            }
        }

        /// <summary>Transform a single point by a matrix.</summary>
        protected Vector3 TransformPoint(Vector3 point, SlimDX.Matrix matrix)
        {
            Vector4 newPoint = Vector3.Transform(point, matrix);

            // W is dropped without dividing by it, which matches the full transform while the
            // matrix's last column is (0,0,0,1), as for rotation, scale and translation.
            return new Vector3(newPoint.X, newPoint.Y, newPoint.Z);
        }

        /// <summary>
        /// Convert a Point3D into a Vector3.
        /// </summary>
        protected Vector3 ToVector3(Point3D point)
        {
            return new Vector3((float)point.X, (float)point.Y, (float)point.Z);
        }

        /// <summary>
        /// Convert a Point into a Vector2.
        /// </summary>
        protected Vector2 ToVector2(Point point)
        {
            return new Vector2((float)point.X, (float)point.Y);
        }

        /// <summary>
        /// Transform all triangles by the matrix 3D supplied.
        /// </summary>
        public void TransformGeometry(System.Windows.Media.Media3D.Matrix3D orientationMatrix)
        {
            // Copies element by element: both WPF and SlimDX use row vectors with translation in
            // the fourth row, which WPF names OffsetX to OffsetZ.
            SlimDX.Matrix matrix = new SlimDX.Matrix();
            matrix.M11 = (float)orientationMatrix.M11;
            matrix.M12 = (float)orientationMatrix.M12;
            matrix.M13 = (float)orientationMatrix.M13;
            matrix.M14 = (float)orientationMatrix.M14;
            matrix.M21 = (float)orientationMatrix.M21;
            matrix.M22 = (float)orientationMatrix.M22;
            matrix.M23 = (float)orientationMatrix.M23;
            matrix.M24 = (float)orientationMatrix.M24;
            matrix.M31 = (float)orientationMatrix.M31;
            matrix.M32 = (float)orientationMatrix.M32;
            matrix.M33 = (float)orientationMatrix.M33;
            matrix.M34 = (float)orientationMatrix.M34;
            matrix.M41 = (float)orientationMatrix.OffsetX;
            matrix.M42 = (float)orientationMatrix.OffsetY;
            matrix.M43 = (float)orientationMatrix.OffsetZ;
            matrix.M44 = (float)orientationMatrix.M44;

            // Normals go through the same matrix as positions, without its translation.
            foreach (GeometryBuffer2 triangle in faces)
            {
                // Transform everything, including normals.
                triangle.Corner1 = TransformPoint(triangle.Corner1, matrix);
                triangle.Corner2 = TransformPoint(triangle.Corner2, matrix); 
                triangle.Corner3 = TransformPoint(triangle.Corner3, matrix);
                triangle.Corner4 = Vector3.TransformNormal(triangle.Corner4, matrix);
                triangle.Corner5 = Vector3.TransformNormal(triangle.Corner5, matrix);
                triangle.Corner6 = Vector3.TransformNormal(triangle.Corner6, matrix);
                // Renormalised because scaling in the matrix changes normal lengths; a uniform
                // scale of 2 turns a unit normal into one of length 2.
                triangle.Corner4.Normalize();
                triangle.Corner5.Normalize();
                triangle.Corner6.Normalize();
            }

            // The buffer still holds the old positions, so it is released and Render draws nothing
            // until RebuildBuffers uploads the moved triangles.
            ReleaseBuffers();
        }

        #endregion

        internal static SlimDX.Matrix MultiplyMatrix(SlimDX.Matrix left, SlimDX.Matrix right, int key1, int key2)
        {
            // With SlimDX row vectors the product applies left first, then right.
            return left * right;
        }
    }
}
