/*
 * Orbit camera for a ViewportBase. It keeps an eye point, a look-at point and an up vector as
 * SlimDX vectors, plus a distance and pitch, yaw and roll angles in degrees derived from them, and
 * pushes a perspective or orthographic projection and the view to the SceneRenderer. Mouse drags
 * either orbit the eye around the look-at point (RotateBy, then GetAlternateOffset, then MoveEye)
 * or shift both points together. Wheel input zooms or dollies, and preset view modes put the eye
 * on an axis or diagonal at the current span. Angles must be recomputed from positions before
 * positions are rebuilt from angles, because the angle getters overwrite the distance, pitch and
 * yaw fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;
using SlimDX;

namespace Geometry
{
    /// <summary>
    /// Camera state lives in the fields below, not in the base class. Most mutators finish with
    /// Reset, RenderFrame or OnSizeChanged so the host picks up the change.
    /// </summary>
    public class CameraController2 : ViewportBase
    {
        /// <summary>
        /// Shared by every instance and built lazily the first time LoadState meets a non-null key.
        /// It maps each record key to the case number that decides which field the following value
        /// fills.
        /// </summary>
        private static Dictionary<string, int> loadKeys;

        /// <summary>
        /// When true, Validate recomputes the frustum and projection through get_UnitSize and then
        /// clears the flag. LoadState and Attach copy it, and SaveState writes it.
        /// </summary>
        private bool projectionDirty;
        /// <summary>
        /// Selects SetPerspective versus SetOrthoExtents. It also chooses the depth mapping in
        /// ProjectScreenPoint, whether Zoom changes distance or orthoScale, whether Dolly does
        /// anything, and whether Validate applies the uniform orthoScale.
        /// </summary>
        private bool perspective;
        /// <summary>
        /// Last preset chosen by SetViewMode. RotateBy sets it back to Auto, so after a preset's
        /// RefreshView the field ends as Auto.
        /// </summary>
        private ViewMode viewMode;
        private Vector3 eye;
        private Vector3 lookAt;
        private Vector3 up;
        /// <summary>
        /// Degrees. get_UnitSize and MoveCamera take TanDegrees of half of it, so 45 gives a
        /// half-angle tangent of about 0.4142.
        /// </summary>
        private float fieldOfView;
        /// <summary>
        /// Width divided by height of the renderer. It holds the raw width when the height is 0,
        /// which avoids a division by zero.
        /// </summary>
        private float aspectRatio;
        /// <summary>
        /// These four extents are the half-size of the view at the current distance, widened along
        /// the longer screen axis. Only get_UnitSize writes them.
        /// </summary>
        private float frustumLeft;
        private float frustumRight;
        private float frustumBottom;
        private float frustumTop;
        /// <summary>
        /// Length from eye to lookAt. OnEnabled sets it to 1 when the two points coincide, so the
        /// acos arguments -dz/distance never divide by zero.
        /// </summary>
        private float distance;
        /// <summary>
        /// Pitch, roll and yaw are in degrees. Pitch and yaw are recomputed from the eye, lookAt
        /// and up by get_Speed, get_Highlighted and GetAlternateOffset. Roll is only set by Orbit,
        /// MoveEye, Attach and LoadState.
        /// </summary>
        private float pitch;
        private float roll;
        private float yaw;
        /// <summary>
        /// Both matrices are snapshots fetched from the renderer. ProjectScreenPoint multiplies
        /// them, so they are only current after Validate and get_UnitSize have run.
        /// </summary>
        private Matrix projectionMatrix;
        private Matrix textureMatrix;
        /// <summary>
        /// Degrees per pixel of drag. A 10-pixel horizontal drag changes yaw by 5 degrees.
        /// </summary>
        private float rotateSpeed = 0.5f;
        /// <summary>
        /// Uniform scale applied in orthographic mode. InitializeState replaces this initial value
        /// with 1 whenever a renderer exists, and each orthographic Zoom step changes it by 20
        /// percent.
        /// </summary>
        private float orthoScale = 0.01f;
        private Vector2 lastRotatePoint;
        private Vector2 lastPanPoint;
        /// <summary>
        /// Shared by rotate and pan drags. The first move of a drag only records the point and sets
        /// this, so the camera does not jump by the distance from a stale last point.
        /// </summary>
        private bool dragging;
        /// <summary>
        /// Re-entrancy guard. A move that arrives while one is being handled skips the camera work
        /// but still reaches base.UpdatePosition.
        /// </summary>
        private bool handlingMove;
        /// <summary>
        /// Value that orthoScale returns to whenever get_ScaleX or get_ScaleY switches the
        /// projection type.
        /// </summary>
        private float defaultScale;
        /// <summary>
        /// The constructor sets this to false, so SetViewMode jumps straight to the new pose unless
        /// it is changed later.
        /// </summary>
        private bool animateViewChange;

        /// <summary>
        /// Reads and writes the eye position, not the look-at point. The setter goes through
        /// SetEye, which also recomputes distance, angles and up.
        /// </summary>
        public override Point3D Target
        {
            get
            {
                return new Point3D(this.eye.X, this.eye.Y, this.eye.Z);
            }
            set
            {
                this.SetEye((float)ScriptPanel2.ReadPointX(ref value, 635, 606), (float)PropertyEditorWindow.ReadPointY(ref value, 175, 159), (float)value.Z);
            }
        }

        /// <summary>
        /// Reads and writes lookAt. The setter uses SetTarget, so distance and angles are not
        /// refreshed until a later angle getter runs.
        /// </summary>
        public override Point3D Origin
        {
            get
            {
                return new Point3D(this.lookAt.X, this.lookAt.Y, this.lookAt.Z);
            }
            set
            {
                this.SetTarget((float)ScriptPanel2.ReadPointX(ref value, 535, 562), (float)PropertyEditorWindow.ReadPointY(ref value, 258, 306), (float)value.Z);
            }
        }

        /// <summary>
        /// Reads and writes the up vector as a point. The setter is a raw assignment through SetUp.
        /// </summary>
        public override Point3D Eye
        {
            get
            {
                return new Point3D(this.up.X, this.up.Y, this.up.Z);
            }
            set
            {
                this.SetUp((float)ScriptPanel2.ReadPointX(ref value, 651, 686), (float)PropertyEditorWindow.ReadPointY(ref value, 602, 618), (float)value.Z);
            }
        }

        /// <summary>
        /// Returns the perspective flag, true while a perspective projection is selected.
        /// </summary>
        public bool MinZoom
        {
            get
            {
                return this.perspective;
            }
        }

        /// <summary>
        /// true switches to perspective through get_ScaleX and false switches to orthographic
        /// through get_ScaleY. Both paths re-render.
        /// </summary>
        public void SetActive(bool value)
        {
            if (value)
            {
                this.get_ScaleX();
            }
            else
            {
                this.get_ScaleY();
            }
        }

        /// <summary>
        /// Runs InitializeState first, which does nothing when the renderer is null and then leaves
        /// the fields at their defaults.
        /// </summary>
        public CameraController2(SceneRenderer renderer)
            : base(renderer)
        {
            this.InitializeState();
            this.animateViewChange = false;
        }

        /// <summary>
        /// The order matters. The target is placed at the origin first, so the distance and angles
        /// that SetEye recomputes are measured from it. SetEye(9,-9,-9) gives a length of
        /// sqrt(243), about 15.59. SetDistance(9) then recomputes the angles and puts the eye 9
        /// units from the origin along that pitch and yaw. The up vector set afterwards, (0,0,-1),
        /// replaces the one derived by SetEye.
        /// </summary>
        private void InitializeState()
        {
            if (this.Renderer != null)
            {
                this.SetTarget(0f, 0f, 0f);
                this.SetEye(9f, -9f, -9f);
                this.SetDistance(9f);
                this.SetUp(0f, 0f, -1f);
                this.pitch = 0f;
                this.yaw = 0f;
                this.roll = 0f;
                this.fieldOfView = 45f;
                // ZoomMin and ZoomMax double as near and far planes for both projections and as
                // clamps for perspective Zoom.
                this.ZoomMin = 1f;
                this.ZoomMax = 100000f;
                this.perspective = true;
                this.viewMode = ViewMode.Auto;
                this.projectionDirty = true;
                // Needs the renderer's Width and Height, which is why the whole body sits inside
                // the null check.
                this.get_UnitSize();
                this.orthoScale = 1f;
                this.defaultScale = 1f;
                // Initialize removes this handler before calling InitializeState again, so
                // re-initializing does not subscribe twice.
                this.Renderer.Closing += new EventHandler(this.OnHostClosing);
                this.Reset();
            }
        }

        /// <summary>
        /// Recomputes the aspect ratio, frustum and projection from the renderer's current size.
        /// </summary>
        private void OnHostClosing(object sender, EventArgs e)
        {
            this.get_UnitSize();
        }

        /// <summary>
        /// The renderer must be non-null here, because the unsubscribe dereferences it before the
        /// null check inside InitializeState.
        /// </summary>
        public override void Initialize()
        {
            this.Renderer.Closing -= new EventHandler(this.OnHostClosing);
            this.InitializeState();
        }

        /// <summary>
        /// Only another CameraController2 is copied; any other ViewportBase is ignored.
        /// aspectRatio, rotateSpeed and defaultScale are not copied. get_UnitSize then recomputes
        /// the aspect ratio and projection from this instance's own renderer.
        /// </summary>
        public override void Attach(ViewportBase other)
        {
            if (other is CameraController2)
            {
                CameraController2 source = (CameraController2)other;
                this.lookAt = source.lookAt;
                this.up = source.up;
                this.eye = source.eye;
                this.distance = source.distance;
                this.ZoomMin = source.ZoomMin;
                this.ZoomMax = source.ZoomMax;
                this.pitch = source.pitch;
                this.yaw = source.yaw;
                this.roll = source.roll;
                this.fieldOfView = source.fieldOfView;
                this.perspective = source.perspective;
                this.viewMode = source.viewMode;
                this.projectionDirty = source.projectionDirty;
                this.orthoScale = source.orthoScale;
                this.get_UnitSize();
            }
        }

        /// <summary>
        /// Does nothing, and raises no event, when all three coordinates already match. Otherwise
        /// get_Speed derives the distance, pitch and yaw from the new eye against lookAt. OnStarted
        /// then needs those fresh angles to rebuild up, so the two calls cannot swap.
        /// </summary>
        public void SetEye(float x, float y, float z)
        {
            if ((this.eye.X != x) || (this.eye.Y != y) || (this.eye.Z != z))
            {
                this.eye.X = x;
                this.eye.Y = y;
                this.eye.Z = z;
                this.get_Speed();
                this.OnStarted();
                this.OnSizeChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets lookAt only. Callers that need a consistent distance call SetDistance afterwards,
        /// as MoveCamera does.
        /// </summary>
        public void SetTarget(float x, float y, float z)
        {
            this.lookAt.X = x;
            this.lookAt.Y = y;
            this.lookAt.Z = z;
        }

        /// <summary>
        /// Raw assignment. OnStarted, Orbit and MoveEye use it to reset up to (0,0,1) before
        /// rotating it by the camera rotation.
        /// </summary>
        public void SetUp(float x, float y, float z)
        {
            this.up.X = x;
            this.up.Y = y;
            this.up.Z = z;
        }

        /// <summary>
        /// Sets the perspective projection directly and then again inside get_UnitSize, which also
        /// recomputes the aspect ratio first. It finishes by rendering a frame.
        /// </summary>
        public void get_ScaleX()
        {
            this.perspective = true;
            this.orthoScale = this.defaultScale;
            this.SetPerspective(this.fieldOfView, this.aspectRatio, this.ZoomMin, this.ZoomMax);
            this.get_UnitSize();
            this.Renderer.RenderFrame();
        }

        /// <summary>
        /// Orthographic counterpart of get_ScaleX. It resets orthoScale to defaultScale so an
        /// earlier orthographic zoom does not carry over.
        /// </summary>
        public void get_ScaleY()
        {
            this.perspective = false;
            this.orthoScale = this.defaultScale;
            this.SetOrthoExtents(this.ZoomMin, this.ZoomMax);
            this.get_UnitSize();
            this.Renderer.RenderFrame();
        }

        /// <summary>
        /// near and far come from ZoomMin and ZoomMax at every call site.
        /// </summary>
        protected void SetPerspective(float fov, float aspect, float near, float far)
        {
            this.Renderer.SetProjection(ShapeBody.CreatePerspectiveMatrix(fov, aspect, near, far, 717, 765));
        }

        /// <summary>
        /// Sized in renderer pixels. near and far are truncated to int, so a ZoomMin of 0.5 becomes
        /// 0.
        /// </summary>
        protected void SetOrthoExtents(float near, float far)
        {
            this.Renderer.SetProjection(CurvePathBuilder.CreateOrthoMatrix(this.Renderer.Width, this.Renderer.Height, (int)near, (int)far, 15, 16));
        }

        /// <summary>
        /// These overrides each pick one fixed preset: OnMouseMove picks Top, OnMouseUp Bottom,
        /// OnLoaded Front, OnUnloaded Back, OnMouseDown Left and OnMouseWheel Right. Each call
        /// repositions the eye through SetViewMode.
        /// </summary>
        public override void OnMouseMove()
        {
            this.SetViewMode(ViewMode.Top);
        }

        public override void OnMouseUp()
        {
            this.SetViewMode(ViewMode.Bottom);
        }

        public override void OnLoaded()
        {
            this.SetViewMode(ViewMode.Front);
        }

        public override void OnUnloaded()
        {
            this.SetViewMode(ViewMode.Back);
        }

        public override void OnMouseDown()
        {
            this.SetViewMode(ViewMode.Left);
        }

        public override void OnMouseWheel()
        {
            this.SetViewMode(ViewMode.Right);
        }

        /// <summary>
        /// Auto also forces the perspective projection inside SetViewMode.
        /// </summary>
        public void get_ScaleZ()
        {
            this.SetViewMode(ViewMode.Auto);
        }

        /// <summary>
        /// Iso forces the orthographic projection inside SetViewMode.
        /// </summary>
        public override void OnRender()
        {
            this.SetViewMode(ViewMode.Iso);
        }

        /// <summary>
        /// Keeps lookAt and the current eye-to-lookAt span, and moves the eye along one axis or
        /// along the diagonal. Only Auto, Ortho and Iso change the projection flag; the axis
        /// presets keep the current one.
        /// </summary>
        private void SetViewMode(ViewMode mode)
        {
            Vector3 newEye = this.lookAt;
            Vector3 newUp = default(Vector3);
            this.viewMode = mode;
            // The span is measured before the eye moves, so the preset keeps the current viewing
            // distance.
            float span = VectorExtensions.DistanceTo(this.eye, this.lookAt);
            if (mode == ViewMode.Auto)
            {
                this.perspective = true;
            }
            else if (mode == ViewMode.Ortho || mode == ViewMode.Iso)
            {
                this.perspective = false;
            }
            switch (mode)
            {
                case ViewMode.Auto:
                case ViewMode.Iso:
                case ViewMode.Ortho:
                    {
                        // Each diagonal component is span times about 1/sqrt(3), so the offset
                        // keeps length span. With span 9 each component is 5.196, giving eye =
                        // lookAt + (5.196, -5.196, -5.196).
                        newEye.X = newEye.X + span * 0.5773502f;
                        newEye.Y = newEye.Y - span * 0.5773502f;
                        newEye.Z = newEye.Z - span * 0.5773502f;
                        break;
                    }
                case ViewMode.Left:
                    {
                        newEye.Y = newEye.Y - span;
                        break;
                    }
                case ViewMode.Right:
                    {
                        newEye.Y = newEye.Y + span;
                        break;
                    }
                case ViewMode.Front:
                    {
                        newEye.Z = newEye.Z - span;
                        break;
                    }
                case ViewMode.Back:
                    {
                        newEye.Z = newEye.Z + span;
                        break;
                    }
                case ViewMode.Top:
                    {
                        newEye.X = newEye.X - span;
                        break;
                    }
                case ViewMode.Bottom:
                    {
                        newEye.X = newEye.X + span;
                        break;
                    }
            }
            // Every preset uses up (0,0,-1) except Front and Back. Those look along Z, where that
            // up would be parallel to the view direction, so they use +Y or -Y instead.
            newUp.X = 0f;
            newUp.Y = 0f;
            newUp.Z = -1f;
            switch (mode)
            {
                case ViewMode.Front:
                    {
                        newUp.Z = 0f;
                        newUp.Y = 1f;
                        break;
                    }
                case ViewMode.Back:
                    {
                        newUp.Z = 0f;
                        newUp.Y = -1f;
                        break;
                    }
            }
            // Splits the change in eye and up into 15 equal steps, rendering each one after a
            // short sleep. The assignments after the loop then set the exact final values.
            if (this.animateViewChange)
            {
                double steps = 15.0;
                Vector3 eyeStep = PageEnumerator.DivideVector(ToolTipSlider.Subtract(this.eye, newEye, 155, 165), (float)steps, 640, 731);
                Vector3 upStep = PageEnumerator.DivideVector(ToolTipSlider.Subtract(this.up, newUp, 210, 236), (float)steps, 61, 102);
                for (double step = 0.0; step < steps; step++)
                {
                    this.eye = ColorPickerControl.AddVectors(this.eye, eyeStep, 586, 581);
                    this.up = ColorPickerControl.AddVectors(this.up, upStep, 936, 935);
                    DispatcherPump.SleepFor(10000);
                    this.Reset();
                    this.Renderer.RenderFrame();
                }
            }
            // Assigns eye and up directly, so distance, pitch and yaw stay stale until the
            // RotateBy calls inside RefreshView recompute them.
            this.eye = newEye;
            this.up = newUp;
            this.Reset();
            this.Renderer.RenderFrame();
            this.RefreshView();
        }

        /// <summary>
        /// Not the up field. It is the normalized difference between eye and lookAt, so it points
        /// along the line of sight.
        /// </summary>
        public override Vector3D UpVector
        {
            get
            {
                Vector3 direction = ToolTipSlider.Subtract(this.eye, this.lookAt, 206, 240);
                SplineTool.NormalizeVector(ref direction, 415, 443);
                return new Vector3D(direction.X, direction.Y, direction.Z);
            }
        }

        /// <summary>
        /// When roll is above zero, the up sent to the renderer is (0,0,1) rotated by yaw, roll and
        /// pitch. A zero or negative roll uses the stored up unchanged. The projection matrix is
        /// cached last, after OnProjectionUpdated, for later unprojection.
        /// </summary>
        public override void Validate()
        {
            if (this.projectionDirty)
            {
                this.get_UnitSize();
                this.projectionDirty = false;
            }
            if (this.roll > 0f)
            {
                Matrix rotation = Expirable.CreateYawPitchRoll(-this.yaw, this.roll, this.pitch, 864, 809);
                Vector3 rolledUp = VectorExtensions.TransformPointFromMatrix(rotation, new Vector3(0f, 0f, 1f));
                this.Renderer.LookAt(this.eye, this.lookAt, rolledUp);
            }
            else
            {
                this.Renderer.LookAt(this.eye, this.lookAt, this.up);
            }
            if (!this.perspective)
            {
                this.Renderer.SetScale(this.orthoScale, this.orthoScale, this.orthoScale);
            }
            this.Renderer.OnProjectionUpdated();
            this.CacheProjectionMatrix();
        }

        /// <summary>
        /// Works out the aspect ratio and frustum, pushes the matching projection and caches the
        /// texture matrix. For example, an 800x600 view gives an aspect of 1.333. With a 45 degree
        /// field and distance 9, halfExtent is 0.4142 times 9, about 3.728. The wider axis then
        /// gets ±3.728 times 800/600, about ±4.971, and the vertical extent stays ±3.728.
        /// </summary>
        public void get_UnitSize()
        {
            if (this.Renderer.Height == 0)
            {
                this.aspectRatio = this.Renderer.Width;
            }
            else
            {
                this.aspectRatio = this.Renderer.Width / (float)this.Renderer.Height;
            }
            float currentDistance = this.distance;
            float halfExtent = (float)CurveGeometry.TanDegrees((double)(this.fieldOfView / 2f)) * currentDistance;
            if (this.Renderer.Width > this.Renderer.Height)
            {
                this.frustumLeft = -halfExtent * this.Renderer.Width / this.Renderer.Height;
                this.frustumRight = halfExtent * this.Renderer.Width / this.Renderer.Height;
                this.frustumBottom = -halfExtent;
                this.frustumTop = halfExtent;
            }
            else
            {
                this.frustumLeft = -halfExtent;
                this.frustumRight = halfExtent;
                this.frustumBottom = -halfExtent * this.Renderer.Height / this.Renderer.Width;
                this.frustumTop = halfExtent * this.Renderer.Height / this.Renderer.Width;
            }
            this.Renderer.OnMaterialChanged();
            if (this.perspective)
            {
                this.SetPerspective(this.fieldOfView, this.aspectRatio, this.ZoomMin, this.ZoomMax);
            }
            else
            {
                this.SetOrthoExtents(this.ZoomMin, this.ZoomMax);
            }
            this.Renderer.OnWorldUpdated();
            // Cached after the new projection is pushed, so ProjectScreenPoint combines matrices
            // from the same update.
            this.CacheTextureMatrix();
            this.Renderer.OnMaterialChanged();
            this.Renderer.OnProjectionUpdated();
        }

        /// <summary>
        /// Turns a pixel plus a depth offset from the target plane into a world vector. Perspective
        /// mode uses the nonlinear depth mapping, which gives 0 at the near plane and 1 at the far
        /// plane. With near 1, far 100000 and depth 9, screenZ is 0.5 + (100001 - 22222.2)/199998,
        /// about 0.889. Orthographic mode maps depth linearly. UpdatePosition unprojects two points
        /// at depth 0 and pans by their difference.
        /// </summary>
        public Vector3D ProjectScreenPoint(int x, int y, float depth)
        {
            float screenX = x;
            float screenY = y;
            float screenZ = 0f;
            // Offsets the depth by the camera distance, so a depth of 0 refers to the plane
            // through lookAt.
            depth += this.distance;
            if (this.perspective)
            {
                screenZ = 0.5f + (this.ZoomMax + this.ZoomMin - 2f * this.ZoomMax * this.ZoomMin / depth) / (2f * (this.ZoomMax - this.ZoomMin));
            }
            else
            {
                screenZ = (depth - this.ZoomMin) / (this.ZoomMax - this.ZoomMin);
            }
            Matrix viewProjection = MeshBuilder.MultiplyMatrix(this.projectionMatrix, this.textureMatrix, 973, 905);
            Vector3 result = ProjectionSection.UnprojectVector(new Vector3(screenX, screenY, screenZ), 0f, 0f, this.Renderer.Width, this.Renderer.Height, this.ZoomMin, this.ZoomMax, viewProjection, 976, 1002);
            if (PdfGraphicsList.GetAbsolute(result.X, 685, 762) < float.Epsilon)
            {
                result.X = 0f;
            }
            if (PdfGraphicsList.GetAbsolute(result.Y, 667, 716) < float.Epsilon)
            {
                result.Y = 0f;
            }
            if (PdfGraphicsList.GetAbsolute(result.Z, 768, 855) < float.Epsilon)
            {
                result.Z = 0f;
            }
            // The perspective result is scaled by the distance before it is returned; the
            // orthographic one is not.
            if (this.perspective)
            {
                return new Vector3D(result.X, result.Y, result.Z) * this.distance;
            }
            return new Vector3D(result.X, result.Y, result.Z);
        }

        /// <summary>
        /// Variant with linear depth in both modes. It does not add the camera distance and does
        /// not scale the result by it.
        /// </summary>
        public Vector3D ProjectScreenPointAlt(int x, int y, float depth)
        {
            float screenX = x;
            float screenY = y;
            float screenZ = (depth - this.ZoomMin) / (this.ZoomMax - this.ZoomMin);
            Matrix viewProjection = MeshBuilder.MultiplyMatrix(this.projectionMatrix, this.textureMatrix, 447, 507);
            Vector3 result = ProjectionSection.UnprojectVector(new Vector3(screenX, screenY, screenZ), 0f, 0f, this.Renderer.Width, this.Renderer.Height, this.ZoomMin, this.ZoomMax, viewProjection, 1015, 973);
            if (PdfGraphicsList.GetAbsolute(result.X, 366, 313) < float.Epsilon)
            {
                result.X = 0f;
            }
            if (PdfGraphicsList.GetAbsolute(result.Y, 410, 461) < float.Epsilon)
            {
                result.Y = 0f;
            }
            if (PdfGraphicsList.GetAbsolute(result.Z, 991, 904) < float.Epsilon)
            {
                result.Z = 0f;
            }
            return new Vector3D(result.X, result.Y, result.Z);
        }

        /// <summary>
        /// Refreshes distance, then derives pitch and yaw from the eye-minus-lookAt offset. Offset
        /// components below CurveGeometry.Tolerance count as zero, so near-axis views snap. pitch
        /// is acos(-dz/distance) in degrees, or 180 minus that when up.Z is negative. An offset of
        /// (5.196, -5.196, -5.196) at distance 9 gives acos(0.577), about 54.74 degrees.
        /// </summary>
        public void get_Speed()
        {
            this.OnEnabled();
            float dx = this.eye.X - this.lookAt.X;
            float dy = this.eye.Y - this.lookAt.Y;
            float dz = this.eye.Z - this.lookAt.Z;
            if (PdfGraphicsList.GetAbsolute(dx, 992, 951) < CurveGeometry.Tolerance)
            {
                dx = 0f;
            }
            if (PdfGraphicsList.GetAbsolute(dy, 820, 867) < CurveGeometry.Tolerance)
            {
                dy = 0f;
            }
            if (PdfGraphicsList.GetAbsolute(dz, 925, 970) < CurveGeometry.Tolerance)
            {
                dz = 0f;
            }
            if (this.up.Z >= 0f)
            {
                this.pitch = (float)CurveGeometry.ArcCosDegrees((double)(-dz / this.distance));
            }
            else
            {
                this.pitch = 180f - (float)CurveGeometry.ArcCosDegrees((double)(-dz / this.distance));
            }
            // At exactly 90 degrees the horizontal offset gives no usable heading, so yaw comes
            // from the up vector instead.
            if (this.pitch == 90f)
            {
                this.yaw = (float)CurveGeometry.ArcTan2Degrees((double)(-this.up.X), (double)(-this.up.Y));
                return;
            }
            if (this.pitch == -90f)
            {
                this.yaw = (float)CurveGeometry.ArcTan2Degrees(this.up.X, this.up.Y);
                return;
            }
            if (this.pitch < 90f)
            {
                this.yaw = (float)CurveGeometry.ArcTan2Degrees((double)(-dx), (double)(-dy));
            }
            else
            {
                this.yaw = (float)CurveGeometry.ArcTan2Degrees((double)dx, (double)dy);
            }
        }

        /// <summary>
        /// Rebuilds up from pitch and yaw alone by rotating (0,0,1) with the yaw matrix times the
        /// pitch matrix; roll is not applied. Near-zero components are snapped to 0. SetEye calls
        /// it right after get_Speed has refreshed the angles.
        /// </summary>
        public void OnStarted()
        {
            Matrix pitchMatrix = ImageAsset.GetIdentityMatrix(552, 533);
            Matrix yawMatrix = ImageAsset.GetIdentityMatrix(10, 55);
            pitchMatrix = MeshBuilder.MultiplyMatrix(pitchMatrix, ScriptColorizer.CreateRotationMatrix((float)CurveGeometry.ToRadians((double)(-this.pitch)), 480, 470), 594, 534);
            yawMatrix = MeshBuilder.MultiplyMatrix(yawMatrix, ScriptColorizer.CreateRotationMatrix((float)CurveGeometry.ToRadians(this.yaw), 857, 878), 46, 106);
            Matrix rotation = MeshBuilder.MultiplyMatrix(yawMatrix, pitchMatrix, 623, 555);
            this.SetUp(0f, 0f, 1f);
            this.up = VectorExtensions.TransformPointFromMatrix(rotation, this.up);
            if (PdfGraphicsList.GetAbsolute(this.up.X, 406, 449) < CurveGeometry.Tolerance)
            {
                this.up.X = 0f;
            }
            if (Math.Abs(this.up.Y) < CurveGeometry.Tolerance)
            {
                this.up.Y = 0f;
            }
            if (Math.Abs(this.up.Z) < CurveGeometry.Tolerance)
            {
                this.up.Z = 0f;
            }
        }

        /// <summary>
        /// Keeps lookAt fixed and moves the eye to the new distance along the current orientation.
        /// </summary>
        public void SetDistance(float value)
        {
            this.ApplyDistance(value, true);
        }

        /// <summary>
        /// The angles are read before distance is assigned, because the getters call OnEnabled,
        /// which would overwrite distance from the positions. keepTarget true moves the eye through
        /// MoveEye. false keeps the eye and moves lookAt through OrbitTo.
        /// </summary>
        public void ApplyDistance(float value, bool keepTarget)
        {
            if (keepTarget)
            {
                Vector3D angles = this.GetAlternateOffset();
                this.distance = value;
                this.SetEyeOffset(angles);
                return;
            }
            Vector3D currentAngles = this.get_Highlighted();
            this.distance = value;
            this.OrbitTo(currentAngles);
        }

        /// <summary>
        /// Euclidean eye-to-lookAt length. For eye (3,4,0) and lookAt at the origin, distance
        /// becomes 5. Coincident points give 1 instead of 0.
        /// </summary>
        public void OnEnabled()
        {
            float dx = this.eye.X - this.lookAt.X;
            float dy = this.eye.Y - this.lookAt.Y;
            float dz = this.eye.Z - this.lookAt.Z;
            float length = (float)PathGeometry.SquareRoot(dx * dx + dy * dy + dz * dz, 668, 671);
            if (length == 0f)
            {
                this.distance = 1f;
            }
            else
            {
                this.distance = length;
            }
        }

        /// <summary>
        /// Same computation as GetAlternateOffset, but offsets are zeroed against the wider
        /// CurveGeometry.LooseTolerance. The result packs pitch in X, roll in Y and yaw in Z, which
        /// is the order OrbitTo and SetEyeOffset unpack.
        /// </summary>
        public Vector3D get_Highlighted()
        {
            this.OnEnabled();
            float dx = this.eye.X - this.lookAt.X;
            float dy = this.eye.Y - this.lookAt.Y;
            float dz = this.eye.Z - this.lookAt.Z;
            if (PdfGraphicsList.GetAbsolute(dx, 238, 185) < CurveGeometry.LooseTolerance)
            {
                dx = 0f;
            }
            if (PdfGraphicsList.GetAbsolute(dy, 451, 404) < CurveGeometry.LooseTolerance)
            {
                dy = 0f;
            }
            if (PdfGraphicsList.GetAbsolute(dz, 39, 112) < CurveGeometry.LooseTolerance)
            {
                dz = 0f;
            }
            if (this.up.Z >= 0f)
            {
                this.pitch = (float)CurveGeometry.ArcCosDegrees((double)(-dz / this.distance));
            }
            else
            {
                this.pitch = 180f - (float)CurveGeometry.ArcCosDegrees((double)(-dz / this.distance));
            }
            if (this.pitch == 90f)
            {
                this.yaw = (float)CurveGeometry.ArcTan2Degrees((double)(-this.up.X), (double)(-this.up.Y));
            }
            else if (this.pitch == -90f)
            {
                this.yaw = (float)CurveGeometry.ArcTan2Degrees(this.up.X, this.up.Y);
            }
            else if (this.pitch < 90f)
            {
                this.yaw = (float)CurveGeometry.ArcTan2Degrees((double)(-dx), (double)(-dy));
            }
            else
            {
                this.yaw = (float)CurveGeometry.ArcTan2Degrees((double)dx, (double)dy);
            }
            return new Vector3D(this.pitch, this.roll, this.yaw);
        }

        public void OrbitTo(Vector3D angles)
        {
            this.Orbit((float)NodeEventArgs.GetVectorX(ref angles, 856, 856), (float)TerrainView.GetVectorY(ref angles, 909, 1019), (float)angles.Z);
        }

        /// <summary>
        /// Keeps the eye fixed and places lookAt at eye plus (0, distance, 0) rotated by yaw and
        /// pitch. It then rebuilds up from (0,0,1) with the same rotation and stores roll.
        /// </summary>
        public void Orbit(float pitchAngle, float rollAngle, float yawAngle)
        {
            Matrix pitchMatrix = ImageAsset.GetIdentityMatrix(710, 763);
            Matrix yawMatrix = ImageAsset.GetIdentityMatrix(344, 357);
            Vector3 direction = default(Vector3);
            pitchMatrix = MeshBuilder.MultiplyMatrix(pitchMatrix, ScriptColorizer.CreateRotationMatrix((float)CurveGeometry.ToRadians((double)(-pitchAngle)), 385, 439), 61, 121);
            yawMatrix = MeshBuilder.MultiplyMatrix(yawMatrix, ScriptColorizer.CreateRotationMatrix((float)CurveGeometry.ToRadians((double)yawAngle), 896, 951), 786, 854);
            Matrix rotation = MeshBuilder.MultiplyMatrix(yawMatrix, pitchMatrix, 70, 2);
            direction.X = 0f;
            direction.Y = this.distance;
            direction.Z = 0f;
            direction = VectorExtensions.TransformPointFromMatrix(rotation, direction);
            this.lookAt.X = this.eye.X + direction.X;
            this.lookAt.Y = this.eye.Y + direction.Y;
            this.lookAt.Z = this.eye.Z + direction.Z;
            // The snap tests absolute lookAt coordinates, not the offset from the eye.
            if (PdfGraphicsList.GetAbsolute(this.lookAt.X, 564, 611) < CurveGeometry.Tolerance)
            {
                this.lookAt.X = 0f;
            }
            if (PdfGraphicsList.GetAbsolute(this.lookAt.Y, 524, 603) < CurveGeometry.Tolerance)
            {
                this.lookAt.Y = 0f;
            }
            if (PdfGraphicsList.GetAbsolute(this.lookAt.Z, 155, 204) < CurveGeometry.Tolerance)
            {
                this.lookAt.Z = 0f;
            }
            this.SetUp(0f, 0f, 1f);
            this.up = VectorExtensions.TransformPointFromMatrix(rotation, this.up);
            if (PdfGraphicsList.GetAbsolute(this.up.X, 617, 574) < CurveGeometry.Tolerance)
            {
                this.up.X = 0f;
            }
            if (Math.Abs(this.up.Y) < CurveGeometry.Tolerance)
            {
                this.up.Y = 0f;
            }
            if (Math.Abs(this.up.Z) < CurveGeometry.Tolerance)
            {
                this.up.Z = 0f;
            }
            this.roll = rollAngle;
        }

        /// <summary>
        /// Refreshes distance, pitch and yaw from the current positions with
        /// CurveGeometry.Tolerance and returns them packed as (pitch, roll, yaw). SetDistance,
        /// RotateBy, MoveCamera and SaveState use it, so each of them also overwrites those fields.
        /// </summary>
        public Vector3D GetAlternateOffset()
        {
            this.OnEnabled();
            float dx = this.eye.X - this.lookAt.X;
            float dy = this.eye.Y - this.lookAt.Y;
            float dz = this.eye.Z - this.lookAt.Z;
            if (PdfGraphicsList.GetAbsolute(dx, 116, 35) < CurveGeometry.Tolerance)
            {
                dx = 0f;
            }
            if (PdfGraphicsList.GetAbsolute(dy, 304, 359) < CurveGeometry.Tolerance)
            {
                dy = 0f;
            }
            if (PdfGraphicsList.GetAbsolute(dz, 959, 1000) < CurveGeometry.Tolerance)
            {
                dz = 0f;
            }
            if (this.up.Z >= 0f)
            {
                this.pitch = (float)CurveGeometry.ArcCosDegrees((double)(-dz / this.distance));
            }
            else
            {
                this.pitch = 180f - (float)CurveGeometry.ArcCosDegrees((double)(-dz / this.distance));
            }
            if (this.pitch == 90f)
            {
                this.yaw = (float)CurveGeometry.ArcTan2Degrees((double)(-this.up.X), (double)(-this.up.Y));
            }
            else if (this.pitch == -90f)
            {
                this.yaw = (float)CurveGeometry.ArcTan2Degrees(this.up.X, this.up.Y);
            }
            else if (this.pitch < 90f)
            {
                this.yaw = (float)CurveGeometry.ArcTan2Degrees((double)(-dx), (double)(-dy));
            }
            else
            {
                this.yaw = (float)CurveGeometry.ArcTan2Degrees((double)dx, (double)dy);
            }
            return new Vector3D(this.pitch, this.roll, this.yaw);
        }

        public void SetEyeOffset(Vector3D angles)
        {
            this.MoveEye((float)NodeEventArgs.GetVectorX(ref angles, 389, 389), (float)TerrainView.GetVectorY(ref angles, 339, 293), (float)angles.Z);
        }

        /// <summary>
        /// Mirror of Orbit. lookAt stays fixed and the eye goes to lookAt plus (0, -distance, 0)
        /// rotated by yaw times pitch, so the eye sits opposite the direction Orbit uses. Up is
        /// rebuilt from (0,0,1) with the same rotation, and roll is stored.
        /// </summary>
        public void MoveEye(float pitchAngle, float rollAngle, float yawAngle)
        {
            Matrix pitchMatrix = ImageAsset.GetIdentityMatrix(34, 31);
            Matrix yawMatrix = ImageAsset.GetIdentityMatrix(854, 875);
            Vector3 direction = default(Vector3);
            pitchMatrix = MeshBuilder.MultiplyMatrix(pitchMatrix, ScriptColorizer.CreateRotationMatrix((float)CurveGeometry.ToRadians((double)(-pitchAngle)), 581, 627), 27, 95);
            yawMatrix = MeshBuilder.MultiplyMatrix(yawMatrix, ScriptColorizer.CreateRotationMatrix((float)CurveGeometry.ToRadians((double)yawAngle), 525, 570), 1012, 944);
            Matrix rotation = MeshBuilder.MultiplyMatrix(yawMatrix, pitchMatrix, 381, 313);
            direction.X = 0f;
            direction.Y = -this.distance;
            direction.Z = 0f;
            direction = VectorExtensions.TransformPointFromMatrix(rotation, direction);
            this.eye.X = direction.X + this.lookAt.X;
            this.eye.Y = direction.Y + this.lookAt.Y;
            this.eye.Z = direction.Z + this.lookAt.Z;
            // Snaps absolute eye coordinates near zero, not the offset from lookAt.
            if (PdfGraphicsList.GetAbsolute(this.eye.X, 294, 369) < CurveGeometry.Tolerance)
            {
                this.eye.X = 0f;
            }
            if (PdfGraphicsList.GetAbsolute(this.eye.Y, 834, 789) < CurveGeometry.Tolerance)
            {
                this.eye.Y = 0f;
            }
            if (PdfGraphicsList.GetAbsolute(this.eye.Z, 721, 646) < CurveGeometry.Tolerance)
            {
                this.eye.Z = 0f;
            }
            this.SetUp(0f, 0f, 1f);
            this.up = VectorExtensions.TransformPointFromMatrix(rotation, this.up);
            if (PdfGraphicsList.GetAbsolute(this.up.X, 848, 775) < CurveGeometry.Tolerance)
            {
                this.up.X = 0f;
            }
            if (Math.Abs(this.up.Y) < CurveGeometry.Tolerance)
            {
                this.up.Y = 0f;
            }
            if (Math.Abs(this.up.Z) < CurveGeometry.Tolerance)
            {
                this.up.Z = 0f;
            }
            this.roll = rollAngle;
        }

        /// <summary>
        /// Rotation only. Both compose helpers get all-zero translations, so each returns just the
        /// matrix built from -pitch, roll and yaw. MoveCamera uses this one to turn box corners
        /// into camera-aligned axes.
        /// </summary>
        public Matrix BuildViewMatrix()
        {
            return this.ComposeTransform(0f, 0f, 0f, -this.pitch, this.roll, this.yaw, 0f, 0f, 0f);
        }

        /// <summary>
        /// Built through ComposeTransformReversed. MoveCamera uses it to turn the framing offset
        /// back into world axes.
        /// </summary>
        public Matrix BuildProjectionMatrix()
        {
            return this.ComposeTransformReversed(0f, 0f, 0f, -this.pitch, this.roll, this.yaw, 0f, 0f, 0f);
        }

        /// <summary>
        /// Fits the box from min to max into view without changing orientation. It records the
        /// angles, finds the box centre and eight corners, and rotates the corners into camera
        /// axes. It then measures how far back along the view axis each corner needs the camera.
        /// Those needs set a new target, distance and far plane, and the eye is finally placed
        /// again with the recorded angles.
        /// </summary>
        public override void MoveCamera(Vector3D min, Vector3D max)
        {
            WeightedPosition right = new WeightedPosition(default(Vector3D), 0.0);
            WeightedPosition left = new WeightedPosition(default(Vector3D), 0.0);
            WeightedPosition top = new WeightedPosition(default(Vector3D), 0.0);
            WeightedPosition bottom = new WeightedPosition(default(Vector3D), 0.0);
            WeightedPosition behind = new WeightedPosition(default(Vector3D), 0.0);
            WeightedPosition front = new WeightedPosition(default(Vector3D), 0.0);
            Vector3 center = default(Vector3);
            Vector3[] corners = new Vector3[8];
            for (int index = 0; index < 8; index++)
            {
                corners[index] = default(Vector3);
            }
            Vector3 offset = default(Vector3);
            float halfTan = (float)CurveGeometry.TanDegrees((double)(this.fieldOfView / 2f));
            // Captured before anything moves, so the final SetEyeOffset restores this orientation
            // at the new distance.
            Vector3D angles = this.GetAlternateOffset();
            float sizeX = (float)ArcSegment.ApplyTrig(NodeEventArgs.GetVectorX(ref max, 608, 608) - NodeEventArgs.GetVectorX(ref min, 722, 722), 171, 255);
            float sizeY = (float)ArcSegment.ApplyTrig(TerrainView.GetVectorY(ref max, 540, 618) - TerrainView.GetVectorY(ref min, 953, 975), 987, 911);
            float sizeZ = (float)ArcSegment.ApplyTrig(ColorPopup.ReadZ(ref max, 16, 127) - ColorPopup.ReadZ(ref min, 794, 885), 557, 633);
            // The centre is max minus half the size on each axis; the following calls write the
            // half sizes into max and min.
            center.X = (float)NodeEventArgs.GetVectorX(ref max, 102, 102) - sizeX / 2f;
            center.Y = (float)TerrainView.GetVectorY(ref max, 490, 412) - sizeY / 2f;
            center.Z = (float)ColorPopup.ReadZ(ref max, 138, 229) - sizeZ / 2f;
            ScaledTransform.AssignVectorAxis(ref max, sizeX / 2f, 629, 571);
            ElementSection.SetY(ref max, sizeY / 2f, 607, 579);
            ScaledTransform.AssignVectorAxis(ref max, sizeZ / 2f, 894, 817);
            ScaledTransform.AssignVectorAxis(ref min, -sizeX / 2f, 979, 925);
            ElementSection.SetY(ref min, -sizeY / 2f, 439, 427);
            ScaledTransform.AssignVectorAxis(ref min, -sizeZ / 2f, 797, 850);
            corners[0] = VectorExtensions.ToVector3(max);
            corners[1].X = (float)NodeEventArgs.GetVectorX(ref max, 740, 740);
            corners[1].Y = (float)TerrainView.GetVectorY(ref max, 766, 648);
            corners[1].Z = (float)ColorPopup.ReadZ(ref min, 688, 688);
            corners[2].X = (float)NodeEventArgs.GetVectorX(ref max, 17, 17);
            corners[2].Y = (float)TerrainView.GetVectorY(ref min, 328, 318);
            corners[2].Z = (float)ColorPopup.ReadZ(ref min, 204, 204);
            corners[3].X = (float)NodeEventArgs.GetVectorX(ref max, 621, 621);
            corners[3].Y = (float)TerrainView.GetVectorY(ref min, 481, 407);
            corners[3].Z = (float)ColorPopup.ReadZ(ref max, 829, 829);
            corners[4] = VectorExtensions.ToVector3(min);
            corners[5].X = (float)NodeEventArgs.GetVectorX(ref min, 384, 384);
            corners[5].Y = (float)TerrainView.GetVectorY(ref min, 721, 679);
            corners[5].Z = (float)ColorPopup.ReadZ(ref max, 987, 987);
            corners[6].X = (float)NodeEventArgs.GetVectorX(ref min, 91, 91);
            corners[6].Y = (float)TerrainView.GetVectorY(ref max, 251, 141);
            corners[6].Z = (float)ColorPopup.ReadZ(ref max, 174, 174);
            corners[7].X = (float)NodeEventArgs.GetVectorX(ref min, 962, 962);
            corners[7].Y = (float)TerrainView.GetVectorY(ref max, 486, 400);
            corners[7].Z = (float)ColorPopup.ReadZ(ref min, 866, 866);
            // After this rotation, Y runs along the view axis and X and Z across the screen.
            Matrix view = this.BuildViewMatrix();
            for (int index = 0; index < 8; index++)
            {
                corners[index] = VectorExtensions.TransformPointFromMatrix(view, corners[index]);
                // How far back along the view axis the camera must be for this corner to fit
                // inside the half field of view, horizontally and then vertically. With a 45
                // degree field (halfTan 0.4142), aspect 1 and a corner at x = 2, y = 0, horizontal
                // is 2 / 0.4142, about 4.83.
                float horizontal = (float)PdfGraphicsList.GetAbsolute(corners[index].X, 352, 311) / halfTan / this.aspectRatio - corners[index].Y;
                float vertical = (float)PdfGraphicsList.GetAbsolute(corners[index].Z, 639, 552) / halfTan - corners[index].Y;
                // Corners with negative Y feed the behind record, which keeps the smallest
                // non-zero need; the rest feed front, which keeps the largest. Right, left, top
                // and bottom then keep the largest need on each side of the screen axes.
                if (corners[index].Y < 0f)
                {
                    if (PdfGraphicsList.GetAbsolute(corners[index].X, 688, 743) > ArcSegment.ApplyTrig(NodeEventArgs.GetVectorX(ref behind.Position, 152, 152), 288, 372)
                        || (PdfGraphicsList.GetAbsolute(corners[index].X, 164, 243) == NodeEventArgs.GetVectorX(ref behind.Position, 855, 855)
                            && PdfGraphicsList.GetAbsolute(corners[index].Y, 237, 186) > ArcSegment.ApplyTrig(ColorPopup.ReadZ(ref behind.Position, 567, 600), 715, 671)))
                    {
                        ScaledTransform.AssignVectorAxis(ref behind.Position, PdfGraphicsList.GetAbsolute(corners[index].X, 976, 903), 443, 501);
                        ScaledTransform.AssignVectorAxis(ref behind.Position, PdfGraphicsList.GetAbsolute(corners[index].Y, 654, 729), 32, 111);
                    }
                    if (PdfGraphicsList.GetAbsolute(corners[index].Z, 966, 913) > ArcSegment.ApplyTrig(TerrainView.GetVectorY(ref behind.Position, 521, 639), 93, 9)
                        || PdfGraphicsList.GetAbsolute(corners[index].Z, 979, 900) == TerrainView.GetVectorY(ref behind.Position, 159, 233))
                    {
                        ElementSection.SetY(ref behind.Position, PdfGraphicsList.GetAbsolute(corners[index].Z, 591, 536), 393, 405);
                    }
                    if (horizontal < behind.Weight || behind.Weight == 0.0)
                    {
                        behind.Weight = horizontal;
                    }
                    if (vertical < behind.Weight || behind.Weight == 0.0)
                    {
                        behind.Weight = vertical;
                    }
                }
                else
                {
                    if (PdfGraphicsList.GetAbsolute(corners[index].X, 991, 904) > ArcSegment.ApplyTrig(NodeEventArgs.GetVectorX(ref front.Position, 943, 943), 471, 387)
                        || (PdfGraphicsList.GetAbsolute(corners[index].X, 158, 201) == NodeEventArgs.GetVectorX(ref front.Position, 656, 656)
                            && PdfGraphicsList.GetAbsolute(corners[index].Y, 72, 31) < ArcSegment.ApplyTrig(ColorPopup.ReadZ(ref front.Position, 594, 573), 11, 95)))
                    {
                        ScaledTransform.AssignVectorAxis(ref front.Position, corners[index].X, 239, 161);
                        ScaledTransform.AssignVectorAxis(ref front.Position, corners[index].Y, 988, 915);
                    }
                    if (PdfGraphicsList.GetAbsolute(corners[index].Z, 690, 741) > ArcSegment.ApplyTrig(TerrainView.GetVectorY(ref front.Position, 121, 15), 28, 72)
                        || PdfGraphicsList.GetAbsolute(corners[index].Z, 626, 549) == ArcSegment.ApplyTrig(TerrainView.GetVectorY(ref front.Position, 823, 833), 108, 56))
                    {
                        ElementSection.SetY(ref front.Position, corners[index].Z, 588, 592);
                    }
                    if (horizontal > front.Weight)
                    {
                        front.Weight = horizontal;
                    }
                    if (vertical > front.Weight)
                    {
                        front.Weight = vertical;
                    }
                }
                if (corners[index].X > 0f && horizontal > right.Weight)
                {
                    right.Weight = horizontal;
                    ScaledTransform.AssignVectorAxis(ref right.Position, corners[index].X, 477, 403);
                }
                if (corners[index].X <= 0f && horizontal > left.Weight)
                {
                    left.Weight = horizontal;
                    ScaledTransform.AssignVectorAxis(ref left.Position, corners[index].X, 523, 581);
                }
                if (corners[index].Z > 0f && vertical > top.Weight)
                {
                    top.Weight = vertical;
                    ScaledTransform.AssignVectorAxis(ref top.Position, corners[index].X, 185, 247);
                }
                if (corners[index].Z <= 0f && vertical > bottom.Weight)
                {
                    bottom.Weight = vertical;
                    ScaledTransform.AssignVectorAxis(ref bottom.Position, corners[index].X, 91, 21);
                }
            }
            float width;
            float height;
            // A symmetric fit keeps the box centre. Otherwise the widths are averaged and an
            // offset is computed in camera axes, which BuildProjectionMatrix rotates back to world
            // axes.
            if (this.perspective)
            {
                if (right.Weight == left.Weight && top.Weight == bottom.Weight)
                {
                    width = (float)right.Weight;
                    height = (float)top.Weight;
                    offset.X = offset.Y = offset.Z = 0f;
                }
                else
                {
                    width = (float)(right.Weight + left.Weight) / 2f;
                    height = (float)(top.Weight + bottom.Weight) / 2f;
                    if (width > height)
                    {
                        float ratio = (float)PathGeometry.SquareRoot(top.Weight / bottom.Weight, 660, 663);
                        float topGap = (float)(halfTan * width - halfTan * top.Weight);
                        float bottomGap = (float)(halfTan * width - halfTan * bottom.Weight);
                        offset.X = (float)(halfTan * this.aspectRatio * right.Weight - halfTan * this.aspectRatio * width);
                        offset.Z = (bottomGap - topGap * ratio) / 2f;
                    }
                    else
                    {
                        float ratio = (float)Math.Sqrt(left.Weight / right.Weight);
                        float rightGap = (float)(halfTan * this.aspectRatio * height - halfTan * this.aspectRatio * right.Weight);
                        float leftGap = (float)(halfTan * this.aspectRatio * height - halfTan * this.aspectRatio * left.Weight);
                        offset.Z = (float)(halfTan * top.Weight - halfTan * height);
                        offset.X = (leftGap - rightGap * ratio) / 2f;
                    }
                }
                Matrix projection = this.BuildProjectionMatrix();
                offset = VectorExtensions.TransformPointFromMatrix(projection, offset);
            }
            else
            {
                if (this.Renderer.Width > this.Renderer.Height)
                {
                    width = (float)(behind.Position.X / CurveGeometry.TanDegrees((double)(this.fieldOfView / 2f)) / this.aspectRatio);
                    height = (float)(behind.Position.Y / CurveGeometry.TanDegrees((double)(this.fieldOfView / 2f)));
                }
                else
                {
                    width = (float)(behind.Position.X / CurveGeometry.TanDegrees((double)(this.fieldOfView / 2f)));
                    height = (float)(behind.Position.Y / CurveGeometry.TanDegrees((double)(this.fieldOfView / 2f)) / (this.Renderer.Height / (float)this.Renderer.Width));
                }
                this.orthoScale = (float)Math.Sqrt(top.Weight / bottom.Weight);
            }
            // The larger of width and height becomes the new distance.
            float newDistance;
            if (width > height)
            {
                newDistance = width;
            }
            else
            {
                newDistance = height;
            }
            this.SetTarget(center.X + offset.X, center.Y + offset.Y, center.Z + offset.Z);
            // A distance at or below ZoomMin leaves the current distance in place.
            if (newDistance > this.ZoomMin)
            {
                this.SetDistance(newDistance);
            }
            // Pushes the far plane out so the farthest front need still lies within it.
            if (newDistance + front.Weight > this.ZoomMax)
            {
                this.ZoomMax = newDistance + (float)front.Weight;
            }
            // The projection is recomputed before the eye is re-placed, so the new ZoomMax takes
            // effect.
            this.get_UnitSize();
            this.SetEyeOffset(angles);
            base.MoveCamera(min, max);
        }

        public override void ApplyBounds(Rect3D bounds)
        {
            base.ApplyBounds(bounds);
            this.RefreshView();
        }

        /// <summary>
        /// Rotates by (10,10) and then back. At rotateSpeed 0.5, yaw moves -5 and then +5 degrees
        /// and pitch +5 and then -5. Each pass still runs MoveEye, Reset and OnSizeChanged, and
        /// sets viewMode to Auto.
        /// </summary>
        private void RefreshView()
        {
            this.RotateBy(10.0, 10.0);
            this.RotateBy(-10.0, -10.0);
        }

        /// <summary>
        /// The yaw-pitch-roll rotation is built from degrees converted to radians. It goes into
        /// placement followed by the (tx,ty,tz) translation, while the middle rotation matrix stays
        /// identity. The result is pivot times rotation times placement.
        /// </summary>
        private Matrix ComposeTransform(float tx, float ty, float tz, float rx, float ry, float rz, float px, float py, float pz)
        {
            Matrix pivot = ImageAsset.GetIdentityMatrix(929, 924);
            Matrix placement = ImageAsset.GetIdentityMatrix(529, 556);
            Matrix rotation = ImageAsset.GetIdentityMatrix(385, 444);
            pivot = MeshBuilder.MultiplyMatrix(pivot, MouseLocationList.CreateTranslation(new Vector3(px, py, pz), 157, 215), 218, 158);
            placement *= Expirable.CreateYawPitchRoll((float)CurveGeometry.ToRadians((double)rx), (float)CurveGeometry.ToRadians((double)ry), (float)CurveGeometry.ToRadians((double)rz), 802, 875);
            placement *= Matrix.Translation(new Vector3(tx, ty, tz));
            return pivot * rotation * placement;
        }

        /// <summary>
        /// Same parts in a different arrangement: pivot takes (tx,ty,tz), the middle matrix holds
        /// the yaw-pitch-roll rotation, and placement takes (px,py,pz).
        /// </summary>
        private Matrix ComposeTransformReversed(float tx, float ty, float tz, float rx, float ry, float rz, float px, float py, float pz)
        {
            Matrix pivot = ImageAsset.GetIdentityMatrix(919, 938);
            Matrix placement = ImageAsset.GetIdentityMatrix(473, 484);
            Matrix rotation = ImageAsset.GetIdentityMatrix(385, 444);
            pivot = MeshBuilder.MultiplyMatrix(pivot, MouseLocationList.CreateTranslation(new Vector3(tx, ty, tz), 217, 147), 1017, 957);
            rotation *= Expirable.CreateYawPitchRoll((float)CurveGeometry.ToRadians((double)rx), (float)CurveGeometry.ToRadians((double)ry), (float)CurveGeometry.ToRadians((double)rz), 656, 729);
            placement *= Matrix.Translation(new Vector3(px, py, pz));
            return pivot * rotation * placement;
        }

        private void CacheTextureMatrix()
        {
            this.textureMatrix = this.Renderer.GetTextureMatrix();
        }

        private void CacheProjectionMatrix()
        {
            this.projectionMatrix = this.Renderer.GetProjectionMatrix();
        }

        protected override void RedrawHost()
        {
            this.Renderer.RenderFrame();
        }

        /// <summary>
        /// While the base reports a drag, a move rotates by the pixel difference from the last
        /// point; moving from (100,100) to (110,100) calls RotateBy(-10,0), raising yaw by 5
        /// degrees. While it reports tracking, a move pans by the world-space difference of the two
        /// points. With neither, the first-move flag is cleared.
        /// </summary>
        public override void UpdatePosition(Vector2 position)
        {
            if (!this.handlingMove)
            {
                this.handlingMove = true;
                if (this.IsDragging)
                {
                    if (this.dragging)
                    {
                        Vector2 last = this.lastRotatePoint;
                        this.RotateBy(last.X - position.X, last.Y - position.Y);
                        this.lastRotatePoint = position;
                    }
                    else
                    {
                        this.dragging = true;
                        this.lastRotatePoint = position;
                    }
                }
                else if (this.IsTracking)
                {
                    if (this.dragging)
                    {
                        Vector2 last = this.lastPanPoint;
                        Vector3D from = this.ProjectScreenPoint((int)last.X, (int)last.Y, 0f);
                        Vector3D to = this.ProjectScreenPoint((int)position.X, (int)position.Y, 0f);
                        // The difference between the two unprojected points is shifted onto eye
                        // and lookAt alike, so orientation and distance are unchanged.
                        to = PairedItemCollection.Subtract(to, from, 92, 4);
                        this.Pan(to);
                        this.lastPanPoint = position;
                    }
                    else
                    {
                        this.dragging = true;
                        this.lastPanPoint = position;
                    }
                }
                else
                {
                    this.dragging = false;
                }
                this.handlingMove = false;
            }
            base.UpdatePosition(position);
        }

        /// <summary>
        /// With Highlighted set, the wheel dollies by -delta × Depth × 0.001. Otherwise it zooms by
        /// -delta / distance × Depth × 0.025, so the same wheel delta moves less when the camera is
        /// far away. Both paths render a frame before the base call.
        /// </summary>
        public override void Rescale(int delta, bool flag = false)
        {
            if (base.Highlighted)
            {
                this.Dolly(-delta * this.Depth * 0.001);
            }
            else
            {
                this.Zoom(-delta / this.distance * this.Depth * 0.025, -delta / this.distance * this.Depth * 0.025);
            }
            this.Renderer.RenderFrame();
            base.Rescale(delta, false);
        }

        /// <summary>
        /// Clears the first-move flag so the next track starts by recording a point.
        /// </summary>
        protected override void OnTrackEnded()
        {
            base.OnTrackEnded();
            this.dragging = false;
        }

        /// <summary>
        /// Same reset at the end of a drag.
        /// </summary>
        protected override void OnDragEnded()
        {
            base.OnDragEnded();
            this.dragging = false;
        }

        /// <summary>
        /// Refreshes the angles from positions, then subtracts deltaX × rotateSpeed from yaw and
        /// adds deltaY × rotateSpeed to pitch. Roll is kept, and MoveEye re-places the eye around
        /// the fixed lookAt.
        /// </summary>
        private void RotateBy(double deltaX, double deltaY)
        {
            Vector3D angles = this.GetAlternateOffset();
            double yawAngle = ColorPopup.ReadZ(ref angles, 261, 362) - deltaX * this.rotateSpeed;
            double pitchAngle = NodeEventArgs.GetVectorX(ref angles, 226, 226) + deltaY * this.rotateSpeed;
            double rollAngle = TerrainView.GetVectorY(ref angles, 328, 318);
            this.MoveEye((float)pitchAngle, (float)rollAngle, (float)yawAngle);
            this.viewMode = ViewMode.Auto;
            this.Reset();
            this.OnSizeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Shifts eye and lookAt by the same vector, so the view direction and distance do not
        /// change.
        /// </summary>
        private void Pan(Vector3D offset)
        {
            this.lookAt.X -= (float)NodeEventArgs.GetVectorX(ref offset, 751, 751);
            this.lookAt.Y -= (float)TerrainView.GetVectorY(ref offset, 285, 363);
            this.lookAt.Z -= (float)ColorPopup.ReadZ(ref offset, 321, 302);
            this.eye.X -= (float)NodeEventArgs.GetVectorX(ref offset, 625, 625);
            this.eye.Y -= (float)TerrainView.GetVectorY(ref offset, 430, 472);
            this.eye.Z -= (float)offset.Z;
            this.Reset();
        }

        /// <summary>
        /// In perspective mode, distance grows by amount × distance / 2 and is clamped to [ZoomMin,
        /// ZoomMax]. At distance 9 with amount -0.333 it becomes 7.5. In orthographic mode only the
        /// sign of direction counts: negative multiplies orthoScale by 1.2, anything else by 0.8,
        /// and get_UnitSize reapplies the projection.
        /// </summary>
        private void Zoom(double direction, double amount)
        {
            if (this.perspective)
            {
                double newDistance = this.distance;
                newDistance += amount * (this.distance / 2f);
                if (newDistance < this.ZoomMin)
                {
                    newDistance = this.ZoomMin;
                }
                if (newDistance > this.ZoomMax)
                {
                    newDistance = this.ZoomMax;
                }
                this.SetDistance((float)newDistance);
            }
            else
            {
                if (direction < 0.0)
                {
                    this.orthoScale += this.orthoScale * 0.2f;
                }
                else
                {
                    this.orthoScale -= this.orthoScale * 0.2f;
                }
                this.get_UnitSize();
            }
        }

        /// <summary>
        /// Perspective only; orthographic mode ignores it. Eye and lookAt both move by one tenth of
        /// their difference, forward or back by the sign of amount. SetDistance with the unchanged
        /// distance then re-places the eye from freshly computed angles.
        /// </summary>
        private void Dolly(double amount)
        {
            if (this.perspective)
            {
                Vector3 step = PageEnumerator.DivideVector(ToolTipSlider.Subtract(this.eye, this.lookAt, 142, 176), 10f, 413, 454);
                if (amount > 0.0)
                {
                    this.eye = ColorPickerControl.AddVectors(this.eye, step, 529, 542);
                    this.lookAt = ColorPickerControl.AddVectors(this.lookAt, step, 501, 506);
                }
                else
                {
                    this.eye = ToolTipSlider.Subtract(this.eye, step, 660, 682);
                    this.lookAt -= step;
                }
                this.SetDistance(this.distance);
            }
        }

        /// <summary>
        /// Reads key/value records until one of two terminator keys appears. The first key comes
        /// from OperationList.ReadString and later ones from reader.ReadString. A key missing from
        /// the table reads no value, so the next ReadString begins right after that key. Loaded
        /// fields are taken as stored, with no recomputation from positions. The projection is
        /// refreshed only when a renderer exists, but OnSizeChanged is always raised.
        /// </summary>
        public override void LoadState(BinaryReader reader)
        {
            string key = OperationList.ReadString(reader, 405, 502);
            while (key != StringDecoder.DecodeString(1390533221) && key != StringDecoder.DecodeString2(417595754))
            {
                if (key != null)
                {
                    if (loadKeys == null)
                    {
                        loadKeys = new Dictionary<string, int>(16)
                        {
                            { StringDecoder.DecodeString(1390533505), 0 },
                            { StringDecoder.DecryptString2(920046836), 1 },
                            { StringDecoder.DecryptString3(871139963), 2 },
                            { StringDecoder.DecryptString(428062731), 3 },
                            { StringDecoder.DecodeText(1401823166), 4 },
                            { StringDecoder.DecodeString(1390533169), 5 },
                            { StringDecoder.DecryptString2(920046839), 6 },
                            { StringDecoder.DecryptString3(871139962), 7 },
                            { StringDecoder.DecryptString(428063052), 8 },
                            { StringDecoder.DecodeText(1401823167), 9 },
                            { StringDecoder.DecodeString4(978986565), 10 },
                            { StringDecoder.DecryptString3(871139961), 11 },
                            { StringDecoder.DecryptString4(1188681689), 12 },
                            { StringDecoder.DecodeString(1390533121), 13 },
                            { StringDecoder.DecodeString2(417595756), 14 },
                            { StringDecoder.DecryptString(428062948), 15 }
                        };
                    }
                    int index;
                    if (loadKeys.TryGetValue(key, out index))
                    {
                        switch (index)
                        {
                            case 0:
                                {
                                    Point3D point = BinaryExtensions.ReadPoint3D(reader);
                                    this.lookAt = new Vector3((float)ScriptPanel2.ReadPointX(ref point, 301, 264), (float)PropertyEditorWindow.ReadPointY(ref point, 330, 378), (float)PageSummaryComparer.GetZ(ref point, 13, 96));
                                    break;
                                }
                            case 1:
                                {
                                    Point3D point = BinaryExtensions.ReadPoint3D(reader);
                                    this.up = new Vector3((float)ScriptPanel2.ReadPointX(ref point, 966, 995), (float)PropertyEditorWindow.ReadPointY(ref point, 797, 813), (float)PageSummaryComparer.GetZ(ref point, 926, 1011));
                                    break;
                                }
                            case 2:
                                {
                                    Point3D point = BinaryExtensions.ReadPoint3D(reader);
                                    this.eye = new Vector3((float)ScriptPanel2.ReadPointX(ref point, 407, 434), (float)PropertyEditorWindow.ReadPointY(ref point, 573, 525), (float)PageSummaryComparer.GetZ(ref point, 441, 468));
                                    break;
                                }
                            // Cases 3 and 4 read a point and discard it, keeping the stream
                            // aligned.
                            case 3:
                                {
                                    BinaryExtensions.ReadPoint3D(reader);
                                    break;
                                }
                            case 4:
                                {
                                    BinaryExtensions.ReadPoint3D(reader);
                                    break;
                                }
                            case 5:
                                {
                                    this.distance = ProjectTreeControl.ReadFloat(reader, 81, 110);
                                    break;
                                }
                            case 6:
                                {
                                    this.ZoomMin = ProjectTreeControl.ReadFloat(reader, 769, 830);
                                    break;
                                }
                            case 7:
                                {
                                    this.ZoomMax = ProjectTreeControl.ReadFloat(reader, 912, 943);
                                    break;
                                }
                            case 8:
                                {
                                    this.pitch = ProjectTreeControl.ReadFloat(reader, 226, 221);
                                    break;
                                }
                            case 9:
                                {
                                    this.yaw = ProjectTreeControl.ReadFloat(reader, 579, 636);
                                    break;
                                }
                            case 10:
                                {
                                    this.roll = ProjectTreeControl.ReadFloat(reader, 241, 206);
                                    break;
                                }
                            case 11:
                                {
                                    this.fieldOfView = reader.ReadSingle();
                                    break;
                                }
                            case 12:
                                {
                                    this.perspective = reader.ReadBoolean();
                                    break;
                                }
                            case 13:
                                {
                                    this.viewMode = (ViewMode)reader.ReadInt32();
                                    break;
                                }
                            case 14:
                                {
                                    this.projectionDirty = reader.ReadBoolean();
                                    break;
                                }
                            case 15:
                                {
                                    this.orthoScale = reader.ReadSingle();
                                    break;
                                }
                        }
                    }
                }
                key = reader.ReadString();
            }
            if (this.Renderer != null)
            {
                this.get_UnitSize();
            }
            this.OnSizeChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Writes named records and ends with a terminator string. GetAlternateOffset runs after
        /// distance is written but before pitch and yaw. So those two records hold freshly
        /// recomputed angles, while distance keeps the value it had before the call.
        /// </summary>
        public override void SaveState(BinaryWriter writer)
        {
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString4(978986564), this.Origin);
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeText(1401823152), this.Target);
            BinaryExtensions.WriteNamedFloat(writer, StringDecoder.DecodeString3(1596659672), this.distance);
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString2(920046838), Point3DExtensions.VectorToPoint(this.GetAlternateOffset()));
            BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecryptString3(871139960), this.Eye);
            BinaryExtensions.WriteNamedFloat(writer, StringDecoder.DecodeString4(978986571), this.ZoomMin);
            BinaryExtensions.WriteNamedFloat(writer, StringDecoder.DecodeText(1401823153), this.ZoomMax);
            BinaryExtensions.WriteNamedFloat(writer, StringDecoder.DecodeString3(1596659673), this.pitch);
            BinaryExtensions.WriteNamedFloat(writer, StringDecoder.DecryptString2(920046833), this.yaw);
            BinaryExtensions.WriteNamedFloat(writer, StringDecoder.ResolveCachedString(1265196617), this.roll);
            BinaryExtensions.WriteNamedFloat(writer, StringDecoder.DecryptString(428063053), this.fieldOfView);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString2(417595400), this.perspective);
            // Uses the same key expression that LoadState maps to case 13, the view mode stored as
            // an int.
            BinaryExtensions.WriteNamedInt(writer, StringDecoder.DecodeString(1390533121), (int)this.viewMode);
            BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString4(1188681375), this.projectionDirty);
            BinaryExtensions.WriteNamedFloat(writer, StringDecoder.DecryptString3(871140136), this.orthoScale);
            ResourceDisposer.WriteString(writer, StringDecoder.DecodeString4(978986570), 103, 82);
        }
    }
}
