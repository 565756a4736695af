/*
 * Clips one outline of line and arc pieces against another by holding each as a linked list of
 * Vertex2 entries. Overlapping pieces of the first list are nudged apart, and crossings found
 * inside both pieces are paired through Parent. InsertIntersections then splits each list at its
 * crossings and tags each new vertex Inside or Outside of the other shape. Clip repeatedly traces
 * a chain from an unvisited Inside crossing, switching lists at each crossing, and IsMarked stops
 * a crossing from starting a second chain.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry {
public partial class PolygonClipper {
/// <summary>
/// Returns null when no interior crossing exists; otherwise returns a list, which is empty if no
/// crossing qualifies as a start.
/// </summary>
public static List<ShapeChain> Clip(ShapeChain first, ShapeChain second)
{
bool found = false;
LinkedList<Vertex2> firstList = ToLinkedList(first);
LinkedList<Vertex2> secondList = ToLinkedList(second);
LinkedListNode<Vertex2> outer = firstList.First;
while (outer != null) {
Vertex2 outerVertex = outer.Value;
LinkedListNode<Vertex2> inner = secondList.First;
while (inner != null) {
Vertex2 innerVertex = inner.Value;
if (outerVertex.Node.Bounds.Contains(innerVertex.Node.Bounds) || innerVertex.Node.Bounds.Contains(outerVertex.Node.Bounds) || outerVertex.Node.Bounds.IntersectsWith(innerVertex.Node.Bounds)) { //quick bounds test
Arc2 arc = outerVertex.Node;
Arc2 other = innerVertex.Node;
// An overlapping axis-aligned piece is shifted off the line it shares. Neighbouring pieces are
// moved with it so the outline stays joined.
if (arc.OverlapsArc(other)) {
Logger.Write(StringDecoder.ResolveString(1296867217));
// Example: a piece from (5,0) to (5,10) becomes (5+2ε,0) to (5+2ε,10).
if (arc.StartPoint.X == arc.EndPoint.X) {
arc.StartPoint = new Point3D(arc.StartPoint.X + CurveMath.Epsilon*2, arc.StartPoint.Y, arc.StartPoint.Z);
arc.EndPoint = new Point3D(arc.EndPoint.X + CurveMath.Epsilon*2, arc.EndPoint.Y, arc.EndPoint.Z);
// The first node has no Previous, so the wrap goes to the last node. Likewise, the last node's
// Next wraps to the first.
if (outer.Previous != null) {
outer.Previous.Value.Node.EndPoint = arc.StartPoint;
}
else {
firstList.Last.Value.Node.EndPoint = arc.StartPoint;
}
if (outer.Next != null) {
outer.Next.Value.Node.StartPoint = arc.EndPoint;
}
else {
firstList.First.Value.Node.StartPoint = arc.EndPoint;
}
}
if (arc.StartPoint.Y == arc.EndPoint.Y) {
arc.StartPoint = new Point3D(arc.StartPoint.X, arc.StartPoint.Y + CurveMath.Epsilon*2, arc.StartPoint.Z);
arc.EndPoint = new Point3D(arc.EndPoint.X, arc.EndPoint.Y + CurveMath.Epsilon*2, arc.EndPoint.Z);
if (outer.Previous != null) {
outer.Previous.Value.Node.EndPoint = arc.StartPoint;
}
else {
firstList.Last.Value.Node.EndPoint = arc.StartPoint;
}
if (outer.Next != null) {
outer.Next.Value.Node.StartPoint = arc.EndPoint;
}
else {
firstList.First.Value.Node.StartPoint = arc.EndPoint;
}
}
}
}
inner = inner.Next;
}
outer = outer.Next;
}
// Traverse and link the arcs from each polygon
outer = firstList.First;
while (outer != null) {
Vertex2 outerVertex = outer.Value;
LinkedListNode<Vertex2> inner = secondList.First;
while (inner != null) {
Vertex2 innerVertex = inner.Value;
if (outerVertex.Node.Bounds.Contains(innerVertex.Node.Bounds) || innerVertex.Node.Bounds.Contains(outerVertex.Node.Bounds) || outerVertex.Node.Bounds.IntersectsWith(innerVertex.Node.Bounds)) { //quick bounds test
Arc2 arc = outerVertex.Node;
Arc2 other = innerVertex.Node;
Point3D[] intersections = arc.IntersectWith(other);
foreach(Point3D point in intersections) {
bool onArc = arc.ContainsPoint(point);
bool onOther = other.ContainsPoint(point);
bool endOfArc = arc.IsEndpoint(point);
bool endOfOther = other.IsEndpoint(point);
// Only points inside both pieces count, so touching at an endpoint never sets found.
if (onArc && onOther && !endOfArc && !endOfOther) {
Vertex2 arcVertex = new Vertex2(outer, point);
Vertex2 otherVertex = new Vertex2(inner, point);
arcVertex.Parent = otherVertex;
otherVertex.Parent = arcVertex;
found = true;
}
}
}
inner = inner.Next;
}
outer = outer.Next;
}
if (!found) {
return null;
}
// Both lists must be split before tracing, and each list is classified against the opposite shape.
InsertIntersections(firstList, second);
InsertIntersections(secondList, first);
List<ShapeChain> results = new List<ShapeChain>();
while (true) {
ShapeChain result = new ShapeChain();
// traverse non-intersecting points until first intersection point
LinkedListNode<Vertex2> start = firstList.First;
while (start != null) {
// Tracing starts only at an unvisited crossing whose preceding piece lies inside the other
// outline; the loop ends once no such crossing is left.
if (!start.Value.IsMarked && start.Value.IsAttached && start.Value.Link == NodeKind.Inside) {
break;
}
start = start.Next;
}
if (start == null) {
return results;
}
// Tracing can move between the two lists, so currentList records which one current belongs to.
LinkedList<Vertex2> currentList = firstList;
LinkedListNode<Vertex2> current = start;
do {
result.AddLast(current.Value.Node);
current.Value.IsMarked = true;
if (current.Value.IsAttached) {
Vertex2 partner = current.Value.Parent;
// At a crossing the trace jumps to the partner on the other outline, and the piece just added is
// replaced by the partner's piece. A partner whose piece is closed or sweeps 359 degrees or more was
// not inserted, so the trace goes to the first vertex of the list it switches to instead.
if (partner.Node.IsClosed || partner.Node.IsCurved && partner.Node.SweepAngle >= 359) {
partner = (currentList == firstList ? secondList : firstList).First.Value;
}
// Starts at the partner's list node, then walks forward with wrap-around until it reaches the
// chosen partner.
current = current.Value.Parent.ListNode;
currentList = currentList == firstList ? secondList : firstList;
// search the other polygon for the partner
while (current.Value != partner) {
current = current.Next ?? currentList.First;
}
result.RemoveLast();
result.AddLast(current.Value.Node);
current.Value.IsMarked = true;
}
// Steps forward with wrap-around; the chain closes once the trace comes back to start.
current = current.Next ?? currentList.First;
}
while (current != start);
// Each non-empty chain is simplified before it is added to the results.
if (result.Count > 0) {
PolygonClipper simplifier = new PolygonClipper();
simplifier.SimplifySegment(result);
results.Add(result);
}
}
}
/// <summary>
/// Creates one Vertex2 per arc, keeping the order of the shape.
/// </summary>
protected static LinkedList<Vertex2> ToLinkedList(ShapeChain shape) {
LinkedList<Vertex2> list = new LinkedList<Vertex2>();
foreach(Arc2 arc in shape) {
list.AddLast(new Vertex2(arc));
}
return list;
}
/// <summary>
/// Splits each piece that has Neighbors at those positions and inserts the neighbours after it in
/// sorted order. Each inserted vertex is tagged by whether the midpoint of the piece just before it
/// lies inside shape.
/// </summary>
protected static void InsertIntersections(LinkedList<Vertex2> list,ShapeChain shape) {
LinkedListNode<Vertex2> node = list.First;
while (node != null) {
if (node.Value.Neighbors != null && node.Value.Neighbors.Count > 0) {
node.Value.SortNeighbors();
List<Vertex2> neighbors = node.Value.Neighbors;
// A closed piece has no ends to split at, so it is rebuilt from arcs that run between consecutive
// crossings around the centre.
if (node.Value.Node.IsClosed) {
LinkedListNode<Vertex2> circleNode = node;
Point3D circleStart = new Point3D(node.Value.Node.CenterPoint.X + node.Value.Node.Radius, node.Value.Node.CenterPoint.Y, node.Value.Node.CenterPoint.Z);
bool clockwise = node.Value.Node.IsClockwise;
Arc2 circle = node.Value.Node;
for (int i = 0; i < neighbors.Count - 1; i++) {
neighbors[i].Node = new Arc2(neighbors[i].Position, circle.CenterPoint, neighbors[i+1].Position, clockwise, null);
}
// The last crossing's arc returns to the circle's start, and the original node keeps the arc from
// that start to the first crossing.
neighbors[neighbors.Count-1].Node = new Arc2(neighbors[neighbors.Count-1].Position, circle.CenterPoint, circle.StartPoint, clockwise, null);
node.Value.Node = new Arc2(circle.StartPoint, circle.CenterPoint, neighbors[0].Node.StartPoint, clockwise, null);
bool startFound = false;
foreach(Vertex2 neighbor in neighbors) {
if (neighbor.Position == circleStart) {
startFound = true;
}
if (!neighbor.Node.IsClosed && neighbor.Node.SweepAngle < 359) {
LinkedListNode<Vertex2> inserted = list.AddAfter(node, neighbor);
if (shape.IsPointInside(node.Value.Node.ArcMidpoint)) {
inserted.Value.Link = NodeKind.Inside;
}
else {
inserted.Value.Link = NodeKind.Outside;
}
node = inserted;
}
}
// Without a crossing at the circle's start, the last piece is extended to the first crossing. The
// original node then shrinks to an Arc2 built from that single point.
if (!startFound && circleNode.Value.Node.StartPoint == node.Value.Node.EndPoint) {
node.Value.Node.EndPoint = circleNode.Value.Node.EndPoint;
circleNode.Value.Node = new Arc2(circleNode.Value.Node.EndPoint, circleNode.Value.Node.EndPoint, null);
}
}
else {
foreach(Vertex2 neighbor in neighbors) {
// Splitting the current tail in sorted order lets each later position fall on the remaining part.
// If SplitAt does not return two parts, that neighbour is not inserted.
SegmentPath parts = node.Value.Node.SplitAt(neighbor.Position);
if (parts.Count == 2) {
LinkedListNode<Vertex2> inserted = list.AddAfter(node, neighbor);
node.Value.Node = parts[0];
inserted.Value.Node = parts[1];
if (shape.IsPointInside(node.Value.Node.ArcMidpoint)) {
inserted.Value.Link = NodeKind.Inside;
}
else {
inserted.Value.Link = NodeKind.Outside;
}
node = inserted;
}
}
}
}
node = node.Next;
}
}
}
}
