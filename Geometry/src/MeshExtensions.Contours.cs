using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The contour-list helpers the operations call: the same work as the outline-list helpers
    /// above, done on Contour (edges are ArcEdge) and Outline lists.
    /// </summary>
    public static partial class MeshExtensions
    {
        /// <summary>
        /// Splits each contour into its closed loops at the points where its edges meet or cross
        /// (Contour.Combine in the given mode). A contour without such a point, for which Combine
        /// gives no loop, stays as it is.
        /// </summary>
        public static List<Contour> ClipToPlane(List<Contour> contours, EdgeMode mode)
        {
            var result = new List<Contour>();
            foreach (Contour contour in contours)
            {
                List<Contour> loops = contour.Combine(mode);
                if (loops.Count == 0)
                {
                    result.Add(contour);
                }
                else
                {
                    result.AddRange(loops);
                }
            }
            return result;
        }

        /// <summary>
        /// A copy of the list with every contour cloned, so the copies can be changed freely.
        /// </summary>
        public static List<Contour> ToAlternateList(List<Contour> contours)
        {
            var result = new List<Contour>();
            foreach (Contour contour in contours)
            {
                result.Add(contour.Clone());
            }
            return result;
        }

        /// <summary>
        /// Reverses the list order and passes the flag to ReverseDirection on each contour.
        /// </summary>
        public static void ReverseAndSetFlag(List<Contour> contours, bool flag)
        {
            if (contours.Count > 0)
            {
                contours.Reverse();
            }
            foreach (Contour contour in contours)
            {
                contour.ReverseDirection(flag);
            }
        }

        /// <summary>
        /// Rotates each contour after the first so that it starts at the edge whose start point
        /// lies closest to the start of the contour before it.
        /// </summary>
        public static void SimplifyOutline(List<Contour> contours)
        {
            for (int index = 1; index < contours.Count; index++)
            {
                Contour current = contours[index];
                Point3D start = contours[index - 1][0].StartPoint();
                int nearest = 0;
                double nearestDistance = Point3DExtensions.DistanceSquared(start, current[0].StartPoint());
                for (int edge = 1; edge < current.Count; edge++)
                {
                    double distance = Point3DExtensions.DistanceSquared(start, current[edge].StartPoint());
                    if (distance < nearestDistance)
                    {
                        nearest = edge;
                        nearestDistance = distance;
                    }
                }
                if (nearest > 0)
                {
                    current.RotateStart(nearest);
                }
            }
        }

        /// <summary>
        /// Reads a count and that many contours, appending them to the list.
        /// </summary>
        public static void ReadElements(List<Contour> contours, BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int index = 0; index < count; index++)
            {
                var contour = new Contour();
                contour.ReadFrom(reader);
                contours.Add(contour);
            }
        }

        public static void WriteElements(List<Contour> contours, BinaryWriter writer)
        {
            writer.Write(contours.Count);
            foreach (Contour contour in contours)
            {
                contour.WriteTo(writer);
            }
        }

        public static void WriteNamedElements(BinaryWriter writer, string name, List<Contour> contours)
        {
            writer.Write(name);
            WriteElements(contours, writer);
        }

        public static List<Contour> ToStandardList(List<Outline> outlines)
        {
            var result = new List<Contour>();
            foreach (Outline outline in outlines)
            {
                result.Add(outline.ToContour());
            }
            return result;
        }

        public static List<Outline> ToVariantList(List<Contour> contours)
        {
            var result = new List<Outline>();
            foreach (Contour contour in contours)
            {
                result.Add(contour.ToChain());
            }
            return result;
        }

        /// <summary>
        /// Pairs contours that JoinWith combines and replaces each pair with its parts; passes
        /// repeat on the parts and the remaining contours until a pass combines nothing or nothing
        /// remains. The input list is not changed, but each contour's cache is reset.
        /// </summary>
        public static List<Contour> MergePolygons(List<Contour> contours)
        {
            var result = new List<Contour>();
            var remaining = new List<Contour>(contours);
            var split = new List<Contour>();
            foreach (Contour contour in contours)
            {
                contour.Reset();
            }
            JoinPass(remaining, split);
            while (split.Count > 0 && remaining.Count > 0)
            {
                remaining.AddRange(split);
                split.Clear();
                JoinPass(remaining, split);
            }
            result.AddRange(split);
            result.AddRange(remaining);
            return result;
        }

        private static void JoinPass(List<Contour> remaining, List<Contour> split)
        {
            for (int first = 0; first < remaining.Count - 1; first++)
            {
                for (int second = first + 1; second < remaining.Count; second++)
                {
                    var parts = remaining[first].JoinWith(remaining[second]);
                    if (parts.Count > 0)
                    {
                        // The higher index is removed first so the lower index stays valid.
                        remaining.RemoveAt(second);
                        remaining.RemoveAt(first);
                        split.AddRange(parts);
                    }
                }
            }
        }

        public static List<PointList> ToPointLists(List<Contour> contours)
        {
            var result = new List<PointList>();
            foreach (Contour contour in contours)
            {
                result.Add(contour.ToPoints());
            }
            return result;
        }

        /// <summary>
        /// Puts every edge of every contour at the given height.
        /// </summary>
        public static void ApplyScaleToAll(List<Contour> contours, double z)
        {
            foreach (Contour contour in contours)
            {
                contour.OffsetAll(z);
            }
        }

        /// <summary>
        /// Reads contour groups stored by WriteElementGroups (a group count, then each group's
        /// contour count and contours) and adds them to the list.
        /// </summary>
        public static void ReadElementGroups(List<List<Contour>> groups, BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int index = 0; index < count; index++)
            {
                List<Contour> group = new List<Contour>();
                int contours = reader.ReadInt32();
                for (int i = 0; i < contours; i++)
                {
                    Contour contour = new Contour();
                    contour.ReadFrom(reader);
                    group.Add(contour);
                }
                groups.Add(group);
            }
        }

        /// <summary>
        /// Writes the group count, then each group's contour count and contours.
        /// </summary>
        public static void WriteElementGroups(List<List<Contour>> groups, BinaryWriter writer)
        {
            writer.Write(groups.Count);
            foreach (List<Contour> group in groups)
            {
                writer.Write(group.Count);
                foreach (Contour contour in group)
                {
                    contour.WriteTo(writer);
                }
            }
        }

        /// <summary>
        /// A helper the obfuscator moved into this class; the two trailing ints are ignored.
        /// </summary>
        internal static void SetLightDiffuse(ref SlimDX.Direct3D9.Light light, SlimDX.Color4 color, int key1, int key2)
        {
            light.Diffuse = color;
        }
    }
}
