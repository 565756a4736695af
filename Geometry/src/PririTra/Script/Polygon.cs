using System;


namespace PririTra.Script
{
	/// <summary>
	/// Represents a Ploygon
	/// </summary>
	public partial class Polygon : Shape
	{
		/// <summary>
		/// The wrapped path shape, assigned only in the constructor. Every member reads or writes
		/// it directly, so changes made from a script apply to the drawing object at once, and
		/// reference hands out this same instance.
		/// </summary>
		private Geometry.PathShape polygon;
		
		/// <summary>
		/// Returns the number of points in the polysine
		/// </summary>
		public int count{get{return polygon.GetPointSet().Count;}}
		/// <summary>
		/// When set to true the polysine is closed
		/// </summary>
		public bool is_closed{get{return polygon.IsClosed();}
			// The closed flag is sent with a leading 0; the Spline wrapper sends 1 for its closed
			// flag, so this leading argument depends on the shape kind and must not be copied
			// across.
			set{polygon.Invalidate(0, value);}}
		/// <summary>
		/// When set to true the polygon is selected
		/// </summary>
		public override bool is_selected{get{return polygon.GetIsVisible();}
			set{polygon.SetIsVisible(value);}}
		/// <summary>
		/// Returns a reference to the internal polysine
		/// </summary>
		public override object reference{get{return polygon;}}
		/// <summary>
		/// Returns the Name of the polyine
		/// </summary>
		public override object name{get{return polygon.GetName();}}
		/// <summary>
		/// Returns the type of polysine i.e. withc CadObject it is based on
		/// </summary>
		public override object type{get{return Geometry.StringDecoder.DecryptString3(871140018);}}

		/// <summary>
		/// Returns the left polygon
		/// </summary>
		public override Shape left{get{return layer.from_handle(polygon.GetParent());}set{polygon.SetParent((Geometry.PathNode)value.reference);}}
		/// <summary>
		/// Returns the right polygon
		/// </summary>
		public override Shape right{get{return layer.from_handle(polygon.GetPendingParent());}set{polygon.SetPendingParent((Geometry.PathNode)value.reference);}}
		/// <summary>
		/// Gets or sets the handle for the Polygon
		/// </summary>
		public override int handle{get{return polygon.GetZOrder();}set{polygon.SetZOrder(value);}}
	/// <summary>
	/// Constructs a new polygon for use within the scripting engine.
	/// </summary>
	/// <param name="l">Layer handle</param>
	/// <param name="s">CadObject</param>
		public Polygon(Layer l, Geometry.PathNode s):base(l, s)
		{
				// The cast throws InvalidCastException unless s is a PathShape, so this wrapper
				// only accepts that kind of node.
				this.polygon = (Geometry.PathShape)s;
		}
		/// <summary>
		/// Returns the nth point where 0 is the first point
		/// </summary>
		/// <param name="index">Index of the point to retrieve</param>
		/// <returns>Point</returns>
		public override Point get_point(int index)
		{
			// No bounds check here; an index outside the point set is left to the point set to
			// reject.
			var p = polygon.GetPointSet()[index];
			return new Point(p);
		}
		/// <summary>
		/// Returns the last point
		/// </summary>
		/// <returns>Point</returns>
		public override Point last()
		{
			// The empty case is not handled here or in first(); whatever the point set does with
			// no points reaches the script.
			var p = polygon.GetPointSet().Last();
			return new Point(p);
		}
	/// <summary>
	/// Returns the first point
	/// </summary>
	/// <returns>Point</returns>
		public override Point first()
		{
			var p = polygon.GetPointSet().First();
			return new Point(p);
		}
	/// <summary>
	/// Sets the nth point 
	/// </summary>
	/// <param name="index">Point index</param>
	/// <param name="p">Point to replace existing point at index</param>
		public void set_point(int index, Point p)
		{
			set_point(index, p.x, p.y);
		}
	/// <summary>
	/// Sets the nth point 
	/// </summary>
	/// <param name="index">Point index</param>
	/// <param name="x">X coordinate of new point</param>
	/// <param name="y">Y cordinate of new point</param>
		public void set_point(int index, double x, double y)
		{
			var pt = new System.Windows.Media.Media3D.Point3D(x, y, 0);
			// The point index goes in shifted by one, so index 0 is sent as 1. Spline shifts by
			// two for the same call.
			polygon.Invalidate(index + 1, pt);
		}
	/// <summary>
	/// Adds an array of Points
	/// </summary>
	/// <param name="points">Points to be added to the polygon</param>
		public void add_points(params Point[] points)
		{
			// Invalidate runs once after all points are added, not once per point.
			foreach(Point p in points){polygon.AddPoint2(Geometry.CurveIntersector.ConvertToPoint3D(p, 1002, 949));}
			polygon.Invalidate();
		}
		/// <summary>
		/// Adds a point at the end of the points
		/// </summary>
		/// <param name="point">Point to add</param>
		public void add_point(Point point)
		{
			// Points added by coordinates always lie at z = 0.
			polygon.AddCoordinates(point.x, point.y, 0);
			polygon.Invalidate();
		}
	/// <summary>
	/// Adds a point at the end of the Points
	/// </summary>
	/// <param name="x">X coordinate to add</param>
	/// <param name="y">Y coordinate to add</param>
		public void add_point(double x, double y)
		{
			polygon.AddCoordinates(x, y, 0);
			polygon.Invalidate();
		}
	/// <summary>
	/// Inserts a number of points at the specified index position
	/// </summary>
	/// <param name="index">Index to insert points</param>
	/// <param name="points">Array of points to insert</param>
		public void insert_points (int index, params Point[] points )
		{
			// All points are converted before the point set is touched, so a failing conversion
			// leaves the shape unchanged.
			var arr = new System.Windows.Media.Media3D.Point3D[points.Length];
			for ( int i = 0; i < arr.Length; i++ )
			{
				arr[i] = Geometry.CurveIntersector.ConvertToPoint3D(points[i], 532, 587);
			}
			// InsertRange keeps the given order. For example, index 2 with [a, b] puts a at 2 and
			// b at 3, and the old point at 2 moves to 4.
			polygon.GetPointSet().InsertRange( index, arr );
			polygon.Invalidate();
			
		}
		/// <summary>
		/// Insert a single points at the specified index position
		/// </summary>
		/// <param name="index">Position to insert the point, index is zero indexed</param>
		/// <param name="point">Point to insert</param>
		public void insert_point (int index, Point point )
		{
			polygon.GetPointSet().Insert(index, Geometry.CurveIntersector.ConvertToPoint3D(point, 471, 392));
			polygon.Invalidate();
		}
	/// <summary>
	/// Insert a single point at the specified index position
	/// </summary>
	/// <param name="index">Position to insert point, index is zero indexed</param>
	/// <param name="x">X coordinate of point to insert</param>
	/// <param name="y">Y coordinate of point to insert</param>
		public void insert_point (int index, double x, double y )
		{
			polygon.GetPointSet().Insert(index, new System.Windows.Media.Media3D.Point3D(x,y,0));
			polygon.Invalidate();
		}
		/// <summary>
		/// Deletes the point at the specified index, zero indexed
		/// </summary>
		/// <param name="index">Point index</param>
		public void delete_point(int index)
		{
			// On an empty shape nothing is removed and no redraw is triggered.
			if (polygon.GetPointSet().Count > 0)
			{
				// An index at or past the end removes nothing, but the shape is still redrawn.
				if (index < polygon.GetPointSet().Count)
				{
					polygon.GetPointSet().RemoveAt(index);
				}
				polygon.Invalidate();
			}
		}
	/// <summary>
	/// Returns a list of Points that make up the polyline
	/// </summary>
	/// <returns>List of points</returns>
		public override System.Collections.Generic.List<Point> get_points()
		{
			var ret = new System.Collections.Generic.List<Point>();
			// Only the first entry from GetSegments is read, not the point set behind count and
			// get_point. The list is built fresh on each call, so editing it does not change the
			// shape.
			var pts = polygon.GetSegments();
			foreach(System.Windows.Media.Media3D.Point3D pt in pts[0]){ret.Add(new Point(pt));}
			return ret;
		}
	}
}
