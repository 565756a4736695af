/*
 * ContourMapView is a SketchElement of kind ContourMap that exposes 17 indexed parameters through
 * GetParam, GetParamName and TrySetParam, and hands any other index to the base class. Most
 * setters that change geometry (offset, margins, origin coordinates, mode, height, padding,
 * thickness) raise the dirty flags and call Restart. Display-only values such as width, opacity
 * and alignment are stored without a restart. Strokes holds VoxelGrid objects: the Material2
 * setter passes them the element's manager, and OnCreated tears them down. ApplyHandles replaces
 * the Layers shapes through DetachLayers and AddChild, then runs AddAllSegments.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public partial class ContourMapView : SketchElement
    {
        /// <summary>
        /// Shapes registered through AddChild, kept free of duplicates by a Contains check before
        /// each add.
        /// </summary>
        private List<Shape2> Layers;
        private List<ElementGroup> layers;
        private List<RenderBatch> Shapes;
        /// <summary>
        /// Grids that follow the element's manager through the Material2 setter; OnCreated empties
        /// the list after calling RemoveFragments on each one.
        /// </summary>
        private List<VoxelGrid> Strokes;
        private List<List<List<SegmentPath>>> GroupedPaths;
        private List<SegmentPath> FlatPoints;
        /// <summary>
        /// Origin whose X, Y and Z components are read and written as parameters 7, 8 and 9 through
        /// helper calls that take the point by ref, so the struct field is updated in place.
        /// </summary>
        private Point3D origin;
        private Rect3D bounds;
        private Color FillColor3;
        private double Width;
        private double Offset;
        private double MarginLeft;
        private double MarginTop;
        /// <summary>
        /// Set to 0.5 in the constructor; TrySetParam uses it as the conversion fallback for
        /// parameter 2.
        /// </summary>
        private double tolerance;
        private bool IsVisible3;
        /// <summary>
        /// Stored by SetTransform; nothing else in this class reads or changes it.
        /// </summary>
        private MillTool cutter;
        private LinkedList<MeshFace>[][] edgeGrid;
        private bool IsLocked4;
        /// <summary>
        /// Raised by every geometry-changing setter, including a mode change, which does not touch
        /// IsDirty3.
        /// </summary>
        private bool isDirty;
        private bool isActive;
        private List<long> Timestamps;
        private GeometryManager context;
        private bool isBusy;
        private bool IsLoaded;
        private double weight;
        private int rowIndex;
        private int columnIndex;
        private double Scale4;
        /// <summary>
        /// Second dirty flag, raised with isDirty by most geometry setters and also by toggling
        /// parameter 1.
        /// </summary>
        private bool IsDirty3;
        private double Rotation;
        private double Depth5;
        /// <summary>
        /// Mode selected through parameter 10; the Free value moves index 11 from GetIndices to
        /// GetFlatIndices.
        /// </summary>
        private Alignment Kind2;
        private double Height;
        private double Thickness;
        private double Padding;
        private double halfExtent;
        private double Opacity;
        /// <summary>
        /// Text alignment set through parameter 15; any text that matches neither of the two
        /// checked labels becomes Right.
        /// </summary>
        private AlignMode Alignment;
        private bool UseCache;

        /// <summary>
        /// Stores the tool reference only; it triggers no dirty flag or restart.
        /// </summary>
        public void SetTransform(MillTool tool)
        {
            this.cutter = tool;
        }

        public override bool IsPrintable()
        {
            return true;
        }

        /// <summary>
        /// Reports Depth5 as the element's weight; the separate weight field is not used here.
        /// </summary>
        public override double Weight()
        {
            return this.Depth5;
        }

        /// <summary>
        /// Both dirty flags start true and the layer and stroke lists start empty. Shapes,
        /// GroupedPaths and FlatPoints are not created here, so they stay null until assigned
        /// elsewhere.
        /// </summary>
        public ContourMapView(GeometryManager manager) : base(manager)
        {
            base.Kind = OperationKind.ContourMap;
            this.IsVisible3 = true;
            this.tolerance = 0.5;
            this.IsLocked4 = true;
            this.isDirty = true;
            this.Timestamps = null;
            this.CanDelete = true;
            this.context = manager;
            // The label joins a translated prefix, a second resource string and the number
            // returned by PageManager.NextId(), so each new view carries a numbered label.
            this.Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973763)), StringDecoder.ResolveString2(2082973810), PageManager.NextId().ToString(), 729, 709);
            this.IsLoaded = true;
            this.weight = 0.0;
            this.rowIndex = 0;
            this.columnIndex = 0;
            this.Scale4 = 0.0;
            this.Strokes = new List<VoxelGrid>();
            this.IsDirty3 = true;
            this.Rotation = 0.0;
            this.Layers = new List<Shape2>();
            this.layers = new List<ElementGroup>();
            this.UseCache = true;
        }

        /// <summary>
        /// Detaches the layers first, then clears the stroke grids through OnCreated, and only then
        /// releases the base element.
        /// </summary>
        public override void Dispose()
        {
            this.DetachLayers();
            this.OnCreated();
            base.Dispose();
        }

        /// <summary>
        /// Each grid's RemoveFragments runs before the list is cleared, so no grid is dropped with
        /// its fragments still attached; an empty list just falls through to the base call.
        /// </summary>
        public override void OnCreated()
        {
            foreach (VoxelGrid grid in this.Strokes)
            {
                grid.RemoveFragments();
            }
            this.Strokes.Clear();
            base.OnCreated();
        }

        public override GeometryManager Material2()
        {
            return base.Material2();
        }

        /// <summary>
        /// The base element takes the manager first, then every grid currently in Strokes gets the
        /// same manager through SetScene. Grids added later are not updated by this setter.
        /// </summary>
        public override void Material2(GeometryManager value)
        {
            base.Material2(value);
            foreach (VoxelGrid grid in this.Strokes)
            {
                grid.SetScene(value);
            }
        }

        /// <summary>
        /// Makes a fresh view on the same manager; the constructor defaults apply, and no parameter
        /// values are copied here.
        /// </summary>
        protected override SketchElement CreateInstance()
        {
            return new ContourMapView(base.Material);
        }

        /// <summary>
        /// Maps Kind2 to an untranslated resource key; GetParam translates it. Any value outside
        /// the four listed cases gets the fallback key.
        /// </summary>
        private string GetModeName()
        {
            switch (this.Kind2)
            {
                case global::Geometry.Alignment.Default:
                    return StringDecoder.Decode(1825513671);

                case global::Geometry.Alignment.Horizontal:
                    return StringDecoder.DecodeString5(1122166556);

                case global::Geometry.Alignment.Vertical:
                    return StringDecoder.Decode(1825513672);

                case global::Geometry.Alignment.Free:
                    return StringDecoder.DecodeString5(1122166557);
            }
            return StringDecoder.DecodeString3(1419167300);
        }

        /// <summary>
        /// Turns a translated mode label back into an Alignment by checking the three non-default
        /// labels in order. The first two go through MeshBuilder.StringEquals and the third uses
        /// plain string equality. For example, text equal to the translated Free label returns
        /// Free, and unmatched text returns Default.
        /// </summary>
        private Alignment ParseMode(string text)
        {
            if (MeshBuilder.StringEquals(text, Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434075)), 298, 257))
            {
                return global::Geometry.Alignment.Horizontal;
            }
            if (MeshBuilder.StringEquals(text, Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973781)), 473, 498))
            {
                return global::Geometry.Alignment.Vertical;
            }
            if (text == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434074)))
            {
                return global::Geometry.Alignment.Free;
            }
            return global::Geometry.Alignment.Default;
        }

        /// <summary>
        /// Always contains 13 and adds 11 unless the mode is Free. For example, Horizontal gives
        /// [13, 11] and Free gives [13].
        /// </summary>
        public override int[] GetIndices()
        {
            List<int> list = new List<int>();
            list.Add(13);
            if (this.Kind2 != global::Geometry.Alignment.Free)
            {
                list.Add(11);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Puts 11 first only in Free mode and then appends the base indices, so index 11 lands in
        /// exactly one of GetIndices and GetFlatIndices.
        /// </summary>
        public override int[] GetFlatIndices()
        {
            List<int> list = new List<int>();
            if (this.Kind2 == global::Geometry.Alignment.Free)
            {
                list.Add(11);
            }
            list.AddRange(base.GetFlatIndices());
            return list.ToArray();
        }

        /// <summary>
        /// Returns the current value for each index from 0 to 16 and defers any other index to the
        /// base class. Indices 10 and 15 return string arrays rather than scalars.
        /// </summary>
        public override object GetParam(int index)
        {
            switch (index)
            {
                case 0:
                    return this.IsVisible3;

                case 1:
                    return this.IsLocked4;

                case 2:
                    return this.Rotation;

                case 3:
                    return this.Width;

                case 4:
                    return this.Offset;

                case 5:
                    return this.MarginLeft;

                case 6:
                    return this.MarginTop;

                case 7:
                    // The three origin components come through separate helper reads of the same
                    // ref field.
                    return CoordinateReader.ReadX(ref this.origin, 284, 379);

                case 8:
                    return MainWindow.ReadPointY(ref this.origin, 640, 686);

                case 9:
                    return ArcShape3.ExtractZ(ref this.origin, 488, 393);

                case 10:
                    // The first entry is the translated name of the current mode and the four
                    // fixed options follow, so the selected option leads the list and appears
                    // twice.
                    return new string[] { Localizer.ResourceLookup.Translate(this.GetModeName()), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166552)), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209554)), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167285)), Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434074)) };

                case 11:
                    return this.Height;

                case 12:
                    return this.Padding;

                case 13:
                    return this.Thickness;

                case 14:
                    return this.Opacity;

                case 15:
                {
                    // If Alignment matches none of the three cases, labels[0] stays null while the
                    // three fixed option labels are still filled.
                    string[] labels = new string[4];
                    switch (this.Alignment)
                    {
                        case AlignMode.Left:
                            labels[0] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167284));
                            break;

                        case AlignMode.Center:
                            labels[0] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167271));
                            break;

                        case AlignMode.Right:
                            labels[0] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167287));
                            break;
                    }
                    labels[1] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434077));
                    labels[2] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819646));
                    labels[3] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166553));
                    return labels;
                }

                case 0x10:
                    return this.UseCache;
            }
            return base.GetParam(index);
        }

        /// <summary>
        /// Gives the resource key that names each parameter in the same order as GetParam; the keys
        /// come back untranslated.
        /// </summary>
        public override string GetParamName(int index)
        {
            switch (index)
            {
                case 0:
                    return StringDecoder.DecodeString5(1122166532);

                case 1:
                    return StringDecoder.DecodeString3(1419167286);

                case 2:
                    return StringDecoder.ResolveString3(1195819579);

                case 3:
                    return StringDecoder.DecodeString2(673209538);

                case 4:
                    return StringDecoder.DecodeString4(877434058);

                case 5:
                    return StringDecoder.DecodeString5(1122166554);

                case 6:
                    return StringDecoder.DecodeString3(1419167265);

                case 7:
                    return StringDecoder.ResolveString3(1195819578);

                case 8:
                    return StringDecoder.DecodeString2(673209405);

                case 9:
                    return StringDecoder.DecodeString4(877434057);

                case 10:
                    return StringDecoder.DecodeString5(1122166555);

                case 11:
                    return StringDecoder.DecodeString3(1419167281);

                case 12:
                    return StringDecoder.ResolveString3(1195819581);

                case 13:
                    return StringDecoder.DecodeString2(673209404);

                case 14:
                    return StringDecoder.DecodeString4(877434056);

                case 15:
                    return StringDecoder.DecodeString5(1122166756);

                case 0x10:
                    return StringDecoder.DecodeString3(1419167280);
            }
            return base.GetParamName(index);
        }

        /// <summary>
        /// Seventeen parameters, indices 0 through 16, which matches the cases handled in the three
        /// switch methods.
        /// </summary>
        public override int ParamCount()
        {
            return 0x11;
        }

        /// <summary>
        /// Returns true only for the boolean parameters 0, 1 and 16, or whatever the base returns
        /// for other indices. Every numeric and list case returns false whether or not it stored a
        /// value. The boolean casts throw InvalidCastException for a non-bool value.
        /// </summary>
        public override bool TrySetParam(int index, object value)
        {
            switch (index)
            {
                case 0:
                    this.IsVisible3 = (bool) value;
                    return true;

                case 1:
                    this.IsLocked4 = (bool) value;
                    this.IsDirty3 = true;
                    return true;

                case 2:
                {
                    // The current tolerance, not the current rotation, is the conversion fallback.
                    // The result is passed through MeshBuilder.AbsoluteValue, and a changed
                    // rotation is stored without dirty flags or a restart.
                    double rotation = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.tolerance), 929, 955);
                    if (rotation >= 0.0)
                    {
                        if (rotation != this.Rotation)
                        {
                            this.Rotation = rotation;
                        }
                        return false;
                    }
                    return false;
                }
                case 3:
                {
                    // Width must come out strictly positive, so zero is rejected and the old width
                    // kept. A change sets no dirty flag and calls no Restart.
                    double width = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.Width), 753, 747);
                    if (width > 0.0)
                    {
                        if (width != this.Width)
                        {
                            this.Width = width;
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                case 4:
                {
                    // Offset and the two margins follow the same pattern: a strictly positive
                    // value that differs from the stored one is saved, both dirty flags go up and
                    // Restart runs. For example, 2.5 replacing 1.0 triggers a restart, while 0
                    // leaves everything unchanged.
                    double offset = MeshBuilder.AbsoluteValue(LayoutBase.ParseDouble(value, this.Offset), 495, 501);
                    if (offset > 0.0)
                    {
                        if (offset != this.Offset)
                        {
                            this.Offset = offset;
                            this.isDirty = true;
                            this.IsDirty3 = true;
                            this.Restart();
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                case 5:
                {
                    double marginLeft = MeshBuilder.AbsoluteValue(LayoutBase.ParseDouble(value, this.MarginLeft), 213, 207);
                    if (marginLeft > 0.0)
                    {
                        if (marginLeft != this.MarginLeft)
                        {
                            this.MarginLeft = marginLeft;
                            this.isDirty = true;
                            this.IsDirty3 = true;
                            this.Restart();
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                case 6:
                {
                    double marginTop = MeshBuilder.AbsoluteValue(LayoutBase.ParseDouble(value, this.MarginTop), 618, 624);
                    if (marginTop > 0.0)
                    {
                        if (marginTop != this.MarginTop)
                        {
                            this.MarginTop = marginTop;
                            this.isDirty = true;
                            this.IsDirty3 = true;
                            this.Restart();
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                case 7:
                {
                    // The current X coordinate is ParseDouble's fallback. Unlike offset and
                    // margins there is no sign check, so zero and negative coordinates are
                    // accepted whenever they differ from the stored value.
                    double x = LayoutBase.ParseDouble(value, CoordinateReader.ReadX(ref this.origin, 378, 285));
                    if (x != CoordinateReader.ReadX(ref this.origin, 246, 145))
                    {
                        ElementGroup.SetPointX(ref this.origin, x, 84, 109);
                        this.isDirty = true;
                        this.IsDirty3 = true;
                        this.Restart();
                        return false;
                    }
                    return false;
                }
                case 8:
                {
                    double y = LayoutBase.ParseDouble(value, MainWindow.ReadPointY(ref this.origin, 1006, 960));
                    if (y != MainWindow.ReadPointY(ref this.origin, 816, 798))
                    {
                        StateTracker.SetY(ref this.origin, y, 345, 267);
                        this.isDirty = true;
                        this.IsDirty3 = true;
                        this.Restart();
                        return false;
                    }
                    return false;
                }
                case 9:
                {
                    double z = LayoutBase.ParseDouble(value, ArcShape3.ExtractZ(ref this.origin, 338, 307));
                    if (z != ArcShape3.ExtractZ(ref this.origin, 553, 584))
                    {
                        ItemListView.SetDepth(ref this.origin, z, 165, 149);
                        this.isDirty = true;
                        this.IsDirty3 = true;
                        this.Restart();
                        return false;
                    }
                    return false;
                }
                case 10:
                {
                    // Takes the first element of the incoming array, as GetParam index 10 places
                    // the selection first. It must pass Drill2.MatchesName against a resource key
                    // before ParseMode runs. A changed mode raises only isDirty before Restart.
                    string mode = (string) CurveGeometry.GetArrayValue((Array) value, 0, 616, 559);
                    if (mode != null)
                    {
                        if (Drill2.MatchesName(mode, StringDecoder.DecodeString2(673209530), 351, 376))
                        {
                            Alignment kind = this.ParseMode(mode);
                            if (kind != this.Kind2)
                            {
                                this.Kind2 = kind;
                                this.isDirty = true;
                                this.Restart();
                            }
                        }
                    }
                    return false;
                }
                case 11:
                {
                    // Height has no sign or range check; any parsed value that differs from the
                    // stored one, zero included, is saved and restarts the element.
                    double height = LayoutBase.ParseDouble(value, this.Height);
                    if (height != this.Height)
                    {
                        this.Height = height;
                        this.isDirty = true;
                        this.IsDirty3 = true;
                        this.Restart();
                    }
                    return false;
                }
                case 12:
                {
                    // Padding and thickness also set IsLoaded back to true along with both dirty
                    // flags before restarting.
                    double padding = LayoutBase.ParseDouble(value, this.Padding);
                    if (padding != this.Padding)
                    {
                        this.Padding = padding;
                        this.isDirty = true;
                        this.IsDirty3 = true;
                        this.IsLoaded = true;
                        this.Restart();
                    }
                    return false;
                }
                case 13:
                {
                    double thickness = LayoutBase.ParseDouble(value, this.Thickness);
                    if (thickness != this.Thickness)
                    {
                        this.Thickness = thickness;
                        this.isDirty = true;
                        this.IsDirty3 = true;
                        this.IsLoaded = true;
                        this.Restart();
                    }
                    return false;
                }
                case 14:
                {
                    // Any strictly positive result is stored, even one equal to the current
                    // opacity, and nothing is marked dirty.
                    double opacity = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.Opacity), 654, 660);
                    if (opacity > 0.0)
                    {
                        this.Opacity = opacity;
                    }
                    return false;
                }
                case 15:
                {
                    // Uses the first array element's text. An empty array throws
                    // IndexOutOfRangeException and a null element throws NullReferenceException.
                    // Anything other than the two checked labels, including an empty string,
                    // selects Right.
                    string alignment = ((Array) value).GetValue(0).ToString();
                    if (alignment == Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597358)))
                    {
                        this.Alignment = AlignMode.Center;
                    }
                    else if (alignment == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166547)))
                    {
                        this.Alignment = AlignMode.Left;
                    }
                    else
                    {
                        this.Alignment = AlignMode.Right;
                    }
                    return false;
                }
                case 0x10:
                    this.UseCache = (bool) value;
                    return true;
            }
            return base.TrySetParam(index, value);
        }

        /// <summary>
        /// Detaches the existing layers before adding the new shapes, so the result reflects only
        /// this call's list. Duplicate entries are skipped by AddChild. AddAllSegments runs once
        /// after every shape is in place, and the element is then marked selected.
        /// </summary>
        public override void ApplyHandles(List<Shape2> shapes)
        {
            this.DetachLayers();
            foreach (Shape2 shape in shapes)
            {
                this.AddChild(shape);
            }
            this.AddAllSegments();
            base.IsSelected = true;
        }

        public void AddChild(Shape2 shape)
        {
            // Only a shape added for the first time passes its edges to SetBoundedItems, so
            // repeated calls never register the same edges twice.
            if (!this.Layers.Contains(shape))
            {
                this.Layers.Add(shape);
                this.SetBoundedItems(shape.GetEdges());
            }
        }
    }
}
