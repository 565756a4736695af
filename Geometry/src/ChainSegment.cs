/*
 * ChainSegment lays out a string of glyphs either freely at its single anchor point, rotated by
 * Weight, or along the merged path of a chain of linked drawing items, and keeps one transform per
 * glyph in a parallel array. Glyphs come from one of two sources: a text renderer created on the
 * graphics context for system fonts, or stroke pages of a registry font taken from ItemRegistry.
 * RebuildGlyphs loads glyphs when font, text or style changed and then calls one of the two layout
 * methods, after which BuildOutlines turns glyph polylines into world-space outlines and
 * ComputeBounds derives bounds and the single ring handle. Those outlines feed hit testing, stroke
 * export, PDF output and explode-to-lines. Attaching to a parent subscribes to that parent's layer
 * events so the chain and the anchor are rebuilt whenever linked items are added, replaced or
 * removed. A saved parent reference is held as a pending id until UpdateLayout can resolve it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
    /// <summary>
    /// A line of text that is placed at a point or laid out along a chain of linked drawing items.
    /// </summary>
    public class ChainSegment : DrawingItem
    {
        /// <summary>
        /// Raw text as entered; it may contain "{u+XXXX}" escapes, which DecodeText expands before
        /// glyphs are fetched.
        /// </summary>
        private string text;
        /// <summary>
        /// System-font renderer built from the graphics context; it is disposed and set to null
        /// whenever the context or document changes, and a null renderer forces a full glyph
        /// rebuild.
        /// </summary>
        private TextRunRenderer renderer;
        private string fontName;
        private double fontSize;
        private bool bold;
        private bool italic;
        /// <summary>
        /// World-space outlines, one PointList per glyph polyline, produced by BuildOutlines from
        /// glyph polylines and glyphTransforms.
        /// </summary>
        private List<PointList> outlines;
        /// <summary>
        /// One transform per entry of glyphs, same length and index; BuildOutlines and Refresh2
        /// rely on this pairing, so a layout method must run after glyphs changes.
        /// </summary>
        private Matrix3D[] glyphTransforms;
        private bool filled;
        private double spacing;
        private bool rebuildPending;
        /// <summary>
        /// The last* fields record the font settings and text that the current renderer was built
        /// with; RebuildGlyphs compares them to decide whether a new renderer is needed.
        /// </summary>
        private string lastFontName;
        private bool lastItalic;
        private bool lastBold;
        private double lastFontSize;
        private string lastText;
        private DrawingItem parentItem;
        /// <summary>
        /// Items linked to the parent in path order, as returned by CollectLinked.
        /// </summary>
        private List<DrawingItem> chain;
        /// <summary>
        /// Strokes merged from the chain; only the first PointList is used as the path that text
        /// follows.
        /// </summary>
        private List<PointList> chainPaths;
        private bool chainClosed;
        private bool reverseDirection;
        private bool textBelow;
        private List<GeometryLayer> glyphs;
        /// <summary>
        /// Parent id read from a saved file, or -1 when none is waiting; UpdateLayout resolves it
        /// once the layer can find the item.
        /// </summary>
        private int pendingParentId;
        /// <summary>
        /// Start of the merged path when the chain was last built; OnChainItemReplaced uses it to
        /// keep the anchor's offset from the path start.
        /// </summary>
        private Point3D pathStart;
        /// <summary>
        /// GPU meshes built for registry-font strokes; each is removed from Context before the list
        /// is rebuilt or the item is disposed.
        /// </summary>
        private List<ResourceHandle> meshes;

        public string PathSpec
        {
            // Text is returned raw, escapes included.
            get { return text; }
            set
            {
                // No equality check here, unlike the font properties, so every assignment marks
                // the item dirty.
                text = value;
                IsDirty = true;
            }
        }

        public string FontName
        {
            get { return fontName; }
            set
            {
                if (fontName != value)
                {
                    fontName = value;
                    IsDirty = true;
                }
            }
        }

        public double FontSize
        {
            get { return fontSize; }
            set
            {
                if (fontSize != value)
                {
                    fontSize = value;
                    IsDirty = true;
                }
            }
        }

        public bool Bold
        {
            get { return bold; }
            set
            {
                if (bold != value)
                {
                    bold = value;
                    IsDirty = true;
                }
            }
        }

        public bool Italic
        {
            get { return italic; }
            set
            {
                if (italic != value)
                {
                    italic = value;
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Exposes the filled flag, which switches drawing and PDF output between filled shapes and
        /// outlines.
        /// </summary>
        public bool IsClosed3
        {
            get { return filled; }
        }

        public double ItemSpacing
        {
            get { return spacing; }
        }

        public new DrawingItem Parent
        {
            get { return parentItem; }
            set { AttachParent(value); }
        }

        /// <summary>
        /// An item counts as attached while its parent reference is still pending, before
        /// UpdateLayout has resolved it.
        /// </summary>
        public bool IsAttached
        {
            get { return parentItem != null || pendingParentId != -1; }
        }

        public override Rect ComputeBounds2()
        {
            return Bounds;
        }

        /// <summary>
        /// The constructor reads each default from SettingsStore2 using the same key twice, once as
        /// the outer lookup and once to produce the fallback; the fallbacks are false for flags,
        /// 2.5 for the font size and 0 for spacing.
        /// </summary>
        public ChainSegment(string name, VertexBufferManager context, bool temporary = true) : base(name, context, temporary)
        {
            // Index -1 marks the item as not yet placed in a layer order, and pendingParentId -1
            // below means no saved parent waits to be resolved.
            Index = -1;
            Style = ElementKind.TextPath;
            IsClosed = false;
            text = StringDecoder.DecodeString2(1906432652);
            fontName = SettingsStore2.FieldAccessor.GetString(StringDecoder.DecodeString4(1467999218), SettingsStore2.FieldAccessor.GetString(StringDecoder.DecodeString4(1467999218), StringDecoder.DecodeString5(1434660392)));
            bold = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecryptString2(687115491), SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecryptString2(687115491), false));
            italic = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString6(224053866), SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString6(224053866), false));
            fontSize = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString5(1434660786), SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString5(1434660787), 2.5));
            filled = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString4(1467999217), SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString4(1467999217), false));
            spacing = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString(540081727), SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString(540081727), 0d));
            reverseDirection = false;
            textBelow = false;
            glyphs = new List<GeometryLayer>();
            outlines = new List<PointList>();
            pendingParentId = -1;
            meshes = new List<ResourceHandle>();
            // When the label equals the string compared here, a translated prefix plus the next
            // model number is used, so that each new item gets a distinct label.
            if (Label == StringDecoder.DecodeString3(1540053451))
            {
                Label = Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432815)) + StringDecoder.DecodeString2(1906432659) + ModelBase.NextNumber().ToString();
            }
        }

        /// <summary>
        /// Copies text and style settings into a fresh item; the parent and chain are not carried
        /// over, so the copy starts unattached with pendingParentId -1.
        /// </summary>
        protected override object CreateInstance(bool temporary = true)
        {
            ChainSegment copy = new ChainSegment(StringDecoder.DecryptString(1890623625), Context, temporary);
            copy.text = text;
            copy.fontName = fontName;
            copy.bold = bold;
            copy.italic = italic;
            copy.fontSize = fontSize;
            copy.filled = filled;
            copy.spacing = spacing;
            copy.reverseDirection = reverseDirection;
            copy.textBelow = textBelow;
            copy.outlines.AddRange(outlines);
            return copy;
        }

        /// <summary>
        /// Only ChainSegment sources are copied; any other item type leaves this one unchanged.
        /// </summary>
        protected override void CopyExtras(DrawingItem source)
        {
            if (!(source is ChainSegment))
                return;
            ChainSegment other = (ChainSegment)source;
            text = other.text;
            fontName = other.fontName;
            bold = other.bold;
            italic = other.italic;
            fontSize = other.fontSize;
            filled = other.filled;
            spacing = other.spacing;
            reverseDirection = other.reverseDirection;
            textBelow = other.textBelow;
            outlines.AddRange(other.outlines);
        }

        /// <summary>
        /// The renderer and meshes hold context resources, so they are released here before the
        /// base class tears down the rest.
        /// </summary>
        public override void Dispose()
        {
            if (renderer != null)
            {
                renderer.Dispose();
                renderer = null;
            }
            foreach (ResourceHandle mesh in meshes)
                Context.RemoveMesh(mesh);
            meshes.Clear();
            base.Dispose();
        }

        protected override DrawingItem CreateEmpty()
        {
            return new ChainSegment(StringDecoder.DecodeString3(1540053451), Context, true);
        }

        public override VertexBufferManager Document
        {
            get { return base.Document; }
            // The renderer was created from the old context, so it is dropped; the next Refresh
            // sees the null renderer and rebuilds glyphs with force.
            set
            {
                if (renderer != null)
                    renderer.Dispose();
                renderer = null;
                base.Document = value;
            }
        }

        public override void Bind(VertexBufferManager manager, BufferManager buffers)
        {
            // Same reasoning as the Document setter: binding to another manager invalidates a
            // renderer made on the previous one.
            if (renderer != null)
                renderer.Dispose();
            renderer = null;
            base.Bind(manager, buffers);
        }

        /// <summary>
        /// A null renderer means the glyphs must be recreated before the base refresh draws
        /// anything.
        /// </summary>
        protected override void Refresh()
        {
            if (renderer == null)
                RebuildGlyphs(true);
            base.Refresh();
        }

        protected override void UpdateLayout()
        {
            // While a saved parent id is unresolved, the method only tries to find it; on success
            // AttachParent runs layout itself, and on failure layout is skipped until a later call
            // finds the parent.
            if (pendingParentId != -1)
            {
                DrawingItem item = Layer.FindItemById(pendingParentId, true);
                if (item != null)
                    AttachParent(item);
                return;
            }
            // rebuildPending, set by ResetState and TryUpdate, chooses a full rebuild; it is
            // cleared after use so later calls only re-lay out.
            RebuildGlyphs(rebuildPending);
            rebuildPending = false;
            base.UpdateLayout();
        }

        /// <summary>
        /// With force false and an existing renderer, only the layout is redone from the current
        /// glyphs; otherwise glyphs are reloaded when any cached setting differs or no renderer
        /// exists, or refreshed for the current color when nothing changed. Either way outlines and
        /// bounds are rebuilt at the end. Nothing happens without a matrix and context, with null
        /// text, or unless the item has exactly one point.
        /// </summary>
        private void RebuildGlyphs(bool force = true)
        {
            if (!HasMatrix || Context == null)
                return;
            // FontExists may replace an unknown font name with a fallback, so this must run before
            // the font name is used below.
            FontExists();
            if (text == null || Points.Count != 1)
                return;
            if (!force && renderer != null)
            {
                // A name starting with the prefix StringDecoder returns here is laid out as a
                // registry stroke font; any other name as a system font.
                if (fontName.StartsWith(StringDecoder.DecodeString3(1540053113)))
                    LayoutStrokeFont();
                else
                    LayoutSystemFont();
            }
            else
            {
                // A null name, or the name compared here, is replaced before it is used as a key
                // for the renderer or the registry.
                if (fontName == null || fontName == StringDecoder.DecodeString(540082149))
                    fontName = StringDecoder.DecodeString4(1467999216);
                // The renderer is rebuilt only when text, font, size, bold or italic differs from
                // what it was built with, or when none exists.
                if (lastText != text || lastFontName != fontName || lastItalic != italic || lastFontSize != fontSize || lastBold != bold || renderer == null)
                {
                    if (fontName.StartsWith(StringDecoder.DecodeString(540081726)))
                    {
                        glyphs.Clear();
                        // Registry fonts are looked up by the font name minus its prefix; each
                        // decoded character gets a GeometryLayer made from the font page for that
                        // character, colored and sized by the current settings.
                        TurtleDocument font = ItemRegistry.Instance.FindEntry(ViewportControl.ParseText(PathHelper2.StripPrefix(fontName, StringDecoder.DecodeString4(1467999215)), 253, 163));
                        foreach (char ch in DecodeText())
                            glyphs.Add(new GeometryLayer(Context, null, font.GetPage(ch), CurrentColor, fontSize));
                        LayoutStrokeFont();
                    }
                    else
                    {
                        if (renderer != null)
                            renderer.Dispose();
                        // A new renderer is created for the current font settings, and the last*
                        // fields are updated right after so the next call can skip the rebuild
                        // when nothing changed.
                        renderer = Context.Context.CreateTextRenderer(fontName, fontSize, italic, bold);
                        lastFontName = fontName;
                        lastItalic = italic;
                        lastBold = bold;
                        lastFontSize = fontSize;
                        lastText = text;
                        renderer.SetColor(CurrentColor);
                        renderer.SetText(text);
                        glyphs.Clear();
                        foreach (char ch in DecodeText())
                            glyphs.Add(renderer.GetGlyph(ch));
                        LayoutSystemFont();
                    }
                }
                else if (fontName.StartsWith(StringDecoder.DecodeString2(1906432814)))
                {
                    glyphs.Clear();
                    TurtleDocument font = ItemRegistry.Instance.FindEntry(ViewportControl.ParseText(PathHelper2.StripPrefix(fontName, StringDecoder.DecodeString4(1467999215)), 963, 925));
                    foreach (char ch in DecodeText())
                        glyphs.Add(new GeometryLayer(Context, null, font.GetPage(ch), CurrentColor, fontSize));
                }
                else
                {
                    // The color is reapplied before fetching glyphs, so a color change alone still
                    // takes effect without a new renderer.
                    renderer.SetColor(CurrentColor);
                    glyphs.Clear();
                    foreach (char ch in DecodeText())
                        glyphs.Add(renderer.GetGlyph(ch));
                }
                // IsDirty is cleared only on the forced path, where glyphs were actually reloaded.
                IsDirty = false;
            }
            BuildOutlines();
            ComputeBounds();
        }

        /// <summary>
        /// Returns true when fontName matches a system family source or a registry font name with
        /// its prefix; otherwise fontName is replaced with a fallback name and false is returned.
        /// </summary>
        private bool FontExists()
        {
            foreach (FontFamily family in Fonts.SystemFontFamilies)
            {
                if (family.Source == fontName)
                    return true;
            }
            foreach (TurtleDocument font in ItemRegistry.Instance)
            {
                if (StringDecoder.DecodeString6(224053865) + font.GetName() == fontName)
                    return true;
            }
            fontName = StringDecoder.DecodeString(540081725);
            return false;
        }

        /// <summary>
        /// Builds glyphTransforms for system-font glyphs. Unattached, glyphs run left to right from
        /// the anchor, one font size below it, and the whole line is rotated by Weight about the
        /// anchor. Attached, each glyph is centered on a point along the first chain path and
        /// rotated to that segment's direction.
        /// </summary>
        private void LayoutSystemFont()
        {
            double x = 0d;
            double y = 0d;
            glyphTransforms = new Matrix3D[glyphs.Count];
            NeedsUpdate = true;
            // Free layout, example: anchor (10, 20) and fontSize 2.5 give y = 17.5; with scale
            // 0.5, a glyph PositionX of 3 and descent 0.2, the next glyph starts at x = 10 + 1.5 +
            // 0.2 = 11.7 before its pair term and spacing are added.
            if (parentItem == null)
            {
                Point3D origin = Points.StartPoint();
                x = origin.X;
                y = origin.Y - fontSize;
                for (int c = 0; c < glyphs.Count; c++)
                {
                    // Scale, Translate and RotateAt each append to the transform in place; this
                    // works because an array element is a variable, while a local copy of the
                    // struct would be modified and lost.
                    glyphTransforms[c] = Matrix3D.Identity;
                    double scale = 1d;
                    // Without a renderer these advances fall back to 1, so layout still produces
                    // positions.
                    double blankAdvance = 1d;
                    double extraAdvance = 1d;
                    if (renderer != null)
                    {
                        scale = renderer.GetScale();
                        blankAdvance = renderer.GetLineHeight();
                        extraAdvance = renderer.GetDescent();
                    }
                    glyphTransforms[c].Scale(new Vector3D(scale, scale, 0d));
                    GeometryLayer glyph = glyphs[c];
                    // A null glyph has no shape; it only advances x by the renderer's line height
                    // and keeps its scale-only transform.
                    if (glyph == null)
                    {
                        x += blankAdvance;
                        continue;
                    }
                    // Adds the glyph's value for the preceding raw character, scaled, plus user
                    // spacing, before the glyph is positioned.
                    if (c > 0 && c < text.Length)
                        x += glyph.GetSourceValue(text[c - 1]) * scale + spacing;
                    glyphTransforms[c].Translate(new Vector3D(x, y, 0d));
                    // Weight is an angle in degrees about the Z axis; rotating about the anchor
                    // keeps the first glyph at the anchor while the line turns.
                    glyphTransforms[c].RotateAt(new Quaternion(new Vector3D(0d, 0d, 1d), Weight), Points.StartPoint());
                    x += glyph.PositionX * scale + extraAdvance;
                }
                return;
            }

            // Along a path, segment, travelled and position track the current segment index, the
            // path length before that segment and the distance along the path where the next glyph
            // starts.
            int segment = 0;
            double position = 0d;
            double travelled = 0d;
            double lastAngle = 0d;
            Point3D lastPoint = default(Point3D);
            if (chainPaths.Count > 0)
            {
                PointList path = chainPaths[0];
                // Finds the segment holding the anchor with the test |PA| + |PB| < |AB| +
                // BaseScale. Example: path (0,0),(10,0),(10,10) with anchor (10,4): the first
                // segment fails, travelled becomes 10, the second passes, so position = 10 + 4 =
                // 14.
                for (int r = 0; r < path.Count - 1; r++)
                {
                    if (VectorMath.Distance(Points.StartPoint(), path[r]) + VectorMath.Distance(Points.StartPoint(), path[r + 1]) < VectorMath.Distance(path[r], path[r + 1]) + BaseScale)
                    {
                        position = travelled + VectorMath.Distance(Points.StartPoint(), path[r]);
                        break;
                    }
                    travelled += VectorMath.Distance(path[r], path[r + 1]);
                    segment++;
                }
            }

            if (!reverseDirection)
            {
                for (int s = 0; s < glyphs.Count; s++)
                {
                    glyphTransforms[s] = Matrix3D.Identity;
                    glyphTransforms[s].Scale(new Vector3D(renderer.GetScale(), renderer.GetScale(), 0d));
                    GeometryLayer glyph = glyphs[s];
                    if (glyph == null)
                    {
                        position += renderer.GetLineHeight();
                        continue;
                    }
                    PointList path = chainPaths[0];
                    bool placed = false;
                    // The glyph's center along the path is its start plus half its scaled width,
                    // plus the scaled value for the previous raw character.
                    double center = position + glyph.PositionX / 2d * renderer.GetScale();
                    if (s > 0)
                        center += glyph.GetSourceValue(text[s - 1]) * renderer.GetScale();
                    Point3D location = default(Point3D);
                    double angle = 0d;
                    // Walks forward through segments until the one containing the center is found;
                    // on a closed chain the last point links back to point 0 and segment wraps to
                    // 0, while on an open chain the walk stops at the last point.
                    while (!placed && position <= center && segment < path.Count)
                    {
                        int next = segment + 1;
                        if (next == path.Count)
                        {
                            if (!chainClosed)
                                break;
                            next = 0;
                        }
                        double length = VectorMath.Distance(path[segment], path[next]);
                        if (center < travelled + length)
                        {
                            angle = VectorMath.Angle(path[segment], path[next]);
                            location = VectorMath.Polar(path[segment], angle, center - travelled);
                            // Shifts the glyph left by half its width so it is centered on the
                            // path point, and down by the font size when textBelow is set, before
                            // rotating to the segment direction and moving onto the path.
                            glyphTransforms[s].Translate(new Vector3D(-(glyph.PositionX / 2d) * renderer.GetScale(), textBelow ? -fontSize : 0d, 0d));
                            glyphTransforms[s].Rotate(new Quaternion(new Vector3D(0d, 0d, 1d), -angle));
                            glyphTransforms[s].Translate(new Vector3D(location.X, location.Y, location.Z));
                            placed = true;
                            // The next glyph starts after this one's right half, plus descent and
                            // spacing.
                            position = center + glyph.PositionX / 2d * renderer.GetScale() + renderer.GetDescent() + spacing;
                            lastAngle = angle;
                            lastPoint = location;
                        }
                        else
                        {
                            segment++;
                            travelled += length;
                        }
                        if (next == 0)
                            segment = 0;
                    }
                    // When the path ran out, the glyph is placed on a straight line from the last
                    // placed glyph's point, continuing at the last angle.
                    if (!placed)
                    {
                        location = VectorMath.Polar(lastPoint, lastAngle, center - travelled);
                        glyphTransforms[s].Rotate(new Quaternion(new Vector3D(0d, 0d, 1d), lastAngle));
                        glyphTransforms[s].Translate(new Vector3D(location.X, location.Y, location.Z));
                        position = center + renderer.MeasureOffset(s) + renderer.GetDescent() + spacing * s;
                    }
                }
                return;
            }

            // Reverse direction lays glyphs out from last to first, rotates them by 180 minus the
            // segment angle and swaps the textBelow offset, so the text reads the other way along
            // the same path.
            for (int s = glyphs.Count - 1; s >= 0; s--)
            {
                glyphTransforms[s] = Matrix3D.Identity;
                glyphTransforms[s].Scale(new Vector3D(renderer.GetScale(), renderer.GetScale(), 0d));
                GeometryLayer glyph = glyphs[s];
                if (glyph == null)
                {
                    position += renderer.GetLineHeight();
                    continue;
                }
                PointList path = chainPaths[0];
                bool placed = false;
                double center = position + glyph.PositionX / 2d * renderer.GetScale();
                // In reverse order the pair term uses the following raw character, since that
                // glyph was placed just before this one.
                if (s < glyphs.Count - 1)
                    center += glyph.GetSourceValue(text[s + 1]) * renderer.GetScale();
                Point3D location = default(Point3D);
                double angle = 0d;
                while (!placed && position <= center && segment < path.Count)
                {
                    int next = segment + 1;
                    if (next == path.Count)
                    {
                        if (!chainClosed)
                            break;
                        next = 0;
                    }
                    double length = VectorMath.Distance(path[segment], path[next]);
                    if (center < travelled + length)
                    {
                        angle = VectorMath.Angle(path[segment], path[next]);
                        location = VectorMath.Polar(path[segment], angle, center - travelled);
                        glyphTransforms[s].Translate(new Vector3D(-(glyph.PositionX / 2d) * renderer.GetScale(), textBelow ? 0d : -fontSize, 0d));
                        glyphTransforms[s].Rotate(new Quaternion(new Vector3D(0d, 0d, 1d), 180d - angle));
                        glyphTransforms[s].Translate(new Vector3D(location.X, location.Y, location.Z));
                        placed = true;
                        position = center + glyph.PositionX / 2d * renderer.GetScale() + renderer.GetDescent() + spacing;
                        lastAngle = angle;
                        lastPoint = location;
                    }
                    else
                    {
                        segment++;
                        travelled += length;
                    }
                    if (next == 0)
                        segment = 0;
                }
                if (!placed)
                {
                    location = VectorMath.Polar(lastPoint, lastAngle, center - travelled);
                    glyphTransforms[s].Rotate(new Quaternion(new Vector3D(0d, 0d, 1d), lastAngle));
                    glyphTransforms[s].Translate(new Vector3D(location.X, location.Y, location.Z));
                    position = center + renderer.MeasureOffset(s) + renderer.GetDescent() + spacing * s;
                }
            }
        }

        /// <summary>
        /// Lays out registry stroke-font glyphs with the same free and along-path schemes as
        /// LayoutSystemFont, but scales by fontSize over the font height and takes advances from
        /// the font's stroke pages; it then rebuilds the GPU meshes from the new outlines.
        /// </summary>
        private void LayoutStrokeFont()
        {
            double x = Points.StartPoint().X;
            double y = Points.StartPoint().Y;
            glyphTransforms = new Matrix3D[glyphs.Count];
            NeedsUpdate = true;
            TurtleDocument font = ItemRegistry.Instance.FindEntry(ViewportControl.ParseText(PathHelper2.StripPrefix(fontName, StringDecoder.DecodeString(540081726)), 219, 133));
            // The height comes from GetRowCount, or from GetPenX when the font reports IsSelected;
            // a zero height becomes 1 to keep the scale division finite. Example: fontSize 2.5 and
            // height 10 give scale 0.25.
            double height = font.GetRowCount();
            if (font.IsSelected())
                height = font.GetPenX();
            if (height == 0d)
                height = 1d;
            double scale = fontSize / height;
            if (parentItem == null)
            {
                // height * scale equals fontSize, so the baseline starts one font size below the
                // anchor, as in the system-font layout.
                y -= height * scale;
                for (int g = 0; g < glyphs.Count; g++)
                {
                    glyphTransforms[g] = Matrix3D.Identity;
                    glyphTransforms[g].Scale(new Vector3D(scale, scale, 0d));
                    glyphTransforms[g].Translate(new Vector3D(x, y, 0d));
                    glyphTransforms[g].RotateAt(new Quaternion(new Vector3D(0d, 0d, 1d), Weight), Points.StartPoint());
                    StrokeGlyph glyphSource = (StrokeGlyph)(object)glyphs[g].Source;
                    // When the glyph source reports 10 from GetRowIndex, x returns to the anchor's
                    // X instead of advancing; y always advances by the source origin's Y, scaled.
                    if (glyphSource.GetRowIndex() == 10)
                        x = Points.StartPoint().X;
                    else
                        x += glyphSource.GetOrigin().X * scale + spacing;
                    y += glyphSource.GetOrigin().Y * scale;
                }
            }
            else
            {
                int segment = 0;
                double position = 0d;
                double travelled = 0d;
                double lastAngle = 0d;
                Point3D lastPoint = default(Point3D);
                if (chainPaths.Count > 0)
                {
                    PointList path = chainPaths[0];
                    for (int p = 0; p < path.Count - 1; p++)
                    {
                        if (VectorMath.Distance(Points.StartPoint(), path[p]) + VectorMath.Distance(Points.StartPoint(), path[p + 1]) < VectorMath.Distance(path[p], path[p + 1]) + BaseScale)
                        {
                            position = travelled + VectorMath.Distance(Points.StartPoint(), path[p]);
                            break;
                        }
                        travelled += VectorMath.Distance(path[p], path[p + 1]);
                        segment++;
                    }
                }

                if (!reverseDirection)
                {
                    for (int r = 0; r < glyphs.Count; r++)
                    {
                        glyphTransforms[r] = Matrix3D.Identity;
                        glyphTransforms[r].Scale(new Vector3D(scale, scale, 0d));
                        GeometryLayer glyph = glyphs[r];
                        if (glyph == null)
                        {
                            // A null glyph advances the path position by the font's GetLastX
                            // value, scaled.
                            position += font.GetLastX() * scale;
                            continue;
                        }
                        PointList path = chainPaths[0];
                        bool placed = false;
                        double center = position + glyph.PositionX / 2d * scale;
                        if (r > 0)
                            center += font.GetPage(text[r - 1]).GetRowIndex() / 2d * scale;
                        Point3D location = default(Point3D);
                        double angle = 0d;
                        while (!placed && position <= center && segment < path.Count)
                        {
                            int next = segment + 1;
                            if (next == path.Count)
                            {
                                if (!chainClosed)
                                    break;
                                next = 0;
                            }
                            double length = VectorMath.Distance(path[segment], path[next]);
                            if (center < travelled + length)
                            {
                                angle = VectorMath.Angle(path[segment], path[next]);
                                location = VectorMath.Polar(path[segment], angle, center - travelled);
                                glyphTransforms[r].Translate(new Vector3D(-(glyph.PositionX / 2d) * scale, textBelow ? -fontSize : 0d, 0d));
                                glyphTransforms[r].Rotate(new Quaternion(new Vector3D(0d, 0d, 1d), -angle));
                                glyphTransforms[r].Translate(new Vector3D(location.X, location.Y, location.Z));
                                placed = true;
                                position = center + glyph.PositionX / 2d * scale + spacing;
                                lastAngle = angle;
                                lastPoint = location;
                            }
                            else
                            {
                                segment++;
                                travelled += length;
                            }
                            if (next == 0)
                                segment = 0;
                        }
                        if (!placed)
                        {
                            location = VectorMath.Polar(lastPoint, lastAngle, center - travelled);
                            glyphTransforms[r].Rotate(new Quaternion(new Vector3D(0d, 0d, 1d), lastAngle));
                            glyphTransforms[r].Translate(new Vector3D(location.X, location.Y, location.Z));
                            position = center + font.GetPage(r).GetRowIndex() * scale + spacing * r;
                        }
                    }
                }
                else
                {
                    for (int r = glyphs.Count - 1; r >= 0; r--)
                    {
                        glyphTransforms[r] = Matrix3D.Identity;
                        glyphTransforms[r].Scale(new Vector3D(scale, scale, 0d));
                        GeometryLayer glyph = glyphs[r];
                        if (glyph == null)
                        {
                            position += font.GetLastX() * scale;
                            continue;
                        }
                        PointList path = chainPaths[0];
                        bool placed = false;
                        double center = position + glyph.PositionX / 2d * scale;
                        if (r < glyphs.Count - 1)
                            center += font.GetPage(text[r + 1]).GetRowIndex() / 2d * scale;
                        Point3D location = default(Point3D);
                        double angle = 0d;
                        while (!placed && position <= center && segment < path.Count)
                        {
                            int next = segment + 1;
                            if (next == path.Count)
                            {
                                if (!chainClosed)
                                    break;
                                next = 0;
                            }
                            double length = VectorMath.Distance(path[segment], path[next]);
                            if (center < travelled + length)
                            {
                                angle = VectorMath.Angle(path[segment], path[next]);
                                location = VectorMath.Polar(path[segment], angle, center - travelled);
                                glyphTransforms[r].Translate(new Vector3D(-(glyph.PositionX / 2d) * scale, textBelow ? 0d : -fontSize, 0d));
                                glyphTransforms[r].Rotate(new Quaternion(new Vector3D(0d, 0d, 1d), 180d - angle));
                                glyphTransforms[r].Translate(new Vector3D(location.X, location.Y, location.Z));
                                placed = true;
                                position = center + glyph.PositionX / 2d * scale + spacing;
                                lastAngle = angle;
                                lastPoint = location;
                            }
                            else
                            {
                                segment++;
                                travelled += length;
                            }
                            if (next == 0)
                                segment = 0;
                        }
                        if (!placed)
                        {
                            location = VectorMath.Polar(lastPoint, lastAngle, center - travelled);
                            glyphTransforms[r].Rotate(new Quaternion(new Vector3D(0d, 0d, 1d), lastAngle));
                            glyphTransforms[r].Translate(new Vector3D(location.X, location.Y, location.Z));
                            position = center + font.GetPage(r).GetRowIndex() * scale + spacing * r;
                        }
                    }
                }
            }

            // Clearing outlines makes GetStrokes call BuildOutlines with the new transforms, so
            // the meshes match this layout rather than the previous one.
            outlines.Clear();
            List<PointList> strokes = GetStrokes();
            // Old meshes are released from Context before new ones are made, so meshes never holds
            // stale handles.
            foreach (ResourceHandle mesh in meshes)
                Context.RemoveMesh(mesh);
            meshes.Clear();
            foreach (PointList stroke in strokes)
                meshes.Add(Context.CreateColoredMesh(stroke, CurrentColor));
        }

        /// <summary>
        /// Transforms every polyline of every non-null glyph by that glyph's matrix into a new
        /// world-space outline; glyphTransforms must already match glyphs in length.
        /// </summary>
        private void BuildOutlines()
        {
            outlines.Clear();
            for (int a = 0; a < glyphs.Count; a++)
            {
                GeometryLayer glyph = glyphs[a];
                if (glyph == null)
                    continue;
                foreach (List<Point> polyline in glyph.Polylines)
                {
                    PointList outline = new PointList();
                    outlines.Add(outline);
                    foreach (Point point in polyline)
                        outline.Add(glyphTransforms[a].Transform(new Point3D(point.X, point.Y, 0d)));
                }
            }
        }

        protected override void ComputeBounds()
        {
            // Bounds are recomputed only when NeedsUpdate is set, which the layout methods and
            // point moves do.
            if (outlines == null || !NeedsUpdate)
                return;
            Rect3D box = PolylineComparer.GetBounds(outlines);
            // The 3D box is flattened onto the XY plane; the cached bounds are cleared so they are
            // derived again from the new Bounds.
            Bounds = new Rect(box.X, box.Y, box.SizeX, box.SizeY);
            CachedBounds = Rect.Empty;
            ComputeBounds3();
            // Clearing handles makes OnChildrenChanged add one fresh ring marker at the current
            // anchor.
            Handles.Clear();
            OnChildrenChanged();
        }

        protected override void OnChildrenChanged()
        {
            // Pumps events while a notification is in progress, unless the application is shutting
            // down, so handles are not rebuilt in the middle of one.
            while (IsNotifying && !AppInfo.IsShuttingDown())
                Diagnostics2.DoEvents();
            if (Handles.Count == 0)
            {
                Handles.Add(new RingMarker(Points.StartPoint(), Context));
                return;
            }
            // An existing handle is only refreshed when the viewport zoom differs from the last
            // one stored in Zoom.
            if (Zoom != Context.Context.Viewport().GetZoom())
            {
                Zoom = Context.Context.Viewport().GetZoom();
                Handles[0].Update();
            }
        }

        /// <summary>
        /// Turns "{u+XXXX}" escapes in the text into the characters they stand for.
        /// </summary>
        private string DecodeText()
        {
            // Escapes are read as "{u+" followed by runs of characters; each run ends at 'u' or
            // '}', leading 'u' and '+' are skipped, and each run is parsed as hex on its own, so
            // one brace can hold several codes.
            string result = StringDecoder.Decrypt(957506102);
            int i = 0;
            while (i < text.Length)
            {
                // The length check keeps text[i + 2] inside the string, so a '{' near the end is
                // copied as plain text.
                if (text[i] == '{' && i < text.Length - 2 && text[i + 1] == 'u' && text[i + 2] == '+')
                {
                    i += 3;
                    while (i < text.Length)
                    {
                        string hex = StringDecoder.DecryptString2(687115555);
                        if (text[i] == '}')
                            break;
                        while (i < text.Length && (text[i] == 'u' || text[i] == '+'))
                            i++;
                        while (i < text.Length && text[i] != 'u' && text[i] != '}')
                        {
                            hex += text[i];
                            i++;
                        }
                        // An empty hex run adds nothing. Hex digits that are not valid add
                        // nothing either.
                        int code;
                        if (hex.Length > 0 && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                            result += (char)code;
                    }
                }
                else
                {
                    result += text[i];
                }
                // This increment also steps over the closing '}' left by the inner loop; without a
                // closing brace the inner loop simply stops at the end of the text.
                i++;
            }
            return result;
        }

        /// <summary>
        /// Draws the text if it lies in view: relays out when dirty, forces bounds when empty, then
        /// draws either the prebuilt meshes for registry fonts or each glyph with its own transform
        /// for system fonts.
        /// </summary>
        public override void Refresh2()
        {
            if (IsDirty)
                UpdateLayout();
            if (Bounds.IsEmpty)
            {
                NeedsUpdate = true;
                ComputeBounds();
            }
            Rect view = DefaultBounds;
            // Items outside the default view bounds, or without a matrix, are skipped.
            if (!(HasMatrix && (view.Contains(Bounds) || view.IntersectsWith(Bounds))))
                return;
            if (fontName.StartsWith(StringDecoder.DecodeString5(1434660780)))
            {
                foreach (ResourceHandle mesh in meshes)
                    Context.SetIndexRange(mesh, Context.Context.GetPrimitiveMode());
                return;
            }
            Context.Context.BeginText();
            for (int glyphIndex = 0; glyphIndex < glyphs.Count; glyphIndex++)
            {
                // Each glyph gets a fresh transform; the matrix is set even for a null glyph,
                // which is then skipped.
                Context.Context.ResetTransform();
                Context.Context.SetTransform(glyphTransforms[glyphIndex]);
                Context.Context.ApplyTransform();
                GeometryLayer glyph = glyphs[glyphIndex];
                if (glyph == null)
                    continue;
                // filled chooses between registering fill buffers and updating outline indices for
                // each glyph.
                if (filled)
                    glyph.RegisterBuffers();
                else
                    glyph.UpdateIndices();
            }
            Context.Context.EndText();
        }

        /// <summary>
        /// Only marks that the next UpdateLayout must rebuild glyphs with force.
        /// </summary>
        protected override void ResetState()
        {
            rebuildPending = true;
        }

        /// <summary>
        /// A cheap bounding-rectangle test comes first; then each outline segment is checked
        /// coarsely with BaseScale and exactly with a distance below AltScale.
        /// </summary>
        public override bool HitTest(Point3D point)
        {
            if (!Bounds.Contains(point.X, point.Y))
                return false;
            foreach (PointList outline in outlines)
            {
                if (outline.Count <= 0)
                    continue;
                Point3D previous = outline[0];
                for (int c = 1; c < outline.Count; c++)
                {
                    Point3D current = outline[c];
                    if (Tolerances.IsNearSegment(previous, current, point, BaseScale))
                    {
                        double distance = Tolerances.DistanceToSegment(point, previous, current);
                        Logger2.Debug(new object[] { distance, AltScale });
                        if (distance < AltScale)
                            return true;
                    }
                    previous = current;
                }
            }
            return false;
        }

        /// <summary>
        /// When attached, the move is handed to Translate3 and the anchor is not edited here.
        /// </summary>
        public override void OnPointChanged(int index, Point3D delta)
        {
            if (parentItem != null)
            {
                Translate3(delta, true);
                return;
            }
            base.OnPointChanged(index, delta);
            // Point3D is a struct, so the start point is read, changed and written back to
            // Points[0]; changing the local alone would not move the item.
            Point3D start = Points[0];
            start.X = start.X + delta.X;
            start.Y = start.Y + delta.Y;
            Points[0] = start;
            Handles[0].SetPosition(start);
            NeedsUpdate = true;
            // A non-forced rebuild only lays out again with the existing glyphs at the new anchor.
            RebuildGlyphs(false);
        }

        /// <summary>
        /// Returns copies of the outlines, building them first when none exist, so callers can
        /// change the result without touching this item.
        /// </summary>
        public override List<PointList> GetStrokes()
        {
            List<PointList> result = new List<PointList>();
            if (outlines.Count == 0)
                BuildOutlines();
            foreach (PointList outline in outlines)
                result.Add(outline.Copy());
            return result;
        }

        /// <summary>
        /// Each outline of n points becomes n - 1 edges between neighbours; no closing edge is
        /// added.
        /// </summary>
        public override List<List<Edge>> GetStrokeGroups()
        {
            List<List<Edge>> result = new List<List<Edge>>();
            foreach (PointList outline in outlines)
            {
                List<Edge> edges = new List<Edge>();
                result.Add(edges);
                for (int d = 0; d < outline.Count - 1; d++)
                    edges.Add(new Edge(VectorMath.ToPoint(outline[d]), VectorMath.ToPoint(outline[d + 1])));
            }
            return result;
        }

        /// <summary>
        /// Applies a property edit by the index used in GetName and GetValue. Returns false for a
        /// font change, HasCache, and changed spacing or angle, true otherwise; the base update
        /// runs only while rebuildPending is still true.
        /// </summary>
        public override bool TryUpdate(int index, object value)
        {
            switch (index)
            {
                case 0:
                    if (text != (string)value)
                    {
                        text = (string)value;
                        rebuildPending = true;
                    }
                    break;
                case 1:
                    {
                        // The font value arrives as an array, and its first element is taken as
                        // the new name; a change rebuilds with force right away.
                        string newFont = ((Array)value).GetValue(0) as string;
                        if (fontName != newFont)
                        {
                            fontName = newFont;
                            rebuildPending = true;
                            RebuildGlyphs(rebuildPending);
                        }
                        return false;
                    }
                case 2:
                    {
                        // The size is converted with fontSize as fallback and then passed through
                        // NormalizeValue before it is compared.
                        double newSize = DrillToolpath2.NormalizeValue(ValueConverter2.ToDouble(value, fontSize), 556, 561);
                        if (fontSize != newSize)
                        {
                            fontSize = newSize;
                            rebuildPending = true;
                        }
                        break;
                    }
                case 3:
                    bold = (bool)value;
                    rebuildPending = true;
                    break;
                case 4:
                    italic = (bool)value;
                    rebuildPending = true;
                    break;
                case 5:
                    {
                        // A spacing change only re-lays out the existing glyphs, since spacing
                        // affects positions but not glyph shapes.
                        double newSpacing = DrillToolpath2.NormalizeValue(ValueConverter2.ToDouble(value, spacing), 311, 298);
                        if (spacing != newSpacing)
                        {
                            spacing = newSpacing;
                            rebuildPending = false;
                            RebuildGlyphs(false);
                            return false;
                        }
                        break;
                    }
                case 6:
                    {
                        double newAngle = ValueConverter2.ToDouble(value, Weight);
                        if (Weight != newAngle)
                        {
                            Weight = newAngle;
                            // Normalizes the angle into [0, 360): -90 becomes 270 and 720 becomes
                            // 0.
                            while (Weight < 0d)
                                Weight = 360d + Weight;
                            while (Weight >= 360d)
                                Weight -= 360d;
                            rebuildPending = false;
                            RebuildGlyphs(false);
                            return false;
                        }
                        break;
                    }
                // Filled only changes how glyphs are drawn, so no rebuild is requested.
                case 7:
                    filled = (bool)value;
                    rebuildPending = false;
                    break;
                case 8:
                    textBelow = (bool)value;
                    rebuildPending = false;
                    RebuildGlyphs(false);
                    break;
                case 9:
                    reverseDirection = (bool)value;
                    rebuildPending = false;
                    RebuildGlyphs(false);
                    break;
                // When HasCache changes, the item is invalidated, takes the layer's tint as its
                // stroke color if it has a layer, and lays out again.
                case 10:
                    if (HasCache != (bool)value)
                    {
                        if (HasMatrix)
                            OnInvalidated();
                        HasCache = (bool)value;
                        if (Layer != null)
                            StrokeColor = Layer.GetTint();
                        if (HasMatrix)
                        {
                            OnChanged(EventArgs.Empty);
                            UpdateLayout();
                        }
                    }
                    return false;
                case 11:
                    if (ValueConverter.ToColor(value) != StrokeColor)
                    {
                        if (HasMatrix)
                            OnInvalidated();
                        StrokeColor = ValueConverter.ToColor(value);
                        if (HasMatrix)
                        {
                            OnChanged(EventArgs.Empty);
                            UpdateLayout();
                        }
                    }
                    break;
            }
            if (rebuildPending)
                base.TryUpdate(index, value);
            return true;
        }

        public override object GetValue(int index)
        {
            switch (index)
            {
                case 0:
                    return text;
                case 1:
                    {
                        // Builds the font choice list with slot 0 kept free. Sorting puts that
                        // null first, since the default comparer orders null before any string; it
                        // is then overwritten with the current font. The result is the current
                        // font, then every system and registry name in sorted order.
                        string[] names = new string[Fonts.SystemFontFamilies.Count + ItemRegistry.Instance.Count + 1];
                        int slotIndex = 1;
                        foreach (FontFamily family in Fonts.SystemFontFamilies)
                            names[slotIndex++] = family.Source;
                        foreach (TurtleDocument font in ItemRegistry.Instance)
                            names[slotIndex++] = StringDecoder.DecodeString2(1906432809) + font.GetName();
                        List<string> sorted = new List<string>(names);
                        sorted.Sort();
                        slotIndex = 0;
                        foreach (string name in sorted)
                            names[slotIndex++] = name;
                        names[0] = fontName;
                        return names;
                    }
                case 2:
                    return fontSize;
                case 3:
                    return bold;
                case 4:
                    return italic;
                case 5:
                    return spacing;
                case 6:
                    return Weight;
                case 7:
                    return filled;
                case 8:
                    return textBelow;
                case 9:
                    return reverseDirection;
                case 10:
                    return HasCache;
                case 11:
                    return StrokeColor;
                default:
                    return null;
            }
        }

        public override string GetName(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString3(1540053386);
                case 1:
                    return StringDecoder.ResolveString(1017064578);
                case 2:
                    return StringDecoder.DecodeString6(224053864);
                case 3:
                    return StringDecoder.DecodeString2(1906432695);
                case 4:
                    return StringDecoder.DecodeString4(1467998844);
                case 5:
                    return StringDecoder.DecodeString3(1540053114);
                case 6:
                    return StringDecoder.ResolveString(1017064698);
                case 7:
                    return StringDecoder.DecodeString6(224054086);
                case 8:
                    return StringDecoder.DecodeString2(1906432808);
                case 9:
                    return StringDecoder.DecodeString4(1467999214);
                case 10:
                    return StringDecoder.DecodeString3(1540053115);
                case 11:
                    return StringDecoder.ResolveString(1017064730);
                default:
                    return StringDecoder.DecodeString6(224054228);
            }
        }

        /// <summary>
        /// Twelve properties, indexes 0 to 11, match the cases in TryUpdate, GetValue and GetName.
        /// </summary>
        public override int GetCount()
        {
            return 12;
        }

        /// <summary>
        /// Collects property indexes by state: 11 when HasCache is set; 8 and 9 when unattached,
        /// since textBelow and reverseDirection are only read by the along-path layout; and 3, 4
        /// and 7 when the font name starts with the prefix compared here.
        /// </summary>
        public override int[] GetCounts()
        {
            List<int> indexes = new List<int>();
            if (HasCache)
                indexes.Add(11);
            if (parentItem == null)
            {
                indexes.Add(8);
                indexes.Add(9);
            }
            if (fontName.StartsWith(StringDecoder.DecryptString2(687115490)))
            {
                indexes.Add(3);
                indexes.Add(4);
                indexes.Add(7);
            }
            return indexes.ToArray();
        }

        public override int[] GetSegmentIndices()
        {
            // Without HasCache only index 11, the stroke color, is returned.
            if (HasCache)
                return base.GetSegmentIndices();
            return new int[] { 11 };
        }

        public override bool IsReady()
        {
            return true;
        }

        /// <summary>
        /// Only index 0 is looked up, and only system families match, so a registry font name
        /// returns null.
        /// </summary>
        public override FontFamily GetFontFamily(int index)
        {
            if (index == 0)
            {
                foreach (FontFamily family in Fonts.SystemFontFamilies)
                {
                    if (family.Source == fontName)
                        return family;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the three layer event handlers from the old parent's layer to the new one, then
        /// always rebuilds the chain and the layout. Removing works with new delegate instances
        /// because delegates compare equal by target and method.
        /// </summary>
        private void AttachParent(DrawingItem item)
        {
            if (parentItem != item)
            {
                if (parentItem != null && parentItem.Layer != null)
                {
                    parentItem.Layer.RemoveItemAddingHandler(new ChangeHandler(OnChainItemAdding));
                    parentItem.Layer.RemoveItemReplacedHandler(new ChangeHandler(OnChainItemReplaced));
                    parentItem.Layer.RemoveItemRemovingHandler(new ChangeHandler(OnChainItemRemoving));
                }
                parentItem = item;
                if (parentItem != null && parentItem.Layer != null)
                {
                    parentItem.Layer.AddItemAddingHandler(new ChangeHandler(OnChainItemAdding));
                    parentItem.Layer.AddItemReplacedHandler(new ChangeHandler(OnChainItemReplaced));
                    parentItem.Layer.AddItemRemovingHandler(new ChangeHandler(OnChainItemRemoving));
                }
            }
            Logger2.Info(StringDecoder.DecryptString(1890623825));
            RebuildChain();
            // The pending id is cleared before UpdateLayout; otherwise UpdateLayout would try to
            // resolve it again and return without laying out.
            pendingParentId = -1;
            UpdateLayout();
        }

        private void OnChainItemRemoving(object sender, ArcEventArgs e)
        {
            // If the parent itself is removed, the text moves to the first remaining chain item,
            // or becomes free text when the chain is empty.
            if (e.GetElement() == parentItem)
            {
                chain.Remove(parentItem);
                if (chain.Count > 0)
                    AttachParent(chain[0]);
                else
                    AttachParent(null);
                return;
            }
            if (chain.Contains(e.GetElement()))
            {
                RebuildChain();
                UpdateLayout();
            }
        }

        private void OnChainItemReplaced(object sender, ArcEventArgs e)
        {
            // Only replacements of chain members matter; the chain and merged paths are rebuilt
            // and the anchor keeps its offset from the path start.
            if (!chain.Contains(e.GetElement()))
                return;
            Point3D oldStart = pathStart;
            Point3D anchor = Points.StartPoint();
            chain = CollectLinked(parentItem);
            chainPaths = MergeStrokes(chain);
            pathStart = chainPaths[0].StartPoint();
            // Example: old path start (0,0), anchor (3,0), new path start (1,2) gives a new anchor
            // of (4,2); if that is off the path, the anchor snaps to the path start.
            Points[0] = new Point3D(anchor.X + (pathStart.X - oldStart.X), anchor.Y + (pathStart.Y - oldStart.Y), 0d);
            if (!IsOnPath())
                Points[0] = chainPaths[0].StartPoint();
            UpdateLayout();
        }

        private void OnChainItemAdding(object sender, ArcEventArgs e)
        {
            DrawingItem element = e.GetElement();
            // An added item only affects the chain when its start or end touches the chain's first
            // start or last end, and items whose HasChanged is false are ignored.
            if (!element.HasChanged)
                return;
            if (element.Points.StartPoint() == chain[0].Points.StartPoint()
                || element.Points.EndPoint() == chain[0].Points.StartPoint()
                || element.Points.StartPoint() == chain[chain.Count - 1].Points.EndPoint()
                || element.Points.EndPoint() == chain[chain.Count - 1].Points.EndPoint())
            {
                RebuildChain();
                UpdateLayout();
            }
        }

        /// <summary>
        /// Rebuilds chain and chainPaths from the parent, records the path start, and snaps the
        /// anchor to the path start when it no longer lies on the path.
        /// </summary>
        private void RebuildChain()
        {
            if (parentItem == null)
                return;
            chain = CollectLinked(parentItem);
            chainPaths = MergeStrokes(chain);
            pathStart = chainPaths[0].StartPoint();
            if (!IsOnPath())
                Points[0] = chainPaths[0].StartPoint();
        }

        private bool IsOnPath()
        {
            if (chainPaths.Count <= 0)
                return false;
            PointList path = chainPaths[0];
            for (int d = 0; d < path.Count - 1; d++)
            {
                // A point P lies on segment AB, within tolerance, when |PA| + |PB| < |AB| +
                // BaseScale. Example: A (0,0), B (10,0), P (5,0.1) gives about 10.002, which
                // passes when BaseScale exceeds 0.002.
                if (VectorMath.Distance(Points.StartPoint(), path[d]) + VectorMath.Distance(Points.StartPoint(), path[d + 1]) < VectorMath.Distance(path[d], path[d + 1]) + BaseScale)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Closed or standalone shapes form a chain of one. Otherwise the walk follows Parent links
        /// back to the first item, stopping if it loops back to the start, then follows Anchor
        /// links forward until null or back at the first. The method also sets chainClosed as a
        /// side effect.
        /// </summary>
        protected List<DrawingItem> CollectLinked(DrawingItem item)
        {
            List<DrawingItem> linked = new List<DrawingItem>();
            if (item is CircleShape
                || (item is PolylineItem && ((PolylineItem)item).GetIsClosed())
                || (item is SplineShape && ((SplineShape)item).IsClosed)
                || item is LabelShape
                || (item.Parent == null && item.Anchor == null))
            {
                linked.Add(item);
            }
            else
            {
                DrawingItem first = item;
                while (first.Parent != null && first.Parent != item)
                    first = first.Parent;
                DrawingItem current = first;
                do
                {
                    linked.Add(current);
                    current = current.Anchor;
                }
                while (current != null && current != first);
            }

            chainClosed = false;
            // A single item is closed when its ends meet or its kind is circle, ellipse, or a
            // closed spline or polyline; several items are closed when the first and last items
            // share an end in either direction.
            if (linked.Count == 1)
            {
                DrawingItem single = linked[0];
                if (single.Points.StartPoint() == single.Points.EndPoint()
                    || single.Transform == ElementKind.Circle
                    || single.Transform == ElementKind.Ellipse
                    || (single.Transform == ElementKind.Spline && ((SplineShape)single).IsClosed)
                    || (single.Transform == ElementKind.Polyline && ((PolylineItem)single).GetIsClosed()))
                {
                    chainClosed = true;
                }
            }
            else if (linked.Count > 0)
            {
                if (linked[0].Points.StartPoint() == linked[linked.Count - 1].Points.EndPoint()
                    || linked[0].Points.EndPoint() == linked[linked.Count - 1].Points.StartPoint())
                {
                    chainClosed = true;
                }
            }
            return linked;
        }

        /// <summary>
        /// Reads child elements until the depth drops below the starting depth; node type 0 entries
        /// are matched by name, and unknown names go to ReadId. The parent arrives only as an id
        /// and is resolved later in UpdateLayout.
        /// </summary>
        protected override void OnRecordApplied(IPropertyBag record)
        {
            int depth = record.Depth();
            do
            {
                record.Read();
                if (record.NodeType() == 0)
                {
                    string name = record.Name();
                    // The stored point is appended, so loading expects Points to be empty to end
                    // with the single point that layout requires.
                    if (name == StringDecoder.Decrypt(957506350))
                        Points.Add(record.ReadPoint());
                    else if (name == StringDecoder.DecryptString2(687115632))
                        fontName = record.ReadString();
                    else if (name == StringDecoder.DecryptString(1890623708))
                        fontSize = record.ReadDouble();
                    else if (name == StringDecoder.DecodeString5(1434660781))
                        italic = record.ReadBool();
                    else if (name == StringDecoder.DecodeString(540082145))
                        bold = record.ReadBool();
                    else if (name == StringDecoder.Decrypt(957506530))
                        text = record.ReadString();
                    else if (name == StringDecoder.DecryptString2(687115527))
                        Weight = record.ReadDouble();
                    else if (name == StringDecoder.DecryptString(1890623822))
                        spacing = record.ReadDouble();
                    else if (name == StringDecoder.DecodeString5(1434660782))
                        reverseDirection = record.ReadBool();
                    else if (name == StringDecoder.DecodeString(540082060))
                        textBelow = record.ReadBool();
                    else if (name == StringDecoder.DecodeString4(1467998900))
                        filled = record.ReadBool();
                    else if (name == StringDecoder.DecryptString(1890623497))
                        pendingParentId = record.ReadInt();
                    else
                        ReadId(record);
                }
            }
            while (record.Depth() >= depth);
        }

        /// <summary>
        /// Writes the anchor, font settings, text, angle, spacing and flags, and the parent's
        /// ZOrder only while attached; OnRecordApplied reads that value back into pendingParentId.
        /// </summary>
        protected override void OnRecordRead(IPropertyBag record)
        {
            record.Write(StringDecoder.DecryptString(1890623888), Points.StartPoint());
            record.Write(StringDecoder.DecodeString4(1467998820), fontName);
            record.Write(StringDecoder.DecodeString(540082078), fontSize);
            record.Write(StringDecoder.Decrypt(957506525), italic);
            record.Write(StringDecoder.DecryptString2(687115493), bold);
            record.Write(StringDecoder.DecryptString(1890623711), text);
            record.Write(StringDecoder.DecodeString4(1467998880), Weight);
            record.Write(StringDecoder.ResolveString(1017064733), spacing);
            record.Write(StringDecoder.DecodeString2(1906432811), reverseDirection);
            record.Write(StringDecoder.DecodeString3(1540053108), textBelow);
            record.Write(StringDecoder.DecodeString6(224054136), filled);
            if (parentItem != null)
                record.Write(StringDecoder.DecodeString6(224054167), parentItem.ZOrder);
        }

        /// <summary>
        /// Binary counterpart of OnRecordApplied: each named property is read into its field, and
        /// the parent id waits in pendingParentId for UpdateLayout.
        /// </summary>
        protected override void OnLoadProperty(BinaryReader reader, string name, DrawingDocument document)
        {
            if (name == StringDecoder.DecryptString2(687115322))
                Points.Add(BinaryHelper.ReadPoint(reader));
            else if (name == StringDecoder.DecryptString(1890623823))
                fontName = reader.ReadString();
            else if (name == StringDecoder.DecodeString5(1434660783))
                fontSize = reader.ReadDouble();
            else if (name == StringDecoder.DecodeString(540082112))
                italic = reader.ReadBoolean();
            else if (name == StringDecoder.Decrypt(957506524))
                bold = reader.ReadBoolean();
            else if (name == StringDecoder.DecryptString2(687115623))
                text = reader.ReadString();
            else if (name == StringDecoder.DecryptString(1890623703))
                Weight = reader.ReadDouble();
            else if (name == StringDecoder.DecodeString5(1434660776))
                spacing = reader.ReadDouble();
            else if (name == StringDecoder.DecodeString(540082040))
                reverseDirection = reader.ReadBoolean();
            else if (name == StringDecoder.Decrypt(957506527))
                textBelow = reader.ReadBoolean();
            else if (name == StringDecoder.ResolveString(1017064732))
                filled = reader.ReadBoolean();
            else if (name == StringDecoder.DecodeString5(1434660396))
                pendingParentId = reader.ReadInt32();
        }

        /// <summary>
        /// Writes the same fields as OnRecordRead in binary form, with the parent's ZOrder only
        /// when a parent is set.
        /// </summary>
        protected override void OnSave(BinaryWriter writer)
        {
            BinaryHelper.WritePoint(writer, StringDecoder.DecodeString5(1434660731), Points.StartPoint());
            BinaryHelper.WriteString(writer, StringDecoder.DecodeString(540082125), fontName);
            BinaryHelper.WriteDouble(writer, StringDecoder.DecodeString2(1906432707), fontSize);
            BinaryHelper.WriteBool(writer, StringDecoder.DecryptString2(687115663), italic);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString6(224054157), bold);
            BinaryHelper.WriteString(writer, StringDecoder.DecodeString5(1434660397), text);
            BinaryHelper.WriteDouble(writer, StringDecoder.ResolveString(1017064673), Weight);
            BinaryHelper.WriteDouble(writer, StringDecoder.Decrypt(957506526), spacing);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString3(1540053109), reverseDirection);
            BinaryHelper.WriteBool(writer, StringDecoder.DecryptString(1890623820), textBelow);
            BinaryHelper.WriteBool(writer, StringDecoder.DecodeString4(1467998900), filled);
            if (parentItem != null)
                BinaryHelper.WriteInt(writer, StringDecoder.DecodeString5(1434660396), parentItem.ZOrder);
        }

        /// <summary>
        /// Unattached, the outlines are shifted by the offset and true is returned. Attached, the
        /// shifted anchor is projected onto each path segment and the nearest projection inside a
        /// segment becomes the new anchor; false is returned.
        /// </summary>
        protected override bool CanAddPoint(Point3D offset)
        {
            if (parentItem == null)
            {
                if (outlines != null)
                {
                    for (int a = 0; a < outlines.Count; a++)
                    {
                        PointList outline = outlines[a];
                        for (int c = 0; c < outline.Count; c++)
                        {
                            Point3D point = outline[c];
                            outline[c] = new Point3D(point.X + offset.X, point.Y + offset.Y, point.Z + offset.Z);
                        }
                    }
                }
                NeedsUpdate = true;
                return true;
            }
            if (chainPaths.Count > 0)
            {
                // Example: path (0,0)-(10,0), anchor (3,0), offset (2,5): target (5,5) projects to
                // (5,0), which is on the segment, so the anchor becomes (5,0). If no projection
                // qualifies, the anchor stays where it was.
                Point3D target = new Point3D(Points.StartPoint().X + offset.X, Points.StartPoint().Y + offset.Y, 0d);
                PointList path = chainPaths[0];
                if (path.Count > 1)
                {
                    Point3D best = Points.StartPoint();
                    double bestDistance = double.MaxValue;
                    for (int k = 0; k < path.Count - 1; k++)
                    {
                        Line2 line = new Line2(path[k], path[k + 1]);
                        Point3D projected = line.ProjectPoint(target);
                        if (VectorMath.Distance(projected, path[k]) + VectorMath.Distance(projected, path[k + 1]) < VectorMath.Distance(path[k], path[k + 1]) + BaseScale)
                        {
                            double distance = VectorMath.Distance(projected, target);
                            if (distance < bestDistance)
                            {
                                bestDistance = distance;
                                best = projected;
                            }
                        }
                    }
                    Points[0] = best;
                    Handles[0].SetPosition(best);
                }
            }
            UpdateLayout();
            return false;
        }

        /// <summary>
        /// Applies the matrix to the outlines and derives the new Weight by transforming the anchor
        /// and a point 10 units away along the current direction, then taking the angle between
        /// them. The font size scales only for a plain scale matrix.
        /// </summary>
        protected override bool CanTransform(Matrix3D matrix)
        {
            for (int a = 0; a < outlines.Count; a++)
            {
                PointList outline = outlines[a];
                for (int c = 0; c < outline.Count; c++)
                    outline[c] = matrix.Transform(outline[c]);
            }
            Point3D start = VectorMath.Flatten(Points.StartPoint());
            Point3D direction = VectorMath.Polar(Points.StartPoint(), -Weight, 10d);
            start = matrix.Transform(start);
            direction = matrix.Transform(direction);
            Weight = -VectorMath.Angle(start, direction);
            // Normalizes the new angle into [0, 360), as in TryUpdate.
            while (Weight < 0d)
                Weight = 360d + Weight;
            while (Weight >= 360d)
                Weight -= 360d;
            if (IsPlainScale(matrix))
                fontSize *= matrix.M22;
            CachedBounds = Rect.Empty;
            return true;
        }

        /// <summary>
        /// Rejects matrices with rotation, shear, perspective or translation: several elements read
        /// through helper calls must hold fixed values, M32 and M34 must be 0, M33 must be 1, and
        /// all offsets must be 0.
        /// </summary>
        private bool IsPlainScale(Matrix3D matrix)
        {
            if (CompareWindow.GetMatrixElement(ref matrix, 215, 146) == 0d && CylinderSurface.ReadMatrixValue(ref matrix, 318, 258) == 0d)
                return false;
            if (SampleEntries.GetMatrixValue(ref matrix, 511, 493) != 1d)
                return false;
            if (CompareWindow.GetMatrixElement(ref matrix, 14, 72) != 0d)
                return false;
            if (OptionsPage.ReadMatrixM13(ref matrix, 852, 831) != 0d)
                return false;
            if (SampleEntries.GetMatrixValue(ref matrix, 50, 35) != 0d)
                return false;
            if (CompareWindow.GetMatrixElement(ref matrix, 797, 858) != 0d)
                return false;
            if (ObjectEventArgs.GetMatrixComponent(ref matrix, 63, 29) != 0d)
                return false;
            if (TurtleDocument.GetTranslationY(ref matrix, 860, 870) != 0d)
                return false;
            if (ItemSelectionWindow.GetMatrixTranslationX(ref matrix, 852, 768) != 0d)
                return false;
            if (matrix.M32 != 0d)
                return false;
            if (matrix.M33 != 1d)
                return false;
            if (matrix.M34 != 0d)
                return false;
            if (matrix.OffsetX != 0d)
                return false;
            if (matrix.OffsetY != 0d)
                return false;
            if (matrix.OffsetZ != 0d)
                return false;
            return true;
        }

        public override DrawingItem Transformed(Line2 line, bool flag)
        {
            ChainSegment copy = (ChainSegment)base.Transformed(line, flag);
            // The mirrored copy's angle is negated so its text direction mirrors the original, and
            // Reset2 is then called on it.
            copy.Weight = -copy.Weight;
            copy.Reset2();
            return copy;
        }

        /// <summary>
        /// Explodes the text into one LineItem per pair of neighbouring stroke points; a 4-point
        /// stroke gives 3 lines. When any lines are made, this item is removed from its layer and
        /// each line is added to that layer and finished.
        /// </summary>
        public override List<DrawingItem> AsList()
        {
            List<DrawingItem> result = new List<DrawingItem>();
            List<PointList> strokes = GetStrokes();
            foreach (PointList stroke in strokes)
            {
                for (int d = 0; d < stroke.Count - 1; d++)
                {
                    LineItem segment = new LineItem(StringDecoder.DecodeString2(1906432652), Context, true);
                    segment.AddPoint(stroke[d]);
                    segment.AddPoint(stroke[d + 1]);
                    result.Add(segment);
                }
            }
            if (result.Count > 0)
            {
                ShapeGroup2 layer = Layer;
                layer.RemoveItem(this);
                foreach (DrawingItem item in result)
                {
                    item.Layer = layer;
                    item.Finish();
                }
            }
            return result;
        }

        /// <summary>
        /// PDF output: unfilled text draws each stroke as a polygon when its first and last page
        /// points are equal, else as separate lines; filled text puts every stroke into one path
        /// with the winding fill mode and fills it with the stroke color.
        /// </summary>
        protected override void RenderFallback(XGraphics graphics, double penWidth, TORVITRO.GraphicsUnit unit, double scale, Rect clip)
        {
            Canvas = graphics;
            // Items entirely outside the clip rectangle are skipped.
            if (!clip.Contains(Bounds) && !clip.IntersectsWith(Bounds))
                return;
            XPen pen = new XPen(XColor.FromArgb(StrokeColor.A, StrokeColor.R, StrokeColor.G, StrokeColor.B), penWidth);
            if (!filled)
            {
                List<PointList> strokes = GetStrokes();
                if (strokes.Count <= 0)
                    return;
                foreach (PointList stroke in strokes)
                {
                    XPoint[] points = new XPoint[stroke.Count];
                    int e = 0;
                    foreach (Point3D point in stroke)
                        points[e++] = ToPageCoords(point.X, point.Y, unit, scale);
                    if (points[0] == points[points.Length - 1])
                    {
                        graphics.DrawPolygon(pen, points);
                    }
                    else
                    {
                        for (int h = 0; h < points.Length - 1; h++)
                            graphics.DrawLine(pen, points[h], points[h + 1]);
                    }
                }
                return;
            }
            List<PointList> shapes = GetStrokes();
            XBrush brush = new XSolidBrush(XColor.FromArgb(StrokeColor.A, StrokeColor.R, StrokeColor.G, StrokeColor.B));
            XGraphicsPath fillPath = new XGraphicsPath();
            fillPath.FillMode = XFillMode.Winding;
            foreach (PointList shape in shapes)
            {
                XPoint[] points = new XPoint[shape.Count];
                int t = 0;
                foreach (Point3D point in shape)
                    points[t++] = ToPageCoords(point.X, point.Y, unit, scale);
                fillPath.AddPolygon(points);
            }
            graphics.DrawPath(brush, fillPath);
        }

        static ChainSegment()
        {
            // StringDecoder is initialized before any instance code calls it for keys and names.
            StringDecoder.Initialize();
        }

        internal static void DrawOutline(XGraphics graphics, XPen pen, XPoint[] points, int key1, int key2)
        {
            graphics.DrawPolygon(pen, points);
        }

        /// <summary>
        /// Public entry point for attaching to a parent; same effect as setting Parent.
        /// </summary>
        public void SetParent(DrawingItem item)
        {
            AttachParent(item);
        }
    }
}
