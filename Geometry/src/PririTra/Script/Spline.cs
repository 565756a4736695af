using System;


namespace PririTra.Script
{
	/// <summary>
	/// Represents a Spline cad object
	/// </summary>
	public partial class Spline : Shape
	{
		/// <summary>
		/// The wrapped spline, assigned only in the constructor. All members go straight through to
		/// it, and reference returns this same instance, so script changes show on the drawing
		/// object immediately.
		/// </summary>
		private Geometry.SplineCurve spline;
		
		/// <summary>
		/// Returns the number of points in the spline curve
		/// </summary>
		public int count{get{return spline.GetPointSet().Count;}}
		/// <summary>
		/// When set to true the spline is closed
		/// </summary>
		public bool is_closed{get{return spline.IsClosed;}
			// The closed flag is sent with a leading 1, where Polygon sends 0, and spline kinds go
			// through Invalidate with 0. Keep these leading values distinct, or setting one
			// property changes another.
			set{spline.Invalidate(1, value);}}
		/// <summary>
		/// When set to true the spline is selected
		/// </summary>
		public override bool is_selected{get{return spline.GetIsVisible();}
			set{spline.SetIsVisible(value);}}
		/// <summary>
		/// Returns a reference to the internal spline
		/// </summary>
		public override object reference{get{return spline;}}
		/// <summary>
		/// Gets th name of the spline
		/// </summary>
		public override object name{get{return spline.GetName();}}
		/// <summary>
		/// Returns the type of spline, what CadObject it is based on
		/// </summary>
		public override object type{get{return Geometry.StringDecoder.DecryptString3(871140017);}}
		/// <summary>
		/// Returns the left spline
		/// </summary>
		public override Shape left{get{return layer.from_handle(spline.GetParent());}set{spline.SetParent((Geometry.PathNode)value.reference);}}
		/// <summary>
		/// Returns the right spline
		/// </summary>
		public override Shape right{get{return layer.from_handle(spline.GetPendingParent());}set{spline.SetPendingParent((Geometry.PathNode)value.reference);}}
	/// <summary>
	/// Gets or sets the spline type.
	/// </summary>
		public string spline_type
		{
			// The name is cut from the text of SplineKind with SkipPast, so renaming the enum
			// members changes what scripts read back.
			get{return Geometry.StringExtensions2.SkipPast(spline.SplineKind.ToString(), Geometry.StringDecoder.DecodeString(1390533478));}
		set {
			// The comparisons are exact and case-sensitive. A value matching none of the three,
			// including null, leaves the spline unchanged and raises no error.
			if (value == Geometry.StringDecoder.DecodeString4(978986657))
			{
				bezier();
			}
			else
			{
				if (value == Geometry.StringDecoder.DecodeString4(978986656))
				{
					bspline();
				}
				else
				{
					if (value == Geometry.StringDecoder.DecodeString4(978986663))
					{
						natural_cubic();
					}
				}
			}
		}
		}
		/// <summary>
		/// Gets or sets the handle for the Spline
		/// </summary>
		public override int handle{get{return spline.GetZOrder();}set{spline.SetZOrder(value);}}
	/// <summary>
	/// Constructs a new spline for use within the scripting engine.
	/// </summary>
	/// <param name="l">Layer handle for spline</param>
	/// <param name="s">Cad Object representing the spline</param>
		public Spline(Layer l, Geometry.PathNode s):base(l, s)
		{
			// The cast throws InvalidCastException unless s is a SplineCurve.
			this.spline = (Geometry.SplineCurve)s;
		}
		/// <summary>
		/// Sets the spline type to Bezier
		/// </summary>
		public void ApplyBezier()
		{
			// This has the same effect as bezier(). Both names stay callable from scripts, and the
			// same holds for the other two Apply methods.
			bezier();
		}
		/// <summary>
		/// Sets the spline type to BSpline
		/// </summary>
		public void ApplyBSpline()
		{
			bspline();
		}
		/// <summary>
		/// Sets the spline type to NaturalCubic
		/// </summary>
		public void ApplyNaturalCubic()
		{
			natural_cubic();
		}
		/// <summary>
		/// Sets the spline type to Bezier
		/// </summary>
		public void bezier()
		{
			// The kind is passed as a one-element SplineType array with the leading 0 that selects
			// the kind rather than the closed flag.
			spline.Invalidate(0, new PririTra.SplineType[]{PririTra.SplineType.Bezier});
		}
	/// <summary>
	/// Sets the spline type to BSpline
	/// </summary>
		public void bspline()
		{
			spline.Invalidate(0, new PririTra.SplineType[]{PririTra.SplineType.BSpline});
		}
	/// <summary>
	/// Sets the splien type to natural cubic spline
	/// </summary>
		public void natural_cubic()
		{
			spline.Invalidate(0, new PririTra.SplineType[]{PririTra.SplineType.NaturalCubic});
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
			var p = spline.GetPointSet()[index];
			return new Point(p);
		}
		/// <summary>
		/// Returns the last point
		/// </summary>
		/// <returns>Point</returns>
		public override Point last()
		{
			// An empty spline is not handled here or in first(); the point set's own behaviour
			// reaches the script.
			var p = spline.GetPointSet().Last();
			return new Point(p);
		}
	/// <summary>
	/// Returns the first point
	/// </summary>
	/// <returns>Point</returns>
		public override Point first()
		{
			var p = spline.GetPointSet().First();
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
			// The point index is shifted by two, so index 0 is sent as 2. This differs from
			// Polygon's shift by one.
			spline.Invalidate(index + 2, pt);
		}
	/// <summary>
	/// Adds an array of Points
	/// </summary>
	/// <param name="points">Points to be added to the spline</param>
		public void add_points(params Point[] points)
		{
			// The spline is redrawn once after the whole batch is added.
			foreach(Point p in points){spline.AddPoint2(Geometry.CurveIntersector.ConvertToPoint3D(p, 605, 514));}
			spline.Invalidate();
		}
		/// <summary>
		/// Adds a point at the end of the points
		/// </summary>
		/// <param name="point">Point to add</param>
		public void add_point(Point point)
		{
			// Points added by coordinates always lie at z = 0.
			spline.AddCoordinates(point.x, point.y, 0);
			spline.Invalidate();
		}
	/// <summary>
	/// Adds a point at the end of the Points
	/// </summary>
	/// <param name="x">X coordinate to add</param>
	/// <param name="y">Y coordinate to add</param>
		public void add_point(double x, double y)
		{
			spline.AddCoordinates(x, y, 0);
			spline.Invalidate();
		}
	/// <summary>
	/// Inserts a number of points at the specified index position
	/// </summary>
	/// <param name="index">Index to insert points</param>
	/// <param name="points">Array of points to insert</param>
		public void insert_points (int index, params Point[] points )
		{
			// Every point is converted before any insertion, so a failing conversion leaves the
			// spline unchanged.
			var arr = new System.Windows.Media.Media3D.Point3D[points.Length];
			for ( int i = 0; i < arr.Length; i++ )
			{
				arr[i] = Geometry.CurveIntersector.ConvertToPoint3D(points[i], 814, 881);
			}
			// The points keep their order. For example, index 1 with [a, b] gives a at 1 and b at
			// 2, and the former point at 1 moves to 3.
			spline.GetPointSet().InsertRange( index, arr );
			spline.Invalidate();
			
		}
		/// <summary>
		/// Insert a single points at the specified index position
		/// </summary>
		/// <param name="index">Position to insert the point, index is zero indexed</param>
		/// <param name="point">Point to insert</param>
		public void insert_point (int index, Point point )
		{
			spline.GetPointSet().Insert(index, Geometry.CurveIntersector.ConvertToPoint3D(point, 442, 485));
			spline.Invalidate();
		}
	/// <summary>
	/// Insert a single point at the specified index position
	/// </summary>
	/// <param name="index">Position to insert point, index is zero indexed</param>
	/// <param name="x">X coordinate of point to insert</param>
	/// <param name="y">Y coordinate of point to insert</param>
		public void insert_point (int index, double x, double y )
		{
			spline.GetPointSet().Insert(index, new System.Windows.Media.Media3D.Point3D(x,y,0));
			spline.Invalidate();
		}
		/// <summary>
		/// Deletes the point at the specified index, zero indexed
		/// </summary>
		/// <param name="index">Point index</param>
		public void delete_point(int index)
		{
			// An empty spline is left untouched and is not redrawn.
			if (spline.GetPointSet().Count > 0)
			{
				// An index at or past the end removes nothing, but the spline is still redrawn.
				if (index < spline.GetPointSet().Count)
				{
					spline.GetPointSet().RemoveAt(index);
				}
				spline.Invalidate();
			}
		}
	/// <summary>
	/// Returns a list of Points that make up the spline
	/// </summary>
	/// <returns>List of points</returns>
		public override System.Collections.Generic.List<Point> get_points()
		{
			var ret = new System.Collections.Generic.List<Point>();
			// Only the first segment is read, not the point set used by count and get_point. A new
			// list is built on each call, so changing it does not alter the spline.
			var pts = spline.GetSegments();
			foreach(System.Windows.Media.Media3D.Point3D pt in pts[0]){ret.Add(new Point(pt));}
			return ret;
		}
	}
}
