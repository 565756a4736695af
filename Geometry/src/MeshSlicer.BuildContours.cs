/*
 * Cuts a chain of arc segments into separate contours wherever the chain crosses itself. A spatial
 * index supplies candidate segment pairs, and each true crossing is recorded on both segments.
 * SplitContour then cuts every crossed segment into pieces, which are stored in that segment's
 * tag. A walk follows whole segments and pieces, jumping to the partner segment at each crossing,
 * until each contour closes. The instance flags hasLoop and isClosed steer the walk, and
 * hasSegments is set here. Segment ordinals must be valid indexes into the polygon, since they
 * index isSplit and drive position.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class MeshSlicer
    {
        /// <summary>
        /// Returns a list holding only the input polygon when nothing crosses. Otherwise it returns
        /// one contour per walk that was not discarded, including open contours that stop at the
        /// chain's end when hasLoop is false.
        /// </summary>
        private List<Polygon2> BuildContours(Polygon2 polygon)
        {
            FileLogger.Acknowledge(StringDecoder.DecryptString(428063121));
            // Queries to this index by bounds return only nearby segments, so each segment is
            // tested only against those nearby segments rather than against every segment.
            QuadRectNode<ArcSegment> pointIndex = this.BuildPointIndex(polygon);
            List<Polygon2> contours = new List<Polygon2>();
            // Each list is created just before its first split is added, and a new list's first
            // split always passes the duplicate check, so every list here ends up non-empty.
            Dictionary<ArcSegment, List<PendingSplit>> splits = new Dictionary<ArcSegment, List<PendingSplit>>();
            foreach (ArcSegment segment in polygon)
            {
                List<ArcSegment> neighbours = pointIndex.Query(segment.GetBounds());
                foreach (ArcSegment other in neighbours)
                {
                    // Skips testing a segment against itself, which the bounds query would also
                    // return.
                    if (segment.GetOrdinal() != other.GetOrdinal())
                    {
                        Point3D[] intersections = segment.IntersectWith(other);
                        foreach (Point3D point in intersections)
                        {
                            bool isCrossing = true;
                            // When the point is one segment's end and the other's start, it is the
                            // joint between consecutive segments, not a crossing.
                            if ((this.IsWithinTolerance(point, segment.GetEndPoint()) && this.IsWithinTolerance(point, other.GetStartPoint()))
                                || (this.IsWithinTolerance(point, segment.GetStartPoint()) && this.IsWithinTolerance(point, other.GetEndPoint())))
                            {
                                isCrossing = false;
                            }
                            // Intersections of the underlying curves that fall outside either
                            // arc's swept range are not real crossings.
                            if (!isCrossing || !segment.IsPointInArcRange(point) || !other.IsPointInArcRange(point))
                            {
                                continue;
                            }
                            List<PendingSplit> segmentSplits = null;
                            if (splits.ContainsKey(segment))
                            {
                                segmentSplits = splits[segment];
                            }
                            else
                            {
                                segmentSplits = new List<PendingSplit>();
                                splits[segment] = segmentSplits;
                            }
                            PendingSplit split = new PendingSplit(segment.GetOrdinal(), segment, other.GetOrdinal(), other, point);
                            // A crossing is found twice, once from each side of the pair. If
                            // segment 0 and segment 2 meet at P, visiting 2 later produces
                            // (2,0,P), which matches the stored (0,2,P) through the swapped
                            // Id/Level test and a squared distance under ParallelTolerance.
                            bool exists = false;
                            foreach (PendingSplit existing in segmentSplits)
                            {
                                if ((existing.Id == split.Id && existing.Level == split.Level)
                                    || (existing.Id == split.Level && existing.Level == split.Id))
                                {
                                    if (Point3DExtensions.DistanceSquared(existing.Location, point) < CurveGeometry.ParallelTolerance)
                                    {
                                        exists = true;
                                        break;
                                    }
                                }
                            }
                            if (!exists)
                            {
                                segmentSplits.Add(split);
                            }
                            List<PendingSplit> otherSplits = null;
                            if (splits.ContainsKey(other))
                            {
                                otherSplits = splits[other];
                            }
                            else
                            {
                                otherSplits = new List<PendingSplit>();
                                splits[other] = otherSplits;
                            }
                            // Recording the crossing on the partner segment too lets the walk
                            // arrive at it from either segment.
                            PendingSplit mirrored = new PendingSplit(other.GetOrdinal(), other, segment.GetOrdinal(), segment, point);
                            exists = false;
                            foreach (PendingSplit existing in otherSplits)
                            {
                                if ((existing.Id == mirrored.Id && existing.Level == mirrored.Level)
                                    || (existing.Id == mirrored.Level && existing.Level == mirrored.Id))
                                {
                                    if (Point3DExtensions.DistanceSquared(existing.Location, point) < CurveGeometry.ParallelTolerance)
                                    {
                                        exists = true;
                                        break;
                                    }
                                }
                            }
                            if (!exists)
                            {
                                otherSplits.Add(mirrored);
                            }
                        }
                    }
                    this.ThrottleUpdate();
                }
            }
            // The walk below reads only the crossed segments through summaries, so when there are
            // none the input is returned unchanged.
            this.hasSegments = splits.Count > 0;
            if (!this.hasSegments)
            {
                contours.Add(polygon);
                return contours;
            }
            List<PageSummary> summaries = new List<PageSummary>();
            foreach (KeyValuePair<ArcSegment, List<PendingSplit>> pair in splits)
            {
                summaries.Add(new PageSummary(pair.Key, pair.Value));
            }
            // The sorted order is also the order in which later passes search for an unused piece
            // to start a contour.
            summaries.Sort(new PageSummaryComparer());
            // Tells the walk, by ordinal, whether to take a whole segment or one of its pieces.
            bool[] isSplit = new bool[polygon.Count];
            foreach (PageSummary summary in summaries)
            {
                summary.Source.SetTag(this.SplitContour(summary.Source, summary.Pages));
                isSplit[summary.Source.GetOrdinal()] = true;
            }
            PageSummary currentSummary = null;
            PendingSplit nextSplit = null;
            Polygon2 contour = null;
            ArcSegment current = null;
            bool finished = false;
            bool firstPass = true;
            // Each pass builds at most one contour. The loop ends when a pass finds no unused
            // piece to start from.
            while (!finished)
            {
                finished = true;
                int position = 0;
                // On the first pass of an open chain the walk begins at the chain's first segment.
                // Every other pass starts from an unused piece.
                if (this.hasLoop || !firstPass)
                {
                    foreach (PageSummary summary in summaries)
                    {
                        Polygon2 pieces = summary.Source.GetTag() as Polygon2;
                        position = summary.Source.GetOrdinal() + 1;
                        for (int i = 0; i < pieces.Count; i++)
                        {
                            ArcSegment piece = pieces[i];
                            // A true tag marks an unused piece. It is cleared before the
                            // visibility test, so hidden pieces are consumed too and each pass
                            // removes at least one piece.
                            if (!(bool)piece.GetTag())
                            {
                                continue;
                            }
                            piece.SetTag(false);
                            if (!this.IsPointVisible(piece))
                            {
                                continue;
                            }
                            currentSummary = summary;
                            current = piece;
                            nextSplit = null;
                            foreach (PendingSplit split in summary.Pages)
                            {
                                if (Point3DExtensions.DistanceSquared(current.GetEndPoint(), split.Location) < CurveGeometry.ParallelTolerance)
                                {
                                    // If no crossing matches the piece's end, nextSplit stays
                                    // null.
                                    nextSplit = split;
                                    break;
                                }
                            }
                            finished = false;
                            break;
                        }
                        if (!finished)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    current = polygon[0];
                    position = 1;
                    finished = false;
                }
                // When isClosed is set no contour is built, but the pass has still consumed a
                // piece, so the outer loop still terminates.
                if (!finished && !this.isClosed)
                {
                    contour = new Polygon2();
                    if (nextSplit != null)
                    {
                        // Continues the walk at the segment numbered by the crossing's Level
                        // rather than at the next segment in order.
                        position = nextSplit.Level;
                    }
                    contours.Add(contour);
                    contour.Add(current);
                    // Wraps past the last segment back to the first.
                    if (position == polygon.Count)
                    {
                        position = 0;
                    }
                    // The contour grows until its segments form a closed loop, it is dropped, or
                    // the chain ends.
                    while (!contour.IsClosedLoop() && !this.isClosed)
                    {
                        if (!isSplit[position])
                        {
                            current = polygon[position];
                            contour.Add(current);
                            position++;
                        }
                        else
                        {
                            Polygon2 pieces = polygon[position].GetTag() as Polygon2;
                            bool connected = false;
                            for (int i = 0; i < pieces.Count; i++)
                            {
                                // The next piece is the one that starts where the contour
                                // currently ends.
                                if (Point3DExtensions.DistanceSquared(current.GetEndPoint(), pieces[i].GetStartPoint()) < CurveGeometry.ParallelTolerance)
                                {
                                    connected = true;
                                    foreach (PageSummary summary in summaries)
                                    {
                                        if (summary.Source.GetOrdinal() == position)
                                        {
                                            currentSummary = summary;
                                            break;
                                        }
                                    }
                                    current = pieces[i];
                                    contour.Add(current);
                                    // Falls back to the first crossing when none matches the
                                    // piece's end; the list is never empty.
                                    nextSplit = currentSummary.Pages[0];
                                    foreach (PendingSplit split in currentSummary.Pages)
                                    {
                                        if (Point3DExtensions.DistanceSquared(current.GetEndPoint(), split.Location) < CurveGeometry.ParallelTolerance)
                                        {
                                            nextSplit = split;
                                            break;
                                        }
                                    }
                                    int previous = position;
                                    // If a piece of segment 0 ends at the crossing with segment 2,
                                    // the walk continues at segment 2. The last piece ends at the
                                    // segment's own end, so the walk then moves on to the next
                                    // segment instead.
                                    position = nextSplit.Level;
                                    if (i == pieces.Count - 1)
                                    {
                                        position = previous + 1;
                                    }
                                    // Marks the piece used so no later pass starts a contour from
                                    // it.
                                    current.SetTag(false);
                                    break;
                                }
                            }
                            if (!connected)
                            {
                                // A dead end means the contour cannot close, so the partly built
                                // contour is discarded.
                                contours.RemoveAt(contours.Count - 1);
                                break;
                            }
                        }
                        if (position == polygon.Count)
                        {
                            // An open chain stops at its last segment, and the contour built so
                            // far is kept.
                            if (!this.hasLoop)
                            {
                                break;
                            }
                            position = 0;
                        }
                        // Guards against endless walks: a valid contour never needs more than
                        // every segment plus one piece, so a longer one is discarded.
                        if (contour.Count > polygon.Count + 1)
                        {
                            contours.RemoveAt(contours.Count - 1);
                            break;
                        }
                    }
                }
                // All later passes start from unused pieces of crossed segments.
                firstPass = false;
                this.ThrottleUpdate();
            }
            return contours;
        }
    }
}
