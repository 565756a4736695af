global using Edge2 = Geometry.MeshFace;

using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The face under the names the Edge2 callers use: the three corners, the normal kept in the
	/// fourth point, the cut by a plane and the one scan flag (IsSplit).
	/// </summary>
	public partial class MeshFace
	{
		public Point3D GetVertexA() { return _P1; }

		public Point3D GetVertexB() { return _P2; }

		public Point3D GetVertexC() { return _P3; }

		public Point3D GetPoint1() { return _P1; }

		public Point3D GetPoint2() { return _P2; }

		public Point3D GetPoint3() { return _P3; }

		public Point3D PointA() { return _P1; }

		public Point3D PointB() { return _P2; }

		public Point3D PointC() { return _P3; }

		public Point3D GetStart() { return _P1; }

		public Point3D GetEnd() { return _P2; }

		public Point3D GetCenter() { return _P3; }

		public Point3D GetPoint() { return _P1; }

		public Point3D Location() { return _P1; }

		public Point3D GetNormal() { return _P4; }

		public void SetVertexA(Point3D point) { this.VertexA = point; }

		public void SetVertexB(Point3D point) { this.VertexB = point; }

		public void SetVertexC(Point3D point) { this.VertexC = point; }

		public void SetPoint1(Point3D point) { this.VertexA = point; }

		public void SetPoint2(Point3D point) { this.VertexB = point; }

		public void SetPoint3(Point3D point) { this.VertexC = point; }

		public void SetVertex1(Point3D point) { this.VertexA = point; }

		public void SetVertex2(Point3D point) { this.VertexB = point; }

		public void SetVertex3(Point3D point) { this.VertexC = point; }

		public void SetNormal(Point3D normal) { this.Anchor = normal; }

		/// <summary>
		/// Ends the setting of the corners: the normal follows from them.
		/// </summary>
		public void Close() { this.UpdateNormal(); }

		public void Refresh() { this.Reset(); }

		public void ReCalcBounding()
		{
			_rect3D = Rect3D.Empty;
			_rect = Rect.Empty;
			this.ComputeBounds3D();
			this.ComputeBounds2D();
		}

		public Rect GetBounds() { return this.ComputeBounds2D(); }

		public Rect Bounds() { return this.ComputeBounds2D(); }

		public Rect3D Bounding() { return this.ComputeBounds3D(); }

		public bool Intersect(Point3D start, Point3D end, ref Point3D intersection) { return this.IntersectRay(start, end, ref intersection); }

		public bool Intersects(Point3D start, Point3D end, ref Point3D intersection) { return this.IntersectRay(start, end, ref intersection); }

		public bool TryIntersect(Point3D start, Point3D end, ref Point3D intersection) { return this.IntersectRay(start, end, ref intersection); }

		public Point3D[] Intersect(Point3D origin, Vector3D normal, double offset, bool split) { return this.Subdivide(origin, normal, offset, split); }

		public Point3D[] IntersectPlane(Point3D origin, Vector3D normal, double offset, bool split) { return this.Subdivide(origin, normal, offset, split); }

		public Point3D[] SplitByPlane(Point3D origin, Vector3D normal, double offset, bool split) { return this.Subdivide(origin, normal, offset, split); }

		public MeshFace[] GetSubFacesA() { return _subFacesA; }

		public MeshFace[] GetHits() { return _subFacesA; }

		public MeshFace[] Extent() { return _subFacesA; }

		public MeshFace[] GetSubFacesB() { return _tri2; }

		public void OnViewTransformation(Matrix3D matrix) { this.Transform(matrix); }

		public void AddPoint(Point3D point) { this.ClipZ(point); }

		public void MovePoint(Point3D point) { this.ClipX(point); }

		public void RemovePoint(Point3D point) { this.ClipY(point); }

		public bool IsMarked() { return _isHilighted; }

		public bool IsChecked() { return _isHilighted; }

		public bool IsVisited() { return _isHilighted; }

		public void SetMarked(bool value) { _isHilighted = value; }

		public void SetIsSplit(bool value) { _isHilighted = value; }

		public void SetChecked(bool value) { _isHilighted = value; }

		public void SetVisited(bool value) { _isHilighted = value; }

		public void SetProcessed(bool value) { _isHilighted = value; }
	}
}
