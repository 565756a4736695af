/*
 * Groups shapes into ordered chains, each list of shapes becoming one path. Both methods work the
 * same way: take shapes one at a time from the front of a working copy, grow a chain from each
 * with BuildPath or SplitPath, flip the chain's order when ArePointsEqual matches the first
 * shape's MinPoint to the second's MaxPoint, and keep every non-empty chain. In exhaustive mode a
 * shape already found in an earlier path is skipped rather than starting a new chain. FindAllPaths
 * searches the renderer layer's groups in that mode, while FindPathsAlternate searches the input
 * list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using SlimDX;
using System.Windows;

using System.Windows.Media.Media3D;
using System.Runtime.CompilerServices;

namespace Geometry
{
    public partial class Shape2 : IDisposable, ICloneable, ItemNode
    {
        /// <summary>
        /// Returns an empty list when exhaustive is set and the first shape has no renderer.
        /// </summary>
        public static List<List<Shape2>> FindAllPaths(List<Shape2> shapes, bool exhaustive, bool strict = true)
        {

            var paths = new List<List<Shape2>>();

            if (exhaustive)
            {
                // shapes must be non-empty in exhaustive mode, because shapes[0] is read before
                // any count check.
                if (shapes[0].Renderer() != null)
                {
                    var groups = shapes[0].Renderer().GetLayer().GetGroups();

                    var remaining = new List<Shape2>(shapes);
                    // Chains are grown from every shape in the layer's flattened groups, not only
                    // from the shapes passed in; remaining controls only which shapes start a
                    // chain.
                    var candidates = Flatten(groups);

                    while (remaining.Count > 0)
                    {
                        var current = remaining[0];
                        remaining.RemoveAt(0);
                        var isNew = true;

                        foreach (var path in paths)
                        {
                            foreach (var shape in path)
                            {
                                // A shape counts as already used when any shape in an earlier path
                                // has the same GroupId, so each group starts at most one chain.
                                if (shape.GroupId == current.GroupId)
                                {
                                    isNew = false;
                                    break;
                                }
                            }
                            if (!isNew) break;
                        }
                        if (isNew)
                        {
                            var chain = SplitPath(current, candidates, strict);
                            // The orientation check needs at least two shapes; chains of length
                            // one are kept as they are.
                            if (chain.Count > 1)
                            {
                                if (ScriptEditorControl.ArePointsEqual(chain[0].MinPoint(), chain[1].MaxPoint(), 425, 453))
                                {
                                    chain.Reverse();
                                }
                            }
                            // Empty chains are dropped; every other chain, including one with a
                            // single shape, becomes a path.
                            if (chain.Count > 0)
                            {
                                paths.Add(chain);
                            }
                        }
                    }
                }
            }
            else
            {
                {
                    // Each pass takes the head off pending and builds a chain from it against the
                    // shapes still pending, with no check that the head already belongs to an
                    // earlier chain.
                    var pending = new List<Shape2>(shapes);
                    while (pending.Count > 0)
                    {
                        var first = pending[0];
                        pending.RemoveAt(0);
                        var chain = BuildPath(first, pending, strict);
                        if (chain.Count > 1)
                        {
                            if (ScriptEditorControl.ArePointsEqual(chain[0].MinPoint(), chain[1].MaxPoint(), 97, 13))
                            {
                                chain.Reverse();
                            }
                        }
                        if (chain.Count > 0)
                        {
                            paths.Add(chain);
                        }
                    }
                }
            }
            return paths;
        }

        public static List<List<Shape2>> FindPathsAlternate(List<Shape2> shapes, bool exhaustive, bool split)
        {
            // With split set, the result comes entirely from SplitPaths, and the other branches
            // are not used.
            if (split) return SplitPaths(shapes, exhaustive);

            var paths = new List<List<Shape2>>();

            if (exhaustive)
            {


                var remaining = new List<Shape2>(shapes);
                // candidates is a full copy that this loop never changes, so every chain is
                // searched against all input shapes.
                var candidates = new List<Shape2>(shapes);
                while (remaining.Count > 0)
                {
                    var current = remaining[0];
                    remaining.RemoveAt(0);
                    var isNew = true;
                    foreach (var path in paths)
                    {
                        foreach (var shape in path)
                        {
                            // Here a shape is skipped only when that same shape (compared with ==)
                            // is already in a path, not when one from its group is.
                            if (shape == current)
                            {
                                isNew = false;
                                break;
                            }
                        }
                        if (!isNew) break;
                    }
                    if (isNew)
                    {
                        // Chains here always use the non-strict mode of SplitPath.
                        var chain = SplitPath(current, candidates, false);
                        if (chain.Count > 1)
                        {
                            if (ScriptEditorControl.ArePointsEqual(chain[0].MinPoint(), chain[1].MaxPoint(), 137, 229))
                            {
                                chain.Reverse();
                            }
                        }
                        if (chain.Count > 0)
                        {
                            paths.Add(chain);
                        }
                    }
                }
            }
            else
            {
                {
                    var pending = new List<Shape2>(shapes);
                    while (pending.Count > 0)
                    {
                        var first = pending[0];
                        pending.RemoveAt(0);
                        // Unlike FindAllPaths, this branch uses SplitPath rather than BuildPath,
                        // searching only the shapes still pending.
                        var chain = SplitPath(first, pending, false);
                        if (chain.Count > 1)
                        {
                            if (ScriptEditorControl.ArePointsEqual(chain[0].MinPoint(), chain[1].MaxPoint(), 573, 593))
                            {
                                chain.Reverse();
                            }
                        }
                        if (chain.Count > 0)
                        {
                            paths.Add(chain);
                        }
                    }
                }

            }
            return paths;
        }
    }
}
