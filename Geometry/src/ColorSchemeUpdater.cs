/*
 * Exposes a relief operation as a sketch element with 17 indexed parameters, read through GetParam
 * and GetParamName and written through TrySetParam. It keeps a list of picked shapes, a list of
 * voxel grids and a set of numeric settings. Most setters that change geometry raise both dirty
 * flags and call Reset2, so a later rebuild sees the new values. Teardown is ordered: Dispose runs
 * HookShapes, then OnCreated releases and clears the grids, and only then runs base.Dispose.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Geometry
{
    public partial class ColorSchemeUpdater:SketchElement
    {
       #region Fields
      /// <summary>
      /// Shapes added through ApplyHandles; AddUniqueItem keeps each shape in the list only once.
      /// </summary>
      private List<Shape2>segments2;
      private List<ElementGroup>layers;
        private List<RenderBatch> baseEdges;
        /// <summary>
        /// Grids owned by this element: OnCreated removes each grid's fragments and empties the
        /// list, and the Material2 setter passes the manager to each grid.
        /// </summary>
        private List<VoxelGrid> segments;
        private List<List<List<SegmentPath>>> gridVertices;
        private List<SegmentPath> outline;
        /// <summary>
        /// Point3D is a struct field, so parameters 7 to 9 can assign origin.X, Y and Z in place.
        /// </summary>
        private Point3D origin;
        private Rect3D bounds;
        private Color color;
        private double depthScale;
        private double radius;
        private double lift;
        private double sizeZ;
        /// <summary>
        /// Used only as the fallback when converting the value for parameter 2.
        /// </summary>
        private double smoothness = 0.5;
        private bool flipped = true;
        private MillTool cutter;
        private LinkedList<MeshFace>[][] edgeGrid;
        private bool closed = true;
        /// <summary>
        /// Most geometry setters raise isDirty and dirty together; parameter 1 raises only dirty
        /// and parameter 10 raises only isDirty.
        /// </summary>
        private bool isDirty = true;
        private bool isBusy;
        private List<long> frameTicks = null;
        private GeometryManager  renderContext;
        private bool isEnabled;
        /// <summary>
        /// Set by the constructor and again by parameters 12 and 13.
        /// </summary>
        private bool loaded;
        private double minValue;
        private int startIndex, endIndex;
        private double lastSizeZ;
        private bool dirty;
        private double lastValue;
        private double cornerRadius;
        /// <summary>
        /// Selects the state key and decides whether index 11 is reported by GetIndices or by
        /// GetFlatIndices.
        /// </summary>
        private Alignment fillMode;
        private double gap;
        private double baseZ, markerSize, halfExtent, angle;
        private AlignMode drawMode;
        private bool isInteractive = true;
       #endregion
      [System.Runtime.CompilerServices.SpecialName]
      public void SetTransform(MillTool tool) { cutter = tool; }

      [System.Runtime.CompilerServices.SpecialName]
      public override bool IsPrintable() { return true; }
      [System.Runtime.CompilerServices.SpecialName]
      public override double Weight() { return this.cornerRadius; } 
      #region Infrastructure
      public ColorSchemeUpdater(GeometryManager manager) : base(manager)
      {
         this.Kind = OperationKind.Relief;
         // The label joins a translated resource string, a second string and the next page id; the
         // two trailing integers are passed through unchanged.
         this.Label=SyntaxColorizer.JoinThree(Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973886)),StringDecoder.ResolveString2(2082973810),PageManager.NextId().ToString(),472,452);
         this.CanDelete = true;
            // Keeps its own reference to the manager that was also handed to the base constructor.
            this.renderContext = manager;
            this.loaded =true;
            this.minValue = 0;
            this.startIndex = this.endIndex = 0;
            this.lastSizeZ = 0;
            // The lists are created here, so later code can iterate them without null checks.
            this.segments = new List<VoxelGrid>();
            this.dirty = true;
            this.lastValue = 0;
            this.segments2 = new List<Shape2>();
            this.layers = new List<ElementGroup>();
      }
      /// <summary>
      /// The grid release in OnCreated runs before base.Dispose, so the grids are emptied while the
      /// base element still exists.
      /// </summary>
      public override void Dispose()      {
         this.HookShapes();
         this.OnCreated();
         base.Dispose();
      }
      public override void OnCreated()      {
         // Each grid's fragments are removed before the list is cleared; clearing first would drop
         // the references needed for removal.
         foreach (var grid in segments) { grid.RemoveFragments(); }
         this.segments.Clear();
         base.OnCreated();
      }
      [System.Runtime.CompilerServices.SpecialName]
      public override GeometryManager Material2() { return base.Material2(); }
   [System.Runtime.CompilerServices.SpecialName]
      public override void Material2(GeometryManager manager) {
           base.Material2(manager);
      foreach (var grid in segments) { grid.SetScene(manager);  }
      }
      protected override SketchElement CreateInstance()
      {
         // The new instance shares the same Material, but none of this element's parameter values
         // are copied here.
         return new ColorSchemeUpdater(this.Material);
      }
      #endregion

      #region Properties
      #region Sketc plane
      /// <summary>
      /// Maps fillMode to an untranslated key for the first entry of parameter 10; any value
      /// outside the four cases falls through to the default key.
      /// </summary>
      private string GetStateKey()
      {
         switch (this.fillMode)
         {
            case Alignment.Top: return StringDecoder.Decode(1825513671);
            case Alignment.Front: return StringDecoder.DecodeString5(1122166556);
            case Alignment.Side: return StringDecoder.Decode(1825513672);
            case Alignment.Free: return StringDecoder.DecodeString5(1122166557);
         }
         return StringDecoder.DecodeString3(1419167300);
      }
      /// <summary>
      /// Compares the text with translated keys for Front, Side and Free; any text that matches
      /// none of them, including Top's, yields Top.
      /// </summary>
      private Alignment ParseRenderMode(string text)
      {
         if (text == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434075))) { return Alignment.Front; }
         if (text == Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973781))) { return Alignment.Side; }
         if (text == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434074))) { return Alignment.Free; }
         return Alignment.Top;
      }
      #endregion
      /// <summary>
      /// Always reports 13, and reports 11 too unless the plane is Free. For example, Top gives
      /// [13, 11] and Free gives [13].
      /// </summary>
      public override int[] GetIndices()
      {
         List<int> indices = new List<int>();
         indices.Add(13);
         if (this.fillMode != Alignment.Free)
         {
                    indices.Add(11);
                }
            return indices.ToArray();
      }
      /// <summary>
      /// With Free, 11 comes first and is followed by the base indices; otherwise only the base
      /// indices are returned. Index 11 therefore moves between the two lists as the plane changes.
      /// </summary>
      public override int[] GetFlatIndices()
      {
            List<int> indices = new List<int>();
            if (this.fillMode == Alignment.Free)
            {
                indices.Add(11);
            }
            indices.AddRange(base.GetFlatIndices());
            return indices.ToArray();
        }
      public override void ApplyHandles(List<Shape2> shapes) {
         // HookShapes runs before the new shapes are added, then AttachNodes runs once the whole
         // batch is in and the element is selected.
         this.HookShapes();
         foreach (var shape in shapes) { this.AddUniqueItem(shape);}
         this.AttachNodes();
         this.IsSelected = true;
      }
      public void AddUniqueItem(Shape2 shape)
      {
            // A duplicate is not added again, but its edges are still passed to CollectExtents.
            if(!this.segments2.Contains(shape)) { this.segments2.Add(shape); }
            this.CollectExtents(shape.GetEdges());
      }
      #region Properties
      /// <summary>
      /// Handles indices 0 to 16 and sends any other index to the base class; indices 7 to 9 return
      /// the separate origin components.
      /// </summary>
      public override object GetParam(int index) {
         switch (index)
         {
            case 0: return this.flipped;
            case 1: return this.closed;
            case 2: return this.lastValue;
            case 3: return this.depthScale;
            case 4: return this.radius;
            case 5: return this.lift;
            case 6: return this.sizeZ;
            case 7: return this.origin.X;
            case 8: return this.origin.Y;
            case 9: return this.origin.Z;
            case 10:
               // The first entry is the current plane, translated; the remaining four are fixed,
               // translated options.
               return new string[] {
                  Localizer.ResourceLookup.Translate(this.GetStateKey()),
                  Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166552)),
                  Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209554)),
                  Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167285)),
                  Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434074)) };
            case 11: return this.gap;
            case 12: return this.markerSize;
            case 13: return this.baseZ;
            case 14: return this.angle;
            case 15:
               // The first slot holds the current draw mode; it stays null if drawMode matches
               // none of the three cases.
               string[] modes = new string[4];
               switch (this.drawMode)
               {
                  case AlignMode.Center: modes[0] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167284)); break;
                  case AlignMode.Left: modes[0] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167271)); break;
                  case AlignMode.Right: modes[0] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167287)); break;
               }
               modes[1] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434077));
               modes[2] = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819646));
               modes[3] = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166553));
               return modes;
            case 16: return this.isInteractive;
        }
        return base.GetParam(index);
      }
      /// <summary>
      /// Each name lines up with the same index in GetParam and TrySetParam.
      /// </summary>
      public override string GetParamName(int index)
      {
            switch (index)
            {
                case 0: return StringDecoder.DecodeString5(1122166532);
                case 1: return StringDecoder.DecodeString3(1419167286);
                case 2: return StringDecoder.ResolveString3(1195819579);
                case 3: return StringDecoder.DecodeString2(673209538);
                case 4: return StringDecoder.DecodeString4(877434058);
                case 5: return StringDecoder.DecodeString5(1122166554);
                case 6: return StringDecoder.DecodeString3(1419167265);
                case 7: return StringDecoder.ResolveString3(1195819578);
                case 8: return StringDecoder.DecodeString2(673209405);
                case 9: return StringDecoder.DecodeString4(877434057);
                case 10: return StringDecoder.DecodeString5(1122166555);
                case 11: return StringDecoder.DecodeString3(1419167281);
                case 12: return StringDecoder.ResolveString3(1195819581);
                case 13: return StringDecoder.DecodeString2(673209404);
                case 14: return StringDecoder.DecodeString4(877434056);
                case 15: return StringDecoder.DecodeString5(1122166756);
                case 16: return StringDecoder.DecodeString3(1419167280);
            }
          return base.GetParamName(index);

      }
      public override int ParamCount()
        {
            // Matches the 17 indices, 0 to 16, that this class handles before deferring to the
            // base.
            return 17;
     }
      /// <summary>
      /// Cases 0, 1 and 16 return true; every other handled case returns false, whether or not it
      /// stored a new value.
      /// </summary>
      public override bool TrySetParam(int index, object value)
      {
         double newLastValue, newDepthScale, newRadius;
         string planeText;
         Alignment plane;
         double newLift, newSizeZ, newX, newY, newZ;
         double newGap, newMarkerSize, newBaseZ, newAngle;
         string modeText;
         switch (index)
         {
            case 0:
               this.flipped = (bool)value;
               return true;
            case 1: 
               this.closed = (bool)value;
               this.dirty = true;
               return true;
            case 2:
               // After conversion and AbsoluteValue, the check !(x >= 0) rejects negatives and NaN
               // but allows zero, unlike parameters 3 to 6, which need a value above zero.
               newLastValue = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.smoothness), 876, 886);
               if (!(newLastValue >= 0)) { return false; }
               // An equal value returns early, so setting the same number twice changes nothing.
               if (newLastValue == this.lastValue) { return false; }
               this.lastValue = newLastValue;
               return false;
            case 3: 
               newDepthScale = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.depthScale), 887, 877);
               // The !(x > 0) form rejects zero, negative values and NaN, because any comparison
               // with NaN is false.
               if (!(newDepthScale > 0)) {  return false; }
               if (newDepthScale == this.depthScale) { return false; }
               this.depthScale = newDepthScale;
               return false;
            case 4: 
               newRadius = MeshBuilder.AbsoluteValue(LayoutBase.ToDouble(value, this.radius), 137, 147);
               if (!(newRadius > 0)) { return false; }
               if (newRadius == this.radius) { return false; }
               this.radius = newRadius;
               // Radius, lift and height all raise both flags and call Reset2, so geometry gets
               // rebuilt.
               this.isDirty = true;
               this.dirty = true;
               this.Reset2();
               return false;
            case 5:
               newLift = MeshBuilder.AbsoluteValue(LayoutBase.ToDouble(value, this.lift), 994, 1016);
               if (!(newLift > 0)) {  return false; }
               if (newLift == this.lift) { return false; }
               this.lift = newLift;
               this.isDirty = true;
               this.dirty = true;
               this.Reset2();
               return false;
            case 6:
               newSizeZ = MeshBuilder.AbsoluteValue(LayoutBase.ToDouble(value, this.sizeZ), 70, 92);
               if (!(newSizeZ > 0)) {  return false; }
               if (newSizeZ == this.sizeZ) { return false; }
               this.sizeZ = newSizeZ;
               this.isDirty = true;
               this.dirty = true;
               this.Reset2();
               return false;
            case 7:
               newX = LayoutBase.ToDouble(value, this.origin.X);
               // Origin components have no range check; an unchanged value returns before Reset2
               // runs.
               if (newX == this.origin.X) return false;
               this.origin.X = newX;
               this.isDirty = true;
               this.dirty = true;
               this.Reset2();
               return false;
            case 8:
               newY = LayoutBase.ToDouble(value, this.origin.Y);
                if (newY == this.origin.Y) return false;
                this.origin.Y = newY;
               this.isDirty = true;
               this.dirty = true;
               this.Reset2();
               return false;
            case 9:
               newZ = LayoutBase.ToDouble(value, this.origin.Z);
                if (newZ == this.origin.Z) return false;
                this.origin.Z = newZ;
               this.isDirty = true;
               this.dirty = true;
               this.Reset2();
               return false;
            case 10:
               // The value must be an array whose first element is the plane text; a value of any
               // other type fails the cast and throws.
               planeText = (string)((Array)value).GetValue(0);
               if (planeText == null) { return false; }
               // The text must pass this name match before it is parsed into a plane.
               if (!Drill2.MatchesName(planeText, StringDecoder.DecodeString2(673209530), 491, 460))
               {
                  return false;
               }
               plane = this.ParseRenderMode(planeText);
               if (plane == this.fillMode) { return false; }
               this.fillMode = plane;
               // A plane change raises isDirty but leaves dirty as it was, unlike the other
               // geometry setters.
               this.isDirty = true;
               this.Reset2();
               return false;
            case 11:
               newGap = LayoutBase.ToDouble(value, this.gap);
               // Gap accepts any number, including negative values and zero, with no range check.
               if (newGap == this.gap) { return false; }
               this.gap = newGap;
               this.isDirty = true;
               this.dirty = true;
               this.Reset2();
               return false;
            case 12:
               newMarkerSize = LayoutBase.ToDouble(value, this.markerSize);
               if (newMarkerSize == this.markerSize) { return false; }
               this.markerSize = newMarkerSize;
               this.isDirty = true;
               this.dirty = true;
               // Marker size and base height (case 13) also set loaded before resetting.
               this.loaded = true;
               this.Reset2();
               return false;
            case 13:
               newBaseZ = LayoutBase.ToDouble(value, this.baseZ);
               if (newBaseZ == this.baseZ) { return false; }
               this.baseZ = newBaseZ;
               this.isDirty = true;
               this.dirty = true;
               this.loaded = true;
               this.Reset2();
               return false;
            case 14:
               newAngle = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, this.angle), 841, 851);
               if (!(newAngle > 0)) { return false; }
               // There is no equality check here, so any positive angle is stored again even when
               // it is unchanged.
               this.angle = newAngle;
               return false;
            case 15:
               // ToString is called on the first element, so a null element throws here.
               modeText = ((Array)value).GetValue(0).ToString();
               // Only the Left and Center texts are matched; every other text, including an
               // unknown one, selects Right.
               if (modeText == Localizer.ResourceLookup.Translate(StringDecoder.DecryptString(65597358)))
               {
                  this.drawMode = AlignMode.Left;
               }
               else if (modeText == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166547)))
               {
                  this.drawMode = AlignMode.Center;
               }
               else
               {
                  this.drawMode = AlignMode.Right;
               }
               return false;
            case 16:
               // Like case 0, the value is cast straight to bool, so a boxed non-bool throws
               // InvalidCastException.
               this.isInteractive = (bool)value;
               return true;
        }
        // Indices outside 0 to 16 are handled by the base class.
        return base.TrySetParam(index, value);
      }
        #endregion
        #endregion
    }
}
