using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry {
    /// <summary>
    /// A circle of the item-based drawings: the centre is the first point, and the radius is
    /// set or taken from a second point placed while drawing. It is RoundHandle of version A
    /// (a Shape2) for DrawingItem.
    /// </summary>
    public class CircleShape : DrawingItem {
        private double radius;

        public double Radius {
            get {
                return radius;
            }
            set {
                if (radius != value) {
                    radius = value;
                    IsDirty = true;
                }
            }
        }

        public Point3D Center {
            get {
                return Points[0];
            }
        }

        public double GetRadius() {
            return Radius;
        }

        public void SetRadius(double value) {
            Radius = value;
        }

        public Point3D GetCenter() {
            return Center;
        }

        /// <summary>
        /// Derives the radius from the second placed point, such as the click made while drawing.
        /// </summary>
        public void UpdateRadius() {
            Radius = VectorMath.Distance(Points[0], Points[1]);
        }

        public CircleShape(string name, VertexBufferManager context, bool attach = true) : base(name, context, attach) {
            Style = ElementKind.Circle;
            radius = 0d;
        }

        protected override object CreateInstance(bool attach = true) {
            CircleShape copy = new CircleShape(Label, Context, attach);
            copy.radius = radius;
            return copy;
        }

        protected override void CopyExtras(DrawingItem source) {
            if (source is CircleShape) {
                radius = ((CircleShape)source).radius;
            }
        }

        protected override DrawingItem CreateEmpty() {
            return new CircleShape(Label, Context, true);
        }

        /// <summary>
        /// The square around the circle. For example, centre (2, 3) with radius 1 gives
        /// Rect(1, 2, 2, 2).
        /// </summary>
        public override Rect ComputeBounds2() {
            Point3D center = Points[0];
            return new Rect(center.X - radius, center.Y - radius, radius * 2.0, radius * 2.0);
        }

        /// <summary>
        /// Projects a point onto the circle along the ray from the centre.
        /// </summary>
        public override Point3D TransformPoint(Point3D point) {
            double angle = VectorMath.Angle(Points[0], point);
            return VectorMath.Polar(Points[0], angle, radius);
        }

        /// <summary>
        /// Releases the meshes a view's render target holds, as the view tears its scene down
        /// before it disposes that target.
        /// </summary>
        public static void ReleaseTargetBuffers(VertexBufferManager target) {
            target.ReleaseBuffers();
        }
    }
}
