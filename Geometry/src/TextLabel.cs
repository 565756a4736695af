/*
 * Draws a label made of a polyline with an arrowhead at its first point, an underline and a text
 * string near its last point, both on screen through a text renderer and vertex segments and into
 * PDF through PdfSharp. A source circle, arc or line is watched through handlers on its element
 * group; when it moves, the label is shifted or its first point is snapped back onto the shape,
 * and in auto-text mode the text becomes the source's formatted diameter, radius or rotation.
 * RefreshIfNeeded snaps the first point and calls RebuildBuffers, which uploads point, underline
 * and arrow vertices and recomputes bounds; UpdateLayout draws the text. After loading,
 * sourceIndex holds the saved source reference until RefreshGeometry resolves it, and UpdateLayout
 * draws nothing until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
	public class TextLabel : Shape2, ContainerNode
	{
		/// <summary>
		/// When true, RefreshIfNeeded overwrites text with a measurement taken from the source
		/// shape.
		/// </summary>
		private bool autoText;

		private Shape2 source;

		/// <summary>
		/// Clone of the source as it was after the last handled move; OnSourceMoved compares
		/// against it to tell a translation from a resize.
		/// </summary>
		private Shape2 sourceSnapshot;

		private string text;

		private string format;

		/// <summary>
		/// World point the text is centred on; the text is drawn and measured above it by
		/// AngleDimension.arcOffset units of CurveMath.Unit.
		/// </summary>
		private Point3D textPosition;

		private TextRenderer renderer;

		/// <summary>
		/// Arrow triangles in world coordinates, kept for DrawFallback; cleared by RefreshIfNeeded
		/// before the buffers are rebuilt.
		/// </summary>
		private List<XPoint[]> arrowHeads;

		/// <summary>
		/// Element group the three change handlers were added to, so UnhookSource can remove them
		/// from the same group.
		/// </summary>
		private ElementGroup sourceGroup;

		private double fontSize;

		/// <summary>
		/// Text size in renderer pixels as last measured by UpdateLayout, used to centre the string
		/// at the anchor.
		/// </summary>
		private Rect textSize;

		/// <summary>
		/// Text rectangle in world units, used by HitTest and Translate3 and merged into Bounds.
		/// </summary>
		private Rect textBounds;

		/// <summary>
		/// Set once a drag has grabbed the text, so later drag steps keep moving the text even
		/// after the cursor leaves textBounds.
		/// </summary>
		private bool textMoved;

		private string fontFamily;

		private bool bold;

		private bool italic;

		private bool useDefaultFont;

		/// <summary>
		/// Forces UpdateTextRenderer to rebuild the renderer even when the zoom has not changed.
		/// </summary>
		private bool textDirty;

		/// <summary>
		/// Saved reference to the source read from a file; -1 means no reference waits to be
		/// resolved.
		/// </summary>
		private int sourceIndex;

		private BufferSlot underlineBuffer;

		private BufferSlot arrowBuffer;

		private Point3D underlineStart;

		private Point3D underlineEnd;

		private bool dragStarted;

		/// <summary>
		/// True until the label is copied or loaded; while true, Commit puts the text at the last
		/// point.
		/// </summary>
		private bool isNew;

		/// <summary>
		/// Returns the attached source shape, or null when none is set.
		/// </summary>
		public Shape2 NeedsRedraw()
		{
			return this.source;
		}

		/// <summary>
		/// Unlike SetSource, replaces an existing source, and takes a new snapshot so the next move
		/// delta is measured from here.
		/// </summary>
		public void Source2(Shape2 value)
		{
			if (value == null)
			{
				return;
			}
			this.source = value;
			this.sourceSnapshot = (Shape2)value.Clone();
			this.HookSource(value);
		}

		public void SetAutoText(bool value)
		{
			this.autoText = value;
		}

		public void SetText(string value)
		{
			this.text = value;
		}

		public void Name(string value)
		{
			this.format = value;
		}

		/// <summary>
		/// Sets the line strip topology used for the polyline and reads the font family, size
		/// (default 2.5), bold and italic from FontFactory settings; the label text is replaced by
		/// a localized name plus a new id only when it equals the checked value.
		/// </summary>
		public TextLabel(string name, GeometryManager manager, bool register = true) : base(name, manager, register)
		{
			this.Index = manager.Device().LineStripTopology();
			this.LayoutState = ShapeKind.TextLabel;
			this.HoveredFlag = true;
			if (this.Label == StringDecoder.DecodeString5(1122166639))
			{
				this.Label = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString2(673209472)) + StringDecoder.DecodeString2(673209475) + LayoutBase.NextId().ToString();
			}
			this.HoveredFlag = false;
			this.arrowHeads = new List<XPoint[]>();
			this.text = StringDecoder.Decode(1825513472);
			this.sourceIndex = -1;
			this.useDefaultFont = true;
			this.fontFamily = FontFactory.Api.GetString(StringDecoder.Decode(1825513503), StringDecoder.DecodeString5(1122166573));
			this.fontSize = FontFactory.Api.GetDouble(StringDecoder.ResolveString(1296867035), 2.5);
			this.bold = FontFactory.Api.GetBool(StringDecoder.ResolveString(1296866976), false);
			this.italic = FontFactory.Api.GetBool(StringDecoder.DecodeString(1266591362), false);
			this.isNew = true;
			this.text = StringDecoder.DecryptString(65597238);
			this.format = StringDecoder.DecodeString2(673209530);
		}

		/// <summary>
		/// Copies the label's settings into a new instance; the renderer, vertex segments, arrow
		/// heads and underline points are not copied and are rebuilt later.
		/// </summary>
		protected override object CreateInstance(bool register = true)
		{
			TextLabel copy = new TextLabel(StringDecoder.DecodeString4(877434034), this.Context, register);
			copy.autoText = this.autoText;
			copy.SetSource(this.source);
			copy.text = this.text;
			copy.format = this.format;
			copy.textPosition = this.textPosition;
			copy.fontSize = this.fontSize;
			copy.textBounds = this.textBounds;
			copy.textMoved = this.textMoved;
			copy.fontFamily = this.fontFamily;
			copy.bold = this.bold;
			copy.italic = this.italic;
			copy.useDefaultFont = this.useDefaultFont;
			copy.textDirty = this.textDirty;
			copy.sourceIndex = this.sourceIndex;
			copy.isNew = this.isNew;
			return copy;
		}

		/// <summary>
		/// Same field copy as CreateInstance but into this instance; ignores shapes of other types
		/// and marks the label as no longer new so Commit keeps the copied text position.
		/// </summary>
		protected override void OnCopied(Shape2 shape)
		{
			if (!(shape is TextLabel))
			{
				return;
			}
			TextLabel other = (TextLabel)shape;
			this.autoText = other.autoText;
			this.SetSource(other.source);
			this.text = other.text;
			this.format = other.format;
			this.textPosition = other.textPosition;
			this.fontSize = other.fontSize;
			this.textBounds = other.textBounds;
			this.textMoved = other.textMoved;
			this.fontFamily = other.fontFamily;
			this.bold = other.bold;
			this.italic = other.italic;
			this.useDefaultFont = other.useDefaultFont;
			this.textDirty = other.textDirty;
			this.sourceIndex = other.sourceIndex;
			this.isNew = false;
		}

		/// <summary>
		/// Releases the three vertex segments this label owns before base disposal.
		/// </summary>
		public override void Dispose()
		{
			this.Context.ReleaseSegment(this.Brush);
			this.Context.ReleaseSegment(this.underlineBuffer);
			this.Context.ReleaseSegment(this.arrowBuffer);
			base.Dispose();
		}

		public override GeometryManager Settings()
		{
			return base.Settings();
		}

		/// <summary>
		/// The renderer is built from the font settings at the current scale and disabled before
		/// the base call; UpdateLayout enables drawing per call through DrawTextAt.
		/// </summary>
		public override void Settings(GeometryManager value)
		{
			this.renderer = value.Device().CreateTextRenderer(this.fontFamily, this.fontSize * this.ScaleFactor, this.italic, this.bold);
			this.renderer.SetIsEnabled(false);
			base.Settings(value);
		}

		/// <summary>
		/// Any previous renderer is returned to the device first so repeated initialization does
		/// not leave renderers allocated.
		/// </summary>
		public override void Initialize(GeometryManager manager, BufferPool pool)
		{
			base.Initialize(manager, pool);
			if (this.renderer != null)
			{
				manager.Device().ReleaseTextRenderer(this.renderer);
			}
			this.renderer = manager.Device().CreateTextRenderer(this.fontFamily, this.fontSize * this.ScaleFactor, this.italic, this.bold);
			this.renderer.SetIsEnabled(false);
		}

		protected override Shape2 CreateSnapshot()
		{
			return new TextLabel(StringDecoder.DecodeString5(1122166639), this.Context, true);
		}

		/// <summary>
		/// A label needs at least two points, an arrow end and a text end; with one point or none
		/// nothing is committed and false is returned.
		/// </summary>
		public override bool Commit()
		{
			if (this.Points.Count <= 1)
			{
				return false;
			}
			base.Commit();
			this.RefreshGeometry();
			// Only a freshly drawn label starts its text at the last point; a loaded or copied
			// label keeps its stored position.
			if (this.isNew)
			{
				this.textPosition = this.Points.GetLast();
			}
			return true;
		}

		/// <summary>
		/// Shapes without a group are ignored because no handlers can be attached. An existing
		/// source is kept, but handlers are still added on the given shape's group.
		/// </summary>
		public void SetSource(Shape2 shape)
		{
			if (shape == null || shape.Renderer() == null)
			{
				return;
			}
			if (this.source == null)
			{
				this.source = shape;
				this.sourceSnapshot = (Shape2)this.source.Clone();
			}
			this.HookSource(shape);
		}

		/// <summary>
		/// Registers the moved, modified and resized handlers; the modified and resized ones remove
		/// this label from its group when the source goes away.
		/// </summary>
		private void HookSource(Shape2 shape)
		{
			if (shape == null || shape.Renderer() == null)
			{
				return;
			}
			this.sourceGroup = shape.Renderer();
			shape.Renderer().AddMovedHandler(new ChangeHandler(this.OnSourceMoved));
			shape.Renderer().AddModifiedHandler(new ChangeHandler(this.OnSourceRemoved));
			shape.Renderer().AddResizedHandler(new ChangeHandler(this.OnSourcesRemoved));
		}

		/// <summary>
		/// The handlers are removed with new delegates; C# delegates compare equal by target and
		/// method, so these match the ones added in HookSource.
		/// </summary>
		private void UnhookSource()
		{
			if (this.sourceGroup == null)
			{
				return;
			}
			this.sourceGroup.RemoveMovedHandler(new ChangeHandler(this.OnSourceMoved));
			this.sourceGroup.RemoveModifiedHandler(new ChangeHandler(this.OnSourceRemoved));
			this.sourceGroup.RemoveResizedHandler(new ChangeHandler(this.OnSourcesRemoved));
		}

		/// <summary>
		/// Checks every entity in the event, so the label is removed when its source is among
		/// several shapes changed together.
		/// </summary>
		private void OnSourcesRemoved(object sender, EntityEventArgs e)
		{
			foreach (Shape2 shape in e.Entities())
			{
				if (shape != this.source)
				{
					continue;
				}
				this.UnhookSource();
				if (this.Renderer() != null)
				{
					this.Renderer().RemoveElement(this);
				}
			}
		}

		private void OnSourceRemoved(object sender, EntityEventArgs e)
		{
			if (e.Target() != this.source)
			{
				return;
			}
			this.UnhookSource();
			if (this.Renderer() != null)
			{
				this.Renderer().RemoveElement(this);
			}
		}

		/// <summary>
		/// Two cases per source kind. If a circle's centre moved, everything moves by the same
		/// delta: centre (0,0) to (3,4) gives delta (-3,-4), and a text position of (10,10) becomes
		/// (13,14). If only the radius changed, the first point is snapped to the nearer
		/// intersection of the centre-to-point ray with the circle.
		/// </summary>
		private void OnSourceMoved(object sender, EntityEventArgs e)
		{
			if (e.Target() != this.source)
			{
				return;
			}
			if (this.source.Layout() == ShapeKind.Circle)
			{
				if (this.source.Points2()[0] != this.sourceSnapshot.Points2()[0])
				{
					Point3D delta = new Point3D(this.sourceSnapshot.Points2()[0].X - this.source.Points2()[0].X, this.sourceSnapshot.Points2()[0].Y - this.source.Points2()[0].Y, 0.0);
					this.textPosition = new Point3D(this.textPosition.X - delta.X, this.textPosition.Y - delta.Y, 0.0);
					this.underlineStart = new Point3D(this.underlineStart.X - delta.X, this.underlineStart.Y - delta.Y, 0.0);
					this.underlineEnd = new Point3D(this.underlineEnd.X - delta.X, this.underlineEnd.Y - delta.Y, 0.0);
					for (int i = 0; i < this.Points.Count; i++)
					{
						this.Points[i] = new Point3D(this.Points[i].X - delta.X, this.Points[i].Y - delta.Y, 0.0);
					}
				}
				else
				{
					// The line from the centre through the first point cuts the circle twice; the
					// hit nearer the current first point keeps the arrow on the same side.
					Point3D[] hits = new Line2(this.source.Points2()[0], this.Points.GetFirst()).IntersectCircle(this.source.Points2()[0], ((RoundHandle)this.source).Radius);
					this.Points[0] = PointMath.Distance(this.Points[0], hits[0]) < PointMath.Distance(this.Points[0], hits[1]) ? hits[0] : hits[1];
				}
				this.sourceSnapshot = (Shape2)this.source.Clone();
			}
			else if (this.source.Layout() == ShapeKind.Line)
			{
				AngledLine line = (AngledLine)this.source;
				AngledLine previous = (AngledLine)this.sourceSnapshot;
				// Both endpoints must change for the move to count as a translation; if only one
				// moved the line was reshaped, and the first point is projected onto the new line
				// instead.
				if (line.Points2()[0] != previous.Points2()[0] && line.Points2()[1] != previous.Points2()[1])
				{
					Point3D delta = new Point3D(previous.Midpoint().X - line.Midpoint().X, previous.Midpoint().Y - line.Midpoint().Y, 0.0);
					this.textPosition = new Point3D(this.textPosition.X - delta.X, this.textPosition.Y - delta.Y, 0.0);
					this.underlineStart = new Point3D(this.underlineStart.X - delta.X, this.underlineStart.Y - delta.Y, 0.0);
					this.underlineEnd = new Point3D(this.underlineEnd.X - delta.X, this.underlineEnd.Y - delta.Y, 0.0);
					for (int i = 0; i < this.Points.Count; i++)
					{
						this.Points[i] = new Point3D(this.Points[i].X - delta.X, this.Points[i].Y - delta.Y, 0.0);
					}
				}
				else
				{
					this.Points[0] = new Line2(this.source.Points2()[0], this.source.Points2()[1]).ProjectPoint(this.Points[0]);
				}
				this.sourceSnapshot = (Shape2)this.source.Clone();
			}
			// Adorners are dropped so OnChanged rebuilds them at the moved points.
			this.Annotations.Clear();
			this.OnChanged();
			this.RefreshIfNeeded();
		}

		/// <summary>
		/// Eight editable attributes; the same indexes 0 to 7 are used by GetLabel, GetAttribute
		/// and TryUpdate.
		/// </summary>
		public override int GetCount()
		{
			return 8;
		}

		public override string GetLabel(int index)
		{
			switch (index)
			{
			case 0:
				return Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866983));
			case 1:
				return Localizer.ResourceLookup.GetString(StringDecoder.DecryptString(65597294));
			case 2:
				return Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591368));
			case 3:
				return Localizer.ResourceLookup.GetString(StringDecoder.ResolveString2(2082973700));
			case 4:
				return Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513502));
			case 5:
				return Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866982));
			case 6:
				return Localizer.ResourceLookup.GetString(StringDecoder.DecryptString(65597295));
			case 7:
				return Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591383));
			default:
				return null;
			}
		}

		public override object GetAttribute(int index)
		{
			switch (index)
			{
			case 0:
				return this.autoText;
			case 1:
				return this.format;
			case 2:
				return this.text;
			case 3:
				return this.useDefaultFont;
			case 4:
			{
				// Slot 0 is left null so the sort places it first. After the loop the sorted names
				// fill the array from index 0, and index 0 is then overwritten with the current
				// family, giving the current choice followed by all system fonts sorted.
				string[] fonts = new string[Fonts.SystemFontFamilies.Count + 1];
				int i = 1;
				foreach (FontFamily family in Fonts.SystemFontFamilies)
				{
					fonts[i++] = family.Source;
				}
				List<string> sorted = new List<string>(fonts);
				sorted.Sort();
				i = 0;
				foreach (string name in sorted)
				{
					fonts[i++] = name;
				}
				fonts[0] = this.fontFamily;
				return fonts;
			}
			case 5:
				return this.fontSize;
			case 6:
				return this.bold;
			case 7:
				return this.italic;
			default:
				return null;
			}
		}

		/// <summary>
		/// Auto-text and default-font changes refresh and return false without asking the device to
		/// redraw; the other indexes refresh, redraw when enabled and return true. An unknown index
		/// changes nothing but still refreshes and returns true.
		/// </summary>
		public override bool TryUpdate(int index, object value)
		{
			switch (index)
			{
			case 0:
				this.autoText = (bool)value;
				this.RefreshIfNeeded();
				return false;
			case 1:
				this.format = (string)value;
				break;
			case 2:
				this.text = (string)value;
				break;
			case 3:
				this.useDefaultFont = (bool)value;
				this.textDirty = true;
				this.RefreshIfNeeded();
				return false;
			case 4:
				// Index 0 of the array carries the chosen family, the same slot GetAttribute fills
				// with the current one.
				if (this.fontFamily != ((Array)value).GetValue(0) as string)
				{
					this.fontFamily = ((Array)value).GetValue(0) as string;
					this.textDirty = true;
				}
				break;
			case 5:
			{
				// The size is taken as an absolute value, so -3 becomes 3; zero, a value that
				// cannot be converted, or the current size leaves the font alone.
				double size = Math.Abs(ValueConverter2.ToDouble(value, 0.0));
				if (size > 0.0 && size != this.fontSize)
				{
					this.fontSize = size;
					this.textDirty = true;
				}
				break;
			}
			case 6:
				this.bold = (bool)value;
				this.textDirty = true;
				break;
			case 7:
				this.italic = (bool)value;
				this.textDirty = true;
				break;
			}
			this.RefreshIfNeeded();
			if (this.Context != null && this.Enabled)
			{
				this.Context.Device().Redraw();
			}
			return true;
		}

		/// <summary>
		/// Marks the text renderer for rebuilding and refreshes the geometry.
		/// </summary>
		public void Tag()
		{
			this.textDirty = true;
			this.RefreshIfNeeded();
		}

		/// <summary>
		/// On the first refresh after loading, the saved reference is looked up in the group, the
		/// renderer is rebuilt and buffers are uploaded; the early return skips RefreshIfNeeded, so
		/// the first point is not snapped on that pass.
		/// </summary>
		protected override void RefreshGeometry()
		{
			if (this.sourceIndex != -1 && this.Renderer() != null)
			{
				this.SetSource(this.Renderer().FindElementById(this.sourceIndex, true));
				this.sourceIndex = -1;
				this.textDirty = true;
				this.isNew = false;
				this.UpdateTextRenderer();
				this.RebuildBuffers();
				return;
			}
			// A source set while it had no group gets its handlers here once the group exists.
			if (this.sourceGroup == null)
			{
				this.HookSource(this.source);
			}
			this.UpdateTextRenderer();
			this.RefreshIfNeeded();
		}

		/// <summary>
		/// Only an enabled label recomputes; the base refresh runs either way.
		/// </summary>
		protected override void RefreshIfNeeded()
		{
			if (this.Enabled)
			{
				this.arrowHeads.Clear();
				if (this.source != null)
				{
					if (this.source.Layout() == ShapeKind.Circle)
					{
						RoundHandle circle = (RoundHandle)this.source;
						if (this.autoText)
						{
							// With format "F2" and radius 5, the text becomes "10.00", the
							// diameter.
							this.text = (circle.Radius * 2.0).ToString(this.format);
						}
						Point3D[] hits = new Line2(circle.Center, this.Points.GetFirst()).IntersectCircle(circle.Center, circle.Radius);
						// The ray from the centre may meet the circle twice, once, or not at all;
						// with no hit the first point stays where it was.
						if (hits.Length == 2)
						{
							this.Points[0] = PointMath.Distance(this.Points.GetFirst(), hits[0]) < PointMath.Distance(this.Points.GetFirst(), hits[1]) ? hits[0] : hits[1];
						}
						if (hits.Length == 1)
						{
							this.Points[0] = hits[0];
						}
					}
					else if (this.source.Layout() == ShapeKind.Arc)
					{
						ArcShape3 arc = (ArcShape3)this.source;
						if (this.autoText)
						{
							this.text = arc.Radius.ToString(this.format);
						}
						Point3D[] hits = new Line2(arc.Pivot, this.Points.GetFirst()).IntersectCircle(arc.Pivot, arc.Radius);
						if (hits.Length == 2)
						{
							this.Points[0] = PointMath.Distance(this.Points.GetFirst(), hits[0]) < PointMath.Distance(this.Points.GetFirst(), hits[1]) ? hits[0] : hits[1];
						}
						if (hits.Length == 1)
						{
							this.Points[0] = hits[0];
						}
					}
					else if (this.source.Layout() == ShapeKind.Line)
					{
						if (this.autoText)
						{
							this.text = ((AngledLine)this.source).Rotation().ToString(this.format);
						}
						// Keeps the arrow tip on the line by moving it to its perpendicular
						// projection.
						this.Points[0] = new Line2(this.source.Points2()[0], this.source.Points2()[1]).ProjectPoint(this.Points.GetFirst());
					}
				}
				this.RebuildBuffers();
			}
			base.RefreshIfNeeded();
		}

		/// <summary>
		/// Each segment is released before a new one is created, so rebuilding never leaves an old
		/// segment allocated. The arrow needs a direction, so it is rebuilt only when there are at
		/// least two points.
		/// </summary>
		private void RebuildBuffers()
		{
			this.Context.ReleaseSegment(this.Brush);
			this.Brush = this.Context.CreateVertexSegment(this.Points.Count, this.Context.Device().VertexFormat(), false);
			this.Context.UploadData<ColoredVertex>(this.Brush, this.BuildPointVertices());
			this.Context.ReleaseSegment(this.underlineBuffer);
			this.underlineBuffer = this.Context.CreateVertexSegment(2, this.Context.Device().VertexFormat(), false);
			this.Context.UploadData<ColoredVertex>(this.underlineBuffer, this.BuildUnderlineVertices());
			if (this.Points.Count > 1)
			{
				this.Context.ReleaseSegment(this.arrowBuffer);
				this.arrowBuffer = this.Context.CreateVertexSegment(6, this.Context.Device().VertexFormat(), false);
				this.Context.UploadData<ColoredVertex>(this.arrowBuffer, this.BuildArrowVertices(this.Points[0], this.Points[1]));
			}
			this.ComputeBounds();
		}

		/// <summary>
		/// Recomputes bounds and clears IsInitialized before producing one vertex per point in the
		/// fill colour.
		/// </summary>
		private ColoredVertex[] BuildPointVertices()
		{
			this.ComputeBounds();
			this.IsInitialized = false;
			int count = this.Points.Count;
			ColoredVertex[] vertices = new ColoredVertex[count];
			for (int i = 0; i < this.Points.Count; i++)
			{
				vertices[i] = new ColoredVertex(this.Points[i], this.FillColor);
			}
			return vertices;
		}

		/// <summary>
		/// Builds resize adorners on first call: one at the first point (tag 0), one at each inner
		/// point at least spacing away from the last adorner placed, and one at the last point. At
		/// zoom 2 spacing is 1.25 times ResizeAdorner.BaseSize, so close points share a handle.
		/// </summary>
		protected override void OnChanged()
		{
			if (this.Annotations.Count == 0)
			{
				double spacing = 1.0 / this.ScaleFactor * ResizeAdorner.BaseSize() * 2.5;
				Point3D last = this.Points.GetFirst();
				ResizeAdorner adorner = new ResizeAdorner(last, this.Context);
				adorner.SetTag(0);
				this.Annotations.Add(adorner);
				for (int i = 0; i < this.Points.Count - 1; i++)
				{
					if (PointMath.Distance(this.Points[i], last) >= spacing)
					{
						adorner = new ResizeAdorner(this.Points[i], this.Context);
						adorner.SetTag(i);
						this.Annotations.Add(adorner);
						last = this.Points[i];
					}
				}
				adorner = new ResizeAdorner(this.Points.GetLast(), this.Context);
				adorner.SetTag(this.Points.Count - 1);
				this.Annotations.Add(adorner);
				return;
			}
			// With adorners present, a zoom change rebuilds them so the spacing follows the new
			// scale.
			if (this.ScaleFactor != this.Context.Device().View().Zoom())
			{
				this.ScaleFactor = this.Context.Device().View().Zoom();
				this.Annotations.Clear();
				this.OnChanged();
			}
		}

		/// <summary>
		/// The triangle's tip is at the given point and its base centre lies 3 units along the line
		/// toward the next point, with base corners 1 unit to each side, making a head 3 units long
		/// and 2 units wide.
		/// </summary>
		private ColoredVertex[] BuildArrowVertices(Point3D tip, Point3D next)
		{
			double length = 3.0 * CurveMath.Unit;
			double angle = PointMath.Angle(tip, next);
			Point3D baseCenter = PointMath.PointAlong(tip, next, length);
			// The same three corners are kept for the PDF output, which draws arrows from
			// arrowHeads.
			this.arrowHeads.Add(new XPoint[]
			{
				this.ToXPoint(tip),
				this.ToXPoint(PointMath.Polar(baseCenter, angle + 90.0, CurveMath.Unit)),
				this.ToXPoint(PointMath.Polar(baseCenter, angle - 90.0, CurveMath.Unit))
			});
			return new ColoredVertex[]
			{
				new ColoredVertex(tip, this.FillColor),
				new ColoredVertex(PointMath.Polar(baseCenter, angle + 90.0, CurveMath.Unit), this.FillColor),
				new ColoredVertex(PointMath.Polar(baseCenter, angle - 90.0, CurveMath.Unit), this.FillColor)
			};
		}

		/// <summary>
		/// When the text still equals the value the constructor assigns last, the underline
		/// collapses to two origin points.
		/// </summary>
		private ColoredVertex[] BuildUnderlineVertices()
		{
			if (this.text == StringDecoder.DecryptString(65597238))
			{
				this.underlineStart = default(Point3D);
				this.underlineEnd = default(Point3D);
				return new ColoredVertex[]
				{
					new ColoredVertex(this.underlineStart, this.FillColor),
					new ColoredVertex(this.underlineEnd, this.FillColor)
				};
			}
			// The text is measured in pixels, scaled to world units by the zoom, centred
			// horizontally on the anchor and placed so its bottom sits on the anchor.
			Point3D anchor = new Point3D(this.textPosition.X, this.textPosition.Y + CurveMath.Unit, 0.0);
			Matrix matrix = Matrix.Identity;
			this.textBounds = this.renderer.MeasureText(this.text);
			this.textBounds.Scale(1.0 / this.Context.Device().View().Zoom(), 1.0 / this.Context.Device().View().Zoom());
			matrix.Translate(-this.textBounds.Width / 2.0, -this.textBounds.Height);
			matrix.Translate(anchor.X, anchor.Y);
			this.textBounds.Transform(matrix);
			this.underlineStart = PointMath2.ToPoint3D(this.textBounds.BottomLeft);
			this.underlineEnd = PointMath2.ToPoint3D(this.textBounds.BottomRight);
			// The underline is extended to reach the last point's X and lowered by one unit: text
			// spanning X 7 to 13 with the last point at X 4 gives an underline from 4 to 13.
			this.underlineStart = new Point3D(Math.Min(this.underlineStart.X, this.Points.GetLast().X), this.underlineStart.Y - CurveMath.Unit, 0.0);
			this.underlineEnd = new Point3D(Math.Max(this.underlineEnd.X, this.Points.GetLast().X), this.underlineEnd.Y - CurveMath.Unit, 0.0);
			return new ColoredVertex[]
			{
				new ColoredVertex(this.underlineStart, this.FillColor),
				new ColoredVertex(this.underlineEnd, this.FillColor)
			};
		}

		/// <summary>
		/// Bounds enclose every point and the text. The measured text is divided by the renderer's
		/// scale to get world units: at font size 2.5 and zoom 4 the renderer uses size 10, and a
		/// 40-pixel width becomes 10 units.
		/// </summary>
		protected override void ComputeBounds()
		{
			if (this.renderer == null)
			{
				return;
			}
			Point3D anchor = new Point3D(this.textPosition.X, this.textPosition.Y + AngleDimension.arcOffset * CurveMath.Unit, 0.0);
			Matrix matrix = Matrix.Identity;
			this.textBounds = this.renderer.MeasureText(this.text);
			this.textBounds.Scale(1.0 / this.ScaleFactor, 1.0 / this.ScaleFactor);
			matrix.Translate(-this.textBounds.Width / 2.0, 0.0);
			matrix.Translate(anchor.X, anchor.Y);
			this.textBounds.Transform(matrix);
			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;
			foreach (Point3D point in this.Points)
			{
				if (point.X < minX)
				{
					minX = point.X;
				}
				if (point.X > maxX)
				{
					maxX = point.X;
				}
				if (point.Y < minY)
				{
					minY = point.Y;
				}
				if (point.Y > maxY)
				{
					maxY = point.Y;
				}
			}
			// With no points the width is negative and the Rect constructor throws; the catch
			// leaves Bounds unchanged in that case.
			try
			{
				this.Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
				// A straight horizontal or vertical polyline would have zero area, so it is
				// widened by the pick tolerance to stay selectable.
				if (this.Bounds.Width == 0.0 || this.Bounds.Height == 0.0)
				{
					this.Bounds.Inflate(this.Context.Device().View().PickTolerance(), this.Context.Device().View().PickTolerance());
				}
				this.Bounds.Union(this.textBounds);
			}
			catch
			{
			}
			this.ClipRect = Rect.Empty;
			this.UpdateBounds();
		}

		public override List<PointList> GetSegments()
		{
			List<PointList> segments = new List<PointList>();
			segments.Add(this.Points.Copy());
			return segments;
		}

		/// <summary>
		/// The renderer is rebuilt only when the zoom changed, the font is marked dirty, or none
		/// exists; font size is multiplied by the zoom so text keeps its world size.
		/// </summary>
		private void UpdateTextRenderer()
		{
			if (this.ScaleFactor == this.Context.Device().View().Zoom() && !this.textDirty && this.renderer != null)
			{
				return;
			}
			this.ScaleFactor = this.Context.Device().View().Zoom();
			if (this.renderer != null)
			{
				this.Context.Device().ReleaseTextRenderer(this.renderer);
			}
			if (this.useDefaultFont)
			{
				this.renderer = this.CreateText(this.ScaleFactor);
			}
			else
			{
				this.renderer = this.Context.Device().CreateTextRenderer(this.fontFamily, this.fontSize * this.ScaleFactor, this.italic, this.bold);
			}
			this.ComputeBounds();
			this.textDirty = false;
		}

		/// <summary>
		/// Nothing is drawn while a loaded source reference is still unresolved, because the
		/// buffers have not been built yet.
		/// </summary>
		public override void UpdateLayout()
		{
			if (this.sourceIndex != -1)
			{
				return;
			}
			this.UpdateTextRenderer();
			this.renderer.SetIsEnabled(false);
			this.Context.SetTopology(this.Brush, this.Index);
			this.Context.SetOffsetRange(this.arrowBuffer, this.Context.Device().TriangleListTopology(), 0, 1);
			this.Context.SetOffsetRange(this.underlineBuffer, this.Context.Device().LineListTopology(), 0, 1);
			Point3D anchor = new Point3D(this.textPosition.X, this.textPosition.Y + AngleDimension.arcOffset * CurveMath.Unit, 0.0);
			// The text anchor is converted to screen space, and the string is drawn centred on it
			// with its bottom at the anchor.
			SlimDX.Vector2 screen = this.Context.Device().View().WorldToScreen(anchor.X, anchor.Y);
			Matrix3D transform = Matrix3D.Identity;
			transform.Translate(new Vector3D(screen.X, screen.Y, 0.0));
			this.textSize = this.renderer.MeasureText(this.text);
			this.renderer.SetWorldMatrix(transform);
			this.renderer.DrawTextAt(this.text, this.FillColor, -this.textSize.Width / 2.0, -this.textSize.Height);
		}

		/// <summary>
		/// A point hits when it lies inside the text, within DefaultMargin of any vertex, or near a
		/// segment. The segment test compares the segment's length with the sum of distances to its
		/// ends: for (0,0)-(10,0) and point (5,0.1) the sum is about 10.002, a gap of 0.002.
		/// </summary>
		public override bool HitTest(Point3D point)
		{
			if (PointMath.Contains(this.textBounds, point))
			{
				return true;
			}
			if (this.Points.Count > 0)
			{
				Point3D previous = this.Points.GetFirst();
				if (PointMath.Distance(previous, point) < Shape2.DefaultMargin)
				{
					return true;
				}
				for (int i = 1; i < this.Points.Count; i++)
				{
					Point3D current = this.Points[i];
					if (PointMath.Distance(current, point) < Shape2.DefaultMargin)
					{
						return true;
					}
					if (Math.Abs(PointMath.Distance(previous, current) - (PointMath.Distance(point, previous) + PointMath.Distance(point, current))) < Shape2.DefaultMargin / 10.0)
					{
						return true;
					}
					previous = current;
				}
			}
			return false;
		}

		/// <summary>
		/// Ends a drag so the next one decides afresh whether to move the text or the whole label.
		/// </summary>
		public override void OnDeactivated()
		{
			this.textMoved = false;
			this.dragStarted = false;
		}

		/// <summary>
		/// The adorner index is mapped through its tag to the point it controls, and the offset is
		/// added to that point.
		/// </summary>
		public override void SetPoint(int index, Point3D offset)
		{
			base.SetPoint(index, offset);
			int pointIndex = (int)this.Annotations[index].GetTag();
			Point3D point = this.Points[pointIndex];
			point.X = point.X + offset.X;
			point.Y = point.Y + offset.Y;
			this.Points[pointIndex] = point;
			this.Annotations[index].SetOrigin(point);
			// Moving the last point drags the text's Y to the point's height while keeping its X:
			// last point (5,2) and text at (8,7) give text at (8,2).
			if (pointIndex == this.Points.Count - 1)
			{
				Line2 line = new Line2(this.Points.GetLast(), new Point3D(this.textPosition.X + 10.0, this.Points.GetLast().Y, 0.0));
				this.textPosition = line.ProjectPoint(this.textPosition);
			}
			this.RefreshIfNeeded();
		}

		/// <summary>
		/// The adorner whose tag matches the changed point follows it; inner points without an
		/// adorner are skipped.
		/// </summary>
		protected override void OnPointChanged(int index, Point3D point)
		{
			this.Points[index] = point;
			for (int i = 0; i < this.Annotations.Count; i++)
			{
				if ((int)this.Annotations[i].GetTag() == index)
				{
					this.Annotations[i].SetOrigin(point);
					break;
				}
			}
			if (index == this.Points.Count - 1)
			{
				Line2 line = new Line2(this.Points.GetLast(), new Point3D(this.textPosition.X + 10.0, this.Points.GetLast().Y, 0.0));
				this.textPosition = line.ProjectPoint(this.textPosition);
			}
			this.RefreshIfNeeded();
			base.OnPointChanged(index, point);
		}

		/// <summary>
		/// Returns every adorner origin except the one at the given index, creating the adorners
		/// first if needed.
		/// </summary>
		public override List<Point3D> GetPoints(int index)
		{
			if (this.Annotations.Count == 0)
			{
				this.OnChanged();
			}
			List<Point3D> list = new List<Point3D>();
			int i = 0;
			foreach (ResizeAdorner adorner in this.Annotations)
			{
				if (i != index)
				{
					list.Add(adorner.Origin());
				}
				i++;
			}
			return list;
		}

		/// <summary>
		/// A drag that starts inside the label's clip rectangle stays a text drag until
		/// deactivation. The text slides along the line from the last point toward the text; when
		/// the text sits at the last point's height, as SetPoint keeps it, that line is horizontal
		/// and the text moves only sideways. Otherwise the text and the whole shape move by the
		/// offset.
		/// </summary>
		public override void Translate3(Point3D offset, Point3D position)
		{
			if (PointMath.Contains(this.ClipRect, position) || this.dragStarted)
			{
				this.dragStarted = true;
				if (this.textMoved || PointMath.Contains(this.textBounds, position))
				{
					Line2 line = new Line2(this.Points.GetLast(), new Point3D(this.textPosition.X + 10.0, this.textPosition.Y, 0.0));
					this.textPosition = line.ProjectPoint(position);
					this.textMoved = true;
					this.ClipRect = Rect.Empty;
					this.ComputeBounds();
					this.RefreshIfNeeded();
				}
				return;
			}
			this.textPosition = new Point3D(this.textPosition.X + offset.X, this.textPosition.Y + offset.Y, 0.0);
			base.Translate3(offset, position);
		}

		/// <summary>
		/// Moves every point, the text and the underline by the offset, rebuilds buffers and
		/// adorners, and returns false so no point is added.
		/// </summary>
		protected override bool CanAddPoint(Point3D offset)
		{
			this.textPosition = new Point3D(this.textPosition.X + offset.X, this.textPosition.Y + offset.Y, 0.0);
			this.underlineStart = new Point3D(this.underlineStart.X + offset.X, this.underlineStart.Y + offset.Y, 0.0);
			this.underlineEnd = new Point3D(this.underlineEnd.X + offset.X, this.underlineEnd.Y + offset.Y, 0.0);
			for (int i = 0; i < this.Points.Count; i++)
			{
				Point3D point = this.Points[i];
				this.Points[i] = new Point3D(point.X + offset.X, point.Y + offset.Y, point.Z + offset.Z);
			}
			this.IsInitialized = false;
			this.RedrawPending = true;
			this.Bounds = Rect.Empty;
			this.Bounds3D = Rect3D.Empty;
			this.RebuildBuffers();
			this.Annotations.Clear();
			this.OnChanged();
			return false;
		}

		/// <summary>
		/// Each key sets one field; unknown keys are ignored. Any call marks the label as loaded,
		/// so Commit will not move its text to the last point.
		/// </summary>
		protected override void ReadExtra(BinaryReader reader, string key, DrillDocument document)
		{
			if (key != null)
			{
				if (key == StringDecoder.ResolveString(1296866981))
				{
					ClickBinder2.ReadPoints(this.Points, reader);
				}
				else if (key == StringDecoder.DecodeString(1266591382))
				{
					this.text = reader.ReadString();
				}
				else if (key == StringDecoder.Decode(1825513501))
				{
					this.format = reader.ReadString();
				}
				else if (key == StringDecoder.DecryptString(65597292))
				{
					this.textPosition = PointSerializer.ReadPoint(reader);
				}
				else if (key == StringDecoder.ResolveString2(2082973819))
				{
					// Only the number is kept here; RefreshGeometry turns it into the source shape
					// once the group is available.
					this.sourceIndex = reader.ReadInt32();
				}
				else if (key == StringDecoder.ResolveString(1296866980))
				{
					this.underlineStart = PointSerializer.ReadPoint(reader);
				}
				else if (key == StringDecoder.DecodeString(1266591381))
				{
					this.underlineEnd = PointSerializer.ReadPoint(reader);
				}
				else if (key == StringDecoder.Decode(1825513500))
				{
					this.fontSize = reader.ReadDouble();
				}
				else if (key == StringDecoder.DecryptString(65597293))
				{
					this.autoText = reader.ReadBoolean();
				}
				else if (key == StringDecoder.ResolveString2(2082973818))
				{
					this.fontFamily = reader.ReadString();
				}
				else if (key == StringDecoder.ResolveString3(1195819526))
				{
					this.bold = reader.ReadBoolean();
				}
				else if (key == StringDecoder.Decode(1825513473))
				{
					this.italic = reader.ReadBoolean();
				}
				else if (key == StringDecoder.DecodeString2(673209474))
				{
					this.useDefaultFont = reader.ReadBoolean();
				}
				else if (key == StringDecoder.ResolveString(1296866987))
				{
					this.textBounds = PointSerializer.ReadRect(reader);
				}
			}
			this.isNew = false;
		}

		protected override void OnSave(BinaryWriter writer)
		{
			writer.Write(StringDecoder.Decode(1825513499));
			ClickBinder2.WritePoints(this.Points, writer);
			if (this.source != null)
			{
				// The source is stored by its ZIndex, which RefreshGeometry later looks up to
				// reattach the label.
				PointSerializer.WriteInt(writer, StringDecoder.DecodeString3(1419167350), this.source.ZIndex());
			}
			PointSerializer.WriteString(writer, StringDecoder.DecodeString2(673209597), this.text);
			PointSerializer.WriteString(writer, StringDecoder.Decode(1825513501), this.format);
			PointSerializer.WritePoint(writer, StringDecoder.ResolveString3(1195819529), this.textPosition);
			PointSerializer.WriteDouble(writer, StringDecoder.ResolveString2(2082973817), this.fontSize);
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString3(1419167345), this.autoText);
			PointSerializer.WritePoint(writer, StringDecoder.DecodeString(1266591380), this.underlineStart);
			PointSerializer.WritePoint(writer, StringDecoder.DecodeString5(1122166574), this.underlineEnd);
			PointSerializer.WriteString(writer, StringDecoder.DecryptString(65597290), this.fontFamily);
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString4(877433996), this.bold);
			PointSerializer.WriteBool(writer, StringDecoder.ResolveString(1296866986), this.italic);
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString2(673209474), this.useDefaultFont);
			PointSerializer.WriteRect(writer, StringDecoder.Decode(1825513498), this.textBounds);
		}

		/// <summary>
		/// Draws the label into a PDF page: polyline, underline, filled arrowheads and text, in
		/// FillColor2. Labels wholly outside the clip rectangle are skipped.
		/// </summary>
		protected override void DrawFallback(XGraphics graphics, double lineWidth, TORVITRO.GraphicsUnit unit, double scale, Rect clip)
		{
			if (!clip.Contains(this.Bounds) && !clip.IntersectsWith(this.Bounds))
			{
				return;
			}
			XPen pen = new XPen(XColor.FromArgb(this.FillColor2.A, this.FillColor2.R, this.FillColor2.G, this.FillColor2.B), lineWidth);
			XBrush brush = new XSolidBrush(XColor.FromArgb(this.FillColor2.A, this.FillColor2.R, this.FillColor2.G, this.FillColor2.B));
			List<PointList> segments = this.GetSegments();
			if (segments.Count > 0)
			{
				foreach (PointList segment in segments)
				{
					XPoint[] points = new XPoint[segment.Count];
					int i = 0;
					foreach (Point3D point in segment)
					{
						points[i++] = this.ToPagePoint(point.X, point.Y, unit, scale);
					}
					// A segment whose ends meet is drawn as a closed polygon, otherwise as
					// separate lines.
					if (points[0] == points[points.Length - 1])
					{
						graphics.DrawPolygon(pen, points);
					}
					else
					{
						for (int j = 0; j < points.Length - 1; j++)
						{
							graphics.DrawLine(pen, points[j], points[j + 1]);
						}
					}
				}
			}
			if (this.text != null && this.text != StringDecoder.DecodeString5(1122166639))
			{
				graphics.DrawLine(pen, this.ToPagePoint(this.underlineStart, unit, scale), this.ToPagePoint(this.underlineEnd, unit, scale));
			}
			// Arrow triangles come from the last buffer rebuild, so the PDF matches what was last
			// shown.
			foreach (XPoint[] arrow in this.arrowHeads)
			{
				XPoint[] pagePoints = new XPoint[arrow.Length];
				for (int k = 0; k < pagePoints.Length; k++)
				{
					pagePoints[k] = this.ToPagePoint(arrow[k], unit, scale);
				}
				graphics.DrawPolygon(brush, pagePoints, XFillMode.Winding);
			}
			if (this.text == null)
			{
				return;
			}
			Point3D anchor = new Point3D(this.textPosition.X, this.textPosition.Y + AngleDimension.arcOffset * CurveMath.Unit, 0.0);
			XPoint position = this.ToPagePoint(anchor.X, anchor.Y, unit, scale);
			XFont font = null;
			if (this.useDefaultFont)
			{
				font = this.CreateFont(this.ScaleFactor);
			}
			else
			{
				XFontStyleEx style = XFontStyleEx.Regular;
				if (this.bold)
				{
					style |= XFontStyleEx.Bold;
				}
				if (this.italic)
				{
					style |= XFontStyleEx.Italic;
				}
				// A custom font's size is given in millimetres, so the printed text keeps the
				// world size of fontSize.
				font = new XFont(this.fontFamily, (double)XUnit.FromMillimeter(this.fontSize), style);
			}
			XSize size = graphics.MeasureString(this.text, font);
			graphics.Save();
			graphics.TranslateTransform(position.X, position.Y);
			graphics.DrawString(this.text, font, brush, -size.Width / 2.0, -base.ToPoints(AngleDimension.arcOffset * CurveMath.Unit, unit));
			graphics.Restore();
		}

		/// <summary>
		/// Reflects the label across the mirror line. In place, the points, underline and text
		/// position are reflected and this label is returned; otherwise a clone is emptied, filled
		/// with the reflected points and committed.
		/// </summary>
		public override Shape2 Duplicate(Line2 mirror, bool inPlace)
		{
			if (inPlace)
			{
				for (int i = 0; i < this.Points2().Count; i++)
				{
					this.Points2()[i] = mirror.Reflect(this.Points2()[i]);
				}
				this.underlineStart = mirror.Reflect(this.underlineStart);
				this.underlineEnd = mirror.Reflect(this.underlineEnd);
				this.textPosition = mirror.Reflect(this.textPosition);
				this.OnChanged(EventArgs.Empty);
				return this;
			}
			this.OnRendered();
			TextLabel copy = (TextLabel)this.Clone();
			copy.Reset();
			foreach (Point3D point in this.Points2())
			{
				copy.AddPoint(mirror.Reflect(point));
			}
			copy.underlineStart = mirror.Reflect(this.underlineStart);
			copy.underlineEnd = mirror.Reflect(this.underlineEnd);
			copy.textPosition = mirror.Reflect(this.textPosition);
			copy.Commit();
			this.OnChanged(EventArgs.Empty);
			return copy;
		}

		/// <summary>
		/// Empty, as is Flush; the ContainerNode batch calls below do nothing further for this
		/// label.
		/// </summary>
		public void Touch()
		{
		}

		public void Flush()
		{
		}

		public static double DefaultScale = 1;

		// The tree node's batch slots: updates held, then a refresh once the batch ends.

		void ContainerNode.BeginBatch() { this.Touch(); }

		void ContainerNode.RefreshSelection() { this.Flush(); }
	}
}
