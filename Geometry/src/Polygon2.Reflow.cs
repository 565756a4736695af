/*
 * Rebuilds a polygon's segment chain from marker nodes. Inactive nodes lying on an active or
 * hidden node's segment ends are dropped, and the rest are sorted. Each inactive node splits its
 * segment at its position, and the source segments between consecutive depths are copied in. Short
 * disabled segments are then merged, and Depth is renumbered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Geometry {
  public partial class Polygon2 : List<ArcSegment> {

		private List<Node2> Reflow(Polygon2 source, List<Node2> nodes)  {
			List<Node2> list = new List<Node2>();
			// An inactive node is discarded when its position matches either end of an active or
			// hidden node's segment.
			for (int outer = 0; outer < nodes.Count; outer++) {
				if (!nodes[outer].IsActive && !nodes[outer].IsHidden) {
					continue;
				}
				for (int inner = 0; inner < nodes.Count; inner++) {
					if (inner == outer || nodes[inner].IsActive) {
						continue;
					}
					if (ChartModel.Point3DEquals(nodes[inner].Position, nodes[outer].Item.GetStartPoint(), 522, 610)
						|| ChartModel.Point3DEquals(nodes[inner].Position, nodes[outer].Item.GetEndPoint(), 595, 571)) {
						nodes.RemoveAt(inner);
						// Removing an earlier element shifts the outer node down one slot; inner
						// steps back so the element that slid into the freed slot is still
						// checked.
						if (inner < outer) {
							outer--;
						}
						inner--;
					}
				}
			}
			nodes.Sort(new SortKeyComparer());
			bool previousWasSplit = false;
			for (int index = 0; index < nodes.Count; index++) {
				bool split = false;
				if (nodes[index].IsActive || nodes[index].IsHidden) {
					list.Add(nodes[index]);
				} else {
					Node2 node = null;
					Polygon2 pieces = nodes[index].Item.SplitOnPoint(nodes[index].Position);
					// Large arc pieces are rebuilt from their endpoints alone.
					if (pieces[0].IsLargeArc) {
						pieces[0] = new ArcSegment(pieces[0].GetStartPoint(), pieces[0].GetEndPoint(), null);
					}
					if (pieces[1].IsLargeArc) {
						pieces[1] = new ArcSegment(pieces[1].GetStartPoint(), pieces[1].GetEndPoint(), null);
					}
					// Consecutive splits of one segment share a chain: the previous remainder
					// piece is ended here and enabled instead of adding a new first piece.
					if (previousWasSplit) {
						node = list[list.Count - 1];
						node.Item.InitEndPoint(nodes[index].Position);
						node.IsEnabled = true;
						node.IsDirty = false;
						node.Parent = nodes[index].Parent;
					} else {
						node = new Node2();
						node.Item = pieces[0];
						node.Item.InitStartPoint(nodes[index].Item.GetStartPoint());
						node.Position = node.Item.GetStartPoint();
						node.Parent = nodes[index].Parent;
						list.Add(node);
					}
					// The remainder stays disabled and dirty unless the next node splits the same
					// segment.
					node = new Node2 {
						Item = pieces[1]
					};
					node.IsEnabled = false;
					node.IsDirty = true;
					node.Position = node.Item.GetStartPoint();
					list.Add(node);
					split = true;
					previousWasSplit = true;
				}
				int depth = nodes[index].Depth;
				int nextDepth;
				// The last node wraps to the first node's depth, closing the ring.
				if (index != nodes.Count - 1) {
					nextDepth = nodes[index + 1].Depth;
				} else {
					nextDepth = nodes[0].Depth;
				}
				// Gap filling waits until the last split on this segment, keeping previousWasSplit
				// set.
				if (split && index != nodes.Count - 1 && nodes[index].Depth == nodes[index + 1].Depth) {
					continue;
				}
				previousWasSplit = false;
				// Copies source segments strictly between the depths, wrapping past the end
				// otherwise: six segments, depth 4, next depth 1 add source[5] and source[0].
				if (depth + 1 <= nextDepth) {
					for (int i = depth + 1; i < nextDepth; i++) {
						Node2 item = new Node2 {
							Item = source[i]
						};
						item.IsEnabled = false;
						item.Position = item.Item.GetStartPoint();
						list.Add(item);
					}
				} else {
					for (int j = depth + 1; j < source.Count; j++) {
						Node2 item2 = new Node2 {
							Item = source[j]
						};
						item2.IsEnabled = false;
						item2.Position = item2.Item.GetStartPoint();
						list.Add(item2);
					}
					for (int k = 0; k < nextDepth; k++) {
						Node2 item3 = new Node2 {
							Item = source[k]
						};
						item3.IsEnabled = false;
						item3.Position = item3.Item.GetStartPoint();
						list.Add(item3);
					}
				}
			}
			// A segment shorter than the tolerance absorbs its successor when neither is enabled
			// or active.
			for (int current = 0; current < list.Count; current++) {
				if (!(list[current].Item.GetLength() < CurveGeometry.Tolerance)) {
					continue;
				}
				if (list[current].IsEnabled || list[current].IsActive) {
					continue;
				}
				int next = current + 1;
				if (next == list.Count) {
					next = 0;
				}
				if (list[next].IsEnabled || list[next].IsActive) {
					continue;
				}
				list[current].Item.InitEndPoint(list[next].Item.GetEndPoint());
				list.RemoveAt(next);
			}
			for (int position = 0; position < list.Count; position++) {
				list[position].Depth = position;
			}
			return list;
		}
	}
}
