/*
 * Maintains an angular dimension between two line shapes: an arc around the lines' shared point or
 * intersection, two arrowheads, two extension lines and a text label holding the angle value.
 * Edges come in through AttachEdge, SetStartEdge or SetEndEdge, which clone a snapshot of each
 * edge and subscribe once per host layer to its Replaced, Removed and Changed events. Replacing an
 * edge realigns the arc; removing or changing one detaches the dimension from its canvas. Dragging
 * (ResetWithPoints, OnPointMoved, CanAddPoint) changes the arc radius or the label position;
 * UpdateLayout then rebuilds the meshes through BuildGeometry and BuildArc, and ComputeBounds2
 * recomputes the bounds. Render draws to the screen and OnDraw draws the same geometry with
 * PdfSharp. WriteExtra and ReadCustomProperty persist the state as named values, and each edge is
 * stored as a number that RefreshGeometry later resolves through FindById.
 */
using TORVITRO;
using PdfSharp.Drawing;

using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Collections.Generic;

namespace Geometry
{
	public class AngleDimensionNode : PathNode, IChartContainer
	{
		#region Fields
		/// <summary>
		/// Sign of the arrowhead length in CreateArrow: true builds the arrow base 3 units toward
		/// the arc sample, false builds it 3 units away.
		/// </summary>
		private bool arrowsInside;
		/// <summary>
		/// Label rotation in degrees. The drag and realign code keeps it at the center-to-label
		/// bearing plus 90, which is tangent to the arc.
		/// </summary>
		private double textAngle;
		private string text;
		private string format;
		private Point3D textPosition;
		private TextRendererBase textRenderer;
		/// <summary>
		/// When true, BuildGeometry overwrites text with the angle formatted by format on every
		/// rebuild.
		/// </summary>
		private bool autoText;
		private PathNode firstEdge;
		private PathNode secondEdge;
		/// <summary>
		/// Clones taken when an edge is attached and again after each replace. OnEdgeReplaced
		/// compares the first snapshot's end point with the live edge to find how far the label
		/// should move.
		/// </summary>
		private PathNode firstEdgeSnapshot;
		private PathNode secondEdgeSnapshot;
		/// <summary>
		/// Layers whose events this node handles. SubscribeToLayer checks this list so that two
		/// edges on one layer subscribe only once.
		/// </summary>
		private List<Layer3> observedLayers;
		/// <summary>
		/// Arc end on the first edge's line. It is kept at the same distance from center as
		/// endPoint.
		/// </summary>
		private Point3D startPoint;
		private Point3D endPoint;
		/// <summary>
		/// Extension line from near the first edge to just past startPoint. It has zero length when
		/// startPoint lies on the edge itself.
		/// </summary>
		private Point3D firstExtensionStart;
		private Point3D firstExtensionEnd;
		private Point3D secondExtensionStart;
		private Point3D secondExtensionEnd;
		/// <summary>
		/// Arc samples that the arrowheads point toward. BuildArc sets them to the fourth sample
		/// from each end.
		/// </summary>
		private Point3D firstArrowTarget;
		private Point3D secondArrowTarget;
		/// <summary>
		/// Positions used as startPoint and endPoint only while isInitialPlacement makes
		/// RefreshGeometry call UpdateLayout(true).
		/// </summary>
		private Point3D firstEdgeOffset;
		private Point3D secondEdgeOffset;
		/// <summary>
		/// One world-space triangle per arrowhead, filled by CreateArrow and replayed by OnDraw for
		/// PDF output.
		/// </summary>
		private List<XPoint[]> arrowOutlines;
		private double textHeight;
		/// <summary>
		/// Label size measured by the text renderer at the current Scale. ComputeBounds2 divides it
		/// by Scale and turns it into textBounds, a rotated rectangle in world units.
		/// </summary>
		private Rect textRect;
		private Rect textBounds;
		/// <summary>
		/// Drag mode flags. Once set during a drag they stay set, so a drag never switches between
		/// moving the label and moving the arc, until OnUnloaded clears them.
		/// </summary>
		private bool isMovingText;
		private bool isMovingArc;
		/// <summary>
		/// True only for a freshly constructed node. Copies, loaded nodes and resolved edges clear
		/// it, so stored points are not overwritten from the offsets.
		/// </summary>
		private bool isInitialPlacement;
		private bool flipText;
		private bool textOnOppositeSide;
		private string fontName;
		private bool bold;
		private bool italic;
		private bool useDefaultFont;
		/// <summary>
		/// Forces Render to recreate the text renderer and recompute bounds on its next call.
		/// </summary>
		private bool textDirty;
		/// <summary>
		/// Sampled cursor: each time cursorCountdown reaches 0 the cursor is stored and the
		/// countdown restarts at 50. Because of the post-decrement, this happens on the first call
		/// and then on every 51st call.
		/// </summary>
		private Point3D lastCursor;
		private int cursorCountdown;
		/// <summary>
		/// Edge numbers read from a file, with -1 meaning nothing pending. Render draws nothing
		/// while firstEdgeId is pending.
		/// </summary>
		private int firstEdgeId;
		private int secondEdgeId;
		/// <summary>
		/// Direction flag passed to CurveGeometry.SampleArc, ArcGeometry.AngleDelta and
		/// Tolerances.IsOnArc, so one flag selects which of the two arcs between the end points is
		/// used.
		/// </summary>
		private bool reverseArc;
		/// <summary>
		/// Separate mesh for the arc samples, apart from the Key mesh that holds the extension
		/// lines and arrows.
		/// </summary>
		private BufferSlice arcBuffer;
		private Point3D center;
		private SlopeLine firstLine;
		private SlopeLine secondLine;
		/// <summary>
		/// Measured angle from ArcGeometry.AngleDelta, formatted into text.
		/// </summary>
		private double angle;
		/// <summary>
		/// World-space arc samples used for bounds, hit testing and PDF output.
		/// </summary>
		private Polyline3D arcPoints;
		/// <summary>
		/// Set when a drag starts inside ClipBounds and kept afterward, so the drag goes on even if
		/// the cursor leaves the box.
		/// </summary>
		private bool isDragging;

		/// <summary>
		/// Multiplied by CurveGeometry.UnitScale to get the gap between textPosition and the
		/// label's baseline anchor, at right angles to textAngle.
		/// </summary>
		public static double ScaleFactor = 1;

		/// <summary>
		/// Static map from stored property names to the case numbers in ReadCustomProperty, built
		/// on first use and shared by all instances.
		/// </summary>
		private static Dictionary<string, int> propertyKeys;
		#endregion Fields


		#region Properties

		/// <summary>
		/// Returns the first attached edge. The new modifier hides the base member, and BuildArc
		/// calls PathNode.GetSharedScale explicitly, so that call does not reach this method.
		/// </summary>
		public new PathNode GetSharedScale()
		{
			return firstEdge;
		}


		/// <summary>
		/// Replaces the first edge without the checks in AttachEdge (line kind, host canvas) and
		/// leaves firstEdgeOffset unchanged. A null edge is ignored.
		/// </summary>
		public void SetStartEdge(PathNode edge)
		{
			if (edge == null)
			{
				return;
			}
			firstEdge = edge;
			firstEdgeSnapshot = (PathNode)edge.Clone();
			SubscribeToLayer(edge);
		}


		/// <summary>
		/// Returns the second attached edge. The new modifier hides the base member of the same
		/// name.
		/// </summary>
		public new PathNode IsOutlineVisible()
		{
			return secondEdge;
		}


		/// <summary>
		/// Counterpart of SetStartEdge for the second edge. A null edge is ignored, and
		/// secondEdgeOffset is left as it is.
		/// </summary>
		public void SetEndEdge(PathNode edge)
		{
			if (edge == null)
			{
				return;
			}
			secondEdge = edge;
			secondEdgeSnapshot = (PathNode)edge.Clone();
			SubscribeToLayer(edge);
		}

		#endregion Properties


		#region Construction, Copying, Modification and Disposing

		/// <summary>
		/// Sets the defaults: label at 315 degrees, text height 3.5 units, automatic text, arrows
		/// inside, default font, and no pending edge numbers. A name equal to one stored string is
		/// replaced by a translated prefix plus a running count from CadObject.IncrementLiveCount.
		/// </summary>
		public AngleDimensionNode(string name, BufferManager style, bool register = true) : base(name, style, register)
		{
			Index = style.Device2().NextIndex();
			Anchor = ShapeKind.AngularDimension;
			if (Name == StringDecoder.DecodeString4(978986909))
			{
				Name = string.Concat(DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265196966)), StringDecoder.ResolveCachedString(1265196950), CadObject.IncrementLiveCount().ToString());
			}
			observedLayers = new List<Layer3>();
			arrowsInside = true;
			textAngle = 315.0;
			arrowOutlines = new List<XPoint[]>();
			textHeight = 3.5 * CurveGeometry.UnitScale;
			format = StringDecoder.DecodeString2(417595546);
			CanHitTest = false;
			autoText = true;
			isInitialPlacement = true;
			useDefaultFont = true;
			fontName = StringDecoder.DecryptString2(920046950);
			firstEdgeId = -1;
			secondEdgeId = -1;
			reverseArc = false;
			arcPoints = new Polyline3D();
			text = StringDecoder.DecodeString3(1596659218);
		}

		/// <summary>
		/// Builds the copy through the constructor, passing copyIdentity as the register flag. It
		/// attaches the same edge objects, so both dimensions follow one pair of lines and share
		/// the snapshot clones. isInitialPlacement is cleared so the copy keeps its points, and
		/// textDirty is set so the copy creates its own text renderer on the first Render.
		/// </summary>
		protected override object CreateInstance(bool copyIdentity = true)
		{
			AngleDimensionNode copy = new AngleDimensionNode(StringDecoder.DecryptString2(920046895), Style, copyIdentity);
			copy.arrowsInside = arrowsInside;
			copy.textAngle = textAngle;
			copy.text = text;
			copy.format = format;
			copy.textPosition = Point3DExtensions.Copy(textPosition);
			// AttachEdge skips edges that are not lines or have no host canvas, so in that case
			// the copy has fewer edges than this node.
			copy.AttachEdge(firstEdge, firstEdgeOffset);
			copy.AttachEdge(secondEdge, secondEdgeOffset);
			copy.firstEdgeSnapshot = firstEdgeSnapshot;
			copy.secondEdgeSnapshot = secondEdgeSnapshot;
			copy.startPoint = Point3DExtensions.Copy(startPoint);
			copy.endPoint = Point3DExtensions.Copy(endPoint);
			copy.firstExtensionStart = Point3DExtensions.Copy(firstExtensionStart);
			copy.firstExtensionEnd = Point3DExtensions.Copy(firstExtensionEnd);
			copy.secondExtensionStart = Point3DExtensions.Copy(secondExtensionStart);
			copy.secondExtensionEnd = Point3DExtensions.Copy(secondExtensionEnd);
			copy.firstArrowTarget = Point3DExtensions.Copy(firstArrowTarget);
			// AddRange copies the array references, so both lists point to the same XPoint arrays
			// until the next BuildGeometry clears and refills one of them.
			copy.arrowOutlines.AddRange(arrowOutlines);
			copy.textHeight = textHeight;
			copy.textRect = textRect;
			copy.textBounds = textBounds;
			copy.autoText = autoText;
			copy.isInitialPlacement = false;
			copy.flipText = flipText;
			copy.textOnOppositeSide = textOnOppositeSide;
			copy.fontName = fontName;
			copy.bold = bold;
			copy.italic = italic;
			copy.useDefaultFont = useDefaultFont;
			copy.textDirty = true;
			copy.center = center;
			copy.reverseArc = reverseArc;
			copy.angle = angle;
			copy.arcPoints.AddRange(arcPoints);
			// Clears this instance's own Points after the copy is built.
			Points.Clear();
			return copy;
		}


		/// <summary>
		/// Copies state from another AngleDimensionNode. Any other source type is ignored. Lists are
		/// appended to, so calling this on a populated instance adds to the existing arc and arrow
		/// data.
		/// </summary>
		protected override void OnCopied(PathNode source)
		{
			if (source is AngleDimensionNode == false)
				return;
			AngleDimensionNode other = (AngleDimensionNode)source;
			arrowsInside = other.arrowsInside;
			textAngle = other.textAngle;
			text = other.text;
			format = other.format;
			textPosition = Point3DExtensions.Copy(other.textPosition);
			// AttachEdge fills firstEdge only when it is null. On an instance that already has a
			// first edge, a different incoming edge goes into secondEdge.
			AttachEdge(other.firstEdge, other.firstEdgeOffset);
			AttachEdge(other.secondEdge, other.secondEdgeOffset);
			firstEdgeSnapshot = other.firstEdgeSnapshot;
			secondEdgeSnapshot = other.secondEdgeSnapshot;
			startPoint = Point3DExtensions.Copy(other.startPoint);
			endPoint = Point3DExtensions.Copy(other.endPoint);
			firstExtensionStart = Point3DExtensions.Copy(other.firstExtensionStart);
			firstExtensionEnd = Point3DExtensions.Copy(other.firstExtensionEnd);
			secondExtensionStart = Point3DExtensions.Copy(other.secondExtensionStart);
			secondExtensionEnd = Point3DExtensions.Copy(other.secondExtensionEnd);
			firstArrowTarget = Point3DExtensions.Copy(other.firstArrowTarget);
			arrowOutlines.AddRange(other.arrowOutlines);
			textHeight = other.textHeight;
			textRect = other.textRect;
			textBounds = other.textBounds;
			autoText = other.autoText;
			isInitialPlacement = false;
			flipText = other.flipText;
			textOnOppositeSide = other.textOnOppositeSide;
			fontName = other.fontName;
			bold = other.bold;
			italic = other.italic;
			useDefaultFont = other.useDefaultFont;
			textDirty = true;
			center = other.center;
			reverseArc = other.reverseArc;
			angle = other.angle;
			arcPoints.AddRange(other.arcPoints);
		}


		/// <summary>
		/// Releases the text renderer and frees the arc mesh before base disposal. The extension and
		/// arrow mesh under Key is left to the base class.
		/// </summary>
		public override void Dispose()
		{
			if (textRenderer != null)
				Style.Device2().ReleaseTextRenderer(textRenderer);
			textRenderer = null;
			// Handlers are removed before observedLayers is cleared, because UnsubscribeFromLayers
			// walks that list.
			UnsubscribeFromLayers();
			observedLayers.Clear();
			Style.ReleaseMesh(arcBuffer);
			base.Dispose();
		}
		#endregion Construction, Copying, Modification and Disposing

		#region Event delegation

		public override BufferManager GetStyle()
		{
			return base.GetStyle();
		}


		/// <summary>
		/// Creates a disabled text renderer for the current font at textHeight times Scale, then
		/// hands the style to the base.
		/// </summary>
		public override void SetStyle(BufferManager style)
		{
			textRenderer = style.Device2().CreateTextRenderer(fontName, textHeight * Scale, italic, bold);
			textRenderer.IsEnabled = false;
			base.SetStyle(style);
		}


		/// <summary>
		/// Runs the base apply first, then releases the renderer made for the old device and
		/// creates a new disabled one from the new style's device.
		/// </summary>
		public override void Apply(BufferManager style, BufferFactory factory)
		{
			base.Apply(style, factory);
			if (textRenderer != null)
			{
				style.Device2().ReleaseTextRenderer(textRenderer);
			}
			textRenderer = style.Device2().CreateTextRenderer(fontName, textHeight * Scale, italic, bold);
			textRenderer.IsEnabled = false;
		}
		#endregion Event delegation

		/// <summary>
		/// Empty instance built with the same style and registered.
		/// </summary>
		protected override PathNode CreateEmpty()
		{
			return new AngleDimensionNode(StringDecoder.DecodeText(1401822842), Style, true);
		}


		#region Functional Methods

		/// <summary>
		/// Accepts only non-null line shapes that sit on a canvas. The first call fills the first
		/// slot. Later calls with a different edge go into the second slot and replace any second
		/// edge already there. Passing the current first edge again only subscribes its layer. Each
		/// slot keeps its own offset and a fresh clone.
		/// </summary>
		public void AttachEdge(PathNode edge, Point3D offset)
		{
			if (edge == null)
			{
				return;
			}
			if (edge.GetAnchor() != ShapeKind.Line)
			{
				return;
			}
			if (edge.GetHostCanvas() == null)
			{
				return;
			}
			if (firstEdge == null)
			{
				firstEdge = edge;
				firstEdgeSnapshot = (PathNode)(firstEdge.Clone());
				firstEdgeOffset = offset;
			}
			else if (firstEdge != edge)
			{
				secondEdge = edge;
				secondEdgeSnapshot = (PathNode)(secondEdge.Clone());
				secondEdgeOffset = offset;
			}
			SubscribeToLayer(edge);
		}


		/// <summary>
		/// Subscribes this node to the edge's host layer at most once, using observedLayers as the
		/// record. A null edge is ignored.
		/// </summary>
		private void SubscribeToLayer(PathNode edge)
		{
			if (edge == null)
			{
				return;
			}
			if (observedLayers.Contains(edge.GetHostCanvas()) == true)
			{
				return;
			}
			observedLayers.Add(edge.GetHostCanvas());
			edge.GetHostCanvas().Replaced += OnEdgeReplaced;
			edge.GetHostCanvas().Removed += OnEdgeRemoved;
			edge.GetHostCanvas().Changed += OnEdgesChanged;
		}


		/// <summary>
		/// Removes the handlers but leaves observedLayers filled. Until the list is cleared,
		/// SubscribeToLayer treats those layers as already handled, and RefreshGeometry only
		/// subscribes again when the list is empty.
		/// </summary>
		private void UnsubscribeFromLayers()
		{
			foreach (Layer3 layer in observedLayers)
			{
				layer.Replaced -= OnEdgeReplaced;
				layer.Removed -= OnEdgeRemoved;
				layer.Changed -= OnEdgesChanged;
			}
		}


		/// <summary>
		/// If a change batch holds either edge, the dimension stops listening and removes itself
		/// from its own canvas. Each matching shape repeats this, and no canvas means only the
		/// unsubscribe happens.
		/// </summary>
		private void OnEdgesChanged(object sender, ShapeEventArgs e)
		{
			foreach (PathNode shape in e.GetShapes())
			{
				if (shape == firstEdge || shape == secondEdge)
				{
					UnsubscribeFromLayers();
					if (GetHostCanvas() == null)
						continue;
					GetHostCanvas().Detach(this);
				}
			}
		}


		/// <summary>
		/// Same response as OnEdgesChanged, for one removed shape. Removing any other shape is
		/// ignored.
		/// </summary>
		private void OnEdgeRemoved(object sender, ShapeEventArgs e)
		{
			if (e.GetShape() != firstEdge && e.GetShape() != secondEdge)
				return;
			UnsubscribeFromLayers();
			if (GetHostCanvas() == null)
			{
				return;
			}
			GetHostCanvas().Detach(this);
		}


		/// <summary>
		/// Reacts when an edge shape is replaced. Without both edges it only rebuilds. With both
		/// edges, the snapshots are retaken and the layout is rebuilt after one of three cases is
		/// handled, which keeps the arc on the moved lines.
		/// </summary>
		private void OnEdgeReplaced(object sender, ShapeEventArgs e)
		{
			if (e.GetShape() != firstEdge && e.GetShape() != secondEdge)
				return;
			if (firstEdge == null || secondEdge == null)
			{
				UpdateLayout();
				return;
			}
			SweepShape currentFirst = (SweepShape)firstEdge;
			SweepShape previousFirst = (SweepShape)firstEdgeSnapshot;
			SweepShape currentSecond = (SweepShape)secondEdge;
			SweepShape previousSecond = (SweepShape)secondEdgeSnapshot;
			// Neither arc end hit-tests on its edge: the label moves by the first edge's end point
			// shift, the center is recomputed, and OnPointMoved(1) places the arc again at the
			// label's radius. Example: old end (10,0), new end (12,3): shift is (-2,-3), so the
			// label moves by (+2,+3).
			if (!firstEdge.HitTest(startPoint) && !secondEdge.HitTest(endPoint))
			{
				Point3D previousEnd = previousFirst.EndPoint();
				Point3D currentEnd = currentFirst.EndPoint();
				Point3D shift = new Point3D(previousEnd.X - currentEnd.X, previousEnd.Y - currentEnd.Y, 0);
				textPosition = new Point3D(textPosition.X - shift.X, textPosition.Y - shift.Y, 0);
				firstLine = new SlopeLine(firstEdge.GetPointSet()[0], firstEdge.GetPointSet()[1]);
				secondLine = new SlopeLine(secondEdge.GetPointSet()[0], secondEdge.GetPointSet()[1]);
				center = firstLine.IntersectWith(secondLine);
				OnPointMoved(1, textPosition);
			}
			else if (!firstEdge.HitTest(startPoint))
			{
				RealignFromFirstEdge();
			}
			else if (!secondEdge.HitTest(endPoint))
			{
				RealignFromSecondEdge();
			}
			firstEdgeSnapshot = (PathNode)firstEdge.Clone();
			secondEdgeSnapshot = (PathNode)secondEdge.Clone();
			UpdateLayout();
		}


		/// <summary>
		/// Resets Scale to 1 before the base finish, so the next Render sees a scale change and
		/// rebuilds the text renderer.
		/// </summary>
		public override bool Finish()
		{
			Scale = 1;
			return base.Finish();
		}


		/// <summary>
		/// After loading, turns stored edge numbers into shapes through FindById. The second number
		/// is resolved only when the first one is pending. Both are then reset to -1, and
		/// isInitialPlacement is cleared so the loaded points are kept, not replaced by offsets.
		/// </summary>
		protected override void RefreshGeometry()
		{
			if (firstEdgeId != -1 && GetHostCanvas() != null)
			{
				AttachEdge(GetHostCanvas().FindById(firstEdgeId, true), firstEdgeOffset);
				if (secondEdgeId != -1)
				{
					AttachEdge(GetHostCanvas().FindById(secondEdgeId, true), secondEdgeOffset);
				}
				firstEdgeId = -1;
				secondEdgeId = -1;
				isInitialPlacement = false;
				textDirty = true;
			}
			// An empty list means no layer is subscribed yet, for example right after loading, so
			// the handlers are attached here.
			if (observedLayers.Count == 0)
			{
				SubscribeToLayer(firstEdge);
				SubscribeToLayer(secondEdge);
			}
			UpdateLayout(isInitialPlacement);
			base.RefreshGeometry();
		}


		/// <summary>
		/// Rebuilds from the current points, never from the offsets, and then runs the base update.
		/// </summary>
		protected override void UpdateLayout()
		{
			UpdateLayout(false);
			base.UpdateLayout();
		}


		/// <summary>
		/// The Key mesh is released first. With no second edge, nothing is rebuilt, and bounds keep
		/// their old values.
		/// </summary>
		private void UpdateLayout(bool useOffsets)
		{
			Style.ReleaseMesh(Key);
			if (secondEdge == null)
				return;
			BuildGeometry(useOffsets);
			ComputeBounds2();
		}


		/// <summary>
		/// Fills the Key mesh and the arc mesh. With useOffsets, which is only used for initial
		/// placement, it first takes the arc ends from the edge offsets and picks the center.
		/// </summary>
		private void BuildGeometry(bool useOffsets)
		{
			arrowOutlines.Clear();
			SweepShape firstShape = (SweepShape)firstEdge;
			if (useOffsets)
			{
				firstEdge.SetIsVisible(true);
				startPoint = firstEdgeOffset;
				secondEdge.SetIsVisible(true);
				endPoint = secondEdgeOffset;
				firstEdge.SetIsVisible(false);
				secondEdge.SetIsVisible(false);
				firstLine = new SlopeLine(firstEdge.GetPointSet()[0], firstEdge.GetPointSet()[1]);
				secondLine = new SlopeLine(secondEdge.GetPointSet()[0], secondEdge.GetPointSet()[1]);
				// If one edge is linked to the other as parent or pending parent, the center is
				// the child's point that joins them: point 1 for a pending parent and point 0 for
				// a parent. If they are not linked, the center is where the two lines intersect.
				if (secondEdge.GetPendingParent() == firstEdge)
				{
					center = secondEdge.GetPointSet()[1];
				}
				else if (secondEdge.GetParent() == firstEdge)
				{
					center = secondEdge.GetPointSet()[0];
				}
				else if (firstEdge.GetPendingParent() == secondEdge)
				{
					center = firstEdge.GetPointSet()[1];
				}
				else if (firstEdge.GetParent() == secondEdge)
				{
					center = firstEdge.GetPointSet()[0];
				}
				else
				{
					center = firstLine.IntersectWith(secondLine);
				}
				// The extension lines start with zero length at the arc ends. The label goes at
				// the midpoint of the arc ends, at 180 degrees when both ends share an X value and
				// at 0 degrees otherwise.
				firstExtensionEnd = firstExtensionStart = startPoint;
				secondExtensionEnd = secondExtensionStart = endPoint;
				if (startPoint.X == endPoint.X)
				{
					textAngle = 180;
				}
				else
				{
					textAngle = 0;
				}
				textPosition = Point3DExtensions.Midpoint(startPoint, endPoint);
			}
			// Key takes 10 vertices in this order: first extension (0-1), second extension (2-3),
			// then two arrows of 3 vertices each (4-9). Render's line range starts at 0 and its
			// triangle range starts at 4, so this order must stay.
			Key = Style.AllocateMesh(10, Style.Device2().VertexFormat(), false);
			// BuildArc must run before the arrows are made, because it sets the arrow targets.
			BuildArc(startPoint, endPoint);
			Style.UploadData<ColoredVertex>(Key, CreateSegments(firstExtensionStart, firstExtensionEnd));
			Style.UploadData<ColoredVertex>(Key, CreateSegments(secondExtensionStart, secondExtensionEnd));
			if (autoText)
			{
				text = angle.ToString(format);
			}
			// On initial placement the format is replaced with a stored one, and the text is
			// written from the angle even when autoText is off.
			if (useOffsets)
			{
				format = StringDecoder.DecryptString4(1188681580);
				text = angle.ToString(format);
				textPosition = Point3DExtensions.Midpoint(startPoint, endPoint);
			}
			Style.UploadData<ColoredVertex>(Key, CreateArrow(startPoint, firstArrowTarget));
			Style.UploadData<ColoredVertex>(Key, CreateArrow(endPoint, secondArrowTarget));
		}


		/// <summary>
		/// Computes the label's world rectangle and the node's axis-aligned bounds over the arc
		/// ends, the label point, any existing Points and all arc samples. A zero width or height
		/// is widened by one viewport unit, and the label rectangle is then joined in.
		/// </summary>
		protected override void ComputeBounds2()
		{
			// The anchor sits ScaleFactor times UnitScale from textPosition at textAngle minus 90.
			// Text on the opposite side uses plus 90 and is moved up by its own height.
			Point3D anchor = Point3DExtensions.OffsetByPolar(textPosition, textAngle - 90, ScaleFactor * CurveGeometry.UnitScale);
			Matrix transform = Matrix.Identity;
			textBounds = textRect;
			// textRect is in device units at the current Scale. Dividing by Scale converts it to
			// world units. For example, 40x10 at Scale 2 becomes 20x5.
			textBounds.Scale(1 / Scale, 1 / Scale);
			transform.Translate(-textBounds.Width / 2, 0);
			if (textOnOppositeSide)
			{
				transform.Translate(0, -textBounds.Height);
				anchor = Point3DExtensions.OffsetByPolar(textPosition, textAngle + 90, ScaleFactor * CurveGeometry.UnitScale);
			}
			transform.Rotate(-textAngle);
			transform.Translate(anchor.X, anchor.Y);
			textBounds.Transform(transform);
			Points.Add(startPoint);
			Points.Add(endPoint);
			Points.Add(textPosition);
			// The min and max values start at the far ends of the double range. At least three
			// points are always added, so every one of them is overwritten.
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
			foreach (Point3D point in arcPoints)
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
				if (Bounds.Width == 0 || Bounds.Height == 0)
				{
					Bounds.Inflate(Style.Device2().Viewport().UnitSize, Style.Device2().Viewport().UnitSize);
				}
				Bounds.Union(textBounds);
			}
			catch
			{
			}
			// Points is only scratch space here, so it is cleared again.
			Points.Clear();
			ClipBounds = Rect.Empty;
			UpdateBounds();
		}


		/// <summary>
		/// Builds one arrowhead triangle at tip, with the base 3 units along the line toward the
		/// arc sample (away from it when arrowsInside is false) and the base corners 1 unit to each
		/// side. It stores the world-space outline for PDF output and returns the triangle's
		/// vertices for the mesh.
		/// </summary>
		private ColoredVertex[] CreateArrow(Point3D tip, Point3D toward)
		{
			double length;
			if (arrowsInside == true)
			{
				length = 3 * CurveGeometry.UnitScale;
			}
			else
			{
				length = -3 * CurveGeometry.UnitScale;
			}
			double bearing = Point3DExtensions.Bearing(tip, toward);
			Point3D basePoint = Point3DExtensions.OffsetTowards(tip, toward, length);
			arrowOutlines.Add(new XPoint[]
			{
				ToXPoint(tip),
				ToXPoint(Point3DExtensions.OffsetByPolar(basePoint, bearing + 90, CurveGeometry.UnitScale)),
				ToXPoint(Point3DExtensions.OffsetByPolar(basePoint, bearing - 90, CurveGeometry.UnitScale))
			});
			return new ColoredVertex[]
			{
				new ColoredVertex(tip, ActiveColor),
				new ColoredVertex(Point3DExtensions.OffsetByPolar(basePoint, bearing + 90, CurveGeometry.UnitScale), ActiveColor),
				new ColoredVertex(Point3DExtensions.OffsetByPolar(basePoint, bearing - 90, CurveGeometry.UnitScale), ActiveColor)
			};
		}


		/// <summary>
		/// Returns the two vertices of one line segment in ActiveColor. Derived classes may replace
		/// it.
		/// </summary>
		protected virtual ColoredVertex[] CreateSegments(Point3D start, Point3D end)
		{
			return new ColoredVertex[]
			{
				new ColoredVertex(start, ActiveColor),
				new ColoredVertex(end, ActiveColor)
			};
		}


		/// <summary>
		/// Replaces the arc mesh with a new one. It samples the arc from start around center to end
		/// in the direction set by reverseArc and stores the samples in arcPoints. With more than 4
		/// samples, the arrow targets become the fourth sample from each end. Otherwise they keep
		/// their previous values.
		/// </summary>
		private void BuildArc(Point3D start, Point3D end)
		{
			Style.ReleaseMesh(arcBuffer);
			List<double[]> samples = CurveGeometry.SampleArc(start.X, start.Y, 0, center.X, center.Y, end.X, end.Y, 0, reverseArc, PathNode.GetSharedScale());
			ColoredVertex[] vertices = new ColoredVertex[samples.Count];
			int i = 0;
			arcPoints.Clear();
			foreach (double[] sample in samples)
			{
				Point3D point = new Point3D(sample[0], sample[1], 0);
				arcPoints.Add(point);
				vertices[i++] = new ColoredVertex(point, ActiveColor);
			}
			arcBuffer = Style.AllocateMesh(vertices.Length, Style.Device2().VertexFormat(), true);
			Style.UploadData<ColoredVertex>(arcBuffer, vertices);
			if (arcPoints.Count > 4)
			{
				firstArrowTarget = arcPoints[3];
				secondArrowTarget = arcPoints[arcPoints.Count - 4];
			}
		}


		/// <summary>
		/// Draws nothing until the stored edge numbers are resolved and a second edge exists.
		/// </summary>
		public override void Render()
		{
			if (firstEdgeId != -1)
			{
				return;
			}
			if (secondEdge == null)
			{
				return;
			}
			// A change of viewport scale, a pending font change, or a missing renderer recreates
			// the renderer at the new scale and recomputes bounds. The bounds still use the
			// textRect measured on the previous call.
			if (Scale != Style.Device2().Viewport().Scale() || textDirty || textRenderer == null)
			{
				Scale = Style.Device2().Viewport().Scale();
				if (textRenderer != null)
					Style.Device2().ReleaseTextRenderer(textRenderer);
				if (useDefaultFont)
				{
					textRenderer = CreateText(Scale);
				}
				else
				{
					textRenderer = Style.Device2().CreateTextRenderer(fontName, textHeight * Scale, italic, bold);
				}
				ComputeBounds2();
				textDirty = false;
			}
			textRenderer.IsEnabled = false;
			// Draws the arc mesh, then two lines from vertex 0 and two triangles from vertex 4 of
			// the Key mesh.
			Style.SetIndexData(arcBuffer, Style.Device2().NextIndex());
			Style.SetVertexRange(Key, Style.Device2().LineListType(), 0, 2);
			Style.SetVertexRange(Key, Style.Device2().TriangleListTopology(), 4, 2);
			if (text == null)
			{
				return;
			}
			// Places the label: the world anchor is converted to device coordinates, rotated by
			// textAngle and turned 180 degrees when flipped. The text is drawn centered
			// horizontally and shifted up by its height.
			Point3D anchor = Point3DExtensions.OffsetByPolar(textPosition, textAngle - 90, ScaleFactor * CurveGeometry.UnitScale);
			SlimDX.Vector2 screenPoint = Style.Device2().Viewport().ToDevice(anchor.X, anchor.Y);
			Matrix3D transform = Matrix3D.Identity;
			textRect = textRenderer.MeasureText(text);
			if (flipText)
			{
				transform.Rotate(new Quaternion(new Vector3D(0, 0, 1), 180));
				transform.Translate(new Vector3D(0, -textRect.Height, 0));
			}
			if (textOnOppositeSide)
			{
				transform.Translate(new Vector3D(0, textRect.Height, 0));
				anchor = Point3DExtensions.OffsetByPolar(textPosition, textAngle + 90, ScaleFactor * CurveGeometry.UnitScale);
				screenPoint = Style.Device2().Viewport().ToDevice(anchor.X, anchor.Y);
			}
			transform.Rotate(new Quaternion(new Vector3D(0, 0, 1), textAngle));
			transform.Translate(new Vector3D(screenPoint.X, screenPoint.Y, 0));
			textRenderer.Transform = transform;
			textRenderer.DrawText(text, ActiveColor, -textRect.Width / 2, -textRect.Height);
		}


		/// <summary>
		/// Writes the dimension into a PDF page. Nothing is drawn when the clip misses the bounds
		/// or there is no first edge. Lines use a 0.35 mm pen in FillColor, and the arrowheads are
		/// filled with the same color.
		/// </summary>
		protected override void OnDraw(XGraphics graphics, double zoom, GraphicsUnit unit, double scale, Rect clip)
		{
			if (!clip.Contains(Bounds) && !clip.IntersectsWith(Bounds))
				return;
			if (firstEdge == null)
				return;

			XPen pen = new XPen(XColor.FromArgb(FillColor.A, FillColor.R, FillColor.G, FillColor.B), XUnit.FromMillimeter(0.35).Point);
			graphics.DrawLine(pen, ToPdfPointFrom3D(firstExtensionStart, unit, scale), ToPdfPointFrom3D(firstExtensionEnd, unit, scale));
			graphics.DrawLine(pen, ToPdfPointFrom3D(secondExtensionStart, unit, scale), ToPdfPointFrom3D(secondExtensionEnd, unit, scale));
			XSolidBrush brush = new XSolidBrush(XColor.FromArgb(FillColor.A, FillColor.R, FillColor.G, FillColor.B));

			if (arcPoints.Count > 0)
			{
				XPoint[] arc = new XPoint[arcPoints.Count];
				int i = 0;
				foreach (Point3D point in arcPoints)
				{
					arc[i++] = ToPdfPointFromXY(point.X, point.Y, unit, scale);
				}
				// If the first and last samples are the same point, the arc is drawn as a closed
				// polygon. Otherwise it is drawn as an open polyline.
				if (arc[0] == arc[arc.Length - 1])
				{
					graphics.DrawPolygon(pen, arc);
				}
				else
				{
					graphics.DrawLines(pen, arc);
				}
				// Arrowheads are drawn only when arc samples exist.
				foreach (XPoint[] outline in arrowOutlines)
				{
					XPoint[] arrow = new XPoint[outline.Length];
					for (int j = 0; j < arrow.Length; j++)
					{
						arrow[j] = ToPdfPointFromXPoint(outline[j], unit, scale);
					}
					graphics.DrawPolygon(brush, arrow, XFillMode.Winding);
				}
			}
			if (text == null)
			{
				return;
			}
			Point3D anchor = Point3DExtensions.OffsetByPolar(textPosition, textAngle - 90, ScaleFactor * CurveGeometry.UnitScale);
			XPoint position = ToPdfPointFromXY(anchor.X, anchor.Y, unit, scale);
			XFont font = null;
			// The default font comes from CreateXFont at the screen Scale. A custom font uses
			// textHeight in millimeters converted to points, with bold and italic combined as
			// flags.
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
				font = new XFont(fontName, XUnit.FromMillimeter(textHeight).Point, style);
			}
			XSize size = graphics.MeasureString(text, font);
			graphics.Save();
			if (textOnOppositeSide)
			{
				anchor = Point3DExtensions.OffsetByPolar(textPosition, textAngle + 90, ScaleFactor * CurveGeometry.UnitScale);
				position = ToPdfPointFromXY(anchor.X, anchor.Y, unit, scale);
			}
			// Transforms are applied in this order: move to the anchor, rotate by textAngle, shift
			// down by the text height for the opposite side, and shift then rotate 180 degrees for
			// flipped text. The graphics state is saved and restored around them.
			graphics.TranslateTransform(position.X, position.Y);
			graphics.RotateTransform(textAngle);
			if (textOnOppositeSide)
			{
				graphics.TranslateTransform(0, size.Height);
			}
			if (flipText)
			{
				graphics.TranslateTransform(0, -size.Height);
				graphics.RotateTransform(180);
			}
			graphics.DrawString(text, font, brush, -size.Width / 2, -base.ConvertToPoints(ScaleFactor * CurveGeometry.UnitScale, unit));
			graphics.Restore();
		}


		protected override void DrawContents(XGraphics graphics, double zoom, GraphicsUnit unit, double scale, Rect clip)
		{
			OnDraw(graphics, zoom, unit, scale, clip);
		}


		/// <summary>
		/// A point hits the dimension if it is inside the label rectangle, closer than DefaultScale
		/// to an arc end or an arc sample, or nearly on a segment between two samples.
		/// </summary>
		public override bool ContainsPoint(Point3D point)
		{
			if (Point3DExtensions.ContainsPoint(textBounds, point))
			{
				return true;
			}
			if (Point3DExtensions.Distance3D(startPoint, point) < PathNode.DefaultScale)
			{
				return true;
			}
			if (Point3DExtensions.Distance3D(endPoint, point) < PathNode.DefaultScale)
			{
				return true;
			}
			if (arcPoints.Count <= 0)
			{
				return false;
			}
			Point3D previous = arcPoints[0];
			int i = 1;
			while (i < arcPoints.Count)
			{
				Point3D current = arcPoints[i];
				if (Point3DExtensions.Distance3D(current, point) < PathNode.DefaultScale)
				{
					return true;
				}
				// Uses the triangle inequality: a point on segment AB gives |PA|+|PB| equal to
				// |AB|. Example: A(0,0), B(10,0), P(5,0.1) gives a detour of 10.002, which is
				// 0.002 longer than the segment and is accepted when DefaultScale is above 0.02.
				double segment = Point3DExtensions.Distance3D(previous, current);
				double detour = Point3DExtensions.Distance3D(point, previous) + Point3DExtensions.Distance3D(point, current);
				if (Math.Abs(segment - detour) < PathNode.DefaultScale / 10)
				{
					return true;
				}
				previous = current;
				i++;
			}
			return false;
		}


		/// <summary>
		/// Returns three grip points: the arc's middle at the radius of startPoint, then
		/// startPoint, then endPoint.
		/// </summary>
		public override List<Point3D> GetPoints(int index)
		{
			List<Point3D> result = new List<Point3D>();
			double start = Point3DExtensions.Bearing(center, startPoint);
			double end = Point3DExtensions.Bearing(center, endPoint);
			double alpha = 0;
			// The middle bearing is halfway between the end bearings, taken across 360 degrees
			// when needed. Example with reverseArc false, start 30 and end 300: alpha = 360-300+30
			// = 90, then 300+45 = 345. Equal bearings leave alpha at 0.
			if (reverseArc)
			{
				if (start < end)
				{
					alpha = start + (end - start) / 2;
				}
				else if (start > end)
				{
					alpha = 360 - start + end;
					alpha = start + alpha / 2;
					if (alpha > 360) { alpha -= 360; }
				}
			}
			else
			{
				if (start > end)
				{
					alpha = end + (start - end) / 2;
				}
				else if (start < end)
				{
					alpha = 360 - end + start;
					alpha = end + alpha / 2;
					if (alpha > 360) { alpha -= 360; }
				}
			}
			result.Add(Point3DExtensions.OffsetByPolar(center, alpha, Point3DExtensions.Distance3D(center, startPoint)));
			result.Add(startPoint);
			result.Add(endPoint);
			return result;
		}


		/// <summary>
		/// Clears the drag state so the next drag chooses its mode again.
		/// </summary>
		public override void OnUnloaded()
		{
			isMovingText = false;
			isMovingArc = false;
			isDragging = false;
		}

		/// <summary>
		/// Moves the center, the label and the extension lines by offset, with Z set to 0.
		/// OnPointMoved(1) then places the arc ends again on the edges' lines at the label's
		/// radius. It always returns true.
		/// </summary>
		protected override bool CanAddPoint(Point3D offset)
		{
			center = new Point3D(center.X + offset.X, center.Y + offset.Y, 0);
			textPosition = new Point3D(textPosition.X + offset.X, textPosition.Y + offset.Y, 0);
			firstExtensionStart = new Point3D(firstExtensionStart.X + offset.X, firstExtensionStart.Y + offset.Y, 0);
			firstExtensionEnd = new Point3D(firstExtensionEnd.X + offset.X, firstExtensionEnd.Y + offset.Y, 0);
			secondExtensionStart = new Point3D(secondExtensionStart.X + offset.X, secondExtensionStart.Y + offset.Y, 0);
			secondExtensionEnd = new Point3D(secondExtensionEnd.X + offset.X, secondExtensionEnd.Y + offset.Y, 0);
			OnPointMoved(1, textPosition);
			return true;
		}

		/// <summary>
		/// Handles a drag. It starts when the cursor is inside ClipBounds and then continues while
		/// isDragging is set. The first decision is sticky: grabbing the label rotates it around
		/// the center, and grabbing anything else resizes the arc. Each call ends by clearing
		/// ClipBounds and rebuilding the bounds and the layout.
		/// </summary>
		public override void ResetWithPoints(Point3D origin, Point3D cursor)
		{
			if (Point3DExtensions.ContainsPoint(ClipBounds, cursor) || isDragging)
			{
				isDragging = true;
				if (firstEdge != null)
				{
					// Label mode keeps the label's distance from the center and moves it to the
					// cursor's bearing, turning it tangent to the arc.
					if (!isMovingArc && (isMovingText || Point3DExtensions.ContainsPoint(textBounds, cursor)))
					{
						double bearing = Point3DExtensions.Bearing(center, cursor);
						double distance = Point3DExtensions.Distance3D(center, textPosition);
						textPosition = Point3DExtensions.OffsetByPolar(center, bearing, distance);
						textAngle = Point3DExtensions.Bearing(center, textPosition) + 90;
						isMovingText = true;
					}
					else
					{
						// Arc mode: the radius is the cursor's distance from the center. Each arc
						// end goes on its edge's line at that radius, on whichever side of the
						// center is nearer the cursor.
						isMovingArc = true;
						double radius = Point3DExtensions.Distance3D(center, cursor);
						Point3D candidate = Point3DExtensions.OffsetByPolar(center, firstEdge.GetAngle(), radius);
						Point3D opposite = Point3DExtensions.OffsetByPolar(center, firstEdge.GetAngle(), -radius);
						if (Point3DExtensions.Distance3D(cursor, candidate) < Point3DExtensions.Distance3D(cursor, opposite))
						{
							startPoint = candidate;
						}
						else
						{
							startPoint = opposite;
						}
						candidate = Point3DExtensions.OffsetByPolar(center, secondEdge.GetAngle(), radius);
						opposite = Point3DExtensions.OffsetByPolar(center, secondEdge.GetAngle(), -radius);
						if (Point3DExtensions.Distance3D(cursor, candidate) < Point3DExtensions.Distance3D(cursor, opposite))
						{
							endPoint = candidate;
						}
						else
						{
							endPoint = opposite;
						}

						// reverseArc is chosen from the bearings so that the arc passes the
						// cursor. Example with start 30 and end 120: a cursor at 60 gives true and
						// a cursor at 200 gives false.
						double start = Point3DExtensions.Bearing(center, startPoint);
						double end = Point3DExtensions.Bearing(center, endPoint);
						double mpoint = Point3DExtensions.Bearing(center, cursor);
						reverseArc = !((start > end && start > mpoint && end < mpoint)
							|| (start < end && start > mpoint && end > mpoint)
							|| (start < end && start < mpoint && end < mpoint));
						angle = ArcGeometry.AngleDelta(startPoint, center, endPoint, reverseArc);
						// The label moves onto the new radius. It keeps its bearing if that point
						// is on the arc, otherwise it tries 90, 180 and then 270 degrees further
						// round without checking the last one.
						double textBearing = Point3DExtensions.Bearing(center, textPosition);
						candidate = Point3DExtensions.OffsetByPolar(center, textBearing, radius);
						if (Tolerances.IsOnArc(candidate, startPoint, center, endPoint, reverseArc))
						{
							textPosition = candidate;
						}
						else
						{
							candidate = Point3DExtensions.OffsetByPolar(center, textBearing + 90, radius);
							if (Tolerances.IsOnArc(candidate, startPoint, center, endPoint, reverseArc))
							{
								textPosition = candidate;
							}
							else
							{
								candidate = Point3DExtensions.OffsetByPolar(center, textBearing + 180, radius);
								if (Tolerances.IsOnArc(candidate, startPoint, center, endPoint, reverseArc))
								{
									textPosition = candidate;
								}
								else
								{
									textPosition = Point3DExtensions.OffsetByPolar(center, textBearing + 270, radius);
								}
							}
						}
						textAngle = Point3DExtensions.Bearing(center, textPosition) + 90;

						// An arc end off its edge gets an extension line. It starts 1.5 units
						// beyond the nearer edge end point and ends 1.5 units past the arc end,
						// pointing away from the edge's other end.
						firstExtensionEnd = firstExtensionStart = startPoint;
						if (firstEdge.HitTest(startPoint) == false)
						{
							if (Point3DExtensions.Distance3D(firstEdge.GetPointSet()[0], startPoint) < Point3DExtensions.Distance3D(firstEdge.GetPointSet()[1], startPoint))
							{
								firstExtensionStart = Point3DExtensions.OffsetByPolar(firstEdge.GetPointSet()[0], Point3DExtensions.Bearing(firstEdge.GetPointSet()[1], firstEdge.GetPointSet()[0]), 1.5 * CurveGeometry.UnitScale);
								firstExtensionEnd = Point3DExtensions.OffsetByPolar(startPoint, Point3DExtensions.Bearing(firstEdge.GetPointSet()[1], firstEdge.GetPointSet()[0]), 1.5 * CurveGeometry.UnitScale);
							}
							else
							{
								firstExtensionStart = Point3DExtensions.OffsetByPolar(firstEdge.GetPointSet()[1], Point3DExtensions.Bearing(firstEdge.GetPointSet()[0], firstEdge.GetPointSet()[1]), 1.5 * CurveGeometry.UnitScale);
								firstExtensionEnd = Point3DExtensions.OffsetByPolar(startPoint, Point3DExtensions.Bearing(firstEdge.GetPointSet()[0], firstEdge.GetPointSet()[1]), 1.5 * CurveGeometry.UnitScale);
							}
						}

						secondExtensionEnd = secondExtensionStart = endPoint;
						if (secondEdge.HitTest(endPoint) == false)
						{
							if (Point3DExtensions.Distance3D(secondEdge.GetPointSet()[0], endPoint) < Point3DExtensions.Distance3D(secondEdge.GetPointSet()[1], endPoint))
							{
								secondExtensionStart = Point3DExtensions.OffsetByPolar(secondEdge.GetPointSet()[0], Point3DExtensions.Bearing(secondEdge.GetPointSet()[1], secondEdge.GetPointSet()[0]), 1.5 * CurveGeometry.UnitScale);
								secondExtensionEnd = Point3DExtensions.OffsetByPolar(endPoint, Point3DExtensions.Bearing(secondEdge.GetPointSet()[1], secondEdge.GetPointSet()[0]), 1.5 * CurveGeometry.UnitScale);
							}
							else
							{
								secondExtensionStart = Point3DExtensions.OffsetByPolar(secondEdge.GetPointSet()[1], Point3DExtensions.Bearing(secondEdge.GetPointSet()[0], secondEdge.GetPointSet()[1]), 1.5 * CurveGeometry.UnitScale);
								secondExtensionEnd = Point3DExtensions.OffsetByPolar(endPoint, Point3DExtensions.Bearing(secondEdge.GetPointSet()[0], secondEdge.GetPointSet()[1]), 1.5 * CurveGeometry.UnitScale);
							}
						}
					}
				}
			}
			// Same cursor sampling as in OnPointMoved: a value is stored on every 51st call.
			if (cursorCountdown-- == 0)
			{
				lastCursor = cursor;
				cursorCountdown = 50;
			}
			ClipBounds = Rect.Empty;
			ComputeBounds2();
			UpdateLayout();
		}

		/// <summary>
		/// Used when the first edge moved. The center is recomputed, startPoint goes to the side of
		/// the first line nearest its old position, and endPoint goes onto the second line at the
		/// same radius, nearest its old position. reverseArc is kept.
		/// </summary>
		private void RealignFromFirstEdge()
		{
			firstLine = new SlopeLine(firstEdge.GetPointSet()[0], firstEdge.GetPointSet()[1]);
			secondLine = new SlopeLine(secondEdge.GetPointSet()[0], secondEdge.GetPointSet()[1]);
			center = firstLine.IntersectWith(secondLine);
			Point3D candidate = Point3DExtensions.OffsetByPolar(center, firstEdge.GetAngle(), Point3DExtensions.Distance3D(center, startPoint));
			Point3D opposite = Point3DExtensions.OffsetByPolar(center, firstEdge.GetAngle(), -Point3DExtensions.Distance3D(center, startPoint));
			if (Point3DExtensions.Distance3D(startPoint, candidate) < Point3DExtensions.Distance3D(startPoint, opposite))
			{
				startPoint = candidate;
			}
			else
			{
				startPoint = opposite;
			}

			candidate = Point3DExtensions.OffsetByPolar(center, secondEdge.GetAngle(), Point3DExtensions.Distance3D(center, startPoint));
			opposite = Point3DExtensions.OffsetByPolar(center, secondEdge.GetAngle(), -Point3DExtensions.Distance3D(center, startPoint));
			if (Point3DExtensions.Distance3D(endPoint, candidate) < Point3DExtensions.Distance3D(endPoint, opposite))
			{
				endPoint = candidate;
			}
			else
			{
				endPoint = opposite;
			}

			UpdateTextAndExtensions();
		}

		/// <summary>
		/// Mirror of RealignFromFirstEdge that places endPoint first. Both steps take the radius
		/// from startPoint's distance to the new center.
		/// </summary>
		private void RealignFromSecondEdge()
		{
			firstLine = new SlopeLine(firstEdge.GetPointSet()[0], firstEdge.GetPointSet()[1]);
			secondLine = new SlopeLine(secondEdge.GetPointSet()[0], secondEdge.GetPointSet()[1]);
			center = firstLine.IntersectWith(secondLine);
			Point3D candidate = Point3DExtensions.OffsetByPolar(center, secondEdge.GetAngle(), Point3DExtensions.Distance3D(center, startPoint));
			Point3D opposite = Point3DExtensions.OffsetByPolar(center, secondEdge.GetAngle(), -Point3DExtensions.Distance3D(center, startPoint));
			if (Point3DExtensions.Distance3D(endPoint, candidate) < Point3DExtensions.Distance3D(endPoint, opposite))
			{
				endPoint = candidate;
			}
			else
			{
				endPoint = opposite;
			}

			candidate = Point3DExtensions.OffsetByPolar(center, firstEdge.GetAngle(), Point3DExtensions.Distance3D(center, startPoint));
			opposite = Point3DExtensions.OffsetByPolar(center, firstEdge.GetAngle(), -Point3DExtensions.Distance3D(center, startPoint));
			if (Point3DExtensions.Distance3D(startPoint, candidate) < Point3DExtensions.Distance3D(startPoint, opposite))
			{
				startPoint = candidate;
			}
			else
			{
				startPoint = opposite;
			}

			UpdateTextAndExtensions();
		}

		/// <summary>
		/// Shared ending after a realign: it recomputes the angle, puts the label on the arc using
		/// the same bearing fallbacks as the drag code, and rebuilds both extension lines. It needs
		/// both edges and keeps reverseArc.
		/// </summary>
		private void UpdateTextAndExtensions()
		{
			double radius = Point3DExtensions.Distance3D(center, startPoint);
			angle = ArcGeometry.AngleDelta(startPoint, center, endPoint, reverseArc);
			double textBearing = Point3DExtensions.Bearing(center, textPosition);
			Point3D candidate = Point3DExtensions.OffsetByPolar(center, textBearing, radius);
			if (Tolerances.IsOnArc(candidate, startPoint, center, endPoint, reverseArc))
			{
				textPosition = candidate;
			}
			else
			{
				candidate = Point3DExtensions.OffsetByPolar(center, textBearing + 90, radius);
				if (Tolerances.IsOnArc(candidate, startPoint, center, endPoint, reverseArc))
				{
					textPosition = candidate;
				}
				else
				{
					candidate = Point3DExtensions.OffsetByPolar(center, textBearing + 180, radius);
					if (Tolerances.IsOnArc(candidate, startPoint, center, endPoint, reverseArc))
					{
						textPosition = candidate;
					}
					else
					{
						textPosition = Point3DExtensions.OffsetByPolar(center, textBearing + 270, radius);
					}
				}
			}
			textAngle = Point3DExtensions.Bearing(center, textPosition) + 90;
			firstExtensionEnd = firstExtensionStart = startPoint;
			if (firstEdge.HitTest(startPoint) == false)
			{
				if (Point3DExtensions.Distance3D(firstEdge.GetPointSet()[0], startPoint) < Point3DExtensions.Distance3D(firstEdge.GetPointSet()[1], startPoint))
				{
					firstExtensionStart = Point3DExtensions.OffsetByPolar(firstEdge.GetPointSet()[0], Point3DExtensions.Bearing(firstEdge.GetPointSet()[1], firstEdge.GetPointSet()[0]), 1.5 * CurveGeometry.UnitScale);
					firstExtensionEnd = Point3DExtensions.OffsetByPolar(startPoint, Point3DExtensions.Bearing(firstEdge.GetPointSet()[1], firstEdge.GetPointSet()[0]), 1.5 * CurveGeometry.UnitScale);
				}
				else
				{
					firstExtensionStart = Point3DExtensions.OffsetByPolar(firstEdge.GetPointSet()[1], Point3DExtensions.Bearing(firstEdge.GetPointSet()[0], firstEdge.GetPointSet()[1]), 1.5 * CurveGeometry.UnitScale);
					firstExtensionEnd = Point3DExtensions.OffsetByPolar(startPoint, Point3DExtensions.Bearing(firstEdge.GetPointSet()[0], firstEdge.GetPointSet()[1]), 1.5 * CurveGeometry.UnitScale);
				}
			}
			secondExtensionEnd = secondExtensionStart = endPoint;
			if (secondEdge.HitTest(endPoint) == false)
			{
				if (Point3DExtensions.Distance3D(secondEdge.GetPointSet()[0], endPoint) < Point3DExtensions.Distance3D(secondEdge.GetPointSet()[1], endPoint))
				{
					secondExtensionStart = Point3DExtensions.OffsetByPolar(secondEdge.GetPointSet()[0], Point3DExtensions.Bearing(secondEdge.GetPointSet()[1], secondEdge.GetPointSet()[0]), 1.5 * CurveGeometry.UnitScale);
					secondExtensionEnd = Point3DExtensions.OffsetByPolar(endPoint, Point3DExtensions.Bearing(secondEdge.GetPointSet()[1], secondEdge.GetPointSet()[0]), 1.5 * CurveGeometry.UnitScale);
				}
				else
				{
					secondExtensionStart = Point3DExtensions.OffsetByPolar(secondEdge.GetPointSet()[1], Point3DExtensions.Bearing(secondEdge.GetPointSet()[0], secondEdge.GetPointSet()[1]), 1.5 * CurveGeometry.UnitScale);
					secondExtensionEnd = Point3DExtensions.OffsetByPolar(endPoint, Point3DExtensions.Bearing(secondEdge.GetPointSet()[0], secondEdge.GetPointSet()[1]), 1.5 * CurveGeometry.UnitScale);
				}
			}
		}


		/// <summary>
		/// Index 0 rotates the label around the center to the point's bearing. Index 1 resizes the
		/// arc through the point, the same way arc mode does in ResetWithPoints. Other indices
		/// change nothing here, and with no second edge even the base call is skipped.
		/// </summary>
		protected override void OnPointMoved(int index, Point3D point)
		{
			if (secondEdge == null)
			{
				return;
			}
			if (index == 0)
			{
				double bearing = Point3DExtensions.Bearing(center, point);
				double distance = Point3DExtensions.Distance3D(center, textPosition);
				textPosition = Point3DExtensions.OffsetByPolar(center, bearing, distance);
				textAngle = Point3DExtensions.Bearing(center, textPosition) + 90;
			}
			else if (index == 1)
			{
				double radius = Point3DExtensions.Distance3D(center, point);
				Point3D candidate = Point3DExtensions.OffsetByPolar(center, firstEdge.GetAngle(), radius);
				Point3D opposite = Point3DExtensions.OffsetByPolar(center, firstEdge.GetAngle(), -radius);
				if (Point3DExtensions.Distance3D(point, candidate) < Point3DExtensions.Distance3D(point, opposite))
				{
					startPoint = candidate;
				}
				else
				{
					startPoint = opposite;
				}
				candidate = Point3DExtensions.OffsetByPolar(center, secondEdge.GetAngle(), radius);
				opposite = Point3DExtensions.OffsetByPolar(center, secondEdge.GetAngle(), -radius);
				if (Point3DExtensions.Distance3D(point, candidate) < Point3DExtensions.Distance3D(point, opposite))
				{
					endPoint = candidate;
				}
				else
				{
					endPoint = opposite;
				}

				double start = Point3DExtensions.Bearing(center, startPoint);
				double end = Point3DExtensions.Bearing(center, endPoint);
				double mpoint = Point3DExtensions.Bearing(center, point);
				reverseArc = !((start > end && start > mpoint && end < mpoint)
					|| (start < end && start > mpoint && end > mpoint)
					|| (start < end && start < mpoint && end < mpoint));
				angle = ArcGeometry.AngleDelta(startPoint, center, endPoint, reverseArc);
				double textBearing = Point3DExtensions.Bearing(center, textPosition);
				candidate = Point3DExtensions.OffsetByPolar(center, textBearing, radius);
				if (Tolerances.IsOnArc(candidate, startPoint, center, endPoint, reverseArc))
				{
					textPosition = candidate;
				}
				else
				{
					candidate = Point3DExtensions.OffsetByPolar(center, textBearing + 90, radius);
					if (Tolerances.IsOnArc(candidate, startPoint, center, endPoint, reverseArc))
					{
						textPosition = candidate;
					}
					else
					{
						candidate = Point3DExtensions.OffsetByPolar(center, textBearing + 180, radius);
						if (Tolerances.IsOnArc(candidate, startPoint, center, endPoint, reverseArc))
						{
							textPosition = candidate;
						}
						else
						{
							textPosition = Point3DExtensions.OffsetByPolar(center, textBearing + 270, radius);
						}
					}
				}
				textAngle = Point3DExtensions.Bearing(center, textPosition) + 90;
				firstExtensionEnd = firstExtensionStart = startPoint;
				if (firstEdge.HitTest(startPoint) == false)
				{
					if (Point3DExtensions.Distance3D(firstEdge.GetPointSet()[0], startPoint) < Point3DExtensions.Distance3D(firstEdge.GetPointSet()[1], startPoint))
					{
						firstExtensionStart = Point3DExtensions.OffsetByPolar(firstEdge.GetPointSet()[0], Point3DExtensions.Bearing(firstEdge.GetPointSet()[1], firstEdge.GetPointSet()[0]), 1.5 * CurveGeometry.UnitScale);
						firstExtensionEnd = Point3DExtensions.OffsetByPolar(startPoint, Point3DExtensions.Bearing(firstEdge.GetPointSet()[1], firstEdge.GetPointSet()[0]), 1.5 * CurveGeometry.UnitScale);
					}
					else
					{
						firstExtensionStart = Point3DExtensions.OffsetByPolar(firstEdge.GetPointSet()[1], Point3DExtensions.Bearing(firstEdge.GetPointSet()[0], firstEdge.GetPointSet()[1]), 1.5 * CurveGeometry.UnitScale);
						firstExtensionEnd = Point3DExtensions.OffsetByPolar(startPoint, Point3DExtensions.Bearing(firstEdge.GetPointSet()[0], firstEdge.GetPointSet()[1]), 1.5 * CurveGeometry.UnitScale);
					}
				}
				secondExtensionEnd = secondExtensionStart = endPoint;
				if (secondEdge.HitTest(endPoint) == false)
				{
					if (Point3DExtensions.Distance3D(secondEdge.GetPointSet()[0], endPoint) < Point3DExtensions.Distance3D(secondEdge.GetPointSet()[1], endPoint))
					{
						secondExtensionStart = Point3DExtensions.OffsetByPolar(secondEdge.GetPointSet()[0], Point3DExtensions.Bearing(secondEdge.GetPointSet()[1], secondEdge.GetPointSet()[0]), 1.5 * CurveGeometry.UnitScale);
						secondExtensionEnd = Point3DExtensions.OffsetByPolar(endPoint, Point3DExtensions.Bearing(secondEdge.GetPointSet()[1], secondEdge.GetPointSet()[0]), 1.5 * CurveGeometry.UnitScale);
					}
					else
					{
						secondExtensionStart = Point3DExtensions.OffsetByPolar(secondEdge.GetPointSet()[1], Point3DExtensions.Bearing(secondEdge.GetPointSet()[0], secondEdge.GetPointSet()[1]), 1.5 * CurveGeometry.UnitScale);
						secondExtensionEnd = Point3DExtensions.OffsetByPolar(endPoint, Point3DExtensions.Bearing(secondEdge.GetPointSet()[0], secondEdge.GetPointSet()[1]), 1.5 * CurveGeometry.UnitScale);
					}
				}
			}
			if (cursorCountdown-- == 0)
			{
				lastCursor = point;
				cursorCountdown = 50;
			}
			base.OnPointMoved(index, point);
		}


		/// <summary>
		/// The number of editable properties. GetLabel, GetValue and Invalidate all use indices 0
		/// to 10 in the same order.
		/// </summary>
		public override int GetCount()
		{
			return 11;
		}


		/// <summary>
		/// Returns the translated label for each property index, or null for indices outside 0 to
		/// 10.
		/// </summary>
		public override string GetLabel(int index)
		{
			switch (index)
			{
				case 0:
					return DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978986966));
				case 1:
					return DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681583));
				case 2:
					return DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595549));
				case 3:
					return DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265196967));
				case 4:
					return DocumentManager.Instance.Translate(StringDecoder.DecodeString3(1596659233));
				case 5:
					return DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978986965));
				case 6:
					return DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681582));
				case 7:
					return DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595548));
				case 8:
					return DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265196964));
				case 9:
					return DocumentManager.Instance.Translate(StringDecoder.DecodeString3(1596659234));
				case 10:
					return DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978986964));
			}
			return null;
		}


		/// <summary>
		/// Returns each property's current value, boxed, in the GetLabel order, or null for unknown
		/// indices.
		/// </summary>
		public override object GetValue(int index)
		{
			switch (index)
			{
				case 0:
					return arrowsInside;
				case 1:
					return autoText;
				case 2:
					return format;
				case 3:
					return text;
				case 4:
					return flipText;
				case 5:
					return textOnOppositeSide;
				case 6:
					return useDefaultFont;
				case 7:
					{
						// Slot 0 is left null and the system font names fill slots 1 to N. Sorting
						// puts the null first, so after the copy back and slot 0 set to fontName,
						// the result is the current font followed by all system fonts in order.
						string[] fontNames = new string[Fonts.SystemFontFamilies.Count + 1];
						int position = 1;
						foreach (FontFamily family in Fonts.SystemFontFamilies)
						{
							fontNames[position++] = family.Source;
						}
						List<string> sorted = new List<string>(fontNames);
						sorted.Sort();
						position = 0;
						foreach (string entry in sorted)
						{
							fontNames[position++] = entry;
						}
						fontNames[0] = fontName;
						return fontNames;
					}
				case 8:
					return textHeight;
				case 9:
					return bold;
				case 10:
					return italic;
			}
			return null;
		}


		/// <summary>
		/// Applies an edited property value. The autoText and useDefaultFont cases rebuild and
		/// return false without asking for a redraw. Every other index rebuilds, asks for a redraw
		/// when initialized, and returns true.
		/// </summary>
		public override bool Invalidate(int index, object value)
		{
			switch (index)
			{
				case 0:
					arrowsInside = (bool)value;
					break;
				case 1:
					autoText = (bool)value;
					UpdateLayout();
					return false;
				case 2:
					format = (string)value;
					break;
				case 3:
					text = (string)value;
					break;
				case 4:
					flipText = (bool)value;
					break;
				case 5:
					textOnOppositeSide = (bool)value;
					break;
				case 6:
					useDefaultFont = (bool)value;
					textDirty = true;
					UpdateLayout();
					return false;
				case 7:
					// The value has the same array shape as GetValue: element 0 holds the chosen
					// font, and textDirty is set only when it differs.
					if (fontName != (((Array)value).GetValue(0) as string))
					{
						fontName = ((Array)value).GetValue(0) as string;
						textDirty = true;
					}
					break;
				case 8:
					// Negative heights are made positive, for example -5 becomes 5. A result of 0
					// or the current height changes nothing.
					double height = Math.Abs(ValueConverter.ToDouble(value, 0));
					if (height > 0 && height != textHeight)
					{
						textHeight = height;
						textDirty = true;
					}
					break;
				case 9:
					bold = (bool)value;
					textDirty = true;
					break;
				case 10:
					italic = (bool)value;
					textDirty = true;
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
		/// Reads one named property back into its field. The value type must match what WriteExtra
		/// wrote under that name, and unknown names are ignored. Edge numbers go into the id fields
		/// for RefreshGeometry to resolve.
		/// </summary>
		protected override void ReadCustomProperty(BinaryReader reader, string name, Document2 document)
		{
			int key;
			if (name != null)
			{
				// Built once with 27 entries. Each number must match a case below.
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
					keys.Add(StringDecoder.DecodeString4(978986970), 20);
					keys.Add(StringDecoder.DecryptString3(871140291), 21);
					keys.Add(StringDecoder.DecryptString4(1188681568), 22);
					keys.Add(StringDecoder.DecodeString(1390533217), 23);
					keys.Add(StringDecoder.DecodeString2(417595550), 24);
					keys.Add(StringDecoder.DecryptString(428062943), 25);
					keys.Add(StringDecoder.ResolveCachedString(1265197018), 26);
					propertyKeys = keys;
				}
				if (propertyKeys.TryGetValue(name, out key))
				{
					switch (key)
					{
						case 0:
							arrowsInside = reader.ReadBoolean();
							break;
						case 1:
							textAngle = reader.ReadDouble();
							break;
						case 2:
							text = reader.ReadString();
							break;
						case 3:
							format = reader.ReadString();
							break;
						case 4:
							textPosition = BinaryExtensions.ReadPoint3D(reader);
							break;
						case 5:
							firstEdgeId = reader.ReadInt32();
							break;
						case 6:
							secondEdgeId = reader.ReadInt32();
							break;
						case 7:
							firstEdgeOffset = BinaryExtensions.ReadPoint3D(reader);
							break;
						case 8:
							secondEdgeOffset = BinaryExtensions.ReadPoint3D(reader);
							break;
						case 9:
							startPoint = BinaryExtensions.ReadPoint3D(reader);
							break;
						case 10:
							endPoint = BinaryExtensions.ReadPoint3D(reader);
							break;
						case 11:
							firstExtensionStart = BinaryExtensions.ReadPoint3D(reader);
							break;
						case 12:
							firstExtensionEnd = BinaryExtensions.ReadPoint3D(reader);
							break;
						case 13:
							secondExtensionStart = BinaryExtensions.ReadPoint3D(reader);
							break;
						case 14:
							secondExtensionEnd = BinaryExtensions.ReadPoint3D(reader);
							break;
						case 15:
							firstArrowTarget = BinaryExtensions.ReadPoint3D(reader);
							break;
						case 16:
							textHeight = reader.ReadDouble();
							break;
						case 17:
							autoText = reader.ReadBoolean();
							break;
						case 18:
							flipText = reader.ReadBoolean();
							break;
						case 19:
							textOnOppositeSide = reader.ReadBoolean();
							break;
						case 20:
							fontName = reader.ReadString();
							break;
						case 21:
							bold = reader.ReadBoolean();
							break;
						case 22:
							italic = reader.ReadBoolean();
							break;
						case 23:
							useDefaultFont = reader.ReadBoolean();
							break;
						case 24:
							angle = reader.ReadDouble();
							break;
						case 25:
							reverseArc = reader.ReadBoolean();
							break;
						case 26:
							center = BinaryExtensions.ReadPoint3D(reader);
							break;
					}
				}
			}
			// Any loaded property marks the node as already placed, so RefreshGeometry keeps the
			// loaded points instead of using the offsets.
			isInitialPlacement = false;
		}


		/// <summary>
		/// Writes every persisted field as a named value, using names that ReadCustomProperty's map
		/// recognizes.
		/// </summary>
		protected override void WriteExtra(BinaryWriter writer)
		{
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString3(871140290), arrowsInside);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986969), textAngle);
			BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeText(1401822762), text);
			BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeString3(1596659236), format);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString2(920046946), textPosition);
			// Each edge is written as its GetZOrder value and only when it exists, so a node with
			// missing edges loads with the id still at -1.
			if (firstEdge != null)
			{
				BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString4(1188681571), firstEdge.GetZOrder());
			}
			if (secondEdge != null)
			{
				BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString4(1188681570), secondEdge.GetZOrder());
			}
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.ResolveCachedString(1265197019), firstEdgeOffset);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString(428062937), secondEdgeOffset);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString2(417595537), startPoint);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString(1390533216), endPoint);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString4(1188681573), firstExtensionStart);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString3(871140289), firstExtensionEnd);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString4(978986968), secondExtensionStart);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeText(1401822763), secondExtensionEnd);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString3(1596659237), firstArrowTarget);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920046957), textHeight);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.ResolveCachedString(1265197016), autoText);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString(428062940), flipText);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString2(417595536), textOnOppositeSide);
			BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeString(1390533219), fontName);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString4(1188681572), bold);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString3(871140288), italic);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString4(978986975), useDefaultFont);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822764), angle);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString3(1596659238), reverseArc);
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString2(920046956), center);
		}


		/// <summary>
		/// Mirrors the dimension across a line. In place, it reflects every stored point and swaps
		/// the text side, then raises a change. Otherwise it clones, rebuilds the copy's points
		/// reflected and finishes it. The center is reflected and the arc direction reversed too.
		/// </summary>
		public override PathNode CloneWithTransform(SlopeLine mirror, bool inPlace)
		{
			if (inPlace)
			{
				// Reflects the base point set in place before the dimension's own points.
				for (int i = 0; i < GetPointSet().Count; i++)
				{
					GetPointSet()[i] = mirror.ReflectPoint(GetPointSet()[i]);
				}
				startPoint = mirror.ReflectPoint(startPoint);
				endPoint = mirror.ReflectPoint(endPoint);
				firstExtensionStart = mirror.ReflectPoint(firstExtensionStart);
				firstExtensionEnd = mirror.ReflectPoint(firstExtensionEnd);
				secondExtensionStart = mirror.ReflectPoint(secondExtensionStart);
				secondExtensionEnd = mirror.ReflectPoint(secondExtensionEnd);
				firstArrowTarget = mirror.ReflectPoint(firstArrowTarget);
				secondArrowTarget = mirror.ReflectPoint(secondArrowTarget);
				firstEdgeOffset = mirror.ReflectPoint(firstEdgeOffset);
				secondEdgeOffset = mirror.ReflectPoint(secondEdgeOffset);
				textPosition = mirror.ReflectPoint(textPosition);
				// The label's side and the arc direction are toggled as well.
				textOnOppositeSide = !textOnOppositeSide;
				center = mirror.ReflectPoint(center);
				reverseArc = !reverseArc;
				OnChanged(EventArgs.Empty);
				return this;
			}
			// The copy's point set is reset and then filled with reflected points, and Finish sets
			// its Scale to 1.
			NotifyRedrawn();
			AngleDimensionNode copy = (AngleDimensionNode)Clone();
			copy.Reset();
			foreach (Point3D point in GetPointSet())
			{
				copy.AddPoint2(mirror.ReflectPoint(point));
			}
			copy.startPoint = mirror.ReflectPoint(startPoint);
			copy.endPoint = mirror.ReflectPoint(endPoint);
			copy.firstExtensionStart = mirror.ReflectPoint(firstExtensionStart);
			copy.firstExtensionEnd = mirror.ReflectPoint(firstExtensionEnd);
			copy.secondExtensionStart = mirror.ReflectPoint(secondExtensionStart);
			copy.secondExtensionEnd = mirror.ReflectPoint(secondExtensionEnd);
			copy.firstArrowTarget = mirror.ReflectPoint(firstArrowTarget);
			copy.secondArrowTarget = mirror.ReflectPoint(secondArrowTarget);
			copy.firstEdgeOffset = mirror.ReflectPoint(firstEdgeOffset);
			copy.secondEdgeOffset = mirror.ReflectPoint(secondEdgeOffset);
			copy.textPosition = mirror.ReflectPoint(textPosition);
			copy.textOnOppositeSide = !textOnOppositeSide;
			copy.center = mirror.ReflectPoint(center);
			copy.reverseArc = !reverseArc;
			copy.Finish();
			OnChanged(EventArgs.Empty);
			return copy;
		}


		/// <summary>
		/// Commit and Revert forward to this method and to Release, and both are empty, so neither
		/// interface call changes anything.
		/// </summary>
		public void Initialize2()
		{
		}


		public void Release()
		{
		}

		void IChartContainer.Commit() { this.Initialize2(); }
		void IChartContainer.Revert() { this.Release(); }

		#endregion Functional Methods
	}
}
