/*
 * Hosts a D3DImage as the root grid's background and hands drawing to a D3DFontHost created as a
 * D3DDevice, while a SelectionCanvas receives the control's mouse and keyboard input. The
 * constructor builds the image and renderer, keeps the control disabled and makes the toolbar
 * buttons non-focusable. AttachHost must run before InitializeControls, because InitializeControls
 * dereferences the canvas. InitializeControls waits for a real layout size, binds the renderer,
 * forwards input, loads stored flags and toggle states, and then refreshes each panel. The Show
 * setters store a flag, refresh one panel and reapply the initial state.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;

    public partial class ColorPickerControl : ContentControl
    {
        #region members

        private MainWindow RedLevel;
        /// <summary>
        /// Painted through an ImageBrush as RootGrid's background in the constructor, and passed to
        /// the renderer as its surface in InitializeControls.
        /// </summary>
        private D3DImage d3dImage;
        /// <summary>
        /// Renderer created in the constructor and returned by GetRenderer; it is sized and bound
        /// only in InitializeControls.
        /// </summary>
        private D3DFontHost LayoutTrackerField;
        /// <summary>
        /// Set by AttachHost through a cast and null before that; InitializeControls wires input to
        /// it.
        /// </summary>
        private SelectionCanvas ColorModelField;

        private Cursor IntFormatter;
        private Cursor HoverCursor;
        private Cursor ResourceCursor;
        private Cursor DefaultCursor;

        /// <summary>
        /// Each flag from here to IsSaturationPanelHidden is loaded from the settings store in
        /// InitializeControls with a fallback of false.
        /// </summary>
        private bool IsRedChannelShown;
        private bool IsGreenChannelShown;
        private bool IsRedPanelHidden;
        private bool IsGreenPanelHidden;
        private bool IsBluePanelHidden;
        private bool IsAlphaPanelHidden;
        private bool IsHuePanelHidden;
        private bool IsSaturationPanelHidden;
        private bool IsValueHidden;
        /// <summary>
        /// Assigned once in InitializeControls from SubmitEventArgs.GetColor.
        /// </summary>
        private Color CurrentColor;
        private bool IsPreviewActive;
        private bool IsCursorLocked;
        private bool isDropOpen;
        private bool IsRedSliderShown;
        private bool invertY;
        private object pendingValue;
        private bool IsGreenSliderShown;
        private object currentItem;
        /// <summary>
        /// Filled in the constructor with HoverBorder's toggle buttons plus four option toggles,
        /// and each entry is then cast to ToggleButton.
        /// </summary>
        private List<FrameworkElement> selectedElements;
        private bool IsBlueSliderShown;
        private bool isInteractive;
        private bool isClosing;
        private bool IsAdvancedHidden;
        private bool IsAlphaEnabled;
        private string caption;
        private bool isBusy;

        /// <summary>
        /// Delegate fields behind the Add/Remove/On methods: ElementState for playback started,
        /// playbackStopped for playback stopped, frameHandler for view changed.
        /// </summary>
        private EventHandler ElementState;
        private EventHandler playbackStopped;
        private EventHandler frameHandler;

        /// <summary>
        /// The constructor reads RootGrid, AlphaToggle, HoverBorder and OverlayBorder right after
        /// InitializeComponent, so those must already be assigned by then.
        /// </summary>
        internal Grid RootGrid;
        internal ColumnDefinition ContentColumn;
        internal MarqueeControl ViewModelHost;
        public TextBlock StatusText;
        internal Border OverlayBorder;
        internal WrapPanel LeftPanel;
        internal WrapPanel GreenPanel;
        internal Button ZoomInButton;
        internal ToggleButton GridToggle;
        internal Button ZoomOutButton;
        internal Button FitButton;
        internal ToggleButton LabelsToggle;
        internal ToggleButton RulersToggle;
        internal ToggleButton OptionToggle01;
        internal ToggleButton ObjectHelper;
        internal Button CopyButton;
        internal ToggleButton OptionToggle03;
        internal WrapPanel BluePanel;
        internal Button OptionButton02;
        internal Button OptionButton03;
        internal Button OptionButton04;
        internal ToggleButton OptionToggle04;
        internal ToggleButton OptionToggle05;
        internal ToggleButton OptionToggle06;
        internal ToggleButton OptionToggle07;
        internal WrapPanel AlphaPanel;
        internal WrapPanel OptionPanel03;
        internal ToggleButton GreenToggle;
        internal ToggleButton BlueToggle;
        internal Button HueResetButton;
        internal Button OptionButton06;
        internal Button OptionButton07;
        internal Grid ToolbarGrid;
        internal Grid ContentGrid;
        internal Border InfoBorder;
        internal TextBlock InfoLabelText;
        internal TextBox InfoValueBox;
        internal TextBlock errorText;
        internal TextBox InfoValueBox2;
        internal Border InfoBorder2;
        internal Button ActionButton01;
        internal Button ActionButton02;
        internal Button ActionButton03;
        internal Button ActionButton04;
        internal Button ActionButton05;
        internal Border HoverBorder;
        internal WrapPanel HuePanel;
        internal ToggleButton AlphaToggle;
        internal ToggleButton LegendToggle02;
        internal WrapPanel LegendPanel02;
        internal ToggleButton LegendToggle03;
        internal ToggleButton LegendToggle04;
        internal ToggleButton LegendToggle05;
        internal ToggleButton FilterToggle01;
        internal ToggleButton FilterToggle02;
        internal ToggleButton FilterToggle03;
        internal ToggleButton FilterToggle04;
        internal ToggleButton FilterToggle05;
        internal ToggleButton FilterToggle06;
        internal ToggleButton FilterToggle07;
        internal ToggleButton FilterToggle08;
        internal ToggleButton FilterToggle09;
        internal WrapPanel FilterPanel01;
        internal Border DetailBorder01;
        internal WrapPanel DetailPanel01;
        internal ToggleButton DetailToggle01;
        internal ToggleButton DetailToggle02;
        internal ToggleButton DetailToggle03;
        internal ToggleButton DetailToggle04;
        internal ToggleButton DetailToggle05;
        internal ToggleButton DetailToggle06;
        internal ToggleButton DetailToggle07;
        internal ToggleButton DetailToggle08;
        internal WrapPanel DetailPanel02;
        internal Border DetailBorder02;
        internal WrapPanel DetailPanel03;
        internal ToggleButton DetailToggle09;
        internal ToggleButton DetailToggle10;
        internal ToggleButton DetailToggle11;
        internal ToggleButton DetailToggle12;
        internal WrapPanel DetailPanel04;
        internal WrapPanel AlphaSliderPanel;
        internal Border AlphaBorder;
        internal WrapPanel DetailPanel06;
        internal ToggleButton DetailToggle13;
        internal ToggleButton DetailToggle14;
        internal ToggleButton DetailToggle15;
        internal ToggleButton DetailToggle16;
        internal ToggleButton DetailToggle17;
        internal ToggleButton DetailToggle18;
        internal ToggleButton DetailToggle19;
        internal ToggleButton DetailToggle20;
        internal ToggleButton DetailToggle21;
        internal Grid DetailGrid;
        internal GroupBox DetailGroupBox;
        internal TextBlock DetailLabelText;

        private bool isInitialized;
        /// <summary>
        /// Read and written only through SetCurrentHandler and GetCurrentHandler; AttachHost stores
        /// its handler in ColorModelField, not here.
        /// </summary>
        private IEditable currentHandler;

        #endregion members

        #region properties

        private void SetCurrentHandler(IEditable value)
        {
            this.currentHandler = value;
        }

        /// <summary>
        /// Returns null until SetCurrentHandler has been called.
        /// </summary>
        public IEditable GetCurrentHandler()
        {
            return this.currentHandler;
        }

        /// <summary>
        /// Returns the renderer created in the constructor, even before InitializeControls has
        /// sized or bound it.
        /// </summary>
        public D3DFontHost GetRenderer()
        {
            return this.LayoutTrackerField;
        }

        /// <summary>
        /// Returns the same field that SetShowPanel writes, so a set followed by a get round-trips
        /// the value.
        /// </summary>
        public bool GetShowPanel()
        {
            return this.IsRedPanelHidden;
        }

        /// <summary>
        /// Stores the flag, refreshes the red panel, then calls ApplyInitialState; all three steps
        /// run even when the value is unchanged.
        /// </summary>
        public void SetShowPanel(bool value)
        {
            this.IsRedPanelHidden = value;
            this.UpdateRedPanelVisibility();
            this.ApplyInitialState();
        }

        public bool GetShowToolbar()
        {
            return this.IsGreenPanelHidden;
        }

        /// <summary>
        /// Same store, refresh, reapply sequence as SetShowPanel, on IsGreenPanelHidden and the
        /// green panel.
        /// </summary>
        public void SetShowToolbar(bool value)
        {
            this.IsGreenPanelHidden = value;
            this.UpdateGreenPanelVisibility();
            this.ApplyInitialState();
        }

        public bool GetShowLegend()
        {
            return this.IsBluePanelHidden;
        }

        /// <summary>
        /// Same sequence on IsBluePanelHidden and the blue panel.
        /// </summary>
        public void SetShowLegend(bool value)
        {
            this.IsBluePanelHidden = value;
            this.UpdateBluePanelVisibility();
            this.ApplyInitialState();
        }

        public bool GetShowGrid()
        {
            return this.IsAlphaPanelHidden;
        }

        /// <summary>
        /// Same sequence on IsAlphaPanelHidden and the alpha panel.
        /// </summary>
        public void SetShowGrid(bool value)
        {
            this.IsAlphaPanelHidden = value;
            this.UpdateAlphaPanelVisibility();
            this.ApplyInitialState();
        }

        public bool GetShowRulers()
        {
            return this.IsHuePanelHidden;
        }

        /// <summary>
        /// Same sequence on IsHuePanelHidden and the hue panel.
        /// </summary>
        public void SetShowRulers(bool value)
        {
            this.IsHuePanelHidden = value;
            this.UpdateHuePanelVisibility();
            this.ApplyInitialState();
        }

        public bool GetShowInfo()
        {
            return this.IsSaturationPanelHidden;
        }

        /// <summary>
        /// Same sequence on IsSaturationPanelHidden and the saturation panel.
        /// </summary>
        public void SetShowInfo(bool value)
        {
            this.IsSaturationPanelHidden = value;
            this.UpdateSaturationPanelVisibility();
            this.ApplyInitialState();
        }

        #endregion properties

        #region events

        /// <summary>
        /// Lock-free add: it combines the handler with a snapshot and swaps it in only if the field
        /// still holds that snapshot. If threads A and B both read null and A swaps first, B's
        /// CompareExchange returns A's handler, which differs from B's snapshot. B then loops and
        /// combines with A's handler, so both end up subscribed. Combining with a null value leaves
        /// the list unchanged.
        /// </summary>
        public void AddPlaybackStarted(EventHandler value)
        {
            EventHandler current = this.ElementState;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref this.ElementState, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Same compare-exchange loop as AddPlaybackStarted, on the playbackStopped field.
        /// </summary>
        public void AddPlaybackStopped(EventHandler value)
        {
            EventHandler current = this.playbackStopped;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref this.playbackStopped, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Same compare-exchange loop, on frameHandler.
        /// </summary>
        public void AddViewChanged(EventHandler value)
        {
            EventHandler current = this.frameHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref this.frameHandler, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Delegate.Remove drops the last matching occurrence of the handler. Removing a handler
        /// that is absent leaves the field unchanged, and removing the only handler sets it to
        /// null; the loop retries whenever another thread changed the field between read and swap.
        /// </summary>
        public void RemoveViewChanged(EventHandler value)
        {
            EventHandler current = this.frameHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref this.frameHandler, remaining, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Raises with this control as sender and EventArgs.Empty, only when a handler is attached;
        /// handlers run synchronously on the calling thread.
        /// </summary>
        protected void OnPlaybackStarted()
        {
            if (this.ElementState != null)
            {
                this.ElementState(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Same pattern as OnPlaybackStarted, for the playbackStopped handlers.
        /// </summary>
        protected void OnPlaybackStopped()
        {
            if (this.playbackStopped != null)
            {
                this.playbackStopped(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Same pattern, for the handlers added through AddViewChanged.
        /// </summary>
        protected void OnViewChanged()
        {
            if (this.frameHandler != null)
            {
                this.frameHandler(this, EventArgs.Empty);
            }
        }

        #endregion events

        public ColorPickerControl()
        {
            // Must run first, because the steps below read the element fields it assigns.
            InitializeComponent();
            this.d3dImage = new D3DImage();
            this.LayoutTrackerField = new D3DDevice();

            // Stays disabled until InitializeControls sets IsEnabled back to true.
            this.IsEnabled = false;
            this.RootGrid.Background = new ImageBrush(this.d3dImage);

            this.AlphaToggle.IsChecked = true;

            // Labels are refreshed only when the language-changed event fires; this constructor
            // does not call UpdateLabels itself.
            Localizer.Creator.AddLanguageChanged(new EventHandler(this.UpdateLabels));

            this.UpdateSectionVisibility();
            this.IsPreviewActive = true;
            this.IsCursorLocked = true;

            this.selectedElements = new List<FrameworkElement>();

            // The loop below casts every entry to ToggleButton, so anything added to this list
            // must be a ToggleButton or the cast throws InvalidCastException.
            this.selectedElements.AddRange((IEnumerable<FrameworkElement>)CanvasHelper.FindChildren(this.HoverBorder, typeof(ToggleButton)));
            this.selectedElements.Add(this.OptionToggle04);
            this.selectedElements.Add(this.OptionToggle05);
            this.selectedElements.Add(this.OptionToggle07);
            this.selectedElements.Add(this.OptionToggle06);

            // Non-focusable buttons do not take keyboard focus when clicked, so focus stays on the
            // control whose KeyDown and KeyUp are forwarded to the canvas.
            foreach (ToggleButton button in this.selectedElements)
            {
                button.Focusable = false;
            }

            // The same treatment is applied to plain Buttons and to the toggles under both
            // HoverBorder and OverlayBorder.
            foreach (Button button in CanvasHelper.FindChildren(this.HoverBorder, typeof(Button)))
            {
                button.Focusable = false;
            }

            foreach (Button button in CanvasHelper.FindChildren(this.OverlayBorder, typeof(Button)))
            {
                button.Focusable = false;
            }

            foreach (ToggleButton button in CanvasHelper.FindChildren(this.HoverBorder, typeof(ToggleButton)))
            {
                button.Focusable = false;
            }

            foreach (ToggleButton button in CanvasHelper.FindChildren(this.OverlayBorder, typeof(ToggleButton)))
            {
                button.Focusable = false;
            }

            this.IsAdvancedHidden = false;
        }

        /// <summary>
        /// The cast throws InvalidCastException if handler is an IEditable that is not a
        /// SelectionCanvas. This method must run before InitializeControls.
        /// </summary>
        public void AttachHost(MainWindow host, IEditable handler)
        {
            this.RedLevel = host;
            this.ColorModelField = (SelectionCanvas)handler;
        }

        /// <summary>
        /// Each action button's Content must be a Label or the cast throws. Each text is obtained
        /// from StringDecoder and then passed through Localizer.Creator.Translate.
        /// </summary>
        private void UpdateLabels(object sender, EventArgs e)
        {
            ((Label)this.ActionButton01.Content).Content = Localizer.Creator.Translate(StringDecoder.DecryptString2(687115506));
            ((Label)this.ActionButton02.Content).Content = Localizer.Creator.Translate(StringDecoder.DecodeString(540081696));
            ((Label)this.ActionButton03.Content).Content = Localizer.Creator.Translate(StringDecoder.DecryptString(1890623552));
            ((Label)this.ActionButton04.Content).Content = Localizer.Creator.Translate(StringDecoder.Decrypt(957506277));
            ((Label)this.ActionButton05.Content).Content = Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660803));
        }

        public void InitializeControls()
        {
            // Enabled first, as the constructor left the control disabled.
            this.IsEnabled = true;

            // Pumps the dispatcher with DoEvents until layout reports a non-zero, non-NaN size,
            // giving up after 25 seconds. On timeout it continues with whatever size exists, which
            // may be zero.
            DateTime start = DateTime.Now;
            while (double.IsNaN(this.ActualWidth) || double.IsNaN(this.ActualHeight) || this.ActualWidth == 0d || this.ActualHeight == 0d)
            {
                ThreadHelper.DoEvents();
                if ((DateTime.Now - start).TotalSeconds > 25d)
                {
                    break;
                }
            }

            // The (int) casts truncate, so an ActualWidth of 640.7 becomes 640. The renderer is
            // sized before it receives the canvas and the D3DImage surface.
            this.LayoutTrackerField.SetSize((int)this.ActualWidth, (int)this.ActualHeight);
            this.LayoutTrackerField.AttachCanvas(this.ColorModelField);
            this.LayoutTrackerField.SetSurface(this.d3dImage);

            // Raw input on this control is forwarded to the canvas. Because these are +=
            // subscriptions, a second call to InitializeControls would attach every handler again
            // and each event would be handled twice.
            this.MouseMove += new MouseEventHandler(this.ColorModelField.OnCanvasMouseMove);
            this.MouseRightButtonDown += new MouseButtonEventHandler(this.ColorModelField.OnRightButtonDown);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(this.ColorModelField.OnCanvasMouseDown);
            this.MouseRightButtonUp += new MouseButtonEventHandler(this.ColorModelField.OnRightButtonUp);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(this.ColorModelField.OnCanvasMouseUp);
            this.MouseWheel += new MouseWheelEventHandler(this.ColorModelField.OnMouseWheel);
            this.MouseEnter += new MouseEventHandler(this.ColorModelField.OnMouseEnter);
            this.MouseLeave += new MouseEventHandler(this.ColorModelField.OnMouseLeave);
            this.KeyDown += new KeyEventHandler(this.ColorModelField.HandleKeyDown);
            this.KeyUp += new KeyEventHandler(this.ColorModelField.HandleKeyUp);

            // Events from the canvas are routed back: background changes go to OnNoOpEvent,
            // foreground changes to OnLoaded, border changes to OnBorderChanged, and action
            // requests to ApplyEditorState.
            this.ColorModelField.AddBackgroundChanged(new EventHandler(this.OnNoOpEvent));
            this.ColorModelField.AddForegroundChanged(new EventHandler(this.OnLoaded));
            this.ColorModelField.AddBorderChanged(new EventHandler(this.OnBorderChanged));
            this.ColorModelField.AddActionRequested(new ActionHandler(this.ApplyEditorState));

            // The second argument of GetBool is the value used when no stored value is found.
            this.IsGreenChannelShown = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString6(224053783), false);
            this.IsRedChannelShown = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString4(1467999203), false);
            this.IsRedPanelHidden = SettingsStore2.FieldAccessor.GetBool(StringDecoder.ResolveString(1017064714), false);
            this.IsGreenPanelHidden = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString2(1906432825), false);
            this.IsBluePanelHidden = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString3(1540053006), false);
            this.IsAlphaPanelHidden = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString6(224053782), false);
            this.IsHuePanelHidden = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString4(1467999202), false);
            this.IsSaturationPanelHidden = SettingsStore2.FieldAccessor.GetBool(StringDecoder.ResolveString(1017064717), false);

            // Both panel opacities fall back to 0.7 when no value is stored.
            this.LeftPanel.Opacity = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.Decrypt(957506441), 0.7);
            this.HuePanel.Opacity = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString2(1906433021), 0.7);
            this.CurrentColor = SubmitEventArgs.GetColor(662, 740);

            // The visibility refreshes run only after every flag above is loaded, so each panel
            // reflects the stored values rather than the field defaults.
            this.LoadPreviewGrid();
            this.UpdateRedPanelVisibility();
            this.UpdateGreenPanelVisibility();
            this.UpdateBluePanelVisibility();
            this.UpdateAlphaPanelVisibility();
            this.UpdateHuePanelVisibility();
            this.UpdateSaturationPanelVisibility();
            this.UpdateSwatchVisibility();

            this.LabelsToggle.IsChecked = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString6(224053781), false);
            // Unlike the other three, OptionToggle01, OptionToggle03 and RulersToggle default to
            // checked.
            this.OptionToggle01.IsChecked = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString4(1467999201), true);
            this.ObjectHelper.IsChecked = SettingsStore2.FieldAccessor.GetBool(StringDecoder.ResolveString(1017064716), false);
            this.OptionToggle03.IsChecked = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString2(1906432824), true);
            this.RulersToggle.IsChecked = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString3(1540053072), true);

            // IsChecked is a nullable bool, so .Value would throw if it were null; the assignments
            // just above set each of these toggles to a non-null value first.
            this.ColorModelField.SetIsBusy(this.LabelsToggle.IsChecked.Value);
            this.ColorModelField.SetIsPinned(this.OptionToggle03.IsChecked.Value);

            // GetHint is called once per setting, and the outline and auto-refresh options are
            // pushed to each returned StrokeRenderer in turn.
            StrokeRenderer hint = this.ColorModelField.GetHint();
            hint.SetOutlineEnabled(this.ObjectHelper.IsChecked.Value);

            StrokeRenderer autoRefreshHint = this.ColorModelField.GetHint();
            autoRefreshHint.SetAutoRefresh(this.OptionToggle01.IsChecked.Value);

            // RulersToggle is visible only while the canvas reports GetIsBusy as true and is
            // collapsed otherwise.
            this.RulersToggle.Visibility = this.ColorModelField.GetIsBusy() ? Visibility.Visible : Visibility.Collapsed;
            // The canvas grid is switched on regardless of the stored IsAlphaPanelHidden flag, and
            // the overlay layout is recomputed last, after all visibility changes.
            this.ColorModelField.SetShowGrid(true);
            this.UpdateOverlayLayout();
        }
    }
}
