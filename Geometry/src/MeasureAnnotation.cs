/*
 * Draws a dimension annotation: either a circle's diameter, a single line's measured length, or
 * the distance between two anchor points, which may come from two attached elements or from the
 * node's own points. BuildGeometry picks one of three builders from which elements are attached.
 * Each builder uploads line, leader and arrowhead vertices into one mesh, and Render and OnDraw
 * draw that geometry and a rotated text label on screen and into a PDF page. Attached elements are
 * watched through their layers' events, and cloned snapshots show which end of an element moved so
 * only that side of the dimension is rebuilt. Settings are edited through the indexed property
 * methods and persisted by WriteExtra and ReadCustomProperty; element references are saved as
 * z-order values and resolved again in RefreshGeometry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
	/// <summary>
	/// Holds the user settings (arrows, text, font) and the derived dimension points. The derived
	/// points are stored and serialized rather than recomputed on load, so a reloaded annotation
	/// shows the layout it had when saved.
	/// </summary>
	public class MeasureAnnotation : PathNode, IChartContainer
	{
		/// <summary>
		/// Shared by all instances and built on the first ReadCustomProperty call. It maps each
		/// stored property name to the case number used in that method's switch.
		/// </summary>
		private static Dictionary<string, int> propertyKeys;
		/// <summary>
		/// Only changes the sign of the arrowhead length in CreateArrowHead, which decides on which
		/// side of each end point the triangle's base lies.
		/// </summary>
		private bool arrowsInward;
		/// <summary>
		/// Direction in degrees. It is used both as the polar direction of the circle diameter and
		/// as the text rotation. In two-point mode it is set to the extension direction plus 90.
		/// </summary>
		private double angle;
		private string text;
		private string textFormat;
		private Point3D textPosition;
		private TextRendererBase textRenderer;
		private bool autoText;
		/// <summary>
		/// The snapshots below are clones taken when an element is attached or last synchronized.
		/// OnShapeReplaced compares the live element against its snapshot to find what moved.
		/// </summary>
		private PathNode firstElement;
		private PathNode secondElement;
		private PathNode firstSnapshot;
		private PathNode secondSnapshot;
		/// <summary>
		/// Layers whose Replaced, Removed and Changed events are subscribed. Membership here keeps
		/// any layer from being subscribed twice.
		/// </summary>
		private List<Layer3> layers;
		/// <summary>
		/// End points of the dimension line itself. The measured text in free mode is the distance
		/// between these two points.
		/// </summary>
		private Point3D lineStart;
		private Point3D lineEnd;
		private Point3D leaderPoint;
		/// <summary>
		/// The extension* points are the outer ends of the two extension lines and the base* points
		/// are their inner ends. A gap of 1.5 units is kept to the measured object unless the
		/// dimension line is nearer than that.
		/// </summary>
		private Point3D extensionStart;
		private Point3D extensionEnd;
		private Point3D baseStart;
		private Point3D baseEnd;
		/// <summary>
		/// Points picked on each element when it was attached. They are compared with the elements'
		/// current segment points to detect movement.
		/// </summary>
		private Point3D firstAnchor;
		private Point3D secondAnchor;
		/// <summary>
		/// World-space triangles matching the on-screen arrowheads, kept for PDF output. They are
		/// cleared at the start of each geometry build and refilled by CreateArrowHead.
		/// </summary>
		private List<XPoint[]> arrowPolygons;
		private double fontSize;
		/// <summary>
		/// Rendered text extent in device units from the last Render call; layoutBounds below is
		/// the same text measured, scaled back by 1/Scale and rotated into world space for hit
		/// tests and bounds.
		/// </summary>
		private Rect textBounds;
		private Rect layoutBounds;
		/// <summary>
		/// Set once a drag starts on the text box. Later drag steps keep moving the text even after
		/// the pointer leaves the box, until OnUnloaded clears it.
		/// </summary>
		private bool textDragged;
		/// <summary>
		/// True only for a fresh annotation. RefreshGeometry passes it as the reset flag, so copies
		/// and loaded annotations keep their stored geometry.
		/// </summary>
		private bool initialLayout;
		private bool textFlipped;
		private bool textBelow;
		private string fontName;
		private bool bold;
		private bool italic;
		private bool useDefaultFont;
		/// <summary>
		/// Forces UpdateTextRenderer to rebuild the renderer on the next geometry build even if the
		/// viewport scale is unchanged.
		/// </summary>
		private bool fontChanged;
		/// <summary>
		/// Reference point for choosing the drag axis. It is resampled once every 51 drag steps:
		/// the countdown starts at 0, so the first step samples and sets 50, and sampling happens
		/// again when it has counted back to 0.
		/// </summary>
		private Point3D dragOrigin;
		private int dragCountdown;
		/// <summary>
		/// Records the drag axis chosen last time: true means the pointer moved mostly in Y and the
		/// dimension line is horizontal. A change of axis recenters the text.
		/// </summary>
		private bool vertical;
		/// <summary>
		/// Indexes returned by FindNearestEdge; values of -1 or below mean no edge was found. In
		/// that case the raw anchor is used instead of a segment point.
		/// </summary>
		private int firstEdge;
		private int secondEdge;
		/// <summary>
		/// Z-order values read from a saved file. A value of -1 means nothing is pending. Render
		/// draws nothing until RefreshGeometry has resolved them.
		/// </summary>
		private int pendingFirstId;
		private int pendingSecondId;
		private bool dragging;
		/// <summary>
		/// Shared by all instances and set to 1 in the static constructor. It scales the
		/// perpendicular distance between the text and the dimension line.
		/// </summary>
		public static double Zoom;

		/// <summary>
		/// Returns the first attached element, or null when none is attached.
		/// </summary>
		public new PathNode IsInitialized()
		{
			return firstElement;
		}

		/// <summary>
		/// Ignores null. Unlike AttachFirst, it replaces the element without checking its host
		/// canvas and leaves firstAnchor unchanged.
		/// </summary>
		public void SetFirstElement(PathNode element)
		{
			if (element != null)
			{
				firstElement = element;
				firstSnapshot = (PathNode) element.Clone();
				SubscribeLayer(element);
			}
		}

		public new PathNode IsRedrawPending()
		{
			return secondElement;
		}

		public void SetSecondElement(PathNode element)
		{
			if (element != null)
			{
				secondElement = element;
				secondSnapshot = (PathNode) element.Clone();
				SubscribeLayer(element);
			}
		}

		/// <summary>
		/// These accessors return the stored fields as of the last geometry build or drag step;
		/// nothing is recomputed on read.
		/// </summary>
		public new Point3D GetName()
		{
			return lineStart;
		}

		public new Point3D GetTag()
		{
			return lineEnd;
		}

		public new Point3D GetLayoutBounds()
		{
			return leaderPoint;
		}

		public Point3D Point4()
		{
			return extensionStart;
		}

		public new Point3D GetViewBounds()
		{
			return extensionEnd;
		}

		public new Point3D GetPointSet()
		{
			return baseStart;
		}

		public new Point3D GetAnchor()
		{
			return baseEnd;
		}

		public new List<XPoint[]> GetAngle()
		{
			return arrowPolygons;
		}

		public new string GetOpacity()
		{
			return text;
		}

		public new string GetParent()
		{
			return fontName;
		}

		public new double GetPendingParent()
		{
			return fontSize;
		}

		public new bool GetParentZOrder()
		{
			return italic;
		}

		public new bool GetPendingZOrder()
		{
			return bold;
		}

		public new double IsHitTestable()
		{
			return angle;
		}

		/// <summary>
		/// The index comes from the style's device counter. When the given name equals the decoded
		/// value that is also the initial text, a generated name is built from a catalog string and
		/// the live object count.
		/// </summary>
		public MeasureAnnotation(string name, BufferManager style, bool copyPoints = true) : base(name, style, copyPoints)
		{
			Index = style.Device2().NextIndex();
			Anchor = ElementKind.Measure;

			if (Name == StringDecoder.DecodeString3(1596659218))
			{
				Name = DocumentManager.Catalog.GetString(StringDecoder.DecodeString2(417595540)) + StringDecoder.DecodeString2(417595543) + CadObject.IncrementLiveCount().ToString();
			}

			layers = new List<Layer3>();
			arrowsInward = true;
			angle = 315;
			arrowPolygons = new List<XPoint[]>();
			fontSize = 3.5;
			textFormat = StringDecoder.DecodeString4(978986946);
			// Annotations start with CanHitTest disabled.
			CanHitTest = false;
			autoText = true;
			initialLayout = true;
			useDefaultFont = true;
			fontName = StringDecoder.DecodeString(1390533218);
			pendingFirstId = -1;
			pendingSecondId = -1;
			text = StringDecoder.DecodeString3(1596659218);
		}

		/// <summary>
		/// The copy gets its elements through AttachFirst. The first call fills the empty first
		/// slot and the second call, with a different element, fills the second slot. An element
		/// without a host canvas is skipped, which leaves the copy in free mode.
		/// </summary>
		protected override object CreateInstance(bool copyPoints = true)
		{
			MeasureAnnotation copy;
			copy = new MeasureAnnotation(StringDecoder.DecryptString(428062858), Style, copyPoints);
			copy.arrowsInward = arrowsInward;
			copy.angle = angle;
			copy.text = text;
			copy.textFormat = textFormat;
			copy.textPosition = Point3DExtensions.Copy(textPosition);
			copy.AttachFirst(firstElement, firstAnchor);
			copy.AttachFirst(secondElement, secondAnchor);
			// The snapshot and arrowPolygons references are shared with the source rather than
			// cloned. BuildGeometry replaces the polygon contents on the next build.
			copy.firstSnapshot = firstSnapshot;
			copy.secondSnapshot = secondSnapshot;
			copy.lineStart = Point3DExtensions.Copy(lineStart);
			copy.lineEnd = Point3DExtensions.Copy(lineEnd);
			copy.leaderPoint = Point3DExtensions.Copy(leaderPoint);
			copy.extensionStart = Point3DExtensions.Copy(extensionStart);
			copy.extensionEnd = Point3DExtensions.Copy(extensionEnd);
			copy.baseStart = Point3DExtensions.Copy(baseStart);
			copy.baseEnd = Point3DExtensions.Copy(baseEnd);
			copy.arrowPolygons.AddRange(arrowPolygons);
			copy.fontSize = fontSize;
			copy.textBounds = textBounds;
			copy.layoutBounds = layoutBounds;
			copy.autoText = autoText;
			// Cleared so the next RefreshGeometry keeps the copied geometry instead of laying it
			// out from scratch.
			copy.initialLayout = false;
			copy.textFlipped = textFlipped;
			copy.textBelow = textBelow;
			copy.firstEdge = firstEdge;
			copy.secondEdge = secondEdge;
			copy.vertical = vertical;
			copy.firstAnchor = firstAnchor;
			copy.secondAnchor = secondAnchor;
			// This clears the copy's Points, not the source's.
			copy.Points.Clear();
			return copy;
		}

		/// <summary>
		/// Does the same field transfer as CreateInstance, but into this existing instance. Sources
		/// of any other type leave this object untouched.
		/// </summary>
		protected override void OnCopied(PathNode source)
		{
			if (source is MeasureAnnotation)
			{
				MeasureAnnotation other;
				other = (MeasureAnnotation) source;
				arrowsInward = other.arrowsInward;
				angle = other.angle;
				text = other.text;
				textFormat = other.textFormat;
				textPosition = Point3DExtensions.Copy(other.textPosition);
				AttachFirst(other.firstElement, other.firstAnchor);
				AttachFirst(other.secondElement, other.secondAnchor);
				firstSnapshot = other.firstSnapshot;
				secondSnapshot = other.secondSnapshot;
				lineStart = Point3DExtensions.Copy(other.lineStart);
				lineEnd = Point3DExtensions.Copy(other.lineEnd);
				leaderPoint = Point3DExtensions.Copy(other.leaderPoint);
				extensionStart = Point3DExtensions.Copy(other.extensionStart);
				extensionEnd = Point3DExtensions.Copy(other.extensionEnd);
				baseStart = Point3DExtensions.Copy(other.baseStart);
				baseEnd = Point3DExtensions.Copy(other.baseEnd);
				// Appends rather than replaces. The list is cleared at the start of the next
				// geometry build.
				arrowPolygons.AddRange(other.arrowPolygons);
				fontSize = other.fontSize;
				textBounds = other.textBounds;
				layoutBounds = other.layoutBounds;
				autoText = other.autoText;
				initialLayout = false;
				textFlipped = other.textFlipped;
				textBelow = other.textBelow;
				firstEdge = other.firstEdge;
				secondEdge = other.secondEdge;
				vertical = other.vertical;
				firstAnchor = other.firstAnchor;
				secondAnchor = other.secondAnchor;
			}
		}

		public override void Dispose()
		{
			textRenderer = null;
			base.Dispose();
		}

		public override BufferManager GetStyle()
		{
			return base.GetStyle();
		}

		/// <summary>
		/// The renderer is created from the new style's device before the base call. Its point size
		/// is fontSize times the current Scale.
		/// </summary>
		public override void SetStyle(BufferManager style)
		{
			textRenderer = style.Device2().CreateTextRenderer(fontName, fontSize * Scale, italic, bold);
			textRenderer.IsEnabled = false;
			base.SetStyle(style);
		}

		/// <summary>
		/// The old renderer is released to the given style's device before a replacement is created
		/// at the current Scale.
		/// </summary>
		public override void Apply(BufferManager style, BufferFactory factory)
		{
			base.Apply(style, factory);

			if (textRenderer != null)
			{
				style.Device2().ReleaseTextRenderer(textRenderer);
			}

			textRenderer = style.Device2().CreateTextRenderer(fontName, fontSize * Scale, italic, bold);
			textRenderer.IsEnabled = false;
		}

		protected override PathNode CreateEmpty()
		{
			return new MeasureAnnotation(StringDecoder.DecryptString2(920046895), Style, true);
		}

		/// <summary>
		/// Elements without a host canvas are ignored. The first accepted element fills the first
		/// slot. A later, different element fills or overwrites the second slot. Passing the
		/// current first element again only resubscribes its layer.
		/// </summary>
		public void AttachFirst(PathNode element, Point3D anchor)
		{
			if (element == null || element.GetHostCanvas() == null)
			{
				return;
			}

			if (firstElement == null)
			{
				firstElement = element;
				firstSnapshot = (PathNode) firstElement.Clone();
				firstAnchor = anchor;
			}
			else if (firstElement != element)
			{
				secondElement = element;
				secondSnapshot = (PathNode) secondElement.Clone();
				secondAnchor = anchor;
			}

			SubscribeLayer(element);
		}

		private void SubscribeLayer(PathNode element)
		{
			if (element != null && element.GetHostCanvas() != null)
			{
				if (!layers.Contains(element.GetHostCanvas()))
				{
					layers.Add(element.GetHostCanvas());
					element.GetHostCanvas().Replaced += OnShapeReplaced;
					element.GetHostCanvas().Removed += OnShapeRemoved;
					element.GetHostCanvas().Changed += OnShapesChanged;
				}
			}
		}

		/// <summary>
		/// Detaches the handlers but keeps the list's entries. RefreshGeometry resubscribes only
		/// when the list is empty.
		/// </summary>
		private void UnsubscribeLayers()
		{
			foreach (Layer3 layer in layers)
			{
				layer.Replaced -= OnShapeReplaced;
				layer.Removed -= OnShapeRemoved;
				layer.Changed -= OnShapesChanged;
			}
		}

		/// <summary>
		/// When any changed shape is one of the measured elements, the annotation stops listening
		/// and removes itself from its host canvas.
		/// </summary>
		private void OnShapesChanged(object sender, ShapeEventArgs e)
		{
			foreach (PathNode shape in e.GetShapes())
			{
				if (shape == firstElement || shape == secondElement)
				{
					UnsubscribeLayers();

					if (GetHostCanvas() != null)
					{
						GetHostCanvas().Detach(this);
					}
				}
			}
		}

		/// <summary>
		/// Works like OnShapesChanged, but for a single removed shape.
		/// </summary>
		private void OnShapeRemoved(object sender, ShapeEventArgs e)
		{
			if (e.GetShape() == firstElement || e.GetShape() == secondElement)
			{
				UnsubscribeLayers();

				if (GetHostCanvas() != null)
				{
					GetHostCanvas().Detach(this);
				}
			}
		}

		/// <summary>
		/// Keeps the dimension in step with a replaced element. Unrelated shapes return early,
		/// before UpdateLayout. Each branch compares against the snapshot and then refreshes it, so
		/// the next event sees only new changes.
		/// </summary>
		private void OnShapeReplaced(object sender, ShapeEventArgs e)
		{
			if (e.GetShape() != firstElement && e.GetShape() != secondElement)
			{
				return;
			}

			if (firstElement != null)
			{
				if (firstElement.GetAnchor() == ElementKind.Circle)
				{
					if (firstElement.GetPointSet()[0] != firstSnapshot.GetPointSet()[0])
					{
						Point3D oldCenter = firstSnapshot.GetPointSet()[0];
						Point3D newCenter = firstElement.GetPointSet()[0];
						// The offset is old minus new, and it is subtracted, so the points move by
						// new minus old. Example: a center moving from (10,0) to (13,4) gives
						// offset (-3,-4) and shifts the text by (+3,+4).
						Point3D offset = new Point3D(oldCenter.X - newCenter.X, oldCenter.Y - newCenter.Y, 0);

						textPosition = new Point3D(textPosition.X - offset.X, textPosition.Y - offset.Y, 0);
						lineStart = new Point3D(lineStart.X - offset.X, lineStart.Y - offset.Y, 0);
						lineEnd = new Point3D(lineEnd.X - offset.X, lineEnd.Y - offset.Y, 0);
						leaderPoint = new Point3D(leaderPoint.X - offset.X, leaderPoint.Y - offset.Y, 0);
					}
					else
					{
						// Same center means the radius changed, so the current dimension line is
						// re-intersected with the circle. Whenever any hit exists, hits[1] is read
						// as well.
						Point3D[] hits = new SlopeLine(lineStart, lineEnd).IntersectCircle(firstElement.GetPointSet()[0], ((BallNode) firstElement).GetRadius());

						if (hits.Length > 0)
						{
							// Keeps the orientation: whichever end was nearer hits[0] takes it, so
							// the diameter does not swap ends.
							if (Point3DExtensions.Distance3D(lineStart, hits[0]) < Point3DExtensions.Distance3D(lineEnd, hits[0]))
							{
								lineStart = hits[0];
								lineEnd = hits[1];
							}
							else
							{
								lineStart = hits[1];
								lineEnd = hits[0];
							}
						}
					}

					firstSnapshot = (PathNode) firstElement.Clone();
				}
				else if (firstElement.GetAnchor() == ElementKind.Line)
				{
					if (secondElement == null)
					{
						SweepShape line = (SweepShape) firstElement;
						SweepShape previous = (SweepShape) firstSnapshot;

						// Both end points changed means the line was moved as a whole, so every
						// derived point is shifted by the change of its EndPoint. If only one end
						// changed, only that side is rebuilt.
						if (line.GetPointSet()[0] != previous.GetPointSet()[0] && line.GetPointSet()[1] != previous.GetPointSet()[1])
						{
							Point3D offset = new Point3D(previous.EndPoint().X - line.EndPoint().X, previous.EndPoint().Y - line.EndPoint().Y, 0);

							textPosition = new Point3D(textPosition.X - offset.X, textPosition.Y - offset.Y, 0);
							lineStart = new Point3D(lineStart.X - offset.X, lineStart.Y - offset.Y, 0);
							lineEnd = new Point3D(lineEnd.X - offset.X, lineEnd.Y - offset.Y, 0);
							leaderPoint = new Point3D(leaderPoint.X - offset.X, leaderPoint.Y - offset.Y, 0);
							extensionStart = new Point3D(extensionStart.X - offset.X, extensionStart.Y - offset.Y, 0);
							extensionEnd = new Point3D(extensionEnd.X - offset.X, extensionEnd.Y - offset.Y, 0);
							baseStart = new Point3D(baseStart.X - offset.X, baseStart.Y - offset.Y, 0);
							baseEnd = new Point3D(baseEnd.X - offset.X, baseEnd.Y - offset.Y, 0);
						}
						else if (line.GetPointSet()[0] != previous.GetPointSet()[0])
						{
							OnLineStartMoved();
						}
						else if (line.GetPointSet()[1] != previous.GetPointSet()[1])
						{
							OnLineEndMoved();
						}

						firstSnapshot = (PathNode) firstElement.Clone();
					}
					else
					{
						// These casts run before any check, so in two-element mode both elements
						// must be SweepShape instances.
						SweepShape line = (SweepShape) firstElement;
						SweepShape previous = (SweepShape) firstSnapshot;
						SweepShape secondLine = (SweepShape) secondElement;
						SweepShape secondPrevious = (SweepShape) secondSnapshot;

						// Updates only happen when both nearest edges were found. The anchors are
						// then set to the current segment points, so they are the baseline for the
						// next comparison.
						if (firstEdge != -1 && secondEdge != -1)
						{
							Point3D first = firstElement.GetSegmentPoint(firstEdge);
							Point3D second = secondElement.GetSegmentPoint(secondEdge);

							if (firstAnchor != first && secondAnchor != second)
							{
								Point3D offset = new Point3D(previous.EndPoint().X - line.EndPoint().X, previous.EndPoint().Y - line.EndPoint().Y, 0);

								textPosition = new Point3D(textPosition.X - offset.X, textPosition.Y - offset.Y, 0);
								lineStart = new Point3D(lineStart.X - offset.X, lineStart.Y - offset.Y, 0);
								lineEnd = new Point3D(lineEnd.X - offset.X, lineEnd.Y - offset.Y, 0);
								leaderPoint = new Point3D(leaderPoint.X - offset.X, leaderPoint.Y - offset.Y, 0);
								extensionStart = new Point3D(extensionStart.X - offset.X, extensionStart.Y - offset.Y, 0);
								extensionEnd = new Point3D(extensionEnd.X - offset.X, extensionEnd.Y - offset.Y, 0);
								baseStart = new Point3D(baseStart.X - offset.X, baseStart.Y - offset.Y, 0);
								baseEnd = new Point3D(baseEnd.X - offset.X, baseEnd.Y - offset.Y, 0);
							}
							else if (firstAnchor != first)
							{
								UpdateFirstAttachment();
							}
							else if (secondAnchor != second)
							{
								UpdateSecondAttachment();
							}

							firstAnchor = first;
							secondAnchor = second;
						}

						firstSnapshot = (PathNode) firstElement.Clone();
						secondSnapshot = (PathNode) secondElement.Clone();
					}
				}
			}

			UpdateLayout();
		}

		/// <summary>
		/// Sets fontChanged so the layout rebuild below recreates the text renderer.
		/// </summary>
		public new void GetLocked()
		{
			fontChanged = true;
			UpdateLayout();
		}

		public override bool Finish()
		{
			// Resetting Scale makes UpdateTextRenderer see a mismatch with the viewport scale,
			// unless that scale is 1, and rebuild the renderer.
			Scale = 1;
			return base.Finish();
		}

		protected override void RefreshGeometry()
		{
			// Resolves elements saved by z-order once a host canvas exists. The second id is only
			// tried together with the first. The saved anchors are reused.
			if (pendingFirstId != -1 && GetHostCanvas() != null)
			{
				AttachFirst(GetHostCanvas().FindById(pendingFirstId, true), firstAnchor);

				if (pendingSecondId != -1)
				{
					AttachFirst(GetHostCanvas().FindById(pendingSecondId, true), secondAnchor);
				}

				pendingFirstId = -1;
				pendingSecondId = -1;
				// The loaded geometry is kept instead of being reset, and the renderer is rebuilt
				// for the loaded font.
				initialLayout = false;
				fontChanged = true;
			}

			// Covers annotations whose elements were set before any layer subscription took place.
			if (layers.Count == 0)
			{
				SubscribeLayer(firstElement);
				SubscribeLayer(secondElement);
			}

			BuildGeometry(initialLayout);
			base.RefreshGeometry();
		}

		protected override void UpdateLayout()
		{
			BuildGeometry(false);
			base.UpdateLayout();
		}

		/// <summary>
		/// The old mesh is released before a builder allocates a new one under Key.
		/// UpdateTextRenderer must run first, because CreateLeader measures text through
		/// ComputeBounds2. With one element that is neither a circle nor a line, no mesh is built.
		/// </summary>
		private void BuildGeometry(bool reset)
		{
			Style.ReleaseMesh(Key);
			UpdateTextRenderer();

			if (firstElement == null || secondElement != null)
			{
				BuildFreeGeometry(reset);
			}
			else if (firstElement.GetAnchor() == ElementKind.Circle)
			{
				BuildCircleGeometry(reset);
			}
			else if (firstElement.GetAnchor() == ElementKind.Line)
			{
				BuildLineGeometry(reset);
			}

			ComputeBounds2();
		}

		/// <summary>
		/// The mesh holds 10 vertices: 2 for the diameter, 3 and 3 for the arrowheads, and 2 for
		/// the leader. Render relies on this order: lines at 0, triangles from 2, and the leader at
		/// 8.
		/// </summary>
		private void BuildCircleGeometry(bool reset)
		{
			BallNode circle;
			double diameter;

			arrowPolygons.Clear();
			circle = (BallNode) firstElement;

			if (reset)
			{
				// The negative radius puts lineEnd on the opposite side of the center, so the
				// segment is a full diameter in direction angle, which is 315 for a new
				// annotation.
				lineStart = Point3DExtensions.OffsetByPolar(circle.GetCenter(), angle, circle.GetRadius());
				lineEnd = Point3DExtensions.OffsetByPolar(circle.GetCenter(), angle, -circle.GetRadius());
			}

			Key = Style.AllocateMesh(10, Style.Device2().VertexFormat(), false);
			Style.UploadData(Key, new ColoredVertex[] {new ColoredVertex(lineStart, ActiveColor), new ColoredVertex(lineEnd, ActiveColor)});
			Style.UploadData(Key, CreateArrowHead(lineStart, lineEnd));
			Style.UploadData(Key, CreateArrowHead(lineEnd, lineStart));

			if (autoText)
			{
				diameter = circle.GetRadius() * 2;
				text = diameter.ToString(textFormat);
			}

			// On reset the format and text are set again after the autoText block, so a fresh
			// annotation always shows the diameter in the reset format.
			if (reset)
			{
				textFormat = StringDecoder.DecryptString(428062935);
				diameter = circle.GetRadius() * 2;
				text = diameter.ToString(textFormat);
				textPosition = Point3DExtensions.Midpoint(lineStart, lineEnd);
			}

			// The leader is uploaded last, because it depends on textPosition and on the text
			// measured just above.
			Style.UploadData(Key, CreateLeader(lineEnd, lineStart));
		}

		/// <summary>
		/// The mesh holds 14 vertices: three 2-vertex lines (dimension line and two extension
		/// lines), the 2-vertex leader, then two 3-vertex arrowheads. Render draws 4 lines from
		/// vertex 0 and 2 triangles from vertex 8.
		/// </summary>
		private void BuildLineGeometry(bool reset)
		{
			SweepShape line;
			double length;

			arrowPolygons.Clear();
			line = (SweepShape) firstElement;

			// On reset all three point pairs sit on the measured line, so the extension lines have
			// zero length until the user drags the dimension away. The angle follows the line's
			// bearing.
			if (reset)
			{
				lineStart = line.GetMinPoint();
				lineEnd = line.GetMaxPoint();
				extensionStart = line.GetMinPoint();
				extensionEnd = line.GetMaxPoint();
				baseStart = line.GetMinPoint();
				baseEnd = line.GetMaxPoint();
				angle = Point3DExtensions.Bearing(lineStart, lineEnd);
			}

			Key = Style.AllocateMesh(14, Style.Device2().VertexFormat(), false);
			Style.UploadData(Key, Culture(lineStart, lineEnd));
			Style.UploadData(Key, Culture(baseStart, extensionStart));
			Style.UploadData(Key, Culture(baseEnd, extensionEnd));
			// The text formatting in this method is bracketed by NumberFormatScope.Enter and
			// Leave, which must stay paired.
			NumberFormatScope.Enter();

			if (autoText)
			{
				// The measured value is the line's GetOpacity result, formatted with textFormat.
				length = line.GetOpacity();
				text = length.ToString(textFormat);
			}

			if (reset)
			{
				textFormat = StringDecoder.DecodeString(1390533140);
				length = line.GetOpacity();
				text = length.ToString(textFormat);
				textPosition = Point3DExtensions.Midpoint(lineStart, lineEnd);
			}

			NumberFormatScope.Leave();
			Style.UploadData(Key, CreateLeader(lineEnd, lineStart));
			Style.UploadData(Key, CreateArrowHead(lineStart, lineEnd));
			Style.UploadData(Key, CreateArrowHead(lineEnd, lineStart));
		}

		/// <summary>
		/// Used with two elements, or with no element, in which case the first and last entries of
		/// Points are used. Same 14-vertex layout as BuildLineGeometry. The text shows the straight
		/// distance between lineStart and lineEnd.
		/// </summary>
		private void BuildFreeGeometry(bool reset)
		{
			double distance;

			arrowPolygons.Clear();
			// This is null unless firstElement is a SweepShape.
			SweepShape line = firstElement as SweepShape;

			if (reset)
			{
				if (firstElement != null)
				{
					// The element is made visible for the nearest-edge search and hidden again
					// afterwards. If no edge is found, the raw anchor becomes the end point.
					firstElement.SetIsVisible(true);
					firstEdge = firstElement.FindNearestEdge(firstAnchor);

					if (firstEdge > -1)
					{
						lineStart = firstElement.GetSegmentPoint(firstEdge);
					}
					else
					{
						lineStart = firstAnchor;
					}

					firstElement.SetIsVisible(false);
				}
				else if (Points.Count > 0)
				{
					firstAnchor = Points.First();
					lineStart = firstAnchor;
				}

				if (secondElement != null)
				{
					secondElement.SetIsVisible(true);
					secondEdge = secondElement.FindNearestEdge(secondAnchor);

					if (secondEdge > -1)
					{
						lineEnd = secondElement.GetSegmentPoint(secondEdge);
					}
					else
					{
						lineEnd = secondAnchor;
					}

					secondElement.SetIsVisible(false);
				}
				else if (Points.Count > 0)
				{
					secondAnchor = Points.Last();
					lineEnd = secondAnchor;
				}

				extensionStart = lineStart;
				extensionEnd = lineEnd;
				baseStart = lineStart;
				baseEnd = lineEnd;

				// The start angle is 0 unless both ends share an X value. Example: (0,0) and
				// (0,10) give 180.
				if (lineStart.X != lineEnd.X)
				{
					angle = 0;
				}
				else
				{
					angle = 180;
				}
			}

			Key = Style.AllocateMesh(14, Style.Device2().VertexFormat(), false);
			Style.UploadData(Key, Culture(lineStart, lineEnd));
			Style.UploadData(Key, Culture(baseStart, extensionStart));
			Style.UploadData(Key, Culture(baseEnd, extensionEnd));
			NumberFormatScope.Enter();

			if (autoText)
			{
				distance = Point3DExtensions.Distance3D(lineStart, lineEnd);
				text = distance.ToString(textFormat);
			}

			if (reset)
			{
				textFormat = StringDecoder.DecodeString(1390533140);
				distance = Point3DExtensions.Distance3D(lineStart, lineEnd);
				text = distance.ToString(textFormat);
				textPosition = Point3DExtensions.Midpoint(lineStart, lineEnd);
			}

			NumberFormatScope.Leave();
			Style.UploadData(Key, CreateLeader(lineEnd, lineStart));
			Style.UploadData(Key, CreateArrowHead(lineStart, lineEnd));
			Style.UploadData(Key, CreateArrowHead(lineEnd, lineStart));
		}

		/// <summary>
		/// Computes layoutBounds, the world-space box of the rotated text, and Bounds, which covers
		/// the mode's points plus that box. Returns early while no text renderer exists.
		/// </summary>
		protected override void ComputeBounds2()
		{
			Point3D textAnchor;
			Matrix transform;
			List<Point3D> corners;
			double minX, minY, maxX, maxY, margin;

			if (textRenderer == null)
			{
				return;
			}

			// The text sits Zoom*UnitScale away from textPosition, perpendicular to the angle.
			// With textBelow it sits on the other side and is also shifted down by its height.
			textAnchor = Point3DExtensions.OffsetByPolar(textPosition, angle - 90, Zoom * CurveGeometry.UnitScale);
			transform = Matrix.Identity;
			layoutBounds = textRenderer.MeasureText(text);
			// The measurement is taken at Scale times the font size, so dividing by Scale brings
			// it back to world units before it is centered and rotated.
			layoutBounds.Scale(1 / Scale, 1 / Scale);
			transform.Translate(-layoutBounds.Width / 2, 0);

			if (textBelow)
			{
				transform.Translate(0, -layoutBounds.Height);
				textAnchor = Point3DExtensions.OffsetByPolar(textPosition, angle + 90, Zoom * CurveGeometry.UnitScale);
			}

			transform.Rotate(-angle);
			transform.Translate(textAnchor.X, textAnchor.Y);
			layoutBounds.Transform(transform);
			corners = new List<Point3D>();

			// A circle dimension has no extension lines, so only its end points and the text
			// position count.
			if (firstElement == null || secondElement != null)
			{
				corners.Add(lineStart);
				corners.Add(lineEnd);
				corners.Add(extensionStart);
				corners.Add(extensionEnd);
				corners.Add(baseStart);
				corners.Add(baseEnd);
				corners.Add(textPosition);
			}
			else if (firstElement.GetAnchor() == ElementKind.Circle)
			{
				corners.Add(lineStart);
				corners.Add(lineEnd);
				corners.Add(textPosition);
			}
			else if (firstElement.GetAnchor() == ElementKind.Line)
			{
				corners.Add(lineStart);
				corners.Add(lineEnd);
				corners.Add(extensionStart);
				corners.Add(extensionEnd);
				corners.Add(baseStart);
				corners.Add(baseEnd);
				corners.Add(textPosition);
			}

			minX = double.MaxValue;
			minY = double.MaxValue;
			maxX = double.MinValue;
			maxY = double.MinValue;

			foreach (Point3D point in corners)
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

			// If no corner was added, the min and max values stay at their extremes and the Rect
			// constructor throws on the negative size. The catch then leaves Bounds as it was.
			try
			{
				Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);

				// A purely horizontal or vertical dimension would give a zero-area box, so it is
				// inflated by the viewport's unit size.
				if (Bounds.Width == 0 || Bounds.Height == 0)
				{
					Bounds.Inflate(Style.Device2().GetViewport().UnitSize, Style.Device2().GetViewport().UnitSize);
				}

				Bounds.Union(layoutBounds);
			}
			catch
			{
			}

			ClipBounds = Rect.Empty;

			// ClipBounds was just emptied, so this test passes on every call. The clip box is
			// rebuilt from non-empty Bounds, padded by 2*DefaultScale on each side.
			if (Scale != Style.Device2().GetViewport().Scale() || ClipBounds.IsEmpty)
			{
				if (!Bounds.IsEmpty)
				{
					margin = 2 * DefaultScale;

					ClipBounds = new Rect(Bounds.X - margin, Bounds.Y - margin, Bounds.Width + 2 * margin, Bounds.Height + 2 * margin);
				}
			}
		}

		/// <summary>
		/// Returns the leader segment from leaderPoint to the middle of from–to. ComputeBounds2
		/// runs first so layoutBounds is current. While IsBatching is set, the stored leaderPoint
		/// is reused, and the flag is cleared in either case.
		/// </summary>
		private ColoredVertex[] CreateLeader(Point3D from, Point3D to)
		{
			SlopeLine line;

			ComputeBounds2();
			line = new SlopeLine(from, to);

			if (!IsBatching)
			{
				// Text left at the midpoint gives a zero-length leader.
				if (textPosition == Point3DExtensions.Midpoint(from, to))
				{
					leaderPoint = textPosition;
				}
				else if (Math.Abs(from.X - to.X) > Math.Abs(from.Y - to.Y))
				{
					if (layoutBounds.Right < from.X)
					{
						Point3D top = line.ProjectCoordinates(layoutBounds.Right, Bounds.Top);
						Point3D bottom = line.ProjectCoordinates(layoutBounds.Right, Bounds.Bottom);
						leaderPoint = top.X < bottom.X ? top : bottom;
					}
					else
					{
						Point3D top = line.ProjectCoordinates(layoutBounds.Left, Bounds.Top);
						Point3D bottom = line.ProjectCoordinates(layoutBounds.Left, Bounds.Bottom);
						leaderPoint = top.X > bottom.X ? top : bottom;
					}
				}
				else if (layoutBounds.Bottom > from.Y)
				{
					Point3D left = line.ProjectCoordinates(layoutBounds.Left, Bounds.Bottom);
					Point3D right = line.ProjectCoordinates(layoutBounds.Right, Bounds.Bottom);
					leaderPoint = left.Y > right.Y ? left : right;
				}
				else
				{
					Point3D left = line.ProjectCoordinates(layoutBounds.Left, Bounds.Top);
					Point3D right = line.ProjectCoordinates(layoutBounds.Right, Bounds.Top);
					leaderPoint = left.Y < right.Y ? left : right;
				}
			}

			IsBatching = false;
			return new ColoredVertex[] {new ColoredVertex(leaderPoint, ActiveColor), new ColoredVertex(Point3DExtensions.Midpoint(from, to), ActiveColor)};
		}

		/// <summary>
		/// Builds a triangle with its tip at `tip` and its base 3*UnitScale along the tip–target
		/// direction, with the sign set by arrowsInward. The base is 2*UnitScale wide. The same
		/// corners go into arrowPolygons for PDF output and into the returned vertices.
		/// </summary>
		private ColoredVertex[] CreateArrowHead(Point3D tip, Point3D target)
		{
			double length, bearing;
			Point3D basePoint;

			if (arrowsInward)
			{
				length = -3 * CurveGeometry.UnitScale;
			}
			else
			{
				length = 3 * CurveGeometry.UnitScale;
			}

			bearing = Point3DExtensions.Bearing(tip, target);
			basePoint = Point3DExtensions.OffsetTowards(tip, target, length);

			arrowPolygons.Add(new XPoint[] {ToXPoint(tip), ToXPoint(Point3DExtensions.OffsetByPolar(basePoint, bearing + 90, CurveGeometry.UnitScale)), ToXPoint(Point3DExtensions.OffsetByPolar(basePoint, bearing - 90, CurveGeometry.UnitScale))});

			return new ColoredVertex[] {new ColoredVertex(tip, ActiveColor), new ColoredVertex(Point3DExtensions.OffsetByPolar(basePoint, bearing + 90, CurveGeometry.UnitScale), ActiveColor), new ColoredVertex(Point3DExtensions.OffsetByPolar(basePoint, bearing - 90, CurveGeometry.UnitScale), ActiveColor)};
		}

		/// <summary>
		/// Builds a plain two-vertex segment in ActiveColor. Being virtual, it lets subclasses
		/// change how dimension and extension lines are emitted.
		/// </summary>
		protected virtual ColoredVertex[] Culture(Point3D start, Point3D end)
		{
			return new ColoredVertex[] {new ColoredVertex(start, ActiveColor), new ColoredVertex(end, ActiveColor)};
		}

		/// <summary>
		/// Rebuilds the renderer when the viewport scale changed, when a font setting changed, or
		/// when there is none. A named font is sized fontSize*Scale, for example 3.5 at scale 2
		/// gives 7.
		/// </summary>
		private void UpdateTextRenderer()
		{
			if (Scale != Style.Device2().GetViewport().Scale() || fontChanged || textRenderer == null)
			{
				Scale = Style.Device2().GetViewport().Scale();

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
					textRenderer = Style.Device2().CreateTextRenderer(fontName, fontSize * Scale, italic, bold);
				}

				// Text size depends on the renderer, so the bounds are measured again before the
				// flag is cleared.
				ComputeBounds2();
				fontChanged = false;
			}
		}

		public override void Render()
		{
			Point3D anchor;
			SlimDX.Vector2 screen;
			Matrix3D transform;

			// Draws nothing until the saved element references have been resolved.
			if (pendingFirstId != -1)
			{
				return;
			}

			UpdateTextRenderer();
			textRenderer.IsEnabled = false;

			// These vertex ranges must match the upload order in the geometry builders.
			if (firstElement != null && secondElement == null && firstElement.GetAnchor() == ElementKind.Circle)
			{
				Style.SetVertexRange(Key, Style.Device2().LinePrimitive(), 0, 1);
				Style.SetVertexRange(Key, Style.Device2().TrianglePrimitive(), 2, 2);
				Style.SetVertexRange(Key, Style.Device2().LinePrimitive(), 8, 1);

				if (text == null)
				{
					return;
				}

				anchor = Point3DExtensions.OffsetByPolar(textPosition, angle - 90, Zoom * CurveGeometry.UnitScale);
				screen = Style.Device2().GetViewport().ToDevice(anchor.X, anchor.Y);
				transform = Matrix3D.Identity;
				// The rotation is applied before the translation to device coordinates, so the
				// text turns about its own anchor. Drawing at negative half width and negative
				// height centers it above that anchor.
				transform.Rotate(new Quaternion(new Vector3D(0, 0, 1), angle));
				transform.Translate(new Vector3D(screen.X, screen.Y, 0));
				textBounds = textRenderer.MeasureText(text);
				textRenderer.Transform = transform;
				textRenderer.DrawText(text, ActiveColor, -textBounds.Width / 2, -textBounds.Height);
			}
			else if (firstElement == null || secondElement != null || firstElement.GetAnchor() == ElementKind.Line)
			{
				Style.SetVertexRange(Key, Style.Device2().LinePrimitive(), 0, 4);
				Style.SetVertexRange(Key, Style.Device2().TrianglePrimitive(), 8, 2);

				if (text == null)
				{
					return;
				}

				anchor = Point3DExtensions.OffsetByPolar(textPosition, angle - 90, Zoom * CurveGeometry.UnitScale);
				screen = Style.Device2().GetViewport().ToDevice(anchor.X, anchor.Y);
				transform = Matrix3D.Identity;
				textBounds = textRenderer.MeasureText(text);

				// A flipped label is turned 180 degrees and shifted by its height so it stays on
				// the same side of the line.
				if (textFlipped)
				{
					transform.Rotate(new Quaternion(new Vector3D(0, 0, 1), 180));
					transform.Translate(new Vector3D(0, -textBounds.Height, 0));
				}

				if (textBelow)
				{
					transform.Translate(new Vector3D(0, textBounds.Height, 0));
					anchor = Point3DExtensions.OffsetByPolar(textPosition, angle + 90, Zoom * CurveGeometry.UnitScale);
					screen = Style.Device2().GetViewport().ToDevice(anchor.X, anchor.Y);
				}

				transform.Rotate(new Quaternion(new Vector3D(0, 0, 1), angle));
				transform.Translate(new Vector3D(screen.X, screen.Y, 0));
				textRenderer.Transform = transform;
				textRenderer.DrawText(text, ActiveColor, -textBounds.Width / 2, -textBounds.Height);
			}
		}

		/// <summary>
		/// Draws into a PDF page using the stored geometry and arrowPolygons; nothing is
		/// recomputed. Dimensions whose Bounds lie fully outside the clip are skipped.
		/// </summary>
		protected override void OnDraw(XGraphics graphics, double zoom, TORVITRO.GraphicsUnit unit, double scale, Rect clip)
		{
			XPen pen;
			XBrush brush;
			Point3D anchor;
			XPoint position;
			XFont font;
			XSize size;

			if (!clip.Contains(Bounds) && !clip.IntersectsWith(Bounds))
			{
				return;
			}

			// Lines are drawn with a 0.35 mm pen in FillColor.
			pen = new XPen(XColor.FromArgb(FillColor.A, FillColor.R, FillColor.G, FillColor.B), XUnit.FromMillimeter(0.35).Point);
			graphics.DrawLine(pen, ToPdfPointFrom3D(lineStart, unit, scale), ToPdfPointFrom3D(lineEnd, unit, scale));
			graphics.DrawLine(pen, ToPdfPointFrom3D(Point3DExtensions.Midpoint(lineStart, lineEnd), unit, scale), ToPdfPointFrom3D(leaderPoint, unit, scale));

			// Extension lines are drawn only when there is no first element or the first element
			// is a line.
			if (firstElement == null || firstElement.GetAnchor() == ElementKind.Line)
			{
				graphics.DrawLine(pen, ToPdfPointFrom3D(extensionStart, unit, scale), ToPdfPointFrom3D(baseStart, unit, scale));
				graphics.DrawLine(pen, ToPdfPointFrom3D(extensionEnd, unit, scale), ToPdfPointFrom3D(baseEnd, unit, scale));
			}

			brush = new XSolidBrush(XColor.FromArgb(FillColor.A, FillColor.R, FillColor.G, FillColor.B));

			foreach (XPoint[] polygon in arrowPolygons)
			{
				XPoint[] points = new XPoint[polygon.Length];

				for (int i = 0; i < points.Length; i++)
				{
					points[i] = ToPdfPointFromXPoint(polygon[i], unit, scale);
				}

				graphics.DrawPolygon(brush, points, XFillMode.Winding);
			}

			if (text == null)
			{
				return;
			}

			anchor = Point3DExtensions.OffsetByPolar(textPosition, angle - 90, Zoom * CurveGeometry.UnitScale);
			position = ToPdfPointFromXY(anchor.X, anchor.Y, unit, scale);

			if (useDefaultFont)
			{
				font = CreateXFont(Scale);
			}
			else
			{
				XFontStyleEx style = XFontStyleEx.Regular;

				if (bold)
				{
					style |= XFontStyleEx.Bold;
				}

				if (italic)
				{
					style |= XFontStyleEx.Italic;
				}

				// A named font uses fontSize as millimetres converted to points, so the PDF size
				// does not depend on the screen Scale.
				font = new XFont(fontName, XUnit.FromMillimeter(fontSize).Point, style);
			}

			size = graphics.MeasureString(text, font);
			// Save and Restore limit the text translations and rotations to this label.
			graphics.Save();

			if (textBelow)
			{
				anchor = Point3DExtensions.OffsetByPolar(textPosition, angle + 90, Zoom * CurveGeometry.UnitScale);
				position = ToPdfPointFromXY(anchor.X, anchor.Y, unit, scale);
			}

			graphics.TranslateTransform(position.X, position.Y);
			graphics.RotateTransform(angle);

			if (textBelow)
			{
				graphics.TranslateTransform(0, size.Height);
			}

			if (textFlipped)
			{
				graphics.TranslateTransform(0, -size.Height);
				graphics.RotateTransform(180);
			}

			graphics.DrawString(text, font, brush, -size.Width / 2, -ConvertToPoints(Zoom * CurveGeometry.UnitScale, unit));
			graphics.Restore();
		}

		protected override void DrawContents(XGraphics graphics, double zoom, TORVITRO.GraphicsUnit unit, double scale, Rect clip)
		{
			OnDraw(graphics, zoom, unit, scale, clip);
		}

		/// <summary>
		/// Returns a text corner point: the origin is offset by half the text width and by the text
		/// height plus the Zoom gap, rotated by angle, then moved to textPosition. The cached
		/// renderer is released first, so the next UpdateTextRenderer rebuilds it.
		/// </summary>
		public new Point3D GetMaxPoint()
		{
			Point3D point;
			Matrix3D transform;
			TextRendererBase renderer;
			Rect size;

			point = new Point3D();
			transform = Matrix3D.Identity;

			if (textRenderer != null)
			{
				Style.Device2().ReleaseTextRenderer(textRenderer);
				textRenderer = null;
			}

			if (useDefaultFont)
			{
				renderer = CreateText(1);
			}
			else
			{
				renderer = Style.Device2().CreateTextRenderer(fontName, fontSize, italic, bold);
			}

			size = renderer.MeasureText(text);
			transform.Translate(new Vector3D(size.Width / 2, -Zoom * CurveGeometry.UnitScale - size.Height, 0));
			transform.Rotate(new Quaternion(new Vector3D(0, 0, 1), angle));
			transform.Translate(new Vector3D(textPosition.X, textPosition.Y, 0));
			point = Point3D.Multiply(point, transform);
			return point;
		}

		/// <summary>
		/// Hits are the text box, either end within DefaultScale, or a point near the dimension
		/// line or the leader. Example with DefaultScale 1: for A(0,0), B(10,0) and P(5,1), AP+PB ≈
		/// 10.198 differs from AB by 0.198. That exceeds 0.1, so P misses.
		/// </summary>
		public override bool ContainsPoint(Point3D point)
		{
			if (Point3DExtensions.ContainsPoint(layoutBounds, point))
			{
				return true;
			}

			if (Point3DExtensions.Distance3D(lineStart, point) < DefaultScale)
			{
				return true;
			}

			if (Point3DExtensions.Distance3D(lineEnd, point) < DefaultScale)
			{
				return true;
			}

			if (Math.Abs(Point3DExtensions.Distance3D(lineStart, lineEnd) - (Point3DExtensions.Distance3D(point, lineStart) + Point3DExtensions.Distance3D(point, lineEnd))) < DefaultScale / 10)
			{
				return true;
			}

			Point3D middle = Point3DExtensions.Midpoint(lineStart, lineEnd);
			return Math.Abs(Point3DExtensions.Distance3D(leaderPoint, middle) - (Point3DExtensions.Distance3D(point, leaderPoint) + Point3DExtensions.Distance3D(point, middle))) < DefaultScale / 10;
		}

		/// <summary>
		/// Exposes one grip, the dimension line's midpoint, whatever index is asked for.
		/// </summary>
		public override List<Point3D> GetPoints(int index)
		{
			List<Point3D> points = new List<Point3D>();
			points.Add(Point3DExtensions.Midpoint(lineStart, lineEnd));
			return points;
		}

		/// <summary>
		/// Ends any drag, so the next drag decides afresh whether it moves the text.
		/// </summary>
		public override void OnUnloaded()
		{
			textDragged = false;
			dragging = false;
		}

		/// <summary>
		/// Moves every derived point by the offset, keeping Z at 0. The anchors are not moved. The
		/// method always reports success.
		/// </summary>
		protected override bool CanAddPoint(Point3D offset)
		{
			textPosition = new Point3D(textPosition.X + offset.X, textPosition.Y + offset.Y, 0);
			lineStart = new Point3D(lineStart.X + offset.X, lineStart.Y + offset.Y, 0);
			lineEnd = new Point3D(lineEnd.X + offset.X, lineEnd.Y + offset.Y, 0);
			leaderPoint = new Point3D(leaderPoint.X + offset.X, leaderPoint.Y + offset.Y, 0);
			extensionStart = new Point3D(extensionStart.X + offset.X, extensionStart.Y + offset.Y, 0);
			extensionEnd = new Point3D(extensionEnd.X + offset.X, extensionEnd.Y + offset.Y, 0);
			baseStart = new Point3D(baseStart.X + offset.X, baseStart.Y + offset.Y, 0);
			baseEnd = new Point3D(baseEnd.X + offset.X, baseEnd.Y + offset.Y, 0);
			return true;
		}

		/// <summary>
		/// Handles a drag step. A drag starts only inside ClipBounds and then continues regardless
		/// of position. Grabbing the text slides it along the dimension line; otherwise the
		/// dimension line moves to follow the pointer.
		/// </summary>
		public override void ResetWithPoints(Point3D start, Point3D point)
		{
			SlopeLine line;

			if (Point3DExtensions.ContainsPoint(ClipBounds, point) || dragging)
			{
				dragging = true;

				if (firstElement != null && firstElement.GetAnchor() == ElementKind.Circle)
				{
					if (textDragged || Point3DExtensions.ContainsPoint(layoutBounds, point))
					{
						line = new SlopeLine(lineStart, lineEnd);
						textPosition = line.ProjectPoint(point);
						textDragged = true;
					}
					else
					{
						BallNode circle = (BallNode) firstElement;
						// The diameter turns to point at the pointer, and the text is projected
						// back onto the new line.
						angle = Point3DExtensions.Bearing(point, circle.GetCenter());
						lineStart = Point3DExtensions.OffsetByPolar(circle.GetCenter(), angle, circle.GetRadius());
						lineEnd = Point3DExtensions.OffsetByPolar(circle.GetCenter(), angle, -circle.GetRadius());
						line = new SlopeLine(lineStart, lineEnd);
						textPosition = line.ProjectPoint(textPosition);
					}
				}
				else if (firstElement != null && firstElement.GetAnchor() == ElementKind.Line && secondElement == null)
				{
					if (textDragged || Point3DExtensions.ContainsPoint(layoutBounds, point))
					{
						line = new SlopeLine(lineStart, lineEnd);
						textPosition = line.ProjectPoint(point);
						textDragged = true;
					}
					else
					{
						// The pointer's perpendicular foot on the measured line gives the
						// direction and distance. The dimension line is that line shifted by this
						// offset, and the extension lines reach 1.5 units further.
						SlopeLine edge = new SlopeLine(firstElement.GetMinPoint(), firstElement.GetMaxPoint());
						Point3D foot = edge.ProjectPoint(point);
						double direction = Point3DExtensions.Bearing(foot, point);
						double distance = Point3DExtensions.Distance3D(foot, point);

						lineStart = Point3DExtensions.OffsetByPolar(firstElement.GetMinPoint(), direction, distance);
						lineEnd = Point3DExtensions.OffsetByPolar(firstElement.GetMaxPoint(), direction, distance);
						extensionStart = Point3DExtensions.OffsetByPolar(firstElement.GetMinPoint(), direction, distance + 1.5 * CurveGeometry.UnitScale);
						extensionEnd = Point3DExtensions.OffsetByPolar(firstElement.GetMaxPoint(), direction, distance + 1.5 * CurveGeometry.UnitScale);

						if (Point3DExtensions.Distance3D(firstElement.GetMinPoint(), lineStart) > 1.5 * CurveGeometry.UnitScale)
						{
							baseStart = Point3DExtensions.OffsetByPolar(firstElement.GetMinPoint(), direction, 1.5 * CurveGeometry.UnitScale);
							baseEnd = Point3DExtensions.OffsetByPolar(firstElement.GetMaxPoint(), direction, 1.5 * CurveGeometry.UnitScale);
						}
						else
						{
							baseStart = firstElement.GetMinPoint();
							baseEnd = firstElement.GetMaxPoint();
						}

						line = new SlopeLine(lineStart, lineEnd);
						textPosition = line.ProjectPoint(textPosition);
					}
				}
				else if (firstElement == null || firstElement.GetAnchor() == ElementKind.Line)
				{
					if (textDragged || Point3DExtensions.ContainsPoint(layoutBounds, point))
					{
						line = new SlopeLine(lineStart, lineEnd);
						textPosition = line.ProjectPoint(point);
						textDragged = true;
					}
					else
					{
						// The dominant movement since dragOrigin picks the axis. For anchors (0,0)
						// and (10,0) and a vertical drag to (5,8), the line runs from (0,8) to
						// (10,8), direction is 270 and angle is 360.
						bool verticalDrag = Math.Abs(dragOrigin.Y - point.Y) > Math.Abs(dragOrigin.X - point.X);
						double direction = 0;

						if (verticalDrag)
						{
							lineStart = new Point3D(firstAnchor.X, point.Y, 0);
							lineEnd = new Point3D(secondAnchor.X, point.Y, 0);
						}
						else
						{
							lineStart = new Point3D(point.X, firstAnchor.Y, 0);
							lineEnd = new Point3D(point.X, secondAnchor.Y, 0);
						}

						// Only direction 90 flips the text. If the pointer is level with the first
						// anchor on the chosen axis, direction stays 0.
						textFlipped = false;

						if (verticalDrag && firstAnchor.Y < lineStart.Y)
						{
							direction = 270;
						}
						else if (verticalDrag && firstAnchor.Y > lineStart.Y)
						{
							direction = 90;
							textFlipped = true;
						}
						else if (!verticalDrag && firstAnchor.X < lineStart.X)
						{
							direction = 0;
						}
						else if (!verticalDrag && firstAnchor.X > lineStart.X)
						{
							direction = 180;
						}

						extensionStart = Point3DExtensions.OffsetByPolar(lineStart, direction, 1.5 * CurveGeometry.UnitScale);
						extensionEnd = Point3DExtensions.OffsetByPolar(lineEnd, direction, 1.5 * CurveGeometry.UnitScale);

						if (Point3DExtensions.Distance3D(firstAnchor, lineStart) > 1.5 * CurveGeometry.UnitScale)
						{
							baseStart = Point3DExtensions.OffsetByPolar(firstAnchor, direction, 1.5 * CurveGeometry.UnitScale);
							baseEnd = Point3DExtensions.OffsetByPolar(secondAnchor, direction, 1.5 * CurveGeometry.UnitScale);
						}
						else
						{
							baseStart = firstAnchor;
							baseEnd = secondAnchor;
						}

						angle = direction + 90;

						// A change of axis recenters the text and collapses the leader, because
						// the old text position belongs to a perpendicular line.
						if (vertical != verticalDrag)
						{
							textPosition = Point3DExtensions.Midpoint(lineStart, lineEnd);
							leaderPoint = textPosition;
						}

						vertical = verticalDrag;
						line = new SlopeLine(lineStart, lineEnd);
						textPosition = line.ProjectPoint(textPosition);
					}
				}
			}

			if (dragCountdown-- == 0)
			{
				dragOrigin = point;
				dragCountdown = 50;
			}

			// ClipBounds is cleared before ComputeBounds2 and UpdateLayout rebuild the bounds for
			// the new geometry.
			ClipBounds = Rect.Empty;
			ComputeBounds2();
			UpdateLayout();
		}

		/// <summary>
		/// Keeps lineEnd and rebuilds the start side from the line's new minimum point. It uses the
		/// same offset that lineEnd has from the line's maximum point, so the dimension stays
		/// parallel at the same distance.
		/// </summary>
		private void OnLineStartMoved()
		{
			double direction, distance;
			SlopeLine line;

			angle = Point3DExtensions.Bearing(firstElement.GetMinPoint(), firstElement.GetMaxPoint());
			direction = Point3DExtensions.Bearing(firstElement.GetMaxPoint(), lineEnd);
			distance = Point3DExtensions.Distance3D(lineEnd, firstElement.GetMaxPoint());
			lineStart = Point3DExtensions.OffsetByPolar(firstElement.GetMinPoint(), direction, distance);
			extensionStart = Point3DExtensions.OffsetByPolar(firstElement.GetMinPoint(), direction, distance + 1.5 * CurveGeometry.UnitScale);

			if (Point3DExtensions.Distance3D(firstElement.GetMinPoint(), lineStart) > 1.5 * CurveGeometry.UnitScale)
			{
				baseStart = Point3DExtensions.OffsetByPolar(firstElement.GetMinPoint(), direction, 1.5 * CurveGeometry.UnitScale);
			}
			else
			{
				baseStart = firstElement.GetMinPoint();
			}

			line = new SlopeLine(lineStart, lineEnd);
			textPosition = line.ProjectPoint(textPosition);
		}

		/// <summary>
		/// Mirrors OnLineStartMoved for the end side. Here the base gap test measures from the
		/// minimum point to lineStart.
		/// </summary>
		private void OnLineEndMoved()
		{
			double direction, distance;
			SlopeLine line;

			angle = Point3DExtensions.Bearing(firstElement.GetMinPoint(), firstElement.GetMaxPoint());
			direction = Point3DExtensions.Bearing(firstElement.GetMinPoint(), lineStart);
			distance = Point3DExtensions.Distance3D(lineStart, firstElement.GetMinPoint());
			lineEnd = Point3DExtensions.OffsetByPolar(firstElement.GetMaxPoint(), direction, distance);
			extensionEnd = Point3DExtensions.OffsetByPolar(firstElement.GetMaxPoint(), direction, distance + 1.5 * CurveGeometry.UnitScale);

			if (Point3DExtensions.Distance3D(firstElement.GetMinPoint(), lineStart) > 1.5 * CurveGeometry.UnitScale)
			{
				baseEnd = Point3DExtensions.OffsetByPolar(firstElement.GetMaxPoint(), direction, 1.5 * CurveGeometry.UnitScale);
			}
			else
			{
				baseEnd = firstElement.GetMaxPoint();
			}

			line = new SlopeLine(lineStart, lineEnd);
			textPosition = line.ProjectPoint(textPosition);
		}

		private void UpdateFirstAttachment()
		{
			double direction;
			SlopeLine line;

			// Drag handlers set angle to direction + 90, so subtracting 90 recovers the extension
			// direction.
			direction = angle - 90;

			if (firstEdge > -1)
			{
				firstAnchor = firstElement.GetSegmentPoint(firstEdge);
			}

			// The moved end takes the other end's Y (or X when not vertical), which keeps the
			// dimension line axis-aligned.
			if (vertical)
			{
				lineStart = new Point3D(firstAnchor.X, lineEnd.Y, 0);
			}
			else
			{
				lineStart = new Point3D(lineEnd.X, firstAnchor.Y, 0);
			}

			extensionStart = Point3DExtensions.OffsetByPolar(lineStart, direction, 1.5 * CurveGeometry.UnitScale);

			if (Point3DExtensions.Distance3D(firstAnchor, lineStart) > 1.5 * CurveGeometry.UnitScale)
			{
				baseStart = Point3DExtensions.OffsetByPolar(firstAnchor, direction, 1.5 * CurveGeometry.UnitScale);
			}
			else
			{
				baseStart = firstAnchor;
			}

			line = new SlopeLine(lineStart, lineEnd);
			textPosition = line.ProjectPoint(textPosition);
		}

		private void UpdateSecondAttachment()
		{
			double direction;
			SlopeLine line;

			direction = angle - 90;

			if (secondEdge > -1)
			{
				secondAnchor = secondElement.GetSegmentPoint(secondEdge);
			}

			if (vertical)
			{
				lineEnd = new Point3D(secondAnchor.X, lineStart.Y, 0);
			}
			else
			{
				lineEnd = new Point3D(lineStart.X, secondAnchor.Y, 0);
			}

			extensionEnd = Point3DExtensions.OffsetByPolar(lineEnd, direction, 1.5 * CurveGeometry.UnitScale);

			if (Point3DExtensions.Distance3D(secondAnchor, lineEnd) > 1.5 * CurveGeometry.UnitScale)
			{
				baseEnd = Point3DExtensions.OffsetByPolar(secondAnchor, direction, 1.5 * CurveGeometry.UnitScale);
			}
			else
			{
				baseEnd = secondAnchor;
			}

			line = new SlopeLine(lineStart, lineEnd);
			textPosition = line.ProjectPoint(textPosition);
		}

		/// <summary>
		/// Grip 0 slides the text along the dimension line. Grip 1 moves the dimension line with
		/// the same rules as ResetWithPoints, without the text-drag test. In every grip-1 case the
		/// text is then projected onto the new line.
		/// </summary>
		protected override void OnPointMoved(int index, Point3D point)
		{
			SlopeLine line;

			if (index == 0)
			{
				line = new SlopeLine(lineStart, lineEnd);
				textPosition = line.ProjectPoint(point);
			}
			else if (index == 1)
			{
				if (firstElement == null)
				{
					bool verticalDrag = Math.Abs(dragOrigin.Y - point.Y) > Math.Abs(dragOrigin.X - point.X);
					double direction = 0;

					if (verticalDrag)
					{
						lineStart = new Point3D(firstAnchor.X, point.Y, 0);
						lineEnd = new Point3D(secondAnchor.X, point.Y, 0);
					}
					else
					{
						lineStart = new Point3D(point.X, firstAnchor.Y, 0);
						lineEnd = new Point3D(point.X, secondAnchor.Y, 0);
					}

					textFlipped = false;

					if (verticalDrag && firstAnchor.Y < lineStart.Y)
					{
						direction = 270;
					}
					else if (verticalDrag && firstAnchor.Y > lineStart.Y)
					{
						direction = 90;
						textFlipped = true;
					}
					else if (!verticalDrag && firstAnchor.X < lineStart.X)
					{
						direction = 0;
					}
					else if (!verticalDrag && firstAnchor.X > lineStart.X)
					{
						direction = 180;
					}

					extensionStart = Point3DExtensions.OffsetByPolar(lineStart, direction, 1.5 * CurveGeometry.UnitScale);
					extensionEnd = Point3DExtensions.OffsetByPolar(lineEnd, direction, 1.5 * CurveGeometry.UnitScale);

					if (Point3DExtensions.Distance3D(firstAnchor, lineStart) > 1.5 * CurveGeometry.UnitScale)
					{
						baseStart = Point3DExtensions.OffsetByPolar(firstAnchor, direction, 1.5 * CurveGeometry.UnitScale);
						baseEnd = Point3DExtensions.OffsetByPolar(secondAnchor, direction, 1.5 * CurveGeometry.UnitScale);
					}
					else
					{
						baseStart = firstAnchor;
						baseEnd = secondAnchor;
					}

					angle = direction + 90;

					if (vertical != verticalDrag)
					{
						textPosition = Point3DExtensions.Midpoint(lineStart, lineEnd);
						leaderPoint = textPosition;
					}

					vertical = verticalDrag;
				}
				else if (firstElement.GetAnchor() == ElementKind.Circle)
				{
					BallNode circle = (BallNode) firstElement;
					angle = Point3DExtensions.Bearing(point, circle.GetCenter());
					lineStart = Point3DExtensions.OffsetByPolar(circle.GetCenter(), angle, circle.GetRadius());
					lineEnd = Point3DExtensions.OffsetByPolar(circle.GetCenter(), angle, -circle.GetRadius());
				}
				else if (firstElement.GetAnchor() == ElementKind.Line)
				{
					if (secondElement == null)
					{
						SlopeLine edge = new SlopeLine(firstElement.GetMinPoint(), firstElement.GetMaxPoint());
						Point3D foot = edge.ProjectPoint(point);
						double direction = Point3DExtensions.Bearing(foot, point);
						double distance = Point3DExtensions.Distance3D(foot, point);

						lineStart = Point3DExtensions.OffsetByPolar(firstElement.GetMinPoint(), direction, distance);
						lineEnd = Point3DExtensions.OffsetByPolar(firstElement.GetMaxPoint(), direction, distance);
						extensionStart = Point3DExtensions.OffsetByPolar(firstElement.GetMinPoint(), direction, distance + 1.5 * CurveGeometry.UnitScale);
						extensionEnd = Point3DExtensions.OffsetByPolar(firstElement.GetMaxPoint(), direction, distance + 1.5 * CurveGeometry.UnitScale);

						if (Point3DExtensions.Distance3D(firstElement.GetMinPoint(), lineStart) > 1.5 * CurveGeometry.UnitScale)
						{
							baseStart = Point3DExtensions.OffsetByPolar(firstElement.GetMinPoint(), direction, 1.5 * CurveGeometry.UnitScale);
							baseEnd = Point3DExtensions.OffsetByPolar(firstElement.GetMaxPoint(), direction, 1.5 * CurveGeometry.UnitScale);
						}
						else
						{
							baseStart = firstElement.GetMinPoint();
							baseEnd = firstElement.GetMaxPoint();
						}
					}
					else
					{
						bool verticalDrag = Math.Abs(dragOrigin.Y - point.Y) > Math.Abs(dragOrigin.X - point.X);
						double direction = 0;

						if (verticalDrag)
						{
							lineStart = new Point3D(firstAnchor.X, point.Y, 0);
							lineEnd = new Point3D(secondAnchor.X, point.Y, 0);
						}
						else
						{
							lineStart = new Point3D(point.X, firstAnchor.Y, 0);
							lineEnd = new Point3D(point.X, secondAnchor.Y, 0);
						}

						textFlipped = false;

						if (verticalDrag && firstAnchor.Y < lineStart.Y)
						{
							direction = 270;
						}
						else if (verticalDrag && firstAnchor.Y > lineStart.Y)
						{
							direction = 90;
							textFlipped = true;
						}
						else if (!verticalDrag && firstAnchor.X < lineStart.X)
						{
							direction = 0;
						}
						else if (!verticalDrag && firstAnchor.X > lineStart.X)
						{
							direction = 180;
						}

						extensionStart = Point3DExtensions.OffsetByPolar(lineStart, direction, 1.5 * CurveGeometry.UnitScale);
						extensionEnd = Point3DExtensions.OffsetByPolar(lineEnd, direction, 1.5 * CurveGeometry.UnitScale);

						if (Point3DExtensions.Distance3D(firstElement.GetMinPoint(), lineStart) > 1.5 * CurveGeometry.UnitScale)
						{
							baseStart = Point3DExtensions.OffsetByPolar(firstAnchor, direction, 1.5 * CurveGeometry.UnitScale);
							baseEnd = Point3DExtensions.OffsetByPolar(secondAnchor, direction, 1.5 * CurveGeometry.UnitScale);
						}
						else
						{
							baseStart = firstAnchor;
							baseEnd = secondAnchor;
						}

						angle = direction + 90;

						if (vertical != verticalDrag)
						{
							textPosition = Point3DExtensions.Midpoint(lineStart, lineEnd);
							leaderPoint = textPosition;
						}

						vertical = verticalDrag;
					}
				}

				line = new SlopeLine(lineStart, lineEnd);
				textPosition = line.ProjectPoint(textPosition);
			}

			if (dragCountdown-- == 0)
			{
				dragOrigin = point;
				dragCountdown = 50;
			}

			base.OnPointMoved(index, point);
		}

		/// <summary>
		/// Gives the number of editable properties. Indexes 0 to 10 match GetLabel, GetValue and
		/// Invalidate.
		/// </summary>
		public override int GetCount()
		{
			return 11;
		}

		/// <summary>
		/// Labels are localized through the document catalog. Indexes outside 0 to 10 return null.
		/// </summary>
		public override string GetLabel(int index)
		{
			switch (index)
			{
			case 0:
				return DocumentManager.Catalog.GetString(StringDecoder.DecodeString4(978986966));
			case 1:
				return DocumentManager.Catalog.GetString(StringDecoder.DecryptString4(1188681583));
			case 2:
				return DocumentManager.Catalog.GetString(StringDecoder.DecodeString2(417595549));
			case 3:
				return DocumentManager.Catalog.GetString(StringDecoder.ResolveCachedString(1265196967));
			case 4:
				return DocumentManager.Catalog.GetString(StringDecoder.DecodeString3(1596659233));
			case 5:
				return DocumentManager.Catalog.GetString(StringDecoder.DecodeString4(978986965));
			case 6:
				return DocumentManager.Catalog.GetString(StringDecoder.DecryptString4(1188681582));
			case 7:
				return DocumentManager.Catalog.GetString(StringDecoder.DecodeString2(417595548));
			case 8:
				return DocumentManager.Catalog.GetString(StringDecoder.ResolveCachedString(1265196964));
			case 9:
				return DocumentManager.Catalog.GetString(StringDecoder.DecodeString3(1596659234));
			case 10:
				return DocumentManager.Catalog.GetString(StringDecoder.DecodeString4(978986964));
			default:
				return null;
			}
		}

		public override object GetValue(int index)
		{
			switch (index)
			{
			case 0:
				return arrowsInward;
			case 1:
				return autoText;
			case 2:
				return textFormat;
			case 3:
				return text;
			case 4:
				return textFlipped;
			case 5:
				return textBelow;
			case 6:
				return useDefaultFont;
			case 7:
			{
				// Slot 0 starts null, and the default string comparer sorts null first, so after
				// sorting it is overwritten with the current font. Example: families B and A give
				// [fontName, A, B].
				string[] fonts = new string[Fonts.SystemFontFamilies.Count + 1];
				int position = 1;

				foreach (FontFamily family in Fonts.SystemFontFamilies)
				{
					fonts[position++] = family.Source;
				}

				List<string> sorted = new List<string>(fonts);
				sorted.Sort();
				position = 0;

				foreach (string font in sorted)
				{
					fonts[position++] = font;
				}

				fonts[0] = fontName;
				return fonts;
			}
			case 8:
				return fontSize;
			case 9:
				return bold;
			case 10:
				return italic;
			default:
				return null;
			}
		}

		/// <summary>
		/// Cases 1 and 6 run their own layout and return false without requesting a redraw. All
		/// other cases, including unknown indexes, rebuild the layout, request a redraw once
		/// initialized, and return true.
		/// </summary>
		public override bool Invalidate(int index, object value)
		{
			double size;

			switch (index)
			{
			case 0:
				arrowsInward = (bool) value;
				break;
			case 1:
				autoText = (bool) value;
				UpdateLayout();
				return false;
			case 2:
				textFormat = (string) value;
				break;
			case 3:
				// With autoText on, the next geometry build replaces this text with the measured
				// value.
				text = (string) value;
				break;
			case 4:
				textFlipped = (bool) value;
				break;
			case 5:
				textBelow = (bool) value;
				break;
			case 6:
				useDefaultFont = (bool) value;
				fontChanged = true;
				UpdateLayout();
				return false;
			case 7:
				// Expects the array shape produced by GetValue, where slot 0 is the chosen font.
				if (fontName != ((Array) value).GetValue(0) as string)
				{
					fontName = ((Array) value).GetValue(0) as string;
					fontChanged = true;
				}

				break;
			case 8:
				// Negative sizes are made positive, for example -4 becomes 4. Zero and an
				// unchanged size are ignored, so the renderer is rebuilt only on a real change.
				size = Math.Abs(ValueConverter.ToDouble(value, 0));

				if (size > 0 && size != fontSize)
				{
					fontSize = size;
					fontChanged = true;
				}

				break;
			case 9:
				bold = (bool) value;
				fontChanged = true;
				break;
			case 10:
				italic = (bool) value;
				fontChanged = true;
				break;
			}

			UpdateLayout();

			if (Style != null && Initialized)
			{
				Style.Device2().RequestRedraw();
			}

			return true;
		}

		/// <summary>
		/// Called once for each stored property. Unknown names are skipped. The value type read
		/// must match the writer used for that name in WriteExtra.
		/// </summary>
		protected override void ReadCustomProperty(BinaryReader reader, string name, Document2 document)
		{
			int key;

			if (name != null)
			{
				if (propertyKeys == null)
				{
					Dictionary<string, int> keys = new Dictionary<string, int>(27);
					keys.Add(StringDecoder.DecodeString(1390533220), 0);
					keys.Add(StringDecoder.DecryptString2(920046945), 1);
					keys.Add(StringDecoder.DecryptString3(871140297), 2);
					keys.Add(StringDecoder.DecryptString(428062936), 3);
					keys.Add(StringDecoder.DecodeText(1401822807), 4);
					keys.Add(StringDecoder.DecodeString(1390533223), 5);
					keys.Add(StringDecoder.DecryptString2(920046944), 6);
					keys.Add(StringDecoder.DecryptString3(871140301), 7);
					keys.Add(StringDecoder.DecryptString(428062937), 8);
					keys.Add(StringDecoder.DecodeText(1401822760), 9);
					keys.Add(StringDecoder.DecodeString4(978986971), 10);
					keys.Add(StringDecoder.DecryptString3(871140300), 11);
					keys.Add(StringDecoder.DecryptString4(1188681569), 12);
					keys.Add(StringDecoder.DecodeString(1390533222), 13);
					keys.Add(StringDecoder.DecodeString2(417595551), 14);
					keys.Add(StringDecoder.DecryptString(428062942), 15);
					keys.Add(StringDecoder.ResolveCachedString(1265196965), 16);
					keys.Add(StringDecoder.DecryptString2(920046947), 17);
					keys.Add(StringDecoder.DecodeString3(1596659235), 18);
					keys.Add(StringDecoder.DecodeText(1401822761), 19);
					keys.Add(StringDecoder.DecodeString4(978986945), 20);
					keys.Add(StringDecoder.DecryptString3(871140312), 21);
					keys.Add(StringDecoder.DecryptString4(1188681496), 22);
					keys.Add(StringDecoder.DecodeString(1390533143), 23);
					keys.Add(StringDecoder.DecodeString2(417595542), 24);
					keys.Add(StringDecoder.DecryptString(428062932), 25);
					keys.Add(StringDecoder.ResolveCachedString(1265197020), 26);
					propertyKeys = keys;
				}

				if (propertyKeys.TryGetValue(name, out key))
				{
					switch (key)
					{
					case 0:
						arrowsInward = reader.ReadBoolean();
						break;
					case 1:
						angle = reader.ReadDouble();
						break;
					case 2:
						text = reader.ReadString();
						break;
					case 3:
						textFormat = reader.ReadString();
						break;
					case 4:
						textPosition = BinaryExtensions.ReadPoint3D(reader);
						break;
					case 5:
						// These hold z-order values. They are turned back into element references
						// in RefreshGeometry once a host canvas is available.
						pendingFirstId = reader.ReadInt32();
						break;
					case 6:
						pendingSecondId = reader.ReadInt32();
						break;
					case 7:
						firstAnchor = BinaryExtensions.ReadPoint3D(reader);
						break;
					case 8:
						secondAnchor = BinaryExtensions.ReadPoint3D(reader);
						break;
					case 9:
						lineStart = BinaryExtensions.ReadPoint3D(reader);
						break;
					case 10:
						lineEnd = BinaryExtensions.ReadPoint3D(reader);
						break;
					case 11:
						leaderPoint = BinaryExtensions.ReadPoint3D(reader);
						break;
					case 12:
						extensionStart = BinaryExtensions.ReadPoint3D(reader);
						break;
					case 13:
						extensionEnd = BinaryExtensions.ReadPoint3D(reader);
						break;
					case 14:
						baseStart = BinaryExtensions.ReadPoint3D(reader);
						break;
					case 15:
						baseEnd = BinaryExtensions.ReadPoint3D(reader);
						break;
					case 16:
						fontSize = reader.ReadDouble();
						break;
					case 17:
						autoText = reader.ReadBoolean();
						break;
					case 18:
						textFlipped = reader.ReadBoolean();
						break;
					case 19:
						textBelow = reader.ReadBoolean();
						break;
					case 20:
						firstEdge = reader.ReadInt32();
						break;
					case 21:
						secondEdge = reader.ReadInt32();
						break;
					case 22:
						fontName = reader.ReadString();
						break;
					case 23:
						bold = reader.ReadBoolean();
						break;
					case 24:
						italic = reader.ReadBoolean();
						break;
					case 25:
						useDefaultFont = reader.ReadBoolean();
						break;
					case 26:
						vertical = reader.ReadBoolean();
						break;
					}
				}
			}

			// Cleared on every call, even for a null name, so a loaded annotation never has its
			// geometry reset.
			initialLayout = false;
		}

		protected override void WriteExtra(BinaryWriter writer)
		{
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString3(871140290), arrowsInward);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986969), angle);
			BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeText(1401822762), text);
			BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeString3(1596659236), textFormat);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString2(920046946), textPosition);

			// Element references are written as z-order values. A missing element writes nothing,
			// so its pending id stays -1 on load.
			if (firstElement != null)
			{
				BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString4(1188681571), firstElement.GetZOrder());
			}

			if (secondElement != null)
			{
				BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString4(1188681570), secondElement.GetZOrder());
			}

			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.ResolveCachedString(1265197019), firstAnchor);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString(428062937), secondAnchor);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString2(417595537), lineStart);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString(1390533216), lineEnd);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString4(1188681573), leaderPoint);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString3(871140289), extensionStart);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString4(978986968), extensionEnd);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeText(1401822763), baseStart);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString3(1596659237), baseEnd);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920046957), fontSize);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.ResolveCachedString(1265197016), autoText);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString(428062940), textFlipped);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString2(417595536), textBelow);
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString(1390533142), firstEdge);
			BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString4(1188681499), secondEdge);
			BinaryExtensions.WriteNamedString(writer, StringDecoder.DecryptString3(871140319), fontName);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString4(978986973), bold);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeText(1401822753), italic);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString3(1596659292), useDefaultFont);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString2(920046965), vertical);
		}

		/// <summary>
		/// Reflects all stored points across the mirror line and toggles textBelow so the label
		/// stays on the same side of the dimension after reflection. The angle is carried over
		/// unchanged.
		/// </summary>
		public override PathNode CloneWithTransform(SlopeLine mirror, bool inPlace)
		{
			MeasureAnnotation copy;

			if (inPlace)
			{
				for (int i = 0; i < base.GetPointSet().Count; i++)
				{
					base.GetPointSet()[i] = mirror.ReflectPoint(base.GetPointSet()[i]);
				}

				lineStart = mirror.ReflectPoint(lineStart);
				lineEnd = mirror.ReflectPoint(lineEnd);
				leaderPoint = mirror.ReflectPoint(leaderPoint);
				extensionStart = mirror.ReflectPoint(extensionStart);
				extensionEnd = mirror.ReflectPoint(extensionEnd);
				baseStart = mirror.ReflectPoint(baseStart);
				baseEnd = mirror.ReflectPoint(baseEnd);
				firstAnchor = mirror.ReflectPoint(firstAnchor);
				secondAnchor = mirror.ReflectPoint(secondAnchor);
				textPosition = mirror.ReflectPoint(textPosition);
				textBelow = !textBelow;
				OnChanged(EventArgs.Empty);
				return this;
			}

			// The copy is cleared of its points and refilled with reflected ones, and Finish
			// resets its Scale so its text renderer is rebuilt.
			NotifyRedrawn();
			copy = (MeasureAnnotation) Clone();
			copy.Reset();

			foreach (Point3D point in base.GetPointSet())
			{
				copy.AddPoint2(mirror.ReflectPoint(point));
			}

			copy.lineStart = mirror.ReflectPoint(lineStart);
			copy.lineEnd = mirror.ReflectPoint(lineEnd);
			copy.leaderPoint = mirror.ReflectPoint(leaderPoint);
			copy.extensionStart = mirror.ReflectPoint(extensionStart);
			copy.extensionEnd = mirror.ReflectPoint(extensionEnd);
			copy.baseStart = mirror.ReflectPoint(baseStart);
			copy.baseEnd = mirror.ReflectPoint(baseEnd);
			copy.firstAnchor = mirror.ReflectPoint(firstAnchor);
			copy.secondAnchor = mirror.ReflectPoint(secondAnchor);
			copy.textPosition = mirror.ReflectPoint(textPosition);
			copy.textBelow = !textBelow;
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
		/// Runs before the first instance is created, so string decoding is ready before any
		/// constructor or property lookup uses it.
		/// </summary>
		static MeasureAnnotation()
		{
			StringDecoder.Initialize();
			Zoom = 1;
		}

		// This annotation keeps no pending edits of its own, so applying or discarding the
		// document's edits leaves it as it is.
		void IChartContainer.Commit() { }
		void IChartContainer.Revert() { }
	}
}
