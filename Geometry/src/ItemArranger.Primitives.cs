/*
 * Turns selected geometry into new drawing items for the arranger. BuildShapes and BuildMesh share
 * the same first step: they gather the non-empty contours of the surface items passed in.
 * BuildShapes then offsets those contours through a BoundsMerger and emits flat surfaces.
 * BuildMesh instead turns each contour's point arrays into a face group inside a SceneLayer.
 * CreateBox and CreateCylinder copy a builder's four-corner faces into a single FaceGroup, and
 * CreateRings places evenly spaced TrackSurface items along the contours built from the selection.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ItemArranger : ModelBase
    {
        /// <summary>
        /// Only items whose Transform is ElementKind.Surface contribute contours. If nothing
        /// non-empty remains, an empty list is returned rather than null.
        /// </summary>
        public List<DrawingItem> BuildShapes(List<DrawingItem> items, double offset)
        {
            List<Contour> contours = new List<Contour>();
            foreach (DrawingItem item in items)
                if (item.Transform == ElementKind.Surface)
                    contours.AddRange(MeshExtensions.ToAlternateList((item as SurfaceModel).Points));
            // RemoveAt(index--) followed by index++ leaves index unchanged after a removal, so the
            // element that shifted into that slot is checked too. For counts 0,0,3 the list
            // shrinks to just the third contour.
            for (int index = 0; index < contours.Count;)
            {
                if (contours[index].Count == 0)
                    contours.RemoveAt(index--);
                index++;
            }
            if (contours.Count == 0) return new List<DrawingItem>();

            // Each later contour's start Z is blended into a running pair average rather than an
            // arithmetic mean, so later contours weigh more. For Z values 0, 4 and 8 the height
            // goes 0, then 2, then 5.
            double height = contours[0].GetFirst().StartPoint().Z;

            for (int ci = 1; ci < contours.Count; ci++)
                height = (height + contours[ci].GetFirst().StartPoint().Z) / 2;

            // Contours get OffsetAll(0) before merging, and the results get OffsetAll(height)
            // afterwards.
            foreach (Contour contour in contours)
                contour.OffsetAll(0);

            BoundsMerger merger = new BoundsMerger();
            List<Contour> results = new List<Contour>();

            BeginUpdate();

            // A negative offset runs ProcessSegmentReverse and collects Discarded(); any other
            // offset, zero included, runs ProcessSegment and collects Kept(). One merger serves
            // every contour, and its output is read right after each contour is processed.
            if (offset < 0)
            {
                foreach (Contour contour in contours)
                {
                    merger.ProcessSegmentReverse(contour, offset);
                    results.AddRange(merger.Discarded());
                }
            }
            else
            {
                foreach (Contour contour in contours)
                {
                    merger.ProcessSegment(contour, offset);
                    results.AddRange(merger.Kept());
                }
            }

            foreach (Contour contour in results)
                contour.OffsetAll(height);

            List<DrawingItem> surfaces = new List<DrawingItem>();

            foreach (var contour in results)
            {
                // Each segment's start is snapped to the previous segment's end, and the first
                // segment's start to the last one's end, which closes the loop. With three
                // segments this sets s1.start=s0.end, s2.start=s1.end and s0.start=s2.end.
                if (contour.Count > 1)
                {
                    for (int ci = 0; ci < contour.Count - 1; ci++)
                        contour[ci + 1].SetStartPoint(contour[ci].EndPoint());

                    contour[0].SetStartPoint(contour.GetLast().EndPoint());
                }

                // Each result contour becomes its own SurfaceModel. It takes its colour from the
                // active layer and is placed on targetLayer.
                SurfaceModel surface = new SurfaceModel(StringDecoder.ResolveString(1017064632), document, true);
                surface.Points.Add(contour);
                surface.Color = this.GetActiveLayer().GetColor();
                _ = surface.Width;
                surface.SetReady(true);
                surface.Layer = targetLayer;
                surfaces.Add(surface);
            }

            EndUpdate();
            return surfaces;
        }

        public DrawingItem BuildDefault()
        {
            // Builds a mesh from the current selection and returns null when it holds no non-empty
            // surface contours.
            return BuildMesh(selection);
        }

        public DrawingItem BuildMesh(List<DrawingItem> items)
        {
            List<Contour> contours = new List<Contour>();
            foreach (DrawingItem item in items)
                if (item.Transform == ElementKind.Surface)
                    contours.AddRange(MeshExtensions.ToAlternateList((item as SurfaceModel).Points));
            for (int index = 0; index < contours.Count;)
            {
                if (contours[index].Count == 0)
                    contours.RemoveAt(index--);
                index++;
            }
            // This early return comes before BeginUpdate, so no update bracket is left open.
            if (contours.Count == 0) return null;

            List<List<Point3D[]>> pointSets = new List<List<Point3D[]>>();
            BeginUpdate();
            foreach (Contour contour in contours)
                pointSets.Add(contour.ToPointArrays());

            SceneLayer layer = new SceneLayer(StringDecoder.DecodeString(540082149), document, backMaterial, true);

            foreach (List<Point3D[]> points in pointSets)
            {
                FaceGroup group = new FaceGroup();
                // Only the first three points of each array are used to form one Edge2. Each
                // contour yields its own FaceGroup in the layer.
                foreach (Point3D[] triangle in points)
                    group.Add(new Edge2(triangle[0], triangle[1], triangle[2]));
                layer.GetChildren().Add(group);
            }

            layer.Color = this.GetActiveLayer().GetColor();
            layer.Finish();
            layer.Layer = targetLayer;
            EndUpdate();
            return layer;
        }

        /// <summary>
        /// The box spans the Rect3D made from location and size. Each builder face supplies four
        /// corners to one Edge2. Unlike BuildMesh, the result goes on the active layer and its
        /// Layer is set before Finish.
        /// </summary>
        public DrawingItem CreateBox(Point3D location, Size3D size)
        {
            CubeMeshBuilder builder = new CubeMeshBuilder(document);
            builder.CollectCorners(new Rect3D(location, size));
            builder.MarkDirty();

            SceneLayer layer = new SceneLayer(StringDecoder.DecryptString2(687115555), document, backMaterial, true);
            FaceGroup group = new FaceGroup();
            layer.GetChildren().Add(group);

            foreach (GeometryBundle face in builder.GetFaces())
            {
                Edge2 edge = new Edge2(face.Corner1, face.Corner2, face.Corner3, face.Corner4);
                group.Add(edge);
            }

            layer.Layer = this.GetActiveLayer();
            layer.Finish();
            return layer;
        }

        public DrawingItem CreateCylinder(Point3D start, Point3D end, double diameter)
        {
            OrientedPoint builder = new OrientedPoint(document);
            builder.Position = start;
            builder.Direction = VectorMath.ToVector(end);

            builder.SideCount = 1;
            builder.SegmentCount = 180;
            // The length passed in is the distance from start to end. Diameter is given for both
            // of the first two arguments, and SegmentCount 180 sets how finely the builder divides
            // the shape.
            builder.Configure(diameter, diameter, VectorMath.Distance(start, end), true);
            builder.MarkDirty();
            builder.BuildTransform();

            SceneLayer layer = new SceneLayer(StringDecoder.DecryptString(1890623625), document, backMaterial, true);
            FaceGroup group = new FaceGroup();
            layer.GetChildren().Add(group);

            foreach (GeometryBundle face in builder.GetFaces())
            {
                Edge2 edge = new Edge2(face.Corner1, face.Corner2, face.Corner3, face.Corner4);
                group.Add(edge);
            }

            layer.Layer = this.GetActiveLayer();

            layer.Finish();
            return layer;
        }

        public List<DrawingItem> CreateRings(double height, int count, double width, double rotation, double radius)
        {
            List<DrawingItem> rings = new List<DrawingItem>();

            // Faces are built from the selection on the plane through z=height with normal (0,0,1)
            // and then wrapped into groups. Each group yields count rings.
            List<Contour> faces = BuildFaces(selection, new Point3D(0, 0, height), new Point3D(0, 0, 1));
            List<ShapeGroup3> groups = BoundsMerger.WrapItems(faces);

            foreach (ShapeGroup3 group in groups)
            {
                Contour path = group.GetContour();
                double length = path.TotalLength();
                // The path is closed, so it is split into count equal parts. For length 100
                // and count 4 the spacing is 25, with rings at 12.5, 37.5, 62.5 and 87.5.
                double spacing = length / count;
                double position = spacing / 2;
                for (int ci = 0; ci < count; ci++)
                {
                    // The position advances only after the first ring, so rings sit at odd
                    // multiples of half the spacing. If count is 0 the spacing becomes infinite,
                    // but the loop does not run and that group adds no rings.
                    if (ci > 0) position += spacing;
                    TrackSurface ring = new TrackSurface(StringDecoder.DecodeString6(224054228), document, backMaterial, true);
                    rings.Add(ring);
                    ring.Path = path;
                    ring.Height = height;
                    ring.Width = width;
                    ring.Radius = radius;
                    ring.Rotation = rotation;
                    // ApplyRotation runs after Path, Height, Width, Radius and Rotation are
                    // assigned, and it receives this ring's distance along the path.
                    ring.ApplyRotation(position);
                    ring.Layer = this.GetActiveLayer();
                }
            }

            return rings;
        }

        public void Rebuild()
        {
            // Rebuilding delegates entirely to AnalyzeFaceSetI on the current selection.
            AnalyzeFaceSetI(selection);
        }
    }
}
