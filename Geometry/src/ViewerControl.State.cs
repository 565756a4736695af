/*
 * Switches the viewer's panels, buttons and text boxes in response to ColorChangedArgs
 * notifications, and routes button, mouse and selection events to the view model.
 * UpdateVisualState tests the event flags in a fixed priority order, so the first matching flag
 * decides the branch and later flags are ignored. The branches share fields such as hasTimeline,
 * isFullscreen, isDragging, selectedItem and cachedValue with the other handlers here.
 * SetEditorMode resets isDragging and checks hasError, and the mouse handlers reach
 * OnSelectionChanged and SetEditorMode. Every path of UpdateVisualState except the dragging and
 * hover early returns ends in UpdateButtonStates.
 */
namespace Geometry
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Interop;
    
    public partial class ViewerControl
    {    
        /// <summary>
        /// Handles one state notification by checking flags in priority order: IsDragging,
        /// IsHovered, IsFromKeyboard, IsFinal, IsRefresh, then a fallback branch. An event with
        /// both IsDragging and IsFinal set only sets hasTimeline and returns, so nothing else is
        /// refreshed for it.
        /// </summary>
        private void UpdateVisualState(object sender, ColorChangedArgs e)
        {
            // The hasTimeline value set here is read by the fallback branch below: while it is
            // true, that branch leaves contentHost visible. This early return also skips
            // UpdateButtonStates.
            if (e.IsDragging)
            {
                this.hasTimeline = true;
                return;
            }
            // Clearing hasTimeline on hover means the next fallback event will collapse
            // contentHost.
            if (e.IsHovered)
            {
                this.hasTimeline = false;
                return;
            }
            // A keyboard-originated event only moves focus here, with no panel changes, though
            // UpdateButtonStates still runs at the end.
            if (e.IsFromKeyboard)
            {
                this.Focus();
            }
            else if (e.IsFinal)
            {
                // With a source, that item's state is refreshed and visibility is updated for it.
                // Without one, the details panel is hidden and visibility is updated with null.
                // Both paths call RefreshItemsCount and UpdateDropdown in the same order, and the
                // status text is refreshed after either.
                if (e.Source != null)
                {
                    this.RefreshItemState(e.Source);
                    this.RefreshItemsCount();
                    this.UpdateDropdown();
                    this.UpdateItemVisibility(e.Source);
                }
                else
                {
                    this.HideDetailsPanel();
                    this.RefreshItemsCount();
                    this.UpdateDropdown();
                    this.UpdateItemVisibility(null);
                }
                this.RefreshStatusText();
            }
            else if (e.IsRefresh)
            {
                if (e.IsPartial)
                {
                    // isFullscreen is set by the fallback UseAnimation branch. While it is true, a
                    // partial refresh keeps contentGrid as it is and leaves selectability
                    // untouched.
                    if (!this.isFullscreen)
                    {
                        ScriptItemsWindow.SetVisibility(this.contentGrid, System.Windows.Visibility.Collapsed, 174, 185);
                        this.viewModel.SetSelectable(true);
                    }
                    // contentHost is only switched to visible when it is not already, and then
                    // always receives the event label.
                    if (PageSelectionWindow.GetVisibility(this.contentHost, 297, 376) != System.Windows.Visibility.Visible)
                    {
                        ScriptItemsWindow.SetVisibility(this.contentHost, System.Windows.Visibility.Visible, 672, 695);
                    }
                    this.contentHost.SetText(e.Label);
                    // The flag passed is true only when the control is fullscreen or RedoButton is
                    // visible, and isInteractive is false. For example, isFullscreen false with
                    // RedoButton collapsed passes false whatever isInteractive holds.
                    ScriptEditorControl.SetInteractive(this, (this.isFullscreen || PageSelectionWindow.GetVisibility(this.RedoButton, 868, 821) == System.Windows.Visibility.Visible) && !this.isInteractive, 431, 416);
                    Initializer.Ⴈ();
                    this.OnActivated();
                }
                else if (e.UseAnimation)
                {
                    // Among the five action buttons only RedoButton is shown, inside visible
                    // borderD2 and contentGrid with borderD1 collapsed. The fallback UseAnimation
                    // branch builds the same layout but also sets isFullscreen.
                    ScriptItemsWindow.SetVisibility(this.borderD1, System.Windows.Visibility.Collapsed, 989, 970);
                    ScriptItemsWindow.SetVisibility(this.RedoButton, System.Windows.Visibility.Visible, 772, 787);
                    ScriptItemsWindow.SetVisibility(this.OkButton, System.Windows.Visibility.Collapsed, 139, 156);
                    ScriptItemsWindow.SetVisibility(this.CancelButton, System.Windows.Visibility.Collapsed, 640, 663);
                    ScriptItemsWindow.SetVisibility(this.UndoButton, System.Windows.Visibility.Collapsed, 939, 956);
                    ScriptItemsWindow.SetVisibility(this.ClearButton, System.Windows.Visibility.Collapsed, 679, 688);
                    ScriptItemsWindow.SetVisibility(this.borderD2, System.Windows.Visibility.Visible, 546, 565);
                    ScriptItemsWindow.SetVisibility(this.contentGrid, System.Windows.Visibility.Visible, 482, 501);
                    // The null check must stay before MatchesName. contentHost is shown and
                    // labelled only for a label that matches.
                    if (e.Label != null && Drill2.MatchesName(e.Label, StringDecoder.DecodeString2(673209530), 710, 737))
                    {
                        ScriptItemsWindow.SetVisibility(this.contentHost, System.Windows.Visibility.Visible, 663, 640);
                        this.contentHost.SetText(e.Label);
                        Initializer.Ⴈ();
                        this.OnActivated();
                    }
                    ScriptEditorControl.SetInteractive(this, !this.isInteractive, 529, 542);
                    // The view model is marked not ready and both input borders are disabled.
                    // OnSelectionChanged reverses all three after running the state machine.
                    if (this.viewModel != null)
                    {
                        this.viewModel.SetReady(false);
                    }
                    BorderHelper2.SetElementEnabled(this.InputBorder, false, 918, 1011);
                    BorderHelper2.SetElementEnabled(this.headerBorder, false, 564, 593);
                }
                else
                {
                    // LockUpdates runs first, before any visibility or text in this general
                    // refresh changes.
                    this.LockUpdates();
                    ScriptEditorControl.SetInteractive(this, !this.isInteractive, 725, 730);
                    // OkButton and CancelButton share the ReplaceValue flag. Undo, Redo and Clear
                    // each follow their own flag.
                    ScriptItemsWindow.SetVisibility(this.OkButton, e.ReplaceValue ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed, 103, 112);
                    ScriptItemsWindow.SetVisibility(this.CancelButton, e.ReplaceValue ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed, 169, 190);
                    ScriptItemsWindow.SetVisibility(this.UndoButton, e.ForceUpdate ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed, 86, 65);
                    ScriptItemsWindow.SetVisibility(this.RedoButton, e.UseAnimation ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed, 728, 719);
                    ScriptItemsWindow.SetVisibility(this.ClearButton, e.SkipTransition ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed, 664, 655);
                    // borderD2 is visible if any button flag is set. For example, only
                    // SkipTransition set shows ClearButton and borderD2 and collapses the other
                    // four buttons.
                    bool showButtons = e.ReplaceValue || e.ForceUpdate || e.UseAnimation || e.SkipTransition;
                    ScriptItemsWindow.SetVisibility(this.borderD2, showButtons ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed, 858, 845);
                    SplineCurve2.SetText(this.labelD1, e.Text, 729, 705);
                    ScriptItemsWindow.SetVisibility(this.labelD1, System.Windows.Visibility.Visible, 493, 506);
                    ScriptItemsWindow.SetVisibility(this.contentGrid, System.Windows.Visibility.Visible, 948, 931);
                    // For a payload, the input box is filled and shown, isDragging is set and
                    // selectedItem keeps the payload. For null, the box is collapsed but
                    // isDragging and selectedItem keep their earlier values.
                    if (e.Payload != null)
                    {
                        // The AppPaths.BeginState and AppPaths.EndState calls bracket the text assignment below.
                        // Keep them paired with the assignment in between.
                        AppPaths.BeginState(false);
                        // When the check passes, double, int and float payloads are formatted with
                        // CurveMath.ValueFormat. Any other type, or a failed check, falls back to
                        // ToString().
                        if (Normalizer.IsNumeric(e.Payload))
                        {
                            if (e.Payload is double)
                            {
                                // Each numeric value is copied to a local because the formatter
                                // takes it by ref.
                                double doubleValue = (double)e.Payload;
                                GalleryWindow.SetText(this.InputTextBox, RectangleShape.FormatDouble(ref doubleValue, CurveMath.ValueFormat, 555, 623), 815, 851);
                            }
                            else if (e.Payload is int)
                            {
                                int intValue = (int)e.Payload;
                                GalleryWindow.SetText(this.InputTextBox, ElementEventArgs.FormatValue(ref intValue, CurveMath.ValueFormat, 904, 950), 484, 408);
                            }
                            else if (e.Payload is float)
                            {
                                float floatValue = (float)e.Payload;
                                GalleryWindow.SetText(this.InputTextBox, SpriteRenderer.FormatFloat(ref floatValue, CurveMath.ValueFormat, 268, 263), 13, 113);
                            }
                            else
                            {
                                // Reached when IsNumeric accepts a type other than double, int or
                                // float.
                                this.InputTextBox.Text = e.Payload.ToString();
                            }
                        }
                        else
                        {
                            this.InputTextBox.Text = e.Payload.ToString();
                        }
                        // The input box is made visible before EndState, so its visibility change
                        // falls inside the bracket. The value box below is shown only after
                        // EndState.
                        this.InputTextBox.Visibility = System.Windows.Visibility.Visible;
                        AppPaths.EndState(false);
                        this.isDragging = true;
                        this.selectedItem = e.Payload;
                    }
                    else
                    {
                        this.InputTextBox.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // OldValue follows the same type dispatch as the payload. When present,
                    // labelD2 shows the description, invertY is set and cachedValue keeps the old
                    // value. When null, both the label and the value box are collapsed.
                    if (e.OldValue != null)
                    {
                        AppPaths.BeginState(false);
                        if (Normalizer.IsNumeric(e.OldValue))
                        {
                            if (e.OldValue is double)
                            {
                                // This uses the same CurveMath.ValueFormat formatting for numbers as the
                                // payload box, but calls ToString directly.
                                this.ValueTextBox.Text = ((double)e.OldValue).ToString(CurveMath.ValueFormat);
                            }
                            else if (e.OldValue is int)
                            {
                                this.ValueTextBox.Text = ((int)e.OldValue).ToString(CurveMath.ValueFormat);
                            }
                            else if (e.OldValue is float)
                            {
                                this.ValueTextBox.Text = ((float)e.OldValue).ToString(CurveMath.ValueFormat);
                            }
                            else
                            {
                                this.ValueTextBox.Text = e.OldValue.ToString();
                            }
                        }
                        else
                        {
                            this.ValueTextBox.Text = e.OldValue.ToString();
                        }
                        AppPaths.EndState(false);
                        this.ValueTextBox.Visibility = System.Windows.Visibility.Visible;
                        this.labelD2.Text = e.Description;
                        this.labelD2.Visibility = System.Windows.Visibility.Visible;
                        this.invertY = true;
                        this.cachedValue = e.OldValue;
                    }
                    else
                    {
                        this.labelD2.Visibility = System.Windows.Visibility.Collapsed;
                        this.ValueTextBox.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // Runs after both boxes are handled, whether or not either value was present.
                    this.viewModel.SetSelectable(false);
                }
            }
            else
            {
                // Reached when none of the earlier flags is set. Interactivity is set from the
                // negated isInteractive before the optional view reset.
                ScriptEditorControl.SetInteractive(this, !this.isInteractive, 393, 390);
                if (e.IsReset)
                {
                    this.viewModel.ResetView();
                }
                // OnDeactivated runs only while isInteractive is false, after the reset so it sees
                // the reset view.
                if (!this.isInteractive)
                {
                    this.OnDeactivated();
                }
                if (e.UseAnimation)
                {
                    ScriptItemsWindow.SetVisibility(this.borderD1, System.Windows.Visibility.Collapsed, 859, 844);
                    ScriptItemsWindow.SetVisibility(this.contentGrid, System.Windows.Visibility.Visible, 748, 763);
                    ScriptItemsWindow.SetVisibility(this.borderD2, System.Windows.Visibility.Visible, 342, 321);
                    ScriptItemsWindow.SetVisibility(this.RedoButton, System.Windows.Visibility.Visible, 191, 168);
                    ScriptItemsWindow.SetVisibility(this.OkButton, System.Windows.Visibility.Collapsed, 22, 1);
                    ScriptItemsWindow.SetVisibility(this.CancelButton, System.Windows.Visibility.Collapsed, 961, 982);
                    ScriptItemsWindow.SetVisibility(this.UndoButton, System.Windows.Visibility.Collapsed, 346, 333);
                    ScriptItemsWindow.SetVisibility(this.ClearButton, System.Windows.Visibility.Collapsed, 152, 143);
                    // Setting isFullscreen here changes later partial refreshes, which then skip
                    // collapsing contentGrid.
                    this.isFullscreen = true;
                }
                else
                {
                    // Without animation, the edit state is applied and details are hidden.
                    // contentHost is collapsed unless a dragging event left hasTimeline true.
                    this.ApplyEditState();
                    this.HideDetailsPanel();
                    if (!this.hasTimeline)
                    {
                        ScriptItemsWindow.SetVisibility(this.contentHost, System.Windows.Visibility.Collapsed, 496, 487);
                    }
                }
            }
            // Reached by every branch above except the dragging and hover early returns.
            this.UpdateButtonStates();
        }
        
        private void OnRefreshClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Forwards the click straight to the view model; no control state changes here.
            this.viewModel.ProcessPendingCommands();
        }
        
        /// <summary>
        /// Each text box that is currently visible is committed, so both InitializeInput and
        /// CommitValue can run for one submit. The view model workflow runs afterwards in every
        /// case.
        /// </summary>
        private void OnEditorSubmit(object sender, System.Windows.RoutedEventArgs e)
        {
            if (PageSelectionWindow.GetVisibility(this.InputTextBox, 876, 829) == System.Windows.Visibility.Visible)
            {
                this.InitializeInput();
            }
            if (PageSelectionWindow.GetVisibility(this.ValueTextBox, 771, 850) == System.Windows.Visibility.Visible)
            {
                this.CommitValue();
            }
            this.ResetViewModel();
        }
        
        private void ResetViewModel()
        {
            // Only runs the view model workflow. It is the final step of OnEditorSubmit.
            this.viewModel.RunWorkflow();
        }
        
        /// <summary>
        /// The palette element is captured before ExecuteStateMachine, then initialised after it.
        /// Without this, the state machine could replace the element that Palette.CurrentElement returns.
        /// </summary>
        private void OnSelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no view model, only OnRefreshed runs. Palette and its element are null-checked
            // before the element is read a second time for use.
            if (this.viewModel != null)
            {
                SketchElement element = null;
                if (this.viewModel.Palette != null && this.viewModel.Palette.CurrentElement() != null)
                {
                    element = this.viewModel.Palette.CurrentElement();
                }
                this.viewModel.ExecuteStateMachine();
                if (element != null)
                {
                    element.Initialize();
                }
                // Marking ready and enabling InputBorder and headerBorder undo what the animated
                // refresh branch of UpdateVisualState disabled.
                this.viewModel.SetReady(true);
                BorderHelper2.SetElementEnabled(this.InputBorder, true, 330, 303);
                BorderHelper2.SetElementEnabled(this.headerBorder, true, 294, 323);
            }
            this.OnRefreshed();
        }
        
        private void OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A mouse press reuses the selection path with fresh RoutedEventArgs; the sender is
            // passed on but the mouse details are dropped.
            this.OnSelectionChanged(sender, new System.Windows.RoutedEventArgs());
        }
        
        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Forwards the cancel click to the view model without touching any controls.
            this.viewModel.DispatchStateAction();
        }
        
        private void SetEditorMode(string mode)
        {
            // Does nothing while contentGrid, borderD2 and RedoButton are all visible, which is
            // the layout both UseAnimation branches of UpdateVisualState produce.
            if (PageSelectionWindow.GetVisibility(this.contentGrid, 407, 454) == System.Windows.Visibility.Visible
                && PageSelectionWindow.GetVisibility(this.borderD2, 439, 486) == System.Windows.Visibility.Visible
                && PageSelectionWindow.GetVisibility(this.RedoButton, 173, 252) == System.Windows.Visibility.Visible)
            {
                return;
            }
            // Clears isDragging and collapses four of the five action buttons, borderD2 and the
            // input box. CancelButton is not changed here.
            this.isDragging = false;
            this.invertX = true;
            ScriptItemsWindow.SetVisibility(this.OkButton, System.Windows.Visibility.Collapsed, 614, 625);
            ScriptItemsWindow.SetVisibility(this.UndoButton, System.Windows.Visibility.Collapsed, 230, 241);
            ScriptItemsWindow.SetVisibility(this.RedoButton, System.Windows.Visibility.Collapsed, 109, 122);
            ScriptItemsWindow.SetVisibility(this.ClearButton, System.Windows.Visibility.Collapsed, 154, 141);
            ScriptItemsWindow.SetVisibility(this.borderD2, System.Windows.Visibility.Collapsed, 871, 880);
            ScriptItemsWindow.SetVisibility(this.InputTextBox, System.Windows.Visibility.Collapsed, 377, 366);
            // A non-null mode that matches gets its translated text in labelD1, with the label and
            // contentGrid shown. The method then returns, leaving invertX true.
            if (mode != null && Drill2.MatchesName(mode, StringDecoder.DecryptString(65597238), 37, 2))
            {
                SplineCurve2.SetText(this.labelD1, Localizer.ResourceLookup.GetTranslation(mode), 702, 678);
                this.labelD1.Visibility = System.Windows.Visibility.Visible;
                this.contentGrid.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            // With hasError set, the method stops here, leaving labelD1 and contentGrid as they
            // were.
            if (!this.invertX || this.hasError)
            {
                return;
            }
            // Otherwise labelD1 and contentGrid are hidden, invertX is cleared and the view model
            // becomes selectable again.
            this.labelD1.Visibility = System.Windows.Visibility.Collapsed;
            this.contentGrid.Visibility = System.Windows.Visibility.Collapsed;
            this.invertX = false;
            this.viewModel.SetSelectable(true);
        }
        
        private void OnMouseHover(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hover passes a null mode, so the match branch in SetEditorMode is never taken from
            // here, and nothing happens while hasError is set.
            if (!this.hasError)
            {
                this.SetEditorMode(null);
            }
        }
    }
}
