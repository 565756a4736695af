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
            // Prints the horizontal position and the visibility flag, joined by the decoded
            // separator.
            return this.Position.X.ToString() + StringDecoder.DecryptString(428063221) + this.IsVisible;
        }
    }
}
