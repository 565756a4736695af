/*
 * Draws a small filled square at one point, optionally framed by a larger square outline, with one
 * vertex buffer, zoom and base bounds that all instances share through static fields. The buffer's
 * first four vertices form the filled square and the last five form a closed outline, which is why
 * the outline repeats its first corner. Invalidate creates the shared buffer when needed,
 * OnAttached rebuilds it on a zoom change and draws it, and Bounds and HitTest use the static base
 * rect moved to the marker's point.
 */
using PririTra.Script;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Geometry
{
	public class RingMarker : ViewElement
	{
		private static double zoom;
		/// <summary>
		/// True by default in every constructor; while true, the outline is drawn only when the
		/// marker is selected.
		/// </summary>
		private bool hideOutline;
		private static ResourceHandle sharedBuffer;
		/// <summary>
		/// Rect centered on the origin that Bounds() moves to a marker's point; OnRefresh
		/// recomputes it from the static zoom, so all instances share it.
		/// </summary>
		private static Rect baseBounds;
		public static System.Windows.Media.Color PointColor;
		public static System.Windows.Media.Color OutlineColor;
		public static int MarkerSize()
		{
			return 3;
		}
		public System.Windows.Media.Media3D.Point3D GetPosition()
		{
			return this.points.First();
		}
		public void SetPosition(System.Windows.Media.Media3D.Point3D position)
		{
			// Overwrites index 0, so the marker needs a point from one of the constructors that
			// take a position; Update then recomputes baseBounds.
			this.points[0] = position;
			this.Update();
		}
		public override System.Windows.Rect Bounds()
		{
			System.Windows.Media.Media3D.Point3D first = this.points.First();
			double x = CurvePath.ExtractX(ref first, 346, 319);
			System.Windows.Media.Media3D.Point3D second = this.points.First();
			// The result is also stored in bounds, which HitTest reads, so hit tests reflect the
			// last call to Bounds.
			this.bounds = System.Windows.Rect.Offset(RingMarker.baseBounds, x, ImageLibrary.GetY(ref second, 308, 355));
			return this.bounds;
		}
		// The callers' names for the marker size, the position and the shared buffer's release.
		public static int DefaultSize()
		{
			return RingMarker.MarkerSize();
		}
		public System.Windows.Media.Media3D.Point3D Position()
		{
			return this.GetPosition();
		}
		public void MoveTo(System.Windows.Media.Media3D.Point3D position)
		{
			this.SetPosition(position);
		}
		public void SetActive(System.Windows.Media.Media3D.Point3D position)
		{
			this.SetPosition(position);
		}
		public void PlaceAt(System.Windows.Media.Media3D.Point3D position)
		{
			this.SetPosition(position);
		}
		public static void FreeSharedBuffer()
		{
			RingMarker.ReleaseSharedBuffer();
		}
		public void SetHideOutline(bool value)
		{
			this.hideOutline = value;
		}
		public static void ReleaseSharedBuffer()
		{
			RingMarker.sharedBuffer.Reset();
		}
		public RingMarker(VertexBufferManager manager) : base(manager)
		{
			this.hideOutline = true;
		}
		public RingMarker(System.Windows.Media.Media3D.Point3D position, VertexBufferManager manager) : base(manager)
		{
			this.hideOutline = true;
			this.AddPoint(position);
			this.Invalidate();
		}
		public RingMarker(System.Windows.Media.Media3D.Point3D position, VertexBufferManager manager, object tag) : base(manager)
		{
			this.hideOutline = true;
			this.tag = tag;
			this.AddPoint(position);
			this.Invalidate();
		}
		protected override void Invalidate()
		{
			base.Invalidate();
			BufferBase.ResolveNamedColor(769, 866);
			// Only the first instance to run while the handle is empty builds the buffer, sized
			// from the vertex array (nine vertices).
			if (RingMarker.sharedBuffer.IsEmpty())
			{
				ColoredVertex[] vertices = this.BuildVertices();
				RingMarker.sharedBuffer = this.owner.CreatePointMesh(vertices.Length, this.owner.Context.VertexFormat, true);
				this.owner.SetVertexData<ColoredVertex>(RingMarker.sharedBuffer, vertices);
			}
			this.OnRefresh();
		}
		public override void Update()
		{
			base.Update();
			this.OnRefresh();
		}
		protected override void OnRefresh()
		{
			// Half-extent is the marker size plus one unit, over zoom; at zoom 2, g = 1.5 and h =
			// 0.5, giving the rect (-2, -2, 4, 4).
			double g = RingMarker.MarkerSize() / RingMarker.zoom;
			double h = 1.0 / RingMarker.zoom;
			RingMarker.baseBounds = new System.Windows.Rect(-(g + h), -(g + h), 2.0 * (g + h), 2.0 * (g + h));
		}
		private void RebuildVertices()
		{
			this.owner.SetIndexData<ColoredVertex>(RingMarker.sharedBuffer, this.BuildVertices());
			this.OnRefresh();
		}
		private ColoredVertex[] BuildVertices()
		{
			// This stored zoom is what OnAttached compares against, so one rebuild per zoom change
			// serves every ring.
			RingMarker.zoom = this.owner.Context.Camera().GetZoom();
			double h = RingMarker.MarkerSize() / RingMarker.zoom;
			// The outline sits two units outside the filled square; after the zoom scaling, the
			// filled square spans ±3 and the outline ±5.
			double outer = (RingMarker.MarkerSize() + 2) / RingMarker.zoom;
			return new ColoredVertex[]
			{
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-h, h, 0.0), RingMarker.PointColor),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-h, -h, 0.0), RingMarker.PointColor),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(h, h, 0.0), RingMarker.PointColor),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(h, -h, 0.0), RingMarker.PointColor),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-outer, -outer, 0.0), RingMarker.OutlineColor),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-outer, outer, 0.0), RingMarker.OutlineColor),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(outer, outer, 0.0), RingMarker.OutlineColor),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(outer, -outer, 0.0), RingMarker.OutlineColor),
				new ColoredVertex(new System.Windows.Media.Media3D.Point3D(-outer, -outer, 0.0), RingMarker.OutlineColor)
			};
		}
		protected override void OnAttached()
		{
			// Builds the buffer if it has not been built yet or has been released.
			if (RingMarker.sharedBuffer.IsEmpty())
			{
				this.Invalidate();
			}
			if (RingMarker.zoom != this.owner.Context.Camera().GetZoom())
			{
				this.RebuildVertices();
			}
			System.Windows.Media.Media3D.Point3D position = this.points.First();
			this.owner.Context.PushMatrix();
			this.owner.Context.LoadIdentity();
			this.owner.Context.Translate(position);
			this.owner.Context.Translate(this.owner.Context.Camera().Offset());
			this.owner.Context.Scale(RingMarker.zoom, RingMarker.zoom, 0.0);
			this.owner.Context.ApplyTransform();
			// The filled square is drawn in both branches; the second call, a line strip starting
			// at index 4 where the outline vertices begin, is added when the marker is selected or
			// hideOutline is off.
			if (!this.selected && this.hideOutline)
			{
				this.owner.WriteIndexPair(RingMarker.sharedBuffer, this.owner.Context.TriangleStrip, 0, 2);
			}
			else
			{
				this.owner.WriteIndexPair(RingMarker.sharedBuffer, this.owner.Context.TriangleStrip, 0, 2);
				this.owner.WriteIndexPair(RingMarker.sharedBuffer, this.owner.Context.LineStrip, 4, 4);
			}
			this.owner.Context.PopMatrix();
		}
		public override bool HitTest(System.Windows.Media.Media3D.Point3D point)
		{
			bool result;
			// A point exactly equal to the marker's position counts as a hit; otherwise it must
			// fall inside the stored bounds, which Bounds() moves to this marker's position.
			if (!PathBuilder2.PointsEqual(point, this.GetPosition(), 106, 22))
			{
				double x = CurvePath.ExtractX(ref point, 102, 3);
				result = this.bounds.Contains(x, point.Y);
			}
			else
			{
				result = true;
			}
			return result;
		}
		static RingMarker()
		{
			RingMarker.zoom = 1.0;
			RingMarker.baseBounds = default(Rect);
			RingMarker.PointColor = MotionBridge.ResolveColor(261, 380);
			RingMarker.OutlineColor = System.Windows.Media.Colors.Blue;
		}
	}
}
