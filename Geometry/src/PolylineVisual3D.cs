/*
 * Draws an in-progress polyline as a colored vertex mesh and turns its collected points into a
 * single path shape. The mesh handle in options belongs to this object: each rebuild releases the
 * old mesh before allocating a new one, and a reset returns it to a two-vertex placeholder.
 * Rendering a new point draws the stored points plus that point as a trailing preview vertex.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Windows.Media;

namespace Geometry
{
    public class PolylineVisual3D : PathRendererBase
    {
        static PolylineVisual3D()
        {
            StringDecoder.ႣႷ();
        }

        public PolylineVisual3D(BufferManager bufferManager)
            : base(bufferManager)
        {
            // Creates a two-vertex placeholder mesh at the origin, so a mesh handle exists before
            // any point is stored.
            options = bufferManager.AllocateMesh(2, bufferManager.Device2().ႳႥႷ(), false);
            bufferManager.UploadData<ColoredVertex>(options, new ColoredVertex[] { new ColoredVertex(new Point3D(), StrokeRenderer.SelectNamedColor(642, 689)), new ColoredVertex(new Point3D(), StrokeRenderer.SelectNamedColor(80, 99)) });

            isSealed = false;
            pointCount = -1;
        }
        public override List<Point3D> GetPath()
        {
            return points;
        }
        public override Hit FinishSegment()
        {
            Hit hit = new Hit();
            hit.Prompt = DocumentManager.Instance.Ⴄ(StringDecoder.DecodeString4(978986951));
            hit.Ⴃ = true;
            return hit;
        }
        protected override void ResetPointCount()
        {
            // Releases the current mesh before allocating the two-vertex placeholder, so options
            // does not keep pointing at a released mesh.
            this.context.ReleaseMesh(this.options);
            this.options = this.context.AllocateMesh(2, this.context.Device2().ႳႥႷ(), false);
            this.context.UploadData<ColoredVertex>(this.options, new ColoredVertex[] { new ColoredVertex(new Point3D(), StrokeRenderer.SelectNamedColor(363, 344)), new ColoredVertex(new Point3D(), StrokeRenderer.SelectNamedColor(65, 114)) });
        }
        private void RebuildVertices(Point3D point, Color color)
        {
            this.context.ReleaseMesh(this.options);
            // One extra slot holds the preview point: with 3 stored points the mesh gets 4
            // vertices, indices 0 to 2 for stored points and 3 for point, all in the same color.
            this.options = this.context.AllocateMesh(this.points.Count + 1, this.context.Device2().ႳႥႷ(), false);
            ColoredVertex[] vertices = new ColoredVertex[this.points.Count + 1];
            for (int i = 0; i < this.points.Count; i++)
            {
                vertices[i] = new ColoredVertex(this.points[i], color);
            }
            vertices[vertices.Length - 1] = new ColoredVertex(point, color);
            this.context.UploadData<ColoredVertex>(this.options, vertices);
        }
        public override void AddColoredPoint(Point3D point, Color color, PathNode owner)
        {
            // With no stored points there is nothing to connect the preview to, so the existing
            // mesh is left unchanged.
            if (this.points.Count == 0)
            {
                return;
            }
            this.RebuildVertices(point, color);
            this.context.SetIndexData(this.options, this.context.Device2().ႳႥႠ());
        }
        public override List<PathNode> SplitStroke(Layer3 layer)
        {
            List<PathNode> result = new List<PathNode>();
            PathShape shape = new PathShape(StringDecoder.ResolveCachedString(1265196957), this.context, true);
            // The shape gets a copy of the current points, takes the layer's fill color, and is
            // finished before being attached to the layer.
            shape.GetPointSet().AddRange(this.points);
            shape.SetFillColor(layer.FillColor);
            shape.Finish();
            shape.ApplyHostCanvas(layer);
            result.Add(shape);
            return result;
        }
        /// <summary>
        /// The two int arguments are ignored; this returns the plain LastIndexOf result, which is
        /// -1 when value is absent.
        /// </summary>
        internal static int LastIndexOfValue(string text, string value, int key1, int key2)
        {
            return text.LastIndexOf(value);
        }
        internal static bool StringEquals(string first, string second, int key1, int key2)
        {
            return first == second;
        }
        internal static void WriteElementStart(System.Xml.XmlWriter writer, string name, int key1, int key2)
        {
            writer.WriteStartElement(name);
        }
    }
}
