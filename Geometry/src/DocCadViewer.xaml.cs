/*
 * Implements an orbit camera that keeps an eye position, a look-at target, an up vector, an
 * eye-to-target distance and theta/phi/roll angles in degrees, and pushes the resulting look-at
 * and projection transforms into a host viewport. The angle readers (get_Depth, get_IsEnabled,
 * ComputeAngles) derive theta and phi from the eye-to-target vector. SetEyeOffset and
 * SetTargetOffset do the reverse, rebuilding the target or the eye at the current distance, and
 * SetDistance round-trips through both. Validate loads the view and caches it, and get_UnitWidth
 * rebuilds aspect and projection and caches that, so unprojection sees current matrices. Dragging
 * rotates, tracking pans by unprojected deltas, Rescale zooms, MoveCamera fits a bounding box, and
 * LoadState/SaveState persist the state as keyed records.
 */
using System;
using System.IO;
using System.Windows.Media.Media3D;

using SlimDX;

namespace Geometry
{
    public partial class OrbitCamera : ViewportBase
    {
        /// <summary>
        /// When true, the next Validate runs get_UnitWidth once and clears the flag; Reset sets it,
        /// and Attach and LoadState copy it.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Selects the perspective or orthographic projection in get_UnitWidth, whether Validate
        /// applies _scale, the depth formula in UnprojectToWorld, and which zoom path runs.
        /// </summary>
        private bool _perspective;
        /// <summary>
        /// Last mode chosen by SetView or Rotate; it is persisted but does not feed any matrix
        /// here.
        /// </summary>
        private CameraMode _mode;
        private Vector3 _lookat;
        private Vector3 _position;
        private Vector3 _upVector;
        private float _fieldOfView;
        private float _aspect;
        private float _left;
        private float _right;
        private float _bottom;
        private float _top;
        /// <summary>
        /// Eye-to-target length. OnTrackStarted refreshes it and uses 1 when eye and target
        /// coincide; the offset methods place one point this far from the other.
        /// </summary>
        private float _distance;
        /// <summary>
        /// Theta, roll and phi are in degrees. Theta is the elevation derived from the vertical
        /// part of the view direction, and phi is the heading around Z.
        /// </summary>
        private float _theta;
        private float _roll;
        private float _phi;
        /// <summary>
        /// Cached copies of the host transforms, read by both unproject methods; CaptureViewMatrix
        /// and CaptureProjectionMatrix keep them current.
        /// </summary>
        private Matrix _viewMatrix;
        private Matrix _projectionMatrix;

        /// <summary>
        /// Last screen points seen during a rotate drag and during a pan track, in that order; each
        /// step uses the difference from these.
        /// </summary>
        private Vector2 _pointOld;
        private Vector2 _pointNewOld;

        /// <summary>
        /// False at the start of a gesture, so the first UpdatePosition only records the point
        /// instead of moving from a stale one.
        /// </summary>
        private bool _isDragStarted;
        /// <summary>
        /// Guards UpdatePosition against re-entry while a rotate or pan is being applied.
        /// </summary>
        private bool _isUpdating;
        private float _defaultScale;
        /// <summary>
        /// Degrees of rotation per pixel of mouse movement; a 10 pixel drag turns the camera 5
        /// degrees.
        /// </summary>
        private float _rotateSpeed = 0.5f;
        /// <summary>
        /// Uniform scale applied by Validate in orthographic mode only; Reset and the projection
        /// switches set it to _defaultScale.
        /// </summary>
        private float _scale = 0.01f;

        /// <summary>
        /// Reads the look-at point as a WPF point. Writing goes through SetTargetPosition, so
        /// angles, distance and up vector are re-derived.
        /// </summary>
        public override Point3D Target
        {
            get { return new Point3D(_lookat.X, _lookat.Y, _lookat.Z); }
            set { SetTargetPosition((float)value.X, (float)value.Y, (float)value.Z); }
        }

        /// <summary>
        /// Writing only stores the eye position; distance, angles and the host view are not touched
        /// until another call re-derives them.
        /// </summary>
        public override Point3D Origin
        {
            get { return new Point3D(_position.X, _position.Y, _position.Z); }
            set { SetEye((float)value.X, (float)value.Y, (float)value.Z); }
        }

        /// <summary>
        /// Reads and writes the stored up vector.
        /// </summary>
        public override Point3D Eye
        {
            get { return new Point3D(_upVector.X, _upVector.Y, _upVector.Z); }
            set { SetUp((float)value.X, (float)value.Y, (float)value.Z); }
        }

        /// <summary>
        /// Hides the inherited float MinScale. The getter reports the perspective flag; setting
        /// true or false rebuilds the projection through get_ZoomX or get_ZoomY. Inside this class
        /// base.MinScale is still the near plane.
        /// </summary>
        public new bool MinScale
        {
            get { return this._perspective; }
            set
            {
                if (value)
                {
                    get_ZoomX();
                }
                else
                {
                    get_ZoomY();
                }
            }
        }

        /// <summary>
        /// Reset does nothing without a host, so a camera built with a null host keeps only the
        /// field initializers.
        /// </summary>
        public OrbitCamera(D3DViewportBase host) : base(host)
        {
            Reset();
        }

        /// <summary>
        /// Restores the default view and registers for host device resets. The order matters:
        /// SetEye before SetTargetPosition makes the derived distance measure from the origin
        /// (sqrt(243), about 15.59). SetDistance(9) then keeps the eye and pulls the target in to 9
        /// units along the same direction. Up, angles and scales are overwritten afterwards.
        /// get_UnitWidth runs while _scale still holds its old value, and Validate finally loads
        /// the view.
        /// </summary>
        private void Reset()
        {
            if (Host == null)
            {
                return;
            }
            SetEye(0f, 0f, 0f);
            SetTargetPosition(9f, -9f, -9f);
            SetDistance(9f);
            SetUp(0f, 0f, -1f);
            this._theta = 0f;
            this._phi = 0f;
            this._roll = 0f;
            this._fieldOfView = 45f;
            base.MinScale = 1f;
            MaxScale = 100000f;
            this._perspective = true;
            this._mode = CameraMode.Perspective;
            this._dirty = true;
            get_UnitWidth();
            this._scale = 1f;
            this._defaultScale = 1f;
            // Each Reset adds this handler, so callers that reset again must remove it first, as
            // Initialize does.
            Host.AddDeviceResetHandler(new EventHandler(OnHostChanged));
            Validate();
        }

        /// <summary>
        /// A device reset can change the host size, so aspect, frustum bounds and projection are
        /// recomputed.
        /// </summary>
        private void OnHostChanged(object sender, EventArgs e)
        {
            get_UnitWidth();
        }

        /// <summary>
        /// Removes the device-reset handler before Reset adds it again.
        /// </summary>
        public override void Initialize()
        {
            Host.RemoveDeviceResetHandler(new EventHandler(OnHostChanged));
            Reset();
        }

        /// <summary>
        /// Copies the camera state from another OrbitCamera; any other viewport type is ignored.
        /// Aspect is not copied but recomputed for this host by get_UnitWidth. _defaultScale and
        /// the gesture state stay local.
        /// </summary>
        public override void Attach(ViewportBase viewport)
        {
            OrbitCamera source = viewport as OrbitCamera;
            if (source == null)
            {
                return;
            }
            this._position = source._position;
            this._upVector = source._upVector;
            this._lookat = source._lookat;
            this._distance = source._distance;
            // The cast reads the inherited float near value, not the bool MinScale this class
            // declares.
            base.MinScale = ((ViewportBase)source).MinScale;
            MaxScale = source.MaxScale;
            this._theta = source._theta;
            this._phi = source._phi;
            this._roll = source._roll;
            this._fieldOfView = source._fieldOfView;
            this._perspective = source._perspective;
            this._mode = source._mode;
            this._dirty = source._dirty;
            this._scale = source._scale;
            get_UnitWidth();
        }

        /// <summary>
        /// Acts only when the target really changes. It then re-derives distance, theta and phi
        /// (get_Depth), rebuilds the up vector from those angles (OnDragStarted) and raises
        /// OnResetting. The host view is not reloaded here.
        /// </summary>
        public void SetTargetPosition(float x, float y, float z)
        {
            if (this._lookat.X != x || this._lookat.Y != y || this._lookat.Z != z)
            {
                this._lookat.X = x;
                this._lookat.Y = y;
                this._lookat.Z = z;
                get_Depth();
                OnDragStarted();
                OnResetting(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raw store; nothing derived from the eye is updated.
        /// </summary>
        public void SetEye(float x, float y, float z)
        {
            this._position.X = x;
            this._position.Y = y;
            this._position.Z = z;
        }

        /// <summary>
        /// Raw store of the up vector. Many methods call SetUp(0,0,1) just before rotating
        /// _upVector, so they start from +Z.
        /// </summary>
        public void SetUp(float x, float y, float z)
        {
            this._upVector.X = x;
            this._upVector.Y = y;
            this._upVector.Z = z;
        }

        /// <summary>
        /// Switches to perspective and resets _scale to _defaultScale. It loads the projection
        /// directly, then get_UnitWidth rebuilds and caches it with the new aspect, and the host is
        /// locked.
        /// </summary>
        public void get_ZoomX()
        {
            this._perspective = true;
            this._scale = this._defaultScale;
            SetPerspective(this._fieldOfView, this._aspect, base.MinScale, MaxScale);
            get_UnitWidth();
            Host.Lock();
        }

        /// <summary>
        /// Orthographic counterpart of get_ZoomX; only the flag and the projection builder differ.
        /// </summary>
        public void get_ZoomY()
        {
            this._perspective = false;
            this._scale = this._defaultScale;
            SetOrthographic(base.MinScale, MaxScale);
            get_UnitWidth();
            Host.Lock();
        }

        /// <summary>
        /// Hands the field of view, aspect and near/far values to ScriptRunner.CreateProjection and
        /// loads the result into the host.
        /// </summary>
        protected void SetPerspective(float fieldOfView, float aspect, float near, float far)
        {
            Host.LoadMatrix(ScriptRunner.CreateProjection(fieldOfView, aspect, near, far, 7, 18));
        }

        /// <summary>
        /// Builds the orthographic projection from the host pixel size. Near and far are truncated
        /// to int, so a near of 0.5 becomes 0.
        /// </summary>
        protected void SetOrthographic(float near, float far)
        {
            Host.LoadMatrix(ScriptRunner.CreateProjection(Host.Width(), Host.Height(), (int)near, (int)far, 473, 463));
        }

        /// <summary>
        /// Each of these overrides only snaps the camera to one fixed CameraMode through SetView.
        /// </summary>
        public override void OnMouseMove()
        {
            SetView(CameraMode.Left);
        }

        public override void OnMouseUp()
        {
            SetView(CameraMode.Right);
        }

        public override void OnLoaded()
        {
            SetView(CameraMode.Top);
        }

        public override void OnUnloaded()
        {
            SetView(CameraMode.Bottom);
        }

        public override void OnMouseDown()
        {
            SetView(CameraMode.Front);
        }

        public override void OnMouseWheel()
        {
            SetView(CameraMode.Back);
        }

        public void get_ZoomZ()
        {
            SetView(CameraMode.Perspective);
        }

        public override void OnRender()
        {
            SetView(CameraMode.Isometric);
        }

        /// <summary>
        /// Keeps the eye and its current distance to the target, and moves the target to that
        /// distance along the axis or diagonal the mode names. Theta and phi are not re-derived
        /// here. Example: eye at the origin, distance 9, Front puts the target at (0,-9,0).
        /// </summary>
        private void SetView(CameraMode mode)
        {
            Vector3 target = this._lookat;
            Vector3 position = this._position;
            Vector3 newTarget = this._position;
            Vector3 up;

            this._mode = mode;
            float distance = VectorExtensions.DistanceTo(target, position);
            // Perspective forces the perspective flag on, and Orthographic or Isometric force it
            // off; the axis modes keep the current projection.
            if (mode == CameraMode.Perspective)
            {
                this._perspective = true;
            }
            if (mode == CameraMode.Orthographic || mode == CameraMode.Isometric)
            {
                this._perspective = false;
            }

            switch (mode)
            {
                case CameraMode.Front:
                    newTarget.Y = newTarget.Y - distance;
                    break;
                case CameraMode.Back:
                    newTarget.Y = newTarget.Y + distance;
                    break;
                case CameraMode.Top:
                    newTarget.Z = newTarget.Z - distance;
                    break;
                case CameraMode.Bottom:
                    newTarget.Z = newTarget.Z + distance;
                    break;
                case CameraMode.Left:
                    newTarget.X = newTarget.X - distance;
                    break;
                case CameraMode.Right:
                    newTarget.X = newTarget.X + distance;
                    break;
                // Each component is offset by distance times 0.5773502. Three such components make
                // a vector of length about distance, since 3 × 0.5773502² ≈ 1. With distance 9 the
                // offset is (5.196,-5.196,-5.196).
                case CameraMode.Perspective:
                case CameraMode.Isometric:
                case CameraMode.Orthographic:
                    newTarget.X = newTarget.X + distance * 0.5773502f;
                    newTarget.Y = newTarget.Y - distance * 0.5773502f;
                    newTarget.Z = newTarget.Z - distance * 0.5773502f;
                    break;
            }

            // The default up is -Z. Top and Bottom look along Z, where that up would be parallel
            // to the view direction, so they use ±Y instead.
            up = new Vector3(0f, 0f, -1f);
            switch (mode)
            {
                case CameraMode.Top:
                    up.Z = 0f;
                    up.Y = 1f;
                    break;
                case CameraMode.Bottom:
                    up.Z = 0f;
                    up.Y = -1f;
                    break;
            }

            this._lookat = newTarget;
            this._upVector = up;
            // Validate loads and caches the new view; Lock is then called on the host, as the
            // other view changes here do.
            Validate();
            Host.Lock();
        }

        /// <summary>
        /// Returns the normalized eye-to-target direction, not the stored up vector.
        /// </summary>
        public override Vector3D UpVector
        {
            get
            {
                Vector3 direction = this._lookat - this._position;
                direction.Normalize();
                return new Vector3D(direction.X, direction.Y, direction.Z);
            }
        }

        /// <summary>
        /// Applies the camera to the host. It recomputes the projection only if it is flagged
        /// dirty. It then loads the look-at and scales uniformly in orthographic mode. Finally it
        /// stores the world transform and caches the view matrix for unprojection.
        /// </summary>
        public override void Validate()
        {
            if (this._dirty)
            {
                get_UnitWidth();
                this._dirty = false;
            }
            // With a positive roll the up vector comes from rotating +Z by phi, roll and theta. A
            // zero or negative roll uses the stored _upVector unchanged.
            if (this._roll > 0f)
            {
                Matrix rotation = new Matrix();
                rotation = Matrix.RotationYawPitchRoll(-this._phi, this._roll, this._theta);
                Vector3 up = VectorExtensions.TransformByMatrix(rotation, new Vector3(0f, 0f, 1f));
                Host.LoadLookAt(this._lookat, this._position, up);
            }
            else
            {
                Host.LoadLookAt(this._lookat, this._position, this._upVector);
            }
            if (!this._perspective)
            {
                Host.ScaleLocal(this._scale, this._scale, this._scale);
            }
            // Stores the world transform first, so CaptureViewMatrix reads back the transform that
            // was just built.
            Host.StoreWorldTransform();
            CaptureViewMatrix();
        }

        /// <summary>
        /// Recomputes the aspect ratio and the frustum bounds at the current distance, loads the
        /// projection for the current mode and caches it. Example: fov 45, distance 9 and an
        /// 800x600 host give halfSize = tan(22.5°) × 9 ≈ 3.73, left/right ±4.97 and bottom/top
        /// ±3.73.
        /// </summary>
        public void get_UnitWidth()
        {
            // A zero height would divide by zero, so the width itself stands in for the aspect.
            if (Host.Height() != 0)
            {
                this._aspect = Host.Width() / (float)Host.Height();
            }
            else
            {
                this._aspect = Host.Width();
            }

            float distance = this._distance;
            float halfSize = (float)CurveMath.Tangent(CurveMath.DegreesToRadians((double)(this._fieldOfView / 2f))) * distance;
            // The half-size applies to the shorter side, and the longer side is stretched by the
            // width/height ratio.
            if (Host.Width() > Host.Height())
            {
                this._left = -halfSize * Host.Width() / Host.Height();
                this._right = halfSize * Host.Width() / Host.Height();
                this._bottom = -halfSize;
                this._top = halfSize;
            }
            else
            {
                this._left = -halfSize;
                this._right = halfSize;
                this._bottom = -halfSize * Host.Height() / Host.Width();
                this._top = halfSize * Host.Height() / Host.Width();
            }

            // Projection is stored and cached before the world transform, so
            // CaptureProjectionMatrix sees the matrix just loaded.
            Host.PushMatrix();
            if (this._perspective)
            {
                SetPerspective(this._fieldOfView, this._aspect, base.MinScale, MaxScale);
            }
            else
            {
                SetOrthographic(base.MinScale, MaxScale);
            }
            Host.StoreProjectionTransform();
            CaptureProjectionMatrix();
            Host.PushMatrix();
            Host.StoreWorldTransform();
        }

        /// <summary>
        /// Turns a screen pixel into a world point. Depth is measured from the target plane,
        /// because the distance is added first. Perspective maps that depth through the nonlinear
        /// depth-buffer formula. Example: near 1, far 100000, depth 9 gives screen z ≈ 0.889.
        /// Orthographic maps it linearly between near and far. The result is unprojected with the
        /// cached view × projection over the full host viewport.
        /// </summary>
        public Vector3D UnprojectToWorld(int x, int y, float depth)
        {
            float screenX = x;
            float screenY = y;
            float screenZ = 0f;
            depth += this._distance;
            if (this._perspective)
            {
                screenZ = 0.5f + (MaxScale + base.MinScale - 2f * MaxScale * base.MinScale / depth) / (2f * (MaxScale - base.MinScale));
            }
            else
            {
                screenZ = (depth - base.MinScale) / (MaxScale - base.MinScale);
            }

            Matrix matrix = this._viewMatrix * this._projectionMatrix;
            Vector3 result = Vector3.Unproject(new Vector3(screenX, screenY, screenZ), 0f, 0f, Host.Width(), Host.Height(), base.MinScale, MaxScale, matrix);
            // Components with magnitude below float.Epsilon, the smallest positive float, are set
            // to 0, which turns a negative zero into 0.
            if (Math.Abs(result.X) < float.Epsilon)
            {
                result.X = 0f;
            }
            if (Math.Abs(result.Y) < float.Epsilon)
            {
                result.Y = 0f;
            }
            if (Math.Abs(result.Z) < float.Epsilon)
            {
                result.Z = 0f;
            }

            // In perspective mode the unprojected point is multiplied by the eye-to-target
            // distance before it is returned.
            if (this._perspective)
            {
                return new Vector3D(result.X, result.Y, result.Z) * this._distance;
            }
            return new Vector3D(result.X, result.Y, result.Z);
        }

        /// <summary>
        /// Like UnprojectToWorld, but depth maps linearly for both projections, the distance is not
        /// added, and the result is not scaled.
        /// </summary>
        public Vector3D UnprojectNear(int x, int y, float depth)
        {
            float screenX = x;
            float screenY = y;
            float screenZ = (depth - base.MinScale) / (MaxScale - base.MinScale);

            Matrix matrix = this._viewMatrix * this._projectionMatrix;
            Vector3 result = Vector3.Unproject(new Vector3(screenX, screenY, screenZ), 0f, 0f, Host.Width(), Host.Height(), base.MinScale, MaxScale, matrix);
            if (Math.Abs(result.X) < float.Epsilon)
            {
                result.X = 0f;
            }
            if (Math.Abs(result.Y) < float.Epsilon)
            {
                result.Y = 0f;
            }
            if (Math.Abs(result.Z) < float.Epsilon)
            {
                result.Z = 0f;
            }
            return new Vector3D(result.X, result.Y, result.Z);
        }

        /// <summary>
        /// Refreshes _distance, then derives theta and phi from the eye-to-target vector.
        /// Components below PointEpsilon count as zero. Theta is asin(-dz/distance) in degrees,
        /// mirrored to 180 minus that when up points below the XY plane. Example: eye at the origin
        /// and target (9,-9,-9) give distance 15.59 and theta = asin(9/15.59) ≈ 35.26.
        /// </summary>
        public void get_Depth()
        {
            OnTrackStarted();
            float dx = this._lookat.X - this._position.X;
            float dy = this._lookat.Y - this._position.Y;
            float dz = this._lookat.Z - this._position.Z;
            if (Math.Abs(dx) < CurveMath.PointEpsilon)
            {
                dx = 0f;
            }
            if (Math.Abs(dy) < CurveMath.PointEpsilon)
            {
                dy = 0f;
            }
            if (Math.Abs(dz) < CurveMath.PointEpsilon)
            {
                dz = 0f;
            }

            if (this._upVector.Z >= 0f)
            {
                this._theta = (float)CurveMath.ArcSineDegrees(-dz / this._distance);
            }
            else
            {
                this._theta = 180f - (float)CurveMath.ArcSineDegrees(-dz / this._distance);
            }

            // At exactly ±90 the view runs along Z, so dx and dy are zero and phi must come from
            // the up vector instead.
            if (this._theta == 90f)
            {
                this._phi = (float)CurveMath.Atan2InDegrees((double)(-this._upVector.X), (double)(-this._upVector.Y));
            }
            else if (this._theta == -90f)
            {
                this._phi = (float)CurveMath.Atan2InDegrees(this._upVector.X, this._upVector.Y);
            }
            else if (this._theta < 90f)
            {
                this._phi = (float)CurveMath.Atan2InDegrees((double)(-dx), (double)(-dy));
            }
            else
            {
                this._phi = (float)CurveMath.Atan2InDegrees((double)dx, (double)dy);
            }
        }

        /// <summary>
        /// Rebuilds the up vector by rotating +Z through the product of a Z rotation by phi and an
        /// X rotation by -theta, using the current angles. Components below PointEpsilon are then
        /// snapped to zero.
        /// </summary>
        public void OnDragStarted()
        {
            Matrix rotation = new Matrix();
            Matrix pitch = Matrix.Identity;
            Matrix yaw = Matrix.Identity;
            pitch = pitch * Matrix.RotationX((float)CurveMath.DegreesToRadians((double)(-this._theta)));
            yaw = yaw * Matrix.RotationZ((float)CurveMath.DegreesToRadians(this._phi));
            rotation = yaw * pitch;

            SetUp(0f, 0f, 1f);
            this._upVector = VectorExtensions.TransformByMatrix(rotation, this._upVector);
            if (Math.Abs(this._upVector.X) < CurveMath.PointEpsilon)
            {
                this._upVector.X = 0f;
            }
            if (Math.Abs(this._upVector.Y) < CurveMath.PointEpsilon)
            {
                this._upVector.Y = 0f;
            }
            if (Math.Abs(this._upVector.Z) < CurveMath.PointEpsilon)
            {
                this._upVector.Z = 0f;
            }
        }

        /// <summary>
        /// Changes the distance while keeping the eye in place; the target moves along the current
        /// direction.
        /// </summary>
        public void SetDistance(float distance)
        {
            SetDistanceInternal(distance, true);
        }

        /// <summary>
        /// With keepPosition, the angles are read and the target is re-placed from the eye at the
        /// new distance. Otherwise the target stays and the eye is re-placed. Either way the angles
        /// are read before _distance changes, because reading them refreshes _distance from the old
        /// points.
        /// </summary>
        public void SetDistanceInternal(float distance, bool keepPosition)
        {
            Vector3D angles = new Vector3D();
            if (keepPosition)
            {
                angles = ComputeAngles();
                this._distance = distance;
                SetEyeFromDirection(angles);
                return;
            }
            angles = get_IsEnabled();
            this._distance = distance;
            SetTargetFromDirection(angles);
        }

        /// <summary>
        /// Measures the eye-to-target length. A zero length stores 1, so later asin(-dz/distance)
        /// never divides by zero.
        /// </summary>
        public void OnTrackStarted()
        {
            float dx = this._lookat.X - this._position.X;
            float dy = this._lookat.Y - this._position.Y;
            float dz = this._lookat.Z - this._position.Z;
            float length = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (length == 0f)
            {
                this._distance = 1f;
                return;
            }
            this._distance = length;
        }

        /// <summary>
        /// Same derivation as ComputeAngles but with ZeroEpsilon as the snapping threshold. It
        /// returns (theta, roll, phi) packed into X, Y and Z, and updates _theta and _phi as a side
        /// effect.
        /// </summary>
        public Vector3D get_IsEnabled()
        {
            OnTrackStarted();
            float dx = this._lookat.X - this._position.X;
            float dy = this._lookat.Y - this._position.Y;
            float dz = this._lookat.Z - this._position.Z;
            if (Math.Abs(dx) < CurveMath.ZeroEpsilon)
            {
                dx = 0f;
            }
            if (Math.Abs(dy) < CurveMath.ZeroEpsilon)
            {
                dy = 0f;
            }
            if (Math.Abs(dz) < CurveMath.ZeroEpsilon)
            {
                dz = 0f;
            }

            if (this._upVector.Z >= 0f)
            {
                this._theta = (float)CurveMath.ArcSineDegrees(-dz / this._distance);
            }
            else
            {
                this._theta = 180f - (float)CurveMath.ArcSineDegrees(-dz / this._distance);
            }

            if (this._theta == 90f)
            {
                this._phi = (float)CurveMath.Atan2InDegrees((double)(-this._upVector.X), (double)(-this._upVector.Y));
            }
            else if (this._theta == -90f)
            {
                this._phi = (float)CurveMath.Atan2InDegrees(this._upVector.X, this._upVector.Y);
            }
            else if (this._theta < 90f)
            {
                this._phi = (float)CurveMath.Atan2InDegrees((double)(-dx), (double)(-dy));
            }
            else
            {
                this._phi = (float)CurveMath.Atan2InDegrees((double)dx, (double)dy);
            }
            return new Vector3D(this._theta, this._roll, this._phi);
        }

        /// <summary>
        /// Unpacks a (theta, roll, phi) vector as produced by get_IsEnabled.
        /// </summary>
        public void SetTargetFromDirection(Vector3D angles)
        {
            SetTargetOffset((float)angles.X, (float)angles.Y, (float)angles.Z);
        }

        /// <summary>
        /// Keeps the target and places the eye at the target plus (0, distance, 0) rotated by phi
        /// about Z and -theta about X. It also rebuilds up from +Z with the same rotation and
        /// stores roll. The snapping tests absolute eye coordinates, not the offset.
        /// </summary>
        public void SetTargetOffset(float theta, float roll, float phi)
        {
            Matrix rotation = new Matrix();
            Matrix pitch = Matrix.Identity;
            Matrix yaw = Matrix.Identity;
            Vector3 offset = new Vector3();
            pitch = pitch * Matrix.RotationX((float)CurveMath.DegreesToRadians((double)(-theta)));
            yaw = yaw * Matrix.RotationZ((float)CurveMath.DegreesToRadians((double)phi));
            rotation = yaw * pitch;

            offset.X = 0f;
            offset.Y = this._distance;
            offset.Z = 0f;
            offset = VectorExtensions.TransformByMatrix(rotation, offset);
            this._position.X = this._lookat.X + offset.X;
            this._position.Y = this._lookat.Y + offset.Y;
            this._position.Z = this._lookat.Z + offset.Z;
            if (Math.Abs(this._position.X) < CurveMath.PointEpsilon)
            {
                this._position.X = 0f;
            }
            if (Math.Abs(this._position.Y) < CurveMath.PointEpsilon)
            {
                this._position.Y = 0f;
            }
            if (Math.Abs(this._position.Z) < CurveMath.PointEpsilon)
            {
                this._position.Z = 0f;
            }

            SetUp(0f, 0f, 1f);
            this._upVector = VectorExtensions.TransformByMatrix(rotation, this._upVector);
            if (Math.Abs(this._upVector.X) < CurveMath.PointEpsilon)
            {
                this._upVector.X = 0f;
            }
            if (Math.Abs(this._upVector.Y) < CurveMath.PointEpsilon)
            {
                this._upVector.Y = 0f;
            }
            if (Math.Abs(this._upVector.Z) < CurveMath.PointEpsilon)
            {
                this._upVector.Z = 0f;
            }
            this._roll = roll;
        }

        /// <summary>
        /// Refreshes _distance and derives theta and phi as get_Depth does, then returns them as
        /// (theta, roll, phi). SaveState, MoveCamera, Rotate and SetDistance rely on this packing
        /// order.
        /// </summary>
        public Vector3D ComputeAngles()
        {
            OnTrackStarted();
            float dx = this._lookat.X - this._position.X;
            float dy = this._lookat.Y - this._position.Y;
            float dz = this._lookat.Z - this._position.Z;
            if (Math.Abs(dx) < CurveMath.PointEpsilon)
            {
                dx = 0f;
            }
            if (Math.Abs(dy) < CurveMath.PointEpsilon)
            {
                dy = 0f;
            }
            if (Math.Abs(dz) < CurveMath.PointEpsilon)
            {
                dz = 0f;
            }

            if (this._upVector.Z >= 0f)
            {
                this._theta = (float)CurveMath.ArcSineDegrees(-dz / this._distance);
            }
            else
            {
                this._theta = 180f - (float)CurveMath.ArcSineDegrees(-dz / this._distance);
            }

            if (this._theta == 90f)
            {
                this._phi = (float)CurveMath.Atan2InDegrees((double)(-this._upVector.X), (double)(-this._upVector.Y));
            }
            else if (this._theta == -90f)
            {
                this._phi = (float)CurveMath.Atan2InDegrees(this._upVector.X, this._upVector.Y);
            }
            else if (this._theta < 90f)
            {
                this._phi = (float)CurveMath.Atan2InDegrees((double)(-dx), (double)(-dy));
            }
            else
            {
                this._phi = (float)CurveMath.Atan2InDegrees((double)dx, (double)dy);
            }
            return new Vector3D(this._theta, this._roll, this._phi);
        }

        /// <summary>
        /// Unpacks a (theta, roll, phi) vector for SetEyeOffset.
        /// </summary>
        public void SetEyeFromDirection(Vector3D angles)
        {
            SetEyeOffset((float)angles.X, (float)angles.Y, (float)angles.Z);
        }

        /// <summary>
        /// Mirror of SetTargetOffset. The eye stays, and the target is placed at the eye plus (0,
        /// -distance, 0) under the same rotation. Rotate and SetDistance use it, so the target
        /// swings around a fixed eye.
        /// </summary>
        public void SetEyeOffset(float theta, float roll, float phi)
        {
            Matrix rotation = new Matrix();
            Matrix pitch = Matrix.Identity;
            Matrix yaw = Matrix.Identity;
            Vector3 offset = new Vector3();
            pitch = pitch * Matrix.RotationX((float)CurveMath.DegreesToRadians((double)(-theta)));
            yaw = yaw * Matrix.RotationZ((float)CurveMath.DegreesToRadians((double)phi));
            rotation = yaw * pitch;

            offset.X = 0f;
            offset.Y = -this._distance;
            offset.Z = 0f;
            offset = VectorExtensions.TransformByMatrix(rotation, offset);
            this._lookat.X = offset.X + this._position.X;
            this._lookat.Y = offset.Y + this._position.Y;
            this._lookat.Z = offset.Z + this._position.Z;
            if (Math.Abs(this._lookat.X) < CurveMath.PointEpsilon)
            {
                this._lookat.X = 0f;
            }
            if (Math.Abs(this._lookat.Y) < CurveMath.PointEpsilon)
            {
                this._lookat.Y = 0f;
            }
            if (Math.Abs(this._lookat.Z) < CurveMath.PointEpsilon)
            {
                this._lookat.Z = 0f;
            }

            SetUp(0f, 0f, 1f);
            this._upVector = VectorExtensions.TransformByMatrix(rotation, this._upVector);
            if (Math.Abs(this._upVector.X) < CurveMath.PointEpsilon)
            {
                this._upVector.X = 0f;
            }
            if (Math.Abs(this._upVector.Y) < CurveMath.PointEpsilon)
            {
                this._upVector.Y = 0f;
            }
            if (Math.Abs(this._upVector.Z) < CurveMath.PointEpsilon)
            {
                this._upVector.Z = 0f;
            }
            this._roll = roll;
        }

        /// <summary>
        /// Passes -theta, roll and phi as yaw, pitch and roll with every translation zero.
        /// ComposeTransform then returns only that rotation, which MoveCamera uses to bring box
        /// corners into camera-aligned axes.
        /// </summary>
        public Matrix BuildViewMatrix()
        {
            return ComposeTransform(0f, 0f, 0f, -this._theta, this._roll, this._phi, 0f, 0f, 0f);
        }

        /// <summary>
        /// Same rotation built through ComposeTransformReversed. With zero translations it equals
        /// BuildViewMatrix; MoveCamera uses it to turn the fitting offset back into world axes.
        /// </summary>
        public Matrix BuildProjectionMatrix()
        {
            return ComposeTransformReversed(0f, 0f, 0f, -this._theta, this._roll, this._phi, 0f, 0f, 0f);
        }

        /// <summary>
        /// Fits the camera to an axis-aligned box while keeping its viewing angles. The box is
        /// re-centered at the origin and its 8 corners are rotated into camera axes. For each
        /// corner the code finds the distance needed to fit it horizontally and vertically. The eye
        /// is then moved to the box center plus any off-center offset, the distance is set, and the
        /// original angles re-place the target. Far is enlarged when the fitted distance plus the
        /// deepest corner would pass it.
        /// </summary>
        public override void MoveCamera(Vector3D min, Vector3D max)
        {
            WeightedPosition positiveX = new WeightedPosition(new Vector3D(), 0d);
            WeightedPosition negativeX = new WeightedPosition(new Vector3D(), 0d);
            WeightedPosition positiveZ = new WeightedPosition(new Vector3D(), 0d);
            WeightedPosition negativeZ = new WeightedPosition(new Vector3D(), 0d);
            WeightedPosition nearest = new WeightedPosition(new Vector3D(), 0d);
            WeightedPosition farthest = new WeightedPosition(new Vector3D(), 0d);

            Vector3 center = new Vector3();
            Vector3[] corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                corners[i] = new Vector3();
            }
            Vector3 offset = new Vector3();
            float distance = 0f;
            float horizontal = 0f;
            float vertical = 0f;
            Vector3D angles = new Vector3D();
            float tangent = 0f;
            float width = 0f;
            float height = 0f;

            positiveX.Weight = 0d;
            negativeX.Weight = 0d;
            positiveZ.Weight = 0d;
            negativeZ.Weight = 0d;
            nearest.Weight = 0d;
            farthest.Weight = 0d;

            // Angles are captured before anything moves so SetEyeFromDirection can restore the
            // same viewing direction at the end.
            tangent = (float)CurveMath.Tangent((double)(this._fieldOfView / 2f));
            angles = ComputeAngles();
            float sizeX = (float)Math.Abs(max.X - min.X);
            float sizeY = (float)Math.Abs(max.Y - min.Y);
            float sizeZ = (float)Math.Abs(max.Z - min.Z);
            // Center is max minus half the size on each axis, and min/max become ± half extents.
            // Example: x from 2 to 6 gives center 4 and extents -2..2.
            center.X = (float)max.X - sizeX / 2f;
            center.Y = (float)max.Y - sizeY / 2f;
            center.Z = (float)max.Z - sizeZ / 2f;
            max.X = sizeX / 2f;
            max.Y = sizeY / 2f;
            max.Z = sizeZ / 2f;
            min.X = -sizeX / 2f;
            min.Y = -sizeY / 2f;
            min.Z = -sizeZ / 2f;

            corners[0] = VectorExtensions.ToVector3(max);
            corners[1].X = (float)max.X;
            corners[1].Y = (float)max.Y;
            corners[1].Z = (float)min.Z;
            corners[2].X = (float)max.X;
            corners[2].Y = (float)min.Y;
            corners[2].Z = (float)min.Z;
            corners[3].X = (float)max.X;
            corners[3].Y = (float)min.Y;
            corners[3].Z = (float)max.Z;
            corners[4] = VectorExtensions.ToVector3(min);
            corners[5].X = (float)min.X;
            corners[5].Y = (float)min.Y;
            corners[5].Z = (float)max.Z;
            corners[6].X = (float)min.X;
            corners[6].Y = (float)max.Y;
            corners[6].Z = (float)max.Z;
            corners[7].X = (float)min.X;
            corners[7].Y = (float)max.Y;
            corners[7].Z = (float)min.Z;

            Matrix view = BuildViewMatrix();
            for (int i = 0; i < 8; i++)
            {
                corners[i] = VectorExtensions.TransformByMatrix(view, corners[i]);
                // Horizontal and vertical are the depths at which this corner reaches the frustum
                // edge: |x|/tangent/aspect or |z|/tangent, less the corner's own Y. Example:
                // corner (1,-1,1) with tangent t and aspect a needs 1/(t·a)+1 horizontally.
                horizontal = Math.Abs(corners[i].X) / tangent / this._aspect - corners[i].Y;
                vertical = Math.Abs(corners[i].Z) / tangent - corners[i].Y;

                // Corners with negative Y fill nearest and the rest fill farthest. Weight 0 acts
                // as "unset", so the first near corner seeds the minimum. Only nearest's positions
                // and farthest's weight are read later.
                if (corners[i].Y < 0f)
                {
                    if (Math.Abs(corners[i].X) > Math.Abs(nearest.Position.X)
                        || (Math.Abs(corners[i].X) == nearest.Position.X && Math.Abs(corners[i].Y) > Math.Abs(nearest.Position.Z)))
                    {
                        nearest.Position.X = Math.Abs(corners[i].X);
                        nearest.Position.Z = Math.Abs(corners[i].Y);
                    }
                    if (Math.Abs(corners[i].Z) > Math.Abs(nearest.Position.Y) || Math.Abs(corners[i].Z) == nearest.Position.Y)
                    {
                        nearest.Position.Y = Math.Abs(corners[i].Z);
                    }
                    if (horizontal < nearest.Weight || nearest.Weight == 0d)
                    {
                        nearest.Weight = horizontal;
                    }
                    if (vertical < nearest.Weight || nearest.Weight == 0d)
                    {
                        nearest.Weight = vertical;
                    }
                }
                else
                {
                    if (Math.Abs(corners[i].X) > Math.Abs(farthest.Position.X)
                        || (Math.Abs(corners[i].X) == farthest.Position.X && Math.Abs(corners[i].Y) < Math.Abs(farthest.Position.Z)))
                    {
                        farthest.Position.X = corners[i].X;
                        farthest.Position.Z = corners[i].Y;
                    }
                    if (Math.Abs(corners[i].Z) > Math.Abs(farthest.Position.Y) || Math.Abs(corners[i].Z) == Math.Abs(farthest.Position.Y))
                    {
                        farthest.Position.Y = corners[i].Z;
                    }
                    if (horizontal > farthest.Weight)
                    {
                        farthest.Weight = horizontal;
                    }
                    if (vertical > farthest.Weight)
                    {
                        farthest.Weight = vertical;
                    }
                }

                // Keeps the largest required depth on each side of X and of Z, so uneven sides can
                // be detected and the eye shifted off center.
                if (corners[i].X > 0f)
                {
                    if (horizontal > positiveX.Weight)
                    {
                        positiveX.Weight = horizontal;
                        positiveX.Position.X = corners[i].X;
                    }
                }
                if (corners[i].X <= 0f)
                {
                    if (horizontal > negativeX.Weight)
                    {
                        negativeX.Weight = horizontal;
                        negativeX.Position.X = corners[i].X;
                    }
                }
                if (corners[i].Z > 0f)
                {
                    if (vertical > positiveZ.Weight)
                    {
                        positiveZ.Weight = vertical;
                        positiveZ.Position.X = corners[i].X;
                    }
                }
                if (corners[i].Z <= 0f)
                {
                    if (vertical > negativeZ.Weight)
                    {
                        negativeZ.Weight = vertical;
                        negativeZ.Position.X = corners[i].X;
                    }
                }
            }

            if (this._perspective)
            {
                // Equal sides need no shift, and the width and height fits are the one-sided
                // depths.
                if (positiveX.Weight == negativeX.Weight && positiveZ.Weight == negativeZ.Weight)
                {
                    width = (float)positiveX.Weight;
                    height = (float)positiveZ.Weight;
                    offset.Z = 0f;
                    offset.Y = 0f;
                    offset.X = 0f;
                }
                else
                {
                    width = (float)(positiveX.Weight + negativeX.Weight) / 2f;
                    height = (float)(positiveZ.Weight + negativeZ.Weight) / 2f;
                    // For uneven sides the wider dimension sets the shift. The shift along that
                    // axis is the tangent-scaled gap between one side and the average. The shift
                    // along the other axis balances the two sides, using the square root of their
                    // depth ratio.
                    if (width > height)
                    {
                        float ratio = (float)Math.Sqrt(positiveZ.Weight / negativeZ.Weight);
                        float front = (float)(tangent * width - tangent * positiveZ.Weight);
                        float back = (float)(tangent * width - tangent * negativeZ.Weight);
                        offset.X = (float)(tangent * this._aspect * positiveX.Weight - tangent * this._aspect * width);
                        offset.Z = (back - front * ratio) / 2f;
                    }
                    else
                    {
                        float ratio = (float)Math.Sqrt(negativeX.Weight / positiveX.Weight);
                        float left = (float)(tangent * this._aspect * height - tangent * this._aspect * positiveX.Weight);
                        float right = (float)(tangent * this._aspect * height - tangent * this._aspect * negativeX.Weight);
                        offset.Z = (float)(tangent * positiveZ.Weight - tangent * height);
                        offset.X = (right - left * ratio) / 2f;
                    }
                }
                // The offset is computed in camera axes and rotated back into world axes before it
                // is added to the center.
                Matrix projection = BuildProjectionMatrix();
                offset = VectorExtensions.TransformByMatrix(projection, offset);
            }
            else
            {
                // Orthographic fit: the nearest corner extents divided by the tangent give the
                // width and height, corrected by aspect on the longer side. _scale becomes the
                // square root of the ratio of the upper to the lower vertical depth.
                if (Host.Width() > Host.Height())
                {
                    width = (float)(nearest.Position.X / CurveMath.Tangent((double)(this._fieldOfView / 2f)) / this._aspect);
                    height = (float)(nearest.Position.Y / CurveMath.Tangent((double)(this._fieldOfView / 2f)));
                }
                else
                {
                    width = (float)(nearest.Position.X / CurveMath.Tangent((double)(this._fieldOfView / 2f)));
                    height = (float)(nearest.Position.Y / CurveMath.Tangent((double)(this._fieldOfView / 2f)) / (Host.Height() / (float)Host.Width()));
                }
                this._scale = (float)Math.Sqrt(positiveZ.Weight / negativeZ.Weight);
            }

            distance = width > height ? width : height;
            SetEye(center.X + offset.X, center.Y + offset.Y, center.Z + offset.Z);
            // A fitted distance at or below the near value leaves the distance unchanged.
            if (distance > base.MinScale)
            {
                SetDistance(distance);
            }
            if (distance + farthest.Weight > MaxScale)
            {
                MaxScale = distance + (float)farthest.Weight;
            }
            // Projection is rebuilt after the far value may have grown; the final
            // SetEyeFromDirection then puts the target back along the captured angles from the new
            // eye.
            get_UnitWidth();
            SetEyeFromDirection(angles);
            base.MoveCamera(min, max);
        }

        /// <summary>
        /// Returns translation(offset) × rotation × translation(x,y,z), with yaw, pitch and roll
        /// converted from degrees. The identity factor does not change the product.
        /// </summary>
        private Matrix ComposeTransform(float x, float y, float z, float yaw, float pitch, float roll, float offsetX, float offsetY, float offsetZ)
        {
            Matrix offset = Matrix.Identity;
            Matrix rotation = Matrix.Identity;
            Matrix identity = Matrix.Identity;
            Matrix result = Matrix.Identity;
            offset = offset * Matrix.Translation(new Vector3(offsetX, offsetY, offsetZ));
            rotation *= Matrix.RotationYawPitchRoll((float)CurveMath.DegreesToRadians((double)yaw), (float)CurveMath.DegreesToRadians((double)pitch), (float)CurveMath.DegreesToRadians((double)roll));
            rotation *= Matrix.Translation(new Vector3(x, y, z));
            result = offset * identity * rotation;
            return result;
        }

        /// <summary>
        /// Returns translation(x,y,z) × rotation × translation(offset): the same factors as
        /// ComposeTransform with the translations swapped.
        /// </summary>
        private Matrix ComposeTransformReversed(float x, float y, float z, float yaw, float pitch, float roll, float offsetX, float offsetY, float offsetZ)
        {
            Matrix translation = Matrix.Identity;
            Matrix offset = Matrix.Identity;
            Matrix rotation = Matrix.Identity;
            Matrix result = Matrix.Identity;
            translation = translation * Matrix.Translation(new Vector3(x, y, z));
            rotation *= Matrix.RotationYawPitchRoll((float)CurveMath.DegreesToRadians((double)yaw), (float)CurveMath.DegreesToRadians((double)pitch), (float)CurveMath.DegreesToRadians((double)roll));
            offset *= Matrix.Translation(new Vector3(offsetX, offsetY, offsetZ));
            result = translation * rotation * offset;
            return result;
        }

        /// <summary>
        /// Reads the host's stored projection back into the cache used for unprojection;
        /// get_UnitWidth calls it right after storing.
        /// </summary>
        private void CaptureProjectionMatrix()
        {
            this._projectionMatrix = Host.ProjectionTransform();
        }

        /// <summary>
        /// Reads the host's ProjectionMatrix() into _viewMatrix; Validate calls it right after
        /// storing the world transform.
        /// </summary>
        private void CaptureViewMatrix()
        {
            this._viewMatrix = Host.ProjectionMatrix();
        }

        /// <summary>
        /// Turns pointer movement into camera motion. While dragging, the pixel delta from the last
        /// point rotates the camera. While tracking, the two points are unprojected at the target
        /// plane and their world difference pans. The first call of each gesture only records the
        /// point. With neither active the gesture flag resets. The base handler runs on every call,
        /// even when re-entry is blocked.
        /// </summary>
        public override void UpdatePosition(Vector2 point)
        {
            if (!this._isUpdating)
            {
                this._isUpdating = true;
                if (IsDragging)
                {
                    if (this._isDragStarted)
                    {
                        Vector2 start = this._pointOld;
                        // Delta is old minus new. Moving 10 pixels right gives deltaX = -10, so
                        // phi grows by 5 at a speed of 0.5.
                        Rotate(start.X - point.X, start.Y - point.Y);
                        this._pointOld = point;
                    }
                    else
                    {
                        this._isDragStarted = true;
                        this._pointOld = point;
                    }
                }
                else if (IsTracking)
                {
                    if (this._isDragStarted)
                    {
                        Vector2 start = this._pointNewOld;
                        Vector3D from = UnprojectToWorld((int)start.X, (int)start.Y, 0f);
                        Vector3D to = UnprojectToWorld((int)point.X, (int)point.Y, 0f);
                        // The world difference between the two unprojected points is subtracted
                        // from eye and target in Pan.
                        to = to - from;
                        Pan(to);
                        this._pointNewOld = point;
                    }
                    else
                    {
                        this._isDragStarted = true;
                        this._pointNewOld = point;
                    }
                }
                else
                {
                    this._isDragStarted = false;
                }
                this._isUpdating = false;
            }
            base.UpdatePosition(point);
        }

        /// <summary>
        /// Zooms by a wheel delta scaled by Depth. When base.IsEnabled is false it zooms by scale,
        /// using -delta/distance × Depth × 0.025: delta 120, distance 9 and Depth 1 give about
        /// -0.333. Otherwise it steps along the view by -delta × Depth × 0.001. The host is locked,
        /// and the base runs with notify false.
        /// </summary>
        public override void Rescale(int delta, bool notify = false)
        {
            if (!base.IsEnabled)
            {
                ZoomByScale(-delta / this._distance * Depth * 0.025, -delta / this._distance * Depth * 0.025);
            }
            else
            {
                ZoomByStep(-delta * Depth * 0.001);
            }
            Host.Lock();
            base.Rescale(delta, false);
        }

        /// <summary>
        /// Clearing the flag makes the next pan or drag start by recording its point rather than
        /// jumping from the last gesture's point.
        /// </summary>
        protected override void OnTrackEnded()
        {
            base.OnTrackEnded();
            this._isDragStarted = false;
        }

        protected override void OnDragEnded()
        {
            base.OnDragEnded();
            this._isDragStarted = false;
        }

        /// <summary>
        /// Reads the current angles and turns them by the scaled pixel deltas: horizontal movement
        /// changes phi and vertical movement changes theta. SetEyeOffset then keeps the eye and
        /// swings the target at the same distance. The mode becomes Perspective, the view is
        /// reloaded and OnResetting is raised.
        /// </summary>
        private void Rotate(double deltaX, double deltaY)
        {
            double theta = 0d;
            double roll = 0d;
            double phi = 0d;
            Vector3D angles = ComputeAngles();
            phi = angles.Z - deltaX * this._rotateSpeed;
            theta = angles.X + deltaY * this._rotateSpeed;
            roll = angles.Y;
            SetEyeOffset((float)theta, (float)roll, (float)phi);
            this._mode = CameraMode.Perspective;
            Validate();
            OnResetting(EventArgs.Empty);
        }

        /// <summary>
        /// Moves eye and target by the same amount, so direction, distance and angles are
        /// unchanged; Validate reloads the view.
        /// </summary>
        private void Pan(Vector3D offset)
        {
            this._position.X = this._position.X - (float)offset.X;
            this._position.Y = this._position.Y - (float)offset.Y;
            this._position.Z = this._position.Z - (float)offset.Z;
            this._lookat.X = this._lookat.X - (float)offset.X;
            this._lookat.Y = this._lookat.Y - (float)offset.Y;
            this._lookat.Z = this._lookat.Z - (float)offset.Z;
            Validate();
        }

        /// <summary>
        /// Perspective zoom changes the distance by deltaY times half of itself, clamped to the
        /// near/far range. Example: 9 with deltaY -0.333 becomes 7.5. Orthographic zoom changes
        /// _scale by 20%, up for a negative deltaX and down otherwise, including zero. The new
        /// scale is applied the next time Validate runs.
        /// </summary>
        private void ZoomByScale(double deltaX, double deltaY)
        {
            double distance = 0d;
            if (this._perspective)
            {
                distance = this._distance;
                distance += deltaY * (this._distance / 2f);
                if (distance < base.MinScale)
                {
                    distance = base.MinScale;
                }
                if (distance > MaxScale)
                {
                    distance = MaxScale;
                }
                SetDistance((float)distance);
                return;
            }

            if (deltaX < 0d)
            {
                this._scale += this._scale * 0.2f;
            }
            else
            {
                this._scale -= this._scale * 0.2f;
            }
            get_UnitWidth();
        }

        /// <summary>
        /// Moves eye and target together by one tenth of the eye-to-target vector, forward for a
        /// positive delta. The distance is unchanged, and SetDistance re-places the target from the
        /// current angles. Orthographic mode ignores the call.
        /// </summary>
        private void ZoomByStep(double delta)
        {
            if (!this._perspective)
            {
                return;
            }
            Vector3 step = (this._lookat - this._position) / 10f;
            if (delta > 0d)
            {
                this._lookat = this._lookat + step;
                this._position = this._position + step;
            }
            else
            {
                this._lookat = this._lookat - step;
                this._position -= step;
            }
            SetDistance(this._distance);
        }

        /// <summary>
        /// Reads key strings, each followed by a value of the type its branch expects, until one of
        /// two terminator keys appears. Two point-valued keys are read and discarded. A key that
        /// matches no branch has no value read, so the next ReadString starts right after it.
        /// Angles are taken as stored, not re-derived. The projection is rebuilt only when a host
        /// exists, and OnResetting is always raised.
        /// </summary>
        public override void LoadState(BinaryReader reader)
        {
            string key = reader.ReadString();
            while (key != StringDecoder.ResolveString2(2082973699) && key != StringDecoder.ResolveString3(1195819925))
            {
                if (key == StringDecoder.ResolveString2(2082974203))
                {
                    Point3D position = PointSerializer.ReadPointValue(reader);
                    this._position = new Vector3((float)position.X, (float)position.Y, (float)position.Z);
                }
                else if (key == StringDecoder.ResolveString(1296867160))
                {
                    Point3D up = PointSerializer.ReadPointValue(reader);
                    this._upVector = new Vector3((float)up.X, (float)up.Y, (float)up.Z);
                }
                else if (key == StringDecoder.DecodeString(1266591603))
                {
                    Point3D target = PointSerializer.ReadPointValue(reader);
                    this._lookat = new Vector3((float)target.X, (float)target.Y, (float)target.Z);
                }
                else if (key == StringDecoder.Decode(1825513864))
                {
                    PointSerializer.ReadPointValue(reader);
                }
                else if (key == StringDecoder.DecryptString(65597085))
                {
                    PointSerializer.ReadPointValue(reader);
                }
                else if (key == StringDecoder.ResolveString2(2082974202))
                {
                    this._distance = reader.ReadSingle();
                }
                else if (key == StringDecoder.ResolveString(1296867167))
                {
                    base.MinScale = reader.ReadSingle();
                }
                else if (key == StringDecoder.DecodeString(1266591602))
                {
                    MaxScale = reader.ReadSingle();
                }
                else if (key == StringDecoder.Decode(1825513863))
                {
                    this._theta = reader.ReadSingle();
                }
                else if (key == StringDecoder.DecryptString(65597082))
                {
                    this._phi = reader.ReadSingle();
                }
                else if (key == StringDecoder.DecodeString5(1122166436))
                {
                    this._roll = reader.ReadSingle();
                }
                else if (key == StringDecoder.DecodeString(1266591601))
                {
                    this._fieldOfView = reader.ReadSingle();
                }
                else if (key == StringDecoder.DecodeString3(1419167716))
                {
                    this._perspective = reader.ReadBoolean();
                }
                else if (key == StringDecoder.ResolveString2(2082974201))
                {
                    this._mode = (CameraMode)reader.ReadInt32();
                }
                else if (key == StringDecoder.ResolveString3(1195819922))
                {
                    this._dirty = reader.ReadBoolean();
                }
                else if (key == StringDecoder.Decode(1825513862))
                {
                    this._scale = reader.ReadSingle();
                }
                key = reader.ReadString();
            }

            if (Host != null)
            {
                get_UnitWidth();
            }
            OnResetting(EventArgs.Empty);
        }

        /// <summary>
        /// Writes the state as named records in a fixed order, then a closing key string.
        /// ComputeAngles runs before theta and phi are written, so those are freshly derived. It
        /// also refreshes _distance, but only after the distance record has already been written.
        /// </summary>
        public override void SaveState(BinaryWriter writer)
        {
            PointSerializer.WriteNamedPoint3D(writer, StringDecoder.DecodeString5(1122166491), this.Origin);
            PointSerializer.WriteNamedPoint3D(writer, StringDecoder.DecryptString(65597083), this.Target);
            PointSerializer.WriteNamedFloat(writer, StringDecoder.DecodeString4(877434167), this._distance);
            PointSerializer.WriteNamedPoint3D(writer, StringDecoder.ResolveString(1296867166), PointMath.AsPoint3D(ComputeAngles()));
            PointSerializer.WriteNamedPoint3D(writer, StringDecoder.DecodeString(1266591600), this.Eye);
            PointSerializer.WriteNamedFloat(writer, StringDecoder.DecodeString5(1122166437), base.MinScale);
            PointSerializer.WriteNamedFloat(writer, StringDecoder.DecryptString(65597080), MaxScale);
            PointSerializer.WriteNamedFloat(writer, StringDecoder.DecodeString4(877434166), this._theta);
            PointSerializer.WriteNamedFloat(writer, StringDecoder.ResolveString(1296867165), this._phi);
            PointSerializer.WriteNamedFloat(writer, StringDecoder.DecodeString2(673209609), this._roll);
            PointSerializer.WriteNamedFloat(writer, StringDecoder.Decode(1825513861), this._fieldOfView);
            PointSerializer.WriteNamedBool(writer, StringDecoder.ResolveString3(1195819924), this._perspective);
            PointSerializer.WriteNamedInt(writer, StringDecoder.ResolveString2(2082974201), (int)this._mode);
            PointSerializer.WriteNamedBool(writer, StringDecoder.DecodeString3(1419167719), this._dirty);
            PointSerializer.WriteNamedFloat(writer, StringDecoder.DecodeString(1266591615), this._scale);
            writer.Write(StringDecoder.DecodeString5(1122166438));
        }
    }
}
