/*
 * Collects built outlines and two edge chains, with hooks that derived builders override to
 * produce and tidy them. MergeEdges joins the left chain and then the right chain into one outline
 * and empties both chains. When IsDirty is set, it splits that outline into polygons and keeps
 * only the longest. TakePaths hands over the gathered paths and empties the builder's own list.
 * Both methods call Prepare first, so a derived builder can reshape its state before anything is
 * read.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class PathBuilder4
    {
        /// <summary>
        /// Outlines gathered by derived builders; TakePaths and derived Prepare overrides replace
        /// or drain its contents.
        /// </summary>
        protected List<Outline2> paths;

        /// <summary>
        /// Segments here are copied into MergeEdges' result before those of rightEdge, then both
        /// chains are cleared.
        /// </summary>
        protected Outline2 leftEdge;

        protected Outline2 rightEdge;

        /// <summary>
        /// Makes MergeEdges reduce its result to polygons; MergeEdges resets it to false after
        /// every call, whatever the outcome.
        /// </summary>
        protected bool IsDirty;

        [System.Runtime.CompilerServices.SpecialName]
        public virtual bool HasWidth()
        {
            return true;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public virtual bool IsEmpty()
        {
            return true;
        }

        public PathBuilder4()
        {
            this.leftEdge = new Outline2();
            this.rightEdge = new Outline2();
            this.paths = new List<Outline2>();
        }

        public virtual List<Outline2> BuildPaths(double x1, double y1, double x2, double y2)
        {
            return new List<Outline2>();
        }

        public virtual Outline2 MergeEdges()
        {
            // Runs first so a derived class can adjust paths or edges before they are copied.
            this.Prepare();
            Outline2 outline = new Outline2();
            for (System.Collections.Generic.LinkedListNode<ArcSegment> linkedListNode = this.leftEdge.First; linkedListNode != null; linkedListNode = linkedListNode.Next)
            {
                outline.AddLast(linkedListNode.Value);
            }
            for (System.Collections.Generic.LinkedListNode<ArcSegment> linkedListNode2 = this.rightEdge.First; linkedListNode2 != null; linkedListNode2 = linkedListNode2.Next)
            {
                outline.AddLast(linkedListNode2.Value);
            }
            // Clearing makes each call consume the edges, so a second call with no new segments
            // returns an empty outline.
            this.leftEdge.Clear();
            this.rightEdge.Clear();
            if (this.IsDirty)
            {
                List<Polygon2> list = outline.ToSegmentList().SplitIntoPolygons(ItemFilter.None);
                // If the split yields no polygons, neither branch runs and the plain concatenation
                // is returned.
                if (list.Count == 1)
                {
                    outline = list[0].ToChain();
                }
                else if (list.Count > 1)
                {
                    // Picks the polygon with the greatest ComputeLength; for lengths 10, 25, 7 the
                    // second wins, and ties keep the earlier one because the test is strictly
                    // greater.
                    Polygon2 longest = list[0];
                    double num = longest.ComputeLength();
                    for (int i = 1; i < list.Count; i++)
                    {
                        double num2 = list[i].ComputeLength();
                        if (num2 > num)
                        {
                            num = num2;
                            longest = list[i];
                        }
                    }
                    outline = longest.ToChain();
                }
            }
            this.IsDirty = false;
            return outline;
        }

        public List<Outline2> TakePaths()
        {
            this.Prepare();
            List<Outline2> list = new List<Outline2>();
            // Copies references into a fresh list, then clears the field, so the caller owns the
            // returned list and the builder starts empty.
            if (this.paths != null)
            {
                list.AddRange(this.paths);
                this.paths.Clear();
            }
            return list;
        }

        protected virtual void Prepare()
        {
        }

        internal static MessageBoxResult ShowMessage(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon, int g, int h)
        {
            // Forwards owner, text, caption, buttons and icon to MessageBox.Show and returns the
            // button the user chose.
            return MessageBox.Show(owner, text, caption, button, icon);
        }
    }
}
