/*
 * Draws a 3D trail as a polyline through the Points collected by the DecoderBase base class. While
 * drawing, DrawPoint rebuilds a line-topology vertex segment from every placed point plus the
 * current point, releasing the previous segment first. The constructor and RebuildGeometry reset
 * the segment to a two-vertex placeholder at the origin. BuildSegments turns the points into one
 * arrow shape coloured by the element group.
 */
using PdfSharp.Drawing;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class Trail3DVisual : DecoderBase
	{
		[SpecialName]
		public override List<Point3D> GetPathPoints()
		{
			return Points;
		}

		public Trail3DVisual(GeometryManager manager)
			: base(manager)
		{
			Segment = manager.CreateVertexSegment(2, manager.Device().VertexFormat(), false);
			manager.UploadData(Segment, new ColoredVertex[]
			{
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(903, 981)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(815, 893))
			});
			Finished = false;
			// -1: no fixed number of points completes the trail.
			ActiveIndex = -1;
		}

		public override ColorChangedArgs CreateVisualSettings()
		{
			return new ColorChangedArgs
			{
				Text = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819535)),
				IsRefresh = true
			};
		}

		protected override void RebuildGeometry()
		{
			Manager.ReleaseSegment(Segment);
			Segment = Manager.CreateVertexSegment(2, Manager.Device().VertexFormat(), false);
			Manager.UploadData(Segment, new ColoredVertex[]
			{
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(828, 878)),
				new ColoredVertex(new Point3D(0.0, 0.0, 0.0), TerrainRenderer.PickNamedColor(909, 991))
			});
		}

		private void UpdatePreview(Point3D point, Color color)
		{
			// The old segment is released before a new one is created, so each call replaces the
			// preview instead of adding another segment.
			Manager.ReleaseSegment(Segment);
			// The segment has Points.Count + 1 vertices: with 3 placed points it holds 4, and the
			// last one is the point passed in.
			Segment = Manager.CreateVertexSegment(Points.Count + 1, Manager.Device().VertexFormat(), false);
			ColoredVertex[] vertices = new ColoredVertex[Points.Count + 1];
			for (int i = 0; i < Points.Count; i++)
			{
				vertices[i] = new ColoredVertex(Points[i], color);
			}
			vertices[vertices.Length - 1] = new ColoredVertex(point, color);
			Manager.UploadData(Segment, vertices);
		}

		public override void DrawPoint(Point3D point, Color color, Shape2 shape)
		{
			// With no placed point there is nothing to connect the current point to, so no preview
			// is built.
			if (Points.Count == 0)
			{
				return;
			}
			this.UpdatePreview(point, color);
			Manager.SetTopology(Segment, Manager.Device().LineTopology());
		}

		public override List<Shape2> BuildSegments(ElementGroup group)
		{
			List<Shape2> list = new List<Shape2>();
			ArcArrowShape arrow = new ArcArrowShape(StringDecoder.DecodeString5(1122166639), Manager, true);
			arrow.Points2().AddRange(Points);
			arrow.Color(group.GetColor());
			arrow.Commit();
			arrow.Renderer(group);
			list.Add(arrow);
			return list;
		}

		[SecuritySafeCritical]
		static Trail3DVisual()
		{
			Bootstrap.Initialize();
		}

		/// <summary>
		/// Returns DarkRed when a XOR b is 24 and DarkBlue when it is 25.
		/// </summary>
		internal static SolidColorBrush SelectBrush(int a, int b)
		{
			while (true)
			{
				switch (b ^ a)
				{
				case 24:
					return Brushes.DarkRed;
				case 25:
					return Brushes.DarkBlue;
				}
			}
		}

		internal static void RestoreGraphicsState(XGraphics graphics, int first, int second)
		{
			while ((second ^ first) != 28)
			{
			}
			graphics.Restore();
		}

		/// <summary>
		/// Sets Handled only once second XOR first equals 65.
		/// </summary>
		internal static void MarkHandled(RoutedEventArgs args, bool handled, int first, int second)
		{
			while ((second ^ first) != 65)
			{
			}
			args.Handled = handled;
		}
	}
}
