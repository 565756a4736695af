/*
 * Hosts a Direct3D-rendered scene inside a WPF ContentControl and connects its toolbar and input
 * to a CameraController. The constructor creates the D3DImage and a Direct3D9Renderer, paints
 * rootGrid with that image, and takes keyboard focus away from the header and control buttons.
 * SetPresenter must run before InitializeHandlers, because InitializeHandlers dereferences Player
 * to wire mouse, key and controller events. InitializeHandlers also waits for a real layout size,
 * sizes the renderer, and restores stored flags, opacities and toggle states from PropertyBag2.
 * The getter/setter pairs share the boolean fields and end each change with BindVisibilityFlags.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using PririTra.Script;

namespace Geometry
{
    public partial class ColorPickerControl : ContentControl
    {
        /// <summary>
        /// Assigned only by SetPresenter.
        /// </summary>
        private MainWindow2 viewModel;

        /// <summary>
        /// Created in the constructor, used as the rootGrid background brush, and handed to the
        /// renderer by AttachSurface in InitializeHandlers.
        /// </summary>
        private D3DImage RenderImage;

        /// <summary>
        /// Created as a Direct3D9Renderer in the constructor and returned by Renderer(); it is
        /// sized and bound only in InitializeHandlers.
        /// </summary>
        private SceneRenderer layoutTracker;

        /// <summary>
        /// Stays null until SetPresenter casts the controller into it; every handler hookup in
        /// InitializeHandlers reads it.
        /// </summary>
        private CameraController Player;

        private Cursor handCursor;

        private Cursor arrowCursor;

        private Cursor cursorHand;

        private Cursor waitCursor;

        private bool contentLoaded2;

        private bool isBusy = false;

        /// <summary>
        /// Backs GridVisible and SetGridVisible; InitializeHandlers overwrites it from PropertyBag2
        /// with a default of false.
        /// </summary>
        private bool gridVisible = false;

        /// <summary>
        /// Backs RulersVisible and SetRulersVisible, and is also restored from PropertyBag2 in
        /// InitializeHandlers.
        /// </summary>
        private bool isFullscreen = false;

        private bool isBlueCollapsed = false;

        private bool isAlphaCollapsed = false;

        private bool isDirty = false;

        private bool isPlaying = false;

        private bool isAdvancedHidden = false;

        private System.Windows.Media.Color highlightColor;

        private bool isNotEyedropping = false;

        private bool isActive;

        private bool isLayoutPending = false;

        private bool isDragging = false;

        private bool isCommitting = false;

        private object pendingValue;

        private bool canEdit = false;

        private object currentValue;

        /// <summary>
        /// Filled in the constructor with the header toggles plus the four tool toggles, so that
        /// all of them can be made non-focusable together.
        /// </summary>
        private List<FrameworkElement> toggleButtons;

        private bool isEyedropping = false;

        private bool isDirty2 = false;

        private bool isDragging2 = false;

        private bool isExpanded = false;

        private bool hasPendingRedraw = false;

        private string currentSource;

        private bool isClosing = false;

        public event EventHandler ScaleChanged;

        public event EventHandler PageChanged;

        public event EventHandler Refreshed;

        internal Grid rootGrid;

        internal ColumnDefinition sideColumn;

        internal TickerControl TitleBar;

        public TextBlock StatusLabel;

        internal Border ControlsBorder;

        internal WrapPanel ControlsPanel;

        internal WrapPanel greenChannelPanel;

        internal Button openButton;

        internal ToggleButton PlayToggle2;

        internal Button saveButton;

        internal Button StopButton;

        internal ToggleButton MuteToggle;

        internal ToggleButton LoopToggle;

        internal ToggleButton FirstToggle;

        internal ToggleButton PlayToggle;

        internal Button NextButton;

        internal ToggleButton AutoPlayToggle;

        internal WrapPanel LayoutPanel;

        internal Button buttonEight;

        internal Button zoomOutButton;

        internal Button buttonNine;

        internal ToggleButton panToggle;

        internal ToggleButton rotateToggle;

        internal ToggleButton selectToggle;

        internal ToggleButton moveToggle;

        internal WrapPanel historyPanel;

        internal WrapPanel quinaryPanel;

        internal ToggleButton DetailsPanel;

        internal ToggleButton DetailsBorder;

        internal Button PrevButton;

        internal Button SettingsPanel;

        internal Button SettingsBorder;

        internal Grid toolGrid;

        internal Grid LoadingGrid;

        internal Border ErrorBorder;

        internal TextBlock ErrorText;

        internal TextBox UserNameBox;

        internal TextBlock LabelText;

        internal TextBox EmailBox;

        internal Border SeekBorder;

        internal Button NextButton2;

        internal Button PrevButton2;

        internal Button RepeatButton;

        internal Button ShuffleButton;

        internal Button MuteButton;

        internal Border HeaderBorder;

        internal WrapPanel alphaPanel;

        internal ToggleButton legendFirstToggle;

        internal ToggleButton FullscreenToggle;

        internal WrapPanel ThumbnailPanel;

        internal ToggleButton alphaToggle;

        internal ToggleButton FullscreenToggle2;

        internal ToggleButton legendFifthToggle;

        internal ToggleButton CaptionToggle;

        internal ToggleButton QualityToggle;

        internal ToggleButton group1Toggle3;

        internal ToggleButton LoopToggle2;

        internal ToggleButton group1Toggle5;

        internal ToggleButton group1Toggle6;

        internal ToggleButton group1Toggle7;

        internal ToggleButton group1Toggle8;

        internal ToggleButton group1Toggle9;

        internal WrapPanel group1Panel;

        internal Border OverlayBorder;

        internal WrapPanel hsvPanel;

        internal ToggleButton SpeedToggle;

        internal ToggleButton SubtitleToggle;

        internal ToggleButton overlayToggleA3;

        internal ToggleButton overlayToggleA4;

        internal ToggleButton overlayToggleA5;

        internal ToggleButton AudioToggle;

        internal ToggleButton overlayToggleA7;

        internal ToggleButton overlayToggleA8;

        internal WrapPanel hslPanel;

        internal Border hslBorder;

        internal WrapPanel hueStripPanel;

        internal ToggleButton overlayToggleB1;

        internal ToggleButton overlayToggleB2;

        internal ToggleButton overlayToggleB3;

        internal ToggleButton ThirdToggle;

        internal WrapPanel ControlPanel;

        internal WrapPanel memoryPanel;

        internal Border overlayBorderC;

        internal WrapPanel overlayPanelF;

        internal ToggleButton overlayToggleC1;

        internal ToggleButton hueToggle;

        internal ToggleButton overlayToggleC3;

        internal ToggleButton overlayToggleC4;

        internal ToggleButton overlayToggleC5;

        internal ToggleButton hsvToggle;

        internal ToggleButton overlayToggleC7;

        internal ToggleButton hslToggle;

        internal ToggleButton hexToggle;

        internal Grid PlaylistGrid;

        internal GroupBox PlaylistGroup;

        internal TextBlock PlaylistTitle;

        /// <summary>
        /// Written only through SetHost, so Host() returns null until SetHost has stored a value.
        /// </summary>
        private CipherBase host;

        private void SetHost(CipherBase value)
        {
            this.host = value;
        }

        public CipherBase Host()
        {
            return this.host;
        }

        public SceneRenderer Renderer()
        {
            return this.layoutTracker;
        }

        public bool GridVisible()
        {
            return this.gridVisible;
        }

        /// <summary>
        /// Each setter stores its flag, refreshes the one related part of the view, then calls
        /// BindVisibilityFlags; the getters return the raw field without recomputing anything.
        /// </summary>
        public void SetGridVisible(bool value)
        {
            this.gridVisible = value;
            this.UpdateHexVisibility();
            this.BindVisibilityFlags();
        }

        public bool RulersVisible()
        {
            return this.isFullscreen;
        }

        public void SetRulersVisible(bool value)
        {
            // RulersVisible reads this same field, so a value set here is what the getter returns.
            this.isFullscreen = value;
            this.UpdateHsvVisibility();
            this.BindVisibilityFlags();
        }

        public bool SnapEnabled()
        {
            return this.isBlueCollapsed;
        }

        public void SetSnapEnabled(bool value)
        {
            this.isBlueCollapsed = value;
            this.UpdateHslVisibility();
            this.BindVisibilityFlags();
        }

        public bool ZoomEnabled()
        {
            return this.isAlphaCollapsed;
        }

        public void SetZoomEnabled(bool value)
        {
            this.isAlphaCollapsed = value;
            UpdateHueVisibility();
            this.BindVisibilityFlags();
        }

        public bool PanEnabled()
        {
            return this.isDirty;
        }

        public void SetPanEnabled(bool value)
        {
            this.isDirty = value;
            this.UpdateSaturationVisibility();
            this.BindVisibilityFlags();
        }

        public bool Locked()
        {
            return this.isPlaying;
        }

        public void SetLocked(bool value)
        {
            // Locked and SetLocked share this field, and the change is applied through
            // UpdateBlueVisibility.
            this.isPlaying = value;
            UpdateBlueVisibility();
            this.BindVisibilityFlags();
        }

        protected void OnScaleChanged()
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot make the invocation hit null.
            EventHandler handler = this.ScaleChanged;
            if (handler != null)
            {
                // Invoked only when at least one handler is subscribed; with no subscribers the
                // event is silently skipped.
                MillTool.InvokeEvent(handler, this, EventArgs.Empty, 290, 306);
            }
        }

        protected void OnPageChanged()
        {
            EventHandler handler = this.PageChanged;
            if (handler != null)
            {
                MillTool.InvokeEvent(handler, this, EventArgs.Empty, 82, 66);
            }
        }

        protected void OnRefreshed()
        {
            EventHandler handler = this.Refreshed;
            if (handler != null)
            {
                MillTool.InvokeEvent(handler, this, EventArgs.Empty, 581, 597);
            }
        }

        /// <summary>
        /// Builds the rendering surface and fixes focus behaviour, but does no sizing and attaches
        /// no input handlers; those wait for SetPresenter and InitializeHandlers.
        /// </summary>
        public ColorPickerControl()
        {
            this.InitializeComponent();
            this.RenderImage = new D3DImage();
            this.layoutTracker = new Direct3D9Renderer();
            Allocator.SetElementEnabled(this, false, 746, 719);
            // Because the brush wraps RenderImage, anything the renderer draws into that image
            // appears as the grid's background behind its child elements.
            PackageHeader.SetPanelBackground(this.rootGrid, new System.Windows.Media.ImageBrush(this.RenderImage), 340, 271);
            this.legendFirstToggle.IsChecked = (bool?)true;
            // Relabels the five buttons whenever DocumentManager raises the event this subscribes
            // to.
            DocumentManager.Instance.AddSaved(new EventHandler(this.UpdateLabels));
            this.UpdateControlVisibility();
            this.SetPanelsVisible(false);
            this.isNotEyedropping = true;
            this.isActive = true;
            this.toggleButtons = new List<System.Windows.FrameworkElement>();
            // The header's toggle buttons are searched first, and the four tool toggles are then
            // appended by hand.
            this.toggleButtons.AddRange(ElementSearch.FindDescendantsOfType(this.HeaderBorder, typeof(System.Windows.Controls.Primitives.ToggleButton)));
            this.toggleButtons.Add(this.panToggle);
            this.toggleButtons.Add(this.rotateToggle);
            this.toggleButtons.Add(this.moveToggle);
            this.toggleButtons.Add(this.selectToggle);
            // The foreach casts every element to ToggleButton, so anything else added to
            // toggleButtons would throw InvalidCastException here.
            foreach (ToggleButton toggle in this.toggleButtons)
            {
                EntryEventArgs.SetFocusable(toggle, false, 772, 778);
            }
            foreach (Button button in ElementSearch.FindDescendantsOfType(this.HeaderBorder, typeof(System.Windows.Controls.Button)))
            {
                EntryEventArgs.SetFocusable(button, false, 613, 619);
            }
            // Buttons and toggles inside HeaderBorder and ControlsBorder are made non-focusable,
            // so clicking them leaves keyboard focus where the key handlers attached later expect
            // it.
            foreach (Button button in ElementSearch.FindDescendantsOfType(this.ControlsBorder, typeof(System.Windows.Controls.Button)))
            {
                EntryEventArgs.SetFocusable(button, false, 373, 379);
            }
            foreach (ToggleButton toggle in ElementSearch.FindDescendantsOfType(this.HeaderBorder, typeof(System.Windows.Controls.Primitives.ToggleButton)))
            {
                EntryEventArgs.SetFocusable(toggle, false, 134, 136);
            }
            foreach (ToggleButton toggle in ElementSearch.FindDescendantsOfType(this.ControlsBorder, typeof(System.Windows.Controls.Primitives.ToggleButton)))
            {
                toggle.Focusable = false;
            }
            this.isExpanded = false;
        }

        /// <summary>
        /// The controller is cast explicitly, so passing a CipherBase that is not a
        /// CameraController throws InvalidCastException.
        /// </summary>
        public void SetPresenter(MainWindow2 window, CipherBase controller)
        {
            this.viewModel = window;
            this.Player = (CameraController)controller;
        }

        /// <summary>
        /// Each of the five buttons must hold a Label as its content, or the cast throws; the text
        /// comes from DocumentManager.Translate applied to decoded keys.
        /// </summary>
        private void UpdateLabels(object sender, EventArgs e)
        {
            ShapeGroup.SetContent((Label)Arc.GetContent(this.NextButton2, 939, 1006), DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920046845)), 573, 623);
            ShapeGroup.SetContent((Label)Arc.GetContent(this.PrevButton2, 857, 796), DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401823113)), 812, 894);
            ShapeGroup.SetContent((Label)Arc.GetContent(this.RepeatButton, 661, 720), DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140181)), 133, 215);
            ((Label)this.ShuffleButton.Content).Content = DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533260));
            ((Label)this.MuteButton.Content).Content = DocumentManager.Instance.Translate(StringDecoder.DecryptString(428063008));
        }

        /// <summary>
        /// Call once, after SetPresenter: every call subscribes all the handlers again, so a second
        /// call would deliver each mouse, key and controller event twice.
        /// </summary>
        public void InitializeHandlers()
        {
            // The control takes part in tab navigation from this point so that the key handlers
            // below can receive input.
            StateChangeEventArgs.SetTabStop(this, true, 49, 60);
            DateTime startTime = LabeledItem.GetNow(556, 533);
            // Pumps the dispatcher until both ActualWidth and ActualHeight are real, non-zero
            // numbers. For example, if layout finishes after 2 seconds the loop ends then; if it
            // never finishes, the loop stops once more than 25 seconds have passed and carries on
            // with whatever size is present.
            while (NativeOutline.IsNaN(ColorSwatch.GetActualWidth(this, 12, 83), 69, 100)
                || NativeOutline.IsNaN(ResourceLoader.GetActualHeight(this, 116, 50), 412, 445)
                || ResourceLoader.GetActualHeight(this, 657, 727) == 0
                || ColorSwatch.GetActualWidth(this, 45, 114) == 0)
            {
                // Without DoEvents the layout pass could never run while this loop holds the UI
                // thread, so the size would never change.
                DispatcherPump.DoEvents();
                TimeSpan elapsed = PaperFrame.Subtract(LabeledItem.GetNow(376, 321), startTime, 519, 559);
                if (SceneView.GetTotalSeconds(ref elapsed, 215, 213) > 25)
                {
                    break;
                }
            }
            // Sizing comes first, then BindEvents and AttachSurface, so the surface is attached at
            // the measured pixel size; fractional sizes are truncated, so 640.7 becomes 640.
            this.layoutTracker.Resize((int)ColorSwatch.GetActualWidth(this, 939, 1012), (int)ResourceLoader.GetActualHeight(this, 836, 770));
            this.layoutTracker.BindEvents(this.Player);
            this.layoutTracker.AttachSurface(this.RenderImage);
            // Mouse and keyboard input on this control goes straight to the CameraController; this
            // class handles none of it itself.
            this.MouseMove += new MouseEventHandler(this.Player.HandleCanvasMouseMove);
            this.MouseRightButtonDown += new MouseButtonEventHandler(this.Player.StartDragSelection);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(this.Player.HandleMouseDown);
            this.MouseRightButtonUp += new MouseButtonEventHandler(this.Player.CheckDragThreshold);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(this.Player.HandleCanvasMouseUp);
            this.MouseWheel += new MouseWheelEventHandler(this.Player.OnMouseWheelZoom);
            this.MouseEnter += new MouseEventHandler(this.Player.HandleMouseMove);
            this.MouseLeave += new MouseEventHandler(this.Player.ResetMouseState);
            this.KeyDown += new KeyEventHandler(this.Player.OnEditorKeyDown);
            this.KeyUp += new KeyEventHandler(this.Player.OnEditorKeyUp);
            // Tick, loaded, selection and state changes from the controller come back into this
            // control through these four callbacks.
            this.Player.AddTickHandler(new EventHandler(this.OnTick));
            this.Player.AddLoadedHandler(new EventHandler(this.OnLoaded));
            this.Player.AddSelectionChangedHandler(new EventHandler(this.OnSelectedColorChanged));
            this.Player.AddStateChangedHandler(new HitHandler(this.OnStateChanged));
            this.isBusy = false;
            this.contentLoaded2 = false;
            // The flags are written to the fields directly, not through the setters, so
            // BindVisibilityFlags is not called here; the six Update calls after
            // BuildChannelPanels apply them instead. A missing key falls back to false.
            this.gridVisible = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString2(417595746), false);
            this.isFullscreen = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString3(1596659665), false);
            this.isBlueCollapsed = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString4(1188681360), false);
            this.isAlphaCollapsed = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.ResolveCachedString(1265196608), false);
            this.isDirty = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString4(978986575), false);
            this.isPlaying = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString2(417595749), false);
            // Both panels default to an opacity of 0.7 when no stored value exists.
            SceneElement.SetOpacity(this.ControlsPanel, PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString(1390533378), 0.7), 338, 369);
            SceneElement.SetOpacity(this.alphaPanel, PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString3(1596659602), 0.7), 971, 1000);
            this.highlightColor = StrokeRenderer.SelectNamedColor(348, 367);
            this.BuildChannelPanels();
            this.UpdateHexVisibility();
            this.UpdateHsvVisibility();
            this.UpdateHslVisibility();
            UpdateHueVisibility();
            this.UpdateSaturationVisibility();
            UpdateBlueVisibility();
            this.UpdateControlVisibility2();
            // The stored values are applied to the toggles first and then pushed to the
            // controller, with defaults of false for MuteToggle and PlayToggle and true for
            // FirstToggle, AutoPlayToggle and LoopToggle.
            this.MuteToggle.IsChecked = (bool?)PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.ResolveCachedString(1265196609), false);
            this.FirstToggle.IsChecked = (bool?)PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString4(978986574), true);
            this.PlayToggle.IsChecked = (bool?)PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString2(417595637), false);
            this.AutoPlayToggle.IsChecked = (bool?)PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString3(1596659666), true);
            this.LoopToggle.IsChecked = (bool?)PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString4(1188681467), true);
            // IsChecked.Value is safe here because each toggle was just given a non-null bool
            // above.
            this.Player.SetSelectionEnabled(this.MuteToggle.IsChecked.Value);
            this.Player.SetSeriesVisible(this.AutoPlayToggle.IsChecked.Value);
            this.Player.GetAnimationClock().SetVisible(this.PlayToggle.IsChecked.Value);
            this.Player.GetAnimationClock().SetAutoRefresh(this.FirstToggle.IsChecked.Value);
            // Must come after SetSelectionEnabled, because LoopToggle is shown only when the
            // selection state just taken from MuteToggle is enabled; otherwise it is collapsed.
            this.LoopToggle.Visibility = (this.Player.GetSelectionEnabled() ? Visibility.Visible : Visibility.Collapsed);
            this.Player.SetLabelsVisible(true);
            // Runs last, after every visibility flag and toggle has been restored.
            this.UpdatePanelLayout();
        }
    }
}
