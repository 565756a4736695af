/*
 * Draws one shared circle of points at each trail position, keeping the circle the same size
 * whatever the view zoom. Draw rebuilds the mesh whenever the view zoom has changed since the last
 * build, then places it at each point with its own pushed matrix. Nothing is drawn while the
 * renderer is inactive.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class TrailRenderer2 : IDisposable
    {
        private List<Point3D> points = new List<Point3D>();
        private VertexBufferManager manager;
        private ResourceHandle handle;
        private double zoom;
        private Color color;
        private bool isActive = false;

        public void SetIsActive(bool value)
        {
            isActive = value;
        }

        public TrailRenderer2(VertexBufferManager manager)
        {
            this.manager = manager;
            zoom = 1;
            color = BufferBase.ResolveNamedColor(270, 364);
            Rebuild();
        }

        public void Dispose()
        {
            manager.RemoveMesh(handle);
        }

        /// <summary>
        /// Leaving out the second argument deactivates the renderer, so callers must pass true to
        /// keep the trail drawn.
        /// </summary>
        public void UpdatePoints(List<Point3D> points, bool isActive = false)
        {
            this.points = points;
            this.isActive = isActive;
        }

        public void Draw()
        {
            if (!isActive)
                return;

            // zoom holds the value read during the last build, so this rebuilds only after the
            // view zoom changes.
            if (zoom != manager.Context.View().GetZoom())
                Rebuild();

            foreach (Point3D point in points)
            {
                manager.Context.PushMatrix();
                manager.Context.LoadIdentity();
                manager.Context.Translate(point);

                manager.Context.Translate(manager.Context.GetView().Origin3D);
                // The mesh radius is 10 / zoom, so this scale always yields radius 10; at zoom 2,
                // radius 5 scaled by 2 gives 10.
                manager.Context.Scale(zoom, zoom, 0);
                manager.Context.ApplyMatrix();

                manager.SetIndexRange(handle, manager.Context.CurrentMatrixIndex());

                manager.Context.PopMatrix();
            }
        }

        private void Rebuild()
        {
            // Removes the previous mesh before its handle is replaced.
            Dispose();

            ColoredVertex[] vertices = BuildVertices();

            handle = manager.CreatePointMesh(vertices.Length, manager.Context.PointStyle(), false);
            manager.SetVertexData<ColoredVertex>(handle, vertices);
        }

        private ColoredVertex[] BuildVertices()
        {
            ColoredVertex[] result;

            zoom = manager.Context.View().GetZoom();

            double radius = 10 / zoom;
            List<double[]> circle = Tolerances.GetCirclePoints(0d, 0d, radius, 0.5);

            result = new ColoredVertex[circle.Count];

            for (int i = 0; i < circle.Count; i++)
                result[i] = new ColoredVertex(new Point3D(circle[i][0], circle[i][1], 0), color);

            return result;
        }

    }
}
