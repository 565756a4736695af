/*
 * Keeps a GPU mesh of colored vertices that draws a 3D path while it is being built. The
 * constructor and ResetPointCount both install a two-vertex placeholder mesh. Once points are
 * stored, AddColoredPoint rebuilds the mesh from them plus one trailing point. SplitStroke turns
 * the stored points into a finished DuctSegment. The mesh held in options belongs to this
 * instance, and every rebuild releases it before allocating a new one.
 */
using System.Windows.Media.Media3D;
using System.Collections.Generic;
using System.Windows.Media;

namespace Geometry
{
	public class PathSeries3D : PathRendererBase
	{
		public PathSeries3D(BufferManager manager) : base(manager)
		{
			options = manager.AllocateMesh(2, manager.Device2().GetVertexFormat(), false);
			var bufferManager = manager;
			var slice = options;
			var vertices = new ColoredVertex[2];
			vertices[0] = new ColoredVertex(new Point3D(), StrokeRenderer.SelectNamedColor(750, 733));
			vertices[1] = new ColoredVertex(new Point3D(), StrokeRenderer.SelectNamedColor(918, 933));
			bufferManager.UploadData(slice, vertices);
			isSealed = false;
			pointCount = -1;
		}

		public override List<Point3D> GetPath()
		{
			// Returns the live list rather than a copy, so callers see and can change the stored
			// points.
			return points;
		}

		public override Hit FinishSegment()
		{
			var hit = new Hit();
			// Only reports a handled hit with a message and leaves the points and mesh untouched.
			hit.Message = DocumentManager.Instance.GetString(StringDecoder.DecodeString4(978986951));
			hit.Handled = true;
			return hit;
		}

		protected override void ResetPointCount()
		{
			// Releases the current mesh first so that replacing it does not leave the old one
			// allocated.
			this.context.ReleaseMesh(this.options);
			this.options = this.context.AllocateMesh(2, this.context.Device2().GetVertexFormat(), false);

			var manager = this.context;
			var slice = this.options;
			var vertices = new ColoredVertex[2];
			vertices[0] = new ColoredVertex(new Point3D(), StrokeRenderer.SelectNamedColor(922, 937));
			vertices[1] = new ColoredVertex(new Point3D(), StrokeRenderer.SelectNamedColor(906, 953));
			manager.UploadData(slice, vertices);
		}

		private void RebuildVertices(Point3D point, Color color)
		{
			this.context.ReleaseMesh(this.options);
			// Allocates room for the stored points plus the new one, for example 3 points gives 4
			// vertices with the new point at index 3; checked throws instead of wrapping.
			this.options = this.context.AllocateMesh(checked(this.points.Count + 1), this.context.Device2().GetVertexFormat(), false);
			var vertices = new ColoredVertex[checked(this.points.Count + 1)];
			for (int num = 0; num < this.points.Count; num++)
			{
				// Every stored vertex takes the new point's color.
				vertices[num] = new ColoredVertex(this.points[num], color);
			}

			vertices[vertices.Length - 1] = new ColoredVertex(point, color);
			this.context.UploadData(this.options, vertices);
		}

		public override void AddColoredPoint(Point3D point, Color color, PathNode node)
		{
			// With no stored points the current mesh is left as it is.
			if (this.points.Count == 0)
			{
				return;
			}

			this.RebuildVertices(point, color);
			this.context.SetIndexData(this.options, this.context.Device2().GetIndexFormat());
		}

		public override List<PathNode> SplitStroke(Layer3 layer)
		{
			var list = new List<PathNode>();
			var segment = new DuctSegment(StringDecoder.ResolveCachedString(1265196957), this.context, true);
			// Point3D is a struct, so the segment receives copies of the point values.
			segment.GetPointSet().AddRange(this.points);
			segment.SetFillColor(layer.FillColor);
			segment.Finish();
			segment.ApplyHostCanvas(layer);
			list.Add(segment);
			return list;
		}

		static PathSeries3D()
		{
			StringDecoder.Initialize();
		}
	}
}
