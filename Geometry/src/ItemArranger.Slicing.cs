/*
 * Cuts a set of drawing items into stacked slabs of equal thickness covering their combined
 * bounds, and returns one new scene layer per item per slab. For each slab, every item's faces are
 * tested against the slab box: whole-inside faces are kept, and the rest are split first at the
 * slab's bottom plane and then at its top plane. The split segments can be chained into contours
 * and triangulated into cap faces. A single face counter is shared by both passes and every slab,
 * and the item finishing steps run only after all slabs are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ItemArranger : ModelBase
    {
        /// <summary>
        /// Returns the new layers. The input items are not returned; they are only passed on to
        /// this.ႳႨ.
        /// </summary>
        public List<DrawingItem> SliceIntoLayers(List<DrawingItem> items, Point3D origin, Point3D direction, double thickness, bool bottomFaces, bool topFaces, bool alignBottom)
        {
            var result = new List<DrawingItem>();
            var sliced = new List<DrawingItem>();
            Initialize(Localizer.Creator.Ⴄ(StringDecoder.DecodeString3(1540053400)));

            // The counter is decremented once per processed face across all slabs. It triggers
            // Diagnostics2.Ⴄ and is then reset to interval, so the call runs once every 1001
            // faces.
            var counter = 1000;
            var interval = 1000;

            Rect3D bounds = GetBounds(items);

            //レイヤー数
            int layerCount = (int)(Win32Api.Gdi.Ⴃ(ref bounds, 644, 744) / thickness);
            // The truncated quotient gains one layer when the second quotient is larger, so a
            // partial slab is still cut. For example, an extent of 10 with thickness 3 gives 3,
            // and since 3.33 > 3 it becomes 4.
            if (layerCount < Win32Api.Gdi.Ⴃ(ref bounds, 446, 466) / thickness)
            {
                layerCount++;
            }

            double height = BinaryHelpers.GetRect3DZ(ref bounds, 680, 741);
            // When not aligning to the bottom, the start height is moved down by layerCount *
            // thickness from the computed upper value, so the stack of slabs ends at that value
            // instead of starting at the lower bound.
            if (!alignBottom)
            {
                height = BinaryHelpers.GetRect3DZ(ref bounds, 979, 926) + Win32Api.Gdi.Ⴃ(ref bounds, 14, 98) - layerCount * thickness;
            }

            //レイヤーごとの処理
            for (int layer = 0; layer < layerCount; layer++)
            {
                //レイヤの領域
                var region = new Rect3D(new Point3D(SceneLayer2.GetRectX(ref bounds, 311, 307), Win32Api.Gdi.Ⴃ(ref bounds, 389, 494), height), new Size3D(RouteGenerator.ReadSizeX(ref bounds, 374, 274), SubmitEventArgs.GetRectHeight(ref bounds, 445, 472), thickness));

                // Items whose outputs are null or empty are skipped and get no layer. Each item
                // that does have outputs is added to sliced once for every slab.
                foreach (DrawingItem item in items)
                {
                    var groups = item.GetOutputs();
                    if (groups == null)
                    {
                        continue;
                    }
                    if (groups.Count <= 0)
                    {
                        continue;
                    }
                    sliced.Add(item);

                    var tolerance = 1e-12;

                    //カッティングレイヤーのデータに
                    var bottomContour = new Contour();
                    var topContour = new Contour();
                    // One scene layer is created per item per slab and is added to the result
                    // before any faces are placed in it.
                    var sceneLayer = new SceneLayer(StringDecoder.Decrypt(957506102), item.Ⴗ, null, true);
                    result.Add(sceneLayer);

                    //進行方向決定に使用
                    var p1 = new Point3D(10, 10, height);
                    var p2 = new Point3D(10, 20, height);
                    var p3 = new Point3D(20, 10, height);

                    // This point lies on the slab's top plane and anchors the second cut.
                    var top = new Point3D(10, 10, height + thickness);

                    var normal = VectorMath.Ⴍ(VectorMath.Ⴜ(p1, p2, p3));

                    foreach (FaceGroup group in groups)
                    {
                        //カッティング
                        var inside = new FaceGroup();
                        sceneLayer.GetChildren().Add(inside);
                        var remaining = new FaceGroup();
                        foreach (Edge2 face in group)
                        {
                            // A face counts as inside only when all three of its vertices lie in
                            // the slab region.
                            bool firstInside = ChartPanel.RectContains(ref region, face.ႭႥ(), 643, 669);
                            bool secondInside = ChartPanel.RectContains(ref region, face.ႭႣ(), 508, 482);
                            bool thirdInside = ChartPanel.RectContains(ref region, face.ႭႳ(), 668, 642);

                            if (firstInside && secondInside && thirdInside)
                            {
                                inside.Add(face);
                            }
                            else
                            {
                                // The face is split at the bottom plane. points holds the cut
                                // segment's ends, and the split pieces are read back through ႰႷ.
                                var points = face.Ⴄ(p1, normal, VectorMath.Ⴜ(normal), true);

                                //続きの線分の取得
                                if (face.ႰႷ() != null && face.ႰႷ().Length > 0)
                                {
                                    remaining.AddRange(face.ႰႷ());
                                    if (bottomFaces)
                                    {
                                        //点リスト
                                        bottomContour.Add(new ArcEdge(points[0], points[1], null));
                                    }
                                }
                                else
                                {
                                    // A face that yields no pieces is passed whole to the
                                    // top-plane pass.
                                    remaining.Add(face);
                                }
                            }

                            //miscellaneous work.
                            if (counter-- == 0)
                            {
                                Diagnostics2.Ⴄ();
                                counter = interval;
                            }
                        }

                        foreach (Edge2 face in remaining)
                        {
                            var first = face.ႭႥ();
                            // Vertices within tolerance of the bottom plane are snapped exactly
                            // onto it, so faces that touched the plane pass the containment test
                            // below.
                            if (DrillToolpath2.ႤႠ(first.Z - p1.Z, 509, 480) < tolerance) { face.ႣႷ(new Point3D(first.X, first.Y, p1.Z)); }

                            var second = face.ႭႣ();
                            if (DrillToolpath2.ႤႠ(second.Z - p1.Z, 807, 826) < tolerance) { face.ႣႤ(new Point3D(second.X, second.Y, p1.Z)); }

                            var third = face.ႭႳ();
                            if (DrillToolpath2.ႤႠ(third.Z - p1.Z, 191, 162) < tolerance) { face.ႣႨ(new Point3D(third.X, third.Y, p1.Z)); }

                            bool firstInside = ChartPanel.RectContains(ref region, face.ႭႥ(), 565, 555);
                            bool secondInside = ChartPanel.RectContains(ref region, face.ႭႣ(), 506, 484);
                            bool thirdInside = ChartPanel.RectContains(ref region, face.ႭႳ(), 829, 803);

                            if (firstInside && secondInside && thirdInside)
                            {
                                inside.Add(face);
                            }
                            else
                            {
                                // The face is split at the top plane. Only the pieces from ႰႤ are
                                // kept, and a face with no pieces is dropped.
                                var points = face.Ⴄ(top, normal, VectorMath.Ⴜ(normal), true);

                                //続きの線分の取得
                                if (face.ႰႤ() != null && face.ႰႤ().Length > 0)
                                {
                                    inside.AddRange(face.ႰႤ());
                                    if (topFaces)
                                    {
                                        //点リスト
                                        topContour.Add(new ArcEdge(points[0], points[1], null));
                                    }
                                }
                            }

                            //miscellaneous work.
                            if (counter-- == 0)
                            {
                                Diagnostics2.Ⴄ();
                                counter = interval;
                            }
                        }
                    }

                    var contours = new List<Contour>();
                    // Both cap passes reuse contours and these variables, so contours is cleared
                    // before the top cap is built.
                    List<Contour> chained = null;
                    List<Point3D[]> triangles = null;
                    var faces = new FaceGroup();

                    if (bottomFaces)
                    {
                        chained = bottomContour.ChainEdges();
                        contours.AddRange(chained);
                        triangles = MeshExtensions.Triangulate(contours);

                        if (triangles.Count > 0)
                        {
                            foreach (var triangle in triangles)
                            {
                                // The bottom cap uses vertex order 0, 2, 1, which is the reverse
                                // of the top cap's order, so the two caps have opposite winding.
                                var facet = new Edge2(triangle[0], triangle[2], triangle[1], direction);
                                faces.Add(facet);
                            }
                        }
                        // Cap groups are attached only when triangulation produced at least one
                        // facet.
                        if (faces.Count > 0)
                        {
                            sceneLayer.GetChildren().Add(faces);
                        }
                    }

                    if (topFaces)
                    {
                        contours.Clear();
                        chained = topContour.ChainEdges();
                        contours.AddRange(chained);
                        // A new group keeps the top cap separate from the bottom cap group that
                        // was already attached.
                        faces = new FaceGroup();
                        triangles = MeshExtensions.Triangulate(contours);
                        if (triangles.Count > 0)
                        {
                            foreach (var triangle in triangles)
                            {
                                var facet = new Edge2(triangle[0], triangle[1], triangle[2], direction);
                                faces.Add(facet);
                            }
                        }
                        if (faces.Count > 0)
                        {
                            sceneLayer.GetChildren().Add(faces);
                        }
                    }
                }

                // The next slab starts directly on top of this one.
                height += thickness;
            }
            // This runs once after all slabs, with the items collected over every slab.
            this.ႳႨ(sliced);
            foreach (DrawingItem item in result)
            {
                // Each resulting layer takes its colour and layer from this.ႤႳ() before Finish is
                // called.
                item.Color = this.ႤႳ().ႤႠႨ();
                item.Finish();
                item.Layer = this.ႤႳ();
            }
            this.ႥႤ();

            return result;
        }
    }
}
