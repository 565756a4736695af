/*
 * Draws a circle mesh once per point in a list through a device reached from a BufferManager, and
 * rebuilds the mesh when the device's scale changes. The constructor builds the first mesh,
 * SetPoints supplies the points and the active flag, and Run draws only while active. Dispose
 * releases the current slice.
 */
using PdfSharp.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Media.Media3D;
namespace Geometry
{
    public class SpiralPlotter : System.IDisposable
    {
        /// <summary>
        /// SetPoints assigns the caller's list directly, so this list is shared with the caller and
        /// not copied.
        /// </summary>
        List<Point3D> points;
        BufferManager buffers;
        BufferSlice slice;
        /// <summary>
        /// Scale the current mesh was built at. Run compares it with the device's value to decide
        /// when to call Rebuild.
        /// </summary>
        double scale;
        System.Windows.Media.Color color;
        /// <summary>
        /// Starts false, so nothing draws until SetPoints or Active sets it.
        /// </summary>
        bool active;
        public bool Active
        {
            set
            {
                active = value;
            }
        }
        public SpiralPlotter(BufferManager manager)
        {
            this.points = new List<Point3D>();
            buffers = manager;
            scale = 1;
            color = OperationList.ႳႥ(896, 1023);
            this.Rebuild();
        }
        public void Dispose()
        {
            buffers.ReleaseMesh(slice);
        }
        public void SetPoints(List<Point3D> points, bool active = false)
        {
            this.points = points;
            this.active = active;
        }
        public void Run()
        {
            if (!active)
            {
                return;
            }

            // The radius is 10 / scale, so a new scale needs new vertices. For example, a scale of
            // 2 gives a radius of 5.
            if (scale != buffers.Device2().ႳႭႳ().ႤႼႤ())
            {
                this.Rebuild();
            }

            foreach (Point3D point in this.points)
            {
                buffers.Device2().ႳႭႨ();
                buffers.Device2().ႳႤႨ();
                buffers.Device2().ႤႠႳ(point);
                buffers.Device2().ႤႠႳ(buffers.Device2().ႳႭႳ().ႤႼႳ());
                buffers.Device2().ႤႷ(scale, scale, 0);
                buffers.Device2().ႳႳႤ();
                buffers.SetIndexData(slice, buffers.Device2().ႳႥႠ());
                buffers.Device2().ႳႰႤ();
            }
        }

        void Rebuild()
        {
            // Passes the previous slice to ReleaseMesh before allocating a new one. On the first
            // call, from the constructor, slice still holds its default value.
            Dispose();
            ColoredVertex[] vertices = this.BuildVertices();
            slice = buffers.AllocateMesh(vertices.Length, buffers.Device2().ႳႥႷ(), false);
            buffers.UploadData(slice, vertices);
        }
        ColoredVertex[] BuildVertices()
        {
            ColoredVertex[] vertices = default(ColoredVertex[]);
            int i = default(int);
            // Storing the scale here also updates the value that Run compares against.
            scale = buffers.Device2().ႳႭႳ().ႤႼႤ();
            double radius = 10 / scale;
            var samples = CurveGeometry.SampleArcCircle(0, 0, radius, 0.5);
            vertices = new ColoredVertex[samples.Count];
            for (i = 0; i < samples.Count; i++)
            {
                vertices[i] = new ColoredVertex(new Point3D(samples[i][0], samples[i][1], 0), color);
            }

            return vertices;
        }

        internal static string[] ReadLines(string path, int b, int c)
        {
            return File.ReadAllLines(path);
        }

        internal static Process StartProcess(string fileName, int b, int c)
        {
            return Process.Start(fileName);
        }

        internal static double PickMargin(ref System.Windows.Thickness thickness, int b, int c)
        {
            // Returns Left when c XOR b equals 63, for example b 0 and c 63. Otherwise it returns
            // Bottom.
            return (c ^ b) == 63 ? thickness.Left : thickness.Bottom;
        }

        internal static XGraphics CreateXGraphics(Graphics graphics, XSize size, int c, int d)
        {
            return XGraphicsGdi.FromGraphics(graphics, size);
        }
    }
}
