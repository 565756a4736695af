using System.Collections.Generic;

namespace Geometry
{
    public partial class SceneNode : ShapeChain
    {
        public List<SceneNode> Children;

        public SceneNode()
        {
            Children = new List<SceneNode>();
        }

        public SceneNode(ShapeChain node)
        {
            // Copies the chain element by element, along with its closed flag and tag, before
            // recomputing derived state.
            var n = node.First;
            this.isClosed = node.IsClosed;
            this.tag = node.Tag;
            while (n != null)
            {
                this.AddLast(n.Value);
                n = n.Next;
            }
            this.Children = new List<SceneNode>();
            this.Refresh();
        }

        /// <summary>
        /// Collects the paths of this node and of all nodes below it.
        /// </summary>
        /// <param name="parentFirst">If true, the path of a node comes before those of its children, otherwise after them.</param>
        /// <returns></returns>
        public List<SegmentPath> CollectPaths(bool parentFirst = true)
        {
            var lines = new List<SegmentPath>();
            // Parent-first puts a container before its contents; parent-last puts every child
            // before the shape that holds it.
            if (parentFirst) lines.Add(this.ToVertexList());
            foreach (var c in Children) lines.AddRange(c.CollectPaths(parentFirst));
            if (!parentFirst) lines.Add(this.ToVertexList());
            return lines;
        }

        /// <summary>
        /// Collects the paths of this node and of all nodes below it, alternating the winding at each level.
        /// </summary>
        /// <param name="clockwise">The winding given to the path of this node.</param>
        /// <param name="parentFirst">If true, the path of a node comes before those of its children, otherwise after them.</param>
        /// <returns></returns>
        public List<SegmentPath> CollectMirrored(bool clockwise, bool parentFirst = true)
        {
            var lines = new List<SegmentPath>();
            var path = this.ToVertexList();
            // Each level takes the opposite winding of its parent, so holes wind against their
            // outline, and islands inside holes wind with it again.
            path.SetClockwise(clockwise);
            if (parentFirst) lines.Add(path);
            // Recursion depth follows nesting depth.
            foreach (var c in Children) lines.AddRange(c.CollectMirrored(!clockwise, parentFirst));
            if (!parentFirst) lines.Add(path);
            return lines;
        }
    }
}
