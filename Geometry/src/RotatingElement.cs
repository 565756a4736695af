/*
 * An interactive rotate tool. After Freeze captures the scene selection as sources, the first
 * frozen HitTest fixes the centre, and each later SelectBetween measures the angle from centre to
 * pointer, rebuilds clones of the sources rotated by the negated angle as a preview and moves the
 * guide line. Release draws the guide, a label showing 360 minus the angle near the pointer, and
 * the previews. GetChildren commits by rotating the source shapes themselves in the scene,
 * disposes the previews and returns an empty list. awaitingCenter gates the second phase; Reset
 * sets it again and empties both lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows.Controls;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Windows;
using Microsoft.Win32;
using SlimDX.Direct3D9;
using SlimDX;

namespace Geometry
{
    public class RotatingElement : ViewElement
    {
        private List<Shape2> previewShapes;
        private List<Shape2> sourceShapes;
        private Point3D center;
        /// <summary>
        /// True until the first frozen hit; while true no angle, label, preview or marker is
        /// produced.
        /// </summary>
        private bool awaitingCenter;
        private SplineCurve2 guide;
        private TextRenderer textRenderer = null;
        /// <summary>
        /// Last angle measured by SelectBetween; shapes turn by its negation and the user sees 360
        /// minus it.
        /// </summary>
        private double angle;
        /// <summary>
        /// Screen position for the angle label, offset by 5 in X and Y from the pointer.
        /// </summary>
        private Point3D labelPosition;
        /// <summary>
        /// Returns the angle, not a flag; a call through a ViewElement reference reaches the base
        /// bool IsReady instead.
        /// </summary>
        public double IsReady()
        {
            return this.angle;
        }
        public void SetAngle(double value)
        {
            this.angle = value;
        }
        public RotatingElement(LayoutState layout, GeometryManager manager)
            : base(layout, manager)
        {
            this.previewShapes = new List<Shape2>();
            this.sourceShapes = new List<Shape2>();
            this.awaitingCenter = true;
            this.guide = new SplineCurve2(manager);
            this.guide.SetTint(ColorConverter.GetGuideColor(279, 372));
            // An 8-point font is used for the angle label; the renderer is released in Dispose.
            this.textRenderer = manager.Device().CreateTextRenderer(new System.Drawing.Font(StringDecoder.ResolveString3(1195819539), 8f));
        }

        public override void Dispose()
        {
            this.textRenderer.Dispose();
        }
        public override List<Shape2> GetChildren()
        {
            // Commits with the same negated angle the preview used, so the result matches what was
            // shown.
            this.scene.RotateShapes(this.sourceShapes, this.center, -this.angle);
            foreach (Shape2 item in this.previewShapes)
            {
                item.Dispose();
            }
            this.previewShapes.Clear();
            return new List<Shape2>();
        }
        public override void Release()
        {
            if (!this.awaitingCenter)
            {
                this.guide.Measure();
                // Example: an angle of 90 is labelled 270.
                double shownAngle = AngleMath.Round(360.0 - this.angle, 2, 121, 118);
                this.textRenderer.DrawText(CuboidModel.Concat(shownAngle.ToString(), StringDecoder.DecodeString2(673209585), 243, 152), TerrainRenderer.PickNamedColor(388, 470), this.labelPosition);
            }
            using (List<Shape2>.Enumerator enumerator = this.previewShapes.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Shape2 item = enumerator.Current;
                    item.UpdateLayout();
                }
            }
        }
        public override bool HitTest(Point3D point)
        {
            // Only the first hit after Freeze sets the centre; later hits change nothing, and
            // false is returned in every case.
            if (this.isFrozen)
            {
                if (this.awaitingCenter)
                {
                    this.center = point;
                    this.awaitingCenter = false;
                }
            }
            return false;
        }
        public override bool SelectBetween(Point3D worldPoint, Point3D screenPoint)
        {
            if (!this.awaitingCenter)
            {
                this.labelPosition = new Point3D(CoordinateReader.ReadX(ref screenPoint, 269, 362) + 5.0, MainWindow.ReadPointY(ref screenPoint, 102, 72) + 5.0, 0.0);
                this.angle = PointMath.AngleBetween(this.center, worldPoint);
                // Previews from the previous move are disposed first, so one preview set exists at
                // a time.
                if (this.previewShapes.Count != 0)
                {
                    foreach (Shape2 item in this.previewShapes)
                    {
                        item.Dispose();
                    }
                    this.previewShapes.Clear();
                }
                // Each preview is cloned from the unrotated sources, so rotations do not pile up
                // across moves.
                using (List<Shape2>.Enumerator enumerator = this.sourceShapes.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        Shape2 source = enumerator.Current;
                        Shape2 copy = (Shape2)source.Clone();
                        copy.Sibling(null);
                        copy.Parent(null);
                        this.previewShapes.Add(copy);
                    }
                }
                this.scene.RotateShapes(this.previewShapes, this.center, -this.angle);
                this.guide.SetEndpoints(this.center, worldPoint);
                this.isReady = true;
                this.isDirty = true;
            }
            // The base result is returned, which is false for ViewElement itself.
            return base.SelectBetween(worldPoint, screenPoint);
        }
        public override void Reset()
        {
            // Previews are disposed, but sources are only dropped from the list, as they are the
            // scene's selected shapes.
            this.awaitingCenter = true;
            this.isDirty = false;
            using (List<Shape2>.Enumerator enumerator = this.previewShapes.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Shape2 item = enumerator.Current;
                    item.Dispose();
                }
            }
            this.previewShapes.Clear();
            this.sourceShapes.Clear();
            base.Reset();
        }
        public override void Freeze()
        {
            base.Freeze();
            // Appends the selection; Reset empties the list before the next use.
            this.sourceShapes.AddRange(this.scene.GetSelection());
        }
        /// <summary>
        /// Before a centre is set there is no marker; afterwards a translated prompt is returned
        /// with payload 0.
        /// </summary>
        public override ColorChangedArgs CreateMarker()
        {
            if (!this.awaitingCenter)
            {
                return new ColorChangedArgs
                {
                    Text = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209584)),
                    IsRefresh = true,
                    Payload = 0
                };
            }
            return null;
        }
        /// <summary>
        /// The payload carries the displayed angle, for example 30 gives 330.
        /// </summary>
        public override ColorChangedArgs CreateMarkerAt(Point3D point, Shape2 shape)
        {
            if (this.awaitingCenter)
            {
                return null;
            }
            return new ColorChangedArgs
            {
                Text = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString2(2082973802)),
                IsRefresh = true,
                Payload = 360.0 - this.angle
            };
        }

        /// <summary>
        /// Shows a WPF message box and returns the button the user chose.
        /// </summary>
        internal static System.Windows.MessageBoxResult ShowMessage(string text, string caption, System.Windows.MessageBoxButton buttons, int key1, int key2)
        {
            return System.Windows.MessageBox.Show(text, caption, buttons);
        }
    }
}
