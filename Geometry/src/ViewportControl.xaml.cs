/*
 * Hosts a Direct3D-rendered scene inside a WPF content control and routes user input to a
 * SceneViewport. The constructor paints a D3DImage as the root grid background and localizes the
 * labels. SetHost stores the viewport and subscribes to its changes. WireEvents, which must run
 * after SetHost, waits for a nonzero layout size, hands size, viewport and surface to the
 * renderer, and forwards mouse and keyboard events to the viewport. Tool buttons switch viewport
 * modes or trigger selection operations, while OnActionRequested turns the viewport's edit
 * requests into prompts, value boxes, action buttons and sliders, whose typed values flow back
 * through OnValueKeyDown and CommitValue into ApplyPendingMode.
 */
namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    
    
    public partial class ViewportControl : System.Windows.Controls.ContentControl {
        
        /// <summary>
        /// WPF image surface the renderer draws into; it is created before InitializeComponent so
        /// the constructor can use it as the root grid's background brush.
        /// </summary>
        private D3DImage d3dImage;
        
        /// <summary>
        /// Renderer built in the constructor; WireEvents gives it the size, viewport and d3dImage
        /// surface, and Reset and OnRenderSizeChanged forward to it.
        /// </summary>
        private D3DFontHost renderer;
        
        /// <summary>
        /// Set by SetHost; most handlers dereference it without a null check, so SetHost must run
        /// before WireEvents, any resize, or any tool click.
        /// </summary>
        private SceneViewport sceneViewport;
        
        /// <summary>
        /// Flipped by the fly toggle and written to the settings store under "IsFlying" by
        /// ToggleDisplay.
        /// </summary>
        private bool isFlying;
        
        /// <summary>
        /// Bounds of the selected items captured when scaling starts; OnScaleSliderChanged maps the
        /// slider percentage onto their Z extent.
        /// </summary>
        private Rect3D selectionBounds;
        
        /// <summary>
        /// Set by ShowHint when it runs; its else branch reads it to decide whether to collapse the
        /// prompt.
        /// </summary>
        private bool isHintShown;
        
        /// <summary>
        /// Every ToggleButton found under modeBorder at construction; OnToolClick checks only the
        /// clicked one, so they behave like a radio group.
        /// </summary>
        private List<FrameworkElement> toggleButtons;
        
        /// <summary>
        /// Track item bound to the track slider; the slider handlers do nothing while it is null.
        /// </summary>
        private TrackSurface activeTrack;
        
        private double trackPosition;
        
        /// <summary>
        /// True once an edit request supplied a Tag for valueBox; OnValueKeyDown applies live edits
        /// only while it is set, and ShowHint clears it.
        /// </summary>
        private bool isValueEditable;
        
        /// <summary>
        /// Tag from the last edit request; its runtime type is the target type when valueBox text
        /// is converted, and if it is null the conversion calls throw and their catch blocks
        /// swallow the exception.
        /// </summary>
        private object originalValue;
        
        /// <summary>
        /// wait for input
        /// </summary>
        private bool isWaitingForInput;
        
        /// <summary>
        /// Source value from the last edit request, shown in secondaryBox.
        /// </summary>
        private object secondaryValue;
        
        /// <summary>
        /// True from StartScaling until EndInput; while set, ShowHint leaves the prompt untouched
        /// and hovering a tool keeps the action border visible.
        /// </summary>
        private bool isScaling;
        
        private IEditable viewportItem;
        
        /// <summary>
        /// Raised by OnActionRequested after a successful edit's message is shown.
        /// </summary>
        public event System.EventHandler SceneChanged;
        
        /// <summary>
        /// Raised by OnActionRequested when an edit ends without a pending request.
        /// </summary>
        public event System.EventHandler ViewChanged;
        
        /// <summary>
        /// Raised by OnFinishClick after the border brush's items are activated.
        /// </summary>
        public event System.EventHandler FrameRendered;
        
        /// <summary>
        /// The null check skips raising when no handler is subscribed; the same pattern is used by
        /// the other two raise methods.
        /// </summary>
        protected void RaiseSceneChanged() {
            if ((this.SceneChanged != null))
            {
                this.SceneChanged(this, System.EventArgs.Empty);
            }
        }
        
        protected void RaiseViewChanged() {
            if ((this.ViewChanged != null))
            {
                this.ViewChanged(this, System.EventArgs.Empty);
            }
        }
        
        protected void RaiseFrameRendered() {
            if ((this.FrameRendered != null))
            {
                this.FrameRendered(this, System.EventArgs.Empty);
            }
        }
        
        public IEditable GetViewportItem() {
            return this.viewportItem;
        }
        
        public D3DFontHost GetScene() {
            return this.renderer;
        }
        
        /// <summary>
        /// Order matters: d3dImage must exist before it becomes the background brush, and named
        /// elements such as RootGrid and modeBorder exist only after InitializeComponent.
        /// </summary>
        public ViewportControl() {
            this.d3dImage = new D3DImage();
            InitializeComponent();
            this.renderer = new D3DDevice();
            this.RootGrid.Background = new ImageBrush(this.d3dImage);
            // Subscribing keeps the labels in step with later language switches; the direct call
            // with null arguments fills them for the current language right away.
            Localizer.Creator.AddLanguageChanged(new System.EventHandler(this.OnLanguageChanged));
            this.OnLanguageChanged(null, null);
            this.toggleButtons = new List<FrameworkElement>();
            // The mode toggle buttons are collected once, so only buttons present under modeBorder
            // at construction take part in OnToolClick's exclusive check.
            this.toggleButtons.AddRange(((IEnumerable<FrameworkElement>)(CanvasHelper.FindChildren(this.modeBorder, typeof(System.Windows.Controls.Primitives.ToggleButton)))));
            // Both sliders start hidden; ShowTrackSlider and StartScaling reveal them, and
            // HideSliders collapses them again.
            this.trackSlider.Visibility = Visibility.Collapsed;
            this.scaleSlider.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// Fills each button label and caption from a translation key; each button's Content must
        /// be a Label, or the cast throws.
        /// </summary>
        private void OnLanguageChanged(object sender, EventArgs e) {
            ((Label)(this.applyButton.Content)).Content = Localizer.Creator.Translate("사영");
            ((Label)(this.scaleButton.Content)).Content = Localizer.Creator.Translate("동");
            ((Label)(this.optionButton.Content)).Content = Localizer.Creator.Translate("위");
            ((Label)(this.finishButton.Content)).Content = Localizer.Creator.Translate("남");
            ((Label)(this.resetButton.Content)).Content = Localizer.Creator.Translate("정면");
            this.sizeLabel.Text = Localizer.Creator.Translate("넓이");
            this.positionLabel.Text = Localizer.Creator.Translate("모양");
        }
        
        /// <summary>
        /// The host must be a SceneViewport, or the cast throws InvalidCastException; the
        /// subscribed handler refreshes the size and position boxes whenever the viewport reports a
        /// change.
        /// </summary>
        public void SetHost(IEditable host) {
            this.sceneViewport = ((SceneViewport)(host));
            this.sceneViewport.AddChangedHandler(new System.EventHandler(this.UpdateBoundsDisplay));
        }
        
        /// <summary>
        /// Reads the foreground brush as an ItemArranger and writes the three sizes and three
        /// origin coordinates of its bounds into the text boxes, calling Bounds() once for each
        /// box; sender and e are not read, so EndInput can pass nulls.
        /// </summary>
        private void UpdateBoundsDisplay(object sender, EventArgs e) {
            ItemArranger camera = ((ItemArranger)(this.sceneViewport.GetForegroundBrush()));
            this.sizeXText.Text = camera.Bounds().SizeX.ToString();
            this.sizeYText.Text = camera.Bounds().SizeY.ToString();
            this.sizeZText.Text = camera.Bounds().SizeZ.ToString();
            this.positionXText.Text = camera.Bounds().X.ToString();
            this.positionYText.Text = camera.Bounds().Y.ToString();
            this.positionZText.Text = camera.Bounds().Z.ToString();
        }
        
        /// <summary>
        /// Must run after SetHost. It pumps the dispatcher with ThreadHelper.DoEvents until layout
        /// yields a width and height that are neither NaN nor zero, giving up after 25 seconds, in
        /// which case the renderer receives whatever size is current, possibly zero.
        /// </summary>
        public void WireEvents() {
            DateTime state = DateTime.Now;
            while (((double.IsNaN(this.ActualWidth) 
                        || (double.IsNaN(this.ActualHeight) 
                        || ((this.ActualHeight == 0) 
                        || (this.ActualWidth == 0)))) 
                        && ((DateTime.Now - state).TotalSeconds <= 25)))
            {
                ThreadHelper.DoEvents();
            }
            // The int casts truncate, e.g. an actual size of 640.8 by 480.6 becomes 640 by 480.
            this.renderer.SetSize(((int)(this.ActualWidth)), ((int)(this.ActualHeight)));
            // Renderer setup comes before input forwarding, so viewport handlers receive events
            // only after the renderer has its viewport and surface.
            this.renderer.AttachViewport(this.sceneViewport);
            this.renderer.SetSurface(this.d3dImage);
            // Each mouse and key event of this control is forwarded unfiltered to a viewport
            // handler; this control adds no handling of its own here.
            this.MouseRightButtonDown += new MouseButtonEventHandler(this.sceneViewport.HandleRightButtonDown);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(this.sceneViewport.HandlePointSelection);
            this.MouseRightButtonUp += new MouseButtonEventHandler(this.sceneViewport.HandleRightButtonUp);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(this.sceneViewport.CommitSelection);
            this.MouseWheel += new MouseWheelEventHandler(this.sceneViewport.HandleMouseWheel);
            this.MouseEnter += new System.Windows.Input.MouseEventHandler(this.sceneViewport.HandleMouseMoveIdle);
            this.MouseLeave += new System.Windows.Input.MouseEventHandler(this.sceneViewport.HandleMouseLeave);
            this.MouseMove += new System.Windows.Input.MouseEventHandler(this.sceneViewport.HandleMouseDrag);
            this.KeyDown += new System.Windows.Input.KeyEventHandler(this.sceneViewport.HandleKeyDown);
            this.KeyUp += new System.Windows.Input.KeyEventHandler(this.sceneViewport.HandleKeyUp);
            // Only the action-request subscription drives this control's UI; the background and
            // foreground handlers here have empty bodies.
            this.sceneViewport.AddBackgroundChanged(new System.EventHandler(this.OnBackgroundChanged));
            this.sceneViewport.AddForegroundChanged(new System.EventHandler(this.OnForegroundChanged));
            this.sceneViewport.AddActionRequested(new ActionHandler(this.OnActionRequested));
        }
        
        public void Reset() {
            this.renderer.OnLoad();
        }
        
        /// <summary>
        /// Dereferences sceneViewport and renderer, so a resize before SetHost and the
        /// constructor's renderer setup would throw; the viewport is flagged dirty before the
        /// renderer sees the new size.
        /// </summary>
        protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo) {
            this.sceneViewport.SetDirtyFlag(true);
            base.OnRenderSizeChanged(sizeInfo);
            this.renderer.OnSizeChanged(sizeInfo);
        }
        
        /// <summary>
        /// Only Button senders are highlighted; other elements raising the event are ignored.
        /// </summary>
        private void OnBorderMouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            if ((sender is System.Windows.Controls.Button))
            {
                ColorConverter.Highlight(((System.Windows.Controls.Button)(sender)));
            }
        }
        
        private void OnBorderMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
        }
        
        private void OnBorderMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        }
        
        /// <summary>
        /// Inverts the flag and persists the new value through ToggleDisplay.
        /// </summary>
        private void OnFlyToggleMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.isFlying = (this.isFlying == false);
            this.ToggleDisplay();
        }
        
        public void ToggleDisplay() {
            SettingsStore2.FieldAccessor.SetValue("IsFlying", this.isFlying);
        }
        
        private void ResetTools() {
        }
        
        /// <summary>
        /// Clears the viewport selection, checks only the clicked toggle, then matches the sender
        /// against the tool buttons so that at most one action runs; the Zoom button runs
        /// ClearSelection, and an unmatched sender gets only the clearing and unchecking.
        /// </summary>
        private void OnToolClick(object sender, System.Windows.RoutedEventArgs e) {
            this.ResetTools();
            this.sceneViewport.ClearSelectedItems();
            // The cast holds because the list was filled only with ToggleButton children.
            for (System.Int32 f = 0; (f < this.toggleButtons.Count); f = (f + 1))
            {
                ToggleButton item = ((ToggleButton)(this.toggleButtons[f]));
                item.IsChecked = (item == sender);
            }
            if ((sender == this.refreshButton))
            {
                this.sceneViewport.RefreshSurface();
            }
            else
            {
                if ((sender == this.scaleModeButton))
                {
                    this.StartScaling();
                }
                else
                {
                    if ((sender == this.addButton))
                    {
                        this.AddSelection();
                    }
                    else
                    {
                        if ((sender == this.removeButton))
                        {
                            this.RemoveSelection();
                        }
                        else
                        {
                            if ((sender == this.changeButton))
                            {
                                this.ChangeSelection();
                            }
                            else
                            {
                                if ((sender == this.ZoomButton))
                                {
                                    this.ClearSelection();
                                }
                                else
                                {
                                    if ((sender == this.moveButton))
                                    {
                                        this.MoveSelection();
                                    }
                                    else
                                    {
                                        if ((sender == this.idleModeButton))
                                        {
                                            this.sceneViewport.SetModeIdle();
                                        }
                                        else
                                        {
                                            if ((sender == this.moveModeButton))
                                            {
                                                this.sceneViewport.SetModeMove();
                                            }
                                            else
                                            {
                                                if ((sender == this.selectModeButton))
                                                {
                                                    this.sceneViewport.SetModeSelect();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        private void AddSelection() {
            this.sceneViewport.NotifySelectionAdded();
        }
        
        private void RemoveSelection() {
            this.sceneViewport.NotifySelectionRemoved();
        }
        
        private void ChangeSelection() {
            this.sceneViewport.NotifySelectionChanged();
        }
        
        private void ClearSelection() {
            this.sceneViewport.NotifySelectionCleared();
        }
        
        /// <summary>
        /// If any selected item has kind Profile, the move goes to the viewport. Otherwise,
        /// including an empty selection, nothing moves: an edit request with IsRequested and
        /// IsRefresh is fed to OnActionRequested, which reaches its final branch and shows the
        /// translated prompt with the option button.
        /// </summary>
        private void MoveSelection() {
            bool small = false;
            foreach (DrawingItem item in this.sceneViewport.GetForegroundBrush().GetSelectedItems())
            {
                if ((item.Transform == ElementKind.Profile))
                {
                    small = true;
                }
            }
            if (small)
            {
                this.sceneViewport.NotifySelectionMoved();
            }
            else
            {
                EditRequestArgs args = new EditRequestArgs();
                args.IsRefresh = true;
                args.Text = Localizer.Creator.Translate("최소가격평면도브림");
                args.IsRequested = true;
                this.OnActionRequested(this, args);
            }
        }
        
        /// <summary>
        /// Captures the selection bounds after rebuilding the point list, then shows the scale
        /// slider on a 0 to 100 range starting at 100; isScaling suppresses ShowHint until EndInput
        /// clears it.
        /// </summary>
        private void StartScaling() {
            this.isScaling = true;
            this.sceneViewport.RebuildPointList();
            this.selectionBounds = ((ItemArranger)(this.sceneViewport.GetForegroundBrush())).GetBounds(((ItemArranger)(this.sceneViewport.GetForegroundBrush())).GetSelectedItems());
            this.scaleSlider.Maximum = 100;
            this.scaleSlider.Minimum = 0;
            this.scaleSlider.Value = 100;
            this.scaleSlider.Interval = 1;
            this.scaleSlider.Visibility = Visibility.Visible;
        }
        
        /// <summary>
        /// Returns at once during scaling; otherwise it hides the value and secondary inputs, ends
        /// live editing, and shows the translated hint for any text other than null or the "확인"
        /// key.
        /// </summary>
        private void ShowHint(string text) {
            if (this.isScaling)
            {
                return;
            }
            this.isValueEditable = false;
            this.isHintShown = true;
            this.valueBox.Visibility = Visibility.Collapsed;
            this.secondaryLabel.Visibility = Visibility.Collapsed;
            this.secondaryBox.Visibility = Visibility.Collapsed;
            if (((text != null) 
                        && (text != "확인")))
            {
                this.promptLabel.Content = Localizer.Creator.Translate(text);
                this.promptLabel.Visibility = Visibility.Visible;
                this.promptGrid.Visibility = Visibility.Visible;
                this.promptBorder.Visibility = Visibility.Visible;
            }
            else
            {
                // isHintShown was set just above, so for null or the "확인" key this branch always
                // collapses the label and grid, leaving promptBorder as it was.
                if (this.isHintShown)
                {
                    this.promptLabel.Visibility = Visibility.Collapsed;
                    this.promptGrid.Visibility = Visibility.Collapsed;
                    this.isHintShown = false;
                }
            }
        }
        
        /// <summary>
        /// Hover hints are frozen while the finish button is visible, so the prompt of a pending
        /// KeepUndo request is not overwritten.
        /// </summary>
        private void OnToolMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            if ((this.finishButton.Visibility != Visibility.Collapsed))
            {
                return;
            }
            this.ShowHint(null);
        }
        
        /// <summary>
        /// Each listed tool button maps to its own hint key; senders not listed leave the hint as
        /// it is.
        /// </summary>
        private void OnToolMouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            if ((this.finishButton.Visibility != Visibility.Collapsed))
            {
                return;
            }
            if ((this.isScaling == false))
            {
                this.actionBorder.Visibility = Visibility.Collapsed;
            }
            if ((sender == this.refreshButton))
            {
                this.ShowHint("4점");
            }
            if ((sender == this.scaleModeButton))
            {
                this.ShowHint("직직");
            }
            if ((sender == this.addButton))
            {
                this.ShowHint("여기");
            }
            if ((sender == this.removeButton))
            {
                this.ShowHint("한점");
            }
            if ((sender == this.changeButton))
            {
                this.ShowHint("길이");
            }
            if ((sender == this.ZoomButton))
            {
                this.ShowHint("거리");
            }
            if ((sender == this.moveButton))
            {
                this.ShowHint("직선");
            }
        }
        
        /// <summary>
        /// Applies the typed value live, as non-final, except for the minus, zero and decimal-point
        /// keys or text ending in '.', because rewriting such partial input would break it, e.g.
        /// converting "1.50" to a double and back gives "1.5" and drops the zero just typed. Return
        /// and Tab then commit as final.
        /// </summary>
        private void OnValueKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            object value = null;
            if (((e.Key != System.Windows.Input.Key.Subtract) 
                        && ((e.Key != System.Windows.Input.Key.NumPad0) 
                        && ((e.Key != System.Windows.Input.Key.D0) 
                        && ((e.Key != System.Windows.Input.Key.Decimal) 
                        && ((e.Key != System.Windows.Input.Key.OemPeriod) 
                        && (this.isValueEditable 
                        && ((this.valueBox.Text.Length == 0) 
                        || (this.valueBox.Text[(this.valueBox.Text.Length - 1)] != '.')))))))))
            {
                try
                {
                    // Updates are suspended around the conversion and the text rewrite so that
                    // setting the text does not start another round. If an exception is thrown,
                    // the catch below resumes updates.
                    AppInfo.SuspendUpdates(false);
                    // Convert.ChangeType uses the current culture and throws on text like "abc" or
                    // empty text; the catch then only resumes updates and leaves the text as
                    // typed.
                    value = System.Convert.ChangeType(this.valueBox.Text, this.originalValue.GetType());
                    this.sceneViewport.ApplyPendingMode(value, false);
                    // The converted value is a new boxed object, so this reference test normally
                    // passes and the text is rewritten in ToString form, e.g. "007" for an int
                    // becomes "7".
                    if ((value != this.originalValue))
                    {
                        if ((value != null))
                        {
                            this.valueBox.Text = value.ToString();
                            // Arrow, Delete and Backspace keep their caret position; any other key
                            // puts the caret at the end of the rewritten text so typing continues
                            // there.
                            if (((e.Key != System.Windows.Input.Key.Left) 
                                        && ((e.Key != System.Windows.Input.Key.Right) 
                                        && ((e.Key != System.Windows.Input.Key.Delete) 
                                        && (e.Key != System.Windows.Input.Key.Back)))))
                            {
                                this.valueBox.SelectionStart = this.valueBox.Text.Length;
                                this.valueBox.SelectionLength = 0;
                            }
                        }
                    }
                    AppInfo.ResumeUpdates(false);
                }
                catch (System.Exception )
                {
                    AppInfo.ResumeUpdates(false);
                }
            }
            if (((e.Key == System.Windows.Input.Key.Return) 
                        || (e.Key == System.Windows.Input.Key.Tab)))
            {
                this.CommitValue();
            }
            // Escape applies nothing further and returns focus to the control.
            if ((e.Key == System.Windows.Input.Key.Escape))
            {
                this.Focus();
            }
        }
        
        /// <summary>
        /// Commits on Tab in the preview pass, before the key can move focus out of the box.
        /// </summary>
        private void OnValuePreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if ((e.Key == System.Windows.Input.Key.Tab))
            {
                this.CommitValue();
            }
        }
        
        /// <summary>
        /// Final commit: converts valueBox text to originalValue's type and applies it with the
        /// final flag. The suspended flag makes the catch resume updates only when suspension is
        /// still in effect, keeping every suspend paired with one resume. On success with a visible
        /// secondary box, its whole text is selected and focused so the second value can be typed
        /// straight away.
        /// </summary>
        private void CommitValue() {
            bool suspended = false;
            try
            {
                AppInfo.SuspendUpdates(false);
                suspended = true;
                object value = System.Convert.ChangeType(this.valueBox.Text, this.originalValue.GetType());
                this.sceneViewport.ApplyPendingMode(value, true);
                if ((value != this.originalValue))
                {
                    if ((value != null))
                    {
                        this.valueBox.Text = value.ToString();
                    }
                }
                AppInfo.ResumeUpdates(false);
                suspended = false;
                // Focus moves to the control first, so the value box loses focus even when no
                // secondary box follows.
                this.Focus();
                if (this.secondaryBox.Visibility != Visibility.Visible)
                {
                    return;
                }
                this.secondaryBox.SelectionStart = 0;
                this.secondaryBox.SelectionLength = this.secondaryBox.Text.Length;
                this.secondaryBox.Focus();
            }
            catch (System.Exception )
            {
                if (suspended)
                {
                    AppInfo.ResumeUpdates(false);
                }
            }
        }
        
        private void OnApplyClick(object sender, System.Windows.RoutedEventArgs e) {
        }
        
        /// <summary>
        /// The mode is read and the selection copied before BuildOverlay runs; in Select mode the
        /// copy is written back before StartScaling reads the bounds of the selected items.
        /// </summary>
        private void OnScaleClick(object sender, System.Windows.RoutedEventArgs e) {
            InteractionMode mode = this.sceneViewport.Mode();
            List<DrawingItem> selection = new List<DrawingItem>(this.sceneViewport.GetForegroundBrush().GetSelectedItems());
            this.sceneViewport.BuildOverlay();
            if ((mode == InteractionMode.Select))
            {
                this.sceneViewport.GetForegroundBrush().SetSelectedItems(selection);
                this.StartScaling();
            }
        }
        
        private void OnOptionClick(object sender, System.Windows.RoutedEventArgs e) {
        }
        
        /// <summary>
        /// Activates the border brush's selected item, then each shape in its selection;
        /// FrameRendered is raised even when there is no viewport or border brush.
        /// </summary>
        private void OnFinishClick(object sender, System.Windows.RoutedEventArgs e) {
            if (((this.sceneViewport != null) 
                        && (this.sceneViewport.GetBorderBrush() != null)))
            {
                if ((this.sceneViewport.GetBorderBrush().GetSelectedItem() != null))
                {
                    this.sceneViewport.GetBorderBrush().GetSelectedItem().Activate();
                }
                foreach (Shape3D shape in this.sceneViewport.GetBorderBrush().GetSelection())
                {
                    shape.Activate();
                }
            }
            this.RaiseFrameRendered();
        }
        
        /// <summary>
        /// A right click on the finish button acts like a left click.
        /// </summary>
        private void OnFinishRightClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.OnFinishClick(sender, new System.Windows.RoutedEventArgs());
        }
        
        private void OnResetClick(object sender, System.Windows.RoutedEventArgs e) {
            this.sceneViewport.ResetSelection();
        }
        
        private void OnForegroundChanged(object sender, EventArgs e) {
        }
        
        private void OnBackgroundChanged(object sender, EventArgs e) {
        }
        
        /// <summary>
        /// Ends an edit: clearing isScaling lets ShowHint and hover hints work again, and the
        /// bounds boxes are refreshed from the foreground brush.
        /// </summary>
        private void EndInput() {
            this.promptGrid.Visibility = Visibility.Collapsed;
            this.valueDisplay.Visibility = Visibility.Collapsed;
            this.finishButton.Visibility = Visibility.Collapsed;
            this.UpdateBoundsDisplay(null, null);
            this.HideSliders();
            this.isScaling = false;
        }
        
        /// <summary>
        /// Turns a viewport edit request into UI state, checking flags in fixed priority, each
        /// branch returning. A cancelled request only toggles sliders; one neither requested nor
        /// KeepUndo ends input; a success shows its message; KeepUndo shows only the finish button;
        /// anything else lays out the prompt, action buttons and value boxes from the flags.
        /// </summary>
        private void OnActionRequested(object sender, EditRequestArgs e) {
            if (e.IsCancelled)
            {
                // A cancelled request naming a Track item shows the track slider for it; any other
                // cancelled request hides both sliders.
                if (((e.Range != null) 
                            && (e.Range.Transform == ElementKind.Track)))
                {
                    this.ShowTrackSlider(e.Range);
                }
                else
                {
                    this.HideSliders();
                }
                return;
            }
            if (((e.IsRequested == false) 
                        && (e.KeepUndo == false)))
            {
                this.EndInput();
                // IsHandled also clears the viewport selection before ViewChanged is raised.
                if (e.IsHandled)
                {
                    this.sceneViewport.ClearSelectedItems();
                }
                this.RaiseViewChanged();
                return;
            }
            if (e.IsSuccess)
            {
                this.valueDisplay.Visibility = Visibility.Visible;
                this.valueDisplay.SetText(e.Message);
                // Pumping the dispatcher lets the message display update before SceneChanged
                // handlers run.
                ThreadHelper.DoEvents();
                this.RaiseSceneChanged();
                return;
            }
            if (e.KeepUndo)
            {
                this.promptBorder.Visibility = Visibility.Collapsed;
                this.finishButton.Visibility = Visibility.Visible;
                this.applyButton.Visibility = Visibility.Collapsed;
                this.scaleButton.Visibility = Visibility.Collapsed;
                this.optionButton.Visibility = Visibility.Collapsed;
                this.resetButton.Visibility = Visibility.Collapsed;
                return;
            }
            this.ResetTools();
            this.IsEnabled = true;
            this.applyButton.Visibility = (e.ClearsSelection ? Visibility.Visible : Visibility.Collapsed);
            this.optionButton.Visibility = (e.IsRefresh ? Visibility.Visible : Visibility.Collapsed);
            // KeepUndo is false on this path, so this line always collapses the finish button.
            this.finishButton.Visibility = (e.KeepUndo ? Visibility.Visible : Visibility.Collapsed);
            this.scaleButton.Visibility = (e.IsSilent ? Visibility.Visible : Visibility.Collapsed);
            this.resetButton.Visibility = (e.ForceRedraw ? Visibility.Visible : Visibility.Collapsed);
            this.promptBorder.Visibility = Visibility.Visible;
            // IsSilent shows the scale button but does not count here, so a request with only
            // IsSilent shows that button while actionBorder stays collapsed.
            bool showActions = (e.ClearsSelection 
                        || (e.IsRefresh 
                        || (e.KeepUndo 
                        || e.ForceRedraw)));
            this.actionBorder.Visibility = (showActions ? Visibility.Visible : Visibility.Collapsed);
            this.promptLabel.Content = e.Text;
            // Null or the "확인" key hides the label, and with no actions either, the whole prompt
            // grid is collapsed as well.
            this.promptLabel.Visibility = (((e.Text != "확인") 
                        && (e.Text != null)) ? Visibility.Visible : Visibility.Collapsed);
            this.promptGrid.Visibility = ((showActions 
                        || (this.promptLabel.Visibility == Visibility.Visible)) ? Visibility.Visible : Visibility.Collapsed);
            // Storing Tag as originalValue fixes the type that typed text is converted to, e.g. an
            // int Tag makes "12.5" fail to convert, so the edit is ignored.
            if ((e.Tag != null))
            {
                AppInfo.SuspendUpdates(false);
                this.valueBox.Text = e.Tag.ToString();
                this.valueBox.Visibility = Visibility.Visible;
                AppInfo.ResumeUpdates(false);
                this.isValueEditable = true;
                this.originalValue = e.Tag;
            }
            else
            {
                this.valueBox.Visibility = Visibility.Collapsed;
            }
            // A Source value shows the secondary box with its label, and CommitValue later moves
            // focus into that box.
            if ((e.Source != null))
            {
                AppInfo.SuspendUpdates(false);
                this.secondaryBox.Text = e.Source.ToString();
                AppInfo.ResumeUpdates(false);
                this.secondaryBox.Visibility = Visibility.Visible;
                this.secondaryLabel.Content = e.Label;
                this.secondaryLabel.Visibility = Visibility.Visible;
                this.isWaitingForInput = true;
                this.secondaryValue = e.Source;
            }
            else
            {
                this.secondaryLabel.Visibility = Visibility.Collapsed;
                this.secondaryBox.Visibility = Visibility.Collapsed;
            }
        }
        
        /// <summary>
        /// Only Track items are accepted, and the cast requires each Track-kind item to be a
        /// TrackSurface. The final maximum and large change come from the slider's own height, e.g.
        /// a height of 200 gives a maximum of 5 and a large change of 20; the value starts at the
        /// track's Transform.
        /// </summary>
        private void ShowTrackSlider(DrawingItem item) {
            if ((item.Transform == ElementKind.Track))
            {
                this.activeTrack = ((TrackSurface)(item));
                this.trackSlider.Minimum = 0;
                this.trackSlider.Maximum = this.activeTrack.Points.GetLength();
                this.trackSlider.Maximum = ((System.Double)(this.trackSlider.Height)) / 40;
                this.trackSlider.LargeChange = ((System.Double)(this.trackSlider.Height)) / 10;
                this.trackSlider.Value = this.activeTrack.Transform;
                this.trackSlider.Visibility = Visibility.Visible;
            }
        }
        
        private void HideSliders() {
            this.trackSlider.Visibility = Visibility.Collapsed;
            this.scaleSlider.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// Maps the slider percentage onto the captured Z range, e.g. Z 10, SizeZ 40 and slider 25
        /// give 10 + 40 * 25 / 100 = 20, writes it into valueBox and commits it as final, so each
        /// slider movement is an immediate commit.
        /// </summary>
        private void OnScaleSliderChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            double dx;
            AppInfo.SuspendUpdates(false);
            dx = (this.selectionBounds.Z + ((this.selectionBounds.SizeZ * this.scaleSlider.Value) / 100));
            this.valueBox.Text = dx.ToString();
            AppInfo.ResumeUpdates(false);
            this.CommitValue();
        }
        
        /// <summary>
        /// Each move writes the slider value into the track's Rotation2 and asks the viewport for a
        /// layout update; the null check covers slider events before any track was shown.
        /// </summary>
        private void OnTrackSliderChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            if ((this.activeTrack != null))
            {
                this.trackPosition = this.trackSlider.Value;
                this.activeTrack.Rotation2 = this.trackSlider.Value;
                this.sceneViewport.UpdateLayout(false);
            }
        }
        
        /// <summary>
        /// Pressing the slider calls the track's OnLoaded before any drag changes Rotation2.
        /// </summary>
        private void OnTrackSliderMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if ((this.activeTrack != null))
            {
                this.activeTrack.OnLoaded();
            }
        }
        
        /// <summary>
        /// A right press calls OnDeselected, then reapplies the current slider value and updates
        /// the layout.
        /// </summary>
        private void OnTrackSliderRightMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if ((this.activeTrack != null))
            {
                this.activeTrack.OnDeselected();
                this.activeTrack.Rotation2 = this.trackSlider.Value;
                this.sceneViewport.UpdateLayout(false);
            }
        }
        
        /// <summary>
        /// Returns when the control itself has focus; otherwise it beeps unless keyboard focus is
        /// on one of the two sliders.
        /// </summary>
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            if (this.IsFocused)
            {
                return;
            }
            if (((Keyboard.FocusedElement != this.trackSlider) 
                        && (Keyboard.FocusedElement != this.scaleSlider)))
            {
                Beeper.Beep(0d, 0d);
            }
        }

        /// <summary>
        /// Subscribes the handler to the element's GotFocus event.
        /// </summary>
        internal static void AddFocusHandler(UIElement element, RoutedEventHandler handler, int key1, int key2)
        {
            element.GotFocus += handler;
        }

        /// <summary>
        /// Builds a left-handed perspective projection with SlimDX from the view volume's width,
        /// height and near and far plane distances.
        /// </summary>
        internal static SlimDX.Matrix CreatePerspective(float width, float height, float nearPlane, float farPlane, int key1, int key2)
        {
            return SlimDX.Matrix.PerspectiveLH(width, height, nearPlane, farPlane);
        }

        /// <summary>
        /// Returns the standard arrow cursor whatever the arguments are.
        /// </summary>
        internal static System.Windows.Input.Cursor GetDefaultProxy(int a, int b)
        {
            return System.Windows.Input.Cursors.Arrow;
        }
    }
}
