/*
 * Offsets closed contours by half of a given distance, one polygon group at a time, and merges
 * overlapping outlines. Split wraps the input into groups, offsets each outer boundary with
 * ProcessNode and each hole with ProcessNodeReverse on fresh BoundsMerger instances, then
 * subtracts hole results from outer results and closes every outline. Outer and hole results are
 * also cloned into the discarded and horizontalSegments fields, which each call to Split resets.
 * RunAsync runs BuildOutline on a BackgroundWorker, fills extras, and sets disabled once it
 * finishes. RemoveOverlaps orders outlines by a bounds value and replaces overlapping pairs with
 * the pieces Subtract returns.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Geometry
{
    public partial class BoundsMerger
    {
        public List<Contour> Split(List<Contour> lines, double Offset, bool cutIntersections)
        {
            BypassChecks = false;

            // Each side is offset by half the requested distance, so an Offset of 4 gives a delta
            // of 2.
            double delta = Offset / 2;
            List<Contour> dest = new List<Contour>();
            horizontalSegments = new List<Contour>();
            discarded = new List<Contour>();

            List<ShapeGroup3> subjects = WrapItems(lines);
            // When intersections are not cut, anything nested inside a hole is cleared here and
            // never reaches the output.
            if (!cutIntersections)
            {
                foreach (ShapeGroup3 polygon in subjects)
                {
                    foreach (ShapeGroup3 hole in polygon.Children)
                    {
                        hole.Children.Clear();
                    }
                }
            }

            // Groups nested inside holes are moved up to the top level so they are offset as
            // separate polygons.
            List<ShapeGroup3> nested = new List<ShapeGroup3>();
            foreach (ShapeGroup3 polygon in subjects)
            {
                foreach (ShapeGroup3 hole in polygon.Children)
                {
                    if (hole.Children.Count > 0)
                    {
                        nested.AddRange(hole.Children);
                        hole.Children.Clear();
                    }
                }
            }
            if (nested.Count > 0)
            {
                subjects.AddRange(nested);
            }

            foreach (ShapeGroup3 polygon in subjects)
            {
                // BypassChecks is reset on entry, so this only stops the loop if it becomes set
                // during processing. Results already in dest are returned.
                if (BypassChecks)
                {
                    break;
                }
                List<Contour> contours = new List<Contour>();
                List<Outline> outer = new List<Outline>();
                List<Outline> inner = new List<Outline>();
                leftSplitter = new BoundsMerger();
                leftSplitter.ProcessNode(polygon, delta);
                outer.AddRange(leftSplitter.Pending);
                // Holes are processed only when the outer boundary produced at least one outline.
                if (outer.Count > 0)
                {
                    foreach (ShapeGroup3 hole in polygon.Children)
                    {
                        next = new BoundsMerger();
                        next.ProcessNodeReverse(hole, delta);
                        inner.AddRange(next.Queued);
                        if (BypassChecks)
                        {
                            return dest;
                        }
                    }
                    // Overlapping hole outlines are combined first, so each region is subtracted
                    // from the outer outlines once.
                    if (inner.Count > 1)
                    {
                        inner = RemoveOverlaps(inner);
                    }
                    if (inner.Count > 0)
                    {
                        outer = MergeRegions(outer, inner);
                        inner.Clear();
                    }
                }

                for (int i = 0; i < outer.Count; i++)
                {
                    if (AreClose(outer[i], polygon, delta))
                    {
                        // Decrementing i after RemoveAt keeps the index on the element that moved
                        // into the removed slot.
                        outer.RemoveAt(i--);
                        continue;
                    }
                    foreach (ShapeGroup3 hole in polygon.Children)
                    {
                        if (CanMerge(outer[i], hole))
                        {
                            outer.RemoveAt(i--);
                            break;
                        }
                    }
                }

                foreach (Outline line in outer)
                {
                    // Outlines whose last end point differs from their first start point are
                    // closed with a straight ArcEdge (null third argument).
                    if (line.Count > 0 && PathTrace.PointsDiffer(line.Last.Value.EndPoint(), line.First.Value.StartPoint(), 521, 621))
                    {
                        line.AddLast(new ArcEdge(line.Last.Value.EndPoint(), line.First.Value.StartPoint(), null));
                    }
                    contours.Add(line.ToContour());
                    // A clone is stored so later changes to the returned contour do not alter the
                    // recorded copy.
                    discarded.Add(line.ToContour().Clone());
                }

                foreach (Outline line in inner)
                {
                    if (line.Count > 0 && PathTrace.PointsDiffer(line.Last.Value.EndPoint(), line.First.Value.StartPoint(), 138, 238))
                    {
                        line.AddLast(new ArcEdge(line.Last.Value.EndPoint(), line.First.Value.StartPoint(), null));
                    }
                    contours.Add(line.ToContour());
                    horizontalSegments.Add(line.ToContour().Clone());
                }

                // Raised once per polygon group, even when no contours survived.
                OnSegmentsChanged(contours);
                if (contours.Count > 0)
                {
                    dest.AddRange(MeshExtensions.ToAlternateList(contours));
                }
            }
            return dest;
        }

        public void RunAsync(List<Contour> lines, double Offset, double step, bool cutIntersections)
        {
            disabled = false;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += bw_DoWork;
            bw.RunWorkerAsync(new object[] { lines, Offset, step, cutIntersections });
        }

        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] arg = (object[])e.Argument;
            extras.Clear();
            // The step argument is passed for both of BuildOutline's distance parameters.
            extras.AddRange(BuildOutline((List<Contour>)arg[0], (double)arg[1], (double)arg[2], (double)arg[2], (bool)arg[3], true, false));
            // Set only after extras has been refilled, so it marks that the background result is
            // ready.
            disabled = true;
        }

        public static List<Contour> MergeAll(List<Contour> line)
        {
            // A single contour is returned as the same list instance, without being copied or
            // checked for emptiness.
            if (line.Count == 1)
            {
                return line;
            }
            List<Outline> outlines = new List<Outline>();
            foreach (Contour contour in line)
            {
                if (contour.Count > 0)
                {
                    outlines.Add(contour.ToChain());
                }
            }
            outlines = RemoveOverlaps(outlines);
            List<Contour> result = new List<Contour>();
            foreach (Outline outline in outlines)
            {
                if (outline.Count > 0)
                {
                    result.Add(outline.ToContour());
                }
            }
            return result;
        }

        public static List<Outline> RemoveOverlaps(List<Outline> lines)
        {
            // Works on a copy, so the caller's list is never reordered. Zero or one outline is
            // returned as that copy.
            List<Outline> polylines = new List<Outline>(lines);
            List<Outline> resulPolyline = new List<Outline>();
            if (polylines.Count <= 1)
            {
                return polylines;
            }

            List<Outline> sorted = new List<Outline>();
            sorted.Add(polylines[0]);
            // Insertion sort, ascending by RectValue of each bounding rectangle. The strict
            // comparison places an outline after existing ones with an equal value.
            for (int i = 1; i < polylines.Count; i++)
            {
                Outline varPolyline = polylines[i];
                bool append = true;
                for (int j = 0; j < sorted.Count; j++)
                {
                    Rect bounds = varPolyline.ReadBounds();
                    double size = PolygonShape.RectValue(ref bounds, 640, 672);
                    Rect otherBounds = sorted[j].ReadBounds();
                    if (size < PolygonShape.RectValue(ref otherBounds, 837, 869))
                    {
                        sorted.Insert(j, varPolyline);
                        append = false;
                        break;
                    }
                }
                if (append)
                {
                    sorted.Add(varPolyline);
                }
            }

            for (int i = 0; i < sorted.Count - 1; i++)
            {
                for (int j = i + 1; j < sorted.Count; j++)
                {
                    if (sorted[i].OverlapsWith(sorted[j]))
                    {
                        // Subtract makes both outlines clockwise, so sorted[i] and sorted[j] are
                        // changed even when nothing is replaced.
                        List<Outline> intersects = Subtract(sorted[i], sorted[j]);
                        if (intersects != null && intersects.Count > 0)
                        {
                            // The first piece replaces sorted[i]. Extra pieces are appended at the
                            // end, so later passes still compare them. If Subtract returns null or
                            // no pieces, both outlines stay.
                            sorted[i] = intersects[0];
                            for (int k = 1; k < intersects.Count; k++)
                            {
                                sorted.Add(intersects[k]);
                            }
                            // Removing sorted[j] and decrementing j makes the next iteration check
                            // the outline that shifted into that slot.
                            sorted.RemoveAt(j--);
                        }
                        Diagnostics2.Tick();
                    }
                    // Tick runs once for every pair, and once more for each overlapping pair.
                    Diagnostics2.Tick();
                }
            }
            resulPolyline.AddRange(sorted);
            return resulPolyline;
        }

        public static List<Outline> Subtract(Outline first, Outline second)
        {
            // Both inputs are changed in place to clockwise orientation before Clip runs.
            first.WriteClockwise(true);
            second.WriteClockwise(true);
            return Clip(first, second);
        }
    }
}
