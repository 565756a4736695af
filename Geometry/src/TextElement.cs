/*
 * A text label in a drawing, anchored at its first point and carrying the string, font family,
 * size, bold, italic, rotation angle and two alignments. It draws three ways: on screen through a
 * text renderer taken from the owner's device in Render, into a PDF page through PdfSharp
 * XGraphics in OnDraw, and as an axis-aligned bounding rectangle in drawing units from
 * ComputeBounds2, which culling and hit testing use. Edits come either through the per-field
 * setters, which mark IsDirty, or through the indexed property trio GetValue, Invalidate and
 * GetLabel over slots 0 to 12; font edits set needsRebuild so the next Render frees and
 * re-acquires the renderer. The textBounds measurement is refreshed only inside Render, so bounds
 * follow the text only after a render pass at the current camera scale. ReadCustomProperty loads
 * values by name and WriteExtra saves them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
    /// <summary>
    /// Class for text shapes
    /// </summary>
    public class TextElement : PathNode
    {
        #region Fields

        private string text;
        /// <summary>
        /// Taken from the owner's device with AcquireTextRenderer in SetStyle, Apply and Render.
        /// Apply and Render hand the previous one back with FreeTextRenderer before replacing it;
        /// Dispose only drops the reference.
        /// </summary>
        private TextRendererBase textRenderer;
        /// <summary>
        /// Size of the text in device pixels, as the renderer measured it during the last Render.
        /// ComputeBounds2 divides it by Scale to get drawing units.
        /// </summary>
        private Rect textBounds;
        /// <summary>
        /// In drawing units. The renderer is asked for fontSize * Scale pixels, so a size of 2.5 at
        /// camera scale 4 requests 10.
        /// </summary>
        private double fontSize;
        private string fontFamily;
        private bool bold;
        private bool italic;
        /// <summary>
        /// Set by font edits in Invalidate, by GetAnchor and by RefreshGeometry. Render rebuilds
        /// the renderer while it is set and then clears it.
        /// </summary>
        private bool needsRebuild;
        /// <summary>
        /// When true, Render uses CreateText(Scale) and OnDraw uses CreateXFont(Scale), and the
        /// fontFamily, fontSize, bold and italic fields are ignored for drawing.
        /// </summary>
        private bool useDefaultFont;
        private HorizontalAlignment horizontalAlignment;
        private VerticalAlignment verticalAlignment;

        /// <summary>
        /// One name-to-key table shared by every instance. ReadCustomProperty builds it on first
        /// use and never rebuilds it.
        /// </summary>
        private static Dictionary<string, int> propertyNames;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The text
        /// </summary>
        public new string IsInitialized()
        {
            return text;
        }

        /// <summary>
        /// The text
        /// </summary>
        public void Text(string value)
        {
            // Assigns without comparing, so storing the same text again still marks the shape
            // dirty. The other setters compare first.
            text = value;
            IsDirty = true;
        }

        /// <summary>
        /// The font name
        /// </summary>
        public new string IsRedrawPending()
        {
            return fontFamily;
        }

        /// <summary>
        /// The font name
        /// </summary>
        public new void SetName(string value)
        {
            // Acts only when the family really changes. The new value goes through
            // StringFallback.Coalesce with a fixed fallback name before it is stored.
            if (CrossShape.IsDifferent(fontFamily, value, 582, 544))
            {
                fontFamily = Geometry.StringFallback.Coalesce(value, StringDecoder.DecryptString(428062884));
                IsDirty = true;
            }
        }

        /// <summary>
        /// The font size
        /// </summary>
        public new double GetName()
        {
            return fontSize;
        }

        /// <summary>
        /// The font size
        /// </summary>
        public void FontSize(double value)
        {
            // Exact double comparison: any different value, however small the difference, marks
            // the shape dirty.
            if (fontSize != value)
            {
                fontSize = value;
                IsDirty = true;
            }
        }

        /// <summary>
        /// Bold
        /// </summary>
        public new bool GetTag()
        {
            return bold;
        }

        /// <summary>
        /// Bold
        /// </summary>
        public void Bold(bool value)
        {
            if (bold != value)
            {
                bold = value;
                IsDirty = true;
            }
        }

        /// <summary>
        /// Italic
        /// </summary>
        public new bool GetLayoutBounds()
        {
            return italic;
        }

        /// <summary>
        /// Italic
        /// </summary>
        public void Italic(bool value)
        {
            if (italic != value)
            {
                italic = value;
                IsDirty = true;
            }
        }

        /// <summary>
        /// Use the default font settings
        /// </summary>
        public bool Visible()
        {
            return useDefaultFont;
        }

        /// <summary>
        /// Use the default font settings
        /// </summary>
        public void Visible(bool value)
        {
            // Despite its name, this overload writes useDefaultFont, and the getter above reads
            // it.
            if (useDefaultFont != value)
            {
                useDefaultFont = value;
                IsDirty = true;
            }
        }

        /// <summary>
        /// Horizontal align
        /// </summary>
        public new HorizontalAlignment GetViewBounds()
        {
            return horizontalAlignment;
        }

        /// <summary>
        /// Horizontal align
        /// </summary>
        public void HorizontalAlignment(HorizontalAlignment value)
        {
            if (horizontalAlignment != value)
            {
                horizontalAlignment = value;
                // Alignment is not one of the renderer's font parameters, so nothing is marked
                // dirty. UpdateLayout recomputes the bounds right away through ComputeBounds2.
                UpdateLayout();
            }
        }

        /// <summary>
        /// Vertical align
        /// </summary>
        public new VerticalAlignment GetPointSet()
        {
            return verticalAlignment;
        }

        /// <summary>
        /// Vertical align
        /// </summary>
        public void VerticalAlignment(VerticalAlignment value)
        {
            if (verticalAlignment != value)
            {
                verticalAlignment = value;
                // Same as the horizontal setter: it only recomputes the layout and needs no new
                // renderer.
                UpdateLayout();
            }
        }

        /// <summary>
        /// The outer rectangle
        /// </summary>
        public override Rect ComputeBounds()
        {
            // Returns the Bounds last stored by ComputeBounds2 and does not recompute it, so it
            // can lag behind edits until the next layout or render.
            return Bounds;
        }

        #endregion Properties

        #region Methods

        #region Constructors

        /// <summary>
        /// A new text object
        /// </summary>
        public TextElement(string name, BufferManager owner, bool register = true) : base(name, owner, register)
        {
            // The text is not hit-tested itself; ContainsPoint answers for it instead.
            Index = -1;
            Anchor = ShapeKind.SnapToSvgPoints;
            CanHitTest = false;

            // The starting text is the same fixed string that CreateInstance passes as a name and
            // that GetLabel returns for an unknown index.
            text = StringDecoder.DecodeString3(1596659218);

            // When the given name equals the fixed name that CreateEmpty passes, a unique display
            // name is built from a localized prefix, a separator and the next live count. Each
            // such construction therefore increments that count once.
            if (PolylineVisual3D.StringEquals(Name, StringDecoder.DecodeString4(978986909), 305, 347))
            {
                Name = ShapeBody.JoinThree(DocumentManager.Instance.Localize(StringDecoder.ResolveCachedString(1265196967)), StringDecoder.ResolveCachedString(1265196950), CadObject.IncrementLiveCount().ToString(), 395, 499);
            }

            // Each font setting reads a primary settings key, then a secondary key, then a literal
            // default. Size falls back to 2.5 and bold and italic to false.
            fontFamily = PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeString2(417595631), PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeString2(417595630), StringDecoder.DecodeText(1401822758)));

            fontSize = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871140311), PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871140310), 2.5));
            bold = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.ResolveCachedString(1265197009), PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.ResolveCachedString(1265197014), false));
            italic = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString(428062927), PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString(428062924), false));
            Angle = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString2(417595617), PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString2(417595617), 0));
            // Only one key is read here, and it defaults to true, so a new label uses the default
            // font unless the settings say otherwise.
            useDefaultFont = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeText(1401822759), true);
            // Stretch is the baseline mode: ComputeBounds2, Render and OnDraw each shift the text
            // so its baseline sits relative to the anchor, rather than aligning a box edge.
            verticalAlignment = System.Windows.VerticalAlignment.Stretch;
            horizontalAlignment = System.Windows.HorizontalAlignment.Left;
        }

        /// <summary>
        /// Make a new instance of this object
        /// </summary>
        protected override object CreateInstance(bool register = true)
        {
            // Fields are copied directly rather than through the setters, so the clone is not
            // marked dirty. The renderer and textBounds are not copied; Render acquires a renderer
            // when it finds textRenderer null.
            TextElement a = new TextElement(StringDecoder.DecodeString3(1596659218), Style, register);

            a.text = text;
            a.fontFamily = fontFamily;
            a.bold = bold;
            a.italic = italic;
            a.fontSize = fontSize;
            a.Angle = Angle;
            a.useDefaultFont = useDefaultFont;
            a.verticalAlignment = verticalAlignment;
            a.horizontalAlignment = horizontalAlignment;

            return a;
        }

        /// <summary>
        /// Set from existing object
        /// </summary>
        protected override void OnCopied(PathNode source)
        {
            TextElement a;

            // A source that is not a TextElement is ignored and leaves every field unchanged.
            if (!(source is TextElement)) return;

            a = (TextElement)source;

            text = a.text;
            fontFamily = a.fontFamily;
            bold = a.bold;
            italic = a.italic;
            fontSize = a.fontSize;
            Angle = a.Angle;
            useDefaultFont = a.useDefaultFont;
            verticalAlignment = a.verticalAlignment;
            horizontalAlignment = a.horizontalAlignment;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        public override void Dispose()
        {
            textRenderer = null;

            base.Dispose();
        }

        [System.Security.SecuritySafeCritical]
        static TextElement()
        {
            // Runs once, before the first use of the class, ahead of the StringDecoder lookups
            // that the constructors and methods make.
            StringDecoder.ႣႷ();
        }

        #endregion Constructors

        #region Setters / getters

        /// <summary>
        /// Get the owner
        /// </summary>
        public override BufferManager GetStyle()
        {
            return base.GetStyle();
        }

        /// <summary>
        /// Set the owner and create the text renderer
        /// </summary>
        public override void SetStyle(BufferManager owner)
        {
            // Acquires a renderer sized to the current Scale before the base stores the owner. The
            // renderer is taken from the owner passed in, not from Style.
            textRenderer = owner.Device2().AcquireTextRenderer(fontFamily, fontSize * Scale, italic, bold);
            textRenderer.IsEnabled = false;

            base.SetStyle(owner);
        }

        #endregion Setters / getters

        #region Functions

        public override void Apply(BufferManager owner, BufferFactory factory)
        {
            // The base runs first. Then any existing renderer goes back to the device before a new
            // one is taken for the current font settings.
            base.Apply(owner, factory);

            if (textRenderer != null)
            {
                owner.Device2().FreeTextRenderer(textRenderer);
            }

            textRenderer = owner.Device2().AcquireTextRenderer(fontFamily, fontSize * Scale, italic, bold);
            textRenderer.IsEnabled = false;
        }

        /// <summary>
        /// Make a new instance
        /// </summary>
        protected override PathNode CreateEmpty()
        {
            // Passes the fixed name that makes the constructor generate a numbered display name.
            return new TextElement(StringDecoder.DecodeString4(978986909), Style, true);
        }

        /// <summary>
        /// Force update
        /// </summary>
        public new void GetAnchor()
        {
            // Marks the renderer for rebuild and recomputes bounds at once. Those bounds still use
            // the old textBounds until Render measures again.
            needsRebuild = true;

            UpdateLayout();
        }

        protected override void RefreshGeometry()
        {
            // Sets the flag before the base refresh, so any layout done inside that refresh
            // already sees a pending rebuild.
            needsRebuild = true;
            base.RefreshGeometry();
        }

        /// <summary>
        /// Local update
        /// </summary>
        protected override void UpdateLayout()
        {
            // Bounds are computed before base.UpdateLayout runs, so the base works with the new
            // rectangle.
            ComputeBounds2();

            base.UpdateLayout();
        }

        /// <summary>
        /// Compute the outer rectangle in drawing coordinates
        /// </summary>
        protected override void ComputeBounds2()
        {
            Matrix transform;
            double baseline;
            Point3D origin;

            // Builds the map from the measured text box to drawing units. Each step adds a
            // translation, so the order below matters.
            transform = MeasureSection.GetIdentityMatrix(89, 108);

            Bounds = textBounds;
            // Converts pixels to drawing units. A box of 80 by 20 pixels measured at Scale 4
            // becomes 20 by 5 units.
            InputDialog.ScaleRect(ref Bounds, 1 / Scale, 1 / Scale, 528, 595);

            // The vertical shifts here have the opposite sign to those in Render, just as Render
            // rotates by -Angle and this method by Angle.
            PageSummaryComparer.TranslateMatrix(ref transform, 0, -TimelineView.GetRectDimension(ref Bounds, 294, 273), 115, 44);

            origin = Points[0];
            // Moves the box to the anchor point, read through the point helpers.
            PageSummaryComparer.TranslateMatrix(ref transform, ScriptPanel2.ReadPointX(ref origin, 248, 221), PropertyEditorWindow.ReadPointY(ref origin, 573, 525), 186, 229);

            if (horizontalAlignment == System.Windows.HorizontalAlignment.Center)
            {
                // Center pulls the box left by half of its GetRectEdge value, and Right by all of
                // it. Left adds nothing.
                PageSummaryComparer.TranslateMatrix(ref transform, -SortKeyComparer.GetRectEdge(ref Bounds, 85, 67) / 2, 0, 466, 397);
            }
            else if (horizontalAlignment == System.Windows.HorizontalAlignment.Right)
            {
                PageSummaryComparer.TranslateMatrix(ref transform, -SortKeyComparer.GetRectEdge(ref Bounds, 395, 413), 0, 693, 746);
            }

            if (verticalAlignment == System.Windows.VerticalAlignment.Center)
            {
                // Center and Top shift by half and by all of the GetRectDimension value. Bottom
                // adds nothing.
                PageSummaryComparer.TranslateMatrix(ref transform, 0, TimelineView.GetRectDimension(ref Bounds, 216, 239) / 2, 304, 367);
            }
            else if (verticalAlignment == System.Windows.VerticalAlignment.Top)
            {
                PageSummaryComparer.TranslateMatrix(ref transform, 0, TimelineView.GetRectDimension(ref Bounds, 725, 738), 541, 578);
            }

            if (verticalAlignment == System.Windows.VerticalAlignment.Stretch)
            {
                // The device reports the baseline in pixels for the scaled size, so dividing by
                // Scale gives drawing units: 16 pixels at Scale 4 becomes 4.
                baseline = Style.Device2().GetBaseline(fontFamily, fontSize * Scale, italic, bold) / Scale;

                transform.Translate(0, baseline);
            }

            // WPF Matrix.RotateAt takes degrees and rotates about the anchor, so the text turns
            // around its first point.
            transform.RotateAt(Angle, Points[0].X, Points[0].Y);

            // Rect.Transform returns the axis-aligned box around the transformed rectangle. A 20
            // by 5 box rotated 90 degrees becomes 5 by 20, and at 45 degrees it grows beyond both
            // sizes.
            Bounds.Transform(transform);

            ClipBounds = Rect.Empty;

            UpdateBounds();
        }

        /// <summary>
        /// Prepare drawing
        /// </summary>
        protected override void OnReset()
        {
            // On the first call a ShapeMarker child is created at the first point. OnPointChanged
            // and the refresh below rely on Children[0] existing.
            if (Children.Count == 0)
            {
                Children.Add(new ShapeMarker(Points.First(), Style));
                return;
            }

            // Nothing else to do while the camera scale is unchanged.
            if (Scale == Style.Device2().CurrentCamera().Scale())
            {
                return;
            }

            // Stores the new camera scale and refreshes the marker. Render compares its own copy
            // of Scale against the camera, so this assignment also affects when Render rebuilds.
            Scale = Style.Device2().CurrentCamera().Scale();

            Children[0].Refresh();
        }

        /// <summary>
        /// Build the cache of geometry for drawing
        /// </summary>
        public override void Render()
        {
            SlimDX.Vector2 screenPosition;
            Matrix3D transform;
            double baseline;
            Rect visibleArea;
            Point3D origin;
            ViewportBase viewport;

            // The renderer is rebuilt on a zoom change, on a pending font change, or when none
            // exists yet, for example after CreateInstance.
            if (Scale != Style.Device2().CurrentCamera().Scale() || needsRebuild || textRenderer == null)
            {
                Scale = Style.Device2().CurrentCamera().Scale();

                if (textRenderer != null)
                {
                    // The old renderer goes back to the device before a new one is acquired.
                    Style.Device2().FreeTextRenderer(textRenderer);
                }

                if (useDefaultFont)
                {
                    textRenderer = CreateText(Scale);
                }
                else
                {
                    textRenderer = Style.Device2().AcquireTextRenderer(fontFamily, fontSize * Scale, italic, bold);
                }

                // These bounds still use the previous measurement; the call at the end of Render
                // picks up the new one.
                ComputeBounds2();

                needsRebuild = false;
            }

            visibleArea = PathNode.DefaultBounds;

            // Skips drawing unless the shape is initialized and its bounds lie inside or overlap
            // PathNode.DefaultBounds.
            if (!(Initialized & (Route.RectContains(ref visibleArea, Bounds, 884, 889) || RectOverlap.Intersects(ref visibleArea, Bounds, 403, 472))))
            {
                return;
            }

            // Skips text that would be 3 pixels or smaller: 2.5 at Scale 1 gives 2.5 and is
            // skipped, while 2.5 at Scale 2 gives 5 and is drawn. The negated test also skips a
            // NaN size.
            if (!(fontSize * Scale > 3))
            {
                return;
            }

            textRenderer.IsEnabled = false;

            // A null text leaves the renderer disabled and draws nothing; an empty string still
            // goes through measuring.
            if (text == null)
            {
                return;
            }

            viewport = Style.Device2().CurrentCamera();
            origin = Points[0];
            // Everything below works in device pixels from the camera's projection of the anchor.
            screenPosition = viewport.ToDevice(ScriptPanel2.ReadPointX(ref origin, 605, 632), PropertyEditorWindow.ReadPointY(ref origin, 843, 891));

            transform = ControlExtensions.GetIdentityMatrix(1, 74);
            PointExtensions.TranslateMatrix(ref transform, new Vector3D(screenPosition.X, screenPosition.Y, 0), 283, 341);

            // This is the only place textBounds is refreshed; ComputeBounds2 depends on it.
            textBounds = textRenderer.MeasureText(text);

            if (horizontalAlignment == System.Windows.HorizontalAlignment.Center)
            {
                // Same rules as ComputeBounds2, in pixels: Center moves left by half of the edge
                // value and Right by all of it.
                PointExtensions.TranslateMatrix(ref transform, new Vector3D(-SortKeyComparer.GetRectEdge(ref textBounds, 693, 675) / 2, 0, 0), 740, 682);
            }
            else if (horizontalAlignment == System.Windows.HorizontalAlignment.Right)
            {
                PointExtensions.TranslateMatrix(ref transform, new Vector3D(-SortKeyComparer.GetRectEdge(ref textBounds, 198, 208), 0, 0), 426, 484);
            }

            if (verticalAlignment == System.Windows.VerticalAlignment.Center)
            {
                // Top and Center move up in screen space, which is the opposite of the shift in
                // drawing space.
                PointExtensions.TranslateMatrix(ref transform, new Vector3D(0, -TimelineView.GetRectDimension(ref textBounds, 933, 914) / 2, 0), 596, 538);
            }
            else if (verticalAlignment == System.Windows.VerticalAlignment.Top)
            {
                PointExtensions.TranslateMatrix(ref transform, new Vector3D(0, -TimelineView.GetRectDimension(ref textBounds, 305, 262), 0), 719, 641);
            }

            if (verticalAlignment == System.Windows.VerticalAlignment.Stretch)
            {
                baseline = Style.Device2().TextBaseline(fontFamily, fontSize * Scale, italic, bold);
                // The offset is the baseline minus the box height. A height of 20 pixels with a
                // baseline of 16 moves the text up 4 pixels.
                transform.Translate(new Vector3D(0, -textBounds.Height + baseline, 0));
            }

            // WPF Quaternion takes degrees. Rotating about the screen anchor by -Angle matches the
            // rotation by Angle about the anchor in drawing space.
            transform.RotateAt(new Quaternion(new Vector3D(0, 0, 1), -Angle), new Point3D(screenPosition.X, screenPosition.Y, 0));

            textRenderer.Transform = transform;

            // Draws at 0,0 because all positioning is already carried in Transform.
            textRenderer.DrawText(text, ActiveColor, 0, 0);

            // Recomputes bounds with the fresh textBounds, so culling and hit testing follow the
            // text as drawn.
            ComputeBounds2();
        }

        /// <summary>
        /// Hit test occured
        /// </summary>
        public override bool ContainsPoint(Point3D point)
        {
            // The point counts as a hit when it lies in the axis-aligned Bounds, so the empty
            // corners around rotated text also hit, or when FindNearestEdge finds an edge.
            return HatchPattern.RectContains(ref Bounds, ScriptPanel2.ReadPointX(ref point, 255, 218), PropertyEditorWindow.ReadPointY(ref point, 891, 843), 863, 879) || FindNearestEdge(point) != -1;
        }

        /// <summary>
        /// Points to attach things to
        /// </summary>
        public override List<Point3D> GetPoints(int index)
        {
            // Whatever the index, the anchor is the only attach point.
            List<Point3D> points;

            points = new List<Point3D>();
            points.Add(Points[0]);

            return points;
        }

        /// <summary>
        /// The index is not used: every change moves the anchor by the delta. An anchor at (10, 5)
        /// with delta (2, -1) becomes (12, 4).
        /// </summary>
        public override void OnPointChanged(int index, Point3D delta)
        {
            Point3D point;

            base.OnPointChanged(index, delta);
            point = Points[0];

            SpinningShape.SetX(ref point, ScriptPanel2.ReadPointX(ref point, 436, 401) + ScriptPanel2.ReadPointX(ref delta, 972, 1001), 96, 97);
            point.Y = PropertyEditorWindow.ReadPointY(ref point, 665, 681) + PropertyEditorWindow.ReadPointY(ref delta, 980, 996);

            Points[0] = point;

            // The marker child created by OnReset must already exist, or Children[0] fails.
            Children[0].SetPosition(point);

            // Bounds move with the anchor at once, without waiting for Render.
            this.ComputeBounds2();
        }

        /// <summary>
        /// Set a property for the control
        /// </summary>
        public override bool Invalidate(int index, object value)
        {
            HorizontalAlignment horizontal;
            VerticalAlignment vertical;
            double coordinate;
            Point3D point;

            // The slots match GetValue and GetLabel. The method returns false after an actual
            // angle change, for slot 2 and for slot 11, and true otherwise.
            switch (index)
            {
                case 0:
                    // Text changes need no new renderer because Render measures the text on every
                    // pass.
                    if (CrossShape.IsDifferent(text, (string)value, 656, 758))
                    {
                        text = (string)value;
                    }

                    break;
                case 1:
                    if (Angle != CadObject.EvaluateOrDefault(value, Angle))
                    {
                        Angle = CadObject.EvaluateOrDefault(value, Angle);

                        // Brings the angle into the range 0 to under 360. -30 becomes 330, and 725
                        // becomes 365 and then 5.
                        while (Angle < 0)
                        {
                            Angle = 360 + Angle;
                        }

                        while (Angle >= 360)
                        {
                            Angle = Angle - 360;
                        }

                        return false;
                    }

                    break;
                case 2:
                    // The cast throws if the value is not a bool. When the default font is turned
                    // on, all four font fields are reloaded from settings with defaults of 2.5,
                    // false and false.
                    useDefaultFont = (bool)value;
                    needsRebuild = true;

                    if (useDefaultFont)
                    {
                        fontFamily = PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecryptString4(1188681502), StringDecoder.DecryptString2(920046950));
                        fontSize = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString2(417595616), 2.5);
                        bold = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString2(417595619), false);
                        italic = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString3(1596659282), false);
                    }

                    return false;
                case 3:
                    // The value is an array whose element 0 is the chosen family, the same layout
                    // GetValue slot 3 returns.
                    if (CrossShape.IsDifferent(fontFamily, ApplicationHelpers.GetArrayValue((Array)value, 0, 929, 943) as string, 271, 361))
                    {
                        fontFamily = ApplicationHelpers.GetArrayValue((Array)value, 0, 89, 87) as string;
                        needsRebuild = true;
                    }

                    break;
                case 4:
                    // The evaluated size goes through ArcSegment.ApplyTrig, both for the
                    // comparison and for storing.
                    if (fontSize != ArcSegment.ApplyTrig(CadObject.EvaluateOrDefault(value, fontSize), 954, 1006))
                    {
                        fontSize = ArcSegment.ApplyTrig(CadObject.EvaluateOrDefault(value, fontSize), 85, 1);
                        needsRebuild = true;
                    }

                    break;
                case 5:
                    // Bold and italic are assigned without comparing, so setting the same value
                    // still rebuilds the renderer.
                    bold = (bool)value;
                    needsRebuild = true;
                    break;
                case 6:
                    italic = (bool)value;
                    needsRebuild = true;
                    break;
                case 7:
                    // Element 0 is a localized name. ParseHorizontalAlignment maps unknown text to
                    // Left, and only a real change updates the layout.
                    horizontal = this.ParseHorizontalAlignment(ApplicationHelpers.GetArrayValue((Array)value, 0, 65, 79) as string);
                    if (horizontal != horizontalAlignment)
                    {
                        horizontalAlignment = horizontal;
                        UpdateLayout();
                    }

                    break;

                case 8:
                    // Unknown vertical names parse to Stretch.
                    vertical = this.ParseVerticalAlignment(ApplicationHelpers.GetArrayValue((Array)value, 0, 762, 756) as string);
                    if (vertical != verticalAlignment)
                    {
                        verticalAlignment = vertical;
                        UpdateLayout();
                    }
                    break;

                case 9:
                    point = Points[0];
                    // The X coordinate is evaluated with the current X as the default. The point
                    // is rebuilt with Z set to 0, between the redraw and change notifications.
                    coordinate = CadObject.EvaluateOrDefault(value, ScriptPanel2.ReadPointX(ref point, 304, 277));
                    NotifyRedrawn();

                    point = Points[0];
                    Points[0] = new Point3D(coordinate, PropertyEditorWindow.ReadPointY(ref point, 111, 95), 0);

                    NotifyChanged();
                    UpdateLayout();
                    break;

                case 10:
                    point = Points[0];
                    // Same as slot 9 for Y; X is kept and Z is again set to 0.
                    coordinate = CadObject.EvaluateOrDefault(value, PropertyEditorWindow.ReadPointY(ref point, 419, 403));
                    NotifyRedrawn();

                    point = Points[0];
                    Points[0] = new Point3D(ScriptPanel2.ReadPointX(ref point, 811, 782), coordinate, 0);

                    NotifyChanged();
                    UpdateLayout();
                    break;

                case 11:
                    // An unchanged value returns false before any notification.
                    if (IsEnabled == (bool)value)
                    {
                        return false;
                    }

                    if (Initialized)
                    {
                        NotifyRedrawn();
                    }

                    IsEnabled = (bool)value;

                    // When a host canvas exists, its fill colour replaces this label's colour as
                    // the enabled state changes.
                    if (GetHostCanvas() != null)
                    {
                        FillColor = GetHostCanvas().FillColor;
                    }

                    if (Initialized)
                    {
                        this.OnChanged(EventArgs.Empty);

                        this.UpdateLayout();
                    }

                    return false;

                case 12:
                    // The value is converted twice, once to compare and once to store; the
                    // notifications run only when the colour differs and the shape is initialized.
                    if (ColorConversion.ToColor(value) != FillColor)
                    {
                        if (Initialized)
                        {
                            NotifyRedrawn();
                        }

                        FillColor = ColorConversion.ToColor(value);

                        if (Initialized)
                        {
                            this.OnChanged(EventArgs.Empty);

                            this.UpdateLayout();
                        }
                    }

                    break;
            }

            return true;
        }

        /// <summary>
        /// Get a property from the control
        /// </summary>
        public override object GetValue(int index)
        {
            string[] fontNames;
            int position;
            List<string> sortedNames;
            string[] horizontalNames;
            string[] verticalNames;
            Point3D point;

            switch (index)
            {
                case 0:
                    return text;
                case 1:
                    return Angle;
                case 2:
                    return useDefaultFont;
                case 3:
                    // Slot 0 is left empty for the current family; system fonts fill slots 1 to n.
                    fontNames = new string[Fonts.SystemFontFamilies.Count + 1];
                    position = 1;

                    foreach (FontFamily family in Fonts.SystemFontFamilies)
                    {
                        fontNames[position++] = CompareWindow.GetFontSource(family, 95, 104);
                    }

                    sortedNames = new List<string>(fontNames);
                    // The list includes the still-null slot 0, and the default string comparer
                    // sorts null first. Fonts B and A give [null, B, A], then [null, A, B], and
                    // finally [current, A, B].
                    sortedNames.Sort();

                    position = 0;

                    foreach (string name in sortedNames)
                    {
                        fontNames[position++] = name;
                    }

                    // Reading this slot can change the stored family: a name missing from the
                    // system fonts is replaced with a fixed default, and nothing is marked dirty.
                    if (!sortedNames.Contains(fontFamily))
                    {
                        fontFamily = StringDecoder.DecodeString2(417595618);
                    }

                    fontNames[0] = fontFamily;
                    return fontNames;
                case 4:
                    return fontSize;
                case 5:
                    return bold;
                case 6:
                    return italic;
                case 7:
                    horizontalNames = new string[4];
                    // Entry 0 is the current choice, followed by three fixed choices, all
                    // localized so ParseHorizontalAlignment can match them back.
                    horizontalNames[0] = DocumentManager.Instance.Localize(this.HorizontalAlignmentName());
                    horizontalNames[1] = DocumentManager.Instance.Localize(StringDecoder.DecryptString(428062925));
                    horizontalNames[2] = DocumentManager.Instance.Localize(StringDecoder.DecodeString3(1596659283));
                    horizontalNames[3] = DocumentManager.Instance.Localize(StringDecoder.DecryptString3(871140309));
                    return horizontalNames;
                case 8:
                    verticalNames = new string[5];
                    // Same layout with four fixed vertical choices after the current one.
                    verticalNames[0] = DocumentManager.Instance.Localize(this.VerticalAlignmentName());
                    verticalNames[1] = DocumentManager.Instance.Localize(StringDecoder.DecryptString3(871140308));
                    verticalNames[2] = DocumentManager.Instance.Localize(StringDecoder.DecodeString2(417595621));
                    verticalNames[3] = DocumentManager.Instance.Localize(StringDecoder.DecryptString2(920046972));
                    verticalNames[4] = DocumentManager.Instance.Localize(StringDecoder.DecodeString4(978986950));
                    return verticalNames;
                case 9:
                    point = Points[0];
                    return ScriptPanel2.ReadPointX(ref point, 712, 749);
                case 10:
                    point = Points[0];
                    return PropertyEditorWindow.ReadPointY(ref point, 338, 354);
                case 11:
                    return IsEnabled;
                case 12:
                    return FillColor;
            }

            return null;
        }

        public override string GetLabel(int index)
        {
            switch (index)
            {
                // One label per slot 0 to 12; GetCount must stay equal to the number of cases.
                case 0: return StringDecoder.DecryptString4(1188681489);
                case 1: return StringDecoder.DecodeString2(417595620);
                case 2: return StringDecoder.ResolveCachedString(1265197015);
                case 3: return StringDecoder.DecodeString3(1596659284);
                case 4: return StringDecoder.DecodeString4(978986949);
                case 5: return StringDecoder.DecryptString4(1188681488);
                case 6: return StringDecoder.DecodeString2(417595623);
                case 7: return StringDecoder.ResolveCachedString(1265197012);
                case 8: return StringDecoder.DecodeString3(1596659285);
                case 9: return StringDecoder.DecodeString4(978986948);
                case 10: return StringDecoder.DecryptString4(1188681491);
                case 11: return StringDecoder.DecodeString2(417595622);
                case 12: return StringDecoder.ResolveCachedString(1265197013);
            }

            // An index outside 0 to 12 gets the same fixed string that starts as the default text.
            return StringDecoder.DecodeString3(1596659218);
        }

        public override int GetCount()
        {
            // Thirteen slots, numbered 0 to 12.
            return 13;
        }

        public override bool HasFill()
        {
            return true;
        }

        public override FontFamily GetFont(int index)
        {
            if (index == 0)
            {
                // Only slot 0 has a font. It is the system family whose source string equals
                // fontFamily, or null when none matches.
                foreach (FontFamily family in Fonts.SystemFontFamilies)
                {
                    if (PolylineVisual3D.StringEquals(CompareWindow.GetFontSource(family, 1000, 991), fontFamily, 904, 994))
                    {
                        return family;
                    }
                }
            }

            return null;
        }

        public override PathNode CloneWithTransform(SlopeLine line, bool flag)
        {
            TextElement copy = (TextElement)base.CloneWithTransform(line, flag);

            // The copy's angle is negated and not brought back into 0 to 360 here, so 30 becomes
            // -30.
            copy.Angle = -copy.Angle;
            copy.Invalidate();

            return copy;
        }

        #endregion Functions

        #region Non public functions

        /// <summary>
        /// Text of the horizontal align
        /// </summary>
        private string HorizontalAlignmentName()
        {

            // Any other value, such as Stretch, falls through to the fixed string below.
            switch (horizontalAlignment)
            {
                case System.Windows.HorizontalAlignment.Left:

                    return StringDecoder.DecryptString(428062925);

                case System.Windows.HorizontalAlignment.Center:

                    return StringDecoder.DecryptString2(920046975);

                case System.Windows.HorizontalAlignment.Right:

                    return StringDecoder.DecodeText(1401822776);
            }

            return StringDecoder.DecryptString3(871140242);
        }

        /// <summary>
        /// Text of the vertical align
        /// </summary>
        private string VerticalAlignmentName()
        {
            switch (verticalAlignment)
            {
                case System.Windows.VerticalAlignment.Top:

                    return StringDecoder.DecodeString4(978986955);

                case System.Windows.VerticalAlignment.Center:

                    return StringDecoder.DecryptString4(1188681490);

                case System.Windows.VerticalAlignment.Bottom:

                    return StringDecoder.DecodeString2(417595641);
                case System.Windows.VerticalAlignment.Stretch:

                    return StringDecoder.ResolveCachedString(1265197002);
            }

            return StringDecoder.DecodeString3(1596659218);
        }

        /// <summary>
        /// Parse the align x text to an enum
        /// </summary>
        private HorizontalAlignment ParseHorizontalAlignment(string value)
        {
            // Names are compared after localization. Left and Center use StringEquals, while Right
            // uses plain ==.
            if (PolylineVisual3D.StringEquals(value, DocumentManager.Instance.Localize(StringDecoder.DecryptString4(1188681493)), 389, 495))
            {
                return System.Windows.HorizontalAlignment.Left;
            }
            else if (PolylineVisual3D.StringEquals(value, DocumentManager.Instance.Localize(StringDecoder.DecryptString2(920046975)), 210, 184))
            {
                return System.Windows.HorizontalAlignment.Center;
            }
            else if (value == DocumentManager.Instance.Localize(StringDecoder.DecryptString4(1188681492)))
            {
                return System.Windows.HorizontalAlignment.Right;
            }

            // Text that matches nothing is read as Left.
            return System.Windows.HorizontalAlignment.Left;
        }

        /// <summary>
        /// Parse the align y text to an enum
        /// </summary>
        private VerticalAlignment ParseVerticalAlignment(string value)
        {
            if (PolylineVisual3D.StringEquals(value, DocumentManager.Instance.Localize(StringDecoder.DecodeText(1401822777)), 528, 634))
            {
                return System.Windows.VerticalAlignment.Top;
            }
            else if (PolylineVisual3D.StringEquals(value, DocumentManager.Instance.Localize(StringDecoder.DecodeString2(417595621)), 140, 230))
            {
                return System.Windows.VerticalAlignment.Center;
            }
            else if (PolylineVisual3D.StringEquals(value, DocumentManager.Instance.Localize(StringDecoder.DecodeText(1401822778)), 909, 999))
            {
                return System.Windows.VerticalAlignment.Bottom;
            }
            else if (value == DocumentManager.Instance.Localize(StringDecoder.DecodeString2(417595640)))
            {
                return System.Windows.VerticalAlignment.Stretch;
            }

            // Text that matches nothing is read as Stretch, which is also the constructor's
            // default.
            return System.Windows.VerticalAlignment.Stretch;
        }

        /// <summary>
        /// Read from a file
        /// </summary>
        protected override void ReadCustomProperty(System.IO.BinaryReader reader, string name, Document2 document)
        {
            int key;

            // A null name is ignored.
            if (name == null)
            {
                return;
            }

            if (propertyNames == null)
            {
                // Built once with ten names mapped to keys 0 to 9. Later calls reuse it.
                Dictionary<string, int> names = new Dictionary<string, int>(10);
                names.Add(StringDecoder.DecodeString4(978986954), 0);
                names.Add(StringDecoder.DecodeString2(417595545), 1);
                names.Add(StringDecoder.DecodeString3(1596659286), 2);
                names.Add(StringDecoder.DecryptString4(1188681590), 3);
                names.Add(StringDecoder.ResolveCachedString(1265197003), 4);
                names.Add(StringDecoder.DecodeString4(978986953), 5);
                names.Add(StringDecoder.DecodeString2(417595643), 6);
                names.Add(StringDecoder.DecodeString3(1596659287), 7);
                names.Add(StringDecoder.DecryptString4(1188681495), 8);
                names.Add(StringDecoder.ResolveCachedString(1265197000), 9);

                propertyNames = names;
            }

            // Names not in the table are skipped, so other properties in the file do not stop the
            // load.
            if (!propertyNames.TryGetValue(name, out key))
            {
                return;
            }

            switch (key)
            {
                case 0:

                    // Appends to Points rather than replacing the first point, so the anchor is
                    // whatever point was added first.
                    Points.Add(BinaryExtensions.ReadPoint3D(reader));

                    break;

                case 1:
                    fontFamily = OperationList.ReadText(reader, 940, 975);
                    break;

                case 2:

                    fontSize = ValueChangedArgs.ReadDoubleValue(reader, 886, 780);

                    break;

                case 3:

                    italic = SceneElement.ReadFlag(reader, 104, 65);

                    break;

                case 4:

                    bold = SceneElement.ReadFlag(reader, 935, 910);

                    break;

                case 5:
                    text = OperationList.ReadText(reader, 744, 651);
                    break;
                case 6:
                    Angle = ValueChangedArgs.ReadDoubleValue(reader, 354, 280);
                    break;
                case 7:
                    useDefaultFont = reader.ReadBoolean();
                    break;

                case 8:
                    // The stored integers are cast straight to the WPF enums, matching the integer
                    // casts in WriteExtra.
                    verticalAlignment = (System.Windows.VerticalAlignment)reader.ReadInt32();
                    break;

                case 9:
                    horizontalAlignment = (System.Windows.HorizontalAlignment)reader.ReadInt32();
                    break;
            }
        }

        /// <summary>
        /// Write to a file
        /// </summary>
        protected override void WriteExtra(System.IO.BinaryWriter writer)
        {
            // Points.First() throws when there are no points, so at least an anchor must exist
            // before saving.
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString3(1596659272), Points.First());
            BinaryExtensions.WriteNamedString(writer, StringDecoder.DecryptString4(1188681494), fontFamily);

            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString3(871140296), fontSize);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString4(978986883), italic);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeText(1401822846), bold);
            BinaryExtensions.WriteNamedString(writer, StringDecoder.DecodeString3(1596659273), text);

            BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920046862), Angle);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.ResolveCachedString(1265197001), useDefaultFont);

            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecryptString(428062914), (int)verticalAlignment);
            // Writes ten named values; each must keep a name that ReadCustomProperty's table maps
            // back to the same field.
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString2(417595642), (int)horizontalAlignment);
        }

        /// <summary>
        /// Transform me
        /// </summary>
        protected override bool CanTransform(Matrix3D transform)
        {
            Point3D start, end;

            // The angle is recovered by transforming the anchor and a point 10 units away along
            // -Angle.
            start = Point3DExtensions.Copy(Points.First());
            end = Point3DExtensions.OffsetByPolar(Points.First(), -Angle, 10);

            start = ValueCollection.TransformPoint(start, transform, 833, 793);
            end = ValueCollection.TransformPoint(end, transform, 928, 1016);

            // Under a pure translation both points move together, so the bearing and the angle are
            // unchanged.
            Angle = -Point3DExtensions.Bearing(start, end);

            // Same 0 to under 360 normalization as Invalidate slot 1.
            while (Angle < 0)
            {
                Angle = 360 + Angle;
            }

            while (Angle >= 360)
            {
                Angle = Angle - 360;
            }

            ClipBounds = Layer3.ComputeBounds(642, 690);

            // The size is scaled by M22 only when ScalesText holds. A factor of 2 turns a size of
            // 2.5 into 5. CanTransform always returns true.
            if (ScalesText(transform))
            {
                fontSize *= transform.M22;
            }

            return true;
        }

        /// <summary>
        /// Whether the transform changes the text size
        /// </summary>
        private bool ScalesText(Matrix3D transform)
        {
            // Each component, read directly or through a helper, must equal the 0 or 1 shown. In
            // particular M32 must be 0, M33 1, M34 0, and all three offsets 0.
            return (RenderSurface.SelectMatrixComponent(ref transform, 737, 723) != 0 || ValueCell.ReadM22(ref transform, 499, 395) != 0) &&
                MeasureRecord.PickMatrixValue(ref transform, 794, 854) == 1 &&
                ExportOptions.GetMatrixComponent(ref transform, 4, 87) == 0 &&

                ControlHelpers.GetM13(ref transform, 325, 320) == 0 &&
                Hit.GetM14(ref transform, 216, 222) == 0 &&
                MeasureRecord.PickMatrixValue(ref transform, 788, 863) == 0 &&

                TextRendererBase.GetMatrixComponent(ref transform, 170, 163) == 0 &&
                ExportOptions.GetMatrixComponent(ref transform, 813, 889) == 0 &&
                TextRendererBase.GetMatrixComponent(ref transform, 27, 17) == 0 &&

                transform.M32 == 0 &&
                transform.M33 == 1 &&
                transform.M34 == 0 &&

                transform.OffsetX == 0 &&
                transform.OffsetY == 0 &&
                transform.OffsetZ == 0;
        }

        #endregion Non public functions

        /// <summary>
        /// Draw the text to a PDF page
        /// </summary>
        protected override void OnDraw(XGraphics graphics, double lineWidth, TORVITRO.GraphicsUnit unit, double factor, Rect clip)
        {
            XBrush brush;
            XPoint position;
            XFont font;
            XFontStyleEx fontStyle;
            XSize size;

            string[] lines;
            double offset;
            double descent;

            int line;


            // Stores the PDF graphics before culling, so Canvas is set even when nothing is drawn.
            Canvas = graphics;

            // Skips text whose bounds neither lie inside nor overlap the clip rectangle.
            if (Route.RectContains(ref clip, Bounds, 276, 281) == false && RectOverlap.Intersects(ref clip, Bounds, 443, 496) == false)
            {
                return;
            }

            if (text == null)
            {
                return;
            }

            new XPen(MarkupNode.CreateColor(VectorExtensions.GetAlpha(ref FillColor, 649, 664), ColorBrushList.GetColorChannel(ref FillColor, 876, 812), SurfaceModel.GetGreen(ref FillColor, 993, 992), ColorBrushList.GetColorChannel(ref FillColor, 936, 1001), 33, 6), lineWidth);

            // Builds the brush from the fill colour's alpha and colour channels.
            brush = new XSolidBrush(MarkupNode.CreateColor(VectorExtensions.GetAlpha(ref FillColor, 215, 198), ColorBrushList.GetColorChannel(ref FillColor, 275, 339), SurfaceModel.GetGreen(ref FillColor, 769, 768), ColorBrushList.GetColorChannel(ref FillColor, 736, 673), 753, 726));

            position = ToPdfPointFrom3D(Points[0], unit, factor);

            if (useDefaultFont)
            {
                font = CreateXFont(Scale);
            }
            else
            {
                // Bold and italic are OR-ed into one style, so both flags give a bold italic font.
                fontStyle = XFontStyleEx.Regular;

                if (bold)
                {
                    fontStyle |= XFontStyleEx.Bold;
                }

                if (italic)
                {
                    fontStyle |= XFontStyleEx.Italic;
                }

                // fontSize is converted from millimetres to XUnit before the font is built.
                font = new XFont(fontFamily, (double)ColorOptions.ToDoubleValue(ItemCollection2.MillimetersToXUnit(fontSize, 771, 884), 1012, 916), fontStyle);
            }

            // Measures the whole text once; the per-line spacing below derives from this single
            // height.
            size = ItemEventArgs.MeasureText(graphics, text, font, 408, 421);

            // The state saved here is restored at the end of this method, after the translate and
            // rotate.
            PdfGraphicsList.SaveState(graphics, 735, 754);
            StrokeGeometry.TranslateGraphics(graphics, ExportOptions.GetPointX(ref position, 953, 945), PointXDescendingComparer.GetY(ref position, 399, 460), 790, 816);

            // Rotates by -Angle, the same direction as the screen rotation in Render.
            PathRenderer.ApplyRotation(graphics, -Angle, 688, 740);

            if (horizontalAlignment == System.Windows.HorizontalAlignment.Center)
            {
                // Center moves left by half the measured width, and Right by all of it.
                StrokeGeometry.TranslateGraphics(graphics, -PairedItemCollection.GetWidth(ref size, 350, 260) / 2, 0, 882, 852);
            }
            else if (horizontalAlignment == System.Windows.HorizontalAlignment.Right)
            {
                StrokeGeometry.TranslateGraphics(graphics, -PairedItemCollection.GetWidth(ref size, 663, 717), 0, 442, 412);
            }


            if (verticalAlignment == System.Windows.VerticalAlignment.Center)
            {
                // Center moves up by half the measured height, and Top by all of it.
                StrokeGeometry.TranslateGraphics(graphics, 0, -ScriptHost.ReadHeight(ref size, 478, 443) / 2, 58, 28);
            }
            else if (verticalAlignment == System.Windows.VerticalAlignment.Top)
            {
                StrokeGeometry.TranslateGraphics(graphics, 0, -ScriptHost.ReadHeight(ref size, 775, 866), 441, 415);
            }

            // Splits on a fixed separator string and keeps empty lines, so blank lines still take
            // up space.
            lines = text.Split(new string[1] { StringDecoder.DecryptString2(920046974) }, StringSplitOptions.None);

            // Starts one line-height short of the full height. For a height of 30 and 3 lines, the
            // offset starts at 20, and lines are drawn at y -20, -10 and 0 in Stretch mode.
            offset = size.Height - size.Height / lines.Length;

            for (line = 0; line < lines.Length; line++)
            {
                if (verticalAlignment != System.Windows.VerticalAlignment.Stretch)
                {
                    // Descent in font units scaled to size: a size of 10, descent 200 and 1000
                    // units per em gives 2. Outside Stretch mode the lines shift down by the
                    // height plus this descent, to 10+2, 20+2 and 30+2.
                    descent = font.Size * font.Metrics.Descent / font.Metrics.UnitsPerEm;

                    graphics.DrawString(lines[line], font, brush, 0, -offset + size.Height + descent);
                }
                else
                {
                    graphics.DrawString(lines[line], font, brush, 0, -offset);
                }

                // Steps to the next line down by an equal share of the measured height.
                offset -= size.Height / lines.Length;
            }

            graphics.Restore();
        }

        protected override void DrawContents(XGraphics graphics, double lineWidth, TORVITRO.GraphicsUnit unit, double factor, Rect clip)
        {
            // Drawing contents is the same as OnDraw with the same arguments.
            this.OnDraw(graphics, lineWidth, unit, factor, clip);
        }

        #endregion Methods

        internal static void DisposeFont(System.Drawing.Font font, int key1, int key2)
        {
            // The loop ends only when key2 XOR key1 equals 107. Neither key changes inside it, so
            // any other pair spins forever.
            while ((key2 ^ key1) != 107)
            {
            }

            font.Dispose();
        }

        internal static void PrintDocument(System.Drawing.Printing.PrintDocument document, int key1, int key2)
        {
            // Same as DisposeFont, with a required XOR of 72 before Print runs.
            while ((key2 ^ key1) != 72)
            {
            }

            document.Print();
        }

        internal static char GetCharAt(string value, int index, int key1, int key2)
        {
            // Requires a key XOR of 13. An index outside the string throws
            // IndexOutOfRangeException.
            while ((key2 ^ key1) != 13)
            {
            }

            return value[index];
        }
    }
}
