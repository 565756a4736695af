/*
 * An outline that also holds child outlines, so a tree nested by MergeNodes can be flattened back
 * into polygons, either outer-first or inner-first.
 */
namespace Geometry {
    using System.Collections.Generic;
    using System.Xml.Serialization;
    public class OutlineNode : Outline2 {
        public List<OutlineNode> Children;
        public OutlineNode() {
            Children = new List<OutlineNode>();
        }

        /// <summary>
        /// Copies every segment, the closed flag and the tag of the given outline, then calls
        /// ResetGeometry once the segments are in place.
        /// </summary>
        public OutlineNode(Outline2 outline) {
            LinkedListNode<ArcSegment> i = outline.First;
            this.isClosed = outline.IsClosed;
            this.tag = outline.Tag;
            for (; i != null; i = i.Next) {
                AddLast(i.Value);
            }
            Children = new List<OutlineNode>();
            ResetGeometry();
        }
        /// <summary>
        /// Depth-first walk: with outerFirst true each parent's polygon comes before its
        /// descendants', otherwise it comes after them.
        /// </summary>
        public List<Polygon2> IsClosed(bool outerFirst = true) {
            List<Polygon2> result;
            result = new List<Polygon2>();
            if (outerFirst) {
                result.Add(ToSegmentList());
            }
            foreach (var child in this.Children) {
                result.AddRange(child.IsClosed(outerFirst));
            }
            if (!outerFirst) {
                result.Add(ToSegmentList());
            }
            return result;
        }
        public List<Polygon2> CollectSegmentsWithFlag(bool flag, bool ownFirst = true) {
            List<Polygon2> result;
            Polygon2 own;
            result = new List<Polygon2>();
            own = ToSegmentList();
            own.IsClosed2(flag);
            if (ownFirst) {
                result.Add(own);
            }
            foreach (var child in this.Children) {
                // The flag flips at each level: a root called with true passes false to its
                // children and true again to its grandchildren.
                result.AddRange(child.CollectSegmentsWithFlag(!flag, ownFirst));
            }
            if (!ownFirst) {
                result.Add(own);
            }
            return result;
        }
    }
}
