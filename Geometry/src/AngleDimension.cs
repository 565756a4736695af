using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Geometry;
using PdfSharp.Drawing;
using TORVITRO;
using System.Runtime.CompilerServices;

namespace Geometry
{
	/// <summary>
	/// Shape2 subclass that is also a ContainerNode. Its geometry lives in private Point3D fields,
	/// not in the base Points list; that list is read only by BuildDefault when no shape is
	/// attached, and CreateInstance empties it on copies.
	/// </summary>
	public class AngleDimension : Shape2, ContainerNode
	{
		/// <summary>
		/// Sign of the arrowhead spread in CreateArrow: true gives +3 × ArrowSize, false gives -3 ×
		/// ArrowSize. Property index 0.
		/// </summary>
		private bool arrowsInside;

		/// <summary>
		/// Direction in degrees used to rotate the text and to offset it from the line. It starts
		/// at 315 and is reset by each build with recompute and by each drag.
		/// </summary>
		private double angle;

		/// <summary>
		/// Displayed text. While autoText is true every build overwrites it with the formatted
		/// measurement; otherwise it keeps what was set through property 3 or read from a file.
		/// </summary>
		private string text;

		/// <summary>
		/// Passed with the measured value to RectangleShape.FormatDouble. A build with recompute
		/// replaces it with a fixed string.
		/// </summary>
		private string prefix;

		/// <summary>
		/// Model-space point the text hangs from; drags, moves and alignments keep re-projecting it
		/// onto the dimension line.
		/// </summary>
		private Point3D textPosition;

		/// <summary>
		/// On-screen text renderer, created with fontSize scaled by ScaleFactor. Initialize, the
		/// Settings setter and UpdateTextRenderer create it; Dispose and MaxPoint set it to null.
		/// </summary>
		private TextRenderer textRenderer;

		/// <summary>
		/// When true the text is regenerated from the measurement on every build. Property index 1.
		/// </summary>
		private bool autoText;

		private Shape2 firstShape;

		private Shape2 secondShape;

		/// <summary>
		/// Clone of firstShape taken when it was attached or last handled in OnTargetMoved;
		/// comparing the live shape with it tells which part moved.
		/// </summary>
		private Shape2 firstSnapshot;

		private Shape2 secondSnapshot;

		/// <summary>
		/// Element groups whose moved, modified and resized events are hooked. SubscribeTo adds a
		/// group only once, so two arms in the same group share one set of handlers.
		/// </summary>
		private List<ElementGroup> groups;

		/// <summary>
		/// Ends of the dimension line. Arrows sit on both, and its midpoint is where the leader
		/// starts, where the single grip from GetPoints sits and where the text goes by default.
		/// </summary>
		private Point3D lineStart;

		private Point3D lineEnd;

		/// <summary>
		/// Far end of the leader drawn from the line's midpoint toward the text; recomputed in
		/// CreateLeader.
		/// </summary>
		private Point3D leaderEnd;

		/// <summary>
		/// Each extension line runs from its Start point, near the measured point, to its End point
		/// just past the dimension line; the second pair does the same at lineEnd.
		/// </summary>
		private Point3D firstExtensionEnd;

		private Point3D secondExtensionEnd;

		private Point3D firstExtensionStart;

		private Point3D secondExtensionStart;

		/// <summary>
		/// Points the dimension measures from. With attached shapes they come from the shape points
		/// at firstIndex and secondIndex; without shapes, from the first and last base points.
		/// </summary>
		private Point3D firstAnchor;

		private Point3D secondAnchor;

		/// <summary>
		/// Arrowhead triangles in model coordinates. Each build clears the list and CreateArrow
		/// adds one per arrow; DrawFallback fills them as polygons.
		/// </summary>
		private List<XPoint[]> arrowHeads;

		/// <summary>
		/// Font size before zoom scaling, 3.5 by default. DrawFallback converts it from millimetres
		/// to points.
		/// </summary>
		private double fontSize;

		/// <summary>
		/// Text size as measured by the zoom-scaled renderer in UpdateLayout; used to centre the
		/// text on screen.
		/// </summary>
		private Rect textBounds;

		/// <summary>
		/// Text box in model coordinates, rotated and placed by ComputeBounds. It is used for hit
		/// tests, for starting a text drag and for choosing the leader end.
		/// </summary>
		private Rect textRect;

		/// <summary>
		/// Set once a drag starts on the text; later moves then slide the text instead of reshaping
		/// the line, until OnDeactivated clears it.
		/// </summary>
		private bool isDragging;

		/// <summary>
		/// True only for a dimension that has never been built; RefreshGeometry passes it as the
		/// recompute flag. Copies, loads and id resolution clear it.
		/// </summary>
		private bool isNew;

		/// <summary>
		/// Turns the text a further 180 degrees. The drag code sets it when a vertical drag puts
		/// the line at a smaller Y than the first anchor, and clears it on every other snap.
		/// </summary>
		private bool flipText;

		/// <summary>
		/// Puts the text on the other side of the line: the offset uses angle + 90 instead of angle
		/// - 90, and the text is shifted by its height.
		/// </summary>
		private bool textBelow;

		private string fontName;

		private bool bold;

		private bool italic;

		/// <summary>
		/// When true, CreateText and CreateFont supply the fonts, and fontName, fontSize, bold and
		/// italic are not used for drawing.
		/// </summary>
		private bool useDefaultFont;

		/// <summary>
		/// Forces UpdateTextRenderer to make a new renderer even when the zoom has not changed;
		/// cleared once it has.
		/// </summary>
		private bool fontDirty;

		/// <summary>
		/// Reference point for the vertical or horizontal decision in drags; resampled through
		/// dragCountdown.
		/// </summary>
		private Point3D dragOrigin;

		/// <summary>
		/// Counts moves between resamples of dragOrigin. It starts at 0, so the first move sets
		/// dragOrigin and reloads 50; because the test uses post-decrement, later resamples happen
		/// on every 51st call. Translate3 and OnPointChanged share it.
		/// </summary>
		private int dragCountdown;

		/// <summary>
		/// Result of the last vertical or horizontal decision. A change resets the text to the
		/// midpoint, and UpdateFirstExtension and UpdateSecondExtension use it to choose which
		/// coordinate follows the anchor.
		/// </summary>
		private bool verticalDrag;

		/// <summary>
		/// Index of the shape point nearest firstAnchor, found by FindNearestIndex during a
		/// recompute; -1 when none was found, which also disables the two-arm branch of
		/// OnTargetMoved.
		/// </summary>
		private int firstIndex;

		private int secondIndex;

		/// <summary>
		/// Arm ids read by ReadExtra; -1 means nothing is pending. RefreshGeometry looks them up
		/// and resets them, and UpdateLayout draws nothing while firstId is still set.
		/// </summary>
		private int firstId;

		private int secondId;

		/// <summary>
		/// Set when a drag first lands inside ClipRect; later moves keep acting even outside it
		/// until OnDeactivated.
		/// </summary>
		private bool isPlacing;

		/// <summary>
		/// Static multiplier of ArrowSize that sets the text's distance from the dimension line;
		/// shared by every instance.
		/// </summary>
		public static double arcOffset = 1.0;

		/// <summary>
		/// Returns firstShape.
		/// </summary>
		[SpecialName]
		public Shape2 NeedsRedraw()
		{
			return this.firstShape;
		}

		/// <summary>
		/// Sets the first arm: stores the shape, clones a snapshot and hooks its group. Null is
		/// ignored, so this cannot clear the arm, and unlike AssignArm it leaves firstAnchor
		/// unchanged.
		/// </summary>
		[SpecialName]
		public void FirstShape(Shape2 value)
		{
			if (value != null)
			{
				this.firstShape = value;
				this.firstSnapshot = (Shape2)value.Clone();
				this.SubscribeTo(value);
			}
		}

		/// <summary>
		/// Returns secondShape.
		/// </summary>
		[SpecialName]
		public Shape2 Name()
		{
			return this.secondShape;
		}

		/// <summary>
		/// Same as FirstShape for the second arm: null is ignored and secondAnchor is left as it
		/// was.
		/// </summary>
		[SpecialName]
		public void SecondShape(Shape2 value)
		{
			if (value != null)
			{
				this.secondShape = value;
				this.secondSnapshot = (Shape2)value.Clone();
				this.SubscribeTo(value);
			}
		}

		/// <summary>
		/// The getters from here on return computed points by value, since Point3D is a struct.
		/// </summary>
		[SpecialName]
		public Point3D Tag()
		{
			return this.lineStart;
		}

		[SpecialName]
		public Point3D Bounds2()
		{
			return this.lineEnd;
		}

		[SpecialName]
		public Point3D ClipBounds()
		{
			return this.leaderEnd;
		}

		[SpecialName]
		public Point3D PointD()
		{
			return this.firstExtensionEnd;
		}

		[SpecialName]
		public Point3D Points2()
		{
			return this.secondExtensionEnd;
		}

		[SpecialName]
		public Point3D Layout()
		{
			return this.firstExtensionStart;
		}

		[SpecialName]
		public Point3D Opacity()
		{
			return this.secondExtensionStart;
		}

		/// <summary>
		/// Returns the live arrowHeads list, which every rebuild clears and refills.
		/// </summary>
		[SpecialName]
		public List<XPoint[]> Rotation()
		{
			return this.arrowHeads;
		}

		[SpecialName]
		public string Parent()
		{
			return this.text;
		}

		[SpecialName]
		public string Sibling()
		{
			return this.fontName;
		}

		[SpecialName]
		public double ParentZIndex()
		{
			return this.fontSize;
		}

		[SpecialName]
		public bool SiblingZIndex()
		{
			return this.italic;
		}

		[SpecialName]
		public bool IsHovered()
		{
			return this.bold;
		}

		/// <summary>
		/// Returns angle, in degrees.
		/// </summary>
		[SpecialName]
		public double Renderer()
		{
			return this.angle;
		}

		/// <summary>
		/// Takes a fresh id from the device and sets the kind to LINE_COORD. The ids start at -1 so
		/// RefreshGeometry has nothing to resolve, and isNew makes the first build compute geometry
		/// from the shapes.
		/// </summary>
		public AngleDimension(string name, GeometryManager context, bool register = true) : base(name, context, register)
		{
			this.Index = context.Device().NextShapeId();
			this.LayoutState = ShapeKind.LINE_COORD;
			// When the label equals the same StringDecoder.DecodeString3 value later assigned to
			// text, a numbered label is built from a localized resource and
			// LayoutBase.NextIndex().
			if (MeshBuilder.StringEquals(this.Label, StringDecoder.DecodeString3(1419167300), 226, 201))
			{
				this.Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString4(877433985)), StringDecoder.DecodeString4(877433984), LayoutBase.NextIndex().ToString(), 434, 430);
			}
			this.groups = new List<ElementGroup>();
			this.arrowsInside = true;
			this.angle = 315.0;
			this.arrowHeads = new List<XPoint[]>();
			this.fontSize = 3.5;
			this.prefix = StringDecoder.ResolveString3(1195819530);
			this.HoveredFlag = false;
			this.autoText = true;
			this.isNew = true;
			this.useDefaultFont = true;
			this.fontName = StringDecoder.ResolveString(1296866985);
			this.firstId = -1;
			this.secondId = -1;
			this.text = StringDecoder.DecodeString3(1419167300);
		}

		/// <summary>
		/// Builds a copy. Arms go through AssignArm, so the copy hooks the same groups, but the
		/// snapshot fields are then pointed at the source's snapshot objects instead of the clones
		/// AssignArm made. isNew is false, so the copy's first RefreshGeometry keeps the copied
		/// points instead of recomputing them.
		/// </summary>
		protected override object CreateInstance(bool register = true)
		{
			AngleDimension copy = new AngleDimension(StringDecoder.DecryptString(65597238), this.Context, register);
			copy.arrowsInside = this.arrowsInside;
			copy.angle = this.angle;
			copy.text = this.text;
			copy.prefix = this.prefix;
			copy.textPosition = PointMath.Copy(this.textPosition);
			copy.AssignArm(this.firstShape, this.firstAnchor);
			copy.AssignArm(this.secondShape, this.secondAnchor);
			copy.firstSnapshot = this.firstSnapshot;
			copy.secondSnapshot = this.secondSnapshot;
			copy.lineStart = PointMath.Copy(this.lineStart);
			copy.lineEnd = PointMath.Copy(this.lineEnd);
			copy.leaderEnd = PointMath.Copy(this.leaderEnd);
			copy.firstExtensionEnd = PointMath.Copy(this.firstExtensionEnd);
			copy.secondExtensionEnd = PointMath.Copy(this.secondExtensionEnd);
			copy.firstExtensionStart = PointMath.Copy(this.firstExtensionStart);
			copy.secondExtensionStart = PointMath.Copy(this.secondExtensionStart);
			// The arrowhead arrays are shared with the source; the copy's next build clears the
			// list and adds new arrays.
			copy.arrowHeads.AddRange(this.arrowHeads);
			copy.fontSize = this.fontSize;
			copy.textBounds = this.textBounds;
			copy.textRect = this.textRect;
			copy.autoText = this.autoText;
			copy.isNew = false;
			copy.flipText = this.flipText;
			copy.textBelow = this.textBelow;
			copy.firstIndex = this.firstIndex;
			copy.secondIndex = this.secondIndex;
			copy.verticalDrag = this.verticalDrag;
			copy.firstAnchor = this.firstAnchor;
			copy.secondAnchor = this.secondAnchor;
			// The base point list is emptied, so a BuildDefault with recompute and no arms would
			// leave lineStart and lineEnd as copied.
			copy.Points.Clear();
			return copy;
		}

		/// <summary>
		/// Copies the same state as CreateInstance from another AngleDimension; any other source is
		/// ignored. arrowHeads is appended to, not replaced.
		/// </summary>
		protected override void OnCopied(Shape2 source)
		{
			AngleDimension other = source as AngleDimension;
			if (other == null)
			{
				return;
			}
			this.arrowsInside = other.arrowsInside;
			this.angle = other.angle;
			this.text = other.text;
			this.prefix = other.prefix;
			this.textPosition = PointMath.Copy(other.textPosition);
			this.AssignArm(other.firstShape, other.firstAnchor);
			this.AssignArm(other.secondShape, other.secondAnchor);
			this.firstSnapshot = other.firstSnapshot;
			this.secondSnapshot = other.secondSnapshot;
			this.lineStart = PointMath.Copy(other.lineStart);
			this.lineEnd = PointMath.Copy(other.lineEnd);
			this.leaderEnd = PointMath.Copy(other.leaderEnd);
			this.firstExtensionEnd = PointMath.Copy(other.firstExtensionEnd);
			this.secondExtensionEnd = PointMath.Copy(other.secondExtensionEnd);
			this.firstExtensionStart = PointMath.Copy(other.firstExtensionStart);
			this.secondExtensionStart = PointMath.Copy(other.secondExtensionStart);
			this.arrowHeads.AddRange(other.arrowHeads);
			this.fontSize = other.fontSize;
			this.textBounds = other.textBounds;
			this.textRect = other.textRect;
			this.autoText = other.autoText;
			this.isNew = false;
			this.flipText = other.flipText;
			this.textBelow = other.textBelow;
			this.firstIndex = other.firstIndex;
			this.secondIndex = other.secondIndex;
			this.verticalDrag = other.verticalDrag;
			this.firstAnchor = other.firstAnchor;
			this.secondAnchor = other.secondAnchor;
		}

		/// <summary>
		/// Drops the renderer reference before the base class disposes.
		/// </summary>
		public override void Dispose()
		{
			this.textRenderer = null;
			base.Dispose();
		}

		[SpecialName]
		public override GeometryManager Settings()
		{
			return base.Settings();
		}

		/// <summary>
		/// Creates a zoom-scaled, disabled text renderer from the current font fields, then hands
		/// the context to the base class.
		/// </summary>
		[SpecialName]
		public override void Settings(GeometryManager value)
		{
			this.textRenderer = value.Device().CreateTextRenderer(this.fontName, this.fontSize * this.ScaleFactor, this.italic, this.bold);
			this.textRenderer.SetIsEnabled(false);
			base.Settings(value);
		}

		/// <summary>
		/// Runs base initialization first, then releases any existing renderer and creates a new
		/// one from the current font fields.
		/// </summary>
		public override void Initialize(GeometryManager context, BufferPool pool)
		{
			base.Initialize(context, pool);
			if (this.textRenderer != null)
			{
				context.Device().ReleaseTextRenderer(this.textRenderer);
			}
			this.textRenderer = context.Device().CreateTextRenderer(this.fontName, this.fontSize * this.ScaleFactor, this.italic, this.bold);
			this.textRenderer.SetIsEnabled(false);
		}

		/// <summary>
		/// Returns a blank registered AngleDimension; no state of this one is copied into it.
		/// </summary>
		protected override Shape2 CreateSnapshot()
		{
			return new AngleDimension(StringDecoder.DecodeString(1266591437), this.Context, true);
		}

		/// <summary>
		/// Attaches a shape as an arm. The first call fills the first arm; a later call with a
		/// different shape fills, or replaces, the second; passing the first arm again only
		/// re-subscribes. Null or a shape with no element group is ignored. Example: AssignArm(a),
		/// AssignArm(b), AssignArm(c) leaves a first and c second, with the groups of a, b and c
		/// all hooked.
		/// </summary>
		public void AssignArm(Shape2 shape, Point3D anchor)
		{
			if (shape != null && shape.Renderer() != null)
			{
				if (this.firstShape == null)
				{
					this.firstShape = shape;
					this.firstSnapshot = (Shape2)this.firstShape.Clone();
					this.firstAnchor = anchor;
				}
				else if (this.firstShape != shape)
				{
					this.secondShape = shape;
					this.secondSnapshot = (Shape2)this.secondShape.Clone();
					this.secondAnchor = anchor;
				}
				this.SubscribeTo(shape);
			}
		}

		/// <summary>
		/// Hooks this dimension to the shape's element group once; the Contains check keeps the
		/// repeated calls from AssignArm, the setters and RefreshGeometry from adding duplicate
		/// handlers.
		/// </summary>
		private void SubscribeTo(Shape2 shape)
		{
			if (shape != null && shape.Renderer() != null)
			{
				if (!this.groups.Contains(shape.Renderer()))
				{
					this.groups.Add(shape.Renderer());
					shape.Renderer().AddMovedHandler(new ChangeHandler(this.OnTargetMoved));
					shape.Renderer().AddModifiedHandler(new ChangeHandler(this.OnTargetModified));
					shape.Renderer().AddResizedHandler(new ChangeHandler(this.OnTargetsResized));
				}
			}
		}

		/// <summary>
		/// Removes the three handlers from every stored group. New delegate instances still remove
		/// the earlier ones because delegates compare by target and method. The groups list itself
		/// is left unchanged.
		/// </summary>
		private void UnsubscribeAll()
		{
			using (List<ElementGroup>.Enumerator enumerator = this.groups.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ElementGroup group = enumerator.Current;
					group.RemoveMovedHandler(new ChangeHandler(this.OnTargetMoved));
					group.RemoveModifiedHandler(new ChangeHandler(this.OnTargetModified));
					group.RemoveResizedHandler(new ChangeHandler(this.OnTargetsResized));
				}
			}
		}

		/// <summary>
		/// If any resized entity is one of the arms, the dimension unhooks from every group and
		/// removes itself from its renderer. The check runs per entity, so with both arms in the
		/// list it runs twice.
		/// </summary>
		private void OnTargetsResized(object sender, EntityEventArgs e)
		{
			using (List<Shape2>.Enumerator enumerator = e.Entities().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Shape2 shape = enumerator.Current;
					if (shape == this.firstShape || shape == this.secondShape)
					{
						this.UnsubscribeAll();
						if (base.Renderer() != null)
						{
							base.Renderer().RemoveElement(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same unhook and removal when the modified target is either arm.
		/// </summary>
		private void OnTargetModified(object sender, EntityEventArgs e)
		{
			if (e.Target() == this.firstShape || e.Target() == this.secondShape)
			{
				this.UnsubscribeAll();
				if (base.Renderer() != null)
				{
					base.Renderer().RemoveElement(this);
				}
			}
		}

		/// <summary>
		/// Re-aligns after an arm moved; events for other targets return at once. The branch
		/// depends on the first arm's kind and on whether there is a second arm. Each branch
		/// compares the live shape with its snapshot, adjusts the stored points and refreshes the
		/// snapshot. A first arm of another kind, or none, leads only to the rebuild at the end.
		/// </summary>
		private void OnTargetMoved(object sender, EntityEventArgs e)
		{
			if (e.Target() != this.firstShape && e.Target() != this.secondShape)
			{
				return;
			}
			if (this.firstShape != null)
			{
				if (this.firstShape.Layout() == ShapeKind.LINE_TG)
				{
					// When ArePointsEqual holds for the live and snapshot first points, text, line
					// and leader are shifted by after minus before: for before (10,10) and after
					// (12,15) the offset is (-2,-5), so each point gains (2,5). Extension points
					// are not moved here.
					if (ScriptEditorControl.ArePointsEqual(this.firstShape.Points2()[0], this.firstSnapshot.Points2()[0], 257, 364))
					{
						Point3D before = this.firstSnapshot.Points2()[0];
						Point3D after = this.firstShape.Points2()[0];
						Point3D offset = new Point3D(before.X - after.X, before.Y - after.Y, 0.0);
						this.textPosition = new Point3D(this.textPosition.X - offset.X, this.textPosition.Y - offset.Y, 0.0);
						this.lineStart = new Point3D(this.lineStart.X - offset.X, this.lineStart.Y - offset.Y, 0.0);
						this.lineEnd = new Point3D(this.lineEnd.X - offset.X, this.lineEnd.Y - offset.Y, 0.0);
						this.leaderEnd = new Point3D(this.leaderEnd.X - offset.X, this.leaderEnd.Y - offset.Y, 0.0);
					}
					else
					{
						// Otherwise the dimension line is intersected with the circle at its
						// current first point and radius. The intersection nearer the old
						// lineStart becomes the new lineStart, so the ends keep their order; with
						// no intersection nothing changes.
						Point3D[] intersections = new Line2(this.lineStart, this.lineEnd).IntersectCircle(this.firstShape.Points2()[0], ((RoundHandle)this.firstShape).Radius);
						if (intersections.Length > 0)
						{
							if (PointMath.Distance(this.lineStart, intersections[0]) < PointMath.Distance(this.lineEnd, intersections[0]))
							{
								this.lineStart = intersections[0];
								this.lineEnd = intersections[1];
							}
							else
							{
								this.lineStart = intersections[1];
								this.lineEnd = intersections[0];
							}
						}
					}
					// The snapshot is refreshed so the next event measures from this state, not
					// from the state at attach time.
					this.firstSnapshot = (Shape2)this.firstShape.Clone();
				}
				else if (this.firstShape.Layout() == ShapeKind.LINE_PG)
				{
					// Single line: both ends matching the snapshot (per ArePointsEqual) moves
					// everything, extensions included, by the change of midpoint. Only the first
					// end matching calls AlignToFirstEnd; only the second matching calls
					// AlignToSecondEnd.
					if (this.secondShape == null)
					{
						AngledLine current = (AngledLine)this.firstShape;
						AngledLine before = (AngledLine)this.firstSnapshot;
						bool startKept = ScriptEditorControl.ArePointsEqual(current.Points2()[0], before.Points2()[0], 555, 582);
						if (startKept && ScriptEditorControl.ArePointsEqual(current.Points2()[1], before.Points2()[1], 393, 484))
						{
							Point3D oldMid = before.Midpoint();
							Point3D newMid = current.Midpoint();
							Point3D offset = new Point3D(oldMid.X - newMid.X, oldMid.Y - newMid.Y, 0.0);
							this.textPosition = new Point3D(this.textPosition.X - offset.X, this.textPosition.Y - offset.Y, 0.0);
							this.lineStart = new Point3D(this.lineStart.X - offset.X, this.lineStart.Y - offset.Y, 0.0);
							this.lineEnd = new Point3D(this.lineEnd.X - offset.X, this.lineEnd.Y - offset.Y, 0.0);
							this.leaderEnd = new Point3D(this.leaderEnd.X - offset.X, this.leaderEnd.Y - offset.Y, 0.0);
							this.firstExtensionEnd = new Point3D(this.firstExtensionEnd.X - offset.X, this.firstExtensionEnd.Y - offset.Y, 0.0);
							this.secondExtensionEnd = new Point3D(this.secondExtensionEnd.X - offset.X, this.secondExtensionEnd.Y - offset.Y, 0.0);
							this.firstExtensionStart = new Point3D(this.firstExtensionStart.X - offset.X, this.firstExtensionStart.Y - offset.Y, 0.0);
							this.secondExtensionStart = new Point3D(this.secondExtensionStart.X - offset.X, this.secondExtensionStart.Y - offset.Y, 0.0);
						}
						else if (ScriptEditorControl.ArePointsEqual(current.Points2()[0], before.Points2()[0], 591, 546))
						{
							this.AlignToFirstEnd();
						}
						else if (ScriptEditorControl.ArePointsEqual(current.Points2()[1], before.Points2()[1], 664, 757))
						{
							this.AlignToSecondEnd();
						}
						this.firstSnapshot = (Shape2)this.firstShape.Clone();
					}
					else
					{
						AngledLine current = (AngledLine)this.firstShape;
						AngledLine before = (AngledLine)this.firstSnapshot;
						AngledLine second = (AngledLine)this.secondShape;
						AngledLine secondBefore = (AngledLine)this.secondSnapshot;
						// Two arms: handled only when both nearest-point indices are known. If
						// both anchors still match their shape points, everything moves by the
						// first arm's midpoint change. Otherwise the first anchor that differs
						// exactly (!= on Point3D) rebuilds its own side, and the anchors are then
						// set to the current points.
						if (this.firstIndex != -1 && this.secondIndex != -1)
						{
							Point3D firstPoint = this.firstShape.GetPoint(this.firstIndex);
							Point3D secondPoint = this.secondShape.GetPoint(this.secondIndex);
							if (ScriptEditorControl.ArePointsEqual(this.firstAnchor, firstPoint, 425, 452) && ScriptEditorControl.ArePointsEqual(this.secondAnchor, secondPoint, 759, 666))
							{
								Point3D oldMid = before.Midpoint();
								Point3D newMid = current.Midpoint();
								Point3D offset = new Point3D(oldMid.X - newMid.X, oldMid.Y - newMid.Y, 0.0);
								this.textPosition = new Point3D(this.textPosition.X - offset.X, this.textPosition.Y - offset.Y, 0.0);
								this.lineStart = new Point3D(this.lineStart.X - offset.X, this.lineStart.Y - offset.Y, 0.0);
								this.lineEnd = new Point3D(this.lineEnd.X - offset.X, this.lineEnd.Y - offset.Y, 0.0);
								this.leaderEnd = new Point3D(this.leaderEnd.X - offset.X, this.leaderEnd.Y - offset.Y, 0.0);
								this.firstExtensionEnd = new Point3D(this.firstExtensionEnd.X - offset.X, this.firstExtensionEnd.Y - offset.Y, 0.0);
								this.secondExtensionEnd = new Point3D(this.secondExtensionEnd.X - offset.X, this.secondExtensionEnd.Y - offset.Y, 0.0);
								this.firstExtensionStart = new Point3D(this.firstExtensionStart.X - offset.X, this.firstExtensionStart.Y - offset.Y, 0.0);
								this.secondExtensionStart = new Point3D(this.secondExtensionStart.X - offset.X, this.secondExtensionStart.Y - offset.Y, 0.0);
							}
							else if (this.firstAnchor != firstPoint)
							{
								this.UpdateFirstExtension();
							}
							else if (this.secondAnchor != secondPoint)
							{
								this.UpdateSecondExtension();
							}
							this.firstAnchor = firstPoint;
							this.secondAnchor = secondPoint;
						}
						// Both snapshots are refreshed even when the indices were unknown and
						// nothing was adjusted.
						this.firstSnapshot = (Shape2)this.firstShape.Clone();
						this.secondSnapshot = (Shape2)this.secondShape.Clone();
					}
				}
			}
			// Every event that passes the target check ends with a rebuild from the adjusted
			// points, without recompute.
			this.RefreshIfNeeded();
		}

		/// <summary>
		/// Forces a new text renderer on the next build, then rebuilds.
		/// </summary>
		public void IsLoaded()
		{
			this.fontDirty = true;
			this.RefreshIfNeeded();
		}

		/// <summary>
		/// Resets ScaleFactor to 1 before the base commit, so the next UpdateTextRenderer sees a
		/// mismatch at any zoom other than 1 and makes a new renderer.
		/// </summary>
		public override bool Commit()
		{
			this.ScaleFactor = 1.0;
			return base.Commit();
		}

		/// <summary>
		/// Full refresh. After a load the stored ids are resolved through FindElementById and
		/// attached with the stored anchors; secondId is only looked at when firstId is set.
		/// Clearing the ids and isNew keeps the loaded geometry, and fontDirty forces a new
		/// renderer.
		/// </summary>
		protected override void RefreshGeometry()
		{
			if (this.firstId != -1 && base.Renderer() != null)
			{
				this.AssignArm(base.Renderer().FindElementById(this.firstId, true), this.firstAnchor);
				if (this.secondId != -1)
				{
					this.AssignArm(base.Renderer().FindElementById(this.secondId, true), this.secondAnchor);
				}
				this.firstId = -1;
				this.secondId = -1;
				this.isNew = false;
				this.fontDirty = true;
			}
			// Subscriptions are made again only when no group is stored at all.
			if (this.groups.Count == 0)
			{
				this.SubscribeTo(this.firstShape);
				this.SubscribeTo(this.secondShape);
			}
			// Only a new dimension recomputes its geometry from the shapes; every other refresh
			// reuses the stored points.
			this.RebuildGeometry(this.isNew);
			base.RefreshGeometry();
		}

		/// <summary>
		/// Light refresh used after edits and moves: rebuilds the vertices from the stored points
		/// without recomputing them.
		/// </summary>
		protected override void RefreshIfNeeded()
		{
			this.RebuildGeometry(false);
			base.RefreshIfNeeded();
		}

		/// <summary>
		/// Returns the old vertex segment, refreshes the renderer if zoom or font changed, then
		/// picks a build. A lone LINE_TG arm gives a diameter and a lone LINE_PG arm a length; no
		/// first arm, or a second arm, gives the two-point distance. A lone first arm of another
		/// kind gets no new segment. Bounds are recomputed last.
		/// </summary>
		private void RebuildGeometry(bool recompute)
		{
			this.Context.ReleaseSegment(this.Brush);
			this.UpdateTextRenderer();
			if (this.firstShape != null && this.secondShape == null)
			{
				if (this.firstShape.Layout() == ShapeKind.LINE_TG)
				{
					this.BuildRoundLine(recompute);
				}
				else if (this.firstShape.Layout() == ShapeKind.LINE_PG)
				{
					this.BuildAngledLine(recompute);
				}
			}
			else
			{
				this.BuildDefault(recompute);
			}
			this.ComputeBounds();
		}

		/// <summary>
		/// Diameter of a RoundHandle. With recompute the line spans the circle through its center
		/// at angle, using radius and -radius. Ten vertices go up in this order: line (0-1), arrow
		/// at lineStart (2-4), arrow at lineEnd (5-7), leader (8-9); UpdateLayout's offsets 0, 2
		/// and 8 depend on this order.
		/// </summary>
		private void BuildRoundLine(bool recompute)
		{
			this.arrowHeads.Clear();
			RoundHandle handle = (RoundHandle)this.firstShape;
			if (recompute)
			{
				this.lineStart = PointMath.Polar(handle.Center, this.angle, handle.Radius);
				this.lineEnd = PointMath.Polar(handle.Center, this.angle, -handle.Radius);
			}
			this.Brush = this.Context.CreateVertexSegment(10, this.Context.Device().VertexFormat(), false);
			this.Context.UploadData<ColoredVertex>(this.Brush, new ColoredVertex[]
			{
				new ColoredVertex(this.lineStart, this.FillColor),
				new ColoredVertex(this.lineEnd, this.FillColor)
			});
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateArrow(this.lineStart, this.lineEnd));
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateArrow(this.lineEnd, this.lineStart));
			if (this.autoText)
			{
				// With autoText the label is twice the radius: radius 2.5 is shown as 5, formatted
				// with prefix.
				double diameter = handle.Radius * 2.0;
				this.text = RectangleShape.FormatDouble(ref diameter, this.prefix, 651, 719);
			}
			// On recompute the prefix is replaced by a fixed string, the text is rebuilt with it
			// and placed at the line's midpoint, so any prefix set before the first build is lost.
			if (recompute)
			{
				this.prefix = StringDecoder.DecryptString(65597288);
				double diameter2 = handle.Radius * 2.0;
				this.text = RectangleShape.FormatDouble(ref diameter2, this.prefix, 193, 133);
				this.textPosition = PointMath.Midpoint(this.lineStart, this.lineEnd);
			}
			// The leader comes last because CreateLeader calls ComputeBounds, which needs the text
			// position set above.
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateLeader(this.lineEnd, this.lineStart));
		}

		/// <summary>
		/// Length of a single AngledLine. With recompute the dimension line and both extension
		/// lines collapse onto the segment from MinPoint to MaxPoint, and angle follows that
		/// segment. Fourteen vertices: three two-point lines (0-5), leader (6-7), then two arrows
		/// (8-13); UpdateLayout draws four lines from 0 and two triangles from 8.
		/// </summary>
		private void BuildAngledLine(bool recompute)
		{
			this.arrowHeads.Clear();
			AngledLine line = (AngledLine)this.firstShape;
			if (recompute)
			{
				this.lineStart = line.MinPoint();
				this.lineEnd = line.MaxPoint();
				this.firstExtensionEnd = line.MinPoint();
				this.secondExtensionEnd = line.MaxPoint();
				this.firstExtensionStart = line.MinPoint();
				this.secondExtensionStart = line.MaxPoint();
				this.angle = PointMath.Angle(this.lineStart, this.lineEnd);
			}
			this.Brush = this.Context.CreateVertexSegment(14, this.Context.Device().VertexFormat(), false);
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateLineHandles(this.lineStart, this.lineEnd));
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateLineHandles(this.firstExtensionStart, this.firstExtensionEnd));
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateLineHandles(this.secondExtensionStart, this.secondExtensionEnd));
			AppPaths.BeginUpdate();
			// With autoText the value shown is line.Rotation(), formatted with prefix.
			if (this.autoText)
			{
				double length = line.Rotation();
				this.text = RectangleShape.FormatDouble(ref length, this.prefix, 487, 419);
			}
			if (recompute)
			{
				this.prefix = StringDecoder.ResolveString(1296866991);
				double length2 = line.Rotation();
				this.text = RectangleShape.FormatDouble(ref length2, this.prefix, 680, 748);
				this.textPosition = PointMath.Midpoint(this.lineStart, this.lineEnd);
			}
			AppPaths.EndUpdate();
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateLeader(this.lineEnd, this.lineStart));
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateArrow(this.lineStart, this.lineEnd));
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateArrow(this.lineEnd, this.lineStart));
		}

		/// <summary>
		/// Distance between two points. With recompute each end comes from its arm, as the shape
		/// point nearest the anchor or the anchor itself when no index is found, or, without an
		/// arm, from the first or last base point. The extension lines start collapsed onto the
		/// ends. The vertex order matches BuildAngledLine, so UpdateLayout uses the same offsets.
		/// </summary>
		private void BuildDefault(bool recompute)
		{
			this.arrowHeads.Clear();
			// This is null unless firstShape is an AngledLine.
			AngledLine firstLine = this.firstShape as AngledLine;
			if (recompute)
			{
				if (this.firstShape != null)
				{
					// The shape is made visible only for the nearest-point lookup and hidden again
					// right after.
					this.firstShape.IsVisible(true);
					this.firstIndex = this.firstShape.FindNearestIndex(this.firstAnchor);
					if (this.firstIndex > -1)
					{
						this.lineStart = this.firstShape.GetPoint(this.firstIndex);
					}
					else
					{
						this.lineStart = this.firstAnchor;
					}
					this.firstShape.IsVisible(false);
				}
				else if (this.Points.Count > 0)
				{
					// Without arms the base Points list supplies both the ends and the anchors; an
					// empty list leaves them as they were.
					this.firstAnchor = this.lineStart = this.Points.FirstPoint();
				}
				if (this.secondShape != null)
				{
					this.secondShape.IsVisible(true);
					this.secondIndex = this.secondShape.FindNearestIndex(this.secondAnchor);
					if (this.secondIndex > -1)
					{
						this.lineEnd = this.secondShape.GetPoint(this.secondIndex);
					}
					else
					{
						this.lineEnd = this.secondAnchor;
					}
					this.secondShape.IsVisible(false);
				}
				else if (this.Points.Count > 0)
				{
					this.secondAnchor = this.lineEnd = this.Points.LastPoint();
				}
				this.firstExtensionEnd = this.lineStart;
				this.secondExtensionEnd = this.lineEnd;
				this.firstExtensionStart = this.lineStart;
				this.secondExtensionStart = this.lineEnd;
				// Angle becomes 0 unless both ends share an X: (0,0) to (0,10) gives 180, (0,0) to
				// (5,5) gives 0.
				if (this.lineStart.X != this.lineEnd.X)
				{
					this.angle = 0.0;
				}
				else
				{
					this.angle = 180.0;
				}
			}
			this.Brush = this.Context.CreateVertexSegment(14, this.Context.Device().VertexFormat(), false);
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateLineHandles(this.lineStart, this.lineEnd));
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateLineHandles(this.firstExtensionStart, this.firstExtensionEnd));
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateLineHandles(this.secondExtensionStart, this.secondExtensionEnd));
			AppPaths.BeginUpdate();
			// With autoText the value shown is the distance between lineStart and lineEnd.
			if (this.autoText)
			{
				double distance = PointMath.Distance(this.lineStart, this.lineEnd);
				this.text = RectangleShape.FormatDouble(ref distance, this.prefix, 108, 40);
			}
			if (recompute)
			{
				this.prefix = StringDecoder.ResolveString(1296866991);
				double distance2 = PointMath.Distance(this.lineStart, this.lineEnd);
				this.text = RectangleShape.FormatDouble(ref distance2, this.prefix, 855, 787);
				this.textPosition = PointMath.Midpoint(this.lineStart, this.lineEnd);
			}
			AppPaths.EndUpdate();
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateLeader(this.lineEnd, this.lineStart));
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateArrow(this.lineStart, this.lineEnd));
			this.Context.UploadData<ColoredVertex>(this.Brush, this.CreateArrow(this.lineEnd, this.lineStart));
		}

		/// <summary>
		/// Places the text box in model space and derives Bounds and ClipRect; without a renderer
		/// it returns at once. The measured box is scaled back by 1/ScaleFactor, centred on its
		/// width, rotated by -angle and moved to a point arcOffset × ArrowSize from textPosition,
		/// on the angle - 90 side, or with textBelow on the angle + 90 side and shifted by its
		/// height.
		/// </summary>
		protected override void ComputeBounds()
		{
			if (this.textRenderer == null)
			{
				return;
			}
			Point3D point3D = PointMath.Polar(this.textPosition, this.angle - 90.0, arcOffset * CurveMath.ArrowSize);
			Matrix matrix = Position3D.IdentityMatrix(83, 10);
			this.textRect = this.textRenderer.MeasureText(this.text);
			// The renderer measures at fontSize × zoom, so at zoom 2 a text 40 units wide becomes
			// 20 model units.
			TableParser.ScaleOrInflateRect(ref this.textRect, 1.0 / this.ScaleFactor, 1.0 / this.ScaleFactor, 387, 472);
			RoundHandle.ApplyTranslate(ref matrix, -ViewItem.ReadRectEdge(ref this.textRect, 369, 265) / 2.0, 0.0, 212, 247);
			if (this.textBelow)
			{
				RoundHandle.ApplyTranslate(ref matrix, 0.0, -SplashWindow.GetRectHeight(ref this.textRect, 571, 542), 649, 682);
				point3D = PointMath.Polar(this.textPosition, this.angle + 90.0, arcOffset * CurveMath.ArrowSize);
			}
			ScriptRunner.RotateMatrix(ref matrix, -this.angle, 392, 493);
			RoundHandle.ApplyTranslate(ref matrix, point3D.X, point3D.Y, 732, 767);
			PointXComparer.TransformRect(ref this.textRect, matrix, 684, 741);
			// Points for the bounds depend on the mode: a diameter uses the line ends and the text
			// position, the other modes add all four extension points, and a lone first arm of
			// another kind adds none.
			List<Point3D> list = new List<Point3D>();
			if (this.firstShape != null && this.secondShape == null)
			{
				if (this.firstShape.Layout() == ShapeKind.LINE_TG)
				{
					list.Add(this.lineStart);
					list.Add(this.lineEnd);
					list.Add(this.textPosition);
				}
				else if (this.firstShape.Layout() == ShapeKind.LINE_PG)
				{
					list.Add(this.lineStart);
					list.Add(this.lineEnd);
					list.Add(this.firstExtensionEnd);
					list.Add(this.secondExtensionEnd);
					list.Add(this.firstExtensionStart);
					list.Add(this.secondExtensionStart);
					list.Add(this.textPosition);
				}
			}
			else
			{
				list.Add(this.lineStart);
				list.Add(this.lineEnd);
				list.Add(this.firstExtensionEnd);
				list.Add(this.secondExtensionEnd);
				list.Add(this.firstExtensionStart);
				list.Add(this.secondExtensionStart);
				list.Add(this.textPosition);
			}
			// Starting from the extremes lets the first point set both minimum and maximum. With
			// an empty list the width comes out negative, the Rect constructor throws, and the
			// empty catch leaves Bounds as it was.
			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;
			foreach (Point3D point3D2 in list)
			{
				if (point3D2.X < minX)
				{
					minX = point3D2.X;
				}
				if (point3D2.X > maxX)
				{
					maxX = point3D2.X;
				}
				if (point3D2.Y < minY)
				{
					minY = point3D2.Y;
				}
				if (point3D2.Y > maxY)
				{
					maxY = point3D2.Y;
				}
			}
			try
			{
				this.Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
				// When either extent read from Bounds is zero, as for an exactly horizontal or
				// vertical line, Bounds is inflated by the view's pixel size before the text box
				// is merged in.
				if (ViewItem.ReadRectEdge(ref this.Bounds, 965, 957) == 0.0 || SplashWindow.GetRectHeight(ref this.Bounds, 29, 56) == 0.0)
				{
					this.Bounds.Inflate(this.Context.Device().View().PixelSize(), this.Context.Device().View().PixelSize());
				}
				this.Bounds.Union(this.textRect);
			}
			catch
			{
			}
			// ClipRect is cleared first, so the test below always passes and ClipRect is rebuilt
			// whenever Bounds is non-empty: Bounds (0,0,10,4) with DefaultMargin 1 gives margin 2
			// and ClipRect (-2,-2,14,8).
			this.ClipRect = Rect.Empty;
			if (this.ScaleFactor != this.Context.Device().View().Zoom() || this.ClipRect.IsEmpty)
			{
				if (!this.Bounds.IsEmpty)
				{
					double margin = 2.0 * Shape2.DefaultMargin;
					this.ClipRect = new Rect(this.Bounds.X - margin, this.Bounds.Y - margin, this.Bounds.Width + 2.0 * margin, this.Bounds.Height + 2.0 * margin);
				}
			}
		}

		/// <summary>
		/// Returns the leader as two vertices, from leaderEnd to the line's midpoint. ComputeBounds
		/// runs first so textRect and Bounds are current. leaderEnd is recomputed unless
		/// InitializedFlag is set, and every call clears the flag, so setting it skips only one
		/// recompute.
		/// </summary>
		private ColoredVertex[] CreateLeader(Point3D start, Point3D end)
		{
			this.ComputeBounds();
			Line2 line = new Line2(start, end);
			if (!this.InitializedFlag)
			{
				// Text at the midpoint gives a leader of zero length.
				if (ScriptEditorControl.ArePointsEqual(this.textPosition, PointMath.Midpoint(start, end), 529, 637))
				{
					this.leaderEnd = this.textPosition;
				}
				else if (MeshBuilder.AbsoluteValue(start.X - end.X, 366, 372) > MeshBuilder.AbsoluteValue(start.Y - end.Y, 831, 805))
				{
					if (ViewItem.ReadRectEdge(ref this.textRect, 369, 264) < start.X)
					{
						Point3D first = line.ProjectXY(ViewItem.ReadRectEdge(ref this.textRect, 505, 384), FolderNode.ReadRectEdge(ref this.Bounds, 975, 908));
						Point3D second = line.ProjectXY(ViewItem.ReadRectEdge(ref this.textRect, 177, 200), ViewItem.ReadRectEdge(ref this.Bounds, 389, 511));
						this.leaderEnd = (first.X < second.X) ? first : second;
					}
					else
					{
						Point3D first = line.ProjectXY(RenderBatch.GetRightEdge(ref this.textRect, 97, 46), FolderNode.ReadRectEdge(ref this.Bounds, 33, 98));
						Point3D second = line.ProjectXY(RenderBatch.GetRightEdge(ref this.textRect, 52, 123), ViewItem.ReadRectEdge(ref this.Bounds, 76, 54));
						this.leaderEnd = (first.X > second.X) ? first : second;
					}
				}
				else if (ViewItem.ReadRectEdge(ref this.textRect, 757, 655) > start.Y)
				{
					Point3D first = line.ProjectXY(ViewItem.ReadRectEdge(ref this.textRect, 1004, 917), ViewItem.ReadRectEdge(ref this.Bounds, 128, 250));
					Point3D second = line.ProjectXY(this.textRect.Right, this.Bounds.Bottom);
					this.leaderEnd = (first.Y > second.Y) ? first : second;
				}
				else
				{
					Point3D first = line.ProjectXY(this.textRect.Left, this.Bounds.Top);
					Point3D second = line.ProjectXY(this.textRect.Right, this.Bounds.Top);
					this.leaderEnd = (first.Y < second.Y) ? first : second;
				}
			}
			this.InitializedFlag = false;
			return new ColoredVertex[]
			{
				new ColoredVertex(this.leaderEnd, this.FillColor),
				new ColoredVertex(PointMath.Midpoint(start, end), this.FillColor)
			};
		}

		/// <summary>
		/// Builds one arrowhead with its point at tip, aimed along the line toward the second
		/// point. The base centre is found by PointAlong at a distance of 3 × ArrowSize, negative
		/// when arrowsInside is false. The two back corners sit ArrowSize to either side of it at n
		/// ± 90. The triangle is also added to arrowHeads for PDF output, which is why each build
		/// clears that list first.
		/// </summary>
		private ColoredVertex[] CreateArrow(Point3D tip, Point3D toward)
		{
			double spread;
			if (this.arrowsInside)
			{
				spread = 3.0 * CurveMath.ArrowSize;
			}
			else
			{
				spread = -3.0 * CurveMath.ArrowSize;
			}
			double n = PointMath.Angle(tip, toward);
			Point3D point3D = PointMath.PointAlong(tip, toward, spread);
			this.arrowHeads.Add(new XPoint[]
			{
				this.ToXPoint(tip),
				this.ToXPoint(PointMath.Polar(point3D, n + 90.0, CurveMath.ArrowSize)),
				this.ToXPoint(PointMath.Polar(point3D, n - 90.0, CurveMath.ArrowSize))
			});
			return new ColoredVertex[]
			{
				new ColoredVertex(tip, this.FillColor),
				new ColoredVertex(PointMath.Polar(point3D, n + 90.0, CurveMath.ArrowSize), this.FillColor),
				new ColoredVertex(PointMath.Polar(point3D, n - 90.0, CurveMath.ArrowSize), this.FillColor)
			};
		}

		/// <summary>
		/// Two vertices for one line. It is virtual, but an override must still return two per call
		/// or the offsets in UpdateLayout stop matching the uploaded data.
		/// </summary>
		protected virtual ColoredVertex[] CreateLineHandles(Point3D start, Point3D end)
		{
			return new ColoredVertex[]
			{
				new ColoredVertex(start, this.FillColor),
				new ColoredVertex(end, this.FillColor)
			};
		}

		/// <summary>
		/// Makes a new renderer only when the zoom differs from ScaleFactor, the font is dirty or
		/// there is none, releasing the old one first. The size is fontSize × zoom, so 3.5 at zoom
		/// 2 asks for 7. ComputeBounds follows because the text box depends on the new renderer.
		/// </summary>
		private void UpdateTextRenderer()
		{
			if (this.ScaleFactor == this.Context.Device().View().Zoom() && !this.fontDirty && this.textRenderer != null)
			{
				return;
			}
			this.ScaleFactor = this.Context.Device().View().Zoom();
			if (this.textRenderer != null)
			{
				this.Context.Device().ReleaseTextRenderer(this.textRenderer);
			}
			if (this.useDefaultFont)
			{
				this.textRenderer = this.CreateText(this.ScaleFactor);
			}
			else
			{
				this.textRenderer = this.Context.Device().CreateTextRenderer(this.fontName, this.fontSize * this.ScaleFactor, this.italic, this.bold);
			}
			this.ComputeBounds();
			this.fontDirty = false;
		}

		/// <summary>
		/// Draws the current segment and label; nothing happens while a loaded arm id is
		/// unresolved. Each mode sets line and triangle ranges matching its build's vertex order.
		/// If there is text, it then converts the offset anchor to screen space, builds a
		/// rotate-then-translate world matrix and draws the text centred above it, at x = -width/2
		/// and y = -height.
		/// </summary>
		public override void UpdateLayout()
		{
			if (this.firstId != -1)
			{
				return;
			}
			this.UpdateTextRenderer();
			this.textRenderer.SetIsEnabled(false);
			if (this.firstShape != null && this.secondShape == null)
			{
				if (this.firstShape.Layout() == ShapeKind.LINE_TG)
				{
					// Diameter mode: one line from vertex 0, two triangles from vertex 2, and the
					// leader as one line from vertex 8.
					this.Context.SetOffsetRange(this.Brush, this.Context.Device().LineTopology(), 0, 1);
					this.Context.SetOffsetRange(this.Brush, this.Context.Device().TriangleTopology(), 2, 2);
					this.Context.SetOffsetRange(this.Brush, this.Context.Device().LineTopology(), 8, 1);
					if (this.text == null)
					{
						return;
					}
					Point3D point3D = PointMath.Polar(this.textPosition, this.angle - 90.0, arcOffset * CurveMath.ArrowSize);
					SlimDX.Vector2 vector = this.Context.Device().View().ToScreen(point3D.X, point3D.Y);
					Matrix3D matrix = ArcShape3.GetIdentityMatrix(25, 122);
					RenderBatch.RotateMatrix(ref matrix, new Quaternion(new Vector3D(0.0, 0.0, 1.0), this.angle), 388, 505);
					FolderBrowserEditor.TranslateMatrix(ref matrix, new Vector3D(vector.X, vector.Y, 0.0), 293, 313);
					this.textBounds = this.textRenderer.MeasureText(this.text);
					this.textRenderer.SetWorldMatrix(matrix);
					this.textRenderer.DrawTextAt(this.text, this.FillColor, -ViewItem.ReadRectEdge(ref this.textBounds, 898, 1018) / 2.0, -SplashWindow.GetRectHeight(ref this.textBounds, 350, 379));
					return;
				}
				// A lone first arm of any other kind draws no text.
				if (this.firstShape.Layout() != ShapeKind.LINE_PG)
				{
					return;
				}
				// Four lines from vertex 0 (dimension line, two extensions, leader) and two
				// triangles from vertex 8.
				this.Context.SetOffsetRange(this.Brush, this.Context.Device().LineTopology(), 0, 4);
				this.Context.SetOffsetRange(this.Brush, this.Context.Device().TriangleTopology(), 8, 2);
				if (this.text == null)
				{
					return;
				}
				Point3D point3D2 = PointMath.Polar(this.textPosition, this.angle - 90.0, arcOffset * CurveMath.ArrowSize);
				SlimDX.Vector2 vector2 = this.Context.Device().View().ToScreen(point3D2.X, point3D2.Y);
				Matrix3D matrix2 = ArcShape3.GetIdentityMatrix(578, 545);
				this.textBounds = this.textRenderer.MeasureText(this.text);
				// flipText adds a 180 degree turn and a shift by -height before the rotation by
				// angle.
				if (this.flipText)
				{
					RenderBatch.RotateMatrix(ref matrix2, new Quaternion(new Vector3D(0.0, 0.0, 1.0), 180.0), 197, 184);
					FolderBrowserEditor.TranslateMatrix(ref matrix2, new Vector3D(0.0, -SplashWindow.GetRectHeight(ref this.textBounds, 417, 388), 0.0), 869, 889);
				}
				// textBelow shifts the text by +height and moves the anchor to the angle + 90
				// side.
				if (this.textBelow)
				{
					FolderBrowserEditor.TranslateMatrix(ref matrix2, new Vector3D(0.0, SplashWindow.GetRectHeight(ref this.textBounds, 42, 15), 0.0), 369, 365);
					point3D2 = PointMath.Polar(this.textPosition, this.angle + 90.0, arcOffset * CurveMath.ArrowSize);
					vector2 = this.Context.Device().View().ToScreen(point3D2.X, point3D2.Y);
				}
				RenderBatch.RotateMatrix(ref matrix2, new Quaternion(new Vector3D(0.0, 0.0, 1.0), this.angle), 849, 812);
				FolderBrowserEditor.TranslateMatrix(ref matrix2, new Vector3D(vector2.X, vector2.Y, 0.0), 227, 255);
				this.textRenderer.SetWorldMatrix(matrix2);
				this.textRenderer.DrawTextAt(this.text, this.FillColor, -ViewItem.ReadRectEdge(ref this.textBounds, 733, 677) / 2.0, -SplashWindow.GetRectHeight(ref this.textBounds, 119, 82));
				return;
			}
			// Default mode uses the same ranges and text steps as the single-line mode.
			this.Context.SetOffsetRange(this.Brush, this.Context.Device().LineTopology(), 0, 4);
			this.Context.SetOffsetRange(this.Brush, this.Context.Device().TriangleTopology(), 8, 2);
			if (this.text == null)
			{
				return;
			}
			Point3D point3D3 = PointMath.Polar(this.textPosition, this.angle - 90.0, arcOffset * CurveMath.ArrowSize);
			SlimDX.Vector2 vector3 = this.Context.Device().View().ToScreen(point3D3.X, point3D3.Y);
			Matrix3D matrix3 = ArcShape3.GetIdentityMatrix(494, 397);
			this.textBounds = this.textRenderer.MeasureText(this.text);
			if (this.flipText)
			{
				RenderBatch.RotateMatrix(ref matrix3, new Quaternion(new Vector3D(0.0, 0.0, 1.0), 180.0), 1, 124);
				matrix3.Translate(new Vector3D(0.0, -SplashWindow.GetRectHeight(ref this.textBounds, 353, 324), 0.0));
			}
			if (this.textBelow)
			{
				matrix3.Translate(new Vector3D(0.0, this.textBounds.Height, 0.0));
				point3D3 = PointMath.Polar(this.textPosition, this.angle + 90.0, arcOffset * CurveMath.ArrowSize);
				vector3 = this.Context.Device().View().ToScreen(point3D3.X, point3D3.Y);
			}
			matrix3.Rotate(new Quaternion(new Vector3D(0.0, 0.0, 1.0), this.angle));
			matrix3.Translate(new Vector3D(vector3.X, vector3.Y, 0.0));
			this.textRenderer.SetWorldMatrix(matrix3);
			this.textRenderer.DrawTextAt(this.text, this.FillColor, -this.textBounds.Width / 2.0, -this.textBounds.Height);
		}

		/// <summary>
		/// Renders to a PdfSharp XGraphics: lines with a 0.35 mm pen, arrowheads as filled
		/// polygons, then the text with its own transform. A shape whose Bounds neither lies inside
		/// nor intersects clip is skipped.
		/// </summary>
		protected override void DrawFallback(XGraphics graphics, double resolution, GraphicsUnit unit, double pageScale, Rect clip)
		{
			if (!GraphLayer.RectContains(ref clip, this.Bounds, 725, 744) && !ActionPanel.RectsIntersect(ref clip, this.Bounds, 752, 764))
			{
				return;
			}
			XPen pen = new XPen(ColorFactory.FromArgb(EditorOptions.GetColorChannel(ref this.FillColor2, 939, 1017), LogViewer.GetRedChannel(ref this.FillColor2, 945, 959), EditorOptions.GetColorChannel(ref this.FillColor2, 795, 840), RootFinder.GetBlue(ref this.FillColor2, 331, 290), 996, 931), DirectoryHelper.ToPointValue(GridColumnHelper.FromMillimeter(0.35, 238, 166), 411, 473));
			StrokeCollection.DrawSegment(graphics, pen, this.ToPagePoint(this.lineStart, unit, pageScale), this.ToPagePoint(this.lineEnd, unit, pageScale), 631, 516);
			StrokeCollection.DrawSegment(graphics, pen, this.ToPagePoint(PointMath.Midpoint(this.lineStart, this.lineEnd), unit, pageScale), this.ToPagePoint(this.leaderEnd, unit, pageScale), 806, 853);
			// Extension lines are drawn only without a first arm or when it is a LINE_PG line, so
			// never for a diameter.
			if (this.firstShape == null || this.firstShape.Layout() == ShapeKind.LINE_PG)
			{
				StrokeCollection.DrawSegment(graphics, pen, this.ToPagePoint(this.firstExtensionEnd, unit, pageScale), this.ToPagePoint(this.firstExtensionStart, unit, pageScale), 1005, 926);
				StrokeCollection.DrawSegment(graphics, pen, this.ToPagePoint(this.secondExtensionEnd, unit, pageScale), this.ToPagePoint(this.secondExtensionStart, unit, pageScale), 993, 914);
			}
			XBrush brush = new XSolidBrush(ColorFactory.FromArgb(EditorOptions.GetColorChannel(ref this.FillColor2, 630, 548), LogViewer.GetRedChannel(ref this.FillColor2, 624, 638), EditorOptions.GetColorChannel(ref this.FillColor2, 10, 89), RootFinder.GetBlue(ref this.FillColor2, 586, 547), 708, 643));
			foreach (XPoint[] head in this.arrowHeads)
			{
				XPoint[] pagePoints = new XPoint[head.Length];
				for (int i = 0; i < pagePoints.Length; i++)
				{
					pagePoints[i] = this.ToPagePoint(head[i], unit, pageScale);
				}
				UndoManager.DrawFilledPolygon(graphics, brush, pagePoints, XFillMode.Winding, 500, 488);
			}
			if (this.text != null)
			{
				Point3D point3D = PointMath.Polar(this.textPosition, this.angle - 90.0, arcOffset * CurveMath.ArrowSize);
				XPoint origin = this.ToPagePoint(point3D.X, point3D.Y, unit, pageScale);
				XFont xfont = null;
				if (this.useDefaultFont)
				{
					xfont = this.CreateFont(this.ScaleFactor);
				}
				else
				{
					XFontStyleEx xfontStyle = XFontStyleEx.Regular;
					if (this.bold)
					{
						xfontStyle |= XFontStyleEx.Bold;
					}
					if (this.italic)
					{
						xfontStyle |= XFontStyleEx.Italic;
					}
					// fontSize is treated as millimetres and converted to points for the PDF font.
					xfont = new XFont(this.fontName, DirectoryHelper.ToPointValue(GridColumnHelper.FromMillimeter(this.fontSize, 9, 65), 730, 664), xfontStyle);
				}
				XSize xsize = PolygonChart.MeasureText(graphics, this.text, xfont, 465, 491);
				// The state is saved before the text transform and restored after. The order is
				// translate to the anchor, rotate by angle, then the textBelow shift, then the
				// flipText shift and 180 degree turn.
				GraphicsStateHelper.Save(graphics, 720, 652);
				if (this.textBelow)
				{
					point3D = PointMath.Polar(this.textPosition, this.angle + 90.0, arcOffset * CurveMath.ArrowSize);
					origin = this.ToPagePoint(point3D.X, point3D.Y, unit, pageScale);
				}
				graphics.TranslateTransform(origin.X, origin.Y);
				graphics.RotateTransform(this.angle);
				if (this.textBelow)
				{
					graphics.TranslateTransform(0.0, xsize.Height);
				}
				if (this.flipText)
				{
					graphics.TranslateTransform(0.0, -xsize.Height);
					graphics.RotateTransform(180.0);
				}
				graphics.DrawString(this.text, xfont, brush, -xsize.Width / 2.0, -this.ToPoints(arcOffset * CurveMath.ArrowSize, unit));
				graphics.Restore();
			}
		}

		/// <summary>
		/// Uses the same drawing as DrawFallback.
		/// </summary>
		protected override void DrawAnnotations(XGraphics graphics, double resolution, GraphicsUnit unit, double pageScale, Rect clip)
		{
			this.DrawFallback(graphics, resolution, unit, pageScale, clip);
		}

		/// <summary>
		/// Returns where the built transform sends the origin: half the text width along and
		/// arcOffset × ArrowSize plus the text height back, rotated by angle and moved to
		/// textPosition. The text is measured with an unscaled renderer, and the cached renderer is
		/// released and set to null, so the next UpdateTextRenderer makes a new one.
		/// </summary>
		public Point3D MaxPoint()
		{
			Point3D point = default(Point3D);
			Matrix3D matrix = ArcShape3.GetIdentityMatrix(932, 967);
			TextRenderer renderer = null;
			if (this.textRenderer != null)
			{
				this.Context.Device().ReleaseTextRenderer(this.textRenderer);
				this.textRenderer = null;
			}
			if (this.useDefaultFont)
			{
				renderer = this.CreateText(1.0);
			}
			else
			{
				renderer = this.Context.Device().CreateTextRenderer(this.fontName, this.fontSize, this.italic, this.bold);
			}
			Rect rect = renderer.MeasureText(this.text);
			FolderBrowserEditor.TranslateMatrix(ref matrix, new Vector3D(ViewItem.ReadRectEdge(ref rect, 655, 759) / 2.0, -arcOffset * CurveMath.ArrowSize - SplashWindow.GetRectHeight(ref rect, 270, 299), 0.0), 8, 20);
			RenderBatch.RotateMatrix(ref matrix, new Quaternion(new Vector3D(0.0, 0.0, 1.0), this.angle), 889, 772);
			matrix.Translate(new Vector3D(this.textPosition.X, this.textPosition.Y, 0.0));
			return Point3D.Multiply(point, matrix);
		}

		/// <summary>
		/// Hits the text box, either line end within DefaultMargin, or a point on the dimension
		/// line or the leader. The on-line tests use the fact that the distances to both ends add
		/// up to the segment length only on the segment: for ends (0,0) and (10,0) and point
		/// (5,0.1) the sum exceeds 10 by about 0.002, which passes when DefaultMargin / 10 is
		/// larger.
		/// </summary>
		public override bool HitTest(Point3D point)
		{
			return PointMath.Contains(this.textRect, point) || PointMath.Distance(this.lineStart, point) < Shape2.DefaultMargin || PointMath.Distance(this.lineEnd, point) < Shape2.DefaultMargin || MeshBuilder.AbsoluteValue(PointMath.Distance(this.lineStart, this.lineEnd) - (PointMath.Distance(point, this.lineStart) + PointMath.Distance(point, this.lineEnd)), 955, 929) < Shape2.DefaultMargin / 10.0 || MeshBuilder.AbsoluteValue(PointMath.Distance(this.leaderEnd, PointMath.Midpoint(this.lineStart, this.lineEnd)) - (PointMath.Distance(point, this.leaderEnd) + PointMath.Distance(point, PointMath.Midpoint(this.lineStart, this.lineEnd))), 555, 561) < Shape2.DefaultMargin / 10.0;
		}

		/// <summary>
		/// Offers a single grip at the middle of the dimension line, whatever the index.
		/// </summary>
		public override List<Point3D> GetPoints(int index)
		{
			List<Point3D> result = new List<Point3D>
			{
				PointMath.Midpoint(this.lineStart, this.lineEnd)
			};
			return result;
		}

		/// <summary>
		/// Ends any text drag and placement, so the next Translate3 must again start inside
		/// ClipRect.
		/// </summary>
		public override void OnDeactivated()
		{
			this.isDragging = false;
			this.isPlacing = false;
		}

		/// <summary>
		/// Moves every stored point except the anchors by offset and always accepts.
		/// </summary>
		protected override bool CanAddPoint(Point3D offset)
		{
			this.textPosition = new Point3D(this.textPosition.X + offset.X, this.textPosition.Y + offset.Y, 0.0);
			this.lineStart = new Point3D(this.lineStart.X + offset.X, this.lineStart.Y + offset.Y, 0.0);
			this.lineEnd = new Point3D(this.lineEnd.X + offset.X, this.lineEnd.Y + offset.Y, 0.0);
			this.leaderEnd = new Point3D(this.leaderEnd.X + offset.X, this.leaderEnd.Y + offset.Y, 0.0);
			this.firstExtensionEnd = new Point3D(this.firstExtensionEnd.X + offset.X, this.firstExtensionEnd.Y + offset.Y, 0.0);
			this.secondExtensionEnd = new Point3D(this.secondExtensionEnd.X + offset.X, this.secondExtensionEnd.Y + offset.Y, 0.0);
			this.firstExtensionStart = new Point3D(this.firstExtensionStart.X + offset.X, this.firstExtensionStart.Y + offset.Y, 0.0);
			this.secondExtensionStart = new Point3D(this.secondExtensionStart.X + offset.X, this.secondExtensionStart.Y + offset.Y, 0.0);
			return true;
		}

		/// <summary>
		/// Handles a drag. It acts when the point is inside ClipRect or placement has begun; after
		/// that it continues even outside. A start inside the text box, or any move after such a
		/// start, slides the text along the line. Otherwise the line follows the mode: free and
		/// two-arm dimensions snap horizontally or vertically, a diameter turns around the center,
		/// and a single line moves parallel.
		/// </summary>
		public override void Translate3(Point3D delta, Point3D point)
		{
			if (PointMath.Contains(this.ClipRect, point) || this.isPlacing)
			{
				this.isPlacing = true;
				if (this.firstShape == null)
				{
					if (this.isDragging || PointMath.Contains(this.textRect, point))
					{
						this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(point);
						this.isDragging = true;
					}
					else
					{
						// Vertical when the pointer has moved further in Y than in X since
						// dragOrigin: from (0,0) to (3,10) is vertical, so the line runs at Y = 10
						// between the anchors' X values.
						bool vertical = MeshBuilder.AbsoluteValue(this.dragOrigin.Y - point.Y, 580, 606) > MeshBuilder.AbsoluteValue(this.dragOrigin.X - point.X, 687, 693);
						if (vertical)
						{
							this.lineStart = new Point3D(this.firstAnchor.X, point.Y, 0.0);
							this.lineEnd = new Point3D(this.secondAnchor.X, point.Y, 0.0);
						}
						else
						{
							this.lineStart = new Point3D(point.X, this.firstAnchor.Y, 0.0);
							this.lineEnd = new Point3D(point.X, this.secondAnchor.Y, 0.0);
						}
						this.flipText = false;
						double direction = 0.0;
						// Direction of the extensions: vertical with lineStart.Y above the first
						// anchor's Y gives 270, below gives 90 and sets flipText, equal stays 0;
						// horizontal gives 180 when the line is left of the first anchor. angle is
						// direction + 90, so 270 becomes 360 and 0 becomes 90.
						if (vertical)
						{
							if (this.firstAnchor.Y < this.lineStart.Y)
							{
								direction = 270.0;
							}
							else if (this.firstAnchor.Y > this.lineStart.Y)
							{
								direction = 90.0;
								this.flipText = true;
							}
						}
						else if (this.firstAnchor.X > this.lineStart.X)
						{
							direction = 180.0;
						}
						this.firstExtensionEnd = PointMath.Polar(this.lineStart, direction, 1.5 * CurveMath.ArrowSize);
						this.secondExtensionEnd = PointMath.Polar(this.lineEnd, direction, 1.5 * CurveMath.ArrowSize);
						if (PointMath.Distance(this.firstAnchor, this.lineStart) > 1.5 * CurveMath.ArrowSize)
						{
							this.firstExtensionStart = PointMath.Polar(this.firstAnchor, direction, 1.5 * CurveMath.ArrowSize);
							this.secondExtensionStart = PointMath.Polar(this.secondAnchor, direction, 1.5 * CurveMath.ArrowSize);
						}
						else
						{
							this.firstExtensionStart = this.firstAnchor;
							this.secondExtensionStart = this.secondAnchor;
						}
						this.angle = direction + 90.0;
						// Switching between vertical and horizontal puts the text and the leader
						// end back at the midpoint before the text is projected again.
						if (this.verticalDrag != vertical)
						{
							this.textPosition = PointMath.Midpoint(this.lineStart, this.lineEnd);
							this.leaderEnd = this.textPosition;
						}
						this.verticalDrag = vertical;
						this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(this.textPosition);
					}
				}
				else if (this.firstShape.Layout() == ShapeKind.LINE_TG)
				{
					if (this.isDragging || PointMath.Contains(this.textRect, point))
					{
						this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(point);
						this.isDragging = true;
					}
					else
					{
						RoundHandle handle = (RoundHandle)this.firstShape;
						// The diameter turns to the pointer's angle from the center and keeps
						// passing through the center.
						this.angle = PointMath.Angle(point, handle.Center);
						this.lineStart = PointMath.Polar(handle.Center, this.angle, handle.Radius);
						this.lineEnd = PointMath.Polar(handle.Center, this.angle, -handle.Radius);
						this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(this.textPosition);
					}
				}
				else if (this.firstShape.Layout() == ShapeKind.LINE_PG)
				{
					if (this.isDragging || PointMath.Contains(this.textRect, point))
					{
						this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(point);
						this.isDragging = true;
					}
					else if (this.secondShape == null)
					{
						// Parallel offset: the pointer is projected onto the arm's line, and both
						// ends move by the direction and distance from that foot to the pointer;
						// the extensions use the same overshoot and start rule as the free case.
						Point3D foot = new Line2(this.firstShape.MinPoint(), this.firstShape.MaxPoint()).ProjectPoint(point);
						double direction = PointMath.Angle(foot, point);
						double distance = PointMath.Distance(foot, point);
						this.lineStart = PointMath.Polar(this.firstShape.MinPoint(), direction, distance);
						this.lineEnd = PointMath.Polar(this.firstShape.MaxPoint(), direction, distance);
						this.firstExtensionEnd = PointMath.Polar(this.firstShape.MinPoint(), direction, distance + 1.5 * CurveMath.ArrowSize);
						this.secondExtensionEnd = PointMath.Polar(this.firstShape.MaxPoint(), direction, distance + 1.5 * CurveMath.ArrowSize);
						if (PointMath.Distance(this.firstShape.MinPoint(), this.lineStart) > 1.5 * CurveMath.ArrowSize)
						{
							this.firstExtensionStart = PointMath.Polar(this.firstShape.MinPoint(), direction, 1.5 * CurveMath.ArrowSize);
							this.secondExtensionStart = PointMath.Polar(this.firstShape.MaxPoint(), direction, 1.5 * CurveMath.ArrowSize);
						}
						else
						{
							this.firstExtensionStart = this.firstShape.MinPoint();
							this.secondExtensionStart = this.firstShape.MaxPoint();
						}
						this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(this.textPosition);
					}
					else
					{
						// With two arms the line snaps exactly as in the free case, using the
						// stored anchors.
						bool vertical = MeshBuilder.AbsoluteValue(this.dragOrigin.Y - point.Y, 321, 347) > MeshBuilder.AbsoluteValue(this.dragOrigin.X - point.X, 21, 15);
						if (vertical)
						{
							this.lineStart = new Point3D(this.firstAnchor.X, point.Y, 0.0);
							this.lineEnd = new Point3D(this.secondAnchor.X, point.Y, 0.0);
						}
						else
						{
							this.lineStart = new Point3D(point.X, this.firstAnchor.Y, 0.0);
							this.lineEnd = new Point3D(point.X, this.secondAnchor.Y, 0.0);
						}
						this.flipText = false;
						double direction = 0.0;
						if (vertical)
						{
							if (this.firstAnchor.Y < this.lineStart.Y)
							{
								direction = 270.0;
							}
							else if (this.firstAnchor.Y > this.lineStart.Y)
							{
								direction = 90.0;
								this.flipText = true;
							}
						}
						else if (this.firstAnchor.X > this.lineStart.X)
						{
							direction = 180.0;
						}
						this.firstExtensionEnd = PointMath.Polar(this.lineStart, direction, 1.5 * CurveMath.ArrowSize);
						this.secondExtensionEnd = PointMath.Polar(this.lineEnd, direction, 1.5 * CurveMath.ArrowSize);
						if (PointMath.Distance(this.firstAnchor, this.lineStart) > 1.5 * CurveMath.ArrowSize)
						{
							this.firstExtensionStart = PointMath.Polar(this.firstAnchor, direction, 1.5 * CurveMath.ArrowSize);
							this.secondExtensionStart = PointMath.Polar(this.secondAnchor, direction, 1.5 * CurveMath.ArrowSize);
						}
						else
						{
							this.firstExtensionStart = this.firstAnchor;
							this.secondExtensionStart = this.secondAnchor;
						}
						this.angle = direction + 90.0;
						if (this.verticalDrag != vertical)
						{
							this.textPosition = PointMath.Midpoint(this.lineStart, this.lineEnd);
							this.leaderEnd = this.textPosition;
						}
						this.verticalDrag = vertical;
						this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(this.textPosition);
					}
				}
			}
			// Resamples dragOrigin on the first call and then every 51st, so the vertical test
			// compares against a point up to 50 moves old rather than the previous one.
			if (this.dragCountdown-- == 0)
			{
				this.dragOrigin = point;
				this.dragCountdown = 50;
			}
			// ClipRect is cleared and rebuilt so the next call's containment test uses the new
			// extent.
			this.ClipRect = Rect.Empty;
			this.ComputeBounds();
			this.RefreshIfNeeded();
		}

		/// <summary>
		/// Used when OnTargetMoved finds only the first end of a single line unchanged. angle is
		/// reset to the line's direction, and lineStart is rebuilt from MinPoint at the direction
		/// and distance that lineEnd has from MaxPoint, so both ends keep the same offset. The
		/// first extension gets the usual overshoot and start rule.
		/// </summary>
		private void AlignToFirstEnd()
		{
			this.angle = PointMath.Angle(this.firstShape.MinPoint(), this.firstShape.MaxPoint());
			double n2 = PointMath.Angle(this.firstShape.MaxPoint(), this.lineEnd);
			double spread = PointMath.Distance(this.lineEnd, this.firstShape.MaxPoint());
			this.lineStart = PointMath.Polar(this.firstShape.MinPoint(), n2, spread);
			this.firstExtensionEnd = PointMath.Polar(this.firstShape.MinPoint(), n2, spread + 1.5 * CurveMath.ArrowSize);
			if (PointMath.Distance(this.firstShape.MinPoint(), this.lineStart) > 1.5 * CurveMath.ArrowSize)
			{
				this.firstExtensionStart = PointMath.Polar(this.firstShape.MinPoint(), n2, 1.5 * CurveMath.ArrowSize);
			}
			else
			{
				this.firstExtensionStart = this.firstShape.MinPoint();
			}
			this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(this.textPosition);
		}

		/// <summary>
		/// Counterpart of AlignToFirstEnd: lineEnd is rebuilt from MaxPoint at lineStart's
		/// direction and distance from MinPoint. The start rule for the second extension measures
		/// from MinPoint to lineStart.
		/// </summary>
		private void AlignToSecondEnd()
		{
			this.angle = PointMath.Angle(this.firstShape.MinPoint(), this.firstShape.MaxPoint());
			double n2 = PointMath.Angle(this.firstShape.MinPoint(), this.lineStart);
			double spread = PointMath.Distance(this.lineStart, this.firstShape.MinPoint());
			this.lineEnd = PointMath.Polar(this.firstShape.MaxPoint(), n2, spread);
			this.secondExtensionEnd = PointMath.Polar(this.firstShape.MaxPoint(), n2, spread + 1.5 * CurveMath.ArrowSize);
			if (PointMath.Distance(this.firstShape.MinPoint(), this.lineStart) > 1.5 * CurveMath.ArrowSize)
			{
				this.secondExtensionStart = PointMath.Polar(this.firstShape.MaxPoint(), n2, 1.5 * CurveMath.ArrowSize);
			}
			else
			{
				this.secondExtensionStart = this.firstShape.MaxPoint();
			}
			this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(this.textPosition);
		}

		/// <summary>
		/// Re-snaps the first end after its anchor moved with two arms. The anchor is refreshed
		/// from the shape when its index is known. With verticalDrag, lineStart takes the anchor's
		/// X and lineEnd's Y, otherwise lineEnd's X and the anchor's Y: anchor (2,7) and lineEnd
		/// (9,12) give (2,12) when vertical. Extensions use angle - 90.
		/// </summary>
		private void UpdateFirstExtension()
		{
			double n = this.angle - 90.0;
			if (this.firstIndex > -1)
			{
				this.firstAnchor = this.firstShape.GetPoint(this.firstIndex);
			}
			if (this.verticalDrag)
			{
				this.lineStart = new Point3D(this.firstAnchor.X, this.lineEnd.Y, 0.0);
			}
			else
			{
				this.lineStart = new Point3D(this.lineEnd.X, this.firstAnchor.Y, 0.0);
			}
			this.firstExtensionEnd = PointMath.Polar(this.lineStart, n, 1.5 * CurveMath.ArrowSize);
			if (PointMath.Distance(this.firstAnchor, this.lineStart) > 1.5 * CurveMath.ArrowSize)
			{
				this.firstExtensionStart = PointMath.Polar(this.firstAnchor, n, 1.5 * CurveMath.ArrowSize);
			}
			else
			{
				this.firstExtensionStart = this.firstAnchor;
			}
			this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(this.textPosition);
		}

		/// <summary>
		/// Same as UpdateFirstExtension for the second end, taking lineStart's other coordinate:
		/// with verticalDrag, anchor (5,3) and lineStart (2,12) give lineEnd (5,12).
		/// </summary>
		private void UpdateSecondExtension()
		{
			double n = this.angle - 90.0;
			if (this.secondIndex > -1)
			{
				this.secondAnchor = this.secondShape.GetPoint(this.secondIndex);
			}
			if (this.verticalDrag)
			{
				this.lineEnd = new Point3D(this.secondAnchor.X, this.lineStart.Y, 0.0);
			}
			else
			{
				this.lineEnd = new Point3D(this.lineStart.X, this.secondAnchor.Y, 0.0);
			}
			this.secondExtensionEnd = PointMath.Polar(this.lineEnd, n, 1.5 * CurveMath.ArrowSize);
			if (PointMath.Distance(this.secondAnchor, this.lineEnd) > 1.5 * CurveMath.ArrowSize)
			{
				this.secondExtensionStart = PointMath.Polar(this.secondAnchor, n, 1.5 * CurveMath.ArrowSize);
			}
			else
			{
				this.secondExtensionStart = this.secondAnchor;
			}
			this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(this.textPosition);
		}

		/// <summary>
		/// Grip edits. Index 0 slides the text along the line. Index 1 reshapes the line as
		/// Translate3 does for the current mode, without the text-drag case, then projects the text
		/// onto it again. Any index also advances the shared dragOrigin countdown before the base
		/// class is called.
		/// </summary>
		protected override void OnPointChanged(int index, Point3D point)
		{
			if (index == 0)
			{
				this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(point);
			}
			else if (index == 1)
			{
				if (this.firstShape == null)
				{
					bool vertical = MeshBuilder.AbsoluteValue(this.dragOrigin.Y - point.Y, 106, 112) > MeshBuilder.AbsoluteValue(this.dragOrigin.X - point.X, 129, 155);
					if (vertical)
					{
						this.lineStart = new Point3D(this.firstAnchor.X, point.Y, 0.0);
						this.lineEnd = new Point3D(this.secondAnchor.X, point.Y, 0.0);
					}
					else
					{
						this.lineStart = new Point3D(point.X, this.firstAnchor.Y, 0.0);
						this.lineEnd = new Point3D(point.X, this.secondAnchor.Y, 0.0);
					}
					this.flipText = false;
					double direction = 0.0;
					if (vertical)
					{
						if (this.firstAnchor.Y < this.lineStart.Y)
						{
							direction = 270.0;
						}
						else if (this.firstAnchor.Y > this.lineStart.Y)
						{
							direction = 90.0;
							this.flipText = true;
						}
					}
					else if (this.firstAnchor.X > this.lineStart.X)
					{
						direction = 180.0;
					}
					this.firstExtensionEnd = PointMath.Polar(this.lineStart, direction, 1.5 * CurveMath.ArrowSize);
					this.secondExtensionEnd = PointMath.Polar(this.lineEnd, direction, 1.5 * CurveMath.ArrowSize);
					if (PointMath.Distance(this.firstAnchor, this.lineStart) > 1.5 * CurveMath.ArrowSize)
					{
						this.firstExtensionStart = PointMath.Polar(this.firstAnchor, direction, 1.5 * CurveMath.ArrowSize);
						this.secondExtensionStart = PointMath.Polar(this.secondAnchor, direction, 1.5 * CurveMath.ArrowSize);
					}
					else
					{
						this.firstExtensionStart = this.firstAnchor;
						this.secondExtensionStart = this.secondAnchor;
					}
					this.angle = direction + 90.0;
					if (this.verticalDrag != vertical)
					{
						this.textPosition = PointMath.Midpoint(this.lineStart, this.lineEnd);
						this.leaderEnd = this.textPosition;
					}
					this.verticalDrag = vertical;
				}
				else if (this.firstShape.Layout() == ShapeKind.LINE_TG)
				{
					RoundHandle handle = (RoundHandle)this.firstShape;
					this.angle = PointMath.Angle(point, handle.Center);
					this.lineStart = PointMath.Polar(handle.Center, this.angle, handle.Radius);
					this.lineEnd = PointMath.Polar(handle.Center, this.angle, -handle.Radius);
				}
				else if (this.firstShape.Layout() == ShapeKind.LINE_PG)
				{
					if (this.secondShape == null)
					{
						Point3D foot = new Line2(this.firstShape.MinPoint(), this.firstShape.MaxPoint()).ProjectPoint(point);
						double direction = PointMath.Angle(foot, point);
						double distance = PointMath.Distance(foot, point);
						this.lineStart = PointMath.Polar(this.firstShape.MinPoint(), direction, distance);
						this.lineEnd = PointMath.Polar(this.firstShape.MaxPoint(), direction, distance);
						this.firstExtensionEnd = PointMath.Polar(this.firstShape.MinPoint(), direction, distance + 1.5 * CurveMath.ArrowSize);
						this.secondExtensionEnd = PointMath.Polar(this.firstShape.MaxPoint(), direction, distance + 1.5 * CurveMath.ArrowSize);
						if (PointMath.Distance(this.firstShape.MinPoint(), this.lineStart) > 1.5 * CurveMath.ArrowSize)
						{
							this.firstExtensionStart = PointMath.Polar(this.firstShape.MinPoint(), direction, 1.5 * CurveMath.ArrowSize);
							this.secondExtensionStart = PointMath.Polar(this.firstShape.MaxPoint(), direction, 1.5 * CurveMath.ArrowSize);
						}
						else
						{
							this.firstExtensionStart = this.firstShape.MinPoint();
							this.secondExtensionStart = this.firstShape.MaxPoint();
						}
					}
					else
					{
						bool vertical = MeshBuilder.AbsoluteValue(this.dragOrigin.Y - point.Y, 1003, 1009) > MeshBuilder.AbsoluteValue(this.dragOrigin.X - point.X, 444, 422);
						if (vertical)
						{
							this.lineStart = new Point3D(this.firstAnchor.X, point.Y, 0.0);
							this.lineEnd = new Point3D(this.secondAnchor.X, point.Y, 0.0);
						}
						else
						{
							this.lineStart = new Point3D(point.X, this.firstAnchor.Y, 0.0);
							this.lineEnd = new Point3D(point.X, this.secondAnchor.Y, 0.0);
						}
						this.flipText = false;
						double direction = 0.0;
						if (vertical)
						{
							if (this.firstAnchor.Y < this.lineStart.Y)
							{
								direction = 270.0;
							}
							else if (this.firstAnchor.Y > this.lineStart.Y)
							{
								direction = 90.0;
								this.flipText = true;
							}
						}
						else if (this.firstAnchor.X > this.lineStart.X)
						{
							direction = 180.0;
						}
						this.firstExtensionEnd = PointMath.Polar(this.lineStart, direction, 1.5 * CurveMath.ArrowSize);
						this.secondExtensionEnd = PointMath.Polar(this.lineEnd, direction, 1.5 * CurveMath.ArrowSize);
						// This start test measures from the first arm's MinPoint rather than from
						// firstAnchor as in the free case.
						if (PointMath.Distance(this.firstShape.MinPoint(), this.lineStart) > 1.5 * CurveMath.ArrowSize)
						{
							this.firstExtensionStart = PointMath.Polar(this.firstAnchor, direction, 1.5 * CurveMath.ArrowSize);
							this.secondExtensionStart = PointMath.Polar(this.secondAnchor, direction, 1.5 * CurveMath.ArrowSize);
						}
						else
						{
							this.firstExtensionStart = this.firstAnchor;
							this.secondExtensionStart = this.secondAnchor;
						}
						this.angle = direction + 90.0;
						if (this.verticalDrag != vertical)
						{
							this.textPosition = PointMath.Midpoint(this.lineStart, this.lineEnd);
							this.leaderEnd = this.textPosition;
						}
						this.verticalDrag = vertical;
					}
				}
				this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(this.textPosition);
			}
			if (this.dragCountdown-- == 0)
			{
				this.dragOrigin = point;
				this.dragCountdown = 50;
			}
			base.OnPointChanged(index, point);
		}

		/// <summary>
		/// Eleven editable properties; GetLabel, GetAttribute and TryUpdate use indexes 0 to 10 in
		/// the same order.
		/// </summary>
		public override int GetCount()
		{
			return 11;
		}

		/// <summary>
		/// Localized label for each property index; any other index gives null.
		/// </summary>
		public override string GetLabel(int index)
		{
			switch (index)
			{
			case 0:
				return Localizer.ResourceLookup.GetString(StringDecoder.ResolveString3(1195819646));
			case 1:
				return Localizer.ResourceLookup.GetString(StringDecoder.DecodeString2(673209480));
			case 2:
				return Localizer.ResourceLookup.GetString(StringDecoder.DecodeString4(877433994));
			case 3:
				return Localizer.ResourceLookup.GetString(StringDecoder.DecodeString5(1122166567));
			case 4:
				return Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167352));
			case 5:
				return Localizer.ResourceLookup.GetString(StringDecoder.ResolveString3(1195819521));
			case 6:
				return Localizer.ResourceLookup.GetString(StringDecoder.DecodeString2(673209483));
			case 7:
				return Localizer.ResourceLookup.GetString(StringDecoder.DecodeString4(877433993));
			case 8:
				return Localizer.ResourceLookup.GetString(StringDecoder.DecodeString5(1122166560));
			case 9:
				return Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167355));
			case 10:
				return Localizer.ResourceLookup.GetString(StringDecoder.ResolveString3(1195819520));
			}
			return null;
		}

		/// <summary>
		/// Current value per property index; 7 returns a list of font names instead of a single
		/// name, and any other index gives null.
		/// </summary>
		public override object GetAttribute(int index)
		{
			switch (index)
			{
			case 0:
				return this.arrowsInside;
			case 1:
				return this.autoText;
			case 2:
				return this.prefix;
			case 3:
				return this.text;
			case 4:
				return this.flipText;
			case 5:
				return this.textBelow;
			case 6:
				return this.useDefaultFont;
			case 7:
			{
				// One spare slot at 0. The sort puts the null slot first, and it is then
				// overwritten with the current font: families B and A give [null, B, A], sorted
				// [null, A, B], then [fontName, A, B].
				string[] fontNames = new string[Fonts.SystemFontFamilies.Count + 1];
				int slotIndex = 1;
				using (IEnumerator<FontFamily> enumerator = Fonts.SystemFontFamilies.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						FontFamily fontFamily = enumerator.Current;
						fontNames[slotIndex++] = GridRenderer.GetFontSource(fontFamily, 546, 630);
					}
				}
				List<string> list = new List<string>(fontNames);
				list.Sort();
				slotIndex = 0;
				using (List<string>.Enumerator enumerator2 = list.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						string name = enumerator2.Current;
						fontNames[slotIndex++] = name;
					}
				}
				fontNames[0] = this.fontName;
				return fontNames;
			}
			case 8:
				return this.fontSize;
			case 9:
				return this.bold;
			case 10:
				return this.italic;
			}
			return null;
		}

		/// <summary>
		/// Applies a property edit, rebuilds, asks the device to redraw when enabled and returns
		/// true. autoText and useDefaultFont instead return false right after their own rebuild,
		/// without the redraw. Font edits set fontDirty so the next build makes a new renderer.
		/// </summary>
		public override bool TryUpdate(int index, object value)
		{
			switch (index)
			{
			case 0:
				this.arrowsInside = (bool)value;
				break;
			case 1:
				this.autoText = (bool)value;
				this.RefreshIfNeeded();
				return false;
			case 2:
				this.prefix = (string)value;
				break;
			case 3:
				this.text = (string)value;
				break;
			case 4:
				this.flipText = (bool)value;
				break;
			case 5:
				this.textBelow = (bool)value;
				break;
			case 6:
				this.useDefaultFont = (bool)value;
				this.fontDirty = true;
				this.RefreshIfNeeded();
				return false;
			case 7:
				// The font arrives as the array from GetAttribute; element 0 is taken only when
				// Drill2.MatchesName reports true for it and the current name.
				if (Drill2.MatchesName(this.fontName, CurveGeometry.GetArrayValue((Array)value, 0, 1016, 959) as string, 747, 716))
				{
					this.fontName = (CurveGeometry.GetArrayValue((Array)value, 0, 110, 41) as string);
					this.fontDirty = true;
				}
				break;
			case 8:
			{
				// The size is taken as an absolute value, and zero or the current size is ignored:
				// -4 becomes 4 and is applied unless 4 is already set.
				double size = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, 0.0), 549, 575);
				if (size > 0.0 && size != this.fontSize)
				{
					this.fontSize = size;
					this.fontDirty = true;
				}
				break;
			}
			case 9:
				this.bold = (bool)value;
				this.fontDirty = true;
				break;
			case 10:
				this.italic = (bool)value;
				this.fontDirty = true;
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
		/// Reads one named field. The name-to-slot table is built on first use and cached in
		/// EnumCache.ReadKeys; a name not in it reads nothing. The 27 slots cover the fields OnSave
		/// writes, including the arm ids, which stay pending in firstId and secondId until
		/// RefreshGeometry. isNew is cleared on every call so loaded geometry is kept rather than
		/// recomputed.
		/// </summary>
		protected override void ReadExtra(BinaryReader reader, string name, DrillDocument document)
		{
			string key;
			if ((key = name) != null)
			{
				// The key table is set in EnumCache.ReadKeys, which hands it out once, so the
				// drilling operation's reader never gets it. Each key must match the one OnSave
				// writes for the same field.
				if (EnumCache.ReadKeys == null)
				{
					EnumCache.ReadKeys = new Dictionary<string, int>(27)
					{
						{
							StringDecoder.ResolveString(1296867038),
							0
						},
						{
							StringDecoder.DecodeString(1266591374),
							1
						},
						{
							StringDecoder.Decode(1825513483),
							2
						},
						{
							StringDecoder.DecryptString(65597285),
							3
						},
						{
							StringDecoder.ResolveString2(2082973698),
							4
						},
						{
							StringDecoder.ResolveString(1296867037),
							5
						},
						{
							StringDecoder.DecodeString(1266591373),
							6
						},
						{
							StringDecoder.Decode(1825513478),
							7
						},
						{
							StringDecoder.DecryptString(65597282),
							8
						},
						{
							StringDecoder.ResolveString2(2082973697),
							9
						},
						{
							StringDecoder.ResolveString3(1195819523),
							10
						},
						{
							StringDecoder.Decode(1825513477),
							11
						},
						{
							StringDecoder.DecodeString2(673209482),
							12
						},
						{
							StringDecoder.ResolveString(1296867036),
							13
						},
						{
							StringDecoder.DecodeString4(877433992),
							14
						},
						{
							StringDecoder.DecryptString(65597283),
							15
						},
						{
							StringDecoder.DecodeString5(1122166561),
							16
						},
						{
							StringDecoder.DecodeString(1266591372),
							17
						},
						{
							StringDecoder.DecodeString3(1419167354),
							18
						},
						{
							StringDecoder.ResolveString2(2082973696),
							19
						},
						{
							StringDecoder.ResolveString3(1195819533),
							20
						},
						{
							StringDecoder.Decode(1825513497),
							21
						},
						{
							StringDecoder.DecodeString2(673209596),
							22
						},
						{
							StringDecoder.ResolveString(1296866990),
							23
						},
						{
							StringDecoder.DecodeString4(877433991),
							24
						},
						{
							StringDecoder.DecryptString(65597289),
							25
						},
						{
							StringDecoder.DecodeString5(1122166568),
							26
						}
					};
				}
				int fieldIndex;
				if (EnumCache.ReadKeys.TryGetValue(key, out fieldIndex))
				{
					switch (fieldIndex)
					{
					case 0:
						this.arrowsInside = PririTra.Script.Drill.ReadBoolean(reader, 180, 201);
						break;
					case 1:
						this.angle = PageSettings2.ReadDoubleValue(reader, 72, 95);
						break;
					case 2:
						this.text = Position3D.ReadText(reader, 789, 785);
						break;
					case 3:
						this.prefix = Position3D.ReadText(reader, 288, 292);
						break;
					case 4:
						this.textPosition = PointSerializer.ReadPoint(reader);
						break;
					case 5:
						// An arm id; with no such key in the file it stays -1 and that arm is not
						// attached.
						this.firstId = SmoothingFilter.ReadInt(reader, 862, 828);
						break;
					case 6:
						this.secondId = SmoothingFilter.ReadInt(reader, 281, 379);
						break;
					case 7:
						this.firstAnchor = PointSerializer.ReadPoint(reader);
						break;
					case 8:
						this.secondAnchor = PointSerializer.ReadPoint(reader);
						break;
					case 9:
						this.lineStart = PointSerializer.ReadPoint(reader);
						break;
					case 10:
						this.lineEnd = PointSerializer.ReadPoint(reader);
						break;
					case 11:
						this.leaderEnd = PointSerializer.ReadPoint(reader);
						break;
					case 12:
						this.firstExtensionEnd = PointSerializer.ReadPoint(reader);
						break;
					case 13:
						this.secondExtensionEnd = PointSerializer.ReadPoint(reader);
						break;
					case 14:
						this.firstExtensionStart = PointSerializer.ReadPoint(reader);
						break;
					case 15:
						this.secondExtensionStart = PointSerializer.ReadPoint(reader);
						break;
					case 16:
						this.fontSize = PageSettings2.ReadDoubleValue(reader, 594, 581);
						break;
					case 17:
						this.autoText = PririTra.Script.Drill.ReadBoolean(reader, 186, 199);
						break;
					case 18:
						this.flipText = PririTra.Script.Drill.ReadBoolean(reader, 705, 700);
						break;
					case 19:
						this.textBelow = PririTra.Script.Drill.ReadBoolean(reader, 370, 271);
						break;
					case 20:
						this.firstIndex = SmoothingFilter.ReadInt(reader, 982, 948);
						break;
					case 21:
						this.secondIndex = reader.ReadInt32();
						break;
					case 22:
						this.fontName = reader.ReadString();
						break;
					case 23:
						this.bold = reader.ReadBoolean();
						break;
					case 24:
						this.italic = reader.ReadBoolean();
						break;
					case 25:
						this.useDefaultFont = reader.ReadBoolean();
						break;
					case 26:
						this.verticalDrag = reader.ReadBoolean();
						break;
					}
				}
			}
			this.isNew = false;
		}

		/// <summary>
		/// Writes each field as a named value; the names must match the keys in ReadExtra's table.
		/// The arms are saved as their shapes' ZIndex(), only when an arm exists, so a missing key
		/// on load leaves firstId or secondId at -1.
		/// </summary>
		protected override void OnSave(BinaryWriter writer)
		{
			PointSerializer.WriteBool(writer, StringDecoder.Decode(1825513475), this.arrowsInside);
			PointSerializer.WriteDouble(writer, StringDecoder.ResolveString3(1195819525), this.angle);
			PointSerializer.WriteString(writer, StringDecoder.ResolveString2(2082973703), this.text);
			PointSerializer.WriteString(writer, StringDecoder.DecodeString3(1419167349), this.prefix);
			PointSerializer.WritePoint(writer, StringDecoder.DecodeString(1266591371), this.textPosition);
			bool hasFirstShape = this.firstShape != null;
			if (hasFirstShape)
			{
				PointSerializer.WriteInt(writer, StringDecoder.DecodeString2(673209476), this.firstShape.ZIndex());
			}
			bool hasSecondShape = this.secondShape != null;
			if (hasSecondShape)
			{
				PointSerializer.WriteInt(writer, StringDecoder.DecodeString2(673209479), this.secondShape.ZIndex());
			}
			PointSerializer.WritePoint(writer, StringDecoder.DecodeString5(1122166563), this.firstAnchor);
			PointSerializer.WritePoint(writer, StringDecoder.DecryptString(65597282), this.secondAnchor);
			PointSerializer.WritePoint(writer, StringDecoder.DecodeString4(877433998), this.lineStart);
			PointSerializer.WritePoint(writer, StringDecoder.ResolveString(1296866978), this.lineEnd);
			PointSerializer.WritePoint(writer, StringDecoder.DecodeString2(673209478), this.leaderEnd);
			PointSerializer.WritePoint(writer, StringDecoder.Decode(1825513474), this.firstExtensionEnd);
			PointSerializer.WritePoint(writer, StringDecoder.ResolveString3(1195819524), this.secondExtensionEnd);
			PointSerializer.WritePoint(writer, StringDecoder.ResolveString2(2082973702), this.firstExtensionStart);
			PointSerializer.WritePoint(writer, StringDecoder.DecodeString3(1419167348), this.secondExtensionStart);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString(1266591370), this.fontSize);
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString5(1122166572), this.autoText);
			PointSerializer.WriteBool(writer, StringDecoder.DecryptString(65597281), this.flipText);
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString4(877433997), this.textBelow);
			PointSerializer.WriteInt(writer, StringDecoder.ResolveString(1296866989), this.firstIndex);
			PointSerializer.WriteInt(writer, StringDecoder.DecodeString2(673209599), this.secondIndex);
			PointSerializer.WriteString(writer, StringDecoder.Decode(1825513496), this.fontName);
			PointSerializer.WriteBool(writer, StringDecoder.ResolveString3(1195819526), this.bold);
			PointSerializer.WriteBool(writer, StringDecoder.ResolveString2(2082973816), this.italic);
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString3(1419167245), this.useDefaultFont);
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString(1266591379), this.verticalDrag);
		}

		/// <summary>
		/// Mirrors across a line. In place, every point and both anchors are reflected, textBelow
		/// is toggled and the changed event fires. Otherwise a reset clone gets reflected base
		/// points and fields and is committed and returned, while this shape only raises its
		/// changed event. In both cases the arrowheads are rebuilt on the next build.
		/// </summary>
		public override Shape2 Duplicate(Line2 mirror, bool inPlace)
		{
			if (inPlace)
			{
				for (int i = 0; i < ((Shape2)this).Points2().Count; i++)
				{
					((Shape2)this).Points2()[i] = mirror.Reflect(((Shape2)this).Points2()[i]);
				}
				this.lineStart = mirror.Reflect(this.lineStart);
				this.lineEnd = mirror.Reflect(this.lineEnd);
				this.leaderEnd = mirror.Reflect(this.leaderEnd);
				this.firstExtensionEnd = mirror.Reflect(this.firstExtensionEnd);
				this.secondExtensionEnd = mirror.Reflect(this.secondExtensionEnd);
				this.firstExtensionStart = mirror.Reflect(this.firstExtensionStart);
				this.secondExtensionStart = mirror.Reflect(this.secondExtensionStart);
				this.firstAnchor = mirror.Reflect(this.firstAnchor);
				this.secondAnchor = mirror.Reflect(this.secondAnchor);
				this.textPosition = mirror.Reflect(this.textPosition);
				this.textBelow = !this.textBelow;
				this.OnChanged(EventArgs.Empty);
				return this;
			}
			this.OnRendered();
			AngleDimension copy = (AngleDimension)this.Clone();
			copy.Reset();
			foreach (Point3D point in ((Shape2)this).Points2())
			{
				copy.AddPoint(mirror.Reflect(point));
			}
			copy.lineStart = mirror.Reflect(this.lineStart);
			copy.lineEnd = mirror.Reflect(this.lineEnd);
			copy.leaderEnd = mirror.Reflect(this.leaderEnd);
			copy.firstExtensionEnd = mirror.Reflect(this.firstExtensionEnd);
			copy.secondExtensionEnd = mirror.Reflect(this.secondExtensionEnd);
			copy.firstExtensionStart = mirror.Reflect(this.firstExtensionStart);
			copy.secondExtensionStart = mirror.Reflect(this.secondExtensionStart);
			copy.firstAnchor = mirror.Reflect(this.firstAnchor);
			copy.secondAnchor = mirror.Reflect(this.secondAnchor);
			copy.textPosition = mirror.Reflect(this.textPosition);
			copy.textBelow = !this.textBelow;
			copy.Commit();
			this.OnChanged(EventArgs.Empty);
			return copy;
		}

		/// <summary>
		/// Empty, so starting a batch through BeginBatch does nothing here.
		/// </summary>
		public void InitializeLayout()
		{
		}

		/// <summary>
		/// Empty, so RefreshSelection does nothing here.
		/// </summary>
		public void FinalizeLayout()
		{
		}

		// The tree node's batch slots: updates held, then a refresh once the batch ends.

		void ContainerNode.BeginBatch() { this.InitializeLayout(); }

		void ContainerNode.RefreshSelection() { this.FinalizeLayout(); }
	}
}
