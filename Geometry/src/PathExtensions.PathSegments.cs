/*
 * Tests whether a point lies inside a closed path of line and arc segments, and writes and reads
 * such paths as binary. IsPointInside accepts points inside any circle or arc sector before it
 * falls back to an even-odd ray cast over the segment start points. The writers nest Int32 counts
 * around segments, and the readers consume that layout in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;

namespace Geometry
{
    public static partial class PathExtensions
    {
        /// <summary>
        /// Points within the radius of a full circle count as inside without the ray cast. So do
        /// points within an arc's radius that lie strictly between its endpoint angles.
        /// </summary>
        public static bool IsPointInside(this List<PathSegment> poly, Point p)
        {
            foreach (var edge in poly)
            {
                if (edge.IsFullCircle() && PointMath2.Distance(edge.Center(), p) <= edge.Radius())
                    return true;

                if (edge.IsCurved() && PointMath2.Distance(edge.Center(), p) <= edge.Radius())
                {
                    double t = PointMath2.Angle(edge.Center(), p), left = PointMath2.Angle(edge.Center(), edge.Start()), right = PointMath2.Angle(edge.Center(), edge.End());

                    // When left > right the accepted range wraps around, so t must be below right
                    // or above left. Angles exactly at an endpoint are excluded in both branches.
                    if (edge.IsClockwise())
                    {
                        if (left < right && t > left && t < right)
                            return true;
                        if (left > right && (t < right || t > left))
                            return true;
                    }
                    else
                    {
                        if (left > right && t < left && t > right)
                            return true;
                        if (left < right && (t < left || t > right))
                            return true;
                    }
                }
            }

            bool counter = false;
            // The appended closing segment supplies the last end point as an extra vertex for the
            // ray cast and is removed before returning. The caller's list is modified meanwhile,
            // and an empty list throws on the index lookup.
            poly.Add(new PathSegment(poly[poly.Count - 1].End(), poly[0].Start()));
            int j = poly.Count - 1;
            for (int i = 0; i < poly.Count; j = i++)
            {
                Point a = poly[i].Start(), b = poly[j].Start();
                // The edge from b to a toggles counter when it straddles the horizontal line
                // through p and p lies left of the crossing. For example, a=(0,0), b=(0,10) and
                // p=(-1,5) cross at x = 0, and -1 < 0 flips it.
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    counter = !counter;
            }
            poly.RemoveAt(poly.Count - 1);

            return counter;
        }

        public static PathSegment ReadSegment(this BinaryReader reader)
        {
            if (reader.ReadBoolean())
            {
                // Arguments evaluate left to right, so the three points are read in the order
                // WriteSegment wrote start, end and center.
                return new CircularArc(reader.ReadPoint(), reader.ReadPoint(), reader.ReadPoint(), reader.ReadBoolean());
            }
            else
            {
                return new PathSegment(reader.ReadPoint(), reader.ReadPoint());
            }
        }

        public static List<PathSegment> ReadSegmentList(this BinaryReader reader) 
        {
            List<PathSegment> result = new List<PathSegment>();

            int count = reader.ReadInt32();
            for(int i=0; i<count; i++)
                result.Add(reader.ReadSegment());

            return result;
        }

        public static List<List<PathSegment>> ReadSegmentLists(this BinaryReader reader)
        {
            List<List<PathSegment>> result = new List<List<PathSegment>>();

            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                result.Add(reader.ReadSegmentList());

            return result;  
        }

        public static void WriteNamedPaths(this BinaryWriter writer, string id, List<List<PathSegment>> data)
        {
            writer.Write(id);
            writer.WritePaths(data);
        }

        public static void WritePaths(this BinaryWriter writer, List<List<PathSegment>> data)
        {
            writer.Write(data.Count);
            foreach (var d in data)
                writer.WritePath(d);
        }
        public static void WritePath(this BinaryWriter writer, List<PathSegment> data)
        {
            writer.Write(data.Count);
            foreach (var d in data)
                writer.WriteSegment(d);
        }

        public static void WriteSegment(this BinaryWriter writer, PathSegment contour)
        {
            // The curved flag comes first so that ReadSegment knows whether a center and a
            // direction follow the two end points.
            writer.Write(contour.IsCurved());
            PointSerializer.WritePoint(writer, contour.Start());
            PointSerializer.WritePoint(writer, contour.End());
            if (contour.IsCurved())
            {
                PointSerializer.WritePoint(writer, contour.Center());
                writer.Write(contour.IsClockwise());
            }
        }
    }
}
