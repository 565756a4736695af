/*
 * Drives a 3D camera for a host render surface: it holds the eye, target and up vectors, the
 * spherical angles (elevation, roll, azimuth) and distance that describe them, and pushes view and
 * projection matrices to the host. Orbiting, panning, wheel zoom and dolly come in through the
 * mouse overrides. Each of these edits either the positions or the angles, and then re-derives the
 * other. Reset sends the view to the host, and get_UnitScale rebuilds the perspective or
 * orthographic projection; both cache the host's matrices so screen points can be unprojected.
 * Camera state can also be fitted to a bounding box, copied from another instance and
 * round-tripped through keyed binary state.
 */
using System;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;
using SlimDX;
using PririTra.Script;
namespace Geometry
{
	public class ViewManipulator : ViewBase
	{
		/// <summary>
		/// Set when the projection must be rebuilt; Reset consumes it by calling get_UnitScale once
		/// and clearing it.
		/// </summary>
		private bool projectionDirty;
		/// <summary>
		/// True for perspective projection, false for orthographic; chooses the projection path,
		/// the depth mapping in ProjectScreenPoint and whether ortho scaling is applied.
		/// </summary>
		private bool isPerspective;
		private ToolMode viewMode;
		/// <summary>
		/// Camera position, look-at point and up vector in world space; distance is kept equal to
		/// the eye-to-target length by OnEnabled.
		/// </summary>
		private Vector3 eyePosition;
		private Vector3 targetPosition;
		private Vector3 upVector;
		private float fieldOfView;
		private float aspectRatio;
		private float frustumLeft;
		private float frustumRight;
		private float frustumBottom;
		private float frustumTop;
		/// <summary>
		/// Eye-to-target length; OnEnabled forces it to 1 when eye and target coincide, so the
		/// divisions by it in the angle code never divide by zero.
		/// </summary>
		private float distance;
		/// <summary>
		/// Camera angles in degrees (they pass through ToRadians before building matrices);
		/// elevation comes from the vertical component of the eye offset and azimuth from the
		/// horizontal one.
		/// </summary>
		private float elevation;
		private float roll;
		private float azimuth;
		/// <summary>
		/// Copies of the host's view and projection matrices, refreshed by CacheViewMatrix and
		/// CacheProjectionMatrix and combined when unprojecting screen points.
		/// </summary>
		private Matrix viewMatrix;
		private Matrix projectionMatrix;
		/// <summary>
		/// Last mouse positions seen while orbiting and while panning; each move uses the
		/// difference from the stored point and then replaces it.
		/// </summary>
		private Vector2 lastOrbitPoint;
		private Vector2 lastPanPoint;
		/// <summary>
		/// False until the first move of a drag is seen; that move only records the anchor point,
		/// so the camera does not jump.
		/// </summary>
		private bool isTracking;
		/// <summary>
		/// Guards SetPosition(Vector2) against re-entry while an orbit or pan is being applied.
		/// </summary>
		private bool isHandlingMove;
		/// <summary>
		/// Scale that orthoScale returns to whenever the projection type is switched.
		/// </summary>
		private float defaultScale;
		private bool animateTransitions;
		private float[,] frustumPlanes = new float[6, 4];
		/// <summary>
		/// Degrees of rotation per pixel of mouse movement during Orbit; at 0.5, a 10 pixel drag
		/// turns the camera 5 degrees.
		/// </summary>
		private float rotationSpeed = 0.5f;
		/// <summary>
		/// Uniform scale sent to the host in orthographic mode; ZoomBy grows or shrinks it by 20%
		/// per wheel step.
		/// </summary>
		private float orthoScale = 0.01f;
		public ViewManipulator(D3DFontHost host) : base(host)
		{
			// InitializeView reads the host field and does nothing when it is null.
			this.InitializeView();
			this.animateTransitions = false;
		}
		public override Point3D Target3D
		{
			get
			{
				// Exposes the eye position as a WPF point.
				return new Point3D((double)this.eyePosition.X, (double)this.eyePosition.Y, (double)this.eyePosition.Z);
			}
			set
			{
				this.SetPosition((float)CurvePath.ExtractX(ref value, 896, 997), (float)ImageLibrary.GetY(ref value, 844, 795), (float)value.Z);
			}
		}

		public override Point3D Origin3D
		{
			get
			{
				// Exposes the target position as a WPF point.
				return new Point3D((double)this.targetPosition.X, (double)this.targetPosition.Y, (double)this.targetPosition.Z);
			}
			set
			{
				this.SetPosition((float)CurvePath.ExtractX(ref value, 25, 124), (float)ImageLibrary.GetY(ref value, 109, 58), (float)value.Z);
			}
		}

		public override Point3D Anchor3D
		{
			get
			{
				// Exposes the up vector as a WPF point.
				return new Point3D((double)this.upVector.X, (double)this.upVector.Y, (double)this.upVector.Z);
			}
			set
			{
				this.SetPosition((float)CurvePath.ExtractX(ref value, 653, 744), (float)ImageLibrary.GetY(ref value, 623, 568), (float)value.Z);
			}
		}

		public bool get_MinZoom()
		{
			// Reports the isPerspective flag.
			return this.isPerspective;
		}
		/// <summary>
		/// True switches to perspective through get_MinimumScale, false switches to orthographic
		/// through get_MaximumScale; both refresh the host.
		/// </summary>
		public void SetActive(bool perspective)
		{
			if (perspective)
			{
				this.get_MinimumScale();
				return;
			}
			this.get_MaximumScale();
		}
		/// <summary>
		/// Puts the camera back to its default state and subscribes to host resizes; does nothing
		/// without a host.
		/// </summary>
		private void InitializeView()
		{
			if (this.host != null)
			{
				// SetPosition runs get_Zoom, so the target must be placed first. SetDistance then
				// slides the eye along the same direction until it is 9 units from the origin.
				this.SetTargetPosition2(0f, 0f, 0f);
				this.SetPosition(9f, -9f, -9f);
				this.SetDistance(9f);
				// Sets the up vector that SetDistance just derived to (0,0,-1); the angle fields
				// are also zeroed after the eye has already been placed.
				this.SetOffsetPosition(0f, 0f, -1f);
				this.elevation = 0f;
				this.azimuth = 0f;
				this.roll = 0f;
				this.fieldOfView = 45f;
				this.minZoom = 1f;
				this.maxZoom = 100000f;
				this.isPerspective = true;
				this.viewMode = ToolMode.Free;
				this.projectionDirty = true;
				// Builds the initial projection from the host size before Reset sends the view.
				this.get_UnitScale();
				this.orthoScale = 1f;
				this.defaultScale = 1f;
				this.host.AddResized(new EventHandler(this.OnHostResized));
				this.Reset();
			}
		}
		/// <summary>
		/// Recomputes the aspect ratio and projection each time the host is resized.
		/// </summary>
		private void OnHostResized(object sender, EventArgs e)
		{
			this.get_UnitScale();
		}
		public override void Initialize()
		{
			// Pairs with the AddResized in InitializeView, so that re-initialising does not leave
			// a second resize subscription.
			this.host.RemoveResized(new EventHandler(this.OnHostResized));
			this.InitializeView();
		}
		/// <summary>
		/// Copies camera state from another ViewManipulator and ignores any other view type. The
		/// aspect ratio, default scale and cached matrices are not copied; get_UnitScale rebuilds
		/// the projection from this instance's own host.
		/// </summary>
		public override void Synchronize(ViewBase other)
		{
			if (!(other is ViewManipulator))
			{
				return;
			}
			ViewManipulator source = (ViewManipulator)other;
			this.targetPosition = source.targetPosition;
			this.upVector = source.upVector;
			this.eyePosition = source.eyePosition;
			this.distance = source.distance;
			this.minZoom = source.minZoom;
			this.maxZoom = source.maxZoom;
			this.elevation = source.elevation;
			this.azimuth = source.azimuth;
			this.roll = source.roll;
			this.fieldOfView = source.fieldOfView;
			this.isPerspective = source.isPerspective;
			this.viewMode = source.viewMode;
			this.projectionDirty = source.projectionDirty;
			this.orthoScale = source.orthoScale;
			this.get_UnitScale();
		}
		/// <summary>
		/// Moves the eye and re-derives everything that depends on it. An unchanged position
		/// returns early, so no layout event is raised.
		/// </summary>
		public void SetPosition(float x, float y, float z)
		{
			if (this.eyePosition.X == x && this.eyePosition.Y == y && this.eyePosition.Z == z)
			{
				return;
			}
			this.eyePosition.X = x;
			this.eyePosition.Y = y;
			this.eyePosition.Z = z;
			// Order matters here: get_Zoom first recomputes distance, elevation and azimuth from
			// the new offset, and OnCaptureStarted then rebuilds the up vector from those angles.
			this.get_Zoom();
			this.OnCaptureStarted();
			this.OnLayoutChanged(EventArgs.Empty);
		}
		/// <summary>
		/// Sets the target only, with no angle update or notification; callers re-derive what they
		/// need.
		/// </summary>
		public void SetTargetPosition2(float x, float y, float z)
		{
			this.targetPosition.X = x;
			this.targetPosition.Y = y;
			this.targetPosition.Z = z;
		}
		public void SetOffsetPosition(float x, float y, float z)
		{
			this.upVector.X = x;
			this.upVector.Y = y;
			this.upVector.Z = z;
		}
		/// <summary>
		/// Switches to perspective: resets the ortho scale, sets the perspective projection,
		/// rebuilds it through get_UnitScale and redraws.
		/// </summary>
		public void get_MinimumScale()
		{
			this.isPerspective = true;
			this.orthoScale = this.defaultScale;
			this.ApplyProjection(this.fieldOfView, this.aspectRatio, this.minZoom, this.maxZoom);
			this.get_UnitScale();
			this.host.Refresh();
		}
		/// <summary>
		/// Switches to orthographic, following the same steps as get_MinimumScale but with the
		/// orthographic projection.
		/// </summary>
		public void get_MaximumScale()
		{
			this.isPerspective = false;
			this.orthoScale = this.defaultScale;
			this.ApplyViewport(this.minZoom, this.maxZoom);
			this.get_UnitScale();
			this.host.Refresh();
		}
		protected void ApplyProjection(float fov, float aspect, float near, float far)
		{
			this.host.SetProjection(Edge.CreatePerspective(fov, aspect, near, far, 798, 772));
		}
		protected void ApplyViewport(float near, float far)
		{
			// Near and far are truncated to int here, so a minZoom of 1.5 is passed as 1.
			this.host.SetProjection(DataBuffer.CreateOrthoMatrix(this.host.GetWidth(), this.host.GetHeight(), (int)near, (int)far, 637, 590));
		}
		/// <summary>
		/// These overrides, and get_ScaleFactor below, each snap the camera to one fixed ToolMode
		/// through ApplyViewMode.
		/// </summary>
		public override void OnMouseEnter()
		{
			this.ApplyViewMode(ToolMode.Left);
		}
		public override void OnMouseLeave()
		{
			this.ApplyViewMode(ToolMode.Right);
		}
		public override void OnLostFocus()
		{
			this.ApplyViewMode(ToolMode.Bottom);
		}
		public override void OnGotFocus()
		{
			this.ApplyViewMode(ToolMode.Top);
		}
		public override void OnMouseMove()
		{
			this.ApplyViewMode(ToolMode.Front);
		}
		public override void OnMouseWheel()
		{
			this.ApplyViewMode(ToolMode.Back);
		}
		public void get_ScaleFactor()
		{
			this.ApplyViewMode(ToolMode.Free);
		}
		public override void OnRendered()
		{
			this.ApplyViewMode(ToolMode.Isometric);
		}
		/// <summary>
		/// Places the eye at the current eye-to-target distance along the axis chosen by the mode,
		/// sets a matching up vector and redraws. Free forces perspective, while Parallel and
		/// Isometric force orthographic; other modes keep the current projection.
		/// </summary>
		private void ApplyViewMode(ToolMode mode)
		{
			Vector3 eye = this.eyePosition;
			Vector3 target = this.targetPosition;
			Vector3 newEye = this.targetPosition;
			this.viewMode = mode;
			// The new eye keeps this distance, so switching views never zooms.
			float length = Vector3Extensions.DistanceTo(eye, target);
			if (mode == ToolMode.Free)
			{
				this.isPerspective = true;
			}
			if (mode == ToolMode.Parallel || mode == ToolMode.Isometric)
			{
				this.isPerspective = false;
			}
			switch (mode)
			{
			case ToolMode.Front:
				newEye.Y = newEye.Y - length;
				break;
			case ToolMode.Back:
				newEye.Y = newEye.Y + length;
				break;
			case ToolMode.Bottom:
				newEye.Z -= length;
				break;
			case ToolMode.Top:
				newEye.Z += length;
				break;
			case ToolMode.Left:
				newEye.X = newEye.X - length;
				break;
			case ToolMode.Right:
				newEye.X = newEye.X + length;
				break;
			case ToolMode.Free:
			case ToolMode.Isometric:
			case ToolMode.Parallel:
				// Each axis gets length × 0.5773502, and 3 × 0.5773502² ≈ 1, so the diagonal
				// offset has the same length as the axis-aligned ones. With a distance of 9 and
				// the target at the origin, the eye goes to about (5.2, -5.2, -5.2).
				newEye.X += length * 0.5773502f;
				newEye.Y -= length * 0.5773502f;
				newEye.Z -= length * 0.5773502f;
				break;
			}
			double steps = 15.0;
			// The default up is -Z. Views along Z (Top, Bottom) would then have up parallel to the
			// view direction, so they use ±Y instead.
			Vector3 newUp;
			newUp.X = 0f;
			newUp.Y = 0f;
			newUp.Z = -1f;
			if (mode == ToolMode.Bottom)
			{
				newUp.Z = 0f;
				newUp.Y = 1f;
			}
			else if (mode == ToolMode.Top)
			{
				newUp.Z = 0f;
				newUp.Y = -1f;
			}
			// When animation is on, the change in eye and up is split into 15 equal steps, and a
			// frame is redrawn after each; the final assignments below then land exactly on the
			// target values.
			if (this.animateTransitions)
			{
				Vector3 eyeStep = VectorOps.Divide(ConfigLoader.Subtract(this.eyePosition, newEye, 24, 56), (float)steps, 476, 394);
				Vector3 upStep = VectorOps.Divide(ConfigLoader.Subtract(this.upVector, newUp, 30, 62), (float)steps, 82, 4);
				double step = 0.0;
				while (step < steps)
				{
					this.eyePosition = Polygon3D.Add(this.eyePosition, eyeStep, 234, 181);
					this.upVector = Polygon3D.Add(this.upVector, upStep, 737, 702);
					ThreadHelper.Wait(10000);
					this.Reset();
					this.host.Refresh();
					step += 1.0;
				}
			}
			this.eyePosition = newEye;
			this.upVector = newUp;
			this.Reset();
			this.host.Refresh();
		}
		public override Vector3D UpVector3D
		{
			get
			{
				// Returns the normalised direction between the eye and the target.
				Vector3 direction = ConfigLoader.Subtract(this.eyePosition, this.targetPosition, 795, 827);
				ScriptDocument2.NormalizeVector(ref direction, 824, 857);
				return new Vector3D((double)direction.X, (double)direction.Y, (double)direction.Z);
			}
		}
		/// <summary>
		/// Sends the current view to the host. If the projection is dirty it rebuilds it first;
		/// afterwards it caches the resulting view matrix for unprojection.
		/// </summary>
		public override void Reset()
		{
			if (this.projectionDirty)
			{
				this.get_UnitScale();
				this.projectionDirty = false;
			}
			// A positive roll replaces the stored up vector with +Z rotated by the current
			// azimuth, roll and elevation, so roll takes effect without editing upVector.
			if (this.roll > 0f)
			{
				Matrix rotation = default(Matrix);
				rotation = RenderStateEntry.BuildRotationMatrix(-this.azimuth, this.roll, this.elevation, 925, 932);
				Vector3 up = Vector3Extensions.TransformVector(rotation, new Vector3(0f, 0f, 1f));
				this.host.SetView(this.eyePosition, this.targetPosition, up);
			}
			else
			{
				this.host.SetView(this.eyePosition, this.targetPosition, this.upVector);
			}
			// Only orthographic mode uses the uniform scale; perspective zoom comes from the eye
			// distance instead.
			if (!this.isPerspective)
			{
				this.host.SetScale((double)this.orthoScale, (double)this.orthoScale, (double)this.orthoScale);
			}
			this.host.ApplyView();
			this.CacheViewMatrix();
		}
		/// <summary>
		/// Recomputes the aspect ratio and frustum extents from the host size and distance,
		/// rebuilds the active projection, and caches the projection matrix.
		/// </summary>
		public void get_UnitScale()
		{
			// A zero height falls back to using the width as the ratio; otherwise 800 × 600 gives
			// 1.333.
			if (this.host.GetHeight() == 0)
			{
				this.aspectRatio = (float)this.host.GetWidth();
			}
			else
			{
				this.aspectRatio = (float)this.host.GetWidth() / (float)this.host.GetHeight();
			}
			float range = this.distance;
			// Half the visible height at the target plane. With a 45 degree field of view and a
			// distance of 9, tan(22.5°) × 9 ≈ 3.73.
			float halfSize = (float)Tolerances.Tan(Tolerances.ToRadians((double)(this.fieldOfView / 2f))) * range;
			// The shorter screen side gets ±halfSize and the longer side is stretched by the
			// aspect; at 800 × 600 the horizontal bounds are ±4.97 and the vertical bounds ±3.73.
			if (this.host.GetWidth() > this.host.GetHeight())
			{
				this.frustumLeft = -halfSize * (float)this.host.GetWidth() / (float)this.host.GetHeight();
				this.frustumRight = halfSize * (float)this.host.GetWidth() / (float)this.host.GetHeight();
				this.frustumBottom = -halfSize;
				this.frustumTop = halfSize;
			}
			else
			{
				this.frustumLeft = -halfSize;
				this.frustumRight = halfSize;
				this.frustumBottom = -halfSize * (float)this.host.GetHeight() / (float)this.host.GetWidth();
				this.frustumTop = halfSize * (float)this.host.GetHeight() / (float)this.host.GetWidth();
			}
			this.host.UpdateViewport();
			if (this.isPerspective)
			{
				this.ApplyProjection(this.fieldOfView, this.aspectRatio, this.minZoom, this.maxZoom);
			}
			else
			{
				this.ApplyViewport(this.minZoom, this.maxZoom);
			}
			this.host.CommitProjection();
			this.CacheProjectionMatrix();
			this.host.UpdateViewport();
			this.host.ApplyView();
		}
		/// <summary>
		/// Turns a pixel into a world-space point. Depth is measured from the target, because the
		/// eye distance is added before mapping it into the 0–1 depth range of the active
		/// projection.
		/// </summary>
		public Vector3D ProjectScreenPoint(int x, int y, float depth)
		{
			float screenX = (float)x;
			float screenY = (float)y;
			float screenZ = 0f;
			depth += this.distance;
			if (this.isPerspective)
			{
				// Inverts the perspective depth curve. With near 1 and far 100000, a depth equal
				// to far gives 0.5 + 99999/199998 = 1, and a depth equal to near gives 0.5 − 0.5 =
				// 0.
				screenZ = 0.5f + (this.maxZoom + this.minZoom - 2f * this.maxZoom * this.minZoom / depth) / (2f * (this.maxZoom - this.minZoom));
			}
			else
			{
				// The orthographic depth is linear: halfway between near and far maps to 0.5.
				screenZ = (depth - this.minZoom) / (this.maxZoom - this.minZoom);
			}
			Matrix combined = ScriptFileList.MultiplyMatrices(this.viewMatrix, this.projectionMatrix, 719, 654);
			Vector3 result = ScriptFileList.UnprojectPoint(new Vector3(screenX, screenY, screenZ), 0f, 0f, (float)this.host.GetWidth(), (float)this.host.GetHeight(), this.minZoom, this.maxZoom, combined, 601, 628);
			// Components smaller than float.Epsilon are snapped to exactly zero, so axis-aligned
			// results stay clean.
			if (ListEditorWindow.AbsoluteValue(result.X, 401, 433) < float.Epsilon)
			{
				result.X = 0f;
			}
			if (ListEditorWindow.AbsoluteValue(result.Y, 452, 484) < float.Epsilon)
			{
				result.Y = 0f;
			}
			if (ListEditorWindow.AbsoluteValue(result.Z, 9, 41) < float.Epsilon)
			{
				result.Z = 0f;
			}
			if (this.isPerspective)
			{
				// The perspective result is scaled by the eye distance before it is returned.
				return new Vector3D((double)result.X, (double)result.Y, (double)result.Z) * (double)this.distance;
			}
			return new Vector3D((double)result.X, (double)result.Y, (double)result.Z);
		}
		/// <summary>
		/// Like ProjectScreenPoint, but uses the raw depth with a linear mapping in both projection
		/// modes and applies no distance scaling.
		/// </summary>
		public Vector3D ProjectPoint(int x, int y, float depth)
		{
			float screenX = (float)x;
			float screenY = (float)y;
			float screenZ = (depth - this.minZoom) / (this.maxZoom - this.minZoom);
			Matrix combined = ScriptFileList.MultiplyMatrices(this.viewMatrix, this.projectionMatrix, 478, 415);
			Vector3 result = ScriptFileList.UnprojectPoint(new Vector3(screenX, screenY, screenZ), 0f, 0f, (float)this.host.GetWidth(), (float)this.host.GetHeight(), this.minZoom, this.maxZoom, combined, 663, 698);
			if (ListEditorWindow.AbsoluteValue(result.X, 106, 74) < float.Epsilon)
			{
				result.X = 0f;
			}
			if (ListEditorWindow.AbsoluteValue(result.Y, 664, 696) < float.Epsilon)
			{
				result.Y = 0f;
			}
			if (ListEditorWindow.AbsoluteValue(result.Z, 992, 960) < float.Epsilon)
			{
				result.Z = 0f;
			}
			return new Vector3D((double)result.X, (double)result.Y, (double)result.Z);
		}
		/// <summary>
		/// Recomputes distance, elevation and azimuth from the current eye and target without
		/// moving either. Offsets smaller than Tolerances.Epsilon count as zero.
		/// </summary>
		public void get_Zoom()
		{
			this.OnEnabled();
			float dx = this.eyePosition.X - this.targetPosition.X;
			float dy = this.eyePosition.Y - this.targetPosition.Y;
			float dz = this.eyePosition.Z - this.targetPosition.Z;
			if (ListEditorWindow.AbsoluteValue(dx, 329, 361) < Tolerances.Epsilon)
			{
				dx = 0f;
			}
			if (ListEditorWindow.AbsoluteValue(dy, 601, 633) < Tolerances.Epsilon)
			{
				dy = 0f;
			}
			if (ListEditorWindow.AbsoluteValue(dz, 687, 655) < Tolerances.Epsilon)
			{
				dz = 0f;
			}
			// Elevation comes from the vertical share of the offset: an eye 9 below the target at
			// distance 15.59 gives -dz/distance = 0.577. A downward up vector means the camera is
			// upside down, so the angle is mirrored to 180 minus that.
			if (this.upVector.Z >= 0f)
			{
				this.elevation = (float)Tolerances.AsinDegrees((double)(-dz / this.distance));
			}
			else
			{
				this.elevation = 180f - (float)Tolerances.AsinDegrees((double)(-dz / this.distance));
			}
			// Looking straight up or down, the horizontal offset is zero, so the heading is taken
			// from the up vector instead; it is mirrored at 90 and used directly at -90.
			if (this.elevation == 90f)
			{
				this.azimuth = (float)Tolerances.Atan2Degrees((double)(-this.upVector.X), (double)(-this.upVector.Y));
				return;
			}
			if (this.elevation == -90f)
			{
				this.azimuth = (float)Tolerances.Atan2Degrees((double)this.upVector.X, (double)this.upVector.Y);
				return;
			}
			// When the camera is not flipped, the heading comes from the negated horizontal
			// offset; past 90 degrees the offset is used without negation.
			if (this.elevation < 90f)
			{
				this.azimuth = (float)Tolerances.Atan2Degrees((double)(-dx), (double)(-dy));
				return;
			}
			this.azimuth = (float)Tolerances.Atan2Degrees((double)dx, (double)dy);
		}
		/// <summary>
		/// Rebuilds the up vector from elevation and azimuth. It starts from +Z and applies a pitch
		/// of -elevation about X followed by a yaw of azimuth about Z; tiny components are then
		/// snapped to zero.
		/// </summary>
		public void OnCaptureStarted()
		{
			Matrix rotation = default(Matrix);
			Matrix pitch = Tool.IdentityMatrix(442, 460);
			Matrix yaw = Tool.IdentityMatrix(176, 198);
			pitch = ScriptFileList.MultiplyMatrices(pitch, DialogService.RotationX((float)Tolerances.ToRadians((double)(-this.elevation)), 601, 526), 38, 103);
			yaw = ScriptFileList.MultiplyMatrices(yaw, BoundsOps.RotationZ((float)Tolerances.ToRadians((double)this.azimuth), 837, 778), 562, 627);
			rotation = ScriptFileList.MultiplyMatrices(yaw, pitch, 264, 329);
			this.SetOffsetPosition(0f, 0f, 1f);
			this.upVector = Vector3Extensions.TransformVector(rotation, this.upVector);
			if (ListEditorWindow.AbsoluteValue(this.upVector.X, 291, 259) < Tolerances.Epsilon)
			{
				this.upVector.X = 0f;
			}
			if (Math.Abs(this.upVector.Y) < Tolerances.Epsilon)
			{
				this.upVector.Y = 0f;
			}
			if (Math.Abs(this.upVector.Z) < Tolerances.Epsilon)
			{
				this.upVector.Z = 0f;
			}
		}
		public void SetDistance(float value)
		{
			this.ApplyDistance(value, true);
		}
		/// <summary>
		/// Changes the eye-to-target distance while keeping the current angles. With keepTarget the
		/// eye is moved around a fixed target; otherwise the target is moved in front of a fixed
		/// eye.
		/// </summary>
		public void ApplyDistance(float value, bool keepTarget)
		{
			Vector3D angles = default(Vector3D);
			if (keepTarget)
			{
				angles = this.GetAnglesFromTarget();
			}
			else
			{
				angles = this.get_IsDragging();
			}
			this.distance = value;
			if (keepTarget)
			{
				this.SetPositionFromVector(angles);
				return;
			}
			this.SetTargetFromVector(angles);
		}
		/// <summary>
		/// Sets distance to the eye-to-target length, or to 1 when the two points coincide; every
		/// angle routine calls this first, because they all divide by distance.
		/// </summary>
		public void OnEnabled()
		{
			float dx = this.eyePosition.X - this.targetPosition.X;
			float dy = this.eyePosition.Y - this.targetPosition.Y;
			float dz = this.eyePosition.Z - this.targetPosition.Z;
			float length = (float)Numeric.Sqrt((double)(dx * dx + dy * dy + dz * dz), 880, 769);
			if (length == 0f)
			{
				this.distance = 1f;
				return;
			}
			this.distance = length;
		}
		/// <summary>
		/// Same derivation as GetAnglesFromTarget but with the coarser LooseEpsilon cutoff. It
		/// returns the angles packed as (elevation, roll, azimuth) in X, Y and Z.
		/// </summary>
		public Vector3D get_IsDragging()
		{
			this.OnEnabled();
			float dx = this.eyePosition.X - this.targetPosition.X;
			float dy = this.eyePosition.Y - this.targetPosition.Y;
			float dz = this.eyePosition.Z - this.targetPosition.Z;
			if (ListEditorWindow.AbsoluteValue(dx, 579, 611) < Tolerances.LooseEpsilon)
			{
				dx = 0f;
			}
			if (ListEditorWindow.AbsoluteValue(dy, 57, 25) < Tolerances.LooseEpsilon)
			{
				dy = 0f;
			}
			if (ListEditorWindow.AbsoluteValue(dz, 414, 446) < Tolerances.LooseEpsilon)
			{
				dz = 0f;
			}
			if (this.upVector.Z >= 0f)
			{
				this.elevation = (float)Tolerances.AsinDegrees((double)(-dz / this.distance));
			}
			else
			{
				this.elevation = 180f - (float)Tolerances.AsinDegrees((double)(-dz / this.distance));
			}
			if (this.elevation == 90f)
			{
				this.azimuth = (float)Tolerances.Atan2Degrees((double)(-this.upVector.X), (double)(-this.upVector.Y));
			}
			else if (this.elevation == -90f)
			{
				this.azimuth = (float)Tolerances.Atan2Degrees((double)this.upVector.X, (double)this.upVector.Y);
			}
			else if (this.elevation < 90f)
			{
				this.azimuth = (float)Tolerances.Atan2Degrees((double)(-dx), (double)(-dy));
			}
			else
			{
				this.azimuth = (float)Tolerances.Atan2Degrees((double)dx, (double)dy);
			}
			return new Vector3D((double)this.elevation, (double)this.roll, (double)this.azimuth);
		}
		/// <summary>
		/// Unpacks an (elevation, roll, azimuth) vector and moves the target so it sits in front of
		/// the fixed eye.
		/// </summary>
		public void SetTargetFromVector(Vector3D angles)
		{
			this.SetTargetPosition((float)ReferenceHelper.GetX(ref angles, 684, 716), (float)Win32Api.Gdi.GetY(ref angles, 1012, 936), (float)angles.Z);
		}
		/// <summary>
		/// Rotates (0, distance, 0) by the pitch and yaw built from the given angles and adds the
		/// result to the eye to place the target. The up vector is rebuilt from +Z with the same
		/// rotation, and roll is stored without being applied here.
		/// </summary>
		public void SetTargetPosition(float elevationAngle, float rollAngle, float azimuthAngle)
		{
			Matrix rotation = default(Matrix);
			Matrix pitch = Tool.IdentityMatrix(722, 676);
			Matrix yaw = Tool.IdentityMatrix(238, 152);
			Vector3 direction = default(Vector3);
			pitch = ScriptFileList.MultiplyMatrices(pitch, DialogService.RotationX((float)Tolerances.ToRadians((double)(-elevationAngle)), 466, 389), 576, 513);
			yaw = ScriptFileList.MultiplyMatrices(yaw, BoundsOps.RotationZ((float)Tolerances.ToRadians((double)azimuthAngle), 443, 500), 141, 204);
			rotation = ScriptFileList.MultiplyMatrices(yaw, pitch, 997, 932);
			direction.X = 0f;
			direction.Y = this.distance;
			direction.Z = 0f;
			direction = Vector3Extensions.TransformVector(rotation, direction);
			this.targetPosition.X = this.eyePosition.X + direction.X;
			this.targetPosition.Y = this.eyePosition.Y + direction.Y;
			this.targetPosition.Z = this.eyePosition.Z + direction.Z;
			// The snapping here tests absolute target coordinates, not offsets, so a target
			// coordinate within epsilon of the world origin becomes exactly zero.
			if (ListEditorWindow.AbsoluteValue(this.targetPosition.X, 791, 823) < Tolerances.Epsilon)
			{
				this.targetPosition.X = 0f;
			}
			if (ListEditorWindow.AbsoluteValue(this.targetPosition.Y, 929, 897) < Tolerances.Epsilon)
			{
				this.targetPosition.Y = 0f;
			}
			if (ListEditorWindow.AbsoluteValue(this.targetPosition.Z, 136, 168) < Tolerances.Epsilon)
			{
				this.targetPosition.Z = 0f;
			}
			this.SetOffsetPosition(0f, 0f, 1f);
			this.upVector = Vector3Extensions.TransformVector(rotation, this.upVector);
			if (ListEditorWindow.AbsoluteValue(this.upVector.X, 107, 75) < Tolerances.Epsilon)
			{
				this.upVector.X = 0f;
			}
			if (Math.Abs(this.upVector.Y) < Tolerances.Epsilon)
			{
				this.upVector.Y = 0f;
			}
			if (Math.Abs(this.upVector.Z) < Tolerances.Epsilon)
			{
				this.upVector.Z = 0f;
			}
			this.roll = rollAngle;
		}
		/// <summary>
		/// Recomputes elevation and azimuth from the eye-to-target offset, using the same rules as
		/// get_Zoom, and returns them as (elevation, roll, azimuth); roll is passed through
		/// unchanged.
		/// </summary>
		public Vector3D GetAnglesFromTarget()
		{
			this.OnEnabled();
			float dx = this.eyePosition.X - this.targetPosition.X;
			float dy = this.eyePosition.Y - this.targetPosition.Y;
			float dz = this.eyePosition.Z - this.targetPosition.Z;
			if (ListEditorWindow.AbsoluteValue(dx, 976, 1008) < Tolerances.Epsilon)
			{
				dx = 0f;
			}
			if (ListEditorWindow.AbsoluteValue(dy, 632, 600) < Tolerances.Epsilon)
			{
				dy = 0f;
			}
			if (ListEditorWindow.AbsoluteValue(dz, 787, 819) < Tolerances.Epsilon)
			{
				dz = 0f;
			}
			if (this.upVector.Z >= 0f)
			{
				this.elevation = (float)Tolerances.AsinDegrees((double)(-dz / this.distance));
			}
			else
			{
				this.elevation = 180f - (float)Tolerances.AsinDegrees((double)(-dz / this.distance));
			}
			if (this.elevation == 90f)
			{
				this.azimuth = (float)Tolerances.Atan2Degrees((double)(-this.upVector.X), (double)(-this.upVector.Y));
			}
			else if (this.elevation == -90f)
			{
				this.azimuth = (float)Tolerances.Atan2Degrees((double)this.upVector.X, (double)this.upVector.Y);
			}
			else if (this.elevation < 90f)
			{
				this.azimuth = (float)Tolerances.Atan2Degrees((double)(-dx), (double)(-dy));
			}
			else
			{
				this.azimuth = (float)Tolerances.Atan2Degrees((double)dx, (double)dy);
			}
			return new Vector3D((double)this.elevation, (double)this.roll, (double)this.azimuth);
		}
		/// <summary>
		/// Unpacks an (elevation, roll, azimuth) vector and moves the eye around the fixed target.
		/// </summary>
		public void SetPositionFromVector(Vector3D angles)
		{
			this.SetPositionCoords((float)ReferenceHelper.GetX(ref angles, 18, 114), (float)Win32Api.Gdi.GetY(ref angles, 748, 688), (float)angles.Z);
		}
		/// <summary>
		/// The mirror of SetTargetPosition: (0, -distance, 0) is rotated and added to the target,
		/// so the eye sits behind the target along the view direction. Orbit and SetDistance rely
		/// on this to keep the target fixed.
		/// </summary>
		public void SetPositionCoords(float elevationAngle, float rollAngle, float azimuthAngle)
		{
			Matrix rotation = default(Matrix);
			Matrix pitch = Tool.IdentityMatrix(127, 9);
			Matrix yaw = Tool.IdentityMatrix(719, 697);
			Vector3 direction = default(Vector3);
			pitch = ScriptFileList.MultiplyMatrices(pitch, DialogService.RotationX((float)Tolerances.ToRadians((double)(-elevationAngle)), 307, 356), 786, 851);
			yaw = ScriptFileList.MultiplyMatrices(yaw, BoundsOps.RotationZ((float)Tolerances.ToRadians((double)azimuthAngle), 562, 637), 711, 646);
			rotation = ScriptFileList.MultiplyMatrices(yaw, pitch, 265, 328);
			direction.X = 0f;
			direction.Y = -this.distance;
			direction.Z = 0f;
			direction = Vector3Extensions.TransformVector(rotation, direction);
			this.eyePosition.X = direction.X + this.targetPosition.X;
			this.eyePosition.Y = direction.Y + this.targetPosition.Y;
			this.eyePosition.Z = direction.Z + this.targetPosition.Z;
			if (ListEditorWindow.AbsoluteValue(this.eyePosition.X, 396, 428) < Tolerances.Epsilon)
			{
				this.eyePosition.X = 0f;
			}
			if (ListEditorWindow.AbsoluteValue(this.eyePosition.Y, 665, 697) < Tolerances.Epsilon)
			{
				this.eyePosition.Y = 0f;
			}
			if (ListEditorWindow.AbsoluteValue(this.eyePosition.Z, 101, 69) < Tolerances.Epsilon)
			{
				this.eyePosition.Z = 0f;
			}
			this.SetOffsetPosition(0f, 0f, 1f);
			this.upVector = Vector3Extensions.TransformVector(rotation, this.upVector);
			if (ListEditorWindow.AbsoluteValue(this.upVector.X, 866, 834) < Tolerances.Epsilon)
			{
				this.upVector.X = 0f;
			}
			if (Math.Abs(this.upVector.Y) < Tolerances.Epsilon)
			{
				this.upVector.Y = 0f;
			}
			if (Math.Abs(this.upVector.Z) < Tolerances.Epsilon)
			{
				this.upVector.Z = 0f;
			}
			this.roll = rollAngle;
		}
		/// <summary>
		/// Rotation only, with zero translations: takes world points into the camera-aligned frame
		/// SetView3D measures in, where Y runs along the view direction, X across and Z up.
		/// </summary>
		public Matrix GetWorldMatrix()
		{
			return this.ComposeMatrix(0f, 0f, 0f, -this.elevation, this.roll, this.azimuth, 0f, 0f, 0f);
		}
		public Matrix GetInverseWorldMatrix()
		{
			return this.ComposeInverseMatrix(0f, 0f, 0f, -this.elevation, this.roll, this.azimuth, 0f, 0f, 0f);
		}
		/// <summary>
		/// Fits the camera to an axis-aligned box while keeping its current angles. The box corners
		/// are moved into the camera frame, the distance needed for each corner to fit the field of
		/// view is worked out, the target is placed at the box centre plus a balancing offset, and
		/// the eye is then re-placed at that distance.
		/// </summary>
		public override void SetView3D(Vector3D minimum, Vector3D maximum)
		{
			AnchoredWeight right = new AnchoredWeight(default(Vector3D), 0.0);
			AnchoredWeight left = new AnchoredWeight(default(Vector3D), 0.0);
			AnchoredWeight upper = new AnchoredWeight(default(Vector3D), 0.0);
			AnchoredWeight lower = new AnchoredWeight(default(Vector3D), 0.0);
			AnchoredWeight behind = new AnchoredWeight(default(Vector3D), 0.0);
			AnchoredWeight ahead = new AnchoredWeight(default(Vector3D), 0.0);
			Vector3 center = default(Vector3);
			Vector3[] corners = new Vector3[8];
			for (int i = 0; i < 8; i++)
			{
				corners[i] = default(Vector3);
			}
			Vector3 offset = default(Vector3);
			float newDistance = 0f;
			float horizontalExtent = 0f;
			float verticalExtent = 0f;
			Vector3D angles = default(Vector3D);
			float tanHalfFov = 0f;
			float horizontalDistance = 0f;
			float verticalDistance = 0f;
			right.Weight = 0.0;
			left.Weight = 0.0;
			upper.Weight = 0.0;
			lower.Weight = 0.0;
			behind.Weight = 0.0;
			ahead.Weight = 0.0;
			// The angles are captured before the target moves, so the eye can be put back along
			// the same direction at the end.
			tanHalfFov = (float)Tolerances.Tan((double)(this.fieldOfView / 2f));
			angles = this.GetAnglesFromTarget();
			// The box size on each axis is the absolute difference of its bounds, and the centre
			// is the maximum minus half the size, so a box from (0,0,0) to (4,2,6) has its centre
			// at (2,1,3).
			float sizeX = (float)DrillToolpath2.Abs(ReferenceHelper.GetX(ref maximum, 373, 277) - ReferenceHelper.GetX(ref minimum, 111, 15), 773, 792);
			float sizeY = (float)DrillToolpath2.Abs(Win32Api.Gdi.GetY(ref maximum, 543, 579) - Win32Api.Gdi.GetY(ref minimum, 273, 333), 186, 167);
			float sizeZ = (float)DrillToolpath2.Abs(ColorConverter.GetZ(ref maximum, 266, 301) - ColorConverter.GetZ(ref minimum, 227, 196), 204, 209);
			center.X = (float)ReferenceHelper.GetX(ref maximum, 734, 702) - sizeX / 2f;
			center.Y = (float)Win32Api.Gdi.GetY(ref maximum, 16, 76) - sizeY / 2f;
			center.Z = (float)ColorConverter.GetZ(ref maximum, 651, 684) - sizeZ / 2f;
			DrillToolpath2.GetFlag(ref maximum, sizeX / 2f, 555, 603);
			DrillToolpath2.GetFlag(ref maximum, sizeY / 2f, 627, 514);
			KeyboardToolWindow.SetVectorZ(ref maximum, sizeZ / 2f, 270, 301);
			DrillToolpath2.GetFlag(ref minimum, -sizeX / 2f, 808, 856);
			DrillToolpath2.GetFlag(ref minimum, -sizeY / 2f, 49, 64);
			KeyboardToolWindow.SetVectorZ(ref minimum, -sizeZ / 2f, 529, 562);
			corners[0] = Vector3Extensions.ToSlimDXVector(maximum);
			corners[1].X = (float)ReferenceHelper.GetX(ref maximum, 884, 788);
			corners[1].Y = (float)Win32Api.Gdi.GetY(ref maximum, 953, 997);
			corners[1].Z = (float)ReferenceHelper.GetX(ref minimum, 500, 404);
			corners[2].X = (float)ReferenceHelper.GetX(ref maximum, 273, 369);
			corners[2].Y = (float)Win32Api.Gdi.GetY(ref minimum, 131, 223);
			corners[2].Z = (float)ReferenceHelper.GetX(ref minimum, 452, 420);
			corners[3].X = (float)ReferenceHelper.GetX(ref maximum, 361, 265);
			corners[3].Y = (float)Win32Api.Gdi.GetY(ref minimum, 106, 54);
			corners[3].Z = (float)ReferenceHelper.GetX(ref maximum, 922, 1018);
			corners[4] = Vector3Extensions.ToSlimDXVector(minimum);
			corners[5].X = (float)ReferenceHelper.GetX(ref minimum, 450, 418);
			corners[5].Y = (float)Win32Api.Gdi.GetY(ref minimum, 10, 86);
			corners[5].Z = (float)ReferenceHelper.GetX(ref maximum, 996, 900);
			corners[6].X = (float)ReferenceHelper.GetX(ref minimum, 70, 38);
			corners[6].Y = (float)Win32Api.Gdi.GetY(ref maximum, 934, 1018);
			corners[6].Z = (float)ReferenceHelper.GetX(ref maximum, 341, 309);
			corners[7].X = (float)ReferenceHelper.GetX(ref minimum, 298, 330);
			corners[7].Y = (float)Win32Api.Gdi.GetY(ref maximum, 624, 556);
			corners[7].Z = (float)ReferenceHelper.GetX(ref minimum, 679, 711);
			// Rotating each corner into the camera frame lets its sideways (X), depth (Y) and
			// vertical (Z) offsets be compared directly with the field of view.
			Matrix world = this.GetWorldMatrix();
			for (int j = 0; j < 8; j++)
			{
				corners[j] = Vector3Extensions.TransformVector(world, corners[j]);
				// The distance from the box centre at which this corner just fits horizontally:
				// its sideways offset divided by the half-field tangent and the aspect, minus its
				// depth. With tanHalfFov 0.5, aspect 2 and a corner at x = 4, y = 1, this is
				// 4/0.5/2 − 1 = 3. The vertical extent is worked out the same way without the
				// aspect.
				horizontalExtent = (float)ListEditorWindow.AbsoluteValue(corners[j].X, 155, 187) / tanHalfFov / this.aspectRatio - corners[j].Y;
				verticalExtent = (float)ListEditorWindow.AbsoluteValue(corners[j].Z, 617, 585) / tanHalfFov - corners[j].Y;
				// Corners nearer the camera (negative Y) keep the smallest required distance in
				// behind, with a weight of 0 meaning unset. Farther corners keep the largest in
				// ahead; its weight later raises the far plane.
				if (corners[j].Y < 0f)
				{
					if (ListEditorWindow.AbsoluteValue(corners[j].X, 858, 890) > DrillToolpath2.Abs(ReferenceHelper.GetX(ref behind.Position, 789, 885), 365, 368)
						|| (ListEditorWindow.AbsoluteValue(corners[j].X, 559, 527) == ReferenceHelper.GetX(ref behind.Position, 837, 805)
						&& ListEditorWindow.AbsoluteValue(corners[j].Y, 14, 46) > DrillToolpath2.Abs(ColorConverter.GetZ(ref behind.Position, 110, 73), 68, 89)))
					{
						DrillToolpath2.GetFlag(ref behind.Position, ListEditorWindow.AbsoluteValue(corners[j].X, 776, 808), 158, 238);
						KeyboardToolWindow.SetVectorZ(ref behind.Position, ListEditorWindow.AbsoluteValue(corners[j].Y, 291, 259), 927, 956);
					}
					if (ListEditorWindow.AbsoluteValue(corners[j].Z, 215, 247) > DrillToolpath2.Abs(Win32Api.Gdi.GetY(ref behind.Position, 891, 807), 804, 825)
						|| ListEditorWindow.AbsoluteValue(corners[j].Z, 171, 139) == Win32Api.Gdi.GetY(ref behind.Position, 366, 306))
					{
						DrillToolpath2.GetFlag(ref behind.Position, ListEditorWindow.AbsoluteValue(corners[j].Z, 99, 67), 1004, 925);
					}
					if (horizontalExtent < behind.Weight || behind.Weight == 0.0)
					{
						behind.Weight = horizontalExtent;
					}
					if (verticalExtent < behind.Weight || behind.Weight == 0.0)
					{
						behind.Weight = verticalExtent;
					}
				}
				else
				{
					if (ListEditorWindow.AbsoluteValue(corners[j].X, 320, 352) > DrillToolpath2.Abs(ReferenceHelper.GetX(ref ahead.Position, 181, 213), 166, 187)
						|| (ListEditorWindow.AbsoluteValue(corners[j].X, 288, 256) == ReferenceHelper.GetX(ref ahead.Position, 840, 808)
						&& ListEditorWindow.AbsoluteValue(corners[j].Y, 217, 249) < DrillToolpath2.Abs(ColorConverter.GetZ(ref ahead.Position, 231, 192), 663, 650)))
					{
						DrillToolpath2.GetFlag(ref ahead.Position, corners[j].X, 105, 25);
						KeyboardToolWindow.SetVectorZ(ref ahead.Position, corners[j].Y, 310, 277);
					}
					if (ListEditorWindow.AbsoluteValue(corners[j].Z, 257, 289) > DrillToolpath2.Abs(Win32Api.Gdi.GetY(ref ahead.Position, 3, 95), 614, 635)
						|| ListEditorWindow.AbsoluteValue(corners[j].Z, 652, 684) == DrillToolpath2.Abs(Win32Api.Gdi.GetY(ref ahead.Position, 456, 404), 694, 683))
					{
						DrillToolpath2.GetFlag(ref ahead.Position, corners[j].Z, 95, 46);
					}
					if (horizontalExtent > ahead.Weight)
					{
						ahead.Weight = horizontalExtent;
					}
					if (verticalExtent > ahead.Weight)
					{
						ahead.Weight = verticalExtent;
					}
				}
				// Corners are split by sign into right/left and upper/lower, each side keeping its
				// largest required distance; unequal sides mean the box is off-centre in the view.
				if (corners[j].X > 0f && horizontalExtent > right.Weight)
				{
					right.Weight = horizontalExtent;
					DrillToolpath2.GetFlag(ref right.Position, corners[j].X, 588, 572);
				}
				if (corners[j].X <= 0f && horizontalExtent > left.Weight)
				{
					left.Weight = horizontalExtent;
					DrillToolpath2.GetFlag(ref left.Position, corners[j].X, 964, 948);
				}
				if (corners[j].Z > 0f && verticalExtent > upper.Weight)
				{
					upper.Weight = verticalExtent;
					DrillToolpath2.GetFlag(ref upper.Position, corners[j].X, 459, 443);
				}
				if (corners[j].Z <= 0f && verticalExtent > lower.Weight)
				{
					lower.Weight = verticalExtent;
					DrillToolpath2.GetFlag(ref lower.Position, corners[j].X, 117, 5);
				}
			}
			if (this.isPerspective)
			{
				// A symmetric spread uses the side distances directly, with no offset. Otherwise
				// the sides are averaged, and along the tighter axis the target is shifted toward
				// the side that needs more room.
				if (right.Weight == left.Weight && upper.Weight == lower.Weight)
				{
					horizontalDistance = (float)right.Weight;
					verticalDistance = (float)upper.Weight;
					offset.Z = 0f;
					offset.Y = 0f;
					offset.X = 0f;
				}
				else
				{
					horizontalDistance = (float)(right.Weight + left.Weight) / 2f;
					verticalDistance = (float)(upper.Weight + lower.Weight) / 2f;
					if (horizontalDistance > verticalDistance)
					{
						float ratio = (float)Numeric.Sqrt(upper.Weight / lower.Weight, 342, 295);
						float upperDelta = (float)(tanHalfFov * horizontalDistance - tanHalfFov * upper.Weight);
						float lowerDelta = (float)(tanHalfFov * horizontalDistance - tanHalfFov * lower.Weight);
						offset.X = (float)(tanHalfFov * this.aspectRatio * right.Weight - tanHalfFov * this.aspectRatio * horizontalDistance);
						offset.Z = (lowerDelta - upperDelta * ratio) / 2f;
					}
					else
					{
						float ratio = (float)Math.Sqrt(left.Weight / right.Weight);
						float rightDelta = (float)(tanHalfFov * this.aspectRatio * verticalDistance - tanHalfFov * this.aspectRatio * right.Weight);
						float leftDelta = (float)(tanHalfFov * this.aspectRatio * verticalDistance - tanHalfFov * this.aspectRatio * left.Weight);
						offset.Z = (float)(tanHalfFov * upper.Weight - tanHalfFov * verticalDistance);
						offset.X = (leftDelta - rightDelta * ratio) / 2f;
					}
				}
				// The offset was worked out in the camera frame, so it is taken back to world
				// space before it is added to the centre.
				Matrix inverse = this.GetInverseWorldMatrix();
				offset = Vector3Extensions.TransformVector(inverse, offset);
			}
			else
			{
				// In orthographic mode the fit distances come from the nearest corner's recorded
				// position divided by the half-field tangent, corrected for aspect on the longer
				// screen side, and the scale is set from the upper/lower ratio.
				if (this.host.GetWidth() > this.host.GetHeight())
				{
					horizontalDistance = (float)(behind.Position.X / Tolerances.Tan((double)(this.fieldOfView / 2f)) / this.aspectRatio);
					verticalDistance = (float)(behind.Position.Y / Tolerances.Tan((double)(this.fieldOfView / 2f)));
				}
				else
				{
					horizontalDistance = (float)(behind.Position.X / Tolerances.Tan((double)(this.fieldOfView / 2f)));
					verticalDistance = (float)(behind.Position.Y / Tolerances.Tan((double)(this.fieldOfView / 2f)) / ((float)this.host.GetHeight() / (float)this.host.GetWidth()));
				}
				this.orthoScale = (float)Math.Sqrt(upper.Weight / lower.Weight);
			}
			// The larger of the two fit distances wins, so the box fits both horizontally and
			// vertically.
			newDistance = (horizontalDistance > verticalDistance) ? horizontalDistance : verticalDistance;
			this.SetTargetPosition2(center.X + offset.X, center.Y + offset.Y, center.Z + offset.Z);
			// The distance is applied only when it exceeds the near plane; a smaller fit keeps the
			// current distance.
			if (newDistance > this.minZoom)
			{
				this.SetDistance(newDistance);
			}
			// The far plane grows when needed so the farthest corner, newDistance + ahead.Weight
			// beyond the eye, is not clipped.
			if (newDistance + ahead.Weight > this.maxZoom)
			{
				this.maxZoom = newDistance + (float)ahead.Weight;
			}
			this.get_UnitScale();
			// Re-places the eye around the new target using the angles captured at the start.
			this.SetPositionFromVector(angles);
			base.SetView3D(minimum, maximum);
		}
		/// <summary>
		/// Builds translation by the offset, then the rotation, then translation by (x,y,z). With
		/// SlimDX row-vector multiplication, the offset translation acts first. The callers pass
		/// zeros, so only the rotation matters.
		/// </summary>
		private Matrix ComposeMatrix(float x, float y, float z, float rotationX, float rotationY, float rotationZ, float offsetX, float offsetY, float offsetZ)
		{
			Matrix translation = Tool.IdentityMatrix(293, 339);
			Matrix rotation = Tool.IdentityMatrix(354, 276);
			Matrix identity = Tool.IdentityMatrix(763, 653);
			translation = ScriptFileList.MultiplyMatrices(translation, PathGrouper.ToTranslationMatrix(new Vector3(offsetX, offsetY, offsetZ), 130, 155), 169, 232);
			rotation *= RenderStateEntry.BuildRotationMatrix((float)Tolerances.ToRadians((double)rotationX), (float)Tolerances.ToRadians((double)rotationY), (float)Tolerances.ToRadians((double)rotationZ), 956, 901);
			rotation *= Matrix.Translation(new Vector3(x, y, z));
			Matrix result = translation * identity * rotation;
			return result;
		}
		/// <summary>
		/// Uses the opposite order to ComposeMatrix: translation by (x,y,z), then rotation, then
		/// translation by the offset.
		/// </summary>
		private Matrix ComposeInverseMatrix(float x, float y, float z, float rotationX, float rotationY, float rotationZ, float offsetX, float offsetY, float offsetZ)
		{
			Matrix translation = Tool.IdentityMatrix(524, 634);
			Matrix offset = Tool.IdentityMatrix(699, 717);
			Matrix rotation = Tool.IdentityMatrix(859, 813);
			translation = ScriptFileList.MultiplyMatrices(translation, PathGrouper.ToTranslationMatrix(new Vector3(x, y, z), 692, 685), 500, 437);
			rotation *= RenderStateEntry.BuildRotationMatrix((float)Tolerances.ToRadians((double)rotationX), (float)Tolerances.ToRadians((double)rotationY), (float)Tolerances.ToRadians((double)rotationZ), 549, 540);
			offset *= Matrix.Translation(new Vector3(offsetX, offsetY, offsetZ));
			return translation * rotation * offset;
		}
		private void CacheProjectionMatrix()
		{
			this.projectionMatrix = this.host.GetProjectionMatrix();
		}
		private void CacheViewMatrix()
		{
			this.viewMatrix = this.host.GetViewMatrix();
		}
		/// <summary>
		/// Handles a pointer move. While captured, horizontal and vertical movement orbit the
		/// camera; while only enabled, the screen delta is unprojected and the camera pans;
		/// otherwise tracking stops. The base handler always runs afterwards.
		/// </summary>
		public override void SetPosition(Vector2 point)
		{
			if (!this.isHandlingMove)
			{
				this.isHandlingMove = true;
				if (this.isCapturing)
				{
					if (!this.isTracking)
					{
						this.isTracking = true;
						this.lastOrbitPoint = point;
					}
					else
					{
						Vector2 previous = this.lastOrbitPoint;
						this.Orbit((double)(previous.X - point.X), (double)(previous.Y - point.Y));
						this.lastOrbitPoint = point;
					}
				}
				else
				{
					if (this.isEnabled)
					{
						if (!this.isTracking)
						{
							this.isTracking = true;
							this.lastPanPoint = point;
						}
						else
						{
							Vector2 previous = this.lastPanPoint;
							// Both points are unprojected at the target depth, so a pan moves the
							// scene by the matching distance in world units at the target plane.
							Vector3D from = this.ProjectScreenPoint((int)previous.X, (int)previous.Y, 0f);
							Vector3D to = this.ProjectScreenPoint((int)point.X, (int)point.Y, 0f);
							to = GraphNode.Subtract(to, from, 342, 378);
							this.Pan(to);
							this.lastPanPoint = point;
						}
					}
					else
					{
						this.isTracking = false;
					}
				}
				this.isHandlingMove = false;
			}
			base.SetPosition(point);
		}
		/// <summary>
		/// Handles a wheel step. While dragging it dollies; otherwise it zooms. For example, a
		/// delta of 120 at distance 10 with a zoom of 1 gives −120/10 × 0.025 = −0.3, which ZoomBy
		/// turns into a distance of 10 − 0.3 × 5 = 8.5.
		/// </summary>
		public override void RecalculateUnitScale(int delta, bool flag = false)
		{
			if (base.IsDragging)
			{
				this.Dolly((double)(-delta) * (double)this.zoom * 0.001);
			}
			else
			{
				this.ZoomBy((double)(-delta / this.distance) * (double)this.zoom * 0.025, (double)(-delta / this.distance) * (double)this.zoom * 0.025);
			}
			this.host.Refresh();
			base.RecalculateUnitScale(delta, false);
		}
		/// <summary>
		/// Tracking is cleared when dragging ends or the view is disabled, so the next move
		/// re-anchors instead of jumping by the distance moved in between.
		/// </summary>
		protected override void OnDisabled()
		{
			base.OnDisabled();
			this.isTracking = false;
		}
		protected override void OnCaptureEnded()
		{
			base.OnCaptureEnded();
			this.isTracking = false;
		}
		/// <summary>
		/// Adds pointer movement to the current angles: horizontal movement changes azimuth and
		/// vertical movement changes elevation, each scaled by rotationSpeed. Roll is kept, the eye
		/// moves around the fixed target and the view mode becomes Free.
		/// </summary>
		private void Orbit(double deltaX, double deltaY)
		{
			double angleX = 0.0;
			double angleY = 0.0;
			double angleZ = 0.0;
			Vector3D angles = this.GetAnglesFromTarget();
			angleZ = ColorConverter.GetZ(ref angles, 606, 633) - deltaX * (double)this.rotationSpeed;
			angleX = ReferenceHelper.GetX(ref angles, 374, 278) + deltaY * (double)this.rotationSpeed;
			angleY = Win32Api.Gdi.GetY(ref angles, 5, 89);
			this.SetPositionCoords((float)angleX, (float)angleY, (float)angleZ);
			this.viewMode = ToolMode.Free;
			this.Reset();
			this.OnLayoutChanged(EventArgs.Empty);
		}
		/// <summary>
		/// Shifts eye and target by the same amount, so the viewing direction and distance stay the
		/// same.
		/// </summary>
		private void Pan(Vector3D delta)
		{
			this.targetPosition.X = this.targetPosition.X - (float)ReferenceHelper.GetX(ref delta, 781, 877);
			this.targetPosition.Y = this.targetPosition.Y - (float)Win32Api.Gdi.GetY(ref delta, 519, 603);
			this.targetPosition.Z = this.targetPosition.Z - (float)ColorConverter.GetZ(ref delta, 155, 188);
			this.eyePosition.X = this.eyePosition.X - (float)ReferenceHelper.GetX(ref delta, 700, 732);
			this.eyePosition.Y = this.eyePosition.Y - (float)Win32Api.Gdi.GetY(ref delta, 275, 335);
			this.eyePosition.Z = this.eyePosition.Z - (float)delta.Z;
			this.Reset();
		}
		/// <summary>
		/// In perspective mode the distance changes by deltaY times half the current distance and
		/// is clamped to the minZoom..maxZoom range. In orthographic mode the scale grows by 20%
		/// for a negative deltaX and shrinks by 20% otherwise, including zero: 1 becomes 1.2 or
		/// 0.8.
		/// </summary>
		private void ZoomBy(double deltaX, double deltaY)
		{
			if (this.isPerspective)
			{
				double newDistance = (double)this.distance;
				newDistance += deltaY * (double)(this.distance / 2f);
				if (newDistance < this.minZoom)
				{
					newDistance = this.minZoom;
				}
				if (newDistance > this.maxZoom)
				{
					newDistance = this.maxZoom;
				}
				this.SetDistance((float)newDistance);
				return;
			}
			if (deltaX < 0.0)
			{
				this.orthoScale += this.orthoScale * 0.2f;
			}
			else
			{
				this.orthoScale -= this.orthoScale * 0.2f;
			}
			this.get_UnitScale();
		}
		/// <summary>
		/// Perspective only: eye and target move together by a tenth of their offset, forward or
		/// back depending on the sign, and SetDistance then re-places the eye at the unchanged
		/// distance. In orthographic mode nothing happens.
		/// </summary>
		private void Dolly(double amount)
		{
			Vector3 step = default(Vector3);
			if (this.isPerspective)
			{
				step = VectorOps.Divide(ConfigLoader.Subtract(this.eyePosition, this.targetPosition, 782, 814), 10f, 196, 146);
				if (amount > 0.0)
				{
					this.eyePosition = Polygon3D.Add(this.eyePosition, step, 709, 666);
					this.targetPosition = Polygon3D.Add(this.targetPosition, step, 607, 512);
				}
				else
				{
					this.eyePosition = ConfigLoader.Subtract(this.eyePosition, step, 425, 393);
					this.targetPosition -= step;
				}
				this.SetDistance(this.distance);
			}
		}
		/// <summary>
		/// Reads keyed entries until one of the two end keys appears; each known key is followed by
		/// its value. Two of the point keys are read and discarded. An unrecognised key consumes no
		/// value, so the next string read starts at whatever follows it.
		/// </summary>
		public override void ReadState(BinaryReader reader)
		{
			string key = LineRenderer.ReadText(reader, 664, 652);
			while (key != StringDecoder.DecodeString(540082123) && key != StringDecoder.DecodeString4(1467999206))
			{
				if (key != null)
				{
					if (key == StringDecoder.DecodeString(540081720))
					{
						Point3D point = BinaryHelper.ReadPoint3D(reader);
						this.targetPosition = new Vector3((float)CurvePath.ExtractX(ref point, 887, 786), (float)ImageLibrary.GetY(ref point, 1002, 957), (float)PrintSettings.GetPointZ(ref point, 912, 931));
					}
					else if (key == StringDecoder.Decrypt(957506522))
					{
						Point3D point = BinaryHelper.ReadPoint3D(reader);
						this.upVector = new Vector3((float)CurvePath.ExtractX(ref point, 836, 801), (float)ImageLibrary.GetY(ref point, 549, 626), (float)PrintSettings.GetPointZ(ref point, 681, 666));
					}
					else if (key == StringDecoder.DecryptString2(687115514))
					{
						Point3D point = BinaryHelper.ReadPoint3D(reader);
						this.eyePosition = new Vector3((float)CurvePath.ExtractX(ref point, 110, 11), (float)ImageLibrary.GetY(ref point, 474, 397), (float)PrintSettings.GetPointZ(ref point, 460, 511));
					}
					else if (key == StringDecoder.DecryptString(1890623817))
					{
						BinaryHelper.ReadPoint3D(reader);
					}
					else if (key == StringDecoder.DecodeString5(1434660769))
					{
						BinaryHelper.ReadPoint3D(reader);
					}
					else if (key == StringDecoder.DecodeString(540081703))
					{
						this.distance = DrillToolpath2.ReadFloat(reader, 999, 903);
					}
					else if (key == StringDecoder.Decrypt(957506517))
					{
						this.minZoom = DrillToolpath2.ReadFloat(reader, 140, 236);
					}
					else if (key == StringDecoder.DecryptString2(687115517))
					{
						this.maxZoom = DrillToolpath2.ReadFloat(reader, 324, 292);
					}
					else if (key == StringDecoder.DecryptString(1890623814))
					{
						this.elevation = DrillToolpath2.ReadFloat(reader, 502, 406);
					}
					else if (key == StringDecoder.DecodeString5(1434660770))
					{
						this.azimuth = DrillToolpath2.ReadFloat(reader, 939, 971);
					}
					else if (key == StringDecoder.DecodeString6(224053857))
					{
						this.roll = DrillToolpath2.ReadFloat(reader, 817, 849);
					}
					else if (key == StringDecoder.DecryptString2(687115516))
					{
						this.fieldOfView = reader.ReadSingle();
					}
					else if (key == StringDecoder.DecodeString2(1906432766))
					{
						this.isPerspective = reader.ReadBoolean();
					}
					else if (key == StringDecoder.DecodeString(540081702))
					{
						this.viewMode = (ToolMode)reader.ReadInt32();
					}
					else if (key == StringDecoder.DecodeString4(1467999207))
					{
						this.projectionDirty = reader.ReadBoolean();
					}
					else if (key == StringDecoder.DecryptString(1890623499))
					{
						this.orthoScale = reader.ReadSingle();
					}
				}
				// The first key comes from LineRenderer.ReadText; every later key is read with
				// BinaryReader.ReadString.
				key = reader.ReadString();
			}
			// Rebuilds the projection from the loaded values when a host is attached, then reports
			// the change either way.
			if (this.host != null)
			{
				this.get_UnitScale();
			}
			this.OnLayoutChanged(EventArgs.Empty);
		}
		/// <summary>
		/// Writes each value with its own key and then an end label. ReadState dispatches on keys,
		/// so its loop does not depend on the order of these writes.
		/// </summary>
		public override void WriteState(BinaryWriter writer)
		{
			BinaryHelper.WritePoint3D(writer, StringDecoder.DecodeString6(224053858), this.Origin3D);
			BinaryHelper.WritePoint3D(writer, StringDecoder.DecodeString5(1434660771), this.Target3D);
			BinaryHelper.WriteFloat(writer, StringDecoder.ResolveString(1017064709), this.distance);
			BinaryHelper.WritePoint3D(writer, StringDecoder.Decrypt(957506516), VectorMath.ToPoint3D(this.GetAnglesFromTarget()));
			BinaryHelper.WritePoint3D(writer, StringDecoder.DecryptString2(687115519), this.Anchor3D);
			BinaryHelper.WriteFloat(writer, StringDecoder.DecodeString6(224053856), this.minZoom);
			BinaryHelper.WriteFloat(writer, StringDecoder.DecodeString5(1434660764), this.maxZoom);
			BinaryHelper.WriteFloat(writer, StringDecoder.ResolveString(1017064708), this.elevation);
			BinaryHelper.WriteFloat(writer, StringDecoder.Decrypt(957506519), this.azimuth);
			BinaryHelper.WriteFloat(writer, StringDecoder.DecodeString3(1540053107), this.roll);
			BinaryHelper.WriteFloat(writer, StringDecoder.DecryptString(1890623815), this.fieldOfView);
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString4(1467998901), this.isPerspective);
			BinaryHelper.WriteInt(writer, StringDecoder.DecodeString(540081702), (int)this.viewMode);
			BinaryHelper.WriteBool(writer, StringDecoder.DecodeString2(1906432801), this.projectionDirty);
			BinaryHelper.WriteFloat(writer, StringDecoder.DecryptString2(687115518), this.orthoScale);
			RouteGenerator.WriteLabel(writer, StringDecoder.DecodeString6(224053791), 21, 25);
		}
		[SecuritySafeCritical]
		static ViewManipulator()
		{
			// Runs once before any member of the type is used, so the StringDecoder calls in
			// ReadState and WriteState run after EnsureLoaded.
			StringDecoder.EnsureLoaded();
		}
		/// <summary>
		/// Returns the window's WindowStyle.
		/// </summary>
		internal static WindowStyle GetWindowStyle(Window window, int key, int check)
		{
			while ((check ^ key) != 111)
			{
			}
			return window.WindowStyle;
		}
		/// <summary>
		/// Assigns the tooltip to the element.
		/// </summary>
		internal static void SetToolTip(FrameworkElement element, object toolTip, int key, int check)
		{
			while ((check ^ key) != 111)
			{
			}
			element.ToolTip = toolTip;
		}
		/// <summary>
		/// Assigns the minimum of the range control.
		/// </summary>
		internal static void SetMinimum(RangeBase rangeBase, double minimum, int key, int check)
		{
			while ((check ^ key) != 65)
			{
			}
			rangeBase.Minimum = minimum;
		}
		/// <summary>
		/// Returns the pointer's value as a 32-bit integer through IntPtr.ToInt32.
		/// </summary>
		internal static int GetIntPtrInt(ref IntPtr pointer, int key, int check)
		{
			while ((check ^ key) != 64)
			{
			}
			return pointer.ToInt32();
		}
	}
}
