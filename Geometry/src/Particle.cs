/*
 * Mutable record for one particle: its 3D position, links to two ArcEdge objects, its node in a
 * linked queue, an Outline kind and three flags.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;


namespace Geometry
{
    internal sealed class Particle
    {
        public ArcEdge parent;
        public Point3D position;
        public LinkedListNode<ArcEdge> queueNode;
        public ArcEdge target;
        public Outline kind;
        public bool isActive;
        public bool isVisible;
        public bool isSelected;

        public override string ToString()
        {
            return position.X.ToString() + "    " + isActive;
        }
    }
}
