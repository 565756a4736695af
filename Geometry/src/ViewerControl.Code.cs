namespace Geometry
{
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Automation;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using System.Windows.Interop;
  using System.Windows.Markup;
  using System.Windows.Media;
  using System.Windows.Media.Animation;

  /// <summary>The hand-written members of ViewerControl; its markup is ViewportRenderControl.xaml.</summary>
  public partial class ViewerControl : System.Windows.Controls.ContentControl
  {
    private MainWindow4 bridge;

    private System.Windows.Interop.D3DImage renderImage;

    private D3DViewportBase controller;

    private CanvasController viewModel;

    private System.Windows.Input.Cursor hoverCursor;

    private System.Windows.Input.Cursor arrowCursor;

    private System.Windows.Input.Cursor hoverCursor2;

    private System.Windows.Input.Cursor defaultCursor;

    private bool hasHeader;

    private bool isBusy2;

    private bool isDirty;

    private bool isBusy;

    private bool showLabels;

    private bool isCommitting;

    private bool isSelected;

    private bool isKeyHandled;

    private bool suppressEvents;

    private Color overlayColor;

    private bool isCompact;

    private bool isBuilt;

    private ViewState session;

    private bool hasError;

    private bool invertX;

    private bool isDragging;

    private object selectedItem;

    private bool invertY;

    private object cachedValue;

    private System.Collections.Generic.List<FrameworkElement> overlayElements;

    private bool isSeeking;

    private bool isFullscreen;

    private bool hasTimeline;

    private bool isCapturing;

    private bool isPanelOpen;

    private string currentFilePath;

    private bool isInteractive;

    public event EventHandler Activated;

    public event EventHandler Deactivated;

    public event EventHandler Refreshed;

    private void SetSession(ViewState value)
    {
      this.session = value;
    }

    public ViewState GetSession()
    {
      return this.session;
    }

    public D3DViewportBase GetController()
    {
      return this.controller;
    }

    public bool IsShowGrid()
    {
      return this.isDirty;
    }

    public void SetShowGrid(bool value)
    {
      this.isDirty = value;
      this.ApplyPrimaryVisibility();
      this.InitializeComponent2();
    }

    public bool IsShowRulers()
    {
      return this.isBusy;
    }

    public void SetShowRulers(bool value)
    {
      this.isBusy = value;
      this.ApplySecondaryVisibility();
      this.InitializeComponent2();
    }

    public bool IsShowLabels()
    {
      return this.showLabels;
    }

    public void SetShowLabels(bool value)
    {
      this.showLabels = value;
      this.ApplyTertiaryVisibility();
      this.InitializeComponent2();
    }

    public bool IsShowAxes()
    {
      return this.isCommitting;
    }

    public void SetShowAxes(bool value)
    {
      this.isCommitting = value;
      this.ApplyFourthVisibility();
      this.InitializeComponent2();
    }

    public bool IsShowHelpers()
    {
      return this.isSelected;
    }

    public void SetShowHelpers(bool value)
    {
      this.isSelected = value;
      this.ApplyFifthVisibility();
      this.InitializeComponent2();
    }

    public bool IsShowStatus()
    {
      return this.isKeyHandled;
    }

    public void SetShowStatus(bool value)
    {
      this.isKeyHandled = value;
      this.ApplySixthVisibility();
      this.InitializeComponent2();
    }

    protected void OnActivated()
    {
      if (this.Activated != null)
      {
        EventRaiser.Raise(this.Activated, this, EventArgs.Empty, 868, 787);
      }
    }

    protected void OnDeactivated()
    {
      if (this.Deactivated != null)
      {
        EventRaiser.Raise(this.Deactivated, this, EventArgs.Empty, 99, 20);
      }
    }

    protected void OnRefreshed()
    {
      if (this.Refreshed != null)
      {
        EventRaiser.Raise(this.Refreshed, this, EventArgs.Empty, 118, 1);
      }
    }

    public ViewerControl()
    {
      this.InitializeComponent();
      this.renderImage = new System.Windows.Interop.D3DImage();
      this.controller = new Direct3DRenderer();
      ScriptEditorControl.SetInteractive(this, false, 122, 117);
      CamOperation.SetBackground(this.rootGrid, new System.Windows.Media.ImageBrush(this.renderImage), 117, 46);
      this.autoScaleToggle.IsChecked = true;
      Localizer.ResourceLookup.LanguageChanged += new System.EventHandler(this.UpdateLabels);
      this.ApplyEditState();
      this.isCompact = true;
      this.isBuilt = true;
      this.overlayElements = new System.Collections.Generic.List<FrameworkElement>();
      this.overlayElements.AddRange(ElementFinder.FindAll(this.InputBorder, typeof(System.Windows.Controls.Primitives.ToggleButton)));
      this.overlayElements.Add(this.toggleB4);
      this.overlayElements.Add(this.toggleB5);
      this.overlayElements.Add(this.toggleC2);
      this.overlayElements.Add(this.toggleC1);
      foreach (System.Windows.Controls.Primitives.ToggleButton toggle in this.overlayElements)
      {
        ScriptEditorControl.SetInteractive(toggle, false, 152, 136);
      }

      foreach (System.Windows.Controls.Button button in ElementFinder.FindAll(this.InputBorder, typeof(System.Windows.Controls.Button)))
      {
        ScriptEditorControl.SetInteractive(button, false, 374, 358);
      }

      foreach (System.Windows.Controls.Button button in ElementFinder.FindAll(this.headerBorder, typeof(System.Windows.Controls.Button)))
      {
        ScriptEditorControl.SetInteractive(button, false, 219, 203);
      }

      foreach (System.Windows.Controls.Primitives.ToggleButton toggle in ElementFinder.FindAll(this.InputBorder, typeof(System.Windows.Controls.Primitives.ToggleButton)))
      {
        ScriptEditorControl.SetInteractive(toggle, false, 274, 258);
      }

      foreach (System.Windows.Controls.Primitives.ToggleButton toggle in ElementFinder.FindAll(this.headerBorder, typeof(System.Windows.Controls.Primitives.ToggleButton)))
      {
        toggle.Focusable = false;
      }

      this.isCapturing = false;
    }

    public void Attach(MainWindow4 window, ViewState state)
    {
      this.bridge = window;
      this.viewModel = (CanvasController)state;
    }

    private void UpdateLabels(object sender, System.EventArgs e)
    {
      PageSelectionWindow.SetContent(((System.Windows.Controls.Label)PririTra.Script.CadScriptInterface.GetContent(this.OkButton, 181, 169)), Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591610)), 684, 645);
      PageSelectionWindow.SetContent(((System.Windows.Controls.Label)PririTra.Script.CadScriptInterface.GetContent(this.CancelButton, 659, 655)), Localizer.ResourceLookup.GetString(StringDecoder.ResolveString2(2082974194)), 35, 10);
      PageSelectionWindow.SetContent(((System.Windows.Controls.Label)PririTra.Script.CadScriptInterface.GetContent(this.UndoButton, 371, 367)), Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513628)), 828, 789);
      ((System.Windows.Controls.Label)this.RedoButton.Content).Content = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866870));
      ((System.Windows.Controls.Label)this.ClearButton.Content).Content = Localizer.ResourceLookup.GetString(StringDecoder.DecryptString(65597159));
    }

    public void RefreshView()
    {
      EventRegistry.SetEnabled(this, true, 489, 471);
      System.DateTime start = RectangleShape.CurrentTime(103, 60);
      while (DrillOperationList.IsNaN(TrailVisual.GetElementSize(this, 369, 277), 584, 618) || DrillOperationList.IsNaN(TrailVisual.GetElementSize(this, 72, 43), 301, 271) || TrailVisual.GetElementSize(this, 97, 2) == 0d || TrailVisual.GetElementSize(this, 210, 182) == 0d)
      {
        Initializer.DoEvents();
        System.TimeSpan elapsed = TimeMath.Subtract(RectangleShape.CurrentTime(261, 350), start, 644, 700);
        if (TimeMath.GetTotal(ref elapsed, 326, 307) > 25d)
        {
          break;
        }
      }

      this.controller.SetViewSize(((int)(TrailVisual.GetElementSize(this, 388, 480))), ((int)(TrailVisual.GetElementSize(this, 861, 830))));
      this.controller.BindEvents(this.viewModel);
      this.controller.SetImage(this.renderImage);
      this.MouseMove += new MouseEventHandler(this.viewModel.OnMouseMoved);
      this.MouseRightButtonDown += new MouseButtonEventHandler(this.viewModel.OnCanvasRightButtonDown);
      this.MouseLeftButtonDown += new MouseButtonEventHandler(this.viewModel.OnCanvasLeftButtonDown);
      this.MouseRightButtonUp += new MouseButtonEventHandler(this.viewModel.OnCanvasRightButtonUp);
      this.MouseLeftButtonUp += new MouseButtonEventHandler(this.viewModel.OnMouseButtonReleased);
      this.MouseWheel += new MouseWheelEventHandler(this.viewModel.OnCanvasMouseWheel);
      this.MouseEnter += new MouseEventHandler(this.viewModel.OnCanvasMouseEnter);
      this.MouseLeave += new MouseEventHandler(this.viewModel.OnCanvasMouseLeave);
      this.KeyDown += new KeyEventHandler(this.viewModel.HandleKeyDown);
      this.KeyUp += new KeyEventHandler(this.viewModel.HandleKeyUp);
      this.viewModel.ColorChanged += new System.EventHandler(this.OnIgnoredEvent);
      this.viewModel.Dismissed += new System.EventHandler(this.OnLoaded);
      this.viewModel.Updated += new EventHandler(this.UpdateFillColor);
      this.viewModel.StateChanged += new ColorChangedHandler(this.UpdateVisualState);
      this.isBusy2 = FontFactory.Api.GetBool(StringDecoder.DecodeString5(1122166435), false);
      this.hasHeader = FontFactory.Api.GetBool(StringDecoder.ResolveString3(1195819926), false);
      this.isDirty = FontFactory.Api.GetBool(StringDecoder.DecodeString4(877434159), false);
      this.isBusy = FontFactory.Api.GetBool(StringDecoder.DecodeString3(1419167736), false);
      this.showLabels = FontFactory.Api.GetBool(StringDecoder.DecodeString2(673209607), false);
      this.isCommitting = FontFactory.Api.GetBool(StringDecoder.DecodeString5(1122166444), false);
      this.isSelected = FontFactory.Api.GetBool(StringDecoder.ResolveString3(1195819929), false);
      this.isKeyHandled = FontFactory.Api.GetBool(StringDecoder.DecodeString4(877434158), false);
      EntityEventArgs.SetOpacity(this.toolbarPanelA, FontFactory.Api.GetDouble(StringDecoder.ResolveString(1296867186), 0.7), 27, 47);
      EntityEventArgs.SetOpacity(this.panelE1, FontFactory.Api.GetDouble(StringDecoder.DecodeString3(1419167547), 0.7), 989, 1001);
      this.overlayColor = TerrainRenderer.PickNamedColor(77, 31);
      this.RebuildShapeGrid();
      this.ApplyPrimaryVisibility();
      this.ApplySecondaryVisibility();
      this.ApplyTertiaryVisibility();
      this.ApplyFourthVisibility();
      this.ApplyFifthVisibility();
      this.ApplySixthVisibility();
      this.UpdateButtonStates();
      this.gridToggle.IsChecked = FontFactory.Api.GetBool(StringDecoder.DecodeString5(1122166445), false);
      this.PrimaryToggle.IsChecked = FontFactory.Api.GetBool(StringDecoder.ResolveString3(1195819928), true);
      this.SecondaryToggle.IsChecked = FontFactory.Api.GetBool(StringDecoder.DecodeString4(877434157), false);
      this.smoothingToggle.IsChecked = FontFactory.Api.GetBool(StringDecoder.DecodeString3(1419167739), true);
      this.axesToggle.IsChecked = FontFactory.Api.GetBool(StringDecoder.DecodeString2(673209639), true);
      this.viewModel.SetHighlighted(this.gridToggle.IsChecked.Value);
      this.viewModel.SetShowGrid(this.smoothingToggle.IsChecked.Value);
      this.viewModel.GetLabelLayer().IsVisible = this.SecondaryToggle.IsChecked.Value;
      this.viewModel.GetLabelLayer().IsEnabled = this.PrimaryToggle.IsChecked.Value;
      this.axesToggle.Visibility = this.viewModel.GetIsHighlighted() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
      this.viewModel.SetSelectable(true);
      this.PositionPanels();
    }

    /// <summary>Holds the viewer while the drawing is edited (see BeginEdit).</summary>
    public void Freeze()
    {
      this.BeginEdit();
    }

    /// <summary>Gives the viewer back after editing (see EndEdit).</summary>
    public void Unfreeze()
    {
      this.EndEdit();
    }

    /// <summary>The main window's edit mode mirrors CancelEdit's side of SetEditMode2: the viewer is given back (see EndEdit).</summary>
    public void EnterEditMode()
    {
      this.EndEdit();
    }

    /// <summary>The main window's view mode mirrors SetEditMode2(true): the viewer is held (see BeginEdit).</summary>
    public void EnterViewMode()
    {
      this.BeginEdit();
    }

    internal static void SetTreeItemExpanded(System.Windows.Controls.TreeViewItem item, bool expanded, int key1, int key2)
    {
      item.IsExpanded = expanded;
    }
  }
}
