/*
 * Builds a truncated-cone mesh from a unit circle: a bottom ring of radius _x at z = 0 and a top
 * ring of radius _y at z = _z, joined by flat-shaded side triangles and, when smooth is set,
 * closed by two fan caps. Configure supplies the sizes and has to run before Initialize, which
 * clears and refills the triangle list before calling the base. RotatableMeshNode adds a position
 * and a direction point. Its setters recompute a tilt angle from the Z axis. Release bakes that
 * rotation, a Z flip and the translation into the triangles, while DrawGeometry applies the same
 * placement through the format's matrix stack at draw time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CircleMeshBuilder : BufferMeshBuilder
    {
        #region PrivateValues

		private double _x;
		private double _y;
		private double _z;
        /// <summary>
        /// Number of points around the circle; it is a double, so 360 / _divisions in Initialize is
        /// a floating-point step (36 gives 10 degrees).
        /// </summary>
        private double _divisions;
        private double _segments;
        private bool smooth;
        #endregion

        #region public interface

		public void SetSegmentCount(int x)
		{
			_divisions = x;
		}

		public void SetRingCount(int y)
		{
			_segments = y;
		}
		public CircleMeshBuilder(BufferManager ohwnd) : base(ohwnd)
        {
            // Both counts start at 36, so an unconfigured builder steps the circle in 10-degree
            // increments.
            _divisions = _segments = 36;
        }

		#endregion

        #region public methods

		public override void Initialize()
        {
            // Clearing first lets Initialize run again after Configure without appending to the
            // previous mesh.
            triangles.Clear();
            positions.Clear();
            normals.Clear();

            var p = new System.Windows.Media.Media3D.Point3D(0, 0, 0);

            // With _divisions of 0 the step is infinite, so only the 0-degree point is produced
            // and each loop below runs once over a zero-length edge.
            var angle = 360 / _divisions;
            var path = new List<System.Windows.Media.Media3D.Point3D>();
            for (double d = 0; d < 360; d += angle)
            {
                var r = CurveGeometry.ToRadians(d);
                path.Add(new System.Windows.Media.Media3D.Point3D(System.Math.Cos(r), System.Math.Sin(r), 0));
            }

            // Repeating the first point closes the ring so path[i + 1] exists for the last
            // segment; with 36 divisions the path holds 37 points and each loop makes 36 segments.
            path.Add(path[0]);

            // Caps are fans around the centre point p: the bottom one lies at z = 0, is scaled by
            // _x and has normals along -Z; the top one lies at z = _z, is scaled by _y and has
            // normals along +Z.
            if (smooth)
            {
                for (int i = 0; i < path.Count - 1; ++i)
                {
                    var t = new GeometryBuffer2();
                    triangles.Add(t);
                    var pp = path[i];
                    t.Corner1 = new SlimDX.Vector3((float)(pp.X * _x), (float)(pp.Y * _x), 0);
                    t.Corner4 = new SlimDX.Vector3(0, 0, -1);

                    pp = path[i + 1];
                    t.Corner2 = new SlimDX.Vector3((float)(pp.X * _x), (float)(pp.Y * _x), 0);
                    t.Corner5 = new SlimDX.Vector3(0, 0, -1);
                    t.Corner3 = new SlimDX.Vector3((float)(p.X * _x), (float)(p.Y * _x), 0);
                    t.Corner6 = new SlimDX.Vector3(0, 0, -1);
                }

                for (int i = 0; i < path.Count - 1; ++i)
                {
                    var t = new GeometryBuffer2();
                    triangles.Add(t);
                    var pp = path[i];
                    t.Corner1 = new SlimDX.Vector3((float)(pp.X * _y), (float)(pp.Y * _y), (float)_z);
                    t.Corner4 = new SlimDX.Vector3(0, 0, 1);

                    pp = path[i + 1];
                    t.Corner2 = new SlimDX.Vector3((float)(pp.X * _y), (float)(pp.Y * _y), (float)_z);
                    t.Corner5 = new SlimDX.Vector3(0, 0, 1);
                    t.Corner3 = new SlimDX.Vector3((float)(p.X * _y), (float)(p.Y * _y), (float)_z);
                    t.Corner6 = new SlimDX.Vector3(0, 0, 1);
                }
            }

            // Each side segment is a quad split into two triangles: bottom i, bottom i+1, top i+1,
            // then top i+1, top i, bottom i. Corner4 to Corner6 all take that triangle's single
            // computed normal, so the facets shade flat.
            for (int i = 0; i < path.Count - 1; ++i)
            {
                var t = new GeometryBuffer2();
                triangles.Add(t);
                var pp = path[i];
                t.Corner1 = new SlimDX.Vector3((float)(pp.X * _x), (float)(pp.Y * _x), 0);

                pp = path[i + 1];
                t.Corner2 = new SlimDX.Vector3((float)(pp.X * _x), (float)(pp.Y * _x), 0);
                t.Corner3 = new SlimDX.Vector3((float)(pp.X * _y), (float)(pp.Y * _y), (float)_z);
                var n = ComputeNormal(t.Corner1, t.Corner2, t.Corner3);
                t.Corner4 = n;
                t.Corner5 = n;
                t.Corner6 = n;

                t = new GeometryBuffer2();
                triangles.Add(t);
                t.Corner1 = new SlimDX.Vector3((float)(pp.X * _y), (float)(pp.Y * _y), (float)_z);

                pp = path[i];
                t.Corner2 = new SlimDX.Vector3((float)(pp.X * _y), (float)(pp.Y * _y), (float)_z);
                t.Corner3 = new SlimDX.Vector3((float)(pp.X * _x), (float)(pp.Y * _x), 0);
                n = ComputeNormal(t.Corner1, t.Corner2, t.Corner3);
                t.Corner4 = n;
                t.Corner5 = n;
                t.Corner6 = n;
            }

            base.Initialize();
        }

		/// <summary>
		/// Until this runs, _x, _y and _z are zero and every vertex collapses onto the origin;
		/// smooth defaults to true, which adds the caps.
		/// </summary>
		public void Configure(double x, double y, double z, bool smooth = true)
        {
			_x = x;
			_y = y;
			_z = z;
            this.smooth = smooth;
        }
		#endregion
	}

    public partial class RotatableMeshNode : CircleMeshBuilder
    {
        #region PrivateValues
        /// <summary>
        /// Position returned by GetTriangles and used as the translation in Release and
        /// DrawGeometry.
        /// </summary>
        private Point3D p0;
        /// <summary>
        /// Treated as a point: the direction used everywhere is Normal minus p0, normalized.
        /// </summary>
        private Vector3D Normal;
        /// <summary>
        /// Radians between (0, 0, -1) and the direction, refreshed by UpdateMesh on every position
        /// or direction change; it stays 0 until a setter runs.
        /// </summary>
        private double angle;
        #endregion
        #region Public Interface
        public Point3D GetTriangles()
        {
            return p0;
        }

        public void SetPosition(Point3D value)
        {
            p0 = value;
            UpdateMesh();
        }

        public Vector3D GetDirection()
        {
            return Normal;
        }

        public void SetDirection(Vector3D value)
        {
            Normal = value;
            UpdateMesh();
        }

        public RotatableMeshNode(BufferManager ohwnd)
            : base(ohwnd)
        {
            Normal = new Vector3D();
            p0 = new Point3D();
        }
        #endregion
        #region public methods

        /// <summary>
        /// Example: p0 at the origin and Normal at (0, 0, 1) give a +Z direction, a dot product of
        /// -1 with (0, 0, -1), and an angle of pi.
        /// </summary>
        private void UpdateMesh()
        {
            var xAxis = new Vector3D(0, 0, -1);
            var newAxis = new Vector3D(Normal.X - p0.X, Normal.Y - p0.Y, Normal.Z - p0.Z);
            newAxis.Normalize();
            angle = System.Math.Acos(Vector3D.DotProduct(xAxis, newAxis));
        }

        /// <summary>
        /// Bakes the placement into the triangle corners in a fixed order: rotate by angle
        /// (converted to degrees for the Quaternion) about +Z crossed with the direction, negate Z,
        /// then translate by p0, so the translation itself is not flipped.
        /// </summary>
        public void Release()
        {
            var xAxis = new Vector3D(0, 0, 1);
            var newAxis = new Vector3D(Normal.X - p0.X, Normal.Y - p0.Y, Normal.Z - p0.Z);
            newAxis.Normalize();
            // The rotation axis is the cross product with +Z; when the direction is parallel to Z
            // this axis has zero length and the X axis, perpendicular to Z, is used instead.
            var axis = Vector3D.CrossProduct(xAxis, newAxis);
            if (axis.LengthSquared == 0.0)
                axis = new Vector3D(1, 0, 0);
            axis.Normalize();
            var r = Matrix3D.Identity;

            r.Rotate(new Quaternion(axis, CurveGeometry.ToDegrees(angle)));
            ApplyTransform(r);

            // Flip Z for my right handed coordinate system
            foreach (var v in triangles)
            {
                v.Corner1.Z = -v.Corner1.Z;
                v.Corner2.Z = -v.Corner2.Z;
                v.Corner3.Z = -v.Corner3.Z;
            }

            r = Matrix3D.Identity;
            r.Translate(Point3DExtensions.ToVector(p0));
            ApplyTransform(r);
        }

        /// <summary>
        /// Places the mesh through the format matrix stack instead of changing the triangles:
        /// translate by p0 with Z negated, mirroring the Z flip in Release, then rotate by angle
        /// about (0, 0, -1) crossed with the direction.
        /// </summary>
        protected override void DrawGeometry()
        {
            // Draw and Erase with index 0 bracket the drawing only when an effect is set.
            if (effect != null)
                effect.Draw(0);

            var xAxis = new Vector3D(0, 0, -1);
            var newAxis = new Vector3D(Normal.X - p0.X, Normal.Y - p0.Y, Normal.Z - p0.Z);
            newAxis.Normalize();
            var axis = Vector3D.CrossProduct(xAxis, newAxis);
            // A direction parallel to Z gives a zero cross product, so the X axis is used instead,
            // as in Release.
            if (axis.LengthSquared == 0.0)
                axis = new Vector3D(1, 0, 0);
            axis.Normalize();
            format.LoadIdentity();
            format.PushMatrix();
            format.PushMatrix();
            format.Translate(p0.X, p0.Y, -p0.Z);
            format.Rotate(axis.X, axis.Y, axis.Z, angle);
            format.ApplyTransform();
            // The transform is applied before the vertex buffer is submitted; afterwards the stack
            // is popped and applied again before the final pop.
            device.SetIndexData(vertexBuffer, format.AddressU);
            format.PopMatrix();
            format.ApplyTransform();
            format.PopMatrix();

            if (effect != null)
                effect.Erase(0);
        }

        #endregion
    }
}
