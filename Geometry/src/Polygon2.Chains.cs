/*
 * A Polygon2 is an ordered list of ArcSegment pieces. These methods tidy that sequence, group
 * loose pieces into connected chains and apply scaling, translation or a matrix to each piece.
 * StitchSegments and SortSegmentLoops edit the list in place, merging neighbours and removing
 * them. BuildChains takes pieces from a copy of the list, joining those whose endpoints meet
 * within CurveGeometry.Tolerance. SplitByChain checks that both lists are closed loops with
 * overlapping bounds before handing off to ClipAgainst.
 */
namespace Geometry
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Media.Media3D;

	public partial class Polygon2 : List<ArcSegment>
	{
		public void StitchSegments()
		{
			// After a merge the index steps back, so the merged piece is compared with its new
			// neighbour; three pieces along one axis-aligned line collapse into one piece.
			int index = 0;
			while (index < base.Count - 1)
			{
				ArcSegment item = base[index];
				ArcSegment next = base[index + 1];
				Point3D start = item.GetStartPoint();
				Point3D end = item.GetEndPoint();
				Point3D nextEnd = next.GetEndPoint();
				bool sameX = start.X == end.X && end.X == nextEnd.X;
				bool sameY = start.Y == end.Y && end.Y == nextEnd.Y;
				bool sameZ = start.Z == end.Z && end.Z == nextEnd.Z;
				// Two of the three coordinates must be equal across start, end and next end, which
				// puts both pieces on one line parallel to an axis.
				bool canMerge = (sameX && (sameY || sameZ)) || (sameY && sameZ);
				if (canMerge)
				{
					item.SetEndPoint(next.GetEndPoint());
					base.RemoveAt(index + 1);
					index--;
				}
				index++;
			}
		}

		public void SortSegmentLoops()
		{
			int lastTick = Environment.TickCount;
			// At least one piece must be present, because base[0] is read before any count check.
			Vector3D direction = Point3DExtensions.ToVector(base[0].GetStartPoint()) - Point3DExtensions.ToVector(base[0].GetEndPoint());
			// Leading zero-length pieces are dropped while two or more pieces remain, and the
			// reference direction is taken from the new first piece.
			while (base.Count > 1 && base[0].GetLength() == 0.0)
			{
				base.RemoveAt(0);
				if (base.Count > 0)
				{
					direction = Point3DExtensions.ToVector(base[0].GetStartPoint()) - Point3DExtensions.ToVector(base[0].GetEndPoint());
				}
			}
			direction.Normalize();
			int index = 0;
			while (index < base.Count - 1)
			{
				ArcSegment current = base[index];
				ArcSegment next = base[index + 1];
				if (next.GetLength() == 0.0)
				{
					base.RemoveAt(index + 1);
					index--;
				}
				else if (current.IsLine() && next.IsLine())
				{
					Vector3D nextDirection = Point3DExtensions.ToVector(next.GetStartPoint()) - Point3DExtensions.ToVector(next.GetEndPoint());
					nextDirection.Normalize();
					// Only an exact result of 1.0 merges the two lines. The current piece's start
					// moves onto the next piece, the current piece is removed, and the direction
					// is rebuilt from the merged piece.
					double absoluteCosine = ArcSegment.ApplyTrig((direction.X * nextDirection.X) + (direction.Y * nextDirection.Y) + (direction.Z * nextDirection.Z), 525, 601);
					if (absoluteCosine == 1.0)
					{
						next.SetStartPoint(current.GetStartPoint());
						base.RemoveAt(index--);
						direction = Point3DExtensions.ToVector(next.GetStartPoint()) - Point3DExtensions.ToVector(next.GetEndPoint());
						direction.Normalize();
					}
					else
					{
						direction = nextDirection;
					}
				}
				else if (current.IsArc && next.IsArc)
				{
					// Arcs merge only when they meet exactly and share both centre and winding.
					if (current.GetEndPoint() == next.GetStartPoint()
						&& current.GetCenterPoint() == next.GetCenterPoint()
						&& current.Clockwise == next.Clockwise)
					{
						next.SetStartPoint(current.GetStartPoint());
						base.RemoveAt(index--);
					}
				}
				else if (next.IsLine())
				{
					direction = Point3DExtensions.ToVector(next.GetStartPoint()) - Point3DExtensions.ToVector(next.GetEndPoint());
					direction.Normalize();
				}
				// The loop calls ControlHelpers.Initialize once more than 250 ticks have passed
				// since the last call.
				if (Environment.TickCount - lastTick > 250)
				{
					ControlHelpers.Initialize();
					lastTick = Environment.TickCount;
				}
				index++;
			}
		}

		public List<Polygon2> BuildChains()
		{
			List<Polygon2> list = new List<Polygon2>();
			// With zero pieces no chains are built and an empty list is returned.
			if (base.Count > 0)
			{
				Polygon2 remaining = new Polygon2(this);
				while (remaining.Count > 0)
				{
					Polygon2 chain = new Polygon2();
					list.Add(chain);
					ArcSegment first = remaining[0];
					ArcSegment last = remaining[0];
					chain.Add(first);
					remaining.RemoveAt(0);
					// Setting i to -1 restarts the scan after each attach, because the chain's
					// newly exposed end may match a piece that was already passed. Pieces are
					// reversed as needed so the chain runs start to end.
					for (int i = 0; i < remaining.Count; i++)
					{
						ArcSegment segment = remaining[i];
						if (Point3DExtensions.Distance3D(segment.GetStartPoint(), last.GetEndPoint()) < CurveGeometry.Tolerance)
						{
							chain.Add(segment);
							last = segment;
							remaining.RemoveAt(i);
							i = -1;
							continue;
						}
						if (Point3DExtensions.Distance3D(segment.GetEndPoint(), last.GetEndPoint()) < CurveGeometry.Tolerance)
						{
							segment.Reverse(true);
							chain.Add(segment);
							last = segment;
							remaining.RemoveAt(i);
							i = -1;
							continue;
						}
						if (Point3DExtensions.Distance3D(segment.GetStartPoint(), first.GetStartPoint()) < CurveGeometry.Tolerance)
						{
							segment.Reverse(true);
							first = segment;
							chain.Insert(0, segment);
							remaining.RemoveAt(i);
							i = -1;
							continue;
						}
						if (Point3DExtensions.Distance3D(segment.GetEndPoint(), first.GetStartPoint()) < CurveGeometry.Tolerance)
						{
							chain.Insert(0, segment);
							first = segment;
							remaining.RemoveAt(i);
							i = -1;
						}
					}
				}
			}
			foreach (Polygon2 item2 in list)
			{
				// Each finished chain is trimmed with a fixed tolerance of 1E-05.
				item2.TrimSegments(1E-05);
			}
			return list;
		}

		public List<Point3D[]> ToPointArrays()
		{
			List<Polygon2> list = new List<Polygon2>();
			list.Add(this);
			return MeshExtensions.BuildTriangles(list);
		}

		public void ScaleSegments(double x, double y)
		{
			foreach (ArcSegment item in this)
			{
				item.ScaleXY(x, y);
			}
		}

		public void ResizeSegments(double x, double y)
		{
			// A zero offset on both axes skips the loop entirely.
			if (x != 0.0 || y != 0.0)
			{
				foreach (ArcSegment item in this)
				{
					item.Translate(x, y);
				}
			}
		}

		public void TransformSegments(Matrix3D matrix)
		{
			foreach (ArcSegment item in this)
			{
				item.Transform(matrix);
			}
		}

		public List<Polygon2> SplitByChain(Polygon2 other)
		{
			// An empty list comes back when either side is empty or holds one piece that is not a
			// large arc. It also comes back when either side is not closed, meaning its end lies
			// more than Tolerance from its start.
			if (other.Count == 0 || Count == 0)
			{
				return new List<Polygon2>();
			}
			if (other.Count == 1 && !other[0].IsLargeArc)
			{
				return new List<Polygon2>();
			}
			if (Count == 1 && !base[0].IsLargeArc)
			{
				return new List<Polygon2>();
			}
			if ((Point3DExtensions.Distance3D(other[0].GetStartPoint(), other[other.Count - 1].GetEndPoint()) > CurveGeometry.Tolerance)
				|| (Point3DExtensions.Distance3D(base[0].GetStartPoint(), base[Count - 1].GetEndPoint()) > CurveGeometry.Tolerance))
			{
				return new List<Polygon2>();
			}
			// Clipping runs when the bounds intersect or when either bound contains the other.
			Rect a = this.ComputeBounds();
			if (a.IntersectsWith(other.ComputeBounds()))
			{
				return ClipAgainst(other);
			}
			Rect b = this.ComputeBounds();
			if (b.Contains(other.ComputeBounds()))
			{
				return ClipAgainst(other);
			}
			Rect c = other.ComputeBounds();
			if (c.Contains(this.ComputeBounds()))
			{
				return ClipAgainst(other);
			}
			return new List<Polygon2>();
		}
	}
}
