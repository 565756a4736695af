/*
 * Draws and maintains an angle dimension between two line items (the arms), placed on the angle's
 * vertex. The arms are held by reference, alongside cloned snapshots of them. The dimension
 * subscribes to the arms' groups, so that editing an arm realigns it and removing or sorting an
 * arm takes it off its layer. Refresh resolves arm ids read from a file, then runs Rebuild,
 * BuildGeometry, BuildArc and CreateArrow to fill the meshes, and ComputeBounds to set bounds.
 * Refresh2 then draws the meshes and the on-screen text, while RenderFallback draws the same
 * shapes and text onto an XGraphics page. Drags through Offset and OnPointMoved set the two
 * dimension points at one shared radius on the arm lines, choose which arc to use, and recompute
 * the measured angle, the text place and the extension lines.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using PdfSharp.Drawing;

    /// <summary>
    /// Arms are referenced, not owned; the dimension copies their positions into its own fields,
    /// and all points it builds itself have z set to 0.
    /// </summary>
    public class AngleDimensionItem : DrawingItem, IEntityContainer
    {
        /// <summary>
        /// Sets the sign of the arrow length in CreateArrow: true gives +3 units toward the
        /// neighbouring arc point, false gives -3 units.
        /// </summary>
        private bool arrowsInside;
        /// <summary>
        /// Text rotation in degrees. It is 315 at construction, 0 or 180 after an initial build,
        /// and the radial angle plus 90 after any drag, so dragged text runs along the tangent of
        /// the arc.
        /// </summary>
        private double textAngle;
        /// <summary>
        /// A null text skips text drawing in both Refresh2 and RenderFallback. When autoText is
        /// true, BuildGeometry overwrites it from measuredAngle.
        /// </summary>
        private string text;
        private string format;
        /// <summary>
        /// After a drag this point lies on the arc circle. The drawn text sits one DefaultScale *
        /// Unit away from it, at right angles to textAngle.
        /// </summary>
        private Point3D textPosition;
        /// <summary>
        /// The screen text renderer for this item. Each path that replaces it (Bind, Refresh2,
        /// Dispose) releases the previous one first.
        /// </summary>
        private TextLayer textLayer;
        private bool autoText;
        private DrawingItem firstArm;
        private DrawingItem secondArm;
        /// <summary>
        /// Clones of the arms taken when an arm is set and again after each replacement.
        /// OnGroupItemReplaced compares the first clone with the live arm to find how far the arm
        /// moved.
        /// </summary>
        private DrawingItem firstArmSnapshot;
        private DrawingItem secondArmSnapshot;
        /// <summary>
        /// Holds each arm's layer at most once, so two arms in one layer register one set of
        /// handlers.
        /// </summary>
        private List<ShapeGroup2> subscribedGroups;
        /// <summary>
        /// The two ends of the dimension arc. After a drag both lie on their arm lines at the same
        /// distance from center.
        /// </summary>
        private Point3D firstPoint;
        private Point3D secondPoint;
        /// <summary>
        /// Extension lines shrink to the dimension point when BinaryIO returns true for it.
        /// Otherwise they run from 1.5 units beyond the nearer arm end to 1.5 units beyond the
        /// point.
        /// </summary>
        private Point3D firstExtensionStart;
        private Point3D firstExtensionEnd;
        private Point3D secondExtensionStart;
        private Point3D secondExtensionEnd;
        /// <summary>
        /// The points the arrows aim at. BuildArc sets them to the fourth sample from each end of
        /// the arc.
        /// </summary>
        private Point3D firstArrowTip;
        private Point3D secondArrowTip;
        /// <summary>
        /// The points where the arms were picked. They seed firstPoint and secondPoint only on an
        /// initial build.
        /// </summary>
        private Point3D firstPick;
        private Point3D secondPick;
        /// <summary>
        /// The arrow triangles in page coordinates, used by RenderFallback. BuildGeometry clears
        /// the list and its two CreateArrow calls add one triangle each.
        /// </summary>
        private List<XPoint[]> arrowPolygons;
        /// <summary>
        /// Height in document units, 3.5 * Unit by default. It is multiplied by Zoom for the screen
        /// text layer and read as millimetres for the page font.
        /// </summary>
        private double textHeight;
        /// <summary>
        /// textBounds is the text size measured in screen pixels at the current zoom.
        /// textScreenBounds is that box scaled back by 1/Zoom and placed and rotated around the
        /// text anchor; hit tests and drag starts use it.
        /// </summary>
        private Rect textBounds;
        private Rect textScreenBounds;
        /// <summary>
        /// Lock a drag into moving only the text or only the points until OnDeselected clears them.
        /// </summary>
        private bool textPlaced;
        private bool pointsPlaced;
        /// <summary>
        /// Makes the first Refresh with both arms an initial build that seeds the points from the
        /// picks. Loading, copying and a complete arm pair all clear it.
        /// </summary>
        private bool isNew;
        private bool flipText;
        private bool mirrorText;
        private string fontName;
        private bool bold;
        private bool italic;
        private bool useDefaultFont;
        /// <summary>
        /// Forces Refresh2 to release the text layer and create a new one.
        /// </summary>
        private bool fontDirty;
        private Point3D lastDragPoint;
        /// <summary>
        /// Counts down from 50. Each time it reaches 0 the current drag point is stored in
        /// lastDragPoint, which happens on the first call and then on every 51st call.
        /// </summary>
        private int dragCounter;
        /// <summary>
        /// Arm ids read from a file; -1 means nothing is waiting. Refresh resolves them through
        /// Layer.FindItemById and resets them, and Refresh2 does nothing while the first id is
        /// still waiting.
        /// </summary>
        private int firstArmId;
        private int secondArmId;
        /// <summary>
        /// Chooses which of the two arcs between the points is sampled, measured and tested. It is
        /// passed to ArcPoints, SignedArcAngle and IsOnArc, and it flips on every reflection.
        /// </summary>
        private bool reversed;
        /// <summary>
        /// A separate mesh for the arc only, drawn as a line strip. BuildArc removes it and creates
        /// it again.
        /// </summary>
        private ResourceHandle arcHandle;
        /// <summary>
        /// The vertex of the angle. It is the shared endpoint when the arms are linked through
        /// Anchor or Parent; otherwise it is the intersection of the two arm lines.
        /// </summary>
        private Point3D center;
        private Line2 firstLine;
        private Line2 secondLine;
        private double measuredAngle;
        /// <summary>
        /// Sampled points along the arc. They feed the bounds, hit tests, the page polyline and the
        /// arrow tips.
        /// </summary>
        private PointList arcPoints;
        /// <summary>
        /// Once set, Offset keeps acting even after the cursor leaves CachedBounds.
        /// </summary>
        private bool dragStarted;

        /// <summary>
        /// Maps each saved property name to a switch key. It is built once on the first named load
        /// and shared by all instances.
        /// </summary>
        private static Dictionary<string, int> propertyKeys;

        /// <summary>
        /// Multiplied by Tolerances.Unit, this is the distance from textPosition to the text
        /// anchor. It is a separate field from DrawingItem.DefaultScale, which BuildArc uses.
        /// </summary>
        public static double DefaultScale = 1d;

        public DrawingItem GetFirstArm() {
            return firstArm;
        }

        /// <summary>
        /// Unlike SetArm, this setter always takes the first slot and skips the line-kind and layer
        /// checks. A null arm is ignored, and firstPick is left unchanged.
        /// </summary>
        public void SetFirstArm(DrawingItem arm) {
            if (arm == null)
                return;
            firstArm = arm;
            firstArmSnapshot = (DrawingItem)arm.Clone();
            Subscribe(arm);
        }

        public DrawingItem GetSecondArm() {
            return secondArm;
        }

        /// <summary>
        /// Always takes the second slot; otherwise it follows SetFirstArm.
        /// </summary>
        public void SetSecondArm(DrawingItem arm) {
            if (arm == null)
                return;
            secondArm = arm;
            secondArmSnapshot = (DrawingItem)arm.Clone();
            Subscribe(arm);
        }

        /// <summary>
        /// Arm ids start at -1 so Refresh has nothing to resolve, and isNew is true so the first
        /// complete Refresh seeds geometry from the picks.
        /// </summary>
        public AngleDimensionItem(string name, VertexBufferManager document, bool attach = true) : base(name, document, attach) {
            Index = document.Context.NextIndex();
            Style = ElementKind.AngleDimension;
            // When the label equals a fixed default string, it is replaced with a generated label
            // that includes ModelBase.NextNumber, so each new item gets its own number.
            if (Label == StringDecoder.DecodeString4(1467998781))
                Label = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString6(224054242)), StringDecoder.DecodeString6(224054225), ModelBase.NextNumber().ToString(), 216, 163);
            subscribedGroups = new List<ShapeGroup2>();
            arrowsInside = true;
            textAngle = 315d;
            arrowPolygons = new List<XPoint[]>();
            // With a Unit of 1 this gives a height of 3.5. Zoom scales it for the screen text
            // layer.
            textHeight = 3.5 * Tolerances.Unit;
            format = StringDecoder.ResolveString(1017064576);
            IsClosed = false;
            autoText = true;
            isNew = true;
            useDefaultFont = true;
            fontName = StringDecoder.DecryptString2(687115628);
            firstArmId = -1;
            secondArmId = -1;
            reversed = false;
            arcPoints = new PointList();
            text = StringDecoder.DecodeString2(1906432652);
        }

        /// <summary>
        /// Builds a clone that holds the same arms and copied geometry. The arms go through SetArm,
        /// so the copy subscribes to the same groups. The snapshots are shared references, not new
        /// clones. isNew is false so the copy keeps its copied points instead of reseeding them,
        /// and fontDirty is true so the copy makes its own text layer in Refresh2.
        /// </summary>
        protected override object CreateInstance(bool attach = true) {
            AngleDimensionItem copy = new AngleDimensionItem(StringDecoder.DecryptString2(687115555), Context, attach);
            copy.arrowsInside = arrowsInside;
            copy.textAngle = textAngle;
            copy.text = text;
            copy.format = format;
            copy.textPosition = VectorMath.Copy(textPosition);
            // The copy starts with no arms, so the first SetArm fills its first slot and the
            // second fills its second slot when the arm differs. SetArm also drops any arm that is
            // not a line or has no layer.
            copy.SetArm(firstArm, firstPick);
            copy.SetArm(secondArm, secondPick);
            copy.firstArmSnapshot = firstArmSnapshot;
            copy.secondArmSnapshot = secondArmSnapshot;
            copy.firstPoint = VectorMath.Copy(firstPoint);
            copy.secondPoint = VectorMath.Copy(secondPoint);
            copy.firstExtensionStart = VectorMath.Copy(firstExtensionStart);
            copy.firstExtensionEnd = VectorMath.Copy(firstExtensionEnd);
            copy.secondExtensionStart = VectorMath.Copy(secondExtensionStart);
            copy.secondExtensionEnd = VectorMath.Copy(secondExtensionEnd);
            copy.firstArrowTip = VectorMath.Copy(firstArrowTip);
            // The copy was built with empty lists, so AddRange gives it the same triangle arrays
            // and arc samples as the source.
            copy.arrowPolygons.AddRange(arrowPolygons);
            copy.textHeight = textHeight;
            copy.textBounds = textBounds;
            copy.textScreenBounds = textScreenBounds;
            copy.autoText = autoText;
            copy.isNew = false;
            copy.flipText = flipText;
            copy.mirrorText = mirrorText;
            copy.fontName = fontName;
            copy.bold = bold;
            copy.italic = italic;
            copy.useDefaultFont = useDefaultFont;
            copy.fontDirty = true;
            copy.center = center;
            copy.reversed = reversed;
            copy.measuredAngle = measuredAngle;
            copy.arcPoints.AddRange(arcPoints);
            Points.Clear();
            return copy;
        }

        /// <summary>
        /// Copies another dimension's state into this one and ignores any other source type. SetArm
        /// only fills an empty first slot, so an arm already set here stays in place. The two
        /// AddRange calls append to the current lists; the next BuildGeometry and BuildArc clear
        /// them.
        /// </summary>
        protected override void CopyExtras(DrawingItem source) {
            if (!(source is AngleDimensionItem))
                return;
            AngleDimensionItem other = (AngleDimensionItem)source;
            arrowsInside = other.arrowsInside;
            textAngle = other.textAngle;
            text = other.text;
            format = other.format;
            textPosition = VectorMath.Copy(other.textPosition);
            SetArm(other.firstArm, other.firstPick);
            SetArm(other.secondArm, other.secondPick);
            firstArmSnapshot = other.firstArmSnapshot;
            secondArmSnapshot = other.secondArmSnapshot;
            firstPoint = VectorMath.Copy(other.firstPoint);
            secondPoint = VectorMath.Copy(other.secondPoint);
            firstExtensionStart = VectorMath.Copy(other.firstExtensionStart);
            firstExtensionEnd = VectorMath.Copy(other.firstExtensionEnd);
            secondExtensionStart = VectorMath.Copy(other.secondExtensionStart);
            secondExtensionEnd = VectorMath.Copy(other.secondExtensionEnd);
            firstArrowTip = VectorMath.Copy(other.firstArrowTip);
            arrowPolygons.AddRange(other.arrowPolygons);
            textHeight = other.textHeight;
            textBounds = other.textBounds;
            textScreenBounds = other.textScreenBounds;
            autoText = other.autoText;
            isNew = false;
            flipText = other.flipText;
            mirrorText = other.mirrorText;
            fontName = other.fontName;
            bold = other.bold;
            italic = other.italic;
            useDefaultFont = other.useDefaultFont;
            fontDirty = true;
            center = other.center;
            reversed = other.reversed;
            measuredAngle = other.measuredAngle;
            arcPoints.AddRange(other.arcPoints);
        }

        /// <summary>
        /// Unsubscribes first, so group events stop reaching this item before its text layer and
        /// meshes are released.
        /// </summary>
        public override void Dispose() {
            Unsubscribe();
            subscribedGroups.Clear();
            if (textLayer != null)
                Context.Context.ReleaseTextLayer(textLayer);
            textLayer = null;
            Context.RemoveMesh(Layers);
            Context.RemoveMesh(arcHandle);
            base.Dispose();
        }

        /// <summary>
        /// The setter creates a new text layer from the incoming document's context at textHeight *
        /// Zoom, hidden, before handing the document to the base.
        /// </summary>
        public override VertexBufferManager Document {
            get {
                return base.Document;
            }
            set {
                textLayer = value.Context.CreateTextLayer(fontName, textHeight * Zoom, italic, bold);
                textLayer.SetIsVisible(false);
                base.Document = value;
            }
        }

        /// <summary>
        /// Releases any existing text layer before creating one for the new document, so only one
        /// layer is held per item.
        /// </summary>
        public override void Bind(VertexBufferManager document, BufferManager buffers) {
            base.Bind(document, buffers);
            if (textLayer != null)
                document.Context.ReleaseTextLayer(textLayer);
            textLayer = document.Context.CreateTextLayer(fontName, textHeight * Zoom, italic, bold);
            textLayer.SetIsVisible(false);
        }

        protected override DrawingItem CreateEmpty() {
            return new AngleDimensionItem(StringDecoder.DecodeString(540082149), Context, true);
        }

        /// <summary>
        /// Accepts only arms whose Transform is ElementKind.Line and that have a layer, which
        /// Subscribe needs. The first accepted arm fills the first slot and any later, different
        /// arm fills or replaces the second. Example: picking A, then A again, then B gives first A
        /// and second B; the repeated A only re-subscribes, which returns early because its layer
        /// is already listed.
        /// </summary>
        public void SetArm(DrawingItem arm, Point3D pick) {
            if (arm == null || arm.Transform != ElementKind.Line || arm.Layer == null)
                return;
            if (firstArm == null) {
                firstArm = arm;
                firstArmSnapshot = (DrawingItem)firstArm.Clone();
                firstPick = pick;
            } else if (firstArm != arm) {
                secondArm = arm;
                secondArmSnapshot = (DrawingItem)secondArm.Clone();
                secondPick = pick;
            }
            Subscribe(arm);
        }

        /// <summary>
        /// The layer check keeps handlers from being added twice when both arms share a group.
        /// </summary>
        private void Subscribe(DrawingItem arm) {
            if (arm == null || subscribedGroups.Contains(arm.Layer))
                return;
            subscribedGroups.Add(arm.Layer);
            arm.Layer.AddItemReplacedHandler(new ChangeHandler(OnGroupItemReplaced));
            arm.Layer.AddItemRemovingHandler(new ChangeHandler(OnGroupItemRemoving));
            arm.Layer.AddItemSortedHandler(new ChangeHandler(OnGroupItemsSorted));
        }

        /// <summary>
        /// New delegate objects are passed here; in .NET, delegates with the same target and method
        /// compare equal. The group list is left as it is, so Subscribe for those layers returns
        /// early until Dispose clears it.
        /// </summary>
        private void Unsubscribe() {
            foreach (ShapeGroup2 group in subscribedGroups) {
                group.RemoveItemReplacedHandler(new ChangeHandler(OnGroupItemReplaced));
                group.RemoveItemRemovingHandler(new ChangeHandler(OnGroupItemRemoving));
                group.RemoveItemSortedHandler(new ChangeHandler(OnGroupItemsSorted));
            }
        }

        /// <summary>
        /// If any sorted element is one of the arms, the dimension detaches and removes itself from
        /// its own layer.
        /// </summary>
        private void OnGroupItemsSorted(object sender, ArcEventArgs e) {
            foreach (DrawingItem item in e.GetElements()) {
                if (item == firstArm || item == secondArm) {
                    Unsubscribe();
                    if (Layer != null)
                        Layer.RemoveItem(this);
                }
            }
        }

        /// <summary>
        /// Removing either arm takes the dimension with it: handlers come off first, then the item
        /// leaves its layer.
        /// </summary>
        private void OnGroupItemRemoving(object sender, ArcEventArgs e) {
            if (e.GetElement() == firstArm || e.GetElement() == secondArm) {
                Unsubscribe();
                if (Layer != null)
                    Layer.RemoveItem(this);
            }
        }

        /// <summary>
        /// Keeps the dimension attached when an arm is edited. If BinaryIO is false for both
        /// points, the text moves by the first arm's centre shift and the points are re-seated at
        /// the text radius. If it is false for only one point, the matching Align method runs. If
        /// it is true for both, only the snapshots are refreshed. New snapshots are taken
        /// afterwards, so the next shift is measured from this edit.
        /// </summary>
        private void OnGroupItemReplaced(object sender, ArcEventArgs e) {
            if (e.GetElement() != firstArm && e.GetElement() != secondArm)
                return;
            if (firstArm != null && secondArm != null) {
                // The cast assumes every arm is a LineItem. Any other arm type throws here.
                LineItem arm = (LineItem)firstArm;
                LineItem snapshot = (LineItem)firstArmSnapshot;
                if (!firstArm.BinaryIO(firstPoint) && !secondArm.BinaryIO(secondPoint)) {
                    Point3D snapshotCenter = snapshot.Center;
                    Point3D armCenter = arm.Center;
                    double shiftX = snapshotCenter.X - armCenter.X;
                    snapshotCenter = snapshot.Center;
                    armCenter = arm.Center;
                    // Snapshot minus current is subtracted from textPosition, so the text moves
                    // with the arm. Example: snapshot centre (10,0) and arm centre (12,3) give a
                    // shift of (-2,-3), and the text moves by (+2,+3).
                    Point3D shift = new Point3D(shiftX, snapshotCenter.Y - armCenter.Y, 0d);
                    textPosition = new Point3D(textPosition.X - shift.X, textPosition.Y - shift.Y, 0d);
                    firstLine = new Line2(firstArm.Points[0], firstArm.Points[1]);
                    secondLine = new Line2(secondArm.Points[0], secondArm.Points[1]);
                    center = firstLine.IntersectWith(secondLine);
                    // Index 1 selects the point branch of OnPointMoved. It re-seats both points on
                    // the arms at the distance from center to the new text position.
                    OnPointMoved(1, textPosition);
                } else if (!firstArm.BinaryIO(firstPoint)) {
                    AlignToFirstArm();
                } else if (!secondArm.BinaryIO(secondPoint)) {
                    AlignToSecondArm();
                }
                firstArmSnapshot = (DrawingItem)firstArm.Clone();
                secondArmSnapshot = (DrawingItem)secondArm.Clone();
            }
            UpdateLayout();
        }

        /// <summary>
        /// Resets Zoom to 1 before the base finish. Refresh2 sets it again from the camera.
        /// </summary>
        public override bool Finish() {
            Zoom = 1d;
            return base.Finish();
        }

        /// <summary>
        /// The id block runs once after a load. The second id is resolved only when the first one
        /// was waiting, and resetting both to -1 stops repeat lookups. It also clears isNew, so the
        /// loaded points are not reseeded from the picks.
        /// </summary>
        protected override void Refresh() {
            if (firstArmId != -1 && Layer != null) {
                SetArm(Layer.FindItemById(firstArmId, true), firstPick);
                if (secondArmId != -1)
                    SetArm(Layer.FindItemById(secondArmId, true), secondPick);
                firstArmId = -1;
                secondArmId = -1;
                isNew = false;
                fontDirty = true;
            }
            // Subscribes only when no group is listed, which is the state after loading or after
            // Dispose.
            if (subscribedGroups.Count == 0) {
                Subscribe(firstArm);
                Subscribe(secondArm);
            }
            Rebuild(isNew);
            // isNew stays true while only one arm is set, so the first Refresh that has both arms
            // still does the initial seeding.
            if (secondArm != null)
                isNew = false;
            base.Refresh();
        }

        protected override void UpdateLayout() {
            Rebuild(false);
            base.UpdateLayout();
        }

        /// <summary>
        /// The old mesh is removed before the second-arm check. A dimension with one arm therefore
        /// draws nothing, and its bounds are left unchanged.
        /// </summary>
        private void Rebuild(bool initial) {
            Context.RemoveMesh(Layers);
            if (secondArm == null)
                return;
            BuildGeometry(initial);
            ComputeBounds();
        }

        /// <summary>
        /// Fills the mesh, the arc and the arrows from the current fields. When initial is true it
        /// first seeds the points from the picks, chooses the vertex, shrinks the extension lines
        /// to the points, and places the text at the midpoint.
        /// </summary>
        private void BuildGeometry(bool initial) {
            arrowPolygons.Clear();
            if (initial) {
                firstArm.IsHidden = true;
                firstPoint = firstPick;
                secondArm.IsHidden = true;
                secondPoint = secondPick;
                firstArm.IsHidden = false;
                secondArm.IsHidden = false;
                firstLine = new Line2(firstArm.Points[0], firstArm.Points[1]);
                secondLine = new Line2(secondArm.Points[0], secondArm.Points[1]);
                // If one arm is linked to the other through Anchor, the linked arm's Points[1]
                // becomes the vertex; if through Parent, its Points[0] does. Example: when
                // secondArm.Parent is firstArm, center is secondArm.Points[0]. With no link, the
                // lines are intersected.
                if (secondArm.Anchor == firstArm)
                    center = secondArm.Points[1];
                else if (secondArm.Parent == firstArm)
                    center = secondArm.Points[0];
                else if (firstArm.Anchor == secondArm)
                    center = firstArm.Points[1];
                else if (firstArm.Parent == secondArm)
                    center = firstArm.Points[0];
                else
                    center = firstLine.IntersectWith(secondLine);
                firstExtensionEnd = firstPoint;
                firstExtensionStart = firstPoint;
                secondExtensionEnd = secondPoint;
                secondExtensionStart = secondPoint;
                // The text angle is 0 unless both picks share an X, in which case it is 180.
                if (firstPoint.X != secondPoint.X)
                    textAngle = 0d;
                else
                    textAngle = 180d;
                textPosition = VectorMath.Midpoint(firstPoint, secondPoint);
            }
            // Capacity of 10 vertices: two extension segments of 2 vertices each plus two arrows
            // of 3 vertices each.
            Layers = Context.CreatePointMesh(10, Context.Context.GetVertexFormat(), false);
            // BuildArc must run before the arrows, because it sets firstArrowTip and
            // secondArrowTip.
            BuildArc(firstPoint, secondPoint);
            // Refresh2 draws two lines from offset 0 and two triangles from offset 4, so the
            // segments are written before the arrows.
            Context.SetVertexData<ColoredVertex>(Layers, CreateSegments(firstExtensionStart, firstExtensionEnd));
            Context.SetVertexData<ColoredVertex>(Layers, CreateSegments(secondExtensionStart, secondExtensionEnd));
            AppInfo.BeginFormatting();
            // A new item has a measuredAngle of 0 until a drag sets it, so its first auto text is
            // 0 in the chosen format.
            if (autoText)
                text = measuredAngle.ToString(format);
            if (initial) {
                // An initial build always replaces the format with a fixed one and rewrites the
                // text, even when autoText is false.
                format = StringDecoder.DecodeString3(1540053502);
                text = measuredAngle.ToString(format);
                textPosition = VectorMath.Midpoint(firstPoint, secondPoint);
            }
            AppInfo.EndFormatting();
            // Each arrow's tip is on a dimension point and its base faces the arc sample that
            // BuildArc chose.
            Context.SetVertexData<ColoredVertex>(Layers, CreateArrow(firstPoint, firstArrowTip));
            Context.SetVertexData<ColoredVertex>(Layers, CreateArrow(secondPoint, secondArrowTip));
        }

        /// <summary>
        /// Places the text box in document space and sets Bounds from the dimension points, the
        /// text position and the arc samples. The text box is textBounds scaled by 1/Zoom, centred
        /// horizontally on the anchor, and rotated by -textAngle. The anchor is one DefaultScale *
        /// Unit from textPosition, on the -90 side, or on the +90 side when mirrorText is set.
        /// </summary>
        protected override void ComputeBounds() {
            Point3D anchor = VectorMath.Polar(textPosition, textAngle - 90d, DefaultScale * Tolerances.Unit);
            Matrix transform = Matrix.Identity;
            textScreenBounds = textBounds;
            textScreenBounds.Scale(1d / Zoom, 1d / Zoom);
            transform.Translate(-textScreenBounds.Width / 2d, 0d);
            if (mirrorText) {
                transform.Translate(0d, -textScreenBounds.Height);
                anchor = VectorMath.Polar(textPosition, textAngle + 90d, DefaultScale * Tolerances.Unit);
            }
            transform.Rotate(-textAngle);
            transform.Translate(anchor.X, anchor.Y);
            textScreenBounds.Transform(transform);
            // Points serves as a scratch list for the extent scan and is emptied again before the
            // method ends.
            Points.Add(firstPoint);
            Points.Add(secondPoint);
            Points.Add(textPosition);
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            // Example: points (0,0), (10,5) and (4,2) with no arc samples give a box from (0,0)
            // with width 10 and height 5.
            foreach (Point3D point in Points) {
                if (point.X < minX)
                    minX = point.X;
                if (point.X > maxX)
                    maxX = point.X;
                if (point.Y < minY)
                    minY = point.Y;
                if (point.Y > maxY)
                    maxY = point.Y;
            }
            foreach (Point3D point in arcPoints) {
                if (point.X < minX)
                    minX = point.X;
                if (point.X > maxX)
                    maxX = point.X;
                if (point.Y < minY)
                    minY = point.Y;
                if (point.Y > maxY)
                    maxY = point.Y;
            }
            try {
                Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
                // A flat extent, such as all points on one horizontal line, is widened by the
                // camera's pick tolerance, so the item can still be picked.
                if (Bounds.Width == 0d || Bounds.Height == 0d)
                    Bounds.Inflate(Context.Context.GetCamera().PickTolerance(), Context.Context.GetCamera().PickTolerance());
                Bounds.Union(textScreenBounds);
            } catch {
            }
            Points.Clear();
            CachedBounds = Rect.Empty;
            ComputeBounds3();
        }

        /// <summary>
        /// Builds one arrow triangle 3 units long and 2 units wide. It is stored twice: in page
        /// form in arrowPolygons and as mesh vertices. Example with a Unit of 1: tip (0,0) toward
        /// (10,0) gives a base centre of (3,0) and base corners of (3,1) and (3,-1).
        /// </summary>
        private ColoredVertex[] CreateArrow(Point3D tip, Point3D toward) {
            double length = arrowsInside ? 3d * Tolerances.Unit : -3d * Tolerances.Unit;
            double direction = VectorMath.Angle(tip, toward);
            Point3D baseCenter = VectorMath.PointTowards(tip, toward, length);
            XPoint[] polygon = new XPoint[3];
            polygon[0] = ToXPoint(tip);
            polygon[1] = ToXPoint(VectorMath.Polar(baseCenter, direction + 90d, Tolerances.Unit));
            polygon[2] = ToXPoint(VectorMath.Polar(baseCenter, direction - 90d, Tolerances.Unit));
            arrowPolygons.Add(polygon);
            ColoredVertex[] vertices = new ColoredVertex[3];
            vertices[0] = new ColoredVertex(tip, CurrentColor);
            vertices[1] = new ColoredVertex(VectorMath.Polar(baseCenter, direction + 90d, Tolerances.Unit), CurrentColor);
            vertices[2] = new ColoredVertex(VectorMath.Polar(baseCenter, direction - 90d, Tolerances.Unit), CurrentColor);
            return vertices;
        }

        /// <summary>
        /// Virtual so subclasses can change how a straight segment becomes vertices. This version
        /// returns its two ends in CurrentColor.
        /// </summary>
        protected virtual ColoredVertex[] CreateSegments(Point3D start, Point3D end) {
            return new ColoredVertex[2] {
                new ColoredVertex(start, CurrentColor),
                new ColoredVertex(end, CurrentColor)
            };
        }

        /// <summary>
        /// Samples the arc from start around center to end, with the direction set by reversed, and
        /// uploads the samples as a new arc mesh. DrawingItem.DefaultScale, not this class's field,
        /// is passed to ArcPoints.
        /// </summary>
        private void BuildArc(Point3D start, Point3D end) {
            Context.RemoveMesh(arcHandle);
            List<double[]> points = Tolerances.ArcPoints(start.X, start.Y, 0d, center.X, center.Y, end.X, end.Y, 0d, reversed, DrawingItem.DefaultScale);
            ColoredVertex[] vertices = new ColoredVertex[points.Count];
            int index = 0;
            arcPoints.Clear();
            foreach (double[] coordinates in points) {
                Point3D point = new Point3D(coordinates[0], coordinates[1], 0d);
                arcPoints.Add(point);
                vertices[index++] = new ColoredVertex(point, CurrentColor);
            }
            arcHandle = Context.CreatePointMesh(vertices.Length, Context.Context.GetVertexFormat(), true);
            Context.SetVertexData<ColoredVertex>(arcHandle, vertices);
            // With more than four samples the tips are the fourth sample from each end; for 20
            // samples, indexes 3 and 16. With four or fewer samples the tips keep their old
            // values.
            if (arcPoints.Count > 4) {
                firstArrowTip = arcPoints[3];
                secondArrowTip = arcPoints[arcPoints.Count - 4];
            }
        }

        /// <summary>
        /// Draws on screen once both arms are known and no arm id is still waiting. The text layer
        /// is rebuilt when the camera zoom has changed, the font is dirty, or no layer exists. The
        /// arc is drawn as a line strip, the extension segments as a line list and the arrows as
        /// triangles.
        /// </summary>
        public override void Refresh2() {
            if (firstArmId != -1 || secondArm == null)
                return;
            if (Zoom != Context.Context.GetCamera().GetZoom() || fontDirty || textLayer == null) {
                Zoom = Context.Context.GetCamera().GetZoom();
                if (textLayer != null)
                    Context.Context.ReleaseTextLayer(textLayer);
                // CreateBrush(Zoom) supplies the default font; otherwise the chosen font is
                // created at textHeight * Zoom pixels.
                if (useDefaultFont)
                    textLayer = CreateBrush(Zoom);
                else
                    textLayer = Context.Context.CreateTextLayer(fontName, textHeight * Zoom, italic, bold);
                ComputeBounds();
                fontDirty = false;
            }
            textLayer.SetIsVisible(false);
            Context.SetIndexRange(arcHandle, Context.Context.GetLineStripType());
            Context.WriteIndexPair(Layers, Context.Context.LineListType(), 0, 2);
            Context.WriteIndexPair(Layers, Context.Context.TriangleListType(), 4, 2);
            if (text == null)
                return;
            // The anchor is projected to screen coordinates, so the text stays the same pixel size
            // at any zoom.
            Point3D anchor = VectorMath.Polar(textPosition, textAngle - 90d, DefaultScale * Tolerances.Unit);
            SlimDX.Vector2 screen = Context.Context.GetCamera().Project(anchor.X, anchor.Y);
            Matrix3D transform = Matrix3D.Identity;
            textBounds = textLayer.MeasureText(text);
            // The transforms are applied in order: the flip turns the text 180 degrees and shifts
            // it by one text height, and the mirror shifts it the other way and moves the anchor
            // to the +90 side. Then the text is rotated by textAngle and moved to the screen
            // anchor. Here the rotation is +textAngle in screen space; ComputeBounds uses
            // -textAngle in document space.
            if (flipText) {
                transform.Rotate(new Quaternion(new Vector3D(0d, 0d, 1d), 180d));
                transform.Translate(new Vector3D(0d, -textBounds.Height, 0d));
            }
            if (mirrorText) {
                transform.Translate(new Vector3D(0d, textBounds.Height, 0d));
                anchor = VectorMath.Polar(textPosition, textAngle + 90d, DefaultScale * Tolerances.Unit);
                screen = Context.Context.GetCamera().Project(anchor.X, anchor.Y);
            }
            transform.Rotate(new Quaternion(new Vector3D(0d, 0d, 1d), textAngle));
            transform.Translate(new Vector3D(screen.X, screen.Y, 0d));
            textLayer.SetTransform(transform);
            // Drawing at -width/2 and -height centres the text over the anchor, with its lower
            // edge on it.
            textLayer.DrawTextCore(text, CurrentColor, -textBounds.Width / 2d, -textBounds.Height);
        }

        /// <summary>
        /// Draws the dimension onto an XGraphics page. Items outside the clip rectangle or without
        /// a first arm are skipped. Lines use a 0.35 mm pen in StrokeColor, and the arrows are
        /// filled with the same colour.
        /// </summary>
        protected override void RenderFallback(XGraphics graphics, double scale, TORVITRO.GraphicsUnit unit, double offset, Rect clip) {
            if (!clip.IntersectsWith(Bounds) || firstArm == null)
                return;
            XPen pen = new XPen(XColor.FromArgb(StrokeColor.A, StrokeColor.R, StrokeColor.G, StrokeColor.B), (double)XUnit.FromMillimeter(0.35));
            graphics.DrawLine(pen, ToPagePoint(firstExtensionStart, unit, offset), ToPagePoint(firstExtensionEnd, unit, offset));
            graphics.DrawLine(pen, ToPagePoint(secondExtensionStart, unit, offset), ToPagePoint(secondExtensionEnd, unit, offset));
            XBrush brush = new XSolidBrush(XColor.FromArgb(StrokeColor.A, StrokeColor.R, StrokeColor.G, StrokeColor.B));
            if (arcPoints.Count > 0) {
                XPoint[] points = new XPoint[arcPoints.Count];
                int index = 0;
                foreach (Point3D point in arcPoints)
                    points[index++] = ToPageCoords(point.X, point.Y, unit, offset);
                // An arc whose first and last page points are equal is drawn as a closed polygon;
                // otherwise it is drawn as an open polyline.
                if (points[0] == points[points.Length - 1])
                    graphics.DrawPolygon(pen, points);
                else
                    graphics.DrawLines(pen, points);
                // Arrows are drawn only when arc samples exist, because this loop sits inside the
                // arc check.
                foreach (XPoint[] arrow in arrowPolygons) {
                    XPoint[] pagePoints = new XPoint[arrow.Length];
                    for (int i = 0; i < pagePoints.Length; i++)
                        pagePoints[i] = ToPageOffset(arrow[i], unit, offset);
                    graphics.DrawPolygon(brush, pagePoints, XFillMode.Winding);
                }
            }
            if (text == null)
                return;
            Point3D anchor = VectorMath.Polar(textPosition, textAngle - 90d, DefaultScale * Tolerances.Unit);
            XPoint location = ToPageCoords(anchor.X, anchor.Y, unit, offset);
            XFont font = null;
            // The default font comes from CreateFont(Zoom). Otherwise the font is built from
            // fontName, with textHeight taken as millimetres and bold and italic added to the
            // style.
            if (useDefaultFont) {
                font = CreateFont(Zoom);
            } else {
                XFontStyleEx style = XFontStyleEx.Regular;
                if (bold)
                    style |= XFontStyleEx.Bold;
                if (italic)
                    style |= XFontStyleEx.Italic;
                font = new XFont(fontName, (double)XUnit.FromMillimeter(textHeight), style);
            }
            XSize size = graphics.MeasureString(text, font);
            // Save and Restore keep the text transforms from reaching anything drawn after this
            // item.
            graphics.Save();
            if (mirrorText) {
                anchor = VectorMath.Polar(textPosition, textAngle + 90d, DefaultScale * Tolerances.Unit);
                location = ToPageCoords(anchor.X, anchor.Y, unit, offset);
            }
            graphics.TranslateTransform(location.X, location.Y);
            graphics.RotateTransform(textAngle);
            if (mirrorText)
                graphics.TranslateTransform(0d, size.Height);
            if (flipText) {
                graphics.TranslateTransform(0d, -size.Height);
                graphics.RotateTransform(180d);
            }
            // The text is centred on the anchor, with the vertical offset being the anchor
            // distance converted to page points.
            graphics.DrawString(text, font, brush, -size.Width / 2d, -base.ToPoints(DefaultScale * Tolerances.Unit, unit));
            graphics.Restore();
        }

        protected override void RenderDecorations(XGraphics graphics, double scale, TORVITRO.GraphicsUnit unit, double offset, Rect clip) {
            RenderFallback(graphics, scale, unit, offset, clip);
        }

        /// <summary>
        /// A point hits when it is inside the text box, within BaseScale of either dimension point,
        /// or near the arc.
        /// </summary>
        public override bool HitTest(Point3D point) {
            if (VectorMath.Contains(textScreenBounds, point))
                return true;
            if (VectorMath.Distance(firstPoint, point) < BaseScale)
                return true;
            if (VectorMath.Distance(secondPoint, point) < BaseScale)
                return true;
            if (arcPoints.Count > 0) {
                Point3D previous = arcPoints[0];
                for (int i = 1; i < arcPoints.Count; i++) {
                    Point3D current = arcPoints[i];
                    if (VectorMath.Distance(current, point) < BaseScale)
                        return true;
                    // Uses the triangle inequality: a point on segment AB has AP + PB equal to AB.
                    // Example: A (0,0), B (10,0) and P (5,0.1) give a sum of about 10.002, a
                    // difference of 0.002, which is a hit when BaseScale / 10 is above that.
                    if (Math.Abs(VectorMath.Distance(previous, current) - (VectorMath.Distance(point, previous) + VectorMath.Distance(point, current))) < BaseScale / 10d)
                        return true;
                    previous = current;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns three grips: the point halfway along the arc at the radius of firstPoint, then
        /// firstPoint, then secondPoint. The index argument is not used.
        /// </summary>
        public override List<Point3D> GetPoints(int index) {
            List<Point3D> points = new List<Point3D>();
            double start = VectorMath.Angle(center, firstPoint);
            double end = VectorMath.Angle(center, secondPoint);
            double middle = 0d;
            if (reversed) {
                // Reversed case: when the start angle is greater, the arc wraps through 0.
                // Example: start 350 and end 30 give a span of 40 and a middle of 370, wrapped to
                // 10.
                if (start < end) {
                    middle = start + (end - start) / 2d;
                } else if (start > end) {
                    double span = 360d - start + end;
                    middle = start + span / 2d;
                    if (middle > 360d)
                        middle -= 360d;
                }
            } else {
                // Non-reversed case, going from end to start. Example: start 30 and end 350 give a
                // span of 40 and a middle of 10. When the two angles are equal, middle stays at 0.
                if (start > end) {
                    middle = end + (start - end) / 2d;
                } else if (start < end) {
                    double span = 360d - end + start;
                    middle = end + span / 2d;
                    if (middle > 360d)
                        middle -= 360d;
                }
            }
            points.Add(VectorMath.Polar(center, middle, VectorMath.Distance(center, firstPoint)));
            points.Add(firstPoint);
            points.Add(secondPoint);
            return points;
        }

        /// <summary>
        /// Clears the drag modes, so the next drag decides again whether it moves the text or the
        /// points.
        /// </summary>
        public override void OnDeselected() {
            textPlaced = false;
            pointsPlaced = false;
            dragStarted = false;
        }

        /// <summary>
        /// Moves the vertex, the text and the extension lines by delta, then re-seats the dimension
        /// points on the arms at the new text radius. The dimension points are not moved directly.
        /// </summary>
        protected override bool CanAddPoint(Point3D delta) {
            center = new Point3D(center.X + delta.X, center.Y + delta.Y, 0d);
            textPosition = new Point3D(textPosition.X + delta.X, textPosition.Y + delta.Y, 0d);
            firstExtensionStart = new Point3D(firstExtensionStart.X + delta.X, firstExtensionStart.Y + delta.Y, 0d);
            firstExtensionEnd = new Point3D(firstExtensionEnd.X + delta.X, firstExtensionEnd.Y + delta.Y, 0d);
            secondExtensionStart = new Point3D(secondExtensionStart.X + delta.X, secondExtensionStart.Y + delta.Y, 0d);
            secondExtensionEnd = new Point3D(secondExtensionEnd.X + delta.X, secondExtensionEnd.Y + delta.Y, 0d);
            OnPointMoved(1, textPosition);
            return true;
        }

        /// <summary>
        /// Runs once the cursor is inside CachedBounds or a drag has already started. In text mode
        /// the text swings around center at its current radius. In points mode the cursor distance
        /// becomes the shared radius for both dimension points.
        /// </summary>
        public override void Offset(Point3D start, Point3D current) {
            if (VectorMath.Contains(CachedBounds, current) || dragStarted) {
                dragStarted = true;
                if (firstArm != null) {
                    // Text mode is chosen when points mode has not begun and either text mode is
                    // already on or the cursor is inside the text box.
                    if (!pointsPlaced && (textPlaced || VectorMath.Contains(textScreenBounds, current))) {
                        double direction = VectorMath.Angle(center, current);
                        double radius = VectorMath.Distance(center, textPosition);
                        textPosition = VectorMath.Polar(center, direction, radius);
                        textAngle = VectorMath.Angle(center, textPosition) + 90d;
                        textPlaced = true;
                    } else {
                        pointsPlaced = true;
                        double distance = VectorMath.Distance(center, current);
                        // Each point is one of two points along its arm's Width direction from
                        // center, one at +distance and one at -distance; the one nearer the cursor
                        // is kept.
                        Point3D candidate = VectorMath.Polar(center, firstArm.Width, distance);
                        Point3D opposite = VectorMath.Polar(center, firstArm.Width, -distance);
                        if (VectorMath.Distance(current, candidate) < VectorMath.Distance(current, opposite))
                            firstPoint = candidate;
                        else
                            firstPoint = opposite;
                        candidate = VectorMath.Polar(center, secondArm.Width, distance);
                        opposite = VectorMath.Polar(center, secondArm.Width, -distance);
                        if (VectorMath.Distance(current, candidate) < VectorMath.Distance(current, opposite))
                            secondPoint = candidate;
                        else
                            secondPoint = opposite;
                        double firstAngle = VectorMath.Angle(center, firstPoint);
                        double secondAngle = VectorMath.Angle(center, secondPoint);
                        double cursorAngle = VectorMath.Angle(center, current);
                        // reversed is false when the cursor lies between the two angles going up
                        // from secondAngle to firstAngle, wrapping past 360. Example: first 90,
                        // second 0, cursor 45 gives false; first 0, second 90, cursor 45 gives
                        // true.
                        if ((firstAngle > secondAngle && firstAngle > cursorAngle && secondAngle < cursorAngle)
                            || (firstAngle < secondAngle && firstAngle > cursorAngle && secondAngle > cursorAngle)
                            || (firstAngle < secondAngle && firstAngle < cursorAngle && secondAngle < cursorAngle))
                            reversed = false;
                        else
                            reversed = true;
                        measuredAngle = GeometryUtils.SignedArcAngle(firstPoint, center, secondPoint, reversed);
                        double textDirection = VectorMath.Angle(center, textPosition);
                        candidate = VectorMath.Polar(center, textDirection, distance);
                        // Tries the text direction, then +90, +180 and +270 degrees, and keeps the
                        // first candidate that lies on the chosen arc. If none does, the +270
                        // candidate is used.
                        if (!Tolerances.IsOnArc(candidate, firstPoint, center, secondPoint, reversed)) {
                            candidate = VectorMath.Polar(center, textDirection + 90d, distance);
                            if (!Tolerances.IsOnArc(candidate, firstPoint, center, secondPoint, reversed)) {
                                candidate = VectorMath.Polar(center, textDirection + 180d, distance);
                                if (!Tolerances.IsOnArc(candidate, firstPoint, center, secondPoint, reversed))
                                    candidate = VectorMath.Polar(center, textDirection + 270d, distance);
                            }
                        }
                        textPosition = candidate;
                        textAngle = VectorMath.Angle(center, textPosition) + 90d;
                        firstExtensionEnd = firstPoint;
                        firstExtensionStart = firstPoint;
                        // Example with a Unit of 1: arm (0,0)-(10,0) and point (-5,0). The nearer
                        // end is Points[0], 5 against 15, and the direction is 180, so the line
                        // runs from (-1.5,0) to (-6.5,0).
                        if (!firstArm.BinaryIO(firstPoint)) {
                            if (VectorMath.Distance(firstArm.Points[0], firstPoint) < VectorMath.Distance(firstArm.Points[1], firstPoint)) {
                                firstExtensionStart = VectorMath.Polar(firstArm.Points[0], VectorMath.Angle(firstArm.Points[1], firstArm.Points[0]), 1.5 * Tolerances.Unit);
                                firstExtensionEnd = VectorMath.Polar(firstPoint, VectorMath.Angle(firstArm.Points[1], firstArm.Points[0]), 1.5 * Tolerances.Unit);
                            } else {
                                firstExtensionStart = VectorMath.Polar(firstArm.Points[1], VectorMath.Angle(firstArm.Points[0], firstArm.Points[1]), 1.5 * Tolerances.Unit);
                                firstExtensionEnd = VectorMath.Polar(firstPoint, VectorMath.Angle(firstArm.Points[0], firstArm.Points[1]), 1.5 * Tolerances.Unit);
                            }
                        }
                        secondExtensionEnd = secondPoint;
                        secondExtensionStart = secondPoint;
                        if (!secondArm.BinaryIO(secondPoint)) {
                            if (VectorMath.Distance(secondArm.Points[0], secondPoint) < VectorMath.Distance(secondArm.Points[1], secondPoint)) {
                                secondExtensionStart = VectorMath.Polar(secondArm.Points[0], VectorMath.Angle(secondArm.Points[1], secondArm.Points[0]), 1.5 * Tolerances.Unit);
                                secondExtensionEnd = VectorMath.Polar(secondPoint, VectorMath.Angle(secondArm.Points[1], secondArm.Points[0]), 1.5 * Tolerances.Unit);
                            } else {
                                secondExtensionStart = VectorMath.Polar(secondArm.Points[1], VectorMath.Angle(secondArm.Points[0], secondArm.Points[1]), 1.5 * Tolerances.Unit);
                                secondExtensionEnd = VectorMath.Polar(secondPoint, VectorMath.Angle(secondArm.Points[0], secondArm.Points[1]), 1.5 * Tolerances.Unit);
                            }
                        }
                    }
                }
            }
            // The test reads the counter before decrementing it, so the first call and every 51st
            // call after it store the point.
            if (dragCounter-- == 0) {
                lastDragPoint = current;
                dragCounter = 50;
            }
            CachedBounds = Rect.Empty;
            ComputeBounds();
            UpdateLayout();
        }

        /// <summary>
        /// Recomputes the vertex from the current arm lines. firstPoint is re-seated at its old
        /// radius on the side nearer its old place, then secondPoint is placed at that same radius
        /// on the second arm. The text and extension lines follow.
        /// </summary>
        private void AlignToFirstArm() {
            firstLine = new Line2(firstArm.Points[0], firstArm.Points[1]);
            secondLine = new Line2(secondArm.Points[0], secondArm.Points[1]);
            center = firstLine.IntersectWith(secondLine);
            Point3D candidate = VectorMath.Polar(center, firstArm.Width, VectorMath.Distance(center, firstPoint));
            Point3D opposite = VectorMath.Polar(center, firstArm.Width, -VectorMath.Distance(center, firstPoint));
            if (VectorMath.Distance(firstPoint, candidate) < VectorMath.Distance(firstPoint, opposite))
                firstPoint = candidate;
            else
                firstPoint = opposite;
            candidate = VectorMath.Polar(center, secondArm.Width, VectorMath.Distance(center, firstPoint));
            opposite = VectorMath.Polar(center, secondArm.Width, -VectorMath.Distance(center, firstPoint));
            if (VectorMath.Distance(secondPoint, candidate) < VectorMath.Distance(secondPoint, opposite))
                secondPoint = candidate;
            else
                secondPoint = opposite;
            UpdateTextAndExtensions();
        }

        /// <summary>
        /// Re-seats secondPoint first, using the radius of firstPoint, then re-seats firstPoint.
        /// Both points end at one shared radius.
        /// </summary>
        private void AlignToSecondArm() {
            firstLine = new Line2(firstArm.Points[0], firstArm.Points[1]);
            secondLine = new Line2(secondArm.Points[0], secondArm.Points[1]);
            center = firstLine.IntersectWith(secondLine);
            Point3D candidate = VectorMath.Polar(center, secondArm.Width, VectorMath.Distance(center, firstPoint));
            Point3D opposite = VectorMath.Polar(center, secondArm.Width, -VectorMath.Distance(center, firstPoint));
            if (VectorMath.Distance(secondPoint, candidate) < VectorMath.Distance(secondPoint, opposite))
                secondPoint = candidate;
            else
                secondPoint = opposite;
            candidate = VectorMath.Polar(center, firstArm.Width, VectorMath.Distance(center, firstPoint));
            opposite = VectorMath.Polar(center, firstArm.Width, -VectorMath.Distance(center, firstPoint));
            if (VectorMath.Distance(firstPoint, candidate) < VectorMath.Distance(firstPoint, opposite))
                firstPoint = candidate;
            else
                firstPoint = opposite;
            UpdateTextAndExtensions();
        }

        /// <summary>
        /// Re-measures the angle with the current reversed flag, then re-places the text and the
        /// extension lines the same way a points drag does, with the radius taken from firstPoint.
        /// </summary>
        private void UpdateTextAndExtensions() {
            double radius = VectorMath.Distance(center, firstPoint);
            measuredAngle = GeometryUtils.SignedArcAngle(firstPoint, center, secondPoint, reversed);
            double textDirection = VectorMath.Angle(center, textPosition);
            Point3D candidate = VectorMath.Polar(center, textDirection, radius);
            if (!Tolerances.IsOnArc(candidate, firstPoint, center, secondPoint, reversed)) {
                candidate = VectorMath.Polar(center, textDirection + 90d, radius);
                if (!Tolerances.IsOnArc(candidate, firstPoint, center, secondPoint, reversed)) {
                    candidate = VectorMath.Polar(center, textDirection + 180d, radius);
                    if (!Tolerances.IsOnArc(candidate, firstPoint, center, secondPoint, reversed))
                        candidate = VectorMath.Polar(center, textDirection + 270d, radius);
                }
            }
            textPosition = candidate;
            textAngle = VectorMath.Angle(center, textPosition) + 90d;
            firstExtensionEnd = firstPoint;
            firstExtensionStart = firstPoint;
            if (!firstArm.BinaryIO(firstPoint)) {
                if (VectorMath.Distance(firstArm.Points[0], firstPoint) < VectorMath.Distance(firstArm.Points[1], firstPoint)) {
                    firstExtensionStart = VectorMath.Polar(firstArm.Points[0], VectorMath.Angle(firstArm.Points[1], firstArm.Points[0]), 1.5 * Tolerances.Unit);
                    firstExtensionEnd = VectorMath.Polar(firstPoint, VectorMath.Angle(firstArm.Points[1], firstArm.Points[0]), 1.5 * Tolerances.Unit);
                } else {
                    firstExtensionStart = VectorMath.Polar(firstArm.Points[1], VectorMath.Angle(firstArm.Points[0], firstArm.Points[1]), 1.5 * Tolerances.Unit);
                    firstExtensionEnd = VectorMath.Polar(firstPoint, VectorMath.Angle(firstArm.Points[0], firstArm.Points[1]), 1.5 * Tolerances.Unit);
                }
            }
            secondExtensionEnd = secondPoint;
            secondExtensionStart = secondPoint;
            if (!secondArm.BinaryIO(secondPoint)) {
                if (VectorMath.Distance(secondArm.Points[0], secondPoint) < VectorMath.Distance(secondArm.Points[1], secondPoint)) {
                    secondExtensionStart = VectorMath.Polar(secondArm.Points[0], VectorMath.Angle(secondArm.Points[1], secondArm.Points[0]), 1.5 * Tolerances.Unit);
                    secondExtensionEnd = VectorMath.Polar(secondPoint, VectorMath.Angle(secondArm.Points[1], secondArm.Points[0]), 1.5 * Tolerances.Unit);
                } else {
                    secondExtensionStart = VectorMath.Polar(secondArm.Points[1], VectorMath.Angle(secondArm.Points[0], secondArm.Points[1]), 1.5 * Tolerances.Unit);
                    secondExtensionEnd = VectorMath.Polar(secondPoint, VectorMath.Angle(secondArm.Points[0], secondArm.Points[1]), 1.5 * Tolerances.Unit);
                }
            }
        }

        /// <summary>
        /// Index 0 swings the text around center at its current radius. Index 1 re-seats the points
        /// at the distance from center to the given point and updates the arc choice, the angle,
        /// the text and the extension lines. Other indexes only advance the counter. Without a
        /// second arm the method returns before the base call.
        /// </summary>
        protected override void OnPointMoved(int index, Point3D point) {
            if (secondArm == null)
                return;
            if (index == 0) {
                double direction = VectorMath.Angle(center, point);
                double radius = VectorMath.Distance(center, textPosition);
                textPosition = VectorMath.Polar(center, direction, radius);
                textAngle = VectorMath.Angle(center, textPosition) + 90d;
            } else if (index == 1) {
                double distance = VectorMath.Distance(center, point);
                Point3D candidate = VectorMath.Polar(center, firstArm.Width, distance);
                Point3D opposite = VectorMath.Polar(center, firstArm.Width, -distance);
                if (VectorMath.Distance(point, candidate) < VectorMath.Distance(point, opposite))
                    firstPoint = candidate;
                else
                    firstPoint = opposite;
                candidate = VectorMath.Polar(center, secondArm.Width, distance);
                opposite = VectorMath.Polar(center, secondArm.Width, -distance);
                if (VectorMath.Distance(point, candidate) < VectorMath.Distance(point, opposite))
                    secondPoint = candidate;
                else
                    secondPoint = opposite;
                double firstAngle = VectorMath.Angle(center, firstPoint);
                double secondAngle = VectorMath.Angle(center, secondPoint);
                double cursorAngle = VectorMath.Angle(center, point);
                if ((firstAngle > secondAngle && firstAngle > cursorAngle && secondAngle < cursorAngle)
                    || (firstAngle < secondAngle && firstAngle > cursorAngle && secondAngle > cursorAngle)
                    || (firstAngle < secondAngle && firstAngle < cursorAngle && secondAngle < cursorAngle))
                    reversed = false;
                else
                    reversed = true;
                measuredAngle = GeometryUtils.SignedArcAngle(firstPoint, center, secondPoint, reversed);
                double textDirection = VectorMath.Angle(center, textPosition);
                candidate = VectorMath.Polar(center, textDirection, distance);
                if (!Tolerances.IsOnArc(candidate, firstPoint, center, secondPoint, reversed)) {
                    candidate = VectorMath.Polar(center, textDirection + 90d, distance);
                    if (!Tolerances.IsOnArc(candidate, firstPoint, center, secondPoint, reversed)) {
                        candidate = VectorMath.Polar(center, textDirection + 180d, distance);
                        if (!Tolerances.IsOnArc(candidate, firstPoint, center, secondPoint, reversed))
                            candidate = VectorMath.Polar(center, textDirection + 270d, distance);
                    }
                }
                textPosition = candidate;
                textAngle = VectorMath.Angle(center, textPosition) + 90d;
                firstExtensionEnd = firstPoint;
                firstExtensionStart = firstPoint;
                if (!firstArm.BinaryIO(firstPoint)) {
                    if (VectorMath.Distance(firstArm.Points[0], firstPoint) < VectorMath.Distance(firstArm.Points[1], firstPoint)) {
                        firstExtensionStart = VectorMath.Polar(firstArm.Points[0], VectorMath.Angle(firstArm.Points[1], firstArm.Points[0]), 1.5 * Tolerances.Unit);
                        firstExtensionEnd = VectorMath.Polar(firstPoint, VectorMath.Angle(firstArm.Points[1], firstArm.Points[0]), 1.5 * Tolerances.Unit);
                    } else {
                        firstExtensionStart = VectorMath.Polar(firstArm.Points[1], VectorMath.Angle(firstArm.Points[0], firstArm.Points[1]), 1.5 * Tolerances.Unit);
                        firstExtensionEnd = VectorMath.Polar(firstPoint, VectorMath.Angle(firstArm.Points[0], firstArm.Points[1]), 1.5 * Tolerances.Unit);
                    }
                }
                secondExtensionEnd = secondPoint;
                secondExtensionStart = secondPoint;
                if (!secondArm.BinaryIO(secondPoint)) {
                    if (VectorMath.Distance(secondArm.Points[0], secondPoint) < VectorMath.Distance(secondArm.Points[1], secondPoint)) {
                        secondExtensionStart = VectorMath.Polar(secondArm.Points[0], VectorMath.Angle(secondArm.Points[1], secondArm.Points[0]), 1.5 * Tolerances.Unit);
                        secondExtensionEnd = VectorMath.Polar(secondPoint, VectorMath.Angle(secondArm.Points[1], secondArm.Points[0]), 1.5 * Tolerances.Unit);
                    } else {
                        secondExtensionStart = VectorMath.Polar(secondArm.Points[1], VectorMath.Angle(secondArm.Points[0], secondArm.Points[1]), 1.5 * Tolerances.Unit);
                        secondExtensionEnd = VectorMath.Polar(secondPoint, VectorMath.Angle(secondArm.Points[0], secondArm.Points[1]), 1.5 * Tolerances.Unit);
                    }
                }
            }
            if (dragCounter-- == 0) {
                lastDragPoint = point;
                dragCounter = 50;
            }
            base.OnPointMoved(index, point);
        }

        /// <summary>
        /// Eleven properties share the indexes 0 to 10 of GetName, GetValue and TryUpdate.
        /// </summary>
        public override int GetCount() {
            return 11;
        }

        /// <summary>
        /// Indexes outside 0 to 10 return null, as GetValue does.
        /// </summary>
        public override string GetName(int index) {
            switch (index) {
                case 0:
                    return Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998846));
                case 1:
                    return Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053503));
                case 2:
                    return Localizer.Creator.Translate(StringDecoder.ResolveString(1017064579));
                case 3:
                    return Localizer.Creator.Translate(StringDecoder.DecodeString6(224054241));
                case 4:
                    return Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432692));
                case 5:
                    return Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998845));
                case 6:
                    return Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053496));
                case 7:
                    return Localizer.Creator.Translate(StringDecoder.ResolveString(1017064578));
                case 8:
                    return Localizer.Creator.Translate(StringDecoder.DecodeString6(224054240));
                case 9:
                    return Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432695));
                case 10:
                    return Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998844));
            }
            return null;
        }

        public override object GetValue(int index) {
            switch (index) {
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
                    return mirrorText;
                case 6:
                    return useDefaultFont;
                case 7: {
                        // Slot 0 is left null during filling. Sort places null before every
                        // string, so after the copy back slot 0 is still free, and the current
                        // font name is written there.
                        string[] fonts = new string[Fonts.SystemFontFamilies.Count + 1];
                        int position = 1;
                        foreach (FontFamily family in Fonts.SystemFontFamilies)
                            fonts[position++] = family.Source;
                        List<string> sorted = new List<string>(fonts);
                        sorted.Sort();
                        position = 0;
                        foreach (string family in sorted)
                            fonts[position++] = family;
                        fonts[0] = fontName;
                        return fonts;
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
        /// Values are cast directly to the property's type. Indexes 1 and 6 rebuild and return
        /// false without invalidating. The others rebuild, invalidate the context when HasMatrix is
        /// true, and return true; so does an unknown index.
        /// </summary>
        public override bool TryUpdate(int index, object value) {
            switch (index) {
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
                    mirrorText = (bool)value;
                    break;
                case 6:
                    useDefaultFont = (bool)value;
                    fontDirty = true;
                    UpdateLayout();
                    return false;
                case 7:
                    // Expects an array shaped like the one GetValue returns and reads the chosen
                    // font from element 0.
                    if (fontName != (((Array)value).GetValue(0) as string)) {
                        fontName = ((Array)value).GetValue(0) as string;
                        fontDirty = true;
                    }
                    break;
                case 8: {
                        // The absolute value is taken, so -5 becomes 5. A result of 0, or a height
                        // equal to the current one, leaves the font untouched.
                        double height = Math.Abs(ValueConverter2.ToDouble(value, 0d));
                        if (height > 0d && height != textHeight) {
                            textHeight = height;
                            fontDirty = true;
                        }
                        break;
                    }
                case 9:
                    bold = (bool)value;
                    fontDirty = true;
                    break;
                case 10:
                    italic = (bool)value;
                    fontDirty = true;
                    break;
            }
            UpdateLayout();
            if (Context == null)
                return true;
            if (HasMatrix)
                Context.Context.Invalidate();
            return true;
        }

        /// <summary>
        /// Reads one named property. A null or unknown name reads nothing. isNew is cleared in
        /// every case, so a loaded item keeps its saved points. Arms arrive as ids, which Refresh
        /// resolves.
        /// </summary>
        protected override void OnLoadProperty(BinaryReader reader, string name, DrawingDocument document) {
            int key;
            if (name != null) {
                if (propertyKeys == null) {
                    // The capacity matches the 27 keys added below.
                    Dictionary<string, int> keys = new Dictionary<string, int>(27);
                    keys.Add(StringDecoder.Decrypt(957506173), 0);
                    keys.Add(StringDecoder.DecryptString2(687115631), 1);
                    keys.Add(StringDecoder.DecryptString(1890623711), 2);
                    keys.Add(StringDecoder.DecodeString5(1434660413), 3);
                    keys.Add(StringDecoder.DecodeString(540082122), 4);
                    keys.Add(StringDecoder.Decrypt(957506172), 5);
                    keys.Add(StringDecoder.DecryptString2(687115630), 6);
                    keys.Add(StringDecoder.DecryptString(1890623704), 7);
                    keys.Add(StringDecoder.DecodeString5(1434660414), 8);
                    keys.Add(StringDecoder.DecodeString(540082121), 9);
                    keys.Add(StringDecoder.DecodeString4(1467998843), 10);
                    keys.Add(StringDecoder.DecryptString(1890623705), 11);
                    keys.Add(StringDecoder.DecodeString3(1540053497), 12);
                    keys.Add(StringDecoder.Decrypt(957506175), 13);
                    keys.Add(StringDecoder.ResolveString(1017064581), 14);
                    keys.Add(StringDecoder.DecodeString5(1434660415), 15);
                    keys.Add(StringDecoder.DecodeString6(224054175), 16);
                    keys.Add(StringDecoder.DecryptString2(687115617), 17);
                    keys.Add(StringDecoder.DecodeString2(1906432694), 18);
                    keys.Add(StringDecoder.DecodeString(540082120), 19);
                    keys.Add(StringDecoder.DecodeString4(1467998842), 20);
                    keys.Add(StringDecoder.DecryptString(1890623702), 21);
                    keys.Add(StringDecoder.DecodeString3(1540053498), 22);
                    keys.Add(StringDecoder.Decrypt(957506174), 23);
                    keys.Add(StringDecoder.ResolveString(1017064580), 24);
                    keys.Add(StringDecoder.DecodeString5(1434660408), 25);
                    keys.Add(StringDecoder.DecodeString6(224054174), 26);
                    propertyKeys = keys;
                }
                if (propertyKeys.TryGetValue(name, out key)) {
                    switch (key) {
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
                            textPosition = BinaryHelper.ReadPoint(reader);
                            break;
                        case 5:
                            firstArmId = reader.ReadInt32();
                            break;
                        case 6:
                            secondArmId = reader.ReadInt32();
                            break;
                        case 7:
                            firstPick = BinaryHelper.ReadPoint(reader);
                            break;
                        case 8:
                            secondPick = BinaryHelper.ReadPoint(reader);
                            break;
                        case 9:
                            firstPoint = BinaryHelper.ReadPoint(reader);
                            break;
                        case 10:
                            secondPoint = BinaryHelper.ReadPoint(reader);
                            break;
                        case 11:
                            firstExtensionStart = BinaryHelper.ReadPoint(reader);
                            break;
                        case 12:
                            firstExtensionEnd = BinaryHelper.ReadPoint(reader);
                            break;
                        case 13:
                            secondExtensionStart = BinaryHelper.ReadPoint(reader);
                            break;
                        case 14:
                            secondExtensionEnd = BinaryHelper.ReadPoint(reader);
                            break;
                        case 15:
                            firstArrowTip = BinaryHelper.ReadPoint(reader);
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
                            mirrorText = reader.ReadBoolean();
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
                            measuredAngle = reader.ReadDouble();
                            break;
                        case 25:
                            reversed = reader.ReadBoolean();
                            break;
                        case 26:
                            center = BinaryHelper.ReadPoint(reader);
                            break;
                    }
                }
            }
            isNew = false;
        }

        /// <summary>
        /// Writes each field under a name that OnLoadProperty maps back. Arms are saved by ZOrder
        /// only when present, so a missing arm loads as id -1.
        /// </summary>
        protected override void OnSave(BinaryWriter writer) {
            BinaryHelper.WriteBool(writer, StringDecoder.DecryptString(1890623703), arrowsInside);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString4(1467998841), textAngle);
            BinaryHelper.WriteString(writer, StringDecoder.DecodeString(540082103), text);
            BinaryHelper.WriteString(writer, StringDecoder.DecodeString2(1906432689), format);
            BinaryHelper.WritePoint(writer, StringDecoder.DecryptString2(687115616), textPosition);
            if (firstArm != null)
                BinaryHelper.WriteId(writer, StringDecoder.DecodeString3(1540053499), firstArm.ZOrder);
            if (secondArm != null)
                BinaryHelper.WriteId(writer, StringDecoder.DecodeString3(1540053492), secondArm.ZOrder);
            BinaryHelper.WritePoint(writer, StringDecoder.DecodeString6(224054173), firstPick);
            BinaryHelper.WritePoint(writer, StringDecoder.DecodeString5(1434660414), secondPick);
            BinaryHelper.WritePoint(writer, StringDecoder.ResolveString(1017064583), firstPoint);
            BinaryHelper.WritePoint(writer, StringDecoder.Decrypt(957506169), secondPoint);
            BinaryHelper.WritePoint(writer, StringDecoder.DecodeString3(1540053493), firstExtensionStart);
            BinaryHelper.WritePoint(writer, StringDecoder.DecryptString(1890623700), firstExtensionEnd);
            BinaryHelper.WritePoint(writer, StringDecoder.DecodeString4(1467998840), secondExtensionStart);
            BinaryHelper.WritePoint(writer, StringDecoder.DecodeString(540082102), secondExtensionEnd);
            BinaryHelper.WritePoint(writer, StringDecoder.DecodeString2(1906432688), firstArrowTip);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString2(687115619), textHeight);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString6(224054172), autoText);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString5(1434660409), flipText);
            BinaryHelper.WriteBool(writer, StringDecoder.ResolveString(1017064582), mirrorText);
            BinaryHelper.WriteString(writer, StringDecoder.Decrypt(957506168), fontName);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString3(1540053494), bold);
            BinaryHelper.WriteBool(writer, StringDecoder.DecryptString(1890623701), italic);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString4(1467998839), useDefaultFont);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString(540082101), measuredAngle);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString2(1906432691), reversed);
            BinaryHelper.WritePoint(writer, StringDecoder.DecryptString2(687115618), center);
        }

        /// <summary>
        /// Reflects the stored geometry in a mirror line, on this item or on a clone. A reflection
        /// reverses orientation, so reversed is flipped to keep the same arc, and mirrorText flips
        /// to move the text anchor to the other side. The arms themselves are not reflected.
        /// </summary>
        public override DrawingItem Transformed(Line2 mirror, bool inPlace) {
            if (inPlace) {
                for (int i = 0; i < Points.Count; i++)
                    Points[i] = mirror.ReflectPoint(Points[i]);
                firstPoint = mirror.ReflectPoint(firstPoint);
                secondPoint = mirror.ReflectPoint(secondPoint);
                firstExtensionStart = mirror.ReflectPoint(firstExtensionStart);
                firstExtensionEnd = mirror.ReflectPoint(firstExtensionEnd);
                secondExtensionStart = mirror.ReflectPoint(secondExtensionStart);
                secondExtensionEnd = mirror.ReflectPoint(secondExtensionEnd);
                firstArrowTip = mirror.ReflectPoint(firstArrowTip);
                secondArrowTip = mirror.ReflectPoint(secondArrowTip);
                firstPick = mirror.ReflectPoint(firstPick);
                secondPick = mirror.ReflectPoint(secondPick);
                textPosition = mirror.ReflectPoint(textPosition);
                center = mirror.ReflectPoint(center);
                reversed = !reversed;
                mirrorText = !mirrorText;
                OnChanged(EventArgs.Empty);
                return this;
            }
            OnInvalidated();
            // The clone is reset and refilled with the reflected Points. Finish sets its Zoom to
            // 1.
            AngleDimensionItem copy = (AngleDimensionItem)Clone();
            copy.Reset();
            foreach (Point3D point in Points)
                copy.AddPoint(mirror.ReflectPoint(point));
            copy.firstPoint = mirror.ReflectPoint(firstPoint);
            copy.secondPoint = mirror.ReflectPoint(secondPoint);
            copy.firstExtensionStart = mirror.ReflectPoint(firstExtensionStart);
            copy.firstExtensionEnd = mirror.ReflectPoint(firstExtensionEnd);
            copy.secondExtensionStart = mirror.ReflectPoint(secondExtensionStart);
            copy.secondExtensionEnd = mirror.ReflectPoint(secondExtensionEnd);
            copy.firstArrowTip = mirror.ReflectPoint(firstArrowTip);
            copy.secondArrowTip = mirror.ReflectPoint(secondArrowTip);
            copy.firstPick = mirror.ReflectPoint(firstPick);
            copy.secondPick = mirror.ReflectPoint(secondPick);
            copy.textPosition = mirror.ReflectPoint(textPosition);
            copy.center = mirror.ReflectPoint(center);
            copy.reversed = !reversed;
            copy.mirrorText = !mirrorText;
            copy.Finish();
            OnChanged(EventArgs.Empty);
            return copy;
        }

        public void NotifyChanged() {
        }

        public void NotifyRemoved() {
        }

        // The batch slots of IEntityContainer are the class's two notify slots, in their order.
        void IEntityContainer.BeginBatch() {
            this.NotifyChanged();
        }

        void IEntityContainer.EndBatch() {
            this.NotifyRemoved();
        }
    }
}
