using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SlimDX;

namespace Geometry
{
    /// <summary>
    /// Base of the solid mesh builders (cube, cylinder, sphere). A builder fills Positions (and
    /// TextureCoords when it has an Effect), turns them into triangles in Faces in its MarkDirty
    /// and then calls this MarkDirty, which uploads the triangles as one mesh in the builder's
    /// colour: corners 1 to 3 of a face are its positions, corners 4 to 6 their normals.
    /// </summary>
    public class MeshBuilder3 : IDisposable
    {
        protected VertexBufferManager manager;

        protected List<GeometryBundle> Faces = new List<GeometryBundle>();

        protected List<Point3D> Positions = new List<Point3D>();

        protected List<Point3D> Normals = new List<Point3D>();

        protected List<Point> TextureCoords = new List<Point>();

        protected ImageResource Effect;

        protected System.Windows.Media.Color color = Colors.Gray;

        private ResourceHandle mesh;

        private bool hasMesh;

        public MeshBuilder3(VertexBufferManager manager)
        {
            this.manager = manager;
        }

        public List<GeometryBundle> GetFaces()
        {
            return this.Faces;
        }

        public void SetColor(System.Windows.Media.Color value)
        {
            this.color = value;
        }

        /// <summary>
        /// Uploads the current faces, replacing the mesh made before.
        /// </summary>
        public virtual void MarkDirty()
        {
            this.ReleaseMesh();
            int argb = ColorPacker.ToInt(this.color);
            Vertex[] vertices = new Vertex[this.Faces.Count * 3];
            int index = 0;
            foreach (GeometryBundle face in this.Faces)
            {
                vertices[index++] = MakeVertex(face.Corner1, face.Corner4, face.UvA, argb);
                vertices[index++] = MakeVertex(face.Corner2, face.Corner5, face.UvB, argb);
                vertices[index++] = MakeVertex(face.Corner3, face.Corner6, face.UvC, argb);
            }
            this.mesh = this.manager.CreateTriangleMesh(vertices.Length, 0, true);
            this.manager.SetVertexData(this.mesh, vertices);
            this.hasMesh = true;
        }

        private static Vertex MakeVertex(Vector3 position, Vector3 normal, Vector2 uv, int argb)
        {
            return new Vertex(position.X, position.Y, position.Z, normal.X, normal.Y, normal.Z, uv.X, uv.Y, argb);
        }

        /// <summary>
        /// Hook called before the faces are built, so a builder can prepare its positions.
        /// </summary>
        protected virtual void OnLoaded()
        {
        }

        public void Refresh()
        {
            this.MarkDirty();
        }

        public void Dispose()
        {
            this.ReleaseMesh();
        }

        private void ReleaseMesh()
        {
            if (this.hasMesh)
            {
                this.manager.RemoveMesh(this.mesh);
                this.hasMesh = false;
            }
        }

        protected Vector3 ToVector3(Point3D point)
        {
            return new Vector3((float)point.X, (float)point.Y, (float)point.Z);
        }

        protected Vector2 ToVector2(Point point)
        {
            return new Vector2((float)point.X, (float)point.Y);
        }

        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static void SetCulture(Thread thread, CultureInfo culture, int key1, int key2)
        {
            thread.CurrentCulture = culture;
        }
    }
}
