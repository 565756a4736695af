/*
 * A leader-style annotation: a polyline of points with a filled arrowhead at the first point, an
 * underline, and a text label at textPosition, optionally bound to a source item (circle, arc or
 * line) whose measured value can fill the text. Attaching a source clones a snapshot and
 * subscribes to the source layer's replaced, removing and sorted events, so the annotation follows
 * edits of the source or removes itself when the source leaves. UpdateLayout snaps the first point
 * onto the source and calls RebuildMeshes, which recreates the point, underline and arrow meshes
 * and the bounds. Refresh2 draws the label through a text layer that UpdateTextLayer recreates
 * when zoom or font settings change. GetValue/TryUpdate expose eight editable properties,
 * OnSave/OnLoadProperty persist by string keys (the source as an id resolved later in Refresh),
 * and RenderFallback draws the same geometry onto PdfSharp graphics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TORVITRO;
using PdfSharp.Drawing;

namespace Geometry
{
	public class LabeledDimension : DrawingItem, IEntityContainer
	{
		/// <summary>
		/// When true, UpdateLayout overwrites text with the source's measured value formatted with
		/// valueFormat.
		/// </summary>
		private bool autoText = false;

		private DrawingItem source = null;

		/// <summary>
		/// Clone of source taken at the last sync; OnSourceReplaced compares it with the live
		/// source to tell a move from a reshape, then refreshes it.
		/// </summary>
		private DrawingItem sourceSnapshot = null;

		private string text;

		private string valueFormat;

		/// <summary>
		/// World-space label anchor; the text is drawn horizontally centred on it and raised by a
		/// multiple of MarkerSize.
		/// </summary>
		private Point3D textPosition = default(Point3D);

		private TextLayer textLayer = null;

		/// <summary>
		/// Arrowhead triangles kept for PDF output; BuildArrow appends, UpdateLayout clears them
		/// before each rebuild.
		/// </summary>
		private List<XPoint[]> arrowPolygons = null;

		/// <summary>
		/// Layer whose handlers this item registered with; null means not yet subscribed, which
		/// Refresh uses to subscribe again.
		/// </summary>
		private ShapeGroup2 sourceGroup = null;

		private double fontSize;

		private Rect textSize = default(Rect);

		private Rect textBounds = default(Rect);

		/// <summary>
		/// Set once a text drag in Offset has begun so later moves keep dragging the text; cleared
		/// by OnDeselected.
		/// </summary>
		private bool textMoved = false;

		private string fontName;

		private bool bold = false;

		private bool italic = false;

		private bool useDefaultFont;

		/// <summary>
		/// Forces UpdateTextLayer to recreate the text layer even when the zoom has not changed.
		/// </summary>
		private bool fontChanged = false;

		/// <summary>
		/// Source id read from a file; -1 means nothing pending. Refresh resolves it once the item
		/// has a layer.
		/// </summary>
		private int pendingSourceId;

		private ResourceHandle underlineMesh = default(ResourceHandle);

		private ResourceHandle arrowMesh = default(ResourceHandle);

		private Point3D underlineStart = default(Point3D);

		private Point3D underlineEnd = default(Point3D);

		private bool dragStarted = false;

		/// <summary>
		/// True only for a freshly created item; Finish then places the text at the last point.
		/// Copying and loading clear it.
		/// </summary>
		private bool isNew = false;


		/// <summary>
		/// Returns the attached source item, or null when none is attached.
		/// </summary>
		public DrawingItem NeedsRedraw
		{
			get
			{
				return source;
			}
		}


		/// <summary>
		/// Unlike SetSource this replaces an existing source; null is ignored, and a source without
		/// a layer is stored but not subscribed.
		/// </summary>
		public DrawingItem Source
		{
			set
			{
				if (value != null)
				{
					this.source = value;
					this.sourceSnapshot = (DrawingItem)value.Clone();
					this.SubscribeTo(value);
				}
			}
		}


		public bool UseMeasuredValue
		{
			set
			{
				this.autoText = value;
			}
		}


		public string Text
		{
			set
			{
				this.text = value;
			}
		}


		/// <summary>
		/// Stores the format string that autoText uses when turning the measured value into text.
		/// </summary>
		public string Name
		{
			set
			{
				this.valueFormat = value;
			}
		}


		/// <summary>
		/// Font and size defaults come from settings; text starts as "Symbol", which BuildUnderline
		/// treats as having no underline.
		/// </summary>
		public LabeledDimension(string name, VertexBufferManager manager, bool initialize = true) : base(name, manager, initialize)
		{
			this.Index = manager.Context.NewItemIndex();
			this.Style = ElementKind.Label;
			this.IsClosed = true;
			if (this.Label == "SymbolText")
			{
				this.Label = SplineShape.SelectString(Localizer.Creator.GetText("SymbolText"), "SymbolText", ModelBase.NextNumber().ToString(), 315, 320);
			}
			this.IsClosed = false;
			this.arrowPolygons = new List<XPoint[]>();
			this.text = "Symbol";
			this.pendingSourceId = -1;
			this.useDefaultFont = true;
			this.fontName = SettingsStore2.FieldAccessor.GetString("DefaultSymbolStyle", "Arial");
			this.fontSize = SettingsStore2.FieldAccessor.GetDouble("DefaultSymbolStyleSize", 2.5);
			this.bold = SettingsStore2.FieldAccessor.GetBool("DefaultSymbolStyleBold", false);
			this.italic = SettingsStore2.FieldAccessor.GetBool("DefaultSymbolStyleItalic", false);
			this.isNew = true;
			text = "Symbol";
			valueFormat = "SymbolText";
		}


		/// <summary>
		/// Copies state into a new instance; meshes and the text layer are not copied, and
		/// SetSource only attaches a source that has a layer.
		/// </summary>
		protected override object CreateInstance(bool initialize = true)
		{
			LabeledDimension copy;
			copy = new LabeledDimension("SymbolText", Context, initialize);
			copy.autoText = this.autoText;
			copy.SetSource(source);
			copy.text = this.text;
			copy.valueFormat = this.valueFormat;
			copy.textPosition = this.textPosition;
			copy.fontSize = this.fontSize;
			copy.textBounds = this.textBounds;
			copy.textMoved = this.textMoved;
			copy.fontName = this.fontName;
			copy.bold = this.bold;
			copy.italic = this.italic;
			copy.useDefaultFont = this.useDefaultFont;
			copy.fontChanged = this.fontChanged;
			copy.pendingSourceId = this.pendingSourceId;
			copy.isNew = this.isNew;
			return copy;
		}


		/// <summary>
		/// SetSource keeps this item's existing source if it has one. isNew is cleared so a later
		/// Finish does not move the text.
		/// </summary>
		protected override void CopyExtras(DrawingItem item)
		{
			if (!(item is LabeledDimension))
			{
				return;
			}
			LabeledDimension other = (LabeledDimension)item;
			autoText = other.autoText;
			this.SetSource(other.source);
			text = other.text;
			valueFormat = other.valueFormat;
			textPosition = other.textPosition;
			fontSize = other.fontSize;
			textBounds = other.textBounds;
			textMoved = other.textMoved;
			fontName = other.fontName;
			bold = other.bold;
			italic = other.italic;
			useDefaultFont = other.useDefaultFont;
			fontChanged = other.fontChanged;
			pendingSourceId = other.pendingSourceId;
			isNew = false;
		}


		/// <summary>
		/// The three meshes owned by this item are released before the base disposal.
		/// </summary>
		public override void Dispose()
		{
			Context.RemoveMesh(Layers);
			Context.RemoveMesh(underlineMesh);
			Context.RemoveMesh(arrowMesh);
			base.Dispose();
		}


		public override VertexBufferManager Document
		{
			get
			{
				return base.Document;
			}
			set
			{
				// Text layers measure in screen units, so the font size is scaled by the current
				// zoom; the layer stays hidden until Refresh2 draws.
				textLayer = value.Context.CreateTextLayer(fontName, fontSize * Zoom, italic, bold);
				textLayer.SetIsVisible(false);
				base.Document = value;
			}
		}


		public override void Bind(VertexBufferManager manager, BufferManager buffers)
		{
			base.Bind(manager, buffers);
			// Releases the previous text layer before replacing it so it is not left with the
			// context.
			if (textLayer != null)
			{
				manager.Context.ReleaseTextLayer(textLayer);
			}
			textLayer = manager.Context.CreateTextLayer(fontName, fontSize * Zoom, italic, bold);
			textLayer.SetIsVisible(false);
		}


		protected override DrawingItem CreateEmpty()
		{
			return new LabeledDimension("SymbolText", Context, true);
		}


		/// <summary>
		/// Fewer than two points fails, as the arrow needs a tip and a direction point. Refresh can
		/// resolve a pending source before the text is placed.
		/// </summary>
		public override bool Finish()
		{
			if (Points.Count <= 1)
			{
				return false;
			}
			base.Finish();
			this.Refresh();
			if (isNew)
			{
				textPosition = Points.LastPoint();
			}
			return true;
		}


		/// <summary>
		/// Only the first source is kept; later calls just add subscriptions on the given item's
		/// layer. Items without a layer are ignored.
		/// </summary>
		public void SetSource(DrawingItem item)
		{
			if (item == null || item.Layer == null)
			{
				return;
			}
			if (source == null)
			{
				source = item;
				sourceSnapshot = (DrawingItem)source.Clone();
			}
			this.SubscribeTo(item);
		}


		private void SubscribeTo(DrawingItem item)
		{
			if (item == null || item.Layer == null)
			{
				return;
			}
			sourceGroup = item.Layer;
			item.Layer.AddItemReplacedHandler(new ChangeHandler(this.OnSourceReplaced));
			item.Layer.AddItemRemovingHandler(new ChangeHandler(this.OnSourceRemoving));
			item.Layer.AddItemSortedHandler(new ChangeHandler(this.OnSourcesSorted));
		}


		private void Unsubscribe()
		{
			if (sourceGroup == null)
			{
				return;
			}
			sourceGroup.RemoveItemReplacedHandler(new ChangeHandler(this.OnSourceReplaced));
			sourceGroup.RemoveItemRemovingHandler(new ChangeHandler(this.OnSourceRemoving));
			sourceGroup.RemoveItemSortedHandler(new ChangeHandler(this.OnSourcesSorted));
		}


		/// <summary>
		/// If the source is among the sorted elements, the annotation detaches and removes itself
		/// from its layer.
		/// </summary>
		private void OnSourcesSorted(object sender, ArcEventArgs e)
		{
			foreach (DrawingItem item in e.GetElements())
			{
				if (item == source)
				{
					this.Unsubscribe();
					if (this.Layer != null)
					{
						this.Layer.RemoveItem(this);
					}
				}
			}
		}


		/// <summary>
		/// Same self-removal as for sorting, but only when the removed element is the source.
		/// </summary>
		private void OnSourceRemoving(object sender, ArcEventArgs e)
		{
			if (e.GetElement() != source)
			{
				return;
			}
			this.Unsubscribe();
			if (this.Layer != null)
			{
				this.Layer.RemoveItem(this);
			}
		}


		/// <summary>
		/// Circle case: if the centre moved, the whole annotation is shifted by the same vector,
		/// e.g. snapshot centre (10,0) and new centre (12,3) give delta (-2,-3), and subtracting it
		/// moves every point by (+2,+3); otherwise the first point is re-snapped to the nearer
		/// intersection of the circle with the line from the centre. Line case: when both endpoints
		/// changed it shifts by the change of the line's centre, else it projects the first point
		/// onto the line.
		/// </summary>
		private void OnSourceReplaced(object sender, ArcEventArgs e)
		{
			if (e.GetElement() != source)
			{
				return;
			}
			if (source.Transform == ElementKind.Circle)
			{
				if (source.Points[0] != sourceSnapshot.Points[0])
				{
					var delta = new Point3D(sourceSnapshot.Points[0].X - source.Points[0].X, sourceSnapshot.Points[0].Y - source.Points[0].Y, 0.0);
					textPosition = new Point3D(textPosition.X - delta.X, textPosition.Y - delta.Y, 0.0);
					underlineStart = new Point3D(underlineStart.X - delta.X, underlineStart.Y - delta.Y, 0.0);
					underlineEnd = new Point3D(underlineEnd.X - delta.X, underlineEnd.Y - delta.Y, 0.0);
					for (int i = 0; i < Points.Count; i++)
					{
						Points[i] = new Point3D(Points[i].X - delta.X, Points[i].Y - delta.Y, 0.0);
					}
				}
				else
				{
					Point3D[] hits = new Line2(source.Points[0], Points.FirstPoint()).IntersectCircle(source.Points[0], ((CircleShape)source).Radius);
					Points[0] = VectorMath.Distance(Points[0], hits[0]) < VectorMath.Distance(Points[0], hits[1]) ? hits[0] : hits[1];
				}
				sourceSnapshot = (DrawingItem)source.Clone();
			}
			else if (source.Transform == ElementKind.Line)
			{
				LineItem current = (LineItem)source;
				LineItem previous = (LineItem)sourceSnapshot;
				if (current.Points[0] != previous.Points[0] && current.Points[1] != previous.Points[1])
				{
					var delta = new Point3D(previous.Center.X - current.Center.X, previous.Center.Y - current.Center.Y, 0.0);
					textPosition = new Point3D(textPosition.X - delta.X, textPosition.Y - delta.Y, 0.0);
					underlineStart = new Point3D(underlineStart.X - delta.X, underlineStart.Y - delta.Y, 0.0);
					underlineEnd = new Point3D(underlineEnd.X - delta.X, underlineEnd.Y - delta.Y, 0.0);
					for (int i = 0; i < Points.Count; i++)
					{
						Points[i] = new Point3D(Points[i].X - delta.X, Points[i].Y - delta.Y, 0.0);
					}
				}
				else
				{
					Points[0] = new Line2(source.Points[0], source.Points[1]).ProjectPoint(Points[0]);
				}
				sourceSnapshot = (DrawingItem)source.Clone();
			}
			// Clearing the handles makes OnChildrenChanged rebuild the markers instead of
			// returning on an unchanged zoom.
			Handles.Clear();
			this.OnChildrenChanged();
			this.UpdateLayout();
		}


		/// <summary>
		/// Indices 0 to 7 are shared by GetName, GetValue and TryUpdate and must stay aligned.
		/// </summary>
		public override int GetCount()
		{
			return 8;
		}


		public override string GetName(int index)
		{
			switch (index)
			{
				case 0:
					return Localizer.Creator.GetText("AutoText");
				case 1:
					return Localizer.Creator.GetText("TextFormat");
				case 2:
					return Localizer.Creator.GetText("Text");
				case 3:
					return Localizer.Creator.GetText("UseDefaultFont");
				case 4:
					return Localizer.Creator.GetText("Font");
				case 5:
					return Localizer.Creator.GetText("FontSize");
				case 6:
					return Localizer.Creator.GetText("Bold");
				case 7:
					return Localizer.Creator.GetText("Italic");
			}
			return null;
		}


		public override object GetValue(int index)
		{
			switch (index)
			{
				case 0:
					return autoText;
				case 1:
					return valueFormat;
				case 2:
					return text;
				case 3:
					return useDefaultFont;
				case 4:
					// Slot 0 starts null, which the default string comparer sorts first; after
					// sorting it is overwritten with the current font. E.g. families {Verdana,
					// Arial} give [null, Verdana, Arial], sorted [null, Arial, Verdana], returned
					// as [fontName, Arial, Verdana].
					string[] fonts = new string[Fonts.SystemFontFamilies.Count + 1];
					int n = 1;
					foreach (FontFamily family in Fonts.SystemFontFamilies)
					{
						fonts[n++] = family.Source;
					}
					List<string> sorted = new List<string>(fonts);
					sorted.Sort();
					n = 0;
					foreach (string font in sorted)
					{
						fonts[n++] = font;
					}
					fonts[0] = fontName;
					return fonts;
				case 5:
					return fontSize;
				case 6:
					return bold;
				case 7:
					return italic;
			}
			return null;
		}


		/// <summary>
		/// Cases 0 and 3 relayout and return false; every other index falls through to a relayout,
		/// a context invalidate when a matrix exists, and returns true.
		/// </summary>
		public override bool TryUpdate(int index, object value)
		{
			switch (index)
			{
				case 0:
					autoText = (bool)value;
					this.UpdateLayout();
					return false;
				case 1:
					valueFormat = (string)value;
					break;
				case 2:
					text = (string)value;
					break;
				case 3:
					useDefaultFont = (bool)value;
					fontChanged = true;
					this.UpdateLayout();
					return false;
				case 4:
					// Reads element 0, the slot where GetValue puts the current font.
					string selected = ((Array)value).GetValue(0) as string;
					if (fontName != selected)
					{
						fontName = selected;
						fontChanged = true;
					}
					break;
				case 5:
					// The absolute value is taken, so -3 becomes 3; zero or an unconvertible value
					// (converted to 0.0) leaves the size unchanged.
					double size = Math.Abs(ValueConverter2.ToDouble(value, 0.0));
					if (size > 0.0 && size != fontSize)
					{
						fontSize = size;
						fontChanged = true;
					}
					break;
				case 6:
					bold = (bool)value;
					fontChanged = true;
					break;
				case 7:
					italic = (bool)value;
					fontChanged = true;
					break;
			}
			this.UpdateLayout();
			if (Context != null && HasMatrix)
			{
				Context.Context.Invalidate();
			}
			return true;
		}


		/// <summary>
		/// Marks the font as changed so the next UpdateTextLayer recreates the text layer, then
		/// relayouts.
		/// </summary>
		public void get_Tag()
		{
			fontChanged = true;
			this.UpdateLayout();
		}


		/// <summary>
		/// On the first refresh after loading, the stored id is resolved; if no item is found
		/// SetSource ignores the null and the id is still cleared. That path rebuilds meshes
		/// directly without UpdateLayout's snapping.
		/// </summary>
		protected override void Refresh()
		{
			if (pendingSourceId != -1 && this.Layer != null)
			{
				this.SetSource(this.Layer.FindItemById(pendingSourceId, true));
				pendingSourceId = -1;
				fontChanged = true;
				isNew = false;
				this.UpdateTextLayer();
				this.RebuildMeshes();
				return;
			}
			if (sourceGroup == null)
			{
				this.SubscribeTo(source);
			}
			this.UpdateTextLayer();
			this.UpdateLayout();
		}


		/// <summary>
		/// Without a matrix the base layout is used. With a source, the first point is snapped onto
		/// it: for a circle radius 5 and format "0.0", autoText gives "10.0" (the diameter) and the
		/// point moves to the nearer of the two intersections of the circle with the line from the
		/// centre through the point. With no intersection the point is left where it is.
		/// </summary>
		protected override void UpdateLayout()
		{
			if (!HasMatrix)
			{
				base.UpdateLayout();
				return;
			}
			arrowPolygons.Clear();
			if (source != null)
			{
				if (source.Transform == ElementKind.Circle)
				{
					if (autoText)
					{
						text = (((CircleShape)source).Radius * 2.0).ToString(valueFormat);
					}
					Point3D[] circleHits = new Line2(((CircleShape)source).Center, Points.FirstPoint()).IntersectCircle(((CircleShape)source).Center, ((CircleShape)source).Radius);
					if (circleHits.Length == 2)
					{
						Points[0] = VectorMath.Distance(Points.FirstPoint(), circleHits[0]) < VectorMath.Distance(Points.FirstPoint(), circleHits[1]) ? circleHits[0] : circleHits[1];
					}
					else if (circleHits.Length == 1)
					{
						Points[0] = circleHits[0];
					}
				}
				else if (source.Transform == ElementKind.Arc)
				{
					if (autoText)
					{
						text = ((ArcItem)source).Angle.ToString(valueFormat);
					}
					// Uses the arc's Center and Angle for the intersection in the same way as the
					// circle branch.
					Point3D[] arcHits = new Line2(((ArcItem)source).Center, Points.FirstPoint()).IntersectCircle(((ArcItem)source).Center, ((ArcItem)source).Angle);
					if (arcHits.Length == 2)
					{
						Points[0] = VectorMath.Distance(Points.FirstPoint(), arcHits[0]) < VectorMath.Distance(Points.FirstPoint(), arcHits[1]) ? arcHits[0] : arcHits[1];
					}
					else if (arcHits.Length == 1)
					{
						Points[0] = arcHits[0];
					}
				}
				else if (source.Transform == ElementKind.Line)
				{
					if (autoText)
					{
						text = ((LineItem)source).Rotation.ToString(valueFormat);
					}
					// For a line the first point is projected onto the line through the source's
					// first two points, and autoText uses its Rotation.
					Points[0] = new Line2(source.Points[0], source.Points[1]).ProjectPoint(Points.FirstPoint());
				}
			}
			this.RebuildMeshes();
			base.UpdateLayout();
		}


		/// <summary>
		/// Each mesh is removed before being recreated. The arrow mesh is only rebuilt when there
		/// are at least two points, pointing from Points[1] to the tip at Points[0]. The final
		/// ComputeBounds leaves textBounds in the form HitTest uses.
		/// </summary>
		private void RebuildMeshes()
		{
			Context.RemoveMesh(Layers);
			Layers = Context.CreatePointMesh(Points.Count, Context.Context.NextMeshId(), false);
			Context.SetVertexData<ColoredVertex>(Layers, this.BuildPointVertices());
			Context.RemoveMesh(underlineMesh);
			underlineMesh = Context.CreatePointMesh(2, Context.Context.NextMeshId(), false);
			Context.SetVertexData<ColoredVertex>(underlineMesh, this.BuildUnderline());
			if (Points.Count > 1)
			{
				Context.RemoveMesh(arrowMesh);
				arrowMesh = Context.CreatePointMesh(6, Context.Context.NextMeshId(), false);
				Context.SetVertexData<ColoredVertex>(arrowMesh, this.BuildArrow(Points[0], Points[1]));
			}
			this.ComputeBounds();
		}


		/// <summary>
		/// Also recomputes bounds and clears IsDirty, as RebuildMeshes builds this first.
		/// </summary>
		private ColoredVertex[] BuildPointVertices()
		{
			this.ComputeBounds();
			IsDirty = false;
			int count = Points.Count;
			ColoredVertex[] vertices = new ColoredVertex[count];
			for (var i = 0; i < Points.Count; i++)
			{
				vertices[i] = new ColoredVertex(Points[i], CurrentColor);
			}
			return vertices;
		}


		/// <summary>
		/// If handles exist, they are kept at the same zoom; on a zoom change they are cleared and
		/// this recurses once to rebuild them with the new spacing. Spacing is 2.5 default marker
		/// sizes in world units, e.g. zoom 2 and size 8 give 10. Each marker is tagged with its
		/// point index, which OnPointChanged reads back.
		/// </summary>
		protected override void OnChildrenChanged()
		{
			if (Handles.Count != 0)
			{
				if (Zoom == Context.Context.Viewport().GetZoom())
				{
					return;
				}
				Zoom = Context.Context.Viewport().GetZoom();
				Handles.Clear();
				this.OnChildrenChanged();
				return;
			}
			double markerSpacing = 1.0 / Zoom * RingMarker.DefaultSize() * 2.5;
			var point = Points.FirstPoint();
			var marker = new RingMarker(point, Context);
			marker.Tag(0);
			Handles.Add(marker);
			// The first and last points always get a handle; in between, a point gets one only if
			// it is at least markerSpacing away from the last point that got one.
			for (var i = 0; i < Points.Count - 1; i++)
			{
				if (VectorMath.Distance(Points[i], point) >= markerSpacing)
				{
					marker = new RingMarker(Points[i], Context);
					marker.Tag(i);
					Handles.Add(marker);
					point = Points[i];
				}
			}
			marker = new RingMarker(Points.LastPoint(), Context);
			marker.Tag(Points.Count - 1);
			Handles.Add(marker);
		}


		/// <summary>
		/// The base lies 3 MarkerSize from the tip toward the second point and its corners are
		/// MarkerSize to either side at right angles. A copy in XPoint form goes into arrowPolygons
		/// for RenderFallback.
		/// </summary>
		private ColoredVertex[] BuildArrow(Point3D tip, Point3D toward)
		{
			var length = 3.0 * Tolerances.MarkerSize;
			var angle = VectorMath.Angle(tip, toward);
			var basePoint = VectorMath.PointTowards(tip, toward, length);
			this.arrowPolygons.Add(new XPoint[]
			{
				this.ToXPoint(tip),
				this.ToXPoint(VectorMath.Polar(basePoint, angle + 90.0, Tolerances.MarkerSize)),
				this.ToXPoint(VectorMath.Polar(basePoint, angle - 90.0, Tolerances.MarkerSize))
			});
			return new ColoredVertex[]
			{
				new ColoredVertex(tip, CurrentColor),
				new ColoredVertex(VectorMath.Polar(basePoint, angle + 90.0, Tolerances.MarkerSize), CurrentColor),
				new ColoredVertex(VectorMath.Polar(basePoint, angle - 90.0, Tolerances.MarkerSize), CurrentColor)
			};
		}


		private ColoredVertex[] BuildUnderline()
		{
			// The default "Symbol" text gets a zero-length underline at the origin.
			if (text == "Symbol")
			{
				underlineStart = default(Point3D);
				underlineEnd = default(Point3D);
				return new ColoredVertex[]
				{
					new ColoredVertex(underlineStart, CurrentColor),
					new ColoredVertex(underlineEnd, CurrentColor)
				};
			}
			// The text box, scaled to world units, is centred on textPosition with its bottom edge
			// one MarkerSize above it; the underline is then lowered back by MarkerSize and
			// stretched to reach the last point's X. E.g. textPosition (20,5), MarkerSize 1, text
			// 6 by 2, last point (10,5): box x 17..23, underline from (10,5) to (23,5).
			var anchor = new Point3D(textPosition.X, textPosition.Y + Tolerances.MarkerSize, 0.0);
			var matrix = Matrix.Identity;
			textBounds = this.textLayer.MeasureText(this.text);
			textBounds.Scale(1.0 / Context.Context.Viewport().GetZoom(), 1.0 / Context.Context.Viewport().GetZoom());
			matrix.Translate(-textBounds.Width / 2.0, -textBounds.Height);
			matrix.Translate(anchor.X, anchor.Y);
			textBounds.Transform(matrix);
			underlineStart = PointMath.ToPoint3D(textBounds.BottomLeft);
			underlineEnd = PointMath.ToPoint3D(textBounds.BottomRight);
			underlineStart = new Point3D(Math.Min(underlineStart.X, Points.LastPoint().X), underlineStart.Y - Tolerances.MarkerSize, 0.0);
			underlineEnd = new Point3D(Math.Max(underlineEnd.X, Points.LastPoint().X), underlineEnd.Y - Tolerances.MarkerSize, 0.0);
			return new ColoredVertex[]
			{
				new ColoredVertex(underlineStart, CurrentColor),
				new ColoredVertex(underlineEnd, CurrentColor)
			};
		}


		/// <summary>
		/// Bounds are the box of all points, inflated by the pick tolerance when flat in either
		/// direction, united with the text box. With no points the width is negative, the Rect
		/// constructor throws and the catch leaves Bounds as it was.
		/// </summary>
		protected override void ComputeBounds()
		{
			if (textLayer == null)
			{
				return;
			}
			var anchor = new Point3D(textPosition.X, textPosition.Y + LinearDimension.DefaultScale * Tolerances.MarkerSize, 0.0);
			var matrix = Matrix.Identity;
			textBounds = textLayer.MeasureText(text);
			textBounds.Scale(1.0 / Zoom, 1.0 / Zoom);
			// Unlike BuildUnderline, the text box's top edge sits at the anchor here.
			matrix.Translate(-textBounds.Width / 2.0, 0.0);
			matrix.Translate(anchor.X, anchor.Y);
			textBounds.Transform(matrix);
			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;
			foreach (Point3D point in Points)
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
			try
			{
				Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
				if (Bounds.Width == 0.0 || Bounds.Height == 0.0)
				{
					Bounds.Inflate(Context.Context.Viewport().PickTolerance(), Context.Context.Viewport().PickTolerance());
				}
				Bounds.Union(textBounds);
			}
			catch
			{
			}
			CachedBounds = Rect.Empty;
			this.ComputeBounds3();
		}


		/// <summary>
		/// A single open stroke made of a copy of the points.
		/// </summary>
		public override List<PointList> GetStrokes()
		{
			List<PointList> list;
			list = new List<PointList>();
			list.Add(Points.Copy());
			return list;
		}


		/// <summary>
		/// Skips the rebuild when zoom, font settings and an existing layer all still match. The
		/// default-font path uses CreateBrush instead of the stored font settings.
		/// </summary>
		private void UpdateTextLayer()
		{
			if (Zoom == Context.Context.Viewport().GetZoom() && !fontChanged && textLayer != null)
			{
				return;
			}
			Zoom = Context.Context.Viewport().GetZoom();
			if (textLayer != null)
			{
				Context.Context.ReleaseTextLayer(textLayer);
			}
			if (useDefaultFont)
			{
				textLayer = this.CreateBrush(Zoom);
			}
			else
			{
				textLayer = Context.Context.CreateTextLayer(fontName, fontSize * Zoom, italic, bold);
			}
			this.ComputeBounds();
			fontChanged = false;
		}


		public override void Refresh2()
		{
			// Nothing is drawn until a loaded source id has been resolved by Refresh.
			if (pendingSourceId != -1)
			{
				return;
			}
			this.UpdateTextLayer();
			textLayer.SetIsVisible(false);
			Context.SetIndexRange(Layers, Index);
			Context.WriteIndexPair(arrowMesh, Context.Context.TrianglePrimitive(), 0, 1);
			Context.WriteIndexPair(underlineMesh, Context.Context.LinePrimitive(), 0, 1);
			var anchor = new Point3D(textPosition.X, textPosition.Y + LinearDimension.DefaultScale * Tolerances.MarkerSize, 0.0);
			var point = Context.Context.Viewport().ToScreen(anchor.X, anchor.Y);
			var matrix = Matrix3D.Identity;
			matrix.Translate(new Vector3D(point.X, point.Y, 0.0));
			textSize = textLayer.MeasureText(text);
			textLayer.SetTransform(matrix);
			// Offsets centre the text horizontally on the anchor's screen point and put its bottom
			// edge at the anchor.
			textLayer.DrawTextCore(text, CurrentColor, -textSize.Width / 2.0, -textSize.Height);
		}


		/// <summary>
		/// Hits the text box, any vertex within BaseScale, or a segment. The segment test compares
		/// the segment length with the sum of distances to its ends, e.g. segment (0,0)-(10,0) and
		/// point (5,1) give 10 against 10.198, a gap of 0.198 that must be below BaseScale/10.
		/// </summary>
		public override bool HitTest(Point3D point)
		{
			if (VectorMath.Contains(textBounds, point))
			{
				return true;
			}
			if (Points.Count > 0)
			{
				Point3D previous = Points.FirstPoint();
				if (VectorMath.Distance(previous, point) < BaseScale)
				{
					return true;
				}
				Point3D current;
				for (var i = 1; i < Points.Count; i++)
				{
					current = Points[i];
					if (VectorMath.Distance(current, point) < BaseScale)
					{
						return true;
					}
					if (Math.Abs(VectorMath.Distance(previous, current) - (VectorMath.Distance(point, previous) + VectorMath.Distance(point, current))) < BaseScale / 10.0)
					{
						return true;
					}
					previous = current;
				}
			}
			return false;
		}


		public override void OnDeselected()
		{
			this.textMoved = false;
			this.dragStarted = false;
		}


		/// <summary>
		/// index is a handle index; the handle's tag gives the point index. Moving the last point
		/// projects the text onto the horizontal line through it, so the text keeps its X and takes
		/// the point's Y.
		/// </summary>
		public override void OnPointChanged(int index, Point3D delta)
		{
			base.OnPointChanged(index, delta);
			int pointIndex = (int)Handles[index].Tag();
			Point3D point = Points[pointIndex];
			point.X = point.X + delta.X;
			point.Y = point.Y + delta.Y;
			Points[pointIndex] = point;
			Handles[index].MoveTo(point);
			if (pointIndex == Points.Count - 1)
			{
				Line2 line = new Line2(Points.LastPoint(), new Point3D(this.textPosition.X + 10.0, Points.LastPoint().Y, 0.0));
				this.textPosition = line.ProjectPoint(this.textPosition);
			}
			this.UpdateLayout();
		}


		/// <summary>
		/// Here index is a point index, so the matching handle is looked up by its tag.
		/// </summary>
		protected override void OnPointMoved(int index, Point3D position)
		{
			Points[index] = position;
			for (int i = 0; i < Handles.Count; i++)
			{
				if ((int)Handles[i].Tag() == index)
				{
					Handles[i].MoveTo(position);
					break;
				}
			}
			if (index == Points.Count - 1)
			{
				Line2 line;
				line = new Line2(Points.LastPoint(), new Point3D(textPosition.X + 10.0, Points.LastPoint().Y, 0.0));
				// The line passes through the moved last point, so projecting that same position
				// puts the text exactly on it.
				textPosition = line.ProjectPoint(position);
			}
			this.UpdateLayout();
			base.OnPointMoved(index, position);
		}


		/// <summary>
		/// Positions of all handles except the one at index, building the handles first if there
		/// are none.
		/// </summary>
		public override List<Point3D> GetPoints(int index)
		{
			if (Handles.Count == 0)
			{
				this.OnChildrenChanged();
			}
			var list = new List<Point3D>();
			int handleIndex = 0;
			foreach (RingMarker marker in Handles)
			{
				if (handleIndex != index)
				{
					list.Add(marker.Position());
				}
				handleIndex++;
			}
			return list;
		}


		public override void Offset(Point3D delta, Point3D position)
		{
			// A press inside the cached bounds, or a drag already under way, drags only the text,
			// and only once it started on the text box. The text is projected onto the line
			// through the last point and a point 10 units to the right of the text. Otherwise the
			// whole item moves and the text is shifted by the same delta.
			if (VectorMath.Contains(CachedBounds, position) || dragStarted)
			{
				dragStarted = true;
				if (!textMoved && !VectorMath.Contains(textBounds, position))
				{
					return;
				}
				Line2 line = new Line2(Points.LastPoint(), new Point3D(textPosition.X + 10.0, textPosition.Y, 0.0));
				textPosition = line.ProjectPoint(position);
				textMoved = true;
				CachedBounds = Rect.Empty;
				this.ComputeBounds();
				this.UpdateLayout();
				return;
			}
			textPosition = new Point3D(textPosition.X + delta.X, textPosition.Y + delta.Y, 0.0);
			base.Offset(delta, position);
		}


		/// <summary>
		/// Translates the points, text anchor and underline by delta, rebuilds meshes and handles,
		/// and always returns false.
		/// </summary>
		protected override bool CanAddPoint(Point3D delta)
		{
			textPosition = new Point3D(textPosition.X + delta.X, textPosition.Y + delta.Y, 0.0);
			underlineStart = new Point3D(underlineStart.X + delta.X, underlineStart.Y + delta.Y, 0.0);
			underlineEnd = new Point3D(underlineEnd.X + delta.X, underlineEnd.Y + delta.Y, 0.0);
			int pointIndex = 0;
			int count = Points.Count;
			while (pointIndex < count)
			{
				Point3D point3D = Points[pointIndex];
				var item = new Point3D(point3D.X + delta.X, point3D.Y + delta.Y, point3D.Z + delta.Z);
				Points[pointIndex] = item;
				pointIndex++;
			}
			this.IsDirty = false;
			this.NeedsUpdate = true;
			this.Bounds = Rect.Empty;
			this.Bounds3D = Rect3D.Empty;
			this.RebuildMeshes();
			Handles.Clear();
			this.OnChildrenChanged();
			return false;
		}


		/// <summary>
		/// Key names do not match the fields they fill, so this table must stay in step with
		/// OnSave. Unknown keys are ignored, and any key clears isNew.
		/// </summary>
		protected override void OnLoadProperty(BinaryReader reader, string key, DrawingDocument document)
		{
			switch (key)
			{
				case "TextPointArray":
					PathMath.ReadPoints(Points, reader);
					break;
				case "SymbolString":
					text = reader.ReadString();
					break;
				case "EndPoints":
					valueFormat = reader.ReadString();
					break;
				case "StartDirection":
					textPosition = BinaryHelper.ReadPoint3D(reader);
					break;
				case "Ref3D":
					// Kept as an id only; Refresh looks the item up once the layer is available.
					pendingSourceId = reader.ReadInt32();
					break;
				case "Ref":
					underlineStart = BinaryHelper.ReadPoint3D(reader);
					break;
				case "EndParameter":
					underlineEnd = BinaryHelper.ReadPoint3D(reader);
					break;
				case "StartParameter":
					fontSize = reader.ReadDouble();
					break;
				case "NormalVector":
					autoText = reader.ReadBoolean();
					break;
				case "FontName":
					fontName = reader.ReadString();
					break;
				case "StartDirectionChanged":
					bold = reader.ReadBoolean();
					break;
				case "TextReferenceBase":
					italic = reader.ReadBoolean();
					break;
				case "ObjectLayer":
					useDefaultFont = reader.ReadBoolean();
					break;
				case "NormalVectorRefBase":
					textBounds = BinaryHelper.ReadRect(reader);
					break;
			}
			this.isNew = false;
		}


		/// <summary>
		/// The point array is written first under its key. The source is written only when present,
		/// as its ZOrder, which Refresh later passes to FindItemById.
		/// </summary>
		protected override void OnSave(BinaryWriter writer)
		{
			writer.Write("TextPointArray");
			PathMath.WritePoints(Points, writer);
			if (source != null)
			{
				BinaryHelper.WriteId(writer, "Ref3D", source.ZOrder);
			}
			BinaryHelper.WriteString(writer, "SymbolString", this.text);
			BinaryHelper.WriteString(writer, "EndPoints", this.valueFormat);
			BinaryHelper.WritePoint3D(writer, "StartDirection", this.textPosition);
			BinaryHelper.WriteDouble(writer, "StartParameter", this.fontSize);
			BinaryHelper.WriteBool(writer, "NormalVector", this.autoText);
			BinaryHelper.WritePoint3D(writer, "Ref", this.underlineStart);
			BinaryHelper.WritePoint3D(writer, "EndParameter", this.underlineEnd);
			BinaryHelper.WriteString(writer, "FontName", this.fontName);
			BinaryHelper.WriteBool(writer, "StartDirectionChanged", this.bold);
			BinaryHelper.WriteBool(writer, "TextReferenceBase", this.italic);
			BinaryHelper.WriteBool(writer, "ObjectLayer", this.useDefaultFont);
			BinaryHelper.WriteRect(writer, "NormalVectorRefBase", this.textBounds);
		}


		/// <summary>
		/// Skips items outside the area. Strokes whose first and last page points match are drawn
		/// as an outline, others as separate segments.
		/// </summary>
		protected override void RenderFallback(XGraphics graphics, double lineWidth, GraphicsUnit unit, double scale, Rect area)
		{
			if (!area.IntersectsWith(Bounds))
			{
				return;
			}
			var pen = new XPen(XColor.FromArgb(StrokeColor.A, StrokeColor.R, StrokeColor.G, StrokeColor.B), lineWidth);
			var brush = new XSolidBrush(XColor.FromArgb(StrokeColor.A, StrokeColor.R, StrokeColor.G, StrokeColor.B));
			List<PointList> list = this.GetStrokes();
			if (list.Count > 0)
			{
				foreach (PointList stroke in list)
				{
					XPoint[] pagePoints = new XPoint[stroke.Count];
					int pointIndex = 0;
					foreach (Point3D point in stroke)
					{
						pagePoints[pointIndex++] = this.ToPageCoords(point.X, point.Y, unit, scale);
					}
					if (pagePoints[0] == pagePoints[pagePoints.Length - 1])
					{
						ChainSegment.DrawOutline(graphics, pen, pagePoints, 41, 58);
					}
					else
					{
						for (pointIndex = 0; pointIndex < pagePoints.Length - 1; pointIndex++)
						{
							graphics.DrawLine(pen, pagePoints[pointIndex], pagePoints[pointIndex + 1]);
						}
					}
				}
			}
			// The underline is drawn for any text except null and "SymbolText".
			if (text != null && text != "SymbolText")
			{
				graphics.DrawLine(pen, this.ToPagePoint(underlineStart, unit, scale), this.ToPagePoint(underlineEnd, unit, scale));
			}
			// Arrowheads come from the last UpdateLayout, converted to page coordinates and
			// filled.
			foreach (XPoint[] array2 in this.arrowPolygons)
			{
				var pagePolygon = new XPoint[array2.Length];
				int vertexIndex = 0;
				while (vertexIndex < pagePolygon.Length)
				{
					pagePolygon[vertexIndex] = this.ToPageOffset(array2[vertexIndex], unit, scale);
					vertexIndex++;
				}
				graphics.DrawPolygon(brush, pagePolygon, XFillMode.Winding);
			}
			if (text == null)
			{
				return;
			}
			var anchor = new Point3D(textPosition.X, textPosition.Y + LinearDimension.DefaultScale * Tolerances.MarkerSize, 0.0);
			var xpoint = this.ToPageCoords(anchor.X, anchor.Y, unit, scale);
			XFont xfont = null;
			// The default-font path uses CreateFont at the current zoom; otherwise fontSize is
			// treated as millimetres.
			if (useDefaultFont)
			{
				xfont = this.CreateFont(Zoom);
			}
			else
			{
				XFontStyleEx xfontStyle = XFontStyleEx.Regular;
				if (bold)
				{
					xfontStyle |= XFontStyleEx.Bold;
				}
				if (italic)
				{
					xfontStyle |= XFontStyleEx.Italic;
				}
				xfont = new XFont(fontName, PdfSharp.Drawing.XUnit.FromMillimeter(fontSize), xfontStyle);
			}
			XSize xsize = graphics.MeasureString(text, xfont);
			graphics.Save();
			graphics.TranslateTransform(xpoint.X, xpoint.Y);
			// Centres the text on the anchor and raises it by the same MarkerSize multiple used on
			// screen.
			graphics.DrawString(text, xfont, brush, (-xsize.Width) / 2.0, -this.ToPoints(LinearDimension.DefaultScale * Tolerances.MarkerSize, unit));
			graphics.Restore();
		}


		/// <summary>
		/// In place, the points, underline ends and text anchor are reflected. Otherwise a clone is
		/// reset, refilled with reflected points and finished, which succeeds only with at least
		/// two points.
		/// </summary>
		public override DrawingItem Transformed(Line2 mirror, bool inPlace)
		{
			if (inPlace)
			{
				for (int i = 0; i < Points.Count; i++)
				{
					Points[i] = mirror.ReflectPoint(Points[i]);
				}
				this.underlineStart = mirror.ReflectPoint(this.underlineStart);
				this.underlineEnd = mirror.ReflectPoint(this.underlineEnd);
				this.textPosition = mirror.ReflectPoint(this.textPosition);
				this.OnChanged(EventArgs.Empty);
				return this;
			}
			this.OnInvalidated();
			LabeledDimension copy = (LabeledDimension)this.Clone();
			copy.Reset();
			foreach (Point3D point in Points)
			{
				copy.AddPoint(mirror.ReflectPoint(point));
			}
			copy.underlineStart = mirror.ReflectPoint(this.underlineStart);
			copy.underlineEnd = mirror.ReflectPoint(this.underlineEnd);
			copy.textPosition = mirror.ReflectPoint(this.textPosition);
			copy.Finish();
			this.OnChanged(EventArgs.Empty);
			return copy;
		}


		public void BeginEdit() { }

		public void EndEdit() { }

		/// <summary>
		/// Sets the label text.
		/// </summary>
		public void AddScript(string text)
		{
			this.Text = text;
		}

		/// <summary>
		/// Turns autoText on or off.
		/// </summary>
		public void SetIsCircleDimension(bool value)
		{
			this.UseMeasuredValue = value;
		}

		void IEntityContainer.BeginBatch()
		{
			this.BeginEdit();
		}

		void IEntityContainer.EndBatch()
		{
			this.EndEdit();
		}
	}
}
