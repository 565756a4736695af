/*
 * Hosts a Direct3D-rendered 3D view inside a WPF control and surrounds it with a tool bar, a
 * message panel with an edit box and action buttons, and two sliders. The renderer draws into a
 * D3DImage that is painted as the root grid's background, while mouse and key input on the control
 * is forwarded to a SceneViewport. The expected call order is the constructor, then
 * AttachRenderSource, then ConfigureHandlers; later calls use the viewport field that
 * AttachRenderSource sets. Messages from the viewport arrive in OnViewportMessage, which decides
 * which panel parts are visible and raises this control's three events. Values typed into the edit
 * box are converted to the runtime type of the current edit value and pushed back through the
 * viewport.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ViewerControl2 : ContentControl
    {
        /// <summary>
        /// Raised by OnStateChanged, which OnViewportMessage calls after it shows a list label.
        /// </summary>
        public event EventHandler Refreshed;

        /// <summary>
        /// Raised by OnLoaded, which OnViewportMessage calls for any message whose IsRefresh is
        /// false.
        /// </summary>
        public event EventHandler Faulted;

        /// <summary>
        /// Raised by OnClosed, which OnApplyClick calls; AddFrameHandler and RemoveFrameHandler
        /// manage its subscribers.
        /// </summary>
        public event EventHandler Updated;

        /// <summary>
        /// Despite its name, this method raises Refreshed. The null check skips the call when
        /// nothing is subscribed.
        /// </summary>
        protected void OnStateChanged()
        {
            if (this.Refreshed != null)
            {
                this.Refreshed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Despite its name, this method raises Faulted, with empty arguments.
        /// </summary>
        protected void OnLoaded()
        {
            if (this.Faulted != null)
            {
                this.Faulted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Despite its name, this method raises Updated. It runs after the apply action, whether or
        /// not a palette element was initialized.
        /// </summary>
        protected void OnClosed()
        {
            if (this.Updated != null)
            {
                this.Updated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The handler runs when the panel's action button raises Updated, as the button of a
        /// running job does.
        /// </summary>
        public void AddFrameHandler(EventHandler handler)
        {
            this.Updated += handler;
        }

        /// <summary>
        /// Removes a handler added through AddFrameHandler. Removing a handler that was never added
        /// leaves the event unchanged.
        /// </summary>
        public void RemoveFrameHandler(EventHandler handler)
        {
            this.Updated -= handler;
        }

        public ViewState getViewState()
        {
            return this.viewState;
        }

        /// <summary>
        /// Returns the renderer built in the constructor, so the result is not null once
        /// construction has finished.
        /// </summary>
        public D3DViewportBase getChartModel()
        {
            return this.renderer;
        }

        /// <summary>
        /// The D3DImage is created before InitializeComponent, and the renderer right after it. The
        /// image then becomes the root grid's background brush, so whatever the renderer draws into
        /// it shows behind the XAML content. Texts are applied once here and again on every
        /// language change.
        /// </summary>
        public ViewerControl2()
        {
            this.d3dImage = new D3DImage();
            this.InitializeComponent();
            this.renderer = new Direct3DRenderer();
            CamOperation.SetPanelBackground(this.rootGrid, new ImageBrush(this.d3dImage), 369, 298);
            Localizer.ResourceLookup.SubscribeLanguageChanged(new EventHandler(this.ApplyTexts));
            this.ApplyTexts(null, null);
            this.toolButtons = new List<FrameworkElement>();
            // The search is given ToggleButton's type handle; OnToolClick later casts every entry
            // to ToggleButton.
            this.toolButtons.AddRange(ElementFinder.FindElementsOfType(this.footerBorder, PathOutline.ResolveType(typeof(ToggleButton).TypeHandle, 477, 488)));
            // Both sliders start hidden. ShowScrollRange and ShowDrillSlider show them, and
            // HideSliders hides them again.
            this.zoomSlider.Visibility = Visibility.Collapsed;
            this.scrollSlider.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs at construction and on every language change, so each label is translated again
        /// from its resource key. Each button's Content must be a Label, or the cast throws.
        /// </summary>
        private void ApplyTexts(object sender, EventArgs e)
        {
            PageSelectionWindow.SetContent((Label)this.okButton.Content, Localizer.ResourceLookup.GetTranslation(StringDecoder.DecodeString5(1122166273)), 877, 836);
            PageSelectionWindow.SetContent((Label)this.cancelButton.Content, Localizer.ResourceLookup.GetTranslation(StringDecoder.DecodeString3(1419167514)), 827, 786);
            PageSelectionWindow.SetContent((Label)this.deleteButton.Content, Localizer.ResourceLookup.GetTranslation(StringDecoder.ResolveString3(1195819631)), 218, 243);
            PageSelectionWindow.SetContent((Label)this.applyButton.Content, Localizer.ResourceLookup.GetTranslation(StringDecoder.DecodeString2(673209503)), 815, 774);
            ((Label)this.resetButton.Content).Content = Localizer.ResourceLookup.GetTranslation(StringDecoder.DecodeString4(877434255));
            this.titleText.Text = Localizer.ResourceLookup.GetTranslation(StringDecoder.DecodeString5(1122166274));
            this.statusText.Text = Localizer.ResourceLookup.GetTranslation(StringDecoder.DecodeString3(1419167273));
        }

        /// <summary>
        /// The ViewState must actually be a SceneViewport, or the cast throws. After this call,
        /// every change on the viewport refreshes the bounds readouts.
        /// </summary>
        public void AttachRenderSource(ViewState state)
        {
            this.viewport = (SceneViewport)state;
            this.viewport.AddChanged(new EventHandler(this.UpdateBoundsDisplay));
        }

        /// <summary>
        /// Reads the target model's bounds fresh for each of the six readouts. Each copy goes by
        /// ref into a helper that selects one component, and the result is written as plain
        /// ToString text. The last two readouts take Rect3D.Y and Rect3D.Z, which are the Y and Z
        /// coordinates of the bounds' corner.
        /// </summary>
        private void UpdateBoundsDisplay(object sender, EventArgs e)
        {
            AssimpModel model = (AssimpModel)this.viewport.Target;
            Rect3D boundsX = model.GetModelBounds();
            double valueX = BoundsMath.SelectRectComponent(ref boundsX, 726, 750);
            SplineCurve2.SetText(this.boundsXText, valueX.ToString(), 855, 847);
            Rect3D boundsZ = model.GetModelBounds();
            double valueZ = BoundsMath.SelectRectComponent(ref boundsZ, 436, 397);
            SplineCurve2.SetText(this.boundsZText, valueZ.ToString(), 2, 26);
            Rect3D depthBounds = model.GetModelBounds();
            double depth = StateChangedEventArgs.GetDepth(ref depthBounds, 177, 163);
            SplineCurve2.SetText(this.centerYText, depth.ToString(), 545, 569);
            Rect3D originBounds = model.GetModelBounds();
            double originX = SmoothingFilter.ReadRectX(ref originBounds, 594, 623);
            SplineCurve2.SetText(this.centerZText, originX.ToString(), 864, 888);
            Rect3D originYBounds = model.GetModelBounds();
            double originY = originYBounds.Y;
            this.maxText.Text = originY.ToString();
            Rect3D originZBounds = model.GetModelBounds();
            double originZ = originZBounds.Z;
            this.averageText.Text = originZ.ToString();
        }

        /// <summary>
        /// Needs viewport to be set by AttachRenderSource first. It waits until the control has a
        /// real size, then hands that size to the renderer and wires all input to the viewport.
        /// </summary>
        public void ConfigureHandlers()
        {
            DateTime start = RectangleShape.CurrentTime(447, 484);
            // Loops while either measured size is NaN or zero, so the renderer is not sized to an
            // unmeasured control. The loop gives up after 25 ms and uses whatever size is current.
            while (DrillOperationList.IsNaNValue(TrailVisual.GetElementSize(this, 517, 609), 118, 84)
                || DrillOperationList.IsNaNValue(TrailVisual.GetElementSize(this, 313, 346), 264, 298)
                || TrailVisual.GetElementSize(this, 932, 967) == 0d
                || TrailVisual.GetElementSize(this, 889, 797) == 0d)
            {
                Initializer.Ⴈ();
                TimeSpan elapsed = TimeMath.Elapsed(RectangleShape.CurrentTime(194, 153), start, 573, 517);
                if (TimeMath.TotalMilliseconds(ref elapsed, 879, 794) > 25d)
                {
                    break;
                }
            }
            // The renderer is sized first, then bound to the viewport, then attached to the shared
            // D3DImage that backs the panel background.
            this.renderer.SetViewSize((int)TrailVisual.GetElementSize(this, 798, 890), (int)TrailVisual.GetElementSize(this, 669, 766));
            this.renderer.BindEvents(this.viewport);
            this.renderer.AttachImage(this.d3dImage);
            // Each input event of this control is routed to a viewport handler. The pairing
            // follows the handler names as given; for example, the right-button press goes to
            // HandleLeftButtonDown.
            this.MouseRightButtonDown += new MouseButtonEventHandler(this.viewport.HandleLeftButtonDown);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(this.viewport.HandleClickSelect);
            this.MouseRightButtonUp += new MouseButtonEventHandler(this.viewport.DistanceMath);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(this.viewport.HandleSelectionRefresh);
            this.MouseWheel += new MouseWheelEventHandler(this.viewport.HandleMouseWheel);
            this.MouseEnter += new MouseEventHandler(this.viewport.HandleMouseIdle);
            this.MouseLeave += new MouseEventHandler(this.viewport.HandleMouseLeave);
            this.MouseMove += new MouseEventHandler(this.viewport.HandleMouseDrag);
            this.KeyDown += new KeyEventHandler(this.viewport.HandleKeyDown);
            this.KeyUp += new KeyEventHandler(this.viewport.HandleKeyUp);
            // These viewport callbacks feed OnViewportMessage, which drives the visibility of the
            // message panel.
            this.viewport.AddColorChangedHandler(new EventHandler(this.OnViewportRendered));
            this.viewport.AddDismissedHandler(new EventHandler(this.OnViewportIdle));
            this.viewport.AddStateChangedHandler(new ColorChangedHandler(this.OnViewportMessage));
        }

        public void RefreshChart()
        {
            this.renderer.OnLoadedComplete();
        }

        /// <summary>
        /// The viewport is marked active before the base handler runs, and the renderer is resized
        /// afterwards with the same size info. This path dereferences viewport, so it needs
        /// AttachRenderSource to have run.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            this.viewport.IsActive(true);
            base.OnRenderSizeChanged(sizeInfo);
            this.renderer.OnSizeChanged(sizeInfo);
        }

        /// <summary>
        /// Only Button senders are handled; other elements that share this handler are ignored.
        /// </summary>
        private void OnPanelMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Button)
            {
                ShapeGroup.FocusElement((Button)sender, 362, 319);
            }
        }

        private void OnPanelMouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void OnOptionsMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Each press flips the pinned flag and stores the new value at once, so the stored value
        /// always matches the field.
        /// </summary>
        private void OnPinMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.isPinned = !this.isPinned;
            this.NotifyPinChanged();
        }

        public void NotifyPinChanged()
        {
            FontFactory.Api.StoreValue(StringDecoder.DecodeString4(877434254), this.isPinned);
        }

        private void ClearHints()
        {
        }

        /// <summary>
        /// Clears the viewport selection, then checks only the clicked button in toolButtons and
        /// unchecks all the others. After that it runs the action tied to the clicked button. A
        /// sender that matches none of the branches only gets the check-state update.
        /// </summary>
        private void OnToolClick(object sender, RoutedEventArgs e)
        {
            this.ClearHints();
            this.viewport.ClearSelection();
            foreach (ToggleButton current in this.toolButtons)
            {
                current.IsChecked = current == sender;
            }
            if (sender == this.selectButton)
            {
                this.viewport.EnterSelectMode();
            }
            else if (sender == this.barToggle)
            {
                this.ShowScrollRange();
            }
            else if (sender == this.moveButton)
            {
                this.MoveSelection();
            }
            else if (sender == this.rotateButton)
            {
                this.RotateSelection();
            }
            else if (sender == this.fitButton)
            {
                this.ScaleSelection();
            }
            else if (sender == this.resetViewButton)
            {
                this.MirrorSelection();
            }
            else if (sender == this.scaleButton)
            {
                this.AlignSelection();
            }
            else if (sender == this.pointToggle)
            {
                this.viewport.SetModeNone();
            }
            else if (sender == this.areaToggle)
            {
                this.viewport.PathResolver();
            }
            else if (sender == this.lineToggle)
            {
                this.viewport.SetModeSelect();
            }
        }

        private void MoveSelection()
        {
            this.viewport.ApplyMoveOp();
        }

        private void RotateSelection()
        {
            this.viewport.ApplyRotateOp();
        }

        private void ScaleSelection()
        {
            this.viewport.ApplyScaleOp();
        }

        private void MirrorSelection()
        {
            this.viewport.ApplyMirrorOp();
        }

        /// <summary>
        /// Alignment runs only if at least one selected shape is of kind Model. Otherwise it builds
        /// a message and passes it through OnViewportMessage, the same path the viewport uses, so
        /// it is shown as a viewport message would be.
        /// </summary>
        private void AlignSelection()
        {
            bool hasModel = false;
            foreach (Shape2 current in this.viewport.Target.GetSelectionList())
            {
                if (current.Layout() == ShapeKind.Model)
                {
                    hasModel = true;
                    break;
                }
            }
            if (hasModel)
            {
                this.viewport.ApplyAlignOp();
                return;
            }
            ColorChangedArgs args = new ColorChangedArgs();
            // IsRefresh is set, so OnViewportMessage skips the branch that hides the editor.
            // ForceUpdate is one of the flags that makes the action panel and deleteButton visible
            // in its general branch.
            args.ForceUpdate = true;
            args.Text = Localizer.ResourceLookup.GetTranslation(StringDecoder.ResolveString(1296867213));
            args.IsRefresh = true;
            this.OnViewportMessage(this, args);
        }

        /// <summary>
        /// Enters measuring mode, which stops ShowHint and OnToolMouseEnter from changing the panel
        /// until HideEditor clears the flag. It also caches the selection's bounds in modelBounds,
        /// which OnScrollSliderValueChanged uses to map the slider's range onto a coordinate.
        /// </summary>
        private void ShowScrollRange()
        {
            this.isMeasuring = true;
            this.viewport.RecalculateBounds();
            this.modelBounds = ((AssimpModel)this.viewport.Target).ComputeBounds(((AssimpModel)this.viewport.Target).GetSelectionList());
            Document3.SetRangeMaximum(this.scrollSlider, 100d, 597, 533);
            RangeBaseHelper.Ⴜ(this.scrollSlider, 0d, 433, 432);
            RangeBaseHelper.Ⴜ(this.scrollSlider, 100d, 539, 539);
            this.scrollSlider.Interval = 1;
            this.scrollSlider.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Does nothing while measuring. Otherwise it hides the edit, error and name controls and
        /// clears isEditing, so later key-up events in the edit box no longer convert text.
        /// </summary>
        private void ShowHint(string hint)
        {
            if (this.isMeasuring)
            {
                return;
            }
            this.isEditing = false;
            this.isHintVisible = true;
            ScriptItemsWindow.SetVisibility(this.editBox, Visibility.Collapsed, 39, 48);
            ScriptItemsWindow.SetVisibility(this.errorLabel, Visibility.Collapsed, 915, 900);
            ScriptItemsWindow.SetVisibility(this.nameBox, Visibility.Collapsed, 1021, 1002);
            // A hint is shown only when it is not null and passes the Drill2.MatchesName check.
            // Otherwise the result label and grid are collapsed and isHintVisible is reset.
            if (hint != null && Drill2.MatchesName(hint, StringDecoder.ResolveString(1296867048), 982, 1009))
            {
                PageSelectionWindow.SetContent(this.resultLabel, Localizer.ResourceLookup.GetTranslation(hint), 348, 373);
                ScriptItemsWindow.SetVisibility(this.resultLabel, Visibility.Visible, 720, 711);
                ScriptItemsWindow.SetVisibility(this.resultGrid, Visibility.Visible, 158, 137);
                this.resultBorder.Visibility = Visibility.Visible;
                return;
            }
            this.resultLabel.Visibility = Visibility.Collapsed;
            this.resultGrid.Visibility = Visibility.Collapsed;
            this.isHintVisible = false;
        }

        /// <summary>
        /// When applyButton is collapsed, leaving a tool clears the hint area through
        /// ShowHint(null). When applyButton is visible, the panel is left as it is.
        /// </summary>
        private void OnToolMouseLeave(object sender, MouseEventArgs e)
        {
            if (PageSelectionWindow.GetVisibility(this.applyButton, 712, 665) == Visibility.Collapsed)
            {
                this.ShowHint(null);
            }
        }

        /// <summary>
        /// While applyButton is visible, hovering a tool changes nothing. Otherwise the panel
        /// border collapses, unless the control is measuring, and the hovered tool's hint is shown.
        /// Buttons not listed below get no hint.
        /// </summary>
        private void OnToolMouseEnter(object sender, MouseEventArgs e)
        {
            if (PageSelectionWindow.GetVisibility(this.applyButton, 399, 478) != Visibility.Collapsed)
            {
                return;
            }
            if (!this.isMeasuring)
            {
                ScriptItemsWindow.SetVisibility(this.panelBorder, Visibility.Collapsed, 372, 355);
            }
            if (sender == this.selectButton)
            {
                this.ShowHint(StringDecoder.DecryptString(65596999));
            }
            else if (sender == this.barToggle)
            {
                this.ShowHint(StringDecoder.DecryptString(65596996));
            }
            else if (sender == this.moveButton)
            {
                this.ShowHint(StringDecoder.DecryptString(65596997));
            }
            else if (sender == this.rotateButton)
            {
                this.ShowHint(StringDecoder.DecryptString(65596994));
            }
            else if (sender == this.fitButton)
            {
                this.ShowHint(StringDecoder.DecryptString(65596995));
            }
            else if (sender == this.resetViewButton)
            {
                this.ShowHint(StringDecoder.DecryptString(65596992));
            }
            else if (sender == this.scaleButton)
            {
                this.ShowHint(StringDecoder.DecryptString(65596993));
            }
        }

        /// <summary>
        /// Previews the typed value while isEditing is true. Keys for minus, zero, the decimal
        /// point and the period skip conversion, so text ending in those characters stays as typed.
        /// Return and Tab commit through ApplyEditValue, and Escape moves focus back to the
        /// control.
        /// </summary>
        private void OnEditBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (ViewportNode.GetKey(e, 1022, 1010) != Key.Subtract
                && ViewportNode.GetKey(e, 673, 685) != Key.NumPad0
                && ViewportNode.GetKey(e, 309, 313) != Key.D0
                && ViewportNode.GetKey(e, 73, 69) != Key.Decimal
                && ViewportNode.GetKey(e, 928, 940) != Key.OemPeriod
                && this.isEditing)
            {
                // Conversion is tried only for empty text or text whose last character is not '.'.
                // For example, "12." is left alone, while "12.5" is converted.
                bool canParse = RouteConnector2.GetTextLength(ImageMeasureWindow.GetText(this.editBox, 1014, 921), 907, 966) == 0
                    || (RouteConnector2.GetTextLength(ImageMeasureWindow.GetText(this.editBox, 860, 819), 56, 117) > 0
                        && CircularArc.CharAt(ImageMeasureWindow.GetText(this.editBox, 791, 888), RouteConnector2.GetTextLength(ImageMeasureWindow.GetText(this.editBox, 313, 342), 960, 909) - 1, 889, 840) != '.'
                        && CircularArc.CharAt(ImageMeasureWindow.GetText(this.editBox, 232, 135), RouteConnector2.GetTextLength(ImageMeasureWindow.GetText(this.editBox, 263, 360), 26, 87) - 1, 699, 650) != '.');
                if (canParse)
                {
                    try
                    {
                        // BeginState and EndState bracket the programmatic text change. The catch
                        // also calls EndState, so a failed conversion still closes the bracket.
                        AppPaths.BeginState(false);
                        object value = ScriptEditorWindow2.ConvertValue(ImageMeasureWindow.GetText(this.editBox, 1000, 903), HatchEntity.GetObjectType(this.editValue, 803, 809), 668, 668);
                        // false keeps this a preview; ApplyEditValue passes true for the committed
                        // value.
                        this.viewport.UpdateCursor(value, false);
                        // On objects, != compares references rather than values. When the text is
                        // rewritten, the caret moves to the end unless the key was an arrow,
                        // Delete or Backspace, which keeps the caret where the user was editing.
                        if (value != this.editValue && value != null)
                        {
                            this.editBox.Text = value.ToString();
                            if (e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Delete && e.Key != Key.Back)
                            {
                                this.editBox.SelectionStart = this.editBox.Text.Length;
                                this.editBox.SelectionLength = 0;
                            }
                        }
                        AppPaths.EndState(false);
                    }
                    catch
                    {
                        AppPaths.EndState(false);
                    }
                }
            }
            // Tab also triggers ApplyEditValue in OnEditBoxKeyDown, so a Tab press reaches it on
            // both key down and key up.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                this.ApplyEditValue();
            }
            if (e.Key == Key.Escape)
            {
                this.Focus();
            }
        }

        private void OnEditBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (ViewportNode.GetKey(e, 398, 386) == Key.Tab)
            {
                this.ApplyEditValue();
            }
        }

        /// <summary>
        /// Commits the edit box text. The text is converted to the runtime type of editValue,
        /// passed to UpdateCursor with true, and written back in formatted form. Focus then returns
        /// to the control, or moves to nameBox with all its text selected when that box is visible.
        /// </summary>
        private void ApplyEditValue()
        {
            // Set between BeginState and EndState, so the catch calls EndState only when the
            // bracket is still open. An exception thrown after EndState, such as one from Focus,
            // is swallowed without a second EndState.
            bool open = false;
            try
            {
                AppPaths.BeginState(false);
                open = true;
                object value = ScriptEditorWindow2.ConvertValue(ImageMeasureWindow.GetText(this.editBox, 839, 808), HatchEntity.GetObjectType(this.editValue, 806, 812), 520, 520);
                this.viewport.UpdateCursor(value, true);
                if (value != this.editValue && value != null)
                {
                    GalleryWindow.SetText(this.editBox, ValueConverter.ValueToString(value, 160, 252), 989, 929);
                }
                AppPaths.EndState(false);
                open = false;
                this.Focus();
                if (PageSelectionWindow.GetVisibility(this.nameBox, 568, 617) == Visibility.Visible)
                {
                    this.nameBox.SelectionStart = 0;
                    this.nameBox.SelectionLength = this.nameBox.Text.Length;
                    this.nameBox.Focus();
                }
            }
            catch
            {
                if (open)
                {
                    AppPaths.EndState(false);
                }
            }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The mode and a copy of the selection are taken before CommitEdit, so the selection that
        /// existed before the commit can be restored afterwards. Only in Edit mode is that
        /// selection restored and the scroll range shown again.
        /// </summary>
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            ViewerMode mode = this.viewport.Mode();
            List<Shape2> selection = new List<Shape2>(this.viewport.Target.GetSelectionList());
            this.viewport.CommitEdit();
            if (mode == ViewerMode.Edit)
            {
                this.viewport.Target.SetSelection(selection);
                this.ShowScrollRange();
            }
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
        }

        private void OnApplyClick(object sender, RoutedEventArgs e)
        {
            // Initializes the palette's current element only when the viewport, the palette and
            // the element all exist. Updated is raised in either case.
            if (this.viewport != null && this.viewport.Palette != null && this.viewport.Palette.CurrentElement() != null)
            {
                this.viewport.Palette.CurrentElement().Initialize();
            }
            this.OnClosed();
        }

        /// <summary>
        /// A preview mouse-down on the apply button runs the same apply logic, passing fresh
        /// RoutedEventArgs.
        /// </summary>
        private void OnApplyPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.OnApplyClick(sender, new RoutedEventArgs());
        }

        private void OnResetClick(object sender, RoutedEventArgs e)
        {
            this.viewport.ResetSelection();
        }

        private void OnViewportIdle(object sender, EventArgs e)
        {
        }

        private void OnViewportRendered(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Collapses the result grid, list host and apply button, refreshes the bounds readouts,
        /// hides both sliders and leaves measuring mode, so hints and panel collapsing work again.
        /// </summary>
        private void HideEditor()
        {
            ScriptItemsWindow.SetVisibility(this.resultGrid, Visibility.Collapsed, 773, 786);
            ScriptItemsWindow.SetVisibility(this.listHost, Visibility.Collapsed, 1015, 992);
            ScriptItemsWindow.SetVisibility(this.applyButton, Visibility.Collapsed, 325, 338);
            this.UpdateBoundsDisplay(null, null);
            this.HideSliders();
            this.isMeasuring = false;
        }

        /// <summary>
        /// Handles each viewport message by checking its flags in a fixed order: IsFinal, then not
        /// IsRefresh, then IsPartial, then UseAnimation. The first match returns, and any other
        /// message falls through to the general layout at the end, so the order decides which flag
        /// wins when several are set.
        /// </summary>
        private void OnViewportMessage(object sender, ColorChangedArgs args)
        {
            if (args.IsFinal)
            {
                if (args.Source != null && args.Source.Layout() == ShapeKind.DrillOperation)
                {
                    this.ShowDrillSlider(args.Source);
                    return;
                }
                this.HideSliders();
                return;
            }
            // A message that is not a refresh closes the editor, clears the selection if IsReset
            // is set, and raises Faulted through OnLoaded.
            if (!args.IsRefresh)
            {
                this.HideEditor();
                if (args.IsReset)
                {
                    this.viewport.ClearSelection();
                }
                this.OnLoaded();
                return;
            }
            if (args.IsPartial)
            {
                ScriptItemsWindow.SetVisibility(this.listHost, Visibility.Visible, 15, 24);
                this.listHost.SetText(args.Label);
                Initializer.Ⴈ();
                this.OnStateChanged();
                return;
            }
            // Action mode: among the panel buttons only applyButton is shown, together with the
            // panel border and result grid. The list host is shown only when Label passes the
            // MatchesName check.
            if (args.UseAnimation)
            {
                ScriptItemsWindow.SetVisibility(this.resultBorder, Visibility.Collapsed, 1023, 1000);
                ScriptItemsWindow.SetVisibility(this.applyButton, Visibility.Visible, 864, 887);
                ScriptItemsWindow.SetVisibility(this.okButton, Visibility.Collapsed, 307, 292);
                ScriptItemsWindow.SetVisibility(this.cancelButton, Visibility.Collapsed, 364, 379);
                ScriptItemsWindow.SetVisibility(this.deleteButton, Visibility.Collapsed, 952, 943);
                ScriptItemsWindow.SetVisibility(this.resetButton, Visibility.Collapsed, 111, 120);
                ScriptItemsWindow.SetVisibility(this.panelBorder, Visibility.Visible, 446, 425);
                ScriptItemsWindow.SetVisibility(this.resultGrid, Visibility.Visible, 692, 675);
                if (args.Label != null && Drill2.MatchesName(args.Label, StringDecoder.DecodeString4(877434034), 910, 937))
                {
                    ScriptItemsWindow.SetVisibility(this.listHost, Visibility.Visible, 549, 562);
                    this.listHost.SetText(args.Label);
                    Initializer.Ⴈ();
                    this.OnStateChanged();
                }
                return;
            }
            this.ClearHints();
            ScriptEditorControl.SetInteractive(this, true, 707, 716);
            // UseAnimation is always false on this path, so applyButton ends up collapsed. Each
            // other button follows its own flag.
            ScriptItemsWindow.SetVisibility(this.okButton, args.ReplaceValue ? Visibility.Visible : Visibility.Collapsed, 21, 2);
            ScriptItemsWindow.SetVisibility(this.deleteButton, args.ForceUpdate ? Visibility.Visible : Visibility.Collapsed, 483, 500);
            ScriptItemsWindow.SetVisibility(this.applyButton, args.UseAnimation ? Visibility.Visible : Visibility.Collapsed, 487, 496);
            ScriptItemsWindow.SetVisibility(this.cancelButton, args.NotifyParent ? Visibility.Visible : Visibility.Collapsed, 919, 896);
            ScriptItemsWindow.SetVisibility(this.resetButton, args.SkipTransition ? Visibility.Visible : Visibility.Collapsed, 872, 895);
            ScriptItemsWindow.SetVisibility(this.resultBorder, Visibility.Visible, 797, 778);
            // NotifyParent is not counted. For example, ReplaceValue alone gives true, so the
            // panel border shows; NotifyParent alone gives false, so the border is collapsed even
            // though cancelButton's own visibility is set to Visible.
            bool hasActions = args.ReplaceValue || args.ForceUpdate || args.UseAnimation || args.SkipTransition;
            ScriptItemsWindow.SetVisibility(this.panelBorder, hasActions ? Visibility.Visible : Visibility.Collapsed, 677, 690);
            PageSelectionWindow.SetContent(this.resultLabel, args.Text, 932, 909);
            ScriptItemsWindow.SetVisibility(this.resultLabel, Drill2.MatchesName(args.Text, StringDecoder.ResolveString(1296867048), 755, 724) && args.Text != null ? Visibility.Visible : Visibility.Collapsed, 997, 1010);
            ScriptItemsWindow.SetVisibility(this.resultGrid, hasActions || PageSelectionWindow.GetVisibility(this.resultLabel, 182, 231) == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed, 890, 877);
            // A payload opens the edit box. The payload becomes editValue, and its runtime type
            // drives every later conversion in OnEditBoxKeyUp and ApplyEditValue. Without a
            // payload the box is hidden, but isEditing keeps its last value.
            if (args.Payload != null)
            {
                AppPaths.BeginState(false);
                this.editBox.Text = args.Payload.ToString();
                this.editBox.Visibility = Visibility.Visible;
                AppPaths.EndState(false);
                this.isEditing = true;
                this.editValue = args.Payload;
            }
            else
            {
                this.editBox.Visibility = Visibility.Collapsed;
            }
            // OldValue fills nameBox and shows Description in the error label. The text is set
            // inside BeginState and EndState, like the edit box above.
            if (args.OldValue != null)
            {
                AppPaths.BeginState(false);
                this.nameBox.Text = args.OldValue.ToString();
                AppPaths.EndState(false);
                this.nameBox.Visibility = Visibility.Visible;
                this.errorLabel.Content = args.Description;
                this.errorLabel.Visibility = Visibility.Visible;
                this.hasOriginalValue = true;
                this.originalValue = args.OldValue;
            }
            else
            {
                this.errorLabel.Visibility = Visibility.Collapsed;
                this.nameBox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Binds the zoom slider to a drill operation. The maximum is the length of the drill's
        /// point path, and the step sizes are read back from the slider's maximum. For example, a
        /// maximum of 200 gives a small change of 5 and a large change of 20. The starting value is
        /// the drill's Layout().
        /// </summary>
        private void ShowDrillSlider(Shape2 shape)
        {
            if (shape.Layout() == ShapeKind.DrillOperation)
            {
                this.activeDrill = (DrillOperation2)shape;
                RangeBaseHelper.Ⴜ(this.zoomSlider, 0d, 813, 812);
                Document3.SetRangeMaximum(this.zoomSlider, this.activeDrill.Points2().TotalLength(), 936, 1000);
                ViewerSettings.SetSmallChange(this.zoomSlider, TreeEditorView.GetMaximum(this.zoomSlider, 869, 885) / 40d, 755, 709);
                this.zoomSlider.LargeChange = TreeEditorView.GetMaximum(this.zoomSlider, 775, 791) / 10d;
                this.zoomSlider.Value = this.activeDrill.Layout();
                this.zoomSlider.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides both sliders but keeps activeDrill, so the zoom handlers still act on that drill
        /// if the slider raises events later.
        /// </summary>
        private void HideSliders()
        {
            ScriptItemsWindow.SetVisibility(this.zoomSlider, Visibility.Collapsed, 314, 301);
            this.scrollSlider.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Maps the 0 to 100 slider linearly onto a coordinate taken from the cached bounds. For
        /// example, if the two helpers give 10 and 40, a slider value of 25 yields 10 + 40 * 25 /
        /// 100 = 20. The result is then committed through ApplyEditValue.
        /// </summary>
        private void OnScrollSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            AppPaths.BeginState(false);
            double value = MeshBuilder.GetDepth(ref this.modelBounds, 95, 41) + StateChangedEventArgs.GetDepth(ref this.modelBounds, 581, 599) * RootFinder.GetRangeValue(this.scrollSlider, 252, 137) / 100d;
            this.editBox.Text = value.ToString();
            AppPaths.EndState(false);
            this.ApplyEditValue();
        }

        /// <summary>
        /// While the slider moves, each value is stored and applied to the active drill with
        /// SetAngle, and the view is refreshed with false.
        /// </summary>
        private void OnZoomSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.activeDrill != null)
            {
                this.zoomValue = RootFinder.GetRangeValue(this.zoomSlider, 308, 321);
                this.activeDrill.SetAngle(RootFinder.GetRangeValue(this.zoomSlider, 917, 992));
                this.viewport.RefreshView(false);
            }
        }

        /// <summary>
        /// Brackets a slider drag: the drill is activated on press, and on release it is
        /// deactivated, given the slider's final value and refreshed again.
        /// </summary>
        private void OnZoomSliderPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.activeDrill != null)
            {
                this.activeDrill.OnActivated();
            }
        }

        private void OnZoomSliderPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.activeDrill != null)
            {
                this.activeDrill.OnDeactivated();
                this.activeDrill.SetAngle(RootFinder.GetRangeValue(this.zoomSlider, 118, 3));
                this.viewport.RefreshView(false);
            }
        }

        /// <summary>
        /// Calls DirectoryHelper.SetPosition(0, 0) unless this control itself is focused or the
        /// focused element is one of the two sliders.
        /// </summary>
        private void OnControlGotFocus(object sender, RoutedEventArgs e)
        {
            if (!FileBrowserEditor.IsElementFocused(this, 837, 784)
                && OverlayLayer.GetFocusedElement(138, 250) != this.zoomSlider
                && OverlayLayer.GetFocusedElement(506, 394) != this.scrollSlider)
            {
                DirectoryHelper.SetPosition(0d, 0d);
            }
        }

        private D3DImage d3dImage;

        private D3DViewportBase renderer;

        /// <summary>
        /// Set only by AttachRenderSource. Almost every handler dereferences it, so it must be set
        /// before input or size changes arrive.
        /// </summary>
        private SceneViewport viewport;

        private bool isPinned;

        /// <summary>
        /// Bounds of the selection, captured by ShowScrollRange and read by
        /// OnScrollSliderValueChanged.
        /// </summary>
        private Rect3D modelBounds;

        private bool isHintVisible;

        /// <summary>
        /// ToggleButtons found under footerBorder at construction; OnToolClick keeps exactly the
        /// clicked one checked.
        /// </summary>
        private List<FrameworkElement> toolButtons;

        /// <summary>
        /// The drill the zoom slider is bound to. It is set by ShowDrillSlider and never cleared in
        /// this control.
        /// </summary>
        private DrillOperation2 activeDrill;

        private double zoomValue;

        /// <summary>
        /// Gates live conversion in OnEditBoxKeyUp. OnViewportMessage sets it when a payload
        /// arrives, and ShowHint clears it.
        /// </summary>
        private bool isEditing;

        private object editValue;

        private bool hasOriginalValue;

        private object originalValue;

        /// <summary>
        /// True from ShowScrollRange until HideEditor. While it is set, ShowHint returns early and
        /// OnToolMouseEnter leaves the panel border visible.
        /// </summary>
        private bool isMeasuring;

        private ViewState viewState;

        /// <summary>
        /// Returns the grid's own ColumnDefinitions collection, so changes made through the result
        /// change the grid's columns.
        /// </summary>
        internal static ColumnDefinitionCollection GetColumns(Grid grid, int key1, int key2)
        {
            return grid.ColumnDefinitions;
        }

        /// <summary>
        /// Directory.GetFiles returns only the full paths of the files directly inside the
        /// directory, not its subdirectories. It throws if the path is invalid or does not exist.
        /// </summary>
        internal static string[] GetFiles(string path, int key1, int key2)
        {
            return System.IO.Directory.GetFiles(path);
        }
    }
}
