/*
 * Turns a list of triangles into a GPU vertex buffer and draws it. Callers fill the list returned
 * by GetTriangles, call Initialize, then Build. Build packs three vertices per triangle, in a
 * colored layout when no image asset is set or a textured layout when one is, and uploads them
 * through the BufferManager. Draw renders only while a built buffer exists. ApplyTransform
 * rewrites the triangle data in place and then releases the buffer, so Build must run again before
 * anything is drawn.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using SlimDX;
using SlimDX.Direct3D9;
using System.Windows.Media.Media3D;
using System.Windows;

namespace Geometry
{
    public class BufferMeshBuilder : IDisposable
    {
        /// <summary>
        /// Owns the vertex buffer's lifetime: it allocates, uploads, binds and releases the buffer
        /// for this builder.
        /// </summary>
        protected BufferManager device;
        /// <summary>
        /// Read from the manager once, in the constructor; it supplies the SourceBlend value used
        /// when allocating and the AddressU value used when drawing.
        /// </summary>
        protected SceneRenderer format;
        protected List<GeometryBuffer2> triangles;
        protected BufferSlice vertexBuffer;
        /// <summary>
        /// True from the end of a Build until the next Release; Draw checks it so nothing is
        /// submitted without a buffer.
        /// </summary>
        protected bool isBuilt;
        /// <summary>
        /// Set by Initialize; Build throws while it is false, so Initialize must come first.
        /// </summary>
        protected bool isInitialized;
        protected Color color;
        /// <summary>
        /// Selects the vertex layout: null means per-vertex color from the color field, non-null
        /// means texture coordinates, with this asset wrapping the draw call.
        /// </summary>
        protected ImageAsset effect;
        protected List<Point3D> positions;
        protected List<Point3D> normals;
        protected List<System.Windows.Point> texCoords;

        #region ------------------------------------------------- Properties

        public List<GeometryBuffer2> GetTriangles()
        {
            return triangles;
        }
        public void SetColor(Color value)
        {
            color = value;
        }
        #endregion

        public BufferMeshBuilder(BufferManager manager)
        {
            this.device = manager;
            this.format = manager.Device2();
            this.InitializeLists();
        }
        private void InitializeLists()
        {
            this.triangles = new List<GeometryBuffer2>();
            this.positions = new List<Point3D>();
            this.normals = new List<Point3D>();
            this.texCoords = new List<System.Windows.Point>();
        }
        public void Dispose()
        {
            this.Release();
        }
        public virtual void Initialize()
        {
            this.isInitialized = true;
        }
        /// <summary>
        /// Frees the previous buffer before allocating a new one, so repeated builds don't hold
        /// two. The vertex count is the triangle count times three: 4 triangles give 12 vertices,
        /// written at indices 0 through 11. The checked multiply throws OverflowException instead
        /// of wrapping when the count is huge.
        /// </summary>
        public virtual void Build()
        {
            if (!this.isInitialized)
            {
                throw new Exception(StringDecoder.DecryptString2(920046637));
            }
            this.device.ReleaseMesh(this.vertexBuffer);
            if (this.effect == null)
            {
                // The color is converted once and shared by every vertex, so the mesh comes out a
                // single flat color.
                int argb = RectComparer.ToArgb(this.color);
                this.vertexBuffer = this.device.AllocateSharedMesh(checked(this.triangles.Count * 3), this.format.SourceBlend, false);
                int index = 0;
                var vertices = new Face2[checked(this.triangles.Count * 3)];
                using (List<GeometryBuffer2>.Enumerator enumerator = this.triangles.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        GeometryBuffer2 current = enumerator.Current;
                        // Corner1 to Corner3 are positions and Corner4 to Corner6 are their
                        // matching normals, paired by index; ApplyTransform treats them the same
                        // way.
                        vertices[index++] = new Face2(current.Corner1, current.Corner4, argb);
                        vertices[index++] = new Face2(current.Corner2, current.Corner5, argb);
                        vertices[index++] = new Face2(current.Corner3, current.Corner6, argb);
                    }
                }
                this.device.UploadData<Face2>(this.vertexBuffer, vertices);
            }
            else
            {
                // The textured path uses a static allocation instead of a shared one, and each
                // vertex carries its corner's texture coordinate in place of a color.
                this.vertexBuffer = this.device.AllocateStaticMesh(checked(this.triangles.Count * 3), this.format.SourceBlend, false);
                int index = 0;
                var vertices = new Triangle2[checked(this.triangles.Count * 3)];
                using (List<GeometryBuffer2>.Enumerator enumerator2 = this.triangles.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        GeometryBuffer2 current2 = enumerator2.Current;
                        vertices[index++] = new Triangle2(current2.Corner1, current2.Corner4, current2.TexCoordA);
                        vertices[index++] = new Triangle2(current2.Corner2, current2.Corner5, current2.TexCoordB);
                        vertices[index++] = new Triangle2(current2.Corner3, current2.Corner6, current2.TexCoordC);
                    }
                }
                this.device.UploadData<Triangle2>(this.vertexBuffer, vertices);
            }
            this.isBuilt = true;
        }
        /// <summary>
        /// Also runs from Dispose and at the end of ApplyTransform; after it, Draw does nothing
        /// until Build runs again.
        /// </summary>
        protected virtual void Release()
        {
            this.device.ReleaseMesh(this.vertexBuffer);
            this.isBuilt = false;
        }
        protected virtual void OnReset()
        {
        }
        /// <summary>
        /// Returns the cross product of (second - first) and (third - first), not normalized, so
        /// its length is twice the triangle's area. Example: first (0,0,0), second (1,0,0), third
        /// (0,1,0) give edges (1,0,0) and (0,1,0), and the result is (0,0,1). Collinear points give
        /// the zero vector.
        /// </summary>
        protected SlimDX.Vector3 ComputeNormal(SlimDX.Vector3 first, SlimDX.Vector3 second, SlimDX.Vector3 third)
        {
            Vector3 vector = SubtractVectors(second, first, 350, 282);
            Vector3 vector2 = SubtractVectors(third, first, 225, 165);
            float x = vector.Y * vector2.Z - vector.Z * vector2.Y;
            float y = vector.Z * vector2.X - vector.X * vector2.Z;
            float z = vector.X * vector2.Y - vector.Y * vector2.X;
            return new Vector3(x, y, z);
        }
        public void Draw()
        {
            if (this.isBuilt)
            {
                this.DrawGeometry();
            }
        }
        protected virtual void DrawGeometry()
        {
            // The asset's Draw(0) and Erase(0) calls bracket the buffer submission. The colored
            // path skips both.
            if (this.effect != null)
            {
                this.effect.Draw(0);
            }
            this.device.SetIndexData(this.vertexBuffer, this.format.AddressU);
            if (this.effect != null)
            {
                this.effect.Erase(0);
            }
        }
        protected SlimDX.Vector3 TransformPosition(SlimDX.Vector3 position, SlimDX.Matrix transform)
        {
            // Only X, Y and Z of the transformed result are kept.
            var vector = FilePathEditor.TransformVector(position, transform, 205, 153);
            return new Vector3(vector.X, vector.Y, vector.Z);
        }
        protected SlimDX.Vector3 ToVector3(System.Windows.Media.Media3D.Point3D point)
        {
            // Narrows each double coordinate to float, so any precision beyond float is lost.
            return new Vector3((float)ScriptPanel2.ReadPointX(ref point, 541, 568), (float)PropertyEditorWindow.ReadPointY(ref point, 1005, 989), (float)point.Z);
        }
        protected SlimDX.Vector2 ToVector2(System.Windows.Point point)
        {
            return new SlimDX.Vector2((float)PairedItemCollection.GetX(ref point, 631, 552), (float)MarkerComparer.GetCoordinate(ref point, 727, 759));
        }
        /// <summary>
        /// Copies the sixteen entries of the WPF matrix into a SlimDX matrix, then transforms every
        /// triangle in place. Positions get the full transform. Normals go through TransformNormal
        /// instead.
        /// </summary>
        public void ApplyTransform(System.Windows.Media.Media3D.Matrix3D transform)
        {
            SlimDX.Matrix matrix = default(SlimDX.Matrix);
            matrix.M11 = (float)RenderSurface.SelectMatrixComponent(ref transform, 276, 294);
            matrix.M12 = (float)ExportOptions.GetMatrixComponent(ref transform, 661, 710);
            matrix.M13 = (float)ControlHelpers.GetM13(ref transform, 315, 318);
            matrix.M14 = (float)MatrixReader.ReadComponent(ref transform, 44, 42);
            matrix.M21 = (float)MeasureRecord.PickMatrixValue(ref transform, 27, 80);
            matrix.M22 = (float)ValueCell.ReadM22(ref transform, 821, 845);
            matrix.M23 = (float)TextRendererBase.GetMatrixComponent(ref transform, 660, 669);
            matrix.M24 = (float)ExportOptions.GetMatrixComponent(ref transform, 527, 603);
            matrix.M31 = (float)TextRendererBase.GetMatrixComponent(ref transform, 237, 231);
            matrix.M32 = (float)RenderSurface.SelectMatrixComponent(ref transform, 960, 1011);
            matrix.M33 = (float)PathBuilder4.GetM33(ref transform, 151, 152);
            matrix.M34 = (float)TextRendererBase.GetMatrixComponent(ref transform, 109, 102);
            matrix.M41 = (float)TextRendererBase.GetMatrixComponent(ref transform, 651, 647);
            matrix.M42 = (float)MatrixReader.ReadComponent(ref transform, 192, 199);
            matrix.M43 = (float)MatrixReader.ReadComponent(ref transform, 389, 397);
            matrix.M44 = (float)MeasureRecord.PickMatrixValue(ref transform, 86, 26);
            using (List<GeometryBuffer2>.Enumerator enumerator = this.triangles.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    GeometryBuffer2 current = enumerator.Current;
                    current.Corner1 = this.TransformPosition(current.Corner1, matrix);
                    current.Corner2 = this.TransformPosition(current.Corner2, matrix);
                    current.Corner3 = this.TransformPosition(current.Corner3, matrix);
                    // TransformNormal ignores the translation row, and the results are
                    // renormalized because any scaling in the matrix changes a normal's length.
                    current.Corner4 = Vector3.TransformNormal(current.Corner4, matrix);
                    current.Corner5 = Vector3.TransformNormal(current.Corner5, matrix);
                    current.Corner6 = Vector3.TransformNormal(current.Corner6, matrix);
                    current.Corner4.Normalize();
                    current.Corner5.Normalize();
                    current.Corner6.Normalize();
                }
            }
            // The uploaded vertices no longer match the triangles, so the buffer is dropped; call
            // Build to see the transformed mesh.
            this.Release();
        }

        /// <summary>
        /// SlimDX uses row vectors, so this product applies left first, then right.
        /// </summary>
        internal static SlimDX.Matrix MultiplyMatrix(SlimDX.Matrix left, SlimDX.Matrix right, int key1, int key2)
        {
            return left * right;
        }

        internal static float GetLineWidth(Line line, int key1, int key2)
        {
            return line.Width;
        }

        internal static Vector3 SubtractVectors(Vector3 left, Vector3 right, int key1, int key2)
        {
            return Vector3.Subtract(left, right);
        }

        /// <summary>
        /// Returns the effective value of the dependency property on the target object.
        /// </summary>
        internal static object GetPropertyValue(System.Windows.DependencyObject target, System.Windows.DependencyProperty property, int key1, int key2)
        {
            return target.GetValue(property);
        }
    }
}
