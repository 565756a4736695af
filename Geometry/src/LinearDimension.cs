/*
 * Models a dimension annotation in a 2-D drawing: a dimension line with arrowheads, extension
 * lines, a leader from the line's midpoint to the text, and a label that by default shows a
 * measured value. The mode comes from the targets: no targets or two targets give a point-to-point
 * distance, a single circle gives its diameter, and a single line gives an offset copy of that
 * line. Attached targets are cloned into snapshots and their layers are subscribed, so target
 * edits reach OnTargetChanged, which moves the stored points before UpdateLayout calls
 * RebuildGeometry to refill the vertex mesh, text and bounds. Refresh2 draws on screen from fixed
 * vertex ranges and a zoom-scaled text layer, and RenderFallback draws the same geometry through
 * PdfSharp. OnSave and OnLoadProperty persist every field, and Refresh restores target references
 * from their saved ids.
 */
namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using PdfSharp.Drawing;
    
    /// <summary>
    /// Implements IEntityContainer only through the empty BeginEdit/EndEdit bracket; each property
    /// marked new below hides an inherited member and returns one private field of this class.
    /// </summary>
    public class LinearDimension : DrawingItem, IEntityContainer {
        
        /// <summary>
        /// Sign of the arrowhead length in BuildArrow: true gives +3 units, false −3. It is
        /// editable as property 0 and is saved.
        /// </summary>
        private bool arrowsOutside;
        
        /// <summary>
        /// Rotation in degrees for the text, and the reference for the text offset (angle − 90, or
        /// angle + 90 when mirrored). It starts at 315. Point-mode rebuilds set it to 0 or 180,
        /// line-mode rebuilds to the target's corner-to-corner angle, and AlignToCursor to
        /// direction + 90.
        /// </summary>
        private double angle;
        
        /// <summary>
        /// Label drawn on screen and in PDF output; each geometry build overwrites it with the
        /// formatted measurement while autoText is set. A null value suppresses text drawing in
        /// Refresh2 and RenderFallback.
        /// </summary>
        private string text;
        
        /// <summary>
        /// Numeric format string passed to double.ToString when the label is generated; any build
        /// with rebuild set replaces it with a fixed format.
        /// </summary>
        private string format;
        
        /// <summary>
        /// Point on the dimension line that the text is centred on. The edit methods keep it on the
        /// line with Line2.ProjectPoint, and BuildLeader collapses the leader when it sits exactly
        /// at the midpoint.
        /// </summary>
        private Point3D textPosition;
        
        /// <summary>
        /// Zoom-scaled text renderer from the context, used to measure and draw the label;
        /// ComputeBounds does nothing while it is null.
        /// </summary>
        private TextLayer textLayer;
        
        /// <summary>
        /// When true, the label follows the measured value on every geometry build. When false,
        /// user text survives UpdateLayout but not a build with rebuild set.
        /// </summary>
        private bool autoText;
        
        /// <summary>
        /// First attached item. Together with endTarget it selects the mode: a null start target or
        /// two targets mean point-to-point; a start target alone means circle or line mode,
        /// depending on its Transform kind.
        /// </summary>
        private DrawingItem startTarget;
        
        /// <summary>
        /// Second attached item; AttachTarget sets it only when it differs from the start target.
        /// </summary>
        private DrawingItem endTarget;
        
        /// <summary>
        /// Clone of the start target taken on attach and after each handled change; OnTargetChanged
        /// compares it with the live target to tell which points moved.
        /// </summary>
        private DrawingItem startSnapshot;
        
        /// <summary>
        /// Clone of the end target, refreshed together with startSnapshot in the two-target case.
        /// </summary>
        private DrawingItem endSnapshot;
        
        /// <summary>
        /// Layers this item has subscribed to. SubscribeTo uses the list to register handlers once
        /// per layer, so two targets on one layer do not deliver each event twice.
        /// </summary>
        private List<ShapeGroup2> subscribedLayers;
        
        /// <summary>
        /// Ends of the dimension line in model coordinates; every geometry builder, hit test and
        /// renderer reads them.
        /// </summary>
        private Point3D lineStart;
        
        private Point3D lineEnd;
        
        /// <summary>
        /// End of the leader drawn from the dimension line's midpoint toward the text; BuildLeader
        /// computes it.
        /// </summary>
        private Point3D leaderEnd;
        
        /// <summary>
        /// Outer end of the start extension line; drags place it 1.5 units past the dimension line.
        /// </summary>
        private Point3D startExtensionEnd;
        
        private Point3D endExtensionEnd;
        
        /// <summary>
        /// Inner end of the start extension line, kept 1.5 units clear of the anchor when the
        /// dimension line is far enough away.
        /// </summary>
        private Point3D startExtensionBegin;
        
        private Point3D endExtensionBegin;
        
        /// <summary>
        /// Measured point on the start target, or the first input point; BuildPointGeometry snaps
        /// the line end to the nearest handle on rebuild.
        /// </summary>
        private Point3D startAnchor;
        
        private Point3D endAnchor;
        
        /// <summary>
        /// Arrowhead triangles in XPoint form for PDF output. Each Build*Geometry method clears the
        /// list, and BuildArrow appends one triangle per arrow.
        /// </summary>
        private List<XPoint[]> arrowPolygons;
        
        /// <summary>
        /// Font size; multiplied by Zoom for the on-screen text layer and read as millimetres for
        /// the PDF font.
        /// </summary>
        private double fontSize;
        
        /// <summary>
        /// Size of the label measured in Refresh2, used only to centre and lift the drawn text.
        /// </summary>
        private Rect textBounds;
        
        /// <summary>
        /// Label rectangle in model coordinates, computed by ComputeBounds; HitTest and Offset use
        /// it to tell whether the pointer is on the text.
        /// </summary>
        private Rect textRect;
        
        /// <summary>
        /// Set once a drag starts on the text, so the rest of that drag keeps moving the text even
        /// after the pointer leaves it; OnDeselected clears it.
        /// </summary>
        private bool textMoved;
        
        /// <summary>
        /// Passed from Refresh as the rebuild flag; true makes the builders recompute default
        /// geometry from the targets. Cloning, copying and loading clear it so that stored geometry
        /// is kept.
        /// </summary>
        private bool recompute;
        
        /// <summary>
        /// Rotates the label a further 180 degrees; AlignToCursor sets it when the extension
        /// direction is 90.
        /// </summary>
        private bool flipText;
        
        /// <summary>
        /// Toggled by each reflection in Transformed. It moves the text to the other side of the
        /// line (the angle + 90 offset) in bounds, screen and PDF output.
        /// </summary>
        private bool mirrored;
        
        private string fontName;
        
        private bool bold;
        
        private bool italic;
        
        /// <summary>
        /// Chooses CreateBrush and CreateFont over the font built from fontName, fontSize, bold and
        /// italic.
        /// </summary>
        private bool useDefaultFont;
        
        /// <summary>
        /// Forces EnsureTextLayer to recreate the text layer on its next call, even when the zoom
        /// has not changed.
        /// </summary>
        private bool fontDirty;
        
        /// <summary>
        /// Pointer position that AlignToCursor compares against to decide the axis; Offset and
        /// OnPointMoved resample it through dragCounter.
        /// </summary>
        private Point3D lastDragPoint;
        
        /// <summary>
        /// Countdown shared by Offset and OnPointMoved. It starts at 0, so the first call samples
        /// lastDragPoint and sets the counter to 50. The next 50 calls count down to 0, and the
        /// call after that samples again, so every 51st call resamples.
        /// </summary>
        private int dragCounter;
        
        /// <summary>
        /// Holds the horizontal flag from the last AlignToCursor call. When a new call disagrees,
        /// the text is recentred; AlignStartAnchor and AlignEndAnchor use it to pick which
        /// coordinate follows the anchor.
        /// </summary>
        private bool vertical;
        
        /// <summary>
        /// Index of the start target's handle nearest startAnchor, from FindNearestIndex on
        /// rebuild. A negative value means no handle was found, and OnTargetChanged's two-target
        /// branch needs both indexes to differ from −1.
        /// </summary>
        private int startHandleIndex;
        
        /// <summary>
        /// Same for the end target.
        /// </summary>
        private int endHandleIndex;
        
        /// <summary>
        /// Target id read from a file; −1 means none. Refresh resolves it into startTarget and
        /// resets it, and Refresh2 draws nothing while it is still set.
        /// </summary>
        private int pendingStartId;
        
        /// <summary>
        /// End-target id from a file, resolved in the same Refresh pass.
        /// </summary>
        private int pendingEndId;
        
        /// <summary>
        /// Latched when a drag starts inside CachedBounds, so the drag continues outside it;
        /// OnDeselected clears it.
        /// </summary>
        private bool dragStarted;
        
        /// <summary>
        /// Multiplier of Tolerances.UnitLength for the gap between the dimension line and the text;
        /// the static constructor sets it to 1.
        /// </summary>
        public static double DefaultScale;
        
        /// <summary>
        /// Map from saved property key to case index in OnLoadProperty, built lazily and shared by
        /// all instances.
        /// </summary>
        private static Dictionary<string, int> propertyKeys;
        
        /// <summary>
        /// Returns the start target. It is null until a target is attached, and for a loaded item
        /// until Refresh resolves its id.
        /// </summary>
        public new DrawingItem NeedsRedraw {
            get {
                return this.startTarget;
            }
        }
        
        /// <summary>
        /// Sets the start target with a fresh snapshot and a layer subscription. Unlike
        /// AttachTarget, it replaces any existing start target, leaves startAnchor unchanged and
        /// ignores null.
        /// </summary>
        public void SetStartTarget(DrawingItem target) {
            if ((target != null)) {
                this.startTarget = target;
                this.startSnapshot = ((DrawingItem)(target.Clone()));
                this.SubscribeTo(target);
            }
        }
        
        /// <summary>
        /// Returns the end target.
        /// </summary>
        public new DrawingItem Name {
            get {
                return this.endTarget;
            }
        }
        
        /// <summary>
        /// Same as SetStartTarget for the end slot; it does not check that the item differs from
        /// the start target.
        /// </summary>
        public void SetEndTarget(DrawingItem target) {
            if ((target != null)) {
                this.endTarget = target;
                this.endSnapshot = ((DrawingItem)(target.Clone()));
                this.SubscribeTo(target);
            }
        }
        
        /// <summary>
        /// This property, the ones after it and StartControl return stored fields unchanged: line
        /// ends, leader end, extension ends, arrow triangles, text, font settings and angle.
        /// </summary>
        public new Point3D Tag {
            get {
                return this.lineStart;
            }
        }
        
        public new Point3D Bounds {
            get {
                return this.lineEnd;
            }
        }
        
        public new Point3D Extent {
            get {
                return this.leaderEnd;
            }
        }
        
        public Point3D StartControl() {
            return this.startExtensionEnd;
        }
        
        public new Point3D Points {
            get {
                return this.endExtensionEnd;
            }
        }
        
        public new Point3D Transform {
            get {
                return this.startExtensionBegin;
            }
        }
        
        public new Point3D Width {
            get {
                return this.endExtensionBegin;
            }
        }
        
        /// <summary>
        /// Returns the live arrow list, which the next geometry build clears and refills.
        /// </summary>
        public new List<XPoint[]> Rotation {
            get {
                return this.arrowPolygons;
            }
        }
        
        public new string Parent {
            get {
                return this.text;
            }
        }
        
        public new string Anchor {
            get {
                return this.fontName;
            }
        }
        
        public new double ParentZOrder {
            get {
                return this.fontSize;
            }
        }
        
        public new bool AnchorZOrder {
            get {
                return this.italic;
            }
        }
        
        public new bool HasChanged {
            get {
                return this.bold;
            }
        }
        
        public new double Layer {
            get {
                return this.angle;
            }
        }
        
        /// <summary>
        /// Creates a point-mode dimension with default settings; recompute starts true, so the
        /// first Refresh builds geometry from the targets or input points.
        /// </summary>
        public LinearDimension(string name, VertexBufferManager document, bool register = true) : 
                base(name, document, register) {
            this.Index = document.Context.NextIndex();
            this.Style = ElementKind.Dimension;
            // A label equal to this fixed default is replaced by a localized generated name that
            // includes the next model number.
            if ((this.Label == StringDecoder.DecodeString2(1906432652))) {
                this.Label = SplineShape.SelectString(Localizer.Creator.GetText(StringDecoder.ResolveString(1017064586)), StringDecoder.ResolveString(1017064589), ModelBase.NextNumber().ToString(), 297, 338);
            }
            this.subscribedLayers = new List<ShapeGroup2>();
            this.arrowsOutside = true;
            // Initial angle of 315 degrees; on rebuild, the circle builder uses it as the
            // direction of the default diameter.
            this.angle = 315;
            this.arrowPolygons = new List<XPoint[]>();
            this.fontSize = 3.5;
            this.format = StringDecoder.DecodeString4(1467998834);
            this.IsClosed = false;
            this.autoText = true;
            this.recompute = true;
            this.useDefaultFont = true;
            this.fontName = StringDecoder.Decrypt(957506160);
            // −1 marks that no target id is waiting for Refresh to resolve it.
            this.pendingStartId = -1;
            this.pendingEndId = -1;
            this.text = StringDecoder.DecodeString2(1906432652);
        }
        
        /// <summary>
        /// Builds a clone that shares the same targets and copies all geometry, so it starts where
        /// the source is and is not rebuilt.
        /// </summary>
        protected override object CreateInstance(bool register = true) {
            LinearDimension copy = new LinearDimension(StringDecoder.DecodeString5(1434660460), this.Context, register);
            copy.arrowsOutside = this.arrowsOutside;
            copy.angle = this.angle;
            copy.text = this.text;
            copy.format = this.format;
            copy.textPosition = VectorMath.Copy(this.textPosition);
            // The copy starts with no targets, so the first call fills its start slot and the
            // second its end slot; both subscribe the copy to the targets' layers. A null target
            // or one without a layer makes the call do nothing.
            copy.AttachTarget(this.startTarget, this.startAnchor);
            copy.AttachTarget(this.endTarget, this.endAnchor);
            // The snapshots are shared by reference with the source and are not cloned again.
            copy.startSnapshot = this.startSnapshot;
            copy.endSnapshot = this.endSnapshot;
            copy.lineStart = VectorMath.Copy(this.lineStart);
            copy.lineEnd = VectorMath.Copy(this.lineEnd);
            copy.leaderEnd = VectorMath.Copy(this.leaderEnd);
            copy.startExtensionEnd = VectorMath.Copy(this.startExtensionEnd);
            copy.endExtensionEnd = VectorMath.Copy(this.endExtensionEnd);
            copy.startExtensionBegin = VectorMath.Copy(this.startExtensionBegin);
            copy.endExtensionBegin = VectorMath.Copy(this.endExtensionBegin);
            // Arrow triangles are appended by reference; the copy's next geometry build clears its
            // list and creates its own.
            copy.arrowPolygons.AddRange(this.arrowPolygons);
            copy.fontSize = this.fontSize;
            copy.textBounds = this.textBounds;
            copy.textRect = this.textRect;
            copy.autoText = this.autoText;
            // Cleared so that the copy's first Refresh keeps the copied points instead of
            // recomputing defaults.
            copy.recompute = false;
            copy.flipText = this.flipText;
            copy.mirrored = this.mirrored;
            copy.startHandleIndex = this.startHandleIndex;
            copy.endHandleIndex = this.endHandleIndex;
            copy.vertical = this.vertical;
            // Assigned again after AttachTarget so the anchors are copied even when AttachTarget
            // returned early.
            copy.startAnchor = this.startAnchor;
            copy.endAnchor = this.endAnchor;
            ((DrawingItem)(copy)).Points.Clear();
            return copy;
        }
        
        /// <summary>
        /// Copies every setting and point of another LinearDimension. Recompute is cleared for the same
        /// reason as in CreateInstance. Arrow polygons are appended to the existing list, not
        /// replacing it.
        /// </summary>
        protected override void CopyExtras(DrawingItem source) {
            if ((source is LinearDimension)) {
                LinearDimension other = (LinearDimension)(source);
                this.arrowsOutside = other.arrowsOutside;
                this.angle = other.angle;
                this.text = other.text;
                this.format = other.format;
                this.textPosition = VectorMath.Copy(other.textPosition);
                // AttachTarget fills the start slot only while it is empty. On an item that
                // already has a start target, the other item's start target therefore goes to the
                // end slot, unless it is the same item.
                this.AttachTarget(other.startTarget, other.startAnchor);
                this.AttachTarget(other.endTarget, other.endAnchor);
                this.startSnapshot = other.startSnapshot;
                this.endSnapshot = other.endSnapshot;
                this.lineStart = VectorMath.Copy(other.lineStart);
                this.lineEnd = VectorMath.Copy(other.lineEnd);
                this.leaderEnd = VectorMath.Copy(other.leaderEnd);
                this.startExtensionEnd = VectorMath.Copy(other.startExtensionEnd);
                this.endExtensionEnd = VectorMath.Copy(other.endExtensionEnd);
                this.startExtensionBegin = VectorMath.Copy(other.startExtensionBegin);
                this.endExtensionBegin = VectorMath.Copy(other.endExtensionBegin);
                this.arrowPolygons.AddRange(other.arrowPolygons);
                this.fontSize = other.fontSize;
                this.textBounds = other.textBounds;
                this.textRect = other.textRect;
                this.autoText = other.autoText;
                this.recompute = false;
                this.flipText = other.flipText;
                this.mirrored = other.mirrored;
                this.startHandleIndex = other.startHandleIndex;
                this.endHandleIndex = other.endHandleIndex;
                this.vertical = other.vertical;
                this.startAnchor = other.startAnchor;
                this.endAnchor = other.endAnchor;
            }
        }
        
        /// <summary>
        /// Drops the text layer reference before the base class disposes the item.
        /// </summary>
        public override void Dispose() {
            this.textLayer = null;
            base.Dispose();
        }
        
        public override VertexBufferManager Document {
            get {
                return base.Document;
            }
            // Creates a hidden text layer from the new document's context before passing the
            // document to the base; value must not be null. The font size is scaled by the current
            // Zoom.
            set {
                this.textLayer = value.Context.CreateTextLayer(this.fontName, (this.fontSize * this.Zoom), this.italic, this.bold);
                this.textLayer.SetIsVisible(false);
                base.Document = value;
            }
        }
        
        /// <summary>
        /// Rebinds to a document: the old text layer is released through the new document's
        /// context, then a hidden one is created with the current font and zoom.
        /// </summary>
        public override void Bind(VertexBufferManager document, BufferManager buffers) {
            base.Bind(document, buffers);
            if ((this.textLayer != null)) {
                document.Context.ReleaseTextLayer(this.textLayer);
            }
            this.textLayer = document.Context.CreateTextLayer(this.fontName, (this.fontSize * this.Zoom), this.italic, this.bold);
            this.textLayer.SetIsVisible(false);
        }
        
        /// <summary>
        /// Returns a fresh registered instance in this item's context, without copying any
        /// settings.
        /// </summary>
        protected override DrawingItem CreateEmpty() {
            return new LinearDimension(StringDecoder.DecryptString2(687115555), this.Context, true);
        }
        
        /// <summary>
        /// Adds a target and its measured point. Null items and items without a layer are ignored.
        /// The first accepted call fills the start slot. Later calls fill the end slot unless the
        /// item is already the start target, and a third call replaces the end target. The item's
        /// layer is subscribed in every accepted case.
        /// </summary>
        public void AttachTarget(DrawingItem target, Point3D anchor) {
            if ((target == null)) {
                return;
            }
            if ((target.Layer == null)) {
                return;
            }
            if ((this.startTarget == null)) {
                this.startTarget = target;
                this.startSnapshot = ((DrawingItem)(this.startTarget.Clone()));
                this.startAnchor = anchor;
            }
            else {
                if ((this.startTarget != target)) {
                    this.endTarget = target;
                    this.endSnapshot = ((DrawingItem)(this.endTarget.Clone()));
                    this.endAnchor = anchor;
                }
            }
            this.SubscribeTo(target);
        }
        
        /// <summary>
        /// Registers the replaced, removing and sorted handlers on the target's layer once; null
        /// targets and targets without a layer are skipped.
        /// </summary>
        private void SubscribeTo(DrawingItem target) {
            if ((target == null)) {
                return;
            }
            ShapeGroup2 layer = target.Layer;
            if ((layer == null)) {
                return;
            }
            if (this.subscribedLayers.Contains(layer)) {
                return;
            }
            this.subscribedLayers.Add(layer);
            layer.AddItemReplacedHandler(new ChangeHandler(this.OnTargetChanged));
            layer.AddItemRemovingHandler(new ChangeHandler(this.OnTargetRemoving));
            layer.AddItemSortedHandler(new ChangeHandler(this.OnTargetsDeleted));
        }
        
        /// <summary>
        /// Removes the three handlers from every subscribed layer. New delegates with the same
        /// target and method compare equal, so the removal finds the registered ones.
        /// </summary>
        private void UnsubscribeAll() {
            foreach (ShapeGroup2 layer in this.subscribedLayers) {
                layer.RemoveItemReplacedHandler(new ChangeHandler(this.OnTargetChanged));
                layer.RemoveItemRemovingHandler(new ChangeHandler(this.OnTargetRemoving));
                layer.RemoveItemSortedHandler(new ChangeHandler(this.OnTargetsDeleted));
            }
        }
        
        /// <summary>
        /// Handler registered through AddItemSortedHandler. If any element in the event is one of
        /// the targets, the dimension detaches from its layers and removes itself from its own
        /// layer.
        /// </summary>
        private void OnTargetsDeleted(object sender, ArcEventArgs e) {
            foreach (DrawingItem item in e.GetElements()) {
                if (((item == this.startTarget) 
                            || (item == this.endTarget))) {
                    this.UnsubscribeAll();
                    if ((base.Layer != null)) {
                        base.Layer.RemoveItem(this);
                    }
                }
            }
        }
        
        /// <summary>
        /// When either target is about to be removed, the dimension unsubscribes and removes itself
        /// from its own layer.
        /// </summary>
        private void OnTargetRemoving(object sender, ArcEventArgs e) {
            if (((this.startTarget == e.GetElement()) 
                        || (this.endTarget == e.GetElement()))) {
                this.UnsubscribeAll();
                if ((base.Layer != null)) {
                    base.Layer.RemoveItem(this);
                }
            }
        }
        
        /// <summary>
        /// Keeps the dimension attached after a target changes. It uses the snapshots or handle
        /// points to decide which parts moved, moves the stored points to match, and then relayouts
        /// without a rebuild.
        /// </summary>
        private void OnTargetChanged(object sender, ArcEventArgs e) {
            // Events about other items on the subscribed layers are ignored.
            if (((e.GetElement() != this.startTarget) 
                        && (e.GetElement() != this.endTarget))) {
                return;
            }
            if ((this.startTarget != null)) {
                // Circle mode. A changed first point means the circle moved, so the line, leader
                // and text shift by the same amount. For a snapshot point (10,10) and a current
                // point (12,15), shift is (−2,−5), and subtracting it moves every point by
                // (+2,+5).
                if ((this.startTarget.Transform == ElementKind.Circle)) {
                    Point3D current = this.startTarget.Points[0];
                    Point3D previous = this.startSnapshot.Points[0];
                    if ((current != previous)) {
                        Point3D shift = new Point3D((previous.X - current.X), (previous.Y - current.Y), 0);
                        this.textPosition = new Point3D((this.textPosition.X - shift.X), (this.textPosition.Y - shift.Y), 0);
                        this.lineStart = new Point3D((this.lineStart.X - shift.X), (this.lineStart.Y - shift.Y), 0);
                        this.lineEnd = new Point3D((this.lineEnd.X - shift.X), (this.lineEnd.Y - shift.Y), 0);
                        this.leaderEnd = new Point3D((this.leaderEnd.X - shift.X), (this.leaderEnd.Y - shift.Y), 0);
                    }
                    else {
                        // The same first point means only the radius changed. The current line is
                        // intersected with the circle, and the crossing closer to lineStart
                        // becomes the new start, which keeps the dimension's direction.
                        Point3D[] crossings = new Line2(this.lineStart, this.lineEnd).IntersectCircle(this.startTarget.Points[0], ((CircleShape)(this.startTarget)).GetRadius());
                        if ((crossings.Length > 0)) {
                            if ((VectorMath.Distance(this.lineStart, crossings[0]) < VectorMath.Distance(this.lineEnd, crossings[0]))) {
                                this.lineStart = crossings[0];
                                this.lineEnd = crossings[1];
                            }
                            else {
                                this.lineStart = crossings[1];
                                this.lineEnd = crossings[0];
                            }
                        }
                    }
                    // Re-snapshot so the next event compares against this state and not the one at
                    // attach time.
                    this.startSnapshot = ((DrawingItem)(this.startTarget.Clone()));
                }
                else {
                    if ((this.startTarget.Transform == ElementKind.Line)) {
                        // Single-line mode: both endpoints are compared with the snapshot.
                        if ((this.endTarget == null)) {
                            LineItem current = ((LineItem)(this.startTarget));
                            LineItem previous = ((LineItem)(this.startSnapshot));
                            bool startMoved = (current.Points[0] != previous.Points[0]);
                            bool endMoved = (current.Points[1] != previous.Points[1]);
                            // Both ends moved, so the line was translated and the dimension
                            // follows the change of its centre. An old centre (5,0) and a new one
                            // (7,3) give shift (−2,−3), so ShiftAll moves all points by (+2,+3).
                            if ((startMoved && endMoved)) {
                                Point3D oldCenter = previous.Center;
                                Point3D newCenter = current.Center;
                                this.ShiftAll(new Point3D((oldCenter.X - newCenter.X), (oldCenter.Y - newCenter.Y), 0));
                            }
                            else {
                                // Only one end moved, so only that side is rebuilt, keeping the
                                // other side's offset from the line.
                                if (startMoved) {
                                    this.AdjustStart();
                                }
                                else {
                                    if (endMoved) {
                                        this.AdjustEnd();
                                    }
                                }
                            }
                            this.startSnapshot = ((DrawingItem)(this.startTarget.Clone()));
                        }
                        else {
                            // Two-target case, reached only when the start target is a line. The
                            // start target and its snapshot are cast to LineItem, so both must be
                            // LineItem instances.
                            LineItem current = ((LineItem)(this.startTarget));
                            LineItem previous = ((LineItem)(this.startSnapshot));
                            // The handle indexes come from BuildPointGeometry; with either at −1,
                            // only the snapshots are refreshed.
                            if (((this.startHandleIndex != -1) 
                                        && (this.endHandleIndex != -1))) {
                                Point3D newStart = this.startTarget.GetHandlePoint(this.startHandleIndex);
                                Point3D newEnd = this.endTarget.GetHandlePoint(this.endHandleIndex);
                                // If both stored anchors differ from the current handle points,
                                // the dimension shifts by the movement of the start line's centre.
                                // Otherwise only the side whose anchor changed is realigned.
                                if (((this.startAnchor != newStart) 
                                            && (this.endAnchor != newEnd))) {
                                    Point3D oldCenter = previous.Center;
                                    Point3D newCenter = current.Center;
                                    this.ShiftAll(new Point3D((oldCenter.X - newCenter.X), (oldCenter.Y - newCenter.Y), 0));
                                }
                                else {
                                    if ((this.startAnchor != newStart)) {
                                        this.AlignStartAnchor();
                                    }
                                    else {
                                        if ((this.endAnchor != newEnd)) {
                                            this.AlignEndAnchor();
                                        }
                                    }
                                }
                                // The stored anchors are updated after the branches above, which
                                // compared against their old values.
                                this.startAnchor = newStart;
                                this.endAnchor = newEnd;
                            }
                            this.startSnapshot = ((DrawingItem)(this.startTarget.Clone()));
                            this.endSnapshot = ((DrawingItem)(this.endTarget.Clone()));
                        }
                    }
                }
            }
            // Every event that concerns a target ends here, including events for start targets of
            // other kinds. The mesh and text are rebuilt from the stored points.
            this.UpdateLayout();
        }
        
        /// <summary>
        /// Moves every drawn point by −shift; callers pass old minus new positions, so the points
        /// follow the target. Anchors are not moved, and Z is set to 0.
        /// </summary>
        private void ShiftAll(Point3D shift) {
            this.textPosition = new Point3D((this.textPosition.X - shift.X), (this.textPosition.Y - shift.Y), 0);
            this.lineStart = new Point3D((this.lineStart.X - shift.X), (this.lineStart.Y - shift.Y), 0);
            this.lineEnd = new Point3D((this.lineEnd.X - shift.X), (this.lineEnd.Y - shift.Y), 0);
            this.leaderEnd = new Point3D((this.leaderEnd.X - shift.X), (this.leaderEnd.Y - shift.Y), 0);
            this.startExtensionEnd = new Point3D((this.startExtensionEnd.X - shift.X), (this.startExtensionEnd.Y - shift.Y), 0);
            this.endExtensionEnd = new Point3D((this.endExtensionEnd.X - shift.X), (this.endExtensionEnd.Y - shift.Y), 0);
            this.startExtensionBegin = new Point3D((this.startExtensionBegin.X - shift.X), (this.startExtensionBegin.Y - shift.Y), 0);
            this.endExtensionBegin = new Point3D((this.endExtensionBegin.X - shift.X), (this.endExtensionBegin.Y - shift.Y), 0);
        }
        
        /// <summary>
        /// Marks the font dirty and relayouts, so EnsureTextLayer builds a new text layer.
        /// </summary>
        public new void IsFrozen() {
            this.fontDirty = true;
            this.UpdateLayout();
        }
        
        /// <summary>
        /// Resets the text zoom to 1 before the base finishes the item. EnsureTextLayer then sees a
        /// zoom change on its next call unless the camera zoom is 1.
        /// </summary>
        public override bool Finish() {
            this.Zoom = 1;
            return base.Finish();
        }
        
        /// <summary>
        /// Completes loading before rebuilding: ids read by OnLoadProperty are turned back into
        /// targets on this item's layer and paired with the loaded anchors.
        /// </summary>
        protected override void Refresh() {
            if (((this.pendingStartId != -1) 
                        && (base.Layer != null))) {
                this.AttachTarget(base.Layer.FindItemById(this.pendingStartId, true), this.startAnchor);
                // The end id is resolved only together with a pending start id.
                if ((this.pendingEndId != -1)) {
                    this.AttachTarget(base.Layer.FindItemById(this.pendingEndId, true), this.endAnchor);
                }
                this.pendingStartId = -1;
                this.pendingEndId = -1;
                // Loaded geometry is kept, and fontDirty forces a text layer built with the loaded
                // font settings.
                this.recompute = false;
                this.fontDirty = true;
            }
            // With no subscriptions yet, both current targets are subscribed; SubscribeTo skips
            // null ones.
            if ((this.subscribedLayers.Count == 0)) {
                this.SubscribeTo(this.startTarget);
                this.SubscribeTo(this.endTarget);
            }
            // recompute is cleared only by cloning, copying and loading, so for any other item
            // each Refresh recomputes the default geometry from the targets or input points.
            this.RebuildGeometry(this.recompute);
            base.Refresh();
        }
        
        /// <summary>
        /// Relayout without a rebuild: the stored points are kept, and only the mesh, the generated
        /// text and the bounds are refreshed.
        /// </summary>
        protected override void UpdateLayout() {
            this.RebuildGeometry(false);
            base.UpdateLayout();
        }
        
        /// <summary>
        /// Removes the previous mesh first, since each builder creates a new one, and then picks a
        /// builder from the targets.
        /// </summary>
        private void RebuildGeometry(bool rebuild) {
            this.Context.RemoveMesh(this.Layers);
            this.EnsureTextLayer();
            // Point mode covers both the no-target and the two-target case. With only a start
            // target of a kind other than circle or line, no builder runs and only the bounds are
            // updated.
            if (((this.startTarget == null) 
                        || (this.endTarget != null))) {
                this.BuildPointGeometry(rebuild);
            }
            else {
                if ((this.startTarget.Transform == ElementKind.Circle)) {
                    this.BuildRadialGeometry(rebuild);
                }
                else {
                    if ((this.startTarget.Transform == ElementKind.Line)) {
                        this.BuildLineGeometry(rebuild);
                    }
                }
            }
            this.ComputeBounds();
        }
        
        /// <summary>
        /// Builds the circle's diameter dimension.
        /// </summary>
        private void BuildRadialGeometry(bool rebuild) {
            this.arrowPolygons.Clear();
            CircleShape circle = ((CircleShape)(this.startTarget));
            if (rebuild) {
                // On rebuild, the diameter runs through the centre at the current angle; the
                // negated radius puts lineEnd on the opposite side of the centre.
                this.lineStart = VectorMath.PolarPoint(circle.GetCenter(), this.angle, circle.GetRadius());
                this.lineEnd = VectorMath.PolarPoint(circle.GetCenter(), this.angle, (-1 
                            * circle.GetRadius()));
            }
            // Capacity 10 matches the vertices added below: 0–1 the diameter, 2–4 and 5–7 the
            // arrows, 8–9 the leader. Refresh2 draws one line from 0, two triangles from 2 and one
            // line from 8, so these calls must stay in this order.
            this.Layers = this.Context.CreatePointMesh(10, this.Context.Context.VertexFormat, false);
            this.Context.SetVertexData<ColoredVertex>(this.Layers, new ColoredVertex[] {
                    new ColoredVertex(this.lineStart, this.CurrentColor),
                    new ColoredVertex(this.lineEnd, this.CurrentColor)});
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildArrow(this.lineStart, this.lineEnd));
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildArrow(this.lineEnd, this.lineStart));
            // The label is the diameter, twice the radius: a radius of 5 gives 10, formatted with
            // format.
            if (this.autoText) {
                this.text = (circle.GetRadius() * 2).ToString(this.format);
            }
            // A rebuild also resets format to a fixed format, sets the text whatever autoText
            // says, and centres the text on the line.
            if (rebuild) {
                this.format = StringDecoder.DecodeString5(1434660400);
                this.text = (circle.GetRadius() * 2).ToString(this.format);
                this.textPosition = VectorMath.Midpoint(this.lineStart, this.lineEnd);
            }
            // The leader is added last because BuildLeader recomputes bounds from the text
            // position set above.
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildLeader(this.lineEnd, this.lineStart));
        }
        
        /// <summary>
        /// Builds the dimension for a single line target.
        /// </summary>
        private void BuildLineGeometry(bool rebuild) {
            this.arrowPolygons.Clear();
            LineItem line = ((LineItem)(this.startTarget));
            // On rebuild, the dimension line and both extension lines all lie on the target's
            // corners, so the extensions have zero length until the dimension is dragged away.
            if (rebuild) {
                this.lineStart = line.MinCorner;
                this.lineEnd = line.MaxCorner;
                this.startExtensionEnd = line.MinCorner;
                this.endExtensionEnd = line.MaxCorner;
                this.startExtensionBegin = line.MinCorner;
                this.endExtensionBegin = line.MaxCorner;
                this.angle = VectorMath.Angle(this.lineStart, this.lineEnd);
            }
            // Capacity 14: three 2-vertex lines (dimension, start extension, end extension), the
            // 2-vertex leader, then two 3-vertex arrows. Refresh2 draws four lines from index 0
            // and two triangles from index 8, which relies on this order.
            this.Layers = this.Context.CreatePointMesh(14, this.Context.Context.VertexFormat, false);
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildLine(this.lineStart, this.lineEnd));
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildLine(this.startExtensionBegin, this.startExtensionEnd));
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildLine(this.endExtensionBegin, this.endExtensionEnd));
            AppInfo.BeginUpdate();
            if (this.autoText) {
                // The label is the line item's Rotation value, formatted with format.
                this.text = line.Rotation.ToString(this.format);
            }
            // A rebuild resets format and text, as in the circle builder.
            if (rebuild) {
                this.format = StringDecoder.Decrypt(957506162);
                this.text = line.Rotation.ToString(this.format);
                this.textPosition = VectorMath.Midpoint(this.lineStart, this.lineEnd);
            }
            AppInfo.EndUpdate();
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildLeader(this.lineEnd, this.lineStart));
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildArrow(this.lineStart, this.lineEnd));
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildArrow(this.lineEnd, this.lineStart));
        }
        
        /// <summary>
        /// Builds the point-to-point dimension used with no targets or with two targets.
        /// </summary>
        private void BuildPointGeometry(bool rebuild) {
            this.arrowPolygons.Clear();
            if (rebuild) {
                // With a start target, lineStart snaps to the target handle nearest startAnchor,
                // or stays at the anchor when no handle is found. The target is hidden only while
                // the search runs.
                if ((this.startTarget != null)) {
                    this.startTarget.IsHidden = true;
                    this.startHandleIndex = this.startTarget.FindNearestIndex(this.startAnchor);
                    if ((this.startHandleIndex > -1)) {
                        this.lineStart = this.startTarget.GetHandlePoint(this.startHandleIndex);
                    }
                    else {
                        this.lineStart = this.startAnchor;
                    }
                    this.startTarget.IsHidden = false;
                }
                else {
                    // Without a start target, the first input point becomes the anchor; with no
                    // input points, the previous values stay.
                    if ((base.Points.Count > 0)) {
                        this.startAnchor = base.Points.FirstPoint();
                        this.lineStart = this.startAnchor;
                    }
                }
                if ((this.endTarget != null)) {
                    this.endTarget.IsHidden = true;
                    this.endHandleIndex = this.endTarget.FindNearestIndex(this.endAnchor);
                    if ((this.endHandleIndex > -1)) {
                        this.lineEnd = this.endTarget.GetHandlePoint(this.endHandleIndex);
                    }
                    else {
                        this.lineEnd = this.endAnchor;
                    }
                    this.endTarget.IsHidden = false;
                }
                else {
                    // Likewise, the last input point becomes the end anchor.
                    if ((base.Points.Count > 0)) {
                        this.endAnchor = base.Points.LastPoint();
                        this.lineEnd = this.endAnchor;
                    }
                }
                // The extensions collapse onto the line ends until a later drag opens them up.
                this.startExtensionEnd = this.lineStart;
                this.endExtensionEnd = this.lineEnd;
                this.startExtensionBegin = this.lineStart;
                this.endExtensionBegin = this.lineEnd;
                // Equal X values mean a vertical dimension and an angle of 180; any other case
                // gets 0. Ends (2,1) and (2,6) give 180.
                if ((this.lineStart.X == this.lineEnd.X)) {
                    this.angle = 180;
                }
                else {
                    this.angle = 0;
                }
            }
            // Same 14-vertex layout as the line builder, which the shared branch of Refresh2
            // expects.
            this.Layers = this.Context.CreatePointMesh(14, this.Context.Context.VertexFormat, false);
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildLine(this.lineStart, this.lineEnd));
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildLine(this.startExtensionBegin, this.startExtensionEnd));
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildLine(this.endExtensionBegin, this.endExtensionEnd));
            AppInfo.BeginUpdate();
            if (this.autoText) {
                // The label is the straight distance between the line ends: (0,0) to (3,4) gives
                // 5.
                this.text = VectorMath.Distance(this.lineStart, this.lineEnd).ToString(this.format);
            }
            if (rebuild) {
                this.format = StringDecoder.Decrypt(957506162);
                this.text = VectorMath.Distance(this.lineStart, this.lineEnd).ToString(this.format);
                this.textPosition = VectorMath.Midpoint(this.lineStart, this.lineEnd);
            }
            AppInfo.EndUpdate();
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildLeader(this.lineEnd, this.lineStart));
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildArrow(this.lineStart, this.lineEnd));
            this.Context.SetVertexData<ColoredVertex>(this.Layers, this.BuildArrow(this.lineEnd, this.lineStart));
        }
        
        /// <summary>
        /// Computes textRect and Bounds from the current points and text.
        /// </summary>
        protected override void ComputeBounds() {
            if ((this.textLayer == null)) {
                return;
            }
            // The text sits DefaultScale unit lengths off the line, at angle − 90 from
            // textPosition.
            Point3D textAnchor = VectorMath.PolarPoint(this.textPosition, (this.angle - 90), (DefaultScale * Tolerances.UnitLength));
            System.Windows.Media.Matrix placement = System.Windows.Media.Matrix.Identity;
            // The layer is scaled by Zoom, so the measured size is divided by Zoom to get model
            // units: a width of 40 at zoom 2 becomes 20, and the −10 shift centres it on the
            // anchor.
            this.textRect = this.textLayer.MeasureText(this.text);
            this.textRect.Scale((1 / this.Zoom), (1 / this.Zoom));
            placement.Translate((-1 * this.textRect.Width / 2), 0);
            // Mirrored text is shifted by its height and placed on the other side, at angle + 90.
            if (this.mirrored) {
                placement.Translate(0, (-1 * this.textRect.Height));
                textAnchor = VectorMath.PolarPoint(this.textPosition, (this.angle + 90), (DefaultScale * Tolerances.UnitLength));
            }
            placement.Rotate((-1 * this.angle));
            placement.Translate(textAnchor.X, textAnchor.Y);
            this.textRect.Transform(placement);
            // These points bound the drawn lines. Circle mode draws no extension lines, so only
            // the diameter and the text position count; a start-only target of any other kind adds
            // nothing.
            List<Point3D> corners = new List<Point3D>();
            if (((this.startTarget != null) 
                        && (this.endTarget == null))) {
                if ((this.startTarget.Transform == ElementKind.Circle)) {
                    corners.Add(this.lineStart);
                    corners.Add(this.lineEnd);
                    corners.Add(this.textPosition);
                }
                else {
                    if ((this.startTarget.Transform == ElementKind.Line)) {
                        corners.Add(this.lineStart);
                        corners.Add(this.lineEnd);
                        corners.Add(this.startExtensionEnd);
                        corners.Add(this.endExtensionEnd);
                        corners.Add(this.startExtensionBegin);
                        corners.Add(this.endExtensionBegin);
                        corners.Add(this.textPosition);
                    }
                }
            }
            else {
                corners.Add(this.lineStart);
                corners.Add(this.lineEnd);
                corners.Add(this.startExtensionEnd);
                corners.Add(this.endExtensionEnd);
                corners.Add(this.startExtensionBegin);
                corners.Add(this.endExtensionBegin);
                corners.Add(this.textPosition);
            }
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            foreach (Point3D corner in corners) {
                if ((corner.X < minX)) {
                    minX = corner.X;
                }
                if ((corner.X > maxX)) {
                    maxX = corner.X;
                }
                if ((corner.Y < minY)) {
                    minY = corner.Y;
                }
                if ((corner.Y > maxY)) {
                    maxY = corner.Y;
                }
            }
            // With no corners, maxX − minX is negative and the Rect constructor throws; the empty
            // catch leaves the earlier bounds in place.
            try {
                base.Bounds = new Rect(minX, minY, (maxX - minX), (maxY - minY));
                if (((base.Bounds.Width == 0) 
                            || (base.Bounds.Height == 0))) {
                    base.Bounds.Inflate(this.Context.Context.Camera().PickTolerance(), this.Context.Context.Camera().PickTolerance());
                }
                base.Bounds.Union(this.textRect);
            }
            catch (System.Exception) {
            }
            this.CachedBounds = Rect.Empty;
            if (((this.Zoom != this.Context.Context.Camera().GetZoom()) 
                        || (this.CachedBounds.IsEmpty == false))) {
                if ((base.Bounds.IsEmpty == false)) {
                    // The cached rectangle grows on each side by 2 × BaseScale: with BaseScale 1,
                    // bounds (0,0,10,5) become (−2,−2,14,9).
                    double margin = (2 * DrawingItem.BaseScale);
                    this.CachedBounds = new Rect((base.Bounds.X - margin), (base.Bounds.Y - margin), (base.Bounds.Width + (2 * margin)), (base.Bounds.Height + (2 * margin)));
                }
            }
        }
        
        /// <summary>
        /// Returns the leader's two vertices, from leaderEnd to the midpoint of from and to.
        /// </summary>
        private ColoredVertex[] BuildLeader(Point3D from, Point3D to) {
            // Bounds are recomputed first because the endpoint below depends on textRect and
            // Bounds.
            this.ComputeBounds();
            Line2 line = new Line2(from, to);
            // When IsLoaded is set, the loaded leaderEnd is kept for this one build; the flag is
            // cleared below so later builds recompute it.
            if ((this.IsLoaded == false)) {
                // Text exactly at the midpoint collapses the leader to a point.
                if ((this.textPosition == VectorMath.Midpoint(from, to))) {
                    this.leaderEnd = this.textPosition;
                }
                else {
                    // For a mostly horizontal line (|dx| > |dy|), the candidates lie at the text's
                    // left edge, across the top and bottom of the bounds. The one further left is
                    // kept when the text starts left of from, otherwise the one further right.
                    if ((Math.Abs((from.X - to.X)) > Math.Abs((from.Y - to.Y)))) {
                        if ((this.textRect.Left < from.X)) {
                            Point3D upper = line.ProjectXY(this.textRect.Left, base.Bounds.Top);
                            Point3D lower = line.ProjectXY(this.textRect.Left, base.Bounds.Bottom);
                            this.leaderEnd = ((upper.X < lower.X) ? upper : lower);
                        }
                        else {
                            Point3D upper = line.ProjectXY(this.textRect.Left, base.Bounds.Top);
                            Point3D lower = line.ProjectXY(this.textRect.Left, base.Bounds.Bottom);
                            this.leaderEnd = ((upper.X > lower.X) ? upper : lower);
                        }
                    }
                    else {
                        // For a mostly vertical line, the candidates lie at the text's left and
                        // right edges. When textRect.Bottom is greater than from.Y, they are taken
                        // at the bottom of the bounds and the higher Y wins; otherwise at the top,
                        // and the lower Y wins.
                        if ((this.textRect.Bottom > from.Y)) {
                            Point3D left = line.ProjectXY(this.textRect.Left, base.Bounds.Bottom);
                            Point3D right = line.ProjectXY(this.textRect.Right, base.Bounds.Bottom);
                            this.leaderEnd = ((left.Y > right.Y) ? left : right);
                        }
                        else {
                            Point3D left = line.ProjectXY(this.textRect.Left, base.Bounds.Top);
                            Point3D right = line.ProjectXY(this.textRect.Right, base.Bounds.Top);
                            this.leaderEnd = ((left.Y < right.Y) ? left : right);
                        }
                    }
                }
            }
            this.IsLoaded = false;
            return new ColoredVertex[] {
                        new ColoredVertex(this.leaderEnd, this.CurrentColor),
                        new ColoredVertex(VectorMath.Midpoint(from, to), this.CurrentColor)};
        }
        
        /// <summary>
        /// Builds one arrowhead at tip, aimed along the line toward the other end. It returns the
        /// three vertices and records the same triangle in arrowPolygons for PDF output.
        /// </summary>
        private ColoredVertex[] BuildArrow(Point3D tip, Point3D toward) {
            double length;
            // arrowsOutside only flips the sign of the length given to PointAlong.
            if ((this.arrowsOutside == false)) {
                length = -3;
            }
            else {
                length = 3;
            }
            length = (length 
                        * Tolerances.UnitLength);
            double direction = VectorMath.Angle(tip, toward);
            // The base corners lie one UnitLength on either side of the base centre, perpendicular
            // to the line, so the base is 2 units wide.
            Point3D baseCenter = VectorMath.PointAlong(tip, toward, length);
            this.arrowPolygons.Add(new XPoint[] {
                        this.ToXPoint(tip),
                        this.ToXPoint(VectorMath.PolarPoint(baseCenter, (direction + 90), Tolerances.UnitLength)),
                        this.ToXPoint(VectorMath.PolarPoint(baseCenter, (direction - 90), Tolerances.UnitLength))});
            return new ColoredVertex[] {
                        new ColoredVertex(tip, this.CurrentColor),
                        new ColoredVertex(VectorMath.PolarPoint(baseCenter, (direction + 90), Tolerances.UnitLength), this.CurrentColor),
                        new ColoredVertex(VectorMath.PolarPoint(baseCenter, (direction - 90), Tolerances.UnitLength), this.CurrentColor)};
        }
        
        /// <summary>
        /// Two-vertex segment in the current colour; it is virtual, so subclasses can change how
        /// lines are emitted.
        /// </summary>
        protected virtual ColoredVertex[] BuildLine(Point3D from, Point3D to) {
            return new ColoredVertex[] {
                        new ColoredVertex(from, this.CurrentColor),
                        new ColoredVertex(to, this.CurrentColor)};
        }
        
        /// <summary>
        /// Recreates the text layer only when the camera zoom changed, the font is dirty or no
        /// layer exists. The new layer is sized fontSize × zoom, so 3.5 at zoom 2 gives 7; the
        /// default font comes from CreateBrush at the same zoom.
        /// </summary>
        private void EnsureTextLayer() {
            if (((this.Zoom == this.Context.Context.Camera().GetZoom()) 
                        && ((this.fontDirty == false) 
                        && (this.textLayer != null)))) {
                return;
            }
            this.Zoom = this.Context.Context.Camera().GetZoom();
            if ((this.textLayer != null)) {
                this.Context.Context.ReleaseTextLayer(this.textLayer);
            }
            if (this.useDefaultFont) {
                this.textLayer = this.CreateBrush(this.Zoom);
            }
            else {
                this.textLayer = this.Context.Context.CreateTextLayer(this.fontName, (this.fontSize * this.Zoom), this.italic, this.bold);
            }
            // textRect depends on the layer, so bounds are refreshed before the dirty flag is
            // cleared.
            this.ComputeBounds();
            this.fontDirty = false;
        }
        
        /// <summary>
        /// Draws the dimension on screen from the mesh built by RebuildGeometry and from the text
        /// layer.
        /// </summary>
        public override void Refresh2() {
            // Nothing is drawn until Refresh has turned the loaded ids into targets.
            if ((this.pendingStartId != -1)) {
                return;
            }
            this.EnsureTextLayer();
            this.textLayer.SetIsVisible(false);
            if (((this.startTarget != null) 
                        && (this.endTarget == null))) {
                if ((this.startTarget.Transform == ElementKind.Circle)) {
                    // The index ranges match BuildRadialGeometry: the diameter at 0, the arrow
                    // triangles from 2, the leader at 8.
                    this.Context.WriteIndexPair(this.Layers, this.Context.Context.LineListType(), 0, 1);
                    this.Context.WriteIndexPair(this.Layers, this.Context.Context.TriangleListType(), 2, 2);
                    this.Context.WriteIndexPair(this.Layers, this.Context.Context.LineListType(), 8, 1);
                    if ((this.text == null)) {
                        return;
                    }
                    // The text anchor is offset from textPosition at angle − 90 and converted to
                    // screen space. The text is rotated by angle and drawn at (−width/2, −height)
                    // from the anchor.
                    Point3D anchor = VectorMath.PolarPoint(this.textPosition, (this.angle - 90), (DefaultScale * Tolerances.UnitLength));
                    SlimDX.Vector2 screen = this.Context.Context.Camera().ToScreen(anchor.X, anchor.Y);
                    Matrix3D placement = Matrix3D.Identity;
                    placement.Rotate(new Quaternion(new Vector3D(0, 0, 1), this.angle));
                    placement.Translate(new Vector3D(screen.X, screen.Y, 0));
                    this.textBounds = this.textLayer.MeasureText(this.text);
                    this.textLayer.SetTransform(placement);
                    this.textLayer.DrawTextCore(this.text, this.CurrentColor, (-1 
                                * (this.textBounds.Width / 2)), (-1 * this.textBounds.Height));
                    return;
                }
                // Start-only targets other than circles and lines draw nothing.
                if ((this.startTarget.Transform != ElementKind.Line)) {
                    return;
                }
            }
            // Shared layout for line and point mode: four lines (dimension, two extensions,
            // leader) from 0 and two triangles from 8.
            this.Context.WriteIndexPair(this.Layers, this.Context.Context.LineListType(), 0, 4);
            this.Context.WriteIndexPair(this.Layers, this.Context.Context.TriangleListType(), 8, 2);
            if ((this.text == null)) {
                return;
            }
            Point3D position = VectorMath.PolarPoint(this.textPosition, (this.angle - 90), (DefaultScale * Tolerances.UnitLength));
            SlimDX.Vector2 target = this.Context.Context.Camera().ToScreen(position.X, position.Y);
            Matrix3D transform = Matrix3D.Identity;
            this.textBounds = this.textLayer.MeasureText(this.text);
            // Flipped text is turned 180 degrees about its origin and shifted by its height before
            // the rotation by angle.
            if (this.flipText) {
                transform.Rotate(new Quaternion(new Vector3D(0, 0, 1), 180));
                transform.Translate(new Vector3D(0, (-1 * this.textBounds.Height), 0));
            }
            // Mirrored text moves to the angle + 90 side and is shifted by its height.
            if (this.mirrored) {
                transform.Translate(new Vector3D(0, this.textBounds.Height, 0));
                position = VectorMath.PolarPoint(this.textPosition, (this.angle + 90), (DefaultScale * Tolerances.UnitLength));
                target = this.Context.Context.Camera().ToScreen(position.X, position.Y);
            }
            transform.Rotate(new Quaternion(new Vector3D(0, 0, 1), this.angle));
            transform.Translate(new Vector3D(target.X, target.Y, 0));
            this.textLayer.SetTransform(transform);
            this.textLayer.DrawTextCore(this.text, this.CurrentColor, (-1 
                        * (this.textBounds.Width / 2)), (-1 * this.textBounds.Height));
        }
        
        /// <summary>
        /// Draws the dimension through PdfSharp without using the mesh; nothing is drawn when the
        /// clip rectangle misses the bounds.
        /// </summary>
        protected override void RenderFallback(XGraphics graphics, double scale, TORVITRO.GraphicsUnit unit, double factor, Rect clip) {
            if ((clip.IntersectsWith(base.Bounds) == false)) {
                return;
            }
            // Strokes are 0.35 mm wide, in the item's stroke colour.
            XPen pen = new XPen(XColor.FromArgb(this.StrokeColor.A, this.StrokeColor.R, this.StrokeColor.G, this.StrokeColor.B), XUnit.FromMillimeter(0.35).Point);
            graphics.DrawLine(pen, this.ToPagePoint(this.lineStart, unit, factor), this.ToPagePoint(this.lineEnd, unit, factor));
            graphics.DrawLine(pen, this.ToPagePoint(VectorMath.Midpoint(this.lineStart, this.lineEnd), unit, factor), this.ToPagePoint(this.leaderEnd, unit, factor));
            // Extension lines are drawn when there is no start target or the start target is a
            // line; any other start target, such as a circle, gets none.
            if (((this.startTarget == null) 
                        || (this.startTarget.Transform == ElementKind.Line))) {
                graphics.DrawLine(pen, this.ToPagePoint(this.startExtensionEnd, unit, factor), this.ToPagePoint(this.startExtensionBegin, unit, factor));
                graphics.DrawLine(pen, this.ToPagePoint(this.endExtensionEnd, unit, factor), this.ToPagePoint(this.endExtensionBegin, unit, factor));
            }
            XBrush brush = new XSolidBrush(XColor.FromArgb(this.StrokeColor.A, this.StrokeColor.R, this.StrokeColor.G, this.StrokeColor.B));
            // The arrow triangles stored by BuildArrow are converted to page positions and filled.
            foreach (XPoint[] polygon in this.arrowPolygons) {
                XPoint[] pagePoints = new XPoint[polygon.Length];
                for (int i = 0; (i < pagePoints.Length); i++) {
                    pagePoints[i] = this.ToPageOffset(polygon[i], unit, factor);
                }
                graphics.DrawPolygon(brush, pagePoints, XFillMode.Winding);
            }
            if ((this.text == null)) {
                return;
            }
            Point3D position = VectorMath.PolarPoint(this.textPosition, (this.angle - 90), (DefaultScale * Tolerances.UnitLength));
            XPoint origin = this.ToPageCoords(position.X, position.Y, unit, factor);
            XFont font = null;
            // The default font comes from CreateFont; otherwise fontName is used at fontSize
            // millimetres, with bold and italic combined as flags.
            if (this.useDefaultFont) {
                font = this.CreateFont(this.Zoom);
            }
            else {
                XFontStyleEx style = XFontStyleEx.Regular;
                if (this.bold) {
                    style |= XFontStyleEx.Bold;
                }
                if (this.italic) {
                    style |= XFontStyleEx.Italic;
                }
                font = new XFont(this.fontName, XUnit.FromMillimeter(this.fontSize).Point, style);
            }
            XSize size = graphics.MeasureString(this.text, font);
            // Save and Restore bracket the transforms below so they do not affect later drawing.
            graphics.Save();
            if (this.mirrored) {
                position = VectorMath.PolarPoint(this.textPosition, (this.angle + 90), (DefaultScale * Tolerances.UnitLength));
                origin = this.ToPageCoords(position.X, position.Y, unit, factor);
            }
            // The order matters: move to the text anchor, rotate by angle, then apply the mirror
            // and flip shifts in the rotated frame.
            graphics.TranslateTransform(origin.X, origin.Y);
            graphics.RotateTransform(this.angle);
            if (this.mirrored) {
                graphics.TranslateTransform(0, size.Height);
            }
            if (this.flipText) {
                graphics.TranslateTransform(0, (-1 * size.Height));
                graphics.RotateTransform(180);
            }
            // The text is centred horizontally and raised by the same DefaultScale gap, converted
            // to page points.
            graphics.DrawString(this.text, font, brush, (-1 * size.Width / 2), (-1 * this.ToPoints((DefaultScale * Tolerances.UnitLength), unit)));
            graphics.Restore();
        }
        
        /// <summary>
        /// Decorations render exactly what RenderFallback draws.
        /// </summary>
        protected override void RenderDecorations(XGraphics graphics, double scale, TORVITRO.GraphicsUnit unit, double factor, Rect clip) {
            this.RenderFallback(graphics, scale, unit, factor, clip);
        }
        
        /// <summary>
        /// Computes a corner of the label in model space at the unscaled font size. It also
        /// releases the current text layer and clears the field, so the next EnsureTextLayer call
        /// builds a new one.
        /// </summary>
        public new Point3D MaxCorner {
            get {
                Point3D position = default(Point3D);
                Matrix3D transform = Matrix3D.Identity;
                TextLayer layer = null;
                if ((this.textLayer != null)) {
                    this.Context.Context.ReleaseTextLayer(this.textLayer);
                    this.textLayer = null;
                }
                if (this.useDefaultFont) {
                    layer = this.CreateBrush(1);
                }
                else {
                    layer = this.Context.Context.CreateTextLayer(this.fontName, this.fontSize, this.italic, this.bold);
                }
                // Starting from the origin, the point is moved by half the text width and by the
                // gap plus the text height, rotated by angle, and then placed at textPosition.
                Rect measured = layer.MeasureText(this.text);
                transform.Translate(new Vector3D((measured.Width / 2), ((-1 * DefaultScale * Tolerances.UnitLength) 
                                - measured.Height), 0));
                transform.Rotate(new Quaternion(new Vector3D(0, 0, 1), this.angle));
                transform.Translate(new Vector3D(this.textPosition.X, this.textPosition.Y, 0));
                position = Point3D.Multiply(position, transform);
                return position;
            }
        }
        
        /// <summary>
        /// Tests in order: the label rectangle, closeness to either line end, a point on the
        /// dimension line, a point on the leader.
        /// </summary>
        public override bool HitTest(Point3D point) {
            if (VectorMath.Contains(this.textRect, point)) {
                return true;
            }
            // A point within BaseScale of either line end counts as a hit.
            if ((VectorMath.Distance(this.lineStart, point) < DrawingItem.BaseScale)) {
                return true;
            }
            if ((VectorMath.Distance(this.lineEnd, point) < DrawingItem.BaseScale)) {
                return true;
            }
            // P lies on segment AB when AP + PB is nearly AB. For A (0,0), B (10,0) and P (5,0.1),
            // AP + PB ≈ 10.002; the difference of 0.002 is below 0.1 when BaseScale is 1.
            if ((Math.Abs((VectorMath.Distance(this.lineStart, this.lineEnd) 
                            - (VectorMath.Distance(point, this.lineStart) 
                            + VectorMath.Distance(point, this.lineEnd)))) 
                        < (DrawingItem.BaseScale / 10))) {
                return true;
            }
            // The same test for the leader, from leaderEnd to the line's midpoint.
            return (Math.Abs((VectorMath.Distance(this.leaderEnd, VectorMath.Midpoint(this.lineStart, this.lineEnd)) 
                            - (VectorMath.Distance(point, this.leaderEnd) 
                            + VectorMath.Distance(point, VectorMath.Midpoint(this.lineStart, this.lineEnd))))) 
                        < (DrawingItem.BaseScale / 10));
        }
        
        /// <summary>
        /// A single grip at the line's midpoint, whatever the index.
        /// </summary>
        public override List<Point3D> GetPoints(int index) {
            List<Point3D> points = new List<Point3D>();
            points.Add(VectorMath.Midpoint(this.lineStart, this.lineEnd));
            return points;
        }
        
        /// <summary>
        /// Clears the drag state, so the next drag decides afresh whether it grabs the text.
        /// </summary>
        public override void OnDeselected() {
            this.textMoved = false;
            this.dragStarted = false;
        }
        
        /// <summary>
        /// Moves the whole dimension by delta and accepts; anchors and targets stay where they are.
        /// </summary>
        protected override bool CanAddPoint(Point3D delta) {
            this.textPosition = new Point3D((this.textPosition.X + delta.X), (this.textPosition.Y + delta.Y), 0);
            this.lineStart = new Point3D((this.lineStart.X + delta.X), (this.lineStart.Y + delta.Y), 0);
            this.lineEnd = new Point3D((this.lineEnd.X + delta.X), (this.lineEnd.Y + delta.Y), 0);
            this.leaderEnd = new Point3D((this.leaderEnd.X + delta.X), (this.leaderEnd.Y + delta.Y), 0);
            this.startExtensionEnd = new Point3D((this.startExtensionEnd.X + delta.X), (this.startExtensionEnd.Y + delta.Y), 0);
            this.endExtensionEnd = new Point3D((this.endExtensionEnd.X + delta.X), (this.endExtensionEnd.Y + delta.Y), 0);
            this.startExtensionBegin = new Point3D((this.startExtensionBegin.X + delta.X), (this.startExtensionBegin.Y + delta.Y), 0);
            this.endExtensionBegin = new Point3D((this.endExtensionBegin.X + delta.X), (this.endExtensionBegin.Y + delta.Y), 0);
            return true;
        }
        
        /// <summary>
        /// Drag handler. The first call must be inside CachedBounds; after that, dragStarted keeps
        /// the drag going until deselection.
        /// </summary>
        public override void Offset(Point3D start, Point3D current) {
            if ((VectorMath.Contains(this.CachedBounds, current) 
                        || this.dragStarted)) {
                this.dragStarted = true;
                // A drag that once grabbed the text keeps moving the text.
                bool overText = (this.textMoved 
                            || VectorMath.Contains(this.textRect, current));
                // Dimensions without targets realign to the cursor, circle mode rotates the
                // diameter, single-line mode slides the offset, and two-target dimensions with a
                // line start realign to the cursor.
                if ((this.startTarget == null)) {
                    if (overText) {
                        this.MoveText(current);
                    }
                    else {
                        this.AlignToCursor(current, this.startAnchor);
                    }
                }
                else {
                    if ((this.startTarget.Transform == ElementKind.Circle)) {
                        if (overText) {
                            this.MoveText(current);
                        }
                        else {
                            this.PlaceOnCircle(current);
                        }
                    }
                    else {
                        if ((this.startTarget.Transform == ElementKind.Line)) {
                            if (overText) {
                                this.MoveText(current);
                            }
                            else {
                                if ((this.endTarget == null)) {
                                    this.PlaceAlongLine(current);
                                }
                                else {
                                    this.AlignToCursor(current, this.startAnchor);
                                }
                            }
                        }
                    }
                }
            }
            // Resamples the reference point for AlignToCursor every 51st call, as described for
            // dragCounter.
            if ((this.dragCounter-- == 0)) {
                this.lastDragPoint = current;
                this.dragCounter = 50;
            }
            // CachedBounds is cleared and the bounds recomputed, then the mesh is rebuilt from the
            // moved points.
            this.CachedBounds = Rect.Empty;
            this.ComputeBounds();
            this.UpdateLayout();
        }
        
        /// <summary>
        /// Moves the text to the pointer's projection on the dimension line, so it stays on the
        /// line.
        /// </summary>
        private void MoveText(Point3D point) {
            this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(point);
            this.textMoved = true;
        }
        
        /// <summary>
        /// Turns the diameter toward the pointer. angle is the direction from the pointer to the
        /// centre, the line ends sit one radius on either side of the centre, and the text is
        /// projected onto the new line.
        /// </summary>
        private void PlaceOnCircle(Point3D point) {
            CircleShape circle = ((CircleShape)(this.startTarget));
            this.angle = VectorMath.Angle(point, circle.GetCenter());
            this.lineStart = VectorMath.PolarPoint(circle.GetCenter(), this.angle, circle.GetRadius());
            this.lineEnd = VectorMath.PolarPoint(circle.GetCenter(), this.angle, (-1 * circle.GetRadius()));
            this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(this.textPosition);
        }
        
        /// <summary>
        /// Offsets the dimension parallel to the target line through the pointer. The foot of the
        /// perpendicular gives a direction and a distance, which are applied at both corners.
        /// </summary>
        private void PlaceAlongLine(Point3D point) {
            Point3D foot = new Line2(this.startTarget.MinCorner, this.startTarget.MaxCorner).ProjectPoint(point);
            double direction = VectorMath.Angle(foot, point);
            double distance = VectorMath.Distance(foot, point);
            this.lineStart = VectorMath.PolarPoint(this.startTarget.MinCorner, direction, distance);
            this.lineEnd = VectorMath.PolarPoint(this.startTarget.MaxCorner, direction, distance);
            // The extensions end 1.5 units past the dimension line. Their inner ends stay 1.5
            // units off the target when the line is more than that away; otherwise they start at
            // the corners. With UnitLength 1 and distance 4, each extension runs from 1.5 to 5.5.
            this.startExtensionEnd = VectorMath.PolarPoint(this.startTarget.MinCorner, direction, (distance + (1.5 * Tolerances.UnitLength)));
            this.endExtensionEnd = VectorMath.PolarPoint(this.startTarget.MaxCorner, direction, (distance + (1.5 * Tolerances.UnitLength)));
            if ((VectorMath.Distance(this.startTarget.MinCorner, this.lineStart) > (1.5 * Tolerances.UnitLength))) {
                this.startExtensionBegin = VectorMath.PolarPoint(this.startTarget.MinCorner, direction, (1.5 * Tolerances.UnitLength));
                this.endExtensionBegin = VectorMath.PolarPoint(this.startTarget.MaxCorner, direction, (1.5 * Tolerances.UnitLength));
            }
            else {
                this.startExtensionBegin = this.startTarget.MinCorner;
                this.endExtensionBegin = this.startTarget.MaxCorner;
            }
            this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(this.textPosition);
        }
        
        /// <summary>
        /// Places the dimension line through the cursor, keeping the anchors' X or Y, and chooses
        /// which from the pointer's movement since lastDragPoint. clearanceOrigin is used only in
        /// the distance test for the extension gap.
        /// </summary>
        private void AlignToCursor(Point3D cursor, Point3D clearanceOrigin) {
            // A larger vertical movement sets horizontal, which keeps the anchors' X and takes the
            // cursor's Y. With anchors (0,0) and (10,0), last point (5,0) and cursor (5,6),
            // horizontal is true and the line runs from (0,6) to (10,6).
            bool horizontal = (Math.Abs((this.lastDragPoint.Y - cursor.Y)) > Math.Abs((this.lastDragPoint.X - cursor.X)));
            if (horizontal) {
                this.lineStart = new Point3D(this.startAnchor.X, cursor.Y, 0);
                this.lineEnd = new Point3D(this.endAnchor.X, cursor.Y, 0);
            }
            else {
                this.lineStart = new Point3D(cursor.X, this.startAnchor.Y, 0);
                this.lineEnd = new Point3D(cursor.X, this.endAnchor.Y, 0);
            }
            this.flipText = false;
            // Direction of the extensions from anchor to line: 270 when the line's Y is greater
            // than startAnchor's, 90 when it is smaller (with flipped text), and 0 or 180 in the
            // other orientation. The example above gives 270, so angle becomes 360. When the
            // cursor is level with startAnchor, direction stays 0.
            double direction = 0;
            if ((horizontal 
                        && (this.startAnchor.Y < this.lineStart.Y))) {
                direction = 270;
            }
            else {
                if ((horizontal 
                            && (this.startAnchor.Y > this.lineStart.Y))) {
                    direction = 90;
                    this.flipText = true;
                }
                else {
                    if (((horizontal == false) 
                                && (this.startAnchor.X < this.lineStart.X))) {
                        direction = 0;
                    }
                    else {
                        if (((horizontal == false) 
                                    && (this.startAnchor.X > this.lineStart.X))) {
                            direction = 180;
                        }
                    }
                }
            }
            this.startExtensionEnd = VectorMath.PolarPoint(this.lineStart, direction, (1.5 * Tolerances.UnitLength));
            this.endExtensionEnd = VectorMath.PolarPoint(this.lineEnd, direction, (1.5 * Tolerances.UnitLength));
            if ((VectorMath.Distance(clearanceOrigin, this.lineStart) > (1.5 * Tolerances.UnitLength))) {
                this.startExtensionBegin = VectorMath.PolarPoint(this.startAnchor, direction, (1.5 * Tolerances.UnitLength));
                this.endExtensionBegin = VectorMath.PolarPoint(this.endAnchor, direction, (1.5 * Tolerances.UnitLength));
            }
            else {
                this.startExtensionBegin = this.startAnchor;
                this.endExtensionBegin = this.endAnchor;
            }
            this.angle = (direction + 90);
            // When the orientation changes, the text moves to the midpoint and the leader
            // collapses.
            if ((this.vertical != horizontal)) {
                this.textPosition = VectorMath.Midpoint(this.lineStart, this.lineEnd);
                this.leaderEnd = this.textPosition;
            }
            this.vertical = horizontal;
            // The text is then projected onto the new line.
            this.textPosition = new Line2(this.lineStart, this.lineEnd).ProjectPoint(this.textPosition);
        }
        
        /// <summary>
        /// The start corner of the line target moved. lineEnd stays, and lineStart gets the same
        /// offset from the new MinCorner that lineEnd has from MaxCorner, keeping the dimension
        /// parallel at the same distance.
        /// </summary>
        private void AdjustStart() {
            this.angle = VectorMath.Angle(this.startTarget.MinCorner, this.startTarget.MaxCorner);
            double direction = VectorMath.Angle(this.startTarget.MaxCorner, this.lineEnd);
            double distance = VectorMath.Distance(this.lineEnd, this.startTarget.MaxCorner);
            this.lineStart = VectorMath.PolarPoint(this.startTarget.MinCorner, direction, distance);
            this.startExtensionEnd = VectorMath.PolarPoint(this.startTarget.MinCorner, direction, (distance + (1.5 
                            * Tolerances.UnitLength)));
            if ((VectorMath.Distance(this.startTarget.MinCorner, this.lineStart) > (1.5 * Tolerances.UnitLength))) {
                this.startExtensionBegin = VectorMath.PolarPoint(this.startTarget.MinCorner, direction, (1.5 
                                * Tolerances.UnitLength));
            }
            else {
                this.startExtensionBegin = this.startTarget.MinCorner;
            }
            Line2 line = new Line2(this.lineStart, this.lineEnd);
            this.textPosition = line.ProjectPoint(this.textPosition);
        }
        
        /// <summary>
        /// Mirror of AdjustStart for a moved end corner: lineStart's offset from MinCorner is
        /// copied to MaxCorner. The extension gap test uses that same offset length.
        /// </summary>
        private void AdjustEnd() {
            this.angle = VectorMath.Angle(this.startTarget.MinCorner, this.startTarget.MaxCorner);
            double direction = VectorMath.Angle(this.startTarget.MinCorner, this.lineStart);
            double distance = VectorMath.Distance(this.lineStart, this.startTarget.MinCorner);
            this.lineEnd = VectorMath.PolarPoint(this.startTarget.MaxCorner, direction, distance);
            this.endExtensionEnd = VectorMath.PolarPoint(this.startTarget.MaxCorner, direction, (distance + (1.5 
                            * Tolerances.UnitLength)));
            if ((VectorMath.Distance(this.startTarget.MinCorner, this.lineStart) > (1.5 * Tolerances.UnitLength))) {
                this.endExtensionBegin = VectorMath.PolarPoint(this.startTarget.MaxCorner, direction, (1.5 
                                * Tolerances.UnitLength));
            }
            else {
                this.endExtensionBegin = this.startTarget.MaxCorner;
            }
            Line2 line = new Line2(this.lineStart, this.lineEnd);
            this.textPosition = line.ProjectPoint(this.textPosition);
        }
        
        /// <summary>
        /// Realigns after the start target's handle moved, keeping the line's coordinate on the
        /// other axis. direction is angle − 90, which inverts AlignToCursor's angle = direction +
        /// 90: an angle of 360 gives 270.
        /// </summary>
        private void AlignStartAnchor() {
            double direction = (this.angle - 90);
            if ((this.startHandleIndex > -1)) {
                this.startAnchor = this.startTarget.GetHandlePoint(this.startHandleIndex);
            }
            // With the horizontal flag stored, lineStart takes the anchor's X and keeps lineEnd's
            // Y; otherwise it takes the anchor's Y and lineEnd's X.
            if (this.vertical) {
                this.lineStart = new Point3D(this.startAnchor.X, this.lineEnd.Y, 0);
            }
            else {
                this.lineStart = new Point3D(this.lineEnd.X, this.startAnchor.Y, 0);
            }
            this.startExtensionEnd = VectorMath.PolarPoint(this.lineStart, direction, (1.5 * Tolerances.UnitLength));
            if ((VectorMath.Distance(this.startAnchor, this.lineStart) > (1.5 * Tolerances.UnitLength))) {
                this.startExtensionBegin = VectorMath.PolarPoint(this.startAnchor, direction, (1.5 
                                * Tolerances.UnitLength));
            }
            else {
                this.startExtensionBegin = this.startAnchor;
            }
            Line2 line = new Line2(this.lineStart, this.lineEnd);
            this.textPosition = line.ProjectPoint(this.textPosition);
        }
        
        /// <summary>
        /// Same as AlignStartAnchor, for the end side.
        /// </summary>
        private void AlignEndAnchor() {
            double direction = (this.angle - 90);
            if ((this.endHandleIndex > -1)) {
                this.endAnchor = this.endTarget.GetHandlePoint(this.endHandleIndex);
            }
            if (this.vertical) {
                this.lineEnd = new Point3D(this.endAnchor.X, this.lineStart.Y, 0);
            }
            else {
                this.lineEnd = new Point3D(this.lineStart.X, this.endAnchor.Y, 0);
            }
            this.endExtensionEnd = VectorMath.PolarPoint(this.lineEnd, direction, (1.5 * Tolerances.UnitLength));
            if ((VectorMath.Distance(this.endAnchor, this.lineEnd) > (1.5 * Tolerances.UnitLength))) {
                this.endExtensionBegin = VectorMath.PolarPoint(this.endAnchor, direction, (1.5 
                                * Tolerances.UnitLength));
            }
            else {
                this.endExtensionBegin = this.endAnchor;
            }
            Line2 line = new Line2(this.lineStart, this.lineEnd);
            this.textPosition = line.ProjectPoint(this.textPosition);
        }
        
        /// <summary>
        /// Grip edits. Index 0 moves the text along the line. Index 1 repositions the line with the
        /// same per-mode rule as Offset; for two targets with a line start, the extension gap is
        /// measured from the start line's MinCorner.
        /// </summary>
        protected override void OnPointMoved(int index, Point3D point) {
            if ((index == 0)) {
                Line2 line = new Line2(this.lineStart, this.lineEnd);
                this.textPosition = line.ProjectPoint(point);
            }
            else {
                if ((index == 1)) {
                    if ((this.startTarget == null)) {
                        this.AlignToCursor(point, this.startAnchor);
                    }
                    else {
                        if ((this.startTarget.Transform == ElementKind.Circle)) {
                            this.PlaceOnCircle(point);
                        }
                        else {
                            if (((this.startTarget.Transform == ElementKind.Line) 
                                        && (this.endTarget == null))) {
                                this.PlaceAlongLine(point);
                            }
                            else {
                                if ((this.startTarget.Transform == ElementKind.Line)) {
                                    this.AlignToCursor(point, this.startTarget.MinCorner);
                                }
                                else {
                                    Line2 line = new Line2(this.lineStart, this.lineEnd);
                                    this.textPosition = line.ProjectPoint(this.textPosition);
                                }
                            }
                        }
                    }
                }
            }
            // Shares the drag sampling counter with Offset.
            if ((this.dragCounter-- == 0)) {
                this.lastDragPoint = point;
                this.dragCounter = 50;
            }
            base.OnPointMoved(index, point);
        }
        
        /// <summary>
        /// Eleven editable properties; indexes 0–10 refer to the same field in GetName, GetValue
        /// and TryUpdate.
        /// </summary>
        public override int GetCount() {
            return 11;
        }
        
        /// <summary>
        /// Localized display names for the property indexes; any other index gives null.
        /// </summary>
        public override string GetName(int index) {
            switch (index) {
                case 0:
                    return Localizer.Creator.GetText(StringDecoder.DecodeString4(1467998846));
                case 1:
                    return Localizer.Creator.GetText(StringDecoder.DecodeString3(1540053503));
                case 2:
                    return Localizer.Creator.GetText(StringDecoder.ResolveString(1017064579));
                case 3:
                    return Localizer.Creator.GetText(StringDecoder.DecodeString6(224054241));
                case 4:
                    return Localizer.Creator.GetText(StringDecoder.DecodeString2(1906432692));
                case 5:
                    return Localizer.Creator.GetText(StringDecoder.DecodeString4(1467998845));
                case 6:
                    return Localizer.Creator.GetText(StringDecoder.DecodeString3(1540053496));
                case 7:
                    return Localizer.Creator.GetText(StringDecoder.ResolveString(1017064578));
                case 8:
                    return Localizer.Creator.GetText(StringDecoder.DecodeString6(224054240));
                case 9:
                    return Localizer.Creator.GetText(StringDecoder.DecodeString2(1906432695));
                case 10:
                    return Localizer.Creator.GetText(StringDecoder.DecodeString4(1467998844));
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Current value for each property index; any other index gives null.
        /// </summary>
        public override object GetValue(int index) {
            switch (index) {
                case 0:
                    return this.arrowsOutside;
                case 1:
                    return this.autoText;
                case 2:
                    return this.format;
                case 3:
                    return this.text;
                case 4:
                    return this.flipText;
                case 5:
                    return this.mirrored;
                case 6:
                    return this.useDefaultFont;
                case 7:
                    // Builds the font list with the current font first. Slot 0 is left null, the
                    // list is sorted (null sorts first), the sorted names are copied back, and
                    // slot 0 then gets fontName. Families {B, A} with current font C give {C, A,
                    // B}.
                    string[] fonts = new string[(Fonts.SystemFontFamilies.Count + 1)];
                    int position = 1;
                    foreach (FontFamily family in Fonts.SystemFontFamilies) {
                        fonts[position++] = family.Source;
                    }
                    List<string> sorted = new List<string>(fonts);
                    sorted.Sort();
                    position = 0;
                    foreach (string name in sorted) {
                        fonts[position++] = name;
                    }
                    fonts[0] = this.fontName;
                    return fonts;
                case 8:
                    return this.fontSize;
                case 9:
                    return this.bold;
                case 10:
                    return this.italic;
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Applies an edited value. Values are cast directly, so each must have the type GetValue
        /// returns for its index. Most cases relayout, ask the context to redraw when HasMatrix is
        /// set, and return true; indexes 1 and 6 relayout and return false.
        /// </summary>
        public override bool TryUpdate(int index, object value) {
            switch (index) {
                case 0:
                    this.arrowsOutside = ((bool)(value));
                    break;
                case 1:
                    this.autoText = ((bool)(value));
                    this.UpdateLayout();
                    return false;
                case 2:
                    this.format = ((string)(value));
                    break;
                case 3:
                    this.text = ((string)(value));
                    break;
                case 4:
                    this.flipText = ((bool)(value));
                    break;
                case 5:
                    this.mirrored = ((bool)(value));
                    break;
                case 6:
                    this.useDefaultFont = ((bool)(value));
                    this.fontDirty = true;
                    this.UpdateLayout();
                    return false;
                case 7:
                    // The edited value is an array, and its first element is the chosen name,
                    // matching the layout GetValue produces.
                    string selectedFont = (((System.Array)(value)).GetValue(0) as string);
                    if ((this.fontName != selectedFont)) {
                        this.fontName = selectedFont;
                        this.fontDirty = true;
                    }
                    break;
                case 8:
                    // Sizes are taken as absolute values, and zero is ignored: −5 becomes 5.
                    double size = Math.Abs(ValueConverter2.ToDouble(value, 0));
                    if (((size > 0) 
                                && (size != this.fontSize))) {
                        this.fontSize = size;
                        this.fontDirty = true;
                    }
                    break;
                case 9:
                    this.bold = ((bool)(value));
                    this.fontDirty = true;
                    break;
                case 10:
                    this.italic = ((bool)(value));
                    this.fontDirty = true;
                    break;
            }
            // The font changes above set fontDirty, so this layout builds the new text layer.
            this.UpdateLayout();
            if (((this.Context != null) 
                        && this.HasMatrix)) {
                this.Context.Context.Redraw();
            }
            return true;
        }
        
        /// <summary>
        /// Reads one saved property. Keys map to field indexes through propertyKeys; unknown keys
        /// and null keys are skipped.
        /// </summary>
        protected override void OnLoadProperty(BinaryReader reader, string key, DrawingDocument context) {
            if ((key != null)) {
                // The map is built on first use with 27 keys. Each key written by OnSave must map
                // to the matching case here for its value to round-trip.
                if ((LinearDimension.propertyKeys == null)) {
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
                    keys.Add(StringDecoder.DecodeString4(1467998833), 20);
                    keys.Add(StringDecoder.DecryptString(1890623693), 21);
                    keys.Add(StringDecoder.DecodeString3(1540053491), 22);
                    keys.Add(StringDecoder.Decrypt(957506157), 23);
                    keys.Add(StringDecoder.ResolveString(1017064588), 24);
                    keys.Add(StringDecoder.DecodeString5(1434660401), 25);
                    keys.Add(StringDecoder.DecodeString6(224054168), 26);
                    LinearDimension.propertyKeys = keys;
                }
                int propertyIndex;
                if (LinearDimension.propertyKeys.TryGetValue(key, out propertyIndex)) {
                    switch (propertyIndex) {
                        case 0:
                            this.arrowsOutside = reader.ReadBoolean();
                            break;
                        case 1:
                            this.angle = reader.ReadDouble();
                            break;
                        case 2:
                            this.text = reader.ReadString();
                            break;
                        case 3:
                            this.format = reader.ReadString();
                            break;
                        case 4:
                            this.textPosition = BinaryHelper.ReadPoint(reader);
                            break;
                        case 5:
                            // Target ids wait here until Refresh can look them up in the layer.
                            this.pendingStartId = reader.ReadInt32();
                            break;
                        case 6:
                            this.pendingEndId = reader.ReadInt32();
                            break;
                        case 7:
                            this.startAnchor = BinaryHelper.ReadPoint(reader);
                            break;
                        case 8:
                            this.endAnchor = BinaryHelper.ReadPoint(reader);
                            break;
                        case 9:
                            this.lineStart = BinaryHelper.ReadPoint(reader);
                            break;
                        case 10:
                            this.lineEnd = BinaryHelper.ReadPoint(reader);
                            break;
                        case 11:
                            this.leaderEnd = BinaryHelper.ReadPoint(reader);
                            break;
                        case 12:
                            this.startExtensionEnd = BinaryHelper.ReadPoint(reader);
                            break;
                        case 13:
                            this.endExtensionEnd = BinaryHelper.ReadPoint(reader);
                            break;
                        case 14:
                            this.startExtensionBegin = BinaryHelper.ReadPoint(reader);
                            break;
                        case 15:
                            this.endExtensionBegin = BinaryHelper.ReadPoint(reader);
                            break;
                        case 16:
                            this.fontSize = reader.ReadDouble();
                            break;
                        case 17:
                            this.autoText = reader.ReadBoolean();
                            break;
                        case 18:
                            this.flipText = reader.ReadBoolean();
                            break;
                        case 19:
                            this.mirrored = reader.ReadBoolean();
                            break;
                        case 20:
                            this.startHandleIndex = reader.ReadInt32();
                            break;
                        case 21:
                            this.endHandleIndex = reader.ReadInt32();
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
                            this.vertical = reader.ReadBoolean();
                            break;
                        default:
                            break;
                    }
                }
            }
            // Runs after every property, so the loaded geometry is kept on the first Refresh.
            this.recompute = false;
        }
        
        /// <summary>
        /// Writes every persistent field under a key. The target ids are the targets' ZOrder
        /// values, written only when a target is set; after loading, Refresh looks them up with
        /// FindItemById.
        /// </summary>
        protected override void OnSave(BinaryWriter writer) {
            BinaryHelper.WriteBoolean(writer, StringDecoder.DecryptString(1890623703), this.arrowsOutside);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString4(1467998841), this.angle);
            BinaryHelper.WriteString(writer, StringDecoder.DecodeString(540082103), this.text);
            BinaryHelper.WriteString(writer, StringDecoder.DecodeString2(1906432689), this.format);
            BinaryHelper.WritePoint(writer, StringDecoder.DecryptString2(687115616), this.textPosition);
            if ((this.startTarget != null)) {
                BinaryHelper.WriteInteger(writer, StringDecoder.DecodeString3(1540053499), this.startTarget.ZOrder);
            }
            if ((this.endTarget != null)) {
                BinaryHelper.WriteInteger(writer, StringDecoder.DecodeString3(1540053492), this.endTarget.ZOrder);
            }
            BinaryHelper.WritePoint(writer, StringDecoder.DecodeString6(224054173), this.startAnchor);
            BinaryHelper.WritePoint(writer, StringDecoder.DecodeString5(1434660414), this.endAnchor);
            BinaryHelper.WritePoint(writer, StringDecoder.ResolveString(1017064583), this.lineStart);
            BinaryHelper.WritePoint(writer, StringDecoder.Decrypt(957506169), this.lineEnd);
            BinaryHelper.WritePoint(writer, StringDecoder.DecodeString3(1540053493), this.leaderEnd);
            BinaryHelper.WritePoint(writer, StringDecoder.DecryptString(1890623700), this.startExtensionEnd);
            BinaryHelper.WritePoint(writer, StringDecoder.DecodeString4(1467998840), this.endExtensionEnd);
            BinaryHelper.WritePoint(writer, StringDecoder.DecodeString(540082102), this.startExtensionBegin);
            BinaryHelper.WritePoint(writer, StringDecoder.DecodeString2(1906432688), this.endExtensionBegin);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecryptString2(687115619), this.fontSize);
            BinaryHelper.WriteBoolean(writer, StringDecoder.DecodeString6(224054172), this.autoText);
            BinaryHelper.WriteBoolean(writer, StringDecoder.DecodeString5(1434660409), this.flipText);
            BinaryHelper.WriteBoolean(writer, StringDecoder.ResolveString(1017064582), this.mirrored);
            BinaryHelper.WriteInteger(writer, StringDecoder.Decrypt(957506156), this.startHandleIndex);
            BinaryHelper.WriteInteger(writer, StringDecoder.DecodeString3(1540053388), this.endHandleIndex);
            BinaryHelper.WriteString(writer, StringDecoder.DecryptString(1890623690), this.fontName);
            BinaryHelper.WriteBoolean(writer, StringDecoder.DecodeString4(1467998838), this.bold);
            BinaryHelper.WriteBoolean(writer, StringDecoder.DecodeString(540082096), this.italic);
            BinaryHelper.WriteBoolean(writer, StringDecoder.DecodeString2(1906432713), this.useDefaultFont);
            BinaryHelper.WriteBoolean(writer, StringDecoder.DecryptString2(687115640), this.vertical);
        }
        
        /// <summary>
        /// Reflects the dimension across mirror, in place or into a new copy. Anchors and the text
        /// position are reflected too, and mirrored is toggled so the text moves to the other side;
        /// reflecting twice restores the original side.
        /// </summary>
        public override DrawingItem Transformed(Line2 mirror, bool inPlace) {
            if (inPlace) {
                for (int i = 0; (i < base.Points.Count); i++) {
                    base.Points[i] = mirror.ReflectPoint(base.Points[i]);
                }
                this.lineStart = mirror.ReflectPoint(this.lineStart);
                this.lineEnd = mirror.ReflectPoint(this.lineEnd);
                this.leaderEnd = mirror.ReflectPoint(this.leaderEnd);
                this.startExtensionEnd = mirror.ReflectPoint(this.startExtensionEnd);
                this.endExtensionEnd = mirror.ReflectPoint(this.endExtensionEnd);
                this.startExtensionBegin = mirror.ReflectPoint(this.startExtensionBegin);
                this.endExtensionBegin = mirror.ReflectPoint(this.endExtensionBegin);
                this.startAnchor = mirror.ReflectPoint(this.startAnchor);
                this.endAnchor = mirror.ReflectPoint(this.endAnchor);
                this.textPosition = mirror.ReflectPoint(this.textPosition);
                this.mirrored = (this.mirrored == false);
                this.OnChanged(System.EventArgs.Empty);
                return this;
            }
            // Copy path: the clone's base points are reset and replaced by reflected ones, its
            // geometry fields are reflected from this item, and Finish sets its zoom to 1.
            this.OnInvalidated();
            LinearDimension copy = ((LinearDimension)(this.Clone()));
            copy.Reset();
            foreach (Point3D point in base.Points) {
                copy.AddPoint(mirror.ReflectPoint(point));
            }
            copy.lineStart = mirror.ReflectPoint(this.lineStart);
            copy.lineEnd = mirror.ReflectPoint(this.lineEnd);
            copy.leaderEnd = mirror.ReflectPoint(this.leaderEnd);
            copy.startExtensionEnd = mirror.ReflectPoint(this.startExtensionEnd);
            copy.endExtensionEnd = mirror.ReflectPoint(this.endExtensionEnd);
            copy.startExtensionBegin = mirror.ReflectPoint(this.startExtensionBegin);
            copy.endExtensionBegin = mirror.ReflectPoint(this.endExtensionBegin);
            copy.startAnchor = mirror.ReflectPoint(this.startAnchor);
            copy.endAnchor = mirror.ReflectPoint(this.endAnchor);
            copy.textPosition = mirror.ReflectPoint(this.textPosition);
            copy.mirrored = (this.mirrored == false);
            copy.Finish();
            this.OnChanged(System.EventArgs.Empty);
            return copy;
        }
        
        /// <summary>
        /// Has no body, so a batch leaves this item unchanged.
        /// </summary>
        public void BeginEdit() {
        }
        
        public void EndEdit() {
        }
        
        // The batch slots of IEntityContainer are the edit bracket.
        void IEntityContainer.BeginBatch() {
            this.BeginEdit();
        }
        
        void IEntityContainer.EndBatch() {
            this.EndEdit();
        }
        
        /// <summary>
        /// Initializes StringDecoder before any instance is created and sets the text gap
        /// multiplier to 1.
        /// </summary>
        [System.Security.SecuritySafeCriticalAttribute()]
        static LinearDimension() {
            StringDecoder.Initialize();
            LinearDimension.DefaultScale = 1;
        }
    }
}
