/*
 * Holds the settings of a 3D engraving operation and exposes them to a property list by index.
 * GetItem returns each value or, for a choice setting, a string array whose first entry is the
 * current choice followed by the options; GetLabel returns the matching caption, and
 * GetPropertyCount reports 25 entries, indices 0 to 24, beyond which both defer to the base shape.
 * Text helpers convert the fill style, engrave method and edge alignment to and from display
 * strings. Mesh handles and grid meshers are tied to the scene manager, so SetScene passes a new
 * manager on to each mesher, and ClearSections, which Dispose also runs, removes them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using Geometry;

namespace Geometry
{
    public partial class ToolpathGenerator : Shape3D
    {
        private List<DrawingItem> Layers;
        private List<ShapeGroup2> handles;
        private List<FaceGroup> lights;
        private List<GridMesher> Strokes;
        private List<List<List<Contour>>> StrokeGroups;
        private List<Contour> Cells;
        private TORVITRO.Cam.Engrave3DMethod engraveMethod;
        /// <summary>
        /// Fill style: Outline makes CanRender, IsActive and IsFinal return false, and any other
        /// value makes them return true. It is shown as item 0.
        /// </summary>
        private FillStyle mode;
        private Point3D origin;
        private Rect3D bounds;
        private Color color;
        /// <summary>
        /// Reported both by GetMaxValue and as item 6.
        /// </summary>
        private double Pitch;
        private double Margin;
        private double Offset;
        private double Density;
        private double angleOffset;
        /// <summary>
        /// Shown as item 3, the index GetExtendedOrder adds when the generator is mirrored.
        /// </summary>
        private bool IsInverted;
        /// <summary>
        /// Tool set through SetProfile; it stays null until that call.
        /// </summary>
        private MillCutter cutter = null;
        private LinkedList<Edge2>[][] gridCells;
        /// <summary>
        /// Shown as item 2; when true, GetExtendedOrder adds index 3.
        /// </summary>
        private bool IsMirrored;
        private bool IsFlipped;
        private bool closedPaths;
        private bool invertAxis;
        private List<long> KeyIds = null;
        /// <summary>
        /// Holds the same manager that the constructor passes to the base constructor.
        /// </summary>
        private VertexBufferManager context;
        private bool isDirty;
        private bool IsReady;
        private Rect bounds2 = new Rect();
        private double cellSize = 0;
        private int columnCount;
        private int currentPass;
        private double Height;
        private bool IsEnabled;
        private double Bias;
        /// <summary>
        /// GetDepth returns this value, read right after ComputeNearestDistance.
        /// </summary>
        private double Gap;
        private bool NeedsRebuild;
        /// <summary>
        /// Edge alignment shown as item 13 through PatternText; Custom adds indices 14 and 15 to
        /// GetExtendedOrder.
        /// </summary>
        private Alignment2 Edge;
        private double Thickness2;
        private double rotation;
        /// <summary>
        /// Returned by IsReversed and shown as item 16.
        /// </summary>
        private bool IsClosed;
        private bool IsVisible;
        private bool IsLocked;
        /// <summary>
        /// Shown as item 19; when true, index 20 (Weight) joins GetExtendedOrder.
        /// </summary>
        private bool IsSolid;
        private double Weight;
        /// <summary>
        /// Mesh handles added to the scene; ClearSections removes each one from the scene before
        /// emptying the list.
        /// </summary>
        private List<ResourceHandle> Fragments;
        private bool hasChanges;
        private int Repeat;
        private double tolerance;
        /// <summary>
        /// Its value picks the first entry of item 23, and only Middle, Top and Bottom fill that
        /// entry.
        /// </summary>
        private Alignment Travel;
        private BoundsMerger planner;
        private bool hasCache;

        /// <summary>
        /// Replaces the cutter reference; nothing here checks the argument, so null simply clears
        /// it.
        /// </summary>
        public void SetProfile(MillCutter profile)
        {
            cutter = profile;
        }

        public override double GetDepth()
        {
            // Runs before Gap is read, so the returned depth reflects whatever
            // ComputeNearestDistance does to the current state.
            ComputeNearestDistance();
            return Gap;
        }

        public override bool IsReversed()
        {
            return IsClosed;
        }

        public override bool CanRender()
        {
            // Only the Outline style opts out; Solid, None and any other value give true. IsActive
            // and IsFinal apply the same test.
            switch (mode)
            {
                case FillStyle.Outline:
                    return false;

                default:
                    return true;
            }
        }

        public override bool IsActive()
        {
            switch (mode)
            {
                case FillStyle.Outline:
                    return false;

                default:
                    return true;
            }
        }

        public override bool IsFinal()
        {
            switch (mode)
            {
                case FillStyle.Outline:
                    return false;

                default:
                    return true;
            }
        }

        public override double GetMaxValue()
        {
            return Pitch;
        }

        /// <summary>
        /// Sets the defaults for a new operation: vertical engraving, solid fill, inverted and
        /// flipped but not mirrored, closed paths, weight 100, repeat 10, and empty layer, handle,
        /// stroke and fragment lists. The name joins a translated base text with the next document
        /// instance id, so each new instance gets a numbered name.
        /// </summary>
        public ToolpathGenerator(VertexBufferManager manager)
            : base(manager)
        {
            model = OperationKind.Engrave3D;
            engraveMethod = TORVITRO.Cam.Engrave3DMethod.Vertical;
            mode = FillStyle.Solid;
            IsInverted = true;
            angleOffset = 0.5;
            IsFlipped = true;
            IsMirrored = false;
            closedPaths = true;
            KeyIds = null;
            canEdit = true;
            // Kept apart from the base scene field; Clone and ClearSections use the base scene
            // instead.
            context = manager;
            name = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.ResolveString(1017064499)), StringDecoder.ResolveString(1017064589), Document2.NextInstanceId().ToString(), 514, 633);
            IsReady = true;
            cellSize = 0.0;
            columnCount = 0;
            currentPass = 0;
            Height = 0.0;
            Strokes = new List<GridMesher>();
            IsEnabled = true;
            Bias = 0.0;
            Layers = new List<DrawingItem>();
            handles = new List<ShapeGroup2>();
            IsLocked = false;
            IsSolid = false;
            IsVisible = true;
            Weight = 100.0;
            Fragments = new List<ResourceHandle>();
            Repeat = 10;
            planner = new BoundsMerger();
            hasCache = true;
        }

        /// <summary>
        /// Handles are detached and sections cleared before the base class disposes its own state.
        /// </summary>
        public override void Dispose()
        {
            DetachHandles();
            ClearSections();
            base.Dispose();
        }

        /// <summary>
        /// Removes every fragment mesh from the scene and lets each grid mesher commit its patches.
        /// Both lists are then emptied, so a second call finds nothing to remove, and the base
        /// sections are cleared last.
        /// </summary>
        public override void ClearSections()
        {
            foreach (ResourceHandle handle in Fragments)
            {
                scene.RemoveMesh(handle);
            }
            Fragments.Clear();
            foreach (GridMesher stroke in Strokes)
            {
                stroke.CommitPatches();
            }
            Strokes.Clear();
            base.ClearSections();
        }

        public override VertexBufferManager GetScene()
        {
            return base.GetScene();
        }

        public override void SetScene(VertexBufferManager manager)
        {
            // The base takes the new manager first; each grid mesher then gets the same manager,
            // so strokes built earlier follow the change of scene.
            base.SetScene(manager);
            foreach (GridMesher stroke in Strokes)
            {
                stroke.Tessellator(manager);
            }
        }

        /// <summary>
        /// Builds a new generator on the same scene. Constructor defaults apply, and this method
        /// copies none of the settings of the current instance.
        /// </summary>
        protected override Shape3D Clone()
        {
            return new ToolpathGenerator(scene);
        }

        /// <summary>
        /// Returns text that is already translated, unlike MethodText and PatternText, whose
        /// results GetItem translates.
        /// </summary>
        private string ModeToText(FillStyle value)
        {
            switch (value)
            {
                case FillStyle.Solid:
                    return Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998798));
                case FillStyle.Outline:
                    return Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053324));
                default:
                    return Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432762));
            }
        }

        /// <summary>
        /// Maps matching text back to Outline or Solid; unmatched text yields None, which
        /// ModeToText shows through its default branch.
        /// </summary>
        private FillStyle TextToMode(string text)
        {
            if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053325)), 604, 558))
            {
                return FillStyle.Outline;
            }
            if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(StringDecoder.DecryptString2(687115708)), 24, 106))
            {
                return FillStyle.Solid;
            }
            return FillStyle.None;
        }

        private string MethodText()
        {
            switch (engraveMethod)
            {
                case TORVITRO.Cam.Engrave3DMethod.Horizontal:
                    return StringDecoder.DecodeString4(1467998904);
                case TORVITRO.Cam.Engrave3DMethod.Vertical:
                    return StringDecoder.DecodeString2(1906432520);
                default:
                    return StringDecoder.DecodeString4(1467998781);
            }
        }

        /// <summary>
        /// Unmatched text falls back to Horizontal, the same result as the first test, so the
        /// method can only return Horizontal or Vertical.
        /// </summary>
        private TORVITRO.Cam.Engrave3DMethod TextToMethod(string text)
        {
            if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(StringDecoder.DecodeString6(224054102)), 68, 54))
            {
                return TORVITRO.Cam.Engrave3DMethod.Horizontal;
            }
            if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(StringDecoder.DecryptString(1890623495)), 880, 770))
            {
                return TORVITRO.Cam.Engrave3DMethod.Vertical;
            }
            return TORVITRO.Cam.Engrave3DMethod.Horizontal;
        }

        private string PatternText()
        {
            switch (Edge)
            {
                case Alignment2.Default:
                    return StringDecoder.DecryptString2(687115711);
                case Alignment2.Left:
                    return StringDecoder.DecodeString3(1540053326);
                case Alignment2.Right:
                    return StringDecoder.DecryptString2(687115710);
                case Alignment2.Custom:
                    return StringDecoder.DecodeString3(1540053327);
                default:
                    return StringDecoder.ResolveString(1017064632);
            }
        }

        /// <summary>
        /// Left and Right are matched through StringsEqual while Custom uses plain string equality;
        /// any other text gives Default.
        /// </summary>
        private Alignment2 TextToPattern(string text)
        {
            if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998903)), 253, 143))
            {
                return Alignment2.Left;
            }
            if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660606)), 765, 655))
            {
                return Alignment2.Right;
            }
            if (text == Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998902)))
            {
                return Alignment2.Custom;
            }
            return Alignment2.Default;
        }

        /// <summary>
        /// Puts property indices that depend on the current settings ahead of the base list: 3 when
        /// mirrored, 14 and 15 (Thickness2 and rotation) when the alignment is Custom, and 20 when
        /// solid. For example, a mirrored generator with Custom alignment that is not solid gives
        /// 3, 14, 15 followed by the base indices.
        /// </summary>
        public override int[] GetExtendedOrder()
        {
            List<int> list = new List<int>();
            if (IsMirrored)
            {
                list.Add(3);
            }
            if (Edge == Alignment2.Custom)
            {
                list.Add(14);
                list.Add(15);
            }
            if (IsSolid)
            {
                list.Add(20);
            }
            list.AddRange(base.GetExtendedOrder());
            return list.ToArray();
        }

        /// <summary>
        /// Index order must match GetLabel and stay below GetPropertyCount. Choice properties
        /// return string arrays with the current selection first and the options after it; the
        /// other properties are returned as boxed bools, doubles and one int.
        /// </summary>
        public override object GetItem(int index)
        {
            switch (index)
            {
                case 0:
                    return new string[3]
                    {
                        ModeToText(mode),
                        ModeToText(FillStyle.Outline),
                        ModeToText(FillStyle.Solid)
                    };
                case 1:
                    return new string[3]
                    {
                        Localizer.Creator.Translate(MethodText()),
                        Localizer.Creator.Translate(StringDecoder.DecodeString(540082032)),
                        Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660590))
                    };
                case 2:
                    return IsMirrored;
                case 3:
                    return IsInverted;
                case 4:
                    return IsFlipped;
                case 5:
                    return Bias;
                case 6:
                    return Pitch;
                case 7:
                    return Margin;
                case 8:
                    return Offset;
                case 9:
                    return Density;
                case 10:
                    // Items 10 to 12 expose the X, Y and Z of the origin through separate helper
                    // calls that take the point by reference.
                    return global::Geometry.CurvePath.ExtractX(ref origin, 3, 102);
                case 11:
                    return ImageLibrary.GetY(ref origin, 648, 735);
                case 12:
                    return PrintSettings.GetPointZ(ref origin, 791, 804);
                case 13:
                    return new string[5]
                    {
                        Localizer.Creator.Translate(PatternText()),
                        Localizer.Creator.Translate(StringDecoder.DecryptString2(687115711)),
                        Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998903)),
                        Localizer.Creator.Translate(StringDecoder.Decrypt(957506121)),
                        Localizer.Creator.Translate(StringDecoder.DecodeString6(224054177))
                    };
                case 14:
                    return Thickness2;
                case 15:
                    return rotation;
                case 16:
                    return IsClosed;
                case 17:
                    return IsVisible;
                case 18:
                    return IsLocked;
                case 19:
                    return IsSolid;
                case 20:
                    return Weight;
                case 21:
                    return Repeat;
                case 22:
                    return tolerance;
                case 23:
                    {
                        // Four entries: the text for the current travel value first, then three
                        // options.
                        string[] travelOptions = new string[4];
                        // Only Middle, Top and Bottom set the first entry; any other Travel value
                        // leaves it null.
                        switch (Travel)
                        {
                            case Alignment.Middle:
                                travelOptions[0] = Localizer.Creator.Translate(StringDecoder.DecryptString(1890623514));
                                break;
                            case Alignment.Top:
                                travelOptions[0] = Localizer.Creator.Translate(StringDecoder.DecryptString(1890623519));
                                break;
                            case Alignment.Bottom:
                                travelOptions[0] = Localizer.Creator.Translate(StringDecoder.DecryptString(1890623492));
                                break;
                        }
                        travelOptions[1] = Localizer.Creator.Translate(StringDecoder.DecryptString2(687115697));
                        travelOptions[2] = Localizer.Creator.Translate(StringDecoder.Decrypt(957506228));
                        travelOptions[3] = Localizer.Creator.Translate(StringDecoder.DecodeString(540082055));
                        return travelOptions;
                    }
                case 24:
                    return hasCache;

                default:
                    return base.GetItem(index);
            }
        }

        /// <summary>
        /// Captions follow the same index order as GetItem, and indices past 24 go to the base
        /// class.
        /// </summary>
        public override string GetLabel(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecryptString2(687115696);
                case 1:
                    return StringDecoder.DecodeString(540082047);
                case 2:
                    return StringDecoder.DecryptString(1890623493);
                case 3:
                    return StringDecoder.Decrypt(957506232);
                case 4:
                    return StringDecoder.DecodeString5(1434660601);
                case 5:
                    return StringDecoder.DecryptString2(687115681);
                case 6:
                    return StringDecoder.DecodeString(540082057);
                case 7:
                    return StringDecoder.DecryptString(1890623502);
                case 8:
                    return StringDecoder.Decrypt(957506235);
                case 9:
                    return StringDecoder.DecodeString5(1434660361);
                case 10:
                    return StringDecoder.DecryptString2(687115680);
                case 11:
                    return StringDecoder.DecodeString(540082056);
                case 12:
                    return StringDecoder.DecryptString(1890623503);
                case 13:
                    return StringDecoder.Decrypt(957506234);
                case 14:
                    return StringDecoder.DecodeString5(1434660602);
                case 15:
                    return StringDecoder.DecryptString2(687115699);
                case 16:
                    return StringDecoder.DecodeString(540082046);
                case 17:
                    return StringDecoder.DecryptString(1890623490);
                case 18:
                    return StringDecoder.Decrypt(957506221);
                case 19:
                    return StringDecoder.DecodeString5(1434660591);
                case 20:
                    return StringDecoder.DecryptString2(687115698);
                case 21:
                    return StringDecoder.DecodeString(540082045);
                case 22:
                    return StringDecoder.DecryptString(1890623500);
                case 23:
                    return StringDecoder.Decrypt(957506229);
                case 24:
                    return StringDecoder.DecodeString5(1434660603);

                default:
                    return base.GetLabel(index);
            }
        }

        /// <summary>
        /// Counts indices 0 to 24, which GetItem and GetLabel handle here; a new case in those
        /// methods must raise this number too.
        /// </summary>
        public override int GetPropertyCount()
        {
            return 25;
        }

        /// <summary>
        /// Starts a nested dispatcher loop on the calling thread. The call returns only after the
        /// frame's Continue is set to false, and queued dispatcher work keeps running in the
        /// meantime.
        /// </summary>
        internal static void PushDispatcherFrame(System.Windows.Threading.DispatcherFrame frame, int check1, int check2)
        {
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }
    }
}
