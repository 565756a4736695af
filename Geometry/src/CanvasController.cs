/*
 * Hosts a 3D viewport: when the host attaches, BuildVisuals creates three render states
 * (PointerStart, PointerEnd, anchor) and the adorners, tools and overlays drawn with them, then
 * loads persisted settings through FontFactory.Api. Settings are read and written under string
 * keys with defaults, and the fields are mirrored between InitializeScene and PublishState. When
 * the host closes, OnHostTick runs once: it writes the settings back and then tears everything
 * down through ReleaseResources. ReleaseResources is guarded by isRotating, so it does its work at
 * most once per build. OnContentRefresh rebinds the page model and palette to the current render
 * states, and OnContentReset only re-applies render state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class CanvasController : ColorPickerBase, IViewportHost
	{
		private bool isReady;
		private bool RectYHelper;
		private bool isRotating2;
		private bool isScaling;
		/// <summary>
		/// Set true at the end of the build and cleared by ReleaseResources, so teardown runs at
		/// most once per BuildVisuals no matter how many events call it.
		/// </summary>
		private bool isRotating;
		/// <summary>
		/// When true, the next OnContentRefresh skips its rebinding; both refresh and reset clear
		/// it, so one SetLocked(true) suppresses exactly one refresh.
		/// </summary>
		private bool isLocked;
		private bool isDirtyX;
		private bool isDirtyY;
		private bool isDirty;
		private System.Windows.Point anchorPoint;
		private GeometryManager anchor;
		private int frameCount;
		private Shape2 dragNode;
		private List<Shape2> collectedItems;
		private TargetAdorner horizontalGuide;
		private TargetAdorner rightCamera;
		private ResizeAdorner leftMesh;
		private ResizeAdorner rightMesh;
		private CrossAdorner boundsTracker;
		private SplineCurve2 cameraLeft;
		private SplineCurve2 cameraRight;
		private bool isInitialized;
		private ArcShape actionBar;
		private Point3D cursorPosition3D;
		private bool isDirty3;
		private bool hasErrors;
		private bool isBusy2;
		private bool isHovering;
		private bool isEditMode;
		private PolygonChart marquee;
		private bool isDirty2;
		private Document3 cameraController;
		private System.Windows.Point dragStart;
		private LayoutState canvasModel;
		private ItemCollection2 eventSource;
		private CamPathBuilder commander;
		private ItemCollection3 layers;
		private Shape2 hoverNode;
		private Shape2 focusNode;
		private int selectedIndex;
		private bool isCanvasFocused;
		private ViewBase2 activeGroup;
		private ViewBase2 activeHandle;
		private DecoderBase activeTool;
		private CurveTool anchorShape;
		private ChartPanel cursorShape;
		private ConnectorGroup zoomTool;
		private TrailVisual rotateTool;
		private SplineTool splineTool;
		private GraphLayer projectionTool;
		private PlanarSketchTool scaleShape;
		private RectangleAnnotation displayTool;
		private ViewElement connectorTarget;
		private ListElement taskRunner;
		private RotatingElement progressRunner;
		private DialogElement gridState;
		private OverlayLayer reportSource;
		private ViewportLayer measureTool;
		private RouteConnector pickTool;
		private AngularDimensionTool cutTool;
		private Trail3DVisual clipTool;
		private double rotationSpeed;
		private CanvasController.EditMode currentMode;
		/// <summary>
		/// Loaded from the BuildPlateLargeX key and passed to the ArcShape constructor; SetScaleX
		/// keeps it equal to the action bar's scale so PublishState stores the current value.
		/// </summary>
		private double idleSeconds;
		private double deltaX;
		private double deltaY;
		private double deltaZ;
		private double depthOffset;
		private double lastScaleY;
		private double lastSkew;
		private double extentX;
		private double extentY;
		private int lastGridStep;
		private bool hasPendingEdit;
		private Shape2 pivotNode;
		private List<Shape2> pendingNodes;
		private bool isSuspended;
		private bool isRepeating;
		private bool isBusy;
		private bool isChanged;
		/// <summary>
		/// Camera origin and zoom are saved here on teardown and applied to the new PlotView on the
		/// next build, so a rebuild keeps the user's view. The first build uses the constructor
		/// defaults: the default point and a zoom of 1.0.
		/// </summary>
		private Point3D cameraPosition;
		private PathRenderer gridBuilder;
		private Point3D viewportBounds;
		private double viewportScale;
		private bool isAnimating;
		private LineRenderer2 labelLayer;

		public void SetReady(bool value)
		{
			this.isReady = value;
		}

		public bool GetIsSelectable()
		{
			return this.isRotating2;
		}

		public void SetSelectable(bool value)
		{
			this.isRotating2 = value;
		}

		public void SetLocked(bool value)
		{
			this.isLocked = value;
		}

		public System.Windows.Point GetLastMousePosition()
		{
			return this.anchorPoint;
		}

		public bool GetIsHighlighted()
		{
			return this.isEditMode;
		}

		/// <summary>
		/// Also shows or hides the action bar, which exists only between BuildVisuals and
		/// ReleaseResources; calling this outside that span dereferences null.
		/// </summary>
		public void SetHighlighted(bool value)
		{
			this.isEditMode = value;
			this.actionBar.SetIsVisible(value);
		}

		/// <summary>
		/// Returns the action bar's own scale, not the camera zoom, so it needs the same live
		/// actionBar as SetHighlighted.
		/// </summary>
		public double GetViewportScale()
		{
			return this.actionBar.ReadScale();
		}

		/// <summary>
		/// Writing both the bar and idleSeconds keeps the persisted BuildPlateLargeX value in step
		/// with what is shown.
		/// </summary>
		public void SetScaleX(double value)
		{
			this.actionBar.WriteScale(value);
			this.idleSeconds = value;
		}

		/// <summary>
		/// The getter returns canvasModel, while the setter stores through the base class and then
		/// hands the value to SubscribePageModel. A value that is not a LayoutState throws
		/// InvalidCastException at the cast.
		/// </summary>
		public override LayoutBase Target
		{
			get
			{
				return this.canvasModel;
			}
			set
			{
				base.Target = value;
				this.SubscribePageModel((LayoutState)value);
			}
		}

		/// <summary>
		/// The setter does not call the base setter; it only passes the value to
		/// SubscribeListSource, and the cast throws for anything but a CamPathBuilder.
		/// </summary>
		public override PageManager Palette
		{
			get
			{
				return this.commander;
			}
			set
			{
				this.SubscribeListSource((CamPathBuilder)value);
			}
		}

		public bool GetShowGrid()
		{
			return this.isInitialized;
		}

		/// <summary>
		/// isInitialized is persisted under the ShowFindMePointer key, so this toggle survives a
		/// close and reopen.
		/// </summary>
		public void SetShowGrid(bool value)
		{
			this.isInitialized = value;
		}

		/// <summary>
		/// Writes isHovering, the field persisted under ShowJogPointer.
		/// </summary>
		public void SetAnimating(bool value)
		{
			this.isHovering = value;
		}

		/// <summary>
		/// True only when the mode is None and neither a tool nor a connector target is active. For
		/// example, mode None with activeTool set gives false, and any other mode gives false
		/// whatever the tools are.
		/// </summary>
		public override bool IsEnabled
		{
			get
			{
				bool result;
				if (this.currentMode == CanvasController.EditMode.None)
				{
					result = (this.activeTool == null && this.connectorTarget == null);
				}
				else
				{
					result = false;
				}
				return result;
			}
		}

		public bool GetIsAnimating()
		{
			return this.hasPendingEdit;
		}

		public bool GetIsReady()
		{
			return this.hasErrors;
		}

		public LineRenderer2 GetLabelLayer()
		{
			return this.labelLayer;
		}

		/// <summary>
		/// ColorHolder starts null and is created in BuildVisuals, so nothing that touches it may
		/// run before the host attaches. deltaX's 10.0 here is overwritten by InitializeScene.
		/// </summary>
		public CanvasController()
		{
			this.ColorHolder = null;
			this.frameCount = 0;
			this.eventSource = new ItemCollection2();
			this.collectedItems = new List<Shape2>();
			this.rotationSpeed = 10.0;
			this.deltaX = 10.0;
			this.currentMode = CanvasController.EditMode.None;
			this.pendingNodes = new List<Shape2>();
			this.IsSuspended = true;
			this.viewportScale = 1.0;
			this.viewportBounds = default(System.Windows.Media.Media3D.Point3D);
			this.RectYHelper = false;
			this.isReady = true;
		}

		/// <summary>
		/// Must run after marquee, reportSource and ColorHolder are created in BuildVisuals, since
		/// it dereferences all three; each read falls back to the given default when its key is
		/// absent.
		/// </summary>
		private void InitializeScene()
		{
			this.idleSeconds = FontFactory.Api.GetDouble("BuildPlateLargeX", 1.0);
			this.deltaX = FontFactory.Api.GetDouble("BuildPlateLargeY", 10.0);
			this.deltaY = FontFactory.Api.GetDouble("BuildPlateLargeZ", 10.0);
			this.deltaZ = FontFactory.Api.GetDouble("BuildPlateSmallX", 10.0);
			this.depthOffset = FontFactory.Api.GetDouble("BuildPlateSmallY", 5.0);
			this.lastScaleY = FontFactory.Api.GetDouble("BuildPlateSmallZ", 2.0);
			this.lastSkew = FontFactory.Api.GetDouble("ExtrusionBoxSmallX", 2.0);
			this.extentX = FontFactory.Api.GetDouble("ExtrusionBoxSmallY", 5.0);
			this.extentY = FontFactory.Api.GetDouble("ExtrusionBoxSmallZ", 5.0);
			// PublishState writes the marquee tint under PanAndSelectionBoxColor, a key this
			// method does not read; the tint set here comes from ColorConverter instead.
			this.marquee.SetTint(ColorConverter.GetColor(756, 663));
			PolygonChart chart = this.marquee;
			float alpha = 0.7f;
			Color bottom = ColorConverter.GetColor(233, 138);
			float red = ScriptEditorWindow2.ReadRed(ref bottom, 31, 120);
			Color bottom2 = ColorConverter.GetColor(368, 275);
			float green = SpriteList.GetScaledGreen(ref bottom2, 190, 245);
			Color bottom3 = ColorConverter.GetColor(130, 225);
			// The border colour is built from alpha 0.7 and three channel values, each taken from
			// its own converted colour.
			chart.SetBorderColor(BrushFactory.FromScRgb(alpha, red, green, SpriteList.GetScaledBlue(ref bottom3, 217, 201), 800, 806));
			this.lastGridStep = FontFactory.Api.GetInt("WidthFindMeLaserPointer", 4);
			this.reportSource.ZIndex = FontFactory.Api.GetInt("MarkerColorPointer", 2);
			this.reportSource.Column = FontFactory.Api.GetInt("TextColorPointer", 2);
			this.reportSource.Width = FontFactory.Api.GetDouble("InformationFontSize", 10.0);
			this.reportSource.Height = FontFactory.Api.GetDouble("ToolpathFontSize", 10.0);
			// These two colours replace the ones BuildVisuals assigned just before calling this
			// method, so stored values take precedence over the build's defaults.
			this.ColorHolder.BaseColor = FontFactory.Api.GetColor("Shell_text_line_color", DrawingImporter.MakeColor(170, 170, 170, 405, 481));
			this.ColorHolder.HighlightColor = FontFactory.Api.GetColor("Shell_background_color_2", Color.FromRgb(200, 200, 200));
			this.isInitialized = FontFactory.Api.GetBool("ShowFindMePointer", true);
			this.isHovering = FontFactory.Api.GetBool("ShowJogPointer", true);
		}

		/// <summary>
		/// Uses the same keys and fields as InitializeScene, so a close-then-open round-trips the
		/// values. OnHostTick calls it before ReleaseResources, because teardown disposes marquee,
		/// reportSource and ColorHolder and nulls ColorHolder.
		/// </summary>
		private void PublishState()
		{
			FontFactory.Api.SetValue("BuildPlateLargeX", this.idleSeconds);
			FontFactory.Api.SetValue("BuildPlateLargeY", this.deltaX);
			FontFactory.Api.SetValue("BuildPlateLargeZ", this.deltaY);
			FontFactory.Api.SetValue("BuildPlateSmallX", this.deltaZ);
			FontFactory.Api.SetValue("BuildPlateSmallY", this.depthOffset);
			FontFactory.Api.SetValue("BuildPlateSmallZ", this.lastScaleY);
			FontFactory.Api.SetValue("ExtrusionBoxSmallX", this.lastSkew);
			FontFactory.Api.SetValue("ExtrusionBoxSmallY", this.extentX);
			FontFactory.Api.SetValue("ExtrusionBoxSmallZ", this.extentY);
			FontFactory.Api.SetValue("PanAndSelectionBoxColor", this.marquee.GetTint());
			FontFactory.Api.SetValue("WidthFindMeLaserPointer", this.lastGridStep);
			FontFactory.Api.SetValue("MarkerColorPointer", this.reportSource.ZIndex);
			FontFactory.Api.SetValue("TextColorPointer", this.reportSource.Column);
			FontFactory.Api.SetValue("InformationFontSize", this.reportSource.Width);
			FontFactory.Api.SetValue("ToolpathFontSize", this.reportSource.Height);
			FontFactory.Api.SetValue("Shell_text_line_color", this.ColorHolder.BaseColor);
			FontFactory.Api.SetValue("Shell_background_color_2", this.ColorHolder.HighlightColor);
			FontFactory.Api.SetValue("ShowFindMePointer", this.isInitialized);
			FontFactory.Api.SetValue("ShowJogPointer", this.isHovering);
		}

		/// <summary>
		/// Re-applied after every content refresh and reset, as well as at build time, so the
		/// viewport's render state is set again after the content changes.
		/// </summary>
		private void ConfigureAxes()
		{
			this.Display.LightingEnabled(false);
			this.Display.DepthEnabled(true);
			this.Display.CullMode(DisplayMode.Clockwise);
			this.Display.AlphaTestEnabled(true);
			this.Display.SourceBlend(RenderState2.InverseDestinationColor);
			this.Display.SetDisplayMode(RenderState2.DestinationAlpha);
		}

		/// <summary>
		/// Order matters here. The camera must exist before its events are hooked and the saved
		/// origin and zoom restored. The three render states must exist before any tool or adorner
		/// that takes them. InitializeScene must come after marquee, reportSource and ColorHolder,
		/// and the action bar after InitializeScene.
		/// </summary>
		private void BuildVisuals()
		{
			this.ConfigureAxes();
			// Registers OnHostTick as the host's close handler, which is what saves settings and
			// triggers teardown.
			this.Display.AddClosed(new EventHandler(this.OnHostTick));
			this.Display.SetCamera(this.Model = new PlotView(this.Display));
			this.Display.Camera().Scrolled += new EventHandler(this.UpdateActionBar);
			this.Display.Camera().Zoomed += new EventHandler(this.HandleActionBarChanged);
			this.Model.Origin = this.viewportBounds;
			this.Model.Zoom(this.viewportScale);
			this.ColorHolder = new GridRenderer(this.Display);
			this.ColorHolder.BaseColor = DrawingImporter.MakeColor(170, 170, 170, 479, 427);
			this.ColorHolder.HighlightColor = DrawingImporter.MakeColor(200, 200, 200, 40, 92);
			this.ColorHolder.BuildVertices();
			this.PointerStart = this.Display.CreateState();
			// Both pointer states are capped at 512 vertices each; anchor is left at its default
			// capacity.
			this.PointerStart.MaxVertexCount(512);
			this.PointerEnd = this.Display.CreateState();
			this.PointerEnd.MaxVertexCount(512);
			this.anchor = this.Display.CreateState();
			this.horizontalGuide = new TargetAdorner(new Point3D(0.0, 0.0, 0.0), this.anchor);
			this.rightCamera = new TargetAdorner(new Point3D(0.0, 0.0, 0.0), this.anchor);
			this.boundsTracker = new CrossAdorner(this.anchor);
			this.marquee = new PolygonChart(new System.Windows.Rect(0.0, 0.0, 0.0, 0.0), this.anchor);
			this.marquee.SetShowLabels(true);
			this.marquee.SetTint(Shape2.DefaultBackground);
			// actionBar is null on the first build and after ReleaseResources, so this branch only
			// hides a bar that is still alive.
			if (this.actionBar != null)
			{
				this.actionBar.SetIsVisible(false);
			}
			// The page model and palette may not be assigned yet; when they are, they are bound to
			// the fresh render states here, and again on each content refresh.
			if (this.canvasModel != null)
			{
				this.canvasModel.SetGeometry(this.PointerStart);
			}
			if (this.commander != null)
			{
				this.commander.SetTemplate(this.PointerEnd);
			}
			this.anchorShape = new CurveTool(this.PointerStart);
			this.cursorShape = new ChartPanel(this.PointerStart);
			this.cursorShape.SetPointerState(this.canvasModel);
			this.zoomTool = new ConnectorGroup(this.PointerStart);
			this.rotateTool = new TrailVisual(this.PointerStart);
			this.splineTool = new SplineTool(this.PointerStart);
			this.projectionTool = new GraphLayer(this.PointerStart);
			this.scaleShape = new PlanarSketchTool(this.PointerStart);
			this.displayTool = new RectangleAnnotation(this.PointerStart);
			this.measureTool = new ViewportLayer(this.PointerStart);
			this.measureTool.SetModel(this.canvasModel);
			this.pickTool = new RouteConnector(this.PointerStart);
			this.pickTool.SetStyle(this.canvasModel);
			this.cutTool = new AngularDimensionTool(this.PointerStart);
			this.clipTool = new Trail3DVisual(this.PointerStart);
			this.taskRunner = new ListElement(this.canvasModel, this.PointerStart);
			this.progressRunner = new RotatingElement(this.canvasModel, this.PointerStart);
			this.gridState = new DialogElement(this.canvasModel, this.PointerStart);
			this.reportSource = new OverlayLayer(this.canvasModel, this.PointerStart);
			this.cameraLeft = new SplineCurve2(this.PointerStart);
			this.cameraRight = new SplineCurve2(this.PointerStart);
			this.cameraLeft.SetTint(Shape2.DefaultBackground);
			this.cameraRight.SetTint(Shape2.DefaultBackground);
			// Both camera curves start collapsed onto the default point.
			this.cameraLeft.SetEndpoints(default(Point3D), default(Point3D));
			this.cameraRight.SetEndpoints(default(Point3D), default(Point3D));
			this.leftMesh = new ResizeAdorner(this.anchor);
			this.rightMesh = new ResizeAdorner(this.anchor);
			this.leftMesh.SetIsVisible(false);
			this.rightMesh.SetIsVisible(false);
			this.leftMesh.SetNeedsUpdate(false);
			this.rightMesh.SetNeedsUpdate(false);
			// Each resize adorner is seeded with one point at the default position and starts
			// hidden.
			this.leftMesh.AddPoint(default(Point3D));
			this.rightMesh.AddPoint(default(Point3D));
			this.gridBuilder = new PathRenderer(this.anchor);
			// Arms ReleaseResources; without this the next teardown would do nothing and leak
			// every object created above.
			this.isRotating = true;
			Logger.Write("INIT");
			this.SetPreviewNode(null);
			this.InitializeScene();
			// Created only now so that it receives the idleSeconds value just loaded from
			// settings.
			this.actionBar = new ArcShape(new Point3D(-50.0, -50.0, 0.0), 297.0, 210.0, this.idleSeconds, this.anchor);
			this.Model.Rescale(-1, false);
			this.Model.Rescale(1, false);
			this.labelLayer = new LineRenderer2(this.anchor);
		}

		/// <summary>
		/// Reachable from both OnViewportChanged and OnHostTick; the isRotating guard makes later
		/// calls no-ops until the next build. Camera origin and zoom are saved first, while the
		/// camera is still alive.
		/// </summary>
		private void ReleaseResources()
		{
			if (this.isRotating)
			{
				this.isRotating = false;
				if (this.ColorHolder != null)
				{
					this.ColorHolder.Dispose();
					this.ColorHolder = null;
				}
				this.viewportBounds = this.Display.Camera().Origin;
				this.viewportScale = this.Display.Camera().Zoom();
				// Removing a newly constructed delegate still unhooks the handler, because
				// delegates compare equal by target and method.
				this.Display.Camera().Scrolled -= new EventHandler(this.UpdateActionBar);
				this.Display.Camera().Zoomed -= new EventHandler(this.HandleActionBarChanged);
				// These static caches are shared by every instance of their classes and are
				// cleared here and on each content refresh.
				ResizeAdorner.ClearSharedGroup();
				LineAdorner.ClearCache();
				ShapeVisual.ResetAll();
				Connector2.ClearCaches();
				TargetAdorner.ClearHandleGroup();
				this.cameraLeft.GetIsVisible();
				this.cameraRight.GetIsVisible();
				this.boundsTracker.Dispose();
				if (this.actionBar != null)
				{
					this.actionBar.Dispose();
					this.actionBar = null;
				}
				this.marquee.Dispose();
				this.anchorShape.Dispose();
				this.cursorShape.Dispose();
				this.zoomTool.Dispose();
				this.rotateTool.Dispose();
				this.splineTool.Dispose();
				this.projectionTool.Dispose();
				this.scaleShape.Dispose();
				this.displayTool.Dispose();
				this.measureTool.Dispose();
				this.pickTool.Dispose();
				this.cutTool.Dispose();
				this.clipTool.Dispose();
				this.taskRunner.Dispose();
				this.progressRunner.Dispose();
				this.gridState.Dispose();
				this.reportSource.Dispose();
				this.pendingNodes.Clear();
				// The render states are released after every tool built on them, and each field is
				// set to null so a second teardown, or a later refresh, does not reuse a disposed
				// state.
				if (this.PointerStart != null)
				{
					this.PointerStart.Dispose();
					this.PointerStart = null;
				}
				if (this.anchor != null)
				{
					this.anchor.Dispose();
					this.anchor = null;
				}
				if (this.PointerEnd != null)
				{
					this.PointerEnd.Dispose();
					this.PointerEnd = null;
				}
				this.gridBuilder.Dispose();
				// canvasModel is dereferenced here without a check, so a page model must be
				// assigned before teardown runs.
				using (List<PrintSettings>.Enumerator enumerator = this.canvasModel.GetStyles().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						PrintSettings current = enumerator.Current;
						current.ReleaseVisual();
					}
				}
				Logger.Write("RESET-ALL");
				this.labelLayer.Reset();
			}
		}

		/// <summary>
		/// The sender must be a D3DViewportBase, or the cast throws before anything is built; the
		/// display is locked only after the build completes.
		/// </summary>
		public void OnHostAttached(object sender, EventArgs e)
		{
			this.Display = (D3DViewportBase)sender;
			this.BuildVisuals();
			// Built, the view redraws on the page model's changes (OnPageModelChanged), as
			// SceneViewport marks itself initialized at the end of its host set-up.
			this.IsInitialized = true;
			this.Display.Lock();
		}

		/// <summary>
		/// isScaling is set on the first call and never cleared by this code, so settings are
		/// published and resources released once for the controller's lifetime. Publishing comes
		/// before release because release disposes the objects being read.
		/// </summary>
		private void OnHostTick(object sender, EventArgs e)
		{
			if (!this.isScaling)
			{
				this.isScaling = true;
				this.eventSource.Dispose();
				this.PublishState();
				this.ReleaseResources();
			}
		}

		/// <summary>
		/// Tears down without rebuilding; nothing here calls BuildVisuals again.
		/// </summary>
		public void OnViewportChanged(object sender, EventArgs e)
		{
			this.ReleaseResources();
		}

		/// <summary>
		/// Unless locked, it reports the preview message and resets BoundsMath. It then rebinds the
		/// model and palette to the current render states, clears the shared adorner caches and
		/// points every style's Source at the anchor state. The foreach needs canvasModel non-null,
		/// although the earlier use is guarded.
		/// </summary>
		public void OnContentRefresh(object sender, EventArgs e)
		{
			if (!this.isLocked)
			{
				this.RaiseWithMessage(Localizer.ResourceLookup.GetString("Preview"));
				BoundsMath.Reset();
				if (this.canvasModel != null)
				{
					this.canvasModel.SetGeometry(this.PointerStart);
				}
				if (this.commander != null)
				{
					this.commander.SetTemplate(this.PointerEnd);
				}
				ResizeAdorner.ClearSharedGroup();
				LineAdorner.ClearCache();
				ShapeVisual.ResetAll();
				foreach (PrintSettings current in this.canvasModel.GetStyles())
				{
					current.Source = this.anchor;
				}
				this.RaiseQuietly();
			}
			// The lock is cleared and render state re-applied whether or not the refresh ran.
			this.isLocked = false;
			this.ConfigureAxes();
		}

		/// <summary>
		/// Clears a pending lock without rebinding anything, so a later refresh will run in full.
		/// </summary>
		public void OnContentReset(object sender, EventArgs e)
		{
			this.isLocked = false;
			this.ConfigureAxes();
		}

		public ViewportBase GetView()
		{
			return this.Model;
		}

		/// <summary>
		/// False when no page model is assigned; otherwise the model decides.
		/// </summary>
		public bool HasSelection()
		{
			return this.canvasModel != null && this.canvasModel.HasSelection();
		}

		/// <summary>
		/// Reaches the same canvasModel through the Target getter.
		/// </summary>
		public LayoutBase GetDocument()
		{
			return this.Target;
		}

		/// <summary>
		/// The window's edition and edit-mode switches (SetEditMode, SetViewMode, SetEditMode2)
		/// change the menus and the viewer around the canvas; the grid flag (SetHighlighted) stays
		/// the viewer's grid toggle's, so the canvas is only drawn again.
		/// </summary>
		public void EnterEditMode()
		{
			this.RefreshDisplay(true);
		}

		public void EnterViewMode()
		{
			this.RefreshDisplay(true);
		}

		/// <summary>
		/// Attaching and detaching both only force a redraw, through the view-mode and edit-mode
		/// entry points respectively.
		/// </summary>
		public void Attach()
		{
			this.EnterViewMode();
		}

		public void Detach()
		{
			this.EnterEditMode();
		}

		/// <summary>
		/// Breaks off the running tool and returns the canvas to selecting, as OpenDocument does
		/// before a load (ResetView); ResetTool's mode would leave the canvas in the replace
		/// edit after a cancelled open.
		/// </summary>
		public void Stop()
		{
			this.ResetView();
		}
	}
}
