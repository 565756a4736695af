/*
 * Drives an angle dimension tool from viewport input. Each click or shape pick sent to Render
 * feeds points or an arm into one AngleDimension and commits it once enough input has arrived.
 * RenderColored moves the pending point as a live preview, and BuildItems returns a coloured copy
 * of the dimension as the finished item. The base class's point list decides which step a click
 * belongs to.
 */
namespace Geometry
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public class ViewportLayer : DecoderBase
    {
        /// <summary>
        /// The dimension being built. ResetTrail disposes and replaces it, and Dispose releases it.
        /// </summary>
        private AngleDimension dimension;
        private LayoutState model;

        public LayoutState GetModel()
        {
            return this.model;
        }

        public void SetModel(LayoutState model)
        {
            this.model = model;
        }

        public ViewportLayer(GeometryManager manager) : base(manager)
        {
            this.dimension = new AngleDimension(StringDecoder.DecodeString2(0x28205cba), manager, true);
        }

        public override void Dispose()
        {
            this.dimension.Dispose();
            base.Dispose();
        }

        protected override void ResetTrail()
        {
            this.dimension.Dispose();
            // A fresh dimension replaces the disposed one before the base reset runs, so the next
            // click starts a new angle.
            this.dimension = new AngleDimension(StringDecoder.DecodeString4(0x344c94b2), this.manager, true);
            base.ResetTrail();
        }

        public override void Render(Point3D point, Shape2 shape)
        {
            if (shape == null)
            {
                // Once the dimension reports a redraw, an empty click ends the tool instead of
                // adding points.
                if (this.dimension.NeedsRedraw() != null)
                {
                    this.completed = true;
                    return;
                }
                // The base's point count picks the step. At count 0 the click adds the first
                // point. At count 1 it adds the second point and commits. A third click, at count
                // 2, marks the tool complete.
                if (this.points.Count == 0)
                {
                    this.dimension.AddPoint(point);
                    base.Render(point, shape);
                }
                else if (this.points.Count == 1)
                {
                    this.dimension.AddPoint(point);
                    base.Render(point, shape);
                    this.dimension.Commit();
                }
                else
                {
                    this.completed = true;
                }
                return;
            }
            // A circle picked before any point is clicked supplies the arm directly (its
            // diameter). If the dimension already reports a redraw, the pick finishes the tool
            // instead.
            if (this.points.Count == 0 && shape.Layout() == ShapeKind.Circle)
            {
                if (this.dimension.NeedsRedraw() != null)
                {
                    this.completed = true;
                    return;
                }
                this.dimension.AssignArm(shape, point);
                this.dimension.Commit();
                return;
            }
            if (this.points.Count == 0 && shape.Layout() == ShapeKind.Line)
            {
                // A line picked first becomes an arm only when no redraw is pending or the
                // dimension has no name. Otherwise the pick is ignored and the tool stays open.
                if (this.dimension.NeedsRedraw() == null || this.dimension.Name() == null)
                {
                    this.dimension.AssignArm(shape, point);
                    this.dimension.Commit();
                }
                return;
            }
            // Any other shape pick acts like a point click, except that a third pick does nothing
            // instead of completing the tool.
            if (this.points.Count == 0)
            {
                this.dimension.AddPoint(point);
                base.Render(point, shape);
            }
            else if (this.points.Count == 1)
            {
                this.dimension.AddPoint(point);
                base.Render(point, shape);
                this.dimension.Commit();
            }
        }

        public override void RenderColored(Point3D point, Color color, Shape2 shape)
        {
            // Point index 1 follows the pointer only while a redraw is pending or the dimension is
            // enabled.
            if (this.dimension.NeedsRedraw() != null || this.dimension.IsEnabled())
            {
                this.dimension.ApplyPointOffset(1, point);
                this.dimension.Invalidate();
                this.dimension.UpdateLayout();
            }
        }

        public override List<Shape2> BuildItems(ElementGroup group)
        {
            List<Shape2> list = new List<Shape2>();
            // The dimension is cloned and styled before Reset runs, so the returned item is a
            // separate object from the layer's live dimension.
            AngleDimension copy = (AngleDimension) this.dimension.Clone();
            copy.Color(group.GetColor());
            copy.Renderer(group);
            this.Reset();
            list.Add(copy);
            return list;
        }

        internal static float ReadWidth(ref System.Drawing.SizeF size, int first, int second)
        {
            return size.Width;
        }

        internal static Point ToScreenPoint(Visual visual, Point point, int first, int second)
        {
            return visual.PointToScreen(point);
        }
    }
}
