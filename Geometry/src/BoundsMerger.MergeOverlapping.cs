/*
 * Merges contours so that overlapping ones are clipped together, then drops large arcs that repeat
 * an ordinary arc. Combine turns each non-empty Contour into an Outline chain, passes the list to
 * MergeOverlapping, and turns the non-empty results back into contours. MergeOverlapping copies
 * its input and orders it by a value taken from each outline's bounds. It then clips overlapping
 * pairs with ClipContours and deletes the repeated large-arc edges before a final
 * RemoveEmptyContours pass.
 */
namespace Geometry {
using System.Collections.Generic;
using System.Windows;
public partial class BoundsMerger
{

    public static List<Contour> Combine(List<Contour> contours)
    {
        List<Outline> outlines = null;

        // A single contour comes back as the same list instance, unconverted, while an empty list
        // falls through and yields a new empty list.
        if (contours.Count != 1)
        { }
        else
        {
            return contours;
        }

        outlines = new List<Outline>();
        foreach (Contour contour in contours)
        {
            // Skipping empty contours keeps empty chains out of the merge.
            if (contour.Count > 0)
            {
                outlines.Add(contour.ToChain());
            }
        }
        outlines = MergeOverlapping(outlines);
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

    public static List<Outline> MergeOverlapping(List<Outline> outlines) 
    {
        List<Outline> source = new List<Outline>(outlines);
        List<Outline> result = new List<Outline>();
        // With zero or one outline there is nothing to merge, so a copy of the input is returned
        // and the arc cleanup below never runs.
        if( source.Count > 1 )
        { }
        else
        {
            return new List<Outline>(outlines);
        }
        List<Outline> sorted;
        sorted = new List<Outline>();
        sorted.Add(source[0]);
        // Insertion sort: each outline goes before the first placed outline whose bounds value,
        // computed with a different argument pair, is greater, and otherwise goes at the end.
        for (int index = 1; index < source.Count; index++)
        {
            Outline outline = source[index];
            bool append = true;
            for (int position = 0; position < sorted.Count; position++)
            {
                Rect outlineBounds = outline.ReadBounds();
                double outlineValue = PolygonShape.RectValue(ref outlineBounds, 401, 433);
                Rect sortedBounds = sorted[position].ReadBounds();
                if (outlineValue < PolygonShape.RectValue(ref sortedBounds, 932, 900))
                {
                    sorted.Insert(position, outline);
                    append = false;
                    break;
                }
            }
            if (append)
            {
                sorted.Add(outline);
            }
        }
        // sorted.Count is read again on each pass, so pieces appended by a clip are also checked
        // against later outlines.
        for (int first = 0; first < sorted.Count - 1; first++)
        {
            for (int second = first + 1; second < sorted.Count; second++)
            {
                if (sorted[first].OverlapsWith(sorted[second]))
                {
                    List<Outline> clipped = ClipContours(sorted[first], sorted[second]);
                    if (clipped != null)
                    {
                        if (clipped.Count > 0)
                        {
                            // The first piece replaces the first outline and extra pieces go to
                            // the end. Decrementing second after removing it keeps the outline
                            // that shifts into that slot from being skipped. A null or empty clip
                            // result leaves both outlines as they were.
                            sorted[first] = clipped[0];
                            for (int part = 1; part < clipped.Count; part++)
                            {
                                sorted.Add(clipped[part]);
                            }
                            sorted.RemoveAt(second--);
                        }
                    }
                }
            }
        }
        result.AddRange(sorted);
        List<ArcEdge> largeArcs = new List<ArcEdge>();
        List<ArcEdge> arcs = new List<ArcEdge>();
        List<ArcEdge> duplicates = new List<ArcEdge>();
        foreach (Outline outline in result)
        {
            foreach (ArcEdge edge in outline)
            {
                // Because of the else-if, an edge that is a large arc goes only into largeArcs,
                // never into arcs.
                if (edge.IsLargeArc)
                {
                    largeArcs.Add(edge);
                }
                else if (edge.IsArc)
                {
                    arcs.Add(edge);
                }
            }
        }
        // A large arc is a duplicate when some ordinary arc has a center that PointsEqual accepts
        // and exactly the same radius. Decrementing index after the removal keeps the scan from
        // skipping the next entry.
        for (int index = 0; index < largeArcs.Count; index++)
        {
            ArcEdge largeArc = largeArcs[index];
            foreach (ArcEdge arc in arcs)
            {
                if (PathBuilder2.PointsEqual(largeArc.Center(), arc.Center(), 981, 937))
                {
                    if (largeArc.Radius == arc.Radius)
                    {
                        duplicates.Add(largeArc);
                        largeArcs.RemoveAt(index--);
                        break;
                    }
                }
            }
        }
        // For each duplicate, only the first node equal to it by == is removed, searching the
        // outlines in order.
        while (duplicates.Count > 0)
        {
            ArcEdge duplicate = duplicates[0];
            duplicates.RemoveAt(0);
            bool removed = false;
            foreach (Outline outline in result)
            {
                LinkedListNode<ArcEdge> node = outline.First;
                while (node != null)
                {
                    if (node.Value == duplicate)
                    {
                        removed = true;
                        outline.Remove(node);
                        break;
                    }
                    node = node.Next;
                }
                if (removed)
                {
                    break;
                }
            }
        }
        // Removing arcs can leave an outline with no edges before this pass runs.
        RemoveEmptyContours(result);
        return result;
    }
}
}
