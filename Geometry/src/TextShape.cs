/*
 * Draws a text string anchored at Points[0] with a font, size, style, rotation angle
 * (OpacityValue, in degrees) and alignment, on screen through a device text renderer and into PDF
 * through PdfSharp. UpdateLayout rebuilds the renderer when the zoom (ScaleFactor) changes, when
 * must_calc is set or when there is no renderer yet. It then measures the text into breite, and
 * ComputeBounds turns breite into Bounds using the same alignment and rotation. Setters and
 * TryUpdate mark state dirty through IsInitialized, must_calc or RefreshIfNeeded. GetAttribute,
 * GetLabel, GetCount and TryUpdate share one 13-entry attribute index, and ReadExtra and OnSave
 * persist the same fields as keyed records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using PdfSharp.Drawing;

namespace Geometry
{
  public class TextShape : Shape2
  {
    /// <summary>
    /// The text to draw; UpdateLayout and DrawFallback return early when it is null.
    /// </summary>
    private string txt;
    /// <summary>
    /// Device text renderer, created in Settings, Initialize and UpdateLayout; Initialize and
    /// UpdateLayout release the old one before replacing it.
    /// </summary>
    private TextRenderer renderer;
    /// <summary>
    /// Last measured text rectangle, in device units at the current zoom; ComputeBounds divides it
    /// by ScaleFactor.
    /// </summary>
    private Rect breite;
    /// <summary>
    /// Font size in drawing units; it is multiplied by ScaleFactor for the renderer, and
    /// UpdateLayout does not draw when that product is 3 or less.
    /// </summary>
    private double fontSize;
    private string fontName;
    private bool fetted;
    private bool italic;
    /// <summary>
    /// When true, the next UpdateLayout rebuilds the renderer and bounds even at an unchanged zoom;
    /// it is cleared after the rebuild.
    /// </summary>
    private bool must_calc;
    /// <summary>
    /// When true, the screen renderer comes from CreateText and the PDF font from CreateFont,
    /// instead of from fontName, fontSize, italic and fetted.
    /// </summary>
    private bool defaultFont;
    private HorizontalAlignment halign; // LEFT, CENTER, RIGHT    (relativ zum Aufrufpunkt)
    /// <summary>
    /// Top and Center shift by the full and half text height, Stretch shifts by a font-metric
    /// offset, and Bottom gets no extra shift.
    /// </summary>
    private VerticalAlignment valign;

    public string NeedsRedraw()
    {
      return txt;
    }

    /// <summary>
    /// Unlike the other setters, this assigns even when the value is unchanged.
    /// </summary>
    public void SetText(string value)
    {
      txt = value;
      IsInitialized = true;
    }

    public string Name()
    {
      return fontName;
    }

    /// <summary>
    /// The stored name is the result of AppPaths.Resolve, while the early-return check compares
    /// against the raw value.
    /// </summary>
    public void Name(string value)
    {
      if (fontName == value)
        return;
      fontName = AppPaths.Resolve(value, StringDecoder.DecryptString(65597296));
      IsInitialized = true;
    }

    public double Tag()
    {
      return fontSize;
    }

    /// <summary>
    /// Like the other style setters, it only sets IsInitialized when the value actually changes.
    /// </summary>
    public void SetFontSize(double value)
    {
      if (fontSize == value)
        return;
      fontSize = value;
      IsInitialized = true;
    }

    public bool Bounds2()
    {
      return fetted;
    }

    public void SetBold(bool value)
    {
      if (fetted == value)
        return;
      fetted = value;
      IsInitialized = true;
    }

    public bool ClipBounds()
    {
      return italic;
    }

    public void SetItalic(bool value)
    {
      if (italic == value)
        return;
      italic = value;
      IsInitialized = true;
    }

    /// <summary>
    /// Sets defaultFont, which chooses between CreateText/CreateFont and the explicit font fields.
    /// </summary>
    public void SetVisible(bool value)
    {
      if (defaultFont == value)
        return;
      defaultFont = value;
      IsInitialized = true;
    }

    public HorizontalAlignment GetHorizontalAlignment()
    {
      return halign;
    }

    /// <summary>
    /// Alignment setters call RefreshIfNeeded directly, so Bounds is recomputed at once instead of
    /// only flagging IsInitialized.
    /// </summary>
    public void SetHorizontalAlignment(HorizontalAlignment value)
    {
      if (halign == value)
        return;
      halign = value;
      this.RefreshIfNeeded();
    }

    public VerticalAlignment Points2()
    {
      return valign;
    }

    public void SetVerticalAlignment(VerticalAlignment value)
    {
      if (valign == value)
        return;
      valign = value;
      this.RefreshIfNeeded();
    }

    /// <summary>
    /// Returns the Bounds left by the last ComputeBounds; nothing is recomputed here.
    /// </summary>
    public override Rect ComputeBounds2()
    {
      return Bounds;
    }

    #region constructor
    /// <summary>
    /// Font name, size and style defaults come from FontFactory.Api (size falls back to 2.5, style
    /// flags to false), with angle 0, defaultFont on and Left/Stretch alignment.
    /// </summary>
    public TextShape(string n, GeometryManager i, bool en = true) : base(n, i, en)
    {
      Index = -1;
      LayoutState = ShapeKind.Text;
      HoveredFlag = false;
      txt = StringDecoder.Decode(1825513560);
      // When Label equals this decoded value, a fresh label is built from a localized resource, a
      // separator and LayoutBase.NextId().
      if (Label == StringDecoder.ResolveString(1296867048))
        Label = string.Concat(Localizer.ResourceLookup.Get(StringDecoder.ResolveString2(2082973811)), StringDecoder.ResolveString2(2082973810), LayoutBase.NextId().ToString());
      fontName = FontFactory.Api.GetString(StringDecoder.DecodeString(1266591386), StringDecoder.DecodeString2(673209594));
      fontSize = FontFactory.Api.GetDouble(StringDecoder.ResolveString2(2082973809), 2.5);
      fetted = FontFactory.Api.GetBool(StringDecoder.ResolveString2(2082973808), false);
      italic = FontFactory.Api.GetBool(StringDecoder.ResolveString(1296866998), false);
      OpacityValue = 0d;
      defaultFont = true;
      valign = VerticalAlignment.Stretch;
      halign = HorizontalAlignment.Left;
    }
    #endregion

    #region protected members
    /// <summary>
    /// Passes copy_points as the constructor's en argument; fields not copied here, such as points
    /// or colors, are not copied by this method.
    /// </summary>
    protected override object CreateInstance(bool copy_points = true)
    {
      TextShape to = new TextShape(StringDecoder.Decode(1825513560), Context, copy_points);
      to.txt = txt;
      to.fontName = fontName;
      to.fetted = fetted;
      to.italic = italic;
      to.fontSize = fontSize;
      to.OpacityValue = OpacityValue;
      to.defaultFont = defaultFont;
      to.valign = valign;
      to.halign = halign;
      return to;
    }

    /// <summary>
    /// Ignores sources of another type; it copies the same field set as CreateInstance, so a new
    /// field must be added in both places and in ReadExtra/OnSave.
    /// </summary>
    protected override void OnCopied(Shape2 c)
    {
      if (!(c is TextShape))
        return;
      TextShape to = (TextShape)c;

      txt = to.txt;
      fontName = to.fontName;
      fetted = to.fetted;
      italic = to.italic;
      fontSize = to.fontSize;
      OpacityValue = to.OpacityValue;
      defaultFont = to.defaultFont;
      valign = to.valign;
      halign = to.halign;
    }
    #endregion

    public override void Dispose()
    {
      renderer = null;
      base.Dispose();
    }

    public override GeometryManager Settings()
    {
      return base.Settings();
    }

    /// <summary>
    /// The renderer is built with fontSize times ScaleFactor before base.Settings runs.
    /// </summary>
    public override void Settings(GeometryManager manager)
    {
      renderer = manager.Device().CreateTextRenderer(fontName, fontSize * ScaleFactor, italic, fetted);
      renderer.SetIsEnabled(false);
      base.Settings(manager);
    }

    /// <summary>
    /// Any previous renderer is released before a new one is created, so only one renderer is held
    /// per shape.
    /// </summary>
    public override void Initialize(GeometryManager manager, BufferPool pool)
    {
      base.Initialize(manager, pool);
      if (renderer != null)
        manager.Device().ReleaseTextRenderer(renderer);
      renderer = manager.Device().CreateTextRenderer(fontName, fontSize * ScaleFactor, italic, fetted);
      renderer.SetIsEnabled(false);
    }

    /// <summary>
    /// The snapshot is a new text shape with constructor defaults; none of this shape's fields are
    /// copied.
    /// </summary>
    protected override Shape2 CreateSnapshot()
    {
      return new TextShape(StringDecoder.ResolveString(1296867048), Context, true);
    }

    /// <summary>
    /// Recomputes bounds now from the current breite; must_calc makes the next UpdateLayout rebuild
    /// the renderer and remeasure.
    /// </summary>
    public void Layout()
    {
      must_calc = true;
      this.RefreshIfNeeded();
    }

    protected override void RefreshGeometry()
    {
      must_calc = true;
      base.RefreshGeometry();
    }

    /// <summary>
    /// Bounds is recomputed before the base refresh so the base sees the current box.
    /// </summary>
    protected override void RefreshIfNeeded()
    {
      this.ComputeBounds();
      base.RefreshIfNeeded();
    }

    /// <summary>
    /// Example: breite 200x40, ScaleFactor 2, anchor (10,5), Center/Top gives a 100x20 box shifted
    /// by (0,-20), (10,5), (-50,0) and (0,20), a net (-40,5), before rotating about the anchor.
    /// </summary>
    protected override void ComputeBounds()
    {
      Matrix matrix = Matrix.Identity;
      Bounds = breite;
      Bounds.Scale(1d / ScaleFactor, 1d / ScaleFactor);

      matrix.Translate(0d, -Bounds.Height);
      matrix.Translate(Points[0].X, Points[0].Y);

      if (halign == HorizontalAlignment.Center)
        matrix.Translate(-Bounds.Width / 2d, 0d);
      if (halign == HorizontalAlignment.Right)
        matrix.Translate(-Bounds.Width, 0d);

      if (valign == VerticalAlignment.Center)
        matrix.Translate(0d, Bounds.Height / 2d);
      if (valign == VerticalAlignment.Top)
        matrix.Translate(0d, Bounds.Height);
      if (valign == VerticalAlignment.Stretch)
      {
        // For Stretch the device's text offset is computed at the zoomed size, then divided by
        // ScaleFactor to get back to drawing units.
        double offset = Context.Device().GetTextOffset(fontName, fontSize * ScaleFactor, italic, fetted) / ScaleFactor;
        matrix.Translate(0d, offset);
      }

      // WPF's Rect.Transform yields the axis-aligned box around the rotated rectangle, so at
      // angles other than multiples of 90 the box is larger than the text.
      matrix.RotateAt(OpacityValue, Points[0].X, Points[0].Y);
      Bounds.Transform(matrix);
      ClipRect = Rect.Empty;
      this.UpdateBounds();
    }

    /// <summary>
    /// The first call only adds the ResizeAdorner at the first point; SetPoint relies on
    /// Annotations[0] existing afterwards.
    /// </summary>
    protected override void OnChanged()
    {
      if (Annotations.Count == 0)
      {
        Annotations.Add(new ResizeAdorner(Points.FirstPoint(), Context));
        return;
      }
      // Later calls refresh the adorner only when the viewport zoom differs from ScaleFactor, then
      // store the new zoom.
      if (ScaleFactor != Context.Device().Viewport().Zoom())
      {
        ScaleFactor = Context.Device().Viewport().Zoom();
        Annotations[0].Refresh();
      }
    }

    public override void UpdateLayout()
    {
      // Rebuild path: on a zoom change, on must_calc or with no renderer, the old renderer is
      // released and a new one is made at the zoomed size.
      if (ScaleFactor != Context.Device().Viewport().Zoom() || must_calc || renderer == null)
      {
        ScaleFactor = Context.Device().Viewport().Zoom();
        if (renderer != null)
          Context.Device().ReleaseTextRenderer(renderer);
        if (defaultFont)
          renderer = this.CreateText(ScaleFactor);
        else
          renderer = Context.Device().CreateTextRenderer(fontName, fontSize * ScaleFactor, italic, fetted);
        this.ComputeBounds();
        must_calc = false;
      }

      // Drawing is skipped when the shape is disabled or its Bounds neither lies inside nor
      // touches DefaultBounds.
      if (!(Enabled && (DefaultBounds.Contains(Bounds) || DefaultBounds.IntersectsWith(Bounds))))
        return;
      // Example: a size of 2.5 at zoom 1 gives 2.5 and is not drawn, while at zoom 2 it gives 5
      // and is drawn; a NaN product is also skipped by this negated test.
      if (!(fontSize * ScaleFactor > 3d))
        return;

      renderer.SetIsEnabled(false);
      if (txt == null)
        return;

      ViewportBase viewport = Context.Device().Viewport();
      SlimDX.Vector2 anchor = viewport.ToWorld(Points[0].X, Points[0].Y);

      Matrix3D m = Matrix3D.Identity;
      m.Translate(new Vector3D(anchor.X, anchor.Y, 0d));

      // breite is refreshed on every draw, so ComputeBounds follows text and font changes.
      breite = renderer.MeasureText(txt);

      if (halign == HorizontalAlignment.Center)
        m.Translate(new Vector3D(-breite.Width / 2d, 0d, 0d));
      if (halign == HorizontalAlignment.Right)
        m.Translate(new Vector3D(-breite.Width, 0d, 0d));

      if (valign == VerticalAlignment.Center)
        m.Translate(new Vector3D(0d, -breite.Height / 2d, 0d));
      if (valign == VerticalAlignment.Top)
        m.Translate(new Vector3D(0d, -breite.Height, 0d));
      // Stretch moves the text up by its height and back down by the device baseline at the zoomed
      // size.
      if (valign == VerticalAlignment.Stretch)
      {
        double baseline = Context.Device().GetBaseline(fontName, fontSize * ScaleFactor, italic, fetted);
        m.Translate(new Vector3D(0d, -breite.Height + baseline, 0d));
      }

      // Rotation is about the z axis by -OpacityValue around the anchor, as DrawFallback does with
      // RotateTransform.
      m.RotateAt(new Quaternion(new Vector3D(0d, 0d, 1d), -OpacityValue), new Point3D(anchor.X, anchor.Y, 0d));

      renderer.SetWorldMatrix(m);
      renderer.DrawTextAt(txt, FillColor, 0d, 0d);
      // Recomputed after measuring so Bounds matches the text just drawn.
      this.ComputeBounds();
    }

    /// <summary>
    /// A point hits when it lies inside Bounds or FindNearestIndex finds a point (not -1).
    /// </summary>
    public override bool HitTest(Point3D ps)
    {
      if (Bounds.Contains(ps.X, ps.Y))
        return true;
      return !(this.FindNearestIndex(ps) == -1);
    }

    #region navigate ext.
    /// <summary>
    /// The index is ignored; the shape exposes only its anchor.
    /// </summary>
    public override List<Point3D> GetPoints(int i)
    {
      List<Point3D> a = new List<Point3D>();
      a.Add(Points[0]);
      return a;
    }

    /// <summary>
    /// After base.SetPoint, p's X and Y are added to the current anchor as an offset (Z untouched),
    /// then the adorner and bounds follow.
    /// </summary>
    public override void SetPoint(int i, Point3D p)
    {
      base.SetPoint(i, p);

      Point3D pt = Points[0];
      pt.X = pt.X + p.X;
      pt.Y = pt.Y + p.Y;
      Points[0] = pt;

      Annotations[0].SetOrigin(pt);
      this.ComputeBounds();
    }
    #endregion

    #region IDynamicIO
    /// <summary>
    /// Indexes match GetAttribute and GetLabel; an unknown index returns true.
    /// </summary>
    public override bool TryUpdate(int i, object o)
    {
      if (i == 0)
      {
        if (txt != (string)o)
          txt = (string)o;
        return true;
      }

      if (i == 1)
      {
        // Example: -30 becomes 330, and 725 becomes 365 and then 5, so the angle ends in [0, 360).
        if (OpacityValue == ValueConverter2.ToDouble(o, OpacityValue))
          return true;
        OpacityValue = ValueConverter2.ToDouble(o, OpacityValue);
        while (OpacityValue < 0d)
          OpacityValue = 360d + OpacityValue;
        while (OpacityValue >= 360d)
          OpacityValue -= 360d;
        return false;
      }

      if (i == 2)
      {
        // o must be a boxed bool here and at indexes 5, 6 and 11, or the cast throws.
        defaultFont = (bool)o;
        must_calc = true;
        return false;
      }

      if (i == 3)
      {
        // o is an array whose first element is the font name; a non-string element yields null.
        if (fontName != ((Array)o).GetValue(0) as string)
        {
          fontName = ((Array)o).GetValue(0) as string;
          must_calc = true;
        }
        return true;
      }

      if (i == 4)
      {
        // Negative sizes are stored as their absolute value, e.g. -3 becomes 3.
        if (fontSize != Math.Abs(ValueConverter2.ToDouble(o, fontSize)))
        {
          fontSize = Math.Abs(ValueConverter2.ToDouble(o, fontSize));
          must_calc = true;
        }
        return true;
      }

      if (i == 5)
      {
        fetted = (bool)o;
        must_calc = true;
        return true;
      }

      if (i == 6)
      {
        italic = (bool)o;
        must_calc = true;
        return true;
      }

      if (i == 7)
      {
        // The first array element is a localized label, mapped back to the enum by ParseHAlign.
        string hali = ((Array)o).GetValue(0) as string;
        HorizontalAlignment h = this.ParseHAlign(hali);
        if (h != halign)
        {
          halign = h;
          this.RefreshIfNeeded();
        }
        return true;
      }

      if (i == 8)
      {
        string vali = ((Array)o).GetValue(0) as string;
        VerticalAlignment v = this.ParseVAlign(vali);
        if (v != valign)
        {
          valign = v;
          this.RefreshIfNeeded();
        }
        return true;
      }

      if (i == 9)
      {
        // Unconvertible input becomes 0; OnRendered runs before the move and RaiseChanged and
        // RefreshIfNeeded after it, with Z reset to 0.
        double x = ValueConverter2.ToDouble(o, 0d);
        this.OnRendered();
        Points[0] = new Point3D(x, Points[0].Y, 0d);
        this.RaiseChanged();
        this.RefreshIfNeeded();
        return true;
      }

      if (i == 10)
      {
        double y = ValueConverter2.ToDouble(o, 0d);
        this.OnRendered();
        Points[0] = new Point3D(Points[0].X, y, 0d);
        this.RaiseChanged();
        this.RefreshIfNeeded();
        return true;
      }

      if (i == 11)
      {
        // Does nothing if the selection is unchanged; otherwise FillColor2 is refreshed from
        // Renderer() when one exists.
        if (IsSelected == (bool)o)
          return false;
        if (Enabled)
          this.OnRendered();
        IsSelected = (bool)o;
        if (this.Renderer() != null)
          FillColor2 = this.Renderer().GetColor();
        if (Enabled)
        {
          this.OnChanged(EventArgs.Empty);
          this.RefreshIfNeeded();
        }
        return false;
      }

      if (i == 12)
      {
        // An unchanged color returns at once without any notifications.
        if (DelegateRemover.ToColor(o) == FillColor2)
          return true;
        if (Enabled)
          this.OnRendered();
        FillColor2 = DelegateRemover.ToColor(o);
        if (Enabled)
        {
          this.OnChanged(EventArgs.Empty);
          this.RefreshIfNeeded();
        }
        return true;
      }

      return true;
    }

    public override object GetAttribute(int i)
    {
      if (i == 0)
        return txt;
      if (i == 1)
        return OpacityValue;
      if (i == 2)
        return defaultFont;

      if (i == 3)
      {
        // Slot 0 stays null while families fill 1..N; sorting puts null first, and slot 0 is then
        // replaced by the current font, e.g. {B, A} gives [fontName, A, B].
        string[] fonts = new string[Fonts.SystemFontFamilies.Count + 1];
        int n = 1;
        foreach (FontFamily ff in Fonts.SystemFontFamilies)
          fonts[n++] = ff.Source;

        List<string> sorted = new List<string>(fonts);
        sorted.Sort();
        n = 0;
        foreach (string s in sorted)
          fonts[n++] = s;

        // As a side effect, an uninstalled fontName is replaced here by a fixed fallback.
        if (!sorted.Contains(fontName))
          fontName = StringDecoder.DecodeString(1266591375);
        fonts[0] = fontName;
        return fonts;
      }

      if (i == 4)
        return fontSize;
      if (i == 5)
        return fetted;
      if (i == 6)
        return italic;

      if (i == 7)
      {
        // Entry 0 is the current alignment's localized label, followed by the three choices.
        string[] als = new string[4];
        als[0] = Localizer.ResourceLookup.Get(this.HAlignText());
        als[1] = Localizer.ResourceLookup.Get(StringDecoder.DecodeString3(1419167242));
        als[2] = Localizer.ResourceLookup.Get(StringDecoder.Decode(1825513491));
        als[3] = Localizer.ResourceLookup.Get(StringDecoder.DecodeString4(877434104));
        return als;
      }

      if (i == 8)
      {
        // Entry 0 is the current vertical alignment's label, followed by the four choices.
        string[] as1 = new string[5];
        as1[0] = Localizer.ResourceLookup.Get(this.VAlignText());
        as1[1] = Localizer.ResourceLookup.Get(StringDecoder.DecodeString4(877434111));
        as1[2] = Localizer.ResourceLookup.Get(StringDecoder.DecodeString(1266591385));
        as1[3] = Localizer.ResourceLookup.Get(StringDecoder.ResolveString3(1195819534));
        as1[4] = Localizer.ResourceLookup.Get(StringDecoder.ResolveString(1296866997));
        return as1;
      }

      if (i == 9)
        return Points[0].X;
      if (i == 10)
        return Points[0].Y;
      if (i == 11)
        return IsSelected;
      if (i == 12)
        return FillColor2;

      return null;
    }

    public override string GetLabel(int i)
    {
      switch (i)
      {
        case 0: return StringDecoder.DecryptString(65597297);
        case 1: return StringDecoder.DecodeString(1266591384);
        case 2: return StringDecoder.ResolveString2(2082973700);
        case 3: return StringDecoder.Decode(1825513502);
        case 4: return StringDecoder.ResolveString(1296866996);
        case 5: return StringDecoder.DecryptString(65597295);
        case 6: return StringDecoder.DecodeString(1266591383);
        case 7: return StringDecoder.ResolveString2(2082973815);
        case 8: return StringDecoder.Decode(1825513490);
        case 9: return StringDecoder.ResolveString(1296867003);
        case 10: return StringDecoder.DecryptString(65597310);
        case 11: return StringDecoder.DecodeString(1266591399);
        case 12: return StringDecoder.ResolveString2(2082973814);
        default: return StringDecoder.Decode(1825513560);
      }
    }

    /// <summary>
    /// Matches attribute indexes 0 through 12 used by GetAttribute, GetLabel and TryUpdate.
    /// </summary>
    public override int GetCount()
    {
      return 13;
    }

    public override bool HasFill()
    {
      return true;
    }

    /// <summary>
    /// Only index 0 has a family; it is found by exact Source match, and null is returned when the
    /// font is not installed.
    /// </summary>
    public override FontFamily GetFontFamily(int i)
    {
      if (i != 0)
        return null;
      foreach (FontFamily ff in Fonts.SystemFontFamilies)
        if (ff.Source == fontName)
          return ff;
      return null;
    }
    #endregion

    /// <summary>
    /// Returns the resource key for halign, looked up by GetAttribute(7) for entry 0.
    /// </summary>
    private string HAlignText()
    {
      switch (halign)
      {
        case HorizontalAlignment.Left:
          return StringDecoder.DecodeString3(1419167242);
        case HorizontalAlignment.Center:
          return StringDecoder.ResolveString3(1195819537);
        case HorizontalAlignment.Right:
          return StringDecoder.DecodeString2(673209589);
        default:
          return StringDecoder.DecodeString4(877434034);
      }
    }

    private string VAlignText()
    {
      switch (valign)
      {
        case VerticalAlignment.Top:
          return StringDecoder.ResolveString(1296867002);
        case VerticalAlignment.Center:
          return StringDecoder.DecryptString(65597311);
        case VerticalAlignment.Bottom:
          return StringDecoder.DecodeString(1266591398);
        case VerticalAlignment.Stretch:
          return StringDecoder.ResolveString2(2082973813);
        default:
          return StringDecoder.Decode(1825513560);
      }
    }

    /// <summary>
    /// Compares against localized labels; any unmatched text, including null, gives Left.
    /// </summary>
    private HorizontalAlignment ParseHAlign(string hali)
    {
      if (hali == Localizer.ResourceLookup.Get(StringDecoder.DecryptString(65597308)))
        return HorizontalAlignment.Left;
      if (hali == Localizer.ResourceLookup.Get(StringDecoder.ResolveString3(1195819537)))
        return HorizontalAlignment.Center;
      if (hali == Localizer.ResourceLookup.Get(StringDecoder.DecryptString(65597309)))
        return HorizontalAlignment.Right;
      return HorizontalAlignment.Left;
    }

    /// <summary>
    /// Any unmatched text gives Stretch, the same as the constructor default.
    /// </summary>
    private VerticalAlignment ParseVAlign(string vali)
    {
      if (vali == Localizer.ResourceLookup.Get(StringDecoder.DecodeString2(673209588)))
        return VerticalAlignment.Top;
      if (vali == Localizer.ResourceLookup.Get(StringDecoder.DecodeString(1266591385)))
        return VerticalAlignment.Center;
      if (vali == Localizer.ResourceLookup.Get(StringDecoder.DecodeString2(673209591)))
        return VerticalAlignment.Bottom;
      if (vali == Localizer.ResourceLookup.Get(StringDecoder.DecodeString(1266591397)))
        return VerticalAlignment.Stretch;
      return VerticalAlignment.Stretch;
    }

    /// <summary>
    /// Each record sets one field by key; null and unknown keys are ignored, and the point record
    /// is appended to Points rather than replacing it.
    /// </summary>
    protected override void ReadExtra(BinaryReader reader, string key, DrillDocument document)
    {
      if (key == null)
        return;

      if (key == StringDecoder.ResolveString(1296867001))
        Points.Add(PointSerializer.ReadPoint(reader));
      else if (key == StringDecoder.DecodeString(1266591388))
        fontName = reader.ReadString();
      else if (key == StringDecoder.Decode(1825513482))
        fontSize = reader.ReadDouble();
      else if (key == StringDecoder.DecryptString(65597213))
        italic = reader.ReadBoolean();
      else if (key == StringDecoder.ResolveString2(2082973741))
        fetted = reader.ReadBoolean();
      else if (key == StringDecoder.ResolveString(1296867000))
        txt = reader.ReadString();
      else if (key == StringDecoder.DecodeString(1266591478))
        OpacityValue = reader.ReadDouble();
      else if (key == StringDecoder.Decode(1825513489))
        defaultFont = reader.ReadBoolean();
      else if (key == StringDecoder.DecryptString(65597306))
        valign = (VerticalAlignment)reader.ReadInt32();
      else if (key == StringDecoder.ResolveString2(2082973812))
        halign = (HorizontalAlignment)reader.ReadInt32();
    }

    /// <summary>
    /// Writes ten keyed records; keys and value types must stay consistent with ReadExtra, and
    /// enums are stored as their int values.
    /// </summary>
    protected override void OnSave(BinaryWriter binaryw)
    {
      PointSerializer.WritePoint(binaryw, StringDecoder.Decode(1825513488), Points.FirstPoint());
      PointSerializer.WriteString(binaryw, StringDecoder.DecryptString(65597307), fontName);
      PointSerializer.WriteDouble(binaryw, StringDecoder.DecodeString4(877434110), fontSize);
      PointSerializer.WriteBool(binaryw, StringDecoder.ResolveString(1296867007), italic);
      PointSerializer.WriteBool(binaryw, StringDecoder.DecodeString2(673209590), fetted);
      PointSerializer.WriteString(binaryw, StringDecoder.Decode(1825513483), txt);
      PointSerializer.WriteDouble(binaryw, StringDecoder.ResolveString3(1195819536), OpacityValue);
      PointSerializer.WriteBool(binaryw, StringDecoder.ResolveString2(2082973803), defaultFont);
      PointSerializer.WriteInt(binaryw, StringDecoder.DecodeString3(1419167237), (int)valign);
      PointSerializer.WriteInt(binaryw, StringDecoder.DecodeString(1266591396), (int)halign);
    }

    /// <summary>
    /// The new angle comes from transforming the anchor and a point 10 units along the text
    /// direction, then measuring their angle; this always returns true.
    /// </summary>
    protected override bool CanTransform(Matrix3D matrix)
    {
      Point3D start = PointMath.At(Points.FirstPoint());
      Point3D direction = PointMath.At(Points.FirstPoint(), -OpacityValue, 10d);
      start = matrix.Transform(start);
      direction = matrix.Transform(direction);

      OpacityValue = -PointMath.Angle(start, direction);
      while (OpacityValue < 0d)
        OpacityValue = 360d + OpacityValue;
      while (OpacityValue >= 360d)
        OpacityValue -= 360d;

      ClipRect = Rect.Empty;
      // The font is scaled by M22 only when IsPlainScale accepts the matrix.
      if (this.IsPlainScale(matrix))
        fontSize *= matrix.M22;
      return true;
    }

    /// <summary>
    /// Returns false at the first failed check; among the directly readable ones, M32, M34 and the
    /// offsets must be 0 and M33 must be 1.
    /// </summary>
    private bool IsPlainScale(Matrix3D matrix)
    {
      if (EntryEditorWindow.GetMatrixComponent(ref matrix, 442, 486) == 0d && EnumCache.GetMatrixValue(ref matrix, 564, 522) == 0d)
        return false;
      if (OptionsDialog.SelectMatrixValue(ref matrix, 312, 309) != 1d)
        return false;
      if (PointXComparer.ReadMatrixM12(ref matrix, 1001, 1010) != 0d)
        return false;
      if (ElementEntry.SelectMatrixValue(ref matrix, 475, 425) != 0d)
        return false;
      if (ElementEntry.SelectMatrixValue(ref matrix, 134, 245) != 0d)
        return false;
      if (ElementEntry.SelectMatrixValue(ref matrix, 662, 738) != 0d)
        return false;
      if (ElementEntry.SelectMatrixValue(ref matrix, 141, 248) != 0d)
        return false;
      if (ModelView.GetOffsetZ(ref matrix, 314, 275) != 0d)
        return false;
      if (EntryEditorWindow.GetMatrixComponent(ref matrix, 209, 140) != 0d)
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

    /// <summary>
    /// The copy's angle is negated without normalizing, e.g. 30 becomes -30, before Invalidate.
    /// </summary>
    public override Shape2 Duplicate(Line2 line, bool flag)
    {
      TextShape to = (TextShape)base.Duplicate(line, flag);
      to.OpacityValue = -to.OpacityValue;
      to.Invalidate();
      return to;
    }

    protected override void DrawFallback(XGraphics gfx, double pixel, TORVITRO.GraphicsUnit gu, double display_hoehe, Rect EckenClient)
    {
      Graphics = gfx;
      // Nothing is drawn when Bounds neither lies inside nor touches the client rectangle.
      if (!EckenClient.Contains(Bounds) && !EckenClient.IntersectsWith(Bounds))
        return;
      if (txt == null)
        return;

      // The brush keeps FillColor2's alpha as well as its RGB.
      XBrush brush = new XSolidBrush(XColor.FromArgb(FillColor2.A, FillColor2.R, FillColor2.G, FillColor2.B));
      XPoint p = this.ToPagePoint(Points[0], gu, display_hoehe);

      XFont xf = null;
      if (defaultFont)
        xf = this.CreateFont(ScaleFactor);
      else
      {
        XFontStyleEx fontStyle = XFontStyleEx.Regular;
        if (fetted)
          fontStyle |= XFontStyleEx.Bold;
        if (italic)
          fontStyle |= XFontStyleEx.Italic;
        // The explicit font size goes through unit conversion helpers; fetted and italic add Bold
        // and Italic styles.
        xf = new XFont(fontName, (double)DirectoryHelper.ToPoints(GridColumnHelper.ToUnit(fontSize, 671, 727), 996, 934), fontStyle);
      }

      XSize size = gfx.MeasureString(txt, xf);
      // Save and Restore bracket the translate and rotate, so later drawing on gfx is unaffected.
      gfx.Save();
      gfx.TranslateTransform(p.X, p.Y);
      gfx.RotateTransform(-OpacityValue);

      if (halign == HorizontalAlignment.Center)
        gfx.TranslateTransform(-size.Width / 2d, 0d);
      if (halign == HorizontalAlignment.Right)
        gfx.TranslateTransform(-size.Width, 0d);

      if (valign == VerticalAlignment.Center)
        gfx.TranslateTransform(0d, -size.Height / 2d);
      if (valign == VerticalAlignment.Top)
        gfx.TranslateTransform(0d, -size.Height);

      string[] lines = txt.Split(new string[] { StringDecoder.ResolveString3(1195819597) }, StringSplitOptions.None);
      // Example: size.Height 30 with 3 lines starts y at 20; the lines draw at -20, -10 and 0 for
      // Stretch, or at 10, 20 and 30 plus descent otherwise.
      double y = size.Height - size.Height / lines.Length;
      for (int i = 0; i < lines.Length; i++)
      {
        if (valign == VerticalAlignment.Stretch)
          gfx.DrawString(lines[i], xf, brush, 0d, -y);
        else
        {
          // Descent scaled to the font size, e.g. size 12, descent 200, 1000 units per em gives
          // 2.4.
          double descent = xf.Size * xf.Metrics.Descent / xf.Metrics.UnitsPerEm;
          gfx.DrawString(lines[i], xf, brush, 0d, -y + size.Height + descent);
        }
        y -= size.Height / lines.Length;
      }

      gfx.Restore();
    }

    /// <summary>
    /// Annotation output in PDF is the same text drawing as DrawFallback.
    /// </summary>
    protected override void DrawAnnotations(XGraphics gfx, double pixel, TORVITRO.GraphicsUnit gu, double display_hoehe, Rect EckenClient)
    {
      this.DrawFallback(gfx, pixel, gu, display_hoehe, EckenClient);
    }
  }
}
