/*
 * DrawingShape is an engraving sketch element that exposes thirteen editable parameters through an
 * index-based interface: GetParam, GetParamName, TrySetParam and ParamCount. Display strings are
 * mapped to and from the mode, alignment and anchor enums. Changing a geometric parameter raises
 * the dirty flags hasScaleChanged and HasChanged, then calls Rebuild2. Switching into Toolpath
 * mode first releases held buffer slots and voxel layers through OnCreated, then calls
 * UpdateGeometry. Dispose tears down in a fixed order: Stroke2, then OnCreated, then the base
 * class.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Geometry
{
    public partial class DrawingShape : SketchElement
    {
        List<Shape2> Sections;
        List<ElementGroup> lights;
        List<RenderBatch> Outline2;
        List<VoxelGrid> Layers;
        List<List<List<SegmentPath>>> nestedElements;
        List<SegmentPath> OutputPaths;
        /// <summary>
        /// Guide mode makes IsPrintable, CanDelete2 and IsReadOnly all return false; the
        /// constructor starts in Toolpath.
        /// </summary>
        EngraveMode currentMode;
        /// <summary>
        /// Only exposed as parameter 6: read through ArcShape3.ExtractZ and written through
        /// ItemListView.SetDepth.
        /// </summary>
        Point3D origin;
        Rect3D Bounds3;
        Color backgroundColor;
        double Depth4;
        double Width;
        double Height;
        double OffsetY;
        double smoothing;
        bool IsClosed3;
        MillTool Options;
        System.Collections.Generic.LinkedList<MeshFace>[][] pendingSegments;
        /// <summary>
        /// Set by the constructor and by parameter setters 5 to 9 just before Rebuild2 runs.
        /// </summary>
        bool hasScaleChanged;
        bool IsBusy2;
        System.Collections.Generic.List<long> frameTimestamps;
        GeometryManager owner;
        bool isLocked;
        bool IsInitialized3;
        double opacity;
        int hoverIndex;
        int selectedIndex;
        double Offset;
        /// <summary>
        /// Raised with hasScaleChanged by setters 2, 5, 6, 7 and 9; setter 8 raises only
        /// hasScaleChanged.
        /// </summary>
        bool HasChanged;
        double thickness;
        double Scale3;
        Alignment alignment;
        double Stroke3;
        double Thickness;
        bool IsLocked3;
        /// <summary>
        /// Each slot here is handed back to Material.ReleaseSegment when OnCreated clears the list.
        /// </summary>
        List<BufferSlot> Segments;
        bool isSuspended;
        double lightIntensity;
        AlignMode anchor;
        PolygonClipper Outer;
        PolygonClipper Inner;
        bool IsEnabled;
        bool IsCollapsed;
        /// <summary>
        /// Only stores the tool in Options; nothing else in this class changes when it is set.
        /// </summary>
        public void SetCamera(MillTool tool)
        {
            Options = tool;
        }
        /// <summary>
        /// ComputeMinDistance runs before Scale3 is read, so the result is whatever that call
        /// leaves in Scale3.
        /// </summary>
        public override double Weight()
        {
            this.ComputeMinDistance();
            return this.Scale3;
        }
        /// <summary>
        /// This and the next two overrides share one rule: true in every mode except Guide.
        /// </summary>
        public override bool IsPrintable()
        {
            return (this.currentMode != EngraveMode.Guide);
        }
        public override bool CanDelete2()
        {
            return (this.currentMode != EngraveMode.Guide);
        }
        public override bool IsReadOnly()
        {
            return (this.currentMode != EngraveMode.Guide);
        }
        /// <summary>
        /// The manager is kept as owner and also passed to the base, so both refer to the same
        /// GeometryManager.
        /// </summary>
        public DrawingShape(GeometryManager manager) : 
                base(manager)
        {
            this.Kind = OperationKind.Engraving;
            this.IsClosed3 = true;
            this.smoothing = 0.5;
            this.hasScaleChanged = true;
            this.frameTimestamps = null;
            this.CanDelete = true;
            this.owner = manager;
            // The label combines a translated text, a second string and a fresh
            // PageManager.NextId(), so each new shape gets a different numbered label.
            this.Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434085)), StringDecoder.DecodeString4(877433984), PageManager.NextId().ToString(), 219, 199);
            this.IsInitialized3 = true;
            this.opacity = 0;
            this.hoverIndex = 0;
            this.selectedIndex = 0;
            this.Offset = 0;
            this.Layers = new List<VoxelGrid>();
            this.HasChanged = true;
            this.thickness = 0;
            this.Sections = new List<Shape2>();
            this.lights = new List<ElementGroup>();
            // Because the shape starts in Toolpath, setting parameter 0 to Toolpath on a new shape
            // changes nothing and triggers no rebuild.
            this.currentMode = EngraveMode.Toolpath;
            this.Segments = new List<BufferSlot>();
            this.Outer = new PolygonClipper();
            this.Inner = new PolygonClipper();
            this.IsEnabled = true;
            // IsCollapsed is exposed as parameter 12.
            this.IsCollapsed = true;
        }
        /// <summary>
        /// Stroke2 runs before OnCreated releases segments and layers, and base.Dispose runs last,
        /// after this class has freed its own resources.
        /// </summary>
        public override void Dispose()
        {
            this.Stroke2();
            this.OnCreated();
            base.Dispose();
        }
        /// <summary>
        /// Each slot is returned to Material before the list is cleared, so a second call loops
        /// over empty lists and releases nothing twice.
        /// </summary>
        public override void OnCreated()
        {
            foreach (BufferSlot slot in this.Segments)
            {
                this.Material.ReleaseSegment(slot);
            }
            this.Segments.Clear();
            // Each grid removes its fragments before the Layers list is emptied.
            foreach (VoxelGrid grid in this.Layers)
            {
                grid.RemoveFragments();
            }
            this.Layers.Clear();
            base.OnCreated();
        }
        public override GeometryManager Material2()
        {
            return base.Material2();
        }
        /// <summary>
        /// After the base stores the new manager, every existing voxel layer is pointed at it, so
        /// layers and shape share one scene.
        /// </summary>
        public override void Material2(GeometryManager manager)
        {
            base.Material2(manager);
            foreach (VoxelGrid grid in this.Layers)
            {
                grid.SetScene(manager);
            }
        }
        /// <summary>
        /// Builds a fresh shape on the same Material; the constructor defaults apply, and no
        /// parameter values are copied here.
        /// </summary>
        protected override SketchElement CreateInstance()
        {
            return new DrawingShape(this.Material);
        }
        /// <summary>
        /// Any mode other than Guide or Toolpath, such as None, gets the third string.
        /// </summary>
        string GetModeName(EngraveMode mode)
        {
            switch (mode)
            {
                case EngraveMode.Guide:
                    return Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434084));
                case EngraveMode.Toolpath:
                    return Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166537));
                default:
                    return Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167269));
            }
        }
        /// <summary>
        /// Matches the text against translated strings; text that matches neither gives
        /// EngraveMode.None.
        /// </summary>
        EngraveMode ParseMode(string text)
        {
            if ((text == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167268))))
            {
                return EngraveMode.Guide;
            }
            if ((text == Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866969))))
            {
                return EngraveMode.Toolpath;
            }
            return EngraveMode.None;
        }
        /// <summary>
        /// Returns an untranslated key; GetParam case 8 translates it. Any alignment outside the
        /// four checked values gets the fifth key.
        /// </summary>
        string GetProjectionName()
        {
            if ((this.alignment == Alignment.Left))
            {
                return StringDecoder.ResolveString2(2082973782);
            }
            if ((this.alignment == Alignment.Center))
            {
                return StringDecoder.DecodeString4(877434075);
            }
            if ((this.alignment == Alignment.Right))
            {
                return StringDecoder.ResolveString2(2082973781);
            }
            if ((this.alignment == Alignment.None))
            {
                return StringDecoder.DecodeString4(877434074);
            }
            return StringDecoder.DecodeString5(1122166639);
        }
        /// <summary>
        /// Text that matches none of the three translated strings falls back to Alignment.Left.
        /// </summary>
        Alignment ParseProjection(string text)
        {
            if ((text == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209554))))
            {
                return Alignment.Center;
            }
            if ((text == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591423))))
            {
                return Alignment.Right;
            }
            if ((text == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209549))))
            {
                return Alignment.None;
            }
            return Alignment.Left;
        }
        /// <summary>
        /// Choice parameters come back as string arrays: element 0 is the current selection and the
        /// rest are the options. In Toolpath mode, case 0 gives [Toolpath name, Guide name,
        /// Toolpath name].
        /// </summary>
        public override object GetParam(int index)
        {
            string[] a;
            string[] c;
            string[] d;
            switch (index)
            {
                case 0:
                    c = new string[3];
                    c[0] = this.GetModeName(this.currentMode);
                    c[1] = this.GetModeName(EngraveMode.Guide);
                    c[2] = this.GetModeName(EngraveMode.Toolpath);
                    return c;
                case 1:
                    return this.IsClosed3;
                case 2:
                    return this.IsEnabled;
                case 3:
                    return this.thickness;
                case 4:
                    return this.Depth4;
                case 5:
                    return this.OffsetY;
                case 6:
                    // Only one component of origin is exposed; the numeric arguments are passed
                    // through as written.
                    return ArcShape3.ExtractZ(ref this.origin, 152, 249);
                case 7:
                    return this.IsLocked3;
                case 8:
                    d = new string[5];
                    d[0] = Localizer.ResourceLookup.Translate(this.GetProjectionName());
                    d[1] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434073));
                    d[2] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819563));
                    d[3] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166538));
                    d[4] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209549));
                    return d;
                case 9:
                    return this.Stroke3;
                case 10:
                    return this.lightIntensity;
                case 11:
                    a = new string[4];
                    // An anchor outside Start, Middle and End leaves a[0] null.
                    switch (this.anchor)
                    {
                        case AlignMode.Start:
                            a[0] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209551));
                            break;
                        case AlignMode.Middle:
                            a[0] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209548));
                            break;
                        case AlignMode.End:
                            a[0] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209550));
                            break;
                    }
                    a[1] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167271));
                    a[2] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434072));
                    a[3] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819562));
                    return a;
                case 12:
                    return this.IsCollapsed;
                default:
                    return base.GetParam(index);
            }
        }
        /// <summary>
        /// Uses the same indices as GetParam and TrySetParam, so entry i here names the value
        /// GetParam(i) returns; indices above 12 go to the base.
        /// </summary>
        public override string GetParamName(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString3(1419167270);
                case 1:
                    return StringDecoder.ResolveString3(1195819565);
                case 2:
                    return StringDecoder.DecodeString2(673209545);
                case 3:
                    return StringDecoder.DecodeString4(877434079);
                case 4:
                    return StringDecoder.DecodeString5(1122166534);
                case 5:
                    return StringDecoder.DecodeString3(1419167265);
                case 6:
                    return StringDecoder.ResolveString3(1195819564);
                case 7:
                    return StringDecoder.DecodeString2(673209544);
                case 8:
                    return StringDecoder.DecodeString4(877434078);
                case 9:
                    return StringDecoder.DecodeString5(1122166539);
                case 10:
                    return StringDecoder.DecodeString3(1419167255);
                case 11:
                    return StringDecoder.ResolveString3(1195819567);
                case 12:
                    return StringDecoder.DecodeString2(673209547);
                default:
                    return base.GetParamName(index);
            }
        }
        /// <summary>
        /// Counts indices 0 through 12, the set that GetParam, GetParamName and TrySetParam handle.
        /// </summary>
        public override int ParamCount()
        {
            return 13;
        }
        /// <summary>
        /// Returns true only for the plain boolean cases 1, 2 and 12. Every other handled index
        /// returns false, even when it changed a value. Indices outside 0 to 12 fall through to the
        /// base.
        /// </summary>
        public override bool TrySetParam(int index, object value)
        {
            EngraveMode a;
            double newThickness;
            double c;
            double d;
            double e;
            string g;
            Alignment h;
            double l;
            double m;
            string p;
            switch (index)
            {
                case 0:
                    // The value must be a string array, whose first element is the chosen mode
                    // name.
                    a = this.ParseMode(((string[])(value))[0]);
                    if ((a != this.currentMode))
                    {
                        this.currentMode = a;
                        // Entering Toolpath releases slots and layers before UpdateGeometry
                        // regenerates them; UpdateLinks runs on any real mode change.
                        if ((this.currentMode == EngraveMode.Toolpath))
                        {
                            this.OnCreated();
                            this.UpdateGeometry();
                        }
                        this.UpdateLinks();
                    }
                    return false;
                case 1:
                    IsClosed3 = ((bool)(value));
                    return true;
                case 2:
                    IsEnabled = ((bool)(value));
                    HasChanged = true;
                    return true;
                case 3:
                    newThickness = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.smoothing), 11, 17);
                    if ((newThickness >= 0))
                    {
                        if ((newThickness == this.thickness))
                        {
                            return false;
                        }
                        this.thickness = newThickness;
                    }
                    return false;
                case 4:
                    // Depth4 accepts only positive results and stores them without any dirty flag
                    // or rebuild.
                    c = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.Depth4), 484, 510);
                    if ((c > 0))
                    {
                        if ((c == this.Depth4))
                        {
                            return false;
                        }
                        this.Depth4 = c;
                    }
                    return false;
                case 5:
                    // Parsed as a length; only a positive value that differs from the current one
                    // raises the flags and rebuilds.
                    d = MeshBuilder.AbsoluteValue(LayoutBase.ParseLength(value, this.OffsetY), 188, 166);
                    if ((d > 0))
                    {
                        if ((d == this.OffsetY))
                        {
                            return false;
                        }
                        this.OffsetY = d;
                        this.hasScaleChanged = true;
                        this.HasChanged = true;
                        this.Rebuild2();
                    }
                    return false;
                case 6:
                    // Any parsed value is accepted, zero or negative included; a rebuild happens
                    // only when it differs from the current component.
                    e = LayoutBase.ParseLength(value, ArcShape3.ExtractZ(ref this.origin, 700, 733));
                    if ((e != ArcShape3.ExtractZ(ref this.origin, 689, 720)))
                    {
                        ItemListView.SetDepth(ref this.origin, e, 591, 639);
                        this.hasScaleChanged = true;
                        this.HasChanged = true;
                        this.Rebuild2();
                    }
                    return false;
                case 7:
                    // Unlike the other cases, this rebuilds even when the value is unchanged, and
                    // it also sets IsInitialized3 again.
                    this.IsLocked3 = ((bool)(value));
                    this.hasScaleChanged = true;
                    this.HasChanged = true;
                    this.IsInitialized3 = true;
                    this.Rebuild2();
                    return false;
                case 8:
                    // Reads element 0 of the array; the string must be non-null and pass
                    // Drill2.MatchesName before ParseProjection runs.
                    g = ((string)(CurveGeometry.GetArrayValue((Array)value, 0, 1021, 954)));
                    if ((g != null) && Drill2.MatchesName(g, StringDecoder.DecryptString(65597238), 944, 919))
                    {
                        h = this.ParseProjection(g);
                        // A real alignment change raises hasScaleChanged and rebuilds but leaves
                        // HasChanged untouched.
                        if ((h != this.alignment))
                        {
                            this.alignment = h;
                            this.hasScaleChanged = true;
                            this.Rebuild2();
                        }
                    }
                    return false;
                case 9:
                    // Any parsed length is accepted; an equal value returns early with no rebuild.
                    l = LayoutBase.ParseLength(value, this.Stroke3);
                    if ((l == this.Stroke3))
                    {
                        return false;
                    }
                    this.Stroke3 = l;
                    this.hasScaleChanged = true;
                    this.HasChanged = true;
                    this.Rebuild2();
                    return false;
                case 10:
                    // Only positive results are stored; lightIntensity triggers no flag or
                    // rebuild.
                    m = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.lightIntensity), 805, 831);
                    if ((m > 0))
                    {
                        this.lightIntensity = m;
                    }
                    return false;
                case 11:
                    // Any text matching neither the Middle string nor the Start string, null
                    // included, sets the anchor to End.
                    p = ValueConverter.AsString(CurveGeometry.GetArrayValue((Array)value, 0, 381, 314), 779, 855);
                    if ((p == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434077))))
                    {
                        this.anchor = AlignMode.Middle;
                    }
                    else
                    {
                        if ((p == Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597278))))
                        {
                            this.anchor = AlignMode.Start;
                        }
                        else
                        {
                            this.anchor = AlignMode.End;
                        }
                    }
                    return false;
                case 12:
                    this.IsCollapsed = ((bool)(value));
                    return true;
            }
            return base.TrySetParam(index, value);
        }
        /// <summary>
        /// Returns [9] when alignment is None and an empty array otherwise, so parameter 9 is the
        /// only index ever listed.
        /// </summary>
        public override int[] GetFlatIndices()
        {
            System.Collections.Generic.List<int> indices = new System.Collections.Generic.List<int>();
            if (this.alignment == Alignment.None)
            {
                indices.Add(9);
            }
            return indices.ToArray();
        }
    }
}
