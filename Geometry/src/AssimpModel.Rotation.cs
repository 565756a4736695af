/*
 * Turns the mesh items of a list into new geometry layers, and moves or rotates the model's
 * children with 3D matrices passed to TransformChildren. BuildItems wraps its work in BeginUpdate
 * and EndUpdate. It converts mesh points to segment paths, normalizes them with PolygonClipper and
 * wraps each path in a new MeshBody tied to the current layer. The three face methods select
 * everything when nothing is selected, take the centre of the selection's bounds from
 * ComputeBounds, and pass it with a fixed axis to ApplyRotation. BuildScene adds fixed sample
 * shapes to the current layer and logs an intersection test between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class AssimpModel : LayoutBase
    {
        /// <summary>
        /// Only items whose Layout is Mesh are read, and other items are neither converted nor
        /// restored. The caller gets newly built layers rather than the input items.
        /// </summary>
        public override List<Shape2> BuildItems(List<Shape2> items)
        {
            BeginUpdate();

            List<Shape2> originals = new List<Shape2>();
            List<Shape2> result = new List<Shape2>();

            // Do not transform original entities, transform rather 
            // copies of them, and turn them into GeometryLayers

            // Convert the mesh entities to lines.
            List<SegmentPath> segments = new List<SegmentPath>();
            foreach (Shape2 item in items)
            {
                switch (item.Layout())
                {
                    case ShapeKind.Mesh:
                        segments.AddRange(PanelExtensions.CopyPanels(((MeshBody)item).Points2()));
                        originals.Add(item);
                        break;
                }
            }

            // An empty list is returned here without RestoreItems; the update is ended first.
            if (segments.Count == 0)
            {
                EndUpdate();
                return result;
            }

            // The Z of the first segment's start is kept as the single depth for every output
            // line. If that start has Z=12, each new line is passed 12 through ScaleSegments.
            Point3D start = segments[0][0].GetStart();
            double depth = start.Z;
            PanelExtensions.ScaleAll(segments, 0);

            // NormalizeShapes may return fewer paths, or none; then no layers are made but the
            // originals are still restored below.
            segments = PolygonClipper.NormalizeShapes(segments);
            RefreshView();

            if (segments.Count > 0)
            {
                foreach (SegmentPath line in segments)
                {
                    line.ScaleSegments(depth);

                    // Create a geometry layer from the line
                    MeshBody layer = new MeshBody(StringDecoder.ResolveString(1296867048), document, true);
                    layer.Points2().Add(line);

                    layer.Color(CurrentLayer().DefaultColor());
                    layer.Opacity();
                    layer.SetLoaded(true);
                    layer.Renderer(CurrentLayer());
                    result.Add(layer);
                }
            }

            // Restore old stuff
            RefreshView();
            // RestoreItems and EndUpdate run only after all layers are built, so the update opened
            // at the start is closed on this path as well as on the early return.
            RestoreItems(originals);
            EndUpdate();

            return result;
        }

        public void Translate(double x, double y, double z)
        {
            TranslateBy2(new Vector3D(x, y, z));
        }

        /// <summary>
        /// Identity followed by Translate gives a pure offset matrix; for (1, 2, 0) every child
        /// point moves one unit along X and two along Y.
        /// </summary>
        public void TranslateBy2(Vector3D offset)
        {
            // http://msdn.microsoft.com/en-us/library/ms551966.aspx
            Matrix3D transform = Matrix3D.Identity;
            transform.Translate(offset);

            TransformChildren(transform);
        }

        /// <summary>
        /// Ensures the specified degrees value (0 <= degrees <= 360) by
        /// adding or subtracting 360;
        /// </summary>
        /// <param name="degrees"></param>
        /// <returns></returns>
        private double NormalizeAngle(double degrees)
        {
            while (degrees < 0)
                degrees += 360;

            while (degrees > 360)
                degrees -= 360;

            return degrees;
        }

        /// <summary>
        /// Rotate.
        /// </summary>
        public void ApplyRotation(Vector3D center, Vector3D axis, double angle)
        {
            // WPF's Quaternion takes the angle in degrees, and RotateAt turns about the given
            // centre instead of the origin, so the children spin in place.
            Matrix3D matrix = Matrix3D.Identity;
            angle = NormalizeAngle(angle);
            Quaternion rotation = new Quaternion(axis, angle);

            matrix.RotateAt(rotation, (Point3D)center);
            TransformChildren(matrix);
        }

        /// <summary>
        /// Rotate around the Z-Axis degrees.
        /// </summary>
        public void AddTopFace(double degrees)
        {
            degrees = NormalizeAngle(degrees);

            // An empty selection is widened to everything; if the model is still empty, the method
            // returns without rotating.
            if (selection.Count == 0)
            {
                SelectAll();
            }

            if (selection.Count == 0)
                return;

            var bounds = ComputeBounds(selection);
            // The centre is the midpoint of the bounds on each axis, so X=0 with SizeX=10 gives 5.
            Vector3D center = new Vector3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);

            ApplyRotation(center, new Vector3D(0, 0, 1), degrees);
        }

        /// <summary>
        /// Rotate around the X-Axis degrees.
        /// </summary>
        public void AddRightFace(double degrees)
        {
            degrees = NormalizeAngle(degrees);

            if (selection.Count == 0)
                SelectAll();

            if (selection.Count == 0)
                return;

            var bounds = ComputeBounds(selection);
            Vector3D center = new Vector3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);

            // Same steps as AddTopFace, with the rotation axis set to X.
            ApplyRotation(center, new Vector3D(1, 0, 0), degrees);
        }

        /// <summary>
        /// Rotate around the Y-Axis degrees.
        /// </summary>
        public void AddFrontFace(double degrees)
        {
            degrees = NormalizeAngle(degrees);

            if (selection.Count == 0)
                SelectAll();

            if (selection.Count == 0)
                return;

            var bounds = ComputeBounds(selection);
            Vector3D center = new Vector3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);

            // Same steps as AddTopFace, with the rotation axis set to Y.
            ApplyRotation(center, new Vector3D(0, 1, 0), degrees);
        }

        /// <summary>
        /// Adds two geometry layers to the drawing,
        /// connects them where they intersect and logs the result.
        /// </summary>
        public void BuildScene()
        {
            // Create two offset geometry layers and use them to initialize
            var exporter = new ShapeExporter(StringDecoder.DecryptString(65597305), document);
            var quad = new QuadMesh(StringDecoder.DecodeString4(877434098), document);
            exporter.Points2().Add(new Point3D(10, 10, 10));
            exporter.Points2().Add(new Point3D(20, 20, 10));
            exporter.Points2().Add(new Point3D(20, 15, 40));
            exporter.Color(ConvertHelper.CreateColor(405, 478));
            exporter.Commit();
            CurrentLayer().AddLast(exporter);

            quad.Points2().Add(new Point3D(-100, -100, 20));
            quad.Points2().Add(new Point3D(100, -100, 20));
            quad.Points2().Add(new Point3D(100, 100, 20));
            quad.Points2().Add(new Point3D(-100, 100, 20));
            // Repeating the first corner closes the square outline, giving five points for four
            // corners at Z=20.
            quad.Points2().Add(new Point3D(-100, -100, 20));

            quad.Color(System.Windows.Media.Color.FromArgb(128, 0, 255, 0));
            quad.SetLoaded(true);
            quad.Commit();
            CurrentLayer().AddLast(quad);

            // Connect them with a line
            Point3D[] intersection = CurveGeometry.IntersectCurves(quad.Points2()[0], quad.Points2()[1], quad.Points2()[2], exporter.Points2()[0], exporter.Points2()[1], exporter.Points2()[2]);
            // IntersectCurves gets the first three points of each shape, and the connector line is
            // drawn only when exactly two points come back.
            if (intersection.Length == 2)
            {
                ParticleRenderNode connector = new ParticleRenderNode(StringDecoder.DecodeString5(1122166582), document);
                connector.Points2().Add(intersection[0]);
                connector.Points2().Add(intersection[1]);
                connector.Color(PageCache.ColorFor(508, 473));
                connector.Commit();
                CurrentLayer().AddLast(connector);
            }

            // The log entry joins a text prefix with SegmentsIntersect's result for the same six
            // points used above.
            Logger.Log(new object[] {
            StringDecoder.Decode(1825513513) + CurveGeometry.SegmentsIntersect(quad.Points2()[0], quad.Points2()[1], quad.Points2()[2], exporter.Points2()[0], exporter.Points2()[1], exporter.Points2()[2]) });
        }

        public Rect3D ComputeBounds(List<Shape2> items)
        {
            // The list must hold at least one shape, because the first shape's bounds seed the
            // union; merging that shape again in the loop leaves the box unchanged.
            Rect3D bounds = items[0].Bounds3D2();
            foreach (Shape2 e in items)
            {
                bounds.Union(e.Bounds3D2());
            }
            return bounds;
        }

        public List<Shape2> CreateSegment(Point3D start, Point3D end, double thickness, bool first, bool second, bool third = true)
        {
            // The current selection, not a list passed in, is what BuildSolidLayers builds from;
            // the third flag defaults to true.
            return BuildSolidLayers(selection, start, end, thickness, first, second, third);
        }
    }
}
