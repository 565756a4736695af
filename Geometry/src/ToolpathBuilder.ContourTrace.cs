/*
 * Builds toolpath moves by dropping the current tool's footprint onto mesh faces stored per grid
 * cell and following the surface height at each (x, y) sample. TraceContourLine casts vertical
 * rays through the faces of the cell under each footprint point and picks one surface height. It
 * then appends a straight move to the shared path and updates the shared position, both passed by
 * ref. On a large height jump it re-walks the span in finer steps through non-recursive calls to
 * itself. ResamplePolyline separately subdivides a polyline so that no segment exceeds a given
 * length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ToolpathBuilder : SketchElement
    {
        bool TraceContourLine(double x, double y, Rect area, List<Point3D[]> hits, VoxelGrid grid, ref Point3D position, double safeZ, ref SegmentPath path, double resolution, ref int lastTick, double done, double total, int interval, bool recurse = true)
        {
            // The result is only set to false by a non-recursive call that makes a level move away
            // from safeZ. A recursive caller uses that false to stop its fine-step loop.
            bool result = true;
            Point3D hit = new Point3D();
            bool countercut = true;
            bool found = false;
            Point3D target = hit;

            // The hits list is shared between calls, so it is cleared before each new sample.
            hits.Clear();

            if (countercut)
            {
                List<Point3D> points = this.currentTool.TransformPoints(new Point3D(x, y, 0));
                hit = new Point3D(x, y, position.Z);

                foreach (Point3D point in points)
                {
                    // The ray runs from 10 above the grid's top to 10 below its origin, so it
                    // crosses every face in the grid's height range.
                    Point3D top = new Point3D(point.X, point.Y, grid.GetOriginZ() + grid.GetSizeZ() + 10);
                    Point3D bottom = new Point3D(point.X, point.Y, grid.GetOriginZ() - 10);

                    // Truncation plus Math.Max clamps offsets left of the grid to cell 0. For
                    // example, an offset of 7.3 with cellSize 2 gives column 3.
                    int firstColumn = Math.Max(0, (int)((point.X - ViewItem.ReadRectEdge(ref bounds2, 713, 688)) / cellSize));
                    int firstRow = Math.Max(0, (int)((point.Y - FolderNode.ReadRectEdge(ref bounds2, 943, 1004)) / cellSize));

                    // The end index is at most one past the start, so each footprint point
                    // examines at most a single cell. If the start is already past the limit, the
                    // loops do not run.
                    int lastColumn = Math.Min(columns, firstColumn + 1);
                    int lastRow = Math.Min(minRow, firstRow + 1);

                    //check whether every cell around the point is covered
                    bool covered = true;
                    for (int col = firstColumn; col < lastColumn; col++)
                    {
                        for (int row = firstRow; row < lastRow; row++)
                        {
                            // This break only leaves the inner loop. The outer loop keeps
                            // scanning, but covered stays false once it is cleared.
                            if (!grid.GetCellMask()[col][row])
                            {
                                covered = false;
                                break;
                            }
                        }
                    }

                    for (int col = firstColumn; col < lastColumn; col++)
                    {
                        for (int row = firstRow; row < lastRow; row++)
                        {
                            if (cellSegments[col] != null && cellSegments[col][row] != null)
                            {
                                bool hasHit = false;
                                Point3D highest = new Point3D();

                                // Each face whose 2D bounds strictly contain the point is tested
                                // against the ray. The highest intersection Z among them is kept
                                // as the point's surface height.
                                foreach (MeshFace face in cellSegments[col][row])
                                {
                                    Rect faceBounds = face.Bounds2D;

                                    //skip points lying on the edges of the face
                                    if (point.X == FolderNode.ReadRectEdge(ref faceBounds, 801, 867))
                                        continue;
                                    if (point.X == faceBounds.Right)
                                        continue;
                                    if (point.Y == faceBounds.Bottom)
                                        continue;
                                    if (point.Y == ViewItem.ReadRectEdge(ref faceBounds, 292, 350))
                                        continue;

                                    if (!faceBounds.Contains(point.X, point.Y))
                                        continue;

                                    if (!face.IntersectRay(top, bottom, ref hit))
                                        continue;

                                    if (!hasHit || highest.Z < hit.Z)
                                        highest = hit;

                                    hasHit = true;

                                    // In a masked cell, the first face that is hit is accepted and
                                    // the remaining faces are skipped.
                                    if (grid.GetCellMask()[col][row])
                                        break;
                                }

                                if (hasHit)
                                {
                                    hits.Add(new Point3D[] { point, highest });
                                }
                            }

                            // Progress is reported at most once per interval milliseconds. The
                            // percentage is truncated, so done 30 of total 120 reports 25.
                            // DoEvents keeps the UI responsive during the long trace.
                            if (Environment.TickCount - lastTick > interval)
                            {
                                PageManager pages = Stroke.GetPageManager();
                                pages.RequestNamedRefresh(string.Concat(new object[]
                                {
                                    StringDecoder.DecryptString(65597359),
                                    Label,
                                    StringDecoder.DecodeString3(1419167283),
                                    Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166757)),
                                    StringDecoder.DecodeString4(877434049),
                                    (int)(done / total * 100),
                                    StringDecoder.DecodeString2(673209399)
                                }));
                                BoundsMath.DoEvents();
                                lastTick = Environment.TickCount;
                            }

                            // Once the cell is covered and at least one hit exists, the scan of
                            // this footprint point stops early.
                            if (covered && hits.Count > 0)
                                break;
                        }

                        if (covered && hits.Count > 0)
                            break;
                    }
                }

                if (hits.Count > 0)
                {
                    found = true;
                    Point3D basePoint = hits[0][0];
                    target = new Point3D(x, y, hits[0][1].Z);

                    // A later hit replaces the target only when its surface is higher and its
                    // footprint point does not rise above the current base point by more than that
                    // surface rise. For example, with target 5 and base Z 0, a hit at 6 from point
                    // Z 2 is skipped (1 < 2). A hit at 8 from point Z 2 is taken (3 ≥ 2).
                    for (int i = 1; i < hits.Count; i++)
                    {
                        if (hits[i][1].Z <= target.Z)
                            continue;

                        if (hits[i][0].Z > basePoint.Z && hits[i][0].Z - basePoint.Z > hits[i][1].Z - target.Z)
                            continue;

                        target = new Point3D(x, y, hits[i][1].Z);
                        basePoint = hits[i][0];
                    }
                }
            }

            if (!found)
            {
                // When nothing was hit on a mirrored builder, the tool moves to (x, y) at
                // origin.Z. If the path is empty, a zero-length move seeds it there.
                if (IsMirrored && countercut)
                {
                    if (path.Count != 0)
                        path.Add(new Arc2(position, new Point3D(x, y, origin.Z), null));
                    else
                        path.Add(new Arc2(new Point3D(x, y, origin.Z), new Point3D(x, y, origin.Z), null));

                    position = new Point3D(x, y, origin.Z);
                }
                else if (path.Count > 0)
                {
                    // Otherwise a non-empty path is passed to the grid, and the path it returns
                    // replaces the current one.
                    path = grid.AddPoint(path);
                }

                return result;
            }

            if (path.Count == 0)
            {
                // The first hit on an empty path becomes a zero-length move that anchors the path;
                // no travel is emitted.
                path.Add(new Arc2(target, target, null));
                position = target;
                return result;
            }

            // A jump of more than twice the tool diameter is re-traced in steps of resolution /
            // 10. With diameter 6, Z going from 20 to 5 gives 15 > 12. Inner calls pass recurse as
            // false, so they never subdivide again.
            if (recurse && Math.Abs(position.Z - target.Z) > currentTool.Diameter * 2)
            {
                double[] from = new double[] { position.X, position.Y, 0 };
                double[] to = new double[] { x, y, 0 };

                List<double[]> steps = CurveMath.SplitLine(from, to, resolution / 10);

                // Index 0 is skipped. Every inner call advances position and path through ref, and
                // the loop stops as soon as one call returns false.
                for (int i = 1; i < steps.Count && result; i++)
                {
                    result = TraceContourLine(steps[i][0], steps[i][1], area, hits, grid, ref position, safeZ, ref path, resolution, ref lastTick, done, total, interval, false);
                }

                return result;
            }

            if (position != target)
            {
                path.Add(new Arc2(position, target, null));

                // In a non-recursive call, a level move at a height other than safeZ is still
                // appended, but it returns false to end the caller's fine walk.
                if (!recurse && target.Z != safeZ && target.Z == position.Z)
                    result = false;
                position = target;
            }

            return result;
        }


        /// <summary>
        /// Splits the list of points into segments of at most the given length.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        List<Point3D> ResamplePolyline(List<Point3D> points, double maxLength)
        {
            // Original points are kept in order. Extra points from CurveMath.SplitLine are
            // inserted before each endpoint that lies farther than maxLength from the previous
            // one.
            List<Point3D> result = new List<Point3D>();

            //if it contains no points, return it unchanged
            if (points.Count == 0)
            {
                // The same list instance is returned, not a new empty list.
                return points;
            }

            Point3D last = points[0];
            result.Add(last);

            for (int i = 1; i < points.Count; i++)
            {
                Point3D next = points[i];

                // Segments no longer than maxLength are copied through without extra points.
                if (PointMath.Distance(last, next) <= maxLength)
                {
                    last = next;
                    result.Add(last);
                    continue;
                }

                //the distance is greater than the segment length, so split it
                double[] from = new double[] { last.X, last.Y, last.Z };
                double[] to = new double[] { next.X, next.Y, next.Z };

                foreach (double[] split in CurveMath.SplitLine(from, to, maxLength))
                {
                    result.Add(new Point3D(split[0], split[1], split[2]));
                }

                result.Add(next);
                last = next;
            }

            // When the check on the first and last points passes, a closing span from the last
            // point back to the first is also appended.
            if (points.Count > 1 && ScriptEditorControl.ArePointsEqual(points[0], points[points.Count - 1], 298, 326))
            {
                last = points[points.Count - 1];
                Point3D first = points[0];

                if (PointMath.Distance(last, first) <= maxLength)
                {
                    result.Add(last);
                }
                else
                {
                    // A closing span longer than maxLength is split the same way and finishes on
                    // the first point.
                    double[] from = new double[] { last.X, last.Y, last.Z };
                    double[] to = new double[] { first.X, first.Y, first.Z };

                    foreach (double[] split in CurveMath.SplitLine(from, to, maxLength))
                    {
                        result.Add(new Point3D(split[0], split[1], split[2]));
                    }

                    result.Add(first);
                }
            }

            return result;
        }
    }
}
