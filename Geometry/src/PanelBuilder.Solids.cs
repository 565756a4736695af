/*
 * Turns the selected path nodes into new geometry: offset contour outlines, triangulated solids,
 * primitive boxes and cylinders, and rings placed along closed outlines. SplitPanels and
 * BuildShape share one intake step: they project the view bounds of every Contour node into 2D
 * polygons and drop empty ones. Then they hand the polygons to an OutlineClipper or turn them into
 * facet layers. Each builder attaches its new node to ActiveChild with ApplyHostCanvas.
 * SplitPanels and BuildShape call InvalidateLayout before building and Invalidate before
 * returning.
 */
namespace Geometry
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using System.Windows.Ink;

    public partial class PanelBuilder : CadObject
    {
        #region SplitPanels
        /// <summary>
        /// Returns one ContourSet per offset outline, or an empty list when no Contour node yields
        /// a non-empty polygon. Nodes of any other ShapeKind are skipped.
        /// </summary>
        public List<PathNode> SplitPanels(List<PathNode> nodes, double offset)
        {
            List<Polygon2>  polygons = new List<Polygon2>();
            int             index;
            double          elevation;
            int             next;
            OutlineClipper  clipper;
            List<Polygon2>  outlines;
            List<PathNode>  result;
            ContourSet      contourSet;
            foreach (PathNode node in nodes)
            {
                if (node.GetAnchor() != ShapeKind.Contour)
                {
                    continue;
                }
                polygons.AddRange(MeshExtensions.ProjectItems((node as ContourSet).GetViewBounds()));
            }
            for (index = 0; index < polygons.Count; index++)
            {
                if (polygons[index].Count == 0)
                {
                    // The decrement after removal makes the next pass recheck this slot, which now
                    // holds the element that shifted down. Without it, two adjacent empty polygons
                    // would leave the second in place.
                    polygons.RemoveAt(index--);
                }
            }
            if (polygons.Count == 0)
            {
                return new List<PathNode>();
            }
            // This is a running pairwise average, not a plain mean. For start Z values 0, 4 and 8
            // it goes 0, then 2, then 5, so later polygons weigh more.
            elevation = polygons[0].First().GetStartPoint().Z;
            for (next = 1; next < polygons.Count; next++)
            {
                elevation = (elevation + polygons[next].First().GetStartPoint().Z) / 2;
            }
            foreach (Polygon2 polygon in polygons)
            {
                // Segments are transformed with 0 before clipping and with the computed elevation
                // after it, so the clipper sees every polygon on one common level.
                polygon.TransformSegments(0);
            }
            clipper  = new OutlineClipper();
            outlines = new List<Polygon2>();
            this.InvalidateLayout();
            // The sign of offset picks the side. A negative value collects right outlines; zero or
            // a positive value collects left outlines.
            if (offset < 0)
            {
                foreach (Polygon2 polygon in polygons)
                {
                    clipper.AppendRightOutline(polygon, offset);
                    outlines.AddRange(clipper.RightOutline);
                }
            } else
            {
                foreach (Polygon2 polygon in polygons)
                {
                    clipper.AppendLeftOutline(polygon, offset);
                    outlines.AddRange(clipper.LeftOutline);
                }
            }
            foreach (Polygon2 outline in outlines)
            {
                outline.TransformSegments(elevation);
            }
            result = new List<PathNode>();
            foreach (Polygon2 outline in outlines)
            {
                // This chains the segments end to start and then closes the loop, so clipper
                // output with small gaps comes out as a closed ring. A single-segment outline is
                // left as it is.
                if (outline.Count > 1)
                {
                    for (int segment = 0; segment < outline.Count - 1; segment++)
                    {
                        outline[segment + 1].SetStartPoint(outline[segment].GetEndPoint());
                    }
                    outline[0].SetStartPoint(outline.Last().GetEndPoint());
                }
                contourSet = new ContourSet(StringDecoder.DecodeString2(417595552), this.Style, true);
                contourSet.GetViewBounds().Add(outline);
                // The fill colour comes from ActiveChild, so ActiveChild must be set before this
                // method is called.
                contourSet.SetFillColor(this.ActiveChild.GetColor());
                contourSet.GetAnchor();
                contourSet.SetLoaded(true);
                contourSet.ApplyHostCanvas(this.ActiveChild);
                result.Add(contourSet);
            }
            this.Invalidate();
            return result;
        }
        #endregion

        #region BuildDefault
        public PathNode BuildDefault()
        {
            return this.BuildShape(this.Selected);
        }
        #endregion

        #region BuildShape
        /// <summary>
        /// Unlike SplitPanels, this returns null, not an empty result, when there is nothing to
        /// build. Each source polygon becomes its own Layer2 inside a single CompositeShape2.
        /// </summary>
        public PathNode BuildShape(List<PathNode> nodes)
        {
            List<Polygon2>         polygons = new List<Polygon2>();
            int                    index;
            List<List<Point3D[]>>  triangleSets;
            CompositeShape2        shape;
            Layer2                 layer;
            foreach (PathNode node in nodes)
            {
                if (node.GetAnchor() != ShapeKind.Contour)
                {
                    continue;
                }
                polygons.AddRange(MeshExtensions.ProjectItems((node as ContourSet).GetViewBounds()));
            }
            for (index = 0; index < polygons.Count; index++)
            {
                if (polygons[index].Count == 0)
                {
                    polygons.RemoveAt(index--);
                }
            }
            if (polygons.Count == 0)
            {
                return null;
            }
            triangleSets = new List<List<Point3D[]>>();
            this.InvalidateLayout();
            foreach (Polygon2 polygon in polygons)
            {
                triangleSets.Add(polygon.ToPointArrays());
            }
            shape = new CompositeShape2(StringDecoder.DecodeText(1401822842), this.Style, this.currentModel, true);
            foreach (List<Point3D[]> triangles in triangleSets)
            {
                layer = new Layer2();
                foreach (Point3D[] triangle in triangles)
                {
                    // Only the first three points of each array are used, so each array is taken
                    // as one triangle.
                    layer.Add(new Facet(triangle[0], triangle[1], triangle[2]));
                }
                shape.GetParts().Add(layer);
            }
            shape.SetFillColor(this.ActiveChild.GetColor());
            // Finish runs after all layers and the colour are in place and before the shape is
            // attached to ActiveChild.
            shape.Finish();
            shape.ApplyHostCanvas(this.ActiveChild);
            this.Invalidate();
            return shape;
        }
        #endregion

        #region CreateBox
        /// <summary>
        /// Builds an axis-aligned box from a corner position and a size. The mesh builder's quads
        /// are copied into a single layer as four-corner facets.
        /// </summary>
        public PathNode CreateBox(Point3D position, Size3D size)
        {
            BufferBoxMeshBuilder     meshBuilder;
            CompositeShape2  shape;
            Layer2           layer;
            Facet            facet;
            meshBuilder = new BufferBoxMeshBuilder(this.Style);
            // Points are added before Initialize, so the triangle list is filled from this box.
            meshBuilder.AddBoxPoints(new Rect3D(position, size));
            meshBuilder.Initialize();
            shape = new CompositeShape2(StringDecoder.DecryptString2(920046895), this.Style, this.currentModel, true);
            layer = new Layer2();
            shape.GetParts().Add(layer);
            foreach (GeometryBuffer2 triangle in meshBuilder.GetTriangles())
            {
                facet = new Facet(triangle.Corner1, triangle.Corner2, triangle.Corner3, triangle.Corner4);
                layer.Add(facet);
            }
            shape.ApplyHostCanvas(this.ActiveChild);
            shape.Finish();
            return shape;
        }
        #endregion

        #region CreateCylinder
        /// <summary>
        /// Builds a straight cylinder of equal end radii. Its height is the 3D distance between
        /// start and end, and it is tessellated into 180 segments around one ring.
        /// </summary>
        public PathNode CreateCylinder(Point3D start, Point3D end, double radius)
        {
            RotatableMeshNode  meshNode;
            CompositeShape2    shape;
            Layer2             layer;
            Facet              facet;
            meshNode = new RotatableMeshNode(this.Style);
            meshNode.SetPosition(start);
            // The direction is derived from the end point alone, through
            // Point3DExtensions.ToVector.
            meshNode.SetDirection(Point3DExtensions.ToVector(end));
            meshNode.SetRingCount(1);
            meshNode.SetSegmentCount(180);
            meshNode.Configure(radius, radius, Point3DExtensions.Distance3D(start, end), true);
            meshNode.Initialize();
            meshNode.Release();
            shape = new CompositeShape2(StringDecoder.DecryptString3(871140242), this.Style, this.currentModel, true);
            layer = new Layer2();
            shape.GetParts().Add(layer);
            // The node is read back through its CircleMeshBuilder type to get the tessellated
            // quads.
            foreach (GeometryBuffer2 triangle in ((CircleMeshBuilder)meshNode).GetTriangles())
            {
                facet = new Facet(triangle.Corner1, triangle.Corner2, triangle.Corner3, triangle.Corner4);
                layer.Add(facet);
            }
            shape.ApplyHostCanvas(this.ActiveChild);
            shape.Finish();
            return shape;
        }
        #endregion

        #region CreateRings
        /// <summary>
        /// Places count ring nodes along each closed outline built from the selection at the given
        /// elevation, cut in the plane with normal +Z. Every ring shares the same outline, angle,
        /// size and opacity and differs only in its distance.
        /// </summary>
        public List<PathNode> CreateRings(double elevation, int count, double angle, double opacity, double size)
        {
            Polygon2          outline;
            double            spacing, distance;
            int               ringIndex;
            ResourceDisposer  ring;
            List<PathNode>    rings    = new List<PathNode>();
            List<Polygon2>    segments = this.BuildSegments(this.Selected, new Point3D(0, 0, elevation), new Point3D(0, 0, 1));
            List<OutlineNode>   groups   = OutlineClipper.WrapGroups(segments);
            foreach (OutlineNode group in groups)
            {
                outline = group.ToSegmentList();
                double length = outline.ComputeLength();
                // The outline is closed, so it is split into count equal parts. With a length of
                // 100 and 4 rings the spacing is 25.
                spacing  = length / count;
                // The first ring sits half a spacing in, so the rings are centred in their parts.
                // With spacing 25 the distances are 12.5, 37.5, 62.5 and 87.5. A count of zero
                // leaves the inner loop unrun.
                distance = spacing / 2;
                for (ringIndex = 0; ringIndex < count; ringIndex++)
                {
                    ring = new ResourceDisposer(StringDecoder.ResolveCachedString(1265196957), this.Style, this.currentModel, true);
                    // The ring is added to the result before it is configured, so the list holds
                    // the same instance that the following setters change.
                    rings.Add(ring);
                    ring.SetPath(outline);
                    ring.SetElevation(elevation);
                    ring.SetAngle(angle);
                    ring.SetSize(size);
                    ring.SetOpacity(opacity);
                    ring.SetDistance(distance);
                    ring.ApplyHostCanvas(this.ActiveChild);
                    distance += spacing;
                }
            }
            return rings;
        }
        #endregion

        #region Rebuild
        /// <summary>
        /// Re-arranges the current selection by passing it to ArrangeItems.
        /// </summary>
        public void Rebuild()
        {
            this.ArrangeItems(this.Selected);
        }
        #endregion
    }
}
