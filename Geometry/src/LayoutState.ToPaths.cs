/*
 * Turns layout shapes into connected segment paths and then back into committed shapes. Each
 * public entry point copies its input, splits it into chains and converts every chain into
 * SegmentPath lists through ConvertPrimitives and AppendSegment. PolygonClipper can then simplify
 * or normalize the paths. Finally the source chains are removed, and the new shapes take the
 * current renderer and its color and are sorted with a tolerance from GetUnitScale. BeginUpdate
 * and EndUpdate bracket all of that work, while ConvertEntities offers the same conversion without
 * changing the layout.
 */
namespace Geometry
{
	public partial class LayoutState : LayoutBase
	{
		/// <summary>
		/// Merges the given shapes: chains become paths, SimplifyShapes combines them, and
		/// FlattenContours turns the result back into shapes that replace the originals in the
		/// layout.
		/// </summary>
		public override System.Collections.Generic.List<Shape2> Transform(System.Collections.Generic.List<Shape2> source)
		{
			this.BeginUpdate();
			// Copy of the input, so the caller's own list is not the one handed to
			// SplitIntoChains.
			System.Collections.Generic.List<Shape2> item = new System.Collections.Generic.List<Shape2>(source);
			System.Collections.Generic.List<System.Collections.Generic.List<Shape2>> list = this.SplitIntoChains(item);
			System.Collections.Generic.List<SegmentPath> item2 = PolygonClipper.SimplifyShapes(this.CollectPolygons(list));
			System.Collections.Generic.List<Shape2> mergedShapes = this.FlattenContours(item2);
			this.ClearSelection();
			// The originals are removed only after the new shapes have been computed from them,
			// and the selection is cleared first.
			foreach (System.Collections.Generic.List<Shape2> item3 in list)
			{
				this.RemoveShapes(item3);
			}
			foreach (Shape2 current in mergedShapes)
			{
				// Each new shape takes the renderer's current color, is committed, and only then
				// gets the renderer itself.
				current.Color(this.GetRenderer().GetColor());
				current.Commit();
				current.Renderer(this.GetRenderer());
			}
			// Sorting uses the unit-dependent tolerance, for example 0.01 when the layout unit is
			// Millimeter.
			this.SortWithinTolerance(mergedShapes, this.GetUnitScale(), true);
			this.EndUpdate();
			return mergedShapes;
		}

		/// <summary>
		/// Like Transform, but the paths are normalized rather than simplified, and each path goes
		/// through ConvertContour on its own, so styling and sorting apply per path and not over
		/// the whole result.
		/// </summary>
		public override System.Collections.Generic.List<Shape2> TransformMerged(System.Collections.Generic.List<Shape2> source)
		{
			this.BeginUpdate();
			System.Collections.Generic.List<Shape2> list = new System.Collections.Generic.List<Shape2>(source);
			System.Collections.Generic.List<System.Collections.Generic.List<Shape2>> chains = this.SplitIntoChains(list);
			System.Collections.Generic.List<SegmentPath> polygons = this.CollectPolygons(chains);
			polygons = PolygonClipper.NormalizeShapes(polygons);
			this.ClearSelection();
			System.Collections.Generic.List<Shape2> convertedShapes = new System.Collections.Generic.List<Shape2>();
			// For each normalized path, its converted shapes are added to the result and are
			// styled and sorted per path. Every source chain is removed again on
			// each pass.
			foreach (SegmentPath current in polygons)
			{
				System.Collections.Generic.List<Shape2> collection = this.ConvertContour(current);
				convertedShapes.AddRange(collection);
				foreach (System.Collections.Generic.List<Shape2> current2 in chains)
				{
					this.RemoveShapes(current2);
				}
				foreach (Shape2 current3 in collection)
				{
					current3.Color(this.GetRenderer().GetColor());
					current3.Commit();
					current3.Renderer(this.GetRenderer());
				}
				this.SortWithinTolerance(collection, this.GetUnitScale(), true);
			}
			this.EndUpdate();
			return convertedShapes;
		}

		/// <summary>
		/// Runs the extraction over the layout's own shapes field.
		/// </summary>
		public System.Collections.Generic.List<Shape2> ExtractShapes()
		{
			return this.ExtractShapesFrom(this.shapes);
		}

		/// <summary>
		/// Same pipeline as Transform without the SimplifyShapes step, so the collected paths reach
		/// FlattenContours unchanged.
		/// </summary>
		public System.Collections.Generic.List<Shape2> ExtractShapesFrom(System.Collections.Generic.List<Shape2> source)
		{
			this.BeginUpdate();
			System.Collections.Generic.List<Shape2> item = new System.Collections.Generic.List<Shape2>(source);
			System.Collections.Generic.List<System.Collections.Generic.List<Shape2>> list = this.SplitIntoChains(item);
			System.Collections.Generic.List<SegmentPath> polygons = this.CollectPolygons(list);
			System.Collections.Generic.List<Shape2> extractedShapes = this.FlattenContours(polygons);
			this.ClearSelection();
			foreach (System.Collections.Generic.List<Shape2> item2 in list)
			{
				this.RemoveShapes(item2);
			}
			foreach (Shape2 current in extractedShapes)
			{
				current.Color(this.GetRenderer().GetColor());
				current.Commit();
				current.Renderer(this.GetRenderer());
			}
			this.SortWithinTolerance(extractedShapes, this.GetUnitScale(), true);
			this.EndUpdate();
			return extractedShapes;
		}

		/// <summary>
		/// Sorting tolerance: 0.01 when the unit is Millimeter and 0.001 for any other unit.
		/// </summary>
		protected double GetUnitScale()
		{
			double result;
			if (this.unit == TORVITRO.GraphicsUnit.Millimeter)
			{
				result = 0.01;
			}
			else
			{
				result = 0.001;
			}
			return result;
		}

		/// <summary>
		/// Concatenates the paths of every chain in order; an empty chain still adds the single
		/// empty path that ConvertPrimitives starts with.
		/// </summary>
		private System.Collections.Generic.List<SegmentPath> CollectPolygons(System.Collections.Generic.List<System.Collections.Generic.List<Shape2>> chains)
		{
			System.Collections.Generic.List<SegmentPath> list = new System.Collections.Generic.List<SegmentPath>();
			using (System.Collections.Generic.List<System.Collections.Generic.List<Shape2>>.Enumerator enumerator = chains.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					System.Collections.Generic.List<Shape2> chain = enumerator.Current;
					list.AddRange(this.ConvertPrimitives(chain));
				}
			}
			return list;
		}

		/// <summary>
		/// Public twin of ConvertPrimitives: it walks the shapes in order and grows paths through
		/// AppendSegment, which starts a new path whenever a segment does not continue the last
		/// one.
		/// </summary>
		public System.Collections.Generic.List<SegmentPath> ConvertEntities(System.Collections.Generic.List<Shape2> source)
		{
			System.Collections.Generic.List<SegmentPath> list = new System.Collections.Generic.List<SegmentPath>();
			// The list always begins with one path, so an empty source yields a list holding one
			// empty path.
			SegmentPath path = new SegmentPath();
			list.Add(path);
			for (int i = 0; i < source.Count; i++)
			{
				Shape2 shape = source[i];
				ShapeKind kind = shape.Layout();
				// Kinds with no case here add no segments.
				switch (kind)
				{
					case ShapeKind.Line:
						path = this.AppendSegment(list, path, new Arc2(shape.MinPoint(), shape.MaxPoint(), shape.Renderer()));
						break;
					case ShapeKind.Polyline:
					{
						int h = 0;
						// n points give n-1 segments, and a closed polyline adds one more from the
						// last point back to the first, so 4 closed points give 4 segments.
						while (h < shape.Points2().Count - 1)
						{
							path = this.AppendSegment(list, path, new Arc2(shape.Points2()[h], shape.Points2()[h + 1], shape.Renderer()));
							h++;
						}
						if (((PolylineShape)shape).IsClosed())
						{
							path = this.AppendSegment(list, path, new Arc2(shape.Points2()[shape.Points2().Count - 1], shape.Points2()[0], shape.Renderer()));
						}
						break;
					}
					case ShapeKind.Arc:
						path = this.AppendSegment(list, path, new Arc2(shape.Points2()[0], shape.Points2()[1], shape.Points2()[2], ((ArcShape3)shape).IsFlipped, shape.Renderer()));
						break;
					case ShapeKind.Circle:
					{
						RoundHandle handle = (RoundHandle)shape;
						// A full circle becomes a single Arc2 that starts and ends one radius
						// along +X from the center, with the center as the middle point and the
						// flag set; center (0,0,0) with radius 2 gives start and end (2,0,0).
						path = this.AppendSegment(list, path, new Arc2(handle.Center.X + handle.Radius, handle.Center.Y, handle.Center.Z, handle.Center.X, handle.Center.Y, handle.Center.Z, handle.Center.X + handle.Radius, handle.Center.Y, handle.Center.Z, true, shape.Renderer()));
						break;
					}
					case ShapeKind.Spline:
					case ShapeKind.Ellipse:
					case ShapeKind.Path:
						// Curved kinds arrive as point lists, one per segment, and each list goes
						// through AppendPoints.
						foreach (PointList points in shape.GetSegments())
						{
							path = this.AppendPoints(list, path, points, null);
						}
						break;
					case ShapeKind.Composite:
						// Composite children build their own paths, which go straight into the
						// list; path itself is not updated, so later shapes keep extending the
						// path from before the composite.
						list.AddRange(this.ConvertPrimitives(((CompositeShape)shape).NeedsRedraw()));
						break;
				}
			}
			return list;
		}

		/// <summary>
		/// Converts one chain's shapes into paths with the same per-kind rules as ConvertEntities,
		/// handling Composite by recursion.
		/// </summary>
		private System.Collections.Generic.List<SegmentPath> ConvertPrimitives(System.Collections.Generic.List<Shape2> source)
		{
			System.Collections.Generic.List<SegmentPath> list = new System.Collections.Generic.List<SegmentPath>();
			SegmentPath path = new SegmentPath();
			list.Add(path);
			int i = 0;
			while (i < source.Count)
			{
				Shape2 shape = source[i];
				ShapeKind kind = shape.Layout();
				switch (kind)
				{
					case ShapeKind.Line:
						path = this.AppendSegment(list, path, new Arc2(shape.MinPoint(), shape.MaxPoint(), shape.Renderer()));
						break;
					case ShapeKind.Polyline:
					{
						int h = 0;
						while (h < shape.Points2().Count - 1)
						{
							path = this.AppendSegment(list, path, new Arc2(shape.Points2()[h], shape.Points2()[h + 1], shape.Renderer()));
							h++;
						}
						if (((PolylineShape)shape).IsClosed())
						{
							path = this.AppendSegment(list, path, new Arc2(shape.Points2()[shape.Points2().Count - 1], shape.Points2()[0], shape.Renderer()));
						}
						break;
					}
					case ShapeKind.Arc:
						path = this.AppendSegment(list, path, new Arc2(shape.Points2()[0], shape.Points2()[1], shape.Points2()[2], ((ArcShape3)shape).IsFlipped, shape.Renderer()));
						break;
					case ShapeKind.Circle:
					{
						RoundHandle handle = (RoundHandle)shape;
						path = this.AppendSegment(list, path, new Arc2(handle.Center.X + handle.Radius, handle.Center.Y, handle.Center.Z, handle.Center.X, handle.Center.Y, handle.Center.Z, handle.Center.X + handle.Radius, handle.Center.Y, handle.Center.Z, true, shape.Renderer()));
						break;
					}
					case ShapeKind.Spline:
					case ShapeKind.Ellipse:
					case ShapeKind.Path:
						foreach (PointList points in shape.GetSegments())
						{
							path = this.AppendPoints(list, path, points, null);
						}
						break;
					case ShapeKind.Composite:
						list.AddRange(this.ConvertPrimitives(((CompositeShape)shape).NeedsRedraw()));
						break;
				}
				i++;
			}
			return list;
		}

		/// <summary>
		/// Adds the segment to the current path when the path is empty or the segment's start
		/// equals the path's last end; otherwise it opens a new path, registers it in paths and
		/// returns it so that callers continue there.
		/// </summary>
		private SegmentPath AppendSegment(System.Collections.Generic.List<SegmentPath> paths, SegmentPath path, Arc2 segment)
		{
			SegmentPath result;
			if (path.Count == 0)
			{
				path.Add(segment);
				result = path;
			}
			else if (path[path.Count - 1].EndPoint == segment.StartPoint)
			{
				path.Add(segment);
				result = path;
			}
			else
			{
				SegmentPath newPath = new SegmentPath();
				newPath.Add(segment);
				paths.Add(newPath);
				result = newPath;
			}
			return result;
		}
	}
}
