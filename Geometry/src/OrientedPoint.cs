/*
 * Aims a cylinder mesh from Position toward the point held in Direction. Each setter recomputes a
 * cached angle to that aim, which BuildTransform uses to rotate, Z-mirror and then translate the
 * built faces, and which ApplyStateChanges passes to Resources with Position and a rotation axis.
 */
namespace Geometry
{
    using System;
    using System.Windows.Media.Media3D;

    public class OrientedPoint : CylinderMeshBuilder
    {
        private Point3D position;
        private Vector3D direction;
        /// <summary>
        /// Radians from acos, so within [0, π]; stays 0 until Position or Direction is set.
        /// </summary>
        private double angle;

        public Point3D Position
        {
            get
            {
                return this.position;
            }
            set
            {
                this.position = value;
                this.UpdateAngle();
            }
        }

        public Vector3D Direction
        {
            get
            {
                return this.direction;
            }
            set
            {
                this.direction = value;
                this.UpdateAngle();
            }
        }

        public OrientedPoint(VertexBufferManager manager) : base(manager)
        {
            this.direction = default(Vector3D);
            this.position = default(Point3D);
        }

        /// <summary>
        /// Direction is read as a point: the aim is Direction minus Position, measured from -Z. An
        /// aim of (0,0,-5) gives angle 0, and (0,0,5) gives π.
        /// </summary>
        private void UpdateAngle()
        {
            Vector3D up = new Vector3D(0.0, 0.0, -1.0);
            Vector3D toTarget = new Vector3D(this.direction.X - this.position.X, this.direction.Y - this.position.Y, this.direction.Z - this.position.Z);
            toTarget.Normalize();
            this.angle = Math.Acos(Vector3D.DotProduct(up, toTarget));
        }

        public void BuildTransform()
        {
            // Here the axis comes from +Z, so an aim of (1,0,0) gives axis (0,1,0) with angle π/2.
            Vector3D up = new Vector3D(0.0, 0.0, 1.0);
            Vector3D toTarget = new Vector3D(this.direction.X - this.position.X, this.direction.Y - this.position.Y, this.direction.Z - this.position.Z);
            toTarget.Normalize();
            // When the target lies straight along the Z axis the cross product is zero, so the
            // rotation axis is undefined and the X axis, perpendicular to Z, is used instead.
            Vector3D axis = Vector3D.CrossProduct(up, toTarget);
            if (axis.LengthSquared == 0.0)
            {
                axis = new Vector3D(1.0, 0.0, 0.0);
            }
            axis.Normalize();
            Matrix3D matrix = Matrix3D.Identity;
            // Quaternion takes degrees, so π/2 becomes 90.
            matrix.Rotate(new Quaternion(axis, this.angle * 180.0 / Math.PI));
            this.Transform(matrix);
            // Mirroring Z before translating keeps Position's own Z unmirrored.
            foreach (GeometryBundle face in this.Faces)
            {
                face.Corner1.Z = -face.Corner1.Z;
                face.Corner2.Z = -face.Corner2.Z;
                face.Corner3.Z = -face.Corner3.Z;
            }
            matrix = Matrix3D.Identity;
            matrix.Translate(new Vector3D(this.position.X, this.position.Y, this.position.Z));
            this.Transform(matrix);
        }

        protected override void ApplyStateChanges()
        {
            // The Effect calls with 0 open and close the sequence and are skipped when Effect is
            // null.
            if (this.Effect != null)
            {
                this.Effect.ႼႳ(0);
            }
            // The axis here comes from -Z, the reference UpdateAngle uses, so an aim of (1,0,0)
            // gives (0,-1,0).
            Vector3D up = new Vector3D(0.0, 0.0, -1.0);
            Vector3D toTarget = new Vector3D(this.direction.X - this.position.X, this.direction.Y - this.position.Y, this.direction.Z - this.position.Z);
            toTarget.Normalize();
            Vector3D axis = Vector3D.CrossProduct(up, toTarget);
            if (axis.LengthSquared == 0.0)
            {
                axis = new Vector3D(1.0, 0.0, 0.0);
            }
            axis.Normalize();
            // These Resources calls run in a fixed order; position goes in with Z negated and the
            // angle stays in radians.
            this.Resources.ႨႳႼ().ႤႠႠ();
            this.Resources.ႨႭႳ();
            this.Resources.ႨႭႳ();
            this.Resources.ႤႥ(this.position.X, this.position.Y, -this.position.Z);
            this.Resources.ႤႨ(axis.X, axis.Y, axis.Z, this.angle);
            this.Resources.ႨႤႠ();
            this.Device.SetIndexRange(this.Buffer, this.Resources.ႨႨႠ());
            this.Resources.ႨႤႰ();
            this.Resources.ႨႤႠ();
            this.Resources.ႨႤႰ();
            if (this.Effect != null)
            {
                this.Effect.ႼႭ(0);
            }
        }
    }
}
