/*
 * Turns drawing nodes into chains of connected segments and finds repeated figures.
 * ExtractMatchingFigures compares every pair of nodes and takes out later copies of the same
 * shape, so the list it is given shrinks in place. ConvertFigures walks the nodes in order and
 * turns each one into ArcSegment pieces. It feeds those pieces through AppendSegment, which keeps
 * extending the open Polygon2 while each piece starts where the last one ended and opens a new one
 * otherwise. Group nodes go through GroupConnected, FlattenSegments and ConvertFigure, and empty
 * polygons are dropped before any list is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

namespace Geometry
{
    public partial class CurvePathBuilder : CadObject
    {
		#region Boundaries

		/// <summary>
		/// Changes nodes: any later node of the same anchor kind with matching points is removed
		/// from nodes and returned. Example: [A, B, A'] where A' equals A leaves nodes as [A, B]
		/// and returns [A']. The first occurrence always stays.
		/// </summary>
		private List<PathNode> ExtractMatchingFigures(List<PathNode> nodes)
		{
			PathNode first, second;
			int outer;
			bool matches;
			List<PathNode> duplicates;

			duplicates = new List<PathNode>();

			for (outer = 0; outer < nodes.Count; outer++)
			{
				first = nodes[outer];

				for (int inner = outer + 1; inner < nodes.Count; inner++)
				{
					second = nodes[inner];

					matches = false;

					// Nodes of different anchor kinds never match, and kinds with no branch below,
					// such as Text or Group, never match either.
					if (first.GetAnchor() == second.GetAnchor())
					{
						if (first.GetAnchor() == ShapeKind.Point)
						{
							if (first.GetPointSet()[0] == second.GetPointSet()[0])
							{
								matches = true;
							}
						}
						else if (first.GetAnchor() == ShapeKind.Line)
						{
							// A line matches in either direction, so A to B equals B to A.
							if (first.GetPointSet()[0] == second.GetPointSet()[0] &&
								first.GetPointSet()[1] == second.GetPointSet()[1])
							{
								matches = true;
							}
							else if (first.GetPointSet()[1] == second.GetPointSet()[0] &&
								first.GetPointSet()[0] == second.GetPointSet()[1])
							{
								matches = true;
							}
						}
						else if (first.GetAnchor() == ShapeKind.Circle)
						{
							// Circles match on their first point plus an equal radius read through
							// the BallNode cast.
							if (first.GetPointSet()[0] == second.GetPointSet()[0] &&
								((BallNode)first).GetRadius() == ((BallNode)second).GetRadius())
							{
								matches = true;
							}
						}
						else if (first.GetAnchor() == ShapeKind.Arc)
						{
							// Arcs need the same middle point, and the two outer points may be
							// swapped, so a reversed arc counts as the same.
							if (first.GetPointSet()[1] == second.GetPointSet()[1])
							{
								if (first.GetPointSet()[0] == second.GetPointSet()[0] &&
									first.GetPointSet()[2] == second.GetPointSet()[2])
								{
									matches = true;
								}
								else if (first.GetPointSet()[2] == second.GetPointSet()[0] &&
									first.GetPointSet()[0] == second.GetPointSet()[2])
								{
									matches = true;
								}
							}
						}
						else if (first.GetAnchor() == ShapeKind.Ellipse ||
							first.GetAnchor() == ShapeKind.Spline ||
							first.GetAnchor() == ShapeKind.Polyline)
						{
							// Point lists must have the same length and be equal either index by
							// index or with one list reversed. Two empty lists pass both loops and
							// match.
							if (first.GetPointSet().Count == second.GetPointSet().Count)
							{
								int pointIndex;
								bool sameOrder = true;
								for (pointIndex = 0; pointIndex < first.GetPointSet().Count; pointIndex++)
								{
									if (first.GetPointSet()[pointIndex] != second.GetPointSet()[pointIndex])
									{
										sameOrder = false;
										break;
									}
								}

								bool reversedOrder = true;
								for (pointIndex = 0; pointIndex < first.GetPointSet().Count; pointIndex++)
								{
									if (first.GetPointSet()[pointIndex] !=
										second.GetPointSet()[first.GetPointSet().Count - pointIndex - 1])
									{
										reversedOrder = false;
										break;
									}
								}

								matches = sameOrder || reversedOrder;
							}
						}
					}

					if (matches)
					{
						duplicates.Add(second);
						// Stepping inner back makes the next pass look at the node that slid into
						// the removed slot, so no node is skipped.
						nodes.RemoveAt(inner--);
					}
				}
			}

			return duplicates;
		}

        /// <summary>
        /// Gathers every node of every layer in Parts into one flat list before handing it to
        /// RemoveMarkedItems.
        /// </summary>
        public void CollectFigures()
        {
			List<PathNode> allNodes;
			allNodes = new List<PathNode>();

			foreach (Layer3 layer in Parts)
			{
				allNodes.AddRange(layer);
			}

			RemoveMarkedItems(allNodes);
        }

		/// <summary>
		/// Each connected group goes through its own ConvertFigure call with its own current
		/// polygon, so figures never chain across groups. Any empty polygons are then removed.
		/// </summary>
		private List<Polygon2> FlattenSegments(List<List<PathNode>> groups)
		{
			int index;

			List<Polygon2> result = new List<Polygon2>();
			foreach (List<PathNode> group in groups)
			{
				result.AddRange(ConvertFigure(group));
			}

			for (index = 0; index < result.Count; index++)
			{
				if (result[index].Count == 0)
				{
					result.RemoveAt(index--);
				}
			}

			return result;
		}

		/// <summary>
		/// The result starts with one empty polygon so the first segment has somewhere to go. From
		/// then on, current is the polygon that new segments extend.
		/// </summary>
		public List<Polygon2> ConvertFigures(List<PathNode> nodes)
		{
			PathNode node;
			int index;
			List<List<PathNode>> groups;

			List<Polygon2> result;
			Polygon2 current;

			result = new List<Polygon2>();

			current = new Polygon2();
			result.Add(current);

			for (index = 0; index < nodes.Count; index++)
			{
				node = nodes[index];

				switch (node.GetAnchor())
				{
					case ShapeKind.Line:
						// A line becomes one segment from the node's min point to its max point.
						current = AppendSegment(result, current, new ArcSegment(
							node.GetMinPoint(), node.GetMaxPoint(), node.GetHostCanvas()));
						break;
					case ShapeKind.Arc:
						current = AppendSegment(result, current, new ArcSegment(
							node.GetPointSet()[0],
							node.GetPointSet()[1],
							node.GetPointSet()[2],
							((ArcShape)node).Mirrored(),
							node.GetHostCanvas()));
						break;
					case ShapeKind.Circle:
						BallNode circle = (BallNode)node;
						Point3D center = circle.GetCenter();

						// A full circle becomes one ArcSegment whose start and end are both the
						// point at +radius along X. Example: center (2,3,0) with radius 1 gives
						// start and end (3,3,0), with (2,3,0) in the middle slot.
						current = AppendSegment(result, current, new ArcSegment(
							center.X + circle.GetRadius(), center.Y, center.Z,
							center.X, center.Y, center.Z,
							center.X + circle.GetRadius(), center.Y, center.Z,
							true,
							node.GetHostCanvas()));
						break;
					case ShapeKind.Ellipse:
					case ShapeKind.Spline:
					case ShapeKind.Text:
						// Each polyline from GetSegments is handed to CollectSegments together
						// with result and current, and its return value becomes the new current.
						foreach (Polyline3D segment in node.GetSegments())
						{
							current = CollectSegments(result, current, segment, null);
						}
						break;
					case ShapeKind.Polyline:
						// A polyline with n points gives n-1 segments, plus a closing one when
						// IsClosed is true. For example, 4 points give 3 segments, or 4 when
						// closed.
						for (int pointIndex = 0; pointIndex < node.GetPointSet().Count - 1; pointIndex++)
						{
							current = AppendSegment(result, current, new ArcSegment(
								node.GetPointSet()[pointIndex],
								node.GetPointSet()[pointIndex + 1],
								node.GetHostCanvas()));
						}

						if (((PathShape)node).IsClosed())
						{
							current = AppendSegment(result, current, new ArcSegment(
							node.GetPointSet()[node.GetPointSet().Count - 1],
							node.GetPointSet()[0],
							node.GetHostCanvas()));
						}
						break;
					case ShapeKind.Group:
						// The group's members are regrouped and converted on their own. Current is
						// not changed, so the next node may still extend the figure that was open
						// before the group.
						groups = GroupConnected(((CompositeShape)node).IsInitialized());
						result.AddRange(FlattenSegments(groups));
						break;
				}
			}
			// Stepping index back after RemoveAt keeps the scan aligned. This also drops the
			// starting polygon if no segment reached it, for example when the list is empty or
			// holds only groups.
			for (index = 0; index < result.Count; index++)
			{
				if (result[index].Count == 0)
				{
					result.RemoveAt(index--);
				}
			}

			return result;
		}

		/// <summary>
		/// Performs the same conversion as ConvertFigures and is used by FlattenSegments for each
		/// connected group.
		/// </summary>
		private List<Polygon2> ConvertFigure(List<PathNode> nodes)
		{
			PathNode node;
			int index;
			List<List<PathNode>> groups;

			List<Polygon2> result;
			Polygon2 current;

			result = new List<Polygon2>();

			current = new Polygon2();
			result.Add(current);

			for (index = 0; index < nodes.Count; index++)
			{
				node = nodes[index];

				switch (node.GetAnchor())
				{
					case ShapeKind.Line:
						current = AppendSegment(result, current, new ArcSegment(
							node.GetMinPoint(), node.GetMaxPoint(), node.GetHostCanvas()));
						break;
					case ShapeKind.Arc:
						current = AppendSegment(result, current, new ArcSegment(
							node.GetPointSet()[0],
							node.GetPointSet()[1],
							node.GetPointSet()[2],
							((ArcShape)node).Mirrored(),
							node.GetHostCanvas()));
						break;
					case ShapeKind.Circle:
						BallNode circle = (BallNode)node;
						Point3D center = circle.GetCenter();

						current = AppendSegment(result, current, new ArcSegment(
							center.X + circle.GetRadius(), center.Y, center.Z,
							center.X, center.Y, center.Z,
							center.X + circle.GetRadius(), center.Y, center.Z,
							true,
							node.GetHostCanvas()));
						break;
					case ShapeKind.Ellipse:
					case ShapeKind.Spline:
					case ShapeKind.Text:
						foreach (Polyline3D segment in node.GetSegments())
						{
							current = CollectSegments(result, current, segment, null);
						}
						break;
					case ShapeKind.Polyline:
						for (int pointIndex = 0; pointIndex < node.GetPointSet().Count - 1; pointIndex++)
						{
							current = AppendSegment(result, current, new ArcSegment(
								node.GetPointSet()[pointIndex],
								node.GetPointSet()[pointIndex + 1],
								node.GetHostCanvas()));
						}

						if (((PathShape)node).IsClosed())
						{
							current = AppendSegment(result, current, new ArcSegment(
							node.GetPointSet()[node.GetPointSet().Count - 1],
							node.GetPointSet()[0],
							node.GetHostCanvas()));
						}
						break;
					case ShapeKind.Group:
						groups = GroupConnected(((CompositeShape)node).IsInitialized());
						result.AddRange(FlattenSegments(groups));
						break;
				}
			}
			for (index = 0; index < result.Count; index++)
			{
				if (result[index].Count == 0)
				{
					result.RemoveAt(index--);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the polygon that later segments should extend. An empty current takes the
		/// segment at once. Otherwise the segment joins only if the squared distance from the last
		/// segment's end to its start is below CurveGeometry.ParallelTolerance.
		/// </summary>
		private Polygon2 AppendSegment(List<Polygon2> figures, Polygon2 current, ArcSegment segment)
		{
			Polygon2 next;
			if (current.Count == 0)
			{
				current.Add(segment);
				return current;
			}
			else if (Point3DExtensions.DistanceSquared(current[current.Count - 1].GetEndPoint(), segment.GetStartPoint()) < CurveGeometry.ParallelTolerance)
			{
				current.Add(segment);
				return current;
			}

			// A gap starts a new polygon, which is added to figures so it appears in the output as
			// well as being returned as the new current.
			next = new Polygon2();

			next.Add(segment);
			figures.Add(next);
			return next;
		}
		#endregion
    }
}
