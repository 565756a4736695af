/*
 * Clips one closed outline of arc and line segments against another and returns the closed
 * contours that result. It works on copies of both outlines. First it cleans them up: it drops
 * segments shorter than the tolerance, splits each large arc into four pieces, snaps nearly
 * coincident end points together and splits overlapping segments at each other's ends. Next it
 * records each crossing or touching point as a pair of nodes, one per outline, whose shared Parent
 * joins them. It then walks these nodes, jumping between the two outlines at paired nodes, to
 * chain segments into contours. Only contours that close are returned.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class Polygon2 : List<ArcSegment>
	{
		/// <summary>
		/// Returns an empty list when the outlines neither cross nor touch, and also when an
		/// exception is caught before any contour is finished.
		/// </summary>
		protected List<Polygon2> ClipAgainst(Polygon2 other)
		{
			List<Polygon2> result = new List<Polygon2>();
			
			// Any exception here is logged and the method returns whatever contours it has
			// collected so far, instead of throwing.
			try {
				
				// Marks the time of the last ControlHelpers.Initialize call, so the long loops
				// below make that call at most about once every 250 ms.
				int lastTick = Environment.TickCount;
				Polygon2 first = null, second = null;
				
				// If this outline begins with a large arc and the other one does not, the other
				// outline is used as the first operand.
				if (this[0].IsLargeArc && !other[0].IsLargeArc) {
					first = other.Clone();
					second = this.Clone();
				} else {
					first = this.Clone();
					second = other.Clone();
				}
				
				first.SortSegmentLoops();
				second.SortSegmentLoops();
				
				// A segment shorter than the tolerance is removed and the previous segment is
				// extended to its end point, so the loop has no gap. At index 0 the last segment
				// is the previous one. i-- makes the loop check the segment that moved into the
				// freed slot.
				for (int i = 0; i < first.Count; i++)
					if (first[i].GetLength() < CurveGeometry.Tolerance) {
						if (i > 0)
							first[i - 1].InitEndPoint(first[i].GetEndPoint());
						else first[first.Count - 1].InitEndPoint(first[i].GetEndPoint());
						first.RemoveAt(i--);
					}
				
				for (int i = 0; i < second.Count; i++)
					if (second[i].GetLength() < CurveGeometry.Tolerance) {
						if (i > 0)
							second[i - 1].InitEndPoint(second[i].GetEndPoint());
						else second[second.Count - 1].InitEndPoint(second[i].GetEndPoint());
						second.RemoveAt(i--);
					}
				
				// A large arc is cut at half its length, and each half is cut again, giving four
				// quarters in order. For an arc of length 8 the pieces have length 2 each and
				// replace the original at position i.
				for (int i = 0; i < first.Count; i++)
				{
					ArcSegment segment = first[i];
					if (segment.IsLargeArc == true) 
					{
						Polygon2 pieces = segment.SplitByLength(segment.GetLength() / 2);
						pieces.InsertRange(1, pieces[0].SplitByLength(pieces[0].GetLength() / 2));
						pieces.RemoveAt(0);
						pieces.InsertRange(3, pieces[2].SplitByLength(pieces[2].GetLength() / 2));
						pieces.RemoveAt(2);
						first.InsertRange(i +1, pieces);
						// After the original is removed, the quarters sit at i..i+3. This
						// increment and the loop's own increment move i on by two, so the scan
						// resumes at the third quarter.
						first.RemoveAt(i++);
					}
				}
				
				for (int i = 0; i < second.Count; i++)
				{
					ArcSegment segment = second[i];
					if (segment.IsLargeArc == true)
					{
						Polygon2 pieces = segment.SplitByLength(segment.GetLength() / 2);
						pieces.InsertRange(1, pieces[0].SplitByLength(pieces[0].GetLength() / 2));
						pieces.RemoveAt(0);
						pieces.InsertRange(3, pieces[2].SplitByLength(pieces[2].GetLength() / 2));
						pieces.RemoveAt(2);
						second.InsertRange(i +1, pieces);
						second.RemoveAt(i++);
					}
				}
				
				first.IsClosed2(true);
				second.IsClosed2(true);
				

				// First pairwise pass. Each segment of the first outline is compared with every
				// segment of the second to snap their ends together and split any overlaps.
				for (int indexA = 0; indexA < first.Count; indexA++)
				for (int indexB = 0; indexB < second.Count; indexB++) {
					
					ArcSegment segA = first[indexA];
					ArcSegment segB = second[indexB];

					
				try {
					// When an end of segB lies within the tolerance of an end of segA but is not
					// equal to it, segB's end is moved onto segA's exact point. Later equality
					// tests then see the two as the same point.
					if (segA.GetStartPoint() != segB.GetStartPoint()) {
						if (Point3DExtensions.Distance3D(segA.GetStartPoint(), segB.GetStartPoint()) < CurveGeometry.Tolerance) {
							segB.InitStartPoint(segA.GetStartPoint());
							// The neighbouring segment in the second outline is moved too,
							// wrapping around the ends of the list, so that outline stays
							// connected.
							if (indexB > 0)
								second[indexB - 1].InitEndPoint(segB.GetStartPoint());
							else second[second.Count-1].InitEndPoint(segB.GetStartPoint());
						}
					}
					if (segA.GetStartPoint() != segB.GetEndPoint()) {
						if (Point3DExtensions.Distance3D(segA.GetStartPoint(), segB.GetEndPoint()) < CurveGeometry.Tolerance) {
							segB.InitEndPoint(segA.GetStartPoint());
							if (indexB < second.Count-1)
								second[indexB + 1].InitStartPoint(segB.GetEndPoint());
							else second[0].InitStartPoint(segB.GetEndPoint());
						}
					}

					if (segA.GetEndPoint() != segB.GetEndPoint()) {
						if (Point3DExtensions.Distance3D(segA.GetEndPoint(), segB.GetEndPoint()) < CurveGeometry.Tolerance) {
							segB.InitEndPoint(segA.GetEndPoint());
							if (indexB < second.Count-1)
								second[indexB + 1].InitStartPoint(segB.GetEndPoint());
							else second[0].InitStartPoint(segB.GetEndPoint());
						}
					}
					if (segA.GetEndPoint() != segB.GetStartPoint()) {
						if (Point3DExtensions.Distance3D(segA.GetEndPoint(), segB.GetStartPoint()) < CurveGeometry.Tolerance) {
							segB.InitStartPoint(segA.GetEndPoint());
							if (indexB > 0)
								second[indexB - 1].InitEndPoint(segB.GetStartPoint());
							else second[second.Count-1].InitEndPoint(segB.GetStartPoint());
						}
					}

				} catch (Exception ex) {
					// A failure in the snapping for one pair is logged, and the overlap check for
					// that pair still runs.
					FileLogger.Acknowledge(ex.Message);
				}

					// Two segments that overlap and are adjacent are each cut wherever the other's
					// start or end point falls strictly inside them. Points that already sit on an
					// end of the segment cause no cut.
					if (segA.OverlapsWith(segB) && segA.IsAdjacentTo(segB)) {
						Polygon2 piecesA = new Polygon2();
						Polygon2 piecesB = new Polygon2();
						piecesA.Add(segA);
						piecesB.Add(segB);
						
						// New pieces are added to the end of the list and the piece that was cut
						// is removed. v-- keeps the loop on the right position, so every new piece
						// is checked against the remaining point as well.
						for (int v = 0; v < piecesA.Count; v++) {
							if (piecesA[v].ContainsPoint(segB.GetStartPoint()) && piecesA[v].GetStartPoint() != segB.GetStartPoint() && piecesA[v].GetEndPoint() != segB.GetStartPoint()) {
								piecesA.AddRange(piecesA[v].SplitOnPoint(segB.GetStartPoint()));
								piecesA.RemoveAt(v);
								v--;
							}
							else if (piecesA[v].ContainsPoint(segB.GetEndPoint()) && piecesA[v].GetStartPoint() != segB.GetEndPoint() && piecesA[v].GetEndPoint() != segB.GetEndPoint()) {
								piecesA.AddRange(piecesA[v].SplitOnPoint(segB.GetEndPoint()));
								piecesA.RemoveAt(v);
								v--;
							}
						}
						
						for (int w = 0; w < piecesB.Count; w++) {
							if (piecesB[w].ContainsPoint(segA.GetStartPoint()) && piecesB[w].GetStartPoint() != segA.GetStartPoint() && piecesB[w].GetEndPoint() != segA.GetStartPoint()) {
								piecesB.AddRange(piecesB[w].SplitOnPoint(segA.GetStartPoint()));
								piecesB.RemoveAt(w);
								w--;
							}
							else if (piecesB[w].ContainsPoint(segA.GetEndPoint()) && piecesB[w].GetStartPoint() != segA.GetEndPoint() && piecesB[w].GetEndPoint() != segA.GetEndPoint()) {
								piecesB.AddRange(piecesB[w].SplitOnPoint(segA.GetEndPoint()));
								piecesB.RemoveAt(w);
								w--;
							}
						}
						
						// The pieces replace segA in place. Decrementing indexA lets the outer
						// loop's increment bring it back to the first new piece. An index of -1 is
						// raised to 0.
						if (piecesA.Count > 1) {
							first.InsertRange(indexA + 1, piecesA);
							first.RemoveAt(indexA--);
							if (indexA == -1)
								indexA = 0;
						}
						
						// The pieces replace segB. Setting indexB to Count ends the inner loop, so
						// the split second outline is only scanned again on the next outer step.
						if (piecesB.Count > 1) {
							second.InsertRange(indexB + 1, piecesB);
							second.RemoveAt(indexB);
							indexB = second.Count;
						}
					}
					
					// If more than 250 ms have passed on the tick counter,
					// ControlHelpers.Initialize is called and the timer restarts.
					if (Environment.TickCount - lastTick > 250) {
						ControlHelpers.Initialize();
						lastTick = Environment.TickCount;
					}
				}
				
				// Both outlines are reset once their segment lists have been edited, before any
				// bounds or containment tests run on them.
				first.ResetCache();
				second.ResetCache();
				
				// Each event adds one node to nodesA and one to nodesB. The two nodes share a
				// fresh Parent placeholder, and Depth holds each segment's index in its own
				// outline.
				List<Node2> nodesA = new List<Node2>();
				List<Node2> nodesB = new List<Node2>();
				bool hasCrossings = false;
				
				for (int indexA = 0; indexA < first.Count; indexA++)
				for (int indexB = 0; indexB < second.Count; indexB++) {
					
					ArcSegment segA = first[indexA];
					ArcSegment segB = second[indexB];
					
					// Segment pairs whose bounding boxes neither intersect nor contain one another
					// cannot meet, so they are skipped.
					if (segA.GetBounds().IntersectsWith(segB.GetBounds()) || segA.GetBounds().Contains(segB.GetBounds()) || segB.GetBounds().Contains(segA.GetBounds())) {
						
						// Pairs that do not match become active nodes at their start points. This
						// branch does not set hasCrossings.
						if (!segA.MatchesSegment(segB)) {
							Node2 nodeA = new Node2();
							nodeA.IsActive = true;
							nodeA.Item = segA;
							nodeA.Position = segA.GetStartPoint();
							nodeA.Depth = indexA;
							Node2 nodeB = new Node2();
							nodeB.IsActive = true;
							nodeB.Item = segB;
							nodeB.Position = segB.GetStartPoint();
							nodeB.Depth = indexB;
							nodeA.Parent = new Node2();
							nodeB.Parent = nodeA.Parent;
							nodesA.Add(nodeA);
							nodesB.Add(nodeB);
						}
						else if (segA.ConnectsTo(segB)) {
							Node2 nodeA = new Node2();
							Node2 nodeB = new Node2();
							nodeA.Item = segA;
							nodeA.Position = segA.GetStartPoint();
							nodeA.Parent = new Node2();
							nodeA.Depth = indexA;
							nodeA.IsHidden = true;
							nodeB.Item = segB;
							nodeB.Position = segB.GetStartPoint();
							nodeB.Parent = nodeA.Parent;
							nodeB.Depth = indexB;
							nodeB.IsHidden = true;
							nodesA.Add(nodeA);
							nodesB.Add(nodeB);
							hasCrossings = true;
						}
						else {
							// For an intersection point to count, it must lie on both segments.
							Point3D[] intersections = segA.IntersectWith(segB);
							if (intersections.Length > 0) {
								foreach (Point3D point in intersections) {
									bool onA = segA.ContainsPoint(point);
									bool onB = segB.ContainsPoint(point);
									bool nearEndA = segA.IsNearEndPoint(point);
									bool nearEndB = segB.IsNearEndPoint(point);
									
									if (onA && onB && !nearEndA && !nearEndB) {
										// This is a tangent test. The vector from the point to the
										// arc's centre is perpendicular to the line there (dot
										// product near zero), and both line ends lie outside the
										// circle. Example: centre (0,0), radius 1, point (1,0),
										// line from (1,2) to (1,-2). The vectors (-1,0) and (0,2)
										// have a dot product of 0, and both ends are √5 > 1 from
										// the centre, so the touch is not treated as a crossing.
										if (segA.IsArc && segB.IsLine()) {
											double centerX = segA.GetCenterPoint().X - point.X;
											double centerY = segA.GetCenterPoint().Y - point.Y;
											double lineX = segB.GetStartPoint().X - point.X;
											double lineY = segB.GetStartPoint().Y - point.Y;
											if (Math.Abs(centerX * lineX + centerY * lineY) < CurveGeometry.Tolerance
												&& Point3DExtensions.Distance3D(segA.GetCenterPoint(), segB.GetStartPoint()) > segA.Radius
												&& Point3DExtensions.Distance3D(segA.GetCenterPoint(), segB.GetEndPoint()) > segA.Radius)
												onA = false;
										}
										else if (segA.IsLine() && segB.IsArc) {
											double centerX = segB.GetCenterPoint().X - point.X;
											double centerY = segB.GetCenterPoint().Y - point.Y;
											double lineX = segA.GetStartPoint().X - point.X;
											double lineY = segA.GetStartPoint().Y - point.Y;
											if (Math.Abs(centerX * lineX + centerY * lineY) < CurveGeometry.Tolerance
												&& Point3DExtensions.Distance3D(segB.GetCenterPoint(), segA.GetStartPoint()) > segB.Radius
												&& Point3DExtensions.Distance3D(segB.GetCenterPoint(), segA.GetEndPoint()) > segB.Radius)
												onA = false;
										}
									}
									
									// A node pair is placed at the point when it is interior to
									// both segments. It is also placed when it is interior to one
									// segment and lands exactly on the other's end point.
									if (onA && onB && ((!nearEndA && !nearEndB)
										|| (!nearEndA && nearEndB && Point3DExtensions.Distance3D(point, segB.GetEndPoint()) < CurveGeometry.Tolerance)
										|| (nearEndA && !nearEndB && Point3DExtensions.Distance3D(point, segA.GetEndPoint()) < CurveGeometry.Tolerance))) {
										Node2 nodeA = new Node2();
										Node2 nodeB = new Node2();
										nodeA.Item = segA;
										nodeA.Position = point;
										nodeA.Parent = new Node2();
										nodeA.Depth = indexA;
										nodeB.Item = segB;
										nodeB.Position = point;
										nodeB.Parent = nodeA.Parent;
										nodeB.Depth = indexB;
										nodesA.Add(nodeA);
										nodesB.Add(nodeB);
										hasCrossings = true;
									}
									else if (onA && onB && Point3DExtensions.Distance3D(segA.GetStartPoint(), segB.GetEndPoint()) < CurveGeometry.Tolerance) {
										Node2 nodeA = new Node2();
										Node2 nodeB = new Node2();
										nodeA.Item = segA;
										nodeA.Position = segA.GetStartPoint();
										nodeA.Parent = new Node2();
										nodeA.Depth = indexA;
										nodeB.Item = segB;
										nodeB.Position = segA.GetStartPoint();
										nodeB.Parent = nodeA.Parent;
										nodeB.Depth = indexB;
										nodesA.Add(nodeA);
										nodesB.Add(nodeB);
										hasCrossings = true;
									}
									else if (onA && onB && Point3DExtensions.Distance3D(segB.GetStartPoint(), segA.GetEndPoint()) < CurveGeometry.Tolerance) {
										Node2 nodeA = new Node2();
										Node2 nodeB = new Node2();
										nodeA.Item = segA;
										nodeA.Position = segB.GetStartPoint();
										nodeA.Parent = new Node2();
										nodeA.Depth = indexA;
										nodeB.Item = segB;
										nodeB.Position = segB.GetStartPoint();
										nodeB.Parent = nodeA.Parent;
										nodeB.Depth = indexB;
										nodesA.Add(nodeA);
										nodesB.Add(nodeB);
										hasCrossings = true;
									}
								}
							}
							else {
								// Segments that do not intersect still produce a node pair when
								// one segment's start meets the other's end within the tolerance.
								// The pair is placed at that touch point.
								Point3D touchPoint = segA.GetStartPoint();
								bool touches = false;
								if (Point3DExtensions.Distance3D(segA.GetStartPoint(), segB.GetEndPoint()) < CurveGeometry.Tolerance)
									touches = true;
								else if (Point3DExtensions.Distance3D(segA.GetEndPoint(), segB.GetStartPoint()) < CurveGeometry.Tolerance) {
									touches = true;
									touchPoint = segA.GetEndPoint();
								}
								
								if (touches) {
									Node2 nodeA = new Node2();
									Node2 nodeB = new Node2();
									nodeA.Item = segA;
									nodeA.Position = touchPoint;
									nodeA.Parent = new Node2();
									nodeA.Depth = indexA;
									nodeB.Item = segB;
									nodeB.Position = touchPoint;
									nodeB.Parent = nodeA.Parent;
									nodeB.Depth = indexB;
									nodesA.Add(nodeA);
									nodesB.Add(nodeB);
									hasCrossings = true;
								}
							}
						}
					}
					
					if (Environment.TickCount - lastTick > 250) {
						ControlHelpers.Initialize();
						lastTick = Environment.TickCount;
					}
				}
				
				// Without crossings or touches there is nothing to clip, so the empty result is
				// returned.
				if (!hasCrossings)
					return result;
				
				// The node lists are passed through Reflow together with their outlines. From here
				// on, each node's Depth is used as its position in its own node list.
				nodesA = this.Reflow(first, nodesA);
				nodesB = this.Reflow(second, nodesB);
				
				// Nodes that share a placeholder Parent are linked to each other, so a node's
				// Parent becomes its partner on the other outline.
				foreach (Node2 nodeA in nodesA)
					foreach (Node2 nodeB in nodesB)
						if (nodeA.Parent != null && nodeA.Parent == nodeB.Parent) {
							nodeA.Parent = nodeB;
							nodeB.Parent = nodeA;
							if (Environment.TickCount - lastTick > 250) {
								ControlHelpers.Initialize();
								lastTick = Environment.TickCount;
							}
						}
				
				// Each pass of this loop tries to build one contour. The loop ends once no usable
				// start node remains, or once every node in either list is locked.
				while (true) {
					List<Node2> currentList = nodesA;
					bool found = false;
					int startIndex = 0;
					bool allLockedA = true;
					bool allLockedB = true;
					
					foreach (Node2 node in nodesA)
						if (!node.IsLocked) {
							allLockedA = false;
							break;
						}
					
					foreach (Node2 node in nodesB)
						if (!node.IsLocked) {
							allLockedB = false;
							break;
						}
					
					// The start node must be unused, not hidden, unlocked, and lie outside the
					// opposite outline. nodesA is searched first, then nodesB against the first
					// outline.
					for (startIndex = 0; startIndex < nodesA.Count; startIndex++) {
						if (!nodesA[startIndex].IsDirty && !nodesA[startIndex].IsHidden && !nodesA[startIndex].IsLocked && !second.ContainsPoint(nodesA[startIndex].Position)) {
							found = true;
							break;
						}
					}
					
					if (startIndex == nodesA.Count) {
						for (startIndex = 0; startIndex < nodesB.Count; startIndex++) {
							if (!nodesB[startIndex].IsDirty && !nodesB[startIndex].IsHidden && !nodesB[startIndex].IsLocked && !first.ContainsPoint(nodesB[startIndex].Position)) {
								found = true;
								currentList = nodesB;
								break;
							}
						}
					}
					
					if (!found || allLockedA || allLockedB)
						break;
					
					int index = startIndex;
					Polygon2 contour = new Polygon2();
					// The tag holds the nodes consumed, in the same order as the segments added to
					// the contour.
					contour.tag = new List<Node2>();
					Polygon2 swap;
					
					// The walk stops when it returns to the start index in nodesA, when the
					// contour closes, when it reaches a locked node, or when the contour holds as
					// many segments as there are nodes in total.
					do {
						// A node that is not enabled contributes its segment and is locked, then
						// the walk moves to the next node.
						if (!currentList[index].IsEnabled) {
							(contour.tag as List<Node2>).Add(currentList[index]);
							contour.Add(currentList[index].Item);
							currentList[index].IsLocked = true;
						}
						else if (currentList[index].IsActive) {
							// Takes in a run of consecutive active, unlocked nodes, wrapping
							// around the list, until one fails the test or the contour closes.
							while (currentList[index].IsActive && !currentList[index].IsLocked && !contour.IsClosedLoop()) {
								(contour.tag as List<Node2>).Add(currentList[index]);
								contour.Add(currentList[index].Item);
								currentList[index].IsLocked = true;
								index++;
								if (index == currentList.Count)
									index = 0;
							}
							
							// Steps back to the last node that was consumed, because the run loop
							// leaves index one past it.
							index--;
							if (index == -1)
								index = currentList.Count - 1;
							
							int nextIndex = index + 1;
							if (nextIndex == currentList.Count)
								nextIndex = 0;
							
							// If the following node is enabled, or its segment ends inside the
							// opposite outline, the walk crosses to the partner's position in the
							// other list. first and second are swapped along with the list.
							if (currentList[nextIndex].IsEnabled || second.ContainsPoint(currentList[nextIndex].Item.GetEndPoint())) {
								index = currentList[index].Parent.Depth;
								swap = first;
								first = second;
								second = swap;
								currentList = currentList == nodesA ? nodesB : nodesA;
							}
						}
						else if (currentList[index].IsHidden) {
							// A hidden node locks its partner and crosses straight to the
							// partner's position in the other list.
							currentList[index].Parent.IsLocked = true;
							index = currentList[index].Parent.Depth;
							swap = first;
							first = second;
							second = swap;
							currentList = currentList == nodesA ? nodesB : nodesA;
							if (index == currentList.Count)
								index = 0;
						}
						else {
							// Each enabled node adds its segment, then the walk continues in the
							// other list just after the partner's position, swapping the outlines.
							while (currentList[index].IsEnabled && !contour.IsClosedLoop()) {
								(contour.tag as List<Node2>).Add(currentList[index]);
								contour.Add(currentList[index].Item);
								currentList[index].IsLocked = true;
								
								int savedIndex = index;
								index = currentList[index].Parent.Depth + 1;
								swap = first;
								first = second;
								second = swap;
								
								List<Node2> previousList = currentList;
								currentList = currentList == nodesA ? nodesB : nodesA;
								if (index == currentList.Count)
									index = 0;
								
								bool skipped = false;
								// If the segment reached there is shorter than the tolerance and
								// its midpoint lies inside the opposite outline, that node and the
								// next one are locked. The walk then returns to the previous list
								// just after savedIndex.
								if (currentList[index].Item.GetLength() < CurveGeometry.Tolerance) {
									Polygon2 otherPolygon = second;
									if (otherPolygon.ContainsPoint(currentList[index].Item.GetMidpoint())) {
										skipped = true;
										currentList[index].IsLocked = true;
										if (index == currentList.Count - 1)
											currentList[0].IsLocked = true;
										else currentList[index + 1].IsLocked = true;
										
										swap = first;
										first = second;
										second = swap;
										currentList = currentList == nodesA ? nodesB : nodesA;
										index = savedIndex + 1;
										if (index == currentList.Count)
											index = 0;
									}
								}
								
								// When nothing was skipped, the node after savedIndex in the
								// previous list is locked, so it cannot start or rejoin another
								// contour.
								if (!skipped) {
									try {
										if (savedIndex < previousList.Count - 1)
											previousList[savedIndex + 1].IsLocked = true;
										else previousList[0].IsLocked = true;
									} catch (Exception ex) {
										FileLogger.Acknowledge(ex.Message);
									}
								}
							}
							
							// If the chain stopped short of closing, the node it reached is added
							// as long as it is still unlocked.
							if (!contour.IsClosedLoop() && !currentList[index].IsLocked) {
								contour.Add(currentList[index].Item);
								(contour.tag as List<Node2>).Add(currentList[index]);
								currentList[index].IsLocked = true;
							}
						}
						
						// Moves to the next node in the current list, wrapping to 0 at the end.
						index++;
						if (index == currentList.Count)
							index = 0;
						
						if (Environment.TickCount - lastTick > 250) {
							ControlHelpers.Initialize();
							lastTick = Environment.TickCount;
						}
						
						// Checks the contour's segment count against the total number of nodes and
						// flushes the log when the count exceeds it.
						if (contour.Count > nodesA.Count + nodesB.Count)
							FileLogger.Flush();
						
					} while (!(index == startIndex && currentList == nodesA) && !contour.IsClosedLoop() && !currentList[index].IsLocked && contour.Count < nodesA.Count + nodesB.Count);
					
					// Only a non-empty contour that closes is kept. A chain that stopped early is
					// dropped, but its nodes stay locked.
					if (contour.Count > 0 && contour.IsClosedLoop())
						result.Add(contour);
				}
				
				// Each resulting contour has its segment loops sorted and is reset before it is
				// returned.
				foreach (Polygon2 polygon in result) {
					polygon.SortSegmentLoops();
					polygon.ResetCache();
				}
				
			} catch (Exception ex) {
				FileLogger.Acknowledge(ex.Message);
			}
			
			return result;
		}
	}
}
