using System;


namespace PririTra.Script
{
	/// <summary>
	/// Represents an Outline CadObject
	/// </summary>
	public partial class Outline : Shape
	{
		/// <summary>
		/// The wrapped outline, set only in the constructor. Every property reads and writes
		/// through it directly, so values set from a script apply to the drawing object at once,
		/// and reference returns this instance.
		/// </summary>
		private Geometry.NativeOutline _text;
	/// <summary>
	/// When set to true, the outline is selected
	/// </summary>
		public override bool is_selected{get{return _text.GetIsVisible();}set{_text.SetIsVisible(value);}}
	/// <summary>
	/// Gets the reference, OutlineData object
	/// </summary>
		public override object reference{get{return _text;}}
	/// <summary>
	/// Gets the outline text
	/// </summary>
		public override object name{get{return _text.GetName();}}
	/// <summary>
	/// Returns the type indicator for an outline
	/// </summary>
		public override object type{get{return Geometry.StringDecoder.DecodeString4(978986662);}}
	
		/// <summary>
		/// Gets or sets the text location for the Outline
		/// </summary>
		public Point point{get{return new Point(_text.GetPointSet().First());}set{_text.MovePoint(0, Geometry.CurveIntersector.ConvertToPoint3D(value, 345, 262));}}
		/// <summary>
		/// Gets or sets the outline text
		/// </summary>
		public string text{get{return _text.GetText();}set{_text.SetText(value);}}
		/// <summary>
		/// Gets or sets the font family for the Outline
		/// </summary>
		public string family{get{return _text.GetFontFamily();}set{_text.SetFontFamily(value);}}
		/// <summary>
		/// Gets or sets the font size
		/// </summary>
		public double size{get{return _text.GetFontSize();}set{_text.SetFontSize(value);}}
		/// <summary>
		/// Gets or sets the font angle
		/// </summary>
		public double angle{get{return _text.GetAngle();}set{_text.SetAngle(value);}}
		/// <summary>
		/// Gets or sets a value that enables bold text
		/// </summary>
		public bool bold{get{return _text.GetBold();}set{_text.SetBold(value);}}
		/// <summary>
		/// Gets or sets a value that enables italis text
		/// </summary>
		public bool italic{get{return _text.GetItalic();}set{_text.SetItalic(value);}}
		/// <summary>
		/// Gets or sets the handle for the Outline
		/// </summary>
		public override int handle{get{return _text.GetZOrder();}set{_text.SetZOrder(value);}}
	/// <summary>
	/// Constructs a new outline for use within the scripting engine.
	/// </summary>
	/// <param name="l">Layer handle</param>
	/// <param name="s">The Cad Object</param>
		public Outline(Layer l, Geometry.PathNode s):base(l, s)
		{
			// The cast throws InvalidCastException unless s is a NativeOutline.
			this._text = (Geometry.NativeOutline)s;
		}
		
		/// <summary>
		/// Returns the points that make up the Outline
		/// </summary>
		/// <returns>List of points</returns>
		public override System.Collections.Generic.List<Point> get_points()
		{
			var ret = new System.Collections.Generic.List<Point>();
			// Only the first segment is read. The list is rebuilt on each call, so editing it does
			// not move the outline.
			var pts = _text.GetSegments();
			foreach(System.Windows.Media.Media3D.Point3D pt in pts[0]){ret.Add(new Point(pt));}
			return ret;
		}
	}
}
