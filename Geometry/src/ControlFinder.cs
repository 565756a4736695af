using System.Collections.Generic;

namespace Geometry
{
    public static class ControlFinder
    {
        /// <summary>
        /// The segments of a connected path: a single shape gives its own polylines, several
        /// shapes are joined into one group in path order.
        /// </summary>
        public static List<List<PathSegment>> ToSegmentGroups(List<Shape2> path)
        {
            if (path.Count == 1)
            {
                return path[0].GetPolylines();
            }
            List<PathSegment> group = new List<PathSegment>();
            foreach (Shape2 shape in path)
            {
                foreach (List<PathSegment> polyline in shape.GetPolylines())
                {
                    group.AddRange(polyline);
                }
            }
            return new List<List<PathSegment>> { group };
        }
    }
}
