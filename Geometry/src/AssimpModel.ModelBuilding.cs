/*
 * Builds renderable shapes from this model's mesh shapes and from primitive parameters.
 * SliceContours and BuildModel start the same way: they copy the paths of every Mesh shape, drop
 * empty paths and fold the first-point Z values into one running figure. SliceContours then
 * offsets each path with a PolygonClipper and wraps each result in its own MeshBody. BuildModel
 * instead turns the paths into triangle faces inside one ModelGroup. CreateBox and CreateCylinder
 * copy builder faces into a single RenderBatch, and CreateSliceRibbons spaces drill operations
 * along contours sliced from Shapes.
 */
namespace Geometry
{
	using System.Collections.Generic;
	using System.Windows.Media.Media3D;

	public partial class AssimpModel : LayoutBase
	{
		public List<Shape2> SliceContours(List<Shape2> shapes, double offset)
		{
			int pathIndex;
			List<SegmentPath> list = new List<SegmentPath>();
			foreach (Shape2 shape in shapes)
			{
				if (shape.Layout() == ShapeKind.Mesh)
				{
					list.AddRange(PanelExtensions.CopyPanels(((MeshBody)shape).Points2()));
				}
			}
			for (pathIndex = 0; pathIndex < list.Count; pathIndex++)
			{
				if (list[pathIndex].Count == 0)
				{
					// The index is decremented after removal so the element that shifts into this
					// slot is checked on the next pass.
					list.RemoveAt(pathIndex--);
				}
			}
			if (list.Count == 0)
			{
				// With no usable paths this returns an empty list, whereas BuildModel returns
				// null.
				return new List<Shape2>();
			}
			Point3D firstPoint = list[0].GetFirst().GetPoint();
			double averageZ = ArcShape3.ExtractZ(ref firstPoint, 707, 674);
			// This is a running pairwise mean, so later paths weigh more. For example, Z values 0,
			// 4, 8 give (0+4)/2=2, then (2+8)/2=5, not 4.
			for (pathIndex = 1; pathIndex < list.Count; pathIndex++)
			{
				Point3D point = list[pathIndex].GetFirst().GetPoint();
				averageZ = (averageZ + ArcShape3.ExtractZ(ref point, 53, 84)) / 2;
			}
			foreach (SegmentPath path in list)
			{
				path.ScaleSegments(0);
			}
			PolygonClipper clipper = new PolygonClipper();
			List<SegmentPath> results = new List<SegmentPath>();
			this.BeginUpdate();
			// Only a negative offset takes the alternate-curve branch. Zero and positive offsets
			// both rebuild the main curves. One clipper is reused, so each path's curves are
			// collected right after that path is built.
			if (offset < 0)
			{
				foreach (SegmentPath path in list)
				{
					clipper.BuildAltSegments(path, offset);
					results.AddRange(clipper.GetAltCurves());
				}
			}
			else
			{
				foreach (SegmentPath path in list)
				{
					clipper.RebuildFromCurve(path, offset);
					results.AddRange(clipper.GetMainCurves());
				}
			}
			foreach (SegmentPath path in results)
			{
				path.ScaleSegments(averageZ);
			}
			List<Shape2> shapesResult = new List<Shape2>();
			foreach (SegmentPath path in results)
			{
				if (path.Count > 1)
				{
					// Each segment gets its predecessor's clockwise flag, and the first segment
					// wraps around to the last. Paths with a single segment skip this step.
					for (int i = 0; i < path.Count - 1; i++)
					{
						path[i + 1].SetPreviousClockwise(path[i].GetClockwise());
					}
					path[0].SetPreviousClockwise(path.GetLast().GetClockwise());
				}
				// Every result path becomes a separate MeshBody, including paths with zero or one
				// segments.
				MeshBody body = new MeshBody(StringDecoder.DecodeString4(0x344c94b2), this.GraphicsContext, true);
				body.Points2().Add(path);
				body.Color(this.GetRenderer().GetColor());
				body.Opacity();
				body.SetLoaded(true);
				body.Renderer(this.CurrentRenderer);
				shapesResult.Add(body);
			}
			this.EndUpdate();
			return shapesResult;
		}

		public Shape2 BuildModelFromInput()
		{
			return this.BuildModel(this.Shapes);
		}

		public Shape2 BuildModel(List<Shape2> shapes)
		{
			int pathIndex;
			List<SegmentPath> list = new List<SegmentPath>();
			foreach (Shape2 shape in shapes)
			{
				if (shape.Layout() == ShapeKind.Mesh)
				{
					list.AddRange(PanelExtensions.CopyPanels(((MeshBody)shape).Points2()));
				}
			}
			for (pathIndex = 0; pathIndex < list.Count; pathIndex++)
			{
				if (list[pathIndex].Count == 0)
				{
					list.RemoveAt(pathIndex--);
				}
			}
			if (list.Count == 0)
			{
				// Null signals that no mesh shape had a non-empty path.
				return null;
			}
			Point3D firstPoint = list[0].GetFirst().GetPoint();
			double averageZ = ArcShape3.ExtractZ(ref firstPoint, 735, 702);
			for (pathIndex = 1; pathIndex < list.Count; pathIndex++)
			{
				Point3D point = list[pathIndex].GetFirst().GetPoint();
				averageZ = (averageZ + ArcShape3.ExtractZ(ref point, 615, 518)) / 2;
			}
			new PolygonClipper();
			List<List<Point3D[]>> polylines = new List<List<Point3D[]>>();
			this.BeginUpdate();
			foreach (SegmentPath path in list)
			{
				// Each source path yields one list of polylines, and each list later becomes its
				// own RenderBatch.
				polylines.Add(path.ToPolylines());
			}
			ModelGroup group = new ModelGroup(StringDecoder.ResolveString2(0x7c27a829), this.GraphicsContext, this.Texture, true);
			foreach (List<Point3D[]> list1 in polylines)
			{
				RenderBatch batch = new RenderBatch();
				foreach (Point3D[] point3DArray in list1)
				{
					// Only the first three points of each array form a triangle. An array with
					// fewer than three points throws IndexOutOfRangeException.
					batch.Add(new MeshFace(point3DArray[0], point3DArray[1], point3DArray[2]));
				}
				group.GetChildren().Add(batch);
			}
			group.Color(this.GetRenderer().GetColor());
			group.Commit();
			group.Renderer(this.CurrentRenderer);
			this.EndUpdate();
			return group;
		}

		public Shape2 CreateBox(Point3D location, Size3D size)
		{
			BoxMeshBuilder builder = new BoxMeshBuilder(this.GraphicsContext);
			builder.SetBoxCorners(new Rect3D(location, size));
			builder.Initialize();
			ModelGroup group = new ModelGroup(StringDecoder.DecodeString(0x4b7ea6cd), this.GraphicsContext, this.Texture, true);
			RenderBatch batch = new RenderBatch();
			group.GetChildren().Add(batch);
			// Each face is copied as a four-corner MeshFace. Faces are read only after Initialize
			// has run.
			foreach (GeometryBuffer2 buffer in builder.GetFaces())
			{
				MeshFace face = new MeshFace(buffer.Corner1, buffer.Corner2, buffer.Corner3, buffer.Corner4);
				batch.Add(face);
			}
			group.Renderer(this.GetRenderer());
			group.Commit();
			return group;
		}

		public Shape2 CreateCylinder(Point3D start, Point3D end, double radius)
		{
			SegmentTransform transform = new SegmentTransform(this.GraphicsContext);
			transform.SetOrigin(start);
			transform.SetAxis(PointMath.ToVector(end));
			Vector3D axis = transform.GetAxis();
			VoxelGrid.NormalizeVector(ref axis, 554, 565);
			transform.SetOffset(1);
			// The radius is the same at both ends, and the height is the start-to-end distance.
			// For example, (0,0,0) to (0,0,5) gives height 5.
			transform.SetSegments(180);
			transform.Configure(radius, radius, PointMath.Distance(start, end), true);
			transform.Initialize();
			transform.ReleaseBuffers();
			ModelGroup group = new ModelGroup(StringDecoder.Decode(0x6ccf2058), this.GraphicsContext, this.Texture, true);
			RenderBatch batch = new RenderBatch();
			group.GetChildren().Add(batch);
			foreach (GeometryBuffer2 buffer in ((MeshBuilder)transform).GetFaces())
			{
				MeshFace face = new MeshFace(buffer.Corner1, buffer.Corner2, buffer.Corner3, buffer.Corner4);
				batch.Add(face);
			}
			group.Renderer(this.GetRenderer());
			group.Commit();
			return group;
		}

		public List<Shape2> CreateSliceRibbons(double z, int count, double diameter, double depth, double radius)
		{
			SegmentPath path;
			double spacing;
			double drillPosition;
			int drillIndex;
			List<Shape2> shapes = new List<Shape2>();
			// This slices all Shapes with the plane through (0,0,z) whose normal is +Z.
			List<SegmentPath> list = this.Slice(this.Shapes, new Point3D(0, 0, z), new Point3D(0, 0, 1));
			foreach (SceneNode node in PolygonClipper.WrapAll(list))
			{
				path = node.GetPath();
				// Drills are spaced evenly along each contour, and the first is offset by half a
				// step. For example, length 100 and count 4 give spacing 24, so positions are 12,
				// 36, 60, 84. A count of zero or less adds no drills.
				spacing = (path.Length() / count) - 1;
				drillPosition = spacing / 2;
				drillIndex = 0;
				while (drillIndex < count)
				{
					DrillOperation2 drill = new DrillOperation2(StringDecoder.DecodeString5(0x42e2e76f), this.GraphicsContext, this.Texture, true);
					// Each drill is added to the result before it is configured. Every drill
					// shares the same contour path object.
					shapes.Add(drill);
					drill.SetContour(path);
					drill.SetTopZ(z);
					drill.SetDiameter(diameter);
					drill.SetArcRadius(radius);
					drill.SetDepth(depth);
					drill.UpdateAngle(drillPosition);
					drill.Renderer(this.GetRenderer());
					drillPosition = drillPosition + spacing;
					drillIndex++;
				}
			}
			return shapes;
		}

		public void RefreshModel()
		{
			this.LayoutCentered(this.Shapes);
		}
	}
}
