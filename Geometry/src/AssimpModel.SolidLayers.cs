/*
 * Slices mesh shapes into horizontal slabs of a fixed height and returns one ModelGroup per shape
 * and slab, holding the faces clipped to that slab plus optional flat caps. BuildSolidLayers uses
 * the passed shapes only to compute the Z range and slab count, then walks meshShapes once per
 * slab. Each face is tested against the slab box, cut at the lower plane, then cut at the upper
 * plane. Cut segments are collected for cap triangulation. The sliced source shapes are then
 * removed, the groups are colored, committed and given the renderer, and the view is invalidated.
 */
using PririTra.Script;
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class AssimpModel : LayoutBase
    {
        #region Methods

        /// <summary>
        /// Cuts the mesh shapes into horizontal slabs and returns one group per shape and slab.
        /// </summary>
        /// <param name="shapes">The shapes whose bounds define the slab range.</param>
        /// <param name="origin">Not used by the slicing.</param>
        /// <param name="normal">Normal given to the generated cap faces.</param>
        /// <param name="layerHeight">Thickness of each slab.</param>
        /// <param name="closeBottom">Adds a triangulated cap on the lower plane of each slab.</param>
        /// <param name="closeTop">Adds a triangulated cap on the upper plane of each slab.</param>
        /// <param name="alignBottom">Starts the first slab at the bottom of the bounds instead of aligning the last slab with the top.</param>
        /// <returns>The generated slab groups.</returns>
        public List<Shape2> BuildSolidLayers(List<Shape2> shapes, Point3D origin, Point3D normal, double layerHeight, bool closeBottom, bool closeTop, bool alignBottom)
        {
            var groups = new List<Shape2>();
            var slicedShapes = new List<Shape2>();
            ShowStatus(Localizer.ResourceLookup.Get(StringDecoder.DecodeString2(673209583)));
            // Shared across every slab, shape and face loop: it is decremented once per face, and
            // DoEvents runs when it reaches zero, so after the first 1001 faces and then every
            // 1001 faces.
            var countdown = 1000;
            var interval = 1000;
            var bounds = ComputeBounds(shapes);
            // Rounds the slab count up: SizeZ 10 with layerHeight 3 gives 3.33, truncated to 3,
            // then raised to 4.
            var layerCount = (int)(bounds.SizeZ / layerHeight);
            if (layerCount < bounds.SizeZ / layerHeight)
                layerCount++;
            // Without alignBottom the stack ends flush with the top of the bounds: for the example
            // above z starts at Z + 10 - 12, which is 2 below the bottom.
            var z = alignBottom ? bounds.Z : bounds.Z + bounds.SizeZ - layerCount * layerHeight;

            for (var layer = 0; layer < layerCount; layer++)
            {
                var slab = new Rect3D(new Point3D(bounds.X, bounds.Y, z), new Size3D(bounds.SizeX, bounds.SizeY, layerHeight));

                // Each slab walks meshShapes, not the shapes argument, so a shape contributes one
                // group per slab.
                foreach (var shape in meshShapes)
                {
                    var batches = shape.GetHoles();
                    if (batches == null || batches.Count <= 0)
                        continue;

                    slicedShapes.Add(shape);
                    const double tolerance = 1e-12;
                    var lowerEdges = new SegmentPath();
                    var upperEdges = new SegmentPath();
                    // The group is created and listed before any faces are known, so a slab with
                    // no faces still yields an empty group.
                    var group = new ModelGroup(StringDecoder.ResolveString(1296867048), owner, null, true);
                    groups.Add(group);

                    // Three points sharing height z span the lower cutting plane, so planeNormal
                    // is vertical; upperA is the same point moved to the slab's top.
                    var lowerA = new Point3D(10d, 10d, z);
                    var lowerB = new Point3D(10d, 20d, z);
                    var lowerC = new Point3D(20d, 10d, z);
                    var upperA = new Point3D(10d, 10d, z + layerHeight);
                    var planeNormal = PointMath.Normalize(PointMath.Normal(lowerA, lowerB, lowerC));

                    foreach (var batch in batches)
                    {
                        var inside = new RenderBatch();
                        group.GetChildren().Add(inside);
                        var pending = new RenderBatch();

                        foreach (var face in batch)
                        {
                            // A face is kept unchanged only when all three vertices fall inside
                            // the slab box.
                            var insideA = Outline.BoxContains(ref slab, face.VertexA, 431, 491);
                            var insideB = Outline.BoxContains(ref slab, face.VertexB, 255, 187);
                            var insideC = Outline.BoxContains(ref slab, face.VertexC, 87, 19);

                            if (insideA && insideB && insideC)
                            {
                                inside.Add(face);
                            }
                            else
                            {
                                // Otherwise the face is cut by the lower plane; SubFacesA are kept
                                // for the upper test, and the returned cut points form a segment
                                // for the bottom cap.
                                var cut = face.Subdivide(lowerA, planeNormal, PointMath.Magnitude(planeNormal), true);
                                if (face.SubFacesA != null && face.SubFacesA.Length > 0)
                                {
                                    pending.AddRange(face.SubFacesA);
                                    if (closeBottom)
                                        lowerEdges.Add(new Arc2(cut[0], cut[1], null));
                                }
                                else
                                {
                                    // Faces the lower plane does not split still go through the
                                    // upper test below.
                                    pending.Add(face);
                                }
                            }

                            if (countdown-- == 0)
                            {
                                BoundsMath.DoEvents();
                                countdown = interval;
                            }
                        }

                        // Second pass over lower-cut faces and uncut straddlers, now clipped
                        // against the upper plane.
                        foreach (var face in pending)
                        {
                            // Vertices within 1e-12 of the lower plane are snapped exactly onto it
                            // so the box test below judges cut points consistently.
                            if (Math.Abs(face.VertexA.Z - lowerA.Z) < tolerance)
                                face.VertexA = new Point3D(face.VertexA.X, face.VertexA.Y, lowerA.Z);
                            if (Math.Abs(face.VertexB.Z - lowerA.Z) < tolerance)
                                face.VertexB = new Point3D(face.VertexB.X, face.VertexB.Y, lowerA.Z);
                            if (Math.Abs(face.VertexC.Z - lowerA.Z) < tolerance)
                                face.VertexC = new Point3D(face.VertexC.X, face.VertexC.Y, lowerA.Z);

                            var insideA = Outline.BoxContains(ref slab, face.VertexA, 885, 817);
                            var insideB = Outline.BoxContains(ref slab, face.VertexB, 15, 75);
                            var insideC = Outline.BoxContains(ref slab, face.VertexC, 322, 262);

                            if (insideA && insideB && insideC)
                            {
                                inside.Add(face);
                            }
                            else
                            {
                                // Only SubFacesB of the upper cut are kept; a pending face that is
                                // neither inside nor yields SubFacesB is left out of the group.
                                var cut = face.Subdivide(upperA, planeNormal, PointMath.Magnitude(planeNormal), true);
                                if (face.SubFacesB != null && face.SubFacesB.Length > 0)
                                {
                                    inside.AddRange(face.SubFacesB);
                                    if (closeTop)
                                        upperEdges.Add(new Arc2(cut[0], cut[1], null));
                                }
                            }

                            if (countdown-- == 0)
                            {
                                BoundsMath.DoEvents();
                                countdown = interval;
                            }
                        }
                    }

                    var paths = new List<SegmentPath>();
                    var cap = new RenderBatch();
                    if (closeBottom)
                    {
                        // Cut segments are split into separate subpaths before triangulation, so
                        // each closed outline can form its own cap region.
                        paths.AddRange(lowerEdges.SplitIntoSubpaths());
                        foreach (var triangle in PanelExtensions.Triangulate(paths))
                            cap.Add(new MeshFace(triangle[0], triangle[2], triangle[1], normal));
                        if (cap.Count > 0)
                            group.GetChildren().Add(cap);
                    }
                    if (closeTop)
                    {
                        // The path list is reused, so it is cleared to keep bottom outlines out of
                        // the top cap.
                        paths.Clear();
                        paths.AddRange(upperEdges.SplitIntoSubpaths());
                        cap = new RenderBatch();
                        foreach (var triangle in PanelExtensions.Triangulate(paths))
                            cap.Add(new MeshFace(triangle[0], triangle[1], triangle[2], normal));
                        if (cap.Count > 0)
                            group.GetChildren().Add(cap);
                    }
                }

                z += layerHeight;
            }

            // The source shapes are removed only after every slab has been built from them.
            RemoveShapes(slicedShapes);
            foreach (var group in groups)
            {
                // Every group is colored, committed and assigned the renderer before the single
                // invalidation below.
                group.Color(GetRenderer().GetColor());
                group.Commit();
                group.Renderer(GetRenderer());
            }
            OnInvalidate();
            return groups;
        }

        #endregion Methods
    }
}
