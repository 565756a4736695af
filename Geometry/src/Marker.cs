/*
 * Holds one marker's point, its start and end arc segments, its linked-list node, its owning
 * outline and three state flags. ToString shows X and visibility.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    internal sealed class Marker
    {
        public ArcSegment Start;

        public Point3D Position;

        public LinkedListNode<ArcSegment> Link;

        public ArcSegment End;

        public Outline2 Owner;

        public bool IsVisible;

        public bool IsLocked;

        public bool IsSelected;

        public override string ToString()
        {
            // Joins X and IsVisible around a separator that StringDecoder produces at run time.
            return this.Position.X.ToString() + StringDecoder.DecryptString(428063221) + this.IsVisible;
        }

        /// <summary>The named colour key1 XOR key2 picks, from the same table as MotionBridge.ResolveColor.</summary>
        internal static System.Windows.Media.Color ResolveColor(int key1, int key2)
        {
            return MotionBridge.ResolveColor(key1, key2);
        }
    }
}
