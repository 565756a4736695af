namespace Geometry
{
    public partial class CalculatorWindow : global::System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// Syncs visibility and enabled state of the buttons and panels with the given plot. A null
        /// plot leaves every control as it is.
        /// </summary>
        private void UpdateControls(global::Geometry.SurfacePlot plot)
        {
            if ((plot != null))
            {
                // The checkbox is written only on a mismatch, which avoids raising change
                // notifications when nothing differs.
                if ((this.ModeToggle.IsChecked != plot.HasPoints()))
                {
                    this.ModeToggle.IsChecked = new global::System.Nullable<bool>(plot.HasPoints());
                }
                if (plot.IsSorted())
                {
                    // Each visibility pair is set only when it actually flips between Collapsed
                    // and Visible. A Hidden state is left untouched.
                    if (global::Geometry.BranchGenerator.GetVisibility(this.DegreeToggle, 909, 899) == global::System.Windows.Visibility.Collapsed)
                    {
                        global::Geometry.ConicSegment.SetVisibility(this.DegreeToggle, global::System.Windows.Visibility.Visible, 749, 654);
                    }
                }
                else if (global::Geometry.BranchGenerator.GetVisibility(this.DegreeToggle, 855, 857) == global::System.Windows.Visibility.Visible)
                {
                    global::Geometry.ConicSegment.SetVisibility(this.DegreeToggle, global::System.Windows.Visibility.Collapsed, 656, 755);
                }
                if (plot.IsClosed())
                {
                    if (global::Geometry.BranchGenerator.GetVisibility(this.MuteToggle, 622, 608) == global::System.Windows.Visibility.Collapsed)
                    {
                        global::Geometry.ConicSegment.SetVisibility(this.MuteToggle, global::System.Windows.Visibility.Visible, 649, 746);
                    }
                }
                else if (global::Geometry.BranchGenerator.GetVisibility(this.MuteToggle, 699, 693) == global::System.Windows.Visibility.Visible)
                {
                    global::Geometry.ConicSegment.SetVisibility(this.MuteToggle, global::System.Windows.Visibility.Collapsed, 389, 486);
                }
                // ChannelThree is shown if either the sorted or the closed condition holds.
                if (plot.IsSorted() || plot.IsClosed())
                {
                    if (global::Geometry.BranchGenerator.GetVisibility(this.ChannelThree, 1014, 1016) == global::System.Windows.Visibility.Collapsed)
                    {
                        global::Geometry.ConicSegment.SetVisibility(this.ChannelThree, global::System.Windows.Visibility.Visible, 210, 177);
                    }
                }
                else if (global::Geometry.BranchGenerator.GetVisibility(this.ChannelThree, 864, 878) == global::System.Windows.Visibility.Visible)
                {
                    global::Geometry.ConicSegment.SetVisibility(this.ChannelThree, global::System.Windows.Visibility.Collapsed, 461, 430);
                }
                // ChannelTwo follows GridToggle, but only when GridToggle itself changes state.
                if (plot.IsFilled())
                {
                    if (global::Geometry.BranchGenerator.GetVisibility(this.GridToggle, 867, 877) == global::System.Windows.Visibility.Collapsed)
                    {
                        global::Geometry.ConicSegment.SetVisibility(this.GridToggle, global::System.Windows.Visibility.Visible, 644, 743);
                        global::Geometry.ConicSegment.SetVisibility(this.ChannelTwo, global::System.Windows.Visibility.Visible, 459, 424);
                    }
                }
                else if (global::Geometry.BranchGenerator.GetVisibility(this.GridToggle, 844, 834) == global::System.Windows.Visibility.Visible)
                {
                    global::Geometry.ConicSegment.SetVisibility(this.GridToggle, global::System.Windows.Visibility.Collapsed, 404, 503);
                    global::Geometry.ConicSegment.SetVisibility(this.ChannelTwo, global::System.Windows.Visibility.Collapsed, 951, 980);
                }
                // A Threshold of exactly 0 hides DurationLabel, and any other value shows it.
                if ((plot.Threshold() == 0))
                {
                    if (global::Geometry.BranchGenerator.GetVisibility(DurationLabel, 327, 329) == global::System.Windows.Visibility.Visible)
                    {
                        global::Geometry.ConicSegment.SetVisibility(DurationLabel, global::System.Windows.Visibility.Collapsed, 93, 62);
                    }
                }
                else if (global::Geometry.BranchGenerator.GetVisibility(DurationLabel, 671, 657) == global::System.Windows.Visibility.Collapsed)
                {
                    global::Geometry.ConicSegment.SetVisibility(DurationLabel, global::System.Windows.Visibility.Visible, 887, 788);
                }
                // Becomes true if any step has MinStep above -1. In that case the shared panels
                // and OpenButton are shown below.
                bool anyStepVisible = false;
                for (int index = 0; index < plot.DataSource().GetCount(); index++)
                {
                    global::Geometry.AxisSetup state = plot.DataSource().GetAt(index);
                    string name = state.Name;
                    // A MinStep of -1 or below hides the matching button, and anything higher
                    // shows it. Steps with a null name only affect the panel flag.
                    if ((state.MinStep > -1))
                    {
                        anyStepVisible = true;
                        if ((name != null))
                        {
                            // Each of the three named steps drives one button. Names that match
                            // none of them change no button.
                            if (PolylineVisual3D.StringEquals(name, StringDecoder.ResolveCachedString(1265196680), 533, 639))
                            {
                                global::Geometry.ConicSegment.SetVisibility(this.KeypadButton01, global::System.Windows.Visibility.Visible, 825, 858);
                            }
                            else if (PolylineVisual3D.StringEquals(name, StringDecoder.DecodeString2(417595877), 735, 693))
                            {
                                global::Geometry.ConicSegment.SetVisibility(this.KeypadButton02, global::System.Windows.Visibility.Visible, 884, 791);
                            }
                            else if (PolylineVisual3D.StringEquals(name, StringDecoder.DecryptString4(1188681309), 837, 815))
                            {
                                global::Geometry.ConicSegment.SetVisibility(this.FitButton, global::System.Windows.Visibility.Visible, 388, 487);
                            }
                        }
                    }
                    else if ((name != null))
                    {
                        if (PolylineVisual3D.StringEquals(name, StringDecoder.ResolveCachedString(1265196680), 742, 652))
                        {
                            global::Geometry.ConicSegment.SetVisibility(this.KeypadButton01, global::System.Windows.Visibility.Collapsed, 196, 167);
                        }
                        else if (PolylineVisual3D.StringEquals(name, StringDecoder.DecodeString2(417595877), 499, 409))
                        {
                            global::Geometry.ConicSegment.SetVisibility(this.KeypadButton02, global::System.Windows.Visibility.Collapsed, 560, 595);
                        }
                        else if (PolylineVisual3D.StringEquals(name, StringDecoder.DecryptString4(1188681309), 855, 829))
                        {
                            global::Geometry.ConicSegment.SetVisibility(this.FitButton, global::System.Windows.Visibility.Collapsed, 965, 934);
                        }
                    }
                }
                // An empty data source leaves the flag false, so both panels and OpenButton are
                // collapsed.
                if (anyStepVisible)
                {
                    global::Geometry.ConicSegment.SetVisibility(this.ButtonPanel, global::System.Windows.Visibility.Visible, 415, 508);
                    global::Geometry.ConicSegment.SetVisibility(this.BottomPanel, global::System.Windows.Visibility.Visible, 601, 570);
                    global::Geometry.ConicSegment.SetVisibility(this.OpenButton, global::System.Windows.Visibility.Visible, 642, 737);
                }
                else
                {
                    global::Geometry.ConicSegment.SetVisibility(this.ButtonPanel, global::System.Windows.Visibility.Collapsed, 165, 198);
                    global::Geometry.ConicSegment.SetVisibility(this.BottomPanel, global::System.Windows.Visibility.Collapsed, 738, 641);
                    global::Geometry.ConicSegment.SetVisibility(this.OpenButton, global::System.Windows.Visibility.Collapsed, 845, 814);
                }
                // Both flags are refreshed on every call, before the early returns below can skip
                // the rest.
                this.isDirty = plot.HasData();
                this.isActive2 = plot.IsAnimating();
                // With no data and cel at the last slot (Capacity minus one), only a subset of
                // buttons is touched and the method returns early. A Capacity of 0 makes the bound
                // -1.
                if (!plot.HasData() && this.cel == plot.Capacity() - 1)
                {
                    global::Geometry.ElementHelpers.SetEnabled(this.MemoryClearButton, false, 308, 296);
                    global::Geometry.ElementHelpers.SetEnabled(this.ApplyButton, false, 146, 142);
                    global::Geometry.ElementHelpers.SetEnabled(this.MemoryRecallButton, true, 697, 677);
                    global::Geometry.ElementHelpers.SetEnabled(this.PercentButton, true, 597, 585);
                    global::Geometry.ElementHelpers.SetEnabled(this.OpenButton, true, 248, 228);
                    this.KeypadButton01.IsEnabled = true;
                    this.KeypadButton02.IsEnabled = true;
                    this.FitButton.IsEnabled = true;
                    return;
                }
                // While the plot has data, every input is disabled except MemoryClearButton.
                if (plot.HasData())
                {
                    this.MemoryRecallButton.IsEnabled = false;
                    this.MemoryStoreButton.IsEnabled = false;
                    this.PercentButton.IsEnabled = false;
                    this.OpenButton.IsEnabled = false;
                    this.KeypadButton01.IsEnabled = false;
                    this.KeypadButton02.IsEnabled = false;
                    this.FitButton.IsEnabled = false;
                    this.MemoryClearButton.IsEnabled = true;
                    this.ApplyButton.IsEnabled = false;
                    this.KeypadButton05.IsEnabled = false;
                    return;
                }
                // MemoryRecallButton needs a slot before the current one, so cel must be above 0.
                this.MemoryRecallButton.IsEnabled = this.cel > 0;
                this.MemoryClearButton.IsEnabled = false;
                this.MemoryStoreButton.IsEnabled = plot.HasPoints();
                this.PercentButton.IsEnabled = plot.HasPoints();
                this.OpenButton.IsEnabled = plot.HasPoints();
                this.KeypadButton01.IsEnabled = plot.HasPoints();
                this.KeypadButton02.IsEnabled = plot.HasPoints();
                this.FitButton.IsEnabled = plot.HasPoints();
                this.GridToggle.IsEnabled = plot.HasPoints();
                this.BackspaceButton.IsEnabled = plot.HasPoints();
                this.ClearEntryButton.IsEnabled = plot.HasPoints();
                this.KeypadButton05.IsEnabled = true;
                // ApplyButton is enabled only with points and a free slot after cel; for example,
                // Capacity 5 allows cel from 0 to 3. This path never disables it, so it keeps its
                // last state otherwise.
                if (plot.HasPoints() && this.cel < plot.Capacity() - 1)
                {
                    this.ApplyButton.IsEnabled = true;
                }
            }
        }

        public void AttachEventHandlers()
        {
            global::System.DateTime start = global::Geometry.LabeledItem.GetNow(143, 182);
            // Blocks until layout has given the control a real size, because the view is resized
            // from ActualWidth and ActualHeight right after. NaN or zero in either dimension keeps
            // the loop pumping the dispatcher.
            while (global::Geometry.NativeOutline.IsNaN(global::Geometry.ColorSwatch.GetActualWidth(this, 591, 528), 950, 919)
                || global::Geometry.NativeOutline.IsNaN(global::Geometry.ResourceLoader.GetActualHeight(this, 1023, 953), 884, 853)
                || global::Geometry.ResourceLoader.GetActualHeight(this, 321, 263) == 0
                || global::Geometry.ColorSwatch.GetActualWidth(this, 311, 360) == 0)
            {
                // Pumping the dispatcher lets pending layout passes run. Without it ActualWidth
                // and ActualHeight would never change inside this loop.
                global::Geometry.DispatcherPump.DoEvents();
                global::System.TimeSpan elapsed = global::Geometry.PaperFrame.Subtract(global::Geometry.LabeledItem.GetNow(711, 766), start, 1022, 982);
                // Gives up after 25 seconds so a control that never gets laid out cannot hang the
                // caller. The view may then be resized to zero or to a size cast from NaN.
                if (global::Geometry.SceneView.GetTotalSeconds(ref elapsed, 959, 957) > 25)
                {
                    break;
                }
            }
            // Resize must come before the controller and image are attached, so both see the
            // measured size.
            this.calculatorState.Resize((int)(global::Geometry.ColorSwatch.GetActualWidth(this, 22, 73)), (int)(global::Geometry.ResourceLoader.GetActualHeight(this, 215, 145)));
            this.calculatorState.AttachController(this.controller);
            this.calculatorState.SetImage(this.renderImage);
            // Handlers go on only after the size wait, so no input reaches the view before it has
            // a size.
            this.PreviewMouseRightButtonDown += new global::System.Windows.Input.MouseButtonEventHandler(this.RouteSeekClick);
            this.PreviewMouseLeftButtonDown += new global::System.Windows.Input.MouseButtonEventHandler(this.OnPreviewMouseDown);
            this.PreviewMouseRightButtonUp += new global::System.Windows.Input.MouseButtonEventHandler(this.RouteMuteClick);
            this.PreviewMouseLeftButtonUp += new global::System.Windows.Input.MouseButtonEventHandler(this.RouteVolumeClick);
            // OnPreviewMouseDown is attached to both the preview and the bubbling left-down
            // events, so it can run twice for one click unless something marks the event handled.
            this.MouseLeftButtonDown += new global::System.Windows.Input.MouseButtonEventHandler(this.OnPreviewMouseDown);
            // RouteVolumeClick is likewise attached to both the preview and the bubbling left-up
            // events.
            this.MouseLeftButtonUp += new global::System.Windows.Input.MouseButtonEventHandler(this.RouteVolumeClick);
            this.MouseWheel += new global::System.Windows.Input.MouseWheelEventHandler(this.controller.OnMouseWheel);
            this.MouseEnter += new global::System.Windows.Input.MouseEventHandler(this.controller.OnMouseMove);
            this.MouseLeave += new global::System.Windows.Input.MouseEventHandler(this.controller.OnMouseLeave);
            this.MouseMove += new global::System.Windows.Input.MouseEventHandler(this.OnMouseMove);
            this.PreviewKeyDown += new global::System.Windows.Input.KeyEventHandler(this.OnPreviewKeyDown);
            this.PreviewKeyUp += new global::System.Windows.Input.KeyEventHandler(this.OnPreviewKeyUp);
            this.controller.Refreshed += new global::System.EventHandler(this.RefreshStatusText);
            // Settings are loaded last, after every handler is attached.
            this.LoadSettingValues();
        }
        /// <summary>
        /// Missing keys fall back to the defaults passed here. The Gain, Offset and Pan defaults
        /// (297, 210, 10) match the fallbacks used when SaveSettings parses the text.
        /// </summary>
        public void LoadSettingValues()
        {
            this.KeypadToggle01.IsChecked = new global::System.Nullable<bool>(PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString(428063103), true));
            this.KeypadToggle02.IsChecked = new global::System.Nullable<bool>(PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeText(1401823119), true));
            this.GuideToggle.IsChecked = new global::System.Nullable<bool>(PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString(1390533563), true));
            this.KeypadToggle04.IsChecked = new global::System.Nullable<bool>(PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString2(920046846), false));
            // The meter range starts at 9 when the setting is absent.
            TaggedBinaryStore.SetRangeValue(this.Meter, PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871139953), 9), 120, 115);
            OperationList.SetText(this.GainInput, PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.ResolveCachedString(1265196665), 297).ToString(), 842, 834);
            OperationList.SetText(this.OffsetInput, PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString2(920046841), 210).ToString(), 820, 828);
            OperationList.SetText(this.PanInput, PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString3(1596659658), 10).ToString(), 789, 797);
            OperationList.SetText(this.FirstInputBox, PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeText(1401823104), 0).ToString(), 311, 319);
            this.FilterInput.Text = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986614), 0).ToString();
            this.FilterValueInput.Text = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString3(1596659659), 0).ToString();
        }
        public void RefreshDisplay()
        {
            this.calculatorState.Refresh();
        }
        /// <summary>
        /// Writes the toggle, meter and input values, then persists them with Save.
        /// </summary>
        public void SaveSettings()
        {
            // A null IsChecked is stored as false, so a toggle in the indeterminate state is saved
            // as unchecked.
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920046840), (object)(this.KeypadToggle01.IsChecked.GetValueOrDefault() && this.KeypadToggle01.IsChecked == true));
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString2(417595760), (object)(this.KeypadToggle02.IsChecked.GetValueOrDefault() && this.KeypadToggle02.IsChecked == true));
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString3(871139952), (object)(this.GuideToggle.IsChecked.GetValueOrDefault() && this.GuideToggle.IsChecked == true));
            PropertyBag2.Instance.SetValue(StringDecoder.DecodeString3(1596659518), (object)(this.KeypadToggle04.IsChecked.GetValueOrDefault() && this.KeypadToggle04.IsChecked == true));
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString(428063100), (object)GlyphCache.GetRangeValue(this.Meter, 671, 760));
            // Unparsable input text is saved as the same default that LoadSettingValues uses.
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681053), (object)ConversionHelpers.ToDoubleOrDefault(global::Geometry.SimulatedPortB.GetTextBoxText(this.GainInput, 515, 608), 297));
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString2(920046841), (object)ConversionHelpers.ToDoubleOrDefault(global::Geometry.SimulatedPortB.GetTextBoxText(this.OffsetInput, 379, 280), 210));
            PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681052), (object)ConversionHelpers.ToDoubleOrDefault(this.PanInput.Text, 10));
            PropertyBag2.Instance.Save();
        }
        private void HandleMouseEnter(object sender, global::System.Windows.Input.MouseEventArgs e)
        {
        }
        private void HandleMouseLeave(object sender, global::System.Windows.Input.MouseEventArgs e)
        {
        }
        protected override void OnRenderSizeChanged(global::System.Windows.SizeChangedInfo sizeInfo)
        {
            // The rebuild flags are set before the base call and before calculatorState sees the
            // new size, so any render that runs in between rebuilds.
            this.controller.NeedsRebuild = true;
            this.controller.Renderer.SetNeedsRebuild(true);
            base.OnRenderSizeChanged(sizeInfo);
            this.calculatorState.OnSizeChanged(sizeInfo);
        }
        /// <summary>
        /// isLoaded makes the camera reset and renderer settings apply at most once per time the
        /// flag is set. The flag is cleared even when no work is done.
        /// </summary>
        private void OnDeferredRefresh(object sender, global::System.EventArgs e)
        {
            if (this.isLoaded)
            {
                this.controller.Camera.Reset();
                this.controller.ApplyRendererSettings();
            }
            this.isLoaded = false;
        }
    }
}
