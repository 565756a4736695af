/*
 * Tool holds the scene, the workspace and three state flags, and its virtual members default to
 * no-ops, false or null. Begin sets pending, and Reset clears ready and pending. MeasureTool
 * rotates the selection in two steps. Begin records the selected items, and the first TryStart
 * point fixes the center. Each TryComplete rebuilds rotated preview clones using the angle from
 * the center to the pointer. CloneShapes applies that rotation to the recorded items, and Reset
 * returns the tool to waiting for a center.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Tool : IDisposable
    {
        protected ClusterBuilder scene;
        protected VertexBufferManager workspace;

        /// <summary>
        /// Set by subclasses once there is something to commit, and read through IsReady.
        /// </summary>
        protected bool ready;

        /// <summary>
        /// True from Begin until Reset, so overrides can ignore input outside a session.
        /// </summary>
        protected bool pending;

        protected bool dragging;

        public Tool(ClusterBuilder aSceneMgr, VertexBufferManager aGLViewport)
        {
            scene = aSceneMgr;
            workspace = aGLViewport;
        }

        public bool IsReady
        {
            get { return ready; }
        }

        public bool IsPending
        {
            get { return pending; }
        }

        public virtual void Dispose()
        {
        }

        public virtual bool TryStart(Point3D S)
        {
            return false;
        }

        public virtual bool TryComplete(Point3D S1, Point3D e1)
        {
            return false;
        }

        public virtual void Attach(DrawingItem GeoData)
        {
        }

        public virtual void Render()
        {
        }

        public virtual void Begin()
        {
            pending = true;
        }

        public virtual List<DrawingItem> CloneShapes()
        {
            return new List<DrawingItem>();
        }

        /// <summary>
        /// The base leaves dragging alone; MeasureTool's override clears it before calling here.
        /// </summary>
        public virtual void Reset()
        {
            ready = false;
            pending = false;
        }

        public virtual EditRequestArgs GetCursor()
        {
            return null;
        }

        public virtual EditRequestArgs GetCursorAt(Point3D P, DrawingItem Entity)
        {
            return null;
        }
    }

    public class MeasureTool : Tool
    {
        /// <summary>
        /// preview holds disposable rotated clones for display, while originals holds the selected
        /// items that the final rotation is applied to.
        /// </summary>
        private List<DrawingItem> preview;
        private List<DrawingItem> originals;

        private Point3D center;
        /// <summary>
        /// While true, Render draws no guide or label, and both cursor methods return null.
        /// </summary>
        private bool awaitingCenter;
        CurvePath guide;
        TextLayer label;
        /// <summary>
        /// Rotation uses -angle, and the display shows 360 - angle, so an angle of 90 shows 270°.
        /// </summary>
        private double angle;
        private Point3D labelPosition;

        public double Angle
        {
            get { return angle; }
            set { angle = value; }
        }

        public MeasureTool(ClusterBuilder aSceneMgr, VertexBufferManager aGLViewport)
            : base(aSceneMgr, aGLViewport)
        {
            preview = new List<DrawingItem>();

            originals = new List<DrawingItem>();

            awaitingCenter = true;
            guide = new CurvePath(aGLViewport);
            guide.SetColor(MotionBridge.ResolveColor(467, 420));

            label = aGLViewport.Context.CreateTextLayer(new System.Drawing.Font("微软雅黑", 8f));
        }

        public override void Dispose()
        {
            label.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// 提交预览模式所做的最终变换
        /// </summary>
        public override List<DrawingItem> CloneShapes()
        {
            // The same -angle used for the preview is passed to the scene for the originals. The
            // result is given to the scene rather than returned, so the list is always empty.
            scene.RotateAround(originals, center, -angle);

            foreach (DrawingItem shape in preview)
            {
                shape.Dispose();
            }
            preview.Clear();

            return new List<DrawingItem>();
        }

        public override void Render()
        {
            if (!awaitingCenter)
            {
                guide.Draw();

                // For example, an angle of 45.123 gives 314.877, which displays as 314.88°.
                double value = Math.Round(360d - angle, 2);
                label.DrawText(value.ToString() + "°", SubmitEventArgs.GetColor(209, 163), labelPosition);
            }

            foreach (DrawingItem shape in preview)
            {
                shape.Refresh2();
            }
        }

        public override bool TryStart(Point3D S)
        {
            if (!pending)
            {
                return false;
            }

            if (!awaitingCenter)
            {
                return false;
            }

            // Only the first point after Begin fixes the center, and later calls have no effect
            // until Reset. The method returns false even when it accepts the point.
            center = S;
            awaitingCenter = false;

            return false;
        }

        public override bool TryComplete(Point3D S1, Point3D e1)
        {
            if (awaitingCenter)
            {
                // With no center yet, only the base result (false) is returned.
                return base.TryComplete(S1, e1);
            }

            // The label sits 5 units right of and above e1, at z 0.
            labelPosition = new Point3D(e1.X + 5.0, e1.Y + 5.0, 0.0);

            angle = VectorMath.GetAngle(center, S1);

            // Clones are rebuilt from originals on every move, so earlier previews never add to
            // the rotation.
            foreach (DrawingItem shape in preview)
            {
                shape.Dispose();
            }
            preview.Clear();
            foreach (DrawingItem shape in originals)
            {
                DrawingItem clonedShape = (DrawingItem)shape.Clone();
                clonedShape.Anchor = null;
                clonedShape.Parent = null;
                preview.Add(clonedShape);
            }

            // Only the preview clones rotate here, and the originals are untouched until
            // CloneShapes.
            scene.RotateAround(preview, center, -angle);

            guide.SetEndpoints(center, S1);
            ready = true;
            dragging = true;
            return base.TryComplete(S1, e1);
        }

        public override void Reset()
        {
            awaitingCenter = true;
            dragging = false;

            foreach (DrawingItem shape in preview)
            {
                shape.Dispose();
            }

            preview.Clear();
            // Clearing originals means the next Begin collects the selection afresh, while Begin
            // calls made without a Reset in between would append duplicates.
            originals.Clear();
            base.Reset();
        }

        public override void Begin()
        {
            base.Begin();
            originals.AddRange(scene.GetSelectedDrawingItems());
        }

        public override EditRequestArgs GetCursor()
        {
            if (awaitingCenter)
            {
                return null;
            }

            // The base-point prompt carries Tag 0, whereas GetCursorAt carries the displayed
            // angle.
            return new EditRequestArgs
            {
                Text = Localizer.Creator.Translate("RotateBase"),
                IsRequested = true,
                Tag = 0
            };
        }

        public override EditRequestArgs GetCursorAt(Point3D P, DrawingItem Entity)
        {
            if (awaitingCenter)
            {
                return null;
            }

            return new EditRequestArgs
            {
                Text = Localizer.Creator.Translate("RotateAngle"),
                IsRequested = true,
                Tag = 360.0 - angle
            };
        }
    }
}
