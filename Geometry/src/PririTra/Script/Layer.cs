using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace PririTra.Script
{
	/// <summary>
	/// Wraps one Geometry.Layer3 for scripts and keeps a Shape wrapper for each node the layer
	/// reports as added, so scripts work with wrappers rather than nodes.
	/// </summary>
	public partial class Layer
	{
		#region member variables

		private Geometry.Layer3 _layer;
		private List<Shape> _shapes;

		#endregion

		#region properties

		/// <summary>
		/// Exposes the wrapped Layer3. The add methods cast it back to Layer3 to reach the style,
		/// the owner and the canvas.
		/// </summary>
		public object reference
		{
			get
			{
				return _layer;
			}
		}

		/// <summary>
		/// The handle a script sees is the layer's ZOrder.
		/// </summary>
		public int handle
		{
			get
			{
				return _layer.ZOrder;
			}
		}

		/// <summary>
		/// Returns the live list, not a copy. The layer's events change it while scripts hold it.
		/// </summary>
		public List<Shape> shapes
		{
			get
			{
				return _shapes;
			}
		}

		public string name
		{
			get
			{
				return _layer.Name;
			}
		}

		public System.Windows.Media.Color color
		{
			get
			{
				return _layer.FillColor;
			}
			set
			{
				_layer.FillColor = value;
			}
		}

		public bool visible
		{
			get
			{
				return _layer.IsVisible;
			}
			set
			{
				_layer.IsVisible = value;
			}
		}

		public bool locked
		{
			get
			{
				return _layer.IsLocked;
			}
			set
			{
				_layer.IsLocked = value;
			}
		}

		#endregion

		#region methods

		#region constructor, destructor

		/// <summary>
		/// Initializes a new instance of the Layer class.
		/// </summary>
		public Layer(Geometry.Layer3 _layer)
		{
			// The list must exist before the subscriptions below, because an Added event adds to
			// it.
			_shapes = new List<Shape>();

			this._layer = _layer;
			// These subscriptions keep _shapes in step with the layer. Without them, get_shape
			// could not find anything that an add method creates.
			_layer.Added += new Geometry.ShapeEventHandler(layer_ShapeAdded);
			_layer.Removed += new Geometry.ShapeEventHandler(layer_ShapeRemoved);
			// Changed is handled as a batch removal. Every node the event carries is dropped from
			// the list.
			_layer.Changed += new Geometry.ShapeEventHandler(layer_ShapesRemoved);
		}

		/// <summary>
		/// Unsubscribing with new delegate instances works because delegates compare equal when
		/// their target and method match. Until this runs, the layer keeps this wrapper alive
		/// through its handlers.
		/// </summary>
		public void Dispose()
		{
			_layer.Added -= new Geometry.ShapeEventHandler(layer_ShapeAdded);
			_layer.Removed -= new Geometry.ShapeEventHandler(layer_ShapeRemoved);
			_layer.Changed -= new Geometry.ShapeEventHandler(layer_ShapesRemoved);
		}
		#endregion

		#region private methods

		private void layer_ShapesRemoved(object sender, Geometry.ShapeEventArgs arg)
		{
			foreach (Geometry.PathNode s in arg.GetShapes())
			{
				// A node with no wrapper gives null, and List.Remove(null) just returns false, so
				// unknown nodes are ignored.
				_shapes.Remove(get_shape(s));
			}
		}

		private void layer_ShapeRemoved(object sender, Geometry.ShapeEventArgs arg)
		{
			_shapes.Remove(get_shape(arg.GetShape()));
		}

		private void layer_ShapeAdded(object sender, Geometry.ShapeEventArgs arg)
		{
			add_shape(arg.GetShape());
		}

		public void add_shape(Geometry.PathNode shape)
		{
			// Picks the wrapper type from the node's anchor kind. A kind that is not listed gets
			// no wrapper, so get_shape later returns null for it.
			switch (shape.GetAnchor())
			{
				case Geometry.ShapeKind.Dot:
					_shapes.Add(new Dot(this, shape));
					break;
				case Geometry.ShapeKind.Line:
					_shapes.Add(new Line(this, shape));
					break;
				case Geometry.ShapeKind.Circle:
					_shapes.Add(new Circle(this, shape));
					break;
				case Geometry.ShapeKind.Arc:
					_shapes.Add(new Arc(this, shape));
					break;
				case Geometry.ShapeKind.Ellipse:
					_shapes.Add(new Ellipse(this, shape));
					break;
				case Geometry.ShapeKind.Polygon:
					_shapes.Add(new Polygon(this, shape));
					break;
				case Geometry.ShapeKind.Spline:
					_shapes.Add(new Spline(this, shape));
					break;
				case Geometry.ShapeKind.Outline:
					_shapes.Add(new Outline(this, shape));
					break;
				case Geometry.ShapeKind.Block:
					_shapes.Add(new Block(this, shape));
					break;
				case Geometry.ShapeKind.Polygon3D:
					_shapes.Add(new Polygon3D(this, shape));
					break;
				case Geometry.ShapeKind.Face3D:
					_shapes.Add(new Face3D(this, shape));
					break;
			}
		}

		/// <summary>
		/// The handle must be a Geometry.PathNode, or the cast throws InvalidCastException. A node
		/// that has no wrapper gives null.
		/// </summary>
		public Shape from_handle(object handle)
		{
			return get_shape((Geometry.PathNode)handle);
		}

		/// <summary>
		/// This is a linear search by reference identity, O(n) in the number of shapes. It returns
		/// null when nothing matches.
		/// </summary>
		private Shape get_shape(Geometry.PathNode s)
		{
			foreach (Shape shape in _shapes)
			{
				if (shape.reference == s)
				{
					return shape;
				}
			}

			return null;
		}

		#endregion

		#region public methods
		/// <summary>
		/// Adds a Cad line to this layer.
		/// </summary>
		/// <param name="p1">First point</param>
		/// <param name="p2">Second point</param>
		/// <returns></returns>
		public object line(Point p1, Point p2)
		{
			return line(p1.x, p1.y, p2.x, p2.y);
		}
		/// <summary>
		/// Adds a Cad line to this layer.
		/// </summary>
		/// <param name="x1">First point x position</param>
		/// <param name="y1">First point y position</param>
		/// <param name="x2">Second point x position</param>
		/// <param name="y2">Second point y position</param>
		/// <returns></returns>
		public object line(double x1, double y1, double x2, double y2)
		{
			// Every add method follows the same order: create the node with the layer's style, add
			// its coordinates, Finish, then attach it to the layer. The final get_shape finds the
			// wrapper only if attaching raised Added; otherwise the caller gets null.
			Geometry.SweepShape l = new Geometry.SweepShape(Geometry.StringDecoder.DecryptString(428062858), ((Geometry.Layer3)reference).GetStyle(), true);
			// All 2D shapes lie in the z = 0 plane.
			l.AddCoordinates(x1, y1, 0.0);
			l.AddCoordinates(x2, y2, 0.0);
			l.Finish();
			l.ApplyHostCanvas((Geometry.Layer3)reference);
			return get_shape(l);
		}
		/// <summary>
		/// Adds a Cad dot to this layer.
		/// </summary>
		/// <param name="p">The point</param>
		/// <returns></returns>
		public object dot(Point p)
		{
			return dot(p.x, p.y);
		}
		/// <summary>
		/// Adds a Cad dot to this layer.
		/// </summary>
		/// <param name="x1">Point x position</param>
		/// <param name="y1">Point y position</param>
		/// <returns></returns>
		public object dot(double x1, double y1)
		{
			Geometry.ConnectorShape d = new Geometry.ConnectorShape(Geometry.StringDecoder.DecodeText(1401822842), ((Geometry.Layer3)reference).GetStyle(), true);
			d.AddCoordinates(x1, y1, 0.0);
			d.Finish();
			d.ApplyHostCanvas((Geometry.Layer3)reference);
			return get_shape(d);
		}
		/// <summary>
		/// Adds a Cad circle to this layer.
		/// </summary>
		/// <param name="center">Circle centre</param>
		/// <param name="radius">Radius</param>
		/// <returns></returns>
		public object circle(Point center, double radius)
		{
			return circle(center.x, center.y, radius);
		}
		/// <summary>
		/// Adds a Cad circle to this layer.
		/// </summary>
		/// <param name="x1">Centre point x position</param>
		/// <param name="y1">Centre point y position</param>
		/// <param name="radius">Radius</param>
		/// <returns></returns>
		public object circle(double x1, double y1, double radius)
		{
			Geometry.BallNode c = new Geometry.BallNode(Geometry.StringDecoder.DecodeString(1390533207), ((Geometry.Layer3)reference).GetStyle(), true);
			c.AddCoordinates(x1, y1, 0.0);
			// The second coordinate is a point on the rim that carries the radius. For example,
			// centre (2, 3) with radius 5 stores (2, 3) and (7, 3).
			c.AddCoordinates(x1 + radius, y1, 0.0);
			c.Finish();
			c.ApplyHostCanvas((Geometry.Layer3)reference);
			return get_shape(c);
		}
		/// <summary>
		/// Adds a Cad arc to this layer.
		/// </summary>
		/// <param name="start">Start point</param>
		/// <param name="center">Centre</param>
		/// <param name="end">End point</param>
		/// <param name="cw">Clockwise or anti-clockwise arc</param>
		/// <returns></returns>
		public object arc(Point start, Point center, Point end, bool cw)
		{
			return arc(start.x, start.y, center.x, center.y, end.x, end.y, cw);
		}
		/// <summary>
		/// Adds a Cad arc to this layer.
		/// </summary>
		/// <param name="sx">Start x position</param>
		/// <param name="sy">Start y position</param>
		/// <param name="cx">Centre x position</param>
		/// <param name="cy">Centre y position</param>
		/// <param name="ex">End x position</param>
		/// <param name="ey">End y position</param>
		/// <param name="cw">Clockwise or anti-clockwise arc</param>
		/// <returns></returns>
		public object arc(double sx, double sy, double cx, double cy, double ex, double ey, bool cw)
		{
			Geometry.ArcShape a = new Geometry.ArcShape(Geometry.StringDecoder.DecryptString2(920046895), ((Geometry.Layer3)reference).GetStyle(), true);
			// Coordinate order is start, centre, end. The direction flag is set before Finish.
			a.AddCoordinates(sx, sy, 0.0);
			a.AddCoordinates(cx, cy, 0.0);
			a.AddCoordinates(ex, ey, 0.0);
			a.SetMirrored(cw);
			a.Finish();
			a.ApplyHostCanvas((Geometry.Layer3)reference);
			return get_shape(a);
		}
		/// <summary>
		/// Adds a Cad ellipse to this layer.
		/// </summary>
		/// <param name="center">Centre</param>
		/// <param name="minor">Minor radius</param>
		/// <param name="major">Major radius</param>
		/// <param name="angle">Rotation</param>
		/// <returns></returns>
		public object ellipse(Point center, double minor, double major, double angle)
		{
			return ellipse(center.x, center.y, minor, major, angle);
		}
		/// <summary>
		/// Adds a Cad ellipse to this layer.
		/// </summary>
		/// <param name="cx">Centre point x position</param>
		/// <param name="cy">Centre point y position</param>
		/// <param name="minor">Minor radius</param>
		/// <param name="major">Major radius</param>
		/// <param name="angle">Rotation</param>
		/// <returns></returns>
		public object ellipse(double cx, double cy, double minor, double major, double angle)
		{
			Geometry.ArcShape2 e = new Geometry.ArcShape2(Geometry.StringDecoder.DecryptString3(871140242), ((Geometry.Layer3)reference).GetStyle(), true);
			e.AddCoordinates(cx, cy, 0.0);
			// minor is stored as RadiusX and major as RadiusY, so with angle 0 the major axis runs
			// along y.
			e.RadiusX = minor;
			e.RadiusY = major;
			e.SetAngle(angle);
			e.Finish();
			e.ApplyHostCanvas((Geometry.Layer3)reference);
			return get_shape(e);
		}
		/// <summary>
		/// Adds a Cad polygon to this layer.
		/// </summary>
		/// <param name="points">Points</param>
		/// <returns></returns>
		public object polygon(params Point[] points)
		{
			Geometry.PathShape p = new Geometry.PathShape(Geometry.StringDecoder.DecodeString3(1596659218), ((Geometry.Layer3)reference).GetStyle(), true);
			foreach (Point point in points)
			{
				p.AddCoordinates(point.x, point.y, 0.0);
			}
			// the last point and the first point must be different or the polygon will fail to close.
			if (p.GetPointSet()[0] == p.GetPointSet()[p.GetPointSet().Count - 1])
			{
				p.GetPointSet().RemoveAt(p.GetPointSet().Count - 1);
				p.SetClosed(true);
			}
			p.Finish();
			p.ApplyHostCanvas((Geometry.Layer3)reference);
			return get_shape(p);
		}
		/// <summary>
		/// Adds a Cad polygon to this layer.
		/// </summary>
		/// <param name="points">Points</param>
		/// <returns></returns>
		public object polygon(System.Collections.IList points)
		{
			Geometry.PathShape p = new Geometry.PathShape(Geometry.StringDecoder.DecryptString(428062858), ((Geometry.Layer3)reference).GetStyle(), true);
			// Every item must be a Point, or the foreach cast throws InvalidCastException.
			foreach (Point point in points)
			{
				p.AddCoordinates(point.x, point.y, 0.0);
			}
			// the last point and the first point must be different or the polygon will fail to close.
			if (p.GetPointSet()[0] == p.GetPointSet()[p.GetPointSet().Count - 1])
			{
				p.GetPointSet().RemoveAt(p.GetPointSet().Count - 1);
				p.SetClosed(true);
			}
			p.Finish();
			p.ApplyHostCanvas((Geometry.Layer3)reference);
			return get_shape(p);
		}
		/// <summary>
		/// Adds a Cad spline to this layer.
		/// </summary>
		/// <param name="points">Points</param>
		/// <returns></returns>
		public object spline(params Point[] points)
		{
			Geometry.SplineCurve s = new Geometry.SplineCurve(Geometry.StringDecoder.DecryptString4(1188681552), ((Geometry.Layer3)reference).GetStyle(), true);
			foreach (Point point in points)
			{
				s.AddCoordinates(point.x, point.y, 0.0);
			}
			s.Finish();
			s.ApplyHostCanvas((Geometry.Layer3)reference);
			return get_shape(s);
		}
		/// <summary>
		/// Adds a Cad spline to this layer.
		/// </summary>
		/// <param name="points">Points</param>
		/// <returns></returns>
		public object spline(System.Collections.IList points)
		{
			Geometry.SplineCurve s = new Geometry.SplineCurve(Geometry.StringDecoder.DecodeText(1401822842), ((Geometry.Layer3)reference).GetStyle(), true);
			foreach (Point point in points)
			{
				s.AddCoordinates(point.x, point.y, 0.0);
			}
			s.Finish();
			s.ApplyHostCanvas((Geometry.Layer3)reference);
			return get_shape(s);
		}
		/// <summary>
		/// Adds Cad text to this layer.
		/// </summary>
		/// <param name="p">The position</param>
		/// <param name="text_string">The text</param>
		/// <param name="family">Font</param>
		/// <param name="size">Size</param>
		/// <returns></returns>
		public object text(Point p, string text_string, string family, double size)
		{
			return text(p.x, p.y, text_string, family, size, false, false, 0.0);
		}
		/// <summary>
		/// Adds Cad text to this layer.
		/// </summary>
		/// <param name="p">The position</param>
		/// <param name="text_string">The text</param>
		/// <param name="family">Font</param>
		/// <param name="size">Size</param>
		/// <param name="bold">Bold</param>
		/// <param name="italic">Italic</param>
		/// <param name="angle">Rotation</param>
		/// <returns></returns>
		public object text(Point p, string text_string, string family, double size, bool bold, bool italic, double angle)
		{
			return text(p.x, p.y, text_string, family, size, bold, italic, angle);
		}
		/// <summary>
		/// Adds Cad text to this layer.
		/// </summary>
		/// <param name="x">Position x</param>
		/// <param name="y">Position y</param>
		/// <param name="text_string">The text</param>
		/// <param name="family">Font</param>
		/// <param name="size">Size</param>
		/// <param name="bold">Bold</param>
		/// <param name="italic">Italic</param>
		/// <param name="angle">Rotation</param>
		/// <returns></returns>
		public object text(double x, double y, string text_string, string family, double size, bool bold = false, bool italic = false, double angle = 0.0)
		{
			Geometry.TextElement t = new Geometry.TextElement(Geometry.StringDecoder.DecodeString4(978986909), ((Geometry.Layer3)reference).GetStyle(), true);
			t.AddCoordinates(x, y, 0.0);
			// The font family is passed through SetName.
			t.SetName(family);
			t.Text(text_string);
			t.FontSize(size);
			t.Bold(bold);
			t.Italic(italic);
			t.SetAngle(angle);
			t.Finish();
			t.ApplyHostCanvas((Geometry.Layer3)reference);
			return get_shape(t);
		}
		/// <summary>
		/// Adds Cad text to this layer with the font outline.
		/// </summary>
		/// <param name="p">The position</param>
		/// <param name="text_string">The text</param>
		/// <param name="family">Font</param>
		/// <param name="size">Size</param>
		/// <returns></returns>
		public object outline(Point p, string text_string, string family, double size)
		{
			return outline(p.x, p.y, text_string, family, size, false, false, 0.0);
		}
		/// <summary>
		/// Adds Cad text to this layer with the font outline.
		/// </summary>
		/// <param name="p">The position</param>
		/// <param name="text_string">The text</param>
		/// <param name="family">Font</param>
		/// <param name="size">Size</param>
		/// <param name="bold">Bold</param>
		/// <param name="italic">Italic</param>
		/// <param name="angle">Rotation</param>
		/// <returns></returns>
		public object outline(Point p, string text_string, string family, double size, bool bold, bool italic, double angle)
		{
			return outline(p.x, p.y, text_string, family, size, bold, italic, angle);
		}
		/// <summary>
		/// Adds Cad text to this layer with the font outline.
		/// </summary>
		/// <param name="x">Position x</param>
		/// <param name="y">Position y</param>
		/// <param name="text_string">The text</param>
		/// <param name="family">Font</param>
		/// <param name="size">Size</param>
		/// <param name="bold">Bold</param>
		/// <param name="italic">Italic</param>
		/// <param name="angle">Rotation</param>
		/// <returns></returns>
		public object outline(double x, double y, string text_string, string family, double size, bool bold = false, bool italic = false, double angle = 0.0)
		{
			Geometry.NativeOutline t = new Geometry.NativeOutline(Geometry.StringDecoder.DecryptString3(871140242), ((Geometry.Layer3)reference).GetStyle(), true);
			t.AddCoordinates(x, y, 0.0);
			t.Font = family;
			t.Text = text_string;
			t.Size = size;
			t.Bold = bold;
			t.Italic = italic;
			t.SetAngle(angle);
			t.Finish();
			t.ApplyHostCanvas((Geometry.Layer3)reference);
			return get_shape(t);
		}

		/// <summary>
		/// Adds a Cad 3D polygon to this layer
		/// </summary>
		/// <returns></returns>
		public object polygon3d()
		{
			// 3D shapes are only built when the layer's owner is a Geometry.PanelBuilder. With any
			// other owner nothing is added and null is returned.
			if (_layer.Owner is Geometry.PanelBuilder)
			{
				Geometry.ContourSet t = new Geometry.ContourSet(Geometry.StringDecoder.DecodeString2(417595552), ((Geometry.Layer3)reference).GetStyle(), true);
				t.Finish();
				t.ApplyHostCanvas((Geometry.Layer3)reference);
				// SetLoaded comes after the node is attached to the layer.
				t.SetLoaded(true);
				return get_shape(t);
			}

			return null;
		}

		/// <summary>
		/// Adds a Cad 3D polygon to this layer
		/// </summary>
		/// <param name="points">The points</param>
		/// <returns></returns>
		public object polygon3d(System.Collections.IList points)
		{
			if (_layer.Owner is Geometry.PanelBuilder)
			{
				Geometry.ContourSet t = new Geometry.ContourSet(Geometry.StringDecoder.DecryptString4(1188681552), ((Geometry.Layer3)reference).GetStyle(), true);
				Geometry.Polygon2 pp = new Geometry.Polygon2();
				// Consecutive points become segments, so n points give n - 1 segments. For
				// example, 4 points give 3 segments. To close the contour, a script must repeat
				// the first point at the end. With 0 or 1 points the contour is empty. Every item
				// must be a Point3.
				for (int i = 0; i < points.Count - 1; i++)
				{
					pp.Add(new Geometry.ArcSegment(to3d((Point3)points[i]), to3d((Point3)points[i + 1]), null));
				}
				t.AddContour(pp);
				t.Finish();
				t.ApplyHostCanvas((Geometry.Layer3)reference);
				t.SetLoaded(true);
				return get_shape(t);
			}

			return null;
		}

		/// <summary>
		/// Adds a Cad 3D face to this layer
		/// </summary>
		/// <returns></returns>
		public object face3d()
		{
			if (_layer.Owner is Geometry.PanelBuilder)
			{
				Geometry.CompositeShape2 t = new Geometry.CompositeShape2(Geometry.StringDecoder.DecodeString3(1596659218), ((Geometry.Layer3)reference).GetStyle(), ((Geometry.Layer3)reference).Owner.GetRenderer(), true);
				Geometry.Layer2 mesh = new Geometry.Layer2();
				// The mesh added here has no facets.
				t.GetParts().Add(mesh);
				// Here the node is attached before its fill colour is set and before Finish,
				// unlike the 2D shapes.
				t.ApplyHostCanvas((Geometry.Layer3)reference);
				// The face takes the layer's fill colour as it is at the time of this call.
				t.SetFillColor(((Geometry.Layer3)reference).FillColor);
				t.Finish();

				return get_shape(t);
			}

			return null;
		}

		/// <summary>
		/// Adds a Cad 3D face to this layer
		/// </summary>
		/// <param name="points">The points</param>
		/// <returns></returns>
		public object face3d(System.Collections.IList points)
		{
			if (_layer.Owner is Geometry.PanelBuilder)
			{
				Geometry.CompositeShape2 t = new Geometry.CompositeShape2(Geometry.StringDecoder.ResolveCachedString(1265196957), ((Geometry.Layer3)reference).GetStyle(), ((Geometry.Layer3)reference).Owner.GetRenderer(), true);
				Geometry.Layer2 mesh = new Geometry.Layer2();
				// Points are read in consecutive triples, one facet per triple. For example, 7
				// points give facets from 0-1-2 and 3-4-5, and the seventh point is ignored. Fewer
				// than 3 points give an empty mesh.
				for (int i = 0; i < points.Count - 2; i += 3)
				{
					Geometry.Facet t1 = new Geometry.Facet(to3d((Point3)points[i]),to3d((Point3)points[i+1]),to3d((Point3)points[i+2]));
					mesh.Add(t1);
				}
				t.GetParts().Add(mesh);
				t.ApplyHostCanvas((Geometry.Layer3)reference);
				t.SetFillColor(((Geometry.Layer3)reference).FillColor);
				t.Finish();

				return get_shape(t);
			}

			return null;
		}

		private Point3D to3d(Point3 p)
		{
			return new Point3D(p.x, p.y, p.z);
		}

		/// <summary>
		/// Rotate an entire layer around
		/// </summary>
		/// <param name="center">The rotation centre</param>
		/// <param name="angle">The angle to rotate by</param>
		public void rotate(Point center, double angle)
		{
			rotate(center.x, center.y, angle);
		}

		/// <summary>
		/// Rotate an entire layer around
		/// </summary>
		/// <param name="x">The x position of the rotation centre</param>
		/// <param name="y">The y position of the rotation centre</param>
		/// <param name="angle">The angle to rotate by</param>
		public void rotate(double x, double y, double angle)
		{
			// The rotation is about the z axis. WPF's axis-angle Quaternion takes the angle in
			// degrees, so 90 turns (1, 0) about the origin to (0, 1).
			System.Windows.Media.Media3D.Quaternion q = new System.Windows.Media.Media3D.Quaternion(new System.Windows.Media.Media3D.Vector3D(0.0, 0.0, 1.0), angle);

			System.Windows.Media.Media3D.Matrix3D m = System.Windows.Media.Media3D.Matrix3D.Identity;
			// RotateAt moves the pivot to the origin, rotates, and moves it back, so the point (x,
			// y) stays fixed.
			m.RotateAt(q, new System.Windows.Media.Media3D.Point3D(x, y , 0.0));
			((Geometry.Layer3)reference).Owner.ResumeUpdates();
			// Only nodes that have a wrapper in _shapes are transformed. Every wrapper's reference
			// must be a PathNode.
			foreach (Shape shape in _shapes)
			{
				((Geometry.PathNode)shape.reference).ApplyTransform(m);
			}
			((Geometry.Layer3)reference).Owner.SuspendUpdates();
		}
		#endregion

		#endregion
	}
}
