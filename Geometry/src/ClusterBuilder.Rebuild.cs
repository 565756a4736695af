/*
 * Rebuilds drawing items into converted figures on the active layer, or replaces text with line
 * segments. Each Arrange path copies its input, splits it into groups with SplitIntoGroups, turns
 * the groups into contours through ToPolylines, optionally merges or reshapes them, and converts
 * them. Inside a BeginUpdate/EndUpdate bracket it then removes the source groups, gives each
 * result the active layer's colour and layer, and clusters the results with a unit-dependent
 * threshold from GetScale. Each path calls BeginOperation before changing anything.
 * ArrangeDefault, ArrangeCompact and ArrangeOutline pass the `items` member to their worker
 * methods.
 */
namespace Geometry
{
    public partial class ClusterBuilder : ModelBase
    {
        public override System.Collections.Generic.List<DrawingItem> Arrange(
            System.Collections.Generic.List<DrawingItem> items)
        {
            this.BeginOperation();
            // Works on a copy, so the caller's list is not the one handed to SplitIntoGroups.
            var a = new System.Collections.Generic.List<DrawingItem>(items);
            var b = this.SplitIntoGroups(a);
            var c = this.ToPolylines(b);
            // FlattenGroups before conversion is the only step that separates Arrange from
            // ArrangeCore.
            c = BoundsMerger.FlattenGroups(c);
            var d = this.ConvertToContours(c);
            this.BeginUpdate();
            // b still holds the grouped source items, so exactly the items that were split are
            // removed.
            foreach (var e in b)
            {
                this.RemoveItems(e);
            }
            foreach (var g in d)
            {
                // Each result takes the active layer's colour, is finalised with Finish, and is
                // then placed on that layer.
                g.Color = this.GetActiveLayer().GetColor();
                g.Finish();
                g.Layer = this.GetActiveLayer();
            }
            // The threshold is 0.01 when the unit is millimetres and 0.001 for any other unit.
            this.ClusterByThreshold(d, this.GetScale(), true);
            this.EndUpdate();
            return d;
        }

        public override System.Collections.Generic.List<DrawingItem> ArrangeRotated(
            System.Collections.Generic.List<DrawingItem> items)
        {
            this.BeginOperation();
            var a = new System.Collections.Generic.List<DrawingItem>(items);
            var b = this.SplitIntoGroups(a);
            var c = this.ToPolylines(b);
            // CollapseGroups is used here where Arrange uses FlattenGroups.
            c = BoundsMerger.CollapseGroups(c);
            this.BeginUpdate();
            // Unlike Arrange, conversion runs after BeginUpdate, and every converted figure is
            // returned together.
            var d = new System.Collections.Generic.List<DrawingItem>();
            foreach (var e in c)
            {
                // Converting one contour at a time means the ClusterByThreshold call below only
                // groups figures that came from the same contour.
                var f = this.ConvertFigure(e);
                d.AddRange(f);
                foreach (var g in b)
                {
                    this.RemoveItems(g);
                }
                foreach (var h in f)
                {
                    h.Color = this.GetActiveLayer().GetColor();
                    h.Finish();
                    h.Layer = this.GetActiveLayer();
                }
                this.ClusterByThreshold(f, this.GetScale(), true);
            }

            this.EndUpdate();
            return d;
        }

        public System.Collections.Generic.List<DrawingItem> ArrangeDefault()
        {
            return this.ArrangeCore(items);
        }

        public System.Collections.Generic.List<DrawingItem> ArrangeCore(System.Collections.Generic.
            List<DrawingItem> items)
        {
            this.BeginOperation();
            var a = new System.Collections.Generic.List<DrawingItem>(items);
            var b = this.SplitIntoGroups(a);
            var c = this.ToPolylines(b);
            // Contours go straight to conversion with no merge step.
            var d = this.ConvertToContours(c);
            this.BeginUpdate();
            foreach (var e in b)
            {
                this.RemoveItems(e);
            }
            foreach (var f in d)
            {
                f.Color = this.GetActiveLayer().GetColor();
                f.Finish();
                f.Layer = this.GetActiveLayer();
            }
            this.ClusterByThreshold(d, this.GetScale(), true);
            this.EndUpdate();
            return d;
        }

        public System.Collections.Generic.List<DrawingItem> ArrangeCompact()
        {
            return this.BuildContours(items);
        }

        public System.Collections.Generic.List<DrawingItem> BuildContours(System.Collections.Generic.List<
            DrawingItem> items)
        {
            this.BeginOperation();
            var a = new System.Collections.Generic.List<DrawingItem>(items);
            var b = this.SplitIntoGroups(a);
            var c = this.ToPolylines(b);
            // A list of n points gives n-1 edges, so 4 points give 3 edges, and a list with 0 or 1
            // points leaves an empty contour.
            var d = MeshExtensions.ToPointLists(c);
            var e = new System.Collections.Generic.List<Contour>();
            foreach (var f in d)
            {
                var g = new Contour();
                for (var h = 0; h < f.Count - 1; h++)
                {
                    g.Add(new ArcEdge(f[h], f[h + 1], null));
                }
                e.Add(g);
            }
            // The rebuilt contours then go through the same conversion and layer handling as
            // ArrangeCore.
            var i = this.ConvertToContours(e);
            this.BeginUpdate();
            foreach (var j in b)
            {
                this.RemoveItems(j);
            }
            foreach (var l in i)
            {
                l.Color = this.GetActiveLayer().GetColor();
                l.Finish();
                l.Layer = this.GetActiveLayer();
            }
            this.ClusterByThreshold(i, this.GetScale(), true);
            this.EndUpdate();
            return i;
        }

        public System.Collections.Generic.List<DrawingItem> ArrangeOutline()
        {
            return this.BuildOutline(items);
        }

        public System.Collections.Generic.List<DrawingItem> BuildOutline(System.Collections.Generic.List<
            DrawingItem> items)
        {
            var a = new System.Collections.Generic.List<DrawingItem>();
            var b = new System.Collections.Generic.List<DrawingItem>();
            // Text items go to a, other items go to b unless they are images, and images go to
            // neither list.
            foreach (var c in items)
            {
                if (c.Transform == ElementKind.Text)
                {
                    a.Add(c);
                }
                else if (c.Transform != ElementKind.Image)
                {
                    b.Add(c);
                }
            }
            this.BeginOperation();
            var d = new System.Collections.Generic.List<DrawingItem>();
            this.BeginUpdate();
            foreach (var e in a)
            {
                // Each stroke is a point sequence, and each consecutive pair of points becomes one
                // two-point LineItem.
                var f = e.GetStrokes();
                foreach (var g in f)
                {
                    for (var i = 0; i < g.Count - 1; i++)
                    {
                        var h = new LineItem(StringDecoder.DecodeString5(1434660460), style, true);
                        h.AddPoint(g[i]);
                        h.AddPoint(g[i + 1]);
                        // The new lines take the colour and layer of their source text item, not
                        // of the active layer.
                        h.Color = e.Layer.GetColor();
                        h.Layer = e.Layer;
                        d.Add(h);
                    }
                }
            }
            // Finish runs only after every segment has been built.
            foreach (var j in d)
            {
                j.Finish();
            }
            // The text items are replaced by their segments, and only the new segments are
            // returned.
            this.RemoveItems(a);
            this.AddItems(d);
            this.AddItems(b);
            this.EndUpdate();
            return d;
        }

        protected double GetScale()
        {
            if (unit == TORVITRO.GraphicsUnit.Millimeter)
            {
                return 0.01;
            }
            return 0.001;
        }

        private System.Collections.Generic.List<Contour> ToPolylines(System.Collections.Generic.List<
            System.Collections.Generic.List<DrawingItem>> groups)
        {
            var a = new System.Collections.Generic.List<Contour>();
            foreach (var b in groups)
            {
                a.AddRange(this.BuildFiguresLegacy(b));
            }
            // c-- after RemoveAt makes the loop re-check index c, which now holds the next
            // element; with empty contours at 1 and 2, both are removed.
            for (var c = 0; c < a.Count; c++)
            {
                if (a[c].Count == 0)
                {
                    a.RemoveAt(c--);
                }
            }
            return a;
        }
    }
}
