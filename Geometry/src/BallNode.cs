using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// A circle: its first point is the centre and its second a point on the rim, so the radius
	/// is kept with the points. It is drawn as an outline sampled like ArcNode's.
	/// </summary>
	// The circle's entries in the property editor and in the drawing file are those of PathNode;
	// its own keys are not in the files. ClearTrails, which the camera controller calls with its
	// buffer manager when it closes, is not written: no file shows what shared state it frees.
	public class BallNode : PathNode
	{
		private Polyline3D outline;

		private double sampleStep;

		public BallNode(string name, BufferManager manager, bool flag = true)
			: base(name, manager, flag)
		{
			Index = manager.Device2().NextIndex();
			Anchor = ShapeKind.Ball;
			outline = new Polyline3D();
			CanHitTest = true;
		}

		public Point3D GetCenter()
		{
			return Points[0];
		}

		public double GetRadius()
		{
			if (Points.Count < 2)
			{
				return 0.0;
			}
			return Point3DExtensions.Distance3D(Points[0], Points[1]);
		}

		/// <summary>
		/// Places the rim point at the given distance from the centre, keeping its direction when
		/// there is one.
		/// </summary>
		public void SetRadius(double value)
		{
			Point3D center = Points[0];
			double angle = Points.Count > 1 ? Point3DExtensions.Bearing(center, Points[1]) : 0.0;
			Point3D rim = Point3DExtensions.OffsetByPolar(center, angle, value);
			if (Points.Count > 1)
			{
				Points[1] = rim;
			}
			else
			{
				Points.Add(rim);
			}
			if (Initialized)
			{
				Style.ReleaseMesh(Key);
				RefreshGeometry();
			}
		}

		/// <summary>
		/// Takes the radius from the picked centre and rim, dropping any further points.
		/// </summary>
		public void ComputeRadius()
		{
			while (Points.Count > 2)
			{
				Points.RemoveAt(Points.Count - 1);
			}
			IsDirty = true;
		}

		public override Rect ComputeBounds()
		{
			Point3D center = GetCenter();
			double radius = GetRadius();
			return new Rect(center.X - radius, center.Y - radius, 2.0 * radius, 2.0 * radius);
		}

		protected override object CreateInstance(bool flag = true)
		{
			return new BallNode(Name, Style, flag);
		}

		protected override PathNode CreateEmpty()
		{
			return new BallNode(Name, Style, true);
		}

		public override List<Polyline3D> GetSegments()
		{
			List<Polyline3D> segments = new List<Polyline3D>();
			segments.Add(outline.DeepCopy());
			return segments;
		}

		private void RebuildOutline()
		{
			if (Points.Count < 2)
			{
				return;
			}
			sampleStep = Style.Device2().Camera.PixelSize() / 5.0;
			Point3D center = GetCenter();
			List<double[]> samples = CurveMath.CirclePoints(center.X, center.Y, GetRadius(), sampleStep * 5.0);
			outline.Clear();
			foreach (double[] sample in samples)
			{
				outline.Add(new Point3D(sample[0], sample[1], 0.0));
			}
			OnReset();
			IsDirty = false;
			// Opacity holds the length of the outline, as for ArcNode.
			Opacity = 2.0 * Math.PI * GetRadius();
		}

		private ColoredVertex[] CreateVertices()
		{
			ColoredVertex[] vertices = new ColoredVertex[outline.Count];
			for (int i = 0; i < outline.Count; i++)
			{
				vertices[i] = new ColoredVertex(outline[i], ActiveColor);
			}
			return vertices;
		}

		protected override void RefreshGeometry()
		{
			IsDirty2 = true;
			RebuildOutline();
			Style.ReleaseMesh(Key);
			ColoredVertex[] vertices = CreateVertices();
			Key = Style.AllocateMesh(vertices.Length, Style.Device2().VertexSize(), true);
			Style.UploadData<ColoredVertex>(Key, vertices);
			base.RefreshGeometry();
		}

		public override void Render()
		{
			// As for ArcNode, the outline is resampled once zooming in makes the stored step
			// coarser than a pixel.
			if (sampleStep > Style.Device2().Camera.PixelSize())
			{
				RefreshGeometry();
			}
			base.Render();
		}

		/// <summary>
		/// A point lies on the circle when its distance from the centre is the radius, within
		/// DefaultScale.
		/// </summary>
		public override bool ContainsPoint(Point3D point)
		{
			return Math.Abs(Point3DExtensions.Distance3D(GetCenter(), point) - GetRadius()) < PathNode.DefaultScale;
		}

		public override bool HitTest(Point3D point)
		{
			return ContainsPoint(point);
		}
	}
}
