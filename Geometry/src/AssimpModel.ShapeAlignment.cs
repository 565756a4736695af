using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class AssimpModel : LayoutBase
    {
        /// <summary>
        /// Aligns the far Z faces of the shapes with the first shape
        /// </summary>
        public void LayoutCentered(List<Shape2> shapes)
        {
            int index = 1;

            // The first shape is the reference and is never moved, so one shape or none leaves
            // nothing to align.
            if (shapes.Count <= 1)
            {
                return;
            }

            // Refreshes the cached bounds so the Bounds3D2 reads below reflect the current
            // geometry.
            UpdateBounds();

            // Reference bounds are read once before the loop; only shapes after index 0 are moved,
            // so the reference stays fixed.
            System.Windows.Media.Media3D.Rect3D bounds = shapes[0].Bounds3D2();

            for (; index < shapes.Count; index++)
            {
                System.Windows.Media.Media3D.Matrix3D transform;

                transform = new System.Windows.Media.Media3D.Matrix3D();
                // Moves the shape along Z so its highest Z edge matches the reference's, e.g.
                // reference Z 0 size 10 and shape Z 3 size 4 gives 10 - 7 = 3.
                transform.Translate(new System.Windows.Media.Media3D.Vector3D(0.0
                    , 0
                    , bounds.Z + bounds.SizeZ - (shapes[index].Bounds3D2().Z + shapes[index].Bounds3D2().SizeZ)));

                // Bounds3D2 is re-read for each shape, so every shape's offset is measured from
                // its own bounds before it moves.
                shapes[index].ApplyTransform(transform);
            }
            // Redraw runs once after all shapes have moved rather than once per shape.
            Redraw(); 
        }
        /// <summary>
        /// Aligns the near Z faces of the selected shapes with the first shape
        /// </summary>
        public void ArrangeStacked()
        {
            LayoutStacked(selection);
        }

        /// <summary>
        /// Aligns the near Z faces of the shapes with the first shape
        /// </summary>
        public void LayoutStacked(List<Shape2> shapes)
        {
            int index = 1;
            if (shapes.Count <= 1)
            {
                return;
            }

            UpdateBounds();

            System.Windows.Media.Media3D.Rect3D bounds = shapes[0].Bounds3D2();

            for (; index < shapes.Count; index++)
            {
                System.Windows.Media.Media3D.Matrix3D transform;

                transform = new System.Windows.Media.Media3D.Matrix3D();
                // Matches the lowest Z edge, e.g. reference Z 2 and shape Z 5 gives a shift of -3.
                transform.Translate(new System.Windows.Media.Media3D.Vector3D(0.0
                    , 0 
                    , bounds.Z - shapes[index].Bounds3D2().Z));

                shapes[index].ApplyTransform(transform);
            }
            Redraw(); 
        }
        /// <summary>
        /// Aligns the left edges of the selected shapes with the first shape
        /// </summary>
        public void ArrangeAligned()
        {
            LayoutAligned(selection);
        }
        /// <summary>
        /// Aligns the left edges of the shapes with the first shape
        /// </summary>
        public void LayoutAligned(List<Shape2> shapes)
        {
            int index = 1;
       
            if (shapes.Count <= 1)
            {
                return;
            }

            UpdateBounds();

            System.Windows.Media.Media3D.Rect3D bounds = shapes[0].Bounds3D2();

            for (; index < shapes.Count; index++)
            {
                System.Windows.Media.Media3D.Matrix3D transform;

                transform = new System.Windows.Media.Media3D.Matrix3D();
                // Matches the lowest X edge; Y and Z are unchanged.
                transform.Translate(new System.Windows.Media.Media3D.Vector3D(
                    bounds.X - shapes[index].Bounds3D2().X
                    , 0
                    , 0.0));

                shapes[index].ApplyTransform(transform);
            }
            Redraw(); 
        }
        /// <summary>
        /// Aligns the right edges of the selected shapes with the first shape
        /// </summary>
        public void ArrangeSpaced()
        {
            LayoutSpaced(selection);
        }

        /// <summary>
        /// Aligns the right edges of the shapes with the first shape
        /// </summary>
        public void LayoutSpaced(List<Shape2> shapes)
        {
            int index = 1;
            if (shapes.Count <= 1)
            {
                return;
            }

            UpdateBounds();

            System.Windows.Media.Media3D.Rect3D bounds = shapes[0].Bounds3D2();

            for (; index < shapes.Count; index++)
            {
                System.Windows.Media.Media3D.Matrix3D transform;

                transform = new System.Windows.Media.Media3D.Matrix3D();
                // Matches the highest X edge, e.g. reference X 0 size 10 and shape X 1 size 3
                // gives 10 - 4 = 6.
                transform.Translate(new System.Windows.Media.Media3D.Vector3D(bounds.X + bounds.SizeX - (shapes[index].Bounds3D2().X + shapes[index].Bounds3D2().SizeX), 0, 0.0));

                shapes[index].ApplyTransform(transform);
            }
            Redraw(); 
        }
        /// <summary>
        /// Aligns the bottom edges of the selected shapes with the first shape
        /// </summary>
        public void ArrangePadded()
        {
            LayoutPadded(selection);
        }
        /// <summary>
        /// Aligns the bottom edges of the shapes with the first shape
        /// </summary>
        public void LayoutPadded(List<Shape2> shapes)
        {
            int index = 1;

            if (shapes.Count <= 1)
            {
                return;
            }

            UpdateBounds();

            System.Windows.Media.Media3D.Rect3D bounds = shapes[0].Bounds3D2();

            for (; index < shapes.Count; index++)
            {
                System.Windows.Media.Media3D.Matrix3D transform;

                transform = new System.Windows.Media.Media3D.Matrix3D();
                // Matches the lowest Y edge; X and Z are unchanged.
                transform.Translate(new System.Windows.Media.Media3D.Vector3D(0, (bounds.Y - shapes[index].Bounds3D2().Y), 0));

                shapes[index].ApplyTransform(transform);
            }
            Redraw(); 
        }
        /// <summary>
        /// Aligns the top edges of the selected shapes with the first shape
        /// </summary>
        public void ArrangeScaled()
        {
            LayoutScaled(selection);
        }
        /// <summary>
        /// Aligns the top edges of the shapes with the first shape
        /// </summary>
        public void LayoutScaled(List<Shape2> shapes)
        {
            int index = 1;

            if (shapes.Count <= 1)
            {
                return;
            }

            UpdateBounds();

            System.Windows.Media.Media3D.Rect3D bounds = shapes[0].Bounds3D2();

            for (; index < shapes.Count; index++)
            {
                System.Windows.Media.Media3D.Matrix3D transform;

                transform = new System.Windows.Media.Media3D.Matrix3D();
                // Matches the highest Y edge, using Y plus SizeY on both sides.
                transform.Translate(new System.Windows.Media.Media3D.Vector3D(0
                    , (bounds.Y + bounds.SizeY - (shapes[index].Bounds3D2().Y + shapes[index].Bounds3D2().SizeY)), 0));

                shapes[index].ApplyTransform(transform);
            }
            Redraw(); 
        }
        /// <summary>
        /// Aligns the centres on the X axis of the selected shapes with the first shape
        /// </summary>
        public void ArrangeInset()
        {
            LayoutInset(selection);
        }
        public void LayoutInset(List<Shape2> shapes)
        {
            int index = 1;

            if (shapes.Count <= 1)
            {
                return;
            }

            UpdateBounds();

            System.Windows.Media.Media3D.Rect3D bounds = shapes[0].Bounds3D2();

            for (; index < shapes.Count; index++)
            {
                System.Windows.Media.Media3D.Matrix3D transform;

                transform = new System.Windows.Media.Media3D.Matrix3D();
                // Matches X centres, e.g. reference X 0 size 10 has centre 5 and shape X 8 size 2
                // has centre 9, so it shifts by -4.
                transform.Translate(new System.Windows.Media.Media3D.Vector3D(bounds.X + (bounds.SizeX / 2.0) - (shapes[index].Bounds3D2().X + (shapes[index].Bounds3D2().SizeX / 2.0))
                    , 0
                    , 0.0));

                shapes[index].ApplyTransform(transform);
            }
            Redraw();
        }
        /// <summary>
        /// Aligns the centres on the Y axis of the selected shapes with the first shape
        /// </summary>
        public void ArrangeOffset()
        {
            LayoutOffset(selection);
        }
        /// <summary>
        /// Aligns the centres on the Y axis of the shapes with the first shape
        /// </summary>
        public void LayoutOffset(List<Shape2> shapes)
        {
            int index = 1;

            if (shapes.Count <= 1)
            {
                return;
            }

            UpdateBounds();

            System.Windows.Media.Media3D.Rect3D bounds = shapes[0].Bounds3D2();

            for (; index < shapes.Count; index++)
            {
                System.Windows.Media.Media3D.Matrix3D transform;

                transform = new System.Windows.Media.Media3D.Matrix3D();
                // Matches Y centres, the lowest edge plus half the size on each side.
                transform.Translate(new System.Windows.Media.Media3D.Vector3D(0
                    , bounds.Y+(bounds.SizeY / 2.0) - (shapes[index].Bounds3D2().Y + (shapes[index].Bounds3D2().SizeY / 2.0)), 0.0));

                shapes[index].ApplyTransform(transform);
            }
            Redraw(); 
        }
        /// <summary>
        /// Aligns the centres on the Z axis of the selected shapes with the first shape
        /// </summary>
        public void ArrangeMirrored()
        {
            LayoutMirrored(selection);
        }
        public void LayoutMirrored(List<Shape2> shapes)
        {
            int index = 1;

            if (shapes.Count <= 1)
            {
                return;
            }

            UpdateBounds();

            System.Windows.Media.Media3D.Rect3D bounds = shapes[0].Bounds3D2();

            for (; index < shapes.Count; index++)
            {
                System.Windows.Media.Media3D.Matrix3D transform;

                transform = new System.Windows.Media.Media3D.Matrix3D();
                // Matches Z centres, the lowest edge plus half the size on each side.
                transform.Translate(new System.Windows.Media.Media3D.Vector3D(0, 0, (bounds.Z + (bounds.SizeZ / 2.0) - (shapes[index].Bounds3D2().Z + (shapes[index].Bounds3D2().SizeZ / 2.0)))));

                shapes[index].ApplyTransform(transform);
            }
            Redraw(); 
        }
        /// <summary>
        /// Moves the model to the origin, centred on the centroid of the first mesh outline
        /// or, without one, on the bounds of the first selected shape.
        /// </summary>
        public void ApplyOutlineTransform()
        {
            MeshBody body = null;
            System.Windows.Media.Media3D.Matrix3D transform;

            if (selection.Count <= 0)
            {
                return;
            }

            // Only the first mesh body in selection order is used; any later ones are ignored.
            foreach (var shape in selection)
            {
                if (shape.Layout() == ShapeKind.MeshBody)
                {
                    body = shape as MeshBody;
                    break;
                }
            }

            transform = new System.Windows.Media.Media3D.Matrix3D();
            
            // A mesh body with no outlines falls through to the bounds branch.
            if (body != null && body.Points2().Count > 0)
            {
                SegmentPath contour = body.Points2()[0];
                double area = 0, centreX = 0
                    , centreY = 0;
                List<System.Windows.Media.Media3D.Point3D> points = contour.GetPoints();

                // With two points or fewer the centre stays at (0, 0), so the model is not moved.
                if (points.Count > 2)
                {
                    // Shoelace sums over consecutive point pairs only; no pair from the last point
                    // back to the first is added, so the outline is summed as closed only when
                    // GetPoints repeats its first point at the end.
                    for (int index = 0; index < points.Count - 1; index++)
                    {
                        // Twice the signed area of the triangle formed by the origin and this
                        // edge; its sign follows the winding order, which cancels out in the
                        // centre division below.
                        double cross = (points[index].X * points[index + 1].Y) - (points[index + 1].X * points[index].Y);

                        area += cross;
                        centreX += (points[index].X + points[index + 1].X) * cross;
                        centreY += (points[index].Y + points[index + 1].Y) * cross;
                    }

                    // Worked example: the square (0,0),(2,0),(2,2),(0,2),(0,0) gives crosses 0, 4,
                    // 4, 0, so area is 8 / 2 = 4, centreX is 24 / (6 * 4) = 1 and centreY is 1.
                    area /= 2d;
                    centreX = area != 0d ? centreX / (6d * area) : 0d;

                    centreY = area != 0d ? centreY / (6d * area) : 0d;
                }

                // Only X and Y are shifted; the centroid is taken in the outline's XY plane and Z
                // is left as it is.
                transform.Translate(new System.Windows.Media.Media3D.Vector3D(-centreX, -centreY, 0));
            }
            else
            {
                System.Windows.Media.Media3D.Rect3D bounds = selection[0].Bounds3D2();

                // This branch offsets by the centre of the first selected shape's bounds in X and Y.
                transform.Translate(new System.Windows.Media.Media3D.Vector3D(-(bounds.X + bounds.SizeX / 2.0), -(bounds.Y + bounds.SizeY / 2.0), 0));
            }

            // Bounds are refreshed before the transform is applied to the shapes.
            UpdateBounds();

            // The transform goes to every shape in every group, not only the selection, so the
            // whole model moves by the same offset.
            foreach (var group in groups)
            {
                foreach (var shape in group)
                {
                    shape.ApplyTransform(transform);
                }
            }
            Redraw();
            // Unlike the alignment methods, this one also raises the change notification after
            // redrawing.
            NotifyChanged();
        }
    }
}
