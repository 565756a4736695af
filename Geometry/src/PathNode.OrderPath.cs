/*
 * Chains path pieces end to end into one ordered list, starting from a source node and greedily
 * pulling matching pieces out of a candidate list. The list grows at either end: a piece whose
 * start or end lies within CurveGeometry.Tolerance of the chain's open end is appended, and one
 * touching the chain's open start is prepended. Pieces are reversed with SwapNeighbors where
 * needed, so that each link runs start to end. Matched and degenerate pieces are removed from the
 * caller's list, and any pieces that never connect stay in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class PathNode : IDisposable, ICloneable, BaseRecordSource
    {
        /// <summary>
        /// Returns the chain with source at the start unless pieces were prepended; with copy true,
        /// every added node is a Clone2 copy, and with copy false the caller's nodes are added and
        /// may be reversed in place.
        /// </summary>
        public static List<PathNode> OrderPath(PathNode source, List<PathNode> items, bool copy = true) 
        {
            // Holds the chain in path order, so inserting at index 0 extends the start and Add
            // extends the end.
            List<PathNode> narcs = new List<PathNode>();
            if (copy) 
            {
                PathNode sarc = (PathNode)source.Clone2();
                if (sarc != null)
                {
                    narcs.Add(sarc);
                }
            }
            else if (source != null)
            {
                narcs.Add(source);
            }
            // A source of one of these kinds, such as a closed shape or spline, an annotation or
            // an ellipse whose AnglesEqual holds, has no open ends to join, so the chain is only
            // the source.
            if (source is BallNode) 
            {
                return narcs;
            }
            if (source is PathShape && ((PathShape)source).IsClosed())
            {
                return narcs;
            }
            if (source is SplineNode && ((SplineNode)source).IsClosed)
            {
                return narcs;
            }
            if (source is NativeOutline) 
            {
                return narcs;
            }
            if (source is TextElement)
            {
                return narcs;
            }
            if (source is MeshGroup)
            {
                return narcs;
            }
            if (source is Sketch)
            {
                return narcs;
            }
            if (source is PathGroup)
            {
                return narcs;
            }
            if (source is DuctSegment)
            {
                return narcs;
            }
            if (source is MeasureAnnotation)
            {
                return narcs;
            }
            if (source is RadialDimension)
            {
                return narcs;
            }
            if (source is EllipseNode && ((EllipseNode)source).AnglesEqual())
            {
                return narcs;
            }
            // last is the node at the chain's start and final the node at its end; both begin as
            // source and move outward as pieces attach.
            PathNode last = source;
            PathNode final = source;
            for (int i = 0; i < items.Count; i++)
            {
                // Candidates of the excluded kinds are skipped but left in items.
                if (items[i] is BallNode)
                {
                    continue;
                }
                else if (items[i] is PathShape && ((PathShape)items[i]).IsClosed())
                {
                    continue;
                }
                else if (items[i] is SplineNode && ((SplineNode)items[i]).IsClosed)
                {
                    continue;
                }
                else if (items[i] is NativeOutline)
                {
                    continue;
                }
                else if (items[i] is TextElement)
                {
                    continue;
                }
                else if (items[i] is MeshGroup)
                {
                    continue;
                }
                else if (items[i] is Sketch)
                {
                    continue;
                }
                else if (items[i] is PathGroup)
                {
                    continue;
                }
                else if (items[i] is DuctSegment)
                {
                    continue;
                }
                else if (items[i] is MeasureAnnotation)
                {
                    continue;
                }
                else if (items[i] is RadialDimension)
                {
                    continue;
                }
                else if (items[i] is EllipseNode && ((EllipseNode)items[i]).AnglesEqual())
                {
                    continue;
                }
                else if (items[i].Depth == source.Depth)
                {
                    // Pieces at the source's Depth are dropped from items without joining the
                    // chain.
                    items.RemoveAt(i);
                    // Every removal restarts the scan at index 0, because earlier pieces may now
                    // touch the new ends; the loop ends after a full pass with no removal.
                    i = -1;
                    continue;
                }
                PathNode target = items[i];
                Point3D rs = target.GetPointSet().First();
                Point3D re = target.GetPointSet().Last();
                Point3D e1 = final.GetPointSet().Last();
                Point3D s0 = last.GetPointSet().First();
                // For an ellipse the endpoints come from its first segment rather than from
                // GetPointSet.
                if (target is EllipseNode)
                {
                    Polyline3D segment = (target as EllipseNode).GetSegments()[0];
                    rs = segment.First();
                    re = segment.Last();
                }
                if (final is EllipseNode)
                {
                    e1 = (final as EllipseNode).GetSegments()[0].Last();
                }
                if (last is EllipseNode)
                {
                    s0 = (last as EllipseNode).GetSegments()[0].First();
                }
                // A piece with at most one point has no direction to join by and is discarded,
                // unless it is an ellipse whose AnglesEqual is false.
                if (target.Points.Count <= 1 && (!(target is EllipseNode) || ((EllipseNode)target).AnglesEqual()))
                {
                    items.RemoveAt(i);
                    i = -1;
                    continue;
                }

                // Tests are tried in order: start to chain end, end to chain end, start to chain
                // start, end to chain start. Example with tolerance 0.001: chain end at (1,0,0)
                // and piece running (1,0,0) to (2,0,0) is appended as is.
                if (Point3DExtensions.Distance3D(rs, e1) < CurveGeometry.Tolerance)
                {
                    if (copy)
                    {
                        target = (PathNode)target.Clone2();
                    }
                    narcs.Add(target);
                    final = target;
                    items.RemoveAt(i);
                    i = -1;
                    continue;
                }
                else if (Point3DExtensions.Distance3D(re, e1) < CurveGeometry.Tolerance)
                {
                    if (copy)
                    {
                        target = (PathNode)target.Clone2();
                    }
                    // The piece's end touched the chain's end, so it is reversed; a piece from
                    // (2,0,0) to (1,0,0) then runs (1,0,0) to (2,0,0) and its start follows the
                    // chain.
                    target.SwapNeighbors();
                    narcs.Add(target);
                    final = target;
                    items.RemoveAt(i);
                    i = -1;
                    continue;
                }
                else if (Point3DExtensions.Distance3D(rs, s0) < CurveGeometry.Tolerance)
                {
                    if (copy)
                    {
                        target = (PathNode)target.Clone2();
                    }
                    // The piece's start touched the chain's start, so it is reversed before being
                    // prepended, putting its end at the chain's start.
                    target.SwapNeighbors();
                    last = target;
                    narcs.Insert(0, target);
                    items.RemoveAt(i);
                    i = -1;
                    continue;
                }
                else if (Point3DExtensions.Distance3D(re, s0) < CurveGeometry.Tolerance)
                {
                    if (copy)
                    {
                        target = (PathNode)target.Clone2();
                    }
                    narcs.Insert(0, target);
                    last = target;
                    items.RemoveAt(i);
                    i = -1;
                    continue;
                }
            }
            // Finish is called only on the copies made here, once the chain order is settled.
            if (copy)
            {
                foreach (PathNode n in narcs)
                {
                    n.Finish();
                }
            }
            return narcs;
        }
    }
}
