/*
 * Keeps a color picker's channel and detail panels, three custom cursors and a few hover overlays
 * in step with boolean flags and the mouse position. ApplyInitialState writes eight flags through
 * SettingsStore2.FieldAccessor.Ⴗ and then recomputes the overlay layout. The red and green toggle
 * handlers flip a flag and rerun it, while the other toggles flip a Get/Set pair instead.
 * LoadPreviewGrid strokes the shapes of three grid resources with CurrentColor and keeps the
 * results in IntFormatter, HoverCursor and ResourceCursor, which RefreshCursor chooses between.
 * Layout code swaps bordered and compact variants when a panel's bottom edge falls below the
 * control's own bottom edge.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Geometry
{
    public partial class ColorPickerControl : ContentControl, IComponentConnector
    {
        /// <summary>
        /// Writes the two channel flags and the six panel-hidden flags, each under its own key,
        /// then reruns the overlay check. The red and green toggle handlers call this right after
        /// flipping a flag, so that change is written back at once.
        /// </summary>
        public void ApplyInitialState()
        {
            SettingsStore2.FieldAccessor.Ⴗ(StringDecoder.DecodeString(540081711), IsGreenChannelShown);
            SettingsStore2.FieldAccessor.Ⴗ(StringDecoder.DecryptString(1890623813), IsRedChannelShown);
            SettingsStore2.FieldAccessor.Ⴗ(StringDecoder.Decrypt(957506515), IsRedPanelHidden);
            SettingsStore2.FieldAccessor.Ⴗ(StringDecoder.DecodeString5(1434660763), IsGreenPanelHidden);
            SettingsStore2.FieldAccessor.Ⴗ(StringDecoder.DecryptString2(687115509), IsBluePanelHidden);
            SettingsStore2.FieldAccessor.Ⴗ(StringDecoder.DecodeString(540081710), IsAlphaPanelHidden);
            SettingsStore2.FieldAccessor.Ⴗ(StringDecoder.DecryptString(1890623810), IsHuePanelHidden);
            SettingsStore2.FieldAccessor.Ⴗ(StringDecoder.Decrypt(957506514), IsSaturationPanelHidden);
            UpdateOverlayLayout();
        }

        /// <summary>
        /// The hidden flag maps to Collapsed rather than Hidden, so a hidden panel also gives up
        /// its layout space; the other five panel methods below follow the same pattern.
        /// </summary>
        private void UpdateRedPanelVisibility()
        {
            ItemComparer.SetVisibility(LegendPanel02, !IsRedPanelHidden ? Visibility.Visible : Visibility.Collapsed, 544, 536);
        }

        private void UpdateGreenPanelVisibility()
        {
            ItemComparer.SetVisibility(DetailPanel01, !IsGreenPanelHidden ? Visibility.Visible : Visibility.Collapsed, 460, 500);
        }

        private void UpdateBluePanelVisibility()
        {
            ItemComparer.SetVisibility(DetailPanel03, !IsBluePanelHidden ? Visibility.Visible : Visibility.Collapsed, 1004, 980);
        }

        private void UpdateAlphaPanelVisibility()
        {
            ItemComparer.SetVisibility(DetailPanel06, !IsAlphaPanelHidden ? Visibility.Visible : Visibility.Collapsed, 142, 182);
        }

        private void UpdateHuePanelVisibility()
        {
            ItemComparer.SetVisibility(GreenPanel, !IsHuePanelHidden ? Visibility.Visible : Visibility.Collapsed, 847, 887);
        }

        private void UpdateSaturationPanelVisibility()
        {
            ItemComparer.SetVisibility(BluePanel, !IsSaturationPanelHidden ? Visibility.Visible : Visibility.Collapsed, 319, 263);
        }

        /// <summary>
        /// Runs the same three steps for three grids: stroke every shape with the current color,
        /// invalidate the grid so the new stroke is rendered, then pass it to CursorManager.Ⴄ. The
        /// first two grids are fetched through ConcaveSurface.GetResource, and the third is read
        /// straight from Resources. Each call overwrites a field that ReleaseCursors hands back, so
        /// OnBackgroundColorChanged releases the old values before calling this.
        /// </summary>
        private void LoadPreviewGrid()
        {
            Grid grid = (Grid)ConcaveSurface.GetResource(ScriptBlock.GetResources(this, 783, 834), StringDecoder.DecodeString5(1434660756), 837, 830);
            ApplyFillToShapes(ScriptFileList.GetChildren(grid, 976, 952));
            RenderHost.InvalidateElement(grid, 394, 502);
            IntFormatter = CursorManager.Ⴄ(grid, 8, 8);

            grid = (Grid)ConcaveSurface.GetResource(ScriptBlock.GetResources(this, 307, 382), StringDecoder.Decrypt(957506509), 987, 928);
            ApplyFillToShapes(ScriptFileList.GetChildren(grid, 357, 269));
            RenderHost.InvalidateElement(grid, 779, 887);
            HoverCursor = CursorManager.Ⴄ(grid, 8, 8);

            grid = (Grid)Resources[StringDecoder.DecryptString(1890623811)];
            ApplyFillToShapes(grid.Children);
            grid.InvalidateVisual();
            ResourceCursor = CursorManager.Ⴄ(grid, 8, 8);

            // Starts the control on ResourceCursor; later mouse activity moves it through
            // RefreshCursor.
            Cursor = ResourceCursor;
        }

        /// <summary>
        /// Only direct children that are Shapes get the brush through Toolpath.SetStroke. Other
        /// elements are skipped, and their children are not visited.
        /// </summary>
        private void ApplyFillToShapes(UIElementCollection elements)
        {
            // One brush is built from CurrentColor at call time and shared by every shape, so a
            // later change to CurrentColor needs another call.
            SolidColorBrush brush = new SolidColorBrush(CurrentColor);
            IEnumerator enumerator = ValueEditorBase.GetChildEnumerator(elements, 903, 969);
            try
            {
                while (enumerator.MoveNext())
                {
                    UIElement element = (UIElement)enumerator.Current;
                    if (element is Shape)
                    {
                        Toolpath.SetStroke(element as Shape, brush, 429, 389);
                    }
                }
            }
            finally
            {
                // Disposes the enumerator when it implements IDisposable, even if a cast or stroke
                // call throws partway through the loop.
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Calls DialogHost.Ⴄ on the control first, then passes each of the three fields filled by
        /// LoadPreviewGrid to CursorManager.Ⴄ. The fields are not cleared here.
        /// </summary>
        private void ReleaseCursors()
        {
            DialogHost.Ⴄ(this, PathHelper.Ⴃ(227, 218), 860, 824);
            CursorManager.Ⴄ(IntFormatter);
            CursorManager.Ⴄ(HoverCursor);
            CursorManager.Ⴄ(ResourceCursor);
        }

        /// <summary>
        /// Picks the stroke color for the custom cursors. When EntryComparer.ColorsEqual reports
        /// true for the background and foreground colors, the background is inverted per channel,
        /// so (30, 200, 255) becomes (225, 55, 0), always fully opaque. Otherwise the color is
        /// black.
        /// </summary>
        private void OnBackgroundColorChanged(object sender, EventArgs e)
        {
            Color previousColor = CurrentColor;
            if (EntryComparer.ColorsEqual(ColorModelField.GetBackgroundColor(), ColorModelField.GetForegroundColor(), 885, 795))
            {
                Color background = ColorModelField.GetBackgroundColor();
                CurrentColor = Color.FromRgb((byte)(255 - background.R), (byte)(255 - background.G), (byte)(255 - background.B));
            }
            else
            {
                CurrentColor = Colors.Black;
            }

            // Cursors are only released and rebuilt when the color really changed, so repeated
            // events that keep black as black cost nothing.
            if (previousColor != CurrentColor)
            {
                ReleaseCursors();
                LoadPreviewGrid();
            }
        }

        /// <summary>
        /// AlphaPanel is shown when at least one of the five listed controls is Visible, and
        /// collapsed otherwise.
        /// </summary>
        private void UpdateSwatchVisibility()
        {
            Visibility visibility = Visibility.Collapsed;
            if (SettingsPage.GetVisibility(GreenToggle, 145, 134) == Visibility.Visible
                || SettingsPage.GetVisibility(BlueToggle, 515, 532) == Visibility.Visible
                || SettingsPage.GetVisibility(HueResetButton, 268, 283) == Visibility.Visible
                || SettingsPage.GetVisibility(OptionButton06, 52, 35) == Visibility.Visible
                || SettingsPage.GetVisibility(OptionButton07, 29, 10) == Visibility.Visible)
            {
                visibility = Visibility.Visible;
            }
            ItemComparer.SetVisibility(AlphaPanel, visibility, 590, 630);

            // CopyButton is enabled only when the foreground brush's ႤႣ() result has entries. When
            // the brush is null, its enabled state is left as it was.
            if (ColorModelField.GetForegroundBrush() != null)
            {
                CopyButton.IsEnabled = ColorModelField.GetForegroundBrush().ႤႣ().Count > 0;
            }
        }

        /// <summary>
        /// The IsAdvancedHidden guard makes repeated calls do nothing until ShowAdvancedPanels
        /// runs.
        /// </summary>
        public void HideAdvancedPanels()
        {
            if (IsAdvancedHidden)
            {
                return;
            }
            IsAdvancedHidden = true;
            ItemComparer.SetVisibility(DetailToggle17, Visibility.Collapsed, 566, 526);
            ItemComparer.SetVisibility(DetailToggle18, Visibility.Collapsed, 1007, 983);
            ItemComparer.SetVisibility(DetailToggle21, Visibility.Collapsed, 676, 668);
            DetailToggle19.Visibility = Visibility.Collapsed;
            DetailToggle20.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Four toggles always come back, but DetailToggle21 returns only when IsAlphaEnabled is
        /// set. HideAdvancedPanels collapses it regardless of that flag.
        /// </summary>
        public void ShowAdvancedPanels()
        {
            if (!IsAdvancedHidden)
            {
                return;
            }
            IsAdvancedHidden = false;
            ItemComparer.SetVisibility(DetailToggle17, Visibility.Visible, 493, 469);
            ItemComparer.SetVisibility(DetailToggle18, Visibility.Visible, 495, 471);
            ItemComparer.SetVisibility(DetailToggle19, Visibility.Visible, 469, 493);
            ItemComparer.SetVisibility(DetailToggle20, Visibility.Visible, 273, 297);
            DetailToggle21.Visibility = IsAlphaEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Flags ColorModelField for a refresh before base handling, then forwards the size change
        /// to LayoutTrackerField. It reruns the overlay check because panel bottoms move relative
        /// to the control's edge when it resizes.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            ColorModelField.SetNeedsRefresh(true);
            base.OnRenderSizeChanged(sizeInfo);
            LayoutTrackerField.OnSizeChanged(sizeInfo);
            UpdateOverlayLayout();
        }

        /// <summary>
        /// Repeats one test for three panels: convert the panel's bottom-left point (0, height) to
        /// screen coordinates and compare its Y with the control's screen top plus its size.
        /// </summary>
        private void UpdateOverlayLayout()
        {
            try
            {
                // PointToScreen throws when the control is not yet connected to a presentation
                // source. In that case the empty catch leaves every visibility as it was.
                Point origin = PointToScreen(new Point(0d, 0d));

                Point bottom = TracePoint.ToScreenPoint(DetailPanel01, new Point(0d, RectDialog.GetElementDimension(DetailPanel01, 805, 788)), 699, 696);
                // Example with the control at screen Y 100 and size 500: a panel bottom at 650
                // exceeds 600, so the bordered variant collapses and the compact alternative
                // shows.
                if (Utilities.GetY(ref bottom, 1014, 950) > PositionComparer.GetElementSize(this, 227, 202) + Utilities.GetY(ref origin, 717, 653))
                {
                    ItemComparer.SetVisibility(DetailBorder01, Visibility.Collapsed, 127, 71);
                    ItemComparer.SetVisibility(FilterPanel01, Visibility.Visible, 859, 867);
                }
                else
                {
                    ItemComparer.SetVisibility(DetailBorder01, Visibility.Visible, 90, 98);
                    ItemComparer.SetVisibility(FilterPanel01, Visibility.Collapsed, 936, 912);
                }

                bottom = TracePoint.ToScreenPoint(DetailPanel03, new Point(0d, RectDialog.GetElementDimension(DetailPanel03, 38, 23)), 568, 571);
                if (Utilities.GetY(ref bottom, 826, 890) > PositionComparer.GetElementSize(this, 683, 642) + Utilities.GetY(ref origin, 597, 533))
                {
                    ItemComparer.SetVisibility(DetailBorder02, Visibility.Collapsed, 93, 101);
                    DetailPanel02.Visibility = Visibility.Visible;
                }
                else
                {
                    DetailBorder02.Visibility = Visibility.Visible;
                    DetailPanel02.Visibility = Visibility.Collapsed;
                }

                // Same test as above, but with WPF's PointToScreen and ActualHeight called
                // directly.
                bottom = DetailPanel06.PointToScreen(new Point(0d, DetailPanel06.ActualHeight));
                if (bottom.Y > ActualHeight + origin.Y)
                {
                    AlphaBorder.Visibility = Visibility.Collapsed;
                    AlphaSliderPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    AlphaBorder.Visibility = Visibility.Visible;
                    AlphaSliderPanel.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Releases the three cursors, then calls LayoutTrackerField.OnLoad.
        /// </summary>
        public void ReleaseResources()
        {
            ReleaseCursors();
            LayoutTrackerField.OnLoad();
        }

        /// <summary>
        /// Flips the flag and writes it back right away through ApplyInitialState.
        /// </summary>
        private void OnRedToggleClick(object sender, MouseButtonEventArgs e)
        {
            IsRedChannelShown = !IsRedChannelShown;
            ApplyInitialState();
        }

        private void OnGreenToggleClick(object sender, MouseButtonEventArgs e)
        {
            IsGreenChannelShown = !IsGreenChannelShown;
            ApplyInitialState();
        }

        /// <summary>
        /// This and the toggles below only flip a Get/Set pair and write nothing through
        /// ApplyInitialState.
        /// </summary>
        private void OnBlueToggleClick(object sender, MouseButtonEventArgs e)
        {
            SetShowPanel(!GetShowPanel());
        }

        private void OnAlphaToggleClick(object sender, MouseButtonEventArgs e)
        {
            SetShowToolbar(!GetShowToolbar());
        }

        private void OnMouseToggleRedChanged(object sender, MouseButtonEventArgs e)
        {
            SetShowLegend(!GetShowLegend());
        }

        private void OnHueToggleClick(object sender, MouseButtonEventArgs e)
        {
            SetShowGrid(!GetShowGrid());
        }

        private void OnSaturationToggleClick(object sender, MouseButtonEventArgs e)
        {
            SetShowRulers(!GetShowRulers());
        }

        private void OnValueToggleClick(object sender, MouseButtonEventArgs e)
        {
            SetShowInfo(!GetShowInfo());
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // The foreground brush is cast to ClusterBuilder, and OptionToggle03 shows only while
            // its root group has entries.
            ClusterBuilder cluster = (ClusterBuilder)(object)ColorModelField.GetForegroundBrush();
            if (cluster != null && cluster.GetRootGroup().Count > 0)
            {
                ItemComparer.SetVisibility(OptionToggle03, Visibility.Visible, 604, 612);
            }
            else
            {
                ItemComparer.SetVisibility(OptionToggle03, Visibility.Collapsed, 566, 526);
            }

            RefreshSummaryText();

            // Gives HoverBorder hysteresis near the right edge. Example: with a size of 800 and a
            // third grid column 150 wide, a visible border hides once the coordinate drops below
            // 650. A hidden border reappears only above 780. When IsRedChannelShown is false, this
            // block can still show a hidden border but never hides it.
            if (IsRedChannelShown || SettingsPage.GetVisibility(HoverBorder, 173, 186) == Visibility.Hidden)
            {
                if (SettingsPage.GetVisibility(HoverBorder, 267, 284) == Visibility.Visible)
                {
                    Point position = MousePositionHelper.Ⴗ(e, this, 569, 582);
                    double coordinate = MotionDevice.ႤႷ(ref position, 923, 1023);
                    double size = PositionComparer.GetElementSize(this, 364, 326);
                    // Column index 2 of RootGrid sets how far left the pointer must move before
                    // the border hides.
                    GridLength columnWidth = TrackReader.GetColumnWidth(ArcEventArgs.GetColumn(GraphNode.GetColumns(RootGrid, 740, 700), 2, 420, 416), 374, 296);
                    if (coordinate < size - ConfigSyncClient.GetGridLengthValue(ref columnWidth, 103, 44))
                    {
                        ItemComparer.SetVisibility(HoverBorder, Visibility.Hidden, 410, 418);
                    }
                }
                else
                {
                    Point position = MousePositionHelper.Ⴗ(e, this, 836, 827);
                    if (MotionDevice.ႤႷ(ref position, 906, 1006) > PositionComparer.GetElementSize(this, 50, 24) - 20d)
                    {
                        HoverBorder.Visibility = Visibility.Visible;
                    }
                }
            }

            // OverlayBorder shows only in a 40-pixel strip along the top, left of the hover
            // border. With ActualWidth 800 and HoverBorder 150 wide, X must be below 650.
            if (IsGreenChannelShown)
            {
                if (e.GetPosition(this).Y < 40d && e.GetPosition(this).X < ActualWidth - HoverBorder.ActualWidth)
                {
                    OverlayBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    OverlayBorder.Visibility = Visibility.Hidden;
                }
            }

            // Runs last, so the cursor reflects the visibilities set above.
            RefreshCursor();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // Refreshes the summary and cursor after a press ends, since the color model's state
            // may have changed.
            RefreshSummaryText();
            RefreshCursor();
        }

        /// <summary>
        /// Saves the current cursor in DefaultCursor so the leave handler can restore it. Setting
        /// IsBlueSliderShown makes RefreshCursor return early, so mouse moves over the preview keep
        /// whatever DialogHost.Ⴄ applied here.
        /// </summary>
        private void OnPreviewMouseEnter(object sender, MouseEventArgs e)
        {
            DefaultCursor = CylinderSurface.GetCursor(this, 91, 72);
            DialogHost.Ⴄ(this, PathHelper.Ⴃ(616, 593), 60, 88);
            IsPreviewActive = false;
            IsBlueSliderShown = true;
        }

        /// <summary>
        /// Restores the saved cursor, clears the suppression flag and lets RefreshCursor choose
        /// again.
        /// </summary>
        private void OnPreviewMouseLeave(object sender, MouseEventArgs e)
        {
            DialogHost.Ⴄ(this, DefaultCursor, 193, 165);
            IsPreviewActive = true;
            IsBlueSliderShown = false;
            RefreshCursor();
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Checks in priority order. With IsBlueSliderShown set, it changes nothing. If the color
        /// model is active, it uses ResourceCursor. If the model is overflowing and not enabled, it
        /// uses IntFormatter. Otherwise it uses HoverCursor.
        /// </summary>
        private void RefreshCursor()
        {
            if (IsBlueSliderShown)
            {
                return;
            }

            if (ColorModelField.GetIsActive())
            {
                DialogHost.Ⴄ(this, ResourceCursor, 80, 52);
                return;
            }

            if (ColorModelField.IsOverflowing() && !ColorModelField.GetIsEnabledState())
            {
                DialogHost.Ⴄ(this, IntFormatter, 212, 176);
                return;
            }

            Cursor = HoverCursor;
        }

        /// <summary>
        /// Makes the panel fully opaque while the pointer is over the slider.
        /// </summary>
        private void OnRedSliderEnter(object sender, MouseEventArgs e)
        {
            ListEditorWindow.SetOpacity(LeftPanel, 1d, 571, 598);
        }

        private void OnRedSliderLeave(object sender, MouseEventArgs e)
        {
            // Restores the resting opacity read through SettingsStore2.FieldAccessor.Ⴃ, passing
            // 0.7 along with the key.
            ListEditorWindow.SetOpacity(LeftPanel, SettingsStore2.FieldAccessor.Ⴃ(StringDecoder.DecodeString3(1540053007), 0.7), 53, 88);
        }

        private void OnGreenSliderEnter(object sender, MouseEventArgs e)
        {
            // Same full-opacity hover treatment as the red slider, applied to HuePanel.
            ListEditorWindow.SetOpacity(HuePanel, 1d, 452, 425);
        }

        private void OnGreenSliderLeave(object sender, MouseEventArgs e)
        {
            // Restores HuePanel's resting opacity the same way, using its own key.
            ListEditorWindow.SetOpacity(HuePanel, SettingsStore2.FieldAccessor.Ⴃ(StringDecoder.DecodeString6(224053984), 0.7), 388, 489);
        }
    }
}
