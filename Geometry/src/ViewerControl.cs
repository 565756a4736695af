namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    public partial class ViewerControl : ContentControl {

        private D3DImage d3dImage;

        private SceneRenderer renderer;

        private ViewportController controller;

        private bool optionEnabled;

        private Rect3D sceneBounds;

        private bool hintShown;

        private List<FrameworkElement> toggleButtons;

        private ResourceDisposer sliderTarget;

        private double lastZoomValue;

        private bool inputActive;

        private object originalValue;

        private bool detailActive;

        private object detailValue;

        private bool playbackMode;

        private EventHandler viewChanged;

        private EventHandler displayChanged;

        private EventHandler scaleChanged;

        private CipherBase sceneProvider;

        public void AddViewChanged(EventHandler handler) {
            EventHandler original;
            EventHandler current = this.viewChanged;
            // This is a lock-free subscribe. When another thread replaced the delegate between the
            // read and the exchange, the loop retries with the new value so neither handler is
            // lost.
            do {
                original = current;
                EventHandler combined = ((EventHandler)(Delegate.Combine(original, handler)));
                current = Interlocked.CompareExchange(ref this.viewChanged, combined, original);
            } while ((current != original));
        }

        public void AddDisplayChanged(EventHandler handler) {
            EventHandler original;
            EventHandler current = this.displayChanged;
            do {
                original = current;
                EventHandler combined = ((EventHandler)(Delegate.Combine(original, handler)));
                current = Interlocked.CompareExchange(ref this.displayChanged, combined, original);
            } while ((current != original));
        }

        public void AddScaleChanged(EventHandler handler) {
            EventHandler original;
            EventHandler current = this.scaleChanged;
            do {
                original = current;
                EventHandler combined = ((EventHandler)(Delegate.Combine(original, handler)));
                current = Interlocked.CompareExchange(ref this.scaleChanged, combined, original);
            } while ((current != original));
        }

        public void RemoveScaleChanged(EventHandler handler) {
            EventHandler original;
            EventHandler current = this.scaleChanged;
            do {
                original = current;
                EventHandler remaining = ((EventHandler)(Delegate.Remove(original, handler)));
                current = Interlocked.CompareExchange(ref this.scaleChanged, remaining, original);
            } while ((current != original));
        }

        protected void OnViewChanged() {
            if ((this.viewChanged != null)) {
                this.viewChanged(this, EventArgs.Empty);
            }
        }

        protected void OnDisplayChanged() {
            if ((this.displayChanged != null)) {
                this.displayChanged(this, EventArgs.Empty);
            }
        }

        protected void OnScaleChanged() {
            if ((this.scaleChanged != null)) {
                this.scaleChanged(this, EventArgs.Empty);
            }
        }

        private void SetSceneProvider(CipherBase provider) {
            this.sceneProvider = provider;
        }

        public CipherBase GetSceneProvider() {
            return this.sceneProvider;
        }

        public SceneRenderer GetSceneRenderer() {
            return this.renderer;
        }

        public ViewerControl() {
            this.d3dImage = new D3DImage();
            this.InitializeComponent();
            this.renderer = new Direct3D9Renderer();
            // The Direct3D surface is shown as the background brush of the root grid. Overlays in
            // the grid draw on top of it.
            this.RootGrid.Background = new ImageBrush(this.d3dImage);
            // Labels are re-translated whenever a document is saved, and also once here so they
            // start filled.
            DocumentManager.Instance.AddSaved(new EventHandler(this.UpdateTexts));
            this.UpdateTexts(null, null);
            this.toggleButtons = new List<FrameworkElement>();
            // The toggle list is gathered once at construction. Toggles added to ToggleBorder
            // later are not part of the exclusive check.
            this.toggleButtons.AddRange(((IEnumerable<FrameworkElement>)(ElementSearch.FindDescendantsOfType(this.ToggleBorder, typeof(ToggleButton)))));
            this.ZoomSlider.Visibility = Visibility.Hidden;
            this.PlaybackSlider.Visibility = Visibility.Hidden;
        }

        private void UpdateTexts(object sender, EventArgs e) {
            ((Label)(this.FrontButton.Content)).Content = DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265196782));
            ((Label)(this.TopButton.Content)).Content = DocumentManager.Instance.Translate(StringDecoder.DecodeString3(1596659581));
            ((Label)(this.SideButton.Content)).Content = DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978986915));
            ((Label)(this.IsometricButton.Content)).Content = DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681594));
            ((Label)(this.ResetButton.Content)).Content = DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595855));
            this.StatusTextBlock.Text = DocumentManager.Instance.Translate(StringDecoder.ResolveCachedString(1265196783));
            this.CaptionTextBlock.Text = DocumentManager.Instance.Translate(StringDecoder.DecodeString3(1596659317));
        }

        public void AttachScene(CipherBase scene) {
            this.controller = ((ViewportController)(scene));
            this.controller.ChangedEvent(new EventHandler(this.UpdateDimensions));
        }

        /// <summary>
        /// Sizes and positions come from the current scene bounds and are shown as plain ToString
        /// output.
        /// </summary>
        private void UpdateDimensions(object sender, EventArgs e) {
            PanelBuilder scene = ((PanelBuilder)(this.controller.Scene()));
            this.WidthTextBlock.Text = scene.GetBounds().SizeX.ToString();
            this.DepthTextBlock.Text = scene.GetBounds().SizeY.ToString();
            this.HeightTextBlock.Text = scene.GetBounds().SizeZ.ToString();
            this.XPositionTextBlock.Text = scene.GetBounds().X.ToString();
            this.YPositionTextBlock.Text = scene.GetBounds().Y.ToString();
            this.ZPositionTextBlock.Text = scene.GetBounds().Z.ToString();
        }

        public void WireEvents() {
            this.UpdateButtonVisibility();
            DateTime start = DateTime.Now;
            // Layout may not have run yet, so the size can be NaN or zero and the renderer cannot
            // size its surface. The loop pumps the dispatcher until a real size appears. After 25
            // seconds it gives up and continues with whatever size is there, which may still be
            // zero.
            while (double.IsNaN(this.ActualWidth) 
                        || double.IsNaN(this.ActualHeight) 
                        || (this.ActualHeight == 0d) 
                        || (this.ActualWidth == 0d)) {
                DispatcherPump.DoEvents();
                TimeSpan waited = DateTime.Now - start;
                if ((waited.TotalSeconds > 25d)) {
                    break;
                }
            }

            // The sizes are truncated to whole pixels, so 300.7 becomes 300.
            this.renderer.Resize(((int)(this.ActualWidth)), ((int)(this.ActualHeight)));
            // The renderer is sized and bound to the controller before the surface is attached.
            // Mouse and key input is routed only after that.
            this.renderer.BindEvents(this.controller);
            this.renderer.AttachSurface(this.d3dImage);
            this.MouseRightButtonDown += new MouseButtonEventHandler(this.controller.OnRightMouseDown);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(this.controller.OnMouseDownSelect);
            this.MouseRightButtonUp += new MouseButtonEventHandler(this.controller.OnRightMouseUp);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(this.controller.OnMouseUpSelect);
            this.MouseWheel += new MouseWheelEventHandler(this.controller.OnMouseWheel);
            this.MouseEnter += new MouseEventHandler(this.controller.OnMouseEnter);
            this.MouseLeave += new MouseEventHandler(this.controller.OnMouseLeave);
            this.MouseMove += new MouseEventHandler(this.controller.OnMouseMove);
            this.KeyDown += new KeyEventHandler(this.controller.OnKeyDown);
            this.KeyUp += new KeyEventHandler(this.controller.OnKeyUp);
            this.controller.AddSelectionChanged(new EventHandler(this.OnSelectionChanged));
            this.controller.AddModeChanged(new EventHandler(this.OnModeChanged));
            this.controller.AddHit(new HitEventHandler(this.ShowHitInfo));
        }

        public void RenderScene() {
            this.renderer.StartRendering();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
            // The view is marked dirty before the renderer resizes, so the next frame is redrawn
            // at the new size.
            this.controller.SetDirty(true);
            base.OnRenderSizeChanged(sizeInfo);
            this.renderer.OnSizeChanged(sizeInfo);
        }

        private void OnPanelMouseEnter(object sender, MouseEventArgs e) {
            if ((sender is Button)) {
                ((Button)(sender)).Focus();
            }
        }

        private void OnPanelMouseLeave(object sender, MouseEventArgs e) {
        }

        private void OnOptionMouseDown(object sender, MouseButtonEventArgs e) {
        }

        private void OnOptionMouseUp(object sender, MouseButtonEventArgs e) {
            this.optionEnabled = !(this.optionEnabled);
            this.PublishToggleState();
        }

        /// <summary>
        /// The toggle state is written to the shared property bag each time it flips.
        /// </summary>
        public void PublishToggleState() {
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString2(417595854), this.optionEnabled);
        }

        private void BeginInput() {
        }

        private void OnToolButtonClick(object sender, RoutedEventArgs e) {
            this.BeginInput();
            this.controller.DeselectAll();
            foreach (ToggleButton toggle in this.toggleButtons) {
                // Only the clicked toggle stays checked, like a radio group. A click from a plain
                // Button is never equal to a toggle, so it unchecks all of them.
                toggle.IsChecked = new bool?((toggle == sender));
            }

            if ((sender == this.ExportButton)) {
                this.controller.ActivateTool();
            }

            if ((sender == this.OrthographicToggle)) {
                this.StartPlayback();
            }

            if ((sender == this.RotateLeftButton)) {
                this.RotateLeft();
            }

            if ((sender == this.RotateRightButton)) {
                this.RotateRight();
            }

            if ((sender == this.ZoomInButton)) {
                this.ZoomIn();
            }

            if ((sender == this.ZoomOutButton)) {
                this.ZoomOut();
            }

            if ((sender == this.PanButton)) {
                this.Pan();
            }

            if ((sender == this.ShadedToggle)) {
                this.controller.SetModeNone();
            }

            if ((sender == this.PerspectiveToggle)) {
                this.controller.SetModeRotate();
            }

            if ((sender == this.WireframeToggle)) {
                this.controller.SetModeMove();
            }
        }

        private void RotateLeft() {
            this.controller.ApplyCommandA();
        }

        private void RotateRight() {
            this.controller.ApplyCommandB();
        }

        private void ZoomIn() {
            this.controller.ApplyCommandC();
        }

        private void ZoomOut() {
            this.controller.ApplyCommandD();
        }

        private void Pan() {
            // Pan runs only when the selection holds at least one toolpath. Otherwise it shows a
            // translated caption in the side panel instead.
            bool found = false;
            foreach (PathNode item in this.controller.Scene().Selected) {
                if ((item.GetAnchor() == ElementKind.Toolpath)) {
                    found = true;
                    break;
                }
            }

            if (found) {
                this.controller.ApplyCommandE();
                return;
            }

            Hit hit = new Hit {
                            ShowSide = true, 
                            Caption = DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533595)), 
                            Show = true};

            this.ShowHitInfo(this, hit);
        }

        private void StartPlayback() {
            // From here until HideInfo runs, ShowHint returns early.
            this.playbackMode = true;
            this.controller.ClearSelection();
            PanelBuilder scene = ((PanelBuilder)(this.controller.Scene()));
            // Playback needs a selection to take its bounds from. With none selected, playbackMode
            // is still set but the slider stays hidden.
            if ((scene.Selected.Count > 0)) {
                this.sceneBounds = scene.GetBounds(scene.Selected);
                this.PlaybackSlider.Maximum = 100d;
                // Setting 0 and then 100 makes sure ValueChanged fires even when the slider
                // already sat at 100. The first playback position is therefore always committed.
                this.PlaybackSlider.Value = 0d;
                this.PlaybackSlider.Value = 100d;
                this.PlaybackSlider.Interval = 1;
                this.PlaybackSlider.Visibility = Visibility.Visible;
            }
        }

        private void ShowHint(string hint) {
            // While playback is on, hover hints are suppressed so the panel keeps the playback
            // value. HideInfo turns playback off.
            if (this.playbackMode) {
                return;
            }

            this.inputActive = false;
            this.hintShown = true;
            this.ValueTextBox.Visibility = Visibility.Collapsed;
            this.ErrorLabel.Visibility = Visibility.Collapsed;
            this.DetailTextBox.Visibility = Visibility.Collapsed;
            // A null hint, or one equal to the decoded placeholder, takes the hide path instead of
            // showing a caption.
            if (((hint != null) 
                        && (hint != StringDecoder.DecodeString(1390533207)))) {
                this.SelectedNameLabel.Content = DocumentManager.Instance.Translate(hint);
                this.SelectedNameLabel.Visibility = Visibility.Visible;
                this.DetailsGrid.Visibility = Visibility.Visible;
                this.OverlayBorder.Visibility = Visibility.Visible;
                return;
            }

            if (this.hintShown) {
                this.SelectedNameLabel.Visibility = Visibility.Hidden;
                this.DetailsGrid.Visibility = Visibility.Hidden;
                this.hintShown = false;
            }
        }

        private void OnToolButtonMouseLeave(object sender, MouseEventArgs e) {
            // Hover hints act only while IsometricButton is collapsed, which means the isometric
            // panel is not in use.
            if ((this.IsometricButton.Visibility == Visibility.Collapsed)) {
                this.ShowHint(null);
            }
        }

        private void OnToolButtonMouseEnter(object sender, MouseEventArgs e) {
            if ((this.IsometricButton.Visibility != Visibility.Collapsed)) {
                return;
            }

            if ((this.playbackMode == false)) {
                this.InputBorder.Visibility = Visibility.Collapsed;
            }

            if ((sender == this.ExportButton)) {
                this.ShowHint(StringDecoder.DecryptString(428063210));
            }

            if ((sender == this.OrthographicToggle)) {
                this.ShowHint(StringDecoder.DecryptString(428063211));
            }

            if ((sender == this.RotateLeftButton)) {
                this.ShowHint(StringDecoder.DecryptString(428063208));
            }

            if ((sender == this.RotateRightButton)) {
                this.ShowHint(StringDecoder.DecryptString(428063209));
            }

            if ((sender == this.ZoomInButton)) {
                this.ShowHint(StringDecoder.DecryptString(428063214));
            }

            if ((sender == this.ZoomOutButton)) {
                this.ShowHint(StringDecoder.DecryptString(428063215));
            }

            if ((sender == this.PanButton)) {
                this.ShowHint(StringDecoder.DecryptString(428063212));
            }
        }

        private void OnValueKeyUp(object sender, KeyEventArgs e) {
            string text = this.ValueTextBox.Text;
            // Keys that produce a half-typed number are skipped: a minus sign, a zero, a decimal
            // point, or text ending in '.'. Converting and writing back text such as "1." would
            // turn it into "1" and drop what the user just typed.
            bool reformat = (e.Key != Key.Subtract) 
                        && (e.Key != Key.NumPad0) 
                        && (e.Key != Key.D0) 
                        && (e.Key != Key.Decimal) 
                        && (e.Key != Key.OemPeriod) 
                        && this.inputActive 
                        && ((text.Length == 0) 
                            || (text[(text.Length - 1)] != '.'));
            if (reformat) {
                try {
                    EditGuard.Begin(false);
                    // The conversion uses the type of the value first shown in the panel and the
                    // current culture. Text that does not parse throws and is ignored by the
                    // catch. The box then keeps the typed text and nothing is applied.
                    object value = Convert.ChangeType(this.ValueTextBox.Text, this.originalValue.GetType());
                    // false applies the value as a live preview. CommitValue passes true for the
                    // final apply.
                    this.controller.ApplyValue(value, false);
                    if (((value != this.originalValue) 
                                && (value != null))) {
                        this.ValueTextBox.Text = value.ToString();
                        // Caret-moving and deleting keys keep the user's caret where it is. Every
                        // other key moves the caret to the end of the rewritten text.
                        if (((e.Key != Key.Left) 
                                    && (e.Key != Key.Right) 
                                    && (e.Key != Key.Delete) 
                                    && (e.Key != Key.Back))) {
                            this.ValueTextBox.SelectionStart = this.ValueTextBox.Text.Length;
                            this.ValueTextBox.SelectionLength = 0;
                        }
                    }

                    EditGuard.End(false);
                }
                catch {
                    EditGuard.End(false);
                }
            }

            // Return and Tab commit the value, while Escape only moves focus back to the control
            // without committing.
            if (((e.Key == Key.Return) 
                        || (e.Key == Key.Tab))) {
                this.CommitValue();
            }

            if ((e.Key == Key.Escape)) {
                this.Focus();
            }
        }

        private void OnValueKeyDown(object sender, KeyEventArgs e) {
            // Tab is also handled on key-down. Focus navigation happens on key-down, so the key-up
            // may not reach this box.
            if ((e.Key == Key.Tab)) {
                this.CommitValue();
            }
        }

        private void CommitValue() {
            bool open = false;
            try {
                EditGuard.Begin(false);
                open = true;
                object value = Convert.ChangeType(this.ValueTextBox.Text, this.originalValue.GetType());
                this.controller.ApplyValue(value, true);
                if (((value != this.originalValue) 
                            && (value != null))) {
                    this.ValueTextBox.Text = value.ToString();
                }

                EditGuard.End(false);
                open = false;
                this.Focus();
                // After a commit, the detail box is selected whole so the next value can be typed
                // straight over it.
                if ((this.DetailTextBox.Visibility == Visibility.Visible)) {
                    this.DetailTextBox.SelectionStart = 0;
                    this.DetailTextBox.SelectionLength = this.DetailTextBox.Text.Length;
                    this.DetailTextBox.Focus();
                }
            }
            catch {
                if (open) {
                    EditGuard.End(false);
                }
            }
        }

        private void OnFrontClick(object sender, RoutedEventArgs e) {
        }

        private void OnTopClick(object sender, RoutedEventArgs e) {
            ViewMode mode = this.controller.GetMode();
            // The selection is copied into a new list before Restart. That way it can be restored
            // afterwards whatever Restart does to the scene's list.
            List<PathNode> selection = new List<PathNode>(this.controller.Scene().Selected);
            this.controller.Restart();

            if ((mode == ViewMode.Select)) {
                this.controller.Scene().SelectRange(selection);
                this.StartPlayback();
            }
        }

        private void OnSideClick(object sender, RoutedEventArgs e) {
        }

        private void OnIsometricClick(object sender, RoutedEventArgs e) {
            // Regeneration runs on the current operation first and then on every listed item.
            // OnScaleChanged is raised even when there is no controller or operation list.
            if (((this.controller != null) 
                        && (this.controller.GetOperations() != null))) {
                if ((this.controller.GetOperations().GetCurrent() != null)) {
                    this.controller.GetOperations().GetCurrent().Regenerate();
                }

                foreach (ShapeElement element in this.controller.GetOperations().GetItems()) {
                    element.Regenerate();
                }
            }

            this.OnScaleChanged();
        }

        private void OnIsometricMouseDown(object sender, MouseButtonEventArgs e) {
            // Preview mouse-down runs the same work as Click, so a full click can regenerate
            // twice.
            this.OnIsometricClick(sender, new RoutedEventArgs());
        }

        private void OnResetClick(object sender, RoutedEventArgs e) {
            this.controller.ResetView();
        }

        private void OnModeChanged(object sender, EventArgs e) {
        }

        private void OnSelectionChanged(object sender, EventArgs e) {
        }

        private void HideInfo() {
            this.DetailsGrid.Visibility = Visibility.Collapsed;
            this.ViewportHostControl.Visibility = Visibility.Collapsed;
            this.IsometricButton.Visibility = Visibility.Collapsed;
            this.UpdateDimensions(null, null);

            this.HideSliders();
            this.playbackMode = false;
        }

        private void ShowHitInfo(object sender, Hit hit) {
            // Hits are handled in a fixed order: slider-only, then hide, host text, the isometric
            // panel, and finally the general panel. Only the first matching case runs.
            if (hit.SliderOnly) {
                // A slider-only hit on anything other than an adjustable element, or on no
                // element, hides both sliders.
                if (((hit.Element == null) 
                            || (hit.Element.GetAnchor() != ElementKind.Adjustable))) {
                    this.HideSliders();
                    return;
                }

                this.ShowZoomSlider(hit.Element);
                return;
            }

            if (((hit.Show == false) 
                        && (hit.ShowIsometric == false))) {
                this.HideInfo();
                if (hit.Deselect) {
                    this.controller.DeselectAll();
                }

                this.OnDisplayChanged();
                return;
            }

            // Pumping the dispatcher lets the host text render before listeners of OnViewChanged
            // run.
            if (hit.ShowHost) {
                this.ViewportHostControl.Visibility = Visibility.Visible;
                this.ViewportHostControl.Text = hit.HostText;
                DispatcherPump.DoEvents();
                this.OnViewChanged();
                return;
            }

            if (hit.ShowIsometric) {
                this.OverlayBorder.Visibility = Visibility.Collapsed;
                this.IsometricButton.Visibility = Visibility.Visible;
                this.FrontButton.Visibility = Visibility.Collapsed;
                this.TopButton.Visibility = Visibility.Collapsed;
                this.SideButton.Visibility = Visibility.Collapsed;
                this.ResetButton.Visibility = Visibility.Collapsed;
                this.InputBorder.Visibility = Visibility.Visible;
                this.DetailsGrid.Visibility = Visibility.Visible;
                if (((hit.HostText != null) 
                            && (hit.HostText != StringDecoder.DecodeString4(978986909)))) {
                    this.ViewportHostControl.Visibility = Visibility.Visible;
                    this.ViewportHostControl.Text = hit.HostText;
                    DispatcherPump.DoEvents();
                    this.OnViewChanged();
                }

                return;
            }

            this.BeginInput();
            this.IsEnabled = true;
            this.FrontButton.Visibility = (hit.ShowFront ? Visibility.Visible : Visibility.Collapsed);
            this.SideButton.Visibility = (hit.ShowSide ? Visibility.Visible : Visibility.Collapsed);
            this.IsometricButton.Visibility = (hit.ShowIsometric ? Visibility.Visible : Visibility.Collapsed);
            this.TopButton.Visibility = (hit.ShowTop ? Visibility.Visible : Visibility.Collapsed);
            this.ResetButton.Visibility = (hit.ShowReset ? Visibility.Visible : Visibility.Collapsed);
            this.OverlayBorder.Visibility = Visibility.Visible;

            // The input row shows when any of its buttons does. The whole details grid shows when
            // the input row or the caption is visible.
            bool showInput = (hit.ShowFront || hit.ShowSide || hit.ShowIsometric || hit.ShowReset);
            this.InputBorder.Visibility = (showInput ? Visibility.Visible : Visibility.Collapsed);
            this.SelectedNameLabel.Content = hit.Caption;
            this.SelectedNameLabel.Visibility = (((hit.Caption != StringDecoder.DecodeText(1401822842)) 
                        && (hit.Caption != null)) ? Visibility.Visible : Visibility.Collapsed);
            this.DetailsGrid.Visibility = ((showInput 
                        || (this.SelectedNameLabel.Visibility == Visibility.Visible)) ? Visibility.Visible : Visibility.Collapsed);
            if ((hit.Value != null)) {
                EditGuard.Begin(false);
                this.ValueTextBox.Text = hit.Value.ToString();
                this.ValueTextBox.Visibility = Visibility.Visible;
                EditGuard.End(false);
                // inputActive is set only when the hit carries a value. ShowHint clears it, so
                // typing does nothing until the next value hit.
                this.inputActive = true;
                this.originalValue = hit.Value;
            }
            else {
                this.ValueTextBox.Visibility = Visibility.Hidden;
            }

            // Without a detail value, the detail box and its label are hidden and detailActive
            // keeps its previous state.
            if ((hit.Detail == null)) {
                this.ErrorLabel.Visibility = Visibility.Hidden;
                this.DetailTextBox.Visibility = Visibility.Hidden;
                return;
            }

            EditGuard.Begin(false);
            this.DetailTextBox.Text = hit.Detail.ToString();
            EditGuard.End(false);
            this.DetailTextBox.Visibility = Visibility.Visible;
            this.ErrorLabel.Content = hit.DetailLabel;
            this.ErrorLabel.Visibility = Visibility.Visible;
            this.detailActive = true;
            this.detailValue = hit.Detail;
        }

        private void ShowZoomSlider(PathNode element) {
            if ((element.GetAnchor() != ElementKind.Adjustable)) {
                return;
            }

            this.sliderTarget = ((ResourceDisposer)(element));
            // Value is reset to 0 first so the new Maximum cannot coerce a stale value.
            // sliderTarget is already assigned, so each Value assignment below raises
            // OnZoomValueChanged and pushes that value into the element.
            this.ZoomSlider.Value = 0d;
            this.ZoomSlider.Maximum = this.sliderTarget.GetViewBounds().GetLength();
            // This sets a provisional value of one fortieth of the range, and LargeChange is one
            // tenth of it. With a length of 200, those are 5 and 20. The final value comes from
            // the element's own setting.
            this.ZoomSlider.Value = (this.ZoomSlider.Maximum / 40d);
            this.ZoomSlider.LargeChange = (this.ZoomSlider.Maximum / 10d);
            this.ZoomSlider.Value = this.sliderTarget.GetPointSet();
            this.ZoomSlider.Visibility = Visibility.Visible;
        }

        private void HideSliders() {
            this.ZoomSlider.Visibility = Visibility.Collapsed;
            this.PlaybackSlider.Visibility = Visibility.Hidden;
        }

        private void OnPlaybackValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            double position;
            EditGuard.Begin(false);
            // This maps the slider's 0..100 onto the selection bounds, starting at X and spanning
            // SizeZ. For example, with X = 10, SizeZ = 50 and the slider at 40, the position is 10
            // + 50 * 40 / 100 = 30. Each change is written into ValueTextBox and committed at
            // once.
            position = (this.sceneBounds.X + ((this.sceneBounds.SizeZ * this.PlaybackSlider.Value) / 100d));
            this.ValueTextBox.Text = position.ToString();
            EditGuard.End(false);
            this.CommitValue();
        }

        private void OnZoomValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if ((this.sliderTarget != null)) {
                // A dragged value is applied to the element and the view refreshes without a full
                // rebuild.
                this.lastZoomValue = this.ZoomSlider.Value;
                this.sliderTarget.SetPosition(this.ZoomSlider.Value);
                this.controller.Refresh(false);
            }
        }

        private void OnZoomMouseDown(object sender, MouseButtonEventArgs e) {
            if ((this.sliderTarget != null)) {
                this.sliderTarget.OnLoaded();
            }
        }

        /// <summary>
        /// On release, the element gets the end notification and then the final value, which is
        /// applied once more.
        /// </summary>
        private void OnZoomMouseUp(object sender, MouseButtonEventArgs e) {
            if ((this.sliderTarget != null)) {
                this.sliderTarget.OnUnloaded();
                this.sliderTarget.SetPosition(this.ZoomSlider.Value);
                this.controller.Refresh(false);
            }
        }

        private void OnControlGotFocus(object sender, RoutedEventArgs e) {
            // Focus moving to this control itself or to either slider leaves FocusTracker alone.
            // Otherwise dragging a slider would reset it.
            if (this.IsFocused) {
                return;
            }

            if ((((object)(Keyboard.FocusedElement)) == ((object)(this.ZoomSlider)))) {
                return;
            }

            if ((((object)(Keyboard.FocusedElement)) == ((object)(this.PlaybackSlider)))) {
                return;
            }

            FocusTracker.Reset(0d, 0d);
        }

        public void UpdateButtonVisibility() {
            // Each tool button shows only when its rule passes. Pan and RotateLeft become Hidden
            // and keep their layout space, while the others collapse.
            if (CodeChecker.Instance.ValidateRuleFifteen()) {
                this.OrthographicToggle.Visibility = Visibility.Visible;
            }
            else {
                this.OrthographicToggle.Visibility = Visibility.Collapsed;
            }

            if (CodeChecker.Instance.ValidateRuleThirteen()) {
                this.ZoomOutButton.Visibility = Visibility.Visible;
            }
            else {
                this.ZoomOutButton.Visibility = Visibility.Collapsed;
            }

            if (CodeChecker.Instance.ValidateRuleTen()) {
                this.RotateRightButton.Visibility = Visibility.Visible;
            }
            else {
                this.RotateRightButton.Visibility = Visibility.Collapsed;
            }

            if (CodeChecker.Instance.ValidateRuleTwelve()) {
                this.ZoomInButton.Visibility = Visibility.Visible;
            }
            else {
                this.ZoomInButton.Visibility = Visibility.Collapsed;
            }

            if (CodeChecker.Instance.ValidateRuleFourteen()) {
                this.PanButton.Visibility = Visibility.Visible;
            }
            else {
                this.PanButton.Visibility = Visibility.Hidden;
            }

            if (CodeChecker.Instance.ValidateRuleEleven()) {
                // The return skips the Hidden assignment below, which applies only when the rule
                // fails.
                this.RotateLeftButton.Visibility = Visibility.Visible;
                return;
            }

            this.RotateLeftButton.Visibility = Visibility.Hidden;
        }
    }
}
