/*
 * Manages the viewer control's panel visibility, cursors and mouse-driven UI. InitializeComponent2
 * writes the view flags to a settings store and then calls PositionPanels, and each
 * Apply...Visibility method shows its panel only while its flag is false. The cursors are built
 * from shape grids tinted with overlayColor: UpdateFillColor recomputes that colour and, only when
 * it changes, releases the old cursors through RefreshLayout before RebuildShapeGrid creates new
 * ones. Mouse moves and releases end in UpdateCursor, which chooses among the three built cursors
 * unless a drag has set isSeeking. ShowHiddenPanels and ShowPanels are paired through isCapturing,
 * so a repeated call of either does nothing.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Geometry
{
    public partial class ViewerControl : ContentControl
    {
        // stores the view options and repositions the panels
        public void InitializeComponent2()
        {
            // Each flag is written under its own key. ToggleOutline and ToggleGrid flip a flag and
            // then call this method, so the new value is stored and the panel overflow check runs
            // again.
            FontFactory.Api.SetValue(StringDecoder.ResolveString2(2082974193), isBusy2);
            FontFactory.Api.SetValue(StringDecoder.Decode(1825513859), hasHeader);
            FontFactory.Api.SetValue(StringDecoder.ResolveString(1296867105), isDirty);
            FontFactory.Api.SetValue(StringDecoder.DecryptString(65597156), isBusy);
            FontFactory.Api.SetValue(StringDecoder.DecodeString(1266591609), showLabels);
            FontFactory.Api.SetValue(StringDecoder.ResolveString2(2082974192), isCommitting);
            FontFactory.Api.SetValue(StringDecoder.Decode(1825513858), isSelected);
            FontFactory.Api.SetValue(StringDecoder.ResolveString(1296867104), isKeyHandled);
            PositionPanels();
        }

        private void ApplyPrimaryVisibility()
        {
            // The panel is collapsed while the flag is true; Collapsed, unlike Hidden, also gives
            // up the panel's layout space. The other Apply methods follow the same inverted
            // pattern.
            ScriptItemsWindow.SetVisibility(legendPanel, !isDirty ? Visibility.Visible : Visibility.Collapsed, 710, 721);
        }

        private void ApplySecondaryVisibility()
        {
            ScriptItemsWindow.SetVisibility(leftWrapPanel, !isBusy ? Visibility.Visible : Visibility.Collapsed, 172, 187);
        }

        private void ApplyTertiaryVisibility()
        {
            ScriptItemsWindow.SetVisibility(KeypadPanel, !showLabels ? Visibility.Visible : Visibility.Collapsed, 619, 636);
        }

        private void ApplyFourthVisibility()
        {
            ScriptItemsWindow.SetVisibility(panelI, !isCommitting ? Visibility.Visible : Visibility.Collapsed, 381, 362);
        }

        private void ApplyFifthVisibility()
        {
            ScriptItemsWindow.SetVisibility(toolbarPanelB, !isSelected ? Visibility.Visible : Visibility.Collapsed, 742, 753);
        }

        private void ApplySixthVisibility()
        {
            ScriptItemsWindow.SetVisibility(panelB1, !isKeyHandled ? Visibility.Visible : Visibility.Collapsed, 793, 782);
        }

        // recolours the cursor shapes and builds the cursors from them
        private void RebuildShapeGrid()
        {
            // All three grids go through the same steps: tint their shapes with the current
            // overlay colour, refresh so the new brush is drawn, then turn the grid into a cursor.
            // The third grid is read directly from this control's Resources by key.
            Grid grid = (Grid)ScriptCommand.GetResourceValue(ElementEntry.GetResources(this, 478, 505), StringDecoder.DecryptString(65597157), 612, 615);
            ColorShapesIn(CameraList.GetChildren(grid, 996, 982));
            SectionParser.RefreshVisual(grid, 850, 798);
            hoverCursor = ByteMixer.CreateCursor(grid, 8, 8);

            grid = (Grid)ScriptCommand.GetResourceValue(ElementEntry.GetResources(this, 133, 162), StringDecoder.ResolveString(1296867111), 427, 424);
            ColorShapesIn(CameraList.GetChildren(grid, 247, 197));
            SectionParser.RefreshVisual(grid, 898, 974);
            arrowCursor = ByteMixer.CreateCursor(grid, 8, 8);

            grid = (Grid)Resources[StringDecoder.Decode(1825513857)];
            ColorShapesIn(grid.Children);
            grid.InvalidateVisual();
            hoverCursor2 = ByteMixer.CreateCursor(grid, 8, 8);

            // hoverCursor2 is the cursor UpdateCursor uses while the model is moving. It stays in
            // place until the next UpdateCursor call picks another.
            Cursor = hoverCursor2;
        }

        private void ColorShapesIn(UIElementCollection elements)
        {
            // One brush is shared by every shape. Only direct children that are Shapes are
            // recoloured; other elements are skipped without searching inside them, so shapes
            // nested deeper keep their old colour.
            SolidColorBrush brush = new SolidColorBrush(overlayColor);
            IEnumerator enumerator = TextPrintStyle.GetElementEnumerator(elements, 626, 555);
            try
            {
                while (enumerator.MoveNext())
                {
                    UIElement element = (UIElement)enumerator.Current;
                    if (element is Shape)
                        CastHelper.SetShapeBrush(element as Shape, brush, 680, 709);
                }
            }
            finally
            {
                // This does the same cleanup a foreach loop would, so the enumerator is disposed
                // even when setting a brush throws.
                IDisposable disposable = enumerator as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
        }

        private void RefreshLayout()
        {
            // The control's cursor is replaced before the three built cursors are released,
            // because the control may currently be showing one of them. RebuildShapeGrid, for
            // example, leaves hoverCursor2 active.
            ShapeExtensions.SetCursor(this, ConnectorGroup.GetCursorFor(302, 266), 484, 503);
            ByteMixer.ReleaseCursor(hoverCursor);
            ByteMixer.ReleaseCursor(arrowCursor);
            ByteMixer.ReleaseCursor(hoverCursor2);
        }

        private void UpdateFillColor(object sender, EventArgs e)
        {
            Color previousColor = overlayColor;
            // When the current and previous colours match, the overlay becomes the inverse of the
            // current colour: each of the three channel values read from it is subtracted from
            // 255, so a channel of 30 becomes 225 and a channel of 255 becomes 0. Any other case
            // falls back to black.
            if (ActionPanel.ColorsEqual(viewModel.CurrentColor, viewModel.PreviousColor, 122, 43))
            {
                Color red = viewModel.CurrentColor;
                byte r = (byte)(255 - LogViewer.GetRedChannel(ref red, 142, 128));
                Color green = viewModel.CurrentColor;
                byte g = (byte)(255 - EditorOptions.GetColorChannel(ref green, 910, 989));
                Color blue = viewModel.CurrentColor;
                overlayColor = DrawingImporter.MakeColor(r, g, (byte)(255 - RootFinder.GetBlue(ref blue, 343, 318)), 540, 616);
            }
            else
            {
                overlayColor = Colors.Black;
            }
            // The cursors are rebuilt only when the overlay colour actually changes. RefreshLayout
            // must run first: it releases the cursors held in the fields before RebuildShapeGrid
            // overwrites them, so reversing the order would release the new ones.
            if (previousColor != overlayColor)
            {
                RefreshLayout();
                RebuildShapeGrid();
            }
        }

        private void UpdateButtonStates()
        {
            // panelC1 is shown if at least one of the five controls is Visible. If none are, it
            // stays collapsed; a Hidden control counts as not visible.
            Visibility visibility = Visibility.Collapsed;
            if (PageSelectionWindow.GetVisibility(DecimalToggle, 894, 815) == Visibility.Visible
                || PageSelectionWindow.GetVisibility(toggleC4, 638, 559) == Visibility.Visible
                || PageSelectionWindow.GetVisibility(DropdownButton, 344, 265) == Visibility.Visible
                || PageSelectionWindow.GetVisibility(buttonC2, 863, 782) == Visibility.Visible
                || PageSelectionWindow.GetVisibility(buttonC3, 309, 356) == Visibility.Visible)
            {
                visibility = Visibility.Visible;
            }
            ScriptItemsWindow.SetVisibility(panelC1, visibility, 283, 268);
            // buttonB1 is enabled only when the document holds at least one item. With no
            // document, IsEnabled keeps its previous value.
            if (viewModel.GetDocument() != null)
                buttonB1.IsEnabled = viewModel.GetDocument().GetItems().Count > 0;
        }

        public void ShowHiddenPanels()
        {
            // isCapturing makes a second call return early. ShowHiddenPanels collapses the four
            // toggles and PopupToggle; ShowPanels brings back the four toggles and shows
            // PopupToggle only if isPanelOpen is set.
            if (isCapturing)
                return;
            isCapturing = true;
            ScriptItemsWindow.SetVisibility(toggleI5, Visibility.Collapsed, 324, 339);
            ScriptItemsWindow.SetVisibility(toggleI6, Visibility.Collapsed, 893, 874);
            ScriptItemsWindow.SetVisibility(PopupToggle, Visibility.Collapsed, 746, 765);
            toggleI7.Visibility = Visibility.Collapsed;
            toggleI8.Visibility = Visibility.Collapsed;
        }

        public void ShowPanels()
        {
            if (!isCapturing)
                return;
            isCapturing = false;
            ScriptItemsWindow.SetVisibility(toggleI5, Visibility.Visible, 542, 521);
            ScriptItemsWindow.SetVisibility(toggleI6, Visibility.Visible, 875, 892);
            ScriptItemsWindow.SetVisibility(toggleI7, Visibility.Visible, 872, 895);
            ScriptItemsWindow.SetVisibility(toggleI8, Visibility.Visible, 780, 795);
            PopupToggle.Visibility = isPanelOpen ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // The model is locked before the base class and the controller see the new size. The
            // panels are then re-checked, because whether they overflow depends on the control's
            // new height.
            viewModel.SetLocked(true);
            base.OnRenderSizeChanged(sizeInfo);
            controller.OnSizeChanged(sizeInfo);
            PositionPanels();
        }

        // switches panels that would run off the bottom of the control to their compact form
        private void PositionPanels()
        {
            // PointToScreen throws when the control is not connected to a presentation source, for
            // example before it is shown. The empty catch then leaves visibility unchanged, and a
            // throw in an earlier check also skips the later ones.
            try
            {
                // A panel overflows when its bottom edge, in screen coordinates, lies below the
                // control's top on screen plus its height. For example, with the control's top at
                // y=100 and a height of 600, a panel whose bottom is at 750 exceeds 700 and is
                // switched to its compact form.
                Point origin = ViewportLayer.ToScreenPoint(this, new Point(0d, 0d), 694, 675);
                Point bottom = SpriteRenderer.ToScreenPoint(leftWrapPanel, new Point(0d, ModelGroup.GetActualHeight(leftWrapPanel, 987, 958)), 514, 614);
                if (CoordinateReader.ReadCoordinate(ref bottom, 235, 158) > TrailVisual.GetElementSize(this, 513, 610) + CoordinateReader.ReadCoordinate(ref origin, 770, 887))
                {
                    ScriptItemsWindow.SetVisibility(borderG, Visibility.Collapsed, 565, 546);
                    ScriptItemsWindow.SetVisibility(panelF, Visibility.Visible, 370, 357);
                }
                else
                {
                    ScriptItemsWindow.SetVisibility(borderG, Visibility.Visible, 679, 688);
                    ScriptItemsWindow.SetVisibility(panelF, Visibility.Collapsed, 294, 305);
                }

                bottom = SpriteRenderer.ToScreenPoint(KeypadPanel, new Point(0d, ModelGroup.GetActualHeight(KeypadPanel, 422, 451)), 894, 794);
                if (CoordinateReader.ReadCoordinate(ref bottom, 135, 242) > TrailVisual.GetElementSize(this, 259, 352) + CoordinateReader.ReadCoordinate(ref origin, 599, 546))
                {
                    ScriptItemsWindow.SetVisibility(borderH, Visibility.Collapsed, 906, 925);
                    panelH1.Visibility = Visibility.Visible;
                }
                else
                {
                    borderH.Visibility = Visibility.Visible;
                    panelH1.Visibility = Visibility.Collapsed;
                }

                bottom = panelI.PointToScreen(new Point(0d, panelI.ActualHeight));
                if (bottom.Y > ActualHeight + origin.Y)
                {
                    borderI.Visibility = Visibility.Collapsed;
                    panelH4.Visibility = Visibility.Visible;
                }
                else
                {
                    borderI.Visibility = Visibility.Visible;
                    panelH4.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stops the viewer when the window closes: its renderer gives up its device and fonts,
        /// as ViewerControl2.RefreshChart does for the model's viewer.
        /// </summary>
        public void Stop()
        {
            // Stop only forwards to the controller; no panel or cursor state is changed here.
            controller.OnLoadedComplete();
        }

        public void ReloadContent()
        {
            // The cursors are released before the controller reloads. In this file they are
            // rebuilt only by RebuildShapeGrid, which runs from UpdateFillColor when the overlay
            // colour changes.
            RefreshLayout();
            controller.Reload();
        }

        private void ToggleOutline(object sender, MouseButtonEventArgs e)
        {
            hasHeader = !hasHeader;
            InitializeComponent2();
        }

        private void ToggleGrid(object sender, MouseButtonEventArgs e)
        {
            isBusy2 = !isBusy2;
            InitializeComponent2();
        }

        private void OnFirstOptionClick(object sender, MouseButtonEventArgs e)
        {
            // Each click inverts the option through its getter and setter pair, so two clicks
            // restore the original state.
            SetShowGrid(!IsShowGrid());
        }

        private void OnSecondOptionClick(object sender, MouseButtonEventArgs e)
        {
            SetShowRulers(!IsShowRulers());
        }

        private void OnThirdOptionClick(object sender, MouseButtonEventArgs e)
        {
            SetShowLabels(!IsShowLabels());
        }

        private void OnFourthOptionClick(object sender, MouseButtonEventArgs e)
        {
            SetShowAxes(!IsShowAxes());
        }

        private void OnFifthOptionClick(object sender, MouseButtonEventArgs e)
        {
            SetShowHelpers(!IsShowHelpers());
        }

        private void OnSixthOptionClick(object sender, MouseButtonEventArgs e)
        {
            SetShowStatus(!IsShowStatus());
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // A cast to LayoutState throws if the document is some other non-null type; a null
            // document passes and hides the toggle. The smoothing toggle is shown only when at
            // least one style exists.
            LayoutState layout = (LayoutState)viewModel.GetDocument();
            if (layout != null && layout.GetStyles().Count > 0)
                ScriptItemsWindow.SetVisibility(smoothingToggle, Visibility.Visible, 134, 145);
            else
                ScriptItemsWindow.SetVisibility(smoothingToggle, Visibility.Collapsed, 71, 80);
            RefreshStatusText();

            // This block slides the input border in and out. A visible border is hidden once the
            // pointer moves left of the grid's third column; for example, with a width of 800 and
            // a column of 250, it hides when x is below 550. Otherwise the border is revealed when
            // the pointer comes within 20 of the right edge, so above 780 for that width.
            if (hasHeader || PageSelectionWindow.GetVisibility(InputBorder, 102, 55) == Visibility.Hidden)
            {
                if (PageSelectionWindow.GetVisibility(InputBorder, 212, 133) == Visibility.Visible)
                {
                    Point position = ChartPanel.GetMousePosition(e, this, 812, 805);
                    double x = Line2.GetPointX(ref position, 587, 584);
                    double size = TrailVisual.GetElementSize(this, 961, 933);
                    GridLength columnWidth = ItemInserter.GetWidth(GridColumnHelper.GetColumn(ViewerControl2.GetColumns(rootGrid, 614, 572), 2, 301, 354), 783, 855);
                    if (x < size - SeriesStore.GetLengthValue(ref columnWidth, 296, 353))
                        ScriptItemsWindow.SetVisibility(InputBorder, Visibility.Hidden, 337, 326);
                }
                else
                {
                    Point position = ChartPanel.GetMousePosition(e, this, 828, 821);
                    if (Line2.GetPointX(ref position, 461, 462) > TrailVisual.GetElementSize(this, 27, 127) - 20d)
                        InputBorder.Visibility = Visibility.Visible;
                }
            }

            // The header shows only while the pointer is in the top 40 units and left of the input
            // border's width from the right edge. Hidden keeps its layout space, so the content
            // does not shift as it toggles.
            if (isBusy2)
            {
                Point position = e.GetPosition(this);
                if (position.Y < 40d && e.GetPosition(this).X < ActualWidth - InputBorder.ActualWidth)
                    headerBorder.Visibility = Visibility.Visible;
                else
                    headerBorder.Visibility = Visibility.Hidden;
            }
            // UpdateCursor runs last so the cursor matches the hover state after the status text
            // and panels are updated.
            UpdateCursor();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            RefreshStatusText();
            UpdateCursor();
        }

        private void OnDragStart(object sender, MouseEventArgs e)
        {
            // The current cursor is saved so OnDragEnd can restore it. Setting isSeeking stops
            // UpdateCursor from overriding the drag cursor while the mouse moves.
            defaultCursor = Converter.GetCursor(this, 700, 698);
            ShapeExtensions.SetCursor(this, ConnectorGroup.GetCursorFor(56, 28), 316, 303);
            isCompact = false;
            isSeeking = true;
        }

        private void OnDragEnd(object sender, MouseEventArgs e)
        {
            ShapeExtensions.SetCursor(this, defaultCursor, 452, 471);
            isCompact = true;
            isSeeking = false;
            UpdateCursor();
        }

        private void OnDragOver(object sender, MouseEventArgs e)
        {
        }

        private void UpdateCursor()
        {
            // The cursor is chosen in order of priority: a drag in progress keeps its cursor, then
            // a moving model, then hovering over an unlocked shape, and otherwise the arrow
            // cursor.
            if (isSeeking)
                return;
            if (viewModel.IsMoving())
            {
                ShapeExtensions.SetCursor(this, hoverCursor2, 178, 161);
                return;
            }
            if (viewModel.IsOverShape() && !viewModel.IsShapeLocked())
            {
                ShapeExtensions.SetCursor(this, hoverCursor, 396, 415);
                return;
            }
            Cursor = arrowCursor;
        }

        private void OnHoverFadeInLeft(object sender, MouseEventArgs e)
        {
            EntityEventArgs.SetOpacity(toolbarPanelA, 1d, 107, 95);
        }

        private void OnHoverFadeOutLeft(object sender, MouseEventArgs e)
        {
            // The faded opacity is read from the settings store, with 0.7 passed as the default
            // value. Fading in always restores full opacity.
            EntityEventArgs.SetOpacity(toolbarPanelA, FontFactory.Api.GetDouble(StringDecoder.DecodeString2(673209739), 0.7), 27, 47);
        }

        private void OnHoverFadeInRight(object sender, MouseEventArgs e)
        {
            EntityEventArgs.SetOpacity(panelE1, 1d, 123, 79);
        }

        private void OnHoverFadeOutRight(object sender, MouseEventArgs e)
        {
            EntityEventArgs.SetOpacity(panelE1, FontFactory.Api.GetDouble(StringDecoder.DecodeString5(1122166446), 0.7), 72, 124);
        }
    }
}
