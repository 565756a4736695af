/*
 * A bar-series 3D shape whose settings are read and written by numeric property index, over
 * indices 0 to 12, for an index-driven property editor. GetItem supplies values and option lists,
 * GetLabel supplies untranslated label keys, and SetPropertyValue validates input, stores it and,
 * for geometry-affecting changes, raises boundsChanged or isDirty and calls ResetLayout. Changing
 * the fill mode to Solid discards the existing hatch meshes and grid meshers and rebuilds the
 * surfaces. Disposal and ClearSections release the hatch meshes and grid meshers this shape holds
 * before passing control to the Shape3D base.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Bar3DSeries : Shape3D
    {
        private bool needsRedraw;
        private bool layoutChanged;
        private double spacing;

        private List<DrawingItem> children;

        private List<ShapeGroup2> surfaces;

        private List<FaceGroup> contours;

        /// <summary>
        /// Grid meshers created for this series; each must have CommitPatches called before the
        /// list is cleared, and each is re-pointed when the scene changes.
        /// </summary>
        private List<GridMesher> segments;

        private List<List<List<Contour>>> chunkGroups;

        private List<Contour> contourPoints;

        /// <summary>
        /// Current fill style; Hidden turns off CanRender, IsActive and IsFinal, and switching to
        /// Solid triggers a surface rebuild.
        /// </summary>
        private FillStyle mode;

        /// <summary>
        /// Only the Z component is edited, through property 6.
        /// </summary>
        private Point3D origin;

        private Rect3D bounds;

        private Color color;

        /// <summary>
        /// Set through property 4, which rejects values that are zero or below, and returned by
        /// GetMaxValue.
        /// </summary>
        private double opacity;

        private double scale;

        private double lineWidth;

        /// <summary>
        /// Bar height from property 5; accepted only when above zero.
        /// </summary>
        private double height;

        private double depth;

        private bool enabled;

        private MillCutter clipSettings;

        private LinkedList<Edge2>[][] grid;

        /// <summary>
        /// Raised whenever a setting changes the geometry's extent, so the bounds are recomputed on
        /// the next layout pass.
        /// </summary>
        private bool boundsChanged;

        private bool isBusy;

        private List<long> elementIds;

        private VertexBufferManager context;

        private bool isCancelled;

        private bool isInitialized;

        private double offset;

        private int columnCount;

        private int rowCount;

        private double angle;

        /// <summary>
        /// Raised by changes that need a redraw; property 8 and property 10 changes leave it
        /// untouched.
        /// </summary>
        private bool isDirty;

        /// <summary>
        /// Property 3 value; unlike the other numeric settings it accepts zero and rejects only
        /// negatives.
        /// </summary>
        private double SubdivideSegment;

        /// <summary>
        /// Returned by GetDepth after ComputeBounds has run.
        /// </summary>
        private double ratio;

        /// <summary>
        /// Selection for property 8; the Custom value makes property 9 visible through
        /// GetExtendedOrder.
        /// </summary>
        private Alignment2 alignment;

        private double centerOffset;

        private double originZ;

        private bool isEraser;

        /// <summary>
        /// Mesh handles added to the scene; ClearSections removes each from the scene before
        /// emptying the list.
        /// </summary>
        private List<ResourceHandle> hatchLines;

        private bool collapsed;

        private double thickness;

        /// <summary>
        /// Selection for property 11; any unrecognised label sets it to Center.
        /// </summary>
        private Alignment alignment2;

        private BoundsMerger contourBuilder = new BoundsMerger();

        private BoundsMerger fillBuilder = new BoundsMerger();

        private bool focusable = true;

        private bool hidden = true;

        /// <summary>
        /// Sets the default state: an enabled, visible shape in Solid mode, with bounds and redraw
        /// flags raised so the first layout pass computes everything.
        /// </summary>
        public Bar3DSeries(VertexBufferManager scene) : base(scene)
        {
            segments = new List<GridMesher>();
            children = new List<DrawingItem>();
            surfaces = new List<ShapeGroup2>();
            hatchLines = new List<ResourceHandle>();
            context = scene;
            enabled = true;
            isInitialized = true;
            isVisible = true;
            model = OperationKind.Bar3D;
            boundsChanged = true;
            elementIds = null;
            offset = 0d;
            columnCount = 0;
            rowCount = 0;
            angle = 0d;
            isDirty = true;
            SubdivideSegment = 0d;
            depth = 0.5;
            mode = FillStyle.Solid;

            // The display name combines a translated label with the value from
            // Document2.NextInstanceId().
            name = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecryptString(1890623714)), StringDecoder.DecryptString(1890623723), Document2.NextInstanceId().ToString(), 827, 832);

            focusable = true;
            hidden = true;
        }

        /// <summary>
        /// Stores the cutter in clipSettings.
        /// </summary>
        public void SetHandler(MillCutter handler)
        {
            clipSettings = handler;
        }

        /// <summary>
        /// Stops tracking first, then releases hatch meshes and grid meshers, and only then
        /// disposes the base, so this class's resources go before the base's.
        /// </summary>
        public override void Dispose()
        {
            UntrackAll();
            ClearSections();
            base.Dispose();
        }

        /// <summary>
        /// Leaves both lists empty, so a second call removes nothing further at this level before
        /// passing to the base.
        /// </summary>
        public override void ClearSections()
        {
            foreach (ResourceHandle hatchLine in hatchLines)
            {
                scene.RemoveMesh(hatchLine);
            }
            hatchLines.Clear();
            foreach (GridMesher segment in segments)
            {
                segment.CommitPatches();
            }
            segments.Clear();
            base.ClearSections();
        }

        /// <summary>
        /// ComputeBounds runs first so the returned ratio reflects the current settings rather than
        /// a stale value; note that it returns ratio, not the depth field.
        /// </summary>
        public override double GetDepth()
        {
            ComputeBounds();
            return ratio;
        }

        public override double GetMaxValue()
        {
            return opacity;
        }

        public override VertexBufferManager GetScene()
        {
            return base.GetScene();
        }

        /// <summary>
        /// The base switches scenes first; each grid mesher is then re-tessellated against the new
        /// scene.
        /// </summary>
        public override void SetScene(VertexBufferManager newScene)
        {
            base.SetScene(newScene);
            foreach (GridMesher segment in segments)
            {
                segment.Tessellator(newScene);
            }
        }

        /// <summary>
        /// Produces a fresh series on the same scene with only constructor defaults; none of this
        /// instance's settings are carried over.
        /// </summary>
        protected override Shape3D Clone()
        {
            return new Bar3DSeries(scene);
        }

        /// <summary>
        /// True for every fill style except Hidden; IsActive and IsFinal below use the same test.
        /// </summary>
        public override bool CanRender()
        {
            if (mode != FillStyle.Hidden)
            {
                return true;
            }
            return false;
        }

        public override bool IsActive()
        {
            if (mode != FillStyle.Hidden)
            {
                return true;
            }
            return false;
        }

        public override bool IsFinal()
        {
            if (mode != FillStyle.Hidden)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hidden and Solid have their own labels; every other style, such as Wireframe, gets the
        /// default label.
        /// </summary>
        private string ModeName(FillStyle style)
        {
            switch (style)
            {
                case FillStyle.Hidden:
                    return Localizer.Creator.Translate(StringDecoder.DecryptString(1890623715));
                case FillStyle.Solid:
                    return Localizer.Creator.Translate(StringDecoder.Decrypt(957506126));
                default:
                    return Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660365));
            }
        }

        /// <summary>
        /// Text that matches neither the Hidden nor the Solid comparison is treated as Wireframe,
        /// so the method never fails on unknown input.
        /// </summary>
        private FillStyle ParseMode(string text)
        {
            if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660366)), 738, 656))
            {
                return FillStyle.Hidden;
            }
            if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998798)), 320, 306))
            {
                return FillStyle.Solid;
            }
            return FillStyle.Wireframe;
        }

        /// <summary>
        /// Returns an untranslated key; GetItem case 8 translates it. Any alignment outside the
        /// four tested values falls through to the final key.
        /// </summary>
        private string GetStatusName()
        {
            if (alignment == Alignment2.Left)
            {
                return StringDecoder.DecodeString6(224054187);
            }
            if (alignment == Alignment2.Center)
            {
                return StringDecoder.DecryptString(1890623712);
            }
            if (alignment == Alignment2.Right)
            {
                return StringDecoder.DecodeString6(224054186);
            }
            if (alignment == Alignment2.Custom)
            {
                return StringDecoder.DecryptString(1890623713);
            }
            return StringDecoder.Decrypt(957506102);
        }

        /// <summary>
        /// Center and Right are matched through ArcSegment.StringsEqual, but Custom uses plain
        /// string equality; anything unmatched becomes Left.
        /// </summary>
        private Alignment2 ParseKind(string text)
        {
            if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(StringDecoder.DecodeString(540082075)), 156, 238))
            {
                return Alignment2.Center;
            }
            if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(StringDecoder.ResolveString(1017064640)), 442, 456))
            {
                return Alignment2.Right;
            }
            if (text == Localizer.Creator.Translate(StringDecoder.DecodeString(540082074)))
            {
                return Alignment2.Custom;
            }
            return Alignment2.Left;
        }

        /// <summary>
        /// Choice properties return string arrays whose first element is the current selection and
        /// whose remaining elements are the choices; plain properties return the value itself.
        /// Indices outside 0 to 12 go to the base.
        /// </summary>
        public override object GetItem(int index)
        {
            switch (index)
            {
                case 0:
                    // Three entries: the current mode's label, then the Hidden and Solid labels as
                    // the choices.
                    return new string[3]
                    {
                        ModeName(mode),
                        ModeName(FillStyle.Hidden),
                        ModeName(FillStyle.Solid)
                    };
                case 1:
                    return enabled;
                case 2:
                    return focusable;
                case 3:
                    return SubdivideSegment;
                case 4:
                    return opacity;
                case 5:
                    return height;
                case 6:
                    // Only the Z component of origin is exposed, matching the setter for index 6.
                    return PrintSettings.GetPointZ(ref origin, 848, 867);
                case 7:
                    return isEraser;
                case 8:
                    // Five entries: the translated current alignment, followed by four choice
                    // labels.
                    return new string[5]
                    {
                        Localizer.Creator.Translate(GetStatusName()),
                        Localizer.Creator.Translate(StringDecoder.DecryptString(1890623518)),
                        Localizer.Creator.Translate(StringDecoder.DecryptString2(687115613)),
                        Localizer.Creator.Translate(StringDecoder.Decrypt(957506121)),
                        Localizer.Creator.Translate(StringDecoder.DecodeString(540082074))
                    };
                case 9:
                    return centerOffset;
                case 10:
                    return thickness;
                case 11:
                    {
                        // If alignment2 is none of Left, Right or Center, element 0 stays null
                        // while the three choice labels are still filled in.
                        string[] alignmentOptions = new string[4];
                        switch (alignment2)
                        {
                            case Alignment.Left:
                                alignmentOptions[0] = Localizer.Creator.Translate(StringDecoder.DecodeString(540082072));
                                break;
                            case Alignment.Right:
                                alignmentOptions[0] = Localizer.Creator.Translate(StringDecoder.DecodeString(540082073));
                                break;
                            case Alignment.Center:
                                alignmentOptions[0] = Localizer.Creator.Translate(StringDecoder.DecodeString(540082055));
                                break;
                        }
                        alignmentOptions[1] = Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660367));
                        alignmentOptions[2] = Localizer.Creator.Translate(StringDecoder.DecryptString(1890623519));
                        alignmentOptions[3] = Localizer.Creator.Translate(StringDecoder.DecryptString2(687115612));
                        return alignmentOptions;
                    }
                case 12:
                    return hidden;
                default:
                    return base.GetItem(index);
            }
        }

        /// <summary>
        /// Label keys share the indices used by GetItem and SetPropertyValue and are returned
        /// untranslated.
        /// </summary>
        public override string GetLabel(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString5(1434660360);
                case 1:
                    return StringDecoder.DecryptString2(687115615);
                case 2:
                    return StringDecoder.DecodeString(540082054);
                case 3:
                    return StringDecoder.DecryptString(1890623516);
                case 4:
                    return StringDecoder.Decrypt(957506120);
                case 5:
                    return StringDecoder.DecodeString5(1434660361);
                case 6:
                    return StringDecoder.DecryptString2(687115614);
                case 7:
                    return StringDecoder.DecodeString(540082053);
                case 8:
                    return StringDecoder.DecryptString(1890623517);
                case 9:
                    return StringDecoder.Decrypt(957506123);
                case 10:
                    return StringDecoder.DecodeString5(1434660362);
                case 11:
                    return StringDecoder.DecryptString2(687115601);
                case 12:
                    return StringDecoder.DecodeString(540082052);
                default:
                    return base.GetLabel(index);
            }
        }

        /// <summary>
        /// Matches the indices 0 to 12 handled by GetItem, GetLabel and SetPropertyValue.
        /// </summary>
        public override int GetPropertyCount()
        {
            return 13;
        }

        /// <summary>
        /// Returns true only for indices 1, 2 and 12, the simple flag settings. Every other handled
        /// index returns false, whether its value was stored or rejected.
        /// </summary>
        public override bool SetPropertyValue(int index, object value)
        {
            switch (index)
            {
                case 0:
                    {
                        // The value must be a string array whose first element is the chosen
                        // label; the cast throws on any other type.
                        FillStyle fillStyle = ParseMode(((string[])value)[0]);
                        if (fillStyle != this.mode)
                        {
                            this.mode = fillStyle;
                            // Only a change to Solid clears sections and rebuilds surfaces; every
                            // mode change, including one to Hidden, then refreshes the layout.
                            if (this.mode == FillStyle.Solid)
                            {
                                this.ClearSections();
                                this.RebuildSurfaces();
                            }
                            this.UpdateLayout();
                            return false;
                        }
                        break;
                    }
                case 1:
                    enabled = (bool)value;
                    return true;
                case 2:
                    focusable = (bool)value;
                    isDirty = true;
                    return true;
                case 3:
                    {
                        // The value is normalised before the range check. For example, -1 is
                        // ignored, while 0 is stored, since only negatives are rejected here.
                        double newSubdivideSegment = DrillToolpath2.Normalize(ValueConverter2.ToDouble(value, depth), 983, 970);
                        if (newSubdivideSegment < 0.0)
                        {
                            break;
                        }
                        if (newSubdivideSegment != SubdivideSegment)
                        {
                            SubdivideSegment = newSubdivideSegment;
                        }
                        break;
                    }
                case 4:
                    {
                        double newOpacity = DrillToolpath2.Normalize(ValueConverter2.ToDouble(value, opacity), 128, 157);
                        // Zero and negative results are dropped, leaving the previous opacity in
                        // place.
                        if (newOpacity <= 0.0)
                        {
                            break;
                        }
                        if (newOpacity != opacity)
                        {
                            opacity = newOpacity;
                        }
                        break;
                    }
                case 5:
                    {
                        // For example, 0 or -2 is ignored; 3 replaces a different height, raises
                        // both flags and resets the layout.
                        double newHeight = DrillToolpath2.Normalize(ModelBase.ParseDouble(value, height), 715, 726);
                        if (newHeight <= 0.0)
                        {
                            break;
                        }
                        if (newHeight != height)
                        {
                            height = newHeight;
                            boundsChanged = true;
                            isDirty = true;
                            ResetLayout();
                        }
                        break;
                    }
                case 6:
                    {
                        // The current Z is used as the fallback when parsing; an unchanged Z skips
                        // the layout reset.
                        double newOriginZ = ModelBase.ParseDouble(value, PrintSettings.GetPointZ(ref origin, 48, 3));
                        if (newOriginZ == PrintSettings.GetPointZ(ref origin, 885, 838))
                        {
                            break;
                        }
                        GradientSeries.SetPointZ(ref origin, newOriginZ, 797, 867);
                        boundsChanged = true;
                        isDirty = true;
                        ResetLayout();
                        break;
                    }
                case 7:
                    // Unlike the other setters, this resets the layout and raises isInitialized
                    // even when the value is unchanged.
                    isEraser = (bool)value;
                    boundsChanged = true;
                    isDirty = true;
                    isInitialized = true;
                    ResetLayout();
                    return false;
                case 8:
                    {
                        // Only the first array element is read; a null selection leaves the
                        // alignment untouched.
                        string text = (string)SplashWindow.GetElement((Array)value, 0, 503, 453);
                        if (text == null)
                        {
                            break;
                        }
                        // A label equal to this decoded string is ignored and the alignment stays
                        // as it was.
                        if (!Gauge.NotEquals(text, StringDecoder.DecodeString3(1540053451), 772, 876))
                        {
                            break;
                        }
                        Alignment2 kind = ParseKind(text);
                        if (kind == alignment)
                        {
                            break;
                        }
                        alignment = kind;
                        // Changing the alignment raises boundsChanged but not isDirty before the
                        // layout reset.
                        boundsChanged = true;
                        ResetLayout();
                        return false;
                    }
                case 9:
                    {
                        // Any parsed value is accepted without a range check; only an actual
                        // change triggers the bounds and layout update.
                        double newCenterOffset = ModelBase.ParseDouble(value, centerOffset);
                        if (newCenterOffset == centerOffset)
                        {
                            break;
                        }
                        centerOffset = newCenterOffset;
                        boundsChanged = true;
                        isDirty = true;
                        ResetLayout();
                        return false;
                    }
                case 10:
                    {
                        // Thickness must be above zero; it is stored without raising flags or
                        // resetting the layout.
                        double newThickness = DrillToolpath2.Normalize(ValueConverter2.ToDouble(value, thickness), 831, 802);
                        if (newThickness <= 0.0)
                        {
                            break;
                        }
                        thickness = newThickness;
                        return false;
                    }
                case 11:
                    {
                        // The first element is converted to text and compared with two translated
                        // labels; every other result selects Center.
                        string alignmentLabel = ImageAsset.ObjectToString(SplashWindow.GetElement((Array)value, 0, 830, 780), 553, 588);
                        if (alignmentLabel == Localizer.Creator.Translate(StringDecoder.DecryptString(1890623514)))
                        {
                            alignment2 = Alignment.Right;
                        }
                        else if (alignmentLabel == Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053411)))
                        {
                            alignment2 = Alignment.Left;
                        }
                        else
                        {
                            alignment2 = Alignment.Center;
                        }
                        return false;
                    }
                case 12:
                    hidden = (bool)value;
                    return true;
                default:
                    return base.SetPropertyValue(index, value);
            }
            return false;
        }

        /// <summary>
        /// Lists property 9 (centerOffset) only while the alignment is Custom; otherwise the array
        /// is empty.
        /// </summary>
        public override int[] GetExtendedOrder()
        {
            List<int> order = new List<int>();
            if (alignment == Alignment2.Custom)
            {
                order.Add(9);
            }
            return order.ToArray();
        }
    }
}
