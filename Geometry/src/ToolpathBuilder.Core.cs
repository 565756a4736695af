/*
 * Holds the settings for one engraving toolpath builder and publishes them as a numbered parameter
 * list. GetParam, GetParamName and ParamCount together describe 25 entries, and any other index
 * goes to the base class. Entries that offer a choice return a string array: the first item is the
 * current choice and the rest are the fixed options, which ParseMode, ParseDirection and
 * ParseAlignment turn back into values. The mode controls IsPrintable, CanDelete2 and IsReadOnly.
 * Disposal releases annotation buffer slots through the material and removes voxel grid fragments
 * before the base class is disposed.
 */
namespace Geometry{
    using System.Windows;
    using System.Windows.Media.Media3D;
    using System.Windows.Media;
    using TORVITRO;
    using TORVITRO.Cam;
    using System.Collections.Generic;

    public partial class ToolpathBuilder : SketchElement{
        private List<Shape2> Layers;
        private List<ElementGroup> Cuts;
        private List<RenderBatch> Cuts2;
        /// <summary>
        /// Grids that receive the new manager in the Material2 setter and whose fragments are
        /// removed and cleared in OnCreated.
        /// </summary>
        private List<VoxelGrid> Layers2;
        private List<List<List<SegmentPath>>> Edges;
        private List<SegmentPath> PathPoints;
        private Engrave3DMethod engraveMethod;
        private EngraveMode mode;
        private Point3D origin;
        private Rect3D bounds;
        private Color Tint;
        private double Depth3;
        private double Width;
        private double Height;
        private double Pitch;
        private double sourceIndex;
        private bool IsClosed2;
        private MillTool currentTool;
        private LinkedList<MeshFace>[][] cellSegments;
        private bool IsFilled2;
        private bool IsMirrored;
        private bool boundsChanged;
        private bool isBusy;
        /// <summary>
        /// Starts as null, unlike the other lists created in the constructor, so any reader of it
        /// must handle null.
        /// </summary>
        private List<long> Offsets;
        private GeometryManager context;
        private bool isLocked;
        private bool IsLocked2;
        private Rect bounds2;
        private double cellSize;
        private int columns;
        private int minRow;
        private double Scale2;
        private bool isDirty;
        private double Angle;
        private double Margin;
        private bool IsDirty2;
        private Alignment Alignment;
        private double Tolerance;
        private double Feed;
        private bool IsEnabled;
        private bool HasBorder;
        private bool IsHatched;
        private bool IsTwoSided;
        private double Overlap;
        /// <summary>
        /// Buffer slots that OnCreated hands back one by one to Material.ReleaseSegment before
        /// clearing the list.
        /// </summary>
        private List<BufferSlot> Annotations;
        private bool isPreview;
        private int Repeat;
        private double Speed;
        private AlignMode Corner;
        private PolygonClipper offsetter;
        private bool IsSelected2;
        /// <summary>
        /// Only stores the tool reference; nothing is recomputed here.
        /// </summary>
        public void SetOwner2(MillTool tool) {
            this.currentTool = tool;
        }
        /// <summary>
        /// ComputeMinDistance runs before Margin is read, so any change that call makes to Margin
        /// shows up in the returned weight.
        /// </summary>
        public override double Weight() {
            this.ComputeMinDistance();
            return this.Margin;
        }
        /// <summary>
        /// Answers from the IsEnabled flag, not from IsClosed2, which GetParam reports separately
        /// at index 3.
        /// </summary>
        public override bool IsClosed() {
            return this.IsEnabled;
        }
        /// <summary>
        /// Only Outline gives false; Fill, None and any other mode give true.
        /// </summary>
        public override bool IsPrintable() {
            switch (this.mode) {
            case EngraveMode.Outline:
                return false;
            case EngraveMode.Fill:
                return true;
            default:
                return true;
            }
        }
        /// <summary>
        /// Deletion is refused only in Outline mode; every other mode allows it.
        /// </summary>
        public override bool CanDelete2() {
            switch (this.mode) {
            case EngraveMode.Outline:
                return false;
            case EngraveMode.None:
                return true;
            default:
                return true;
            }
        }
        /// <summary>
        /// Like CanDelete2, this gives false only for Outline and true for None or any other mode.
        /// </summary>
        public override bool IsReadOnly() {
            switch (this.mode) {
            case EngraveMode.Outline:
                return false;
            case EngraveMode.None:
                return true;
            default:
                return true;
            }
        }
        /// <summary>
        /// Every list that OnCreated and Material2 iterate is created empty here, so those methods
        /// need no null checks. Offsets is the exception and stays null.
        /// </summary>
        public ToolpathBuilder(GeometryManager manager) : 
                base(manager) {
            this.Kind = OperationKind.Builder;
            this.engraveMethod = Engrave3DMethod.Vertical;
            this.mode = EngraveMode.Fill;
            this.IsClosed2 = true;
            // The float literal is widened to double on assignment. The same happens with Overlap
            // below.
            this.sourceIndex = 0.50f;
            this.IsMirrored = true;
            this.IsFilled2 = false;
            this.boundsChanged = true;
            this.Offsets = null;
            this.CanDelete = true;
            this.context = manager;
            // The label joins a translated text, a second decoded text and the number returned by
            // PageManager.NextId.
            this.Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591310)), StringDecoder.DecodeString(1266591377), PageManager.NextId().ToString(), 73, 85);
            this.IsLocked2 = true;
            this.cellSize = 0;
            this.columns = 0;
            this.minRow = 0;
            this.Scale2 = 0;
            this.Layers2 = new List<VoxelGrid>();
            this.isDirty = true;
            this.Angle = 0;
            this.Layers = new List<Shape2>();
            this.Cuts = new List<ElementGroup>();
            this.IsHatched = false;
            this.IsTwoSided = false;
            this.HasBorder = true;
            this.Overlap = 100.0f;
            this.Annotations = new List<BufferSlot>();
            this.Repeat = 10;
            this.offsetter = new PolygonClipper();
            this.IsSelected2 = true;
        }
        /// <summary>
        /// The order matters. DetachHandles runs first, OnCreated then releases slots and grid
        /// fragments while the element is still intact, and base.Dispose comes last.
        /// </summary>
        public override void Dispose() {
            this.DetachHandles();
            this.OnCreated();
            base.Dispose();
        }
        /// <summary>
        /// Each list is cleared after its items are released or stripped, so a later call, such as
        /// the one from Dispose, finds nothing left to release twice.
        /// </summary>
        public override void OnCreated() {
            foreach (BufferSlot slot in this.Annotations) {
                this.Material.ReleaseSegment(slot);
            }
            this.Annotations.Clear();
            foreach (VoxelGrid grid in this.Layers2) {
                grid.RemoveFragments();
            }
            this.Layers2.Clear();
            base.OnCreated();
        }
        public override GeometryManager Material2() {
            return base.Material2();
        }
        /// <summary>
        /// The base is updated first, then every grid is given the same manager, so the element and
        /// its grids point at one scene. With no grids, only the base changes.
        /// </summary>
        public override void Material2(GeometryManager manager) {
            base.Material2(manager);
            foreach (VoxelGrid grid in this.Layers2) {
                grid.SetScene(manager);
            }
        }
        /// <summary>
        /// The copy is a fresh builder with the constructor defaults on the same Material; no
        /// settings of this instance are carried over here.
        /// </summary>
        protected override SketchElement CreateInstance() {
            return new ToolpathBuilder(this.Material);
        }
        /// <summary>
        /// Outline and Fill each have their own text. None and any other value share the default
        /// text.
        /// </summary>
        private string GetModeName(EngraveMode value) {
            switch (value) {
            case EngraveMode.Outline:
                return Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513664));
            case EngraveMode.Fill:
                return Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866969));
            default:
                return Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597357));
            }
        }
        /// <summary>
        /// Inverse of GetModeName. The input is compared with MeshBuilder.StringEquals against the
        /// translated texts, so it should be the translated form that GetParam offers. Any text
        /// that matches neither gives None.
        /// </summary>
        private EngraveMode ParseMode(string value) {
            if (MeshBuilder.StringEquals(value, Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597354)), 1009, 986)) {
                return EngraveMode.Outline;
            }
            else if (MeshBuilder.StringEquals(value, Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819713)), 661, 702)) {
                return EngraveMode.Fill;
            }
            else {
                return EngraveMode.None;
            }
        }
        /// <summary>
        /// Returns an untranslated key; GetParam index 1 translates it. Horizontal is tested first,
        /// then the enum's zero value, and every other value gets the third key.
        /// </summary>
        private string GetDirectionName() {
            if (this.engraveMethod == Engrave3DMethod.Horizontal) {
                return StringDecoder.ResolveString(1296866922);
            }
            else if (this.engraveMethod == default(Engrave3DMethod)) {
                return StringDecoder.Decode(1825513695);
            }
            else {
                return StringDecoder.ResolveString(1296867048);
            }
        }
        /// <summary>
        /// Text that matches neither option falls back to Horizontal, even though the constructor
        /// starts with Vertical.
        /// </summary>
        private Engrave3DMethod ParseDirection(string value) {
            if (MeshBuilder.StringEquals(value, Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973766)), 709, 750)) {
                return Engrave3DMethod.Horizontal;
            }
            else if (MeshBuilder.StringEquals(value, Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434061)), 869, 846)) {
                return Engrave3DMethod.Vertical;
            }
            else {
                return Engrave3DMethod.Horizontal;
            }
        }
        /// <summary>
        /// Returns untranslated keys that GetParam index 13 translates. Values outside the four
        /// listed cases get their own default key.
        /// </summary>
        private string GetAlignmentName() {
            switch (this.Alignment) {
            case Alignment.Left:
                return StringDecoder.DecryptString(65597349);
            case Alignment.None:
                return StringDecoder.ResolveString3(1195819712);
            case Alignment.Center:
                return StringDecoder.ResolveString3(1195819715);
            case Alignment.Right:
                return StringDecoder.DecryptString(65597355);
            default:
                return StringDecoder.DecodeString(1266591437);
            }
        }
        /// <summary>
        /// Left and Center are matched with MeshBuilder.StringEquals, while Right is matched with
        /// the string == operator, an exact ordinal comparison. Anything unmatched becomes None.
        /// </summary>
        private Alignment ParseAlignment(string value) {
            if (MeshBuilder.StringEquals(value, Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866921)), 470, 509)) {
                return Alignment.Left;
            }
            else if (MeshBuilder.StringEquals(value, Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167285)), 78, 101)) {
                return Alignment.Center;
            }
            else if (value == Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866920))) {
                return Alignment.Right;
            }
            else {
                return Alignment.None;
            }
        }
        /// <summary>
        /// Entries are added according to current state, then the base indices are appended. For
        /// example, with IsFilled2 true, Alignment Right and IsTwoSided false, the result begins 3,
        /// 14, 15, followed by the base values.
        /// </summary>
        public override int[] GetFlatIndices() {
            List<int> indices = new List<int>();
            if (this.IsFilled2) {
                indices.Add(3);
            }
            if (this.Alignment == Alignment.Right) {
                indices.Add(14);
                indices.Add(15);
            }
            if (this.IsTwoSided) {
                indices.Add(20);
            }
            indices.AddRange(base.GetFlatIndices());
            return indices.ToArray();
        }
        /// <summary>
        /// Indices 0 to 24 are answered here and all others go to the base. For choices, element 0
        /// is the current value and the remaining elements list the options.
        /// </summary>
        public override object GetParam(int index) {
            switch (index) {
            case 0: {
                    // Only Outline and Fill appear as options, so None can show only as the
                    // current entry. With mode Fill the array is Fill text, Outline text, Fill
                    // text.
                    string[] modes = new string[3];
                    modes[0] = this.GetModeName(this.mode);
                    modes[1] = this.GetModeName(EngraveMode.Outline);
                    modes[2] = this.GetModeName(EngraveMode.Fill);
                    return modes;
                }
            case 1: {
                    string[] directions = new string[3];
                    // The current direction key is translated here because GetDirectionName
                    // returns it untranslated.
                    directions[0] = Localizer.ResourceLookup.Translate(this.GetDirectionName());
                    directions[1] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209400));
                    directions[2] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167433));
                    return directions;
                }
            case 2:
                return this.IsFilled2;
            case 3:
                return this.IsClosed2;
            case 4:
                return this.IsMirrored;
            case 5:
                return this.Angle;
            case 6:
                return this.Depth3;
            case 7:
                return this.Width;
            case 8:
                return this.Height;
            case 9:
                return this.Pitch;
            case 10:
                // Indices 10 to 12 read the origin through three helpers; the field is passed by
                // ref rather than as a copy.
                return CoordinateReader.ReadPointX(ref this.origin, 111, 8);
            case 11:
                return MainWindow.ReadPointY(ref this.origin, 400, 446);
            case 12:
                return ArcShape3.ExtractZ(ref this.origin, 881, 784);
            case 13: {
                    // Five entries: the current alignment followed by four fixed option texts.
                    string[] alignments = new string[5];
                    alignments[0] = Localizer.ResourceLookup.Translate(this.GetAlignmentName());
                    alignments[1] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819712));
                    alignments[2] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866921));
                    alignments[3] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166538));
                    alignments[4] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973765));
                    return alignments;
                }
            case 14:
                return this.Tolerance;
            case 15:
                return this.Feed;
            case 16:
                return this.IsEnabled;
            case 17:
                return this.HasBorder;
            case 18:
                return this.IsHatched;
            case 19:
                return this.IsTwoSided;
            case 20:
                return this.Overlap;
            case 21:
                return this.Repeat;
            case 22:
                return this.Speed;
            case 23: {
                    string[] corners = new string[4];
                    // Only Center, TopLeft and BottomRight set the first entry; any other Corner
                    // value leaves corners[0] null while the three options are still filled.
                    switch (this.Corner) {
                    case AlignMode.Center:
                        corners[0] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434077));
                        break;
                    case AlignMode.TopLeft:
                        corners[0] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434072));
                        break;
                    case AlignMode.BottomRight:
                        corners[0] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434060));
                        break;
                    }
                    corners[1] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819714));
                    corners[2] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166547));
                    corners[3] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209550));
                    return corners;
                }
            case 24:
                return this.IsSelected2;
            default:
                return base.GetParam(index);
            }
        }
        /// <summary>
        /// Uses the same numbering as GetParam. The names are returned as decoded keys without
        /// translation, and unknown indices go to the base.
        /// </summary>
        public override string GetParamName(int index) {
            switch (index) {
            case 0:
                return StringDecoder.ResolveString3(1195819572);
            case 1:
                return StringDecoder.DecodeString2(673209403);
            case 2:
                return StringDecoder.DecodeString4(877434051);
            case 3:
                return StringDecoder.DecodeString5(1122166532);
            case 4:
                return StringDecoder.DecodeString3(1419167286);
            case 5:
                return StringDecoder.ResolveString3(1195819579);
            case 6:
                return StringDecoder.DecodeString2(673209538);
            case 7:
                return StringDecoder.DecodeString4(877434058);
            case 8:
                return StringDecoder.DecodeString5(1122166554);
            case 9:
                return StringDecoder.DecodeString3(1419167265);
            case 10:
                return StringDecoder.ResolveString3(1195819578);
            case 11:
                return StringDecoder.DecodeString2(673209405);
            case 12:
                return StringDecoder.DecodeString4(877434057);
            case 13:
                return StringDecoder.DecodeString5(1122166555);
            case 14:
                return StringDecoder.DecodeString3(1419167281);
            case 15:
                return StringDecoder.ResolveString3(1195819717);
            case 16:
                return StringDecoder.DecodeString2(673209402);
            case 17:
                return StringDecoder.DecodeString4(877434050);
            case 18:
                return StringDecoder.DecodeString5(1122166752);
            case 19:
                return StringDecoder.DecodeString3(1419167432);
            case 20:
                return StringDecoder.ResolveString3(1195819716);
            case 21:
                return StringDecoder.DecodeString2(673209397);
            case 22:
                return StringDecoder.DecodeString4(877434056);
            case 23:
                return StringDecoder.DecodeString5(1122166756);
            case 24:
                return StringDecoder.DecodeString3(1419167280);
            default:
                return base.GetParamName(index);
            }
        }
        /// <summary>
        /// Must stay equal to the number of cases handled in GetParam and GetParamName, which cover
        /// indices 0 to 24.
        /// </summary>
        public override int ParamCount() {
            return 25;
        }
    }
}
