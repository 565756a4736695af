/*
 * Draws a point-like connector shape as four vertices on the axes around its point, or as a single
 * vertex when the capture flag is off. Vertex buffers are shared by color through three parallel
 * static lists (slots, slotColors, slotScales). RefreshGeometry builds and caches a buffer for a
 * color it has not seen before. UpdateLayout reuses that buffer, rebuilds it through UpdateBuffer
 * when the view scale has changed, and draws it under a transform that moves it to the first
 * point. Attribute indices 0 to 4 expose the point coordinates, an offset, selection and color for
 * editing, and the point is written out on both the archive and binary paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Geometry;
using TORVITRO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;

namespace Geometry
{
	public  class Connector2:Shape2
	{
		#region "Fields"
		/// <summary>
		/// Arm length in screen units. BuildVertices divides it by the view scale and UpdateLayout
		/// multiplies by the scale again, so the arms stay this long on screen at any zoom.
		/// </summary>
		public double BaseSize = 5d;
		#endregion //Fields

		/// <summary>
		/// Shared by every connector. True selects the four-vertex shape and highlight style; false
		/// selects the single vertex and default style.
		/// </summary>
		static private bool captureFlag = true;

		public static bool ReadCaptureFlag()
		{
			return captureFlag;
		}

		public static void SetCaptureFlag(bool value)
		{
			// An unchanged value returns early, so the caches are not cleared and every color's
			// buffer is not rebuilt for nothing.
			if (captureFlag == value)
				return;
			captureFlag = value;
			// The cached buffers were sized for the old vertex count, so they must be discarded.
			ClearCaches();
		}

		public override Rect ComputeBounds2()
		{
			// The bounds collapse to a zero-size rectangle at MinPoint, because the shape has no
			// extent in model space.
			return new Rect(MinPoint().X, MinPoint().Y, 0, 0);
		}
		
		#region Constructors

		public Connector2(string name, GeometryManager drawing,bool notify=true):base(name, drawing,notify)
		{
			this.Index = drawing.Device().DefaultStyle();
			this.LayoutState = default(ShapeKind);
			HoveredFlag = false;
			// A shape created with the name from ResolveString3(1195819591) gets an automatic
			// label made of a localized text followed by the next number from LayoutBase.
			if (Label == StringDecoder.ResolveString3(1195819591))
				Label = Localizer.ResourceLookup.GetText(StringDecoder.DecodeString5(1122166482)) + StringDecoder.DecodeString5(1122166634) + LayoutBase.NextNumber().ToString();
		}
		#endregion //Constructors

		#region editing function
		protected override  object CreateInstance(bool notify=true)
		{
			// Clones are given that same name, so the constructor assigns each one a fresh
			// numbered label.
			Connector2 temp = new Connector2(StringDecoder.ResolveString3(1195819591), Context,notify);
			return temp;
		}

		protected override  void OnCopied(Shape2 n)
		{
			// When the copy is a connector, its own first point is appended again to its Points2
			// list.
			if (n is Connector2) {
				(n as Connector2).Points2().Add (n.Points2().FirstPoint ());
			}
		}

		protected override Shape2 CreateSnapshot()
		{
			return new Connector2(StringDecoder.DecodeString4(877434034), Context, true);
		}


		#endregion

		#region save and load

		/// <summary>
		/// Entry i of slots is the vertex buffer for color slotColors[i], built at view scale
		/// slotScales[i]. The three lists must be added to and cleared together; otherwise IndexOf
		/// lookups return the wrong buffer.
		/// </summary>
		static private List<BufferSlot> slots = new List<BufferSlot>();
		static private List<System.Windows.Media.Color> slotColors = new List<System.Windows.Media.Color>();
		static private List<double> slotScales = new List<double>();

		static public void ClearCaches()
		{
			slotColors.Clear();
			slots.Clear();
			slotScales.Clear();
		}
		#endregion

		#region DrawingObject overrides

		public override bool TryUpdate(int index, object value)
		{
			switch (index)
			{
				case 0:
					// Z is forced to 0, which keeps the connector in the drawing plane.
					Points[0] = new Point3D(ValueConverter2.ToDouble(value, Points[0].X), Points[0].Y, 0);
					break;
				case 1:
					Points[0] = new Point3D(Points[0].X, ValueConverter2.ToDouble(value, Points[0].Y), 0);
					break;
				case 2:
					ApplyPointOffset(0, ValueConverter2.ToPoint(value, Points[0]));
					break;
				case 3:
					// Case 3 returns false on every path and never reaches base.TryUpdate. When
					// the selection is unchanged, no notification is raised.
					if (IsSelected == (bool)value)
						return false;
					// OnRendered runs before the state change, and OnChanged plus RefreshIfNeeded
					// run after it, but only while the shape is enabled.
					if (Enabled)
						OnRendered();
					IsSelected = (bool)value;
					// With a renderer attached, the fill color is reset to the renderer's color on
					// each selection change.
					if (Renderer() != null)
						FillColor2 = Renderer().GetColor();
					if (Enabled)
					{
						OnChanged(EventArgs.Empty);
						RefreshIfNeeded();
					}
					return false;
				case 4:
					// The color is rewritten and notified only when it differs. Either way the
					// call falls through to base.TryUpdate and returns true.
					if (DelegateRemover.ToColor(value) != FillColor2)
					{
						if (Enabled)
							OnRendered();
						FillColor2 = DelegateRemover.ToColor(value);
						if (Enabled)
						{
							OnChanged(EventArgs.Empty);
							RefreshIfNeeded();
						}
					}
					break;
			}
			base.TryUpdate(index, value);
			return true;
		}

		/// <summary>
		/// Index 2 is write-only, so like any unknown index it returns null.
		/// </summary>
		public override object GetAttribute(int index)
		{
			switch (index) {
			case 0:
				return Points.FirstPoint().X;
			case 1:
				return Points.FirstPoint().Y;
			case 3:
				return IsSelected;
			case 4:
				return FillColor2;
			default:
				return null;
			}
		}

		public override string GetLabel(int index)
		{
			switch (index) {
			case 0:
				return StringDecoder.DecodeString2(673209616);
			case 1:
				return StringDecoder.DecodeString4(877434309);
			case 2:
				return StringDecoder.ResolveString3(1195819591);
			case 3:
				return StringDecoder.DecodeString5(1122166578);
			case 4:
				return StringDecoder.DecodeString3(1419167330);
			default:
				return StringDecoder.ResolveString3(1195819591);
			}
		}

		/// <summary>
		/// Matches indices 0 to 4, which TryUpdate, GetAttribute and GetLabel all handle.
		/// </summary>
		public override int GetCount()
		{
			return 5;
		}

		public override int[] GetOutlineIndices()
		{
			// The color attribute (4) is listed only while the shape is selected; index 2 is
			// always listed.
			if (IsSelected)
				return new int[2] { 2, 4 };
			return new int[1] { 2 };
		}

		public override List<PointList> GetSegments()
		{
			List<PointList> temp = new List<PointList>();
			temp.Add(Points.Copy());
			return temp;
		}
		#endregion DrawingObject overrides
		#region Class function
		protected override void RefreshGeometry()
		{
			// A buffer for this color already exists, so nothing is built and UpdateLayout reuses
			// it.
			if (slotColors.Contains(FillColor))
				return;
			// The buffer size must match BuildVertices: four vertices with capture on, one with it
			// off.
			if (ReadCaptureFlag())
				Brush = Context.CreateVertexSegment(4, Context.Device().VertexFormat(), false);
			else
				Brush = Context.CreateVertexSegment(1, Context.Device().VertexFormat(), false);
			Context.UploadData(Brush, this.BuildVertices());
			slots.Add(Brush);
			slotColors.Add(FillColor);
			// Storing the scale lets UpdateLayout detect a zoom change, since the arm length baked
			// into the vertices depends on it.
			slotScales.Add(Context.Device().View().Scale());
		}

		protected override void RefreshIfNeeded()
		{
			ClipRect = Rect.Empty;
			ComputeBounds();
			base.RefreshIfNeeded();
		}

		/// <summary>
		/// The vertices are relative to the origin. UpdateLayout translates them to the point, so
		/// one buffer serves every connector of the same color.
		/// </summary>
		ColoredVertex[] BuildVertices()
		{
			ComputeBounds();
			if (!ReadCaptureFlag())
				return new ColoredVertex[1] { new ColoredVertex(new Point3D(0, 0, 0), FillColor) };
			Points.FirstPoint();
			// Example: BaseSize 5 at scale 0.5 gives 10, so the vertices are (-10,0), (10,0),
			// (0,10) and (0,-10).
			double temp = BaseSize / Context.Device().View().Scale();
			return new ColoredVertex[4] { new ColoredVertex(new Point3D(-temp, 0, 0), FillColor), new ColoredVertex(new Point3D(temp, 0, 0), FillColor), new ColoredVertex(new Point3D(0, temp, 0), FillColor), new ColoredVertex(new Point3D(0, -temp, 0), FillColor) };
		}

		protected override void OnChanged()
		{
			// Only one ResizeAdorner is kept, and SetPoint expects it at Annotations[0].
			if (Annotations.Count == 0)
				Annotations.Add(new ResizeAdorner(Points.FirstPoint(), Context));
		}

		void UpdateBuffer()
		{
			// UpdateLayout calls this only after finding the color in the cache.
			int i = slotColors.IndexOf(FillColor);
			Brush = slots[i];
			// Recording the new scale means the rebuild happens once per zoom change.
			slotScales[i] = Context.Device().View().Scale();
			Context.UploadNonEmpty(Brush, this.BuildVertices());
		}
	

		public override void UpdateLayout()
		{
			// The first use of a color builds and caches its buffer through RefreshGeometry and
			// draws nothing on this call.
			int i = slotColors.IndexOf(FillColor);
			if (i == -1)
			{
				RefreshGeometry();
				return;
			}
			// Example: a buffer built at scale 1 with the view now at 2 is rebuilt with half the
			// arm length.
			if (slotScales[i] != Context.Device().View().Scale())
				UpdateBuffer();
			Brush = slots[i];
			Point3D oldMouse = Points.FirstPoint();
			// The transform is saved and reset so that translating to the point and view center
			// and scaling by the view scale affect only this draw. PopTransform restores the saved
			// transform afterwards.
			Context.Device().PushTransform();
			Context.Device().ResetTransform();
			Context.Device().Translate(oldMouse);
			Context.Device().Translate(Context.Device().View().Center());
			Context.Device().ApplyScale(Context.Device().View().Scale(), Context.Device().View().Scale(), 0);
			Context.Device().ApplyTransform();
			if (ReadCaptureFlag())
				Context.SetTopology(Brush, Context.Device().HighlightStyle());
			else
				Context.SetTopology(Brush, Context.Device().DefaultStyle());
			Context.Device().PopTransform();
		}

		public override bool HitTest(Point3D point)
		{
			// The point counts as a hit when it lies closer than DefaultMargin to the connector's
			// point.
			return PointMath.Distance(point, Points.FirstPoint()) < Shape2.DefaultMargin;
		}

		public override void SetPoint(int index, Point3D offset)
		{
			// The offset is added to the current point rather than assigned. This requires
			// Annotations[0], which OnChanged creates.
			base.SetPoint(index, offset);
			Point3D p = Points[0];
			p.X = p.X + offset.X;
			p.Y = p.Y + offset.Y;
			Points[0] = p;
			Annotations[0].SetOrigin(p);
			RefreshIfNeeded();
		}

		protected override void OnPointChanged(int index, Point3D point)
		{
			Points[index] = point;
			// Dropping the adorner lets OnChanged create a new one at the new point.
			Annotations.Clear();
			RefreshIfNeeded();
			base.OnPointChanged(index, point);
		}

		public override List<Point3D> GetPoints(int index)
		{
			List<Point3D> res = new List<Point3D>();
			// Only index -1 returns the point; every other index gets an empty list.
			if (index != -1)
				return res;
			res.Add(Points.FirstPoint());
			return res;
		}

		/// <summary>
		/// Reads child nodes until the reader drops below the starting depth. Element nodes (type
		/// 0) carrying the point tag add a point, and any other element is passed to LoadIndex.
		/// </summary>
		protected override void OnBeforeLoad(Archive r)
		{
			int n = r.Depth();
			do
			{
				r.Read();
				if (r.NodeType() == 0)
				{
					string s = r.Name();
					if (s != null && s == StringDecoder.Decode(1825513487))
						Points.Add(r.ReadPoint());
					else
						LoadIndex(r);
				}
			} while (r.Depth() >= n);
		}

		protected override void OnAfterLoad(Archive w)
		{
			w.Write(StringDecoder.DecodeString4(877434001), Points.FirstPoint());
		}



		/// <summary>
		/// One key adds a point. The other reads and discards a boolean so the stream stays
		/// aligned.
		/// </summary>
		protected override void ReadExtra(System.IO.BinaryReader reader, string key, DrillDocument document)
		{
			if (key == StringDecoder.DecodeString5(1122166614))
				Points.Add(PointSerializer.ReadPoint(reader));
			else if (key == StringDecoder.DecodeString(1266591366))
				reader.ReadBoolean();
		}

		protected override void OnSave(BinaryWriter writer)
		{
			PointSerializer.WritePoint(writer, StringDecoder.DecodeString3(1419167249), Points.FirstPoint());
		}

		#endregion //Class function

		#region DRAWING
		protected override void DrawFallback(PdfSharp.Drawing.XGraphics gr, double width, GraphicsUnit unit , double scale, Rect clip)
		{
			PdfSharp.Drawing.XPen p;
			PdfSharp.Drawing.XPoint p0, p1;
			// The mark is drawn only when the bounds overlap the clip rectangle.
			if (clip.Contains(Bounds) || clip.IntersectsWith(Bounds))
			{
				p=new PdfSharp.Drawing.XPen(PdfSharp.Drawing.XColor.FromArgb(FillColor2.A, FillColor2.R, FillColor2.G, FillColor2.B), width);
				var c = Points[0];
				// The mark is a horizontal line half the pen width long, centered on the point.
				// With a width of 4 it runs from X-1 to X+1.
				p0 = ToPagePoint(c.X - width / 4, c.Y, unit, scale);
				p1 = ToPagePoint(c.X + width / 4, c.Y, unit, scale);
				gr.DrawLine(p, p0, p1);
			}
		}
		#endregion
	}
}
