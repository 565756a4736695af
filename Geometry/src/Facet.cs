/*
 * Models one triangle in 3D and the geometry run on it: a cached unit normal, cached 3D and 2D
 * bounding boxes, segment hit testing, splitting by a plane, mirroring about an axis-aligned
 * plane, and binary read/write. The normal is kept twice, as the vector normal and as the point
 * reference, and the constructors, ComputeReference, SetReference and Read keep the two in step.
 * Changing vertices through the setters, Transform or the Clip methods calls Reset, which empties
 * both bound caches, drops the edge data cached by Intersect and recomputes the normal from the
 * winding A, B, C. Split with buildFacets fills the near and far sub-facet arrays that callers
 * then read through GetNearFacets and GetFarFacets.
 */
using SlimDX;
using SlimDX.Direct3D9;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	[DefaultMember("Item")]
	public class Facet
	{
		private Point3D vertexA;

		private Point3D vertexB;

		private Point3D vertexC;

		/// <summary>
		/// Holds the components of the unit normal as a point, not a location on the facet;
		/// ComputeReference builds it from normal through VectorToPoint.
		/// </summary>
		private Point3D reference;

		/// <summary>
		/// Rect3D.Empty marks this cache as stale; ComputeBounds3D refills it on the next request.
		/// </summary>
		private Rect3D bounds3D;

		private Rect bounds2D;

		/// <summary>
		/// Edge vectors and their dot products are filled lazily by Intersect and reused across
		/// calls until Reset clears edgesCached.
		/// </summary>
		private Vector3D edgeAB;

		private Vector3D edgeAC;

		private double dotAbAb;

		private double dotAcAc;

		private double dotAbAc;

		private Vector3D normal;

		private bool edgesCached;

		/// <summary>
		/// Set by Split to record which edges the plane crossed; ACFirst means the AC hit went into
		/// points[0], ACSecond means it went into points[1].
		/// </summary>
		private bool crossesAB;

		private bool crossesACFirst;

		private bool crossesACSecond;

		private bool crossesCB;

		/// <summary>
		/// Both stay null until Split runs with buildFacets set.
		/// </summary>
		private Facet[] nearFacets;

		private Facet[] farFacets;

		private bool isSplit;

		private bool isHorizontal;

		public Point3D GetVertexA()
		{
			return this.vertexA;
		}

		public void SetVertexA(Point3D value)
		{
			this.vertexA = value;
			this.Reset();
		}

		public Point3D GetVertexB()
		{
			return this.vertexB;
		}

		public void SetVertexB(Point3D value)
		{
			this.vertexB = value;
			this.Reset();
		}

		public Point3D GetVertexC()
		{
			return this.vertexC;
		}

		public void SetVertexC(Point3D value)
		{
			this.vertexC = value;
			this.Reset();
		}

		public Point3D GetReference()
		{
			return this.reference;
		}

		public void SetReference(Point3D value)
		{
			this.reference = value;
			// The normal is copied from the point without normalizing, so callers must pass a unit
			// normal for Intersect's plane test to stay scaled.
			this.normal = Point3DExtensions.ToVector(this.reference);
		}

		public Rect GetBounds2D()
		{
			return this.ComputeBounds2D();
		}

		public Rect3D GetBounds3D()
		{
			return this.ComputeBounds3D();
		}

		public Facet[] GetNearFacets()
		{
			return this.nearFacets;
		}

		public Facet[] GetFarFacets()
		{
			return this.farFacets;
		}

		public bool GetIsSplit()
		{
			return this.isSplit;
		}

		public void SetIsSplit(bool value)
		{
			this.isSplit = value;
		}

		public Point3D SelectVertex(int index)
		{
			switch (index)
			{
			case 0:
				return this.vertexA;
			case 1:
				return this.vertexB;
			case 2:
				return this.vertexC;
			default:
				// Any index outside 0 to 2 yields the origin rather than throwing.
				return default(Point3D);
			}
		}

		/// <summary>
		/// Vertices and normal stay zero here, so Intersect returns false until a vertex setter
		/// runs Reset and a normal is computed.
		/// </summary>
		public Facet()
		{
			this.bounds3D = Rect3D.Empty;
			this.bounds2D = Rect.Empty;
			this.crossesAB = false;
			this.crossesACFirst = false;
			this.crossesACSecond = false;
			this.crossesCB = false;
			this.isSplit = false;
		}

		public Facet(Point3D a, Point3D b, Point3D c)
		{
			this.vertexA = a;
			this.vertexB = b;
			this.vertexC = c;
			// Derives the normal from the winding A, B, C.
			this.ComputeReference();
			this.bounds3D = Rect3D.Empty;
			this.bounds2D = Rect.Empty;
			this.crossesAB = false;
			this.crossesACFirst = false;
			this.crossesACSecond = false;
			this.crossesCB = false;
			this.isSplit = false;
			this.isHorizontal = (a.Z == b.Z && a.Z == c.Z);
		}

		/// <summary>
		/// The given reference is trusted as the normal and not recomputed, which lets sub-facets
		/// keep their parent's normal whatever their own winding.
		/// </summary>
		public Facet(Point3D a, Point3D b, Point3D c, Point3D reference)
		{
			this.vertexA = a;
			this.vertexB = b;
			this.vertexC = c;
			this.reference = reference;
			this.normal = Point3DExtensions.ToVector(reference);
			this.bounds3D = Rect3D.Empty;
			this.bounds2D = Rect.Empty;
			this.crossesAB = false;
			this.crossesACFirst = false;
			this.crossesACSecond = false;
			this.crossesCB = false;
			this.isSplit = false;
			this.isHorizontal = (a.Z == b.Z && a.Z == c.Z);
		}

		/// <summary>
		/// Widens SlimDX single-precision vectors to the double-precision WPF types used everywhere
		/// else.
		/// </summary>
		public Facet(Vector3 a, Vector3 b, Vector3 c, Vector3 reference)
		{
			this.vertexA = new Point3D(a.X, a.Y, a.Z);
			this.vertexB = new Point3D(b.X, b.Y, b.Z);
			this.vertexC = new Point3D(c.X, c.Y, c.Z);
			this.reference = new Point3D(reference.X, reference.Y, reference.Z);
			this.normal = Point3DExtensions.ToVector(this.reference);
			this.bounds3D = Rect3D.Empty;
			this.bounds2D = Rect.Empty;
			this.crossesAB = false;
			this.crossesACFirst = false;
			this.crossesACSecond = false;
			this.isSplit = false;
			this.crossesCB = false;
			this.isHorizontal = (a.Z == b.Z && a.Z == c.Z);
		}

		/// <summary>
		/// Copies only the vertices and normal; split flags and sub-facet arrays start fresh in the
		/// copy.
		/// </summary>
		public Facet Clone()
		{
			return new Facet(this.vertexA, this.vertexB, this.vertexC, this.reference);
		}

		public void Reset()
		{
			this.bounds3D = Rect3D.Empty;
			this.bounds2D = Rect.Empty;
			this.edgesCached = false;
			// Recomputing here keeps the normal consistent with any vertex change, since the bound
			// caches and Intersect rely on the current vertices.
			this.ComputeReference();
		}

		public Point3D ComputeReference()
		{
			Vector3D a = this.vertexB - this.vertexA;
			Vector3D b = this.vertexC - this.vertexA;
			// Example: A(0,0,0), B(1,0,0), C(0,1,0) gives AB × AC = (0,0,1), so a
			// counter-clockwise triangle seen from +Z faces +Z.
			this.normal = Vector3D.CrossProduct(a, b);
			this.normal.Normalize();
			this.reference = Point3DExtensions.VectorToPoint(this.normal);
			return this.reference;
		}

		/// <summary>
		/// Tests the segment from start to end against the plane of the facet, then checks the hit
		/// point with barycentric weights; result is written as soon as the plane is hit, so it can
		/// change even when false is returned.
		/// </summary>
		public bool Intersect(Point3D start, Point3D end, ref Point3D result)
		{
			// A zero normal, as left by the default constructor, has no plane to intersect.
			if (this.normal.LengthSquared == 0.0)
			{
				return false;
			}
			if (!this.edgesCached)
			{
				this.edgesCached = true;
				this.edgeAB = this.vertexB - this.vertexA;
				this.edgeAC = this.vertexC - this.vertexA;
				this.dotAbAb = Vector3D.DotProduct(this.edgeAB, this.edgeAB);
				this.dotAbAc = Vector3D.DotProduct(this.edgeAB, this.edgeAC);
				this.dotAcAc = Vector3D.DotProduct(this.edgeAC, this.edgeAC);
			}
			Vector3D direction = end - start;
			Vector3D offset = start - this.vertexA;
			// Solves n·(start + t·direction − A) = 0 for t; example: A at origin, n = (0,0,1),
			// start z = 2, end z = −2 gives numerator −2, denominator −4, t = 0.5.
			double numerator = -Vector3D.DotProduct(this.normal, offset);
			double denominator = Vector3D.DotProduct(this.normal, direction);
			// A denominator near zero means the segment runs parallel to the plane.
			if (Math.Abs(denominator) < CurveGeometry.Tolerance)
			{
				return false;
			}
			double t = numerator / denominator;
			// t outside 0 to 1 puts the plane hit beyond the segment's ends.
			if (t < 0.0)
			{
				return false;
			}
			if (t > 1.0)
			{
				return false;
			}
			Vector3D hit = Point3DExtensions.ToVector(start) + direction * t;
			result.X = hit.X;
			result.Y = hit.Y;
			result.Z = hit.Z;
			Vector3D w = hit - Point3DExtensions.ToVector(this.vertexA);
			double wu = Vector3D.DotProduct(w, this.edgeAB);
			double wv = Vector3D.DotProduct(w, this.edgeAC);
			// Equals (AB·AC)² − |AB|²|AC|², which is negative for a non-degenerate triangle and is
			// the shared denominator of both weights.
			double value = this.dotAbAc * this.dotAbAc - this.dotAbAb * this.dotAcAc;
			// The hit is A + s·AB + r·AC; with the triangle above and hit (0.25,0.25,0), wu = wv =
			// 0.25 and value = −1, so s = r = 0.25 and s + r = 0.5 lies inside.
			double s = (this.dotAbAc * wv - this.dotAcAc * wu) / value;
			if (s < 0.0)
			{
				return false;
			}
			if (s > 1.0)
			{
				return false;
			}
			double r = (this.dotAbAc * wu - this.dotAbAb * wv) / value;
			if (r < 0.0)
			{
				return false;
			}
			if (s + r > 1.0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// An empty Rect3D marks the cache as stale. The vertex setters clear it through Reset.
		/// </summary>
		public Rect3D ComputeBounds3D()
		{
			if (this.bounds3D.IsEmpty)
			{
				double minX = Math.Min(Math.Min(this.vertexA.X, this.vertexB.X), this.vertexC.X);
				double minY = Math.Min(Math.Min(this.vertexA.Y, this.vertexB.Y), this.vertexC.Y);
				double minZ = Math.Min(Math.Min(this.vertexA.Z, this.vertexB.Z), this.vertexC.Z);
				double maxX = Math.Max(Math.Max(this.vertexA.X, this.vertexB.X), this.vertexC.X);
				double maxY = Math.Max(Math.Max(this.vertexA.Y, this.vertexB.Y), this.vertexC.Y);
				double maxZ = Math.Max(Math.Max(this.vertexA.Z, this.vertexB.Z), this.vertexC.Z);
				this.bounds3D = new Rect3D(minX, minY, minZ, maxX - minX, maxY - minY, maxZ - minZ);
			}
			return this.bounds3D;
		}

		/// <summary>
		/// Same caching as ComputeBounds3D, projected onto XY.
		/// </summary>
		public Rect ComputeBounds2D()
		{
			if (this.bounds2D.IsEmpty)
			{
				double minX = Math.Min(Math.Min(this.vertexA.X, this.vertexB.X), this.vertexC.X);
				double minY = Math.Min(Math.Min(this.vertexA.Y, this.vertexB.Y), this.vertexC.Y);
				double maxX = Math.Max(Math.Max(this.vertexA.X, this.vertexB.X), this.vertexC.X);
				double maxY = Math.Max(Math.Max(this.vertexA.Y, this.vertexB.Y), this.vertexC.Y);
				this.bounds2D = new Rect(minX, minY, maxX - minX, maxY - minY);
			}
			return this.bounds2D;
		}

		/// <summary>
		/// Intersects the facet's edges with a plane and returns the two crossing points, or an
		/// empty array when no edge crosses or an edge intersection fails; with buildFacets it also
		/// rebuilds nearFacets and farFacets from those points.
		/// </summary>
		public Point3D[] Split(Point3D planePoint, Vector3D planeNormal, double offset, bool buildFacets = false)
		{
			// Cleared first so flags from an earlier call do not steer this call's facet choice.
			this.crossesAB = false;
			this.crossesACFirst = false;
			this.crossesACSecond = false;
			this.crossesCB = false;
			Point3D[] points = new Point3D[0];
			double sideA = ArcGeometry.ParameterAlongAxis(this.vertexA, planePoint, planeNormal, offset);
			double sideB = ArcGeometry.ParameterAlongAxis(this.vertexB, planePoint, planeNormal, offset);
			double sideC = ArcGeometry.ParameterAlongAxis(this.vertexC, planePoint, planeNormal, offset);
			bool crossedAB = false;
			// A sign change between two vertices' side values means the plane crosses that edge.
			if (Math.Sign(sideA) != Math.Sign(sideB))
			{
				points = new Point3D[2];
				// A failed edge intersection abandons the whole split, returning an empty array
				// and leaving the facet arrays as they were.
				if (ArcGeometry.IntersectLineSegment(planePoint, planeNormal, this.vertexA, this.vertexB, ref points[0]) != ArcGeometry.LineIntersection.True)
				{
					return new Point3D[0];
				}
				this.crossesAB = true;
				crossedAB = true;
			}
			if (Math.Sign(sideA) != Math.Sign(sideC))
			{
				// Whether AB already filled points[0] decides which slot the AC hit takes.
				if (crossedAB)
				{
					if (ArcGeometry.IntersectLineSegment(planePoint, planeNormal, this.vertexA, this.vertexC, ref points[1]) != ArcGeometry.LineIntersection.True)
					{
						return new Point3D[0];
					}
					this.crossesACSecond = true;
				}
				else
				{
					points = new Point3D[2];
					if (ArcGeometry.IntersectLineSegment(planePoint, planeNormal, this.vertexA, this.vertexC, ref points[0]) != ArcGeometry.LineIntersection.True)
					{
						return new Point3D[0];
					}
					this.crossesACFirst = true;
				}
			}
			if (Math.Sign(sideC) != Math.Sign(sideB))
			{
				if (ArcGeometry.IntersectLineSegment(planePoint, planeNormal, this.vertexC, this.vertexB, ref points[1]) != ArcGeometry.LineIntersection.True)
				{
					return new Point3D[0];
				}
				this.crossesCB = true;
			}
			// Without buildFacets only the crossing points are returned and the sub-facet arrays
			// keep their previous contents.
			if (!buildFacets)
			{
				return points;
			}
			if (points.Length <= 0)
			{
				this.farFacets = new Facet[0];
				this.nearFacets = new Facet[0];
				return points;
			}
			List<Point3D> list = new List<Point3D>();
			List<Point3D> farCorners = new List<Point3D>();
			// Vertices are sorted by side again, this time with the normal's length as the offset:
			// negative goes to the near list, the rest to farCorners.
			double length = Point3DExtensions.VectorLength(planeNormal);
			if (ArcGeometry.ParameterAlongAxis(this.vertexA, planePoint, planeNormal, length) < 0.0)
			{
				list.Add(this.vertexA);
			}
			else
			{
				farCorners.Add(this.vertexA);
			}
			if (ArcGeometry.ParameterAlongAxis(this.vertexB, planePoint, planeNormal, length) < 0.0)
			{
				list.Add(this.vertexB);
			}
			else
			{
				farCorners.Add(this.vertexB);
			}
			if (ArcGeometry.ParameterAlongAxis(this.vertexC, planePoint, planeNormal, length) < 0.0)
			{
				list.Add(this.vertexC);
			}
			else
			{
				farCorners.Add(this.vertexC);
			}
			// True when the crossings were found in an order that keeps points[0], points[1] and
			// the lone vertex in the parent's winding; otherwise the two points are swapped in the
			// child.
			bool sameWinding = (this.crossesAB && this.crossesACSecond) || (this.crossesACFirst && this.crossesCB);
			// One far corner gives a single triangle; two give a quad split into two triangles
			// chosen by which edges were crossed. Example: A alone across the plane, so AB fills
			// points[0], AC fills points[1] and B and C are far, giving triangles (p0,B,C) and
			// (p0,C,p1).
			if (farCorners.Count == 1)
			{
				if (sameWinding)
				{
					// Sub-facets take the parent's reference, so they share its normal.
					this.farFacets = new Facet[] { new Facet(points[0], points[1], farCorners[0], this.reference) };
				}
				else
				{
					this.farFacets = new Facet[] { new Facet(points[0], farCorners[0], points[1], this.reference) };
				}
			}
			else
			{
				this.farFacets = new Facet[2];
				if (this.crossesAB && this.crossesACSecond)
				{
					this.farFacets[0] = new Facet(points[0], this.vertexB, this.vertexC, this.reference);
					this.farFacets[1] = new Facet(points[0], this.vertexC, points[1], this.reference);
				}
				else if (this.crossesAB && this.crossesCB)
				{
					this.farFacets[0] = new Facet(points[0], this.vertexC, this.vertexA, this.reference);
					this.farFacets[1] = new Facet(points[0], points[1], this.vertexC, this.reference);
				}
				else
				{
					this.farFacets[0] = new Facet(points[0], this.vertexA, this.vertexB, this.reference);
					this.farFacets[1] = new Facet(points[0], this.vertexB, points[1], this.reference);
				}
			}
			if (list.Count == 1)
			{
				if (sameWinding)
				{
					this.nearFacets = new Facet[] { new Facet(list[0], points[0], points[1], this.reference) };
				}
				else
				{
					this.nearFacets = new Facet[] { new Facet(list[0], points[1], points[0], this.reference) };
				}
			}
			else
			{
				this.nearFacets = new Facet[2];
				if (this.crossesAB && this.crossesACSecond)
				{
					this.nearFacets[0] = new Facet(points[0], this.vertexB, this.vertexC, this.reference);
					this.nearFacets[1] = new Facet(points[0], this.vertexC, points[1], this.reference);
				}
				else if (this.crossesAB && this.crossesCB)
				{
					this.nearFacets[0] = new Facet(points[0], this.vertexC, this.vertexA, this.reference);
					this.nearFacets[1] = new Facet(points[0], points[1], this.vertexC, this.reference);
				}
				else
				{
					this.nearFacets[0] = new Facet(points[0], this.vertexA, this.vertexB, this.reference);
					this.nearFacets[1] = new Facet(points[0], this.vertexB, points[1], this.reference);
				}
			}
			return points;
		}

		/// <summary>
		/// Flips the normal so its Z is never negative, giving a consistently upward-facing normal.
		/// </summary>
		public Vector3D GetOrientedNormal()
		{
			if (this.normal.Z < 0.0)
			{
				return -1.0 * this.normal;
			}
			return this.normal;
		}

		/// <summary>
		/// Reset afterwards brings normal, bounds and edge data back in line with the moved
		/// vertices.
		/// </summary>
		public void Transform(Matrix3D matrix)
		{
			this.vertexA = Point3D.Multiply(this.vertexA, matrix);
			this.vertexB = Point3D.Multiply(this.vertexB, matrix);
			this.vertexC = Point3D.Multiply(this.vertexC, matrix);
			this.Reset();
		}

		/// <summary>
		/// Mirrors every vertex across the plane z = point.Z: both branches give 2·point.Z − z,
		/// e.g. point.Z = 5 and z = 2 becomes 8.
		/// </summary>
		public void ClipZ(Point3D point)
		{
			if (this.vertexA.Z < point.Z)
			{
				this.vertexA.Z = point.Z + Math.Abs(point.Z - this.vertexA.Z);
			}
			else
			{
				this.vertexA.Z = point.Z - Math.Abs(point.Z - this.vertexA.Z);
			}
			if (this.vertexB.Z < point.Z)
			{
				this.vertexB.Z = point.Z + Math.Abs(point.Z - this.vertexB.Z);
			}
			else
			{
				this.vertexB.Z = point.Z - Math.Abs(point.Z - this.vertexB.Z);
			}
			if (this.vertexC.Z < point.Z)
			{
				this.vertexC.Z = point.Z + Math.Abs(point.Z - this.vertexC.Z);
			}
			else
			{
				this.vertexC.Z = point.Z - Math.Abs(point.Z - this.vertexC.Z);
			}
			// A mirror reverses the winding, so swapping A and C restores the original facing
			// before Reset recomputes the normal.
			Point3D swap = this.vertexC;
			this.vertexC = this.vertexA;
			this.vertexA = swap;
			this.Reset();
		}

		/// <summary>
		/// Same mirroring as ClipZ across the plane x = point.X, with the same A and C swap.
		/// </summary>
		public void ClipX(Point3D point)
		{
			if (this.vertexA.X < point.X)
			{
				this.vertexA.X = point.X + Math.Abs(point.X - this.vertexA.X);
			}
			else
			{
				this.vertexA.X = point.X - Math.Abs(point.X - this.vertexA.X);
			}
			if (this.vertexB.X < point.X)
			{
				this.vertexB.X = point.X + Math.Abs(point.X - this.vertexB.X);
			}
			else
			{
				this.vertexB.X = point.X - Math.Abs(point.X - this.vertexB.X);
			}
			if (this.vertexC.X < point.X)
			{
				this.vertexC.X = point.X + Math.Abs(point.X - this.vertexC.X);
			}
			else
			{
				this.vertexC.X = point.X - Math.Abs(point.X - this.vertexC.X);
			}
			Point3D swap = this.vertexC;
			this.vertexC = this.vertexA;
			this.vertexA = swap;
			this.Reset();
		}

		/// <summary>
		/// Same mirroring as ClipZ across the plane y = point.Y, with the same A and C swap.
		/// </summary>
		public void ClipY(Point3D point)
		{
			if (this.vertexA.Y < point.Y)
			{
				this.vertexA.Y = point.Y + Math.Abs(point.Y - this.vertexA.Y);
			}
			else
			{
				this.vertexA.Y = point.Y - Math.Abs(point.Y - this.vertexA.Y);
			}
			if (this.vertexB.Y < point.Y)
			{
				this.vertexB.Y = point.Y + Math.Abs(point.Y - this.vertexB.Y);
			}
			else
			{
				this.vertexB.Y = point.Y - Math.Abs(point.Y - this.vertexB.Y);
			}
			if (this.vertexC.Y < point.Y)
			{
				this.vertexC.Y = point.Y + Math.Abs(point.Y - this.vertexC.Y);
			}
			else
			{
				this.vertexC.Y = point.Y - Math.Abs(point.Y - this.vertexC.Y);
			}
			Point3D swap = this.vertexC;
			this.vertexC = this.vertexA;
			this.vertexA = swap;
			this.Reset();
		}

		/// <summary>
		/// Reads in the same order Write uses: A, B, C, then reference; the normal is taken from
		/// the stored reference rather than recomputed from the vertices.
		/// </summary>
		public void Read(BinaryReader reader)
		{
			this.vertexA = BinaryExtensions.ReadPoint3D(reader);
			this.vertexB = BinaryExtensions.ReadPoint3D(reader);
			this.vertexC = BinaryExtensions.ReadPoint3D(reader);
			this.reference = BinaryExtensions.ReadPoint3D(reader);
			this.normal = Point3DExtensions.ToVector(this.reference);
		}

		/// <summary>
		/// Writes four points; Read expects exactly this order.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			BinaryExtensions.WritePoint3D(writer, this.vertexA);
			BinaryExtensions.WritePoint3D(writer, this.vertexB);
			BinaryExtensions.WritePoint3D(writer, this.vertexC);
			BinaryExtensions.WritePoint3D(writer, this.reference);
		}

		/// <summary>
		/// Formats the three vertices with a format string obtained from StringDecoder.
		/// </summary>
		public override string ToString()
		{
			return string.Format(StringDecoder.DecodeString(1390533122), this.vertexA, this.vertexB, this.vertexC);
		}

		internal static string FormatInt(ref int value, string format, int c, int d)
		{
			return value.ToString(format);
		}

		internal static string ToUpperText(string text, int b, int c)
		{
			return text.ToUpper();
		}

		/// <summary>
		/// Loads a Direct3D texture from file through SlimDX with the given usage and memory pool.
		/// </summary>
		internal static Texture LoadTexture(Device device, string fileName, Usage usage, Pool pool, int e, int g)
		{
			return Texture.FromFile(device, fileName, usage, pool);
		}
	}
}
