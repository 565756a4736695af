/*
 * Cuts facet-based shapes into horizontal slabs of one fixed height and returns one new composite
 * shape for each slab and each selected node that has outputs. For every slab, facets wholly
 * inside the slab's box are kept. The others are split at the slab bottom, snapped and split again
 * at the slab top, and the cut segments from those splits are gathered into outlines that can be
 * triangulated into bottom and top caps. After all slabs are built, the sliced source nodes are
 * removed and each new shape is colored, finished and attached to the active child.
 */
namespace Geometry
{
    using System.Collections.Generic;
    using System.Windows.Media.Media3D;

    public partial class PanelBuilder : CadObject
    {
        /// <summary>
        /// The nodes argument is used only to compute the bounds that fix slab count and placement;
        /// the shapes that are actually sliced come from this.Selected. The direction argument is
        /// passed to every cap facet.
        /// </summary>
        public List<PathNode> BuildSurfaces(List<PathNode> nodes, Point3D origin, Point3D direction, double sliceHeight, bool capBottom, bool capTop, bool alignToBottom)
        {
            // Collects one CompositeShape2 for each pair of slab and selected node with outputs;
            // for example, 3 slabs and 2 such nodes give 6 shapes.
            List<PathNode> list = new List<PathNode>();
            List<PathNode> slicedSources = new List<PathNode>();
            this.InvalidateMessage(DocumentManager.Catalog.GetString(StringDecoder.DecryptString4(1188681487)));
            // The test reads the value before decrementing it, so it is compared at 1000, 999, ...
            // 0, and Initialize runs on the 1001st facet counted since the last reset.
            int facetsUntilYield = 1000;
            int yieldInterval = 1000;
            Rect3D bounds = this.GetBounds(nodes);
            // The cast truncates, and the check below adds one when a remainder is left, so the
            // count is rounded up; height 10 with sliceHeight 3 gives 3, then 4, while height 9
            // stays at 3.
            int sliceCount = (int)(PririTra.Script.Shape.GetSizeZ(ref bounds, 306, 315) / sliceHeight);
            if (sliceCount < PririTra.Script.Shape.GetSizeZ(ref bounds, 846, 839) / sliceHeight)
            {
                sliceCount++;
            }
            // With alignToBottom, the first slab starts at this value and any overhang of the last
            // slab lies above the bounds.
            double sliceBottomZ = ChartPanel.SelectAxis(ref bounds, 650, 692);
            if (!alignToBottom)
            {
                // Otherwise the start moves down so the stack ends at the same base plus the
                // height; with height 10 and 4 slabs of 3, the start is base + 10 - 12, which is
                // base - 2.
                sliceBottomZ = ChartPanel.SelectAxis(ref bounds, 560, 526) + PririTra.Script.Shape.GetSizeZ(ref bounds, 884, 893) - sliceCount * sliceHeight;
            }
            for (int i = 0; i < sliceCount; i++)
            {
                // The box spans the bounds in X and Y and covers only this slab in Z, from
                // sliceBottomZ up by sliceHeight.
                Rect3D rect = new Rect3D(new Point3D(ChartPanel.SelectAxis(ref bounds, 280, 292), ChartPanel.SelectAxis(ref bounds, 120, 69), sliceBottomZ), new Size3D(ValueConverter.GetSizeX(ref bounds, 665, 657), ScriptWindow.GetSizeY(ref bounds, 420, 500), sliceHeight));
                // Each selected node is visited once per slab, and its outputs are read again
                // every time.
                foreach (PathNode node in this.Selected)
                {
                    List<Layer2> outputs = node.GetOutputs();
                    if (outputs != null)
                    {
                        if (outputs.Count > 0)
                        {
                            slicedSources.Add(node);
                            // Vertex Z values this close to the slab bottom are moved onto it
                            // exactly in the second pass.
                            double snapTolerance = 1E-12;
                            Polygon2 polygon = new Polygon2();
                            Polygon2 polygon2 = new Polygon2();
                            // The shape is added to the result before it is filled, so it is
                            // returned even if none of its parts get facets.
                            CompositeShape2 shape = new CompositeShape2(StringDecoder.DecodeString(1390533207), this.Style, null, true);
                            list.Add(shape);
                            // These three points share one Z, so the unit normal v from them lies
                            // along the Z axis; point3D2 and point3D3 fix the bottom and top
                            // cutting planes for this slab.
                            Point3D point3D2 = new Point3D(10.0, 10.0, sliceBottomZ);
                            Point3D a = new Point3D(10.0, 20.0, sliceBottomZ);
                            Point3D b = new Point3D(20.0, 10.0, sliceBottomZ);
                            Point3D point3D3 = new Point3D(10.0, 10.0, sliceBottomZ + sliceHeight);
                            Vector3D v = Point3DExtensions.ToVector(Point3DExtensions.UnitNormal(point3D2, a, b));
                            // For each output layer, layer3 gathers the facets kept for this slab
                            // and is a part of the shape, while layer4 holds facets waiting for
                            // the top-plane pass.
                            foreach (Layer2 layer in outputs)
                            {
                                Layer2 layer3 = new Layer2();
                                shape.GetParts().Add(layer3);
                                Layer2 layer4 = new Layer2();
                                foreach (Facet facet in layer)
                                {
                                    bool vertexAInside = GlyphCache.Rect3DContains(ref rect, facet.GetVertexA(), 139, 165);
                                    bool vertexBInside = GlyphCache.Rect3DContains(ref rect, facet.GetVertexB(), 550, 520);
                                    bool vertexCInside = GlyphCache.Rect3DContains(ref rect, facet.GetVertexC(), 763, 725);
                                    if (vertexAInside && vertexBInside && vertexCInside)
                                    {
                                        layer3.Add(facet);
                                    }
                                    else
                                    {
                                        // The split at the bottom plane counts only if it yields
                                        // at least two cut points and some near pieces; those
                                        // pieces go on to the top pass and the segment is saved
                                        // for the bottom cap. In every other case the whole facet
                                        // goes on unchanged.
                                        Point3D[] bottomCut = facet.Split(point3D2, v, Point3DExtensions.VectorLength(v), true);
                                        if (bottomCut.Length >= 2 && facet.GetNearFacets() != null && facet.GetNearFacets().Length > 0)
                                        {
                                            layer4.AddRange(facet.GetNearFacets());
                                            if (capBottom)
                                            {
                                                polygon.Add(new ArcSegment(bottomCut[0], bottomCut[1], null));
                                            }
                                        }
                                        else
                                        {
                                            layer4.Add(facet);
                                        }
                                    }
                                    // Every yieldInterval facets (1000), ControlHelpers.Initialize is
                                    // called. The counter is shared by both passes and all shapes.
                                    if (facetsUntilYield-- == 0)
                                    {
                                        ControlHelpers.Initialize();
                                        facetsUntilYield = yieldInterval;
                                    }
                                }
                                // Second pass: each waiting facet is snapped to the bottom plane,
                                // tested against the box again, and cut at the top plane if it is
                                // still not fully inside.
                                foreach (Facet facet2 in layer4)
                                {
                                    Point3D vertex = facet2.GetVertexA();
                                    // When vertex A's Z lies within snapTolerance of the bottom
                                    // plane, as computed here, its Z is set to that plane's Z and
                                    // its X and Y are kept, so the containment test below sees it
                                    // on the plane.
                                    if (ArcSegment.ApplyTrig(PageSummaryComparer.GetZ(ref vertex, 604, 561) - PageSummaryComparer.GetZ(ref point3D2, 892, 785), 458, 414) < snapTolerance)
                                    {
                                        vertex = facet2.GetVertexA();
                                        double x = ScriptPanel2.ReadPointX(ref vertex, 317, 280);
                                        vertex = facet2.GetVertexA();
                                        facet2.SetVertexA(new Point3D(x, PropertyEditorWindow.ReadPointY(ref vertex, 13, 61), PageSummaryComparer.GetZ(ref point3D2, 911, 994)));
                                    }
                                    // Vertex B is snapped in the same way.
                                    vertex = facet2.GetVertexB();
                                    if (ArcSegment.ApplyTrig(PageSummaryComparer.GetZ(ref vertex, 806, 843) - PageSummaryComparer.GetZ(ref point3D2, 386, 495), 704, 660) < snapTolerance)
                                    {
                                        vertex = facet2.GetVertexB();
                                        double x = ScriptPanel2.ReadPointX(ref vertex, 143, 170);
                                        vertex = facet2.GetVertexB();
                                        facet2.SetVertexB(new Point3D(x, PropertyEditorWindow.ReadPointY(ref vertex, 850, 866), PageSummaryComparer.GetZ(ref point3D2, 132, 233)));
                                    }
                                    // Vertex C is snapped in the same way.
                                    vertex = facet2.GetVertexC();
                                    if (ArcSegment.ApplyTrig(PageSummaryComparer.GetZ(ref vertex, 367, 258) - PageSummaryComparer.GetZ(ref point3D2, 97, 12), 727, 643) < snapTolerance)
                                    {
                                        vertex = facet2.GetVertexC();
                                        double x = ScriptPanel2.ReadPointX(ref vertex, 267, 302);
                                        vertex = facet2.GetVertexC();
                                        facet2.SetVertexC(new Point3D(x, PropertyEditorWindow.ReadPointY(ref vertex, 878, 862), PageSummaryComparer.GetZ(ref point3D2, 174, 195)));
                                    }
                                    bool snappedAInside = GlyphCache.Rect3DContains(ref rect, facet2.GetVertexA(), 109, 67);
                                    bool snappedBInside = GlyphCache.Rect3DContains(ref rect, facet2.GetVertexB(), 376, 342);
                                    bool snappedCInside = GlyphCache.Rect3DContains(ref rect, facet2.GetVertexC(), 490, 452);
                                    if (snappedAInside && snappedBInside && snappedCInside)
                                    {
                                        layer3.Add(facet2);
                                    }
                                    else
                                    {
                                        // Far pieces from the top split are kept and the segment
                                        // is saved for the top cap; a facet whose split gives
                                        // fewer than two points or no far pieces is not added to
                                        // this slab.
                                        Point3D[] topCut = facet2.Split(point3D3, v, Point3DExtensions.VectorLength(v), true);
                                        if (topCut.Length >= 2 && facet2.GetFarFacets() != null && facet2.GetFarFacets().Length > 0)
                                        {
                                            layer3.AddRange(facet2.GetFarFacets());
                                            if (capTop)
                                            {
                                                polygon2.Add(new ArcSegment(topCut[0], topCut[1], null));
                                            }
                                        }
                                    }
                                    if (facetsUntilYield-- == 0)
                                    {
                                        ControlHelpers.Initialize();
                                        facetsUntilYield = yieldInterval;
                                    }
                                }
                            }
                            // Caps are built once per node and slab, after all of its output
                            // layers are processed, from the segments gathered across those
                            // layers.
                            List<Polygon2> capOutlines = new List<Polygon2>();
                            Layer2 layer5 = new Layer2();
                            if (capBottom)
                            {
                                // BuildChains joins the saved bottom segments into polygons, and
                                // BuildTriangles turns those into triangles.
                                capOutlines.AddRange(polygon.BuildChains());
                                List<Point3D[]> triangles = MeshExtensions.BuildTriangles(capOutlines);
                                foreach (Point3D[] triangle in triangles)
                                {
                                    // Bottom triangles are stored as 0, 2, 1, which is the reverse
                                    // of the top cap's 0, 1, 2, so the two caps have opposite
                                    // winding.
                                    layer5.Add(new Facet(triangle[0], triangle[2], triangle[1], direction));
                                }
                                // A cap that produced no triangles is not added as a part.
                                if (layer5.Count > 0)
                                {
                                    shape.GetParts().Add(layer5);
                                }
                            }
                            if (capTop)
                            {
                                // capOutlines is reused and must be cleared, or the bottom outlines
                                // would be triangulated again into the top cap.
                                capOutlines.Clear();
                                capOutlines.AddRange(polygon2.BuildChains());
                                // A fresh layer keeps the top cap a separate part from the bottom
                                // cap.
                                layer5 = new Layer2();
                                List<Point3D[]> triangles2 = MeshExtensions.BuildTriangles(capOutlines);
                                foreach (Point3D[] triangle2 in triangles2)
                                {
                                    layer5.Add(new Facet(triangle2[0], triangle2[1], triangle2[2], direction));
                                }
                                if (layer5.Count > 0)
                                {
                                    shape.GetParts().Add(layer5);
                                }
                            }
                        }
                    }
                }
                // The next slab starts exactly where this one ended.
                sliceBottomZ += sliceHeight;
            }
            // The source shapes are removed only after all slabs are built, because the loop reads
            // this.Selected on every slab. A shape is added to slicedSources once per slab, so it can
            // appear there more than once.
            this.RemoveItemsFrom(slicedSources);
            // Each new shape takes its fill color from the active child, is finished, and then
            // gets the active child as its host canvas.
            using (List<PathNode>.Enumerator enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    PathNode node2 = enumerator.Current;
                    node2.SetFillColor(this.ActiveChild.GetColor());
                    node2.Finish();
                    node2.ApplyHostCanvas(this.ActiveChild);
                }
            }
            this.Invalidate();
            // The list can include shapes whose parts hold no facets.
            return list;
        }
    }
}
