/*
 * Represents a text label anchored at one point in a drawing. It holds the text, the font and the
 * alignment, draws the label on screen through a text layer and onto PDF pages through PdfSharp,
 * and exposes its settings as 13 indexed properties. Refresh2 rebuilds the text layer when the
 * zoom or the font settings change, measures the text into rect and draws it. ComputeBounds then
 * turns that pixel measurement into world bounds around Points[0], so the bounds follow the most
 * recent measurement from a draw. The needSetStrings flag carries setter and TryUpdate changes
 * over to the next Refresh2, and the rotation is kept in Weight in degrees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;
using TORVITRO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Geometry
{ 
    /// <summary>
    /// A drawing item with a single anchor point, Points[0], and one handle. Vertical Stretch is
    /// handled as baseline alignment, both in the bounds and in the screen drawing.
    /// </summary>
    public class LabelShape : DrawingItem
    {
        #region Attributes
        private string text;
        /// <summary>
        /// Screen text renderer obtained from the context. It is released and recreated whenever
        /// the zoom, the font or needSetStrings calls for it.
        /// </summary>
        private TextLayer textLayer;
        /// <summary>
        /// Size of the text in screen pixels, as last measured by Refresh2. ComputeBounds divides
        /// it by Zoom to get world units.
        /// </summary>
        private Rect rect;
        /// <summary>
        /// Font height in drawing units. It is multiplied by Zoom for the screen, and the PDF
        /// output reads it as millimeters.
        /// </summary>
        private double fontSize;
        private string fontName;
        private bool isFontBold;
        private bool isFontItalic;
        /// <summary>
        /// When true, Refresh2 and RenderFallback build the font from CreateBrush or CreateFont at
        /// the current zoom instead of from fontName, fontSize and the style flags.
        /// </summary>
        private bool useDefaultFont;

        /// <summary>
        /// Set by get_Width, Refresh and several TryUpdate cases so that the next Refresh2 rebuilds
        /// textLayer and recomputes the bounds, then cleared there.
        /// </summary>
        private bool needSetStrings;

        private HorizontalAlignment horizAlign;
        public HorizontalAlignment HorizontalAlignment
        {
            get { return horizAlign; }
            // Assigning the current value does nothing. Any other value recomputes the bounds at
            // once through UpdateLayout.
            set
            {
                if (horizAlign != value)
                {
                    horizAlign = value;
                    UpdateLayout();
                }
            }
        }
        private VerticalAlignment vertAlign;
        public VerticalAlignment VerticalAlignment
        {
            get { return vertAlign; }
            set
            {
                if (vertAlign != value)
                {
                    vertAlign = value;
                    UpdateLayout();
                }
            }
        }
        /// <summary>
        /// Reads and writes the label text. The setter always marks the item dirty, even when the
        /// text is unchanged.
        /// </summary>
        public string NeedsRedraw
        {
            get { return text; }
            set
            {
                text = value;
                IsDirty = true;
            }
        }
        public string Name
        {
            get { return fontName; }
            // A null value is replaced by a fixed fallback through Coalesce. The comparison uses
            // the raw value, so assigning null when the font name is already the fallback still
            // marks the item dirty.
            set
            {
                if (fontName != value)
                {
                    fontName = AppInfo.Coalesce(value, StringDecoder.DecodeString5(1434660392));
                    IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Reads and writes fontSize. A change marks the item dirty, but the text layer is only
        /// rebuilt when Refresh2 finds a reason to do so.
        /// </summary>
        public double StrokeWidth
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
        public bool IsBold
        {
            get { return isFontBold; }
            set
            {
                if (isFontBold != value)
                {
                    isFontBold = value;
                    IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Reads and writes isFontItalic.
        /// </summary>
        public bool Extent
        {
            get { return isFontItalic; }
            set 
            {
                if (isFontItalic != value)
                {
                    isFontItalic = value;
                    IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Reads and writes useDefaultFont, not any visibility state.
        /// </summary>
        public bool IsVisible
        {
            get { return useDefaultFont; }
            set 
            {
                if (useDefaultFont != value)
                {
                    useDefaultFont = value;
                    IsDirty = true; 
                }
            }
        }
        /// <summary>
        /// Forwards to NeedsRedraw, so setting Text also marks the item dirty.
        /// </summary>
        public string Text
        {
            get { return NeedsRedraw; }
            set { NeedsRedraw = value; }
        }
        public bool IsItalic
        {
            get { return Extent; }
            set { Extent = value; }
        }
        /// <summary>
        /// Forwards to IsVisible and therefore toggles useDefaultFont.
        /// </summary>
        public bool IsWrapped
        {
            get { return IsVisible; }
            set { IsVisible = value; }
        }
        public override Rect ComputeBounds2()
        {
            return Bounds;
        }
        #endregion

        #region Construction
        /// <summary>
        /// Sets up the label from stored settings. Each font lookup uses the result of a second
        /// lookup as its default, with a literal as the last fallback; for example, the size falls
        /// back to 2.5 when neither key is set.
        /// </summary>
        public LabelShape(string tag, VertexBufferManager document, bool init = true) : base(tag, document, init)
        {
            Index = -1;
            Style = ElementKind.Text;
            IsClosed = false;

            text = StringDecoder.DecodeString2(1906432652);
            // Only a label whose name equals this particular string gets a generated name, which
            // includes the next number from ModelBase.
            if (Label == StringDecoder.DecodeString4(1467998781))
            {
                Label = SplineShape.SelectString(Localizer.Creator.Localize(StringDecoder.DecodeString6(224054241)), StringDecoder.DecodeString6(224054225), ModelBase.NextNumber().ToString(), 299, 336);
            }
            fontName = SettingsStore2.FieldAccessor.GetString(StringDecoder.ResolveString(1017064693), SettingsStore2.FieldAccessor.GetString(StringDecoder.ResolveString(1017064692), StringDecoder.DecodeString(540082108)));
            fontSize = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecryptString(1890623687), SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecryptString(1890623684), 2.5));
            isFontBold = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString6(224054163), SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString6(224054162), false));
            isFontItalic = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString5(1434660393), SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString5(1434660394), false));
            Weight = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.ResolveString(1017064695), SettingsStore2.FieldAccessor.GetDouble(StringDecoder.ResolveString(1017064695), 0d));
            useDefaultFont = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString(540082107), true);
            // The defaults are baseline-style vertical alignment and left horizontal alignment.
            vertAlign = VerticalAlignment.Stretch;
            horizAlign = HorizontalAlignment.Left;
        }
        #endregion

        /// <summary>
        /// Writes the fields of the new instance directly instead of through the properties, so the
        /// copy is not marked dirty and UpdateLayout does not run during cloning.
        /// </summary>
        protected override object CreateInstance(bool resetName = true)
        {
            LabelShape text = new LabelShape(StringDecoder.DecodeString2(1906432652), Context, resetName);
            text.text = this.text;
            text.fontName = this.fontName;
            text.isFontBold = this.isFontBold;
            text.isFontItalic = this.isFontItalic;
            text.fontSize = this.fontSize;
            text.Weight = this.Weight;
            text.useDefaultFont = this.useDefaultFont;
            text.vertAlign = this.vertAlign;
            text.horizAlign = this.horizAlign;
            return text;
        }
        protected override void CopyExtras(DrawingItem entity)
        {
            // A source that is not a LabelShape leaves this label unchanged.
            LabelShape ent = entity as LabelShape;
            if (ent == null)
            {
                return;
            }
            text = ent.text;
            fontName = ent.fontName;
            isFontBold = ent.isFontBold;
            isFontItalic = ent.isFontItalic;
            fontSize = ent.fontSize;
            Weight = ent.Weight;
            useDefaultFont = ent.useDefaultFont;
            vertAlign = ent.vertAlign;
            horizAlign = ent.horizAlign;
        }

        public override void Dispose()
        {
            // Drops the reference to the text layer before the base class tears down the rest of
            // the item.
            textLayer = null;
            base.Dispose();
        }

        public override VertexBufferManager Document
        {
            get { return base.Document; }
            // The value must be non-null, because its context is used to build a hidden text layer
            // before the base class stores the document.
            set
            {
                textLayer = value.Context.CreateTextLayer(fontName, fontSize * Zoom, isFontItalic, isFontBold);
                textLayer.SetIsVisible(false);
                base.Document = value;
            }
        }

        public override void Bind(VertexBufferManager document, BufferManager buffer)
        {
            base.Bind(document, buffer);
            // Releases a layer from an earlier binding before a new one replaces it, so that layer
            // does not stay allocated.
            if (textLayer != null)
            {
                document.Context.ReleaseTextLayer(textLayer);
            }
            textLayer = document.Context.CreateTextLayer(fontName, fontSize * Zoom, isFontItalic, isFontBold);
            // The new layer starts hidden and is only drawn to once Refresh2 runs.
            textLayer.SetIsVisible(false);
        }

        protected override DrawingItem CreateEmpty()
        {
            return new LabelShape(StringDecoder.DecodeString4(1467998781), Context, true);
        }

        /// <summary>
        /// Forces the text layer to be rebuilt on the next Refresh2 and recomputes the bounds at
        /// once from the current rect.
        /// </summary>
        public void get_Width()
        {
            needSetStrings = true;
            UpdateLayout();
        }

        protected override void Refresh()
        {
            needSetStrings = true;
            base.Refresh();
        }

        protected override void UpdateLayout()
        {
            // The bounds are recomputed before the base layout runs, so the base class works with
            // the current alignment and anchor.
            ComputeBounds();
            base.UpdateLayout();
        }

        /// <summary>
        /// Converts the measured pixel size in rect to world units and places it around the anchor.
        /// For example, a rect of 100 by 20 pixels at a Zoom of 2 becomes 50 by 10. It is shifted
        /// down by its height and then moved to Points[0]. Center alignment moves it left by 25 and
        /// Right moves it left by 50. Center moves it up by 5, Top moves it up by 10, and Stretch
        /// moves it up by the font baseline divided by Zoom.
        /// </summary>
        protected override void ComputeBounds()
        {
            Matrix matrix = new Matrix();
            Bounds = rect;
            Bounds.Scale(1d / Zoom, 1d / Zoom);
            matrix.Translate(0d, -Bounds.Height);
            matrix.Translate(Points[0].X, Points[0].Y);

            if (horizAlign == HorizontalAlignment.Center)
            {
                matrix.Translate(-Bounds.Width / 2d, 0d);
            }
            if (horizAlign == HorizontalAlignment.Right)
            {
                matrix.Translate(-Bounds.Width, 0d);
            }
            if (vertAlign == VerticalAlignment.Center)
            {
                matrix.Translate(0d, Bounds.Height / 2d);
            }
            if (vertAlign == VerticalAlignment.Top)
            {
                matrix.Translate(0d, Bounds.Height);
            }
            if (vertAlign == VerticalAlignment.Stretch)
            {
                double baseline = Context.Context.GetBaseline(fontName, fontSize * Zoom, isFontItalic, isFontBold) / Zoom;
                matrix.Translate(0d, baseline);
            }

            // Rotates about the anchor by Weight degrees, the opposite sign to the screen rotation
            // in Refresh2.
            matrix.RotateAt(Weight, Points[0].X, Points[0].Y);
            Bounds.Transform(matrix);
            // Clears the cached bounds so they are rebuilt from the new Bounds by ComputeBounds3.
            CachedBounds = Rect.Empty;
            ComputeBounds3();
        }

        protected override void OnChildrenChanged()
        {
            // The first call creates the single handle at the anchor and returns without touching
            // the zoom.
            if (Handles.Count == 0)
            {
                Handles.Add(new RingMarker(Points.GetFirst(), Context));
                return;
            }
            // Afterwards the zoom is synced with the view's scale and the handle is refreshed only
            // when that scale has changed.
            if (Zoom != Context.Context.GetView().DefaultScale)
            {
                Zoom = Context.Context.GetView().DefaultScale;
                Handles[0].Update();
            }
        }

        public override void Refresh2()
        {
            // Rebuilds the text layer when the view scale differs from the last one used, when a
            // font change is pending, or when no layer exists yet. The rebuild picks the
            // default-font brush or the explicit font, scaled by Zoom.
            if (Zoom != Context.Context.GetView().DefaultScale || needSetStrings || textLayer == null)
            {
                Zoom = Context.Context.GetView().DefaultScale;
                if (textLayer != null)
                {
                    Context.Context.ReleaseTextLayer(textLayer);
                }
                if (useDefaultFont)
                {
                    textLayer = CreateBrush(Zoom);
                }
                else
                {
                    textLayer = Context.Context.CreateTextLayer(fontName, fontSize * Zoom, isFontItalic, isFontBold);
                }
                ComputeBounds();
                needSetStrings = false;
            }

            Rect area = DefaultBounds;
            // Skips drawing when HasMatrix is false or when the bounds fall outside the visible
            // area.
            if (!(HasMatrix && (area.IntersectsWith(Bounds) || area.Contains(Bounds))))
            {
                return;
            }
            // Skips text that would be 3 pixels high or smaller on screen, for example fontSize 1
            // at Zoom 3. The negated comparison also skips a NaN size.
            if (!(fontSize * Zoom > 3d))
            {
                return;
            }
            // Hides the layer before any null-text check, so a label with null text shows nothing.
            textLayer.SetIsVisible(false);
            if (text == null)
            {
                return;
            }

            ViewBase view = Context.Context.GetView();
            // The alignment offsets below are in screen pixels, with y growing downward, so moving
            // the text up uses negative y.
            SlimDX.Vector2 position = view.ConvertToScreen(Points[0].X, Points[0].Y);
            Matrix3D matrix = Matrix3D.Identity;
            matrix.Translate(new Vector3D(position.X, position.Y, 0d));
            // Stores the pixel size for ComputeBounds, which runs at the end of this method so the
            // world bounds match the text just drawn.
            rect = textLayer.MeasureText(text);

            if (horizAlign == HorizontalAlignment.Center)
            {
                matrix.Translate(new Vector3D(-rect.Width / 2d, 0d, 0d));
            }
            if (horizAlign == HorizontalAlignment.Right)
            {
                matrix.Translate(new Vector3D(-rect.Width, 0d, 0d));
            }
            if (vertAlign == VerticalAlignment.Center)
            {
                matrix.Translate(new Vector3D(0d, -rect.Height / 2d, 0d));
            }
            if (vertAlign == VerticalAlignment.Top)
            {
                matrix.Translate(new Vector3D(0d, -rect.Height, 0d));
            }
            // Baseline alignment: lifts the text by its height less the font descent, so the
            // baseline rests on the anchor.
            if (vertAlign == VerticalAlignment.Stretch)
            {
                double descent = Context.Context.GetDescent(fontName, fontSize * Zoom, isFontItalic, isFontBold);
                matrix.Translate(new Vector3D(0d, -rect.Height + descent, 0d));
            }

            // The screen rotation uses -Weight about the anchor's screen position.
            matrix.RotateAt(new Quaternion(new Vector3D(0d, 0d, 1d), -Weight), new Point3D(position.X, position.Y, 0d));
            textLayer.SetTransform(matrix);
            textLayer.DrawTextCore(text, CurrentColor, 0d, 0d);
            ComputeBounds();
        }

        public override bool HitTest(Point3D pt)
        {
            // Also counts a hit when FindNearestIndex finds a point, which can lie outside the
            // rectangle of the text.
            return Bounds.Contains(pt.X, pt.Y) || (FindNearestIndex(pt) != -1);
        }

        /// <summary>
        /// Always returns only the anchor, whatever param is.
        /// </summary>
        public override List<Point3D> GetPoints(int param)
        {
            List<Point3D> pointList = new List<Point3D>();
            pointList.Add(Points[0]);
            return pointList;
        }

        /// <summary>
        /// Treats pt as an offset, not a position. For example, an anchor at (10, 5) with pt (2,
        /// -1) moves to (12, 4), and its Z stays the same. The handle and the bounds then follow
        /// the moved anchor.
        /// </summary>
        public override void OnPointChanged(int param, Point3D pt)
        {
            base.OnPointChanged(param, pt);
            Point3D point = Points[0];
            point.X = point.X + pt.X;
            point.Y = point.Y + pt.Y;
            Points[0] = point;
            Handles[0].MoveTo(point);
            ComputeBounds();
        }

        /// <summary>
        /// Applies one indexed property; the indices match GetValue and GetName. It returns false
        /// after an angle change, after any default-font setting, and in every case 11 path, and
        /// true otherwise.
        /// </summary>
        public override bool TryUpdate(int param, object obj)
        {
            VerticalAlignment vertAlign;
            HorizontalAlignment horizAlign;
            string str;
            double value;
            switch (param)
            {
                case 0:     // text
                    if (text != (string)obj)
                    {
                        text = (string)obj;
                    }
                    break;
                // The angle is wrapped into [0, 360): -30 becomes 330, and 725 becomes 5 after two
                // subtractions.
                case 1:     // angle
                    if (Weight != ValueConverter2.ToDouble(obj, Weight))
                    {
                        Weight = ValueConverter2.ToDouble(obj, Weight);
                        while (Weight < 0d)
                            Weight = 360d + Weight;
                        while (Weight >= 360d)
                            Weight -= 360d;
                        return false;
                    }
                    break;
                // Turning the default font on reloads the font fields from the settings. Either
                // way, the text layer is rebuilt on the next Refresh2.
                case 2:     // default font
                    useDefaultFont = (bool)obj;
                    needSetStrings = true;
                    if (useDefaultFont)
                    {
                        fontName = SettingsStore2.FieldAccessor.GetString(StringDecoder.DecodeString3(1540053385), StringDecoder.DecryptString2(687115628));
                        fontSize = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.ResolveString(1017064694), 2.5);
                        isFontBold = SettingsStore2.FieldAccessor.GetBool(StringDecoder.ResolveString(1017064697), false);
                        isFontItalic = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString2(1906432711), false);
                    }
                    return false;
                case 3:     // fontName
                    // Picker values arrive as an array, and only element 0, the chosen entry, is
                    // read.
                    str = ((Array)obj).GetValue(0) as string;
                    if (fontName != str)
                    {
                        fontName = str;
                        needSetStrings = true;
                    }
                    break;
                case 4:     // height
                    // The absolute value is taken, so a height of -3 is stored as 3.
                    value = Math.Abs(ValueConverter2.ToDouble(obj, fontSize));
                    if (fontSize != value)
                    {
                        fontSize = value;
                        needSetStrings = true;
                    }
                    break;
                case 5:     // isFontBold
                    isFontBold = (bool)obj;
                    needSetStrings = true;
                    break;
                case 6:     // isFontItalic
                    isFontItalic = (bool)obj;
                    needSetStrings = true;
                    break;
                case 7:     // horizAlign
                    str = ((Array)obj).GetValue(0) as string;
                    // Maps the localized picker text to the enum, with unknown text giving Left.
                    // It assigns through the property so the bounds are recomputed, because the
                    // local variable hides the field.
                    horizAlign = ToHAlign(str);
                    if (horizAlign != HorizontalAlignment)
                    {
                        HorizontalAlignment = horizAlign;
                    }
                    break;
                case 8:     // vertAlign
                    str = ((Array)obj).GetValue(0) as string;
                    // Unknown text maps to Stretch, which is the baseline alignment.
                    vertAlign = ToVertAlign(str);
                    if (vertAlign != VerticalAlignment)
                    {
                        VerticalAlignment = vertAlign;
                    }
                    break;
                case 9:     // x
                    value = ValueConverter2.ToDouble(obj, 0d);
                    // Invalidation before the move and OnUpdated after it bracket the change to
                    // the anchor. UpdateLayout then moves the bounds to the new position.
                    OnInvalidated();
                    Points[0] = new Point3D(value, Points[0].Y, 0d);
                    OnUpdated();
                    UpdateLayout();
                    break;
                case 10:    // y
                    value = ValueConverter2.ToDouble(obj, 0d);
                    OnInvalidated();
                    Points[0] = new Point3D(Points[0].X, value, 0d);
                    OnUpdated();
                    UpdateLayout();
                    break;
                case 11:
                    // An unchanged value returns at once without invalidating or recoloring.
                    if (HasCache == (bool)obj)
                    {
                        return false;
                    }
                    if (HasMatrix)
                    {
                        OnInvalidated();
                    }
                    HasCache = (bool)obj;
                    if (Layer != null)
                    {
                        // Takes the stroke color from the layer when a layer is present.
                        StrokeColor = Layer.GetColor();
                    }
                    if (HasMatrix)
                    {
                        OnChanged(EventArgs.Empty);
                        UpdateLayout();
                    }
                    return false;
                case 12:    // color
                    // Only a real change of color triggers the invalidate and redraw sequence.
                    if (ValueConverter.ToColor(obj) != StrokeColor)
                    {
                        if (HasMatrix)
                        {
                            OnInvalidated();
                        }
                        StrokeColor = ValueConverter.ToColor(obj);
                        if (HasMatrix)
                        {
                            OnChanged(EventArgs.Empty);
                            UpdateLayout();
                        }
                    }
                    break;
                default:
                    break;
            }
            return true;
        }
        /// <summary>
        /// Returns the current value for each index from 0 to 12, and null for any other index.
        /// </summary>
        public override object GetValue(int param)
        {
            switch (param)
            {
                case 0:     // text
                    return text;
                case 1:     // angle
                    return Weight;
                case 2:     // default font
                    return useDefaultFont;
                case 3:     // fontName
                    // Slot 0 is left empty so that the sorted font names fill slots 1 to N. With 3
                    // system fonts the array has 4 slots; the empty entry sorts first and is then
                    // overwritten by the current font name.
                    string[] list = new string[System.Windows.Media.Fonts.SystemFontFamilies.Count + 1];
                    int i = 1;
                    foreach (FontFamily fontFamily in System.Windows.Media.Fonts.SystemFontFamilies)
                    {
                        list[i++] = fontFamily.Source;
                    }
                    List<string> family = new List<string>(list);
                    family.Sort();
                    i = 0;
                    foreach (string str in family)
                    {
                        list[i++] = str;
                    }
                    // An unknown font name is replaced in the field itself by a fixed fallback, so
                    // reading this value can change the label's font.
                    if (!family.Contains(fontName))
                    {
                        fontName = StringDecoder.ResolveString(1017064696);
                    }
                    list[0] = fontName;
                    return list;
                case 4:     // height
                    return fontSize;
                case 5:     // isFontBold
                    return isFontBold;
                case 6:     // isFontItalic
                    return isFontItalic;
                case 7:     // horizAlign
                    // The first entry is the current alignment, followed by the choices the picker
                    // offers.
                    string[] horizAligns = { Localizer.Creator.Localize(ToString(horizAlign)), Localizer.Creator.Localize(StringDecoder.DecodeString5(1434660395)), Localizer.Creator.Localize(StringDecoder.DecodeString2(1906432710)), Localizer.Creator.Localize(StringDecoder.DecryptString(1890623685)) };
                    return horizAligns;
                case 8:     // vertAlign
                    string[] vertAligns = { Localizer.Creator.Localize(ToString(vertAlign)), Localizer.Creator.Localize(StringDecoder.DecryptString(1890623682)), Localizer.Creator.Localize(StringDecoder.ResolveString(1017064699)), Localizer.Creator.Localize(StringDecoder.DecryptString2(687115634)), Localizer.Creator.Localize(StringDecoder.DecodeString4(1467998830)) };
                    return vertAligns;
                case 9:     // x
                    return Points[0].X;
                case 10:    // y
                    return Points[0].Y;
                case 11:
                    return HasCache;
                case 12:    // color
                    return StrokeColor;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Returns the display name for each property index, with a fixed string for any other
        /// index.
        /// </summary>
        public override string GetName(int param)
        {
            switch (param)
            {
                case 0:
                    return StringDecoder.DecodeString3(1540053386);
                case 1:
                    return StringDecoder.ResolveString(1017064698);
                case 2:
                    return StringDecoder.DecodeString6(224054161);
                case 3:
                    return StringDecoder.DecodeString2(1906432705);
                case 4:
                    return StringDecoder.DecodeString4(1467998829);
                case 5:
                    return StringDecoder.DecodeString3(1540053387);
                case 6:
                    return StringDecoder.ResolveString(1017064701);
                case 7:
                    return StringDecoder.DecodeString6(224054160);
                case 8:
                    return StringDecoder.DecodeString2(1906432704);
                case 9:
                    return StringDecoder.DecodeString4(1467998828);
                case 10:
                    return StringDecoder.DecodeString3(1540053380);
                case 11:
                    return StringDecoder.ResolveString(1017064700);
                case 12:
                    return StringDecoder.DecodeString6(224054159);
                default:
                    return StringDecoder.DecodeString2(1906432652);
            }
        }
        /// <summary>
        /// Matches the property indices 0 to 12 used by TryUpdate, GetValue and GetName.
        /// </summary>
        public override int GetCount()
        {
            return 13;
        }
        public override bool IsReady()
        {
            return true;
        }
        /// <summary>
        /// Only index 0, the font name, resolves to a family. It returns null when no installed
        /// family has that exact Source.
        /// </summary>
        public override FontFamily GetFontFamily(int param)
        {
            if (param == 0)
            {
                foreach (FontFamily fontFamily in Fonts.SystemFontFamilies)
                {
                    if (fontFamily.Source == fontName)
                        return fontFamily;
                }
            }
            return null;
        }

        /// <summary>
        /// Turns an alignment into the text that GetValue localizes for the first picker entry.
        /// </summary>
        private string ToString(HorizontalAlignment horizAlign)
        {
            switch (horizAlign)
            {
                case HorizontalAlignment.Left:
                    return StringDecoder.DecodeString5(1434660395);
                case HorizontalAlignment.Center:
                    return StringDecoder.DecryptString2(687115637);
                case HorizontalAlignment.Right:
                    return StringDecoder.DecodeString(540082106);
                default:
                    return StringDecoder.DecryptString(1890623625);
            }
        }
        private string ToString(VerticalAlignment vertAlign)
        {
            switch (vertAlign)
            {
                case VerticalAlignment.Top:
                    return StringDecoder.DecodeString4(1467998827);
                case VerticalAlignment.Center:
                    return StringDecoder.DecodeString3(1540053381);
                case VerticalAlignment.Bottom:
                    return StringDecoder.ResolveString(1017064703);
                case VerticalAlignment.Stretch:
                    return StringDecoder.DecodeString6(224054158);
                default:
                    return StringDecoder.DecodeString2(1906432652);
            }
        }
        /// <summary>
        /// Compares the text against localized names; text that matches none of them falls back to
        /// Left.
        /// </summary>
        private HorizontalAlignment ToHAlign(string str)
        {
            if (str == Localizer.Creator.Localize(StringDecoder.DecodeString3(1540053382)))
                return HorizontalAlignment.Left;
            if (str == Localizer.Creator.Localize(StringDecoder.DecryptString2(687115637)))
                return HorizontalAlignment.Center;
            if (str == Localizer.Creator.Localize(StringDecoder.DecodeString3(1540053383)))
                return HorizontalAlignment.Right;
            return HorizontalAlignment.Left;
        }
        /// <summary>
        /// Text that matches none of the names falls back to Stretch, like an explicit Stretch.
        /// </summary>
        private VerticalAlignment ToVertAlign(string str)
        {
            if (str == Localizer.Creator.Localize(StringDecoder.DecodeString(540082105)))
                return VerticalAlignment.Top;
            if (str == Localizer.Creator.Localize(StringDecoder.ResolveString(1017064699)))
                return VerticalAlignment.Center;
            if (str == Localizer.Creator.Localize(StringDecoder.DecodeString(540082104)))
                return VerticalAlignment.Bottom;
            if (str == Localizer.Creator.Localize(StringDecoder.ResolveString(1017064702)))
                return VerticalAlignment.Stretch;
            return VerticalAlignment.Stretch;
        }

        /// <summary>
        /// Reads one tagged value and compares the tag against each known key in turn. Unknown and
        /// null tags are ignored, and the alignments are read back from their integer form.
        /// </summary>
        protected override void OnLoadProperty(BinaryReader br, string tag, DrawingDocument document)
        {
            if (tag == null)
                return;
            if (tag == StringDecoder.DecodeString4(1467998826))
                Points.Add(br.ReadPoint3D());
            else if (tag == StringDecoder.ResolveString(1017064604))
                fontName = br.ReadString();
            else if (tag == StringDecoder.DecodeString2(1906432707))
                fontSize = br.ReadDouble();
            else if (tag == StringDecoder.DecodeString3(1540053474))
                isFontItalic = br.ReadBoolean();
            else if (tag == StringDecoder.DecodeString6(224054157))
                isFontBold = br.ReadBoolean();
            else if (tag == StringDecoder.DecodeString4(1467998825))
                text = br.ReadString();
            else if (tag == StringDecoder.ResolveString(1017064673))
                Weight = br.ReadDouble();
            else if (tag == StringDecoder.DecodeString2(1906432706))
                useDefaultFont = br.ReadBoolean();
            else if (tag == StringDecoder.DecodeString3(1540053376))
                vertAlign = (VerticalAlignment)(br.ReadInt32());
            else if (tag == StringDecoder.DecodeString6(224054156))
                horizAlign = (HorizontalAlignment)(br.ReadInt32());
        }
        /// <summary>
        /// Writes the anchor and then each text and font setting as tagged values, storing the
        /// alignments as integers. These are the pairs that OnLoadProperty reads back.
        /// </summary>
        protected override void OnSave(BinaryWriter bw)
        {
            BinaryHelper.WritePoint(bw, StringDecoder.DecodeString2(1906432733), Points.GetFirst());
            BinaryHelper.WriteString(bw, StringDecoder.DecodeString3(1540053377), fontName);
            BinaryHelper.WriteDouble(bw, StringDecoder.DecryptString(1890623708), fontSize);
            BinaryHelper.WriteBool(bw, StringDecoder.DecodeString4(1467998768), isFontItalic);
            BinaryHelper.WriteBool(bw, StringDecoder.DecodeString(540082145), isFontBold);
            BinaryHelper.WriteString(bw, StringDecoder.DecodeString2(1906432732), text);
            BinaryHelper.WriteDouble(bw, StringDecoder.DecryptString2(687115527), Weight);
            BinaryHelper.WriteBool(bw, StringDecoder.DecodeString6(224054155), useDefaultFont);
            BinaryHelper.WriteInt(bw, StringDecoder.DecodeString5(1434660388), (int)(vertAlign));
            BinaryHelper.WriteInt(bw, StringDecoder.ResolveString(1017064672), (int)(horizAlign));
        }

        /// <summary>
        /// Derives the new angle by transforming the anchor and a point 10 units along the current
        /// angle, then measuring the angle between the transformed pair. The result is wrapped into
        /// [0, 360) and the cached bounds are cleared. It always returns true.
        /// </summary>
        protected override bool CanTransform(Matrix3D matrix)
        {
            Point3D start = VectorMath.PointAt(Points.GetFirst());
            Point3D end = VectorMath.PointAt(Points.GetFirst(), Weight, 10d);
            start = matrix.Transform(start);
            end = matrix.Transform(end);
            Weight = -VectorMath.AngleBetween(start, end);
            while (Weight < 0d)
                Weight = 360d + Weight;
            while (Weight >= 360d)
                Weight -= 360d;
            CachedBounds = Rect.Empty;
            // The font is resized only for a pure scale. For example, an M22 of 2 turns a 2.5 font
            // into 5, while matrices that fail IsScaleOnly leave the size unchanged.
            if (IsScaleOnly(matrix))
            {
                fontSize *= matrix.M22;
            }
            return true;
        }

        /// <summary>
        /// Returns false when the first two matrix values read are both zero, or when any later
        /// check fails. The shown checks require M32 = 0, M33 = 1, M34 = 0 and all three offsets to
        /// be zero.
        /// </summary>
        private bool IsScaleOnly(Matrix3D matrix)
        {
            if (CompareWindow.GetMatrixElement(ref matrix, 332, 265) == 0d && CylinderSurface.ReadMatrixValue(ref matrix, 943, 915) == 0d)
            {
                return false;
            }
            if (SampleEntries.GetMatrixValue(ref matrix, 418, 432) != 1d)
            {
                return false;
            }
            if (CompareWindow.GetMatrixElement(ref matrix, 12, 74) != 0d || OptionsPage.ReadMatrixM13(ref matrix, 973, 934) != 0d || SampleEntries.GetMatrixValue(ref matrix, 230, 247) != 0d)
            {
                return false;
            }
            if (CompareWindow.GetMatrixElement(ref matrix, 104, 47) != 0d || ObjectEventArgs.GetMatrixComponent(ref matrix, 758, 724) != 0d || TurtleDocument.GetTranslationY(ref matrix, 126, 68) != 0d)
            {
                return false;
            }
            if (ItemSelectionWindow.GetMatrixTranslationX(ref matrix, 893, 809) != 0d || matrix.M32 != 0d || matrix.M33 != 1d)
            {
                return false;
            }
            if (matrix.M34 != 0d)
            {
                return false;
            }
            if (matrix.OffsetX != 0d || matrix.OffsetY != 0d || matrix.OffsetZ != 0d)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Negates the angle of the result without wrapping it, so 30 becomes -30, and then calls
        /// Reset2 on it.
        /// </summary>
        public override DrawingItem Transformed(Line2 line, bool copy)
        {
            LabelShape shape = (LabelShape)base.Transformed(line, copy);
            shape.Weight = -shape.Weight;
            shape.Reset2();
            return shape;
        }

        #region Output
        /// <summary>
        /// Draws the label onto a PdfSharp page, skipping it when it lies outside rect or its text
        /// is null. The graphics state is saved and restored around the anchor translation, the
        /// rotation and the alignment shifts, so these transforms do not affect later drawing.
        /// </summary>
        protected override void RenderFallback(XGraphics graphics, double unitPerMM, GraphicsUnit graphicsUnit, double textScale, System.Windows.Rect rect)
        {
            Canvas = graphics;
            if (!rect.IntersectsWith(Bounds) && !rect.Contains(Bounds))
            {
                return;
            }
            if (text == null)
            {
                return;
            }

            XBrush brush = new XSolidBrush(XColor.FromArgb(StrokeColor.A, StrokeColor.R, StrokeColor.G, StrokeColor.B));
            XPoint pt = ToPagePoint(Points[0], graphicsUnit, textScale);
            XFont font = null;
            if (useDefaultFont)
            {
                font = CreateFont(Zoom);
            }
            else
            {
                XFontStyleEx fontStyle = new XFontStyleEx();
                if (isFontBold)
                {
                    fontStyle |= XFontStyleEx.Bold;
                }
                if (isFontItalic)
                {
                    fontStyle |= XFontStyleEx.Italic;
                }
                // fontSize is read as millimeters and converted to points, so 2.5 gives about 7.09
                // points.
                font = new XFont(fontName, XUnit.FromMillimeter(fontSize).Point, fontStyle);
            }

            XSize size = graphics.MeasureString(text, font);
            graphics.Save();
            graphics.TranslateTransform(pt.X, pt.Y);
            graphics.RotateTransform(-Weight);

            if (HorizontalAlignment == HorizontalAlignment.Center)
            {
                graphics.TranslateTransform(-size.Width / 2, 0);
            }
            if (HorizontalAlignment == HorizontalAlignment.Right)
            {
                graphics.TranslateTransform(-size.Width, 0);
            }

            if (VerticalAlignment == VerticalAlignment.Center)
            {
                graphics.TranslateTransform(0, -size.Height / 2);
            }
            if (VerticalAlignment == VerticalAlignment.Top)
            {
                graphics.TranslateTransform(0, -size.Height);
            }

            // Split always yields at least one line, so the division by strs.Length below cannot
            // be by zero.
            string[] strs = text.Split(new string[]{StringDecoder.DecryptString2(687115636)},StringSplitOptions.None);
            // Spreads the measured height evenly across the lines, from -h up to 0. With 3 lines
            // and a height of 30, the lines are drawn at -20, -10 and 0 in Stretch mode.
            double h = size.Height - size.Height / strs.Length;
            for (int i=0; i<strs.Length; i++)
            {
                if (VerticalAlignment == VerticalAlignment.Stretch)
                {
                    graphics.DrawString(strs[i].ToString(), font, brush, 0, -h);
                }
                else
                {
                    // Outside Stretch mode, each line is moved down by the full height plus the
                    // font descent, which is scaled from font units to the font size.
                    double descent = font.Size * font.Metrics.Descent / font.Metrics.UnitsPerEm;
                    graphics.DrawString(strs[i].ToString(), font, brush, 0, -h + size.Height + descent);
                }

                h -= size.Height / strs.Length;

            }
            graphics.Restore();   
        }
        protected override void RenderDecorations(XGraphics graphics, double unitPerMM, GraphicsUnit graphicsUnit, double textScale, System.Windows.Rect rect)
        {
            // Decorations are drawn with the same code as the fallback output.
            RenderFallback(graphics, unitPerMM, graphicsUnit, textScale, rect);
        }
        #endregion

        /// <summary>
        /// Only rect, x and y affect the result.
        /// </summary>
        internal static bool ContainsPoint(ref Rect rect, double x, double y, int key, int check)
        {
            return rect.Contains(x, y);
        }

        /// <summary>
        /// Rotates the matrix in place about center; only rotation and center are used.
        /// </summary>
        internal static void RotateMatrix(ref Matrix3D matrix, Quaternion rotation, Point3D center, int key, int check)
        {
            matrix.RotateAt(rotation, center);
        }
    }
}
