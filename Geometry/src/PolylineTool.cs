/*
 * Draws a live preview for a polyline tool and turns its collected points into a drawing item. The
 * points gathered in PointBuffer are shown as a point mesh held in Options. Each paint, once the
 * buffer has points, rebuilds that mesh with the current cursor point added as its last vertex.
 * QuerySegments copies the buffer into one finished polyline on the group's layer.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class PolylineTool : ToolPathBuilder
    {
        public PolylineTool(VertexBufferManager manager) : base(manager)
        {
            // Options starts as a two-vertex placeholder at the origin, so later RemoveMesh calls
            // have an existing mesh to drop.
            Options = manager.CreatePointMesh(2, manager.Context.GetVertexFormat(), false);
            manager.SetVertexData(Options, new ColoredVertex[]
            {
                new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(339, 289)),
                new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(403, 481))
            });
            Aborted = false;
            StepCounter = -1;
        }

        public override List<Point3D> GetPointSamples()
        {
            // The live list is returned, not a copy, so a caller that edits it changes the tool's
            // points.
            return this.PointBuffer;
        }

        public override EditRequestArgs GetResult()
        {
            return new EditRequestArgs() { Text = Localizer.Creator.GetString(StringDecoder.DecodeString4(1467998831)), IsRequested = true };
        }

        protected override void ResetStepCounter()
        {
            // The old mesh is removed before Options is reassigned; otherwise it would stay in the
            // manager with no reference left to it.
            this.Context.RemoveMesh(this.Options);
            this.Options = this.Context.CreatePointMesh(2, this.Context.Context.GetVertexFormat(), false);
            this.Context.SetVertexData(this.Options, new ColoredVertex[]
            {
                new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(942, 988)),
                new ColoredVertex(new Point3D(0, 0, 0), SubmitEventArgs.GetColor(299, 345))
            });
        }

        private void UpdateTrail(Point3D point, Color color)
        {
            this.Context.RemoveMesh(this.Options);
            // The mesh is recreated because its size grows with the buffer. With 3 buffered points
            // it holds 4 vertices, the last being the unconfirmed cursor point.
            this.Options = this.Context.CreatePointMesh(this.PointBuffer.Count + 1, this.Context.Context.GetVertexFormat(), false);
            ColoredVertex[] vertices = new ColoredVertex[this.PointBuffer.Count + 1];
            for (int i = 0; i < this.PointBuffer.Count; i++)
            {
                vertices[i] = new ColoredVertex(this.PointBuffer[i], color);
            }
            vertices[vertices.Length - 1] = new ColoredVertex(point, color);
            this.Context.SetVertexData(this.Options, vertices);
        }

        public override void PaintPoint(Point3D point, Color color, DrawingItem owner)
        {
            // Until a first point exists there is nothing to connect, so the current preview is
            // kept.
            if (this.PointBuffer.Count == 0)
            {
                return;
            }
            this.UpdateTrail(point, color);
            this.Context.SetIndexRange(this.Options, this.Context.Context.GetPointCount());
        }

        public override List<DrawingItem> QuerySegments(ShapeGroup2 group)
        {
            List<DrawingItem> result = new List<DrawingItem>();
            PolylineItem polyline = new PolylineItem(StringDecoder.DecodeString6(224054228), this.Context, true);
            // AddRange copies the Point3D values, so later buffer changes do not alter this item.
            polyline.Points.AddRange(this.PointBuffer);
            polyline.Color = group.GetTint();
            polyline.Finish();
            polyline.Layer = group;
            result.Add(polyline);
            return result;
        }
    }
}
