/*
 * Offsets, rebuilds and moves drawing items. SliceAtHeight offsets the first chain of items by a
 * distance, keeping the results so repeat calls with the same first item and distance skip the
 * outlining. It returns the right-hand contours when the origin lies inside that chain and the
 * left-hand ones otherwise. BuildContours2 turns item groups into merged contours that replace
 * their sources. CutAtPoint and CutContours translate items and then reset the finished contours.
 * When nested is true, the undo grouping and progress text are left out, so these methods can run
 * inside a caller's operation.
 */
using  System.Collections.Generic;
using  System.Windows;
using  System.Windows.Media.Media3D;
using  System.Windows.Media;
namespace  Geometry
{
	public partial class ClusterBuilder : ModelBase
	{
		public List<DrawingItem> SliceAtHeight(double height, Point3D origin, bool nested = false)
		{
			List<DrawingItem> result = new List<DrawingItem>();
			if (nested)
			{
				this.BeginUpdate();
			}
			bool inside = false;
			List<List<Edge>> contours;
			// The cache is reused only while the first item is the same object, an outliner exists
			// and its width equals the requested height; otherwise chains, point paths and both
			// contour lists are rebuilt.
			if (items[0] != lastOuter || layerCutter == null || height != layerCutter.Width())
			{
				lastOuter = items[0];
				List<List<DrawingItem>> chains = DrawingItem.GroupChains(items, true);
				if (chains.Count > 0)
				{
					List<DrawingItem> outer = chains[0];
					List<List<Edge>> paths = PathGrouper.GroupPaths(outer);
					pendingItems = DrawingItem.ExtractPointPaths(outer);
					foreach (PointList pointPath in pendingItems)
					{
						// The origin counts as inside if any point path contains it, so two paths
						// with the origin only in the second still give true.
						inside |= PathMath.ContainsPoint(pointPath, origin);
					}
					pointGroups = new List<List<Edge>>();
					lowerGroups = new List<List<Edge>>();
					foreach (List<Edge> path in paths)
					{
						// Each path gets its own outliner, so only the last one stays in
						// layerCutter, and its Width() is what the next call compares against.
						layerCutter = new PathOutliner();
						layerCutter.Segments().AddRange(path);
						layerCutter.BuildOutline(height);
						pointGroups.AddRange(layerCutter.RightContours());
						lowerGroups.AddRange(layerCutter.LeftContours());
					}
				}
			}
			else
			{
				// The origin can change between calls, so containment is tested again against the
				// cached point paths.
				foreach (PointList pointPath in pendingItems)
				{
					inside |= PathMath.ContainsPoint(pointPath, origin);
				}
			}
			if (inside)
			{
				contours = pointGroups;
			}
			else
			{
				contours = lowerGroups;
			}
			if (nested)
			{
				this.ClearResults();
				foreach (List<Edge> contour in contours)
				{
					DrawingItem polyline = null;
					foreach (Edge edge in contour)
					{
						// A circle or arc ends the running polyline. The open polyline is emitted
						// first, so output keeps edge order: line, line, arc, line gives a
						// three-point polyline, an arc polygon, then a two-point polyline.
						if (edge.IsCircle())
						{
							if (polyline != null)
							{
								result.Add(this.WrapChild(polyline));
							}
							result.Add(this.CreateCircle(PointMath.ToPoint3D(edge.Center()), edge.Radius()));
							polyline = null;
							continue;
						}
						if (edge.IsArc())
						{
							if (polyline != null)
							{
								result.Add(this.WrapChild(polyline));
							}
							result.Add(this.CreatePolygon(PointMath.ToPoint3D(edge.Start()), PointMath.ToPoint3D(edge.End()), PointMath.ToPoint3D(edge.Center()), edge.IsClockwise()));
							polyline = null;
							continue;
						}
						if (polyline == null)
						{
							// A new polyline is seeded with the first straight edge's start; later
							// edges add only their end, so consecutive edges are taken to share
							// endpoints.
							polyline = new PolylineItem(StringDecoder.ResolveString(1017064632), document, true);
							polyline.AddPoint(PointMath.ToPoint3D(edge.Start()));
						}
						polyline.AddPoint(PointMath.ToPoint3D(edge.End()));
					}
					if (polyline != null)
					{
						result.Add(this.WrapChild(polyline));
					}
				}
			}
			else
			{
				foreach (List<Edge> contour in contours)
				{
					// Without nesting, each contour is flattened into a single polyline, arcs
					// included.
					PolylineItem polyline = new PolylineItem(StringDecoder.DecodeString5(1434660460), items[0].Document, true);
					PointList points = DrawingItem.FlattenShapes(contour);
					polyline.Points.AddRange(points);
					polyline.Color = GradientSeries.GetPaletteColor(749, 641);
					polyline.Finish();
					result.Add(polyline);
				}
			}
			if (nested)
			{
				this.EndUpdate();
			}
			return result;
		}

		public List<DrawingItem> BuildAllContours()
		{
			return this.BuildContours2(items);
		}

		public List<DrawingItem> BuildContours2(List<DrawingItem> shapes)
		{
			this.BeginUndoGroup();
			this.ResetState();
			this.BeginUpdate();
			// The pipeline works on a copy, so the list the caller passed in is not what gets
			// split.
			List<DrawingItem> source = new List<DrawingItem>(shapes);
			List<List<DrawingItem>> groups = this.SplitIntoGroups(source);
			List<Contour> contours = this.ToPolylines(groups);
			contours = MeshExtensions.ClipToPlane(contours, EdgeMode.Default);
			contours = BoundsMerger.Combine(contours);
			List<DrawingItem> result = this.ToDrawingItems(this.ConvertToContours(contours));
			// Source groups are removed only after the new items exist.
			foreach (List<DrawingItem> group in groups)
			{
				this.RemoveItems(group);
			}
			foreach (DrawingItem item in result)
			{
				item.Color = this.GetCurrentLayer().GetTint();
				item.Finish();
				// A ShapeGroup2 tag from the pipeline decides the layer; the tag is then cleared.
				if (item.Tag is ShapeGroup2)
				{
					item.Layer = (ShapeGroup2)item.Tag;
				}
				else
				{
					item.Layer = this.GetCurrentLayer();
				}
				item.Tag = null;
			}
			this.EndUpdate();
			this.ClearSelection();
			this.EndUndoGroup();
			return result;
		}

		public void CutAtPoint(Point3D offset, bool nested = false)
		{
			this.BeginUpdate();
			if (!nested)
			{
				this.BeginUndoGroup();
			}
			this.ClearSelection();
			int done = 0;
			// Redraw stays off while every item moves and is turned back on before the view
			// refresh.
			host.SetRedraw(false);
			foreach (ShapeGroup2 layer in layers)
			{
				foreach (DrawingItem item in layer)
				{
					item.Translate3(offset, true);
					Diagnostics2.ProcessEvents();
					if (!nested && itemCount > 0)
					{
						// done is post-incremented, so the first item reports 0%; with itemCount
						// 200, the 100th item shows 99/200 × 100 = 49%.
						this.ShowStatus((int)(done++ / (double)itemCount * 100d) + StringDecoder.DecodeString3(1540053096), false);
					}
				}
			}
			foreach (DrawingItem contour in finishedContours)
			{
				contour.Reset2();
			}
			host.SetRedraw(true);
			this.RefreshView();
			if (!nested)
			{
				this.EndUndoGroup();
			}
			this.EndUpdate();
		}

		public void CutContours(List<DrawingItem> shapes, Point3D offset, bool nested = false)
		{
			this.BeginUpdate();
			if (!nested)
			{
				this.BeginUndoGroup();
			}
			this.ClearSelection();
			int done = 0;
			foreach (DrawingItem shape in shapes)
			{
				shape.Translate3(offset, true);
				Diagnostics2.ProcessEvents();
				if (!nested && itemCount > 0)
				{
					this.ShowStatus((int)(done++ / (double)itemCount * 100d) + StringDecoder.DecryptString2(687115408), false);
				}
			}
			foreach (DrawingItem contour in finishedContours)
			{
				contour.Reset2();
			}
			this.RefreshView();
			if (!nested)
			{
				this.EndUndoGroup();
			}
			this.EndUpdate();
		}

		public void UpdateModel(bool nested = false)
		{
			// Rebuilds panels from every item, passing nested through.
			this.AddPanels(items, nested);
		}
	}
}
