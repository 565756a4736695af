/*
 * Represents segment nodes, which own a Children list, and point nodes lying on them; a point node
 * shares its parent's segment and adds itself to that parent's children.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class GraphNode
	{
		public bool IsChild;

		public ArcEdge Segment;

		public Point3D Position;

		public List<GraphNode> Children;

		public GraphNode Parent;

		public NodeKind Tag;

		public LinkedListNode<GraphNode> ListNode;

		public bool IsVisited;

		/// <summary>
		/// The list node must hold a segment node; a point node's own Children stays null.
		/// </summary>
		public GraphNode(LinkedListNode<GraphNode> node, Point3D position)
		{
			ListNode = node;
			Segment = node.Value.Segment;
			Position = position;
			this.IsChild = true;
			ListNode.Value.Children.Add(this);
		}

		public GraphNode(ArcEdge segment)
		{
			Segment = segment;
			Children = new List<GraphNode>();
			this.IsChild = false;
		}

		public void SortChildren()
		{
			// Orders the points from the segment start onward.
			Children.Sort(new PositionComparer2());
		}

		public override string ToString()
		{
			string arg = StringDecoder.Decrypt(957506473);
			return string.Format(arg, this.IsChild, Tag, Segment, Position);
		}
	}
}
