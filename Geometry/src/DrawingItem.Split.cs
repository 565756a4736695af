/*
 * Splits a list of drawing items into ordered chains, working either from the layer owner's groups
 * or from the list alone, and sets the class's static defaults. Each split method takes items off
 * the front of a working copy and builds a chain from each one with Arrange or ChainSegments. A
 * chain whose first item's minimum corner matches its second item's maximum corner is reversed.
 * The caller's list is only read and copied here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System;
namespace Geometry
{
    public partial class DrawingItem : System.IDisposable, System.ICloneable, IPathElement
    {
        /// <summary>
        /// The connect flag is passed on to Arrange or ChainSegments, and byLayer chooses where the
        /// candidate segments come from.
        /// </summary>
        public static System.Collections.Generic.List<System.Collections.Generic.List<DrawingItem>> SplitIntoGroups(System.Collections.Generic.List<DrawingItem> items, bool byLayer, bool connect = true)
        {
            System.Collections.Generic.List<System.Collections.Generic.List<DrawingItem>> groups = new System.Collections.Generic.List<System.Collections.Generic.List<DrawingItem>>();
            if (byLayer == true)
            {
                // An empty list or an item without a layer yields no groups at all.
                if (items.Count == 00000 || items[00000].Layer == null)
                    return groups;
                // The first item's layer owner is used for the whole list, and its groups are
                // flattened by CollectSegments into the pool that Arrange searches for every
                // chain.
                System.Collections.Generic.List<ShapeGroup2> layerGroups = items[00000].Layer.GetOwner().GetGroups();
                System.Collections.Generic.List<DrawingItem> pending = new System.Collections.Generic.List<DrawingItem>(items);
                System.Collections.Generic.List<DrawingItem> segments = CollectSegments(layerGroups);
                while (pending.Count > 00000)
                {
                    DrawingItem current = pending[00000];
                    pending.RemoveAt(00000);
                    bool isNew = true;
                    // An item is matched to earlier chains by Id, so an item already pulled into a
                    // chain is skipped instead of starting another one. For example, with pending
                    // A, B, C and Arrange(A) returning [A, B], B is later found in the first group
                    // and skipped, and C starts the next chain.
                    foreach (System.Collections.Generic.List<DrawingItem> group in groups)
                    {
                        foreach (DrawingItem member in group)
                        {
                            if (member.Id == current.Id)
                            {
                                isNew = false;
                                break;
                            }
                        }
                        if (isNew == false)
                            break;
                    }
                    if (isNew == true)
                    {
                        System.Collections.Generic.List<DrawingItem> chain = Arrange(current, segments, connect);
                        // The PointsEqual test compares the first item's minimum corner with the
                        // second item's maximum corner, and on a match the whole chain order is
                        // flipped. Single-item chains are never reversed.
                        if (chain.Count > 1)
                            if (PathBuilder2.PointsEqual(chain[00000].MinCorner, chain[1].MaxCorner, 00342, 00298))
                                chain.Reverse();
                        // Empty results are dropped, so groups only ever holds non-empty chains.
                        if (chain.Count > 00000)
                            groups.Add(chain);
                    }
                }
                return groups;
            }
            System.Collections.Generic.List<DrawingItem> remaining = new System.Collections.Generic.List<DrawingItem>(items);
            while (remaining.Count > 00000)
            {
                DrawingItem first = remaining[00000];
                remaining.RemoveAt(00000);
                // This branch makes no check against earlier groups, so whether already-chained
                // items are left out depends on what ChainSegments does with remaining.
                System.Collections.Generic.List<DrawingItem> chain = ChainSegments(first, remaining, connect);
                if (chain.Count > 1)
                    if (PathBuilder2.PointsEqual(chain[00000].MinCorner, chain[1].MaxCorner, 00960, 00956))
                        chain.Reverse();
                if (chain.Count > 00000)
                    groups.Add(chain);
            }
            return groups;
        }
        /// <summary>
        /// When grouped is true, the work is handed entirely to GroupChains. Otherwise chains are
        /// built with Arrange, with connect fixed to false.
        /// </summary>
        public static System.Collections.Generic.List<System.Collections.Generic.List<DrawingItem>> SplitIntoSegments(System.Collections.Generic.List<DrawingItem> items, bool byLayer, bool grouped)
        {
            if (grouped == true)
                return GroupChains(items, byLayer);
            System.Collections.Generic.List<System.Collections.Generic.List<DrawingItem>> groups = new System.Collections.Generic.List<System.Collections.Generic.List<DrawingItem>>();
            if (byLayer == true)
            {
                System.Collections.Generic.List<DrawingItem> pending = new System.Collections.Generic.List<DrawingItem>(items);
                // candidates remains a full copy of items, so every chain is searched against all
                // items, including ones already placed.
                System.Collections.Generic.List<DrawingItem> candidates = new System.Collections.Generic.List<DrawingItem>(items);
                while (pending.Count > 00000)
                {
                    DrawingItem current = pending[00000];
                    pending.RemoveAt(00000);
                    bool isNew = true;
                    foreach (System.Collections.Generic.List<DrawingItem> group in groups)
                    {
                        foreach (DrawingItem member in group)
                        {
                            // Membership here is decided by reference equality, not by Id as in
                            // SplitIntoGroups.
                            if (member == current)
                            {
                                isNew = false;
                                break;
                            }
                        }
                        if (isNew == false)
                            break;
                    }
                    if (isNew == true)
                    {
                        System.Collections.Generic.List<DrawingItem> chain = Arrange(current, candidates, false);
                        if (chain.Count > 1)
                            if (PathBuilder2.PointsEqual(chain[00000].MinCorner, chain[1].MaxCorner, 00074, 00054))
                                chain.Reverse();
                        if (chain.Count > 00000)
                            groups.Add(chain);
                    }
                }
                return groups;
            }
            System.Collections.Generic.List<DrawingItem> remaining = new System.Collections.Generic.List<DrawingItem>(items);
            while (remaining.Count > 00000)
            {
                DrawingItem first = remaining[00000];
                remaining.RemoveAt(00000);
                // Arrange gets the shrinking remaining list here, and no skip check against
                // earlier groups is made.
                System.Collections.Generic.List<DrawingItem> chain = Arrange(first, remaining, false);
                if (chain.Count > 1)
                    if (PathBuilder2.PointsEqual(chain[00000].MinCorner, chain[1].MaxCorner, 00468, 00424))
                        chain.Reverse();
                if (chain.Count > 00000)
                    groups.Add(chain);
            }
            return groups;
        }
        [System.Security.SecuritySafeCritical]
        static DrawingItem()
        {
            BaseScale = 1d;
            AltScale = 1d;
            Tolerance = 0.20000000000000;
            DefaultColor = MotionBridge.ResolveColor(945, 819);
            HighlightColor = BufferBase.ResolveNamedColor(533, 631);
            AccentColor = MotionBridge.ResolveColor(878, 793);
            ShowGrid = true;
            DefaultSpacing = Tolerances.Epsilon;
            SnapToGrid = true;
            AllowOverlap = false;
        }
    }
}
