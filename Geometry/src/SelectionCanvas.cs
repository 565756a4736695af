/*
 * Hosts a 3D editing surface whose scene, tools and markers are built when the host surface loads
 * and torn down when it closes. OnLoaded stores the surface and calls InitializeScene, which sets
 * render state, creates the view, the render targets and every tool and marker, and then loads
 * persisted settings through ApplyDefaults. OnClosing runs only once: it saves settings and then
 * calls ReleaseResources, which disposes the same objects. The view origin and default scale are
 * copied back into fields on release, so the next InitializeScene restores them. OnUpdateRequested
 * and OnReset reapply render state, and OnUpdateRequested can also reattach tools to the current
 * render targets.
 */
using System;
using System.Collections.Generic;
namespace Geometry
{
	public partial class SelectionCanvas : StyledTextControl, IEditable
	{
		private bool isBusy;
		private bool IsLoaded;
		private bool isSnapping;
		/// <summary>
		/// Set the first time OnClosing runs, so later closing events skip the save and release.
		/// </summary>
		private bool isPanning;
		/// <summary>
		/// True from the end of InitializeScene until ReleaseResources starts, so a second release
		/// call does nothing.
		/// </summary>
		private bool isVisible;
		/// <summary>
		/// When false, OnUpdateRequested rebuilds tool bindings and shared caches before it
		/// reapplies render state. Both update handlers clear it.
		/// </summary>
		private bool NeedsRefresh;
		private bool IsDirty;
		private bool IsDragging;
		private bool IsHovering;
		private System.Windows.Point box;
		/// <summary>
		/// Render target created with the default capacity. The axis, cross, ring and wireframe
		/// markers draw into it, as does the overlay.
		/// </summary>
		private VertexBufferManager SceneCanvas;
		private int SelectedIndex;
		private DrawingItem RootNode;
		private List<DrawingItem> NodeList;
		private DiamondMarker XAxis;
		private DiamondMarker YAxis;
		private RingMarker StartHandle;
		private RingMarker EndHandle;
		private CrossMarker HudOverlay;
		private CurvePath LeftMarker;
		private CurvePath RightMarker;
		private bool IsPinned;
		private ZigzagPattern SidePanel;
		/// <summary>
		/// View origin and default scale, held across a release and a later InitializeScene.
		/// ReleaseResources reads them from the view, and InitializeScene writes them back.
		/// </summary>
		private System.Windows.Media.Media3D.Point3D CameraTarget;
		private bool IsAnimating;
		private bool IsEnabledState;
		private bool IsLocked;
		private bool IsDirtyView;
		private bool GeometryHelper;
		private GradientSeries ActiveOverlay;
		private bool isRefreshing;
		private DrawingDocument2 ViewCamera;
		private System.Windows.Point LastPoint;
		private ClusterBuilder ActiveTool;
		private ElementCollection CursorState;
		private OperationSet DataSource;
		private RecordCollection ActiveAnimator;
		private DrawingItem PrimaryNode;
		private DrawingItem SecondaryNode;
		private int ItemCount;
		private bool IsHighlighted;
		private ViewElement HoverTracker;
		private ViewElement DragTracker;
		private ToolPathBuilder ArmTrigger;
		private ArcTool TickerLabel;
		private RectangleTool BinderField;
		private LineBundle ScaleAxis;
		private PolylineTool RulerAxis;
		private SplineDrawTool LegendAxis;
		private CurveAnnotation Annotations;
		private AngleMeasureTool Gauge;
		private ArcGlyph Meter;
		private Tool Selection;
		private SelectionTool PlotTrackerField;
		private MeasureTool Zoom;
		private SpatialItem Pan;
		private ShapeItem MainToolbar;
		private SceneLayer2 Legend;
		private LabelOverlay Tooltip;
		private CuttingPathBuilder Highlighter;
		private TrailRenderer Crosshair;
		private double MinimumZoom;
		private SelectionCanvas.ViewState CurrentViewMode;
		/// <summary>
		/// Loaded and saved as a setting and passed to the side panel when it is built. SetScale
		/// writes it together with the panel's Scale.
		/// </summary>
		private double CurrentScale;
		private double StrokeWidth;
		private double Opacity;
		private double Padding;
		private double Margin;
		private double Offset;
		private double RowSpacing;
		private double ColumnSpacing;
		private double Tolerance;
		private int ColumnCount;
		private bool IsFrozen;
		private DrawingItem RootItem;
		private List<DrawingItem> ItemList;
		private bool IsFocused;
		private bool ShowLabels;
		private bool ShowTicks;
		private bool ShowTitle;
		private System.Windows.Media.Media3D.Point3D Origin;
		private TrailRenderer2 WireframeLayer;
		private System.Windows.Media.Media3D.Point3D FocusPoint;
		private double AnimationSpeed;
		private bool IsSnapped;
		private LineBatch Hint;
		public void SetIsReady(bool value)
		{
			this.isBusy = value;
		}
		public bool GetShowGrid()
		{
			return this.isSnapping;
		}
		public void SetShowGrid(bool value)
		{
			this.isSnapping = value;
		}
		public void SetNeedsRefresh(bool value)
		{
			this.NeedsRefresh = value;
		}
		public System.Windows.Point GetCursorPosition()
		{
			return this.box;
		}
		public bool GetIsBusy()
		{
			// Returns the flag that SetIsBusy writes, not the isBusy field that SetIsReady and the
			// constructor write.
			return this.GeometryHelper;
		}
		public void SetIsBusy(bool value)
		{
			this.GeometryHelper = value;
			// Needs SidePanel, which exists only after InitializeScene has run ApplyDefaults.
			this.SidePanel.Visible(value);
		}
		public double GetScale()
		{
			return this.SidePanel.Scale;
		}
		public void SetScale(double value)
		{
			double scale;
			// Assigns one value to both the panel and CurrentScale, so SaveSettings stores the
			// same scale the panel shows.
			this.SidePanel.Scale = (scale = value);
			this.CurrentScale = scale;
		}
		public override ModelBase GetForegroundBrush()
		{
			return this.ActiveTool;
		}
		public override void SetForegroundBrush(ModelBase value)
		{
			base.SetForegroundBrush(value);
			// The cast throws InvalidCastException for a model that is not a ClusterBuilder. A
			// null value passes the cast.
			this.AttachSource((ClusterBuilder)value);
		}
		public override Document2 GetBorderBrush()
		{
			return this.DataSource;
		}
		public override void SetBorderBrush(Document2 value)
		{
			// The base setter is not called here, unlike SetForegroundBrush. A non-OperationSet
			// value throws InvalidCastException.
			this.AttachTarget((OperationSet)value);
		}
		public bool GetIsPinned()
		{
			return this.IsPinned;
		}
		public void SetIsPinned(bool value)
		{
			this.IsPinned = value;
		}
		public void SetIsDirtyView(bool value)
		{
			this.IsDirtyView = value;
		}
		public override bool IsOverflowing()
		{
			// Returns true only when all three checks pass: the view mode is Idle, ArmTrigger is
			// null and Selection is null. Any one failing check returns false.
			if (this.CurrentViewMode != SelectionCanvas.ViewState.Idle)
			{
				return false;
			}
			if (this.ArmTrigger != null)
			{
				return false;
			}
			return this.Selection == null;
		}
		public bool GetIsActive()
		{
			return this.IsFrozen;
		}
		public bool GetIsEnabledState()
		{
			return this.IsEnabledState;
		}
		public LineBatch GetHint()
		{
			return this.Hint;
		}
		public SelectionCanvas()
		{
			this.ColorScheme = null;
			this.SelectedIndex = 0;
			this.CursorState = new ElementCollection();
			this.NodeList = new List<DrawingItem>();
			// These values are used until ApplyDefaults replaces StrokeWidth and the others with
			// stored settings. AnimationSpeed of 1.0 and the default (0,0,0) FocusPoint become the
			// view's starting scale and origin on the first InitializeScene.
			this.MinimumZoom = 10.0;
			this.StrokeWidth = 10.0;
			this.CurrentViewMode = SelectionCanvas.ViewState.Idle;
			this.ItemList = new List<DrawingItem>();
			this.IsUpdating = true;
			this.AnimationSpeed = 1.0;
			this.FocusPoint = default(System.Windows.Media.Media3D.Point3D);
			this.IsLoaded = false;
			this.isBusy = true;
		}
		private void ApplyDefaults()
		{
			System.Windows.Media.Color color;
			System.Windows.Media.Color color2;
			System.Windows.Media.Color color3;
			// Each setting is read under its own key, and the second argument is used when no
			// value is stored. For example, a store with no margin entry leaves Margin at 5.0.
			this.CurrentScale = SettingsStore2.FieldAccessor.GetNumber(StringDecoder.DecryptString(1890623787), 1.0);
			this.StrokeWidth = SettingsStore2.FieldAccessor.GetNumber(StringDecoder.DecryptString(1890623784), 10.0);
			this.Opacity = SettingsStore2.FieldAccessor.GetNumber(StringDecoder.DecryptString(1890623785), 10.0);
			this.Padding = SettingsStore2.FieldAccessor.GetNumber(StringDecoder.DecryptString(1890623782), 10.0);
			this.Margin = SettingsStore2.FieldAccessor.GetNumber(StringDecoder.DecryptString(1890623783), 5.0);
			this.Offset = SettingsStore2.FieldAccessor.GetNumber(StringDecoder.DecryptString(1890623780), 2.0);
			this.RowSpacing = SettingsStore2.FieldAccessor.GetNumber(StringDecoder.DecryptString(1890623781), 2.0);
			this.ColumnSpacing = SettingsStore2.FieldAccessor.GetNumber(StringDecoder.DecryptString(1890623778), 5.0);
			this.Tolerance = SettingsStore2.FieldAccessor.GetNumber(StringDecoder.DecryptString(1890623779), 5.0);
			// ActiveOverlay, MainToolbar and ColorScheme must already exist, so this method runs
			// only after InitializeScene has built them.
			this.ActiveOverlay.Color(MotionBridge.ResolveColor(770, 885));
			GradientSeries overlay = this.ActiveOverlay;
			float alpha = 0.7f;
			color = MotionBridge.ResolveColor(13, 122);
			float red = Sine.GetScR(ref color, 763, 689);
			color2 = MotionBridge.ResolveColor(260, 371);
			float green = MultiSelectTreeView.GetScaledGreen(ref color2, 114, 83);
			color3 = MotionBridge.ResolveColor(1006, 921);
			// Builds the fill at 0.7 alpha from three channel values, each taken from a different
			// resolved color.
			overlay.SetFillColor(EditorControl.CreateColor(alpha, red, green, ItemTreePanel.ReadScaledBlue(ref color3, 464, 406), 60, 68));
			this.ColumnCount = SettingsStore2.FieldAccessor.GetIntValue(StringDecoder.Decrypt(957506553), 4);
			// These calls push stored values straight into the toolbar instead of into fields, so
			// SaveSettings reads them back from the toolbar.
			this.MainToolbar.SetOrder(SettingsStore2.FieldAccessor.GetIntValue(StringDecoder.DecodeString3(1540053077), 2));
			this.MainToolbar.SetDepth(SettingsStore2.FieldAccessor.GetIntValue(StringDecoder.DecryptString(1890623776), 2));
			this.MainToolbar.SetWidth(SettingsStore2.FieldAccessor.GetNumber(StringDecoder.DecodeString4(1467999115), 10.0));
			this.MainToolbar.SetHeight(SettingsStore2.FieldAccessor.GetNumber(StringDecoder.DecodeString5(1434660813), 10.0));
			this.ColorScheme.SetStartColor(SettingsStore2.FieldAccessor.GetColorValue(StringDecoder.DecodeString4(1467999114), ColorFactory.ColorFromRgb(170, 170, 170, 913, 918)));
			this.ColorScheme.SetEndColor(SettingsStore2.FieldAccessor.GetColorValue(StringDecoder.DecodeString3(1540053078), System.Windows.Media.Color.FromRgb(200, 200, 200)));
			this.IsPinned = SettingsStore2.FieldAccessor.GetBoolean(StringDecoder.DecodeString(540081754), true);
			this.IsDirtyView = SettingsStore2.FieldAccessor.GetBoolean(StringDecoder.Decrypt(957506552), true);
		}
		private void SaveSettings()
		{
			// Must run while ActiveOverlay, MainToolbar and ColorScheme still exist.
			// ReleaseResources disposes them and sets ColorScheme to null, so OnClosing calls this
			// first.
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecryptString(1890623787), this.CurrentScale);
			SettingsStore2.FieldAccessor.Put(StringDecoder.Decrypt(957506555), this.StrokeWidth);
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecodeString5(1434660814), this.Opacity);
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecryptString2(687115420), this.Padding);
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecodeString(540081753), this.Margin);
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecryptString(1890623780), this.Offset);
			SettingsStore2.FieldAccessor.Put(StringDecoder.Decrypt(957506554), this.RowSpacing);
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecodeString5(1434660815), this.ColumnSpacing);
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecryptString2(687115423), this.Tolerance);
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecodeString(540081752), this.ActiveOverlay.Color());
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecodeString6(224053884), this.ColumnCount);
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecodeString2(1906432769), this.MainToolbar.IsReady());
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecodeString5(1434660808), this.MainToolbar.IsPending());
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecodeString3(1540053079), this.MainToolbar.GetWidth());
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecodeString(540081735), this.MainToolbar.GetHeight());
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecodeString6(224053883), this.ColorScheme.GetStartColor());
			SettingsStore2.FieldAccessor.Put(StringDecoder.Decrypt(957506456), this.ColorScheme.GetEndColor());
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecodeString4(1467999113), this.IsPinned);
			SettingsStore2.FieldAccessor.Put(StringDecoder.DecodeString3(1540053072), this.IsDirtyView);
		}
		private void ConfigureRenderer()
		{
			// Disables lighting, enables depth testing and turns on alpha blending with fixed
			// factors. Both update handlers call it again so this state is restored.
			this.Surface.EnableLighting(false);
			this.Surface.EnableDepthTest(true);
			this.Surface.SetCulling(BlendMode.Standard);
			this.Surface.EnableAlphaBlend(true);
			this.Surface.SetBlendSource(ChartOption.InverseDestinationColor);
			this.Surface.SetCachedState(ChartOption.DestinationAlpha);
		}
		private void InitializeScene()
		{
			this.ConfigureRenderer();
			// Registers OnClosing with the surface, so the surface can start the one-time save and
			// teardown.
			this.Surface.AddRendering(new System.EventHandler(this.OnClosing));
			this.BackgroundBrush = new ZoomView(this.Surface);
			this.Surface.SetView(this.BackgroundBrush);
			// These handlers are detached in ReleaseResources with the same delegates, so the view
			// does not keep this control alive after release.
			this.Surface.GetView().ScaleChanged += new System.EventHandler(this.OnPanelUpdated);
			this.Surface.GetView().PositionChanged += new System.EventHandler(this.OnPanelClosed);
			// Restores the origin and default scale kept from the last release, or the constructor
			// defaults on the first load.
			this.BackgroundBrush.Origin3D = this.FocusPoint;
			this.BackgroundBrush.DefaultScale = this.AnimationSpeed;
			this.ColorScheme = new GradientBar(this.Surface);
			this.ColorScheme.SetStartColor(ColorFactory.ColorFromRgb(170, 170, 170, 924, 923));
			this.ColorScheme.SetEndColor(ColorFactory.ColorFromRgb(200, 200, 200, 494, 489));
			this.ColorScheme.Rebuild();
			this.CaretPosition = this.Surface.CreateRenderTarget();
			// CaretPosition holds the tool geometry and SelectionRange is given to the data
			// source. Both get a buffer capacity of 512, while SceneCanvas keeps the default.
			this.CaretPosition.BufferCapacity = 512;
			this.SelectionRange = this.Surface.CreateRenderTarget();
			this.SelectionRange.BufferCapacity = 512;
			this.SceneCanvas = this.Surface.CreateRenderTarget();
			this.XAxis = new DiamondMarker(new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0), this.SceneCanvas);
			this.YAxis = new DiamondMarker(new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0), this.SceneCanvas);
			this.HudOverlay = new CrossMarker(this.SceneCanvas);
			this.ActiveOverlay = new GradientSeries(new System.Windows.Rect(0.0, 0.0, 0.0, 0.0), this.SceneCanvas);
			this.ActiveOverlay.SetIsVisible(true);
			this.ActiveOverlay.Color(DrawingItem.AccentColor);
			// Only true on a second initialization, when a panel from an earlier load still
			// exists. That panel is hidden here and replaced further down.
			if (this.SidePanel != null)
			{
				this.SidePanel.Visible(false);
			}
			if (this.ActiveTool != null)
			{
				// Tools built below are bound to CaretPosition, so the active tool and data source
				// are pointed at the new targets before those tools are created.
				this.ActiveTool.SetVertexManager(this.CaretPosition);
			}
			if (this.DataSource != null)
			{
				this.DataSource.SetDataSource(this.SelectionRange);
			}
			this.TickerLabel = new ArcTool(this.CaretPosition);
			this.BinderField = new RectangleTool(this.CaretPosition);
			this.BinderField.SetTracker(this.ActiveTool);
			this.ScaleAxis = new LineBundle(this.CaretPosition);
			this.RulerAxis = new PolylineTool(this.CaretPosition);
			this.LegendAxis = new SplineDrawTool(this.CaretPosition);
			this.Annotations = new CurveAnnotation(this.CaretPosition);
			this.Gauge = new AngleMeasureTool(this.CaretPosition);
			this.Meter = new ArcGlyph(this.CaretPosition);
			this.Legend = new SceneLayer2(this.CaretPosition);
			this.Legend.SetActiveTarget(this.ActiveTool);
			this.Tooltip = new LabelOverlay(this.CaretPosition);
			this.Tooltip.Appearance = this.ActiveTool;
			this.Highlighter = new CuttingPathBuilder(this.CaretPosition);
			this.Crosshair = new TrailRenderer(this.CaretPosition);
			this.PlotTrackerField = new SelectionTool(this.ActiveTool, this.CaretPosition);
			this.Zoom = new MeasureTool(this.ActiveTool, this.CaretPosition);
			this.Pan = new SpatialItem(this.ActiveTool, this.CaretPosition);
			this.MainToolbar = new ShapeItem(this.ActiveTool, this.CaretPosition);
			this.LeftMarker = new CurvePath(this.CaretPosition);
			this.RightMarker = new CurvePath(this.CaretPosition);
			this.LeftMarker.Color(DrawingItem.AccentColor);
			this.RightMarker.Color(DrawingItem.AccentColor);
			// Both curves start collapsed at the origin, with both endpoints at (0,0,0), until
			// other code sets real endpoints.
			this.LeftMarker.SetEndpoints(new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0), new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0));
			this.RightMarker.SetEndpoints(new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0), new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0));
			this.StartHandle = new RingMarker(this.SceneCanvas);
			this.EndHandle = new RingMarker(this.SceneCanvas);
			// The ring handles start hidden and unselected, each with one point at the origin.
			this.StartHandle.Visible(false);
			this.EndHandle.Visible(false);
			this.StartHandle.SetSelected(false);
			this.EndHandle.SetSelected(false);
			this.StartHandle.AddPoint(new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0));
			this.EndHandle.AddPoint(new System.Windows.Media.Media3D.Point3D(0.0, 0.0, 0.0));
			this.WireframeLayer = new TrailRenderer2(this.SceneCanvas);
			// Marks the scene as live so ReleaseResources can run.
			this.isVisible = true;
			Logger2.WriteMessage(StringDecoder.Decrypt(957506549));
			this.SetFocusedNode(null);
			// Settings are loaded before the side panel is built so that it uses the stored
			// CurrentScale. The panel is a 297 by 210 pattern anchored at (-50,-50,0).
			this.ApplyDefaults();
			this.SidePanel = new ZigzagPattern(new System.Windows.Media.Media3D.Point3D(-50.0, -50.0, 0.0), 297.0, 210.0, this.CurrentScale, this.SceneCanvas);
			// Recalculates the view's unit scale for -1 and then for 1.
			this.BackgroundBrush.RecalculateUnitScale(-1, false);
			this.BackgroundBrush.RecalculateUnitScale(1, false);
			this.Hint = new LineBatch(this.SceneCanvas);
		}
		private void ReleaseResources()
		{
			// Skips the whole teardown if the scene was never initialized or was already released.
			if (!this.isVisible)
			{
				return;
			}
			this.isVisible = false;
			if (this.ColorScheme != null)
			{
				this.ColorScheme.Dispose();
				this.ColorScheme = null;
			}
			// Reads the current view origin and scale before teardown, so the next InitializeScene
			// reopens at the same place.
			this.FocusPoint = this.Surface.GetView().Origin3D;
			this.AnimationSpeed = this.Surface.GetView().DefaultScale;
			this.Surface.GetView().ScaleChanged -= new System.EventHandler(this.OnPanelUpdated);
			this.Surface.GetView().PositionChanged -= new System.EventHandler(this.OnPanelClosed);
			// Resets static caches and buffers shared by marker and shape types, which may still
			// refer to the render targets disposed below.
			RingMarker.FreeSharedBuffer();
			CachedArcs.ResetCache();
			ShapePiece.ResetHandlers();
			LineEntity.ClearCaches();
			DiamondMarker.ResetSharedBuffer();
			this.LeftMarker.Visible();
			this.RightMarker.Visible();
			this.HudOverlay.Dispose();
			if (this.SidePanel != null)
			{
				this.SidePanel.Dispose();
				this.SidePanel = null;
			}
			this.ActiveOverlay.Dispose();
			this.TickerLabel.Dispose();
			this.BinderField.Dispose();
			this.ScaleAxis.Dispose();
			this.RulerAxis.Dispose();
			this.LegendAxis.Dispose();
			this.Annotations.Dispose();
			this.Gauge.Dispose();
			this.Meter.Dispose();
			this.Legend.Dispose();
			this.Tooltip.Dispose();
			this.Highlighter.Dispose();
			this.Crosshair.Dispose();
			this.PlotTrackerField.Dispose();
			this.Zoom.Dispose();
			this.Pan.Dispose();
			this.MainToolbar.Dispose();
			// Called while CaretPosition still exists, before that target is disposed and set to
			// null.
			CircleShape.ReleaseTargetBuffers(this.CaretPosition);
			this.ItemList.Clear();
			if (this.CaretPosition != null)
			{
				this.CaretPosition.Dispose();
				this.CaretPosition = null;
			}
			if (this.SceneCanvas != null)
			{
				this.SceneCanvas.Dispose();
				this.SceneCanvas = null;
			}
			if (this.SelectionRange != null)
			{
				this.SelectionRange.Dispose();
				this.SelectionRange = null;
			}
			this.WireframeLayer.Dispose();
			// Dereferences ActiveTool without a null check, so a tool must be attached by the time
			// this runs.
			foreach (PrintSettings item in this.ActiveTool.GetRootGroup())
			{
				item.DisposeDrawing();
			}
			Logger2.WriteMessage(StringDecoder.DecodeString5(1434660809));
			this.Hint.Reset();
		}
		public void OnLoaded(object sender, System.EventArgs e)
		{
			// The sender must be a D3DFontHost, otherwise the cast throws. It becomes the Surface
			// that InitializeScene builds on.
			this.Surface = (D3DFontHost)sender;
			this.InitializeScene();
			this.Surface.Refresh();
		}
		private void OnClosing(object sender, System.EventArgs e)
		{
			// Ensures settings are saved and resources released only once, even if the closing
			// event fires again.
			if (this.isPanning)
			{
				return;
			}
			this.isPanning = true;
			this.CursorState.Dispose();
			// Settings are saved before release, while the objects they are read from still exist.
			this.SaveSettings();
			this.ReleaseResources();
		}
		public void OnRefreshRequested(object sender, System.EventArgs e)
		{
			// Tears down the scene without saving settings or disposing CursorState, and does not
			// set the closing guard.
			this.ReleaseResources();
		}
		public void OnUpdateRequested(object sender, System.EventArgs e)
		{
			if (!this.NeedsRefresh)
			{
				// Shows a localized message and pumps pending messages before the rebinding
				// starts.
				this.RequestText(Localizer.Creator.LocalizeText(StringDecoder.ResolveString(1017064742)));
				Diagnostics2.PumpMessages();
				if (this.ActiveTool != null)
				{
					// Reattaches the tool and data source to the render targets, resets the shared
					// marker and shape caches, and moves each root-group item onto SceneCanvas.
					// ActiveTool is checked for null above but then used without a check in the
					// loop.
					this.ActiveTool.SetVertexManager(this.CaretPosition);
				}
				if (this.DataSource != null)
				{
					this.DataSource.SetDataSource(this.SelectionRange);
				}
				RingMarker.FreeSharedBuffer();
				CachedArcs.ResetCache();
				ShapePiece.ResetHandlers();
				foreach (PrintSettings item in this.ActiveTool.GetRootGroup())
				{
					item.Canvas = this.SceneCanvas;
				}
				this.RequestClear();
			}
			// Whatever branch ran, the flag is cleared and render state is reapplied.
			this.NeedsRefresh = false;
			this.ConfigureRenderer();
		}
		public void OnReset(object sender, System.EventArgs e)
		{
			// Clears the flag and reapplies render state without rebinding tools, unlike
			// OnUpdateRequested.
			this.NeedsRefresh = false;
			this.ConfigureRenderer();
		}
	}
}
