/*
 * Adds point-in-region tests, distance-based walking, trimming, stepping and binary persistence to
 * a polygon held as an ordered list of arc or line segments. ContainsPoint builds a sampled
 * outline once and keeps it in the points field. ResetCache clears that list and the cached
 * bounds, so it needs calling after segments change. The length-based methods sum GetLength over
 * the segments and call SplitByLength on the segment where a target distance falls. ReadSegments
 * and WriteSegments share one format: an Int32 count followed by each segment's own record.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Polygon2 : List<ArcSegment>
    {
        /// <summary>
        /// Expects at least one segment, since both branches read this[0].
        /// </summary>
        public bool ContainsPoint(Point3D point)
        {
            if (Count == 1)
            {
                // A lone arc is treated as a full circle, so the point is inside when it lies
                // within the radius of the centre.
                if (this[0].IsArc || this[0].IsLargeArc)
                {
                    return Point3DExtensions.Distance3D(this[0].GetCenterPoint(), point) <= this[0].Radius;
                }
                ArcSegment segment = this[0];
                Point3D start = segment.GetStartPoint();
                Point3D end = segment.GetEndPoint();
                if (Math.Abs(start.X - end.X) < CurveGeometry.Tolerance)
                {
                    return point.X < segment.GetStartPoint().X;
                }
                if (Math.Abs(start.Y - end.Y) < CurveGeometry.Tolerance)
                {
                    return point.Y < segment.GetStartPoint().Y;
                }
                bool intersects = false;
                Point3D crossing = CurveGeometry.IntersectLineSegments(this[0].GetStartPoint(), this[0].GetEndPoint(), point, ref intersects);
                // For a slanted line, an arc is built through the start, the end and the midpoint
                // pushed one segment length along the bearing from the returned crossing to the
                // point. A sweep over 180 degrees decides the side.
                ArcSegment arc = new ArcSegment(this[0].GetStartPoint(), Point3DExtensions.OffsetByPolar(this[0].GetMidpoint(), Point3DExtensions.Bearing(crossing, point), this[0].GetLength()), this[0].GetEndPoint(), true, null);
                return arc.SweepAngle > 180.0;
            }

            // The sampled outline is built only once and reused until ResetCache sets it back to
            // null.
            if (points == null)
            {
                points = new List<Point3D>();
                points.Add(this[0].GetStartPoint());
                foreach (ArcSegment segment in this)
                {
                    if (segment.IsArc)
                    {
                        Point3D start = segment.GetStartPoint();
                        Point3D center = segment.GetCenterPoint();
                        Point3D end = segment.GetEndPoint();
                        List<double[]> samples = CurveGeometry.SampleArc(start.X, start.Y, start.Z, center.X, center.Y, end.X, end.Y, end.Z, segment.Clockwise, segment.GetLength() / 50.0);
                        for (int i = 1; i < samples.Count - 1; i++)
                        {
                            double[] sample = samples[i];
                            points.Add(new Point3D(sample[0], sample[1], sample[2]));
                        }
                    }
                    points.Add(segment.GetEndPoint());
                }
                // An open outline gets its first point repeated so the edge back to the start is
                // present.
                if (this[0].GetStartPoint() != this[Count - 1].GetEndPoint())
                {
                    points.Add(points[0]);
                }
            }

            bool result = false;
            // Even-odd ray casting: j trails i, so each pass tests the edge previous→current, with
            // the first pass using the wrap-around edge. Example: for a unit square and the point
            // (0.5,0.5), only the edges at x=0 and x=1 straddle y=0.5. Only x=1 lies right of the
            // point, so the result flips once to true.
            for (int i = 0, j = points.Count - 1; i < points.Count; j = i++)
            {
                Point3D current = points[i];
                Point3D previous = points[j];
                if ((current.Y > point.Y) != (previous.Y > point.Y))
                {
                    if (point.X < (previous.X - current.X) * (point.Y - current.Y) / (previous.Y - current.Y) + current.X)
                    {
                        result = !result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The lowest index wins when the point lies on several segments, such as a shared vertex.
        /// </summary>
        public int FindSegmentIndex(Point3D point)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ContainsPoint(point))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the index of the segment holding the distance and sets point there. Example:
        /// lengths 3 and 4 with distance 5 skip segment 0, split segment 1 at 2 and return 1.
        /// Returns -1 with point unchanged when the distance reaches or passes the total length.
        /// </summary>
        public int GetPointAtDistance(double distance, ref Point3D point)
        {
            if (Count == 0)
            {
                return -1;
            }
            double travelled = 0.0;
            for (int i = 0; i < Count; i++)
            {
                if (travelled + this[i].GetLength() <= distance)
                {
                    travelled += this[i].GetLength();
                    continue;
                }
                Polygon2 parts = this[i].SplitByLength(distance - travelled);
                travelled = distance;
                point = parts[0].GetEndPoint();
                return i;
            }
            return -1;
        }

        /// <summary>
        /// Sets the same elevation on every segment in place.
        /// </summary>
        public void TransformSegments(double value)
        {
            foreach (ArcSegment item in this)
            {
                item.SetElevation(value);
            }
        }

        /// <summary>
        /// Segments are appended to whatever the list already holds.
        /// </summary>
        public void ReadSegments(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ArcSegment item = new ArcSegment();
                item.Read(reader);
                Add(item);
            }
        }

        public void WriteSegments(BinaryWriter writer)
        {
            writer.Write(Count);
            foreach (ArcSegment item in this)
            {
                item.Write(writer);
            }
        }

        public void ResetCache()
        {
            bounds = Rect.Empty;
            foreach (ArcSegment item in this)
            {
                item.ResetBounds();
            }
            points = null;
        }

        /// <summary>
        /// The outline receives the same segment instances, so changing them through either object
        /// affects both.
        /// </summary>
        public Outline2 ToChain()
        {
            Outline2 outline = new Outline2();
            outline.IsClosed = this.IsClosed();
            outline.Tag = tag;
            foreach (ArcSegment item in this)
            {
                outline.AddLast(item);
            }
            return outline;
        }

        public void RotateSegments(double angle)
        {
            Matrix3D matrix = Matrix3D.Identity;
            // WPF quaternion angles are in degrees. The rotation is about the Z axis through the
            // origin and is applied to each segment in place.
            matrix.Rotate(new Quaternion(new Vector3D(0.0, 0.0, 1.0), angle));
            foreach (ArcSegment item in this)
            {
                item.Transform(matrix);
            }
        }

        public Rect GetBounds()
        {
            // Requires a non-empty list. The first segment seeds the result, and pastFirst keeps
            // it from being unioned a second time.
            Rect result = this[0].GetBounds();
            bool pastFirst = false;
            foreach (ArcSegment item in this)
            {
                if (pastFirst)
                {
                    result.Union(item.GetBoundingBox());
                }
                else
                {
                    pastFirst = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Drops the first length of the path and returns the rest. Example: lengths 3 and 4 with
        /// length 5 keep only the last 2 of segment 1. A length at or beyond the total copies every
        /// segment instead.
        /// </summary>
        public Polygon2 TakeLength(double length)
        {
            Polygon2 result = new Polygon2();
            if (length < this.ComputeLength())
            {
                int index = 0;
                ArcSegment segment = null;
                double distance = 0.0;
                while (distance < length && index < Count)
                {
                    segment = this[index];
                    if (segment.GetLength() > length - distance)
                    {
                        Polygon2 parts = segment.SplitByLength(length - distance);
                        if (parts.Count > 1)
                        {
                            result.Add(parts[1]);
                        }
                        index++;
                        break;
                    }
                    distance += segment.GetLength();
                    index++;
                }
                for (int i = index; i < Count; i++)
                {
                    result.Add(this[i]);
                }
            }
            else
            {
                result.AddRange(this);
            }
            return result;
        }

        /// <summary>
        /// Keeps the front of the path, dropping the last length. Example: lengths 3 and 4 with
        /// length 5 split segment 0 at 2 and keep its first part. A length at or beyond the total
        /// returns this same instance, not a copy.
        /// </summary>
        public Polygon2 TakeLastLength(double length)
        {
            Outline2 outline = new Outline2();
            if (!(length < this.ComputeLength()))
            {
                return this;
            }
            int index = Count - 1;
            ArcSegment segment = null;
            double distance = 0.0;
            while (distance < length && index >= 0)
            {
                segment = this[index];
                if (segment.GetLength() > length - distance)
                {
                    Polygon2 parts = segment.SplitByLength(segment.GetLength() - (length - distance));
                    if (parts.Count > 0)
                    {
                        outline.AddFirst(parts[0]);
                    }
                    index--;
                    break;
                }
                distance += segment.GetLength();
                index--;
            }
            for (int i = index; i >= 0; i--)
            {
                outline.AddFirst(this[i]);
            }
            return outline.ToSegmentList();
        }

        /// <summary>
        /// Marks points every step along the path, starting at the first start point. Example: one
        /// line of length 10 with step 4 yields points at 0, 4 and 8.
        /// </summary>
        public List<Point3D> GetIntersections(double step)
        {
            List<Point3D> list = new List<Point3D>();
            if (Count > 0 && !this[0].IsLargeArc)
            {
                list.Add(this[0].GetStartPoint());
            }
            if (!(step < this.ComputeLength()))
            {
                return list;
            }
            int index = 0;
            ArcSegment segment = this[index];
            double distance = 0.0;
            bool atEnd = false;
            while (index < Count)
            {
                if (distance < step && segment.GetLength() > step - distance)
                {
                    Polygon2 parts = segment.SplitByLength(step - distance);
                    if (parts.Count > 0 && !parts[0].IsLargeArc)
                    {
                        list.Add(parts[0].GetEndPoint());
                        distance += parts[0].GetLength();
                    }
                    if (parts.Count > 1)
                    {
                        // A tail shorter than step is carried into distance, so the next mark is
                        // measured across the following segment.
                        if (parts[1].GetLength() < step)
                        {
                            distance = parts[1].GetLength();
                            index++;
                            if (index < Count)
                            {
                                segment = this[index];
                            }
                        }
                        else if (!parts[1].IsLargeArc)
                        {
                            segment = parts[1];
                            distance = 0.0;
                        }
                    }
                    continue;
                }
                atEnd = false;
                distance += segment.GetLength();
                if (distance == step)
                {
                    list.Add(segment.GetEndPoint());
                    atEnd = true;
                    distance = 0.0;
                }
                index++;
                if (index < Count)
                {
                    segment = this[index];
                }
            }
            if (!atEnd && Math.Abs(distance - step) < CurveGeometry.Tolerance)
            {
                list.Add(this.Last().GetEndPoint());
            }
            return list;
        }
    }
}
