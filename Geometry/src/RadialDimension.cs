/*
 * Draws a dimension annotation: a leader polyline that runs from a point on a target shape
 * (circle, arc or line) to a text label, with a filled arrowhead at the first point and an
 * underline beneath the label. The dimension subscribes to the Replaced, Removed and Changed
 * events of the target's host layer. It follows the target when the target moves or is reshaped,
 * and it detaches itself when the target goes away. UpdateLayout snaps Points[0] onto the target
 * and can rewrite the text from the target's value. RebuildBuffers then uploads the line,
 * underline and arrow meshes, and ComputeBounds2 merges point and text bounds. Render draws on the
 * device and OnDraw draws to PdfSharp. On save the target is written as its z-order; on load it
 * waits in targetId until RefreshGeometry resolves it with FindById.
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
	public class RadialDimension : PathNode, IChartContainer
	{
		/// <summary>
		/// Maps each persisted property name to a case in ReadCustomProperty. It is shared by all
		/// instances and built on the first read.
		/// </summary>
		private static Dictionary<string, int> propertyIndexByName;

		/// <summary>
		/// When true, UpdateLayout replaces text with the target's value, formatted with format.
		/// </summary>
		private bool autoValue;

		private PathNode target;

		/// <summary>
		/// A clone of the target, taken when it is attached and again after each replacement.
		/// OnTargetReplaced compares the live target against it to decide between translating the
		/// whole dimension and re-snapping only Points[0].
		/// </summary>
		private PathNode targetSnapshot;

		private string text;

		private string format;

		/// <summary>
		/// World point that anchors the label; the text is drawn horizontally centred on it and
		/// raised above it.
		/// </summary>
		private Point3D labelPosition;

		private TextRendererBase textRenderer;

		/// <summary>
		/// Arrowhead triangles kept in XPoint form for OnDraw. UpdateLayout clears the list and
		/// BuildArrowHead appends to it.
		/// </summary>
		private List<XPoint[]> arrowHeads;

		/// <summary>
		/// Layer whose events are currently subscribed. UnsubscribeTarget removes the handlers from
		/// this layer, and null means no subscription.
		/// </summary>
		private Layer3 targetLayer;

		private double textSize;

		/// <summary>
		/// Text size as measured in screen units by the last Render.
		/// </summary>
		private Rect renderedTextBounds;

		/// <summary>
		/// Label rectangle in world units, used for hit testing, label dragging and the union in
		/// ComputeBounds2.
		/// </summary>
		private Rect textBounds;

		/// <summary>
		/// Set once a label drag has started, so later drag events keep moving the label even after
		/// the pointer leaves the text; OnUnloaded clears it.
		/// </summary>
		private bool labelMoved;

		private string fontName;

		private bool bold;

		private bool italic;

		private bool useDefaultFont;

		/// <summary>
		/// Forces UpdateTextRenderer to recreate the renderer even when the zoom has not changed.
		/// </summary>
		private bool fontDirty;

		/// <summary>
		/// Holds -1 when no lookup is pending; any other value is a value read from file that
		/// RefreshGeometry must resolve. Render draws nothing while it is pending.
		/// </summary>
		private int targetId;

		private BufferSlice underlineBuffer;

		private BufferSlice arrowBuffer;

		/// <summary>
		/// Underline end points in world coordinates, computed by BuildUnderlineVertices and moved
		/// along with the rest of the dimension on translate and mirror.
		/// </summary>
		private Point3D underlineStart;

		private Point3D underlineEnd;

		private bool dragging;

		/// <summary>
		/// True only for a freshly constructed instance. Finish uses it to place the label at the
		/// last point, and copying or loading clears it.
		/// </summary>
		private bool isNew;

		/// <summary>
		/// Returns the current target, or null if none has been attached; the new modifier hides
		/// the base member of the same name.
		/// </summary>
		public new PathNode IsInitialized()
		{
			return target;
		}

		/// <summary>
		/// Unlike AttachTarget, this replaces any existing target and takes a fresh snapshot. The
		/// event subscription is still skipped when the node has no host canvas.
		/// </summary>
		public void SetTarget(PathNode node)
		{
			if (node == null)
			{
				return;
			}
			target = node;
			targetSnapshot = (PathNode)node.Clone();
			SubscribeTarget(node);
		}

		public void SetAutoValue(bool value)
		{
			autoValue = value;
		}

		public void SetText(string value)
		{
			text = value;
		}

		/// <summary>
		/// Stores the value in format, the pattern FormatDouble uses when autoValue is on.
		/// </summary>
		public void SetName(string value)
		{
			format = value;
		}

		/// <summary>
		/// Takes its draw index from the device. When the given name equals the compared cached
		/// string, a generated name is built from a translated prefix, a separator and the next
		/// live count. Font name, size and style come from PropertyBag2, with 2.5 and false as
		/// fallbacks. text is assigned twice, so the later value is the one kept.
		/// </summary>
		public RadialDimension(string name, BufferManager style, bool register = true)
			: base(name, style, register)
		{
			Index = style.Device2().NextIndex();
			Anchor = ShapeKind.Dimension;
			CanHitTest = true;
			if (PolylineVisual3D.StringEquals(Name, StringDecoder.ResolveCachedString(1265196957), 329, 291))
			{
				Name = ShapeBody.JoinThree(DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681575)), StringDecoder.DecryptString4(1188681579), CadObject.IncrementLiveCount().ToString(), 653, 757);
			}
			CanHitTest = false;
			arrowHeads = new List<XPoint[]>();
			text = StringDecoder.DecryptString3(871140295);
			targetId = -1;
			useDefaultFont = true;
			fontName = PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecryptString3(871140294), StringDecoder.ResolveCachedString(1265197022));
			textSize = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString(1390533149), 2.5);
			bold = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString(1390533148), false);
			italic = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString2(920046959), false);
			isNew = true;
			text = StringDecoder.DecryptString(428062858);
			format = StringDecoder.DecryptString4(1188681552);
		}

		/// <summary>
		/// Produces a copy with the same settings and target. AttachTarget makes the copy subscribe
		/// to the target's layer as well. The text renderer, GPU buffers, underline points and
		/// arrowheads are not copied; they are rebuilt on the copy's next refresh.
		/// </summary>
		protected override object CreateInstance(bool register = true)
		{
			RadialDimension copy = new RadialDimension(StringDecoder.DecodeString2(417595552), Style, register);
			copy.autoValue = autoValue;
			copy.AttachTarget(target);
			copy.text = text;
			copy.format = format;
			copy.labelPosition = labelPosition;
			copy.textSize = textSize;
			copy.textBounds = textBounds;
			copy.labelMoved = labelMoved;
			copy.fontName = fontName;
			copy.bold = bold;
			copy.italic = italic;
			copy.useDefaultFont = useDefaultFont;
			copy.fontDirty = fontDirty;
			copy.targetId = targetId;
			copy.isNew = isNew;
			return copy;
		}

		/// <summary>
		/// Copies settings from another RadialDimension; other source types are ignored. isNew is
		/// forced false so that Finish keeps the copied label position instead of moving it to the
		/// last point.
		/// </summary>
		protected override void OnCopied(PathNode source)
		{
			if (source != null && source is RadialDimension)
			{
				RadialDimension other = (RadialDimension)source;
				autoValue = other.autoValue;
				AttachTarget(other.target);
				text = other.text;
				format = other.format;
				labelPosition = other.labelPosition;
				textSize = other.textSize;
				textBounds = other.textBounds;
				labelMoved = other.labelMoved;
				fontName = other.fontName;
				bold = other.bold;
				italic = other.italic;
				useDefaultFont = other.useDefaultFont;
				fontDirty = other.fontDirty;
				targetId = other.targetId;
				isNew = false;
			}
		}

		/// <summary>
		/// Releases all three meshes and the text renderer. It unsubscribes first, so layer events
		/// can no longer reach a disposed instance.
		/// </summary>
		public override void Dispose()
		{
			Style.ReleaseMesh(Key);
			Style.ReleaseMesh(underlineBuffer);
			Style.ReleaseMesh(arrowBuffer);
			UnsubscribeTarget();
			targetLayer = null;
			if (textRenderer != null)
			{
				Style.Device2().ReleaseTextRenderer(textRenderer);
				textRenderer = null;
			}
			base.Dispose();
		}

		public override BufferManager GetStyle()
		{
			return base.GetStyle();
		}

		/// <summary>
		/// Creates a renderer sized textSize * Scale and keeps it disabled, because Render calls
		/// DrawText directly.
		/// </summary>
		public override void SetStyle(BufferManager style)
		{
			textRenderer = style.Device2().CreateTextRenderer(fontName, textSize * Scale, italic, bold);
			textRenderer.IsEnabled = false;
			base.SetStyle(style);
		}

		/// <summary>
		/// Releases the renderer from the previous style before creating one on the new style, so
		/// the device does not keep the old one.
		/// </summary>
		public override void Apply(BufferManager style, BufferFactory factory)
		{
			base.Apply(style, factory);
			if (textRenderer != null)
			{
				style.Device2().ReleaseTextRenderer(textRenderer);
			}
			textRenderer = style.Device2().CreateTextRenderer(fontName, textSize * Scale, italic, bold);
			textRenderer.IsEnabled = false;
		}

		protected override PathNode CreateEmpty()
		{
			return new RadialDimension(StringDecoder.ResolveCachedString(1265196957), Style, true);
		}

		/// <summary>
		/// A dimension needs at least two points, the leader start and the label end; with fewer it
		/// reports failure. A new dimension puts its label at the last point; a copied or loaded
		/// one keeps its stored position.
		/// </summary>
		public override bool Finish()
		{
			if (Points.Count <= 1)
			{
				return false;
			}
			base.Finish();
			RefreshGeometry();
			if (isNew)
			{
				labelPosition = Points.Last();
				return true;
			}
			return true;
		}

		/// <summary>
		/// Ignores a node that has no host canvas. An existing target is kept, but the node's layer
		/// is still subscribed.
		/// </summary>
		public void AttachTarget(PathNode node)
		{
			if (node == null || node.GetHostCanvas() == null)
			{
				return;
			}
			if (target == null)
			{
				target = node;
				targetSnapshot = (PathNode)target.Clone();
			}
			SubscribeTarget(node);
		}

		/// <summary>
		/// Removal in UnsubscribeTarget works with new delegate instances because delegate equality
		/// compares the target object and the method.
		/// </summary>
		private void SubscribeTarget(PathNode node)
		{
			if (node != null && node.GetHostCanvas() != null)
			{
				targetLayer = node.GetHostCanvas();
				node.GetHostCanvas().Replaced += new ShapeEventHandler(OnTargetReplaced);
				node.GetHostCanvas().Removed += new ShapeEventHandler(OnTargetRemoved);
				node.GetHostCanvas().Changed += new ShapeEventHandler(OnShapesChanged);
			}
		}

		private void UnsubscribeTarget()
		{
			if (targetLayer != null)
			{
				targetLayer.Replaced -= new ShapeEventHandler(OnTargetReplaced);
				targetLayer.Removed -= new ShapeEventHandler(OnTargetRemoved);
				targetLayer.Changed -= new ShapeEventHandler(OnShapesChanged);
			}
		}

		/// <summary>
		/// If any changed shape is the target, the dimension stops listening and detaches itself
		/// from its own canvas.
		/// </summary>
		private void OnShapesChanged(object sender, ShapeEventArgs args)
		{
			foreach (PathNode item in args.GetShapes())
			{
				if (item == target)
				{
					UnsubscribeTarget();
					if (GetHostCanvas() != null)
					{
						GetHostCanvas().Detach(this);
					}
				}
			}
		}

		private void OnTargetRemoved(object sender, ShapeEventArgs args)
		{
			if (args.GetShape() == target)
			{
				UnsubscribeTarget();
				if (GetHostCanvas() == null)
				{
					return;
				}
				GetHostCanvas().Detach(this);
			}
		}

		/// <summary>
		/// Reacts only to the dimension's own target. Circle: when the first target point moved
		/// from the snapshot, the whole dimension shifts by the same amount. For example, a
		/// snapshot at (0,0) and a centre now at (5,2) give offset (-5,-2); subtracting it moves
		/// the label by (+5,+2). Otherwise Points[0] is re-snapped to the nearer intersection with
		/// the circle. Line: only when both end points moved is it a translation, measured from
		/// EndPoint. Otherwise Points[0] is projected onto the line. Z is reset to 0 on every point
		/// moved.
		/// </summary>
		private void OnTargetReplaced(object sender, ShapeEventArgs args)
		{
			if (args.GetShape() != target)
			{
				return;
			}
			if (target.GetAnchor() == ShapeKind.Circle)
			{
				if (ItemEditorWindow.PointsDiffer(target.GetPointSet()[0], targetSnapshot.GetPointSet()[0], 842, 830))
				{
					Point3D offset = new Point3D(targetSnapshot.GetPointSet()[0].X - target.GetPointSet()[0].X, targetSnapshot.GetPointSet()[0].Y - target.GetPointSet()[0].Y, 0.0);
					labelPosition = new Point3D(labelPosition.X - offset.X, labelPosition.Y - offset.Y, 0.0);
					underlineStart = new Point3D(underlineStart.X - offset.X, underlineStart.Y - offset.Y, 0.0);
					underlineEnd = new Point3D(underlineEnd.X - offset.X, underlineEnd.Y - offset.Y, 0.0);
					for (int i = 0; i < Points.Count; i++)
					{
						Points[i] = new Point3D(Points[i].X - offset.X, Points[i].Y - offset.Y, 0.0);
					}
				}
				else
				{
					Point3D[] hits = new SlopeLine(target.GetPointSet()[0], Points.First()).IntersectCircle(target.GetPointSet()[0], ((BallNode)target).GetRadius());
					Points[0] = (Point3DExtensions.Distance3D(Points[0], hits[0]) < Point3DExtensions.Distance3D(Points[0], hits[1])) ? hits[0] : hits[1];
				}
				// The snapshot is refreshed so the next event compares against this state, not the
				// original one.
				targetSnapshot = (PathNode)target.Clone();
			}
			else if (target.GetAnchor() == ShapeKind.Line)
			{
				SweepShape line = (SweepShape)target;
				SweepShape previous = (SweepShape)targetSnapshot;
				if (ItemEditorWindow.PointsDiffer(line.GetPointSet()[0], previous.GetPointSet()[0], 542, 618) && ItemEditorWindow.PointsDiffer(line.GetPointSet()[1], previous.GetPointSet()[1], 762, 654))
				{
					Point3D offset = new Point3D(previous.EndPoint().X - line.EndPoint().X, previous.EndPoint().Y - line.EndPoint().Y, 0.0);
					labelPosition = new Point3D(labelPosition.X - offset.X, labelPosition.Y - offset.Y, 0.0);
					underlineStart = new Point3D(underlineStart.X - offset.X, underlineStart.Y - offset.Y, 0.0);
					underlineEnd = new Point3D(underlineEnd.X - offset.X, underlineEnd.Y - offset.Y, 0.0);
					for (int i = 0; i < Points.Count; i++)
					{
						Points[i] = new Point3D(Points[i].X - offset.X, Points[i].Y - offset.Y, 0.0);
					}
				}
				else
				{
					Points[0] = new SlopeLine(target.GetPointSet()[0], target.GetPointSet()[1]).ProjectPoint(Points[0]);
				}
				targetSnapshot = (PathNode)target.Clone();
			}
			// Clearing Children makes OnReset rebuild the markers at the moved points.
			Children.Clear();
			OnReset();
			UpdateLayout();
		}

		/// <summary>
		/// Indices 0 to 7 are shared by GetLabel, GetValue and Invalidate: autoValue, format, text,
		/// useDefaultFont, font name, textSize, bold and italic.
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
				return DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533151));
			case 1:
				return DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062941));
			case 2:
				return DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920046958));
			case 3:
				return DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822765));
			case 4:
				return DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140293));
			case 5:
				return DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533150));
			case 6:
				return DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062930));
			case 7:
				return DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920046953));
			default:
				return null;
			}
		}

		public override object GetValue(int index)
		{
			switch (index)
			{
			case 0:
				return autoValue;
			case 1:
				return format;
			case 2:
				return text;
			case 3:
				return useDefaultFont;
			case 4:
			{
				// Slot 0 starts null and the system families fill slots 1 onward. Sorting places
				// the null first, the sorted list is copied back, and then slot 0 is overwritten
				// with the current font. For example, families [B, A] give [null, B, A], sort to
				// [null, A, B], and end as [fontName, A, B].
				string[] families = new string[Fonts.SystemFontFamilies.Count + 1];
				int familyIndex = 1;
				foreach (FontFamily family in Fonts.SystemFontFamilies)
				{
					families[familyIndex++] = CompareWindow.GetFontSource(family, 381, 330);
				}
				List<string> list = new List<string>(families);
				list.Sort();
				familyIndex = 0;
				foreach (string family in list)
				{
					families[familyIndex++] = family;
				}
				families[0] = fontName;
				return families;
			}
			case 5:
				return textSize;
			case 6:
				return bold;
			case 7:
				return italic;
			default:
				return null;
			}
		}

		/// <summary>
		/// Cases 0 and 3 relayout and return false. All other indices fall through to UpdateLayout
		/// and a device invalidate, then return true.
		/// </summary>
		public override bool Invalidate(int index, object value)
		{
			switch (index)
			{
			case 0:
				autoValue = (bool)value;
				UpdateLayout();
				return false;
			case 1:
				format = (string)value;
				break;
			case 2:
				text = (string)value;
				break;
			case 3:
				useDefaultFont = (bool)value;
				fontDirty = true;
				UpdateLayout();
				return false;
			case 4:
				// Element 0 of the array is the chosen name, matching the layout GetValue returns.
				// The font is marked dirty only when the name actually changes.
				if (CrossShape.IsDifferent(fontName, ApplicationHelpers.GetArrayValue((Array)value, 0, 362, 356) as string, 85, 51))
				{
					fontName = ApplicationHelpers.GetArrayValue((Array)value, 0, 26, 20) as string;
					fontDirty = true;
				}
				break;
			case 5:
			{
				// A result of zero or less is ignored, and so is an unchanged size, so neither
				// forces a font rebuild.
				double size = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, 0.0), 239, 187);
				if (size > 0.0 && size != textSize)
				{
					textSize = size;
					fontDirty = true;
				}
				break;
			}
			case 6:
				bold = (bool)value;
				fontDirty = true;
				break;
			case 7:
				italic = (bool)value;
				fontDirty = true;
				break;
			}
			UpdateLayout();
			if (Style != null && Initialized)
			{
				Style.Device2().Invalidate();
			}
			return true;
		}

		/// <summary>
		/// Marks the font dirty and relayouts, so the next UpdateTextRenderer builds a new
		/// renderer.
		/// </summary>
		public void GetName()
		{
			fontDirty = true;
			UpdateLayout();
		}

		/// <summary>
		/// A pending targetId is resolved once and then reset to -1. This path rebuilds the
		/// renderer and buffers without UpdateLayout, so loaded points are not re-snapped.
		/// Otherwise, if the dimension is not yet subscribed to a layer, it subscribes before the
		/// renderer update and relayout.
		/// </summary>
		protected override void RefreshGeometry()
		{
			if (targetId != -1 && GetHostCanvas() != null)
			{
				AttachTarget(GetHostCanvas().FindById(targetId, true));
				targetId = -1;
				fontDirty = true;
				isNew = false;
				UpdateTextRenderer();
				RebuildBuffers();
				return;
			}
			if (targetLayer == null)
			{
				SubscribeTarget(target);
			}
			UpdateTextRenderer();
			UpdateLayout();
		}

		/// <summary>
		/// Runs only once Initialized. For a circle the text comes from twice the radius, so radius
		/// 5 gives 10 formatted with format. For an arc the Rotation value serves both as the text
		/// and as the radius used for the intersection. A line through the centre and Points[0] is
		/// intersected with the circle, and the nearer of two hits replaces Points[0]. A single hit
		/// is used as is, and zero hits leave the point unchanged.
		/// </summary>
		protected override void UpdateLayout()
		{
			if (Initialized)
			{
				arrowHeads.Clear();
				if (target != null)
				{
					if (target.GetAnchor() == ShapeKind.Circle)
					{
						if (autoValue)
						{
							double diameter = ((BallNode)target).GetRadius() * 2.0;
							text = GeometryBuilder.FormatDouble(ref diameter, format, 130, 160);
						}
						Point3D[] hits = new SlopeLine(((BallNode)target).GetCenter(), Points.First()).IntersectCircle(((BallNode)target).GetCenter(), ((BallNode)target).GetRadius());
						if (hits.Length == 2)
						{
							Points[0] = (Point3DExtensions.Distance3D(Points.First(), hits[0]) < Point3DExtensions.Distance3D(Points.First(), hits[1])) ? hits[0] : hits[1];
						}
						else if (hits.Length == 1)
						{
							Points[0] = hits[0];
						}
					}
					else if (target.GetAnchor() == ShapeKind.Arc)
					{
						if (autoValue)
						{
							double radius = ((ArcNode)target).Rotation();
							text = GeometryBuilder.FormatDouble(ref radius, format, 628, 598);
						}
						Point3D[] hits = new SlopeLine(((ArcNode)target).Center(), Points.First()).IntersectCircle(((ArcNode)target).Center(), ((ArcNode)target).Rotation());
						if (hits.Length == 2)
						{
							Points[0] = (Point3DExtensions.Distance3D(Points.First(), hits[0]) < Point3DExtensions.Distance3D(Points.First(), hits[1])) ? hits[0] : hits[1];
						}
						else if (hits.Length == 1)
						{
							Points[0] = hits[0];
						}
					}
					else if (target.GetAnchor() == ShapeKind.Line)
					{
						if (autoValue)
						{
							double length = ((SweepShape)target).GetOpacity();
							text = GeometryBuilder.FormatDouble(ref length, format, 282, 312);
						}
						// For a line target, Points[0] is projected onto the target's infinite
						// line through its first two points.
						Points[0] = new SlopeLine(target.GetPointSet()[0], target.GetPointSet()[1]).ProjectPoint(Points.First());
					}
				}
				RebuildBuffers();
			}
			base.UpdateLayout();
		}

		/// <summary>
		/// Releases and reallocates the meshes on every call, so they always match the current
		/// point count. The arrow is built only when there are at least two points, with its tip at
		/// Points[0] pointing back from Points[1].
		/// </summary>
		private void RebuildBuffers()
		{
			Style.ReleaseMesh(Key);
			Key = Style.AllocateMesh(Points.Count, Style.Device2().GetVertexFormat(), false);
			Style.UploadData<ColoredVertex>(Key, BuildLineVertices());
			Style.ReleaseMesh(underlineBuffer);
			underlineBuffer = Style.AllocateMesh(2, Style.Device2().GetVertexFormat(), false);
			Style.UploadData<ColoredVertex>(underlineBuffer, BuildUnderlineVertices());
			if (Points.Count > 1)
			{
				Style.ReleaseMesh(arrowBuffer);
				arrowBuffer = Style.AllocateMesh(6, Style.Device2().GetVertexFormat(), false);
				Style.UploadData<ColoredVertex>(arrowBuffer, BuildArrowHead(Points[0], Points[1]));
			}
			ComputeBounds2();
		}

		/// <summary>
		/// Makes one vertex per point in ActiveColor and clears IsDirty.
		/// </summary>
		private ColoredVertex[] BuildLineVertices()
		{
			ComputeBounds2();
			IsDirty = false;
			int pointCount = Points.Count;
			ColoredVertex[] vertices = new ColoredVertex[pointCount];
			for (int i = 0; i < Points.Count; i++)
			{
				vertices[i] = new ColoredVertex(Points[i], ActiveColor);
			}
			return vertices;
		}

		/// <summary>
		/// Existing markers are kept unless the zoom has changed, because their spacing depends on
		/// Scale. The spacing is 2.5 * BaseRadius / Scale; with BaseRadius 4 and Scale 2 that is 5
		/// units. The first and last points always get markers. Points in between are skipped while
		/// they lie closer than the spacing to the last placed marker, so i = 0 is always skipped.
		/// Each tag is a point index, which OnPointChanged reads.
		/// </summary>
		protected override void OnReset()
		{
			if (Children.Count != 0)
			{
				if (Scale != Style.Device2().GetView().GetZoom())
				{
					Scale = Style.Device2().GetView().GetZoom();
					Children.Clear();
					OnReset();
				}
				return;
			}
			double markerSpacing = 1.0 / Scale * ShapeMarker.BaseRadius() * 2.5;
			Point3D p = Points.First();
			ShapeMarker item = new ShapeMarker(p, Style);
			item.SetTag(0);
			Children.Add(item);
			for (int i = 0; i < Points.Count - 1; i++)
			{
				if (Point3DExtensions.Distance3D(Points[i], p) < markerSpacing)
				{
					continue;
				}
				item = new ShapeMarker(Points[i], Style);
				item.SetTag(i);
				Children.Add(item);
				p = Points[i];
			}
			item = new ShapeMarker(Points.Last(), Style);
			item.SetTag(Points.Count - 1);
			Children.Add(item);
		}

		/// <summary>
		/// The tip sits at from. The base point lies 3 * UnitScale toward to, and the two base
		/// corners lie one UnitScale from it at bearing ±90 degrees. The same triangle is stored in
		/// arrowHeads for PDF output.
		/// </summary>
		private ColoredVertex[] BuildArrowHead(Point3D from, Point3D to)
		{
			double headLength = 3.0 * CurveGeometry.UnitScale;
			double angle = Point3DExtensions.Bearing(from, to);
			Point3D basePoint = Point3DExtensions.OffsetTowards(from, to, headLength);
			arrowHeads.Add(new XPoint[3]
			{
				ToXPoint(from),
				ToXPoint(Point3DExtensions.OffsetByPolar(basePoint, angle + 90.0, CurveGeometry.UnitScale)),
				ToXPoint(Point3DExtensions.OffsetByPolar(basePoint, angle - 90.0, CurveGeometry.UnitScale))
			});
			ColoredVertex[] vertices = new ColoredVertex[3];
			vertices[0] = new ColoredVertex(from, ActiveColor);
			vertices[1] = new ColoredVertex(Point3DExtensions.OffsetByPolar(basePoint, angle + 90.0, CurveGeometry.UnitScale), ActiveColor);
			vertices[2] = new ColoredVertex(Point3DExtensions.OffsetByPolar(basePoint, angle - 90.0, CurveGeometry.UnitScale), ActiveColor);
			return vertices;
		}

		/// <summary>
		/// When text matches the compared string, both ends reset to the default point, leaving a
		/// zero-length underline.
		/// </summary>
		private ColoredVertex[] BuildUnderlineVertices()
		{
			if (PolylineVisual3D.StringEquals(text, StringDecoder.DecryptString(428062858), 909, 999))
			{
				underlineStart = default(Point3D);
				underlineEnd = default(Point3D);
				return new ColoredVertex[2]
				{
					new ColoredVertex(underlineStart, ActiveColor),
					new ColoredVertex(underlineEnd, ActiveColor)
				};
			}
			Point3D anchor = new Point3D(labelPosition.X, labelPosition.Y + CurveGeometry.UnitScale, 0.0);
			Matrix matrix = MeasureSection.GetIdentityMatrix(799, 810);
			textBounds = textRenderer.MeasureText(text);
			// The measured text rectangle is in screen units, so it is scaled by 1/zoom into world
			// units before it is placed above the anchor.
			InputDialog.ScaleRect(ref textBounds, 1.0 / Style.Device2().GetView().GetZoom(), 1.0 / Style.Device2().GetView().GetZoom(), 1003, 936);
			PageSummaryComparer.TranslateMatrix(ref matrix, -SortKeyComparer.GetRectEdge(ref textBounds, 80, 70) / 2.0, -TimelineView.GetRectDimension(ref textBounds, 638, 585), 892, 803);
			PageSummaryComparer.TranslateMatrix(ref matrix, anchor.X, anchor.Y, 927, 960);
			PointXComparer.TransformRect(ref textBounds, matrix, 188, 180);
			underlineStart = PointExtensions.ToPoint3D(ToolpathGenerator.GetBottomLeft(ref textBounds, 299, 360));
			underlineEnd = PointExtensions.ToPoint3D(ElementList.GetBottomRight(ref textBounds, 407, 487));
			Point3D last = Points.Last();
			// The underline is lowered by UnitScale and widened in X to reach the last leader
			// point. For example, a right edge at 8 with last.X at 11 ends the underline at 11.
			underlineStart = new Point3D(Polyline3D.Min(underlineStart.X, last.X, 859, 785), underlineStart.Y - CurveGeometry.UnitScale, 0.0);
			last = Points.Last();
			underlineEnd = new Point3D(Math.Max(underlineEnd.X, last.X), underlineEnd.Y - CurveGeometry.UnitScale, 0.0);
			return new ColoredVertex[2]
			{
				new ColoredVertex(underlineStart, ActiveColor),
				new ColoredVertex(underlineEnd, ActiveColor)
			};
		}

		/// <summary>
		/// Without a text renderer it does nothing. It recomputes textBounds at 1/Scale and takes
		/// the point extents. A horizontal or vertical leader gives zero width or height, so the
		/// box is inflated by the pick tolerance to keep it selectable.
		/// </summary>
		protected override void ComputeBounds2()
		{
			if (textRenderer == null)
			{
				return;
			}
			Point3D point = new Point3D(labelPosition.X, labelPosition.Y + MeasureAnnotation.Zoom * CurveGeometry.UnitScale, 0.0);
			Matrix matrix = MeasureSection.GetIdentityMatrix(1007, 986);
			textBounds = textRenderer.MeasureText(text);
			InputDialog.ScaleRect(ref textBounds, 1.0 / Scale, 1.0 / Scale, 637, 574);
			PageSummaryComparer.TranslateMatrix(ref matrix, -SortKeyComparer.GetRectEdge(ref textBounds, 630, 608) / 2.0, 0.0, 531, 588);
			PageSummaryComparer.TranslateMatrix(ref matrix, point.X, point.Y, 629, 554);
			PointXComparer.TransformRect(ref textBounds, matrix, 995, 1003);
			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;
			foreach (Point3D item in Points)
			{
				if (item.X < minX)
				{
					minX = item.X;
				}
				if (item.X > maxX)
				{
					maxX = item.X;
				}
				if (item.Y < minY)
				{
					minY = item.Y;
				}
				if (item.Y > maxY)
				{
					maxY = item.Y;
				}
			}
			// With no points the extremes are never replaced, the width is negative and the Rect
			// constructor throws. The catch then leaves Bounds as it was.
			try
			{
				Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
				if (Bounds.Width == 0.0 || Bounds.Height == 0.0)
				{
					Bounds.Inflate(Style.Device2().GetView().PickTolerance(), Style.Device2().GetView().PickTolerance());
				}
				Bounds.Union(textBounds);
			}
			catch
			{
			}
			ClipBounds = Rect.Empty;
			UpdateBounds();
		}

		public override List<Polyline3D> GetSegments()
		{
			List<Polyline3D> list = new List<Polyline3D>();
			list.Add(Points.DeepCopy());
			return list;
		}

		/// <summary>
		/// The renderer is rebuilt when the zoom changes, the font is dirty or no renderer exists
		/// yet. Scale is synced to the zoom first, so the new size is textSize * Scale, or
		/// CreateText(Scale) when the default font is used.
		/// </summary>
		private void UpdateTextRenderer()
		{
			if (Scale != Style.Device2().GetView().GetZoom() || fontDirty || textRenderer == null)
			{
				Scale = Style.Device2().GetView().GetZoom();
				if (textRenderer != null)
				{
					Style.Device2().ReleaseTextRenderer(textRenderer);
				}
				if (useDefaultFont)
				{
					textRenderer = CreateText(Scale);
				}
				else
				{
					textRenderer = Style.Device2().CreateTextRenderer(fontName, textSize * Scale, italic, bold);
				}
				ComputeBounds2();
				fontDirty = false;
			}
		}

		/// <summary>
		/// Nothing is drawn while the target is still unresolved. The text is measured in screen
		/// units and drawn with its bottom centre at the anchor's screen position, which is why it
		/// is offset by minus half the width and minus the height.
		/// </summary>
		public override void Render()
		{
			if (targetId != -1)
			{
				return;
			}
			UpdateTextRenderer();
			textRenderer.IsEnabled = false;
			Style.SetIndexData(Key, Index);
			Style.SetVertexRange(arrowBuffer, Style.Device2().TrianglePrimitive(), 0, 1);
			Style.SetVertexRange(underlineBuffer, Style.Device2().LinePrimitive(), 0, 1);
			Point3D point = new Point3D(labelPosition.X, labelPosition.Y + MeasureAnnotation.Zoom * CurveGeometry.UnitScale, 0.0);
			SlimDX.Vector2 screen = Style.Device2().GetView().WorldToScreen(point.X, point.Y);
			Matrix3D transform = ControlExtensions.GetIdentityMatrix(50, 121);
			PointExtensions.TranslateMatrix(ref transform, new Vector3D(screen.X, screen.Y, 0.0), 294, 360);
			renderedTextBounds = textRenderer.MeasureText(text);
			textRenderer.Transform = transform;
			textRenderer.DrawText(text, ActiveColor, -renderedTextBounds.Width / 2.0, -renderedTextBounds.Height);
		}

		/// <summary>
		/// A hit is the text box, a point within DefaultScale of any vertex, or a point on a
		/// segment. For a point on a segment the length minus the two partial distances is zero.
		/// For example, the segment (0,0) to (10,0) with point (5,0) gives 10 - (5 + 5) = 0. The
		/// difference, passed through ApplyTrig, is compared with a tenth of DefaultScale.
		/// </summary>
		public override bool ContainsPoint(Point3D point)
		{
			if (Point3DExtensions.ContainsPoint(textBounds, point))
			{
				return true;
			}
			if (Points.Count <= 0)
			{
				return false;
			}
			Point3D previous = Points.First();
			if (Point3DExtensions.Distance3D(previous, point) < PathNode.DefaultScale)
			{
				return true;
			}
			for (int i = 1; i < Points.Count; i++)
			{
				Point3D current = Points[i];
				if (Point3DExtensions.Distance3D(current, point) < PathNode.DefaultScale)
				{
					return true;
				}
				if (ArcSegment.ApplyTrig(Point3DExtensions.Distance3D(previous, current) - (Point3DExtensions.Distance3D(point, previous) + Point3DExtensions.Distance3D(point, current)), 199, 147) < PathNode.DefaultScale / 10.0)
				{
					return true;
				}
				previous = current;
			}
			return false;
		}

		/// <summary>
		/// Ends any label drag, so the next drag must start on the text again.
		/// </summary>
		public override void OnUnloaded()
		{
			labelMoved = false;
			dragging = false;
		}

		/// <summary>
		/// Here index is a marker index, and its tag gives the point index. Moving the last point
		/// projects the label onto the horizontal line through that point, so with last point (3,7)
		/// the label (20,4) becomes (20,7).
		/// </summary>
		public override void OnPointChanged(int index, Point3D delta)
		{
			base.OnPointChanged(index, delta);
			int pointIndex = (int)Children[index].GetTag();
			Point3D point = Points[pointIndex];
			SpinningShape.SetX(ref point, point.X + delta.X, 947, 946);
			PririTra.Script.Layer.SetPointY(ref point, point.Y + delta.Y, 997, 1015);
			Points[pointIndex] = point;
			Children[index].SetPosition(point);
			if (pointIndex == Points.Count - 1)
			{
				SlopeLine line = new SlopeLine(Points.Last(), new Point3D(labelPosition.X + 10.0, Points.Last().Y, 0.0));
				labelPosition = line.ProjectPoint(labelPosition);
			}
			UpdateLayout();
		}

		/// <summary>
		/// Here index is a point index. The loop finds the marker tagged with it, and the same
		/// label rule as OnPointChanged keeps the label level with the last point.
		/// </summary>
		protected override void OnPointMoved(int index, Point3D point)
		{
			Points[index] = point;
			for (int i = 0; i < Children.Count; i++)
			{
				if ((int)Children[i].GetTag() == index)
				{
					Children[i].SetPosition(point);
					break;
				}
			}
			if (index == Points.Count - 1)
			{
				SlopeLine line = new SlopeLine(Points.Last(), new Point3D(labelPosition.X + 10.0, Points.Last().Y, 0.0));
				labelPosition = line.ProjectPoint(labelPosition);
			}
			UpdateLayout();
			base.OnPointMoved(index, point);
		}

		/// <summary>
		/// Returns the positions of all markers except the one at index, building the markers first
		/// if there are none.
		/// </summary>
		public override List<Point3D> GetPoints(int index)
		{
			if (Children.Count == 0)
			{
				OnReset();
			}
			List<Point3D> list = new List<Point3D>();
			int markerIndex = 0;
			foreach (ShapeMarker item in Children)
			{
				if (markerIndex != index)
				{
					list.Add(item.GetPosition());
				}
				markerIndex++;
			}
			return list;
		}

		/// <summary>
		/// A drag that starts inside ClipBounds, or that is already running, moves only the label,
		/// and only if it began on the text. The label slides along the line from the last point
		/// through a point 10 units to the label's right. Outside that case the label is translated
		/// by delta and the base moves the rest.
		/// </summary>
		public override void ResetWithPoints(Point3D delta, Point3D point)
		{
			if (Point3DExtensions.ContainsPoint(ClipBounds, point) || dragging)
			{
				dragging = true;
				if (!labelMoved && !Point3DExtensions.ContainsPoint(textBounds, point))
				{
					return;
				}
				SlopeLine line = new SlopeLine(Points.Last(), new Point3D(labelPosition.X + 10.0, labelPosition.Y, 0.0));
				labelPosition = line.ProjectPoint(point);
				labelMoved = true;
				ClipBounds = Layer3.ComputeBounds(645, 693);
				ComputeBounds2();
				UpdateLayout();
				return;
			}
			labelPosition = new Point3D(labelPosition.X + delta.X, labelPosition.Y + delta.Y, 0.0);
			base.ResetWithPoints(delta, point);
		}

		/// <summary>
		/// Translates points, label and underline by offset. Points keep Z plus offset.Z, while the
		/// others get Z 0. Bounds are reset, and buffers and markers are rebuilt. It always returns
		/// false.
		/// </summary>
		protected override bool CanAddPoint(Point3D offset)
		{
			labelPosition = new Point3D(labelPosition.X + offset.X, labelPosition.Y + offset.Y, 0.0);
			underlineStart = new Point3D(underlineStart.X + offset.X, underlineStart.Y + offset.Y, 0.0);
			underlineEnd = new Point3D(underlineEnd.X + offset.X, underlineEnd.Y + offset.Y, 0.0);
			for (int i = 0; i < Points.Count; i++)
			{
				Point3D point = Points[i];
				Points[i] = new Point3D(point.X + offset.X, point.Y + offset.Y, point.Z + offset.Z);
			}
			IsDirty = false;
			IsDirty2 = true;
			Bounds = Rect.Empty;
			Bounds3D = Rect3D.Empty;
			RebuildBuffers();
			Children.Clear();
			OnReset();
			return false;
		}

		/// <summary>
		/// Unknown names are skipped, so files with extra fields still load. isNew is cleared on
		/// every call, even for a null name. Slot 4 only stores targetId, and RefreshGeometry
		/// resolves it later.
		/// </summary>
		protected override void ReadCustomProperty(BinaryReader reader, string name, Document2 document)
		{
			if (name != null)
			{
				if (propertyIndexByName == null)
				{
					propertyIndexByName = new Dictionary<string, int>(14)
					{
						{
							StringDecoder.DecodeString(1390533145),
							0
						},
						{
							StringDecoder.DecryptString2(920046952),
							1
						},
						{
							StringDecoder.DecryptString3(871140292),
							2
						},
						{
							StringDecoder.DecryptString(428062931),
							3
						},
						{
							StringDecoder.DecodeText(1401822766),
							4
						},
						{
							StringDecoder.DecodeString(1390533144),
							5
						},
						{
							StringDecoder.DecryptString2(920046955),
							6
						},
						{
							StringDecoder.DecryptString3(871140315),
							7
						},
						{
							StringDecoder.DecryptString(428062928),
							8
						},
						{
							StringDecoder.DecodeText(1401822767),
							9
						},
						{
							StringDecoder.DecodeString4(978986973),
							10
						},
						{
							StringDecoder.DecryptString3(871140288),
							11
						},
						{
							StringDecoder.DecryptString4(1188681574),
							12
						},
						{
							StringDecoder.DecodeString(1390533147),
							13
						}
					};
				}
				if (propertyIndexByName.TryGetValue(name, out int value))
				{
					switch (value)
					{
					case 0:
						PointListExtensions.ReadPoints(Points, reader);
						break;
					case 1:
						text = OperationList.ReadString(reader, 1007, 908);
						break;
					case 2:
						format = OperationList.ReadString(reader, 195, 160);
						break;
					case 3:
						labelPosition = BinaryExtensions.ReadPoint3D(reader);
						break;
					case 4:
						targetId = MainWindow2.ReadInt(reader, 279, 317);
						break;
					case 5:
						underlineStart = BinaryExtensions.ReadPoint3D(reader);
						break;
					case 6:
						underlineEnd = BinaryExtensions.ReadPoint3D(reader);
						break;
					case 7:
						textSize = ValueChangedArgs.ReadDoubleValue(reader, 442, 448);
						break;
					case 8:
						autoValue = SceneElement.ReadFlag(reader, 712, 737);
						break;
					case 9:
						fontName = OperationList.ReadString(reader, 438, 469);
						break;
					case 10:
						bold = SceneElement.ReadFlag(reader, 894, 855);
						break;
					case 11:
						italic = reader.ReadBoolean();
						break;
					case 12:
						useDefaultFont = reader.ReadBoolean();
						break;
					case 13:
						textBounds = BinaryExtensions.ReadRect(reader);
						break;
					}
				}
			}
			isNew = false;
		}

		/// <summary>
		/// The points are written first under a leading key. The target is written as its z-order,
		/// and only when it exists, so a dimension without one loads with targetId -1. The
		/// remaining fields are written by name, so their order need not match the read table.
		/// </summary>
		protected override void WriteExtra(BinaryWriter writer)
		{
			ResourceDisposer.WriteString(writer, StringDecoder.DecryptString3(871140314), 743, 722);
			PointListExtensions.WritePoints(Points, writer);
			if (target != null)
			{
				BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString3(1596659289), target.GetZOrder());
			}
			BinaryExtensions.WriteNamedString(writer, StringDecoder.DecryptString4(1188681497), text);
			BinaryExtensions.WriteNamedString(writer, StringDecoder.DecryptString3(871140292), format);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString4(978986972), labelPosition);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822752), textSize);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString3(1596659290), autoValue);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString2(920046954), underlineStart);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.ResolveCachedString(1265197023), underlineEnd);
			BinaryExtensions.WriteNamedString(writer, StringDecoder.DecryptString(428062929), fontName);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString2(417595538), bold);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString(1390533146), italic);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString4(1188681574), useDefaultFont);
			BinaryExtensions.WriteNamedRect(writer, StringDecoder.DecryptString3(871140313), textBounds);
		}

		/// <summary>
		/// Returns early when the clip rectangle neither contains nor intersects Bounds. Pen and
		/// brush share the colour built from FillColor's channels.
		/// </summary>
		protected override void OnDraw(XGraphics graphics, double lineWidth, TORVITRO.GraphicsUnit unit, double scale, Rect clip)
		{
			if (!Route.RectContains(ref clip, Bounds, 183, 186) && !RectHelper.Intersects(ref clip, Bounds, 243, 184))
			{
				return;
			}
			XPen xPen = new XPen(MarkupNode.CreateColor(VectorExtensions.GetAlpha(ref FillColor, 370, 355), ColorBrushList.GetColorChannel(ref FillColor, 1021, 957), SurfaceModel.GetGreen(ref FillColor, 400, 401), ColorBrushList.GetColorChannel(ref FillColor, 151, 214), 589, 618), lineWidth);
			XBrush brush = new XSolidBrush(MarkupNode.CreateColor(VectorExtensions.GetAlpha(ref FillColor, 615, 630), ColorBrushList.GetColorChannel(ref FillColor, 657, 721), SurfaceModel.GetGreen(ref FillColor, 215, 214), ColorBrushList.GetColorChannel(ref FillColor, 614, 551), 598, 625));
			List<Polyline3D> list = GetSegments();
			if (list.Count > 0)
			{
				foreach (Polyline3D item in list)
				{
					XPoint[] pdfPoints = new XPoint[item.Count];
					int pointIndex = 0;
					foreach (Point3D point in item)
					{
						pdfPoints[pointIndex++] = ToPdfPointFromXY(point.X, point.Y, unit, scale);
					}
					// A polyline whose first and last PDF points coincide is drawn as a polygon;
					// any other polyline is drawn segment by segment.
					if (DimensionAnnotation.ArePointsEqual(pdfPoints[0], pdfPoints[pdfPoints.Length - 1], 105, 26))
					{
						AngleMath.DrawPolygon(graphics, xPen, pdfPoints, 954, 945);
					}
					else
					{
						for (int j = 0; j < pdfPoints.Length - 1; j++)
						{
							ValueEditor.DrawConnector(graphics, xPen, pdfPoints[j], pdfPoints[j + 1], 965, 945);
						}
					}
				}
			}
			if (text != null && CrossShape.IsDifferent(text, StringDecoder.ResolveCachedString(1265196957), 778, 876))
			{
				ValueEditor.DrawConnector(graphics, xPen, ToPdfPointFrom3D(underlineStart, unit, scale), ToPdfPointFrom3D(underlineEnd, unit, scale), 787, 871);
			}
			foreach (XPoint[] item2 in arrowHeads)
			{
				XPoint[] pdfArrowHead = new XPoint[item2.Length];
				for (int i2 = 0; i2 < pdfArrowHead.Length; i2++)
				{
					pdfArrowHead[i2] = ToPdfPointFromXPoint(item2[i2], unit, scale);
				}
				ContentEventArgs.DrawFilledPolygon(graphics, brush, pdfArrowHead, XFillMode.Winding, 94, 5);
			}
			if (text != null)
			{
				Point3D anchor = new Point3D(labelPosition.X, labelPosition.Y + MeasureAnnotation.Zoom * CurveGeometry.UnitScale, 0.0);
				XPoint origin = ToPdfPointFromXY(anchor.X, anchor.Y, unit, scale);
				XFont font;
				// The PDF font size is textSize read as millimetres and is not scaled by zoom,
				// whereas the screen renderer uses textSize * Scale.
				if (useDefaultFont)
				{
					font = CreateXFont(Scale);
				}
				else
				{
					XFontStyleEx fontStyle = XFontStyleEx.Regular;
					if (bold)
					{
						fontStyle |= XFontStyleEx.Bold;
					}
					if (italic)
					{
						fontStyle |= XFontStyleEx.Italic;
					}
					font = new XFont(fontName, XUnit.FromMillimeter(textSize), fontStyle);
				}
				XSize size = graphics.MeasureString(text, font);
				// Save and Restore limit the translation to this string. The text is centred on
				// the anchor and lifted by the same Zoom * UnitScale offset, converted to points.
				graphics.Save();
				graphics.TranslateTransform(origin.X, origin.Y);
				graphics.DrawString(text, font, brush, -size.Width / 2.0, -base.ConvertToPoints(MeasureAnnotation.Zoom * CurveGeometry.UnitScale, unit));
				graphics.Restore();
			}
		}

		/// <summary>
		/// In place, it reflects the points, underline and label, then raises OnChanged. Otherwise
		/// it clones, empties the copy, adds the reflected points and reflected label and
		/// underline, then calls Finish on the copy so it rebuilds.
		/// </summary>
		public override PathNode CloneWithTransform(SlopeLine mirror, bool inPlace)
		{
			if (inPlace)
			{
				for (int i = 0; i < GetPointSet().Count; i++)
				{
					GetPointSet()[i] = mirror.ReflectPoint(GetPointSet()[i]);
				}
				underlineStart = mirror.ReflectPoint(underlineStart);
				underlineEnd = mirror.ReflectPoint(underlineEnd);
				labelPosition = mirror.ReflectPoint(labelPosition);
				OnChanged(EventArgs.Empty);
				return this;
			}
			NotifyRedrawn();
			RadialDimension copy = (RadialDimension)Clone();
			copy.Reset();
			foreach (Point3D item in GetPointSet())
			{
				copy.AddPoint2(mirror.ReflectPoint(item));
			}
			copy.underlineStart = mirror.ReflectPoint(underlineStart);
			copy.underlineEnd = mirror.ReflectPoint(underlineEnd);
			copy.labelPosition = mirror.ReflectPoint(labelPosition);
			copy.Finish();
			OnChanged(EventArgs.Empty);
			return copy;
		}

		public void Initialize3()
		{
		}

		public void NotifyChanged2()
		{
		}

		/// <summary>
		/// Both interface members call empty methods, so Commit and Revert do nothing.
		/// </summary>
		void IChartContainer.Commit() { this.Initialize3(); }
		void IChartContainer.Revert() { this.NotifyChanged2(); }
	}
}
