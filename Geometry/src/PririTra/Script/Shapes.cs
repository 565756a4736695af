/*
 * Wraps geometry nodes behind a small scripting surface of shapes. Each subclass takes a PathNode
 * in its constructor, casts it to its own node type and keeps it in a private field. Properties
 * read straight from that node, and setters push changes through the node's Invalidate with a
 * per-property index, so the wrapper keeps no copy of the geometry. The base class supplies
 * rotation and translation built on reference, which each subclass overrides to expose its node.
 * Links to neighbouring shapes are turned back into wrappers through the owning Layer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using Geometry;

namespace PririTra.Script
{
    public partial class Shape
    {
        /// <summary>
        /// Backing store for the base handle; the subclasses here override handle to read and write
        /// the node's z-order instead, so this field is bypassed for them.
        /// </summary>
        private int _handle;
        public virtual int handle
        {
            get { return _handle; }
            set { _handle = value; }
        }

        /// <summary>
        /// The owning layer, set once by the constructor; Line and Arc use it to map parent nodes
        /// back to Shape wrappers through from_handle.
        /// </summary>
        private Layer _layer;
        public Layer layer
        {
            get { return _layer; }
            set { _layer = value; }
        }

        /// <summary>
        /// Base name and type give null; each subclass replaces them with values taken from its
        /// node or from StringDecoder.
        /// </summary>
        public virtual object name { get { return null; } }

        public virtual object type { get { return null; } }

        public virtual bool is_selected { get { return false; } set { } }


        private Shape _left;
        /// <summary>
        /// Tag storage lives on the node, not the wrapper, so it depends on reference being a
        /// PathNode; the base reference is null, so a subclass that overrides reference is needed
        /// for this to reach a node.
        /// </summary>
        public virtual object tag { get { return ((PathNode)reference).GetTag(); } set { ((PathNode)reference).SetTag(value); } }

        private Shape _right;
        /// <summary>
        /// Base left and right keep plain wrapper references in _left and _right; Line and Arc
        /// override them to store the link on the node itself.
        /// </summary>
        public virtual Shape left { get { return _left; } set { _left = value; } }

        public virtual Shape right { get { return _right; }set { _right = value; } }

        /// <summary>
        /// Every operation in the base class that touches geometry goes through this value cast to
        /// PathNode, so subclasses must return their node here.
        /// </summary>
        public virtual object reference { get { return null; } }

        /// <summary>
        /// The node argument is not stored at this level; each subclass constructor casts it to its
        /// concrete type and keeps it in its own field.
        /// </summary>
        public Shape(Layer l, PathNode s)
        {
            this.layer = l;
        }

        /// <summary>
        /// Defaults for shapes that have no point data: an empty list, and a default Point for the
        /// single-point queries below.
        /// </summary>
        public virtual List<Point> get_points()
        {
            return new List<Point>();
        }

        /// <summary>
        /// Subclasses fall back to this for any index they do not handle, so an out-of-range index
        /// gives a default Point rather than an exception.
        /// </summary>
        public virtual Point get_point(int index)
        {
            return new Point();
        }

        public virtual Point last()
        {
            return new Point();
        }

        public virtual Point first()
        {
            return new Point();
        }

        /// <summary>
        /// Rotates about the origin; rotate(90) therefore pivots the shape around (0, 0).
        /// </summary>
        public void rotate(double angle)
        {
            rotate(0, 0, angle);
        }

        /// <summary>
        /// Convenience overload that pulls the pivot coordinates out of a Point.
        /// </summary>
        public void rotate(Point center, double angle)
        {
            rotate(center.x, center.y, angle);
        }

        /// <summary>
        /// Builds one rotation matrix and hands it to the node, so the node applies the transform
        /// to its own geometry.
        /// </summary>
        public void rotate(double x, double y, double angle)
        {
            PathNode o=(PathNode)reference;
            // WPF's Quaternion takes the angle in degrees about the given axis; the +Z axis keeps
            // the rotation in the XY plane.
            Quaternion q = new Quaternion(new Vector3D(0, 0, 1), angle);
            Matrix3D m = Matrix3D.Identity;
            // RotateAt moves the pivot to the origin, rotates and moves back, so with angle 90
            // about (1, 1) the point (2, 1) ends up at (1, 2) in the matrix.
            m.RotateAt(q, new Point3D(x, y, 0));
            o.ApplyTransform(m);
        }

        /// <summary>
        /// Moves the shape by an offset rather than to an absolute position; Z is fixed at 0 so the
        /// shape stays in the XY plane.
        /// </summary>
        public void translate(Point diff)
        {
            PathNode o = (PathNode)reference;
            o.Rebuild(new Point3D(diff.x, diff.y, 0), true);
        }

        /// <summary>
        /// Same as translate(Point) with the offset given as separate coordinates; translate(3, -2)
        /// shifts by 3 in X and -2 in Y.
        /// </summary>
        public void translate(double x, double y)
        {
            PathNode o = (PathNode)reference;
            o.Rebuild(new Point3D(x, y, 0), true);
        }
    }

    public partial class Block : Shape
    {
        /// <summary>
        /// The wrapped group node; every Block member reads or writes through it.
        /// </summary>
        private CompositeShape group_s;

        /// <summary>
        /// Selection is mapped onto the node's visibility flag, so setting is_selected changes what
        /// GetIsVisible later returns.
        /// </summary>
        public override bool is_selected { get { return group_s.GetIsVisible(); } set { group_s.SetIsVisible(value); } }

        /// <summary>
        /// The handle is the node's z-order, so reassigning it changes the node's stacking position
        /// rather than a stored number.
        /// </summary>
        public override int handle { get { return group_s.GetZOrder(); } set { group_s.SetZOrder(value); } }

        public override object reference { get { return group_s; } }

        public override object name { get { return ((PathNode)group_s).GetName(); } }

        public override object type { get { return StringDecoder.DecodeString2(417595836); } }

        /// <summary>
        /// The getter builds a 2D point from the X and Y of the node's 3D point; the setter places
        /// the group by offset with Z set to 0.
        /// </summary>
        public Point center
        {
            get
            {
                Point3D a = this.group_s.IsRedrawPending();
                return new Point(a.X, this.group_s.IsRedrawPending().Y);
            }
            set
            {
                this.group_s.SetOffset(new Point3D(value.x, value.y, 0));
            }
        }

        /// <summary>
        /// Throws InvalidCastException if s is not a CompositeShape, so the caller must pick the
        /// wrapper that matches the node type.
        /// </summary>
        public Block(Layer l, PathNode s)
            : base(l, s)
        {
            this.group_s = (CompositeShape)s;
        }
    }

    public partial class Line : Shape
    {
        /// <summary>
        /// The wrapped sweep node; getters read it directly and setters write through Invalidate
        /// with a per-property index.
        /// </summary>
        private SweepShape line;

        /// <summary>
        /// p1 and p2 read the node's min and max points, while first and last read the point set,
        /// so these two pairs come from separate calls on the node.
        /// </summary>
        public Point p1
        {
            get
            {
                return new Point(line.GetMinPoint());
            }
            set
            {
                line.Invalidate(6, new Point3D(value.x, value.y, 0));
            }
        }

        public Point p2
        {
            get
            {
                return new Point(line.GetMaxPoint());
            }
            set
            {
                line.Invalidate(7, new Point3D(value.x, value.y, 0));
            }
        }

        /// <summary>
        /// Setting length or angle goes through Invalidate with a numeric value, leaving the node
        /// to rebuild its geometry.
        /// </summary>
        public double length
        {
            get
            {
                return line.GetOpacity();
            }
            set
            {
                line.Invalidate(4, value);
            }
        }

        public double angle
        {
            get
            {
                return line.GetAngle();
            }
            set
            {
                line.Invalidate(5, value);
            }
        }

        public override bool is_selected { get { return line.GetIsVisible(); } set { line.SetIsVisible(value); } }

        public override object reference { get { return line; } }

        public override object name { get { return line.GetName(); } }

        public override object type { get { return StringDecoder.ResolveCachedString(1265196728); } }

        /// <summary>
        /// The left link is the node's parent, turned back into a Shape through the layer; setting
        /// it needs a Shape whose reference is a PathNode, and a null value fails on
        /// value.reference.
        /// </summary>
        public override Shape left
        {
            get
            {
                return layer.from_handle(line.GetParent());
            }
            set
            {
                line.SetParent((PathNode)value.reference);
            }
        }

        /// <summary>
        /// Same as left but using the node's pending parent slot, so left and right are stored on
        /// the node rather than in the base fields.
        /// </summary>
        public override Shape right
        {
            get
            {
                return layer.from_handle(line.GetPendingParent());
            }
            set
            {
                line.SetPendingParent((PathNode)value.reference);
            }
        }

        public override int handle { get { return line.GetZOrder(); } set { line.SetZOrder(value); } }

        public Line(Layer l, PathNode s) : base(l, s)
        {
            this.line = (SweepShape)s;
        }

        /// <summary>
        /// Gives exactly two points, the first and last entries of the point set, so any
        /// intermediate points are not included.
        /// </summary>
        public override List<Point> get_points()
        {
            return new List<Point> { new Point(line.GetPointSet().First()), new Point(line.GetPointSet().Last()) };
        }

        /// <summary>
        /// Index 0 maps to the first point and index 1 to the last; get_point(2) falls through to
        /// the base and returns a default Point.
        /// </summary>
        public override Point get_point(int index)
        {
            switch (index)
            {
                case 0: return new Point(line.GetPointSet().First());
                case 1: return new Point(line.GetPointSet().Last());
                default: return base.get_point(index);
            }
        }

        public override Point last()
        {
            return new Point(line.GetPointSet().Last());
        }

        public override Point first()
        {
            return new Point(line.GetPointSet().First());
        }
    }

    public partial class Dot : Shape
    {
        /// <summary>
        /// The wrapped connector node, a single-position shape.
        /// </summary>
        private ConnectorShape _point;

        /// <summary>
        /// The getter reads the node's min point and the setter writes the new position with Z set
        /// to 0.
        /// </summary>
        public Point point
        {
            get
            {
                return new Point(_point.GetMinPoint());
            }
            set
            {
                _point.Invalidate(2, new Point3D(value.x, value.y, 0));
            }
        }

        public override bool is_selected { get { return _point.GetIsVisible(); } set { _point.SetIsVisible(value); } }

        public override object reference { get { return _point; } }

        public override object name { get { return _point.GetName(); } }

        public override object type { get { return StringDecoder.DecodeString2(417595839); } }

        public override int handle { get { return _point.GetZOrder(); } set { _point.SetZOrder(value); } }

        public Dot(Layer l, PathNode s) : base(l, s)
        {
            this._point = (ConnectorShape)s;
        }

        /// <summary>
        /// Only index 0 is answered; since the shape has one point, first and last below both give
        /// that same point.
        /// </summary>
        public override Point get_point(int index)
        {
            switch (index)
            {
                case 0: return new Point(_point.GetPointSet().First());
                default: return base.get_point(index);
            }
        }

        public override Point last()
        {
            return new Point(_point.GetPointSet().First());
        }

        public override Point first()
        {
            return new Point(_point.GetPointSet().First());
        }
    }

    public partial class Circle : Shape
    {
        /// <summary>
        /// The wrapped ball node behind the circle.
        /// </summary>
        private BallNode circle;

        public Point center
        {
            get
            {
                return new Point(circle.GetMinPoint());
            }
            set
            {
                circle.Invalidate(0, new Point3D(value.x, value.y, 0));
            }
        }

        /// <summary>
        /// radius and diameter use separate Invalidate slots, while the diameter getter derives its
        /// value from the radius: a radius of 2.5 reads back as a diameter of 5.0.
        /// </summary>
        public double radius
        {
            get
            {
                return circle.GetRadius();
            }
            set
            {
                circle.Invalidate(3, (object)value);
            }
        }

        public double diameter
        {
            get
            {
                return circle.GetRadius() * 2.0;
            }
            set
            {
                circle.Invalidate(2, (object)value);
            }
        }

        public override bool is_selected
        {
            get
            {
                return this.circle.GetIsVisible();
            }
            set
            {
                this.circle.SetIsVisible(value);
            }
        }

        public override object reference { get { return circle; } }

        public override object name { get { return circle.GetName(); } }

        public override object type { get { return StringDecoder.DecryptString4(1188681292); } }

        public override int handle { get { return circle.GetZOrder(); } set { circle.SetZOrder(value); } }

        public Circle(Layer l, PathNode s) : base(l, s)
        {
            this.circle = (BallNode)s;
        }

        /// <summary>
        /// Samples the outline from the first polyline returned by GetSegments, so the node must
        /// have at least one segment or the index fails.
        /// </summary>
        public override List<Point> get_points()
        {
            List<Point> list = new List<Point>();
            List<Polyline3D> segments = circle.GetSegments();
            // Each 3D vertex is turned into a Point in order, so the list follows the polyline's
            // vertex order.
            foreach (Point3D current in segments[0])
                list.Add(new Point(current));
            return list;
        }

        /// <summary>
        /// A circle answers only index 0, the first entry of its point set; first and last give
        /// that same point.
        /// </summary>
        public override Point get_point(int index)
        {
            switch (index)
            {
                case 0: return new Point(circle.GetPointSet().First());
                default: return base.get_point(index);
            }
        }

        public override Point last()
        {
            return new Point(circle.GetPointSet().First());
        }

        public override Point first()
        {
            return new Point(circle.GetPointSet().First());
        }
    }

    public partial class Arc : Shape
    {

        /// <summary>
        /// The wrapped arc node; begin, center and end are written through Invalidate slots 0, 1
        /// and 2.
        /// </summary>
        private ArcShape arc;

        #region asd
        public Point begin
        {
            get
            {
                return new Point(arc.GetMinPoint());
            }
            set
            {
                arc.Invalidate(0, new Point3D(value.x, value.y, 0));
            }
        }

        /// <summary>
        /// Reads the second entry of the point set, so the point set needs at least two entries.
        /// </summary>
        public Point center
        {
            get
            {
                return new Point(arc.GetPointSet()[1]);
            }
            set
            {
                arc.Invalidate(1, new Point3D(value.x, value.y, 0));
            }
        }

        public Point end
        {
            get
            {
                return new Point(arc.GetMaxPoint());
            }
            set
            {
                arc.Invalidate(2, new Point3D(value.x, value.y, 0));
            }
        }

        public double angle
        {
            get
            {
                return arc.GetAngle();
            }
            set
            {
                arc.Invalidate(4, (object)value);
            }
        }

        public double radius
        {
            get
            {
                return arc.Rotation();
            }
            set
            {
                arc.Invalidate(5, (object)value);
            }
        }

        /// <summary>
        /// Direction flag, read from the node's Mirrored value and written back through Invalidate.
        /// </summary>
        public bool cw
        {
            get
            {
                return arc.Mirrored();
            }
            set
            {
                arc.Invalidate(3, value);
            }
        }

        public override bool is_selected
        {
            get
            {
                return arc.GetIsVisible();
            }
            set
            {
                arc.SetIsVisible(value);
            }
        }

        public override object reference { get { return arc; } }

        public override object name { get { return arc.GetName(); } }

        public override object type { get { return StringDecoder.DecodeString2(417595838); } }

        /// <summary>
        /// Arc links mirror those of Line: left is the node's parent and right its pending parent,
        /// both turned back into Shapes by the layer.
        /// </summary>
        public override Shape left
        {
            get
            {
                return layer.from_handle(arc.GetParent());
            }
            set
            {
                arc.SetParent((PathNode)value.reference);
            }
        }

        public override Shape right
        {
            get
            {
                return layer.from_handle(arc.GetPendingParent());
            }
            set
            {
                arc.SetPendingParent((PathNode)value.reference);
            }
        }

        public override int handle { get { return arc.GetZOrder(); } set { arc.SetZOrder(value); } }
        #endregion

        /// <summary>
        /// Throws InvalidCastException if s is not an ArcShape.
        /// </summary>
        public Arc(Layer l, PathNode s) : base(l, s)
        {
            this.arc = (ArcShape)s;
        }

        /// <summary>
        /// Returns the sampled curve from the first segment, not just the three defining points
        /// that get_point exposes.
        /// </summary>
        public override List<Point> get_points()
        {
            List<Point> list = new List<Point>();
            List<Polyline3D> segments = arc.GetSegments();
            foreach (Point3D current in segments[0])
                list.Add(new Point(current));

            return list;
        }

        /// <summary>
        /// Indexes 0, 1 and 2 give the first, second and last point-set entries; for a three-entry
        /// set these are the start, center and end.
        /// </summary>
        public override Point get_point(int index)
        {
            switch (index)
            {
                case 0: return new Point(arc.GetPointSet().First());
                case 1: return new Point(arc.GetPointSet()[1]);
                case 2: return new Point(arc.GetPointSet().Last());
                default: return base.get_point(index);
            }
        }

        /// <summary>
        /// last gives the final point-set entry, and first the first, so both end points come from
        /// the same point set.
        /// </summary>
        public override Point last()
        {
            return new Point(arc.GetPointSet().Last());
        }

        public override Point first()
        {
            return new Point(arc.GetPointSet().First());
        }
    }

    /// <summary>
    /// Ellipse is the only shape class here not declared partial.
    /// </summary>
    public class Ellipse : Shape
    {
        /// <summary>
        /// The wrapped ellipse node; every property reads it or writes to it through Invalidate.
        /// </summary>
        private ArcShape2 ellipse;

        public Point center
        {
            get
            {
                return new Point(ellipse.GetMinPoint());
            }
            set
            {
                ellipse.Invalidate(0,new Point3D(value.x, value.y, 0));
            }
        }

        public double angle
        {
            get
            {
                return ellipse.GetAngle();
            }
            set
            {
                ellipse.Invalidate(3, (object)value);
            }
        }

        /// <summary>
        /// minor reads RadiusX and major reads RadiusY, with setters writing through Invalidate
        /// slots 1 and 2.
        /// </summary>
        public double minor
        {
            get
            {
                return ellipse.get_RadiusX();
            }
            set
            {
                ellipse.Invalidate(1, (object)value);
            }
        }

        public double major
        {
            get
            {
                return ellipse.get_RadiusY();
            }
            set
            {
                ellipse.Invalidate(2, (object)value);
            }
        }

        public override bool is_selected { get { return ellipse.GetIsVisible(); } set { ellipse.SetIsVisible(value); } }

        public override object reference { get { return ellipse; } }

        public override object name { get { return ellipse.GetName(); } }

        public override object type { get { return StringDecoder.ResolveCachedString(1265196729); } }

        public override int handle { get { return ellipse.GetZOrder(); } set { ellipse.SetZOrder(value); } }

        public Ellipse(Layer l, PathNode s) : base(l, s)
        {
            this.ellipse = (ArcShape2)s;
        }

        /// <summary>
        /// Samples the outline from the first polyline of GetSegments, in vertex order; at least
        /// one segment is required.
        /// </summary>
        public override List<Point> get_points()
        {
            List<Point> list = new List<Point>();
            List<Polyline3D> segments = ellipse.GetSegments();
            foreach (Point3D current in segments[0])
                list.Add(new Point(current));
            return list;
        }

        /// <summary>
        /// Only index 0 is answered; other indexes get the base default Point.
        /// </summary>
        public override Point get_point(int index)
        {
            switch (index)
            {
                case 0: return new Point(ellipse.GetPointSet().First());
                default: return base.get_point(index);
            }
        }

        /// <summary>
        /// first and last both give the first point-set entry, treating the closed outline as
        /// having one end point.
        /// </summary>
        public override Point last()
        {
            return new Point(ellipse.GetPointSet().First());
        }

        public override Point first()
        {
            return new Point(ellipse.GetPointSet().First());
        }
    }
}
