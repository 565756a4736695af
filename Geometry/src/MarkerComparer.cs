/*
 * Orders markers by ascending Position.X, so markers with equal X compare as 0 and no other field
 * is consulted. A null marker throws NullReferenceException when Position is read.
 */
using System.Collections.Generic;

namespace Geometry
{
    internal sealed partial class MarkerComparer : IComparer<Marker>
    {
        public int Compare(Marker first, Marker second)
        {
            int result;
            if (first.Position.X < second.Position.X)
            {
                result = -1;
            }
            else
            {
                if (first.Position.X <= second.Position.X)
                {
                    return 0;
                }
                result = 1;
            }
            return result;
        }
    }
}
