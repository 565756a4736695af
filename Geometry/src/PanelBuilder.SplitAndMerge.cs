/*
 * Builds and rearranges closed outlines from the selected path nodes of a PanelBuilder.
 * BuildSegments collects facets from every node's output layers, cuts each one with a plane at the
 * origin's Z along the given normal, and chains the two-point cuts into polygons. SplitGroups and
 * MergeItems skip group-kind nodes and break each multi-polygon ContourSet into one ContourSet per
 * polygon. CombineItems works the other way: it joins open polygons whose ends meet within
 * CurveGeometry.Tolerance, removes the source nodes and returns one new ContourSet per resulting
 * outline. The parameterless Get* methods run these operations on Selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Geometry
{
	public partial class PanelBuilder : CadObject
	{
		/// <summary>
		/// 閉じたパスで区切られた面を構築する
		/// </summary>
		public List<Polygon2> BuildSegments(List<PathNode> nodes, System.Windows.Media.Media3D.Point3D origin, System.Windows.Media.Media3D.Point3D normal)
		{
			List<Polygon2> result = new List<Polygon2>();

			List<Facet> facets = new List<Facet>();
			foreach(PathNode node in nodes)
			{
				List<Layer2> layers = node.GetOutputs();
				if((null != layers) && (0 < layers.Count))
				{
					// The bounds start from the first layer and are then unioned with every layer,
					// so the first layer is counted twice with no effect.
					System.Windows.Media.Media3D.Rect3D bounds = layers[0].GetBounds();
					foreach(Layer2 layer in layers)
					{
						facets.AddRange(layer);
						ScriptPanel.UnionBounds(ref bounds, layer.GetBounds(), 972, 973);
					}
				}
			}

			Polygon2 segments = new Polygon2();
			System.Windows.Media.Media3D.Point3D planePoint = new System.Windows.Media.Media3D.Point3D(10, 10, PageSummaryComparer.GetZ(ref origin, 632, 533));
			System.Windows.Media.Media3D.Vector3D direction = Point3DExtensions.ToVector(normal);
			foreach(Facet facet in facets)
			{
				// A segment is made from the first two cut points only when the facet has near
				// facets and the cut yields at least two points; any other facet adds nothing.
				System.Windows.Media.Media3D.Point3D[] cut = facet.Split(planePoint, direction, Point3DExtensions.VectorLength(direction), true);
				if(null != facet.GetNearFacets())
				{
					if(facet.GetNearFacets().Length > 0 && cut.Length >= 2)
					{
						segments.Add(new ArcSegment(cut[0], cut[1], null));
						continue;
					}
				}
			}

			// After a removal, index-- keeps the item that moves into the freed slot from being
			// skipped; chains of 2 and 5 segments leave only the 5-segment chain.
			result.AddRange(segments.BuildChains());
			for(int index = 0; index < result.Count; index++)
			{
				if(result[index].Count < 3)
				{
					result.RemoveAt(index--);
				}
			}
			return result;
		}

		public List<PathNode> SplitGroups()
		{
			// The selection is copied so that removing group-kind nodes leaves Selected itself
			// unchanged.
			List<PathNode> nodes = new List<PathNode>(this.Selected);
			for(int index = 0; index < nodes.Count; index++)
			{
				if(nodes[index].GetAnchor() == ShapeKind.Group)
				{
					nodes.RemoveAt(index--);
				}
			}
			List<PathNode> result = new List<PathNode>();

			if(0 < nodes.Count)
			{
				List<PathNode>  replaced = new List<PathNode>();
				foreach(PathNode node in nodes)
				{
					// Every node that is not a group is cast to ContourSet, so a node of any other
					// type throws InvalidCastException.
					ContourSet contours = (ContourSet)node;
					// Each polygon becomes its own ContourSet with the builder's style, the active
					// child's fill color and the active child as host canvas; a set with one
					// polygon is returned as it is.
					if(1 < contours.GetViewBounds().Count)
					{
						foreach(Polygon2 polygon in contours.GetViewBounds())
						{
							ContourSet part = new ContourSet(StringDecoder.DecodeString3(1596659218), this.Style, true);
							part.GetViewBounds().Add(polygon);
							part.SetFillColor(this.ActiveChild.Color);
							part.GetAnchor();
							part.SetLoaded(true);
							part.ApplyHostCanvas(this.ActiveChild);
							result.Add(part);
						}
						replaced.Add(contours);
					}
					else
					{
						result.Add(contours);
					}
				}
				// Only the originals that were split are removed from the builder.
				this.RemoveItemsFrom(replaced);
			}
			return result;
		}

		public List<PathNode> GetCombinedItems()
		{
			return CombineItems(Selected);
		}

		public List<PathNode> MergeItem(PathNode node)
		{
			List<PathNode> nodes = new List<PathNode>();
			nodes.Add(node);
			return MergeItems(nodes);
		}

		public List<PathNode> MergeItems(List<PathNode> nodes)
		{
			List<PathNode> candidates = new List<PathNode>();
			foreach(PathNode node in nodes)
			{
				if(node.GetAnchor() != ShapeKind.Group)
				{
					candidates.Add(node);
				}
			}

			List<PathNode> result = new List<PathNode>();
			foreach(PathNode node in candidates)
			{
				ContourSet contours = (ContourSet)node;
				if(contours.GetViewBounds().Count > 1)
				{
					foreach(Polygon2 polygon in contours.GetViewBounds())
					{
						ContourSet part = new ContourSet(StringDecoder.DecodeText(1401822842), this.Style, true);
						part.GetViewBounds().Add(polygon);
						part.SetFillColor(this.ActiveChild.Color);
						part.GetAnchor();
						part.SetLoaded(true);
						// Each part keeps its source set's own host canvas, and the source is
						// detached right after its parts are built.
						part.ApplyHostCanvas(contours.GetHostCanvas());
						result.Add(part);
					}
					this.DetachItem(contours);
					continue;
				}

				result.Add(node);
				continue;
			}
			return result;
		}

		public List<PathNode> GetMergedItems()
		{
			return MergeItems(Selected);
		}

		public List<PathNode> CombineItems(List<PathNode> nodes)
		{
			List<Polygon2> openPolygons = new List<Polygon2>();
			List<Polygon2> closedPolygons = new List<Polygon2>();
			List<PathNode> sources = new List<PathNode>();
			foreach(PathNode node in nodes)
			{
				if(node.GetAnchor() != ShapeKind.Group)
				{
					openPolygons.AddRange(((ContourSet)node).GetViewBounds());
					sources.Add(node);
				}
			}

			// A one-segment polygon counts as closed only if that segment is a large arc. A longer
			// polygon is closed when its first start point equals its last end point. Empty
			// polygons are dropped.
			for(int index = 0; index < openPolygons.Count; index++)
			{
				Polygon2 polygon = openPolygons[index];
				if(1 == polygon.Count)
				{
					if(true == polygon[0].IsLargeArc)
					{
						closedPolygons.Add(polygon);
						openPolygons.RemoveAt(index--);
					}
				}
				else
				{
					if((1 < polygon.Count) && ChartModel.Point3DEquals(polygon[0].GetStartPoint(), polygon[polygon.Count - 1].GetEndPoint(), 602, 562))
					{
						closedPolygons.Add(polygon);
						openPolygons.RemoveAt(index--);
					}
					else if(0 == polygon.Count)
					{
						openPolygons.RemoveAt(index--);
					}
				}
			}
			// Greedy joining: when two chains meet end to end within tolerance, one is appended to
			// the other, reversing a side when needed, and the absorbed chain is removed. Setting
			// first = -1 restarts the scan at 0. For example, if A ends at (5,0) and B also ends
			// there, B is reversed and appended to A.
			for(int first = 0; first < openPolygons.Count; first++)
			{
				Polygon2 current = openPolygons[first];
				for(int second = 0; second < openPolygons.Count; second++)
				{
					if(second == first)
					{
						continue;
					}
					Polygon2 other = openPolygons[second];
					if(Point3DExtensions.Distance3D(current.Last().GetEndPoint(), other.First().GetStartPoint()) < CurveGeometry.Tolerance)
					{
						current.AddRange(other);
						openPolygons.RemoveAt(second);
						first = -1;
						break;
					}
					else if(Point3DExtensions.Distance3D(current.Last().GetEndPoint(), other.Last().GetEndPoint()) < CurveGeometry.Tolerance)
					{
						other.ReverseSegments(true);
						current.AddRange(other);
						openPolygons.RemoveAt(second);
						first = -1;
						break;
					}
					else if(Point3DExtensions.Distance3D(current.First().GetStartPoint(), other.Last().GetEndPoint()) < CurveGeometry.Tolerance)
					{
						other.AddRange(current);
						openPolygons.RemoveAt(first);
						first = -1;
						break;
					}
					else if(Point3DExtensions.Distance3D(current.First().GetStartPoint(), other.First().GetStartPoint()) < CurveGeometry.Tolerance)
					{
						current.ReverseSegments(true);
						current.AddRange(other);
						openPolygons.RemoveAt(second);
						first = -1;
						break;
					}
					else
					{
						continue;
					}
				}
			}

			// All source nodes are removed before the new sets are made; chains that never closed
			// are still output as outlines.
			this.RemoveItemsFrom(sources);
			closedPolygons.AddRange(openPolygons);

			List<PathNode> result = new List<PathNode>();
			foreach(Polygon2 polygon in closedPolygons)
			{
				if(1 < polygon.Count)
				{
					// Each start point is snapped to the previous end point, and the first
					// segment's start to the last segment's end, so tolerance-sized gaps become
					// exact joins; for example, an end at (5,0) and a start at (5.0001,0) become
					// equal.
					for(int index = 0; index < polygon.Count - 1; index++)
					{
						polygon[index + 1].SetStartPoint(polygon[index].GetEndPoint());
					}
					polygon[0].SetStartPoint(polygon.Last().GetEndPoint());
				}

				ContourSet contours = new ContourSet(StringDecoder.DecryptString(428062858), this.Style, true);
				contours.GetViewBounds().Add(polygon);
				contours.SetFillColor(this.ActiveChild.Color);
				contours.GetAnchor();
				contours.SetLoaded(true);
				contours.ApplyHostCanvas(this.ActiveChild);
				result.Add(contours);
			}
			return result;
		}

		/// <summary>
		/// The tolerance is passed to SplitPanels together with the current selection.
		/// </summary>
		public List<PathNode> GetItemsWithTolerance(double tolerance)
		{
			return SplitPanels(Selected, tolerance);
		}

	}
}
