/*
 * Holds a drawing sheet's page settings (paper format, orientation, margins, frame color and zoom)
 * and draws a rectangle frame for them in a scene. Choosing a page type fills in width and height
 * from a millimetre lookup, while entering a width or height directly switches the type to Custom.
 * An index-based slot interface (slots 0–7) reads, writes and labels these values, and the
 * IFontProvider members at the end forward to it. Assigning a different Source rebuilds the frame
 * from the current margins and oriented size; slot edits, CopyFrom and ReadFrom only change fields
 * until RefreshVisual runs. ReadFrom and WriteTo persist the fields as keyed values.
 */
namespace Geometry
{
    using PririTra;
    using TORVITRO.Motion;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// 图纸类型
    /// <para>存储图纸的相关信息。</para>
    /// </summary>
    public partial class PrintSettings : ItemNode
    {
        /// <summary>
        /// Key-to-slot table for ReadFrom. It is static, so all instances share it; it stays null
        /// until the first ReadFrom builds it, and then maps nine keys to field numbers 0–8.
        /// </summary>
        private static Dictionary<string, int> fieldKeys;

        /// <summary>
        /// Sheet name: persisted and copied by Duplicate, but CopyFrom leaves it alone and no
        /// indexed slot exposes it.
        /// </summary>
        private string name;
        /// <summary>
        /// Selected paper format. ApplyPageSize turns it into paperWidth and paperHeight; it
        /// becomes Custom when slot 4 or 5 stores a new size or when slot 0 receives the custom
        /// label.
        /// </summary>
        private PrintPageType pageType;
        /// <summary>
        /// Decides whether OrientedWidth and OrientedHeight report the stored sizes as they are or
        /// swapped.
        /// </summary>
        private PrintPageOrientation orientation;
        /// <summary>
        /// Left margin. Together with marginY it is the frame origin (marginX, marginY, 0) in
        /// UpdateFrame.
        /// </summary>
        private double marginX;
        private double marginY;
        /// <summary>
        /// Unrotated sheet size in millimetres. Every ApplyPageSize case stores the shorter side
        /// here, but slots 4 and 5 and ReadFrom can set either value freely.
        /// </summary>
        private double paperWidth;
        private double paperHeight;
        /// <summary>
        /// Tint applied each time UpdateFrame builds the frame; changing it does not retint a frame
        /// that already exists.
        /// </summary>
        private Color frameColor;
        /// <summary>
        /// Frame shape in the source scene; null when there is no source or after ReleaseVisual.
        /// </summary>
        private RectangleShape frame;
        private GeometryManager source;
        /// <summary>
        /// Starts at 1.0. Slot 7 stores only the absolute value of a non-zero input, and ReadFrom
        /// takes the stored value as it is; UpdateFrame doesn't use it.
        /// </summary>
        private double zoom;

        /// <summary>
        /// 获取或设置图幅的名称。
        /// </summary>
        public string PaperName
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// 图幅左边距。
        /// </summary>
        public double Margin
        {
            // Left margin only; the top margin is exposed as Localizer.
            get
            {
                return this.marginX;
            }
        }

        /// <summary>
        /// 图幅上边距。
        /// </summary>
        public double Localizer
        {
            // Top margin (marginY), the y part of the frame origin.
            get
            {
                return this.marginY;
            }
        }

        /// <summary>
        /// 得到图纸打印区域长度（毫米）。
        /// </summary>
        public double OrientedWidth
        {
            get
            {
                // Horizontal returns the stored sizes unchanged, so A4 horizontal is 210 wide by
                // 297 high, while A4 vertical gives 297 by 210.
                if (this.orientation == PrintPageOrientation.Horizontal)
                {
                    return this.paperWidth;
                }
                return this.paperHeight;
            }
        }

        /// <summary>
        /// 得到图纸打印区域高度（毫米）。
        /// </summary>
        public double OrientedHeight
        {
            get
            {
                // Mirror of OrientedWidth: horizontal A4 returns 297 and vertical A4 returns 210.
                if (this.orientation == PrintPageOrientation.Horizontal)
                {
                    return this.paperHeight;
                }
                return this.paperWidth;
            }
        }

        /// <summary>
        /// 图纸纵横方向。
        /// </summary>
        public PrintPageOrientation Orientation
        {
            get
            {
                return this.orientation;
            }
        }

        /// <summary>
        /// 设置图幅所在的场景。
        /// </summary>
        public GeometryManager Source
        {
            set
            {
                // Because references are compared, assigning the same scene again doesn't rebuild
                // the frame; use RefreshVisual for that. Assigning null makes UpdateFrame release
                // the current frame.
                if (!object.ReferenceEquals(this.source, value))
                {
                    this.source = value;
                    this.UpdateFrame();
                }
            }
        }

        /// <summary>
        /// 纸张宽度（毫米）。
        /// </summary>
        public double PaperWidth
        {
            // Unrotated width; the frame is drawn with OrientedWidth instead.
            get
            {
                return this.paperWidth;
            }
        }

        /// <summary>
        /// 纸张高度（毫米）。
        /// </summary>
        public double PaperHeight
        {
            get
            {
                return this.paperHeight;
            }
        }

        /// <summary>
        /// 缩放比例。
        /// </summary>
        public double Zoom
        {
            get
            {
                return this.zoom;
            }
        }

        public PrintSettings()
        {
            // pageType is set before ApplyPageSize, so a new instance gets 210 × 297. The margins
            // keep their 0.0 default, and there is no source or frame yet.
            this.orientation = PrintPageOrientation.Horizontal;
            this.pageType = PrintPageType.A4;
            this.ApplyPageSize();
            this.frameColor = ValueChangedEventArgs.MapColor(850, 817);
            this.zoom = 1.0;
        }

        /// <summary>
        /// The constructor first applies the A4 defaults, and then every stored value is
        /// overwritten from this instance. Source and frame are not copied, so the copy draws
        /// nothing until it is given a Source.
        /// </summary>
        public PrintSettings Duplicate()
        {
            PrintSettings copy = new PrintSettings();
            copy.name = this.name;
            copy.orientation = this.orientation;
            copy.pageType = this.pageType;
            copy.marginX = this.marginX;
            copy.marginY = this.marginY;
            copy.paperWidth = this.paperWidth;
            copy.paperHeight = this.paperHeight;
            copy.frameColor = this.frameColor;
            copy.zoom = this.zoom;
            return copy;
        }

        /// <summary>
        /// Copies the page values but keeps this instance's name, source and existing frame. The
        /// frame isn't rebuilt, so call RefreshVisual to show the new values. A null other throws
        /// NullReferenceException on the first access.
        /// </summary>
        public void CopyFrom(PrintSettings other)
        {
            this.orientation = other.orientation;
            this.pageType = other.pageType;
            this.marginX = other.marginX;
            this.marginY = other.marginY;
            this.paperWidth = other.paperWidth;
            this.paperHeight = other.paperHeight;
            this.frameColor = other.frameColor;
            this.zoom = other.zoom;
        }

        public void ReleaseVisual()
        {
            // The field is nulled before Dispose runs, so later calls never reach the disposed
            // shape, even if Dispose throws. With no frame this does nothing, which makes repeated
            // calls harmless.
            if (this.frame != null)
            {
                RectangleShape oldFrame = this.frame;
                this.frame = null;
                oldFrame.Dispose();
            }
        }

        /// <summary>
        /// 按图纸格式设置纸张大小。
        /// </summary>
        private void ApplyPageSize()
        {
            // Sizes are in millimetres. Custom, and any type without a case, leaves the current
            // width and height as they are, which is how a custom size survives a type change to
            // Custom.
            switch (this.pageType)
            {
                // In the A, B, C, D and E series, each next size's height equals the previous
                // size's width. For example, A3 is 297 × 420 and A4 is 210 × 297.
                case PrintPageType.A0:
                    this.paperWidth = 841.0;
                    this.paperHeight = 1189.0;
                    break;

                case PrintPageType.A1:
                    this.paperWidth = 594.0;
                    this.paperHeight = 841.0;
                    break;

                case PrintPageType.A2:
                    this.paperWidth = 420.0;
                    this.paperHeight = 594.0;
                    break;

                case PrintPageType.A3:
                    this.paperWidth = 297.0;
                    this.paperHeight = 420.0;
                    break;

                case PrintPageType.A4:
                    this.paperWidth = 210.0;
                    this.paperHeight = 297.0;
                    break;

                case PrintPageType.A5:
                    this.paperWidth = 148.0;
                    this.paperHeight = 210.0;
                    break;

                case PrintPageType.A6:
                    this.paperWidth = 105.0;
                    this.paperHeight = 148.0;
                    break;

                case PrintPageType.A7:
                    this.paperWidth = 74.0;
                    this.paperHeight = 105.0;
                    break;

                case PrintPageType.A8:
                    this.paperWidth = 52.0;
                    this.paperHeight = 74.0;
                    break;

                case PrintPageType.A9:
                    this.paperWidth = 37.0;
                    this.paperHeight = 52.0;
                    break;

                case PrintPageType.A10:
                    this.paperWidth = 26.0;
                    this.paperHeight = 37.0;
                    break;

                case PrintPageType.B0:
                    this.paperWidth = 1000.0;
                    this.paperHeight = 1414.0;
                    break;

                case PrintPageType.B1:
                    this.paperWidth = 707.0;
                    this.paperHeight = 1000.0;
                    break;

                case PrintPageType.B2:
                    this.paperWidth = 500.0;
                    this.paperHeight = 707.0;
                    break;

                case PrintPageType.B3:
                    this.paperWidth = 353.0;
                    this.paperHeight = 500.0;
                    break;

                case PrintPageType.B4:
                    this.paperWidth = 250.0;
                    this.paperHeight = 353.0;
                    break;

                case PrintPageType.B5:
                    this.paperWidth = 176.0;
                    this.paperHeight = 250.0;
                    break;

                case PrintPageType.B6:
                    this.paperWidth = 125.0;
                    this.paperHeight = 176.0;
                    break;

                case PrintPageType.B7:
                    this.paperWidth = 88.0;
                    this.paperHeight = 125.0;
                    break;

                case PrintPageType.B8:
                    this.paperWidth = 62.0;
                    this.paperHeight = 88.0;
                    break;

                case PrintPageType.B9:
                    this.paperWidth = 44.0;
                    this.paperHeight = 62.0;
                    break;

                case PrintPageType.B10:
                    this.paperWidth = 31.0;
                    this.paperHeight = 44.0;
                    break;

                case PrintPageType.C0:
                    this.paperWidth = 917.0;
                    this.paperHeight = 1297.0;
                    break;

                case PrintPageType.C1:
                    this.paperWidth = 648.0;
                    this.paperHeight = 917.0;
                    break;

                case PrintPageType.C2:
                    this.paperWidth = 458.0;
                    this.paperHeight = 648.0;
                    break;

                case PrintPageType.C3:
                    this.paperWidth = 324.0;
                    this.paperHeight = 458.0;
                    break;

                case PrintPageType.C4:
                    this.paperWidth = 229.0;
                    this.paperHeight = 324.0;
                    break;

                case PrintPageType.C5:
                    this.paperWidth = 162.0;
                    this.paperHeight = 229.0;
                    break;

                case PrintPageType.C6:
                    this.paperWidth = 114.0;
                    this.paperHeight = 162.0;
                    break;

                case PrintPageType.C7:
                    this.paperWidth = 81.0;
                    this.paperHeight = 114.0;
                    break;

                case PrintPageType.C8:
                    this.paperWidth = 57.0;
                    this.paperHeight = 81.0;
                    break;

                case PrintPageType.C9:
                    this.paperWidth = 40.0;
                    this.paperHeight = 57.0;
                    break;

                case PrintPageType.C10:
                    this.paperWidth = 28.0;
                    this.paperHeight = 40.0;
                    break;

                case PrintPageType.D1:
                    this.paperWidth = 545.0;
                    this.paperHeight = 779.0;
                    break;

                case PrintPageType.D2:
                    this.paperWidth = 385.0;
                    this.paperHeight = 545.0;
                    break;

                case PrintPageType.D3:
                    this.paperWidth = 272.0;
                    this.paperHeight = 385.0;
                    break;

                case PrintPageType.D4:
                    this.paperWidth = 192.0;
                    this.paperHeight = 272.0;
                    break;

                case PrintPageType.D5:
                    this.paperWidth = 136.0;
                    this.paperHeight = 192.0;
                    break;

                case PrintPageType.D6:
                    this.paperWidth = 96.0;
                    this.paperHeight = 136.0;
                    break;

                case PrintPageType.D7:
                    this.paperWidth = 68.0;
                    this.paperHeight = 96.0;
                    break;

                case PrintPageType.E3:
                    this.paperWidth = 400.0;
                    this.paperHeight = 560.0;
                    break;

                case PrintPageType.E4:
                    this.paperWidth = 280.0;
                    this.paperHeight = 400.0;
                    break;

                case PrintPageType.E5:
                    this.paperWidth = 200.0;
                    this.paperHeight = 280.0;
                    break;

                case PrintPageType.E6:
                    this.paperWidth = 140.0;
                    this.paperHeight = 200.0;
                    break;

                case PrintPageType.Cloche:
                    this.paperWidth = 300.0;
                    this.paperHeight = 400.0;
                    break;

                case PrintPageType.Écolier:
                    this.paperWidth = 310.0;
                    this.paperHeight = 400.0;
                    break;

                case PrintPageType.Tellière:
                    this.paperWidth = 340.0;
                    this.paperHeight = 440.0;
                    break;

                case PrintPageType.CouronneÉcriture:
                    this.paperWidth = 360.0;
                    this.paperHeight = 460.0;
                    break;

                case PrintPageType.CouronneÉdition:
                    this.paperWidth = 370.0;
                    this.paperHeight = 470.0;
                    break;

                case PrintPageType.Roberto:
                    this.paperWidth = 390.0;
                    this.paperHeight = 500.0;
                    break;

                case PrintPageType.Écu:
                    this.paperWidth = 400.0;
                    this.paperHeight = 520.0;
                    break;

                case PrintPageType.Coquille:
                    this.paperWidth = 440.0;
                    this.paperHeight = 560.0;
                    break;

                case PrintPageType.Carré:
                    this.paperWidth = 450.0;
                    this.paperHeight = 560.0;
                    break;

                case PrintPageType.Cavalier:
                    this.paperWidth = 460.0;
                    this.paperHeight = 620.0;
                    break;

                case PrintPageType.DemiRaisin:
                    this.paperWidth = 325.0;
                    this.paperHeight = 500.0;
                    break;

                case PrintPageType.Raisin:
                    this.paperWidth = 500.0;
                    this.paperHeight = 650.0;
                    break;

                case PrintPageType.DoubleRaisin:
                    this.paperWidth = 650.0;
                    this.paperHeight = 1000.0;
                    break;

                case PrintPageType.Jésus:
                    this.paperWidth = 560.0;
                    this.paperHeight = 760.0;
                    break;

                case PrintPageType.Soleil:
                    this.paperWidth = 600.0;
                    this.paperHeight = 800.0;
                    break;

                // Same size as Soleil.
                case PrintPageType.LeColombierAffiche:
                    this.paperWidth = 600.0;
                    this.paperHeight = 800.0;
                    break;

                case PrintPageType.ColombierCommercial:
                    this.paperWidth = 630.0;
                    this.paperHeight = 900.0;
                    break;

                case PrintPageType.PetitAigle:
                    this.paperWidth = 700.0;
                    this.paperHeight = 940.0;
                    break;

                case PrintPageType.GrandAigle:
                    this.paperWidth = 750.0;
                    this.paperHeight = 1060.0;
                    break;

                case PrintPageType.GrandMonde:
                    this.paperWidth = 900.0;
                    this.paperHeight = 1260.0;
                    break;

                case PrintPageType.Univers:
                    this.paperWidth = 1000.0;
                    this.paperHeight = 1300.0;
                    break;

                // From here both sides are inch sizes times 25.4, assigned height first; the order
                // has no effect because both are always set. Quarto is 8 × 10 in, which gives
                // 203.2 × 254.
                case PrintPageType.Quarto:
                    this.paperHeight = 254.0;
                    this.paperWidth = 203.2;
                    break;

                case PrintPageType.Foolscap:
                    this.paperHeight = 330.2;
                    this.paperWidth = 203.2;
                    break;

                // 7.25 × 10.5 in; 7.25 × 25.4 is stored as the nearest double, 184.14999999999998.
                case PrintPageType.Executive:
                    this.paperHeight = 266.7;
                    this.paperWidth = 184.14999999999998;
                    break;

                case PrintPageType.GovernmentLetter:
                    this.paperHeight = 266.7;
                    this.paperWidth = 203.2;
                    break;

                // 8.5 × 11 in gives 215.9 × 279.4, with the width held as 215.89999999999998.
                case PrintPageType.Letter:
                    this.paperHeight = 279.4;
                    this.paperWidth = 215.89999999999998;
                    break;

                case PrintPageType.Legal:
                    this.paperHeight = 355.59999999999997;
                    this.paperWidth = 215.89999999999998;
                    break;

                case PrintPageType.Ledger:
                    this.paperHeight = 431.79999999999995;
                    this.paperWidth = 279.4;
                    break;

                case PrintPageType.Post:
                    this.paperHeight = 488.95;
                    this.paperWidth = 393.7;
                    break;

                case PrintPageType.Crown:
                    this.paperHeight = 508.0;
                    this.paperWidth = 381.0;
                    break;

                case PrintPageType.LargePost:
                    this.paperHeight = 533.4;
                    this.paperWidth = 419.09999999999997;
                    break;

                case PrintPageType.Demy:
                    this.paperHeight = 571.5;
                    this.paperWidth = 444.5;
                    break;

                case PrintPageType.Medium:
                    this.paperHeight = 584.1999999999999;
                    this.paperWidth = 457.2;
                    break;

                case PrintPageType.Royal:
                    this.paperHeight = 635.0;
                    this.paperWidth = 508.0;
                    break;

                case PrintPageType.Elephant:
                    this.paperHeight = 711.1999999999999;
                    this.paperWidth = 584.1999999999999;
                    break;

                case PrintPageType.DoubleDemy:
                    this.paperHeight = 889.0;
                    this.paperWidth = 596.9;
                    break;

                case PrintPageType.QuadDemy:
                    this.paperHeight = 1143.0;
                    this.paperWidth = 889.0;
                    break;

                // 5.5 × 8.5 in gives 139.7 × 215.9.
                case PrintPageType.STMT:
                    this.paperHeight = 215.89999999999998;
                    this.paperWidth = 139.7;
                    break;

                // A matches Letter and B matches Ledger. Each next letter takes the previous
                // height as its width and doubles the previous width for its height, so B (279.4 ×
                // 431.8) becomes C (431.8 × 558.8).
                case PrintPageType.A:
                    this.paperHeight = 279.4;
                    this.paperWidth = 215.89999999999998;
                    break;

                case PrintPageType.B:
                    this.paperHeight = 431.79999999999995;
                    this.paperWidth = 279.4;
                    break;

                case PrintPageType.C:
                    this.paperHeight = 558.8;
                    this.paperWidth = 431.79999999999995;
                    break;

                case PrintPageType.D:
                    this.paperHeight = 863.5999999999999;
                    this.paperWidth = 558.8;
                    break;

                case PrintPageType.E:
                    this.paperHeight = 1117.6;
                    this.paperWidth = 863.5999999999999;
                    break;
            }
        }

        /// <summary>
        /// Returns a new empty array on every call. It is virtual so a subclass can supply indices,
        /// and IFontProvider.GetIndexList reaches it.
        /// </summary>
        public virtual int[] GetSkippedIndices()
        {
            return new int[0];
        }

        /// <summary>
        /// Also empty unless overridden; IFontProvider.FormatHelper returns it.
        /// </summary>
        public virtual int[] GetDefaultIndices()
        {
            return new int[0];
        }

        /// <summary>
        /// 属性发生变化后的处理函数。
        /// </summary>
        public bool TrySetValue(int index, object value)
        {
            // Writes slot index (0–7, the same numbering as GetPropertyValue) from value. Slot 0
            // always returns false, and slots 4 and 5 return false only when they store a new
            // size; every other case, including an unknown index, returns true. Nothing here
            // rebuilds the frame.
            switch (index)
            {
                case 0:
                    // Slot 0 expects an array whose first element is the chosen name, like the
                    // list GetPropertyValue(0) builds. A non-array value throws
                    // InvalidCastException.
                    string typeName = (string)((Array)value).GetValue(0);
                    // The translated custom label is built by the same call GetPropertyValue uses
                    // for Custom. Choosing it keeps the current width and height and only marks
                    // the type Custom.
                    if (typeName == global::Geometry.Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597210)))
                    {
                        this.pageType = PrintPageType.Custom;
                    }
                    else
                    {
                        try
                        {
                            // A name that doesn't parse throws, and the empty catch then leaves
                            // both type and sizes unchanged. ApplyPageSize runs only after a
                            // successful parse.
                            this.pageType = (PrintPageType)Enum.Parse(typeof(PrintPageType), typeName);
                            this.ApplyPageSize();
                        }
                        catch
                        {
                        }
                    }
                    return false;

                case 1:
                    string orientationName = (string)((Array)value).GetValue(0);
                    // Any string other than this translated horizontal label, whether the vertical
                    // option or an unknown text, selects Vertical.
                    if (orientationName == global::Geometry.Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597211) + MotionScript.FormatName(PrintPageOrientation.Horizontal.ToString(), 283, 298)))
                    {
                        this.orientation = PrintPageOrientation.Horizontal;
                    }
                    else
                    {
                        this.orientation = PrintPageOrientation.Vertical;
                    }
                    return true;

                case 2:
                    // Margins take the converted number as it is, with 0.0 passed as the fallback,
                    // and only move the frame origin on the next UpdateFrame.
                    this.marginX = NumberParser.ToDouble(value, 0.0);
                    return true;

                case 3:
                    this.marginY = NumberParser.ToDouble(value, 0.0);
                    return true;

                case 4:
                    // The sign is dropped, and a zero result or an unchanged width falls through
                    // to return true. For example, entering -300 while the width is 210 stores
                    // 300, marks the type Custom and returns false.
                    double width = Math.Abs(NumberParser.ToDouble(value, 0.0));
                    if (width != this.paperWidth && width > 0.0)
                    {
                        this.paperWidth = width;
                        this.pageType = PrintPageType.Custom;
                        return false;
                    }
                    return true;

                case 5:
                    // Same rule as slot 4: the height is stored only when the absolute value is
                    // non-zero and new.
                    double height = Math.Abs(NumberParser.ToDouble(value, 0.0));
                    if (height != this.paperHeight && height > 0.0)
                    {
                        this.paperHeight = height;
                        this.pageType = PrintPageType.Custom;
                        return false;
                    }
                    return true;

                case 6:
                    this.frameColor = DelegateRemover.ToColor(value);
                    return true;

                case 7:
                    // Only a non-zero input changes zoom, and its absolute value is stored: -2
                    // gives 2, and 0 keeps the previous zoom.
                    if (Math.Abs(NumberParser.ToDouble(value, 0.0)) > 0.0)
                    {
                        this.zoom = Math.Abs(NumberParser.ToDouble(value, 0.0));
                    }
                    return true;

                default:
                    return true;
            }
        }

        /// <summary>
        /// 获取属性值。
        /// </summary>
        public object GetPropertyValue(int index)
        {
            // Slots 0 and 1 return string arrays whose item 0 is the current choice and whose
            // remaining items are the options. Slots 2–7 return the raw fields, and any other
            // index returns null.
            switch (index)
            {
                case 0:
                    string[] typeNames = Enum.GetNames(typeof(PrintPageType));
                    // The array has one more item than the enum has names. Item 0 is the current
                    // type and item 1 is a translated label. With N names, i runs from 1 to N-1
                    // and fills items 2 to N, so the enum's first name is not in the list.
                    string[] typeItems = new string[typeNames.Length + 1];
                    for (int i = 1; i < typeNames.Length; i++)
                    {
                        typeItems[i + 1] = typeNames[i];
                    }
                    typeItems[0] = this.pageType.ToString();
                    if (this.pageType == PrintPageType.Custom)
                    {
                        typeItems[0] = global::Geometry.Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597210));
                    }
                    typeItems[1] = global::Geometry.Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513485));
                    return typeItems;

                case 1:
                    string[] orientationItems = new string[3];
                    // Item 0 shows the current orientation, and items 1 and 2 show the horizontal
                    // and vertical options. Each is a translated string made from a decoded prefix
                    // plus the formatted enum name.
                    orientationItems[0] = global::Geometry.Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819640) + MotionScript.FormatName(this.orientation.ToString(), 345, 360));
                    orientationItems[1] = global::Geometry.Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167328) + MotionScript.FormatName(PrintPageOrientation.Horizontal.ToString(), 739, 722));
                    orientationItems[2] = global::Geometry.Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513484) + MotionScript.FormatName(PrintPageOrientation.Vertical.ToString(), 663, 678));
                    return orientationItems;

                case 2:
                    return this.marginX;

                case 3:
                    return this.marginY;

                case 4:
                    return this.paperWidth;

                case 5:
                    return this.paperHeight;

                case 6:
                    return this.frameColor;

                case 7:
                    return this.zoom;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns one label string per slot 0–7 and a separate string for any other index. Unlike
        /// the option lists in GetPropertyValue, these are not passed through the translation call.
        /// </summary>
        public string GetPropertyName(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString5(1122166617);

                case 1:
                    return StringDecoder.DecodeString3(1419167331);

                case 2:
                    return StringDecoder.ResolveString3(1195819643);

                case 3:
                    return StringDecoder.DecodeString2(673209484);

                case 4:
                    return StringDecoder.DecodeString4(877434000);

                case 5:
                    return StringDecoder.DecodeString5(1122166618);

                case 6:
                    return StringDecoder.DecodeString3(1419167330);

                case 7:
                    return StringDecoder.ResolveString3(1195819642);

                default:
                    return StringDecoder.DecodeString2(673209530);
            }
        }

        /// <summary>
        /// Eight matches slots 0–7 in TrySetValue, GetPropertyValue and GetPropertyName; the sheet
        /// name is not a slot.
        /// </summary>
        public int GetFieldCount()
        {
            return 8;
        }

        /// <summary>
        /// Returns false on every call; IFontProvider.IsModified forwards here.
        /// </summary>
        public bool IsLocked()
        {
            return false;
        }

        /// <summary>
        /// Returns null for every index, so no slot supplies a font.
        /// </summary>
        public FontFamily GetFontFamily(int index)
        {
            return null;
        }

        /// <summary>
        /// 重建图幅边框。
        /// </summary>
        private void UpdateFrame()
        {
            // With no scene, any existing frame is released and nothing is drawn.
            if (this.source == null)
            {
                this.ReleaseVisual();
                return;
            }
            if (this.frame != null)
            {
                this.ReleaseVisual();
            }
            // A new shape is built on each call rather than updated, so the latest margins,
            // orientation, sizes and color all apply. For example, A4 vertical with margins 10 and
            // 5 gives a frame at (10, 5, 0) that is 297 wide and 210 high.
            this.frame = new RectangleShape(this.source);
            this.frame.SetTint(this.frameColor);
            this.frame.WriteOrigin(new Point3D(this.marginX, this.marginY, 0.0));
            this.frame.WriteWidth(this.OrientedWidth);
            this.frame.WriteHeight(this.OrientedHeight);
            // Close is called after every write. DetachVisual and Translate act only on a frame
            // whose GetIsClosed is true.
            this.frame.Close();
        }

        /// <summary>
        /// Rebuilds the frame on demand. TrySetValue, CopyFrom and ReadFrom only change fields, so
        /// call this after them to redraw.
        /// </summary>
        public void RefreshVisual()
        {
            this.UpdateFrame();
        }

        public void DetachVisual()
        {
            // Calls Measure only when a closed frame exists; otherwise nothing happens.
            // ClearDrawing forwards here.
            if (this.frame != null && this.frame.GetIsClosed())
            {
                this.frame.Measure();
            }
        }

        public void DisposeDrawing()
        {
            // Drops the frame but keeps source, so RefreshVisual can build the frame again.
            this.ReleaseVisual();
        }

        public void ClearDrawing()
        {
            this.DetachVisual();
        }

        public void Translate(double x, double y)
        {
            // Passes x and y to the frame's Resize only when a closed frame exists. The margins
            // stay unchanged, so the next UpdateFrame redraws at the stored margins.
            if (this.frame != null && this.frame.GetIsClosed())
            {
                this.frame.Resize(x, y);
            }
        }

        /// <summary>
        /// 读取图纸数据。
        /// </summary>
        public void ReadFrom(BinaryReader reader)
        {
            // Reads key strings until the end key and fills one field for each key found in the
            // table. Fields whose key never appears keep their current values. Sizes are used as
            // stored, without an ApplyPageSize call, and the frame isn't redrawn.
            string key = reader.ReadString();
            while (key != StringDecoder.DecodeString(1266591363))
            {
                if (key != null)
                {
                    // Built once, on the first read by any instance, and reused from then on.
                    if (fieldKeys == null)
                    {
                        Dictionary<string, int> keys = new Dictionary<string, int>(9);
                        keys.Add(StringDecoder.DecodeString(1266591365), 0);
                        keys.Add(StringDecoder.Decode(1825513483), 1);
                        keys.Add(StringDecoder.DecryptString(65597208), 2);
                        keys.Add(StringDecoder.ResolveString2(2082973710), 3);
                        keys.Add(StringDecoder.ResolveString(1296867030), 4);
                        keys.Add(StringDecoder.DecodeString(1266591364), 5);
                        keys.Add(StringDecoder.Decode(1825513482), 6);
                        keys.Add(StringDecoder.DecryptString(65597209), 7);
                        keys.Add(StringDecoder.ResolveString2(2082973709), 8);
                        fieldKeys = keys;
                    }
                    int field;
                    if (fieldKeys.TryGetValue(key, out field))
                    {
                        switch (field)
                        {
                            case 0:
                                this.name = reader.ReadString();
                                break;

                            case 1:
                                // Both enums are stored as their int values, matching the (int)
                                // casts in WriteTo.
                                this.pageType = (PrintPageType)reader.ReadInt32();
                                break;

                            case 2:
                                this.orientation = (PrintPageOrientation)reader.ReadInt32();
                                break;

                            case 3:
                                this.marginX = reader.ReadDouble();
                                break;

                            case 4:
                                this.marginY = reader.ReadDouble();
                                break;

                            case 5:
                                this.paperWidth = reader.ReadDouble();
                                break;

                            case 6:
                                this.paperHeight = reader.ReadDouble();
                                break;

                            case 7:
                                // Color decoding is left to PointSerializer.ReadColor, paired with
                                // WriteColor in WriteTo.
                                this.frameColor = PointSerializer.ReadColor(reader);
                                break;

                            case 8:
                                this.zoom = reader.ReadDouble();
                                break;
                        }
                    }
                }
                key = reader.ReadString();
            }
        }

        /// <summary>
        /// 写入图纸数据。
        /// </summary>
        public void WriteTo(BinaryWriter writer)
        {
            // Writes nine key and value pairs in a fixed order through PointSerializer, then a
            // bare string with no value as the last entry.
            PointSerializer.WriteString(writer, StringDecoder.DecodeString2(673209487), this.name);
            PointSerializer.WriteInt(writer, StringDecoder.Decode(1825513483), (int)this.pageType);
            PointSerializer.WriteInt(writer, StringDecoder.ResolveString3(1195819645), (int)this.orientation);
            PointSerializer.WriteDouble(writer, StringDecoder.ResolveString2(2082973710), this.marginX);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString3(1419167357), this.marginY);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString(1266591364), this.paperWidth);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString5(1122166619), this.paperHeight);
            PointSerializer.WriteColor(writer, StringDecoder.DecryptString(65597209), this.frameColor);
            PointSerializer.WriteDouble(writer, StringDecoder.DecodeString4(877434007), this.zoom);
            writer.Write(StringDecoder.ResolveString(1296867029));
        }

        /// <summary>
        /// Returns only the G channel of the color passed by reference.
        /// </summary>
        internal static byte GetGreen(ref System.Drawing.Color color, int key1, int key2)
        {
            return color.G;
        }

        internal static void SetCharacterRanges(System.Drawing.StringFormat format, System.Drawing.CharacterRange[] ranges, int key1, int key2)
        {
            format.SetMeasurableCharacterRanges(ranges);
        }

        internal static void SetHeader(System.Windows.Controls.HeaderedContentControl control, object header, int key1, int key2)
        {
            control.Header = header;
        }

        /// <summary>
        /// Returns only the Z coordinate of the point passed by reference.
        /// </summary>
        internal static double GetPointZ(ref Point3D point, int key1, int key2) {
            return point.Z;
        }

        // The property-source slots, filled by the page settings' own members.

        bool IFontProvider.SetValue(int index, object value) { return this.TrySetValue(index, value); }

        object IFontProvider.GetValue(int index) { return this.GetPropertyValue(index); }

        string IFontProvider.GetLabel(int index) { return this.GetPropertyName(index); }

        int IFontProvider.GetCount() { return this.GetFieldCount(); }

        /// <summary>
        /// Forwards IsLocked, so this always reports false.
        /// </summary>
        bool IFontProvider.IsModified() { return this.IsLocked(); }

        /// <summary>
        /// This and FormatHelper return the two virtual index arrays, which are empty unless a
        /// subclass overrides them.
        /// </summary>
        int[] IFontProvider.GetIndexList() { return this.GetSkippedIndices(); }

        int[] IFontProvider.FormatHelper() { return this.GetDefaultIndices(); }
    }
}
