/*
 * Nodes of a tree over geometry. Branch nodes wrap an ArcSegment or an ArcEdge and own a
 * ChildNodes list. Leaf nodes mark a position on their parent's segment and add themselves to that
 * parent's list when built. SortChildren then orders a parent's children along that segment.
 */
namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.Windows.Media.Media3D;
    public partial class GraphNode {
        public bool IsLeaf = false;
        public ArcSegment Payload;
        public System.Windows.Media.Media3D.Point3D Position;
        public List<GraphNode> ChildNodes;
        public GraphNode Parent;
        public NodeKind Tag;
        public System.Collections.Generic.LinkedListNode<GraphNode> ListNode;
        public bool IsMarked = false;
        // The merger's nodes hold an ArcEdge; their crossings take it from the parent node too.
        public ArcEdge Segment;
        public bool IsChild { get { return this.IsLeaf; } set { this.IsLeaf = value; } }
        public bool IsVisited { get { return this.IsMarked; } set { this.IsMarked = value; } }
        public List<GraphNode> Children { get { return this.ChildNodes; } set { this.ChildNodes = value; } }
        /// <summary>
        /// The parent is reached through listNode.Value, whose ChildNodes must already exist, as
        /// the other constructors create it. The leaf copies the parent's Payload and Segment so
        /// comparers can read them from the child, and its own ChildNodes stays null.
        /// </summary>
        public GraphNode(System.Collections.Generic.LinkedListNode<GraphNode> listNode, System.Windows.Media.Media3D.Point3D position) {
            ListNode = listNode;
            this.Payload = listNode.Value.Payload;
            this.Segment = listNode.Value.Segment;
            Position = position;
            this.IsLeaf = true;
            ListNode.Value.ChildNodes.Add(this);
        }
        public GraphNode(ArcEdge segment) {
            this.Segment = segment;
            ChildNodes = new List<GraphNode>();
            this.IsLeaf = false;
        }
        public GraphNode(ArcSegment payload) {
            this.Payload = payload;
            ChildNodes = new List<GraphNode>();
            this.IsLeaf = false;
        }
        public void SortChildren() {
            // NodeComparer reads Payload, so nodes built from an ArcEdge, which have none, are
            // sorted with PositionComparer2 instead.
            if (this.Payload == null) {
                ChildNodes.Sort(new PositionComparer2());
                return;
            }
            ChildNodes.Sort(new NodeComparer());
        }
        public override string ToString() {
            return string.Format(StringDecoder.DecodeString(1390533589), this.IsLeaf, Tag, this.Payload, Position);
        }
    }
}
