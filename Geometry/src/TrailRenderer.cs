/*
 * Shows a trail of points as a preview on top of ToolPathBuilder. The constructor and
 * ResetStepCounter put a two-vertex placeholder point mesh in Options. PaintPoint rebuilds that
 * mesh from PointBuffer plus the incoming point. QuerySegments turns PointBuffer into one
 * PipeRoute. Each rebuild removes the mesh held in Options before creating the next one.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class TrailRenderer : ToolPathBuilder
	{
		public TrailRenderer(VertexBufferManager option) : base(option)
		{
			// The placeholder has two vertices at the origin, so Options refers to a mesh from
			// construction on.
			this.Options = option.CreatePointMesh(2, option.Context.GetPointFormat(), false);
			option.SetVertexData<ColoredVertex>(this.Options, new ColoredVertex[2]
			{
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(67, 49)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(758, 644))
			});
			this.Aborted = false;
			this.StepCounter = -1;
		}

		/// <summary>
		/// This returns the live buffer, not a copy, so callers that change the list change this
		/// renderer's points.
		/// </summary>
		public override List<Point3D> GetPointSamples()
		{
			return this.PointBuffer;
		}

		public override EditRequestArgs GetResult()
		{
			EditRequestArgs args = new EditRequestArgs();
			args.Text = Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998831));
			args.IsRequested = true;
			return args;
		}

		protected override void ResetStepCounter()
		{
			// The old mesh is removed first so that only one mesh per renderer is kept.
			this.Context.RemoveMesh(this.Options);
			this.Options = this.Context.CreatePointMesh(2, this.Context.Context.GetPointFormat(), false);
			this.Context.SetVertexData<ColoredVertex>(this.Options, new ColoredVertex[2]
			{
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(638, 524)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), SubmitEventArgs.GetColor(323, 305))
			});
		}

		private void UpdateTrail(Point3D point, Color color)
		{
			this.Context.RemoveMesh(this.Options);
			// The mesh has one vertex per buffered point plus the new point, all in one color. For
			// example, three buffered points give four vertices, with the new point at index 3.
			this.Options = this.Context.CreatePointMesh(this.PointBuffer.Count + 1, this.Context.Context.GetPointFormat(), false);
			ColoredVertex[] vertices = new ColoredVertex[this.PointBuffer.Count + 1];
			for (int i = 0; i < this.PointBuffer.Count; i++)
			{
				vertices[i] = new ColoredVertex(this.PointBuffer[i], color);
			}
			vertices[vertices.Length - 1] = new ColoredVertex(point, color);
			this.Context.SetVertexData<ColoredVertex>(this.Options, vertices);
		}

		public override void PaintPoint(Point3D point, Color color, DrawingItem item)
		{
			// With an empty buffer nothing is redrawn, and the mesh keeps its last contents.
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
			// The route takes its points from PointBuffer and its tint from the group, and its
			// Layer is set only after Finish.
			PipeRoute route = new PipeRoute(StringDecoder.DecodeString6(224054228), this.Context, true);
			route.Points.AddRange(this.PointBuffer);
			route.Color = group.GetTint();
			route.Finish();
			route.Layer = group;
			result.Add(route);
			return result;
		}
	}
}
