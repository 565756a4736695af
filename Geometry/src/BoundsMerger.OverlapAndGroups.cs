using System;
using System.Collections.Generic;
using System.Windows;

namespace Geometry {
    public partial class BoundsMerger {

        /// <summary>
        /// Sweeps along X over both outlines, starting where their bounds begin to overlap.
        /// At each step the edges of the first outline that span the current position are tested against
        /// the edges of the second outline that span the position shifted by the given distance.
        /// </summary>
        /// <param name="first">Outline whose edges are tested.</param>
        /// <param name="second">Outline tested against.</param>
        /// <param name="distance">Shift between the two outlines.</param>
        /// <returns>True as soon as one pair of edges has a clear path, otherwise false.</returns>
        private bool HasOverlap(Outline first, Outline second, double distance) {
            // Clearance is 90% of the distance, so with a distance of 10 the edges are tested
            // against 9.
            double clearance = distance - distance * 0.1;
            Rect firstBounds = first.ReadBounds();
            Rect secondBounds = second.ReadBounds();
            // Start where both bounds have begun, since before that only one outline can have
            // edges at the current position.
            double position = Math.Max(firstBounds.Left, secondBounds.Left);
            bool found = true;
            Contour firstEdges = new Contour();
            Contour secondEdges = new Contour();

            // When BypassChecks is set, the sweep is skipped and the method returns false.
            while (found && !BypassChecks) {
                firstEdges.Clear();
                secondEdges.Clear();

                foreach (ArcEdge edge in first) {
                    Rect bounds = edge.Bounds();
                    if (bounds.Left <= position && bounds.Right >= position) {
                        firstEdges.Add(edge);
                    }
                }
                foreach (ArcEdge edge in second) {
                    Rect bounds = edge.Bounds();
                    // The second outline is sampled at position minus distance, so its edges are
                    // compared as if shifted right by the distance.
                    if (bounds.Left <= position - distance && bounds.Right >= position - distance) {
                        secondEdges.Add(edge);
                    }
                }

                foreach (ArcEdge firstEdge in firstEdges) {
                    foreach (ArcEdge secondEdge in secondEdges) {
                        if (firstEdge.HasClearPathTo(secondEdge, clearance)) {
                            return true;
                        }
                    }
                }

                // The next position is where the next edge starts to the right.
                double next = 0d;
                // If neither outline has an edge starting beyond the current position, the loop
                // ends and the method returns false.
                found = false;
                // This takes the first matching edge and stops, so it finds the nearest start only
                // when edges are ordered by left bound, as SortByPosition provides.
                foreach (ArcEdge edge in first) {
                    if (edge.Bounds().Left > position) {
                        next = edge.Bounds().Left;
                        found = true;
                        break;
                    }
                }
                foreach (ArcEdge edge in second) {
                    if (edge.Bounds().Left + distance > position) {
                        // Keep the smaller of the two candidates so that no edge start is skipped.
                        if (!found || edge.Bounds().X + distance < next) {
                            next = edge.Bounds().X + distance;
                        }
                        found = true;
                        break;
                    }
                }
                position = next;
            }
            return false;
        }

        /// <summary>
        /// Returns the edges of the given outline sorted by their bounds.
        /// </summary>
        private Outline SortByPosition(Outline outline) {
            Contour contour = outline.ToContour();
            // The sweep in HasOverlap relies on this order to find the next edge start.
            contour.Sort(new BoundsComparer());
            return contour.ToChain();
        }

        /// <summary>
        /// Wraps each contour into a shape group and merges adjacent groups.
        /// </summary>
        public static List<ShapeGroup3> WrapItems(List<Contour> contours) {
            List<ShapeGroup3> groups = new List<ShapeGroup3>();
            foreach (Contour contour in contours) {
                groups.Add(new ShapeGroup3(contour.ToChain()));
            }
            // Merging runs only after every contour has been wrapped, so adjacency is checked
            // across the whole list.
            ShapeExtensions.MergeAdjacentShapes(groups);
            return groups;
        }

        /// <summary>
        /// Collects the contours of all given shape groups.
        /// </summary>
        public static List<Contour> UnwrapItems(List<ShapeGroup3> groups, bool closed = true) {
            List<Contour> contours = new List<Contour>();
            foreach (ShapeGroup3 group in groups) {
                // A single group can yield several contours.
                contours.AddRange(group.WriteClosed(closed));
            }
            return contours;
        }

        /// <summary>
        /// Collects the offset figures of all given shape groups.
        /// </summary>
        public static List<Contour> FlattenItems(List<ShapeGroup3> groups, bool inner, bool outer = true) {
            List<Contour> contours = new List<Contour>();
            foreach (ShapeGroup3 group in groups) {
                contours.AddRange(group.CollectOffsetFigures(inner, outer));
            }
            return contours;
        }

        public List<Contour> ArrangeItems(List<Contour> contours, double offset, double spacing, double tolerance, bool closed) {
            return this.BuildOutline(contours, offset, spacing, tolerance, closed, true, true);
        }
    }
}
