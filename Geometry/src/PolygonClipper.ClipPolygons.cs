/*
 * Computes the pieces formed where two closed outlines cross, by turning both outlines into linked
 * lists of vertices and walking between them. First, subject edges that overlap a clip edge are
 * nudged off it. Then each proper crossing gets a pair of vertices linked to each other through
 * Parent. Once InsertIntersections has spliced those pairs into both lists, the method repeatedly
 * starts at an unvisited attached vertex and switches lists at every crossing until it returns to
 * the start. Each such closed walk becomes one simplified ShapeChain.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry {
    public partial class PolygonClipper {

		public static List<ShapeChain> ClipPolygons(ShapeChain subject, ShapeChain clip) {
			// Set only when a crossing that lies inside both arcs is built; it decides whether the
			// method gives up with null.
			bool found = false;
			LinkedList<Vertex2> subjectList = ToLinkedList(subject);
			LinkedList<Vertex2> clipList = ToLinkedList(clip);

			// Move apart edges that lie on top of each other.
			LinkedListNode<Vertex2> node = subjectList.First;
			while (node != null) {
				Vertex2 current = node.Value;
				LinkedListNode<Vertex2> other = clipList.First;
				while (other != null) {
					Vertex2 otherVertex = other.Value;
					Rect currentBounds = current.Node.Bounds;
					Rect otherBounds = otherVertex.Node.Bounds;
					Rect testBounds = current.Node.Bounds;
					// These bounds checks gate the costlier OverlapsArc test, so only edge pairs
					// whose boxes relate are examined.
					if (GraphLayer.RectContains(ref currentBounds, otherVertex.Node.Bounds, 479, 482)
						|| GraphLayer.RectContains(ref otherBounds, current.Node.Bounds, 218, 231)
						|| ActionPanel.RectsIntersect(ref testBounds, otherVertex.Node.Bounds, 700, 688)) {
						Arc2 arc = current.Node;
						Arc2 otherArc = otherVertex.Node;
						if (arc.OverlapsArc(otherArc)) {
							Logger.Write(StringDecoder.DecodeString5(1122166284));
							Point3D start = arc.StartPoint;
							Point3D end = arc.EndPoint;
							// A vertical overlapping edge is shifted sideways by twice
							// CurveMath.PointEpsilon, and the neighbours' shared endpoints follow, so the
							// outline stays closed.
							if (CoordinateReader.ReadPointX(ref start, 582, 545) == CoordinateReader.ReadPointX(ref end, 938, 973)) {
								start = arc.StartPoint;
								arc.StartPoint = new Point3D(CoordinateReader.ReadPointX(ref start, 273, 374) + CurveMath.PointEpsilon * 2, MainWindow.ReadPointY(ref start, 959, 913), ArcShape3.ExtractZ(ref start, 511, 414));
								end = arc.EndPoint;
								arc.EndPoint = new Point3D(CoordinateReader.ReadPointX(ref end, 580, 547) + CurveMath.PointEpsilon * 2, MainWindow.ReadPointY(ref end, 218, 244), ArcShape3.ExtractZ(ref end, 823, 854));
								// With no previous node the edge is the first, so in the closed
								// outline its predecessor is the last node; the Next branch wraps
								// to the first node the same way.
								if (node.Previous != null)
									node.Previous.Value.Node.EndPoint = arc.StartPoint;
								else
									subjectList.Last.Value.Node.EndPoint = arc.StartPoint;
								if (node.Next != null)
									node.Next.Value.Node.StartPoint = arc.EndPoint;
								else
									subjectList.First.Value.Node.StartPoint = arc.EndPoint;
							}
							// The horizontal test reads the endpoints after any vertical shift, so
							// an edge with equal X and equal Y at both ends is moved both sideways
							// and upward.
							start = arc.StartPoint;
							end = arc.EndPoint;
							if (MainWindow.ReadPointY(ref start, 278, 312) == MainWindow.ReadPointY(ref end, 168, 134)) {
								start = arc.StartPoint;
								arc.StartPoint = new Point3D(CoordinateReader.ReadPointX(ref start, 770, 869), MainWindow.ReadPointY(ref start, 199, 233) + CurveMath.PointEpsilon * 2, ArcShape3.ExtractZ(ref start, 510, 415));
								end = arc.EndPoint;
								arc.EndPoint = new Point3D(CoordinateReader.ReadPointX(ref end, 762, 669), MainWindow.ReadPointY(ref end, 526, 544) + CurveMath.PointEpsilon * 2, ArcShape3.ExtractZ(ref end, 916, 1013));
								if (node.Previous != null)
									node.Previous.Value.Node.EndPoint = arc.StartPoint;
								else
									subjectList.Last.Value.Node.EndPoint = arc.StartPoint;
								if (node.Next != null)
									node.Next.Value.Node.StartPoint = arc.EndPoint;
								else
									subjectList.First.Value.Node.StartPoint = arc.EndPoint;
							}
						}
					}
					other = other.Next;
				}
				node = node.Next;
			}

			// Create the crossing vertices.
			node = subjectList.First;
			while (node != null) {
				Vertex2 current = node.Value;
				LinkedListNode<Vertex2> other = clipList.First;
				while (other != null) {
					Vertex2 otherVertex = other.Value;
					Rect currentBounds = current.Node.Bounds;
					Rect otherBounds = otherVertex.Node.Bounds;
					Rect testBounds = current.Node.Bounds;
					if (GraphLayer.RectContains(ref currentBounds, otherVertex.Node.Bounds, 227, 222)
						|| GraphLayer.RectContains(ref otherBounds, current.Node.Bounds, 232, 213)
						|| ActionPanel.RectsIntersect(ref testBounds, otherVertex.Node.Bounds, 657, 669)) {
						Arc2 arc = current.Node;
						Arc2 otherArc = otherVertex.Node;
						// A reported point counts only if it lies on both arcs and is an endpoint
						// of neither, so outlines that merely touch at a vertex produce no
						// crossing.
						Point3D[] crossings = arc.IntersectWith(otherArc);
						foreach (Point3D crossing in crossings) {
							bool onArc = arc.ContainsPoint(crossing);
							bool onOtherArc = otherArc.ContainsPoint(crossing);
							bool arcEnd = arc.IsEndpoint(crossing);
							bool otherArcEnd = otherArc.IsEndpoint(crossing);

							if (onArc && onOtherArc && !arcEnd && !otherArcEnd) {
								Vertex2 subjectVertex = new Vertex2(node, crossing);
								Vertex2 clipVertex = new Vertex2(other, crossing);
								// The two vertices refer to each other so the walk below can jump
								// from one list to the other at this point.
								subjectVertex.Parent = clipVertex;
								clipVertex.Parent = subjectVertex;
								found = true;
							}
						}
					}
					other = other.Next;
				}
				node = node.Next;
			}
			// Callers get null rather than an empty list when the outlines never properly cross.
			if (!found)
				return null;

			// Both lists need their crossing vertices in place before the walk, because list
			// switching happens only through them.
			InsertIntersections(subjectList, clip);
			InsertIntersections(clipList, subject);
			List<ShapeChain> result = new List<ShapeChain>();

			// Each pass builds one output chain; the loop returns once no start vertex remains.
			for (;;) {
				ShapeChain chain = new ShapeChain();
				LinkedListNode<Vertex2> first = subjectList.First;
				// A start must be unmarked, attached to a partner and not of kind Exit, which
				// keeps any vertex from starting a second piece.
				while (first != null && (first.Value.IsMarked || !first.Value.IsAttached || first.Value.Link == NodeKind.Exit))
					first = first.Next;
				if (first == null)
					return result;

				LinkedList<Vertex2> currentList = subjectList;
				node = first;
				do {
					chain.AddLast(node.Value.Node);
					// Marking here is what lets the start search skip vertices already used by an
					// earlier piece.
					node.Value.IsMarked = true;

					if (node.Value.IsAttached) {
						Vertex2 partner = node.Value.Parent;
						// When the partner's edge is closed or sweeps 359 degrees or more, it was
						// not inserted, so the walk resumes at the first vertex of the list it
						// switches to instead.
						if (partner.Node.IsClosed || partner.Node.IsCurved && partner.Node.SweepAngle >= 359)
							partner = (ReferenceEquals(currentList, subjectList) ? clipList : subjectList).First.Value;
						// The walk jumps to the partner's list node and then, in the other list,
						// searches forward for the partner vertex, wrapping to the list's start
						// when it runs off the end.
						node = node.Value.Parent.ListNode;
						if (!ReferenceEquals(currentList, subjectList))
							currentList = subjectList;
						else
							currentList = clipList;
						while (!ReferenceEquals(node.Value, partner)) {
							node = node.Next;
							if (node == null)
								node = currentList.First;
						}
						// The arc just added is replaced by the partner's arc, so the chain
						// follows the other outline from the crossing onward.
						chain.RemoveLast();
						chain.AddLast(node.Value.Node);
						node.Value.IsMarked = true;
					}

					// The walk advances with wraparound and stops only when it reaches the start
					// node again, which lies in subjectList.
					node = node.Next;
					if (node == null)
						node = currentList.First;
				} while (node != first);

				if (chain.Count > 0) {
					// ClipPolygons is static, so a new instance is created to call SimplifySegment
					// on the finished chain.
					PolygonClipper clipper = new PolygonClipper();
					clipper.SimplifySegment(chain);
					result.Add(chain);
				}
			}
		}
    }
}
