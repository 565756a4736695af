/*
 * Angular dimension shape: it links to two line shapes and draws the angle between them as an arc
 * with two arrows, two extension lines and a text label, and keeps that drawing in step with the
 * lines. SetEndpoint (or SetStartSegment/SetEndSegment) links a segment, takes a clone of it as a
 * snapshot and hooks its group's move, modify and resize events. Moves re-fit the arc; a modify or
 * resize removes the dimension. Rebuild fills a 10-vertex line buffer and a separate arc buffer,
 * working from the anchors when needsRecompute is set and from stored points otherwise, and then
 * ComputeBounds runs. UpdateLayout draws the label on screen and DrawFallback draws everything
 * onto an XGraphics page. Dragging through Translate3, OnPointChanged and CanAddPoint moves the
 * label or the arc radius; OnSave and ReadExtra store fields by key, and links are saved as
 * indices that RefreshGeometry resolves later.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.IO;

using PdfSharp.Drawing;

namespace Geometry
{
    /// <summary>
    /// Represents an angle or arc.
    /// </summary>
    public class AngularDimension : Shape2, ContainerNode
    {
        /// <summary>
        /// Maps key strings to field numbers for ReadExtra. It is built on the first read and
        /// shared by every instance, and its 27 entries match the switch cases 0 to 26 there.
        /// </summary>
        static Dictionary<string, int> fieldKeys;

        /// <summary>
        /// When true, CreateArrow places each arrow's base 3 units from the tip toward the arc;
        /// when false the base goes the same distance the other way, which reverses the head.
        /// </summary>
        bool arrowsInward;
        /// <summary>
        /// Rotation of the label in degrees. The drag and snap paths set it to the direction from
        /// center to textPosition plus 90, which runs the text along the arc's tangent. It starts
        /// at 315, and a recompute resets it to 180 or 0.
        /// </summary>
        double textAngle;
        string text;
        string format;
        /// <summary>
        /// Point on the arc that the label is placed against; the text is drawn one Unit (times
        /// DefaultScale) away from it in direction textAngle - 90, or textAngle + 90 when mirrored.
        /// </summary>
        Point3D textPosition;
        /// <summary>
        /// Device text renderer created at textHeight times ScaleFactor. Every path that replaces
        /// it first hands the old one back through Device().ReleaseTextRenderer, and Dispose
        /// releases it as well.
        /// </summary>
        TextRenderer textRenderer;

        /// <summary>
        /// When true, every BuildGeometry rewrites text from angle and format, so text set through
        /// property 3 lasts only until the next rebuild.
        /// </summary>
        bool autoText;

        /// <summary>
        /// Line shapes being measured. BuildGeometry and OnSegmentMoved cast them to AngledLine,
        /// and Rebuild draws nothing while endSegment is null.
        /// </summary>
        Shape2 startSegment;
        Shape2 endSegment;

        /// <summary>
        /// Clone of startSegment from the time it was linked or from its last handled move;
        /// OnSegmentMoved shifts the label by how far this clone's midpoint is from the live
        /// segment's midpoint.
        /// </summary>
        Shape2 startSnapshot;
        /// <summary>
        /// Returns the linked start segment, or null before one is set.
        /// </summary>
        public Shape2 DefaultDepth() { return startSegment; }
        /// <summary>
        /// Links the start side without the Line-kind and renderer checks that SetEndpoint makes.
        /// Null is ignored and keeps the current link, and the clone taken here is the reference
        /// for the next move.
        /// </summary>
        public void SetStartSegment(Shape2 segment)
        {
            if (segment == null) return;
            startSegment = segment;
            startSnapshot = (Shape2)segment.Clone();
            Subscribe(segment);
        }
        /// <summary>
        /// Clone of endSegment taken at linking and after each handled move; it is kept alongside
        /// startSnapshot, and OnSegmentMoved only casts it.
        /// </summary>
        Shape2 endSnapshot;
        /// <summary>
        /// Returns the linked end segment, or null before one is set.
        /// </summary>
        public Shape2 Color() { return endSegment; }
        /// <summary>
        /// Same as SetStartSegment for the end side; nothing here stops the end segment from being
        /// the same object as the start segment.
        /// </summary>
        public void SetEndSegment(Shape2 segment)
        {
            if (segment == null) return;
            endSegment = segment;
            endSnapshot = (Shape2)segment.Clone();
            Subscribe(segment);
        }

        /// <summary>
        /// Element groups whose events are hooked, with one entry per group; two segments in one
        /// group share a single subscription, and the handlers filter by target.
        /// </summary>
        List<ElementGroup> groups;
        /// <summary>
        /// Arc endpoints. After a drag or snap both lie at the same radius from center, each on the
        /// line through its own segment.
        /// </summary>
        Point3D startPoint;
        Point3D endPoint;
        /// <summary>
        /// Extension line ends. When the arc endpoint lies on its segment, both ends equal that
        /// endpoint and the line has zero length.
        /// </summary>
        Point3D extension1Start;
        Point3D extension1End;
        Point3D extension2Start;
        Point3D extension2End;
        /// <summary>
        /// Points the arrows aim at; BuildArc sets them to the fourth arc point from each end so
        /// each head follows the curve.
        /// </summary>
        Point3D startArrowTip;
        Point3D endArrowTip;
        Point3D startAnchor;
        Point3D endAnchor;
        /// <summary>
        /// Arrow triangles kept for DrawFallback. CreateArrow appends to the list, so BuildGeometry
        /// clears it first.
        /// </summary>
        List<XPoint[]> arrowHeads;
        /// <summary>
        /// Label height in drawing units; device renderers get it multiplied by ScaleFactor, and
        /// PDF output reads it as millimeters.
        /// </summary>
        double textHeight;

        /// <summary>
        /// textSize is the size measured by the renderer at zoom ScaleFactor. textBounds is the
        /// world-space text box after rotation, used by HitTest and by the text-or-arc choice in
        /// Translate3.
        /// </summary>
        Rect textSize;
        Rect textBounds;
        /// <summary>
        /// Record which part a drag started on so the rest of that drag keeps acting on it;
        /// OnDeactivated resets both.
        /// </summary>
        bool textDragged;
        bool arcDragged;
        /// <summary>
        /// Set only by the constructor. Copies, file loading and link resolution clear it, so only
        /// a freshly created shape derives its points from the anchors.
        /// </summary>
        bool needsRecompute;
        /// <summary>
        /// flipText turns the label 180 degrees in place; mirrored puts it on the other side of
        /// textPosition and is toggled by each reflection in Duplicate.
        /// </summary>
        bool flipText;
        bool mirrored;
        string fontName;
        bool bold;
        bool italic;
        /// <summary>
        /// When true, CreateText and CreateFont supply the font, and fontName, bold and italic are
        /// not used for drawing.
        /// </summary>
        bool useDefaultFont;
        /// <summary>
        /// Makes UpdateLayout rebuild the renderer and bounds on its next call.
        /// </summary>
        bool fontChanged;
        /// <summary>
        /// A throttle shared by OnPointChanged and Translate3: lastDragPoint takes the pointer once
        /// every 51 calls.
        /// </summary>
        Point3D lastDragPoint;
        int dragCounter;
        /// <summary>
        /// ZIndex of each linked segment as read from a file; -1 means no link is waiting.
        /// UpdateLayout does nothing until RefreshGeometry resolves these and sets them back to -1.
        /// </summary>
        int startIndex;
        int endIndex;
        /// <summary>
        /// Chooses which of the two arcs between startPoint and endPoint is drawn and measured;
        /// GetPoints shows the angular convention.
        /// </summary>
        bool reflex;

        /// <summary>
        /// Vertex buffer holding only the arc polyline; BuildArc frees and recreates it each time,
        /// and Dispose frees it.
        /// </summary>
        BufferSlot arcSlot;
        /// <summary>
        /// Multiplier on the one-Unit gap between textPosition and the text, shared by all
        /// instances.
        /// </summary>
        public static double DefaultScale = 1;
        /// <summary>
        /// Vertex of the angle: an end point of one segment when the segments are related through
        /// Sibling or Parent, otherwise the intersection of their lines.
        /// </summary>
        Point3D center;
        Line2 startLine;
        Line2 endLine;
        /// <summary>
        /// Span from CurveGeometry.ArcSpan, and the number shown in the label when autoText is on.
        /// </summary>
        double angle;
        /// <summary>
        /// Arc polyline in world coordinates; it feeds bounds, hit testing and PDF output.
        /// </summary>
        PointList arcPoints;
        /// <summary>
        /// Keeps Translate3 acting after the first step, because ClipRect is emptied at the end of
        /// each step.
        /// </summary>
        bool dragging;

        /// <summary>
        /// Puts the shape on the device's current layer with default settings. needsRecompute is
        /// set so that the first rebuild after linking derives every point from the anchors.
        /// </summary>
        public AngularDimension(string name, GeometryManager manager, bool register = true)
            : base(name, manager, register)
        {
            Index = manager.Device().CurrentLayerIndex();
            LayoutState = ShapeKind.AngularDimension;
            // Only when Label equals this fixed value is it replaced with a localized name
            // followed by the next id.
            if (Label == StringDecoder.ResolveString3(1195819591))
            {
                Label = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString5(1122166566)) + StringDecoder.DecodeString5(1122166634) + LayoutBase.NextId().ToString();
            }

            groups = new List<ElementGroup>();
            arrowsInward = true;
            textAngle = 315;
            arrowHeads = new List<XPoint[]>();
            // Default label height of 3.5 in CurveMath.Unit terms.
            textHeight = 3.5 * CurveMath.Unit;
            format = StringDecoder.DecodeString4(877433995);
            HoveredFlag = false;
            autoText = true;
            needsRecompute = true;
            useDefaultFont = true;
            fontName = StringDecoder.DecodeString(1266591375);
            // -1 marks that no saved link is waiting to be resolved.
            startIndex = -1;
            endIndex = -1;
            reflex = false;
            arcPoints = new PointList();
            // Starting label text; the first BuildGeometry replaces it with the formatted angle.
            text = StringDecoder.DecodeString3(1419167300);
        }

        /// <summary>
        /// Builds a new instance carrying this shape's settings and computed geometry. Segments are
        /// linked through SetEndpoint, so the copy hooks their events too, but the snapshot objects
        /// are shared with this shape rather than cloned again. needsRecompute is cleared so the
        /// copied points stay as they are, and fontChanged makes the copy's first UpdateLayout
        /// create its own renderer.
        /// </summary>
        protected override object CreateInstance(bool register = true)
        {
            AngularDimension copy = new AngularDimension(StringDecoder.DecodeString(1266591437), Context, register);
            copy.arrowsInward = arrowsInward;
            copy.textAngle = textAngle;
            copy.text = text;
            copy.format = format;
            copy.textPosition = PointMath.Copy(textPosition);
            // An empty copy takes the first segment as its start and the second, if different, as
            // its end; a null startSegment makes SetEndpoint return at once.
            copy.SetEndpoint(startSegment, startAnchor);
            copy.SetEndpoint(endSegment, endAnchor);
            copy.startSnapshot = startSnapshot;
            copy.endSnapshot = endSnapshot;
            copy.startPoint = PointMath.Copy(startPoint);
            copy.endPoint = PointMath.Copy(endPoint);
            copy.extension1Start = PointMath.Copy(extension1Start);
            copy.extension1End = PointMath.Copy(extension1End);
            copy.extension2Start = PointMath.Copy(extension2Start);
            copy.extension2End = PointMath.Copy(extension2End);
            copy.startArrowTip = PointMath.Copy(startArrowTip);
            copy.arrowHeads.AddRange(arrowHeads);
            copy.textHeight = textHeight;
            copy.textSize = textSize;
            copy.textBounds = textBounds;
            copy.autoText = autoText;
            copy.needsRecompute = false;
            copy.flipText = flipText;
            copy.mirrored = mirrored;
            copy.fontName = fontName;
            copy.bold = bold;
            copy.italic = italic;
            copy.useDefaultFont = useDefaultFont;
            copy.fontChanged = true;

            copy.center = center;
            copy.reflex = reflex;
            copy.angle = angle;
            copy.arcPoints.AddRange(arcPoints);

            // Empties this shape's Points list, which ComputeBounds also fills and empties as
            // scratch space.
            Points.Clear();
            return copy;
        }

        /// <summary>
        /// Takes the same state as CreateInstance from another AngularDimension; any other source
        /// type leaves this shape unchanged. arrowHeads and arcPoints are appended to, so their old
        /// entries remain until the next BuildGeometry or BuildArc clears them.
        /// </summary>
        protected override void OnCopied(Shape2 source)
        {
            if (!(source is AngularDimension)) return;
            AngularDimension other = (AngularDimension)source;
            arrowsInward = other.arrowsInward;
            textAngle = other.textAngle;
            text = other.text;
            format = other.format;
            textPosition = PointMath.Copy(other.textPosition);
            SetEndpoint(other.startSegment, other.startAnchor);
            SetEndpoint(other.endSegment, other.endAnchor);
            startSnapshot = other.startSnapshot;
            endSnapshot = other.endSnapshot;
            startPoint = PointMath.Copy(other.startPoint);
            endPoint = PointMath.Copy(other.endPoint);
            extension1Start = PointMath.Copy(other.extension1Start);
            extension1End = PointMath.Copy(other.extension1End);
            extension2Start = PointMath.Copy(other.extension2Start);
            extension2End = PointMath.Copy(other.extension2End);
            startArrowTip = PointMath.Copy(other.startArrowTip);
            arrowHeads.AddRange(other.arrowHeads);
            textHeight = other.textHeight;
            textSize = other.textSize;
            textBounds = other.textBounds;
            autoText = other.autoText;
            needsRecompute = false;
            flipText = other.flipText;
            mirrored = other.mirrored;
            fontName = other.fontName;
            bold = other.bold;
            italic = other.italic;
            useDefaultFont = other.useDefaultFont;
            fontChanged = true;

            center = other.center;
            reflex = other.reflex;
            angle = other.angle;
            arcPoints.AddRange(other.arcPoints);
        }

        /// <summary>
        /// Releases the renderer, unhooks segment events, empties the group list and frees the arc
        /// buffer, then lets the base class dispose.
        /// </summary>
        public override void Dispose()
        {
            if (textRenderer != null)
                Context.Device().ReleaseTextRenderer(textRenderer);
            textRenderer = null;
            Unsubscribe();
            groups.Clear();
            Context.ReleaseSegment(arcSlot);
            base.Dispose();
        }

        /// <summary>
        /// Passes straight through to the base class.
        /// </summary>
        public override GeometryManager Settings()
        {
            return base.Settings();
        }

        /// <summary>
        /// Creates a renderer for the new manager before base.Settings runs. The renderer is left
        /// disabled, and UpdateLayout draws through it directly with DrawTextAt.
        /// </summary>
        public override void Settings(GeometryManager manager)
        {
            textRenderer = manager.Device().CreateTextRenderer(fontName, textHeight * ScaleFactor, italic, bold);
            textRenderer.SetIsEnabled(false);
            base.Settings(manager);
        }

        /// <summary>
        /// The base class initializes first; then any earlier renderer is released and a new one is
        /// made at the current ScaleFactor.
        /// </summary>
        public override void Initialize(GeometryManager manager, BufferPool pool)
        {
            base.Initialize(manager, pool);
            if (textRenderer != null) manager.Device().ReleaseTextRenderer(textRenderer);
            textRenderer = manager.Device().CreateTextRenderer(fontName, textHeight * ScaleFactor, italic, bold);
            textRenderer.SetIsEnabled(false);
        }

        /// <summary>
        /// Returns a fresh registered instance with a fixed name and default state; no fields are
        /// copied here.
        /// </summary>
        protected override Shape2 CreateSnapshot()
        {
            return new AngularDimension(StringDecoder.ResolveString2(2082973737), Context, true);
        }

        /// <summary>
        /// Accepts only a Line-kind segment that has a renderer and ignores any other input. The
        /// first accepted segment becomes the start; any later segment that differs from it becomes
        /// the end, replacing an earlier end. anchor becomes that side's arc endpoint when
        /// BuildGeometry recomputes.
        /// </summary>
        public void SetEndpoint(Shape2 segment, Point3D anchor)
        {
            if (segment == null ||
                segment.Layout() != ShapeKind.Line ||
                segment.Renderer() == null) return;
            if (startSegment == null)
            {
                startSegment = segment;
                startSnapshot = (Shape2)startSegment.Clone();
                startAnchor = anchor;
            }
            else if (startSegment != segment)
            {
                endSegment = segment;
                endSnapshot = (Shape2)endSegment.Clone();
                endAnchor = anchor;
            }

            // Passing the start segment again reaches Subscribe as well, which returns early
            // because its group is already hooked.
            Subscribe(segment);
        }

        /// <summary>
        /// Hooks the move, modify and resize events of the segment's group once per group; a null
        /// segment is ignored.
        /// </summary>
        void Subscribe(Shape2 segment)
        {
            if (segment == null ||
                groups.Contains(segment.Renderer())) return;
            groups.Add(segment.Renderer());
            segment.Renderer().AddMovedHandler(new ChangeHandler(OnSegmentMoved));
            segment.Renderer().AddModifiedHandler(new ChangeHandler(OnSegmentModified));
            segment.Renderer().AddResizedHandler(new ChangeHandler(OnSegmentResized));
        }

        /// <summary>
        /// Removes the three handlers from every hooked group. C# delegates compare equal by target
        /// and method, so the new ChangeHandler objects match the ones added in Subscribe. The list
        /// is kept, and RefreshGeometry only subscribes again when it is empty.
        /// </summary>
        void Unsubscribe()
        {
            foreach (ElementGroup group in groups)
            {
                group.RemoveMovedHandler(new ChangeHandler(OnSegmentMoved));
                group.RemoveModifiedHandler(new ChangeHandler(OnSegmentModified));
                group.RemoveResizedHandler(new ChangeHandler(OnSegmentResized));
            }
        }

        /// <summary>
        /// When any entity in the event is a linked segment, the dimension unhooks and removes
        /// itself from its renderer; this runs once for each matching entity.
        /// </summary>
        void OnSegmentResized(object sender, EntityEventArgs args)
        {
            foreach (Shape2 entity in args.Entities())
            {
                if (entity != startSegment && entity != endSegment) continue;

                Unsubscribe();
                if (Renderer() != null)
                    Renderer().RemoveElement(this);
            }
        }

        /// <summary>
        /// A change to either linked segment detaches the dimension in the same way; events for
        /// other shapes are ignored.
        /// </summary>
        void OnSegmentModified(object sender, EntityEventArgs args)
        {
            if (args.Target() != startSegment &&
                args.Target() != endSegment) return;
            Unsubscribe();
            if (Renderer() != null)
                Renderer().RemoveElement(this);
        }

        /// <summary>
        /// Events for other shapes in the group are ignored. With both sides linked, the arc is
        /// re-fitted according to which arc endpoint has left its segment, and then both snapshots
        /// are refreshed so the next move is measured from this state. RefreshIfNeeded runs even
        /// when a side is unlinked.
        /// </summary>
        void OnSegmentMoved(object sender, EntityEventArgs args)
        {
            if (args.Target() != startSegment &&
                args.Target() != endSegment) return;

            if (startSegment != null && endSegment != null)
            {
                // Each cast throws InvalidCastException if the segment is not an AngledLine; the
                // two end-side results are discarded.
                AngledLine line = (AngledLine)startSegment;
                AngledLine previous = (AngledLine)startSnapshot;
                _ = (AngledLine)endSegment;
                _ = (AngledLine)endSnapshot;

                // Neither arc endpoint lies on its segment any more, so the label is carried along
                // with the start segment and the arc is rebuilt through its new position.
                if (!startSegment.Contains(startPoint) && !endSegment.Contains(endPoint))
                {
                    Point3D oldMiddle = previous.Midpoint();
                    Point3D newMiddle = line.Midpoint();
                    // Example: an old midpoint of (5,0) and a new one of (7,3) give an offset of
                    // (-2,-3), and subtracting it moves textPosition by (+2,+3).
                    Point3D offset = new Point3D(oldMiddle.X - newMiddle.X, oldMiddle.Y - newMiddle.Y, 0);
                    textPosition = new Point3D(textPosition.X - offset.X, textPosition.Y - offset.Y, 0);

                    startLine = new Line2(startSegment.Points2()[0], startSegment.Points2()[1]);
                    endLine = new Line2(endSegment.Points2()[0], endSegment.Points2()[1]);
                    center = startLine.Intersect(endLine);
                    // Index 1 re-derives radius, endpoints, reflex, angle and extension lines
                    // through the shifted label position.
                    OnPointChanged(1, textPosition);
                }
                else if (!startSegment.Contains(startPoint))
                    SnapToStart();
                else if (!endSegment.Contains(endPoint))
                    SnapToEnd();

                // Fresh clones become the reference for the next move event.
                startSnapshot = (Shape2)startSegment.Clone();
                endSnapshot = (Shape2)endSegment.Clone();
            }
            RefreshIfNeeded();
        }

        /// <summary>
        /// Resets ScaleFactor to 1 before the base commit. Unless the camera zoom is exactly 1, the
        /// next UpdateLayout sees a mismatch and rebuilds the renderer and bounds.
        /// </summary>
        public override bool Commit()
        {
            ScaleFactor = 1;
            return base.Commit();
        }

        /// <summary>
        /// Resolves links read from a file, hooks events if no group is hooked, rebuilds the
        /// geometry, and then lets the base class refresh.
        /// </summary>
        protected override void RefreshGeometry()
        {
            if (startIndex != -1)
            {
                if (Renderer() != null)
                {
                    // Looks up the saved index; if the lookup gives null or a non-Line shape,
                    // SetEndpoint drops it and that side stays unlinked.
                    SetEndpoint(Renderer().FindElementById(startIndex, true), startAnchor);
                    if (endIndex != -1)
                        SetEndpoint(Renderer().FindElementById(endIndex, true), endAnchor);
                    startIndex = -1;
                    endIndex = -1;
                    // The loaded points are kept as they are, and fontChanged makes the next
                    // UpdateLayout build the renderer.
                    needsRecompute = false;
                    fontChanged = true;
                }
            }
            // Runs when no group is hooked yet; Subscribe skips a null segment.
            if (groups.Count == 0)
            {
                Subscribe(startSegment);
                Subscribe(endSegment);
            }
            // needsRecompute is true only for a freshly created shape, so the geometry is derived
            // from the anchors at most once.
            Rebuild(needsRecompute);

            base.RefreshGeometry();
        }

        /// <summary>
        /// Rebuilds from the stored points without recomputing, then runs the base refresh;
        /// property changes and drag steps come through here.
        /// </summary>
        protected override void RefreshIfNeeded()
        {
            Rebuild(false);
            base.RefreshIfNeeded();
        }

        /// <summary>
        /// Frees the current line buffer first. With no end segment it returns there, leaving no
        /// line buffer and the bounds unchanged.
        /// </summary>
        void Rebuild(bool recompute)
        {
            Context.ReleaseSegment(Brush);
            if (endSegment == null) return;

            BuildGeometry(recompute);

            ComputeBounds();
        }

        /// <summary>
        /// Fills the line buffer with extension lines and arrows and rebuilds the arc. When
        /// recompute is true it first derives the endpoints, center, label angle and label position
        /// from the anchors and the segments.
        /// </summary>
        void BuildGeometry(bool recompute)
        {
            // CreateArrow appends to this list, so without clearing it would gain two entries on
            // every rebuild.
            arrowHeads.Clear();

            // Throws InvalidCastException if the start segment is not an AngledLine; the result is
            // discarded.
            _ = (AngledLine)startSegment;
            if (recompute)
            {
                // Each segment is made visible while its anchor is read, and both are hidden again
                // afterwards.
                startSegment.IsVisible(true);
                startPoint = startAnchor;
                endSegment.IsVisible(true);
                endPoint = endAnchor;
                startSegment.IsVisible(false);
                endSegment.IsVisible(false);

                startLine = new Line2(startSegment.Points2()[0], startSegment.Points2()[1]);
                endLine = new Line2(endSegment.Points2()[0], endSegment.Points2()[1]);

                // The four relation checks are tried in order and take an end point of one segment
                // as the center; only segments unrelated through Sibling and Parent use the
                // intersection of their lines.
                if (endSegment.Sibling() == startSegment)
                    center = endSegment.Points2()[1];
                else if (endSegment.Parent() == startSegment)
                    center = endSegment.Points2()[0];
                else if (startSegment.Sibling() == endSegment)
                    center = startSegment.Points2()[1];
                else if (startSegment.Parent() == endSegment)
                    center = startSegment.Points2()[0];
                else
                    center = startLine.Intersect(endLine);

                // On recompute the extension lines have zero length, sitting on the arc endpoints.
                extension1End = extension1Start = startPoint;
                extension2End = extension2Start = endPoint;
                // Endpoints with equal X give a label angle of 180 degrees; any other pair gives
                // 0.
                if (startPoint.X == endPoint.X)
                    textAngle = 180;
                else
                    textAngle = 0;
                textPosition = PointMath.Midpoint(startPoint, endPoint);
            }

            // Ten vertices: two extension lines (2 + 2) followed by two arrows (3 + 3), uploaded
            // in that order. The offsets set in UpdateLayout index into this layout.
            Brush = Context.CreateVertexSegment(10, Context.Device().LineTopology(), false);
            BuildArc(startPoint, endPoint);
            // Upload order matters: vertices 0 to 3 are the extension lines and 4 to 9 are the
            // arrows.
            Context.UploadData(Brush, this.CreateArcSegments(extension1Start, extension1End));
            Context.UploadData(Brush, this.CreateArcSegments(extension2Start, extension2End));
            AppPaths.BeginUpdate();
            if (autoText)
            {
                text = angle.ToString(format);
            }
            // A recompute replaces format with a fixed format string and reformats text whether or
            // not autoText is on.
            if (recompute)
            {
                format = StringDecoder.DecodeString2(673209481);
                text = angle.ToString(format);
                textPosition = PointMath.Midpoint(startPoint, endPoint);
            }
            AppPaths.EndUpdate();
            // The arrows come after BuildArc because their aim points, startArrowTip and
            // endArrowTip, are set there.
            Context.UploadData(Brush, this.CreateArrow(startPoint, startArrowTip));
            Context.UploadData(Brush, this.CreateArrow(endPoint, endArrowTip));
        }

        /// <summary>
        /// Sets Bounds to cover the endpoints, textPosition, every arc point and the rotated text
        /// box; the transform here mirrors the on-screen text placement in UpdateLayout.
        /// </summary>
        protected override void ComputeBounds()
        {
            // The same anchor as in UpdateLayout: one Unit (times DefaultScale) off textPosition
            // in direction textAngle - 90.
            Point3D anchor = PointMath.Polar(textPosition, textAngle - 90, DefaultScale * CurveMath.Unit);

            Matrix matrix = Matrix.Identity;

            // textSize was measured at zoom ScaleFactor, so dividing by it gives world size; for
            // example, 120 wide at zoom 2 becomes 60.
            textBounds = textSize; textBounds.Scale(1 / ScaleFactor, 1 / ScaleFactor);

            // Centers the box horizontally on the anchor. The rotation of -textAngle below is the
            // opposite sign of the one in UpdateLayout's screen matrix.
            matrix.Translate(-textBounds.Width / 2, 0);
            if (mirrored)
            {
                matrix.Translate(0, -textBounds.Height);
                anchor = PointMath.Polar(textPosition, textAngle + 90, DefaultScale * CurveMath.Unit);
            }
            matrix.Rotate(-textAngle);
            matrix.Translate(anchor.X, anchor.Y);

            textBounds.Transform(matrix);

            // Points is used as scratch space here and emptied again below. These three additions
            // mean the extreme starting values are always replaced.
            Points.Add(startPoint); Points.Add(endPoint);
            Points.Add(textPosition);

            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            foreach (Point3D point in Points)
            {
                if (point.X < minX) minX = point.X;
                if (point.Y < minY) minY = point.Y;

                if (point.X > maxX) maxX = point.X;
                if (point.Y > maxY) maxY = point.Y;
            }

            foreach (Point3D point in arcPoints)
            {
                if (point.X < minX) minX = point.X;
                if (point.Y < minY) minY = point.Y;

                if (point.X > maxX) maxX = point.X;
                if (point.Y > maxY) maxY = point.Y;
            }
            try
            {
                Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
                // An extent of zero, as when every point lies on one horizontal line, is widened
                // by the camera's pick tolerance so the shape can still be picked.
                if (Bounds.Width == 0 || Bounds.Height == 0)
                    Bounds.Inflate(Context.Device().Camera().PickTolerance(),
                        Context.Device().Camera().PickTolerance());
                Bounds.Union(textBounds);
            }
            catch { }

            // Empties the scratch list and ClipRect before the base class recomputes from Bounds.
            Points.Clear();
            ClipRect = Rect.Empty;
            UpdateBounds();
        }

        /// <summary>
        /// Returns the three vertices of an arrow triangle with its point at tip, and keeps a page
        /// copy of the same triangle. Example with Unit 1: tip (0,0) and toward (10,0) give a base
        /// center at (3,0) and corners one unit to either side, so the head is 3 long and 2 wide;
        /// with arrowsInward false the base center is (-3,0).
        /// </summary>
        ColoredVertex[] CreateArrow(Point3D tip, Point3D toward)
        {
            double length = arrowsInward ? 3 * CurveMath.Unit : -3 * CurveMath.Unit;
            double direction = PointMath.Angle(tip, toward);
            Point3D baseCenter = PointMath.PointAlong(tip, toward, length);

            arrowHeads.Add(new XPoint[]
            {
                ToXPoint(tip),
                ToXPoint(PointMath.Polar(baseCenter, direction + 90, CurveMath.Unit)),
                ToXPoint(PointMath.Polar(baseCenter, direction - 90, CurveMath.Unit))
            });

            return new ColoredVertex[]
            {
                new ColoredVertex(tip, FillColor),
                new ColoredVertex(PointMath.Polar(baseCenter, direction + 90, CurveMath.Unit), FillColor),
                new ColoredVertex(PointMath.Polar(baseCenter, direction - 90, CurveMath.Unit), FillColor)
            };
        }

        /// <summary>
        /// Returns a two-vertex line segment in FillColor; it is virtual, so a subclass can change
        /// how extension lines are built.
        /// </summary>
        protected virtual ColoredVertex[] CreateArcSegments(Point3D start, Point3D end)
        {
            return new ColoredVertex[]
            {
                new ColoredVertex(start, FillColor),
                new ColoredVertex(end, FillColor)
            };
        }

        /// <summary>
        /// Frees and recreates the arc buffer from CurveMath.ArcPoints around center, with reflex
        /// choosing which side is drawn, and copies every point into arcPoints.
        /// </summary>
        void BuildArc(Point3D start, Point3D end)
        {
            Context.ReleaseSegment(arcSlot);
            List<double[]> points = CurveMath.ArcPoints(start.X, start.Y, 0, center.X, center.Y, end.X, end.Y, 0, reflex, Shape2.DefaultDepth());
            ColoredVertex[] vertices = new ColoredVertex[points.Count];
            int position = 0;

            arcPoints.Clear();
            foreach (double[] coordinates in points)
            {
                Point3D point = new Point3D(coordinates[0], coordinates[1], 0);
                arcPoints.Add(point);
                vertices[position++] = new ColoredVertex(point, FillColor);
            }

            arcSlot = Context.CreateVertexSegment(vertices.Length, Context.Device().LineTopology(), true);
            Context.UploadData(arcSlot, vertices);
            // Aims the arrows at the fourth point from each end; with 20 points these are indices
            // 3 and 16. With four or fewer points the tips keep their earlier values.
            if (arcPoints.Count > 4)
            {
                startArrowTip = arcPoints[3];
                endArrowTip = arcPoints[arcPoints.Count - 4];
            }
        }

        /// <summary>
        /// Draws the label on screen and sets up the line buffer's draw ranges. It does nothing
        /// while a saved link is unresolved or no end segment is linked.
        /// </summary>
        public override void UpdateLayout()
        {
            if (startIndex != -1 || endSegment == null) return;

            // The renderer is rebuilt when the camera zoom differs from ScaleFactor, after a font
            // change, or when there is none yet; bounds are recomputed because the text size
            // changes with it.
            if (ScaleFactor != Context.Device().Camera().Zoom() || fontChanged || textRenderer == null)
            {
                ScaleFactor = Context.Device().Camera().Zoom();
                if (textRenderer != null)
                    Context.Device().ReleaseTextRenderer(textRenderer);
                if (useDefaultFont)
                    textRenderer = CreateText(ScaleFactor);
                else
                    textRenderer = Context.Device().CreateTextRenderer(fontName, textHeight * ScaleFactor, italic, bold);
                ComputeBounds();
                fontChanged = false;
            }

            textRenderer.SetIsEnabled(false);
            // Assigns the arc buffer to the current layer.
            Context.SetTopology(arcSlot, Context.Device().CurrentLayerIndex());
            // Two ranges of two vertices each, starting at vertex 0 and at vertex 4 of the line
            // buffer, are given the primary and secondary styles.
            Context.SetOffsetRange(Brush, Context.Device().PrimaryStyle(), 0, 2);
            Context.SetOffsetRange(Brush, Context.Device().SecondaryStyle(), 4, 2);
            if (text == null) return;

            // Anchor one Unit off textPosition, converted to screen coordinates for the matrix
            // below.
            Point3D anchor = PointMath.Polar(textPosition, textAngle - 90, DefaultScale * CurveMath.Unit);
            SlimDX.Vector2 screen = Context.Device().Camera().WorldToScreen(anchor.X, anchor.Y);

            Matrix3D matrix = Matrix3D.Identity;
            textSize = textRenderer.MeasureText(text);
            // Flipping turns the text 180 degrees about the z axis and shifts it by its height;
            // mirroring shifts it back and moves the anchor to the other side of textPosition.
            if (flipText)
            {
                matrix.Rotate(new Quaternion(new Vector3D(0, 0, 1), 180));
                matrix.Translate(new Vector3D(0, -textSize.Height, 0));
            }
            if (mirrored)
            {
                matrix.Translate(new Vector3D(0, textSize.Height, 0));
                anchor = PointMath.Polar(textPosition, textAngle + 90, DefaultScale * CurveMath.Unit);
                screen = Context.Device().Camera().WorldToScreen(anchor.X, anchor.Y);
            }
            matrix.Rotate(new Quaternion(new Vector3D(0, 0, 1), textAngle));
            matrix.Translate(new Vector3D(screen.X, screen.Y, 0));

            textRenderer.SetWorldMatrix(matrix);
            // Drawing at (-width/2, -height) centers the text on the anchor horizontally and
            // offsets it by its full height.
            textRenderer.DrawTextAt(text, FillColor, -textSize.Width / 2, -textSize.Height);
        }

        /// <summary>
        /// Draws extension lines, arc, arrow heads and label onto a PDF page in FillColor2, while
        /// the on-screen buffers use FillColor. Nothing is drawn when Bounds lies outside the clip
        /// or no start segment is linked.
        /// </summary>
        protected override void DrawFallback(XGraphics graphics, double scale, TORVITRO.GraphicsUnit unit, double factor, Rect clip)
        {
            if (!clip.Contains(Bounds) && !clip.IntersectsWith(Bounds)) return;
            if (startSegment == null) return;

            // Pen 0.35 mm wide.
            XPen pen = new XPen(XColor.FromArgb(FillColor2.A, FillColor2.R, FillColor2.G, FillColor2.B), XUnit.FromMillimeter(0.35));
            graphics.DrawLine(pen, ToPagePoint(extension1Start, unit, factor), ToPagePoint(extension1End, unit, factor));
            graphics.DrawLine(pen, ToPagePoint(extension2Start, unit, factor), ToPagePoint(extension2End, unit, factor));

            XBrush brush = new XSolidBrush(XColor.FromArgb(FillColor2.A, FillColor2.R, FillColor2.G, FillColor2.B));
            if (arcPoints.Count > 0)
            {
                XPoint[] pagePoints = new XPoint[arcPoints.Count];
                int position = 0;
                foreach (Point3D point in arcPoints)
                    pagePoints[position++] = ToPagePoint(point.X, point.Y, unit, factor);

                // An arc whose first and last page points coincide is drawn as a closed polygon;
                // otherwise it is drawn as an open polyline.
                if (pagePoints[0] == pagePoints[pagePoints.Length - 1])
                    graphics.DrawPolygon(pen, pagePoints);
                else
                    graphics.DrawLines(pen, pagePoints);

                // Arrow heads are filled only when arc points exist.
                foreach (XPoint[] head in arrowHeads)
                {
                    XPoint[] headPoints = new XPoint[head.Length];
                    for (int i = 0; i < headPoints.Length; i++)
                        headPoints[i] = ToPagePoint(head[i], unit, factor);
                    graphics.DrawPolygon(brush, headPoints, XFillMode.Winding);
                }
            }

            if (text != null)
            {
                Point3D anchor = PointMath.Polar(textPosition, textAngle - 90, CurveMath.Unit * DefaultScale);
                XPoint location = ToPagePoint(anchor.X, anchor.Y, unit, factor);
                XFont font = null;
                // The default font comes from CreateFont at ScaleFactor; otherwise textHeight is
                // read as millimeters, with bold and italic combined into one style.
                if (useDefaultFont)
                    font = CreateFont(ScaleFactor);
                else
                {
                    XFontStyleEx style = XFontStyleEx.Regular;
                    if (bold)
                        style |= XFontStyleEx.Bold;
                    if (italic)
                        style |= XFontStyleEx.Italic;
                    font = new XFont(fontName,
                        XUnit.FromMillimeter(textHeight),
                        style);
                }

                XSize size = graphics.MeasureString(text, font);
                // Save and Restore keep the transforms below from affecting later drawing on the
                // same page.
                graphics.Save();
                if (mirrored)
                {
                    anchor = PointMath.Polar(textPosition, textAngle + 90, DefaultScale * CurveMath.Unit);
                    location = ToPagePoint(anchor.X, anchor.Y, unit, factor);
                }
                // Order of transforms: move to the anchor, rotate by textAngle, then apply the
                // mirror and flip shifts in the rotated frame.
                graphics.TranslateTransform(location.X, location.Y);
                graphics.RotateTransform(textAngle);
                if (mirrored)
                    graphics.TranslateTransform(0, size.Height);
                if (flipText)
                {
                    graphics.TranslateTransform(0, -size.Height);
                    graphics.RotateTransform(180);
                }
                // Centers the string horizontally and raises it by one Unit (times DefaultScale)
                // converted to points.
                graphics.DrawString(text, font, brush, -size.Width / 2, -base.ToPoints(DefaultScale * CurveMath.Unit, unit));
                graphics.Restore();
            }
        }

        /// <summary>
        /// Draws the same output as DrawFallback.
        /// </summary>
        protected override void DrawAnnotations(XGraphics graphics, double scale, TORVITRO.GraphicsUnit unit, double factor, Rect clip)
        {
            DrawFallback(graphics, scale, unit, factor, clip);
        }

        /// <summary>
        /// True when the point is inside the text box, near either endpoint, or near the arc
        /// polyline; each test returns as soon as it matches.
        /// </summary>
        public override bool HitTest(Point3D point)
        {
            if (PointMath.Contains(textBounds, point)) return true;
            if (PointMath.Distance(startPoint, point) < Shape2.DefaultMargin) return true;
            if (PointMath.Distance(endPoint, point) < Shape2.DefaultMargin) return true;
            if (arcPoints.Count > 0)
            {
                Point3D previous = arcPoints[0];
                for (int i = 1; i < arcPoints.Count; i++)
                {
                    Point3D current = arcPoints[i];
                    if (PointMath.Distance(current, point) < Shape2.DefaultMargin) return true;

                    // A point on segment previous-current makes the two partial distances add up
                    // to the segment length. Example: previous (0,0), current (10,0) and point
                    // (4,0.1) give 4.0012 + 6.0008 = 10.002, a difference of 0.002, which is then
                    // compared with DefaultMargin/10.
                    if (Math.Abs(PointMath.Distance(previous, current) - (PointMath.Distance(point, previous) + PointMath.Distance(point, current))) < Shape2.DefaultMargin / 10) return true;

                    previous = current;
                }
            }
            return false;
        }


        /// <summary>
        /// Returns the arc midpoint at the start radius, then startPoint and endPoint. Examples:
        /// non-reflex with start 90 and end 30 gives 60; non-reflex with start 30 and end 90 gives
        /// span 300 and middle 240; reflex with start 300 and end 90 gives span 150 and middle 375,
        /// wrapped to 15. Equal angles leave middle at 0.
        /// </summary>
        public override List<Point3D> GetPoints(int index)
        {
            List<Point3D> points = new List<Point3D>();
            double startAngle = PointMath.Angle(center, startPoint);
            double endAngle = PointMath.Angle(center, endPoint);
            double middle = 0;
            if (reflex)
            {
                if (startAngle < endAngle)
                {
                    middle = startAngle + (endAngle - startAngle) / 2;
                }
                else if (startAngle > endAngle)
                {
                    double span = 360 - startAngle + endAngle;
                    middle = startAngle + span / 2;
                    if (middle > 360)
                        middle -= 360;
                }
            }
            else
            {
                if (startAngle > endAngle)
                {
                    middle = endAngle + (startAngle - endAngle) / 2;
                }
                else if (startAngle < endAngle)
                {
                    double span = 360 - endAngle + startAngle;
                    middle = endAngle + span / 2;
                    if (middle > 360)
                        middle -= 360;
                }
            }
            points.Add(PointMath.Polar(center, middle, PointMath.Distance(center, startPoint)));
            points.Add(startPoint);
            points.Add(endPoint);
            return points;
        }

        /// <summary>
        /// Clears the drag flags so that the next drag decides again between text and arc.
        /// </summary>
        public override void OnDeactivated()
        {
            textDragged = false;
            arcDragged = false;
            dragging = false;
        }

        /// <summary>
        /// Shifts center, label and extension lines by offset, then lets OnPointChanged index 1
        /// re-derive startPoint and endPoint at the radius from the moved center to the moved
        /// label. Returns true.
        /// </summary>
        protected override bool CanAddPoint(Point3D offset)
        {
            center = new Point3D(center.X + offset.X, center.Y + offset.Y, 0);
            textPosition = new Point3D(textPosition.X + offset.X, textPosition.Y + offset.Y, 0);
            extension1Start = new Point3D(extension1Start.X + offset.X, extension1Start.Y + offset.Y, 0);
            extension1End = new Point3D(extension1End.X + offset.X, extension1End.Y + offset.Y, 0);
            extension2Start = new Point3D(extension2Start.X + offset.X, extension2Start.Y + offset.Y, 0);
            extension2End = new Point3D(extension2End.X + offset.X, extension2End.Y + offset.Y, 0);
            OnPointChanged(1, textPosition);
            return true;
        }

        /// <summary>
        /// One drag step. The drag starts when the pointer is inside ClipRect and continues through
        /// the dragging flag. A drag that began on the text box moves the label around the center;
        /// any other drag sets the arc radius from the pointer. Every step then recomputes bounds
        /// and refreshes.
        /// </summary>
        public override void Translate3(Point3D start, Point3D point)
        {
            if (PointMath.Contains(ClipRect, point) || dragging)
            {
                dragging = true;
                if (startSegment != null)
                {
                    // The text-or-arc choice is latched by textDragged and arcDragged until
                    // OnDeactivated clears them.
                    if (!arcDragged && (textDragged || PointMath.Contains(textBounds, point)))
                    {
                        // The label keeps its distance from center and takes the pointer's
                        // direction.
                        double direction = PointMath.Angle(center, point);
                        double distance = PointMath.Distance(center, textPosition);
                        textPosition = PointMath.Polar(center, direction, distance);
                        textAngle = PointMath.Angle(center, textPosition) + 90;
                        textDragged = true;
                    }
                    else
                    {
                        arcDragged = true;
                        // Each endpoint is the nearer to the pointer of two points at that radius
                        // along the direction value from its segment's Opacity(), one on each side
                        // of the center.
                        double radius = PointMath.Distance(center, point);
                        Point3D candidate = PointMath.Polar(center, startSegment.Opacity(), radius);
                        Point3D opposite = PointMath.Polar(center, startSegment.Opacity(), -radius);
                        if (PointMath.Distance(point, candidate) < PointMath.Distance(point, opposite))
                            startPoint = candidate;
                        else
                            startPoint = opposite;

                        candidate = PointMath.Polar(center, endSegment.Opacity(), radius);
                        opposite = PointMath.Polar(center, endSegment.Opacity(), -radius);
                        if (PointMath.Distance(point, candidate) < PointMath.Distance(point, opposite))
                            endPoint = candidate;
                        else
                            endPoint = opposite;

                        // The pointer's side decides reflex. Example: with start 90 and end 30, a
                        // pointer at 60 gives false; with start 30 and end 90, a pointer at 60
                        // gives true, and GetPoints then puts the midpoint at 60, on the pointer's
                        // side.
                        double startAngle = PointMath.Angle(center, startPoint);
                        double endAngle = PointMath.Angle(center, endPoint);
                        double pointAngle = PointMath.Angle(center, point);
                        if (startAngle > endAngle && startAngle > pointAngle && endAngle < pointAngle)
                            reflex = false;
                        else if (startAngle < endAngle && startAngle > pointAngle && endAngle > pointAngle)
                            reflex = false;
                        else if (startAngle < endAngle && startAngle < pointAngle && endAngle < pointAngle)
                            reflex = false;
                        else
                            reflex = true;
                        angle = CurveGeometry.ArcSpan(startPoint, center, endPoint, reflex);

                        // The label keeps its direction if that lies on the arc; otherwise it is
                        // turned by 90, 180 and then 270 degrees, and 270 is used without a check.
                        double textDirection = PointMath.Angle(center, textPosition);
                        Point3D placement = PointMath.Polar(center, textDirection, radius);
                        if (CurveMath.IsOnArc(placement, startPoint, center, endPoint, reflex))
                            textPosition = placement;
                        else
                        {
                            placement = PointMath.Polar(center, textDirection + 90, radius);
                            if (CurveMath.IsOnArc(placement, startPoint, center, endPoint, reflex))
                                textPosition = placement;
                            else
                            {
                                placement = PointMath.Polar(center, textDirection + 180, radius);
                                if (CurveMath.IsOnArc(placement, startPoint, center, endPoint, reflex))
                                    textPosition = placement;
                                else
                                    textPosition = PointMath.Polar(center, textDirection + 270, radius);
                            }
                        }

                        textAngle = PointMath.Angle(center, textPosition) + 90;

                        // An endpoint off its segment gets an extension line along the segment's
                        // direction, from 1.5 units beyond the nearer segment end to 1.5 units
                        // beyond the endpoint.
                        extension1End = extension1Start = startPoint;
                        if (!startSegment.Contains(startPoint))
                        {
                            if (PointMath.Distance(startSegment.Points2()[0], startPoint) < PointMath.Distance(startSegment.Points2()[1], startPoint))
                            {
                                extension1Start = PointMath.Polar(startSegment.Points2()[0],
                                        PointMath.Angle(startSegment.Points2()[1], startSegment.Points2()[0]),
                                        1.5 * CurveMath.Unit);
                                extension1End = PointMath.Polar(startPoint,
                                        PointMath.Angle(startSegment.Points2()[1], startSegment.Points2()[0]),
                                        1.5 * CurveMath.Unit);
                            }
                            else
                            {
                                extension1Start = PointMath.Polar(startSegment.Points2()[1],
                                        PointMath.Angle(startSegment.Points2()[0], startSegment.Points2()[1]),
                                        1.5 * CurveMath.Unit);
                                extension1End = PointMath.Polar(startPoint,
                                        PointMath.Angle(startSegment.Points2()[0], startSegment.Points2()[1]),
                                        1.5 * CurveMath.Unit);
                            }
                        }

                        extension2End = extension2Start = endPoint;
                        if (!endSegment.Contains(endPoint))
                        {
                            if (PointMath.Distance(endSegment.Points2()[0], endPoint) < PointMath.Distance(endSegment.Points2()[1], endPoint))
                            {
                                extension2Start = PointMath.Polar(endSegment.Points2()[0],
                                        PointMath.Angle(endSegment.Points2()[1], endSegment.Points2()[0]),
                                        1.5 * CurveMath.Unit);
                                extension2End = PointMath.Polar(endPoint,
                                        PointMath.Angle(endSegment.Points2()[1], endSegment.Points2()[0]),
                                        1.5 * CurveMath.Unit);
                            }
                            else
                            {
                                extension2Start = PointMath.Polar(endSegment.Points2()[1],
                                        PointMath.Angle(endSegment.Points2()[0], endSegment.Points2()[1]),
                                        1.5 * CurveMath.Unit);
                                extension2End = PointMath.Polar(endPoint,
                                        PointMath.Angle(endSegment.Points2()[0], endSegment.Points2()[1]),
                                        1.5 * CurveMath.Unit);
                            }
                        }
                    }
                }
            }

            // Reads the counter and then decrements it. Starting from 0, the first call records
            // the pointer and sets 50; calls then read 50 down to 1, and the call that reads 0
            // records again, so one record is taken every 51 calls.
            int counter = dragCounter--;
            if (counter == 0)
            {
                lastDragPoint = point;
                dragCounter = 50;
            }

            // ClipRect is emptied here, which is why later steps of the drag rely on the dragging
            // flag.
            ClipRect = Rect.Empty;
            ComputeBounds();
            RefreshIfNeeded();
        }

        /// <summary>
        /// Re-fits after only the start endpoint left its segment: center becomes the line
        /// intersection, startPoint is projected at its current radius, and endPoint is placed at
        /// that same radius.
        /// </summary>
        void SnapToStart()
        {
            Point3D candidate, opposite;
            startLine = new Line2(startSegment.Points2()[0], startSegment.Points2()[1]);
            endLine = new Line2(endSegment.Points2()[0], endSegment.Points2()[1]);
            center = startLine.Intersect(endLine);

            candidate = PointMath.Polar(center, startSegment.Opacity(), PointMath.Distance(center, startPoint));
            opposite = PointMath.Polar(center, startSegment.Opacity(), -PointMath.Distance(center, startPoint));
            if (PointMath.Distance(startPoint, candidate) < PointMath.Distance(startPoint, opposite))
                startPoint = candidate;
            else
                startPoint = opposite;

            // The end side uses the new startPoint's radius so both endpoints lie on one circle.
            candidate = PointMath.Polar(center, endSegment.Opacity(), PointMath.Distance(center, startPoint));
            opposite = PointMath.Polar(center, endSegment.Opacity(), -PointMath.Distance(center, startPoint));
            if (PointMath.Distance(endPoint, candidate) < PointMath.Distance(endPoint, opposite))
                endPoint = candidate;
            else
                endPoint = opposite;
            UpdateTextPlacement();
        }

        /// <summary>
        /// Same as SnapToStart, but the end side is projected first, at the radius of the current
        /// startPoint, and the start side follows at the same radius.
        /// </summary>
        void SnapToEnd()
        {
            startLine = new Line2(startSegment.Points2()[0], startSegment.Points2()[1]);
            endLine = new Line2(endSegment.Points2()[0], endSegment.Points2()[1]);
            center = startLine.Intersect(endLine);

            Point3D candidate = PointMath.Polar(center, endSegment.Opacity(), PointMath.Distance(center, startPoint));
            Point3D opposite = PointMath.Polar(center, endSegment.Opacity(), -PointMath.Distance(center, startPoint));
            if (PointMath.Distance(endPoint, candidate) < PointMath.Distance(endPoint, opposite))
                endPoint = candidate;
            else
                endPoint = opposite;

            candidate = PointMath.Polar(center, startSegment.Opacity(), PointMath.Distance(center, startPoint));
            opposite = PointMath.Polar(center, startSegment.Opacity(), -PointMath.Distance(center, startPoint));
            if (PointMath.Distance(startPoint, candidate) < PointMath.Distance(startPoint, opposite))
                startPoint = candidate;
            else
                startPoint = opposite;
            UpdateTextPlacement();
        }

        /// <summary>
        /// Shared tail of the snap methods: it updates angle, moves the label onto the arc at the
        /// start radius, sets textAngle tangent to the arc, and rebuilds the extension lines.
        /// </summary>
        void UpdateTextPlacement()
        {
            double radius = PointMath.Distance(center, startPoint);
            angle = CurveGeometry.ArcSpan(startPoint, center, endPoint, reflex);
            double direction = PointMath.Angle(center, textPosition);
            Point3D placement = PointMath.Polar(center, direction, radius);
            // Tries the label's current direction first, then turns it by 90 and 180 degrees; 270
            // is used without a check.
            if (CurveMath.IsOnArc(placement, startPoint, center, endPoint, reflex))
                textPosition = placement;
            else
            {
                placement = PointMath.Polar(center, direction + 90, radius);
                if (CurveMath.IsOnArc(placement, startPoint, center, endPoint, reflex))
                    textPosition = placement;
                else
                {
                    placement = PointMath.Polar(center, direction + 180, radius);
                    if (CurveMath.IsOnArc(placement, startPoint, center, endPoint, reflex))
                        textPosition = placement;
                    else
                    {
                        placement = PointMath.Polar(center, direction + 270, radius);
                        textPosition = placement;
                    }
                }
            }

            textAngle = PointMath.Angle(center, textPosition) + 90;

            extension1End = extension1Start = startPoint;

            if (!startSegment.Contains(startPoint))
            {
                if (PointMath.Distance(startSegment.Points2()[0], startPoint) < PointMath.Distance(startSegment.Points2()[1], startPoint))
                {
                    extension1Start = PointMath.Polar(startSegment.Points2()[0],
                            PointMath.Angle(startSegment.Points2()[1], startSegment.Points2()[0]),
                            1.5 * CurveMath.Unit);
                    extension1End = PointMath.Polar(startPoint,
                            PointMath.Angle(startSegment.Points2()[1], startSegment.Points2()[0]),
                            1.5 * CurveMath.Unit);
                }
                else
                {
                    extension1Start = PointMath.Polar(startSegment.Points2()[1],
                            PointMath.Angle(startSegment.Points2()[0], startSegment.Points2()[1]),
                            1.5 * CurveMath.Unit);
                    extension1End = PointMath.Polar(startPoint,
                            PointMath.Angle(startSegment.Points2()[0], startSegment.Points2()[1]),
                            1.5 * CurveMath.Unit);
                }
            }

            extension2End = extension2Start = endPoint;
            // An end point lying on its segment keeps a zero-length extension line.
            if (endSegment.Contains(endPoint)) return;

            if (PointMath.Distance(endSegment.Points2()[0], endPoint) < PointMath.Distance(endSegment.Points2()[1], endPoint))
            {
                extension2Start = PointMath.Polar(endSegment.Points2()[0],
                        PointMath.Angle(endSegment.Points2()[1], endSegment.Points2()[0]),
                        1.5 * CurveMath.Unit);
                extension2End = PointMath.Polar(endPoint,
                        PointMath.Angle(endSegment.Points2()[1], endSegment.Points2()[0]),
                        1.5 * CurveMath.Unit);
            }
            else
            {
                extension2Start = PointMath.Polar(endSegment.Points2()[1],
                        PointMath.Angle(endSegment.Points2()[0], endSegment.Points2()[1]),
                        1.5 * CurveMath.Unit);
                extension2End = PointMath.Polar(endPoint,
                        PointMath.Angle(endSegment.Points2()[0], endSegment.Points2()[1]),
                        1.5 * CurveMath.Unit);
            }
        }

        /// <summary>
        /// Handles an edited handle point. Index 0 moves the label around the center; index 1 sets
        /// the arc radius from the point and re-fits endpoints, reflex, angle, label and extension
        /// lines, following the same steps as Translate3. Without an end segment it returns before
        /// the base call.
        /// </summary>
        protected override void OnPointChanged(int index, Point3D point)
        {
            if (endSegment == null) return;

            if (index == 0)
            {
                double direction = PointMath.Angle(center, point);
                double distance = PointMath.Distance(center, textPosition);
                textPosition = PointMath.Polar(center, direction, distance);
                textAngle = PointMath.Angle(center, textPosition) + 90;
            }
            else if (index == 1)
            {
                double radius = PointMath.Distance(center, point);
                Point3D candidate = PointMath.Polar(center, startSegment.Opacity(), radius);
                Point3D opposite = PointMath.Polar(center, startSegment.Opacity(), -radius);

                if (PointMath.Distance(point, candidate) < PointMath.Distance(point, opposite))
                    startPoint = candidate;
                else
                    startPoint = opposite;

                candidate = PointMath.Polar(center, endSegment.Opacity(), radius);
                opposite = PointMath.Polar(center, endSegment.Opacity(), -radius);

                if (PointMath.Distance(point, candidate) < PointMath.Distance(point, opposite))
                    endPoint = candidate;
                else
                    endPoint = opposite;

                // See the reflex examples in Translate3; the rule here is identical.
                double startAngle = PointMath.Angle(center, startPoint);
                double endAngle = PointMath.Angle(center, endPoint);
                double pointAngle = PointMath.Angle(center, point);

                if (startAngle > endAngle && startAngle > pointAngle && endAngle < pointAngle)
                    reflex = false;
                else if (startAngle < endAngle && startAngle > pointAngle && endAngle > pointAngle)
                    reflex = false;
                else if (startAngle < endAngle && startAngle < pointAngle && endAngle < pointAngle)
                    reflex = false;
                else
                    reflex = true;
                angle = CurveGeometry.ArcSpan(startPoint, center, endPoint, reflex);

                double textDirection = PointMath.Angle(center, textPosition);
                Point3D placement = PointMath.Polar(center, textDirection, radius);
                if (CurveMath.IsOnArc(placement, startPoint, center, endPoint, reflex))
                    textPosition = placement;
                else
                {
                    placement = PointMath.Polar(center, textDirection + 90, radius);
                    if (CurveMath.IsOnArc(placement, startPoint, center, endPoint, reflex))
                        textPosition = placement;
                    else
                    {
                        placement = PointMath.Polar(center, textDirection + 180, radius);
                        if (CurveMath.IsOnArc(placement, startPoint, center, endPoint, reflex))
                            textPosition = placement;
                        else
                        {
                            placement = PointMath.Polar(center, textDirection + 270, radius);
                            textPosition = placement;
                        }
                    }
                }

                textAngle = PointMath.Angle(center, textPosition) + 90;

                extension1End = extension1Start = startPoint;

                if (!startSegment.Contains(startPoint))
                {
                    if (PointMath.Distance(startSegment.Points2()[0], startPoint) < PointMath.Distance(startSegment.Points2()[1], startPoint))
                    {
                        extension1Start = PointMath.Polar(startSegment.Points2()[0],
                                PointMath.Angle(startSegment.Points2()[1], startSegment.Points2()[0]),
                                1.5 * CurveMath.Unit);
                        extension1End = PointMath.Polar(startPoint,
                                PointMath.Angle(startSegment.Points2()[1], startSegment.Points2()[0]),
                                1.5 * CurveMath.Unit);
                    }
                    else
                    {
                        extension1Start = PointMath.Polar(startSegment.Points2()[1],
                                PointMath.Angle(startSegment.Points2()[0], startSegment.Points2()[1]),
                                1.5 * CurveMath.Unit);
                        extension1End = PointMath.Polar(startPoint,
                                PointMath.Angle(startSegment.Points2()[0], startSegment.Points2()[1]),
                                1.5 * CurveMath.Unit);
                    }
                }

                extension2End = extension2Start = endPoint;

                if (!endSegment.Contains(endPoint))
                {
                    if (PointMath.Distance(endSegment.Points2()[0], endPoint) < PointMath.Distance(endSegment.Points2()[1], endPoint))
                    {
                        extension2Start = PointMath.Polar(endSegment.Points2()[0],
                                PointMath.Angle(endSegment.Points2()[1], endSegment.Points2()[0]),
                                1.5 * CurveMath.Unit);
                        extension2End = PointMath.Polar(endPoint,
                                PointMath.Angle(endSegment.Points2()[1], endSegment.Points2()[0]),
                                1.5 * CurveMath.Unit);
                    }
                    else
                    {
                        extension2Start = PointMath.Polar(endSegment.Points2()[1],
                                PointMath.Angle(endSegment.Points2()[0], endSegment.Points2()[1]),
                                1.5 * CurveMath.Unit);
                        extension2End = PointMath.Polar(endPoint,
                                PointMath.Angle(endSegment.Points2()[0], endSegment.Points2()[1]),
                                1.5 * CurveMath.Unit);
                    }
                }
            }

            // The same 51-call throttle as in Translate3.
            int counter = dragCounter--;
            if (counter == 0)
            {
                lastDragPoint = point;
                dragCounter = 50;
            }

            base.OnPointChanged(index, point);
        }

        /// <summary>
        /// Eleven editable properties with indices 0 to 10, shared by GetLabel, GetAttribute and
        /// TryUpdate.
        /// </summary>
        public override int GetCount()
        {
            return 11;
        }

        /// <summary>
        /// Returns the localized label for each property index, or null for any other index.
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
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the current value for each property index; index 7 returns a font list instead
        /// of a single name, and indices outside 0 to 10 give null.
        /// </summary>
        public override object GetAttribute(int index)
        {
            switch (index)
            {
                case 0:
                    return arrowsInward;
                case 1:
                    return autoText;
                case 2:
                    return format;
                case 3:
                    return text;
                case 4:
                    return flipText;
                case 5:
                    return mirrored;
                case 6:
                    return useDefaultFont;
                case 7:
                    {
                        // Slot 0 starts as null and the system families fill the rest; a sort puts
                        // null first, so after copying back, slot 0 is overwritten with the
                        // current fontName and the sorted family names follow it.
                        string[] names = new string[Fonts.SystemFontFamilies.Count + 1];
                        int position = 1;
                        foreach (FontFamily family in Fonts.SystemFontFamilies) names[position++] = family.Source;
                        List<string> sorted = new List<string>(names);
                        sorted.Sort();
                        position = 0;
                        foreach (string name in sorted) names[position++] = name;
                        names[0] = fontName;
                        return names;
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
        /// Applies a property value and refreshes. The casts throw InvalidCastException for a value
        /// of the wrong type. Indices 1 and 6 return false, skipping the device invalidate; every
        /// other index returns true.
        /// </summary>
        public override bool TryUpdate(int index, object value)
        {
            switch (index)
            {
                case 0:
                    arrowsInward = (bool)value;
                    break;
                case 1:
                    autoText = (bool)value;
                    RefreshIfNeeded();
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
                    mirrored = (bool)value;
                    break;
                case 6:
                    useDefaultFont = (bool)value;
                    fontChanged = true;
                    RefreshIfNeeded();
                    return false;
                case 7:
                    // Only element 0 of the array is read, matching the layout returned by
                    // GetAttribute index 7.
                    if (fontName != ((Array)value).GetValue(0) as string)
                    {
                        fontName = ((Array)value).GetValue(0) as string;
                        fontChanged = true;
                    }
                    break;
                case 8:
                    {
                        // The sign is dropped, and a zero or unchanged height leaves textHeight
                        // and fontChanged alone.
                        double height = Math.Abs(ValueConverter2.ToDouble(value, 0));
                        if (height > 0 && height != textHeight)
                        {
                            textHeight = height;
                            fontChanged = true;
                        }
                        break;
                    }
                case 9:
                    bold = (bool)value;
                    fontChanged = true;
                    break;
                case 10:
                    italic = (bool)value;
                    fontChanged = true;
                    break;
            }
            RefreshIfNeeded();
            if (Context != null && Enabled)
                Context.Device().Invalidate();
            return true;
        }

        /// <summary>
        /// Reads one stored field by key; a null or unknown key reads nothing from the stream.
        /// Segment links arrive as indices 5 and 6 and are resolved in RefreshGeometry.
        /// needsRecompute is cleared on every call, so the loaded geometry is used as stored.
        /// </summary>
        protected override void ReadExtra(BinaryReader reader, string key, DrillDocument document)
        {
            string name;
            if ((name = key) != null)
            {
                if (fieldKeys == null)
                {
                    var keys = new Dictionary<string, int>(27);
                    keys.Add(StringDecoder.ResolveString(1296867038), 0);
                    keys.Add(StringDecoder.DecodeString(1266591374), 1);
                    keys.Add(StringDecoder.Decode(1825513483), 2);
                    keys.Add(StringDecoder.DecryptString(65597285), 3);
                    keys.Add(StringDecoder.ResolveString2(2082973698), 4);
                    keys.Add(StringDecoder.ResolveString(1296867037), 5);
                    keys.Add(StringDecoder.DecodeString(1266591373), 6);
                    keys.Add(StringDecoder.Decode(1825513478), 7);
                    keys.Add(StringDecoder.DecryptString(65597282), 8);
                    keys.Add(StringDecoder.ResolveString2(2082973697), 9);
                    keys.Add(StringDecoder.ResolveString3(1195819523), 10);
                    keys.Add(StringDecoder.Decode(1825513477), 11);
                    keys.Add(StringDecoder.DecodeString2(673209482), 12);
                    keys.Add(StringDecoder.ResolveString(1296867036), 13);
                    keys.Add(StringDecoder.DecodeString4(877433992), 14);
                    keys.Add(StringDecoder.DecryptString(65597283), 15);
                    keys.Add(StringDecoder.DecodeString5(1122166561), 16);
                    keys.Add(StringDecoder.DecodeString(1266591372), 17);
                    keys.Add(StringDecoder.DecodeString3(1419167354), 18);
                    keys.Add(StringDecoder.ResolveString2(2082973696), 19);
                    keys.Add(StringDecoder.ResolveString3(1195819522), 20);
                    keys.Add(StringDecoder.Decode(1825513476), 21);
                    keys.Add(StringDecoder.DecodeString2(673209477), 22);
                    keys.Add(StringDecoder.ResolveString(1296866979), 23);
                    keys.Add(StringDecoder.DecodeString4(877433999), 24);
                    keys.Add(StringDecoder.DecryptString(65597280), 25);
                    keys.Add(StringDecoder.DecodeString5(1122166562), 26);

                    fieldKeys = keys;
                }
                int field;
                if (fieldKeys.TryGetValue(name, out field))
                {
                    switch (field)
                    {
                        case 0:
                            arrowsInward = reader.ReadBoolean();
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
                            textPosition = PointSerializer.ReadPoint(reader);
                            break;
                        case 5:
                            startIndex = reader.ReadInt32();
                            break;
                        case 6:
                            endIndex = reader.ReadInt32();
                            break;
                        case 7:
                            startAnchor = PointSerializer.ReadPoint(reader);
                            break;
                        case 8:
                            endAnchor = PointSerializer.ReadPoint(reader);
                            break;
                        case 9:
                            startPoint = PointSerializer.ReadPoint(reader);
                            break;
                        case 10:
                            endPoint = PointSerializer.ReadPoint(reader);
                            break;
                        case 11:
                            extension1Start = PointSerializer.ReadPoint(reader);
                            break;
                        case 12:
                            extension1End = PointSerializer.ReadPoint(reader);
                            break;
                        case 13:
                            extension2Start = PointSerializer.ReadPoint(reader);
                            break;
                        case 14:
                            extension2End = PointSerializer.ReadPoint(reader);
                            break;
                        case 15:
                            startArrowTip = PointSerializer.ReadPoint(reader);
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
                            mirrored = reader.ReadBoolean();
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
                            reflex = reader.ReadBoolean();
                            break;
                        case 26:
                            center = PointSerializer.ReadPoint(reader);
                            break;
                    }
                }
            }
            // Runs even for unknown keys, so a loaded shape never derives its points from the
            // anchors.
            needsRecompute = false;
        }

        /// <summary>
        /// Writes each field under its own key, and segment links as the segments' ZIndex values.
        /// endArrowTip is not among them; BuildArc sets it again.
        /// </summary>
        protected override void OnSave(BinaryWriter writer)
        {
            PointSerializer.WriteBool(writer, StringDecoder.Decode(1825513475), arrowsInward);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString3(1195819525), textAngle);
            PointSerializer.WriteString(writer, StringDecoder.ResolveString2(2082973703), text);
            PointSerializer.WriteString(writer, StringDecoder.DecodeString3(1419167349), format);
            PointSerializer.WritePoint(writer, StringDecoder.DecodeString(1266591371), textPosition);
            // A side with no linked segment writes no index, so on reading that index stays -1.
            if (startSegment != null)
                PointSerializer.WriteInt(writer, StringDecoder.DecodeString2(673209476), startSegment.ZIndex());
            if (endSegment != null)
                PointSerializer.WriteInt(writer, StringDecoder.DecodeString2(673209479), endSegment.ZIndex());
            PointSerializer.WritePoint(writer, StringDecoder.DecodeString5(1122166563), startAnchor);
            PointSerializer.WritePoint(writer, StringDecoder.DecryptString(65597282), endAnchor);
            PointSerializer.WritePoint(writer, StringDecoder.DecodeString4(877433998), startPoint);
            PointSerializer.WritePoint(writer, StringDecoder.ResolveString(1296866978), endPoint);
            PointSerializer.WritePoint(writer, StringDecoder.DecodeString2(673209478), extension1Start);
            PointSerializer.WritePoint(writer, StringDecoder.Decode(1825513474), extension1End);
            PointSerializer.WritePoint(writer, StringDecoder.ResolveString3(1195819524), extension2Start);
            PointSerializer.WritePoint(writer, StringDecoder.ResolveString2(2082973702), extension2End);
            PointSerializer.WritePoint(writer, StringDecoder.DecodeString3(1419167348), startArrowTip);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString(1266591370), textHeight);
            PointSerializer.WriteBool(writer, StringDecoder.DecodeString5(1122166572), autoText);
            PointSerializer.WriteBool(writer, StringDecoder.DecryptString(65597281), flipText);
            PointSerializer.WriteBool(writer, StringDecoder.DecodeString4(877433997), mirrored);
            PointSerializer.WriteString(writer, StringDecoder.ResolveString(1296866977), fontName);
            PointSerializer.WriteBool(writer, StringDecoder.DecodeString2(673209473), bold);
            PointSerializer.WriteBool(writer, StringDecoder.Decode(1825513473), italic);
            PointSerializer.WriteBool(writer, StringDecoder.ResolveString3(1195819527), useDefaultFont);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString2(2082973701), angle);
            PointSerializer.WriteBool(writer, StringDecoder.DecodeString3(1419167351), reflex);
            PointSerializer.WritePoint(writer, StringDecoder.DecodeString(1266591369), center);
        }

        /// <summary>
        /// Reflects the dimension across mirror, either in place or into a new committed copy.
        /// Reflection reverses the direction of rotation, so reflex is inverted to keep the arc
        /// between the reflected endpoints, and mirrored is toggled so the label moves to the other
        /// side of textPosition.
        /// </summary>
        public override Shape2 Duplicate(Line2 mirror, bool inPlace)
        {
            if (inPlace)
            {
                // Reflects each handle point in place.
                for (int i = 0; i < Points2().Count; i++)
                    Points2()[i] = mirror.Reflect(Points2()[i]);

                center = mirror.Reflect(center);
                reflex = !reflex;
                startPoint = mirror.Reflect(startPoint);
                endPoint = mirror.Reflect(endPoint);
                extension1Start = mirror.Reflect(extension1Start);
                extension1End = mirror.Reflect(extension1End);
                extension2Start = mirror.Reflect(extension2Start);
                extension2End = mirror.Reflect(extension2End);
                startArrowTip = mirror.Reflect(startArrowTip);
                endArrowTip = mirror.Reflect(endArrowTip);
                startAnchor = mirror.Reflect(startAnchor);
                endAnchor = mirror.Reflect(endAnchor);
                textPosition = mirror.Reflect(textPosition);
                mirrored = !mirrored;
                OnChanged(System.EventArgs.Empty);

                return this;
            }

            OnRendered();

            // The clone's handle points are reset and replaced with reflected ones before the
            // geometry fields are overwritten.
            AngularDimension copy = (AngularDimension)Clone();
            copy.Reset();
            foreach (Point3D point in Points2())
                copy.AddPoint(mirror.Reflect(point));

            copy.startPoint = mirror.Reflect(startPoint);
            copy.endPoint = mirror.Reflect(endPoint);
            copy.extension1Start = mirror.Reflect(extension1Start);
            copy.extension1End = mirror.Reflect(extension1End);
            copy.extension2Start = mirror.Reflect(extension2Start);
            copy.extension2End = mirror.Reflect(extension2End);
            copy.startArrowTip = mirror.Reflect(startArrowTip);
            copy.endArrowTip = mirror.Reflect(endArrowTip);
            copy.startAnchor = mirror.Reflect(startAnchor);
            copy.endAnchor = mirror.Reflect(endAnchor);
            copy.textPosition = mirror.Reflect(textPosition);
            copy.center = mirror.Reflect(center);
            copy.reflex = !reflex;
            copy.mirrored = !mirrored;
            // Commit sets the copy's ScaleFactor to 1, so its first UpdateLayout rebuilds the
            // renderer unless the zoom is exactly 1.
            copy.Commit();
            OnChanged(System.EventArgs.Empty);

            return copy;
        }

        /// <summary>
        /// Empty body; ContainerNode.BeginBatch calls it.
        /// </summary>
        public void OnLoaded()
        {
        }

        /// <summary>
        /// Empty body; ContainerNode.RefreshSelection calls it.
        /// </summary>
        public void OnUnloaded()
        {
        }

        // The tree node's batch slots: updates held, then a refresh once the batch ends.

        void ContainerNode.BeginBatch() { this.OnLoaded(); }

        /// <summary>
        /// Calls OnUnloaded, whose body is empty, so this call has no effect on the shape.
        /// </summary>
        void ContainerNode.RefreshSelection() { this.OnUnloaded(); }
    }
}
