/*
 * Turns the shapes of a chosen element group into segment paths and caches those paths between
 * slice passes. The group, a merge flag (IsNew) and a winding flag (Mirror) are exposed as three
 * indexed parameters and stored as tagged fields in the binary file. Any other index or tag is
 * passed on to the base class. Slice builds the path list once per cache lifetime by splitting
 * shapes into words, building paths per word, setting their winding and optionally merging them.
 * OnBeforeSave clears the cache, so the next Slice rebuilds it. Small static helpers map the XOR
 * of two integers to colours and wrap window title, mouse-enter and text-length calls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Geometry
{
    public class PageCache : SketchElement
    {
        /// <summary>
        /// Group whose shapes are sliced and returned as handles. It is set by SetItems, by
        /// parameter 0 or by the group-name tag read from file.
        /// </summary>
        private ElementGroup Text;
        /// <summary>
        /// Stays null until the first Slice and again after OnBeforeSave; while it is non-null,
        /// Slice reuses it.
        /// </summary>
        private List<SegmentPath> cachedData;
        /// <summary>
        /// Passed to SetClockwise on every path built in Slice. The constructor reads its starting
        /// value from a settings lookup.
        /// </summary>
        private bool Mirror;

        public void SetItems(ElementGroup Text)
        {
            this.Text = Text;
        }

        public override bool CanEdit2()
        {
            // The element counts as editable only when the group holds more than 1000 entries, so
            // exactly 1000 gives false.
            return this.Text.Count > 1000;
        }

        public PageCache(GeometryManager host) : base(host)
        {
            Kind = OperationKind.PageCache;
            // The label combines a localized resource string with the next id from PageManager.
            Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString5(1122166771)), StringDecoder.DecodeString5(1122166634), PageManager.NextId().ToString(), 415, 387);
            Mirror = FontFactory.Api.GetBool(StringDecoder.DecodeString4(877433905), true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override SketchElement CreateInstance()
        {
            return new PageCache(Material);
        }

        public override object GetParam(int Index)
        {
            switch (Index)
            {
                case 0: {
                // The array has one slot more than the catalog has groups. Slot 0 holds the
                // current group's name and the rest list every group, so 3 groups give a length of
                // 4.
                string[] a = new string[this.Stroke.GetPageManager().GetCatalog().GetGroups().Count + 1];
                a[0] = this.Text.GetName();
                for (int i = 0; i < this.Stroke.GetPageManager().GetCatalog().GetGroups().Count; i++) {
                    a[i + 1] = this.Stroke.GetPageManager().GetCatalog().GetGroups()[i].GetName();
                }
                return a;
            }
                case 1: return IsNew;
                case 2: return Mirror;
                default: return base.GetParam(Index);
            }
        }

        public override string GetParamName(int Index)
        {
            switch (Index)
            {
                case 0: return StringDecoder.DecodeString3(1419167339);
                case 1: return StringDecoder.ResolveString3(1195819742);
                case 2: return StringDecoder.DecodeString2(673209555);
                default: return base.GetParamName(Index);
            }
        }

        public override int ParamCount()
        {
            // The three parameters of this class come before the base parameters in the count.
            return 3 + base.ParamCount();
        }

        public override bool TrySetParam(int Index, object NewValue)
        {
            switch (Index)
            {
                // Only element 0 of the incoming array is used, matching slot 0 of GetParam, and
                // the group is resolved by name through the catalog.
                case 0: this.Text = this.Stroke.GetPageManager().GetCatalog().GetGroups().FindByName((string)CurveGeometry.GetArrayValue((Array)NewValue, 0, 164, 227)); return true;
                case 1: IsNew = (bool)NewValue; return true;
                case 2:
                    Mirror = (bool)NewValue;
                    return true;
                default: return base.TrySetParam(Index, NewValue);
            }
        }

        protected override void OnReadExtra(System.IO.BinaryReader fromFile, string Value, DrillDocument Version)
        {
            // A null tag means there is nothing to read. Tags that match none of the three
            // branches are ignored here.
            if (Value == null) return;
            if (MeshBuilder.StringEquals(Value, StringDecoder.DecodeString(1266591376), 177, 154))
            {
                IsNew = PririTra.Script.Drill.ReadFlag(fromFile, 917, 1000);
            }
            else if (MeshBuilder.StringEquals(Value, StringDecoder.DecodeString3(1419167450), 196, 239))
            {
                this.Text = this.Stroke.GetPageManager().GetCatalog().GetGroups().FindByName(fromFile.ReadString());
            }
            else if (MeshBuilder.StringEquals(Value, StringDecoder.ResolveString2(2082973803), 54, 29))
            {
                Mirror = fromFile.ReadBoolean();
            }
        }

        protected override void OnWriteExtra(System.IO.BinaryWriter writer)
        {
            // The group is saved by name only and is looked up again in the catalog when the file
            // is read back.
            PointSerializer.WriteBool(writer, StringDecoder.ResolveString2(2082973871), IsNew);
            PointSerializer.WriteString(writer, StringDecoder.DecodeString3(1419167450), this.Text.GetName());
            PointSerializer.WriteBool(writer, StringDecoder.DecodeString2(673209491), Mirror);
        }

        public override void OnBeforeSave()
        {
            // Dropping the cache forces Slice to rebuild the paths from the current group after
            // saving.
            cachedData = null;
        }

        public override List<SegmentPath> Slice(double x, double scale, double y, double angle)
        {
            // The cache keeps the untrimmed paths; each call sets them to this pass's depth in
            // place and returns freshly trimmed paths in a new list.
            if (cachedData != null)
            {
                List<SegmentPath> result = new List<SegmentPath>();
                foreach (SegmentPath path in cachedData)
                {
                    // On the first call the paths were already scaled while being built, and the
                    // recursive call scales them again here.
                    path.ScaleSegments(scale);
                    result.Add(this.Trim(path, x, scale, y, angle));
                }
                return result;
            }

            cachedData = new List<SegmentPath>();
            List<Shape2> shapes = new List<Shape2>();
            foreach (Shape2 shape in Text)
            {
                shapes.Add(shape);
            }
            // Each group returned by SplitPaths is built into paths on its own.
            List<List<Shape2>> words = Shape2.SplitPaths(shapes, false);
            foreach (List<Shape2> word in words)
            {
                List<SegmentPath> paths = this.BuildPath(word);
                foreach (SegmentPath D in paths)
                {
                    D.SetClockwise(Mirror);
                    D.ScaleSegments(scale);
                    cachedData.Add(D);
                }
            }
            // Merging runs after all words are built and replaces the cache, so later hits reuse
            // the merged set rather than the per-word paths.
            if (IsNew)
            {
                cachedData = this.MergePaths(cachedData);
            }
            // The recursive call now finds the cache filled and takes the trimming branch, so the
            // first call returns the same kind of trimmed result as later calls.
            return this.Slice(x, scale, y, angle);
        }

        public override List<Shape2> GetHandles()
        {
            return this.Text.ToList();
        }

        internal static System.Windows.Media.Color ColorFor(int first, int second)
        {
            // With first 5 and second 37, the XOR is 32, which gives LightGray. Any XOR outside 32
            // to 41 throws.
            switch (second ^ first)
            {
                case 32: return Colors.LightGray;
                case 33: return Colors.MistyRose;
                case 34: return Colors.Salmon;
                case 35: return Colors.Fuchsia;
                case 36: return Colors.BurlyWood;
                case 37: return Colors.Gold;
                case 38: return Colors.DarkKhaki;
                case 39: return Colors.DarkGreen;
                case 40: return Colors.PaleTurquoise;
                case 41: return Colors.SteelBlue;
                default: throw new ArgumentOutOfRangeException("second");
            }
        }

        /// <summary>
        /// The first and second arguments are not used here, nor in the next two helpers.
        /// </summary>
        internal static void SetWindowTitle(Window window, string title, int first, int second)
        {
            window.Title = title;
        }

        internal static void AttachMouseEnter(UIElement element, MouseEventHandler handler, int first, int second)
        {
            element.MouseEnter += handler;
        }

        internal static int MeasureText(string text, int first, int second)
        {
            // Returns the character count, not a measured width.
            return text.Length;
        }

        /// <summary>
        /// Colours of the axes and the colour names: key1 XOR key2 of 45 gives cyan, 46 magenta, any
        /// other (42) green.
        /// </summary>
        internal static System.Windows.Media.Color GetColor(int key1, int key2)
        {
            switch (key2 ^ key1)
            {
                case 45:
                    return Colors.Cyan;
                case 46:
                    return Colors.Magenta;
                default:
                    return Colors.Green;
            }
        }

        internal static System.Windows.Media.Color GetNamedColor(int key1, int key2)
        {
            // Uses the same XOR rule as GetColor, so an XOR of 45 gives Cyan.
            return GetColor(key1, key2);
        }

        internal static System.Windows.Media.Color ColorByKey(int key1, int key2)
        {
            // Also delegates to GetColor. An XOR of 46 gives Magenta and anything else Green.
            return GetColor(key1, key2);
        }
    }
}
