/*
 * Builds connected geometry from a list of shapes. CollectChains turns each shape into Arc2 edges
 * and passes them through AppendEdge or AppendCoords, which add them to the current chain or start
 * a new one. ReorderNodes instead walks endpoints to pick out one run of shapes that join end to
 * start. GetPrev links two hovered shapes whose endpoints coincide, or drops links that no longer
 * match.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media.Media3D;

    public partial class Shape2 : IDisposable, ICloneable, ItemNode
    {
        /// <summary>
        /// Returns a list of SegmentPath chains. Consecutive edges stay in one chain only while
        /// each starts where the previous one ended. Shape kinds without a case here add nothing.
        /// </summary>
        protected List<SegmentPath> CollectChains(List<Shape2> shapes)
        {
            List<SegmentPath> chains = new List<SegmentPath>();
            // The empty starting chain is added up front so the first edge has somewhere to go. If
            // it is never filled, the cleanup loop below removes it.
            SegmentPath current = new SegmentPath();
            chains.Add(current);
            RoundHandle circle;
            foreach (Shape2 shape in shapes)
            {
                switch (shape.Layout())
                {
                    case ShapeKind.Line:
                        current = this.AppendEdge(chains, current, new Arc2(shape.Points2()[0], shape.Points2()[1], null));
                        break;

                    case ShapeKind.Arc:
                        current = this.AppendEdge(chains, current, new Arc2(shape.Points2()[0], shape.Points2()[1], shape.Points2()[2], ((ArcShape3) shape).IsFlipped, null));
                        break;

                    case ShapeKind.Circle:
                    {
                        circle = (RoundHandle) shape;
                        Point3D center = circle.Center;
                        // The start and end points add the radius to the first coordinate read
                        // from the center, and the middle point is read from the center with no
                        // offset. The closing true flag is passed to the three-point Arc2
                        // constructor.
                        current = this.AppendEdge(chains, current, new Arc2(CoordinateReader.ReadPointX(ref center, 131, 228) + circle.Radius, MainWindow.ReadPointY(ref center, 625, 607), ArcShape3.ExtractZ(ref center, 866, 771), CoordinateReader.ReadPointX(ref center, 190, 217), MainWindow.ReadPointY(ref center, 551, 521), ArcShape3.ExtractZ(ref center, 914, 1011), CoordinateReader.ReadPointX(ref center, 838, 801) + circle.Radius, MainWindow.ReadPointY(ref center, 33, 15), ArcShape3.ExtractZ(ref center, 184, 217), true, null));
                        break;
                    }

                    case ShapeKind.Spline:
                    case ShapeKind.Ellipse:
                    case ShapeKind.Text:
                        // Each segment is converted point by point through AppendCoords, so gaps
                        // between segments split the chain.
                        foreach (PointList segment in shape.GetSegments())
                        {
                            current = this.AppendCoords(chains, current, segment);
                        }
                        break;

                    case ShapeKind.Polyline:
                        // A polyline with N points yields N-1 edges, for example 4 points give 3
                        // edges.
                        for (int index = 0; index < (shape.Points2().Count - 1); index++)
                        {
                            current = this.AppendEdge(chains, current, new Arc2(shape.Points2()[index], shape.Points2()[index + 1], null));
                        }
                        if (((PolylineShape) shape).IsClosed())
                        {
                            // The closing edge runs from the last point back to the first, so a
                            // closed 4-point polyline gives 4 edges.
                            current = this.AppendEdge(chains, current, new Arc2(shape.Points2()[shape.Points2().Count - 1], shape.Points2()[0], null));
                        }
                        break;

                    case ShapeKind.Composite:
                        // Chains from the nested shapes are appended as they are, and current is
                        // not reassigned. Later shapes therefore keep joining onto the chain that
                        // was current before the composite.
                        chains.AddRange(this.CollectChains(((CompositeShape) shape).NeedsRedraw()));
                        break;
                }
            }
            int chainIndex = 0;
            while (chainIndex < chains.Count)
            {
                if (chains[chainIndex].Count == 0)
                {
                    // The post-decrement cancels the increment below, so the element that moves
                    // into this slot is checked next.
                    chains.RemoveAt(chainIndex--);
                }
                chainIndex++;
            }
            return chains;
        }

        /// <summary>
        /// Returns the first shape followed by every shape that can be joined end to end from it.
        /// Shapes that never connect are left out of the result.
        /// </summary>
        private List<Shape2> ReorderNodes(List<Shape2> shapes)
        {
            List<Shape2> remaining = new List<Shape2>(shapes);
            List<Shape2> ordered = new List<Shape2>();
            if (remaining.Count == 0)
            {
                return ordered;
            }
            Shape2 first = remaining[0];
            remaining.RemoveAt(0);
            ordered.Add(first);
            // Circles, closed polylines, closed splines and Drill2 shapes are returned alone,
            // because nothing is chained after them.
            if (first is RoundHandle)
            {
                return ordered;
            }
            if ((first is PolylineShape) && ((PolylineShape) first).IsClosed())
            {
                return ordered;
            }
            if ((first is SplineCurve) && ((SplineCurve) first).GetIsClosed())
            {
                return ordered;
            }
            if (first is Drill2)
            {
                return ordered;
            }
            Shape2 last = first;
            for (int index = 0; index < remaining.Count; index++)
            {
                Shape2 candidate = remaining[index];
                // Two shapes connect when they are closer than CurveMath.Tolerance. The
                // candidate's MinPoint is compared with the MaxPoint of the last shape placed.
                if (PointMath.Distance(candidate.MinPoint(), last.MaxPoint()) < CurveMath.Tolerance)
                {
                    candidate = (Shape2) candidate.Clone2();
                    // Setting Points[0] to the previous shape's MaxPoint removes any gap smaller
                    // than the tolerance, so the chain joins exactly.
                    candidate.Points[0] = last.MaxPoint();
                    ordered.Add(candidate);
                    last = candidate;
                    remaining.RemoveAt(index);
                    // Setting the index to -1 restarts the scan at 0 after the loop increment. A
                    // shape skipped earlier can then match the new last shape.
                    index = -1;
                }
                else if (PointMath.Distance(candidate.MaxPoint(), last.MaxPoint()) < CurveMath.Tolerance)
                {
                    candidate = (Shape2) candidate.Clone2();
                    // The candidate matched by its MaxPoint, so SwapNeighbours is called on the
                    // clone before its first point is snapped.
                    candidate.SwapNeighbours();
                    candidate.Points[0] = last.MaxPoint();
                    ordered.Add(candidate);
                    last = candidate;
                    remaining.RemoveAt(index);
                    index = -1;
                }
            }
            return ordered;
        }

        /// <summary>
        /// Adds edge to current when current is empty or its last edge ends where edge starts.
        /// Otherwise it opens a new chain holding only edge and registers it in chains. The caller
        /// must keep the returned path as its new current.
        /// </summary>
        private SegmentPath AppendEdge(List<SegmentPath> chains, SegmentPath current, Arc2 edge)
        {
            if (current.Count == 0)
            {
                current.Add(edge);
                return current;
            }
            if (ScriptEditorControl.ArePointsEqual(current[current.Count - 1].EndPoint, edge.StartPoint, 496, 412))
            {
                current.Add(edge);
                return current;
            }
            SegmentPath path = new SegmentPath();
            path.Add(edge);
            chains.Add(path);
            return path;
        }

        /// <summary>
        /// Works like AppendEdge, but converts points into a SegmentPath first. The join test uses
        /// only that path's first edge, and the whole path moves as one block.
        /// </summary>
        private SegmentPath AppendCoords(List<SegmentPath> chains, SegmentPath current, PointList points)
        {
            SegmentPath path = new SegmentPath();
            path.AddPoints(points, null);
            if (current.Count == 0)
            {
                current.AddRange(path);
                return current;
            }
            if (ScriptEditorControl.ArePointsEqual(current[current.Count - 1].EndPoint, path[0].StartPoint, 46, 66))
            {
                current.AddRange(path);
                return current;
            }
            chains.Add(path);
            return path;
        }

        /// <summary>
        /// By default points come back unchanged, and subclasses may override this.
        /// </summary>
        public virtual Point3D Transform(Point3D point)
        {
            return point;
        }

        /// <summary>
        /// Does nothing unless this shape is hovered. A null other, or one equal to this, only
        /// checks the existing links. A different hovered other may be linked when endpoints
        /// coincide.
        /// </summary>
        public virtual void GetPrev(Shape2 other)
        {
            if (!this.HoveredFlag)
            {
                return;
            }
            Shape2 target = (other == this) ? null : other;
            if (target == null)
            {
                // The anchor link is dropped, on both sides, when the anchor's last point equals
                // this shape's first point.
                if ((this.Parent() != null) && ScriptEditorControl.ArePointsEqual(this.anchor.Points.LastPoint(), this.Points.FirstPoint(), 898, 1007))
                {
                    this.anchor.linkedEnd = null;
                    this.anchor = null;
                }
                if ((this.linkedEnd != null) && (this.linkedEnd.Points.FirstPoint() != this.Points.LastPoint()))
                {
                    this.linkedEnd.anchor = null;
                    this.linkedEnd = null;
                }
                return;
            }
            // A shape already linked at both ends takes no new link.
            if ((this.anchor != null) && (this.linkedEnd != null))
            {
                return;
            }
            if (!target.HoveredFlag)
            {
                return;
            }
            // Matching start points means one of the two runs in the opposite direction. So this
            // shape calls SwapNeighbours before target becomes its Parent.
            if ((target.Parent() == null) && ScriptEditorControl.ArePointsEqual(this.Points.FirstPoint(), target.Points2().FirstPoint(), 222, 178))
            {
                this.SwapNeighbours();
                target.Parent(this);
                this.Sibling(target);
                Shape2 previous = this.Parent();
                // Stopping when the walk returns to this keeps a closed ring of Parent links from
                // looping forever.
                while ((previous != null) && (previous != this))
                {
                    previous.SwapNeighbours();
                    previous = previous.Parent();
                }
            }
            else if ((target.Sibling() == null) && ScriptEditorControl.ArePointsEqual(this.Points.LastPoint(), target.Points2().LastPoint(), 779, 871))
            {
                this.SwapNeighbours();
                target.Sibling(this);
                this.Parent(target);
                Shape2 next = this.Sibling();
                while ((next != null) && (next != this))
                {
                    next.SwapNeighbours();
                    next = next.Sibling();
                }
            }
            // The end-to-start and start-to-end checks run after the swap branches, so one call
            // can add more than one link.
            if ((target.linkedEnd == null) && ScriptEditorControl.ArePointsEqual(this.Points.FirstPoint(), target.Points.LastPoint(), 282, 374))
            {
                target.linkedEnd = this;
                this.Parent(target);
            }
            if ((target.Parent() == null) && ScriptEditorControl.ArePointsEqual(this.Points.LastPoint(), target.Points.FirstPoint(), 1006, 898))
            {
                target.Parent(this);
                this.Sibling(target);
            }
        }
    }
}
