/*
 * Builds and tears down the render state, overlay shapes and tool objects of a path-editing
 * controller on a SceneRenderer. OnLoaded stores the sender as the renderer and calls BuildScene.
 * BuildScene sets render flags, creates the viewport and three state blocks, binds handles and
 * tools to those blocks, loads persisted values through InitializeTraces and creates host last.
 * Teardown runs through ReleaseResources, either once from OnCameraChanged after SaveSettings or
 * directly from OnSettingsChanged; the isResizing flag keeps it from running twice for one build.
 * Most public accessors read or write a single flag, while a few forward to host.
 */
using global::System;

using global::System.Collections.Generic;

using global::System.Linq;

using global::System.Text;

using System.Windows.Media;

using System.Windows.Media.Media3D;

using System.Windows;


#pragma warning disable

namespace Geometry
{
    public partial class CameraController : BaseTool, CipherBase
    {
        private bool Notify;
        private bool isDirty2;
        private bool isHovering;
        /// <summary>
        /// Once-only guard for OnCameraChanged; no shown code resets it, so teardown through that
        /// handler happens at most once per instance.
        /// </summary>
        private bool isSnapping2;
        /// <summary>
        /// Set true at the end of BuildScene and cleared at the start of ReleaseResources, so each
        /// build is released at most once, whichever handler triggers it.
        /// </summary>
        private bool isResizing;
        /// <summary>
        /// While false, OnDataChanged runs its full rebind; OnDataChanged and OnLayoutChanged both
        /// set it back to false.
        /// </summary>
        private bool isAxisVisible;
        private bool isBusy;
        private bool hasPendingChange;
        private bool isDirty;
        private Point lastMousePosition;
        /// <summary>
        /// Third state block, separate from primaryBuffer and secondaryBuffer; handles, legend,
        /// cornerGizmo, host, historyLog, animationClock and every page draw into it, and
        /// ReleaseResources disposes it and sets it to null.
        /// </summary>
        private BufferManager camera;
        private int activeIndex;
        private PathNode activeNode;
        private List<PathNode> selectedItems;
        private DiamondShape handleA;
        private DiamondShape handleB;
        private ShapeMarker edgeHandleA;
        private ShapeMarker edgeHandleB;
        private CrossShape legend;
        private PathSampler axisLineX;
        private PathSampler axisLineY;
        private bool hasPendingUpdate;
        /// <summary>
        /// Created at the end of BuildScene, so the accessors that forward to it need a built
        /// scene.
        /// </summary>
        private ScalablePath host;
        private Point3D cameraPosition;
        private bool hasTarget;
        private bool isSnapping;
        private bool isBoxSelecting;
        private bool isAnimating;
        private bool isCameraLinked;
        private PolylineSeries cornerGizmo;
        private bool isLocked;
        private DiagramDocument overlay;
        private Point dragStartPoint;
        private CurvePathBuilder selection;
        private ElementList elements;
        private ToolpathGenerator binder;
        private EntryCollection groupNodes;
        private PathNode activeItem;
        private PathNode activeItem2;
        private int activeIndex2;
        private bool TextHelper;
        private ChartElement activeHandle;
        private ChartElement activeTool;
        private PathRendererBase activeTool2;
        private CurveTool previousSegment;
        private ChartPanel labelRenderer;
        private GeometryBuilder arcTool;
        private PolylineVisual3D axisRenderer;
        private SplineTool legendRenderer;
        private TrajectoryView curveTool;
        private CurveEditor fillTool;
        private ShapeSketch joinTool;
        private ShapeBase curve;
        private ShapeGroup axisModel;
        private SpinningShape angleTrack;
        private PromptShape gridLayer;
        private TextStyle labelLayer;
        private SceneController cornerTool;
        private DimensionAnnotation textTool;
        private PathRenderer2 imageTool;
        private PathSeries3D groupTool;
        private double cameraDistance;
        private DragPhase state;
        /// <summary>
        /// Scale given to host when it is created; SetXScale keeps it equal to host.Scale so that
        /// SaveSettings persists the current value.
        /// </summary>
        private double startLength;
        private double angleYaw;
        private double anglePitch;
        private double angleRoll;
        private double anglePhase;
        private double angleSpin;
        private double offsetY;
        private double depthOffset;
        private double scaleY;
        private int lastSnapIndex;
        private bool hasSelection;
        private PathNode hoveredSeries;
        private List<PathNode> hoverItems;
        private bool isAttached;
        private bool isMoving;
        private bool isPanning;
        private bool isMultiSelect;
        /// <summary>
        /// Together with cameraZoom, holds the viewport origin and scale between a release and the
        /// next build; ReleaseResources copies them from the camera and BuildScene writes them
        /// back.
        /// </summary>
        private Point3D selectionStart;
        private SpiralPlotter historyLog;
        private Point3D selectionEnd;
        private double cameraZoom;
        private bool isPendingRelease;
        private PathRenderer animationClock;

        public void SetGridVisible(bool value)
        {
            this.Notify = value;
        }

        public bool GetLabelsVisible()
        {
            return this.isHovering;
        }

        public void SetLabelsVisible(bool value)
        {
            this.isHovering = value;
        }

        public void SetAxisVisible(bool value)
        {
            this.isAxisVisible = value;
        }

        public Point GetLastMousePosition()
        {
            return this.lastMousePosition;
        }

        public bool GetSelectionEnabled()
        {
            return this.isCameraLinked;
        }

        /// <summary>
        /// Besides storing the flag, shows or hides host; host is created in BuildScene, so call
        /// this only after the scene is built.
        /// </summary>
        public void SetSelectionEnabled(bool value)
        {
            this.isCameraLinked = value;
            this.host.SetVisible(value);
        }

        public double GetXScale()
        {
            return this.host.Scale;
        }

        /// <summary>
        /// Writes both host.Scale and startLength, so the value is saved and used when host is
        /// created on the next build.
        /// </summary>
        public void SetXScale(double value)
        {
            this.host.Scale = value;
            this.startLength = value;
        }

        public override CadObject GetSceneNode()
        {
            return this.selection;
        }

        /// <summary>
        /// The base runs first, then the node is cast to CurvePathBuilder; another type throws
        /// InvalidCastException, while null passes the cast and goes to AttachModel.
        /// </summary>
        public override void SetSceneNode(CadObject value)
        {
            base.SetSceneNode(value);
            this.AttachModel((CurvePathBuilder)value);
        }

        public override Workbook GetWorkbook()
        {
            return this.binder;
        }

        /// <summary>
        /// The base setter is not called; the value is cast to ToolpathGenerator and handed to
        /// AttachDataset, and any other type throws InvalidCastException.
        /// </summary>
        public override void SetWorkbook(Workbook value)
        {
            this.AttachDataset((ToolpathGenerator)value);
        }

        public bool GetSeriesVisible()
        {
            return this.hasPendingUpdate;
        }

        public void SetSeriesVisible(bool value)
        {
            this.hasPendingUpdate = value;
        }

        public void SetTooltipEnabled(bool value)
        {
            this.isAnimating = value;
        }

        /// <summary>
        /// Idle requires three things: no drag phase, no activeTool2 and no curve. For example,
        /// with state None and activeTool2 set, it returns false before curve is checked.
        /// </summary>
        public override bool IsIdle()
        {
            if (this.state != DragPhase.None)
            {
                return false;
            }
            if (this.activeTool2 != null)
            {
                return false;
            }
            return this.curve == null;
        }

        public bool GetIsWireframe()
        {
            return this.hasSelection;
        }

        public bool GetIsLightingOn()
        {
            return this.isSnapping;
        }

        public PathRenderer GetAnimationClock()
        {
            return this.animationClock;
        }

        /// <summary>
        /// Sets defaults that hold until BuildScene and InitializeTraces run; selectionEnd at the
        /// origin and cameraZoom 1.0 become the viewport's first origin and scale.
        /// </summary>
        public CameraController()
            : base()
        {
            this.colorBar = null;
            this.activeIndex = 0;
            this.elements = new ElementList();
            this.selectedItems = new List<PathNode>();
            this.cameraDistance = 10.0;
            this.angleYaw = 10.0;
            this.state = DragPhase.None;
            this.hoverItems = new List<PathNode>();
            this.enabled = true;
            this.cameraZoom = 1.0;
            this.selectionEnd = new Point3D(0.0, 0.0, 0.0);
            this.isDirty2 = false;
            this.Notify = true;
        }

        /// <summary>
        /// Loads persisted values from PropertyBag2, with each call's second argument as the
        /// fallback, for example 1.0 for startLength and 4 for lastSnapIndex. It writes into
        /// cornerGizmo, labelLayer and colorBar, so it must run after BuildScene has created them.
        /// </summary>
        private void InitializeTraces()
        {
            this.startLength = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871139905), 1.0);
            this.angleYaw = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871139904), 10.0);
            this.anglePitch = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871139911), 10.0);
            this.angleRoll = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871139910), 10.0);
            this.anglePhase = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871139909), 5.0);
            this.angleSpin = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871139908), 2.0);
            this.offsetY = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871139931), 2.0);
            this.depthOffset = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871139930), 5.0);
            this.scaleY = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871139929), 5.0);

            // The fill uses alpha 0.7, with its red, green and blue channels taken from three
            // separate preset colors.
            this.cornerGizmo.SetColor(OperationList.GetPresetColor(959, 961));
            Color redSource = OperationList.GetPresetColor(678, 728);
            float red = PolygonShape.GetRedChannel(ref redSource, 572, 576);
            Color greenSource = OperationList.GetPresetColor(569, 583);
            float green = OperationList.GetGreenChannel(ref greenSource, 632, 546);
            Color blueSource = OperationList.GetPresetColor(205, 179);
            this.cornerGizmo.FillColor(InputDialog.CreateColor(0.7f, red, green, RouteOverlay.GetBlueScale(ref blueSource, 568, 570), 965, 978));

            this.lastSnapIndex = PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecodeString(1390533606), 4);
            this.labelLayer.SetWeight(PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecryptString4(1188681414), 2));
            this.labelLayer.SetColumns(PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecryptString3(871139928), 2));
            this.labelLayer.SetSpacing(PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986530), 10.0));
            this.labelLayer.SetMargin(PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString(428063028), 10.0));
            // These persisted colors replace the fixed grays that BuildScene gave colorBar just
            // before Rebuild.
            this.colorBar.StartColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecodeString4(978986529), ArcGeometry.ColorFromRgb(170, 170, 170, 459, 424));
            this.colorBar.EndColor = PropertyBag2.Instance.GetColorOrDefault(StringDecoder.DecryptString4(1188681465), Color.FromRgb(200, 200, 200));

            // Backs GetSeriesVisible and SetTooltipEnabled; both default to true when nothing is
            // stored.
            this.hasPendingUpdate = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeText(1401823194), true);
            this.isAnimating = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString(1390533601), true);
        }

        /// <summary>
        /// Writes the tunable values back to PropertyBag2. It reads from cornerGizmo, labelLayer
        /// and colorBar, so it must run before ReleaseResources disposes them or sets colorBar to
        /// null, which is the order OnCameraChanged uses.
        /// </summary>
        private void SaveSettings()
        {
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871139905), this.startLength);
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533600), this.angleYaw);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428063029), this.anglePitch);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920046737), this.angleRoll);
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeText(1401823195), this.anglePhase);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871139908), this.angleSpin);
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533603), this.offsetY);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428063018), this.depthOffset);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920046736), this.scaleY);
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeText(1401823196), this.cornerGizmo.GetColor());
            PropertyBag2.Instance.SetValue(StringDecoder.ResolveCachedString(1265196585), this.lastSnapIndex);
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString3(1596659643), this.labelLayer.IsActive());
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428063019), this.labelLayer.IsDone());
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681464), this.labelLayer.GetSpacing());
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeText(1401823197), this.labelLayer.GetMargin());
            PropertyBag2.Instance.SetValue(StringDecoder.ResolveCachedString(1265196590), this.colorBar.StartColor);
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString(1390533602), this.colorBar.EndColor);
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString4(978986528), this.hasPendingUpdate);
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681467), this.isAnimating);
        }

        /// <summary>
        /// Sets a fixed set of renderer state values. BuildScene applies them first, and
        /// OnDataChanged and OnLayoutChanged apply them again at the end of every call.
        /// </summary>
        private void ConfigureLighting()
        {
            this.renderer.ZEnable = false;
            this.renderer.ZWrite = true;
            this.renderer.CullMode = CullMode.Clockwise;
            this.renderer.Specular = true;
            this.renderer.FillMode = CullMode2.Subtract;
            this.renderer.ShadeMode = CullMode2.Add;
        }

        /// <summary>
        /// Requires renderer to be set, as OnLoaded does before calling it.
        /// </summary>
        private void BuildScene()
        {
            this.ConfigureLighting();
            // Initialized is routed to OnCameraChanged, which saves settings and runs the
            // teardown.
            this.renderer.Initialized += new EventHandler(this.OnCameraChanged);
            this.viewport = new ViewportControl(this.renderer);
            this.renderer.Camera = this.viewport;

            // ReleaseResources makes the reverse pair of calls on the camera.
            this.renderer.Camera.AddChanged(new EventHandler(this.OnTimerTick));
            this.renderer.Camera.RemoveScaleChanged(new EventHandler(this.OnSourceChanged));
            // Restores the origin and scale captured by the last ReleaseResources, or the
            // constructor defaults on the first build.
            this.viewport.Origin = this.selectionEnd;
            this.viewport.Scale = this.cameraZoom;

            this.colorBar = new ColorBarRenderer(this.renderer);
            this.colorBar.StartColor = ArcGeometry.ColorFromRgb(170, 170, 170, 607, 572);
            this.colorBar.EndColor = ArcGeometry.ColorFromRgb(200, 200, 200, 620, 527);
            this.colorBar.Rebuild();

            // primaryBuffer feeds selection and the tools, and secondaryBuffer feeds binder; both
            // get a batch size of 512, while camera holds the overlay shapes.
            this.primaryBuffer = this.renderer.CreateStateBlock();
            this.primaryBuffer.MaxBatchSize2(512);
            this.secondaryBuffer = this.renderer.CreateStateBlock();
            this.secondaryBuffer.MaxBatchSize2(512);
            this.camera = this.renderer.CreateStateBlock();

            this.handleA = new DiamondShape(new Point3D(0.0, 0.0, 0.0), this.camera);
            this.handleB = new DiamondShape(new Point3D(0.0, 0.0, 0.0), this.camera);
            this.legend = new CrossShape(this.camera);
            this.cornerGizmo = new PolylineSeries(new Rect(0.0, 0.0, 0.0, 0.0), this.camera);
            this.cornerGizmo.IsSelected(true);
            this.cornerGizmo.SetColor(PathNode.MidColor);

            // A model or dataset attached before loading has its style or filter pointed at the
            // new blocks here.
            if (this.host != null)
            {
                this.host.SetVisible(false);
            }
            if (this.selection != null)
            {
                this.selection.Style = this.primaryBuffer;
            }
            if (this.binder != null)
            {
                this.binder.Filter(this.secondaryBuffer);
            }

            // Every tool draws into primaryBuffer, and several are bound to selection, which is
            // passed even when it is null.
            this.previousSegment = new CurveTool(this.primaryBuffer);
            this.labelRenderer = new ChartPanel(this.primaryBuffer);
            this.labelRenderer.SetPathWriter(this.selection);
            this.arcTool = new GeometryBuilder(this.primaryBuffer);
            this.axisRenderer = new PolylineVisual3D(this.primaryBuffer);
            this.legendRenderer = new SplineTool(this.primaryBuffer);
            this.curveTool = new TrajectoryView(this.primaryBuffer);
            this.fillTool = new CurveEditor(this.primaryBuffer);
            this.joinTool = new ShapeSketch(this.primaryBuffer);
            this.cornerTool = new SceneController(this.primaryBuffer);
            this.cornerTool.Source = this.selection;
            this.textTool = new DimensionAnnotation(this.primaryBuffer);
            this.textTool.SetLineStyle(this.selection);
            this.imageTool = new PathRenderer2(this.primaryBuffer);
            this.groupTool = new PathSeries3D(this.primaryBuffer);
            this.axisModel = new ShapeGroup(this.selection, this.primaryBuffer);
            this.angleTrack = new SpinningShape(this.selection, this.primaryBuffer);
            this.gridLayer = new PromptShape(this.selection, this.primaryBuffer);
            this.labelLayer = new TextStyle(this.selection, this.primaryBuffer);

            this.axisLineX = new PathSampler(this.primaryBuffer);
            this.axisLineY = new PathSampler(this.primaryBuffer);
            this.axisLineX.SetColor(PathNode.MidColor);
            this.axisLineY.SetColor(PathNode.MidColor);
            this.axisLineX.SetEndpoints(new Point3D(0.0, 0.0, 0.0), new Point3D(0.0, 0.0, 0.0));
            this.axisLineY.SetEndpoints(new Point3D(0.0, 0.0, 0.0), new Point3D(0.0, 0.0, 0.0));

            // The edge handles start hidden and inactive, each with one point at the origin.
            this.edgeHandleA = new ShapeMarker(this.camera);
            this.edgeHandleB = new ShapeMarker(this.camera);
            this.edgeHandleA.SetVisible(false);
            this.edgeHandleB.SetVisible(false);
            this.edgeHandleA.SetActive(false);
            this.edgeHandleB.SetActive(false);
            this.edgeHandleA.AddPoint(new Point3D(0.0, 0.0, 0.0));
            this.edgeHandleB.AddPoint(new Point3D(0.0, 0.0, 0.0));

            this.historyLog = new SpiralPlotter(this.camera);
            // Arms ReleaseResources for this build.
            this.isResizing = true;
            FileLogger.Acknowledge(StringDecoder.DecodeString(1390533533));
            this.SetPendingTarget(null);
            this.InitializeTraces();

            // Created last because it needs startLength from InitializeTraces; its corner is at
            // (-50, -50) and its size is 297 by 210.
            this.host = new ScalablePath(new Point3D(-50.0, -50.0, 0.0), 297.0, 210.0, this.startLength, this.camera);
            this.viewport.Recalculate(-1, false);
            this.viewport.Recalculate(1, false);
            this.animationClock = new PathRenderer(this.camera);
        }

        /// <summary>
        /// Tears down in an order that matters. First colorBar, then the viewport origin and scale
        /// are captured for the next build, then the event wiring is undone and the static shape
        /// caches are cleared. Next come the shapes and tools, then the state blocks they were
        /// built on, and last the page overlays.
        /// </summary>
        private void ReleaseResources()
        {
            if (!this.isResizing)
            {
                return;
            }
            this.isResizing = false;
            if (this.colorBar != null)
            {
                this.colorBar.Dispose();
                this.colorBar = null;
            }

            this.selectionEnd = this.renderer.Camera.Origin;
            this.cameraZoom = this.renderer.Camera.Scale;
            this.renderer.Camera.RemoveChanged(new EventHandler(this.OnTimerTick));
            this.renderer.Camera.AddScaleChanged(new EventHandler(this.OnSourceChanged));

            // Static caches shared by every instance of these shape types are cleared here, not
            // per object.
            ShapeMarker.ReleaseBuffer();
            ArrowShape.ClearCache();
            GeometricShape.ResetBuffers();
            ConnectorShape.ClearCache();
            DiamondShape.ReleaseBuffer();
            this.axisLineX.IsVisible();
            this.axisLineY.IsVisible();

            this.legend.Dispose();
            if (this.host != null)
            {
                this.host.Dispose();
                this.host = null;
            }

            this.cornerGizmo.Dispose();
            this.previousSegment.Dispose();
            this.labelRenderer.Dispose();
            this.arcTool.Dispose();
            this.axisRenderer.Dispose();
            this.legendRenderer.Dispose();
            this.curveTool.Dispose();
            this.fillTool.Dispose();
            this.joinTool.Dispose();
            this.cornerTool.Dispose();
            this.textTool.Dispose();
            this.imageTool.Dispose();
            this.groupTool.Dispose();
            this.axisModel.Dispose();
            this.angleTrack.Dispose();
            this.gridLayer.Dispose();
            this.labelLayer.Dispose();
            // Trails are cleared while primaryBuffer still exists, since it is disposed just
            // below.
            BallNode.ClearTrails(this.primaryBuffer);

            this.hoverItems.Clear();
            // Each block is set to null after disposal, so the null checks here and in BuildScene
            // see it as gone.
            if (this.primaryBuffer != null)
            {
                this.primaryBuffer.Dispose();
                this.primaryBuffer = null;
            }
            if (this.camera != null)
            {
                this.camera.Dispose();
                this.camera = null;
            }
            if (this.secondaryBuffer != null)
            {
                this.secondaryBuffer.Dispose();
                this.secondaryBuffer = null;
            }

            this.historyLog.Dispose();
            // Iterates selection's pages without a check, so a model must be attached.
            foreach (PageSetup page in this.selection.GetPages())
            {
                page.DisposeOverlay();
            }
            FileLogger.Acknowledge(StringDecoder.DecryptString(428063016));
            this.animationClock.Release();
        }

        /// <summary>
        /// The sender must be a SceneRenderer or the cast throws; once the scene is built, the
        /// first frame is rendered.
        /// </summary>
        public void OnLoaded(object sender, System.EventArgs e)
        {
            this.renderer = ((SceneRenderer)(sender));
            this.BuildScene();
            this.renderer.RenderFrame();
        }

        /// <summary>
        /// Runs its body once because of isSnapping2. Elements are disposed, settings are saved
        /// while their source objects still exist, and then resources are released.
        /// </summary>
        private void OnCameraChanged(object sender, System.EventArgs e)
        {
            if (this.isSnapping2)
            {
                return;
            }
            this.isSnapping2 = true;
            this.elements.Dispose();
            this.SaveSettings();
            this.ReleaseResources();
        }

        /// <summary>
        /// Releases without saving settings; if this build was already released, isResizing is
        /// false and the call returns at once.
        /// </summary>
        public void OnSettingsChanged(object sender, System.EventArgs e)
        {
            this.ReleaseResources();
        }

        /// <summary>
        /// When isAxisVisible is false, sets a status text, points selection and binder at the
        /// current blocks, clears the static caches, makes every page use the camera block and
        /// refreshes. Afterwards it always clears the flag and reapplies the render flags. For
        /// example, after SetAxisVisible(true), the next call skips the rebind and clears the flag,
        /// and the call after that rebinds.
        /// </summary>
        public void OnDataChanged(object sender, System.EventArgs e)
        {
            if (!this.isAxisVisible)
            {
                this.SetStatusText(DocumentManager.Catalog.GetString(StringDecoder.DecodeString2(417595658)));
                ControlHelpers.Initialize();
                if (this.selection != null)
                {
                    this.selection.Style = this.primaryBuffer;
                }
                if (this.binder != null)
                {
                    this.binder.Filter(this.secondaryBuffer);
                }
                ShapeMarker.ReleaseBuffer();
                ArrowShape.ClearCache();
                GeometricShape.ResetBuffers();
                foreach (PageSetup page in this.selection.GetPages())
                {
                    page.SetSource(this.camera);
                }
                this.RefreshView();
            }
            this.isAxisVisible = false;
            this.ConfigureLighting();
        }

        /// <summary>
        /// Does the same flag reset and render-flag refresh as the end of OnDataChanged, without
        /// the rebind, so the next OnDataChanged rebinds.
        /// </summary>
        public void OnLayoutChanged(object sender, System.EventArgs e)
        {
            this.isAxisVisible = false;
            this.ConfigureLighting();
        }
    }
}
