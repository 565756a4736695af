/*
 * Renders a text label as a drillable shape. Each character becomes a glyph mesh taken from a font
 * handle created by the context's device, and each glyph gets its own transform. Glyphs run in a
 * straight, rotated line from the single anchor point, or follow the first point list of a chain
 * of linked shapes attached as a path. Property setters and TryUpdate only mark state;
 * UpdateLayout and RefreshIfNeeded later call RebuildText, which runs LayoutGlyphs, BuildContours
 * and ComputeBounds in that order. The transformed glyph outlines in contours feed bounds, hit
 * testing, line export, PDF drawing and both save formats.
 */
namespace Geometry
{
    using PdfSharp.Drawing;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public class Drill2 : Shape2
    {
        /// <summary>
        /// Maps element names read by OnBeforeLoad to the cases 0 to 11 of its switch. It is
        /// static, so all instances share it, and it is built on the first named element read.
        /// </summary>
        private static Dictionary<string, int> archiveKeys;
        /// <summary>
        /// Maps keys handed to ReadExtra to the cases 0 to 11 of its switch. It is static and
        /// shared, and it is built lazily on the first non-null key.
        /// </summary>
        private static Dictionary<string, int> binaryKeys;

        /// <summary>
        /// Text to lay out. RebuildText asks for one glyph per character, so glyphs and
        /// glyphTransforms line up with this string index for index.
        /// </summary>
        private string label;
        /// <summary>
        /// Font handle that supplies glyphs, scale and advance values. It is disposed and set to
        /// null whenever the manager, initialisation or lifetime changes, so the next RebuildText
        /// creates a fresh one from the current Context.
        /// </summary>
        private TextPathRenderer textRenderer;
        private string fontName;
        private double textSize;
        private bool isItalic;
        private bool isBold;
        /// <summary>
        /// Glyph outlines in world coordinates, one PointList per outline. BuildContours refills
        /// it, and CanAddPoint and CanTransform move its points in place without a relayout.
        /// </summary>
        private List<PointList> contours;
        /// <summary>
        /// One matrix per entry of glyphs, rebuilt by every LayoutGlyphs run. BuildContours and
        /// UpdateLayout index it with the glyph index, so it must be laid out for the current glyph
        /// list before either one runs.
        /// </summary>
        private Matrix3D[] glyphTransforms;
        private bool isFilled;
        private double letterSpacing;
        /// <summary>
        /// Tells RefreshIfNeeded whether the next RebuildText must rebuild the font handle. It is
        /// set by OnChanging and by most TryUpdate cases, and cleared after use.
        /// </summary>
        private bool needsFontReload;
        /// <summary>
        /// These five cached values record the settings the current textRenderer was built from.
        /// RebuildText compares them with the live fields to decide whether a new handle is needed.
        /// </summary>
        private string cachedFontName;
        private bool cachedBold;
        private bool cachedItalic;
        private double cachedSize;
        private string cachedLabel;
        /// <summary>
        /// Shape the text follows, or null for straight layout. Assign it only through SetPath, so
        /// that change handlers move with it.
        /// </summary>
        private Shape2 path;
        /// <summary>
        /// Chain of linked shapes that make up the path, as gathered by CollectPathShapes. Event
        /// handlers test membership against this list.
        /// </summary>
        private List<Shape2> pathShapes;
        /// <summary>
        /// Point lists built from pathShapes. Layout, anchor checks and dragging only ever read the
        /// first list.
        /// </summary>
        private List<PointList> pathPoints;
        /// <summary>
        /// Set by CollectPathShapes. When true, the path walk in LayoutGlyphs goes on from the last
        /// vertex back to the first instead of stopping.
        /// </summary>
        private bool isPathClosed;
        private bool isReversed;
        private bool isBelowPath;
        /// <summary>
        /// One entry per label character. An entry may be null when the font handle has no mesh for
        /// that character; such a glyph only advances the pen and has no contours.
        /// </summary>
        private List<ToolpathMesh> glyphs;
        /// <summary>
        /// Path id read from a saved file. A value of -1 means no pending link. RefreshIfNeeded
        /// resolves it through FindElementById, and SetPath resets it.
        /// </summary>
        private int pathId;
        /// <summary>
        /// First point of the path as last seen. OnPathShapeMoved shifts the anchor by how far this
        /// point has moved.
        /// </summary>
        private Point3D pathOrigin;

        /// <summary>
        /// Hides the base Label and holds the displayed text. Unlike the other setters, it flags
        /// IsInitialized even when the value is unchanged.
        /// </summary>
        public new string Label
        {
            get
            {
                return this.label;
            }
            set
            {
                this.label = value;
                this.IsInitialized = true;
            }
        }

        /// <summary>
        /// Gets and sets the fontName field, which RebuildText passes to CreateFontHandle. A change
        /// is flagged only when the new value differs.
        /// </summary>
        public string Text
        {
            get
            {
                return this.fontName;
            }
            set
            {
                if (this.fontName != value)
                {
                    this.fontName = value;
                    this.IsInitialized = true;
                }
            }
        }

        /// <summary>
        /// Text size, used both as the font size and as the vertical drop from the anchor to the
        /// glyph baseline in straight layout.
        /// </summary>
        public double Size
        {
            get
            {
                return this.textSize;
            }
            set
            {
                if (this.textSize != value)
                {
                    this.textSize = value;
                    this.IsInitialized = true;
                }
            }
        }

        /// <summary>
        /// Gets and sets the isItalic field, which is passed as the last argument of
        /// CreateFontHandle and is part of the cached settings.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return this.isItalic;
            }
            set
            {
                if (this.isItalic != value)
                {
                    this.isItalic = value;
                    this.IsInitialized = true;
                }
            }
        }

        /// <summary>
        /// Gets and sets the isBold field, which is passed to CreateFontHandle and compared against
        /// cachedBold.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                return this.isBold;
            }
            set
            {
                if (this.isBold != value)
                {
                    this.isBold = value;
                    this.IsInitialized = true;
                }
            }
        }

        /// <summary>
        /// Hides the base Parent and exposes the followed path instead. The setter goes through
        /// SetPath, so handlers are moved and the layout is refreshed.
        /// </summary>
        public new Shape2 Parent
        {
            get
            {
                return this.path;
            }
            set
            {
                this.SetPath(value);
            }
        }

        /// <summary>
        /// True while a path is attached, and also while a path id loaded from a file is still
        /// waiting to be resolved.
        /// </summary>
        public bool HasPath
        {
            get
            {
                if (this.path != null)
                {
                    return true;
                }
                return (this.pathId != -1);
            }
        }

        /// <summary>
        /// A text laid along a path is laid out again once its document has been read, when its
        /// path has been found (see LayoutState's load).
        /// </summary>
        public bool NeedsRefresh()
        {
            return this.HasPath;
        }

        /// <summary>
        /// Returns the cached Bounds as they stand. They are only current after ComputeBounds has
        /// run with RedrawPending set.
        /// </summary>
        public override Rect ComputeBounds2()
        {
            return this.Bounds;
        }

        /// <summary>
        /// Starts unattached (pathId -1), with size 100, no letter spacing, outline drawing and
        /// forward placement. When the base Label equals the value compared here, it is replaced by
        /// a translated resource string, a separator and the current time.
        /// </summary>
        public Drill2(string name, GeometryManager manager, bool register = true) : base(name, manager, register)
        {
            this.Index = -1;
            this.LayoutState = ShapeKind.Drill;
            this.HoveredFlag = false;
            this.label = StringDecoder.DecodeString4(877434034);
            this.fontName = StringDecoder.Decode(1825513968);
            this.isItalic = false;
            this.isBold = false;
            this.textSize = 100.0;
            this.isFilled = false;
            this.letterSpacing = 0.0;
            this.isReversed = false;
            this.isBelowPath = false;
            this.glyphs = new List<ToolpathMesh>();
            this.contours = new List<PointList>();
            this.pathId = -1;
            if (base.Label == StringDecoder.Decode(1825513560))
            {
                base.Label = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591368)) + StringDecoder.DecodeString(1266591377) + LayoutBase.CurrentTime().ToString();
            }
        }

        /// <summary>
        /// Builds a registered copy with the same text settings and deep-copied contours. The path,
        /// pathId, glyphs and font handle are not carried over, so the copy lays itself out again
        /// on its own refresh.
        /// </summary>
        protected override object CreateInstance(bool register = true)
        {
            Drill2 copy = new Drill2(StringDecoder.DecodeString(1266591437), this.Context, register);
            copy.label = this.label;
            copy.fontName = this.fontName;
            copy.isItalic = this.isItalic;
            copy.isBold = this.isBold;
            copy.textSize = this.textSize;
            copy.isFilled = this.isFilled;
            copy.letterSpacing = this.letterSpacing;
            copy.isReversed = this.isReversed;
            copy.isBelowPath = this.isBelowPath;
            copy.contours.AddRange(this.contours.ConvertAll<PointList>(c => c.Copy()));
            return copy;
        }

        /// <summary>
        /// Takes the text settings from another Drill2 and appends deep copies of its contours to
        /// any contours already held. Sources of other types change nothing here.
        /// </summary>
        protected override void OnCopied(Shape2 source)
        {
            if (source is Drill2)
            {
                Drill2 other = source as Drill2;
                this.label = other.label;
                this.fontName = other.fontName;
                this.isItalic = other.isItalic;
                this.isBold = other.isBold;
                this.textSize = other.textSize;
                this.isFilled = other.isFilled;
                this.letterSpacing = other.letterSpacing;
                this.isReversed = other.isReversed;
                this.isBelowPath = other.isBelowPath;
                this.contours.AddRange(other.contours.ConvertAll<PointList>(c => c.Copy()));
            }
        }

        /// <summary>
        /// Releases the font handle before the base class disposes, and nulls the field so later
        /// refresh checks see no handle.
        /// </summary>
        public override void Dispose()
        {
            if (this.textRenderer != null)
            {
                this.textRenderer.Dispose();
            }
            this.textRenderer = null;
            base.Dispose();
        }

        /// <summary>
        /// Returns a fresh registered Drill2 with default settings. None of this shape's text or
        /// layout is copied.
        /// </summary>
        protected override Shape2 CreateSnapshot()
        {
            return new Drill2(StringDecoder.DecodeString3(1419167300), this.Context, true);
        }

        public override GeometryManager Settings()
        {
            return base.Settings();
        }

        /// <summary>
        /// Drops the font handle before the manager changes, so the next RebuildText builds one
        /// from the device of the new Context.
        /// </summary>
        public override void Settings(GeometryManager value)
        {
            if (this.textRenderer != null)
            {
                this.textRenderer.Dispose();
            }
            this.textRenderer = null;
            base.Settings(value);
        }

        /// <summary>
        /// Drops the font handle before re-initialising, so the next RebuildText has to create a
        /// new one.
        /// </summary>
        public override void Initialize(GeometryManager manager, BufferPool pool)
        {
            if (this.textRenderer != null)
            {
                this.textRenderer.Dispose();
            }
            this.textRenderer = null;
            base.Initialize(manager, pool);
        }

        /// <summary>
        /// Forces a full rebuild with a new font handle, but only when a handle already exists. A
        /// shape that was never laid out is left to the normal refresh path.
        /// </summary>
        protected override void RefreshGeometry()
        {
            if (this.textRenderer != null)
            {
                this.RebuildText(true);
            }
            base.RefreshGeometry();
        }

        /// <summary>
        /// When a loaded path id is pending, this resolves it instead of laying out. SetPath clears
        /// pathId and calls back into this method, so the rebuild happens in that nested call. If
        /// the id isn't found, nothing is rebuilt and the id stays pending for a later attempt.
        /// </summary>
        protected override void RefreshIfNeeded()
        {
            if (this.pathId != -1)
            {
                Shape2 shape = this.Renderer().FindElementById(this.pathId, true);
                if (shape != null)
                {
                    this.SetPath(shape);
                }
                return;
            }
            // The reload flag is used once and then cleared, so repeated refreshes after a single
            // change reuse the same handle.
            this.RebuildText(this.needsFontReload);
            this.needsFontReload = false;
            base.RefreshIfNeeded();
        }

        /// <summary>
        /// Needs an enabled shape, a Context, a label and exactly one point, the anchor; otherwise
        /// it leaves everything as it is. With reloadFont false and a live handle, it only
        /// recomputes transforms, contours and bounds from the current glyphs.
        /// </summary>
        private void RebuildText(bool reloadFont = true)
        {
            if (!this.Enabled || this.Context == null || this.label == null || this.Points.Count != 1)
            {
                return;
            }
            if (!reloadFont && this.textRenderer != null)
            {
                this.LayoutGlyphs();
                this.BuildContours();
                this.ComputeBounds();
                return;
            }
            // A null font name, or the value compared against here, is replaced by a fixed family
            // name so that CreateFontHandle always receives a name.
            if (this.fontName == null || this.fontName == StringDecoder.DecodeString5(1122166639))
            {
                this.fontName = StringDecoder.DecodeString(1266591597);
            }
            // A new handle is built when any of the five cached settings differs or no handle
            // exists. Otherwise the handle is kept, its colour refreshed and the glyph list
            // refetched. That branch skips LayoutGlyphs, so the existing transforms are reused.
            if (this.cachedLabel != this.label || this.cachedFontName != this.fontName || this.cachedBold != this.isBold || this.cachedSize != this.textSize || this.cachedItalic != this.isItalic || this.textRenderer == null)
            {
                if (this.textRenderer != null)
                {
                    this.textRenderer.Dispose();
                }
                this.textRenderer = this.Context.Device().CreateFontHandle(this.fontName, this.textSize, this.isBold, this.isItalic);
                this.cachedFontName = this.fontName;
                this.cachedBold = this.isBold;
                this.cachedItalic = this.isItalic;
                this.cachedSize = this.textSize;
                this.cachedLabel = this.label;
                this.textRenderer.SetColor(this.FillColor);
                this.textRenderer.SetText(this.label);
                // The glyph list is refilled from scratch, one GetGlyph call per character, so its
                // count always equals label.Length.
                this.glyphs.Clear();
                for (int i = 0; i < this.label.Length; i++)
                {
                    this.glyphs.Add(this.textRenderer.GetGlyph(this.label[i]));
                }
                this.LayoutGlyphs();
            }
            else
            {
                this.textRenderer.SetColor(this.FillColor);
                this.glyphs.Clear();
                for (int i = 0; i < this.label.Length; i++)
                {
                    this.glyphs.Add(this.textRenderer.GetGlyph(this.label[i]));
                }
            }
            // Clearing IsInitialized cancels the pending flag that the property setters raise, so
            // UpdateLayout won't rebuild again until the next change.
            this.IsInitialized = false;
            this.BuildContours();
            this.ComputeBounds();
        }

        /// <summary>
        /// Straight layout starts at the anchor X and at the anchor Y minus textSize. For each
        /// glyph, the pair value from the previous character (times scale) plus letterSpacing is
        /// added before translating, then the glyph is rotated by OpacityValue degrees about the
        /// anchor. After that the pen advances by OffsetX times scale plus the base offset; for
        /// example a scale of 0.1, OffsetX 500 and base offset 2 give an advance of 52.
        /// </summary>
        private void LayoutGlyphs()
        {
            double x = 0.0;
            double y = 0.0;
            this.glyphTransforms = new Matrix3D[this.glyphs.Count];
            // Marks the bounds as stale so that the following ComputeBounds actually recomputes
            // them.
            this.RedrawPending = true;
            if (this.path == null)
            {
                x = this.Points.FirstPoint().X;
                y = this.Points.FirstPoint().Y - this.textSize;
                for (int i = 0; i < this.glyphs.Count; i++)
                {
                    this.glyphTransforms[i] = Matrix3D.Identity;
                    this.glyphTransforms[i].Scale(new Vector3D(this.textRenderer.GetScale(), this.textRenderer.GetScale(), 0.0));
                    ToolpathMesh glyph = this.glyphs[i];
                    // A character without a mesh keeps only the scale in its matrix and moves the
                    // pen by the font's advance width.
                    if (glyph == null)
                    {
                        x += this.textRenderer.GetAdvanceWidth();
                        continue;
                    }
                    if (i > 0)
                    {
                        x += (glyph.GetSourceValue(this.label[i - 1]) * this.textRenderer.GetScale()) + this.letterSpacing;
                    }
                    this.glyphTransforms[i].Translate(new Vector3D(x, y, 0.0));
                    this.glyphTransforms[i].RotateAt(new Quaternion(new Vector3D(0.0, 0.0, 1.0), this.OpacityValue), this.Points.FirstPoint());
                    x += (glyph.OffsetX() * this.textRenderer.GetScale()) + this.textRenderer.GetBaseOffset();
                }
                return;
            }

            // Finds the anchor's arc-length position on the first path list. A segment holds the
            // anchor when the distances to its two ends add up to less than its length plus
            // DefaultMargin. With segment lengths 10 and 20 and the anchor 5 units into the second
            // segment, this gives covered 10, segment 1 and position 15.
            int segment = 0;
            double position = 0.0;
            double covered = 0.0;
            double lastAngle = 0.0;
            Point3D lastPoint = new Point3D();
            if (this.pathPoints.Count > 0)
            {
                PointList start = this.pathPoints[0];
                for (int i = 0; i < start.Count - 1; i++)
                {
                    if (PointMath.Distance(this.Points.FirstPoint(), start[i]) + PointMath.Distance(this.Points.FirstPoint(), start[i + 1]) < PointMath.Distance(start[i], start[i + 1]) + Shape2.DefaultMargin)
                    {
                        position = covered + PointMath.Distance(this.Points.FirstPoint(), start[i]);
                        break;
                    }
                    covered += PointMath.Distance(start[i], start[i + 1]);
                    segment++;
                }
            }

            // Forward placement puts each glyph's centre at position plus half its scaled width,
            // plus the pair value from the previous character. It walks the segments until the
            // centre falls inside one, then places the glyph at that distance along the segment.
            if (!this.isReversed)
            {
                for (int i = 0; i < this.glyphs.Count; i++)
                {
                    this.glyphTransforms[i] = Matrix3D.Identity;
                    this.glyphTransforms[i].Scale(new Vector3D(this.textRenderer.GetScale(), this.textRenderer.GetScale(), 0.0));
                    ToolpathMesh glyph = this.glyphs[i];
                    if (glyph == null)
                    {
                        position += this.textRenderer.GetAdvanceWidth();
                        continue;
                    }
                    PointList points = this.pathPoints[0];
                    bool placed = false;
                    double center = position + ((glyph.OffsetX() / 2.0) * this.textRenderer.GetScale());
                    if (i > 0)
                    {
                        center += glyph.GetSourceValue(this.label[i - 1]) * this.textRenderer.GetScale();
                    }
                    // Each pass either places the glyph or moves to the next segment, adding that
                    // segment's length to covered. covered is never reset, even when a closed path
                    // wraps back to segment 0.
                    while (!placed && position <= center && segment < points.Count)
                    {
                        int next = segment + 1;
                        if (next == points.Count)
                        {
                            if (!this.isPathClosed)
                            {
                                break;
                            }
                            next = 0;
                        }
                        double length = PointMath.Distance(points[segment], points[next]);
                        if (center < covered + length)
                        {
                            double angle = PointMath.Angle(points[segment], points[next]);
                            Point3D point = PointMath.Polar(points[segment], angle, center - covered);
                            // The glyph is shifted left by half its width so it centres on the
                            // path point, and down by textSize when isBelowPath is set. It is then
                            // turned by minus the segment angle and moved onto the point.
                            this.glyphTransforms[i].Translate(new Vector3D(-(glyph.OffsetX() / 2.0) * this.textRenderer.GetScale(), this.isBelowPath ? -this.textSize : 0.0, 0.0));
                            this.glyphTransforms[i].Rotate(new Quaternion(new Vector3D(0.0, 0.0, 1.0), -angle));
                            this.glyphTransforms[i].Translate(new Vector3D(point.X, point.Y, point.Z));
                            placed = true;
                            // The next glyph starts after the far half of this one, plus the base
                            // offset and letterSpacing.
                            position = center + ((glyph.OffsetX() / 2.0) * this.textRenderer.GetScale()) + this.textRenderer.GetBaseOffset() + this.letterSpacing;
                            lastAngle = angle;
                            lastPoint = point;
                        }
                        else
                        {
                            segment++;
                            covered += length;
                        }
                        if (next == 0)
                        {
                            segment = 0;
                        }
                    }
                    // When the walk runs off an open path, the glyph is placed along the last used
                    // direction, starting from the last placed point; before any glyph has been
                    // placed these are the origin and angle 0.
                    if (!placed)
                    {
                        Point3D point = PointMath.Polar(lastPoint, lastAngle, center - covered);
                        this.glyphTransforms[i].Rotate(new Quaternion(new Vector3D(0.0, 0.0, 1.0), lastAngle));
                        this.glyphTransforms[i].Translate(new Vector3D(point.X, point.Y, point.Z));
                        position = center + this.textRenderer.MeasureCharacter(i) + this.textRenderer.GetBaseOffset() + (this.letterSpacing * i);
                    }
                }
            }
            else
            {
                // Reverse placement goes from the last glyph to the first and takes pair values
                // from the following character. It turns glyphs by 180 minus the segment angle and
                // swaps the vertical offset, so the text reads the other way along the same path.
                for (int i = this.glyphs.Count - 1; i >= 0; i--)
                {
                    this.glyphTransforms[i] = Matrix3D.Identity;
                    this.glyphTransforms[i].Scale(new Vector3D(this.textRenderer.GetScale(), this.textRenderer.GetScale(), 0.0));
                    ToolpathMesh glyph = this.glyphs[i];
                    if (glyph == null)
                    {
                        position += this.textRenderer.GetAdvanceWidth();
                        continue;
                    }
                    PointList points = this.pathPoints[0];
                    bool placed = false;
                    double center = position + ((glyph.OffsetX() / 2.0) * this.textRenderer.GetScale());
                    if (i < this.glyphs.Count - 1)
                    {
                        center += glyph.GetSourceValue(this.label[i + 1]) * this.textRenderer.GetScale();
                    }
                    while (!placed && position <= center && segment < points.Count)
                    {
                        int next = segment + 1;
                        // For an open path the walk stops past the last vertex, as in the forward
                        // loop.
                        if (!this.isPathClosed && next == points.Count)
                        {
                            break;
                        }
                        if (this.isPathClosed && next == points.Count)
                        {
                            next = 0;
                        }
                        double length = PointMath.Distance(points[segment], points[next]);
                        if (center < covered + length)
                        {
                            double angle = PointMath.Angle(points[segment], points[next]);
                            Point3D point = PointMath.Polar(points[segment], angle, center - covered);
                            this.glyphTransforms[i].Translate(new Vector3D(-(glyph.OffsetX() / 2.0) * this.textRenderer.GetScale(), this.isBelowPath ? 0.0 : -this.textSize, 0.0));
                            this.glyphTransforms[i].Rotate(new Quaternion(new Vector3D(0.0, 0.0, 1.0), 180.0 - angle));
                            this.glyphTransforms[i].Translate(new Vector3D(point.X, point.Y, point.Z));
                            placed = true;
                            position = center + ((glyph.OffsetX() / 2.0) * this.textRenderer.GetScale()) + this.textRenderer.GetBaseOffset() + this.letterSpacing;
                            lastAngle = angle;
                            lastPoint = point;
                        }
                        else
                        {
                            segment++;
                            covered += length;
                        }
                        if (next == 0)
                        {
                            segment = 0;
                        }
                    }
                    if (!placed)
                    {
                        Point3D point = PointMath.Polar(lastPoint, lastAngle, center - covered);
                        this.glyphTransforms[i].Rotate(new Quaternion(new Vector3D(0.0, 0.0, 1.0), lastAngle));
                        this.glyphTransforms[i].Translate(new Vector3D(point.X, point.Y, point.Z));
                        position = center + this.textRenderer.MeasureCharacter(i) + this.textRenderer.GetBaseOffset() + (this.letterSpacing * i);
                    }
                }
            }
        }

        /// <summary>
        /// Turns each non-null glyph's outlines into world-space PointLists through its matrix,
        /// with Z set to 0. The lists come in glyph order and then outline order.
        /// </summary>
        private void BuildContours()
        {
            this.contours.Clear();
            for (int i = 0; i < this.glyphs.Count; i++)
            {
                ToolpathMesh glyph = this.glyphs[i];
                if (glyph == null)
                {
                    continue;
                }
                foreach (List<Point> outline in glyph.Contours())
                {
                    PointList contour = new PointList();
                    this.contours.Add(contour);
                    foreach (Point point in outline)
                    {
                        contour.Add(this.glyphTransforms[i].Transform(new Point3D(point.X, point.Y, 0.0)));
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless RedrawPending is set. Bounds take the X and Y extent of the
        /// contours' 3D box, and ClipRect is cleared. The adorners are emptied so that OnChanged
        /// puts a fresh resize handle at the anchor.
        /// </summary>
        protected override void ComputeBounds()
        {
            if (this.contours == null || !this.RedrawPending)
            {
                return;
            }
            Rect3D box = ErrorReporter.GetBounds(this.contours);
            this.Bounds = new Rect(box.X, box.Y, box.SizeX, box.SizeY);
            this.ClipRect = Rect.Empty;
            this.UpdateBounds();
            this.Annotations.Clear();
            this.OnChanged();
        }

        /// <summary>
        /// With no adorners, it adds a single ResizeAdorner at the anchor and stops. Otherwise it
        /// copies the camera's scale factor when that differs, then refreshes the first adorner.
        /// </summary>
        protected override void OnChanged()
        {
            if (this.Annotations.Count == 0)
            {
                this.Annotations.Add(new ResizeAdorner(this.Points.FirstPoint(), this.Context));
                return;
            }
            if (this.ScaleFactor != this.Context.Device().Camera().GetScaleFactor())
            {
                this.ScaleFactor = this.Context.Device().Camera().GetScaleFactor();
            }
            this.Annotations[0].Refresh();
        }

        /// <summary>
        /// First applies any pending change, and recomputes bounds if they are empty. Glyphs are
        /// drawn only when the bounds lie in or touch DefaultBounds. Each glyph's own matrix is set
        /// as the world transform before its mesh is refreshed (filled) or its index buffer rebuilt
        /// (outline).
        /// </summary>
        public override void UpdateLayout()
        {
            if (this.IsInitialized)
            {
                this.RefreshIfNeeded();
            }
            if (this.Bounds.IsEmpty)
            {
                this.RedrawPending = true;
                this.ComputeBounds();
            }
            Rect view = Shape2.DefaultBounds;
            if (this.Enabled && (view.Contains(this.Bounds) || view.IntersectsWith(this.Bounds)))
            {
                this.Context.Device().BeginText();
                for (int i = 0; i < this.glyphs.Count; i++)
                {
                    this.Context.Device().ResetTransform();
                    this.Context.Device().SetWorldTransform(this.glyphTransforms[i]);
                    this.Context.Device().ApplyTransform();
                    ToolpathMesh glyph = this.glyphs[i];
                    if (glyph != null)
                    {
                        if (this.isFilled)
                        {
                            glyph.Refresh();
                        }
                        else
                        {
                            glyph.RebuildIndexBuffer();
                        }
                    }
                }
            }
            this.Context.Device().EndText();
        }

        /// <summary>
        /// Any change announced through the base class forces a new font handle on the next
        /// refresh.
        /// </summary>
        protected override void OnChanging()
        {
            this.needsFontReload = true;
        }

        /// <summary>
        /// After a quick bounds check, a point hits when it lies within DefaultMargin of a contour
        /// edge. For the edge (0,0)-(10,0) and the point (5,0), 10 - (5 + 5) = 0, which is a hit.
        /// Points inside a glyph away from its edges don't hit, and only consecutive point pairs
        /// are tested as edges.
        /// </summary>
        public override bool HitTest(Point3D point)
        {
            if (!this.Bounds.Contains(point.X, point.Y))
            {
                return false;
            }
            foreach (PointList contour in this.contours)
            {
                if (contour.Count > 0)
                {
                    Point3D previous = contour[0];
                    for (int i = 1; i < contour.Count; i++)
                    {
                        Point3D current = contour[i];
                        if (Math.Abs(PointMath.Distance(previous, current) - (PointMath.Distance(point, previous) + PointMath.Distance(point, current))) < Shape2.DefaultMargin)
                        {
                            return true;
                        }
                        previous = current;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// On a path, the move is handed to Reset. Otherwise offset is treated as a delta: after
        /// the base call, the anchor and its adorner move by offset X and Y, and the glyphs are
        /// laid out again with the current handle.
        /// </summary>
        public override void SetPoint(int index, Point3D offset)
        {
            if (this.path != null)
            {
                this.Reset(offset, true);
                return;
            }
            base.SetPoint(index, offset);
            Point3D anchor = this.Points[0];
            anchor.X += offset.X;
            anchor.Y += offset.Y;
            this.Points[0] = anchor;
            this.Annotations[0].SetOrigin(anchor);
            this.RedrawPending = true;
            this.RebuildText(false);
        }

        /// <summary>
        /// Returns deep copies, so callers can't alter the stored contours. If none exist yet they
        /// are built first, which needs glyphTransforms to be laid out.
        /// </summary>
        public override List<PointList> GetSegments()
        {
            List<PointList> segments = new List<PointList>();
            if (this.contours.Count == 0)
            {
                this.BuildContours();
            }
            foreach (PointList contour in this.contours)
            {
                segments.Add(contour.Copy());
            }
            return segments;
        }

        /// <summary>
        /// Each contour with n points gives n-1 two-dimensional PathSegments between consecutive
        /// points. Contours are used as stored and not built on demand.
        /// </summary>
        public override List<List<PathSegment>> GetPolylines()
        {
            List<List<PathSegment>> polylines = new List<List<PathSegment>>();
            foreach (PointList contour in this.contours)
            {
                List<PathSegment> polyline = new List<PathSegment>();
                polylines.Add(polyline);
                for (int i = 0; i < (contour.Count - 1); i++)
                {
                    polyline.Add(new PathSegment(PointMath.ToPoint(contour[i]), PointMath.ToPoint(contour[i + 1])));
                }
            }
            return polylines;
        }

        /// <summary>
        /// Indices match GetAttribute and GetLabel. Most cases only set a field and flag a reload,
        /// and base.TryUpdate is then called only while needsFontReload is true. Cases 7 to 9 clear
        /// the flag, so the base call is skipped for them. Cases 5, 6 and 10 do their own relayout
        /// or refresh and return false.
        /// </summary>
        public override bool TryUpdate(int index, object value)
        {
            switch (index)
            {
                case 0:
                    if (this.label != (string)value)
                    {
                        this.label = (string)value;
                        this.needsFontReload = true;
                    }
                    break;

                case 1:
                    // The value is an array whose element 0 is the chosen family name, the same
                    // shape as the array returned by GetAttribute(1).
                    if (this.fontName != (((Array)value).GetValue(0) as string))
                    {
                        this.fontName = ((Array)value).GetValue(0) as string;
                        this.needsFontReload = true;
                    }
                    break;

                case 2:
                    // Sizes are stored as absolute values, with the current size as the conversion
                    // fallback; -12 becomes 12.
                    if (this.textSize != Math.Abs(ValueConverter2.ToDouble(value, this.textSize)))
                    {
                        this.textSize = Math.Abs(ValueConverter2.ToDouble(value, this.textSize));
                        this.needsFontReload = true;
                    }
                    break;

                case 3:
                    this.isItalic = (bool)value;
                    this.needsFontReload = true;
                    break;

                case 4:
                    this.isBold = (bool)value;
                    this.needsFontReload = true;
                    break;

                case 5:
                    if (this.letterSpacing != Math.Abs(ValueConverter2.ToDouble(value, this.letterSpacing)))
                    {
                        this.letterSpacing = Math.Abs(ValueConverter2.ToDouble(value, this.letterSpacing));
                        this.needsFontReload = false;
                        this.RebuildText(false);
                        return false;
                    }
                    break;

                case 6:
                    // The angle in degrees is wrapped into [0, 360): -30 becomes 330 and 725
                    // becomes 5.
                    if (this.OpacityValue != ValueConverter2.ToDouble(value, this.OpacityValue))
                    {
                        this.OpacityValue = ValueConverter2.ToDouble(value, this.OpacityValue);
                        while (this.OpacityValue < 0.0)
                        {
                            this.OpacityValue = 360.0 + this.OpacityValue;
                        }
                        while (this.OpacityValue >= 360.0)
                        {
                            this.OpacityValue -= 360.0;
                        }
                        this.needsFontReload = false;
                        this.RebuildText(false);
                        return false;
                    }
                    break;

                case 7:
                    this.isFilled = (bool)value;
                    this.needsFontReload = false;
                    break;

                case 8:
                    this.isBelowPath = (bool)value;
                    this.needsFontReload = false;
                    this.RebuildText(false);
                    break;

                case 9:
                    this.isReversed = (bool)value;
                    this.needsFontReload = false;
                    this.RebuildText(false);
                    break;

                case 10:
                    // Setting the same selection state is a no-op. Otherwise OnRendered runs
                    // before the change, and the group's colour and change notification are
                    // applied after it.
                    if (this.IsSelected == (bool)value)
                    {
                        return false;
                    }
                    if (this.Enabled)
                    {
                        this.OnRendered();
                    }
                    this.IsSelected = (bool)value;
                    if (this.Renderer() != null)
                    {
                        this.FillColor2 = this.Renderer().GetColor();
                    }
                    if (this.Enabled)
                    {
                        this.OnChanged(EventArgs.Empty);
                        this.RefreshIfNeeded();
                    }
                    return false;

                case 11:
                    // Only a colour different from the current FillColor2 triggers the same
                    // render, notify and refresh sequence as the selection case.
                    if (DelegateRemover.ToColor(value) != this.FillColor2)
                    {
                        if (this.Enabled)
                        {
                            this.OnRendered();
                        }
                        this.FillColor2 = DelegateRemover.ToColor(value);
                        if (this.Enabled)
                        {
                            this.OnChanged(EventArgs.Empty);
                            this.RefreshIfNeeded();
                        }
                    }
                    break;
            }
            if (this.needsFontReload)
            {
                base.TryUpdate(index, value);
            }
            return true;
        }

        public override object GetAttribute(int index)
        {
            switch (index)
            {
                case 0:
                    return this.label;

                // Returns the current font name followed by all system family names sorted. Slot 0
                // starts null, so after sorting it stays first and is then overwritten. With
                // families B and A and font B, the result is [B, A, B].
                case 1:
                {
                    string[] names = new string[Fonts.SystemFontFamilies.Count + 1];
                    int position = 1;
                    foreach (FontFamily family in Fonts.SystemFontFamilies)
                    {
                        names[position++] = family.Source;
                    }
                    List<string> sorted = new List<string>(names);
                    sorted.Sort();
                    position = 0;
                    foreach (string name in sorted)
                    {
                        names[position++] = name;
                    }
                    names[0] = this.fontName;
                    return names;
                }
                case 2:
                    return this.textSize;

                case 3:
                    return this.isItalic;

                case 4:
                    return this.isBold;

                case 5:
                    return this.letterSpacing;

                case 6:
                    return this.OpacityValue;

                case 7:
                    return this.isFilled;

                case 8:
                    return this.isBelowPath;

                case 9:
                    return this.isReversed;

                case 10:
                    return this.IsSelected;

                case 11:
                    return this.FillColor2;
            }
            return null;
        }

        /// <summary>
        /// Display name for each attribute index from 0 to 11; any other index gets a default
        /// string.
        /// </summary>
        public override string GetLabel(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString(1266591368);

                case 1:
                    return StringDecoder.ResolveString2(2082974130);

                case 2:
                    return StringDecoder.Decode(1825513871);

                case 3:
                    return StringDecoder.ResolveString(1296867159);

                case 4:
                    return StringDecoder.DecryptString(65597079);

                case 5:
                    return StringDecoder.DecodeString(1266591596);

                case 6:
                    return StringDecoder.ResolveString2(2082973802);

                case 7:
                    return StringDecoder.Decode(1825513870);

                case 8:
                    return StringDecoder.ResolveString(1296867158);

                case 9:
                    return StringDecoder.DecryptString(65597076);

                case 10:
                    return StringDecoder.DecodeString(1266591399);

                case 11:
                    return StringDecoder.ResolveString2(2082973814);
            }
            return StringDecoder.Decode(1825513560);
        }

        /// <summary>
        /// Attributes are addressed by indices 0 to 11, matching the switches in TryUpdate,
        /// GetAttribute and GetLabel.
        /// </summary>
        public override int GetCount()
        {
            return 12;
        }

        /// <summary>
        /// Index 11 is listed while selected. Indices 8 and 9, the below-path and reverse settings,
        /// are listed only when no path is attached.
        /// </summary>
        public override int[] GetOutlineIndices()
        {
            List<int> indices = new List<int>();
            if (this.IsSelected)
            {
                indices.Add(11);
            }
            if (this.path == null)
            {
                indices.Add(8);
                indices.Add(9);
            }
            return indices.ToArray();
        }

        /// <summary>
        /// While selected, the base class decides; otherwise only index 11 is returned.
        /// </summary>
        public override int[] GetFaceIndices()
        {
            if (this.IsSelected)
            {
                return base.GetFaceIndices();
            }
            return new int[] { 11 };
        }

        public override bool HasFill()
        {
            return true;
        }

        /// <summary>
        /// Only index 0 has a font family: the system family whose Source equals fontName, or null
        /// when none matches.
        /// </summary>
        public override FontFamily GetFontFamily(int index)
        {
            if (index == 0)
            {
                foreach (FontFamily family in Fonts.SystemFontFamilies)
                {
                    if (family.Source == this.fontName)
                    {
                        return family;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// When the path changes, the added, moved and modified handlers leave the old path's group
        /// and join the new one's. Whether or not it changed, the path chain is rebuilt, any loaded
        /// id is cleared and the layout refreshed. Passing null detaches, which leaves straight
        /// layout.
        /// </summary>
        private void SetPath(Shape2 shape)
        {
            if (this.path != shape)
            {
                if (this.path != null)
                {
                    this.path.Renderer().RemoveAddedHandler(new ChangeHandler(this.OnPathShapeAdded));
                    this.path.Renderer().RemoveMovedHandler(new ChangeHandler(this.OnPathShapeMoved));
                    this.path.Renderer().RemoveModifiedHandler(new ChangeHandler(this.OnPathShapeModified));
                }
                this.path = shape;
                if (this.path != null)
                {
                    this.path.Renderer().AddAddedHandler(new ChangeHandler(this.OnPathShapeAdded));
                    this.path.Renderer().AddMovedHandler(new ChangeHandler(this.OnPathShapeMoved));
                    this.path.Renderer().AddModifiedHandler(new ChangeHandler(this.OnPathShapeModified));
                }
            }
            Logger.Write(StringDecoder.DecodeString4(877434170));
            this.UpdatePath();
            this.pathId = -1;
            this.RefreshIfNeeded();
        }

        /// <summary>
        /// If the modified shape is the path itself, it is dropped from the chain and the next
        /// remaining shape becomes the path, or the text detaches when none are left. A change to
        /// any other chain member only rebuilds the path points.
        /// </summary>
        private void OnPathShapeModified(object sender, EntityEventArgs e)
        {
            if (e.Target() == this.path)
            {
                this.pathShapes.Remove(this.path);
                if (this.pathShapes.Count <= 0)
                {
                    this.SetPath(null);
                }
                else
                {
                    this.SetPath(this.pathShapes[0]);
                }
            }
            else if (this.pathShapes.Contains(e.Target()))
            {
                this.UpdatePath();
                this.RefreshIfNeeded();
            }
        }

        /// <summary>
        /// Moves the anchor by the shift of the path's first point. If the origin goes from (0,0)
        /// to (5,2), an anchor at (10,0) goes to (15,2). If that lands off the path, the anchor
        /// snaps to the path start.
        /// </summary>
        private void OnPathShapeMoved(object sender, EntityEventArgs e)
        {
            if (!this.pathShapes.Contains(e.Target()))
            {
                return;
            }
            Point3D previousOrigin = this.pathOrigin;
            Point3D anchor = this.Points.FirstPoint();
            this.pathShapes = this.CollectPathShapes(this.path);
            this.pathPoints = this.BuildSegmentsFrom(this.pathShapes);
            this.pathOrigin = this.pathPoints[0].FirstPoint();
            this.Points[0] = new Point3D(anchor.X + (this.pathOrigin.X - previousOrigin.X), anchor.Y + (this.pathOrigin.Y - previousOrigin.Y), 0.0);
            if (!this.IsAnchorOnPath())
            {
                this.Points[0] = this.pathPoints[0].FirstPoint();
            }
            this.RefreshIfNeeded();
        }

        private void OnPathShapeAdded(object sender, EntityEventArgs e)
        {
            Shape2 target = e.Target();
            // A newly added hovered shape causes a rebuild when one of its end points exactly
            // equals the start of the chain's first shape or the end of its last shape.
            if (target.IsHovered() && (target.Points2().FirstPoint() == this.pathShapes[0].Points2().FirstPoint()
                || target.Points2().LastPoint() == this.pathShapes[0].Points2().FirstPoint()
                || target.Points2().FirstPoint() == this.pathShapes[this.pathShapes.Count - 1].Points2().LastPoint()
                || target.Points2().LastPoint() == this.pathShapes[this.pathShapes.Count - 1].Points2().LastPoint()))
            {
                this.UpdatePath();
                this.RefreshIfNeeded();
            }
        }

        /// <summary>
        /// Rebuilds the chain and its points from the current path and records the new origin. An
        /// anchor not lying on the first point list is moved to its start. It expects
        /// BuildSegmentsFrom to return at least one list.
        /// </summary>
        private void UpdatePath()
        {
            if (this.path != null)
            {
                this.pathShapes = this.CollectPathShapes(this.path);
                this.pathPoints = this.BuildSegmentsFrom(this.pathShapes);
                this.pathOrigin = this.pathPoints[0].FirstPoint();
                if (!this.IsAnchorOnPath())
                {
                    this.Points[0] = this.pathPoints[0].FirstPoint();
                }
            }
        }

        /// <summary>
        /// Uses the same on-segment tolerance test as LayoutGlyphs, checking only consecutive
        /// points of the first list. An empty path gives false.
        /// </summary>
        private bool IsAnchorOnPath()
        {
            if (this.pathPoints.Count > 0)
            {
                PointList points = this.pathPoints[0];
                for (int i = 0; i < (points.Count - 1); i++)
                {
                    if ((PointMath.Distance(this.Points.FirstPoint(), points[i]) + PointMath.Distance(this.Points.FirstPoint(), points[i + 1])) < (PointMath.Distance(points[i], points[i + 1]) + Shape2.DefaultMargin))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Round handles, closed polylines or splines, text shapes and unlinked shapes form a chain
        /// on their own. Any other shape is followed up through Parent to the first link, stopping
        /// if the walk returns to the start shape. The chain is then read through Sibling until it
        /// ends or returns to the first.
        /// </summary>
        protected List<Shape2> CollectPathShapes(Shape2 shape)
        {
            List<Shape2> shapes = new List<Shape2>();
            if (shape is RoundHandle
                || (shape is PolylineShape && ((PolylineShape)shape).IsClosed())
                || (shape is SplineCurve && ((SplineCurve)shape).GetIsClosed())
                || shape is TextShape
                || (shape.Parent() == null && shape.Sibling() == null))
            {
                shapes.Add(shape);
            }
            else
            {
                Shape2 first = shape;
                while (first.Parent() != null && first.Parent() != shape)
                {
                    first = first.Parent();
                }
                Shape2 current = first;
                do
                {
                    shapes.Add(current);
                    current = current.Sibling();
                }
                while (current != null && current != first);
            }
            // A single shape counts as closed when its end points match or its kind is closed. A
            // chain counts as closed when its first and last shapes meet at either end.
            this.isPathClosed = false;
            if (shapes.Count == 1)
            {
                Shape2 single = shapes[0];
                if (single.Points2().FirstPoint() == single.Points2().LastPoint()
                    || single.Layout() == ShapeKind.Circle
                    || single.Layout() == ShapeKind.Ellipse
                    || (single.Layout() == ShapeKind.Spline && ((SplineCurve)single).GetIsClosed())
                    || (single.Layout() == ShapeKind.Polyline && ((PolylineShape)single).IsClosed()))
                {
                    this.isPathClosed = true;
                }
            }
            else if (shapes.Count > 0)
            {
                if (shapes[0].Points2().FirstPoint() == shapes[shapes.Count - 1].Points2().LastPoint()
                    || shapes[0].Points2().LastPoint() == shapes[shapes.Count - 1].Points2().FirstPoint())
                {
                    this.isPathClosed = true;
                }
            }
            return shapes;
        }

        /// <summary>
        /// Reads nodes until the depth drops below the starting depth, and at least one node is
        /// always read. Only element nodes of type 0 are handled. Unnamed or unknown elements go to
        /// LoadIndex. Case 0 appends a point, so the anchor comes from the file. Case 11 only
        /// stores the id, which RefreshIfNeeded resolves later.
        /// </summary>
        protected override void OnBeforeLoad(IArchive archive)
        {
            int depth = archive.Depth();
            do
            {
                archive.Read();
                if (archive.NodeType() != 0)
                {
                    continue;
                }
                string name = archive.Name();
                if (name == null)
                {
                    this.LoadIndex(archive);
                    continue;
                }
                if (archiveKeys == null)
                {
                    Dictionary<string, int> keys = new Dictionary<string, int>(12);
                    keys.Add(StringDecoder.DecodeString3(1419167396), 0);
                    keys.Add(StringDecoder.DecodeString2(673209619), 1);
                    keys.Add(StringDecoder.DecodeString5(1122166619), 2);
                    keys.Add(StringDecoder.ResolveString3(1195819598), 3);
                    keys.Add(StringDecoder.DecodeString4(877434169), 4);
                    keys.Add(StringDecoder.DecodeString3(1419167724), 5);
                    keys.Add(StringDecoder.DecodeString2(673209627), 6);
                    keys.Add(StringDecoder.DecodeString5(1122166492), 7);
                    keys.Add(StringDecoder.ResolveString3(1195819915), 8);
                    keys.Add(StringDecoder.DecodeString4(877434168), 9);
                    keys.Add(StringDecoder.DecryptString(65597373), 10);
                    keys.Add(StringDecoder.DecodeString5(1122166569), 11);
                    archiveKeys = keys;
                }
                int key;
                if (!archiveKeys.TryGetValue(name, out key))
                {
                    this.LoadIndex(archive);
                    continue;
                }
                switch (key)
                {
                    case 0:
                        this.Points.Add(archive.ReadPoint());
                        break;

                    case 1:
                        this.fontName = archive.ReadString();
                        break;

                    case 2:
                        this.textSize = archive.ReadDouble();
                        break;

                    case 3:
                        this.isBold = archive.ReadBoolean();
                        break;

                    case 4:
                        this.isItalic = archive.ReadBoolean();
                        break;

                    case 5:
                        this.label = archive.ReadString();
                        break;

                    case 6:
                        this.OpacityValue = archive.ReadDouble();
                        break;

                    case 7:
                        this.letterSpacing = archive.ReadDouble();
                        break;

                    case 8:
                        this.isReversed = archive.ReadBoolean();
                        break;

                    case 9:
                        this.isBelowPath = archive.ReadBoolean();
                        break;

                    case 10:
                        this.isFilled = archive.ReadBoolean();
                        break;

                    case 11:
                        this.pathId = archive.ReadInt32();
                        break;
                }
            }
            while (archive.Depth() >= depth);
        }

        /// <summary>
        /// Writes the anchor and all text settings as named values. The path's ZIndex is written
        /// only while a path is attached, and it is the value the loader reads back into pathId.
        /// </summary>
        protected override void OnAfterLoad(IArchive archive)
        {
            archive.Write(StringDecoder.DecodeString5(1122166679), this.Points.FirstPoint());
            archive.Write(StringDecoder.DecryptString(65597307), this.fontName);
            archive.Write(StringDecoder.DecodeString4(877434110), this.textSize);
            archive.Write(StringDecoder.DecodeString3(1419167240), this.isBold);
            archive.Write(StringDecoder.DecodeString2(673209590), this.isItalic);
            archive.Write(StringDecoder.DecodeString5(1122166483), this.label);
            archive.Write(StringDecoder.DecryptString(65597267), this.OpacityValue);
            archive.Write(StringDecoder.ResolveString2(2082974080), this.letterSpacing);
            archive.Write(StringDecoder.ResolveString(1296867157), this.isReversed);
            archive.Write(StringDecoder.DecodeString(1266591595), this.isBelowPath);
            archive.Write(StringDecoder.Decode(1825513696), this.isFilled);
            if (this.path != null)
            {
                archive.Write(StringDecoder.Decode(1825513687), this.path.ZIndex());
            }
        }

        /// <summary>
        /// Binary counterpart of OnBeforeLoad using its own key table. Null and unknown keys are
        /// ignored here instead of being passed on.
        /// </summary>
        protected override void ReadExtra(BinaryReader reader, string key, DrillDocument document)
        {
            if (key == null)
            {
                return;
            }
            if (binaryKeys == null)
            {
                Dictionary<string, int> keys = new Dictionary<string, int>(12);
                keys.Add(StringDecoder.DecodeString2(673209408), 0);
                keys.Add(StringDecoder.DecodeString5(1122166493), 1);
                keys.Add(StringDecoder.ResolveString3(1195819914), 2);
                keys.Add(StringDecoder.DecodeString4(877434175), 3);
                keys.Add(StringDecoder.DecodeString3(1419167451), 4);
                keys.Add(StringDecoder.DecodeString2(673209597), 5);
                keys.Add(StringDecoder.DecodeString5(1122166693), 6);
                keys.Add(StringDecoder.ResolveString3(1195819917), 7);
                keys.Add(StringDecoder.DecodeString4(877434174), 8);
                keys.Add(StringDecoder.DecodeString3(1419167727), 9);
                keys.Add(StringDecoder.ResolveString2(2082974087), 10);
                keys.Add(StringDecoder.ResolveString3(1195819560), 11);
                binaryKeys = keys;
            }
            int index;
            if (binaryKeys.TryGetValue(key, out index))
            {
                switch (index)
                {
                    case 0:
                        this.Points.Add(PointSerializer.ReadPoint(reader));
                        return;

                    case 1:
                        this.fontName = reader.ReadString();
                        return;

                    case 2:
                        this.textSize = reader.ReadDouble();
                        return;

                    case 3:
                        this.isBold = reader.ReadBoolean();
                        return;

                    case 4:
                        this.isItalic = reader.ReadBoolean();
                        return;

                    case 5:
                        this.label = reader.ReadString();
                        return;

                    case 6:
                        this.OpacityValue = reader.ReadDouble();
                        return;

                    case 7:
                        this.letterSpacing = reader.ReadDouble();
                        return;

                    case 8:
                        this.isReversed = reader.ReadBoolean();
                        return;

                    case 9:
                        this.isBelowPath = reader.ReadBoolean();
                        return;

                    case 10:
                        this.isFilled = reader.ReadBoolean();
                        return;

                    case 11:
                        this.pathId = reader.ReadInt32();
                        return;
                }
            }
        }

        /// <summary>
        /// Writes the same values as OnAfterLoad in binary form. The path key is left out when no
        /// path is attached, so pathId stays -1 on reading.
        /// </summary>
        protected override void OnSave(BinaryWriter writer)
        {
            PointSerializer.WritePoint(writer, StringDecoder.ResolveString3(1195819840), this.Points.FirstPoint());
            PointSerializer.WriteString(writer, StringDecoder.DecodeString4(877434007), this.fontName);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString(1296867156), this.textSize);
            PointSerializer.WriteBoolean(writer, StringDecoder.DecodeString2(673209490), this.isBold);
            PointSerializer.WriteBoolean(writer, StringDecoder.Decode(1825513869), this.isItalic);
            PointSerializer.WriteString(writer, StringDecoder.ResolveString3(1195819913), this.label);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString2(2082973716), this.OpacityValue);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString3(1419167726), this.letterSpacing);
            PointSerializer.WriteBoolean(writer, StringDecoder.DecodeString(1266591594), this.isReversed);
            PointSerializer.WriteBoolean(writer, StringDecoder.DecodeString5(1122166280), this.isBelowPath);
            PointSerializer.WriteBoolean(writer, StringDecoder.DecryptString(65597373), this.isFilled);
            if (this.path != null)
            {
                PointSerializer.WriteInt32(writer, StringDecoder.ResolveString3(1195819560), this.path.ZIndex());
            }
        }

        /// <summary>
        /// Without a path, the stored contours move directly by the offset (Z included), bounds are
        /// marked stale and true is returned. On a path, the target is projected onto each segment
        /// of the first list. Among projections lying within a segment, the nearest one becomes the
        /// anchor; for (0,0)-(10,0) and target (4,3), the anchor becomes (4,0), 3 away. If none
        /// fits, the anchor stays put.
        /// </summary>
        protected override bool CanAddPoint(Point3D offset)
        {
            if (this.path == null)
            {
                if (this.contours != null)
                {
                    foreach (PointList contour in this.contours)
                    {
                        for (int i = 0; i < contour.Count; i++)
                        {
                            Point3D point = contour[i];
                            contour[i] = new Point3D(point.X + offset.X, point.Y + offset.Y, point.Z + offset.Z);
                        }
                    }
                }
                this.RedrawPending = true;
                return true;
            }
            if (this.pathPoints.Count > 0)
            {
                Point3D target = new Point3D(this.Points.FirstPoint().X + offset.X, this.Points.FirstPoint().Y + offset.Y, 0.0);
                PointList points = this.pathPoints[0];
                if (points.Count > 1)
                {
                    Point3D nearest = this.Points.FirstPoint();
                    double best = double.MaxValue;
                    for (int i = 0; i < points.Count - 1; i++)
                    {
                        Line2 line = new Line2(points[i], points[i + 1]);
                        Point3D projected = line.ProjectPoint(target);
                        if (PointMath.Distance(projected, points[i]) + PointMath.Distance(projected, points[i + 1]) < PointMath.Distance(points[i], points[i + 1]) + Shape2.DefaultMargin)
                        {
                            double distance = PointMath.Distance(projected, target);
                            if (distance < best)
                            {
                                best = distance;
                                nearest = projected;
                            }
                        }
                    }
                    this.Points[0] = nearest;
                    this.Annotations[0].SetOrigin(nearest);
                }
            }
            this.RefreshIfNeeded();
            return false;
        }

        /// <summary>
        /// Contours are transformed in place. The new angle comes from transforming the anchor and
        /// a point 10 units along the text direction, then negating the angle between them and
        /// wrapping it into [0, 360). textSize is scaled by M22 only when IsPlainScale accepts the
        /// matrix.
        /// </summary>
        protected override bool CanTransform(Matrix3D matrix)
        {
            foreach (PointList contour in this.contours)
            {
                for (int i = 0; i < contour.Count; i++)
                {
                    contour[i] = matrix.Transform(contour[i]);
                }
            }
            Point3D origin = PointMath.Copy(this.Points.FirstPoint());
            Point3D direction = PointMath.Polar(this.Points.FirstPoint(), -this.OpacityValue, 10.0);
            origin = matrix.Transform(origin);
            direction = matrix.Transform(direction);
            this.OpacityValue = -PointMath.Angle(origin, direction);
            while (this.OpacityValue < 0.0)
            {
                this.OpacityValue = 360.0 + this.OpacityValue;
            }
            while (this.OpacityValue >= 360.0)
            {
                this.OpacityValue -= 360.0;
            }
            if (this.IsPlainScale(matrix))
            {
                this.textSize *= matrix.M22;
            }
            this.ClipRect = Rect.Empty;
            return true;
        }

        /// <summary>
        /// Returns true only when every component checked below holds its expected value. Some
        /// components are read through helper calls with fixed arguments; the others are read
        /// directly from the matrix.
        /// </summary>
        private bool IsPlainScale(Matrix3D matrix)
        {
            if (EntryEditorWindow.GetMatrixComponent(ref matrix, 435, 495) == 0.0 && ChunkTable.ReadMatrixValue(ref matrix, 501, 459) == 0.0)
            {
                return false;
            }
            if (OptionsDialog.SelectMatrixValue(ref matrix, 138, 135) != 1.0)
            {
                return false;
            }
            if (matrix.M12 != 0.0)
            {
                return false;
            }
            if (ElementEntry.SelectMatrixValue(ref matrix, 340, 294) != 0.0)
            {
                return false;
            }
            if (ElementEntry.SelectMatrixValue(ref matrix, 488, 411) != 0.0)
            {
                return false;
            }
            if (ElementEntry.SelectMatrixValue(ref matrix, 631, 515) != 0.0)
            {
                return false;
            }
            if (ElementEntry.SelectMatrixValue(ref matrix, 696, 717) != 0.0)
            {
                return false;
            }
            if (matrix.OffsetZ != 0.0)
            {
                return false;
            }
            if (EntryEditorWindow.GetMatrixComponent(ref matrix, 285, 320) != 0.0)
            {
                return false;
            }
            if (matrix.M32 != 0.0)
            {
                return false;
            }
            if (matrix.M33 != 1.0)
            {
                return false;
            }
            if (matrix.M34 != 0.0)
            {
                return false;
            }
            if (matrix.OffsetX != 0.0)
            {
                return false;
            }
            if (matrix.OffsetY != 0.0)
            {
                return false;
            }
            if (matrix.OffsetZ != 0.0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A mirrored copy reads in the opposite turning sense, so its angle is negated before it
        /// is invalidated.
        /// </summary>
        public override Shape2 Duplicate(Line2 mirror, bool keepOriginal)
        {
            Drill2 copy = (Drill2)base.Duplicate(mirror, keepOriginal);
            copy.OpacityValue = -copy.OpacityValue;
            copy.Invalidate();
            return copy;
        }

        /// <summary>
        /// Turns every contour edge into its own AngledLine. When at least one line is made, this
        /// shape leaves its group and the lines join that group and are committed. With no lines,
        /// the shape stays and an empty list is returned.
        /// </summary>
        public override List<Shape2> AsList()
        {
            List<Shape2> lines = new List<Shape2>();
            foreach (PointList contour in this.GetSegments())
            {
                for (int i = 0; i < (contour.Count - 1); i++)
                {
                    AngledLine line = new AngledLine(StringDecoder.ResolveString(1296867048), this.Context, true);
                    line.AddPoint(contour[i]);
                    line.AddPoint(contour[i + 1]);
                    lines.Add(line);
                }
            }
            if (lines.Count > 0)
            {
                ElementGroup group = this.Renderer();
                group.RemoveElement(this);
                foreach (Shape2 line in lines)
                {
                    line.Renderer(group);
                    line.Commit();
                }
            }
            return lines;
        }

        /// <summary>
        /// Without fill, each contour is drawn as a polygon when its first and last page points
        /// match, and as separate lines otherwise. With fill, all contours are filled together as
        /// one path using the winding rule.
        /// </summary>
        protected override void DrawFallback(XGraphics graphics, double lineWidth, TORVITRO.GraphicsUnit unit, double scale, Rect clip)
        {
            this.Graphics = graphics;
            // Nothing is drawn when the bounds lie entirely outside the clip rectangle.
            if (!clip.Contains(this.Bounds) && !clip.IntersectsWith(this.Bounds))
            {
                return;
            }
            // Pen and brush both take their ARGB colour from FillColor2, and every point is
            // converted to page units through ToPagePoint with the given unit and scale.
            XPen pen = new XPen(XColor.FromArgb(this.FillColor2.A, this.FillColor2.R, this.FillColor2.G, this.FillColor2.B), lineWidth);
            if (!this.isFilled)
            {
                List<PointList> segments = this.GetSegments();
                foreach (PointList contour in segments)
                {
                    XPoint[] points = new XPoint[contour.Count];
                    int count = 0;
                    foreach (Point3D point in contour)
                    {
                        points[count++] = this.ToPagePoint(point.X, point.Y, unit, scale);
                    }
                    if (points[0] == points[points.Length - 1])
                    {
                        graphics.DrawPolygon(pen, points);
                    }
                    else
                    {
                        for (int i = 0; i < (points.Length - 1); i++)
                        {
                            graphics.DrawLine(pen, points[i], points[i + 1]);
                        }
                    }
                }
                return;
            }
            List<SceneNode> polygons = PolygonClipper.WrapAll(this.ToPolygons(this.GetSegments()));
            List<SceneNode> holes = new List<SceneNode>();
            foreach (SceneNode polygon in polygons)
            {
                foreach (SceneNode child in polygon.Children)
                {
                    if (child.Children.Count > 0)
                    {
                        holes.AddRange(child.Children);
                        child.Children.Clear();
                    }
                }
            }
            if (holes.Count > 0)
            {
                polygons.AddRange(holes);
            }
            List<PointList> outlines = this.GetSegments();
            XBrush brush = new XSolidBrush(XColor.FromArgb(this.FillColor2.A, this.FillColor2.R, this.FillColor2.G, this.FillColor2.B));
            XGraphicsPath fillPath = new XGraphicsPath();
            fillPath.FillMode = XFillMode.Winding;
            foreach (PointList contour in outlines)
            {
                XPoint[] points = new XPoint[contour.Count];
                int count = 0;
                foreach (Point3D point in contour)
                {
                    points[count++] = this.ToPagePoint(point.X, point.Y, unit, scale);
                }
                fillPath.AddPolygon(points);
            }
            // All outlines go into one path with winding fill, so overlapping outlines fill
            // according to their combined winding.
            graphics.DrawPath(brush, fillPath);
        }

        /// <summary>
        /// Reports the Disposed flag of the given ComObject.
        /// </summary>
        internal static bool IsDisposed(SlimDX.ComObject instance, int key1, int key2)
        {
            return instance.Disposed;
        }

        /// <summary>
        /// key1 XOR key2 of 40 tells whether the text ends with the value; any other (39) whether the
        /// two differ.
        /// </summary>
        internal static bool MatchesName(string text, string value, int key1, int key2)
        {
            // For example, key1 8 and key2 32 give 40, so the call tests whether text ends with
            // value.
            switch (key2 ^ key1)
            {
                case 40:
                    return text.EndsWith(value);
                default:
                    return text != value;
            }
        }
    }
}
