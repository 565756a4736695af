/*
 * Stores a triangle in 3D plus a fourth point that holds its normal, and supports segment hit
 * tests, cached bounding boxes, cutting by a plane, mirroring across an axis-aligned plane, matrix
 * transforms and binary read/write. The normal lives in both _P4 and _knorm: UpdateNormal computes
 * it from the corners, while the four-point constructors, Anchor and Read take it as given. Vertex
 * setters, Reset and Transform clear the cached bounds and the _u/_v edge data, which IntersectRay
 * and the ComputeBounds methods fill lazily. Subdivide fills SubFacesA and SubFacesB when asked to
 * split, and each piece takes this face's fourth point as its normal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;
using SlimDX;

namespace Geometry
{
	public partial class MeshFace
	{
		/// <summary>
		/// _P1, _P2 and _P3 are the triangle's corners in order; that order sets the direction of
		/// the normal UpdateNormal computes.
		/// </summary>
		private Point3D _P1;

		private Point3D _P2;

		private Point3D _P3;

		/// <summary>
		/// Holds the face normal stored as a point; UpdateNormal writes the unit normal here, and
		/// the four-point constructors, Anchor and Read copy it into _knorm.
		/// </summary>
		private Point3D _P4;

		/// <summary>
		/// Cached bounds; Rect3D.Empty and Rect.Empty mark them stale so ComputeBounds3D and
		/// ComputeBounds2D recompute on the next call.
		/// </summary>
		private Rect3D _rect3D;

		private Rect _rect;

		/// <summary>
		/// Edge vectors _P2-_P1 and _P3-_P1 and their dot products, filled by IntersectRay on first
		/// use and valid only while _hasUV is true.
		/// </summary>
		private Vector3D _u;

		private Vector3D _v;

		private double _uu;

		private double _uv;

		private double _vv;

		/// <summary>
		/// Face normal used by IntersectRay and GetFacingNormal; it stays zero after the
		/// parameterless constructor until UpdateNormal, Reset or Anchor sets it.
		/// </summary>
		private Vector3D _knorm;

		private bool _hasUV;

		private bool _isVisible;

		/// <summary>
		/// Set by Subdivide to record the crossed edges: _hasBoundingBoxes for _P1-_P2,
		/// _hasBoundingRectangles for _P1-_P3 as first cut, _hasSecondCut for _P1-_P3 as second
		/// cut, _hasPlane for _P3-_P2.
		/// </summary>
		private bool _hasBoundingBoxes;

		private bool _hasBoundingRectangles;

		private bool _hasSecondCut;

		private bool _hasPlane;

		/// <summary>
		/// _subFacesA and _tri2 hold the pieces Subdivide builds when split is true; they stay null
		/// until then.
		/// </summary>
		private MeshFace[] _subFacesA;

		private MeshFace[] _tri2;

		private bool _isHilighted;

		public Point3D VertexA
		{
			get
			{
				return _P1;
			}
			set
			{
				// Moving a corner invalidates bounds and edge data but leaves _knorm and _P4
				// unchanged; Reset recomputes the normal.
				_P1 = value;
				_rect3D = Rect3D.Empty;
				_rect = Rect.Empty;
				_hasUV = false;
			}
		}

		public Point3D VertexB
		{
			get
			{
				return _P2;
			}
			set
			{
				_P2 = value;
				_rect3D = Rect3D.Empty;
				_rect = Rect.Empty;
				_hasUV = false;
			}
		}

		public Point3D VertexC
		{
			get
			{
				return _P3;
			}
			set
			{
				_P3 = value;
				_rect3D = Rect3D.Empty;
				_rect = Rect.Empty;
				_hasUV = false;
			}
		}

		public Point3D Anchor
		{
			get
			{
				return _P4;
			}
			set
			{
				_P4 = value;
				// Keeps _knorm in step with the anchor, using the value as given without
				// normalizing it.
				_knorm = PointMath.AsVector(_P4);
			}
		}

		public bool IsVisible
		{
			get
			{
				return _isVisible;
			}
			set
			{
				_isVisible = value;
			}
		}

		public Rect Bounds2D
		{
			get
			{
				return ComputeBounds2D();
			}
		}

		public Rect3D Bounds3D
		{
			get
			{
				return ComputeBounds3D();
			}
		}

		public MeshFace[] SubFacesA
		{
			get
			{
				return _subFacesA;
			}
		}

		public MeshFace[] SubFacesB
		{
			get
			{
				return _tri2;
			}
		}

		public bool IsSplit
		{
			get
			{
				return _isHilighted;
			}
			set
			{
				_isHilighted = value;
			}
		}

		/// <summary>
		/// Indexes 0, 1 and 2 return the corners; any other index, including 3, gives (0,0,0)
		/// rather than the fourth point.
		/// </summary>
		public Point3D PickVertex(int index)
		{
			switch (index)
			{
			case 0:
				return _P1;
			case 1:
				return _P2;
			case 2:
				return _P3;
			default:
				return default(Point3D);
			}
		}

		/// <summary>
		/// Leaves every point at the origin and _knorm zero, so IntersectRay returns false until a
		/// normal is set.
		/// </summary>
		public MeshFace()
		{
			_P1 = default(Point3D);
			_P2 = default(Point3D);
			_P3 = default(Point3D);
			_P4 = default(Point3D);
			_rect3D = Rect3D.Empty;
			_rect = Rect.Empty;
			_hasBoundingBoxes = false;
			_hasBoundingRectangles = false;
			_hasSecondCut = false;
			_hasPlane = false;
			_isHilighted = false;
		}

		/// <summary>
		/// Computes the unit normal from the three corners and stores it in _P4; two parameters
		/// shadow fields, hence the this. prefix.
		/// </summary>
		public MeshFace(Point3D P1, Point3D _P2, Point3D _P3)
		{
			_P1 = P1;
			this._P2 = _P2;
			this._P3 = _P3;
			UpdateNormal();
			_rect3D = Rect3D.Empty;
			_rect = Rect.Empty;
			_hasBoundingBoxes = false;
			_hasBoundingRectangles = false;
			_hasSecondCut = false;
			_hasPlane = false;
			_isHilighted = false;
		}

		/// <summary>
		/// Takes the fourth point as the normal without recomputing or normalizing it.
		/// </summary>
		public MeshFace(Point3D _P1, Point3D _P2, Point3D _P3, Point3D _P4)
		{
			this._P1 = _P1;
			this._P2 = _P2;
			this._P3 = _P3;
			this._P4 = _P4;
			_knorm = PointMath.AsVector(_P4);
			_rect3D = Rect3D.Empty;
			_rect = Rect.Empty;
			_hasBoundingBoxes = false;
			_hasBoundingRectangles = false;
			_hasSecondCut = false;
			_hasPlane = false;
			_isHilighted = false;
		}

		/// <summary>
		/// Converts SlimDX vectors component by component; the fourth becomes the normal as given.
		/// </summary>
		public MeshFace(Vector3 _P1, Vector3 _P2, Vector3 _P3, Vector3 _P4)
		{
			this._P1 = new Point3D(_P1.X, _P1.Y, _P1.Z);
			this._P2 = new Point3D(_P2.X, _P2.Y, _P2.Z);
			this._P3 = new Point3D(_P3.X, _P3.Y, _P3.Z);
			this._P4 = new Point3D(_P4.X, _P4.Y, _P4.Z);
			_knorm = PointMath.AsVector(this._P4);
			_rect3D = Rect3D.Empty;
			_rect = Rect.Empty;
			_hasBoundingBoxes = false;
			_hasBoundingRectangles = false;
			_hasSecondCut = false;
			_hasPlane = false;
			_isHilighted = false;
		}

		/// <summary>
		/// Copies only the four points; cached bounds, edge data, cut flags and sub-face arrays
		/// start fresh in the copy.
		/// </summary>
		public MeshFace Clone()
		{
			return new MeshFace(_P1, _P2, _P3, _P4);
		}

		/// <summary>
		/// Clears the caches, then recomputes the normal from the current corners, overwriting _P4.
		/// </summary>
		public void Reset()
		{
			_rect3D = Rect3D.Empty;
			_rect = Rect.Empty;
			_hasUV = false;
			UpdateNormal();
		}

		/// <summary>
		/// Normalized cross product of (_P2-_P1) and (_P3-_P1). Corners (0,0,0), (1,0,0), (0,1,0)
		/// give (0,0,1), stored in both _knorm and _P4 and returned.
		/// </summary>
		public Point3D UpdateNormal()
		{
			Vector3D vector3D = _P2 - _P1;
			Vector3D vector3D2 = _P3 - _P1;
			_knorm = Vector3D.CrossProduct(vector3D, vector3D2);
			_knorm.Normalize();
			_P4 = PointMath.AsPoint3D(_knorm);
			return _P4;
		}

		/// <summary>
		/// Tests the segment from the first parameter to the second against this triangle; the
		/// parameters shadow the corner fields, so this._P1 and this._P2 mean corners. intersection
		/// is written once the plane point is found, so it can change even when the result is
		/// false.
		/// </summary>
		public bool IntersectRay(Point3D _P1, Point3D _P2, ref Point3D intersection)
		{
			if (_knorm.LengthSquared == 0.0)
			{
				return false;
			}
			// Edge data is computed once and reused until a vertex setter or Reset clears _hasUV.
			if (!_hasUV)
			{
				_hasUV = true;
				_u = this._P2 - this._P1;
				_v = _P3 - this._P1;
				_uu = Vector3D.DotProduct(_u, _u);
				_uv = Vector3D.DotProduct(_u, _v);
				_vv = Vector3D.DotProduct(_v, _v);
			}
			Vector3D direction = _P2 - _P1;
			Vector3D vector3D = _P1 - this._P1;
			// planeDistance is the signed distance to the plane scaled by the normal length, and normalStep is how
			// far the segment moves along the normal. Their ratio is the segment parameter t.
			double planeDistance = -Vector3D.DotProduct(_knorm, vector3D);
			double normalStep = Vector3D.DotProduct(_knorm, direction);
			// A segment parallel to the plane, within CurveMath.PointEpsilon, has no single crossing point
			// and is treated as a miss.
			if (Math.Abs(normalStep) < CurveMath.PointEpsilon)
			{
				return false;
			}
			double segmentParameter = planeDistance / normalStep;
			// Only t in [0, 1] lies between the two end points. For example, planeDistance = 3 and normalStep = 4
			// give t = 0.75.
			if (segmentParameter < 0.0)
			{
				return false;
			}
			if (segmentParameter > 1.0)
			{
				return false;
			}
			Vector3D vector3D3 = PointMath.AsVector(_P1) + direction * segmentParameter;
			intersection.X = vector3D3.X;
			intersection.Y = vector3D3.Y;
			intersection.Z = vector3D3.Z;
			Vector3D p = vector3D3 - PointMath.AsVector(this._P1);
			double pointDotU = Vector3D.DotProduct(p, _u);
			double pointDotV = Vector3D.DotProduct(p, _v);
			// Barycentric solve from cached dot products. With corners (0,0,0), (1,0,0), (0,1,0):
			// uu=1, vv=1, uv=0, denominator=-1; plane point (0.25,0.5,0) gives weightU=0.25,
			// weightV=0.5, sum 0.75, a hit.
			double denominator = _uv * _uv - _uu * _vv;
			double weightU = (_uv * pointDotV - _vv * pointDotU) / denominator;
			// weightU and weightV are the weights along _u and _v. The point is inside the triangle when
			// both are at least 0 and their sum is at most 1. Points on an edge count as hits.
			if (weightU < 0.0 || weightU > 1.0)
			{
				return false;
			}
			double weightV = (_uv * pointDotU - _uu * pointDotV) / denominator;
			if (weightV < 0.0 || weightU + weightV > 1.0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Axis-aligned box of the three corners, ignoring _P4. Corners (0,0,0), (2,1,0), (1,3,4)
		/// give location (0,0,0) and size (2,3,4). A flat triangle gets a zero size, which is not
		/// Empty, so it stays cached.
		/// </summary>
		public Rect3D ComputeBounds3D()
		{
			if (_rect3D.IsEmpty)
			{
				double minX = Math.Min(Math.Min(_P1.X, _P2.X), _P3.X);
				double minY = Math.Min(Math.Min(_P1.Y, _P2.Y), _P3.Y);
				double minZ = Math.Min(Math.Min(_P1.Z, _P2.Z), _P3.Z);
				double maxX = Math.Max(Math.Max(_P1.X, _P2.X), _P3.X);
				double maxY = Math.Max(Math.Max(_P1.Y, _P2.Y), _P3.Y);
				double maxZ = Math.Max(Math.Max(_P1.Z, _P2.Z), _P3.Z);
				_rect3D = new Rect3D(minX, minY, minZ, maxX - minX, maxY - minY, maxZ - minZ);
			}
			return _rect3D;
		}

		/// <summary>
		/// Same as ComputeBounds3D but on the XY projection, dropping Z.
		/// </summary>
		public Rect ComputeBounds2D()
		{
			if (_rect.IsEmpty)
			{
				double x = Math.Min(Math.Min(_P1.X, _P2.X), _P3.X);
				double x2 = Math.Min(Math.Min(_P1.Y, _P2.Y), _P3.Y);
				double x3 = Math.Max(Math.Max(_P1.X, _P2.X), _P3.X);
				double y = Math.Max(Math.Max(_P1.Y, _P2.Y), _P3.Y);
				_rect = new Rect(x, x2, x3 - x, y - x2);
			}
			return _rect;
		}

		/// <summary>
		/// Cuts the triangle's edges with the plane through origin with the given normal. An edge
		/// whose end points differ in Math.Sign of ProjectedDistance yields a cut point; a corner
		/// at distance exactly zero differs from both neighbours. Returns an empty array if any
		/// crossing edge fails IntersectLines. With split false it stops after the cut points; with
		/// split true it also rebuilds SubFacesA and SubFacesB.
		/// </summary>
		public Point3D[] Subdivide(Point3D origin, Vector3D normal, double offset, bool split = false)
		{
			_hasBoundingBoxes = false;
			_hasBoundingRectangles = false;
			_hasSecondCut = false;
			_hasPlane = false;
			Point3D[] cutPoints = new Point3D[0];
			double distanceP1 = CurveGeometry.ProjectedDistance(_P1, origin, normal, offset);
			double distanceP2 = CurveGeometry.ProjectedDistance(_P2, origin, normal, offset);
			double distanceP3 = CurveGeometry.ProjectedDistance(_P3, origin, normal, offset);
			bool firstCutFound = false;
			// Edge _P1-_P2 puts its cut in slot 0.
			if (Math.Sign(distanceP1) != Math.Sign(distanceP2))
			{
				cutPoints = new Point3D[2];
				if (CurveGeometry.IntersectLines(origin, normal, _P1, _P2, ref cutPoints[0]) != CurveGeometry.IntersectionKind.Intersection)
				{
					return new Point3D[0];
				}
				_hasBoundingBoxes = true;
				firstCutFound = true;
			}
			// Edge _P1-_P3 uses slot 1 if _P1-_P2 was already cut, otherwise slot 0.
			if (Math.Sign(distanceP1) != Math.Sign(distanceP3))
			{
				if (firstCutFound)
				{
					if (CurveGeometry.IntersectLines(origin, normal, _P1, _P3, ref cutPoints[1]) != CurveGeometry.IntersectionKind.Intersection)
					{
						return new Point3D[0];
					}
					_hasSecondCut = true;
				}
				else
				{
					cutPoints = new Point3D[2];
					if (CurveGeometry.IntersectLines(origin, normal, _P1, _P3, ref cutPoints[0]) != CurveGeometry.IntersectionKind.Intersection)
					{
						return new Point3D[0];
					}
					_hasBoundingRectangles = true;
				}
			}
			// Edge _P3-_P2 puts its cut in slot 1.
			if (Math.Sign(distanceP3) != Math.Sign(distanceP2))
			{
				if (CurveGeometry.IntersectLines(origin, normal, _P3, _P2, ref cutPoints[1]) != CurveGeometry.IntersectionKind.Intersection)
				{
					return new Point3D[0];
				}
				_hasPlane = true;
			}
			if (!split)
			{
				return cutPoints;
			}
			// With split but no crossing edge, both sub-face arrays become empty rather than null.
			if (cutPoints.Length <= 0)
			{
				_tri2 = new MeshFace[0];
				_subFacesA = new MeshFace[0];
				return cutPoints;
			}
			List<Point3D> list = new List<Point3D>();
			List<Point3D> positiveSideCorners = new List<Point3D>();
			// Each corner is sorted by side using the offset from PointMath.LengthOf(normal), not the
			// caller's offset. Each side gets either one corner, which makes one triangle, or two
			// corners, which make a quad split into two triangles.
			if (CurveGeometry.ProjectedDistance(_P1, origin, normal, PointMath.LengthOf(normal)) < 0.0)
			{
				list.Add(_P1);
			}
			else
			{
				positiveSideCorners.Add(_P1);
			}
			if (CurveGeometry.ProjectedDistance(_P2, origin, normal, PointMath.LengthOf(normal)) < 0.0)
			{
				list.Add(_P2);
			}
			else
			{
				positiveSideCorners.Add(_P2);
			}
			if (CurveGeometry.ProjectedDistance(_P3, origin, normal, PointMath.LengthOf(normal)) < 0.0)
			{
				list.Add(_P3);
			}
			else
			{
				positiveSideCorners.Add(_P3);
			}
			// One corner on the non-negative side forms one triangle with the two cut points; the
			// two branches list the cut points in opposite orders depending on the cut-edge pair.
			// Each piece takes this face's _P4 as its normal.
			if (positiveSideCorners.Count == 1)
			{
				_tri2 = new MeshFace[0];
				if ((_hasBoundingBoxes && _hasSecondCut) || (_hasBoundingRectangles && _hasPlane))
				{
					_tri2 = new MeshFace[1]
					{
						new MeshFace(cutPoints[0], cutPoints[1], positiveSideCorners[0], _P4)
					};
				}
				else
				{
					_tri2 = new MeshFace[1]
					{
						new MeshFace(cutPoints[0], positiveSideCorners[0], cutPoints[1], _P4)
					};
				}
			}
			else
			{
				// Two corners on that side: the region is built as two triangles sharing
				// cutPoints[0], with the corners picked by the cut-edge flags.
				_tri2 = new MeshFace[2];
				if (_hasBoundingBoxes && _hasSecondCut)
				{
					_tri2[0] = new MeshFace(cutPoints[0], _P2, _P3, _P4);
					_tri2[1] = new MeshFace(cutPoints[0], _P3, cutPoints[1], _P4);
				}
				else if (_hasBoundingBoxes && _hasPlane)
				{
					_tri2[0] = new MeshFace(cutPoints[0], _P3, _P1, _P4);
					_tri2[1] = new MeshFace(cutPoints[0], cutPoints[1], _P3, _P4);
				}
				else
				{
					_tri2[0] = new MeshFace(cutPoints[0], _P1, _P2, _P4);
					_tri2[1] = new MeshFace(cutPoints[0], _P2, cutPoints[1], _P4);
				}
			}
			// Same scheme for _subFacesA; list holds the corners with negative distance.
			if (list.Count == 1)
			{
				if ((_hasBoundingBoxes && _hasSecondCut) || (_hasBoundingRectangles && _hasPlane))
				{
					_subFacesA = new MeshFace[1]
					{
						new MeshFace(list[0], cutPoints[0], cutPoints[1], _P4)
					};
				}
				else
				{
					_subFacesA = new MeshFace[1]
					{
						new MeshFace(list[0], cutPoints[1], cutPoints[0], _P4)
					};
				}
			}
			else
			{
				_subFacesA = new MeshFace[2];
				if (_hasBoundingBoxes && _hasSecondCut)
				{
					_subFacesA[0] = new MeshFace(cutPoints[0], _P2, _P3, _P4);
					_subFacesA[1] = new MeshFace(cutPoints[0], _P3, cutPoints[1], _P4);
				}
				else if (_hasBoundingBoxes && _hasPlane)
				{
					_subFacesA[0] = new MeshFace(cutPoints[0], _P3, _P1, _P4);
					_subFacesA[1] = new MeshFace(cutPoints[0], cutPoints[1], _P3, _P4);
				}
				else
				{
					_subFacesA[0] = new MeshFace(cutPoints[0], _P1, _P2, _P4);
					_subFacesA[1] = new MeshFace(cutPoints[0], _P2, cutPoints[1], _P4);
				}
			}
			return cutPoints;
		}

		/// <summary>
		/// Flips the normal when needed so its Z is non-negative: (0,0,-1) comes back as (0,0,1),
		/// and Z exactly 0 is returned unchanged.
		/// </summary>
		public Vector3D GetFacingNormal()
		{
			if (_knorm.Z >= 0.0)
			{
				return _knorm;
			}
			return -1.0 * _knorm;
		}

		/// <summary>
		/// Moves the three corners, then Reset recomputes the normal from them instead of
		/// transforming _P4.
		/// </summary>
		public void Transform(Matrix3D matrix)
		{
			_P1 = Point3D.Multiply(_P1, matrix);
			_P2 = Point3D.Multiply(_P2, matrix);
			_P3 = Point3D.Multiply(_P3, matrix);
			Reset();
		}

		/// <summary>
		/// Mirrors each corner across the plane Z = point.Z: both branches reduce to 2·point.Z − Z,
		/// so with point.Z = 2 a corner at Z = 5 moves to -1 and one at 1 moves to 3.
		/// </summary>
		public void ClipZ(Point3D point)
		{
			if (_P1.Z < point.Z)
			{
				_P1.Z = point.Z + Math.Abs(point.Z - _P1.Z);
			}
			else
			{
				_P1.Z = point.Z - Math.Abs(point.Z - _P1.Z);
			}
			if (_P2.Z < point.Z)
			{
				_P2.Z = point.Z + Math.Abs(point.Z - _P2.Z);
			}
			else
			{
				_P2.Z = point.Z - Math.Abs(point.Z - _P2.Z);
			}
			if (_P3.Z < point.Z)
			{
				_P3.Z = point.Z + Math.Abs(point.Z - _P3.Z);
			}
			else
			{
				_P3.Z = point.Z - Math.Abs(point.Z - _P3.Z);
			}
			// A mirror reverses the turning direction of the corner order, so _P1 and _P3 are
			// swapped before Reset recomputes the normal.
			Point3D point3D = _P3;
			_P3 = _P1;
			_P1 = point3D;
			Reset();
		}

		/// <summary>
		/// Same as ClipZ, mirroring across the plane X = point.X.
		/// </summary>
		public void ClipX(Point3D point)
		{
			if (_P1.X < point.X)
			{
				_P1.X = point.X + Math.Abs(point.X - _P1.X);
			}
			else
			{
				_P1.X = point.X - Math.Abs(point.X - _P1.X);
			}
			if (_P2.X < point.X)
			{
				_P2.X = point.X + Math.Abs(point.X - _P2.X);
			}
			else
			{
				_P2.X = point.X - Math.Abs(point.X - _P2.X);
			}
			if (_P3.X < point.X)
			{
				_P3.X = point.X + Math.Abs(point.X - _P3.X);
			}
			else
			{
				_P3.X = point.X - Math.Abs(point.X - _P3.X);
			}
			Point3D point3D = _P3;
			_P3 = _P1;
			_P1 = point3D;
			Reset();
		}

		/// <summary>
		/// Same as ClipZ, mirroring across the plane Y = point.Y.
		/// </summary>
		public void ClipY(Point3D point)
		{
			if (_P1.Y < point.Y)
			{
				_P1.Y = point.Y + Math.Abs(point.Y - _P1.Y);
			}
			else
			{
				_P1.Y = point.Y - Math.Abs(point.Y - _P1.Y);
			}
			if (_P2.Y < point.Y)
			{
				_P2.Y = point.Y + Math.Abs(point.Y - _P2.Y);
			}
			else
			{
				_P2.Y = point.Y - Math.Abs(point.Y - _P2.Y);
			}
			if (_P3.Y < point.Y)
			{
				_P3.Y = point.Y + Math.Abs(point.Y - _P3.Y);
			}
			else
			{
				_P3.Y = point.Y - Math.Abs(point.Y - _P3.Y);
			}
			Point3D point3D = _P3;
			_P3 = _P1;
			_P1 = point3D;
			Reset();
		}

		/// <summary>
		/// Reads four points in the order Write stores them: three corners, then the normal point,
		/// copied into _knorm as read.
		/// </summary>
		public void Read(BinaryReader reader)
		{
			_P1 = PointSerializer.ReadPointValue(reader);
			_P2 = PointSerializer.ReadPointValue(reader);
			_P3 = PointSerializer.ReadPointValue(reader);
			_P4 = PointSerializer.ReadPointValue(reader);
			_knorm = PointMath.AsVector(_P4);
		}

		/// <summary>
		/// Writes _P1, _P2, _P3 and _P4 in that order, matching Read.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			PointSerializer.WritePoint3D(writer, _P1);
			PointSerializer.WritePoint3D(writer, _P2);
			PointSerializer.WritePoint3D(writer, _P3);
			PointSerializer.WritePoint3D(writer, _P4);
		}

		public override string ToString()
		{
			return string.Format("84ECD110", _P1, _P2, _P3);
		}

		/// <summary>
		/// Forwards to Direct3D9 CheckDeviceType and returns its answer; the detailed result code
		/// comes back through result.
		/// </summary>
		internal static bool CheckDeviceSupport(SlimDX.Direct3D9.Direct3D direct3D, int adapter, SlimDX.Direct3D9.DeviceType deviceType, SlimDX.Direct3D9.Format adapterFormat, SlimDX.Direct3D9.Format backBufferFormat, bool windowed, ref SlimDX.Result result, int key1, int key2)
		{
			return direct3D.CheckDeviceType(adapter, deviceType, adapterFormat, backBufferFormat, windowed, out result);
		}

		/// <summary>
		/// Sets the Landscape flag on the given page settings.
		/// </summary>
		internal static void SetPageLandscape(System.Drawing.Printing.PageSettings settings, bool landscape, int key1, int key2)
		{
			settings.Landscape = landscape;
		}
	}
}
